/*
 * Adds two data-related actions to the shared page helper: a toast saying a request is still in
 * progress, and a confirmed reset of the local database.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Controls;
using Coding4Fun.Phone.Controls;

namespace BRIVITRO.Views
{
    public class DataBaseComMethod : CommonMethod
    {
        /// <summary>
        /// 显示数据请求等待中的提示
        /// </summary>
        public void ShowWaitPrompt()
        {
            ToastPrompt toast = new ToastPrompt
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                FontSize = 28,
                Opacity = 1,
                Message = "抱歉，数据请求中，请稍候再试。",
                TextWrapping = TextWrapping.Wrap
            };
            toast.Show();
        }

        /// <summary>
        /// 重置数据库到最初状态
        /// </summary>
        public void ResetDataBase()
        {
            // The reset runs only after the user presses OK on this modal box, which warns that
            // all favorites and history will be deleted. Cancel leaves the data untouched.
            MessageBoxResult result = MessageBox.Show(
                     "重置数据库会删除所有的收藏记录和历史记录 确定要重置数据库吗？", "重置数据库", MessageBoxButton.OKCancel);

            if (result == MessageBoxResult.OK)
            {
                DataManager.Instance.ResetDataBase();
            }
        }
    }
}

/*
 * Shared page helper that moves between views, starts VOD playback, records history and favorites,
 * shows toast prompts and runs the share flow. A page creates an instance and must assign
 * NavigationService before calling any navigating method, because each one calls Navigate on
 * m_NavigationService. Sharing keeps the pending text in m_sShareMsg. ShowShareConfirmPrompt
 * either opens a confirmation page with that text in the query string or calls SendShareData at
 * once. SendShareData hands the text to ShareManager, which reports the outcome through
 * ShowSendResult. FindVisualState looks up a named VisualStateGroup on an element, for callers
 * that watch scroll states.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Windows.Input;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Media;
using System.Collections.Generic;

namespace BRIVITRO
{
    public class CommonMethod
    {
        /// <summary>
        /// Set by the owning page through the NavigationService property. It is null until then, so
        /// any navigating call made before that assignment throws a NullReferenceException.
        /// </summary>
        protected NavigationService m_NavigationService;
        protected PhoneApplicationPage m_page;

        public NavigationService NavigationService
        {
            get { return m_NavigationService; }
            set { m_NavigationService = value; }
        }

        #region VodItem
        /// <summary>
        /// 播放一个VOD视频
        /// </summary>
        public void PlayVodItem(VodItem item)
        {
            // The item goes to the player through the DataContext of the application root visual,
            // not through the URI. Navigate returns before the new page is shown, so setting
            // DataContext right after it still comes before the player page loads.
            System.Uri nav = new System.Uri("/Views/VodPlayer.xaml", UriKind.Relative);
            m_NavigationService.Navigate(nav);
            FrameworkElement root = Application.Current.RootVisual as FrameworkElement;
            root.DataContext = item;

            // 添加到历史记录
            DateTime dt = DateTime.Now;
            // The wrapper records the current time, passed by ref, as the viewing time. The same
            // wrapper's Id is then used to report the play count.
            ExpandVodItem histItem = new ExpandVodItem(item, ref dt);
            CommCenter.Instance.AddHistoryRecord(histItem);
            CommCenter.Instance.UpLoadPlayCounts(histItem.Id);
        }

        /// <summary>
        /// 收藏VOD视频
        /// </summary>
        public bool AddFavItem(VodItem item)
        {
            // A null item is refused with false and the store is not touched. Otherwise the method
            // returns whatever AddFavoritesRecord returns, so a caller can show
            // ShowFavFailedPrompt when the result is false.
            if (item != null)
            {
                DateTime dt = DateTime.Now;
                FavVodItem fav = new FavVodItem(item, ref dt);
                return CommCenter.Instance.AddFavoritesRecord(fav);
            }
            return false;
        }

        #endregion

        #region ShowPrompt
        /// <summary>
        /// 显示收藏失败的提示
        /// </summary>
        public void ShowFavFailedPrompt()
        {
            // Centered toast that keeps the default display time, unlike the share result toast.
            ToastPrompt toast = new ToastPrompt
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                FontSize = 28,
                Opacity = 1,
                Title = "收藏",
                Message = "抱歉，收藏失败。",
                TextWrapping = TextWrapping.Wrap
            };
            toast.Show();
        }
        #endregion

        #region Share

        private readonly SolidColorBrush _cornWhiteSolidColorBrush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        private readonly SolidColorBrush _cornBlackSolidColorBrush = new SolidColorBrush(Color.FromArgb(150, 0, 0, 0));

        /// <summary>
        /// Message waiting to be shared. ShowShareConfirmPrompt writes it and SendShareData reads
        /// it, so a later call replaces any earlier text that was not sent.
        /// </summary>
        private string m_sShareMsg = "";

        public void ShareVod(VodItem data)
        {
            // A null item shares nothing and shows no prompt.
            if (data == null)
            {
                return;
            }
            // The item's Name is the only argument substituted into the share format string.
            string shareMsg = string.Format(ShareMsgHelper.m_sFormat, data.Name);
            ShowShareConfirmPrompt(shareMsg);
        }

        /// <summary>
        /// 显示分享确认提示
        /// </summary>
        /// <param name="sMsg"></param>
        public void ShowShareConfirmPrompt(string sMsg)
        {
            m_sShareMsg = sMsg;

            // When confirmation is enabled, the text goes to the confirmation page as an escaped
            // ShareMsg query value, because characters such as & or spaces would otherwise break
            // the URI. When it is disabled, the text is sent straight away.
            if (App.IsSharePrompt)
            {
                string escapeUri = Uri.EscapeDataString(sMsg);
                System.Uri nav =
                    new System.Uri("/Views/ShareShowPage.xaml" +
                        "?ShareMsg=" + escapeUri, UriKind.Relative);
                m_NavigationService.Navigate(nav);
            }
            else
            {
                SendShareData();
            }
        }
        
        /// <summary>
        /// Sends the stored message only when the pop-up closed with Ok. Any other result drops it.
        /// </summary>
        private void PopUpPromptStringCompleted(object sender, PopUpEventArgs<string, PopUpResult> e)
        {
            if (e.PopUpResult == PopUpResult.Ok)
            {
                SendShareData();
            }
        }

        private void SendShareData()
        {
            ShareData data = new ShareData();
            data.Subject = "BRIVITRO旗舰版";
            data.Message = m_sShareMsg;
            // ShareManager reports back through ShowSendResult with a message text, which is shown
            // as a toast.
            ShareManager.Instance.Send(data, new SendCallBack(ShowSendResult));
        }

        private void ShowSendResult(object sender, string sMsg)
        {
            // Vertical text with wrapping fits longer result messages. The toast hides itself
            // after 3000 ms.
            ToastPrompt toast = new ToastPrompt
            {
                Title = "分享",
                Message = sMsg,
                TextOrientation = System.Windows.Controls.Orientation.Vertical,
                TextWrapping = TextWrapping.Wrap,
                MillisecondsUntilHidden = 3000
            };
            toast.Show();
        }
        /// <summary>
        /// 显示分享未绑定的提示
        /// </summary>
        public void ShowShareBindPrompt()
        {
            ToastPrompt toast = new ToastPrompt
            {
                Opacity = 1,
                Title = "分享",
                Message = "抱歉，未发现任何绑定，点击本提示进入分享设置画面。",
                TextWrapping = TextWrapping.Wrap
            };
            // Tapping the toast opens the share settings page through ShareBindClick, which needs
            // NavigationService to be set.
            toast.MouseLeftButtonUp += new MouseButtonEventHandler(ShareBindClick);
            toast.Show();
        }

        /// <summary>
        /// 点击分享未绑定的提示，将进入分享设置画面
        /// </summary>
        public void ShareBindClick(object sender, MouseButtonEventArgs e)
        {
            System.Uri nav = new System.Uri("/Views/ShareManagerPage.xaml", UriKind.Relative);
            m_NavigationService.Navigate(nav);
        }

        #endregion

        /// <summary>
        /// 寻找指定VisualState组的状态
        /// </summary>
        public VisualStateGroup FindVisualState(FrameworkElement element, string name)
        {
            if (element == null)
            {
                return null;
            }

            // Groups are compared by exact name and the first match wins. Null is returned when
            // the element is null or no group matches, so callers must check the result before
            // using it.
            System.Collections.IList visList = VisualStateManager.GetVisualStateGroups(element);
            foreach (VisualStateGroup visGroup in visList)
            {
                if (visGroup.Name == name)
                {
                    return visGroup;
                }
            }
            return null;
        }

        #region Action

        /// <summary>
        /// 跳转到“关于”页面
        /// </summary>
        public void NavigatedToAboutPage()
        {
            // About and feedback open the same pivot page and differ only in the Default query
            // value.
            System.Uri nav = new System.Uri("/Views/AboutPivotPage.xaml?Default=About", UriKind.Relative);
            m_NavigationService.Navigate(nav);
        }

        /// <summary>
        /// 跳转到“反馈”页面
        /// </summary>
        public void NavigatedToFBackPage()
        {
            System.Uri nav = new System.Uri("/Views/AboutPivotPage.xaml?Default=FBack", UriKind.Relative);
            m_NavigationService.Navigate(nav);
        }

        public void NavigatedToSettingPage()
        {
            System.Uri nav = new System.Uri("/Views/SettingPage.xaml", UriKind.Relative);
            m_NavigationService.Navigate(nav);
        }
        #endregion
    }
}

/*
 * Page for writing and sending a share message. On a fresh navigation the text comes from the
 * "ShareMsg" query parameter; on a recreated page reached by Back it comes from page State.
 * AddContent fills the text box and adds the share grid and a "don't prompt again" check box. The
 * send button builds ShareData from the text box, passes it to ShareManager and goes back.
 * OnNavigatedFrom saves the message in State except when the page is left by Back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Coding4Fun.Phone.Controls;
using CustomControl;

namespace BRIVITRO.Views
{
    public partial class ShareShowPage : PhoneApplicationPage
    {
        private bool isNewInstance = true;
        private string m_sMsg = "";
        private bool m_bIsTombstone = false;
        private static readonly string m_sShareMsgKey = "ShareMsg";
        /// <summary>
        /// Opaque white, used for the check box background and text.
        /// </summary>
        private readonly SolidColorBrush _cornWhiteSolidColorBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF));
        private readonly SolidColorBrush _cornBlackSolidColorBrush = new SolidColorBrush(Color.FromArgb(0x96, 0x00, 0x00, 0x00));
        // 构造函数
        public ShareShowPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The QueryString indexer throws KeyNotFoundException if "ShareMsg" is absent.
            if (isNewInstance && e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                m_bIsTombstone = false;

                string sShareMsg = base.NavigationContext.QueryString["ShareMsg"];
                if (!string.IsNullOrEmpty(sShareMsg))
                {
                    m_sMsg = sShareMsg;
                }
                AddContent();
            }

            else if (isNewInstance && e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                m_bIsTombstone = true;

                if (this.State.ContainsKey(m_sShareMsgKey))
                {
                    m_sMsg = this.State[m_sShareMsgKey].ToString();
                    this.State.Remove(m_sShareMsgKey);
                }
                // A recreated page starts with empty children, so the content is rebuilt.
                AddContent();
            }
            else
            {
                // A page kept in memory still has its content, so AddContent is not called again
                // and the children are not added twice.
                m_bIsTombstone = false;
            }
            isNewInstance = false;
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                return;
            }
            // Saves m_sMsg, the text the page was opened with, not the current contents of
            // ShareTextBox.
            this.State[m_sShareMsgKey] = m_sMsg;
        }


        private void AddContent()
        {
            ShareTextBox.Text = m_sMsg;
            ConStack.Children.Add(ShareManager.Instance.GetGridShare());
            CheckBox IsPromptCheckBox = new CheckBox()
            {
                Background = _cornWhiteSolidColorBrush,
                Foreground = _cornWhiteSolidColorBrush,
                FontSize = 25,
                Content = "不再提示",
                Margin = new Thickness(-6,0,0,0)
            };
            // Checking clears App.IsSharePrompt; unchecking does not set it back.
            IsPromptCheckBox.Checked += (o, args) =>
                                        {
                                            App.IsSharePrompt = false;
                                        };
            ConStack.Children.Add(IsPromptCheckBox);
        }

        // 按钮点击事件
        private void BarUpdateBtn_Click(object sender, EventArgs e)
        {
            ShareData sd = new ShareData();
            sd.Subject = "BRIVITRO旗舰版";
            // The text box contents are sent, so edits made on this page are included.
            sd.Message = ShareTextBox.Text;

            // The page goes back right after Send returns, without waiting for a result.
            ShareManager.Instance.Send(sd, null);
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }
    }
}

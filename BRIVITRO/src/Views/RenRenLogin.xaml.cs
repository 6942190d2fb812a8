/*
 * Login page for a RenRen OAuth control. On Loaded it wires the browser callbacks and login
 * completion. A successful login marks the share as logged in and starts a GetUInfoCommand to
 * fetch user info, with the system tray progress indicator bound to ProgressIndicatorIsVisible.
 * The fetch callback navigates back, after a message if it failed. When the page is left by any
 * navigation other than Back, the command is saved in page State; a new instance reached by Back
 * restores it and restarts the fetch if it had not completed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using RenrenSDKLibrary;
using Microsoft.Phone.Shell;
using Coding4Fun.Phone.Controls;

namespace BRIVITRO.Views
{
    public partial class RenRenLogin : PhoneApplicationPage
    {
        /// <summary>
        /// Bound by RenRenLogin_Loaded to both IsVisible and IsIndeterminate of the tray indicator;
        /// defaults to false.
        /// </summary>
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty =
            DependencyProperty.Register("ProgressIndicatorIsVisible", typeof(bool), typeof(RenRenLogin),
                                        new PropertyMetadata(false));
        /// <summary>
        /// Stays true until the first OnNavigatedTo; a Back navigation that still finds it true
        /// means the page object was recreated.
        /// </summary>
        private bool isNewInstance = true;
        private static readonly string m_sGetUInfoCommandKey = "RenRenGetUInfoCommand";
        private GetUInfoCommand m_GetUInfoCommand;
        public RenRenLogin()
        {
            InitializeComponent();
            Loaded += RenRenLogin_Loaded;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Only a recreated page restores state; a page kept in memory still holds its command.
            if (isNewInstance && e.NavigationMode == NavigationMode.Back)
            {
                if (State.ContainsKey(m_sGetUInfoCommandKey))
                {
                    m_GetUInfoCommand = State[m_sGetUInfoCommandKey] as GetUInfoCommand;
                    State.Remove(m_sGetUInfoCommandKey);
                }
               
                // getUserInfo attaches the callback only to a command it creates itself, so a
                // restored command gets it here before the fetch is rerun.
                if (m_GetUInfoCommand != null && !m_GetUInfoCommand.IsCompleted)
                {
                    m_GetUInfoCommand.GetUInfoCompleted += DlUserInfoCallBack;
                    getUserInfo();
                }
            }
            isNewInstance = false;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Leaving by Back removes the page, so the callback is detached and nothing is saved;
            // any other navigation stores the command, even when it is null.
            if (e.NavigationMode == NavigationMode.Back)
            {
                if (m_GetUInfoCommand != null)
                {
                    m_GetUInfoCommand.GetUInfoCompleted -= DlUserInfoCallBack;
                }

                return;
            }
            State[m_sGetUInfoCommandKey] = m_GetUInfoCommand;
        }

        public bool ProgressIndicatorIsVisible
        {
            get { return (bool)GetValue(ProgressIndicatorIsVisibleProperty); }
            set { SetValue(ProgressIndicatorIsVisibleProperty, value); }
        }

        void RenRenLogin_Loaded(object sender, RoutedEventArgs e)
        {
            // One property drives both the visibility and the indeterminate animation, so showing
            // the indicator also animates it.
            SystemTray.ProgressIndicator = new ProgressIndicator();
            SystemTray.ProgressIndicator.Text = App.WaitString;
            Binding bind = new Binding("ProgressIndicatorIsVisible");
            bind.Source = this;
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsVisibleProperty, bind);
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsIndeterminateProperty, bind);
            oauthControl.OAuthBrowserNavigating = new EventHandler(oauthBrowserNavigating);
            oauthControl.OAuthBrowserNavigated = new EventHandler(oauthBrowserNavigated);
            oauthControl.OAuthBrowserCancelled = new EventHandler(oauthBrowserCancelled);
            oauthControl.LoginCompleted += renren_LoginCompletedHandler;
        }

        void oauthBrowserNavigating(Object sender, EventArgs e)
        {

        }

        void oauthBrowserNavigated(object sender, EventArgs e)
        {
            // Hides the indicator after each page the OAuth browser finishes loading.
            ProgressIndicatorIsVisible = false;
        }

        void oauthBrowserCancelled(Object sender, EventArgs e)
        {
            // Cancelling the login leaves the page when there is a page to return to.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        /// <summary>
        /// 授权结束回调函数
        /// </summary>
        public void renren_LoginCompletedHandler(object sender, LoginCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // The flags are set only when the page's DataContext is itself a RenRenShare, and
                // on that object, not on the shared instance; the account stays a placeholder
                // until user info arrives.
                RenRenShare rrs = ShareManager.Instance.RenShare;
                if (rrs != null && DataContext is RenRenShare)
                {
                    rrs = DataContext as RenRenShare;
                    rrs.IsLogin = true;
                    rrs.IsBind = true;
                    rrs.Account = "未知帐号";
                }
                // User info is fetched whether or not the flags above were set.
                getUserInfo();
            }
            else
            {
                MessageBoxResult result = MessageBox.Show("登录失败，请退出本页面，重试登录。", "人人网", MessageBoxButton.OK);
                if (result == MessageBoxResult.OK)
                {
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                }
            }
        }


        private void getUserInfo()
        {
            // Reuses an existing command, whether restored or from an earlier call; only a new one
            // is created and subscribed here.
            if (m_GetUInfoCommand == null)
            {
                m_GetUInfoCommand = new GetUInfoCommand();
                m_GetUInfoCommand.GetUInfoCompleted += DlUserInfoCallBack;
            }
            ProgressIndicatorIsVisible = true;
            // A fetch resumed in OnNavigatedTo runs before Loaded has created the indicator.
            if (SystemTray.ProgressIndicator != null)
            {
                SystemTray.ProgressIndicator.Text = App.WaitString;
            }
            // The fetch uses the shared RenShare, not the page's DataContext.
            m_GetUInfoCommand.DoWork(ShareManager.Instance.RenShare);
        }

        /// <summary>
        /// 获取用户信息回调
        /// </summary>

        private void DlUserInfoCallBack(object sender, ShareCompletedEventArgs args)
        {
            // Both outcomes end by going back when possible; a failure shows a message first.
            ProgressIndicatorIsVisible = false;
            if (args.IsSendSuccess)
            {
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            }
            else
            {
                MessageBoxResult result = MessageBox.Show("获取用户信息失败，请退出本页面，可以在分享管理页面，长按已绑定分享项，点击获取用户信息菜单。", "人人网", MessageBoxButton.OK);
                if (result == MessageBoxResult.OK)
                {
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                }
            }
        }

    }
}

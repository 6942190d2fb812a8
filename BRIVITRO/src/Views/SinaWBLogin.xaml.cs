/*
 * Hosts the Sina Weibo OAuth login control, stores the resulting tokens and user id in App statics
 * and on the SinaWeiBo object in DataContext, and then fetches the user's details through a
 * GetUInfoCommand before navigating back. Loaded wires the control's callbacks and binds one bool
 * to the tray progress indicator. When the page is left by anything other than Back, the command
 * is saved in page State. After tombstoning, OnNavigatedTo picks it up again and reruns a fetch
 * that had not finished. Login and fetch errors show a message box and then go back when the back
 * stack allows it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using WeiboSdk;
using Newtonsoft.Json.Linq;
using Microsoft.Phone.Shell;

namespace BRIVITRO.Views
{
    public partial class SinaWBLogin : PhoneApplicationPage
    {
        /// <summary>
        /// True until the first OnNavigatedTo on this page object; a page restored after
        /// tombstoning is a new object, so the flag tells a fresh instance from one kept in memory.
        /// </summary>
        private bool isNewInstance = true;
        /// <summary>
        /// Created on first use in getUserInfo and saved to page State; its IsCompleted flag
        /// decides whether a restored fetch is started again.
        /// </summary>
        private GetUInfoCommand m_GetUInfoCommand;
        private static readonly string m_sGetUInfoCommandKey="SinaGetUInfoCommand";

        /// <summary>
        /// One value drives both IsVisible and IsIndeterminate of the tray indicator through the
        /// bindings made in SinaWBLogin_Loaded; false by default.
        /// </summary>
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty = DependencyProperty.Register("ProgressIndicatorIsVisible", typeof(bool), typeof(SinaWBLogin), new PropertyMetadata(false));

        public bool ProgressIndicatorIsVisible
        {
            get { return (bool)GetValue(ProgressIndicatorIsVisibleProperty); }
            set { SetValue(ProgressIndicatorIsVisibleProperty, value); }
        }

        public SinaWBLogin()
        {
            // These static SDK settings are assigned before InitializeComponent, so they are
            // already set when the XAML controls, oauthControl among them, are built.
            TalbeVo.ServiceData.AppKey = "YOUR_APP_KEY";
            TalbeVo.ServiceData.AppSecret = "YOUR_APP_SECRET";
            WeiboSdk.SdkData.RedirectUri = "http://weibo.com";
            WeiboSdk.SdkNetEngine.AuthOption = EumAuth.kWeiboOAuth2;

            InitializeComponent();
            this.Loaded += new RoutedEventHandler(SinaWBLogin_Loaded);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // isNewInstance is cleared at the end, so this block runs only on the first navigation
            // to this page object: a Back with it set means the page was rebuilt after tombstoning.
            if (isNewInstance)
            {
                if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
                {
                    // The saved command is taken out of State once read, so State holds it only
                    // until the page picks it up.
                    if (this.State.ContainsKey(m_sGetUInfoCommandKey))
                    {
                        m_GetUInfoCommand = State[m_sGetUInfoCommandKey] as GetUInfoCommand;
                        this.State.Remove(m_sGetUInfoCommandKey);
                    }
                    if (m_GetUInfoCommand != null)
                    {
                        // A fetch that finished before tombstoning is not repeated; otherwise the
                        // handler is reattached, and getUserInfo finds the command non-null and
                        // reuses it without subscribing a second time.
                        if (!m_GetUInfoCommand.IsCompleted)
                        {
                            m_GetUInfoCommand.GetUInfoCompleted += new EventHandler<ShareCompletedEventArgs>(DlUserInfoCallBack);
                            getUserInfo();
                        }
                    }
                    
                }
            }
            isNewInstance = false;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Leaving by Back ends this page, so the handler is detached and a running command no
            // longer calls into it; a new delegate with the same target and method removes the
            // earlier one. Any other departure may tombstone the app, so the command is saved to
            // State instead.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                if (m_GetUInfoCommand != null)
                {
                    m_GetUInfoCommand.GetUInfoCompleted -= new EventHandler<ShareCompletedEventArgs>(DlUserInfoCallBack);
                }
            }
            else
            {
                this.State[m_sGetUInfoCommandKey] = m_GetUInfoCommand;
            }
        }

        void SinaWBLogin_Loaded(object sender, RoutedEventArgs e)
        {
            // The tray indicator is created on Loaded; getUserInfo, which may run before it when a
            // fetch is resumed, sets its text only once it exists.
            SystemTray.ProgressIndicator = new ProgressIndicator();
            SystemTray.ProgressIndicator.Text = App.WaitString;
            //绑定进度条
            Binding b = new Binding("ProgressIndicatorIsVisible");
            b.Source = this;
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsVisibleProperty, b);
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsIndeterminateProperty, b);



            // loginBack receives the OAuth result, the navigating and navigated handlers toggle
            // the progress indicator while the browser loads, and cancelling goes back.
            oauthControl.OAuthBack = new ClientOAuth2_0.LoginBack(loginBack);
            oauthControl.OAuthBrowserNavigating = new EventHandler(oauthBrowserNavigating);
            oauthControl.OAuthBrowserNavigated = new EventHandler(oauthBrowserNavigated);
            oauthControl.OAuthBrowserCancelled = new EventHandler(oauthBrowserCancelled);
        }

        //新增回调函数
        private void loginBack(SdkErrCode errCode, string JsonResponse)
        {
            // Each JSON field is optional: a missing access_token, uid or refresh_token leaves the
            // App value from before unchanged.
            if (errCode == SdkErrCode.WB_SUCCESS)
            {
                JObject jo = JObject.Parse(JsonResponse);
                JToken jt = jo["access_token"];
                if (jt != null)
                {
                    App.AccessToken = jt.ToString();
                }

                jt = jo["uid"];
                if (jt != null)
                {
                    App.SinaUserId = jt.ToString();
                }

                jt = jo["refresh_token"];
                if (jt != null)
                {
                    App.RefleshToken = jt.ToString();
                }

                // The DataContext update and the fetch are queued on the UI thread, since page
                // properties and DataContext can only be touched there.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    SinaWeiBo data = null;
                    if (this.DataContext != null)
                    {
                        data = this.DataContext as SinaWeiBo;
                    }
                    if (data != null)
                    {
                        data.AccessToken = App.AccessToken;
                        data.RefleshToken = App.RefleshToken;
                        data.IsLogin = true;
                        data.IsBind = true;
                        // A fixed account text is set for now; getUserInfo then requests the real
                        // user details. If DataContext is not a SinaWeiBo, nothing is updated, yet
                        // the fetch still runs with a null target.
                        data.Account = "未知帐号";
                        data.UId = App.SinaUserId;
                    }

                    getUserInfo();
                });

            }
            else if (errCode == SdkErrCode.NetErr)
            {
                // After the user dismisses the message, the page goes back if the back stack
                // allows it, so login can be retried from the previous page.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBoxResult r = MessageBox.Show("网络连接失败，请退出本页面，重试登录。", "新浪微博", MessageBoxButton.OK);
                    if (r == MessageBoxResult.OK)
                    {
                        if (this.NavigationService.CanGoBack)
                        {
                            this.NavigationService.GoBack();
                        }
                    }
                });

            }
            else
            {
                // Any other error code takes the same path with a general message.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBoxResult r = MessageBox.Show("未知原因，请退出本页面，重试登录。", "新浪微博", MessageBoxButton.OK);
                    if (r == MessageBoxResult.OK)
                    {
                        if (this.NavigationService.CanGoBack)
                        {
                            this.NavigationService.GoBack();
                        }
                    }
                });

            }

        }

        //设置回调函数（处理登录操作成功／失败或取消等情况）
        private void LoginCallBack(bool isSucess, SdkAuthError err, SdkAuthRes response)
        {
            // Same flow as loginBack, but the values come from a typed SdkAuthRes, and
            // acessTokenSecret is what gets stored as the refresh token.
            if (isSucess)
            {
                App.AccessToken = response.acessToken;
                App.SinaUserId = response.userId;
                App.RefleshToken = response.acessTokenSecret;

                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    SinaWeiBo data = null;
                    if (this.DataContext != null)
                    {
                        data = this.DataContext as SinaWeiBo;
                    }
                    if (data != null)
                    {
                        data.AccessToken = App.AccessToken;
                        data.RefleshToken = App.RefleshToken;
                        data.IsLogin = true;
                        data.IsBind = true;
                        data.Account = "未知";
                        data.UId = App.SinaUserId;
                    }

                    getUserInfo();
                });

                
            }
            else if (err.errCode == SdkErrCode.NetErr)
            {
                // err is read only when isSucess is false; both failure branches mirror
                // loginBack's.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBoxResult r = MessageBox.Show("网络连接失败，请退出本页面，重试登录。", "新浪微博", MessageBoxButton.OK);
                    if (r == MessageBoxResult.OK)
                    {
                        if (this.NavigationService.CanGoBack)
                        {
                            this.NavigationService.GoBack();
                        }
                    }
                });

                
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBoxResult r = MessageBox.Show("未知原因，请退出本页面，重试登录。", "新浪微博", MessageBoxButton.OK);
                    if (r == MessageBoxResult.OK)
                    {
                        if (this.NavigationService.CanGoBack)
                        {
                            this.NavigationService.GoBack();
                        }
                    }
                });

                
            }
            
            
        }

        /// <summary>
        /// Cancelling the browser login leaves the page without touching any stored token or
        /// DataContext value.
        /// </summary>
        private void oauthBrowserCancelled(object sender, EventArgs e)
        {
            if (this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
        }

        private void oauthBrowserNavigating(object sender, EventArgs e)
        {
            ProgressIndicatorIsVisible = true;
        }

        private void oauthBrowserNavigated(object sender, EventArgs e)
        {
            ProgressIndicatorIsVisible = false;
        }

        /// <summary>
        /// The command and its single subscription are created once per page object, and repeat
        /// calls reuse them.
        /// </summary>
        private void getUserInfo()
        {
            if (m_GetUInfoCommand == null)
            {
                m_GetUInfoCommand = new GetUInfoCommand();
                m_GetUInfoCommand.GetUInfoCompleted += new EventHandler<ShareCompletedEventArgs>(DlUserInfoCallBack);
            }
            ProgressIndicatorIsVisible = true;
            if (SystemTray.ProgressIndicator != null)
            {
                SystemTray.ProgressIndicator.Text = App.WaitString;
            }
            // DoWork receives DataContext as SinaWeiBo, which is null when the context is some
            // other type.
            m_GetUInfoCommand.DoWork(this.DataContext as SinaWeiBo);
         }


        /// <summary>
        /// Both outcomes end by going back. On failure, a message box comes first, and the page
        /// leaves only after it is dismissed with OK.
        /// </summary>
        private void DlUserInfoCallBack(object sender, ShareCompletedEventArgs args)
        {
            ProgressIndicatorIsVisible = false;
            if (args.IsSendSuccess == false)
            {
                MessageBoxResult r = MessageBox.Show("获取用户信息失败，请退出本页面，可以在分享管理页面，长按已绑定分享项，点击获取用户信息菜单。", "新浪微博", MessageBoxButton.OK);
                if (r == MessageBoxResult.OK)
                {
                    if (this.NavigationService.CanGoBack)
                    {
                        this.NavigationService.GoBack();
                    }
                }
            }
            else
            {
                if (this.NavigationService.CanGoBack)
                {
                    this.NavigationService.GoBack();
                }
            }
        }

    }
}

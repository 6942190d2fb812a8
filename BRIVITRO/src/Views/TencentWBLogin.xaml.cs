/*
 * Runs Tencent Weibo OAuth login in a browser control once the page loads, stores the returned
 * access token on the TencentWeiBo held as DataContext, then fetches user info with a
 * GetUInfoCommand and goes back when it finishes. A tray progress indicator follows
 * ProgressIndicatorIsVisible while the request runs. On any departure other than Back, the pending
 * command is saved in page State, and OnNavigatedTo resumes it when a new instance is reached by
 * Back. Login or info failures show a message and go back when possible.
 */
using TencentWeiboSDK;
using Microsoft.Phone.Shell;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using TencentWeiboSDK.Model;
using TencentWeiboSDK.Services.Util;
using Microsoft.Phone;
using System.Windows.Threading;
using System.Windows.Navigation;
using Community.CsharpSqlite.SQLiteClient;
using System.Windows.Data;

namespace BRIVITRO.Views
{
    public partial class TencentWBLogin : PhoneApplicationPage
    {
        public TencentWBLogin()
        {
            // Credentials are set on the static OAuth configuration in the constructor, before
            // Loaded starts the login.
            OAuthConfigruation.APP_KEY = "YOUR_APP_KEY";
            OAuthConfigruation.APP_SECRET = "YOUR_APP_SECRET";

            InitializeComponent();
            this.Loaded += new RoutedEventHandler(PhoneApplicationPage_Loaded);
        }

        /// <summary>
        /// True only until the first OnNavigatedTo on this object, so State is read only when the
        /// page was built anew, not when a kept-alive instance is returned to.
        /// </summary>
        bool isNewInstance = true;
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (isNewInstance && e.NavigationMode == NavigationMode.Back)
            {
                if (this.State.ContainsKey(m_sGetUInfoCommandKey))
                {
                    m_GetUInfoCommand = this.State[m_sGetUInfoCommandKey] as GetUInfoCommand;
                    this.State.Remove(m_sGetUInfoCommandKey);
                }

                // The restored command needs this page's callback attached. getUserInfo then skips
                // its own subscription because the field is already set, so the callback is
                // attached once. A command that has already completed is not rerun.
                if (m_GetUInfoCommand != null && !m_GetUInfoCommand.IsCompleted)
                {
                    m_GetUInfoCommand.GetUInfoCompleted += new EventHandler<ShareCompletedEventArgs>(DlUserInfoCallBack);
                    getUserInfo();
                }
            }
            isNewInstance = false;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // On Back the page is closed, so the callback is unsubscribed and nothing is saved;
            // delegate removal matches on target and method, so a new delegate instance works.
            if (e.NavigationMode == NavigationMode.Back)
            {
                if (m_GetUInfoCommand != null)
                {
                    m_GetUInfoCommand.GetUInfoCompleted -= new EventHandler<ShareCompletedEventArgs>(DlUserInfoCallBack);
                }

                return;
            }

            // On any other departure, such as going forward or leaving the app, the request is kept
            // in State so OnNavigatedTo can resume it.
            this.State[m_sGetUInfoCommandKey] = m_GetUInfoCommand;
        }

        void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // A new indicator is made on each load, and both IsVisible and IsIndeterminate are
            // bound to ProgressIndicatorIsVisible, so showing it also starts its indeterminate
            // animation.
            SystemTray.ProgressIndicator = new ProgressIndicator();
            SystemTray.ProgressIndicator.Text = App.WaitString;
            Binding binding = new Binding("ProgressIndicatorIsVisible");
            binding.Source = this;
            BindingOperations.SetBinding(SystemTray.ProgressIndicator,
                ProgressIndicator.IsVisibleProperty, binding);

            BindingOperations.SetBinding(SystemTray.ProgressIndicator,
                ProgressIndicator.IsIndeterminateProperty, binding);

            // An exception while starting login is swallowed, leaving the page with no message and
            // no navigation.
            try
            {
                login();
            }
            catch (Exception ex)
            {
            }            
        } 
        /// <summary>
        /// 登陆操作
        /// </summary>
        private void login()
        {
            #region 登陆回调函数
            oAuthLoginBrowser1.OAuthLogin(callback =>
            {
                #region 账号数据存取过程
                ShareManager manager = ShareManager.Instance;

                if (manager.TenWeiBo != null && callback.Succeed && base.DataContext is TencentWeiBo)
                {
                    // Only a successful login with a TencentWeiBo as DataContext stores the token.
                    TencentWeiBo data = base.DataContext as TencentWeiBo;
                    data.TAccessToken = callback.Data;
                    data.IsLogin = true;
                    data.IsBind = true;
                    data.Account = "未知帐号";
                }
                #endregion

                // Post the UI activity since it could have come from another thread.                
                if (callback.Succeed)
                {
                    // User info is fetched at once on the UI thread; from another thread it is
                    // posted there.
                    if (this.Dispatcher.CheckAccess())
                    {
                        //获取用户信息
                        getUserInfo();
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(() => getUserInfo());
                    }
                }
                else
                {
                    // The failure path always posts to the UI thread, since MessageBox and
                    // NavigationService need it; pressing OK goes back when history allows.
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        var res = MessageBox.Show("登录失败，请退出本页面，重试登录。", "腾讯微博", MessageBoxButton.OK);
                        if (res == MessageBoxResult.OK && NavigationService.CanGoBack)
                        {
                            NavigationService.GoBack();
                        }
                    });

                }
            });
            #endregion
        }
        /// <summary>
        /// 获取用户信息
        /// </summary>
        private void getUserInfo()
        {
            // The command is created and subscribed once per page object; later calls reuse it,
            // including a run resumed from State.
            if (m_GetUInfoCommand == null)
            {
                m_GetUInfoCommand = new GetUInfoCommand();
                m_GetUInfoCommand.GetUInfoCompleted += new EventHandler<ShareCompletedEventArgs>(DlUserInfoCallBack);
            }

            // Shown here and hidden in DlUserInfoCallBack whatever the outcome; the binding
            // updates the tray indicator once Loaded has made one.
            ProgressIndicatorIsVisible = true;
            // A fetch resumed in OnNavigatedTo runs before Loaded has created the indicator.
            if (SystemTray.ProgressIndicator != null)
            {
                SystemTray.ProgressIndicator.Text = App.WaitString;
            }

            // Runs the request for ShareManager's Tencent account, and the result arrives through
            // DlUserInfoCallBack.
            m_GetUInfoCommand.DoWork(ShareManager.Instance.TenWeiBo);
        }

        void DlUserInfoCallBack(object sender, ShareCompletedEventArgs args)
        {
            ProgressIndicatorIsVisible = false;
            // Success returns straight to the previous page; failure first tells the user where
            // the info can be fetched again.
            if (args.IsSendSuccess)
            {
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            }
            else
            {
                MessageBoxResult mr = MessageBox.Show("获取用户信息失败，请退出本页面，可以在分享管理页面，长按已绑定分享项，点击获取用户信息菜单。", "腾讯微博", MessageBoxButton.OK);
                if (mr == MessageBoxResult.OK && NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            }
        }

        /// <summary>
        /// Defaults to false, so the indicator stays hidden until getUserInfo sets it.
        /// </summary>
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty = DependencyProperty.Register(
            "ProgressIndicatorIsVisible", typeof(bool), typeof(TencentWBLogin),
            new PropertyMetadata(false));

        public bool ProgressIndicatorIsVisible
        {
            get { return (bool)GetValue(ProgressIndicatorIsVisibleProperty); }
            set { SetValue(ProgressIndicatorIsVisibleProperty, value); }
        }

        private GetUInfoCommand m_GetUInfoCommand = null;
        /// <summary>
        /// Key under which OnNavigatedFrom saves the command in page State, and which OnNavigatedTo
        /// reads and then removes.
        /// </summary>
        private static readonly string m_sGetUInfoCommandKey = "TencentGetUInfoCommand";
    }
}

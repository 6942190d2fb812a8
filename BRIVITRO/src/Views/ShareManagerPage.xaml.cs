/*
 * Lists the share accounts from ShareManager.Instance.ShareList. Selecting an account starts its
 * login. Context-menu items clear an account's binding or fetch its user info through a single
 * reusable GetUInfoCommand. A system-tray progress indicator, bound to a bool dependency property,
 * shows while a user-info request runs. Menu items navigate to the about, feedback and settings
 * pages.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Windows.Data;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Net.NetworkInformation;
using BRIVITRO.UserWP7Control;
using Coding4Fun.Phone.Controls;

namespace BRIVITRO.Views
{
    public partial class ShareManagerPage : PhoneApplicationPage
    {
#region DependencyProperty
        /// <summary>
        /// Bound to both IsVisible and IsIndeterminate of the tray indicator, so one value shows
        /// and animates it.
        /// </summary>
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty =
            DependencyProperty.Register("ProgressIndicatorIsVisible",
            typeof(bool), typeof(ShareManagerPage), new PropertyMetadata(false));
        public bool ProgressIndicatorIsVisible
        {
            get{return (bool)GetValue(ProgressIndicatorIsVisibleProperty);}
            set{SetValue(ProgressIndicatorIsVisibleProperty,value);}
        }
#endregion
#region Attribute
        private bool isNewInstance = true;
        private static readonly string m_sGetUInfoCommandKey = "OnlyGetUInfoCommand";
        /// <summary>
        /// Created on the first user-info request and reused afterwards.
        /// </summary>
        private GetUInfoCommand m_GetUInfoCommand = null;
#endregion
#region Constructor
        public ShareManagerPage()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(ShareManagerPage_Loaded);
        }
#endregion
        #region PhoneApplicationPage
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Only leaving by Back unsubscribes the callback. Forward navigation keeps it, so a
            // completion arriving while the page is away still clears the flag.
            if(e.NavigationMode == NavigationMode.Back)
            {
                if(m_GetUInfoCommand != null)
                {
                    m_GetUInfoCommand.GetUInfoCompleted -= DlUserInfoCallBack;
                }
            }
        }
#endregion
        #region OnEvent
        private void ShareManagerPage_Loaded(object sender, RoutedEventArgs e)
        {
            #region Progress
            // A new indicator is built on every Loaded, and its bindings are set against that new
            // instance.
            SystemTray.ProgressIndicator = new ProgressIndicator();
            SystemTray.ProgressIndicator.Text = App.WaitString;
            Binding progressBinding = new Binding("ProgressIndicatorIsVisible");
            progressBinding.Source = this;
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsVisibleProperty, progressBinding);
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsIndeterminateProperty, progressBinding);
            #endregion
            ShareListBox.ItemsSource = ShareManager.Instance.ShareList;
        }

        #region DebugCode
        private void iMage_fail(object sender, ExceptionRoutedEventArgs e)
        {
        }
        #endregion

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The AddedItems test skips the change caused by resetting SelectedIndex to -1 below,
            // so the reset does not trigger a second login.
            if(e.AddedItems.Count > 0)
            {
                ShareInterface share = (sender as ListBox).SelectedItem as ShareInterface;
                share.Login(this.NavigationService);
                System.Windows.FrameworkElement element = Application.Current.RootVisual as System.Windows.FrameworkElement;
                // Pages under the root visual inherit this DataContext unless they set their own.
                element.DataContext = share;
                // Clearing the selection lets the same account be chosen again.
                ShareListBox.SelectedIndex = -1;
            }
        }

        private void ClearUserItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The confirmation box is deferred to a later dispatcher pass, after the menu click
            // finishes. The closure captures sender for use there.
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                MessageBoxResult rltMsg = MessageBox.Show("确定要删除用户绑定吗？", "分享管理", MessageBoxButton.OKCancel);
                if (rltMsg == MessageBoxResult.OK)
                {
                    MenuItem item = sender as MenuItem;
                    // A context menu item's DataContext is the list entry the menu was opened on.
                    ShareInterface share = item.DataContext as ShareInterface;
                    share.ClearUser();
                }
            });
        }

        private void GetUserInfoItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            ShareInterface share = item.DataContext as ShareInterface;
            GetUserInfo(share);
        }
        private void FeedBackMItem_Click(object sender, EventArgs e)
        {
            // Both menu items open the same page and differ only in the Default query value.
            Uri uri = new Uri("/Views/AboutPivotPage.xaml?Default=FBack", UriKind.Relative);
            this.NavigationService.Navigate(uri);
        }

        private void AboutMItem_Click(object sender, EventArgs e)
        {
            Uri uri = new Uri("/Views/AboutPivotPage.xaml?Default=About", UriKind.Relative);
            this.NavigationService.Navigate(uri);
        }
        #endregion
        #region Req
        private void GetUserInfo(ShareInterface share)
        {
            if (m_GetUInfoCommand == null)
            {
                m_GetUInfoCommand = new GetUInfoCommand();
                m_GetUInfoCommand.GetUInfoCompleted += DlUserInfoCallBack;
            }

            // Allows one request at a time. While one is pending, a two-second toast appears and
            // nothing is sent.
            if (!m_GetUInfoCommand.IsCompleted)
            {
                ToastPrompt toast = new ToastPrompt()
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    FontSize = 28,
                    Opacity = 1,
                    Title = "分享管理",
                    Message = "请稍候，最近一个请求还未完成。",
                    MillisecondsUntilHidden = 2000,
                    TextWrapping = TextWrapping.Wrap
                };
                toast.Show();
                return;
            }
            
            // The indicator is shown before DoWork starts, so it is already visible when the work
            // begins.
            ProgressIndicatorIsVisible = true;
            SystemTray.ProgressIndicator.Text = App.WaitString;
            m_GetUInfoCommand.DoWork(share);
        }
        /// <summary>
        /// Any completion hides the indicator; the result itself is not examined here.
        /// </summary>
        private void DlUserInfoCallBack(object sender,ShareCompletedEventArgs args)
        {
            ProgressIndicatorIsVisible = false;
        }
        #endregion
        private void Setting_Click(object sender, EventArgs e)
        {
            Uri uri = new Uri("/Views/SettingPage.xaml", UriKind.Relative);
            this.NavigationService.Navigate(uri);
        }
    }
}

/*
 * Shows the live-broadcast reminders held by the LivePromptManager singleton and lets the user
 * refresh them, retry or delete one, or delete them all. OnNavigatedTo subscribes to the manager's
 * download event, then either shows data the manager already holds or starts a request. The
 * callbacks report results by setting the page's dependency properties, which Loaded binds to the
 * list box, the error bar and the tray progress indicator. The in-flight request flags and the
 * scroll offset go into the page State when leaving, so a page rebuilt after tombstoning can
 * replay the pending request and restore its position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using BRIVITRO.UserWP7Control;
using Coding4Fun.Phone.Controls;

namespace BRIVITRO.Views
{
    public partial class LivePromptPage : PhoneApplicationPage
    {
        #region Constructors

        public LivePromptPage()
        {
            InitializeComponent();
            // The bindings are built in Loaded, so the named controls are used only after the
            // visual tree exists.
            this.Loaded += new RoutedEventHandler(LivePromptPage_Loaded);
        }
        #endregion

        #region Event handlers

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Subscribed on the first arrival of this object only, as unsubscription happens only
            // on a Back navigation away; a forward trip and return keeps the one subscription.
            if (isNewInstance)
            {
                LivePromptManager.Instance.DLDataCompletedNotify += new DownLoadDataCompletedNotify(LPDataChangeCallBack);
            }
            // A fresh instance reached by New navigation uses the manager's cached data if
            // present. A fresh instance reached by Back has been rebuilt after tombstoning, so its
            // flags are read back from State. Any other arrival is a kept-alive instance whose
            // fields and list are still intact.
            if (isNewInstance && e.NavigationMode == NavigationMode.New)
            {
                m_bIsTombstone = false;
                if (LivePromptManager.Instance.ModelState == DataModelState.Loaded)
                {
                    ShowData();
                }
                else
                {
                    ReqLivePData();
                }
            }
            else if (isNewInstance && e.NavigationMode == NavigationMode.Back)
            {
                m_bIsTombstone = true;

                ResumeTempData();
                Tombstone_ReqData();

            }
            else
            {
                m_bIsTombstone = false;
            }
            isNewInstance = false;
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            
            base.OnNavigatedFrom(e);
            // A Back navigation away pops the page, so both handlers are removed from the
            // long-lived singleton. Otherwise the page stays reachable and keeps receiving
            // callbacks. Removing a delegate that was never added does nothing. Other modes may
            // end in tombstoning, so state is saved.
            if (e.NavigationMode == NavigationMode.Back)
            {
                LivePromptManager.Instance.DLDataCompletedNotify -= new DownLoadDataCompletedNotify(LPDataChangeCallBack);
                LivePromptManager.Instance.DelAllCompletedHandler -= new UpLoadLPCompletedNotufy(DelAllComCallBack);
                return;
            }

            SaveTempData();
        }

        private void LivePromptPage_Loaded(object sender, RoutedEventArgs e)
        {
            initProgressIndicator();
            // Each binding uses Source = this, so assigning the matching dependency property
            // updates the control directly.
            Binding binding = new Binding("ListBoxIsVisible");
            binding.Source = this;
            listbox_LiveP.SetBinding(ListBox.VisibilityProperty, binding);

            Binding errorBarBinding = new Binding("ErrorBarIsVisible");
            errorBarBinding.Source = this;
            LivePErrorBar.SetBinding(ErrorBar.VisibilityProperty, errorBarBinding);

            Binding subTextBinding = new Binding("ErrorBarSubText");
            subTextBinding.Source = this;
            LivePErrorBar.SetBinding(ErrorBar.SubTextProperty, subTextBinding);
           
        }

        /// <summary>
        /// Runs only after a tombstone return. Cached data is shown first, then the interrupted
        /// request is reissued, with the list download taking priority over delete-all. The
        /// delete-all is queued on the dispatcher, so it starts after OnNavigatedTo returns.
        /// </summary>
        void Tombstone_ReqData()
        {
            if (LivePromptManager.Instance.ModelState == DataModelState.Loaded)
            {
                ShowData();
            }

            if (m_bLivePDataReqing == true)
            {
                ReqLivePData();
                return;
            }

            if (m_bDelAllReqing == true)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => { DelAllLivePData(); });
                return;
            }
        }

        private void SaveTempData()
        {
            // The flags are stored as strings and read back with Boolean.Parse in ResumeTempData.
            // No offset is saved if no ScrollViewer is found.
            State[m_sLivePDataReqingKey] = m_bLivePDataReqing.ToString();
            State[m_sDelAllReqingKey] = m_bDelAllReqing.ToString();

            ScrollViewer scrollv = App.FindSimpleVisualChild<ScrollViewer>(listbox_LiveP);
            if (scrollv != null)
            {
                State[m_sListBoxSPKey] = scrollv.VerticalOffset;
            }
        }

        private void ResumeTempData()
        {
            // Each key is removed once read, so a later return cannot replay a stale flag.
            if (State.ContainsKey(m_sLivePDataReqingKey))
            {
                m_bLivePDataReqing = Boolean.Parse(State[m_sLivePDataReqingKey].ToString());
                State.Remove(m_sLivePDataReqingKey);
            }

            if (State.ContainsKey(m_sDelAllReqingKey))
            {
                m_bDelAllReqing = Boolean.Parse(State[m_sDelAllReqingKey].ToString());
                State.Remove(m_sDelAllReqingKey);
            }
        }

        private void ResumeListBoxPosition()
        {
            if (State.ContainsKey(m_sListBoxSPKey))
            {
                // The key is removed only if the ScrollViewer was found, so a later Scroll_Loaded
                // can try again. The boxed double is round-tripped through ToString and
                // double.Parse. UpdateLayout runs first so the scroll extent covers the current
                // items before scrolling.
                ScrollViewer scrollv = App.FindSimpleVisualChild<ScrollViewer>(listbox_LiveP);
                if (scrollv != null)
                {
                    double dP = double.Parse(State[m_sListBoxSPKey].ToString());
                    scrollv.UpdateLayout();
                    scrollv.ScrollToVerticalOffset(dP);
                    State.Remove(m_sListBoxSPKey);
                }
            }
        }

        private void initProgressIndicator()
        {
            // Each Loaded replaces the tray's indicator with a new one. One property drives both
            // IsVisible and IsIndeterminate, so the bar animates only while shown.
            SystemTray.ProgressIndicator = new ProgressIndicator();
            SystemTray.ProgressIndicator.Text = App.WaitString;
               
            Binding binding = new Binding("ProgressIndicatorIsVisible");
            binding.Source = this;
            BindingOperations.SetBinding
                (SystemTray.ProgressIndicator, ProgressIndicator.IsVisibleProperty, binding);
            BindingOperations.SetBinding
                (SystemTray.ProgressIndicator, ProgressIndicator.IsIndeterminateProperty, binding);          
        }

        private void ShowData()
        {
            ListBoxIsVisible = Visibility.Visible;
            // The list binds straight to the manager's collection. For an empty collection,
            // delete-all is disabled and a toast explains how to book a reminder.
            listbox_LiveP.ItemsSource = LivePromptManager.Instance.LivePromptItems;

            if (LivePromptManager.Instance.LivePromptItems.Count < 1)
            {
                SetDelAllBtnEnabled(false);
                ShowLivePrompt();     
                return;
            }
            else
            {
                SetDelAllBtnEnabled(true);
            }
        }

        private void ReqLivePData()
        {
            SetDelAllBtnEnabled(false);
            SetRefreshBtnEnabled(false);
            // The flag stays set until LPDataChangeCallBack clears it, so SaveTempData records a
            // request still in flight.
            m_bLivePDataReqing = true;
            ProgressIndicatorIsVisible = true;
            LivePromptManager.Instance.ReqLivePData();
        }

        /// <summary>
        /// Refresh is re-enabled and the progress and flag are cleared whatever the state. On
        /// failure, a visible list means earlier data is on screen, so only a toast appears.
        /// Otherwise the error bar with its retry button is shown.
        /// </summary>
        private void LPDataChangeCallBack(object sender, CustomCompletedEventArgs e)
        {
            SetRefreshBtnEnabled(true);
            if (e.State == CompletedState.ReqSuccessed)
            {
                ShowData();
            }
            else if (e.State == CompletedState.ReqFailed)
            {
                if (ListBoxIsVisible == Visibility.Visible)
                {
                    ShowSyncFailedPrompt();
                }
                else
                {
                    ErrorBarIsVisible = Visibility.Visible;
                    showErrorBar(e.ErrorCode);
                }
            }

            m_bLivePDataReqing = false;
            ProgressIndicatorIsVisible = false;
        }

        void showErrorBar(ModelErrorCode code)
        {
            // The error code is not used; every failure shows the same App.ErrorString.
            ErrorBarSubText = App.ErrorString;
        }

        public void ShowLivePrompt()
        {
            // The message tells the user no reminder is booked yet, and that one is booked by
            // long-pressing a programme on a channel's schedule page.
            ToastPrompt toast = new ToastPrompt
            {
                Title = "直播提醒",
                Message = "您还没预约直播提醒，您可以进入直播频道的节目单页面，长按您喜欢的节目，会弹出预约直播提醒，点击可以预约直播提醒。",
                TextWrapping = TextWrapping.Wrap,
                FontSize = 28,
                Opacity = 1,
            };
            toast.Show();
        }

        public void ShowSyncFailedPrompt()
        {
            ToastPrompt toast = new ToastPrompt
            {
                Title = "直播提醒",
                Message = "抱歉，与服务器同步预约直播提醒数据失败，请检查网络，再试同步。",
                TextWrapping = TextWrapping.Wrap,
                FontSize = 28,
                Opacity = 1,
            };
            toast.Show();
        }

        private void Scroll_Loaded(object sender, RoutedEventArgs e)
        {
            // The offset is restored only for a page rebuilt after tombstoning; a kept-alive
            // instance keeps its own scroll position.
            if (m_bIsTombstone == true)
            {
                ResumeListBoxPosition();
            }
        }

        private void ReqData_Retry(object sender, RoutedEventArgs e)
        {
            // Hides the error bar before re-requesting, so a new failure can show it again.
            this.ErrorBarIsVisible = Visibility.Collapsed;
            this.ReqLivePData();
        }

        private void FeedBackMItem_Click(object sender, EventArgs e)
        {
            // Passes Default=FBack to AboutPivotPage; the About item below passes Default=About.
            Uri uri = new Uri("/Views/AboutPivotPage.xaml?Default=FBack", UriKind.Relative);
            this.NavigationService.Navigate(uri);
        }

        private void AboutMItem_Click(object sender, EventArgs e)
        {
            Uri uri = new Uri("/Views/AboutPivotPage.xaml?Default=About", UriKind.Relative);
            this.NavigationService.Navigate(uri);
        }

        private void RetryMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mItem = sender as MenuItem;
            // The menu item's DataContext is the reminder row it belongs to. The change handler is
            // added here and removed by LivePChangeCallBack when the manager reports back.
            LivePromptItem item = mItem.DataContext as LivePromptItem;
            LivePromptManager.Instance.DataChangeNotify += new LivePromptsChangeNotify(LivePChangeCallBack);
            LivePromptManager.Instance.RetryAddItem(item);
        }

        /// <summary>
        /// Only ever disables delete-all, once the last item is gone; it never re-enables it.
        /// </summary>
        public void LivePChangeCallBack(LivePSChangeEventArgs args)
        {
            if (LivePromptManager.Instance.LivePromptItems.Count < 1)
            {
                SetDelAllBtnEnabled(false);
            }
            LivePromptManager.Instance.DataChangeNotify -= new LivePromptsChangeNotify(LivePChangeCallBack);
        }

        private void DelMItem_Cllick(object sender, RoutedEventArgs e)
        {
            MenuItem mItem = sender as MenuItem;
            LivePromptItem item = mItem.DataContext as LivePromptItem;         
            LivePromptManager.Instance.DataChangeNotify += new LivePromptsChangeNotify(LivePChangeCallBack);
            LivePromptManager.Instance.DelItem(item);
        }

        private void Refresh_Click(object sender, EventArgs e)
        {
            this.ErrorBarIsVisible = Visibility.Collapsed;
            ReqLivePData();
        }

        private void DelAll_Click(object sender, EventArgs e)
        {
            // The dialog warns that all reminders will be deleted, including bookings not yet
            // completed. Cancel leaves everything unchanged.
            MessageBoxResult result =
                MessageBox.Show("删除全部直播提醒数据，其中会包括那些未完成预约的直播提醒，确定要全部删除吗？", "直播提醒",
                MessageBoxButton.OKCancel);

            if (result == MessageBoxResult.Cancel)
                return;

            DelAllLivePData();
        }

        private void DelAllLivePData()
        {
            SetRefreshBtnEnabled(false);
            // Like the single-item handler, this subscription is removed in the callback, and the
            // flag is set so a suspension mid-request replays the delete-all on resume.
            m_bDelAllReqing = true;
            LivePromptManager.Instance.DelAllCompletedHandler += new UpLoadLPCompletedNotufy(DelAllComCallBack);
            LivePromptManager.Instance.DelAll();
        }

        /// <summary>
        /// Unsubscribes first, so each delete-all request gets exactly one callback. The button
        /// ends disabled after success and enabled after failure, so the user can try again.
        /// </summary>
        private void DelAllComCallBack(object sender, CustomCompletedEventArgs e)
        {
            LivePromptManager.Instance.DelAllCompletedHandler -= new UpLoadLPCompletedNotufy(DelAllComCallBack);
            m_bDelAllReqing = false;
            SetRefreshBtnEnabled(true);
            SetDelAllBtnEnabled(false);
            if (e.State == CompletedState.ReqSuccessed)
            {
                ShowDelAllSuccessPrompt();
                SetDelAllBtnEnabled(false);
            }
            else
            {
                ShowDelAllFailedPrompt();
                SetDelAllBtnEnabled(true);
            }
        }

        public void ShowDelAllSuccessPrompt()
        {
            ToastPrompt toast = new ToastPrompt
            {
                Title = "直播提醒",
                Message = "全部删除成功。",
                TextWrapping = TextWrapping.Wrap,
                FontSize = 28,
                Opacity = 1,
            };
            toast.Show();
        }

        public void ShowDelAllFailedPrompt()
        {
            ToastPrompt toast = new ToastPrompt
            {
                Title = "直播提醒",
                Message = "抱歉，全部删除失败，请稍候再试",
                TextWrapping = TextWrapping.Wrap,
                FontSize = 28,
                Opacity = 1,
            };
            toast.Show();
        }

        private void Setting_Click(object sender, EventArgs e)
        {
            Uri uri = new Uri("/Views/SettingPage.xaml", UriKind.Relative);
            this.NavigationService.Navigate(uri);
        }
        #endregion
        private void SetDelAllBtnEnabled(Boolean bIsEnabled)
        {
            // Relies on the delete-all button being the first application bar button.
            ApplicationBarIconButton delAllBtn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            delAllBtn.IsEnabled = bIsEnabled;
        }

        private void SetRefreshBtnEnabled(Boolean bIsEnabled)
        {
        }

        #region UI bindings
        /// <summary>
        /// These are dependency properties, so the bindings set in Loaded follow every change. The
        /// list stays collapsed until ShowData runs.
        /// </summary>
        public bool ProgressIndicatorIsVisible
        {
            get { return (bool)GetValue(ProgressIndicatorIsVisibleProperty); }
            set { SetValue(ProgressIndicatorIsVisibleProperty, value); }
        }
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty =
            DependencyProperty.Register(
            "ProgressIndicatorIsVisible",
            typeof(Boolean),
            typeof(LivePromptPage),
            new PropertyMetadata(false));

        public Visibility ErrorBarIsVisible
        {
            get { return (Visibility)GetValue(ErrorBarIsVisibleProperty); }
            set { SetValue(ErrorBarIsVisibleProperty, value); }
        }
        public static readonly DependencyProperty ErrorBarIsVisibleProperty =
            DependencyProperty.Register(
            "ErrorBarIsVisible",
            typeof(Visibility),
            typeof(LivePromptPage),
            new PropertyMetadata(Visibility.Collapsed));


        public Visibility ListBoxIsVisible
        {
            get { return (Visibility)GetValue(ListBoxIsVisibleProperty); }
            set { SetValue(ListBoxIsVisibleProperty, value); }
        }

        public static readonly DependencyProperty ListBoxIsVisibleProperty =
            DependencyProperty.Register(
            "ListBoxIsVisible",
            typeof(Visibility),
            typeof(LivePromptPage),
            new PropertyMetadata(Visibility.Collapsed));


        public String ErrorBarSubText
        {
            get { return (String)GetValue(ErrorBarSubTextProperty); }
            set { SetValue(ErrorBarSubTextProperty, value); }
        }

        public static readonly DependencyProperty ErrorBarSubTextProperty =
            DependencyProperty.Register(
            "ErrorBarSubText",
            typeof(String),
            typeof(LivePromptPage),
            new PropertyMetadata(""));

        #endregion

        #region private members

        /// <summary>
        /// Stays true only until the first OnNavigatedTo. It separates a newly constructed page,
        /// whether new or rebuilt after tombstoning, from one kept alive in the back stack.
        /// </summary>
        private bool isNewInstance = true;

        /// <summary>
        /// Set only when a new instance arrives by Back navigation, and read by Scroll_Loaded.
        /// </summary>
        bool m_bIsTombstone;                
        bool m_bLivePDataReqing;
        bool m_bDelAllReqing;

        /// <summary>
        /// These keys name the entries in the page's State dictionary written by SaveTempData.
        /// </summary>
        static readonly string m_sLivePDataReqingKey = "LivePDataReqing";
        static readonly string m_sDelAllReqingKey = "DelAllReqing";

        static readonly string m_sListBoxSPKey = "LivePListBoxSPosition";
        #endregion


    }
}

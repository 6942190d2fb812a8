/*
 * Shows the watch-history list held by the shared history model and drives its loading through
 * CommCenter. A fresh navigation requests the first page. When a new instance is reached by back
 * navigation, the saved request flags and scroll offset are restored from the page State
 * dictionary and the request is reissued or the model's state decides what to show. Leaving the
 * page backwards cancels any load and clears the model; leaving forwards saves the flags and
 * offset. Scrolling near the bottom pages in more entries. Four dependency properties drive the
 * progress indicators, the error bar and the list visibility through bindings set in code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Navigation;
using BRIVITRO.UserWP7Control;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;


namespace BRIVITRO.Views 
{
    public partial class MyHistoryPage : PhoneApplicationPage
    {
        #region 变量定义
        /// <summary>
        /// Keys in the page State dictionary, written in OnNavigatedFrom and read back and removed
        /// in ResumeTempData and ResumeListBoxPos.
        /// </summary>
        private static readonly string m_sHisDataReqingKey = "HisDataReqing";
        private static readonly string m_sIsHisMoreKey = "IsHIsMore";
        private static readonly string m_sHisListBoxSPKey = "HisListBoxSPosition";
        /// <summary>
        /// True only when a new instance was reached by back navigation; Scroll_Loaded uses it to
        /// restore the saved scroll offset.
        /// </summary>
        private bool m_bIsTombstone = false;

        /// <summary>
        /// Marks the in-flight request as a paging request rather than a first load, so resume can
        /// reissue the same kind of request.
        /// </summary>
        private bool m_bIsHisDataMore = false;
        /// <summary>
        /// True from ReqData or GetMoreData until their completion handler runs; it blocks further
        /// paging and the delete actions meanwhile.
        /// </summary>
        private bool m_bHisDataReqing = false;

        private ScrollViewer m_ScrollViewer;

        /// <summary>
        /// Built on each play action and read later by the dispatcher callback queued in the same
        /// handler.
        /// </summary>
        ExpandVodItem m_ExpandVodItem;
        #endregion


        #region 界面定义变量
        /// <summary>
        /// Bound to both IsVisible and IsIndeterminate of the system tray indicator, so it animates
        /// only while shown.
        /// </summary>
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty = DependencyProperty.Register(
            "ProgressIndicatorIsVisible",
            typeof(bool),
            typeof(MyHistoryPage),
            new PropertyMetadata(false));

        public static readonly DependencyProperty HisErrorBarIsVisibleProperty = DependencyProperty.Register(
            "HisErrorBarIsVisible",
            typeof(Visibility),
            typeof(MyHistoryPage),
            new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty HisListBoxIsVisibleProperty = DependencyProperty.Register(
            "HisListBoxIsVisible",
            typeof(Visibility),
            typeof(MyHistoryPage),
            new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Bound in CustomProIndicator_Loaded to the paging indicator at the list's end.
        /// </summary>
        public static readonly DependencyProperty MoreProgressBarIsVisibleProperty = DependencyProperty.Register(
            "MoreProgressBarIsVisible",
            typeof(bool),
            typeof(MyHistoryPage),
            new PropertyMetadata(false));

        #endregion


        DataBaseComMethod ComMethod = new DataBaseComMethod();
        public MyHistoryPage()
        {
            InitializeComponent();
            // The page is its own DataContext so XAML bindings resolve against its properties; the
            // code-made bindings use Source = this as well.
            this.DataContext = this;
            this.Loaded += new RoutedEventHandler(HisPage_Loaded);
        }


        #region binding属性
        public bool ProgressIndicatorIsVisible
        {
            get { return (bool)GetValue(ProgressIndicatorIsVisibleProperty); }
            set { SetValue(ProgressIndicatorIsVisibleProperty, value); }
        }

        public Visibility HisErrorBarIsVisible
        {
            get { return (Visibility)GetValue(HisErrorBarIsVisibleProperty); }
            set { SetValue(HisErrorBarIsVisibleProperty, value); }
        }

        public Visibility HisListBoxIsVisible
        {
            get { return (Visibility)GetValue(HisListBoxIsVisibleProperty); }
            set { SetValue(HisListBoxIsVisibleProperty, value); }
        }

        public bool MoreProgressBarIsVisible
        {
            get { return (bool)GetValue(MoreProgressBarIsVisibleProperty); }
            set { SetValue(MoreProgressBarIsVisibleProperty, value); }
        }

        #endregion

        /// <summary>
        /// True only until the first OnNavigatedTo, which separates a freshly built page from one
        /// kept in memory and returned to.
        /// </summary>
        bool isNewInstance = true;
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            ComMethod.NavigationService = NavigationService;
            // Fresh navigation: load from the start with no state to restore.
            if (isNewInstance && e.NavigationMode == NavigationMode.New)
            {
                m_bIsTombstone = false;
                ReqData();
            }
            else if (isNewInstance && e.NavigationMode == NavigationMode.Back)
            {
                // A new instance reached by going back has been rebuilt from saved state, so the
                // flags are read from State before deciding what to request.
                m_bIsTombstone = true;
                ResumeTempData();
                Tombstone_ReqData();
            }
            else
            {
                // A page kept in memory already shows its data, so nothing is reloaded.
                m_bIsTombstone = false;
            }
			
			// Runs on every arrival so the delete-all button matches the model, which may have
			// changed while the page was away.
			DelAllBtnIsEnabled();
            isNewInstance = false;
			
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Back means this page is being left for good: the pending load is cancelled and the
            // model cleared (state UnLoaded), so the next visit loads afresh.
            if (e.NavigationMode == NavigationMode.Back)
            {
                if (m_bHisDataReqing)
                {
                    CommCenter.Instance.GetHistoryDataModel().CancelWorking();
                }
                CommCenter.Instance.GetHistoryDataModel().Clear();
                return;
            }
            // Flags are stored as strings and parsed with Boolean.Parse in ResumeTempData; the
            // offset is stored as a double and read back through ToString and Double.Parse.
            State[m_sHisDataReqingKey] = m_bHisDataReqing.ToString();
            State[m_sIsHisMoreKey] = m_bIsHisDataMore.ToString();
            ScrollViewer scrollViewer = App.FindSimpleVisualChild<ScrollViewer>(listbox_His);
            if (scrollViewer != null)
            {
                State[m_sHisListBoxSPKey] = scrollViewer.VerticalOffset;
            }
        }

        /// <summary>
        /// Sets up the indicator and the Visibility bindings of the list and error bar each time
        /// the page loads.
        /// </summary>
        private void HisPage_Loaded(object sender, RoutedEventArgs e)
        {
            initProgressIndicator();
            
            // listbox_His binding
            Binding his_listbox_binding = new Binding()
            {
                Path = new PropertyPath("HisListBoxIsVisible"),
                Source = this
            };
            BindingOperations.SetBinding(this.listbox_His, ListBox.VisibilityProperty, his_listbox_binding);

            // HisErrorBar binding
            Binding hisbar_binding = new Binding()
            {
                Path = new PropertyPath("HisErrorBarIsVisible"),
                Source = this
            };
            BindingOperations.SetBinding(this.HisErrorBar, StackPanel.VisibilityProperty, hisbar_binding);
        }

        #region initialization
        private void initProgressIndicator()
        {
            // A new indicator is created and bound each time, replacing whatever the system tray
            // held before.
            SystemTray.ProgressIndicator = new ProgressIndicator();
            SystemTray.ProgressIndicator.Text = App.WaitString;

            Binding progressbinding = new Binding()
            {
                Path = new PropertyPath("ProgressIndicatorIsVisible"),
                Source = this
            };
            BindingOperations.SetBinding(SystemTray.ProgressIndicator,
                ProgressIndicator.IsVisibleProperty,
                progressbinding);
            BindingOperations.SetBinding(SystemTray.ProgressIndicator,
                ProgressIndicator.IsIndeterminateProperty,
                progressbinding);
        }
        #endregion

        private void ResumeTempData()
        {
            // Each key is removed after it is read, so a later resume does not reuse stale values.
            if (State.ContainsKey(m_sHisDataReqingKey))
            {
                m_bHisDataReqing = Boolean.Parse(State[m_sHisDataReqingKey].ToString());
                State.Remove(m_sHisDataReqingKey);
            }
            if (State.ContainsKey(m_sIsHisMoreKey))
            {
                m_bIsHisDataMore = Boolean.Parse(State[m_sIsHisMoreKey].ToString());
                State.Remove(m_sIsHisMoreKey);
            }
        }

        private void ResumeListBoxPos()
        {
            if (State.ContainsKey(m_sHisListBoxSPKey))
            {
                // The key is removed only when the scroll viewer is found, so a later call can
                // still restore the offset.
                ScrollViewer scrollViewer = App.FindSimpleVisualChild<ScrollViewer>(listbox_His);
                if (scrollViewer != null)
                {
                    double dPos = Double.Parse(State[m_sHisListBoxSPKey].ToString());
                    // Layout is updated first so the extent includes the current items before
                    // scrolling to the saved offset.
                    scrollViewer.UpdateLayout();
                    scrollViewer.ScrollToVerticalOffset(dPos);
                    State.Remove(m_sHisListBoxSPKey);
                }
            }
        }
        private void Tombstone_ReqData()
        {
            // A request was in flight when the page was deactivated.
            if (m_bHisDataReqing)
            {
                if (m_bIsHisDataMore)
                {
                    // For a paging request the loaded entries are shown and the next page is asked
                    // for again; both flags are already true from the restored state, so
                    // GetMoreData stays blocked until DownLoadMoreHisDataCompleted clears them.
                    ProgressIndicatorIsVisible = true;
                    ShowHisData();
                    CommCenter.Instance.GetMoreHistoryData(DownLoadMoreHisDataCompleted);
                }
                else
                {
                    ReqData();
                }
            }
            else
            {
                // No request was in flight, so the model's state decides: UnLoaded reloads, Loaded
                // shows the entries, Error shows the error bar, and any other state changes
                // nothing.
                switch (CommCenter.Instance.GetHistoryDataModel().ModelState)
                {
                    case DataModelState.UnLoaded:
                        {
                            ReqData();
                        }
                        break;
                    case DataModelState.Loaded:
                        {
                            ShowHisData();
                        }
                        break;
                    case DataModelState.Error:
                        {
                            HisErrorBarIsVisible = Visibility.Visible;
                        }
                        break;
                }
            }
            
        }
        private void ShowHisData()
        {
            HisListBoxIsVisible = Visibility.Visible;
            // ItemsSource is set to the collection instance the model holds now, because a first
            // load replaces that instance.
            listbox_His.ItemsSource = CommCenter.Instance.GetHistoryDataModel().ExpVodItems;
        }
        private void ReqData()
        {
            // Set before the request so scrolling cannot start a paging request and the delete
            // actions are refused until the load completes.
            m_bHisDataReqing = true;
            ProgressIndicatorIsVisible = true;
            CommCenter.Instance.GetHistoryData(DownLoadLHisDataCompleted);
        }

        private void DownLoadLHisDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            // On success the list is rebound to the model's current collection; on failure the
            // list is hidden and the error bar shown. In both cases the flags are cleared and the
            // delete-all button refreshed.
            if (e.State == CompletedState.ReqSuccessed)
            {
                HisListBoxIsVisible = Visibility.Visible;
                listbox_His.ItemsSource = CommCenter.Instance.GetHistoryDataModel().ExpVodItems;
            }
            else
            {
                HisListBoxIsVisible = Visibility.Collapsed;
                HisErrorBarIsVisible = Visibility.Visible;
            }
            m_bHisDataReqing = false;
            ProgressIndicatorIsVisible = false;
            DelAllBtnIsEnabled();
        }

        private void GetMoreData()
        {
            // Refuses while any request is in flight or all stored records are loaded, e.g. with
            // 42 of 42 held nothing is requested.
            if (m_bHisDataReqing || !CommCenter.Instance.GetHistoryDataModel().HasMoreData())
            {
                return;
            }
            MoreProgressBarIsVisible = true;

            m_bIsHisDataMore = true;
            m_bHisDataReqing = true;
            ProgressIndicatorIsVisible = true;
            CommCenter.Instance.GetMoreHistoryData(DownLoadMoreHisDataCompleted);
        }

        private void DownLoadMoreHisDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            // e.State is not read: on success the model has already appended to the collection the
            // list is bound to, so only the flags and indicators are reset.
            MoreProgressBarIsVisible = false;
            m_bHisDataReqing = false;
            m_bIsHisDataMore = false;
            ProgressIndicatorIsVisible = false;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 below raises this event again with no added items;
            // this check makes that second call do nothing.
            if (e.AddedItems.Count > 0)
            {
                VodItem item = (sender as ListBox).SelectedItem as VodItem;

                NavigationService.Navigate(new Uri("/Views/VodPlayer.xaml", UriKind.Relative));
                FrameworkElement root = Application.Current.RootVisual as FrameworkElement;
                // The selected item becomes the root visual's DataContext as the page navigates to
                // the player.
                root.DataContext = item;
                DateTime dt = DateTime.Now;
                m_ExpandVodItem = new ExpandVodItem(item, ref dt);

                // Queued on the dispatcher so it runs after this handler returns: the play count
                // is uploaded, and the model moves the entry to the front only when the stored
                // history record was added.
                Deployment.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    CommCenter.Instance.UpLoadPlayCounts(m_ExpandVodItem.Id);

                    if (CommCenter.Instance.AddHistoryRecord(m_ExpandVodItem))
                    {
                        CommCenter.Instance.GetHistoryDataModel().AddHistoryRecord(m_ExpandVodItem);
                    }
                }));

                // Clearing the selection lets the same entry be tapped again.
                listbox_His.SelectedIndex = -1;
            }
        }

        private void DelItem_Click(object sender, RoutedEventArgs e)
        {
            // Deleting is refused with a toast while a load is running, since the model's list is
            // still changing.
            if (m_bHisDataReqing)
            {
                this.showWaitPrompt();
                return;
            }

            MenuItem menuItem = sender as MenuItem;
            VodItem item = menuItem.DataContext as VodItem;

            // The stored record is deleted first; the in-memory entry is removed and the button
            // refreshed only when that delete succeeds.
            if (DataManager.Instance.DelHistoryRecord(item.Id))
            {
                CommCenter.Instance.GetHistoryDataModel().DelHistoryRecord(item.Id);
                DelAllBtnIsEnabled();
            }
        }

        /// <summary>
        /// Same play path as a list tap, without the selection reset.
        /// </summary>
        private void PlayMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            VodItem item = menuItem.DataContext as VodItem;

            NavigationService.Navigate(new Uri("/Views/VodPlayer.xaml", UriKind.Relative));
            FrameworkElement root = Application.Current.RootVisual as FrameworkElement;
            root.DataContext = item;
            DateTime dt = DateTime.Now;
            m_ExpandVodItem = new ExpandVodItem(item, ref dt);

            Deployment.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                CommCenter.Instance.UpLoadPlayCounts(m_ExpandVodItem.Id);

                if (CommCenter.Instance.AddHistoryRecord(m_ExpandVodItem))
                {
                    CommCenter.Instance.GetHistoryDataModel().AddHistoryRecord(m_ExpandVodItem);
                }
            }));
        }

        private void DelAllItem_Click(object sender, EventArgs e)
        {
            if (m_bHisDataReqing)
            {
                this.showWaitPrompt();
                return;
            }

            // After the user confirms, all stored records are deleted, and only then the model,
            // which also cancels any load before clearing.
            MessageBoxResult result = MessageBox.Show("确定要删除全部历史记录吗？",
                "历史记录", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                if (DataManager.Instance.DelAllHistoryRecord())
                {
                    CommCenter.Instance.GetHistoryDataModel().DelAllHistoryRecord();
                    DelAllBtnIsEnabled();
                }
            }
        }


        /// <summary>
        /// Treats the first application bar button as the delete-all button, enabled only while the
        /// model holds entries.
        /// </summary>
        private void DelAllBtnIsEnabled()
        {
            if (CommCenter.Instance.GetHistoryDataModel().ExpVodItems.Count > 0)
            {
                ApplicationBarIconButton DelAllBtn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                DelAllBtn.IsEnabled = true;
            }
            else
            {
                ApplicationBarIconButton DelAllBtn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                DelAllBtn.IsEnabled = false;
            }
        }


        /// <summary>
        /// Shows a centered wrapping toast saying a request is running.
        /// </summary>
        private void showWaitPrompt()
        {
            Coding4Fun.Phone.Controls.ToastPrompt toast = new Coding4Fun.Phone.Controls.ToastPrompt();
            toast.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            toast.FontSize = 28.0;
            toast.Opacity = 1.0;
            toast.Message = "抱歉，数据请求中，请稍候再试。";
            toast.TextWrapping = TextWrapping.Wrap;
            toast.Show();
        }
  
        #region event handler
        private void Scroll_Loaded(object sender, RoutedEventArgs e)
        {
            // Kept for the paging check in visStateGroup_CurStateChanged.
            m_ScrollViewer = sender as ScrollViewer;
            if (m_bIsTombstone)
            {
                ResumeListBoxPos();
            }
            
            // The "ScrollStates" group is looked up on the scroll viewer's first visual child;
            // removing the handler before adding it keeps repeated Loaded events from attaching it
            // twice.
            FrameworkElement child = VisualTreeHelper.GetChild(sender as ScrollViewer, 0) as FrameworkElement;
            if (child != null)
            {
                VisualStateGroup vis = ComMethod.FindVisualState(child, "ScrollStates");
                vis.CurrentStateChanged -= visStateGroup_CurStateChanged;
                vis.CurrentStateChanged += visStateGroup_CurStateChanged;
            }
        }

        private void visStateGroup_CurStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            string NewState = e.NewState.Name;
            if (NewState == "NotScrolling")
            {
                // Paging starts when the content left below the top of the view is at most 1.5
                // viewports, e.g. extent 2000, offset 1200 and viewport 600 give 800 ≤ 900, so
                // more is requested, while offset 1000 gives 1000 > 900 and nothing is requested.
                double remainingHeight = m_ScrollViewer.ExtentHeight - m_ScrollViewer.VerticalOffset;
                double senseHeight = m_ScrollViewer.ViewportHeight * 1.5;
                double ScrollableHeight = m_ScrollViewer.ScrollableHeight;
                if (remainingHeight <= senseHeight)
                {
                    GetMoreData();
                }
            }
        }
        private void CustomProIndicator_Loaded(object sender, RoutedEventArgs e)
        {
            // Binds the paging indicator's IsVisible to MoreProgressBarIsVisible once the control
            // is created.
            CustomProIndicator pro = sender as CustomProIndicator;
            Binding probinding = new Binding()
            {
                Path = new PropertyPath("MoreProgressBarIsVisible"),
                Source = this
            };
            BindingOperations.SetBinding(pro,
                CustomProIndicator.IsVisibleProperty,
                probinding);
        }
        private void Retry_GetData(object sender, RoutedEventArgs e)
        {
            // The error bar is hidden and a full first-page load starts again.
            HisErrorBarIsVisible = Visibility.Collapsed;
            ReqData();
        }

        private void ResetDataBase(object sender, RoutedEventArgs e)
        {
            ComMethod.ResetDataBase();
        }

        private void ShareMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Shares the entry only when a share account is bound; otherwise a prompt to bind one
            // is shown.
            if (ShareManager.Instance.HasBind())
            {
                MenuItem menuItem = sender as MenuItem;
                VodItem item = menuItem.DataContext as VodItem;
                ComMethod.ShareVod(item);
            }
            else
            {
                ComMethod.ShowShareBindPrompt();
            }
        }

        /// <summary>
        /// These menu handlers only pass navigation on to the shared DataBaseComMethod helper.
        /// </summary>
        private void FeedBackMItem_Click(object sender, EventArgs e)
        {
            ComMethod.NavigatedToFBackPage();
        }

        private void AboutMItem_Click(object sender, EventArgs e)
        {
            ComMethod.NavigatedToAboutPage();
        }

        private void Setting_Click(object sender, EventArgs e)
        {
            ComMethod.NavigatedToSettingPage();
        }
        #endregion
    }
}

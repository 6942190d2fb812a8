/*
 * Shows a list of video items from a shared home-more data model held by CommCenter, asking for a
 * first page at a start count and for further pages when the user stops scrolling near the bottom.
 * Requests run through WebAyncCommand objects, and their completion handlers set the page's
 * dependency properties, which the Loaded handlers bind to the list, error bar and progress
 * indicators. Leaving by any mode other than Back stores the commands, start count and scroll
 * offset in page State. A recreated page reached by Back restores them, re-attaches its handlers
 * and lets Tombstone_ReqData pick what to redo, while Scroll_Loaded restores the offset.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Media;
using System.Windows.Data;
using System.IO.IsolatedStorage;
namespace BRIVITRO.Views
{
    public partial class HomeShowPage : PhoneApplicationPage
    {
        /// <summary>
        /// Keys into the page State dictionary, written by SaveTempData and read and removed by
        /// ResumeTempData and ResumeListBoxPos.
        /// </summary>
        private static readonly string m_sReqDataCommandKey = @"ReqHMoreDataCommand";
        private static readonly string m_sReqMoreDataCommandKey = @"ReqHMoreMoreDataCommand";
        private static readonly string m_sStartCountKey = @"StartCount";
        private static readonly string m_sListBoxSPKey = @"HMoreListBoxSPosition";

        /// <summary>
        /// True only until the first OnNavigatedTo on this object, so a Back navigation that still
        /// sees true means a fresh page object was built, not the surviving one.
        /// </summary>
        private bool isNewInstance = true;
        /// <summary>
        /// Set on each OnNavigatedTo and read by Scroll_Loaded to decide whether a saved scroll
        /// offset should be restored.
        /// </summary>
        private bool m_bIsTombstone;
        /// <summary>
        /// Kept across navigation so IsCompleted can show, after a restore, whether a request was
        /// still pending and must be reissued.
        /// </summary>
        private CommandInterface m_ReqDataCommand;
        private CommandInterface m_ReqMoreDataCommand;

        /// <summary>
        /// Start index passed to CommCenter.ReqHMoreData; taken from the query string, or from
        /// State after a restore.
        /// </summary>
        private int m_nStartCount = 0;

        private CommonMethod ComMethod = new CommonMethod();
        private ScrollViewer m_ScrollViewer;

        /// <summary>
        /// The Loaded handlers bind UI elements to these properties with the page as Source, so
        /// completion handlers only set properties and the UI follows; defaults keep every
        /// indicator, the list and the error bar hidden.
        /// </summary>
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty =
            DependencyProperty.Register("ProgressIndicatorIsVisible", typeof(bool), typeof(HomeShowPage), new PropertyMetadata(false));

        public static readonly DependencyProperty ErrorBarIsVisibleProperty =
            DependencyProperty.Register("ErrorBarIsVisible", typeof(System.Windows.Visibility), typeof(HomeShowPage), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty ListBoxIsVisibleProperty =
            DependencyProperty.Register("ListBoxIsVisible", typeof(System.Windows.Visibility), typeof(HomeShowPage), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty ErrorBarSubTextProperty =
            DependencyProperty.Register("ErrorBarSubText", typeof(string), typeof(HomeShowPage), new PropertyMetadata(""));

        public static readonly DependencyProperty MoreProgressBarIsVisibleProperty =
            DependencyProperty.Register("MoreProgressBarIsVisible", typeof(bool), typeof(HomeShowPage), new PropertyMetadata(false));

        /// <summary>
        /// Bound to both IsVisible and IsIndeterminate of the system tray indicator, so it animates
        /// only while shown.
        /// </summary>
        public bool ProgressIndicatorIsVisible
        {
            get
            {
                return (bool)GetValue(ProgressIndicatorIsVisibleProperty);
            }
            set
            {
                this.SetValue(ProgressIndicatorIsVisibleProperty, value);
            }
        }

        public Visibility ErrorBarIsVisible
        {
            get
            {
                return (Visibility)GetValue(ErrorBarIsVisibleProperty);
            }
            set
            {
                this.SetValue(ErrorBarIsVisibleProperty, value);
            }
        }

        public Visibility ListBoxIsVisible
        {
            get
            {
                return (Visibility)GetValue(ListBoxIsVisibleProperty);
            }
            set
            {
                this.SetValue(ListBoxIsVisibleProperty, value);
            }
        }

        public string ErrorBarSubText
        {
            get
            {
                return (string)GetValue(ErrorBarSubTextProperty);
            }
            set
            {
                this.SetValue(ErrorBarSubTextProperty, value);
            }
        }

        /// <summary>
        /// Bound by CustomProIndicator_Loaded to the paging indicator under the list.
        /// </summary>
        public bool MoreProgressBarIsVisible
        {
            get
            {
                return (bool)GetValue(MoreProgressBarIsVisibleProperty);
            }
            set
            {
                this.SetValue(MoreProgressBarIsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Bindings are wired in HomeShowPage_Loaded, so they are set again each time the page
        /// loads.
        /// </summary>
        public HomeShowPage()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(HomeShowPage_Loaded);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            ComMethod.NavigationService = this.NavigationService;

            // For a query of StartCount=20, m_nStartCount becomes 20; an empty value keeps the
            // previous count, and a non-numeric one makes int.Parse throw.
            string sStartCount = this.NavigationContext.QueryString["StartCount"];
            if (!string.IsNullOrEmpty(sStartCount))
            {
                m_nStartCount = int.Parse(sStartCount);
            }

            // BeginTime is written to the shared model before any request below is issued, so that
            // request runs with it already set.
            string sBTime = this.NavigationContext.QueryString["BTime"];
            if (!string.IsNullOrEmpty(sBTime))
            {
                CommCenter.Instance.GetHomeMoreDataModel().BeginTime = long.Parse(sBTime);
            }

            // A new instance on New navigation loads fresh data; a new instance on Back is a
            // restore from tombstone; any other case reuses an instance whose list is already
            // bound, so nothing is requested.
            if (isNewInstance && e.NavigationMode == NavigationMode.New)
            {
                m_bIsTombstone = false;
                ReqHMoreData();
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
            // Cleared so later navigations to this same object take the last branch.
            isNewInstance = false;

            // Call the base class method.
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Back means the page is leaving the back stack, so the shared model is cleared; any other
        /// mode may tombstone the page, so its state is saved.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            if (e.NavigationMode == NavigationMode.Back)
            {
                CommCenter.Instance.GetHomeMoreDataModel().Clear();
            }
            else
            {
                SaveTempData();
            }
        }

        void HomeShowPage_Loaded(object sender, RoutedEventArgs e)
        {
            initProgressIndicator();

            Binding binding = new Binding("ListBoxIsVisible")
            {
                Source = this
            };
            this.listbox_HMore.SetBinding(ListBox.VisibilityProperty, binding);

            Binding errorbarBinding = new Binding("ErrorBarIsVisible")
            {
                Source = this
            };
            this.HMoreErrorBar.SetBinding(UserWP7Control.ErrorBar.VisibilityProperty, errorbarBinding);

            Binding subTextBinding = new Binding("ErrorBarSubText")
            {
                Source = this
            };
            this.HMoreErrorBar.SetBinding(UserWP7Control.ErrorBar.SubTextProperty, subTextBinding);
        }

        /// <summary>
        /// A new tray indicator is created on each load with App.WaitString as its text, then bound
        /// to this page.
        /// </summary>
        private void initProgressIndicator()
        {
            SystemTray.ProgressIndicator = new ProgressIndicator();
            SystemTray.ProgressIndicator.Text = App.WaitString;
            Binding visibilitybinding = new Binding("ProgressIndicatorIsVisible")
            {
                Source = this
            };
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsVisibleProperty, visibilitybinding);

            Binding indetiminatebinding = new Binding("ProgressIndicatorIsVisible")
            {
                Source = this
            };
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsIndeterminateProperty, indetiminatebinding);
        }

        /// <summary>
        /// Decides what to redo after a tombstone from the restored commands. An unfinished first
        /// request is reissued. An unfinished paging request shows the existing items and reissues
        /// paging. Otherwise the page shows whatever state the shared model reached; UnLoaded does
        /// nothing.
        /// </summary>
        private void Tombstone_ReqData()
        {
            if (m_ReqDataCommand != null && !m_ReqDataCommand.IsCompleted)
            {
                ReqHMoreData();
            }
            else if (m_ReqMoreDataCommand != null && !m_ReqMoreDataCommand.IsCompleted)
            {
                ShowData();
                ReqMoreHMoreData();
            }
            else
            {
                switch (CommCenter.Instance.GetHomeMoreDataModel().ModelState)
                {
                    case DataModelState.UnLoaded:
                        break;
                    case DataModelState.Loaded:
                        ShowData();
                        break;
                    case DataModelState.Error:
                        ErrorBarIsVisible = Visibility.Visible;
                        showErrorBar(CommCenter.Instance.GetHomeMoreDataModel().ErrorCode);
                        break;
                }
            }
        }

        /// <summary>
        /// Binds the list to the model's items as they are now, used when the data already arrived
        /// before this instance existed.
        /// </summary>
        private void ShowData()
        {
            ListBoxIsVisible = Visibility.Visible;

            this.listbox_HMore.ItemsSource = CommCenter.Instance.GetHomeMoreDataModel().VodItems;
        }

        #region Tombstone
        /// <summary>
        /// The commands go into State as objects; the scroll offset is stored only when a
        /// ScrollViewer is found inside the list's visual tree.
        /// </summary>
        private void SaveTempData()
        {
            State[m_sReqDataCommandKey] = m_ReqDataCommand;
            State[m_sReqMoreDataCommandKey] = m_ReqMoreDataCommand;
            State[m_sStartCountKey] = m_nStartCount;

            ScrollViewer viewer = App.FindSimpleVisualChild<ScrollViewer>(listbox_HMore);
            if (viewer != null)
            {
                State[m_sListBoxSPKey] = viewer.VerticalOffset;
            }
        }

        /// <summary>
        /// Each value is removed once read, so a later restore cannot pick up stale entries; a
        /// stored value that is not a WebAyncCommand yields null and gets no handler.
        /// </summary>
        private void ResumeTempData()
        {
            if (State.ContainsKey(m_sReqDataCommandKey))
            {
                m_ReqDataCommand = State[m_sReqDataCommandKey] as WebAyncCommand;
                if (m_ReqDataCommand != null)
                {
                    // Attaches this instance's handler so a completion updates this page and its
                    // bindings.
                    m_ReqDataCommand.CompletedHandler += new DownLoadDataCompletedNotify(DownLoadDataCompleted);
                }
                State.Remove(m_sReqDataCommandKey);
            }

            if (State.ContainsKey(m_sReqMoreDataCommandKey))
            {
                m_ReqMoreDataCommand = State[m_sReqMoreDataCommandKey] as WebAyncCommand;
                if (m_ReqMoreDataCommand != null)
                {
                    m_ReqMoreDataCommand.CompletedHandler += new DownLoadDataCompletedNotify(DLMoreDataCompleted);
                }
                State.Remove(m_sReqMoreDataCommandKey);
            }

            if (State.ContainsKey(m_sStartCountKey))
            {
                // Read back through ToString and int.Parse rather than a direct cast.
                m_nStartCount = int.Parse(State[m_sStartCountKey].ToString());
                State.Remove(m_sStartCountKey);
            }
        }
        #endregion

        #region DataProcess
        /// <summary>
        /// The command and its handler are created once and reused, so a retry or a restore does
        /// not attach a second handler; unlike paging there is no IsCompleted check, so each call
        /// reissues the request.
        /// </summary>
        private void ReqHMoreData()
        {
            if (m_ReqDataCommand == null)
            {
                m_ReqDataCommand = new WebAyncCommand();
                m_ReqDataCommand.CompletedHandler += new DownLoadDataCompletedNotify(DownLoadDataCompleted);
            }
            m_ReqDataCommand.DoWork(new AyncWork(ReqHMoreData_Imp));
        }

        /// <summary>
        /// Shows the tray indicator before the request starts; DownLoadDataCompleted hides it
        /// again.
        /// </summary>
        private void ReqHMoreData_Imp(DownLoadDataCompletedNotify CompletedHandler)
        {
            ProgressIndicatorIsVisible = true;
            CommCenter.Instance.ReqHMoreData(m_nStartCount, CompletedHandler);
        }

        /// <summary>
        /// Success binds the list to the model's items; failure hides the list and shows the error
        /// bar; any other state only hides the tray indicator.
        /// </summary>
        private void DownLoadDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            if (e.State == CompletedState.ReqSuccessed)
            {
                ListBoxIsVisible = Visibility.Visible;

                this.listbox_HMore.ItemsSource = CommCenter.Instance.GetHomeMoreDataModel().VodItems;
            }
            else if (e.State == CompletedState.ReqFailed)
            {
                ListBoxIsVisible = Visibility.Collapsed;
                ErrorBarIsVisible = Visibility.Visible;
                showErrorBar(e.ErrorCode);
            }

            ProgressIndicatorIsVisible = false;
        }

        /// <summary>
        /// Creates the paging command and its handler once, on first use.
        /// </summary>
        private void ReqMoreHMoreData()
        {
            if (m_ReqMoreDataCommand == null)
            {
                m_ReqMoreDataCommand = new WebAyncCommand();
                m_ReqMoreDataCommand.CompletedHandler += new DownLoadDataCompletedNotify(DLMoreDataCompleted);
            }
            // 判断命令是否处于完成状态
            if (m_ReqMoreDataCommand.IsCompleted)
                m_ReqMoreDataCommand.DoWork(new AyncWork(ReqMoreData_Imp));
        }

        /// <summary>
        /// No start index is passed here, unlike the first request; CommCenter.ReqMoreHMoreData
        /// gets only the completion handler.
        /// </summary>
        private void ReqMoreData_Imp(DownLoadDataCompletedNotify CompletedHandler)
        {
            MoreProgressBarIsVisible = true;
            CommCenter.Instance.ReqMoreHMoreData(CompletedHandler);
        }

        /// <summary>
        /// Only hides the paging indicator; the list is not rebound here.
        /// </summary>
        private void DLMoreDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            MoreProgressBarIsVisible = false;
        }

        #endregion

        #region ProcessError
        /// <summary>
        /// The sub text is App.ErrorString for every code; the code argument is not read.
        /// </summary>
        private void showErrorBar(ModelErrorCode code)
        {
            ErrorBarSubText = App.ErrorString;
        }
        #endregion

        /// <summary>
        /// UpdateLayout runs before scrolling so the viewer has measured the restored items; the
        /// key is removed only when a viewer was found, so a later Scroll_Loaded can try again.
        /// </summary>
        private void ResumeListBoxPos()
        {
            if (State.ContainsKey(m_sListBoxSPKey))
            {
                ScrollViewer viewer = App.FindSimpleVisualChild<ScrollViewer>(listbox_HMore);
                if (viewer != null)
                {
                    double oOffset = double.Parse(State[m_sListBoxSPKey].ToString());
                    viewer.UpdateLayout();
                    viewer.ScrollToVerticalOffset(oOffset);
                    State.Remove(m_sListBoxSPKey);
                }
            }
        }

        /// <summary>
        /// Adds the item with the current time as a favorite; on success the item is flagged as a
        /// favorite, otherwise a failure prompt is shown.
        /// </summary>
        private void FavMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            VodItem vodItem = mi.DataContext as VodItem;

            DateTime oCurTime = DateTime.Now;
            FavVodItem favItem = new FavVodItem(vodItem, ref oCurTime);
            if (CommCenter.Instance.AddFavoritesRecord(favItem))
            {
                vodItem.IsFav = true;
            }
            else
            {
                ComMethod.ShowFavFailedPrompt();
            }
        }

        /// <summary>
        /// Resetting SelectedIndex to -1 lets a second tap on the same item raise SelectionChanged
        /// again; the reset itself raises the event with no added items, which the Count check
        /// ignores.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                VodItem vodItem = (sender as ListBox).SelectedItem as VodItem;
                ComMethod.PlayVodItem(vodItem);
                listbox_HMore.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Plays the item the context menu was opened on, as a tap on the row does.
        /// </summary>
        private void PlayMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            VodItem vodItem = mi.DataContext as VodItem;
            ComMethod.PlayVodItem(vodItem);
        }

        /// <summary>
        /// The viewer is stored for visStateGroup_CurStateChanged; removing the handler before
        /// adding it keeps repeated Loaded events from subscribing twice.
        /// </summary>
        private void Scroll_Loaded(object sender, RoutedEventArgs e)
        {
            m_ScrollViewer = sender as ScrollViewer;

            if (m_bIsTombstone)
            {
                ResumeListBoxPos();
            }
            ScrollViewer viewer = sender as ScrollViewer;
            FrameworkElement scrollControl = VisualTreeHelper.GetChild(viewer, 0) as FrameworkElement;
            if (scrollControl != null)
            {
                VisualStateGroup scrollStateGroup = ComMethod.FindVisualState(scrollControl, "ScrollStates");
                scrollStateGroup.CurrentStateChanged -= visStateGroup_CurStateChanged;
                scrollStateGroup.CurrentStateChanged += visStateGroup_CurStateChanged;
            }
        }

        /// <summary>
        /// With ExtentHeight 3000, VerticalOffset 2000 and ViewportHeight 800, remaining is 1000
        /// and the threshold is 1200, so more data is requested; the remaining height still
        /// includes the visible viewport.
        /// </summary>
        private void visStateGroup_CurStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            string sState = e.NewState.Name;
            if (sState == "NotScrolling")
            {
                double remainingHeight = m_ScrollViewer.ExtentHeight - m_ScrollViewer.VerticalOffset;
                double senseHeight = m_ScrollViewer.ViewportHeight * 1.5;

                if (remainingHeight <= senseHeight)
                {
                    ReqMoreHMoreData();
                }
            }
        }

        /// <summary>
        /// Sharing needs a bound account; without one the bind prompt is shown instead.
        /// </summary>
        private void ShareMItem_Cllick(object sender, RoutedEventArgs e)
        {
            if(ShareManager.Instance.HasBind())
            {
                MenuItem mi = sender as MenuItem;
                VodItem vodItem = mi.DataContext as VodItem;
                ComMethod.ShareVod(vodItem);
            }
            else
            {
                ComMethod.ShowShareBindPrompt();
            }
        }

        /// <summary>
        /// Binds the paging indicator when it loads, since it is reached through its Loaded event.
        /// </summary>
        private void CustomProIndicator_Loaded(object sender, RoutedEventArgs e)
        {
            UserWP7Control.CustomProIndicator proIndicator = sender as UserWP7Control.CustomProIndicator;
            Binding binding = new Binding("MoreProgressBarIsVisible")
            {
                Source = this
            };
            proIndicator.SetBinding(UserWP7Control.CustomProIndicator.IsVisibleProperty, binding);
        }

        /// <summary>
        /// Hides the error bar and reissues the first request with the same start count.
        /// </summary>
        private void ReqData_Retry(object sender, RoutedEventArgs e)
        {
            ErrorBarIsVisible = Visibility.Collapsed;
            ReqHMoreData();
        }

        /// <summary>
        /// Menu item handlers that hand navigation to CommonMethod, which received this page's
        /// NavigationService in OnNavigatedTo.
        /// </summary>
        private void FeedBackMItem_Click(object sender, EventArgs e)
        {
            ComMethod.NavigatedToFBackPage();
        }

        private void AboutMItem_Click(object sender, EventArgs e)
        {
            ComMethod.NavigatedToAboutPage();
        }
    }
}

/*
 * Shows the list of VOD items for one head picture item on a phone page and lets the user play,
 * favourite or share an entry. The first page of items and each further page are requested through
 * WebAyncCommand objects that call CommCenter, and the results are read from CommCenter's shared
 * data model. Dependency properties drive the visibility of the list, the error bar and both
 * progress indicators through bindings set when controls load. When the page is left forwards, the
 * commands, the item and the list's scroll offset are saved in State. A fresh instance reached by
 * going back restores them and decides whether to re-request or just show. When scrolling stops
 * near the end of the list, the next page is requested.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace BRIVITRO.Views
{
    public partial class HeadPicVodPage : PhoneApplicationPage
    {
        /// <summary>
        /// Dependency properties for the page state bindings.
        /// </summary>
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty =
             DependencyProperty.Register("ProgressIndicatorIsVisible", typeof(bool), typeof(HeadPicVodPage), new PropertyMetadata(false));

        public static readonly DependencyProperty ErrorBarIsVisibleProperty =
            DependencyProperty.Register("ErrorBarIsVisible", typeof(Visibility), typeof(HeadPicVodPage), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty ListBoxIsVisibleProperty =
            DependencyProperty.Register("ListBoxIsVisible", typeof(Visibility), typeof(HeadPicVodPage), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty ErrorBarSubTextProperty =
            DependencyProperty.Register("ErrorBarSubText", typeof(string), typeof(HeadPicVodPage), new PropertyMetadata(""));

       
        public static readonly DependencyProperty MoreProgressBarIsVisibleProperty =
             DependencyProperty.Register("MoreProgressBarIsVisible", typeof(bool), typeof(HeadPicVodPage), new PropertyMetadata(false));

        /// <summary>
        /// member field :m_ReqDataCommand is a WebAyncCommand, for OnNavigationFrom, and OnNaviationTo
        /// </summary>

        private bool m_bIsTombstone = false;

        /// <summary>
        /// Command for the first page of items; it is reused on retry and saved in State so that an
        /// unfinished request can be re-issued after a restore.
        /// </summary>
        private CommandInterface m_ReqDataCommand;
        /// <summary>
        /// Command for each further page, requested when the list is scrolled near its end.
        /// </summary>
        private CommandInterface m_ReqMoreDataCommand;


        /// <summary>
        /// Keys into the page State dictionary; SaveTempData and the restore methods must use the
        /// same ones.
        /// </summary>
        private static readonly String m_sReqDataCommandKey = "ReqHPVodDataCommand";
        private static readonly String m_sReqMoreDataCommandKey = "ReqMoreHPVodDataCommand";
        private static readonly String m_sHeadPicItemKey = "HeadPicItemVod";
        private static readonly String m_sHPVodListBoxSPKey = "HeadPicVodListBoxSPosition";

        /// <summary>
        /// The item whose VOD list is shown. It comes from DataContext on first navigation or from
        /// State after a restore, and every request is skipped while it is null.
        /// </summary>
        private HeadPicItem m_HeadPicItem;

        // for scrolling to end to and then request more data
        private ScrollViewer m_ScrollViewer;

        /// <summary>
        /// True until the first OnNavigatedTo on this instance, which tells a fresh page apart from
        /// one that is returned to while still in memory.
        /// </summary>
        private bool isNewInstance = true;

#region Common Method

        /// <summary>
        /// Common Method
        /// </summary>
        private CommonMethod ComMethod = new CommonMethod();

#endregion

        public bool ProgressIndicatorIsVisible
        {
            get { return (bool)this.GetValue(ProgressIndicatorIsVisibleProperty); }
            set { this.SetValue(ProgressIndicatorIsVisibleProperty, value); }
        }

        public Visibility ErrorBarIsVisible
        {
            get { return (Visibility)this.GetValue(ErrorBarIsVisibleProperty); }
            set { this.SetValue(ErrorBarIsVisibleProperty, value); }
        }

        public Visibility ListBoxIsVisible
        {
            get { return (Visibility)this.GetValue(ListBoxIsVisibleProperty); }
            set { this.SetValue(ListBoxIsVisibleProperty, value); }
        }

        public string ErrorBarSubText
        {
            get { return (string)this.GetValue(ErrorBarSubTextProperty); }
            set { this.SetValue(ErrorBarSubTextProperty, value); }
        }

        public bool MoreProgressBarIsVisible
        {
            get { return (bool)this.GetValue(MoreProgressBarIsVisibleProperty); }
            set { this.SetValue(MoreProgressBarIsVisibleProperty, value); }
        }

#region Life Cycles Management

        public HeadPicVodPage()
        {
            InitializeComponent();

            Loaded += HeadPicVodPage_Loaded;
        }

        // Invoked When Tansitioning to HeadPicVodPage
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            ComMethod.NavigationService = this.NavigationService;

            // New navigation to a fresh instance takes the item from DataContext and starts the
            // first request.
            if (isNewInstance && e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                m_bIsTombstone = false;

                m_HeadPicItem = this.DataContext as HeadPicItem;

                ReqHPVodData();
            }
            else if (isNewInstance && e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                // A fresh instance reached by going back has lost its fields, so they are restored
                // from State before deciding what to request or show.
                m_bIsTombstone = true;

                ResumeTempData();

                Tombstone_ReqData();

            }
            else
            {
                // The same instance returning keeps its fields and its data as they were.
                m_bIsTombstone = false;
            }

            isNewInstance = false;

            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Going back leaves the page for good, so the shared model's items are cleared; any
            // other departure may return here, so the page state is saved.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                // clear the HeadPicVodDataModel
                CommCenter.Instance.GetHPicVodDataModel().Clear();
            }
            else
            {
                SaveTempData();
            }
        }

        private void HeadPicVodPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Relies on m_HeadPicItem having been set in OnNavigatedTo.
            PageTitle.Text = m_HeadPicItem.Description;

            initProgressIndicator();

            Binding binding;

            // binding for listbox_vod
            binding = new Binding("ListBoxIsVisible");
            binding.Source = this;
            this.listbox_Vod.SetBinding(UIElement.VisibilityProperty, binding);

            // binding for pic_vod_error
            binding = new Binding("ErrorBarIsVisible");
            binding.Source = this;
            this.PicVodErrorBar.SetBinding(UIElement.VisibilityProperty, binding);

            // binding for pic_vod_error
            binding = new Binding("ErrorBarSubText");
            binding.Source = this;
            this.PicVodErrorBar.SetBinding(UserWP7Control.ErrorBar.SubTextProperty, binding);
        }

        /// <summary>
        /// The system tray indicator shows progress for the first page. One binding drives both
        /// IsVisible and IsIndeterminate, so the indicator animates only while it is shown.
        /// </summary>
        private void initProgressIndicator()
        {
            SystemTray.ProgressIndicator = new ProgressIndicator();
            SystemTray.ProgressIndicator.Text = App.WaitString;

            Binding binding = new Binding("ProgressIndicatorIsVisible");

            binding.Source = this;

            BindingOperations.SetBinding(SystemTray.ProgressIndicator,
                ProgressIndicator.IsVisibleProperty, binding);

            BindingOperations.SetBinding(SystemTray.ProgressIndicator,
                ProgressIndicator.IsIndeterminateProperty, binding);
        }

        /// <summary>
        /// An unfinished first request is re-issued. An unfinished more-data request shows the
        /// items already held and sends that request again. Otherwise the view follows the shared
        /// model's state: Loaded shows the list, Error shows the error bar, and any other state
        /// leaves the page as it is.
        /// </summary>
        private void Tombstone_ReqData()
        {
            // First time
            if (this.m_ReqDataCommand != null && !this.m_ReqDataCommand.IsCompleted)
            {
                ReqHPVodData();

            } // Second Time
            else if (this.m_ReqMoreDataCommand != null && !this.m_ReqMoreDataCommand.IsCompleted)
            {
                ShowData();
                // The restored command's request is lost; it is marked completed so that
                // ReqMoreData sends it again.
                this.m_ReqMoreDataCommand.IsCompleted = true;
                ReqMoreData();
            }
            else // General Time
            {
                switch (CommCenter.Instance.GetHPicVodDataModel().ModelState)
                {
                    case DataModelState.Loaded:
                        ShowData();
                        break;
                    case DataModelState.Error:
                        this.ErrorBarIsVisible = Visibility.Visible;
                        showErrorBar(CommCenter.Instance.GetHPicVodDataModel().ErrorCode);
                        break;
                } // End -- switch
            } // End -- else
        }

        /// <summary>
        /// Shows the items already held in the shared model without sending a request.
        /// </summary>
        private void ShowData()
        {
            this.ListBoxIsVisible = Visibility.Visible;

            this.listbox_Vod.ItemsSource = CommCenter.Instance.GetHPicVodDataModel().VodItems;
        }

        /// <summary>
        /// Stores both commands, even when null, along with the item and the list's vertical
        /// offset; the offset is saved only if the list's ScrollViewer is found.
        /// </summary>
        private void SaveTempData()
        {
            this.State[m_sReqDataCommandKey] = this.m_ReqDataCommand;

            this.State[m_sReqMoreDataCommandKey] = this.m_ReqMoreDataCommand;

            this.State[m_sHeadPicItemKey] = this.m_HeadPicItem;

            ScrollViewer viewer = App.FindSimpleVisualChild<ScrollViewer>(listbox_Vod);
            if (viewer != null)
            {
                this.State[m_sHPVodListBoxSPKey] = viewer.VerticalOffset;
            }
        }

        /// <summary>
        /// Event subscriptions are not carried in State, so each restored command gets its
        /// completion handler again. Each key is removed after use, so a later restore does not
        /// reuse stale values.
        /// </summary>
        private void ResumeTempData()
        {
            if (this.State.ContainsKey(m_sReqDataCommandKey))
            {
                this.m_ReqDataCommand = this.State[m_sReqDataCommandKey] as WebAyncCommand;

                if (this.m_ReqDataCommand != null)
                {
                    this.m_ReqDataCommand.CompletedHandler += DownLoadDataCompleted;
                }

                this.State.Remove(m_sReqDataCommandKey);
            }

            if (this.State.ContainsKey(m_sReqMoreDataCommandKey))
            {
                this.m_ReqMoreDataCommand = this.State[m_sReqMoreDataCommandKey] as WebAyncCommand;

                if (this.m_ReqMoreDataCommand != null)
                {
                    this.m_ReqMoreDataCommand.CompletedHandler += MoreHPVodDataCompleted;
                }

                this.State.Remove(m_sReqMoreDataCommandKey);
            }

            if (this.State.ContainsKey(m_sHeadPicItemKey))
            {
                this.m_HeadPicItem = this.State[m_sHeadPicItemKey] as HeadPicItem;

                this.State.Remove(m_sHeadPicItemKey);
            }
        }

        /// <summary>
        /// Called from Scroll_Loaded once the ScrollViewer exists. UpdateLayout runs first so that
        /// the extent includes the items before scrolling. The key is removed only when the viewer
        /// was found, so a missed attempt can be made again.
        /// </summary>
        private void ResumeListBoxPos()
        {
            if (this.State.ContainsKey(m_sHPVodListBoxSPKey))
            {
                ScrollViewer viewer = App.FindSimpleVisualChild<ScrollViewer>(listbox_Vod);

                if (viewer != null)
                {
                    double pos = double.Parse(this.State[m_sHPVodListBoxSPKey].ToString());

                    viewer.UpdateLayout();

                    viewer.ScrollToVerticalOffset(pos);

                    this.State.Remove(m_sHPVodListBoxSPKey);
                }
            }
        }

#endregion

#region ReqData()

        /// <summary>
        /// The command and its subscription are created once and reused, so retries do not attach
        /// the handler twice. DoWork is handed ReqHPVodData_Imp, which receives the completion
        /// handler it passes on to CommCenter.
        /// </summary>
        private void ReqHPVodData()
        {
            if (m_HeadPicItem == null)
                return;

            // change to async
            if (m_ReqDataCommand == null)
            {
                m_ReqDataCommand = new WebAyncCommand();

                m_ReqDataCommand.CompletedHandler += DownLoadDataCompleted;
            }

            this.m_ReqDataCommand.DoWork(ReqHPVodData_Imp);
        }

        private void ReqHPVodData_Imp(DownLoadDataCompletedNotify CompletedHandler)
        {
            this.ProgressIndicatorIsVisible = true;

            CommCenter.Instance.ReqHPicVodData(m_HeadPicItem.Id, CompletedHandler);
        }

        /// <summary>
        /// Success shows the list from the shared model, and failure hides the list and shows the
        /// error bar. The tray indicator is hidden for every outcome.
        /// </summary>
        private void DownLoadDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            if (e.State == CompletedState.ReqSuccessed)
            {
                this.ListBoxIsVisible = Visibility.Visible;

                this.listbox_Vod.ItemsSource = CommCenter.Instance.GetHPicVodDataModel().VodItems;
            }
            else if (e.State == CompletedState.ReqFailed)
            {
                this.ListBoxIsVisible = Visibility.Collapsed;
                this.ErrorBarIsVisible = Visibility.Visible;

                showErrorBar(e.ErrorCode);
            }

            this.ProgressIndicatorIsVisible = false;
        }

        /// <summary>
        /// A request is sent only while the command's IsCompleted is true, so scroll stops during a
        /// request in flight do not stack further requests.
        /// </summary>
        private void ReqMoreData()
        {
            if (m_HeadPicItem == null)
            {
                return;
            }

            if (m_ReqMoreDataCommand == null)
            {
                m_ReqMoreDataCommand = new WebAyncCommand();

                this.m_ReqMoreDataCommand.CompletedHandler += MoreHPVodDataCompleted;
            }

            if (m_ReqMoreDataCommand.IsCompleted)
            {
                this.m_ReqMoreDataCommand.DoWork(ReqMoreData_Imp);
            }
        }

        private void ReqMoreData_Imp(DownLoadDataCompletedNotify CompletedHandler)
        {
            if (m_HeadPicItem == null)
                return;

            // This is the inline indicator bound in CustomProIndicator_Loaded, not the tray
            // indicator.
            this.MoreProgressBarIsVisible = true;

            CommCenter.Instance.ReqMoreHPicVodData(
            m_HeadPicItem.Id, CompletedHandler);
        }

        /// <summary>
        /// Only the inline progress bar is hidden here, whatever the outcome.
        /// </summary>
        private void MoreHPVodDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            this.MoreProgressBarIsVisible = false;
        }

        private void showErrorBar(ModelErrorCode code)
        {
            ErrorBarSubText = App.ErrorString;
        }

#endregion

#region Menu Items Handlering

        /// <summary>
        /// The clicked entry is taken from the menu item's DataContext.
        /// </summary>
        private void PlayMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;

            VodItem vodItem = menu.DataContext as VodItem;

            // Use Common Method 
            ComMethod.PlayVodItem(vodItem);
        }

        private void FavMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;

            VodItem vodItem = menu.DataContext as VodItem;

            // The current time is passed by reference into the new favourite record.
            DateTime CurrnetDate = DateTime.Now;

            FavVodItem FavItem = new FavVodItem(vodItem, ref CurrnetDate);

            // The entry is flagged as a favourite only when the record was added; otherwise a
            // prompt is shown.
            if (CommCenter.Instance.AddFavoritesRecord(FavItem))
            {
                vodItem.IsFav = true;
            }
            else
            {
                ComMethod.ShowFavFailedPrompt();
            }
        }

        private void ShareMItem_Cllick(object sender, RoutedEventArgs e)
        {
            // Sharing goes ahead only when ShareManager reports a binding; otherwise the user is
            // prompted to bind.
            if (ShareManager.Instance.HasBind())
            {
                MenuItem menu = sender as MenuItem;

                VodItem vodItem = menu.DataContext as VodItem;

                ComMethod.ShareVod(vodItem);
            }
            else
            {
                ComMethod.ShowShareBindPrompt();
            }
        }
#endregion

#region ScrollViewer Handler

        /// <summary>
        /// Keeps the viewer for the scroll checks, restores the saved offset on a restored page,
        /// and watches the ScrollStates group of the template root. The handler is removed before
        /// it is added, so a repeated Loaded does not subscribe it twice.
        /// </summary>
        private void Scroll_Loaded(object sender, RoutedEventArgs e)
        {
            m_ScrollViewer = sender as ScrollViewer;

            if (m_bIsTombstone)
            {
                ResumeListBoxPos();
            }

            FrameworkElement fe = (VisualTreeHelper.GetChild(sender as ScrollViewer, 0) as FrameworkElement);

            if (fe != null)
            {
                VisualStateGroup visStateGroup = ComMethod.FindVisualState(fe, "ScrollStates");

                visStateGroup.CurrentStateChanged -= visStateGroup_CurStateChanged;
                visStateGroup.CurrentStateChanged += visStateGroup_CurStateChanged;
            }
        }

        /// <summary>
        /// When scrolling stops, more data is requested if the content from the view's top to the
        /// end is at most one and a half viewports. For example, extent 2000, offset 1300 and
        /// viewport 600 give 700 remaining against 900, so ReqMoreData runs.
        /// </summary>
        private void visStateGroup_CurStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            string vs = e.NewState.Name;

            if (vs == "NotScrolling") // when stop
            {
                double remainingHeight = m_ScrollViewer.ExtentHeight - m_ScrollViewer.VerticalOffset;
                double senseHeight = m_ScrollViewer.ViewportHeight * 1.5;
                double scrollableheight = m_ScrollViewer.ScrollableHeight;

                if (remainingHeight <= senseHeight)
                {
                    ReqMoreData();
                }
            }
        }

#endregion

#region OtherControl Event Handler

        /// <summary>
        /// The binding is set in the indicator's own Loaded handler, once that instance exists.
        /// </summary>
        private void CustomProIndicator_Loaded(object sender, RoutedEventArgs e)
        {
            UserWP7Control.CustomProIndicator indicator = sender as UserWP7Control.CustomProIndicator;

            Binding binding = new Binding("MoreProgressBarIsVisible");
            binding.Source = this;

            indicator.SetBinding(UserWP7Control.CustomProIndicator.IsVisibleProperty, binding);
        }

        /// <summary>
        /// Hides the error bar and re-issues the first request with the same command.
        /// </summary>
        private void ReqData_Retry(object sender, RoutedEventArgs e)
        {
            this.ErrorBarIsVisible = Visibility.Collapsed;

            ReqHPVodData();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex below raises SelectionChanged again with no added items, and
            // this check ignores that event. The reset lets the same item be tapped again.
            if (e.AddedItems.Count > 0)
            {
                ListBox listbox = sender as ListBox;

                VodItem selected = listbox.SelectedItem as VodItem;

                ComMethod.PlayVodItem(selected);

                // clear selection for next time
                this.listbox_Vod.SelectedIndex = -1;
            }
        }

#endregion

        /// <summary>
        /// The application bar items route navigation through CommonMethod.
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
    } 
}

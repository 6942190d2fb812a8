/*
 * Shows a channel's program guide in a pivot with a today item and a tomorrow item, and loads each
 * day's list the first time its item is selected. The lists come from shared day data models in
 * CommCenter. A progress indicator, a list and an error bar show the state of each load; they are
 * bound to dependency properties on the page, so the handlers only set property values.
 * OnNavigatedFrom saves the channel, pending-request flags, pivot index, scroll offsets and the
 * reminder-enabling flag into the page State. When a new page object receives a Back navigation,
 * the resume methods read that state back and remove it. The remaining handlers navigate to other
 * pages, or add a program to the live reminder list after enabling reminders if they are off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Data;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using System.Windows.Threading;

namespace BRIVITRO.Views
{
    public partial class EpgPivotPage : PhoneApplicationPage
    {
        /// <summary>
        /// Bound in EpgPivotPage_Loaded to both IsVisible and IsIndeterminate of the tray
        /// indicator, so one assignment shows an animating indicator or hides it; defaults to
        /// false.
        /// </summary>
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty =
            DependencyProperty.Register("ProgressIndicatorIsVisible", typeof(bool), typeof(EpgPivotPage), new PropertyMetadata(false));
        public bool ProgressIndicatorIsVisible
        {
            get { return (bool)GetValue(ProgressIndicatorIsVisibleProperty); }
            set { SetValue(ProgressIndicatorIsVisibleProperty, value); }
        }

        /// <summary>
        /// Keys into the page State dictionary; each resume method removes its key after reading
        /// it, so a later restore never sees values from an earlier one.
        /// </summary>
        private static readonly String m_sPivotSelIndexkey = "PivotEpgSelIndex";

        private static readonly String m_sCurChannelItemItemKey = "EpgCurChannelItemItem";

        private static readonly String m_sEpgUpLoadIngLivePKey = "EpgUpLoadIngLivePrompt";

        /// <summary>
        /// True only until the first OnNavigatedTo of this object, so restore logic runs only when
        /// the page object was freshly created, not when an existing instance is shown again.
        /// </summary>
        private bool isNewInstance = true;

        /// <summary>
        /// Set only when a new instance receives a Back navigation; it sends first pivot selections
        /// down the tombstone paths and lets the list Loaded handlers restore scroll offsets.
        /// </summary>
        private bool m_bIsTombstone;

        /// <summary>
        /// Channel being shown; its Name keys both EPG requests, EpgPicUrl feeds the title image
        /// and PicUrl is copied onto new reminders.
        /// </summary>
        private ChannelItem m_ChannelItem;

        /// <summary>
        /// True from OpenLivePChannel until LivePCallBack; Livep_Click refuses to add reminders
        /// meanwhile, and the flag is saved so a restored page opens the channel again.
        /// </summary>
        private bool m_bUpLoadIngLiveP = false;

        /// <summary>
        /// Created once on demand by OpenLivePChannel so its completion handler is attached only
        /// once.
        /// </summary>
        private LivePromptHelper m_LivePromptHelper;

        public EpgPivotPage()
        {
            InitializeComponent();
            // LayoutRoot gets the page for its bindings, while the page's own DataContext stays
            // free to carry the ChannelItem read in OnNavigatedTo.
            LayoutRoot.DataContext = this;
            Loaded += new RoutedEventHandler(EpgPivotPage_Loaded);
        }


        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (isNewInstance)
            {
                // On a fresh navigation the channel arrives through the inherited DataContext, the
                // same hand-off LiveBtn_Click uses when it sets the root frame's DataContext.
                if (e.NavigationMode == NavigationMode.New)
                {
                    m_bIsTombstone = false;
                   
                    m_ChannelItem = this.DataContext as ChannelItem;
                }
                else if (e.NavigationMode == NavigationMode.Back)
                {
                    // Back into a new object means the page was recreated: both pending-request
                    // flags are read before the channel, pivot index and reminder flag.
                    m_bIsTombstone = true;

                    ResumeTodayEpgTempData();

                    ResumeTomrowEpgTempData();

                    ResumeTempData();

                    // Queued so it runs after the resume calls and the navigation finish; the new
                    // object has no helper, so a saved true flag makes OpenLivePChannel create one
                    // and open again.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        if (m_bUpLoadIngLiveP)
                        {
                            OpenLivePChannel();
                        }
                    });

                }
                else
                    m_bIsTombstone = false;    
            }
            else
                m_bIsTombstone = false;
            // Any later navigation to this same object treats its fields as still valid and clears
            // m_bIsTombstone.
            isNewInstance = false;

            base.OnNavigatedTo(e);
        }

        private void ResumeTempData()
        {
            if (State.ContainsKey(m_sCurChannelItemItemKey))
            {
                m_ChannelItem = State[m_sCurChannelItemItemKey] as ChannelItem;
                State.Remove(m_sCurChannelItemItemKey);
            }

            if (State.ContainsKey(m_sPivotSelIndexkey))
            {
                // The index was stored as a string in OnNavigatedFrom; a saved "1" selects the
                // tomorrow item.
                int index = int.Parse(State[m_sPivotSelIndexkey].ToString());

                State.Remove(m_sPivotSelIndexkey);

                EpgPivot.SelectedItem = EpgPivot.Items[index];
            }

            if (State.ContainsKey(m_sEpgUpLoadIngLivePKey))
            {
                // Parsed from ToString, so it works whether the State holds a bool or its text.
                m_bUpLoadIngLiveP = bool.Parse(State[m_sEpgUpLoadIngLivePKey].ToString());

                State.Remove(m_sEpgUpLoadIngLivePKey);
            }
        }

        /// <summary>
        /// Leaving by Back discards the page, so the work of both day models is cancelled and
        /// nothing is saved; any other departure saves what the resume methods read back.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            if (e.NavigationMode == NavigationMode.Back)
            {
                CommCenter.Instance.GetTodayEpgDataModel().CancelWorking();

                CommCenter.Instance.GetTomorrowEpgDataModel().CancelWorking();

            }
            else
            {
                State[m_sCurChannelItemItemKey] = m_ChannelItem;

                SaveTodayEpgTempData();

                SaveTomrowEpgTempData();

                // Stored as text to match int.Parse in ResumeTempData.
                State[m_sPivotSelIndexkey] = EpgPivot.SelectedIndex.ToString();

                State[m_sEpgUpLoadIngLivePKey] = m_bUpLoadIngLiveP;
            }
        }

        private void EpgPivotPage_Loaded(object sender, RoutedEventArgs e)
        {
            //创建ProgressIndicator
            SystemTray.ProgressIndicator = new ProgressIndicator();
            SystemTray.ProgressIndicator.Text = App.WaitString;
            Binding myBinding = new Binding("ProgressIndicatorIsVisible");
            myBinding.Source = this;
            // One binding drives both properties, so the indicator is never visible without
            // animating.
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsVisibleProperty, myBinding);
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsIndeterminateProperty, myBinding);

            // The visibility and error-text bindings are set here, once the named list and
            // error-bar elements exist.
            EpgTodayItemLoaded();

            EpgTomrowItemLoaded();
        }
        /// <summary>
        /// The pivot has two items: index 0 is today, and any other index is treated as tomorrow.
        /// </summary>
        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EpgPivot.SelectedIndex == 0)
            {
                TodayPivotItemSelected();
            }
            else
            {
                TomrowPivotItemSelected();
            }
        }

        private void FeedBackMItem_Click(object sender, System.EventArgs e)
        {
            // The Default query value picks which item the About page opens on; the About menu
            // item passes About instead.
            Uri targetUri = new Uri("/Views/AboutPivotPage.xaml?Default=FBack", UriKind.Relative);
            this.NavigationService.Navigate(targetUri);
        }

        private void AboutMItem_Click(object sender, EventArgs e)
        {
            Uri targetUri = new Uri("/Views/AboutPivotPage.xaml?Default=About", UriKind.Relative);
            this.NavigationService.Navigate(targetUri);
        }

        private void TitleImage_Loaded(object sender, RoutedEventArgs e)
        {
            // The image is fetched only while no Source is set, so later Loaded events reuse it;
            // new Uri(string) needs EpgPicUrl to be absolute.
            Image img = sender as Image;

            if (img.Source == null)
            {
                img.Source = new BitmapImage(new Uri(m_ChannelItem.EpgPicUrl));
            }
        }

        private void LiveBtn_Click(object sender, EventArgs e)
        {
            Uri targetUri = new Uri("/Views/LivePlayer.xaml", UriKind.Relative);

            this.NavigationService.Navigate(targetUri);

            // The channel is handed to LivePlayer through the root frame's DataContext, the same
            // way this page receives its own channel.
            FrameworkElement rootFrame = Application.Current.RootVisual as FrameworkElement;

            rootFrame.DataContext = m_ChannelItem;
        }

        /// <summary>
        /// Checks run in order and each one returns: enabling in progress, reminders switched off,
        /// reminder data not loaded, sync running; only when all pass is the program added.
        /// </summary>
        private void Livep_Click(object sender, RoutedEventArgs e)
        {
            if (m_bUpLoadIngLiveP)
            {
                ShowChannelPrompt("设置", "预约直播提醒功能正在开启中，请稍候再试。");

                return;
            }

            if (!AppNotifyManager.Instance.LivePIsOpen)
            {
                // Queued through the dispatcher so the click handler returns before the modal box
                // blocks; choosing OK starts enabling through OpenLivePChannel.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBoxResult result = MessageBox.Show("预约直播提醒功能处于关闭状态。开启直播提醒推送功能后,云端将在电视台播放您预约的节目前，及时通知您注意收看该节目，是否现在开启？", "提示",
                        MessageBoxButton.OKCancel);

                    if (result == MessageBoxResult.OK)
                    {
                        OpenLivePChannel();
                    }
                });

                return;
            }

            if (LivePromptManager.Instance.ModelState != DataModelState.Loaded)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBoxResult result = MessageBox.Show("直播提醒数据加载失败，现在是否加载数据？", "提示",
                        MessageBoxButton.OKCancel);

                    if (result == MessageBoxResult.OK)
                    {
                        // Only starts a reload; the user has to tap again once the data is loaded.
                        LivePromptManager.Instance.ReqLivePData();
                    }
                });

                return;
            }

            if (LivePromptManager.Instance.IsSyncing)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show("抱歉，正在加载直播提醒数据，请稍候再试。");
                });

                return;
            }

            // The sender is the row's context menu item, whose DataContext is that row's
            // ProgramItem.
            MenuItem menuItem = sender as MenuItem;

            ProgramItem pItem = menuItem.DataContext as ProgramItem;

            LivePromptItem pLItem = new LivePromptItem(pItem);

            // The reminder takes the channel's picture, not one from the program.
            pLItem.PicUrl = m_ChannelItem.PicUrl;

            LivePromptManager.Instance.AddItem(pLItem);
        }

        /// <summary>
        /// Public and taking mouse arguments, so markup can attach it to a tap on an element.
        /// </summary>
        public void NavigationToLivePPage(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Uri targetUri = new Uri("/Views/LivePromptPage.xaml", UriKind.Relative);

            this.NavigationService.Navigate(targetUri);
        }

        private void Setting_Click(object sender, EventArgs e)
        {
            Uri targetUri = new Uri("/Views/SettingPage.xaml", UriKind.Relative);

            this.NavigationService.Navigate(targetUri);
        }

        /// <summary>
        /// The flag is set before Open so repeat taps are refused and a tombstone in between saves
        /// it; LivePCallBack clears it on success or failure.
        /// </summary>
        private void OpenLivePChannel()
        {
            if (m_LivePromptHelper == null)
            {
                m_LivePromptHelper = new LivePromptHelper();

                m_LivePromptHelper.CompletedHandler += new EventHandler<ChannelEventArgs>(LivePCallBack);
            }

            m_bUpLoadIngLiveP = true;

            m_LivePromptHelper.Open();
        }

        private void LivePCallBack(Object sender, ChannelEventArgs args)
        {
            // Cleared first, so after either outcome the user can tap again.
            m_bUpLoadIngLiveP = false;

            if (args.ErrorCode == ChanErrorCode.NoError)
            {
                ShowChannelPrompt("设置", "预约直播提醒功能开启成功。");

                // Marking reminders open lets the next Livep_Click pass its second check; after a
                // failure they stay closed and the enable prompt appears again.
                AppNotifyManager.Instance.LivePIsOpen = true;
            }
            else
            {
                ShowChannelPrompt("设置", "预约直播提醒功能开启失败。");
            }
        }

        /// <summary>
        /// Shows a wrapping toast with the given title and message; it is used for
        /// reminder-enabling results and the busy notice.
        /// </summary>
        public void ShowChannelPrompt(String sTitle , String sMsg)
        {
            Coding4Fun.Phone.Controls.ToastPrompt popUp = new Coding4Fun.Phone.Controls.ToastPrompt();
            
            popUp.FontSize = 28;

            popUp.Opacity = 1;
            
            popUp.Title = sTitle;
            
            popUp.Message = sMsg;

            popUp.TextWrapping = TextWrapping.Wrap;

            popUp.Show();
        }


        #region Epg
        /// <summary>
        /// Each day has three bound properties; both visibilities start Collapsed, so neither list
        /// nor error bar shows until a load finishes or fails.
        /// </summary>
        public static readonly DependencyProperty EpgTodayEBarIsVisibleProperty =
            DependencyProperty.Register("EpgTodayEBarIsVisible", typeof(Visibility), typeof(EpgPivotPage), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty EpgTodayLBoxIsVisibleProperty =
            DependencyProperty.Register("EpgTodayLBoxIsVisible", typeof(Visibility), typeof(EpgPivotPage), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// The registered name is TodayErrorBarSubText, which is the path the binding in
        /// EpgTodayItemLoaded uses.
        /// </summary>
        public static readonly DependencyProperty TodayErrorBaSubTextProperty =
            DependencyProperty.Register("TodayErrorBarSubText", typeof(String), typeof(EpgPivotPage), new PropertyMetadata(""));

        public Visibility EpgTodayEBarIsVisible
        {
            get { return (Visibility)GetValue(EpgTodayEBarIsVisibleProperty); }
            set { SetValue(EpgTodayEBarIsVisibleProperty, value); }
        }

        public Visibility EpgTodayLBoxIsVisible
        {
            get { return (Visibility)GetValue(EpgTodayLBoxIsVisibleProperty); }
            set { SetValue(EpgTodayLBoxIsVisibleProperty, value); }
        }

        public String TodayErrorBarSubText
        {
            get { return (String)GetValue(TodayErrorBaSubTextProperty); }
            set { SetValue(TodayErrorBaSubTextProperty, value); }
        }

        /// <summary>
        /// Binds the today list's visibility, the error bar's visibility and the error bar's
        /// SubText to the page properties, with the page as explicit source.
        /// </summary>
        private void EpgTodayItemLoaded()
        {
            Binding binding = new Binding("EpgTodayLBoxIsVisible");

            binding.Source = this;

            BindingOperations.SetBinding(listbox_TodayEpg, UIElement.VisibilityProperty, binding);

            Binding ebinding = new Binding("EpgTodayEBarIsVisible");

            ebinding.Source = this;

            BindingOperations.SetBinding(TodayEpgErrorBar, UIElement.VisibilityProperty, ebinding);

            Binding ebBinding = new Binding("TodayErrorBarSubText");

            ebBinding.Source = this;

            BindingOperations.SetBinding(TodayEpgErrorBar, UserWP7Control.ErrorBar.SubTextProperty, ebBinding);
        }

        /// <summary>
        /// Set on the first today selection; later selections only re-show the indicator.
        /// </summary>
        private bool m_bIsTodayPivotItemSelected = false;

        public void TodayPivotItemSelected()
        {
            // The indicator is shared with tomorrow, so tomorrow's completion may have hidden it
            // while today's request is still pending.
            if (m_bTodayDataReqing)
            {
                ProgressIndicatorIsVisible = true;
            }

            if (m_bIsTodayPivotItemSelected)
            {
                return;
            }

            // The flag below is set before this queued work runs, so a second selection in between
            // does not queue it again.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (m_bIsTombstone)
                {
                    TodayPivotTombstoneSelected();
                }
                else
                {
                    if (m_bTodayDataReqing)
                    {
                        ProgressIndicatorIsVisible = true;

                        return;
                    }

                    DateTime reqDateTime = DateTime.UtcNow;

                    // Asks the shared model whether it already holds this channel's data for the
                    // current UTC time; if so its items are shown without a request.
                    if (CommCenter.Instance.GetTodayEpgDataModel().DataIsLoad(m_ChannelItem.Name, ref reqDateTime))
                    {
                        EpgTodayLBoxIsVisible = Visibility.Visible;

                        listbox_TodayEpg.ItemsSource = CommCenter.Instance.GetTodayEpgDataModel().GetItemsSource();
                    }
                    else
                    {
                        ReqTodayEpgData();
                    }
                }
            });

            m_bIsTodayPivotItemSelected = true;
        }

        /// <summary>
        /// A saved pending flag means a request was left unfinished by the earlier instance, so a
        /// new one is issued with this page's callback; otherwise the model's state decides.
        /// </summary>
        private void TodayPivotTombstoneSelected()
        {
            if (m_bTodayDataReqing)
            {
                ReqTodayEpgData();
                return;
            }

            TryReqTodayEpgData();
        }

        private void ReqTodayEpgData()
        {
            // The flag and indicator are set before the request so DownLoadTodayEpgDataCompleted
            // can clear both.
            m_bTodayDataReqing = true;

            ProgressIndicatorIsVisible = true;

            CommCenter.Instance.ReqTodayEpgData(m_ChannelItem.Name, new DownLoadDataCompletedNotify(DownLoadTodayEpgDataCompleted));
        }

        private void TryReqTodayEpgData()
        {
            // UnLoaded requests, Loaded shows the list and Error shows the bar; any other state
            // does nothing and leaves both collapsed.
            switch (CommCenter.Instance.GetTodayEpgDataModel().ModelState)
            {
                case DataModelState.UnLoaded:
                    ReqTodayEpgData();
                    break;
                case DataModelState.Loaded:
                    EpgTodayLBoxIsVisible = Visibility.Visible;
                    listbox_TodayEpg.ItemsSource = CommCenter.Instance.GetTodayEpgDataModel().GetItemsSource();
                    break;
                case DataModelState.Error:
                    EpgTodayEBarIsVisible = Visibility.Visible;

                    showTodayErrorBar(CommCenter.Instance.GetTodayEpgDataModel().ErrorCode);

                    break;
                default:
                    break;
            }
        }

        private static readonly String m_sTodayDataReqingKey = "ToDayDataReqing";

        private static readonly String m_sTodayListBoxSPKey = "ToDayListBoxSPosition";

        /// <summary>
        /// True from ReqTodayEpgData until its completion; saved so a restored page knows to
        /// request again.
        /// </summary>
        private bool m_bTodayDataReqing = false;

        private void SaveTodayEpgTempData()
        {
            // Saved as text because ResumeTodayEpgTempData parses it with bool.Parse.
            State[m_sTodayDataReqingKey] = m_bTodayDataReqing.ToString();

            ScrollViewer sv = App.FindSimpleVisualChild<ScrollViewer>(listbox_TodayEpg);

            if (sv != null)
            {
                // No offset is saved if the list has no ScrollViewer yet, for example before its
                // template is applied.
                State[m_sTodayListBoxSPKey] = sv.VerticalOffset;
            }
        }

        private void ResumeTodayEpgTempData()
        {
            // Only the pending flag is restored here; the scroll offset waits for the list's
            // Loaded event, when its ScrollViewer exists.
            if (State.ContainsKey(m_sTodayDataReqingKey))
            {
                m_bTodayDataReqing = bool.Parse(State[m_sTodayDataReqingKey].ToString());

                State.Remove(m_sTodayDataReqingKey);
            }
        }
        private void ResumeTodayEpgListBoxPos()
        {
            if (State.ContainsKey(m_sTodayListBoxSPKey))
            {
                ScrollViewer sv = App.FindSimpleVisualChild<ScrollViewer>(listbox_TodayEpg);

                if (sv != null)
                {
                    double d = double.Parse(State[m_sTodayListBoxSPKey].ToString());

                    // Layout is updated first so the viewer's extent covers the items before
                    // scrolling; a saved 240.5 is parsed and scrolled back to 240.5.
                    sv.UpdateLayout();

                    sv.ScrollToVerticalOffset(d);

                    // Removed only once a ScrollViewer was found, so a later Loaded can still
                    // apply the offset.
                    State.Remove(m_sTodayListBoxSPKey);
                }
            }
        }

        /// <summary>
        /// Both ReqSuccessed and Loaded show the list. States other than ReqFailed leave the list and
        /// error bar as they are, but the progress bar is still hidden and the pending flag is
        /// cleared.
        /// </summary>
        private void DownLoadTodayEpgDataCompleted(Object sender, CustomCompletedEventArgs e)
        {
            if (e.State == CompletedState.ReqSuccessed || e.State == CompletedState.Loaded)
            {
                EpgTodayLBoxIsVisible = Visibility.Visible;

                listbox_TodayEpg.ItemsSource = CommCenter.Instance.GetTodayEpgDataModel().GetItemsSource();
            }
            else if (e.State == CompletedState.ReqFailed)
            {
                EpgTodayLBoxIsVisible = Visibility.Collapsed;

                EpgTodayEBarIsVisible = Visibility.Visible;

                showTodayErrorBar(e.ErrorCode);
            }

            // Both days share this indicator, so today's completion hides it even while tomorrow's
            // request is still running.
            ProgressIndicatorIsVisible = false;

            m_bTodayDataReqing = false;
        }

        private void showTodayErrorBar(ModelErrorCode code)
        {
            // The bar text is always the app-wide error string, whatever code is passed.
            TodayErrorBarSubText = App.ErrorString;
        }

        private void TodayReq_Retry(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only the bar is hidden; the list stays collapsed until the new request completes.
            EpgTodayEBarIsVisible = Visibility.Collapsed;

            ReqTodayEpgData();
        }

        private void TodListbox_Loaded(object sender, RoutedEventArgs e)
        {
            // Scroll offsets are restored only for a recreated page, where State holds a saved
            // offset.
            if (m_bIsTombstone)
            {
                ResumeTodayEpgListBoxPos();
            }
        }

        /// <summary>
        /// Tomorrow mirrors today: the same three bound properties with Collapsed and empty
        /// defaults, read by its own list and error bar.
        /// </summary>
        public static readonly DependencyProperty EpgTomrowEBarIsVisibleProperty =
           DependencyProperty.Register("EpgTomrowEBarIsVisible", typeof(Visibility), typeof(EpgPivotPage), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty EpgTomrowLBoxIsVisibleProperty =
            DependencyProperty.Register("EpgTomrowLBoxIsVisible", typeof(Visibility), typeof(EpgPivotPage), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty TomrowErrorBaSubTextProperty =
            DependencyProperty.Register("TomrowErrorBarSubText", typeof(String), typeof(EpgPivotPage), new PropertyMetadata(""));

        public Visibility EpgTomrowEBarIsVisible
        {
            get { return (Visibility)GetValue(EpgTomrowEBarIsVisibleProperty); }
            set { SetValue(EpgTomrowEBarIsVisibleProperty, value); }
        }

        public Visibility EpgTomrowLBoxIsVisible
        {
            get { return (Visibility)GetValue(EpgTomrowLBoxIsVisibleProperty); }
            set { SetValue(EpgTomrowLBoxIsVisibleProperty, value); }
        }

        public String TomrowErrorBarSubText
        {
            get { return (String)GetValue(TomrowErrorBaSubTextProperty); }
            set { SetValue(TomrowErrorBaSubTextProperty, value); }
        }

        /// <summary>
        /// Set on the first tomorrow selection, so the tomorrow model is not queried again when the
        /// user swipes back.
        /// </summary>
        private bool m_bIsTomrowPivotItemSelected = false;

        public void TomrowPivotItemSelected()
        {
            if (m_bTomrowDataReqing)
            {
                // Re-shows the shared indicator, which today's completion may have hidden while
                // tomorrow's request is still pending.
                ProgressIndicatorIsVisible = true;
            }

            if (m_bIsTomrowPivotItemSelected)
            {
                return;
            }

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (m_bIsTombstone)
                {
                    TomrowPivotTombstoneSelected();
                }
                else
                {
                    if (m_bTomrowDataReqing)
                    {
                        ProgressIndicatorIsVisible = true;

                        return;
                    }

                    DateTime reqDateTime = DateTime.UtcNow;

                    // The tomorrow model is asked with the current UTC time and the channel name,
                    // the same check as for today.
                    if (CommCenter.Instance.GetTomorrowEpgDataModel().DataIsLoad(m_ChannelItem.Name, ref reqDateTime))
                    {
                        EpgTomrowLBoxIsVisible = Visibility.Visible;

                        listbox_TomrowEpg.ItemsSource = CommCenter.Instance.GetTomorrowEpgDataModel().GetItemsSource();
                    }
                    else
                    {
                        ReqTomrowEpgData();
                    }
                }
            });

            m_bIsTomrowPivotItemSelected = true;
        }

        private void TomrowPivotTombstoneSelected()
        {
            // As for today, a pending flag saved by the earlier instance leads to a fresh request.
            if (m_bTomrowDataReqing)
            {
                ReqTomrowEpgData();
                return;
            }

            TryReqTomrowEpgData();
        }

        private void ReqTomrowEpgData()
        {
            // The flag and indicator are set before the request so DownLoadTomrowEpgDataCompleted
            // can clear both.
            m_bTomrowDataReqing = true;

            ProgressIndicatorIsVisible = true;

            CommCenter.Instance.ReqTomorrowEpgData(m_ChannelItem.Name, new DownLoadDataCompletedNotify(DownLoadTomrowEpgDataCompleted));
        }

        private void TryReqTomrowEpgData()
        {
            // Same mapping as today against the tomorrow model; unlisted states leave the list and
            // bar collapsed.
            switch (CommCenter.Instance.GetTomorrowEpgDataModel().ModelState)
            {
                case DataModelState.UnLoaded:
                    ReqTomrowEpgData();
                    break;
                case DataModelState.Loaded:
                    EpgTomrowLBoxIsVisible = Visibility.Visible;
                    listbox_TomrowEpg.ItemsSource = CommCenter.Instance.GetTomorrowEpgDataModel().GetItemsSource();
                    break;
                case DataModelState.Error:
                    EpgTomrowEBarIsVisible = Visibility.Visible;

                    showTomrowErrorBar(CommCenter.Instance.GetTomorrowEpgDataModel().ErrorCode);

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Binds tomorrow's list visibility, error-bar visibility and error-bar SubText, called
        /// from EpgPivotPage_Loaded after the today bindings.
        /// </summary>
        private void EpgTomrowItemLoaded()
        {
            Binding binding = new Binding("EpgTomrowLBoxIsVisible");

            binding.Source = this;

            BindingOperations.SetBinding(listbox_TomrowEpg, UIElement.VisibilityProperty, binding);

            Binding ebinding = new Binding("EpgTomrowEBarIsVisible");

            ebinding.Source = this;

            BindingOperations.SetBinding(TomrowEpgErrorBar, UIElement.VisibilityProperty, ebinding);

            Binding ebBinding = new Binding("TomrowErrorBarSubText");

            ebBinding.Source = this;

            BindingOperations.SetBinding(TomrowEpgErrorBar, UserWP7Control.ErrorBar.SubTextProperty, ebBinding);
        }

        private static readonly String m_sTomrowDataReqingKey = "TomrowDataReqing";

        private static readonly String m_sTomrowListBoxSPKey = "TomrowListBoxSPosition";

        private bool m_bTomrowDataReqing = false;

        private void SaveTomrowEpgTempData()
        {
            // The flag is saved as text and the scroll offset as a double when a ScrollViewer is
            // found.
            State[m_sTomrowDataReqingKey] = m_bTomrowDataReqing.ToString();

            ScrollViewer sv = App.FindSimpleVisualChild<ScrollViewer>(listbox_TomrowEpg);

            if (sv != null)
            {
                State[m_sTomrowListBoxSPKey] = sv.VerticalOffset;
            }
        }

        private void ResumeTomrowEpgTempData()
        {
            if (State.ContainsKey(m_sTomrowDataReqingKey))
            {
                // Like today, only the pending flag is restored here; the offset is applied from
                // TomListBox_Loaded.
                m_bTomrowDataReqing = bool.Parse(State[m_sTomrowDataReqingKey].ToString());

                State.Remove(m_sTomrowDataReqingKey);
            }
        }

        private void ResumeTomrowEpgListBoxPos()
        {
            if (State.ContainsKey(m_sTomrowListBoxSPKey))
            {
                ScrollViewer sv = App.FindSimpleVisualChild<ScrollViewer>(listbox_TomrowEpg);

                if (sv != null)
                {
                    double d = double.Parse(State[m_sTomrowListBoxSPKey].ToString());

                    // Layout update before scrolling, with the key kept until a ScrollViewer is
                    // found.
                    sv.UpdateLayout();

                    sv.ScrollToVerticalOffset(d);

                    State.Remove(m_sTomrowListBoxSPKey);
                }
            }
        }

        private void DownLoadTomrowEpgDataCompleted(Object sender, CustomCompletedEventArgs e)
        {
            // Success or an already-loaded model shows the list; ReqFailed collapses the list and
            // shows the error bar; other states change neither.
            if (e.State == CompletedState.ReqSuccessed || e.State == CompletedState.Loaded)
            {
                EpgTomrowLBoxIsVisible = Visibility.Visible;

                listbox_TomrowEpg.ItemsSource = CommCenter.Instance.GetTomorrowEpgDataModel().GetItemsSource();
            }
            else if (e.State == CompletedState.ReqFailed)
            {
                EpgTomrowLBoxIsVisible = Visibility.Collapsed;

                EpgTomrowEBarIsVisible = Visibility.Visible;

                showTomrowErrorBar(e.ErrorCode);
            }

            // The shared indicator and the pending flag are cleared whatever the result.
            ProgressIndicatorIsVisible = false;

            m_bTomrowDataReqing = false;
        }

        private void showTomrowErrorBar(ModelErrorCode code)
        {
            // Like today, the text is the app-wide error string regardless of the code.
            TomrowErrorBarSubText = App.ErrorString;
        }

        private void TomrowReq_Retry(object sender, System.Windows.RoutedEventArgs e)
        {
            // Hides the bar and sends a new request, which sets the pending flag and the indicator
            // again.
            EpgTomrowEBarIsVisible = Visibility.Collapsed;

            ReqTomrowEpgData();
        }

        private void TomListBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Restores tomorrow's saved offset only when the page was recreated.
            if (m_bIsTombstone)
            {
                ResumeTomrowEpgListBoxPos();
            }
        }        
        #endregion

    }
}

/*
 * Shows one column's list of on-demand video items on a phone page, with the column's background
 * picture, error and progress display, and app bar buttons for refresh and pinning a tile.
 * OnNavigatedTo sets up the bindings, and the first LayoutUpdated after it queues the actual
 * loading on the Dispatcher. The column comes either from DataContext or from the DefaultTitle
 * query string that a pinned tile's URI carries. Four WebAyncCommand objects track the item, data,
 * update and load-more requests; leaving the page forward stores them in State, and a page rebuilt
 * by Back restores them and restarts whichever is still unfinished. Scrolling near the end of the
 * list triggers load-more.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using BRIVITRO.UserWP7Control;
using System.Windows.Media.Imaging;
using System.Resources;
using System.Windows.Threading;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
namespace BRIVITRO.Views
{
    public partial class CustomColumnPage : PhoneApplicationPage
    {
        /// <summary>
        /// Keys into the page State dictionary, written by SaveTempData and read back by
        /// ResumeTempData and ResumeListBoxPos.
        /// </summary>
        static readonly string m_sCurColumnNameKey = "CurColumnName";
        static readonly string m_sCurColumnItemKey = "CurColumnItem";
        static readonly string m_sReqColItemCommandKey = "ReqColItemCommand";
        static readonly string m_sReqDataCommandKey = "ReqColDataCommand";
        static readonly string m_sUpdateDataCommandKey = "UpdateColDataCommand";
        static readonly string m_sReqMoreDataCommandKey = "ReqMoreColDataCommand";
        static readonly string m_sColListBoxSPKey = "ColumnListBoxSPosition";

        /// <summary>
        /// True from construction until the first deferred load runs in Page_LayoutUpdated. It
        /// separates a page object that has just been built, fresh or after tombstoning, from one
        /// kept in memory, which needs no reload.
        /// </summary>
        private bool isNewInstance = true;
        /// <summary>
        /// Set by OnNavigatedTo when a newly built instance is reached by Back. It tells the
        /// deferred load and Scroll_Loaded to restore saved state rather than start fresh.
        /// </summary>
        private bool m_bIsTombstone;

        private ColumnItem m_ColumnItem;
        /// <summary>
        /// Each command is created lazily on its first request and then reused, so its IsCompleted
        /// flag can tell whether that request was still running when the page was saved.
        /// </summary>
        private CommandInterface m_ReqColItemCommand;
        private CommandInterface m_ReqDataCommand;
        private CommandInterface m_UpdateDataCommand;
        private CommandInterface m_ReqMoreDataCommand;

        /// <summary>
        /// Captured in Scroll_Loaded and read by the scroll-state handler to measure how far the
        /// list is from its end.
        /// </summary>
        private ScrollViewer m_ScrollViewer;
        private ImageBrush m_BgImageBrush;
        private TileCommonMethod ComMethod = new TileCommonMethod();

        // 当前栏目名
        private string m_sColumnName = "";
        #region 显示绑定数据
        /// <summary>
        /// Bound to the system tray indicator by initProgressIndicator. It is shown while a full
        /// data request or update runs.
        /// </summary>
        public bool ProgressIndicatorIsVisible
        {
            get { return (bool)GetValue(ProgressIndicatorIsVisibleProperty); }
            set { SetValue(ProgressIndicatorIsVisibleProperty, value); }
        }
        /// <summary>
        /// Default false, so no indicator shows until a request starts.
        /// </summary>
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty =
            DependencyProperty.Register("ProgressIndicatorIsVisible", typeof(bool), typeof(CustomColumnPage),
                                        new PropertyMetadata(false));
        /// <summary>
        /// Bound to the error bar's Visibility in InitBind. Starts Collapsed, and failure handlers
        /// set it to Visible.
        /// </summary>
        public Visibility ColumnEBarIsVisible
        {
            get { return (Visibility)GetValue(ColumnEBarIsVisibleProperty); }
            set { SetValue(ColumnEBarIsVisibleProperty, value); }
        }
        public static readonly DependencyProperty ColumnEBarIsVisibleProperty =
            DependencyProperty.Register("ColumnEBarIsVisible", typeof(Visibility), typeof(CustomColumnPage),
                                        new PropertyMetadata(Visibility.Collapsed));
        /// <summary>
        /// Bound to listbox_Column's Visibility in InitBind. The list stays collapsed until data
        /// arrives.
        /// </summary>
        public Visibility ColumnListBoxIsVisible
        {
            get { return (Visibility)GetValue(ColumnListBoxIsVisibleProperty); }
            set { SetValue(ColumnListBoxIsVisibleProperty, value); }
        }
        public static readonly DependencyProperty ColumnListBoxIsVisibleProperty =
            DependencyProperty.Register("ColumnListBoxIsVisible", typeof(Visibility), typeof(CustomColumnPage),
                                        new PropertyMetadata(Visibility.Collapsed));
        /// <summary>
        /// Drives the separate load-more indicator inside the list, bound in
        /// CustomProIndicator_Loaded.
        /// </summary>
        public bool MoreProgressBarIsVisible
        {
            get { return (bool)GetValue(MoreProgressBarIsVisibleProperty); }
            set { SetValue(MoreProgressBarIsVisibleProperty, value); }
        }
        public static readonly DependencyProperty MoreProgressBarIsVisibleProperty =
            DependencyProperty.Register("MoreProgressBarIsVisible", typeof(bool), typeof(CustomColumnPage),
                                        new PropertyMetadata(false));
        /// <summary>
        /// Bound to the error bar's SubText. ShowErrorBar sets it.
        /// </summary>
        public string ErrorBarSubText
        {
            get { return (string)GetValue(ErrorBarSubTextProperty); }
            set { SetValue(ErrorBarSubTextProperty, value); }
        }
        public static readonly DependencyProperty ErrorBarSubTextProperty =
            DependencyProperty.Register("ErrorBarSubText", typeof(string), typeof(CustomColumnPage),
                                        new PropertyMetadata(""));
        #endregion
        /// <summary>
        /// LayoutUpdated is hooked here, before any navigation, so the first layout after
        /// OnNavigatedTo can start loading.
        /// </summary>
        public CustomColumnPage()
        {
            InitializeComponent();
            LayoutUpdated += new EventHandler(Page_LayoutUpdated);
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Gives the shared helper this page's NavigationService for its navigation calls.
            ComMethod.NavigationService = NavigationService;
            // A new instance reached by New is a first visit. A new instance reached by Back means
            // the page was rebuilt after the app was deactivated, so its saved State must be used.
            // An instance kept in memory keeps its bindings and data, so it only clears the flag.
            if (isNewInstance && e.NavigationMode == NavigationMode.New)
            {
                m_bIsTombstone = false;
                InitBind();
            }
            else if (isNewInstance && e.NavigationMode == NavigationMode.Back)
            {
                m_bIsTombstone = true;
                InitBind();
            }
            else
                m_bIsTombstone = false;      

            // 置标识
            _onNavigatedToCalled = true;
            // On a fresh instance m_sColumnName is still empty here, so this returns early. The
            // deferred load calls it again once the name is known.
            HasTile();
        }

        /// <summary>
        /// Performs the same new/tombstone branching as the deferred block in Page_LayoutUpdated,
        /// but synchronously and without requesting column data after ReqColItem.
        /// </summary>
        private void Test(NavigationEventArgs e)
        {           
            if (isNewInstance && e.NavigationMode == NavigationMode.New)
            {
                m_bIsTombstone = false;
                if (DataContext != null)
                {
                    m_ColumnItem = DataContext as ColumnItem;
                    m_sColumnName = m_ColumnItem.Name;
                    initImageBrush();
                    if (CommCenter.Instance.GetColumnDataModel().DataIsLoad(m_ColumnItem.Name))
                        ShowColumnData();
                    else
                        ReqColumnData();
                }
                else
                {
                    string sTitle = NavigationContext.QueryString["DefaultTitle"];
                    if (sTitle != null)
                    {
                        m_sColumnName = sTitle;
                    }                   
                    ReqColItem();
                }
            }
            else if (isNewInstance && e.NavigationMode == NavigationMode.Back)
            {
                m_bIsTombstone = true;
                ResumeTempData();
                Tombstone_ReState();
            }
            else
                m_bIsTombstone = false;

            HasTile();
            isNewInstance = false;
        }
        /// <summary>
        /// Back here means the page is being popped, so the data model's pending work is cancelled.
        /// Any other departure may lead to tombstoning, so the command and scroll state is saved
        /// for ResumeTempData.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            if (e.NavigationMode == NavigationMode.Back)
            {
                CommCenter.Instance.GetColumnDataModel().CancelWorking();
            }
            else
            {
                SaveTempData();
            }
        }

        // 页面的加载完成并设数据上下文后，未触发LayoutUpdated事件时，会触发该事件;
        private void CusColumnPage_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Set at the end of OnNavigatedTo and cleared once a load has been queued, so the
        /// frequently raised LayoutUpdated event queues at most one load per navigation.
        /// </summary>
        private bool _onNavigatedToCalled = false;
        // 页面布局完成事件;
        private void Page_LayoutUpdated(object sender, EventArgs e)
        {
            if (_onNavigatedToCalled )
            {
                // isNewInstance is cleared only inside the queued lambda. A later navigation to
                // the same instance therefore leaves the flag set but queues nothing.
                if ( isNewInstance )
                {
                    // 完成布局后，再执行同步数据的加载;
                    Dispatcher.BeginInvoke(() =>
                    {
                        // 如果是新生的;
                        if (isNewInstance && !m_bIsTombstone)
                        {
                            // A DataContext is read as a ColumnItem. Cached data is shown
                            // directly; otherwise a request is issued.
                            if (DataContext != null)
                            {
                                m_ColumnItem = DataContext as ColumnItem;
                                m_sColumnName = m_ColumnItem.Name;
                                initImageBrush();
                                if (CommCenter.Instance.GetColumnDataModel().DataIsLoad(m_ColumnItem.Name))
                                    ShowColumnData();
                                else
                                    ReqColumnData();
                            }
                            else
                            {
                                // With no DataContext, the page was opened from a pinned tile
                                // whose URI carries the column name as DefaultTitle (see
                                // BarTileCreate_Click). Both the column item and its data are then
                                // requested, each through its own command.
                                string sTitle = NavigationContext.QueryString["DefaultTitle"];
                                if (sTitle != null)
                                {
                                    m_sColumnName = sTitle;
                                }
                                ReqColItem();
                                ReqColumnData();
                            }
                        }
                        // 如果是复苏的;
                        else if (isNewInstance && m_bIsTombstone)
                        {
                            // ResumeTempData must run first, because Tombstone_ReState decides
                            // what to restart from the commands it restores. initImageBrush then
                            // rebuilds the background from the restored column item.
                            ResumeTempData();
                            Tombstone_ReState();
                            initImageBrush();
                        }
                        HasTile();
                        isNewInstance = false;
                    });
                    // 清除更改标识;
                    _onNavigatedToCalled = false;
                }
            }
        }
        /// <summary>
        /// The list, error bar and progress indicator are driven only through the page's dependency
        /// properties. The handlers just set those properties and these bindings update the
        /// controls.
        /// </summary>
        private void InitBind()
        {
            initProgressIndicator();
            Binding binding = new Binding("ColumnListBoxIsVisible");
            binding.Source = this;
            BindingOperations.SetBinding(listbox_Column, ListBox.VisibilityProperty, binding);
            binding = new Binding("ColumnEBarIsVisible");
            binding.Source = this;
            BindingOperations.SetBinding(ColumnErrorBar, UserWP7Control.ErrorBar.VisibilityProperty, binding);
            binding = new Binding("ErrorBarSubText");
            binding.Source = this;
            BindingOperations.SetBinding(ColumnErrorBar, UserWP7Control.ErrorBar.SubTextProperty, binding);
        }
        private void initProgressIndicator()
        {
            // A new ProgressIndicator is put on the system tray for this page. The single bool
            // property controls both IsVisible and IsIndeterminate, so the indicator animates only
            // while shown.
            SystemTray.ProgressIndicator = new ProgressIndicator();
            SystemTray.ProgressIndicator.Text = App.WaitString;
            Binding binding = new Binding("ProgressIndicatorIsVisible");
            binding.Source = this;
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsVisibleProperty, binding);
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsIndeterminateProperty, binding);
        }
        /// <summary>
        /// Re-runs an unfinished column item request on its own. The data commands are then checked
        /// in order: initial load, update, load-more. Only the first unfinished one is resumed.
        /// With none pending, the model's own state decides whether to show the list or the error
        /// bar.
        /// </summary>
        private void Tombstone_ReState()
        {
            if (m_ReqColItemCommand != null && !m_ReqColItemCommand.IsCompleted)
                ReqColItem();
            if (m_ReqDataCommand != null && !m_ReqDataCommand.IsCompleted)
                ReqColumnData();
            else if (m_UpdateDataCommand != null && !m_UpdateDataCommand.IsCompleted)
            {
                // Any data already cached for this column is shown before the update is sent
                // again, so the list is not blank meanwhile.
                TryShowData();
                UpdateColumnData();
            }
            else if (m_ReqMoreDataCommand != null && !m_ReqMoreDataCommand.IsCompleted)
            {
                TryShowData();
                // The restored command's request is lost; it is marked completed so that
                // ReqMoreData sends it again.
                m_ReqMoreDataCommand.IsCompleted = true;
                ReqMoreData();
            }
            else
            {
                switch (CommCenter.Instance.GetColumnDataModel().ModelState)
                {
                    case DataModelState.Loaded:
                        ShowColumnData();
                        break;
                    case DataModelState.Error:
                        ColumnEBarIsVisible = Visibility.Visible;
                        ShowErrorBar(CommCenter.Instance.GetColumnDataModel().ErrorCode);
                        break;
                    default:
                        break;
                }
            }
        }
       
        /// <summary>
        /// Shows the list only when the data model reports data loaded for the current column name.
        /// </summary>
        private void TryShowData()
        {
            if (CommCenter.Instance.GetColumnDataModel().DataIsLoad(m_sColumnName))
                ShowColumnData();
        }
        /// <summary>
        /// Binds the list directly to the model's VodItems collection, so the list shows what the
        /// model holds.
        /// </summary>
        private void ShowColumnData()
        {
            // 显示DataListBox
            ColumnListBoxIsVisible = Visibility.Visible;
            listbox_Column.ItemsSource = CommCenter.Instance.GetColumnDataModel().VodItems;
        }

        // 保存临时数据(主要用于页面跳转到不同的程序处)
        private void SaveTempData()
        {
            // 保存由断点时的命令；
            State[m_sReqColItemCommandKey] = m_ReqColItemCommand;
            // Null commands are stored as well. ResumeTempData's "as" cast turns them back into
            // null.
            State[m_sReqDataCommandKey] = m_ReqDataCommand;
            State[m_sUpdateDataCommandKey] = m_UpdateDataCommand;
            State[m_sReqMoreDataCommandKey] = m_ReqMoreDataCommand;
            // 保持栏目的信息至State
            State[m_sCurColumnItemKey] = m_ColumnItem;
            State[m_sCurColumnNameKey] = m_sColumnName;
            // 保存ListBox的Scroll位置;
            ScrollViewer scrollViewer = App.FindSimpleVisualChild<ScrollViewer>(listbox_Column);
            if (scrollViewer != null)
            {
                State[m_sColListBoxSPKey] = scrollViewer.VerticalOffset;
            }
        }
        // 恢复数据
        private void ResumeTempData()
        {
            if (State.ContainsKey(m_sReqColItemCommandKey))
            {
                // Entries that are not WebAyncCommand become null. The completion handler is
                // attached again so the restored command reports back to this new page instance.
                m_ReqColItemCommand = State[m_sReqColItemCommandKey] as WebAyncCommand;
                if (m_ReqColItemCommand != null)
                    m_ReqColItemCommand.CompletedHandler += this.DownLoadColItemCompleted;
                // Each key is removed after use so a later restore cannot pick up stale commands.
                // The scroll-offset key is left for ResumeListBoxPos.
                State.Remove(m_sReqColItemCommandKey);
            }
            if (State.ContainsKey(m_sReqDataCommandKey))
            {
                m_ReqDataCommand = State[m_sReqDataCommandKey] as WebAyncCommand;
                if (m_ReqDataCommand != null)
                    m_ReqDataCommand.CompletedHandler += this.DownLoadDataCompleted;
                State.Remove(m_sReqDataCommandKey);
            }
            if (State.ContainsKey(m_sUpdateDataCommandKey))
            {
                m_UpdateDataCommand = State[m_sUpdateDataCommandKey] as WebAyncCommand;
                if (m_UpdateDataCommand != null)
                    m_UpdateDataCommand.CompletedHandler += this.UpdateDataCompleted;
                State.Remove(m_sUpdateDataCommandKey);
            }
            if (State.ContainsKey(m_sReqMoreDataCommandKey))
            {
                m_ReqMoreDataCommand = State[m_sReqMoreDataCommandKey] as WebAyncCommand;
                if (m_ReqMoreDataCommand != null)
                    m_ReqMoreDataCommand.CompletedHandler += this.MoreColumnDataCompleted;
                State.Remove(m_sReqMoreDataCommandKey);
            }

            // 恢复栏目;
            if (State.ContainsKey(m_sCurColumnItemKey))
            {
                // Restores the column identity that the deferred load and initImageBrush rely on
                // after tombstoning.
                m_ColumnItem = State[m_sCurColumnItemKey] as ColumnItem;
                State.Remove(m_sCurColumnItemKey);
            }
            if (State.ContainsKey(m_sCurColumnNameKey))
            {
                m_sColumnName = State[m_sCurColumnNameKey] as string;
                State.Remove(m_sCurColumnNameKey);
            }
        }

        // 请求栏目项;
        private void ReqColItem()
        {
            // The command is created and its handler attached only once. Later retries reuse the
            // same object and handler.
            if (m_ReqColItemCommand == null)
            {
                m_ReqColItemCommand = new WebAyncCommand();
                m_ReqColItemCommand.CompletedHandler += this.DownLoadColItemCompleted;
            }
            // DoWork calls ReqColItem_Imp with the completion delegate, which is passed on to
            // CommCenter.
            m_ReqColItemCommand.DoWork(ReqColItem_Imp);
        }
        private void ReqColItem_Imp(DownLoadDataCompletedNotify CompletedHandler)
        {
            // 请求栏目数据
            CommCenter.Instance.ReqColItem(m_sColumnName, CompletedHandler);
        }
        private void DownLoadColItemCompleted(object sender, CustomCompletedEventArgs e)
        {
            // On success the column item is read from the shared request helper and the background
            // is set from it. Failure leaves m_ColumnItem as it was; ColumnReq_Retry requests it
            // again while it is still null.
            if (e.State == CompletedState.ReqSuccessed)
            {
                m_ColumnItem = CommCenter.Instance.GetColItemnReqHelper().ColItem;
                initImageBrush();
            }
        }
        // 请求Data
        private void ReqColumnData()
        {
            if (m_ReqDataCommand == null)
            {
                m_ReqDataCommand = new WebAyncCommand();
                m_ReqDataCommand.CompletedHandler += this.DownLoadDataCompleted;
            }
            m_ReqDataCommand.DoWork(ReqColumnData_Imp);
        }
        private void ReqColumnData_Imp(DownLoadDataCompletedNotify CompletedHandler)
        {
            // The refresh button is disabled and the tray indicator shown for the whole request.
            // DownLoadDataCompleted undoes both whatever the outcome.
            AppBar_UpdateBtn(false);
            // 显示进度条
            ProgressIndicatorIsVisible = true;

            // 请求栏目数据
            CommCenter.Instance.ReqColumnData(m_sColumnName, CompletedHandler);
        }
        private void DownLoadDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            // States other than ReqSuccessed and ReqFailed leave the list and error bar unchanged,
            // but still hide the progress indicator and re-enable refresh.
            if (e.State == CompletedState.ReqSuccessed)
            {
                // 显示DataListBox
                ColumnListBoxIsVisible = Visibility.Visible;
                // On success the list becomes visible and is bound to the model's items. On
                // failure the list is hidden and the error bar shown.
                listbox_Column.ItemsSource = CommCenter.Instance.GetColumnDataModel().VodItems;
            }
            else if (e.State == CompletedState.ReqFailed)
            {
                ColumnListBoxIsVisible = Visibility.Collapsed;
                ColumnEBarIsVisible = Visibility.Visible;
                ShowErrorBar(e.ErrorCode);
            }
            ProgressIndicatorIsVisible = false;

            AppBar_UpdateBtn(true);
        }
        // 更新Data
        private void UpdateColumnData()
        {
            if (m_UpdateDataCommand == null)
            {
                // Same lazy creation as the other commands. The update path reuses
                // UpdateDataCompleted on every refresh.
                m_UpdateDataCommand = new WebAyncCommand();
                m_UpdateDataCommand.CompletedHandler += this.UpdateDataCompleted;
            }
            m_UpdateDataCommand.DoWork(UpdateColumnData_Imp);
        }

        private void UpdateColumnData_Imp(DownLoadDataCompletedNotify CompletedHandler)
        {
            // The error bar is hidden at the start of an update so a previous failure is not shown
            // while the refresh runs.
            AppBar_UpdateBtn(false);
            // 隐藏错误提示栏
            ColumnEBarIsVisible = Visibility.Collapsed;
            // 显示进度条
            ProgressIndicatorIsVisible = true;
            // 更新数据
            CommCenter.Instance.UpdateColumnData(m_sColumnName, CompletedHandler);
        }
        /// <summary>
        /// Handles completion in the same way as DownLoadDataCompleted: the list on success, the
        /// error bar on failure, and in all cases the indicator hidden and refresh enabled.
        /// </summary>
        private void UpdateDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            if (e.State == CompletedState.ReqSuccessed)
            {
                // 显示DataListBox
                ColumnListBoxIsVisible = Visibility.Visible;
                listbox_Column.ItemsSource = CommCenter.Instance.GetColumnDataModel().VodItems;
            }
            else if (e.State == CompletedState.ReqFailed)
            {
                ColumnListBoxIsVisible = Visibility.Collapsed;
                ColumnEBarIsVisible = Visibility.Visible;
                ShowErrorBar(e.ErrorCode);
            }
            ProgressIndicatorIsVisible = false;

            AppBar_UpdateBtn(true);
        }

        //加载更多
        //页面发生滚动指定距离后触发加载更多事件
        private void ReqMoreData()
        {
            if (m_ReqMoreDataCommand == null)
            {
                m_ReqMoreDataCommand = new WebAyncCommand();
                m_ReqMoreDataCommand.CompletedHandler += this.MoreColumnDataCompleted;
            }
            // A new load-more request starts only when the previous one has completed. Scrolling
            // that stops near the end several times in a row therefore cannot stack requests.
            if (m_ReqMoreDataCommand.IsCompleted) m_ReqMoreDataCommand.DoWork(ReqMoreData_Imp);
        }

        private void ReqMoreData_Imp(DownLoadDataCompletedNotify CompletedHandler)
        {
            AppBar_UpdateBtn(false);
            // Uses the in-list indicator instead of the system tray one, so the existing items
            // stay usable.
            MoreProgressBarIsVisible = true;

            CommCenter.Instance.MoreColumnData(m_sColumnName, CompletedHandler);
        }
        /// <summary>
        /// Only resets the indicator and refresh button. The list is not rebound here.
        /// </summary>
        private void MoreColumnDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            MoreProgressBarIsVisible = false;

            AppBar_UpdateBtn(true);
        }

        /// <summary>
        /// The sub text is set to App.ErrorString whatever code is passed.
        /// </summary>
        private void ShowErrorBar(ModelErrorCode code)
        {
            ErrorBarSubText = App.ErrorString;
        }
        private void initImageBrush()
        {
            // The column item may still be missing, for example on a tile launch before ReqColItem
            // completes. DownLoadColItemCompleted calls this again once it arrives.
            if (m_ColumnItem == null)
                return;
            m_BgImageBrush = new ImageBrush();
            // Assigning the bitmap to TestImage starts the download. The page background is
            // switched only when ImageOpened fires, so no empty brush is shown.
            m_BgImageBrush.ImageSource = new BitmapImage(new Uri(m_ColumnItem.BgPicUrl));
            TestImage.Source = m_BgImageBrush.ImageSource;
            TestImage.ImageOpened += new EventHandler<RoutedEventArgs>(TestImage_Opened);
        }
        // 下载图片回调函数;
        private void dlPicCallBack(object sender, DlPicCompletedEventArgs arg)
        {
            if (arg.IsSuccessed)
            {
            }
        }
        //当图片打开后才显示界面
        private void TestImage_Opened(object sender, RoutedEventArgs args)
        {

            // Applies the brush whose image has finished opening.
            LayoutRoot.Background = m_BgImageBrush;
        }
        private void HasTile()
        {
            // With no column name yet, the tile button is left as it is.
            if (String.IsNullOrEmpty(m_sColumnName))
                return;
            // The tile button is enabled only when no tile is registered under this column name.
            if(AppTitlesManager.Instance.IsExist(m_sColumnName))
                AppBar_TileBtn(false);
            else
                AppBar_TileBtn(true);             
        }
        
        #region Page绑定方法
        
        /// <summary>
        /// After a failure, the error bar is hidden and the data is requested again. The column
        /// item is requested too if it never arrived, which can happen when the page was opened
        /// from a tile.
        /// </summary>
        private void ColumnReq_Retry(object sender, RoutedEventArgs e)
        {
            ColumnEBarIsVisible = Visibility.Collapsed;
            ReqColumnData();
            if (m_ColumnItem == null)
                ReqColItem();
        }
        private void BarUpdateBtn_Click(object sender, EventArgs e)
        {
            // A refresh goes through UpdateColumnData, not ReqColumnData, so the model's update
            // path is used.
            UpdateColumnData();
        }
        private void BarTileCreate_Click(object sender, EventArgs e)
        {
            // The button is disabled at once so repeated taps during creation do nothing.
            AppBar_TileBtn(false);
            if (AppTitlesManager.Instance.IsExist(m_sColumnName))
            {
                ComMethod.ShowTileExist();
                return;
            }

            // 初始化TileCreateHepler;
            ComMethod.InitTileCreateHepler();
            TileCreateHepler helper = ComMethod.m_TileCreateHepler;
            StandardTileData standardTileData = new StandardTileData();
            string sDesc = "正在固定到\"开始\"屏幕。";
            ComMethod.ShowTileCreatePrompt("",sDesc);
            // The key matches what HasTile checks with IsExist. The name is escaped so characters
            // such as spaces or '&' survive in the query string that the tile's page reads back as
            // DefaultTitle.
            helper.Key = m_sColumnName;
            helper.NavigationUri = new Uri("/Views/CustomColumnPage.xaml?DefaultTitle=" + System.Uri.EscapeDataString(m_sColumnName),UriKind.Relative);
            helper.TileData = standardTileData;
            // The tile picture is downloaded only when the column item is known.
            if (m_ColumnItem != null)
            {
                helper.PicUrl = m_ColumnItem.HomePicUrl;
                helper.StartDownLoadPic();
            }
        }

        #endregion
        private void AppBar_UpdateBtn(bool bIsEnabled)
        {
            // Button index 0 is taken to be the refresh button in the page's app bar.
            ApplicationBarIconButton UDIconBtn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            UDIconBtn.IsEnabled = bIsEnabled;
        }
        private void AppBar_TileBtn(bool bIsEnabled)
        {
            // Button index 1 is taken to be the pin-to-start button.
            ApplicationBarIconButton TileIconbtn = ApplicationBar.Buttons[1] as ApplicationBarIconButton;
            TileIconbtn.IsEnabled = bIsEnabled;
        }
        #region 恢复ListBox的Scroll位置
        private void ResumeListBoxPos()
        {
            // Reached only for a restored instance. The offset was stored as a double and is read
            // back by parsing its string form.
            if (State.ContainsKey(m_sColListBoxSPKey))
            {
                ScrollViewer scrollViewer = App.FindSimpleVisualChild<ScrollViewer>(listbox_Column);
                if (scrollViewer != null)
                {
                    double vPosition = Double.Parse(State[m_sColListBoxSPKey].ToString());
                    // The layout is updated first so the list has been measured before the offset
                    // is applied. The key is removed only once the offset has been applied.
                    scrollViewer.UpdateLayout();
                    scrollViewer.ScrollToVerticalOffset(vPosition);
                    State.Remove(m_sColListBoxSPKey);
                }
            }
        }
        #endregion

        // ScrollViewer加载后，获取实例引用;
        private void Scroll_Loaded(object sender, RoutedEventArgs e)
        {
            // Saved for visStateGroup_CurStateChanged, which reads the extent and offset from it.
            m_ScrollViewer = (sender as ScrollViewer);
            // 复苏的实例
            if (m_bIsTombstone)
            {
                ResumeListBoxPos();
            }
            // 添加“加载更多”功能。
            // 取子项控件;
            FrameworkElement rootChild =
                VisualTreeHelper.GetChild(sender as ScrollViewer, 0) as FrameworkElement;
            // The ScrollStates visual state group sits on the template's root child. The handler
            // is removed before it is added so that repeated Loaded events leave just one
            // subscription.
            if ( rootChild != null )
            {
                // 取ScrollStates组的状态;
                VisualStateGroup scrollStates = ComMethod.FindVisualState(rootChild, "ScrollStates");
                scrollStates.CurrentStateChanged -= visStateGroup_CurStateChanged;
                scrollStates.CurrentStateChanged += visStateGroup_CurStateChanged;
            }
        }
        // “加载更多”功能;
        // 状态变换;
        void visStateGroup_CurStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            // Checks only when scrolling settles. Example: ExtentHeight 3000 and VerticalOffset
            // 2000 leave 1000 below the top of the view. A ViewportHeight of 800 gives a threshold
            // of 1200, and since 1000 ≤ 1200 more data is requested.
            string sCurState = e.NewState.Name;
            if (sCurState == "NotScrolling")
            {
                // 检查是否达到更新数据的条件;
                double remainingHeight =
                m_ScrollViewer.ExtentHeight - m_ScrollViewer.VerticalOffset;
                double senseHeight = m_ScrollViewer.ViewportHeight * 1.5;
                double ScoH = m_ScrollViewer.ScrollableHeight;
                if (remainingHeight <= senseHeight)
                {
                    ReqMoreData();
                }
            }
        }
        // 加载CusIndicator的文本绑定信息。
        private void CustomProIndicator_Loaded(object sender, RoutedEventArgs e)
        {
            // Binds the in-list indicator's visibility to MoreProgressBarIsVisible once the
            // control exists in the item template.
            CustomProIndicator progressIndicator = sender as CustomProIndicator;
            Binding binding = new Binding("MoreProgressBarIsVisible");
            binding.Source = this;
            BindingOperations.SetBinding(progressIndicator, UserWP7Control.CustomProIndicator.IsVisibleProperty, binding);
        }
        private void PlayMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's DataContext is the VodItem of the list row it belongs to.
            MenuItem menuItem = sender as MenuItem;
            VodItem targetItem = menuItem.DataContext as VodItem;
            ComMethod.PlayVodItem(targetItem);
        }

        private void FavMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            VodItem targetItem = menuItem.DataContext as VodItem;
            // A prompt is shown when ComMethod reports that the item could not be added.
            if (!ComMethod.AddFavItem(targetItem))
                ComMethod.ShowFavFailedPrompt();
        }

        private void ShareMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Sharing goes ahead only when ShareManager reports a binding; otherwise the user is
            // prompted to bind.
            if ( ShareManager.Instance.HasBind() )
            {
                MenuItem menuItem = sender as MenuItem;
                VodItem targetItem = menuItem.DataContext as VodItem;
                ComMethod.ShareVod(targetItem);
            }
            else
            {
                ComMethod.ShowShareBindPrompt();
            }
        }

        #region BarMenuShare
        // 栏目分享;
        private void ColumnShareMItem_Cllick(object sender, EventArgs e)
        {
            if ( ShareManager.Instance.HasBind() )
            {
                // 进行转码;
                string sColNameEscape, sColMsg;
                // Escaping and then unescaping the whole string gives the fixed prefix followed by
                // the original name. For example, "A&B" escapes to "A%26B" and unescapes back to
                // "A&B".
                sColNameEscape = Uri.EscapeDataString(m_sColumnName);
                sColMsg = Uri.UnescapeDataString("精选名栏" + sColNameEscape);
                // 进行格式化;
                string sFMsg;
                // The message is placed into ShareMsgHelper's format and shown for confirmation.
                sFMsg = string.Format(ShareMsgHelper.m_sFormat, sColMsg);
                // 显示分享确认提示框;
                ComMethod.ShowShareConfirmPrompt(sFMsg);
            }
            else
            {
                ComMethod.ShowShareBindPrompt();
            }
        }
        #endregion

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 lets the same item be tapped again. That reset raises
            // this event once more with no added items, which this check skips.
            if (e.AddedItems.Count > 0)
            {
                VodItem targetItem = (sender as ListBox).SelectedItem as VodItem;
                ComMethod.PlayVodItem(targetItem);
                listbox_Column.SelectedIndex = -1;
            }
        }
        #region BottomBar
        private void FeedBackMItem_Click(object sender, EventArgs e)
        {
            // 实现FeedBackPage导航;
            ComMethod.NavigatedToFBackPage();
        }

        private void AboutMItem_Click(object sender, EventArgs e)
        {
            // 实现AboutPage导航;
            ComMethod.NavigatedToAboutPage();
        }

        private void Setting_Click(object sender, EventArgs e)
        {
            // 实现SettingPage导航;
            ComMethod.NavigatedToSettingPage();
        }
        #endregion
    }
}

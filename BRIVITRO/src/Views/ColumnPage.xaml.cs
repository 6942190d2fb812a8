/*
 * Shows the video items of one column in a list. The items come from the shared column data model
 * behind CommCenter, and progress, errors and paging are shown through dependency properties that
 * bindings made in code read. Navigation drives the flow. A fresh forward visit shows cached data
 * or requests it. A Back visit that lands on a new page object restores the saved request state
 * from the page's State dictionary and resumes the interrupted request. Leaving forward saves that
 * state and the list's scroll offset. One flag and a request-type field keep first load, refresh
 * and paging from overlapping. Each completion callback clears both and re-enables the refresh
 * button.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Data;
using BRIVITRO.UserWP7Control;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Shell;

namespace BRIVITRO.Views
{
    public partial class ColumnPage : PhoneApplicationPage
    {
        /// <summary>
        /// Drives both the visibility and the indeterminate animation of the system tray progress
        /// indicator through the two bindings made in initProgressIndicator.
        /// </summary>
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty =
            DependencyProperty.Register("ProgressIndicatorIsVisible", typeof(bool), typeof(ColumnPage), new PropertyMetadata(false));

        /// <summary>
        /// Visibility of the error bar, bound in ColumnPage_Loaded; set Visible when a load or
        /// refresh fails, or when a restored model is in the Error state.
        /// </summary>
        public static readonly DependencyProperty ColumnEBarIsVisibleProperty =
            DependencyProperty.Register("ColumnEBarIsVisible", typeof(System.Windows.Visibility), typeof(ColumnPage), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Starts Collapsed, so the list stays hidden until data is first shown or a request
        /// succeeds.
        /// </summary>
        public static readonly DependencyProperty ColumnListBoxIsVisibleProperty =
            DependencyProperty.Register("ColumnListBoxIsVisible", typeof(System.Windows.Visibility), typeof(ColumnPage), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Bound in CustomProIndicator_Loaded; true only while a paging request runs, so paging
        /// uses this indicator instead of the tray one.
        /// </summary>
        public static readonly DependencyProperty MoreProgressBarIsVisibleProperty =
            DependencyProperty.Register("MoreProgressBarIsVisible", typeof(bool), typeof(ColumnPage), new PropertyMetadata(false));

        /// <summary>
        /// Error bar message, chosen by showErrorBar from the error code.
        /// </summary>
        public static readonly DependencyProperty ErrorBarSubTextProperty =
            DependencyProperty.Register("ErrorBarSubText", typeof(string), typeof(ColumnPage), new PropertyMetadata(""));

        /// <summary>
        /// True until the first OnNavigatedTo finishes. A page object that is still new when it
        /// sees a Back navigation was recreated, so its fields must be rebuilt from State.
        /// </summary>
        private bool isNewInstance = true;
        /// <summary>
        /// Set only on that restore path; Scroll_Loaded reads it to decide whether to reapply the
        /// saved scroll offset.
        /// </summary>
        private bool m_bIsTombstone = false;
        /// <summary>
        /// True from the start of a request until its completion callback; UpdateColumnData and
        /// ReqMoreData return early while it is set. It is saved with the page state so an
        /// interrupted request can be issued again.
        /// </summary>
        private bool m_bColDataReqing = false;
        /// <summary>
        /// Kind of request now running, or Invalid when idle; stored in State as its integer value.
        /// </summary>
        private RequestType m_CurRequestType;
        private ColumnItem m_ColumnItem = null;
        private TileCommonMethod ComMethod = new TileCommonMethod();
        private ScrollViewer m_ScrollViewer;

        /// <summary>
        /// State keys written by SaveTempData. ResumeTempData and ResumeListBoxPos remove each key
        /// after using it, so a later restore does not reapply a stale value.
        /// </summary>
        private static readonly string m_sColDataReqingKey = "ColumnDataReqing";
        private static readonly string m_sCurRequestTypeKey = "CurRequestType";
        private static readonly string m_sColListBoxSPKey = "ColumnListBoxSPosition";
        private static readonly string m_sCurColumnItemKey = "CurColumnItem";
        public bool ProgressIndicatorIsVisible
        {
            get { return (bool)GetValue(ProgressIndicatorIsVisibleProperty); }
            set { SetValue(ProgressIndicatorIsVisibleProperty, value); }
        }

        public Visibility ColumnEBarIsVisible
        {
            get { return (Visibility)GetValue(ColumnEBarIsVisibleProperty); }
            set { SetValue(ColumnEBarIsVisibleProperty, value); }
        }

        public Visibility ColumnListBoxIsVisible
        {
            get { return (Visibility)GetValue(ColumnListBoxIsVisibleProperty); }
            set { SetValue(ColumnListBoxIsVisibleProperty, value); }
        }

        public bool MoreProgressBarIsVisible
        {
            get { return (bool)GetValue(MoreProgressBarIsVisibleProperty); }
            set { SetValue(MoreProgressBarIsVisibleProperty, value); }
        }

        public string ErrorBarSubText
        {
            get { return (string)GetValue(ErrorBarSubTextProperty); }
            set { SetValue(ErrorBarSubTextProperty, value); }
        }

        public ColumnPage()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(ColumnPage_Loaded);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // ComMethod navigates on the page's behalf, so it gets the current navigation service
            // on every visit.
            ComMethod.NavigationService = NavigationService;

            // On a fresh forward visit the caller has set DataContext to the ColumnItem. If the
            // shared model already holds data for this column name, it is shown without a request.
            if (isNewInstance && e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                m_bIsTombstone = false;
                m_ColumnItem = DataContext as ColumnItem;
                if (m_ColumnItem != null)
                {
                    if (CommCenter.Instance.GetColumnDataModel().DataIsLoad(m_ColumnItem.Name))
                    {
                        ShowColumnData();
                    }
                    else
                    {
                        ReqColumnData();
                    }
                }
                // The background picture download starts on fresh and restored visits, separately
                // from the data request.
                initImageBrush();
            }
            else if (isNewInstance && e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                // ResumeTempData must run before Tombstone_ReqData, which decides what to request
                // from the restored flag, request type and item.
                m_bIsTombstone = true;
                ResumeTempData();
                Tombstone_ReqData();
                initImageBrush();
            }
            else
            {
                // An existing page object came back with its list and fields intact, so nothing is
                // reloaded.
                m_bIsTombstone = false;
            }
            // Runs on every visit so the tile button reflects whether this column is already
            // pinned.
            HasTile();
            isNewInstance = false;
            base.OnNavigatedTo(e);
        }

        private void ColumnPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives the elements in ContentPanel the page itself as their binding source.
            ContentPanel.DataContext = this;
            initProgressIndicator();

            // These bindings name the page as Source explicitly, so they do not depend on each
            // element's DataContext.
            Binding binding = new Binding("ColumnListBoxIsVisible");
            binding.Source = this;
            listbox_Column.SetBinding(ListBox.VisibilityProperty, binding);

            Binding errorBarBinding = new Binding("ColumnEBarIsVisible");
            errorBarBinding.Source = this;
            ColumnErrorBar.SetBinding(ErrorBar.VisibilityProperty, errorBarBinding);

            Binding subTextBinding = new Binding("ErrorBarSubText");
            subTextBinding.Source = this;
            ColumnErrorBar.SetBinding(ErrorBar.SubTextProperty, subTextBinding);

            // OnNavigatedTo has normally set m_ColumnItem by now. The column name stays as the
            // title until dlPicCallBack clears it.
            if (m_ColumnItem != null)
            {
                ApplicationTitle.Text = m_ColumnItem.Name;
            }
        }

        private void initProgressIndicator()
        {
            // Each Loaded creates a fresh indicator and replaces the tray's; both its visibility
            // and its animation follow ProgressIndicatorIsVisible.
            ProgressIndicator ProIndicator = new ProgressIndicator();     
            ProIndicator.Text = "数据加载中";
            SystemTray.ProgressIndicator = ProIndicator;
            Binding binding = new Binding("ProgressIndicatorIsVisible");
            binding.Source = this;
            BindingOperations.SetBinding(ProIndicator, ProgressIndicator.IsVisibleProperty, binding);
            BindingOperations.SetBinding(ProIndicator, ProgressIndicator.IsIndeterminateProperty, binding);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // A page left by Back navigation is discarded, so nothing is saved. Forward navigation
            // and app deactivation do save.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                return;
            }
            SaveTempData();
        }
        
        private void ShowColumnData()
        {
            ColumnListBoxIsVisible = Visibility.Visible;
            // Reuses the model's current collection; no request is made.
            listbox_Column.ItemsSource = CommCenter.Instance.GetColumnDataModel().VodItems;
        }
        //完成首次加载
        private void ReqColumnData()
        {
            if (m_ColumnItem != null)
            {
                // Unlike update and paging, this does not check the guard. Its callers are the
                // fresh-visit path, the restore path and the error-bar retry.
                m_CurRequestType = RequestType.ReqFirst;
                // The refresh button stays disabled until DownLoadDataCompleted re-enables it.
                AppBar_UpdateBtn(false);
                m_bColDataReqing = true;
                ProgressIndicatorIsVisible = true;
                CommCenter.Instance.ReqColumnData(m_ColumnItem.Name, DownLoadDataCompleted);
            }
        }
        //完成点击更新
        private void UpdateColumnData()
        {
            // Taps on refresh while any request runs are ignored.
            if (m_bColDataReqing)
            {
                return;
            }
            if (m_ColumnItem != null)
            {
                // Hides any earlier error before the refresh starts.
                ColumnEBarIsVisible = Visibility.Collapsed;
                AppBar_UpdateBtn(false);
                m_CurRequestType = RequestType.ReqUpdate;
                m_bColDataReqing = true;
                ProgressIndicatorIsVisible = true;
                CommCenter.Instance.UpdateColumnData(m_ColumnItem.Name, UpdateDataCompleted);
            }
        }
        //完成Tombstone之后数据显示与请求
        private void Tombstone_ReqData()
        {
            if (m_bColDataReqing)//上次请求时断开状态，再次进入继续请求
            {
                // The restored guard belongs to the lost request; cleared so that the update and
                // paging calls below do not return early.
                m_bColDataReqing = false;
                // If no item was restored, there is no column name to request.
                if (m_ColumnItem == null)
                {
                    return;
                }
                switch (m_CurRequestType)
                {
                    case RequestType.ReqFirst://如果保存的是点击条目断开状态，重新请求该栏目
                        {
                            ReqColumnData();
                            break;
                        }
                    case RequestType.ReqUpdate://如果保存的是点击更新断开状态,重新显示数据，请求更新
                        {
                            // Cached data is shown first so the list is visible while the repeated
                            // refresh runs.
                            if (CommCenter.Instance.GetColumnDataModel().DataIsLoad(m_ColumnItem.Name))
                            {
                                ShowColumnData();
                            }
                            UpdateColumnData();
                            break;
                        }
                    case RequestType.ReqMore://如过保存的是请求更多数据断开状态，重新显示数据，请求更多
                        {
                            if (CommCenter.Instance.GetColumnDataModel().DataIsLoad(m_ColumnItem.Name))
                            {
                                ShowColumnData();
                            }
                            ReqMoreData();
                            break;
                        }
                    default:
                        break;
                }
            }
            else//上次请求完成或未请求，对应异常处理
            {
                // No request was pending. The model is shared across columns, so its state is
                // trusted only when it still holds this column; otherwise the column is loaded
                // again.
                if (CommCenter.Instance.GetColumnDataModel().Column == m_ColumnItem.Name)
                {
                    switch (CommCenter.Instance.GetColumnDataModel().ModelState)
                    {
                        case DataModelState.UnLoaded:
                            {
                                ReqColumnData();
                                break;
                            }
                        case DataModelState.Loaded:
                            {
                                ShowColumnData();
                                break;
                            }
                        case DataModelState.Error:
                            {
                                // Shows the error bar with the message for the error the model
                                // recorded.
                                ColumnEBarIsVisible = Visibility.Visible;
                                showErrorBar(CommCenter.Instance.GetColumnDataModel().ErrorCode);
                                break;
                            }
                        default:
                            break;
                    }
                }
                else
                {
                    ReqColumnData();
                }
            }
        }
        //完成加载请求数据结束回掉
        private void DownLoadDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            // Any state other than ReqSuccessed is treated as failure and shows the error bar in
            // place of the list.
            if (e.State == CompletedState.ReqSuccessed)
            {
                // The ReqSuccessed branch sets the list's source to the model's collection.
                ColumnListBoxIsVisible = Visibility.Visible;
                listbox_Column.ItemsSource = CommCenter.Instance.GetColumnDataModel().VodItems;
            }
            else//异常处理或其他状态
            {
                ColumnListBoxIsVisible = Visibility.Collapsed;
                ColumnEBarIsVisible = Visibility.Visible;
                // The message depends only on whether the code is NetWorkError.
                showErrorBar(e.ErrorCode);
            }
            // The tail runs on both outcomes, so the button, indicator and guard are always
            // released.
            AppBar_UpdateBtn(true);

            // Reset to idle before the guard is cleared, so a later SaveTempData records no
            // pending request.
            m_CurRequestType = RequestType.Invalid;
            ProgressIndicatorIsVisible = false;
            m_bColDataReqing = false;
        }
        //完成点击更新请求数据结束回掉
        private void UpdateDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            if (e.State == CompletedState.ReqSuccessed)
            {
                // The model replaces its collection on an update, so the list takes the new one.
                ColumnListBoxIsVisible = Visibility.Visible;
                // On success the list shows the model's collection again.
                listbox_Column.ItemsSource = CommCenter.Instance.GetColumnDataModel().VodItems;
            }
            else//异常处理或其他状态
            {
                // On failure the list is hidden even if it showed earlier data; the error bar
                // takes its place.
                ColumnListBoxIsVisible = Visibility.Collapsed;
                ColumnEBarIsVisible = Visibility.Visible;
                showErrorBar(e.ErrorCode);
            }
            AppBar_UpdateBtn(true);

            m_CurRequestType = RequestType.Invalid;
            ProgressIndicatorIsVisible = false;
            m_bColDataReqing = false;
        }

        private void showErrorBar(ModelErrorCode code)
        {
            // Only NetWorkError gets its own message; every other code shares the generic one.
            if (code == ModelErrorCode.NetWorkError)
            {
                ErrorBarSubText = "加载栏目数据失败，原由：网络连接失败，请检查手机网络设置。";
            }
            else
            {
                ErrorBarSubText = "加载栏目数据失败，原由：数据异常。";
            }
        }

        private void SaveTempData()
        {
            // The flag and request type are saved as text and parsed back in ResumeTempData; the
            // ColumnItem object is stored as it is.
            State[m_sColDataReqingKey] = m_bColDataReqing.ToString();
            State[m_sCurRequestTypeKey] = ((int)m_CurRequestType).ToString();
            State[m_sCurColumnItemKey] = m_ColumnItem;

            double dPos;
            // The offset is saved only if the list's template has produced a ScrollViewer;
            // otherwise the key is absent and ResumeListBoxPos does nothing.
            ScrollViewer viewer = App.FindSimpleVisualChild<ScrollViewer>(listbox_Column);
            if (viewer != null)
            {
                dPos = viewer.VerticalOffset;
                State[m_sColListBoxSPKey] = dPos;
            }
        }

        private void ResumeTempData()
        {
            // Each key is optional. A missing key leaves the field at its default. This path never
            // reads DataContext, so without the item key m_ColumnItem stays null.
            if (State.ContainsKey(m_sColDataReqingKey))
            {
                m_bColDataReqing = bool.Parse(State[m_sColDataReqingKey].ToString());
                State.Remove(m_sColDataReqingKey);
            }

            if (State.ContainsKey(m_sCurRequestTypeKey))
            {
                m_CurRequestType = (RequestType)int.Parse(State[m_sCurRequestTypeKey].ToString());
                State.Remove(m_sCurRequestTypeKey);
            }

            if (State.ContainsKey(m_sCurColumnItemKey))
            {
                m_ColumnItem = State[m_sCurColumnItemKey] as ColumnItem;
                State.Remove(m_sCurColumnItemKey);
            }
        }

        private void ResumeListBoxPos()
        {
            // The key is removed only after the offset is applied, so a call that cannot find the
            // viewer leaves it for a later attempt.
            if (State.ContainsKey(m_sColListBoxSPKey))
            {
                ScrollViewer viewer = App.FindSimpleVisualChild<ScrollViewer>(listbox_Column);
                if (viewer != null)
                {
                    double pos = double.Parse(State[m_sColListBoxSPKey].ToString());
                    // Layout is updated first so the extent includes the loaded items before
                    // scrolling to the saved offset.
                    viewer.UpdateLayout();
                    viewer.ScrollToVerticalOffset(pos);
                    State.Remove(m_sColListBoxSPKey);
                }
            }
        }
        //点击加载更多数据
        private void MoreBtn_Click(object sender, RoutedEventArgs e)
        {
            ReqMoreData();
        }

        private void ReqMoreData()
        {
            // Paging shares the guard with load and refresh, so only one request of any kind runs
            // at a time.
            if (m_bColDataReqing)
            {
                return;
            }

            if (m_ColumnItem != null)
            {
                // MoreColumnDataCompleted hides this indicator again, whatever the result.
                MoreProgressBarIsVisible = true;
                AppBar_UpdateBtn(false);
                m_CurRequestType = RequestType.ReqMore;
                m_bColDataReqing = true;
                CommCenter.Instance.MoreColumnData(m_ColumnItem.Name, MoreColumnDataCompleted);
            }
        }

        private void MoreColumnDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            // Paging completion releases the guard and button and hides the paging indicator.
            MoreProgressBarIsVisible = false;
            m_CurRequestType = RequestType.Invalid;
            m_bColDataReqing = false;
            AppBar_UpdateBtn(true);
        }

        private void initImageBrush()
        {
            DownLoadTitlePic dlPic = new DownLoadTitlePic();
            dlPic.DownLoadCompleted += new EventHandler<DlPicCompletedEventArgs>(dlPicCallBack);
            dlPic.FileName = "ColumnBg";
            // The background picture is downloaded from the column's BgPicUrl under the file name
            // ColumnBg.
            dlPic.DownloadPicAsync(new Uri(m_ColumnItem.BgPicUrl));
        }

        private void dlPicCallBack(object sender, DlPicCompletedEventArgs arg)
        {
            // On failure the layout keeps its current background and the text title.
            if (arg.IsSuccessed)
            {
                // The background brush loads the same URL that was just downloaded; the text title
                // is then cleared.
                LayoutRoot.Background = new ImageBrush()
                {
                    ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(m_ColumnItem.BgPicUrl))
                };
                ApplicationTitle.Text = "";
            }
        }
        //右键菜单功能
        private void FavMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            // The item comes from the DataContext of the list entry the context menu was opened
            // on.
            VodItem item = menuItem.DataContext as VodItem;
            // ShowFavFailedPrompt runs when AddFavItem returns false.
            if (ComMethod.AddFavItem(item) == false)
            {
                ComMethod.ShowFavFailedPrompt();
            }
        }
        //右键菜单功能
        private void ShareMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Without a bound share account, the user gets a prompt to bind one.
            if (ShareManager.Instance.HasBind())
            {
                ShareData tempData = new ShareData();
                tempData.Subject = "JALNOREN For NOKIA WP7";
                tempData.Message = "我正在使用CNTV for nokia WP7收看视频点播，邀您一起加入";
            }
            else
            {
                ComMethod.ShowShareBindPrompt();
            }
        }
        //是否完成Tile添加
        private void HasTile()
        {
            if (m_ColumnItem == null)
                return;

            // Only disables the tile button when a tile exists; nothing here re-enables it.
            if (AppTitlesManager.Instance.IsExist(m_ColumnItem.Name))
                AppBar_TileBtn(false);
        }

        private void AppBar_UpdateBtn(bool bIsEnabled)
        {
            // Depends on the application bar's button order: index 0 is refresh and index 1 is the
            // tile button.
            ApplicationBarIconButton btn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            btn.IsEnabled = bIsEnabled;
        }

        private void AppBar_TileBtn(bool bIsEnabled)
        {
            ApplicationBarIconButton btn = ApplicationBar.Buttons[1] as ApplicationBarIconButton;
            btn.IsEnabled = bIsEnabled;
        }

        private void BarUpdateBtn_Click(object sender, EventArgs e)
        {
            UpdateColumnData();
        }

        private void BarTileCreate_Click(object sender, EventArgs e)
        {
            // Disabled up front so a second tap cannot start a second tile creation.
            AppBar_TileBtn(false);

            MenuItem menuItem = sender as MenuItem;
            // When the application bar raises the event, the sender is not a MenuItem, so the
            // page's own column is used.
            object context = menuItem != null ? menuItem.DataContext : m_ColumnItem;
            ColumnItem item = context as ColumnItem;

            // Tiles are keyed by column name, the same key HasTile checks.
            if (AppTitlesManager.Instance.IsExist(item.Name))
            {//已经建立此频道
                ComMethod.ShowTileExist();
            }
            else
            {
                ComMethod.InitTileCreateHepler();
                TileCreateHepler createHelper = ComMethod.m_TileCreateHepler;
                StandardTileData tileData = new StandardTileData();//设置标准新版磁贴
                tileData.Title = "BRIVITRO";

                string PromptStr = "正在为" + item.Name + "栏目定制磁贴。";
                ComMethod.ShowTileCreatePrompt("定制磁贴", PromptStr);

                createHelper.Key = item.Name;
                // The tile opens the main page with the column name as the DefaultTitle query
                // value.
                createHelper.NavigationUri = new Uri("/MainPage.xaml?DefaultTitle=" + item.Name, UriKind.Relative);
                createHelper.TileData = tileData;
                createHelper.PicUrl = item.HomePicUrl;
                createHelper.StartDownLoadPic();
            }
        }

        private void Scroll_Loaded(object sender, RoutedEventArgs e)
        {
            m_ScrollViewer = sender as ScrollViewer;
            // The list's ScrollViewer exists only once it has loaded, so a restored offset can be
            // applied here.
            if (m_bIsTombstone)
            {
                ResumeListBoxPos();
            }
            // The template root's visual state groups report when scrolling starts and stops. The
            // handler is removed before it is added so repeated Loaded events do not subscribe
            // twice.
            FrameworkElement root = VisualTreeHelper.GetChild(sender as ScrollViewer, 0) as FrameworkElement;
            if (root != null)
            {
                VisualStateGroup group = ComMethod.FindVisualState(root, "ScrollStates");
                group.CurrentStateChanged -= new EventHandler<VisualStateChangedEventArgs>(visStateGroup_CurStateChanged);
                group.CurrentStateChanged += new EventHandler<VisualStateChangedEventArgs>(visStateGroup_CurStateChanged);
            }
        }

        private void visStateGroup_CurStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            string sStateName = e.NewState.Name;
            if (sStateName == "NotScrolling")
            {
                // dBelow is the content from the top of the view to the end. Example: extent 3000,
                // offset 2000 and viewport 800 give dBelow 1000 and a limit of 1200, so more data
                // is requested. With offset 1000, dBelow is 2000 and nothing happens.
                double dBelow = m_ScrollViewer.ExtentHeight - m_ScrollViewer.VerticalOffset;
                double dLimit = m_ScrollViewer.ViewportHeight * 1.5;
                double dScrollHeight = m_ScrollViewer.ScrollableHeight;
                if (dBelow <= dLimit)
                {
                    ReqMoreData();
                }
            }
        }

        private void CustomProIndicator_Loaded(object sender, RoutedEventArgs e)
        {
            CustomProIndicator indicator = sender as CustomProIndicator;
            Binding binding = new Binding("MoreProgressBarIsVisible");
            binding.Source = this;
            indicator.SetBinding(CustomProIndicator.IsVisibleProperty, binding);
        }

        private void ColumnReq_Retry(object sender, RoutedEventArgs e)
        {
            // Retry hides the error bar and repeats the first load.
            ColumnEBarIsVisible = Visibility.Collapsed;
            ReqColumnData();
        }
    }
}

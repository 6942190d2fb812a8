/*
 * Search results page that requests results for a keyword, lists them, loads further pages when
 * the user nears the bottom, and survives tombstoning. On first navigation the keyword arrives in
 * DataContext. ReqSResultData sends it through a WebAyncCommand to CommCenter, and
 * DownLoadDataCompleted either fills the list or shows the error bar. Page dependency properties
 * drive the tray progress indicator, the error bar, the list and the load-more spinner through
 * bindings made at load time. When the page is left in any way other than Back, the pending
 * commands, keyword, count and scroll offset go into page State. A Back navigation into a new
 * instance restores them and resumes whichever request was pending.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using BRIVITRO.UserWP7Control;
using System.Collections.Generic;
using System.Windows.Data;
using Coding4Fun.Phone.Controls;

namespace BRIVITRO.Views
{
    public partial class SearchResultPage : PhoneApplicationPage
    {
        #region DependencyProperty

        /// <summary>
        /// Bound to both IsVisible and IsIndeterminate of the tray indicator in
        /// initProgressIndicator, so true shows a running indicator.
        /// </summary>
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty = DependencyProperty.Register("ProgressIndicatorIsVisible", typeof(bool),
             typeof(SearchResultPage), new PropertyMetadata(false));

        public bool ProgressIndicatorIsVisible
        {
            get
            {
                return (bool)this.GetValue(SearchResultPage.ProgressIndicatorIsVisibleProperty);
            }
            set
            {
                this.SetValue(SearchResultPage.ProgressIndicatorIsVisibleProperty, value);
            }
        }

        public static readonly DependencyProperty ErrorBarIsVisibleProperty =
            DependencyProperty.Register("ErrorBarIsVisible", typeof(Visibility),
            typeof(SearchResultPage), new PropertyMetadata(Visibility.Collapsed));

        public Visibility ErrorBarIsVisible
        {
            get
            {
                return (Visibility)this.GetValue(SearchResultPage.ErrorBarIsVisibleProperty);
            }
            set
            {
                this.SetValue(SearchResultPage.ErrorBarIsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Drives both the result ListBox and the ResBar panel. It starts Collapsed until results
        /// arrive.
        /// </summary>
        public static readonly DependencyProperty ListBoxIsVisibleProperty =
           DependencyProperty.Register("ListBoxIsVisible", typeof(Visibility),
           typeof(SearchResultPage), new PropertyMetadata(Visibility.Collapsed));

        public Visibility ListBoxIsVisible
        {
            get
            {
                return (Visibility)this.GetValue(SearchResultPage.ListBoxIsVisibleProperty);
            }
            set
            {
                this.SetValue(SearchResultPage.ListBoxIsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Text shown in the error bar, chosen by showErrorBar from the error code.
        /// </summary>
        public static readonly DependencyProperty ErrorBarSubTextProperty =
            DependencyProperty.Register("ErrorBarSubText", typeof(string),
            typeof(SearchResultPage), new PropertyMetadata(""));

        public string ErrorBarSubText
        {
            get
            {
                return (string)this.GetValue(SearchResultPage.ErrorBarSubTextProperty);
            }
            set
            {
                this.SetValue(SearchResultPage.ErrorBarSubTextProperty, value);
            }
        }

        /// <summary>
        /// Bound to the CustomProIndicator inside the list when that control loads. It is true
        /// while a load-more request is running.
        /// </summary>
        public static readonly DependencyProperty MoreProgressBarIsVisibleProperty = DependencyProperty.Register("MoreProgressBarIsVisible", typeof(bool),
           typeof(SearchResultPage), new PropertyMetadata(false));

        public bool MoreProgressBarIsVisible
        {
            get
            {
                return (bool)this.GetValue(SearchResultPage.MoreProgressBarIsVisibleProperty);
            }
            set
            {
                this.SetValue(SearchResultPage.MoreProgressBarIsVisibleProperty, value);
            }
        }

        #endregion

        // Tombstone存储的Key值
        private static readonly string m_sReqDataCommandKey = "ReqSearchDataCommand";
        private static readonly string m_sReqMoreDataCommandKey = "ReqMoreSearchDataCommand";
        private static readonly string m_sSRKeyWordKey = "SearchResultKeyWord";
        private static readonly string m_sSearchCountKey = "SearchCount";
        /// <summary>
        /// This key is written only when the list's ScrollViewer exists. ResumeListBoxPos reads it
        /// back and removes it.
        /// </summary>
        private static readonly string m_sSRListBoxSPKey = "SearchResultListBoxSPosition";

        /// <summary>
        /// True only when this instance was rebuilt after tombstoning. Scroll_Loaded uses it to
        /// decide whether to restore the scroll offset.
        /// </summary>
        private bool m_bIsTombstone;
        private CommandInterface m_ReqDataCommand;      // 异步请求执行器
        private CommandInterface m_ReqMoreDataCommand;  // 更多数据异步请求执行器
        private string m_sKeyWord;              // 搜索关键字
        /// <summary>
        /// Total result count last read from App.SearchCount. It is saved so the header count can
        /// be shown again after a restore.
        /// </summary>
        private int m_nSearchCount;

        /// <summary>
        /// Captured in Scroll_Loaded and read by the scroll-state handler to measure the distance
        /// to the end of the list.
        /// </summary>
        private ScrollViewer m_ScrollViewer;    // ListBox的ScrollViewer

        public SearchResultPage()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(SearchResultPage_Loaded);
        }

        /// <summary>
        /// Separates the first OnNavigatedTo of this object from later returns to a page still in
        /// memory, where nothing is reloaded.
        /// </summary>
        bool isNewInstance = true;
        /// <summary>
        /// Helper for navigation, playback, favorites and sharing. It receives this page's
        /// NavigationService on every OnNavigatedTo.
        /// </summary>
        CommonMethod ComMethod = new CommonMethod();

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Refreshed on every arrival, so the helper always navigates through this page's
            // current service.
            ComMethod.NavigationService = NavigationService;
            // 如果是新创建的Page, 导航方式是new
            if (isNewInstance && e.NavigationMode == NavigationMode.New)
            {
                m_bIsTombstone = false;
                // The caller passes the keyword as the page DataContext. A value that is missing
                // or not a string leaves it null, and ReqSResultData then does nothing.
                m_sKeyWord = this.DataContext as string;
                // 网络请求
                ReqSResultData();
            }
            else if (isNewInstance && e.NavigationMode == NavigationMode.Back) // 如果是从tombstone恢复，导航方式是back
            {
                // A new instance reached by Back means the page is being restored. State is read
                // first so Tombstone_ReqData can decide what to resume. The saved count is written
                // to the header because a request that would set it may never run.
                m_bIsTombstone = true;
                ResumeTempData();
                Tombstone_ReqData();
                CountText.Text = m_nSearchCount.ToString();
            }
            else
            {
                // Returning to the instance still in memory keeps its list and skips scroll
                // restoration.
                m_bIsTombstone = false;
            }

            isNewInstance = false;
            base.OnNavigatedTo(e);
        }

       
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            /**
             * 电视台除了搜索结果，还有其它星形（二级星形下的视频类型星形）页面也用到了VodModelData.cs类，
             * 出于框架结构的考虑，所以把清除（C#中的引用计数判断是否回收，不能主动释放）操作就放在了页面的导航中。
             */
            base.OnNavigatedFrom(e);

            // Going back means the page is finished, so the shared search model is cleared. Any
            // other departure may return here, so page state is saved instead.
            if (e.NavigationMode == NavigationMode.Back)
                CommCenter.Instance.GetSearchResultModel().Clear();
            else
            SaveTempData();
        }


        private void SearchResultPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Bindings in ContentPanel resolve against this page's own dependency properties.
            ContentPanel.DataContext = this;
            initProgressIndicator();

            // 绑定listbox的Visibility属性
            Binding listbox_VisBD = new Binding("ListBoxIsVisible");
            listbox_VisBD.Source = this;
            BindingOperations.SetBinding(listbox_SResult, ListBox.VisibilityProperty, listbox_VisBD);
            // ResBar uses the list's binding, so the result header appears and hides together with
            // the list.
            BindingOperations.SetBinding(ResBar, StackPanel.VisibilityProperty, listbox_VisBD);
            // 绑定errorbar的Visibility属性
            Binding errorbar_VisBD = new Binding("ErrorBarIsVisible");
            errorbar_VisBD.Source = this;
            BindingOperations.SetBinding(SearchErrorBar, ErrorBar.VisibilityProperty, errorbar_VisBD);
            // 绑定errorbar的字符串属性
            Binding errorbar_WBD = new Binding("ErrorBarSubText");
            errorbar_WBD.Source = this;
            BindingOperations.SetBinding(SearchErrorBar, ErrorBar.SubTextProperty, errorbar_WBD);

            // Shows the current keyword in the search box. After a restore the keyword already
            // comes from State, because OnNavigatedTo runs before Loaded.
            if (m_sKeyWord != null)
                SearchBar.Text = m_sKeyWord;
        }

        private void initProgressIndicator()
        {
            // A new indicator replaces the one in the system tray. Its visibility then follows
            // ProgressIndicatorIsVisible.
            SystemTray.ProgressIndicator = new ProgressIndicator();
            SystemTray.ProgressIndicator.Text = App.WaitString;

            // 绑定IsVisible属性
            Binding vis = new Binding("ProgressIndicatorIsVisible");
            vis.Source = this;
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsVisibleProperty, vis);
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsIndeterminateProperty, vis);
        }

        #region Tombstone操作

        /// <summary>
        /// Resumes in this order. An unfinished first search is sent again. Otherwise an unfinished
        /// load-more shows the cached list and requests the next page again. Otherwise the cached
        /// model state chooses between showing the list and showing the error bar, and any other
        /// state shows nothing.
        /// </summary>
        private void Tombstone_ReqData()
        {
            if (m_ReqDataCommand != null && !m_ReqDataCommand.IsCompleted)
            {
                ReqSResultData();
            }
            else if (m_ReqMoreDataCommand != null && !m_ReqMoreDataCommand.IsCompleted)
            {
                ShowData();
                // The restored command's request is lost; it is marked completed so that
                // ReqMoreData sends it again.
                m_ReqMoreDataCommand.IsCompleted = true;
                ReqMoreData();
            }
            else
            {
                switch (CommCenter.Instance.GetSearchResultModel().ModelState)
                {
                    case DataModelState.Loaded:
                        ShowData();
                        break;
                    case DataModelState.Error:
                        ErrorBarIsVisible = Visibility.Visible;
                        showErrorBar(CommCenter.Instance.GetSearchResultModel().ErrorCode);
                        break;
                    default: break;
                }
                
            }
        }

        /// <summary>
        /// Shows whatever items the shared model already holds, without making a request.
        /// </summary>
        private void ShowData()
        {
            ListBoxIsVisible = Visibility.Visible;
            listbox_SResult.ItemsSource = CommCenter.Instance.GetSearchResultModel().VodItems;
        }

        /// <summary>
        /// Both command slots are stored even when they are null. ResumeTempData treats a null
        /// entry as no pending request.
        /// </summary>
        private void SaveTempData()
        {
            // 保存网络请求
            State[m_sReqDataCommandKey] = m_ReqDataCommand;
            State[m_sReqMoreDataCommandKey] = m_ReqMoreDataCommand;
            // 保存关键字
            State[m_sSRKeyWordKey] = m_sKeyWord;
            State[m_sSearchCountKey] = m_nSearchCount;
            // 保存listbox的滚动条位置
            ScrollViewer scrollViewer = App.FindSimpleVisualChild<ScrollViewer>(listbox_SResult);
            // The offset is saved only once the list has created its ScrollViewer.
            if (scrollViewer != null)
            {
                State[m_sSRListBoxSPKey] = scrollViewer.VerticalOffset;
            }
        }

        /// <summary>
        /// Each key is removed once it has been read, so a later restore cannot pick up stale
        /// values. Completion handlers are attached again so the restored commands report to this
        /// new page instance.
        /// </summary>
        private void ResumeTempData()
        {
            if (State.ContainsKey(m_sReqDataCommandKey))
            {
                // The as cast gives null when the stored value is not a WebAyncCommand, which
                // counts as no pending request.
                m_ReqDataCommand = State[m_sReqDataCommandKey] as WebAyncCommand;
                // 如果请求不为空，设置CompletedHandler,需等待请求完成
                if (m_ReqDataCommand != null)
                {
                    m_ReqDataCommand.CompletedHandler += new DownLoadDataCompletedNotify(DownLoadDataCompleted);
                }

                State.Remove(m_sReqDataCommandKey);
            }
            if (State.ContainsKey(m_sReqMoreDataCommandKey))
            {
                m_ReqMoreDataCommand = State[m_sReqMoreDataCommandKey] as WebAyncCommand;
                // 如果请求不为空，设置CompletedHandler,需等待请求完成
                if (m_ReqMoreDataCommand != null)
                {
                    m_ReqMoreDataCommand.CompletedHandler +=   //   上拉更新的数据添加动作
                        new DownLoadDataCompletedNotify(MoreSeachRDataCompleted);
                }

                State.Remove(m_sReqMoreDataCommandKey);
            }
            if (State.ContainsKey(m_sSRKeyWordKey))
            {
                m_sKeyWord = State[m_sSRKeyWordKey] as string;
                State.Remove(m_sSRKeyWordKey);
            }
            if (State.ContainsKey(m_sSearchCountKey))
            {
                // The value is parsed from its text, so both a boxed int and its string form are
                // accepted.
                m_nSearchCount = int.Parse(State[m_sSearchCountKey].ToString());
                State.Remove(m_sSearchCountKey);
            }
        }

        #endregion

        #region Model数据操作

        // 请求搜索结果
        private void ReqSResultData()
        {
            // 如果关键字为空，返回
            if (m_sKeyWord == null)
            {
                return;
            }

            // The command is created once and reused, so its completion handler is added only
            // once. Retries and new keywords all go through the same object.
            if (m_ReqDataCommand == null)
            {
                m_ReqDataCommand = new WebAyncCommand();
                m_ReqDataCommand.CompletedHandler += DownLoadDataCompleted;
            }

            m_ReqDataCommand.DoWork(ReqSResultData_Imp);
        }

        /// <summary>
        /// Receives the completion delegate to hand to CommCenter, and turns on the tray indicator
        /// before the request starts.
        /// </summary>
        private void ReqSResultData_Imp(DownLoadDataCompletedNotify CompletedHandler)
        {
            ProgressIndicatorIsVisible = true;
            CommCenter.Instance.ReqSearchResultData(m_sKeyWord, CompletedHandler);
        }

        private void DownLoadDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            // The count is read from App.SearchCount whatever the outcome, and kept in
            // m_nSearchCount so it can be saved for tombstoning.
            CountText.Text = App.SearchCount.ToString();
            m_nSearchCount = App.SearchCount;

            if (e.State == CompletedState.ReqSuccessed)
            {
                ListBoxIsVisible = Visibility.Visible;
                listbox_SResult.ItemsSource = CommCenter.Instance.GetSearchResultModel().VodItems;
            }
            else if (e.State == CompletedState.ReqFailed)
            {
                // On failure the list is hidden and the error bar shows either the network message
                // or a no-results message for the keyword.
                ListBoxIsVisible = Visibility.Collapsed;
                ErrorBarIsVisible = Visibility.Visible;
                showErrorBar(e.ErrorCode);
            }
            // Every outcome, including states other than ReqSuccessed and ReqFailed, hides the tray
            // indicator.
            ProgressIndicatorIsVisible = false;
        }

        // 请求更多数据
        private void ReqMoreData()
        {
            // 如果数据已经请求完毕，返回。
            if (CommCenter.Instance.GetSearchResultModel().VodItems.Count >= App.SearchCount)
            {
                // No request is made once the model holds at least App.SearchCount items. For
                // example, 40 loaded of 40 reported stops further loads, while 20 of 40 continues.
                return;
            }
            // 如果关键字为空，返回
            if (m_sKeyWord == null)
            {
                return;
            }

            if (m_ReqMoreDataCommand == null)
            {
                m_ReqMoreDataCommand = new WebAyncCommand();
                m_ReqMoreDataCommand.CompletedHandler += MoreSeachRDataCompleted;
            }

            // A new load-more starts only after the previous one has completed, so repeated scroll
            // stops or button taps during loading send nothing more.
            if (m_ReqMoreDataCommand.IsCompleted) // 上拉请求更多数据
                m_ReqMoreDataCommand.DoWork(ReqMoreData_Imp);
        }

        private void ReqMoreData_Imp(DownLoadDataCompletedNotify CompletedHandler)
        {
            // Shows the spinner inside the list. MoreSeachRDataCompleted hides it again.
            MoreProgressBarIsVisible = true;

            CommCenter.Instance.ReqMoreSResultData(m_sKeyWord, CompletedHandler);  // 上拉请求更多数据
        }

        private void MoreSeachRDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            // Hides the spinner for every outcome. A failed load-more shows no error bar.
            MoreProgressBarIsVisible = false;
        }
        #endregion

        private void showErrorBar(ModelErrorCode code)
        {
            // Network errors use the shared App.ErrorString. Every other code is reported as no
            // results for the current keyword.
            if (code == ModelErrorCode.NetWorkError)
            {
                ErrorBarSubText = App.ErrorString;
            }
            else
            {
                ErrorBarSubText = "抱歉，没有搜索到与 " + m_sKeyWord + " 相关的数据。";
            }

        }

        #region listbox的滚动条位置
        /// <summary>
        /// 恢复ListBox滚动条位置至指定位置
        /// </summary>
        private void ResumeListBoxPos()
        {
            // Restores the offset only when one was saved and the ScrollViewer exists. The key is
            // removed only after a successful scroll, so a later call can try again.
            if (State.ContainsKey(m_sSRListBoxSPKey))
            {
                ScrollViewer scrollViewer = App.FindSimpleVisualChild<ScrollViewer>(listbox_SResult);
                if (scrollViewer != null)
                {
                    double offset = double.Parse(State[m_sSRListBoxSPKey].ToString());
                    scrollViewer.UpdateLayout();  //要求ListBox更新滚动条位置信息
                    scrollViewer.ScrollToVerticalOffset(offset);
                    State.Remove(m_sSRListBoxSPKey);
                }
            }
        }
        #endregion

        #region AppbarMenu
        /// <summary>
        /// 下面“更多更新”按钮点击
        /// </summary>
        private void MoreBtn_Click(object sender, RoutedEventArgs e)
        {
            ReqMoreData();
        }

        /// <summary>
        /// 右键菜单 收藏单击处理方法
        /// </summary>
        private void FavMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            // The menu item's DataContext is the list item the context menu was opened on.
            VodItem data = item.DataContext as VodItem;

            DateTime dt = DateTime.Now;
            FavVodItem fav = new FavVodItem(data, ref dt);
            // On success the item's IsFav flag is set so the list can reflect it. On failure a
            // toast is shown.
            if (CommCenter.Instance.AddFavoritesRecord(fav))
            {
                data.IsFav = true;
            }
            else
            {
                ComMethod.ShowFavFailedPrompt();
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Acts only when an item is added. Resetting SelectedIndex to -1 raises this handler
            // again with no added items, which the check ignores. The reset also lets the same
            // item be chosen again.
            if (e.AddedItems.Count > 0)
            {
                VodItem data = (sender as ListBox).SelectedItem as VodItem;
                ComMethod.PlayVodItem(data);
                listbox_SResult.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// 右键菜单 播放单击处理方法
        /// </summary>
        private void PlayMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            VodItem data = item.DataContext as VodItem;

            ComMethod.PlayVodItem(data);
        }


        /// <summary>
        /// 滚动条加载后，设置滚动到某位置
        /// </summary>
        private void Scroll_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is removed before it is added, so a repeated Loaded event leaves exactly
            // one subscription.
            m_ScrollViewer = sender as ScrollViewer;
            // 如果从tombstone恢复，则滚动ListBox到指定位置
            if (m_bIsTombstone)
            {
                ResumeListBoxPos();
            }
            // The first visual child of the ScrollViewer carries the ScrollStates group, used to
            // detect when scrolling stops.
            FrameworkElement child = VisualTreeHelper.GetChild(sender as ScrollViewer, 0) as FrameworkElement;
            if (null != child)
            {
                VisualStateGroup visState = ComMethod.FindVisualState(child, "ScrollStates");
                visState.CurrentStateChanged -= visStateGroup_CurStateChanged;
                visState.CurrentStateChanged += visStateGroup_CurStateChanged;
            }
        }
        private void visStateGroup_CurStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            string sStateName = e.NewState.Name;
            if (sStateName == "NotScrolling")
            {
                // When scrolling stops, more data is requested if the distance from the viewport
                // top to the end of the content is at most 1.5 viewport heights. For example,
                // extent 3000, offset 2200 and viewport 600 give a distance of 800, which is at
                // most 900, so ReqMoreData runs.
                double distance = m_ScrollViewer.ExtentHeight - m_ScrollViewer.VerticalOffset;
                double senseHeight = m_ScrollViewer.ViewportHeight * 1.5;
                double scrollable = m_ScrollViewer.ScrollableHeight;
                if (distance <= senseHeight)
                {
                    ReqMoreData();
                }
            }
        }

        /// <summary>
        /// 右键菜单 分享单击处理方法
        /// </summary>
        private void ShareMItem_Cllick(object sender, RoutedEventArgs e)
        {
            // Sharing needs a bound account. Without one, the user gets a toast that opens the
            // share settings.
            if (ShareManager.Instance.HasBind())
            {
                MenuItem item = sender as MenuItem;
                VodItem data = item.DataContext as VodItem;

                ComMethod.ShareVod(data);
            }
            else
            {
                ComMethod.ShowShareBindPrompt();
            }
        }

        private void CustomProIndicator_Loaded(object sender, RoutedEventArgs e)
        {
            // The spinner lives in the list's template, so its binding is made when it loads
            // rather than in SearchResultPage_Loaded.
            CustomProIndicator proIndicator = sender as CustomProIndicator;
            Binding vis = new Binding("MoreProgressBarIsVisible");
            vis.Source = this;
            BindingOperations.SetBinding(proIndicator, CustomProIndicator.IsVisibleProperty, vis);
        }

        /// <summary>
        /// 错误提示框重试
        /// </summary>
        private void ReqData_Retry(object sender, RoutedEventArgs e)
        {
            // Retry hides the error bar and sends the current keyword again through the same
            // command.
            ErrorBarIsVisible = Visibility.Collapsed;
            ReqSResultData();
        }


        #endregion

        #region HelpMenu

        /// <summary>
        /// 右键菜单 反馈处理方法
        /// </summary>
        private void FeedBackMItem_Click(object sender, EventArgs e)
        {
            // Feedback and About both go through the helper to the same pivot page.
            ComMethod.NavigatedToFBackPage();
        }

        /// <summary>
        /// 右键菜单 关于处理方法
        /// </summary>
        private void AboutMItem_Click(object sender, EventArgs e)
        {
            ComMethod.NavigatedToAboutPage();
        }
        #endregion

        #region Search

        private void Search_ActionIconTapped(object sender, EventArgs e)
        {
            Search();
        }

        private void Search()
        {
            // A search runs only for non-empty text that differs from the current keyword, so
            // pressing Enter twice on the same word sends a single request.
            if (SearchBar != null && !string.IsNullOrEmpty(SearchBar.Text) && SearchBar.Text != m_sKeyWord)
            {
                m_sKeyWord = SearchBar.Text;
                ErrorBarIsVisible = Visibility.Collapsed;
                ReqSResultData();
            }
        }

        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter in the search box starts the same search as tapping the action icon.
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                Search();
            }
        }
        #endregion
    }
}

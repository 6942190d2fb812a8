/*
 * Drives a three-pane panorama start page: a home list of video items with headline pictures, a
 * list of columns and a list of live channels, each fetched through CommCenter the first time its
 * pane is selected. The home and column panes can also be refreshed from a shared application-bar
 * button. Each pane keeps three flags: a request is running, that request is a refresh, and the
 * pane has been visited. These flags drive its progress indicator, error bar and button state.
 * They are written to the page State when the page is left forward and read back when a new
 * instance is reached by Back. A fresh launch shows a splash popup that closes when the first home
 * load completes, or after about 2.5 seconds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Data;
using System.Windows.Navigation;
using BRIVITRO.UserWP7Control;
using System.Windows.Threading;
using BRIVITRO.Data;
using BRIVITRO;
using TencentWeiboSDK;
using System.Windows.Markup;
using CustomControl;
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Utilities.Controls;
using WeiboSdk;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Xml.Linq;
using Coding4Fun.Phone.Controls;
using ImageTools;
using ImageTools.IO;
using ImageTools.IO.Png;
using System.Windows.Resources;
namespace BRIVITRO
{
    /// <summary>
    /// 主界面
    /// </summary>
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Home list size above which the "more" link is revealed: with 15 video items, 15 &gt; 14
        /// shows it; with exactly 14 it stays hidden.
        /// </summary>
        private int m_nMaxCount = 14;

        /// <summary>
        /// True until the first layout pass after the first navigation into this instance; together
        /// with the navigation mode it tells a fresh launch from a return to a page instance the
        /// system had to recreate.
        /// </summary>
        private bool isNewInstance = true;

        /// <summary>
        /// Shared helper for favourites, playback, share prompts, tile pinning and navigation to
        /// other pages; OnNavigatedTo hands it this page's NavigationService.
        /// </summary>
        private TileCommonMethod ComMethod = new TileCommonMethod();

        #region PhonePanoramaItem0-Home
        /// <summary>
        /// Set while a home load or refresh is outstanding and cleared by either completion
        /// handler; ReqHomeData uses it to refuse a second request.
        /// </summary>
        private bool m_bHomeDataReqing;
        /// <summary>
        /// Marks the outstanding home request as a refresh, so ResumeHomeState can reissue a
        /// refresh rather than a first load.
        /// </summary>
        private bool m_bIsHomeUpdate;
        /// <summary>
        /// Records that the home pane has already triggered its first load; later selections skip
        /// the request.
        /// </summary>
        private bool m_bIsHomeItemSelected;
        /// <summary>
        /// Home数据关键字
        /// </summary>
        static readonly String m_sHomeDataReqingKey = "HomeDataReqing";
        /// <summary>
        /// 主页面是否属性更新关键字
        /// </summary>
        static readonly String m_sIsHomeUpdateKey = "IsHomeUpdate";
        /// <summary>
        /// 主页面是否选中关键字
        /// </summary>
        static readonly String m_sIsHomeItemSelectedKey = "IsHomeItemSelected";
        /// <summary>
        /// 主页面主listbox位置
        /// </summary>
        static readonly String m_sHomeListBoxSPKey = "HomeListBoxSPosition";

        /// <summary>
        /// 主页面ErrorBar可视状态
        /// </summary>
        public static readonly DependencyProperty HomeErrorBarIsVisibleProperty = DependencyProperty.Register("HomeErrorBarIsVisible", typeof(Visibility), typeof(MainPage), new PropertyMetadata(Visibility.Collapsed));
        /// <summary>
        /// 主页面ErrorBar子文本关键字
        /// </summary>
        public static readonly DependencyProperty HomeErrorBaSubTextProperty = DependencyProperty.Register("HomeErrorBarSubText", typeof(String), typeof(MainPage), new PropertyMetadata(""));
        /// <summary>
        /// 主页面listbox可视状态
        /// </summary>
        public static readonly DependencyProperty HomeListBoxIsVisibleProperty = DependencyProperty.Register("HomeListBoxIsVisible", typeof(Visibility), typeof(MainPage), new PropertyMetadata(Visibility.Visible));
        /// <summary>
        /// 主页面ErrorBar可视状态
        /// </summary>
        public Visibility HomeErrorBarIsVisible
        {
            get { return (Visibility)GetValue(HomeErrorBarIsVisibleProperty); }
            set { SetValue(HomeErrorBarIsVisibleProperty, value); }
        }
        /// <summary>
        /// 主页面ErrorBar子文本
        /// </summary>
        public String HomeErrorBarSubText
        {
            get { return (String)GetValue(HomeErrorBaSubTextProperty); }
            set { SetValue(HomeErrorBaSubTextProperty, value); }
        }
        /// <summary>
        /// 主页面listbox可视状态
        /// </summary>
        public Visibility HomeListBoxIsVisible
        {
            get { return (Visibility)GetValue(HomeListBoxIsVisibleProperty); }
            // Defaults to Visible, unlike the live and column lists, which start Collapsed until
            // their data arrives.
            set { SetValue(HomeListBoxIsVisibleProperty, value); }
        }
        /// <summary>
        /// 设置主页可视状态变化
        /// </summary>
        private void HomeItemLoaded()
        {
            // The bindings take this page as an explicit Source, so they keep following the page
            // properties even though the root visual's DataContext, which pages inherit, is
            // replaced when items are handed to other pages. After this, assigning
            // HomeListBoxIsVisible, HomeErrorBarIsVisible or HomeErrorBarSubText shows, hides or
            // relabels the elements directly.
            Binding lb = new Binding("HomeListBoxIsVisible");
            lb.Source = this;
            HomeListBox.SetBinding(ListBox.VisibilityProperty, lb );

            Binding b = new Binding("HomeErrorBarIsVisible");
            b.Source = this;
            HomeErrorBar.SetBinding(ErrorBar.VisibilityProperty,b);

            Binding sb = new Binding("HomeErrorBarSubText");
            sb.Source = this;
            HomeErrorBar.SetBinding(ErrorBar.SubTextProperty, sb);
        }
        /// <summary>
        /// 主页面选中
        /// </summary>
        public void HomeItemSelected()
        {
            // The tray indicator is shared by all panes and every completion handler hides it, so
            // returning to this pane while its request is still running switches it back on.
            if (m_bHomeDataReqing && MPanorama.SelectedItem == HeadItem)
            {
                ProgressIndicatorIsVisible = true;
            }
            // Once the pane has been selected, selecting it again requests nothing; the data
            // already bound or the refresh button covers later visits.
            if (m_bIsHomeItemSelected)
            {
                 return;
            }
            ReqHomeData();
            m_bIsHomeItemSelected = true;
        }
        /// <summary>
        /// Rebuilds the home pane from the flags that ResumeHomeTempData put back. A pane that was
        /// never visited is left alone, and nothing happens unless the page was reached as a
        /// recreated instance.
        /// </summary>
        private void ResumeHomeState()
        {
            if (!m_bIsHomeItemSelected) return;
            if (m_bIsTombstone)
            {
                if (m_bHomeDataReqing)
                {
                    // An interrupted refresh first shows any cached data that is already loaded,
                    // then refreshes again. An interrupted first load is simply requested again.
                    // The request died with the old instance, so the restored flag is cleared
                    // first or ReqHomeData would take it for one still running.
                    m_bHomeDataReqing = false;
                    if (m_bIsHomeUpdate)
                    {
                        if (CommCenter.Instance.GetHomeDataModel().ModelState == DataModelState.Loaded)
                        {
                            ShowHomeData();
                        }
                        UpdateHomeData();
                    }
                    else
                    {
                        ReqHomeData();
                    }
                }
                else
                {
                    // No request was running when the page was left, so the pane is redrawn from
                    // whatever state CommCenter's home model holds. Loaded data is rebound; an
                    // error collapses the list and shows the bar with its text; any other state
                    // leaves the pane as it is.
                    switch (CommCenter.Instance.GetHomeDataModel().ModelState)
                    {
                        case DataModelState.Loaded:
                            ShowHomeData();
                            break;
                        case DataModelState.Error:
                            HomeListBoxIsVisible = Visibility.Collapsed;
                            HomeErrorBarIsVisible = Visibility.Visible;
                            showHomeErrorBar(CommCenter.Instance.GetHomeDataModel().ErrorCode);
                            break;
                        default:
                            break;
                    }
                }
             }
        }
        /// <summary>
        /// Binds the home model's video items, plus the headline pictures and the more link if
        /// their controls have already loaded. A control that is still null here is filled later by
        /// its own Loaded handler.
        /// </summary>
        private void ShowHomeData()
        {
            HomeListBoxIsVisible = Visibility.Visible;
            HomeListBox.ItemsSource = CommCenter.Instance.GetHomeDataModel().VodItems;
            if (m_HeadPicControl != null)
            {
                m_HeadPicControl.SetSource(CommCenter.Instance.GetHomeDataModel().HeadPicItems);
                m_HeadPicControl.Opacity = 1;
            }
            // m_HMoreBtn is null until HomeMoreBtn_Loaded runs; the link is revealed by opacity
            // only when the list holds more than m_nMaxCount items.
            if (m_HMoreBtn!=null&&CommCenter.Instance.GetHomeDataModel().VodItems.Count > m_nMaxCount)
            {
                m_HMoreBtn.Opacity = 1;
            }
        }
        /// <summary>
        /// Starts a home refresh. Setting m_bIsHomeUpdate lets a page lost mid-request resume as a
        /// refresh; DownLoadUPdateHomeDataCompleted clears both flags and enables the button again.
        /// </summary>
        private void UpdateHomeData()
        {
            AppBar_UpdateBtn(false);
            HomeErrorBarIsVisible = Visibility.Collapsed;
            m_bHomeDataReqing = true;
            m_bIsHomeUpdate = true;
            ProgressIndicatorIsVisible = true;
            CommCenter.Instance.UpdateHomeData(DownLoadUPdateHomeDataCompleted);
        }
        private void ReqHomeData()
        {
            // The m_bHomeDataReqing flag blocks duplicate requests. ResumeHomeState clears a
            // restored flag before it comes here, since that request is gone.
            if (m_bHomeDataReqing)
            {
                return;
            }
            // The refresh button stays disabled for the duration; the completion handler enables
            // it again whatever the outcome.
            AppBar_UpdateBtn(false);
            m_bHomeDataReqing = true;
            ProgressIndicatorIsVisible = true;
            CommCenter.Instance.ReqHomeData(DownLoadHomeDataCompleted);
        }
        /// <summary>
        /// Writes the home flags as "True"/"False" strings and the list's vertical offset. The
        /// offset is stored only if a ScrollViewer is found beneath the list.
        /// </summary>
        private void SaveHomeTempData()
        {
            State[m_sHomeDataReqingKey] = m_bHomeDataReqing.ToString();
            State[m_sIsHomeUpdateKey] = m_bIsHomeUpdate.ToString();
            State[m_sIsHomeItemSelectedKey] = m_bIsHomeItemSelected.ToString();
            ScrollViewer sv = this.FindSimpleVisualChild<ScrollViewer>(HomeListBox);
            if (sv != null)
            {
                // VerticalOffset goes in as a boxed double; ResumeHomeListBoxPosition turns it
                // back through its string form.
                State[m_sHomeListBoxSPKey] = sv.VerticalOffset;
            }
        }
        /// <summary>
        /// Each value is read back with Boolean.Parse and its key is removed at once, so a later
        /// restore in the same instance cannot reuse stale flags. A missing key leaves the field at
        /// its current value.
        /// </summary>
        private void ResumeHomeTempData()
        {
            if (State.ContainsKey(m_sHomeDataReqingKey))
            {
                m_bHomeDataReqing = Boolean.Parse(State[m_sHomeDataReqingKey].ToString());
                State.Remove(m_sHomeDataReqingKey);
            }
            if (State.ContainsKey(m_sIsHomeUpdateKey))
            {
                m_bIsHomeUpdate = Boolean.Parse(State[m_sIsHomeUpdateKey].ToString());
                State.Remove(m_sIsHomeUpdateKey);
            }
            if (State.ContainsKey(m_sIsHomeItemSelectedKey))
            {
                m_bIsHomeItemSelected = Boolean.Parse(State[m_sIsHomeItemSelectedKey].ToString());
                State.Remove(m_sIsHomeItemSelectedKey);
            }
        }
        /// <summary>
        /// Completion of a first home load. Success binds the data the same way ShowHomeData does,
        /// and failure swaps the list for the error bar. Any other state changes neither, but the
        /// button, the indicator and the requesting flag are reset in every case.
        /// </summary>
        private void DownLoadHomeDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            if (e.State == CompletedState.ReqSuccessed)
            {
                HomeListBoxIsVisible = Visibility.Visible;
                HomeListBox.ItemsSource = CommCenter.Instance.GetHomeDataModel().VodItems;
                if (m_HeadPicControl != null)
                {
                    m_HeadPicControl.SetSource(CommCenter.Instance.GetHomeDataModel().HeadPicItems);
                    m_HeadPicControl.Opacity = 1;
                }
                if (m_HMoreBtn != null && CommCenter.Instance.GetHomeDataModel().VodItems.Count > m_nMaxCount)
                {
                    m_HMoreBtn.Opacity = 1;
                }
            }
            else if (e.State == CompletedState.ReqFailed)
            {
                // The list is collapsed so that the error bar takes its place.
                HomeListBoxIsVisible = Visibility.Collapsed;
                HomeErrorBarIsVisible = Visibility.Visible;
                showHomeErrorBar(e.ErrorCode);
            }
            AppBar_UpdateBtn(true);
            ProgressIndicatorIsVisible = false;
            m_bHomeDataReqing = false;
            m_nCompleteCount++;
            // Ends the splash wait early: the worker loop sees m_fStopWait at its next 50 ms
            // check. This runs on failure too, so the splash closes after the first home response
            // whether or not it succeeded.
            StopWait();
        }
        /// <summary>
        /// Completion of a home refresh: the display handling matches a first load, but it also
        /// clears m_bIsHomeUpdate and leaves the splash wait alone.
        /// </summary>
        private void DownLoadUPdateHomeDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            if (e.State == CompletedState.ReqSuccessed)
            {
                HomeListBoxIsVisible = Visibility.Visible;
                HomeListBox.ItemsSource = CommCenter.Instance.GetHomeDataModel().VodItems;
                if (m_HeadPicControl != null)
                {
                    m_HeadPicControl.SetSource(CommCenter.Instance.GetHomeDataModel().HeadPicItems);
                    m_HeadPicControl.Opacity = 1;
                }
                if (m_HMoreBtn != null && CommCenter.Instance.GetHomeDataModel().VodItems.Count > m_nMaxCount)
                {
                    m_HMoreBtn.Opacity = 1;
                }
            }
            else if (e.State == CompletedState.ReqFailed)
            {
                HomeListBoxIsVisible = Visibility.Collapsed;
                HomeErrorBarIsVisible = Visibility.Visible;
                showHomeErrorBar(e.ErrorCode);
            }
            AppBar_UpdateBtn(true);
            ProgressIndicatorIsVisible = false;
            m_bIsHomeUpdate = false;
            m_bHomeDataReqing = false;
        }
        /// <summary>
        /// UpdateLayout is forced first so the ScrollViewer has measured the restored items before
        /// the offset is applied. The key is removed only once a ScrollViewer is found, so a later
        /// call can still restore the position.
        /// </summary>
        private void ResumeHomeListBoxPosition()
        {
            if (State.ContainsKey(m_sHomeListBoxSPKey))
            {
                ScrollViewer sv = this.FindSimpleVisualChild<ScrollViewer>(HomeListBox);
                if (sv != null)
                {
                    // The stored double comes back through its string form; for example a saved
                    // 640 becomes "640" and parses to 640.0.
                    double nPosition = Double.Parse(State[m_sHomeListBoxSPKey].ToString());
                    sv.UpdateLayout();
                    sv.ScrollToVerticalOffset(nPosition);
                    State.Remove(m_sHomeListBoxSPKey);
                }
            }
        }
        /// <summary>
        /// Hides both the list and the error bar and asks CommCenter for the home data directly,
        /// without going through ReqHomeData; DownLoadHomeDataCompleted then shows the outcome and
        /// resets the flags.
        /// </summary>
        private void HomeReqTry_Click(object sender, RoutedEventArgs e)
        {
            HomeListBoxIsVisible = Visibility.Collapsed;
            HomeErrorBarIsVisible = Visibility.Collapsed;
            ProgressIndicatorIsVisible = false;
            CommCenter.Instance.ReqHomeData(DownLoadHomeDataCompleted);
        }
        private void FavMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // A context-menu item inherits the DataContext of its list row, which is the VodItem
            // being acted on. When AddFavItem returns false, a prompt reports that the favourite
            // was not added.
            var m = sender as MenuItem;
            VodItem vItem = m.DataContext as VodItem;
            if (!ComMethod.AddFavItem(vItem))
            {
                ComMethod.ShowFavFailedPrompt();
            }
        }
        private void PlayMItem_Cllick(object sender, RoutedEventArgs e)
        {
            var m = sender as MenuItem;
            VodItem vItem = m.DataContext as VodItem;
            ComMethod.PlayVodItem(vItem);
        }
        private void HomeShareMItem_Cllick(object sender, RoutedEventArgs e)
        {
            // Sharing needs an account bound in ShareManager; without one, the user is prompted to
            // bind instead.
            if (ShareManager.Instance.HasBind())
            {
                var m = sender as MenuItem;
                VodItem vItem = m.DataContext as VodItem;
                ComMethod.ShareVod(vItem);
            }
            else
            {
                ComMethod.ShowShareBindPrompt();
            }
        }
        /// <summary>
        /// Captured in HeadPicControl_Loaded; stays null until the control is loaded in the
        /// panorama.
        /// </summary>
        private BRIVITRO.UserWP7Control.HeadPicControl m_HeadPicControl = null;
        private void HeadPicControl_Loaded(object sender, RoutedEventArgs e)
        {
            m_HeadPicControl = sender as BRIVITRO.UserWP7Control.HeadPicControl;
            // Covers home data that arrived before the control loaded. The control is filled only
            // when the model is Loaded and it has no source yet, so an existing source is not
            // replaced.
            if (CommCenter.Instance.GetHomeDataModel().ModelState == DataModelState.Loaded && !m_HeadPicControl.HasSource())
            {
                m_HeadPicControl.SetSource(CommCenter.Instance.GetHomeDataModel().HeadPicItems);
                m_HeadPicControl.Opacity = 1;
            }
        }
        private void HomeReq_Retry(object sender, RoutedEventArgs e)
        {
            HomeErrorBarIsVisible = Visibility.Collapsed;
            ReqHomeData();
        }
        private void showHomeErrorBar(ModelErrorCode code)
        {
            HomeErrorBarSubText = App.ErrorString;
        }

        /// <summary>
        /// 刷新按钮颜色
        /// </summary>
        private void Home_ResumeUpdateBtnState()
        {
            // The refresh button is shared between panes, so on selection it is enabled only when
            // this pane has no request running.
            AppBar_UpdateBtn(!m_bHomeDataReqing);
        }
        /// <summary>
        /// 头条小视频图片单击响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeadPic_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            HeadPicItem item = b.DataContext as HeadPicItem;
            // Only headline items of the two video types open a page; tapping any other type does
            // nothing.
            if (item.Type == HeadPicItemType.VodColumn || item.Type == HeadPicItemType.VodSelect)
            {
                Uri navigateTo = new Uri("/Views/HeadPicVodPage.xaml", UriKind.Relative);
                NavigationService.Navigate(navigateTo);
                // The item is handed over through the root visual's DataContext. Navigate only
                // queues the navigation, so this assignment still runs before the new page
                // appears.
                FrameworkElement rootele = Application.Current.RootVisual as FrameworkElement;
                rootele.DataContext = item;
            }
        }
        private HyperlinkButton m_HMoreBtn;
        /// <summary>
        /// 主页面查看更多按钮加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HomeMoreBtn_Loaded(object sender, RoutedEventArgs e)
        {
            // Same check as the completion handlers, for a link that loads after the data: it is
            // revealed when the model is Loaded and holds more than m_nMaxCount items.
            m_HMoreBtn = sender as HyperlinkButton;
            if (CommCenter.Instance.GetHomeDataModel().ModelState == DataModelState.Loaded && CommCenter.Instance.GetHomeDataModel().VodItems.Count > m_nMaxCount)
            {
                m_HMoreBtn.Opacity = 1;
            }
        }
        /// <summary>
        /// 主页面查看更多按钮单击响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HomeMoreBtn_Click(object sender, RoutedEventArgs e)
        {
            // Passes the number of items already shown and the model's BeginTime in the query; for
            // example 20 items and a BeginTime of 1300 give
            // "/Views/HomeShowPage.xaml?StartCount=20&BTime=1300".
            int nStartCount = CommCenter.Instance.GetHomeDataModel().VodItems.Count;
            long nTimestamp = CommCenter.Instance.GetHomeDataModel().BeginTime;
            Uri navigateTo = new Uri("/Views/HomeShowPage.xaml?StartCount="+nStartCount.ToString()+"&BTime="+nTimestamp.ToString(), UriKind.Relative);
            NavigationService.Navigate(navigateTo);
        }
        #endregion

        #region PhonePanoramaItem2-LiveItem
        /// <summary>
        /// Live pane counterparts of the home flags: request outstanding, outstanding request is a
        /// refresh, and pane already visited.
        /// </summary>
        private bool m_bLiveDataReqing;
        private bool m_bIsLiveUpdate;
        private bool m_bIsLiveItemSelected;

        /// <summary>
        /// Live数据关键字
        /// </summary>
        static readonly String m_sLiveDataReqingKey = "LiveDataReqing";
        static readonly String m_sIsLiveUpdateKey = "IsLiveUpdate";
        static readonly String m_sIsLiveItemSelectedKey = "IsLiveItemSelected";

        /// <summary>
        /// 直播页面主listbox位置
        /// </summary>
        static readonly String m_sLiveListBoxSPKey = "LiveListBoxSPosition";

        /// <summary>
        /// 直播页面ErrorBar可视状态
        /// </summary>
        public static readonly DependencyProperty LiveErrorBarIsVisibleProperty = DependencyProperty.Register("LiveErrorBarIsVisible", typeof(Visibility), typeof(MainPage), new PropertyMetadata(Visibility.Collapsed));
        /// <summary>
        /// 直播页面ErrorBar子文本关键字
        /// </summary>
        public static readonly DependencyProperty LiveErrorBaSubTextProperty = DependencyProperty.Register("LiveErrorBarSubText", typeof(String), typeof(MainPage), new PropertyMetadata(""));
        /// <summary>
        /// 直播页面listbox可视状态
        /// </summary>
        public static readonly DependencyProperty LiveListBoxIsVisibleProperty = DependencyProperty.Register("LiveListBoxIsVisible", typeof(Visibility), typeof(MainPage), new PropertyMetadata(Visibility.Collapsed));
        /// <summary>
        /// 主页面ErrorBar可视状态
        /// </summary>
        public Visibility LiveErrorBarIsVisible
        {
            get { return (Visibility)GetValue(LiveErrorBarIsVisibleProperty); }
            set { SetValue(LiveErrorBarIsVisibleProperty, value); }
        }
        /// <summary>
        /// 主页面ErrorBar子文本
        /// </summary>
        public String LiveErrorBarSubText
        {
            get { return (String)GetValue(LiveErrorBaSubTextProperty); }
            set { SetValue(LiveErrorBaSubTextProperty, value); }
        }
        /// <summary>
        /// 主页面listbox可视状态
        /// </summary>
        public Visibility LiveListBoxIsVisible
        {
            get { return (Visibility)GetValue(LiveListBoxIsVisibleProperty); }
            // Starts Collapsed, so the live list stays hidden until ShowLiveData runs.
            set { SetValue(LiveListBoxIsVisibleProperty, value); }
        }
        public static readonly DependencyProperty property = DependencyProperty.RegisterAttached(
            "ListenValue", typeof(object), typeof(MainPage),
            new PropertyMetadata(
                null /*defaultValue*/,
                new PropertyChangedCallback(HandleValueChanged))
                );
        /// <summary>
        /// 监视DependencyProperty的变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void HandleValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Same explicit-source bindings as HomeItemLoaded, for the live list and its error bar.
        /// </summary>
        private void LiveItemLoaded()
        {
            Binding lb = new Binding("LiveListBoxIsVisible");
            lb.Source = this;
            listbox_Live.SetBinding(ListBox.VisibilityProperty, lb);

            Binding b = new Binding("LiveErrorBarIsVisible");
            b.Source = this;
            LiveErrorBar.SetBinding(ErrorBar.VisibilityProperty, b);

            Binding sb = new Binding("LiveErrorBarSubText");
            sb.Source = this;
            LiveErrorBar.SetBinding(ErrorBar.SubTextProperty, sb);
        }
        public void LiveItemSelected()
        {
            // Same pattern as HomeItemSelected: the shared indicator is shown again if this pane's
            // request is still running, and data is requested only on the first selection.
            if (m_bLiveDataReqing && MPanorama.SelectedItem == this.LiveItem)
            {
                ProgressIndicatorIsVisible = true;
            }
            if (m_bIsLiveItemSelected)
            {
                return;
            }
            ReqLiveData();
            m_bIsLiveItemSelected = true;
        }
        /// <summary>
        /// Live counterpart of ResumeHomeState, reading CommCenter's live model. In the error case
        /// only the bar is shown; the list is still at its Collapsed default on a recreated page.
        /// </summary>
        private void ResumeLiveState()
        {
            if (!m_bIsLiveItemSelected) return;
            if (m_bIsTombstone)
            {
                if (m_bLiveDataReqing)
                {
                    // The cut-off request is gone: the restored flag is cleared for the reissue.
                    m_bLiveDataReqing = false;
                    if (m_bIsLiveUpdate)
                    {
                        if (CommCenter.Instance.GetLiveDataModel().ModelState == DataModelState.Loaded)
                        {
                            ShowLiveData();
                        }
                        UpdateLiveData();
                    }
                    else
                    {
                        ReqLiveData();
                    }
                }
                else
                {
                    switch (CommCenter.Instance.GetLiveDataModel().ModelState)
                    {
                        case DataModelState.Loaded:
                            ShowLiveData();
                            break;
                        case DataModelState.Error:
                            LiveErrorBarIsVisible = Visibility.Visible;
                            showLiveErrorBar(CommCenter.Instance.GetLiveDataModel().ErrorCode);
                            break;
                        default:
                            break;
                    }
                }
            }
            
        }
        /// <summary>
        /// The live list shows the channel items of CommCenter's live model.
        /// </summary>
        private void ShowLiveData()
        {
            LiveListBoxIsVisible = Visibility.Visible;
            listbox_Live.ItemsSource = CommCenter.Instance.GetLiveDataModel().ChannelItems;
        }
        private void ReqLiveData()
        {
            // Refuses to start while a live request is outstanding, so a second selection or retry
            // does not run a parallel request.
            if (m_bLiveDataReqing)
            {
                return;
            }
            AppBar_UpdateBtn(false);
            m_bLiveDataReqing = true;
            ProgressIndicatorIsVisible = true;
            CommCenter.Instance.ReqLiveChannelData(DownLoadLChannelDataCompleted);
        }

        /// <summary>
        /// 刷新央视直播频道数据
        /// </summary>
        private void UpdateLiveData()
        {
            // A refresh is ignored while any live request, first load or refresh, is outstanding;
            // ResumeLiveState clears a restored flag before calling here.
            if (m_bLiveDataReqing)
            {
                return;
            }
            AppBar_UpdateBtn(false);
            m_bLiveDataReqing = true;
            LiveErrorBarIsVisible = Visibility.Collapsed;
            // Marks the request as a refresh, so a page lost mid-refresh is resumed with
            // UpdateLiveData again.
            m_bIsLiveUpdate = true;
            ProgressIndicatorIsVisible = true;
            CommCenter.Instance.UpdateLiveChannelData(DLUpdateLiveDataCompleted);

        }
        /// <summary>
        /// Serves first loads directly and refreshes through DLUpdateLiveDataCompleted. Success
        /// rebinds the channel list, and failure collapses it and shows the error bar. The button,
        /// the indicator and the requesting flag are reset either way.
        /// </summary>
        private void DownLoadLChannelDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            if (e.State == CompletedState.ReqSuccessed)
            {
                ShowLiveData();
            }
            else if (e.State == CompletedState.ReqFailed)
            {
                LiveListBoxIsVisible = Visibility.Collapsed;
                LiveErrorBarIsVisible = Visibility.Visible;
                showLiveErrorBar(e.ErrorCode);
            }
            AppBar_UpdateBtn(true);
            ProgressIndicatorIsVisible = false;
            m_bLiveDataReqing = false;
        }
        private void DLUpdateLiveDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            DownLoadLChannelDataCompleted(sender, e);
            // The refresh flag is cleared here rather than in the shared handler, because that
            // handler also completes first loads.
            m_bIsLiveUpdate = false;
        }
        /// <summary>
        /// Same layout as SaveHomeTempData, under the live keys.
        /// </summary>
        private void SaveLiveTempData()
        {
            State[m_sLiveDataReqingKey] = m_bLiveDataReqing.ToString();
            State[m_sIsLiveUpdateKey] = m_bIsLiveUpdate.ToString();
            State[m_sIsLiveItemSelectedKey] = m_bIsLiveItemSelected.ToString();
            ScrollViewer sv = this.FindSimpleVisualChild<ScrollViewer>(listbox_Live);
            if (sv != null)
            {
                State[m_sLiveListBoxSPKey] = sv.VerticalOffset;
            }
        }
        /// <summary>
        /// Same read-and-remove pattern as ResumeHomeTempData, for the live flags.
        /// </summary>
        private void ResumeLiveTempData()
        {
            if (State.ContainsKey(m_sLiveDataReqingKey))
            {
                m_bLiveDataReqing = Boolean.Parse(State[m_sLiveDataReqingKey].ToString());
                State.Remove(m_sLiveDataReqingKey);
            }
            if (State.ContainsKey(m_sIsLiveUpdateKey))
            {
                m_bIsLiveUpdate = Boolean.Parse(State[m_sIsLiveUpdateKey].ToString());
                State.Remove(m_sIsLiveUpdateKey);
            }
            if (State.ContainsKey(m_sIsLiveItemSelectedKey))
            {
                m_bIsLiveItemSelected = Boolean.Parse(State[m_sIsLiveItemSelectedKey].ToString());
                State.Remove(m_sIsLiveItemSelectedKey);
            }
        }
        /// <summary>
        /// Runs after a restore and again from LiveScroll_Loaded. Whichever call first finds the
        /// ScrollViewer applies the offset and removes the key, which turns the other call into a
        /// no-op.
        /// </summary>
        private void ResumeLiveListBoxPosition()
        {
            if (State.ContainsKey(m_sLiveListBoxSPKey))
            {
                ScrollViewer sv = this.FindSimpleVisualChild<ScrollViewer>(listbox_Live);
                if (sv != null)
                {
                    sv.UpdateLayout();
                    sv.ScrollToVerticalOffset(Double.Parse(State[m_sLiveListBoxSPKey].ToString()));
                    State.Remove(m_sLiveListBoxSPKey);
                }
            }
        }
        private void liveList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }
        /// <summary>
        /// 跳转到具体节目页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LiveEpgBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the channel row; the channel is handed to the programme
            // page through the root visual's DataContext after Navigate has been queued.
            ImageButton btn = sender as ImageButton;
            var item = btn.DataContext;
            ChannelItem c_item = item as ChannelItem;
            Uri navigateTo = new Uri("/Views/EpgPivotPage.xaml", UriKind.Relative);
            NavigationService.Navigate(navigateTo);
            FrameworkElement rootele = Application.Current.RootVisual as FrameworkElement;
            rootele.DataContext = c_item;

        }
        /// <summary>
        /// Pins a live channel to Start. A channel whose name AppTitlesManager already records is
        /// refused with a prompt. While the shared helper reports IsCompleted as false, another pin
        /// is in progress and the user is asked to wait.
        /// </summary>
        private void LiveItem_CreateTile(object sender, RoutedEventArgs e)
        {
            var m = sender as MenuItem;
            ChannelItem c_item = m.DataContext as ChannelItem;
            if (AppTitlesManager.Instance.IsExist(c_item.Name))
            {
                showTileExist();
                return;
            }

            {
                initTileCreateHepler();
                TileCreateHepler TCHelper = ComMethod.m_TileCreateHepler;
                if (TCHelper != null && !TCHelper.IsCompleted)
                {
                    showTileConPrompt();
                }
                else
                {
                    // Attached only for the pin started here; the completion detaches it.
                    TCHelper.m_CompletedHandler += LiveTileCreateCompleted;
                    StandardTileData newTile = new StandardTileData();
                    string msg = "正在固定到\"开始\"屏幕。";
                    showTileCreatePrompt("", msg);
                    TCHelper.Key = c_item.Name;
                    // The name is percent-escaped so that characters such as spaces or '&' stay
                    // inside the DefaultTitle value; for example "A&B" becomes "A%26B".
                    TCHelper.NavigationUri = new Uri("/CusLivePlayer.xaml?DefaultTitle=" + Uri.EscapeDataString(c_item.Name), UriKind.Relative);
                    TCHelper.TileData = newTile;
                    TCHelper.PicUrl = c_item.HomePicUrl;
                    // Key, NavigationUri, TileData and PicUrl are all set before StartDownLoadPic,
                    // which starts fetching the picture; the outcome reaches
                    // LiveTileCreateCompleted through the handler attached above.
                    TCHelper.StartDownLoadPic();
                }
            }
        }
        /// <summary>
        /// On success, reports the pinned tile to CommCenter with the same URI text the tile was
        /// given, built the same way from the key. The handler detaches itself whatever the
        /// outcome.
        /// </summary>
        public virtual void LiveTileCreateCompleted(object sender, TileCreateCompletedEventArgs args)
        {
            if (args.IsSuccessed)
            {
                String navistr = "/CusLivePlayer.xaml?DefaultTitle=";
                navistr += Uri.EscapeDataString(args.Key);
                CommCenter.Instance.UpLoadedTileInfo(args.Key, navistr, "add");
            }
            ComMethod.m_TileCreateHepler.m_CompletedHandler -= LiveTileCreateCompleted;
        }
        /// <summary>
        /// Disables every icon button and the menu of the current application bar; AppBaNormal
        /// re-enables them.
        /// </summary>
        private void AppBarWait()
        {
            foreach (ApplicationBarIconButton button in ApplicationBar.Buttons)
            {
                button.IsEnabled = false;
            }
            ApplicationBar.IsMenuEnabled = false;
        }
        private void AppBaNormal()
        {
            foreach (ApplicationBarIconButton button in ApplicationBar.Buttons)
            {
                button.IsEnabled = true;
            }
            ApplicationBar.IsMenuEnabled = true;
        }

        private void LiveShareMItem_Cllick(object sender, RoutedEventArgs e)
        {
            // The share text is the channel name plus a fixed suffix, placed into
            // ShareMsgHelper.m_sFormat and shown for confirmation before sending.
            if (ShareManager.Instance.HasBind())
            {
                var m = sender as MenuItem;
                ChannelItem c_item = m.DataContext as ChannelItem;
                string str = c_item.Name+"直播";
                string msg = string.Format(ShareMsgHelper.m_sFormat,str);
                ComMethod.ShowShareConfirmPrompt(msg);
            }
            else
            {
                ComMethod.ShowShareBindPrompt();
            }
          
        }
        private void LiveReq_Retry(object sender, RoutedEventArgs e)
        {
            LiveErrorBarIsVisible = Visibility.Collapsed;
            ReqLiveData();
        }
        private void showLiveErrorBar(ModelErrorCode code)
        {
            // A network failure gets its own message; every other error code shares one generic
            // message.
            if (code == ModelErrorCode.NetWorkError)
            {
                LiveErrorBarSubText = "加载直播频道数据失败，原由：网络连接失败，请检查手机网络设置。";
            }
            else
            {
                LiveErrorBarSubText = "加载直播频道数据失败，原由：数据异常。";
            }
        }

        /// <summary>
        /// 刷新频道直播按钮
        /// </summary>
        private void Live_ResumeUpdateBtnState()
        {
            // Matches the shared refresh button to the live request flag, as the other panes do on
            // selection.
            AppBar_UpdateBtn(!m_bLiveDataReqing);
        }


        #endregion

        #region PhonePanoramaItem1-ColumnItem
        /// <summary>
        /// Column pane counterparts of the home flags, saved and restored under the column keys.
        /// </summary>
        private bool m_bColumnDataReqing;
        private bool m_bIsColumnUpdate;
        private bool m_bIsColumnItemSelected;
        /// <summary>
        /// Column数据关键字
        /// </summary>
        static readonly String m_sColumnDataReqingKey = "ColumnDataReqing";
        static readonly String m_sIsColumnUpdateKey = "IsColumnUpdate";
        static readonly String m_sIsColumnItemSelectedKey = "IsColumnItemSelected";

        /// <summary>
        /// 栏目页面列表位置
        /// </summary>
        static readonly String m_sColumnListBoxSPKey = "ColumnListBoxSPosition";

        /// <summary>
        /// Column页面ErrorBar可视状态
        /// </summary>
        public static readonly DependencyProperty ColumnErrorBarIsVisibleProperty = DependencyProperty.Register("ColumnErrorBarIsVisible", typeof(Visibility), typeof(MainPage), new PropertyMetadata(Visibility.Collapsed));
        /// <summary>
        /// Column页面listbox可视状态
        /// </summary>
        public static readonly DependencyProperty ColumnListBoxIsVisibleProperty = DependencyProperty.Register("ColumnListBoxIsVisible", typeof(Visibility), typeof(MainPage), new PropertyMetadata(Visibility.Collapsed));


        /// <summary>
        /// Column页面ErrorBar子文本关键字
        /// </summary>
        public static readonly DependencyProperty ColumnErrorBaSubTextProperty = DependencyProperty.Register("ColumnErrorBarSubText", typeof(String), typeof(MainPage), new PropertyMetadata(""));

        /// <summary>
        /// Column页面ErrorBar可视状态
        /// </summary>
        public Visibility ColumnErrorBarIsVisible
        {
            get { return (Visibility)GetValue(ColumnErrorBarIsVisibleProperty); }
            set { SetValue(ColumnErrorBarIsVisibleProperty, value); }
        }
        /// <summary>
        /// Column页面listbox可视状态
        /// </summary>
        public Visibility ColumnListBoxIsVisible
        {
            get { return (Visibility)GetValue(ColumnListBoxIsVisibleProperty); }
            set { SetValue(ColumnListBoxIsVisibleProperty, value); }
        }


        /// <summary>
        /// Column页面ErrorBar子文本
        /// </summary>
        public String ColumnErrorBarSubText
        {
            get { return (String)GetValue(ColumnErrorBaSubTextProperty); }
            set { SetValue(ColumnErrorBaSubTextProperty, value); }
        }

        /// <summary>
        /// Same explicit-source bindings as HomeItemLoaded, for the column list and its error bar.
        /// </summary>
        private void ColumnItemLoaded()
        {
            Binding lb = new Binding("ColumnListBoxIsVisible");
            lb.Source = this;
            listbox_Column.SetBinding(ListBox.VisibilityProperty, lb);

            Binding b = new Binding("ColumnErrorBarIsVisible");
            b.Source = this;
            ColumnErrorBar.SetBinding(ErrorBar.VisibilityProperty,b);

            Binding sb = new Binding("ColumnErrorBarSubText");
            sb.Source = this;
            ColumnErrorBar.SetBinding(ErrorBar.SubTextProperty, sb);
        }
        /// <summary>
        /// 栏目页面选中
        /// </summary>
        public void ColumnItemSelected()
        {
            // Same pattern as HomeItemSelected: the shared indicator is re-shown while this pane's
            // request runs, and data is requested only on the first selection.
            if (m_bColumnDataReqing&&MPanorama.SelectedItem==this.ColumnItem)
            {
                ProgressIndicatorIsVisible = true;
            }
            if (m_bIsColumnItemSelected)
            {
                return;
            }
            ReqColumnData();
            m_bIsColumnItemSelected = true;
        }
        private void ColumnTombSelected()
        {
            if (m_bColumnDataReqing)
            {
                if (m_bIsColumnUpdate)
                {
                    UpdateColumnData();
                }
                else
                {
                    ReqColumnData();
                }
            }
            else
            {
                switch (CommCenter.Instance.GetColumnDataModel().ModelState)
                {
                    case DataModelState.Loaded:
                       ColumnListBoxIsVisible = Visibility.Visible;
                       listbox_Column.ItemsSource = CommCenter.Instance.GetColumnsListModel().ColumnItems;
                       break;
                    case DataModelState.Error:
                        ColumnErrorBarIsVisible = Visibility.Visible;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Column counterpart of ResumeHomeState, reading CommCenter's columns list model for both
        /// the rebinding and the error text.
        /// </summary>
        private void ResumeColumnState()
        {
            if (!m_bIsColumnItemSelected) return;
            if(m_bIsTombstone)
            {
                if (m_bColumnDataReqing)
                {
                    // The cut-off request is gone: clear the restored flag so that the reissue is
                    // not taken for a request still running.
                    m_bColumnDataReqing = false;
                    if (m_bIsColumnUpdate)
                    {
                        if (CommCenter.Instance.GetColumnsListModel().ModelState == DataModelState.Loaded)
                        {
                            ShowColumnData();
                        }
                        UpdateColumnData();
                    }
                    else
                    {
                        ReqColumnData();
                    }
                }
                else
                {
                        switch (CommCenter.Instance.GetColumnsListModel().ModelState)
                        {
                            case DataModelState.Loaded:
                                ShowColumnData();
                                break;
                            case DataModelState.Error:
                                ColumnErrorBarIsVisible = Visibility.Visible;
                                showColumnErrorBar(CommCenter.Instance.GetColumnsListModel().ErrorCode);
                                break;
                            default:
                                break;
                        }
                    }
            }
        }
        private void ShowColumnData()
        {
            ColumnListBoxIsVisible = Visibility.Visible;
            listbox_Column.ItemsSource = CommCenter.Instance.GetColumnsListModel().ColumnItems;
        }
        private void ReqColumnData()
        {
            // Marks the first column load as outstanding before it starts;
            // DownLoadColumnDataCompleted resets the flag, the button and the indicator.
            m_bColumnDataReqing = true;
            AppBar_UpdateBtn(false);
            ProgressIndicatorIsVisible = true;
            CommCenter.Instance.ReqColumnsListData(DownLoadColumnDataCompleted);            
        }
        /// <summary>
        ///  刷新央视栏目列表数据
        /// </summary>
        private void UpdateColumnData()
        {
            // A column refresh is ignored while any column request is outstanding;
            // ResumeColumnState clears a restored flag before calling here.
            if (m_bColumnDataReqing)
            {
                return;
            }
            m_bColumnDataReqing = true;
            AppBar_UpdateBtn(false);
            ColumnErrorBarIsVisible = Visibility.Collapsed;
            m_bIsColumnUpdate = true;
            ProgressIndicatorIsVisible = true;
            CommCenter.Instance.UpdateColumnsListData(DLUpdateColumnDataCompleted);
        }
        /// <summary>
        /// Success binds the columns list model's items; failure collapses the list and shows the
        /// error bar with its text. The shared controls and the flag are reset either way.
        /// </summary>
        private void DownLoadColumnDataCompleted(object sender, CustomCompletedEventArgs e)
        {           
            if (e.State == CompletedState.ReqSuccessed)
            {
                ColumnListBoxIsVisible = Visibility.Visible;
                listbox_Column.ItemsSource = CommCenter.Instance.GetColumnsListModel().ColumnItems;
            }
            else if (e.State == CompletedState.ReqFailed)
            {
                ColumnListBoxIsVisible = Visibility.Collapsed;
                ColumnErrorBarIsVisible = Visibility.Visible;
                showColumnErrorBar(e.ErrorCode);
            }
            
            AppBar_UpdateBtn(true);
            ProgressIndicatorIsVisible = false;
            m_bColumnDataReqing = false;
            m_nCompleteCount++;
        }
        /// <summary>
        /// Completion of a column refresh: same display handling as a first load, and it also
        /// clears m_bIsColumnUpdate.
        /// </summary>
        private void DLUpdateColumnDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            if (e.State == CompletedState.ReqSuccessed)
            {
                ColumnListBoxIsVisible = Visibility.Visible;
                listbox_Column.ItemsSource = CommCenter.Instance.GetColumnsListModel().ColumnItems;
            }
            else if (e.State == CompletedState.ReqFailed)
            {
                ColumnListBoxIsVisible = Visibility.Collapsed;
                ColumnErrorBarIsVisible = Visibility.Visible;
                showColumnErrorBar(e.ErrorCode);
            }
            AppBar_UpdateBtn(true);
            ProgressIndicatorIsVisible = false;
            m_bColumnDataReqing = false;
            m_bIsColumnUpdate = false;
        }

        /// <summary>
        /// Same layout as SaveHomeTempData, under the column keys.
        /// </summary>
        private void SaveColumnTempData()
        {
            State[m_sColumnDataReqingKey] = m_bColumnDataReqing.ToString();
            State[m_sIsColumnUpdateKey] = m_bIsColumnUpdate.ToString();
            State[m_sIsColumnItemSelectedKey] = m_bIsColumnItemSelected.ToString();
            ScrollViewer sv = this.FindSimpleVisualChild<ScrollViewer>(listbox_Column);
            if (sv != null)
            {
                State[m_sColumnListBoxSPKey] = sv.VerticalOffset;
            }
        }
        /// <summary>
        /// Same read-and-remove pattern as ResumeHomeTempData, for the column flags.
        /// </summary>
        private void ResumeColumnTempData()
        {
            if (State.ContainsKey(m_sColumnDataReqingKey))
            {
                m_bColumnDataReqing = Boolean.Parse(State[m_sColumnDataReqingKey].ToString());
                State.Remove(m_sColumnDataReqingKey);
            }
            if (State.ContainsKey(m_sIsColumnUpdateKey))
            {
                m_bIsColumnUpdate = Boolean.Parse(State[m_sIsColumnUpdateKey].ToString());
                State.Remove(m_sIsColumnUpdateKey);
            }
            if (State.ContainsKey(m_sIsColumnItemSelectedKey))
            {
                m_bIsColumnItemSelected = Boolean.Parse(State[m_sIsColumnItemSelectedKey].ToString());
                State.Remove(m_sIsColumnItemSelectedKey);
            }
        }
        /// <summary>
        /// Runs after a restore and from ColumnScroll_Loaded; the first call that finds the
        /// ScrollViewer applies the offset and removes the key.
        /// </summary>
        private void ResumeColumnListBoxPosition()
        {
            if (State.ContainsKey(m_sColumnListBoxSPKey))
            {
                ScrollViewer sv = this.FindSimpleVisualChild<ScrollViewer>(listbox_Column);
                if (sv != null)
                {
                    double nPosition = Double.Parse(State[m_sColumnListBoxSPKey].ToString());
                    sv.UpdateLayout();
                    sv.ScrollToVerticalOffset(nPosition);
                    State.Remove(m_sColumnListBoxSPKey);
                }
            }
        }
        private void ColumnList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Tapping a column opens its page. SelectedIndex is reset to -1 so the same column can
            // be tapped again; that reset raises this handler once more with no added items, which
            // this check ignores.
            if (e.AddedItems.Count > 0)
            {
                ListBox l = sender as ListBox;
                ColumnItem item = l.SelectedItem as ColumnItem;
                Uri navigateTo = new Uri("/Views/CustomColumnPage.xaml" , UriKind.Relative);
                NavigationService.Navigate(navigateTo);
                FrameworkElement rootele =  Application.Current.RootVisual as FrameworkElement;
                rootele.DataContext = item;
                l.SelectedIndex = -1;
            }
           
        }
        /// <summary>
        /// Same duplicate and in-progress checks as LiveItem_CreateTile, for a column tile.
        /// </summary>
        private void ColumnItem_CreateTile(object sender, RoutedEventArgs e)
        {
            var m = sender as MenuItem;
            ColumnItem c_item = m.DataContext as ColumnItem;
            if (AppTitlesManager.Instance.IsExist(c_item.Name))
            {
                showTileExist();
                return;
            }
            {
                initTileCreateHepler();
                TileCreateHepler TCHelper = ComMethod.m_TileCreateHepler;
                if (TCHelper != null && !TCHelper.IsCompleted)
                {
                    showTileConPrompt();
                }
                else
                {
                    StandardTileData newTile = new StandardTileData();
                    newTile.BackTitle = c_item.Name;
                    // The back of the tile carries the column name, then its channel and
                    // first-broadcast time on two lines split by "\r\n".
                    newTile.BackContent = c_item.Channel + "\r\n" + "首播  "+c_item.PlayTime;
                    string msg = "正在固定到\"开始\"屏幕。";
                    showTileCreatePrompt("",msg);
                    TCHelper.Key = c_item.Name;
                    // Tapping the tile opens the column page with the escaped name as
                    // DefaultTitle.
                    TCHelper.NavigationUri = new Uri("/Views/CustomColumnPage.xaml?DefaultTitle=" + Uri.EscapeDataString(c_item.Name), UriKind.Relative);
                    TCHelper.TileData = newTile;
                    TCHelper.PicUrl = c_item.HomePicUrl;
                    TCHelper.StartDownLoadPic();
                }
            }
            
        }

        private void ColumnShareMItem_Cllick(object sender, RoutedEventArgs e)
        {
            // The share text is a fixed prefix followed by the column name, formatted through
            // ShareMsgHelper.m_sFormat and shown for confirmation.
            if (ShareManager.Instance.HasBind())
            {
                var m = sender as MenuItem;
                ColumnItem c_item = m.DataContext as ColumnItem;
                string str = Uri.EscapeDataString(c_item.Name);
                str = Uri.UnescapeDataString("央视名栏" + str);
                string msg = string.Format(ShareMsgHelper.m_sFormat, str);
                ComMethod.ShowShareConfirmPrompt(msg);
            }
            else
            {
                ComMethod.ShowShareBindPrompt();
            }
        }
        /// <summary>
        /// 显示错误了
        /// </summary>
        /// <param name="code"></param>
        private void showColumnErrorBar(ModelErrorCode code)
        {
            ColumnErrorBarSubText = App.ErrorString;
        }
     
         private void ColumnReq_Retry(object sender, RoutedEventArgs e)
         {            
             // Hides the error bar and starts the first column load again.
             ColumnErrorBarIsVisible = Visibility.Collapsed;
             ReqColumnData();
         }

        /// <summary>
        /// 刷新栏目
        /// </summary>
        private void Column_ResumeUpdateBtnState()
        {
            // Matches the shared refresh button to the column request flag.
            AppBar_UpdateBtn(!m_bColumnDataReqing);
        }
        #endregion

        #region ProgressIndicator
        /// <summary>
        /// Feeds both IsVisible and IsIndeterminate of the tray indicator through the bindings in
        /// initProgressIndicator, so true shows a running indeterminate bar and false hides it.
        /// </summary>
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty = DependencyProperty.Register("ProgressIndicatorIsVisible", typeof(bool), typeof(MainPage), new PropertyMetadata(false));
        /// <summary>
        /// 系统托盘进度条可视状态
        /// </summary>
        public bool ProgressIndicatorIsVisible
        {
            get { return (bool)GetValue(ProgressIndicatorIsVisibleProperty); }
            set { SetValue(ProgressIndicatorIsVisibleProperty, value); }
        }
        /// <summary>
        /// Installs a new tray indicator on each call and binds it again, so this page property
        /// always controls the indicator currently installed.
        /// </summary>
        private void initProgressIndicator()
        {
            SystemTray.ProgressIndicator = new ProgressIndicator();
            SystemTray.ProgressIndicator.Text = App.WaitString;
            Binding b = new Binding("ProgressIndicatorIsVisible");
            b.Source = this;
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsVisibleProperty, b);
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsIndeterminateProperty, b);
        }
        #endregion

        private int m_nCompleteCount = 0;
        /// <summary>
        /// Set by OnNavigatedTo and cleared by the layout pass that handles it, so
        /// Page_LayoutUpdated does its setup once per navigation into a new instance.
        /// </summary>
        private bool _onNavigatedToCalled;
        /// <summary>
        /// True when a new instance was reached by a Back navigation, meaning the values saved in
        /// State are to be restored.
        /// </summary>
        private bool m_bIsTombstone;
        // Constructor
        public MainPage()
        {
            // LayoutUpdated is hooked because the startup work waits for the first layout pass
            // after navigation. The ImageTools PNG decoder is registered so that library can
            // decode PNG images.
            InitializeComponent();
            LayoutUpdated += Page_LayoutUpdated;
            initTimer();
            Decoders.AddDecoder<PngDecoder>();
        }

        #region 控制显示启动画面
        private Popup myPopup = null;
        /// <summary>
        /// Written on the UI thread by StopWait and read by the worker loop on another thread,
        /// hence volatile.
        /// </summary>
        private volatile bool m_fStopWait;
        private void StopWait()
        {
            m_fStopWait = true;
        }
        /// <summary>
        /// Opens the splash popup and starts the worker that keeps it up; the popup is closed in
        /// RunWorkerCompleted.
        /// </summary>
        private void waitSplashScreen()
        {
            //创建等待启动画面
             myPopup = (new Popup()
             {
                 IsOpen = true,
                 Child = new AnimatedSplashScreen()
             });
            
            backroungWorker = new BackgroundWorker();
            RunBackgroundWorker();            
        }
        private BackgroundWorker backroungWorker;
        private void RunBackgroundWorker()
        {
            // The tray stays hidden while the splash covers the page; showTrayAndAppBar brings it
            // back.
            SystemTray.IsVisible = false;
            backroungWorker.DoWork += (s, args) =>
            {
                // The player warm-up creates UI objects, so it is posted to the Dispatcher while
                // the worker thread only waits.
                Dispatcher.BeginInvoke(() =>
                {
                    //播放器预加载
                    SMFPlayer player = new SMFPlayer();
                    var warmUpItem = new Microsoft.SilverlightMediaFramework.Core.Media.PlaylistItem();
                    player.Dispose();
                    player = null;
                    return;
                });
                // Waits in 50 ms steps for at most 50 steps, about 2.5 seconds. StopWait ends it
                // early: a home response after 800 ms ends the wait at the next check, about 850
                // ms.
                for (int i = 0; !m_fStopWait && i < 50; i++)
                {
                    Thread.Sleep(50);
                }
                return;
            };
            // Closes the splash and shows the tray and application bars on the UI thread.
            backroungWorker.RunWorkerCompleted += (s, args) =>
            {
                Dispatcher.BeginInvoke(() =>
                {
                    this.myPopup.IsOpen = false;
                    showTrayAndAppBar();
                });
                return;
            };
            // RunWorkerAsync returns at once, so the UI thread stays free to animate the splash
            // and handle responses.
            backroungWorker.RunWorkerAsync();
        }
        private void showTrayAndAppBar()
        {//显示appbar、系统托盘
            // Makes both bar resources visible, whichever one is currently assigned to the page,
            // and shows the tray.
            ApplicationBar searchBar = this.Resources["SearchBar"] as ApplicationBar;
            searchBar.IsVisible = true;
            ApplicationBar updateBar = this.Resources["UpdateBar"] as ApplicationBar;
            updateBar.IsVisible = true;
            SystemTray.IsVisible = true;
        }
        #endregion


        /// <summary>
        /// 控制启动画面、加载菜单栏等
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Handed over on every navigation so that the helper navigates through this page's
            // service.
            ComMethod.NavigationService = this.NavigationService;
            // A new instance on a New navigation is a fresh launch and shows the splash. A new
            // instance on a Back navigation is a return after the page was recreated, so the bars
            // are shown at once and State is restored. An instance that already exists needs no
            // restore.
            if ((isNewInstance) && (e.NavigationMode == NavigationMode.New))
            {
                waitSplashScreen();
                m_bIsTombstone = false;
            }
            else if ((isNewInstance) && (e.NavigationMode == NavigationMode.Back))
            {
                showTrayAndAppBar();
                m_bIsTombstone = true;
            }
            else m_bIsTombstone = false;
            // Lets the next layout pass run the setup in Page_LayoutUpdated.
            _onNavigatedToCalled = true;
            base.OnNavigatedTo(e);
        }
        void reqData()
        {
            ProgressIndicatorIsVisible = true;
            DateTime now = DateTime.Now.Date;
            CommCenter.Instance.ReqColumnData("新闻联播", DownLoadColumnDataCompleted);
        }

        /// <summary>
        /// Leaving by Back saves nothing. Any other departure stores the panorama index, the
        /// reminder-setup flag, and each pane's flags and scroll offset, which Page_LayoutUpdated
        /// and the Resume methods read back.
        /// </summary>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            if ((e.NavigationMode == NavigationMode.Back))
            {
                return;
            }
            // Both values are stored as strings and parsed back in Page_LayoutUpdated.
            State[m_sPanSelIndexkey] = MPanorama.SelectedIndex.ToString();
            State[m_sJalnorenUpLoadIngLivePKey] = m_bUpLoadIngLiveP.ToString();

            SaveHomeTempData();
            SaveLiveTempData();
            SaveColumnTempData();
        }
        /// <summary>
        /// Re-installs the indicator and bindings whenever the page loads. After a restore it also
        /// rebuilds the three panes and reapplies their scroll offsets.
        /// </summary>
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            initProgressIndicator();
            HomeItemLoaded();
            LiveItemLoaded();
            ColumnItemLoaded();
            if (m_bIsTombstone)
            {
                ResumeHomeState();
                ResumeLiveState();
                ResumeColumnState();
                ResumeLiveListBoxPosition();
                ResumeHomeListBoxPosition();//应该映射到listbox上，这样才肯定出现滚动条
                ResumeColumnListBoxPosition();               
            }
        }
        #region 页面布局刷新了处理事件
        /// <summary>
        /// LayoutUpdated fires repeatedly, so this work is gated. It runs only on the first pass
        /// after OnNavigatedTo on a new instance, and clearing both flags makes later passes skip
        /// it.
        /// </summary>
        private void Page_LayoutUpdated(object sender, EventArgs e)
        {
            if (_onNavigatedToCalled)
            {
                if (isNewInstance)
                {
                    initProgressIndicator();
                    HomeItemLoaded();
                    LiveItemLoaded();
                    ColumnItemLoaded();
                    if (isNewInstance && (!m_bIsTombstone))
                    {
                        // Fresh launch: treating the first pane as selected loads the home data,
                        // whose completion also ends the splash.
                        PanSelectionChanged(0);
                    }
                    else if (isNewInstance && (m_bIsTombstone))
                    {
                        if (State.ContainsKey(m_sJalnorenUpLoadIngLivePKey))
                    {
                        // Restores whether a reminder setup was in progress, so it can be started
                        // again below.
                        m_bUpLoadIngLiveP =Boolean.Parse( State[m_sJalnorenUpLoadIngLivePKey].ToString());
                    }
                        if (State.ContainsKey(m_sPanSelIndexkey))
                        {
                            // The index was stored as a string; for example a saved "2" makes the
                            // third panorama item the default and gives it the search bar through
                            // initAppBar.
                            int nSelIndex = int.Parse(State[m_sPanSelIndexkey].ToString());
                            State.Remove(m_sPanSelIndexkey);
                            // DefaultItem sets which item the panorama opens on.
                            MPanorama.DefaultItem = MPanorama.Items[nSelIndex];
                            initAppBar(nSelIndex);
                        }
                        // Deferred to the dispatcher so the restore runs after this layout pass.
                        // The flags must be read back before the panes are rebuilt from them; then
                        // the home scroll position is applied and an interrupted reminder setup is
                        // started again.
                        Deployment.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ResumeHomeTempData();
                            ResumeLiveTempData();
                            ResumeColumnTempData();
                            ResumeHomeState();
                            ResumeLiveState();
                            ResumeColumnState();

                            ResumeHomeListBoxPosition();
                            if (m_bUpLoadIngLiveP)
                            {
                                OpenLivePChannel();
                            }
                            //播放器预加载
                            SMFPlayer player = new SMFPlayer();
                            var warmUpItem = new Microsoft.SilverlightMediaFramework.Core.Media.PlaylistItem();
                            player.Dispose();
                            player = null;
                        }));
                        
                        
                    }
                    // Cleared together, so later layout passes skip all of this.
                    _onNavigatedToCalled = false;
                    isNewInstance = false;
                }

            }
        }


        #endregion

        private void Panorama_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PanSelectionChanged(MPanorama.SelectedIndex);
        }

        private void PanSelectionChanged(int nSelIndex)
        {
            // Index 0 is home, 1 the column list and 2 the live channels. Each case first sets the
            // shared refresh button from that pane's request flag, then runs the pane's selection
            // logic; any other index just hides the indicator.
            initAppBar(nSelIndex);
            switch (nSelIndex)
            {
                case 0:
                        Home_ResumeUpdateBtnState();
                        HomeItemSelected();
                    break;
                case 1:
                     Column_ResumeUpdateBtnState();
                     ColumnItemSelected();
                    break;
                case 2:
                    Live_ResumeUpdateBtnState();
                    LiveItemSelected();
                    break;
                default:
                    ProgressIndicatorIsVisible = false;
                    break;
            }
        }

        private void initAppBar(int index)
        {
            // Indexes 0 and 1 get the bar with the refresh button, and every other index gets the
            // search bar; for example index 2, the live pane, shows the search bar.
            if (index<2)
            {//显示更新菜单栏
                this.ApplicationBar = this.Resources["UpdateBar"] as ApplicationBar;
            }
            else
            {
                this.ApplicationBar = this.Resources["SearchBar"] as ApplicationBar;
            }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
             CommCenter.Instance.UpdateHomeData(DownLoadHomeDataCompleted);
        }
        private void TopUpdate_Click(object sender, RoutedEventArgs e)
        {
        }
        private void TopMore_Click(object sender, RoutedEventArgs e)
        {
            CommCenter.Instance.ReqMorePlayTopData(null);
        }


        private void SinaLogin_Click(object sender, RoutedEventArgs e)
        {
            // Passes this page's NavigationService to the share account's login so it can move to
            // its own page.
            ShareManager.Instance.SWeiBo.Login(NavigationService);
        }

        private void SinaShare_Click(object sender, RoutedEventArgs e)
        {
            ShareData data = new ShareData();
            data.Message = "我正在使用CNTV for nokia WP7收看央视的新闻，邀您一起加入";
            ShareManager.Instance.SWeiBo.Send(data);
        }

        private void QqLogin_Click(object sender, RoutedEventArgs e)
        {
            ShareManager.Instance.TenWeiBo.Login(NavigationService);
        }
        private void QqShare_Click(object sender, RoutedEventArgs e)
        {
            ShareData data = new ShareData();
            data.Message = "我正在使用CNTV for nokia WP7收看央视的新闻，邀您一起加入";
            ShareManager.Instance.TenWeiBo.Send(data);
        }
        

        private void ColumnUpdate_Click(object sender, RoutedEventArgs e)
        {
            CommCenter.Instance.UpdateColumnData("新闻联播", DownLoadColumnDataCompleted);
        }
        private void ColumnMore_Click(object sender, RoutedEventArgs e)
        {
            CommCenter.Instance.MoreColumnData("新闻联播", null);
        }
        private void Button_TextInput(object sender, TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// 根据指定类型查找可视元素树上的子元素
        /// </summary>
        /// <typeparam name="T">制定要查找的元素类型</typeparam>
        /// <param name="element">查找的根元素</param>
        /// <returns>查找到的元素对应的指定类型对象</returns>
        private T FindSimpleVisualChild<T>(DependencyObject element) where T:class
        {
            // Walks straight down the first child at each level and returns the first element of
            // type T, which can be the starting element itself. Siblings are not searched, so if T
            // lies under a second child, or a leaf is reached first, the result is null; a null
            // start also returns null.
            while (element!=null)
            {
                if (element is T)
                {
                    return element as T;
                }
                else if (VisualTreeHelper.GetChildrenCount(element) > 0)
                {
                    element = VisualTreeHelper.GetChild(element, 0);
                }
                else
                {
                    return null;
                }
            }
            return null;
        } 

        private void Button_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        private void HomeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Tapping a home item plays it; resetting SelectedIndex to -1 lets the same item be
            // played again, and the resulting second call has no added items.
            if (e.AddedItems.Count > 0)
            {
                ListBox l = sender as ListBox;
                VodItem item = l.SelectedItem as VodItem;
                ComMethod.PlayVodItem(item);
                l.SelectedIndex = -1;
            }
        }

        private void MyJalnoren_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An entry with a NavigUri opens that app-relative page; either way the selection is
            // reset so the entry can be tapped again.
            if (e.AddedItems.Count > 0)
            {
                ListBox l = sender as ListBox;
                JalnorenItem citem = l.SelectedItem as JalnorenItem;
                if (citem.NavigUri != null)
                {
                    Uri uri = new Uri(citem.NavigUri, UriKind.Relative);
                    NavigationService.Navigate(uri);
                }
                l.SelectedIndex = -1;
            }
        }

        private void MyJalnorenItem_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            JalnorenItem item = btn.DataContext as JalnorenItem;
            // While reminders are off, the reminder entry does not navigate. If a setup is already
            // running, a toast says so; otherwise a confirmation box offers to start one. Once
            // reminders are on, the entry falls through to its normal navigation.
            if (item.Title=="直播提醒")
            {
                if (!AppNotifyManager.Instance.LivePIsOpen)
                {
                    if (m_bUpLoadIngLiveP)
                    {
                        ShowChannelPrompt("设置", "预约直播提醒功能正在开启中，请稍候再试。");
                        return;
                    }
                    MessageBoxResult result = MessageBox.Show("预约直播提醒功能处于关闭状态。开启直播提醒推送功能后,云端将在央视播放您预约的节目前，及时通知您注意收看该节目，是否现在开启？",
                                                   "提示", MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.OK)
                    {
                        OpenLivePChannel();
                    }
                    return;
                }
            }
            
            // Items without a NavigUri do nothing when tapped.
            if (item.NavigUri != null)
            {

                
                Uri uri = new Uri(item.NavigUri, UriKind.Relative);
                NavigationService.Navigate(uri);
            }
        }

        private void PlayTopItem_Click(object sender, RoutedEventArgs e)
        {
            Uri uri = new Uri("/Views/TopPivotPage.xaml?Default=PlayTop", UriKind.Relative);
            NavigationService.Navigate(uri);
        }

        private void FavTopItem_Click(object sender, RoutedEventArgs e)
        {
            Uri uri = new Uri("/Views/TopPivotPage.xaml?Default=FavTop", UriKind.Relative);
            NavigationService.Navigate(uri);
        }


        private void BarSearchBtn_Click(object sender, EventArgs e)
        {
            Uri navigateTo = new Uri("/Views/SearchPage.xaml", UriKind.Relative);
            NavigationService.Navigate(navigateTo);
        }
        private void BarUpdateBtn_Click(object sender, EventArgs e)
        {
            // Refresh acts on the home or column pane only; with any other pane selected nothing
            // happens.
            switch (MPanorama.SelectedIndex)
            {
                case 0:
                    UpdateHomeData();
                    break;               
                case 1:
                    UpdateColumnData();
                    break;               
                default:
                    break;
            }
        }
        private DispatcherTimer timer = null;
        private void initTimer()
        {
            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 10);
            timer.Tick += timer_Tick;
            timer.Start();
        }
        void timer_Tick(object sender, EventArgs e)
        {
        }
        private void showTileExist()
        {
            ComMethod.ShowTileExist();
        }
        private void showTileConPrompt()
        {
            ComMethod.ShowTileConPrompt();
        }
        private void showTileCreatePrompt(string title, string msg)
        {
            ComMethod.ShowTileCreatePrompt(title, msg);
        }
        private void initTileCreateHepler()
        {
            ComMethod.InitTileCreateHepler();
        }
        /// <summary>
        ///  设置刷新按钮
        /// </summary>
        /// <param name="bIsEnabled"></param>
        private void AppBar_UpdateBtn(Boolean bIsEnabled)
        {
            var updbar = (ApplicationBar)Resources["UpdateBar"];

            // Acts on the first button of whichever application bar is current, which is the
            // refresh button while the update bar is shown.
            ApplicationBarIconButton btnUpd = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            btnUpd.IsEnabled = bIsEnabled;
        }

     
        private void AboutMItem_Click(object sender, EventArgs e)
        {
            ComMethod.NavigatedToAboutPage();
        }
        private void FeedBackMItem_Click(object sender, EventArgs e)
        {
            ComMethod.NavigatedToFBackPage();
        }

        /// <summary>
        /// Lets outside code navigate through this page's NavigationService.
        /// </summary>
        public void Navigate(Uri uri)
        {
            NavigationService.Navigate(uri);
        }

        private bool m_bIsExit = false;
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Back never leaves this page directly: e.Cancel is always set, and the first press
            // posts a confirmation box to the dispatcher. m_bIsExit stops later presses from
            // queuing another box while one is pending. OK ends the app through XNA's Game.Exit,
            // and Cancel clears the flag.
            if(!m_bIsExit)
            {
                m_bIsExit = true;
                Deployment.Current.Dispatcher.BeginInvoke(new Action(() =>
                           {
                               MessageBoxResult result = MessageBox.Show("确定要退出CNTV客户端？",
                                                                     "JALNOREN", MessageBoxButton.OKCancel);
                               if (result == MessageBoxResult.OK)
                               {
                                   Microsoft.Xna.Framework.Game game = new Microsoft.Xna.Framework.Game();
                                   game.Exit();
                                   return;
                               }
                               else if (result == MessageBoxResult.Cancel)
                               {
                                   m_bIsExit = false;
                               }
                           }));                
            }
            e.Cancel = true;            
        }

        private void Setting_Click(object sender, EventArgs e)
        {
            ComMethod.NavigatedToSettingPage();
        }
        private void HomeScroll_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void LiveScroll_Loaded(object sender, RoutedEventArgs e)
        {
            // Retries the live scroll restore once the list's ScrollViewer exists.
            ResumeLiveListBoxPosition();
        }
        private void ColumnScroll_Loaded(object sender, RoutedEventArgs e)
        {
            ResumeColumnListBoxPosition();
        }

        private void OpenLivePChannel()
        {
            // The reminder helper is created, and LivePCallBack subscribed to it, only once, so
            // repeated calls add no duplicate handlers. m_bUpLoadIngLiveP stays true until the
            // callback; it is saved across a page loss and makes the restore start the setup
            // again.
            if (m_LivePromptHelper == null)
            {
                m_LivePromptHelper = new LivePromptHelper();
                m_LivePromptHelper.CompletedHandler += LivePCallBack;
            }
            m_bUpLoadIngLiveP = true;
            m_LivePromptHelper.Open();
        }
        /// <summary>
        /// CNTV直播提醒回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void LivePCallBack(object sender,ChannelEventArgs args)
        {
            // Cleared first so the reminder entry can be used again whatever the result; only a
            // NoError result marks reminders as on.
            m_bUpLoadIngLiveP = false;
            if (args.ErrorCode == ChanErrorCode.NoError)
            {
                ShowChannelPrompt("设置", "预约直播提醒功能开启成功。");
                AppNotifyManager.Instance.LivePIsOpen = true;
            }
            else
            {
                ShowChannelPrompt("设置", "预约直播提醒功能开启失败。");
            }
        }

        public void ShowChannelPrompt(string sTitle, string sMsg)
        {
            // Shows a wrapping toast with the given title and message.
            ToastPrompt toast = new ToastPrompt()
            {
                FontSize = 28,
                Opacity = 1.0f,
                TextWrapping = TextWrapping.Wrap,
                Title = sTitle,
                Message = sMsg,
            };
            toast.Show();
        }
        private static readonly String m_sJalnorenUpLoadIngLivePKey = "JalnorenUpLoadIngLivePrompt";
        /// <summary>
        /// True while a reminder setup started by OpenLivePChannel awaits LivePCallBack.
        /// </summary>
        private bool m_bUpLoadIngLiveP = false;
        private LivePromptHelper m_LivePromptHelper = null;

        private static readonly String m_sPanSelIndexkey = "PanoramaSelIndex";

    }
}

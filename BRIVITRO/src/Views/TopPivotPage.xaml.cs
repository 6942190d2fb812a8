/*
 * Shows two ranked video lists in a pivot, a Play list at index 0 and a Fav list at index 1, each
 * loaded through CommCenter.Instance the first time its item is selected. Each list keeps its own
 * in-flight flag and current request type. These gate new requests, drive the system-tray progress
 * indicator the lists share, and enable or disable the first app-bar button. Dependency properties
 * on the page hold the visibility of each list, error bar and load-more indicator, and are bound
 * in code once the page or the controls load. When scrolling stops near a list's end, the next
 * page is requested. On any departure other than Back, the flags, request types, scroll offsets
 * and pivot index go into the page State; a fresh instance reached by Back restores them and
 * repeats the interrupted request.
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
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;

namespace BRIVITRO.Views
{
    public partial class TopPivotPage : PhoneApplicationPage
    {

#region ProgressIndicator
        /// <summary>
        /// One visibility flag for the system-tray indicator, shared by both lists.
        /// TopPivotPage_Loaded binds it to both IsVisible and IsIndeterminate, and a completion on
        /// either list sets it to false.
        /// </summary>
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty = DependencyProperty.Register("ProgressIndicatorIsVisible", typeof(bool), typeof(TopPivotPage), new PropertyMetadata(false));        
        public bool ProgressIndicatorIsVisible
        {
            get { return (bool)GetValue(ProgressIndicatorIsVisibleProperty); }
            set { SetValue(ProgressIndicatorIsVisibleProperty, value); }
        }
#endregion
        /// <summary>
        /// True until the first OnNavigatedTo on this page object; a Back navigation that still
        /// sees true means the page object was rebuilt, so saved State is restored.
        /// </summary>
        private bool isNewInstance = true;
        private CommonMethod ComMethod = new CommonMethod();
        #region KeyString of State
        /// <summary>
        /// State key for the selected pivot index, written in OnNavigatedFrom and read in
        /// OnNavigatedTo.
        /// </summary>
        private static readonly string m_sPivotSelIndexkey = "PivotTopSelIndex";
        #endregion

        #region PlayTop Data
        #region EBarVisible
        /// <summary>
        /// Error bar visibility for the Play list; PlayTopItemLoaded binds the ErrorBar to this and
        /// to PlayTopEBarSubText.
        /// </summary>
        public static readonly DependencyProperty PlayTopEBarIsVisibleProperty = DependencyProperty.Register("PlayTopEBarIsVisible", typeof(Visibility), typeof(TopPivotPage), new PropertyMetadata(Visibility.Collapsed));
        public Visibility PlayTopEBarIsVisible
        {
            get { return (Visibility)GetValue(PlayTopEBarIsVisibleProperty); }
            set { SetValue(PlayTopEBarIsVisibleProperty, value); }
        }
        public static readonly DependencyProperty PlayTopEBarSubTextProperty = DependencyProperty.Register("PlayTopEBarSubText", typeof(string), typeof(TopPivotPage), new PropertyMetadata(""));
        public string PlayTopEBarSubText
        {
            get { return (string)GetValue(PlayTopEBarSubTextProperty); }
            set { SetValue(PlayTopEBarSubTextProperty, value); }
        }
#endregion
        #region ListboxVisible
        /// <summary>
        /// Collapsed until data is shown, so during the first load neither the list nor its error
        /// bar is visible.
        /// </summary>
        public static readonly DependencyProperty PlayTopLBoxIsVisibleProperty = DependencyProperty.Register("PlayTopLBoxIsVisible", typeof(Visibility), typeof(TopPivotPage), new PropertyMetadata(Visibility.Collapsed));
        public Visibility PlayTopLBoxIsVisible
        {
            get { return (Visibility)GetValue(PlayTopLBoxIsVisibleProperty); }
            set { SetValue(PlayTopLBoxIsVisibleProperty, value); }
        }
#endregion

        #region MoreProgressBar
        /// <summary>
        /// Drives the load-more indicator at the list's end, bound in PlayTopProIndicator_Loaded;
        /// ReqMorePlayTopData raises this instead of the tray indicator.
        /// </summary>
        public static readonly DependencyProperty PlayTopMoreProBarIsVisibleProperty = DependencyProperty.Register("PlayTopMoreProBarIsVisible", typeof(bool), typeof(TopPivotPage), new PropertyMetadata(false));        
        public bool PlayTopMoreProBarIsVisible
        {
            get { return (bool)GetValue(PlayTopMoreProBarIsVisibleProperty); }
            set { SetValue(PlayTopMoreProBarIsVisibleProperty, value); }
        }
#endregion

        #region KeyString of State
        /// <summary>
        /// State keys for the Play list's in-flight flag, request type and scroll offset.
        /// </summary>
        private static readonly string m_sPlayTopDataReqingKey = "PlayTopDataReqing";
        private static readonly string m_sPlayCurRequestTypeKey = "PalyCurRequestType";
        private static readonly string m_sPlayTopListBoxSPKey = "PlayTopListBoxSPosition";
        #endregion

        /// <summary>
        /// Binds the Play list box and error bar to the page properties above, with this page as
        /// the binding source; called from TopPivotPage_Loaded.
        /// </summary>
        private void PlayTopItemLoaded()
        {
            Binding lbBinding = new Binding("PlayTopLBoxIsVisible");
            lbBinding.Source = this;
            listbox_PlayTop.SetBinding(ListBox.VisibilityProperty, lbBinding);

            Binding EBarBinding = new Binding("PlayTopEBarIsVisible");
            EBarBinding.Source = this;
            PlayTopErrorBar.SetBinding(UserWP7Control.ErrorBar.VisibilityProperty, EBarBinding);

            Binding EBarSubBinding = new Binding("PlayTopEBarSubText");
            EBarSubBinding.Source = this;
            PlayTopErrorBar.SetBinding(UserWP7Control.ErrorBar.SubTextProperty, EBarSubBinding);
        }
        /// <summary>
        /// Set once the Play item has scheduled its first load, so later selections only re-show
        /// the tray indicator.
        /// </summary>
        private bool m_bIsPlayTPivotItemSelected = false;
        /// <summary>
        /// True from the start of any Play request until its completion handler runs;
        /// UpdatePlayTopData and ReqMorePlayTopData return early while it is set.
        /// </summary>
        private bool m_bPlayTopDataReqing = false;
        /// <summary>
        /// Which kind of Play request is in flight; saved across tombstoning so
        /// PlayTopPivotTombstoneSelected can repeat it.
        /// </summary>
        private RequestType m_PlayCurRequestType = RequestType.Invalid;
        /// <summary>
        /// Set by OnNavigatedTo when a rebuilt page is reached by Back. Both lists share it,
        /// reading it when an item is first selected and when a list's ScrollViewer loads.
        /// </summary>
        private bool m_bIsTombstone = false;
        /// <summary>
        /// Runs on each selection of pivot index 0. The tray indicator is shared, so a
        /// still-running Play request shows it again in case a Fav completion hid it. The first
        /// selection defers the load through the dispatcher and marks the item selected; later
        /// selections stop after the indicator step.
        /// </summary>
        public void PlayTPivotItemSelected()
        {
            if (m_bPlayTopDataReqing)
            {
                ProgressIndicatorIsVisible = true;
            }
            if (m_bIsPlayTPivotItemSelected) return;
            // The lambda runs after this method returns, so the selected flag below is already set
            // by then. Outside tombstone recovery, a Loaded model is only displayed and any other
            // state starts a first load.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (m_bIsTombstone)
                    PlayTopPivotTombstoneSelected();
                else
                {
                    if (m_bPlayTopDataReqing)
                    {
                        ProgressIndicatorIsVisible = true;
                        return;
                    }
                    if (CommCenter.Instance.GetPlayTopDataModel().ModelState == DataModelState.Loaded)
                        ShowPlayTopData();
                    else ReqPlayTopData();
                }
            });
            m_bIsPlayTPivotItemSelected = true;
        }

        /// <summary>
        /// Chooses how the Play list resumes on a rebuilt page. With no request recorded as in
        /// flight, it falls back to acting on the model's current state.
        /// </summary>
        private void PlayTopPivotTombstoneSelected()
        {
            if (m_bPlayTopDataReqing)
            {
                // Recovery after tombstoning. ReqFirst starts the first load again. ReqUpdate
                // shows any cached list and then refreshes. ReqMore shows the list and asks for
                // the next page again. The restored flag belongs to the lost request, so it is
                // cleared first; the calls below set it again.
                m_bPlayTopDataReqing = false;
                switch (m_PlayCurRequestType)
                {
                    case RequestType.ReqFirst:
                        ReqPlayTopData();
                        break;
                    case RequestType.ReqUpdate:
                        if (CommCenter.Instance.GetPlayTopDataModel().ModelState == DataModelState.Loaded)
                            ShowPlayTopData();
                        UpdatePlayTopData();
                        break;
                    case RequestType.ReqMore:
                        ShowPlayTopData();
                        ReqMorePlayTopData();
                        break;
                    default: break;
                }
            }
            else
            {
                tryReqPlayTopData();
            }
        }


        /// <summary>
        /// Starts a first load with no in-flight guard. It disables the update button (only while
        /// the Play item shows), records ReqFirst and raises the flag and tray indicator. It then
        /// hands DownLoadPlayTopDataCompleted to CommCenter as the callback.
        /// </summary>
        private void ReqPlayTopData()
        {
            AppBarUpdateBtn_Play(false);
            m_PlayCurRequestType = RequestType.ReqFirst;
            m_bPlayTopDataReqing = true;
            ProgressIndicatorIsVisible = true;
            CommCenter.Instance.ReqPlayTopData(new DownLoadDataCompletedNotify(DownLoadPlayTopDataCompleted));
        }

        /// <summary>
        /// Acts on the model state without waiting: UnLoaded starts a request, Loaded shows the
        /// list, Error shows the error bar. Any other state leaves the UI unchanged.
        /// </summary>
        private void tryReqPlayTopData()
        {
            DataModelState state = CommCenter.Instance.GetPlayTopDataModel().ModelState;
            switch (state)
            {
                case DataModelState.UnLoaded:
                    ReqPlayTopData();
                    break;
                case DataModelState.Loaded:
                    ShowPlayTopData();
                    break;
                case DataModelState.Error:
                    PlayTopEBarIsVisible = Visibility.Visible;
                    showPlayTopErrorBar(CommCenter.Instance.GetPlayTopDataModel().ErrorCode);
                    break;
            }
        }
        /// <summary>
        /// Points the list at the model's VodItems and makes it visible; no request is made.
        /// </summary>
        private void ShowPlayTopData()
        {
            PlayTopLBoxIsVisible = Visibility.Visible;
            listbox_PlayTop.ItemsSource = CommCenter.Instance.GetPlayTopDataModel().VodItems;
        }
        /// <summary>
        /// Refresh from the app-bar button or from tombstone recovery. It hides any error bar
        /// before asking and leaves the list's visibility alone, so shown items stay on screen
        /// until UpdatePlayTopDataCompleted runs.
        /// </summary>
        private void UpdatePlayTopData()
        {
            if (m_bPlayTopDataReqing) return;

            AppBarUpdateBtn_Play(false);
            PlayTopEBarIsVisible = Visibility.Collapsed;
            m_PlayCurRequestType = RequestType.ReqUpdate;
            m_bPlayTopDataReqing = true;
            ProgressIndicatorIsVisible = true;
            CommCenter.Instance.UpdatePlayTopData(new DownLoadDataCompletedNotify(UpdatePlayTopDataCompleted));
        }
        /// <summary>
        /// Asks for the next page, showing only the in-list load-more indicator, not the tray
        /// indicator. While any Play request runs it returns at once, so repeated scroll stops near
        /// the end send one request.
        /// </summary>
        private void ReqMorePlayTopData()
        {
            if (m_bPlayTopDataReqing) return;
            PlayTopMoreProBarIsVisible = true;
            AppBarUpdateBtn_Play(false);
            m_PlayCurRequestType = RequestType.ReqMore;
            m_bPlayTopDataReqing = true;
            CommCenter.Instance.ReqMorePlayTopData(new DownLoadDataCompletedNotify(MorePlayTopDataCompleted));
        }
        private void DownLoadPlayTopDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            // Both ReqSuccessed and Loaded count as success: Loaded means the model already held
            // the list, so it is shown without a new request.
            if (e.State == CompletedState.ReqSuccessed || e.State == CompletedState.Loaded)
            {
                PlayTopLBoxIsVisible = Visibility.Visible;                
                listbox_PlayTop.ItemsSource = CommCenter.Instance.GetPlayTopDataModel().VodItems;
            }
            else
            {
                PlayTopLBoxIsVisible = Visibility.Collapsed;                
                PlayTopEBarIsVisible = Visibility.Visible;
                showPlayTopErrorBar(e.ErrorCode);                
            }
            // Every outcome re-enables the update button, hides the tray indicator and clears the
            // in-flight flag, so the list can request again.
            AppBarUpdateBtn_Play(true);
            ProgressIndicatorIsVisible = false;
            m_bPlayTopDataReqing = false;
        }
        private void UpdatePlayTopDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            // Only ReqSuccessed and ReqFailed change the UI here. Any other state only re-enables the
            // button and clears the flags.
            if (e.State == CompletedState.ReqSuccessed)
            {
                PlayTopLBoxIsVisible = Visibility.Visible;                
                listbox_PlayTop.ItemsSource = CommCenter.Instance.GetPlayTopDataModel().VodItems;
            }
            else if (e.State == CompletedState.ReqFailed)
            {
                PlayTopLBoxIsVisible = Visibility.Collapsed;                
                PlayTopEBarIsVisible = Visibility.Visible;
                showPlayTopErrorBar(e.ErrorCode);                
            }
            AppBarUpdateBtn_Play(true);
            // With the flag false and the type Invalid, a save made after this point sends
            // recovery down the tryReqPlayTopData path.
            m_PlayCurRequestType = RequestType.Invalid;
            ProgressIndicatorIsVisible = false;
            m_bPlayTopDataReqing = false;
        }
        private void showPlayTopErrorBar(ModelErrorCode code)
        {
            PlayTopEBarSubText = App.ErrorString;
        }
        /// <summary>
        /// Any outcome only clears the load-more indicator, request type and flag and re-enables
        /// the button; ItemsSource is not reassigned here.
        /// </summary>
        private void MorePlayTopDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            AppBarUpdateBtn_Play(true);
            PlayTopMoreProBarIsVisible = false;
            m_PlayCurRequestType = RequestType.Invalid;
            m_bPlayTopDataReqing = false;
        }
#region TempShutDown
        /// <summary>
        /// Saves the Play list's flag and request type as strings in the page State. The scroll
        /// offset is saved, as a double, only when a ScrollViewer is found inside the list box.
        /// </summary>
        private void  SavePlayTopItemTempData()
        {
            State[m_sPlayTopDataReqingKey] = m_bPlayTopDataReqing.ToString();
            // Stored as the enum's int value; ResumePlayTopItemTempData parses it with Int32.Parse
            // and casts it back.
            State[m_sPlayCurRequestTypeKey] = ((int)m_PlayCurRequestType).ToString();

            ScrollViewer scrollViewer = App.FindSimpleVisualChild<ScrollViewer>(listbox_PlayTop);
            if (scrollViewer != null)
            {
                State[m_sPlayTopListBoxSPKey] = scrollViewer.VerticalOffset;
            }
        }
        /// <summary>
        /// Reads back what SavePlayTopItemTempData wrote, parsing each value from its string form,
        /// and removes each key so a later navigation cannot reuse it. OnNavigatedTo calls this
        /// before it applies the saved pivot index.
        /// </summary>
        private void ResumePlayTopItemTempData()
        {
            if (State.ContainsKey(m_sPlayTopDataReqingKey))
            {
                m_bPlayTopDataReqing = Boolean.Parse(State[m_sPlayTopDataReqingKey].ToString());
                State.Remove(m_sPlayTopDataReqingKey);
            }
            if (State.ContainsKey(m_sPlayCurRequestTypeKey))
            {
                m_PlayCurRequestType = (RequestType)Int32.Parse(State[m_sPlayCurRequestTypeKey].ToString());
                State.Remove(m_sPlayCurRequestTypeKey);
            }
        }
        /// <summary>
        /// Restores the saved scroll offset, bringing layout up to date first so the offset is
        /// applied against the measured content. The key is removed only once a ScrollViewer is
        /// found, so a later call can still use it.
        /// </summary>
        private void ResumePlayTopListBoxPos()
        {
            if (State.ContainsKey(m_sPlayTopListBoxSPKey))
            {
                ScrollViewer scrollViewer = App.FindSimpleVisualChild<ScrollViewer>(listbox_PlayTop);
                if (scrollViewer != null)
                {
                    double pos = Double.Parse(State[m_sPlayTopListBoxSPKey].ToString());
                    scrollViewer.UpdateLayout();
                    scrollViewer.ScrollToVerticalOffset(pos);
                    State.Remove(m_sPlayTopListBoxSPKey);
                }
            }
        }
#endregion
        /// <summary>
        /// Kept from PlayTopScroll_Loaded for the end-of-list check in
        /// PlayTopVisGroup_CurStateChanged.
        /// </summary>
        private ScrollViewer m_PlayTopScrollViewer = null;
        /// <summary>
        /// Runs when the list's ScrollViewer loads. During tombstone recovery it restores the
        /// offset here, once the viewer exists. It then hooks the ScrollStates group of the
        /// viewer's first visual child. Removing the handler before adding it keeps a single
        /// subscription if Loaded fires again.
        /// </summary>
        private void PlayTopScroll_Loaded(object sender, RoutedEventArgs e)
        {
            m_PlayTopScrollViewer = (sender as ScrollViewer);
            if (m_bIsTombstone) ResumePlayTopListBoxPos();
            FrameworkElement element = VisualTreeHelper.GetChild((sender as ScrollViewer), 0) as FrameworkElement;
            if (element != null)
            {
                VisualStateGroup group = ComMethod.FindVisualState(element, "ScrollStates");
                group.CurrentStateChanged -= new EventHandler<VisualStateChangedEventArgs>(PlayTopVisGroup_CurStateChanged);
                group.CurrentStateChanged += new EventHandler<VisualStateChangedEventArgs>(PlayTopVisGroup_CurStateChanged);
            }
        }
        /// <summary>
        /// Checks for the list's end each time scrolling stops; remaining height runs from the top
        /// of the view to the end of the content. Example: extent 3000, offset 2200 and viewport
        /// 600 give remaining 800 against a threshold of 900, so the next page is requested. At
        /// offset 2000, remaining is 1000 and nothing happens.
        /// </summary>
        private void PlayTopVisGroup_CurStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            string stateName = e.NewState.Name;
            if (stateName == "NotScrolling")
            {
                double remainingHeight = m_PlayTopScrollViewer.ExtentHeight - m_PlayTopScrollViewer.VerticalOffset;
                double senseHeight = m_PlayTopScrollViewer.ViewportHeight * 1.5;
                double dis = m_PlayTopScrollViewer.ScrollableHeight;
                if (remainingHeight <= senseHeight)
                {
                    ReqMorePlayTopData();
                }
            }
        }
        /// <summary>
        /// Retry from the error bar: hides it and starts a fresh first load.
        /// </summary>
        private void PlayTopReqData_Retry(object sender, RoutedEventArgs e)
        {
            PlayTopEBarIsVisible = Visibility.Collapsed;
            ReqPlayTopData();
        }
        /// <summary>
        /// Binds the load-more indicator's IsVisible to PlayTopMoreProBarIsVisible, with this page
        /// as the source.
        /// </summary>
        private void PlayTopProIndicator_Loaded(object sender, RoutedEventArgs e)
        {
            UserWP7Control.CustomProIndicator indicator = sender as UserWP7Control.CustomProIndicator;
            Binding binding = new Binding("PlayTopMoreProBarIsVisible");
            binding.Source = this;
            indicator.SetBinding(UserWP7Control.CustomProIndicator.IsVisibleProperty, binding);
        }
        /// <summary>
        /// Touches the shared app-bar button only while the Play item (index 0) shows, so a Play
        /// request finishing in the background leaves the Fav item's button alone.
        /// </summary>
        private void AppBarUpdateBtn_Play(bool bIsEnabled)
        {
            if (TopPivot.SelectedIndex != 0) return;
            AppBar_UpdateBtn(bIsEnabled);
        }
        #endregion

        #region FavTop Data
#region EBarVisible
        /// <summary>
        /// Fav counterparts of the Play properties, bound by FavTopItemLoaded and
        /// FavTopProIndicator_Loaded.
        /// </summary>
        public static readonly DependencyProperty FavTopEBarIsVisibleProperty = DependencyProperty.Register("FavTopEBarIsVisible", typeof(Visibility), typeof(TopPivotPage), new PropertyMetadata(Visibility.Collapsed));
        public Visibility FavTopEBarIsVisible
        {
            get { return (Visibility)GetValue(FavTopEBarIsVisibleProperty); }
            set { SetValue(FavTopEBarIsVisibleProperty, value); }
        }
        public static readonly DependencyProperty FavTopEBarSubTextProperty = DependencyProperty.Register("FavTopEBarSubText", typeof(string), typeof(TopPivotPage), new PropertyMetadata(""));
        public string FavTopEBarSubText
        {
            get { return (string)GetValue(FavTopEBarSubTextProperty); }
            set { SetValue(FavTopEBarSubTextProperty, value); }
        }
#endregion
#region ListboxVisible
        public static readonly DependencyProperty FavTopLBoxIsVisibleProperty = DependencyProperty.Register("FavTopLBoxIsVisible", typeof(Visibility), typeof(TopPivotPage), new PropertyMetadata(Visibility.Collapsed));
        public Visibility FavTopLBoxIsVisible
        {
            get { return (Visibility)GetValue(FavTopLBoxIsVisibleProperty); }
            set { SetValue(FavTopLBoxIsVisibleProperty, value); }
        }
#endregion

#region MoreProgressBar
        public static readonly DependencyProperty FavTopMoreProBarIsVisibleProperty = DependencyProperty.Register("FavTopMoreProBarIsVisible", typeof(bool), typeof(TopPivotPage), new PropertyMetadata(false));        
        public bool FavTopMoreProBarIsVisible
        {
            get { return (bool)GetValue(FavTopMoreProBarIsVisibleProperty); }
            set { SetValue(FavTopMoreProBarIsVisibleProperty, value); }
        }
#endregion

        #region KeyString of State
        /// <summary>
        /// State keys for the Fav list's flag, request type and scroll offset, kept apart from the
        /// Play keys.
        /// </summary>
        private static readonly string m_sFavTopDataReqingKey = "FavTopDataReqing";        
        private static readonly string m_sFavCurRequestTypeKey = "FavCurRequestType";
        private static readonly string m_sFavTopListBoxSPKey = "FavTopListBoxSPosition";
        #endregion

        /// <summary>
        /// Binds the Fav list box and error bar to the page properties with this page as source;
        /// called from TopPivotPage_Loaded.
        /// </summary>
        private void FavTopItemLoaded()
        {
            Binding lbBinding = new Binding("FavTopLBoxIsVisible");
            lbBinding.Source = this;
            listbox_FavTop.SetBinding(ListBox.VisibilityProperty, lbBinding);

            Binding EBarBinding = new Binding("FavTopEBarIsVisible");
            EBarBinding.Source = this;
            FavTopErrorBar.SetBinding(UserWP7Control.ErrorBar.VisibilityProperty, EBarBinding);

            Binding EBarSubBinding = new Binding("FavTopEBarSubText");
            EBarSubBinding.Source = this;
            FavTopErrorBar.SetBinding(UserWP7Control.ErrorBar.SubTextProperty, EBarSubBinding);
        }
        /// <summary>
        /// Fav equivalents of the Play selection flag, in-flight flag and request type; the
        /// tombstone flag is shared with the Play list.
        /// </summary>
        private bool m_bIsFavTPivotItemSelected = false;
        private bool m_bFavTopDataReqing = false;
        private RequestType m_FavCurRequestType = RequestType.Invalid;
        /// <summary>
        /// Same flow as PlayTPivotItemSelected for index 1. The difference is that, outside
        /// tombstone recovery, the first selection starts a first load even when the model is
        /// already Loaded.
        /// </summary>
        public void FavTPivotItemSelected()
        {
            if (m_bFavTopDataReqing)
            {
                ProgressIndicatorIsVisible = true;
            }
            if (m_bIsFavTPivotItemSelected) return;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (m_bIsTombstone)
                    FavTopPivotTombstoneSelected();
                else
                {
                    if (m_bFavTopDataReqing)
                    {
                        ProgressIndicatorIsVisible = true;
                        return;
                    }
                    ReqFavTopData();
                }
            });
            m_bIsFavTPivotItemSelected = true;
        }

        /// <summary>
        /// Same recovery switch as the Play list, over the Fav model and its requests.
        /// </summary>
        private void FavTopPivotTombstoneSelected()
        {
            if (m_bFavTopDataReqing)
            {
                // The restored flag belongs to the lost request; the calls below set it again.
                m_bFavTopDataReqing = false;
                switch (m_FavCurRequestType)
                {
                    case RequestType.ReqFirst:
                        ReqFavTopData();
                        break;
                    case RequestType.ReqUpdate:
                        if (CommCenter.Instance.GetFavTopDataModel().ModelState == DataModelState.Loaded)
                            showFavTopData();
                        UpdateFavTopData();
                        break;
                    case RequestType.ReqMore:
                        showFavTopData();
                        ReqMoreFavTopData();
                        break;
                    default: break;
                }
            }
            else
            {
                tryReqFavTopData();
            }
        }

        /// <summary>
        /// Fav first load, set up as in ReqPlayTopData, with DownLoadFavTopDataCompleted as the
        /// callback.
        /// </summary>
        private void ReqFavTopData()
        {
            AppBarUpdateBtn_Fav(false);
            m_FavCurRequestType = RequestType.ReqFirst;
            m_bFavTopDataReqing = true;
            ProgressIndicatorIsVisible = true;
            CommCenter.Instance.ReqFavTopData(new DownLoadDataCompletedNotify(DownLoadFavTopDataCompleted));
        }
        /// <summary>
        /// UnLoaded requests, Loaded shows, Error shows the error bar; any other state changes
        /// nothing.
        /// </summary>
        private void tryReqFavTopData()
        {
            DataModelState state = CommCenter.Instance.GetFavTopDataModel().ModelState;
            switch (state)
            {
                case DataModelState.UnLoaded:
                    ReqFavTopData();
                    break;
                case DataModelState.Loaded:
                    showFavTopData();
                    break;
                case DataModelState.Error:
                    FavTopEBarIsVisible = Visibility.Visible;
                    showFavTopErrorBar(CommCenter.Instance.GetFavTopDataModel().ErrorCode);
                    break;
            }
        }
        private void showFavTopData()
        {
            FavTopLBoxIsVisible = Visibility.Visible;
            listbox_FavTop.ItemsSource = CommCenter.Instance.GetFavTopDataModel().VodItems;
        }
        /// <summary>
        /// Refresh for the Fav list; returns at once while a Fav request is running.
        /// </summary>
        private void UpdateFavTopData()
        {
            if (m_bFavTopDataReqing) return;

            AppBarUpdateBtn_Fav(false);
            FavTopEBarIsVisible = Visibility.Collapsed;
            m_FavCurRequestType = RequestType.ReqUpdate;
            m_bFavTopDataReqing = true;
            ProgressIndicatorIsVisible = true;
            CommCenter.Instance.UpdateFavTopData(new DownLoadDataCompletedNotify(UpdateFavTopDataCompleted));
        }
        /// <summary>
        /// Next-page request for the Fav list, guarded by the in-flight flag and shown only by the
        /// in-list indicator.
        /// </summary>
        private void ReqMoreFavTopData()
        {
            if (m_bFavTopDataReqing) return;
            FavTopMoreProBarIsVisible = true;
            AppBarUpdateBtn_Fav(false);
            m_FavCurRequestType = RequestType.ReqMore;
            m_bFavTopDataReqing = true;
            CommCenter.Instance.ReqMoreFavTopData(new DownLoadDataCompletedNotify(MoreFavTopDataCompleted));
        }
        /// <summary>
        /// ReqSuccessed and Loaded both show the model's list; any other state hides the list and
        /// shows the error bar. Every outcome then resets the button, request type, tray indicator
        /// and flag.
        /// </summary>
        private void DownLoadFavTopDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            if (e.State == CompletedState.ReqSuccessed || e.State == CompletedState.Loaded)
            {
                FavTopLBoxIsVisible = Visibility.Visible;
                listbox_FavTop.ItemsSource = CommCenter.Instance.GetFavTopDataModel().VodItems;
            }
            else
            {
                FavTopLBoxIsVisible = Visibility.Collapsed;
                FavTopEBarIsVisible = Visibility.Visible;
                showFavTopErrorBar(e.ErrorCode);                
            }
            AppBarUpdateBtn_Fav(true);
            m_FavCurRequestType = RequestType.Invalid;
            ProgressIndicatorIsVisible = false;
            m_bFavTopDataReqing = false;
        }
        /// <summary>
        /// Only ReqSuccessed and ReqFailed change the list or error bar; every outcome re-enables
        /// the button and clears the tray indicator and flag.
        /// </summary>
        private void UpdateFavTopDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            if (e.State == CompletedState.ReqSuccessed)
            {
                FavTopLBoxIsVisible = Visibility.Visible;                
                listbox_FavTop.ItemsSource = CommCenter.Instance.GetFavTopDataModel().VodItems;
            }
            else if (e.State == CompletedState.ReqFailed)
            {
                FavTopLBoxIsVisible = Visibility.Collapsed;               
                FavTopEBarIsVisible = Visibility.Visible;
                showFavTopErrorBar(e.ErrorCode);
            }
            AppBarUpdateBtn_Fav(true);
            ProgressIndicatorIsVisible = false;
            m_bFavTopDataReqing = false;
        }
        private void showFavTopErrorBar(ModelErrorCode code)
        {
            FavTopEBarSubText = App.ErrorString;
        }
        /// <summary>
        /// Clears the load-more state on any outcome; the list keeps its current ItemsSource.
        /// </summary>
        private void MoreFavTopDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            FavTopMoreProBarIsVisible = false;
            AppBarUpdateBtn_Fav(true);
            m_FavCurRequestType = RequestType.Invalid;
            m_bFavTopDataReqing = false;
        }      
#region TempShutDown
        /// <summary>
        /// Saves the Fav flag and request type to State, plus the scroll offset when a ScrollViewer
        /// is found.
        /// </summary>
        private void SaveFavTopItemTempData()
        {
            State[m_sFavTopDataReqingKey] = m_bFavTopDataReqing.ToString();
            State[m_sFavCurRequestTypeKey] = ((int)m_FavCurRequestType).ToString();

            ScrollViewer scrollViewer = App.FindSimpleVisualChild<ScrollViewer>(listbox_FavTop);
            if (scrollViewer != null)
            {
                State[m_sFavTopListBoxSPKey] = scrollViewer.VerticalOffset;
            }
        }
        /// <summary>
        /// Restores the Fav flag and request type, removing each key once read.
        /// </summary>
        private void ResumeFavTopItemTempData()
        {
            if (State.ContainsKey(m_sFavTopDataReqingKey))
            {
                m_bFavTopDataReqing = Boolean.Parse(State[m_sFavTopDataReqingKey].ToString());
                State.Remove(m_sFavTopDataReqingKey);
            }
            if (State.ContainsKey(m_sFavCurRequestTypeKey))
            {
                m_FavCurRequestType = (RequestType)Int32.Parse(State[m_sFavCurRequestTypeKey].ToString());
                State.Remove(m_sFavCurRequestTypeKey);
            }
        }
        /// <summary>
        /// Restores the Fav scroll offset after a layout update; the key stays until a ScrollViewer
        /// is found.
        /// </summary>
        private void ResumeFavTopListBoxPos()
        {
            if (State.ContainsKey(m_sFavTopListBoxSPKey))
            {
                ScrollViewer scrollViewer = App.FindSimpleVisualChild<ScrollViewer>(listbox_FavTop);
                if (scrollViewer != null)
                {
                    double pos = Double.Parse(State[m_sFavTopListBoxSPKey].ToString());
                    scrollViewer.UpdateLayout();
                    scrollViewer.ScrollToVerticalOffset(pos);
                    State.Remove(m_sFavTopListBoxSPKey);
                }
            }
        }
#endregion
        private ScrollViewer m_FavTopScrollViewer = null;
        /// <summary>
        /// Stores the Fav ScrollViewer, restores its offset during tombstone recovery and
        /// subscribes once to its ScrollStates group.
        /// </summary>
        private void FavTopScroll_Loaded(object sender, RoutedEventArgs e)
        {
            m_FavTopScrollViewer = (sender as ScrollViewer);
            if (m_bIsTombstone) ResumeFavTopListBoxPos();
            FrameworkElement element = VisualTreeHelper.GetChild((sender as ScrollViewer), 0) as FrameworkElement;
            if (element != null)
            {
                VisualStateGroup group = ComMethod.FindVisualState(element, "ScrollStates");
                group.CurrentStateChanged -= new EventHandler<VisualStateChangedEventArgs>(FavTopVisGroup_CurStateChanged);
                group.CurrentStateChanged += new EventHandler<VisualStateChangedEventArgs>(FavTopVisGroup_CurStateChanged);
            }
        }
        /// <summary>
        /// Requests the next Fav page when scrolling stops with at most one and a half viewports of
        /// content left, measured from the top of the view.
        /// </summary>
        private void FavTopVisGroup_CurStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            string stateName = e.NewState.Name;
            if (stateName == "NotScrolling")
            {
                double remainingHeight = m_FavTopScrollViewer.ExtentHeight - m_FavTopScrollViewer.VerticalOffset;
                double senseHeight = m_FavTopScrollViewer.ViewportHeight * 1.5;
                double dis = m_FavTopScrollViewer.ScrollableHeight;
                if (remainingHeight <= senseHeight )
                {
                    ReqMoreFavTopData();
                }
            }
        }
        /// <summary>
        /// Hides the Fav error bar and starts a new first load.
        /// </summary>
        private void FavTopReqData_Retry(object sender, RoutedEventArgs e)
        {
            FavTopEBarIsVisible = Visibility.Collapsed;
            ReqFavTopData();
        }
        /// <summary>
        /// Binds the Fav load-more indicator to FavTopMoreProBarIsVisible with this page as the
        /// source.
        /// </summary>
        private void FavTopProIndicator_Loaded(object sender, RoutedEventArgs e)
        {
            UserWP7Control.CustomProIndicator indicator = sender as UserWP7Control.CustomProIndicator;
            Binding binding = new Binding("FavTopMoreProBarIsVisible");
            binding.Source = this;
            indicator.SetBinding(UserWP7Control.CustomProIndicator.IsVisibleProperty, binding);
        }
        /// <summary>
        /// Changes the shared button only while the Fav item (index 1) shows.
        /// </summary>
        private void AppBarUpdateBtn_Fav(bool bIsEnabled)
        {
            if (TopPivot.SelectedIndex != 1) return;
            AppBar_UpdateBtn(bIsEnabled);
        }
        #endregion

        /// <summary>
        /// Makes the page the DataContext of LayoutRoot and leaves the tray indicator setup and
        /// code bindings to the Loaded event.
        /// </summary>
        public TopPivotPage()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
            #region ProgressIndicator
            Loaded += TopPivotPage_Loaded;
            #endregion
        }

        /// <summary>
        /// Sorts each arrival into three cases. A first New navigation may preselect the Fav item
        /// through the Default query value. A Back navigation reaching a new instance restores the
        /// saved flags, request types and pivot index and marks recovery. Any other arrival clears
        /// the recovery flag. isNewInstance is cleared at the end, so only this object's first
        /// arrival can restore.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            ComMethod.NavigationService = NavigationService;
            if (isNewInstance && e.NavigationMode == NavigationMode.New)
            {
                m_bIsTombstone = false;
                string strDefault = null;
                NavigationContext.QueryString.TryGetValue("Default", out strDefault);
                // Only the exact value FavTop selects index 1; a missing or different value keeps
                // the pivot's default item.
                if (strDefault != null && strDefault == "FavTop")
                {
                    TopPivot.SelectedItem = TopPivot.Items[1];
                }
            }
            else if (isNewInstance && e.NavigationMode == NavigationMode.Back)
            {
                m_bIsTombstone = true;
                ResumePlayTopItemTempData();
                ResumeFavTopItemTempData();
                if (State.ContainsKey(m_sPivotSelIndexkey))
                {
                    int selcIndex = int.Parse(State[m_sPivotSelIndexkey].ToString());
                    State.Remove(m_sPivotSelIndexkey);
                    // Selecting the saved item here can raise Pivot_SelectionChanged, whose load
                    // is deferred through the dispatcher.
                    TopPivot.SelectedItem = TopPivot.Items[selcIndex];
                }
            }
            else
                m_bIsTombstone = false;
            isNewInstance = false;
            base.OnNavigatedTo(e);
        }
        /// <summary>
        /// Leaving by Back saves nothing. Any other departure saves both lists and the pivot index
        /// so a rebuilt page can resume.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            if (e.NavigationMode == NavigationMode.Back)
                return;
            SavePlayTopItemTempData();
            SaveFavTopItemTempData();
            State[m_sPivotSelIndexkey] = TopPivot.SelectedIndex.ToString();
        }
        #region ProgressIndicator
        /// <summary>
        /// Assigns a new ProgressIndicator to the SystemTray on each Loaded. Its IsVisible and
        /// IsIndeterminate both follow ProgressIndicatorIsVisible, so it animates exactly while
        /// shown.
        /// </summary>
        private void TopPivotPage_Loaded(object sender, RoutedEventArgs e)
        {
            SystemTray.ProgressIndicator = new ProgressIndicator();
            SystemTray.ProgressIndicator.Text = App.WaitString;
            Binding progressBinding = new Binding("ProgressIndicatorIsVisible");
            progressBinding.Source = this;
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsVisibleProperty, progressBinding);
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsIndeterminateProperty, progressBinding);
            PlayTopItemLoaded();
            FavTopItemLoaded();
            
        }
        #endregion
        /// <summary>
        /// Index 0 is the Play list and any other index the Fav list. After the item's selection
        /// logic runs, the shared app-bar button is set from that list's in-flight flag.
        /// </summary>
        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TopPivot.SelectedIndex == 0)
            {
                PlayTPivotItemSelected();
                AppBar_UpdateBtn(!m_bPlayTopDataReqing);
            }
            else
            {
                FavTPivotItemSelected();
                AppBar_UpdateBtn(!m_bFavTopDataReqing);
            }
        }
       
        /// <summary>
        /// The app-bar update button refreshes whichever list is showing; the refresh methods
        /// ignore the click while their own request is in flight.
        /// </summary>
        private void UpdateData_Click(object sender, EventArgs e)
        {
            if (TopPivot.SelectedIndex == 0)
            {
                UpdatePlayTopData();
            }
            else
            {
                UpdateFavTopData();
            }
        }
        /// <summary>
        /// Treats the first app-bar button as the update button and casts it to
        /// ApplicationBarIconButton.
        /// </summary>
        private void AppBar_UpdateBtn (bool bIsEnabled)
        {            
            ApplicationBarIconButton iconBtn = this.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            iconBtn.IsEnabled = bIsEnabled;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// FavCounts rises by one only when AddFavItem reports success; on failure the prompt is
        /// shown and the count is left alone.
        /// </summary>
        private void FavMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            VodItem vodItem = item.DataContext as VodItem;
            if (!ComMethod.AddFavItem(vodItem))
            {
                ComMethod.ShowFavFailedPrompt();
                return;
            }
            vodItem.FavCounts += 1;
        }
        /// <summary>
        /// The menu item's DataContext is the row's VodItem; its PlayCounts is bumped locally after
        /// the play call.
        /// </summary>
        private void PlayMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item =  sender as MenuItem;
            VodItem vodItem = item.DataContext as VodItem;
            ComMethod.PlayVodItem(vodItem);
            vodItem.PlayCounts += 1;
        }
        /// <summary>
        /// Shares only when ShareManager reports a binding; otherwise it shows the bind prompt and
        /// reads no item.
        /// </summary>
        private void ShareMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ShareManager.Instance.HasBind())
            {
                MenuItem item = sender as MenuItem;
                VodItem vodItem = item.DataContext as VodItem;
                ComMethod.ShareVod(vodItem);
            }
            else
            {
                ComMethod.ShowShareBindPrompt();
            }
        }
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
        #region playLBoxSelChanged
        /// <summary>
        /// Tapping a row plays it and bumps PlayCounts. Resetting SelectedIndex to -1 lets the same
        /// row be tapped again. That reset raises this handler again with no added items, which the
        /// Count check ignores.
        /// </summary>
        private void PlayListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                ListBox container = (sender as ListBox);
                VodItem vodItem = container.SelectedItem as VodItem;
                ComMethod.PlayVodItem(vodItem);
                vodItem.PlayCounts += 1;
                listbox_PlayTop.SelectedIndex = -1;
            }
        }
        #endregion
        #region FavlBoxSelChanged
        /// <summary>
        /// Same tap-to-play flow as the Play list, with the same selection reset and guard;
        /// PlayCounts is not changed here.
        /// </summary>
        private void FavListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                ListBox container = (sender as ListBox);
                VodItem vodItem = container.SelectedItem as VodItem;
                ComMethod.PlayVodItem(vodItem);                
                listbox_FavTop.SelectedIndex = -1;
            }
        }
        #endregion

        }
}

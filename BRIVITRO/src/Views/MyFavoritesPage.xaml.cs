/*
 * Shows the user's favorites list from a shared data model reached through CommCenter.Instance.
 * More items load when scrolling stops near the bottom, and each item offers play, share and
 * delete, with a delete-all app-bar button beside them. Four dependency properties drive the tray
 * progress indicator, error bar, list box and paging indicator through bindings created in code.
 * Request flags and the scroll offset are saved to page State when leaving forward. A freshly
 * constructed page reached by Back restores them and then either resumes the interrupted request
 * or rebuilds the view from the model's state. Leaving by Back cancels any running request and
 * clears the model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Data;

namespace BRIVITRO.Views
{
    public partial class MyFavoritesPage : PhoneApplicationPage
    {
        /// <summary>
        /// Bound in initProgressIndicator to both IsVisible and IsIndeterminate of the system tray
        /// indicator, so setting it true shows an animating indicator.
        /// </summary>
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty =
            DependencyProperty.Register("ProgressIndicatorIsVisible", typeof(bool), typeof(MyFavoritesPage), new PropertyMetadata(false));

        /// <summary>
        /// Bound to FavErrorBar's Visibility in FavPage_Loaded; it starts Collapsed, so the bar
        /// appears only after a failed load or a model in the Error state.
        /// </summary>
        public static readonly DependencyProperty FavErrorBarIsVisibleProperty =
            DependencyProperty.Register("FavErrorBarIsVisible", typeof(Visibility), typeof(MyFavoritesPage), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Bound to listbox_Fav's Visibility, so the list stays hidden until a load succeeds or
        /// loaded data is shown.
        /// </summary>
        public static readonly DependencyProperty FavListBoxIsVisibleProperty =
            DependencyProperty.Register("FavListBoxIsVisible", typeof(Visibility), typeof(MyFavoritesPage), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Bound to the CustomProIndicator's IsVisible when that control raises Loaded; true only
        /// while a paging request runs.
        /// </summary>
        public static readonly DependencyProperty MoreProgressBarIsVisibleProperty =
            DependencyProperty.Register("MoreProgressBarIsVisible", typeof(bool), typeof(MyFavoritesPage), new PropertyMetadata(false));

        /// <summary>
        /// The two flags are stored as the strings "True"/"False" and read back with Boolean.Parse
        /// in ResumeTempData.
        /// </summary>
        private static readonly String m_sFavDataReqingKey = "FavDataReqing";
        private static readonly String m_sIsFavMoreKey = "IsFavMore";
        /// <summary>
        /// Holds the list's vertical offset as a boxed double, read back through ToString and
        /// double.Parse.
        /// </summary>
        private static readonly String m_sFavListBoxSPKey = "FavListBoxSPosition";

        private DataBaseComMethod ComMethod = new DataBaseComMethod();
        /// <summary>
        /// True only until the first OnNavigatedTo, which tells a newly constructed page apart from
        /// one returning while still in memory.
        /// </summary>
        private bool isNewInstance = true;
        /// <summary>
        /// Set when a new instance is reached by Back, so Scroll_Loaded knows to restore the saved
        /// scroll position.
        /// </summary>
        private bool m_bIsTombstone = false;
        /// <summary>
        /// True while the initial or a paging request is in flight; it blocks further paging and
        /// both delete actions.
        /// </summary>
        private bool m_bFavDataReqing = false;
        /// <summary>
        /// Marks the in-flight request as a paging request, so a restored page resumes paging
        /// instead of reloading everything.
        /// </summary>
        private bool m_bIsFavDataMore = false;
        /// <summary>
        /// Captured in Scroll_Loaded and read by the scroll-state handler to measure how close the
        /// view is to the end.
        /// </summary>
        private ScrollViewer m_ScrollViewer = null;

        public MyFavoritesPage()
        {
            InitializeComponent();
            Loaded += FavPage_Loaded;
        }

        public bool ProgressIndicatorIsVisible
        {
            get
            {
                return (bool)GetValue(ProgressIndicatorIsVisibleProperty);
            }
            set
            {
                SetValue(ProgressIndicatorIsVisibleProperty, value);
            }
        }

        public Visibility FavErrorBarIsVisible
        {
            get
            {
                return (Visibility)GetValue(FavErrorBarIsVisibleProperty);
            }
            set
            {
                SetValue(FavErrorBarIsVisibleProperty, value);
            }
        }

        public Visibility FavListBoxIsVisible
        {
            get
            {
                return (Visibility)GetValue(FavListBoxIsVisibleProperty);
            }
            set
            {
                SetValue(FavListBoxIsVisibleProperty, value);
            }
        }

        public bool MoreProgressBarIsVisible
        {
            get
            {
                return (bool)GetValue(MoreProgressBarIsVisibleProperty);
            }
            set
            {
                SetValue(MoreProgressBarIsVisibleProperty, value);
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Passed on each arrival so ComMethod's navigation helpers use this page's service.
            ComMethod.NavigationService = NavigationService;

            // A first visit loads fresh, a rebuilt page reached by Back restores saved state, and
            // a page returning from memory keeps its existing ItemsSource without reloading.
            if (isNewInstance && e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                m_bIsTombstone = false;
                ReqData();
            }
            else if (isNewInstance && e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                m_bIsTombstone = true;
                ResumeTempData();
                Tombstone_ReqData();
            }
            else
            {
                m_bIsTombstone = false;
            }

            // Refreshes the delete-all button from the model's current item count on every
            // arrival.
            DelAllBtnIsEnabled();
            isNewInstance = false;

            base.OnNavigatedTo(e);
        }

        private void ResumeTempData()
        {
            // Each key is removed after reading so a later restore does not reuse stale values.
            if (State.ContainsKey(m_sFavDataReqingKey))
            {
                m_bFavDataReqing = Boolean.Parse(State[m_sFavDataReqingKey].ToString());
                State.Remove(m_sFavDataReqingKey);
            }

            if (State.ContainsKey(m_sIsFavMoreKey))
            {
                m_bIsFavDataMore = Boolean.Parse(State[m_sIsFavMoreKey].ToString());
                State.Remove(m_sIsFavMoreKey);
            }
        }

        private void ResumeListBoxPos()
        {
            // When no ScrollViewer is found, the key is left in State so a later call can still
            // apply it.
            if (State.ContainsKey(m_sFavListBoxSPKey))
            {
                ScrollViewer sv = App.FindSimpleVisualChild<ScrollViewer>(listbox_Fav);
                if (sv != null)
                {
                    double fVOffset = double.Parse(State[m_sFavListBoxSPKey].ToString());
                    // Layout is updated first so the extent includes the items; scrolling against
                    // a smaller extent would stop short of the saved offset.
                    sv.UpdateLayout();
                    sv.ScrollToVerticalOffset(fVOffset);
                    State.Remove(m_sFavListBoxSPKey);
                }
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Any departure other than Back may end in the page being rebuilt, so its state is
            // saved; leaving by Back discards the page, so any running request is cancelled and
            // the shared model is cleared.
            if (e.NavigationMode != System.Windows.Navigation.NavigationMode.Back)
            {
                State[m_sFavDataReqingKey] = m_bFavDataReqing.ToString();
                State[m_sIsFavMoreKey] = m_bIsFavDataMore.ToString();

                ScrollViewer sv = App.FindSimpleVisualChild<ScrollViewer>(listbox_Fav);
                if (sv != null)
                {
                    State[m_sFavListBoxSPKey] = sv.VerticalOffset;
                }
            }
            else
            {
                if (m_bFavDataReqing)
                {
                    CommCenter.Instance.GetFavDataModel().CancelWorking();
                }

                CommCenter.Instance.GetFavDataModel().Clear();
            }
        }
        
        void FavPage_Loaded(object sender, RoutedEventArgs e)
        {
            initProgressIndicator();

            // Bindings use the page as Source, so the visibility properties above control these
            // named elements.
            Binding FavListBoxVisibilityBinding = new Binding("FavListBoxIsVisible") { Source = this };
            BindingOperations.SetBinding(listbox_Fav, UIElement.VisibilityProperty, FavListBoxVisibilityBinding);

            Binding FavErrorBarVisibilityBinding = new Binding("FavErrorBarIsVisible") { Source = this };
            BindingOperations.SetBinding(FavErrorBar, UIElement.VisibilityProperty, FavErrorBarVisibilityBinding);
        }

        private void initProgressIndicator()
        {
            // Each load installs a new tray indicator, replacing whatever the tray held before.
            SystemTray.ProgressIndicator = new ProgressIndicator();
            SystemTray.ProgressIndicator.Text = App.WaitString;

            Binding IsVisibleBinding = new Binding("ProgressIndicatorIsVisible") { Source = this };
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsVisibleProperty, IsVisibleBinding);
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsIndeterminateProperty, IsVisibleBinding);
        }

        private void Tombstone_ReqData()
        {
            // When a request was interrupted, a paging request is resumed by showing the loaded
            // items and fetching more again, while an interrupted initial load simply restarts.
            if (m_bFavDataReqing)
            {
                if (m_bIsFavDataMore)
                {
                    MoreProgressBarIsVisible = true;
                    ProgressIndicatorIsVisible = true;
                    showFavData();
                    CommCenter.Instance.GetFavDataModel().GetMoreData(new DownLoadDataCompletedNotify(DownLoadMoreFavDataCompleted));
                }
                else
                {
                    ReqData();
                }
            }
            else
            {
                // With no request pending, the model's state decides: UnLoaded reloads, Loaded
                // shows the items, Error shows the retry bar, and any other state changes nothing.
                switch (CommCenter.Instance.GetFavDataModel().ModelState)
                {
                    case DataModelState.UnLoaded:
                        ReqData();
                        break;
                    case DataModelState.Loaded:
                        showFavData();
                        break;
                    case DataModelState.Error:
                        FavErrorBarIsVisible = Visibility.Visible;
                        break;
                    default:
                        break;
                }
            }
        }

        private void showFavData()
        {
            FavListBoxIsVisible = Visibility.Visible;
            listbox_Fav.ItemsSource = CommCenter.Instance.GetFavDataModel().ExpVodItems;
        }

        private void ReqData()
        {
            // The flag is set before the call, so scroll paging and deletes are refused until
            // DownLoadLFavDataCompleted clears it.
            m_bFavDataReqing = true;
            ProgressIndicatorIsVisible = true;
            CommCenter.Instance.GetFavoritesData(new DownLoadDataCompletedNotify(DownLoadLFavDataCompleted));
        }

        private void DownLoadLFavDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            // On failure the list is hidden and the error bar shown; Retry_GetData hides the bar
            // and calls ReqData again. The busy flag and indicator are cleared in both cases.
            if (e.State == CompletedState.ReqSuccessed)
            {
                FavListBoxIsVisible = Visibility.Visible;
                listbox_Fav.ItemsSource = CommCenter.Instance.GetFavDataModel().ExpVodItems;
            }
            else
            {
                FavListBoxIsVisible = Visibility.Collapsed;
                FavErrorBarIsVisible = Visibility.Visible;
            }

            m_bFavDataReqing = false;
            ProgressIndicatorIsVisible = false;
            DelAllBtnIsEnabled();
        }

        private void GetMoreData()
        {
            // Paging is skipped while any request runs or when the model reports no further data,
            // so repeated scroll stops cannot stack requests.
            if (m_bFavDataReqing == true || CommCenter.Instance.GetFavDataModel().HasMoreData() == false)
            {
                return;
            }

            MoreProgressBarIsVisible = true;
            m_bIsFavDataMore = true;
            m_bFavDataReqing = true;
            ProgressIndicatorIsVisible = true;

            CommCenter.Instance.GetFavDataModel().GetMoreData(new DownLoadDataCompletedNotify(DownLoadMoreFavDataCompleted));
        }

        private void DownLoadMoreFavDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            // Every paging flag is cleared regardless of e.State, so a failed page fetch lets the
            // next scroll stop try again.
            MoreProgressBarIsVisible = false;
            m_bFavDataReqing = false;
            m_bIsFavDataMore = false;
            ProgressIndicatorIsVisible = false;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 lets the same item be tapped again; the reset raises
            // this event again with no added items, and the check ignores it.
            if (e.AddedItems.Count > 0)
            {
                FavVodItem favVodItem = (sender as ListBox).SelectedItem as FavVodItem;
                VodItem currentVodItem = new VodItem(favVodItem);
                ComMethod.PlayVodItem(currentVodItem);
                listbox_Fav.SelectedIndex = -1;
            }
        }

        private void DelMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Deleting while a request runs is refused with a wait prompt.
            if (m_bFavDataReqing)
            {
                ComMethod.ShowWaitPrompt();
                return;
            }

            MenuItem menuItem = sender as MenuItem;

            FavVodItem favVodItem = menuItem.DataContext as FavVodItem;

            // The record is deleted by Id through CommCenter, then the delete-all button is
            // re-evaluated against the new count.
            CommCenter.Instance.DelFavoritesRecord(favVodItem.Id);
            DelAllBtnIsEnabled();
        }

        private void DelAll_Click(object sender, EventArgs e)
        {
            if (m_bFavDataReqing)
            {
                ComMethod.ShowWaitPrompt();
                return;
            }

            // Only an OK answer deletes; Cancel leaves the data and the button unchanged.
            MessageBoxResult result = MessageBox.Show("确定要删除全部收藏数据吗？", "我的收藏", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                CommCenter.Instance.DelAllFavoritesRecord();
                DelAllBtnIsEnabled();
            }
        }

        private void DelAllBtnIsEnabled()
        {
            // Buttons[0] is taken to be the delete-all button; it is enabled only while the model
            // holds at least one item.
            if (CommCenter.Instance.GetFavDataModel().ExpVodItems.Count > 0)
            {
                ApplicationBarIconButton btn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                btn.IsEnabled = true;
            }
            else
            {
                ApplicationBarIconButton btn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                btn.IsEnabled = false;
            }
        }

        private void Scroll_Loaded(object sender, RoutedEventArgs e)
        {
            m_ScrollViewer = sender as ScrollViewer;

            // Restoration happens here because the list's ScrollViewer exists only once its
            // template has loaded.
            if (m_bIsTombstone)
            {
                ResumeListBoxPos();
            }

            // The ScrollViewer's first visual child carries the "ScrollStates" group; the handler
            // is removed before it is added so repeated Loaded events do not attach it twice.
            FrameworkElement element = VisualTreeHelper.GetChild((sender as ScrollViewer), 0) as FrameworkElement;
            if (element != null)
            {
                VisualStateGroup group = ComMethod.FindVisualState(element, "ScrollStates");
                group.CurrentStateChanged -= visStateGroup_CurStateChanged;
                group.CurrentStateChanged += visStateGroup_CurStateChanged;
            }
        }

        private void visStateGroup_CurStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            string stateName = e.NewState.Name;

            if (stateName == "NotScrolling")
            {
                // For example, extent 3000, offset 1900 and viewport 800 give a remaining height
                // of 1100 against a threshold of 1200, so more data is requested; the remaining
                // height includes the visible viewport.
                double remainingHeight = m_ScrollViewer.ExtentHeight - m_ScrollViewer.VerticalOffset;
                double threshold = m_ScrollViewer.ViewportHeight * 1.5;

                if (remainingHeight <= threshold)
                {
                    GetMoreData();
                }
            }
        }

        private void PlayMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;

            FavVodItem favVodItem = menuItem.DataContext as FavVodItem;

            // The favorite is wrapped in a VodItem before playback, the same path that a list tap
            // takes.
            VodItem currentVodItem = new VodItem(favVodItem);
            ComMethod.PlayVodItem(currentVodItem);
        }

        private void ShareMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Sharing goes ahead only once a share account is bound; otherwise the user is
            // prompted to bind one.
            if (ShareManager.Instance.HasBind())
            {
                MenuItem menuItem = sender as MenuItem;

                FavVodItem favVodItem = menuItem.DataContext as FavVodItem;

                VodItem item = new VodItem(favVodItem);

                ComMethod.ShareVod(item);
            }
            else
            {
                ComMethod.ShowShareBindPrompt();
            }
        }

        private void CustomProIndicator_Loaded(object sender, RoutedEventArgs e)
        {
            BRIVITRO.UserWP7Control.CustomProIndicator indicator
            = sender as BRIVITRO.UserWP7Control.CustomProIndicator;

            // The paging indicator sits inside the list's template, so its binding is attached
            // when it loads rather than in FavPage_Loaded.
            Binding visibilityBinding = new Binding("MoreProgressBarIsVisible") { Source = this };
            BindingOperations.SetBinding(indicator, BRIVITRO.UserWP7Control.CustomProIndicator.IsVisibleProperty, visibilityBinding);
        }

        private void Retry_GetData(object sender, RoutedEventArgs e)
        {
            // The error bar is hidden before retrying; a new failure shows it again through
            // DownLoadLFavDataCompleted.
            FavErrorBarIsVisible = Visibility.Collapsed;
            ReqData();
        }
        private void ResetDataBase(object sender, RoutedEventArgs e)
        {
            // Delegates the reset to ComMethod; the page's own state is left untouched here.
            ComMethod.ResetDataBase();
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
    }
}

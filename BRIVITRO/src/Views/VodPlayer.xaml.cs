/*
 * Plays a video-on-demand item in a Windows Phone page. On a fresh navigation it asks CommCenter
 * for the item's play URL through a WebAyncCommand, and when that completes the MediaElement
 * vodplayer plays the VOD URL model's current URL. Three visibility dependency properties drive
 * the wait box, error bar and content panel through bindings made in Loaded, and two image
 * properties hold the play/pause and full/normal icons, which also serve as state. Leaving the
 * page other than by Back saves the command, item and position in page State, and a rebuilt page
 * restores them, with MeidaOpened seeking back to the saved position. A 500 ms timer mirrors
 * position into the slider and time text, and a 5 s timer hides the control bar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using CustomControl;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using BRIVITRO.UserWP7Control;

using System.Windows.Threading;

namespace BRIVITRO.Views
{
    public partial class VodpPlayer : PhoneApplicationPage
    {
        /// <summary>
        /// Default Collapsed; made Visible while the URL request runs or the media is opening or
        /// buffering, and bound to WaitBox in VodPage_Loaded.
        /// </summary>
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty =
            DependencyProperty.Register("ProgressIndicatorIsVisible", typeof(Visibility), 
                typeof (VodpPlayer), new PropertyMetadata(Visibility.Collapsed));
        public Visibility ProgressIndicatorIsVisible
        {
            get { return (Visibility)GetValue(ProgressIndicatorIsVisibleProperty); }
            set { SetValue(ProgressIndicatorIsVisibleProperty, value); }
        }

        /// <summary>
        /// Made Visible when the URL request fails, either in DownLoadVodUrlCompleted or in
        /// Tombstone_process when the model is in Error; TryClick collapses it again before
        /// retrying.
        /// </summary>
        public static readonly DependencyProperty ErrorBarIsVisibleProperty =
            DependencyProperty.Register("ErrorBarIsVisible", typeof(Visibility), 
                typeof(VodpPlayer), new PropertyMetadata(Visibility.Collapsed));
        public Visibility ErrorBarIsVisible
        {
            get { return (Visibility)GetValue(ErrorBarIsVisibleProperty); }
            set { SetValue(ErrorBarIsVisibleProperty, value); }
        }

        /// <summary>
        /// Default Visible and bound to ContentPanel; set Visible again after a successful request
        /// and when playback moves on to the next URL.
        /// </summary>
        public static readonly DependencyProperty MediaElementIsVisibleProperty =
            DependencyProperty.Register("MediaElementIsVisible", typeof(Visibility), 
                typeof(VodpPlayer), new PropertyMetadata(Visibility.Visible));
        public Visibility MediaElementIsVisible
        {
            get { return (Visibility)GetValue(MediaElementIsVisibleProperty); }
            set { SetValue(MediaElementIsVisibleProperty, value); }
        }

        /// <summary>
        /// Set true only when OnNavigatedTo meets a fresh instance reached by Back, which is how a
        /// page rebuilt after tombstoning shows up.
        /// </summary>
        bool m_bIsTombstone;            //tombstone，为了保存页面状态处理横竖屏切换     

        /// <summary>
        /// Keys into the page State dictionary. SaveTempData writes all three keys; ResumeTempData
        /// reads and removes the command and the item; MeidaOpened reads and removes the position.
        /// </summary>
        private static readonly string m_sReqCommandKey = "ReqVodUrlCommand";
        private static readonly string m_sCurVodItemKey = "CurPlayVodItem";
        private static readonly string m_sMediaPositionKey = "MediaPosition";
        /// <summary>
        /// Created lazily by ReqVodUrl and reused on retries, so DownLoadVodUrlCompleted is
        /// attached only once per page instance.
        /// </summary>
        private CommandInterface m_ReqCommand;
        private VodItem m_VodItem;              //保存外部来的url
        /// <summary>
        /// Changed only by the storyboard Completed handlers, so it reflects the bar after its
        /// animation has finished, not when the animation starts.
        /// </summary>
        private bool bIsControlBarShow;
        /// <summary>
        /// PlayOrPause_Click compares MediaStatusImage to PlayIcon by reference, so the shown icon
        /// doubles as the paused/playing state.
        /// </summary>
        private static readonly ImageSource PlayIcon = new BitmapImage(
            new Uri("../images/icons/play.png", UriKind.RelativeOrAbsolute));
        private static readonly ImageSource PauseIcon = new BitmapImage(
            new Uri("../images/icons/pause.png", UriKind.RelativeOrAbsolute));

        public static readonly DependencyProperty MediaStatusImageProperty =
            DependencyProperty.Register("MediaStatusImage", typeof (ImageSource), typeof (VodpPlayer),
                                        new PropertyMetadata(PlayIcon));

        public ImageSource MediaStatusImage
        {
            get { return (ImageSource)GetValue(MediaStatusImageProperty); }
            set { SetValue(MediaStatusImageProperty, value); }
        }

        /// <summary>
        /// The icon shows the action the button would take next: FullIcon while the view is normal,
        /// NormalIcon while it is full screen.
        /// </summary>
        private static readonly ImageSource FullIcon = new BitmapImage(
            new Uri("../images/icons/full.png", UriKind.RelativeOrAbsolute));
        private static readonly ImageSource NormalIcon = new BitmapImage(
            new Uri("../images/icons/normal.png", UriKind.RelativeOrAbsolute));

        public static readonly DependencyProperty MediaScreenImageProperty =
            DependencyProperty.Register("MediaScreenImage", typeof (ImageSource), typeof (VodpPlayer),
                                        new PropertyMetadata(FullIcon));

        public ImageSource MediaScreenImage
        {
            get { return (ImageSource) GetValue(MediaScreenImageProperty); }
            set { SetValue(MediaScreenImageProperty, value); }
        }

        
        /// <summary>
        /// True from MeidaOpened until the media ends or fails; btndown ignores taps while it is
        /// false.
        /// </summary>
        private bool bIsMediaOpen;
        
        /// <summary>
        /// Created once in init_BarTimer on the first MeidaOpened; until then resetBarTimer does
        /// nothing.
        /// </summary>
        private DispatcherTimer m_BarTimer;   //hide bar    
        private DispatcherTimer m_MediaTimer;

        private bool bIsDown;
        /// <summary>
        /// Set by the media timer just before it writes SliderBar.Value, so that
        /// SliderValue_Changed skips the seek for that update.
        /// </summary>
        private bool m_bIsSetByMediaTimer;

        /// <summary>
        /// True only until the first OnNavigatedTo. The constructor runs again after tombstoning,
        /// so true together with a Back navigation means saved state must be restored.
        /// </summary>
        private bool isNewInstance = true;

        public VodpPlayer()
        {
            InitializeComponent();
            Loaded += VodPage_Loaded;
            // Setting LayoutRoot's DataContext to the page lets bindings in the layout resolve
            // against these dependency properties.
            LayoutRoot.DataContext = this;
        }

        //析构函数
        ~VodpPlayer()
        {
        }

        /// <summary>
        /// Three cases: a new instance reached by New starts fresh with the item from DataContext;
        /// a new instance reached by Back restores State; any other case is the same instance
        /// returning, so it reloads the current URL and restarts the timers.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (isNewInstance && e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                //第一次初始化
                m_bIsTombstone = false;
                m_VodItem = this.DataContext as VodItem;

                // The URL request reads m_VodItem.VodUrl, so the item must be set before this
                // call.
                ReqVodUrl();
            }
            else if (isNewInstance && e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                //tombstone状态
                m_bIsTombstone = true;
                ResumeTempData();

                Tombstone_process();
            }
            else
            {
                //resume case
                m_bIsTombstone = false;

                // Setting Source makes the media open again, and MeidaOpened then runs a second
                // time for this instance.
                string plyUrl = CommCenter.Instance.GetVodUrlModel().GetCurUrl();
                if (plyUrl != null)
                     vodplayer.Source = new Uri(plyUrl);     
                // OnNavigatedFrom stopped the timers; they run again while the page shows.
                if (m_MediaTimer != null)
                    m_MediaTimer.Start();
                resetBarTimer();
            }
            isNewInstance = false;
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

          
            // Leaving by Back means the page is being left for good, so playback stops and any
            // pending URL request is cancelled. Any other departure saves the command, position
            // and item into State so they can be restored later. Either way the media and bar
            // timers stop.
            if (m_MediaTimer != null)
                m_MediaTimer.Stop();
            if (m_BarTimer != null)
                m_BarTimer.Stop();
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                //横竖屏状态下视屏播放停止,视频无状态播放只能当前url; 当应用程序重新激活的时候,重新请求数据
                vodplayer.Stop();    
                // Back means the page is being left, so any URL request still pending in the model
                // is dropped.
                CommCenter.Instance.GetVodUrlModel().CancelWorking();
            }
            else
            {
                // SaveTempData must run before Source is cleared below, because it reads
                // vodplayer.Position.
                SaveTempData();    

                vodplayer.Stop();
                // With Source cleared, the resume branch of OnNavigatedTo must set it again from
                // GetCurUrl.
                vodplayer.Source = null;    
            }
        }

        #region 页面加载 定位 数据请求处理
        /// <summary>
        /// The title is set only when an item is known; the three visibility bindings use this page
        /// as Source regardless of DataContext.
        /// </summary>
        void VodPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_VodItem != null)
            {
                MedieTitle.Text = m_VodItem.Name;
            }

            Binding waitBoxBinding = new Binding("ProgressIndicatorIsVisible") { Source = this };
            BindingOperations.SetBinding(WaitBox, Grid.VisibilityProperty, waitBoxBinding);

            Binding errorBarBinding = new Binding("ErrorBarIsVisible") { Source = this };
            BindingOperations.SetBinding(VodUrlErrorBar, Grid.VisibilityProperty, errorBarBinding);

            Binding contentBinding = new Binding("MediaElementIsVisible") { Source = this };
            BindingOperations.SetBinding(ContentPanel, Grid.VisibilityProperty, contentBinding);
        }

        private void SaveTempData()
        {
            State[m_sReqCommandKey] = m_ReqCommand;
            TimeSpan ts = vodplayer.Position;
            ts.ToString();
            // The position is stored as a string of ticks and parsed back with Int64.Parse in
            // MeidaOpened; for example 90 s becomes "900000000".
            State[m_sMediaPositionKey] = vodplayer.Position.Ticks.ToString();
            State[m_sCurVodItemKey] = m_VodItem;
            vodplayer.Stop();
        }

        /// <summary>
        /// The command is cast to WebAyncCommand and given this instance's DownLoadVodUrlCompleted,
        /// so a completion is handled by the new page. The position key is left in place for
        /// MeidaOpened.
        /// </summary>
        private void ResumeTempData()
        {
            if (State.ContainsKey(m_sReqCommandKey))
            {
                m_ReqCommand = State[m_sReqCommandKey] as WebAyncCommand;
                if (m_ReqCommand != null)
                {
                    m_ReqCommand.CompletedHandler += DownLoadVodUrlCompleted;
                }
                State.Remove(m_sReqCommandKey);
            }

            if (State.ContainsKey(m_sCurVodItemKey))
            {
                m_VodItem = State[m_sCurVodItemKey] as VodItem;
                State.Remove(m_sCurVodItemKey);
            }
        }

        /// <summary>
        /// An unfinished request is issued again. Otherwise the model's state decides: on Error the
        /// error bar is shown, and otherwise the current URL is loaded and the buttons are updated.
        /// </summary>
        private void Tombstone_process()    //横竖屏切换..重新请求数据
        {
            if (m_ReqCommand != null && !m_ReqCommand.IsCompleted)
            {
                ReqVodUrl();
                return;
            }

            if (CommCenter.Instance.GetVodUrlModel().ModelState == DataModelState.Error)
            {
                ErrorBarIsVisible = Visibility.Visible;
                ShowErrorBar(CommCenter.Instance.GetVodUrlModel().ErrorCode);
            }
            else
            {
                string plyUrl = CommCenter.Instance.GetVodUrlModel().GetCurUrl();
                if (plyUrl != null)
                    vodplayer.Source = new Uri(plyUrl);    

                UpdatePreNextIsEnabled();
            }       
        }

        //数据请求相关
        private void ReqVodUrl()
        {
            if (m_ReqCommand == null)
            {
                m_ReqCommand = new WebAyncCommand();
                m_ReqCommand.CompletedHandler += DownLoadVodUrlCompleted;
            }
            // DoWork is given ReqVodUrl_Imp, which receives a completion callback and passes it to
            // CommCenter.ReqVodUrlSource along with the item's VodUrl.
            m_ReqCommand.DoWork(ReqVodUrl_Imp);
        }

        private void ReqVodUrl_Imp(DownLoadDataCompletedNotify CompletedHandler)
        {
            // The wait box is shown before the request starts and is hidden in
            // DownLoadVodUrlCompleted on either outcome.
            ProgressIndicatorIsVisible = Visibility.Visible;
            CommCenter.Instance.ReqVodUrlSource(m_VodItem.VodUrl, CompletedHandler);
        }

        /// <summary>
        /// On success the media is pointed at the model's current URL and the prev/next buttons are
        /// updated. On failure the error bar is shown with App.ErrorString.
        /// </summary>
        private void DownLoadVodUrlCompleted(object sender, CustomCompletedEventArgs e)
        {
            if (e.State == CompletedState.ReqSuccessed)
            {
                MediaElementIsVisible = Visibility.Visible;
                vodplayer.Source = new Uri(CommCenter.Instance.GetVodUrlModel().GetCurUrl());
                UpdatePreNextIsEnabled();
            }
            else
            {
                ErrorBarIsVisible = Visibility.Visible;
                ShowErrorBar(e.ErrorCode);
            }

            // Collapsing it here can be undone at once by MediaState_Changed if the new source
            // goes into Opening or Buffering.
            ProgressIndicatorIsVisible = Visibility.Collapsed;
        }

        private void ShowErrorBar(ModelErrorCode code)
        {
            VodUrlErrorBar.SubText = App.ErrorString;
        }

        /// <summary>
        /// Hides the error bar and repeats the request through the existing command.
        /// </summary>
        private void TryClick(object sender, RoutedEventArgs e)
        {
            ErrorBarIsVisible = Visibility.Collapsed;
            ReqVodUrl();
        }
        #endregion

        #region 播放界面控件处理

        private void PlayOrPause_Click(object sender, RoutedEventArgs e)
        {
            // Any icon other than PlayIcon means playback is running, so the tap pauses it.
            if (MediaStatusImage != PlayIcon)
            {
                vodplayer.Pause();
                MediaStatusImage = PlayIcon;
            }
            else
            {
                // After a failure the media is closed, so play opens the current URL again.
                string plyUrl = CommCenter.Instance.GetVodUrlModel().GetCurUrl();
                // A Closed media element with a known URL gets the URL reassigned so that it opens
                // again; in any other state Play resumes.
                if (vodplayer.CurrentState == MediaElementState.Closed && plyUrl != null)
                    vodplayer.Source = new Uri(plyUrl);
                else
                    vodplayer.Play();
                MediaStatusImage = PauseIcon;
            }
            resetBarTimer();
        }

        private void ScreenControl_Click(object sender, RoutedEventArgs e)
        {
            // The icon is toggled first and the view then follows the new icon. For example, from
            // FullIcon the icon becomes NormalIcon and FullScreenStoryboard begins.
            MediaScreenImage = MediaScreenImage != FullIcon ? FullIcon : NormalIcon;
            if (MediaScreenImage != FullIcon)
            {
                NormalScreenStoryboard.Stop();
                FullScreenStoryboard.Begin();
            }
            else
            {
                FullScreenStoryboard.Stop();
                NormalScreenStoryboard.Begin();
            }
            resetBarTimer();
        }

        /// <summary>
        /// A tap toggles the control bar, but only once media is open, and it restarts the hide
        /// countdown.
        /// </summary>
        private void btndown(object sender, MouseButtonEventArgs e)
        {
            if (!bIsMediaOpen)
            {
                return;
            }

            if (bIsControlBarShow)
            {
                HideBarStoryboard.Begin();
            }
            else
            {
                ShowBarStoryboard.Begin();
            }
            resetBarTimer();
        }

        /// <summary>
        /// Runs when ShowBarStoryboard finishes, so the flag turns true only after the bar is fully
        /// shown.
        /// </summary>
        private void ShowBarCompleted(object sender, EventArgs e)
        {
            bIsControlBarShow = true;
            if (m_BarTimer == null)
            {
                resetBarTimer();
            }
        }

        private void HideBarCompleted(object sender, EventArgs e)
        {
            bIsControlBarShow = false;
        }

        /// <summary>
        /// Builds the timer once with a 5000 ms interval. Each tick hides the bar if it is shown,
        /// and because resetBarTimer restarts the count, the bar hides 5 s after the last
        /// interaction.
        /// </summary>
        private void init_BarTimer()
        {
            if (m_BarTimer == null)
            {
                m_BarTimer = new DispatcherTimer();
                m_BarTimer.Interval = TimeSpan.FromMilliseconds(5000);
                m_BarTimer.Tick += (s, e) =>
                {
                    if (bIsControlBarShow)
                        HideBarStoryboard.Begin();
                };
                m_BarTimer.Start();
            }
        }

        private void init_MediaTimer()
        {
            if (m_MediaTimer != null)
                return;
            m_MediaTimer = new DispatcherTimer();
            m_MediaTimer.Interval = TimeSpan.FromMilliseconds(500);
            // Each tick writes the position in seconds into the slider and formats position and
            // duration as hh:mm:ss; for example 1:02:05 of 1:30:00 shows "01:02:05/01:30:00".
            m_MediaTimer.Tick += (s, e) =>
            {
                
                // Set the flag before writing SliderBar.Value so SliderValue_Changed can tell this
                // update from a drag; an unchanged value raises no change, so it sets no flag.
                double value = vodplayer.Position.TotalSeconds;
                m_bIsSetByMediaTimer = SliderBar.Value != value;
                SliderBar.Value = value;
                string csPosition = vodplayer.Position.Hours.ToString("D2") + ":"
                                    + vodplayer.Position.Minutes.ToString("D2") + ":"
                                    + vodplayer.Position.Seconds.ToString("D2");
                TimeSpan ts = vodplayer.NaturalDuration.TimeSpan;
                string csDuration = ts.Hours.ToString("D2") + ":" + ts.Minutes.ToString("D2") + ":" + ts.Seconds.ToString("D2");
                TimeText.Text = csPosition + "/" + csDuration;
            };
            m_MediaTimer.Start();
        }

        /// <summary>
        /// Stop followed by Start restarts the interval from zero, which postpones the next hide
        /// tick.
        /// </summary>
        private void resetBarTimer()
        {
            if (m_BarTimer != null)
            {
                m_BarTimer.Stop();
                m_BarTimer.Start();
            }
        }

        #region MeidaEvent
        /// <summary>
        /// The slider works in seconds, so its Maximum is the total duration in seconds. The
        /// starting Value is taken from Position.Seconds, the seconds component only.
        /// </summary>
        private void MeidaOpened(object sender, RoutedEventArgs e)
        {
            SliderBar.Maximum = vodplayer.NaturalDuration.TimeSpan.TotalSeconds;
            SliderBar.Value = vodplayer.Position.Seconds;
            init_MediaTimer();

            ProgressIndicatorIsVisible = Visibility.Collapsed;

            // A position saved before the page was left is applied here, once the media is open,
            // and then removed so that later opens do not seek to it again.
            if (State.ContainsKey(m_sMediaPositionKey))
            {
                TimeSpan ts = new TimeSpan(Int64.Parse(State[m_sMediaPositionKey].ToString()));
                vodplayer.Position = ts;
                State.Remove(m_sMediaPositionKey);
            }

            MediaStatusImage = PauseIcon;

            // The bar appears on every open; the hide timer exists only from the first open
            // onward.
            if (!bIsControlBarShow)
            {
                ShowBarStoryboard.Begin();
                resetBarTimer();
            }

            bIsMediaOpen = true;

            // Creates and starts the bar timer on the first open; on later opens it does nothing.
            init_BarTimer();
        }
        /// <summary>
        /// When a video ends the next URL from the model plays, with the wait box shown while it
        /// loads. If there is no next URL the play icon and bar are shown and the page navigates
        /// back when it can.
        /// </summary>
        private void MeidaEnded(object sender, RoutedEventArgs e)
        {
            bIsMediaOpen = false;

            string plyUrl = CommCenter.Instance.GetVodUrlModel().GetNextUrl();

            if (plyUrl != null)
            {
                ProgressIndicatorIsVisible = Visibility.Visible;
                MediaElementIsVisible = Visibility.Visible;
                vodplayer.Source = new Uri(plyUrl);
            }
            else
            {
                MediaStatusImage = PlayIcon;
                ShowBarStoryboard.Begin();

                if (NavigationService.CanGoBack) NavigationService.GoBack();
            }

            UpdatePreNextIsEnabled();
        }
        /// <summary>
        /// Shows the play icon and says so; the play button then reloads the same URL
        /// (PlayOrPause_Click), which reopens the media and raises MeidaOpened again.
        /// </summary>
        private void MeidaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // Clearing bIsMediaOpen makes taps on the video ignored until the media opens again.
            bIsMediaOpen = false;
            MediaStatusImage = PlayIcon;
            ProgressIndicatorIsVisible = Visibility.Collapsed;

            MessageBox.Show("视频播放失败，点击播放按钮重试播放。");
        }
        #endregion
        #endregion

        #region Slider滚动条处理函数
        /// <summary>
        /// Changes flagged by the media timer are skipped. Any other change seeks: playback pauses,
        /// the position is set to the slider value in seconds, and playback resumes.
        /// </summary>
        private void SliderValue_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_bIsSetByMediaTimer)
            {
                m_bIsSetByMediaTimer = false;
                return;
            }

            {
                if (vodplayer.CanSeek)
                {
                    vodplayer.Pause();
                    vodplayer.Position = TimeSpan.FromSeconds(e.NewValue);
                    vodplayer.Play();
                    bIsDown = false;
                    m_MediaTimer.Start();
                }
            }
        }

        /// <summary>
        /// Ends a manipulation by restarting the bar's hide countdown.
        /// </summary>
        private void MCompl(object sender, ManipulationCompletedEventArgs e)
        {
            resetBarTimer();
        }
        #endregion

        #region 影片状态显示

        /// <summary>
        /// Opening and Buffering show the wait box with a loading message, and Playing, Paused and
        /// Stopped hide it. Other states leave it unchanged.
        /// </summary>
        private void MediaState_Changed(object sender, RoutedEventArgs e)
        {
            switch (vodplayer.CurrentState)
            {
                case System.Windows.Media.MediaElementState.Opening:
                    WaitBoxText.Text = "正在加载数据...";
                    ProgressIndicatorIsVisible = Visibility.Visible;
                    break;
                case System.Windows.Media.MediaElementState.Buffering:
                    WaitBoxText.Text = "正在加载数据...";
                    ProgressIndicatorIsVisible = Visibility.Visible;
                    break;
                case System.Windows.Media.MediaElementState.Playing:
                    ProgressIndicatorIsVisible = Visibility.Collapsed;
                    break;
                case System.Windows.Media.MediaElementState.Paused:
                    ProgressIndicatorIsVisible = Visibility.Collapsed;
                    break;
                case System.Windows.Media.MediaElementState.Stopped:
                    ProgressIndicatorIsVisible = Visibility.Collapsed;
                    break;
            }
        }

        private void DlProgressChanged(object sender, RoutedEventArgs e)
        {
            // DownloadProgress runs from 0 to 1, so scaling it by Maximum gives the buffered point
            // in seconds; for example 0.25 of 600 gives 150.
            SliderBar.CacheValue = vodplayer.DownloadProgress * SliderBar.Maximum;
        }
        #endregion

        #region 视频切换
        /// <summary>
        /// The model supplies the previous URL. When it returns null the source stays unchanged,
        /// and the buttons are refreshed either way.
        /// </summary>
        private void PrevVod_Click(object sender, RoutedEventArgs e)
        {
            resetBarTimer();

            string plyUrl = CommCenter.Instance.GetVodUrlModel().GetPrevUrl();
            if (plyUrl != null)
                vodplayer.Source = new Uri(plyUrl);

            UpdatePreNextIsEnabled();
        }

        /// <summary>
        /// Same as PrevVod_Click, but it moves to the model's next URL.
        /// </summary>
        private void NextVod_Click(object sender, RoutedEventArgs e)
        {
            resetBarTimer();

            string plyUrl = CommCenter.Instance.GetVodUrlModel().GetNextUrl();
            if (plyUrl != null)
                vodplayer.Source = new Uri(plyUrl);

            UpdatePreNextIsEnabled();
        }

        /// <summary>
        /// Enables each button only while the model reports a previous or next entry.
        /// </summary>
        private void UpdatePreNextIsEnabled()
        {
            PrevVod.IsEnabled = CommCenter.Instance.GetVodUrlModel().HasPrev();
            NextVod.IsEnabled = CommCenter.Instance.GetVodUrlModel().HasNext();
        }
        #endregion
    }
}

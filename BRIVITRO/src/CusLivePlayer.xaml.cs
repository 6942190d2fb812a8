/*
 * Plays a live channel stream in a Smooth Streaming player built in code, and handles first
 * visits, returns to a live page and restores after tombstoning. OnNavigatedTo recreates the
 * player on every visit and classifies the navigation. The first LayoutUpdated that follows does
 * the one-time start for a new instance: it plays the channel from DataContext or requests it by
 * name through a WebAyncCommand and CommCenter. DownLoadDataCompleted then either plays the result
 * or shows the error bar. Leaving forward pauses the player and saves the command, channel and
 * name into page State, which ResumeTempData and Tombstone_ReState read back. Three dependency
 * properties, bound in code, drive the wait box, the error bar and the player's opacity.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Windows.Data;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using BRIVITRO.UserWP7Control;
using Microsoft.SilverlightMediaFramework.Core.Media;

using System.Windows.Media;
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;

namespace BRIVITRO
{
    public partial class CusLivePlayer : PhoneApplicationPage
    {
        #region Attribute
        /// <summary>
        /// Stays true until the first layout pass after navigation has run the start work. A page
        /// rebuilt after tombstoning is also a fresh instance with this flag set, which is how a
        /// Back navigation with it true is read as a restore.
        /// </summary>
        private bool isNewInstance = true;
        private string m_sChannelName = "";
        /// <summary>
        /// Set by OnNavigatedTo and cleared in Page_LayoutUpdated, so only the layout pass right
        /// after a navigation of a new instance acts.
        /// </summary>
        private bool _onNavigatedToCalled;
        private bool m_bIsTombstone;
        /// <summary>
        /// Keys of the page State dictionary, written by SaveTempData and read and removed by
        /// ResumeTempData.
        /// </summary>
        private static readonly string m_sChannelItemKey = "LivePageChannelItem";
        private static readonly string m_sCuChannelNameKey = "CurChannelName";
        private static readonly string m_sReqCommandKey = "ReqChannelItemCommand";
        private ChannelItem m_ChannelItem = null;
        private SMFPlayer Smfplayer;
        private CommandInterface m_ReqCommand = null;
        #endregion
        #region DependencyProperty
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty =
            DependencyProperty.Register("ProgressIndicatorIsVisible",
            typeof(Visibility), typeof(CusLivePlayer), new PropertyMetadata(Visibility.Collapsed));
        public Visibility ProgressIndicatorIsVisible
        {
            get{ return (Visibility)GetValue(ProgressIndicatorIsVisibleProperty); }
            set{ SetValue(ProgressIndicatorIsVisibleProperty,value); }
        }
        public static readonly DependencyProperty ErrorBarIsVisibleProperty =
            DependencyProperty.Register("ErrorBarIsVisible",
            typeof(Visibility), typeof(CusLivePlayer), new PropertyMetadata(Visibility.Collapsed));
        public Visibility ErrorBarIsVisible
        {
            get { return (Visibility)GetValue(ErrorBarIsVisibleProperty); }
            set { SetValue(ErrorBarIsVisibleProperty, value); }
        }

        /// <summary>
        /// Drives the player's Opacity rather than its Visibility. The default 0 keeps the player
        /// invisible until play or a successful request sets it to 1.
        /// </summary>
        public static readonly DependencyProperty SMFPlayerIsVisibleProperty =
            DependencyProperty.Register("SMFPlayerIsVisible",
            typeof(double), typeof(CusLivePlayer), new PropertyMetadata(0.0));
        public double SMFPlayerIsVisible
        {
            get { return (double)GetValue(SMFPlayerIsVisibleProperty); }
            set { SetValue(SMFPlayerIsVisibleProperty, value); }
        }
        #endregion
#region Constructor
        public CusLivePlayer()
        {
            InitializeComponent();
            // LayoutUpdated fires on every layout pass, so the handler guards itself with the two
            // flags.
            LayoutUpdated += Page_LayoutUpdated;
        }
#endregion
#region PhoneApplicationPage
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The player is rebuilt before the navigation mode is examined, so the replay branch
            // below plays into the new, empty player.
            AddSMFPlayer();
            // New on a fresh instance is a first visit. Back on a fresh instance means the process
            // was restored. Any other case is a surviving instance, which replays its channel here
            // because no layout start will run for it.
            if (isNewInstance && e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                m_bIsTombstone = false;
            }
            else if (isNewInstance && e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                m_bIsTombstone = true;
            }
            else
            {
                if (m_ChannelItem != null)
                {
                    play();
                    Smfplayer.Play();
                }
                m_bIsTombstone = false;
            }
            _onNavigatedToCalled = true;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Back leaves the page for good, so the player is disposed. Any other departure may
            // return, so playback pauses and the fields are saved for a possible tombstone.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                Smfplayer.Dispose();
            }
            else
            {
                Smfplayer.Pause();
                SaveTempData();
            }
        }
#endregion
#region On Event
        private void Page_LayoutUpdated(object sender, EventArgs e)
        {
            if (_onNavigatedToCalled && isNewInstance)
            {
                if (isNewInstance && !m_bIsTombstone)
                {
                    InitBind();
                    // A ChannelItem passed as DataContext without a "DefaultTitle" plays at once.
                    // Otherwise the channel is fetched by the "DefaultTitle" query value, and a
                    // missing key throws from the indexer. A DataContext inherited from the root
                    // (an item handed to an earlier page) is not taken for the named channel.
                    if (this.DataContext is ChannelItem && !NavigationContext.QueryString.ContainsKey("DefaultTitle"))
                    {
                        m_ChannelItem = this.DataContext as ChannelItem;
                        play();
                    }
                    else
                    {
                        string sTitle = NavigationContext.QueryString["DefaultTitle"];
                        if(sTitle != null)
                        {
                            m_sChannelName = sTitle;
                        }
                        ReqChannelItem();
                    }
                }
                else if (isNewInstance && m_bIsTombstone)
                {
                    // Fields are restored first, so Tombstone_ReState sees the saved command and
                    // channel.
                    ResumeTempData();
                    InitBind();
                    Tombstone_ReState();
                }
                // Clearing both flags makes every later layout pass a no-op. A later return to
                // this instance then goes through the replay branch of OnNavigatedTo.
                _onNavigatedToCalled = false;
                isNewInstance = false;
            }
        }
#endregion
#region SMFPlayer Engine
        private void AddSMFPlayer()
        {
            // A page reached again keeps its instance, so the player of the last visit is
            // released before the new one is added.
            if (Smfplayer != null)
            {
                Smfplayer.Dispose();
                LayoutRoot.Children.Remove(Smfplayer);
            }
            Smfplayer = new SMFPlayer();

            // Opacity follows SMFPlayerIsVisible, so setting that property to 0 or 1 hides or
            // shows the player.
            Binding viewBinding = new Binding("SMFPlayerIsVisible");
            viewBinding.Source = this;
            BindingOperations.SetBinding(Smfplayer, SMFPlayer.OpacityProperty, viewBinding);

            // The style comes from page resources. A missing key leaves null because of the as
            // cast.
            Smfplayer.Style = this.Resources["SMFPlayerTemplate"] as Style;
            Smfplayer.VolumeLevel = 1d;
            Smfplayer.PlayStateChanged += PlayStateChanged;
            Smfplayer.MediaOpened += MediaOpened;
            Smfplayer.MediaFailed += MediaFailed;
            LayoutRoot.Children.Add(Smfplayer);
        }

        /// <summary>
        /// Only Opening shows the wait box with its text. The other listed states hide it, and
        /// states not listed leave it as it is.
        /// </summary>
        private void PlayStateChanged(object sender, CustomEventArgs<MediaPluginState> e)
        {
            switch (e.Value)
            {
                case MediaPluginState.Opening:
                    WaitBoxText.Text = "正在打开直播流...";
                    ProgressIndicatorIsVisible = Visibility.Visible;
                    break;
                case MediaPluginState.Buffering:
                    ProgressIndicatorIsVisible = Visibility.Collapsed;
                    break;
                case MediaPluginState.Playing:
                    ProgressIndicatorIsVisible = Visibility.Collapsed;
                    break;
                case MediaPluginState.Paused:
                    ProgressIndicatorIsVisible = Visibility.Collapsed;
                    break;
                case MediaPluginState.Stopped:
                    ProgressIndicatorIsVisible = Visibility.Collapsed;
                    break;
            }
        }
        /// <summary>
        /// Hides the wait box and shows a message box. The error bar and the player opacity are
        /// left unchanged.
        /// </summary>
        private void MediaFailed(object sender, CustomEventArgs<Exception> e)
        {
            ProgressIndicatorIsVisible = Visibility.Collapsed;
            MessageBox.Show("抱歉，播放直播失败，请稍候再试。");
        }
        private void MediaOpened(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Appends one adaptive-streaming item, 800x480 and stretched to fill, to the player's
        /// playlist and starts it. With m_ChannelItem null, the item gets no MediaSource. A null or
        /// non-absolute LiveUrl makes the Uri constructor throw.
        /// </summary>
        private void play()
        {
            PlaylistItem playItem = new PlaylistItem();
            playItem.VideoWidth = 800;
            playItem.VideoHeight = 480;
            playItem.VideoStretchMode = Stretch.Fill;
            playItem.DeliveryMethod = DeliveryMethods.AdaptiveStreaming;
            if (m_ChannelItem != null)
            {
                playItem.MediaSource = new Uri(m_ChannelItem.LiveUrl);
            }
            Smfplayer.Playlist.Add(playItem);
            Smfplayer.Play();
            SMFPlayerIsVisible = 1;
        }
#endregion
#region Tombstone
        /// <summary>
        /// An unfinished request is reissued. A channel already had (from the request or the
        /// DataContext) plays again, and a finished request that failed redisplays its error.
        /// </summary>
        private void Tombstone_ReState()
        {
            // The error code is read from CommCenter's shared channel request helper, that is, the
            // result of its last channel request, not from a saved value.
            if(m_ReqCommand != null && !m_ReqCommand.IsCompleted)
            {
                ReqChannelItem();
            }
            else if (m_ChannelItem != null)
            {
                play();
            }
            else if(CommCenter.Instance.GetCnelItemReqHelper().ErrorCode != ModelErrorCode.NoError)
            {
                this.ErrorBarIsVisible = Visibility.Visible;
                ShowErrorBar(CommCenter.Instance.GetCnelItemReqHelper().ErrorCode);
            }
        }
        /// <summary>
        /// Both bindings use this page as source. They are set on the first layout pass, not in the
        /// constructor.
        /// </summary>
        private void InitBind()
        {
            Binding progressBinding = new Binding("ProgressIndicatorIsVisible");
            progressBinding.Source = this;
            BindingOperations.SetBinding(WaitBox, Grid.VisibilityProperty, progressBinding);

            Binding errorBarBinding = new Binding("ErrorBarIsVisible");
            errorBarBinding.Source = this;
            BindingOperations.SetBinding(LiveErrorBar, Grid.VisibilityProperty, errorBarBinding);
        }
        private void SaveTempData()
        {
            // Page State is serialized when the app is tombstoned, so these objects must be
            // serializable for a restore to get them back.
            State[m_sReqCommandKey] = m_ReqCommand;
            State[m_sChannelItemKey] = m_ChannelItem;
            State[m_sCuChannelNameKey] = m_sChannelName;
        }
        private void ResumeTempData()
        {
            if (State.ContainsKey(m_sReqCommandKey))
            {
                // The as cast yields null for any other command type. Subscribing this instance's
                // handler lets the restored command's completion reach this page.
                m_ReqCommand = State[m_sReqCommandKey] as WebAyncCommand;
                if(m_ReqCommand != null)
                    m_ReqCommand.CompletedHandler += new DownLoadDataCompletedNotify(DownLoadDataCompleted);
                // Each key is removed after reading, so a later restore cannot pick up a stale
                // value.
                State.Remove(m_sReqCommandKey);
            }
            if (State.ContainsKey(m_sChannelItemKey))
            {
                m_ChannelItem = State[m_sChannelItemKey] as ChannelItem;
                State.Remove(m_sChannelItemKey);
            }
            if (State.ContainsKey(m_sCuChannelNameKey))
            {
                m_sChannelName = State[m_sCuChannelNameKey] as string;
                State.Remove(m_sCuChannelNameKey);
            }
        }
#endregion
#region Req
        /// <summary>
        /// One command per page instance, reused by retries and restores. DoWork receives
        /// ReqChannelItem_Imp, whose parameter is the completion delegate that method hands on to
        /// CommCenter.
        /// </summary>
        private void ReqChannelItem()
        {
            if (m_ReqCommand == null)
            {
                m_ReqCommand = new WebAyncCommand();
                m_ReqCommand.CompletedHandler += new DownLoadDataCompletedNotify(DownLoadDataCompleted);
            }
            m_ReqCommand.DoWork(ReqChannelItem_Imp);
        }
        /// <summary>
        /// Requests by m_sChannelName, which is still "" if no title was given or restored.
        /// </summary>
        private void ReqChannelItem_Imp(DownLoadDataCompletedNotify CompletedHandler)
        {
            ProgressIndicatorIsVisible = Visibility.Visible;
            CommCenter.Instance.ReqChannelItem(m_sChannelName, CompletedHandler);
        }
        /// <summary>
        /// On success the channel comes from CommCenter's shared helper, not from e. On failure the
        /// player is hidden and the error bar shows e.ErrorCode.
        /// </summary>
        private void DownLoadDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            ProgressIndicatorIsVisible = Visibility.Collapsed;
            if (e.State == CompletedState.ReqSuccessed)
            {
                SMFPlayerIsVisible = 1;
                m_ChannelItem = CommCenter.Instance.GetCnelItemReqHelper().ChannelItem;
                play();
            }
            else
            {
                SMFPlayerIsVisible = 0;
                ErrorBarIsVisible = Visibility.Visible;
                ShowErrorBar(e.ErrorCode);
            }
        }
#endregion
        /// <summary>
        /// Only NetWorkError gets the network text. Every other code, including NoError, gets the
        /// data-error text.
        /// </summary>
        private void ShowErrorBar(ModelErrorCode code)
        {
            if (code == ModelErrorCode.NetWorkError)
            {
                LiveErrorBar.SubText = "加载直播频道数据失败，原由：网络连接失败，请检查手机网络设置。";
            }
            else
            {
                LiveErrorBar.SubText = "加载直播频道数据失败，原由：数据异常。";
            }
        }
        /// <summary>
        /// Retry handler: it hides the bar and reissues the request through the same command.
        /// </summary>
        private void TryClick(object sender,RoutedEventArgs e)
        {
            ErrorBarIsVisible = Visibility.Collapsed;
            ReqChannelItem();
        }
    }
}

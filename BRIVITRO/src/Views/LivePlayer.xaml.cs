/*
 * Plays a live channel stream in a Silverlight Media Framework player on a Windows Phone page.
 * Setup is split between navigation and layout: OnNavigatedTo records how the page was reached and
 * raises a flag, and the next LayoutUpdated pass runs one-time setup. That setup either takes the
 * channel from DataContext or restores it from page State after the app was tombstoned, then binds
 * the UI and starts playback. Leaving the page disposes the player on Back and otherwise stops it
 * and saves the channel to State. Player state events drive a bound waiting indicator, and a tap
 * toggles the video between Fill and natural size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
 using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.Phone.Controls;

using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
using Microsoft.SilverlightMediaFramework.Core.Media;
using System.Diagnostics;

namespace BRIVITRO
{
    public partial class LivePlayer : PhoneApplicationPage
    {
        /// <summary>
        /// Key under which SaveTempData stores the current channel in page State and ResumeTempData
        /// reads it back.
        /// </summary>
        private static readonly string m_sChannelItemKey = "LivePageChannelItem";
        /// <summary>
        /// True when a fresh page instance is reached by Back navigation, meaning the channel must
        /// come from saved State rather than DataContext.
        /// </summary>
        bool m_bIsTombstone = false;
		#region Binding
        // Using a DependencyProperty as the backing store for ProgressIndicatorIsVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty =
            DependencyProperty.Register("ProgressIndicatorIsVisible", typeof(Visibility), typeof(LivePlayer), 
            new PropertyMetadata(Visibility.Collapsed));
        public Visibility ProgressIndicatorIsVisible
        {
            get { return (Visibility)GetValue(ProgressIndicatorIsVisibleProperty); }
            set { SetValue(ProgressIndicatorIsVisibleProperty, value); }
        }
        
        // Using a DependencyProperty as the backing store for ErrorBarIsVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ErrorBarIsVisibleProperty =
            DependencyProperty.Register("ErrorBarIsVisible", typeof(Visibility), typeof(LivePlayer), 
            new PropertyMetadata(Visibility.Collapsed));

        public Visibility ErrorBarIsVisible
        {
            get { return (Visibility)GetValue(ErrorBarIsVisibleProperty); }
            set
            {
                SetValue(ErrorBarIsVisibleProperty, value);
            }
        }
        
        // Using a DependencyProperty as the backing store for SMFPlayerIsVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SMFPlayerIsVisibleProperty =
            DependencyProperty.Register("SMFPlayerIsVisible", typeof(Double), typeof(LivePlayer), new PropertyMetadata(0.0));
        /// <summary>
        /// Bound to the player's Opacity by InitBind. It starts at 0.0, so the player is invisible
        /// until play() sets it to 1.0.
        /// </summary>
        public Double SMFPlayerIsVisible
        {
            get { return (Double)GetValue(SMFPlayerIsVisibleProperty); }
            set { SetValue(SMFPlayerIsVisibleProperty, value); }
        }
        /// <summary>
        /// Stays true until the first layout pass after OnNavigatedTo has run setup. Later
        /// navigations to the same instance skip Page_LayoutUpdated's work and go to
        /// OnNavigatedTo's else branch.
        /// </summary>
        bool isNewInstance = true;
        private ChannelItem m_ChannelItem;
        #endregion

        public LivePlayer()
        {
            InitializeComponent();
            // Setup does not run here. It waits for the first layout pass after OnNavigatedTo. The
            // handler stays attached but does nothing once isNewInstance is false.
            this.LayoutUpdated += new EventHandler(Page_LayoutUpdated);
        }
          /// <summary>
          /// 从后台还原
          /// </summary>
          /// <param name="e"></param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {

            // The else branch covers an instance that has already run setup. It also covers a new
            // instance reached by any mode other than New or Back. That branch starts playback
            // directly with whatever m_ChannelItem holds.
            if ((isNewInstance) && (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)) //从前台新创建存储器
            {
                m_bIsTombstone = false;
            }
            else if ((isNewInstance) && (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)) //除了直接启动程序新创建，可能还有其他方式
            {
                m_bIsTombstone = true;

            }
            else
            {
                play();
                Smfplayer.Play();
                m_bIsTombstone = false;
            }
            // Tells Page_LayoutUpdated that navigation has happened, so layout passes before
            // OnNavigatedTo do not trigger setup.
            _onNavigatedToCalled = true;
            base.OnNavigatedTo(e);

        }
        bool _onNavigatedToCalled;
        private void Page_LayoutUpdated(object sender, System.EventArgs e)
        {
            if (_onNavigatedToCalled && isNewInstance)
            {
                    // Fresh start. If DataContext is null or is not a ChannelItem, InitBind still
                    // runs but nothing plays, or the item is added with no MediaSource.
                    if ((isNewInstance) && (!m_bIsTombstone))
                    {
                        InitBind();
                        if (this.DataContext != null)
                        {
                            m_ChannelItem = this.DataContext as ChannelItem;
                            play();
                        }

                    }
                    else if ((isNewInstance) && (m_bIsTombstone))// 从后台还原
                    {
                        // The channel must be restored before play(), because play() builds the
                        // stream Uri from m_ChannelItem.
                        ResumeTempData();
                        InitBind();
                        play();
                    }
                    // Clearing both flags makes this setup run exactly once per page instance.
                    _onNavigatedToCalled = false;
                    isNewInstance = false;
            }
        }
        
        /// <summary>
        /// 保存到后台
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Back means the page is being left for good, so the player is disposed. Any other
            // mode may be followed by a return or by tombstoning, so playback is stopped and the
            // channel is saved for ResumeTempData.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                try
                {
                    // Release the Player. No real need to release the event handlers here. But just to give the right impression.
                    this.Smfplayer.Dispose();
                }
                catch (Exception mye)
                {
                    Debug.WriteLine("Dispose: " + mye.Message);
                }
            }
            else
            {
                this.Smfplayer.Stop();
                this.Smfplayer.Playlist.Clear();
                SaveTempData();
            }
        }
        void MediaFailed(object sender, Microsoft.SilverlightMediaFramework.Core.CustomEventArgs<Exception> e)
        {

            //就在播放后台执行到播放前台，但是前台无法播放，如何判断无法播放，直接失败，不崩溃，提示继续等待
            ProgressIndicatorIsVisible = Visibility.Collapsed;
            // The message box is queued on the UI dispatcher rather than shown inline in the event
            // handler.
            Deployment.Current.Dispatcher.BeginInvoke(() => 
            {
                MessageBox.Show("抱歉，播放直播失败，请稍候再试。");
            });
        }
        void MediaOpened(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Replaces the playlist with a single adaptive-streaming item at 800x480. m_bFull is reset
        /// to true to match Stretch.Fill. MediaSource is set only when a channel is known, and the
        /// player is then made visible through its bound opacity.
        /// </summary>
        private void play()
        {
            this.Smfplayer.Playlist.Clear();
            PlaylistItem tempItem = new PlaylistItem();
            tempItem.VideoWidth = 800;
            tempItem.VideoHeight = 480;
            tempItem.VideoStretchMode = Stretch.Fill;
            m_bFull = true;
            tempItem.DeliveryMethod = DeliveryMethods.AdaptiveStreaming;
           if (m_ChannelItem!=null)
            tempItem.MediaSource = new Uri(m_ChannelItem.LiveUrl);
            this.Smfplayer.Playlist.Add(tempItem);
            Smfplayer.Play();
            SMFPlayerIsVisible = 1.0;
        }

		#region Initialization

        /// <summary>
        /// Binds WaitBox visibility and player opacity to this page's dependency properties. After
        /// that, assigning ProgressIndicatorIsVisible or SMFPlayerIsVisible in code updates the UI.
        /// </summary>
        private void InitBind()
        {
            Binding b = new Binding("ProgressIndicatorIsVisible");
            b.Source = this;
            this.WaitBox.SetBinding(UIElement.VisibilityProperty, b);
            Binding c = new Binding("SMFPlayerIsVisible");
            c.Source = this;
            this.Smfplayer.SetBinding(UIElement.OpacityProperty, c);
        }
      #endregion

        #region Store temp data
        /// <summary>
        /// Overwrites an existing entry or adds a new one, so repeated saves keep a single key. A
        /// null channel is stored as null.
        /// </summary>
        private void SaveTempData()
        {
            if (this.State.ContainsKey(m_sChannelItemKey))
                this.State[m_sChannelItemKey] = m_ChannelItem;
            else
                this.State.Add(m_sChannelItemKey, m_ChannelItem);
        }

        /// <summary>
        /// The entry is removed once read, so it is consumed only once. If the key is absent,
        /// m_ChannelItem keeps its current value.
        /// </summary>
        private void ResumeTempData()
        {
            if (this.State.ContainsKey(m_sChannelItemKey))
            {
                m_ChannelItem = this.State[m_sChannelItemKey] as ChannelItem;
                this.State.Remove(m_sChannelItemKey);
            }
        }
        #endregion

        /// <summary>
        /// Only Opening shows the indicator, together with its text. The other listed states hide
        /// it, and any unlisted state leaves it as it was.
        /// </summary>
        void PlayStateChanged(object sender, Microsoft.SilverlightMediaFramework.Core.CustomEventArgs<MediaPluginState> e)
        {
            switch (e.Value)
            {
                case MediaPluginState.Opening:
                    WaitBoxText.Text = "正在打开直播流...";
                    this.ProgressIndicatorIsVisible = Visibility.Visible;
                    break;
                case MediaPluginState.Buffering:
                    this.ProgressIndicatorIsVisible = Visibility.Collapsed;
                    break;
                case MediaPluginState.Playing:
                    this.ProgressIndicatorIsVisible = Visibility.Collapsed;
                    break;
                case MediaPluginState.Paused:
                    this.ProgressIndicatorIsVisible = Visibility.Collapsed;
                    break;
                case MediaPluginState.Stopped:
                    this.ProgressIndicatorIsVisible = Visibility.Collapsed;
                    break;
                default:
                    
                    break;
            }
        }

        /// <summary>
        /// True while the first playlist item uses Stretch.Fill and false while it uses
        /// Stretch.None.
        /// </summary>
        bool m_bFull = false;

        private void DetailsDisplayElement_Click(object sender, RoutedEventArgs e)
        {
            // Each tap switches between filling the screen and natural size. play() sets Fill and
            // m_bFull together, so the first tap after play() goes to natural size.
            PlaylistItem tempItem = this.Smfplayer.Playlist[0];
            if (!m_bFull)
            {
                m_bFull = true;
                tempItem.VideoStretchMode = Stretch.Fill;
            } 
            else
            {
                m_bFull = false;
                tempItem.VideoStretchMode = Stretch.None;
            }
        }
    }

}

// Stand-in of the media framework (SMFPlayer and its playlist): plays nothing, reports its states through the UI queue.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.SilverlightMediaFramework.Core.Media;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;

namespace Microsoft.SilverlightMediaFramework.Plugins.Primitives
{
    public enum MediaPluginState { Closed = 0, Opening = 1, Buffering = 2, Playing = 3, Paused = 4, Stopped = 5, Individualizing = 6, AcquiringLicense = 7, ClipPlaying = 8 }
}

namespace Microsoft.SilverlightMediaFramework.Core.Media
{
    public enum DeliveryMethods { NotSpecified = 0, ProgressiveDownload = 1, AdaptiveStreaming = 2, Streaming = 3 }

    public class PlaylistItem
    {
        public Uri MediaSource { get; set; }
        public DeliveryMethods DeliveryMethod { get; set; }
        public double VideoWidth { get; set; }
        public double VideoHeight { get; set; }
        public Stretch VideoStretchMode { get; set; }
        public string Title { get; set; }
    }
}

namespace Microsoft.SilverlightMediaFramework.Core
{
    public class CustomEventArgs<T> : EventArgs
    {
        public CustomEventArgs(T value) { Value = value; }
        public T Value { get; private set; }
    }

    /// <summary>Play with a source in the playlist goes Opening, then reports MediaOpened and Playing on the next pass of the queue; with none it reports MediaFailed.</summary>
    public class SMFPlayer : Control, IDisposable
    {
        public SMFPlayer() { Playlist = new ObservableCollection<PlaylistItem>(); VolumeLevel = 0.5; }

        public ObservableCollection<PlaylistItem> Playlist { get; set; }
        /// <summary>
        /// Only stored: nothing plays here, so the level changes no sound.
        /// </summary>
        public double VolumeLevel { get; set; }
        public MediaPluginState PlayState { get; private set; }

        public event EventHandler<CustomEventArgs<MediaPluginState>> PlayStateChanged;
        public event EventHandler MediaOpened;
        public event EventHandler<CustomEventArgs<Exception>> MediaFailed;
        /// <summary>
        /// Never raised by this stub, since nothing plays to an end; the media framework's player
        /// raises it when playback finishes.
        /// </summary>
        public event EventHandler MediaEnded;

        public void Play()
        {
            if (PlayState == MediaPluginState.Paused)
            {
                SetState(MediaPluginState.Playing);
                return;
            }
            PlaylistItem item = Playlist.Count > 0 ? Playlist[0] : null;
            if (item == null || item.MediaSource == null)
            {
                Dispatcher.BeginInvoke(() => { if (MediaFailed != null) MediaFailed(this, new CustomEventArgs<Exception>(new InvalidOperationException("No media source to play."))); });
                return;
            }
            PhoneRuntime.Log("Media", "open " + item.MediaSource.OriginalString);
            SetState(MediaPluginState.Opening);
            Dispatcher.BeginInvoke(() =>
            {
                if (PlayState != MediaPluginState.Opening) return;
                if (MediaOpened != null) MediaOpened(this, EventArgs.Empty);
                SetState(MediaPluginState.Playing);
            });
        }

        public void Pause() { if (PlayState == MediaPluginState.Playing) SetState(MediaPluginState.Paused); }
        public void Stop() { if (PlayState != MediaPluginState.Closed) SetState(MediaPluginState.Stopped); }
        public void Dispose() { PlayState = MediaPluginState.Closed; }

        void SetState(MediaPluginState state)
        {
            PlayState = state;
            Dispatcher.BeginInvoke(() => { if (PlayStateChanged != null) PlayStateChanged(this, new CustomEventArgs<MediaPluginState>(state)); });
        }

        /// <summary>For the host and the tests: the stream cannot be played.</summary>
        public void RaiseMediaFailed(string message)
        {
            PlayState = MediaPluginState.Closed;
            if (MediaFailed != null) MediaFailed(this, new CustomEventArgs<Exception>(new Exception(message)));
        }
    }
}

namespace Microsoft.SilverlightMediaFramework.Utilities.Controls { internal class NamespaceHolder { } }

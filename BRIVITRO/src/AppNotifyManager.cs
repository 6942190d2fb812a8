/*
 * Manages one Windows Phone HTTP push notification channel and keeps its URI and two on/off flags
 * in isolated storage application settings. Open finds the channel by name or creates, opens and
 * binds a new one. The URI comes either from a found channel right away or later through
 * ChannelUriUpdated, which stores it and raises RegChanneComHander with true on the UI dispatcher;
 * ErrorOccurred sets the error flag and raises it with false. IsOpen answers from the cached or
 * stored URI before looking the channel up. Load restores the two flags, and their setters write
 * to settings only when the value changes.
 */
using System;
using System.Windows;
using Microsoft.Phone.Notification;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;

namespace BRIVITRO
{
    /// <summary>
    /// 推送通道管理类
    /// </summary>
    public class AppNotifyManager
    {
        /// <summary>
        /// Backing delegate for RegChanneComHander; CompletedNotify invokes it on the dispatcher
        /// with true when a URI arrives and false on a channel error.
        /// </summary>
        private RegChanneCompleted ComplietedEventHandler;
        /// <summary>
        /// The constructor is private, so every caller shares this one instance and with it the
        /// channel, the cached URI and the flags.
        /// </summary>
        public static readonly AppNotifyManager Instance = new AppNotifyManager();

        /// <summary>
        /// Reads settings only while the in-memory URI is empty; once set it is never reread. A
        /// stored value that is not a string makes `as` yield null, which is then returned.
        /// </summary>
        public string ChannelUri
        {
            get
            {
                if (string.IsNullOrEmpty(m_sChannelUri) && IsolatedStorageSettings.ApplicationSettings.Contains(m_sNotificationChannelUriKey))
                {
                    m_sChannelUri = IsolatedStorageSettings.ApplicationSettings[m_sNotificationChannelUriKey] as string;
                }
                return m_sChannelUri;
            }
        }

        public bool LivePIsOpen
        {
            get { return m_bLivePIsOpen; }
            set
            {
                // The value is stored as the text "True" or "False", which Load turns back into a
                // bool with bool.Parse.
                if (value != m_bLivePIsOpen)
                {
                    IsolatedStorageSettings.ApplicationSettings[m_sLivePIsOpenKey] = value.ToString();
                    m_bLivePIsOpen = value;
                }
            }
        }

        public bool EpgPushIsOpen
        {
            get { return m_bEpgPushIsOpen; }
            set
            {
                if (value != m_bEpgPushIsOpen)
                {
                    IsolatedStorageSettings.ApplicationSettings[m_sEpgPushIsOpenKey] = value.ToString();
                    m_bEpgPushIsOpen = value;
                }
            }
        }

        #region private
        /// <summary>
        /// Both Find and the constructor use this name, including its trailing space, so it must
        /// match between runs for an existing channel to be found.
        /// </summary>
        private string channelName = "JALNORENLiveAndEpgNotificationChannel ";
        private HttpNotificationChannel pushChannel;

        private static readonly string m_sNotificationChannelUriKey = "NotificationChannelUri";
        private static readonly string m_sLivePIsOpenKey = "LivePIsOpen";
        private static readonly string m_sEpgPushIsOpenKey = "EpgPushIsOpen";

        private string m_sChannelUri = "";
        private bool m_bIsOpen;
        private bool m_bIsPushChannelError;
        private bool m_bLivePIsOpen;
        private bool m_bEpgPushIsOpen;

        private AppNotifyManager()
        {

        }

        /// <summary>
        /// Set to true by a failed Open and by ErrorOccurred; callers can reset it through this
        /// setter.
        /// </summary>
        public bool IsPushChannelError
        {
            get { return m_bIsPushChannelError; }
            set
            {
                if (m_bIsPushChannelError != value)
                {
                    m_bIsPushChannelError = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns true as soon as ChannelUri is non-empty; otherwise looks the channel up and
        /// caches and stores its URI. A found channel whose ChannelUri is still null throws on
        /// ToString, and the catch turns that into false.
        /// </summary>
        public bool IsOpen()
        {
            try
            {
                if (!string.IsNullOrEmpty(ChannelUri))
                {
                    return true;
                }

                pushChannel = HttpNotificationChannel.Find(channelName);
                if (pushChannel != null)
                {
                    IsolatedStorageSettings.ApplicationSettings[m_sNotificationChannelUriKey]
                        = pushChannel.ChannelUri.ToString();
                    m_sChannelUri = pushChannel.ChannelUri.ToString();
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            // Reached when no channel was found or its URI was just cached; true only when a URI
            // is now held.
            return !string.IsNullOrEmpty(m_sChannelUri);
        }

        /// <summary>
        /// LivePIsOpen is set through its field, EpgPushIsOpen through its setter, which writes the
        /// same text back only on a change. A parse failure on the first flag skips the second,
        /// because the catch swallows it.
        /// </summary>
        public void Load()
        {
            try
            {
                if (IsolatedStorageSettings.ApplicationSettings.Contains(m_sLivePIsOpenKey))
                {
                    m_bLivePIsOpen = bool.Parse(IsolatedStorageSettings.ApplicationSettings[m_sLivePIsOpenKey].ToString());
                }
                if (IsolatedStorageSettings.ApplicationSettings.Contains(m_sEpgPushIsOpenKey))
                {
                    EpgPushIsOpen = bool.Parse(IsolatedStorageSettings.ApplicationSettings[m_sEpgPushIsOpenKey].ToString());
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// True means the channel was found or created without an exception, not that a URI exists
        /// yet; the URI may still arrive later through ChannelUriUpdated.
        /// </summary>
        public bool Open()
        {
            try
            {
                pushChannel = HttpNotificationChannel.Find(channelName);
                if (pushChannel == null)
                {
                    createChannel();
                }
                else
                {
                    // A channel found by name carries no handlers from this instance, so the three
                    // handlers are attached here just as createChannel does.
                    pushChannel.ChannelUriUpdated += PushChannel_ChannelUriUpdated;
                    pushChannel.ShellToastNotificationReceived += PushChannel_ShellToastNotificationReceived;
                    pushChannel.ErrorOccurred += PushChannel_ErrorOccurred;

                    // A channel whose URI is not assigned yet reports it through ChannelUriUpdated.
                    if (string.IsNullOrEmpty(m_sChannelUri) && pushChannel.ChannelUri != null)
                    {
                        IsolatedStorageSettings.ApplicationSettings[m_sNotificationChannelUriKey]
                            = pushChannel.ChannelUri.ToString();
                        m_sChannelUri = pushChannel.ChannelUri.ToString();
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                // Both catch blocks act the same: flag the error and report failure.
                m_bIsPushChannelError = true;
                return false;
            }
            catch (Exception ex)
            {
                m_bIsPushChannelError = true;
                return false;
            }
            return true;
        }

        // 创建推送通道
        private void createChannel()
        {
            // Open calls this only after Find returned null, so the guard always holds on that
            // path.
            if (pushChannel == null)
            {
                pushChannel = new HttpNotificationChannel(channelName);
                // Handlers are attached before Open so the first ChannelUriUpdated is not missed.
                pushChannel.ChannelUriUpdated += PushChannel_ChannelUriUpdated;
                pushChannel.ShellToastNotificationReceived += PushChannel_ShellToastNotificationReceived;
                pushChannel.ErrorOccurred += PushChannel_ErrorOccurred;

                // 打开推送通道
                pushChannel.Open();
                // 将该通道绑定到 ShellToast
                pushChannel.BindToShellToast();
                // Also binds the channel to tile notifications, besides toast.
                pushChannel.BindToShellTile();
            }
        }

        /// <summary>
        /// Stores the URI in settings and memory, then moves CompletedNotify onto the UI dispatcher
        /// so subscribers can touch UI.
        /// </summary>
        void PushChannel_ChannelUriUpdated(object sender, NotificationChannelUriEventArgs e)
        {
            IsolatedStorageSettings.ApplicationSettings[m_sNotificationChannelUriKey] = e.ChannelUri.ToString();
            m_sChannelUri = e.ChannelUri.ToString();

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                CompletedNotify(true);
            });
        }

        // 弹出通知处理
        private void PushChannel_ShellToastNotificationReceived(object sender, NotificationEventArgs e)
        {

        }

        // 推送错误事件
        private void PushChannel_ErrorOccurred(object sender, NotificationChannelErrorEventArgs e)
        {
            // The error flag stays set, because nothing clears it.
            m_bIsPushChannelError = true;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                CompletedNotify(false);
            });
        }


        #region


        /// <summary>
        /// The null check covers the case of no subscribers.
        /// </summary>
        protected void CompletedNotify(bool bIsSuccessed)
        {
            if (ComplietedEventHandler != null)
            {
                ComplietedEventHandler(this, bIsSuccessed);
            }
        }


        /// <summary>
        /// Explicit accessors forward to the private delegate that CompletedNotify invokes.
        /// </summary>
        public event RegChanneCompleted RegChanneComHander
        {
            add
            {
                ComplietedEventHandler += value;
            }
            remove
            {
                ComplietedEventHandler -= value;
            }
        }


        #endregion


    }
}

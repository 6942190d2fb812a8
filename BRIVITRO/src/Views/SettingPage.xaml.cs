/*
 * Settings page with three switches. One is a local share-prompt switch tied to App.IsSharePrompt;
 * the other two are programme-guide push and live-reminder switches whose stored state lives in
 * AppNotifyManager. Turning on a push switch first asks for confirmation. Each push request then
 * goes through a helper created on first use, while an in-flight flag blocks further toggles and
 * the sub text shows a pending message. The helper's callback flips the stored state on success or
 * shows a toast on failure, then resets the switch and sub text from the stored state. The
 * in-flight flags are saved on forward navigation, and a recreated page sends the pending request
 * again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Controls;
using CustomControl;
using Coding4Fun.Phone.Controls;
using System.ComponentModel;


namespace BRIVITRO.Views
{
    public partial class SettingPage : PhoneApplicationPage
    {
        #region Dependency Property
        //直播提醒开启状态
        public static readonly DependencyProperty LivePIsOpenProperty = DependencyProperty.Register("LivePIsOpen", typeof(bool), typeof(SettingPage), new PropertyMetadata(false, OnLivePIsOpenChanged));
        //直播提醒字符串
        public static readonly DependencyProperty LivePSubTextProperty = DependencyProperty.Register("LivePSubText", typeof(string), typeof(SettingPage), new PropertyMetadata(""));
        /// <summary>
        /// Each page sets it, as EpgPushIsOpen, from the notify manager when it is created; the
        /// default is off, as the switch's, so binding it in InitializeComponent raises no Checked.
        /// </summary>
        public bool LivePIsOpen
        {
            get { return (bool)GetValue(LivePIsOpenProperty); }
            set { SetValue(LivePIsOpenProperty, value); }
        }

        private static void OnLivePIsOpenChanged(DependencyObject o,DependencyPropertyChangedEventArgs e)
        {
        }
         
        /// <summary>
        /// Holds the on or off text for the stored live-reminder state, or an opening or closing
        /// text while a request runs.
        /// </summary>
        public string LivePSubText
        {
            get { return (string)GetValue(LivePSubTextProperty); }
            set { SetValue(LivePSubTextProperty, value); }
        }

        //节目单字符串
        public static readonly DependencyProperty EpgPushIsOpenProperty = DependencyProperty.Register("EpgPushIsOpen", typeof(bool), typeof(SettingPage), new PropertyMetadata(false, new PropertyChangedCallback(EpgPushIsOpenChanged)));
        public static readonly DependencyProperty EpgPushSubTextProperty = DependencyProperty.Register("EpgPushSubText", typeof(string), typeof(SettingPage), new PropertyMetadata(""));
        //节目单开启状态
        public bool EpgPushIsOpen
        {
            get { return (bool)GetValue(EpgPushIsOpenProperty); }
            set { SetValue(EpgPushIsOpenProperty, value); }
        }

        private static void EpgPushIsOpenChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }
         
        public string EpgPushSubText
        {
            get { return (string)GetValue(EpgPushSubTextProperty); }
            set { SetValue(EpgPushSubTextProperty, value); }
        }
        #endregion

        //保存tombstone数据的Key
        static private readonly string m_sUpLoadIngEpgPushKey = "UpLoadIngEpgPush";
        static private readonly string m_sUpLoadIngLivePKey = "UpLoadIngLivePrompt";

        //判断是否为全新的页面
        private bool isNewInstance = true;
        //标识当前程序是否处于被Tombstone状态
        private bool m_bIsTombstone;
        /// <summary>
        /// True from EpgChannel until EpgChanlnelCallBack; the programme-guide switch handlers
        /// return early while it is set.
        /// </summary>
        private bool m_bUpLoadIngEpg;
        /// <summary>
        /// Works the same way as m_bUpLoadIngEpg, for the live-reminder switch and LivePCallBack.
        /// </summary>
        private bool m_bUpLoadIngLiveP;
        private LivePromptHelper m_LivePromptHelper;
        private EpgChannelHelper m_EpgChannelHelper;

        public SettingPage()
        {
            InitializeComponent();
            LivePIsOpen = AppNotifyManager.Instance.LivePIsOpen;
            EpgPushIsOpen = AppNotifyManager.Instance.EpgPushIsOpen;
            this.Loaded += SettingPage_Loaded;
            
        }

        #region NavigateTo Ondle

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (isNewInstance && e.NavigationMode == NavigationMode.New) //如果是全新的页面
            {
                m_bIsTombstone = false;
                
            }
            else if (isNewInstance && e.NavigationMode == NavigationMode.Back) //页面来源
            {
                // A Back arrival on a page that has not been shown yet means the page was
                // recreated, so the saved in-flight flags are restored and any pending requests
                // are sent again.
                m_bIsTombstone = true;
                ResumeTempData();
                Tombstone_UpLoadData();
            }
            else
            {
                m_bIsTombstone = false;
            }
            isNewInstance = false;
            base.OnNavigatedTo(e);
        }
        #endregion

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Back leaves this page, so nothing is saved. Forward navigation saves the in-flight
            // flags in case of tombstoning.
            if (e.NavigationMode == NavigationMode.Back) //页面去向
            {
                return;
            }
            else
            {
                SaveTempData();
            }
        }

        private void SettingPage_Loaded(object sender, RoutedEventArgs e)
        {
            LiveSubTextUpdate();
            EpgSubTextUpdate();
            // Sets the share switch from the app flag. Its Checked and Unchecked handlers write
            // the same value back, so this changes nothing else.
            this.Switch_Fav.IsChecked = App.IsSharePrompt;
        }
        #region RunWith Tombstone
        /// <summary>
        /// The stored state changes only on success, so a pending request must have been for its
        /// opposite. For example, with EpgPushIsOpen stored false and the flag set,
        /// EpgChannel(true) is sent again.
        /// </summary>
        private void Tombstone_UpLoadData()
        {
            if (m_bUpLoadIngEpg) //正在上传epg推送开关
            {
                EpgChannel(!AppNotifyManager.Instance.EpgPushIsOpen);
            }
            if (m_bUpLoadIngLiveP) //正在上传直播推送开关
            {
                LivePChannel(!AppNotifyManager.Instance.LivePIsOpen);
            }
        }

        private void SaveTempData()
        {
            State[m_sUpLoadIngEpgPushKey] = m_bUpLoadIngEpg;
            State[m_sUpLoadIngLivePKey] = m_bUpLoadIngLiveP;
        }

        private void ResumeTempData()
        {

            if (State.ContainsKey(m_sUpLoadIngEpgPushKey))
            {
                // The flag was stored as a bool and is read back through its string form, "True"
                // or "False".
                m_bUpLoadIngEpg = bool.Parse(State[m_sUpLoadIngEpgPushKey].ToString());

                State.Remove(m_sUpLoadIngEpgPushKey);

            }

            if (State.ContainsKey(m_sUpLoadIngLivePKey))
            {
                m_bUpLoadIngLiveP = bool.Parse(State[m_sUpLoadIngLivePKey].ToString());
                State.Remove(m_sUpLoadIngLivePKey);
            }
        }

        #endregion
        #region Respond to Event

        /// <summary>
        /// Refreshes both sub texts from the current stored states in AppNotifyManager.
        /// </summary>
        public void IsPushChannelErrorChange(object sender, PropertyChangedEventArgs args)
        {
            LiveSubTextUpdate();
            EpgSubTextUpdate();
        }

        //更新节目单SubText
        private void EpgSubTextUpdate()
        {
            if (AppNotifyManager.Instance.EpgPushIsOpen)
            {
                EpgPushSubText = "开启";
            }
            else
            {
                EpgPushSubText = "关闭";
            }

        }

        //更新直播提醒SubText
        private void LiveSubTextUpdate()
        {
            if (AppNotifyManager.Instance.LivePIsOpen)
            {
                LivePSubText = "开启";
            }
            else
            {
                LivePSubText = "关闭";
            }

        }

        private void FeedBackMItem_Click(object sender, EventArgs e)
        {            
            Uri uri = new Uri("/Views/AboutPivotPage.xaml?Default=FBack", UriKind.Relative);
            NavigationService.Navigate(uri);
        }

        private void AboutMItem_Click(object sender, EventArgs e)
        {
            Uri uri = new Uri("/Views/AboutPivotPage.xaml?Default=About", UriKind.Relative);
            NavigationService.Navigate(uri);

        }

        private void SwitchFav_Checked(object sender, RoutedEventArgs e)
        {
            App.IsSharePrompt = true;
        }

        private void SwitchFav_Unchecked(object sender, RoutedEventArgs e)
        {
            App.IsSharePrompt = false;
        }
        #endregion     
        #region Related Epg
        private void SwitchEpg_Checked(object sender, RoutedEventArgs e)
        {
            // Ignores toggles while a request is in flight.
            if (m_bUpLoadIngEpg)
            {
                return;
            }
            // When the state is already open, this Checked only brings the switch in line with the
            // stored state, as when the constructor or the callback copies it. No dialog is shown
            // and nothing is sent.
            if (AppNotifyManager.Instance.EpgPushIsOpen)
            {
                return;
            }
            
            var messageBoxResult = MessageBox.Show("开启电子节目单推送功能后,云端将在电视台节目播放前及时在您定制的直播频道磁贴上向您预报将要播放的节目。"
                , "温馨提示", MessageBoxButton.OKCancel);

            // OK starts the open request. The switch stays on while it runs, and the callback then
            // sets the switch from the result.
            if (messageBoxResult == MessageBoxResult.OK)
            {
                EpgChannel(true);

            }
            else
            {
                // On Cancel the switch goes back to the stored state, which is off.
                EpgPushIsOpen = false;
            }
            
        }

        private void SwitchEpg_Unchecked(object sender, RoutedEventArgs e)
        {
            if (m_bUpLoadIngEpg)
            {
                return;
            }
            // Only a stored open state needs a close request. An Unchecked while the state is
            // already closed comes from syncing the switch and is ignored.
            if (AppNotifyManager.Instance.EpgPushIsOpen)
            {
                EpgChannel(false);
            }
        }

        private void EpgChannel(bool bIsOpen)
        {
            // Set first, so any Checked or Unchecked raised while the request runs returns early.
            m_bUpLoadIngEpg = true;
            setEpgIsEnabled(false);
            EpgPushSubText = (bIsOpen) ? "正在开启..." : "正在关闭...";
            // The helper and its callback subscription are created once and reused for later
            // requests.
            if (null == m_EpgChannelHelper)
            {
                m_EpgChannelHelper = new EpgChannelHelper();
                m_EpgChannelHelper.CompletedHandler += EpgChanlnelCallBack;
            }
            if (bIsOpen)
            {
                m_EpgChannelHelper.Open();
            }
            else
            {
                m_EpgChannelHelper.Close();
            }

        }

        private void EpgChanlnelCallBack(object sender, ChannelEventArgs args)
        {
            if (args.ErrorCode == ChanErrorCode.NoError)
            {
                // Flips the stored state rather than setting it, because each request asks for its
                // opposite. Checked sends Open only when the state is closed, Unchecked sends
                // Close only when it is open, and a resend uses its negation.
                AppNotifyManager.Instance.EpgPushIsOpen = !AppNotifyManager.Instance.EpgPushIsOpen;
            }
            else
            {
                ShowFailPrompt("设置", "电子节目单推送功能开启失败。");
            }
            // Cleared before the switch is reset. Any Checked or Unchecked that the reset raises
            // then reaches the stored-state checks, which find nothing to do.
            m_bUpLoadIngEpg = false;
            setEpgIsEnabled(true);
            // The switch shows the stored state, so a failed request turns it back.
            EpgPushIsOpen = AppNotifyManager.Instance.EpgPushIsOpen;
            //set Prompt
            EpgSubTextUpdate();
        }

        private void setEpgIsEnabled(bool IsEnabled)
        {
        }
        #endregion
        #region Local Prompt
        /// <summary>
        /// Shows a wrapping toast with the given title and message for a failed push-setting
        /// request.
        /// </summary>
        public void ShowFailPrompt(string sTitle, string sMsg)
        {
            ToastPrompt toast = new ToastPrompt 
            {
                FontSize = 28,
                Opacity = 1,
                Title = sTitle,
                Message = sMsg,
                TextWrapping = TextWrapping.Wrap
            };
            toast.Show();
        }
        #endregion

        #region Related Live Prompt
        /// <summary>
        /// Works like SwitchEpg_Checked for the live reminder. The event is ignored while a request
        /// is in flight or the state is already open; otherwise a dialog asks for confirmation, and
        /// Cancel turns the switch back off.
        /// </summary>
        private void SwitchLive_Checked(object sender, RoutedEventArgs e)
        {
            if (m_bUpLoadIngLiveP)
            {
                return;
            }
            if (AppNotifyManager.Instance.LivePIsOpen)
            {
                return;
            }
            var messageBoxResult = MessageBox.Show("开启直播提醒推送功能后,云端将在电视台播放您预约的节目前，及时通知您注意收看该节目。"
                , "温馨提示", MessageBoxButton.OKCancel);

            if (messageBoxResult == MessageBoxResult.OK)
            {
                LivePChannel(true);

            }
            else
            {
                LivePIsOpen = false;
            }


        }

        private void SwitchLive_Unchecked(object sender, RoutedEventArgs e)
        {
            if (m_bUpLoadIngLiveP)
            {
                return;
            }
            if (AppNotifyManager.Instance.LivePIsOpen)
            {
                LivePChannel(false);
            }
        }

        /// <summary>
        /// Marks the live-reminder request in flight, shows the pending text, creates the helper
        /// and its subscription on first use, and then sends Open or Close.
        /// </summary>
        private void LivePChannel(bool bIsOpen)
        {
            setLivePIsEnabled(false);
            m_bUpLoadIngLiveP = true;
            LivePSubText = (bIsOpen) ? "正在开启..." : "正在关闭...";
            if (null == m_LivePromptHelper)
            {
                m_LivePromptHelper = new LivePromptHelper();
                m_LivePromptHelper.CompletedHandler += LivePCallBack;
            }
            if (bIsOpen)
            {
                m_LivePromptHelper.Open();
            }
            else
            {
                m_LivePromptHelper.Close();
            }

        }

        private void LivePCallBack(object sender, ChannelEventArgs args)
        {
            if (args.ErrorCode == ChanErrorCode.NoError)
            {
                // Flipping works here for the same reason as in EpgChanlnelCallBack: each request
                // asks for the opposite of the stored state.
                AppNotifyManager.Instance.LivePIsOpen = !AppNotifyManager.Instance.LivePIsOpen;
            }
            else
            {
                ShowFailPrompt("设置", "预约直播提醒功能开启失败。");
            }
            // Cleared before LivePIsOpen is reset, so the switch events the reset may raise fall
            // through to the stored-state checks.
            m_bUpLoadIngLiveP = false;
            setLivePIsEnabled(true);
            LivePIsOpen = AppNotifyManager.Instance.LivePIsOpen;


            // Replaces the pending text with the on or off text for the stored state.
            LiveSubTextUpdate();
        }

        private void setLivePIsEnabled(bool IsEnabled)
        {
        }
        #endregion
    }
}

/*
 * Models one live programme reminder for data binding and drives its add and delete requests
 * through a lazily created UpLoadLPHelper. TriggerAdd, TriggerDel and TriggerReset record the
 * operation in m_nOperate and hand the item to the helper. The helper's completion callback reads
 * that field to decide how to update State, IsAddFailed and the source type, shows a toast after a
 * successful add, and raises LivePItemChanged. Most bindable setters raise PropertyChanged only
 * when the value changes, but ProgramId, ItemSourceType and IsSuccessed raise nothing.
 */
using System.ComponentModel;

namespace BRIVITRO
{
    public class LivePromptItem : INotifyPropertyChanged
    {
        public LivePromptItem()
        {
        }
        /// <summary>
        /// Builds a reminder from a programme as a pending add. Both start times are kept as text
        /// in yyyy-MM-dd HH:mm:ss form, with the UTC one written to the field directly so no
        /// notification is raised.
        /// </summary>
        public LivePromptItem(ProgramItem item)
        {
            m_nProgramId = item.Id;
            ChannelName = item.Channel;
            ProgramName = item.ProgramMsg;
            LocalDateTime = item.StartLDateTime.ToString("yyyy-MM-dd HH:mm:ss");
            m_sUtcDateTime = item.StartUTCDateTime.ToString("yyyy-MM-dd HH:mm:ss");
            LPOpeType = LPOperateType.Add;
        }

        /// <summary>
        /// Backing delegate of the LivePItemChanged event, invoked once per completed request.
        /// </summary>
        private LivePItemStateChangeNotify m_LivePItemChanged;
        /// <summary>
        /// Created on first use and kept after a failed request so TriggerReset can reuse it;
        /// dropped after a success.
        /// </summary>
        private UpLoadLPHelper m_UpLoadLPHelper;
        private ulong m_nProgramId;
        private string m_sChannelName;
        private string m_sLocalDateTime;
        private string m_sUtcDateTime;
        private string m_sProgramName;
        private string m_sPicUrl;
        private bool m_bIsSuccessed;
        private bool m_bIsReqing;
        private bool m_bIsAddFailed;
        /// <summary>
        /// Initial State text, the same one TriggerAdd sets.
        /// </summary>
        private string m_sState = "预约中";
        /// <summary>
        /// A successful delete switches this to Local and a successful add sets it back to Server.
        /// </summary>
        private LPItemSourceType m_nSourceType = LPItemSourceType.Server;

        public ulong ProgramId
        {
            get { return m_nProgramId; }
            set
            {
                if (value != m_nProgramId)
                {
                    m_nProgramId = value;
                }
            }
        }
        public string ChannelName
        {
            get
            {
                return m_sChannelName;
            }
            set
            {
                if (value != m_sChannelName)
                {
                    m_sChannelName = value;
                    NotifyPropertyChanged("ChannelName");
                }
            }
        }

        public string LocalDateTime
        {
            get
            {
                return m_sLocalDateTime;
            }
            set
            {
                if (value != m_sLocalDateTime)
                {
                    m_sLocalDateTime = value;
                    NotifyPropertyChanged("LocalDateTime");
                }
            }
        }
        public string UtcDateTime
        {
            get
            {
                return m_sUtcDateTime;
            }
            set
            {
                if (value != m_sUtcDateTime)
                {
                    m_sUtcDateTime = value;
                    NotifyPropertyChanged("UtcDateTime");
                }
            }
        }

        public string ProgramName
        {
            get
            {
                return m_sProgramName;
            }
            set
            {
                if (value != m_sProgramName)
                {
                    m_sProgramName = value;
                    NotifyPropertyChanged("ProgramName");
                }
            }
        }

        public string PicUrl
        {
            get
            {
                return m_sPicUrl;
            }
            set
            {
                if (value != m_sPicUrl)
                {
                    m_sPicUrl = value;
                    NotifyPropertyChanged("PicUrl");
                }
            }
        }

        private LPOperateType m_nOperate;

        public LPOperateType LPOpeType
        {
            get { return m_nOperate; }
            set
            {
                if (value != m_nOperate)
                {
                    m_nOperate = value;
                    NotifyPropertyChanged("LPOpeType");
                }
            }
        }
        public  LPItemSourceType ItemSourceType
        {
            get { return m_nSourceType; }
            set
            {
                if (value != m_nSourceType)
                {
                    m_nSourceType = value;
                }
            }
        }
        public bool IsSuccessed
        {
            get
            {
                return m_bIsSuccessed;
            }
            set
            {
                if (value != m_bIsSuccessed)
                {
                    m_bIsSuccessed = value;
                }
            }
        }
        public bool IsAddFailed
        {
            get { return m_bIsAddFailed; }
            set
            {
                if (value != m_bIsAddFailed)
                {
                    m_bIsAddFailed = value;
                    NotifyPropertyChanged("IsAddFailed");
                }
            }
        }
        public bool bIsReqing
        {
            get
            {
                return m_bIsReqing;
            }
            set
            {
                if (value != m_bIsReqing)
                {
                    m_bIsReqing = value;
                    NotifyPropertyChanged("bIsReqing");
                }
            }
        }
        public string State
        {
            get
            {
                return m_sState;
            }
            set
            {
                if (value != m_sState)
                {
                    m_sState = value;
                    NotifyPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// Sends even while a request is pending. m_nOperate is written directly, so no LPOpeType
        /// notification reaches bindings.
        /// </summary>
        public void TriggerAdd(string sChannelUri)
        {
            State = "预约中";
            m_nOperate = LPOperateType.Add;
            initUpLoadHelper();
            m_UpLoadLPHelper.UploadAdd(sChannelUri, this);
        }

        /// <summary>
        /// Ignored while a request is marked in flight, so a delete is not stacked on a pending
        /// one.
        /// </summary>
        public void TriggerDel(string sChannelUri)
        {
            if (m_bIsReqing)
                return;
             m_nOperate = LPOperateType.Del;
            initUpLoadHelper();
             m_UpLoadLPHelper.UploadDel(sChannelUri, this);        
        }
        /// <summary>
        /// Resends the last recorded operation only while a request is marked in flight. When idle,
        /// or when neither Add nor Del is recorded, it does nothing.
        /// </summary>
        public void TriggerReset(string sChannelUri)
        {
             if (m_bIsReqing)
             {
                 if (m_nOperate == LPOperateType.Add)
                 {
                     initUpLoadHelper();
                     m_UpLoadLPHelper.UploadAdd(sChannelUri, this);
                 }
                else if (m_nOperate == LPOperateType.Del)
                 {
                     initUpLoadHelper();
                     m_UpLoadLPHelper.UploadDel(sChannelUri, this);                     
                 }
             }
        }
        /// <summary>
        /// Subscribes the callback only when creating the helper, so reusing the helper adds no
        /// second subscription.
        /// </summary>
        private void initUpLoadHelper()
        {
            if (m_UpLoadLPHelper == null)
            {
                m_UpLoadLPHelper = new UpLoadLPHelper();
                m_UpLoadLPHelper.CompletedHandler += UpLoadStringCompletedCallBack;
            }
        }
        /// <summary>
        /// Clears the in-flight flag through the field, so bindings on bIsReqing and IsSuccessed
        /// are not notified, and the recorded operation decides the follow-up. For example, a
        /// failed add calls the fail prompt, sets IsAddFailed true and keeps the helper, while a
        /// successful delete sets the source to Local and updates State.
        /// </summary>
        private void UpLoadStringCompletedCallBack(object sender, CustomCompletedEventArgs e)
        {
            m_bIsReqing = false;
            m_bIsSuccessed = e.State == CompletedState.ReqSuccessed;
            if (m_nOperate == LPOperateType.Add)
            {
                if (m_bIsSuccessed)
                {
                    m_nSourceType = LPItemSourceType.Server;
                    State = "预约中。";
                    ShowAddLivePSuccessPrompt(this);
                }
                else
                {
                    ShowAddLivePFailPrompt(this);
                }
                IsAddFailed = !m_bIsSuccessed;
            }
            else if (m_nOperate == LPOperateType.Del)
            {
                if (m_bIsSuccessed)
                {
                    m_nSourceType = LPItemSourceType.Local;
                    State = "删除预约直播提醒成功。";
                }
            }
            // Raised for every outcome, success or failure; IsSingle is left at its default true.
            var args = new LPItemStateChangeEventArgs();
            args.IsSuccessed = m_bIsSuccessed;           
            if (m_LivePItemChanged !=null)
            {
                m_LivePItemChanged(this,args);
            }
            // Only a success detaches and drops the helper; after a failure it stays subscribed
            // for a later TriggerReset.
            if (m_bIsSuccessed)
            {
                m_UpLoadLPHelper.CompletedHandler -= UpLoadStringCompletedCallBack;
                m_UpLoadLPHelper = null;
            }
        }
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Shows a wrapped toast for 5000 ms; the item argument is not used.
        /// </summary>
        public void ShowAddLivePSuccessPrompt(LivePromptItem item)
        {
          var popup = new Coding4Fun.Phone.Controls.ToastPrompt
            {
                FontSize = 22,
                Opacity = 1,
                MillisecondsUntilHidden = 5000,
                Message = "预约直播提醒成功！您将在节目开始前15分钟（左右）收到提醒。预约节目可在“直播提醒”里查看和删除。",
                TextWrapping = System.Windows.TextWrapping.Wrap,
            };

            popup.Show();
        }
        public void ShowAddLivePFailPrompt(LivePromptItem item)
        {
        }

         /// <summary>
         /// Explicit accessors forward subscriptions to m_LivePItemChanged, which the completion
         /// callback invokes.
         /// </summary>
         public event LivePItemStateChangeNotify LivePItemChanged
        {
             add { m_LivePItemChanged += value; }
             remove { m_LivePItemChanged -= value; }
        }
         public event PropertyChangedEventHandler PropertyChanged;
    }
}

/*
 * Keeps one channel's programme list for one day, fetches it over HTTP when the channel or day
 * differs from what is held, and hands it to the page. GetData posts an XML request through a
 * WebClient. The completion callback runs the caller-supplied resolver on the response and, if the
 * resolver returns a list, stores it and reports success through inherited hooks. For today's
 * date, GetItemsSource and a one-minute DispatcherTimer re-run filter, which hides programmes
 * already over and flags the current and next ones. CancelWorking drops the pending request and
 * its handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace BRIVITRO
{
    public class EpgDataModel : ModelBase
    {
        /// <summary>
        /// Today's view built by filter; it is replaced on each run and stays empty until filter
        /// first runs.
        /// </summary>
        List<ProgramItem> m_FilterList = new List<ProgramItem>();

        /// <summary>
        /// Set by GetData and cleared by CancelWorking and on every request outcome; the completion
        /// callback parses only while it is non-null.
        /// </summary>
        Func<string, List<ProgramItem>> m_ResolveHandler;

        public EpgDataModel()
            : base()
        {
            m_ProgramList = new List<ProgramItem>();
        }

        List<ProgramItem> m_ProgramList;
        [XmlElement]
        public List<ProgramItem> ProgramItems { get { return m_ProgramList; } }

        string m_sChannelName;
        [XmlElement]
        public string ChannelName
        {
            get { return m_sChannelName; }
            set
            {
                if (value != m_sChannelName)
                {
                    m_sChannelName = value;
                }
            }
        }

        DateTime m_EpgDate;
        [XmlElement]
        public DateTime EpgDate
        {
            // The getter strips the time of day, so comparisons with ReqDate.Date and UtcNow.Date
            // ignore any time the setter stored.
            get { return m_EpgDate.Date; }

            set
            {
                if (value != m_EpgDate)
                {
                    m_EpgDate = value;
                }
            }
        }

        /// <summary>
        /// An empty list counts as not loaded, so GetData would fetch again for the same channel
        /// and day.
        /// </summary>
        public bool DataIsLoad(string sChannelName, ref DateTime ReqDate)
        {
            return m_sChannelName == sChannelName && ReqDate.Date == EpgDate && m_ProgramList != null && m_ProgramList.Count > 0;
        }

        public List<ProgramItem> GetItemsSource()
        {
            // For today this starts the poll timer (a no-op once it exists) and returns the
            // filtered view; other days get the full list.
            if (EpgDate == DateTime.UtcNow.Date)
            {
                init_PollTimer();

                filter();

                return m_FilterList;  
            }

            return m_ProgramList;
        }

        public void LivePChangeCallBack(LivePSChangeEventArgs args)
        {
            if (args.IsSingle)
            {
                // Every item with a matching Id is refreshed, so duplicate Ids are all updated.
                foreach (var item in m_ProgramList)
                {
                    if (item.Id == args.Id)
                    {
                        item.IsLivePrompt = LivePromptManager.Instance.HasPrompt(item.Id);
                    }
                }
            }
            else
            {
                foreach (var item in m_ProgramList)
                {
                    item.IsLivePrompt = LivePromptManager.Instance.HasPrompt(item.Id);
                }
            }
        }

        //页面退出关闭当前请求
        public void CancelWorking()
        {
            if (m_WebClient != null && m_WebClient.IsBusy)
            {
                m_WebClient.CancelAsync();
                m_WebClient = null;
            }
            m_CompletedHandler = null;
            m_ResolveHandler = null;
        }

        /// <summary>
        /// A cache hit returns at once; otherwise the handlers and the request's channel and date
        /// are stored before the request is sent, because reqData reads them.
        /// </summary>
        public void GetData(string url, string sChannelName, ref DateTime ReqDate, Func<string, List<ProgramItem>> resolveHandler, DownLoadDataCompletedNotify handler)
        {
            //如果和之前是相同数据源直接返回
            if (sChannelName == m_sChannelName && ReqDate.Date == EpgDate && m_ProgramList != null && m_ProgramList.Count > 0)
            {
                // On a cache hit the handler is not stored, so it is only notified here.
                AlreadyLoadedNotify(handler);
                return;
            }
            m_CompletedHandler = handler;
            m_ResolveHandler = resolveHandler;
            m_sChannelName = sChannelName;
            // The list held belongs to the channel and day asked before; a request that fails or is
            // cancelled must not leave it standing for this one.
            m_ProgramList = new List<ProgramItem>();
            // The full value is stored; EpgDate truncates it on read.
            m_EpgDate = ReqDate;

            reqData(url);
        }

        WebClient m_WebClient;

        void reqData(string url)
        {
            try
            {
                // DeviceUnId fills both the imei and imsi fields, and days is always 1. The
                // channel name is XML-escaped, e.g. "A&B" is sent as "A&amp;B".
                string reqContent = String.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><info><imei>{0}</imei><imsi>{1}</imsi></info><data><channel>{2}</channel><startdate>{3}</startdate><days>{4}</days></data>", App.DeviceUnId, App.DeviceUnId, System.Security.SecurityElement.Escape(m_sChannelName), m_EpgDate.ToString("yyyy-MM-dd"), 1);
                
                m_WebClient = new WebClient();
                m_WebClient.UploadStringCompleted += UpLoadStringCompletedCallBack;

                m_WebClient.UploadStringAsync(new Uri(url, UriKind.Absolute), reqContent);
            }
            catch (Exception)
            {
                // Reached when the request cannot be started, for example when the URL is not
                // absolute and the Uri constructor throws.
                ReqException();
                m_ResolveHandler = null;
                return;
            }
        }

        void UpLoadStringCompletedCallBack(object sender, UploadStringCompletedEventArgs e)
        {
            // A cancellation without an error goes to OnCanceled, not OnError.
            if (e.Cancelled && e.Error == null)
            {
                OnCanceled();
                m_ResolveHandler = null;
                return;
            }
            //解析成功，触发成功事件
            if (e.Error == null &&  m_ResolveHandler != null)
            {
                // If the resolver returns null, the code falls through to OnError with e.Error
                // null.
                var list = m_ResolveHandler(e.Result);
                if (list != null)
                {
                    m_ProgramList = list;
                    OnSucceed();
                    m_ResolveHandler = null;
                    // The poll timer only starts if the loaded date is today.
                    init_PollTimer();
                    return;
                }
            }

            OnError(e.Error);
            m_ResolveHandler = null;
        }

        //遍历，把当前时间之前的节目过滤掉
        void filter()
        {
            //使用和今天相同的算法，返回当前时间之前节目集
            DateTime now = DateTime.UtcNow;
            // Example with programmes at 08:00, 09:00 and 10:00 and now at 09:50: 08:00 and 09:00
            // have started. 09:00, the last of them, is kept as the current programme, and 08:00
            // is marked expired. The view becomes 09:00 and 10:00; 09:00 is flagged live, and
            // 10:00 starts within 15 minutes, so it becomes enabled.
            var startedQuery = from item in m_ProgramList where item.StartUTCDateTime <= now select item;
            var started = startedQuery.ToList();
            if (started.Count > 0)
            {
                //去除最后一个（目前尚未确定是否返回数据包含的最后一个节目）
                started.RemoveAt(started.Count - 1);
                foreach (var item in started)
                {
                    item.IsExpired = true;
                    item.IsLivePrompt = false;
                    item.IsLive = false;
                }
                // The view keeps the original order of the remaining items.
                m_FilterList = m_ProgramList.Except(started).ToList();
            }
            else
            {
                m_FilterList = m_ProgramList;
            }
            if (m_FilterList.Count > 0)
            {
                // If nothing has started yet, the first upcoming programme is still flagged live.
                m_FilterList[0].IsLivePrompt = true;
                m_FilterList[0].IsLive = true;
            }
            if (m_FilterList.Count > 1)
            {
                if ((m_FilterList[1].StartUTCDateTime - now).TotalMinutes <= 15)
                {
                    // Nothing in this class sets it back to false.
                    m_FilterList[1].IsLPEnabled = true;
                }
            }
        }

        DispatcherTimer m_PollTimer;
        void init_PollTimer()
        {
            // Only one timer exists per model, and only for today's date.
            if (EpgDate != DateTime.UtcNow.Date || m_PollTimer != null)
            {
                return;
            }
            m_PollTimer = new DispatcherTimer();
            m_PollTimer.Interval = TimeSpan.FromMilliseconds(60000);
            m_PollTimer.Tick += (s, e) =>
            {
                startPoll();
            }; 
            m_PollTimer.Start();
        }

        //定时刷新过滤源
        void startPoll()
        {
            filter();
        }
    }
}

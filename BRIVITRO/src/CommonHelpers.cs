/*
 * Helpers for tiles, feedback, column items, programme guides and notification switching. Most of
 * them post a small XML body that carries the device id twice plus an escaped payload through
 * WebClient.UploadStringAsync, then report through a completion delegate or event.
 * TileCommonMethod shows toast prompts around tile creation and reacts when its TileCreateHepler
 * completes. Two value converters map a bool to on/off text or to a theme brush. AllEpgManager, a
 * singleton, keeps one ChannelEpglItem per channel name and polls them on dispatcher timers; each
 * item fetches its guide and pushes the current programme back through the manager's event, and
 * both lists are saved and restored across deactivation. EpgChannelHelper opens or closes
 * notifications and tells the server through the tile upload helper from CommCenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Net;
using System.Net.NetworkInformation;
using System.Security;

using Microsoft.Phone.Tasks;
using Microsoft.Phone.Net.NetworkInformation;
using System.Windows.Ink;
using Microsoft.Phone.Controls;
using System.Windows.Controls;
using Microsoft.Phone.Shell;
using System.Xml.Serialization;
using Microsoft.Phone.Info;
using System.Windows.Documents;
using System.IO.IsolatedStorage;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace BRIVITRO
{ 
    ////通用方法集
    public class TileCommonMethod: CommonMethod
    {


        /// <summary>
        /// Set by ShowTileCreatePrompt and read by TileCreateCompleted. Each new prompt replaces
        /// the reference, so a completion only hides or rewrites the most recent prompt.
        /// </summary>
        public Coding4Fun.Phone.Controls.ToastPrompt m_TileCreatePrompt;


        /// <summary>
        /// Created by InitTileCreateHepler with TileCreateCompleted attached, and null until that
        /// call.
        /// </summary>
        public TileCreateHepler m_TileCreateHepler;



        /// <summary>
        /// Shown when a tile is requested while the previous one is still being created.
        /// </summary>
        public virtual void ShowTileConPrompt()
        {

            // A new toast is built on each call and no hide delay is set, so the control's default
            // timing applies. It is not stored, so nothing can hide it early.
            Coding4Fun.Phone.Controls.ToastPrompt imgPrompt = new Coding4Fun.Phone.Controls.ToastPrompt
            {
                FontSize = 28,
                Opacity = 1,
                Title = "定制磁贴",
                Message = "抱歉，最近一个磁贴定制还未完成，请稍候再试。",
                TextWrapping = TextWrapping.Wrap

            };
            imgPrompt.Show();
        }



        /// <summary>
        /// Uses the same layout as ShowTileConPrompt to say the tile already exists. Like that
        /// prompt, it is not kept in a field.
        /// </summary>
        public void ShowTileExist()
        {

            Coding4Fun.Phone.Controls.ToastPrompt imgPrompt = new Coding4Fun.Phone.Controls.ToastPrompt
            {
                FontSize = 28,
                Opacity = 1,
                Title = "定制磁贴",
                Message = "抱歉，磁贴已经存在",
                TextWrapping = TextWrapping.Wrap

            };
            imgPrompt.Show();
        }

        /// <summary>
        /// The null check keeps repeated calls from making a second helper, so TileCreateCompleted
        /// is attached once and runs once per completion.
        /// </summary>
        public void InitTileCreateHepler()
        {
            if (m_TileCreateHepler == null)
            {
                m_TileCreateHepler = new TileCreateHepler();
                m_TileCreateHepler.m_CompletedHandler += TileCreateCompleted;
            }
        }


        /// <summary>
        /// The prompt is kept in a field so the completion handler can hide it or change its text;
        /// it hides itself after 10 seconds.
        /// </summary>
        public void ShowTileCreatePrompt(string title, string msg)
        {
            m_TileCreatePrompt = new Coding4Fun.Phone.Controls.ToastPrompt
            {
                Opacity = 1,
                FontSize = 28,
                Title = title,
                Message = msg,
                MillisecondsUntilHidden = 10000,
                TextWrapping = TextWrapping.Wrap

            };
            m_TileCreatePrompt.Show();
        }

        /// <summary>
        /// Any exception is swallowed, for example when no prompt was shown before completion
        /// arrived.
        /// </summary>
        public virtual void TileCreateCompleted(object sender, TileCreateCompletedEventArgs args)
        {
            try
            {
                // On success the prompt is hidden at once. On failure it stays up with a failure
                // message until the 10 second timeout set when it was shown.
                if (args.IsSuccessed)
                {
                    m_TileCreatePrompt.Hide();

                }
                else
                {
                    m_TileCreatePrompt.Message = "抱歉，磁贴定制失败，请稍候再试。";
                }
            }
            catch (Exception)
            {

            }
        }
    }





    /// <summary>
    /// Sends a channel's tile or notification state to the server; sType defaults to "add".
    /// </summary>
    public class UploadedTileHelper
    {
        public void UpLoadData(string sUrl, string sChannelUri, string sChannelName, string sKey, string sType="add")
        {
            // The device id fills both imei and imsi. uri, name and key are XML-escaped, while
            // sType goes in as given, so the shown callers pass fixed words such as openall and
            // closeall.
            string sFormat = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<info>" +
                "<imei>{0}</imei>" +
                "<imsi>{1}</imsi>" +
                "</info>" +
                "<data>" +
                "<uri>{2}</uri>" +
                "<name>{3}</name>" +
                "<key>{4}</key>" +
                "<type>{5}</type>" +
                "</data>";

            string sBody = string.Format(sFormat, App.DeviceUnId, App.DeviceUnId, SecurityElement.Escape(sChannelUri), SecurityElement.Escape(sChannelName), SecurityElement.Escape(sKey), sType);
            // A new client is made on each call and not kept, so an upload cannot be cancelled.
            // Overlapping uploads each raise CompletedHandler for whoever is subscribed when they
            // finish.
            WebClient wc = new WebClient();
            wc.UploadStringCompleted +=
                new UploadStringCompletedEventHandler(UpLoadStringCompletedCallBack);
            wc.UploadStringAsync(new Uri(sUrl, UriKind.Absolute), sBody);

        }

        private void UpLoadStringCompletedCallBack(object sender, UploadStringCompletedEventArgs e)
        {
            // Only a network error counts as failure; the reply body is not read.
            CustomCompletedEventArgs arg = new CustomCompletedEventArgs
            {
                State = e.Error == null ? CompletedState.ReqSuccessed : CompletedState.ReqFailed
            };

            if (CompletedHandler != null)
            {
                CompletedHandler(this, arg);

            }

        }

        /// <summary>
        /// Every upload from this instance shares these subscribers. EpgChannelHelper attaches just
        /// before uploading and detaches in its handler.
        /// </summary>
        public event UpLoadLPCompletedNotufy CompletedHandler;
    }


    //发送结果
    public class ShareCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// The setters are internal, so only code in the same assembly fills in a result.
        /// </summary>
        public string ErrorText { get; internal set; }

        //是否发送成功
        public Boolean IsSendSuccess { get; internal set; }

        //所属平台
        public Platform PForm { get; internal set; }


    }


    //磁贴实时(开启|关闭)转换
    public class OffOnConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Turns a bool into on or off text. targetType must be non-null, though it does not change
        /// the result.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType == null)
                throw new ArgumentNullException("targetType");

            // A null or false value shows "关闭"; any non-bool value also falls through to "关闭".
            if (value is bool? || value == null)
            {
                // This cast cannot throw here, because value is either null or a boxed bool.
                bool? v = (bool?)value;
                if(v!=null&&(bool)v)
                {
                    return "开启";
                }else{
                   return  "关闭";
                }
            }

            return "关闭";

        }

        /// <summary>
        /// Throws NotSupportedException, so bindings that use this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //Not used
            throw new NotSupportedException();
        }
    }



    //控制项转换器
    public class FGroundConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Uses the same bool test as OffOnConverter but returns a brush looked up by key in the
        /// application resources.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType == null)
                throw new ArgumentNullException("targetType");
            // An enabled (true) value uses the accent brush; null, false or a non-bool value uses
            // the disabled brush.
            if (value is bool? || value == null)
            {
                bool? v = (bool?)value;
                if (v != null && (bool)v)
                {
                    return    Application.Current.Resources["PhoneAccentBrush"];
                }
                else
                {
                    return Application.Current.Resources["CustomPhoneDisBrush"];
                }
            }

            return   Application.Current.Resources["CustomPhoneDisBrush"];
        }

        /// <summary>
        /// Throws as well, so this converter is for one-way bindings only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //Not used
            throw new NotSupportedException();
        }
    }




    //反馈控制器
    public class FeedbackHelper
    {
        /// <summary>
        /// Set by each UpLoadMsg and cleared after the first completion reports.
        /// </summary>
        protected DownLoadDataCompletedNotify m_CompletedHandler;
        /// <summary>
        /// Only the latest client is kept, so CancelWorking can reach only the most recent upload.
        /// </summary>
        private   WebClient m_WebClient;
        public void UpLoadMsg(string url, string sMsg, DownLoadDataCompletedNotify  completedhandler)
        {
            m_CompletedHandler = completedhandler;
            string sString =
                         string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                             "<info>" +
                             "<imei>{0}</imei>" +
                             "<imsi>{1}</imsi>" +
                             "</info>" +
                             "<data>" +
                             "<word>{2}</word>" +
                             "</data>"
                             ,

                         App.DeviceUnId,
                         App.DeviceUnId,
                         SecurityElement.Escape(sMsg)
                         );

            m_WebClient = new WebClient();

            m_WebClient.UploadStringCompleted +=
                       new UploadStringCompletedEventHandler(UpLoadStringCompletedCallBack);

            m_WebClient.UploadStringAsync(new Uri(url, UriKind.Absolute), sString);
        }


        /// <summary>
        /// After a cancel the callback still runs with Cancelled set. The handler then gets args
        /// whose State was left at its default.
        /// </summary>
        public void CancelWorking()
        {
            if(m_WebClient!=null&&m_WebClient.IsBusy)
            {
                m_WebClient.CancelAsync();
            }
        }
        /// <summary>
        /// Subclasses can override this to read the reply. The base version never looks at
        /// e.Result.
        /// </summary>
        protected virtual void UpLoadStringCompletedCallBack(object sender,
                                                   UploadStringCompletedEventArgs e)
        {
            CustomCompletedEventArgs arg = new CustomCompletedEventArgs();

            // State stays at its default unless the upload finished without cancel or error.
            if (!e.Cancelled && e.Error == null)
            {
                arg.State = CompletedState.ReqSuccessed;
            }


            if (m_CompletedHandler != null)
            {
                // The handler is cleared after one call, so each UpLoadMsg reports at most once.
                m_CompletedHandler(sender,  arg);
                m_CompletedHandler = null;
            }
        }

    }



    //定制栏目内容请求助手
    public class ColItemnReqHelper
    {

        /// <summary>
        /// Holds the first item of the last reply that parsed to a non-empty list. ColItem reads it
        /// once the handler reports success.
        /// </summary>
        private ColumnItem m_ColumnItem;
        /// <summary>
        /// Set only on a network or resolver failure. A reply that parses to a null or empty list
        /// leaves it as it was.
        /// </summary>
        private ModelErrorCode m_ErrorCode;
        protected DownLoadDataCompletedNotify m_CompletedHandler;
        private Func<string, List<ColumnItem>> m_ResolveHandler;
        public ColumnItem ColItem
        {
            get { return m_ColumnItem; }
            set
            {
                if (m_ColumnItem != value)
                {
                    m_ColumnItem = value;
                }
            }
        }


        public ModelErrorCode ErrorCode
        {
            get
            {
                return m_ErrorCode;

            }
            set
            {
                if (m_ErrorCode != value)
                {
                    m_ErrorCode = value;
                }
            }
        }
        /// <summary>
        /// Each call overwrites the handler and resolver before its upload starts, and uses a new
        /// client that is not kept. If two replies come back, the first consumes the resolver and
        /// the second reports ResolveError.
        /// </summary>
        public void ReqColItem(string url, string sName, Func<string, List<ColumnItem>> resolveHandler, DownLoadDataCompletedNotify handler)
        {

            m_CompletedHandler = handler;
            m_ResolveHandler = resolveHandler;

            string sString =
                        string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                            "<info>" +
                            "<imei>{0}</imei>" +
                            "<imsi>{1}</imsi>" +
                            "</info>" +
                            "<data>" +
                            "<name>{2}</name>" +

                            "</data>"
                            ,

                        App.DeviceUnId,
                        App.DeviceUnId,
                        SecurityElement.Escape(sName)
                        );

            WebClient wc = new WebClient();

            wc.UploadStringCompleted +=
                       new UploadStringCompletedEventHandler(UpLoadStringCompletedCallBack);

            wc.UploadStringAsync(new Uri(url, UriKind.Absolute), sString);
        }



        private void UpLoadStringCompletedCallBack(object sender,
                                                   UploadStringCompletedEventArgs e)
        {
            CustomCompletedEventArgs arg = new CustomCompletedEventArgs
            {
                State = CompletedState.ReqFailed
            };

            // Success needs no network error and at least one parsed item; only the first item is
            // kept.
            if (e.Error == null && m_ResolveHandler != null)
            {

                var list = m_ResolveHandler(e.Result);
                if (list != null && list.Count > 0)
                {
                    m_ColumnItem = list[0];
                    arg.State = CompletedState.ReqSuccessed;
                }

            }
            else
            {
                if (e.Error != null)
                {
                    arg.ErrorCode = ModelErrorCode.NetWorkError;
                }
                else
                {
                    // Reached when there was no network error but no parser was set.
                    arg.ErrorCode = ModelErrorCode.ResolveError;

                }
                m_ErrorCode = arg.ErrorCode;
            }
            // The resolver is cleared on every outcome, but the completion handler is not, so it
            // is called once for each reply.
            m_ResolveHandler = null;
            if (m_CompletedHandler != null)
            {
                // The event args object is passed as the sender, not this helper.
                m_CompletedHandler(e, arg);

            }
        }



    }




    //CCTV栏目节目单
    public class ChannelEpglItem
    {
        /// <summary>
        /// True once a guide reply has parsed. GetCurProgram keeps sending requests until it is
        /// set.
        /// </summary>
        private bool m_IsLoad;
        /// <summary>
        /// The UTC day the stored guide belongs to. It is sent as startdate in yyyy-MM-dd form.
        /// </summary>
        private DateTime m_EpgDate;
        /// <summary>
        /// Replaced, not refilled, by each parsed reply. It is serialized through ProgramItems.
        /// </summary>
        private List<ProgramItem> m_ProgramList = new List<ProgramItem>();
        private string m_sChannelName = "";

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

         [XmlElement]
         public DateTime EpgDate
         {
             get { return m_EpgDate; }
             set
             {
                 if (value != m_EpgDate)
                 {
                     m_EpgDate = value;
                 }
             }
         }

         [XmlElement]
         public bool IsLoad
         {
             get { return m_IsLoad; }
             set
             {
                 if (value != m_IsLoad)
                 {
                     m_IsLoad = value;
                 }
             }
         }

          /// <summary>
          /// With no setter, XmlSerializer adds items to the existing list on deserialization
          /// instead of replacing it.
          /// </summary>
          [XmlElement]
         public List<ProgramItem> ProgramItems
        {
            get { return m_ProgramList; }
        }



         /// <summary>
         /// There are three cases. If nothing is loaded yet, it fetches. If the loaded guide is for
         /// an earlier UTC day, say yesterday's, it clears and fetches today's. Otherwise it
         /// reports from the stored list with no request.
         /// </summary>
         public void GetCurProgram(string url)
         {

             if (!m_IsLoad)
             {
                 reqData(url);
                 return;
             }

             // A guide from a previous UTC day is thrown away and reloaded for today.
             if (EpgDate.Date != DateTime.UtcNow.Date)
             {
                 m_IsLoad = false;
                 m_ProgramList.Clear();
                 // The time of day is kept here, but only the date part is compared and sent.
                 EpgDate = DateTime.UtcNow ;
                 reqData(url);
                 return;
             }

             Notify();
         }

         private void reqData(string url)
         {
             // days is fixed at 1, so each request asks for one day starting at EpgDate.
             string sString =
                 string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                     "<info>" +
                     "<imei>{0}</imei>" +
                     "<imsi>{1}</imsi>" +
                     "</info>" +
                     "<data>" +
                     "<channel>{2}</channel>" +
                     "<startdate>{3}</startdate>" +
                     "<days>{4}</days>" +
                     "</data>"
                     ,

                 App.DeviceUnId,
                 App.DeviceUnId,
                 SecurityElement.Escape(m_sChannelName),
                 m_EpgDate.ToString("yyyy-MM-dd"),
                 1);

             // The client is not kept. A poll that comes while a request is pending starts a
             // second request for the same channel.
             WebClient wc = new WebClient();

             wc.UploadStringCompleted +=
                        new UploadStringCompletedEventHandler(UpLoadStringCompletedCallBack);

             wc.UploadStringAsync(new Uri(url, UriKind.Absolute), sString);
         }

         private void UpLoadStringCompletedCallBack(object sender,
                                                    UploadStringCompletedEventArgs e)
         {

             // On cancel or error nothing is reported; the next poll tries again.
             if (e.Cancelled || e.Error != null)
             {
                 return;
             }

             List<ProgramItem> list = EpgResolve.ResolveData(e.Result);
             // A null parse keeps the old list; an empty list is accepted and marks the guide as
             // loaded.
             if (list != null)
             {
                 m_ProgramList = list;
                 m_IsLoad = true;
                 Notify();
             }


         }

         /// <summary>
         /// Reports through the singleton, so every channel reaches one shared event, and
         /// ChannelName tells listeners which channel it was. It runs on each poll of a loaded
         /// guide, even when the programme has not changed.
         /// </summary>
         private void Notify()
         {
            var args= new ProgramChangeEventArgs
             {
                 ChannelName = ChannelName,
                 CurProgrom = GetCurrentProgramMsg()
             };

                AllEpgManager.Instance.NotifyProgramChanged(args);
         }

         /// <summary>
         /// Returns the last program whose start is at or before now, which assumes the list is
         /// sorted by start time; if all start later, the first one; if empty, "".
         /// </summary>
         private string GetCurrentProgramMsg()
         {
             if (m_ProgramList.Count > 0)
             {
                 var now = DateTime.UtcNow;
                 // For example, with starts at 08:00, 09:00 and 10:00 and now at 09:30, the filter
                 // keeps 08:00 and 09:00, and the 09:00 entry is returned. The comparison is
                 // against UtcNow, so StartUTCDateTime must hold UTC times.
                 var list = m_ProgramList.Where(item => item.StartUTCDateTime <= now);
                 var tempList = list.ToList();
                 if (tempList.Count > 0)
                 {
                     return tempList[tempList.Count-1].ProgramMsg;
                 }


                 return    m_ProgramList[0].ProgramMsg;

             }
             return "";
         }


    }



    //轮询,所有CCTV栏目的节目单
    ///////////////////////////////////////////////////////
    public class ProgramChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Starts with empty strings, so a listener reading args that were never filled sees "" and
        /// not null.
        /// </summary>
        public ProgramChangeEventArgs()
        {
            ChannelName = "";
            CurProgrom = "";

        }

        public string ChannelName { get; internal set; }
        public string CurProgrom { get; internal set; }
    }

    ///////////////////////////////////////////////////////


    public class AllEpgManager
    {
        /// <summary>
        /// Raised for each channel whenever its guide is reported, whether or not the programme
        /// changed.
        /// </summary>
        public event EventHandler<ProgramChangeEventArgs> ProChangNotifyHandler;
        /// <summary>
        /// Single shared instance. The private constructor stops any other instance from being
        /// made.
        /// </summary>
        public static readonly AllEpgManager Instance = new AllEpgManager();
        /// <summary>
        /// Created on the first UpdateChannelList or by Activated, and ticks every 3 minutes from
        /// then on.
        /// </summary>
        private DispatcherTimer m_PollTimer;
        /// <summary>
        /// One-shot timer for the first poll after an update or a restore. Each call to
        /// init_StartTimer replaces it, and its own tick sets it to null.
        /// </summary>
        private DispatcherTimer m_StartTimer;

        /// <summary>
        /// Delay in ms before the first poll: 20 s the first time, 1 s after the first start tick
        /// has run.
        /// </summary>
        private int m_nStartDelay = 20000;
        /// <summary>
        /// Every channel item polls this one endpoint.
        /// </summary>
        private readonly string m_sEpgUrl = "http://203.0.113.10/fcgi-bin/wegplist";

        private AllEpgManager()
        {

        }


        /// <summary>
        /// Holds the names already registered, in the same order as m_DataList. It is used to skip
        /// known names and to decide whether Activated restarts polling.
        /// </summary>
        private List<string> m_KeyList=new List<string>();
        private List<ChannelEpglItem> m_DataList = new List<ChannelEpglItem>();

         public void UpdateChannelList(List<string> keyList)
         {
             // Only channel names not yet registered are added; duplicates are skipped.
             var itemList = keyList.Except(m_KeyList).ToList();
             foreach (var item in itemList)
             {
                 // EpgDate starts at today's UTC date, so the first fetch asks for today's guide.
                 var data = new ChannelEpglItem
                 {
                     ChannelName = item,
                     EpgDate = DateTime.UtcNow.Date

                 };
                 m_DataList.Add(data);
                 m_KeyList.Add(item);
             }

             if (m_PollTimer == null)
             {
                 init_PollTimer();
             }

             // Each update starts a one-shot poll after the start delay and restarts the 3 minute
             // poll timer.
             init_StartTimer();
             m_PollTimer.Stop();
             m_PollTimer.Start();
        }



        private void init_PollTimer()
        {
            m_PollTimer = new System.Windows.Threading.DispatcherTimer();
            // Guides are polled every 180000 ms, that is 3 minutes.
            m_PollTimer.Interval = System.TimeSpan.FromMilliseconds(180000);
            m_PollTimer.Tick += (s, e) =>
            {
                startPoll();
            };
            m_PollTimer.Start();
        }

        /// <summary>
        /// Each item either sends its own request or reports from its stored list. The loop does
        /// not wait for any reply.
        /// </summary>
        private void startPoll()
        {
            foreach (var item in m_DataList)
            {
              
                item.GetCurProgram(m_sEpgUrl);
            }
        }

       /// <summary>
       /// Public so that channel items can raise the manager's event from outside it.
       /// </summary>
       public void  NotifyProgramChanged(ProgramChangeEventArgs args)
        {
           if (ProChangNotifyHandler != null)
           {
               ProChangNotifyHandler(this, args);
           }
        }


        private void init_StartTimer()
        {
            // The delay is read when the timer is created. The first update therefore waits 20 s,
            // and timers made after the first tick wait 1 s.
            m_StartTimer = new System.Windows.Threading.DispatcherTimer();
            m_StartTimer.Interval = System.TimeSpan.FromMilliseconds(m_nStartDelay);
            m_StartTimer.Tick += (s, e) =>
            {
                m_nStartDelay = 1000;
                startPoll();
                // The start timer is one-shot: the timer that ticked stops, even when a later
                // update has already put a newer one in the field, and is dropped.
                ((DispatcherTimer)s).Stop();
                m_StartTimer = null;


            };
            m_StartTimer.Start();
        }


        //restore
        private static readonly string m_sKeyListKey = "AllEpgKeyList";
        private static readonly string m_sDataListKey = "AllEpgDataList";

        /// <summary>
        /// Restores the channel and guide lists saved by Deactivated and removes them from the
        /// state store; polling restarts only if channels were restored.
        /// </summary>
        public void Activated()
        {
            // Restored values are read back with as, so each list is replaced by whatever object
            // was stored under its key.
            if (PhoneApplicationService.Current.State.ContainsKey(m_sKeyListKey))
            {

                m_KeyList = PhoneApplicationService.Current.State[m_sKeyListKey]
                    as List<string>;
                PhoneApplicationService.Current.State.Remove(m_sKeyListKey);

            }

            if (PhoneApplicationService.Current.State.ContainsKey(m_sDataListKey))
            {

                m_DataList = PhoneApplicationService.Current.State[m_sDataListKey] as List<ChannelEpglItem>;
                PhoneApplicationService.Current.State.Remove(m_sDataListKey);

            }

            // The timers restart only if channels came back. The start timer then uses the current
            // m_nStartDelay.
            if (m_KeyList.Count > 0)
            {
                init_StartTimer();
                init_PollTimer();

            }
        }

        /// <summary>
        /// Saves both lists to the page-independent state store so a resumed app keeps its
        /// channels.
        /// </summary>
        public void Deactivated()
        {

            // Both lists go under the fixed keys that Activated reads back.
            PhoneApplicationService.Current.State[m_sKeyListKey] = m_KeyList;

            PhoneApplicationService.Current.State[m_sDataListKey] = m_DataList;


        }

    }





    //订阅Epg
    public class EpgChannelHelper
    {
        /// <summary>
        /// Raised once for each Open or Close outcome. On success the args are sent with ErrorCode
        /// left unset.
        /// </summary>
        public event EventHandler<ChannelEventArgs> CompletedHandler;

        /// <summary>
        /// If notifications are not open yet, registration is started and RegChannelCallBack tells
        /// the server once it is registered; otherwise the server is told to switch all prompts on.
        /// </summary>
        public void Open()
        {
            if (!AppNotifyManager.Instance.IsOpen())
            {
                if (AppNotifyManager.Instance.Open())
                {
                    AppNotifyManager.Instance.RegChanneComHander +=
                        RegChannelCallBack;
                }
                else
                {
                    // Registration could not start, so failure is reported at once and the server
                    // is not contacted.
                    var args = new ChannelEventArgs {ErrorCode = ChanErrorCode.RegError};
                    CompletedNotify(args);
                }
            }
            else
            {

                // The handler is attached before the upload starts, so a fast reply still reaches
                // it.
                CommCenter.Instance.GetUploadedTileHelper().CompletedHandler += UpLoadLivePromptCompleted;
                CommCenter.Instance.UpLoadedTileInfo("", "", "openall");
            }
        }


        /// <summary>
        /// Unlike Open, this does not check or change notification registration. It only sends
        /// closeall to the server.
        /// </summary>
        public void Close()
        {

            CommCenter.Instance.GetUploadedTileHelper().CompletedHandler += UpLoadLivePromptCompleted;
            CommCenter.Instance.UpLoadedTileInfo("", "", "closeall");

        }
        private void UpLoadLivePromptCompleted(object sender, CustomCompletedEventArgs e)
        {
            // The handler is detached after one reply so repeated Open or Close calls do not pile
            // up handlers.
            CommCenter.Instance.GetUploadedTileHelper().CompletedHandler -= UpLoadLivePromptCompleted;
            var args = new ChannelEventArgs();
            // Any state other than success is reported as NetWorkError. The upload helper reports
            // failure only on a network error.
            if (e.State != CompletedState.ReqSuccessed)
            {
                args.ErrorCode = ChanErrorCode.NetWorkError;
            }

            CompletedNotify(args);
        }
        private void RegChannelCallBack(object sender, bool bIsSuccessed)
        {
            // Detached after one call for the same reason.
            AppNotifyManager.Instance.RegChanneComHander -= RegChannelCallBack;
            if (bIsSuccessed)
            {
                CommCenter.Instance.GetUploadedTileHelper().CompletedHandler += UpLoadLivePromptCompleted;
                CommCenter.Instance.UpLoadedTileInfo("", "", "openall");
                return;
            }

            var args = new ChannelEventArgs();

            if (!bIsSuccessed)
            {
                args.ErrorCode = ChanErrorCode.RegError;
            }

            CompletedNotify(args);
        }

        private void CompletedNotify(ChannelEventArgs args)
        {
            if (CompletedHandler != null)
            {
                CompletedHandler(this, args);
            }
        }



    }








}

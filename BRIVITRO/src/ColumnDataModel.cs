using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;

namespace BRIVITRO
{
    public class ColumnDataModel : UpAndMoreModelBase
    {
        public ColumnDataModel()
        {
            m_VodList = new ObservableCollection<VodItem>();
        }

        [System.Xml.Serialization.XmlElement]
        public ObservableCollection<VodItem> VodItems { get { return m_VodList; } }

        /// <summary>
        /// 对应栏目名称
        /// </summary>
        private string m_sColumn = "";
        [System.Xml.Serialization.XmlElement]
        public string Column
        { 
            get { return m_sColumn; } 
            set
            {
                if(value != m_sColumn)
                {
                    m_sColumn = value;
                }
            }
        }

        private WebClient m_WebClient = null;
        /// <summary>
        /// 每次拉取最大数量
        /// </summary>
        private readonly int m_stnMaxRequestItems = 15;

        /// <summary>
        /// 判断栏目数据否已经加载
        /// </summary>
        /// <param name="sColumn"></param>
        /// <returns></returns>
        public bool DataIsLoad(string sColumn)
        { 
            // The list counts as loaded only for the same column and only when it is not empty. An
            // empty list always triggers a new request.
            if(m_sColumn == sColumn && m_VodList != null && m_VodList.Count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// 请求栏目下前15部视频
        /// </summary>
        public void GetData(string url, string sColumn, Func<string, List<VodItem>> resolveHandler, DownLoadDataCompletedNotify handler)
        {
            //if data exsit,direct notify
            if (m_sColumn == sColumn && m_VodList!=null && m_VodList.Count > 0)
            {
                AlreadyLoadedNotify(handler);
                return;
            }

            m_CompletedHandler = handler;
            m_ResolveHandle = resolveHandler;
            m_sColumn = sColumn;

            reqData(url, sColumn, 0, 0, UpLoadStringCompletedCallBack);
        }

        /// <summary>
        /// 请求栏目下前15部视频(更新)
        /// </summary>
        public void UpdateData(string url, string sColumn, Func<string, List<VodItem>> resolveHandler, DownLoadDataCompletedNotify handler)
        {
            m_CompletedHandler = handler;
            m_ResolveHandle = resolveHandler;
            m_sColumn = sColumn;

            reqData(url, sColumn, 0, 0, UpLoadStringCompletedCallBack);
        }

        /// <summary>
        /// Pages by time. The AddTime of the last item becomes the EndTime in seconds since 1970,
        /// so the server returns the next older batch.
        /// </summary>
        public void GetMoreData(string url, string sColumn, Func<string, List<VodItem>> resolveHandler, DownLoadDataCompletedNotify handler)
        {
            m_CompletedHandler = handler;
            m_ResolveHandle = resolveHandler;

            //last item
            if (m_VodList != null && m_VodList.Count > 0)
            {
                DateTime lastAddTime;
                // If AddTime does not parse, lastAddTime stays DateTime.MinValue and span comes out
                // negative. AddTime is stored as MM-dd HH:mm:ss with no year, so parsing fills in
                // the current year.
                DateTime.TryParse(m_VodList[m_VodList.Count - 1].AddTime, out lastAddTime);
                TimeSpan span = lastAddTime - new DateTime(1970, 1, 1, 0, 0, 0); //the delta of lastAddTime - epoch
                // Ticks are 100 ns, so dividing by 10,000,000 gives seconds. For example, 2
                // January 1970 00:00 gives 86400.
                reqData(url, sColumn, 0, span.Ticks/10000000, MoreULStringCompletedCallBack);
            }
            else
            {
                reqData(url, sColumn, 0, 0, MoreULStringCompletedCallBack);
            }
        }

        /// <summary>
        /// 取消任何工作状态
        /// </summary>
        public void CancelWorking()
        {
            Cancel();
            m_CompletedHandler = null;
            m_ResolveHandle = null;
        }

        private void reqData(string url, string sColumn, long nBTime, long nETime, UploadStringCompletedEventHandler handler)
        {
            // Starting any request first cancels the one in flight, whose answer then reaches no
            // callback and does not touch the list.
            Cancel();

            try
            {
                string reqString = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                        + "<info>"
                        + "<imei>{0}</imei>"
                        + "<imsi>{1}</imsi>"
                        + "</info>"
                        + "<data>"
                        + "<count>{2}</count>"
                        + "<BeginTime>{3}</BeginTime>"
                        + "<EndTime>{4}</EndTime>"
                        + "<name>{5}</name>"
                        + "</data>";
                // The count is always m_stnMaxRequestItems (15). BeginTime is always 0 from its
                // callers.
                reqString = string.Format(reqString, App.DeviceUnId, App.DeviceUnId, m_stnMaxRequestItems, nBTime, nETime, System.Security.SecurityElement.Escape(sColumn));

                m_WebClient = new WebClient();
                m_WebClient.UploadStringCompleted += handler;
                m_WebClient.UploadStringAsync(new Uri(url, UriKind.Absolute), reqString);
            }
            catch (Exception)
            {
                ReqException();

                m_ResolveHandle = null;
                m_CompletedHandler = null;
            }
        }

        private void Cancel()
        {
            if (m_WebClient != null && m_WebClient.IsBusy)
            {
                // Its answer, an error once cancelled, must not reach the callbacks that the next
                // request uses.
                m_WebClient.UploadStringCompleted -= UpLoadStringCompletedCallBack;
                m_WebClient.UploadStringCompleted -= MoreULStringCompletedCallBack;
                m_WebClient.CancelAsync();
                // The client is dropped only when it was busy. An idle client stays referenced
                // until the next request replaces it.
                m_WebClient = null;
            }
        }

    }
}

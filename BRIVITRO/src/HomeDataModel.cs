/*
 * Loads the home page's videos and head pictures from a server in one request and offers the
 * videos grouped by their Column value. GetData or UpdateData store the caller's parser and
 * completion handler. reqData stamps a begin time and posts an XML body asking for 15 items. The
 * completion callback either swaps in new collections or reports an error and clears everything.
 * Grouping happens lazily in GetVodGroupItems, which is also what GetData checks to decide whether
 * data is already loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Serialization;
using System.Windows;
using System.Linq;
using System.Net;
using System.Windows.Documents;

namespace BRIVITRO
{
    public enum HeadPicItemType
    {
        Invalid,
        Pic,
        VodSelect,
        VodColumn,
    }

    /// <summary>
    /// A parser must return both lists non-null; a missing list makes the callback treat the reply
    /// as an error.
    /// </summary>
    public class HomeResult
    {
        public List<VodItem> List;
        public List<HeadPicItem> PicList;
    }
    /// <summary>
    /// One group for grouped display: Key holds the shared Column value and the list holds that
    /// column's videos. A group whose Key is never set keeps the default.
    /// </summary>
    public class VodItemInCategory : List<VodItem>
    {
        public string Key
        {
            get
            {
                return m_sKey;
            }
            set
            {
                if (m_sKey != value)
                {
                    m_sKey = value;
                }
            }
        }
        string m_sKey = "DKey";//栏目名称
    }

    public class HomeDataModel : UpAndMoreModelBase
    {
        public HomeDataModel()
        {            
            m_VodList = new ObservableCollection<VodItem>();
            m_HeadPicList = new ObservableCollection<HeadPicItem>();
            
        }
        [XmlElement]
        public ObservableCollection<VodItem> VodItems
        {
            get { return m_VodList; }
        }

        [XmlElement]
        public ObservableCollection<HeadPicItem> HeadPicItems
        {
            get
            {
                return m_HeadPicList;
            }
        }

        [XmlElement]
        public long BeginTime
        {
            get
            {
                return m_nCurBeginTime;
            }
            set
            {
                if (value != m_nCurBeginTime)
                {
                    m_nCurBeginTime = value;
                }
            }
        }

        /// <summary>
        /// Groups are built once, on the first call that finds videos, from the current videos; a
        /// later successful fetch does not rebuild them.
        /// </summary>
        public ObservableCollection<VodItemInCategory> GetVodGroupItems()
        {
            if (m_VodCategoryList == null || m_VodCategoryList.Count == 0)
            {
                vodByCategory();
            }

            return m_VodCategoryList;
        }

        public void GetData(string url, Func<string, HomeResult> resolveHandler, DownLoadDataCompletedNotify completedhandler)
        {
            // Only built groups count as loaded, so after a successful fetch a second GetData
            // sends another request until GetVodGroupItems has been called.
            if (m_VodCategoryList != null && m_VodCategoryList.Count > 0)
            {
                AlreadyLoadedNotify(completedhandler);
                return;
            }
                
            this.m_CompletedHandler = completedhandler;
            m_ResolveHandler = resolveHandler;
            reqData(url, UpLoadStringCompletedCallBack);
        }

        public void UpdateData(string url, Func<string, HomeResult> resolveHandler, DownLoadDataCompletedNotify completedhandler)
        {
            this.m_CompletedHandler = completedhandler;
            m_ResolveHandler = resolveHandler;
            reqData(url, UpLoadStringCompletedCallBack);
        }

        protected virtual void UpLoadStringCompletedCallBack(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            // The answer of a client that a newer request cancelled and dropped is a cancel too,
            // whatever error it carries.
            if ((e.Cancelled && e.Error == null) || sender != m_WebClient)
            {
                OnCanceled();
                return;
            }

            if (e.Error == null)
            {
                if (m_ResolveHandler != null)
                {
                    HomeResult result = m_ResolveHandler(e.Result);
                    if (result != null && result.List != null && result.PicList != null)
                    {
                        // Both collections are replaced rather than refilled, so VodItems and
                        // HeadPicItems return the new instances from here on; groups that already
                        // exist stay as they were built.
                        m_VodList = new System.Collections.ObjectModel.ObservableCollection<VodItem>(result.List);
                        m_HeadPicList = new System.Collections.ObjectModel.ObservableCollection<HeadPicItem>(result.PicList);
                        OnSucceed();
                        m_ResolveHandler = null;
                        return;
                    }
                }
            }
            // This is also reached when no parser was set or it rejected the reply; in that case
            // OnError gets a null error.
            OnError(e.Error);
            // Clear runs after OnError, so the completion handler is called before it is dropped.
            Clear();
           
         

        }

        private void reqData(string url,UploadStringCompletedEventHandler handler)
        {
            Cancel();

            //默认COUNT
            try
            {
                // This yields whole seconds since the Unix epoch taken from local time, because
                // Ticks / 10,000,000 truncates: 907,000,000 ticks (90.7 s) gives 90. DateTime.Now
                // is local time, so the count includes the local offset from UTC.
                TimeSpan ts = DateTime.Now - (new System.DateTime(1970, 1, 1, 0, 0, 0));
                m_nCurBeginTime = ts.Ticks / 10000000;
                // The device id fills both imei and imsi; count sends m_stnMaxRequestItems, and
                // begintime sends the stamp just taken, which BeginTime also exposes.
                string str = string.Format(@"<?xml version=""1.0"" encoding=""utf-8""?><info><imei>{0}</imei><imsi>{1}</imsi></info><data><count>{2}</count><begintime>{3}</begintime></data>",
                App.DeviceUnId, App.DeviceUnId, m_stnMaxRequestItems, m_nCurBeginTime);
                m_WebClient = new System.Net.WebClient();
                m_WebClient.UploadStringCompleted += handler;
                m_WebClient.UploadStringAsync(new Uri(url, UriKind.Absolute), str);
            }
            catch (Exception)
            {
                ReqException();
                m_ResolveHandler = null;
                // Unlike a failed reply, a throw here leaves the existing collections as they are.
                m_CompletedHandler = null;
            }
        
        }

        private void vodByCategory()
        {
            m_VodCategoryList = new ObservableCollection<VodItemInCategory>();
            // Groups come from the distinct Column values; for example, videos with columns A, B,
            // A give a group A with two items and a group B with one.
            IEnumerable<string> uniqueNames = (m_VodList.Select(item => item.Column)).Distinct();
            foreach (string columnName in uniqueNames)
            {
                VodItemInCategory group = new VodItemInCategory() { Key = columnName };
                IEnumerable<VodItem> tempItems = m_VodList.Where(item => item.Column == columnName);
                foreach (VodItem item in tempItems)
                {
                    group.Add(item);
                }
                m_VodCategoryList.Add(group);
            }
        }
        private void Clear()
        {
            m_VodList.Clear();
            m_HeadPicList.Clear();
            m_ResolveHandler = null;
            m_CompletedHandler = null;
        }
        private void Cancel()
        {
            if (m_WebClient != null && m_WebClient.IsBusy)
            {
                m_WebClient.CancelAsync();
                m_WebClient = null;
            }
        }
        readonly private int m_stnMaxRequestItems = 15;
        private long m_nCurBeginTime = 0;
        private WebClient m_WebClient;
        Func<string, HomeResult> m_ResolveHandler;
        private ObservableCollection<VodItemInCategory> m_VodCategoryList;//分类信息
        private ObservableCollection<HeadPicItem> m_HeadPicList;

    }

}

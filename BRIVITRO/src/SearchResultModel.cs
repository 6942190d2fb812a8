/*
 * Two paging list models fetch video items by posting an XML body with WebClient and keep the
 * results in an observable list from UpAndMoreModelBase. SearchResultModel pages a keyword search
 * and keeps its own offset, which grows by the page size of 15 after each successful reply.
 * HomeMoreDataModel pages a recommended list by begin time and works out its next offset from the
 * items it already holds. In both classes, GetData or GetMoreData stores the caller's parse
 * function and completion callback. reqData then cancels any busy request and starts a new one,
 * whose reply comes back through the base callbacks into the CompletedNotify and
 * MoreDataCompletedNotify overrides.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;


namespace BRIVITRO
{
    ////搜索结果数据模型
    public class SearchResultModel : UpAndMoreModelBase
    {
        public SearchResultModel()
        {
            m_VodList = new ObservableCollection<VodItem> ();
        }
        #region/*Fields***************************/
        private string m_sKeyWord = "";
        /// <summary>
        /// Offset of the next more-page. It stays 0 until a first page succeeds, then becomes 15,
        /// then 30 and so on as each later page succeeds.
        /// </summary>
        private int m_nMoreItems;
        /// <summary>
        /// Page size: sent as count in every request and used as the step the offset advances by
        /// after a success.
        /// </summary>
        private readonly int m_stnMaxRequestItems = 15;
        /// <summary>
        /// Client of the latest request, kept so Cancel can stop it before a new request starts.
        /// </summary>
        private WebClient m_WebClient;
        #endregion

        [XmlElement]
        public ObservableCollection<VodItem> VodItems
        {
            get { return m_VodList; }
        }

        /// <summary>
        /// GetMoreData only proceeds when its keyword equals this value, so setting it decides
        /// which search can be continued.
        /// </summary>
        [XmlElement]
        public string KeyWord
        {
            get { return m_sKeyWord; }
            set
            {
                if (value != m_sKeyWord)
                {
                    m_sKeyWord = value;
                }
            }

        }



        public void GetData(string url,string sKeyWord, Func<string, List<VodItem>> resolveHandler, DownLoadDataCompletedNotify handler)
        {
            m_CompletedHandler = handler;
            m_ResolveHandle = resolveHandler;
            m_sKeyWord = sKeyWord;
            // The paging offset belongs to the earlier search: more after a failed first page
            // starts at 0.
            m_nMoreItems = 0;

            // A new search always starts at offset 0; the paging offset is set to the page size
            // when the first page succeeds.
            reqData(url, sKeyWord, 0, UpLoadStringCompletedCallBack);
        }

        public void GetMoreData(string url, string sKeyWord, Func<string, List<VodItem>> resolveHandler, DownLoadDataCompletedNotify handler)
        {
            // A different keyword means the stored offset belongs to another search. The caller
            // gets ReqFailed at once, no request is sent, and the stored handlers stay those of
            // the earlier call.
            if(sKeyWord != m_sKeyWord)
            {
                if (handler != null)
                {
                    var e = new CustomCompletedEventArgs { State = CompletedState.ReqFailed };
                    handler(this, e);
                    handler = null;
                }
                return;
            }
            m_CompletedHandler = handler;
            m_ResolveHandle = resolveHandler;
      
            // Example: after a successful first page and one successful more-page, m_nMoreItems is
            // 30, so this asks for items from 30 on.
            reqData(url,sKeyWord, m_nMoreItems, MoreULStringCompletedCallBack);
        }


        public void Clear()
        {
            Cancel();
            ClearData();
        }

        #region/*Reqdata***************************/
        /// <summary>
        /// Builds the XML body from the device id, keyword, offset and page size, then posts it
        /// asynchronously. The handler passed in decides whether the reply is treated as a first
        /// page or a more-page.
        /// </summary>
        private void reqData(string url, string sKeyWord, int nStart , UploadStringCompletedEventHandler handler)
        {
            Cancel();

            try
            {
                

                // The keyword is escaped, so a '<' or '&' in it stays text.
                string sString =
                string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                    "<info>" +
                    "<imei>{0}</imei>" +
                    "<imsi>{1}</imsi>" +
                    "</info>" +
                    "<data>" +
                    "<word>{2}</word>" +
                    "<start>{3}</start>" +
                    "<count>{4}</count>" +
                    "</data>"
                    ,

                App.DeviceUnId,
                App.DeviceUnId,
                System.Security.SecurityElement.Escape(sKeyWord),
                nStart,
                m_stnMaxRequestItems);

                // Each request gets a fresh client, and the earlier one has already been cancelled
                // if it was busy.
                m_WebClient = new WebClient();
                m_WebClient.UploadStringCompleted += handler;
                m_WebClient.UploadStringAsync(new Uri(url, UriKind.Absolute), sString);

            }
            catch (Exception)
            {
                // A failure while building or starting the request is reported through the base
                // class, and the parse function is dropped. For example, a url that is not
                // absolute makes the Uri constructor throw.
                ReqException();
                m_ResolveHandle = null;
            }
        }
        #endregion

        #region/*Support***************************/
        protected override void CompletedNotify(object sender, CustomCompletedEventArgs e)
        {
            if (e.State == CompletedState.ReqSuccessed)
            {
                // Assigned, not added, so a successful first page always leaves the offset at
                // exactly one page.
                m_nMoreItems = m_stnMaxRequestItems;
            }

            base.CompletedNotify(sender,e);
        }

        protected override void MoreDataCompletedNotify(object sender, CustomCompletedEventArgs e)
        {
            if (e.State == CompletedState.ReqSuccessed)
            {
                m_nMoreItems += m_stnMaxRequestItems;

            }
            // Unlike HomeMoreDataModel, this override calls the stored completion callback itself
            // rather than the base implementation.
            if (m_CompletedHandler != null)
            {
                m_CompletedHandler(sender, e);
            }

        }
        private void Cancel()
        {
            // Only a busy client is cancelled and forgotten; an idle one stays referenced until
            // reqData replaces it.
            if (m_WebClient != null && m_WebClient.IsBusy)
            {
                m_WebClient.CancelAsync();
                m_WebClient = null;
            }
        }

        #endregion
    }



    //////////////////////////////HomeMoreDataModel///////////////////////////////

    ////主页最新推荐
    public class HomeMoreDataModel : UpAndMoreModelBase
    {
        public HomeMoreDataModel()
        {
            m_VodList = new ObservableCollection<VodItem>();
        }
        #region/*Fields***************************/
        /// <summary>
        /// Begin time sent with every request; it changes only through BeginTime.
        /// </summary>
        private long m_nCurBeginTime;
        private int m_nMoreItems;
        /// <summary>
        /// Offset the first page was requested at; GetMoreData adds the number of held items to it.
        /// </summary>
        private int m_nStartCount;
        private readonly int m_stnMaxRequestItems = 15;
        private WebClient m_WebClient;

        #endregion

        [XmlElement]
        public ObservableCollection<VodItem> VodItems
        {
            get { return m_VodList; }
        }

        [XmlElement]
        public long BeginTime
        {
            get { return m_nCurBeginTime; }
            set
            {
                if (value != m_nCurBeginTime)
                {
                    m_nCurBeginTime = value;
                }
            }

        }




        public void GetData(string url,int nStart, Func<string, List<VodItem>> resolveHandler, DownLoadDataCompletedNotify handler)
        {
            // Once items are held the list is not reloaded. The caller is told through
            // AlreadyLoadedNotify, and its parse function and callback are not stored.
            if (m_VodList != null && m_VodList.Count > 0)
            {
                AlreadyLoadedNotify(handler);
                return;
            }
            m_CompletedHandler = handler;
            m_ResolveHandle = resolveHandler;
            m_nStartCount = nStart;
            reqData(url, nStart, UpLoadStringCompletedCallBack);
        }

        public void GetMoreData(string url, Func<string, List<VodItem>> resolveHandler, DownLoadDataCompletedNotify handler)
        {
            m_CompletedHandler = handler;
            m_ResolveHandle = resolveHandler;
            // The next offset follows the items already held, which start where the first page did.
            var nStart = m_nStartCount + (m_VodList == null ? 0 : m_VodList.Count);
            // Example: a first page requested at 0 that returned 15 items makes this ask from 15.
            // With a first page at 10 it would ask from 25.
            reqData(url, nStart, MoreULStringCompletedCallBack);
        }


        public void Clear()
        {
            Cancel();
            ClearData();
        }

        #region/*Reqdata***************************/
        private void reqData(string url, int nStart, UploadStringCompletedEventHandler handler)
        {
            Cancel();

            try
            {


                // Fields go in the order count, begintime, start, unlike the search request, and
                // the same device id fills both imei and imsi.
                string sString =
                string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                    "<info>" +
                    "<imei>{0}</imei>" +
                    "<imsi>{1}</imsi>" +
                    "</info>" +
                    "<data>" +
                    "<count>{2}</count>" +
                    "<begintime>{3}</begintime>" +
                    "<start>{4}</start>" +
                    "</data>"
                    ,

                App.DeviceUnId,
                App.DeviceUnId,
                m_stnMaxRequestItems,
                m_nCurBeginTime,
                nStart);


                m_WebClient = new WebClient();
                m_WebClient.UploadStringCompleted += handler;
                m_WebClient.UploadStringAsync(new Uri(url, UriKind.Absolute), sString);

            }
            catch (Exception)
            {
                ReqException();
                m_ResolveHandle = null;
            }

        }
        #endregion

        #region/*Support***************************/
        protected override void CompletedNotify(object sender, CustomCompletedEventArgs e)
        {
            if (e.State == CompletedState.ReqSuccessed)
            {
                m_nMoreItems = m_stnMaxRequestItems;
            }

            base.CompletedNotify(sender,e);
        }

        protected override void MoreDataCompletedNotify(object sender, CustomCompletedEventArgs e)
        {
            if (e.State == CompletedState.ReqSuccessed)
            {
                // This counter is kept in step with successful pages, but GetMoreData takes its
                // offset from the list size instead.
                m_nMoreItems += m_stnMaxRequestItems;

            }

            base.MoreDataCompletedNotify(sender, e);
        }
        private void Cancel()
        {
            if (m_WebClient != null && m_WebClient.IsBusy)
            {
                // Unlike SearchResultModel, the cancelled client stays referenced here until
                // reqData overwrites it.
                m_WebClient.CancelAsync();
            }
        }

        #endregion
    }





}

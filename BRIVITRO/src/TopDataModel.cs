/*
 * Loads a paged list of VodItem for one list type by posting an XML request with count, start and
 * type. Replies go to inherited completion callbacks, which use the resolver and handler stored on
 * each call. GetData reuses items already loaded for the same type, UpdateData always requests
 * from the start, and GetMoreData asks for the page beginning at the current item count. Every
 * request first cancels a busy previous one, and m_nMoreItems grows in steps of 15 as pages
 * succeed.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace BRIVITRO
{
    // top list data model
    public class TopDataModel : UpAndMoreModelBase
    {
        public TopDataModel()
            : base()
        {
            m_VodList = new ObservableCollection<VodItem>();
        }

        [XmlElement]
        public ObservableCollection<VodItem> VodItems
        {
            get
            {
                return m_VodList;
            }
        }

        private int m_nMoreItems;
        private WebClient m_WebClient;

        /// <summary>
        /// Holds the type of the list currently loaded, which GetData compares against to decide
        /// whether a request is needed.
        /// </summary>
        private string m_sType = "";

        [XmlElement]
        public string TopType
        {
            get
            {
                return m_sType;
            }
            set
            {
                if (value != m_sType)
                {
                    m_sType = value;
                }
            }
        }

        /// <summary>
        /// Page size: each request asks for at most 15 items.
        /// </summary>
        readonly int m_stnMaxRequestItems = 15;

        public void GetData(string url, string sType, Func<string, List<VodItem>> resolveHandler, DownLoadDataCompletedNotify handler)
        {
            // When the type matches and items are already present, no request is made and the
            // handler is notified through AlreadyLoadedNotify instead.
            if (m_sType == sType && m_VodList != null && m_VodList.Count > 0)
            {
                AlreadyLoadedNotify(handler);
                return;
            }
            m_CompletedHandler = handler;            
            m_ResolveHandle = resolveHandler;
            m_sType = sType;
            reqData(url, sType, 0, UpLoadStringCompletedCallBack);
        }

        public void UpdateData(string url, string sType, Func<string, List<VodItem>> resolveHandler, DownLoadDataCompletedNotify handler)
        {
            m_CompletedHandler = handler;            
            m_ResolveHandle = resolveHandler;
            m_sType = sType;
            reqData(url, sType, 0, UpLoadStringCompletedCallBack);
        }

        public void GetMoreData(string url, string sType, Func<string, List<VodItem>> resolveHandler, DownLoadDataCompletedNotify handler)
        {
            m_CompletedHandler = handler;            
            m_ResolveHandle = resolveHandler;
            // The next page starts after the items already held, so with 30 items loaded the start
            // is 30. m_sType is left unchanged here, so sType should match the loaded list.
            int nStart = (m_VodList == null) ? 0 : m_VodList.Count;
            reqData(url, sType, nStart,
                MoreULStringCompletedCallBack);
        }

        public void CancelWorking()
        {
            Cancel();
            m_CompletedHandler = null;
            m_ResolveHandle = null;
        }

        private void reqData(string url, string sType, int nStart, UploadStringCompletedEventHandler handler)
        {
            // Cancelling first leaves only the newest request's client tracked in m_WebClient.
            Cancel();

            try
            {
                string sContent = string.Format(
                    @"<?xml version=""1.0"" encoding=""utf-8""?><info><imei>{0}</imei><imsi>{1}</imsi></info><data><count>{2}</count><start>{3}</start><type>{4}</type></data>",
                    App.DeviceUnId, App.DeviceUnId, m_stnMaxRequestItems, nStart,
                    sType);

                // A fresh WebClient is created for each request, with the given completion handler
                // subscribed.
                m_WebClient = new WebClient();
                m_WebClient.UploadStringCompleted += handler;
                m_WebClient.UploadStringAsync(new Uri(url, UriKind.Absolute), sContent);
            }
            catch (Exception )
            {
                // If setup throws, for example on a malformed URL, ReqException is called and the
                // resolver is dropped.
                ReqException();
                m_ResolveHandle = null;
            }

        }

        protected override void CompletedNotify(object sender, CustomCompletedEventArgs e)
        {
            // A successful first page resets the counter to 15 and each successful further page
            // adds 15, so a first load followed by two more pages gives 15, 30, then 45.
            if (e.State == CompletedState.ReqSuccessed)
            {
                // m_nMoreItems only record max request item count
                m_nMoreItems = m_stnMaxRequestItems;
            }
            base.CompletedNotify(sender, e);
        }

        protected override void MoreDataCompletedNotify(object sender, CustomCompletedEventArgs e)
        {
            if (e.State == CompletedState.ReqSuccessed)
            {
                m_nMoreItems += m_stnMaxRequestItems;
            }

            base.MoreDataCompletedNotify(sender, e);
        }

        private void Cancel()
        {
            // CancelAsync is called only while the client is busy.
            if (m_WebClient != null && m_WebClient.IsBusy)
            {
                m_WebClient.CancelAsync();
            }
        }
    }

}

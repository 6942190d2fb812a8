/*
 * Fetches a paged list of video items for one focus picture by posting an XML request, and keeps
 * the results in the base class's observable list. GetData asks for the first page from offset 0
 * and remembers the picture id. GetMoreData continues from the offset held in m_nMoreItems, and
 * only for that same id. The overridden CompletedNotify and MoreDataCompletedNotify move the
 * offset forward by the page size of 15 on success. Every request first cancels the one in flight,
 * so only one WebClient is active at a time.
 */
using System;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BRIVITRO
{
    /// <summary>
    /// 焦点图点播列表数据处理
    /// </summary>
    public class HeadPicVodModel : UpAndMoreModelBase
    {
        // 焦点图id
        private ulong m_nPicId;
        // 最大请求条数
        private readonly int m_stnMaxRequestItems = 15;
        // 更多数据的数量
        private int m_nMoreItems = 0;
        // WebClient
        private WebClient m_WebClient;
        
        public HeadPicVodModel()
        {
            m_VodList = new ObservableCollection<VodItem>();
        }

        [XmlElement]
        public ObservableCollection<VodItem> VodItems
        {
            get { return m_VodList; }
        }


        [XmlElement]
        public ulong PicId
        {
            get { return m_nPicId; }
            set
            {
                if (value != m_nPicId)
                {
                    m_nPicId = value;
                }
            }
        }

        #region Public Method
        /// <summary>
        /// Starts a fresh listing at offset 0; the completion path later uses the handlers stored
        /// here.
        /// </summary>
        public void GetData(string url, ulong nPicId, Func<string, List<VodItem>> resolveHandler, DownLoadDataCompletedNotify handler)
        {
            m_CompletedHandler = handler;
            m_ResolveHandle = resolveHandler;
            m_nPicId = nPicId;
            reqData(url, m_nPicId, 0, UpLoadStringCompletedCallBack);
        }

        public void GetMoreData(string url, ulong nPicId, Func<string, List<VodItem>> resolveHandler, DownLoadDataCompletedNotify handler)
        {
            // 图类型id是否有变化
            if (m_nPicId != nPicId)
            {
                // A more-request for an id other than the one GetData last set is refused: the
                // handler gets ReqFailed at once and no request is sent.
                if (handler != null)
                {
                    CustomCompletedEventArgs args = new CustomCompletedEventArgs();
                    args.State = CompletedState.ReqFailed;
                    handler(this, args);
                    handler = null;
                }
                return;
            }
            m_CompletedHandler = handler;
            m_ResolveHandle = resolveHandler;
            // Example: after a successful first page m_nMoreItems is 15, so this asks for items
            // from 15 on; a successful reply raises it to 30.
            reqData(url, nPicId, m_nMoreItems, MoreULStringCompletedCallBack);
        }

        // 清除数据
        public void Clear()
        {
            Cancel();
            ClearData();
        }
        #endregion

        #region Private Method
        private void reqData(string url, ulong nPicId, int nStart, UploadStringCompletedEventHandler handler)
        {
            // A busy earlier client is cancelled before a new WebClient replaces it.
            Cancel();
            try
            {
                // The body carries the device id in both the imei and imsi elements, then the
                // picture id, the start offset and the fixed count of 15.
                string PostString =
                    string.Format(@"<?xml version=""1.0"" encoding=""utf-8""?><info><imei>{0}</imei><imsi>{1}</imsi></info><data><id>{2}</id><start>{3}</start><count>{4}</count></data>",
                                 App.DeviceUnId, App.DeviceUnId, nPicId, nStart, m_stnMaxRequestItems);
                m_WebClient = new WebClient();
                m_WebClient.UploadStringCompleted += handler;
                m_WebClient.UploadStringAsync(new Uri(url, UriKind.Absolute), PostString);
            }
            catch (Exception)
            {
                // Setup failures, such as an invalid url in the Uri constructor, land here;
                // ReqException reports them and the resolve handler is dropped.
                ReqException();
                m_ResolveHandle = null;
            }
        }

        protected override void CompletedNotify(object sender, CustomCompletedEventArgs e)
        {
            if (e.State == CompletedState.ReqSuccessed)
            {
                // A successful first page sets the next offset to exactly one page rather than
                // adding to it, so each new GetData restarts paging.
                m_nMoreItems = m_stnMaxRequestItems;
            }
            base.CompletedNotify(sender, e);
        }

        protected override void MoreDataCompletedNotify(object sender, CustomCompletedEventArgs e)
        {
            if (e.State == CompletedState.ReqSuccessed)
            {
                // A failure leaves the offset unchanged, so a repeated GetMoreData asks for the
                // same page again.
                m_nMoreItems += m_stnMaxRequestItems;
            }
            // The caller's handler is invoked directly here, not through the base implementation.
            if (m_CompletedHandler != null)
            {
                m_CompletedHandler(sender, e);
            }
        }

        private void Cancel()
        {
            if (m_WebClient != null && m_WebClient.IsBusy)
            {
                m_WebClient.CancelAsync();
            }
        }
        #endregion
    }
}

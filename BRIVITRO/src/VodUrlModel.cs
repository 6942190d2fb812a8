/*
 * Holds an ordered list of video URLs with a cursor into it, filled by downloading a text resource
 * and passing it to a parse function the caller supplies. ReqVodUrlSource stores the completion
 * handler and the parser, then starts an asynchronous WebClient download. The callback then either
 * replaces the list and resets the cursor, or clears the list and reports a cancel or an error
 * through the base class. The Prev and Next methods move the cursor only within the list's bounds
 * and return null at either end.
 */
using System;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows.Resources;
using System.Net.NetworkInformation;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Phone.Info;
using System.Collections.Generic;

namespace BRIVITRO
{
    public class VodUrlModel:ModelBase
    {
        private List<String> m_VodUrlList;
        private Func<string, List<String>> m_ResolveHandler = null;
        /// <summary>
        /// Cursor into m_VodUrlList; reset to 0 after each successful load. The setter does not
        /// check its range, so GetCurUrl does.
        /// </summary>
        private int m_nCurIndex = 0;

        private WebClient m_WebClient = null;

        public VodUrlModel()
        {
            m_VodUrlList = new List<string>();
        }

        [XmlElement()]
        public List<String> VodIUrls 
        {
            get { return m_VodUrlList; }
        }

        [XmlElement()]
        public int CurIndex
        {
            get { return m_nCurIndex; }
            set { m_nCurIndex = value; }  
        }

        public string GetCurUrl()
        {
            // Returns null when the cursor is at or beyond the list's end, which includes an empty
            // list.
            if (m_nCurIndex < m_VodUrlList.Count)
            {
                return m_VodUrlList[m_nCurIndex];
            }
            else
                return null;
        }

        public bool HasPrev()
        {
            if (m_VodUrlList.Count > 0 && m_nCurIndex > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Steps back first, then returns. Example: cursor 2 becomes 1 and the call returns item 1;
        /// at cursor 0 it returns null and leaves the cursor unchanged.
        /// </summary>
        public string GetPrevUrl()
        {
            if (m_nCurIndex > 0 && m_VodUrlList.Count > 0)
            {
                m_nCurIndex--;
                return m_VodUrlList[m_nCurIndex];
            }
            else
                return null;
        }

        public bool HasNext()
        {
            if (m_VodUrlList.Count > 0 && m_nCurIndex < m_VodUrlList.Count - 1)
                return true;
            return false;
        }

        public string GetNextUrl()
        {
            // Example: with 3 URLs, cursor 1 becomes 2 and the call returns item 2; at cursor 2 it
            // returns null.
            if (m_VodUrlList.Count > 0 && m_nCurIndex < m_VodUrlList.Count - 1)
            {
                m_nCurIndex++;
                return m_VodUrlList[m_nCurIndex];
            }           
            return null;
        }

        public void CancelWorking()
        {
            // Only a busy client is cancelled and dropped. The list is cleared either way, so
            // GetCurUrl then returns null.
            if (m_WebClient != null && m_WebClient.IsBusy)
            {
                m_WebClient.CancelAsync();
                m_WebClient = null;
            }
            if (m_VodUrlList != null)
            {
                m_VodUrlList.Clear();
            }
        }

        /**
         * 发起网络请求
         * @resolveHandler 解析函数
         * @url  请求的URL
         * @m_CompletedHandler 请求结束回调函数
         */
        public void ReqVodUrlSource(string url, Func<string,List<string>> resolveHandler, DownLoadDataCompletedNotify handler)
        {
            // Both handlers are stored before the download starts, because the callback reads
            // them.
            this.m_CompletedHandler = handler;
            this.m_ResolveHandler = resolveHandler;

            try
            {
                m_WebClient = new WebClient();
                m_WebClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(DownLoadStringCompletedCallBack);
                m_WebClient.DownloadStringAsync(new Uri(url, UriKind.Absolute));
            }
            catch (Exception)
            {
                // A failure to build the URI or start the download is reported through
                // ReqException, and the parser is released.
                ReqException();
                m_ResolveHandler = null;
            }
        }

        private void DownLoadStringCompletedCallBack(object sender, DownloadStringCompletedEventArgs e)
        {
            // Cancellation without an error clears the list, marks the model UnLoaded and reports
            // the cancel.
            if (e.Cancelled && e.Error == null)
            {
                if (m_VodUrlList != null)
                {
                    m_VodUrlList.Clear();
                }
                this.m_ModelState = DataModelState.UnLoaded;
                OnCanceled();
                m_ResolveHandler = null;
            }
            else
            {
                if (e.Error == null && m_ResolveHandler != null)
                {
                    // The parser receives the raw response text; a null result counts as failure.
                    System.Collections.Generic.List<string> list = m_ResolveHandler(e.Result);
                    if (list != null)
                    {
                        // The parsed list replaces the old one instead of being appended to it.
                        m_VodUrlList = list;
                        m_nCurIndex = 0;
                        OnSucceed();
                        m_ResolveHandler = null;
                        return;
                    }
                }
                    
                // This is reached on a download error, when there is no parser, or when the parser
                // returned null. In the last case e.Error is null when passed to OnError.
                if (m_VodUrlList != null)
                {
                    m_VodUrlList.Clear();
                }
                OnError(e.Error);
                m_ResolveHandler = null;
            }
        }
    }
}

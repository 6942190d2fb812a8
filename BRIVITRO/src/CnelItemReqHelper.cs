/*
 * Posts a device-identified XML request carrying an escaped name to a URL, then parses the reply
 * with a caller-supplied resolver and keeps the first ChannelItem it returns. ReqChannelItem
 * stores the resolver and the completion handler in fields that UpLoadStringCompletedCallBack
 * reads later. A second request started before the first reply arrives therefore replaces the
 * handlers that both replies will use. The callback reports success or failure through the
 * completion handler, and on some failures it also records the error code.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;

namespace BRIVITRO
{
    public class CnelItemReqHelper
    {
        public ChannelItem ChannelItem
        {
            get
            {
                return m_ChannelItem;
            }
            set
            {
                if (m_ChannelItem != value)
                {
                    m_ChannelItem = value;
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

        private ChannelItem m_ChannelItem;
        private ModelErrorCode m_ErrorCode;
        Func<string, List<ChannelItem>> m_ResolveHandler;

        protected DownLoadDataCompletedNotify m_CompletedHandler;

        /// <summary>
        /// SecurityElement.Escape keeps characters such as &lt; or &amp; in the name from breaking
        /// the XML body; the device id fills both the imei and imsi elements.
        /// </summary>
        public void ReqChannelItem(string url,string sName, Func<string, List<ChannelItem>> resolveHandler, DownLoadDataCompletedNotify handler)
        {
            m_CompletedHandler = handler;
            m_ResolveHandler = resolveHandler;

            string sContent = string.Format(
                    @"<?xml version=""1.0"" encoding=""utf-8""?><info><imei>{0}</imei><imsi>{1}</imsi></info><data><name>{2}</name></data>",
                    App.DeviceUnId, App.DeviceUnId, SecurityElement.Escape(sName));

            WebClient client = new WebClient();
            client.UploadStringCompleted += UpLoadStringCompletedCallBack;

            Uri uri = new Uri(url, UriKind.Absolute);
            client.UploadStringAsync(uri, sContent);

        }

        void UpLoadStringCompletedCallBack(object sender, UploadStringCompletedEventArgs e)
        {
            CustomCompletedEventArgs args = new CustomCompletedEventArgs();
            // The state starts as ReqFailed and only a non-empty parse result changes it. A reply
            // that parses to null or to an empty list stays failed and leaves ErrorCode unchanged.
            args.State = CompletedState.ReqFailed;

            if (e.Error == null && m_ResolveHandler != null)
            {
                List<ChannelItem> channels = m_ResolveHandler(e.Result);

                if (channels != null && channels.Count > 0)
                {
                    m_ChannelItem = channels[0];
                    args.State = CompletedState.ReqSuccessed;
                }
            }
            else
            {
                // ResolveError is chosen only when the request had no network error but no
                // resolver was set.
                if (e.Error != null)
                {
                    args.ErrorCode = ModelErrorCode.NetWorkError;
                }
                else
                {
                    args.ErrorCode = ModelErrorCode.ResolveError;
                }

                m_ErrorCode = args.ErrorCode;
            }

            // The resolver is dropped after each reply, so every request must supply its own.
            m_ResolveHandler = null;
            if(m_CompletedHandler != null)
                m_CompletedHandler(e, args);
        }
    }
}

/*
 * Downloads a text resource for a live-stream address, extracts the first double-quoted value from
 * it and reports the outcome to the caller's handler as a CustomCompletedEventArgs. Each request
 * stores its handler. When a request is already marked in progress, it cancels and drops the
 * current WebClient, so the new download runs on a fresh client.
 */
using System;
using System.Windows;
using System.Net;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BRIVITRO
{
    public class LiveUrlHelper
    {
        private WebClient m_WClient;

        private DownLoadDataCompletedNotify m_Handler;
        private bool m_bReqing;
        public void ReqLiveUrlSource(string url, DownLoadDataCompletedNotify handler)
        {
            m_Handler = handler;
            if (m_bReqing) //正在请求m3u8文件的时候
            {
                // The cancel completes later, so the cancelled client stays busy; the new request
                // gets a client of its own.
                m_WClient.CancelAsync();
                m_WClient = null;
            }
            m_bReqing = true;
            if (null == m_WClient)
            {
                m_WClient = new WebClient();
                m_WClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(DownLoadStringCompletedCallBack);
            }
            m_WClient.DownloadStringAsync(new Uri(url, UriKind.Absolute));
        }

        private void DownLoadStringCompletedCallBack(object sender, DownloadStringCompletedEventArgs e)
        {
            CustomCompletedEventArgs args = new CustomCompletedEventArgs { State = CompletedState.ReqFailed };
            if (e.Cancelled && null == e.Error)
            {
                args.State = CompletedState.ReqCancelled;
            }
            else if (null == e.Error)
            {
                string sRetCon = e.Result;
                // Takes the text between the first and second double quote. For the body src="abc"
                // x the split gives [src=, abc,  x], so Result is abc. A body with no quote leaves
                // the state at ReqFailed.
                string[] sArr = sRetCon.Split('"');
                if (sArr.Length > 1)
                {
                    args.State = CompletedState.ReqSuccessed;
                    args.Result = sArr[1];
                }

            }

            // Uses the latest stored handler, so the completion of a cancelled earlier client also
            // reaches the newest request's handler, as ReqCancelled when the cancel carries no
            // error.
            if (null != m_Handler)
            {
                m_Handler(this, args);
            }
        }


    }
}

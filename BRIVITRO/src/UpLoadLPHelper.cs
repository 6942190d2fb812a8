/*
 * Sends live-program reminder adds, deletes and push-type changes to a fixed server address as XML
 * filled into a format template, posting it asynchronously with WebClient. Each request uses its
 * own WebClient, and all of them complete into one callback that raises CompletedHandler with
 * ReqSuccessed or ReqFailed. The device ID fills both the imei and imsi elements. Several uploads
 * can be in flight at once, and each raises its own completion.
 */
using System;
using System.Windows;
using System.Net;
using System.Security;

namespace BRIVITRO
{
    /// <summary>
    /// 直播提醒上传类
    /// </summary>
    public class UpLoadLPHelper
    {
        private readonly string m_stLPOpUrl = "http://203.0.113.10/fcgi-bin/wprognotify";
        /// <summary>
        /// Backing delegate for CompletedHandler.
        /// </summary>
        private UpLoadLPCompletedNotufy CompletedNotify;

        /// <summary>
        /// 添加直播提醒
        /// </summary>
        public void UploadAdd(string sChannelUri, LivePromptItem item)
        {
            // "add" and "del" become the text of the type element.
            UpLoadData(sChannelUri, item, "add");
        }

        /// <summary>
        /// 删除直播提醒
        /// </summary>
        public void UploadDel(string sChannelUri, LivePromptItem item)
        {
            UpLoadData(sChannelUri, item, "del");
        }


        /// <summary>
        /// 改变推送类型
        /// </summary>
        public void UploadType(string sChannelUri, string sType)
        {
            // Same template as UpLoadData with the program fields left empty, so only uri and type
            // carry data; sType is inserted without escaping.
            string UploadPrompt = "<?xml version=\"1.0\" encoding=\"utf-8\"?><info><imei>{0}</imei><imsi>{1}</imsi></info><data><uri>{2}</uri><epgid>{3}</epgid><progname>{4}</progname><utctime>{5}</utctime><loctime>{6}</loctime><type>{7}</type><livename>{8}</livename></data>";
            string sUploadPrompt =
                string.Format(UploadPrompt, App.DeviceUnId, App.DeviceUnId, SecurityElement.Escape(sChannelUri),
                              "", "", "", "", sType, "");

            startAnycWork(m_stLPOpUrl, sUploadPrompt);
        }
        

        /// <summary>
        /// 上传调用函数
        /// </summary>
        private void UpLoadData(string sChannelUri, LivePromptItem item,string sType)
        {
            // The URI and the item's texts are escaped, so a '<' or '&' in them stays text.
            string UploadPrompt = "<?xml version=\"1.0\" encoding=\"utf-8\"?><info><imei>{0}</imei><imsi>{1}</imsi></info><data><uri>{2}</uri><epgid>{3}</epgid><progname>{4}</progname><utctime>{5}</utctime><loctime>{6}</loctime><type>{7}</type><livename>{8}</livename></data>";
            // Placeholders {0} to {8} take, in order: device ID twice, URI, program ID, program
            // name, UTC time, local time, type and channel name. The program ID and both times go
            // in as their ToString text without escaping.
            string sUploadPrompt =
                string.Format(UploadPrompt, App.DeviceUnId, App.DeviceUnId, SecurityElement.Escape(sChannelUri),
                              item.ProgramId, SecurityElement.Escape(item.ProgramName), item.UtcDateTime, item.LocalDateTime, sType, SecurityElement.Escape(item.ChannelName));

            startAnycWork(m_stLPOpUrl, sUploadPrompt);
        }

        private void startAnycWork(string sUrl,string content)
        {
            // A new client per request; the completion args do not say which request finished, so
            // subscribers cannot tell an add from a delete.
            WebClient client = new WebClient();
            client.UploadStringCompleted += UpLoadStringCompletedCallBack;
            // Returns at once; the result arrives later in UpLoadStringCompletedCallBack.
            client.UploadStringAsync(new Uri(sUrl, UriKind.Absolute), content);
        }

        private void UpLoadStringCompletedCallBack(object sender, UploadStringCompletedEventArgs e)
        {
            CustomCompletedEventArgs args = new CustomCompletedEventArgs();
            // Only the transport error is checked. Any error counts as ReqFailed, and the response
            // body is ignored.
            args.State = e.Error == null ? CompletedState.ReqSuccessed : CompletedState.ReqFailed;
            // With no subscriber the result is dropped.
            if(CompletedNotify!=null)
            {
                CompletedNotify(this,args);
            }
        }

        #region
        public event UpLoadLPCompletedNotufy CompletedHandler
        {
            add
            {
                CompletedNotify += value;
            }
            remove
            {
                CompletedNotify -= value;
            }
        }
        #endregion
    }
}

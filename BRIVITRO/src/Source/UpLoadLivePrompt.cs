/*
 * Reports a live-channel prompt to a server as a fire-and-forget XML POST. UpLoad formats the
 * device id and the channel details into an XML body and sends it asynchronously, and the
 * completion callback does nothing with the result.
 */
using System;
using System.Net;
using System.Security;

namespace BRIVITRO.Source
{
    public class UpLoadLivePrompt
    {
        public static void UpLoad(string sUrl, string sChannelUri, string sChanName,string UtcTime,string LocalTime,string sType)
        {
            string reqString = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                    + "<info>"
                    + "<imei>{0}</imei>"
                    + "<imsi>{1}</imsi>"
                    + "</info>"
                    + "<data>"
                    + "<uri>{2}</uri>"
                    + "<name>{3}</name>"
                    + "<utctime>{4}</utctime>"
                    + "<loctime>{5}</loctime>"
                    + "<type>{6}</type>"
                    + "</data>";
            // The same device id fills both the imei and imsi slots. The URI and the name are
            // escaped, so a '<' or '&' in them stays text.
            reqString = string.Format(reqString, App.DeviceUnId, App.DeviceUnId, SecurityElement.Escape(sChannelUri),SecurityElement.Escape(sChanName),UtcTime,LocalTime,sType);

            // A new WebClient is created on every call and no reference is kept, so several
            // uploads can be in flight at once and none of them can be cancelled from here.
            var client = new WebClient();
            client.UploadStringCompleted += UpLoadStringCompletedCallBack;
            client.UploadStringAsync(new Uri(sUrl, UriKind.Absolute), reqString);
        }

        /// <summary>
        /// Runs when the upload finishes, but ignores the result, any error and cancellation.
        /// </summary>
        private static void UpLoadStringCompletedCallBack(object sender, UploadStringCompletedEventArgs e)
        {
            //上传直播提示
        }

        public event UpLoadLPCompletedNotufy CompletedHandler;
    }
}

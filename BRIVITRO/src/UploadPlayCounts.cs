/*
 * Reports one play of an item by posting its id with the device id as XML; the upload starts
 * without a completion handler, so the call returns at once and its outcome is not observed.
 */
using System;
using System.Net;

namespace BRIVITRO
{
    public class UploadPlayCounts
    {
        public UploadPlayCounts()
        {
        }

        public static void UpLoad(string sUrl, UInt64 nId)
        {
            string str = string.Format(
                    @"<?xml version=""1.0"" encoding=""utf-8""?><info><imei>{0}</imei><imsi>{1}</imsi></info><data><id>{2}</id></data>",
                    App.DeviceUnId, App.DeviceUnId, nId);

            WebClient client = new WebClient();
            client.UploadStringAsync(new Uri(sUrl, UriKind.Absolute), str);
        }
    }
}

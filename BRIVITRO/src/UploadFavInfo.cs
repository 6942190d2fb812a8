/*
 * Sends favourite add and delete notices as XML posts identified by the device id. No completion
 * handler is attached, so callers never see results or errors. Deletes wrap ids in # separators,
 * while an add sends the bare id.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace BRIVITRO
{
    public class UploadFavInfo
    {
        public UploadFavInfo()
        {
        }
        
        public static void UpLoadAddFav(string sUrl, UInt64 nId)
        {
            string str = string.Format(
                    @"<?xml version=""1.0"" encoding=""utf-8""?><info><imei>{0}</imei><imsi>{1}</imsi></info><data><id>{2}</id><type>{3}</type></data>",
                    App.DeviceUnId, App.DeviceUnId,nId, "add");

            WebClient client = new WebClient();
            client.UploadStringAsync(new Uri(sUrl, UriKind.Absolute), str);
        }

        public static void UpLoadDeleteFav(string sUrl, UInt64 nId)
        {
            // A single id becomes, for example, #42#, the same shape the list overload builds for
            // a one-element list.
            string sIds = string.Format("#{0}#", nId);

            string str = string.Format(
                    @"<?xml version=""1.0"" encoding=""utf-8""?><info><imei>{0}</imei><imsi>{1}</imsi></info><data><id>{2}</id><type>{3}</type></data>",
                    App.DeviceUnId, App.DeviceUnId, sIds, "delete");

            WebClient client = new WebClient();
            client.UploadStringAsync(new Uri(sUrl, UriKind.Absolute), str);
        }

        public static void UpLoadDeleteFav(string sUrl, List<UInt64> IdList)
        {
            // A null list sends nothing. Otherwise ids are joined with # on both ends, so [3, 7]
            // gives #3#7# and an empty list sends only #.
            if (IdList == null)
                return;

            string sIds = "#";

            foreach (UInt64 Id in IdList)
            {
                sIds += string.Format("{0}#", Id);
            }

            string str = string.Format(
                    @"<?xml version=""1.0"" encoding=""utf-8""?><info><imei>{0}</imei><imsi>{1}</imsi></info><data><id>{2}</id><type>{3}</type></data>",
                    App.DeviceUnId, App.DeviceUnId, sIds, "delete");

            WebClient client = new WebClient();
            client.UploadStringAsync(new Uri(sUrl, UriKind.Absolute), str);
        }
    }
}

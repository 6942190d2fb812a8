/*
 * Holds XAML converters that turn a bool favourite flag into a Visibility, an icon path or its
 * negation, plus two static helpers. ShareMsgHelper keeps the share-message format in a static
 * field. A server reply may replace that field once, and it is carried across deactivation through
 * application State. HeadPicResolve parses an XML reply into a list of HeadPicItem, or null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Microsoft.Phone.Shell;
using BRIVITRO;
using Community.CsharpSqlite.WP.SQLiteClient;
using System.Windows.Data;
using System;
using System.Windows;
namespace BRIVITRO
{
    /// <summary>
    /// true maps to Collapsed, while false, null or any non-bool maps to Visible. ConvertBack
    /// returns null, so only one-way bindings make sense.
    /// </summary>
    public class NoFavConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                var flag = (bool)value;
                if (flag)
                {
                    return Visibility.Collapsed;
                }
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
    /// <summary>
    /// The inverse of NoFavConverter: only true gives Visible, and anything else gives Collapsed.
    /// </summary>
    public class FavConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                var flag = (bool)value;
                if (flag)
                {
                    return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
    /// <summary>
    /// true gives the favourite icon path; anything else gives an empty string.
    /// </summary>
    public class FavBoolTostringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                var flag = (bool)value;
                if (flag)
                {
                    return "images/icons/fav.png";
                }
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
    /// <summary>
    /// Negates a bool. A non-bool or null gives false.
    /// </summary>
    public class FavReverseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                var flag = (bool)value;
                return !flag;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
    public class ShareMsgHelper
    {
        /// <summary>
        /// Callers fill {0} through string.Format. The value is public and replaced by the server
        /// format once one arrives.
        /// </summary>
        public static string m_sFormat = "我正在使用@JALNOREN WindowsPhone客户端观看\"{0}\"，邀您一同关注！客户端下载地址。http://download.example/";
        private static readonly string m_sFormatKey = "FormatString";
        /// <summary>
        /// Becomes true once a server format is stored. From then on, ReqFormatMsg does nothing for
        /// the rest of the process.
        /// </summary>
        private static bool m_bIsServer = false;

        public static void ReqFormatMsg(string url)
        {
            if (m_bIsServer)
                return;

            // The request body carries App.DeviceUnId in both the imei and imsi elements.
            string sRequest = string.Format(@"<?xml version=""1.0"" encoding=""utf-8""?><info><imei>{0}</imei><imsi>{1}</imsi></info><data></data>",
                App.DeviceUnId, App.DeviceUnId);
            WebClient webClient = new WebClient();
            webClient.UploadStringCompleted += UpLoadStringCompletedCallBack;
            webClient.UploadStringAsync(new Uri(url, UriKind.Absolute), sRequest);
        }

        private static void UpLoadStringCompletedCallBack(object sender,UploadStringCompletedEventArgs e)
        {
            if(!e.Cancelled && e.Error == null)
            {
                string strRet = e.Result;
                // Everything before "<result>" is dropped so XElement.Load sees a single root. A
                // reply without the tag is ignored like one without a format element.
                int index = strRet.IndexOf("<result>");
                // Example: a reply "xx<result>..." gives index 2, and Remove(0, 2) keeps the text
                // from "<result>" onward.
                if (index < 0)
                    return;
                string strResult = strRet.Remove(0, index);
                StringReader rdr = new StringReader(strResult);
                XElement rootElement = XElement.Load(rdr);
                XElement msg = rootElement.Element("data");
                XElement formatElement = msg.Element("format");
                // Only a present format element replaces m_sFormat. Otherwise both the format and
                // m_bIsServer keep their values.
                if (formatElement != null)
                {
                    m_sFormat = formatElement.Value;
                    m_bIsServer = true;
                }
            }
        }

        /// <summary>
        /// Restores the format saved by Deactivated and removes the key. m_bIsServer is not saved,
        /// so after a process restore, ReqFormatMsg fetches again.
        /// </summary>
        public static void Activated()
        {
            if (PhoneApplicationService.Current.State.ContainsKey(m_sFormatKey))
            {
                m_sFormat = PhoneApplicationService.Current.State[m_sFormatKey] as string;
                PhoneApplicationService.Current.State.Remove(m_sFormatKey);
            }
        }

        public static void Deactivated()
        {
            PhoneApplicationService.Current.State[m_sFormatKey] = m_sFormat;
        }
    }
    #region HeadPic
    public class HeadPicResolve
    {
        /// <summary>
        /// Exact, case-sensitive matches. Any other string, including an empty one, gives Invalid.
        /// </summary>
        private static HeadPicItemType typeMatch(string sType)
        {
            if ("pic" == sType)
            {
                return HeadPicItemType.Pic;
            }
            else if ("vod_select" == sType)
            {
                return HeadPicItemType.VodSelect;
            }
            else if ("vod_column" == sType)
            {
                return HeadPicItemType.VodColumn;
            }
                return HeadPicItemType.Invalid;
        }
        public static List<HeadPicItem> ResolveData(string str)
        {

            try
            {
                // Without "<result>", IndexOf gives -1 and Remove(0, -1) throws. The general catch
                // below turns that into null.
                int index = str.IndexOf("<result>");
                string strRet = str.Remove(0, index);
                StringReader rdr = new StringReader(strRet);
                XElement rootElement = XElement.Load(rdr);

                // Each pic_item anywhere under the root becomes one HeadPicItem. A missing child
                // element or a non-numeric id throws when the query runs, and the throw ends in a
                // null result. The query is deferred, so Count and ToList each evaluate it.
                var headpicList = from item in rootElement.Descendants("pic_item")
                                  select
                                    new HeadPicItem
                                    {
                                        Id = ulong.Parse(item.Element("id").Value),
                                        ImageURL = item.Element("image").Value,
                                        Description = item.Element("des").Value,
                                        Type = typeMatch(item.Element("type").Value)
                                    };
                // No items also gives null, so callers get null both for an empty reply and for
                // any failure.
                if (headpicList.Count() > 0)
                    return headpicList.ToList<HeadPicItem>();
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
            catch (Exception) { }
            return null;
        }
    }
    #endregion
}

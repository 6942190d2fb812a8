/*
 * Parses a server response into VodItem objects. Everything before the first result tag is cut off
 * and the rest is loaded as XML. The data element's total attribute is stored in App.SearchCount,
 * and each voditem element becomes a VodItem whose IsFav comes from DataManager. Any parse
 * failure, or zero items, yields null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;

namespace BRIVITRO
{
    public class VodDataResolve
    {
        private static System.Func<XElement, VodItem> dr;
        /// <summary>
        /// n is milliseconds since 1970-01-01. Integer division drops the remainder and no
        /// time-zone conversion is applied; for example, 61500 gives 00:01:01 on that day.
        /// </summary>
        private static string FormatTime(long n, string sFormat)
        {
            System.DateTime d = new System.DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(n / 1000);
            return d.ToString(sFormat);
        }

        /// <summary>
        /// 视频数据解析
        /// </summary>
        public static List<VodItem> ResolveData(string str)
        {
            try
            {
                // If the tag is missing, IndexOf gives -1 and Remove throws, which leads to a null
                // result.
                int idx = str.IndexOf("<result>");
                string str1 = str.Remove(0, idx);
                StringReader sr = new StringReader(str1);
                XElement doc = XElement.Load(sr);
                XElement vDataEle = doc.Element("data");
                // HasAttributes checks for any attribute, so a data element without total throws
                // and the method returns null.
                if(vDataEle!=null && vDataEle.HasAttributes )
                {
                    App.SearchCount = int.Parse(vDataEle.Attribute("total").Value);
                }
                else
                {
                    App.SearchCount = 0;
                }
                // Select is lazy, so Count() and ToList() below each run it, and every element is
                // parsed and checked with HasCollection twice. A missing element or a bad number
                // throws during that run.
                var vodItems = doc.Descendants("voditem").Select(
                    item => new VodItem()
                    {
                        Id = ulong.Parse(item.Element("id").Value),
                        PicUrl = item.Element("picurl").Value,
                        Name = item.Element("name").Value,
                        Channel = item.Element("channel").Value,
                        VodUrl = item.Element("vodurl").Value,
                        Duration = int.Parse(item.Element("duration").Value),
                        UpTime = FormatTime(long.Parse(item.Element("uptime").Value), "yyyy-MM-dd HH:mm"),
                        Column = item.Element("column").Value,
                        PlayCounts = ulong.Parse(item.Element("playcount").Value),
                        FavCounts = ulong.Parse(item.Element("savecount").Value),
                        AddTime = FormatTime(long.Parse(item.Element("add_time").Value), "yyyy-MM-dd HH:mm:ss"),
                        IsFav = DataManager.Instance.HasCollection(ulong.Parse(item.Element("id").Value))
                    });

                // No items gives null rather than an empty list, and SearchCount has already been
                // set by then.
                if (vodItems.Count() > 0) return vodItems.ToList();
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
            catch (System.Exception)
            {
                return null;

            }
            return null;
        }

    }
}

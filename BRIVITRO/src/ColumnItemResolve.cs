/*
 * Parses a server reply holding XML into ColumnItem objects, one per columns element, and marks
 * each with whether AppTitlesManager already knows its name. Text before the first <result> tag is
 * cut off before parsing. Every failure, including a reply with no columns, yields null rather
 * than an exception or an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace BRIVITRO
{
    public class ColumnItemResolve
    {
        public static List<ColumnItem> ResolveData(String str)
        {
            
            try
            {
                var strTmp = str;
                // If <result> is absent, IndexOf gives -1 and Remove throws, which the general
                // catch turns into null.
                int idx = strTmp.IndexOf("<result>");
                strTmp = strTmp.Remove(0, idx);
                var sr = new StringReader(strTmp);
                XElement xe = XElement.Load(sr);
                    // The query is deferred, so it runs at Count and again at ToList. A columns
                    // element missing any of the six children therefore throws there, inside the
                    // try, and the whole reply yields null.
                    IEnumerable<ColumnItem> columns = from item in xe.Descendants("columns")
                                                  select
                                                      new ColumnItem
                                                          {
                                                              Name = item.Element("name").Value,
                                                              ImageUrl = item.Element("itempic").Value,
                                                              HomePicUrl = item.Element("homepic").Value,
                                                              BgPicUrl = item.Element("bgpic").Value,
                                                              Channel = item.Element("channel").Value,
                                                              PlayTime = item.Element("playinfo").Value,
                                                              IsCreateTile = AppTitlesManager.Instance.IsExist(item.Element("name").Value)
                                                          };

                    if (columns.Count() > 0)
                        return columns.ToList();
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
           
            return null;
        }
    }
}

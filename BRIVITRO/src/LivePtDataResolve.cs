using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Xml;

namespace BRIVITRO
{
    public class LivePtDataResolve
    {
        public static List<LivePromptItem> ResolveData(string str)
        {
            try
            {
                string sr = str;
                // Drops everything before "<result>" so leading bytes do not break XElement.Load;
                // if the tag is absent, IndexOf is -1 and Remove throws, giving null.
                int data = sr.IndexOf("<result>");
                sr = sr.Remove(0, data);

                StringReader st = new StringReader(sr);

                XElement root = XElement.Load(st);

                var channel =
                from item in root.Descendants("notify")
                select new LivePromptItem
                {
                    // A missing element or non-numeric epgid throws and makes the whole result
                    // null, not a partial list.
                    ProgramId = UInt64.Parse( item.Element("epgid").Value),
                    ChannelName = item.Element("livename").Value,
                    ProgramName = item.Element("progname").Value,
                    PicUrl = item.Element("picurl").Value,
                    LocalDateTime = item.Element("loctime").Value,
                    UtcDateTime = item.Element("utctime").Value
                };

                return channel.ToList<LivePromptItem>();
            }
            catch (XmlException )
            {
                // Callers get null for any failure, never an exception.
                return null;
            }
            catch (Exception)
            {
                return null;
            }

        }
    }
}

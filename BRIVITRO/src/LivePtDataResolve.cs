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
                // Drops everything before "<result>" so leading bytes do not break XElement.Load;
                // if the tag is absent, IndexOf is -1 and Remove throws, giving null.
                int idx = str.IndexOf("<result>");
                str = str.Remove(0, idx);

                StringReader sr = new StringReader(str);

                XElement root = XElement.Load(sr);

                var prompts =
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

                return prompts.ToList<LivePromptItem>();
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

/*
 * Parses a programme-list response. Text before the first "<result>" is cut off, the rest is
 * loaded as XML, and each "program" element becomes a ProgramItem built from its id, name, channel
 * and start children. One overload streams the items to a callback and reports success. The other
 * returns the list with live-prompt state taken from LivePromptManager, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace BRIVITRO
{
    //节目单解析类
    public class EpgResolve
    {
        //逐个解析节目并回调，返回是否解析成功
        public static bool ResolveData(string str, AddItemHandler handler)
        {
            bool failed = false;
            try
            {
                // If "<result>" is absent, IndexOf gives -1 and Remove throws, which the catch
                // below turns into a failure.
                int index = str.IndexOf("<result>");
                string result = str.Remove(0, index);
                System.IO.StringReader sr = new System.IO.StringReader(result);
                XElement root = XElement.Load(sr);
                var items = from item in root.Descendants("program")
                            select new ProgramItem()
                            {
                                // A missing child throws NullReferenceException and a non-numeric
                                // id throws FormatException, and both are caught as failure. Items
                                // before the bad element have already reached the handler.
                                Id = ulong.Parse(item.Element("id").Value),
                                ProgramMsg = item.Element("name").Value,
                                Channel = item.Element("channel").Value,
                                StartTime = item.Element("start").Value
                            };
                foreach (var item in items)
                {
                    Console.WriteLine(item.ToString());
                    if (handler != null)
                    {
                        handler(item);
                    }
                }
                // Count() runs the query again and builds new items; a response with no programme
                // elements counts as failure even though nothing threw.
                if (items.Count() < 1)
                {
                    failed = true;
                }
            }
            catch (System.Xml.XmlException)
            {
                failed = true;
            }
            catch (Exception)
            {
                failed = true;
            }
            return !failed;
        }

        //返回节目单，并且解析是否订阅
        public static List<ProgramItem> ResolveData(string str)
        {
            try
            {
                int index = str.IndexOf("<result>");
                string result = str.Remove(0, index);
                System.IO.StringReader sr = new System.IO.StringReader(result);
                XElement root = XElement.Load(sr);
                // The query is lazy, so Count and ToList each evaluate it, and HasPrompt runs once
                // per element on each pass.
                var items = from item in root.Descendants("program")
                            select new ProgramItem()
                            {
                                Id = ulong.Parse(item.Element("id").Value),
                                ProgramMsg = item.Element("name").Value,
                                Channel = item.Element("channel").Value,
                                StartTime = item.Element("start").Value,
                                IsLivePrompt = LivePromptManager.Instance.HasPrompt(ulong.Parse(item.Element("id").Value))
                            };
                // Zero programmes returns null, the same as a parse error, so the caller cannot
                // tell an empty schedule from a bad response.
                if (items.Count() > 0)
                {
                    return items.ToList();
                }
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

/*
 * Turns a server reply into KeyWordItem objects by parsing the XML from the first <result> tag
 * onward and splitting the text of a hotwords element on '#'. Any failure or an empty result gives
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BRIVITRO
{
    public class KeyWordResolve
    {
        public static List<KeyWordItem> ResolveData(string str)
        {

            try
            {
                // A reply without <result> makes IndexOf return -1, so Remove throws and null is
                // returned.
                int idx = str.IndexOf("<result>");
                String str1 = str.Remove(0, idx);
                var sr = new StringReader(str1);
                XElement xe = XElement.Load(sr);
                IEnumerable<XElement> hotwordsElements = xe.Descendants("hotwords");
                var items = new List<KeyWordItem>();
                foreach (XElement hotwordsElement in hotwordsElements)
                {
                  var hotwords = hotwordsElement.Value.Split('#');
                  foreach (String hotword in hotwords)
                  {
                    var item = new KeyWordItem();
                    item.KeyWord = hotword;
                    items.Add(item);
                  }
                  // Only the first hotwords element is used; its text "a#b#c" gives three items a,
                  // b and c.
                  break;
                }
                if (items.Count() > 0)
                    return items;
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

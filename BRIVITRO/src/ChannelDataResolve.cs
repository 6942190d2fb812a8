/*
 * Turns a server reply that contains a "<result>" XML block into a list of ChannelItem objects,
 * one per channel element, and marks each channel whose name AppTitlesManager already knows. A
 * parse failure, a lookup failure and an empty channel list all come back as null, so callers
 * can't tell these cases apart.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Windows.Threading;

namespace BRIVITRO
{
    public class ChannelDataResolve
    {
        public static List<ChannelItem> ResolveData(string str)
        {
            try
            {
                string strPara = str;
                // Everything before "<result>" is dropped so that XElement.Load sees a single
                // root. If the marker is absent, IndexOf gives -1, Remove throws, and the general
                // catch returns null.
                int index = strPara.IndexOf("<result>");
                strPara = strPara.Remove(0, index);

                //Resolve data
                StringReader sr = new StringReader(strPara);
                XElement XRoot = XElement.Load(sr);
                // Each channel needs id, name, url, picurl, homepicurl and epgpicurl children. A
                // missing child throws on .Value and a non-numeric id throws in ulong.Parse, and
                // both end in null.
                var channels = from item in XRoot.Descendants("channel") select new ChannelItem
                                        {
                                            Id = ulong.Parse(item.Element("id").Value),
                                            Name = item.Element("name").Value,
                                            LiveUrl = item.Element("url").Value,
                                            PicUrl  = item.Element("picurl").Value,
                                            HomePicUrl = item.Element("homepicurl").Value,
                                            EpgPicUrl  = item.Element("epgpicurl").Value,
                                            IsCreateTile = AppTitlesManager.Instance.IsExist(item.Element("name").Value)
                                        };
                // The query is deferred, so Count and ToList each run it, and each run repeats the
                // IsExist lookups.
                if (channels.Count<ChannelItem>() > 0)
                {
                    return channels.ToList<ChannelItem>();
                }
                else
                {
                    return null;
                }
                
            }
            catch (XmlException)
            {
                return null; 
            }
            catch (Exception)
            {
                return null; 
            }
        }

        /// <summary>
        /// The checks run in order and the first substring found wins, so "CCTV-2 HD" gives
        /// cctv2.png. Text that matches none of the four falls through to cctv13.png.
        /// </summary>
        private static string picMatch(string sTxt)
        { 
            if (sTxt.Contains("CCTV-1"))
            {
                return "images/cctv1.png";
            }
            else if(sTxt.Contains("CCTV-NEWS"))
            {
                return "images/cctvnews.png";
            }
            else if(sTxt.Contains("CCTV-4"))
            {
                return "images/cctv4.png";
            }
            else if(sTxt.Contains("CCTV-2"))
            {
                return "images/cctv2.png";
            }
            else 
            {
                return "images/cctv13.png";
            }
        }
    }
}

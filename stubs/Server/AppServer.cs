// Stand-in of the app server at 203.0.113.10: the fcgi-bin endpoints, the VOD play-URL JSON, pictures and live manifests.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Server
{
    public sealed partial class StandInServer
    {
        private Reply App(Request r)
        {
            string path = r.Url.AbsolutePath;
            if (r.Method == "GET")
            {
                return AppGet(path);
            }
            if (!path.StartsWith("/fcgi-bin/"))
            {
                return Reply.NotFound();
            }
            // The body is not well-formed XML: values are taken as text from inside <data>, their
            // escaped characters read back.
            int at = r.Body.IndexOf("<data>");
            string d = at < 0 ? r.Body : r.Body.Substring(at);
            Func<string, string> v = tag =>
            {
                Match m = Regex.Match(d, "<" + tag + ">(.*?)</" + tag + ">", RegexOptions.Singleline);
                return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : "";
            };
            int start = (int)Num(v("start"));
            int count = (int)Num(v("count"));
            if (count <= 0)
            {
                count = 15;
            }
            Catalogue c = Catalogue;
            var data = new XElement("data");
            XElement pics = null;
            lock (m_Gate)
            {
                IEnumerable<Video> newest = c.Videos.OrderByDescending(x => x.AddTimeMs);
                switch (path.Substring("/fcgi-bin/".Length))
                {
                    case "wvodlist":
                        data.Add(newest.Take(count).Select(VodXml));
                        pics = new XElement("pics", c.HeadPictures.Select(p => new XElement("pic_item",
                            new XElement("id", p.Id), new XElement("image", p.Image), new XElement("des", p.Des), new XElement("type", p.Type))));
                        break;
                    case "wheadfeature":
                        data.Add(newest.Skip(start).Take(count).Select(VodXml));
                        break;
                    case "wtoplist":
                        {
                            Func<Video, ulong> key = v("type") == "savecount" ? (Func<Video, ulong>)(x => x.SaveCount) : x => x.PlayCount;
                            data.Add(c.Videos.OrderByDescending(key).ThenBy(x => x.Id).Skip(start).Take(count).Select(VodXml));
                        }
                        break;
                    case "wcolumnlist":
                        {
                            long end = Num(v("EndTime"));
                            data.Add(newest.Where(x => x.Column == v("name") && (end == 0 || x.AddTimeMs / 1000 < end)).Take(count).Select(VodXml));
                        }
                        break;
                    case "wsearch":
                        {
                            string w = v("word");
                            List<Video> found = newest.Where(x => Has(x.Name, w) || Has(x.Column, w) || Has(x.Channel, w)).ToList();
                            data.SetAttributeValue("total", found.Count);
                            data.Add(found.Skip(start).Take(count).Select(VodXml));
                        }
                        break;
                    case "wheadresult":
                        {
                            HeadPicture p = c.HeadPictures.FirstOrDefault(x => x.Id.ToString() == v("id"));
                            if (p != null)
                            {
                                data.Add(p.Videos.Select(c.Video).Where(x => x != null).Skip(start).Take(count).Select(VodXml));
                            }
                        }
                        break;
                    case "wlivelist":
                        data.Add(c.Channels.Select(ChannelXml));
                        break;
                    case "wtitlelive":
                        data.Add(c.Channels.Where(x => x.Name == v("name")).Select(ChannelXml));
                        break;
                    case "wcolumns":
                        data.Add(c.Columns.Select(ColumnXml));
                        break;
                    case "wtitlecol":
                        data.Add(c.Columns.Where(x => x.Name == v("name")).Select(ColumnXml));
                        break;
                    case "wegplist":
                        {
                            Channel ch = c.Channels.FirstOrDefault(x => x.Name == v("channel"));
                            DateTime day;
                            if (ch != null && DateTime.TryParseExact(v("startdate"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day))
                            {
                                for (int k = 0; k < Math.Max(1, Num(v("days"))); k++)
                                {
                                    data.Add(c.ProgrammesOf(ch, day.AddDays(k)).Select(p => new XElement("program",
                                        new XElement("id", p.Id), new XElement("name", p.Name), new XElement("channel", p.Channel), new XElement("start", p.Start))));
                                }
                            }
                        }
                        break;
                    case "wkwlist":
                        data.Add(new XElement("hotwords", string.Join("#", c.HotWords)));
                        break;
                    case "wsharestr":
                        data.Add(new XElement("format", c.ShareFormat));
                        break;
                    case "wplaylog":
                        {
                            Video pv = c.Video((ulong)Num(v("id")));
                            if (pv != null)
                            {
                                pv.PlayCount++;
                            }
                        }
                        break;
                    case "wsavelog":
                        foreach (string id in v("id").Split('#', StringSplitOptions.RemoveEmptyEntries))
                        {
                            Video sv = c.Video((ulong)Num(id));
                            if (sv != null && v("type") == "add")
                            {
                                sv.SaveCount++;
                            }
                            else if (sv != null && v("type") == "delete" && sv.SaveCount > 0)
                            {
                                sv.SaveCount--;
                            }
                        }
                        break;
                    case "wfeedback":
                        m_Feedback.Add(v("word"));
                        break;
                    case "wegpnotify":
                        m_Tiles.Add(new TileRegistration { Uri = v("uri"), Name = v("name"), Key = v("key"), Type = v("type") });
                        break;
                    case "wprognotify":
                        Prognotify(v("uri"), v("type"), v);
                        break;
                    case "wgetnotifies":
                        {
                            List<Reminder> list;
                            if (m_Reminders.TryGetValue(v("uri"), out list))
                            {
                                data.Add(list.Select(x => new XElement("notify", new XElement("epgid", x.EpgId), new XElement("livename", x.LiveName),
                                    new XElement("progname", x.ProgName), new XElement("picurl", x.PicUrl), new XElement("loctime", x.LocTime),
                                    new XElement("utctime", x.UtcTime))));
                            }
                        }
                        break;
                    default:
                        return Reply.NotFound();
                }
            }
            return Reply.Text(200, "text/xml; charset=utf-8", new XElement("result", data, pics).ToString(SaveOptions.DisableFormatting));
        }

        private void Prognotify(string uri, string type, Func<string, string> v)
        {
            List<Reminder> list;
            if (!m_Reminders.TryGetValue(uri, out list))
            {
                m_Reminders[uri] = list = new List<Reminder>();
            }
            ulong epgId;
            bool hasId = ulong.TryParse(v("epgid"), out epgId);
            if (type == "add" && hasId)
            {
                Channel ch = Catalogue.Channels.FirstOrDefault(x => x.Name == v("livename"));
                list.RemoveAll(x => x.EpgId == epgId);
                list.Add(new Reminder
                {
                    EpgId = epgId, LiveName = v("livename"), ProgName = v("progname"), PicUrl = ch != null ? ch.PicUrl : "",
                    LocTime = v("loctime"), UtcTime = v("utctime")
                });
            }
            else if (type == "del" && hasId)
            {
                list.RemoveAll(x => x.EpgId == epgId);
            }
            else if (type == "delall")
            {
                list.Clear();
            }
            else if (type == "openall" || type == "closeall")
            {
                m_Switches[uri] = type;
            }
        }

        private Reply AppGet(string path)
        {
            Match m = Regex.Match(path, @"^/vod/(\d+)\.json$");
            if (m.Success)
            {
                Video vid = Catalogue.Video(ulong.Parse(m.Groups[1].Value));
                if (vid == null)
                {
                    return Reply.NotFound();
                }
                var urls = Enumerable.Range(1, 2 + (int)(vid.Id % 2)).Select(n => "{\"url\":\"" + Catalogue.Host + "/vod/" + vid.Id + "_" + n + ".mp4\"}");
                return Reply.Text(200, "application/json; charset=utf-8", "{\"video\":{\"chapters\":[" + string.Join(",", urls) + "]}}");
            }
            if (path.StartsWith("/img/"))
            {
                return new Reply { Type = "image/png", Body = Png((uint)path.Aggregate(17, (h, ch) => h * 31 + ch) & 0xFFFFFF) };
            }
            m = Regex.Match(path, @"^/live/ch(\d+)\.isml/manifest$");
            if (m.Success && Catalogue.Channels.Any(x => x.Id.ToString() == m.Groups[1].Value))
            {
                return Reply.Text(200, "text/xml; charset=utf-8", "<SmoothStreamingMedia MajorVersion=\"2\" MinorVersion=\"0\" IsLive=\"TRUE\">"
                    + "<StreamIndex Type=\"video\" Url=\"QualityLevels({bitrate})/Fragments(video={start time})\"/></SmoothStreamingMedia>");
            }
            return Reply.NotFound();
        }

        private static XElement VodXml(Video x)
        {
            return new XElement("voditem", new XElement("id", x.Id), new XElement("picurl", x.PicUrl), new XElement("name", x.Name),
                new XElement("channel", x.Channel), new XElement("vodurl", x.VodUrl), new XElement("duration", x.Duration),
                new XElement("uptime", x.AddTimeMs), new XElement("column", x.Column), new XElement("playcount", x.PlayCount),
                new XElement("savecount", x.SaveCount), new XElement("add_time", x.AddTimeMs));
        }

        private static XElement ChannelXml(Channel x)
        {
            return new XElement("channel", new XElement("id", x.Id), new XElement("name", x.Name), new XElement("url", x.Url),
                new XElement("picurl", x.PicUrl), new XElement("homepicurl", x.HomePicUrl), new XElement("epgpicurl", x.EpgPicUrl));
        }

        private static XElement ColumnXml(Column x)
        {
            return new XElement("columns", new XElement("name", x.Name), new XElement("itempic", x.ItemPic), new XElement("homepic", x.HomePic),
                new XElement("bgpic", x.BgPic), new XElement("channel", x.Channel), new XElement("playinfo", x.PlayInfo));
        }

        private static bool Has(string text, string word)
        {
            return text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static long Num(string s)
        {
            long n;
            return long.TryParse(s.Trim(), out n) ? n : 0;
        }

        /// <summary>An 8x8 PNG of one colour.</summary>
        private static byte[] Png(uint rgb)
        {
            var raw = new byte[8 * 25];
            for (int i = 0; i < 64; i++)
            {
                int o = i / 8 * 25 + 1 + i % 8 * 3;
                raw[o] = (byte)(rgb >> 16);
                raw[o + 1] = (byte)(rgb >> 8);
                raw[o + 2] = (byte)rgb;
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true))
            {
                zs.Write(raw, 0, raw.Length);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(png, "IHDR", new byte[] { 0, 0, 0, 8, 0, 0, 0, 8, 8, 2, 0, 0, 0 });
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var n = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(n, (uint)data.Length);
            s.Write(n, 0, 4);
            s.Write(td, 0, td.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in td)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            BinaryPrimitives.WriteUInt32BigEndian(n, ~crc);
            s.Write(n, 0, 4);
        }
    }
}

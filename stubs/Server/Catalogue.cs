// Stand-in of the app server's data: the catalogue (channels, programmes, columns, videos, head pictures, hot words, share format) read from catalogue.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Server
{
    public sealed class Channel
    {
        public ulong Id { get; set; }
        public string Name { get; set; }
        /// <summary>The fixed daily schedule, each entry "HH:mm Name" in UTC+8 wall time.</summary>
        public List<string> Programmes { get; set; }
        public string Url { get { return Catalogue.Host + "/live/ch" + Id + ".isml/manifest"; } }
        public string PicUrl { get { return Catalogue.Host + "/img/ch" + Id + ".png"; } }
        public string HomePicUrl { get { return Catalogue.Host + "/img/ch" + Id + "_home.png"; } }
        public string EpgPicUrl { get { return Catalogue.Host + "/img/ch" + Id + "_epg.png"; } }
    }

    public sealed class Column
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string Channel { get; set; }
        public string PlayInfo { get; set; }
        public string ItemPic { get { return Catalogue.Host + "/img/col" + Index + "_item.png"; } }
        public string HomePic { get { return Catalogue.Host + "/img/col" + Index + "_home.png"; } }
        public string BgPic { get { return Catalogue.Host + "/img/col" + Index + "_bg.png"; } }
    }

    public sealed class Video
    {
        public ulong Id { get; set; }
        public string Name { get; set; }
        public string Column { get; set; }
        public string Channel { get; set; }
        public int Duration { get; set; }
        public ulong PlayCount { get; set; }
        public ulong SaveCount { get; set; }
        /// <summary>"yyyy-MM-dd HH:mm:ss", UTC.</summary>
        public string Added { get; set; }
        public long AddTimeMs
        {
            get
            {
                DateTime t = DateTime.ParseExact(Added, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                return (long)(t - new DateTime(1970, 1, 1)).TotalMilliseconds;
            }
        }
        public string PicUrl { get { return Catalogue.Host + "/img/v" + Id + ".png"; } }
        public string VodUrl { get { return Catalogue.Host + "/vod/" + Id + ".json"; } }
    }

    public sealed class HeadPicture
    {
        public ulong Id { get; set; }
        public string Des { get; set; }
        public string Type { get; set; }
        public List<ulong> Videos { get; set; }
        public string Image { get { return Catalogue.Host + "/img/head" + Id + ".png"; } }
    }

    public sealed class Programme
    {
        public ulong Id { get; set; }
        public string Name { get; set; }
        public string Channel { get; set; }
        /// <summary>"yyyy-MM-dd HH:mm", UTC+8 wall time.</summary>
        public string Start { get; set; }
    }

    public sealed class Catalogue
    {
        public const string Host = "http://203.0.113.10";

        public string ShareFormat { get; set; }
        public List<string> HotWords { get; set; }
        public List<Channel> Channels { get; set; }
        public List<Column> Columns { get; set; }
        public List<Video> Videos { get; set; }
        public List<HeadPicture> HeadPictures { get; set; }

        public static Catalogue Load(string path)
        {
            var c = JsonSerializer.Deserialize<Catalogue>(File.ReadAllText(path),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            for (int i = 0; i < c.Columns.Count; i++)
            {
                c.Columns[i].Index = i + 1;
            }
            foreach (Video v in c.Videos)
            {
                Column col = c.Columns.FirstOrDefault(x => x.Name == v.Column);
                v.Channel = col != null ? col.Channel : "";
            }
            return c;
        }

        public Video Video(ulong id)
        {
            return Videos.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// The channel's guide for a UTC day, as the app reads one: the programme already running when
        /// the day begins, then those starting within it. Starts are UTC+8 wall time, where the UTC day
        /// runs from 08:00 to 08:00 the next day; "yyyy-MM-dd HH:mm" texts sort as they read.
        /// </summary>
        public IEnumerable<Programme> ProgrammesOf(Channel ch, DateTime day)
        {
            string from = day.Date.AddHours(8).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            string to = day.Date.AddHours(32).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            List<Programme> wall = Enumerable.Range(-1, 3).SelectMany(k => ScheduleOf(ch, day.AddDays(k))).ToList();
            int first = wall.FindLastIndex(p => string.CompareOrdinal(p.Start, from) <= 0);
            return wall.Skip(first).TakeWhile(p => string.CompareOrdinal(p.Start, to) < 0);
        }

        /// <summary>
        /// The channel's schedule on the given UTC+8 day; ids are yyyyMMdd * 1000 + channel * 10 + slot, so
        /// a programme keeps its id in every request.
        /// </summary>
        IEnumerable<Programme> ScheduleOf(Channel ch, DateTime day)
        {
            ulong dayKey = ulong.Parse(day.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            for (int slot = 0; slot < ch.Programmes.Count; slot++)
            {
                string p = ch.Programmes[slot];
                yield return new Programme
                {
                    Id = dayKey * 1000 + ch.Id * 10 + (ulong)slot,
                    Name = p.Substring(6),
                    Channel = ch.Name,
                    Start = day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " " + p.Substring(0, 5)
                };
            }
        }
    }
}

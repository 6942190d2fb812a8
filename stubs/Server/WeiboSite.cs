// Stand-in of the Weibo site: its store (users, statuses, comments, follows, favourites, files), the open API's dispatch and the answer written as XML or JSON from one tree.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Server
{
    /// <summary>What the Weibo site keeps; each part of the API adds its own collections in its own file.</summary>
    public sealed partial class WeiboSite
    {
        /// <summary>The last id given to a status, comment, message, list or file; ids rise with time.</summary>
        public long LastId = 3400000000;
        public List<WStatus> Statuses = new List<WStatus>();
        public List<WComment> Comments = new List<WComment>();
        /// <summary>From follows To.</summary>
        public List<WLink> Follows = new List<WLink>();
        /// <summary>From (a user) keeps To (a status) as a favourite.</summary>
        public List<WLink> Favorites = new List<WLink>();
        public List<WFile> Files = new List<WFile>();
        /// <summary>Direct messages, of the open API and of the inner API alike.</summary>
        public List<WMessage> Messages = new List<WMessage>();
        /// <summary>A user's lists (follow groups), of the open API and of the inner API alike.</summary>
        public List<WList> Lists = new List<WList>();

        public long NextId()
        {
            return ++LastId;
        }
    }

    public sealed class WStatus
    {
        public long Id;
        public long UserId;
        public string Text = "";
        public DateTime Created;
        /// <summary>The status this one reposts, or 0.</summary>
        public long RetweetOf;
        /// <summary>The picture's file id, or 0.</summary>
        public long Pic;
        public string Lat = "";
        public string Long = "";
        public string Annotations = "";
    }

    public sealed class WComment
    {
        public long Id;
        public long StatusId;
        public long UserId;
        public string Text = "";
        public DateTime Created;
        /// <summary>The comment this one replies to, or 0.</summary>
        public long ReplyTo;
    }

    public sealed class WMessage
    {
        public long Id;
        public long From;
        public long To;
        public string Text = "";
        public DateTime Created;
    }

    public sealed class WList
    {
        public long Id;
        public long Owner;
        public string Name = "";
        public string Description = "";
        public string Mode = "public";
        public List<long> Members = new List<long>();
    }

    public sealed class WLink
    {
        public long From;
        public long To;
    }

    public sealed class WFile
    {
        public long Id;
        public long Owner;
        public string Name = "";
        public string Type = "application/octet-stream";
        public byte[] Data = new byte[0];
    }

    /// <summary>An answer's object: XML child elements, JSON members, in order; null values are left out.</summary>
    sealed class Node : List<KeyValuePair<string, object>>
    {
        public Node Set(string key, object value)
        {
            Add(new KeyValuePair<string, object>(key, value));
            return this;
        }
    }

    /// <summary>A list: JSON an array; XML its items as repeated Item elements (inside the root when it is the answer).</summary>
    sealed class Many
    {
        public string Item;
        public List<object> Items;

        public Many(string item, IEnumerable<object> items)
        {
            Item = item;
            Items = items.ToList();
        }
    }

    /// <summary>A value written one way in XML and another in JSON.</summary>
    sealed class Dual
    {
        public object Xml;
        public object Json;
    }

    /// <summary>An error answer of the open API.</summary>
    sealed class WeiboError : Exception
    {
        public int Status;
        public WeiboError(int status, string error) : base(error)
        {
            Status = status;
        }
    }

    /// <summary>One open-API or inner-API request: who asks, in which format, for which path.</summary>
    sealed class Call
    {
        public Request R;
        /// <summary>The signed-in user, or null when the request carries no token.</summary>
        public StandInServer.Account Me;
        public bool Json;
        /// <summary>The path without .xml or .json.</summary>
        public string Op;

        public string Param(string name)
        {
            return R.Param(name);
        }

        public long Num(string name, long otherwise = 0)
        {
            long n;
            return long.TryParse(R.Param(name).Trim(), out n) ? n : otherwise;
        }

        /// <summary>The signed-in user; an auth error when there is none.</summary>
        public StandInServer.Account User()
        {
            if (Me == null)
            {
                throw new WeiboError(403, "40302:Error: auth faild!");
            }
            return Me;
        }

        /// <summary>The path's trailing number for ops like /statuses/show/{id}, or -1 when the path is not prefix/{id}.</summary>
        public long Tail(string prefix)
        {
            long n;
            return Op.StartsWith(prefix + "/") && long.TryParse(Op.Substring(prefix.Length + 1), out n) ? n : -1;
        }

        public Reply Out(string root, object value)
        {
            return Json ? Reply.Text(200, "application/json; charset=utf-8", ToJson(value)) : StandInServer.XmlReply(ToXml(root, value));
        }

        public static XElement ToXml(string name, object value)
        {
            var e = new XElement(name);
            Fill(e, value);
            return e;
        }

        private static void Fill(XElement e, object value)
        {
            Dual d = value as Dual;
            if (d != null)
            {
                value = d.Xml;
            }
            if (value is Node)
            {
                foreach (KeyValuePair<string, object> kv in (Node)value)
                {
                    Many list = kv.Value as Many;
                    if (list != null)
                    {
                        e.Add(list.Items.Select(x => ToXml(list.Item, x)));
                    }
                    else if (kv.Value != null && !(kv.Value is Dual && ((Dual)kv.Value).Xml == null))
                    {
                        e.Add(ToXml(kv.Key, kv.Value));
                    }
                }
            }
            else if (value is Many)
            {
                e.Add(((Many)value).Items.Select(x => ToXml(((Many)value).Item, x)));
            }
            else if (value is XNode || value is XAttribute)
            {
                e.Add(value);
            }
            else if (value is bool)
            {
                e.Value = (bool)value ? "true" : "false";
            }
            else if (value != null)
            {
                e.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static readonly JsonWriterOptions s_Writer = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string ToJson(object value)
        {
            var m = new MemoryStream();
            using (var w = new Utf8JsonWriter(m, s_Writer))
            {
                Write(w, value);
            }
            return Encoding.UTF8.GetString(m.ToArray());
        }

        private static void Write(Utf8JsonWriter w, object value)
        {
            Dual d = value as Dual;
            if (d != null)
            {
                value = d.Json;
            }
            if (value is Node)
            {
                w.WriteStartObject();
                foreach (KeyValuePair<string, object> kv in (Node)value)
                {
                    if (kv.Value != null && !(kv.Value is Dual && ((Dual)kv.Value).Json == null))
                    {
                        w.WritePropertyName(kv.Key);
                        Write(w, kv.Value);
                    }
                }
                w.WriteEndObject();
            }
            else if (value is Many)
            {
                w.WriteStartArray();
                foreach (object x in ((Many)value).Items)
                {
                    Write(w, x);
                }
                w.WriteEndArray();
            }
            else if (value is bool)
            {
                w.WriteBooleanValue((bool)value);
            }
            else if (value is int || value is long || value is double)
            {
                w.WriteNumberValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            else if (value is IEnumerable<string>)
            {
                w.WriteStartArray();
                foreach (string s in (IEnumerable<string>)value)
                {
                    w.WriteStringValue(s);
                }
                w.WriteEndArray();
            }
            else if (value == null)
            {
                w.WriteNullValue();
            }
            else
            {
                w.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
    }

    public sealed partial class StandInServer
    {
        public sealed partial class Account
        {
            public string Password = "";
            public string Gender = "n";
            public string Description = "";
            public string Province = "";
            public string City = "";
            public string Location = "";
            public string Url = "";
            public string Domain = "";
            public DateTime Created = DateTime.UtcNow;
        }

        private readonly System.Security.Cryptography.RSA m_InnerKey = System.Security.Cryptography.RSA.Create(1024);

        /// <summary>The public half of the inner login's key, as hexadecimal modulus and exponent: a client ships these.</summary>
        public string InnerKeyModulus { get { return Convert.ToHexString(m_InnerKey.ExportParameters(false).Modulus); } }
        public string InnerKeyExponent { get { return Convert.ToHexString(m_InnerKey.ExportParameters(false).Exponent); } }

        /// <summary>A password the inner login sent: Base64 of its RSA (PKCS#1) encryption with the public half; null when it does not decrypt.</summary>
        private string InnerPassword(string base64)
        {
            try
            {
                return Encoding.UTF8.GetString(m_InnerKey.Decrypt(Convert.FromBase64String(base64), System.Security.Cryptography.RSAEncryptionPadding.Pkcs1));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Where the site serves a kept file.</summary>
        public const string FileHost = "http://api.t.sina.com.cn/files/";

        /// <summary>The token an OAuth2 or OAuth1 Authorization header carries, else the access_token parameter.</summary>
        private static string TokenOf(Request r)
        {
            string auth = r.Header("Authorization");
            if (auth.StartsWith("OAuth2 "))
            {
                return auth.Substring(7).Trim();
            }
            Match m = Regex.Match(auth, "oauth_token=\"([^\"]*)\"");
            return m.Success ? Uri.UnescapeDataString(m.Groups[1].Value) : r.Param("access_token");
        }

        // ---- the Weibo open API at api.t.sina.com.cn, each path as .xml or .json

        private Reply Sina(Request r)
        {
            string path = r.Url.AbsolutePath;
            bool json = path.EndsWith(".json");
            int dot = path.LastIndexOf('.');
            var c = new Call { R = r, Json = json, Op = dot > path.LastIndexOf('/') ? path.Substring(0, dot) : path };
            lock (m_Gate)
            {
                long fileId = c.Tail("/files");
                if (fileId >= 0)
                {
                    WFile f = Weibo.Files.FirstOrDefault(x => x.Id == fileId);
                    return f == null ? Reply.NotFound() : new Reply { Type = f.Type, Body = f.Data };
                }
                string token = TokenOf(r);
                if (token != "")
                {
                    c.Me = TokenUser("sina", token);
                    if (c.Me == null)
                    {
                        return SinaError(403, path, json, "40302:Error: auth faild!");
                    }
                }
                try
                {
                    Reply reply = SinaAccount(c) ?? SinaStatuses(c) ?? SinaRelations(c) ?? SinaMore(c);
                    return reply ?? SinaError(404, path, json, "40004:Error: unknown request!");
                }
                catch (WeiboError e)
                {
                    return SinaError(e.Status, path, json, e.Message);
                }
            }
        }

        /// <summary>/statuses/update, /users/show, /account/verify_credentials: the paths the app itself uses.</summary>
        private Reply SinaAccount(Call c)
        {
            if (c.Op == "/statuses/update" && c.R.Method == "POST")
            {
                string text = c.Param("status");
                if (text == "")
                {
                    throw new WeiboError(400, "40012:Error: content is null!");
                }
                Post(c.User(), text);
                WStatus s = NewStatus(c.Me, text, c);
                return c.Out("status", StatusNode(s, c.Me));
            }
            if (c.Op == "/users/show" || c.Op == "/account/verify_credentials")
            {
                Account u = c.User();
                if (c.Op == "/users/show")
                {
                    u = m_Accounts.FirstOrDefault(x => x.Service == "sina"
                        && (x.Id.ToString() == c.Param("user_id") || (c.Param("user_id") == "" && x.Name == c.Param("screen_name"))));
                }
                if (u == null)
                {
                    throw new WeiboError(400, "20003:Error: User does not exists!");
                }
                return c.Out("user", UserNode(u, c.Me));
            }
            return null;
        }

        /// <summary>A new status of the user from the request's status, lat, long and annotations.</summary>
        private WStatus NewStatus(Account a, string text, Call c)
        {
            var s = new WStatus
            {
                Id = Weibo.NextId(), UserId = a.Id, Text = text, Created = DateTime.UtcNow,
                Lat = c.Param("lat"), Long = c.Param("long"), Annotations = c.Param("annotations")
            };
            Weibo.Statuses.Add(s);
            return s;
        }

        private Reply SinaError(int status, string path, bool json, string error)
        {
            string code = status.ToString();
            if (json)
            {
                return Json(status, new { request = path, error_code = code, error = error });
            }
            return XmlReply(new XElement("hash", new XElement("request", path), new XElement("error_code", code), new XElement("error", error)), status);
        }

        internal static Reply XmlReply(XElement e, int status = 200)
        {
            return Reply.Text(status, "text/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + e.ToString(SaveOptions.DisableFormatting));
        }

        private static string Created(DateTime t)
        {
            return t.ToString("ddd MMM dd HH:mm:ss +0000 yyyy", CultureInfo.InvariantCulture);
        }

        private Account UserById(long id)
        {
            return m_Accounts.FirstOrDefault(x => x.Id == id && x.Service == "sina");
        }

        /// <summary>The client a status or comment was sent from, as the open API links it.</summary>
        private const string SourceLink = "<a href=\"http://app.example/weibo\">Weibo Stand-in</a>";

        private static string Portrait(Account a)
        {
            return Catalogue.Host + "/img/u" + a.Id + ".png";
        }

        /// <summary>A user as the open API shows it to the viewer (who may be null).</summary>
        private Node UserNode(Account a, Account viewer)
        {
            return new Node().Set("id", a.Id.ToString()).Set("screen_name", a.Name).Set("name", a.Name).Set("province", a.Province)
                .Set("city", a.City).Set("location", a.Location).Set("description", a.Description).Set("url", a.Url)
                .Set("profile_image_url", Portrait(a)).Set("domain", a.Domain).Set("gender", a.Gender)
                .Set("followers_count", Weibo.Follows.Count(x => x.To == a.Id)).Set("friends_count", Weibo.Follows.Count(x => x.From == a.Id))
                .Set("statuses_count", Weibo.Statuses.Count(x => x.UserId == a.Id))
                .Set("favourites_count", Weibo.Favorites.Count(x => x.From == a.Id)).Set("created_at", Created(a.Created))
                .Set("following", viewer != null && Weibo.Follows.Any(x => x.From == viewer.Id && x.To == a.Id))
                .Set("verified", false).Set("allow_all_act_msg", true).Set("geo_enabled", true);
        }

        /// <summary>A status with its user and the status it reposts, as the viewer sees it.</summary>
        private Node StatusNode(WStatus s, Account viewer, bool withUser = true)
        {
            Account u = UserById(s.UserId);
            var n = new Node().Set("created_at", Created(s.Created)).Set("id", s.Id.ToString()).Set("text", s.Text)
                .Set("source", new Dual { Xml = XElement.Parse(SourceLink), Json = SourceLink })
                .Set("favorited", viewer != null && Weibo.Favorites.Any(x => x.From == viewer.Id && x.To == s.Id)).Set("truncated", false)
                .Set("in_reply_to_status_id", "").Set("in_reply_to_user_id", "").Set("in_reply_to_screen_name", "");
            if (s.Pic != 0)
            {
                n.Set("thumbnail_pic", FileHost + s.Pic).Set("bmiddle_pic", FileHost + s.Pic).Set("original_pic", FileHost + s.Pic);
            }
            if (s.Lat != "" && s.Long != "")
            {
                XNamespace georss = "http://www.georss.org/georss";
                n.Set("geo", new Dual
                {
                    Xml = new XElement(georss + "point", s.Lat + " " + s.Long),
                    Json = new Node().Set("type", "Point").Set("coordinates", new[] { s.Lat, s.Long })
                });
            }
            if (withUser && u != null)
            {
                n.Set("user", UserNode(u, viewer));
            }
            WStatus rt = s.RetweetOf == 0 ? null : Weibo.Statuses.FirstOrDefault(x => x.Id == s.RetweetOf);
            if (rt != null)
            {
                n.Set("retweeted_status", StatusNode(rt, viewer));
            }
            return n;
        }

        /// <summary>A comment with its user, its status and the comment it replies to.</summary>
        private Node CommentNode(WComment m, Account viewer)
        {
            var n = new Node().Set("created_at", Created(m.Created)).Set("id", m.Id.ToString()).Set("text", m.Text)
                .Set("source", new Dual { Xml = XElement.Parse(SourceLink), Json = SourceLink });
            Account u = UserById(m.UserId);
            if (u != null)
            {
                n.Set("user", UserNode(u, viewer));
            }
            WStatus s = Weibo.Statuses.FirstOrDefault(x => x.Id == m.StatusId);
            if (s != null)
            {
                n.Set("status", StatusNode(s, viewer));
            }
            WComment to = m.ReplyTo == 0 ? null : Weibo.Comments.FirstOrDefault(x => x.Id == m.ReplyTo);
            if (to != null)
            {
                n.Set("reply_comment", CommentNode(to, viewer));
            }
            return n;
        }

        /// <summary>
        /// One page of items, newest first, by the timeline parameters: since_id and max_id bound the id,
        /// count (20 by default) and page (from 1) pick the page.
        /// </summary>
        private static List<T> Paged<T>(IEnumerable<T> items, Func<T, long> id, Call c, int count = 20)
        {
            long since = c.Num("since_id");
            long max = c.Num("max_id");
            int n = (int)c.Num("count", c.Num("per_page", count));
            int page = (int)Math.Max(1, c.Num("page", 1));
            if (n <= 0)
            {
                n = count;
            }
            return items.Where(x => id(x) > since && (max == 0 || id(x) <= max)).OrderByDescending(id)
                .Skip((page - 1) * n).Take(n).ToList();
        }
    }
}

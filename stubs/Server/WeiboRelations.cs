// Stand-in of the Weibo site, part two: direct messages, users and relations, trends, lists, emotions, short links, maps, ids and push.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Server
{
    /// <summary>What part two of the site adds to the store: blocks, followed topics, short links and push devices.</summary>
    public sealed partial class WeiboSite
    {
        /// <summary>From blocks To.</summary>
        public List<WLink> Blocks = new List<WLink>();
        public List<WTopic> Topics = new List<WTopic>();
        public List<WShortLink> ShortLinks = new List<WShortLink>();
        public List<WPushDevice> PushDevices = new List<WPushDevice>();
    }

    /// <summary>A topic (the text between # marks) a user follows.</summary>
    public sealed class WTopic
    {
        public long Id;
        public long UserId;
        public string Name = "";
    }

    public sealed class WShortLink
    {
        public string Code = "";
        public string Long = "";
    }

    /// <summary>A phone registered for push by a user of an app: its channel, its switch and its quiet hours.</summary>
    public sealed class WPushDevice
    {
        public long UserId;
        public string AppKey = "";
        public string DeviceId = "";
        public string Switch = "";
        public string Start = "";
        public string End = "";
    }

    public sealed partial class StandInServer
    {
        /// <summary>Where the site serves its short links (as redirects), emotion pictures and map pictures.</summary>
        public const string ShortHost = "http://api.t.sina.com.cn/s/";
        private const string EmotionHost = "http://api.t.sina.com.cn/emotions/";
        private const string MapHost = "http://api.t.sina.com.cn/location/base/map.png";

        /// <summary>The site's emotions: phrase, type, category (all invented).</summary>
        private static readonly string[][] s_Emotions =
        {
            new[] { "[beam]", "face", "moods" }, new[] { "[sulk]", "face", "moods" }, new[] { "[yawn]", "face", "moods" },
            new[] { "[wink]", "face", "moods" }, new[] { "[teacup]", "face", "things" }, new[] { "[lantern]", "face", "things" },
            new[] { "[paper boat]", "ani", "things" }, new[] { "[drizzle]", "ani", "weather" }
        };

        private static readonly Regex s_Topic = new Regex("#([^#\\s][^#]*)#");
        private const string Digits62 = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>Direct messages, users and relations of the open API; null for another path.</summary>
        private Reply SinaRelations(Call c)
        {
            switch (c.Op)
            {
                case "/direct_messages/new":
                    {
                        Account me = c.User();
                        Account to = Named(c, "user_id", "screen_name");
                        if (c.Param("text").Trim() == "")
                        {
                            throw new WeiboError(400, "40012:Error: content is null!");
                        }
                        if (Weibo.Blocks.Any(x => x.From == to.Id && x.To == me.Id))
                        {
                            throw new WeiboError(403, "20019:Error: the user does not accept your messages!");
                        }
                        var m = new WMessage { Id = Weibo.NextId(), From = me.Id, To = to.Id, Text = c.Param("text"), Created = DateTime.UtcNow };
                        Weibo.Messages.Add(m);
                        return c.Out("direct_message", MessageNode(m, me));
                    }
                case "/direct_messages":
                case "/direct_messages/sent":
                    {
                        Account me = c.User();
                        bool inbox = c.Op == "/direct_messages";
                        List<WMessage> page = Paged(Weibo.Messages.Where(x => inbox ? x.To == me.Id : x.From == me.Id), x => x.Id, c);
                        return c.Out("direct-messages", new Many("direct_message", page.Select(x => MessageNode(x, me))));
                    }
                case "/direct_messages/with":
                    {
                        Account me = c.User();
                        Account other = UserById(c.Num("id"));
                        if (other == null)
                        {
                            throw new WeiboError(400, "20003:Error: User does not exists!");
                        }
                        List<WMessage> page = Paged(Weibo.Messages.Where(x => (x.From == me.Id && x.To == other.Id) || (x.From == other.Id && x.To == me.Id)), x => x.Id, c);
                        return c.Out("direct_messages", new Many("direct_message", page.Select(x => MessageNode(x, me))));
                    }
                case "/direct_messages/userlist":
                    {
                        Account me = c.User();
                        IEnumerable<Account> contacts = Weibo.Messages.Where(x => x.From == me.Id || x.To == me.Id).OrderByDescending(x => x.Id)
                            .Select(x => x.From == me.Id ? x.To : x.From).Distinct().Select(UserById).Where(x => x != null);
                        return c.Out("direct_messages", Cursored(contacts, c, me));
                    }
                case "/direct_messages/destroy_batch":
                    {
                        Account me = c.User();
                        string[] ids = c.Param("ids").Split(',');
                        if (ids.Length > 20 || ids.Any(x => !long.TryParse(x, out long _)))
                        {
                            throw new WeiboError(400, "10008:Error: param error, ids: at most 20 numbers joined by commas!");
                        }
                        List<WMessage> gone = Weibo.Messages.Where(x => ids.Contains(x.Id.ToString()) && (x.From == me.Id || x.To == me.Id)).ToList();
                        Weibo.Messages.RemoveAll(gone.Contains);
                        return c.Out("direct_messages", new Many("direct_message", gone.Select(x => MessageNode(x, me))));
                    }
                case "/statuses/friends":
                case "/statuses/followers":
                    {
                        Account u = c.Param("user_id") == "" && c.Param("screen_name") == "" ? c.User() : Named(c, "user_id", "screen_name");
                        bool friends = c.Op == "/statuses/friends";
                        IEnumerable<Account> users = Weibo.Follows.Where(x => friends ? x.From == u.Id : x.To == u.Id).Reverse()
                            .Select(x => UserById(friends ? x.To : x.From)).Where(x => x != null);
                        return c.Out("users", Cursored(users, c, c.Me));
                    }
                case "/friendships/create":
                    {
                        Account me = c.User();
                        Account to = Named(c, "user_id", "screen_name");
                        if (to.Id == me.Id || Weibo.Follows.Any(x => x.From == me.Id && x.To == to.Id))
                        {
                            throw new WeiboError(400, "40303:Error: already followed");
                        }
                        if (Weibo.Blocks.Any(x => x.From == to.Id && x.To == me.Id))
                        {
                            throw new WeiboError(403, "20019:Error: the user does not accept your follow!");
                        }
                        Weibo.Follows.Add(new WLink { From = me.Id, To = to.Id });
                        return c.Out("user", UserNode(to, me));
                    }
                case "/friendships/destroy":
                    {
                        Account me = c.User();
                        Account other = Named(c, "user_id", "screen_name");
                        bool fan = c.Param("is_follower") == "1";
                        if (Weibo.Follows.RemoveAll(x => fan ? x.From == other.Id && x.To == me.Id : x.From == me.Id && x.To == other.Id) == 0)
                        {
                            throw new WeiboError(400, "40306:Error: not followed");
                        }
                        return c.Out("user", UserNode(other, me));
                    }
                case "/friendships/exists":
                    {
                        Account a = Named(c, "user_a", "user_a"), b = Named(c, "user_b", "user_b");
                        bool follows = Weibo.Follows.Any(x => x.From == a.Id && x.To == b.Id);
                        return c.Out("friends", new Dual { Xml = follows, Json = new Node().Set("friends", follows) });
                    }
                case "/friendships/show":
                    {
                        Account a = c.Param("source_id") == "" && c.Param("source_screen_name") == "" ? c.User() : Named(c, "source_id", "source_screen_name");
                        Account b = Named(c, "target_id", "target_screen_name");
                        return c.Out("relationship", new Node().Set("source", Side(a, b)).Set("target", Side(b, a)));
                    }
                case "/blocks/create":
                case "/blocks/destroy":
                    {
                        Account me = c.User();
                        Account other = Named(c, "user_id", "screen_name");
                        Weibo.Blocks.RemoveAll(x => x.From == me.Id && x.To == other.Id);
                        if (c.Op == "/blocks/create")
                        {
                            Weibo.Blocks.Add(new WLink { From = me.Id, To = other.Id });
                            Weibo.Follows.RemoveAll(x => (x.From == me.Id && x.To == other.Id) || (x.From == other.Id && x.To == me.Id));
                        }
                        return c.Out("user", UserNode(other, me));
                    }
                case "/blocks/blocking":
                    {
                        Account me = c.User();
                        int n = (int)c.Num("count", 20), page = (int)Math.Max(1, c.Num("page", 1));
                        IEnumerable<Account> users = Weibo.Blocks.Where(x => x.From == me.Id).Reverse().Select(x => UserById(x.To)).Where(x => x != null);
                        return c.Out("users", new Many("user", users.Skip((page - 1) * n).Take(n).Select(x => UserNode(x, me))));
                    }
                case "/blocks/exists":
                    {
                        Account me = c.User();
                        Account other = Named(c, "user_id", "screen_name");
                        bool blocked = Weibo.Blocks.Any(x => x.From == me.Id && x.To == other.Id);
                        return c.Out("result", new Dual { Xml = blocked, Json = new Node().Set("result", blocked) });
                    }
                case "/users/search":
                    return SearchUsers(c);
                case "/search/suggestions/at_users":
                    {
                        Account me = c.User();
                        string range = c.Param("range") == "" ? "2" : c.Param("range");
                        IEnumerable<long> ids = Weibo.Follows.Where(x => (range != "1" && x.From == me.Id) || (range != "0" && x.To == me.Id))
                            .Select(x => x.From == me.Id ? x.To : x.From).Distinct();
                        IEnumerable<Node> found = ids.Select(UserById).Where(x => x != null && c.Param("type") != "1"
                            && x.Name.IndexOf(c.Param("q"), StringComparison.OrdinalIgnoreCase) >= 0).Take((int)c.Num("count", 10))
                            .Select(x => new Node().Set("uid", x.Id.ToString()).Set("nickname", x.Name).Set("remark", ""));
                        return c.Out("suggestions", new Many("suggestion", found));
                    }
                case "/users/hot":
                    {
                        string category = c.Param("category") == "" ? "default" : c.Param("category");
                        IEnumerable<Account> hot = m_Accounts.Where(x => x.Service == "sina"
                                && (category == "default" || x.Description.IndexOf(category, StringComparison.OrdinalIgnoreCase) >= 0))
                            .OrderByDescending(x => Weibo.Follows.Count(f => f.To == x.Id)).ThenBy(x => x.Id).Take(20);
                        return c.Out("users", new Many("user", hot.Select(x => UserNode(x, c.Me))));
                    }
            }
            return null;
        }

        /// <summary>Trends, lists, emotions, short links, maps and ids of the open API; null for another path.</summary>
        private Reply SinaMore(Call c)
        {
            Match list = Regex.Match(c.Op, "^/(\\d+)/lists(?:/(\\d+)/statuses)?$");
            if (list.Success)
            {
                return Lists(c, long.Parse(list.Groups[1].Value), list.Groups[2].Success ? long.Parse(list.Groups[2].Value) : 0);
            }
            if (c.Op.StartsWith("/trends/") && new[] { "hourly", "daily", "weekly" }.Contains(c.Op.Substring(8)))
            {
                TimeSpan span = c.Op.EndsWith("hourly") ? TimeSpan.FromHours(1) : TimeSpan.FromDays(c.Op.EndsWith("daily") ? 1 : 7);
                DateTime now = DateTime.UtcNow;
                IEnumerable<Node> trends = Weibo.Statuses.Where(x => x.Created > now - span).SelectMany(x => TopicsOf(x.Text))
                    .GroupBy(x => x).OrderByDescending(x => x.Count()).ThenBy(x => x.Key).Take(10)
                    .Select(x => new Node().Set("name", x.Key).Set("query", x.Key));
                return c.Out("trends", new Node().Set("time", Created(now)).Set("trends", new Many("trend", trends)).Set("as_of", Unix(now)));
            }
            if (c.Op.StartsWith("/emotions/"))
            {
                return new Reply { Type = "image/png", Body = Png((uint)c.Op.Aggregate(7, (h, ch) => h * 31 + ch) & 0xFFFFFF) };
            }
            if (c.Op.StartsWith("/s/"))
            {
                WShortLink link = Weibo.ShortLinks.FirstOrDefault(x => x.Code == c.Op.Substring(3));
                return link == null ? Reply.NotFound() : new Reply { Status = 302, Location = link.Long };
            }
            switch (c.Op)
            {
                case "/trends":
                    {
                        Account u = c.Param("user_id") == "" ? c.User() : Named(c, "user_id", "user_id");
                        IEnumerable<Node> topics = Paged(Weibo.Topics.Where(x => x.UserId == u.Id), x => x.Id, c).Select(x => new Node()
                            .Set("trend_id", x.Id.ToString()).Set("hotword", x.Name).Set("num", Weibo.Statuses.Count(s => TopicsOf(s.Text).Contains(x.Name))));
                        return c.Out("trends", new Many("trend", topics));
                    }
                case "/trends/follow":
                    {
                        Account me = c.User();
                        string name = c.Param("trend_name").Trim().Trim('#');
                        if (name == "")
                        {
                            throw new WeiboError(400, "10016:Error: miss required parameter (trend_name)!");
                        }
                        WTopic t = Weibo.Topics.FirstOrDefault(x => x.UserId == me.Id && x.Name == name);
                        if (t == null)
                        {
                            t = new WTopic { Id = Weibo.NextId(), UserId = me.Id, Name = name };
                            Weibo.Topics.Add(t);
                        }
                        return c.Out("topicid", new Dual { Xml = t.Id, Json = new Node().Set("topicid", t.Id) });
                    }
                case "/trends/destroy":
                    {
                        Account me = c.User();
                        if (Weibo.Topics.RemoveAll(x => x.UserId == me.Id && x.Id == c.Num("trend_id")) == 0)
                        {
                            throw new WeiboError(400, "20501:Error: trend does not exist!");
                        }
                        return c.Out("result", new Dual { Xml = true, Json = new Node().Set("result", true) });
                    }
                case "/emotions":
                    {
                        DateTime week = DateTime.UtcNow.AddDays(-7);
                        IEnumerable<Node> emotions = s_Emotions.Select((e, i) => new Node().Set("phrase", e[0]).Set("type", e[1])
                            .Set("url", EmotionHost + e[0].Trim('[', ']').Replace(' ', '_') + ".png")
                            .Set("is_hot", Weibo.Statuses.Any(x => x.Created > week && x.Text.Contains(e[0])))
                            .Set("order_number", i + 1).Set("category", e[2]));
                        return c.Out("emotions", new Many("emotion", emotions));
                    }
                case "/short_url/shorten":
                    {
                        List<string> longs = c.R.Url.Query.TrimStart('?').Split('&').Where(x => x.StartsWith("url_long="))
                            .Select(x => WebUtility.UrlDecode(x.Substring(9))).ToList();
                        Uri u;
                        if (longs.Count == 0 || longs.Any(x => !Uri.TryCreate(x, UriKind.Absolute, out u) || !u.Scheme.StartsWith("http")))
                        {
                            throw new WeiboError(400, "10017:Error: invalid url_long!");
                        }
                        List<WShortLink> links = longs.Select(Shorten).ToList();
                        return c.Out("shorturl", new Dual
                        {
                            Xml = ShortHost + links[0].Code,
                            Json = new Many("url", links.Select(x => new Node().Set("url_short", ShortHost + x.Code).Set("url_long", x.Long).Set("type", 0)))
                        });
                    }
                case "/location/base/get_map_image":
                    {
                        string[] names = { "center_coordinates", "city", "coordinates", "names", "size", "img_format", "zoom", "px", "py",
                            "icons", "font", "lines", "scale", "traffic", "polygons" };
                        if (c.Param("center_coordinates") == "" && c.Param("city") == "" && c.Param("coordinates") == "")
                        {
                            throw new WeiboError(400, "10016:Error: miss required parameter (center_coordinates)!");
                        }
                        string query = string.Join("&", names.Where(x => c.Param(x) != "").Select(x => x + "=" + Uri.EscapeDataString(c.Param(x))));
                        return c.Out("geoResult", new Node().Set("url", MapHost + "?" + query));
                    }
                case "/location/base/map":
                    return new Reply { Type = "image/png", Body = Png(0xFFFFFF) };
                case "/queryid":
                case "/querymid":
                    return QueryIds(c);
            }
            return null;
        }

        /// <summary>The push registration at api.weibo.com/proxy/push/wp7: install, change and check, for the token's user named in cuid.</summary>
        private Reply Push(Request r)
        {
            string path = r.Url.AbsolutePath;
            const string root = "/proxy/push/wp7/";
            if (!path.StartsWith(root))
            {
                return Reply.NotFound();
            }
            string act = path.Substring(root.Length);
            lock (m_Gate)
            {
                Account me = TokenUser("sina", TokenOf(r));
                if (me == null || r.Header("cuid") != me.Id.ToString())
                {
                    return SinaError(403, path, false, "21301:Error: auth faild!");
                }
                string device = r.Param("deviceid");
                WPushDevice d = Weibo.PushDevices.FirstOrDefault(x => x.UserId == me.Id && x.AppKey == r.Header("appkey") && (device == "" || x.DeviceId == device));
                if (act == "check")
                {
                    return XmlReply(d == null ? new XElement("result", "false")
                        : new XElement("result", new XAttribute("switch", d.Switch), new XAttribute("st", d.Start), new XAttribute("et", d.End), "true"));
                }
                if (act == "install" && device != "")
                {
                    Weibo.PushDevices.RemoveAll(x => x.UserId == me.Id && x.AppKey == r.Header("appkey"));
                    d = new WPushDevice { UserId = me.Id, AppKey = r.Header("appkey"), DeviceId = device };
                    Weibo.PushDevices.Add(d);
                }
                else if (act != "change")
                {
                    return act == "install" ? SinaError(400, path, false, "10016:Error: miss required parameter (deviceid)!") : Reply.NotFound();
                }
                else if (d == null)
                {
                    return SinaError(400, path, false, "20801:Error: device not installed!");
                }
                d.Switch = r.Param("switch") != "" ? r.Param("switch") : d.Switch;
                d.Start = r.Param("st") != "" ? r.Param("st") : d.Start;
                d.End = r.Param("et") != "" ? r.Param("et") : d.End;
                return XmlReply(new XElement("result", "true"));
            }
        }

        /// <summary>A user by the request's id parameter, else by its screen-name parameter; an error when there is none.</summary>
        private Account Named(Call c, string idParam, string nameParam)
        {
            string id = c.Param(idParam), name = c.Param(nameParam);
            Account a = m_Accounts.FirstOrDefault(x => x.Service == "sina" && id != "" && x.Id.ToString() == id)
                ?? m_Accounts.FirstOrDefault(x => x.Service == "sina" && name != "" && x.Name == name);
            if (a == null)
            {
                throw new WeiboError(400, "20003:Error: User does not exists!");
            }
            return a;
        }

        /// <summary>A direct message with its two users.</summary>
        private Node MessageNode(WMessage m, Account viewer)
        {
            Account from = UserById(m.From), to = UserById(m.To);
            var n = new Node().Set("created_at", Created(m.Created)).Set("id", m.Id.ToString()).Set("text", m.Text)
                .Set("sender_id", m.From.ToString()).Set("recipient_id", m.To.ToString())
                .Set("sender_screen_name", from == null ? null : from.Name).Set("recipient_screen_name", to == null ? null : to.Name);
            if (from != null)
            {
                n.Set("sender", UserNode(from, viewer));
            }
            if (to != null)
            {
                n.Set("recipient", UserNode(to, viewer));
            }
            return n.Set("mid", m.Id.ToString());
        }

        /// <summary>One page of users by cursor (the offset, from 0) and count, with the cursors either side (0 at an end).</summary>
        private Node Cursored(IEnumerable<Account> users, Call c, Account viewer)
        {
            List<Account> all = users.ToList();
            int n = (int)c.Num("count", 20), at = (int)Math.Max(0, c.Num("cursor"));
            n = n <= 0 ? 20 : n;
            return new Node().Set("users", new Many("user", all.Skip(at).Take(n).Select(x => UserNode(x, viewer))))
                .Set("next_cursor", at + n < all.Count ? at + n : 0).Set("previous_cursor", Math.Max(0, at - n));
        }

        /// <summary>One side of a relationship: whether a follows b and b follows a.</summary>
        private Node Side(Account a, Account b)
        {
            return new Node().Set("id", a.Id.ToString()).Set("screen_name", a.Name)
                .Set("following", Weibo.Follows.Any(x => x.From == a.Id && x.To == b.Id))
                .Set("followed_by", Weibo.Follows.Any(x => x.From == b.Id && x.To == a.Id)).Set("notifications_enabled", false);
        }

        /// <summary>/users/search: q in the nickname (snick), domain (sdomain) or description (sintro), nickname when none is picked; province, city and gender narrow it; sort=2 puts most followed first.</summary>
        private Reply SearchUsers(Call c)
        {
            string q = c.Param("q");
            bool any = c.Param("snick") == "" && c.Param("sdomain") == "" && c.Param("sintro") == "";
            Func<string, bool> has = x => x.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0;
            IEnumerable<Account> found = m_Accounts.Where(x => x.Service == "sina"
                && (((any || c.Param("snick") == "1") && has(x.Name)) || (c.Param("sdomain") == "1" && has(x.Domain)) || (c.Param("sintro") == "1" && has(x.Description)))
                && (c.Param("province") == "" || x.Province == c.Param("province")) && (c.Param("city") == "" || x.City == c.Param("city"))
                && (c.Param("gender") == "" || x.Gender == c.Param("gender")));
            found = c.Param("sort") == "2" ? found.OrderByDescending(x => Weibo.Follows.Count(f => f.To == x.Id)) : found.OrderBy(x => x.Id);
            int n = (int)c.Num("count", 20), page = (int)Math.Max(1, c.Num("page", 1));
            var users = new Many("user", found.Skip((page - 1) * n).Take(n).Select(x => UserNode(x, c.Me)));
            return c.Out("searchResult", new Dual { Xml = new Node().Set("users", new Node().Set("user", users)), Json = users });
        }

        /// <summary>/{uid}/lists (the user's lists; another's private ones hidden) and /{uid}/lists/{id}/statuses (its members' statuses, feature 1 originals, 2 with pictures).</summary>
        private Reply Lists(Call c, long uid, long id)
        {
            Account me = c.User();
            Account owner = UserById(uid);
            IEnumerable<WList> lists = Weibo.Lists.Where(x => x.Owner == uid && (uid == me.Id || x.Mode == "public"));
            if (id == 0)
            {
                List<WList> all = lists.ToList();
                int n = (int)c.Num("count", 20), at = (int)Math.Max(0, c.Num("cursor"));
                // Every list reports 0 subscribers in this stub, because no list subscriptions are
                // kept, whereas the live open API reports how many users subscribe to the list.
                var page = new Many("list", all.Skip(at).Take(n).Select(x => new Node().Set("id", x.Id.ToString()).Set("name", x.Name)
                    .Set("full_name", "@" + owner.Name + "/" + x.Name).Set("slug", x.Name.ToLowerInvariant().Replace(' ', '-'))
                    .Set("description", x.Description).Set("subscriber_count", 0).Set("member_count", x.Members.Count)
                    .Set("uri", "/" + uid + "/lists/" + x.Id).Set("mode", x.Mode).Set("user", UserNode(owner, me))));
                return c.Out("lists_list", new Node().Set("lists", new Dual { Xml = new Node().Set("list", page), Json = page })
                    .Set("next_cursor", at + n < all.Count ? at + n : 0).Set("previous_cursor", Math.Max(0, at - n)));
            }
            WList list = lists.FirstOrDefault(x => x.Id == id);
            if (list == null)
            {
                throw new WeiboError(400, "20601:Error: list does not exist!");
            }
            string feature = c.Param("feature");
            IEnumerable<WStatus> statuses = Weibo.Statuses.Where(x => list.Members.Contains(x.UserId)
                && (feature == "" || feature == "0" || (feature == "1" && x.RetweetOf == 0) || (feature == "2" && x.Pic != 0)));
            return c.Out("statuses", new Many("status", Paged(statuses, x => x.Id, c).Select(x => StatusNode(x, me))));
        }

        /// <summary>
        /// /queryid (mid to id; isBase62 for the mid as shown in links) and /querymid (id to that mid), of a status (type 1),
        /// comment (2) or message (3); is_batch=1 takes and answers a list. XML carries each pair as attributes, the id last.
        /// </summary>
        private Reply QueryIds(Call c)
        {
            bool toId = c.Op == "/queryid", batch = c.Param("is_batch") == "1", base62 = !toId || c.Param("isBase62") == "1";
            long type = c.Num("type", 1);
            var pairs = new List<KeyValuePair<string, string>>();
            foreach (string given in c.Param(toId ? "mid" : "id").Split(',').Take(batch ? 50 : 1))
            {
                long id;
                if (toId && base62)
                {
                    id = FromBase62(given);
                }
                else if (!long.TryParse(given, out id))
                {
                    id = -1;
                }
                bool known = type == 2 ? Weibo.Comments.Any(x => x.Id == id) : type == 3 ? Weibo.Messages.Any(x => x.Id == id) : Weibo.Statuses.Any(x => x.Id == id);
                if (known)
                {
                    pairs.Add(new KeyValuePair<string, string>(toId ? given : ToBase62(id), id.ToString()));
                }
            }
            if (!batch && pairs.Count == 0)
            {
                throw new WeiboError(400, "20101:Error: target weibo does not exist!");
            }
            if (!c.Json)
            {
                return XmlReply(new XElement(toId ? "ids" : "mids", pairs.Select(x => toId
                    ? new XElement("id", new XAttribute("mid", x.Key), new XAttribute("id", x.Value))
                    : new XElement("mid", new XAttribute("id", x.Value), new XAttribute("mid", x.Key)))));
            }
            Func<KeyValuePair<string, string>, Node> json = x => toId ? new Node().Set("mid", x.Key).Set("id", x.Value) : new Node().Set("id", x.Value).Set("mid", x.Key);
            return c.Out("ids", batch ? (object)new Many("id", pairs.Select(json)) : new Node().Set(toId ? "id" : "mid", toId ? pairs[0].Value : pairs[0].Key));
        }

        /// <summary>The short link of a long one: the same long link keeps its code.</summary>
        private WShortLink Shorten(string url)
        {
            WShortLink link = Weibo.ShortLinks.FirstOrDefault(x => x.Long == url);
            if (link == null)
            {
                link = new WShortLink { Code = ToBase62(Weibo.NextId()), Long = url };
                Weibo.ShortLinks.Add(link);
            }
            return link;
        }

        private static IEnumerable<string> TopicsOf(string text)
        {
            return s_Topic.Matches(text ?? "").Cast<Match>().Select(x => x.Groups[1].Value.Trim()).Distinct();
        }

        private static string ToBase62(long n)
        {
            string s = "";
            do
            {
                s = Digits62[(int)(n % 62)] + s;
                n /= 62;
            }
            while (n > 0);
            return s;
        }

        /// <summary>The number a base-62 text stands for; -1 when it is not one.</summary>
        private static long FromBase62(string s)
        {
            long n = 0;
            foreach (char ch in s.Trim())
            {
                int d = Digits62.IndexOf(ch);
                if (d < 0 || n > long.MaxValue / 62)
                {
                    return -1;
                }
                n = n * 62 + d;
            }
            return s.Trim() == "" ? -1 : n;
        }
    }
}

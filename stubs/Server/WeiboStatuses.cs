// Stand-in of the Weibo site, part one: sign-in (XAuth, the inner login and profile edit), statuses, timelines and comments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Server
{
    public sealed partial class WeiboSite
    {
        /// <summary>What each user saw when last resetting an unread counter (reset_count).</summary>
        public List<WSeen> Seen = new List<WSeen>();
    }

    /// <summary>A user's last reset: the newest comment, mention and message id then, and the follower count.</summary>
    public sealed class WSeen
    {
        public long User;
        public long Comments;
        public long Mentions;
        public long Dm;
        public int Followers;
    }

    public sealed partial class StandInServer
    {
        public sealed partial class Account
        {
            /// <summary>The name the user signs in with (XAuth, inner login); the screen name may change later.</summary>
            public string Login = "";
        }

        /// <summary>The statuses, timelines, comments and sign-in paths of the open API; null for another path.</summary>
        private Reply SinaStatuses(Call c)
        {
            bool post = c.R.Method == "POST";
            if (c.Op == "/oauth/access_token" && post)
            {
                Account a = SignIn(c.Param("x_auth_username"), c.Param("x_auth_password"));
                if (a == null)
                {
                    return Reply.Text(403, "text/plain; charset=utf-8", "error_code=403&error=40309:Error: password is wrong!&error_CN=password is wrong");
                }
                return Reply.Text(200, "text/plain; charset=utf-8", "oauth_token=" + NewToken(a) + "&oauth_token_secret="
                    + Guid.NewGuid().ToString("N") + "&user_id=" + a.Id);
            }
            if (c.Op == "/statuses/upload" && post)
            {
                KeyValuePair<string, byte[]> pic;
                if (!c.R.Files.TryGetValue("pic", out pic))
                {
                    throw new WeiboError(400, "40045:Error: no picture!");
                }
                Post(c.User(), c.Param("status"));
                WStatus s = NewStatus(c.Me, c.Param("status"), c);
                var f = new WFile { Id = Weibo.NextId(), Owner = c.Me.Id, Name = pic.Key, Data = pic.Value,
                    Type = pic.Key.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "image/jpeg" };
                Weibo.Files.Add(f);
                s.Pic = f.Id;
                return c.Out("status", StatusNode(s, c.Me));
            }
            if (c.Tail("/statuses/show") >= 0)
            {
                return c.Out("status", StatusNode(StatusOf(c.Tail("/statuses/show")), c.Me));
            }
            if (c.Tail("/statuses/destroy") >= 0 && post)
            {
                WStatus s = StatusOf(c.Tail("/statuses/destroy"));
                if (s.UserId != c.User().Id)
                {
                    throw new WeiboError(403, "20102:Error: not your own weibo!");
                }
                Node n = StatusNode(s, c.Me);
                Weibo.Statuses.Remove(s);
                Weibo.Comments.RemoveAll(x => x.StatusId == s.Id);
                Weibo.Favorites.RemoveAll(x => x.To == s.Id);
                return c.Out("status", n);
            }
            if (c.Op == "/favorites/create" && post)
            {
                WStatus s = StatusOf(c.Num("id"));
                if (Weibo.Favorites.Any(x => x.From == c.User().Id && x.To == s.Id))
                {
                    throw new WeiboError(403, "40303:Error: already favorited!");
                }
                Weibo.Favorites.Add(new WLink { From = c.Me.Id, To = s.Id });
                return c.Out("status", StatusNode(s, c.Me));
            }
            if (c.Tail("/favorites/destroy") >= 0 && post)
            {
                WStatus s = StatusOf(c.Tail("/favorites/destroy"));
                if (Weibo.Favorites.RemoveAll(x => x.From == c.User().Id && x.To == s.Id) == 0)
                {
                    throw new WeiboError(400, "20101:Error: not in your favorites!");
                }
                return c.Out("status", StatusNode(s, c.Me));
            }
            if (c.Op == "/statuses/repost" && post)
            {
                return c.Out("status", StatusNode(Repost(c.User(), StatusOf(c.Num("id")), c.Param("status"), c.Param("is_comment")), c.Me));
            }
            if (c.Op == "/statuses/counts")
            {
                IEnumerable<long> ids = c.Param("ids").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Where(x => x.All(char.IsDigit)).Select(long.Parse);
                return c.Out("counts", new Many("count", ids.Select(id => (object)new Node().Set("id", id.ToString())
                    .Set("comments", Weibo.Comments.Count(x => x.StatusId == id)).Set("rt", Weibo.Statuses.Count(x => x.RetweetOf == id)))));
            }
            if (c.Op == "/statuses/unread")
            {
                Account me = c.User();
                WSeen seen = SeenBy(me);
                long since = c.Num("since_id");
                return c.Out("count", new Node()
                    .Set("new_status", c.Param("with_new_status") == "1" ? Home(me).Count(x => x.Id > since && x.UserId != me.Id) : 0)
                    .Set("followers", Math.Max(0, Weibo.Follows.Count(x => x.To == me.Id) - seen.Followers))
                    .Set("dm", Weibo.Messages.Count(x => x.To == me.Id && x.Id > seen.Dm))
                    .Set("mentions", Mentions(me).Count(x => x.Id > seen.Mentions))
                    .Set("comments", ToMe(me).Count(x => x.Id > seen.Comments)));
            }
            if (c.Op == "/statuses/reset_count")
            {
                Account me = c.User();
                WSeen seen = SeenBy(me);
                switch (c.Param("type"))
                {
                    case "1":
                        seen.Comments = Weibo.LastId;
                        break;
                    case "2":
                        seen.Mentions = Weibo.LastId;
                        break;
                    case "3":
                        seen.Dm = Weibo.LastId;
                        break;
                    case "4":
                        seen.Followers = Weibo.Follows.Count(x => x.To == me.Id);
                        break;
                    default:
                        throw new WeiboError(400, "40013:Error: type is wrong!");
                }
                return c.Out("result", new Dual { Xml = true, Json = new Node().Set("result", true) });
            }
            if (c.Op == "/statuses/search")
            {
                List<object> found = Paged(Search(c), x => x.Id, c).Select(x => (object)StatusNode(x, c.Me)).ToList();
                return c.Out("searchResult", new Dual
                {
                    Xml = new Node().Set("statuses", new Node().Set("status", new Many("status", found))),
                    Json = new Many("status", found)
                });
            }
            IEnumerable<WStatus> hot = Hot(c.Op);
            if (hot != null)
            {
                int n = (int)c.Num("count", 20);
                return c.Out("statuses", new Many("status", hot.Take(n > 0 ? n : 20).Select(x => (object)StatusNode(x, c.Me))));
            }
            IEnumerable<WStatus> line = Timeline(c);
            if (line != null)
            {
                return c.Out("statuses", new Many("status", Paged(line, x => x.Id, c).Select(x => (object)StatusNode(x, c.Me))));
            }
            return SinaComments(c);
        }

        /// <summary>Comment, reply, comment_destroy and the comment lists; null for another path.</summary>
        private Reply SinaComments(Call c)
        {
            bool post = c.R.Method == "POST";
            if ((c.Op == "/statuses/comment" || c.Op == "/statuses/reply") && post)
            {
                Account me = c.User();
                WStatus s = StatusOf(c.Num("id"));
                WComment to = c.Num("cid") == 0 ? null : Weibo.Comments.FirstOrDefault(x => x.Id == c.Num("cid") && x.StatusId == s.Id);
                if (c.Op == "/statuses/reply" && to == null)
                {
                    throw new WeiboError(400, "20201:Error: target comment does not exist!");
                }
                string text = c.Param("comment");
                if (c.Op == "/statuses/reply" && c.Param("without_mention") != "1")
                {
                    text = "回复@" + UserById(to.UserId).Name + ":" + text;
                }
                WComment m = Comment(me, s, text, to == null ? 0 : to.Id);
                if (c.Param("comment_ori") == "1" && s.RetweetOf != 0)
                {
                    Comment(me, StatusOf(s.RetweetOf), text, 0);
                }
                if (c.Param("is_repost") == "1")
                {
                    Repost(me, s, text, "0");
                }
                return c.Out("comment", CommentNode(m, me));
            }
            if (c.Tail("/statuses/comment_destroy") >= 0 && post)
            {
                WComment m = Weibo.Comments.FirstOrDefault(x => x.Id == c.Tail("/statuses/comment_destroy"));
                if (m == null)
                {
                    throw new WeiboError(400, "20201:Error: target comment does not exist!");
                }
                WStatus s = Weibo.Statuses.FirstOrDefault(x => x.Id == m.StatusId);
                if (m.UserId != c.User().Id && (s == null || s.UserId != c.Me.Id))
                {
                    throw new WeiboError(403, "20203:Error: not your own comment!");
                }
                Node n = CommentNode(m, c.Me);
                Weibo.Comments.Remove(m);
                return c.Out("comment", n);
            }
            IEnumerable<WComment> list = null;
            switch (c.Op)
            {
                case "/statuses/comments_timeline":
                    list = ToMe(c.User()).Union(Weibo.Comments.Where(x => x.UserId == c.Me.Id));
                    break;
                case "/statuses/comments_by_me":
                    list = Weibo.Comments.Where(x => x.UserId == c.User().Id);
                    break;
                case "/statuses/comments_to_me":
                    list = ToMe(c.User());
                    break;
                case "/statuses/comments":
                    list = Weibo.Comments.Where(x => x.StatusId == StatusOf(c.Num("id")).Id);
                    break;
            }
            return list == null ? null : c.Out("comments", new Many("comment", Paged(list, x => x.Id, c).Select(x => (object)CommentNode(x, c.Me))));
        }

        /// <summary>The inner API's login.php and edituserinfo.php; null for another script.</summary>
        private Reply InnerAccount(Call c)
        {
            if (c.Op == "login")
            {
                Account a = SignIn(c.Param("u"), InnerPassword(c.Param("p")));
                if (a == null)
                {
                    throw new WeiboError(-100, "password is wrong");
                }
                return XmlReply(Call.ToXml("rss", new Node().Set("gsid", NewToken(a)).Set("uid", a.Id).Set("nick", a.Name)));
            }
            if (c.Op == "edituserinfo")
            {
                Account me = c.User();
                string nick = c.Param("nick");
                if (nick != "" && m_Accounts.Any(x => x.Service == "sina" && x.Name == nick && x != me))
                {
                    throw new WeiboError(-200, "nick is taken");
                }
                me.Name = nick != "" ? nick : me.Name;
                me.Description = c.Param("intro") != "" ? c.Param("intro") : me.Description;
                me.Gender = c.Param("gender") != "" ? c.Param("gender") : me.Gender;
                me.Domain = c.Param("domain") != "" ? c.Param("domain") : me.Domain;
                me.Province = c.Param("province") != "" ? c.Param("province") : me.Province;
                me.City = c.Param("city") != "" ? c.Param("city") : me.City;
                me.Url = c.Param("blog") != "" ? c.Param("blog") : me.Url;
                return XmlReply(Call.ToXml("rss", new Node().Set("result", 1).Set("nick", me.Name)));
            }
            return null;
        }

        /// <summary>The Weibo account signing in by its sign-in name: a new name makes it, another password is refused (null).</summary>
        private Account SignIn(string name, string password)
        {
            if (name == "" || string.IsNullOrEmpty(password))
            {
                return null;
            }
            Account a = m_Accounts.FirstOrDefault(x => x.Service == "sina" && (x.Login == name || (x.Login == "" && x.Name == name)));
            // An unknown sign-in name creates a new account in this stub, unlike the real Weibo
            // site, which refuses to sign in a name that has no account.
            if (a == null)
            {
                a = AccountOf("sina", name);
            }
            // An account with no password yet takes whatever password comes first and keeps it
            // (see the assignment below); the real site always checks the password against the one
            // the account already has.
            if (a.Password != "" && a.Password != password)
            {
                return null;
            }
            a.Login = name;
            a.Password = password;
            return a;
        }

        private WStatus StatusOf(long id)
        {
            WStatus s = Weibo.Statuses.FirstOrDefault(x => x.Id == id);
            if (s == null)
            {
                throw new WeiboError(400, "20101:Error: target weibo does not exist!");
            }
            return s;
        }

        /// <summary>A repost of the status (of its original when it is itself a repost); is_comment 1, 2 or 3 also comments on it, its original or both.</summary>
        private WStatus Repost(Account me, WStatus s, string text, string isComment)
        {
            WStatus root = s.RetweetOf == 0 ? s : StatusOf(s.RetweetOf);
            string said = text != "" ? text : "转发微博";
            if (s != root)
            {
                said += "//@" + UserById(s.UserId).Name + ":" + s.Text;
            }
            var r = new WStatus { Id = Weibo.NextId(), UserId = me.Id, Text = said, Created = DateTime.UtcNow, RetweetOf = root.Id };
            Weibo.Statuses.Add(r);
            if (isComment == "1" || isComment == "3")
            {
                Comment(me, s, said, 0);
            }
            if ((isComment == "2" || isComment == "3") && s != root)
            {
                Comment(me, root, said, 0);
            }
            return r;
        }

        private WComment Comment(Account me, WStatus s, string text, long replyTo)
        {
            if (text == "")
            {
                throw new WeiboError(400, "40012:Error: content is null!");
            }
            var m = new WComment { Id = Weibo.NextId(), StatusId = s.Id, UserId = me.Id, Text = text, Created = DateTime.UtcNow, ReplyTo = replyTo };
            Weibo.Comments.Add(m);
            return m;
        }

        private WSeen SeenBy(Account a)
        {
            WSeen seen = Weibo.Seen.FirstOrDefault(x => x.User == a.Id);
            if (seen == null)
            {
                seen = new WSeen { User = a.Id };
                Weibo.Seen.Add(seen);
            }
            return seen;
        }

        /// <summary>The user's own statuses and those of the users followed.</summary>
        private IEnumerable<WStatus> Home(Account a)
        {
            return Weibo.Statuses.Where(s => s.UserId == a.Id || Weibo.Follows.Any(f => f.From == a.Id && f.To == s.UserId));
        }

        /// <summary>Statuses of others naming the user as @ScreenName.</summary>
        private IEnumerable<WStatus> Mentions(Account a)
        {
            return Weibo.Statuses.Where(s => s.UserId != a.Id && s.Text.Contains("@" + a.Name));
        }

        /// <summary>Comments by others on the user's statuses or replying to the user's comments.</summary>
        private IEnumerable<WComment> ToMe(Account a)
        {
            return Weibo.Comments.Where(m => m.UserId != a.Id && (Weibo.Statuses.Any(s => s.Id == m.StatusId && s.UserId == a.Id)
                || Weibo.Comments.Any(x => x.Id == m.ReplyTo && x.UserId == a.Id)));
        }

        /// <summary>The statuses of a paged timeline path; null for another path.</summary>
        private IEnumerable<WStatus> Timeline(Call c)
        {
            switch (c.Op)
            {
                case "/statuses/friends_timeline":
                    return Home(c.User());
                case "/statuses/user_timeline":
                    Account u = c.Param("user_id") != "" ? UserById(c.Num("user_id"))
                        : c.Param("screen_name") != "" ? m_Accounts.FirstOrDefault(x => x.Service == "sina" && x.Name == c.Param("screen_name")) : c.User();
                    if (u == null)
                    {
                        throw new WeiboError(400, "20003:Error: User does not exists!");
                    }
                    return Weibo.Statuses.Where(s => s.UserId == u.Id);
                case "/statuses/mentions":
                    return Mentions(c.User());
                case "/statuses/repost_by_me":
                    return Weibo.Statuses.Where(s => s.UserId == c.User().Id && s.RetweetOf != 0);
                case "/favorites":
                    return Weibo.Statuses.Where(s => Weibo.Favorites.Any(f => f.From == c.User().Id && f.To == s.Id));
                case "/statuses/public_timeline":
                    return Weibo.Statuses;
            }
            return null;
        }

        /// <summary>The most reposted or commented statuses posted within the last day or week, for a hot path; null for another path.</summary>
        private IEnumerable<WStatus> Hot(string op)
        {
            string[] hot = { "/statuses/hot/repost_daily", "/statuses/hot/repost_weekly", "/statuses/hot/comments_daily", "/statuses/hot/comments_weekly" };
            int which = Array.IndexOf(hot, op);
            if (which < 0)
            {
                return null;
            }
            DateTime from = DateTime.UtcNow.AddDays(which % 2 == 0 ? -1 : -7);
            Func<WStatus, int> score = which < 2 ? (Func<WStatus, int>)(s => Weibo.Statuses.Count(x => x.RetweetOf == s.Id))
                : s => Weibo.Comments.Count(x => x.StatusId == s.Id);
            return Weibo.Statuses.Where(s => s.Created >= from && score(s) > 0).OrderByDescending(score).ThenByDescending(s => s.Id).ToList();
        }

        /// <summary>
        /// Statuses matching the search: q in the text; filter_ori 5 originals, 4 reposts; filter_pic 1 with a picture,
        /// 2 without; fuid the author; province and city the author's; starttime and endtime in Unix seconds.
        /// </summary>
        private IEnumerable<WStatus> Search(Call c)
        {
            string q = c.Param("q");
            long start = c.Num("starttime");
            long end = c.Num("endtime", long.MaxValue);
            return Weibo.Statuses.Where(s =>
            {
                Account u = UserById(s.UserId);
                return (q == "" || s.Text.Contains(q, StringComparison.OrdinalIgnoreCase))
                    && (c.Param("filter_ori") != "5" || s.RetweetOf == 0) && (c.Param("filter_ori") != "4" || s.RetweetOf != 0)
                    && (c.Param("filter_pic") != "1" || s.Pic != 0) && (c.Param("filter_pic") != "2" || s.Pic == 0)
                    && (c.Param("fuid") == "" || s.UserId == c.Num("fuid"))
                    && (c.Param("province") == "" || (u != null && u.Province == c.Param("province")))
                    && (c.Param("city") == "" || (u != null && u.City == c.Param("city")))
                    && Unix(s.Created) >= start && Unix(s.Created) <= end;
            });
        }
    }
}

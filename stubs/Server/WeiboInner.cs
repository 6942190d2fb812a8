// Stand-in of the Weibo site, part three: the inner API (api.weibo.cn/interface/f/ttt/v3/*.php, XML) and WeiPan file upload.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Xml.Linq;

namespace Server
{
    /// <summary>What the inner API and WeiPan keep beside the core store.</summary>
    public sealed partial class WeiboSite
    {
        /// <summary>WeiPan uploads begun with upload_init and not merged yet.</summary>
        public List<WUpload> Uploads = new List<WUpload>();
        /// <summary>From (a message) carries To (a file) as its attachment.</summary>
        public List<WLink> MessageFiles = new List<WLink>();
        /// <summary>From (a user) told of a share event at To (Unix seconds).</summary>
        public List<WLink> Shares = new List<WLink>();
    }

    /// <summary>A WeiPan upload in parts: the file's name and size as announced, the parts received so far.</summary>
    public sealed class WUpload
    {
        public string Key = "";
        public long Owner;
        public string Name = "";
        public long Size;
        public bool Overwrite;
        public List<WPart> Parts = new List<WPart>();
    }

    public sealed class WPart
    {
        public int Number;
        public byte[] Data = new byte[0];
    }

    public sealed partial class StandInServer
    {
        /// <summary>The inner API: the script's name as Op ("login", "msg", ...), the user from gsid.</summary>
        private Reply Inner(Request r)
        {
            string path = r.Url.AbsolutePath;
            const string root = "/interface/f/ttt/v3/";
            if (!path.StartsWith(root) || !path.EndsWith(".php"))
            {
                return Reply.NotFound();
            }
            var c = new Call { R = r, Json = false, Op = path.Substring(root.Length, path.Length - root.Length - 4) };
            lock (m_Gate)
            {
                c.Me = Find(m_State.Tokens, r.Param("gsid"));
                try
                {
                    return InnerAccount(c) ?? InnerApi(c) ?? Reply.NotFound();
                }
                catch (WeiboError e)
                {
                    return XmlReply(new XElement("rss", new XElement("errno", e.Status), new XElement("errmsg", e.Message)));
                }
            }
        }

        /// <summary>The inner API's other scripts; null for another script.</summary>
        private Reply InnerApi(Call c)
        {
            switch (c.Op)
            {
                case "getnewslist":
                    return NewsList(c);
                case "attgroup":
                    return Groups(c);
                case "getsearchicon":
                    return c.Out("rss", new Node().Set("count", s_Apps.Length)
                        .Set("items", new Many("item", s_Apps.Select((a, i) => new Node().Set("id", i + 1).Set("title", a[0])
                            .Set("icon", Catalogue.Host + "/img/app" + (i + 1) + ".png").Set("link", a[1]).Set("unreadname", "")
                            .Set("download", a[1]).Set("groupid", a[2]).Set("grouptitle", a[3])))));
                case "getlatestversion":
                    return c.Out("rss", new Node().Set("version", s_Version[0]).Set("download", s_Version[1]).Set("wapurl", s_Version[1])
                        .Set("desc", s_Version[2]).Set("changedate", s_Version[3]));
                case "getuserinfo":
                    return InnerUserInfo(c);
                case "getuserrank":
                    return Rank(c);
                case "msg":
                    return InnerMessages(c);
                case "sendmessage":
                    return SendInner(c);
                case "dealmsg":
                    return DealMessage(c);
                case "dealmblog":
                    if (c.Param("act") != "event")
                    {
                        throw new WeiboError(400, "unknown act");
                    }
                    Weibo.Shares.Add(new WLink { From = c.User().Id, To = Unix(DateTime.UtcNow) });
                    return c.Out("rss", new Node().Set("result", 1).Set("msg", Weibo.Shares.Count(x => x.From == c.Me.Id)));
            }
            return null;
        }

        /// <summary>The apps getsearchicon.php offers: title, link, group id, group title (invented).</summary>
        private static readonly string[][] s_Apps =
        {
            new[] { "Tide Tables", "http://app.example/tide", "1", "Tools" },
            new[] { "Pocket Atlas", "http://app.example/atlas", "1", "Tools" },
            new[] { "Lantern Quiz", "http://app.example/quiz", "2", "Games" }
        };

        /// <summary>The latest client getlatestversion.php answers: version, download, description, date (invented).</summary>
        private static readonly string[] s_Version = { "3.2.1", "http://app.example/weibo/wp7", "Quicker pictures and a quieter timeline", "2013-05-20" };

        /// <summary>One page by the inner API's page (from 1) and pagesize (20 by default).</summary>
        private static List<T> Page<T>(IEnumerable<T> items, Call c)
        {
            int size = (int)c.Num("pagesize", 20);
            int page = (int)Math.Max(1, c.Num("page", 1));
            size = size <= 0 ? 20 : size;
            return items.Skip((page - 1) * size).Take(size).ToList();
        }

        /// <summary>getnewslist.php: cat 1 every status, 2 the reposted ones by repost count, 8 the commented ones by comment count; newest first within.</summary>
        private Reply NewsList(Call c)
        {
            Func<WStatus, int> reposts = s => Weibo.Statuses.Count(x => x.RetweetOf == s.Id);
            Func<WStatus, int> comments = s => Weibo.Comments.Count(x => x.StatusId == s.Id);
            IEnumerable<WStatus> list = Weibo.Statuses.OrderByDescending(s => s.Id);
            switch (c.Param("cat"))
            {
                case "1":
                    break;
                case "2":
                    list = list.Where(s => reposts(s) > 0).OrderByDescending(reposts);
                    break;
                case "8":
                    list = list.Where(s => comments(s) > 0).OrderByDescending(comments);
                    break;
                default:
                    throw new WeiboError(400, "unknown cat");
            }
            List<WStatus> all = list.ToList();
            return c.Out("rss", new Node().Set("count", all.Count).Set("mblogs", new Many("mblog", Page(all, c).Select(s => MblogNode(s, reposts(s), comments(s))))));
        }

        /// <summary>A status as the inner API lists it: a repost shows its root's text and user, its own text as rtreason.</summary>
        private Node MblogNode(WStatus s, int reposts, int comments)
        {
            Account u = UserById(s.UserId);
            WStatus root = s.RetweetOf == 0 ? null : Weibo.Statuses.FirstOrDefault(x => x.Id == s.RetweetOf);
            Account ru = root == null ? null : UserById(root.UserId);
            var n = new Node().Set("mblogid", s.Id).Set("uid", s.UserId).Set("nick", u == null ? "" : u.Name)
                .Set("portrait", u == null ? null : Portrait(u)).Set("vip", false).Set("content", root == null ? s.Text : root.Text);
            if (root != null)
            {
                n.Set("rtrootuid", root.UserId).Set("rtrootid", root.Id).Set("rtrootnick", ru == null ? "" : ru.Name).Set("rtrootvip", 0).Set("rtreason", s.Text);
            }
            n.Set("rtnum", reposts).Set("commentnum", comments).Set("time", Unix(s.Created));
            if (s.Pic != 0)
            {
                n.Set("pic", FileHost + s.Pic);
            }
            if (s.Lat != "" && s.Long != "")
            {
                n.Set("longitude", s.Long).Set("latitude", s.Lat);
            }
            return n.Set("source", "Weibo Stand-in");
        }

        /// <summary>attgroup.php: act=group lists the user's groups (ingroup for uid), save puts uid in exactly the groups gid names (-1 none), groupdeal adds groups.</summary>
        private Reply Groups(Call c)
        {
            Account me = c.User();
            long uid = c.Num("uid");
            switch (c.Param("act"))
            {
                case "group":
                    break;
                case "save":
                    if (UserById(uid) == null)
                    {
                        throw new WeiboError(400, "20003:Error: User does not exists!");
                    }
                    List<long> gids = c.Param("gid").Split(',').Select(x => long.TryParse(x, out long g) ? g : 0).Where(g => g != -1).ToList();
                    if (gids.Any(g => !Weibo.Lists.Any(l => l.Id == g && l.Owner == me.Id)))
                    {
                        throw new WeiboError(400, "20101:Error: group does not exist!");
                    }
                    foreach (WList l in Weibo.Lists.Where(x => x.Owner == me.Id))
                    {
                        l.Members.Remove(uid);
                        if (gids.Contains(l.Id))
                        {
                            l.Members.Add(uid);
                        }
                    }
                    return c.Out("rss", new Node().Set("result", 1).Set("msg", gids.Count));
                case "groupdeal":
                    foreach (JsonElement deal in Deals(c.Param("deals")))
                    {
                        string name = deal.TryGetProperty("name", out JsonElement v) ? v.GetString() ?? "" : "";
                        if (!deal.TryGetProperty("act", out v) || v.GetString() != "add" || name.Trim() == "")
                        {
                            throw new WeiboError(400, "20102:Error: unknown deal!");
                        }
                        if (Weibo.Lists.Any(l => l.Owner == me.Id && l.Name == name))
                        {
                            throw new WeiboError(400, "20103:Error: group name exists!");
                        }
                        Weibo.Lists.Add(new WList { Id = Weibo.NextId(), Owner = me.Id, Name = name });
                    }
                    uid = 0;
                    break;
                default:
                    throw new WeiboError(400, "unknown act");
            }
            List<WList> lists = Weibo.Lists.Where(l => l.Owner == me.Id).OrderBy(l => l.Id).ToList();
            return c.Out("rss", new Node().Set("count", lists.Count).Set("items", new Many("item", lists.Select(l => new Node().Set("gid", l.Id)
                .Set("title", l.Name).Set("count", l.Members.Count).Set("ingroup", uid == 0 ? null : (object)(l.Members.Contains(uid) ? 1 : 0))))));
        }

        /// <summary>The deals array of a groupdeal; a 400 when it is not a JSON array.</summary>
        private static List<JsonElement> Deals(string text)
        {
            try
            {
                return JsonDocument.Parse(text).RootElement.EnumerateArray().ToList();
            }
            catch (Exception)
            {
                throw new WeiboError(400, "20102:Error: unknown deal!");
            }
        }

        /// <summary>getuserinfo.php: a user by uid, nick or mobile (the name signed in with), else the asking user; relation 1 followed, 2 follower, 3 both.</summary>
        private Reply InnerUserInfo(Call c)
        {
            Account me = c.User();
            Account u = c.Param("uid") != "" ? UserById(c.Num("uid"))
                : c.Param("nick") != "" ? m_Accounts.FirstOrDefault(x => x.Service == "sina" && x.Name == c.Param("nick"))
                : c.Param("mobile") != "" ? m_Accounts.FirstOrDefault(x => x.Service == "sina" && x.Name == c.Param("mobile")) : me;
            if (u == null)
            {
                throw new WeiboError(400, "20003:Error: User does not exists!");
            }
            return c.Out("rss", new Node().Set("uid", u.Id).Set("nick", u.Name).Set("portrait", Portrait(u)).Set("gender", u.Gender).Set("vip", 0)
                .Set("intro", u.Description).Set("domain", u.Domain).Set("province", u.Province).Set("relation", Relation(me, u)).Set("city", u.City)
                .Set("mblognum", Weibo.Statuses.Count(x => x.UserId == u.Id)).Set("meattnum", Weibo.Follows.Count(x => x.From == u.Id))
                .Set("attmenum", Weibo.Follows.Count(x => x.To == u.Id)).Set("remark", "").Set("allow_msg", 1)
                .Set("favblognum", Weibo.Favorites.Count(x => x.From == u.Id)));
        }

        private int Relation(Account viewer, Account u)
        {
            return viewer == null ? 0 : (Weibo.Follows.Any(x => x.From == viewer.Id && x.To == u.Id) ? 1 : 0)
                + (Weibo.Follows.Any(x => x.From == u.Id && x.To == viewer.Id) ? 2 : 0);
        }

        /// <summary>getuserrank.php: the site's users by followers, most first, paged.</summary>
        private Reply Rank(Call c)
        {
            List<Account> users = m_Accounts.Where(x => x.Service == "sina").OrderByDescending(a => Weibo.Follows.Count(x => x.To == a.Id))
                .ThenBy(a => a.Id).ToList();
            return c.Out("rss", new Node().Set("count", users.Count).Set("items", new Many("info", Page(users, c).Select(a => new Node()
                .Set("uid", a.Id).Set("nick", a.Name).Set("gender", a.Gender).Set("portrait", Portrait(a))
                .Set("num", Weibo.Follows.Count(x => x.To == a.Id)).Set("vip", 0).Set("relation", Relation(c.Me, a))))));
        }

        /// <summary>
        /// msg.php, act 1 by page and pagesize, act 2 by since_id, max_id and count: with uid the messages
        /// between the user and uid, without it the user's contacts, each by its latest message (num: the conversation's size).
        /// </summary>
        private Reply InnerMessages(Call c)
        {
            Account me = c.User();
            string act = c.Param("act");
            if (act != "1" && act != "2")
            {
                throw new WeiboError(400, "unknown act");
            }
            long with = c.Num("uid");
            Func<WMessage, long> other = m => m.From == me.Id ? m.To : m.From;
            List<WMessage> mine = Weibo.Messages.Where(m => m.From == me.Id || m.To == me.Id).ToList();
            List<WMessage> items = with != 0 ? mine.Where(m => other(m) == with).ToList()
                : mine.GroupBy(other).Select(g => g.OrderByDescending(m => m.Id).First()).ToList();
            List<WMessage> page = act == "1" ? Page(items.OrderByDescending(m => m.Id), c) : Paged(items, m => m.Id, c);
            return c.Out("rss", new Node().Set("count", items.Count).Set("msgs", new Many("msg", page.Select(m => MsgNode(m, me,
                with != 0 ? 1 : mine.Count(x => other(x) == other(m)))))));
        }

        /// <summary>A message as msg.php shows it to the user: uid, nick and portrait of the other party; type 1 sent, 2 received.</summary>
        private Node MsgNode(WMessage m, Account me, int num)
        {
            Account u = UserById(m.From == me.Id ? m.To : m.From);
            var n = new Node().Set("num", num).Set("time", Unix(m.Created)).Set("type", m.From == me.Id ? 1 : 2).Set("msgid", m.Id)
                .Set("uid", m.From == me.Id ? m.To : m.From).Set("nick", u == null ? "" : u.Name).Set("portrait", u == null ? null : Portrait(u));
            List<WFile> files = Weibo.MessageFiles.Where(x => x.From == m.Id).Select(x => Weibo.Files.FirstOrDefault(f => f.Id == x.To))
                .Where(f => f != null).ToList();
            if (files.Count > 0)
            {
                n.Set("attachments", new Node().Set("items", new Many("attachment", files.Select(FileNode))));
            }
            return n.Set("content", m.Text);
        }

        /// <summary>A kept file as an attachment (XML) or WeiPan's attachment info (JSON).</summary>
        private static Node FileNode(WFile f)
        {
            string url = FileHost + f.Id;
            return new Node().Set("fid", f.Id.ToString()).Set("uid", f.Owner.ToString()).Set("sha1", Convert.ToHexString(SHA1.HashData(f.Data)).ToLowerInvariant())
                .Set("name", f.Name).Set("size", f.Data.Length.ToString()).Set("type", f.Type).Set("url", url)
                .Set("thumbnail", f.Type.StartsWith("image/") ? url : null).Set("s3_url", url);
        }

        /// <summary>sendmessage.php: a message (content and/or the WeiPan file fid) to fuid, or to the user named fnick.</summary>
        private Reply SendInner(Call c)
        {
            Account me = c.User();
            Account to = c.Param("fuid") != "" ? UserById(c.Num("fuid")) : m_Accounts.FirstOrDefault(x => x.Service == "sina" && x.Name == c.Param("fnick"));
            if (to == null)
            {
                throw new WeiboError(400, "20003:Error: User does not exists!");
            }
            WFile file = c.Param("fid") == "" ? null : Weibo.Files.FirstOrDefault(x => x.Id == c.Num("fid"));
            if (c.Param("fid") != "" && file == null)
            {
                throw new WeiboError(400, "20104:Error: file does not exist!");
            }
            if (c.Param("content").Trim() == "" && file == null)
            {
                throw new WeiboError(400, "40012:Error: content is null!");
            }
            var m = new WMessage { Id = Weibo.NextId(), From = me.Id, To = to.Id, Text = c.Param("content"), Created = DateTime.UtcNow };
            Weibo.Messages.Add(m);
            if (file != null)
            {
                Weibo.MessageFiles.Add(new WLink { From = m.Id, To = file.Id });
            }
            return c.Out("rss", new Node().Set("result", 1).Set("msg", new Node().Set("time", Unix(m.Created)).Set("send_type", 1).Set("msgid", m.Id)
                .Set("recipient_id", to.Id).Set("recipient_nick", to.Name).Set("recipient_profile_image", Portrait(to))
                .Set("sender_id", me.Id).Set("sender_nick", me.Name).Set("sender_profile_image", Portrait(me)).Set("content", m.Text)
                .Set("attachment", file == null ? null : FileNode(file))));
        }

        /// <summary>dealmsg.php: act=delchatc removes the conversation with uid, delmsg the user's message msgid.</summary>
        private Reply DealMessage(Call c)
        {
            Account me = c.User();
            Func<WMessage, bool> mine = m => m.From == me.Id || m.To == me.Id;
            List<WMessage> gone;
            switch (c.Param("act"))
            {
                case "delchatc":
                    gone = Weibo.Messages.Where(m => mine(m) && (m.From == c.Num("uid") || m.To == c.Num("uid"))).ToList();
                    break;
                case "delmsg":
                    gone = Weibo.Messages.Where(m => mine(m) && m.Id == c.Num("msgid")).ToList();
                    break;
                default:
                    throw new WeiboError(400, "unknown act");
            }
            if (gone.Count == 0)
            {
                throw new WeiboError(400, "20105:Error: message does not exist!");
            }
            Weibo.Messages.RemoveAll(gone.Contains);
            Weibo.MessageFiles.RemoveAll(x => gone.Any(m => m.Id == x.From));
            return c.Out("rss", new Node().Set("result", 1).Set("msg", gone.Count));
        }

        // ---- WeiPan at file.api.weibo.com (JSON), signed with the open API's token

        /// <summary>WeiPan: upload_init, upload_chunk, upload_merge and upload_whole keep a file; 2/file/attachment/info tells where it is served.</summary>
        private Reply WeiPan(Request r)
        {
            var c = new Call { R = r, Json = true, Op = r.Url.AbsolutePath };
            lock (m_Gate)
            {
                c.Me = TokenUser("sina", TokenOf(r));
                if (c.Me == null)
                {
                    return SinaError(403, c.Op, true, "40302:Error: auth faild!");
                }
                try
                {
                    return WeiPanOp(c) ?? SinaError(404, c.Op, true, "40004:Error: unknown request!");
                }
                catch (WeiboError e)
                {
                    return SinaError(e.Status, c.Op, true, e.Message);
                }
            }
        }

        private Reply WeiPanOp(Call c)
        {
            WUpload u;
            switch (c.Op)
            {
                case "/file/file_new/upload_init":
                    if (c.Param("file_name") == "")
                    {
                        throw new WeiboError(400, "20201:Error: file_name is null!");
                    }
                    u = new WUpload
                    {
                        Key = Guid.NewGuid().ToString("N"), Owner = c.Me.Id, Name = c.Param("file_name"), Size = c.Num("size", -1),
                        Overwrite = c.Param("on_duplicate") == "overwrite"
                    };
                    Weibo.Uploads.Add(u);
                    return Uploaded(c, u, null);
                case "/file/file_new/upload_chunk":
                    u = UploadOf(c);
                    byte[] part = Data(c, "md5");
                    int number = (int)c.Num("part_number");
                    u.Parts.RemoveAll(x => x.Number == number);
                    u.Parts.Add(new WPart { Number = number, Data = part });
                    return c.Param("merge") == "yes" ? Merge(c, u) : Uploaded(c, u, null);
                case "/file/file_new/upload_merge":
                    return Merge(c, UploadOf(c));
                case "/file/file_new/upload_whole":
                    byte[] data = Data(c, "md5");
                    if (c.Param("file_name") == "")
                    {
                        throw new WeiboError(400, "20201:Error: file_name is null!");
                    }
                    u = new WUpload { Name = c.Param("file_name"), Size = data.Length, Overwrite = c.Param("on_duplicate") == "overwrite" };
                    return Uploaded(c, u, Keep(c.Me, u.Name, data, u.Overwrite));
                case "/2/file/attachment/info":
                    WFile f = Weibo.Files.FirstOrDefault(x => x.Id == c.Num("fid"));
                    if (f == null)
                    {
                        throw new WeiboError(400, "20104:Error: file does not exist!");
                    }
                    return c.Out("file", FileNode(f));
            }
            return null;
        }

        /// <summary>The user's upload named by upload_key.</summary>
        private WUpload UploadOf(Call c)
        {
            WUpload u = Weibo.Uploads.FirstOrDefault(x => x.Key == c.Param("upload_key") && x.Owner == c.Me.Id);
            if (u == null)
            {
                throw new WeiboError(400, "20202:Error: upload_key does not exist!");
            }
            return u;
        }

        /// <summary>The request's data file, checked against the MD5 the named field gives (when it gives one).</summary>
        private static byte[] Data(Call c, string md5Field)
        {
            KeyValuePair<string, byte[]> file;
            if (!c.R.Files.TryGetValue("data", out file))
            {
                throw new WeiboError(400, "20203:Error: data is null!");
            }
            CheckMd5(file.Value, c.Param(md5Field));
            return file.Value;
        }

        private static void CheckMd5(byte[] data, string md5)
        {
            if (md5 != "" && !string.Equals(Convert.ToHexString(MD5.HashData(data)), md5, StringComparison.OrdinalIgnoreCase))
            {
                throw new WeiboError(400, "20204:Error: md5 mismatch!");
            }
        }

        /// <summary>The parts joined in part-number order into the file: all parts present (parts: their number), size and file_md5 as announced.</summary>
        private Reply Merge(Call c, WUpload u)
        {
            long parts = c.Num("parts", u.Parts.Count);
            byte[] data = u.Parts.OrderBy(x => x.Number).SelectMany(x => x.Data).ToArray();
            if (u.Parts.Count == 0 || parts != u.Parts.Count || (u.Size >= 0 && u.Size != data.Length))
            {
                throw new WeiboError(400, "20205:Error: parts missing!");
            }
            CheckMd5(data, c.Param("file_md5"));
            Weibo.Uploads.Remove(u);
            return Uploaded(c, u, Keep(c.Me, u.Name, data, u.Overwrite));
        }

        /// <summary>A file of the owner kept under the name: over the same-named one when overwriting, else under a free name.</summary>
        private WFile Keep(Account owner, string name, byte[] data, bool overwrite)
        {
            WFile same = Weibo.Files.FirstOrDefault(x => x.Owner == owner.Id && x.Name == name);
            if (same != null && overwrite)
            {
                same.Data = data;
                return same;
            }
            string stem = System.IO.Path.GetFileNameWithoutExtension(name), ext = System.IO.Path.GetExtension(name);
            for (int k = 1; Weibo.Files.Any(x => x.Owner == owner.Id && x.Name == name); k++)
            {
                name = stem + "(" + k + ")" + ext;
            }
            var f = new WFile { Id = Weibo.NextId(), Owner = owner.Id, Name = name, Type = TypeOf(ext), Data = data };
            Weibo.Files.Add(f);
            return f;
        }

        private static string TypeOf(string ext)
        {
            switch (ext.ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".png":
                    return "image/png";
                case ".amr":
                    return "audio/amr";
                case ".wav":
                    return "audio/wav";
                case ".txt":
                    return "text/plain";
            }
            return "application/octet-stream";
        }

        /// <summary>An upload step's answer: the upload and, once kept, its file.</summary>
        private static Reply Uploaded(Call c, WUpload u, WFile f)
        {
            return c.Out("upload", new Node().Set("err_code", 0).Set("err_msg", "").Set("data", new Node().Set("upload_key", u.Key == "" ? null : u.Key)
                .Set("fid", f == null ? null : f.Id.ToString()).Set("name", f == null ? u.Name : f.Name).Set("dir_id", "0")
                .Set("size", (f == null ? u.Size : f.Data.Length).ToString()).Set("type", f == null ? null : f.Type)));
        }
    }
}

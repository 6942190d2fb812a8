// Stand-in of the social sites the program shares to (the Weibo open API and token endpoint, the Tencent and Renren APIs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Xml.Linq;

namespace Server
{
    public sealed partial class StandInServer
    {
        private sealed class Account
        {
            public string Service;
            public string Name;
            public long Id;
            public string OpenId;
        }

        private static readonly string[] s_Names = { "Quiet Heron", "Amber Finch", "Slate Otter", "Willow Kite" };
        private readonly List<Account> m_Accounts = new List<Account>();
        private readonly Dictionary<string, Account> m_Tokens = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> m_Refresh = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> m_Clients = new Dictionary<string, Account>();

        public string IssueToken(string service, string user)
        {
            lock (m_Gate)
            {
                return NewToken(AccountOf(service, user));
            }
        }

        private Account AccountOf(string service, string name)
        {
            Account a = m_Accounts.FirstOrDefault(x => x.Service == service && x.Name == name);
            if (a == null)
            {
                byte[] h = MD5.HashData(Encoding.UTF8.GetBytes(service + ":" + name));
                a = new Account { Service = service, Name = name, Id = 1000001 + m_Accounts.Count, OpenId = Convert.ToHexString(h) };
                m_Accounts.Add(a);
            }
            return a;
        }

        /// <summary>The account a sign-in from this client gets: one invented user per service and client id.</summary>
        private Account ForClient(string service, string client)
        {
            Account a;
            if (!m_Clients.TryGetValue(service + "|" + client, out a))
            {
                int n = m_Clients.Count(x => x.Value.Service == service);
                a = AccountOf(service, s_Names[n % s_Names.Length] + (n < s_Names.Length ? "" : " " + (n / s_Names.Length + 1)));
                m_Clients[service + "|" + client] = a;
            }
            return a;
        }

        private string NewToken(Account a)
        {
            string t = Guid.NewGuid().ToString("N");
            m_Tokens[t] = a;
            return t;
        }

        private Account TokenUser(string service, string token)
        {
            Account a;
            return token != null && m_Tokens.TryGetValue(token, out a) && a.Service == service ? a : null;
        }

        private SocialPost Post(Account a, string text)
        {
            var p = new SocialPost { Service = a.Service, User = a.Name, Text = text, Time = DateTime.UtcNow };
            m_Posts.Add(p);
            return p;
        }

        private static readonly JsonSerializerOptions s_Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private static Reply Json(int status, object o)
        {
            return Reply.Text(status, "application/json; charset=utf-8", JsonSerializer.Serialize(o, s_Json));
        }

        private static long Unix(DateTime t)
        {
            return (long)(t - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        // ---- Weibo open API: /statuses/update, /users/show, /account/verify_credentials, as .xml or .json

        private Reply Sina(Request r)
        {
            string path = r.Url.AbsolutePath;
            bool json = path.EndsWith(".json");
            int dot = path.LastIndexOf('.');
            string op = dot > 0 ? path.Substring(0, dot) : path;
            string auth = r.Header("Authorization");
            lock (m_Gate)
            {
                Account a = TokenUser("sina", auth.StartsWith("OAuth2 ") ? auth.Substring(7).Trim() : r.Param("access_token"));
                if (a == null)
                {
                    return SinaError(403, path, json, "40302:Error: auth faild!");
                }
                if (op == "/statuses/update" && r.Method == "POST")
                {
                    string text = r.Param("status");
                    if (text == "")
                    {
                        return SinaError(400, path, json, "40012:Error: content is null!");
                    }
                    SocialPost p = Post(a, text);
                    string id = (3400000000L + m_Posts.Count).ToString();
                    string created = p.Time.ToString("ddd MMM dd HH:mm:ss +0000 yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    if (json)
                    {
                        return Json(200, new { created_at = created, id = id, text = p.Text, favorited = false, truncated = false, user = SinaUserJson(a) });
                    }
                    return SinaXml(new XElement("status", new XElement("created_at", created), new XElement("id", id), new XElement("text", p.Text),
                        new XElement("favorited", "false"), new XElement("truncated", "false"), SinaUserXml(a)));
                }
                if (op == "/users/show" || op == "/account/verify_credentials")
                {
                    Account u = a;
                    if (op == "/users/show")
                    {
                        u = m_Accounts.FirstOrDefault(x => x.Service == "sina"
                            && (x.Id.ToString() == r.Param("user_id") || (r.Param("user_id") == "" && x.Name == r.Param("screen_name"))));
                    }
                    if (u == null)
                    {
                        return SinaError(400, path, json, "20003:Error: User does not exists!");
                    }
                    return json ? Json(200, SinaUserJson(u)) : SinaXml(SinaUserXml(u));
                }
            }
            return SinaError(404, path, json, "40004:Error: unknown request!");
        }

        private Reply SinaError(int status, string path, bool json, string error)
        {
            string code = status.ToString();
            if (json)
            {
                return Json(status, new { request = path, error_code = code, error = error });
            }
            return SinaXml(new XElement("hash", new XElement("request", path), new XElement("error_code", code), new XElement("error", error)), status);
        }

        private static Reply SinaXml(XElement e, int status = 200)
        {
            return Reply.Text(status, "text/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + e.ToString(SaveOptions.DisableFormatting));
        }

        private object SinaUserJson(Account a)
        {
            return new
            {
                id = a.Id.ToString(), screen_name = a.Name, name = a.Name, profile_image_url = Catalogue.Host + "/img/u" + a.Id + ".png",
                statuses_count = m_Posts.Count(x => x.Service == "sina" && x.User == a.Name), followers_count = 0, friends_count = 0
            };
        }

        private XElement SinaUserXml(Account a)
        {
            return new XElement("user", new XElement("id", a.Id), new XElement("screen_name", a.Name), new XElement("name", a.Name),
                new XElement("profile_image_url", Catalogue.Host + "/img/u" + a.Id + ".png"),
                new XElement("followers_count", 0), new XElement("friends_count", 0),
                new XElement("statuses_count", m_Posts.Count(x => x.Service == "sina" && x.User == a.Name)));
        }

        /// <summary>POST https://api.weibo.com/oauth2/access_token (a code or password grant per client_id, or a refresh_token grant).</summary>
        private Reply SinaToken(Request r)
        {
            lock (m_Gate)
            {
                Account a;
                if (r.Param("grant_type") == "refresh_token")
                {
                    m_Refresh.TryGetValue(r.Param("refresh_token"), out a);
                }
                else
                {
                    a = ForClient("sina", r.Param("client_id"));
                }
                if (a == null)
                {
                    return Json(400, new { error = "invalid_grant", error_code = 21325, error_description = "refresh token unknown" });
                }
                string refresh = Guid.NewGuid().ToString("N");
                m_Refresh[refresh] = a;
                return Json(200, new { access_token = NewToken(a), expires_in = 604800, remind_in = "604800", uid = a.Id.ToString(), refresh_token = refresh });
            }
        }

        // ---- Tencent: /cgi-bin/oauth2/access_token, /api/t/add, /api/user/info

        private Reply Tencent(Request r)
        {
            string path = r.Url.AbsolutePath;
            lock (m_Gate)
            {
                if (path == "/cgi-bin/oauth2/access_token")
                {
                    Account t = ForClient("tencent", r.Param("client_id"));
                    return Reply.Text(200, "text/plain; charset=utf-8", "access_token=" + NewToken(t) + "&expires_in=604800&openid=" + t.OpenId
                        + "&name=" + Uri.EscapeDataString(TencentName(t)) + "&nick=" + Uri.EscapeDataString(t.Name));
                }
                Account a = TokenUser("tencent", r.Param("access_token"));
                if (a == null || (r.Param("openid") != "" && r.Param("openid") != a.OpenId))
                {
                    return Json(200, new { ret = 3, errcode = 36, msg = "access_token or openid is invalid" });
                }
                if (path == "/api/t/add" && r.Method == "POST")
                {
                    SocialPost p = Post(a, r.Param("content"));
                    return Json(200, new { ret = 0, errcode = 0, msg = "ok", data = new { id = (5200000000L + m_Posts.Count).ToString(), time = Unix(p.Time) } });
                }
                if (path == "/api/user/info")
                {
                    return Json(200, new { ret = 0, errcode = 0, msg = "ok", data = new { name = TencentName(a), nick = a.Name, openid = a.OpenId } });
                }
            }
            return Reply.NotFound();
        }

        private static string TencentName(Account a)
        {
            return a.Name.Replace(" ", "_").ToLowerInvariant();
        }

        // ---- Renren: graph.renren.com/oauth/token, api.renren.com/restserver.do (blog.addBlog, users.getInfo)

        private Reply Renren(Request r)
        {
            string path = r.Url.AbsolutePath;
            lock (m_Gate)
            {
                if (r.Url.Host == "graph.renren.com" && path == "/oauth/token")
                {
                    Account t = ForClient("renren", r.Param("client_id"));
                    return Json(200, new { access_token = NewToken(t), expires_in = 2592000, user = new { id = t.Id, name = t.Name } });
                }
                if (r.Url.Host != "api.renren.com" || path != "/restserver.do")
                {
                    return Reply.NotFound();
                }
                Account a = TokenUser("renren", r.Param("access_token"));
                if (a == null)
                {
                    return Json(200, new { error_code = 2000, error_msg = "access_token is invalid" });
                }
                switch (r.Param("method"))
                {
                    case "blog.addBlog":
                        Post(a, r.Param("content"));
                        return Json(200, new { id = DateTime.UtcNow.Ticks });
                    case "users.getInfo":
                        return Json(200, new[] { new { uid = a.Id, name = a.Name } });
                }
                return Json(200, new { error_code = 3, error_msg = "unknown method" });
            }
        }
    }
}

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
        /// <summary>A user of one of the social sites; on the Weibo site also its profile (WeiboSite.cs).</summary>
        public sealed partial class Account
        {
            public string Service;
            public string Name;
            public long Id;
            public string OpenId;
        }

        private static readonly string[] s_Names = { "Quiet Heron", "Amber Finch", "Slate Otter", "Willow Kite" };

        /// <summary>The account a token map holds for the key, or null.</summary>
        private Account Find(Dictionary<string, long> map, string key)
        {
            long id;
            return key != null && map.TryGetValue(key, out id) ? m_Accounts.FirstOrDefault(x => x.Id == id) : null;
        }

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
            Account a = Find(m_State.Clients, service + "|" + client);
            if (a == null)
            {
                int n = m_State.Clients.Keys.Count(x => x.StartsWith(service + "|"));
                a = AccountOf(service, s_Names[n % s_Names.Length] + (n < s_Names.Length ? "" : " " + (n / s_Names.Length + 1)));
                m_State.Clients[service + "|" + client] = a.Id;
            }
            return a;
        }

        private string NewToken(Account a)
        {
            string t = Guid.NewGuid().ToString("N");
            m_State.Tokens[t] = a.Id;
            return t;
        }

        private Account TokenUser(string service, string token)
        {
            Account a = Find(m_State.Tokens, token);
            return a != null && a.Service == service ? a : null;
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

        /// <summary>POST https://api.weibo.com/oauth2/access_token (a code or password grant per client_id, or a refresh_token grant).</summary>
        private Reply SinaToken(Request r)
        {
            lock (m_Gate)
            {
                Account a;
                if (r.Param("grant_type") == "refresh_token")
                {
                    a = Find(m_State.Refresh, r.Param("refresh_token"));
                }
                else
                {
                    // The code, password or client secret sent with the grant is never checked.
                    // The client_id alone picks the invented user, so the same client always gets
                    // the same user, where an OAuth 2.0 token endpoint rejects a grant it cannot
                    // verify.
                    a = ForClient("sina", r.Param("client_id"));
                }
                if (a == null)
                {
                    return Json(400, new { error = "invalid_grant", error_code = 21325, error_description = "refresh token unknown" });
                }
                string refresh = Guid.NewGuid().ToString("N");
                m_State.Refresh[refresh] = a.Id;
                // The announced expires_in is never enforced. TokenUser does not look at a token's
                // age, so a token stays good past the week given here, unlike a real OAuth 2.0
                // access token.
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
                    // As on the Weibo and Tencent token paths, the grant sent is not checked, and
                    // the client_id alone decides which invented user the token belongs to.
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

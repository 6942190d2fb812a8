// Stand-in of the Tencent Weibo SDK: OAuth2 settings, posting and user info over HTTP, and a sign-in control that asks the token endpoint at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using TencentWeiboSDK.Model;
using TencentWeiboSDK.Services.Util;

namespace TencentWeiboSDK
{
    public static class OAuthConfigruation
    {
        public static string APP_KEY { get; set; }
        public static string APP_SECRET { get; set; }
        public static AccessToken AccessToken { get; set; }
    }

    internal static class TencentHttp
    {
        internal const string ApiBase = "https://open.t.qq.com/api/";
        internal const string TokenUrl = "https://open.t.qq.com/cgi-bin/oauth2/access_token";

        internal static string Form(Dictionary<string, string> pairs)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> p in pairs)
            {
                if (sb.Length > 0)
                {
                    sb.Append('&');
                }
                sb.Append(Uri.EscapeDataString(p.Key)).Append('=').Append(Uri.EscapeDataString(p.Value ?? ""));
            }
            return sb.ToString();
        }

        /// <summary>GET when form is null, else POST of the form; returns the body, throws WebException on failure.</summary>
        internal static string Send(string url, string form)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            if (form != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(form);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (Stream s = request.GetRequestStream())
                {
                    s.Write(data, 0, data.Length);
                }
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>The access token and openid (kept in TokenSecret) of the signed-in account.</summary>
        internal static Dictionary<string, string> Auth()
        {
            AccessToken token = OAuthConfigruation.AccessToken;
            if (token == null || string.IsNullOrEmpty(token.TokenKey))
            {
                throw new InvalidOperationException("not signed in");
            }
            return new Dictionary<string, string>
            {
                { "oauth_consumer_key", OAuthConfigruation.APP_KEY },
                { "access_token", token.TokenKey },
                { "openid", token.TokenSecret },
                { "oauth_version", "2.a" },
                { "format", "json" }
            };
        }

        /// <summary>Reads a {"ret","msg","data"} reply; a non-zero ret throws.</summary>
        internal static JsonElement Data(string body)
        {
            JsonElement root = JsonDocument.Parse(body).RootElement;
            JsonElement ret;
            if (root.TryGetProperty("ret", out ret) && ret.GetInt32() != 0)
            {
                JsonElement msg;
                throw new Exception(root.TryGetProperty("msg", out msg) ? msg.ToString() : "ret " + ret.GetInt32());
            }
            return root.GetProperty("data");
        }

        /// <summary>Runs the call on a worker thread and calls back there; counted as in flight for the UI pump until the callback returns.</summary>
        internal static void Run<T>(Func<T> call, Action<Callback<T>> callback)
        {
            PhoneRuntime.WorkStarted();
            Task.Run(() =>
            {
                Callback<T> result = new Callback<T>();
                try
                {
                    result.Data = call();
                }
                catch (Exception e)
                {
                    result.InnerException = e;
                }
                try
                {
                    if (callback != null)
                    {
                        callback(result);
                    }
                }
                finally
                {
                    PhoneRuntime.WorkCompleted();
                }
            });
        }
    }
}

namespace TencentWeiboSDK.Model
{
    public class AccessToken
    {
        public string TokenKey { get; set; }
        /// <summary>Holds the account's openid, which every OAuth2 call sends with the token.</summary>
        public string TokenSecret { get; set; }
    }

    public class User
    {
        public string Name { get; set; }
    }
}

namespace TencentWeiboSDK.Services.Util
{
    public class Callback<T>
    {
        public T Data { get; set; }
        public Exception InnerException { get; set; }
        public bool Succeed { get { return InnerException == null; } }
    }

    public class ServiceArgument
    {
        public string Content { get; set; }
    }
}

namespace TencentWeiboSDK.Services
{
    public class TService
    {
        /// <summary>Posts a status (t/add); the callback comes on a worker thread with the reply's data as text.</summary>
        public void Add(ServiceArgument argument, Action<Callback<object>> callback)
        {
            TencentHttp.Run<object>(() =>
            {
                Dictionary<string, string> form = TencentHttp.Auth();
                form["content"] = argument.Content;
                return TencentHttp.Data(TencentHttp.Send(TencentHttp.ApiBase + "t/add", TencentHttp.Form(form))).GetRawText();
            }, callback);
        }
    }

    public class UserService
    {
        /// <summary>Reads the signed-in account (user/info); the callback comes on a worker thread.</summary>
        public void UserInfo(Action<Callback<User>> callback)
        {
            TencentHttp.Run<User>(() =>
            {
                string query = TencentHttp.Form(TencentHttp.Auth());
                JsonElement data = TencentHttp.Data(TencentHttp.Send(TencentHttp.ApiBase + "user/info?" + query, null));
                return new User { Name = data.GetProperty("name").GetString() };
            }, callback);
        }
    }
}

namespace TencentWeiboSDK.Controls
{
    public class OAuthLoginBrowser : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Asks the token endpoint at once (no browser) and calls back on the UI thread; on failure
        /// Data is an empty token.
        /// </summary>
        public void OAuthLogin(Action<Callback<AccessToken>> callback)
        {
            TencentHttp.Run<AccessToken>(() =>
            {
                string body = TencentHttp.Send(TencentHttp.TokenUrl, TencentHttp.Form(new Dictionary<string, string>
                {
                    { "client_id", OAuthConfigruation.APP_KEY },
                    { "client_secret", OAuthConfigruation.APP_SECRET },
                    { "grant_type", "authorization_code" },
                    { "code", "signin" }
                }));
                Dictionary<string, string> reply = new Dictionary<string, string>();
                foreach (string pair in body.Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0)
                    {
                        reply[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
                    }
                }
                if (!reply.ContainsKey("access_token") || !reply.ContainsKey("openid"))
                {
                    throw new Exception(body);
                }
                return new AccessToken { TokenKey = reply["access_token"], TokenSecret = reply["openid"] };
            }, result =>
            {
                if (result.Data == null)
                {
                    result.Data = new AccessToken { TokenKey = "", TokenSecret = "" };
                }
                Dispatcher.BeginInvoke(() => callback(result));
            });
        }
    }
}

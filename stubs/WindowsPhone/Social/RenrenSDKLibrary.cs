// Stand-in of the Renren SDK: the REST API over HTTP with a token kept in the isolated store, and a sign-in control that asks the token endpoint at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;

namespace RenrenSDKLibrary
{
    public class APIParameter
    {
        public APIParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class APIRequestCompletedEventArgs : EventArgs
    {
        public Exception Error { get; internal set; }
        /// <summary>The raw JSON reply.</summary>
        public string Result { get; internal set; }
    }

    public delegate void APIRequestCompletedHandler(object sender, APIRequestCompletedEventArgs e);

    public class CurUserInfo
    {
        public string uid { get; set; }
        public string name { get; set; }
    }

    public class GetUserUidCompletedEventArgs : EventArgs
    {
        public Exception Error { get; internal set; }
        public CurUserInfo Result { get; internal set; }
    }

    public delegate void GetCurUserInfoCompletedHandler(object sender, GetUserUidCompletedEventArgs e);

    public class LoginCompletedEventArgs : EventArgs
    {
        public Exception Error { get; internal set; }
    }

    /// <summary>The signed-in token, shared by every RenrenAPI and the sign-in control, saved in the isolated store.</summary>
    internal static class RenrenSession
    {
        private const string FileName = "RenrenSDK.token";
        internal const string ApiUrl = "https://api.renren.com/restserver.do";
        internal const string TokenUrl = "https://graph.renren.com/oauth/token";

        internal static string ApiKey = "";
        internal static string SecretKey = "";

        private static bool loaded;
        private static string token;
        private static DateTime expires;

        internal static string Token
        {
            get
            {
                Load();
                return (token != null && DateTime.UtcNow < expires) ? token : null;
            }
        }

        private static void Load()
        {
            if (loaded)
            {
                return;
            }
            loaded = true;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(FileName))
                {
                    using (StreamReader r = new StreamReader(store.OpenFile(FileName, FileMode.Open, FileAccess.Read)))
                    {
                        token = r.ReadLine();
                        expires = new DateTime(long.Parse(r.ReadLine()), DateTimeKind.Utc);
                    }
                }
            }
        }

        internal static void Save(string newToken, DateTime newExpires)
        {
            loaded = true;
            token = newToken;
            expires = newExpires;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter w = new StreamWriter(store.CreateFile(FileName)))
            {
                w.WriteLine(newToken);
                w.WriteLine(newExpires.Ticks);
            }
        }

        internal static void Clear()
        {
            loaded = true;
            token = null;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(FileName))
                {
                    store.DeleteFile(FileName);
                }
            }
        }

        /// <summary>Runs the work on a worker thread, counted as in flight for the UI pump until it has posted its answer.</summary>
        internal static void Run(Action work)
        {
            PhoneRuntime.WorkStarted();
            Task.Run(() =>
            {
                try
                {
                    work();
                }
                finally
                {
                    PhoneRuntime.WorkCompleted();
                }
            });
        }

        /// <summary>POSTs the form and returns the reply body; throws WebException on failure.</summary>
        internal static string Post(string url, List<APIParameter> form)
        {
            StringBuilder sb = new StringBuilder();
            foreach (APIParameter p in form)
            {
                if (sb.Length > 0)
                {
                    sb.Append('&');
                }
                sb.Append(Uri.EscapeDataString(p.Name)).Append('=').Append(Uri.EscapeDataString(p.Value ?? ""));
            }
            byte[] data = Encoding.UTF8.GetBytes(sb.ToString());
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            using (Stream s = request.GetRequestStream())
            {
                s.Write(data, 0, data.Length);
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>Calls the REST API with the saved token; an {"error_code","error_msg"} reply throws.</summary>
        internal static string Call(List<APIParameter> parameters)
        {
            string t = Token;
            if (t == null)
            {
                throw new InvalidOperationException("not signed in");
            }
            List<APIParameter> form = new List<APIParameter>(parameters);
            form.Add(new APIParameter("access_token", t));
            form.Add(new APIParameter("format", "JSON"));
            string body = Post(ApiUrl, form);
            using (JsonDocument doc = JsonDocument.Parse(body))
            {
                JsonElement code;
                if (doc.RootElement.ValueKind == JsonValueKind.Object && doc.RootElement.TryGetProperty("error_code", out code))
                {
                    JsonElement msg;
                    throw new Exception(doc.RootElement.TryGetProperty("error_msg", out msg) ? msg.ToString() : "error " + code);
                }
            }
            return body;
        }
    }

    public class RenrenAPI
    {
        public RenrenAPI(string appId, string apiKey, string secretKey)
        {
            RenrenSession.ApiKey = apiKey;
            RenrenSession.SecretKey = secretKey;
        }

        public bool IsAccessTokenValid()
        {
            return RenrenSession.Token != null;
        }

        public void LogOut()
        {
            RenrenSession.Clear();
        }

        /// <summary>Calls the REST API on a worker thread; the handler runs on the UI thread.</summary>
        public void RequestAPIInterface(APIRequestCompletedHandler handler, List<APIParameter> parameters)
        {
            RenrenSession.Run(() =>
            {
                APIRequestCompletedEventArgs e = new APIRequestCompletedEventArgs();
                try
                {
                    e.Result = RenrenSession.Call(parameters);
                }
                catch (Exception ex)
                {
                    e.Error = ex;
                }
                Deployment.Current.Dispatcher.BeginInvoke(() => handler(this, e));
            });
        }

        /// <summary>users.getInfo of the signed-in account; the handler runs on the UI thread.</summary>
        public void GetCurUserInfo(GetCurUserInfoCompletedHandler handler)
        {
            RenrenSession.Run(() =>
            {
                GetUserUidCompletedEventArgs e = new GetUserUidCompletedEventArgs();
                try
                {
                    string body = RenrenSession.Call(new List<APIParameter> { new APIParameter("method", "users.getInfo") });
                    using (JsonDocument doc = JsonDocument.Parse(body))
                    {
                        JsonElement user = doc.RootElement[0];
                        e.Result = new CurUserInfo { uid = user.GetProperty("uid").ToString(), name = user.GetProperty("name").GetString() };
                    }
                }
                catch (Exception ex)
                {
                    e.Error = ex;
                }
                Deployment.Current.Dispatcher.BeginInvoke(() => handler(this, e));
            });
        }
    }

    public class OauthControl : System.Windows.Controls.UserControl
    {
        public EventHandler OAuthBrowserNavigating;
        public EventHandler OAuthBrowserNavigated;
        public EventHandler OAuthBrowserCancelled;
        public event EventHandler<LoginCompletedEventArgs> LoginCompleted;

        private bool started;

        public OauthControl()
        {
            // Sign-in starts on the next pass of the UI queue, after the page's own Loaded
            // handler has subscribed LoginCompleted.
            Loaded += (s, e) => Dispatcher.BeginInvoke(() => SignIn());
        }

        /// <summary>Asks the token endpoint for a token (once per control) and saves it; LoginCompleted runs on the UI thread.</summary>
        public void SignIn()
        {
            if (started)
            {
                return;
            }
            started = true;
            if (OAuthBrowserNavigating != null)
            {
                OAuthBrowserNavigating(this, EventArgs.Empty);
            }
            RenrenSession.Run(() =>
            {
                LoginCompletedEventArgs e = new LoginCompletedEventArgs();
                try
                {
                    // This stub never shows a sign-in page. It posts a fixed authorization code
                    // straight to the token endpoint and saves whatever token comes back, unlike
                    // the Renren SDK, whose control has the user sign in on Renren's page in an
                    // embedded browser. No code in this stub ever raises OAuthBrowserCancelled, so
                    // a page that waits for it will never see it.
                    string body = RenrenSession.Post(RenrenSession.TokenUrl, new List<APIParameter>
                    {
                        new APIParameter("grant_type", "authorization_code"),
                        new APIParameter("code", "signin"),
                        new APIParameter("client_id", RenrenSession.ApiKey),
                        new APIParameter("client_secret", RenrenSession.SecretKey)
                    });
                    using (JsonDocument doc = JsonDocument.Parse(body))
                    {
                        JsonElement root = doc.RootElement;
                        RenrenSession.Save(root.GetProperty("access_token").GetString(),
                            DateTime.UtcNow.AddSeconds(root.GetProperty("expires_in").GetDouble()));
                    }
                }
                catch (Exception ex)
                {
                    e.Error = ex;
                }
                Dispatcher.BeginInvoke(() =>
                {
                    if (OAuthBrowserNavigated != null)
                    {
                        OAuthBrowserNavigated(this, EventArgs.Empty);
                    }
                    if (LoginCompleted != null)
                    {
                        LoginCompleted(this, e);
                    }
                });
            });
        }
    }
}

namespace Renren.SDK
{
    internal class NamespaceHolder { }
}

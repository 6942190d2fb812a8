// Stand-in of the Weibo SDK wrapper (namespace WeiboSdk): requests go through 001's TalbeVo.NetEngine, tokens through the OAuth2 endpoint.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using NetDefine;
using TalbeVo;

namespace WeiboSdk
{
    /// <summary>
    /// Turns SdkRequestType into a NetEngine service type, runs the command through NetEngine, and
    /// maps NetEngine's string outcome code onto SdkErrCode for the caller's callback, which runs
    /// on NetEngine's callback thread. ClientOAuth2_0 posts a token-refresh form to the Weibo
    /// OAuth2 token endpoint on a worker task and hands the status and reply body to its callback.
    /// Both paths call PhoneRuntime.WorkStarted before the work and WorkCompleted after the
    /// callback, including when it throws.
    /// </summary>
    public enum EumAuth
    {
        kWeiboOAuth1,
        kWeiboOAuth2
    }

    public enum SdkErrCode
    {
        WB_SUCCESS,
        NetErr,
        ServerErr,
        ParamErr
    }

    public enum SdkRequestType
    {
        kCmdUploadMessage,
        kCmdGetUserInfo
    }

    public class SdkResponse
    {
        public SdkErrCode errCode;
        /// <summary>NetEngine's code for the outcome ("0", "005", "006", "021").</summary>
        public string specificCode = "";
        /// <summary>The raw reply text (XML or JSON as requested).</summary>
        public string content = "";
    }

    public class SdkAuthError
    {
        public SdkErrCode errCode;
    }

    public class SdkAuthRes
    {
        public string acessToken = "";
        public string acessTokenSecret = "";
        public string userId = "";
    }

    public static class SdkData
    {
        public static string RedirectUri { get; set; } = "";
    }

    public class cmdUploadMessage : UploadMessage
    {
        public string status
        {
            get { return _status; }
            set { _status = value ?? ""; }
        }

        public string acessTokenSecret
        {
            get { return accessTokenSecret; }
            set { accessTokenSecret = value ?? ""; }
        }
    }

    public class cmdFriendShip : FriendShip
    {
        public string userId
        {
            get { return _userId; }
            set { _userId = value ?? ""; }
        }

        public string acessTokenSecret
        {
            get { return accessTokenSecret; }
            set { accessTokenSecret = value ?? ""; }
        }
    }

    public class SdkNetEngine
    {
        public delegate void SdkCallback(SdkRequestType requestType, SdkResponse response);

        private static EumAuth authOption = EumAuth.kWeiboOAuth1;

        public static EumAuth AuthOption
        {
            get { return authOption; }
            set
            {
                authOption = value;
                NetEngine.ifOAuth2 = (value == EumAuth.kWeiboOAuth2);
            }
        }

        /// <summary>The callback comes on NetEngine's worker thread; the request counts as in flight for the UI pump until it returns.</summary>
        public bool RequestCmd(SdkRequestType requestType, CmdBase cmd, SdkCallback callback, DataType dataType)
        {
            ServiceType type;
            if (requestType == SdkRequestType.kCmdUploadMessage)
            {
                type = ServiceType.UPLOAD_MESSAGE;
            }
            else
            {
                type = ServiceType.GET_USER_INFO;
            }
            NetEngine.ifOAuth2 = (authOption == EumAuth.kWeiboOAuth2);
            NetEngine engine = new NetEngine();
            engine.otherCallBack = (t, res) =>
            {
                try
                {
                    if (callback != null)
                    {
                        SdkResponse response = new SdkResponse();
                        response.specificCode = res._errCode;
                        response.content = res._content ?? "";
                        response.errCode = ToErrCode(res._errCode);
                        callback(requestType, response);
                    }
                }
                finally
                {
                    PhoneRuntime.WorkCompleted();
                }
            };
            PhoneRuntime.WorkStarted();
            try
            {
                return engine.NetRequest(type, cmd, dataType);
            }
            catch (Exception)
            {
                PhoneRuntime.WorkCompleted();
                throw;
            }
        }

        internal static SdkErrCode ToErrCode(string code)
        {
            switch (code)
            {
                case "0":
                    return SdkErrCode.WB_SUCCESS;
                case "005":
                    return SdkErrCode.NetErr;
                case "021":
                    return SdkErrCode.ParamErr;
                default:
                    return SdkErrCode.ServerErr;
            }
        }
    }

    public static class ClientOAuth2_0
    {
        public delegate void LoginBack(SdkErrCode errCode, string response);

        internal const string TokenUrl = "https://api.weibo.com/oauth2/access_token";

        public static void RefleshAccessToken(string refreshToken, LoginBack callback)
        {
            RequestToken(new Dictionary<string, string>
            {
                { "client_id", ServiceData.AppKey },
                { "client_secret", ServiceData.AppSecret },
                { "grant_type", "refresh_token" },
                { "refresh_token", refreshToken ?? "" }
            }, callback);
        }

        /// <summary>POSTs the form to the token endpoint on a worker thread, counted as in flight; calls back there with the JSON reply.</summary>
        internal static void RequestToken(Dictionary<string, string> form, LoginBack callback)
        {
            PhoneRuntime.WorkStarted();
            Task.Run(() =>
            {
                SdkErrCode code;
                string body = null;
                try
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (KeyValuePair<string, string> p in form)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append('&');
                        }
                        sb.Append(Uri.EscapeDataString(p.Key)).Append('=').Append(Uri.EscapeDataString(p.Value ?? ""));
                    }
                    byte[] data = Encoding.UTF8.GetBytes(sb.ToString());
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(TokenUrl);
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    using (Stream s = request.GetRequestStream())
                    {
                        s.Write(data, 0, data.Length);
                    }
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    code = SdkErrCode.WB_SUCCESS;
                }
                catch (WebException e)
                {
                    code = SdkErrCode.NetErr;
                    if (e.Response != null)
                    {
                        code = SdkErrCode.ServerErr;
                        using (StreamReader reader = new StreamReader(e.Response.GetResponseStream(), Encoding.UTF8))
                        {
                            body = reader.ReadToEnd();
                        }
                    }
                }
                try
                {
                    if (callback != null)
                    {
                        callback(code, body);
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

namespace Sina.Weibo.Model
{
    internal class NamespaceHolder { }
}

/*
 * Builds and sends the app's HTTP calls through Hammock's RestClient. NetRequest, or its generic
 * twin, asks ConfigureRequest to turn a ServiceType plus a NetDefine.CmdBase command into a
 * RestRequest, picks the host from the numeric value of the type, and starts the request
 * asynchronously, handing each reply to AsyncCallback with the caller's request id and queue id.
 * ConfigureRequest first chooses authentication: an OAuth2 header, OAuth 1.0 HMAC-SHA1
 * credentials, or an app-key source parameter. It then sets path, method and parameters per type,
 * and reports bad input synchronously through otherCallBack and insideCallBack. The login helpers
 * chain requests by replacing the single shared insideCallBack before each NetRequest, so a
 * handler must be installed before its request starts, and it is lost as soon as another is
 * installed.
 */
using System; 
using System.Collections.Generic; 
using System.Net; 
using System.Xml.Serialization; 
using System.Xml.Linq; 
using System.IO;
using System.Text;
using System.Windows; 
using System.Windows.Controls; 
using System.Windows.Ink; 
using Hammock; 
using Hammock.Authentication.Basic; 
using Hammock.Authentication.OAuth; 
using Hammock.Serialization; 
using Hammock.Silverlight.Compat; 
using Hammock.Web;
using SinaBase;
using Newtonsoft.Json;
using Microsoft.Phone.Net.NetworkInformation;
using System.IO.IsolatedStorage;
using Hammock.Authentication;
using TalbeVo.Model.JObjectDefine;
using System.Net.NetworkInformation;
using System.Threading;
using System.Security.Cryptography;
using System.Linq;

namespace TalbeVo
{
    public partial class NetEngine
    {
        #region Member
        /// <summary>
        /// Holds only the part after the scheme. NetRequest prefixes "http" or "https" depending on
        /// ifOAuth2, while XAuthLogin always prefixes "https", so the value must keep its leading
        /// scheme separator for both concatenations to form a valid authority.
        /// </summary>
        private const string publicApiUrl = "://api.t.sina.com.cn";
        /// <summary>
        /// Authority used for the three PUSH_* types. Their numeric values fall in the public range
        /// below 2000, but NetRequest and NetRequest&lt;T&gt; test for them first and send them
        /// here instead of to the public API host.
        /// </summary>
        private const string publciPushUrl = "http://api.weibo.com";
        /// <summary>
        /// Authority for types from 2000 up to 3017 in NetRequest. NetRequest&lt;T&gt; has no third
        /// range and sends every type from 2000 upward here.
        /// </summary>
        private const string innerApiUrl = "https://api.weibo.cn";
        /// <summary>
        /// Authority for types numbered 3018 and above in NetRequest. ConfigureRequest also signs
        /// these with OAuth 1.0 credentials when ifAuth holds, just like the public range below
        /// 2000.
        /// </summary>
        private const string weipanApiUrl = "http://file.api.weibo.com";

        /// <summary>
        /// Sent as the from parameter only for GET_VERSION. Every other type numbered 2000 or above
        /// sends ServiceData.From instead, together with wm and imei.
        /// </summary>
        private const string fromForVersion = "10104020";//Version

        private static bool _ifOauth = false;
        /// <summary>
        /// Process-wide switch shared by every NetEngine instance. When true, requests carry an
        /// "OAuth2 &lt;token&gt;" Authorization header, skip the OAuth 1.0 credentials and the
        /// source parameter entirely, and public API calls go over https. XAuthLogin ignores it and
        /// always uses https with OAuth 1.0 client credentials.
        /// </summary>
        public static bool ifOAuth2{
            set
            {
                _ifOauth = value;
            }
            get{
                return _ifOauth;
            }
        }

        private static string _uaValue = "";
        /// <summary>
        /// Sent as the ua parameter on every type numbered 2000 or above. It starts as an empty
        /// string, and an empty value is still added as ua rather than being skipped.
        /// </summary>
        public static string UAValue
        {
            set
            {
                _uaValue = value;
            }
            get
            {
                return _uaValue;
            }
        }

        private static string _deviceMd5UniqueId;
        /// <summary>
        /// Computed lazily by passing the DeviceUniqueId bytes from DeviceExtendedProperties
        /// through MD5.GetMd5String, then cached in a static field for all instances.
        /// ConfigureRequest adds it as imei only when the result is non-empty.
        /// </summary>
        public static string DeviceMd5UniqueId
        {
            get
            {
                // An empty cached value counts as not yet computed, so an empty digest is
                // recomputed on every later read instead of being cached.
                if (string.IsNullOrEmpty(_deviceMd5UniqueId))
                {
                    byte[] bytes = Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceUniqueId") as byte[];
                    _deviceMd5UniqueId = MD5.GetMd5String(bytes);
                }
                return _deviceMd5UniqueId;
            }
        }

        /// <summary>
        /// Rebuilt by ConfigureRequest for every request made outside OAuth2 mode, then attached to
        /// that request. Because it is an instance field, it always holds whichever credentials the
        /// most recent request on this engine built.
        /// </summary>
        private IWebCredentials credentials;

        #endregion 

        #region CallBack

        /// <summary>
        /// Signature of insideCallBack. A false success comes with an ErrorRes, whose code is "021"
        /// when ConfigureRequest rejects the input. The ResState carries the request id and queue
        /// id copied from the command, or empty strings when the command is null.
        /// </summary>
        public delegate void NetCallback(NetDefine.ServiceType type, bool success, object response, ResState state);
        /// <summary>
        /// Signature of otherCallBack. When ConfigureRequest rejects input, it fills the response
        /// with error code "021", an empty specific code, the message text and a null stream.
        /// </summary>
        public delegate void OtherCallback(NetDefine.ServiceType type, otherCallbackResponse response);

        /// <summary>
        /// Receives ConfigureRequest's rejections alongside insideCallBack. Unlike insideCallBack,
        /// none of the login or batch helpers in this class replace it.
        /// </summary>
        public OtherCallback otherCallBack;
        /// <summary>
        /// One shared handler per engine. AuthVerify, AuthInnerLogin, UserActivate and
        /// GeniusRequest overwrite it before calling NetRequest, so the handler in place when a
        /// request runs is whichever one was installed last.
        /// </summary>
        public NetCallback insideCallBack;
        public asyncDeleage ayncBack;

        /// <summary>
        /// Its parameter order matches the arguments NetRequest passes to AsyncCallback: request,
        /// response, user state, type, request id, state and queue id.
        /// </summary>
        public delegate void asyncDeleage(
            RestRequest request,
            RestResponse response,
            object userState,
            NetDefine.ServiceType type,
            string requestID,
            StateInfo state,string queueID);

        #endregion

        #region Public Interface

        /// <summary>
        /// Holds the client of the most recent request. Each NetRequest call replaces it, and no
        /// list of earlier clients is kept.
        /// </summary>
        private RestClient ctlNetStop;
        /// <summary>
        /// Stops only the latest client, if one exists. Requests started earlier on this engine
        /// keep running, because no reference to their clients is kept.
        /// </summary>
        public void NetStopRequest()
        {
            Logger.Info("Stop NetRequest.");
            if (ctlNetStop != null)
            {
                ctlNetStop.StopRequest();
            }
        }

        /// <summary>
        /// Sends one request for type built from data. Returns true once the request is dispatched
        /// and false only when ConfigureRequest returned null. In that case the error has usually
        /// already gone to the callbacks synchronously. The reply arrives later through
        /// AsyncCallback, together with the request id, queue id and requested dataType.
        /// </summary>
        public virtual bool NetRequest(NetDefine.ServiceType type, NetDefine.CmdBase data,
            NetDefine.DataType dataType = NetDefine.DataType.XML, object uiList = null)
        {
            // The client is created and recorded for NetStopRequest before ConfigureRequest runs.
            // A rejected request therefore still replaces ctlNetStop, which NetRequest<T> avoids
            // by configuring first.
            RestClient reqClient = new RestClient();
            this.ctlNetStop = reqClient;

            // ConfigureRequest may already have called otherCallBack and insideCallBack by the
            // time it returns null, so the false return here is an extra signal for the caller,
            // not the only one.
            RestRequest request = ConfigureRequest(type, data, dataType);
            if (request == null)
            {
                Logger.Fatal("request is null! ConfigureRequest return null.");
                return false;
            }

            // The host comes from the numeric value of type: below 2000 is the public API, with
            // push types routed to the push host; 2000 to 3017 is the inner API; 3018 and above is
            // weipanApiUrl. For example, a type valued 2500 goes to innerApiUrl and one valued
            // 3018 to weipanApiUrl.
            if ((int)type < 2000)
            {
                if (type == NetDefine.ServiceType.PUSH_INSTALL || type == NetDefine.ServiceType.PUSH_CHANGE || type == NetDefine.ServiceType.PUSH_CHECK)
                {
                    reqClient.Authority = publciPushUrl;
                }
                else
                {
                    // With ifOAuth2 set, this yields "https" followed by publicApiUrl; otherwise
                    // it yields plain "http". The push host keeps its own fixed scheme either way.
                    reqClient.Authority = "http" + (ifOAuth2 ? "s" : "") + publicApiUrl;
                }
            }
            else if ((int)type >= 2000 && (int)type < 3018)
            {
                reqClient.Authority = innerApiUrl;
            }
            else
            {
                reqClient.Authority = weipanApiUrl;
            }

            reqClient.HasElevatedPermissions = true;

            string requestId = "";
            // A null command gives empty request and queue ids. This is how AuthVerify calls
            // VERIFY_CREDENTIALS, since that type reads nothing from data.
            if (data != null && data.requestId.Length!=0)
            {
                requestId = data.requestId;
            }

            // The queue id follows the same rule as the request id: it is taken from the command
            // when non-empty, and is otherwise an empty string.
            string queueID = "";
            if (data != null && data._queueId.Length != 0)
            {
                queueID = data._queueId;
            }
            
            // Writes the same filtered parameter dump that ConfigureRequest wrote at its end.
            // COMMENT_FOWARD_COUNT is left out, and the source, c, s, p and gsid values never
            // reach the log.
            if (NetDefine.ServiceType.COMMENT_FOWARD_COUNT != type)
            {
                StringBuilder paramB = new StringBuilder();
                paramB.Append(string.Format("Request ServerID:{0},Param:", type));
                WebParameterCollection parameters = request.Parameters;
                if (parameters != null && parameters.Count > 0)
                {
                    foreach (var item in parameters)
                    {
                        if (item.Name == "source" || item.Name == "c" || item.Name == "s" || item.Name == "p" || item.Name == "gsid")
                        {
                            continue;
                        }
                        paramB.Append(string.Format("{0}={1} ", item.Name, item.Value));
                    }
                }
                else
                {
                    paramB.Append("无");
                }
                Logger.Info(paramB.ToString());
            }
            
                // A fresh StateInfo per request carries the requested DataType through to
                // AsyncCallback, so overlapping requests never share state.
                StateInfo _state = new StateInfo();
                _state.dataType = dataType;

                // Progress events from this client are forwarded through ProgressNotify to the
                // engine's FileProgress field. ProgressNotify adds a short sleep before each
                // forward.
                reqClient.FileProgress += new EventHandler<FileProgressEventArgs>(ProgressNotify);

                // BeginRequest returns at once. The lambda captures type, requestId, _state and
                // queueID, so each reply is matched to its own command even when several requests
                // on this engine overlap.
                reqClient.BeginRequest(request, (req, resp, userState) => AsyncCallback(req, resp, userState, type, requestId, _state, queueID));
            
            
            // True means the request was dispatched, not that it succeeded. The outcome arrives
            // only through the callback chain.
            return true;
        }

        /// <summary>
        /// Same flow as NetRequest, but it completes through AsyncCallback&lt;T&gt;.
        /// ConfigureRequest runs before the client is created, so a rejected request leaves
        /// ctlNetStop pointing at the previous client. Host selection has only two ranges, so every
        /// type from 2000 up goes to innerApiUrl. It writes no parameter log of its own beyond
        /// ConfigureRequest's.
        /// </summary>
        public bool NetRequest<T>(NetDefine.ServiceType type, NetDefine.CmdBase data,
            NetDefine.DataType dataType = NetDefine.DataType.XML, object uiList = null)
        {
            RestRequest request = ConfigureRequest(type, data, dataType);

            if (request == null)
            {
                Logger.Warn("ConfigureRequest Failed,type:"+type.ToString());
                return false;
            }

            RestClient reqClient = new RestClient();
            this.ctlNetStop = reqClient;

            if ((int)type < 2000)
            {
                if (type == NetDefine.ServiceType.PUSH_INSTALL || type == NetDefine.ServiceType.PUSH_CHANGE || type == NetDefine.ServiceType.PUSH_CHECK)
                {
                    reqClient.Authority = publciPushUrl;
                }
                else
                {
                    reqClient.Authority = "http" + (ifOAuth2 ? "s" : "") + publicApiUrl;
                }
            }
            else
            {
                reqClient.Authority = innerApiUrl;
            }

            reqClient.HasElevatedPermissions = true;

            string requestId = "";
            if (data != null && data.requestId.Length != 0)
            {
                requestId = data.requestId;
            }

            string queueID = "";
            if (data != null && data._queueId.Length != 0)
            {
                queueID = data._queueId;
            }
            
                // Same per-request state as in NetRequest, handed to AsyncCallback<T> through the
                // lambda below.
                StateInfo _state = new StateInfo();
                _state.dataType = dataType;

                reqClient.FileProgress += new EventHandler<FileProgressEventArgs>(ProgressNotify);

                reqClient.BeginRequest(request, (req, resp, userState) => AsyncCallback<T>(req, resp, userState, type, requestId, _state, queueID));
            

            return true;      
        }

        #endregion

        #region 辅助函数
        /// <summary>
        /// Derives the eight-character s signature. It takes the string MD5.GetMd5String returns
        /// for param, picks the characters at positions 1, 5, 2, 10, 17, 9, 25 and 27 in that
        /// order, and lowercases them. For a digest string 0123456789abcdef0123456789abcdef the
        /// result is 152a199b. Null or empty input returns an empty string without hashing, and the
        /// digest string must have at least 28 characters because index 27 is read.
        /// </summary>
        private string GetSValue(string param)
        {
            if (string.IsNullOrEmpty(param))
            {
                return "";
            }
            string s = MD5.GetMd5String(param);

            char[] c = new char[]
            {
                s[1],
                s[5],
                s[2],
                s[10],
                s[17],
                s[9],
                s[25],
                s[27]
            };

            string result = new string(c);

            result = result.ToLower();
            return result;
        }
        #endregion
        #region 组合Request及回调
        /// <summary>
        /// Turns a type and command into a ready RestRequest, or returns null. The steps run in a
        /// fixed order: common settings, then authentication, then the per-type switch that sets
        /// path, method and parameters, then the shared from/wm/imei/ua/currTime parameters, and
        /// finally a log line. Most rejections call sendException before returning null. A few
        /// return null silently, such as GET_USERINFO_INNER with the wrong command type or
        /// DELETE_BLOG with an empty id, so the caller only sees NetRequest return false.
        /// </summary>
        private RestRequest ConfigureRequest(NetDefine.ServiceType type, NetDefine.CmdBase data,
            NetDefine.DataType dataType = NetDefine.DataType.XML)
        {
            // A new request is built on every call. The only thing carried over between requests
            // is the credentials field.
            RestRequest request = new RestRequest();

            // Every request accepts gzip-compressed replies and encodes its text as UTF-8.
            request.DecompressionMethods = DecompressionMethods.GZip;
            request.Encoding = Encoding.UTF8;
            request.UserAgent = TalbeVo.WeiboTool.UserAgent;

            // Reports a rejected command with error code "021" to both callbacks that are set.
            // Request and queue ids are copied from data, or empty strings are used when data is
            // null. Every call site follows it with return null, so the callbacks run
            // synchronously inside NetRequest, before it returns false.
            Action<string> sendException = (errString) =>
            {
                if (otherCallBack != null)
                {
                    string errorCode = "021";
                    otherCallBack(type, new otherCallbackResponse() { _requestID = data != null ? data.requestId : "", _queueID = data != null ? data._queueId : "", _errCode = errorCode, _specificCode = "", _content = errString, _stream = null });
                }
                if (insideCallBack != null)
                {
                    NetDefine.ErrorRes errRes = new NetDefine.ErrorRes();
                    errRes.ErrCode = "021";
                    errRes.ErrInfo = errString;
                    ResState rs = new ResState() { requestID = data != null ? data.requestId : "", queueID = data != null ? data._queueId : "" };
                    insideCallBack(type, false, errRes, rs);
                }
            };

            // OAuth2 mode only adds the Authorization header. It sets no request.Credentials and
            // no source parameter, and with data null the header carries an empty token after the
            // OAuth2 prefix.
            if (ifOAuth2)
            {
                request.AddHeader("Authorization", string.Format("OAuth2 {0}", data != null ? data.acessToken : ""));
            }
            else
            {
                // ifAuth decides between OAuth 1.0 signing and the unsigned source-parameter path.
                // It starts as true, and only the open-data types listed next can turn it off.
                bool ifAuth = true;
                if (type == NetDefine.ServiceType.COMMENT_FOWARD_COUNT || 
                    type == NetDefine.ServiceType.FREE_LOOK_OPEN || 
                    type == NetDefine.ServiceType.DAILYHOT_REPOST_OPEN 
                    || type == NetDefine.ServiceType.WEEKLYHOT_REPOST_OPEN 
                    || type == NetDefine.ServiceType.DAILYHOT_COMMENT_OPEN 
                    || type == NetDefine.ServiceType.WEEKLYHOT_COMMENT_OPEN 
                    || type == NetDefine.ServiceType.HOURLYHOT_TRENDS_OPEN 
                    || type == NetDefine.ServiceType.DAILYHOT_TRENDS_OPEN 
                    || type == NetDefine.ServiceType.WEEKLYHOT_TRENDS_OPEN)
                {
                    // COMMENT_FOWARD_COUNT must carry a BatchCmd, and its isAuth flag decides
                    // signing directly. Any other command type is rejected here, before the switch
                    // is reached.
                    if (type == NetDefine.ServiceType.COMMENT_FOWARD_COUNT)
                    {
                        NetDefine.BatchCmd cmd = data as NetDefine.BatchCmd;
                        if (cmd == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        ifAuth = cmd.isAuth;
                    }
                    else if(data != null && !string.IsNullOrEmpty(data.acessToken))
                    {
                        ifAuth = true;
                    }
                    else
                    {
                        string _strAccessToken ="";
                        string _strAccessTokenSecret = "";
                        // Only the stored access token is tested here. The secret read alongside
                        // it is used later, in the signing branch.
                        DataMgr.getInstance().GetCurrentTokenInfo(out _strAccessToken, out _strAccessTokenSecret);
                        if (!string.IsNullOrEmpty(_strAccessToken))
                        {
                            ifAuth = true;
                        }
                        else
                        {
                            ifAuth = false;
                        }
                    }
                }
                // A request is signed when its type is public (below 2000) or file-range (3018 and
                // up) and ifAuth holds. Inner types from 2000 to 3017 always take the else branch.
                // Command tokens are used only when both token and secret are present; otherwise
                // the stored pair is read. For example, a command with a token but an empty secret
                // falls back to DataMgr for both values.
                if (((int)type < 2000 || (int)type >= 3018) && ifAuth)
                {
                    string accesssToken = "";
                    string secrectToken = "";
                    if (data != null && !string.IsNullOrEmpty(data.acessToken) && !string.IsNullOrEmpty(data.accessTokenSecret))
                    {
                        accesssToken = data.acessToken;
                        secrectToken = data.accessTokenSecret;
                    }
                    else
                    {
                        DataMgr.getInstance().GetCurrentTokenInfo(out accesssToken, out secrectToken);
                    }
                    // A missing token at this point stops the request. It is logged as fatal and
                    // reported as "021" rather than sent without a signature.
                    if (string.IsNullOrEmpty(accesssToken))
                    {
                        Logger.Fatal("AccessToken is null,logic must be wrong.");
                        sendException("AccessToken is null.");
                        return null;
                    }
                    // Protected-resource credentials signed with HMAC-SHA1 and carried in the
                    // Authorization header. The app key and secret act as consumer, and the user's
                    // token pair as token.
                    credentials = new OAuthCredentials
                    {
                        Type = OAuthType.ProtectedResource,
                        SignatureMethod = OAuthSignatureMethod.HmacSha1,
                        ParameterHandling = OAuthParameterHandling.HttpAuthorizationHeader,
                        ConsumerKey = ServiceData.AppKey,
                        ConsumerSecret = ServiceData.AppSecret,
                        Token = accesssToken,
                        TokenSecret = secrectToken,
                        Version = "1.0"
                    };
                }
                else
                {
                    // Unsigned path: empty Basic credentials, with the app key sent as source.
                    // Both parameter logs hide the source value.
                    credentials = new BasicAuthCredentials
                    {
                        Username = "",
                        Password = ""
                    };
                    request.AddParameter("source", ServiceData.AppKey);
                }
                // Assigned after both branches, so the request always gets the credentials just
                // built, never those left over from a previous request.
                request.Credentials = credentials;
            }
            // Extension appended to public API paths. The inner, push and file paths below ignore
            // it. For example, VERIFY_CREDENTIALS with JSON becomes
            // /account/verify_credentials.json.
            string dataTypePost = dataType == NetDefine.DataType.XML ? ".xml" : ".json";


            switch (type)
            {
                #region Common 
                // VERIFY_CREDENTIALS reads nothing from data, so AuthVerify can pass null. Signing
                // then falls back to the stored token pair.
                case NetDefine.ServiceType.VERIFY_CREDENTIALS:
                    request.Path = "/account/verify_credentials" + dataTypePost;
                    request.Method = WebMethod.Get;
                    break;
                #endregion
                #region Inner
                // Inner login sends c, then s computed over userName + passWord +
                // ServiceData.MD5Key, then u and flag=1. Last comes p, which holds the password
                // encrypted by BaseTool.RSAEncrypt under ServiceData.RsaN and RsaE and then
                // Base64-encoded. Only the user name is checked for emptiness.
                case NetDefine.ServiceType.INN_LOGIN:
                    request.Method = WebMethod.Post;
                    request.Path = "/interface/f/ttt/v3/login.php";
                    NetDefine.InnerLogin innerLogin = data as NetDefine.InnerLogin;
                    // A command that is not an InnerLogin, or one without a user name, is reported
                    // before any parameter is added.
                    if (innerLogin == null || string.IsNullOrEmpty(innerLogin._userName))
                    {
                        sendException("message is null or _userName is null");
                        return null;
                    }
                    else
                    {
                        request.AddParameter("c", ServiceData.ClientName);
                        request.AddParameter("s", GetSValue(innerLogin._userName + innerLogin._passWord + ServiceData.MD5Key));
                        request.AddParameter("u", innerLogin._userName);
                        request.AddParameter("flag", "1");
                        // The password reaches the request only as the s hash input and as the
                        // RSA-encrypted, Base64-encoded p value. Both parameter logs hide s and p.
                        byte[] encrySrc = Encoding.UTF8.GetBytes(innerLogin._passWord);
                        byte[] result = BaseTool.RSAEncrypt(encrySrc, ServiceData.RsaN, ServiceData.RsaE, false);
                        string encryRes = Convert.ToBase64String(result);
                        request.AddParameter("p", encryRes);
                    }
                   break;
                #endregion
                #region Version
                case NetDefine.ServiceType.GET_VERSION:
                    {
                        request.Method = WebMethod.Get;
                        request.Path = "/interface/f/ttt/v3/getlatestversion.php";
                        // The s signature is derived from the current user id, so an empty id
                        // refuses the request instead of sending a signature over the key alone.
                        string userID = DataMgr.getInstance().CurrentUserID;

                        if (userID.Length == 0)
                        {
                            sendException("userID is null");
                            return null;
                        }
                        // s ties the call to the current user: GetSValue over userID +
                        // ServiceData.MD5Key. This is the same input every inner call below uses,
                        // apart from INN_LOGIN.
                        request.AddParameter("s", GetSValue(userID + ServiceData.MD5Key));
                        request.AddParameter("c", ServiceData.ClientName);
                        // manual=1 is fixed. After the switch, GET_VERSION receives fromForVersion
                        // as from, with no wm or imei.
                        request.AddParameter("manual", "1");
                    }
                    break;
                #endregion
                #region ServerShare

                    // Uses the same signature scheme as GET_VERSION, plus the current gsid and
                    // act=event.
                    case NetDefine.ServiceType.SERVER_SHARE:
                    {
                        request.Method = WebMethod.Get;
                        request.Path = "/interface/f/ttt/v3/dealmblog.php";
                        string userID = DataMgr.getInstance().CurrentUserID;

                        if (userID.Length == 0)
                        {
                            sendException("userID is null");
                            return null;
                        }
                        request.AddParameter("s", GetSValue(userID + ServiceData.MD5Key));
                        request.AddParameter("c", ServiceData.ClientName);
                        request.AddParameter("gsid", DataMgr.getInstance().CurrentGSID);
                        request.AddParameter("act", "event");
                    }
                    break;
                #endregion
                #region InterAction
                // MODIFY_USERINFO resolves the user id and gsid from the command first and falls
                // back to DataMgr only when they are empty. This lets UserActivate pass the values
                // returned by its own login. Each text field is added as a form field only when
                // non-empty, so an empty string sends nothing for that field.
                case NetDefine.ServiceType.MODIFY_USERINFO:
                    {
                        request.Method = WebMethod.Post;

                        request.Path = "/interface/f/ttt/v3/edituserinfo.php";
                        NetDefine.ModifyUser modifyUser = data as NetDefine.ModifyUser;
                        if (modifyUser == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        else
                        {
                            string _userID = "";
                            if (modifyUser._userId.Length == 0)
                            {
                                _userID = DataMgr.getInstance().CurrentUserID;
                            }
                            else
                            {
                                _userID = modifyUser._userId;
                            }
                            if (_userID.Length == 0)
                            {
                                sendException("userID is null.");
                                return null;
                            }

                            if (_userID.Length == 0 && modifyUser._portraitPath.Length == 0)
                            {
                                sendException("userID is null or _portraitPath is empty.");
                                return null;
                            }

                            request.AddParameter("c", ServiceData.ClientName);
                            request.AddParameter("s", GetSValue(_userID + ServiceData.MD5Key));

                            // gsid falls back to DataMgr.CurrentGSID when the command's value is
                            // null or empty. It is refused only when it is still empty and no
                            // portrait is attached, so a portrait upload can go out with an empty
                            // gsid.
                            string gsidValue = modifyUser._gsId;
                            if (string.IsNullOrEmpty(gsidValue))
                            {
                                gsidValue = DataMgr.getInstance().CurrentGSID;
                            }
                            if (gsidValue.Length == 0 && modifyUser._portraitPath.Length == 0)
                            {
                                sendException("_gsid is null or _portraitPath is empty.");
                                return null;
                            }
                            request.AddParameter("gsid", gsidValue);
                            if (modifyUser._nick.Length > 0)
                            {
                                request.AddField("nick", modifyUser._nick);
                            }
                            if (modifyUser._intro.Length > 0)
                            {
                                request.AddField("intro", modifyUser._intro);
                            }
                            if (modifyUser._gender.Length > 0)
                            {
                                request.AddField("gender", modifyUser._gender);
                            }
                            if (modifyUser._domain.Length > 0)
                            {
                                request.AddField("domain", modifyUser._domain);
                            }
                            if (modifyUser._realname.Length > 0)
                            {
                                request.AddField("realname", modifyUser._realname);
                            }
                            if (modifyUser._province.Length > 0)
                            {
                                request.AddField("province", modifyUser._province);
                            }
                            if (modifyUser._city.Length > 0)
                            {
                                request.AddField("city", modifyUser._city);
                            }
                            if (modifyUser._email.Length > 0)
                            {
                                request.AddField("email", modifyUser._email);
                            }
                            if (modifyUser._qq.Length > 0)
                            {
                                request.AddField("qq", modifyUser._qq);
                            }
                            if (modifyUser._msn.Length > 0)
                            {
                                request.AddField("msn", modifyUser._msn);
                            }
                            if (modifyUser._blog.Length > 0)
                            {
                                request.AddField("blog", modifyUser._blog);
                            }
                            if (modifyUser._birth.Length > 0)
                            {
                                request.AddField("birth", modifyUser._birth);
                            }

                            // A portrait must already exist in isolated storage. The store handle
                            // is opened only for that check and disposed on both paths before the
                            // method continues.
                            if (modifyUser._portraitPath.Length > 0)
                            {
                                IsolatedStorageFile fileStorage = IsolatedStorageFile.GetUserStoreForApplication();
                                if (!fileStorage.FileExists(modifyUser._portraitPath))
                                {
                                    fileStorage.Dispose();
                                    sendException("_portraitPath not exist.");
                                    return null;
                                }
                                fileStorage.Dispose();

                                string fileTypeString = Path.GetExtension(modifyUser._portraitPath);
                                string name = Path.GetFileName(modifyUser._portraitPath);
                                // Only the exact lowercase .png extension is rejected. Anything
                                // else, including .PNG, is attached under the portrait field as
                                // image/jpeg.
                                if (".png" == fileTypeString)
                                {
                                    sendException("image type not support png.");
                                    return null;
                                }
                                request.AddFile("portrait", name, modifyUser._portraitPath, "image/jpeg");
                            }
                            if (modifyUser._rename.Length > 0)
                            {
                                request.AddField("rename", modifyUser._rename);
                            }
                        }
                    }
                    break;

                #endregion
                #region Group
                // All group calls share attgroup.php and are told apart by act: group here, save
                // in ADD_USER_GROUP, and groupdeal in EDIT_GROUP.
                case NetDefine.ServiceType.GET_USER_GROUP:
                    {
                        request.Method = WebMethod.Get;

                        request.Path = "/interface/f/ttt/v3/attgroup.php";

                        // A GroupAct is required even though only its userId is read, and uid is
                        // sent only when that id is non-empty.
                        NetDefine.GroupAct _groupAct = data as NetDefine.GroupAct;
                        if (_groupAct == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        string _userID = DataMgr.getInstance().CurrentUserID;
                        if (_userID.Length == 0)
                        {
                            sendException("userID is null.");
                            return null;
                        }
                        request.AddParameter("c", ServiceData.ClientName);
                        request.AddParameter("s", GetSValue(_userID + ServiceData.MD5Key));

                        // gsid comes only from DataMgr here. An empty value refuses the request.
                        string gsid = DataMgr.getInstance().CurrentGSID;
                        if (gsid.Length == 0)
                        {
                            sendException("_gsid is null or _portraitPath is empty.");
                            return null;
                        }
                        request.AddParameter("gsid", gsid);
                        if(_groupAct.userId.Length>0)
                        {
                            request.AddParameter("uid", _groupAct.userId);
                        }
                        request.AddParameter("act", "group");
                    }
                    break;
                    case NetDefine.ServiceType.ADD_USER_GROUP:
                    {
                        request.Method = WebMethod.Get;
                        request.Path = "/interface/f/ttt/v3/attgroup.php";
                        NetDefine.GroupAct _groupAct = data as NetDefine.GroupAct;
                        if (_groupAct == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        string _userID = DataMgr.getInstance().CurrentUserID;
                        if (_userID.Length == 0)
                        {
                            sendException("userID is null.");
                            return null;
                        }
                        request.AddParameter("c", ServiceData.ClientName);
                        request.AddParameter("s", GetSValue(_userID + ServiceData.MD5Key));

                        string gsid = DataMgr.getInstance().CurrentGSID;
                        if (gsid.Length == 0)
                        {
                            sendException("_gsid is null or _portraitPath is empty.");
                            return null;
                        }
                        request.AddParameter("gsid", gsid);

                        request.AddParameter("act", "save");
                        if (_groupAct.userId.Length > 0)
                        {
                            request.AddParameter("uid", _groupAct.userId);
                        }
                        // gid is the group ids joined by commas; for example, ids 3 and 7 give
                        // "3,7". With a null or empty list it is "-1".
                        string groupIDString = "";
                        if (_groupAct.groupids != null && _groupAct.groupids.Count() > 0)
                        {
                            for (int i = 0; i < _groupAct.groupids.Count(); i++)
                            {
                                groupIDString += _groupAct.groupids[i];
                                if (i < _groupAct.groupids.Count() - 1)
                                {
                                    groupIDString += ",";
                                }
                            }
                        }
                        else
                        {
                            groupIDString = "-1";
                        }
                        request.AddParameter("gid", groupIDString);
                    }
                    break;
                #endregion
                #region UserInfo
                // GET_RECOMMENDED_APP and GET_SEARCH_ICON hit the same getsearchicon.php. This one
                // adds the current gsid, while GET_SEARCH_ICON sends no gsid and adds from itself.
                case NetDefine.ServiceType.GET_RECOMMENDED_APP:
                    {
                        request.Method = WebMethod.Get;

                        request.Path = "/interface/f/ttt/v3/getsearchicon.php";

                        string _userID = DataMgr.getInstance().CurrentUserID;
                        if (_userID.Length == 0)
                        {
                            sendException("userID is null.");
                            return null;
                        }
                        request.AddParameter("c", ServiceData.ClientName);
                        request.AddParameter("s", GetSValue(_userID + ServiceData.MD5Key));

                        string gsid = DataMgr.getInstance().CurrentGSID;
                        if (gsid.Length == 0)
                        {
                            sendException("_gsid is null or _portraitPath is empty.");
                            return null;
                        }
                        request.AddParameter("gsid", gsid);
                    }
                    break;
                #endregion
                #region UserInfoInner
                // uid, nick and mobile are each optional. A wrong command type returns null
                // without calling sendException, so neither callback hears about it.
                case NetDefine.ServiceType.GET_USERINFO_INNER:
                    {
                        request.Method = WebMethod.Get;

                        request.Path = "/interface/f/ttt/v3/getuserinfo.php";
                        NetDefine.GetUserInfoInner _getUserInfoInner = data as NetDefine.GetUserInfoInner;
                        if (_getUserInfoInner == null)
                        {
                            return null;
                        }
                        string _userID = DataMgr.getInstance().CurrentUserID;
                        if (_userID.Length == 0)
                        {
                            sendException("userID is null.");
                            return null;
                        }
                        request.AddParameter("c", ServiceData.ClientName);
                        request.AddParameter("s", GetSValue(_userID + ServiceData.MD5Key));

                        string gsid = DataMgr.getInstance().CurrentGSID;
                        if (gsid.Length == 0)
                        {
                            sendException("_gsid is empty.");
                            return null;
                        }
                        request.AddParameter("gsid", gsid);
                        if (_getUserInfoInner._userId.Length > 0)
                        {
                            request.AddParameter("uid", _getUserInfoInner._userId);
                        }
                        if (_getUserInfoInner._nick.Length > 0)
                        {
                            request.AddParameter("nick", _getUserInfoInner._nick);
                        }
                        if (_getUserInfoInner._mobile.Length > 0)
                        {
                            request.AddParameter("mobile", _getUserInfoInner._mobile);
                        }
                    }
                    break;
                #endregion
                // FAMOUS_POPULACE_LIST pages with cat, page and pagesize strings from a ListCmd,
                // each skipped when null or empty. A wrong command type again returns null
                // silently.
                case NetDefine.ServiceType.FAMOUS_POPULACE_LIST:
                    {
                        request.Method = WebMethod.Get;

                        request.Path = "/interface/f/ttt/v3/getuserrank.php";
                        NetDefine.ListCmd _getUserInfoInner = data as NetDefine.ListCmd;
                        if (_getUserInfoInner == null)
                        {
                            return null;
                        }
                        string _userID = DataMgr.getInstance().CurrentUserID;
                        if (_userID.Length == 0)
                        {
                            sendException("userID is null.");
                            return null;
                        }
                        request.AddParameter("c", ServiceData.ClientName);
                        request.AddParameter("s", GetSValue(_userID + ServiceData.MD5Key));

                        string gsid = DataMgr.getInstance().CurrentGSID;
                        if (gsid.Length == 0)
                        {
                            sendException("_gsid is empty.");
                            return null;
                        }
                        request.AddParameter("gsid", gsid);
                        if (!string.IsNullOrEmpty(_getUserInfoInner._cat))
                        {
                            request.AddParameter("cat", _getUserInfoInner._cat);
                        }
                        if (!string.IsNullOrEmpty(_getUserInfoInner._page))
                        {
                            request.AddParameter("page", _getUserInfoInner._page);
                        }
                        if (!string.IsNullOrEmpty(_getUserInfoInner._pagesize))
                        {
                            request.AddParameter("pagesize", _getUserInfoInner._pagesize);
                        }
                    }
                    break;
                case NetDefine.ServiceType.GET_SEARCH_ICON:
                    {
                        request.Method = WebMethod.Get;

                        request.Path = "/interface/f/ttt/v3/getsearchicon.php";

                        string _userID = DataMgr.getInstance().CurrentUserID;
                        if (_userID.Length == 0)
                        {
                            sendException("userID is null.");
                            return null;
                        }
                        // from is added here inside the case, and ServiceData.From is also the
                        // value added after the switch for non-version inner types.
                        request.AddParameter("from", ServiceData.From);
                        request.AddParameter("c", ServiceData.ClientName);
                        request.AddParameter("s", GetSValue(_userID + ServiceData.MD5Key));
                    }
                    break;
                // act=1 selects page-based paging, with the command's _count sent as pagesize.
                // MSG_BY_SINCEID below uses act=2 with since_id, max_id and count instead.
                case NetDefine.ServiceType.MSG_BY_PAGE:
                    {
                        request.Method = WebMethod.Get;

                        request.Path = "/interface/f/ttt/v3/msg.php";
                        NetDefine.NormalMessages _normalMessages = data as NetDefine.NormalMessages;
                        if (_normalMessages == null)
                        {
                            return null;
                        }
                        string _userID = DataMgr.getInstance().CurrentUserID;
                        if (_userID.Length == 0)
                        {
                            sendException("userID is null.");
                            return null;
                        }
                        request.AddParameter("c", ServiceData.ClientName);
                        request.AddParameter("s", GetSValue(_userID + ServiceData.MD5Key));

                        string gsid = DataMgr.getInstance().CurrentGSID;
                        if (gsid.Length == 0)
                        {
                            sendException("_gsid is empty.");
                            return null;
                        }
                        request.AddParameter("gsid", gsid);
                        request.AddParameter("act", "1");
                        if (!string.IsNullOrEmpty(_normalMessages._id))
                        {
                            request.AddParameter("uid", _normalMessages._id);
                        }

                        if (!string.IsNullOrEmpty(_normalMessages._page))
                        {
                            request.AddParameter("page", _normalMessages._page);
                        }
                        if (!string.IsNullOrEmpty(_normalMessages._count))
                        {
                            request.AddParameter("pagesize", _normalMessages._count);
                        }
                    }
                    break;
                case NetDefine.ServiceType.MSG_BY_SINCEID:
                    {
                        request.Method = WebMethod.Get;

                        request.Path = "/interface/f/ttt/v3/msg.php";
                        NetDefine.NormalMessages _normalMessages = data as NetDefine.NormalMessages;
                        if (_normalMessages == null)
                        {
                            return null;
                        }
                        string _userID = DataMgr.getInstance().CurrentUserID;
                        if (_userID.Length == 0)
                        {
                            sendException("userID is null.");
                            return null;
                        }
                        request.AddParameter("c", ServiceData.ClientName);
                        request.AddParameter("s", GetSValue(_userID + ServiceData.MD5Key));

                        string gsid = DataMgr.getInstance().CurrentGSID;
                        if (gsid.Length == 0)
                        {
                            sendException("_gsid is empty.");
                            return null;
                        }
                        request.AddParameter("gsid", gsid);
                        request.AddParameter("act", "2");
                        
                        if (!string.IsNullOrEmpty(_normalMessages._sinceID))
                        {
                            request.AddParameter("since_id", _normalMessages._sinceID);
                        }
                        if (!string.IsNullOrEmpty(_normalMessages._maxID))
                        {
                            request.AddParameter("max_id", _normalMessages._maxID);
                        }
                        // count is always sent, even when empty, unlike the optional fields around
                        // it.
                        request.AddParameter("count", _normalMessages._count.ToString());
                        if (!string.IsNullOrEmpty(_normalMessages._id))
                        {
                            request.AddParameter("uid", _normalMessages._id);
                        }
                    }
                    break;
                // c, s and gsid are written into the path's query string instead of being added as
                // parameters, so the POST parameters carry only the message fields. A wrong
                // command type returns null without a callback.
                case NetDefine.ServiceType.SEND_MESSAGE:
                    {
                        request.Method = WebMethod.Post;

                        NetDefine.SendMsg dealCmd = data as NetDefine.SendMsg;

                        if (dealCmd == null)
                        {
                            return null;
                        }

                        string _userID = DataMgr.getInstance().CurrentUserID;
                        if (_userID.Length == 0)
                        {
                            sendException("userID is null.");
                            return null;
                        }
                        string gsid = DataMgr.getInstance().CurrentGSID;
                        if (gsid.Length == 0)
                        {
                            sendException("_gsid is empty.");
                            return null;
                        }
                        request.Path = string.Format("/interface/f/ttt/v3/sendmessage.php?c={0}&s={1}&gsid={2}", ServiceData.ClientName, GetSValue(_userID + ServiceData.MD5Key), gsid);

                        if (!string.IsNullOrEmpty(dealCmd._fuid))
                        {
                            request.AddParameter("fuid", dealCmd._fuid);
                        }
                        if (!string.IsNullOrEmpty(dealCmd._fnick))
                        {
                            request.AddParameter("fnick", dealCmd._fnick);
                        }
                        // _userID was already checked for being non-empty above, so uid is always
                        // added here as the sender.
                        if (!string.IsNullOrEmpty(_userID))
                        {
                            request.AddParameter("uid", _userID);
                        }
                        if (!string.IsNullOrEmpty(dealCmd._content))
                        {
                            request.AddParameter("content", dealCmd._content);
                        }
                        if (!string.IsNullOrEmpty(dealCmd._fid))
                        {
                            request.AddParameter("fid", dealCmd._fid);
                        }
                    }
                    break;
                // Deletes a whole conversation with act=delchatc. DELETE_SINGLE_MESSAGE below
                // builds the same request but adds msgid and uses act=delmsg.
                case NetDefine.ServiceType.DElETE_CONTACT_MESSAGE:
                    {
                        request.Method = WebMethod.Get;
                        request.Path = "/interface/f/ttt/v3/dealmsg.php";

                        NetDefine.DealID dealCmd = data as NetDefine.DealID; 
                        if (dealCmd == null)
                        {
                            return null;
                        }
                        string _userID = DataMgr.getInstance().CurrentUserID;
                        if (_userID.Length == 0)
                        {
                            sendException("userID is null.");
                            return null;
                        }
                        request.AddParameter("c", ServiceData.ClientName);
                        request.AddParameter("s", GetSValue(_userID + ServiceData.MD5Key));

                        string gsid = DataMgr.getInstance().CurrentGSID;
                        if (gsid.Length == 0)
                        {
                            sendException("_gsid is empty.");
                            return null;
                        }
                        request.AddParameter("gsid", gsid);

                        if (!string.IsNullOrEmpty(dealCmd._uid))
                        {
                            request.AddParameter("uid", dealCmd._uid);
                        }
                        request.AddParameter("act", "delchatc");
                    }
                    break;
                case NetDefine.ServiceType.DELETE_SINGLE_MESSAGE:
                    {
                        request.Method = WebMethod.Get;
                        request.Path = "/interface/f/ttt/v3/dealmsg.php";
                        NetDefine.DealID dealCmd = data as NetDefine.DealID;
                        if (dealCmd == null)
                        {
                            return null;
                        }
                        string _userID = DataMgr.getInstance().CurrentUserID;
                        if (_userID.Length == 0)
                        {
                            sendException("userID is null.");
                            return null;
                        }
                        request.AddParameter("c", ServiceData.ClientName);
                        request.AddParameter("s", GetSValue(_userID + ServiceData.MD5Key));

                        string gsid = DataMgr.getInstance().CurrentGSID;
                        if (gsid.Length == 0)
                        {
                            sendException("_gsid is empty.");
                            return null;
                        }
                        request.AddParameter("gsid", gsid);

                        if (!string.IsNullOrEmpty(dealCmd._uid))
                        {
                            request.AddParameter("uid", dealCmd._uid);
                        }
                        if (!string.IsNullOrEmpty(dealCmd._msgId))
                        {
                            request.AddParameter("msgid", dealCmd._msgId);
                        }
                        request.AddParameter("act", "delmsg");

                    }
                    break;
                // Plain status post. Each field is sent only when non-empty, so a command with
                // every field empty produces a POST with no status parameter at all.
                case NetDefine.ServiceType.UPLOAD_MESSAGE:
                    {
                        NetDefine.UploadMessage message = null;
                        // The is test rejects both null data and a different command type before
                        // the cast, so the command is never null below. Later cases use the same
                        // pattern.
                        if (data is NetDefine.UploadMessage)
                        {
                            message = data as NetDefine.UploadMessage;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }

                        request.Method = WebMethod.Post;

                        request.Path = "/statuses/update" + dataTypePost;

                        if (message._status.Length > 0)
                        {
                            request.AddParameter("status", message._status);
                        }
                        if (message._ReplyId.Length > 0)
                        {
                            request.AddParameter("in_reply_to_status_id", message._ReplyId);
                        }
                        if (message._lat.Length > 0)
                        {
                            request.AddParameter("lat", message._lat);
                        }
                        if (message._long.Length > 0)
                        {
                            request.AddParameter("long", message._long);
                        }
                        if (message._annotations.Length > 0) {
                            request.AddParameter("annotations",message._annotations);
                        }
                    }
                    break;

                #region UploadPic

                // Picture post built from multipart fields. status is always added, even when
                // empty, while lat and long are optional. The picture path is required and must
                // exist in isolated storage.
                case NetDefine.ServiceType.UPLOAD_MESSAGE_PIC:
                    {
                        NetDefine.UploadPic uploadMessage = null;
                        if (data is NetDefine.UploadPic)
                        {
                            uploadMessage = data as NetDefine.UploadPic;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        
                        request.Method = WebMethod.Post;

                        request.Path = "/statuses/upload" + dataTypePost;

                        request.AddField("status", uploadMessage._messageText);
                        if (uploadMessage._lat.Length > 0)
                        {
                            request.AddField("lat", uploadMessage._lat);
                        }
                        if (uploadMessage._long.Length > 0)
                        {
                            request.AddField("long", uploadMessage._long);
                        }
                        // The picture checks come after the text fields have been added, but a
                        // failure here still discards the whole request.
                        if (uploadMessage._picPath.Length == 0)
                        {
                            sendException("_picPath is null.");
                            return null;
                        }
                        IsolatedStorageFile fileStorage = IsolatedStorageFile.GetUserStoreForApplication();
                        if (!fileStorage.FileExists(uploadMessage._picPath))
                        {
                            fileStorage.Dispose();
                            sendException("_picPath is not exist.");
                            return null;
                        }
                        fileStorage.Dispose();

                        string fileTypeString = Path.GetExtension(uploadMessage._picPath);

                        string name = Path.GetFileName(uploadMessage._picPath);
                        // The content type follows the extension: exactly .png is sent as
                        // image/png, and anything else, including .PNG or no extension, as
                        // image/jpeg.
                        if (".png" == fileTypeString)
                        {
                            request.AddFile("pic", name, uploadMessage._picPath, "image/png");
                        }
                        else
                        {
                            request.AddFile("pic", name, uploadMessage._picPath, "image/jpeg");
                        }
                    }
                    break;
                // Every map option is optional and is copied through under its wire name when
                // non-empty. No option is validated or combined with another here.
                case NetDefine.ServiceType.GET_MAP_IMAGE:
                    {
                        NetDefine.GetMapImage getMapImage = null;
                        if (data is NetDefine.GetMapImage)
                        {
                            getMapImage = data as NetDefine.GetMapImage;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }

                        request.Path = "/location/base/get_map_image" + dataTypePost;

                        request.Method = WebMethod.Get;

                        if (getMapImage._centerCoordinates.Length > 0)
                        {
                            request.AddParameter("center_coordinates", getMapImage._centerCoordinates);
                        }
                        if (getMapImage._city.Length > 0)
                        {
                            request.AddParameter("city", getMapImage._city);
                        }
                        if (getMapImage._coordinates.Length > 0)
                        {
                            request.AddParameter("coordinates", getMapImage._coordinates);
                        }
                        if (getMapImage._font.Length > 0)
                        {
                            request.AddParameter("font", getMapImage._font);
                        }
                        if (getMapImage._icons.Length > 0)
                        {
                            request.AddParameter("icons", getMapImage._icons);
                        }
                        if (getMapImage._imgFormat.Length > 0)
                        {
                            request.AddParameter("img_format", getMapImage._imgFormat);
                        }
                        if (getMapImage._lines.Length > 0)
                        {
                            request.AddParameter("lines", getMapImage._lines);
                        }
                        if (getMapImage._names.Length > 0)
                        {
                            request.AddParameter("names", getMapImage._names);
                        }
                        if (getMapImage._px.Length > 0)
                        {
                            request.AddParameter("px", getMapImage._px);
                        }
                        if (getMapImage._py.Length > 0)
                        {
                            request.AddParameter("py", getMapImage._py);
                        }
                        if (getMapImage._scale.Length > 0)
                        {
                            request.AddParameter("scale", getMapImage._scale);
                        }
                        if (getMapImage._size.Length > 0)
                        {
                            request.AddParameter("size", getMapImage._size);
                        }
                        if (getMapImage._traffic.Length > 0)
                        {
                            request.AddParameter("traffic", getMapImage._traffic);
                        }
                        if (getMapImage._zoom.Length > 0)
                        {
                            request.AddParameter("zoom", getMapImage._zoom);
                        }
                        if (getMapImage._polygons.Length > 0)
                        {
                            request.AddParameter("polygons", getMapImage._polygons);
                        }
                    }
                    break;
                #endregion
                #region FriendsTimeLine,PublicTimeline,UserTimeline

                // Timeline queries share one pattern: paging by since_id and max_id or by page,
                // plus count, each sent only when non-empty. FRIENDS_TIMELINE and USER_TIMELINE
                // also pass base_app and feature.
                case NetDefine.ServiceType.FRIENDS_TIMELINE:
                    {
                        NetDefine.NormalMessages normalMsg = null;
                        if (data is NetDefine.NormalMessages)
                        {
                            normalMsg = data as NetDefine.NormalMessages;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/statuses/friends_timeline" + dataTypePost;

                        request.Method = WebMethod.Get;
                        if (normalMsg._sinceID.Length > 0)
                        {
                            request.AddParameter("since_id", normalMsg._sinceID);
                        }
                        if (normalMsg._maxID.Length > 0)
                        {
                            request.AddParameter("max_id", normalMsg._maxID);
                        }
                        if (normalMsg._count.Length > 0)
                        {
                            request.AddParameter("count", normalMsg._count);
                        }
                        if (normalMsg._page.Length > 0)
                        {
                            request.AddParameter("page", normalMsg._page);
                        }
                        if (normalMsg._baseApp.Length > 0)
                        {
                            request.AddParameter("base_app", normalMsg._baseApp);
                        }
                        if (normalMsg._feature.Length > 0)
                        {
                            request.AddParameter("feature", normalMsg._feature);
                        }
                    }
                    break;
                case NetDefine.ServiceType.USER_TIMELINE:
                    {
                        NetDefine.NormalMessages normalMsg = null;
                        if (data is NetDefine.NormalMessages)
                        {
                            normalMsg = data as NetDefine.NormalMessages;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/statuses/user_timeline" + dataTypePost;

                        request.Method = WebMethod.Get;

                        // user_id and screen_name are both sent when both are set. The command's
                        // _id becomes user_id.
                        if (normalMsg._id.Length > 0)
                        {
                            request.AddParameter("user_id", normalMsg._id);
                        }
                        if (normalMsg._screenName.Length > 0)
                        {
                            request.AddParameter("screen_name", normalMsg._screenName);
                        }
                        if (normalMsg._sinceID.Length > 0)
                        {
                            request.AddParameter("since_id", normalMsg._sinceID);
                        }
                        if (normalMsg._maxID.Length > 0)
                        {
                            request.AddParameter("max_id", normalMsg._maxID);
                        }
                        if (normalMsg._count.Length > 0)
                        {
                            request.AddParameter("count", normalMsg._count);
                        }
                        if (normalMsg._page.Length > 0)
                        {
                            request.AddParameter("page", normalMsg._page);
                        }
                        if (normalMsg._baseApp.Length > 0)
                        {
                            request.AddParameter("base_app", normalMsg._baseApp);
                        }
                        if (normalMsg._feature.Length > 0)
                        {
                            request.AddParameter("feature", normalMsg._feature);
                        }
                    }
                    break;

                case NetDefine.ServiceType.MENTIONS:
                    {
                        NetDefine.NormalMessages normalMsg = null;
                        if (data is NetDefine.NormalMessages)
                        {
                            normalMsg = data as NetDefine.NormalMessages;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        // Mentions accept the four paging fields only. base_app and feature on the
                        // command are not sent.
                        request.Path = "/statuses/mentions" + dataTypePost;
                        request.Method = WebMethod.Get;

                        if (normalMsg._sinceID.Length > 0)
                        {
                            request.AddParameter("since_id", normalMsg._sinceID);
                        }
                        if (normalMsg._maxID.Length > 0)
                        {
                            request.AddParameter("max_id", normalMsg._maxID);
                        }
                        if (normalMsg._count.Length > 0)
                        {
                            request.AddParameter("count", normalMsg._count);
                        }
                        if (normalMsg._page.Length > 0)
                        {
                            request.AddParameter("page", normalMsg._page);
                        }
                    }
                    break;

                #endregion

                #region CommentMessage
                // comment_ori and is_repost are always sent, each as "1" or "0" from its boolean
                // flag. The id, comment, cid and without_mention values are optional.
                case NetDefine.ServiceType.COMMENT_MESSAGE:
                    {
                        NetDefine.Reply_Comment reComment = null;
                        if (data is NetDefine.Reply_Comment)
                        {
                            reComment = data as NetDefine.Reply_Comment;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/statuses/comment" + dataTypePost;

                        request.Method = WebMethod.Post;

                        if (reComment._blogID.Length > 0)
                        {
                            request.AddParameter("id", reComment._blogID);
                        }
                        if (reComment._commentText.Length > 0)
                        {
                            request.AddParameter("comment", reComment._commentText);
                        }
                        if (reComment._cid != null && reComment._cid.Length > 0)
                        {
                            request.AddParameter("cid", reComment._cid);
                        }
                        if (reComment._withoutMention.Length > 0)
                        {
                            request.AddParameter("without_mention", reComment._withoutMention);
                        }
                        if (reComment._ifToOrg)
                        {
                            request.AddParameter("comment_ori", "1");//1为评论也转发给原文作者
                        }
                        else
                        {
                            request.AddParameter("comment_ori", "0");
                        }
                        if (reComment._ifRepost)
                        {
                            request.AddParameter("is_repost", "1");//1为同时转发
                        }
                        else
                        {
                            request.AddParameter("is_repost", "0");//0不是同时转发
                        }
                    }
                    break;
                // Reply to a comment. It uses the same optional id, comment, cid and
                // without_mention fields as COMMENT_MESSAGE but has no comment_ori or is_repost
                // flags.
                case NetDefine.ServiceType.REPLY_COMMENT:
                    {
                        NetDefine.Reply_Comment reComment = null;
                        if (data is NetDefine.Reply_Comment)
                        {
                            reComment = data as NetDefine.Reply_Comment;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/statuses/reply" + dataTypePost;

                        request.Method = WebMethod.Post;

                        if (reComment._blogID.Length > 0)
                        {
                            request.AddParameter("id", reComment._blogID);
                        }
                        if (reComment._commentText.Length > 0)
                        {
                            request.AddParameter("comment", reComment._commentText);
                        }
                        if (reComment._cid.Length > 0)
                        {
                            request.AddParameter("cid", reComment._cid);
                        }
                        if (reComment._withoutMention.Length > 0)
                        {
                            request.AddParameter("without_mention", reComment._withoutMention);
                        }
                    }
                    break;
                // COMMENTS_TIMELINE, COMMENTS_BYME and COMMENTS_TOME build identical paging
                // parameters and differ only in path.
                case NetDefine.ServiceType.COMMENTS_TIMELINE:
                    {
                        NetDefine.NormalMessages normalMsg = null;
                        if (data is NetDefine.NormalMessages)
                        {
                            normalMsg = data as NetDefine.NormalMessages;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/statuses/comments_timeline" + dataTypePost;
                        request.Method = WebMethod.Get;
                        if (normalMsg._sinceID.Length > 0)
                        {
                            request.AddParameter("since_id", normalMsg._sinceID);
                        }
                        if (normalMsg._maxID.Length > 0)
                        {
                            request.AddParameter("max_id", normalMsg._maxID);
                        }
                        if (normalMsg._count.Length > 0)
                        {
                            request.AddParameter("count", normalMsg._count);
                        }
                        if (normalMsg._page.Length > 0)
                        {
                            request.AddParameter("page", normalMsg._page);
                        }
                    }
                    break;

                case NetDefine.ServiceType.COMMENTS_BYME:
                    {
                        NetDefine.NormalMessages normalMsg = null;
                        if (data is NetDefine.NormalMessages)
                        {
                            normalMsg = data as NetDefine.NormalMessages;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/statuses/comments_by_me" + dataTypePost;
                        request.Method = WebMethod.Get;
                        if (normalMsg._sinceID.Length > 0)
                        {
                            request.AddParameter("since_id", normalMsg._sinceID);
                        }
                        if (normalMsg._maxID.Length > 0)
                        {
                            request.AddParameter("max_id", normalMsg._maxID);
                        }
                        if (normalMsg._count.Length > 0)
                        {
                            request.AddParameter("count", normalMsg._count);
                        }
                        if (normalMsg._page.Length > 0)
                        {
                            request.AddParameter("page", normalMsg._page);
                        }
                    }
                    break;

                case NetDefine.ServiceType.COMMENTS_TOME:
                    {
                        NetDefine.NormalMessages normalMsg = null;
                        if (data is NetDefine.NormalMessages)
                        {
                            normalMsg = data as NetDefine.NormalMessages;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/statuses/comments_to_me" + dataTypePost;
                        request.Method = WebMethod.Get;
                        if (normalMsg._sinceID.Length > 0)
                        {
                            request.AddParameter("since_id", normalMsg._sinceID);
                        }
                        if (normalMsg._maxID.Length > 0)
                        {
                            request.AddParameter("max_id", normalMsg._maxID);
                        }
                        if (normalMsg._count.Length > 0)
                        {
                            request.AddParameter("count", normalMsg._count);
                        }
                        if (normalMsg._page.Length > 0)
                        {
                            request.AddParameter("page", normalMsg._page);
                        }
                    }
                    break;

                // COMMENTS_BYID and COMMENTS_BYID_ORG build identical requests. The two types
                // differ only in the type value passed on with the reply.
                case NetDefine.ServiceType.COMMENTS_BYID:
                case NetDefine.ServiceType.COMMENTS_BYID_ORG:
                    {
                        NetDefine.NormalMessages normalMsg = null;
                        if (data is NetDefine.NormalMessages)
                        {
                            normalMsg = data as NetDefine.NormalMessages;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/statuses/comments" + dataTypePost;
                        request.Method = WebMethod.Get;

                        if (normalMsg._id.Length > 0)
                        {
                            request.AddParameter("id", normalMsg._id);
                        }
                        if (normalMsg._count.Length > 0)
                        {
                            request.AddParameter("count", normalMsg._count);
                        }
                        if (normalMsg._page.Length > 0)
                        {
                            request.AddParameter("page", normalMsg._page);
                        }
                    }
                    break;
                #endregion

                #region Message
                // text, user_id and screen_name are each optional, and nothing here checks that a
                // recipient was given.
                case NetDefine.ServiceType.SEND_DIRECT_MESSAGE:
                    {
                        NetDefine.SendDirectMessage directMsg = null;
                        if (data is NetDefine.SendDirectMessage)
                        {
                            directMsg = data as NetDefine.SendDirectMessage;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }

                        request.Path = "/direct_messages/new" + dataTypePost;
                        request.Method = WebMethod.Post;
                        if (directMsg._messageText.Length > 0)
                        {
                            request.AddParameter("text", directMsg._messageText);
                        }
                        if (directMsg._userId.Length > 0)
                        {
                            request.AddParameter("user_id", directMsg._userId);
                        }
                        if (directMsg._screenName.Length > 0)
                        {
                            request.AddParameter("screen_name", directMsg._screenName);
                        }
                    }
                    break;

                // Received and sent direct-message lists share the same paging fields and differ
                // only in path.
                case NetDefine.ServiceType.DIRECT_MESSAGES:
                    {
                        NetDefine.NormalMessages normalMsg = null;
                        if (data is NetDefine.NormalMessages)
                        {
                            normalMsg = data as NetDefine.NormalMessages;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }

                        request.Path = "/direct_messages" + dataTypePost;
                        request.Method = WebMethod.Get;
                        if (normalMsg._sinceID.Length > 0)
                        {
                            request.AddParameter("since_id", normalMsg._sinceID);
                        }
                        if (normalMsg._maxID.Length > 0)
                        {
                            request.AddParameter("max_id", normalMsg._maxID);
                        }
                        if (normalMsg._count.Length > 0)
                        {
                            request.AddParameter("count", normalMsg._count);
                        }
                        if (normalMsg._page.Length > 0)
                        {
                            request.AddParameter("page", normalMsg._page);
                        }
                    }
                    break;

                case NetDefine.ServiceType.DIRECT_MESSAGES_SENT:
                    {
                        NetDefine.NormalMessages normalMsg = null;
                        if (data is NetDefine.NormalMessages)
                        {
                            normalMsg = data as NetDefine.NormalMessages;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }

                        request.Path = "/direct_messages/sent" + dataTypePost;
                        request.Method = WebMethod.Get;
                        if (normalMsg._sinceID.Length > 0)
                        {
                            request.AddParameter("since_id", normalMsg._sinceID);
                        }
                        if (normalMsg._maxID.Length > 0)
                        {
                            request.AddParameter("max_id", normalMsg._maxID);
                        }
                        if (normalMsg._count.Length > 0)
                        {
                            request.AddParameter("count", normalMsg._count);
                        }
                        if (normalMsg._page.Length > 0)
                        {
                            request.AddParameter("page", normalMsg._page);
                        }
                    }
                    break;
                #endregion

                #region BatchRequest
                // ids is the array joined by commas; for example, a, b and c give "a,b,c". A null
                // array returns null without sendException. Signing was already settled from
                // isAuth above, and this is the one type left out of both parameter logs.
                case NetDefine.ServiceType.COMMENT_FOWARD_COUNT:
                    {
                        NetDefine.BatchCmd batchRequest = null;
                        if (data is NetDefine.BatchCmd)
                        {
                            batchRequest = data as NetDefine.BatchCmd;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }

                        request.Path = "/statuses/counts" + dataTypePost;
                        request.Method = WebMethod.Get;

                        if (batchRequest.idsArray == null)
                        {
                            return null;
                        }

                        string ids = "";
                        for (int i = 0; i < batchRequest.idsArray.Length; i++)
                        {
                            string temID = batchRequest.idsArray[i];

                            ids += temID;

                            if (i < batchRequest.idsArray.Length - 1)
                            {
                                ids += ",";
                            }
                        }
                        request.AddParameter("ids", ids);
                    }
                    break;

                // Uses the same comma join as COMMENT_FOWARD_COUNT, but sent as POST, and a null
                // array is reported. GeniusRequest sends this type in chunks of at most twenty
                // ids.
                case NetDefine.ServiceType.BATCH_DELETE_DIRECT_MESSAGE:
                    {
                        NetDefine.BatchCmd batchRequest = null;
                        if (data is NetDefine.BatchCmd)
                        {
                            batchRequest = data as NetDefine.BatchCmd;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }

                        request.Path = "/direct_messages/destroy_batch" + dataTypePost;
                        request.Method = WebMethod.Post;
                        if (batchRequest.idsArray == null)
                        {
                            sendException("idsArray is null.");
                            return null;
                        }

                        string ids = "";
                        for (int i = 0; i < batchRequest.idsArray.Length; i++)
                        {
                            string temID = batchRequest.idsArray[i];
                            ids += temID;
                            if (i < batchRequest.idsArray.Length - 1)
                            {
                                ids += ",";
                            }
                        }
                        request.AddParameter("ids", ids);
                    }
                    break;
                #endregion

                #region UserInfo
                // user_id and screen_name are both optional. GET_FRIENDS and GET_FANS below take
                // the same pair and add cursor paging.
                case NetDefine.ServiceType.GET_USER_INFO:
                    {
                        NetDefine.FriendShip friendShip = null;
                        if (data is NetDefine.FriendShip)
                        {
                            friendShip = data as NetDefine.FriendShip;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/users/show" + dataTypePost;
                        request.Method = WebMethod.Get;

                        if (friendShip._userId.Length > 0)
                        {
                            request.AddParameter("user_id", friendShip._userId);
                        }
                        if (friendShip._screenName.Length > 0)
                        {
                            request.AddParameter("screen_name", friendShip._screenName);
                        }
                    }
                    break;
                case NetDefine.ServiceType.GET_FRIENDS:
                    {
                        NetDefine.NormalMessages normalMsg = null;
                        if (data is NetDefine.NormalMessages)
                        {
                            normalMsg = data as NetDefine.NormalMessages;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        // Friends and followers page by cursor rather than by page, with an
                        // optional count.
                        request.Path = "/statuses/friends" + dataTypePost;
                        request.Method = WebMethod.Get;

                        if (normalMsg._id.Length > 0)
                        {
                            request.AddParameter("user_id", normalMsg._id);
                        }
                        if (normalMsg._screenName.Length > 0)
                        {
                            request.AddParameter("screen_name", normalMsg._screenName);
                        }
                        if (normalMsg._cursor.Length > 0)
                        {
                            request.AddParameter("cursor", normalMsg._cursor);
                        }
                        if (normalMsg._count.Length > 0)
                        {
                            request.AddParameter("count", normalMsg._count);
                        }
                    }
                    break;
                case NetDefine.ServiceType.GET_FANS:
                    {
                        NetDefine.NormalMessages normalMsg = null;
                        if (data is NetDefine.NormalMessages)
                        {
                            normalMsg = data as NetDefine.NormalMessages;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/statuses/followers" + dataTypePost;
                        request.Method = WebMethod.Get;
                        if (normalMsg._id.Length > 0)
                        {
                            request.AddParameter("user_id", normalMsg._id);
                        }
                        if (normalMsg._screenName.Length > 0)
                        {
                            request.AddParameter("screen_name", normalMsg._screenName);
                        }
                        if (normalMsg._cursor.Length > 0)
                        {
                            request.AddParameter("cursor", normalMsg._cursor);
                        }
                        if (normalMsg._count.Length > 0)
                        {
                            request.AddParameter("count", normalMsg._count);
                        }
                    }
                    break;
                #endregion


                #region FavoriteMessage
                //Favorites
                case NetDefine.ServiceType.GET_FAVORITES:
                    {
                        // Favorites are paged only by page. The count and id fields of
                        // NormalMessages are not sent.
                        NetDefine.NormalMessages normalMsg = null;
                        if (data is NetDefine.NormalMessages)
                        {
                            normalMsg = data as NetDefine.NormalMessages;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }

                        request.Path = "/favorites" + dataTypePost;

                        request.Method = WebMethod.Get;

                        if (normalMsg._page.Length > 0)
                        {
                            request.AddParameter("page", normalMsg._page);
                        }
                    }
                    break;

                // The blog id is sent as the id parameter. CANCLE_FAVORITE places it in the path
                // instead and so requires it to be non-empty.
                case NetDefine.ServiceType.ADD_FAVORITE:
                    {
                        NetDefine.BlogID blogID = null;
                        if (data is NetDefine.BlogID)
                        {
                            blogID = data as NetDefine.BlogID;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }

                        request.Path = "/favorites/create" + dataTypePost;

                        request.Method = WebMethod.Post;

                        if (blogID._blogID.Length > 0)
                        {
                            request.AddParameter("id", blogID._blogID);
                        }
                    }
                    break;

                case NetDefine.ServiceType.CANCLE_FAVORITE:
                    {
                        NetDefine.BlogID blogID = null;
                        if (data is NetDefine.BlogID)
                        {
                            blogID = data as NetDefine.BlogID;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        if (blogID._blogID.Length == 0)
                        {
                            sendException("_blogID length is zero.");
                            return null;
                        }
                        // For example, blog id 123 with JSON gives /favorites/destroy/123.json.
                        request.Path = "/favorites/destroy/" + blogID._blogID + dataTypePost;

                        request.Method = WebMethod.Post;

                    }
                    break;
                #endregion

                #region Unread Message
                // with_new_status and since_id are each optional and are passed through as given.
                case NetDefine.ServiceType.GET_UNREAD_MESSAGE:
                    {
                        NetDefine.GetUnreadMessage unreadMsg = null;
                        if (data is NetDefine.GetUnreadMessage)
                        {
                            unreadMsg = data as NetDefine.GetUnreadMessage;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }

                        request.Path = "/statuses/unread" + dataTypePost;
                        request.Method = WebMethod.Get;
                        
                        if (unreadMsg.withNewStatus.Length > 0)
                        {
                            request.AddParameter("with_new_status", unreadMsg.withNewStatus);
                        }

                        if (unreadMsg.sinceID.Length > 0)
                        {
                            request.AddParameter("since_id", unreadMsg.sinceID);
                        }
                    }
                    break;

                // The counter type is passed through from the command as a string, sent by GET.
                case NetDefine.ServiceType.RESET_COUNT:
                    {
                        NetDefine.ResetCount resetCount = null;
                        if (data is NetDefine.ResetCount)
                        {
                            resetCount = data as NetDefine.ResetCount;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }

                        request.Path = "/statuses/reset_count" + dataTypePost;
                        request.Method = WebMethod.Get;
                        if (resetCount._type.Length > 0)
                        {
                            request.AddParameter("type", resetCount._type);
                        }
                    }
                    break;
                #endregion

                #region Retweet
                // id, status and is_comment are each optional strings copied from the command.
                case NetDefine.ServiceType.REPOST_MESSAGE:
                    {
                        NetDefine.RepostMessage repostMessage = null;
                        if (data is NetDefine.RepostMessage)
                        {
                            repostMessage = data as NetDefine.RepostMessage;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/statuses/repost" + dataTypePost;
                        request.Method = WebMethod.Post;
                        if (repostMessage._blogID.Length > 0)
                        {
                            request.AddParameter("id", repostMessage._blogID);
                        }
                        if (repostMessage._messageText.Length > 0)
                        {
                            request.AddParameter("status", repostMessage._messageText);
                        }
                        if (repostMessage._isComment.Length > 0)
                        {
                            request.AddParameter("is_comment", repostMessage._isComment);
                        }
                    }
                    break;
                case NetDefine.ServiceType.REPOST_BY_ME:
                    {
                        NetDefine.NormalMessages repostMessage = null;
                        if (data is NetDefine.NormalMessages)
                        {
                            repostMessage = data as NetDefine.NormalMessages;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/statuses/repost_by_me" + dataTypePost;
                        request.Method = WebMethod.Get;
                        if (repostMessage._sinceID.Length > 0)
                        {
                            request.AddParameter("since_id", repostMessage._sinceID);
                        }
                        if (repostMessage._maxID.Length > 0)
                        {
                            request.AddParameter("max_id", repostMessage._maxID);
                        }
                        if (repostMessage._count.Length > 0)
                        {
                            request.AddParameter("count", repostMessage._count);
                        }
                        if (repostMessage._page.Length > 0)
                        {
                            request.AddParameter("page", repostMessage._page);
                        }
                    }
                    break;
                #endregion

                #region FriendShip
                case NetDefine.ServiceType.FRIENDSHIP_CREATE:
                    {
                        NetDefine.FriendShip friendShip = null;
                        if (data is NetDefine.FriendShip)
                        {
                            friendShip = data as NetDefine.FriendShip;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/friendships/create" + dataTypePost;
                        request.Method = WebMethod.Post;

                        if (friendShip._userId.Length > 0)
                        {
                            request.AddParameter("user_id", friendShip._userId);
                        }
                        if (friendShip._screenName.Length > 0)
                        {
                            request.AddParameter("screen_name", friendShip._screenName);
                        }
                    }
                    break;
                // Both types unfollow through friendships/destroy with the same user fields. Only
                // DESTORY_FANS adds the extra flag.
                case NetDefine.ServiceType.FRIENDSHIP_DESDROY:
                case NetDefine.ServiceType.DESTORY_FANS:
                    {
                        NetDefine.FriendShip friendShip = null;
                        if (data is NetDefine.FriendShip)
                        {
                            friendShip = data as NetDefine.FriendShip;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/friendships/destroy" + dataTypePost;
                        request.Method = WebMethod.Post;

                        if (friendShip._userId.Length > 0)
                        {
                            request.AddParameter("user_id", friendShip._userId);
                        }
                        if (friendShip._screenName.Length > 0)
                        {
                            request.AddParameter("screen_name", friendShip._screenName);
                        }
                        if (type == NetDefine.ServiceType.DESTORY_FANS)
                        {
                            //解除跟随我的用户
                            request.AddParameter("is_follower", "1");
                        }
                    }
                    break;
                #endregion

                #region BlackList
                // Adding to and removing from the block list both use POST with user_id and/or
                // screen_name.
                case NetDefine.ServiceType.ADD_TO_BLACKLIST:
                    {
                        NetDefine.FriendShip friendShip = null;
                        if (data is NetDefine.FriendShip)
                        {
                            friendShip = data as NetDefine.FriendShip;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/blocks/create" + dataTypePost;
                        request.Method = WebMethod.Post;

                        if (friendShip._userId.Length > 0)
                        {
                            request.AddParameter("user_id", friendShip._userId);
                        }
                        if (friendShip._screenName.Length > 0)
                        {
                            request.AddParameter("screen_name", friendShip._screenName);
                        }
                    }
                    break;
                case NetDefine.ServiceType.REMOVE_FROM_BLACKLIST:
                    {
                        NetDefine.FriendShip friendShip = null;
                        if (data is NetDefine.FriendShip)
                        {
                            friendShip = data as NetDefine.FriendShip;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/blocks/destroy" + dataTypePost;
                        request.Method = WebMethod.Post;

                        if (friendShip._userId.Length > 0)
                        {
                            request.AddParameter("user_id", friendShip._userId);
                        }
                        if (friendShip._screenName.Length > 0)
                        {
                            request.AddParameter("screen_name", friendShip._screenName);
                        }
                    }
                    break;
                // The block list pages with page and count, both tested with IsNullOrEmpty.
                case NetDefine.ServiceType.GET_BLACKLIST:
                    {
                        NetDefine.NormalMessages normalMsg = null;
                        if (data is NetDefine.NormalMessages)
                        {
                            normalMsg = data as NetDefine.NormalMessages;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/blocks/blocking" + dataTypePost;
                        request.Method = WebMethod.Get;
                        if (!string.IsNullOrEmpty(normalMsg._page))
                        {
                            request.AddParameter("page", normalMsg._page);
                        }

                        if (!string.IsNullOrEmpty(normalMsg._count))
                        {
                            request.AddParameter("count", normalMsg._count);
                        }

                    }
                    break;
                // The existence check is sent as POST, like the other block calls, with the same
                // optional user fields.
                case NetDefine.ServiceType.BLACKLIST_EXIST:
                    {
                        NetDefine.FriendShip friendShip = null;
                        if (data is NetDefine.FriendShip)
                        {
                            friendShip = data as NetDefine.FriendShip;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/blocks/exists" + dataTypePost;
                        request.Method = WebMethod.Post;

                        if (friendShip._userId.Length > 0)
                        {
                            request.AddParameter("user_id", friendShip._userId);
                        }
                        if (friendShip._screenName.Length > 0)
                        {
                            request.AddParameter("screen_name", friendShip._screenName);
                        }
                    }
                    break;
                #endregion

                #region FriendShip
                // user_a and user_b are each optional and are copied as given.
                case NetDefine.ServiceType.FRIENDSHIP_EXIST:
                    {
                        NetDefine.FriendExist friendShip = null;
                        if (data is NetDefine.FriendExist)
                        {
                            friendShip = data as NetDefine.FriendExist;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/friendships/exists" + dataTypePost;
                        request.Method = WebMethod.Get;
                        if (friendShip._userA.Length > 0)
                        {
                            request.AddParameter("user_a", friendShip._userA);
                        }
                        if (friendShip._userB.Length > 0)
                        {
                            request.AddParameter("user_b", friendShip._userB);
                        }
                    }
                    break;
                // The command's _userId and _screenName are sent as the target, while the source
                // fields name the other side.
                case NetDefine.ServiceType.FRIENDSHIP_SHOW:
                    {
                        NetDefine.FriendShip friendShip = null;
                        if (data is NetDefine.FriendShip)
                        {
                            friendShip = data as NetDefine.FriendShip;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/friendships/show" + dataTypePost;
                        request.Method = WebMethod.Get;
                        if (friendShip._sourceId.Length > 0)
                        {
                            request.AddParameter("source_id", friendShip._sourceId);
                        }
                        if (friendShip._sourceScreenName.Length > 0)
                        {
                            request.AddParameter("source_screen_name", friendShip._sourceScreenName);
                        }
                        if (friendShip._userId.Length > 0)
                        {
                            request.AddParameter("target_id", friendShip._userId);
                        }
                        if (friendShip._screenName.Length > 0)
                        {
                            request.AddParameter("target_screen_name", friendShip._screenName);
                        }
                    }
                    break;
                
                // Every search option is optional. q is taken from _keyWord and callback from
                // _callBack.
                case NetDefine.ServiceType.SEARCH_USER:
                    {
                        NetDefine.SearchUser searchUser = null;
                        if (data is NetDefine.SearchUser)
                        {
                            searchUser = data as NetDefine.SearchUser;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/users/search" + dataTypePost;
                        request.Method = WebMethod.Get;
                        if (searchUser._keyWord.Length > 0)
                        {
                            request.AddParameter("q", searchUser._keyWord);
                        }
                        if (searchUser._sNick.Length > 0)
                        {
                            request.AddParameter("snick", searchUser._sNick);
                        }
                        if (searchUser._sDomain.Length > 0)
                        {
                            request.AddParameter("sdomain", searchUser._sDomain);
                        }
                        if (searchUser._sIntro.Length > 0)
                        {
                            request.AddParameter("sintro", searchUser._sIntro);
                        }
                        if (searchUser._province.Length > 0)
                        {
                            request.AddParameter("province", searchUser._province);
                        }
                        if (searchUser._city.Length > 0)
                        {
                            request.AddParameter("city", searchUser._city);
                        }
                        if (searchUser._gender.Length > 0)
                        {
                            request.AddParameter("gender", searchUser._gender);
                        }
                        if (searchUser._comorsch.Length > 0)
                        {
                            request.AddParameter("comorsch", searchUser._comorsch);
                        }
                        if (searchUser._sort.Length > 0)
                        {
                            request.AddParameter("sort", searchUser._sort);
                        }
                        if (searchUser._page.Length > 0)
                        {
                            request.AddParameter("page", searchUser._page);
                        }
                        if (searchUser._count.Length > 0)
                        {
                            request.AddParameter("count", searchUser._count);
                        }
                        if (searchUser._callBack.Length > 0)
                        {
                            request.AddParameter("callback", searchUser._callBack);
                        }
                        if (searchUser._base_app.Length > 0)
                        {
                            request.AddParameter("base_app", searchUser._base_app);
                        }
                    }
                    break;
                // At-user suggestions: q from _keyword, plus optional count, range and type.
                case NetDefine.ServiceType.AT_USERS:
                    {
                        NetDefine.AtUsers searchUser = null;
                        if (data is NetDefine.AtUsers)
                        {
                            searchUser = data as NetDefine.AtUsers;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/search/suggestions/at_users" + dataTypePost;
                        request.Method = WebMethod.Get;
                        if (searchUser._keyword.Length > 0)
                        {
                            request.AddParameter("q", searchUser._keyword);
                        }
                        if (searchUser._count.Length > 0)
                        {
                            request.AddParameter("count", searchUser._count);
                        }
                        if (searchUser._range.Length > 0)
                        {
                            request.AddParameter("range", searchUser._range);
                        }
                        if (searchUser._type.Length > 0)
                        {
                            request.AddParameter("type", searchUser._type);
                        }
                    }
                    break;
                
                // Status search copies each non-empty option under its own name, with no checks
                // between options.
                case NetDefine.ServiceType.SEARCH__MESSAGE_STATUSES:
                    {
                        NetDefine.SearchMessage searchMsg = null;
                        if (data is NetDefine.SearchMessage)
                        {
                            searchMsg = data as NetDefine.SearchMessage;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/statuses/search" + dataTypePost;
                        request.Method = WebMethod.Get;
                        if (searchMsg._q.Length > 0)
                        {
                            request.AddParameter("q", searchMsg._q);
                        }
                        if (searchMsg._filter_ori.Length > 0)
                        {
                            request.AddParameter("filter_ori", searchMsg._filter_ori);
                        }
                        if (searchMsg._filter_pic.Length > 0)
                        {
                            request.AddParameter("filter_pic", searchMsg._filter_pic);
                        }
                        if (searchMsg._fuid.Length > 0)
                        {
                            request.AddParameter("fuid", searchMsg._fuid);
                        }
                        if (searchMsg._province.Length > 0)
                        {
                            request.AddParameter("province", searchMsg._province);
                        }
                        if (searchMsg._city.Length > 0)
                        {
                            request.AddParameter("city", searchMsg._city);
                        }
                        if (searchMsg._starttime.Length > 0)
                        {
                            request.AddParameter("starttime", searchMsg._starttime);
                        }
                        if (searchMsg._endtime.Length > 0)
                        {
                            request.AddParameter("endtime", searchMsg._endtime);
                        }
                        if (searchMsg._page.Length > 0)
                        {
                            request.AddParameter("page", searchMsg._page);
                        }
                        if (searchMsg._count.Length > 0)
                        {
                            request.AddParameter("count", searchMsg._count);
                        }
                        if (searchMsg._needcount.Length > 0)
                        {
                            request.AddParameter("needcount", searchMsg._needcount);
                        }
                        if (searchMsg._base_app.Length > 0)
                        {
                            request.AddParameter("base_app", searchMsg._base_app);
                        }
                    }
                    break;
                #endregion

                #region NewsSquaire
                // Three news lists share getnewslist.php, and the type picks cat: FREE_LOOK gives
                // "1", HOT_REPOST "2", and the remaining type, HOT_COMMENT, "8". gsid here comes
                // from the command, not from DataMgr.
                case NetDefine.ServiceType.FREE_LOOK:
                case NetDefine.ServiceType.HOT_REPOST:
                case NetDefine.ServiceType.HOT_COMMENT:
                    {
                        NetDefine.HotMessage hotMessage = null;
                        if (data is NetDefine.HotMessage)
                        {
                            hotMessage = data as NetDefine.HotMessage;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }

                        request.Path = "/interface/f/ttt/v3/getnewslist.php";
                        request.Method = WebMethod.Get;

                        if (hotMessage._gsid.Length > 0)
                        {
                            request.AddParameter("gsid", hotMessage._gsid);
                        }
                        if (hotMessage._picsize.Length > 0)
                        {
                            request.AddParameter("picsize", hotMessage._picsize);
                        }
                        if (NetDefine.ServiceType.FREE_LOOK == type)
                        {
                            request.AddParameter("cat", "1");
                        }
                        else if (NetDefine.ServiceType.HOT_REPOST == type)
                        {
                            request.AddParameter("cat", "2");
                        }
                        else
                        {
                            request.AddParameter("cat", "8");
                        }
                        if (hotMessage._page.Length > 0)
                        {
                            request.AddParameter("page", hotMessage._page);
                        }
                        if (hotMessage._pagesize.Length > 0)
                        {
                            request.AddParameter("pagesize", hotMessage._pagesize);
                        }
                    }
                    break;
                #endregion

                #region  More Behavior,GetMessageByID
                // The id is placed in the path; for example, id 42 with XML gives
                // /statuses/show/42.xml. An empty id is reported.
                case NetDefine.ServiceType.GET_MESSAGE_BYID:
                    {
                        NetDefine.BlogID blog = null;
                        if (data is NetDefine.BlogID)
                        {
                            blog = data as NetDefine.BlogID;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        if (blog._blogID.Length == 0)
                        {
                            sendException("blogID length is zero.");
                            return null;
                        }
                        request.Path = string.Format("/statuses/show/{0}{1}", blog._blogID, dataTypePost);
                        request.Method = WebMethod.Get;
                    }
                    break;
                // An empty blog id returns null without sendException, so only NetRequest's false
                // return shows the rejection. DELETE_COMMENT below behaves the same way.
                case NetDefine.ServiceType.DELETE_BLOG:
                    {
                        NetDefine.BlogID deleteCmd = null;
                        if (data is NetDefine.BlogID)
                        {
                            deleteCmd = data as NetDefine.BlogID;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        if (deleteCmd._blogID.Length == 0)
                        {
                            return null;
                        }
                        request.Path = "/statuses/destroy/" + deleteCmd._blogID + dataTypePost;
                        request.Method = WebMethod.Post;
                    }
                    break;
                case NetDefine.ServiceType.DELETE_COMMENT:
                    {
                        NetDefine.BlogID deleteCmd = null;
                        if (data is NetDefine.BlogID)
                        {
                            deleteCmd = data as NetDefine.BlogID;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        if (deleteCmd._blogID.Length == 0)
                        {
                            return null;
                        }
                        request.Path = "/statuses/comment_destroy/" + deleteCmd._blogID + dataTypePost;
                        request.Method = WebMethod.Post;
                    }
                    break;

                #endregion

                #region MessageBox
                // Conversation list with cursor and count, both optional.
                case NetDefine.ServiceType.MESSAGE_CONTACT_USERS:
                    {
                        NetDefine.ContactUsers contactUsers = data as NetDefine.ContactUsers;
                        if (contactUsers == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }

                        request.Path = "/direct_messages/userlist" + dataTypePost;

                        request.Method = WebMethod.Get;

                        if (contactUsers._cursor.Length > 0)
                        {
                            request.AddParameter("cursor", contactUsers._cursor);
                        }
                        if (contactUsers._count.Length > 0)
                        {
                            request.AddParameter("count", contactUsers._count);
                        }
                    }
                    break;

                // Conversation with one user: id comes from _id, alongside the usual paging
                // fields.
                case NetDefine.ServiceType.MESSAGES_WITH:
                    {
                        NetDefine.NormalMessages normalMsgs = null;
                        normalMsgs = data as NetDefine.NormalMessages;
                        if (normalMsgs == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/direct_messages/with" + dataTypePost;

                        request.Method = WebMethod.Get;
                        if (normalMsgs._sinceID.Length > 0)
                        {
                            request.AddParameter("since_id", normalMsgs._sinceID);
                        }
                        if (normalMsgs._maxID.Length > 0)
                        {
                            request.AddParameter("max_id", normalMsgs._maxID);
                        }
                        if (normalMsgs._count.Length > 0)
                        {
                            request.AddParameter("count", normalMsgs._count);
                        }
                        if (normalMsgs._id.Length > 0)
                        {
                            request.AddParameter("id", normalMsgs._id);
                        }
                        if (normalMsgs._page.Length > 0)
                        {
                            request.AddParameter("page", normalMsgs._page);
                        }
                    }
                    break;
                #endregion

                // mid is the joined list; for example, x and y give "x,y" with is_batch=1, while a
                // single id gives is_batch=0. type and inbox are sent as their ToString values,
                // and isBase62 as "1" or "0". An empty array is reported.
                case NetDefine.ServiceType.INNERID_TO_OPEN:
                    {
                        NetDefine.InnerConvert innerConvert = null;
                        if (data is NetDefine.InnerConvert)
                        {
                            innerConvert = data as NetDefine.InnerConvert;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        if (innerConvert.mid.Length == 0)
                        {
                            sendException("mid length is zero.");
                            return null;
                        }
                        request.Path = "/queryid" + dataTypePost;
                        request.Method = WebMethod.Get;
                        string mids = "";
                        for (int i = 0; i < innerConvert.mid.Length; i++)
                        {
                            mids += innerConvert.mid[i];
                            if (i < innerConvert.mid.Length - 1)
                            {
                                mids += ",";
                            }
                        }
                        request.AddParameter("mid", mids);
                        request.AddParameter("type", innerConvert.type.ToString());
                        request.AddParameter("inbox", innerConvert.inbox.ToString());
                        if (innerConvert.isBase62)
                        {
                            request.AddParameter("isBase62", "1");
                        }
                        else
                        {
                            request.AddParameter("isBase62", "0");
                        }
                        if (innerConvert.mid.Length > 1)
                        {
                            request.AddParameter("is_batch", "1");
                        }
                        else
                        {
                            request.AddParameter("is_batch", "0");
                        }
                    }
                    break;

                // Open-data lists that take only an optional count. Their signing was decided in
                // the ifAuth block above, from the command's token or the stored one.
                case NetDefine.ServiceType.FREE_LOOK_OPEN:
                    {
                        NetDefine.CoutParam count = null;
                        if (data is NetDefine.CoutParam)
                        {
                            count = data as NetDefine.CoutParam;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }

                        request.Path = "/statuses/public_timeline" + dataTypePost;
                        request.Method = WebMethod.Get;

                        if (count._count.Length > 0)
                        {
                            request.AddParameter("count", count._count);
                        }
                    }
                    break;
                case NetDefine.ServiceType.DAILYHOT_REPOST_OPEN:
                    {
                        NetDefine.CoutParam count = null;
                        if (data is NetDefine.CoutParam)
                        {
                            count = data as NetDefine.CoutParam;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }

                        request.Path = "/statuses/hot/repost_daily" + dataTypePost;
                        request.Method = WebMethod.Get;

                        if (count._count.Length > 0)
                        {
                            request.AddParameter("count", count._count);
                        }
                    }
                    break;

                case NetDefine.ServiceType.DAILYHOT_COMMENT_OPEN:
                    {
                        NetDefine.CoutParam count = null;
                        if (data is NetDefine.CoutParam)
                        {
                            count = data as NetDefine.CoutParam;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/statuses/hot/comments_daily" + dataTypePost;
                        request.Method = WebMethod.Get;

                        if (count._count.Length > 0)
                        {
                            request.AddParameter("count", count._count);
                        }
                    }
                    break;

                case NetDefine.ServiceType.WEEKLYHOT_REPOST_OPEN:
                    {
                        NetDefine.CoutParam count = null;
                        if (data is NetDefine.CoutParam)
                        {
                            count = data as NetDefine.CoutParam;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/statuses/hot/repost_weekly" + dataTypePost;
                        request.Method = WebMethod.Get;

                        if (count._count.Length > 0)
                        {
                            request.AddParameter("count", count._count);
                        }
                    }
                    break;

                case NetDefine.ServiceType.WEEKLYHOT_COMMENT_OPEN:
                    {
                        NetDefine.CoutParam count = null;
                        if (data is NetDefine.CoutParam)
                        {
                            count = data as NetDefine.CoutParam;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/statuses/hot/comments_weekly" + dataTypePost;
                        request.Method = WebMethod.Get;

                        if (count._count.Length > 0)
                        {
                            request.AddParameter("count", count._count);
                        }
                    }
                    break;
                // Trend lists need no command fields, and base_app is fixed at "0". data may be
                // null here because only the authentication step reads it.
                case NetDefine.ServiceType.HOURLYHOT_TRENDS_OPEN:
                    request.Path = "/trends/hourly" + dataTypePost;
                    request.Method = WebMethod.Get;
                    request.AddParameter("base_app", "0");
                    break;
                case NetDefine.ServiceType.DAILYHOT_TRENDS_OPEN:
                    request.Path = "/trends/daily" + dataTypePost;
                    request.Method = WebMethod.Get;
                    request.AddParameter("base_app", "0");
                    break;
                case NetDefine.ServiceType.WEEKLYHOT_TRENDS_OPEN:
                    request.Path = "/trends/weekly" + dataTypePost;
                    request.Method = WebMethod.Get;
                    request.AddParameter("base_app", "0");
                    break;

                // Each long URL becomes its own url_long parameter, so three URLs give three
                // parameters with the same name. A null list is reported.
                case NetDefine.ServiceType.URL_L_TO_S:
                    {
                        NetDefine.UrlConvert urlConvert = null;
                        if (data is NetDefine.UrlConvert)
                        {
                            urlConvert = data as NetDefine.UrlConvert;
                        }
                        else
                        {
                            sendException("param data type error.");
                            return null;
                        }

                        request.Path = "/short_url/shorten" + dataTypePost;
                        request.Method = WebMethod.Get;
                        if (urlConvert.longUrls == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        for (int i = 0; i < urlConvert.longUrls.Length; i++)
                        {
                            request.AddParameter("url_long", urlConvert.longUrls[i]);
                        }
                    }
                    break;
                #region Group Deal
                // The current user id is placed in the path; for example, user 100 with JSON gives
                // /100/lists.json. listType is always sent as its ToString value.
                case NetDefine.ServiceType.GROUP_LIST:
                    {
                        NetDefine.GroupList groupList = data as NetDefine.GroupList;
                        if (groupList == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        string userId = DataMgr.getInstance().CurrentUserID;
                        if (string.IsNullOrEmpty(userId))
                        {
                            sendException("user id is null.");
                            Logger.Warn("userId should not be null");
                            return null;
                        }
                        request.Path = string.Format("/{0}/lists{1}", userId, dataTypePost);
                        request.Method = WebMethod.Get;

                        if (groupList._cursor.Length > 0)
                        {
                            request.AddParameter("cursor", groupList._cursor);
                        }

                        request.AddParameter("listType", groupList._listType.ToString());
                    }
                    break;
                // Both the current user id and the group id from _id go into the path, for example
                // /100/lists/7/statuses.json. _count is sent as per_page, feature is always sent,
                // and a wrong command type returns null silently.
                case NetDefine.ServiceType.GROUP_TIMElINE:
                    {
                        NetDefine.NormalMessages normalMsg = data as NetDefine.NormalMessages;
                        if (normalMsg == null)
                        {
                            return null;
                        }
                        string userId = DataMgr.getInstance().CurrentUserID;
                        if (string.IsNullOrEmpty(userId))
                        {
                            Logger.Warn("userId should not be null");
                            sendException("user id is null.");
                            return null;
                        }
                        // A missing group id is refused because it forms part of the path.
                        if (normalMsg._id.Length == 0)
                        {
                            Logger.Warn("group id should not be null.");
                            sendException("groupId length is zero.");
                            return null;
                        }
                        request.Path = string.Format("/{0}/lists/{1}/statuses{2}", userId, normalMsg._id, dataTypePost);
                        request.Method = WebMethod.Get;

                        if (normalMsg._sinceID.Length > 0)
                        {
                            request.AddParameter("since_id", normalMsg._sinceID);
                        }
                        if (normalMsg._maxID.Length > 0)
                        {
                            request.AddParameter("max_id", normalMsg._maxID);
                        }
                        if (normalMsg._count.Length > 0)
                        {
                            request.AddParameter("per_page", normalMsg._count);
                        }
                        if (normalMsg._page.Length > 0)
                        {
                            request.AddParameter("page", normalMsg._page);
                        }

                        request.AddParameter("feature", normalMsg._feature.ToString());
                    }
                    break;
                #endregion

                #region Topic
                // Lists a user's trends, with optional user_id, page and count.
                case NetDefine.ServiceType.GET_TRENDS:
                    {
                        NetDefine.GetTrends getTrendCmd = data as NetDefine.GetTrends;
                        if (getTrendCmd == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/trends" + dataTypePost;
                        request.Method = WebMethod.Get;
                        if (getTrendCmd._user_id.Length > 0)
                        {
                            request.AddParameter("user_id", getTrendCmd._user_id);
                        }
                        if (getTrendCmd._page.Length > 0)
                        {
                            request.AddParameter("page", getTrendCmd._page);
                        }
                        if (getTrendCmd._count.Length > 0)
                        {
                            request.AddParameter("count", getTrendCmd._count);
                        }
                    }
                    break;
                case NetDefine.ServiceType.FOLLOW_TREND:
                    {
                        NetDefine.FollowTrend followTrendCmd = data as NetDefine.FollowTrend;
                        if (followTrendCmd == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/trends/follow" + dataTypePost;
                        request.Method = WebMethod.Post;
                        if (followTrendCmd._trendName.Length > 0)
                        {
                            request.AddParameter("trend_name", followTrendCmd._trendName);
                        }
                    }
                    break;
                // Unfollowing a trend uses the HTTP DELETE method, the only case here that does.
                case NetDefine.ServiceType.DESTORY_TRENDS:
                    {
                        NetDefine.DestoryTrend destoryTrendCmd = data as NetDefine.DestoryTrend;
                        if (destoryTrendCmd == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Path = "/trends/destroy" + dataTypePost;
                        request.Method = WebMethod.Delete;
                        if (destoryTrendCmd._trendId.Length > 0)
                        {
                            request.AddParameter("trend_id", destoryTrendCmd._trendId);
                        }
                    }
                    break;
                #endregion

                #region Emation
                // Needs no command fields; data is read only by the authentication step.
                case NetDefine.ServiceType.GET_EMOTIONS:
                    {
                        request.Path = "/emotions" + dataTypePost;
                        request.Method = WebMethod.Get;
                    }
                    break;
                #endregion

                #region Push
                // PUSH_CHECK may be sent without a PushCmd, while the other two require one. The
                // path has no format extension, devicetype is fixed, and NetRequest sends these to
                // the push host.
                case NetDefine.ServiceType.PUSH_INSTALL:
                case NetDefine.ServiceType.PUSH_CHANGE:
                case NetDefine.ServiceType.PUSH_CHECK:
                    {
                        NetDefine.PushCmd pushCmd = data as NetDefine.PushCmd;
                        if (NetDefine.ServiceType.PUSH_CHECK != type && pushCmd == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        if (NetDefine.ServiceType.PUSH_INSTALL == type)
                        {
                            request.Path = "/proxy/push/wp7/install";
                        }
                        else if (NetDefine.ServiceType.PUSH_CHANGE == type)
                        {
                            request.Path = "/proxy/push/wp7/change";
                        }
                        else
                        {
                            request.Path = "/proxy/push/wp7/check";
                        }
                        request.Method = WebMethod.Get;

                        request.AddParameter("devicetype", "wp7");
                        // The current user id and app key travel as headers, not parameters, so
                        // neither appears in the parameter log.
                        string _userID = DataMgr.getInstance().CurrentUserID;
                        request.AddHeader("cuid", _userID);
                        request.AddHeader("appkey", ServiceData.AppKey);
                        // The device URI, switch and the st/et time window are each optional and
                        // come only from a PushCmd.
                        if (pushCmd != null)
                        {
                            if (!string.IsNullOrEmpty(pushCmd._uri))
                            {
                                request.AddParameter("deviceid", pushCmd._uri);
                            }
                            if (!string.IsNullOrEmpty(pushCmd._switch))
                            {
                                request.AddParameter("switch", pushCmd._switch);
                            }

                            if (!string.IsNullOrEmpty(pushCmd.startTime))
                            {
                                request.AddParameter("st", pushCmd.startTime);
                            }
                            if (!string.IsNullOrEmpty(pushCmd.endTime))
                            {
                                request.AddParameter("et", pushCmd.endTime);
                            }
                        }
                    }
                    break;
                #endregion
                #region Find Friends

                    // Maps the category enum to its wire name. For example, Finace sends
                    // "finance", and any value not listed sends "default".
                    case NetDefine.ServiceType.HOT_USER:
                    {
                        NetDefine.HotUserCmd hotUser = data as NetDefine.HotUserCmd;
                        if (hotUser == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }

                        request.Path = "/users/hot" + dataTypePost;

                        request.Method = WebMethod.Get;
                            if (NetDefine.EUserCategory.Ent == hotUser.category)
                            {
                                request.AddParameter("category", "ent");
                            }
                           else if (NetDefine.EUserCategory.HK_Famous == hotUser.category)
                            {
                                 request.AddParameter("category", "hk_famous");
                            }
                           else if (NetDefine.EUserCategory.Model == hotUser.category)
                            {
                                 request.AddParameter("category", "model");
                            }
                            else if (NetDefine.EUserCategory.Cooking == hotUser.category)
                            {
                                 request.AddParameter("category", "cooking");
                            }
           
                            else if (NetDefine.EUserCategory.Sport == hotUser.category)
                            {
                                 request.AddParameter("category", "sport");
                            }
                            else if (NetDefine.EUserCategory.Finace == hotUser.category)
                            {
                                 request.AddParameter("category", "finance");
                            }
                            else if (NetDefine.EUserCategory.Tech == hotUser.category)
                            {
                                 request.AddParameter("category", "tech");
                            }
                           else if (NetDefine.EUserCategory.Singer == hotUser.category)
                            {
                                 request.AddParameter("category", "singer");
                            }
                           else if (NetDefine.EUserCategory.Writer == hotUser.category)
                            {
                                 request.AddParameter("category", "writer");
                            }
                           else if (NetDefine.EUserCategory.Moderator == hotUser.category)
                            {
                                 request.AddParameter("category", "moderator");
                            }
                           else if (NetDefine.EUserCategory.Medium == hotUser.category)
                            {
                                 request.AddParameter("category", "medium");
                            }
                           else if (NetDefine.EUserCategory.Stockplayer == hotUser.category)
                            {
                                 request.AddParameter("category", "stockplayer");
                            }
                            else
                            {
                                 request.AddParameter("category", "default");
                            }
                    }
                    break;
                #endregion
                // Builds the same eight-character s value as GetSValue, written out inline. Only
                // action 0 fills deals, as a JSON array with one add entry; for example, name Work
                // gives [{"act":"add","name":"Work"}]. Any other action sends deals as an empty
                // string.
                case NetDefine.ServiceType.EDIT_GROUP:
                    {
                        request.Method = WebMethod.Get;
                        request.Path = "/interface/f/ttt/v3/attgroup.php";

                        NetDefine.CreateGroupCmd editGroupCmd = data as NetDefine.CreateGroupCmd;
                        if (editGroupCmd == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        string _userID = DataMgr.getInstance().CurrentUserID;
                        if (_userID.Length == 0)
                        {
                            sendException("userID is null.");
                            return null;
                        }
                        string S = MD5.GetMd5String(_userID + ServiceData.MD5Key);
                        char[] c = new char[]
            {
                S[1],
                S[5],
                S[2],
                S[10],
                S[17],
                S[9],
                S[25],
                S[27]
            };
                        request.AddParameter("c", ServiceData.ClientName);
                        string SResult = new string(c);
                        SResult = SResult.ToLower();
                        request.AddParameter("s", SResult);

                        string gsid = DataMgr.getInstance().CurrentGSID;
                        if (gsid.Length == 0)
                        {
                            sendException("_gsid is null or _portraitPath is empty.");
                            return null;
                        }
                        request.AddParameter("gsid", gsid);

                        string actionParam = "";
                        if (editGroupCmd.action == 0)
                        {
                            actionParam = "[{\"act\":\"add\",\"name\":\"" + editGroupCmd.name + "\"}]";
                        }
                        request.AddParameter("act", "groupdeal");
                        request.AddField("deals", actionParam);
                    }
                    break;
                    
                #region QueryID
                    // A single id is sent as is with is_batch=0, while several are joined with
                    // commas and sent with is_batch=1. With a null or empty id list no id
                    // parameter is sent, but type still is.
                    case NetDefine.ServiceType.QUERY_MID:
                    {
                        NetDefine.QueryMid queryMid = data as NetDefine.QueryMid;
                        if (queryMid == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Method = WebMethod.Get;
                        request.Path = "/querymid" + dataTypePost;
                        if (queryMid._ids != null && queryMid._ids.Length > 0)
                        {
                            string idsStr = "";
                            if (queryMid._ids.Length == 1)
                            {
                                idsStr = queryMid._ids[0];
                                request.AddParameter("is_batch", "0");
                            }
                            else
                            {
                                request.AddParameter("is_batch", "1");
                                for (int i = 0; i < queryMid._ids.Length; i++)
                                {
                                    idsStr += queryMid._ids[i];
                                    if (i != queryMid._ids.Length - 1)
                                    {
                                        idsStr += ",";
                                    }
                                }
                            }
                            request.AddParameter("id", idsStr);
                        }
                        request.AddParameter("type", queryMid._type);
                    }
                    break;
                #endregion

                #region WeiPanUpload
                // UPLOAD_INIT sends file name, size and receiver as query parameters, each only
                // when non-empty, and asks for on_duplicate=overwrite. UPLOAD_WHOLE below asks for
                // rename instead.
                case NetDefine.ServiceType.UPLOAD_INIT:
                    {
                        NetDefine.WeiPanUpload weipanUpload = data as NetDefine.WeiPanUpload;
                        if (weipanUpload == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Method = WebMethod.Get;
                        request.Path = "/file/file_new/upload_init";
                        if (!string.IsNullOrEmpty(weipanUpload._fileName))
                        {
                            request.AddParameter("file_name", weipanUpload._fileName);
                        }
                        if (!string.IsNullOrEmpty(weipanUpload._size))
                        {
                            request.AddParameter("size", weipanUpload._size);
                        }
                        if (!string.IsNullOrEmpty(weipanUpload._receiver_uid))
                        {
                            request.AddParameter("receiver_uid", weipanUpload._receiver_uid);
                        }
                        request.AddParameter("on_duplicate", "overwrite");
                    }
                    break;
                // Multipart chunk: md5 and upload_key are sent when present, part_number always,
                // and the data file comes from _stream under _fileName. When _ifMerge is set,
                // merge=yes is added before the file, and parts and file_md5 after it.
                case NetDefine.ServiceType.UPLOAD_CHUNK:
                    {
                        NetDefine.WeiPanUpload weipanUpload = data as NetDefine.WeiPanUpload;
                        if (weipanUpload == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Method = WebMethod.Post;
                        request.Path = "/file/file_new/upload_chunk";

                        if (!string.IsNullOrEmpty(weipanUpload._md5))
                        {
                            request.AddField("md5",weipanUpload._md5);
                        }
                        if (!string.IsNullOrEmpty(weipanUpload._uploadKey))
                        {
                            request.AddField("upload_key", weipanUpload._uploadKey);
                        }

                        request.AddField("part_number", weipanUpload._partNum.ToString());
                        if (weipanUpload._ifMerge)
                        {
                            request.AddField("merge", "yes");
                        }

                        // The chunk body comes from the caller's _stream. This method neither
                        // opens nor closes it.
                        request.AddFile("data", weipanUpload._fileName, weipanUpload._stream);
                        if (weipanUpload._ifMerge)
                        {
                            if (!string.IsNullOrEmpty(weipanUpload._parts))
                            {
                                request.AddField("parts", weipanUpload._parts);
                            }
                            if (!string.IsNullOrEmpty(weipanUpload._fileMd5))
                            {
                                request.AddField("file_md5", weipanUpload._fileMd5);
                            }
                        }
                        
                    }
                    break;
                // The merge request sends upload_key, parts and file_md5 as query parameters by
                // GET, each only when non-empty.
                case NetDefine.ServiceType.UPLOAD_MERGE:
                    {
                        NetDefine.WeiPanUpload weipanUpload = data as NetDefine.WeiPanUpload;
                        if (weipanUpload == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Method = WebMethod.Get;
                        request.Path = "/file/file_new/upload_merge";

                        if (!string.IsNullOrEmpty(weipanUpload._uploadKey))
                        {
                            request.AddParameter("upload_key", weipanUpload._uploadKey);
                        }
                        if (!string.IsNullOrEmpty(weipanUpload._parts))
                        {
                            request.AddParameter("parts", weipanUpload._parts);
                        }
                        if (!string.IsNullOrEmpty(weipanUpload._fileMd5))
                        {
                            request.AddParameter("file_md5", weipanUpload._fileMd5);
                        }
                    }
                    break;
                // Single-request upload. The file is attached only when _stream is non-null, so a
                // null stream sends the form fields without data. The whole-file digest goes in as
                // md5.
                case NetDefine.ServiceType.UPLOAD_WHOLE:
                    {
                        NetDefine.WeiPanUpload weipanUpload = data as NetDefine.WeiPanUpload;
                        if (weipanUpload == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Method = WebMethod.Post;
                        request.Path = "/file/file_new/upload_whole";

                        if (!string.IsNullOrEmpty(weipanUpload._fileName))
                        {
                            request.AddField("file_name", weipanUpload._fileName);
                        }
                        request.AddField("on_duplicate", "rename");
                        if (!string.IsNullOrEmpty(weipanUpload._receiver_uid))
                        {
                            request.AddField("receiver_uid", weipanUpload._receiver_uid);
                        }
                        if (!string.IsNullOrEmpty(weipanUpload._fileMd5))
                        {
                            request.AddField("md5", weipanUpload._fileMd5);
                        }
                        if (weipanUpload._stream != null)
                        {
                            request.AddFile("data", weipanUpload._fileName, weipanUpload._stream);
                        }
                    }
                    break;

                // Looks up attachment info by fid, with go fixed at "0". The path carries its own
                // version prefix and no format extension.
                case NetDefine.ServiceType.GET_ATTACHMENT_URL:
                    {
                        NetDefine.WeiPanGetUrl infoUrl = data as NetDefine.WeiPanGetUrl;
                        if (infoUrl == null)
                        {
                            sendException("param data type error.");
                            return null;
                        }
                        request.Method = WebMethod.Get;
                        request.Path = "/2/file/attachment/info";
                        if (!string.IsNullOrEmpty(infoUrl.fID))
                        {
                            request.AddParameter("fid", infoUrl.fID);
                        }
                        request.AddParameter("go", "0");
                    }
                    break;
                #endregion

                // Any type without a case is reported as invalid and produces no request.
                default:
                    sendException("Invaild type");
                    return null;
            }
            // Types from 2000 up get client identification. GET_VERSION gets only fromForVersion
            // as from, while every other such type gets ServiceData.From, wm, and imei when the
            // device digest is non-empty. All of them get ua.
            if ((int)type >= 2000)
            {
                if (type == NetDefine.ServiceType.GET_VERSION)
                {
                    request.AddParameter("from", fromForVersion);
                }
                else
                {
                    request.AddParameter("from", ServiceData.From);
                    request.AddParameter("wm", ServiceData.WMValue);
                    // Reading DeviceMd5UniqueId here computes and caches the device digest on its
                    // first use.
                    if (!string.IsNullOrEmpty(DeviceMd5UniqueId))
                    {
                        request.AddParameter("imei", DeviceMd5UniqueId);
                    }
                }
                request.AddParameter("ua", UAValue);
            }
            // Every request carries currTime from DateTime.Now.ToString(), so its text follows the
            // device's current culture and local time.
            request.AddParameter("currTime", System.DateTime.Now.ToString());

            //log
            if (NetDefine.ServiceType.COMMENT_FOWARD_COUNT != type)
            {
                // Logs parameter names and values, skipping COMMENT_FOWARD_COUNT entirely. For all
                // other types it skips the source, c, s, p and gsid values, which keeps the app
                // key, signature, encrypted password and gsid out of the log. A request with no
                // parameters logs a fixed marker instead.
                StringBuilder paramB = new StringBuilder();
                paramB.Append(string.Format("Request ServerID:{0},Param:", type));
                WebParameterCollection parameters = request.Parameters;
                if (parameters != null && parameters.Count > 0)
                {
                    foreach (var item in parameters)
                    {
                        if (item.Name == "source" || item.Name == "c" || item.Name == "s" || item.Name == "p" || item.Name == "gsid")
                        {
                            continue;
                        }
                        paramB.Append(string.Format("{0}={1} ", item.Name, item.Value));
                    }
                }
                else
                {
                    paramB.Append("无");
                }
                Logger.Info(paramB.ToString());
            }
            
            return request;
        }
        #endregion
        #region MemberFun
        /// <summary>
        /// Forwards a client's file progress to FileProgress after a fixed 20 ms Thread.Sleep on
        /// the thread raising the event. With no subscriber it returns at once, without sleeping.
        /// </summary>
        public void ProgressNotify(object sender, FileProgressEventArgs e)
        {
            if (FileProgress != null)
            {
                Thread.Sleep(20);
                FileProgress(sender, e);
            }
        }
        /// <summary>
        /// A public delegate field rather than an event, so any holder can replace or invoke it.
        /// ProgressNotify is the only caller in this class.
        /// </summary>
        public EventHandler<FileProgressEventArgs> FileProgress;
      
        #endregion

        #region Utilities
        /// <summary>
        /// Splits BATCH_DELETE_DIRECT_MESSAGE into requests of at most twenty ids; every other type
        /// returns true without sending anything. Before each request, insideCallBack is replaced
        /// with a handler that ignores its arguments, so any handler installed earlier is gone.
        /// Returns false only for a wrong command type or a null id array.
        /// </summary>
        public bool GeniusRequest(NetDefine.ServiceType type, NetDefine.CmdBase data)
        {
            switch (type)
            {
                case NetDefine.ServiceType.BATCH_DELETE_DIRECT_MESSAGE:
                    {
                        NetDefine.BatchCmd bCmd = null;
                        if (data is NetDefine.BatchCmd)
                        {
                            bCmd = data as NetDefine.BatchCmd;
                        }
                        else
                        {
                            return false;
                        }

                        if (bCmd.idsArray == null)
                        {
                            return false;
                        }

                        // Fewer than twenty ids go out in one request. This includes an empty
                        // array, which sends an empty ids value.
                        if (bCmd.idsArray.Length < 20)
                        {
                            insideCallBack = (_, _, _, _) => { };

                            NetDefine.BatchCmd cmd = new NetDefine.BatchCmd();
                            cmd.idsArray = bCmd.idsArray;

                            NetRequest(type, cmd);
                        }
                        else
                        {
                            // With twenty or more ids, batchIds fills until it holds twenty or the
                            // input ends, is trimmed to count + 1 entries and sent, then restarts.
                            // For example, 45 ids send chunks of 20, 20 and 5, and exactly 20 ids
                            // send one request.
                            string[] batchIds = new string[20];
                            int count = 0;
                            for (int i = 0; i < bCmd.idsArray.Length; i++)
                            {
                                batchIds[count] = bCmd.idsArray[i];
                                if (count == 20 - 1 || i == bCmd.idsArray.Length - 1)
                                {
                                    insideCallBack = (_, _, _, _) => { };

                                    NetDefine.BatchCmd cmd = new NetDefine.BatchCmd();
                                    // The trim matters for the last, partial chunk. Without it,
                                    // the unused null slots would be joined into the ids string as
                                    // empty entries between commas.
                                    Array.Resize(ref batchIds, count + 1);
                                    cmd.idsArray = batchIds;

                                    NetRequest(type, cmd);
                                    count = 0;
                                    // A fresh buffer is needed because the array just sent now
                                    // belongs to that command.
                                    batchIds = new string[20];
                                }
                                else
                                {
                                    count++;
                                }
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
            return true;
        }

        #region Login

        /// <summary>
        /// Result callback for the login chain: a success flag, an error code ("0" on success) and
        /// a message.
        /// </summary>
        public delegate void XAuthCallBack(bool isSucess, string errCode, string errorMessage);
        /*
         * XAuth登录
         * 
         * ifSave 是否缓存帐号
         * 
         * */
        public void XAuthLogin(string userName, string passWord, bool ifSave, XAuthCallBack callBack)
        {
            // Exchanges user name and password for an OAuth 1.0 token pair at /oauth/access_token
            // and stores the user with AutoSave taken from ifSave. It then runs AuthInnerLogin
            // and, only if that succeeds, AuthVerify. callBack receives the result of whichever
            // step ends the chain.
            OAuthCredentials xauthCredential = new OAuthCredentials
            {
                Type = OAuthType.ClientAuthentication,
                SignatureMethod = OAuthSignatureMethod.HmacSha1,
                ParameterHandling = OAuthParameterHandling.HttpAuthorizationHeader,
                ConsumerKey = ServiceData.AppKey,
                ConsumerSecret = ServiceData.AppSecret,
                ClientUsername = userName,
                ClientPassword = passWord,
            };

            // A dedicated client that is not recorded in ctlNetStop, so NetStopRequest cannot
            // cancel the login. It always uses https, whatever ifOAuth2 is set to.
            RestClient reqClient = new RestClient
            {
                Authority = "https" + publicApiUrl,
                Credentials = xauthCredential,
                HasElevatedPermissions = true
            };

            RestRequest request = new RestRequest
            {
                Path = "/oauth/access_token",
                Method = WebMethod.Post
            };

            reqClient.BeginRequest(request, (req, resp, userState) =>
            {
                #region 调用XAuth成功
                // UnKnowException is reported as code "005" with a fixed message, before any
                // content is read.
                if (resp.UnKnowException != null)
                {
                    string errCode = "005";
                    callBack(false, errCode, "无网络.");

                    return;
                }
                // On InnerException, the code stays "005" when there is no content. Otherwise the
                // URL-decoded content's error value is cut at the first colon and kept only if it
                // equals 40309 or 40313; any other value becomes "004". For example, error=40309:x
                // gives "40309", and error=12345:x gives "004".
                if (resp.InnerException != null)
                {
                    string errCode = "005";
                    if (!string.IsNullOrEmpty(resp.Content))
                    {
                        string decodedContent = System.Net.HttpUtility.UrlDecode(resp.Content);
                        errCode = GetQueryParameter(decodedContent, "error");

                        int index = errCode.IndexOf(":");
                        if (-1 != index)
                        {
                            errCode = errCode.Substring(0, index);
                        }
                        if ("40309" != errCode && "40313" != errCode)
                        {
                            errCode = "004";
                        }
                    }

                    callBack(false, errCode, "登录失败.");
                    return;
                }
                // The token pair and user id are read from the raw content, while the error path
                // below decodes the content first.
                string requestAccessToken = GetQueryParameter(resp.Content, "oauth_token");
                string requestAccessTokenSecret = GetQueryParameter(resp.Content, "oauth_token_secret");

                string userID = GetQueryParameter(resp.Content, "user_id");
                // A missing token or secret counts as failure even without an exception. The error
                // value is cut at the colon and falls back to "004" when empty, and error_CN
                // supplies the message, which is empty when absent.
                if (requestAccessToken.Length == 0 || requestAccessTokenSecret.Length == 0)
                {
                    string decodedContent = System.Net.HttpUtility.UrlDecode(resp.Content);
                    string errCode = GetQueryParameter(decodedContent, "error");
                    int index = errCode.IndexOf(":");
                    if (index != -1)
                    {
                        errCode = errCode.Remove(index);
                    }

                    string errorMessage = GetQueryParameter(decodedContent, "error_CN");
                    if (string.IsNullOrEmpty(errCode))
                    {
                        errCode = "004";
                    }
                    Logger.Warn(string.Format("Xauth False.errcode:{0},message:{1}", errCode, errorMessage));
                    callBack(false, errCode, errorMessage);
                    return;
                }
                else
                {
                    // The user and its token pair are stored before the inner login and
                    // verification requests are sent.
                    JUser user = new JUser();
                    user.LID = userName;
                    user.AutoSave = ifSave;
                    user.Id = userID;
                    user.accessToken = requestAccessToken;
                    user.accessTokenSecrect = requestAccessTokenSecret;
                    if (user != null)
                    {
                        DataMgr.getInstance().SaveJsonLoginUser(user, false);
                    }

                    // Continuation for AuthInnerLogin. On success, AuthVerify installs its own
                    // insideCallBack and sends VERIFY_CREDENTIALS. Any inner-login failure is
                    // reported as "002", whatever code the inner call returned.
                    XAuthCallBack _xauthBack = (innerSuccess, innerErrCode, innerErrorMessage) =>
                    {
                        if (innerSuccess)
                        {
                            AuthVerify((verifySuccess, verifyErrCode, verifyErrorMessage) =>
                            {
                                if (!verifySuccess)
                                {
                                    Logger.Warn("AuthVerify Failed.");
                                    callBack(verifySuccess, verifyErrCode, verifyErrorMessage);
                                }
                                else
                                {
                                    Logger.Info("XAuth All Done.");
                                    callBack(true, "0", "XAuth登录成功");
                                }
                            });
                        }
                        else
                        {
                            Logger.Warn("AuthInnerLogin Failed.");
                            callBack(false, "002", "内部登录时错误");
                        }
                    };
                    // AuthInnerLogin replaces insideCallBack, so this call must come after the
                    // continuation above is built. AuthVerify replaces the handler again only from
                    // inside that continuation.
                    AuthInnerLogin(userName, passWord, _xauthBack);
                }
                #endregion
            });
        }

        /*
         * 核实身份
         * 
         * callBack true代表成功
         * */
        public void AuthVerify(XAuthCallBack callBack)
        {
            // Installs the VERIFY_CREDENTIALS handler before sending the request with null data as
            // JSON, so the stored token pair signs it. A failure carrying an ErrorRes is passed
            // through, while a failure carrying anything else returns without calling callBack. A
            // success whose response is not a JUser reports "003".
            insideCallBack = (type, success, response, state) =>
            {
                if (success != true)
                {
                    NetDefine.ErrorRes errorRes = response as NetDefine.ErrorRes;
                    if (errorRes != null)
                    {
                        callBack(false, errorRes.ErrCode, errorRes.ErrInfo);
                    }
                    return;
                }
                JUser user = response as JUser;
                if (user == null)
                {
                    SinaBase.Logger.Warn("Login False,When Get UserInfo.");
                    callBack(false, "003", "登录失败!");
                    return;
                }

                // The user returned by the server lacks local login data. LID, token and secret
                // are copied from the stored OpenUser of the current user name whenever they are
                // non-empty, and AutoSave is always copied.
                DataMgr dataMgr = DataMgr.getInstance();
                string currUserName = dataMgr.CurrentUsername;
                JUser orgUser = dataMgr.GetJsonUserInfo(currUserName).OpenUser;

                Logger.Info(user.ScreenName);
                if (orgUser.LID.Length > 0)
                {
                    user.LID = orgUser.LID;
                }
                if (orgUser.accessToken.Length > 0)
                {
                    user.accessToken = orgUser.accessToken;
                }
                if (orgUser.accessTokenSecrect.Length > 0)
                {
                    user.accessTokenSecrect = orgUser.accessTokenSecrect;
                }
                user.AutoSave = orgUser.AutoSave;
                
                // Clears the cached MESSAGE_CONTACT_USERS data before the verified user is saved.
                DataMgr.getInstance().DeleteCaches(NetDefine.ServiceType.MESSAGE_CONTACT_USERS, "");

                if (user != null)
                {
                    DataMgr.getInstance().SaveJsonLoginUser(user, false);
                }
                // callBack runs before SaveJsonAccount, so the caller learns of success before the
                // account data is written.
                callBack(true, "0", "核实用户信息成功");

                DataMgr.getInstance().SaveJsonAccount();
            };

            NetRequest(NetDefine.ServiceType.VERIFY_CREDENTIALS, null, NetDefine.DataType.JSON);
        }

        /*
         * 内部登录
         * */
        private void AuthInnerLogin(string userName, string password, XAuthCallBack callBack)
        {
            // Sends INN_LOGIN with the plain password, which ConfigureRequest hashes into s and
            // encrypts into p. The handler converts a ResInnerUser, tagged with the login name as
            // LID, into an InnerUser and saves it. A success carrying any other response type
            // calls nothing back, and failures pass on the ErrorRes code or "-1".
            NetDefine.InnerLogin inLogin = new NetDefine.InnerLogin()
            {
                _userName = userName,
                _passWord = password
            };

            insideCallBack = (type, success, response, state) =>
            {
                if (success)
                {
                    NetDefine.ResInnerUser res = response as NetDefine.ResInnerUser;
                    if (res != null)
                    {
                        
                        res.LID = userName;
                        NetDefine.InnerUser user = res.ConverToInnerUser();
                        
                        DataMgr.getInstance().SaveJsonLoginUser(user, false);
                        
                        Logger.Info("Login Sucess.");
                        callBack(true, "0", "登录成功!");
                        
                        return;
                    }
                }
                else
                {
                    NetDefine.ErrorRes errRes = response as NetDefine.ErrorRes;
                    if (errRes != null)
                    {
                        callBack(false, errRes.ErrCode, errRes.ErrInfo);
                        return;
                    }
                    else
                    {
                        callBack(false, "-1", "内部登录位置错误");
                    }
                }
            };

            // The handler above is already in place, so a synchronous rejection from
            // ConfigureRequest reaches it as an ErrorRes.
            NetRequest(NetDefine.ServiceType.INN_LOGIN, inLogin);
        }
        #endregion

        #region Active

        /*
         * 用户激活，参数分别为用户名，密码，昵称及性别
         */
        public void UserActivate(string userName, string Password, string nickName, string sex, XAuthCallBack callBack)
        {

            // Activation is two requests: INN_LOGIN to obtain Uid and Gsid, then MODIFY_USERINFO
            // with those ids, the nickname, and sex sent as gender. callBack reports success only
            // when the modify reply's Result is "1".
            Logger.Info(string.Format("Active,UserName:{0}", userName));

            NetDefine.InnerLogin inLogin = new NetDefine.InnerLogin()
            {
                _userName = userName,
                _passWord = Password
            };

            // Captured by sendModifyUser as shared variables, so it uses the values the login
            // handler assigns later, not these initial empty strings.
            string userId = "";
            string gsid = "";
            Action sendModifyUser = () =>
            {
                // Only id, gsid, nick and gender are set. MODIFY_USERINFO prefers these ids over
                // DataMgr's because they are non-empty by the time this runs.
                NetDefine.ModifyUser modifyUser = new NetDefine.ModifyUser()
                {
                    _userId = userId,
                    _gsId = gsid,
                    _nick = nickName,
                    _gender = sex
                };

                // Failures here are read as InnErrorRes. ConfigureRequest's own rejections arrive
                // as ErrorRes and so fall through to code "-1". A success whose response is not a
                // ModifyUserInfo calls nothing back.
                insideCallBack = (type, success, response, state) =>
                {
                    if (!success)
                    {
                        NetDefine.InnErrorRes errRes = response as NetDefine.InnErrorRes;
                        if (errRes != null)
                        {
                            callBack(false, errRes.ErrNo, errRes.ErrMsg);
                            return;
                        }
                        else
                        {
                            callBack(false, "-1", "激活莫名失败");
                        }
                    }
                    else
                    {
                        NetDefine.ModifyUserInfo resInfo = response as NetDefine.ModifyUserInfo;
                        if (resInfo != null)
                        {
                            if ("1" == resInfo.Result)
                            {
                                callBack(true, "0", "成功");
                                return;
                            }
                            else
                            {
                                callBack(false, "-1", "失败");
                                return;
                            }
                        }
                    }
                };
                // The modify handler was installed just above, before this request starts,
                // replacing the login handler.
                this.NetRequest(NetDefine.ServiceType.MODIFY_USERINFO, modifyUser);
            };

            // Both ids were set to empty strings just above, so this branch always runs and
            // activation always begins with the login request.
            if (gsid.Length == 0 || userId.Length == 0)
            {
                insideCallBack = (type, success, response, state) =>
                {
                    if (success)
                    {
                        NetDefine.ResInnerUser res = response as NetDefine.ResInnerUser;
                        if (res != null)
                        {
                            // The ids from the login reply are written to the captured variables
                            // before sendModifyUser reads them.
                            userId = res.Uid;
                            gsid = res.Gsid;

                            sendModifyUser();
                            return;
                        }
                        else
                        {
                            callBack(false, "-1", "失败");
                            return;
                        }
                    }
                    else
                    {
                        callBack(false, "-1", "失败");
                    }
                };

                NetRequest(NetDefine.ServiceType.INN_LOGIN, inLogin);
            }           
        }
        #endregion

        /// <summary>
        /// Finds the first name=value pair in an &amp;-separated string. For example,
        /// oauth_token=abc&amp;user_id=42 with user_id gives "42". Returns an empty string when the
        /// name is absent. Matching is exact and case-sensitive, and no decoding is done here.
        /// </summary>
        protected static string GetQueryParameter(string input, string parameterName)
        {
            foreach (string item in input.Split('&'))
            {
                string[] parts = item.Split('=');
                if (parts[0] == parameterName)
                {
                    return parts[1];
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// True for the timeline and message-list types listed. IfMergeInside uses the same list
        /// except for DIRECT_MESSAGES and DIRECT_MESSAGES_SENT.
        /// </summary>
        private bool IfRefleshBySinceID(NetDefine.ServiceType type)
        {
            if (type == NetDefine.ServiceType.FRIENDS_TIMELINE || NetDefine.ServiceType.GROUP_TIMElINE == type
                || type == NetDefine.ServiceType.USER_TIMELINE || type == NetDefine.ServiceType.MENTIONS
                || type == NetDefine.ServiceType.COMMENTS_TIMELINE || type == NetDefine.ServiceType.COMMENTS_BYME
                || type == NetDefine.ServiceType.COMMENTS_TOME || type == NetDefine.ServiceType.DIRECT_MESSAGES
                || type == NetDefine.ServiceType.DIRECT_MESSAGES_SENT || type == NetDefine.ServiceType.REPOST_BY_ME
                || type == NetDefine.ServiceType.MESSAGES_WITH)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same list as IfRefleshBySinceID, except that the two direct-message list types return
        /// false here.
        /// </summary>
        private bool IfMergeInside(NetDefine.ServiceType type)
        {
            if (type == NetDefine.ServiceType.FRIENDS_TIMELINE || NetDefine.ServiceType.GROUP_TIMElINE == type
                || type == NetDefine.ServiceType.USER_TIMELINE || type == NetDefine.ServiceType.MENTIONS
                || type == NetDefine.ServiceType.COMMENTS_TIMELINE || type == NetDefine.ServiceType.COMMENTS_BYME
                || type == NetDefine.ServiceType.COMMENTS_TOME || type == NetDefine.ServiceType.REPOST_BY_ME
                || type == NetDefine.ServiceType.MESSAGES_WITH)
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}

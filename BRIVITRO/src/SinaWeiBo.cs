/*
 * Connects the app's sharing feature to Sina Weibo through the WeiboSdk library. It keeps bind and
 * login flags, OAuth tokens, the account name and the user id, and mirrors most of them into
 * IsolatedStorageSettings.ApplicationSettings as they change. Load restores stored values straight
 * into the fields, then VerProcess resets the account when no access token exists; Save writes
 * every field back. Login shows the login page with this object as the root DataContext. Reflesh,
 * Send and GetUserInfo issue asynchronous requests whose callbacks switch to the UI dispatcher
 * before updating properties or raising SendCompleted and GetUInfoCompleted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using WeiboSdk;
using TalbeVo;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;

namespace BRIVITRO
{
    /// <summary>
    /// Implements ShareInterface alongside INotifyPropertyChanged; only IsBind, IsLogin, Account
    /// and UId raise change notifications, while the token properties persist silently.
    /// </summary>
    public class SinaWeiBo: ShareInterface, INotifyPropertyChanged
    {
        //建议填写的键值名字前面加Service名字
        static readonly string m_sIsBingKey = "SinaIsBing";
        static readonly string m_sIsLoginKey = "SinaIsLogin";
        static readonly string m_sAccessTokenKey = "SinaAccessToken";
        static readonly string m_sAccessTokenSecretKey = "SinaAccessTokenSecret";
        static readonly string m_sRefleshTokenKey = "SinaRefleshToken";
        /// <summary>
        /// Each key's text is used exactly as written, including any trailing characters, by Save,
        /// Load, the setters and clear, so changing it orphans values already stored under the old
        /// key.
        /// </summary>
        static readonly string m_sAccountKey = "SinaAccount ";
        static readonly string m_sSinaUIdKey = "SinaUID ";
        bool m_bIsBind;
        bool m_bIsLogin;
        string m_sAccessToken = "";
        string m_sAccessTokenSecret = "";
        string m_sRefleshToken = "";
        string m_sDescription = "新浪微博";
        string m_sAccount = "点击绑定帐号";
        /// <summary>
        /// The placeholder shown when no account is bound; Reset restores Account to it.
        /// </summary>
        string m_sDefaultAccount = "点击绑定帐号";
        string m_sUId = "";
        /// <summary>
        /// One engine instance serves both Send and GetUserInfo requests.
        /// </summary>
        SdkNetEngine m_NetEngine = new SdkNetEngine();

        /// <summary>
        /// Writes static SDK settings, so each new instance overwrites the auth mode and app
        /// credentials that are shared process-wide.
        /// </summary>
        public SinaWeiBo() 
        {
            SdkNetEngine.AuthOption = EumAuth.kWeiboOAuth2;
            TalbeVo.ServiceData.AppKey = "YOUR_SINA_APP_KEY";
            TalbeVo.ServiceData.AppSecret = "YOUR_SINA_APP_SECRET";
        }
        //是否已绑定帐号
        public bool IsBind
        {
            get { return m_bIsBind; }
            set
            {
                if (value != m_bIsBind)
                {
                    m_bIsBind = value;
                    // Stored as the text from bool.ToString, which Load reads back with
                    // Boolean.Parse.
                    IsolatedStorageSettings.ApplicationSettings[m_sIsBingKey] = m_bIsBind.ToString();
                    NotifyPropertyChanged("IsBind");
                }
            }
        }
        //是否已登录
        public bool IsLogin
        {
            get { return m_bIsLogin; }
            set
            {
                if (value != m_bIsLogin)
                {
                    m_bIsLogin = value;
                    // Only a true value is persisted. Setting false calls clear(), which removes
                    // the stored bind, login, token, secret, refresh token and account keys but
                    // leaves the UId key.
                    if (m_bIsLogin)
                    {
                        IsolatedStorageSettings.ApplicationSettings[m_sIsLoginKey] = m_bIsLogin.ToString();
                    }
                    else
                    {
                        clear();
                    }

                    NotifyPropertyChanged("IsLogin");
                }
            }
        }
        //登录凭证
        public string AccessToken
        {
            get { return m_sAccessToken; }
            set
            {
                // Persisted on change but raises no PropertyChanged, so views bound to the token
                // are not refreshed.
                if (value != m_sAccessToken)
                {
                    m_sAccessToken = value;
                    IsolatedStorageSettings.ApplicationSettings[m_sAccessTokenKey] = m_sAccessToken;
                }
            }
        }
        //凭证的秘钥
        public string AccessTokenSecret
        {
            get { return m_sAccessTokenSecret; }
            set
            {
                if (value != m_sAccessTokenSecret)
                {
                    m_sAccessTokenSecret = value;
                    IsolatedStorageSettings.ApplicationSettings[m_sAccessTokenSecretKey] = m_sAccessTokenSecret;
                }
            }
        }
        //重新获取验证时用到的token
        public string RefleshToken
        {
            get { return m_sRefleshToken; }
            set
            {
                if (value != m_sRefleshToken)
                {
                    m_sRefleshToken = value;
                    IsolatedStorageSettings.ApplicationSettings[m_sRefleshTokenKey] = m_sRefleshToken;
                }
            }
        }
        //描述平台
        public string Description
        {
            get { return m_sDescription; }
            set
            {
                // Not persisted, not notified and not part of Save or Load.
                m_sDescription = value;
            }
        }
        //帐号
        public string Account
        {
            get { return m_sAccount; }
            set
            {
                if (value != m_sAccount)
                {
                    m_sAccount = value;
                    IsolatedStorageSettings.ApplicationSettings[m_sAccountKey] = m_sAccount;
                    NotifyPropertyChanged("Account");
                }
            }
        }
        //统一的userID
        public string UId
        {
            get { return m_sUId; }
            set
            {
                if (value != m_sUId)
                {
                    m_sUId = value;
                    IsolatedStorageSettings.ApplicationSettings[m_sSinaUIdKey] = m_sUId;
                    NotifyPropertyChanged("UId");
                }
            }
        }
        //logo
        public string Image
        {
            // Fixed relative image paths with no setter, so nothing here is stored.
            get { return "/images/share/sina.png"; }
        }
        public string Image_small
        {
            get { return "/images/share/sina_small.png"; }
        }
        //请求登录
        public void Login(NavigationService navigationService)
        {
            navigationService.Navigate(new Uri("/Views/SinaWBLogin.xaml", UriKind.Relative));

            FrameworkElement rootVisual = Application.Current.RootVisual as FrameworkElement;
            // The root visual's DataContext becomes this object, so the login page and anything
            // else bound at the root see this platform's properties.
            rootVisual.DataContext = this;
        }
        //发送信息
        public void Send(ShareData data)
        {
            try
            {
                // Any exception while building or issuing the request, for example one caused by a
                // null data argument, lands in the catch and is reported as a failed send instead
                // of propagating.
                cmdUploadMessage cmd = new cmdUploadMessage
                {
                    status = data.Message,
                    acessToken = this.AccessToken,
                    acessTokenSecret = this.AccessTokenSecret
                };
                m_NetEngine.RequestCmd(SdkRequestType.kCmdUploadMessage,
                    cmd, requestCompleted, NetDefine.DataType.XML);

            }
            catch (Exception )
            {
                ShareCompletedEventArgs arg = new ShareCompletedEventArgs()
                {
                    PForm = Platform.Sina,
                    IsSendSuccess = false
                };
                if (SendCompleted != null)
                {
                    SendCompleted(this, arg);
                }
            }
        }
        void requestCompleted(SdkRequestType requestType, SdkResponse response)
        {
            // The SDK callback is marshalled onto the UI dispatcher so SendCompleted handlers can
            // touch the UI. Success is judged only by errCode equalling WB_SUCCESS, and the
            // response body is not read.
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (SendCompleted != null)
                {
                    ShareCompletedEventArgs arg = new ShareCompletedEventArgs()
                    {
                        PForm = Platform.Sina,
                        IsSendSuccess = ((response.errCode == SdkErrCode.WB_SUCCESS) ? true : false)
                    };
                    SendCompleted(this, arg);
                }
            }
            );
        }

        //获取AccessTonken
        public void Reflesh()
        {
            // Uses the stored refresh token; the result arrives later in loginBack.
            ClientOAuth2_0.RefleshAccessToken(m_sRefleshToken,
            new ClientOAuth2_0.LoginBack(loginBack));
        }

        void loginBack(SdkErrCode errCode, String JsonResponse)
        {
            // Any other error code is ignored: no fields change and no event is raised.
            if (errCode == SdkErrCode.WB_SUCCESS)
            {
                JObject jsonObj = JObject.Parse(JsonResponse);
                JToken jToken = jsonObj["access_token"];
                // Each JSON field updates its App static only when present, so a missing field
                // keeps the App's earlier value.
                if (jToken != null)
                {
                    App.AccessToken = jToken.ToString();
                }
                jToken = jsonObj["uid"];
                if (jToken != null)
                {
                   App.SinaUserId = jToken.ToString();
                }
                jToken = jsonObj["refresh_token"];
                if (jToken != null)
                {
                   App.RefleshToken = jToken.ToString();
                }
                // The assignments run on the UI dispatcher because the setters persist values and
                // UId raises PropertyChanged. All three copy from App, so a field absent from this
                // response is filled with whatever App held before.
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    AccessToken = App.AccessToken;
                    UId = App.SinaUserId;
                    RefleshToken = App.RefleshToken;
                }
                );
            }
        }
        //保存所有属性
        public bool Save()
        {
            try
            {
                // Writes all seven keys, including UId, which clear does not remove; any exception
                // makes the method return false.
                IsolatedStorageSettings.ApplicationSettings[m_sIsBingKey] = m_bIsBind.ToString();
                IsolatedStorageSettings.ApplicationSettings[m_sIsLoginKey] = m_bIsLogin.ToString();
                IsolatedStorageSettings.ApplicationSettings[m_sAccessTokenKey] = m_sAccessToken;
                IsolatedStorageSettings.ApplicationSettings[m_sAccessTokenSecretKey] = m_sAccessTokenSecret;
                IsolatedStorageSettings.ApplicationSettings[m_sRefleshTokenKey] = m_sRefleshToken;
                IsolatedStorageSettings.ApplicationSettings[m_sAccountKey] = m_sAccount;
                IsolatedStorageSettings.ApplicationSettings[m_sSinaUIdKey] = m_sUId;
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }
        //载入所有属性
        public bool Load()
        {
            try
            {
                // Fields are set directly, so no setter runs: nothing is re-persisted and no
                // PropertyChanged is raised for the restored values.
                if (IsolatedStorageSettings.ApplicationSettings.Contains(m_sIsBingKey))
                {
                    // Expects the True or False text written by ToString. Other text makes
                    // Boolean.Parse throw, which skips VerProcess and returns false.
                    m_bIsBind = Boolean.Parse(IsolatedStorageSettings.ApplicationSettings[m_sIsBingKey].ToString());
                }
                if (IsolatedStorageSettings.ApplicationSettings.Contains(m_sIsLoginKey))
                {
                    m_bIsLogin = Boolean.Parse(IsolatedStorageSettings.ApplicationSettings[m_sIsLoginKey].ToString());
                }
                if (IsolatedStorageSettings.ApplicationSettings.Contains(m_sAccessTokenKey))
                {
                    // The as cast yields null if the stored value is not a string.
                    m_sAccessToken = IsolatedStorageSettings.ApplicationSettings[m_sAccessTokenKey] as string;
                }
                if (IsolatedStorageSettings.ApplicationSettings.Contains(m_sAccessTokenSecretKey))
                {
                    m_sAccessTokenSecret = IsolatedStorageSettings.ApplicationSettings[m_sAccessTokenSecretKey] as string;
                }
                if (IsolatedStorageSettings.ApplicationSettings.Contains(m_sAccountKey))
                {
                    m_sAccount = IsolatedStorageSettings.ApplicationSettings[m_sAccountKey] as string;
                }
                if (IsolatedStorageSettings.ApplicationSettings.Contains(m_sSinaUIdKey))
                {
                    m_sUId = IsolatedStorageSettings.ApplicationSettings[m_sSinaUIdKey] as string;
                }
                if (IsolatedStorageSettings.ApplicationSettings.Contains(m_sRefleshTokenKey))
                {
                    m_sRefleshToken = IsolatedStorageSettings.ApplicationSettings[m_sRefleshTokenKey] as string;
                }
                // Runs after every key is read, so the token check sees the restored value.
                VerProcess();
                return true;
            }
            catch (Exception )
            {
                return false;
            }

        }

        private void VerProcess()
        {
            try
            {
                //当是新安装的后来支持第三方分享时需要处理下闪退问题，
                if (m_sAccessToken.Length < 1)
                {
                    // An empty token, for example after a fresh install with no stored key, resets
                    // the account; a null token throws on Length and takes the catch, which resets
                    // too.
                    Reset();
                }
            }
            catch (Exception )
            {
                Reset();
            }
        }

        //重置账号[发生未绑定时]
        private void Reset()
        {

            // Goes through the setters. IsLogin false runs clear() when it was true, IsBind false
            // then writes its key again, and Account stores the default text; each raises
            // PropertyChanged only if its value changed.
            IsLogin = false;
            IsBind = false;
            Account = m_sDefaultAccount;
            // Assigned to the field directly, so no UId notification is raised and the stored UId
            // key keeps its old value.
            m_sUId = "";
        }

        //清除帐号[退出登陆时]
        public void ClearUser()
        {
            // clear() runs first so the stored keys are removed even when IsLogin is already
            // false, since the IsLogin setter only clears on a change.
            clear();
            Reset();
        }

        //清理已存储的
        private void clear()
        {
            // Errors from Remove are swallowed so callers such as the IsLogin setter carry on.
            try
            {
                IsolatedStorageSettings.ApplicationSettings.Remove(m_sIsBingKey);
                IsolatedStorageSettings.ApplicationSettings.Remove(m_sIsLoginKey);
                IsolatedStorageSettings.ApplicationSettings.Remove(m_sAccessTokenKey);
                IsolatedStorageSettings.ApplicationSettings.Remove(m_sAccessTokenSecretKey);
                IsolatedStorageSettings.ApplicationSettings.Remove(m_sAccountKey);
                IsolatedStorageSettings.ApplicationSettings.Remove(m_sRefleshTokenKey);
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// 属性更改通知
        /// </summary>
        /// <param name="propertyName"></param>
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        //求取用户名
        public void GetUserInfo()
        {
            try
            {
                // Requests the profile for the stored UId with the current token; synchronous
                // failures are reported through GetUInfoCompleted as unsuccessful.
                cmdFriendShip cmd = new cmdFriendShip
                {
                    acessToken = AccessToken,
                    userId = UId,
                    acessTokenSecret = AccessTokenSecret
                };
                m_NetEngine.RequestCmd(SdkRequestType.kCmdGetUserInfo,
                    cmd, DlUserInfoCallBack, NetDefine.DataType.XML);
            }
            catch (Exception )
            {
                ShareCompletedEventArgs arg = new ShareCompletedEventArgs()
                {
                    PForm = Platform.Sina,
                    IsSendSuccess = false
                };
                if (GetUInfoCompleted != null)
                {
                    GetUInfoCompleted(this, arg);
                }
            }
        }

        //获取用户信息回调
        void DlUserInfoCallBack(SdkRequestType type, SdkResponse response)
        {
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
             {
                 if (response.errCode == SdkErrCode.WB_SUCCESS)
                 {
                     // The response is parsed as XML because the request asked for
                     // NetDefine.DataType.XML. The screen_name element becomes Account, which
                     // persists it and notifies bound views.
                     XElement xelement = XElement.Parse(response.content);
                     Account=xelement.Element("screen_name").Value;
                 }
                 // The completion event fires on success and failure alike.
                 ShareCompletedEventArgs arg = new ShareCompletedEventArgs()
                 {
                     PForm = Platform.Sina,
                     IsSendSuccess = ((response.errCode == SdkErrCode.WB_SUCCESS) ? true : false)
                 };
                 if (GetUInfoCompleted != null)
                 {
                     GetUInfoCompleted(this, arg);
                 }
                 // Both temporary caches in DataMgr are cleared after every user info response,
                 // whether or not it succeeded.
                 DataMgr.getInstance().ClearTempData();
                 DataMgr.getInstance().ClearTempUsers();
             }
             );
        }
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// SendCompleted and GetUInfoCompleted are raised on the UI dispatcher from the callbacks,
        /// but directly on the caller's thread from the catch blocks in Send and GetUserInfo.
        /// </summary>
        public event EventHandler<ShareCompletedEventArgs> SendCompleted;
        public event EventHandler<ShareCompletedEventArgs> GetUInfoCompleted;
        #endregion
    }
}

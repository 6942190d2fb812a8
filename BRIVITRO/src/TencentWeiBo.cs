/*
 * Keeps one share account's state (bound, logged in, account name, access token) in properties
 * that persist into IsolatedStorageSettings and raise PropertyChanged when they change. Load
 * restores the fields from settings and checks the token; if the account is still logged in, it
 * hands the token to the SDK's static OAuthConfigruation. Save writes all five values back. Login
 * navigates to a login page and makes this object the root visual's data context. Send posts text
 * on a worker thread and GetUserInfo fetches the account name; both report through events raised
 * on the UI dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Threading;
using TencentWeiboSDK;
using TencentWeiboSDK.Model;
using TencentWeiboSDK.Services;
using System.Runtime.CompilerServices;
using TencentWeiboSDK.Services.Util;

namespace BRIVITRO
{
    public class TencentWeiBo : ShareInterface, INotifyPropertyChanged
    {
        /// <summary>
        /// Settings keys for the five persisted values; Save, Load and clear must use the same keys
        /// to find them.
        /// </summary>
        private static readonly string m_sIsBingKey = "TencentIsBing";
        private static readonly string m_sIsLoginKey = "TencentIsLogin";
        private static readonly string m_sAccountKey = "TencentAccount ";
        private static readonly string m_sAccessTokenKey = "TencentAccessToken";
        private static readonly string m_sAccessTokenSecretKey = "TencentAccessTokenSecret";

        public event EventHandler<ShareCompletedEventArgs> SendCompleted;
        public event EventHandler<ShareCompletedEventArgs> GetUInfoCompleted;
        public event PropertyChangedEventHandler PropertyChanged;

        private TService service = new TService();

        private bool m_bIsBind;
        public bool IsBind
        {
            get
            {
                return m_bIsBind;
            }

            set
            {
                if (value != m_bIsBind)
                {
                    m_bIsBind = value;
                    // Booleans are stored as the strings from bool.ToString, so Load reads them
                    // back with bool.Parse.
                    IsolatedStorageSettings.ApplicationSettings[m_sIsBingKey] = m_bIsBind.ToString();
                    NotifyPropertyChanged("IsBind");
                }
            }
        }

        private bool m_bIsLogin;
        public bool IsLogin
        {
           get
           {
               return m_bIsLogin;
           }

           set
           {
               if (value != m_bIsLogin)
               {
                   m_bIsLogin = value;
                   // Setting the flag to true stores it, but setting it to false wipes all five
                   // stored keys through clear(), not only this one.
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

        private string m_sDescription = "腾讯微博";
        public string Description
        {
           get { return m_sDescription; }
           set
           {
               m_sDescription = value;
           }
        }

        /// <summary>
        /// m_sDefaultAccount is the placeholder that Reset restores; m_sAccount starts with the
        /// same text.
        /// </summary>
        private string m_sDefaultAccount = "点击绑定帐号";
        private string m_sAccount = "点击绑定帐号";

        public string Account
        {
            get
            {
                return m_sAccount;
            }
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

        private TencentWeiboSDK.Model.AccessToken m_AccessToken = new TencentWeiboSDK.Model.AccessToken();
        public TencentWeiboSDK.Model.AccessToken TAccessToken
        {
            get
            {
                return m_AccessToken;
            }
            set
            {
                if (value != m_AccessToken)
                {
                    // The SDK-wide OAuthConfigruation.AccessToken is updated together with the
                    // field, and the key and the secret are persisted as two separate settings.
                    OAuthConfigruation.AccessToken = value;
                    m_AccessToken = value;

                    IsolatedStorageSettings.ApplicationSettings[m_sAccessTokenKey] = m_AccessToken.TokenKey;
                    IsolatedStorageSettings.ApplicationSettings[m_sAccessTokenSecretKey] = m_AccessToken.TokenSecret;
                }
            }
        }

        public string Image
        {
            get
            {
                return "/images/share/tencent.png";
            }
        }

        public string Image_small
        {
            get
            {
                return "/images/share/tencent_small.png";
            }
        }

        public TencentWeiBo()
        {
            // App key and secret are assigned to static members of OAuthConfigruation, so they are
            // shared rather than held per instance.
            OAuthConfigruation.APP_KEY = "YOUR_APP_KEY";
            OAuthConfigruation.APP_SECRET = "YOUR_APP_SECRET";
        }

        public void Login(System.Windows.Navigation.NavigationService navigationService)
        {
            Uri uri = new Uri("/Views/TencentWBLogin.xaml", UriKind.Relative);
            navigationService.Navigate(uri);

            // The root visual's DataContext becomes this instance, so bindings on the navigated
            // page resolve against these properties.
            FrameworkElement rootFe = Application.Current.RootVisual as FrameworkElement;
            rootFe.DataContext = this;
        }

        public void Send(ShareData data)
        {
            sendText(data.Message);
        }

        private void sendText(string Text)
        {
            // The SDK call is made from a new background thread, and its callback is marshalled
            // through the dispatcher before SendCompleted is raised, so subscribers run on the UI
            // thread.
            var t = new Thread(() =>
            {
                Action<Callback<object>> action = delegate(Callback<object> callback)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        if (SendCompleted != null)
                        {
                            ShareCompletedEventArgs args = new ShareCompletedEventArgs();
                            args.PForm = Platform.Sina;
                            // Success is judged only by the absence of an InnerException in the
                            // callback.
                            args.IsSendSuccess = (null == callback.InnerException);

                            SendCompleted(this, args);
                        }
                    });
                };

                ServiceArgument argument = new ServiceArgument()
                {
                    Content = Text,

                };
                 service.Add(argument, action);
            });
            t.Start();
        }

        #region IEditor 成员
        /// <summary>
        /// Writes all five values unconditionally and returns false if any write throws.
        /// </summary>
        public bool Save()
        {
            try
            {
                IsolatedStorageSettings.ApplicationSettings[m_sIsBingKey] = m_bIsBind.ToString();
                IsolatedStorageSettings.ApplicationSettings[m_sIsLoginKey] = m_bIsLogin.ToString();
                IsolatedStorageSettings.ApplicationSettings[m_sAccessTokenKey] = m_AccessToken.TokenKey;
                IsolatedStorageSettings.ApplicationSettings[m_sAccessTokenSecretKey] = m_AccessToken.TokenSecret;
                IsolatedStorageSettings.ApplicationSettings[m_sAccountKey] = m_sAccount;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Fields are assigned directly instead of through the setters, so loading neither rewrites
        /// settings nor raises PropertyChanged. A stored flag that bool.Parse rejects throws, and
        /// Load returns false with the earlier fields already set.
        /// </summary>
        public bool Load()
        {
            try
            {
                if (IsolatedStorageSettings.ApplicationSettings.Contains(m_sIsBingKey))
                {
                    m_bIsBind = bool.Parse(IsolatedStorageSettings.ApplicationSettings[m_sIsBingKey].ToString());
                }

                if (IsolatedStorageSettings.ApplicationSettings.Contains(m_sIsLoginKey))
                {
                    m_bIsLogin = bool.Parse(IsolatedStorageSettings.ApplicationSettings[m_sIsLoginKey].ToString());
                }

                if (IsolatedStorageSettings.ApplicationSettings.Contains(m_sAccessTokenKey))
                {
                    // The as cast yields null for a non-string stored value, which VerProcess then
                    // treats as a missing token.
                    m_AccessToken.TokenKey = IsolatedStorageSettings.ApplicationSettings[m_sAccessTokenKey] as string;
                }

                if (IsolatedStorageSettings.ApplicationSettings.Contains(m_sAccessTokenSecretKey))
                {
                    m_AccessToken.TokenSecret = IsolatedStorageSettings.ApplicationSettings[m_sAccessTokenSecretKey] as string;
                }

                if (IsolatedStorageSettings.ApplicationSettings.Contains(m_sAccountKey))
                {
                    m_sAccount = IsolatedStorageSettings.ApplicationSettings[m_sAccountKey] as string;
                }


                // Validation runs before the login check below because Reset can turn IsLogin off,
                // which keeps an invalid token out of OAuthConfigruation.
                VerProcess();

                if (IsLogin)
                {
                    OAuthConfigruation.AccessToken = m_AccessToken;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// An empty key or secret resets the account. A null one throws on Length and lands in the
        /// catch, which also resets.
        /// </summary>
        private void VerProcess()
        {
            try
            {
                if (m_AccessToken.TokenKey.Length < 1 ||
                    m_AccessToken.TokenSecret.Length < 1)
                {
                    Reset();
                }
            }
            catch (Exception)
            {
                Reset();
            }
        }

        /// <summary>
        /// Order matters here. If IsLogin was true, setting it to false first calls clear(); IsBind
        /// and Account then write their own keys back. Example: a logged-in, bound user ends with
        /// the login, token and secret keys removed, the bind key holding False and the account key
        /// holding the placeholder.
        /// </summary>
        private void Reset()
        {
            IsLogin = false;
            IsBind = false;
            Account = m_sDefaultAccount;
        }

        /// <summary>
        /// clear() runs first so the stored keys are removed even when IsLogin is already false, a
        /// case in which Reset's IsLogin assignment would clear nothing.
        /// </summary>
        public void ClearUser()
        {
            clear();
            Reset();
        }

        /// <summary>
        /// Failures while removing keys are swallowed, so clear never throws.
        /// </summary>
        private void clear()
        {
            try
            {
                IsolatedStorageSettings.ApplicationSettings.Remove(m_sIsBingKey);
                IsolatedStorageSettings.ApplicationSettings.Remove(m_sIsLoginKey);
                IsolatedStorageSettings.ApplicationSettings.Remove(m_sAccessTokenKey);
                IsolatedStorageSettings.ApplicationSettings.Remove(m_sAccessTokenSecretKey);
                IsolatedStorageSettings.ApplicationSettings.Remove(m_sAccountKey);
            }
            catch (Exception)
            { }
        }
        #endregion

        // notify data
        #region INotify 成员

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        private UserService userService;
        public void GetUserInfo()
        {
            // The UserService is created on the first call and reused afterwards.
            if (userService == null)
            {
                userService = new UserService();
            }
            userService.UserInfo(DlUserInfoCallBack);
        }

        private void DlUserInfoCallBack(Callback<User> callBack)
        {
            // On success Account is set through its setter, so the name is persisted and
            // PropertyChanged fires. GetUInfoCompleted is then raised whether or not the call
            // succeeded.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (callBack.Succeed)
                {
                        Account = callBack.Data.Name;
                }

                ShareCompletedEventArgs args = new ShareCompletedEventArgs();
                args.PForm = Platform.QQ;
                args.IsSendSuccess = callBack.Succeed;
                if (GetUInfoCompleted != null)
                {
                    GetUInfoCompleted(this, args);
                }
            });
        }
    }
}

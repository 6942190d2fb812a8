/*
 * Keeps the Renren sharing account's bind, login and account-name state, saves each change into
 * IsolatedStorageSettings, and posts shared text as a blog entry through the RenrenAPI instance it
 * owns. Load reads the three saved values straight into the fields. VerProcess then asks the API
 * whether its access token is still valid, and if it is not, Reset sends every property back to
 * its default through the setters. The setters are where settings are written and PropertyChanged
 * is raised, so bound UI sees each change. Send and GetUserInfo are asynchronous and report their
 * outcome through SendCompleted and GetUInfoCompleted.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using RenrenSDKLibrary;
using System.Collections.Generic;

namespace BRIVITRO
{
    public class RenRenShare:ShareInterface, INotifyPropertyChanged
    {
        /// <summary>
        /// Settings keys for the three persisted values; Load, the setters and clear must use these
        /// same strings, or saved state is not found again on the next run.
        /// </summary>
        private static readonly string m_sIsBingKey = "RenRenIsBing";
        private static readonly string m_sIsLoginKey = "RenRentIsLogin";
        private static readonly string m_sAccountKey ="RenRenAccount ";
        
        private string m_sDescription = "人人网";
        /// <summary>
        /// Account starts out as the same prompt text that Reset restores, so a fresh or reset
        /// account shows that prompt.
        /// </summary>
        private string m_sAccount = "点击绑定帐号";
        private string m_sDefaultAccount = "点击绑定帐号";

        private bool m_bIsBind = false;
        private bool m_bIsLogin = false;

        /// <summary>
        /// One API instance serves token checks, blog posts, user info and logout, and RenApi hands
        /// out this same instance to other code.
        /// </summary>
        private RenrenSDKLibrary.RenrenAPI m_RenRenApi = new RenrenSDKLibrary.RenrenAPI("YOUR_APP_ID", "YOUR_API_KEY", "YOUR_SECRET_KEY");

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
                   // Stored as the bool's text, which Load turns back with bool.Parse; the
                   // equality check skips both the write and the notification when nothing
                   // changes.
                   IsolatedStorageSettings.ApplicationSettings[m_sIsBingKey] = m_bIsBind.ToString();
                   NotifyPropertyChanged("IsBind");
               }
           }
        }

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
                    // Setting true saves only the login flag; setting false calls clear, which
                    // removes all three keys, not just the login one.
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

        public string Description
        {
            get
            {
                return m_sDescription;
            }

            set
            {
                m_sDescription = value;
            }
        }

       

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

        public string Image
        {
            get 
            {
                return "/images/share/renren.png";
            }
        }

        public string Image_small
        {
            get 
            {
                return "/images/share/renren_small.png";
            }
        }

        public RenrenSDKLibrary.RenrenAPI RenApi
        {
            get
            {
                return m_RenRenApi;
            }
        }

       

        /// <summary>
        /// Only opens the login page; the login itself and any later property updates happen there.
        /// </summary>
        public void Login(NavigationService navigationService)
        {
            navigationService.Navigate(new Uri("/Views/RenRenLogin.xaml",UriKind.Relative));
        }

        /// <summary>
        /// Reports failures to the user and changes no state on success.
        /// </summary>
        public void renren_LoginCompletedHandler(object sender, LoginCompletedEventArgs e)
        {

            // 授权中出错,返回信息
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
            }

        }

        /// <summary>
        /// The request asks for blog.addBlog with the share subject as title and the message as
        /// content; the result arrives later in PublishBlogCompletedCallBack.
        /// </summary>
        public void Send(ShareData data)
        {
            List<APIParameter> parameters = new List<APIParameter>();
            parameters.Add(new APIParameter("method", "blog.addBlog"));//设置参数
            parameters.Add(new APIParameter("title", data.Subject));
            parameters.Add(new APIParameter("content", data.Message));

            m_RenRenApi.RequestAPIInterface(PublishBlogCompletedCallBack, parameters);//发起请求
        }

        private void PublishBlogCompletedCallBack(object sender, APIRequestCompletedEventArgs e)
        {
            if (SendCompleted != null)
            {
                // Success means only that the request came back without an error; the event is
                // raised straight from the API callback, without the dispatcher hop
                // DlUserInfoCallBack uses.
                ShareCompletedEventArgs args = new ShareCompletedEventArgs() { PForm = Platform.RENREN, IsSendSuccess=(e.Error == null)};
                SendCompleted(this, args);
            }
        } 

        /// <summary>
        /// Returns false without writing anything, because the property setters already persist
        /// each value as it changes.
        /// </summary>
        public bool Save()
        {
            return false;
        }

        public bool Load()
        {
            // bool.Parse accepts only True or False text (case-insensitive); any other stored
            // value throws, the catch returns false and VerProcess is skipped.
            try
            {
                // readconfig
                if (IsolatedStorageSettings.ApplicationSettings.Contains(m_sIsBingKey))
                {
                    // Fields are written directly rather than through the setters, so loading
                    // raises no PropertyChanged and rewrites no settings.
                    m_bIsBind = bool.Parse(IsolatedStorageSettings.ApplicationSettings[m_sIsBingKey].ToString());
                }

                if (IsolatedStorageSettings.ApplicationSettings.Contains(m_sIsLoginKey))
                {
                    m_bIsLogin = bool.Parse(IsolatedStorageSettings.ApplicationSettings[m_sIsLoginKey].ToString());
                }

                if (IsolatedStorageSettings.ApplicationSettings.Contains(m_sAccountKey))
                {
                    m_sAccount = IsolatedStorageSettings.ApplicationSettings[m_sAccountKey] as string;
                }
                // Runs after the saved values are in place, so Reset can override them when the
                // token is no longer valid.
                VerProcess();
                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// An exception from the token check is handled like an invalid token.
        /// </summary>
        private void VerProcess()
        {
            try
            {
                if (!m_RenRenApi.IsAccessTokenValid())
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
        /// Order decides what is left in settings. Example: from bound, logged in and holding a
        /// saved name, IsLogin = false calls clear and removes all keys, then the IsBind and
        /// Account setters write False and the prompt text back, so the login key alone stays
        /// absent.
        /// </summary>
        private void Reset()
        {
            IsLogin = false;
            IsBind = false;
            Account = m_sDefaultAccount;
        }

        /// <summary>
        /// Saved keys are removed first, then Reset may write some back as described there, and the
        /// API session is ended last.
        /// </summary>
        public void ClearUser()
        {
            clear();
            Reset();
            m_RenRenApi.LogOut();
        }

        /// <summary>
        /// Exceptions from Remove are swallowed, so clearing never throws into IsLogin's setter or
        /// ClearUser.
        /// </summary>
        private void clear()
        {
            try
            {
                IsolatedStorageSettings.ApplicationSettings.Remove(m_sIsBingKey);
                IsolatedStorageSettings.ApplicationSettings.Remove(m_sIsLoginKey);
                IsolatedStorageSettings.ApplicationSettings.Remove(m_sAccountKey);
            }
            catch (Exception)
            {
            }
        }

        #region INotifyPropertyChanged Members
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion


        /// <summary>
        /// If starting the request throws, failure is reported at once through GetUInfoCompleted,
        /// so a caller waiting on that event still hears back.
        /// </summary>
        public void GetUserInfo()
        {
            try
            {
                RenApi.GetCurUserInfo(new GetCurUserInfoCompletedHandler(DlUserInfoCallBack));
            }
            catch (Exception)
            {
                ShareCompletedEventArgs args = new ShareCompletedEventArgs { PForm = Platform.RENREN, IsSendSuccess = false };
                if (GetUInfoCompleted != null)
                {
                    GetUInfoCompleted(this, args);
                }
            }
        }

        private void DlUserInfoCallBack(object sender, GetUserUidCompletedEventArgs e)
        {
            // Account is changed on the UI thread because its setter raises PropertyChanged for
            // bound controls.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (e.Error == null)
                {
                    // The name is replaced only on success; on failure the previous Account stays.
                    Account = e.Result.name;
                }

                ShareCompletedEventArgs args = new ShareCompletedEventArgs { PForm = Platform.RENREN, IsSendSuccess = (e.Error == null) };

                if (GetUInfoCompleted != null)
                {
                    GetUInfoCompleted(this, args);
                }
            });
            
        }

        #region ShareInterface Members

 

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<ShareCompletedEventArgs> SendCompleted;

        public event EventHandler<ShareCompletedEventArgs> GetUInfoCompleted;

        #endregion
    }
}

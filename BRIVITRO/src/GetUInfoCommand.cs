/*
 * Runs one user-info request on a ShareInterface and raises GetUInfoCompleted when the request
 * ends. IsCompleted is false while the request is pending.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BRIVITRO
{
    public class GetUInfoCommand
    {

        private bool m_bIsCompleted = true;

        public bool IsCompleted 
        {
            get{ return m_bIsCompleted;}
            set
            {
                if (m_bIsCompleted != value)
                {
                    m_bIsCompleted = value;
                }
            }    
        }

        private ShareInterface m_ShareInterface;

        /// <summary>
        /// A null or logged-out share fails at once through OnError, which raises the event
        /// synchronously. Otherwise the handler is attached before GetUserInfo is called, so even
        /// an immediate reply reaches it.
        /// </summary>
        public void DoWork(ShareInterface share)
        {
            if (share == null || !share.IsLogin)
            {
                OnError();
                return;
            }

            IsCompleted = false;
            m_ShareInterface = share;
            m_ShareInterface.GetUInfoCompleted += new EventHandler<ShareCompletedEventArgs>(DlUserInfoCallBack);
            m_ShareInterface.GetUserInfo();
        }

        private void DlUserInfoCallBack(object sender, ShareCompletedEventArgs args)
        {
            IsCompleted = true;
            // Detaching with a new delegate works because delegates with the same target and
            // method compare equal. This stops later replies from reaching this command.
            m_ShareInterface.GetUInfoCompleted -= new EventHandler<ShareCompletedEventArgs>(DlUserInfoCallBack);
            m_ShareInterface = null;
            if (null != GetUInfoCompleted)
            {
                GetUInfoCompleted(this, args);
            }
        }

        private void OnError()
        {
            IsCompleted = true;
            if (null != GetUInfoCompleted)
            {
                // New args with IsSendSuccess false mark the failure for listeners.
                ShareCompletedEventArgs args = new ShareCompletedEventArgs();
                args.IsSendSuccess = false;
                GetUInfoCompleted(this, args);
            }
        }
        //Event
        public event EventHandler<ShareCompletedEventArgs> GetUInfoCompleted;
    }
}

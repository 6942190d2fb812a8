/*
 * Turns push prompts on or off at the server. Open makes sure the AppNotifyManager push channel is
 * open, registering it first if needed, then uploads "openall" with the channel URI; Close uploads
 * "closeall" at once. Both paths report one ChannelEventArgs through CompletedHandler: RegError
 * when the channel can't open or register, NetWorkError when the upload fails, and NoError
 * otherwise.
 */
using System;

namespace BRIVITRO
{
    public class LivePromptHelper
    {
        /// <summary>
        /// Created lazily by initUpLoadLPHelper and then reused by every later Open and Close call
        /// on this object.
        /// </summary>
        private UpLoadLPHelper m_UpLoadLPHelper = null;

        public void Open()
        {
            // The first use registers the push channel; RegChannelCallBack uploads once it is
            // registered, or reports the failure.
            if (!AppNotifyManager.Instance.IsOpen())
            {//没有初始化过MPN，先初始化
                if (AppNotifyManager.Instance.Open())
                {
                    AppNotifyManager.Instance.RegChanneComHander += RegChannelCallBack;
                }

                else
                {
                    ChannelEventArgs args = new ChannelEventArgs();
                    args.ErrorCode = ChanErrorCode.RegError;
                    CompletedNotify(args);
                }
            }

            else
            {
                upLoad();
            }
        }

        private void upLoad()
        {
            initUpLoadLPHelper();

            // The completion handler is attached for each request and detached again in
            // UpLoadLivePromptCompleted, so each upload reports once.
            m_UpLoadLPHelper.CompletedHandler += UpLoadLivePromptCompleted;
            m_UpLoadLPHelper.UploadType(AppNotifyManager.Instance.ChannelUri, "openall");
        }

        public void Close()
        {
            // Close skips the registration check and sends "closeall" with whatever ChannelUri
            // currently holds.
            initUpLoadLPHelper();
            m_UpLoadLPHelper.CompletedHandler += UpLoadLivePromptCompleted;
            m_UpLoadLPHelper.UploadType(AppNotifyManager.Instance.ChannelUri, "closeall");
        }

        void UpLoadLivePromptCompleted(object sender, CustomCompletedEventArgs e)
        {
            m_UpLoadLPHelper.CompletedHandler -= UpLoadLivePromptCompleted;

            ChannelEventArgs args = new ChannelEventArgs();
            // A successful request keeps the NoError default set by the ChannelEventArgs
            // constructor.
            if (e.State != CompletedState.ReqSuccessed)
            {
                args.ErrorCode = ChanErrorCode.NetWorkError;
            }

            CompletedNotify(args);
        }

        void RegChannelCallBack(object sender, bool bIsSuccessed)
        {
            // Detaches itself first, so a later registration event does not start another upload.
            AppNotifyManager.Instance.RegChanneComHander -= RegChannelCallBack;
            if (bIsSuccessed)
            {
                upLoad();
                return;
            }
            ChannelEventArgs args = new ChannelEventArgs();
            if (!bIsSuccessed)
            {
                args.ErrorCode = ChanErrorCode.RegError;
            }

            CompletedNotify(args);
        }

        #region 完成通知
        public event EventHandler<ChannelEventArgs> CompletedHandler;

        private void CompletedNotify(ChannelEventArgs args)
        {
            // Check if there are any Subscribers
            if (CompletedHandler != null)
            {
                // Call the Event
                CompletedHandler(this, args);
            }
        }

        #endregion

        private void initUpLoadLPHelper()
        {
            if (m_UpLoadLPHelper == null)
            {
                m_UpLoadLPHelper = new UpLoadLPHelper();
            }
        }
    }
}

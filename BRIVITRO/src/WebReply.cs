/*
 * Wraps a string upload or download completion handler together with a request id, and forwards a
 * completion only when the CompareReqId delegate accepts that id; a rejected id or a null delegate
 * drops the result.
 */
using System.Net;

// WebReply 类用于过滤已经被撤销的请求

//CompareReqId 为Model中提供的撤销过滤函数
namespace BRIVITRO
{
    public class WebReply
    {
        private CompareReqId m_comHandler;

        private UploadStringCompletedEventHandler m_callBackULHandler;
        private DownloadStringCompletedEventHandler m_callBackDLHandler;

        private long m_nReqId;


        public WebReply(long ReqId, CompareReqId com,UploadStringCompletedEventHandler ULCallBack)
        {
            m_nReqId = ReqId;
            m_comHandler = com;
            m_callBackULHandler = ULCallBack;
        }

        /// <summary>
        /// Each constructor fills only one handler, so an instance built for uploads ignores
        /// download completions and the reverse.
        /// </summary>
        public WebReply(long ReqId, CompareReqId com, DownloadStringCompletedEventHandler DLCallBack)
        {
            m_nReqId = ReqId;
            m_comHandler = com;
            m_callBackDLHandler = DLCallBack;
        }

        public void UpLoadCompletedCallBack(object sender, UploadStringCompletedEventArgs e)
        {
            // Used as the client's completion handler, this calls the comparer with the stored id
            // and passes sender and arguments through unchanged only when it returns true.
            if (m_comHandler != null && m_comHandler(m_nReqId) && m_callBackULHandler != null)
            {
                m_callBackULHandler(sender, e);
            }
        }

        public void DownLoadCompletedCallBack(object sender, DownloadStringCompletedEventArgs e)
        {
            if (m_comHandler != null && m_comHandler(m_nReqId) && m_callBackDLHandler != null)
            {
                m_callBackDLHandler(sender, e);
            }

        }
    }
}

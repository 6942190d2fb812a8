/*
 * Wraps one asynchronous job: DoWork clears IsCompleted and starts the job with a private
 * completion callback, which sets IsCompleted again and forwards the result to CompletedHandler
 * subscribers.
 */
namespace BRIVITRO
{

    public class WebAyncCommand : CommandInterface
    {
        private DownLoadDataCompletedNotify m_CompletedHandler;
        private bool m_bIsCompleted = true;
        public bool IsCompleted
        {
            get { return m_bIsCompleted; }
            set
            {
                if (m_bIsCompleted != value)
                {
                    m_bIsCompleted = value;
                }
            }
        }

        /// <summary>
        /// A null job changes nothing. DoWork does not check IsCompleted, so a second call may
        /// start while the first is still running.
        /// </summary>
        public void DoWork(AyncWork work)
        {
            if (work !=null)
            {
                m_bIsCompleted = false;
                work(DownLoadDataCompleted);
            }
        }

        private void DownLoadDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            m_bIsCompleted = true;
            if (m_CompletedHandler !=null)
            {
                m_CompletedHandler(sender, e);
            }
        }
        #region Members

        public event DownLoadDataCompletedNotify CompletedHandler
        {
            add { m_CompletedHandler += value; }
            remove { m_CompletedHandler -= value; }
        } 

        #endregion
    }
}

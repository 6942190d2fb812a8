/*
 * Downloads a picture for a secondary tile, then creates the tile with it, and reports the result
 * of each attempt through the m_CompletedHandler event. The caller sets Key, PicUrl, TileData and
 * NavigationUri, then calls StartDownLoadPic, which starts a 4-second DispatcherTimer and the
 * download together. Whichever finishes first decides the outcome. The download callback stops the
 * timer and creates the tile, while a timer tick on a pending attempt cancels it and reports a
 * timeout. IsCompleted and IsCancle are shared by these paths.
 */
using System;
using Microsoft.Phone.Shell;
using System.Windows.Threading;
namespace BRIVITRO
{
    /// <summary>
    /// The defaults describe a failed result with empty strings until the creator sets the
    /// properties.
    /// </summary>
    public class TileCreateCompletedEventArgs : EventArgs
    {
        public TileCreateCompletedEventArgs()
        {
            Key = "";
            IsSuccessed = false;
            ErrorMsg = "";
        }
        public string Key { get; internal set; }
        public bool IsSuccessed { get; internal set; }

        public string ErrorMsg { get; internal set; }
    }
    public class TileCreateHepler
    {
        /// <summary>
        /// When set, the next download callback returns without notifying and then resets it.
        /// </summary>
        private bool IsCancle = false;
        public TileCreateHepler()
        {
            IsCompleted = true;
        }
        public string Key
        {
            get;
            set;
        }
        public Uri NavigationUri
        {
            get;
            set;
        }
        public StandardTileData TileData
        {
            get;
            set;
        }

        public string PicUrl
        {
            get;
            set;
        }
        
        /// <summary>
        /// True when no download is pending; it starts as true.
        /// </summary>
        public bool IsCompleted
        {
            get;
            set;
        }
        /// <summary>
        /// Does not stop the timer; the timer's next tick sees IsCompleted and stops itself.
        /// </summary>
        public void CancleWork()
        {
            IsCompleted = true;
            IsCancle = true;
        }

        private DownLoadTitlePic m_DLTitlePic;
        private DispatcherTimer timer;
        public void StartDownLoadPic()
        {
            initTimer();
            try
            {
                IsCompleted = false;
                // Each attempt has its own downloader, so dlPicCallBack knows an earlier attempt's
                // callback, and a cancel that no callback consumed does not carry over.
                IsCancle = false;
                m_DLTitlePic = new DownLoadTitlePic();
                m_DLTitlePic.DownLoadCompleted += new System.EventHandler<DlPicCompletedEventArgs>(dlPicCallBack);
                // The picture file is named after Key; for example, Key "a1" gives "a1.png".
                m_DLTitlePic.FileName = Key + ".png";
                // A null or relative PicUrl makes new Uri throw, which lands in the catch below.
                m_DLTitlePic.DownloadPicAsync(new Uri(PicUrl));
            }
            catch (System.Exception)
            {
                // No download runs, so the next attempt may start.
                IsCompleted = true;
                timer.Stop();
                timer = null;
                NotifyCompleted(new TileCreateCompletedEventArgs() { Key = Key, ErrorMsg = "创建磁贴出错" });

            }
        }
        private void dlPicCallBack(object sender, DlPicCompletedEventArgs arg)
        {
            // The callback of an attempt that a newer one replaced is dropped.
            if (sender != m_DLTitlePic)
                return;
            IsCompleted = true;
            if (IsCancle)
            {
                IsCancle = false;
                return;
            }
            timer.Stop();
            timer = null;
            try
            {
                if (arg.IsSuccessed)
                {
                    // The image path is used as an absolute Uri, so PicFullPath must be a full
                    // path.
                    TileData.BackgroundImage = new Uri(arg.PicFullPath);
                    // A false return falls through to the failure message below, as does any
                    // exception in this block.
                    bool bCreated = AppTitlesManager.Instance.CreateSedTile(Key, TileData, NavigationUri);
                    if (bCreated)
                    {
                        NotifyCompleted(new TileCreateCompletedEventArgs() { Key = Key, IsSuccessed = true });
                        return;
                    }
                }
            }
            catch (System.Exception)
            {
            }

            NotifyCompleted(new TileCreateCompletedEventArgs() { Key = Key, ErrorMsg = "抱歉，创建磁贴出错，图片下载失败。" });
        }

        /// <summary>
        /// Does nothing when no one has subscribed.
        /// </summary>
        protected void NotifyCompleted(TileCreateCompletedEventArgs args)
        {
            if (m_CompletedHandler != null)
                m_CompletedHandler(this, args);
        }

        public event System.EventHandler<TileCreateCompletedEventArgs> m_CompletedHandler = null;
        private void initTimer()
        {
            // An earlier attempt's timer stops, so it cannot time out the new one.
            if (timer != null)
                timer.Stop();
            timer = new DispatcherTimer();
            timer.Tick += new System.EventHandler(timer_Tick);
            // The attempt times out if the download has not completed within 4000 ms.
            timer.Interval = System.TimeSpan.FromMilliseconds(4000);
            timer.Start();
        }
        /// <summary>
        /// For example, a download starts at 0 s and is still pending at 4 s, so this tick reports
        /// the timeout and sets IsCancle. If the download then finishes at 6 s, dlPicCallBack
        /// consumes the flag and reports nothing more.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (!IsCompleted)
            {
                CancleWork();
                timer.Stop();
                NotifyCompleted(new TileCreateCompletedEventArgs() { Key = Key, ErrorMsg = "创建磁贴超时，请在网络状况好的情况先再试" });
            }
            else
            {
                timer.Stop();
            }
        }
    }
}

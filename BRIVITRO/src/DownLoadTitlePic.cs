/*
 * Downloads one picture from a URI, re-encodes it through ImageTools and stores it in isolated
 * storage under Shared/ShellContent/tiles, then reports the outcome through DownLoadCompleted.
 * DownloadPicAsync first deletes any earlier file of the same name and starts a WebClient read.
 * The completion callback decodes the stream, saves it with SavePic and fills a
 * DlPicCompletedEventArgs whose path carries the isostore:/ prefix. Set FileName before calling
 * and leave it until completion, since the delete and the save each read it at their own time.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows.Media.Imaging;
using ImageTools;
using ImageTools.IO;
using ImageTools.IO.Png;
using ImageTools.Utils;


namespace BRIVITRO
{
    public class DlPicCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Starts as a failure with an empty path, so IsSuccessed is true only when the callback
        /// got as far as saving the file.
        /// </summary>
        public DlPicCompletedEventArgs()
        {
            IsSuccessed = false;
            PicFullPath = "";
        }
        public bool IsSuccessed { get; internal set; }

        public string PicFullPath { get; internal set; }
    }
    public class DownLoadTitlePic
    {
        private string m_sFileName = "teamp_pic.jpg";
        public string FileName
        {
            get { return m_sFileName; }
            set { m_sFileName = value; }
        }
        public void DownloadPicAsync(Uri uri)
        {
            DelPic();
            var webclient = new WebClient();
            webclient.OpenReadAsync(uri);
            webclient.OpenReadCompleted += DlPicCompletedCallBack;
        }
        /// <summary>
        /// Runs when the WebClient read completes. A download error leaves args at failure without
        /// throwing, and any decode or save exception is turned into IsSuccessed false.
        /// DownLoadCompleted is then raised either way if a handler is attached.
        /// </summary>
        private void DlPicCompletedCallBack(object sender, OpenReadCompletedEventArgs e)
        {
            var args = new DlPicCompletedEventArgs();
            try
            {
                if (e.Error == null)
                {
                    var mybmp = new BitmapImage();
                    using (var stream = e.Result)
                        mybmp.SetSource(stream);
                    var writeBitmap = new WriteableBitmap(mybmp);
                    var savepic = writeBitmap.ToImage();

                    var dir = GetPicDir();
                    var fullPath = dir + "/" + m_sFileName;

                    SavePic(fullPath, savepic);

                    args.IsSuccessed = true;
                    // With the default name the reported path is
                    // isostore:/Shared/ShellContent/tiles/teamp_pic.jpg.
                    args.PicFullPath = "isostore:/" + fullPath;
                }
            }
            catch (Exception)
            {
                args.IsSuccessed = false;
            }
            if (DownLoadCompleted != null)
                DownLoadCompleted(this, args);
        }


        public EventHandler<DlPicCompletedEventArgs> DownLoadCompleted;

        private string GetPicDir()
        {
            var picDir = "Shared/ShellContent/tiles";
            using (var myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!myIsolatedStorage.DirectoryExists(picDir))
                    myIsolatedStorage.CreateDirectory(picDir);
            }
            return picDir;
        }
        /// <summary>
        /// Replaces any existing file, then writes the image through the stream. Any failure is
        /// rethrown as a plain Exception, which the download callback catches as a failed save.
        /// </summary>
        private void SavePic(String fullFileName, ExtendedImage pic)
        {
            try
            {
                using (var myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (myIsolatedStorage.FileExists(fullFileName))
                    {
                        myIsolatedStorage.DeleteFile(fullFileName);
                    }
                    var outstream = myIsolatedStorage.CreateFile(fullFileName);
                    pic.WriteToStream(outstream, fullFileName);
                    outstream.Close();
                }
            }
            catch (Exception)
            {
                throw new Exception("save error");
            }
        }
        /// <summary>
        /// Called before each download so a stale picture is not left under the same name. A
        /// storage failure here surfaces as an Exception out of DownloadPicAsync, before any
        /// request is made.
        /// </summary>
        private void DelPic()
        {
            var dir = GetPicDir();
            var fullPath = dir + "/" + m_sFileName;
            try
            {
                using (var myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (myIsolatedStorage.FileExists(fullPath))
                    {
                        myIsolatedStorage.DeleteFile(fullPath);
                    }
                }
            }
            catch (Exception)
            {
                throw new Exception("save error");
            }
        }
    }
}

/*
 * Maps the XML of a message list (an rss root with sid, count and msg elements), of a send-message
 * result and of attachments onto classes, and adds display logic to Msg. Msg derives a full text,
 * a short preview, a picture URL and picture and voice flags from its single attachment or, for an
 * outgoing message, from MsgToSend, caching most of these in private fields on first read. Images
 * are stored through WeakReference<BitmapImage> holders and replaced by app resources when absent.
 * MsgSend carries an outgoing message's upload progress and posts its change notifications to the
 * UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using TalbeVo;
using System.Windows;
using System.Windows.Messaging;

using System.Windows.Resources;
using System.Windows.Documents;
using TalbeVo.Model;
using System.ComponentModel;
using System.Windows.Threading;

namespace NetDefine
{
    using SinaBase;
    /// <summary>
    /// User summary with every field kept as text, including the numeric and flag-like ones.
    /// </summary>
    public class Info
    {
        [XmlElement("uid")]
        public string Uid { get; set; }

        [XmlElement("nick")]
        public string Nick { get; set; }

        [XmlElement("gender")]
        public string Gender { get; set; }

        [XmlElement("portrait")]
        public string Portrait { get; set; }

        [XmlElement("num")]
        public string Num { get; set; }

        [XmlElement("vip")]
        public string Vip { get; set; }

        [XmlElement("relation")]
        public string Relation { get; set; }

        [XmlElement("newaddnum")]
        public string Newaddnum { get; set; }
    }

    /// <summary>
    /// Root of a message-list response; Count is text and is not checked against the number of msg
    /// elements.
    /// </summary>
    [XmlRoot("rss")]
    public class InnMsgs
    {
        [XmlElement("sid")]
        public string Sid { get; set; }

        [XmlElement("count")]
        public string Count { get; set; }

        [XmlElement("msg")]
        public List<Msg> Msg { get; set; }
    }

    /// <summary>
    /// One message in a conversation, either received (Content and Attachments from XML) or
    /// outgoing (MsgToSend, persisted under UpMsg). The derived display properties read both
    /// sources, with attachment data tried first.
    /// </summary>
    public class Msg : ObservableObject
    {
        [XmlElement("num")]
        public string Num { get; set; }

        [XmlElement("time")]
        public string Time { get; set; }

        [XmlElement("type")]
        public string Type { get; set; }

        [XmlElement("msgid")]
        public string Msgid { get; set; }

        [XmlElement("uid")]
        public string Uid { get; set; }

        [XmlElement("nick")]
        public string Nick { get; set; }

        [XmlElement("portrait")]
        public string Portrait { get; set; }

        private string _displayContent;

        private const string imgTag = "image/";

        private const string audioTag = "audio/";


        [XmlElement("attachments")]
        public Attachments Attachments { get; set; }

        /// <summary>
        /// Full text shown for the message: Content, followed by the attachment's S3 address when
        /// there is exactly one attachment that is neither a picture nor a recording; otherwise the
        /// outgoing message's content.
        /// </summary>
        public string DisplayContent
        {
            get
            {
                // Only a null or empty cache is recomputed, so an empty result is tried again on
                // the next read while a non-empty one is kept even if Content changes later.
                if (string.IsNullOrEmpty(_displayContent))
                {
                    if (!string.IsNullOrEmpty(Content))
                    {
                        _displayContent = Content;
                        // Only a message with exactly one attachment gets the suffix; with none or
                        // several, Content is shown alone.
                        if (Attachments != null && Attachments._Attachments != null && Attachments._Attachments.Length == 1)
                        {
                            Attachment attachment = Attachments._Attachments[0];
                            // IsHasRecord also matches .amr and .wav names, so for example Content
                            // "hi" with one attachment of type "application/pdf" and S3_url "U"
                            // shows "hiU", while a voice note shows just "hi".
                            if (!string.IsNullOrEmpty(attachment.Type) && !IsHasRecord && !IsHasPic)
                            {
                                _displayContent = Content + attachment.S3_url;
                            }
                        }
                    }
                    else if (MsgToSend != null)
                    {
                        // Reached only when Content is empty, i.e. for a locally created outgoing
                        // message.
                        _displayContent = MsgToSend.content;
                    }
                }
                return _displayContent;
            }

        }


        private string _displayContentShort;

        /// <summary>
        /// Preview text passed through ChineseWordHelper.GetString with 20. Content is trimmed
        /// first; the outgoing message's content is used only when Content is empty.
        /// </summary>
        public string DisplayContentShort
        {
            get
            {
                if (string.IsNullOrEmpty(_displayContentShort))
                {
                    if (!string.IsNullOrEmpty(Content))
                    {
                        // With exactly one attachment, the preview is set only for a non-picture,
                        // non-audio type and then carries the S3 address; a picture or audio
                        // attachment, or one with no type, leaves the preview null.
                        if (Attachments != null && Attachments._Attachments != null && Attachments._Attachments.Length == 1)
                        {
                            Attachment attachment = Attachments._Attachments[0];
                            // Only the Type text is tested here, unlike IsHasRecord, which also
                            // matches .amr and .wav names.
                            if (attachment.Type != null && !attachment.Type.Contains(imgTag) && !attachment.Type.Contains(audioTag))
                            {
                                _displayContentShort = ChineseWordHelper.GetString(Content.Trim() + attachment.S3_url, 20);
                            }
                        }
                        else
                        {
                            // Reached both with no attachments and with two or more.
                            _displayContentShort = ChineseWordHelper.GetString(Content.Trim(), 20);
                        }
                    }
                    else if (MsgToSend != null)
                    {
                        _displayContentShort = ChineseWordHelper.GetString(MsgToSend.content.Trim(), 20);
                    }
                }
                return _displayContentShort;
            }
            set
            {
                // Lets the owner replace the cached preview; the getter recomputes only when the
                // stored value is null or empty.
                _displayContentShort = value;
                RaisePropertyChanged("DisplayContentShort");
            }
        }

        [XmlElement("content")]
        public string Content { get; set; }

        private MsgSend _msgToSend;

        [XmlElement("UpMsg")]
        public MsgSend MsgToSend
        {
            get
            {
                return _msgToSend;
            }
            set
            {
                _msgToSend = value;
                // Notifies DisplayContentShort so bindings re-read it, but a preview already
                // cached from Content is kept because the getter only fills an empty cache.
                RaisePropertyChanged("DisplayContentShort");
                RaisePropertyChanged("MsgToSend");
            }
        }

        /// <summary>
        /// Holder for the downloaded picture, created lazily by ImageSource or SetImageSource; a
        /// null holder and an empty target are treated the same.
        /// </summary>
        private WeakReference<BitmapImage> bitmapImage;

        /// <summary>
        /// True only when the holder exists and still has a live target, so callers can tell
        /// whether a download has to run again.
        /// </summary>
        public bool IsImageDownloaded
        {
            get
            {
                if (bitmapImage != null && bitmapImage.Target != null && bitmapImage.IsAlive)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        [XmlIgnore]
        public ImageSource ImageSource
        {
            get
            {

                // Creating an empty holder here means SetImageSource and later reads share one
                // instance.
                if (bitmapImage == null)
                {
                    bitmapImage = new WeakReference<BitmapImage>(null);
                }

                if (bitmapImage.Target != null && bitmapImage.IsAlive)
                {
                    return bitmapImage.Target;
                }
                else
                {
                    // While no image is stored, the app-wide S_DefaultThumbnail resource is shown;
                    // the as cast yields null if that resource is missing or of another type.
                    return Application.Current.Resources["S_DefaultThumbnail"] as BitmapImage;
                }
            }
        }

        /// <summary>
        /// Stores a downloaded picture and notifies ImageSource so the binding swaps the
        /// placeholder for it.
        /// </summary>
        public void SetImageSource(BitmapImage img)
        {
            if (bitmapImage == null)
            {
                bitmapImage = new WeakReference<BitmapImage>(null);
            }
            bitmapImage.Target = img;
            RaisePropertyChanged("ImageSource");
        }

        [XmlIgnore]
        public ImageSource PictureSource { get; set; }


        /// <summary>
        /// Same lazy holder pattern as bitmapImage, but for the sender's portrait.
        /// </summary>
        private WeakReference<BitmapImage> profileBitmapImage;

        [XmlIgnore]
        public bool IsProfileImageLoaded
        {
            get
            {
                if (profileBitmapImage != null && profileBitmapImage.Target != null && profileBitmapImage.IsAlive)
                {
                    return true;
                }
                return false;
            }
        }

        [XmlIgnore]
        public ImageSource ProfileImageSource
        {
            get
            {
                if (profileBitmapImage == null)
                {
                    profileBitmapImage = new WeakReference<BitmapImage>(null);
                }
                if (profileBitmapImage.Target != null && profileBitmapImage.IsAlive)
                {
                    return profileBitmapImage.Target;
                }
                else
                {
                    // Placeholder is S_DefaultProfile instead of the thumbnail resource.
                    return Application.Current.Resources["S_DefaultProfile"] as BitmapImage;
                }
            }
        }

        /// <summary>
        /// Call after the portrait download completes; IsProfileImageLoaded turns true once the
        /// target is set.
        /// </summary>
        public void SetProfileImageSource(BitmapImage img)
        {
            if (profileBitmapImage == null)
            {
                profileBitmapImage = new WeakReference<BitmapImage>(null);
            }
            profileBitmapImage.Target = img;
            RaisePropertyChanged("ProfileImageSource");
        }

        private string _attachPicUrl;

        /// <summary>
        /// Thumbnail URL of a single picture attachment, or for an outgoing message the local
        /// filePath when fileName ends in .jpg or .png, in any case. The outgoing branch also runs
        /// when a value is already cached, but it only overwrites on a match.
        /// </summary>
        public string AttachPicUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_attachPicUrl) && Attachments != null && Attachments._Attachments != null && Attachments._Attachments.Length == 1)
                {
                    Attachment attachment = Attachments._Attachments[0];
                    if (attachment.Type != null && attachment.Type.Contains(imgTag))
                    {
                        _attachPicUrl = attachment.Thumbnail;
                    }
                }
                else if (MsgToSend != null)
                {
                    // Matches by file extension only, ignoring case in the current culture; names
                    // such as "a.JPG" or "b.png" qualify, "c.jpeg" does not.
                    if (MsgToSend.fileName.EndsWith(".jpg", StringComparison.CurrentCultureIgnoreCase) || MsgToSend.fileName.EndsWith(".png", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _attachPicUrl = MsgToSend.filePath;
                    }
                }
                return _attachPicUrl;
            }
            set
            {
                _attachPicUrl = value;
            }
        }

        private bool? isHasPic = null;


        /// <summary>
        /// True when the single attachment's type contains "image/", or, for an outgoing message,
        /// when fileName ends in .jpg or .png. Computed once on first read and cached, so later
        /// changes to Attachments or MsgToSend are not reflected.
        /// </summary>
        [XmlIgnore]
        public bool IsHasPic
        {
            get
            {

                if (isHasPic == null)
                {
                    // Set to false before the checks so that the cache is filled whichever branch
                    // runs.
                    isHasPic = false;
                    if (Attachments != null && Attachments._Attachments != null && Attachments._Attachments.Length == 1)
                    {
                        Attachment attachment = Attachments._Attachments[0];
                        if (attachment.Type != null && attachment.Type.Contains(imgTag))
                        {
                            isHasPic = true;
                        }
                    }
                    else if (MsgToSend != null && !string.IsNullOrEmpty(MsgToSend.fileName))
                    {
                        if (MsgToSend.fileName.EndsWith(".jpg", StringComparison.CurrentCultureIgnoreCase) || MsgToSend.fileName.EndsWith(".png", StringComparison.CurrentCultureIgnoreCase))
                        {
                            isHasPic = true;
                        }
                    }
                }

                return (bool)isHasPic;
            }
        }
        private bool? isHasLocation = null;
        [XmlIgnoreAttribute]
        public bool IsHasLocation
        {
            get
            {
                if (isHasLocation == null)
                {
                    isHasLocation = false;
                }
                return (bool)isHasLocation;
            }
        }

        /// <summary>
        /// Playback flag for a voice message, raised so the UI can switch its play indicator.
        /// </summary>
        private bool isPlaying = false;
        [XmlIgnoreAttribute]
        public bool IsPlaying
        {
            get
            {
                return isPlaying;
            }
            set
            {
                isPlaying = value;
                RaisePropertyChanged("IsPlaying");
            }
        }
        private bool? isHasRecord = null;
        /// <summary>
        /// True for a single attachment whose type contains "audio/" or whose name ends in .amr or
        /// .wav, or for an outgoing file with one of those extensions. Cached after the first read
        /// like IsHasPic.
        /// </summary>
        [XmlIgnoreAttribute]
        public bool IsHasRecord
        {
            get
            {
                if (isHasRecord == null)
                {
                    isHasRecord = false;
                    if (Attachments != null && Attachments._Attachments != null && Attachments._Attachments.Length == 1)
                    {
                        Attachment attachment = Attachments._Attachments[0];
                        // The name tests run only when Type is non-null; an attachment without a
                        // type is never treated as a recording.
                        if (attachment != null && attachment.Type != null
                            &&
                            (attachment.Type.Contains(audioTag)
                            ||
                            attachment.Name.EndsWith(".amr", StringComparison.CurrentCultureIgnoreCase)
                            ||
                            attachment.Name.EndsWith(".wav", StringComparison.CurrentCultureIgnoreCase))
                            )
                        {
                            isHasRecord = true;
                        }
                    }
                    else if (MsgToSend != null && !string.IsNullOrEmpty(MsgToSend.fileName))
                    {
                        if (MsgToSend.fileName.EndsWith(".amr", StringComparison.CurrentCultureIgnoreCase) || MsgToSend.fileName.EndsWith(".wav", StringComparison.CurrentCultureIgnoreCase))
                        {
                            isHasRecord = true;
                        }
                    }
                }

                return (bool)isHasRecord;
            }
        }


        /// <summary>
        /// Marks a message as newly arrived; the setter notifies so bindings can update their
        /// highlight.
        /// </summary>
        private bool _isNew;
        [XmlIgnore]
        public bool IsNew
        {
            get { return _isNew; }
            set
            {
                _isNew = value;
                RaisePropertyChanged("IsNew");
            }
        }

        private string _displayTime;

        public string DisplayTime
        {
            get
            {
                return _displayTime;

            }

        }

        /// <summary>
        /// Starts collapsed; the owner sets Visible on messages that should show a time stamp.
        /// </summary>
        private Visibility _isTimeVisible = Visibility.Collapsed;

        public Visibility IsTimeVisible
        {
            get
            {
                return _isTimeVisible;
            }
            set
            {
                _isTimeVisible = value;
                RaisePropertyChanged("IsTimeVisible");
            }
        }

        /// <summary>
        /// Clears the stored time and notifies DisplayTime so bindings re-read it.
        /// </summary>
        public void RefreshDisplayTime()
        {
            _displayTime = null;
            RaisePropertyChanged("DisplayTime");
        }

        private bool _isMore;

        /// <summary>
        /// Flag the owner sets on a list entry that stands for loading more messages.
        /// </summary>
        public bool IsMore
        {
            get
            {
                return _isMore;
            }
            set
            {
                _isMore = value;
                RaisePropertyChanged("IsMore");
            }
        }



    }

    /// <summary>
    /// Outgoing message persisted as &lt;UpMsg&gt;. Only dbID, content, ToUserId, fileName and
    /// filePath are serialized. After loading, curDate, UpState and the sizes come back at their
    /// defaults: the load time, NotSend and 0.
    /// </summary>
    [XmlRoot("UpMsg")]
    public class MsgSend : INotifyPropertyChanged
    {

        /// <summary>
        /// "-1" is the default id.
        /// </summary>
        private string _dbID = "-1";
        private string _content = "";
        private string _ToUserId = "";
        private string _fileName = "";
        private string _filePath = "";
        /// <summary>
        /// Taken when the object is created, which includes deserialization, because this field is
        /// not serialized.
        /// </summary>
        private DateTime _curDate = DateTime.Now;

        /// <summary>
        /// Starts as NotSend; UpState, TotalSize and SendedSize are runtime upload state only.
        /// </summary>
        private UploadState _upState = UploadState.NotSend;


        private double _totalSize = 0d;

        private double _SendedSize = 0d;

        [XmlElement("DBID")]
        public string dbID
        {
            get
            {
                return _dbID;
            }
            set
            {
                _dbID = value;
            }
        }

        [XmlElement("content")]
        public string content
        {
            get
            {
                return _content;
            }
            set
            {
                _content = value;
            }
        }
        [XmlElement("ToUserId")]
        public string ToUserId
        {
            get
            {
                return _ToUserId;
            }
            set
            {
                _ToUserId = value;
            }
        }

        [XmlElement("FileName")]
        public string fileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        [XmlElement("FilePath")]
        public string filePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                _filePath = value;
            }
        }

        [XmlIgnore]
        public DateTime curDate
        {
            get
            {
                return _curDate;
            }
            set
            {
                _curDate = value;
            }
        }

        [XmlIgnore]
        public UploadState UpState
        {
            get
            {
                return _upState;
            }
            set
            {
                _upState = value;
                // A failed upload resets progress, so SendedSize raises its own notification
                // before UpState does.
                if (_upState == UploadState.Failed)
                {
                    SendedSize = 0f;
                }
                this.RaisePropertyChanged("UpState");
            }

        }

        [XmlIgnore]
        public double TotalSize
        {
            get
            {
                return _totalSize;
            }
            set
            {
                _totalSize = value;
                this.RaisePropertyChanged("TotalSize");

            }

        }

        [XmlIgnore]
        public double SendedSize
        {
            get
            {
                return this._SendedSize;
            }
            set
            {
                this._SendedSize = value;
                this.RaisePropertyChanged("SendedSize");
            }

        }


        /// <summary>
        /// 属性改变时发生事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifications are posted to the UI dispatcher with BeginInvoke, so setters can run on
        /// upload threads. Listeners run later and read the value current at that time, not at the
        /// time of the set; those that left by then are not called.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            // Nothing is posted while there are no listeners.
            if (this.PropertyChanged != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    // The event is read again inside the posted action, so a handler removed in
                    // between is skipped and a handler added in between is called.
                    PropertyChangedEventHandler handler = this.PropertyChanged;
                    if (handler != null)
                    {
                        handler(this, new PropertyChangedEventArgs(propertyName));
                    }
                }));
            }
        }
    }

    /// <summary>
    /// Wrapper for the repeated attachment elements; Msg only uses the contents when the array has
    /// exactly one item.
    /// </summary>
    [XmlRoot("attachments")]
    public class Attachments
    {
        [XmlElement("attachment")]
        public Attachment[] _Attachments { get; set; }
    }

    /// <summary>
    /// One attached file as the server describes it; every field is text, including size, width (w)
    /// and height (h). Type is matched against "image/" and "audio/" by Msg.
    /// </summary>
    [XmlRoot("attachment")]
    public class Attachment
    {
        [XmlElement("fid")]
        public string Fid { get; set; }

        [XmlElement("sha1")]
        public string Sha1 { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("ctime")]
        public string Ctime { get; set; }

        [XmlElement("ltime")]
        public string Ltime { get; set; }

        [XmlElement("dir_id")]
        public string Dir_id { get; set; }

        [XmlElement("size")]
        public string Size { get; set; }

        [XmlElement("type")]
        public string Type { get; set; }

        [XmlElement("w")]
        public string W { get; set; }

        [XmlElement("h")]
        public string H { get; set; }

        [XmlElement("url")]
        public string Url { get; set; }

        [XmlElement("thumbnail")]
        public string Thumbnail { get; set; }

        [XmlElement("virus_scan")]
        public string Virus_scan { get; set; }

        [XmlElement("is_safe")]
        public string Is_safe { get; set; }

        [XmlElement("s3_url")]
        public string S3_url { get; set; }
    }

    /// <summary>
    /// Response to sending a message: Result is the status text, and Msg holds the stored message
    /// when one is returned.
    /// </summary>
    [XmlRootAttribute("rss")]
    public class SendMsgRes
    {
        [XmlElement("result")]
        public string Result { get; set; }

        [XmlElement("msg")]
        public SendedMsg Msg { get; set; }
    }

    /// <summary>
    /// Sent message as echoed back, with sender and recipient details and at most one attachment.
    /// </summary>
    public class SendedMsg
    {
        [XmlElement("time")]
        public string Time { get; set; }

        [XmlElement("send_type")]
        public string SendType { get; set; }

        [XmlElement("msgid")]
        public string MsgID { get; set; }

        [XmlElement("recipient_id")]
        public string RecipientId { get; set; }

        [XmlElement("recipient_nick")]
        public string RecipientNick { get; set; }

        [XmlElement("recipient_profile_image")]
        public string RecipientProfileImage { get; set; }

        [XmlElement("sender_id")]
        public string SenderId { get; set; }

        [XmlElement("sender_nick")]
        public string SenderNick { get; set; }

        [XmlElement("sender_profile_image")]
        public string SenderProfileImage { get; set; }

        [XmlElement("content")]
        public string Content { get; set; }

        [XmlElement("attachment")]
        public Attachment attachment { get; set; }

    }
}

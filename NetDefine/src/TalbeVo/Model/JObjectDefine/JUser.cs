/*
 * Models a user's profile as read from JSON, plus the in-app state shown for it. JUser adds
 * profile fields, stored credential bytes, a name cut to fit a display width, and a profile bitmap
 * held through a weak reference with a default image as fallback. JInnerUser holds another set of
 * server ids, with its gsid stored in JSON only as bytes. JUserInfor pairs one JUser with one
 * JInnerUser, sums the unread counters and posts their change notices through the UI dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace TalbeVo.Model.JObjectDefine
{
    using SinaBase;
    /// <summary>
    /// The two serializers see different members. LID, AutoSave, the three _Aes arrays and
    /// Status go only to JSON; the DataMember members go to both.
    /// </summary>
    [DataContract]
    [JsonObject(MemberSerialization.OptIn)]
    public class JUser : JItemBase
    {
        [JsonProperty("LID")]
        public string LID { get; set; }
        [JsonIgnore]
        public string LPW { get; set; }
        [JsonProperty("LPW_Aes")]
        public byte[] LPW_Aes { get; set; }
        //当登录成功时是否自动保存此用户
        bool autoSave = true;

        /// <summary>
        /// Saved under "autoSave". It starts true on a new JUser and stays true when the JSON lacks
        /// the key.
        /// </summary>
        [JsonProperty("autoSave")]
        public bool AutoSave
        {
            get { return autoSave; }
            set { autoSave = value; }
        }

        /// <summary>
        /// The plain tokens and password are never written to JSON. Only the _Aes byte arrays
        /// are, so a JSON round trip keeps just those.
        /// </summary>
        [JsonIgnore]
        public string accessToken { get; set; }
        [JsonIgnore]
        public string accessTokenSecrect { get; set; }
        [JsonProperty("accessToken_Aes")]
        public byte[] accessToken_Aes { get; set; }
        [JsonProperty("accessTokenSecrect_Aes")]
        public byte[] accessTokenSecrect_Aes { get; set; }

        /// <summary>
        /// Width limit, in counted units, used by DisplayName; DisplayNameNoImage uses the literals
        /// 16, 17 and 18 instead.
        /// </summary>
        private const int screenNameLength = 12;

        /// <summary>
        /// Cuts ScreenName to a budget of 16 counted units. Each ideograph in the regex range, each
        /// uppercase letter and each 'm' or 'w' counts 2; every other char counts 1. pos keeps the
        /// last index where the running count hit 17 or 18. For example, 9 ideographs total 18 and
        /// stay whole, while 10 ideographs (total 20, pos 8) give the first 8 plus "...". A total
        /// of 17 drops the last char and adds "...".
        /// </summary>
        public string DisplayNameNoImage
        {
            get
            {
                if (string.IsNullOrEmpty(ScreenName))
                    return "";
                Regex zhRegex = new Regex("[\\u4e00-\\u9fa5]", RegexOptions.IgnoreCase);//判断是不是中文
                int printCount = 0;//记录计数
                int pos = 0;
                for (int i = 0; i < ScreenName.Length; i++)
                {
                    // Each UTF-16 char is tested on its own, so a digit, or any lowercase letter
                    // other than m and w, counts 1.
                    if (zhRegex.IsMatch(ScreenName[i].ToString()))//如果是中文
                    {
                        printCount += 2;
                    }
                    else if (Char.IsUpper(ScreenName[i]) || ScreenName[i] == 'm' || ScreenName[i] == 'w')
                    {
                        printCount += 2;
                    }
                    else//一个英文一个计数
                    {
                        printCount++;
                    }
                    // Steps are 1 or 2, so any total of 17 or more passes through 17 or 18, and
                    // pos is always set before it is used.
                    if (printCount == 17 || printCount == 18)
                    {
                        pos = i;
                    }
                }
                if (printCount == 18)
                    return ScreenName.Substring(0, pos + 1);
                if (printCount > 16)
                    return ScreenName.Substring(0, pos) + "...";
                return ScreenName;
            }
        }
        //截断字符串单独处理，中文英文等，大概添加icon后15个长度大小截断
        public string DisplayName
        {
            // Same counting as DisplayNameNoImage, with a budget of screenNameLength (12) and
            // marks at 13 and 14. Seven ideographs total exactly 14 and stay whole. Eight
            // ideographs total 16 with pos 6, giving the first 6 plus "...". Thirteen lowercase
            // letters other than m and w total 13 with pos 12, giving the first 12 plus "...".
            get
            {
                if (String.IsNullOrEmpty(ScreenName))
                    return "";
                Regex zhRegex = new Regex("[\\u4e00-\\u9fa5]", RegexOptions.IgnoreCase);//判断是不是中文
                int printCount = 0;//记录计数
                int pos = 0;
                for (int i = 0; i < ScreenName.Length; i++)
                {
                    if (zhRegex.IsMatch(ScreenName[i].ToString()))//如果是中文
                    {
                        printCount += 2;
                    }
                    else if (Char.IsUpper(ScreenName[i]) || ScreenName[i] == 'm' || ScreenName[i] == 'w')
                    {
                        printCount += 2;
                    }
                    else//一个英文一个计数
                    {
                        printCount++;
                    }
                    if (printCount == 13 || printCount == 14)
                    {
                        pos = i;
                    }
                }
                // A total of exactly 14 was reached on the last char, so pos is the last index and
                // this returns the whole name.
                if (printCount == 14)
                    return ScreenName.Substring(0, pos + 1);
                if (printCount > screenNameLength)
                    return ScreenName.Substring(0, pos) + "...";
                return ScreenName;
            }
        }

        private string _screenName;
        [JsonProperty("screen_name"), DataMember]
        public string ScreenName
        {
            get { return _screenName; }
            set { _screenName = value; RaisePropertyChanged("ScreenName"); }
        }
        [DataMember, JsonProperty("name")]
        public string Name { get; set; }
        [DataMember, JsonProperty("province")]
        public string Province { get; set; }
        [DataMember, JsonProperty("city")]
        public string City { get; set; }
        [DataMember, JsonProperty("location")]
        public string Location { get; set; }

        private string _description;
        [DataMember, JsonProperty("description")]
        public string Description
        {
            get { return _description; }
            set { _description = value; RaisePropertyChanged("Description"); }
        }
        [JsonProperty("url"), DataMember]
        public string Url { get; set; }

        [DataMember, JsonProperty("profile_image_url")]
        public string ProfileImageUrl { get; set; }
        /// <summary>
        /// Held through WeakReference&lt;BitmapImage&gt;. The bitmap counts as loaded only while
        /// Target is non-null and IsAlive is true.
        /// </summary>
        WeakReference<BitmapImage> bitmapImage;
        public bool IsImageLoaded
        {
            get
            {
                if (bitmapImage != null && bitmapImage.Target != null && bitmapImage.IsAlive)
                    return true;
                return false;
            }
        }

        public System.Windows.Media.ImageSource ImageSource
        {
            get
            {
                // The weak reference is created empty on first read. Without a live bitmap, the
                // getter returns the S_DefaultProfile application resource cast to BitmapImage, or
                // null if that resource is not one.
                if (bitmapImage == null)
                    bitmapImage = new WeakReference<BitmapImage>(null);
                if (bitmapImage.Target != null && bitmapImage.IsAlive)
                {
                    return bitmapImage.Target;
                }
                return Application.Current.Resources["S_DefaultProfile"] as BitmapImage;
            }
        }

        /// <summary>
        /// Stores the bitmap and raises ImageSource so bindings read the getter again; passing null
        /// sends the getter back to the default image.
        /// </summary>
        public void SetProfileImageSource(BitmapImage img)
        {
            if (bitmapImage == null)
                bitmapImage = new WeakReference<BitmapImage>(null);
            bitmapImage.Target = img;
            RaisePropertyChanged("ImageSource");
        }

        /// <summary>
        /// Derived from ProfileImageUrl by replacing every "/50/" segment with "/180/". A URL
        /// without that segment comes back unchanged, and a null or empty one gives "".
        /// </summary>
        public string BigProfileImageUrl
        {
            get
            {
                string profileImageUrl = ProfileImageUrl;
                if (profileImageUrl != null && profileImageUrl.Length > 0)
                    return profileImageUrl.Replace("/50/", "/180/");
                return "";
            }
        }
        [DataMember, JsonProperty("domain")]
        public string Domain { get; set; }
        [DataMember,JsonProperty("gender")]
        public string Gender { get; set; }
        [DataMember, JsonProperty("followers_count")]
        public int FollowersCount { get; set; }
        [DataMember, JsonProperty("friends_count")]
        public int FriendsCount { get; set; }
        [DataMember, JsonProperty("statuses_count")]
        public int StatusesCount { get; set; }
        [DataMember, JsonProperty("favourites_count")]
        public int FavouritesCount { get; set; }
        [DataMember, JsonProperty("created_at")]
        public string CreatedAt { get; set; }
        [DataMember, JsonProperty("following")]
        public bool Following { get; set; }
        [DataMember, JsonProperty("verified")]
        public bool Verified { get; set; }
        [DataMember, JsonProperty("allow_all_act_msg")]
        public bool AllowAllAtMsg { get; set; }
        [DataMember, JsonProperty("geo_enabled")]
        public bool GeoEnabled { get; set; }

        [JsonProperty("status")]
        public JStatus Status { get; set; }
        /// <summary>
        /// HasGetRelation and every member after it have no serialization attributes, so they exist
        /// only in memory.
        /// </summary>
        public bool HasGetRelation { get; set; }
        bool _isFollowedBy;
        public bool IsFollowedBy
        {
            get { return _isFollowedBy; }
            set { _isFollowedBy = value; RaisePropertyChanged("IsFollowedBy"); }
        }
        bool _isFollowing;
        public bool IsFollowing
        {
            get { return _isFollowing; }
            set { _isFollowing = value; RaisePropertyChanged("IsFollowing"); }
        }

        private string _spelling;
        //用户名拼写
        public string Spelling
        {
            get { return _spelling; }
            set { _spelling = value; RaisePropertyChanged("Spelling"); }
        }
        private int _unreadMessage = 0;

        public int UnreadMessage
        {
            get { return _unreadMessage; }
            set { _unreadMessage = value; RaisePropertyChanged("UnreadMessage"); }
        }
        private string _dmcreatedAt;
        public string DMCreatedAt
        {
            get { return _dmcreatedAt; }
            set { _dmcreatedAt = value; RaisePropertyChanged("DMCreatedAt"); }
        }
        private string _dmMessage;
        public string DMMessage
        {
            get
            {
                // Reads as "" rather than null when nothing is set, while the field itself may
                // stay null.
                if (string.IsNullOrEmpty(_dmMessage))
                    return "";
                else
                    return _dmMessage;
            }
            set { _dmMessage = value; RaisePropertyChanged("DMMessage"); }
        }
    }

    /// <summary>
    /// Plain class without change notification; opt-in means only members with JsonProperty are
    /// written.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JInnerUser
    {
        [JsonProperty("LID")]
        public string LID { get; set; }

        /// <summary>
        /// After a JSON round trip Gsid stays null until set again, since only Gsid_Aes is stored.
        /// </summary>
        [JsonIgnore]
        public string Gsid { get; set; }

        [JsonProperty("gsid_Aes")]
        public byte[] Gsid_Aes { get; set; }

        //服务器返回的
        [JsonProperty("sid")]
        public string Sid { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("uid")]
        public string Uid { get; set; }

        [JsonProperty("nick")]
        public string Nick { get; set; }
    }

    /// <summary>
    /// Does not derive from ObservableObject and declares its own public RaisePropertyChanged, so
    /// outside code can raise notifications on it.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JUserInfor : System.ComponentModel.INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            // The handler is copied to a local, so a handler removed between the check and the
            // call cannot leave a null delegate to invoke.
            var clone = PropertyChanged;
            if (clone != null)
            {
                clone(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        [JsonProperty("user")]
        public JUser OpenUser { get; set; }

        [JsonProperty("rss")]
        public JInnerUser InnerUser { get; set; }

        JUnreadCount _unRead;
        [JsonIgnore]
        public int TotalCount
        {
            // Sum of comments, direct messages, mentions and followers from the current Unread
            // object, or 0 when none is set.
            get
            {
                if (_unRead == null)
                    return 0;
                return _unRead.Comments + _unRead.Dm + _unRead.Mentions + _unRead.Followers;
            }
        }

        [JsonIgnore]
        public JUnreadCount Unread
        {
            get { return _unRead; }
            // The field is set at once, but both notices are queued on the UI dispatcher.
            // Listeners therefore receive them later and on the UI thread, even when this setter
            // runs elsewhere.
            set
            {
                _unRead = value;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.RaisePropertyChanged("Unread");
                    this.RaisePropertyChanged("TotalCount");
                });
            }
        }

        public void RaiseUnreadChanged()
        {
            // This is for counters changed inside the current Unread object; "TotalCount" is
            // raised too, as it is derived from them.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                this.RaisePropertyChanged("Unread");
                this.RaisePropertyChanged("TotalCount");
            });
        }

        [JsonProperty("headImage")]
        public string HeadImage{get;set;}

        [JsonProperty("bigHeadImage")]
        public string BigHeadImage { get; set; }

        /// <summary>
        /// Both parts are created here, so OpenUser and InnerUser are non-null on a new object, and
        /// JSON lacking "user" or "rss" leaves these empty instances in place.
        /// </summary>
        public JUserInfor()
        {
            OpenUser = new JUser();
            InnerUser = new JInnerUser();
        }
    }
}

using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Converters;

namespace TalbeVo.Model.JObjectDefine
{
    using SinaBase;
    //添加[JsonObject]特性用以设定数据字段的序列化，可提高性能，
    //需要调用函数的构造器形式来进行数据反序列化
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class JStatus : JItemBase
    {       
        /// <summary>
        /// Both badges start collapsed so a post with no counts set shows neither the forward nor
        /// the comment icon.
        /// </summary>
        public JStatus()
        {
            FowardImgVisible = Visibility.Collapsed;//默认是collapsed
            CommentImgVisible = Visibility.Collapsed;
        }

        private int _fowardCount = 0;

        public int FowardCount
        {
            get { return _fowardCount; }
            // Any count above zero shows the forward icon; zero or negative collapses it. Both
            // names are raised because FowardImgVisible has no notification of its own.
            set
            {
                _fowardCount = value;
                if (_fowardCount > 0)
                {
                    FowardImgVisible = Visibility.Visible;
                }
                else
                {
                    FowardImgVisible = Visibility.Collapsed;
                }
                RaisePropertyChanged("FowardCount");
                RaisePropertyChanged("FowardImgVisible");
            }
        }

        private int _commentCount = 0;

        public int CommentCount
        {
            get { return _commentCount; }
            // Same rule as FowardCount: CommentImgVisible follows the count and is announced here,
            // not by its own setter.
            set
            {
                _commentCount =value;
                if (_commentCount > 0)
                {
                    CommentImgVisible = Visibility.Visible;
                }
                else
                {
                    CommentImgVisible = Visibility.Collapsed;
                }
                RaisePropertyChanged("CommentCount");
                RaisePropertyChanged("CommentImgVisible");
            }
        }

        public Visibility FowardImgVisible { set; get; }

        public Visibility CommentImgVisible { set; get; }

        /// <summary>
        /// Does nothing; callers may invoke it, but it raises nothing.
        /// </summary>
        public void RaiseTimeChanged()
        {         
        }

        public string DisplayCreateAt{set;get;}       

        private string _createdAt;
        [JsonProperty("created_at")]
        public string Create_at
        {
            get { return _createdAt; }
            set
            {
                _createdAt = value;
            }
        }

        private string _text;
        [JsonProperty("text")]
        public string Text
        {
            get { return _text; }
            // Strips only the paragraph separator U+2029 from both ends; a null value throws, so
            // JSON null text fails deserialization.
            set
            {
                _text = value.Trim(new char[] { '\u2029' });                
            }
        }

        public string From { set; get; }
        private string _source;
        [JsonProperty("source")]
        public string Source
        {
            get { return _source; }
            set
            {
                _source = value;
                if (!string.IsNullOrEmpty(_source))
                {
                    var startIndex = _source.IndexOf(">");
                    if (-1 != startIndex)
                    {
                        var endIndex = _source.IndexOf("</a>", startIndex, Source.Length - startIndex);
                        From = -1 != endIndex ? _source.Substring(startIndex + 1, endIndex - startIndex - 1) : From;
                    }
                }
                RaisePropertyChanged("From");
            }
        }

        private bool _favorite;
        [JsonProperty("favorited")]
        public bool Favorited
        {
            get { return _favorite; }
            set
            {
                _favorite = value;
                RaisePropertyChanged("Favorited");
            }
        }

        [JsonProperty]
        public bool Truncated { get; set; }

        ///回复的消息ID
        [JsonProperty("in_reply_to_status_id")]
        public string ReplyStatusId { get; set; }

        ///回复的用户ID
        [JsonProperty("in_reply_to_user_id")]
        public string ReplyUserId { get; set; }

        [JsonProperty("thumbnail_pic")]
        public string ThumbnailPic { get; set; }

        [JsonProperty("bmiddle_pic")]
        public string BmiddlePic { get; set; }

        [JsonProperty("original_pic")]
        public string OriginalPic { get; set; }

        ///回复的用户昵称
        [JsonProperty("in_reply_to_screen_name")]
        public string ReplyScreenName { get; set; }

        /// <summary> 用户信息 </summary>
        [JsonProperty("user")]
        public JUser User { get; set; }

        /// <summary> 被转发的原微博信息字段在这里 </summary>
        [JsonProperty("retweeted_status")]
        public JStatus RetweetedStatus { get; set; }

        [JsonProperty("geo")]
        public JGeo GeoInfo { get; set; }

        private bool? _isHasLocation = null;
        /// <summary> 是否带有地理信息 </summary>
        public bool IsHasLocation
        {
            // Computed once and cached; later changes to GeoInfo do not update the answer.
            get
            {
                if (_isHasLocation == null)
                {
                    if (GeoInfo != null && GeoInfo.Coordinates != null && GeoInfo.Coordinates.Count == 2)
                    {
                        double longitude = 0;
                        double latitude = 0;
                        
                        // Conversion reads dot-decimal text whatever the culture and throws on
                        // unparsable text. A point at exactly 0,0 counts as no location, but one
                        // zero coordinate alone still counts.
                        longitude= System.Convert.ToDouble(GeoInfo.Coordinates[0], System.Globalization.CultureInfo.InvariantCulture);
                        latitude = System.Convert.ToDouble(GeoInfo.Coordinates[1], System.Globalization.CultureInfo.InvariantCulture);
                        if (longitude != 0 || latitude != 0)
                        { 
                            _isHasLocation = true;
                        }
                        else
                        {
                            _isHasLocation = false;
                        }
                    }
                    else
                    {
                        _isHasLocation = false;
                    }
                }
                // _isHasLocation is always set by this point, so Value cannot throw.
                return _isHasLocation.Value;
            }
        }

        /// <summary>
        /// Weak reference so the decoded thumbnail can be reclaimed under memory pressure; readers
        /// fall back to a default image.
        /// </summary>
        WeakReference<BitmapImage> bitmapImage = null;

        /// <summary>
        /// Passing null clears the image; bindings refresh through the ImageSource change event.
        /// </summary>
        public void SetImageSource(BitmapImage source)
        {
            if (bitmapImage == null)
            {
                bitmapImage = new WeakReference<BitmapImage>(null);
            }
            bitmapImage.Target = source;

            this.RaisePropertyChanged("ImageSource");
        }
        
        public bool IsImageLoaded
        {
            get
            {
                if (bitmapImage != null && bitmapImage.Target != null && bitmapImage.IsAlive)
                    return true;

                return  false;
            }
        }

        public ImageSource ImageSource
        {
            // When the weak target has been collected or never set, the shared S_DefaultThumbnail
            // resource is returned, so this never yields null unless that resource is missing.
            get
            {
                if (bitmapImage == null)
                {
                    bitmapImage = new WeakReference<BitmapImage>(null);
                }
                if (bitmapImage.Target != null && bitmapImage.IsAlive)
                {
                    return bitmapImage.Target;
                }
                return (BitmapImage)Application.Current.Resources["S_DefaultThumbnail"];
            }
        }

        private bool? _isHavePic = null;
        public bool IsHavePic
        {
            // Cached on first read. True when this post has an original image or its retweeted
            // post has a middle-size image; later changes to those fields are ignored.
            get
            {
                if (_isHavePic == null)
                {
                    if (!string.IsNullOrEmpty(this.OriginalPic) ||
                        RetweetedStatus != null && !string.IsNullOrEmpty(RetweetedStatus.BmiddlePic))
                    {
                        _isHavePic = true;
                    }
                    else
                    {
                        _isHavePic = false;
                    }
                }
                return _isHavePic.Value;
            }
        }

        //用于判断原图是否已经下载
        public bool IsBigImageDownloaded
        {
            get;
            set;
        }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class JGeo
    {
        /// <summary> Point </summary>
        [JsonProperty("type")]
        public string type { get; set; }

        /// <summary> 纬度 经度 </summary>
        [JsonProperty("coordinates")]
        public List<string> Coordinates { get; set; }
        
        /// <summary>
        /// Both coordinates must be nonzero here, stricter than IsHasLocation; e.g. "0","31.2"
        /// gives "" here yet counts as a location there. Input and output are dot-decimal whatever
        /// the culture.
        /// </summary>
        public override string ToString()
        {
            if (Coordinates != null && Coordinates.Count == 2)
            {
                double longitude = System.Convert.ToDouble(Coordinates[0], System.Globalization.CultureInfo.InvariantCulture);
                double latitude = System.Convert.ToDouble(Coordinates[1], System.Globalization.CultureInfo.InvariantCulture);
                if (longitude != 0 && latitude != 0)
                {
                    return longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + latitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    return "";
                }
            }
            return "";
        }
    }
}

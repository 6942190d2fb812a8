/*
 * Models a status post read from a status XML element, with its author, an optional retweeted
 * status, a geo point and a source link. The counts, text, source, favorite flag and paging flags
 * raise PropertyChanged when set so bound views refresh; the other XML fields are plain. Derived
 * properties give a display source, tell whether a location or picture exists, and supply a
 * thumbnail that falls back to a default resource until SetImageSource provides one.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;


namespace NetDefine
{
    using SinaBase;
    /// <summary>
    /// 微博对象
    /// </summary>
    [XmlRoot("status")]
    public class Status : INotifyPropertyChanged
    {
        /// <summary>
        /// 属性被改变事件，供绑定的控件监听属性值改变事件。
        /// </summary>	
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 激发属性已经改变事件
        /// </summary>
        /// <param name="propertyName"></param>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// 转发数
        /// </summary>
        private int _fowardCount = 0;

        /// <summary>
        /// 评论数
        /// </summary>
        private int _commentCount = 0;

        /// <summary>
        /// 设置转发数对应的属性
        /// </summary>
        public int FowardCount
        {
            // The forward and comment counts are not mapped to XML, so they start at 0 and are set
            // by code; each set raises its own change.
            get
            {
                return _fowardCount;
            }
            set
            {
                _fowardCount = value;
                RaisePropertyChanged("FowardCount");
            }
        }

        /// <summary>
        /// 设置评论数对应的属性
        /// </summary>
        public int CommentCount
        {
            get
            {
                return _commentCount;
            }
            set
            {
                _commentCount = value;
                RaisePropertyChanged("CommentCount");
            }
        }

        /// <summary>
        /// 设置微博创建时间对应属性
        /// </summary>
        public void RaiseTimeChanged()
        {
            // Raises a change for Create_at without altering it, so bindings read and format it
            // again.
            RaisePropertyChanged("Create_at");
        }

        /// <summary>
        /// Read from a NewFlag attribute on the status element; setting it raises nothing.
        /// </summary>
        [XmlAttribute("NewFlag")]
        public bool IsNewFlag { get; set; }


        /// <summary>
        /// 微博创建时间
        /// </summary>
        [XmlElement("created_at")]
        public string Create_at { get; set; }

        /// <summary>
        /// 微博id
        /// </summary>
        [XmlElement("id")]
        public string Id { get; set; }

        /// <summary>
        /// 微博内容
        /// </summary>
        private string _text;
        [XmlElement("text")]
        public string Text
        {
            get
            {
                // Paragraph separators (U+2029) are stripped from both ends of the returned text,
                // while the stored value keeps them. Separators inside the text are left alone.
                // A text never set stays null.
                return null == _text ? null : _text.Trim(new char[] {'\u2029'});
            }
            set
            {
                // The raw value is stored and trimming happens on each read.
                _text = value;
                RaisePropertyChanged("Text");
            }
        }

        /// <summary>
        /// 微博from内容
        /// </summary>
        public string From
        {
            get
            {
                // Gives the link text of the source's a element, or an empty string when the
                // source or its link is missing.
                if (Source != null && Source._A != null)
                {
                    return Source._A.AValue;
                }
                else
                {
                    return "";
                }
            }
        }

        private Source _source;
        [XmlElement("source")]
        public Source Source
        {
            get
            {
                return _source;
            }
            set
            {
                // Raises From rather than Source, because From is computed from the source.
                _source = value;
                RaisePropertyChanged("From");
            }
        }

        private bool _favorite;
        [XmlElement("favorited")]
        public bool Favorited 
        {
            get
            {
                return _favorite;
            }
            set
            {
                _favorite = value;
                RaisePropertyChanged("Favorited");
            }
        }

        /// <summary>
        /// Truncated and the reply and picture fields below are plain XML values that raise no
        /// change.
        /// </summary>
        [XmlElement("truncated")]
        public bool Truncated { get; set; }

        /// <summary>
        /// 评论微博的ID
        /// </summary>
        [XmlElement("in_reply_to_status_id")]
        public string ReplyStatusId { get; set; }

        /// <summary>
        /// 评论的用户ID
        /// </summary>
        [XmlElement("in_reply_to_user_id")]
        public string ReplyUserId { get; set; }

        /// <summary>
        /// 缩略图
        /// </summary>
        [XmlElement("thumbnail_pic")]
        public string ThumbnailPic { get; set; }

        /// <summary>
        /// 中图(bmiddle_pic替代)，len=240
        /// </summary>
        [XmlElement("bmiddle_pic")]
        public string BmiddlePic { get; set; }

        /// <summary>
        /// 原图url，若不存在则为空(len=360)
        /// </summary>
        [XmlElement("original_pic")] 
        public string OriginalPic { get; set; }

        /// <summary>
        /// 评论微博的昵称
        /// </summary>
        [XmlElement("in_reply_to_screen_name")]
        public string ReplyScreenName { get; set; }

        [XmlElement("user")] 
        public User User { get; set; }

        /// <summary>
        /// A nested Status of the same type, so its own derived properties work on the retweeted
        /// post.
        /// </summary>
        [XmlElement("retweeted_status")]
        public Status RetweetedStatus { get; set; }

        [XmlElement("geo")]
        public Geo GeoInfo { get; set; }

        /// <summary>
        /// 微博是否有坐标
        /// </summary>
        public bool IsHasLocation
        {
            get
            {
                string point = "";

                // The status's own point is preferred; the retweeted status's point is used only
                // when its own is missing or empty.
                if (null != this.GeoInfo && !string.IsNullOrEmpty(this.GeoInfo.Point))
                {
                    point = this.GeoInfo.Point;
                }
                else if (null != this.RetweetedStatus
                    && null != this.RetweetedStatus.GeoInfo
                    && !string.IsNullOrEmpty(this.RetweetedStatus.GeoInfo.Point))
                {
                    point = this.RetweetedStatus.GeoInfo.Point;
                }

                if (!string.IsNullOrEmpty(point))
                {
                    //经度+空格+纬度
                    string[] points = point.Split(new char[] { ' ' });

                    // The point must split on single spaces into exactly two parts: "39.9 116.4"
                    // passes, while a double space gives three parts and returns false.
                    // InvariantCulture makes the dot the decimal separator whatever the device
                    // culture.
                    if (points.Length == 2)  //数据格式正确:超过两位应该数据错误
                    {                        
                        double latitude = Convert.ToDouble(points[0], System.Globalization.CultureInfo.InvariantCulture);
                        double longitude = Convert.ToDouble(points[1], System.Globalization.CultureInfo.InvariantCulture);

                        // A point of "0 0" counts as no location.
                        if (!(latitude == 0 && longitude == 0))  //坐标不为0
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// 图片是否已经加载
        /// </summary>
        public bool IsImageLoaded
        {
            // Loaded means the holder exists and its target is non-null and alive; before any
            // SetImageSource call this is false.
            get
            {
                //是否已经有
                if (null != bitmapImage
                    && null != bitmapImage.Target
                    && bitmapImage.IsAlive)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// 缩略图
        /// </summary>
        private WeakReference<BitmapImage> bitmapImage;
        public ImageSource ImageSource
        {
            // Creates the empty holder on first read, then returns the stored image, or else the
            // S_DefaultThumbnail application resource; the as-cast gives null if that resource is
            // not a BitmapImage.
            get
            {
                //无库存 则进行设置
                if (null == bitmapImage)
                {
                    bitmapImage = new WeakReference<BitmapImage>(null);
                }

                //判断是否已经有下载过
                if (null != bitmapImage.Target
                    && bitmapImage.IsAlive)
                {
                    return bitmapImage.Target;
                }
                else
                {
                    //默认缩略图
                    return Application.Current.Resources["S_DefaultThumbnail"] as BitmapImage;
                }
            }
        }

        /// <summary>
        /// Stores the image in the holder, creating the holder if needed, and raises ImageSource so
        /// bound controls read the getter again; passing null makes the getter fall back to the
        /// default thumbnail.
        /// </summary>
        public void SetImageSource(BitmapImage source)
        {
            //无库存 则进行设置
            if (null == bitmapImage)
            {
                bitmapImage = new WeakReference<BitmapImage>(null);
            }
            bitmapImage.Target = source;
            RaisePropertyChanged("ImageSource");
        }

        private bool _isFirst;
        /// <summary>
        /// IsFirst and IsMore are not in the XML; code sets them, and each set raises a change even
        /// when the value is the same.
        /// </summary>
        public bool IsFirst
        {
            get
            {
                return _isFirst;
            }
            set
            {
                _isFirst = value;
                RaisePropertyChanged("IsFirst");
            }
        }

        private bool _isMore;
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

        public bool IsHavePic
        {
            get
            {
                // True when this status has an original picture URL, or when the retweeted status
                // has a middle-size picture URL; no other picture fields are checked.
                if (!string.IsNullOrEmpty(this.OriginalPic) || (null != RetweetedStatus && !string.IsNullOrEmpty(RetweetedStatus.BmiddlePic)))
                {
                    return true;
                }
                return false;
            }
        }
    }

    public class Geo
    {
        /// <summary>
        /// The point element is matched only in the namespace given here, not the default one.
        /// </summary>
        [XmlElement("point", Namespace = "http://www.georss.org/georss")]
        public string Point { get; set; }
    }

    public class Source
    {
        /// <summary>
        /// Maps the a child of source; its href attribute and its text become Href and AValue in A.
        /// </summary>
        [XmlElement("a", typeof(A))]
        public A _A{ get; set; }
    }

    public class A 
    {
        [XmlAttribute("href")]
        public string Href { get; set; }

        [XmlText]
        public string AValue { get; set; }
    }
}

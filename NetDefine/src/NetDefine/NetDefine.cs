/*
 * Declares XML response shapes for relationships, trends, search history, URL conversion, version
 * checks, map images, group lists and a list of info items. XmlSerializer maps them through the
 * element and root names in their attributes. Most fields are strings, so counts, flags and
 * timestamps stay as text for callers to parse. HotTrends and GetTrend raise PropertyChanged for a
 * few properties so bound lists refresh, and Trend and GetTrend derive a hashtag string from their
 * word.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;

namespace NetDefine
{
    /// <summary>
    /// Pairs the two sides of a relationship. SourceUser and TargetUser carry the same fields, with
    /// following and followed_by kept as text rather than bool.
    /// </summary>
    [XmlRoot("relationship")]
    public class RelationShip
    {
        [XmlElement("source")]
        public SourceUser Source { get; set; }

        [XmlElement("target")]
        public TargetUser Target { get; set; }
    }

    /// <summary>
    /// Has no XmlRoot, so it is read only as a child of relationship, as is TargetUser.
    /// </summary>
    public class SourceUser
    {
        [XmlElement("id")]
        public string Id { get; set; }

        [XmlElement("screen_name")]
        public string ScreenName { get; set; }
  
        [XmlElement("following")]
        public string Following { get; set; }

        [XmlElement("followed_by")]
        public string FollowedBy { get; set; }

        [XmlElement("notifications_enabled")]
        public string NotificationsEnabled { get; set; }
    }

    public class TargetUser
    {
        [XmlElement("id")]
        public string Id { get; set; }

        [XmlElement("screen_name")]
        public string ScreenName { get; set; }

        [XmlElement("following")]
        public string Following { get; set; }
        [XmlElement("followed_by")]
        public string FollowedBy { get; set; }

        [XmlElement("notifications_enabled")]
        public string NotificationsEnabled { get; set; }
    }

    /// <summary>
    /// The whole text content of the friends element lands in ResultValue as a string.
    /// </summary>
    [XmlRoot("friends")]
    public class Friends
    {
        [XmlText]
        public string ResultValue { get; set; }
    }

    /// <summary>
    /// Without XML attributes, XmlSerializer uses the property name, so ID maps to an element named
    /// ID.
    /// </summary>
    public class ReturnID
    {
        public string ID { get; set; }
    }

    /// <summary>
    /// Shares the rss root name with other types here, so the type chosen for deserializing decides
    /// which fields are read.
    /// </summary>
    [XmlRoot("rss")]
    public class ModifyUserInfo
    {
        [XmlElement("sid")]
        public string Sid { get; set; }

        [XmlElement("result")]
        public string Result { get; set; }

        [XmlElement("nick")]
        public string Nick { get; set; }
    }

    /// <summary>
    /// 热门话题返回结果
    /// </summary>
    [XmlRoot("trends")]
    public class HotTrends : INotifyPropertyChanged
    {
        /// <summary>
        /// 时间戳
        /// </summary>
        [XmlElement("time")]
        public string Time { get; set; }

        /// <summary>
        /// Backing field for Trends; replacing the list raises a change, but adding to or removing
        /// from it raises nothing.
        /// </summary>
        private List<Trend> _trends;

        /// <summary>
        /// 热门话题列表
        /// </summary>
        [XmlElement("trend")]
        public List<Trend> Trends
        {
            get { return _trends; }
            set
            {
                _trends = value; RaisePropertyChanged("Trends");
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public HotTrends()
        {
            // Assigns through the property, so the list is never null after construction; the
            // change event fires before any listener can be attached.
            Trends = new List<Trend>();
        }

        /// <summary>
        /// History只用到这个字段
        /// </summary>
        [XmlElement("as_of")]
        public string AsOf { get; set; }

        #region INotifyPropertyChanged 成员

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

        #endregion
    }

    /// <summary>
    /// The lowercase name and query properties map to the name and query child elements of each
    /// trend.
    /// </summary>
    [XmlRoot("trend")]
    public class Trend
    {
        /// <summary>
        /// 话题名
        /// </summary>
        [XmlElement("name")]
        public string name { get; set; }

        /// <summary>
        /// 搜索查询时使用
        /// </summary>
        [XmlElement("query")]
        public string query { get; set; }

        /// <summary>
        /// Wraps the name in hash marks, so name "abc" gives "#abc#". A null name gives "##"
        /// because string concatenation treats null as empty.
        /// </summary>
        public string Topic
        {
            get
            {
                return "#" + name + "#";
            }
        }
    }

    /// <summary>
    /// 历史搜索记录
    /// </summary>
    public class SearchHistory : Hammock.Model.PropertyChangedBase
    {
        /// <summary>
        /// 搜索过的关键词列表
        /// </summary>
        [XmlElement("Keywords")]
        public List<string> Keywords;

        /// <summary>
        /// Keywords is a public field, so assigning it or changing its contents raises no change
        /// notification from this class.
        /// </summary>
        public SearchHistory()
        {
            Keywords = new List<string>();
        }
    }

    /// <summary>
    /// 获取话题返回的实体
    /// </summary>
    [XmlRoot("trends")]
    public class GetTrendRes
    {
        /// <summary>
        /// With XmlElement on an array, each trend child of the root becomes one element of the
        /// array, with no wrapping list element.
        /// </summary>
        [XmlElement("trend")]
        public GetTrend[] trends { get; set; }
    }

    [XmlRoot("trend")]
    public class GetTrend : INotifyPropertyChanged
    {
        [XmlElement("trend_id")]
        public string TrendId { get; set; }

        [XmlElement("hotword")]
        public string HotWord { get; set; }

        [XmlElement("num")]
        public string Num { get; set; }

        /// <summary>
        /// Same hashtag form as Trend.Topic, built from HotWord.
        /// </summary>
        public string Topic
        {
            get
            {
                return "#" + HotWord + "#";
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
                // Stored before the event fires so listeners read the new value; TrendId, HotWord
                // and Num raise no notification.
                _isMore = value;
                RaisePropertyChanged("IsMore");
            }
        }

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
    }

    /// <summary>
    /// 短链接转长链接返回实体
    /// </summary>
    [XmlRoot("result")]
    public class UrlConvertStoL
    {
        /// <summary>
        /// Holds one url element whose short, long and type fields are plain strings.
        /// </summary>
        [XmlElement("url")]
        public urlConver urlInfo { get; set; }
    }

    /// <summary>
    /// Lowercase class used only as the url child of UrlConvertStoL.
    /// </summary>
    public class urlConver
    {
        [XmlElement("url_short")]
        public string shortUrl { get; set; }

        [XmlElement("url_long")]
        public string longUrl { get; set; }

        [XmlElement("type")]
        public string type { get; set; }
    }

    /// <summary>
    /// 长链接转短链接返回实体
    /// </summary>
    [XmlRoot("shorturl")]
    public class UrlConvertLtoS
    {
        /// <summary>
        /// The short URL is the text content of the shorturl root.
        /// </summary>
        [XmlText]
        public string shortUrl { get; set; }
    }

    /// <summary>
    /// 检查版本，还有更新按钮响应时的返回值
    /// </summary>
    [XmlRoot("rss")]
    public class GetVersionRes
    {
        /// <summary>
        /// Every field, including the version and the md5 value, is kept as a string; callers
        /// compare versions or check the hash themselves.
        /// </summary>
        [XmlElement("version")]
        public string Version { get; set; }

        [XmlElement("download")]
        public string Download { get; set; }

        [XmlElement("wapurl")]
        public string Wapurl { get; set; }

        [XmlElement("md5")]
        public string Md5 { get; set; }

        [XmlElement("desc")]
        public string Desc { get; set; }

        [XmlElement("changedate")]
        public string Changedate { get; set; }
    }

    /// <summary>
    /// 334 获取微照片地图图片
    /// </summary>
    [XmlRoot("geoResult")]
    public class GetMapImageRes
    {
        /// <summary>
        /// 正文URL（长URL或短URL）
        /// </summary>
        [XmlElement("url")]
        public string Url { get; set; }
    }

    /// <summary>
    /// 329 获取分组列表响应的实体
    /// </summary>
    [XmlRoot("lists_list")]
    public class GroupListRes
    {
        /// <summary>
        /// The group array sits inside a lists element under lists_list, so each list element is
        /// two levels below the root.
        /// </summary>
        [XmlElement("lists")]
        public Lists Lists { get; set; }
    }
    /// <summary>
    /// 329 获取分组列表响应的实体
    /// </summary>
    [XmlRoot("lists")]
    public class Lists
    {
        /// <summary>
        /// Repeated list elements fill this array in document order.
        /// </summary>
        [XmlElement("list")]
        public Group[] List { get; set; }
    }
    /// <summary>
    /// 329 获取分组实体
    /// </summary>
    [XmlRoot("list")]
    public class Group
    {
        /// <summary>
        /// 分组id
        /// </summary>
        [XmlElement("id")] 
        public string Id { get; set; }
        
        /// <summary>
        /// 分组名
        /// </summary>
        [XmlElement("name")] 
        public string Name { get; set; }

        /// <summary>
        /// 完整分组名，除名称外前面再加上“@所有者的屏幕名（昵称）/”
        /// </summary>
        [XmlElement("full_name")] 
        public string FullName { get; set; }

        /// <summary>
        /// URL的形式展现列表名，最大长度为25个字符
        /// </summary>
        [XmlElement("slug")]  
        public string Slug { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        [XmlElement("description")] 
        public string Des { get; set; }

       
        /// <summary>
        /// 该列表订阅人数，自返回结果24.1发布之时，该项数据均为0
        /// </summary>
        [XmlElement("subscriber_count")]  
        public string SubscriberCount { get; set; }

        /// <summary>
        /// 该列表的成员数，自返回结果24.1发布之时，该项数据均为0
        /// </summary>
        [XmlElement("member_count")]
        public string MemberCount { get; set; }

        /// <summary>
        /// List的访问URI
        /// </summary>
        [XmlElement("uri")] 
        public string Url { get; set; }
        
        /// <summary>
        /// 公开或私密，如public
        /// </summary>
        [XmlElement("mode")] 
        public string Mode { get; set; }
        
        /// <summary>
        /// 用户对象
        /// </summary>
        [XmlElement("user")] 
        public User user { get; set; }
    }
    /// <summary>
    /// 334 获取直播的响应实体
    /// </summary>
    [XmlRoot("rss")]
    public class FamousPopulaceListRes
    {
        /// <summary>
        /// Count is kept as text and is not checked against the number of info items read.
        /// </summary>
        [XmlElement("sid")]
        public string Sid { get; set; }
        
        [XmlElement("count")] 
        public string Count { get; set; }

        [XmlElement("info")] 
        public Info[] items { get; set; }
    }
}

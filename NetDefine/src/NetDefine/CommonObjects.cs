/*
 * Holds the XML data shapes that response payloads are read into with XmlSerializer. These are
 * list wrappers for users, statuses, comments and counts, several "rss"-rooted records, and the
 * User type, which also carries DataContract members and stored login attributes. Most types are
 * plain property bags. A few add display-only getters that shorten text for the UI: Mblog.Nick,
 * the count strings in UnreadCount, and User's name trimming. User raises PropertyChanged from
 * several setters so bindings refresh, and it holds its profile bitmap through a reference that
 * falls back to an application resource.
 */
using System;
using System.Text;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Browser;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using System.IO.IsolatedStorage;
using System.Windows.Controls.Primitives;
using System.Resources;
using System.Windows.Threading;


namespace NetDefine
{
    using SinaBase;
    /// <summary>
    /// The root is "users" with repeated user elements. The cursor pair is read as ints, so a
    /// cursor value outside the Int32 range makes deserialization fail.
    /// </summary>
    [XmlRootAttribute("users")]
    public class UserInfo
    {
        [XmlElement("user")]
        public User[] User { get; set; }

        [XmlElement("next_cursor")]
        public int NextCursor { get; set; }
        [XmlElement("previous_cursor")]
        public int PreviousCursor { get; set; }
    }

    /// <summary>
    /// Shares the "direct_messages" root with DirectMessagesWith but maps user children. The
    /// requested type decides which elements are read, and children that match no member are
    /// skipped.
    /// </summary>
    [XmlRootAttribute("direct_messages")]
    public class MessageContactUsers
    {
        [XmlElement("user")]
        public User[] User { get; set; }

        [XmlElement("next_cursor")]
        public int NextCursor { get; set; }
        [XmlElement("previous_cursor")]
        public int PreviousCursor { get; set; }
    }

    [XmlRootAttribute("statuses")]
    public class Statuses
    {
        [XmlElement(ElementName = "status", IsNullable = false)]
        public Status[] Status { get; set; }
        /// <summary>
        /// This field is not marked XmlIgnore, so XmlSerializer also maps it to a "newCount"
        /// element. When that element is absent, the field keeps 0.
        /// </summary>
        public int newCount = 0;
    }

    /// <summary>
    /// BlogSearchResult and UserSearchResult share the "searchResult" root. This one reads a nested
    /// statuses element; the other reads a nested users element.
    /// </summary>
    [XmlRootAttribute("searchResult")]
    public class BlogSearchResult
    {
        [XmlElement("statuses")]
        public Statuses _statuses { get; set; }
    }

    [XmlRootAttribute("searchResult")]
    public class UserSearchResult
    {
        [XmlElement("users")]
        public UserInfo _users { get; set; }
    }

    [XmlRootAttribute("suggestions")]
    public class Suggestions
    {
        [XmlElement(ElementName = "suggestion", IsNullable = false)]
        public Suggestion[] suggestions { get; set; }
    }

    [XmlRootAttribute("suggestion")]
    public class Suggestion : INotifyPropertyChanged
    {
        [XmlElement("uid")]
        public string uid { get; set; }

        [XmlElement("nickname")]
        public string nickname { get; set; }

        [XmlElement("remark")]
        public string _remark { get; set; } 

        /// <summary>
        /// Wraps a non-empty remark in parentheses, so "abc" becomes "(abc)". Null or empty gives
        /// "", so callers can concatenate the result without a null check.
        /// </summary>
        public string Remark
        {
            get
            {
                if (string.IsNullOrEmpty(_remark))
                {
                    return "";
                }
                else
                {
                    return "(" + _remark + ")";
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }

    [XmlRootAttribute("comments")]
    public class Comments
    {
        [XmlElement("comment")]
        public Comment[] Comment { get; set; }
    }

    /// <summary>
    /// One of several types rooted at "rss". XmlSerializer binds by the requested type, so Rss,
    /// UserGroup, InnerResult and UserInfoInnerGet each read only their own child elements from
    /// such a document.
    /// </summary>
    [XmlRootAttribute("rss")]
    public class Rss
    {
        [XmlElement("sid")]
        public string Sid { get; set; }
        [XmlElement("count")]
        public string Count { get; set; }
        [XmlElement("mblog")]
        public Mblog[] Mblog { get; set; }
    }

    /// <summary>
    /// Has no root attribute of its own and is read as an mblog element inside Rss. Counts such as
    /// RtNum and CommentNum stay strings, exactly as sent.
    /// </summary>
    public class Mblog
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        [XmlElement("portrait")]
        public string Portrait { get; set; }
        [XmlElement("uid")]
        public string Uid { get; set; }
        [XmlElement("favid")]
        public string Favid { get; set; }
        [XmlElement("mblogid")]
        public string MblogId { get; set; }
        [XmlElement("nick")]
        public string Nick
        {
            get
            {
                // A nick over 21 UTF-8 bytes is cut to 7 characters plus "...". No UTF-16 char
                // encodes to more than 3 bytes, so passing 21 bytes takes at least 8 characters
                // and Substring(0, 7) stays in range. For example, 8 CJK characters take 24 bytes
                // and show as the first 7 plus "...". A missing nick stays null.
                int len = null == _nick ? 0 : Encoding.UTF8.GetByteCount(_nick);
                if (len > 21)
                {
                    return _nick.Substring(0, 7) + "...";
                }
                return _nick;
            }
            set
            {
                _nick = value;
            }
        }
        private string _nick;
        /// <summary>
        /// Declaring the bool type makes the element parse as an XML boolean. Only "true", "false",
        /// "1" or "0" are accepted, and any other text fails deserialization.
        /// </summary>
        [XmlElement("vip", typeof(bool))]
        public bool Vip { get; set; }
        [XmlElement("content")]
        public string Content { get; set; }
        [XmlElement("rtrootuid")]
        public string RtrootuId { get; set; }
        [XmlElement("rtrootid")]
        public string RtrootId { get; set; }
        [XmlElement("rtrootnick")]
        public string RtrootNick { get; set; }
        [XmlElement("rtrootvip")]
        public string RtrootVip { get; set; }
        [XmlElement("rtreason")]
        public string RtReason { get; set; }
        [XmlElement("rtnum")]
        public string RtNum { get; set; }
        [XmlElement("commentnum")]
        public string CommentNum { get; set; }
        [XmlElement("time")]
        public string Time { get; set; }
        [XmlElement("pic")]
        public string Pic { get; set; }
        [XmlElement("longitude")]
        public string Longitude { get; set; }
        [XmlElement("latitude")]
        public string Latitude { get; set; }
        [XmlElement("address")]
        public string Address { get; set; }
        [XmlElement("source")]
        public string Source { get; set; }
    }

    [XmlRootAttribute("rss")]
    public class UserGroup
    {
        [XmlElement("sid")]
        public string Sid { get; set; }
        [XmlElement("count")]
        public string Count { get; set; }
        [XmlElement("item")]
        public GroupItem[] Items { get; set; }
    }

    [XmlRootAttribute("rss")]
    public class InnerResult
    {
        /// <summary>
        /// Result is an int, so a non-numeric result element makes deserialization fail.
        /// </summary>
        [XmlElement("result")]
        public int Result { get; set; }
        [XmlElement("msg")]
        public string Msg { get; set; }
    }

    [XmlRootAttribute("item")]
    public class GroupItem
    {
        [XmlElement("gid")]
        public string Gid { get; set; }
        [XmlElement("title")]
        public string Title { get; set; }
        [XmlElement("count")]
        public string Count { get; set; }
        [XmlElement("disp")]
        public string Disp { get; set; }
        [XmlElement("ingroup")]
        public string Ingroup { get; set; }
    }

    [XmlRootAttribute("rss")]
    public class UserInfoInnerGet
    {
        [XmlElement("sid")]
        public string Sid { get; set; }
        [XmlElement("uid")]
        public string Uid { get; set; }
        [XmlElement("nick")]
        public string Nick { get; set; }
        [XmlElement("portrait")]
        public string Portrait { get; set; }
        [XmlElement("gender")]
        public string Gender { get; set; }
        [XmlElement("vip")]
        public string Vip { get; set; }
        [XmlElement("vipsubtype")]
        public string vipSubType { get; set; }
        [XmlElement("level")]
        public string level { get; set; }
        [XmlElement("intro")]
        public string Intro { get; set; }
        [XmlElement("domain")]
        public string Domain { get; set; }
        [XmlElement("province")]
        public string Province { get; set; }
        [XmlElement("relation")]
        public string Relation { get; set; }
        [XmlElement("city")]
        public string City { get; set; }
        [XmlElement("mblognum")]
        public string Mblognum { get; set; }
        [XmlElement("meattnum")]
        public string Meattnum { get; set; }
        [XmlElement("attmenum")]
        public string Attmenum { get; set; }
        [XmlElement("remark")]
        public string Remark { get; set; }
        [XmlElement("viptitle")]
        public string Viptitle { get; set; }
        [XmlElement("allow_msg")]
        public string Allow_msg { get; set; }
        [XmlElement("favblognum")]
        public string Favblognum { get; set; }
        [XmlElement("bondingPhone")]
        public string BondingPhone { get; set; }
    }

    [XmlRootAttribute("counts")]
    public class Counts
    {
        [XmlElement("count")]
        public Count[] Count { get; set; }
    }

    [XmlRootAttribute("count")]
    public class UnreadCount
    {
        /// <summary>
        /// Any count at or above this limit is shown as its first three digits plus "..". For
        /// example, 1000 becomes "100.." and 25431 becomes "254..". Smaller counts are shown in
        /// full.
        /// </summary>
        const int maxCount = 1000;
        [XmlElement("new_status")]
        public int NewStatus { get; set; }
        [XmlElement("followers")]
        public int Followers { get; set; }
        [XmlElement("dm")]
        public int Dm { get; set; }
        [XmlElement("mentions")]
        public int Mentions { get; set; }
        [XmlElement("comments")]
        public int Comments { get; set; }
        /// <summary>
        /// Follows the same rule as DisplayDm, DisplayMentions and DisplayComments, each reading
        /// its own count.
        /// </summary>
        public string DisplayFollowers
        {
            get
            {
                if (Followers >= maxCount)
                {
                    return Followers.ToString().Substring(0, 3) + "..";
                }
                return Followers.ToString();
            }
        }

        public string DisplayDm
        {
            get
            {
                if (Dm >= maxCount)
                {
                    return Dm.ToString().Substring(0, 3) + "..";
                }
                return Dm.ToString();
            }
        }

        public string DisplayMentions
        {
            get
            {
                if (Mentions >= maxCount)
                {
                    return Mentions.ToString().Substring(0, 3) + "..";
                }
                return Mentions.ToString();
            }
        }

        public string DisplayComments
        {
            get
            {
                if (Comments >= maxCount)
                {
                    return Comments.ToString().Substring(0, 3) + "..";
                }
                return Comments.ToString();
            }
        }
    }

    /// <summary>
    /// Serves two serializers. XmlSerializer uses the XmlElement and XmlAttribute names;
    /// DataContractSerializer uses only the DataMember properties. The display getters, the image
    /// reference and the DM and unread fields sit outside the data contract.
    /// </summary>
    [XmlRootAttribute("user")]
    [DataContract]
    public class User : INotifyPropertyChanged
    {
        [XmlElement("id")]
        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// Width budget for DisplayName in weighted units. DisplayNameNoImage allows four more, so
        /// its limit is 16.
        /// </summary>
        const int screenNameLength = 12;
        /// <summary>
        /// Uses the same weighting as DisplayName but with cut points at running totals 17 and 18
        /// and a limit of 16. A total of exactly 18 keeps the whole name; any other total above 16
        /// keeps the characters before the last index that reached 17 or 18 and adds "...". For
        /// example, nine CJK characters (total 18) show unchanged, while ten show the first eight
        /// plus "...".
        /// </summary>
        public string DisplayNameNoImage
        {
            get
            {
                if (string.IsNullOrEmpty(ScreenName))
                {
                    return "";
                }
                Regex reg = new Regex("[\\u4e00-\\u9fa5]", RegexOptions.IgnoreCase);
                int expectedLength = 0;
                int lastPostion = 0;
                for (int i = 0; i < ScreenName.Length; i++)
                {
                    if (reg.IsMatch(ScreenName[i].ToString()))
                    {
                        expectedLength += 2;
                    }
                    else if (Char.IsUpper(ScreenName[i]) ||
                        ScreenName[i] == 'm' ||
                        ScreenName[i] == 'w')
                    {
                        expectedLength += 2;
                    }
                    else
                    {
                        expectedLength++;
                    }

                    if (expectedLength == 17 || expectedLength == 18)
                    {
                        lastPostion = i;
                    }
                }

                if (expectedLength == 18)
                {
                    return ScreenName.Substring(0, lastPostion + 1);
                }
                else if (expectedLength > screenNameLength + 4)
                {
                    return ScreenName.Substring(0, (lastPostion)) + "...";
                }
                return ScreenName;
            }
        }

        /// <summary>
        /// Trims ScreenName to fit a weighted width. Characters in U+4E00–U+9FA5, uppercase
        /// letters, 'm' and 'w' count 2; everything else counts 1. Each step adds at most 2, so any
        /// total above 12 passes through 13 or 14, and lastPostion is always set when a cut is
        /// needed.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (string.IsNullOrEmpty(ScreenName))
                {
                    return "";
                }
                Regex reg = new Regex("[\\u4e00-\\u9fa5]", RegexOptions.IgnoreCase);
                int expectedLength = 0;
                int lastPostion = 0;
                for (int i = 0; i < ScreenName.Length; i++)
                {
                    if (reg.IsMatch(ScreenName[i].ToString()))
                    {
                        expectedLength += 2;
                    }
                    else if (Char.IsUpper(ScreenName[i]) ||
                        ScreenName[i] == 'm' ||
                        ScreenName[i] == 'w')
                    {
                        expectedLength += 2;
                    }
                    else
                    {
                        expectedLength++;
                    }

                    // Records the latest index whose running total is 13 or 14. If totals of 13
                    // and then 14 fall on consecutive characters, the later index wins.
                    if ( expectedLength == 13 || expectedLength == 14)
                    {
                         lastPostion = i ;
                    }
                }

                // A total of exactly 14 means the last character landed on 14, so lastPostion is
                // the final index and the full name is returned. For example, 7 CJK characters
                // total 14 and stay unchanged.
                if (expectedLength == 14)
                {
                    return ScreenName.Substring(0, lastPostion + 1);
                }
                else if (expectedLength > screenNameLength)
                {
                    return ScreenName.Substring(0, (lastPostion )) + "...";
                }
                return ScreenName;
            }
        }
        [XmlElement("screen_name")]
        [DataMember]
        public string ScreenName {
            get
            {
                return _screenName;
            }
            set
            {
                _screenName = value;
                RaisePropertyChanged("ScreenName");
            }
        }
        private string _screenName;

        [XmlElement("name")]
        [DataMember]
        public string Name { get; set; }
        [XmlElement("province")]
        [DataMember]
        public string Province { get; set; }
        [XmlElement("city")]
        [DataMember]
        public string City { get; set; }
        [XmlElement("location")]
        [DataMember]
        public string Location { get; set; }
        [XmlElement("description")]
        [DataMember]
        public string Description { get
            {
                return _description;
            }
            set
            {
                _description = value;
                RaisePropertyChanged("Description");
            }        
        }

        private string _description;


        [XmlElement("url")]
        [DataMember]
        public string Url { get; set; }
        [XmlElement("profile_image_url")]
        [DataMember]
        public string ProfileImageUrl { get; set; }


        /// <summary>
        /// True only when a bitmap has been stored through SetProfileImageSource and the reference
        /// still reports a live target.
        /// </summary>
        public bool IsImageLoaded
        {
            get
            {
                if (bitmapImage != null && bitmapImage.Target != null && bitmapImage.IsAlive)
                {
                    return true;
                }
                return false;
            }
        }


        /// <summary>
        /// Created lazily, with an empty target, by both ImageSource and SetProfileImageSource, so
        /// each can use it after its own null check.
        /// </summary>
        private WeakReference<BitmapImage> bitmapImage;
        public ImageSource ImageSource
        {
            get
            {
                if (bitmapImage == null)
                    bitmapImage = new WeakReference<BitmapImage>(null);

                if (bitmapImage.Target != null && bitmapImage.IsAlive)
                {
                    return bitmapImage.Target;
                }
                // Falls back to the application resource "S_DefaultProfile" whenever no live
                // bitmap is held. That covers both before a bitmap is set and after the reference
                // no longer holds one.
                return (BitmapImage)Application.Current.Resources["S_DefaultProfile"];
            }
        }

        /// <summary>
        /// Stores img and raises "ImageSource" so bindings re-run the getter and show the new
        /// bitmap in place of the placeholder. Passing null brings the placeholder back.
        /// </summary>
        public void SetProfileImageSource(BitmapImage img)
        {
                if (bitmapImage == null)
                    bitmapImage = new WeakReference<BitmapImage>(null);

                bitmapImage.Target = img;
                RaisePropertyChanged("ImageSource");
        }

        /// <summary>
        /// Replaces every "/50/" segment in ProfileImageUrl with "/180/", so "a/50/b" becomes
        /// "a/180/b". A URL without that segment comes back unchanged, and null or empty gives "".
        /// </summary>
        public string BigProfileImageUrl
        {
            get
            {
                string tmp = ProfileImageUrl;
                if (tmp != null && tmp.Length > 0)
                {
                    return tmp.Replace("/50/", "/180/");
                }
                return "";
            }
        }
        [XmlElement("domain")]
        [DataMember]
        public string Domain { get; set; }
        [XmlElement("gender")]
        [DataMember]
        public string Gender { get; set; }
        [XmlElement("followers_count")]
        [DataMember]
        public int FollowersCount { get; set; }
        [XmlElement("friends_count")]
        [DataMember]
        public int FriendsCount { get; set; }
        [XmlElement("statuses_count")]
        [DataMember]
        public int StatusesCount { get; set; }
        [XmlElement("favourites_count")]
        [DataMember]
        public int FavouritesCount { get; set; }
        [XmlElement("created_at")]
        [DataMember]
        public string CreatedAt { get; set; }
        [XmlElement("following")]
        [DataMember]
        public bool Following { get; set; }
        [XmlElement("verified")]
        [DataMember]
        public bool Verified { get; set; }
        [XmlElement("allow_all_act_msg")]
        [DataMember]
        public bool AllowAllAtMsg { get; set; }
        [XmlElement("geo_enabled")]
        [DataMember]
        public bool GeoEnabled { get; set; }

        /// <summary>
        /// Read from a nested status element. It is not a DataMember, so DataContract serialization
        /// leaves it out.
        /// </summary>
        [XmlElement("status")]
        public Status Status { get; set; }

        /// <summary>
        /// Has no XML or DataMember attribute. As a public read/write property, XmlSerializer still
        /// maps it to an element, while DataContractSerializer skips it.
        /// </summary>
        public bool HasGetRelation { get; set; }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// LID, LPW and AutoSave are written as attributes of the user element, not as child
        /// elements.
        /// </summary>
        [XmlAttributeAttribute("LID")]
        public string LID { get; set; }
        [XmlAttributeAttribute("LPW")]
        public string LPW { get; set; }
        [XmlAttributeAttribute("autoSave")]
        public bool AutoSave { get; set; }
        /// <summary>
        /// The plain token strings are excluded from XML. Only the byte-array variants below are
        /// written, as base64 attribute values.
        /// </summary>
        [XmlIgnoreAttribute]
        public string accessToken { get; set; }
        [XmlIgnoreAttribute]
        public string accessTokenSecrect { get; set; }
        [XmlAttributeAttribute("accessToken_Aes")]
        public byte[] accessToken_Aes { get; set; }
        [XmlAttributeAttribute("accessTokenSecrect_Aes")]
        public byte[] accessTokenSecrect_Aes { get; set; }


        /// <summary>
        /// UnreadMessage, DMCreatedAt, DMMessage and IsMore each raise PropertyChanged on every
        /// set, even when the value is unchanged.
        /// </summary>
        private int _unreadMessage;
        public int UnreadMessage
        {
            get
            {
                return _unreadMessage;
            }
            set
            {
                _unreadMessage = value;
                RaisePropertyChanged("UnreadMessage");
            }
        }

        private string _dmcreatedAt;
        public string DMCreatedAt
        {
            get
            {
                return _dmcreatedAt;
            }
            set
            {
                _dmcreatedAt = value;
                RaisePropertyChanged("DMCreatedAt");
            }
        }

        private string _dmMessage;
        public string DMMessage
        {
            get
            {
                // Null and empty both read as "", so this getter never returns null.
                if ( string.IsNullOrEmpty(_dmMessage)  )
                {
                    return "";
                }
                else
                {
                    return _dmMessage;
                }
            }
            set
            {
                _dmMessage = value;
                RaisePropertyChanged("DMMessage");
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
    }
}

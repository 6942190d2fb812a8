/*
 * Holds saved account data: an Account lists UserInfor entries, each pairing a User with an
 * InnerUser plus avatar URLs, and XmlSerializer can read or write it. Unread counts are marked
 * XmlIgnore, so they are never written and live only in memory, and their change notifications are
 * posted to the UI dispatcher. ResInnerUser is a second shape of the same rss root, with a plain
 * gsid and URL fields, and ConverToInnerUser turns it into an InnerUser.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows;

/// 登录信息
namespace NetDefine
{
    /// <summary>
    /// 账户
    /// </summary>
    [XmlRoot("AS")]
    public class Account
    {
        /// <summary>
        /// 用户信息，用户可以有多个微博账号
        /// </summary>
        [XmlElement("users")]
        public List<UserInfor> Users { get; set; }

        public Account()
        {
            Users = new List<UserInfor>();
        }
    }

    public class UserInfor : INotifyPropertyChanged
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
        /// 微博登录用户信息
        /// </summary>
        [XmlElement("user")]
        public User OpenUser { get; set; }

        /// <summary>
        /// 微盘信息
        /// </summary>
        [XmlElement("rss")]
        public InnerUser InnerUser { get; set; }

        [XmlIgnore]
        public int TotalCount
        {
            get {
                // Sum of unread comments, direct messages and mentions; for example 3 + 1 + 2
                // gives 6. With no counter set it is 0.
                if (null == _unRead)
	            {
		            return 0;
	            }
                return _unRead.Comments + _unRead.Dm + _unRead.Mentions;
            }
        }
       
        /// <summary>
        /// 产生未阅读时
        /// </summary>
        private UnreadCount _unRead;
        [XmlIgnore]
        public UnreadCount Unread
        {
            get
            {
                return _unRead;
            }
            set
            {
                // The field changes at once, but both notifications are queued with BeginInvoke
                // and run later on the UI thread, so a reader may see the new value before
                // listeners hear of it. TotalCount is raised too because it is computed from this
                // counter.
                _unRead = value;
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    //更新Title显示
                    RaisePropertyChanged("Unread");
                    RaisePropertyChanged("TotalCount");
                });
            }
        }

        /// <summary>
        /// Queues the same pair of notifications as the Unread setter on the UI dispatcher.
        /// </summary>
        public void RaiseUnreadChanged()
        {
            // For changes made inside the current counter without replacing it. TotalCount is
            // derived from it, so it is notified too.
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                //更新friendView未读信息
                RaisePropertyChanged("Unread");
                RaisePropertyChanged("TotalCount");
            });
        }

        /// <summary>
        /// 头象url
        /// </summary>
        [XmlElement("headImage")]
        public string HeadImage { get; set; }

        /// <summary>
        /// 大头象url
        /// </summary>
        [XmlElement("bigHeadImage")]
        public string BigHeadImage { get; set; }

        //重新构造UserInfor
        public UserInfor()
        {
            // Both nested objects start non-null, so the fields of a new entry can be set
            // directly.
            this.OpenUser = new User();
            this.InnerUser = new InnerUser();
        }
    }

    [XmlRoot("rss")]
    public class InnerUser
    {
        /// <summary>
        /// 爱问ID
        /// </summary>
        [XmlAttribute("LID")]
        public string LID { get; set; }

        /// <summary>
        /// Gsid is not written to XML; only the byte array below is stored, under gsid_Aes, so Gsid
        /// comes back null after reading saved data unless code sets it.
        /// </summary>
        [XmlIgnore]
        public string Gsid { get; set; }

        /// <summary>
        /// 微盘id
        /// </summary>
        [XmlElement("gsid_Aes")]
        public byte[] Gsid_Aes { get; set; }

        [XmlElement("sid")]
        public string Sid { get; set; }        

        [XmlElement("status")]
        public string Status { get; set; }

        [XmlElement("uid")]
        public string Uid { get; set; }

        [XmlElement("nick")]
        public string Nick { get; set; }
    }

    [XmlRoot("rss")]
    public class ResInnerUser
    {
        /// <summary>
        /// Copies the identity fields into a new InnerUser; Url and Msgurl are dropped and Gsid_Aes
        /// is left null.
        /// </summary>
        public InnerUser ConverToInnerUser()
        {
            return new InnerUser()
            {
                LID = this.LID,
                Gsid = this.Gsid,
                Sid = this.Sid,
                Status = this.Status,
                Uid = this.Uid,
                Nick = this.Nick
            };
        }
        /// <summary>
        /// 爱问ID
        /// </summary>
        [XmlAttribute("LID")]
        public string LID { get; set; }

        [XmlElement("gsid")]
        public string Gsid { get; set; }

        [XmlElement("sid")]
        public string Sid { get; set; }

        [XmlElement("status")]
        public string Status { get; set; }

        [XmlElement("uid")]
        public string Uid { get; set; }

        [XmlElement("nick")]
        public string Nick { get; set; }

        [XmlElement("url")]
        public string Url { get; set; }

        [XmlElement("msgurl")]
        public string Msgurl { get; set; }
    }

}

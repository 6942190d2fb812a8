/*
 * Models a comment read from a comment XML element, with its source, the comment it replies to,
 * its author and the status it belongs to. Only IsMore raises PropertyChanged when set; the other
 * properties are plain, so bound controls are not told when they change. CanDelete reads the
 * current user ID from DataMgr on each call.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using TalbeVo;

namespace NetDefine
{
    /// <summary>
    /// 评论实体
    /// </summary>
    [XmlRoot("comment")]
    public class Comment : INotifyPropertyChanged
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
            // With no listeners the event is null, so the check avoids invoking it then.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        [XmlAttribute("NewFlag")]
        public bool IsNewFlag { get; set; }

        [XmlElement("source")]
        public Source Source { get; set; }

        /// <summary>
        /// 转发的别人评论信息
        /// </summary>
        [XmlElement("reply_comment")]
        public Comment RelyComment { get; set; }
        /// <summary>
        /// 评论生成时间
        /// </summary>
        [XmlElement("created_at")]
        public string CreatedAt { get; set; }
        [XmlElement("id")]
        public string Id { get; set; }
        [XmlElement("text")]
        public string Text { get; set; }
        [XmlElement("user")]
        public User User { get; set; }

        [XmlElement("status")]
        public Status Status { get; set; }

        /// <summary>
        /// 是否可以删除评论是一样的(评论用户与该微博用户是同一个用户)
        /// </summary>
        public bool CanDelete
        {
            get
            {
                // True only when the commented status and the comment were both written by the
                // current user; a null Status gives false before any ID is compared.
                if (null != Status && Status.User.Id == DataMgr.getInstance().CurrentUserID)
                {
                    if (User.Id == DataMgr.getInstance().CurrentUserID)
                    {
                        return true; 
                    }
                }
                return false;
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
                // The value is stored before the event is raised, so a listener reading IsMore
                // sees the new value.
                _isMore = value;
                RaisePropertyChanged("IsMore");
            }
        }
    }
}

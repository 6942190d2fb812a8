/*
 * Defines the XmlSerializer shapes for direct-message responses. Two list wrappers differ only in
 * their root element name, "direct-messages" versus "direct_messages", and a DirectMessage record
 * carries sender and recipient User objects. DirectMessage also has an IsNew flag that tells bound
 * views when it changes.
 */
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Browser;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

namespace NetDefine
{
    /// <summary>
    /// Used when the list root is hyphenated. The array is filled from the direct_message children,
    /// which sit directly under the root with no wrapper element.
    /// </summary>
    [XmlRootAttribute("direct-messages")]
    public class DirectMessages
    {
        [XmlElement("direct_message")]
        public DirectMessage[] messages { get; set; }
    }

    /// <summary>
    /// Same content as DirectMessages. Only the underscore root name differs, so the caller picks
    /// the type that matches the payload.
    /// </summary>
    [XmlRootAttribute("direct_messages")]
    public class DirectMessagesWith
    {
        [XmlElement("direct_message")]
        public DirectMessage[] messages { get; set; }

    }

    [XmlRootAttribute("direct_message")]
    public class DirectMessage : INotifyPropertyChanged
    {
        [XmlElement("created_at")]
        public string CreateAt { get; set; }
        [XmlElement("id")]
        public string ID { get; set; }
        [XmlElement("text")]
        public string Text { get; set; }
        [XmlElement("sender_id")]
        public string SenderId { get; set; }
        [XmlElement("recipient_id")]
        public string RecipientId { get; set; }
        [XmlElement("sender_screen_name")]
        public string SenderScreenName { get; set; }
        [XmlElement("recipient_screen_name")]
        public string RecipientScreenName { get; set; }
        [XmlElement("sender")]
        public User Sender { get; set; }
        [XmlElement("recipient")]
        public User Recipient { get; set; }
        [XmlElement("mid")]
        public string Mid { get; set; }


        /// <summary>
        /// IsNew has no XmlElement attribute, but it is a public read/write property, so
        /// XmlSerializer still maps it to an IsNew element.
        /// </summary>
        private bool _isNew;
        public bool IsNew
        {
            get
            {
                return _isNew;
            }
            set
            {
                // The change is announced on every set, even when the value stays the same.
                _isNew = value;
                RaisePropertyChanged("IsNew");
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}

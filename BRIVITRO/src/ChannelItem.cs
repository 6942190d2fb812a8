/*
 * Holds one channel's data as a bindable object that XmlSerializer can write and read through its
 * public properties: identifier, name, picture addresses, live address, current program text and a
 * tile flag. Every setter stores the value and raises PropertyChanged only when it differs from
 * the stored one. Bound views therefore refresh once per real change, and restoring identical data
 * raises nothing. CurProgram is the only setter that rewrites its input before storing it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BRIVITRO
{
    public class ChannelItem : INotifyPropertyChanged
    {
        /// <summary>
        /// The string fields start as empty strings rather than null, so bindings and comparisons
        /// see text before any setter runs.
        /// </summary>
        private string m_sPicUrl = "";
        private string m_sHomePicUrl = "";
        private string m_sEpgPicUrl = "";
        private string m_sName = "";
        private string m_sliveUrl = "";
        private string m_sCurProgram = "";
        private ulong m_nId;
        /// <summary>
        /// The comparison with the stored value guards every setter in this class; assigning the
        /// same Id twice notifies only the first time.
        /// </summary>
        [XmlElement]
        public ulong Id
        {
            get { return m_nId; }
            set
            {
                if (value != m_nId)
                {
                    m_nId = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }
        [XmlElement]
        public string PicUrl
        {
            get { return m_sPicUrl; }
            set
            {
                if (value != m_sPicUrl)
                {
                    m_sPicUrl = value;
                    NotifyPropertyChanged("PicUrl");
                }
            }
        }
        [XmlElement]
        public string HomePicUrl
        {
            get { return m_sHomePicUrl; }
            set
            {
                if (value != m_sHomePicUrl)
                {
                    m_sHomePicUrl = value;
                    NotifyPropertyChanged("HomePicUrl");
                }
            }
        }
        [XmlElement]
        public string EpgPicUrl
        {
            get { return m_sEpgPicUrl; }
            set
            {
                if (value != m_sEpgPicUrl)
                {
                    m_sEpgPicUrl = value;
                    NotifyPropertyChanged("EpgPicUrl");
                }
            }
        }
        [XmlElement]
        public string Name
        {
            get { return m_sName; }
            set
            {
                if (value != m_sName)
                {
                    m_sName = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }
        [XmlElement]
        public string LiveUrl
        {
            get { return m_sliveUrl; }
            set
            {
                if (value != m_sliveUrl)
                {
                    m_sliveUrl = value;
                    NotifyPropertyChanged("LiveUrl");
                }
            }
        }
        [XmlElement]
        public string CurProgram
        {
            get { return m_sCurProgram; }
            set
            {
                // The stored text is the prefix plus the given value; a value that already carries
                // the prefix (read back, or restored) is taken as it is, and the check compares
                // the prefixed text.
                if (value == null || !value.StartsWith("正在直播：", StringComparison.Ordinal))
                {
                    // Concatenating with null yields just the prefix, so a null assignment stores
                    // the prefix alone; for example, "News" is stored as the prefix followed by
                    // "News".
                    value = "正在直播：" + value;
                }
                // The comparison is made after prefixing, so assigning "News" and later the
                // already prefixed text counts as no change and raises no event.
                if (value != m_sCurProgram)
                {
                    m_sCurProgram = value;
                    NotifyPropertyChanged("CurProgram");
                }
            }
        }
        /// <summary>
        /// Starts false; like the other fields it is written and read by XmlSerializer through its
        /// public property.
        /// </summary>
        private bool m_bIsCreateTile = false;
        [XmlElement]
        public bool IsCreateTile
        {
            get { return m_bIsCreateTile; }
            set
            {
                if (value != m_bIsCreateTile)
                {
                    m_bIsCreateTile = value;
                    NotifyPropertyChanged("IsCreateTile");
                }
            }
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Raises the event only when a handler is attached, since invoking a null delegate throws
        /// NullReferenceException; with no subscribers the change is still stored, just silently.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}

/*
 * Holds one column's display data (its name, image addresses, a tile flag, channel and play time)
 * as properties marked for XML serialization. Each notifying setter compares against the stored
 * value first and raises PropertyChanged with its own property name only when the value really
 * changes. Channel and PlayTime are stored without any notification, so a bound view does not
 * refresh when they change.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows.Controls;
using Coding4Fun.Phone.Controls;
using System.Windows;
using System.Windows.Resources;

namespace BRIVITRO
{
    public  class ColumnItem:INotifyPropertyChanged
    {
        [XmlElement]
        public string Name
        {
            get
            {
                return m_sName;
            }
            set
            {
                // Assigning an equal string raises nothing; string != compares content, so a
                // different instance holding the same text also counts as no change.
                if (value != m_sName)
                {
                    m_sName = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        [XmlElement]
        public string ImageUrl
        {
            get
            {
                return m_sImageUrl;
            }
            set
            {
                if (value != m_sImageUrl)
                {
                    m_sImageUrl = value;
                    NotifyPropertyChanged("ImageUrl");
                }
            }
        }

        //homepage lists'bg url
        [XmlElement]
        public string HomePicUrl
        {
            get
            {
                return m_sHomePicUrl;
            }
            set
            {
                if (value != m_sHomePicUrl)
                {
                    m_sHomePicUrl = value;
                    NotifyPropertyChanged("HomePicUrl");
                }
            }
        }
        //homepage  top pic
        [XmlElement]
        public string BgPicUrl
        {
            get
            {
                return m_sBgPicUrl;
            }
            set
            {
                if (value != m_sBgPicUrl)
                {
                    m_sBgPicUrl = value;
                    NotifyPropertyChanged("BgPicUrl");
                }
            }
        }

        //是否已经在主屏幕上创建磁贴
        [XmlElement]
        public bool IsCreateTile
        {
            get
            {
                return m_bIsCreateTile;
            }
            set
            {
                if (value != m_bIsCreateTile)
                {
                    m_bIsCreateTile = value;
                    NotifyPropertyChanged("IsCreateTile");
                }
            }
        }

        //频道
        [XmlElement]
        public string Channel
        {
            get
            {
                return m_sChannel;
            }
            set
            {
                // Unlike the properties above, no PropertyChanged is raised here, so a bound view
                // keeps showing the old channel until it reads the property again.
                if (value != m_sChannel)
                {
                    m_sChannel = value;
                    
                }
            }
        }
        [XmlElement]
        public string PlayTime
        {
            get
            {
                return m_sPlayTime;
            }
            set
            {
                if (value != m_sPlayTime)
                {
                    m_sPlayTime = value;
                    
                }
            }
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        bool m_bIsCreateTile;

        /// <summary>
        /// The string fields start empty rather than null, so a property that has never been set
        /// reads as an empty string.
        /// </summary>
        string m_sImageUrl = "";
       
        string m_sHomePicUrl = "";
        string m_sBgPicUrl = "";

        string m_sName = "";
        string m_sChannel = "";
        string m_sPlayTime = "";

        
    }

}

/*
 * Stores a favourite video as a LINQ to SQL table row that also raises change notifications for
 * data binding. The copying constructor fills the row from a VodItem and stamps it with a record
 * time. Most properties share one setter pattern: assign and raise PropertyChanged only when the
 * value differs. The primary key is composite, made of a database-generated AutoNum and the video
 * Id, and VodType serves as the inheritance discriminator. IsFav lives only in memory, since it
 * carries no Column attribute.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BRIVITRO
{
    /// <summary>
    /// Rows whose discriminator is Base load as FavVodItem, and because this mapping is the
    /// default, so do rows whose discriminator matches no mapping.
    /// </summary>
    [InheritanceMapping(Code="Base", Type=typeof(FavVodItem), IsDefault=true)]
    [System.Data.Linq.Mapping.Table]
    public class FavVodItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Parameterless constructor used by LINQ to SQL and by XML deserialization; fields keep
        /// their initializers, so strings start empty.
        /// </summary>
        public FavVodItem() { }

        /// <summary>
        /// Copies the video's fields one by one and sets RecordTime from time, which is only read.
        /// VodType and IsFav are not copied, so VodType stays empty and IsFav stays false.
        /// </summary>
        public FavVodItem(VodItem item, ref DateTime time)
        {
            Id = item.Id;
            PicUrl = item.PicUrl;
            Name = item.Name;
            Channel = item.Channel;
            VodUrl = item.VodUrl;
            Duration = item.Duration;
            UpTime = item.UpTime;
            AddTime = item.AddTime;
            Column = item.Column;
            PlayCounts = item.PlayCounts;
            FavCounts = item.FavCounts;
            RecordTime = time;
        }

        /// <summary>
        /// Stays zero until the row is inserted. IsDbGenerated lets the database assign the number,
        /// and AutoSync.OnInsert writes it back into this property once the insert is submitted.
        /// </summary>
        private long m_nAutoNum = 0;
        [Column(IsPrimaryKey = true, IsDbGenerated = true, CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public long AutoNum
        {
            get
            { return m_nAutoNum; }
            set
            {
                if (value != m_nAutoNum)
                {
                    m_nAutoNum = value;
                    NotifyPropertyChanged("AutoNum");
                }
            }
        }

        /// <summary>
        /// Together with AutoNum this forms the composite primary key, so one video Id can appear
        /// in several rows as long as their AutoNum values differ.
        /// </summary>
        private ulong m_nId = 0;
        /// <summary>
        /// 视频ID，ulong，生成该视频资源流水号
        /// </summary>
        [Column(IsPrimaryKey = true)]
        [System.Xml.Serialization.XmlElement]
        public ulong Id
        {
            get
            { return m_nId; }
            set
            {
                // Assigning the current value returns without notifying, so reloading identical
                // data raises no updates; the other notifying properties repeat this check.
                if (value != m_nId)
                {
                    m_nId = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

        private string m_sPicUrl = "";
        [Column]
        /// <summary>
        /// 视频小图URL，(string)
        /// </summary>
        [System.Xml.Serialization.XmlElement]
        public string PicUrl
        {
            get
            { return m_sPicUrl; }
            set
            {
                if (value != m_sPicUrl)
                {
                    m_sPicUrl = value;
                    NotifyPropertyChanged("PicUrl");
                }
            }
        }

        private string m_sName = "";
        /// <summary>
        /// 视频名称，(string)//
        /// </summary>
        [Column]
        [System.Xml.Serialization.XmlElement]
        public string Name
        {
            get
            { return m_sName; }
            set
            {
                if (value != m_sName)
                {
                    m_sName = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        private string m_sChannel = "";
        /// <summary>
        /// 视频对应的频道，(string)
        /// </summary>
        [Column]
        [System.Xml.Serialization.XmlElement]
        public string Channel
        {
            get
            { return m_sChannel; }
            set
            {
                if (value != m_sChannel)
                {
                    m_sChannel = value;
                    NotifyPropertyChanged("Channel");
                }
              
            }
        }

        private string m_sVodUrl = "";
        /// <summary>
        /// 视频的URL，(string)
        /// </summary>
        [Column]
        [System.Xml.Serialization.XmlElement]
        public string VodUrl
        {
            get
            { return m_sVodUrl; }
            set
            {
                if (value != m_sVodUrl)
                {
                    m_sVodUrl = value;
                    NotifyPropertyChanged("VodUrl");
                }
                
            }
        }

        /// <summary>
        /// Whole seconds, so a video of 2 minutes 5 seconds stores 125.
        /// </summary>
        private int m_nDuration = 0;
        /// <summary>
        /// 视频时长，(int32),以S为单位
        /// </summary>
        [Column]
        [System.Xml.Serialization.XmlElement]
        public int Duration
        {
            get
            { return m_nDuration; }
            set
            {
                if (value != m_nDuration)
                {
                    m_nDuration = value;
                    NotifyPropertyChanged("Duration");
                }
               
            }
        }

        private string m_sUpTime = "";
        /// <summary>
        /// 视频上传时间，MM-dd HH:mm:ss
        /// </summary>
        [Column]
        [System.Xml.Serialization.XmlElement]
        public string UpTime
        {
            get
            { return m_sUpTime; }
            set
            {
                if (value != m_sUpTime)
                {
                    m_sUpTime = value;
                    NotifyPropertyChanged("UpTime");
                }
                
            }
        }

        private string m_sAddTime = "";
        /// <summary>
        /// 视频加载时间，MM-dd HH:mm:ss
        /// </summary>
        [Column]
        [System.Xml.Serialization.XmlElement]
        public string AddTime
        {
            get
            { return m_sAddTime; }
            set
            {
                if (value != m_sAddTime)
                {
                    m_sAddTime = value;
                    NotifyPropertyChanged("AddTime");
                }

            }
        }

        private string m_sColumn = "";
        /// <summary>
        /// 视频对应的栏目，(string)
        /// </summary>
        [Column]
        [System.Xml.Serialization.XmlElement]
        public string Column
        {
            get
            { return m_sColumn; }
            set
            {
                if (value != m_sColumn)
                {
                    m_sColumn = value;
                    NotifyPropertyChanged("Column");
                }

            }
        }

        private ulong m_nPlayCounts;
        /// <summary>
        /// 该视频的播放次数，(long)
        /// </summary>
        [Column]
        [System.Xml.Serialization.XmlElement]
        public ulong PlayCounts
        {
            get
            { return m_nPlayCounts; }
            set
            {
                if (value != m_nPlayCounts)
                {
                    m_nPlayCounts = value;
                    NotifyPropertyChanged("PlayCounts");
                }

            }
        }

        private ulong m_nFavCounts;
        /// <summary>
        /// 收藏次数，(long)
        /// </summary>
       [Column]
       [System.Xml.Serialization.XmlElement]
        public ulong FavCounts
        {
            get
            { return m_nFavCounts; }
            set
            {
                if (value != m_nFavCounts)
                {
                    m_nFavCounts = value;
                    NotifyPropertyChanged("FavCounts");
                }

            }
        }

        /// <summary>
        /// Discriminator column that decides which mapped type a row is loaded as. Unlike the other
        /// properties, its setter raises no PropertyChanged.
        /// </summary>
        private string m_sType = "";
        /// <summary>
        /// 类型，LIVE、VOD，在接口中没有，构造的时候添加
        /// </summary>
        [Column(IsDiscriminator = true)]
        [System.Xml.Serialization.XmlElement]
        public string VodType
        {
            get
            { return m_sType; }
            set
            {
                if (value != m_sType)
                {
                    m_sType = value;
                }
                

            }
        }

        /// <summary>
        /// Holds DateTime.MinValue until the copying constructor or a loaded row sets it.
        /// </summary>
        private DateTime m_RecordTime;
        /// <summary>
        /// 记录的时间
        /// </summary>
        [Column]
        [System.Xml.Serialization.XmlElement]
        public DateTime RecordTime
        {
            get { return m_RecordTime; }
            set
            {
                if (value != m_RecordTime)
                {
                    m_RecordTime = value;
                    NotifyPropertyChanged("RecordTime");
                }

            }
        }

        /// <summary>
        /// Has no Column attribute, so LINQ to SQL does not store it; it starts false on every new
        /// object.
        /// </summary>
        private bool m_IsFav = false;
        public bool IsFav
        {
            get { return m_IsFav; }
            set
            {
                if (value != m_IsFav)
                {
                    m_IsFav = value;
                    NotifyPropertyChanged("IsFav");
                }
            }
        }

        /// <summary>
        /// Joins the three strings with no separator, so Name "News", Channel "One" and Column
        /// "Sport" give "NewsOneSport"; a null part adds nothing.
        /// </summary>
        public override string ToString()
        {
            return Name + Channel + Column;
        }
       
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        /// <summary>
        /// Raises the event only when a handler is attached; the name passed has to match the
        /// property name for bindings to refresh.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

/*
 * Holds the video-on-demand item record and two helpers for live tiles. VodItem is one record type
 * that serves three uses at once: its properties are LINQ to SQL columns, XML elements for
 * serialization, and bindable values that raise PropertyChanged only when a value really changes.
 * ExpandVodItem adds a RecordTime column in the same table, and the VodType discriminator decides
 * which of the two classes a row becomes. AyncSetTitlePic downloads a picture, sets it as a shell
 * tile's background, and reports the outcome through AyncSetTilePicCompletedEventArgs, keyed by
 * the caller's string. TileChangeEventArgs carries a key and a single-or-many flag for tile change
 * events.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Xml.Serialization;//For Xml Item Class
using System.Data.Linq.Mapping;
using Microsoft.Phone.Shell;

namespace BRIVITRO
{
    /// <summary>
    /// LINQ to SQL single-table inheritance: the VodType discriminator picks VodItem for "Base" or
    /// for unknown codes, and ExpandVodItem for "Expand".
    /// </summary>
    [Table]
    [InheritanceMapping(Code = "Base", Type = typeof(VodItem), IsDefault = true)]
    [InheritanceMapping(Code = "Expand", Type = typeof(ExpandVodItem))]

    public class VodItem : INotifyPropertyChanged
    {
        #region member
        /// <summary>
        /// Starts at 0 and keeps that value until an insert syncs back the number the database
        /// generated.
        /// </summary>
        private long m_nAutoNum = 0;
        #endregion

        #region constructors
        /// <summary>
        /// LINQ to SQL materialisation and XmlSerializer both need a public parameterless
        /// constructor, so this one must stay.
        /// </summary>
        public VodItem()
        {
        }
        /// <summary>
        /// Copies the FavVodItem fields; AutoNum stays 0 for the database to assign, and VodType
        /// stays empty.
        /// </summary>
        public VodItem(FavVodItem item)
        {
            // A null item throws NullReferenceException on this first access. Each assignment goes
            // through its setter, but a new object has no subscribers yet, so no handler runs.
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
        }
        #endregion

        #region XML特性类和数据库特性类的属性声明
        /// <summary>
        /// Database-generated key synced back on insert; with Id also marked IsPrimaryKey, the
        /// table key is composite.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false)]
        public long AutoNum
        {
            get
            {
                return m_nAutoNum;
            }
            set
            {
                // The guard skips equal values, so re-assigning the current key raises no
                // notification.
                if (value != m_nAutoNum)
                {
                    m_nAutoNum = value;
                    NotifyPropertyChanged("AutoNum");
                }
            }
        }

        #region No-ColumnType, XmlElementType
        private ulong m_nId;
        /// <summary>
        /// Marked as a primary key together with AutoNum, so a row is identified by the pair and
        /// not by Id alone.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        [XmlElement]
        public ulong Id
        {
            get
            {
                return m_nId;
            }
            set
            {
                if (value != m_nId)
                {
                    m_nId = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

        /// <summary>
        /// The string fields start as empty strings rather than null, so a new item reads "" and
        /// ToString never sees null parts.
        /// </summary>
        private string m_sPicUrl = "";
        [Column]
        [XmlElement]
        public string PicUrl
        {
            get
            {
                return m_sPicUrl;
            }
            set
            {
                // C# compares strings by value here, so assigning equal text in a new string
                // instance raises no notification.
                if (value != m_sPicUrl)
                {
                    m_sPicUrl = value;
                    NotifyPropertyChanged("PicUrl");
                }
            }
        }

        private string m_sName = "";
        [Column]
        [XmlElement]
        public string Name
        {
            get
            {
                return m_sName;
            }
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
        [Column]
        [XmlElement]
        public string Channel
        {
            get
            {
                return m_sChannel;
            }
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
        [Column]
        [XmlElement]
        public string VodUrl
        {
            get
            {
                return m_sVodUrl;
            }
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
        /// Stored and compared as a plain int. Nothing here checks its range or its unit.
        /// </summary>
        private int m_nDuration = 0;
        [Column]
        [XmlElement]
        public int Duration
        {
            get
            {
                return m_nDuration;
            }
            set
            {
                if (value != m_nDuration)
                {
                    m_nDuration = value;
                    NotifyPropertyChanged("Duration");
                }
            }
        }

        /// <summary>
        /// Kept as raw text, with no parsing or date validation in this class.
        /// </summary>
        private string m_sUpTime = "";
        [Column]
        [XmlElement]
        public string UpTime
        {
            get
            {
                return m_sUpTime;
            }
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
        [Column]
        [XmlElement]
        public string AddTime
        {
            get
            {
                return m_sAddTime;
            }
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
        [Column]
        [XmlElement]

        public string Column
        {
            get
            {
                return m_sColumn;
            }
            set
            {
                if (value != m_sColumn)
                {
                    m_sColumn = value;
                    NotifyPropertyChanged("Column");
                }
            }
        }

        /// <summary>
        /// The unsigned type means the count can't go negative, and the copy constructors assign it
        /// unchanged.
        /// </summary>
        private ulong m_nPlayCounts = 0;
        [Column]
        [XmlElement]
        public ulong PlayCounts
        {
            get
            {
                return m_nPlayCounts;
            }
            set
            {
                if (value != m_nPlayCounts)
                {
                    m_nPlayCounts = value;
                    NotifyPropertyChanged("PlayCounts");
                }
            }
        }

        private ulong m_nFavCounts = 0;
        [Column]
        [XmlElement]
        public ulong FavCounts
        {
            get
            {
                return m_nFavCounts;
            }
            set
            {
                if (value != m_nFavCounts)
                {
                    m_nFavCounts = value;
                    NotifyPropertyChanged("FavCounts");
                }
            }
        }
        #endregion

        #region ColumnType,XmlElementType
        /// <summary>
        /// Defaults to the empty string. The inheritance summary above covers what an unmatched
        /// code becomes.
        /// </summary>
        private string m_sType = "";
        /// <summary>
        /// Setting this raises no change notification; it is a LINQ to SQL discriminator, so its
        /// value decides which subclass is materialised.
        /// </summary>
        [Column(IsDiscriminator = true)]
        [XmlElement]
        public string VodType
        {
            get
            {
                return m_sType;
            }
            set
            {
                // Only the equality guard is here, with no NotifyPropertyChanged call, so bound
                // views are not told when the type changes.
                if (value != m_sType)
                {
                    m_sType = value;
                }
            }
        }
        #endregion

        #region NO-ColumnType,NO-XmlElementType

        /// <summary>
        /// Not mapped and not marked as an XML element; it holds only runtime state.
        /// </summary>
        private bool m_IsFav = false;
        public bool IsFav
        {
            get
            {
                return m_IsFav;
            }
            set
            {
                if (value != m_IsFav)
                {
                    m_IsFav = value;
                    NotifyPropertyChanged("IsFav");
                }
            }
        }
        #endregion
        #endregion
        public override string ToString()
        {
            // Plain concatenation with no separator, e.g. "News"+"CCTV1"+"Sports" gives
            // "NewsCCTV1Sports".
            return m_sName + m_sChannel + m_sColumn;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected so that ExpandVodItem can raise RecordTime changes too. It does nothing when
        /// there are no subscribers.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// The subclass adds only RecordTime, and every other column and notification comes from
    /// VodItem.
    /// </summary>
    public class ExpandVodItem : VodItem
    {
        #region member

        /// <summary>
        /// Defaults to DateTime.MinValue until it is assigned.
        /// </summary>
        private DateTime m_RecordTime;

        #endregion

        #region constructors
        /// <summary>
        /// Chains explicitly to the parameterless base constructor, which the mapping and the
        /// serializer need for this subclass too.
        /// </summary>
        public ExpandVodItem() : base()
        {
        }
        /// <summary>
        /// The copy does not chain to VodItem(FavVodItem), so a field added to the base needs
        /// copying in both constructors. time is passed by ref but only read.
        /// </summary>
        public ExpandVodItem(VodItem item, ref DateTime time)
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
            // AutoNum and VodType are not copied, so the copy starts with AutoNum 0 and an empty
            // VodType.
            RecordTime = time;
        }
        #endregion
        #region 特性类和数据库特性类的属性声明

        /// <summary>
        /// Declared only on the subclass, but in single-table mapping it is still a column of the
        /// shared table.
        /// </summary>
        [Column]
        [XmlElement]
        public DateTime RecordTime
        {
            get
            {
                return m_RecordTime;
            }
            set
            {
                if (value != m_RecordTime)
                {
                    m_RecordTime = value;
                    NotifyPropertyChanged("RecordTime");
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Failure is the default: Key is empty and IsSuccessed is false until the callback fills them.
    /// </summary>
    public class AyncSetTilePicCompletedEventArgs : EventArgs
    {
        public AyncSetTilePicCompletedEventArgs()
        {
            Key = "";
            IsSuccessed = false;
        }

        /// <summary>
        /// The internal setter lets only this assembly fill the key, so handlers can read it but
        /// not change it.
        /// </summary>
        public string Key { get; internal set; }

        public bool IsSuccessed { get; internal set; }

    }

    /// <summary>
    /// Single-use helper: it downloads a picture and then sets it as a pinned tile's background.
    /// m_bIsCompleted marks it finished, also when no tile was given.
    /// </summary>
    class AyncSetTitlePic
    {
        string m_sKey;

        bool m_bIsCompleted;

        /// <summary>
        /// Kept only between Start and the download callback, and cleared once the update is done.
        /// </summary>
        Microsoft.Phone.Shell.ShellTile m_ShellTile;

        DownLoadTitlePic m_DLoadPic;

        EventHandler<AyncSetTilePicCompletedEventArgs> m_Handler;

        /// <summary>
        /// picUrl must be an absolute URI text, because new Uri(string) throws on null or relative
        /// input.
        /// </summary>
        public void Start(string key, Microsoft.Phone.Shell.ShellTile tile, string picUrl, EventHandler<AyncSetTilePicCompletedEventArgs> handler)
        {

            // A null tile means no download and no callback, so the caller's handler never fires.
            if (tile == null)
            {
                m_bIsCompleted = true;
                return;
            }

            // Stored for the callback, which needs the tile to update and the key and handler to
            // report back to.
            m_sKey = key;
            m_ShellTile = tile;
            m_Handler = handler;

            m_DLoadPic = new DownLoadTitlePic();
            // Subscribed before the download starts, so a fast completion can't be missed.
            m_DLoadPic.DownLoadCompleted += DLPicCallBack;
            m_DLoadPic.DownloadPicAsync(new Uri(picUrl));


        }

        /// <summary>
        /// The completion is always reported with the key, with IsSuccessed false on download
        /// failure. References are cleared afterwards so the tile and downloader can be released.
        /// </summary>
        private void DLPicCallBack(object sender, DlPicCompletedEventArgs arg)
        {
            // Created before the outcome is checked, so a failed download is reported with the
            // default IsSuccessed false.
            AyncSetTilePicCompletedEventArgs ret = new AyncSetTilePicCompletedEventArgs();
            if (arg.IsSuccessed)
            {
                // The downloaded file path becomes the tile background; only this property
                // changes, and the other tile fields are left as they were.
                StandardTileData data = new StandardTileData
                {
                    BackgroundImage = new Uri(arg.PicFullPath)
                };

                // Runs only after a successful download. A failure leaves the tile as it was.
                m_ShellTile.Update(data);
                ret.IsSuccessed = true;
            }


            // Set on both paths, so the caller can match the result to its request whether it
            // succeeded or not.
            ret.Key = m_sKey;
            // A null handler means the tile is still updated, but nothing is told about it.
            if (m_Handler != null)
            {
                m_Handler(this, ret);
            }
            // Cleared only after the handler returns, so the handler still sees the helper in its
            // state before clean-up.
            m_ShellTile = null;
            m_DLoadPic = null;
            m_Handler = null;
            // Set last, after the handler has run, just as the null-tile path in Start sets it
            // without any download.
            m_bIsCompleted = true;
        }
    }

    public class TileChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Defaults to a single change with an empty key until the internal setters fill in other
        /// values.
        /// </summary>
        public TileChangeEventArgs()
        {
            IsSingle = true;
            Key = "";
        }

        public bool IsSingle { get; internal set; }

        public string Key { get; internal set; }

    }

}

/*
 * Exposes one shared instance that forwards history and collection storage calls to strategy
 * objects built on the same isolated-storage connection string. Page reads go through
 * m_GetDataStrategy, while counts and every write go through m_DMStrategy. When a collection
 * change succeeds, and after every database reset, it raises FavChanged. The FavChangeEventArgs
 * tell listeners whether one record or the whole set changed.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace BRIVITRO
{
    /// <summary>
    /// Describes a favourites change: IsSingle with an Id for one record, or IsSingle false for a
    /// bulk change, where Id keeps its default of 0; setters are internal, so only this assembly
    /// fills them.
    /// </summary>
    public class FavChangeEventArgs : EventArgs
    {
        public FavChangeEventArgs()
        {
            // Id reserved
            IsSingle = true;
            Id = 0;
        }

        public bool IsSingle
        {
            get;
            internal set;
        }

        public UInt64 Id
        {
            get;
            internal set;
        }
    }

    public class DataManager
    {
        /// <summary>
        /// The isostore: prefix places the database file in the application's isolated storage.
        /// </summary>
        private const string ConnectionStr = "Data Source=isostore:/BRIVITRODB.sdf";
        // data manager strategy
        private IDataManagerStrategy m_DMStrategy = new DContextStrategy(ConnectionStr);
        /// <summary>
        /// Two separate strategy instances are created on the same connection; page reads use this
        /// one and everything else uses m_DMStrategy.
        /// </summary>
        private IGetDataStrategy m_GetDataStrategy = new DContextStrategy(ConnectionStr);
        /// <summary>
        /// The constructor is private, so this field is the only instance.
        /// </summary>
        public static readonly DataManager Instance = new DataManager();

        private DataManager()
        { }

        #region History Wrapper

        public List<ExpandVodItem> GetHistoryRecords(int nStart, int nCount)
        {
            return m_GetDataStrategy.GetHistoryRecords(nStart, nCount);
        }

        public int GetHisRecordsCount()
        {
            return m_DMStrategy.GetHisRecordsCount();
        }

        public bool AddHistoryRecord(ExpandVodItem item)
        {
            // Returns false rather than throwing when no strategy is set; otherwise it returns the
            // strategy's own result.
            return (m_DMStrategy != null) ? m_DMStrategy.AddHistoryRecord(item) : false;
        }

        public bool DelHistoryRecord(UInt64 id)
        {
            return (m_DMStrategy != null) ? m_DMStrategy.DelHistoryRecord(id) : false;
        }

        public bool DelAllHistoryRecord()
        {
            return (m_DMStrategy != null) ? m_DMStrategy.DelAllHistoryRecord() : false;
        }
        #endregion

        #region Collection Wrapper
        public List<FavVodItem> GetCollectionRecords(int nStart, int nCount)
        {
            return m_GetDataStrategy.GetCollectionRecords(nStart, nCount);
        }

        public int GetColRecordsCount()
        {
            return m_DMStrategy.GetColRecordsCount();
        }

        /// <summary>
        /// FavChanged fires only when the add reports success and carries the added item's Id; a
        /// failed add raises nothing.
        /// </summary>
        public bool AddCollectionRecord(FavVodItem item)
        {
            if (m_DMStrategy != null && m_DMStrategy.AddCollectionRecord(item))
            {
                FavChangeEventArgs args = new FavChangeEventArgs()
                {
                    Id = item.Id,
                    IsSingle = true
                };
                NotifyFavChanged(args);

                return true;
            }

            return false;
        }

        public bool DelCollectionRecord(UInt64 id)
        {
            if (m_DMStrategy != null && m_DMStrategy.DelCollectionRecord(id))
            {
                FavChangeEventArgs args = new FavChangeEventArgs()
                {
                    Id = id,
                    IsSingle = true
                };
                NotifyFavChanged(args);

                return true;
            }

            return false;
        }

        public bool DelAllCollectionRecord()
        {
            // A bulk delete sends IsSingle false with no Id, so listeners must treat the whole
            // collection as changed.
            if (m_DMStrategy != null && m_DMStrategy.DelAllCollectionRecord())
            {
                FavChangeEventArgs args = new FavChangeEventArgs()
                {
                    IsSingle = false
                };
                NotifyFavChanged(args);

                return true;
            }

            return false;
        }

        public bool CreateCollVodIdSet()
        {
            return (m_DMStrategy != null) ? m_DMStrategy.CreateCollVodIdSet() : false;
        }

        public List<UInt64> GetAllColRecordsId()
        {
            // Returns null, not an empty list, when there is no strategy.
            return (m_DMStrategy != null) ? m_DMStrategy.GetAllColRecordsId() : null;
        }

        public bool HasCollection(UInt64 id)
        {
            return (m_DMStrategy != null) ? m_DMStrategy.HasCollection(id) : false;
        }
        #endregion

        public void ResetDataBase()
        {
            // The change event below is raised unconditionally, since this strategy call returns
            // no result to check.
            m_DMStrategy.ResetDataBase();

            FavChangeEventArgs args = new FavChangeEventArgs()
            {
                IsSingle = false
            };
            NotifyFavChanged(args);

        }

        #region hanlder data changed

        public event FavChangNotify FavChanged;

        /// <summary>
        /// Subscribers run synchronously on the caller's thread, so they see the change before the
        /// Add or Del method returns true.
        /// </summary>
        protected void NotifyFavChanged(FavChangeEventArgs args)
        {
            if (FavChanged != null)
            {
                FavChanged(args);
            }
        }
        #endregion
    }
}

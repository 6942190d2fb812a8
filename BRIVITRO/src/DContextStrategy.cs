/*
 * Stores watch history and favourite ("collection") video items in a local LINQ to SQL database
 * through two tables. It also keeps a sorted in-memory list of collection ids for fast membership
 * checks. The constructor creates the database when it is missing; if that fails, the database is
 * deleted and an error flag makes the data methods return null, 0 or false. The id list starts
 * empty, is filled by CreateCollVodIdSet and is then kept in step by the add and delete methods.
 */
using System;
using System.Data.Linq;
using System.Linq;
using System.Collections.Generic;
using System.Collections;

namespace BRIVITRO
{
    public class DContextStrategy : DataContext, IDataManagerStrategy, IGetDataStrategy
    {
        public Table<VodItem> History;
        public Table<FavVodItem> Collection;
        /// <summary>
        /// Holds collection ids in ascending order without duplicates; every BinarySearch on it
        /// depends on this order.
        /// </summary>
        private List<ulong> m_CollVodIdList = new List<ulong>();
        /// <summary>
        /// Set when creating the database fails, and checked together with DatabaseExists at the
        /// top of each data method.
        /// </summary>
        private bool m_bDBError = false;
        public DContextStrategy(string ConnectionStr) : base(ConnectionStr)
        {
            Initialization();
        }

        /// <summary>
        /// Returns true even when creation failed, so callers learn of a failure only through the
        /// data methods.
        /// </summary>
        public bool Initialization()
        {
            try
            {
                if (!DatabaseExists())
                {
                    CreateDatabase();
                }
            }
            catch (Exception )
            {
                DeleteDatabase();
                m_bDBError = true;
            }
            return true;
        }
        /// <summary>
        /// Returns a page of history, newest first, or null when the database is unusable, the
        /// table is empty or nStart is past the end. Query errors are rethrown as a plain
        /// Exception.
        /// </summary>
        public List<ExpandVodItem> GetHistoryRecords(int nStart,int nCount)
        {
            if (!DatabaseExists() || m_bDBError)
            {
                return null;
            }
            try 
            {
                var sql = from hisItem in History
                                 orderby hisItem.AutoNum 
                                 select hisItem;

                var sqlResult = sql.ToList<VodItem>();
                if (sqlResult != null)
                {
                    int ncout = sqlResult.Count<VodItem>();
                    if (ncout > 0)
                    {
                        // nStart counts back from the newest row. With 10 rows, nStart 0 and
                        // nCount 3, nStart becomes 9 and then 10, nCount stays 3, and
                        // GetRange(7,3) takes the three newest, which Reverse puts newest first.
                        // With nStart 8 and nCount 5, nStart becomes 1 and then 2, nCount shrinks
                        // to 2, and GetRange(0,2) returns the two oldest. An nStart of 10 or more
                        // gives null.
                        nStart = ncout - nStart-1;
                        if (nStart >= 0 && nStart < ncout)
                        {
                            nStart++;
                            nCount = nStart >= nCount ? nCount : nStart;
                            List<VodItem> itemlist = sqlResult.GetRange(nStart - nCount, nCount);
                            itemlist.Reverse();
                            List<ExpandVodItem> itemList = new List<ExpandVodItem>();
                            foreach (VodItem item in itemlist)
                            {
                                // Each row is cast with as, so a row that isn't an ExpandVodItem
                                // becomes a null entry.
                                itemList.Add(item as ExpandVodItem); 
                            }

                            return itemList;
                        }
                    }
                }
                return null;
            }
            catch (Exception ) 
            {
                throw new Exception();
            }
        }
        
        public int GetHisRecordsCount()
        {
            try
            {
                if (!DatabaseExists() || m_bDBError)
                {
                    return 0;
                }           
                return History.Count<VodItem>();
            }
            catch (Exception)
            {
                return 0;
            }        
        }

        /// <summary>
        /// Any earlier row with the same Id is deleted first, so the item appears in history once
        /// and is stored again as a fresh insert.
        /// </summary>
        public bool AddHistoryRecord(ExpandVodItem item)
        {  
            if (!DatabaseExists() || m_bDBError)
            {
                return false;
            }
            bool bRet = true;
            try
            {
                DelHistoryRecord(item.Id);
                History.InsertOnSubmit(item);
                base.SubmitChanges();
                List<VodItem> vlist = History.ToList<VodItem>();
            }
            catch (Exception)
            {
                History.DeleteOnSubmit(item);
                bRet = false;
            }
            return bRet;
        }
        
        /// <summary>
        /// Deletes only the first row with the id and returns true even when no row matched. It
        /// returns false only when the database is unusable or the submit fails.
        /// </summary>
        public bool DelHistoryRecord(ulong id)
        {
            if (!DatabaseExists() || m_bDBError)
            {
                return false;
            }
            try
            {
                var query = from v in History
                            where v.Id == id
                            select v;

                foreach (VodItem vod in query)
                {
                    History.DeleteOnSubmit(vod);
                    base.SubmitChanges();
                    break;
                }
            }
            catch (Exception )
            {
                return false;
            }
            return true;
        }
        
        public bool DelAllHistoryRecord()
        {
            if (!DatabaseExists() || m_bDBError)
            {
                return false;
            }
            try
            {
                var query = from v in History
                            select v;

                History.DeleteAllOnSubmit(query);
                base.SubmitChanges();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        //collection vod item
        public List<FavVodItem> GetCollectionRecords(int nStart,int nCount)
        {
            if (!DatabaseExists() || m_bDBError)
            {
                return null;
            }
            try
            {
                var sql = from colItem in Collection
                          orderby colItem.AutoNum
                          select colItem;

                var sqlResult = sql.ToList<FavVodItem>();
                int ncout = sqlResult.Count<FavVodItem>();
                
                if (ncout > 0)
                {
                    // Uses the same paging as GetHistoryRecords, counting back from the newest row
                    // and returning the page newest first. On a non-empty table, an out-of-range
                    // nStart falls through to the final null.
                    nStart = ncout - nStart-1;
                    if (nStart >= 0 && nStart < ncout)
                    {
                        nStart++;
                        nCount = nStart >= nCount ? nCount : nStart;
                        List<FavVodItem> itemlist = sqlResult.GetRange(nStart - nCount, nCount);
                        itemlist.Reverse();
                        return itemlist;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ) 
            {
                throw new Exception();
            }
            return null;
        }

        public int GetColRecordsCount()
        {
            try
            {
                if (!DatabaseExists() || m_bDBError)
                {
                    return 0;
                }
                return Collection.Count<FavVodItem>();
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// After a successful submit the id joins the cached list. If the insert throws, false is
        /// returned and the list stays as it was.
        /// </summary>
        public bool AddCollectionRecord(FavVodItem item)
        {
            if (!DatabaseExists() || m_bDBError)
            {
                return false;
            }
            bool bRet = true;
            try
            {
                using (IEnumerator<FavVodItem> it = Collection.GetEnumerator())
                {
                    it.Reset();
                }

                Collection.InsertOnSubmit(item);
                base.SubmitChanges();
                List<FavVodItem> vlist = Collection.ToList<FavVodItem>();
            }
            catch (Exception)
            {
                Collection.DeleteOnSubmit(item);
                bRet = false;
            }
            if (bRet == true)
            {
                // When the id is absent, BinarySearch returns the complement of the insertion
                // point. For [3, 8] and id 5 it returns -2, ~(-2) is 1, and inserting there gives
                // [3, 5, 8]. An id already present isn't added twice.
                int ret = m_CollVodIdList.BinarySearch(item.Id);
                if (ret < 0)
                {
                    m_CollVodIdList.Insert(~ret, item.Id);
                }
            }
            return bRet;
        }

        public bool DelCollectionRecord(ulong id)
        {
            if (!DatabaseExists() || m_bDBError)
            {
                return false;
            }
            try
            {
                var query = from v in Collection
                            where v.Id == id
                            select v;

                foreach (FavVodItem vod in query)
                {
                    Collection.DeleteOnSubmit(vod);
                    base.SubmitChanges();
                    break;
                }
            }
            catch (Exception)
            {
                return false;
            }

            // Reached only when the database step didn't throw; the id leaves the cache whether or
            // not a row matched.
            int nindex = m_CollVodIdList.BinarySearch(id);
            if (nindex >= 0)
            {
                m_CollVodIdList.RemoveAt(nindex);
            }
            return true;
        }

        public bool DelAllCollectionRecord()
        {
            if (!DatabaseExists() || m_bDBError)
            {
                return false;
            }
            try
            {
                var query = from v in Collection
                            select v;

                Collection.DeleteAllOnSubmit(query);
                base.SubmitChanges();
            }
            catch (Exception)
            {
                return false;
            }
            // Cleared only after the submit succeeds, so a failed submit leaves the cache
            // untouched.
            m_CollVodIdList.Clear();
            return true;
        }

        //Remember every Vod Id in Collection to improve the performance
        public bool CreateCollVodIdSet()
        {
            if (!DatabaseExists() || m_bDBError)
            {
                return false;
            }
            try
            {
                var query = from item in Collection
                            orderby item.Id
                            select item;

                var ids = query.Select(item => item.Id);
                if (ids != null)
                {
                    // Replaces the cache with every stored collection id. Sort restores the
                    // ascending order that BinarySearch needs.
                    m_CollVodIdList = new List<ulong>(ids);
                    m_CollVodIdList.Sort();
                }
                foreach (ulong v in m_CollVodIdList)
                {
                    Console.WriteLine(v);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the cache list itself, so changes a caller makes to it change what HasCollection
        /// and the add and delete methods see.
        /// </summary>
        public List<ulong> GetAllColRecordsId()
        {
            return m_CollVodIdList;
        }

        /// <summary>
        /// Reads only the cache, not the database, so it returns false for stored items until
        /// CreateCollVodIdSet has run.
        /// </summary>
        public bool HasCollection(ulong id)
        {
            try
            {
                int ret = m_CollVodIdList.BinarySearch(id);
                return ret >= 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Clears the cache, drops the database and recreates it through Initialization; any
        /// exception is ignored.
        /// </summary>
        public void ResetDataBase()
        {
            m_CollVodIdList.Clear();
            try
            {
                DeleteDatabase();
                Initialization();
            }
            catch (Exception )
            {
            }
        }
    }
}

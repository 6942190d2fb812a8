/*
 * Stores watch history and favourites in two SQLite tables with the same columns, and keeps a
 * sorted in-memory list of favourite Ids for fast lookups. Each public method first calls openDB,
 * which opens the connection once and then only reports the state, and most then create their
 * table on first use, guarded by per-table flags. The Id list is filled from the database only by
 * CreateCollVodIdSet; the add and delete methods update it after their SQL succeeds. SQLite errors
 * are caught and returned as false or zero instead of being thrown.
 */
using System.Collections.Generic;
using System.Linq;
using SQLiteClient;

namespace BRIVITRO
{
    /// <summary>
    /// Keeps History and Collection in a single SQLite file. Every public call opens the connection
    /// on demand.
    /// </summary>
    public class SqliteStrategy : IDataManagerStrategy
    {
        private SQLiteConnection m_DataBase;
        private bool m_bDBIsOpen;
        /// <summary>
        /// Set once a create has been tried; only ResetDataBase clears them, so each table is
        /// created at most once per reset.
        /// </summary>
        private bool m_HTableExists;
        private bool m_CTableExists;
        /// <summary>
        /// Must stay sorted ascending because HasCollection uses BinarySearch, so every change
        /// either keeps the order or sorts again.
        /// </summary>
        private List<ulong> m_CollVodIdList = new List<ulong>();

        /// <summary>
        /// Only creates the connection object; Initialization or the first call opens the file.
        /// </summary>
        public SqliteStrategy(string sfilename)
        {
            m_DataBase = new SQLiteConnection(sfilename);
            m_bDBIsOpen = false;
        }

        /// <summary>
        /// The results of the two create calls are ignored; only whether the database opened is
        /// returned.
        /// </summary>
        public bool Initialization()
        {
            if (m_DataBase == null) return false;
            if (!m_bDBIsOpen)
            {
                openDB();
            }
            if (m_bDBIsOpen)
            {
                CreateHistoryTable();
                CreateCollectionTable();
            }
            return m_bDBIsOpen;
        }
        private bool openDB()
        {
            if (m_DataBase == null) return false;
            // A failed open leaves the flag false, so the next call tries to open again.
            if (m_bDBIsOpen) return true;
            try
            {
                m_DataBase.Open();
                m_bDBIsOpen = true;
            }
            catch (SQLiteException)
            {
                m_bDBIsOpen = false;
            }
            return m_bDBIsOpen;
        }

        #region History
        private bool CreateHistoryTable()
        {
            if (!openDB()) return false;
            if (m_HTableExists)
            {
                return true;
            }
            try
            {
                // Id is the primary key, so adding the same video twice fails the insert and
                // returns false.
                string sql = "create table History (RecordTime datetime,Id bigint primary key, PicUrl varchar(256), Name varchar(256),"
                    + "Channel varchar(128), VodUrl varchar(512),Duration int, UpTime varchar(64),AddTime varchar(64), Subject varchar(128),PlayCount int)";
                // The flag is set before running the command, so a "table already exists" error
                // still leaves it true. Later calls skip creating the table.
                m_HTableExists = true;
                SQLiteCommand sq = m_DataBase.CreateCommand(sql);
                sq.ExecuteNonQuery();
            }
            catch (SQLiteException)
            {

            }
            return m_HTableExists;
        }

        public bool AddHistoryRecord(ExpandVodItem item)
        {
            if (!openDB()) return false;
            if (!CreateHistoryTable()) return false;

            return addRecord("History", item);
        }

        public bool DelHistoryRecord(ulong id)
        {
            // Unlike AddHistoryRecord, this does not create the table first, so if it is absent
            // the DELETE fails and false is returned.
            if (!openDB()) return false;

            return delRecord("History", id);
        }

        public bool DelAllHistoryRecord()
        {
            if (!openDB()) return false;
            return delAllRecord("History");
        }

        public int GetHisRecordsCount()
        {
            // Returns 0 both for an empty table and for a failure, so callers cannot tell the two
            // apart.
            if (!openDB() || !CreateHistoryTable()) return 0;
            return countRecord("History");
        }
        #endregion

        #region Collection
        private bool CreateCollectionTable()
        {
            if (!openDB()) return false;
            if (m_CTableExists)
            {
                return true;
            }
            try
            {
                string sql = "create table Collection (RecordTime datetime,Id bigint primary key, PicUrl varchar(256), Name varchar(256),"
                    + "Channel varchar(128), VodUrl varchar(512),Duration int, UpTime varchar(64),AddTime varchar(64), Subject varchar(128),PlayCount int)";
                m_CTableExists = true;
                SQLiteCommand sq = m_DataBase.CreateCommand(sql);
                sq.ExecuteNonQuery();
            }
            catch (SQLiteException)
            {

            }
            return m_CTableExists;
        }

        public bool AddCollectionRecord(FavVodItem item)
        {
            if (!openDB()) return false;
            if (!CreateCollectionTable()) return false;
            // A duplicate Id fails the primary key and returns here, so the Id list never gets the
            // same Id twice.
            if (!addRecord("Collection", item)) return false;
            m_CollVodIdList.Add(item.Id);
            // The new Id is appended and then sorted into place; for example, [3, 9] plus 5
            // becomes [3, 9, 5] and then [3, 5, 9].
            m_CollVodIdList.Sort();
            return true;
        }

        public bool DelCollectionRecord(ulong id)
        {
            if (!openDB()) return false;
            // delRecord reports success even when no row had that Id, so an unknown Id still
            // returns true.
            if (!delRecord("Collection", id)) return false;
            // Remove takes out the first match and keeps the rest in order, so the list stays
            // sorted without sorting again.
            m_CollVodIdList.Remove(id);
            return true;
        }

        public bool DelAllCollectionRecord()
        {
            if (!openDB()) return false;
            if (!delAllRecord("Collection")) return false;
            m_CollVodIdList.Clear();
            return true;
        }

        /// <summary>
        /// Replaces the whole Id list with the Ids of every stored favourite; on failure the old
        /// list stays in place.
        /// </summary>
        public bool CreateCollVodIdSet()
        {
            if (!openDB() || !CreateCollectionTable()) return false;
            try
            {
                SQLiteCommand sqlc = m_DataBase.CreateCommand("SELECT * FROM Collection");
                // Whole rows are read into FavVodItem objects, but only their Id values are kept.
                m_CollVodIdList = sqlc.ExecuteQuery<FavVodItem>().Select(item => item.Id).ToList();
                m_CollVodIdList.Sort();
            }
            catch (SQLiteException)
            {
                return false;
            }
            return true;
        }

        public bool HasCollection(ulong id)
        {
            // BinarySearch gives the index when the Id is found and a negative number when not;
            // for example, in [3, 5, 9], 5 gives 1 and 4 gives a negative value.
            return m_CollVodIdList.BinarySearch(id) >= 0;
        }

        public int GetColRecordsCount()
        {
            if (!openDB() || !CreateCollectionTable()) return 0;
            return countRecord("Collection");
        }

        public List<ulong> GetAllColRecordsId()
        {
            // The caller gets the live list, not a copy, so any change to it also changes what
            // HasCollection answers.
            return m_CollVodIdList;
        }
        #endregion

        /// <summary>
        /// Drops both tables and creates them again empty.
        /// </summary>
        public void ResetDataBase()
        {
            if (!openDB()) return;
            try
            {
                DropTable();
            }
            catch (SQLiteException)
            {
            }
            // Clearing the flags makes the create calls below run CREATE again instead of
            // returning early.
            m_HTableExists = false;
            m_CTableExists = false;
            m_CollVodIdList.Clear();
            CreateHistoryTable();
            CreateCollectionTable();
        }

        private int countRecord(string table)
        {
            try
            {
                // The table name is formatted into the SQL, and callers pass only the literals
                // History or Collection.
                SQLiteCommand sqlc = m_DataBase.CreateCommand(string.Format("SELECT count(*) FROM {0}", table));
                return sqlc.ExecuteScalar<int>();
            }
            catch (SQLiteException)
            {
                return 0;
            }
        }
        /// <summary>
        /// Returns false only when the insert throws SQLiteException, for example on a duplicate
        /// Id.
        /// </summary>
        private bool addRecord<T>(string table, T item)
        {
            if (m_DataBase != null)
            {
                try
                {

                    // This reads all History rows whatever the table is, and its result is
                    // discarded.
                    SQLiteCommand sqlo = m_DataBase.CreateCommand("SELECT * FROM History");
                    var or = sqlo.ExecuteQuery<ExpandVodItem>();
                }
                catch (SQLiteException)
                {

                }
            }

            bool bHasException = false;
            try
            {
                SQLiteCommand sqlc = m_DataBase.CreateCommand("");
                // The Subject column is filled from @column and PlayCount from @playcounts, so
                // here the column names and parameter names differ.
                string sql = string.Format("insert into {0}(RecordTime,Id,PicUrl,Name,Channel,VodUrl,Duration,UpTime,AddTime,Subject,PlayCount)"
                + "values(@recordTime,@id,@picUrl,@name,@channel,@vodUrl,@duration,@upTime,@addTime,@column,@playcounts)", table);
                sqlc.CommandText = sql;

                // The @ names are filled from the item by the library's parameter binding, so
                // property names must match.
                sqlc.ExecuteNonQuery<T>(item);
            }
            catch (SQLiteException)
            {
                bHasException = true;
            }
            return !bHasException;
        }

        /// <summary>
        /// Id is a ulong formatted into the SQL, so only digits can reach the statement.
        /// </summary>
        private bool delRecord(string table, ulong id)
        {
            bool bHasException = false;
            try
            {
                SQLiteCommand sqlc = m_DataBase.CreateCommand("");
                // Table names are passed in only from this class, as fixed literals.
                string sql = string.Format("DELETE FROM {0} WHERE Id = {1}", table, id);
                sqlc.CommandText = sql;
                sqlc.ExecuteNonQuery();
            }
            catch (SQLiteException)
            {
                bHasException = true;
            }
            return !bHasException;
        }

        /// <summary>
        /// Removes every row but keeps the table, unlike DropTable.
        /// </summary>
        private bool delAllRecord(string table)
        {
            bool bHasException = false;
            try
            {
                SQLiteCommand sqlc = m_DataBase.CreateCommand("");
                string sql = string.Format("DELETE FROM {0}", table);
                sqlc.CommandText = sql;
                sqlc.ExecuteNonQuery();
            }
            catch (SQLiteException)
            {
                bHasException = true;
            }
            return !bHasException;
        }

        private bool DropTable()
        {
            // Nothing is caught here, so a failed drop goes to the caller; ResetDataBase catches
            // it, and if the first drop throws, the second is not run.
            SQLiteCommand sqlc = m_DataBase.CreateCommand("");
            sqlc.CommandText = "drop table History";
            sqlc.ExecuteNonQuery();
            sqlc.CommandText = "drop table Collection";
            sqlc.ExecuteNonQuery();
            return true;
        }
    }
}

/*
 * Declares two enumerations for operation type and item source, plus two contracts. The first
 * adds, deletes and counts history and collection records by id; the second reads either kind of
 * record a page at a time, given a start and a count.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Community.CsharpSqlite.SQLiteClient;



namespace BRIVITRO
{
    #region 数据库操作
    //进行所有数据库操作的枚举
    public enum LPOperateType
    {
        /// <summary>
        /// Invalid is listed first in both enums, so it is the value of any field of these types
        /// that was never assigned.
        /// </summary>
        Invalid,
        Add,
        Del,
    }

    #endregion

    public enum LPItemSourceType
    {
        Invalid,
        Local,
        Server
    }

    public interface IDataManagerStrategy
    {
        bool AddHistoryRecord(ExpandVodItem item);
        bool DelHistoryRecord(ulong id);
        bool DelAllHistoryRecord();
        int GetHisRecordsCount();

        bool AddCollectionRecord(FavVodItem item);
        bool DelCollectionRecord(ulong id);
        bool DelAllCollectionRecord();
        bool CreateCollVodIdSet();
        bool HasCollection(ulong id);
        int GetColRecordsCount();
        List<ulong> GetAllColRecordsId();


        void ResetDataBase();
    }

    public interface IGetDataStrategy
    {

        List<ExpandVodItem> GetHistoryRecords(int nStart, int nCount);
        List<FavVodItem> GetCollectionRecords(int nStart, int nCount);
       
    }

    
}

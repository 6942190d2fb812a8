namespace BRIVITRO
{
    /// <summary>
    /// Storage operations for watch history.
    /// </summary>
    public interface IDataManagerStrategy
    {
        #region 历史记录操作
        bool AddHistoryRecord(ExpandVodItem item);

        bool DelHistoryRecord(ulong id);

        bool DelAllHistoryRecord();

        #endregion
    }
}

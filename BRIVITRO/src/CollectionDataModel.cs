/*
 * Keeps a list of FavVodItem records and fills it page by page from DataManager on a
 * BackgroundWorker, at most fifteen records per request, with the current item count as the
 * offset. GetData loads a page that replaces the whole list, and GetMoreData appends the next
 * page. Both start a fresh worker whose DoWork step leaves its page in m_TempList for the
 * completion callback to take. CancelWorking sets a flag that the next completion callback
 * consumes, so a cancelled page is dropped instead of applied. Add and delete change only the
 * in-memory list.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System;
using System.ComponentModel;

namespace BRIVITRO
{
    public class CollectionDataModel : ModelBase
    {
        private ObservableCollection<FavVodItem> m_FavVodList;
        /// <summary>
        /// Carries one fetched page from BGDoWork to the completion callback, which clears it after
        /// use.
        /// </summary>
        private List<FavVodItem> m_TempList;
        private System.ComponentModel.BackgroundWorker m_BgWorker;
        /// <summary>
        /// Set by CancelWorking while a load runs and cleared by the next completion callback.
        /// BGDoWork never checks CancellationPending, so this flag, not e.Cancelled, is what marks
        /// a run as cancelled.
        /// </summary>
        private bool m_bIsCancel;
        /// <summary>
        /// True from initBGWorker until a completion callback runs; CancelWorking acts only while
        /// it is set.
        /// </summary>
        private bool m_bIsLoading;
        private readonly int m_stnMaxRequestItems = 15;
        public CollectionDataModel()
        {
            m_FavVodList = new ObservableCollection<FavVodItem>();
        }

        [System.Xml.Serialization.XmlElement]
        public ObservableCollection<FavVodItem> ExpVodItems
        {
            get { return m_FavVodList; }
        }

        /// <summary>
        /// Compares the loaded count with DataManager's total; for example, 15 loaded of 40 gives
        /// true and 40 of 40 gives false.
        /// </summary>
        public bool HasMoreData()
        {
            return m_FavVodList.Count() < DataManager.Instance.GetColRecordsCount();
        }
        /// <summary>
        /// Answers at once through AlreadyLoadedNotify when items exist and no cancel is pending.
        /// Otherwise it starts a worker whose page replaces the whole list in CompletedCallBack.
        /// </summary>
        public void GetData(DownLoadDataCompletedNotify comHandler)
        {
            if (m_FavVodList.Count > 0 && !m_bIsCancel)// if has loaded data, then notify the completed
            {
                AlreadyLoadedNotify(comHandler);
                return;
            }

            m_CompletedHandler = comHandler;
            initBGWorker(CompletedCallBack);
        }

        private void BGDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The offset is the number of items already loaded, so paging depends on
                // m_FavVodList matching the database order.
                m_TempList = DataManager.Instance.GetCollectionRecords(m_FavVodList.Count(), m_stnMaxRequestItems);
            }
            catch (Exception ex)
            {
                // BackgroundWorker catches the rethrown exception and passes it to the completion
                // callback as e.Error.
                throw ex;
            }
        }
        private void CompletedCallBack(object sender, RunWorkerCompletedEventArgs e)
        {
            m_bIsLoading = false;
            // A cancelled run ignores the fetched page and clears the flag, so the next request
            // runs normally.
            if (m_bIsCancel || e.Cancelled)
            {
                m_bIsCancel = false;
                OnCanceled();
                return;
            }
            if (e.Error == null)
            {
                if (m_TempList != null)
                {
                    // Replaces the collection instance rather than filling it, so a reference
                    // taken earlier from ExpVodItems keeps the old collection.
                    m_FavVodList = new ObservableCollection<FavVodItem>(m_TempList);
                    m_TempList = null;
                }
                OnSucceed();
            }
            else
            {
                CustomCompletedEventArgs de = new CustomCompletedEventArgs();
                de.State = CompletedState.ReqFailed;
                m_ModelState = DataModelState.Error;
                m_ErrorCode = ModelErrorCode.DataBaseError;
                CompletedNotify(this, de);
            }
        }

        public void GetMoreData(DownLoadDataCompletedNotify comHandler)
        {
            m_CompletedHandler = comHandler;
            initBGWorker(MoreCompletedCallBack);
        }
        /// <summary>
        /// The handler passed in decides whether the page replaces the list (CompletedCallBack) or
        /// is appended to it (MoreCompletedCallBack).
        /// </summary>
        private void initBGWorker(RunWorkerCompletedEventHandler Handler)
        {
            m_BgWorker = new BackgroundWorker();
            m_BgWorker.WorkerSupportsCancellation = true;
            m_BgWorker.DoWork += new DoWorkEventHandler(BGDoWork);
            m_BgWorker.RunWorkerCompleted += Handler;
            m_bIsLoading = true;
            m_BgWorker.RunWorkerAsync();
        }
        private void MoreCompletedCallBack(object sender, RunWorkerCompletedEventArgs e)
        {
            m_bIsLoading = false;
            if (m_bIsCancel || e.Cancelled)
            {
                m_bIsCancel = false;
                OnCanceled();
                return;
            }
            // Starts as ReqFailed and becomes ReqSuccessed only when the worker finished without
            // error. Unlike CompletedCallBack, a failure here leaves the model state unchanged.
            CustomCompletedEventArgs de = new CustomCompletedEventArgs();
            de.State = CompletedState.ReqFailed;
            if (e.Error == null)
            {
                de.State = CompletedState.ReqSuccessed;
                if (m_TempList != null)
                {
                    foreach (FavVodItem item in m_TempList)
                    {
                        m_FavVodList.Add(item);
                    }
                    m_TempList = null;
                }
            }
            else
            {
                de.State = CompletedState.ReqFailed;
            }
            CompletedNotify(this, de);
        }
        public void CancelWorking()
        {
            if (m_BgWorker != null && m_bIsLoading)
            {
                m_BgWorker.CancelAsync();
                m_bIsCancel = true;
            }
            m_CompletedHandler = null;
        }

        public bool AddCollectionRecord(FavVodItem favItem)
        {
            if (m_FavVodList != null && m_FavVodList.Count > 0)
            {
                // Only the first item with the same Id is removed. The loop breaks at once because
                // removing from the collection while the query still enumerates it would throw on
                // the next step.
                var query = from item in m_FavVodList
                            where item.Id == favItem.Id
                            select item;
                foreach (var item in query)
                {
                    m_FavVodList.Remove(item);
                    break;
                }
                // Moves or adds the item to the front; for example, ids [3,5] plus id 5 gives
                // [5,3]. An empty list gets nothing inserted, and true is returned in every case.
                m_FavVodList.Insert(0, favItem);
            }
            return true;
        }
        public bool DelCollectionRecord(ulong nId)
        {
            if (m_FavVodList != null && m_FavVodList.Count > 0)
            {
                // Removes the first match only; an id that is not found still returns true.
                var query = from item in m_FavVodList
                            where item.Id == nId
                            select item;
                foreach (var item in query)
                {
                    m_FavVodList.Remove(item);
                    break;
                }
            }
            return true;
        }
        public bool DelAllCollectionRecord()
        {
            // Cancelling first makes a page still in flight be dropped rather than refill the
            // emptied list.
            CancelWorking();
            if (m_FavVodList != null && m_FavVodList.Count > 0)
            {
                m_FavVodList.Clear();
            }
            return true;
        }
        public void Clear()
        {
            // Resets the state to UnLoaded but does not cancel a running load.
            m_FavVodList.Clear();
            m_ModelState = DataModelState.UnLoaded;
        }
    }
}

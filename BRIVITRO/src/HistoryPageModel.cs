/*
 * Keeps the in-memory list of watch-history entries and fills it a page at a time from DataManager
 * on a BackgroundWorker. GetData loads the first page, or reports at once through
 * AlreadyLoadedNotify when entries are already held. GetMoreData appends the next page. DoWork
 * writes each fetched page to m_TempList, and the completion callback, which runs after DoWork,
 * moves it into the observable list. CancelWorking sets a flag that both callbacks check first,
 * which diverts the completion into OnCanceled; the add, delete and clear methods change only the
 * in-memory list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;

namespace BRIVITRO
{
    public class HistoryPageModel : ModelBase
    {
        #region 变量定义

        /// <summary>
        /// Page size, used with the current count as offset: with 30 entries held, DoWork asks for
        /// 15 records starting at 30.
        /// </summary>
        readonly int m_stnMaxRequestItems = 15;     // 每次查询的数据项

        private ObservableCollection<ExpandVodItem> m_ExpVodList;

        /// <summary>
        /// Passes the page read on the worker thread to the completion callback; each callback sets
        /// it back to null after copying it.
        /// </summary>
        private List<ExpandVodItem> m_TempList;

        private BackgroundWorker m_hisBgWorker;
        private bool m_bIsCancel = false;
        /// <summary>
        /// True from just before RunWorkerAsync until a completion callback runs; CancelWorking
        /// flags a cancel only while this is set.
        /// </summary>
        private bool m_bIsLoading = false;
        #endregion

        public HistoryPageModel()
        {
            m_ExpVodList = new ObservableCollection<ExpandVodItem>();
        }
        [XmlElement]
        public ObservableCollection<ExpandVodItem> ExpVodItems
        {
            get { return m_ExpVodList; }
        }

        #region publuc interface
        public bool HasMoreData()
        {
            // Compares the entries held with the total stored count, e.g. 30 held of 42 stored
            // gives true, and 42 of 42 gives false.
            return m_ExpVodList.Count() < DataManager.Instance.GetHisRecordsCount();
        }

        public void GetData(DownLoadDataCompletedNotify comHandler)
        {
            // A pending cancel makes a non-empty list count as not loaded, so a fresh load is
            // started instead of the old entries being reported.
            if (m_ExpVodList.Count > 0 && !m_bIsCancel)
            {
                AlreadyLoadedNotify(comHandler);
                return;
            }

            m_CompletedHandler = comHandler;

            // 数据为空，则等待数据加载完成
            initBGWorker(CompletedCallBack);
        }

        
        private void initBGWorker(RunWorkerCompletedEventHandler Handler)
        {
            m_hisBgWorker = new BackgroundWorker();
            m_hisBgWorker.WorkerSupportsCancellation = true;
            m_hisBgWorker.DoWork += DoWork;
            m_hisBgWorker.RunWorkerCompleted += Handler;
            // Set before the worker starts, so a CancelWorking call made right after this still
            // sees a load in progress.
            m_bIsLoading = true;
            m_hisBgWorker.RunWorkerAsync();
        }

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The offset is the current count, so a load started while entries are already
                // held reads the records that follow them.
                m_TempList = DataManager.Instance.GetHistoryRecords(m_ExpVodList.Count(), m_stnMaxRequestItems);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private void CompletedCallBack(object sender, RunWorkerCompletedEventArgs e)
        {
            m_bIsLoading = false;
            // DoWork never sets e.Cancel, so this branch is reached through the m_bIsCancel flag;
            // clearing it lets the next GetData start a fresh load.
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
                    // The load replaces the collection object, so any view must rebind to
                    // ExpVodItems after this completes. The page read follows the entries already
                    // held (a load started while a cancel was pending), so they are kept before it.
                    m_ExpVodList = new ObservableCollection<ExpandVodItem>(m_ExpVodList.Concat(m_TempList));
                    m_TempList = null;
                }
                
                OnSucceed();
            }
            else
            {
                // On failure the model is marked Error, which the page's resume logic reads to
                // show its error bar instead of reloading.
                CustomCompletedEventArgs ea = new CustomCompletedEventArgs();
                ea.State = CompletedState.ReqFailed;
                m_ModelState = DataModelState.Error;
                m_ErrorCode = ModelErrorCode.DataBaseError;
                CompletedNotify(this, ea);
            }
        }

        public void GetMoreData(DownLoadDataCompletedNotify comHandler)
        {
            m_CompletedHandler = comHandler;

            initBGWorker(MoreCompletedCallBack);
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
            CustomCompletedEventArgs ea = new CustomCompletedEventArgs();
            if (e.Error == null)
            {
                ea.State = CompletedState.ReqSuccessed;

                if (m_TempList != null)
                {
                    // Adding the items one at a time, unlike CompletedCallBack, keeps the same
                    // collection instance, so a list already bound to ExpVodItems shows the new
                    // page without rebinding.
                    foreach (ExpandVodItem expitem in m_TempList)
                    {
                        m_ExpVodList.Add(expitem);
                    }
                    m_TempList = null;
                }
            }
            else
            {
                ea.State = CompletedState.ReqFailed;
            }
            CompletedNotify(this, ea);
        }

        public void CancelWorking()
        {
            if (m_hisBgWorker != null && m_bIsLoading)
            {
                m_hisBgWorker.CancelAsync();
                // The flag, not CancelAsync, is what the completion callbacks test to skip
                // appending the page.
                m_bIsCancel = true;
            }

            // The handler is dropped even when nothing is loading.
            m_CompletedHandler = null;
        }

        public bool AddHistoryRecord(ExpandVodItem expitem)
        {
            // Acts only when entries are loaded: on an empty list the item is not inserted, yet
            // true is still returned.
            if (m_ExpVodList != null && m_ExpVodList.Count > 0)
            {
                var temp = from item in m_ExpVodList.Cast<ExpandVodItem>()
                           where item.Id == expitem.Id
                           select item;
                // temp is a deferred query over m_ExpVodList, so the loop must stop after the
                // first Remove; enumerating further would throw because the collection changed.
                // Only the first entry with a matching Id is removed.
                foreach (var item in temp)
                {
                    m_ExpVodList.Remove(item);
                    break;
                }
                // The item goes to the front, e.g. entries [A, B] plus a new B give [B, A].
                m_ExpVodList.Insert(0, expitem);
            }
            
            return true;
        }

        public bool DelHistoryRecord(ulong nId)
        {
            if (m_ExpVodList != null && m_ExpVodList.Count > 0)
            {
                var temp = from item in m_ExpVodList.Cast<ExpandVodItem>()
                           where item.Id == nId
                           select item;
                foreach (var item in temp)
                {
                    m_ExpVodList.Remove(item);
                    break;
                }
            }
            return true;
        }

        public bool DelAllHistoryRecord()
        {
            // Cancelling first stops an in-flight page from being added to the emptied list,
            // because its completion then goes to OnCanceled.
            CancelWorking();
            if (m_ExpVodList != null && m_ExpVodList.Count > 0)
            {
                m_ExpVodList.Clear();
            }
            return true;
        }

        public void Clear()
        {
            m_ExpVodList.Clear();
            // UnLoaded makes the page's resume logic request the data again.
            m_ModelState = DataModelState.UnLoaded;
        }

        #endregion
    }

}

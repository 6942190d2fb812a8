/*
 * Base for models that load a video list in pages: a first request replaces the list, and later
 * requests append to it. Each request stores a parser in m_ResolveHandle. The matching completion
 * callback runs that parser on the response text, updates m_VodList, reports success, error or
 * cancellation through ModelBase hooks, then clears the parser. FavChangReceive keeps the IsFav
 * flags of loaded items in step with DataManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Net;

namespace BRIVITRO
{
    /// <summary>
    /// 上拉更多
    /// </summary>
    public class UpAndMoreModelBase:ModelBase
    {

        /// <summary>
        /// Set before each request and cleared once a response is handled; if it is null, both
        /// callbacks treat the response as failed.
        /// </summary>
        protected Func<string, List<VodItem>> m_ResolveHandle;
        /// <summary>
        /// Starts null here. The first-page callback swaps in a new collection, while the more
        /// callback appends to the existing one in place.
        /// </summary>
        protected ObservableCollection<VodItem> m_VodList = null;

        public UpAndMoreModelBase(){ }

        /// <summary>
        /// 排序比较
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private int VodCompare(VodItem x, VodItem y)
        {
            if (x.Id > y.Id)
                return 1;
            else if (x.Id == y.Id)
                return 0;
            else
                return -1;
        }

        /// <summary>
        /// 收藏通知接受事件
        /// </summary>
        /// <param name="args"></param>
        public void FavChangReceive(FavChangeEventArgs args)
        {
            if (m_VodList != null)
            {
                if (args.IsSingle)
                { 
                    //单个收藏项改变

                    //需要排序后查询
                    List<VodItem> list = new List<VodItem>(m_VodList);
                    // Sorting a copy by Id lets BinarySearch work, and VodItemComparer orders by
                    // Id in the same way, as the search requires. The copy holds the same VodItem
                    // objects, so setting IsFav through it changes the items in m_VodList.
                    list.Sort(VodCompare);

                    VodItemComparer comparer = new VodItemComparer();
                    VodItem key = new VodItem();
                    key.Id = args.Id;

                    // If several items share the Id, BinarySearch returns just one of them, so
                    // only that item is updated; a negative result means the video is not loaded.
                    int index = list.BinarySearch(key, comparer);
                    if (index >= 0)
                    {
                        list[index].IsFav = DataManager.Instance.HasCollection(key.Id);
                    }
                }
                else
                {
                    //重置全部已知收藏项
                    var favItems = from item in m_VodList where item.IsFav select item;
                    // Only items currently flagged as favourites are rechecked, so this branch can
                    // clear flags but never set new ones.
                    foreach (var favItem in favItems)
                        favItem.IsFav = DataManager.Instance.HasCollection(favItem.Id);
                }
            }
        }
        public class VodItemComparer : IComparer<VodItem>
        {
            public int Compare(VodItem x, VodItem y)
            {
                if (x.Id > y.Id)
                    return 1;
                else if (x.Id == y.Id)
                    return 0;
                else
                    return -1;
            }
        }

        /// <summary>
        /// 请求栏目下视频UploadString回调
        /// </summary>
        protected virtual void UpLoadStringCompletedCallBack(object sender, UploadStringCompletedEventArgs e)
        {
            // A cancelled request, whose answer carries the cancel's error, only reports
            // cancellation and keeps the current list and the next request's handler.
            if (e.Cancelled)
            {
                OnCanceled();
                return;
            }
            else if (e.Error == null && m_ResolveHandle != null)
            { 
                //解析
                List<VodItem> list = m_ResolveHandle(e.Result);
                // A null list from the parser counts as a failure and falls through to OnError,
                // which then receives a null error.
                if (list != null)
                {
                    m_VodList = new ObservableCollection<VodItem>(list);
                    OnSucceed();
                    m_ResolveHandle = null;
                    return;
                }
            }

            OnError(e.Error);
            ClearData();
        }

        /// <summary>
        /// 请求栏目下更多视频UploadString回调
        /// </summary>
        protected virtual void MoreULStringCompletedCallBack(object sender, UploadStringCompletedEventArgs e)
        {
            CustomCompletedEventArgs args = new CustomCompletedEventArgs();
            // Begins as failed; only a non-null parse result turns it into success.
            args.State = CompletedState.ReqFailed;

            if (e.Cancelled)
            {
                OnCanceled();
            }
            else
            {
                if (e.Error == null && m_ResolveHandle != null)
                {//解析
                    List<VodItem> list = m_ResolveHandle(e.Result);
                    if (list != null)
                    {
                        if (m_VodList == null)
                        {
                            m_VodList = new ObservableCollection<VodItem>(list);
                        }
                        else
                        {
                            foreach (var item in list)
                                m_VodList.Add(item);
                        }
                        args.State = CompletedState.ReqSuccessed;
                    }
                }

                // A network error is reported when the request itself failed, and a resolve error
                // otherwise, which covers both a null parse result and a missing parser.
                if (args.State == CompletedState.ReqFailed)
                {
                    if (e.Error == null)
                    {
                        args.ErrorCode = ModelErrorCode.ResolveError;
                    }
                    else
                    {
                        args.ErrorCode = ModelErrorCode.NetWorkError;
                    }
                }
              
                // Cancelled requests never get here, so they send no completion notice.
                MoreDataCompletedNotify(this, args);
                m_ResolveHandle = null;
            }
        }

        /// <summary>
        /// 完成
        /// </summary>
        /// <param name="args"></param>
        protected virtual void MoreDataCompletedNotify(object sender,CustomCompletedEventArgs e)
        {
            // Passes this as the sender, not the sender it was given.
            CompletedNotify(this, e);
        }

        /// <summary>
        /// 清空数据
        /// </summary>
        protected void ClearData()
        {
            // The list is cleared in place, so views bound to the collection see it empty; a list
            // never loaded is still null.
            if (m_VodList != null)
            {
                m_VodList.Clear();
            }
            m_ResolveHandle = null;
            m_CompletedHandler = null;
            m_ModelState = DataModelState.UnLoaded;
        }
    }
}

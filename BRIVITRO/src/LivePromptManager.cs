/*
 * Keeps the single shared list of live-program reminders and keeps it in step with a server, keyed
 * by the app's push channel URI. Adding and deleting go through each LivePromptItem's own trigger
 * methods. LivePItemOPCallBack then updates the list, raises DataChangeNotify and unsubscribes.
 * ReqLivePData posts the channel URI, parses the reply and merges it into the local list,
 * reporting through DLDataCompletedNotify, while DelAll clears everything through UpLoadLPHelper.
 * Activated and Deactivated save and restore the model state, error code and list in the phone's
 * application state, so that pending operations can resume.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Linq;
using System.Collections.Generic;
using System.Security;
using System.Xml.Serialization;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Resources;

using Microsoft.Phone.Shell;

using BRIVITRO;

namespace BRIVITRO
{
    public class LivePromptManager : ModelBase
    {
        /// <summary>
        /// The private constructor makes this static instance the only one, so every caller shares
        /// its list and events.
        /// </summary>
        public static readonly LivePromptManager Instance = new LivePromptManager();

        // 直播服务器提醒查询
        private readonly string m_stLPNotifysUrl = "http://203.0.113.10/fcgi-bin/wgetnotifies";

        // 直播服务器提醒通知
        private readonly string m_stLPOpUrl = "http://203.0.113.10/fcgi-bin/wprognotify";

        // 保存状态
        private readonly string m_sModelStateKey = "LivepModelState";
        private readonly string m_sErrorCodeKey = "LivepErrorCode";
        private readonly string m_sLivePListKey = "LivePListData";

        // 下载数据完成通知
        private DownLoadDataCompletedNotify m_DLDataCompletedHandler;
        // 数据发生变化通知
        private LivePromptsChangeNotify m_DataChangeHandler;
        // 全部清空的完成通知
        private UpLoadLPCompletedNotufy m_DelAllCompletedHandler;

        // 通知操作辅助类
        private UpLoadLPHelper m_UpLoadLPHelper;

        // 直播提醒列表
        private ObservableCollection<LivePromptItem> m_LivePList;

        // 标识获取直播提醒数据完成状态
        public bool m_bIsSyncing;

        // WebClient
        private WebClient m_WebClient;

        private LivePromptManager()
        {
            m_LivePList = new ObservableCollection<LivePromptItem>();
        }

        [XmlElement]
        public ObservableCollection<LivePromptItem> LivePromptItems
        {
            get { return m_LivePList; }
        }

        public bool IsSyncing
        {
            get { return m_bIsSyncing; }
        }
        
        // 获取某个节目是否被提醒
        public bool HasPrompt(ulong nProgramId)
        {
            // Linear scan by ProgramId; an empty list gives false.
            foreach (LivePromptItem Item in m_LivePList)
            {
                if (Item.ProgramId == nProgramId)
                {
                    return true;
                }
            }
            return false;
        }

        #region 添加
        /// <summary>
        /// The item is shown at the top of the list before the server confirms it; if the add
        /// fails, the callback removes it again.
        /// </summary>
        public void AddItem(LivePromptItem Item)
        {
            if (m_LivePList.Count > 0)
            {
                m_LivePList.Insert(0, Item);
            }
            else
            {
                m_LivePList.Add(Item);
            }
            // Subscribing before TriggerAdd means a completion raised during the call is not
            // missed; the callback unsubscribes afterwards, so each trigger adds one subscription.
            Item.LivePItemChanged += LivePItemOPCallBack;
            Item.TriggerAdd(AppNotifyManager.Instance.ChannelUri);
        }

        // 用于应用临时错误时的重试添加操作
        public void RetryAddItem(LivePromptItem Item)
        {
            // Only items still marked for Add are retried; the item is not inserted again, so it
            // must already be in the list.
            if (Item.LPOpeType == LPOperateType.Add)
            {
                Item.LivePItemChanged += LivePItemOPCallBack;
                Item.TriggerAdd(AppNotifyManager.Instance.ChannelUri);
            }
        }

        #endregion

        #region 删除

        public void DelItem(LivePromptItem Item)
        {
            // 触发删除操作
            if (Item.ItemSourceType == LPItemSourceType.Server)
            {
                // Server-side items leave the list only after the server confirms the delete, in
                // the callback.
                Item.LivePItemChanged += LivePItemOPCallBack;
                Item.TriggerDel(AppNotifyManager.Instance.ChannelUri);
            }
            else
            {
                // Items not from the server are removed at once, with no server call and no change
                // notification.
                delItem(Item.ProgramId);
            }
        }

        private LivePromptItem delItem(ulong nProgramId)
        {
            // Returning right after Remove ends the loop before the changed collection is
            // enumerated again; only the first match is removed, and null means no match.
            foreach (LivePromptItem Item in m_LivePList)
            {
                if (Item.ProgramId == nProgramId)
                {
                    m_LivePList.Remove(Item);
                    return Item;
                }
            }
            return null;
        }

        // 数据变化通知
        private void ChangeNotify(LivePromptItem Item)
        {
            // A null item, as from a delItem miss, raises nothing.
            if (Item == null)
            {
                return;
            }
            LivePSChangeEventArgs args = new LivePSChangeEventArgs();
            args.Id = Item.ProgramId;
            LPDataChangeNotify(args);
        }

    
        private void LivePItemOPCallBack(object sender, LPItemStateChangeEventArgs args)
        {
            // Outcomes: a successful Del removes and notifies; a successful Add only notifies,
            // since the item is already listed; a failed Add removes without notifying; a failed
            // Del leaves the item in place.
            LivePromptItem Item = sender as LivePromptItem;
            if (args.IsSuccessed)
            {
                // 成功，需要从缓存列表中删除该节目
                if (Item.LPOpeType == LPOperateType.Del)
                {
                    // 需要同步
                    ChangeNotify(delItem(Item.ProgramId));
                }
                else if (Item.LPOpeType == LPOperateType.Add)
                {
                    // 需要同步
                    ChangeNotify(Item);
                }
            }
            else
            {
                if (Item.LPOpeType == LPOperateType.Add)
                {
                    // 失败，需要从缓存列表中删除该节目
                    delItem(Item.ProgramId);
                }
            }
            // 最后需要取消注册
            Item.LivePItemChanged -= LivePItemOPCallBack;
        }
        #endregion

        #region 清除
        public void DelAll()
        {
            // The helper and its completion subscription are created once, so repeated DelAll
            // calls do not stack handlers.
            if (m_UpLoadLPHelper == null)
            {
                m_UpLoadLPHelper = new UpLoadLPHelper();
                m_UpLoadLPHelper.CompletedHandler += DelAllCompletedCallBack;
            }
            m_UpLoadLPHelper.UploadType(AppNotifyManager.Instance.ChannelUri, "delall");
        }

        // 全部清空结果处理
        private void DelAllCompletedCallBack(object sender, CustomCompletedEventArgs e)
        {
            // The list is cleared only on success, but listeners still get a whole-list change
            // (IsSingle false), and the DelAll handler runs in either case.
            if (e.State == CompletedState.ReqSuccessed)
            {
                // 清除数据
                m_LivePList.Clear();
            }
            LivePSChangeEventArgs args = new LivePSChangeEventArgs();
            args.IsSingle = false;
            LPDataChangeNotify(args);
            if (m_DelAllCompletedHandler != null)
            {
                m_DelAllCompletedHandler(sender, e);
            }
        }
        #endregion

        #region 请求提醒节目列表
        public void ReqLivePData()
        {
            // A sync already running makes this call do nothing.
            if (m_bIsSyncing)
            {
                return;
            }
            reqData(m_stLPNotifysUrl, UpLoadStringCompletedCallBack);
        }

        private void reqData(string url, UploadStringCompletedEventHandler handler)
        {
            // Cancel comes before the flag is set because Cancel clears m_bIsSyncing; in the other
            // order the flag would end up false.
            Cancel();
            m_bIsSyncing = true;
            // SecurityElement.Escape turns XML special characters in the channel URI into
            // entities, so the URI cannot break the request body.
            string PostString =
                string.Format(@"<?xml version=""1.0"" encoding=""utf-8""?><info><imei>{0}</imei><imsi>{1}</imsi></info><data><uri>{2}</uri></data>",
                              App.DeviceUnId, App.DeviceUnId, SecurityElement.Escape(AppNotifyManager.Instance.ChannelUri));
            m_WebClient = new WebClient();
            m_WebClient.UploadStringCompleted += handler;
            m_WebClient.UploadStringAsync(new Uri(url, UriKind.Absolute), PostString);
        }

        private void UpLoadStringCompletedCallBack(object sender, UploadStringCompletedEventArgs e)
        {
            CustomCompletedEventArgs args = new CustomCompletedEventArgs { State = CompletedState.ReqFailed };
            // A plain cancellation calls OnCanceled and returns without any completion
            // notification.
            if (e.Cancelled && e.Error == null)
            {
                OnCanceled();
                return;
            }

            List<LivePromptItem> serverList;
            // e.Result is read only when there is no error, since reading it otherwise throws.
            if (e.Error == null)
            {
                serverList = LivePtDataResolve.ResolveData(e.Result);
                // A null parse result takes the failure path below, so OnError may receive a null
                // error.
                if (serverList != null)
                {
                    // 数据合并
                    MergerData(serverList);
                    OnSucceed();
                    m_bIsSyncing = false;
                    args.State = CompletedState.ReqSuccessed;
                    DLDataCompleted(args);
                    return;
                }
            }
            // Failure still clears the syncing flag and reports ReqFailed through
            // DLDataCompletedNotify.
            OnError(e.Error);
            m_bIsSyncing = false;
            DLDataCompleted(args);
        }

        private void Cancel()
        {
            // Only a busy client is dropped and the flag cleared; an idle one stays until reqData
            // replaces it.
            if (m_WebClient != null && m_WebClient.IsBusy)
            {
                m_WebClient.CancelAsync();
                m_WebClient = null;
                m_bIsSyncing = false;
            }
        }

        // 直播提醒数据下载确认的情况
        private void MergerData(List<LivePromptItem> list)
        {
            // With no local items, the server list is taken as it is.
            if (m_LivePList.Count < 1)
            {
                m_LivePList = new ObservableCollection<LivePromptItem>(list);
                return;
            }
            // 进行数据合并
            //  1>、提取本地数据
            IOrderedEnumerable<LivePromptItem> localItems = from item in m_LivePList orderby item.ProgramId select item;
            //  2>、提取服务端数据
            IOrderedEnumerable<LivePromptItem> serverItems = from nitem in list orderby nitem.ProgramId select nitem;
            //  3>、合并
            LPCompare comparer = new LPCompare();
            // Union yields local items first and skips any later item whose ProgramId was already
            // seen. On a shared id the local copy wins, duplicates within the server list
            // collapse, and local items missing from the server are kept. Example: local ids 5
            // (Add) and 3 with server ids 3 and 7 give 3 (local), 5, 7.
            IEnumerable<LivePromptItem> merged = localItems.Union(serverItems, comparer);
            //  4>、调整顺序
            List<LivePromptItem> mergedList = merged.ToList();
            // LivePCompare then moves Add items after the rest, so the example becomes 3, 7, 5;
            // List.Sort is not stable, so the id order inside each group is not guaranteed.
            mergedList.Sort(LivePCompare);
            // A new collection replaces the field, so a reference taken earlier from
            // LivePromptItems still points to the old list.
            m_LivePList = new ObservableCollection<LivePromptItem>(mergedList);
        }
        /// <summary>
        /// An item whose operation is Add compares greater than one whose operation is not, and
        /// all other pairs, two Add items included, count as equal.
        /// </summary>
        private int LivePCompare(LivePromptItem x, LivePromptItem y)
        {
            if (x.LPOpeType == LPOperateType.Add && y.LPOpeType != LPOperateType.Add)
            {
                return 1;
            }
            if (y.LPOpeType == LPOperateType.Add && x.LPOpeType != LPOperateType.Add)
            {
                return -1;
            }
            return 0;
        }

        protected void DLDataCompleted(CustomCompletedEventArgs args)
        {
            if (m_DLDataCompletedHandler != null)
            {
                m_DLDataCompletedHandler(this, args);
            }
        }
        #endregion

        public void Activated()
        {
            // Each value is removed from the state once read, so a later Activated does not apply
            // it twice.
            if (PhoneApplicationService.Current.State.ContainsKey(m_sModelStateKey))
            {
                // Model state and error code are stored as int strings and parsed back into their
                // enums.
                m_ModelState = (DataModelState)int.Parse(PhoneApplicationService.Current.State[m_sModelStateKey].ToString());
                PhoneApplicationService.Current.State.Remove(m_sModelStateKey);
            }

            if (PhoneApplicationService.Current.State.ContainsKey(m_sErrorCodeKey))
            {
                m_ErrorCode = (ModelErrorCode)int.Parse(PhoneApplicationService.Current.State[m_sErrorCodeKey].ToString());
                PhoneApplicationService.Current.State.Remove(m_sErrorCodeKey);
            }

            if (PhoneApplicationService.Current.State.ContainsKey(m_sLivePListKey))
            {
                m_LivePList = PhoneApplicationService.Current.State[m_sLivePListKey] as ObservableCollection<LivePromptItem>;
                // Resuming pending items is queued on the UI dispatcher; the loop reads
                // m_LivePList when it runs, after Activated returns.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // 检测是否有节目在进程中
                    foreach (LivePromptItem Item in m_LivePList)
                    {
                        // Items with a request still in flight get the callback re-attached and
                        // their operation restarted through TriggerReset.
                        if (Item.bIsReqing)
                        {
                            // 继续处理
                            Item.LivePItemChanged += LivePItemOPCallBack;
                            Item.TriggerReset(AppNotifyManager.Instance.ChannelUri);
                        }
                    }
                });
                PhoneApplicationService.Current.State.Remove(m_sLivePListKey);
            }
        }

        public void Deactivated()
        {
            // Enums are saved as int strings, and the list is stored by reference; each key
            // overwrites any earlier value.
            PhoneApplicationService.Current.State[m_sModelStateKey] = ((int)m_ModelState).ToString();
            PhoneApplicationService.Current.State[m_sErrorCodeKey] = ((int)m_ErrorCode).ToString();
            PhoneApplicationService.Current.State[m_sLivePListKey] = m_LivePList;
        }

        protected void LPDataChangeNotify(LivePSChangeEventArgs args)
        {
            if (m_DataChangeHandler != null)
            {
                m_DataChangeHandler(args);
            }
        }

        #region 下载完成通知
        /// <summary>
        /// Each event stores handlers in a private delegate field that its raise helper invokes,
        /// doing nothing when no handler is attached.
        /// </summary>
        public event DownLoadDataCompletedNotify DLDataCompletedNotify
        {
            add { m_DLDataCompletedHandler += value; }
            remove { m_DLDataCompletedHandler -= value; }
        }
        #endregion

        #region 数据改变通知
        public event LivePromptsChangeNotify DataChangeNotify
        {
            add { m_DataChangeHandler += value; }
            remove { m_DataChangeHandler -= value; }
        }
        #endregion

        #region 清除完成通知
        public event UpLoadLPCompletedNotufy DelAllCompletedHandler
        {
            add { m_DelAllCompletedHandler += value; }
            remove { m_DelAllCompletedHandler -= value; }
        }
        #endregion
    }
    /// <summary>
    /// Treats reminders as equal by ProgramId alone, which is what the merge's Union relies on.
    /// </summary>
    internal class LPCompare : IEqualityComparer<LivePromptItem>
    {
        public bool Equals(LivePromptItem x, LivePromptItem y)
        {
            // A null on either side is never equal, not even for two nulls.
            if (x == null || y == null)
                return false;

            return x.ProgramId == y.ProgramId;
        }

        public int GetHashCode(LivePromptItem obj)
        {
            if (obj == null) return 0;
            // The hash comes from the id only, which keeps it consistent with Equals.
            return (int)obj.ProgramId;
        }
    }
}

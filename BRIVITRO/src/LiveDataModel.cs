/*
 * Holds the live channel list and loads it by posting a small XML request with the device id. The
 * reply is handed to a caller-supplied parse function, and the outcome is reported through the
 * notifications inherited from ModelBase. GetData reuses a list that is already filled, while
 * UpdateData always requests again; both store the parse function and completion handler that the
 * single upload callback consumes. After a successful load the channel names are passed to
 * AllEpgManager, and ProgramChange and TileChange later update individual ChannelItem entries in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace BRIVITRO
{
    public class LiveDataModel : ModelBase
    {
        private WebClient m_WebClient;
        private Func<String, List<ChannelItem>> m_ResolveHandler;
        private ObservableCollection<ChannelItem> m_ChannelList;

        public LiveDataModel()
        {
            m_ChannelList = new ObservableCollection<ChannelItem>();
        }

        [XmlElement]
        public ObservableCollection<ChannelItem> ChannelItems
        {
            get
            {
                return m_ChannelList;
            }
        }

        /// <summary>
        /// Updates only the first channel whose Name equals the event's channel name; no match
        /// leaves the list unchanged.
        /// </summary>
        public void ProgramChange(object sender, ProgramChangeEventArgs args)
        {
            var items = from item in m_ChannelList.Cast<ChannelItem>() where item.Name == args.ChannelName select item;
            foreach (var channelItem in items)
            {
                channelItem.CurProgram = args.CurProgrom;
                break;
            }
        }

        /// <summary>
        /// A single change refreshes the tile flag of the first channel whose name equals args.Key;
        /// otherwise every channel is rechecked against AppTitlesManager.
        /// </summary>
        public void TileChange(object sender, TileChangeEventArgs args)
        {
            if (args.IsSingle)
            {
                var items = from item in m_ChannelList.Cast<ChannelItem>() where item.Name == args.Key select item;
                foreach (var channelItem in items)
                {
                    channelItem.IsCreateTile = AppTitlesManager.Instance.IsExist(channelItem.Name);
                    break;
                }
            }
            else
            {
                foreach (var channelItem in m_ChannelList)
                {
                    channelItem.IsCreateTile = AppTitlesManager.Instance.IsExist(channelItem.Name);
                }
            }
        }
        public void GetData(String url, Func<String, List<ChannelItem>> resolveHandler, DownLoadDataCompletedNotify completedhandler)
        {
            if(m_ChannelList!=null && m_ChannelList.Count > 0)
            {
                AlreadyLoadedNotify(completedhandler);
                return;
            }
             m_CompletedHandler = completedhandler;
            m_ResolveHandler = resolveHandler;
            reqData(url);
        }

        public void UpdateData(String url, Func<String, List<ChannelItem>> resolveHandler, DownLoadDataCompletedNotify completedhandler)
        {
            m_CompletedHandler = completedhandler;
            m_ResolveHandler = resolveHandler;
            reqData(url);
        }

        private void reqData(String url)
        {
            // A busy earlier request is canceled first. Its callback then arrives with Cancelled
            // set and returns through OnCanceled without touching the list.
            Cancel();
            try
            {
                // The device id fills both the imei and the imsi element.
                var reqXml = string.Format(
                @"<?xml version=""1.0"" encoding=""utf-8""?><info><imei>{0}</imei><imsi>{1}</imsi></info><data></data>"
                , App.DeviceUnId, App.DeviceUnId);
                m_WebClient = new WebClient();
                m_WebClient.UploadStringCompleted += UpLoadStringCompletedCallBack;
                m_WebClient.UploadStringAsync(new Uri(url, UriKind.Absolute), reqXml);
            }
            catch (Exception)
            {
                // Reached when the URI cannot be built, for example from a relative url, or the
                // upload fails to start; the parse function is dropped as well.
                ReqException();
                m_ResolveHandler = null;
            }
        }
        private void UpLoadStringCompletedCallBack(object sender, UploadStringCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                OnCanceled();
                return;
            }
            if (e.Error == null && m_ResolveHandler != null)
            {
                var items = m_ResolveHandler.Invoke(e.Result);
                if (items != null)
                {
                    // The collection is replaced, not refilled, so ChannelItems returns a new
                    // instance after each successful load.
                    m_ChannelList = new ObservableCollection<ChannelItem>(items);
                    startUpGetCurPg();
                    OnSucceed();
                    m_ResolveHandler = null;
                    return;
                }
            }
            // A transport error, a missing parse function or a null parse result all end here. The
            // existing list is emptied, including after UpdateData.
            OnError(e.Error);
            m_ChannelList.Clear();
            m_ResolveHandler = null;
        }

        private void startUpGetCurPg()
        {
            var items = from item in (m_ChannelList.Cast<ChannelItem>()) select item.Name;
            AllEpgManager.Instance.UpdateChannelList(items.ToList());
        }
        /// <summary>
        /// Only a client that is still busy is canceled and forgotten; an idle one stays referenced
        /// until the next request replaces it.
        /// </summary>
        private void Cancel()
        {
            if (m_WebClient != null && m_WebClient.IsBusy)
            {
                m_WebClient.CancelAsync();
                m_WebClient = null;
            }
        }
    }
}

/*
 * Loads the list of columns from a server into a bindable collection and keeps each column's tile
 * flag in step with AppTitlesManager. GetData or UpdateData store the caller's parser and
 * completion handler, then reqData posts a small XML body. The completion callback parses the
 * reply into a new collection. Outcomes are reported through OnSucceed, OnError, OnCanceled and
 * AlreadyLoadedNotify.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Windows;
using System;
using System.Linq;

namespace BRIVITRO
{
    public  class ColumnsListModel : ModelBase
    {
        private System.Net.WebClient m_WebClient;
        private Func<string, List<ColumnItem>> m_ResolveHandler;
        private System.Collections.ObjectModel.ObservableCollection<ColumnItem> m_ColumnList;

        public ColumnsListModel()
        {
            m_ColumnList = new System.Collections.ObjectModel.ObservableCollection<ColumnItem>();
        }

        [XmlElement]
        public System.Collections.ObjectModel.ObservableCollection<ColumnItem> ColumnItems
        {
            get
            {
                return m_ColumnList;
            }
        }

        //标题更改时段
        public void TileChange(object sender, TileChangeEventArgs args)
        {
            if (args.IsSingle)
            {
                // With IsSingle set, only the first item whose name equals the key is refreshed;
                // the break stops there even if names repeat.
                IEnumerable<ColumnItem> matches = ColumnItems.Where(item => item.Name == args.Key);
                foreach(ColumnItem item in matches)
                {
                    item.IsCreateTile = AppTitlesManager.Instance.IsExist(item.Name);
                    break;
                }
            }
            else
            {
                foreach(ColumnItem item in ColumnItems)
                {
                    item.IsCreateTile = AppTitlesManager.Instance.IsExist(item.Name);
                }
            }

        }
        public void GetData(string url,Func<string,List<ColumnItem>> resolveHandler,DownLoadDataCompletedNotify completedhandler)
        {
            // A non-empty list counts as loaded, so the caller is told so and no request goes out;
            // UpdateData skips this check to force a reload.
            if (m_ColumnList != null && m_ColumnList.Count > 0)
            {
                AlreadyLoadedNotify(completedhandler);
                return;
            }

            this.m_CompletedHandler = completedhandler;
            m_ResolveHandler = resolveHandler;
            reqData(url);
        }

        public void UpdateData(string url, Func<string, List<ColumnItem>> resolveHandler, DownLoadDataCompletedNotify completedhandler)
        {
            this.m_CompletedHandler = completedhandler;
            m_ResolveHandler = resolveHandler;
            reqData(url);
        }

        private void reqData(string url)
        {
           // Cancel drops a busy previous client, so its late answer reaches the callback with a
           // sender that no longer matches m_WebClient and is reported as a cancel.
           Cancel(); 
            try
            {
                // Both the imei and the imsi elements carry App.DeviceUnId.
                string str = string.Format(@"<?xml version=""1.0"" encoding=""utf-8""?><info><imei>{0}</imei><imsi>{1}</imsi></info><data></data>",
                    App.DeviceUnId, App.DeviceUnId);

                m_WebClient = new System.Net.WebClient();
                m_WebClient.UploadStringCompleted += new System.Net.UploadStringCompletedEventHandler(UpLoadStringCompletedCallBack);
                m_WebClient.UploadStringAsync(new Uri(url, UriKind.Absolute), str);
            }
            catch (Exception)
            {
                ReqException();
                m_ResolveHandler = null;
            }
           
        }

        void UpLoadStringCompletedCallBack(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            // A cancel with no error is reported as a cancel, not a failure; so is the answer of a
            // client that a newer request cancelled and dropped, whatever error it carries.
            if ((e.Cancelled && e.Error == null) || sender != m_WebClient)
            {
                OnCanceled();
                return;
            }

            if (e.Error == null)
            {
                if (m_ResolveHandler != null)
                {
                    List<ColumnItem> columns = m_ResolveHandler(e.Result);
                    if (columns != null)
                    {
                        // The list is replaced, not refilled, so ColumnItems returns the new
                        // instance from here on, while anyone holding the old collection keeps the
                        // old items.
                        m_ColumnList = new System.Collections.ObjectModel.ObservableCollection<ColumnItem>(columns);
                        OnSucceed();
                        m_ResolveHandler = null;
                        return;
                    }
                }                
            }
         
            // This is reached on a network error and also when no parser was set or it returned
            // null; in those cases OnError gets a null error. The list is then emptied, so the
            // next GetData requests again.
            OnError(e.Error);
            m_ColumnList.Clear();
            m_ResolveHandler = null;
            
        }

        private void Cancel()
        {
            if (m_WebClient != null && m_WebClient.IsBusy)
            {
                // Only a busy client is cancelled and forgotten; a finished one stays in
                // m_WebClient until reqData replaces it.
                m_WebClient.CancelAsync();
                m_WebClient = null;
            }
        }
    }
}

/*
 * Posts a small XML request to a URL with WebClient, hands the response text to a caller-supplied
 * resolver that turns it into keyword items, and reports the outcome to a completion handler.
 * ModelBase keeps the shared state: ModelState and ErrorCode record the last outcome, and
 * m_CompletedHandler is the callback for the request in flight. GetData stores the resolver and
 * handler before starting the upload, because the completion callback reads both. The callback
 * then ends in OnSucceed or OnError, which set the state and call CompletedNotify; a request that
 * fails to start goes through ReqException instead.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows;
using System.Net;
using System.Xml;

namespace BRIVITRO
{
    /// <summary>
    /// One keyword from a resolved response; the XmlElement attribute lets XmlSerializer write and
    /// read it as an element.
    /// </summary>
    public class KeyWordItem
    {
        #region fields
        private String m_sKeyWord;
        #endregion

        #region public properties

        [XmlElement]
        public String KeyWord
        {
            get { return m_sKeyWord; }
            set
            {
                if (m_sKeyWord != value)
                {
                    m_sKeyWord = value;
                }
            }
        }
        #endregion
    }


    /// <summary>
    /// Subclasses start a request with m_CompletedHandler set. They report its end through
    /// OnSucceed, OnError or ReqException, each of which updates the state fields and then calls
    /// CompletedNotify.
    /// </summary>
    public abstract class ModelBase
    {
        #region Fields

        /// <summary>
        /// Set by a subclass when a request starts; CompletedNotify reads it and clears it.
        /// </summary>
        protected DownLoadDataCompletedNotify m_CompletedHandler;

        protected DataModelState m_ModelState;

        protected ModelErrorCode m_ErrorCode;

        #endregion

        #region Constructor

        public ModelBase()
        {
        }

        #endregion

        #region Properties

        [XmlElement]
        public DataModelState ModelState
        {
            get 
            { 
                return this.m_ModelState; 
            }
            set 
            {
                if (this.m_ModelState != value) 
                {
                    this.m_ModelState = value;
                };
            }
        }

        [XmlElement]
        public ModelErrorCode ErrorCode
        {
            get 
            { 
                return this.m_ErrorCode; 
            }
            set 
            {
                if (this.m_ErrorCode != value) 
                {
                    this.m_ErrorCode = value; 
                };
            }
        }

        #endregion

        #region Complete handler

        protected virtual void OnCanceled()
        {
            CustomCompletedEventArgs args = new CustomCompletedEventArgs();
            args.State = CompletedState.ReqCancelled;
        }

        /// <summary>
        /// The model is marked Loaded before notifying, so a handler that reads ModelState sees the
        /// new state.
        /// </summary>
        protected virtual void OnSucceed()
        {
            CustomCompletedEventArgs args = new CustomCompletedEventArgs()
            { State = CompletedState.ReqSuccessed };

            m_ModelState = DataModelState.Loaded;

            this.CompletedNotify(this, args);
        }

        /// <summary>
        /// A null Error means the transfer worked but its data could not be used, which is reported
        /// as ResolveError; any exception is reported as NetWorkError. For example, the keyword
        /// callback calls this with null when the resolver returns null.
        /// </summary>
        protected virtual void OnError(Exception Error)
        {
            CustomCompletedEventArgs args = new CustomCompletedEventArgs()
            {
                State = CompletedState.ReqFailed,
                ErrorCode = ModelErrorCode.NoError
            };

            m_ModelState = DataModelState.Error;

            if (Error == null)
            {
                args.ErrorCode = ModelErrorCode.ResolveError;
            }
            else
            {
                args.ErrorCode = ModelErrorCode.NetWorkError;
            }

            m_ErrorCode = args.ErrorCode;

            this.CompletedNotify(this, args);
        }

        /// <summary>
        /// Reports a request that could not be started. State and error code change only while the
        /// model is still UnLoaded, so a model that already holds data stays Loaded; the args sent
        /// keep ErrorCode NoError.
        /// </summary>
        protected virtual void ReqException()
        {
            CustomCompletedEventArgs args = new CustomCompletedEventArgs()
            {
                State = CompletedState.ReqFailed,
                ErrorCode = ModelErrorCode.NoError
            };

            if (m_ModelState == DataModelState.UnLoaded)
            {
                m_ModelState = DataModelState.Error;

                m_ErrorCode = ModelErrorCode.NetWorkError;
            }

            this.CompletedNotify(this, args);
        }

        #endregion

        protected virtual void CompletedNotify(object sender, CustomCompletedEventArgs e)
        {
            // Clearing the handler makes each notification one-shot; a new request must supply a
            // handler again. It is cleared before the call, so a request the handler starts keeps
            // its own.
            DownLoadDataCompletedNotify handler = m_CompletedHandler;
            m_CompletedHandler = null;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Lets a caller that finds data already present get a Loaded notification at once, without
        /// touching m_CompletedHandler.
        /// </summary>
        protected virtual void AlreadyLoadedNotify(DownLoadDataCompletedNotify completedhandler)
        {
            if (completedhandler != null)
            {
                CustomCompletedEventArgs args = new CustomCompletedEventArgs()
                { State = CompletedState.Loaded };

                completedhandler(this, args);

                completedhandler = null;
            }
        }
    }

	public class KeyWordsModel : ModelBase
    {
        #region Fields

        /// <summary>
        /// Parses the raw response text into keyword items; a null result counts as a failure. It
        /// is cleared after each completion.
        /// </summary>
        private Func<String, List<KeyWordItem>>
                 m_ResolveHandler;

        private List<KeyWordItem> m_KeywordList;

        private WebClient m_WebClient;

        #endregion

        #region Constructor

        public KeyWordsModel()
        {
            m_KeywordList = new List<KeyWordItem>();
        }

        #endregion

        #region Properties

        [XmlElement]
        public List<KeyWordItem> KeyWordItems
        {
            get { return m_KeywordList; }
        }

        #endregion

        /// <summary>
        /// Acts only while an upload is running. The client is dropped so that the next GetData
        /// builds a fresh one, and the completed callback still runs with Cancelled set.
        /// </summary>
        public void CancelWorking()
        {
            if (m_WebClient != null && m_WebClient.IsBusy)
            {
                m_WebClient.CancelAsync();

                m_WebClient = null;
            }
        }

        #region Async Operation

        /// <summary>
        /// Both handlers are stored before the upload starts because UpLoadStringCompletedCallBack
        /// reads them.
        /// </summary>
        public void GetData(String url,
            Func<String, List<KeyWordItem>> resolveHandler,
            DownLoadDataCompletedNotify completedhandler)
        {
            try
            {
                m_CompletedHandler = completedhandler;

                m_ResolveHandler = resolveHandler;

                // The body is an XML declaration followed by info and data elements, with the
                // device id placed in both the imei and imsi elements.
                String s = String.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                    "<info><imei>{0}</imei><imsi>{1}</imsi></info><data></data>", 
                    App.DeviceUnId, App.DeviceUnId);

                // A new client is created for each call, so the handler subscribed here is never
                // attached twice to one client.
                m_WebClient = new WebClient();
                m_WebClient.UploadStringCompleted += UpLoadStringCompletedCallBack;
                m_WebClient.UploadStringAsync(new Uri(url, UriKind.Absolute), s);
            }
            catch (Exception)
            {
                // Setup failures, such as the Uri constructor throwing on a malformed url, are
                // reported through ReqException instead of propagating to the caller.
                ReqException();

                m_ResolveHandler = null;
            }
        }

        /// <summary>
        /// A clean cancel goes to OnCanceled. A response without an error is parsed synchronously
        /// by the resolver, and a non-null list replaces KeyWordItems and reports success. Every
        /// other case falls through to OnError: a cancel that also carries an error, a missing
        /// resolver, or a null list.
        /// </summary>
        private void UpLoadStringCompletedCallBack(object sender, UploadStringCompletedEventArgs e)
        {
            if (e.Cancelled && e.Error == null)
            {
                OnCanceled();

                return;
            }

            if (e.Error == null && m_ResolveHandler != null)
            {
                // sync resolve
                List<KeyWordItem> list = m_ResolveHandler(e.Result);

                if (list != null)
                {
                    m_KeywordList = list;
                    OnSucceed();

                    m_ResolveHandler = null;

                    return;
                }
            }

                // Reached with e.Error null when resolving failed, which OnError turns into
                // ResolveError.
                OnError(e.Error);

                m_ResolveHandler = null;

        }
        #endregion
    }
}

/*
 * Serves as one shared entry point through which pages request server data, reach cached page
 * models and send play, favorite, feedback and tile reports. Each model or helper field starts
 * null and is created on first use by a small init routine or getter. For most models that same
 * step also subscribes the new instance to change events raised by other shared managers. Request
 * methods pair a fixed endpoint constant with a parser delegate and the caller's completion
 * handler, then hand all three to the model, which carries out the download and holds the results.
 * Deactivated writes fourteen of the models into the phone application state dictionary. Activated
 * reads them back, re-subscribes them to the same events their init routines use, and removes each
 * key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BRIVITRO
{
    /// <summary>
    /// Holds one instance of each page model so that every page using this object sees the same
    /// cached lists. Fields are assigned only by the lazy init code and by Activated; nothing here
    /// resets them to null.
    /// </summary>
    public class CommCenter
    {
        // 管理数据模型
        private HomeDataModel m_HomeDataModel;
        /// <summary>
        /// The live channel list model is fed by downloads and by two events, program changes and
        /// tile changes. Both events are attached in initLiveDataModel and again in Activated.
        /// </summary>
        private LiveDataModel m_LiveDataModel;
        /// <summary>
        /// Cached model behind ReqVodUrlSource and GetVodUrlModel. It is created without any event
        /// subscription and is among the fields saved across deactivation.
        /// </summary>
        private VodUrlModel m_VodUrlManager;
        /// <summary>
        /// Created on demand by ReqLiveUrlSource. It is not among the fields written by Deactivated
        /// or read by Activated.
        /// </summary>
        private LiveUrlHelper m_LiveUrlHelper;
        /// <summary>
        /// Both ranking lists use the same model type. They differ only in the ranking field sent
        /// with each request, "playcount" here and "savecount" for m_FavTopDataModel, so the two
        /// instances keep separate lists.
        /// </summary>
        private TopDataModel m_PlayTopDataModel;
        private TopDataModel m_FavTopDataModel;
        private HistoryPageModel m_HisDataModel;
        private CollectionDataModel m_FavDataModel;
        private ColumnsListModel m_ColumnsListModel;
        private KeyWordsModel m_KeyWordsModel;
        private SearchResultModel m_SearchResultModel;
        /// <summary>
        /// Today's and tomorrow's program guides are separate instances of one model type. Each
        /// gets its own date at request time and its own subscription to live reminder changes.
        /// </summary>
        private EpgDataModel m_TodayEpgModel;
        private EpgDataModel m_TomorrowEpgModel;
        private ColumnDataModel m_ColumnDataModel;
        /// <summary>
        /// The head picture video list is created lazily without event subscriptions, and neither
        /// Deactivated nor Activated touches it.
        /// </summary>
        private HeadPicVodModel m_HeadPicVodModel;
        /// <summary>
        /// These helpers, for single column and single channel lookups, feedback and tile uploads,
        /// are created lazily, and none of them is written to application state.
        /// </summary>
        private ColItemnReqHelper m_ColItemnReqHelper;
        private CnelItemReqHelper m_CnelItemReqHelper;
        private FeedbackHelper m_FeedbackHelper;
        private HomeMoreDataModel m_HomeMoreDataModel;
        private UploadedTileHelper m_UploadedTileHelper;

        #region State管理字符定义

        /// <summary>
        /// Keys into PhoneApplicationService.Current.State, read by Activated and written by
        /// Deactivated through these same fields. Each value must stay distinct, because two models
        /// sharing one key would overwrite each other in the dictionary.
        /// </summary>
        private readonly string m_sHomeDataModelKey = "HomePageModel";
        private readonly string m_sLiveDataModelKey = "LivePageModel";
        private readonly string m_sVodUrlKey = "VodUrlManager";
        private readonly string m_sPlayTopDataModelKey = "PlayTopDataModel";
        private readonly string m_sFavTopDataModelKey = "FavTopDataModel";
        private readonly string m_sHistoryDataModelKey = "HisDataModel";
        private readonly string m_sFavoritesDataModelKey = "FavDataModel";
        private readonly string m_sColumnsListModelKey = "ColumnsListDataModel";
        private readonly string m_sKeyWordModelKey = "KeyWordListDataModel";
        private readonly string m_sSearchResultModelKey = "SearchResultDataModel";
        private readonly string m_sTodayEpgModelKey = "TodayEpgModel";
        private readonly string m_sTomorrowEpgModelKey = "TomorrowEpgModel";
        private readonly string m_sColumnDataModelKey = "ColumnDataModel";
        private readonly string m_sHeadPicVodModelKey = "HeadPicVodModel";
        private readonly string m_sHomeMoreDataKey = "HomeMoreData";

        #endregion

        #region 请求地址的字符定义

        // 首页数据的请求地址
        private readonly string m_sHomeVodUrl = "http://203.0.113.10/fcgi-bin/wvodlist";
        // 直播列表数据的请求地址
        private readonly string m_sLChannelUrl = "http://203.0.113.10/fcgi-bin/wlivelist";
        // TOP 10数据的请求地址
        private readonly string m_stTopListUrl = "http://203.0.113.10/fcgi-bin/wtoplist";
        // EPG 信息请求地址
        private readonly string m_sEpgUrl = "http://203.0.113.10/fcgi-bin/wegplist";
        // 栏目视频列表的请求地址
        private readonly string m_sColumnUrl = "http://203.0.113.10/fcgi-bin/wcolumnlist";
        // 首页推荐列表的请求地址
        private readonly string m_sHeadPicUrl = "http://203.0.113.10/fcgi-bin/headvod";
        // 栏目列表数据的请求地址
        private readonly string m_sColumnsListUrl = "http://203.0.113.10/fcgi-bin/wcolumns";
        //  搜索关键字的请求地址
        private readonly string m_stKWUrl = "http://203.0.113.10/fcgi-bin/wkwlist";
        //  搜索结果的请求地址
        private readonly string m_stSearchUrl = "http://203.0.113.10/fcgi-bin/wsearch";
        //  首页图片的视频列表的请求地址
        private readonly string m_stHeadPicVodUrl = "http://203.0.113.10/fcgi-bin/wheadresult";
        //  视频上传播放信息地址
        private readonly string m_stUpPlaysUrl = "http://203.0.113.10/fcgi-bin/wplaylog";
        //  视频上传收藏信息地址
        private readonly string m_stUpFavsUrl = "http://203.0.113.10/fcgi-bin/wsavelog";
        // 反馈意见请求地址
        private readonly string m_stFBackUrl = "http://203.0.113.10/fcgi-bin/wfeedback";
        // 上传貼磁消息地址
        private readonly string m_stUpLTileUrl = "http://203.0.113.10/fcgi-bin/wegpnotify";
        // Home More请求地址
        private readonly string m_stHMoreUrl = "http://203.0.113.10/fcgi-bin/wheadfeature";
        //分享消息格式
        private readonly string m_stShareMsgUrl = "http://203.0.113.10/fcgi-bin/wsharestr";

        //  取直播频道item
        private readonly string m_stChannelItemUrl = "http://203.0.113.10/fcgi-bin/wtitlelive";
        /// <summary>
        /// Endpoint for single column lookups, used only by ReqColItem together with
        /// ColumnItemResolve.
        /// </summary>
        private readonly string m_stColumnItemUrl = "http://203.0.113.10/fcgi-bin/wtitlecol";

        #endregion

        #region 对象的唯一实例对象

        /// <summary>
        /// Initialized when the class is first used. Together with the private constructor it is
        /// the only instance, so every page shares the cached models held in the fields above.
        /// </summary>
        public static readonly CommCenter Instance = new CommCenter();

        #endregion

        #region 构造器

        /// <summary>
        /// Builds nothing up front. Every field is created lazily by its init routine or getter, so
        /// unused areas never allocate a model.
        /// </summary>
        private CommCenter()
        {
        }

        #endregion

        #region 功能方法

        #region 首页

        #region 每次进入程序都需要强制加载
        
        /// <summary>
        /// 重新加载数据
        /// </summary>
        /// <param name="handler"></param>
        public void ReqHomeData(DownLoadDataCompletedNotify handler)
        {
            // ReqHomeData and UpdateHomeData send the same URL and parser and differ only in
            // calling GetData or UpdateData. The init call first guarantees the model exists and
            // is already subscribed to favorite changes.
            initHomeDataModel();
            // The parser is passed as a delegate so the model can turn the string it receives into
            // a HomeResult without this class handling the data itself.
            Func<string, HomeResult> pFunc = HomeDataResolve.ResolveData;
            m_HomeDataModel.GetData(m_sHomeVodUrl, pFunc, handler);
        }

        public void UpdateHomeData(DownLoadDataCompletedNotify handler)
        {
            initHomeDataModel();
            Func<string, HomeResult> pFunc = HomeDataResolve.ResolveData;
            m_HomeDataModel.UpdateData(m_sHomeVodUrl, pFunc, handler);
        }

        /// <summary>
        /// The getter also creates the model, so a page may hold it before any request is made. The
        /// reference returned is the same one that later requests fill.
        /// </summary>
        public HomeDataModel GetHomeDataModel()
        {
            initHomeDataModel();
            return m_HomeDataModel;
        }

        /// <summary>
        /// Creates the model at most once and subscribes it to DataManager.FavChanged in the same
        /// step. A second call finds the field set and skips both, so this routine never adds a
        /// duplicate handler.
        /// </summary>
        private void initHomeDataModel()
        {
            // 确保只有一份
            if (m_HomeDataModel == null)
            {
                m_HomeDataModel = new HomeDataModel();
                DataManager.Instance.FavChanged += m_HomeDataModel.FavChangReceive;
            }
        }
        #endregion

        #endregion
        
        #region 直播

        /// <summary>
        ///  请求直播页面的频道数据
        /// </summary>
        /// <param name="handler"></param>
        public void ReqLiveChannelData(DownLoadDataCompletedNotify handler)
        {
            // Both live events are attached inside initLiveDataModel. Any entry point, whether
            // request, update or getter, therefore yields a model that is already listening.
            initLiveDataModel();
            Func<string, List<ChannelItem>> pFunc = ChannelDataResolve.ResolveData;
            m_LiveDataModel.GetData(m_sLChannelUrl, pFunc, handler);
        }

        public void UpdateLiveChannelData(DownLoadDataCompletedNotify handler)
        {
            initLiveDataModel();
            Func<string, List<ChannelItem>> pFunc = ChannelDataResolve.ResolveData;
            m_LiveDataModel.UpdateData(m_sLChannelUrl, pFunc, handler);
        }

        public LiveDataModel GetLiveDataModel()
        {
            initLiveDataModel();
            return m_LiveDataModel;
        }

        /// <summary>
        /// Only a newly created instance is subscribed. Repeated calls find the field non-null and
        /// do nothing.
        /// </summary>
        private void initLiveDataModel()
        {
            // 确保只有一份
            if (m_LiveDataModel == null)
            {
                m_LiveDataModel = new LiveDataModel();
                AllEpgManager.Instance.ProChangNotifyHandler += m_LiveDataModel.ProgramChange;
                AppTitlesManager.Instance.TileChangeNotifyHandler += m_LiveDataModel.TileChange;
            } 
        }

        #endregion

        #region 栏目

        /// <summary>
        /// 请求栏目列表
        /// </summary>
        /// <param name="handler"></param>
        public void ReqColumnsListData(DownLoadDataCompletedNotify handler)
        {
            // Uses the same parser as ReqColItem, so the full columns list and single column
            // lookups are read into the same ColumnItem type.
            initColumnsListModel();
            Func<string, List<ColumnItem>> pFunc = ColumnItemResolve.ResolveData;
            m_ColumnsListModel.GetData(m_sColumnsListUrl, pFunc, handler);
        }

        public void UpdateColumnsListData(DownLoadDataCompletedNotify handler)
        {
            initColumnsListModel();
            Func<string, List<ColumnItem>> pFunc = ColumnItemResolve.ResolveData;
            m_ColumnsListModel.UpdateData(m_sColumnsListUrl, pFunc, handler);
        }

        public ColumnsListModel GetColumnsListModel()
        {
            initColumnsListModel();
            return m_ColumnsListModel;
        }

        /// <summary>
        /// Only tile changes are forwarded to this model; it has no favorite or program change
        /// subscription.
        /// </summary>
        private void initColumnsListModel()
        {
            // 确保只有一份
            if (m_ColumnsListModel == null)
            {
                m_ColumnsListModel = new ColumnsListModel();
                AppTitlesManager.Instance.TileChangeNotifyHandler += m_ColumnsListModel.TileChange;
            }
        }

        #endregion

        #region 获取视频播放链接地址

        /// <summary>
        ///  请求视频链接地址
        /// </summary>
        /// <param name="url"></param>
        /// <param name="handler"></param>
        public void ReqVodUrlSource(string url,DownLoadDataCompletedNotify handler)
        {
            // The caller supplies the request URL here rather than a constant of this class. The
            // model is created on first need and then reused.
            if (m_VodUrlManager == null)
            {
                m_VodUrlManager = new VodUrlModel();
            }
            
            Func<string, List<string>> pFunc = VodUrlResolve.ResolveData;
            m_VodUrlManager.ReqVodUrlSource(url,pFunc,handler);
        }

        /// <summary>
        /// Creates the model the same way ReqVodUrlSource does, so the getter and the request
        /// always refer to the same instance.
        /// </summary>
        public VodUrlModel GetVodUrlModel()
        {
            if (m_VodUrlManager == null)
            {
                m_VodUrlManager = new VodUrlModel();
            }
            
            return m_VodUrlManager;
        }

        /// <summary>
        /// 请求直播链接地址
        /// </summary>
        /// <param name="url"></param>
        /// <param name="handler"></param>
        public void ReqLiveUrlSource(string url, DownLoadDataCompletedNotify handler)
        {
            // The only place the live URL helper is created. Unlike the VOD path, no parser
            // delegate is passed to it, just the caller's URL and handler.
            if (m_LiveUrlHelper == null)
            {
                m_LiveUrlHelper = new LiveUrlHelper();
            }

            m_LiveUrlHelper.ReqLiveUrlSource(url, handler);
        }

        #endregion

        #region TOP 10

        #region 播放 热度

        /// <summary>
        ///  请求播放TOP数据
        /// </summary>
        /// <param name="handler"></param>
        public void ReqPlayTopData(DownLoadDataCompletedNotify handler)
        {
            // GetData, UpdateData and GetMoreData all receive the same URL, ranking field and
            // parser. Which list behavior applies depends only on the model method chosen.
            initPlayTopDataModel();

            Func<string, List<VodItem>> pFunc = VodDataResolve.ResolveData;
            m_PlayTopDataModel.GetData(m_stTopListUrl, "playcount", pFunc, handler);
        }

        public void UpdatePlayTopData(DownLoadDataCompletedNotify handler)
        {
            initPlayTopDataModel();

            Func<string, List<VodItem>> pFunc = VodDataResolve.ResolveData;
            m_PlayTopDataModel.UpdateData(m_stTopListUrl, "playcount", pFunc, handler);
        }

        /// <summary>
        /// Runs on the same instance as ReqPlayTopData and UpdatePlayTopData, so whatever list
        /// state the model keeps carries over between these calls.
        /// </summary>
        public void ReqMorePlayTopData(DownLoadDataCompletedNotify handler)
        {
            initPlayTopDataModel();

            Func<string, List<VodItem>> pFunc = VodDataResolve.ResolveData;
            m_PlayTopDataModel.GetMoreData(m_stTopListUrl, "playcount", pFunc, handler);
        }

        /// <summary>
        /// Subscribes the new ranking model to FavChanged, so favorite changes made elsewhere reach
        /// this list. The null check keeps that to one subscription per instance.
        /// </summary>
        private void initPlayTopDataModel()
        {
            //确保只有一份
            if (m_PlayTopDataModel == null)
            {
                m_PlayTopDataModel = new TopDataModel();
                DataManager.Instance.FavChanged += m_PlayTopDataModel.FavChangReceive;
            }
        }

        public TopDataModel GetPlayTopDataModel()
        {
            initPlayTopDataModel();
            return m_PlayTopDataModel;
        }

        /// <summary>
        /// Returns null instead of creating the model, so a caller can tell whether the play
        /// ranking model exists yet. GetPlayTopDataModel would create it instead.
        /// </summary>
        public ObservableCollection<VodItem> TopDataSource()
        {
            if (m_PlayTopDataModel == null)
            {
                return null;
            }
            
            return m_PlayTopDataModel.VodItems;
        }
        #endregion

        #region 点播收藏热度
        /// <summary>
        ///  请求点播收藏TOP数据
        /// </summary>
        /// <param name="handler"></param>
        public void ReqFavTopData(DownLoadDataCompletedNotify handler)
        {
            // Same flow as the play ranking, but with the ranking field "savecount" and its own
            // model instance and subscription.
            initFavTopDataModel();

            Func<string, List<VodItem>> pFunc = VodDataResolve.ResolveData;
            m_FavTopDataModel.GetData(m_stTopListUrl, "savecount", pFunc, handler);
        }

        public void UpdateFavTopData(DownLoadDataCompletedNotify handler)
        {
            initFavTopDataModel();

            Func<string, List<VodItem>> pFunc = VodDataResolve.ResolveData;
            m_FavTopDataModel.UpdateData(m_stTopListUrl, "savecount", pFunc, handler);
        }

        public void ReqMoreFavTopData(DownLoadDataCompletedNotify handler)
        {
            initFavTopDataModel();

            Func<string, List<VodItem>> pFunc = VodDataResolve.ResolveData;
            m_FavTopDataModel.GetMoreData(m_stTopListUrl, "savecount", pFunc, handler);
        }

        private void initFavTopDataModel()
        {
            //确保只有一份
            if (m_FavTopDataModel == null)
            {
                m_FavTopDataModel = new TopDataModel();
                DataManager.Instance.FavChanged += m_FavTopDataModel.FavChangReceive;
            }
        }

        public TopDataModel GetFavTopDataModel()
        {
            initFavTopDataModel();
            return m_FavTopDataModel;
        }
        #endregion

        #endregion

        #region 播放记录

        /// <summary>
        /// 请求点播播放记录数据
        /// </summary>
        /// <param name="handler"></param>
        public void GetHistoryData(DownLoadDataCompletedNotify handler)
        {
            // History loads take only the handler, with no endpoint or parser, unlike the server
            // backed lists. The model is created here if no getter has built it yet.
            if (m_HisDataModel == null)
            {
                m_HisDataModel = new HistoryPageModel();
            }

            m_HisDataModel.GetData(handler);
        }

        public void GetMoreHistoryData(DownLoadDataCompletedNotify handler)
        {
            if (m_HisDataModel == null)
            {
                m_HisDataModel = new HistoryPageModel();
            }

            m_HisDataModel.GetMoreData(handler);
        }
        

        /// <summary>
        /// Creates the history model without any event subscription, unlike the ranking and column
        /// models.
        /// </summary>
        public HistoryPageModel GetHistoryDataModel()
        {
            //确保只有一份
            if (m_HisDataModel == null)
            {
                m_HisDataModel = new HistoryPageModel();
            }

            return m_HisDataModel;
        }

        /// <summary>
        /// Null when the history model was never created, matching TopDataSource and
        /// ColumnDataSource.
        /// </summary>
        public ObservableCollection<ExpandVodItem> HisDataSource()
        {
            if (m_HisDataModel == null)
            {
                return null;
            }

            return m_HisDataModel.ExpVodItems;
        }

        /// <summary>
        /// 添加播放记录
        /// </summary>
        /// <param name="item"></param>
        public bool AddHistoryRecord(ExpandVodItem item)
        {
            // Writes straight to DataManager and returns its result. This class does not pass the
            // new record to m_HisDataModel.
            return DataManager.Instance.AddHistoryRecord(item);
        }
        #endregion

        #region EPG 信息
        #region 当天EPG

        /// <summary>
        /// 请求当天EPG信息
        /// </summary>
        /// <param name="sChannelName">频道名称</param>
        /// <param name="handler"></param>
        public void ReqTodayEpgData(string sChannelName,DownLoadDataCompletedNotify handler)
        {
            initTodayEpgDataModel();

            // The request instant is taken in UTC, not local time. It is passed by ref, so GetData
            // may change this local, but the value is not read again here.
            DateTime time = DateTime.UtcNow;
            Func<string, List<ProgramItem>> pFunc = EpgResolve.ResolveData; 
            m_TodayEpgModel.GetData(m_sEpgUrl, sChannelName, ref time, pFunc, handler);
        } 

        public EpgDataModel GetTodayEpgDataModel()
        {
            initTodayEpgDataModel();

            return m_TodayEpgModel;
        }

        private void initTodayEpgDataModel()
        {
            // 确保只有一份
            if (m_TodayEpgModel == null)
            {
                m_TodayEpgModel = new EpgDataModel();
                // Reminder changes from LivePromptManager reach the model through this
                // subscription, added once when the model is created.
                LivePromptManager.Instance.DataChangeNotify += m_TodayEpgModel.LivePChangeCallBack;    
            }
        }

        #endregion

        #region 明天EPG

        /// <summary>
        /// 请求明天EPG信息
        /// </summary>
        /// <param name="sChannelName">频道名称</param>
        /// <param name="handler"></param>
        public void ReqTomorrowEpgData(string sChannelName, DownLoadDataCompletedNotify handler)
        {
            initTomorrowEpgData();

            // Tomorrow is the current UTC instant plus one day, time of day included. For example,
            // a call at 23:30 UTC yields 23:30 UTC on the following day.
            DateTime time = DateTime.UtcNow.AddDays(1);
            Func<string, List<ProgramItem>> pFunc = EpgResolve.ResolveData;
            m_TomorrowEpgModel.GetData(m_sEpgUrl, sChannelName, ref time, pFunc, handler);
        } 

        public EpgDataModel GetTomorrowEpgDataModel()
        {
            initTomorrowEpgData();

            return m_TomorrowEpgModel;
        }

        private void initTomorrowEpgData()
        {
            // 确保只有一份
            if (m_TomorrowEpgModel == null)
            {
                m_TomorrowEpgModel = new EpgDataModel();
                LivePromptManager.Instance.DataChangeNotify += m_TomorrowEpgModel.LivePChangeCallBack;
            }
        }
        #endregion
        #endregion

        #region 栏目视频列表

        /// <summary>
        /// 请求栏目视频列表
        /// </summary>
        /// <param name="sColumn">栏目名称</param>
        /// <param name="handler"></param>
        public void ReqColumnData(string sColumn,DownLoadDataCompletedNotify handler)
        {
            // Column requests carry the column name alongside the endpoint. Req, Update and More
            // differ only in which method they call on the one shared ColumnDataModel.
            initColumnDataModel();

            Func<string, List<VodItem>> pFunc = VodDataResolve.ResolveData;
            m_ColumnDataModel.GetData(m_sColumnUrl, sColumn, pFunc, handler);
        }

        public void UpdateColumnData(string sColumn, DownLoadDataCompletedNotify handler)
        {
            initColumnDataModel();

            Func<string, List<VodItem>> pFunc = VodDataResolve.ResolveData;
            m_ColumnDataModel.UpdateData(m_sColumnUrl, sColumn, pFunc, handler);
        }

        public void MoreColumnData(string sColumn, DownLoadDataCompletedNotify handler)
        {
            initColumnDataModel();

            Func<string, List<VodItem>> pFunc = VodDataResolve.ResolveData;
            m_ColumnDataModel.GetMoreData(m_sColumnUrl, sColumn, pFunc, handler);
        }
        /// <summary>
        /// Creates the column model once and subscribes it to FavChanged, so favorite changes reach
        /// the column list as they do the ranking lists.
        /// </summary>
        private void initColumnDataModel()
        {
            if (m_ColumnDataModel == null)
            {
                m_ColumnDataModel = new ColumnDataModel();
                DataManager.Instance.FavChanged += m_ColumnDataModel.FavChangReceive;
            }
        }

        public ColumnDataModel GetColumnDataModel()
        {
            initColumnDataModel();
            return m_ColumnDataModel;
        }

        /// <summary>
        /// Returns null when no column request or getter has run yet, rather than creating the
        /// model.
        /// </summary>
        public ObservableCollection<VodItem> ColumnDataSource()
        {
            if (m_ColumnDataModel == null)
            {
                return null;
            }

            return m_ColumnDataModel.VodItems;
        }

        #endregion

        #region 首页图片的视频列表

        /// <summary>
        /// The picture id selects which video list is requested. The model is created without event
        /// subscriptions, so no favorite change notifications reach it through this class.
        /// </summary>
        public void ReqHPicVodData(ulong nPicId, DownLoadDataCompletedNotify handler)
        {
            initHeadPicVodModel();

            Func<string, List<VodItem>> pFunc = VodDataResolve.ResolveData;
            m_HeadPicVodModel.GetData(m_stHeadPicVodUrl, nPicId, pFunc, handler);
        }

        public void ReqMoreHPicVodData(ulong nPicId, DownLoadDataCompletedNotify handler)
        {
            initHeadPicVodModel();

            Func<string, List<VodItem>> pFunc = VodDataResolve.ResolveData;
            m_HeadPicVodModel.GetMoreData(m_stHeadPicVodUrl, nPicId, pFunc, handler);
        }

        public HeadPicVodModel GetHPicVodDataModel()
        {
            initHeadPicVodModel();

            return m_HeadPicVodModel;
        }

        private void initHeadPicVodModel()
        {
            //确保只有一份
            if (m_HeadPicVodModel == null)
            {
                m_HeadPicVodModel = new HeadPicVodModel();
            }
        }
        #endregion

        #region 收藏

        /// <summary>
        /// 获取点播收藏数据
        /// </summary>
        /// <param name="handler"></param>
        public void GetFavoritesData(DownLoadDataCompletedNotify handler)
        {
            // The favorites page model loads with only the handler; no endpoint or parser is
            // involved.
            if (m_FavDataModel == null)
            {
                m_FavDataModel = new CollectionDataModel();
            }

            m_FavDataModel.GetData(handler);
        }

        public CollectionDataModel GetFavDataModel()
        {
            if (m_FavDataModel == null)
            {
                m_FavDataModel = new CollectionDataModel();
            }

            return m_FavDataModel;
        }

        /// <summary>
        /// 添加点播收藏记录
        /// </summary>
        /// <param name="item"></param>
        public bool AddFavoritesRecord(FavVodItem item)
        {
            // The server count is reported only after the local store accepts the record. On
            // failure nothing is uploaded and false is returned.
            bool isSucc = DataManager.Instance.AddCollectionRecord(item);
            if (isSucc)
            {
                UpLoadFavCounts_Add(item.Id);
            }

            return isSucc;
        }

        /// <summary>
        /// 删除点播收藏
        /// </summary>
        /// <param name="nId"></param>
        public bool DelFavoritesRecord(ulong nId)
        {
            // Steps run in order. The record is removed from DataManager, then from the cached
            // page model if one exists, then the removal is reported. A model not yet created has
            // nothing to update, so it is skipped.
            bool isSucc = DataManager.Instance.DelCollectionRecord(nId);
            if (isSucc)
            {
                if (m_FavDataModel != null)
                {
                    m_FavDataModel.DelCollectionRecord(nId);
                }

                UpLoadFavCounts_Del(nId);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 清除点播收藏数据
        /// </summary>
        public bool DelAllFavoritesRecord()
        {
            // The ids are copied before the records are deleted, so the upload below can still
            // name every removed favorite. For example, with favorites 5, 8 and 13 stored, ids
            // holds 5, 8 and 13, and that list is sent once the delete succeeds.
            List<ulong> ids = new List<ulong>(DataManager.Instance.GetAllColRecordsId());
            bool isSucc = DataManager.Instance.DelAllCollectionRecord();
            
            if (isSucc)
            {
                if (m_FavDataModel != null)
                {
                    m_FavDataModel.DelAllCollectionRecord();
                }

                // One upload call covers the whole id list, rather than one call per id through
                // UpLoadFavCounts_Del.
                UpLoadFavCounts_DelAll(ids);
                return true;
            }

            return false;
        }
        #endregion

        #region 搜索关键词
        /// <summary>
        /// 请求搜索关键词数据
        /// </summary>
        /// <param name="handler"></param>
        public void ReqKeyWordsData(DownLoadDataCompletedNotify handler)
        {
            // The keyword model is created without subscriptions. Each request uses the keyword
            // endpoint and KeyWordResolve.
            if (m_KeyWordsModel == null)
            {
                m_KeyWordsModel = new KeyWordsModel();
            }
            Func<string, List<KeyWordItem>> pFunc = KeyWordResolve.ResolveData;
            m_KeyWordsModel.GetData(m_stKWUrl,pFunc, handler);
        }

        public KeyWordsModel GetKeyWordsModel()
        {
            if (m_KeyWordsModel == null)
            {
                m_KeyWordsModel = new KeyWordsModel();
            }

            return m_KeyWordsModel;
        }
        #endregion

        #region 搜索结果
        /// <summary>
        /// 请求搜索结果数据
        /// </summary>
        /// <param name="handler"></param>
        public void ReqSearchResultData(string sKeyWord,DownLoadDataCompletedNotify handler)
        {
            // The search text goes to the model with the endpoint. Later searches reuse the same
            // model instance rather than creating a new one.
            initSearchResultModel();

            Func<string, List<VodItem>> pFunc = VodDataResolve.ResolveData;
            m_SearchResultModel.GetData(m_stSearchUrl,sKeyWord, pFunc, handler);
        }

        /// <summary>
        /// The keyword is forwarded unchanged to GetMoreData on the same model used by
        /// ReqSearchResultData.
        /// </summary>
        public void ReqMoreSResultData(string sKeyWord, DownLoadDataCompletedNotify handler)
        {
            initSearchResultModel();

            Func<string, List<VodItem>> pFunc = VodDataResolve.ResolveData;
            m_SearchResultModel.GetMoreData(m_stSearchUrl,sKeyWord, pFunc, handler);
        }

        public SearchResultModel GetSearchResultModel()
        {
            initSearchResultModel();
            return m_SearchResultModel;
        }

        private void initSearchResultModel()
        {
            if (m_SearchResultModel == null)
            {
                m_SearchResultModel = new SearchResultModel();
            }
        }

        #endregion

        #region  MORE栏目
        /// <summary>
        /// 请求首页More栏目数据
        /// </summary>
        /// <param name="handler"></param>
        public void ReqHMoreData(int nStart, DownLoadDataCompletedNotify handler)
        {
            // nStart is forwarded to the model as given. ReqMoreHMoreData, by contrast, sends only
            // URL, parser and handler.
            initHomeMoreDataModel();

            Func<string, List<VodItem>> pFunc = VodDataResolve.ResolveData;
            m_HomeMoreDataModel.GetData(m_stHMoreUrl,nStart, pFunc, handler);
        }

        public void ReqMoreHMoreData(DownLoadDataCompletedNotify handler)
        {
            initHomeMoreDataModel();

            Func<string, List<VodItem>> pFunc = VodDataResolve.ResolveData;
            m_HomeMoreDataModel.GetMoreData(m_stHMoreUrl, pFunc, handler);
        }

        public HomeMoreDataModel GetHomeMoreDataModel()
        {
            initHomeMoreDataModel();
            return m_HomeMoreDataModel;
        }

        private void initHomeMoreDataModel()
        {
            if (m_HomeMoreDataModel == null)
            {
                m_HomeMoreDataModel = new HomeMoreDataModel();
            }
        }

        #endregion
        
        #region 分享视频

        public void ShareVod()
        {
            ShareData shareData = new ShareData();

            shareData.Subject = "JALNOREN For NOKIA WP7";
            shareData.Message = "我正在使用CNTV for nokia WP7收看视频点播，邀您一起加入";
        }

        #endregion

        #region 提交
        /// <summary>
        ///  提交 视频播放次数
        /// </summary>
        /// <param name="nId"></param>
        public void UpLoadPlayCounts(ulong nId)
        {
            // The method takes no handler and returns nothing, so callers get no result from the
            // play count report.
            UploadPlayCounts.UpLoad(m_stUpPlaysUrl,nId);
        }

        /// <summary>
        /// 提交  添加 视频收藏次数
        /// </summary>
        /// <param name="nId"></param>
        public void UpLoadFavCounts_Add(ulong nId)
        {
            // Called from AddFavoritesRecord after a successful local add. Add and delete reports
            // both go to the same favorites endpoint, through different UploadFavInfo methods.
            UploadFavInfo.UpLoadAddFav(m_stUpFavsUrl, nId);
        }

        /// <summary>
        /// 提交  删除 收藏次数
        /// </summary>
        /// <param name="nId"></param>
        public void UpLoadFavCounts_Del(ulong nId)
        {
            // Single id form of the delete report, used by DelFavoritesRecord.
            UploadFavInfo.UpLoadDeleteFav(m_stUpFavsUrl,nId);
        }

        /// <summary>
        /// 提交  删除全部 收藏次数
        /// </summary>
        /// <param name="IdList"></param>
        public void UpLoadFavCounts_DelAll(List<ulong> IdList)
        {
            // Passes the whole id list to the list overload of UpLoadDeleteFav.
            UploadFavInfo.UpLoadDeleteFav(m_stUpFavsUrl, IdList);
        }
        #endregion

        #region 请求Channel item/Columns item信息

        /// <summary>
        /// 请求栏目项
        /// </summary>
        /// <param name="sName"></param>
        /// <param name="handler"></param>
        public void ReqColItem(string sName ,DownLoadDataCompletedNotify handler)
        {
            // The single column helper is created lazily. The name selects the column, and
            // ColumnItemResolve parses the result.
            intiColItemnReqHelper();

            Func<string, List<ColumnItem>> pFunc = ColumnItemResolve.ResolveData;

            m_ColItemnReqHelper.ReqColItem( m_stColumnItemUrl, sName, pFunc, handler);
        }

        private void intiColItemnReqHelper()
        {
            if (m_ColItemnReqHelper == null)
            {
                m_ColItemnReqHelper = new ColItemnReqHelper();
            }
        }

        public ColItemnReqHelper GetColItemnReqHelper()
        {
            intiColItemnReqHelper();

            return m_ColItemnReqHelper;
        }

        /// <summary>
        /// 请求直播项
        /// </summary>
        /// <param name="sName"></param>
        ///<param name="handler"></param>
        public void ReqChannelItem(string sName, DownLoadDataCompletedNotify handler)
        {
            // Channel lookups reuse ChannelDataResolve, the same parser as the live channel list,
            // so both produce ChannelItem lists.
            intiCnelItemReqHelper();

            Func<string, List<ChannelItem>> pFunc = ChannelDataResolve.ResolveData;

            m_CnelItemReqHelper.ReqChannelItem(m_stChannelItemUrl, sName,pFunc, handler);
        }

        private void intiCnelItemReqHelper()
        {
            if (m_CnelItemReqHelper == null)
            {
                m_CnelItemReqHelper = new CnelItemReqHelper();
            }
        }

        public CnelItemReqHelper GetCnelItemReqHelper()
        {
            intiCnelItemReqHelper();

            return m_CnelItemReqHelper;
        }
        #endregion

        #region 反馈意见

        /// <summary>
        /// 提交反馈数据
        /// </summary>
        /// <param name="handler"></param>
        public void FeedBackMsg(string sMsg, DownLoadDataCompletedNotify handler)
        {
            // The feedback text and handler go to the helper with the feedback endpoint. The
            // helper instance is reused for later messages.
            initFeedBack();

            m_FeedbackHelper.UpLoadMsg(m_stFBackUrl, sMsg,handler);
        }

        private void initFeedBack()
        {
            if (m_FeedbackHelper == null)
            {
                m_FeedbackHelper = new FeedbackHelper();
            }
        }

        public FeedbackHelper GetFeedbackHelper()
        {
            initFeedBack();
            return m_FeedbackHelper;
        }

        #endregion

        #region ShareMsg
        //只需当前页面获取时，重置分享数据，不需分享时，保留原有数据
        public void ReqShareMsg()
        {
            // No instance is cached here. The static helper receives only the endpoint.
            ShareMsgHelper.ReqFormatMsg(m_stShareMsgUrl);
        }
        #endregion

        #region 上传磁贴数据信息
        /// <summary>
        /// 上传磁贴信息
        /// </summary>
        /// <param name="sChannelName">频道名称</param>
        /// <param name="sKey">重新加载数据的key值</param>
        /// <param name="sType">操作新建OR删除</param>
        public void UpLoadedTileInfo(string sChannelName,string sKey,string sType="add")
        {
            // sType defaults to "add". The channel URI is read from AppNotifyManager at call time,
            // so it is whatever that manager holds when this method runs.
            if (m_UploadedTileHelper == null)
            {
                m_UploadedTileHelper = new UploadedTileHelper();
            }

            m_UploadedTileHelper.UpLoadData(m_stUpLTileUrl, AppNotifyManager.Instance.ChannelUri, sChannelName, sKey, sType); 
        }

        public UploadedTileHelper GetUploadedTileHelper()
        {
            if (m_UploadedTileHelper == null)
            {
                m_UploadedTileHelper = new UploadedTileHelper();
            }

            return m_UploadedTileHelper;
        }
        #endregion

        #region 应用程序生命周期
        /// <summary>
        /// Restores each saved model from application state. A key holding null or another type
        /// leaves the field null, and the init routines later fill it with a fresh, subscribed
        /// model. Each key is removed once read, so a second call without a Deactivated in between
        /// finds nothing and leaves the fields as they are.
        /// </summary>
        public void Activated()
        {
            // 获取保存的状态信息
            if (Microsoft.Phone.Shell.PhoneApplicationService.Current.State.ContainsKey(m_sHomeDataModelKey))
            {
                // 获取state
                m_HomeDataModel = Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sHomeDataModelKey] as HomeDataModel;
                // The restored model is assigned directly, not through initHomeDataModel, so it
                // needs the same FavChanged subscription the init routine would have added.
                if (m_HomeDataModel != null)
                {
                    DataManager.Instance.FavChanged += m_HomeDataModel.FavChangReceive;
                }
                //获取state后移除
                Microsoft.Phone.Shell.PhoneApplicationService.Current.State.Remove(m_sHomeDataModelKey);
            }

            if (Microsoft.Phone.Shell.PhoneApplicationService.Current.State.ContainsKey(m_sLiveDataModelKey))
            {
                m_LiveDataModel = Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sLiveDataModelKey] as LiveDataModel;
                if (m_LiveDataModel != null)
                {
                    // Both live model events are attached again, matching initLiveDataModel.
                    AllEpgManager.Instance.ProChangNotifyHandler += m_LiveDataModel.ProgramChange;
                    AppTitlesManager.Instance.TileChangeNotifyHandler += m_LiveDataModel.TileChange;
                }

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State.Remove(m_sLiveDataModelKey);
            }

            if (Microsoft.Phone.Shell.PhoneApplicationService.Current.State.ContainsKey(m_sColumnsListModelKey))
            {
                m_ColumnsListModel = Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sColumnsListModelKey] as ColumnsListModel;
                 if (m_ColumnsListModel != null)
                 {
                     AppTitlesManager.Instance.TileChangeNotifyHandler += m_ColumnsListModel.TileChange;
                 }

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State.Remove(m_sColumnsListModelKey);
            }

            if (Microsoft.Phone.Shell.PhoneApplicationService.Current.State.ContainsKey(m_sVodUrlKey))
            {
                // The VOD URL model has no subscriptions, so it is only assigned and its key
                // removed.
                m_VodUrlManager = Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sVodUrlKey] as VodUrlModel;
                Microsoft.Phone.Shell.PhoneApplicationService.Current.State.Remove(m_sVodUrlKey);
            }

            if (Microsoft.Phone.Shell.PhoneApplicationService.Current.State.ContainsKey(m_sPlayTopDataModelKey))
            {
                m_PlayTopDataModel = Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sPlayTopDataModelKey] as TopDataModel;
                if (m_PlayTopDataModel != null)
                {
                    // Each ranking model and the column model get back the FavChanged subscription
                    // their init routines add.
                    DataManager.Instance.FavChanged += m_PlayTopDataModel.FavChangReceive;
                }

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State.Remove(m_sPlayTopDataModelKey);
            }

            if (Microsoft.Phone.Shell.PhoneApplicationService.Current.State.ContainsKey(m_sFavTopDataModelKey))
            {
                m_FavTopDataModel = Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sFavTopDataModelKey] as TopDataModel;
                if (m_FavTopDataModel != null)
                {
                    DataManager.Instance.FavChanged += m_FavTopDataModel.FavChangReceive;
                }

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State.Remove(m_sFavTopDataModelKey);
            }

            if (Microsoft.Phone.Shell.PhoneApplicationService.Current.State.ContainsKey(m_sColumnDataModelKey))
            {
                m_ColumnDataModel = Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sColumnDataModelKey] as ColumnDataModel;
                if (m_ColumnDataModel != null)
                {
                    DataManager.Instance.FavChanged += m_ColumnDataModel.FavChangReceive;
                }

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State.Remove(m_sColumnDataModelKey);
            }

            if (Microsoft.Phone.Shell.PhoneApplicationService.Current.State.ContainsKey(m_sHistoryDataModelKey))
            {
                // History, favorites, keyword, search and home more models are restored without
                // subscriptions, because their creation code in this class adds none.
                m_HisDataModel = Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sHistoryDataModelKey] as HistoryPageModel;

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State.Remove(m_sHistoryDataModelKey);
            }

            if (Microsoft.Phone.Shell.PhoneApplicationService.Current.State.ContainsKey(m_sFavoritesDataModelKey))
            {
                m_FavDataModel = Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sFavoritesDataModelKey] as CollectionDataModel;

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State.Remove(m_sFavoritesDataModelKey);
            }

            if (Microsoft.Phone.Shell.PhoneApplicationService.Current.State.ContainsKey(m_sKeyWordModelKey))
            {
                m_KeyWordsModel = Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sKeyWordModelKey] as KeyWordsModel;

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State.Remove(m_sKeyWordModelKey);
            }

            if (Microsoft.Phone.Shell.PhoneApplicationService.Current.State.ContainsKey(m_sSearchResultModelKey))
            {
                m_SearchResultModel = Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sSearchResultModelKey] as SearchResultModel;

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State.Remove(m_sSearchResultModelKey);
            }
             
            if (Microsoft.Phone.Shell.PhoneApplicationService.Current.State.ContainsKey(m_sTodayEpgModelKey))
            {
                m_TodayEpgModel = Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sTodayEpgModelKey] as EpgDataModel;
                // Each guide model is attached to LivePromptManager again, matching its init
                // routine.
                if (m_TodayEpgModel != null)
                {
                    LivePromptManager.Instance.DataChangeNotify += m_TodayEpgModel.LivePChangeCallBack;
                }

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State.Remove(m_sTodayEpgModelKey);
            }

            if (Microsoft.Phone.Shell.PhoneApplicationService.Current.State.ContainsKey(m_sTomorrowEpgModelKey))
            {
                m_TomorrowEpgModel = Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sTomorrowEpgModelKey] as EpgDataModel;
                if (m_TomorrowEpgModel != null)
                {
                    LivePromptManager.Instance.DataChangeNotify += m_TomorrowEpgModel.LivePChangeCallBack;
                }

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State.Remove(m_sTomorrowEpgModelKey);
            }
            // Home More
            if (Microsoft.Phone.Shell.PhoneApplicationService.Current.State.ContainsKey(m_sHomeMoreDataKey))
            {
                m_HomeMoreDataModel = Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sHomeMoreDataKey] as HomeMoreDataModel;

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State.Remove(m_sHomeMoreDataKey);
            }
        }

        /// <summary>
        /// Writes fourteen model fields under their keys, including fields that are still null.
        /// Activated later turns those back into null fields. For example, if only m_HomeDataModel
        /// was ever created, thirteen keys hold null and one holds the home model. The head picture
        /// model and the helper fields are not written.
        /// </summary>
        public void Deactivated()
        {
            // 在退出程序时保存信息到state
            {
                // 存储state
                Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sHomeDataModelKey] = m_HomeDataModel;

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sLiveDataModelKey] = m_LiveDataModel;

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sColumnsListModelKey] = m_ColumnsListModel;

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sVodUrlKey] = m_VodUrlManager;
               
                Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sColumnDataModelKey] = m_ColumnDataModel;

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sPlayTopDataModelKey] = m_PlayTopDataModel;

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sFavTopDataModelKey] = m_FavTopDataModel;

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sHistoryDataModelKey] = m_HisDataModel;

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sFavoritesDataModelKey] = m_FavDataModel;
  
                Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sKeyWordModelKey] = m_KeyWordsModel;

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sSearchResultModelKey] = m_SearchResultModel;
                             
                Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sTodayEpgModelKey] = m_TodayEpgModel;

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sTomorrowEpgModelKey] = m_TomorrowEpgModel;

                Microsoft.Phone.Shell.PhoneApplicationService.Current.State[m_sHomeMoreDataKey] = m_HomeMoreDataModel;
            }
         }
        #endregion

        #endregion

    }
}

using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Resources;
using Microsoft.Phone.Controls;

namespace NetDefine
{
    ///服务类型
    public enum ServiceType
    {
        /// <summary>
        /// Values run from 0 by position up to DIRECT_MESSAGES_SENT; inserting an entry above that
        /// point shifts every later number in this block.
        /// </summary>
        NULL_TYPE = 0,///无效的服务
        VERIFY_CREDENTIALS,///检约用户是否已经登录
        UPLOAD_MESSAGE,/// 发布消息（可带图片）
        UPLOAD_MESSAGE_PIC,/// 发布消息（可带图片）
        GET_MESSAGE_BYID,///根据消息ID获得消息内容
        COMMENT_MESSAGE,/// 评论消息并继续发布
        REPLY_COMMENT,///回复一条评论
        SEND_DIRECT_MESSAGE,///发私信
        BATCH_DELETE_DIRECT_MESSAGE,///批量删除私信
        COMMENT_FOWARD_COUNT,///获得一天内转发和评论的数量
        GET_USER_INFO,///得到用户信息
        ADD_FAVORITE,///添加消息收藏
        CANCLE_FAVORITE,///取消消息收藏
        GET_UNREAD_MESSAGE,///获取当前用户的未读消息数，包括@,私信，评论，新粉丝数等
        RESET_COUNT,///未读消息清零，不包括@

        GET_EMOTIONS,///获得微博心情ICON
        REPOST_MESSAGE,///转发并继续发布

        FRIENDSHIP_CREATE,///关注某个用户
        FRIENDSHIP_DESDROY,///取消关注某个用户
        DESTORY_FANS,///移除某个粉丝

        ADD_TO_BLACKLIST,///将用户加入黑名单
        REMOVE_FROM_BLACKLIST,///将用户移出黑名单
        GET_BLACKLIST,///获得黑名单用户列表
        BLACKLIST_EXIST,///判断是否为黑名单用户

        FRIENDSHIP_EXIST,///判断用户之间的关系
        FRIENDSHIP_SHOW,///获得用户之间的关系的具体描述

        SEARCH_USER,///搜索用户
        AT_USERS,///搜索用户   用于@某人

        ///消息搜索，根据@，配合  kSearchParamType_LineKeyword，输入框内容做keyword 搜索
        SEARCH__MESSAGE_STATUSES,

        ///删除自己的消息
        DELETE_BLOG,
        ///删除评论和我发出去的评论无关
        DELETE_COMMENT,

        ///通讯录
        MESSAGE_CONTACT_USERS,

        ///自由浏览
        FREE_LOOK_OPEN,
        ///热门收藏
        DAILYHOT_REPOST_OPEN,
        WEEKLYHOT_REPOST_OPEN,
        ///热门评论
        DAILYHOT_COMMENT_OPEN,
        WEEKLYHOT_COMMENT_OPEN,

        ///热门话题
        HOURLYHOT_TRENDS_OPEN,
        DAILYHOT_TRENDS_OPEN,
        WEEKLYHOT_TRENDS_OPEN,

        ///长链转短链接口
        URL_L_TO_S,
        ///根据经纬度得到地图图片
        GET_MAP_IMAGE,

        ///获得小组列表
        GROUP_LIST,

        ///获取话题
        GET_TRENDS,
        ///添加话题
        FOLLOW_TREND,
        ///删除话题
        DESTORY_TRENDS,

        ///内链转外链
        INNERID_TO_OPEN,

        ///mid查询
        QUERY_MID,

        ///获取推荐名人
        HOT_USER,

        /// appid
        PUSH_INSTALL,

        /// appid
        PUSH_CHANGE,

        PUSH_CHECK,

        /// <summary>
        /// Implicit values; they must stay below 1000 to avoid colliding with the fetch requests.
        /// </summary>
        DIRECT_MESSAGES,//接收的私信
        DIRECT_MESSAGES_SENT,//发送的私信

        #region //获取类请求
        ///获得当前用户和所关注用户的最新微博动态(原创及转发的微博)
        FRIENDS_TIMELINE = 1000,

        ///获得小组分组的最新微博动态(原创及转发的微博)
        GROUP_TIMElINE = 1001,

        ///获取@当前用户的最新微博
        MENTIONS = 1002,
        
        ///获取当前用户最新发出的评论微博
        COMMENTS_TIMELINE = 1003,

        ///获取当前用户最新发出的评论
        COMMENTS_BYME = 1004,

        ///获取当前用户最新收到的评论
        COMMENTS_TOME = 1005,

        ///评论ID获得评论
        COMMENTS_BYID = 1006,

        ///评论ID获得评论,被评论的消息带上了原始消息
        COMMENTS_BYID_ORG = 1007,
        
        ///获得用户信息和用户参与转发和原创的微博列表
        USER_TIMELINE = 1008,
        
        ///获取当前用户发布的微博
        REPOST_BY_ME = 1009,
              
        ///获取用户关注列表
        GET_FRIENDS = 1010,

        ///获取用户粉丝列表
        GET_FANS = 1011,
        
        ///获取当前用户的收藏列表
        GET_FAVORITES = 1012,
        
        ///当前登录用户与uid之间的往来私信列表
        MESSAGES_WITH = 1013,        
        #endregion
        
        #region NOT USE
        /// <summary>
        /// Kept with an explicit value so the numbering of later blocks is not affected.
        /// </summary>
        INN_LOGIN = 2000,///内部机登录
        #endregion
        
        #region vApp接口
        /// <summary>
        /// The 3000 block is numbered explicitly; the upload steps continue it from 3018.
        /// </summary>
        FREE_LOOK = 3000,///自由浏览
        HOT_REPOST = 3001,///热门收藏
        HOT_COMMENT = 3002,///热门评论
        MODIFY_USERINFO = 3003,///修改用户信息
        GET_USER_GROUP = 3004,///获取个人分组
        ADD_USER_GROUP = 3005,///添加个人分组
        EDIT_GROUP = 3006,///编辑个人分组
        GET_RECOMMENDED_APP = 3007,///获得推荐应用列表
        GET_VERSION = 3008,///检查版本
        GET_USERINFO_INNER = 3009,///用UID获得昵称

        GET_SEARCH_ICON = 3010,///搜索ICON

        FAMOUS_POPULACE_LIST = 3011,///获得名人列表
        
        MSG_BY_SINCEID = 3012,///查询private message通过 sinceId
        MSG_BY_PAGE = 3013,///查询private message通过 page

        SEND_MESSAGE = 3014,///发送message
        DElETE_CONTACT_MESSAGE=3015,///删除联系人
        DELETE_SINGLE_MESSAGE=3016,///删除单条私信

        SERVER_SHARE = 3017, //分享接口
        #endregion 

        #region 上传接口 new
        /// <summary>
        /// Upload steps in the order init, chunk, merge; whole-file upload is a separate single
        /// request.
        /// </summary>
        UPLOAD_INIT=3018,//上传第一步 init
        UPLOAD_CHUNK=3019,//上传Chunk
        UPLOAD_MERGE=3020, //合并
        UPLOAD_WHOLE=3021,//完整文件上传及发送
        GET_ATTACHMENT_URL=3022,//获取url
        #endregion
    };

    //数据格式
    public enum DataType
    {
        XML = 0,
        JSON = 1
    }

    public enum ExitCase
    {
        Normal = 0,
        Deactivated,
        Exception,
        Ex_Happend
    }

    //http数据发送状态枚举
    public enum SendState
    {
        /// <summary>
        /// Idle is 0, so a new or default value reads as idle.
        /// </summary>
        Idle = 0,       // 未知状态
        Sending,        // 发送中
        Failed,         // 发送失败
        Cancled,        // 加入队列后，取消发送

        Sucess,         // 发送成功
        Deleted,        // 删除状态,
        NextTime        // 下次继续
    }

    public enum UploadState
    {
        /// <summary>
        /// Explicit values 0 to 3 keep stored or compared numbers fixed if members are reordered.
        /// </summary>
        NotSend=0,//未发送
        Sending=1,//正在发送
        Uploaded=2,//上传成功
        Failed = 3//发送失败
    }

    // 用户类型
    public enum EUserCategory
    {
        /// <summary>
        /// Default is 0 for users without a category; other values are set explicitly.
        /// </summary>
        Default = 0,
        Ent = 1,         //娱乐明星
        HK_Famous = 2,   //港台明星
        Model = 3,       //模特
        Cooking = 4,     //网络红人
        Sport = 5,       //体育明星
        Finace = 6,      //财经名人
        Tech = 7,        //it技术
        Singer = 8,      //歌手
        Writer = 9,      //作家
        Moderator = 10,  //主持人类 
        Medium = 11,     //自媒体
        Stockplayer = 12 //十大牛股……
    }

    // 图片质量（高清，标清，缩略图）
    public enum ImageQuality
    {
        /// <summary>
        /// Ordered from highest to lowest quality, with HIGH as the zero default.
        /// </summary>
        HIGH = 0,
        MID,
        LOW
    }

    #region Picture
    /// <summary>
    /// 文件状态枚举
    /// </summary>
    public enum fileState
    {
        sending = 0,//文件正在发送
        faild = 1,//文件发送失败
        draft = 2//草稿
    }
    #endregion//Picture
}

/*
 * Defines the string error codes and the command objects that carry request parameters, all
 * deriving from CmdBase. Each command is a bag of public fields plus the access token, token
 * secret, an extension tag, and queue and request ids inherited from CmdBase. CmdBase can write
 * any command as XML to a file in the application's isolated storage, and read it back from that
 * file or from a stream. The serializer is built from the runtime type of the instance the call is
 * made on, so reading must go through an instance of the type that was written. Only the five send
 * commands, whose constructors set extension, come back from Deserialize; every other type yields
 * null.
 */
using System;
using System.IO.IsolatedStorage;
using System.IO;
using System.Xml.Serialization;

namespace NetDefine
{
    /// <summary>
    /// Codes are strings with leading zeros, so they must be compared as strings: "005" and "5"
    /// differ, and success is the single character "0".
    /// </summary>
    public class EErrCode
    {
        public const string XPARAM_ERR = "021";

        public const string XSUCCESS = "0";
        //用户登录失败
        public const string XINNER_LOGION_FAILED = "002";
        //用户登录认证失败
        public const string XAUTH_VERIFY = "003";
        //验证失败
        public const string XAUTH_FAILED = "004";

        public const string NET_UNUSUAL = "005";

        public const string SERVER_ERR = "006";

        public const string REQUEST_TIMEOUT = "007";

        public const string INNER_ERROR = "008";//内部消息不可见

        /// <summary>
        /// These two use four characters, unlike the three-character codes above.
        /// </summary>
        public const string NET_ERR404 = "0404";

        public const string NET_ERR503 = "0503";
    }

    #region Base

    /// <summary>
    /// Base of every command. All its members are public fields, so XmlSerializer writes and reads
    /// them together with the fields of whichever subclass is serialized.
    /// </summary>
    public class CmdBase
    {
        /// <summary>
        /// Token pair sent along with the command; both start as empty strings rather than null.
        /// </summary>
        public string acessToken = "";
        public string accessTokenSecret = "";
        /// <summary>
        /// Empty by default. Only UploadMessage, UploadPic, Reply_Comment, RepostMessage and
        /// SendDirectMessage set it in their constructors, each to its own tag.
        /// </summary>
        public string extension = "";
        public string _queueId = "";//队列dequeue时使用;
        public string requestId = "";//存储request时使用;
        /// <summary>
        /// Writes this command as XML to fileName in the application's user store and returns true.
        /// Any exception while opening, deleting, creating or writing is logged through
        /// Logger.Fatal and turns into false.
        /// </summary>
        public bool Serialize(string fileName)
        {
            // An empty name gives false without touching storage. fileName must be non-null, since
            // Length is read before the try.
            if (fileName.Length == 0)
                return false;
            try
            {
                using (IsolatedStorageFile ifile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // An existing file of the same name is deleted before CreateFile, so the file
                    // holds only this write.
                    if (ifile.FileExists(fileName))
                        ifile.DeleteFile(fileName);
                    using (IsolatedStorageFileStream istream = ifile.CreateFile(fileName))
                    {
                        // Using the runtime type rather than CmdBase means subclass fields are
                        // written too, and the root element takes the subclass name. For example,
                        // an UploadMessage is written with its _status, _lat and _long fields as
                        // well as the inherited tokens.
                        Type t = this.GetType();
                        XmlSerializer se = new XmlSerializer(t);
                        se.Serialize(istream, this);
                    }
                }
            }
            catch (Exception e)
            {
                SinaBase.Logger.Fatal("Exception in CmdBase::Serialize:" + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads a command written by Serialize back from fileName. A missing file returns null
        /// without logging, and any read or parse exception is logged and also returns null.
        /// </summary>
        public CmdBase Deserialize(string fileName)
        {
            CmdBase cmd = null;
            using (IsolatedStorageFile ifile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!ifile.FileExists(fileName))
                    return null;
                try
                {
                    using (IsolatedStorageFileStream istream = ifile.OpenFile(fileName, FileMode.Open))
                    {
                        // The serializer is built from this instance's type, so call this on an
                        // instance of the type that was written. An UploadPic file read through an
                        // UploadPic instance comes back; read through another type, its root
                        // element does not match, the exception is caught, and null is returned.
                        Type t = this.GetType();
                        XmlSerializer se = new XmlSerializer(t);
                        object obj = se.Deserialize(istream);
                        // Only five types are accepted; any other result, such as a
                        // VerifyCredential read through a VerifyCredential instance, returns null.
                        // None of the five derives from another, so the order of these checks does
                        // not change the outcome.
                        if (obj != null && obj is UploadMessage)
                        {
                            cmd = obj as UploadMessage;
                        }
                        else if (obj != null && obj is UploadPic)
                        {
                            cmd = obj as UploadPic;
                        }
                        else if (obj != null && obj is Reply_Comment)
                        {
                            cmd = obj as Reply_Comment;
                        }
                        else if (obj != null && obj is RepostMessage)
                        {
                            cmd = obj as RepostMessage;
                        }
                        else if (obj != null && obj is SendDirectMessage)
                        {
                            cmd = obj as SendDirectMessage;
                        }
                        else
                            return null;
                    }
                }
                catch (Exception e)
                {
                    SinaBase.Logger.Fatal("Exception in CmdBase::Deserialize:" + e.Message);
                    return null;
                }
            }
            return cmd;
        }
        //for cache deserialize
        public CmdBase Deserialize(Stream _stream)
        {
            // Stream overload used for cached commands. It follows the same type rules as the file
            // overload, but it reads from the caller's stream at its current position and leaves
            // the stream open for the caller to dispose.
            CmdBase cmd = null;
            using (IsolatedStorageFile ifile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // A null, zero-length or unreadable stream returns null before any parsing. Length
                // is read here, outside the try, so the stream must support it.
                if (_stream == null || 0 == _stream.Length || !_stream.CanRead)
                    return null;
                try
                {
                    Type t = this.GetType();
                    XmlSerializer se = new XmlSerializer(t);
                    object obj = se.Deserialize(_stream);
                    // Same five-type filter as the file overload; a parse error is caught below
                    // and returns null.
                    if (obj != null && obj is UploadMessage)
                    {
                        cmd = obj as UploadMessage;
                    }
                    else if (obj != null && obj is UploadPic)
                    {
                        cmd = obj as UploadPic;
                    }
                    else if (obj != null && obj is Reply_Comment)
                    {
                        cmd = obj as Reply_Comment;
                    }
                    else if (obj != null && obj is RepostMessage)
                    {
                        cmd = obj as RepostMessage;
                    }
                    else if (obj != null && obj is SendDirectMessage)
                    {
                        cmd = obj as SendDirectMessage;
                    }
                    else
                        return null;
                }
                catch (Exception e)
                {
                    SinaBase.Logger.Fatal("Exception in CmdBase::Deserialize:" + e.Message);
                    return null;
                }
            }
            return cmd;
        }
    }
    #endregion

    /// <summary>
    /// 获取用户名密码与 OAUTH认证
    /// </summary>
    public class VerifyCredential : CmdBase
    {
        /// <summary>
        /// Deserialize does not return this type, so a stored VerifyCredential reads back as null.
        /// autoSave starts false.
        /// </summary>
        public string name = "";
        public string password = "";
        public bool autoSave = false;
    }

    //Inner Convert
    public class InnerConvert : CmdBase
    {
        /// <summary>
        /// The array is null until assigned, unlike the string fields that start empty; type and
        /// inbox both start at 1.
        /// </summary>
        public string[] mid;
        public int type = 1;
        public int inbox = 1;
        public bool isBase62;
        public bool isBath;//ture表示批量
    }

    /// <summary>
    /// Paging values here and in most commands below are strings that start empty, not numbers.
    /// </summary>
    public class GetTrends : CmdBase
    {
        public string _user_id = "";
        public string _page = "";
        public string _count = "";
    }


    //关注某话题
    public class FollowTrend : CmdBase
    {
        public string _trendName = "";
    }

    public class DestoryTrend : CmdBase
    {
        public string _trendId = "";
    }


    #region StateMethod, UploadMessage,UploadPic,Reply_Comment,Repost_Message,SendDirectMessage

    /// <summary>
    /// The five commands in this region are the only types Deserialize returns, so they are the
    /// ones that can be stored and read back.
    /// </summary>
    public class UploadMessage : CmdBase
    {
        /// <summary>
        /// XmlSerializer runs this constructor before filling fields, so a stored extension value
        /// replaces the tag set here.
        /// </summary>
        public UploadMessage()
        {
            extension = "message";
        }

        /// <summary>
        /// Coordinates are held as strings and are empty when not set.
        /// </summary>
        public string _status = "";
        public string _ReplyId = "";    
        public string _lat = "";
        public string _long = "";
        public string _annotations = "";
    }

    public class UploadPic : CmdBase
    {
        public UploadPic()
        {
            extension = "picmess";
        }
        
        public string _messageText = "";
        public string _lat = "";
        public string _long = "";
        public string _picPath = "";
    }

    public class Reply_Comment : CmdBase
    {
        public Reply_Comment()
        {
            extension = "reply_comment";
        }

        /// <summary>
        /// The two flags start false; _withoutMention is a string, not a bool.
        /// </summary>
        public bool _ifToOrg = false;
        public bool _ifRepost = false;
        public string _blogID = "";
        public string _commentText = "";
        //返回评论指向
        public string _cid = "";
        //是否不带回复内容
        public string _withoutMention = "";
    }

    public class RepostMessage : CmdBase
    {
        public RepostMessage()
        {
            extension = "repost";
        }
        public string _blogID = "";
        public string _messageText = "";
        public string _isComment = "";
    }
    public class SendDirectMessage : CmdBase
    {
        public SendDirectMessage()
        {
            extension = "directmess";
        }
        public string _messageText = "";
        public string _userId = "";
        public string _screenName = "";
    }
    #endregion

    #region MessageShip

    public class FriendTimeline : CmdBase
    {
        public string _sinceID = "";
        public string _maxID = "";
        public string _count = "";
        public string _page = ""; 

        public string _baseApp = ""; 
        public string _feature = "";
    }
    #endregion

    #region FriendShip
    public class FriendShip : CmdBase
    {
        public string _sourceId = "";
        public string _sourceScreenName = "";
        public string _userId = "";
        public string _screenName = "";
    }

    public class FriendExist : CmdBase
    {
        public string _userA = "";
        public string _userB = "";
    }

    public class GetFriends_Fans : CmdBase
    {
        public string _userId = "";
        public string _screenName = "";
        public string _cursor = "";
        public string _count = "";
    }
    #endregion

    #region Favorite

    public class GetFavorite : CmdBase
    {
        public string _page = "";
    }
    #endregion

    #region Blogs action

    public class BlogID : CmdBase
    {
        public string _blogID = "";
    }
    #endregion

    #region GetUnreadMessage

    public class GetUnreadMessage : CmdBase
    {
        public string userName = "";
        public string password = "";
        public string withNewStatus = "";
        public string sinceID = "";
    }
    #endregion

    #region BachRequest
    /// <summary>
    /// idsArray is null until assigned. isAuth starts true, the only bool field among these
    /// commands that defaults to true.
    /// </summary>
    public class BatchCmd: CmdBase
    {
        public string[] idsArray;
        public bool isAuth = true;
    }
    #endregion

    #region ResetCount
    public class ResetCount : CmdBase
    {
        public string _name = "";
        public string _password = "";
        public string _type = "";
    }
    #endregion

    public class HotUserCmd : CmdBase
    {
        public EUserCategory category;
    }

    #region Group
    public class CreateGroupCmd : CmdBase
    {
        public string name = "";
        public string groupId = "";
        public int action = 0;
    }
    #endregion
    #region Home
    public class AtUsers : CmdBase
    {
        public string _keyword = "";
        public string _count = "";
        public string _type = "";
        public string _range = "";
    }
    #endregion

    #region Search

    /// <summary>
    /// Every filter is a string that starts empty, including province, city, gender, sort and the
    /// paging fields.
    /// </summary>
    public class SearchUser : CmdBase
    {
        public string _keyWord = "";
        public string _sNick = "";
        public string _sDomain = "";
        public string _sIntro = "";
        public string _province = "";
        public string _city = "";
        public string _gender = "";
        public string _comorsch = "";
        public string _sort = "";
        public string _page = "";
        public string _count = "";
        public string _callBack = "";
        public string _base_app = "";
    }

    public class SearchMessage : CmdBase
    {
        public string _q = "";
        //筛选器
        public string _filter_ori = "";
        public string _filter_pic = "";
        public string _fuid = "";
        public string _province = "";
        public string _city = "";
        public string _starttime = "";
        public string _endtime = "";
        public string _page = "";
        public string _count = "";
        public string _needcount = "";
        public string _base_app = "";
    }
    #endregion

    #region friendTimeline messageConersation, Favourite,
    /// <summary>
    /// _isPined is the only non-string field; all the others start empty.
    /// </summary>
    public class NormalMessages : CmdBase
    {
        public string _id = "";
        public bool _isPined = false;
        public string _sinceID = "";
        public string _maxID = "";
        public string _count = "";
        public string _page = "";
        public string _cursor = "";

        public string _feature = "";
        public string _baseApp = "";

        public string _screenName = "";
    }

    public class HotMessage : CmdBase
    {
        public string _gsid = "";
        public string _picsize = "";
        public string _page = "";
        public string _pagesize = "";
    }

    #endregion

    #region contactUser
    public class ContactUsers : CmdBase
    {
        public string _count = "";
        public string _cursor = "";
        public string _page = "";
    }
    #endregion

    #region innerlogin
    public class InnerLogin : CmdBase
    {
        public string _userName = "";
        public string _passWord = "";
    }
    #endregion

    #region ModifyUser
    public class ModifyUser : CmdBase
    {
        //for verify
        public string _userId = "";
        public string _gsId = "";

        //corresponding to the ui
        public string _nick = "";
        public string _intro = "";
        public string _gender = "";
        public string _domain = "";
        public string _realname = "";
        public string _province = "";
        public string _city = "";
        public string _email = "";
        public string _qq = "";
        public string _msn = "";
        public string _blog = "";
        public string _birth = "";
        public string _portraitPath = "";
        public string _rename = "";
    }
    #endregion

    #region groupCmd
    public class GroupAct : CmdBase
    {
        public string userId = "";
        /// <summary>
        /// groupids is null until assigned.
        /// </summary>
        public string[] groupids;
    }
    #endregion

    public class CoutParam : CmdBase
    {
        public string _count = "";
    }

    #region InnerAccount

    public class GetUserInfoInner : CmdBase
    {
        public string _userId = "";
        public string _nick = "";
        public string _mobile = "";
    }
    #endregion

    #region UrlConvert

    public class UrlConvert : CmdBase
    {
        /// <summary>
        /// longUrls is null until assigned and is the only field this command adds.
        /// </summary>
        public string[] longUrls;
    }
    #endregion

    #region otherCmd
    public class GetVersion : CmdBase
    {
        /// <summary>
        /// UI  平台
        /// </summary>
        public string _form = "";
        /// <summary>
        /// 渠道
        /// </summary>
        public string _wm = "";
    }
    #endregion
}

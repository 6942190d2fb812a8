/*
 * Turns a finished REST reply into something the app's callbacks can use. AsyncCallback is the
 * entry point. It hands the raw reply to ayncBack when that is set; otherwise it reports raw error
 * codes to otherCallBack. For insideCallBack, it asks JudgeIfError whether the reply is an error
 * and, when it is not, parses it with JsonToObject or XMLToObject according to the request's data
 * type. The callback fields are the state shared with the rest of NetEngine. Error replies become
 * ErrorRes or InnErrorRes objects that carry short string codes.
 */
using Hammock;
using Newtonsoft.Json;
using SinaBase;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using TalbeVo.Model.JObjectDefine;

namespace TalbeVo
{
    public partial class NetEngine
    {

        #region Call Back
        /// <summary>
        /// Returns 10 when the state has no positive count; otherwise the count divided by 5 plus
        /// 0.5, truncated. A count of 23 gives 4.6 + 0.5 = 5.1, so 5; a count of 2 gives 0.9, so 0.
        /// </summary>
        private int BroadMissNums(NetDefine.ServiceType type, StateInfo state)
        {
            int nowTimes = 10;

            if (state.count > 0)
            {
                nowTimes = (int)(state.count / 5f + 0.5);
            }
            return nowTimes;
        }

        /// <summary>
        /// Returns null when the reply is not an error, and an error object otherwise; it never
        /// throws. A timeout gives 007 and an unknown exception 005. A non-OK or failed reply gives
        /// the server's error body or a code built from its status. An OK reply is still checked
        /// for an error body.
        /// </summary>
        protected object JudgeIfError(NetDefine.ServiceType type, RestResponse response, StateInfo state)
        {
            object result = null;
            try
            {
                // Order matters: a timeout is reported as 007 even when the response also carries
                // an exception or a non-OK status.
                if (response.TimedOut)
                {
                    string errInfo = "连接超时";
                    result = new NetDefine.ErrorRes { ErrCode = "007", ErrInfo = errInfo };

                    Logger.Info(errInfo + "-ServerType:" + type.ToString() + "NetType:" + Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType.ToString());
                }
                else if (response.UnKnowException != null)
                {
                    string errInfo = "网络异常";
                    result = new NetDefine.ErrorRes { ErrCode = "005", ErrInfo = errInfo };
                    Logger.Info(errInfo + "-ServerType:" + type.ToString());
                }
                else if (response.InnerException != null || (response.StatusCode != System.Net.HttpStatusCode.OK))
                {
                    NetDefine.ErrorRes err = null;
                    try
                    {
                        if (state.dataType == NetDefine.DataType.XML)
                        {
                            XElement xElement = XElement.Parse(response.Content);
                            // XML error bodies are recognized by an error_code child of the root.
                            // Any other XML, or text that is not XML, throws into the catch below.
                            if (xElement.Element("error_code") != null)
                            {
                                XmlSerializer serializer = new XmlSerializer(typeof(NetDefine.ErrorRes));
                                // The check above used Content, but the serializer reads
                                // ContentStream, so both forms of the body are used here.
                                err = (NetDefine.ErrorRes)serializer.Deserialize(response.ContentStream);
                                result = err;
                            }
                            else
                            {
                                throw new Exception();
                            }
                        }
                        else
                        {
                            err = JsonConvert.DeserializeObject<NetDefine.ErrorRes>(response.Content);
                            // An empty body deserializes to null and a null body throws; both end
                            // in the catch.
                            if (err != null)
                            {
                                result = err;
                            }
                            else
                            {
                                throw new Exception();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        Logger.Info(string.Format("web exception but Not xml,type:{0},statuscode:{1},content:{2}", type, response.StatusCode, response.Content));

                        // Fallback code: 005 when the body is empty. Otherwise 0503 for HTTP 503,
                        // 0404 for 404, and for any other status the error parameter read from the
                        // URL-decoded body.
                        err = new NetDefine.ErrorRes();
                        err.ErrCode = "005";
                        if (!string.IsNullOrEmpty(response.Content))
                        {
                            if (response.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                            {
                                err.ErrCode = "0503";
                            }
                            else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                            {
                                err.ErrCode = "0404";
                            }
                            else
                            {
                                string decodeString = System.Net.HttpUtility.UrlDecode(response.Content);
                                err.ErrCode = GetQueryParameter(decodeString, "error");

                                // Only the part before the first colon is kept, so an error value
                                // of 21327:expired becomes the code 21327.
                                int index = err.ErrCode.IndexOf(":");
                                if (-1 != index)
                                {
                                    err.ErrCode = err.ErrCode.Substring(0, index);
                                }
                            }
                        }
                        // ErrInfo is the raw body, or a fixed text about a missing connection when
                        // the body is empty.
                        err.ErrInfo = string.IsNullOrEmpty(response.Content) ? "InnerException,may be no internet." : response.Content;

                        result = err;
                        Logger.Fatal(response.Content);
                    }
                }
                else//200
                {
                    try
                    {
                        // An HTML page returned with status 200 is treated as a failure. It ends
                        // in the catch as 005 with the page as ErrInfo.
                        if (response.Content.IndexOf("<html") != -1)
                        {
                            throw new Exception();
                        }
                        // Types numbered below 2000, or from 3018 on, are checked for a quoted
                        // "error" key. Types 2000 to 3017 are always parsed as XML and checked for
                        // an errno element, which is read as InnErrorRes.
                        if ((int)type < 2000 || (int)type >= 3018)
                        {
                            int index = response.Content.IndexOf("\"error\"");
                            if (-1 != index)
                            {
                                // An XML body that contains the text but has no error_code child
                                // leaves result null, so the reply counts as a success.
                                if (state.dataType == NetDefine.DataType.XML)
                                {
                                    XElement xElement = XElement.Parse(response.Content);
                                    if (xElement.Element("error_code") != null)
                                    {
                                        XmlSerializer serializer = new XmlSerializer(typeof(NetDefine.ErrorRes));
                                        result = serializer.Deserialize(response.ContentStream);
                                    }
                                }
                                else
                                {
                                    // In JSON, any body containing the quoted key is taken as an
                                    // error, whatever its other fields are.
                                    result = JsonConvert.DeserializeObject<NetDefine.ErrorRes>(response.Content);
                                }
                            }
                        }
                        else
                        {
                            // A reply for these types that is not XML, such as JSON, throws and
                            // becomes 005 with its body as ErrInfo.
                            XElement xElement = XElement.Parse(response.Content);
                            if (xElement.Element("errno") != null)
                            {
                                XmlSerializer serializer = new XmlSerializer(typeof(NetDefine.InnErrorRes));
                                result = serializer.Deserialize(response.ContentStream);
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                        SinaBase.Logger.Warn("exception in param");
                        result = new NetDefine.ErrorRes { ErrCode = "005", ErrInfo = (string.IsNullOrEmpty(response.Content)) ? "InnerException,and invaild xml callback." : response.Content };
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e.Message);
                // The last fallback gives code 005 and no ErrInfo, so callers never see an
                // exception from this method.
                result = new NetDefine.ErrorRes { ErrCode = "005" };//should not be here
            }
            return result;
        }

        #region Call Back
        /// <summary>
        /// Handles every reply by priority. SERVER_SHARE replies are dropped before any callback
        /// runs. Next comes ayncBack. Otherwise otherCallBack and insideCallBack are both served
        /// when both are set, otherCallBack first.
        /// </summary>
        private void AsyncCallback(
            RestRequest request,
            RestResponse response,
            object userState,
            NetDefine.ServiceType type,
            string requestID,
            StateInfo state, string queueID)
        {
            if (NetDefine.ServiceType.SERVER_SHARE == type)
            {
                //暂时什么都不返回，不用后面的代码
                return;
            }

            // When ayncBack is set, it receives the unprocessed request and response and the
            // method returns, so neither of the other callbacks runs.
            if (this.ayncBack != null)
            {
                this.ayncBack(request, response, userState, type, requestID, state, queueID);
                return;
            }

            if (otherCallBack != null)
            {
                // Raw codes for otherCallBack: 0 on success; 005 for an unknown exception or a
                // failed reply with no body; 006 for a failed reply that has a body. A timeout has
                // no case of its own here.
                string errorCode = "0";
                string specCode = "";
                if (response.UnKnowException != null)
                {
                    errorCode = "005";
                }
                else if (response.InnerException != null || (response.StatusCode != System.Net.HttpStatusCode.OK))
                {
                    errorCode = "005";
                    if (!string.IsNullOrEmpty(response.Content))
                    {
                        errorCode = "006";
                        try
                        {
                            if (state.dataType == NetDefine.DataType.XML)
                            {
                                XElement xElement = XElement.Parse(response.Content);
                                // In XML, the specific code is the text of the root's error child
                                // before its first colon; 21327:token expired gives 21327.
                                XElement errBack = xElement.Element("error");
                                if (errBack != null)
                                {
                                    string errorValue = errBack.Value;
                                    int index = errorValue.IndexOf(":");
                                    if (-1 != index)
                                    {
                                        errorValue = errorValue.Substring(0, index);
                                    }
                                    specCode = errorValue;
                                }
                            }
                            else
                            {
                                // In JSON the code is cut by position: after the quoted error key,
                                // past the next colon and the next quote, up to the following
                                // colon. For {"error":"21327:expired"} the key is at 1, the colon
                                // at 8, the quote at 9 and the next colon at 15, so "21327" (from
                                // index 10, length 5) is taken. If the value has no colon, the
                                // search runs on to the next colon anywhere later in the body.
                                int index = response.Content.IndexOf("\"error\"");
                                if (-1 != index)
                                {
                                    index = response.Content.IndexOf(":", index);
                                    if (-1 != index)
                                    {
                                        index = response.Content.IndexOf("\"", index);
                                        if (-1 != index)
                                        {
                                            int index2 = response.Content.IndexOf(":", index);
                                            if (-1 != index2)
                                            {
                                                index++;
                                                specCode = response.Content.Substring(index, index2 - index);
                                            }

                                        }
                                    }
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                            // A body that fails to parse is only logged: errorCode stays 006 and
                            // specCode stays "".
                            SinaBase.Logger.Warn("web exception happend");
                        }
                    }
                }
                // The response is not disposed on this path, so _stream is passed on as it is.
                // When insideCallBack is also set, the branch below then reads and disposes the
                // same response.
                otherCallBack(type, new otherCallbackResponse() { _requestID = requestID, _queueID = queueID ,_errCode = errorCode, _specificCode = specCode, _content = response.Content, _stream = response.ContentStream });
            }
            if (insideCallBack != null)
            {
                object result = null;
                bool ifSucess = false;
                // JudgeIfError decides the outcome first. Parsing runs only when it returns null,
                // and the parser follows the data type the request was made with.
                object errorResult = JudgeIfError(type, response, state);
                if (errorResult == null)
                {
                    ifSucess = true;
                    try
                    {
                        if (state.dataType == NetDefine.DataType.JSON)
                        {
                            result = this.JsonToObject(type, response, state);
                        }
                        else
                        {
                            bool ifHasMore;
                            // The has-more flag from XML parsing is not passed on; insideCallBack
                            // gets only the parsed object.
                            result = XMLToObject(type, response, state, out ifHasMore);
                        }
                    }
                    catch (Exception e)
                    {
                        // A parse failure turns the call into a failure with code 008. ErrInfo is
                        // the exception's message, or a fixed text when the message is empty.
                        ifSucess = false;

                        NetDefine.ErrorRes er = new NetDefine.ErrorRes();
                        er.ErrCode = "008";
                        if (e.Message != null && e.Message.Length > 0)
                        {
                            er.ErrInfo = e.Message;
                        }
                        else
                        {
                            er.ErrInfo = "处理返回数据时异常";
                        }
                        result = er;
                        Logger.Warn("处理服务器正确的数据时出错!");
                    }
                }
                else
                {
                    ifSucess = false;
                    result = errorResult;
                }
                try
                {
                    // The response is disposed before the callback runs, so the callback receives
                    // only the parsed object.
                    response.Dispose();

                    if (insideCallBack != null)
                    {
                        // ResState carries the ids given with the request, so this answer can be
                        // matched to it.
                        ResState rs = new ResState() { requestID = requestID, queueID = queueID };
                        insideCallBack(type, ifSucess, result, rs);
                    }
                }
                catch (Exception e)
                {
                    // An exception thrown by the callback itself is logged here and goes no
                    // further.
                    Logger.Fatal(string.Concat("ResponseCallBack err:", e.Message, "-ServerType", type));
                    Logger.Fatal(e.StackTrace);
                }
            }
        }
        /// <summary>
        /// Variant for replies that are JSON arrays of T. It serves only insideCallBack; without
        /// that callback the reply is ignored.
        /// </summary>
        private void AsyncCallback<T>(
            RestRequest request,
            RestResponse response,
            object userState,
            NetDefine.ServiceType type,
            string requestID,
            StateInfo state, string queueID)
        {
            if (insideCallBack == null)
            {
                return;
            }
            bool success = false;
            object result = null;

            object errorResult = JudgeIfError(type, response, state);
            if (errorResult == null)
            {
                success = true;
                try
                {
                    // GET_FANS and GET_FRIENDS still go through JsonToObject, because their reply
                    // is a single JUserInfo object rather than a list.
                    if (type == NetDefine.ServiceType.GET_FANS || type == NetDefine.ServiceType.GET_FRIENDS)
                    {
                        result = JsonToObject(type, response, state);
                    }
                    else
                    {
                        // Every other type is read from Content as a List<T>. A body that is an
                        // object rather than an array throws and becomes code 008.
                        result = JsonConvert.DeserializeObject<List<T>>(response.Content);
                    }
                }
                catch (Exception e)
                {
                    success = false;

                    NetDefine.ErrorRes er = new NetDefine.ErrorRes();
                    er.ErrCode = "008";
                    if (e.Message != null && e.Message.Length > 0)
                    {
                        er.ErrInfo = e.Message;
                    }
                    else
                    {
                        er.ErrInfo = "处理返回数据时异常";
                    }
                    result = er;
                    Logger.Warn("处理服务器正确的数据时出错!");
                }
            }
            else
            {
                success = false;
                result = errorResult;
            }
            try
            {
                response.Dispose();

                if (insideCallBack != null)
                {
                    ResState rs = new ResState() { requestID = requestID, queueID = queueID };
                    insideCallBack(type, success, result, rs);
                }
            }
            catch (Exception e)
            {
                Logger.Fatal(string.Concat("ResponseCallBack err:", e.Message, "-ServerType", type));
                Logger.Fatal(e.StackTrace);
            }
        }

        #endregion
        #endregion

        #region JsonParse
        /// <summary>
        /// Reads the whole ContentStream once and deserializes it into the J* model that matches
        /// the request type. Timelines, comment lists, message lists and user searches give lists;
        /// single-item actions give single objects. Types not listed return null after a warning,
        /// which AsyncCallback then reports as a success with a null result.
        /// </summary>
        public object JsonToObject(NetDefine.ServiceType type, RestResponse response, StateInfo state)
        {
            object result = null;

            using (StreamReader sr = new StreamReader(response.ContentStream))
            {
                string content = sr.ReadToEnd();
                using (var f = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                {
                    try
                    {
                        switch (type)
                        {
                            //Timeline
                            case NetDefine.ServiceType.SEARCH__MESSAGE_STATUSES:
                            case NetDefine.ServiceType.FREE_LOOK_OPEN:
                            case NetDefine.ServiceType.DAILYHOT_REPOST_OPEN:
                            case NetDefine.ServiceType.WEEKLYHOT_REPOST_OPEN:
                            case NetDefine.ServiceType.DAILYHOT_COMMENT_OPEN:
                            case NetDefine.ServiceType.WEEKLYHOT_COMMENT_OPEN:
                            case NetDefine.ServiceType.FRIENDS_TIMELINE:
                            case NetDefine.ServiceType.GROUP_TIMElINE:
                            case NetDefine.ServiceType.MENTIONS:
                            case NetDefine.ServiceType.USER_TIMELINE:
                            case NetDefine.ServiceType.REPOST_BY_ME:
                            case NetDefine.ServiceType.GET_FAVORITES:
                                {
                                    List<JStatus> statuses = JsonConvert.DeserializeObject<List<JStatus>>(content);
                                    // A JSON null body leaves result null rather than an empty
                                    // list.
                                    if (statuses != null)
                                    {
                                        result = statuses;
                                    }
                                }
                                break;

                            //单一信息
                            case NetDefine.ServiceType.UPLOAD_MESSAGE:
                            case NetDefine.ServiceType.UPLOAD_MESSAGE_PIC:
                            case NetDefine.ServiceType.GET_MESSAGE_BYID:
                            case NetDefine.ServiceType.ADD_FAVORITE:
                            case NetDefine.ServiceType.CANCLE_FAVORITE:
                            case NetDefine.ServiceType.REPOST_MESSAGE:
                            case NetDefine.ServiceType.DELETE_BLOG:
                                {
                                    result = JsonConvert.DeserializeObject<JStatus>(content);
                                }
                                break;

                            //评论
                            case NetDefine.ServiceType.COMMENT_MESSAGE:
                            case NetDefine.ServiceType.REPLY_COMMENT:
                            case NetDefine.ServiceType.DELETE_COMMENT:
                                {
                                    result = JsonConvert.DeserializeObject<JComment>(content);
                                }
                                break;

                            //批量评论
                            case NetDefine.ServiceType.COMMENTS_TIMELINE:
                            case NetDefine.ServiceType.COMMENTS_BYME:
                            case NetDefine.ServiceType.COMMENTS_TOME:
                            case NetDefine.ServiceType.COMMENTS_BYID:
                            case NetDefine.ServiceType.COMMENTS_BYID_ORG:
                                {

                                    result = JsonConvert.DeserializeObject<List<JComment>>(content);
                                }
                                break;

                            //单一用户
                            case NetDefine.ServiceType.GET_USER_INFO:
                            case NetDefine.ServiceType.FRIENDSHIP_CREATE:
                            case NetDefine.ServiceType.FRIENDSHIP_DESDROY:
                            case NetDefine.ServiceType.DESTORY_FANS:
                            case NetDefine.ServiceType.ADD_TO_BLACKLIST:
                            case NetDefine.ServiceType.REMOVE_FROM_BLACKLIST:
                                {
                                    result = JsonConvert.DeserializeObject<JUser>(content);
                                }
                                break;

                            //批量用户
                            case NetDefine.ServiceType.GET_FRIENDS:
                            case NetDefine.ServiceType.GET_FANS:
                                {
                                    // Friends and fans arrive as a single JUserInfo object, not as
                                    // a list.
                                    result = JsonConvert.DeserializeObject<JUserInfo>(content);
                                }
                                break;

                            case NetDefine.ServiceType.VERIFY_CREDENTIALS:
                                {
                                    result = JsonConvert.DeserializeObject<JUser>(content);
                                }
                                break;



                            //单一信息，带收件人Direct Messages
                            case NetDefine.ServiceType.SEND_DIRECT_MESSAGE:
                                {
                                    result = JsonConvert.DeserializeObject<JDirectMessage>(content);
                                }
                                break;

                            //批量信息，带收件人Direct Messages
                            case NetDefine.ServiceType.DIRECT_MESSAGES:
                            case NetDefine.ServiceType.DIRECT_MESSAGES_SENT:
                            case NetDefine.ServiceType.MESSAGES_WITH:
                                {
                                    result = JsonConvert.DeserializeObject<List<JDirectMessage>>(content);

                                }
                                break;

                            //批量信息
                            case NetDefine.ServiceType.COMMENT_FOWARD_COUNT:
                                {
                                    result = JsonConvert.DeserializeObject<List<JCount>>(content);
                                }
                                break;

                            //未读消息
                            case NetDefine.ServiceType.GET_UNREAD_MESSAGE:
                                {
                                    result = JsonConvert.DeserializeObject<JUnreadCount>(content);
                                }
                                break;

                            //ResultCode
                            case NetDefine.ServiceType.RESET_COUNT:
                            case NetDefine.ServiceType.BLACKLIST_EXIST:
                                {
                                    result = JsonConvert.DeserializeObject<JResult>(content);
                                }
                                break;

                            //FriendShip
                            case NetDefine.ServiceType.FRIENDSHIP_EXIST:
                                {
                                    result = JsonConvert.DeserializeObject<JResFriends>(content);
                                }
                                break;

                            case NetDefine.ServiceType.FRIENDSHIP_SHOW:
                                {
                                    result = JsonConvert.DeserializeObject<JRelationShip>(content);
                                }
                                break;

                            //消息箱子
                            case NetDefine.ServiceType.MESSAGE_CONTACT_USERS:
                                {
                                    result = JsonConvert.DeserializeObject<JUserSearched>(content);
                                }
                                break;

                            case NetDefine.ServiceType.SEARCH_USER:
                            case NetDefine.ServiceType.HOT_USER://查找好友推荐,精选推荐
                                {
                                    result = JsonConvert.DeserializeObject<List<JUser>>(content);
                                }
                                break;

                            case NetDefine.ServiceType.AT_USERS:
                                {
                                    result = JsonConvert.DeserializeObject<List<JSuggestion>>(content);
                                }
                                break;
                            //blacklist
                            case NetDefine.ServiceType.GET_BLACKLIST:
                                {
                                    result = JsonConvert.DeserializeObject<List<JUser>>(content);
                                }
                                break;

                            //QueryMid
                            case NetDefine.ServiceType.QUERY_MID:
                                {
                                    // The mid is cut by position, from the first quote after the
                                    // first colon to the last quote of the body. For {"mid":"abc"}
                                    // the colon is at 6 and the quotes at 7 and 11, so abc is
                                    // taken. A body with no colon, or no quote after it, gives an
                                    // empty MidValue.
                                    string mid = "";
                                    int index = content.IndexOf(":");
                                    if (-1 != index)
                                    {
                                        index = content.IndexOf("\"", index + 1);
                                        if (-1 != index)
                                        {
                                            int index1 = index;
                                            index = content.LastIndexOf("\"");
                                            if (-1 != index)
                                            {
                                                mid = content.Substring(index1 + 1, index - index1 - 1);
                                            }
                                        }
                                    }
                                    result = new JResMid() { MidValue = mid };
                                }
                                break;
                            case NetDefine.ServiceType.URL_L_TO_S:
                                {
                                    result = JsonConvert.DeserializeObject<List<LToSUrl>>(content);
                                }
                                break;

                            //WeiPan
                            case NetDefine.ServiceType.UPLOAD_INIT:
                            case NetDefine.ServiceType.UPLOAD_CHUNK:
                            case NetDefine.ServiceType.UPLOAD_MERGE:
                            case NetDefine.ServiceType.UPLOAD_WHOLE:
                                {
                                    // All four upload steps share the UploadInitRes model.
                                    result = JsonConvert.DeserializeObject<UploadInitRes>(content);
                                }
                                break;
                            case NetDefine.ServiceType.GET_ATTACHMENT_URL:
                                {
                                    result = JsonConvert.DeserializeObject<GetAttanchmentInfo>(content);
                                }
                                break;
                            default:
                                Logger.Warn("logic is not integrite，message1.");
                                break;
                        }
                    }
                    catch (System.Exception e)
                    {
                        Logger.Warn("Exception in JsonToObject,message:" + e.Message);
                        // Rethrown so that the caller records the failure as code 008 rather than
                        // as a null success.
                        throw e;
                    }
                    finally
                    {
                        if (null != f)
                        {
                            f.Dispose();
                        }
                    }
                }
            }

            return result;
        }
        #endregion

        #region XmlParse

        /// <summary>
        /// True for types numbered 1000 to 1999 and 3000 to 3002: 1500 and 3002 give true, 2500 and
        /// 3003 give false. For these types XMLToObject sets a timeline's newCount to 0 instead of
        /// its status count.
        /// </summary>
        private bool IfDefaultEmerge(NetDefine.ServiceType type)
        {
            if (
                ((int)type >= 1000 && (int)type < 2000) ||
                ((int)type >= 3000 && (int)type < 3003)
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deserializes the XML reply into the model that matches the request type, and reports
        /// through ifHasMore whether a paged list may continue. ifHasMore starts true; only search,
        /// user search, trends and the famous list can turn it false. Types not listed return null.
        /// </summary>
        private object XMLToObject(NetDefine.ServiceType type, RestResponse response, StateInfo state, out bool ifHasMore)
        {
            Stream stream = null;
            object result = null;

            // newCount is never changed from 0, so default-emerge timelines always report 0 new
            // items.
            int newCount = 0;
            bool ifUseDefalutEmerg = false;
            ifHasMore = true;

            if (IfDefaultEmerge(type))
            {
                ifUseDefalutEmerg = true;
            }
            stream = response.ContentStream;

            if (type == NetDefine.ServiceType.FREE_LOOK || type == NetDefine.ServiceType.HOT_REPOST || type == NetDefine.ServiceType.HOT_COMMENT)
            {
                ifHasMore = true;
            }

            XmlSerializer serializer = null;
            switch (type)
            {
                case NetDefine.ServiceType.VERIFY_CREDENTIALS:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.User));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                //Inner
                case NetDefine.ServiceType.INN_LOGIN:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.ResInnerUser));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                case NetDefine.ServiceType.MODIFY_USERINFO:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.ModifyUserInfo));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                case NetDefine.ServiceType.GET_VERSION:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.GetVersionRes));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                case NetDefine.ServiceType.GET_MAP_IMAGE:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.GetMapImageRes));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                case NetDefine.ServiceType.GET_USERINFO_INNER:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.UserInfoInnerGet));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                case NetDefine.ServiceType.GET_USER_GROUP:
                case NetDefine.ServiceType.EDIT_GROUP:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.UserGroup));
                        result = serializer.Deserialize(stream);
                    }
                    break;
                case NetDefine.ServiceType.ADD_USER_GROUP:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.InnerResult));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                //Timeline
                case NetDefine.ServiceType.FREE_LOOK_OPEN:
                case NetDefine.ServiceType.DAILYHOT_REPOST_OPEN:
                case NetDefine.ServiceType.WEEKLYHOT_REPOST_OPEN:
                case NetDefine.ServiceType.DAILYHOT_COMMENT_OPEN:
                case NetDefine.ServiceType.WEEKLYHOT_COMMENT_OPEN:
                case NetDefine.ServiceType.FRIENDS_TIMELINE:
                case NetDefine.ServiceType.GROUP_TIMElINE:
                case NetDefine.ServiceType.MENTIONS:
                case NetDefine.ServiceType.USER_TIMELINE:
                case NetDefine.ServiceType.REPOST_BY_ME:
                case NetDefine.ServiceType.GET_FAVORITES:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.Statuses));
                        NetDefine.Statuses serInfo = (NetDefine.Statuses)serializer.Deserialize(stream);

                        if (ifUseDefalutEmerg)
                        {
                            serInfo.newCount = newCount;
                        }
                        else
                        {
                            // For the other timeline types the new count is the number of statuses
                            // received, or 0 when there are none.
                            serInfo.newCount = serInfo.Status == null ? 0 : serInfo.Status.Count();
                        }
                        result = serInfo;
                    }
                    break;

                case NetDefine.ServiceType.SEARCH__MESSAGE_STATUSES:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.BlogSearchResult));
                        NetDefine.BlogSearchResult serInfo = (NetDefine.BlogSearchResult)serializer.Deserialize(stream);
                        // A search with no statuses element, or no items in it, reports no more
                        // pages; any items at all mean there may be more.
                        if (serInfo == null || serInfo._statuses == null || serInfo._statuses.Status == null)
                        {
                            ifHasMore = false;
                        }
                        else
                        {
                            if (serInfo._statuses.Status.Count() == 0)
                            {
                                ifHasMore = false;
                            }
                            else
                            {
                                ifHasMore = true;
                            }
                        }
                        result = serInfo;
                    }
                    break;

                case NetDefine.ServiceType.GET_FRIENDS:
                case NetDefine.ServiceType.GET_FANS:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.UserInfo));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                case NetDefine.ServiceType.MESSAGE_CONTACT_USERS:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.MessageContactUsers));
                        result = serializer.Deserialize(stream);
                    }
                    break;
                case NetDefine.ServiceType.SEARCH_USER:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.UserSearchResult));
                        NetDefine.UserSearchResult message = (NetDefine.UserSearchResult)serializer.Deserialize(stream);

                        if (message == null || message._users == null || message._users.User == null)
                        {
                            ifHasMore = false;
                        }
                        else
                        {
                            // Paging stops when more than 3 fewer users came back than state.count
                            // asked for. Asking for 20 and getting 15 (a gap of 5) ends it;
                            // getting 18 (a gap of 2) does not.
                            if (state.count - message._users.User.Count() > 3)
                            {
                                ifHasMore = false;
                            }
                            else
                            {
                                ifHasMore = true;
                            }
                        }

                        result = message;
                    }
                    break;

                case NetDefine.ServiceType.AT_USERS:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.Suggestions));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                //批量评论信息
                case NetDefine.ServiceType.COMMENTS_TIMELINE:
                case NetDefine.ServiceType.COMMENTS_BYME:
                case NetDefine.ServiceType.COMMENTS_TOME:
                case NetDefine.ServiceType.COMMENTS_BYID:
                case NetDefine.ServiceType.COMMENTS_BYID_ORG:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.Comments));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                //NewsSquaire
                case NetDefine.ServiceType.FREE_LOOK:
                case NetDefine.ServiceType.HOT_REPOST:
                case NetDefine.ServiceType.HOT_COMMENT:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.Rss));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                //批量
                case NetDefine.ServiceType.COMMENT_FOWARD_COUNT:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.Counts));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                //批量
                case NetDefine.ServiceType.GET_UNREAD_MESSAGE:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.UnreadCount));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                //单一
                case NetDefine.ServiceType.GET_USER_INFO:
                case NetDefine.ServiceType.FRIENDSHIP_CREATE:
                case NetDefine.ServiceType.FRIENDSHIP_DESDROY:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.User));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                //单一
                case NetDefine.ServiceType.RESET_COUNT:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.Result));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                //单一信息
                case NetDefine.ServiceType.UPLOAD_MESSAGE:
                case NetDefine.ServiceType.UPLOAD_MESSAGE_PIC:
                case NetDefine.ServiceType.GET_MESSAGE_BYID:
                case NetDefine.ServiceType.ADD_FAVORITE:
                case NetDefine.ServiceType.CANCLE_FAVORITE:
                case NetDefine.ServiceType.REPOST_MESSAGE:
                case NetDefine.ServiceType.DELETE_BLOG:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.Status));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                //单一信息，评论
                case NetDefine.ServiceType.COMMENT_MESSAGE:
                case NetDefine.ServiceType.REPLY_COMMENT:
                case NetDefine.ServiceType.DELETE_COMMENT:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.Comment));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                //FriendShip
                case NetDefine.ServiceType.FRIENDSHIP_SHOW:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.RelationShip));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                case NetDefine.ServiceType.FRIENDSHIP_EXIST:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.Friends));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                //Message Directions
                case NetDefine.ServiceType.DIRECT_MESSAGES:
                case NetDefine.ServiceType.DIRECT_MESSAGES_SENT:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.DirectMessages));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                // A batch delete reply is read with the same model as a conversation with one
                // user.
                case NetDefine.ServiceType.BATCH_DELETE_DIRECT_MESSAGE:
                case NetDefine.ServiceType.MESSAGES_WITH:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.DirectMessagesWith));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                case NetDefine.ServiceType.SEND_DIRECT_MESSAGE:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.DirectMessage));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                //Trends
                case NetDefine.ServiceType.HOURLYHOT_TRENDS_OPEN:
                case NetDefine.ServiceType.DAILYHOT_TRENDS_OPEN:
                case NetDefine.ServiceType.WEEKLYHOT_TRENDS_OPEN:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.HotTrends));
                        result = serializer.Deserialize(stream);
                    }
                    break;
                case NetDefine.ServiceType.INNERID_TO_OPEN:
                    {
                        // The id is taken between the last two quotes of the raw body. For
                        // {"id":"123"}, cutting at the last quote (index 10) leaves {"id":"123,
                        // and the text after the quote at 6 is 123. A body with no quote throws,
                        // which the caller reports as 008.
                        string id = response.Content;

                        id = id.Substring(0, id.LastIndexOf("\""));

                        int index = id.LastIndexOf("\"") + 1;


                        id = id.Substring(index);
                        result = new NetDefine.ReturnID() { ID = id };
                    }
                    break;
                case NetDefine.ServiceType.URL_L_TO_S:
                    {
                        // The body is parsed here only to pick the model: a root with a result
                        // child is read as UrlConvertStoL, any other root as UrlConvertLtoS.
                        XElement xElement = XElement.Parse(response.Content);

                        if (xElement.Element("result") != null)
                        {
                            serializer = new XmlSerializer(typeof(NetDefine.UrlConvertStoL));
                            result = serializer.Deserialize(stream);
                        }
                        else
                        {
                            serializer = new XmlSerializer(typeof(NetDefine.UrlConvertLtoS));
                            result = serializer.Deserialize(stream);
                        }
                    }
                    break;

                //Group
                case NetDefine.ServiceType.GROUP_LIST:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.GroupListRes));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                //Topic
                case NetDefine.ServiceType.GET_TRENDS:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.GetTrendRes));
                        NetDefine.GetTrendRes trendRes = (NetDefine.GetTrendRes)serializer.Deserialize(stream);
                        if (trendRes == null || trendRes.trends == null)
                        {
                            ifHasMore = false;
                        }
                        else
                        {
                            if (trendRes.trends.Count() == 0)
                            {
                                ifHasMore = false;
                            }
                            else
                            {
                                ifHasMore = true;
                            }
                        }
                        result = trendRes;
                    }
                    break;

                case NetDefine.ServiceType.FOLLOW_TREND:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.TopicId));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                case NetDefine.ServiceType.DESTORY_TRENDS:
                case NetDefine.ServiceType.PUSH_INSTALL:
                case NetDefine.ServiceType.PUSH_CHANGE:
                case NetDefine.ServiceType.PUSH_CHECK:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.Result));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                //Emation
                case NetDefine.ServiceType.GET_EMOTIONS:
                    {
                        // Emotions are returned as the raw XML string, unparsed, for the caller to
                        // deserialize.
                        result = response.Content;
                    }
                    break;

                    case NetDefine.ServiceType.FAMOUS_POPULACE_LIST:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.FamousPopulaceListRes));
                        NetDefine.FamousPopulaceListRes famousList = (NetDefine.FamousPopulaceListRes)serializer.Deserialize(stream);

                        // An empty items list ends paging; any item keeps it going.
                        if (famousList.items.Count() == 0)
                        {
                            ifHasMore = false;
                        }
                        else
                        {
                            ifHasMore = true;
                        }
                        result = famousList;
                    }
                    break;

                case NetDefine.ServiceType.GET_SEARCH_ICON:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.AppIcons));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                case NetDefine.ServiceType.MSG_BY_SINCEID:
                case NetDefine.ServiceType.MSG_BY_PAGE:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.InnMsgs));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                case NetDefine.ServiceType.SEND_MESSAGE:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.SendMsgRes));
                        result = serializer.Deserialize(stream);
                    }
                    break;

                case NetDefine.ServiceType.DElETE_CONTACT_MESSAGE:
                case NetDefine.ServiceType.DELETE_SINGLE_MESSAGE:
                    {
                        serializer = new XmlSerializer(typeof(NetDefine.InnerResult));
                        result = serializer.Deserialize(stream);
                    }
                    break;
            }

            // The stream is closed once parsing is done. An exception in any case above skips this
            // line and passes to the caller.
            stream.Close();
            return result;
        }
        #endregion
    }
}

/*
 * Plain data holders passed between request code and callbacks: paging state for a request, saved
 * login credentials, a since-id query state and the raw response of a request.
 */
using System;
using NetDefine;
namespace TalbeVo
{
    public class ResState
    {
        public int newCount = 0; //新数据条数
        public string requestID = "";
        public string queueID = "";
        public bool isHasMore = true;
        public bool isUserMore = true; //是否用户取过下条数据 

    }

    /// <summary>
    /// Hammock basic-auth credentials plus a flag telling whether the login should be remembered.
    /// </summary>
    public class AuthForJalvabex : Hammock.Authentication.Basic.BasicAuthCredentials
    {
        public Boolean autoSave = false;//是否记住登录
    }


    public class StateInfo
    {
        public int count = 0;

        public NetDefine.DataType dataType;

        public string sinceId = "";

        public string Id = "";
        /// <summary>
        /// Re-sets the same defaults as the field initializers; dataType and Id keep their
        /// defaults.
        /// </summary>
        public StateInfo()
        {
            count = 0;
            sinceId = "";
        }

    }

    /// <summary>
    /// Raw result of a request: the response stream, its request and queue ids, error codes and
    /// text content, each empty by default.
    /// </summary>
    public class otherCallbackResponse
    {
        public System.IO.Stream _stream = null;
        public string _requestID = "";
        public string _queueID = "";
        public string _errCode = "";
        public string _specificCode = "";
        public string _content = "";
    }

}

/*
 * Defines XML and JSON response shapes for error replies and small single-value results.
 * XmlSerializer or Json.NET reads them through the element names in their attributes. ErrorRes
 * adds InnErrcode, which takes the error code from the front of its error text; the other types
 * only carry values.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Windows;

namespace NetDefine
{
    /// <summary>
    /// 错误信息返回
    /// </summary> 
    [XmlRoot("hash")]
    public class ErrorRes
    {
        [XmlElement("request")]
        [JsonProperty("request")]
        public string Request { get; set; }

        [XmlElement("error_code")]
        [JsonProperty("error_code")]
        public string ErrCode { get; set; }

        [XmlElement("error")]
        [JsonProperty("error")]
        public string ErrInfo { get; set; }

        /// <summary>
        /// 获得微盘错误码
        /// </summary>
        public string InnErrcode
        {
            // Returns the text of ErrInfo before its first colon, so "E12:bad request" gives
            // "E12". A null or empty ErrInfo, text without a colon, or a leading colon all give an
            // empty string.
            get
            {
                string innerrcode = "";
                if (!String.IsNullOrEmpty(ErrInfo))
                {
                    int pos = ErrInfo.IndexOf(":");
                    if (-1 != pos)
                    {
                        innerrcode = ErrInfo.Substring(0, pos);
                    }
                }
                return innerrcode;
            }
        }
    }


    /// <summary>
    /// 错误信息
    /// </summary>
    [XmlRoot("rss")]
    public class InnErrorRes
    {
        /// <summary>
        /// 微希返回的错误码
        /// </summary>
        [XmlElement("errno")]
        public string ErrNo { get; set; }

        /// <summary>
        /// 微希返回的错误信息
        /// </summary>
        [XmlElement("errmsg")]
        public string ErrMsg { get; set; }
    }

    /// <summary>
    /// 请求转发或评论时response用来标示操作是否成功
    /// </summary>
    [XmlRoot("result")]
    public class Result
    {
        /// <summary>
        /// 操作是否成功,对应为true/false
        /// </summary>
        [XmlText]
        public string ResultValue { get; set; }
    }

    [XmlRoot("topicid")]
    public class TopicId
    {
        [XmlText]
        public string Value { get; set; }
    }

    [XmlRoot("RecentAtUsers")]
    public class RecentAtUsers
    {
        [XmlElement("atuser")]
        public List<string> AtUser { get; set; }

        /// <summary>
        /// Starts with an empty list so callers can add users to a new instance without a null
        /// check.
        /// </summary>
        public RecentAtUsers()
        {
            AtUser = new List<string>();
        }
    }

}

/*
 * Declares the JSON shapes for file upload replies: attachment details, and an init reply that
 * wraps an error code, a message and a data block with an upload key and file ids. Sizes, times
 * and dimensions are all kept as strings, so callers convert them before doing any arithmetic.
 */
using System;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TalbeVo.Model.JObjectDefine
{
    /// <summary>
    /// Uses public fields instead of properties; Json.NET maps fields marked with JsonProperty the
    /// same way it maps properties.
    /// </summary>
    public class GetAttanchmentInfo
    {
        [JsonProperty("fid")]
        public string Fid;
        [JsonProperty("uid")]
        public string Uid;
        [JsonProperty("sha1")]
        public string Sha1;
        [JsonProperty("name")]
        public string Name;
        [JsonProperty("ctime")]
        public string Ctime;
        [JsonProperty("ltime")]
        public string Ltime;
        [JsonProperty("dir_id")]
        public string DirId;
        [JsonProperty("size")]
        public string Size;
        [JsonProperty("type")]
        public string Type;
        [JsonProperty("w")]
        public string W;
        [JsonProperty("h")]
        public string H;
        [JsonProperty("url")]
        public string Url;
        [JsonProperty("thumbnail")]
        public string ThumbNail;
        [JsonProperty("s3_url")]
        public string S3Url;
    }

    public class UploadInitRes
    {
        /// <summary>
        /// ErrCode is the only typed number in this file. Data stays null when the reply carries no
        /// data object.
        /// </summary>
        [JsonProperty("err_code")]
        public int ErrCode { get; set; }

        [JsonProperty("err_msg")]
        public string ErrMsg { get; set; }

        [JsonProperty("data")]
        public InitResData Data { get; set; }
    }

    public class InitResData
    {
        [JsonProperty("upload_key")]
        public string UploadKey { get; set; }

        [JsonProperty("fid")]
        public string FidId { get; set; }

        /// <summary>
        /// Besides fid, the reply can carry a separate recv_fid. Both are plain strings, and
        /// neither is checked against the other.
        /// </summary>
        [JsonProperty("recv_fid")]
        public string RecvFid { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("dir_id")]
        public string DirId { get; set; }

        [JsonProperty("ctime")]
        public string Ctime { get; set; }

        [JsonProperty("size")]
        public string Size { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}

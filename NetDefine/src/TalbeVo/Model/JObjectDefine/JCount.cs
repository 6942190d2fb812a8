using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TalbeVo.Model.JObjectDefine
{
    /// <summary>
    /// 消息的评论数and转发数
    /// </summary>
    public class JCount
    {
        /// <summary>
        /// id
        /// </summary>
        [JsonProperty("id")]
        public string Id { set; get; }

        /// <summary>
        /// 消息的评论数
        /// </summary>
        [JsonProperty("comments")]
        public string Comments { set; get; }

        /// <summary>
        ///消息的转发数
        /// </summary>
        [JsonProperty("rt")]
        public string Rt { set; get; }
    }
}

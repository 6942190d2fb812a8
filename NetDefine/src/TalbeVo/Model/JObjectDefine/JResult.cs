/*
 * Small Json.NET reply shapes: a boolean result flag, a mid string, and a short/long URL pair with
 * its type.
 */
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TalbeVo.Model.JObjectDefine
{
    public class JResult
    {
        /// <summary>
        /// A JSON null or non-boolean value here cannot convert to bool, so deserialization fails.
        /// </summary>
        [JsonProperty("result")]
        public bool ResultValue { get; set; }
    }

    public class JResMid
    {
        [JsonProperty("mid")]
        public string MidValue { get; set; }
    }

    ///<summary>
    ///长链短连接接口
    /// </summary>
    public class LToSUrl
    {
        [JsonProperty("url_short")]
        public string Url_short { set; get; }

        [JsonProperty("url_long")]
        public string Url_long { set; get; }

        [JsonProperty("type")]
        public string type { set; get; }
    }
}

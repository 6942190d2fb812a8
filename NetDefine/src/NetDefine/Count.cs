using System.Xml.Serialization;

namespace NetDefine
{
    /// <summary>
    /// count统计
    /// </summary>
    public class Count
    {
        /// <summary>
        /// Counts are kept as the raw element text, not parsed to numbers.
        /// </summary>
        [XmlElement("id")]
        public string Id { get; set; }

        /// <summary>
        /// 评论数
        /// </summary>
        [XmlElement("comments")]
        public string Comments { get; set; }

        /// <summary>
        /// 转发数
        /// </summary>
        [XmlElement("rt")]
        public string Rt { get; set; }
    }
}

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;


namespace TalbeVo.Model.JObjectDefine
{
    /// <summary>
    /// Only members marked JsonProperty are read or written, so IsNew never comes from JSON.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class JDirectMessage : JItemBase
    {
        ///创建时间
        [JsonProperty("created_at")]
        public string CreateAt { get; set; }

        ///文本类型的字段
        [JsonProperty("text")]
        public string Text { get; set; }

        ///消息发送者
        [JsonProperty("sender_id")]
        public string SenderId { get; set; }

        ///消息的接收者
        [JsonProperty("recipient_id")]
        public string RecipientId { get; set; }

        ///消息的发送者
        [JsonProperty("sender_screen_name")]
        public string SenderScreenName { get; set; }

        ///消息的接收者
        [JsonProperty("recipient_screen_name")]
        public string RecipientScreenName { get; set; }

        /// <summary> 发送者信息 </summary>
        [JsonProperty("sender")]
        public JUser Sender { get; set; }

        /// <summary> 接收者信息 </summary>
        [JsonProperty("recipient")]
        public JUser Recipient { get; set; }

        /// <summary> 私信唯一ID  </summary>
        [JsonProperty("mid")]
        public string Mid { get; set; }

        /// <summary>
        /// 是否未读，产品要求未读的要特殊显示
        /// </summary>
        private bool _isNew;

        /// <summary>
        /// Raises its change event so unread styling updates when a message is marked read.
        /// </summary>
        public bool IsNew
        {
            get
            {
                return _isNew;
            }
            set
            {
                _isNew = value;
                RaisePropertyChanged("IsNew");
            }
        }
    }
}

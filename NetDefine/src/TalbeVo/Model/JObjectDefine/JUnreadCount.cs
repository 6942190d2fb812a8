using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TalbeVo.Model.JObjectDefine
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class JUnreadCount
    {
        /// <summary>
        /// Counts at or above this show three leading digits and "..", e.g. 1000 gives "100.." and
        /// 23456 gives "234..".
        /// </summary>
        private const int maxCount = 1000;
        ///未读消息数量
        [JsonProperty("new_status")]
        public int NewStatus { get; set; }

        ///新粉丝数量
        [JsonProperty("followers")]
        public int Followers { get; set; }

        ///新私信数量
        [JsonProperty("dm")]
        public int Dm { get; set; }
        ///@。。。的数量
        [JsonProperty("mentions")]
        public int Mentions { get; set; }

        ///新评论数量
        [JsonProperty("comments")]
        public int Comments { get; set; }      

        public string DisplayFollowers
        {
            get
            {
                // A count of 1000 or more always has at least four digits, so Substring(0, 3)
                // cannot run past the end.
                if (Followers >= maxCount)
                {
                    return Followers.ToString().Substring(0, 3) + "..";
                }
                else
                {
                    return Followers.ToString();
                }

            }
        }
        public string DisplayDm
        {
            get
            {
                if (Dm >= maxCount)
                {
                    return Dm.ToString().Substring(0, 3) + "..";
                }
                else
                {
                    return Dm.ToString();
                }

            }
        }
        public string DisplayMentions
        {
            get
            {
                if (Mentions >= maxCount)
                {
                    return Mentions.ToString().Substring(0, 3) + "..";
                }
                else
                {
                    return Mentions.ToString();
                }

            }
        }
        public string DisplayComments
        {
            get
            {
                if (Comments >= maxCount)
                {
                    return Comments.ToString().Substring(0, 3) + "..";
                }
                else
                {
                    return Comments.ToString();
                }
            }
        }
    }
}

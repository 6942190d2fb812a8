/*
 * Declares Json.NET shapes for group and relationship replies: a group record with its creator, a
 * source/target pair describing how two users follow each other, and a single friends value. Every
 * class only mirrors JSON keys into properties and holds no logic. Any checks on these values are
 * left to callers.
 */
using System;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TalbeVo.Model.JObjectDefine
{
    /// <summary>
    /// Opt-in mode means only members marked with JsonProperty are read or written, so a new
    /// property without the attribute is silently skipped.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class CreateGroupRes
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("idstr")]
        public string idstr { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("full_name")]
        public string FullName { get; set; }

        [JsonProperty("slug")]
        public string Slug { get; set; }

        /// <summary>
        /// MemberCount is the only numeric field in this class, so a member_count that cannot
        /// convert to int makes deserialization throw.
        /// </summary>
        [JsonProperty("member_count")]
        public int MemberCount { get; set; }

        [JsonProperty("uri")]
        public string Uri { get; set; }

        [JsonProperty("mode")]
        public string Mode { get; set; }

        [JsonProperty("profile_image_url")]
        public string profile_image_url { get; set; }

        [JsonProperty("activity")]
        public string Activity { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        //列表创建者详细信息
        [JsonProperty("user")]
        public JUser User { get; set; }
    }
    
    /// <summary>
    /// This class has no opt-in attribute, so Json.NET's default rules apply and its public
    /// properties map even without JsonProperty.
    /// </summary>
    public class JRelationShip
    {
        [JsonProperty("source")]
        public JSourceUser Source { get; set; }

        [JsonProperty("target")]
        public JTargetUser Target { get; set; }
    }

    public class JSourceUser
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("screen_name")]
        public string ScreenName { get; set; }

        /// <summary>
        /// The follow flags are kept as strings, so callers compare text here rather than test a
        /// bool.
        /// </summary>
        [JsonProperty("following")]
        public string Following { get; set; }

        [JsonProperty("followed_by")]
        public string FollowedBy { get; set; }

        [JsonProperty("notifications_enabled")]
        public string NotificationsEnabled { get; set; }
    }

    public class JTargetUser
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("screen_name")]
        public string ScreenName { get; set; }

        [JsonProperty("following")]
        public string Following { get; set; }
        [JsonProperty("followed_by")]
        public string FollowedBy { get; set; }

        [JsonProperty("notifications_enabled")]
        public string NotificationsEnabled { get; set; }
    }

    public class JResFriends
    {
        /// <summary>
        /// The friends value is kept as raw text and is not parsed here.
        /// </summary>
        [JsonProperty("friends")]
        public string ResultValue { get; set; }
    }
}

/*
 * Maps a JSON "users" array into a list. The constructor starts the list empty, so a reply without
 * that key leaves an empty list rather than null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TalbeVo.Model.JObjectDefine
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class JAccount
    {
        [JsonProperty("users")]
        public List<JUserInfor> Users
        {
            get;
            set;
        }

        public JAccount()
        {
            Users = new List<JUserInfor>();
        }
    }
}

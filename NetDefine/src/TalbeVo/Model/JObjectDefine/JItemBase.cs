/*
 * Base for items read from JSON and data contracts, with change notification taken from
 * ObservableObject. Only members marked JsonProperty and DataMember are written, so IsFirst and
 * IsMore live only in memory.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace TalbeVo.Model.JObjectDefine
{
    [JsonObject(MemberSerialization.OptIn), DataContract]
    public class JItemBase : ObservableObject
    {
        /// <summary>
        /// IsNewFlag raises change notification on every set and is saved by both serializers.
        /// </summary>
        private bool _isNewFlag;
        [JsonProperty, DataMember]
        public bool IsNewFlag
        {
            get { return _isNewFlag; }
            set { _isNewFlag = value; RaisePropertyChanged("IsNewFlag"); }
        }
        
        /// <summary>
        /// Id is read from and written to the "id" key.
        /// </summary>
        [DataMember, JsonProperty("id")]
        public string Id { get; set; }
        bool _isFirst;
        public bool IsFirst
        {
            get { return _isFirst; }
            set { _isFirst = value; RaisePropertyChanged("IsFirst"); }
        }
        bool _isMore;
        public bool IsMore
        {
            get { return _isMore; }
            set { _isMore = value; RaisePropertyChanged("IsMore"); }
        }

        /// <summary>
        /// the current page in search status
        /// </summary>
        [JsonProperty("CurPage"), DataMember]
        public int CurPage { get; set; }

        /// <summary>
        /// CurPage and NextCursor keep their own names as keys; CurPage is 0 until set.
        /// </summary>
        [JsonProperty("NextCursor"), DataMember]
        public string NextCursor { get; set; }

    }
}

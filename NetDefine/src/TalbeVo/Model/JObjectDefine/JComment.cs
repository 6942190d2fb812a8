/*
 * Maps a comment from JSON with Newtonsoft.Json, where only the members marked JsonProperty are
 * read or written. Setting Source also extracts the link text into From, and CanDelete compares
 * the comment's and the status's authors with the current user id held by DataMgr.
 */
using System;
using Newtonsoft.Json;
using TalbeVo;
namespace TalbeVo.Model.JObjectDefine
{
    [JsonObjectAttribute(MemberSerialization = MemberSerialization.OptIn)]
    public class JComment : JItemBase
    {
        private string _source;
        [JsonPropertyAttribute("source")]
        public string Source
        {
            get
            {
                return this._source;
            }
            // From is set only here, so it changes only when Source is assigned.
            set
            {
                this._source = value;
                if (!string.IsNullOrEmpty(this.Source))
                {
                    // Takes the text between the first ">" and the next "</a>"; for <a
                    // href="u">Phone</a>, startIndex points at the ">" after the attribute,
                    // endIndex at "</a>", and From becomes "Phone".
                    int startIndex = this._source.IndexOf(">");
                    if (-1 != startIndex)
                    {
                        int endIndex = this._source.IndexOf("</a>", startIndex, Source.Length - startIndex);
                        // If no closing tag follows, From keeps its previous value; with no ">" at
                        // all, it is also left unchanged.
                        this.From = -1 != endIndex ? this._source.Substring(startIndex + 1, endIndex - startIndex - 1) : this.From;
                    }
                }
            }
        }

        /// <summary>
        /// Comment this one replies to, deserialized recursively as another JComment.
        /// </summary>
        [JsonPropertyAttribute("reply_comment")]
        public JComment RelyComment { get; set; }

        public string DisplayCreatedAt
        {
            get;
            private set;
        }
        private string _createdAt;
        [JsonPropertyAttribute("created_at")]
        public string CreatedAt
        {
            get
            {
                return this._createdAt;
            }
            set
            {
                this._createdAt = value;
            }
        }

        [JsonPropertyAttribute("text")]
        public string Text { get; set; }

        [JsonPropertyAttribute("user")]
        public JUser User { get; set; }

        [JsonPropertyAttribute("status")]
        public JStatus Status { get; set; }

        /// <summary>
        /// Not serialized because of the OptIn setting; recomputed on every read.
        /// </summary>
        public bool CanDelete
        {
            get
            {
                // True only when the current user wrote both the status and this comment; a
                // missing Status gives false.
                if (this.Status != null && this.Status.User.Id == DataMgr.getInstance().CurrentUserID && this.User.Id == DataMgr.getInstance().CurrentUserID)
                    return true;
                return false;
            }
        }

        public string From
        {
            get;
            private set;
        }
    }
}

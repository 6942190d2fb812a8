/*
 * Holds the JSON shapes for lists of users and for name suggestions. JUserInfo and JUserSearched
 * read the same three keys, one into a List and one into an array. JSuggestion adds a weakly held
 * profile bitmap with a default image, and a parenthesized remark for display.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;

namespace TalbeVo.Model.JObjectDefine
{
    using SinaBase;
    /// <summary>
    /// Cursors are ints here, while JItemBase keeps NextCursor as a string.
    /// </summary>
    public class JUserInfo
    {
        [JsonProperty("users")]
        public List<JUser> User{ get; set; }
        [JsonProperty("next_cursor")]
        public int NextCursor { get; set; }
        [JsonProperty("previous_cursor")]
        public int PreviousCursor { get; set; }
    }

    public class JUserSearched
    {
        [JsonProperty("users")]
        public JUser[] User { get; set; }
        [JsonProperty("next_cursor")]
        public int NextCursor { get; set; }
        [JsonProperty("previous_cursor")]
        public int PreviousCursor { get; set; }
    }
    public class JSuggestion : ObservableObject
    {
       
        [JsonProperty("uid")]
        public string uid { get; set; }
        [JsonProperty("nickname")]
        public string nickname { get; set; }
        [JsonProperty("remark")]
        public string _remark { get; set; }
        public string ProfileImage { get; set; }
        WeakReference<BitmapImage> bitmapImage;

        /// <summary>
        /// Same weak-reference pattern as JUser: the bitmap set through SetProfileImageSource is
        /// returned while alive; otherwise the getter returns the S_DefaultProfile resource.
        /// </summary>
        public System.Windows.Media.ImageSource ImageSource
        {
            get
            {
                if (bitmapImage == null)
                    bitmapImage = new WeakReference<System.Windows.Media.Imaging.BitmapImage>(null);
                if (bitmapImage.Target != null && bitmapImage.IsAlive)
                {
                    return bitmapImage.Target;
                }
                return System.Windows.Application.Current.Resources["S_DefaultProfile"] as System.Windows.Media.Imaging.BitmapImage;
            }
        }

        /// <summary>
        /// Raising ImageSource makes bound views read the getter again.
        /// </summary>
        public void SetProfileImageSource(System.Windows.Media.Imaging.BitmapImage img)
        {
            if (bitmapImage == null)
                bitmapImage = new WeakReference<System.Windows.Media.Imaging.BitmapImage>(null);
            bitmapImage.Target = img;
            RaisePropertyChanged("ImageSource");
        }

        /// <summary>
        /// Read-only display form of _remark: "" when null or empty, otherwise wrapped in
        /// parentheses, so a remark of abc reads "(abc)".
        /// </summary>
        public string Remark
        {
            get
            {
                if(string.IsNullOrEmpty(_remark))
                    return "";
                else
                    return "(" + _remark + ")";
            }
        }
    }
}

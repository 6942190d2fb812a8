using System;
using System.Text.RegularExpressions;

namespace NetDefine
{
    public class DraftItem
    {
        public CmdBase data;
        public string creatTime
        {
            set;
            get;
        }
        private string _text = "";
        /// <summary>
        /// Returns the draft cut to about 30 width units. Characters U+4E00 to U+9FA5, capitals, m
        /// and w count 2; everything else counts 1. Fifteen such CJK characters weigh exactly 30
        /// and come back whole; sixteen give the first 14 plus "...".
        /// </summary>
        public string text
        {
            set
            {
                this._text = value;
            }
            get
            {
                 Regex regex =
                    new Regex(@"[\u4e00-\u9fa5]", RegexOptions.IgnoreCase);
                int len = 0;
                int lastIndex=0;
                for (int i = 0; i < _text.Length; i++)
                {
                    if (regex.IsMatch(_text[i].ToString()))
                        len += 2;
                    else if (Char.IsUpper(_text[i]) || _text[i] == 'm' || _text[i] == 'w')
                        len += 2;
                    else
                        len += 1;
                    // lastIndex keeps the index of the last character that brought the total to 29
                    // or 30.
                    if (len == 29 || len == 30)
                        lastIndex = i;
                    
                }
                // A total of exactly 30 keeps everything up to lastIndex. Any other total above 28
                // cuts before lastIndex and appends "...".
                if (len == 30)
                    return _text.Substring(0, lastIndex + 1);
                else if( len > 28)
                    return _text.Substring(0, lastIndex) + "...";
                else
                return _text;
            }
        }
    }
}

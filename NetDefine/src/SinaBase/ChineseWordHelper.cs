using System;
using System.Text.RegularExpressions;

namespace SinaBase
{
    public static class ChineseWordHelper
    {
        static readonly Regex Wide = new Regex("[\\u4e00-\\u9fa5]");

        /// <summary>
        /// Cuts text to a display width: CJK ideographs, capitals, 'm' and 'w' count 2, other
        /// characters 1. Text within maxWidth comes back whole; longer text keeps the characters
        /// that fit in maxWidth less 2 and ends with "...".
        /// </summary>
        public static string GetString(string text, int maxWidth)
        {
            int width = 0;
            int cut = -1;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                width += (Wide.IsMatch(c.ToString()) || Char.IsUpper(c) || c == 'm' || c == 'w') ? 2 : 1;
                if (width > maxWidth - 2 && cut < 0)
                {
                    cut = i;
                }
                if (width > maxWidth)
                {
                    return text.Substring(0, cut) + "...";
                }
            }
            return text;
        }
    }
}

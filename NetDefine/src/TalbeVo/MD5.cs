/*
 * Hashes text (as UTF-8) or raw bytes with MD5 and returns the 16-byte digest as 32 lowercase hex
 * characters.
 */
using System.Security.Cryptography;
using System.Text;
using System.Linq;

namespace TalbeVo
{
    /// <summary>
    /// 常用的工具类
    /// </summary>
    public static class MD5
    {          
        public static string GetMd5String(string text)
        {
            var md = System.Security.Cryptography.MD5.Create();
            var data = Encoding.UTF8.GetBytes(text);
            var md5Data = md.ComputeHash(data);
            var sb = new StringBuilder();
            for (var i = 0; i < md5Data.Length; i++)
                sb.Append(md5Data[i].ToString("x2"));

            return sb.ToString();
        }

        public static string GetMd5String(byte[] data)
        {
            // Unlike the text overload, null or empty bytes give "" instead of the digest of an
            // empty input.
            if (data == null || data.Length == 0)
            {
                return "";
            }
            var md = System.Security.Cryptography.MD5.Create();
            var md5Data = md.ComputeHash(data);
            var sb = new StringBuilder();
            for (var i = 0; i < md5Data.Length; i++)
                sb.Append(md5Data[i].ToString("x2"));

            return sb.ToString();
        }
    }

}

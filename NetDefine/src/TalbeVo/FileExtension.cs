/*
 * Names image and archive formats by a numeric header signature, so a computed signature can be
 * compared against these members.
 */
namespace TalbeVo
{
    /// <summary>
    /// 文件头前两个字节的十进制值拼接，用以判断文件类型
    /// </summary>
    public enum FileExtension
    {
        JPG = 255216,
        GIF = 7173,
        PNG = 13780,
        SWF = 6787,
        RAR = 8297,
        ZIP = 8075,
        _7Z = 55122,
        VALIDFILE = 9999999
    }
}

/*
 * Keeps one shared, settable user-agent string, defaulting to a Windows Phone browser's.
 */
namespace TalbeVo
{
    public static class WeiboTool
    {
        public static string UserAgent { get; set; } = "Mozilla/4.0 (compatible; MSIE 7.0; Windows Phone OS 7.5)";
    }
}

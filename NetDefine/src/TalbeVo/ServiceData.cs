namespace TalbeVo
{
    /// <summary>
    /// The client's service credentials. The application sets them before its first request;
    /// none is known to the library itself.
    /// </summary>
    public static class ServiceData
    {
        public static string AppKey { get; set; } = "";
        public static string AppSecret { get; set; } = "";
        public static string ClientName { get; set; } = "";
        public static string MD5Key { get; set; } = "";
        public static string From { get; set; } = "";
        public static string WMValue { get; set; } = "";
        public static string RsaN { get; set; } = "";
        public static string RsaE { get; set; } = "10001";
    }
}

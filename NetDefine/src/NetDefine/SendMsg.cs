/*
 * Command holding _fuid, _fnick, _content and _fid, all empty strings by default.
 */
namespace NetDefine
{
    public class SendMsg : CmdBase
    {
        public string _fuid = "";
        public string _fnick = "";
        public string _content = "";
        public string _fid = "";
    }
}

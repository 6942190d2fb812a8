/*
 * Command carrying a single fID string, which is empty until set.
 */
namespace NetDefine
{
    public class WeiPanGetUrl : CmdBase
    {
        public string fID = "";
    }
}

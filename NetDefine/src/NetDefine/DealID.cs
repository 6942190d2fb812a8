/*
 * Command carrying a user id and a message id, both empty strings by default.
 */
namespace NetDefine
{
    public class DealID : CmdBase
    {
        public string _uid = "";
        public string _msgId = "";
    }
    
}

/*
 * Paged list command whose category, page and page size are text, empty by default.
 */
namespace NetDefine
{
    public class ListCmd : CmdBase
    {
        public string _cat = "";
        public string _page = "";
        public string _pagesize = "";
    }
}

/*
 * Command with a paging cursor, empty by default, and a list type that starts at 1 instead of the
 * int default of 0.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Browser;
using System.Xml.Serialization;
using SinaBase;
using NetDefine;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Net.Sockets;

namespace NetDefine
{
    public class GroupList : CmdBase
    {
        public string _cursor = "";
        public int _listType = 1;
    }
}

/*
 * Query command with a type string, empty by default, and an id array _ids that stays null until a
 * caller assigns it.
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
    public class QueryMid : CmdBase
    {
        public string _type = "";
        public string[] _ids;
    }
}

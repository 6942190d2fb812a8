/*
 * Command holding push settings: a uri, user id, switch value, and start and end times. All are
 * strings that start empty, never null.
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
    public class PushCmd : CmdBase
    {
        public string _uri = "";
        public string _userid = "";
        public string _switch = "";
        public string startTime = "";
        public string endTime = "";
    }
}

/*
 * Command holding a coordinate string _xy, empty by default, and _r1, which starts as "0".
 */
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Browser;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace NetDefine
{    
    public class GetMapImageInner : CmdBase
    {
        public string _xy = "";
        public string _r1 = "0";
    }
}

/*
 * Parameter bag for a map-image request, built on CmdBase. Each option, from center coordinates,
 * size and zoom to icons, lines, traffic and polygons, is held as text and starts as an empty
 * string rather than null.
 */
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Browser;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace NetDefine
{    
    public class GetMapImage : CmdBase
    {
        public string _centerCoordinates = "";
        public string _city = "";
        public string _coordinates = "";
        public string _names = "";
        public string _size = "";
        public string _imgFormat = "";
        public string _zoom = "";
        public string _px = "";
        public string _py = "";
        public string _icons = "";
        public string _font = "";
        public string _lines = "";
        public string _scale = "";
        public string _traffic = "";
        public string _polygons = "";
    }
}

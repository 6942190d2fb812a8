// Stand-in of Hammock's web types (WebMethod, WebParameter, WebParameterCollection) and PropertyChangedBase.
using System.Collections.Generic;
using System.ComponentModel;

namespace Hammock.Web
{
    /// <summary>
    /// Hammock's WebMethod also has Put, Head and Options; this stub has three.
    /// </summary>
    public enum WebMethod { Get, Post, Delete }

    public class WebParameter
    {
        public WebParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class WebParameterCollection : List<WebParameter>
    {
    }
}

namespace Hammock.Model
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
    }
}

namespace Hammock.Serialization { internal class NamespaceHolder { } }
namespace Hammock.Silverlight.Compat { internal class NamespaceHolder { } }

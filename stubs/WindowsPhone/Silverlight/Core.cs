// Stand-in of the Silverlight / Windows Phone 7.1 platform: only the members the program uses.
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility { Visible = 0, Collapsed = 1 }

    public class DependencyObject
    {
        public Dispatcher Dispatcher { get { return Deployment.Current.Dispatcher; } }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object v; return TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }
        public bool Contains(object key) { return ContainsKey(key); }
    }

    public class Application
    {
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; private set; }
        public Application() { Current = this; Resources = new ResourceDictionary(); }
    }

    public class Deployment : DependencyObject
    {
        static readonly Deployment current = new Deployment();
        readonly Dispatcher dispatcher = new Dispatcher();
        public static Deployment Current { get { return current; } }
        public new Dispatcher Dispatcher { get { return dispatcher; } }
    }
}

namespace System.Windows.Threading
{
    /// <summary>The one UI thread's queue: BeginInvoke posts, the host pumps it.</summary>
    public class Dispatcher
    {
        readonly Queue<Action> queue = new Queue<Action>();
        readonly object gate = new object();
        public int? ThreadId { get; set; }

        public bool CheckAccess() { return ThreadId == null || ThreadId == Environment.CurrentManagedThreadId; }

        public void BeginInvoke(Action a) { lock (gate) { queue.Enqueue(a); Monitor.PulseAll(gate); } }

        public void BeginInvoke(Delegate d, params object[] args) { BeginInvoke(() => d.DynamicInvoke(args)); }

        /// <summary>Runs what is queued now and what that queues, until the queue is empty; true if anything ran.</summary>
        public bool RunPending()
        {
            bool ran = false;
            while (true)
            {
                Action a;
                lock (gate) { if (queue.Count == 0) return ran; a = queue.Dequeue(); }
                a();
                ran = true;
            }
        }

        /// <summary>Waits up to the timeout for work to be queued.</summary>
        public bool WaitForWork(TimeSpan timeout)
        {
            lock (gate) { return queue.Count > 0 || Monitor.Wait(gate, timeout) && queue.Count > 0; }
        }
    }
}

namespace System.Windows.Media
{
    public class ImageSource : DependencyObject { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : System.Windows.Media.ImageSource { }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }
}

namespace System.Windows.Controls { internal class NamespaceHolder { } }
namespace System.Windows.Controls.Primitives { internal class NamespaceHolder { } }
namespace System.Windows.Ink { internal class NamespaceHolder { } }
namespace System.Windows.Browser { internal class NamespaceHolder { } }
namespace System.Windows.Messaging { internal class NamespaceHolder { } }
namespace System.Windows.Resources { internal class NamespaceHolder { } }
namespace System.Windows.Documents { internal class NamespaceHolder { } }
namespace Microsoft.Phone.Controls { internal class NamespaceHolder { } }

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        /// <summary>The device id is a fixed 20-byte value derived from the machine name.</summary>
        public static object GetValue(string propertyName)
        {
            if (propertyName != "DeviceUniqueId") return null;
            byte[] id = new byte[20];
            byte[] name = System.Text.Encoding.UTF8.GetBytes(System.Environment.MachineName);
            for (int i = 0; i < name.Length; i++) id[i % 20] ^= name[i];
            return id;
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType { None = 0, Ethernet = 6, Wireless80211 = 71, MobileBroadbandGsm = 145, MobileBroadbandCdma = 146 }

    public static class NetworkInterface
    {
        public static NetworkInterfaceType NetworkInterfaceType { get { return NetworkInterfaceType.Wireless80211; } }
        public static bool GetIsNetworkAvailable() { return true; }
    }
}

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlDecode(string s) { return s == null ? null : WebUtility.UrlDecode(s); }
        public static string UrlEncode(string s) { return s == null ? null : Uri.EscapeDataString(s); }
        public static string HtmlDecode(string s) { return WebUtility.HtmlDecode(s); }
    }
}

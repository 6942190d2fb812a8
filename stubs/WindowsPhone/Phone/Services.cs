// Stand-in of Microsoft.Phone.Notification, .Tasks, .Info, .Net.NetworkInformation and Microsoft.Xna.Framework.Game: push channels on loopback URIs, tasks and exit printed.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

namespace Microsoft.Phone.Notification
{
    public enum ChannelErrorType { Unknown = 0, ChannelOpenFailed = 1, PayloadFormatError = 2, MessageBadContent = 3, NotificationRateTooHigh = 4, PowerLevelChanged = 5 }

    public class NotificationChannelUriEventArgs : EventArgs
    {
        internal NotificationChannelUriEventArgs(Uri uri) { ChannelUri = uri; }
        public Uri ChannelUri { get; private set; }
    }

    public class NotificationChannelErrorEventArgs : EventArgs
    {
        public NotificationChannelErrorEventArgs(ChannelErrorType type, string message) { ErrorType = type; Message = message; }
        public ChannelErrorType ErrorType { get; private set; }
        public string Message { get; private set; }
        public int ErrorCode { get; set; }
        public int ErrorAdditionalData { get; set; }
    }

    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(IDictionary<string, string> collection) { Collection = collection; }
        public IDictionary<string, string> Collection { get; private set; }
    }

    public class HttpNotification
    {
        public Stream Body { get; set; }
        public IDictionary<string, string> Headers { get; set; }
    }

    public class HttpNotificationEventArgs : EventArgs
    {
        public HttpNotificationEventArgs(HttpNotification notification) { Notification = notification; }
        public HttpNotification Notification { get; private set; }
    }

    /// <summary>Open gives the channel a loopback URI (http://127.0.0.1/push/GUID) and raises ChannelUriUpdated through the UI queue. The host or tests deliver notifications with RaiseShellToast / RaiseHttpNotification.</summary>
    public class HttpNotificationChannel : IDisposable
    {
        static readonly Dictionary<string, HttpNotificationChannel> channels = new Dictionary<string, HttpNotificationChannel>();

        public HttpNotificationChannel(string channelName) { ChannelName = channelName; }
        public HttpNotificationChannel(string channelName, string serviceName) : this(channelName) { ServiceName = serviceName; }

        public string ChannelName { get; private set; }
        public string ServiceName { get; private set; }
        public Uri ChannelUri { get; private set; }
        public bool IsShellToastBound { get; private set; }
        public bool IsShellTileBound { get; private set; }

        public event EventHandler<NotificationChannelUriEventArgs> ChannelUriUpdated;
        public event EventHandler<NotificationChannelErrorEventArgs> ErrorOccurred;
        public event EventHandler<NotificationEventArgs> ShellToastNotificationReceived;
        public event EventHandler<HttpNotificationEventArgs> HttpNotificationReceived;

        /// <summary>The open channel of this name, or null.</summary>
        public static HttpNotificationChannel Find(string channelName)
        {
            lock (channels)
            {
                HttpNotificationChannel c;
                return channels.TryGetValue(channelName, out c) ? c : null;
            }
        }

        public void Open()
        {
            lock (channels)
            {
                if (channels.ContainsKey(ChannelName)) throw new InvalidOperationException("A channel named '" + ChannelName + "' is already open.");
                channels[ChannelName] = this;
            }
            ChannelUri = new Uri("http://127.0.0.1/push/" + Guid.NewGuid().ToString("N"));
            Uri uri = ChannelUri;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (ChannelUriUpdated != null) ChannelUriUpdated(this, new NotificationChannelUriEventArgs(uri));
            });
        }

        public void Close()
        {
            lock (channels) if (Find(ChannelName) == this) channels.Remove(ChannelName);
            ChannelUri = null;
        }

        /// <summary>
        /// Does nothing in this stub, whereas the phone's channel frees its resources here. A
        /// channel leaves the set that Find and Open consult only through Close.
        /// </summary>
        public void Dispose() { }

        public void BindToShellToast() { IsShellToastBound = true; }
        public void BindToShellTile() { IsShellTileBound = true; }
        /// <summary>
        /// The list of allowed image hosts is ignored here; the phone uses it to let tile updates
        /// fetch remote images from those hosts.
        /// </summary>
        public void BindToShellTile(Collection<Uri> baseUri) { IsShellTileBound = true; }
        public void UnbindToShellToast() { IsShellToastBound = false; }
        public void UnbindToShellTile() { IsShellTileBound = false; }

        /// <summary>For the host and the tests: a toast arrives while the app runs (raised through the UI queue).</summary>
        public void RaiseShellToast(IDictionary<string, string> collection)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (ShellToastNotificationReceived != null) ShellToastNotificationReceived(this, new NotificationEventArgs(collection));
            });
        }

        /// <summary>For the host and the tests: a raw notification arrives (raised through the UI queue).</summary>
        public void RaiseHttpNotification(byte[] body)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (HttpNotificationReceived != null) HttpNotificationReceived(this, new HttpNotificationEventArgs(new HttpNotification { Body = new MemoryStream(body), Headers = new Dictionary<string, string>() }));
            });
        }

        /// <summary>For the host and the tests: the push service reports an error (raised through the UI queue).</summary>
        public void RaiseError(ChannelErrorType type, string message)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (ErrorOccurred != null) ErrorOccurred(this, new NotificationChannelErrorEventArgs(type, message));
            });
        }

        internal static void ResetChannels() { lock (channels) channels.Clear(); }
    }
}

namespace Microsoft.Phone.Tasks
{
    public sealed class PhoneCallTask
    {
        public string PhoneNumber { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Only prints the number and name; the phone opens the dialer and asks the user to confirm
        /// the call.
        /// </summary>
        public void Show() { PhoneRuntime.Log("Task", "call " + PhoneNumber + " (" + DisplayName + ")"); }
    }

    public sealed class EmailComposeTask
    {
        public string To { get; set; }
        public string Cc { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Only prints; Cc is not shown and no compose screen opens, as it would on the phone.
        /// </summary>
        public void Show() { PhoneRuntime.Log("Task", "e-mail to " + To + " subject \"" + Subject + "\" body \"" + Body + "\""); }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        /// <summary>The device id is a fixed 20-byte value derived from the machine name.</summary>
        public static object GetValue(string propertyName)
        {
            // Only DeviceUniqueId is answered in this stub; other names the phone supports, such
            // as DeviceName, give null here.
            if (propertyName != "DeviceUniqueId") return null;
            byte[] id = new byte[20];
            byte[] name = System.Text.Encoding.UTF8.GetBytes(System.Environment.MachineName);
            // Byte i of the UTF-8 machine name is XORed into slot i % 20, so a 23-byte name folds
            // its last three bytes onto slots 0 to 2. Every app on one machine gets the same id.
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
        /// <summary>
        /// Fixed values: the stub always reports Wi-Fi and an available connection, whatever the
        /// machine's network, while the phone reports its actual state.
        /// </summary>
        public static NetworkInterfaceType NetworkInterfaceType { get { return NetworkInterfaceType.Wireless80211; } }
        public static bool GetIsNetworkAvailable() { return true; }
    }
}

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        /// <summary>Quits the app: prints, and sets PhoneRuntime.ExitRequested for the host.</summary>
        public void Exit()
        {
            PhoneRuntime.Log("Exit", "the app quits");
            PhoneRuntime.ExitRequested = true;
        }

        public void Dispose() { }
    }
}

using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using PhoneHost;
using Xunit;

// The program's singletons and its UI thread are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRIVITRO.Tests
{
    /// <summary>
    /// The phone as the host runs it, started once for all tests: the server stand-in, the app launched
    /// on MainPage, the isolated store in a folder of its own.
    /// </summary>
    public static class TestPhone
    {
        static bool started;

        /// <summary>Makes the calling thread the UI thread; starts and launches the program the first time.</summary>
        public static void Ensure()
        {
            PhoneRuntime.Install();
            if (started) return;
            started = true;
            IsolatedStoragePath.Root = Path.Combine(Path.GetTempPath(), "brivitro-tests-" + Guid.NewGuid().ToString("N"));
            Phone.Start();
            Phone.Launch();
        }

        /// <summary>
        /// Back to the start page the launch opened. A MainPage opened anew shows the column and live
        /// lists only if it is the first to load them, so tests use the launched one.
        /// </summary>
        public static MainPage Home()
        {
            Ensure();
            while (Phone.Frame.CanGoBack)
            {
                Phone.Frame.GoBack();
                Phone.Pump();
            }
            return (MainPage)Phone.Page;
        }

        /// <summary>Points the proxy at a port nobody listens on: every request fails as with no network.</summary>
        public static void CutNetwork()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port + "/");
        }

        /// <summary>Runs act with the network cut, then points the proxy at the server stand-in again.</summary>
        public static void Offline(Action act)
        {
            CutNetwork();
            try
            {
                act();
            }
            finally
            {
                Phone.Server.UseAsProxy();
            }
        }

        /// <summary>Sends one NetEngine request as a caller does and waits for the parsed reply; ok tells whether NetEngine reported success.</summary>
        public static object Request(NetDefine.ServiceType type, NetDefine.CmdBase cmd, out bool ok, NetDefine.DataType dataType = NetDefine.DataType.XML)
        {
            Ensure();
            TalbeVo.NetEngine engine = new TalbeVo.NetEngine();
            object result = null;
            bool success = false;
            System.Threading.ManualResetEvent done = new System.Threading.ManualResetEvent(false);
            engine.insideCallBack = (t, s, parsed, state) => { success = s; result = parsed; done.Set(); };
            Assert.True(engine.NetRequest(type, cmd, dataType));
            Assert.True(done.WaitOne(10000));
            ok = success;
            return result;
        }

        /// <summary>Opens a page the way a navigation does and pumps until it settled.</summary>
        public static void Open(string uri)
        {
            Phone.Frame.Navigate(new Uri(uri, UriKind.Relative));
            Phone.Pump();
        }
    }
}

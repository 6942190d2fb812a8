// Stand-in of the servers the program talks to (app server, picture and stream hosts, social sites), served as an HTTP proxy on 127.0.0.1.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Server
{
    public sealed class TileRegistration
    {
        public string Uri { get; set; }
        public string Name { get; set; }
        public string Key { get; set; }
        public string Type { get; set; }
    }

    public sealed class Reminder
    {
        public ulong EpgId { get; set; }
        public string LiveName { get; set; }
        public string ProgName { get; set; }
        public string PicUrl { get; set; }
        public string LocTime { get; set; }
        public string UtcTime { get; set; }
    }

    public sealed class SocialPost
    {
        public string Service { get; set; }
        public string User { get; set; }
        public string Text { get; set; }
        public DateTime Time { get; set; }
    }

    /// <summary>One HTTP request as received: the full target URL, headers and the body as text.</summary>
    sealed class Request
    {
        public string Method;
        public string Target;
        public Uri Url;
        public string Body = "";
        public byte[] Raw = new byte[0];
        /// <summary>The files of a multipart body by field name: file name and content.</summary>
        public Dictionary<string, KeyValuePair<string, byte[]>> Files { get { Param(""); return m_Files; } }
        private readonly Dictionary<string, KeyValuePair<string, byte[]>> m_Files = new Dictionary<string, KeyValuePair<string, byte[]>>();
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> m_Params;

        public string Header(string name)
        {
            string v;
            return Headers.TryGetValue(name, out v) ? v : "";
        }

        /// <summary>A query or form field; "" when absent.</summary>
        public string Param(string name)
        {
            if (m_Params == null)
            {
                m_Params = new Dictionary<string, string>();
                string form = Header("Content-Type");
                AddFields(Url.Query.TrimStart('?'));
                if (form == "" || form.Contains("urlencoded"))
                {
                    AddFields(Body);
                }
                else if (form.StartsWith("multipart/form-data"))
                {
                    AddParts(form.Substring(form.IndexOf("boundary=") + 9).Trim('"'));
                }
            }
            string v;
            return m_Params.TryGetValue(name, out v) ? v : "";
        }

        private void AddFields(string text)
        {
            foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string k = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                m_Params[k] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
        }

        /// <summary>Each part of a multipart body: a file into Files, a field into the parameters.</summary>
        private void AddParts(string boundary)
        {
            byte[] mark = Encoding.ASCII.GetBytes("--" + boundary);
            int at = IndexOf(Raw, mark, 0);
            while (at >= 0)
            {
                int start = at + mark.Length + 2;
                int next = IndexOf(Raw, mark, start);
                if (next < 0)
                {
                    break;
                }
                int head = IndexOf(Raw, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                string headers = Encoding.UTF8.GetString(Raw, start, head - start);
                byte[] content = Raw.Skip(head + 4).Take(next - 2 - head - 4).ToArray();
                string name = Regex.Match(headers, "name=\"([^\"]*)\"").Groups[1].Value;
                Match file = Regex.Match(headers, "filename=\"([^\"]*)\"");
                if (file.Success)
                {
                    m_Files[name] = new KeyValuePair<string, byte[]>(file.Groups[1].Value, content);
                }
                else
                {
                    m_Params[name] = Encoding.UTF8.GetString(content);
                }
                at = next;
            }
        }

        private static int IndexOf(byte[] data, byte[] what, int from)
        {
            for (int i = from; i <= data.Length - what.Length; i++)
            {
                int k = 0;
                while (k < what.Length && data[i + k] == what[k])
                {
                    k++;
                }
                if (k == what.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        public static Request Read(Stream s, string scheme)
        {
            string line = ReadLine(s);
            if (string.IsNullOrEmpty(line))
            {
                return null;
            }
            string[] first = line.Split(' ');
            var r = new Request { Method = first[0], Target = first[1] };
            while (!string.IsNullOrEmpty(line = ReadLine(s)))
            {
                int c = line.IndexOf(':');
                if (c > 0)
                {
                    // A repeated header keeps only its last value here, where HTTP lets a list
                    // header appear several times with all its values counting.
                    r.Headers[line.Substring(0, c).Trim()] = line.Substring(c + 1).Trim();
                }
            }
            if (r.Method == "CONNECT")
            {
                return r;
            }
            r.Url = r.Target.StartsWith("/") ? new Uri(scheme + "://" + r.Header("Host") + r.Target) : new Uri(r.Target);
            if (r.Header("Expect").Contains("100-continue"))
            {
                Write(s, "HTTP/1.1 100 Continue\r\n\r\n");
            }
            var body = new MemoryStream();
            // A body is read only by Content-Length. A body sent with chunked transfer coding is
            // left unread and Raw stays empty, unlike an HTTP/1.1 server, which must accept
            // chunked bodies.
            if (r.Header("Content-Length") != "")
            {
                Copy(s, body, int.Parse(r.Header("Content-Length")));
            }
            r.Raw = body.ToArray();
            r.Body = Encoding.UTF8.GetString(r.Raw);
            return r;
        }

        private static string ReadLine(Stream s)
        {
            var b = new List<byte>();
            int c;
            while ((c = s.ReadByte()) >= 0 && c != '\n')
            {
                b.Add((byte)c);
            }
            if (c < 0 && b.Count == 0)
            {
                return null;
            }
            return Encoding.UTF8.GetString(b.ToArray()).TrimEnd('\r');
        }

        private static void Copy(Stream s, Stream to, int n)
        {
            var buf = new byte[8192];
            while (n > 0)
            {
                int got = s.Read(buf, 0, Math.Min(n, buf.Length));
                if (got <= 0)
                {
                    throw new IOException("connection closed inside the body");
                }
                to.Write(buf, 0, got);
                n -= got;
            }
        }

        public static void Write(Stream s, string text)
        {
            byte[] b = Encoding.ASCII.GetBytes(text);
            s.Write(b, 0, b.Length);
            s.Flush();
        }
    }

    /// <summary>One HTTP answer.</summary>
    sealed class Reply
    {
        public int Status = 200;
        public string Type = "text/plain; charset=utf-8";
        public byte[] Body = new byte[0];
        /// <summary>Where a redirect (302) points, or null.</summary>
        public string Location;

        public static Reply Text(int status, string type, string text)
        {
            return new Reply { Status = status, Type = type, Body = Encoding.UTF8.GetBytes(text) };
        }

        public static Reply NotFound()
        {
            return Text(404, "text/plain; charset=utf-8", "not found");
        }

        public void Send(Stream s)
        {
            string reason = Status == 200 ? "OK" : Status == 302 ? "Found" : Status == 400 ? "Bad Request" : Status == 403 ? "Forbidden" : "Not Found";
            // Every answer closes the connection, and Serve reads one request per connection (one
            // more after CONNECT). An HTTP/1.1 client that would otherwise keep the connection
            // open has to reconnect for each request.
            Request.Write(s, "HTTP/1.1 " + Status + " " + reason + "\r\nContent-Type: " + Type + "\r\nContent-Length: " + Body.Length
                + (Location != null ? "\r\nLocation: " + Location : "") + "\r\nConnection: close\r\n\r\n");
            s.Write(Body, 0, Body.Length);
            s.Flush();
        }
    }

    public sealed partial class StandInServer : IDisposable
    {
        private TcpListener m_Listener;
        private readonly object m_Gate = new object();
        private readonly ConcurrentDictionary<string, X509Certificate2> m_Certs = new ConcurrentDictionary<string, X509Certificate2>();
        private readonly ConcurrentDictionary<string, bool> m_Thumbprints = new ConcurrentDictionary<string, bool>();

        public int Port { get; private set; }
        public Uri ProxyUri { get { return new Uri("http://127.0.0.1:" + Port + "/"); } }
        public Catalogue Catalogue { get; private set; }

        public IReadOnlyList<string> Feedback { get { lock (m_Gate) return m_Feedback.ToList(); } }
        public IReadOnlyList<TileRegistration> Tiles { get { lock (m_Gate) return m_Tiles.ToList(); } }
        public IReadOnlyList<SocialPost> Posts { get { lock (m_Gate) return m_Posts.ToList(); } }

        public IReadOnlyList<Reminder> RemindersFor(string channelUri)
        {
            lock (m_Gate)
            {
                List<Reminder> list;
                return m_Reminders.TryGetValue(channelUri ?? "", out list) ? list.ToList() : new List<Reminder>();
            }
        }

        /// <summary>The last reminder switch (openall or closeall) sent for the uri, or null.</summary>
        public string ReminderSwitch(string channelUri)
        {
            lock (m_Gate)
            {
                string v;
                return m_Switches.TryGetValue(channelUri ?? "", out v) ? v : null;
            }
        }

        /// <summary>Starts on the port (any free one for 0); with a state file, what it is told is kept there across runs.</summary>
        public static StandInServer Start(int port = 0, string stateFile = null)
        {
            var s = new StandInServer();
            string dir = Path.GetDirectoryName(typeof(StandInServer).Assembly.Location);
            s.Catalogue = Catalogue.Load(Path.Combine(dir, "catalogue.json"));
            s.LoadState(stateFile);
            s.m_Listener = new TcpListener(IPAddress.Loopback, port);
            s.m_Listener.Start();
            s.Port = ((IPEndPoint)s.m_Listener.LocalEndpoint).Port;
            new Thread(s.Accept) { IsBackground = true, Name = "StandInServer" }.Start();
            return s;
        }

        public void UseAsProxy()
        {
            WebRequest.DefaultWebProxy = new WebProxy(ProxyUri);
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) =>
                (cert != null && m_Thumbprints.ContainsKey(cert.GetCertHashString())) || errors == SslPolicyErrors.None;
        }

        public void Dispose()
        {
            m_Listener.Stop();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient c;
                try
                {
                    c = m_Listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient c)
        {
            using (c)
            {
                try
                {
                    Stream s = c.GetStream();
                    Request r = Request.Read(s, "http");
                    if (r != null && r.Method == "CONNECT")
                    {
                        string host = r.Target.Split(':')[0];
                        Request.Write(s, "HTTP/1.1 200 Connection Established\r\n\r\n");
                        var ssl = new SslStream(s);
                        ssl.AuthenticateAsServer(CertFor(host));
                        s = ssl;
                        r = Request.Read(s, "https");
                    }
                    if (r != null)
                    {
                        Reply reply = Dispatch(r);
                        SaveState();
                        reply.Send(s);
                    }
                    s.Dispose();
                }
                catch (Exception)
                {
                    // the client went away or spoke something else; nothing to answer
                }
            }
        }

        /// <summary>A self-signed certificate for the host, made once and remembered as one this server issued.</summary>
        private X509Certificate2 CertFor(string host)
        {
            return m_Certs.GetOrAdd(host, h =>
            {
                using (RSA key = RSA.Create(2048))
                {
                    var req = new CertificateRequest("CN=" + h, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    var san = new SubjectAlternativeNameBuilder();
                    san.AddDnsName(h);
                    req.CertificateExtensions.Add(san.Build());
                    req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                    using (X509Certificate2 made = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
                    {
                        X509Certificate2 cert = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
                        m_Thumbprints[cert.GetCertHashString()] = true;
                        return cert;
                    }
                }
            });
        }

        private Reply Dispatch(Request r)
        {
            switch (r.Url.Host)
            {
                case "203.0.113.10":
                    return App(r);
                case "api.t.sina.com.cn":
                    return Sina(r);
                case "api.weibo.com":
                    return r.Url.AbsolutePath == "/oauth2/access_token" ? SinaToken(r) : Push(r);
                case "api.weibo.cn":
                    return Inner(r);
                case "file.api.weibo.com":
                    return WeiPan(r);
                case "open.t.qq.com":
                    return Tencent(r);
                case "api.renren.com":
                case "graph.renren.com":
                    return Renren(r);
            }
            return Reply.NotFound();
        }
    }
}

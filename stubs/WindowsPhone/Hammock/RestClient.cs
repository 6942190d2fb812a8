// Stand-in of the Hammock REST client (RestClient, RestRequest, RestResponse), over System.Net.HttpWebRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Hammock.Authentication;
using Hammock.Authentication.Basic;
using Hammock.Authentication.OAuth;
using Hammock.Web;

namespace Hammock
{
    public delegate void RestCallback(RestRequest request, RestResponse response, object userState);

    public class FileProgressEventArgs : EventArgs
    {
        public string FileName { get; set; }
        public long BytesWritten { get; set; }
        public long TotalBytes { get; set; }
    }

    public class RestRequest
    {
        internal readonly List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();
        internal readonly List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        internal readonly List<Func<FilePart>> Files = new List<Func<FilePart>>();

        public RestRequest()
        {
            Method = WebMethod.Get;
            Encoding = Encoding.UTF8;
            Parameters = new WebParameterCollection();
        }

        public string Path { get; set; }
        public WebMethod Method { get; set; }
        public IWebCredentials Credentials { get; set; }
        public DecompressionMethods DecompressionMethods { get; set; }
        public Encoding Encoding { get; set; }
        public string UserAgent { get; set; }
        public WebParameterCollection Parameters { get; private set; }

        public void AddHeader(string name, string value)
        {
            Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public void AddParameter(string name, string value)
        {
            Parameters.Add(new WebParameter(name, value));
        }

        public void AddField(string name, string value)
        {
            Fields.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>The file is read from the application's isolated store when the request is sent.</summary>
        public void AddFile(string name, string fileName, string filePath, string contentType)
        {
            Files.Add(() =>
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                using (Stream s = store.OpenFile(filePath, FileMode.Open, FileAccess.Read))
                {
                    return new FilePart(name, fileName, contentType, ReadAll(s));
                }
            });
        }

        /// <summary>The stream is read from its current position when the request is sent.</summary>
        public void AddFile(string name, string fileName, Stream stream, string contentType = "application/octet-stream")
        {
            Files.Add(() => new FilePart(name, fileName, contentType, ReadAll(stream)));
        }

        private static byte[] ReadAll(Stream s)
        {
            MemoryStream m = new MemoryStream();
            s.CopyTo(m);
            return m.ToArray();
        }
    }

    internal class FilePart
    {
        public string Name, FileName, ContentType;
        public byte[] Data;
        public FilePart(string name, string fileName, string contentType, byte[] data)
        {
            Name = name; FileName = fileName; ContentType = contentType; Data = data;
        }
    }

    public class RestResponse : IDisposable
    {
        private byte[] body = new byte[0];
        private Encoding encoding = Encoding.UTF8;

        public HttpStatusCode StatusCode { get; internal set; }
        public bool TimedOut { get; internal set; }
        /// <summary>Set when the server answered with an error status (the body is still in Content).</summary>
        public Exception InnerException { get; internal set; }
        /// <summary>Set when no answer came at all (no connection, timeout, stopped).</summary>
        public Exception UnKnowException { get; internal set; }

        public string Content { get { return encoding.GetString(body); } }
        /// <summary>A new stream over the body on every read.</summary>
        public Stream ContentStream { get { return new MemoryStream(body, false); } }

        internal void SetBody(byte[] data, Encoding enc)
        {
            body = data;
            encoding = enc;
        }

        public void Dispose()
        {
        }
    }

    public class RestClient
    {
        private HttpWebRequest current;
        private volatile bool stopped;

        public string Authority { get; set; }
        public IWebCredentials Credentials { get; set; }
        /// <summary>
        /// Never read in this stub, which always sends through HttpWebRequest; in Hammock on
        /// Silverlight this flag selects the client HTTP stack instead of the browser one.
        /// </summary>
        public bool HasElevatedPermissions { get; set; }
        public event EventHandler<FileProgressEventArgs> FileProgress;

        /// <summary>Sends on a worker thread and calls back there, as on the phone; in flight until the callback returned.</summary>
        public IAsyncResult BeginRequest(RestRequest request, RestCallback callback)
        {
            System.Windows.PhoneRuntime.WorkStarted();
            return Task.Run(() =>
            {
                try
                {
                    RestResponse response = Send(request);
                    if (callback != null)
                    {
                        callback(request, response, null);
                    }
                }
                finally
                {
                    System.Windows.PhoneRuntime.WorkCompleted();
                }
            });
        }

        /// <summary>From now on this client sends nothing: an aborted request is answered as one that got no answer.</summary>
        public void StopRequest()
        {
            stopped = true;
            HttpWebRequest r = current;
            if (r != null)
            {
                r.Abort();
            }
        }

        private RestResponse Send(RestRequest request)
        {
            RestResponse response = new RestResponse();
            Encoding enc = request.Encoding ?? Encoding.UTF8;
            try
            {
                string method = request.Method.ToString().ToUpperInvariant();
                List<FilePart> files = new List<FilePart>();
                foreach (Func<FilePart> f in request.Files)
                {
                    files.Add(f());
                }
                bool hasBody = request.Method == WebMethod.Post;

                List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
                foreach (WebParameter p in request.Parameters)
                {
                    pairs.Add(new KeyValuePair<string, string>(p.Name, p.Value));
                }
                pairs.AddRange(request.Fields);
                IWebCredentials credentials = request.Credentials ?? Credentials;
                OAuthCredentials oauth = credentials as OAuthCredentials;
                if (oauth != null)
                {
                    pairs.AddRange(oauth.GetExtraParameters());
                }

                string path = request.Path ?? "";
                string query = "";
                int q = path.IndexOf('?');
                if (q >= 0)
                {
                    query = path.Substring(q + 1);
                    path = path.Substring(0, q);
                }
                string baseUrl = (Authority ?? "").TrimEnd('/') + (path.Length > 0 && path[0] != '/' ? "/" : "") + path;

                if (!hasBody && pairs.Count > 0)
                {
                    query = query + (query.Length > 0 ? "&" : "") + FormEncode(pairs);
                }
                string url = baseUrl + (query.Length > 0 ? "?" + query : "");

                HttpWebRequest web = (HttpWebRequest)WebRequest.Create(url);
                current = web;
                if (stopped)
                {
                    web.Abort();
                }
                web.Method = method;
                web.AutomaticDecompression = request.DecompressionMethods;
                if (request.UserAgent != null)
                {
                    web.UserAgent = request.UserAgent;
                }
                foreach (KeyValuePair<string, string> h in request.Headers)
                {
                    web.Headers[h.Key] = h.Value;
                }

                if (oauth != null)
                {
                    // Signed: the query string and, for a url-encoded body, the body parameters.
                    List<KeyValuePair<string, string>> signed = ParseQuery(query);
                    if (hasBody && files.Count == 0)
                    {
                        signed.AddRange(pairs);
                    }
                    web.Headers["Authorization"] = oauth.GetAuthorizationHeader(method, baseUrl, signed);
                }
                else if (credentials is BasicAuthCredentials)
                {
                    BasicAuthCredentials basic = (BasicAuthCredentials)credentials;
                    if (!string.IsNullOrEmpty(basic.Username))
                    {
                        web.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(basic.Username + ":" + basic.Password));
                    }
                }

                if (hasBody && files.Count == 0)
                {
                    byte[] data = enc.GetBytes(FormEncode(pairs));
                    web.ContentType = "application/x-www-form-urlencoded";
                    using (Stream s = web.GetRequestStream())
                    {
                        s.Write(data, 0, data.Length);
                    }
                }
                else if (hasBody)
                {
                    WriteMultipart(web, pairs, files, enc);
                }

                // The waiting GetResponse does not heed Abort; the task does, also for a body written before it.
                using (HttpWebResponse r = (HttpWebResponse)web.GetResponseAsync().GetAwaiter().GetResult())
                {
                    Fill(response, r, enc);
                }
            }
            catch (WebException e)
            {
                HttpWebResponse r = e.Response as HttpWebResponse;
                if (r != null)
                {
                    response.InnerException = e;
                    Fill(response, r, enc);
                    r.Dispose();
                }
                else
                {
                    response.UnKnowException = e;
                    response.TimedOut = e.Status == WebExceptionStatus.Timeout;
                }
            }
            catch (Exception e)
            {
                response.UnKnowException = e;
            }
            finally
            {
                current = null;
            }
            return response;
        }

        private void WriteMultipart(HttpWebRequest web, List<KeyValuePair<string, string>> pairs, List<FilePart> files, Encoding enc)
        {
            string boundary = "-------------------------" + Guid.NewGuid().ToString("N");
            web.ContentType = "multipart/form-data; boundary=" + boundary;
            using (Stream s = web.GetRequestStream())
            {
                foreach (KeyValuePair<string, string> p in pairs)
                {
                    Write(s, enc, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + p.Key + "\"\r\n\r\n" + p.Value + "\r\n");
                }
                foreach (FilePart f in files)
                {
                    Write(s, enc, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Name + "\"; filename=\"" + f.FileName
                        + "\"\r\nContent-Type: " + f.ContentType + "\r\n\r\n");
                    int written = 0;
                    while (written < f.Data.Length && !stopped)
                    {
                        int n = Math.Min(8192, f.Data.Length - written);
                        s.Write(f.Data, written, n);
                        written += n;
                        EventHandler<FileProgressEventArgs> progress = FileProgress;
                        if (progress != null)
                        {
                            progress(this, new FileProgressEventArgs { FileName = f.FileName, BytesWritten = written, TotalBytes = f.Data.Length });
                        }
                    }
                    Write(s, enc, "\r\n");
                }
                Write(s, enc, "--" + boundary + "--\r\n");
            }
        }

        private static void Write(Stream s, Encoding enc, string text)
        {
            byte[] b = enc.GetBytes(text);
            s.Write(b, 0, b.Length);
        }

        private static void Fill(RestResponse response, HttpWebResponse r, Encoding enc)
        {
            response.StatusCode = r.StatusCode;
            MemoryStream m = new MemoryStream();
            using (Stream s = r.GetResponseStream())
            {
                s.CopyTo(m);
            }
            Encoding bodyEnc = enc;
            try
            {
                if (!string.IsNullOrEmpty(r.CharacterSet))
                {
                    bodyEnc = Encoding.GetEncoding(r.CharacterSet);
                }
            }
            catch (ArgumentException)
            {
            }
            response.SetBody(m.ToArray(), bodyEnc);
        }

        internal static string FormEncode(List<KeyValuePair<string, string>> pairs)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> p in pairs)
            {
                if (sb.Length > 0)
                {
                    sb.Append('&');
                }
                sb.Append(Uri.EscapeDataString(p.Key ?? "")).Append('=').Append(Uri.EscapeDataString(p.Value ?? ""));
            }
            return sb.ToString();
        }

        private static List<KeyValuePair<string, string>> ParseQuery(string query)
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            foreach (string part in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string k = eq < 0 ? part : part.Substring(0, eq);
                string v = eq < 0 ? "" : part.Substring(eq + 1);
                list.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(k), Uri.UnescapeDataString(v)));
            }
            return list;
        }
    }
}

/*
 * Runs an ASP.NET application outside IIS. Main creates an application domain for the web folder
 * with an AppHost inside it, then accepts loopback HTTP requests with HttpListener and hands each
 * one to a thread-pool thread. Serve buffers the request body and flattens the headers into
 * alternating name and value strings, then calls across the domain boundary into AppHost.Process.
 * Process wraps that data in a ListenerWorkerRequest, runs it through HttpRuntime and blocks until
 * EndOfRequest signals Done. The HostResponse that the worker request filled is serializable, so
 * it is copied back for Serve to write out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Welbeza.Host
{
    /// <summary>Serves the web application folder on 127.0.0.1:port. Usage: Welbeza.Host.exe [port] [webFolder]</summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // A port argument that is not a number makes int.Parse throw a FormatException before
            // anything is served.
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            // The application folder ends with a separator, so the application's BaseDirectory does too.
            string str_WebDir = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..")).TrimEnd('/') + "/";
            // The returned AppHost is a remoting proxy, so every Process call marshals its
            // arguments into the web application's domain.
            AppHost objHost = (AppHost)ApplicationHost.CreateApplicationHost(typeof(AppHost), "/", str_WebDir);
            HttpListener objListener = new HttpListener();
            objListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            objListener.Start();
            Console.WriteLine("Serving " + str_WebDir + " on http://127.0.0.1:" + port + "/");
            // The loop never exits. GetContext blocks until the next request arrives, and requests
            // are then processed concurrently.
            while (true)
            {
                HttpListenerContext objContext = objListener.GetContext();
                // objContext is declared inside the loop, so each queued delegate captures its own
                // request.
                ThreadPool.QueueUserWorkItem(delegate { Serve(objHost, objContext); });
            }
        }

        private static void Serve(AppHost objHost, HttpListenerContext objContext)
        {
            try
            {
                HttpListenerRequest objRequest = objContext.Request;
                MemoryStream objBody = new MemoryStream();
                // The whole body is read here because ListenerWorkerRequest reports the entire
                // entity body as preloaded.
                objRequest.InputStream.CopyTo(objBody);
                List<string> lstHeaders = new List<string>();
                // Headers go over as a flat string array, for example [Host, h, Accept, a]. The
                // collection indexer joins repeated values of one name with commas.
                foreach (string str_Name in objRequest.Headers.AllKeys)
                {
                    lstHeaders.Add(str_Name);
                    lstHeaders.Add(objRequest.Headers[str_Name]);
                }
                // The query is passed without its '?', so "?a=1" becomes "a=1" and an absent query
                // stays "".
                HostResponse objResult = objHost.Process(objRequest.HttpMethod, objRequest.Url.AbsolutePath, objRequest.Url.Query.TrimStart('?'),
                    lstHeaders.ToArray(), objBody.ToArray(), objRequest.RemoteEndPoint.Address.ToString(), objRequest.LocalEndPoint.Port);
                HttpListenerResponse objResponse = objContext.Response;
                objResponse.StatusCode = objResult.Status;
                // The i + 1 bound stops an odd trailing name that has no value from being read.
                for (int i = 0; i + 1 < objResult.Headers.Count; i += 2)
                {
                    // The length is taken from the buffered body through ContentLength64 instead.
                    if (string.Equals(objResult.Headers[i], "Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                    objResponse.AddHeader(objResult.Headers[i], objResult.Headers[i + 1]);
                }
                objResponse.ContentLength64 = objResult.Body.Length;
                objResponse.OutputStream.Write(objResult.Body, 0, objResult.Body.Length);
                objResponse.Close();
            }
            catch (Exception ex)
            {
                // A failure is logged and a 500 is attempted. A second failure while doing that is
                // swallowed, so the worker thread does not crash.
                Console.Error.WriteLine(ex);
                try { objContext.Response.StatusCode = 500; objContext.Response.Close(); } catch { }
            }
        }
    }

    /// <summary>What the application domain answers: status, headers (name, value pairs) and body.</summary>
    [Serializable]
    public class HostResponse
    {
        /// <summary>
        /// These defaults are what Serve sends when the runtime never sets a status or writes a
        /// body.
        /// </summary>
        public int Status = 200;
        public List<string> Headers = new List<string>();
        public byte[] Body = new byte[0];
    }

    /// <summary>Lives in the web application's domain and runs each request through HttpRuntime.</summary>
    public class AppHost : MarshalByRefObject
    {
        /// <summary>
        /// A null lease never expires, so the proxy held by Main keeps working however long the
        /// host sits idle.
        /// </summary>
        public override object InitializeLifetimeService() { return null; }

        public HostResponse Process(string verb, string path, string query, string[] headers, byte[] body, string remoteAddress, int localPort)
        {
            ListenerWorkerRequest objRequest = new ListenerWorkerRequest(verb, path, query, headers, body, remoteAddress, localPort);
            HttpRuntime.ProcessRequest(objRequest);
            // HttpRuntime may finish the request on another thread, so Response is read only after
            // EndOfRequest has set Done.
            objRequest.Done.WaitOne();
            return objRequest.Response;
        }
    }

    /// <summary>An HttpWorkerRequest over a request read off the listener.</summary>
    public class ListenerWorkerRequest : SimpleWorkerRequest
    {
        private readonly string m_Verb, m_Path, m_Query, m_RemoteAddress;
        private readonly string[] m_Headers;
        private readonly byte[] m_Body;
        private readonly int m_LocalPort;
        /// <summary>
        /// The body is collected here until EndOfRequest copies it into Response.Body.
        /// </summary>
        private readonly MemoryStream m_Output = new MemoryStream();
        public readonly HostResponse Response = new HostResponse();
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        /// <summary>
        /// Output goes through the Send overrides, so the base class receives TextWriter.Null as
        /// its writer.
        /// </summary>
        public ListenerWorkerRequest(string verb, string path, string query, string[] headers, byte[] body, string remoteAddress, int localPort)
            : base(path.TrimStart('/'), query, TextWriter.Null)
        {
            m_Verb = verb; m_Path = path; m_Query = query; m_Headers = headers; m_Body = body;
            m_RemoteAddress = remoteAddress; m_LocalPort = localPort;
        }

        public override string GetHttpVerbName() { return m_Verb; }
        public override string GetUriPath() { return m_Path; }
        // The whole path is the file path (SimpleWorkerRequest would keep only its first segment).
        public override string GetFilePath() { return m_Path; }
        public override string GetPathInfo() { return ""; }
        /// <summary>
        /// The leading '/' is trimmed because Path.Combine returns a rooted second argument
        /// unchanged. For example, "/Widgets/a.ascx" resolves under AppDomainAppPath.
        /// </summary>
        public override string GetFilePathTranslated() { return Path.Combine(HttpRuntime.AppDomainAppPath, m_Path.TrimStart('/')); }
        /// <summary>
        /// For example, path "/x.aspx" with query "a=1" gives "/x.aspx?a=1".
        /// </summary>
        public override string GetRawUrl() { return m_Query.Length > 0 ? m_Path + "?" + m_Query : m_Path; }
        public override string GetRemoteAddress() { return m_RemoteAddress; }
        public override string GetLocalAddress() { return "127.0.0.1"; }
        public override int GetLocalPort() { return m_LocalPort; }
        public override byte[] GetPreloadedEntityBody() { return m_Body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        /// <summary>
        /// Nothing is left to read, because the body was handed over in full by
        /// GetPreloadedEntityBody.
        /// </summary>
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        /// <summary>
        /// Matches the name case-insensitively and returns the first match, or null when the header
        /// is absent.
        /// </summary>
        private string Header(string name)
        {
            for (int i = 0; i + 1 < m_Headers.Length; i += 2)
                if (string.Equals(m_Headers[i], name, StringComparison.OrdinalIgnoreCase)) return m_Headers[i + 1];
            return null;
        }

        public override string GetKnownRequestHeader(int index) { return Header(GetKnownRequestHeaderName(index)); }
        public override string GetUnknownRequestHeader(string name) { return Header(name); }
        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> lstUnknown = new List<string[]>();
            for (int i = 0; i + 1 < m_Headers.Length; i += 2)
                if (GetKnownRequestHeaderIndex(m_Headers[i]) < 0) lstUnknown.Add(new string[] { m_Headers[i], m_Headers[i + 1] });
            return lstUnknown.ToArray();
        }

        /// <summary>
        /// The description is dropped, and only the code reaches the HttpListener response.
        /// </summary>
        public override void SendStatus(int statusCode, string statusDescription) { Response.Status = statusCode; }
        /// <summary>
        /// Known headers are stored by name in the same list as unknown ones, so Serve copies both
        /// the same way.
        /// </summary>
        public override void SendKnownResponseHeader(int index, string value) { SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value); }
        public override void SendUnknownResponseHeader(string name, string value) { Response.Headers.Add(name); Response.Headers.Add(value); }
        public override void SendResponseFromMemory(byte[] data, int length) { m_Output.Write(data, 0, length); }
        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream objFile = File.OpenRead(filename))
            {
                // A negative length means up to the end of the file. For example, a 1000-byte file
                // read from offset 200 gives 800 bytes.
                if (length < 0) length = objFile.Length - offset;
                byte[] arrData = new byte[length];
                objFile.Seek(offset, SeekOrigin.Begin);
                objFile.Read(arrData, 0, (int)length);
                m_Output.Write(arrData, 0, arrData.Length);
            }
        }
        public override void SendResponseFromFile(IntPtr handle, long offset, long length) { }
        public override void FlushResponse(bool finalFlush) { }
        /// <summary>
        /// Body must be assigned before Set, otherwise Process could return while Body still holds
        /// its empty default.
        /// </summary>
        public override void EndOfRequest() { Response.Body = m_Output.ToArray(); Done.Set(); }
    }
}

/*
 * Runs the web host as a child process for the "web" test collection and gives tests plain HTTP
 * helpers over it. The constructor picks a free loopback port, starts the host under mono and
 * polls until the port accepts connections. Get and Post send requests to BaseUrl with the
 * optional Cookie, and PostBack rebuilds a page's form before handing it to Post. Dispose kills
 * the process when xUnit ends the collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>Starts the web host (host/ serving web/) on a free 127.0.0.1 port, as the README starts it.
    /// The checkout is found above the test assembly, or named by WELBEZA_ROOT.</summary>
    public class WebHost : IDisposable
    {
        private readonly Process m_Process;
        public readonly string BaseUrl;
        /// <summary>A Cookie header sent with each request while set.</summary>
        public string Cookie;

        public static string RepoRoot
        {
            get
            {
                // TrimEnd('/') is needed because Path.GetDirectoryName("/a/b/") returns "/a/b",
                // which would make the loop repeat the same directory forever.
                string str_Dir = Environment.GetEnvironmentVariable("WELBEZA_ROOT") ?? AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(str_Dir, "Welbeza.sln"))) str_Dir = Path.GetDirectoryName(str_Dir.TrimEnd('/'));
                return str_Dir;
            }
        }

        public WebHost()
        {
            // Port 0 lets the operating system choose a free port. The listener is stopped before
            // the host starts, so the host can bind that port itself.
            TcpListener objFree = new TcpListener(IPAddress.Loopback, 0);
            objFree.Start();
            int port = ((IPEndPoint)objFree.LocalEndpoint).Port;
            objFree.Stop();
            string str_Web = Path.Combine(RepoRoot, "web");
            // The arguments are the host executable, the port and the web directory, each path
            // quoted so spaces survive.
            ProcessStartInfo objStart = new ProcessStartInfo("mono", "\"" + Path.Combine(str_Web, "bin", "Welbeza.Host.exe") + "\" " + port + " \"" + str_Web + "\"");
            // UseShellExecute must be false for EnvironmentVariables to apply to the child.
            objStart.UseShellExecute = false;
            // Makes Mono resolve file paths regardless of case.
            objStart.EnvironmentVariables["MONO_IOMAP"] = "all";
            m_Process = Process.Start(objStart);
            BaseUrl = "http://127.0.0.1:" + port + "/";
            // Polls up to 100 times at 200 ms, about 20 seconds. If the host never answers, the
            // constructor still returns, and the first request fails instead.
            for (int i = 0; i < 100; i++)
            {
                // The break leaves the loop once a connection succeeds; the using block closes the
                // probe connection first.
                try { using (TcpClient objClient = new TcpClient("127.0.0.1", port)) break; }
                catch (SocketException) { Thread.Sleep(200); }
            }
        }

        public string Get(string str_Path)
        {
            using (WebClient objClient = new WebClient())
            {
                // A new WebClient is used per call, so cookies returned by the server are not
                // kept; only Cookie is sent.
                if (Cookie != null) objClient.Headers[HttpRequestHeader.Cookie] = Cookie;
                return objClient.DownloadString(BaseUrl + str_Path);
            }
        }

        public string Post(string str_Path, IDictionary<string, string> dctFields)
        {
            StringBuilder sbBody = new StringBuilder();
            foreach (KeyValuePair<string, string> objField in dctFields)
                sbBody.Append(Uri.EscapeDataString(objField.Key)).Append('=').Append(Uri.EscapeDataString(objField.Value ?? "")).Append('&');
            using (WebClient objClient = new WebClient())
            {
                objClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                if (Cookie != null) objClient.Headers[HttpRequestHeader.Cookie] = Cookie;
                return objClient.UploadString(BaseUrl + str_Path, sbBody.ToString());
            }
        }

        /// <summary>Posts a page back as a browser does: its hidden and text fields plus the given fields (e.g. the button pressed).</summary>
        public string PostBack(string str_Path, string str_Page, IDictionary<string, string> dctFields)
        {
            Dictionary<string, string> dctAll = new Dictionary<string, string>();
            // Only named hidden, text and password inputs are kept, so checkboxes and submit
            // buttons are dropped. Attributes must use double quotes, and values are HTML-decoded
            // because the page encodes them.
            foreach (Match objInput in Regex.Matches(str_Page, "<input [^>]*>"))
            {
                string str_Type = Regex.Match(objInput.Value, "type=\"([^\"]*)\"").Groups[1].Value;
                Match objName = Regex.Match(objInput.Value, "name=\"([^\"]*)\"");
                if (objName.Success && (str_Type == "hidden" || str_Type == "text" || str_Type == "password"))
                    dctAll[objName.Groups[1].Value] = WebUtility.HtmlDecode(Regex.Match(objInput.Value, "value=\"([^\"]*)\"").Groups[1].Value);
            }
            // Given fields go in last, so they override values of the same name scraped from the
            // page.
            foreach (KeyValuePair<string, string> objField in dctFields) dctAll[objField.Key] = objField.Value;
            return Post(str_Path, dctAll);
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited, and that
            // case is ignored.
            try { m_Process.Kill(); } catch (InvalidOperationException) { }
        }
    }

    /// <summary>
    /// Binds the "web" collection name to a single WebHost shared by every test class that declares
    /// it.
    /// </summary>
    [CollectionDefinition("web")]
    public class WebCollection : ICollectionFixture<WebHost> { }
}

/*
 * Runs ASP.NET requests in-process so tests can post multipart uploads to UploadHandler and render
 * a page of AlraZo controls without a web server. PostedRequest extends SimpleWorkerRequest to
 * hand ASP.NET a whole request body and its Content-Type and Content-Length headers, and
 * PostToUploadHandler builds that body from name/content pairs and captures what the handler
 * writes. UploadPageRunner is created through ApplicationHost in a separate application domain
 * rooted at an UploadWeb folder, so Create must copy the test DLLs into that folder's bin first.
 * Render and Post then run inside that domain and hand back the captured output as plain strings.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Welbeza.CustomControls;

namespace Welbeza.Tests.Upload
{
    /// <summary>A request with a given query, content type and body, run in an ASP.NET application domain (UploadPageRunner).</summary>
    public class PostedRequest : SimpleWorkerRequest
    {
        /// <summary>
        /// Request body bytes; null makes the request a GET with no body and no Content-Length
        /// header.
        /// </summary>
        private readonly byte[] m_Body;
        private readonly string m_ContentType;

        /// <summary>
        /// Page and query go to the SimpleWorkerRequest base, and output receives everything the
        /// response writes.
        /// </summary>
        public PostedRequest(string page, string query, TextWriter output, string contentType, byte[] body)
            : base(page, query, output)
        {
            m_ContentType = contentType;
            m_Body = body;
        }

        public override string GetHttpVerbName() { return m_Body == null ? "GET" : "POST"; }
        /// <summary>
        /// The entire body is given as preloaded, so ReadEntityBody reports no further bytes and
        /// ASP.NET reads the form only from this array.
        /// </summary>
        public override byte[] GetPreloadedEntityBody() { return m_Body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }
        public override string GetKnownRequestHeader(int index)
        {
            // Only these two headers are answered; Content-Length is the byte count of the encoded
            // body, so a 42-byte body gives "42".
            if (index == HeaderContentType) return m_ContentType;
            if (index == HeaderContentLength) return m_Body == null ? null : m_Body.Length.ToString();
            return null;
        }

        /// <summary>Posts the files (name, content pairs) to Upload.axd?query through UploadHandler; returns its answer.</summary>
        public static string PostToUploadHandler(string query, params string[] files)
        {
            StringBuilder sbBody = new StringBuilder();
            // Steps two at a time over name/content pairs, so a trailing name without content is
            // dropped; field names use the pair's even index, giving Filedata0, Filedata2 and so
            // on.
            for (int i = 0; i + 1 < files.Length; i += 2)
            {
                sbBody.Append("--B0undary\r\nContent-Disposition: form-data; name=\"Filedata" + i + "\"; filename=\"" + files[i]
                    + "\"\r\nContent-Type: application/octet-stream\r\n\r\n" + files[i + 1] + "\r\n");
            }
            // The closing delimiter ends with "--"; without it the multipart body is incomplete.
            sbBody.Append("--B0undary--\r\n");
            StringWriter objOutput = new StringWriter();
            // The boundary named in the Content-Type must equal the one written between parts, or
            // no files are parsed.
            HttpContext objContext = new HttpContext(new PostedRequest("Upload.axd", query, objOutput,
                "multipart/form-data; boundary=B0undary", Encoding.UTF8.GetBytes(sbBody.ToString())));
            // The context is made current only for this call and cleared in finally, so later code
            // on the thread never sees this request.
            HttpContext.Current = objContext;
            try
            {
                new UploadHandler().ProcessRequest(objContext);
                // Flush moves the buffered response into objOutput before it is read.
                objContext.Response.Flush();
            }
            finally
            {
                HttpContext.Current = null;
            }
            return objOutput.ToString();
        }
    }

    /// <summary>Runs in an ASP.NET application domain: renders a page holding a single and a multiple AlraZo control.</summary>
    public class UploadPageRunner : MarshalByRefObject
    {
        private class UploadPage : Page
        {
            public UploadPage() { AppRelativeVirtualPath = "~/UploadExample.aspx"; }

            /// <summary>
            /// Both controls are placed inside an HtmlForm with ID form1 during OnInit, before the
            /// page renders them.
            /// </summary>
            protected override void OnInit(EventArgs e)
            {
                base.OnInit(e);
                HtmlForm objForm = new HtmlForm();
                objForm.ID = "form1";
                Controls.Add(objForm);
                objForm.Controls.Add(new AlraZo { ID = "UploadSingle", TenantName = "DemoTenant", SessionID = "S_Render", Text = "Upload file", FileUploadType = AlraZo.FileUploadTypes.SINGLE });
                objForm.Controls.Add(new AlraZo { ID = "UploadMultiple", TenantName = "DemoTenant", SessionID = "S_Render", ShowDescription = true, FileUploadType = AlraZo.FileUploadTypes.MULTIPLE });
            }
        }

        public string Render()
        {
            StringWriter objOutput = new StringWriter();
            // A GET for UploadExample.aspx with an empty query, written into objOutput.
            HttpContext objContext = new HttpContext(new SimpleWorkerRequest("UploadExample.aspx", "", objOutput));
            HttpContext.Current = objContext;
            ((IHttpHandler)new UploadPage()).ProcessRequest(objContext);
            objContext.Response.Flush();
            return objOutput.ToString();
        }

        /// <summary>
        /// Called through the proxy from Create, so the upload request runs inside the hosted
        /// domain.
        /// </summary>
        public string Post(string query, params string[] files)
        {
            return PostedRequest.PostToUploadHandler(query, files);
        }

        /// <summary>A runner in a new application domain whose bin/ holds the test's assemblies (copied beside them).</summary>
        public static UploadPageRunner Create()
        {
            // The application root sits beside the test binaries.
            string str_Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UploadWeb");
            Directory.CreateDirectory(Path.Combine(str_Root, "bin"));
            foreach (string str_File in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                // Overwrite is true, so a rerun replaces copies left from an earlier run.
                File.Copy(str_File, Path.Combine(str_Root, "bin", Path.GetFileName(str_File)), true);
            }
            // Returns a proxy; calls on it run in the new application domain.
            return (UploadPageRunner)ApplicationHost.CreateApplicationHost(typeof(UploadPageRunner), "/", str_Root);
        }
    }
}

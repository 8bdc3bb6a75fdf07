/*
 * Tests an upload control and its upload handler. The control is driven two ways: by calling its
 * callback entry point directly and reading the result, and by rendering a page in a shared
 * application domain. Callback strings are split on markers such as "__fuex__", "_fileSep_",
 * "$AL$" and "$DESCSEP$", and the tests check the resulting event arguments and answers. Handler
 * tests post files under a query string, then check the saved names and the file contents in the
 * session's upload folder. A second class drives the example page through a shared web host
 * fixture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using Welbeza.CustomControls;
using Welbeza.Solutions;
using Welbeza.Tests.Upload;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>003 CustomControls upload: AlraZo and UploadHandler / Upload.axd, against install/DemoTenant.</summary>
    public class UploadTests : IDisposable
    {
        /// <summary>
        /// Every control and handler post in the first class uses this tenant, so the upload
        /// folders come from it plus a session ID.
        /// </summary>
        private const string Tenant = "DemoTenant";

        // An ASP.NET application domain, and in it the page holding a single (UploadSingle) and a multiple (UploadMultiple) control.
        private static readonly Lazy<UploadPageRunner> m_Web = new Lazy<UploadPageRunner>(UploadPageRunner.Create);
        /// <summary>
        /// The page is rendered once on first use. Tests only read the markup, so sharing it is
        /// harmless.
        /// </summary>
        private static readonly Lazy<string> m_Page = new Lazy<string>(() => m_Web.Value.Render());

        /// <summary>
        /// Gives the session's folder under the fixed tenant. Tests use it both to read saved files
        /// and to delete them afterwards.
        /// </summary>
        private static string UploadFolder(string str_SessionID)
        {
            return ALSolutionCommon.GetUploadFilePath(Tenant, str_SessionID);
        }

        /// <summary>
        /// Every control built here shares the session "S_C4", which Dispose removes.
        /// ShowDescription is on, so file rows carry description textareas.
        /// </summary>
        private static AlraZo Control(AlraZo.FileUploadTypes enmType)
        {
            return new AlraZo { ID = "Up1", TenantName = Tenant, SessionID = "S_C4", ThemeName = "Default", ShowDescription = true, FileUploadType = enmType };
        }

        /// <summary>
        /// xUnit calls this after each test in the class. It deletes the S_C4 upload folder and all
        /// its contents.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(UploadFolder("S_C4"), true);
        }

        [Fact]
        public void RendersSingleAndMultipleAndAnswersCallbacks()
        {
            string str_Page = m_Page.Value;
            // The rendered page must show both controls. Each control passes its own UploadType to
            // the upload page.
            Assert.Contains("id='__fuexfilename_UploadSingle'", str_Page);
            Assert.Contains("&UploadType=SINGLE", str_Page);
            Assert.Contains("FileUploadComponent_HandleFileUpload(currentFileName_UploadSingle", str_Page);
            Assert.Contains("_fuex_Div_Header_UploadMultiple", str_Page);
            Assert.Contains("&UploadType=MULTIPLE", str_Page);
            Assert.Contains("File Name", str_Page);
            Assert.Contains("enctype=\"multipart/form-data\"", str_Page);

            // Upload complete, single: the event gets the saved and shown names, the size and the session's upload folder.
            AlraZo objSingle = Control(AlraZo.FileUploadTypes.SINGLE);
            AlraZo.FileUploadArgs objDone = null;
            objSingle.OnUploadComplete += (sender, e) => { objDone = e; e.ReturnValue = "saved:" + e.FileName; };
            // The payload is saved name, display name and size, joined by "__fuex__". The event
            // then gets "a_b.txt", "a b.txt" and "2048".
            objSingle.RaiseCallbackEvent("a_b.txt__fuex__a b.txt__fuex__2048");
            Assert.Equal(new[] { "a_b.txt", "a b.txt", "2048" }, new[] { objDone.FileName, objDone.DisplayName, objDone.FileSize });
            Assert.Equal(UploadFolder("S_C4"), objDone.UploadedPath);
            // The callback result is whatever the handler put in ReturnValue.
            Assert.Equal("saved:a_b.txt", objSingle.GetCallbackResult());

            // Upload complete, multiple: one entry per file.
            AlraZo objMultiple = Control(AlraZo.FileUploadTypes.MULTIPLE);
            List<string> lstNames = new List<string>();
            objMultiple.OnUploadComplete_Multiple += (sender, e) => { e.FileList.ForEach(f => lstNames.Add(f.FileName + "|" + f.DisplayName)); e.ReturnValue = "2 files"; };
            // Files are separated by "_fileSep_", and each is split by "__fuex__". These entries
            // carry no size field.
            objMultiple.RaiseCallbackEvent("a.txt__fuex__a.txt_fileSep_b_c.doc__fuex__b c.doc");
            Assert.Equal(new[] { "a.txt|a.txt", "b_c.doc|b c.doc" }, lstNames);
            Assert.Equal("2 files", objMultiple.GetCallbackResult());

            // Upload start: one row per selected file (name escaped, size formatted, description kept), then the count.
            objMultiple.RaiseCallbackEvent("$UPLOADSTART$x<y>.png$AL$2048$AL$1$AL$it\\x27s$FILESEP$z.txt$AL$10$AL$2");
            // The payload after "$UPLOADSTART$" lists files separated by "$FILESEP$", each holding
            // name, byte size, number and description split by "$AL$". The answer ends with "$AL$"
            // and the file count, here 2.
            string str_Rows = objMultiple.GetCallbackResult();
            Assert.EndsWith("$AL$2", str_Rows);
            // The "<" and ">" in the file name come back as hexadecimal character references.
            Assert.Contains("x&#x3C;y&#x3E;.png", str_Rows);
            // A size of 2048 bytes is shown as "2.00 KB". In the next check, the "\x27" in the
            // description comes back as an apostrophe.
            Assert.Contains("<span>2.00 KB</span>", str_Rows);
            Assert.Contains("id='_fuex_desc_Up1_fuexFilesToUpload_1' class='FormInputArea'>it's</textarea>", str_Rows);
            // Each row's remove element id is built from the control ID and the file number.
            Assert.Contains("__fuex_remove_Up1_2", str_Rows);

            // Descriptions: number and text of each file.
            List<FileDescription> lstDesc = null;
            objMultiple.OnUpdateDesc += (sender, list) => lstDesc = list;
            // Only text after each "$DESCSEP$" becomes an entry. The empty text before the first
            // separator yields nothing, so exactly two descriptions arrive.
            objMultiple.RaiseCallbackEvent("$UPDATEDESC$$DESCSEP$1$AL$first$DESCSEP$2$AL$second");
            Assert.Equal(new[] { "1=first", "2=second" }, lstDesc.ConvertAll(d => d.FileNumber + "=" + d.FileDesc));

            // Remove all: the event is raised and the list goes back to "no files".
            bool bRemoved = false;
            objMultiple.OnRemoveAll += (sender, e) => bRemoved = true;
            objMultiple.RaiseCallbackEvent("REMOVEALL");
            Assert.True(bRemoved);
            // After "REMOVEALL" the control answers with the empty-list markup.
            Assert.Equal("<span class='Text'>No files selected</span>", objMultiple.GetCallbackResult());
        }

        [Fact]
        public void MultipleUploadButtonCarriesTheIdItsScriptsUse()
        {
            // The page's script and the markup of the multiple button must use the same element
            // id.
            Assert.Contains("document.getElementById('objectagUploadMultiple')", m_Page.Value);
            Assert.Contains("<div id='objectagUploadMultiple'", m_Page.Value);
        }

        [Fact]
        public void DescriptionUpdateLooksUpTheTextareasOfTheFileRows()
        {
            AlraZo objMultiple = Control(AlraZo.FileUploadTypes.MULTIPLE);
            // The ID matches the rendered page's multiple control, so the textarea ids can be
            // compared with the page script.
            objMultiple.ID = "UploadMultiple";
            objMultiple.RaiseCallbackEvent("$UPLOADSTART$a.txt$AL$10$AL$1");
            // Captures the textarea id before its "_1" suffix. For this ID that follows the
            // pattern seen earlier: "_fuex_desc_UploadMultiple_fuexFilesToUpload".
            string str_Row = Regex.Match(objMultiple.GetCallbackResult(), "<textarea [^>]*id='([^']*)_1'").Groups[1].Value;
            // The page script must rebuild that id by appending "_" and the row index.
            Assert.Contains("strDTI = '" + str_Row + "_' + String(iIndex);", m_Page.Value);
        }

        [Fact]
        public void CallbacksWithoutHandlersAnswerNothing()
        {
            AlraZo objSingle = Control(AlraZo.FileUploadTypes.SINGLE);
            objSingle.RaiseCallbackEvent("a.txt__fuex__a.txt");
            // With no handler attached, a callback answers an empty string.
            Assert.Equal("", objSingle.GetCallbackResult());
            objSingle.RaiseCallbackEvent("removeall");
            Assert.Equal("", objSingle.GetCallbackResult());
            // A description without its text is left out.
            List<FileDescription> lstDesc = null;
            objSingle.OnUpdateDesc += (sender, list) => lstDesc = list;
            // File 1 has empty text and is dropped, so only file 2 reaches the handler.
            objSingle.RaiseCallbackEvent("$UPDATEDESC$$DESCSEP$1$AL$$DESCSEP$2$AL$kept");
            Assert.Equal("2", Assert.Single(lstDesc).FileNumber);
        }

        [Fact]
        public void UploadHandlerSavesPostedFilesAndAnswersSavedNames()
        {
            // A fresh session per run keeps this folder apart from the folders of other tests.
            string str_Session = "S_C5_" + Guid.NewGuid().ToString("N");
            string str_Folder = UploadFolder(str_Session);
            try
            {
                // Post takes the query string, then pairs of file name and content.
                string str_Answer = m_Web.Value.Post("TenantName=" + Tenant + "&SessionID=" + str_Session + "&FileUploadType=MULTIPLE",
                    "a.txt", "first", "<b>my file&1.txt", "second");
                // Each file answers its saved name and its display name, joined by "$AL$". "<b>my
                // file&1.txt" is saved as "_b_my_file_1.txt" and displayed HTML-encoded.
                Assert.Equal("a.txt$AL$a.txt" + "_b_my_file_1.txt$AL$&lt;b&gt;my file&amp;1.txt", str_Answer);
                Assert.Equal("first", File.ReadAllText(Path.Combine(str_Folder, "a.txt")));
                Assert.Equal("second", File.ReadAllText(Path.Combine(str_Folder, "_b_my_file_1.txt")));
            }
            finally
            {
                Directory.Delete(str_Folder, true);
            }
        }

        [Fact]
        public void SingleUploadThroughTheControlsPayloadAnswersOnlyTheSavedName()
        {
            // Takes the upload page URL embedded in the rendered control and URL-decodes it.
            string str_UploadPage = HttpUtility.UrlDecode(Regex.Match(m_Page.Value, "&uploadPage=([^']*)'").Groups[1].Value);
            Assert.StartsWith("/Upload.axd?Param=", str_UploadPage);
            try
            {
                // Only the query part is posted. Its Param value decides the tenant and session,
                // which the next line reads as "S_Render". A single upload answers just the saved
                // name: "a b.txt" becomes "a_b.txt".
                Assert.Equal("a_b.txt", m_Web.Value.Post(str_UploadPage.Substring("/Upload.axd?".Length), "a b.txt", "x"));
                Assert.Equal("x", File.ReadAllText(Path.Combine(UploadFolder("S_Render"), "a_b.txt")));
            }
            finally
            {
                Directory.Delete(UploadFolder("S_Render"), true);
            }
        }

        [Fact]
        public void ExistingNameIsKeptUnlessOverwriteAndEmptyFileIsNotSaved()
        {
            string str_Session = "S_C5_" + Guid.NewGuid().ToString("N");
            string str_Folder = UploadFolder(str_Session);
            string str_Query = "TenantName=" + Tenant + "&SessionID=" + str_Session;
            try
            {
                Assert.Equal("a.txt", m_Web.Value.Post(str_Query, "a.txt", "one"));
                // A second upload under an existing name is saved as "a.txt_<digits>.txt", and the
                // first file stays untouched.
                string str_Renamed = m_Web.Value.Post(str_Query, "a.txt", "two");
                Assert.Matches(@"^a\.txt_\d+\.txt$", str_Renamed);
                Assert.Equal("one", File.ReadAllText(Path.Combine(str_Folder, "a.txt")));
                Assert.Equal("two", File.ReadAllText(Path.Combine(str_Folder, str_Renamed)));

                // OverWriteFile=True makes the handler replace the existing file and keep its
                // name.
                Assert.Equal("a.txt", m_Web.Value.Post(str_Query + "&OverWriteFile=True", "a.txt", "three"));
                Assert.Equal("three", File.ReadAllText(Path.Combine(str_Folder, "a.txt")));

                // An empty file still answers its name, but nothing is written.
                Assert.Equal("empty.txt", m_Web.Value.Post(str_Query, "empty.txt", ""));
                Assert.False(File.Exists(Path.Combine(str_Folder, "empty.txt")));
            }
            finally
            {
                Directory.Delete(str_Folder, true);
            }
        }
    }

    /// <summary>003 AlraZo on web/UploadExample.aspx through the web host: the page's client callbacks.</summary>
    [Collection("web")]
    public class UploadPageTests
    {
        private readonly WebHost m_Host;
        /// <summary>
        /// The host comes from the "web" collection fixture and is shared by that collection's
        /// tests.
        /// </summary>
        public UploadPageTests(WebHost objHost) { m_Host = objHost; }

        [Fact]
        public void ExamplePageAnswersRemoveAllAndDescriptions()
        {
            // The fetched page is passed to each postback along with the callback fields.
            string str_Page = m_Host.Get("UploadExample.aspx");
            string str_Folder = ALSolutionCommon.GetUploadFilePath("DemoTenant", "DemoSession");
            // A file is placed in the folder so that the removal by "REMOVEALL" can be seen.
            Directory.CreateDirectory(str_Folder);
            File.WriteAllText(Path.Combine(str_Folder, "a.txt"), "x");
            // The answer is "0|" followed by the callback result, and the session folder is gone
            // afterwards.
            Assert.Equal("0|<span class='Text'>No files selected</span>", m_Host.PostBack("UploadExample.aspx", str_Page,
                new Dictionary<string, string> { { "__CALLBACKID", "UploadMultiple" }, { "__CALLBACKPARAM", "REMOVEALL" } }));
            Assert.False(Directory.Exists(str_Folder));
            // The example page answers each description as "number:text;".
            Assert.Equal("0|1:first;2:second;", m_Host.PostBack("UploadExample.aspx", str_Page,
                new Dictionary<string, string> { { "__CALLBACKID", "UploadMultiple" }, { "__CALLBACKPARAM", "$UPDATEDESC$$DESCSEP$1$AL$first$DESCSEP$2$AL$second" } }));
        }
    }
}

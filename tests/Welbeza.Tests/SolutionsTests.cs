/*
 * Calls the solution helper classes directly, without a web host, against the demo tenant's
 * installation folders, and checks their outputs. The areas covered are URL parameter encryption
 * and parsing, path building, error logging, tenant-based formatting, XML sorting and pruning,
 * page access lookup, user XML, media streaming settings and multi-select value lists. Request
 * builds a bare HttpContext whose query string is what InitALParam and GetParamValue read.
 * Standard builds the standard parameter string that several tests encrypt. Some tests first write
 * files into a session's temp folder and then read them back through the helpers.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml;
using Welbeza.Solutions;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>012 Solutions against install/DemoTenant (registry "Installed Path").</summary>
    public class SolutionsTests
    {
        private const string Tenant = "DemoTenant";
        private const string Solution = "MarketingWorkbench";

        private static HttpContext Request(string str_Query)
        {
            // The query is passed both in the URL and as HttpRequest's queryString argument; the
            // queryString argument is what fills Request.QueryString.
            return new HttpContext(new HttpRequest("Page.aspx", "http://127.0.0.1/DemoTenant/Page.aspx?" + str_Query, str_Query),
                                   new HttpResponse(new StringWriter()));
        }

        private static string Standard()
        {
            // Standard is called more than once and its results are compared as text, so
            // AppendStandardParamforURL must return the same string for the same input.
            ALParam objParam = new ALParam { TenantName = Tenant, UserID = "7", SessionID = "99", Language = "en-US", SolutionName = Solution };
            return ALSolutionCommon.AppendStandardParamforURL(objParam);
        }

        [Fact]
        public void EncryptedParamRoundTripsIntoALParam()
        {
            ALSolutionCommon objCommon = new ALSolutionCommon();
            // The '+' and '/' in the note must come back literally after the round trip, not
            // decoded as a space or split.
            string str_Encrypted = objCommon.EncryptURL(Standard() + "&Note=a+b/c");
            // The encrypted text must not expose parameter names in clear.
            Assert.DoesNotContain("TenantName", str_Encrypted);
            Assert.Equal(Standard() + "&Note=a+b/c", objCommon.DecryptURL(str_Encrypted));

            objCommon.httpContext = Request("Param=" + str_Encrypted);
            ALParam objRead = new ALParam();
            // InitALParam reads the Param query value, decrypts it and fills the five standard
            // fields. GetParamValue then finds "Note" even though it is asked for "note".
            objCommon.InitALParam(ref objRead);
            Assert.Equal(new[] { Tenant, "7", "99", "en-US", Solution },
                         new[] { objRead.TenantName, objRead.UserID, objRead.SessionID, objRead.Language, objRead.SolutionName });
            Assert.Equal("a+b/c", objCommon.GetParamValue("note"));

            // The path is kept and the whole original query moves into an encrypted Param.
            // Decrypting gives back "ID=5&Name=x y", with the space unencoded.
            string str_Redirect = objCommon.EncodeURLForResponseRedirects("/DemoTenant/Next.aspx?ID=5&Name=x y");
            Assert.StartsWith("/DemoTenant/Next.aspx?Param=", str_Redirect);
            Assert.Equal("ID=5&Name=x y", objCommon.DecryptURL(str_Redirect.Substring(str_Redirect.IndexOf("Param=") + 6)));
        }

        [Fact]
        public void TamperedParamDecryptsToNothing()
        {
            ALSolutionCommon objCommon = new ALSolutionCommon();
            // Both invalid and empty input yield an empty string; neither throws.
            Assert.Equal("", objCommon.DecryptURL("NotAnEncryptedValue"));
            Assert.Equal("", objCommon.DecryptURL(""));
        }

        [Fact]
        public void TenantFoldersResolveUnderTheInstallation()
        {
            string str_Install = ALSolutionCommon.GetInstallationDir();
            Assert.True(Directory.Exists(str_Install + Tenant), str_Install);
            // The installation dir ends with a separator, because the tenant name is appended
            // directly. File paths end in a backslash, for example install +
            // "DemoTenant\UploadedFiles\99\".
            Assert.Equal(str_Install + @"DemoTenant\UploadedFiles\99\", ALSolutionCommon.GetUploadFilePath(Tenant, "99"));
            Assert.Equal(str_Install + @"DemoTenant\DownloadFiles\99\", ALSolutionCommon.GetDownloadFilePath(Tenant, "99"));
            Assert.True(Directory.Exists(ALSolutionCommon.GetDataFolderPath(Tenant, "7")));
            Assert.True(Directory.Exists(ALSolutionCommon.GetTempPath("99")));
            // The HTTP form uses forward slashes under the tenant's web root.
            Assert.Equal("/DemoTenant/UploadedFiles/99/", ALSolutionCommon.GetHTTPUploadFilePath(Tenant, "99"));
            Assert.True(File.Exists(ALSolutionCommon.GetConfigurationXMLPath(Tenant, Solution, null, "SolutionConfiguration")));
            // An unknown configuration name gives null rather than a path.
            Assert.Null(ALSolutionCommon.GetConfigurationXMLPath(Tenant, Solution, null, "NoSuchConfiguration"));
        }

        [Fact]
        public void ErrorXmlIsLoggedUnderANewIdAndBadErrorXmlIsReported()
        {
            string str_Error = ALSolutionCommon.PrepareErrorXML("10356", "Name and date are missing");
            // The code and message are wrapped in one ERROR element, with no whitespace between
            // tags.
            Assert.Equal("<ERRORCOLLECTION><ERROR><ERRORCODE>10356</ERRORCODE><ERRORMESSAGE>Name and date are missing</ERRORMESSAGE></ERROR></ERRORCOLLECTION>", str_Error);
            // Outside a request there is no tenant: the log goes to the installation's own Logs folder.
            ulong ulong_ID = ALSolutionCommon.DumpErrorInfo("Page.aspx", "Save", str_Error);
            string str_Logs = ALSolutionCommon.GetTenantLogsFolderPath("", "Error");
            // DumpErrorInfo returns a new ID, and the XML is written as <ID>.xml in the Logs
            // folder.
            Assert.Equal(str_Error, File.ReadAllText(str_Logs + "\\" + ulong_ID + ".xml"));
            XmlDocument XmlDoc_Master = new XmlDocument();
            XmlDoc_Master.Load(str_Logs + "\\Error.xml");
            // The master Error.xml also records the ID and function name as attributes.
            Assert.NotNull(XmlDoc_Master.SelectSingleNode("ERRORCOLLECTION/ERROR[@ErrorID='" + ulong_ID + "' and @FunctionName='Save']"));
            // Each dump takes a higher ID than the previous one.
            Assert.True(ALSolutionCommon.DumpErrorInfo("Page.aspx", "Save", str_Error) > ulong_ID);

            // The context carries the encrypted standard parameters so GetErrorMessage can resolve
            // the tenant. An empty error collection must still give a non-null result.
            ALSolutionCommon objCommon = new ALSolutionCommon { httpContext = Request("Param=" + new ALSolutionCommon().EncryptURL(Standard())) };
            string str_Message = null;
            Assert.NotNull(objCommon.GetErrorMessage(Solution, null, "Project", "<ERRORCOLLECTION/>", null, ref str_Message));
        }

        [Fact]
        public void ValuesAreFormattedByTheTenantFormats()
        {
            ALSolutionCommon objCommon = new ALSolutionCommon();
            // Currency gets grouping and two decimals; NUMBER rounds 1234.6 to 1,235. Non-numeric
            // input comes back unchanged.
            Assert.Equal("1,234,567.50", objCommon.FormatFieldValueInXSLTForNumbers(Tenant, "1234567.5", "CURRENCY"));
            Assert.Equal("1,235", objCommon.FormatFieldValueInXSLTForNumbers(Tenant, "1234.6", "NUMBER"));
            Assert.Equal("abc", objCommon.FormatFieldValueInXSLTForNumbers(Tenant, "abc", "FLOAT"));
            // Arguments are day, month, year, so 5, 3, 2024 gives 03/05/2024 (month first). An
            // explicit format such as yyyy-MM overrides the format type.
            Assert.Equal("03/05/2024", objCommon.FormatFieldValueInXSLTForDate(Tenant, "5", "3", "2024", null, ALSolutionEnums.DateFormattingType.REGULARDATE));
            Assert.Equal("2024-03", objCommon.FormatFieldValueInXSLTForDate(Tenant, "5", "3", "2024", "yyyy-MM", ALSolutionEnums.DateFormattingType.LONGDATE));
            // Short date-time gives the form dd-MMM-yyyy HH:mm and drops the seconds.
            Assert.Equal("05-Mar-2024 14:07", objCommon.FormatFieldValueInXSLTForDateTime(Tenant, "5", "3", "2024", "14", "7", "0", null, ALSolutionEnums.DateTimeFormattingType.SHORTDATETIME));
            // 1536 / 1024 = 1.5, shown as "1.50 KB". 512 stays in bytes, and a non-number gives
            // "-".
            Assert.Equal("1.50 KB", ALSolutionCommon.GetFileSize("1536", Tenant));
            Assert.Equal("512 Bytes", ALSolutionCommon.GetFileSize("512", Tenant));
            Assert.Equal("-", ALSolutionCommon.GetFileSize("many", Tenant));
            Assert.Equal("FEB", ALSolutionCommon.GetMonthNameUsingMonthNumber(Tenant, 2, false));
            // The placeholders come back unreplaced.
            Assert.Equal("$MONTH$ $YEAR$", ALSolutionCommon.GetYearMonthFormat(Tenant));
            // Case is ignored when looking up the solution name.
            Assert.Equal("Marketing Workbench", ALSolutionCommon.GetLocalizedSolutionDisplayName(Tenant, "marketingworkbench"));
            Assert.Equal("5 March 2024", ALSolutionCommon.GetFormattedDate("5", "3", "2024"));
            // An invalid month such as 13 gives an empty string instead of throwing.
            Assert.Equal("", ALSolutionCommon.GetFormattedDate("5", "13", "2024"));
            // The URL ends with '?', so callers append parameters directly.
            Assert.Equal("/DemoTenant/Common/ASPX/FileDownload.aspx?", ALSolutionCommon.GetFileDownloadPageURL(Tenant));
            // Extension lookup ignores case; an unknown extension falls back to
            // application/octet-stream.
            Assert.Equal("image/x-icon", ALSolutionCommon.GetContentType(".ICO"));
            Assert.Equal("application/octet-stream", ALSolutionCommon.GetContentType(".unknown"));
            // The input is trimmed, then <, >, & and ' are encoded as hex character references.
            Assert.Equal("&#x3C;a&#x3E; &#x26; &#x27;b&#x27;", ALSolutionCommon.TrimAndReplaceSpecialChars("  <a> & 'b' "));
        }

        [Fact]
        public void SearchXmlIsSortedAndActiveEndDateTakesTheDefaultRange()
        {
            string str_Output;
            // As text the S values sort "9", "10", "1"; the expected 10, 9, 1 order proves a
            // numeric descending sort.
            ALSolutionCommon.GetSortedXML("<ROWS><ROW><N>b</N><S>9</S></ROW><ROW><N>a</N><S>10</S></ROW><ROW><N>c</N><S>1</S></ROW></ROWS>",
                                          "S", "NUMBER", "DESC", Tenant, out str_Output);
            Assert.Equal("<ROWS><ROW><N>a</N><S>10</S></ROW><ROW><N>b</N><S>9</S></ROW><ROW><N>c</N><S>1</S></ROW></ROWS>", str_Output.Trim());

            XmlDocument XmlDoc_Input = new XmlDocument();
            XmlDoc_Input.LoadXml("<T><R><N>b</N></R><R><N>a</N></R></T>");
            // The sorted R nodes are wrapped in SORTCOLLECTION. The Regex removes indentation
            // between tags before comparing.
            ALSolutionCommon.SortHierarchicalXml(XmlDoc_Input.CreateNavigator(), "T/R", "N", "TEXT", "ASC", out str_Output);
            Assert.Equal("<SORTCOLLECTION><R><N>a</N></R><R><N>b</N></R></SORTCOLLECTION>", System.Text.RegularExpressions.Regex.Replace(str_Output, @">\s+<", "><"));

            string str_Xml = "<A><FILESYSTEM/><B><FILESYSTEM><FILE/></FILESYSTEM><C/></B></A>";
            // FILESYSTEM elements are removed at every depth, together with their children. The
            // result is reserialized, so <C/> becomes "<C />".
            ALSolutionCommon.DeleteFileSystemNodes(ref str_Xml);
            Assert.Equal("<A><B><C /></B></A>", str_Xml);

            DateTime dt_End = DateTime.MinValue;
            // The given end 2024-12-31 lies past the default range, so the result becomes
            // 2024-02-15. When the given end is 2024-01-20, inside that range, it is kept as is.
            ALSolutionCommon.GetActiveEndDate(Tenant, Solution, null, "2024/01/15", "2024/12/31", ref dt_End);
            Assert.Equal(new DateTime(2024, 2, 15), dt_End);
            ALSolutionCommon.GetActiveEndDate(Tenant, Solution, null, "2024/01/15", "2024/01/20", ref dt_End);
            Assert.Equal(new DateTime(2024, 1, 20), dt_End);
        }

        [Fact]
        public void AccessPageUrlSkipsPagesOfUnlicensedEditions()
        {
            // GetAccessPageUrl reads the page list from the temp folder of session 61, so this
            // file must exist before the lookups.
            File.WriteAllText(ALSolutionCommon.GetTempPath("61") + "\\MarketingWorkbench_PageAccess.xml",
                "<SOLUTION><PAGE PAGEID='MWB_PROJECTS'/><PAGE PAGEID='MWB_RESOURCES'/><PAGE PAGEID='MWB_TASKS'/></SOLUTION>");
            string str_Projects = "/DemoTenant/MarketingWorkbench/ASPX/Projects.aspx?TenantName=DemoTenant&Language=en-US&SessionID=61&UserID=7" +
                                  "&SolutionName=MarketingWorkbench&SolutionDisplayName=Workbench&View=All";
            // The page MWB_PROJECTS also carries the display name and View=All; the MWB_TASKS URL
            // has neither.
            Assert.Equal(str_Projects, ALSolutionCommon.GetAccessPageUrl("MWB_PROJECTS", Tenant, Solution, "7", "61", "en-US", "Workbench"));
            Assert.Equal("/DemoTenant/MarketingWorkbench/ASPX/Tasks.aspx?TenantName=DemoTenant&Language=en-US&SessionID=61&UserID=7&SolutionName=MarketingWorkbench",
                         ALSolutionCommon.GetAccessPageUrl("MWB_TASKS", Tenant, Solution, "7", "61", "en-US", "Workbench"));
            // The Resources page is only for the licensed standard edition: the default page is given instead.
            Assert.Equal(str_Projects, ALSolutionCommon.GetAccessPageUrl("MWB_RESOURCES", Tenant, Solution, "7", "61", "en-US", "Workbench"));
            // Session 62 has no access file, so the result is null.
            Assert.Null(ALSolutionCommon.GetAccessPageUrl("MWB_PROJECTS", Tenant, Solution, "7", "62", "en-US", "Workbench"));
        }

        [Fact]
        public void UserNameComesFromTheStoredUserXml()
        {
            string str_User = "<USER><USERID>71</USERID><FIRSTNAME> Ada </FIRSTNAME><LASTNAME>Lovelace</LASTNAME></USER>";
            // SaveXML writes into user 71's data folder and reports success.
            Assert.True(ALSolutionCommon.SaveXML(str_User, ALSolutionCommon.GetDataFolderPath(Tenant, "71"), "71.xml"));
            // The first and last names are trimmed and joined with one space.
            Assert.Equal("Ada Lovelace", ALSolutionCommon.GetFormattedUserName("71", Tenant, "en-US"));
            // With only a last name, the last name alone is returned.
            Assert.Equal("Lovelace", ALSolutionCommon.GetUserDetails("<USER><LASTNAME>Lovelace</LASTNAME></USER>", Tenant, "en-US"));
            // Malformed XML makes SaveXML return false.
            Assert.False(ALSolutionCommon.SaveXML("<USER>", ALSolutionCommon.GetDataFolderPath(Tenant, "71"), "bad.xml"));
        }

        [Fact]
        public void MediaStreamingSettingsRoundTripEncrypted()
        {
            MediaStreamingSettings objSettings = new MediaStreamingSettings(Tenant);
            // The tenant's stored settings are read by the constructor.
            Assert.True(objSettings.IsEnabled);
            Assert.Equal("127.0.0.1", objSettings.ServerIP);
            Assert.Equal(new[] { "FLV", "MP4" }, objSettings.FileTypeSupported.ToArray());

            string str_Serialized = MediaStreamingSettings.GetSerializeString(Tenant);
            // The serialized string must not show the server IP in clear.
            Assert.DoesNotContain("127.0.0.1", str_Serialized);
            // Reading the string back restores the tenant, flags, protocol, folders and file
            // types.
            MediaStreamingSettings objRead = MediaStreamingSettings.GetMediaStreamingSettings(str_Serialized);
            Assert.Equal(new object[] { Tenant, true, "rtmp", "vod", "Media", false },
                         new object[] { objRead.TenantName, objRead.IsEnabled, objRead.Protocol, objRead.VirtualFolder, objRead.MountPoint, objRead.IsActivexEnabled });
            Assert.Equal(new[] { "FLV", "MP4" }, objRead.FileTypeSupported.ToArray());
            // A tenant without settings leaves streaming off.
            Assert.False(new MediaStreamingSettings("NoSuchTenant").IsEnabled);
        }

        [Fact]
        public void MultiSelectValuesAreListedAndRemoved()
        {
            // The first item's value itself contains a $COLON$ separator, and its text holds an
            // encoded ampersand.
            ListItem[] arrItems = { new ListItem("Red &#x26; Blue", "1$COLON$RB"), new ListItem("Green", "2") };
            XmlDocument XmlDoc_Html = new XmlDocument();
            XmlDoc_Html.LoadXml(MultiSelectCommon.PrepareCheckBoxListHTML(arrItems, "Colors", "MultiSelect", true));
            // The first input splits the item value at $COLON$ into its value and text attributes.
            // Its title holds the decoded text.
            XmlElement XmlEl_First = (XmlElement)XmlDoc_Html.SelectSingleNode("table/tr/td[@class='ChannelBorder']/input");
            Assert.Equal(new[] { "1", "RB", "Red & Blue" }, new[] { XmlEl_First.GetAttribute("value"), XmlEl_First.GetAttribute("text"), XmlEl_First.GetAttribute("title") });
            // Pairs are joined as value$COLON$text and items are separated by $AL$. The text stays
            // encoded, for example "Red &#x26; Blue".
            Assert.Equal("1$COLON$RB$COLON$Red &#x26; Blue$AL$2$COLON$Green", MultiSelectCommon.PrepareHiddenFieldValue(arrItems, Tenant));

            string str_Path = ALSolutionCommon.GetTempPath("91") + "\\Selected.xml";
            File.WriteAllText(str_Path, "<ValueList><Value ID='1' Text=\"O'Neil &amp; Co\"/><Value ID='2' Text='Green'/><Value ID='3' Data='X' Text='Blue'/></ValueList>");
            // The entry with an empty ID still removes value 1, whose decoded text matches, and
            // the 3$COLON$Blue pair removes value 3.
            MultiSelectCommon.RemoveSelectedValuesFromXML(str_Path, "COLOR$AL$FIELDNAME$AL$$COLON$O&#x27;Neil &#x26; Co$AL$3$COLON$Blue");
            ListItem[] arrLeft = null;
            // Only value 2 remains: it is returned as "2$COLON$Green$AL$" with a trailing
            // separator and as a single ListItem.
            Assert.Equal("2$COLON$Green$AL$", MultiSelectCommon.GetSelectedValuesFromXML(ref arrLeft, str_Path));
            Assert.Single(arrLeft);
            MultiSelectCommon.RemoveAllValuesFromXML(str_Path, null);
            // Removing all values leaves an empty root element written in its open-and-close form.
            Assert.Equal("<ValueList></ValueList>", File.ReadAllText(str_Path));
        }
    }
}

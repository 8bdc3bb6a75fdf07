/*
 * xUnit tests for the VeltaZa InfrastructureService against the DemoTenant seed data. VeltaZaTests
 * calls the service directly with a fixed session for user 5101 and covers login, the section
 * tree, localization, cataloger information and facet lists; the section tree comes back
 * zlib-compressed and is inflated before its checks. VeltaZaGatewayTests reaches the same service
 * through Gateway.aspx on a shared WebHost, posting the service name, the method and the arguments
 * as a JSON array, and reading the "result" token of the JSON answer. Tests that create folders on
 * disk remove them in finally blocks, so the version-file and FormBuilder folders are left as they
 * were found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;
using VeltaZa;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>005 VeltaZa: the desktop remoting service InfrastructureService called directly.</summary>
    public class VeltaZaTests
    {
        /// <summary>
        /// Session of the seeded user 5101 in DemoTenant with language en-US; each call builds a
        /// new instance, so tests can change fields freely.
        /// </summary>
        private static Session DemoSession()
        {
            Session objSession = new Session();
            objSession.SessionID = "1";
            objSession.UserID = "5101";
            objSession.Tenant = "DemoTenant";
            objSession.Language = "en-US";
            return objSession;
        }

        /// <summary>
        /// The service answers with zlib-compressed UTF-8 XML; this decompresses the bytes with
        /// Ionic.Zlib and parses the text.
        /// </summary>
        internal static XmlDocument Inflate(byte[] arrCompressed)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(Encoding.UTF8.GetString(Ionic.Zlib.ZlibStream.UncompressBuffer(arrCompressed)));
            return xmlDoc;
        }

        /// <summary>Section tree of user 5101 (seed Store/VeltaZa.xml): nested by PATH, deleted and system sections left out,
        /// write access from the user's own and group permissions.</summary>
        internal static void AssertSeededTree(XmlDocument xmlTree)
        {
            // Exactly one root node, Marketing. Access is checked per node: Brochures is write
            // under a read parent, and Print is read under a write parent.
            Assert.Equal(1, xmlTree.SelectNodes("/TreeNodes/TreeNode").Count);
            Assert.Equal("read", xmlTree.SelectSingleNode("/TreeNodes/TreeNode[@Text='Marketing']/@Access").Value);
            Assert.Equal("write", xmlTree.SelectSingleNode("//TreeNode[@Text='Marketing']/TreeNode[@Text='Brochures']/@Access").Value);
            Assert.Equal("read", xmlTree.SelectSingleNode("//TreeNode[@Text='Brochures']/TreeNode[@Text='Print']/@Access").Value);
            Assert.Equal("write", xmlTree.SelectSingleNode("//TreeNode[@Text='Marketing']/TreeNode[@Text='Logos']/@Access").Value);
            Assert.Null(xmlTree.SelectSingleNode("//TreeNode[@Text='Archive' or @Text='System']"));
        }

        [Fact]
        public void ValidateUser_ReturnsSessionOfUserWithInstallerVersion()
        {
            // The folder exactly as the service builds it: the base directory and the name, with no separator added.
            string str_Folder = AppDomain.CurrentDomain.BaseDirectory + "VeltaZaInstaller";
            Directory.CreateDirectory(str_Folder);
            File.WriteAllText(Path.Combine(str_Folder, "MOMDesktop_version.xml"), "3.2.0.0");
            try
            {
                Session objSession = new InfrastructureService().ValidateUser("kwhite", "Desk#5", "DemoTenant", "3.1.0.0");
                Assert.Equal("5101", objSession.UserID);
                Assert.Equal("en-US", objSession.Language);
                Assert.Equal("DemoTenant", objSession.Tenant);
                // The session ID must parse as an unsigned 64-bit number greater than zero.
                Assert.True(ulong.Parse(objSession.SessionID) > 0);
                Assert.Equal("3.2.0.0", objSession.ExpectedADVerion);
            }
            finally
            {
                // The folder is removed recursively so later tests run without a version file, as
                // the default-version test below expects.
                Directory.Delete(str_Folder, true);
            }
        }

        [Fact]
        public void Errors_WrongPasswordGivesNull_MissingVersionFileKeepsDefault()
        {
            // A wrong password yields null rather than an exception; this uses the overload
            // without a client version.
            Assert.Null(new InfrastructureService().ValidateUser("lgreen", "wrong", "DemoTenant"));
            Session objSession = new InfrastructureService().ValidateUser("lgreen", "Desk#6", "DemoTenant");
            Assert.Equal("5102", objSession.UserID);
            // With no version file present, the session keeps the default 1.0.1.0.
            Assert.Equal("1.0.1.0", objSession.ExpectedADVerion);
        }

        [Fact]
        public void GetSectionHierarchy_InflatesToSeededTree()
        {
            AssertSeededTree(Inflate(new InfrastructureService().GetSectionHierarchy(DemoSession()).ToArray()));
        }

        [Fact]
        public void Errors_SearchErrorGivesNull_ExceptionGivesCompressedError()
        {
            Session objSession = DemoSession();
            // A tenant name with a quote makes the search fail, and the service returns null.
            objSession.Tenant = "Demo'Tenant";
            Assert.Null(new InfrastructureService().GetSectionHierarchy(objSession));

            objSession = DemoSession();
            // A non-numeric user ID raises a FormatException inside the service, which is returned
            // as a compressed "<Error>" text instead of being thrown.
            objSession.UserID = "not-a-number";
            string str_Error = Encoding.UTF8.GetString(Ionic.Zlib.ZlibStream.UncompressBuffer(new InfrastructureService().GetSectionHierarchy(objSession).ToArray()));
            Assert.StartsWith("<Error>System.FormatException", str_Error);
        }

        [Fact]
        public void GetLocalizationXML_EveryLanguageWithStringsFormatsAndPacketSize()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(new InfrastructureService().GetLocalizationXML(DemoSession()).LocalizationXML);
            XmlNode xmlEnglish = xmlDoc.SelectSingleNode("/localization/language[@name='English']");
            XmlNode xmlGerman = xmlDoc.SelectSingleNode("/localization/language[@name='German']");
            Assert.Equal("True", xmlEnglish.Attributes["isDefault"].Value);
            Assert.Equal("Deutsch", xmlGerman.Attributes["displayName"].Value);
            Assert.Equal("Login", xmlEnglish.SelectSingleNode("module[@name='framework']/string[@id='MD_LABEL_LOGIN']/@value").Value);
            Assert.Equal("Anmeldename", xmlGerman.SelectSingleNode("module[@name='framework']/string[@id='MD_LABEL_LOGIN']/@value").Value);
            // Job-status display texts come from the named hierarchy the DAM list configuration names.
            Assert.Equal("Fehlgeschlagen", xmlGerman.SelectSingleNode("module[@name='batchcataloger']/string[@id='MD_CATALOGER_JOBSTATUS_ERROR']/@value").Value);
            // The en-US date format; exactly two cultures are listed under Formats.
            Assert.Equal("MM/dd/yyyy", xmlDoc.SelectSingleNode("/localization/Formats/language[@CultureName='en-US']/SpecifiedFormat/DateField").InnerText);
            Assert.Equal(2, xmlDoc.SelectNodes("/localization/Formats/language").Count);
            // The packet size is compared after trimming surrounding whitespace.
            Assert.Equal("1048576", xmlDoc.SelectSingleNode("/localization/MOMDesktopSettings/PacketSizeForFileTransfer").InnerText.Trim());
        }

        [Fact]
        public void GetCatalogerInformation_MountPointAddressAndProtocol()
        {
            List<string> lstInfo = new InfrastructureService().GetCatalogerInformation(DemoSession());
            // Order matters: the UNC mount point, then the bare address, then the protocol prefix.
            Assert.Equal(new List<string> { @"\\127.0.0.1\CatalogerPreview", "127.0.0.1", "HTTP://" }, lstInfo);
        }

        [Fact]
        public void GetFacetList_FacetNamesGeneratedFormsTreesAndStrings()
        {
            // The FormBuilder folder is deleted first, so the FormConfiguration.xml checked below
            // must have been written by this call; it is deleted again afterwards.
            string str_FormBuilder = Path.Combine(WebHost.RepoRoot, "install", "DemoTenant", "DAM", "Configuration", "XML", "FormBuilder");
            if (Directory.Exists(str_FormBuilder)) Directory.Delete(str_FormBuilder, true);
            try
            {
                FacetAssociationInfo objInfo = new InfrastructureService().GetFacetList(DemoSession());

                XmlDocument xmlNames = new XmlDocument();
                xmlNames.LoadXml(objInfo.FacetNameList);
                Assert.Equal("true", xmlNames.SelectSingleNode("//FACETNAME[@typename='IMAGEINFO']/@IsMandatory").Value);
                Assert.Equal("Image Information", xmlNames.SelectSingleNode("//FACETNAME[@typename='IMAGEINFO']/@displayname").Value);
                Assert.Equal("false", xmlNames.SelectSingleNode("//FACETNAME[@typename='RIGHTSINFO']/@DefaultExpanded").Value);

                // Two facet forms are generated; IMAGEINFO is picked out by name.
                Assert.Equal(2, objInfo.FacetFormList.Count);
                FacetForm objImage = objInfo.FacetFormList.Find(delegate (FacetForm f) { return f.Name == "IMAGEINFO"; });
                XmlDocument xmlForm = new XmlDocument();
                xmlForm.LoadXml(objImage.FormConfigXML);
                // Primary key and hidden fields are left out; a tree view becomes MultiSelect on its hierarchy.
                Assert.Equal(2, xmlForm.SelectNodes("//Field").Count);
                Assert.Equal("MultiSelect", xmlForm.SelectSingleNode("//Field[@Name='ORIENTATION']/@UIType").Value);
                // The hierarchy ID on the field, 5331, is the NodeData of the tree checked in
                // NamedHeirarchyXML below.
                Assert.Equal("5331", xmlForm.SelectSingleNode("//Field[@Name='ORIENTATION']/@NAMEDHIERARCHYID").Value);
                Assert.Equal("3", xmlForm.SelectSingleNode("//Field[@Name='RESOLUTION']/@DigitsAfterDecimal").Value);
                Assert.Contains("<Form Name=\"DIGITALASSET_RIGHTSINFO\"", File.ReadAllText(Path.Combine(str_FormBuilder, "FormConfiguration.xml")));

                XmlDocument xmlTrees = new XmlDocument();
                xmlTrees.LoadXml(objInfo.NamedHeirarchyXML);
                Assert.NotNull(xmlTrees.SelectSingleNode("//TreeNode[@NodeData='5331']/TreeNode[@Text='Landscape']/TreeNode[@Text='Panorama']"));
                Assert.NotNull(xmlTrees.SelectSingleNode("//TreeNode[@NodeData='5341']/TreeNode[@Text='Rights Managed']"));
                // The separator used between values of a multi-select field.
                Assert.Equal("$AL$", xmlTrees.SelectSingleNode("//MultiSelectSeparator").InnerText);

                XmlDocument xmlStrings = new XmlDocument();
                xmlStrings.LoadXml(objInfo.LocalizationXML);
                // Texts for hierarchy nodes come localized per language, German and English.
                Assert.Equal("Querformat", xmlStrings.SelectSingleNode("//language[@name='German']/string[@id='MD_NH_LANDSCAPE']/@value").Value);
                Assert.Equal("Panorama", xmlStrings.SelectSingleNode("//language[@name='English']/string[@id='MD_NH_PANORAMA']/@value").Value);
            }
            finally
            {
                if (Directory.Exists(str_FormBuilder)) Directory.Delete(str_FormBuilder, true);
            }
        }

        [Fact]
        public void FacetNameWithAmpersandGivesWellFormedList()
        {
            XmlDocument xmlTypes = new XmlDocument();
            // The display name holds an escaped ampersand; the generated list must escape it again
            // so it parses and reads back as "&".
            xmlTypes.LoadXml("<ROOT><TYPE RelationshipName='DIGITALASSET_IMAGEINFO'><TYPENAME>IMAGEINFO</TYPENAME><DISPLAYNAME>Photos &amp; Images</DISPLAYNAME></TYPE></ROOT>");
            XmlDocument xmlNames = new XmlDocument();
            // Constructor arguments follow DemoSession's session ID, user, tenant and language,
            // followed by "DAM".
            xmlNames.LoadXml(new DAMCommonFunctions("1", "5101", "DemoTenant", "en-US", "DAM").PopulateSearchTableListforFacetAssociation(xmlTypes.DocumentElement));
            Assert.Equal("Photos & Images", xmlNames.SelectSingleNode("//FACETNAME[@typename='IMAGEINFO']/@displayname").Value);
        }
    }

    /// <summary>005 VeltaZa through the remoting gateway of the web host (Gateway.aspx): the calls that
    /// need a web request (links, URL encoding).</summary>
    [Collection("web")]
    public class VeltaZaGatewayTests
    {
        /// <summary>
        /// Shared web host supplied by the xUnit "web" collection fixture.
        /// </summary>
        private readonly WebHost m_Host;

        public VeltaZaGatewayTests(WebHost Host)
        {
            m_Host = Host;
        }

        /// <summary>
        /// Posts the service, the method and the arguments serialized as a JSON array; callers cast
        /// the returned token to the expected type.
        /// </summary>
        private JToken Call(string str_Method, params object[] arrArgs)
        {
            Dictionary<string, string> dctFields = new Dictionary<string, string>();
            dctFields["service"] = "VeltaZa.InfrastructureService";
            dctFields["method"] = str_Method;
            dctFields["args"] = JArray.FromObject(arrArgs).ToString();
            return JObject.Parse(m_Host.Post("Gateway.aspx", dctFields))["result"];
        }

        private static JObject SessionJson()
        {
            // Same session fields as DemoSession, as JSON for the gateway.
            return JObject.FromObject(new { SessionID = "1", UserID = "5101", Tenant = "DemoTenant", Language = "en-US" });
        }

        [Fact]
        public void GetJobStatus_UsersJobsWithStatusTextsAndLinks()
        {
            XmlDocument xmlDoc = new XmlDocument();
            // Jobs are passed as comma-separated "name$JBID$id" entries.
            xmlDoc.LoadXml((string)Call("GetJobStatus", SessionJson(), "Spring Shoot$JBID$d1,Logo Batch$JBID$d2,Summer Batch$JBID$d3"));
            // File notifications: only those in error, linked to the job error page.
            XmlNode xmlNotification = xmlDoc.SelectSingleNode("/SEARCHOUTPUTXML/FILENOTIFICATIONCOLLECTION/FILENOTIFICATION");
            // Of the three jobs, only d1 is in error and gives a notification.
            Assert.Equal(1, xmlDoc.SelectNodes("//FILENOTIFICATION").Count);
            Assert.Equal("d1", xmlNotification.Attributes["JOBID"].Value);
            Assert.Equal("MD_CATALOGER_JOBSTATUS_ERROR", xmlNotification.SelectSingleNode("JOBSTATUSDISPLAYTEXTID").InnerText);
            Assert.StartsWith("/DemoTenant/DAM/ASPX/DAM_JobError.aspx?Param=", xmlNotification.SelectSingleNode("LINK").InnerText);
            // Catalog jobs: the session user's only (5404 belongs to another user), by submit time.
            XmlNodeList lstJobs = xmlDoc.SelectNodes("/SEARCHOUTPUTXML/CATALOGJOBCOLLECTION/CATALOGJOB");
            // 5402 comes first, ahead of 5401 and 5403, which is the submit-time order checked
            // here.
            Assert.Equal(new[] { "5402", "5401", "5403" }, new[] { lstJobs[0].SelectSingleNode("CATALOGJOBID").InnerText, lstJobs[1].SelectSingleNode("CATALOGJOBID").InnerText, lstJobs[2].SelectSingleNode("CATALOGJOBID").InnerText });
            Assert.Equal("MD_JOB_INPROGRESS_DISPLAYTEXT", lstJobs[0].SelectSingleNode("JOBSTATUSDISPLAYTEXTID").InnerText);
            Assert.Equal("7", lstJobs[1].Attributes["FILECATALOGCOUNT"].Value);
            Assert.StartsWith("/DemoTenant/DAM/ASPX/DAM_JobDetails.aspx?Param=", lstJobs[1].SelectSingleNode("LINK").InnerText);
            // The third job carries no link.
            Assert.Null(lstJobs[2].SelectSingleNode("LINK"));
        }

        [Fact]
        public void EncodeThenDecodeURL_RoundTripsWithOldSessionID()
        {
            // Encoding hides the plain query behind a single Param value.
            string str_Encoded = (string)Call("EncodeURLForResponseRedirects", "/DemoTenant/DAM/ASPX/DAM_JobError.aspx?UserID=5101&SessionID=77&TenantName=DemoTenant");
            Assert.StartsWith("/DemoTenant/DAM/ASPX/DAM_JobError.aspx?Param=", str_Encoded);
            Assert.DoesNotContain("UserID", str_Encoded);
            // Decoding brings the parameters back in order, with SessionID renamed to
            // OldSessionID.
            Assert.Equal("/DemoTenant/DAM/ASPX/DAM_JobError.aspx?UserID=5101&OldSessionID=77&TenantName=DemoTenant", (string)Call("DecodeURLForResponseRedirects", str_Encoded));
        }
    }
}

/*
 * Tests the common facade classes against the demo tenant: its configuration files on disk and its
 * seeded store entities. Xml parses what a facade returns, Texts collects node texts in document
 * order, and CampaignList runs the filtered campaign list. A facade call's null return means
 * success, and any non-null value is the error text, which every assert follows. Some tests depend
 * on state kept between calls on one facade: filters are used up by a search, and ConfigurationXML
 * and SearchOutputResultXML are read back after GetList. Tests that write files or folders remove
 * them in finally blocks, so a failed assert leaves nothing behind for the next run.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Welbeza.CustomControls;
using Welbeza.Solutions.Facade.CommonFacade;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// 006 CommonFacade against install/DemoTenant: configurations in
    /// DemoSolution/Configuration/XML, seed entities in Store/CommonFacade.xml (campaigns 6201-6204,
    /// users 6101-6102, named hierarchies Region 6301 and CampaignStatus 6311, route 6501).
    /// </summary>
    public class CommonFacadeTests
    {
        /// <summary>
        /// Every facade in these tests is built with this tenant, solution and user. User 6101 is
        /// one of the two seeded users.
        /// </summary>
        private const string Tenant = "DemoTenant";
        private const string Solution = "DemoSolution";
        private const string User = "6101";

        /// <summary>
        /// LoadXml throws on malformed text, so a facade that answers with something that is not
        /// XML fails the test here rather than at a later assert.
        /// </summary>
        private static XmlDocument Xml(string str_Xml)
        {
            XmlDocument objDoc = new XmlDocument();
            objDoc.LoadXml(str_Xml);
            return objDoc;
        }

        /// <summary>
        /// Returns one entry per selected node, in document order, so Assert.Equal on the array
        /// checks both the values and their order. An XPath with no match gives an empty array,
        /// which Assert.Empty relies on.
        /// </summary>
        private static string[] Texts(XmlDocument Doc, string XPath)
        {
            XmlNodeList objNodes = Doc.SelectNodes(XPath);
            string[] arr_Texts = new string[objNodes.Count];
            for (int i = 0; i < objNodes.Count; i++) arr_Texts[i] = objNodes[i].InnerText;
            return arr_Texts;
        }

        /// <summary>
        /// Runs the CampaignList configuration with STATUS_FILTER set to Status. GetList must
        /// succeed before its output is parsed. Passing the session ID lets each caller use its
        /// own.
        /// </summary>
        private static XmlDocument CampaignList(string Status, string Session)
        {
            ListFacade objList = new ListFacade(Session, User, Tenant, "en-US");
            // The placeholder text STATUS_FILTER stands as a FilterValue in the configuration (the
            // date test rewrites it), and AddFilter supplies the value put in its place.
            objList.AddFilter("STATUS_FILTER", Status);
            string str_List;
            Assert.Null(objList.GetList(Solution, "", "CampaignList", out str_List));
            return Xml(str_List);
        }

        #region Main paths
        [Fact]
        public void GetListReturnsTheMatchingSeedRowsFormatted()
        {
            // Two campaigns are Active. The NAME, STARTDATE and USER arrays are index-aligned, so
            // entry i of each belongs to the same row.
            XmlDocument objList = CampaignList("Active", "101");
            Assert.Equal("Campaigns", objList.DocumentElement.GetAttribute("Name"));
            Assert.Equal(new[] { "Autumn Fair", "Spring Launch" }, Texts(objList, "List/Data/Group/Row/Column[@Name='NAME']"));
            // Dates as day month-name year, owners by the tenant's user-name format.
            Assert.Equal(new[] { "05 September 2026", "01 March 2026" }, Texts(objList, "List/Data/Group/Row/Column[@Name='STARTDATE']"));
            Assert.Equal(new[] { "Bo Kim", "Ann Lee" }, Texts(objList, "List/Data/Group/Row/Column[@Name='USER']"));

            // A fresh facade and session with the Planned value shows that the filter value, and
            // not anything left from the first list, decides which rows come back.
            Assert.Equal(new[] { "Summer Sale" }, Texts(CampaignList("Planned", "102"), "List/Data/Group/Row/Column[@Name='NAME']"));
        }

        [Fact]
        public void GetTreeBuildsSearchAndNamedHierarchyTrees()
        {
            string str_Tree;
            // CampaignTree nests the campaigns one level under a root node. Each campaign node has
            // a child node that holds its owner's login.
            TreeFacade objTree = new TreeFacade("103", User, Tenant, "en-US");
            Assert.Null(objTree.GetTree(Solution, "", "CampaignTree", out str_Tree));
            XmlDocument objSearchTree = Xml(str_Tree);
            Assert.Equal(new[] { "Autumn Fair", "Spring Launch", "Summer Sale", "Winter Gala" }, Texts(objSearchTree, "TreeNodes/TreeNode/TreeNode/@Text"));
            // Finds the campaign node by its NodeData, which is the seeded entity ID, and reads
            // the text of its first child.
            Assert.Equal("alee", ((XmlElement)objSearchTree.SelectSingleNode("//TreeNode[@NodeData='6201']/TreeNode")).GetAttribute("Text"));

            // The second tree gets a new facade with obsolete values switched off before GetTree
            // runs.
            objTree = new TreeFacade("103", User, Tenant, "en-US");
            objTree.GetObsoleteValues = false;
            Assert.Null(objTree.GetTree(Solution, "", "RegionTree", out str_Tree));
            XmlDocument objRegionTree = Xml(str_Tree);
            // The root node's NodeData is the named hierarchy's ID. Its children are the top-level
            // values, and the next assert goes one level deeper by Text.
            Assert.Equal("6301", ((XmlElement)objRegionTree.SelectSingleNode("TreeNodes/TreeNode")).GetAttribute("NodeData"));
            Assert.Equal(new[] { "Asia", "Europe" }, Texts(objRegionTree, "TreeNodes/TreeNode/TreeNode/@Text"));
            Assert.Equal(new[] { "France", "Germany" }, Texts(objRegionTree, "//TreeNode[@Text='Europe']/TreeNode/@Text"));
        }

        [Fact]
        public void GanttChartListsCampaignsFromTheConfiguredStartDate()
        {
            string str_Output;
            GanttChartFacade objGantt = new GanttChartFacade("104", User, Tenant, "en-US");
            // Gantt output is the raw search output, not list XML. Only three of the four seeded
            // campaigns come back, ordered by start.
            Assert.Null(objGantt.GetList("CampaignTimeline", out str_Output));
            Assert.Equal(new[] { "Spring Launch", "Summer Sale", "Autumn Fair" }, Texts(Xml(str_Output), "SEARCHOUTPUTXML/CAMPAIGNCOLLECTION/CAMPAIGN/NAME"));
        }

        [Fact]
        public void SearchConfigurationAnswersSearchesFromTheStore()
        {
            SearchConfiguration objSearch = new SearchConfiguration("105", User, Tenant, "en-US");
            string str_Output = null;
            // The request selects NAME under the alias TITLE, keeps BUDGET above 5000, sorts by
            // BUDGET descending, and follows CAMPAIGN_OWNER to read each owner's LOGINNAME.
            Assert.Null(objSearch.GetHierarchialData(@"<SEARCH><TARGETOBJECT>CAMPAIGN</TARGETOBJECT><TARGETENTITY>
                <SELECTLIST><EXPRESSION><FIELDNAME>NAME</FIELDNAME><ALIAS>TITLE</ALIAS></EXPRESSION></SELECTLIST>
                <FILTERLIST><FILTER><EXPRESSION>BUDGET</EXPRESSION><OPERATOR>GREATERTHAN</OPERATOR><EXPRESSIONVALUE>5000</EXPRESSIONVALUE></FILTER></FILTERLIST>
                <SORTLIST><SORTEXPRESSION><COLUMNNAME>BUDGET</COLUMNNAME><SORTORDER>DESC</SORTORDER></SORTEXPRESSION></SORTLIST>
                <RELATIONSHIP NAME='CAMPAIGN_OWNER'><SELECTLIST><EXPRESSION><FIELDNAME>LOGINNAME</FIELDNAME><ALIAS>LOGINNAME</ALIAS></EXPRESSION></SELECTLIST></RELATIONSHIP>
                </TARGETENTITY></SEARCH>", ref str_Output));
            XmlDocument objResult = Xml(str_Output);
            // The budgets are 20000, 12500.5, 8000 and 3000. The filter drops the 3000 campaign,
            // and the descending sort gives Winter Gala, Spring Launch, Summer Sale.
            Assert.Equal(new[] { "Winter Gala", "Spring Launch", "Summer Sale" }, Texts(objResult, "CAMPAIGNCOLLECTION/CAMPAIGN/TITLE"));
            // Owner logins follow the same row order, nested as CAMPAIGN_OWNER/USER under each
            // campaign.
            Assert.Equal(new[] { "alee", "alee", "bkim" }, Texts(objResult, "CAMPAIGNCOLLECTION/CAMPAIGN/CAMPAIGN_OWNER/USER/LOGINNAME"));

            // Stored procedure parameters go in as NAME/VALUE pairs. Looking up the second seeded
            // user's login yields user ID 6102.
            Assert.Null(objSearch.GetDataUsingStoredProcedure("usp_GetUser", "<PARAMETERCOLLECTION><PARAMETER><NAME>LOGINNAME</NAME><VALUE>bkim</VALUE></PARAMETER></PARAMETERCOLLECTION>", ref str_Output));
            Assert.Equal(new[] { "6102" }, Texts(Xml(str_Output), "USERCOLLECTION/USER/USERID"));

            // The configured SearchTarget becomes a SEARCHCOLLECTION request that DoSearch answers.
            XmlDocument objConfig = Xml(File.ReadAllText(objSearch.GetConfigurationXMLPath(Solution, "", "ListConfiguration")).Replace("STATUS_FILTER", "Closed"));
            XmlDocument objInput = new XmlDocument();
            // Fills objInput in place. The expected nesting is INPUTXML/SEARCHCOLLECTION/SEARCH.
            objSearch.PrepareSearchInputXml(objConfig.SelectSingleNode("//Configuration[@Name='CampaignList']"), null, objInput);
            Assert.Equal("CAMPAIGN", objInput.SelectSingleNode("INPUTXML/SEARCHCOLLECTION/SEARCH/TARGETOBJECT").InnerText);
            Assert.Null(objSearch.DoSearch(objInput.OuterXml, ref str_Output));
            // Only one seeded campaign is Closed.
            Assert.Equal(new[] { "Winter Gala" }, Texts(Xml(str_Output), "SEARCHOUTPUTXML/CAMPAIGNCOLLECTION/CAMPAIGN/NAME"));

            // The path is used with file names appended directly, so it ends in a separator.
            string str_UserFolder = Welbeza.Solutions.ALSolutionCommon.GetDataFolderPath(Tenant, "6102");
            try
            {
                // Writes the user's XML and the tenant's password policies file into that user's
                // data folder.
                Assert.Null(objSearch.UpdateUserDataXML("6102"));
                Assert.Equal("bkim", Xml(File.ReadAllText(str_UserFolder + "6102.xml")).SelectSingleNode("USER/LOGINNAME").InnerText);
                Assert.True(File.Exists(str_UserFolder + Tenant + "_PasswordPolicies.xml"));
            }
            finally
            {
                // Removing the folder even after a failure keeps later runs, and the unknown-user
                // test, from seeing a stale file.
                if (Directory.Exists(str_UserFolder)) Directory.Delete(str_UserFolder, true);
            }
        }

        [Fact]
        public void InitializeTabAppliesTheTabConfiguration()
        {
            ALTab objTab = new ALTab();
            foreach (string str_ID in new[] { "pnlDetails", "pnlBudget", "pnlHistory" })
            {
                // Panel IDs are what the tab configuration refers to. Three are added in this
                // order.
                objTab.Controls.Add(new ALPanel { ID = str_ID });
            }
            // ScreenName Budget goes with the budget panel being the one selected.
            TabFacade objFacade = new TabFacade("106", User, Tenant, "en-US") { TabName = "CampaignTabs", SolutionName = Solution, ScreenName = "Budget" };
            // InitializeTab takes the tab by ref and sets its layout, size, border, selected tab
            // and tab list.
            objFacade.InitializeTab(ref objTab);

            Assert.Equal(ALTab.TabLayout.Strip, objTab.Layout);
            Assert.Equal(ALTab.TabSize.Small, objTab.Size);
            Assert.False(objTab.ShowbodyBorder);
            Assert.Equal("pnlBudget", objTab.SelectedTabName);
            // Hidden panels drop out; the others come in TabOrder with localized captions.
            Assert.Equal(new[] { "Budget", "Campaign details" }, objTab.Tabs.ConvertAll(p => p.DisplayText).ToArray());
            // Only the first tab is checked for postback.
            Assert.True(objTab.Tabs[0].AutoPostback);
        }

        /// <summary>
        /// Four fields: ROWID is the mandatory integer key, AMOUNT is a float, REGION is a
        /// drop-down tied to named hierarchy 6301 with PATH values, and SECRET is hidden.
        /// </summary>
        private const string TypeInfo = @"<TYPE><FIELDCOLLECTION>
            <FIELD><FIELDNAME>ROWID</FIELDNAME><FIELDUITYPE>EDITBOX</FIELDUITYPE><DISPLAYNAME>Row</DISPLAYNAME><FIELDTYPE>INTEGER</FIELDTYPE><ISMANDATORY>true</ISMANDATORY><ISNAMEDHIERARCHY>false</ISNAMEDHIERARCHY></FIELD>
            <FIELD><FIELDNAME>AMOUNT</FIELDNAME><FIELDUITYPE>EDITBOX</FIELDUITYPE><DISPLAYNAME>Amount</DISPLAYNAME><FIELDTYPE>FLOAT</FIELDTYPE><ISMANDATORY>true</ISMANDATORY><ISNAMEDHIERARCHY>false</ISNAMEDHIERARCHY></FIELD>
            <FIELD><FIELDNAME>REGION</FIELDNAME><FIELDUITYPE>DROPDOWNLIST</FIELDUITYPE><DISPLAYNAME>Region</DISPLAYNAME><FIELDTYPE>STRING</FIELDTYPE><ISMANDATORY>false</ISMANDATORY><ISNAMEDHIERARCHY>true</ISNAMEDHIERARCHY><NAMEDHIERARCHYID>6301</NAMEDHIERARCHYID><NHVALUETYPE>PATH</NHVALUETYPE></FIELD>
            <FIELD><FIELDNAME>SECRET</FIELDNAME><FIELDUITYPE>HIDDEN</FIELDUITYPE><DISPLAYNAME>Secret</DISPLAYNAME><FIELDTYPE>STRING</FIELDTYPE><ISMANDATORY>false</ISMANDATORY><ISNAMEDHIERARCHY>false</ISNAMEDHIERARCHY></FIELD>
            </FIELDCOLLECTION></TYPE>";

        [Fact]
        public void FacetSeriesListConfigurationAndExcelTemplate()
        {
            FacetSeries_Form objForm = new FacetSeries_Form("107", User, Tenant, "en-US");
            XPathNavigator objNav = new XPathDocument(new StringReader(TypeInfo)).CreateNavigator().SelectSingleNode("TYPE");
            // Builds an inline list for object PAYMENT related through CAMPAIGN_PAYMENT, keyed on
            // ROWID. The navigator is passed by ref.
            XmlDocument objConfig = Xml(objForm.PrepareListConfiguration("PAYMENT", "CAMPAIGN_PAYMENT", "ROWID", ref objNav, "CampaignForm", "INLINE", ""));
            // The hidden SECRET field gets no display column. The key column stays.
            Assert.Equal(new[] { "ROWID", "AMOUNT", "REGION" }, Texts(objConfig, "Configuration/DisplayLayout/List/DisplayColumns/TargetObject/Column/@Name"));
            // 1000 px shared by the two selected fields (the key and hidden fields are not counted).
            Assert.Equal(new[] { "", "500px", "500px" }, Texts(objConfig, "//Column/@Width"));
            // The drop-down column carries its named hierarchy ID, so the list can fill its items.
            Assert.Equal("6301", ((XmlElement)objConfig.SelectSingleNode("//Column[@Name='REGION']")).GetAttribute("NAMEDHIERARCHYID"));
            // The header's selection name is the key field with a CB_ prefix.
            Assert.Equal("CB_ROWID", ((XmlElement)objConfig.SelectSingleNode("//Header")).GetAttribute("SelectionName"));

            // bln_Created records whether this test made the folder. Cleanup then deletes only
            // what the test added: the whole folder if it was new, otherwise just the template.
            string str_Folder = Welbeza.ALCommon.GetInstallationDir() + Tenant + "/" + Solution + "/Configuration/XML/FormBuilder/";
            bool bln_Created = !Directory.Exists(str_Folder);
            Directory.CreateDirectory(str_Folder);
            try
            {
                objForm.PrepareExcelImportTemplate("PAYMENT", "ROWID", ref objNav, "CampaignForm", Solution);
                // The template is read as text, and its cells are checked by their content.
                string str_Template = File.ReadAllText(str_Folder + "CampaignForm_PAYMENT_FacetSeries_ImportExcelTemplate.xls");
                // AMOUNT appears by its display name and SECRET by its field name, while the key
                // field's display name Row is absent.
                Assert.Contains(">Amount<", str_Template);
                Assert.Contains(">SECRET<", str_Template);
                Assert.DoesNotContain(">Row<", str_Template);
            }
            finally
            {
                if (bln_Created) Directory.Delete(str_Folder, true);
                else File.Delete(str_Folder + "CampaignForm_PAYMENT_FacetSeries_ImportExcelTemplate.xls");
            }
        }

        [Fact]
        public void NamedHierarchyRoundTripsThroughTheStore()
        {
            Configuration objConfiguration = new Configuration("108", User, Tenant, "en-US");
            // A GUID suffix makes the name unique, so repeated runs against the shared store do
            // not collide.
            string str_Name = "Channel" + Guid.NewGuid().ToString("N");
            // Print has a display text ID and Web has an empty one.
            string str_Hierarchy = "<ROOT><NAME>" + str_Name + "</NAME><DISPLAYTEXTID/><NAMEDHIERARCHYVALUECOLLECTION>"
                + "<NAMEDHIERARCHYVALUE><NAME>Print</NAME><DISPLAYTEXTID>Channel_Print</DISPLAYTEXTID></NAMEDHIERARCHYVALUE>"
                + "<NAMEDHIERARCHYVALUE><NAME>Web</NAME><DISPLAYTEXTID/></NAMEDHIERARCHYVALUE></NAMEDHIERARCHYVALUECOLLECTION></ROOT>";
            // Creation writes the IDs back into the ref string: NAMEDHIERARCHYID on the root and
            // one on each value.
            Assert.Null(objConfiguration.CreateNamedHierarchy(ref str_Hierarchy));
            XmlDocument objCreated = Xml(str_Hierarchy);
            string str_ID = objCreated.SelectSingleNode("ROOT/NAMEDHIERARCHYID").InnerText;

            // Each Item's Value is that value's own ID, not its name. The DisplayTextID attribute
            // appears only where the ID is non-empty, so Web's Item has none.
            Assert.Equal("<Item DisplayTextID=\"Channel_Print\"><DisplayValue>Print</DisplayValue><Value>" + objCreated.SelectSingleNode("//NAMEDHIERARCHYVALUE[NAME='Print']/NAMEDHIERARCHYID").InnerText + "</Value></Item>"
                + "<Item><DisplayValue>Web</DisplayValue><Value>" + objCreated.SelectSingleNode("//NAMEDHIERARCHYVALUE[NAME='Web']/NAMEDHIERARCHYID").InnerText + "</Value></Item>",
                objConfiguration.Get_ControlSpecific_NamedHierarchyValueXml(str_Name, "Form"));

            // An update replaces the value list: Web is renamed, Print dropped.
            objCreated.SelectSingleNode("//NAMEDHIERARCHYVALUE[NAME='Web']/NAME").InnerText = "Online";
            // The whole edited document is sent back as the update, so the value list it holds
            // replaces the stored list.
            objCreated.SelectSingleNode("//NAMEDHIERARCHYVALUECOLLECTION").RemoveChild(objCreated.SelectSingleNode("//NAMEDHIERARCHYVALUE[NAME='Print']"));
            string str_Update = objCreated.OuterXml;
            Assert.Null(objConfiguration.UpdateNamedHierarchy(ref str_Update, false));
            string str_Read = null;
            // Reads back by name rather than ID, so the name lookup is checked as well.
            Assert.Null(objConfiguration.GetNamedHierarchyByName(str_Name, ref str_Read));
            Assert.Equal(new[] { "Online" }, Texts(Xml(str_Read), "ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE/NAME"));

            Assert.Null(objConfiguration.DeleteNamedHierarchy(Convert.ToUInt64(str_ID)));
            // After deletion, the lookup by name answers with an error.
            Assert.NotNull(objConfiguration.GetNamedHierarchyByName(str_Name, ref str_Read));
        }

        [Fact]
        public void ConfigurationEntriesRoundTrip()
        {
            ALConfiguration objConfiguration = new ALConfiguration("109", User, Tenant, "en-US");
            string str_Value;
            // Entries are found by name and category. The seed holds DefaultPageSize under List.
            Assert.Null(objConfiguration.ReadConfiguration("DefaultPageSize", "List", false, out str_Value));
            Assert.Equal("20", str_Value);

            string str_Name = "Theme" + Guid.NewGuid().ToString("N");
            string str_Collection = "<CONFIGURATIONCOLLECTION><CONFIGURATION><NAME>" + str_Name + "</NAME><CATEGORY>UI</CATEGORY><VALUE>Blue</VALUE></CONFIGURATION></CONFIGURATIONCOLLECTION>";
            // Creation writes the new CONFIGURATIONID into the ref collection.
            Assert.Null(objConfiguration.CreateConfiguration(ref str_Collection));
            Assert.NotEmpty(Xml(str_Collection).SelectSingleNode("//CONFIGURATIONID").InnerText);
            // Creating the same name and category again fails.
            Assert.NotNull(objConfiguration.CreateConfiguration(ref str_Collection));

            str_Collection = str_Collection.Replace(">Blue<", ">Green<");
            // The update carries the ID that creation wrote in.
            Assert.Null(objConfiguration.UpdateConfiguration(ref str_Collection));
            // ReadConfigurations takes a collection of name and category queries and answers with
            // the matching entries.
            Assert.Null(objConfiguration.ReadConfigurations("<CONFIGURATIONCOLLECTION><CONFIGURATION><NAME>" + str_Name + "</NAME><CATEGORY>UI</CATEGORY></CONFIGURATION></CONFIGURATIONCOLLECTION>", out str_Value));
            Assert.Equal(new[] { "Green" }, Texts(Xml(str_Value), "CONFIGURATIONCOLLECTION/CONFIGURATION/VALUE"));

            Assert.Null(objConfiguration.DeleteConfiguration(ref str_Collection));
            // After deletion, a read of the same name and category answers with an error.
            Assert.NotNull(objConfiguration.ReadConfiguration(str_Name, "UI", false, out str_Value));
        }

        [Fact]
        public void RoutesRoundTrip()
        {
            MyRouteFacade objRoutes = new MyRouteFacade("110", User, Tenant, "en-US");
            // A random owner made of a 9 and six more digits, such as 9123456, keeps this run's
            // route apart from others. GetAllRoutes filtered by owner then sees only this route.
            string str_Owner = "9" + new Random().Next(100000, 999999);
            // Members are listed with sequence 2 first.
            string str_Route = "<ROUTE><ROUTENAME>Legal</ROUTENAME><OWNERID>" + str_Owner + "</OWNERID><ROUTE_MEMBER TYPE='RELATION'>"
                + "<USERONROUTE><USERID>6102</USERID><SEQUENCE>2</SEQUENCE></USERONROUTE><USERONROUTE><USERID>6101</USERID><SEQUENCE>1</SEQUENCE></USERONROUTE></ROUTE_MEMBER></ROUTE>";
            Assert.Null(objRoutes.CreateRoute(ref str_Route));
            string str_RouteID = Xml(str_Route).SelectSingleNode("ROUTE/ROUTEID").InnerText;

            string str_Routes;
            Assert.Null(objRoutes.GetAllRoutes("<ROUTE><OWNERID>" + str_Owner + "</OWNERID></ROUTE>", out str_Routes));
            // Users come back ordered by SEQUENCE: 6101 (sequence 1) before 6102.
            Assert.Equal(new[] { "6101", "6102" }, Texts(Xml(str_Routes), "ROUTECOLLECTION/ROUTE/ROUTE_MEMBER/USERONROUTE/USERID"));

            // The update sends only the ID and the new name.
            string str_Update = "<ROUTE><ROUTEID>" + str_RouteID + "</ROUTEID><ROUTENAME>Legal review</ROUTENAME></ROUTE>";
            Assert.Null(objRoutes.UpdateRoute(ref str_Update));
            Assert.Null(objRoutes.GetRoute("<ROUTE><ROUTEID>" + str_RouteID + "</ROUTEID></ROUTE>", out str_Routes));
            Assert.Equal("Legal review", Xml(str_Routes).SelectSingleNode("ROUTECOLLECTION/ROUTE/ROUTENAME").InnerText);

            Assert.Null(objRoutes.DeleteRoute(str_RouteID));
            // After deletion, GetRoute by ID answers with an error.
            Assert.NotNull(objRoutes.GetRoute("<ROUTE><ROUTEID>" + str_RouteID + "</ROUTEID></ROUTE>", out str_Routes));
        }

        [Fact]
        public void FileTransferCopiesTheListedFiles()
        {
            string str_Folder = Path.Combine(Path.GetTempPath(), "cf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(str_Folder);
            try
            {
                File.WriteAllText(Path.Combine(str_Folder, "brief.txt"), "brief");
                // The test does not create the out folder, so GetFile must make it. The file is
                // copied there under its NAME.
                FileTransfer objTransfer = new FileTransfer("111", User, Tenant, "en-US") { GetFilePath = Path.Combine(str_Folder, "out") };
                string str_Files = "<FILECOLLECTION><FILE><PATH>" + Path.Combine(str_Folder, "brief.txt") + "</PATH><NAME>brief.txt</NAME></FILE></FILECOLLECTION>";
                Assert.Null(objTransfer.GetFile(ref str_Files));
                Assert.Equal("brief", File.ReadAllText(Path.Combine(str_Folder, "out", "brief.txt")));

                string str_Jobs = null;
                // Jobs are folders under the mount folder's per-login folder. GetPendingJobInfo
                // reports the job folder's name.
                Directory.CreateDirectory(Path.Combine(str_Folder, "mount", "alee", "job1"));
                Assert.Null(objTransfer.GetPendingJobInfo(Path.Combine(str_Folder, "mount"), "alee", ref str_Jobs, true));
                Assert.Equal(new[] { "job1" }, Texts(Xml(str_Jobs), "JOBCOLLECTION/JOB/NAME"));

                str_Files = "<FILECOLLECTION><FILE><PATH>" + Path.Combine(str_Folder, "missing.txt") + "</PATH></FILE></FILECOLLECTION>";
                // A listed file that does not exist makes FileFacade.GetFile answer with an error.
                Assert.NotNull(new FileFacade("111", User, Tenant, "en-US").GetFile(ref str_Files));
            }
            finally
            {
                Directory.Delete(str_Folder, true);
            }
        }

        [Fact]
        public void DynamicRenderingResizesTheImage()
        {
            string str_Source = Path.Combine(Path.GetTempPath(), "cf-" + Guid.NewGuid().ToString("N") + ".png");
            // A blank 200 by 100 bitmap is saved as the source image.
            using (Bitmap objImage = new Bitmap(200, 100))
            {
                objImage.Save(str_Source);
            }
            string str_Rendered = null;
            try
            {
                // The request is a 50 by 50 box. Keeping the aspect ratio, 200x100 scaled by
                // 50/200 = 0.25 gives 50x25, as asserted below.
                Assert.Null(new DynamicRendering("112", User, Tenant, "en-US").Dynamic_Rendering(str_Source, 50, 50, 72, "PNG", false, "", out str_Rendered));
                // Disposing the image releases the rendered file before the finally block deletes
                // it.
                using (Image objRendered = Image.FromFile(str_Rendered))
                {
                    Assert.Equal(new[] { 50, 25 }, new[] { objRendered.Width, objRendered.Height });
                }
                // A source that does not exist answers with an error.
                Assert.NotNull(new DynamicRendering("112", User, Tenant, "en-US").Dynamic_Rendering(str_Source + ".none", 50, 50, 72, "PNG", false, "", out str_Rendered));
            }
            finally
            {
                File.Delete(str_Source);
                if (str_Rendered != null) File.Delete(str_Rendered);
            }
        }

        [Fact]
        public void BaseFacadeHelpers()
        {
            ListFacade objFacade = new ListFacade("113", User, Tenant, "en-US") { SolutionName = Solution };
            // The configuration path ends in the configuration name plus .xml.
            Assert.EndsWith("ListConfiguration.xml", objFacade.GetConfigurationXMLPath(Solution, "", "ListConfiguration"));
            Assert.StartsWith("http://", objFacade.GetWebServiceURL("ALSearchWS"));
            // The timeout is in milliseconds: 3600000 is one hour.
            Assert.Equal(3600000, objFacade.GetWebServiceTimeout());
            // The parameters come from the constructor arguments and SolutionName, in the order
            // TenantName, UserID, SessionID, Language, SolutionName.
            Assert.Equal("TenantName=DemoTenant&UserID=6101&SessionID=113&Language=en-US&SolutionName=DemoSolution", objFacade.AppendStandardParamforURL());

            string str_Stored, str_Shown;
            string[] arr_Items;
            // "a, b" is split on ", " into items and rejoined with MultiSelectSeparator for
            // storage.
            Assert.Null(objFacade.ConvertSeparatorToDelimiterSeparator("a, b", ", ", out str_Stored, out arr_Items, true));
            Assert.Equal("a" + objFacade.MultiSelectSeparator + "b", str_Stored);
            Assert.Equal(new[] { "a", "b" }, arr_Items);
            // Reverses the conversion: the stored items are joined with "; " for display.
            Assert.Null(objFacade.ConvertDelimiterSeparatorToSeparator(str_Stored, "; ", out str_Shown, out arr_Items, false));
            Assert.Equal("a; b", str_Shown);
        }
        #endregion

        #region Rules and error paths
        [Fact]
        public void GetList_UnknownConfigurationOrFailingSearchAnswersErrorAndEmptyHeaderHasNoRows()
        {
            ListFacade objList = new ListFacade("120", User, Tenant, "en-US");
            string str_List;
            // An unknown configuration name answers with the literal "Error" and gives no list.
            Assert.Equal("Error", objList.GetList(Solution, "", "NoSuchList", out str_List));
            Assert.Null(str_List);

            string str_Header = null;
            // The header is built from the configuration alone: four columns and NumberOfRows 0.
            objList.ReturnHeaderForEmptyList(Solution, "", "CampaignList", ref str_Header);
            XmlDocument objHeader = Xml(str_Header);
            Assert.Equal(4, objHeader.SelectNodes("List/Header/Column").Count);
            Assert.Equal("0", objHeader.DocumentElement.GetAttribute("NumberOfRows"));

            // Sandbox rows (edited, not yet saved) are listed from their column values.
            Welbeza.ALSandbox.UpdatedData objEdited = new Welbeza.ALSandbox.UpdatedData();
            objEdited.ColumnValueList["NAME"] = "Draft campaign";
            string str_Sandbox;
            objList.PrepareListXmlFromSandBox(objList.GetConfigurationXML(Solution, "", "CampaignList"), new System.Collections.Generic.List<Welbeza.ALSandbox.UpdatedData> { objEdited }, out str_Sandbox);
            // STATUS was never set on the edited row, so its column comes out empty.
            Assert.Equal(new[] { "Draft campaign", "" }, Texts(Xml(str_Sandbox), "List/Data/Group/Row/Column[@Name='NAME' or @Name='STATUS']"));

            // A failing search (here: the filter text replace empties the target object) reaches
            // the GetList caller as its return value, with no list.
            objList = new ListFacade("121", User, Tenant, "en-US");
            objList.AddFilter("\"CAMPAIGN\"", "\"\"");
            Assert.NotNull(objList.GetList(Solution, "", "CampaignList", out str_List));
            Assert.Null(str_List);
        }

        [Fact]
        public void GetList_FiltersRelatedObjectsAndForgetsFiltersAfterEachSearch()
        {
            ListFacade objList = new ListFacade("122", User, Tenant, "en-US");
            string str_List;
            objList.AddFilter("OWNER_FILTER", "bkim");
            Assert.Null(objList.GetList(Solution, "", "CampaignsByRegion", out str_List));
            XmlDocument objOwned = Xml(str_List);
            // The other user's two campaigns, in descending budget order.
            Assert.Equal(new[] { "Summer Sale", "Autumn Fair" }, Texts(objOwned, "List/Data/Group/Row/Column[@Name='NAME']"));
            // The drop-down column offers the current (not obsolete) values of its named hierarchy.
            Assert.Equal(new[] { "Asia", "Europe" }, Texts(objOwned, "List/Header/Column[@Name='REGION']/Item/@Text"));
            Assert.Equal("Asia", ((XmlElement)objOwned.SelectSingleNode("List/Data/Group/Row/Column[@Name='REGION']")).GetAttribute("SelectedText"));

            // Without a new AddFilter, the same call lists no rows, because the earlier filter was
            // used up by the first search.
            Assert.Null(objList.GetList(Solution, "", "CampaignsByRegion", out str_List));
            Assert.Empty(Texts(Xml(str_List), "List/Data/Group/Row"));

            // Leaving out the LOGINNAME filter removes the owner condition, so all four campaigns
            // are listed.
            objList.AddFilterToAvoid("LOGINNAME");
            Assert.Null(objList.GetList(Solution, "", "CampaignsByRegion", out str_List));
            Assert.Equal(4, Xml(str_List).SelectNodes("List/Data/Group/Row").Count);

            // A status column mapped to a named hierarchy carries each value's display text ID.
            Assert.Equal("Status_Planned", ((XmlElement)CampaignList("Planned", "122").SelectSingleNode("//Row/Column[@Name='STATUS']")).GetAttribute("DisplayTextID"));
        }

        [Fact]
        public void Dates_EqualDateFilterCoversTheWholeDayAndValuesFollowTenantFormats()
        {
            ListFacade objList = new ListFacade("123", User, Tenant, "en-US");
            // Turns the STATUS text filter into an EQUALTO date filter on STARTDATE, with the date
            // given as day, month and year parts.
            string str_Config = objList.GetConfigurationXML(Solution, "", "CampaignList")
                .Replace("<Filter Name=\"STATUS\" Operator=\"EQUALTO\" UIType=\"TEXT\">", "<Filter Name=\"STARTDATE\" Operator=\"EQUALTO\" UIType=\"DATE\">")
                .Replace("<FilterValue>STATUS_FILTER</FilterValue>", "<FilterValue><Date><Day>5</Day><Month>9</Month><Year>2026</Year></Date></FilterValue>");
            // The returned request fragment is wrapped with SESSIONINFO naming the tenant before
            // it is searched.
            XmlDocument objInput = Xml("<INPUTXML>" + objList.PrepareSearchInputXml(str_Config) + "<SESSIONINFO TenantName='DemoTenant'/></INPUTXML>");
            // A date EQUALTO becomes INRANGE with two values, so the whole day is matched rather
            // than one instant.
            Assert.Equal("INRANGE", objInput.SelectSingleNode("//FILTER/OPERATOR").InnerText);
            Assert.Equal(2, objInput.SelectNodes("//FILTER/FIELDVALUE/VALUE").Count);
            string str_Output = null;
            Assert.Null(new SearchConfiguration("123", User, Tenant, "en-US").DoSearch(objInput.OuterXml, ref str_Output));
            Assert.Equal(new[] { "Autumn Fair" }, Texts(Xml(str_Output), "//CAMPAIGN/NAME"));

            // The Date field is shown in the tenant's date format, and COST as a float with two
            // decimals.
            XmlNode objFields = Xml("<AdditionalFieldInformation><Field Name='START' NavigationPath='STARTDATE' FieldType='Date'/>"
                + "<Field Name='COST' NavigationPath='BUDGET' FieldType='Float' NumberDecimalDigits='2'/></AdditionalFieldInformation>").DocumentElement;
            XmlNode objRecord = Xml("<CAMPAIGN><STARTDATE><DAY>5</DAY><MONTH>9</MONTH><YEAR>2026</YEAR></STARTDATE><BUDGET>12500.5</BUDGET></CAMPAIGN>").DocumentElement;
            // Each $AL$name$AL$ marker is replaced by the record's value at that field's
            // NavigationPath. 12500.5 becomes 12,500.50, with a group separator and two digits,
            // and the date comes out month/day/year.
            Assert.Equal("09/05/2026 - 12,500.50", new TreeFacade("123", User, Tenant, "en-US").GetFormattedDataColumnValue("$AL$START$AL$ - $AL$COST$AL$", objFields, objRecord));
        }

        [Fact]
        public void OrderClause_NumbersRowsByAnIntegerColumnAndKeepsThemForOtherValues()
        {
            ListFacade objList = new ListFacade("125", User, Tenant, "en-US");
            objList.AddFilterToAvoid("LOGINNAME");
            string str_List;
            Assert.Null(objList.GetList(Solution, "", "CampaignsByRegion", out str_List));
            // Rows come in budget order 20000, 12500.5, 8000, 3000.
            string str_Config = objList.ConfigurationXML.Replace(" PageSize=\"2\"", "");
            string str_Output = objList.SearchOutputResultXML;
            // With 12500.5 turned into 12500, every budget is a whole number and can be ordered.
            string str_Whole = str_Output.Replace("12500.5", "12500");
            objList.PrepareListXml(str_Config.Replace("</List>", "<OrderClause><Column Name=\"BUDGET\" OrderType=\"Ascending\" /></OrderClause></List>"), str_Whole, out str_List);
            // Order ranks each row by BUDGET while the rows stay in place. Ascending over 20000,
            // 12500, 8000, 3000 gives 4, 3, 2, 1.
            Assert.Equal(new[] { "4", "3", "2", "1" }, Texts(Xml(str_List), "List/Data/Group/Row/@Order"));
            // Descending over 20000, 12500, 8000, 30000 ranks the last row first, giving 2, 3, 4,
            // 1.
            objList.PrepareListXml(str_Config.Replace("</List>", "<OrderClause><Column Name=\"BUDGET\" OrderType=\"Descending\" /></OrderClause></List>"), str_Whole.Replace(">3000<", ">30000<"), out str_List);
            Assert.Equal(new[] { "2", "3", "4", "1" }, Texts(Xml(str_List), "List/Data/Group/Row/@Order"));
            // A decimal value cannot be ordered as a whole number: the rows keep their order.
            objList.PrepareListXml(str_Config.Replace("</List>", "<OrderClause><Column Name=\"BUDGET\" OrderType=\"Ascending\" /></OrderClause></List>"), str_Output, out str_List);
            Assert.Equal(new[] { "1", "2", "3", "4" }, Texts(Xml(str_List), "List/Data/Group/Row/@Order"));
        }

        [Fact]
        public void UpdateUserDataXML_UnknownUserSavesNothingAndAnswersAnError()
        {
            string str_UserFolder = Welbeza.Solutions.ALSolutionCommon.GetDataFolderPath(Tenant, "6199");
            try
            {
                // 6199 is not a seeded user, so UpdateUserDataXML answers with an error.
                Assert.NotNull(new SearchConfiguration("126", User, Tenant, "en-US").UpdateUserDataXML("6199"));
                // No user file may be written on failure.
                Assert.False(File.Exists(str_UserFolder + "6199.xml"));
            }
            finally
            {
                if (Directory.Exists(str_UserFolder)) Directory.Delete(str_UserFolder, true);
            }
        }

        [Fact]
        public void GroupAndPage_ListRowsByColumnValueAndByPageSize()
        {
            ListFacade objList = new ListFacade("124", User, Tenant, "en-US");
            // Leaving out the STATUS filter lists all four campaigns.
            objList.AddFilterToAvoid("STATUS");
            string str_List, str_Grouped = null;
            Assert.Null(objList.GetList(Solution, "", "CampaignList", out str_List));
            // GroupXML returns true and fills the ref string with one Group per distinct STATUS
            // value.
            Assert.True(objList.GroupXML(str_List, ref str_Grouped, "STATUS"));
            XmlDocument objGrouped = Xml(str_Grouped);
            Assert.Equal(new[] { "Active", "Planned", "Closed" }, Texts(objGrouped, "List/Data/Group/@Value"));
            // EndRow is cumulative: two Active rows end at 2, one Planned at 3, one Closed at 4.
            Assert.Equal(new[] { "2", "3", "4" }, Texts(objGrouped, "List/Data/Group/@EndRow"));

            objList.AddFilterToAvoid("LOGINNAME");
            Assert.Null(objList.GetList(Solution, "", "CampaignsByRegion", out str_List));
            XmlDocument objPage;
            int int_Total, int_PageSize;
            // Page 2 at page size 2 holds rows 3 and 4 of the four, in budget order. The total and
            // the page size come back as out values.
            objList.PrepareListPageXml(objList.ConfigurationXML, 2, Xml(objList.SearchOutputResultXML), out objPage, out int_Total, out int_PageSize);
            Assert.Equal(new[] { 4, 2 }, new[] { int_Total, int_PageSize });
            Assert.Equal(new[] { "Summer Sale", "Autumn Fair" }, Texts(objPage, "List/Data/Group/Row/Column[@Name='NAME']"));
            Assert.Equal("2", objPage.DocumentElement.GetAttribute("CurrentPageNumber"));
        }
        #endregion
    }
}

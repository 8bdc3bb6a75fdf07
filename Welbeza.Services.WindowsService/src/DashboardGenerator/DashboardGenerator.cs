/*
 * Builds the HTML for one user dashboard, a strip of page tabs above a set of page bodies, and
 * returns it with any error XML through the thread context's OutputData. Invoke reads the
 * dashboard definition by name from the context's cache manager and picks the selected page. It
 * also decides whether every page or only the selected one is generated, and queues a context per
 * page on a PageGenerator before waiting on it. PrepareDashboardHTML then reads each page
 * context's OutputData to write tabs, bodies and imported page files, while
 * PrepareDashboardInvalidHTML covers a dashboard with no ID. Dashboard-level failures go through
 * PrepareError, and Invoke's finally block nests dashboard and page errors in one DASHBOARD
 * element and supplies fallback HTML when no contents were produced.
 */
using System;
using System.Xml;
using System.Text;
using System.Configuration;
using System.Collections.Generic;
using Welbeza.Services.Engines;
using ALEngine = Welbeza.Services.Engines;

using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon;
using Welbeza.Diagnostic;


namespace Welbeza.Services.WindowsService.DashboardGenerator
{
    /// <summary>
    /// Runs as one generator job per dashboard; Invoke takes a GeneratorThreadContextData and
    /// reports its result and errors through that object's OutputData rather than a return value.
    /// </summary>
    public class DashboardGenerator : Generator
    {
        /// <summary>
        /// Fallback HTML from the Dashboardgenerationfailed app setting, used as DashboardContents
        /// when a run ends with errors and no contents; if the key is missing it is null, and new
        /// StringBuilder(null) gives an empty builder.
        /// </summary>
        private string ErrorMessageHTML;

        /// <summary>
        /// The count goes to the Generator base unchanged; the fallback HTML is read once here, so
        /// later changes to the setting reach only new instances.
        /// </summary>
        public DashboardGenerator(int count)
            : base(count)
        {
            ErrorMessageHTML = System.Configuration.ConfigurationManager.AppSettings["Dashboardgenerationfailed"];
        }

        public override void Invoke(object Context)
        {
            GeneratorThreadContextData MyThreadContextData = null;
            // Holds every page context built below, generated or not; PrepareDashboardHTML walks
            // it in this order for both tabs and bodies.
            List<GeneratorThreadContextData> PageThreadContextDataCollection = null;
            PageGenerator ObjPageGenerator = null;
            GeneratorThreadContextData NewData = null;
            InputParameters ChannelParameters = null;

            string DashboardID = null;
            string MyDashboardName = null;
            string DashboardStatus = null;

            string MyPageNameList = null;
            string SelectedPageID = "Default";

            XmlNode DashboardDetailsNode = null;
            XmlNode DashboardPageListNode = null;

            string MyCacheManagerErrorXml = null;

            string DashboardUniqueCountID = null;
            // When true, the next page built is marked selected and the flag is cleared; used when
            // no default page is known.
            bool SelectSelectedPage = false;

            StringBuilder MyDashboardHtml = null;
            string CurrentDashboardPageStringXML = null;
            StringBuilder CacheManagerErrorXml = null;

            StringBuilder DashboardPageErrorXml = null;

            XmlNode SetDefaultPageNode = null;
            XmlNodeList PageNodeList = null;
            XmlNode SetSelectedPageNode = null;
            string MyPadgeid;

            try
            {

                // The context must be a GeneratorThreadContextData; any other type makes this cast
                // throw.
                MyThreadContextData = (GeneratorThreadContextData)Context;
                PageThreadContextDataCollection = new List<GeneratorThreadContextData>();
                // The page generator's count comes from the DashboardPagesToGenerateUnderDashboard
                // setting; a missing key or a non-numeric value throws here and the run ends in
                // the catch.
                ObjPageGenerator = new PageGenerator(Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["DashboardPagesToGenerateUnderDashboard"].ToString()));


                // DashboardName and PageToGenerate are required input keys; PageToGenerate is
                // treated below as a page ID, "Default" or "ALL".
                MyDashboardName = MyThreadContextData.InputData["DashboardName"].ToString();
                MyPageNameList = MyThreadContextData.InputData["PageToGenerate"].ToString();

                // The returned string is error XML and is empty on success; the definition itself
                // comes back through DashboardDetailsNode, and Standardparameters is passed by ref
                // so the cache manager may update it.
                CurrentDashboardPageStringXML = MyThreadContextData.Cachemanger.GetUserDashboardDetailsbyName(MyDashboardName, out DashboardDetailsNode, ref MyThreadContextData.InputData.Standardparameters);

                if (!string.IsNullOrEmpty(CurrentDashboardPageStringXML))
                {
                    // Returning here still runs the finally block, which nests this error under a
                    // DASHBOARD element with an empty ID because DashboardID has not been read
                    // yet.
                    MyCacheManagerErrorXml = CurrentDashboardPageStringXML;
                    MyCacheManagerErrorXml = PrepareError(MyThreadContextData, null, MyCacheManagerErrorXml, "Invoke");
                    return;
                }

                // With no definition, page generation is skipped and DashboardID stays null, which
                // later selects the not-defined HTML.
                if (DashboardDetailsNode != null)
                {
                    // If the requested page is not part of the dashboard, generate all pages
                    if (FindDashboardPage(DashboardDetailsNode, "DASHBOARD_PAGES/DASHBOARDPAGE", MyPageNameList) == null)
                    {
                        // A request of "Default" also lands here unless some page's ID text is
                        // exactly that string, so the check below then sees "ALL"; the default
                        // page is still the one marked selected.
                        MyPageNameList = "ALL";
                    }

                    // Both elements must exist; a missing one throws NullReferenceException on
                    // InnerText and ends in the catch.
                    DashboardID = DashboardDetailsNode.SelectSingleNode("DASHBOARDID").InnerText;
                    DashboardStatus = DashboardDetailsNode.SelectSingleNode("DASHBOARDSTATUS").InnerText;

                    // The unique ID returned here prefixes every element ID that
                    // PrepareDashboardHTML writes, as in "<unique ID>_PID:<page ID>".
                    MyThreadContextData.Cachemanger.GetDashboardUniqueID(DashboardID, ref MyThreadContextData.InputData.Standardparameters, out DashboardUniqueCountID);
                    // A thread's Name can be set only once and a second assignment throws, so a
                    // thread that already has a name keeps it.
                    if (System.Threading.Thread.CurrentThread.Name == null) System.Threading.Thread.CurrentThread.Name = DashboardUniqueCountID;

                    SelectSelectedPage = false;
                    SelectedPageID = null;
                    DashboardPageListNode = DashboardDetailsNode.SelectSingleNode("DASHBOARD_PAGES");

                    // ToUpper makes "default" and "all" match here, but the ALL test that decides
                    // generation below compares exactly; the fallback above always writes "ALL" in
                    // capitals.
                    if (MyPageNameList.ToUpper().Equals("DEFAULT") || MyPageNameList.ToUpper().Equals("ALL"))
                    {

                        // Get the page with Default = true and generate that page
                        if (DashboardPageListNode != null)
                        {
                            // A page counts as default when it has an ISDEFAULTPAGE child element
                            // at all, whatever its value; the first such page in document order
                            // wins.
                            SetDefaultPageNode = DashboardPageListNode.SelectSingleNode("DASHBOARDPAGE[ISDEFAULTPAGE]");
                            if (SetDefaultPageNode != null)
                            {
                                SelectedPageID = SetDefaultPageNode.SelectSingleNode("DASHBOARDPAGEID").InnerText;
                            }
                            else
                            {
                                // No default page: the first page built below becomes the selected
                                // tab, and SelectedPageID stays null, so no page ID can match it
                                // later.
                                SelectSelectedPage = true;
                            }
                        }
                        else
                        {
                            SelectSelectedPage = true;
                        }
                    }
                    else
                    {
                        // A specific page ID, already confirmed by FindDashboardPage, is selected,
                        // and in this mode only that page is generated.
                        SelectedPageID = MyPageNameList;
                    }

                    // Only a published dashboard with a page list gets page contexts; otherwise
                    // the collection stays empty and PrepareDashboardHTML shows a message instead
                    // of tabs.
                    if (DashboardPageListNode != null && DashboardStatus == "Publish")
                    {
                        // DashboardPageCollection/Page entries, when present, set the tab order
                        // and which pages appear; each is matched to its DASHBOARDPAGE definition
                        // by ID, and entries with no ID or no match are skipped.
                        PageNodeList = DashboardDetailsNode.SelectNodes("DashboardPageCollection/Page");

                        if (PageNodeList.Count > 0)
                        {
                            foreach (XmlNode PageNode in PageNodeList)
                            {
                                if (PageNode.Attributes["ID"] != null)
                                {
                                    MyPadgeid = PageNode.Attributes["ID"].Value;
                                    if (!string.IsNullOrEmpty(MyPadgeid))
                                    {
                                        SetSelectedPageNode = FindDashboardPage(DashboardPageListNode, "DASHBOARDPAGE", MyPadgeid);
                                        if (SetSelectedPageNode != null)
                                        {
                                            ChannelParameters = new InputParameters((int)ThreadStatus.PAGE_GENERATION, ref MyThreadContextData.InputData.Standardparameters);
                                            ChannelParameters.Add("DashboardID", DashboardID);
                                            ChannelParameters.Add("PageID", SetSelectedPageNode.SelectSingleNode("DASHBOARDPAGEID").InnerText);
                                            ChannelParameters.Add("PageName", SetSelectedPageNode.SelectSingleNode("DASHBOARDPAGENAME").InnerText);

                                            // AdditionalInfo is passed on only when present and
                                            // non-null, as its string form.
                                            if (MyThreadContextData.InputData.ContainsKey("AdditionalInfo") && MyThreadContextData.InputData["AdditionalInfo"] != null)
                                            {
                                                ChannelParameters.Add("AdditionalInfo", MyThreadContextData.InputData["AdditionalInfo"].ToString());
                                            }

                                            // Example: with SelectedPageID "12" and pages 10, 12
                                            // and 15 in that order, only page 12 is flagged; with
                                            // no default page the flag started true, so page 10 is
                                            // flagged instead.
                                            if (SetSelectedPageNode.SelectSingleNode("DASHBOARDPAGEID").InnerText == SelectedPageID)
                                            {
                                                SelectSelectedPage = true;
                                            }

                                            if (SelectSelectedPage)
                                            {
                                                ChannelParameters.Add("IsSelected", true);
                                                // Clearing the flag at once means one raised flag
                                                // marks only one page.
                                                SelectSelectedPage = false;
                                            }
                                            else
                                            {
                                                ChannelParameters.Add("IsSelected", false);
                                            }

                                            // Every matched page joins the collection, so it gets
                                            // a tab even when it is not generated.
                                            NewData = new GeneratorThreadContextData(ChannelParameters, (int)ThreadStatus.PAGE_GENERATION, ref MyThreadContextData.Cachemanger);
                                            PageThreadContextDataCollection.Add(NewData);

                                            // Only the selected page is run unless in ALL mode,
                                            // where every page is; pages never run have no
                                            // PageContents, which PrepareDashboardHTML checks for
                                            // unselected pages.
                                            if (((bool)ChannelParameters["IsSelected"]) || MyPageNameList == "ALL")
                                            {
                                                ObjPageGenerator.Run(NewData);
                                            }

                                        }
                                    }
                                }
                            }

                        }
                        else
                        {
                            // Without layout entries, every DASHBOARDPAGE is used in document
                            // order, with the same parameters and selection rules as the loop
                            // above.
                            foreach (XmlNode PageNode in DashboardPageListNode.SelectNodes("DASHBOARDPAGE"))
                            {
                                ChannelParameters = new InputParameters((int)ThreadStatus.PAGE_GENERATION, ref MyThreadContextData.InputData.Standardparameters);
                                ChannelParameters.Add("DashboardID", DashboardID);
                                ChannelParameters.Add("PageID", PageNode.SelectSingleNode("DASHBOARDPAGEID").InnerText);
                                ChannelParameters.Add("PageName", PageNode.SelectSingleNode("DASHBOARDPAGENAME").InnerText);
                                if (MyThreadContextData.InputData.ContainsKey("AdditionalInfo") && MyThreadContextData.InputData["AdditionalInfo"] != null)
                                {
                                    ChannelParameters.Add("AdditionalInfo", MyThreadContextData.InputData["AdditionalInfo"].ToString());
                                }
                                if (PageNode.SelectSingleNode("DASHBOARDPAGEID").InnerText == SelectedPageID)
                                {
                                    SelectSelectedPage = true;
                                }

                                if (SelectSelectedPage)
                                {
                                    ChannelParameters.Add("IsSelected", true);
                                    SelectSelectedPage = false;
                                }
                                else
                                {
                                    ChannelParameters.Add("IsSelected", false);
                                }

                                NewData = new GeneratorThreadContextData(ChannelParameters, (int)ThreadStatus.PAGE_GENERATION, ref MyThreadContextData.Cachemanger);
                                PageThreadContextDataCollection.Add(NewData);

                                // Same rule as above: run when selected or in ALL mode.
                                if ((bool)ChannelParameters["IsSelected"] || MyPageNameList == "ALL")
                                {
                                    ObjPageGenerator.Run(NewData);
                                }
                            }

                        }

                    }

                    // Called after all Run calls and before PrepareDashboardHTML reads any page
                    // OutputData; it also runs when no page was started.
                    ObjPageGenerator.WaitForAll();
                }
                MyDashboardHtml = new StringBuilder(5096);

                // An empty DashboardID, from no definition or an empty DASHBOARDID element, gets
                // the not-defined message instead of tabs.
                if (!string.IsNullOrEmpty(DashboardID))
                {
                    // DashboardPageErrorXml comes back holding the per-page errors and is null
                    // unless the dashboard is published; the finally block reports it.
                    MyCacheManagerErrorXml = PrepareDashboardHTML(DashboardUniqueCountID, ref MyThreadContextData, ref PageThreadContextDataCollection, DashboardStatus, ref MyDashboardHtml, out DashboardPageErrorXml);
                }
                else
                {
                    // No page contexts exist on this path, so only the not-defined message is
                    // written.
                    MyCacheManagerErrorXml = PrepareDashboardInvalidHTML(DashboardUniqueCountID, ref MyThreadContextData, ref PageThreadContextDataCollection, ref MyDashboardHtml);
                }

                // A non-empty string here is already PrepareError output from a helper; passing it
                // again adds an Invoke-level entry built around it.
                if (!string.IsNullOrEmpty(MyCacheManagerErrorXml))
                {
                    MyCacheManagerErrorXml = PrepareError(MyThreadContextData, null, MyCacheManagerErrorXml, "Invoke");
                    return;
                }

                // Contents are published only on this path, so an earlier return or exception
                // leaves DashboardContents for the finally block to fill.
                MyThreadContextData.OutputData.Add("DashboardID", DashboardID);
                MyThreadContextData.OutputData.Add("DashboardContents", MyDashboardHtml);

            }
            catch (Exception ex)
            {
                // Exceptions from anywhere above, such as InnerText on a missing element or the
                // page generator, end here; the finally block still runs afterward.
                MyCacheManagerErrorXml = PrepareError(MyThreadContextData, ex, MyCacheManagerErrorXml, "Invoke");
                return;
            }
            finally
            {
                // && binds tighter than ||, so this fires on a dashboard error or on non-empty
                // page errors; page errors alone keep the generated contents and still set
                // ErrorXML.
                if (MyCacheManagerErrorXml != null || DashboardPageErrorXml != null && DashboardPageErrorXml.Length > 0)
                {
                    CacheManagerErrorXml = new StringBuilder(512);
                    // A null DashboardID concatenates as empty, giving ID="" for failures before
                    // the definition was read.
                    CacheManagerErrorXml.Append("<DASHBOARD ID=\"" + DashboardID + "\">");
                    if (MyCacheManagerErrorXml != null)
                    {
                        CacheManagerErrorXml.Append(MyCacheManagerErrorXml);
                    }
                    if (DashboardPageErrorXml != null)
                    {
                        CacheManagerErrorXml.Append("<DASHBOARDPAGECOLLECTION>" + DashboardPageErrorXml + "</DASHBOARDPAGECOLLECTION>");
                    }
                    CacheManagerErrorXml.Append("</DASHBOARD>");
                    // The fallback HTML is used only when no contents were added, that is after an
                    // early return or an exception.
                    if (!MyThreadContextData.OutputData.ContainsKey("DashboardContents"))
                        MyThreadContextData.OutputData.Add("DashboardContents", new StringBuilder(ErrorMessageHTML));
                    (MyThreadContextData.OutputData).ErrorXML = CacheManagerErrorXml.ToString();
                }
            }


        }

        /// <summary>
        /// Function to prepare Dashboard HTML. 
        /// </summary>
        private string PrepareDashboardHTML(string UniqueID, ref GeneratorThreadContextData MyThreadContextData, ref List<GeneratorThreadContextData> PageThreadContextDataCollection, string DashboardStatus, ref StringBuilder DashboardHTML, out StringBuilder PageErrorXml)
        {
            // Returns null on success and PrepareError output on any exception; the HTML is
            // appended to DashboardHTML and the per-page error XML is returned through
            // PageErrorXml.
            string ErrorXml = null;
            string MyUniqueIdPageId = null;
            string RedirectURL = null;
            XmlDocument DashboardFiles = null;
            XmlNode DashboardFileNode = null;
            PageErrorXml = null;
            try
            {
                // A private XmlDocument owns the PageFileNode element that gathers each page's
                // PageFiles; the element is never attached to the document, only handed out
                // through OutputData.
                DashboardFiles = new XmlDocument();
                DashboardFileNode = DashboardFiles.CreateElement("PageFileNode");
                ((XmlElement)DashboardFileNode).SetAttribute("ID", UniqueID);

                #region PREPARE HTML

                // Layout: an outer table whose first row holds the tab strip and, for published
                // dashboards, the icon cell, and whose second row holds the page bodies.
                DashboardHTML.Append("<div id='Div_Dashboard_Content_" + UniqueID + "'>");
                DashboardHTML.Append("<table style=\"width: 100%\">");
                DashboardHTML.Append("<tr>");
                DashboardHTML.Append("<td>");
                DashboardHTML.Append("<table cellpadding=\"0\" cellspacing=\"0\" style=\"width: 100%\">");
                DashboardHTML.Append("<tr class=\"PageSectionBk\">");
                DashboardHTML.Append("<td class=\"DashboardPageTabBK\">");
                DashboardHTML.Append("<table cellpadding=\"0\" cellspacing=\"0\" style=\"width: 100%\">");
                DashboardHTML.Append("<tr>");
                DashboardHTML.Append("<td style=\"width: 100%\">");
                DashboardHTML.Append("<table cellpadding=\"0\" cellspacing=\"0\" >");
                DashboardHTML.Append("<tr>");

                #region NO PAGES FOR THE DASHBOARD

                // Invoke adds page contexts only for published dashboards, so an unpublished one
                // always arrives here empty and gets the not-published message; a published one
                // with no usable pages gets the no-active-pages message.
                if (PageThreadContextDataCollection.Count == 0)
                {
                    DashboardHTML.Append("<td>");
                    DashboardHTML.Append("<table style=\"width: 100%\">");
                    DashboardHTML.Append("<tr>");
                    DashboardHTML.Append("<td class=\"ChannelSectionHeader\" style=\"width: 100%; height:100%\">");

                    if (DashboardStatus != "Publish")
                    {
                        DashboardHTML.Append(Localization.GetStringByPath("ALErrorResource", MyThreadContextData.InputData.Standardparameters.TenantName, MyThreadContextData.InputData.Standardparameters.Language, "ERR_DB_UnpublishedDB_DBIsNotPublished"));
                    }
                    else
                    {
                        DashboardHTML.Append(Localization.GetStringByPath("ALErrorResource", MyThreadContextData.InputData.Standardparameters.TenantName, MyThreadContextData.InputData.Standardparameters.Language, "ERR_DB_DashboardMain_NoActivePagesFound"));
                    }
                    DashboardHTML.Append("</td>");
                    DashboardHTML.Append("<td>");
                    // Even with no pages the client gets a default-page marker, for example
                    // "D1_PID:Default" for unique ID "D1".
                    DashboardHTML.Append("<input type=\"hidden\"  id=\"DSHB_DefaultPageUniqueID\" value=\"" + UniqueID + "_PID:" + "Default" + "\" />");
                    DashboardHTML.Append("</td>");
                    DashboardHTML.Append("</tr>");
                    DashboardHTML.Append("</table>");
                    DashboardHTML.Append("</td>");
                }
                #endregion

                #region MORE THAN ONE PAGE GENERATED
                else
                {
                    // Add the first dividor
                    DashboardHTML.Append("<td class=\"TabDivider\"></td>");

                    // One tab per page context, in collection order, whether or not the page was
                    // generated.
                    foreach (GeneratorThreadContextData CurrentPageThreadData in PageThreadContextDataCollection)
                    {

                        // Example: unique ID "D1" and page "12" give "D1_PID:12", which is reused
                        // in the tab, panel and body element IDs for that page.
                        MyUniqueIdPageId = UniqueID + "_PID:" + ((string)CurrentPageThreadData.InputData["PageID"]).ToString();

                        // The selected tab also writes the DSHB_SelectedPageUniqueID and
                        // SelectedTab_ hidden inputs and uses the TabOn classes with a default
                        // cursor.
                        if ((bool)CurrentPageThreadData.InputData["IsSelected"] == true)
                        {

                            DashboardHTML.Append("<input type=\"hidden\"  id=\"DSHB_SelectedPageUniqueID\" value=\"" + MyUniqueIdPageId + "\" />");

                            DashboardHTML.Append("<td>");

                            DashboardHTML.Append("<input type=\"hidden\"  autocomplete=\"off\" id=\"SelectedTab_" + MyUniqueIdPageId + "\" value=\"Div_Panel_" + MyUniqueIdPageId + "\" />");
                            DashboardHTML.Append("<div id=\"Tabon_Div_Panel_" + MyUniqueIdPageId + "\" style=\"display:block;height:21px\" >");
                            DashboardHTML.Append("<table cellpadding=\"0\" cellspacing=\"0\" style=\"height:100%\">");
                            DashboardHTML.Append("<tr>");
                            DashboardHTML.Append("<td class=\"TabOn\" style=\"white-space: nowrap;\">");
                            // ShowTab receives the body div ID written further down, Div_Page_
                            // plus the same page key; the page name is HTML-encoded before
                            // insertion.
                            DashboardHTML.Append("<a id =\"Page_Tab_" + MyUniqueIdPageId + "\" title =\"\"  class=\"TabOnText\" onclick=\"javascript:ShowTab('Div_Page_" + MyUniqueIdPageId + "','" + MyUniqueIdPageId + "');\" style=\"cursor:Default\" >" + System.Net.WebUtility.HtmlEncode(Convert.ToString(((Dictionary<string, object>)CurrentPageThreadData.InputData)["PageName"])) + "</a>");
                            DashboardHTML.Append("</td>");
                            DashboardHTML.Append("<td class=\"TabDivider\"></td>");
                            DashboardHTML.Append("</tr>");
                            DashboardHTML.Append("</table>");
                            DashboardHTML.Append("</div>");



                            DashboardHTML.Append("</td>");
                        }
                        else
                        {
                            // Unselected tabs use a Taboff_ panel, the TabOff classes and a
                            // pointer cursor, and write no hidden inputs.
                            DashboardHTML.Append("<td>");
                            DashboardHTML.Append("<div id=\"Taboff_Div_Panel_" + MyUniqueIdPageId + "\" style=\"display:block;height:21px\" >");
                            DashboardHTML.Append("<table cellpadding=\"0\" cellspacing=\"0\" style=\"height:100%\">");
                            DashboardHTML.Append("<tr>");
                            DashboardHTML.Append("<td class=\"TabOff\" style=\"white-space: nowrap;\">");
                            DashboardHTML.Append("<a id =\"Page_Tab_" + MyUniqueIdPageId + "\" title =\"\" class=\"TabOffText\" onclick=\"javascript:ShowTab('Div_Page_" + MyUniqueIdPageId + "','" + MyUniqueIdPageId + "');\" style=\"cursor:pointer\" >" + System.Net.WebUtility.HtmlEncode(Convert.ToString(((Dictionary<string, object>)CurrentPageThreadData.InputData)["PageName"])) + "</a>");
                            DashboardHTML.Append("</td>");
                            DashboardHTML.Append("<td class=\"TabDivider\"></td>");
                            DashboardHTML.Append("</tr>");
                            DashboardHTML.Append("</table>");
                            DashboardHTML.Append("</div>");
                            DashboardHTML.Append("</td>");
                        }

                    }

                }
                #endregion

                DashboardHTML.Append("</tr>");
                DashboardHTML.Append("</table>");
                DashboardHTML.Append("</td>");

                #region Personilation icons

                // RedirectURL points at the page layout screen and is handed to
                // ShowPagePresonalizationWindow by the Page_Layout icon.
                MyThreadContextData.Cachemanger.PrepareRedirectURL("/Dashboard/ASPX/Page_Layout.aspx", "", out RedirectURL, ref MyThreadContextData.InputData.Standardparameters);
                // The layout and refresh icons appear only for published dashboards; their image
                // paths are built from the tenant name and the cache manager's theme constant.
                if (DashboardStatus == "Publish")
                {

                    DashboardHTML.Append("<td>");
                    DashboardHTML.Append("<table cellpadding=\"0\" cellspacing=\"2\" class='IconTable'>");
                    DashboardHTML.Append("<tr>");
                    DashboardHTML.Append("<td align=\"right\" valign=\"middle\">");
                    DashboardHTML.Append("<img id=\"Page_Layout\" src=\"/" + MyThreadContextData.InputData.Standardparameters.TenantName + "/App_Themes/" + MyThreadContextData.Cachemanger.AppThemeNameConstant + "/Images/icon_Page_Layout.gif \" " +
                    "onclick=\"Javascript:ShowPagePresonalizationWindow('" + RedirectURL + "');\" style=\"cursor:pointer\" Title= \"" + Localization.GetStringByPath("ALResource", MyThreadContextData.InputData.Standardparameters.TenantName, MyThreadContextData.InputData.Standardparameters.Language, "DB_DashboardMain_Personalize") + "\"  />");
                    DashboardHTML.Append("</td>");
                    DashboardHTML.Append("<td align=\"right\" valign=\"middle\">");
                    DashboardHTML.Append("<img id=\"Page_Refresh\" src=\"/" + MyThreadContextData.InputData.Standardparameters.TenantName + "/App_Themes/" + MyThreadContextData.Cachemanger.AppThemeNameConstant + "/Images/icon_Refresh_Page.gif \" onclick=\"Javascript:PageRefresh(this,'Page_Refresh');\" style=\"cursor:pointer\" Title= \"" + Localization.GetStringByPath("ALResource", MyThreadContextData.InputData.Standardparameters.TenantName, MyThreadContextData.InputData.Standardparameters.Language, "DB_DashboardMain_PageRefresh") + "\" />");
                    DashboardHTML.Append("</td>");
                    DashboardHTML.Append("</tr>");
                    DashboardHTML.Append("</table>");
                    DashboardHTML.Append("</td>");

                }
                #endregion
                DashboardHTML.Append("</tr>");
                DashboardHTML.Append("</table>");
                DashboardHTML.Append("</td>");
                DashboardHTML.Append("</tr>");
                DashboardHTML.Append("<tr>");
                DashboardHTML.Append("<td>");
                DashboardHTML.Append("<table cellpadding=\"0\" cellspacing=\"0\" style=\"width: 100%\">");
                DashboardHTML.Append("<tr>");
                DashboardHTML.Append("<td>");

                // Page bodies and page errors are gathered only when published; otherwise
                // PageErrorXml stays null and the body cell is left empty.
                if (DashboardStatus == "Publish")
                {
                    PageErrorXml = new StringBuilder(512);
                    foreach (GeneratorThreadContextData CurrentPageThreadData in PageThreadContextDataCollection)
                    {
                        MyUniqueIdPageId = UniqueID + "_PID:" + ((string)CurrentPageThreadData.InputData["PageID"]).ToString();
                        if ((bool)CurrentPageThreadData.InputData["IsSelected"] == true)
                        {
                            // The selected body is visible, and its PageContents is read without a
                            // key check because Invoke always runs the selected page.
                            DashboardHTML.Append("<div id='Div_Page_" + MyUniqueIdPageId + "' style=\"display:block\">");
                            try
                            {
                                // PageContents may be a StringBuilder or a string; the
                                // StringBuilder cast throws InvalidCastException for a string, and
                                // the catch reads it as a string instead.
                                DashboardHTML.Append((StringBuilder)((Dictionary<string, object>)CurrentPageThreadData.OutputData)["PageContents"]);
                            }
                            catch
                            {
                                DashboardHTML.Append((string)((Dictionary<string, object>)CurrentPageThreadData.OutputData)["PageContents"]);
                            }
                            DashboardHTML.Append("</div>");
                        }
                        else
                        {
                            // Unselected bodies start hidden and have contents only when their
                            // page was generated in ALL mode, hence the key check.
                            DashboardHTML.Append("<div id='Div_Page_" + MyUniqueIdPageId + "' style=\"display:none\" >");
                            if (((Dictionary<string, object>)CurrentPageThreadData.OutputData).ContainsKey("PageContents"))
                            {
                                try
                                {
                                    DashboardHTML.Append((StringBuilder)((Dictionary<string, object>)CurrentPageThreadData.OutputData)["PageContents"]);
                                }
                                catch
                                {
                                    DashboardHTML.Append((string)((Dictionary<string, object>)CurrentPageThreadData.OutputData)["PageContents"]);
                                }
                            }

                            DashboardHTML.Append("</div>");
                        }



                        // Page file nodes belong to another document, so they are deep-copied with
                        // ImportNode first, since AppendChild throws for a node owned by a
                        // different document.
                        if (((Dictionary<string, object>)CurrentPageThreadData.OutputData).ContainsKey("PageFiles"))
                        {
                            DashboardFileNode.AppendChild(DashboardFiles.ImportNode((XmlNode)((Dictionary<string, object>)CurrentPageThreadData.OutputData)["PageFiles"], true));
                        }

                        // Each failed page's error XML is wrapped in a DASHBOARDPAGE element
                        // carrying its page ID, which Invoke's finally block nests in
                        // DASHBOARDPAGECOLLECTION.
                        if ((CurrentPageThreadData.OutputData).ErrorXML != null)
                        {
                            PageErrorXml.Append("<DASHBOARDPAGE ID=\"" + ((Dictionary<string, object>)CurrentPageThreadData.InputData)["PageID"].ToString() + "\" >");
                            PageErrorXml.Append((CurrentPageThreadData.OutputData).ErrorXML);
                            PageErrorXml.Append("</DASHBOARDPAGE>");
                        }

                    }

                }
                DashboardHTML.Append("</td>");
                DashboardHTML.Append("</tr>");
                DashboardHTML.Append("</table>");
                DashboardHTML.Append("</td>");
                DashboardHTML.Append("</tr>");
                DashboardHTML.Append("</table>");
                DashboardHTML.Append("</td>");
                DashboardHTML.Append("</tr>");
                DashboardHTML.Append("</table>");
                DashboardHTML.Append("</div>");

                #endregion
                // DashboardFiles is added only when at least one page supplied files.
                if (DashboardFileNode.ChildNodes.Count > 0)
                    MyThreadContextData.OutputData.Add("DashboardFiles", DashboardFileNode);

                DashboardFiles = null;

                // ErrorXml is never assigned, so success returns null and Invoke goes on to
                // publish the contents.
                return ErrorXml;

            }

            catch (Exception ex)
            {
                // Any exception, including a missing PageContents on the selected page, becomes
                // error XML here; Invoke then does not publish the partial HTML and the fallback
                // HTML is used.
                return PrepareError(MyThreadContextData, ex, null, "Invoke");

            }


        }

        /// <summary>
        /// Returns the first node on PagePath under ContextNode that has a DASHBOARDPAGEID text
        /// node exactly equal to PageID, by ordinal case-sensitive comparison, or null when none
        /// does.
        /// </summary>
        private static XmlNode FindDashboardPage(XmlNode ContextNode, string PagePath, string PageID)
        {
            foreach (XmlNode PageNode in ContextNode.SelectNodes(PagePath))
            {
                // Text nodes are compared one at a time rather than InnerText, so an ID with
                // surrounding whitespace or split across several text nodes does not match.
                foreach (XmlNode IdTextNode in PageNode.SelectNodes("DASHBOARDPAGEID/text()"))
                {
                    if (IdTextNode.Value == PageID)
                        return PageNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Used when no DashboardID was found; writes a single cell with the localized not-defined
        /// message inside the same outer div ID as the normal layout, and returns null on success.
        /// </summary>
        private string PrepareDashboardInvalidHTML(string UniqueID, ref GeneratorThreadContextData MyThreadContextData, ref List<GeneratorThreadContextData> PageThreadContextDataCollection, ref StringBuilder DashboardHTML)
        {
            string ErrorXml = null;


            try
            {
                DashboardHTML.Append("<div id='Div_Dashboard_Content_" + UniqueID + "'>");
                DashboardHTML.Append("<table cellpadding=\"5\" cellspacing=\"0\" style=\"width: 100%\">");
                DashboardHTML.Append("<tr class=\"PageSectionBk\">");
                DashboardHTML.Append("<td class=\"ChannelSectionHeader\" style=\"width: 100%; height:100%\">");
                DashboardHTML.Append(Localization.GetStringByPath("ALErrorResource", MyThreadContextData.InputData.Standardparameters.TenantName, MyThreadContextData.InputData.Standardparameters.Language, "ERR_DB_DashboardMain_DBNotDefined"));
                DashboardHTML.Append("</td>");
                DashboardHTML.Append("</tr>");
                DashboardHTML.Append("</table>");
                DashboardHTML.Append("</div>");
                return ErrorXml;
            }
            catch (Exception ex)
            {
                // Failures here are reported under the function name PrepareDashboardHTML.
                return PrepareError(MyThreadContextData, ex, null, "PrepareDashboardHTML");

            }
        }

        /// <summary>
        ///  Error preparation with given description and exception. 
        /// </summary>
        /// <param name="ExcepObj">System exception.</param>
        /// <param name="MyThreadContextData">Other information which are part of Generator Thread Context Data. </param>
        /// <param name="ErrorXml">Error string with error tags. </param>
        /// <param name="FunctionName"> function name. </param>
        private string PrepareError(GeneratorThreadContextData MyThreadContextData, Exception ExcepObj, string ErrorXml, string FunctionName)
        {

            #region Exception Output

            // A new ALEngineError is made on each call; the exception XML is only logged, and
            // MyErrorXml is then replaced by the collection XML built from the fixed code, this
            // type's name, FunctionName, the exception and the passed ErrorXml.
            string MyErrorXml = null;
            ALEngineError MyALEngineError;
            MyALEngineError = new ALEngineError();
            // With no exception nothing is written by LogError, and only the error entry is built.
            if (ExcepObj != null)
            {
                MyErrorXml = ALEngineError.PrepareExceptionXML(ExcepObj);
                ExceptionTracing.LogError(MyThreadContextData.InputData.Standardparameters.TenantName, MyErrorXml);
            }
            MyALEngineError.AppendError("DASHBOARDGENERATOR_DASHBOARGENERATOR_FAILED", this.GetType().ToString(), FunctionName, ExcepObj, ErrorXml);
            MyErrorXml = MyALEngineError.ErrorCollectionXML;

            // Every call is traced with the "ChannelGenerator" label and the local time, whether
            // or not an exception was given.
            ExceptionTracing.TraceLog(MyErrorXml, "ChannelGenerator", MyThreadContextData.InputData.Standardparameters.TenantName, DateTime.Now);
            return MyErrorXml;
            #endregion
        }
    }

}

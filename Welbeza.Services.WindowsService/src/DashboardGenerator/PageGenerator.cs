/*
 * Builds the HTML for one dashboard page on a worker thread from a GeneratorThreadContextData
 * whose input holds DashboardID, PageID and optional AdditionalInfo. Invoke reads the page
 * definition through the shared cache manager and, for a published page whose InitialRendition is
 * ALL, starts one ChannelGenerator run per authorized channel and waits for them all.
 * PreparePageHTML then lays out the finished channel outputs in a table and gathers their files
 * and errors. Results go back in OutputData as PageName, PageContents and optionally PageFiles;
 * any failure is turned into error XML by PrepareError and wrapped in a DASHBOARDPAGE element in
 * the finally block.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Threading;
using System.Xml;
using Welbeza.Services.Engines;
using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCacheManager;
using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon;

#endregion

namespace Welbeza.Services.WindowsService.DashboardGenerator
{
    /// <summary>
    /// main entry point to the Dashboard page generator
    /// </summary>
    public class PageGenerator : Generator
    {
        /// <summary>
        /// Read once at construction from the Pagegenerationfailed app setting, and used as the
        /// page contents whenever generation fails before any contents were added.
        /// </summary>
        string ErrorMessageHTML;

        public PageGenerator(int count)
            : base(count)
        {
            ErrorMessageHTML = ConfigurationManager.AppSettings["Pagegenerationfailed"];
        }

        /// <summary>
        /// Actual Page generator trheads
        /// </summary>
        /// <param name="Context">Parameters sent to the thread</param>

        public override void Invoke(object Context)
        {
            // Declared outside the try so that the finally block can still see ErrorXml,
            // ChannelErrorXml and PageID when an early return or an exception leaves the try.
            GeneratorThreadContextData MyThreadContextData = null;
            List<GeneratorThreadContextData> ChannelThreadContextDataCollection = null;
            ChannelGenerator ChannelGeneratorObj = null;
            string DashboardID = null, PageID = null, PageName = null, PageStatus = null, UniqueID = null;
            StringBuilder PageContentsHTML = null;
            string ErrorXml = null;
            XmlNode PageXMLNode = null;
            XmlNode PageChannelXMLNode = null;
            string ChannelAdditionalInfo = null;
            StringBuilder ErrorXmlDoc = null;
            StringBuilder ChannelErrorXml = null;
            // Stays ALL unless AdditionalInfo carries a non-empty InitialRendition value; any
            // other value stops channels from being generated for this page.
            string IsDrilledChannels = "ALL";

            try
            {
                MyThreadContextData = (GeneratorThreadContextData)Context;
                ChannelThreadContextDataCollection = new List<GeneratorThreadContextData>();
                // A new channel generator is made for each page invocation, sized from its own
                // setting; if that setting is missing, ToString on null throws and the catch block
                // reports the failure.
                ChannelGeneratorObj = new ChannelGenerator(Convert.ToInt32(ConfigurationManager.AppSettings["DashboardChannelsToGenerateUnderDashboardPage"].ToString()));

                DashboardID = MyThreadContextData.InputData["DashboardID"].ToString();
                PageID = MyThreadContextData.InputData["PageID"].ToString();

                if (MyThreadContextData.InputData.ContainsKey("AdditionalInfo") && MyThreadContextData.InputData["AdditionalInfo"] != null)
                {
                    ChannelAdditionalInfo = MyThreadContextData.InputData["AdditionalInfo"].ToString();
                    if (!string.IsNullOrEmpty(ChannelAdditionalInfo))
                    {
                        // An empty InitialRendition falls back to ALL below, so only a non-empty
                        // value other than ALL counts as a drilled request.
                        IsDrilledChannels = ALCommon.GetInnerValue(ref ChannelAdditionalInfo, "<InitialRendition>", "</InitialRendition>");

                        if (string.IsNullOrEmpty(IsDrilledChannels))
                        {
                            IsDrilledChannels = "ALL";
                        }
                    }
                }

                //first try the page CACHE
                MyThreadContextData.Cachemanger.GetPageUniqueID(DashboardID, PageID, ref MyThreadContextData.InputData.Standardparameters, out UniqueID);
                // The pool thread is named after the page's unique ID for tracing; a thread's Name
                // can be set only once, so a reused pool thread keeps its first name.
                if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = UniqueID;

                // A non-null return is error XML from the cache manager, and generation stops
                // here; the finally block then wraps it and supplies the fallback contents.
                ErrorXml = MyThreadContextData.Cachemanger.GetUserPageDetailsbyID(DashboardID, PageID, out PageXMLNode, ref MyThreadContextData.InputData.Standardparameters);
                if (ErrorXml != null)
                {
                    ErrorXml = PrepareError(MyThreadContextData, null, ErrorXml, "Invoke");
                    return;
                }

                // With no page node, no channel runs and PageStatus stays null, so PreparePageHTML
                // writes the unpublished-page message.
                if (PageXMLNode != null)
                {
                    // A page node missing either child element makes InnerText throw, which the
                    // catch block turns into a page error.
                    PageName = PageXMLNode.SelectSingleNode("DASHBOARDPAGENAME").InnerText;
                    PageStatus = PageXMLNode.SelectSingleNode("DASHBOARDPAGESTATUS").InnerText;
                    PageChannelXMLNode = PageXMLNode.SelectSingleNode("PAGE_CHANNEL");
                    // Channels run only for a published page with a PAGE_CHANNEL node and a
                    // non-drilled request; in every other case the collection stays empty.
                    if (PageChannelXMLNode != null && PageStatus == "Publish" && IsDrilledChannels.Equals("ALL"))
                    {
                        // The XPath keeps only CHANNEL elements whose Authorized attribute is
                        // exactly True.
                        foreach (XmlNode ChannelNode in PageChannelXMLNode.SelectNodes("CHANNEL[@Authorized='True']"))
                        {
                            // Creating input parameters for the channel generator
                            InputParameters CInputData = new InputParameters(10, ref MyThreadContextData.InputData.Standardparameters);
                            CInputData.Add("DashboardID", DashboardID);
                            CInputData.Add("PageID", PageID);
                            // Each channel gets its own InputParameters of capacity 10 built on
                            // the page's standard parameters, so tenant, user and language carry
                            // over.
                            CInputData.Add("ChannelID", ChannelNode.SelectSingleNode("CHANNELID").InnerText);


                            //encrypting the additional info as it contains string operaration which may casue the upper case issue for Web server
                            //In web server recycle it ask's for decryption
                            CInputData.Add("AdditionalInfo", ALCommon.Encrypt("<AdditionalInfo><FromScreen>MyDashboard</FromScreen></AdditionalInfo>"));
                            CInputData.Add("DoExplicitGenerate", false);


                            // The child context shares the page's cache manager, and it is added
                            // to the collection in XML order, which later fixes the order in which
                            // channels are shown.
                            GeneratorThreadContextData CchannelThreadContextData = new GeneratorThreadContextData(CInputData, 10, ref MyThreadContextData.Cachemanger);
                            ChannelThreadContextDataCollection.Add(CchannelThreadContextData);
                            ChannelGeneratorObj.Run(CchannelThreadContextData);
                        }
                    }
                    // Runs whenever the page node exists, even when no channel was started, and
                    // must finish before PreparePageHTML reads each channel's OutputData.
                    ChannelGeneratorObj.WaitForAll();
                }
                PageContentsHTML = new StringBuilder(4096);
                // ChannelErrorXml comes back even on success and is examined only in the finally
                // block.
                ErrorXml = PreparePageHTML(UniqueID, ref MyThreadContextData, ref ChannelThreadContextDataCollection, PageStatus, ref PageContentsHTML, out ChannelErrorXml);
                if (ErrorXml != null)
                {
                    ErrorXml = PrepareError(MyThreadContextData, null, ErrorXml, "Invoke");
                    return;
                }
                // On success the finally block still runs; if any channel reported an error,
                // ErrorXML is set but these PageContents are kept.
                MyThreadContextData.OutputData.Add("PageName", PageName);
                MyThreadContextData.OutputData.Add("PageContents", PageContentsHTML);
                return;
            }
            catch (Exception ex)
            {
                // Exceptions are reported under the Invoke name and end the call; the finally
                // block then adds the fallback contents.
                ErrorXml = PrepareError(MyThreadContextData, ex, null, "Invoke");
                return;
            }
            finally
            {
                // Example: page succeeds and channel 7 fails, giving <DASHBOARDPAGE
                // ID="p"><CHANNELCOLLECTION><CHANNEL ID="7"
                // >…</CHANNEL></CHANNELCOLLECTION></DASHBOARDPAGE>. A page-level error with no
                // channel errors still gets an empty CHANNELCOLLECTION if channels were laid out.
                if (ErrorXml != null || (ChannelErrorXml != null && ChannelErrorXml.Length > 0))
                {
                    ErrorXmlDoc = new StringBuilder(512); ;
                    ErrorXmlDoc.Append("<DASHBOARDPAGE ID=\"" + PageID + "\">");
                    if (ErrorXml != null)
                    {
                        ErrorXmlDoc.Append(ErrorXml);
                    }
                    if (ChannelErrorXml != null)
                    {
                        ErrorXmlDoc.Append("<CHANNELCOLLECTION>" + ChannelErrorXml + "</CHANNELCOLLECTION>");
                    }
                    ErrorXmlDoc.Append("</DASHBOARDPAGE>");
                    // The configured failure message is used only when no contents exist, so a
                    // page with a failed channel keeps the HTML of its other channels.
                    if (!MyThreadContextData.OutputData.ContainsKey("PageContents"))
                    {
                        MyThreadContextData.OutputData.Add("PageContents", new StringBuilder(ErrorMessageHTML));
                    }
                    MyThreadContextData.OutputData.ErrorXML = ErrorXmlDoc.ToString();
                }
            }
        }

        /// <summary>
        /// Prepares the individual page to be passed to the main thread
        /// </summary>
        /// <param name="UniqueID">Page Unqiue ID</param>
        /// <param name="MyThreadContextData">Main Thread Context Data</param>
        /// <param name="ChannelThreadContextDataCollection">Channels Collection</param>
        /// <param name="PageStatus">Page Status</param>
        /// <param name="PageHTML">Page Contents</param>
        /// <param name="ChannelErrorXml">Page Error XML</param>
        /// <returns>Error XML</returns>
        private string PreparePageHTML(string UniqueID, ref GeneratorThreadContextData MyThreadContextData, ref List<GeneratorThreadContextData> ChannelThreadContextDataCollection, string PageStatus, ref StringBuilder PageHTML, out StringBuilder ChannelErrorXml)
        {
            string ErrorXml = null;
            XmlDocument Xmldoc = null;
            XmlNode PageNode = null;
            string ChannelAdditionalInfo = null;
            string IsDrilledChannels = "ALL";

            // Left null when the page has no channels; otherwise it becomes an empty builder that
            // collects one CHANNEL element for each channel that reported an error.
            ChannelErrorXml = null;
            try
            {
                //creating the Channel everything XML
                Xmldoc = new XmlDocument();
                // Collects deep copies of each channel's ChannelFiles nodes under an element
                // tagged with the page's unique ID.
                PageNode = Xmldoc.CreateElement("PageFileNode");
                ((XmlElement)PageNode).SetAttribute("ID", UniqueID);

                //Page Generation
                PageHTML.Append("<table class=\"ChannelMainBoxBorder\" style=\"width: 100%\" >");

                PageHTML.Append("<tr>");
                PageHTML.Append("<td>");

                // The unique ID in the div id keeps each page's content block separately
                // addressable.
                PageHTML.Append("<div id='Div_Page_Contents_" + UniqueID + "'>");

                PageHTML.Append("<table cellpadding=\"0\" cellspacing=\"1\" style=\"width: 100%\">");

                // With no channels, one message row is written: the unpublished-page text if the
                // status is not Publish, no-active-channels for a published ALL request, otherwise
                // the loading text from ALResource.
                if (ChannelThreadContextDataCollection.Count == 0)
                {
                    PageHTML.Append("<tr>");
                    PageHTML.Append("<td class=\"ChannelSectionHeader\">");
                    if (PageStatus != "Publish")
                    {
                        PageHTML.Append(Localization.GetStringByPath("ALErrorResource", MyThreadContextData.InputData.Standardparameters.TenantName, MyThreadContextData.InputData.Standardparameters.Language, "ERR_DB_UnpublishedPage_PageIsNotPublished"));
                    }
                    else
                    {

                        // Getting Additional info
                        if (MyThreadContextData.InputData.ContainsKey("AdditionalInfo") && MyThreadContextData.InputData["AdditionalInfo"] != null)
                        {
                            ChannelAdditionalInfo = MyThreadContextData.InputData["AdditionalInfo"].ToString();
                            if (!string.IsNullOrEmpty(ChannelAdditionalInfo))
                            {
                                IsDrilledChannels = ALCommon.GetInnerValue(ref ChannelAdditionalInfo, "<InitialRendition>", "</InitialRendition>");

                                if (string.IsNullOrEmpty(IsDrilledChannels))
                                {
                                    IsDrilledChannels = "ALL";
                                }
                            }
                        }
                        if (IsDrilledChannels.Equals("ALL"))
                        {
                            PageHTML.Append(Localization.GetStringByPath("ALErrorResource", MyThreadContextData.InputData.Standardparameters.TenantName, MyThreadContextData.InputData.Standardparameters.Language, "ERR_DB_DashboardMain_NoActiveChannelsFound"));
                        }
                        else
                        {
                            PageHTML.Append(Localization.GetStringByPath("ALResource", MyThreadContextData.InputData.Standardparameters.TenantName, MyThreadContextData.InputData.Standardparameters.Language, "CC_SHOWMESSAGE_LOADING"));
                        }
                    }
                    PageHTML.Append("</td>");
                    PageHTML.Append("</tr>");
                }
                else
                {
                    // DivCounter numbers the drop zones: with n channels there are n+1, one before
                    // each channel and one after the last. Example: two channels give
                    // DropWindow_0, A, DropWindow_1, B, DropWindow_2.
                    int DivCounter = 0;
                    ChannelErrorXml = new StringBuilder(510);

                    foreach (GeneratorThreadContextData CchannelThreadContextData in ChannelThreadContextDataCollection)
                    {
                        PageHTML.Append("<tr>");
                        PageHTML.Append("<td>");
                        PageHTML.Append("<div id='DropWindow_" + DivCounter.ToString() + "' onmousemove=\"Highlighttodrop(this);\" onmouseout=\"Disabletodrop(this);\" style=\"width:100%;height:5px\" ><table><tr><td></td></tr></table></div>");
                        PageHTML.Append("</td>");
                        PageHTML.Append("</tr>");
                        DivCounter++;

                        PageHTML.Append("<tr>");
                        PageHTML.Append("<td>");
                        // The channel's HTML is inserted as it is, without escaping.
                        PageHTML.Append(CchannelThreadContextData.OutputData["ChannelContents"]);
                        PageHTML.Append("</td>");
                        PageHTML.Append("</tr>");
                        if (CchannelThreadContextData.OutputData.ContainsKey("ChannelFiles"))
                        {
                            // ImportNode with deep set copies the channel's file node into Xmldoc,
                            // since a node from another document cannot be appended directly.
                            PageNode.AppendChild(Xmldoc.ImportNode((XmlNode)CchannelThreadContextData.OutputData["ChannelFiles"], true));
                        }
                        // Each error is wrapped with the ChannelID taken from that channel's own
                        // input, so callers can tell which channel failed.
                        if (CchannelThreadContextData.OutputData.ErrorXML != null)
                        {
                            //Aggregating the error messages
                            ChannelErrorXml.Append("<CHANNEL ID=\"" + CchannelThreadContextData.InputData["ChannelID"].ToString() + "\" >");
                            ChannelErrorXml.Append(CchannelThreadContextData.OutputData.ErrorXML);
                            ChannelErrorXml.Append("</CHANNEL>");
                        }
                    }

                    PageHTML.Append("<tr>");
                    PageHTML.Append("<td>");
                    PageHTML.Append("<div id='DropWindow_" + DivCounter.ToString() + "' onmousemove=\"Highlighttodrop(this);\" onmouseout=\"Disabletodrop(this);\" style=\"width:100%;height:5px\" ><table><tr><td></td></tr></table></div>");
                    PageHTML.Append("</td>");
                    PageHTML.Append("</tr>");
                }

                PageHTML.Append("</table>");
                PageHTML.Append("</div>");

                PageHTML.Append("</td>");
                PageHTML.Append("</tr>");
                PageHTML.Append("<tr>");
                PageHTML.Append("<td>");
                PageHTML.Append("<div id='MessagePlaceholder'></div>");
                PageHTML.Append("</td>");
                PageHTML.Append("</tr>");
                PageHTML.Append("</table>");
                // PageFiles is added only when at least one channel supplied files;
                // DashboardServer saves it to a temp XML file when the key is present.
                if (PageNode.ChildNodes.Count > 0)
                {
                    MyThreadContextData.OutputData.Add("PageFiles", PageNode);
                }
                Xmldoc = null;
                return ErrorXml;
            }
            catch (Exception ex)
            {
                // The error is returned to Invoke, which skips adding the partly built HTML and
                // wraps this XML again through PrepareError.
                ErrorXml = PrepareError(MyThreadContextData, ex, null, "Invoke");
            }
            return ErrorXml;
        }

        /// <summary>
        /// Logs the exception as XML when one is given, then builds an error collection under the
        /// page generator's error code, with the passed ErrorXml nested inside. It traces that
        /// collection under the caller's function name and returns it as the error text.
        /// </summary>
        private string PrepareError(GeneratorThreadContextData MyThreadContextData, Exception ExcepObj, string ErrorXml, string FunctionName)
        {
            string Exceptionxml = null;
            ALEngineError ErrorObj = null;
            ErrorObj = new ALEngineError();
            if (ExcepObj != null)
            {
                Exceptionxml = ALEngineError.PrepareExceptionXML(ExcepObj);
                Diagnostic.ExceptionTracing.LogError(MyThreadContextData.InputData.Standardparameters.TenantName, Exceptionxml);
            }
            ErrorObj.AppendError("DASHBOARDGENERATOR_PAGEGENERATOR_FAILED", GetType().ToString(), FunctionName, ExcepObj, ErrorXml);
            Exceptionxml = ErrorObj.ErrorCollectionXML;
            Diagnostic.ExceptionTracing.TraceLog(Exceptionxml, FunctionName, MyThreadContextData.InputData.Standardparameters.TenantName, DateTime.Now);
            return Exceptionxml;
        }
    }
}

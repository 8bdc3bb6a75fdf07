/*
 * Edits workflow, binder and configuration XML for the marketing workbench and builds strings from
 * the base facade's TenantName, CurrentLanguage and UserID. The predecessor methods follow one
 * order: load a workflow file, change its PROCESS_TRANSITION set, save the file, then pass the
 * changed transitions, the parent ID and the file path to UpdatePredecessors, whose result they
 * return. They also hand the loaded WORKFLOWPROCESS root back through a ref parameter. The other
 * methods format user names, build encrypted email links, turn predefined search XML into a
 * FILTERLIST string, strip Operation markers from binder FILE elements, load solution
 * configuration and build a GROUPLIST string.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.UGMFacade;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    #region Public Class
    public partial class MWB_Helper : BaseFacade
    {
        #region DeletePredecessors
        /// <summary>
        /// <para>
        /// Description     :  Deletes the selected predecessors and updates it in the XML.
        /// </para>
        ///<para />
        ///</summary>
        public string DeletePredecessors(string FilePath, string[] SelectedPredecessorIDList, string ParentID, string ProcessID, ref string ReturnActivityID, ref XmlNode WFProcessNode)
        {
            // Set only on the success path, from the value UpdatePredecessors returns.
            string sResult = null;
            XmlDocument xDoc = null;
            // A separate scratch document owns the PROCESS_TRANSITION container for removed
            // transitions. A node belongs to one XmlDocument, so nodes from xDoc must be imported
            // before they can be appended here.
            XmlDocument Doc = null;
            XmlNode Node = null;
            XmlNode Node1 = null;
            XmlNode DeletedNode = null;
            XmlNode TransitionNode = null;
            XmlNode subFlowActivityNode = null;
            string sActivityID = null;
            int lp = 0;
            int lpCnt = 0;
            try
            {
                xDoc = new XmlDocument();
                Doc = new XmlDocument();
                xDoc.Load(FilePath);
                // An empty ID array skips the loop, but the file is still saved and
                // UpdatePredecessors still gets an empty container. A null array throws here.
                lpCnt = SelectedPredecessorIDList.Length;
                // The ref parameter is assigned at once, so the caller holds the new root even if
                // a later step throws.
                WFProcessNode = xDoc.SelectSingleNode("WORKFLOWPROCESS");
                // Finds the activity whose SUBFLOWACTIVITY embeds the workflow process with this
                // ProcessID. If none matches, subFlowActivityNode is null and the next line
                // throws.
                subFlowActivityNode = WFProcessNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID/text()= " + ToXPathLiteral(ProcessID) + "]");
                sActivityID = subFlowActivityNode.SelectSingleNode("ACTIVITYID").InnerText;
                // Passed back before any transition is touched, so it is set even when the loop
                // later fails.
                ReturnActivityID = sActivityID;
                TransitionNode = Doc.CreateElement("PROCESS_TRANSITION");
                // Only the first PROCESS_TRANSITION is searched. If it is missing, the loop throws
                // as soon as there is at least one ID.
                Node1 = WFProcessNode.SelectSingleNode("PROCESS_TRANSITION");
                for (lp = 0; lp < lpCnt; lp++)
                {
                    // Matches a transition that runs from this predecessor into the subflow
                    // activity. SelectSingleNode returns only the first match, so each ID removes
                    // at most one transition. If an ID appears twice in the array, a second
                    // matching transition goes on the second pass.
                    Node = Node1.SelectSingleNode("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID/text() = " + ToXPathLiteral(SelectedPredecessorIDList[lp]) + " and TOACTIVITY/ACTIVITY/ACTIVITYID/text() = " + ToXPathLiteral(sActivityID) + "]");
                    if (!(Node == null))
                    {
                        // The clone is taken before removal, so the removed transition survives as
                        // a copy carrying Operation="Deleted". The clone still belongs to xDoc,
                        // which is why the next steps import it into Doc.
                        DeletedNode = Node.CloneNode(true);
                        ((XmlElement)DeletedNode).SetAttribute("Operation", "Deleted");
                        TransitionNode.AppendChild(Doc.ImportNode(DeletedNode, true));
                        // Removes the live transition only after its marked copy has been queued
                        // for UpdatePredecessors.
                        Node1.RemoveChild(Node);
                    }
                }
                // Saved before the call below, so the file at FilePath no longer holds the removed
                // transitions when UpdatePredecessors gets that path.
                xDoc.Save(FilePath);
                sResult = UpdatePredecessors(TransitionNode, ParentID, FilePath);
                return sResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Quotes a value for use as an XPath string literal. Such literals have no escape syntax,
        /// so the quote character is chosen from the content. For example, ab gives 'ab' and O'Neil
        /// gives "O'Neil". A value holding both kinds, such as a'b"c, becomes
        /// concat('a',"'",'b"c'), because each ' is replaced by ',"'",'.
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (value == null)
            {
                // A null value is treated as empty and becomes the literal ''.
                value = string.Empty;
            }
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
        #endregion

        #region SelectPredecessor_OK_Click
        /// <summary>
        /// <para>
        /// Description     :  
        /// 1. Cancels the selected predecessor and updates in XML.
        /// 2. Gets the output XML for predecessors after updation.
        /// </para>
        ///<para />
        ///</summary>
        public string SelectPredecessor_OK_Click(string TransitionXMLPath, string ROXMLPath, string ParentID, ref string ReturnActivityID, ref XmlNode WFProcessNode)
        {
            string sResult = null;
            XmlDocument xDoc = null;
            XmlDocument Doc = null;
            XmlNode Node = null;
            XmlNode ParentNode = null;
            XmlNode ROTransitionNode = null;
            XmlNode TransitionNode = null;
            XmlNodeList NodeList = null;
            try
            {
                xDoc = new XmlDocument();
                Doc = new XmlDocument();
                // The PROCESS_TRANSITION in the file at ROXMLPath is replaced wholesale by the
                // root of the file at TransitionXMLPath. The method expects that section to exist.
                xDoc.Load(ROXMLPath);
                WFProcessNode = xDoc.SelectSingleNode("WORKFLOWPROCESS");
                ROTransitionNode = WFProcessNode.SelectSingleNode("PROCESS_TRANSITION");
                WFProcessNode.RemoveChild(ROTransitionNode);
                Doc.Load(TransitionXMLPath);
                // Whatever the transition file's root is named, it is the node appended to
                // WORKFLOWPROCESS below.
                ROTransitionNode = Doc.DocumentElement;
                // Deep copy taken before the markers are processed. UpdatePredecessors therefore
                // still sees the Deleted and New transitions, while the saved file gets the
                // cleaned version.
                TransitionNode = (XmlNode)ROTransitionNode.CloneNode(true);
                // Only direct TRANSITION children marked Deleted or New, with that exact case, are
                // selected. Transitions with any other Operation value are kept as they are.
                NodeList = ROTransitionNode.SelectNodes("TRANSITION[@Operation='Deleted' or @Operation='New']");
                if (NodeList.Count > 0)
                {
                    foreach (XmlNode Node_loopVariable in NodeList)
                    {
                        Node = Node_loopVariable;
                        // ToUpper makes the test case-insensitive, but the selector already allows
                        // only the exact values, so this only picks the branch.
                        if (Node.Attributes.GetNamedItem("Operation").InnerText.ToUpper() == "DELETED")
                        {
                            ParentNode = Node.ParentNode;
                            // A transition marked Deleted is dropped from the set that will be
                            // saved.
                            ParentNode.RemoveChild(Node);
                        }
                        else if (Node.Attributes.GetNamedItem("Operation").InnerText.ToUpper() == "NEW")
                        {
                            // Removes every attribute of a New transition, not just Operation, so
                            // it is saved as an ordinary transition.
                            Node.Attributes.RemoveAll();
                        }
                    }
                }
                // Import is needed because the node belongs to Doc. AppendChild puts the new
                // section last under WORKFLOWPROCESS, so its place among the siblings can differ
                // from where the removed one stood.
                WFProcessNode.AppendChild(xDoc.ImportNode(ROTransitionNode, true));
                xDoc.Save(ROXMLPath);
                // Called after the save with the unprocessed copy, mirroring the order used in
                // DeletePredecessors.
                sResult = UpdatePredecessors(TransitionNode, ParentID, ROXMLPath);
                return sResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region getUserName
        /// <summary>
        /// <para>
        /// Description     :  Returns the formatted user name.
        /// </para>
        ///<para />
        ///</summary>
        public string getUserName(XPathNavigator ParentNav)
        {
            string sResult = null;
            string XMLString = null;
            XPathNavigator Navigator = null;
            try
            {
                // Prefers a USER child. If there is none, the whole markup of ParentNav goes to
                // FormatUserName, along with the tenant and current language.
                Navigator = ParentNav.SelectSingleNode("USER");
                if ((Navigator != null))
                {
                    XMLString = Navigator.OuterXml;
                }
                else
                {
                    XMLString = ParentNav.OuterXml;
                }
                sResult =Welbeza.ALCommon.FormatUserName(XMLString,base.TenantName, base.CurrentLanguage);
                return sResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region getLogedInUserName
        /// <summary>
        /// <para>
        /// Description     :  Returns the formatted name of the logged in user.
        /// </para>
        ///<para />
        ///</summary>
        public string getLogedInUserName()
        {
            StringBuilder sbPath = null;
            XPathDocument oXpathDoc = null;
            XPathNavigator oXpathNav = null;
            string strName = null;
            try
            {
                sbPath = new StringBuilder();
                // The user's file is named after UserID and sits in the folder returned for this
                // tenant and user.
                sbPath.Append(ALSolutionCommon.GetDataFolderPath(TenantName, UserID) + UserID + ".xml");
                // When the user's file does not exist, the method returns null without calling
                // FormatUserName.
                if (System.IO.File.Exists(sbPath.ToString()))
                {
                    oXpathDoc = new XPathDocument(sbPath.ToString());
                    oXpathNav = oXpathDoc.CreateNavigator();
                    // The document navigator's OuterXml is the markup of the whole user file.
                    strName = Welbeza.ALCommon.FormatUserName(oXpathNav.OuterXml,base.TenantName, base.CurrentLanguage);
                }
                return strName;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region "WorkFlow URL Email Helper Methods"
        #region GetEmailScreenURL
        /// <summary>
        /// Methods to form the URL with paramters for email screen navigation.
        /// </summary>
        /// <param name="SolutionName"></param>
        /// <param name="TaskID"></param>
        /// <param name="ScreenName"></param>
        /// <param name="ActivityID"></param>
        /// <returns></returns>
        public string GetEmailScreenURL(string SolutionName, string TaskID, string ScreenName, string ActivityID)
        {
            string LanguageCode = null;
            string CommunicationProtocol = null;
            string InternetAddress = null;
            StringBuilder DownloadPartialURL = null;
            StringBuilder TaskScreenPath = null;
            StringBuilder ppStepIDs = null;
            StringBuilder LinkHandlerURL = null;
            try
            {
                // Despite its name, this value is sent as the Mode parameter of the outer query
                // string.
                LanguageCode = "EMAIL";
                CommunicationProtocol = Welbeza.ALCommon.GetCommunicationProtocol();
                InternetAddress = Welbeza.ALCommon.GetInternetAddress();
                DownloadPartialURL = new StringBuilder();
                // The handler address is built from protocol, address, tenant and solution, and is
                // passed below as SolutionPage.
                DownloadPartialURL.AppendFormat("{0}{1}/{2}/{3}/ASPX/WorkBenchLinkHandler.ashx", CommunicationProtocol, InternetAddress, TenantName, SolutionName);
                // Only RESPONSE and READONLY, in any case, set TaskScreenPath. Any other
                // ScreenName leaves it null, so the Encrypt call below throws. A null ScreenName
                // throws here.
                if (ScreenName.ToUpper() == "RESPONSE")
                {
                    TaskScreenPath = new StringBuilder();
                    // The response screen opens in PERFORM mode, with ActivityID sent as the
                    // StepID.
                    TaskScreenPath.AppendFormat("Mode=PERFORM&SourceID={0}&SourceType=TASK&StepID={1}&PrevScreen=PERFORMLIST", TaskID, ActivityID);
                }
                else if (ScreenName.ToUpper() == "READONLY")
                {
                    TaskScreenPath = new StringBuilder();
                    // The read-only screen opens in MANAGE mode with TaskReader=YES and no step.
                    TaskScreenPath.AppendFormat("Mode=MANAGE&SourceID={0}&SourceType=TASK&TaskReader=YES", TaskID);
                }
                ppStepIDs = new StringBuilder();
                // The inner screen parameters travel encrypted as Param, while the handler address
                // goes in as plain text.
                ppStepIDs.AppendFormat("Language={0}&Mode={1}&SolutionPage={2}&Param={3}", CurrentLanguage, LanguageCode, DownloadPartialURL, ALCommon.Encrypt(TaskScreenPath.ToString()));
                LinkHandlerURL = new StringBuilder();
                LinkHandlerURL.AppendFormat("{0}{1}/{2}/default.aspx?{3}", CommunicationProtocol, InternetAddress, TenantName, ppStepIDs.ToString());
                // Every ampersand is encoded, including the separators of the outer query. For
                // example, default.aspx?Language=en&Mode=EMAIL becomes
                // default.aspx?Language=en%26Mode=EMAIL, so the whole query arrives as one encoded
                // run.
                LinkHandlerURL = LinkHandlerURL.Replace("&", "%26");
                return LinkHandlerURL.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region GetEmailScreenURLForBrief
        /// <summary>
        /// Get Email Screen URL for Brief
        /// </summary>
        /// <param name="SolutionName"></param>
        /// <param name="BriefID"></param>
        /// <param name="Mode"></param>
        /// <returns></returns>
        public string GetEmailScreenURLForBrief(string SolutionName, string BriefID, string Mode)
        {
            string LanguageCode = null;
            string CommunicationProtocol = null;
            string InternetAddress = null;
            StringBuilder DownloadPartialURL = null;
            StringBuilder TaskScreenPath = null;
            StringBuilder ppStepIDs = null;
            StringBuilder LinkHandlerURL = null;
            try
            {
                LanguageCode = "EMAIL";
                CommunicationProtocol = Welbeza.ALCommon.GetCommunicationProtocol();
                InternetAddress = Welbeza.ALCommon.GetInternetAddress();
                DownloadPartialURL = new StringBuilder();
                DownloadPartialURL.AppendFormat("{0}{1}/{2}/{3}/ASPX/WorkBenchLinkHandler.ashx", CommunicationProtocol, InternetAddress, TenantName, SolutionName);
                TaskScreenPath = new StringBuilder();
                // Unlike GetEmailScreenURL, there is no screen branch: the caller's Mode and
                // BriefID always form the inner parameters, so this never ends with a null path.
                TaskScreenPath.AppendFormat("Mode={0}&BriefID={1}&SourceType=BRIEF",Mode, BriefID);
                ppStepIDs = new StringBuilder();
                ppStepIDs.AppendFormat("Language={0}&Mode={1}&SolutionPage={2}&Param={3}", CurrentLanguage, LanguageCode, DownloadPartialURL, ALCommon.Encrypt(TaskScreenPath.ToString()));
                LinkHandlerURL = new StringBuilder();
                LinkHandlerURL.AppendFormat("{0}{1}/{2}/default.aspx?{3}", CommunicationProtocol, InternetAddress, TenantName, ppStepIDs.ToString());
                // The same blanket ampersand encoding as in GetEmailScreenURL.
                LinkHandlerURL = LinkHandlerURL.Replace("&", "%26");
                return LinkHandlerURL.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #endregion
        #region GetNSearchFilterXML
        /// <summary>
        /// Convert PredefinedSearchXML to a commonly understood structure  
        /// </summary>
        /// <param name="PredefinedSearchXML"></param>
        /// <returns>
        /// <FilterXml>
        /// |-<FilterList>
        ///      |-<FILTER>
        ///             |--<FILTERID />
        ///             |--<OPERATOR />
        ///             |--<EXPRESSION />
        ///             |--<EXPRESSIONVALUE />
        ///           </FILTER>
        ///    </FilterList>
        ///</FilterXml>
        /// </returns>
        public string GetNSearchFilterXML(string PredefinedSearchXML, string SearchType)
        {
            XPathDocument PreDefinedXPD = null;
            XPathNavigator PreDefinedXPN = null;
            XPathNavigator FilterNav = null;
            XPathNavigator FilterValueNavList = null;
            XPathNavigator FilterValueNav = null;
            XPathNodeIterator XPI = null;
            StringReader SR = null;
            string FilterControlType = null;
            string FilterOperator = null;
            StringBuilder sb = null;

            try
            {
                // A null or empty input returns an empty string, without even the FILTERLIST
                // wrapper.
                sb = new StringBuilder();
                if (!string.IsNullOrEmpty(PredefinedSearchXML))
                {
                    // The result's root is FILTERLIST, holding FILTER elements directly.
                    sb.AppendFormat("<FILTERLIST>");
                    SR = new StringReader(PredefinedSearchXML);
                    PreDefinedXPD = new XPathDocument(SR);
                    PreDefinedXPN = PreDefinedXPD.CreateNavigator();
                    // Visits every Filter element at any depth, in document order. Each one yields
                    // at most one FILTER.
                    XPI = PreDefinedXPN.Select("descendant::Filter");
                    while (XPI.MoveNext())
                    {
                        FilterNav = XPI.Current;
                        // A missing attribute comes back as an empty string, so ToUpper is safe.
                        // UIType values other than the three handled here produce nothing.
                        FilterControlType = FilterNav.GetAttribute("UIType", "");
                        FilterOperator = FilterNav.GetAttribute("Operator", "");

                        switch (FilterControlType.ToUpper())
                        {
                            case "LISTBOX":
                                // A null SearchType throws here. Search types without a case, such
                                // as BRIEFLIST for list boxes, add no filter.
                                switch (SearchType.ToUpper())
                                {
                                    case "PROJECTLIST":
                                        FilterValueNavList = FilterNav.SelectSingleNode("FilterValueList/FilterValue");
                                        // A list-box filter counts only if its first FilterValue
                                        // exists, has children and does not hold the text NONE.
                                        if ((FilterValueNavList != null) && FilterValueNavList.HasChildren == true && FilterValueNavList.InnerXml.ToUpper().Equals("NONE") == false)
                                        {
                                            FilterValueNav = FilterValueNavList.SelectSingleNode("Value");
                                            if ((FilterValueNav != null))
                                            {
                                                // The chosen Value maps to a fixed status list. Any
                                                // value other than the two handled here adds no
                                                // filter.
                                                switch (FilterValueNav.InnerXml.ToUpper())
                                                {
                                                    case "ACTIVE":
                                                        sb.Append("<FILTER>");
                                                        sb.AppendFormat("<FILTERID>{0}</FILTERID>", FilterNav.GetAttribute("FilterID", ""));
                                                        // List-box filters carry the Operator attribute as
                                                        // given. Date and edit-box filters use fixed
                                                        // operators instead.
                                                        sb.AppendFormat("<OPERATOR>{0}</OPERATOR>", FilterOperator);
                                                        sb.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FilterNav.GetAttribute("Name", ""));
                                                        // The expression value is a literal, parenthesized
                                                        // list of quoted statuses, not child elements.
                                                        sb.AppendFormat("<EXPRESSIONVALUE>('Active','Draft','New','onHold')</EXPRESSIONVALUE>");
                                                        sb.Append("</FILTER>");
                                                        break;
                                                    case "INACTIVE":
                                                        sb.Append("<FILTER>");
                                                        sb.AppendFormat("<FILTERID>{0}</FILTERID>", FilterNav.GetAttribute("FilterID", ""));
                                                        sb.AppendFormat("<OPERATOR>{0}</OPERATOR>", FilterOperator);
                                                        sb.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FilterNav.GetAttribute("Name", ""));
                                                        sb.AppendFormat("<EXPRESSIONVALUE>('Completed','Cancelled')</EXPRESSIONVALUE>");
                                                        sb.Append("</FILTER>");
                                                        break;
                                                }
                                            }
                                        }
                                        break;
                                    // Matches only the literal search type PERFOMRLIST, in any
                                    // case.
                                    case "PERFOMRLIST":
                                        FilterValueNavList = FilterNav.SelectSingleNode("FilterValueList/FilterValue");
                                        if ((FilterValueNavList != null) && FilterValueNavList.HasChildren == true && FilterValueNavList.InnerXml.ToUpper().Equals("NONE") == false)
                                        {
                                            FilterValueNav = FilterValueNavList.SelectSingleNode("Value");
                                            if ((FilterValueNav != null))
                                            {
                                                switch (FilterValueNav.InnerXml.ToUpper())
                                                {
                                                    case "ACTIVE":
                                                        sb.Append("<FILTER>");
                                                        sb.AppendFormat("<FILTERID>{0}</FILTERID>", FilterNav.GetAttribute("FilterID", ""));
                                                        sb.AppendFormat("<OPERATOR>{0}</OPERATOR>", FilterOperator);
                                                        sb.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FilterNav.GetAttribute("Name", ""));
                                                        // For this search type the active set is narrower,
                                                        // Active and OnHold only, while the inactive set is
                                                        // the same as for projects.
                                                        sb.AppendFormat("<EXPRESSIONVALUE>('Active', 'OnHold')</EXPRESSIONVALUE>");
                                                        sb.Append("</FILTER>");
                                                        break;
                                                    case "INACTIVE":
                                                        sb.Append("<FILTER>");
                                                        sb.AppendFormat("<FILTERID>{0}</FILTERID>", FilterNav.GetAttribute("FilterID", ""));
                                                        sb.AppendFormat("<OPERATOR>{0}</OPERATOR>", FilterOperator);
                                                        sb.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FilterNav.GetAttribute("Name", ""));
                                                        sb.AppendFormat("<EXPRESSIONVALUE>('Completed','Cancelled')</EXPRESSIONVALUE>");
                                                        sb.Append("</FILTER>");
                                                        break;
                                                }
                                            }
                                        }
                                        break;
                                    case "BRIEFREQUESTLIST":
                                        FilterValueNavList = FilterNav.SelectSingleNode("FilterValueList/FilterValue");
                                        if ((FilterValueNavList != null) && FilterValueNavList.HasChildren == true && FilterValueNavList.InnerXml.ToUpper().Equals("NONE") == false)
                                        {
                                            FilterValueNav = FilterValueNavList.SelectSingleNode("Value");
                                            if ((FilterValueNav != null))
                                            {
                                                switch (FilterValueNav.InnerXml.ToUpper())
                                                {
                                                    // Brief request lists use the keys ACTIVEBRIEFS and
                                                    // INACTIVEBRIEFS, with their own sets of brief and
                                                    // project statuses.
                                                    case "ACTIVEBRIEFS":
                                                        sb.Append("<FILTER>");
                                                        sb.AppendFormat("<FILTERID>{0}</FILTERID>", FilterNav.GetAttribute("FilterID", ""));
                                                        sb.AppendFormat("<OPERATOR>{0}</OPERATOR>", FilterOperator);
                                                        sb.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FilterNav.GetAttribute("Name", ""));
                                                        sb.AppendFormat("<EXPRESSIONVALUE>('Project Deleted','ASSIGNED TO PROJECT','REJECTED','SUBMITTED','SUBMITTED FOR REVIEW','REVIEW CLOSED','DRAFT', 'Project OnHold', 'Project Resumed')</EXPRESSIONVALUE>");
                                                        sb.Append("</FILTER>");
                                                        break;
                                                    case "INACTIVEBRIEFS":
                                                        sb.Append("<FILTER>");
                                                        sb.AppendFormat("<FILTERID>{0}</FILTERID>", FilterNav.GetAttribute("FilterID", ""));
                                                        sb.AppendFormat("<OPERATOR>{0}</OPERATOR>", FilterOperator);
                                                        sb.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FilterNav.GetAttribute("Name", ""));
                                                        sb.AppendFormat("<EXPRESSIONVALUE>('Project Cancelled','Project Completed')</EXPRESSIONVALUE>");
                                                        sb.Append("</FILTER>");
                                                        break;
                                                }
                                            }
                                        }
                                        break;
                                    // Deliverable lists use the same two status sets as project
                                    // lists.
                                    case "DELIVERABLELIST":
                                        FilterValueNavList = FilterNav.SelectSingleNode("FilterValueList/FilterValue");
                                        if ((FilterValueNavList != null) && FilterValueNavList.HasChildren == true && FilterValueNavList.InnerXml.ToUpper().Equals("NONE") == false)
                                        {
                                            FilterValueNav = FilterValueNavList.SelectSingleNode("Value");
                                            if ((FilterValueNav != null))
                                            {
                                                switch (FilterValueNav.InnerXml.ToUpper())
                                                {
                                                    case "ACTIVE":
                                                        sb.Append("<FILTER>");
                                                        sb.AppendFormat("<FILTERID>{0}</FILTERID>", FilterNav.GetAttribute("FilterID", ""));
                                                        sb.AppendFormat("<OPERATOR>{0}</OPERATOR>", FilterOperator);
                                                        sb.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FilterNav.GetAttribute("Name", ""));
                                                        sb.AppendFormat("<EXPRESSIONVALUE>('Active','Draft','New','onHold')</EXPRESSIONVALUE>");
                                                        sb.Append("</FILTER>");
                                                        break;
                                                    case "INACTIVE":
                                                        sb.Append("<FILTER>");
                                                        sb.AppendFormat("<FILTERID>{0}</FILTERID>", FilterNav.GetAttribute("FilterID", ""));
                                                        sb.AppendFormat("<OPERATOR>{0}</OPERATOR>", FilterOperator);
                                                        sb.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FilterNav.GetAttribute("Name", ""));
                                                        sb.AppendFormat("<EXPRESSIONVALUE>('Completed','Cancelled')</EXPRESSIONVALUE>");
                                                        sb.Append("</FILTER>");
                                                        break;
                                                }
                                            }
                                        }
                                        break;
                                }
                                break;
                            case "DATERANGE":
                                // Read before the search-type switch. DELIVERABLELIST is not among
                                // the cases below, so date filters add nothing for it.
                                FilterValueNavList = FilterNav.SelectSingleNode("FilterValueList/FilterValue");
                                switch (SearchType.ToUpper())
                                {
                                    case "PROJECTLIST":
                                    case "BRIEFSFORREVIEW":
                                    case "BRIEFLIST":
                                    case "BRIEFREQUESTLIST":
                                    case "PERFOMRLIST":
                                        if ((FilterValueNavList != null))
                                        {
                                            // Both bounds present gives INRANGE with two ordered
                                            // VALUE elements. Each holds the bound's inner markup
                                            // uppercased, so Day, Month and Year children, as the
                                            // single-bound branches read them, come out as DAY,
                                            // MONTH and YEAR.
                                            if (FilterValueNavList.SelectSingleNode("StartDate") != null && FilterValueNavList.SelectSingleNode("EndDate") != null)
                                            {
                                                sb.Append("<FILTER>");
                                                sb.AppendFormat("<FILTERID>{0}</FILTERID>", FilterNav.GetAttribute("FilterID", ""));
                                                sb.AppendFormat("<OPERATOR>INRANGE</OPERATOR>");
                                                sb.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FilterNav.GetAttribute("Name", ""));
                                                sb.AppendFormat("<EXPRESSIONVALUE>");
                                                sb.AppendFormat("<VALUE Order='1'>{0}</VALUE>", FilterNav.SelectSingleNode("FilterValueList/FilterValue/StartDate").InnerXml.ToUpper());
                                                sb.AppendFormat("<VALUE Order='2'>{0}</VALUE>", FilterNav.SelectSingleNode("FilterValueList/FilterValue/EndDate").InnerXml.ToUpper());
                                                sb.AppendFormat("</EXPRESSIONVALUE>");
                                                sb.Append("</FILTER>");
                                            }
                                            else if (FilterValueNavList.SelectSingleNode("StartDate") != null)
                                            {

                                                sb.Append("<FILTER>");
                                                sb.AppendFormat("<FILTERID>{0}</FILTERID>", FilterNav.GetAttribute("FilterID", ""));
                                                sb.AppendFormat("<OPERATOR>GREATERTHANEQUALTO</OPERATOR>");
                                                sb.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FilterNav.GetAttribute("Name", ""));
                                                sb.AppendFormat("<EXPRESSIONVALUE>");
                                                // The verbatim template copies its line breaks and
                                                // indentation into the output. A missing Day, Month
                                                // or Year child throws.
                                                sb.AppendFormat(@"<VALUE>
                                                                        <DAY>{0}</DAY>
                                                                        <MONTH>{1}</MONTH>
                                                                        <YEAR>{2}</YEAR>
                                                                    </VALUE>", FilterValueNavList.SelectSingleNode("StartDate/Day").InnerXml,
                                                                            FilterValueNavList.SelectSingleNode("StartDate/Month").InnerXml,
                                                                            FilterValueNavList.SelectSingleNode("StartDate/Year").InnerXml);
                                                sb.AppendFormat("</EXPRESSIONVALUE>");
                                                sb.Append("</FILTER>");
                                            }
                                            else if (FilterValueNavList.SelectSingleNode("EndDate") != null)
                                            {
                                                sb.Append("<FILTER>");
                                                sb.AppendFormat("<FILTERID>{0}</FILTERID>", FilterNav.GetAttribute("FilterID", ""));
                                                sb.AppendFormat("<OPERATOR>LESSTHANEQUALTO</OPERATOR>");
                                                sb.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FilterNav.GetAttribute("Name", ""));
                                                sb.AppendFormat("<EXPRESSIONVALUE>");
                                                sb.AppendFormat(@"<VALUE>
                                                                        <DAY>{0}</DAY>
                                                                        <MONTH>{1}</MONTH>
                                                                        <YEAR>{2}</YEAR>
                                                                    </VALUE>", FilterValueNavList.SelectSingleNode("EndDate/Day").InnerXml,
                                                                            FilterValueNavList.SelectSingleNode("EndDate/Month").InnerXml,
                                                                            FilterValueNavList.SelectSingleNode("EndDate/Year").InnerXml);
                                                sb.AppendFormat("</EXPRESSIONVALUE>");
                                                sb.Append("</FILTER>");
                                            }
                                        }
                                        break;
                                }
                                break;
                            // Edit boxes are handled for every search type and always use LIKE.
                            case "EDITBOX":
                                // If the filter has no FilterValue, FilterValueNav is null and the
                                // Value read below throws.
                                FilterValueNav = FilterNav.SelectSingleNode("FilterValueList/FilterValue");
                                sb.Append("<FILTER>");
                                sb.AppendFormat("<FILTERID>{0}</FILTERID>", FilterNav.GetAttribute("FilterID", ""));
                                sb.AppendFormat("<OPERATOR>LIKE</OPERATOR>");
                                sb.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FilterNav.GetAttribute("Name", ""));
                                // Value is the concatenated text of the whole FilterValue subtree,
                                // passed through TrimAndReplaceSpecialChars before use.
                                sb.AppendFormat("<EXPRESSIONVALUE>{0}", ALCommon.TrimAndReplaceSpecialChars(FilterValueNav.Value));
                                sb.AppendFormat("</EXPRESSIONVALUE>");
                                sb.Append("</FILTER>");
                                break;
                        }
                    }
                    sb.AppendFormat("</FILTERLIST>");
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        /// <summary>
        /// Loads the binder file, removes the Operation attribute from every FILE element at any
        /// depth, and saves it back to the same path. Operation attributes on other elements are
        /// left in place.
        /// </summary>
        public static void DeleteOperationFromBinder(string FileName)
        {

            XmlDocument objXDoc = null;
            XmlNodeList objChildNodeList = null;
            try
            {
                objXDoc = new XmlDocument();
                objXDoc.Load(FileName);
                // The //FILE query returns elements only, so the XmlElement cast in the loop holds
                // for each node.
                objChildNodeList = objXDoc.DocumentElement.SelectNodes("//FILE");
                foreach (XmlElement objChildNodeListloopVariable in objChildNodeList)
                {
                    XmlElement objChildNode = objChildNodeListloopVariable;
                    if (objChildNode.HasAttribute("Operation"))
                    {
                        objChildNode.RemoveAttribute("Operation");
                    }
                }
                objXDoc.Save(FileName);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #region GetSolutionConfigXMLNavigator
        /// <summary>
        /// <para>
        /// Description     :  Loads the Solution Configuration XML of the given solution into an XmlDocument.
        /// Return Value    :  Nothing.
        /// </para>
        ///<para />
        ///</summary>
        public static void GetSolutionConfigXMLNavigator(string TenantName, string SolutionName, out XmlDocument SolutionConfigDoc)
        {
            // Despite the method's name, it hands back a loaded XmlDocument through the out
            // parameter, not a navigator. Any load failure propagates to the caller.
            string sSolutionConfigXMLPath = null;
            try
            {
                // The path is looked up with an empty third argument and the SolutionConfiguration
                // kind.
                sSolutionConfigXMLPath = ALSolutionCommon.GetConfigurationXMLPath(TenantName, SolutionName, "", "SolutionConfiguration");
                SolutionConfigDoc = new XmlDocument();
                SolutionConfigDoc.Load(sSolutionConfigXMLPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region GroupList
        /// <summary>
        /// <para>
        /// Description     :  Gets the GroupList for a Resource type associated with an Activity.
        /// Arguments       : 1. ResourceTypeList
        ///                  2. GroupListXML          - OUT
        /// Return Value    :  Nothing.
        /// </para>
        ///<para />
        ///</summary>
        public void GetGroupListXML(string ResourceTypeList, out string GroupListXML)
        {
            // Splits the list on semicolons and writes each part as one GROUPNAME, in order,
            // inside GROUPLIST.
            string[] Parts = null;
            StringBuilder GroupXMLb = null;
            int idx = 0;
            try
            {
                GroupXMLb = new StringBuilder();
                // Split keeps empty entries. For example, "A;;B;" gives A, "", B and "", so four
                // GROUPNAME elements are written, two of them empty. A null list throws here.
                Parts = ResourceTypeList.Split(';');
                GroupXMLb.Append("<GROUPLIST>");
                for (idx = 0; idx < Parts.Length; idx++)
                {
                    // Each part is inserted as it stands, without trimming.
                    GroupXMLb.AppendFormat("<GROUPNAME>{0}</GROUPNAME>", Parts[idx]);
                }
                GroupXMLb.Append("</GROUPLIST>");
                GroupListXML = GroupXMLb.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
    #endregion
}

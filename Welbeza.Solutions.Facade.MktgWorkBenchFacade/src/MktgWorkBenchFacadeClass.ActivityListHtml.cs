/*
 * Prepares Marketing Workbench activity lists for display and forwards list and type requests to
 * the ALMarketingWorkBenchWS service through the shared ALMktWorkbenchWSObj proxy, returning
 * localized error XML when no service address is configured. A list is XML with Header/Column and
 * Data/Group/Row/Column nodes. InsertHTMLForActivity_Ex replaces each ACTIVITYNAME cell with an
 * escaped HTML fragment that holds an expand link. MergeCurrentAndSubProcessActivitiesXML and
 * GetCollapsListXML then add or remove child rows under a parent, parse that fragment back through
 * GetDivNode and rewrite it. A collapse only finds rows that an earlier merge tagged with
 * ParentID, and both methods recompute row counts and Order.
 */
using Welbeza.WebServices.ALMarketingWorkBenchWS;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using Welbeza.Solutions.Facade.CommonFacade;
using System;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    /// <Description>
    /// MktgWorkBench Facade Class Implementation for Marketing Workbench solution
    /// </Description>
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
        #region "Methods"

        # region "Built In Operations" 		


        /// <summary>
        /// Method to Get the Marketing workbench activities
        /// </summary>
        /// <param name="TaskID"></param>
        /// <param name="AttributesXML">Attributes Xml list required </param>
        /// <param name="ReturnTaskXML">List XML </param>
        /// <returns></returns>
        public string GetTaskActivities(string TaskID, string AttributesXML, string AssociationXML, out string ReturnTaskXML)
        {
            // Looks up the ALMarketingWorkBenchWS address on every call and writes it onto the
            // shared proxy before calling, so a changed configuration takes effect on the next
            // request. The service's return string and out XML are passed back unchanged.
            string StrReturn = null;
            string strWebServiceURL = null;

            try
            {
                //Get the Web Service URL Path.
                strWebServiceURL = GetWebServiceURL("ALMarketingWorkBenchWS");

                // A null or empty address is treated as a missing service and is never handed to
                // the proxy.
                if (!string.IsNullOrEmpty(strWebServiceURL))
                {
                    // The proxy is a shared field, so its Url is set right before each call; every
                    // wrapper in this class sets it the same way before using it.
                    ALMktWorkbenchWSObj.Url = strWebServiceURL;

                    //Get Full task Details
                    StrReturn = ALMktWorkbenchWSObj.GetTaskActivities(TaskID, AttributesXML, AssociationXML, out ReturnTaskXML);
                }
                else
                {
                    // The error text is looked up per tenant and wrapped by PrepareErrorXML, so
                    // callers see it as the return value, not as an exception; the out parameter
                    // must still be assigned on this path.
                    StrReturn = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", this.TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                    ReturnTaskXML = null;
                }
                return StrReturn;

            }
            catch (Exception e)
            {
                // Failures from the configuration lookup or the service call reach the caller as
                // exceptions.
                throw e;
            }
        }


        

        /// <summary>
        /// Method to place the HTML for each activity name in the Marketing Workbench activity list.
        /// </summary>
        /// <param name="InputXML">Activity list xml</param>
        /// <param name="Level">Level of the activities in the hierarchy</param>
        /// <param name="ReturnXML">Returns the list xml with the activity name HTML</param>
        /// <returns></returns>
        /// <remarks></remarks>
        public string InsertHTMLForActivity_Ex(string InputXML, string ExpandButtonID, int Level, string DeletePopUpID, string CancelPopUpID, string ParentDivID, string CopyDelPopUpId, out string ReturnXML)
        {
            // Rewrites the list so each row's ACTIVITYNAME cell holds an HTML fragment, with the
            // markup chosen from Level, the row's STATUS and which popup ids are non-empty. The
            // fragment is assigned through InnerText, so it is stored escaped, and GetDivNode
            // later parses it back. It must therefore stay well-formed XML, with quoted attributes
            // and closed img and td tags. The return value is null on success and error XML when
            // the header lacks an ACTIVITYNAME column.
            string StrReturn = null;
            var ObjXMLDoc = new XmlDocument();
            XmlNode ObjInputXMLColNode = null;
            // Reused: first for the header's UIType attribute, later for each row's
            // WORKFLOWPROCESSID column.
            XmlNode ObjColNodeWorkflowProcessId = null; ;
            XmlNodeList ObjDataGroupNodeList = null;
            StringBuilder oBuilder = null;
            string strActivityName = null;
            string strActivityId = null;
            string strActivityURL = null;
            string strWorkflowProcessId = null;
            string strStatus = null;
            ALSolutionCommon oALSolCommonfunctions = null;
            // Pixel width of the indent spacer drawn in front of nested rows; it is derived from
            // Level below.
            int imgindent = 0;
            XmlNode DueDateNode = null;
            // Per-row flags. They are set only conditionally inside the loop and cleared at its
            // end, so a row never inherits them from the row before it.
            bool IsOverDue = false;
            XmlNode tmpNode = null;
            bool IsAutoTask = false;
            XmlNode loginnameNode = null;


            try
            {
                //Initialize ReturnXML to NULL
                ReturnXML = null;
               
                //Create an object of XML document
                ObjXMLDoc = new XmlDocument();
                oALSolCommonfunctions = new ALSolutionCommon();
                // Malformed input throws XmlException, which is rethrown to the caller.
                ObjXMLDoc.LoadXml(InputXML);

                XmlNode rootNode = ObjXMLDoc.DocumentElement;

                //Changing the header column UIType to be HTML
                ObjInputXMLColNode = rootNode.SelectSingleNode("Header/Column[@Name = 'ACTIVITYNAME']");
                // The header column is required. Without it no row is touched and an error XML is
                // returned, although ReturnXML still carries the document.
                if ((ObjInputXMLColNode != null))
                {
                    // UIType is switched to HTML only when the attribute already exists; no
                    // attribute is created.
                    ObjColNodeWorkflowProcessId = ObjInputXMLColNode.Attributes.GetNamedItem("UIType");
                    if ((ObjColNodeWorkflowProcessId != null))
                        ObjColNodeWorkflowProcessId.InnerText = "HTML";

                    //Creating a nodelist of all Row node in the input Xml
                    ObjDataGroupNodeList = rootNode.SelectNodes("Data/Group/Row");

                    // Example: Level 3 gives a 45 pixel spacer and Level 2 gives 30. Level 1 rows
                    // never use it because they take the icon layouts.
                    imgindent = Level * 15; //15 is the width of the image

                    ////Navigating a through all the nodes in the nodelist
                    foreach (XmlElement rowitem in ObjDataGroupNodeList)
                    {
                        // Get activity id from xml.
                        strActivityId = EncodeScriptArgument(rowitem.SelectSingleNode("Column[@Name = 'ACTIVITYID']").InnerText);

                        //Getting the xmlnode for the Column 'ACTIVITYNAME'
                        ObjInputXMLColNode = rowitem.SelectSingleNode("Column[@Name = 'ACTIVITYNAME']");
                        // Every row must have ACTIVITYID and STATUS columns, otherwise InnerText
                        // on a null node throws. The activity id above is script-escaped because
                        // it is embedded in single-quoted JavaScript arguments.
                        strStatus = rowitem.SelectSingleNode("Column[@Name = 'STATUS']").InnerText;
                        // DUEDATE is optional; when present it must carry numeric Year, Month and
                        // Day attributes, or Convert and the DateTime constructor throw.
                        DueDateNode = rowitem.SelectSingleNode("Column[@Name = 'DUEDATE']");

                        //Changes for Activty Assignment Strategy for 6.3.1 release
                        loginnameNode = rowitem.SelectSingleNode("Column[@Name = 'LOGINNAME']");
                        // A row counts as automatic only when STARTMODE is AUTOMATIC in any letter
                        // case and no login name is assigned. A LOGINNAME that is missing or holds
                        // only whitespace counts as unassigned.
                        tmpNode = rowitem.SelectSingleNode("Column[@Name = 'STARTMODE']");

                        if (tmpNode != null && tmpNode.InnerText.ToUpper() == "AUTOMATIC")
                        {
                            //Here we are checking empty checks in case for XSLT empty column returns a space when executed on MSSQL.
                            if (loginnameNode == null || string.IsNullOrWhiteSpace(loginnameNode.InnerText))
                            {
                                // Only the plain Level 1 layout and nested rows draw the auto-task
                                // icon from this flag.
                                IsAutoTask = true;
                            }
                        }

                        if(DueDateNode != null)
                        {
                            //We need to create the date time instance to find difference between Current data date
                            DateTime ActDueDt = new DateTime(Convert.ToInt32(DueDateNode.Attributes.GetNamedItem("Year").InnerText), Convert.ToInt32(DueDateNode.Attributes.GetNamedItem("Month").InnerText), Convert.ToInt32(DueDateNode.Attributes.GetNamedItem("Day").InnerText));

                            // The due date has no time part and is compared with today's date, so
                            // an activity due today is not overdue, while one due yesterday is.
                            if (DateTime.Compare(ActDueDt, DateTime.Today) < 0)
                            {
                                // Styling uses this flag only together with an ACTIVE status; the
                                // NEW/DRAFT and copy-popup layouts ignore it.
                                IsOverDue = true;
                            }

                           
                        }
                        //End of changes

                        //check for activity url.
                        if ((ObjInputXMLColNode.Attributes.GetNamedItem("Url") != null))
                        {
                            // The Url is decoded and then re-encoded so text that is already
                            // entity-encoded is not encoded twice: both 'a&b' and 'a&amp;b' become
                            // 'a&amp;b'. Rows without a Url leave this null and get a span instead
                            // of a link.
                            strActivityURL = WebUtility.HtmlEncode(WebUtility.HtmlDecode(ObjInputXMLColNode.Attributes.GetNamedItem("Url").Value));
                        }

                        //Gets the value of the XMLNode
                        strActivityName = ObjInputXMLColNode.InnerText;

                        ObjColNodeWorkflowProcessId =rowitem.SelectSingleNode("Column[@Name = 'WORKFLOWPROCESSID']");
                        if ((ObjColNodeWorkflowProcessId != null))
                        {
                            // Optional. When present it is script-escaped like the activity id and
                            // passed to the popup handlers.
                            strWorkflowProcessId = EncodeScriptArgument(ObjColNodeWorkflowProcessId.InnerText);
                        }
                        // Every row starts disabled; only Level 1 rows in NEW or DRAFT status are
                        // re-enabled below, so rows at other levels always stay disabled.
                        rowitem.SetAttribute("IsDisabled", "true");
                        //Enable the row is process is in level 1
                        if (Level == 1)
                        {
                            // Level 1 rows take the first layout that matches. The order is: NEW
                            // or DRAFT with a delete popup id; ACTIVE with a cancel popup id; any
                            // status when a copy popup id is given; otherwise a plain layout. For
                            // example, a DRAFT row with an empty DeletePopUpID falls through to
                            // the copy or plain layout. Status tests use ToUpper, so letter case
                            // does not matter.
                            if(strStatus.ToUpper() ==  "NEW" || strStatus.ToUpper() == "DRAFT")
                                rowitem.SetAttribute("IsDisabled", "false");

                            //for new and draft activities To set UI with expand image, workflow name - anchorlink or hyperlink, and Popup image to show edit/delete popup menu
                            if ((strStatus.ToUpper() == "NEW" || strStatus.ToUpper() == "DRAFT") && !string.IsNullOrEmpty(DeletePopUpID))
                            {

                                //Intializes the StringBuilder
                                oBuilder = new StringBuilder(100);

                                //For this activity table row will set the mouse over event when it does return false(to not show popup for old selected activity) and once hide the popup
                                oBuilder.Append("<div onmouseover=\"HideActivity_DeletePopup('" + DeletePopUpID + "', '" + ParentDivID + "');\">");


                                //Generates the HTML for Expand image
                                oBuilder.Append("<table cellspacing=\"0\" cellpadding=\"0\" border=\"0\" width=\"100%\">");//1 Level for Icons
                                // The narrow first cell holds the expand link. The merge and
                                // collapse methods later locate it as the first anchor under
                                // table/tr/td and swap its href and image.
                                oBuilder.Append("<tr><td valign=\"middle\" style='width: 1%;'>");

                                // Expand receives the expand button id and the escaped activity
                                // id. MergeCurrentAndSubProcessActivitiesXML rewrites this href to
                                // a Collapse call with the same id.
                                oBuilder.AppendFormat("<a href=\"javascript:Expand('{0}', '{1}')\" class=\"TextLinkBold\">", ExpandButtonID, strActivityId); 

                                // Image paths are rooted at the tenant's virtual folder and theme.
                                // The merge and collapse methods swap plus.gif for minus.gif or
                                // dot.gif using the same path pattern.
                                oBuilder.AppendFormat("<img src=\"/{0}/App_Themes/{1}/Images/plus.gif\" alt=\"\" style='border: 0;'/>", TenantName, ThemeName);

                                oBuilder.Append("</a></td>");                                
                                // With a Url the name becomes a link, otherwise a span. In both
                                // forms the name passes through TrimAndReplaceSpecialChars before
                                // it is embedded.
                                if ((strActivityURL != null))
                                {
                                    oBuilder.Append("<td valign=\"top\" style='width: 89%;'>");
                                    oBuilder.AppendFormat("<a href=\"{0}\" class=\"TextLinkBold\">{1}</a>", strActivityURL , Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strActivityName));  
                                    oBuilder.Append("</td>");
                                }
                                else
                                {
                                    
                                    oBuilder.Append("<td valign=\"top\" style='width: 89%;'>");
                                    oBuilder.AppendFormat("<span class=\"TextBoldBlack\">{0}</span>", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strActivityName));  
                                    oBuilder.Append("</td>");
                                }
                                
                                // The popup cell passes the activity id, the delete popup id, the
                                // container div id and the workflow process id to the page's
                                // ShowActivityPopUpForDelete handler.
                                oBuilder.AppendFormat("<td style='width: 5%;' onclick=\"ShowActivityPopUpForDelete(event, '{0}', '{1}', '{2}','{3}');\">", strActivityId, DeletePopUpID, ParentDivID, strWorkflowProcessId);
                               
                                // The popup icon uses a path relative to the page, unlike the
                                // tenant-rooted expand image above.
                                oBuilder.AppendFormat("<img id='ID_Edit_Del_ActivityPopup' src='../../App_Themes/{0}/Images/ico_Popup.gif' alt=\"\" style='border: 0;'/>", this.ThemeName);

                                // An empty trailing cell keeps the 1, 89, 5 and 5 percent column
                                // split shared by the Level 1 layouts.
                                oBuilder.Append("</td><td style='width: 5%;'></td></tr></table></div>");                                
                            } //for actived activities To set UI with expand image, workflow name - anchorlink or hyperlink, and Popup image to show cancel popup menu
                            else if (strStatus.ToUpper() == "ACTIVE" && !string.IsNullOrEmpty(CancelPopUpID))
                            {
                                // ACTIVE rows use the same ShowActivityPopUpForDelete handler but
                                // pass the cancel popup id, so the one script shows the cancel
                                // menu.
                                oBuilder = new StringBuilder();

                                //For this activity table row will set the mouse over event when it does return false(to not show popup for old selected activity) and once hide the popup
                                oBuilder.AppendFormat("<div onmouseover=\"HideActivity_DeletePopup('{0}', '{1}');\">", CancelPopUpID, ParentDivID);

                                oBuilder.Append("<table cellspacing=\"0\" cellpadding=\"0\" border=\"0\" width=\"100%\">");
                                oBuilder.Append("<tr>");
                                // The expand cell is top-aligned here, while the other Level 1
                                // layouts use middle alignment.
                                oBuilder.AppendFormat("<td valign=\"top\" style='width: 1%;'>");
                                oBuilder.AppendFormat("<a href=\"javascript:Expand('{0}', '{1}')\" class=\"TextLinkBold\">", ExpandButtonID, strActivityId);
                                oBuilder.AppendFormat("<img src=\"/{0}/App_Themes/{1}/Images/plus.gif\" alt=\"\" style='border: 0;'/>", TenantName, ThemeName);
                                oBuilder.Append("</a></td>");

                                if ((strActivityURL != null))
                                {
                                    oBuilder.Append("<td valign=\"top\" style='width: 89%;'>");
                                    //Overdue changes are added here.
                                    if (IsOverDue)
                                    {
                                        // Overdue ACTIVE names use the WarLinkBold class in both
                                        // the link and the span form; this branch is already
                                        // ACTIVE, so only the overdue flag is tested.
                                        oBuilder.AppendFormat("<a href=\"{0}\" class=\"WarLinkBold\">{1}</a>", strActivityURL, Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strActivityName));
                                    }
                                    else
                                    {
                                        oBuilder.AppendFormat("<a href=\"{0}\" class=\"TextLinkBold\">{1}</a>",strActivityURL , Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strActivityName)); 
                                    }

                                    oBuilder.Append("</td>");
                                }
                                else
                                {
                                    //Overdue changes are added here.
                                    oBuilder.Append("<td valign=\"top\" style='width: 89%;'>");
                                    if (IsOverDue)
                                    {
                                        oBuilder.AppendFormat("<span class=\"WarLinkBold\">{0}</span>", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strActivityName));  
                                    }
                                    else
                                    {
                                        oBuilder.AppendFormat("<span class=\"TextBoldBlack\">{0}</span>", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strActivityName));  
                                    }
                                    oBuilder.Append("</td>");
                                }
                                // Same argument order as the delete layout, with CancelPopUpID in
                                // place of DeletePopUpID.
                                oBuilder.AppendFormat("<td style='width: 5%;' onclick=\"ShowActivityPopUpForDelete(event, '{0}', '{1}', '{2}','{3}');\">",strActivityId, CancelPopUpID, ParentDivID, strWorkflowProcessId); 
                                
                                oBuilder.AppendFormat("<img id='ID_Edit_Del_ActivityPopup' src='../../App_Themes/{0}/Images/ico_Popup.gif' alt=\"\" style='border: 0;'/>", (ThemeName));
                                oBuilder.AppendFormat("</td><td style='width: 5%;'></td></tr></table></div>");                                
                            }
                            else if (!string.IsNullOrEmpty(CopyDelPopUpId))
                            {
                                // Copy layout: used for any Level 1 row not matched above when
                                // CopyDelPopUpId is set. It has no mouse-over handler and does not
                                // use the overdue or auto-task flags.
                                oBuilder = new StringBuilder(100);
                                oBuilder.Append("<div>");
                                oBuilder.Append("<table cellspacing=\"0\" cellpadding=\"0\" border=\"0\" width=\"100%\">");
                                oBuilder.Append("<tr>");
                                oBuilder.Append("<td valign=\"middle\" style='width: 1%;'>");
                                oBuilder.AppendFormat("<a href=\"javascript:Expand('{0}', '{1}')\" class=\"TextLinkBold\">", ExpandButtonID, strActivityId);
                                oBuilder.AppendFormat("<img src=\"/{0}/App_Themes/{1}/Images/plus.gif\" alt=\"\" style='border: 0;'/>", TenantName, ThemeName);
                                oBuilder.AppendFormat("</a>");
                                oBuilder.AppendFormat("</td>");

                                if ((strActivityURL != null))
                                {
                                    oBuilder.AppendFormat("<td valign=\"top\" style='width: 89%;'>");
                                    oBuilder.AppendFormat("<a href=\"{0}\" class=\"TextLinkBold\">{1}</a>", strActivityURL , Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strActivityName));
                                    oBuilder.AppendFormat("</td>");
                                }
                                else
                                {
                                    oBuilder.AppendFormat("<td valign=\"top\" style='width: 89%;'>");
                                    oBuilder.AppendFormat("<span class=\"TextBoldBlack\">{0}</span>", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strActivityName));
                                    oBuilder.AppendFormat("</td>");
                                }
                                //addded menu to open popup window for copy and delete
                                oBuilder.AppendFormat("<td style='width: 5%;' onclick=\"ShowPopupForCopyDeliverable(event,'{0}','{1}','{2}');\">", strWorkflowProcessId, CopyDelPopUpId, ParentDivID);
                                
                                // The cell opened just before this line calls
                                // ShowPopupForCopyDeliverable with the workflow process id rather
                                // than the activity id, followed by the copy popup id and the
                                // container id.
                                oBuilder.AppendFormat("<img id='ID_Edit_Del_ActivityPopup' src='../../App_Themes/{0}/Images/ico_Popup.gif' alt=\"\" style='border: 0;'/>", (ThemeName));
                                oBuilder.AppendFormat("</td><td style='width: 5%;'></td></tr></table></div>");
                            }
                            else
                            {
                                // Plain Level 1 layout, used when no popup id applies to the row.
                                // It has no mouse-over handler, and its third cell shows the
                                // auto-task icon when IsAutoTask is set.
                                oBuilder = new StringBuilder(100); //Initial Size
                                oBuilder.Append("<div>");
                                oBuilder.Append("<table cellspacing=\"0\" cellpadding=\"0\" border=\"0\" width=\"100%\">");//1 Level for Icons
                                oBuilder.Append("<tr>");
                                oBuilder.Append("<td valign=\"middle\" style='width: 1%;'>");
                                oBuilder.AppendFormat("<a href=\"javascript:Expand('{0}', '{1}')\" class=\"TextLinkBold\">", ExpandButtonID, strActivityId);
                                oBuilder.AppendFormat("<img src=\"/{0}/App_Themes/{1}/Images/plus.gif\" alt=\"\" style='border: 0;'/>", TenantName, ThemeName);
                                oBuilder.AppendFormat("</a>");
                                oBuilder.AppendFormat("</td>");


                                if ((strActivityURL != null))
                                {
                                    oBuilder.AppendFormat("<td valign=\"top\" style='width: 89%;'>");
                                    // The non-short-circuit & evaluates both boolean sides, but
                                    // the result is the same as with &&. Only ACTIVE rows that are
                                    // overdue get the warning class.
                                    if ((strStatus.ToUpper() == "ACTIVE") & (IsOverDue == true))
                                    {
                                        oBuilder.AppendFormat("<a href=\"{0}\" class=\"WarLinkBold\">{1}</a>", strActivityURL , Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strActivityName));
                                    }
                                    else
                                    {
                                        oBuilder.AppendFormat("<a href=\"{0}\" class=\"TextLinkBold\">{1}</a>", strActivityURL , Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strActivityName));
                                    }
                                    oBuilder.AppendFormat("</td>");

                                }
                                else
                                {
                                    oBuilder.AppendFormat("<td valign=\"top\" style='width: 89%;'>");
                                    if ((strStatus.ToUpper() == "ACTIVE") & (IsOverDue == true))
                                    {
                                        oBuilder.AppendFormat("<span class=\"WarLinkBold\">{0}</span>", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strActivityName));
                                    }
                                    else
                                    {
                                        oBuilder.AppendFormat("<span class=\"TextBoldBlack\">{0}</span>", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strActivityName));
                                    }
                                    oBuilder.AppendFormat("</td>");
                                }

                                //For automatic assignment deliverable/task
                                if (IsAutoTask)
                                {
                                    //Creating space at the end to display automatic tasks icon.
                                    oBuilder.Append("<td style='width:5%'>");
                                    // The icon path is tenant- and theme-rooted like the expand
                                    // image.
                                    oBuilder.AppendFormat("<img id=\"ID_AUTO_TASK_ICON\" src=\"/{0}/App_Themes/{1}/Images/ico_auto.gif\" alt=\"\" style='border:0;'/>", this.TenantName, this.ThemeName);  
                                    oBuilder.AppendFormat("</td>");
                                }
                                else
                                {
                                    //Creating default space at the end
                                    oBuilder.Append("<td style='width: 5%;'/>");
                                }

                                // Rows without popups still reserve the right-hand cells, so their
                                // columns line up with rows that have popups.
                                oBuilder.Append("<td style='width: 5%;'></td></tr></table></div>");
                            }

                        }
                        else
                        {
                            //intializes the StringBuilder
                            oBuilder = new StringBuilder(); //Initial Size

                            //Generates the HTML for the Indent
                            oBuilder.AppendFormat("<div>");//2 Level for Icons
                            // Nested rows (any Level other than 1, including 0) get no expand
                            // link. A transparent spacer imgindent pixels wide pushes the name
                            // right, and the lighter WarLink, TextLink or Text classes replace the
                            // bold ones.
                            oBuilder.AppendFormat("<table cellspacing=\"0\" cellpadding=\"0\" border=\"0\" width=\"100%\">");
                            oBuilder.AppendFormat("<tr>");
                            oBuilder.AppendFormat("<td style='width:1%;'>");
                            // Placeholder 1 is the width and 2 the theme, so the argument order
                            // differs from the order in which the placeholders appear.
                            oBuilder.AppendFormat("<img src=\"/{0}/App_Themes/{2}/Images/spacer.gif\" width=\"{1}px\" alt=\"\" style='border: 0;' height=\"1\"/>", TenantName, imgindent, ThemeName);
                            oBuilder.AppendFormat("</td>");


                            //Check if the URL is NOT NULL then creates an Anchor otherwise creates as Span

                            oBuilder.AppendFormat("<td valign=\"top\" align=\"left\" style='width:94%;'>");
                            // Link when the row has a Url, span otherwise; the warning class
                            // applies only to overdue ACTIVE rows.
                            if ((strActivityURL != null))
                            {
                                //changes for overdue icon.
                                if ((IsOverDue == true) & (strStatus.ToUpper() == "ACTIVE"))
                                {
                                    oBuilder.AppendFormat("<a href=\"{0}\" class=\"WarLink\">{1}</a>", strActivityURL , Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strActivityName));
                                }
                                else
                                {
                                    oBuilder.AppendFormat("<a href=\"{0}\" class=\"TextLink\">{1}</a>", strActivityURL , Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strActivityName));
                                }
                            }
                            else
                            {
                                if ((IsOverDue == true) & (strStatus.ToUpper() == "ACTIVE"))
                                {
                                    oBuilder.AppendFormat("<span class=\"WarLink\">{0}</span>", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strActivityName));
                                }
                                else
                                {
                                    oBuilder.AppendFormat("<span class=\"Text\">{0}</span>", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(strActivityName));
                                }
                            }

                            //For automatic assignment deliverable/task
                            if (IsAutoTask)
                            {
                                // Both branches close the name cell before opening the last cell;
                                // the closing tags after this if finish that last cell.
                                oBuilder.Append("</td>");  
                                //Creating space at the end to display automatic tasks icon.
                                oBuilder.Append("<td style='width:5%'>");
                                oBuilder.AppendFormat("<img id=\"ID_AUTO_TASK_ICON\" src=\"/{0}/App_Themes/{1}/Images/ico_auto.gif\" alt=\"\" style='border:0;'/>", this.TenantName, this.ThemeName);  
                            }
                            else
                            {
                                oBuilder.Append("</td>");  
                                //Creating default space at the end
                                oBuilder.Append("<td style='width: 5%;'>");
                            }

                            // Closes the last cell and the wrapper elements for both the auto-task
                            // and the default case.
                            oBuilder.AppendFormat("</td>");
                            oBuilder.AppendFormat("</tr>");
                            oBuilder.AppendFormat("</table>");
                            oBuilder.AppendFormat("</div>");

                        }

                        //Sets the InnerText to the generated HTML
                        ObjInputXMLColNode.InnerText = oBuilder.ToString();

                        // Clearing string builder
                        oBuilder = null;

                        // Clears the conditionally set per-row values. Without this, a link or
                        // overdue style from one row would carry into a later row that has no Url
                        // or due date.
                        IsOverDue = false;
                        IsAutoTask = false;//Resetting for next loops for optmization
                        strActivityURL = null;
                    }
                }
                else
                    StrReturn = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", this.TenantName, "ERR_MWB_Facade_HeaderColumnForTheActivityNameNotFound"));

                //InputXml gets changed to place HTMLs for the Column Activity Name
                ReturnXML = ObjXMLDoc.OuterXml;

                // Null means success. The only error path is the missing header column, and
                // ReturnXML is set in both cases.
                return StrReturn;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }
        /// <remarks>
        /// Method to Merges the New Lists with the Exisiting List
        /// </remarks>
        /// <param name="ActivityId"></param>
        /// <param name="CurrentListXML"/>
        /// <param name="SubProcessActivityXML"></param>
        /// <param name="CollapsBtnID"></param>
        /// <param name="ReturnXML"></param>
        /// <returns></returns>
        public string MergeCurrentAndSubProcessActivitiesXML(string ActivityId, string CurrentListXML, string SubProcessActivityXML, string CollapsBtnID, out string ReturnXML)
        {
            // Expands a parent row. Sub-process rows not already in the current list are imported
            // right after the row whose ACTIVITYID equals ActivityId, each tagged with ParentID,
            // and the parent's expand link is rewritten to Collapse with a minus image. When no
            // new rows remain, the parent's link is replaced by a dot image so it cannot be
            // expanded again. Row counts and Order are then recomputed for the whole group, and
            // the return value is always null.
            string StrReturn = null;
            XmlDocument DomDocOrignalActivities = null;
            XmlDocument DomDocNewActivities = null;
            XmlNodeList NodeListAllRows = null;
            XmlNode ParentRow = null;
            XmlNode XmlDataNode = null;
            XmlNode XmlRowNode = null;
            XmlNode RowActivityId = null;
            XmlNode ColNameNode = null;
            XmlNode DivNode = null;
            XmlNode AnchorNode = null;
            XmlNode ImgNode = null;
            XmlNode CloneImgNode = null;
            XmlAttribute XmlRowParentID = null;
            StringBuilder sbBuffer = null;
            string strParentId = null;
            int IntOriginalTotalRows = 0;
            int IntOriginalEndRow = 0;
            int IntNewTotalRows = 0;
            int iLoopRows = 0;
            int IntNewOrder = 0;

            try
            {
                ReturnXML = null;

                DomDocOrignalActivities = new System.Xml.XmlDocument();
                DomDocNewActivities = new System.Xml.XmlDocument();
                ALSolutionCommon oALSolCommonfunctions = new ALSolutionCommon();

                sbBuffer = new StringBuilder();

                DomDocOrignalActivities.LoadXml(CurrentListXML);

                // The current list must have List as its root with a Data/Group element carrying
                // EndRow; otherwise a null reference is thrown and rethrown.
                XmlDataNode = DomDocOrignalActivities.SelectSingleNode("List/Data/Group");

                // EndRow is read before any rows are added and becomes the base of the new total.
                IntOriginalEndRow = System.Convert.ToInt32(XmlDataNode.Attributes.GetNamedItem("EndRow").Value);

                // Filters SubProcessActivityXML in place so rows already present, such as those
                // from an earlier expand, are not inserted twice. The counts below use the
                // filtered list.
                RemoveExistingActivities(XmlDataNode, ref SubProcessActivityXML);

                DomDocNewActivities.LoadXml(SubProcessActivityXML);

                // The sub-process list uses the same List/Data/Group/Row layout as the current
                // list.
                NodeListAllRows = DomDocNewActivities.SelectNodes("List/Data/Group/Row");

                if (NodeListAllRows.Count > 0)
                {
                    IntNewTotalRows = NodeListAllRows.Count;

                    // ActivityId is matched against the text of each row's ACTIVITYID column; when
                    // no row matches, no rows are inserted.
                    ParentRow = XmlDataNode.SelectSingleNode("Row[Column[@Name = 'ACTIVITYID']/text() = '" + ActivityId + "']");

                    if ((ParentRow != null))
                    {
                        // Read back from the matched row, so it equals ActivityId; it is escaped
                        // before it goes into the Collapse call.
                        strParentId = ParentRow.SelectSingleNode("Column[@Name ='ACTIVITYID']").InnerText;

                        RowActivityId = ParentRow.SelectSingleNode("Column[@Name='ACTIVITYNAME']");

                        if (RowActivityId != null)
                        {
                            // The cell text is the escaped HTML written by
                            // InsertHTMLForActivity_Ex. GetDivNode parses it back into nodes that
                            // can be edited.
                            DivNode = GetDivNode(RowActivityId.InnerText);
                            if (DivNode != null)
                            {
                                // Takes the first anchor in document order; in the Level 1 layouts
                                // that is the expand link in the first cell.
                                AnchorNode = DivNode.SelectSingleNode("table/tr/td/a");

                                if (!object.ReferenceEquals(AnchorNode, null))
                                {
                                    // The anchor now calls Collapse with the collapse button id,
                                    // which reverses the Expand call written when the HTML was
                                    // built.
                                    sbBuffer.AppendFormat("javascript:Collapse('{0}', '{1}')", CollapsBtnID, EncodeScriptArgument(strParentId));
                                    AnchorNode.Attributes.GetNamedItem("href").Value = sbBuffer.ToString();

                                    ImgNode = AnchorNode.SelectSingleNode("img");

                                    if (!object.ReferenceEquals(ImgNode, null))
                                    {
                                        //resetting stringbuilder
                                        sbBuffer = null;
                                        // A fresh builder is needed because the old one still
                                        // holds the href text, which would otherwise be prefixed
                                        // to the image path.
                                        sbBuffer = new StringBuilder();

                                        sbBuffer.AppendFormat("/{0}/App_Themes/{1}/Images/minus.gif", TenantName, ThemeName);
                                        ImgNode.Attributes.GetNamedItem("src").Value = sbBuffer.ToString();
                                    }
                                }

                                // Writes the edited fragment back as escaped text, keeping the
                                // cell in the same form InsertHTMLForActivity_Ex produced.
                                RowActivityId.InnerText = DivNode.OuterXml;
                            }

                            // Counts from 1 and reads Item(iLoopRows - 1), so every filtered row
                            // is visited in source order.
                            for (iLoopRows = 1; iLoopRows <= NodeListAllRows.Count; iLoopRows++)
                            {
                                XmlRowNode = NodeListAllRows.Item(iLoopRows - 1);
                                // ParentID is added in the sub-process document before import, so
                                // the imported copy carries it. GetCollapsListXML later selects
                                // children by this attribute.
                                XmlRowParentID = DomDocNewActivities.CreateAttribute("ParentID");
                                XmlRowParentID.InnerText = ActivityId;
                                XmlRowNode.Attributes.Append(XmlRowParentID);
                                //insert new row to the original and set the parentnode
                                XmlDataNode.InsertAfter(DomDocOrignalActivities.ImportNode(XmlRowNode, true), ParentRow);
                                // Moving the insertion point keeps source order: with parent P and
                                // new rows A then B, the group reads P, A after the first pass and
                                // P, A, B after the second.
                                ParentRow = ParentRow.NextSibling;

                            }

                        }                     

                    }
                }
                else
                {
                    // No new rows remain, so the parent is looked up again only to disable its
                    // expand control.
                    ParentRow = XmlDataNode.SelectSingleNode("Row[Column[@Name = 'ACTIVITYID']/text() = '" + ActivityId + "']");

                    if ((ParentRow != null))
                    {
                        RowActivityId = ParentRow.SelectSingleNode("Column[@Name ='ACTIVITYNAME']");

                        if (RowActivityId != null)
                        {
                            DivNode = GetDivNode(RowActivityId.InnerText);
                            if (DivNode != null)
                            {
                                AnchorNode = DivNode.SelectSingleNode("table/tr/td/a");

                                if (!object.ReferenceEquals(AnchorNode, null))
                                {
                                    ImgNode = AnchorNode.SelectSingleNode("img");

                                    if (!object.ReferenceEquals(ImgNode, null))
                                    {
                                        //resetting stringbuilder
                                        sbBuffer = null;
                                        sbBuffer = new StringBuilder();

                                        sbBuffer.AppendFormat("/{0}/App_Themes/{1}/Images/dot.gif", TenantName, ThemeName);
                                        ImgNode.Attributes.GetNamedItem("src").Value = sbBuffer.ToString();
                                        // The image becomes dot.gif, a copy of it is placed in the
                                        // anchor's cell and the anchor is removed, so the row
                                        // shows a marker with nothing to click.
                                        CloneImgNode = ImgNode.Clone();
                                        AnchorNode.ParentNode.AppendChild(CloneImgNode);
                                        AnchorNode.ParentNode.RemoveChild(AnchorNode);
                                    }
                                }

                                RowActivityId.InnerText = DivNode.OuterXml;
                            }
                        }

                    }
                }

                // Example: an EndRow of 10 with 3 inserted rows sets both NumberOfRows on the root
                // and EndRow on the group to 13. With no new rows, both become 10.
                IntOriginalTotalRows = IntOriginalEndRow + IntNewTotalRows;

                ColNameNode = DomDocOrignalActivities.DocumentElement;

                // The root must carry a NumberOfRows attribute and the group an EndRow attribute;
                // neither is created here.
                ColNameNode.Attributes.GetNamedItem("NumberOfRows").Value = IntOriginalTotalRows.ToString();

                XmlDataNode.Attributes.GetNamedItem("EndRow").Value = IntOriginalTotalRows.ToString();

                NodeListAllRows = XmlDataNode.SelectNodes("Row");

                if (NodeListAllRows.Count > 0)
                {
                    // Order is renumbered from 1 in document order, so inserted rows sit between
                    // their parent and the rows that follow. Every Row must already have an Order
                    // attribute.
                    for (iLoopRows = 0; iLoopRows < NodeListAllRows.Count; iLoopRows++)
                    {
                        ParentRow = NodeListAllRows.Item(iLoopRows);
                        IntNewOrder = iLoopRows + 1;
                        ParentRow.Attributes.GetNamedItem("Order").Value = IntNewOrder.ToString();
                    }

                    ParentRow = XmlDataNode.SelectSingleNode("Row[Column[@Name = 'ACTIVITYID']/text() = '" + ActivityId + "']");
                }

                // Serializes the whole merged document, including the rewritten parent cell.
                ReturnXML = DomDocOrignalActivities.OuterXml;

                return StrReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Method to get the inner node of the the corressponding column value
        /// </summary>
        /// <param name="InnerText">HTML string</param>
        /// <returns></returns>
        private XmlNode GetDivNode(string InnerText)
        {
            // Parses the escaped HTML fragment stored in an ACTIVITYNAME cell as an XML document
            // and returns its root, the outer div. The fragment must be well-formed XML; markup
            // such as an unclosed img throws XmlException, which is rethrown. The returned node
            // belongs to a new document, so callers edit it and copy its OuterXml back into the
            // cell.
            XmlDocument DomDoc = null;
            try
            {
                DomDoc = new XmlDocument();

                DomDoc.LoadXml(InnerText);

                return DomDoc.DocumentElement;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Escapes a value for use inside a quoted JavaScript string argument of an HTML attribute
        /// </summary>
        /// <param name="value">Value to escape</param>
        /// <returns></returns>
        private static string EncodeScriptArgument(string value)
        {
            // Null and empty values come back unchanged.
            if (string.IsNullOrEmpty(value))
                return value;

            // Capacity starts at the input length; each escaped character adds six characters.
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.' || c == ' ')
                    sb.Append(c);
                else
                    sb.AppendFormat("\\u{0:x4}", (int)c);
            }
            return sb.ToString();
        }


        /// <summary>
        /// Method to removes the existing activities from the Xml
        /// </summary>
        /// <param name="GroupNode"></param>
        /// <param name="SubProcessActivityXML"></param>
        private void RemoveExistingActivities(XmlNode GroupNode, ref string SubProcessActivityXML)
        {
            // Drops from the sub-process list every row whose ACTIVITYID already appears in
            // GroupNode and writes the reduced XML back through the ref parameter. GroupNode is
            // only read.
            XmlDocument DomDoc = null;
            XmlNodeList RowNodeList = null;
            XmlNode SubProcDataNode = null;
            XmlNode RowNode = null;
            string StrActivityID = null;

            try
            {
                DomDoc = new XmlDocument();

                DomDoc.LoadXml(SubProcessActivityXML);

                // The sub-process XML must have a List/Data/Group element; otherwise a null
                // reference is thrown and rethrown.
                SubProcDataNode = DomDoc.SelectSingleNode("List/Data/Group");
                RowNodeList = SubProcDataNode.SelectNodes("Row");

                // Walks from the last row to the first so removing a row does not shift the
                // indices still to be visited.
                for (int i = RowNodeList.Count - 1; i >= 0; i--)
                {
                    XmlNode xRow = RowNodeList[i];
                    // Every sub-process row must have an ACTIVITYID column, and its text is
                    // matched exactly against the current rows.
                    StrActivityID = xRow.SelectSingleNode("Column[@Name = 'ACTIVITYID']").InnerText;
                    RowNode = GroupNode.SelectSingleNode("Row[Column[@Name ='ACTIVITYID']/text()= '" + StrActivityID + "']");
                    if ((RowNode != null))
                    {
                        SubProcDataNode.RemoveChild(xRow);
                    }
                }
                // Re-serializes the filtered document; with no duplicates this is just a round
                // trip of the input.
                SubProcessActivityXML = DomDoc.OuterXml;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }


        /// <summary>
        /// method to get the xml to collapse/removes the existing list. 
        /// </summary>
        /// <param name="InputXML"></param>
        /// <param name="ActivityId"></param>
        /// <param name="ExpandBtnId"></param>
        /// <param name="ReturnXML"></param>
        /// <returns></returns>
        public string GetCollapsListXML(string InputXML, string ActivityId, string ExpandBtnId, out string ReturnXML)
        {
            // Collapses a parent row. It removes the rows whose ParentID attribute equals
            // ActivityId, switches the parent's first anchor back to Expand with a plus image,
            // lowers the row counts by the number removed and renumbers Order. Only rows carrying
            // this exact ParentID are matched; rows inserted beneath a child carry that child's id
            // instead. The return value is always null and the result is in ReturnXML.
            string StrReturn = null;
            XmlDocument DomDocAllActivities = null;
            XmlNode XmlDataGroupNode = null;
            XmlNode XmlNodeMain = null;
            XmlNode InputXMLColNode = null;
            XmlNode DivNode = null;
            XmlNode AnchorNode = null;
            XmlNode ImgNode = null;
            XmlNodeList ChildNodeList = null;
            StringBuilder sbBuffer = null;
            int intNoOfRows = 0;
            int oldEndRow = 0;
            int intNewNoOfRows = 0;
            int IntNewOrder = 0;
            int iLoopRows = 0;

            try
            {
                ReturnXML = null;

                DomDocAllActivities = new System.Xml.XmlDocument();

                sbBuffer = new StringBuilder();

                DomDocAllActivities.LoadXml(InputXML);

                XmlNodeMain = DomDocAllActivities.DocumentElement;

                XmlDataGroupNode = XmlNodeMain.SelectSingleNode("Data/Group");

                // EndRow is read before removal and is the base that the removed count is
                // subtracted from.
                oldEndRow = Convert.ToInt32(XmlDataGroupNode.Attributes.GetNamedItem("EndRow").Value);

                // ParentID is written only by MergeCurrentAndSubProcessActivitiesXML, so rows from
                // the original list never match here.
                ChildNodeList = XmlDataGroupNode.SelectNodes("Row[@ParentID = '" + ActivityId + "']");

                if ((ChildNodeList.Count > 0))
                {
                    // The removed count is taken before the rows are deleted.
                    intNoOfRows = ChildNodeList.Count;

                    //delete childs of the selected activity
                    foreach (XmlNode Node in ChildNodeList)
                        XmlDataGroupNode.RemoveChild(Node);


                    //find parent node of the same activity
                    XmlNode ParentNodeMain = XmlDataGroupNode.SelectSingleNode("Row[Column[@Name = 'ACTIVITYID']/text() = '" + ActivityId + "']");


                    if ((ParentNodeMain != null))
                    {
                        InputXMLColNode = ParentNodeMain.SelectSingleNode("Column[@Name ='ACTIVITYNAME']");

                        if ((InputXMLColNode != null))
                        {
                            DivNode = GetDivNode(InputXMLColNode.InnerText);

                            if (DivNode != null)
                            {
                                AnchorNode = DivNode.SelectSingleNode("table/tr/td/a");

                                if ((AnchorNode != null))
                                {
                                    // Rebuilds the Expand call with the escaped activity id,
                                    // matching the href InsertHTMLForActivity_Ex originally wrote.
                                    sbBuffer.AppendFormat("javascript:Expand('{0}', '{1}')", ExpandBtnId, EncodeScriptArgument(ActivityId));
                                    AnchorNode.Attributes.GetNamedItem("href").Value = sbBuffer.ToString();

                                    ImgNode = AnchorNode.SelectSingleNode("img");

                                    if ((ImgNode != null))
                                    {
                                        //resetting stringbuilder
                                        sbBuffer = null;
                                        // A fresh builder keeps the href text out of the image
                                        // path.
                                        sbBuffer = new StringBuilder();

                                        sbBuffer.AppendFormat("/{0}/App_Themes/{1}/Images/plus.gif", TenantName, ThemeName);
                                        ImgNode.Attributes.GetNamedItem("src").Value = sbBuffer.ToString();
                                    }

                                }
                                // Stores the edited fragment back as escaped text so a later merge
                                // can parse it again.
                                InputXMLColNode.InnerText = DivNode.OuterXml;

                            }
                        }
                    }

                }

                // Example: EndRow 13 with 3 children removed gives 10. When no child rows exist,
                // both counts are set to the old EndRow and the parent's HTML is left as it is.
                intNewNoOfRows = oldEndRow - intNoOfRows;

                XmlNodeMain.Attributes.GetNamedItem("NumberOfRows").Value = intNewNoOfRows.ToString();

                XmlDataGroupNode.Attributes.GetNamedItem("EndRow").Value = intNewNoOfRows.ToString();

                ChildNodeList = XmlDataGroupNode.SelectNodes("Row");

                if (ChildNodeList.Count > 0)
                {
                    // Renumbers Order from 1 over the remaining rows in document order; every Row
                    // must already have an Order attribute.
                    for (iLoopRows = 0; iLoopRows < ChildNodeList.Count; iLoopRows++)
                    {
                        XmlNodeMain = ChildNodeList.Item(iLoopRows);
                        IntNewOrder = iLoopRows + 1;
                        XmlNodeMain.Attributes.GetNamedItem("Order").Value = IntNewOrder.ToString();

                    }
                }

                ReturnXML = DomDocAllActivities.OuterXml;
                return StrReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Method to get all deliverable types
        /// </summary>
        /// <param name="DeliverableTypeList"></param>
        /// <returns></returns>
        public string GetDeliverableTypes(out string DeliverableTypeList)
        {
            // Same wrapper pattern as GetTaskActivities, for the full list of deliverable types.
            string StrReturn = null;
            string strWebServiceURL = null;

            try
            {
                //Get the Web Service URL Path.
                strWebServiceURL = GetWebServiceURL("ALMarketingWorkBenchWS");

                // An empty address produces error XML instead of a service call.
                if (!string.IsNullOrEmpty(strWebServiceURL))
                {
                    // Set on the shared proxy immediately before the call.
                    ALMktWorkbenchWSObj.Url = strWebServiceURL;

                    //Get all deliverable types
                    StrReturn = ALMktWorkbenchWSObj.GetDeliverableTypes(out DeliverableTypeList);
                }
                else
                {
                    // DeliverableTypeList is null whenever this error XML is returned.
                    StrReturn = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", this.TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                    DeliverableTypeList = null;
                }
                return StrReturn;

            }
            catch (Exception e)
            {
                // Exceptions reach the caller.
                throw e;
            }
        }

        /// <summary>
        /// Method to Get the Marketing workbench activities
        /// </summary>
        /// <param name="DeliverableID"></param>
        /// <param name="AttributesXML">Attributes Xml list required </param>
        /// <param name="ReturnDeliverableXML">List XML </param>
        /// <returns></returns>
        public string GetDeliverableActivities(string DeliverableID, string AttributesXML, string AssociationXML, out string ReturnDeliverableXML)
        {
            // Same wrapper pattern, forwarding the deliverable id with the attribute and
            // association XML to the service's GetDeliverableActivities.
            string StrReturn = null;
            string strWebServiceURL = null;

            try
            {
                //Get the Web Service URL Path.
                strWebServiceURL = GetWebServiceURL("ALMarketingWorkBenchWS");

                if (!string.IsNullOrEmpty(strWebServiceURL))
                {
                    // Set on the shared proxy before the call, like the other wrappers here.
                    ALMktWorkbenchWSObj.Url = strWebServiceURL;

                    //Get Full Deliverable Details
                    StrReturn = ALMktWorkbenchWSObj.GetDeliverableActivities(DeliverableID, AttributesXML, AssociationXML, out ReturnDeliverableXML);
                }
                else
                {
                    // Missing configuration yields localized error XML and a null
                    // ReturnDeliverableXML.
                    StrReturn = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", this.TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                    ReturnDeliverableXML = null;
                }
                return StrReturn;

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Method to Get all task types
        /// </summary>
        /// <param name="TaskTypeList"></param>
        /// <returns></returns>
        public string GetAllTaskTypes(out string TaskTypeList)
        {
            // Same wrapper pattern, returning the service's list of task types through
            // TaskTypeList.
            string StrReturn = null;
            string strWebServiceURL = null;

            try
            {
                //Get the Web Service URL Path.
                strWebServiceURL = GetWebServiceURL("ALMarketingWorkBenchWS");

                if (!string.IsNullOrEmpty(strWebServiceURL))
                {
                    // Set on the shared proxy before the call.
                    ALMktWorkbenchWSObj.Url = strWebServiceURL;

                    //Get all task types
                    StrReturn = ALMktWorkbenchWSObj.GetAllTaskTypes(out TaskTypeList);
                }
                else
                {
                    // Missing configuration yields localized error XML and a null TaskTypeList.
                    StrReturn = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", this.TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                    TaskTypeList = null;
                }
                return StrReturn;

            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Method to add URL and condition Image as widgets.
        /// </summary>
        /// <param name="InputXML"></param>
        /// <param name="URL"></param>
        /// <param name="ReturnXML"></param>
        /// <remarks></remarks>
        public void InnsertConditionImages(string InputXML, string URL, out string ReturnXML)
        {
            // Turns each row's CONDITION cell into an image widget. The cell text becomes the
            // tenant- and theme-rooted path of AddConditions.gif. A Url attribute holds a
            // javascript call that opens URL plus the activity id in an 800 by 500 window placed
            // at 100,100. Every row needs ACTIVITYID and CONDITION columns; otherwise a null
            // reference is thrown and rethrown.
            XmlDocument ObjXMLDoc = null;
            XmlNode rootNode = null;
            XmlNode ObjInputXMLColNode = null;
            XmlNodeList ObjDataGroupNodeList = null;
            XmlAttribute ObjAttributeNode = null;
            StringBuilder oBuilderURL = null;
            StringBuilder oBuilderImage = null;
            StringBuilder oBuilderImageSourcePath = null;
            string strActivityId = null;
            string strActivityUrl = null;

            ALSolutionCommon oALSolCommonfunctions = new ALSolutionCommon();

            try
            {

                ReturnXML = null;

                //Create an object of XML document
                ObjXMLDoc = new XmlDocument();

                // Malformed input throws XmlException, which is rethrown.
                ObjXMLDoc.LoadXml(InputXML);

                rootNode = ObjXMLDoc.DocumentElement;

                // Rows are read from Data/Group/Row under the document root, the same layout the
                // other list methods use.
                ObjDataGroupNodeList = rootNode.SelectNodes("Data/Group/Row");

                foreach (XmlNode row in ObjDataGroupNodeList)
                {
                    // The raw activity id is used here; it is not script-escaped as in the HTML
                    // builders.
                    strActivityId = row.SelectSingleNode("Column[@Name = 'ACTIVITYID']").InnerText;

                    ObjInputXMLColNode = row.SelectSingleNode("Column[@Name = 'CONDITION']");

                    oBuilderURL = new StringBuilder();

                    oBuilderImage = new StringBuilder();

                    oBuilderImageSourcePath = new StringBuilder();

                    // Builds string for a URL.
                    oBuilderURL.AppendFormat("{0}{1}", URL, strActivityId);

                    //Replace the special chars.
                    strActivityUrl = oALSolCommonfunctions.EncodeURLForResponseRedirects(oBuilderURL.ToString());

                    // The target is URL with the activity id appended, then passed through
                    // EncodeURLForResponseRedirects before being embedded. For example, a URL
                    // ending in 'id=' with activity 42 yields 'id=42' before encoding.
                    oBuilderImage.AppendFormat("javascript:OpenNewWindow('{0}','','left=100,top=100,width=800,height=500,scrollbars=no');", strActivityUrl);

                    //Builds the HTML to add the Image.
                    oBuilderImageSourcePath.AppendFormat("/{0}/App_Themes/{1}/Images/AddConditions.gif", TenantName, this.ThemeName);
                    // Sets the cell content to the plain image path, which parses as a single text
                    // node. The Url attribute appended next replaces any existing Url, because
                    // XmlAttributeCollection.Append removes an attribute with the same name first.
                    ObjInputXMLColNode.InnerXml = oBuilderImageSourcePath.ToString();

                    //Creates a new Attribute
                    ObjAttributeNode = ObjXMLDoc.CreateAttribute("Url");

                    //Adds the HTML to the Url Attribute
                    ObjAttributeNode.InnerText = oBuilderImage.ToString();

                    //Appends the new Attribute to CONDITIONS Xml Column.
                    ObjInputXMLColNode.Attributes.Append(ObjAttributeNode);

                    //Clearing string builder
                    oBuilderImageSourcePath = null;
                    oBuilderImage = null;
                    oBuilderURL = null;
                }

                //InputXml gets changed to place a "Add Condition" HTML for the CONDTIONS Tag
                ReturnXML = ObjXMLDoc.OuterXml;
            }
            catch (Exception Ex)
            {
                // Any failure, including a missing column in a row, reaches the caller.
                throw Ex;
            }
        }

        #endregion

        #endregion
    }
}

/*
 * Turns workflow and list XML from the facade layer into derived results for the marketing
 * workbench: a save check over a deliverable's preceding activities, collections of responses,
 * cataloged assignment tasks and predecessor activities, list rows with attachment download links,
 * and search filter fragments. Each method parses its input strings or nodes and selects elements
 * by XPath. It then either returns a bool or appends element markup to a StringBuilder and returns
 * the text. IsSaveValid depends on getAssociationXMLForDeliverable to name the relations the
 * deliverable fetch must return, and GetPerformListSearchXML merges a filter fragment into a
 * search request. No state is kept between calls beyond the session values read from the base
 * class, and every catch block rethrows.
 */
#region NameSpace
using System;
using System.Xml;
using System.Text;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.IO;

using System.Web;

using Welbeza.Solutions.Facade.CommonFacade;
#endregion

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
    {
    //	class MWB_Helper contains all functions to interact with Facade Layer
    public partial class MWB_Helper:BaseFacade
    {


        #region IsSaveValid
        /***********************************************************************
        *   Function    : IsSaveValid
        *   Description : This function is to check if all sub processes
        *                   are either completed or canceled.
        *   
        *   Return      : bool
        * *********************************************************************/
        public bool IsSaveValid(string DeliverableID)
        {
            // Returns false as soon as one non-start activity that transitions into the
            // deliverable's subflow activity is neither COMPLETED nor CANCELLED; otherwise returns
            // true. The default of true also covers the path where GetDeliverable returns a
            // non-null DeliverableXML, since only the null case reaches the checks.
            XmlDocument lObj_DeliverableXML = null;
            bool retVal = true;
            MktgWorkBenchFacadeClass lObj_MktgWorkBenchFacadeClass = null;
            string DeliverableAssociations = null;
            string SchemaXML = null;
            string DeliverableXML = null;
            XmlNode DeliverableActivityProcess = null;
            string DeliverableActivityID = null;
            string XPathToGetPrecedingActivities = null;
            XmlNodeList DeliverablePreviousActvitityList = null;
            XmlNode DeliverablePreviousActvityAct = null;

            try
            {
                lObj_DeliverableXML = new XmlDocument();
                lObj_MktgWorkBenchFacadeClass = new MktgWorkBenchFacadeClass(base.SessionID, base.UserID,
                                                                base.TenantName, base.CurrentLanguage);

                // The association template asks GetDeliverable for the SUBFLOWACTIVITY,
                // PROCESS_ACTIVITY and PROCESS_TRANSITION relations with the ACTIVITYID,
                // STARTACTIVITY and STATUS fields that the checks below read.
                DeliverableAssociations = getAssociationXMLForDeliverable();
                // DeliverableXML is the return value and SchemaXML an out value; only SchemaXML is
                // parsed below.
                DeliverableXML = lObj_MktgWorkBenchFacadeClass.GetDeliverable(DeliverableID,
                                                null, DeliverableAssociations, out SchemaXML);

                if (DeliverableXML == null)
                {
                    // LoadXml throws XmlException on malformed text, and the catch below rethrows
                    // it to the caller.
                    lObj_DeliverableXML.LoadXml(SchemaXML);

                    // Only the first ACTIVITYID in document order is used; if none exists,
                    // SelectSingleNode returns null and reading InnerText throws.
                    DeliverableActivityID = lObj_DeliverableXML.SelectSingleNode("descendant::SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID").InnerText;

                    // The ID is placed between single quotes, so this selects the transitions
                    // whose target activity is the subflow activity. Example: ID 42 gives
                    // TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='42'].
                    XPathToGetPrecedingActivities = "TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='" + DeliverableActivityID + "']";
                    DeliverableActivityProcess = lObj_DeliverableXML.SelectSingleNode("descendant::SUBFLOWACTIVITY/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/PROCESS_TRANSITION");
                    // Without a transition container there is nothing to check, and the result
                    // stays true.
                    if (DeliverableActivityProcess != null)
                    {
                        DeliverablePreviousActvitityList = DeliverableActivityProcess.SelectNodes(XPathToGetPrecedingActivities);
                        foreach (XmlNode DeliverablePreviousActvity in DeliverablePreviousActvitityList)
                        {
                            DeliverablePreviousActvityAct = DeliverablePreviousActvity.SelectSingleNode("FROMACTIVITY/ACTIVITY");
                            if (DeliverablePreviousActvityAct != null)
                            {
                                // Start activities are excluded from the check. The comparison is
                                // case-insensitive through ToUpper, so 'False' and 'FALSE' both
                                // count as non-start.
                                if (DeliverablePreviousActvityAct.SelectSingleNode("STARTACTIVITY").InnerText.ToUpper() == "FALSE")
                                {
                                    // Statuses are compared in upper case, so "Completed" or
                                    // "cancelled" pass. A status such as "In Progress" sets the
                                    // result to false, and the break stops scanning the remaining
                                    // transitions.
                                    if (DeliverablePreviousActvityAct.SelectSingleNode("STATUS").InnerText.ToUpper() != "COMPLETED" &&
                                        DeliverablePreviousActvityAct.SelectSingleNode("STATUS").InnerText.ToUpper() != "CANCELLED")
                                    {
                                        retVal = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                return retVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region getAssociationXMLForDeliverable
        /***********************************************************************
        *   Function    : getAssociationXMLForDeliverable
        *   Description : This function is to create the association XML for deliverable
        *                  to check the workflow presidents
        *   
        *   Return      : string
        * *********************************************************************/
        private string getAssociationXMLForDeliverable()
        {
            // Builds a fixed association document; the spaces and CRLFs between elements carry no
            // data and only lay out the text. The capacity of 250 is only a starting size, and the
            // builder grows past it.
            StringBuilder sb_DeliverableXML = null;
            try
            {
                sb_DeliverableXML = new StringBuilder(250);
                // The nesting follows the path IsSaveValid queries: SUBFLOWACTIVITY,
                // PROCESS_ACTIVITY, PROCESS_TRANSITION, then FROMACTIVITY and TOACTIVITY. Each of
                // the last two lists the empty ACTIVITYID, STARTACTIVITY and STATUS fields.
                sb_DeliverableXML.Append("<ASSOCIATION>\r\n" +
                                         "                                            <SUBFLOWACTIVITY Type='RELATION'>\r\n" +
                                         "                                                <PROCESS_ACTIVITY Type='RELATION'>\r\n" +
                                         "                                                    <PROCESS_TRANSITION Type='RELATION'>\r\n" +
                                         "                                                        <FROMACTIVITY Type='RELATION'>                                            \r\n" +
                                         "                                                               <ACTIVITYID/>\r\n" +
                                         "                                                               <STARTACTIVITY/>\r\n" +
                                         "                                                               <STATUS/>\r\n" +
                                         "                                                        </FROMACTIVITY>\r\n" +
                                         "                                                        <TOACTIVITY Type='RELATION'>\r\n" +
                                         "                                                            <ACTIVITYID/>\r\n" +
                                         "                                                            <STARTACTIVITY/>\r\n" +
                                         "                                                            <STATUS/>\r\n" +
                                         "                                                        </TOACTIVITY>\r\n" +
                                         "                                                    </PROCESS_TRANSITION>\r\n" +
                                         "                                                </PROCESS_ACTIVITY>\r\n" +
                                         "                                            </SUBFLOWACTIVITY>\r\n" +
                                         "                                        </ASSOCIATION>");

                return sb_DeliverableXML.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region getAllResponsesInProcess
        /***********************************************************************
        *   Function    : getAllResponsesInProcess
        *   Description : This function is to get all responses for the process instance
        *    which are not started or pending

        *   
        *   Return      : string
        * *********************************************************************/
        public string getAllResponsesInProcess(string InputXML)
        {
            // Collects every RESPONSE under ACTIVITY_RESPONSE of activities that are neither the
            // start nor the end activity, and copies each one unchanged into
            // <SEARCHOUTPUTXML><RESPONSECOLLECTION>. With no matching activity or response, the
            // result is the two wrapper elements with nothing inside.
            XPathDocument xmlDoc = null;
            StringReader oStringReader = null;
 
            XPathNavigator XMLNavigator = null;
            XPathNavigator ActivityNavigator=null;
            XPathNavigator SingleResponseNavigator=null;

            XPathNodeIterator ActivityIterator = null;
            XPathNodeIterator ResponseIterator = null;

            StringBuilder sb = null;
            
            try
            {
                oStringReader = new StringReader(InputXML);
                // XPathDocument is a read-only store, so the input is only read; the output is
                // built as a separate string.
                xmlDoc = new XPathDocument(oStringReader);
                XMLNavigator = xmlDoc.CreateNavigator();

                sb = new StringBuilder();
                
                // These format strings contain no braces, so AppendFormat appends them literally.
                sb.AppendFormat("<SEARCHOUTPUTXML>");

                sb.AppendFormat("<RESPONSECOLLECTION>");

                // In XPath 1.0, a node-set compared with != is true only if some node in it
                // differs. So an ACTIVITY whose STARTACTIVITY or ENDACTIVITY is missing or has no
                // text fails the test and is left out. The comparison is case-sensitive: a
                // STARTACTIVITY of 'TRUE' counts as not 'True'.
                ActivityIterator=XMLNavigator.Select("descendant::PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text() != 'True' and ENDACTIVITY/text() != 'True']");
                if (ActivityIterator.Count > 0)
                {
                    while (ActivityIterator.MoveNext())
                    {
                        ActivityNavigator = ActivityIterator.Current;

                        // The path is relative, so only RESPONSE elements directly under this
                        // activity's ACTIVITY_RESPONSE are taken, in document order.
                        ResponseIterator=ActivityNavigator.Select("ACTIVITY_RESPONSE/RESPONSE");

                        if (ResponseIterator.Count > 0)
                        {
                            while (ResponseIterator.MoveNext())
                            {
                                SingleResponseNavigator = ResponseIterator.Current;
                                // OuterXml is passed as an argument, not as the format, so any
                                // braces inside the response markup are copied as they are.
                                sb.AppendFormat("{0}",SingleResponseNavigator.OuterXml);
                            }
                        }
                    }
                }

                sb.AppendFormat("</RESPONSECOLLECTION>");
                
                sb.AppendFormat("</SEARCHOUTPUTXML>");

                return sb.ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region InsertAttachmentHTML
        /***********************************************************************
        *   Function    : InsertAttachmentHTML
        *   Description : This function is to Insert HTML tags in the ListFacadeXML for displaying the attachments
        *   
        *   Return      : string
        * *********************************************************************/
        public string InsertAttachmentHTML(string DiscussionTaskXML, string ListFacadeXML, string SolutionName)
        {
            // For each list row, looks up the RESPONSE with the same RESPONSEID in the discussion
            // XML. When that response has a FILESYSTEM, the row's ATTACHMENTS column is replaced
            // with an HTML table of download links, one per FILE. Rows without a matching response
            // or FILESYSTEM are left as they were, and the whole list document is returned.
            XmlDocument xDoc = null;
            XmlNode listNode = null, attachmentNode = null;
            XmlNodeList dataNode = null;

            string ResponseID = null, ObjectID = null, FieldName = null, DisplayFileName = null;
            string FileName = null, SchemaID = null, SequenceOrder = null, FileID = null;
            string BinderName = null, BinderID=null;

            XPathDocument XMLDoc = null;
            StringReader oStringReader = null;

            XPathNavigator XMLNavigator = null;
            XPathNavigator DiscussionTaskNavigator = null;
            XPathNavigator ResponseNavigator = null;
            XPathNavigator FilesystemNavigator = null;
            XPathNavigator BinderNavigator = null;
            XPathNavigator FileNavigtor = null;

            XPathNodeIterator FilesIterator = null;

            StringBuilder sb = null, sb1 = null;

            StringBuilder urlDownloadStringBuilder = null;
            ALSolutionCommon lObj_Encrypt = null;

            int iCount = 0;

            try
            {
                // EncryptURL on this object turns each plain query string into the single Param
                // value of a download link.
                lObj_Encrypt = new ALSolutionCommon();
                xDoc = new XmlDocument();
                oStringReader = new StringReader(DiscussionTaskXML);
                XMLDoc = new XPathDocument(oStringReader);
                XMLNavigator = XMLDoc.CreateNavigator();

                // RESPONSE lookups below are relative to the first RESPONSECOLLECTION, the shape
                // getAllResponsesInProcess returns. If no such element exists, the navigator is
                // null and the lookup for any row throws.
                DiscussionTaskNavigator = XMLNavigator.SelectSingleNode("descendant::RESPONSECOLLECTION");
                xDoc.LoadXml(ListFacadeXML);
                listNode = xDoc.DocumentElement;

                // Rows are read from Data/Group/Row under the document element, and each row
                // carries its fields as Column elements keyed by a Name attribute.
                dataNode = listNode.SelectNodes("Data/Group/Row");


                if (dataNode.Count > 0)
                {
                    foreach (XmlNode rowData in dataNode)
                    {
                        ResponseID = rowData.SelectSingleNode("Column[@Name='RESPONSEID']").InnerText;

                        // RESPONSEID is compared as a string, so the match is exact and
                        // case-sensitive; the first matching RESPONSE wins.
                        ResponseNavigator = DiscussionTaskNavigator.SelectSingleNode("RESPONSE[RESPONSEID/text()='" + ResponseID + "']");

                        if (ResponseNavigator != null)
                        {
                            FilesystemNavigator = ResponseNavigator.SelectSingleNode("FILESYSTEM");

                            if (FilesystemNavigator != null)
                            {
                                // BinderName is only assigned when a BINDER exists. Otherwise it
                                // keeps the value set for an earlier row, or null before any row
                                // set it.
                                if (FilesystemNavigator.SelectSingleNode("BINDER") != null)
                                {
                                    BinderName = FilesystemNavigator.SelectSingleNode("BINDER/NAME").Value;
                                }

                                // A fresh builder for each matched row holds one table row and one
                                // cell, and all links for this response go into that cell.
                                sb = new StringBuilder();
                                sb.AppendFormat("<table cellspacing=\"0\" cellpadding=\"0\" border=\"0\" width=\"100%\">");
                                sb.AppendFormat("<tr>");
                                sb.AppendFormat("<td valign=\"top\">");

                                // descendant::FILE finds FILE elements at any depth below
                                // FILESYSTEM, not only its direct children.
                                FilesIterator = FilesystemNavigator.Select("descendant::FILE");

                                // Count is taken once before iterating, so each link can tell
                                // whether it is the last one.
                                iCount = FilesIterator.Count;

                                while (FilesIterator.MoveNext())
                                {
                                    FileNavigtor = FilesIterator.Current;

                                    // Each FILE must have all eight children read here; a missing
                                    // one gives a null navigator, and reading Value throws.
                                    FieldName = FileNavigtor.SelectSingleNode("FIELDNAME").Value;
                                    ObjectID = FileNavigtor.SelectSingleNode("OBJECTID").Value;
                                    FileName = FileNavigtor.SelectSingleNode("NAME").Value;
                                    DisplayFileName = FileNavigtor.SelectSingleNode("DISPLAYNAME").Value;
                                    SchemaID = FileNavigtor.SelectSingleNode("SCHEMAID").Value;
                                    SequenceOrder = FileNavigtor.SelectSingleNode("SEQUENCEORDER").Value;
                                    FileID = FileNavigtor.SelectSingleNode("FILEID").Value;
                                    BinderID = FileNavigtor.SelectSingleNode("BINDERID").Value;

                                    urlDownloadStringBuilder = new StringBuilder();
                                    sb1 = new StringBuilder();

                                    // Placeholder {8} appears twice, so FileName and
                                    // DownloadFileName carry the same URL-encoded file name. The
                                    // whole query string is then encrypted as one value.
                                    sb1.AppendFormat("SessionID={0}&UserID={1}&TenantName={2}&SolutionName={3}&Language={4}&ObjectID={5}&FieldName={6}&" +
                                                        "SchemaID={7}&FileName={8}&DownloadFileName={8}&SequenceOrder={9}&FileID={10}&AddBinder=Yes&BinderName={11}&BinderID={12}",
                                    base.SessionID, base.UserID, base.TenantName, SolutionName, base.CurrentLanguage, ObjectID, FieldName,
                                    SchemaID, System.Web.HttpUtility.UrlEncode(FileName), SequenceOrder, FileID, BinderName, BinderID);

                                    // The link is a relative path that climbs two levels from the
                                    // rendering page to Common/ASPX.
                                    urlDownloadStringBuilder.AppendFormat("../../Common/ASPX/FileDownload.aspx?Param={0}",
                                                       lObj_Encrypt.EncryptURL(sb1.ToString()));

                                    
                                    // DisplayFileName is HTML-encoded for the visible link text,
                                    // while FileName appears only URL-encoded inside the encrypted
                                    // parameter.
                                    sb.AppendFormat("<a href=\"{0}\" target=\"_blank\" class=\"TextLink\">{1}</a>",
                                        urlDownloadStringBuilder.ToString(),
                                        System.Web.HttpUtility.HtmlEncode(DisplayFileName));

                                    // CurrentPosition is 1-based after MoveNext, so with three
                                    // files the positions are 1, 2 and 3. A comma and space follow
                                    // the first two links, and none follows the last.
                                    if (iCount != FilesIterator.CurrentPosition)
                                        sb.AppendFormat(", ");

                                    sb1 = null;
                                    urlDownloadStringBuilder = null;
                                }
                                sb.AppendFormat("</td>");
                                sb.AppendFormat("</tr>");
                                sb.AppendFormat("</table>");

                                // The ATTACHMENTS column must exist on each row that reaches this
                                // point; its previous content is replaced, not appended to.
                                attachmentNode = rowData.SelectSingleNode("Column[@Name='ATTACHMENTS']");
                                // Assigning InnerText stores the table as escaped text, not child
                                // elements. A consumer sees "&lt;table..." in the XML and gets
                                // markup back only after reading the text value.
                                attachmentNode.InnerText = sb.ToString();

                                sb = null;

                            }


                        }
                    }
                }

                // OuterXml of the whole document is returned, so rows without attachments come
                // back unchanged alongside the rows that were changed.
                return xDoc.OuterXml;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region GetPerformListSearchXML
        /***********************************************************************
            *   Function    : GetPerformListSearchXML
            *   Description : This function is used to prepare the SearchMetadataCollectionXML
            *                 
            *   
            *   Return      : This function return xml string (xml_Result)
        * *********************************************************************/
        public string GetPerformListSearchXML(string Ps_FilterXML, string xml_SerchInput)
        {
            // Returns the search input with the filter XML appended inside SEARCH/TARGETENTITY. It
            // returns an empty string, not null, when either input is null or empty after the
            // filter preparation step.
            StringBuilder lsb_ProcMsgXml = null;
            StringBuilder lsb_FilterXml = null;
            XmlDocument lxmldoc_SerchInput = null;
            XmlNode xmlnde_TargetEntity = null;

            try
            {
                
                lsb_ProcMsgXml = new StringBuilder(100);
                lsb_FilterXml = new StringBuilder(200);

                if (Ps_FilterXML != null)
                {
                    // PrepareFilterCombination receives the filter by ref with the "PerformList"
                    // mode, so it can replace Ps_FilterXML before the emptiness test below.
                    PrepareFilterCombination(ref Ps_FilterXML, "PerformList");
                }

                // Assemble Search Xml with SearchMetadataCollectionXML
                if (!string.IsNullOrEmpty(Ps_FilterXML) && !string.IsNullOrEmpty(xml_SerchInput))
                {
                    lxmldoc_SerchInput = new XmlDocument();
                    lxmldoc_SerchInput.LoadXml(xml_SerchInput);
                    // The path is relative to the document node, so SEARCH must be the root
                    // element; otherwise no node is found.
                    xmlnde_TargetEntity = lxmldoc_SerchInput.SelectSingleNode("SEARCH/TARGETENTITY");

                    if (xmlnde_TargetEntity != null)
                    {
                        // Setting InnerXml reparses the combined text, so Ps_FilterXML must be a
                        // well-formed fragment or XmlException is thrown. Existing TARGETENTITY
                        // content stays in front of the new filter.
                        xmlnde_TargetEntity.InnerXml = xmlnde_TargetEntity.InnerXml + Ps_FilterXML;
                    }
                    // When TARGETENTITY is missing, the search input is still returned,
                    // reserialized but without the filter.
                    lsb_ProcMsgXml.Append(lxmldoc_SerchInput.OuterXml);
                }

                return (lsb_ProcMsgXml.ToString());
            }
            catch (Exception e)
            {
                throw e;

            }
        }
        #endregion

        #region GetFilterCombination
        public void GetFilterCombination(string Ps_FilterXML, int TotalFilterCount, out string ReturnFilterCombination, out string FilterList)
        {
            // Turns a UI filter description into two outputs: FilterList, a run of FILTER elements
            // with sequential FILTERID values, and ReturnFilterCombination, an expression that
            // refers to those ids. Filters whose UIType is not DATERANGE, LISTBOX or EDITBOX, and
            // filters with no chosen value, add nothing.
            StringBuilder lstr_FilterXML = null;
            StringBuilder lsr_FilterCombination = null;
            XmlDocument xmldoc = null;
            string filterName = null;
            bool isListBoxChecked = true;
            XmlNodeList lxml_FilterList = null;

            try
            {
                xmldoc = new XmlDocument();
                lsr_FilterCombination = new StringBuilder();
                // Ids start one above TotalFilterCount and rise by one for each FILTER written.
                // TotalFilterCount is passed by value, so the caller's variable is unchanged; for
                // example, a caller passing 2 gets ids 3, 4 and so on.
                TotalFilterCount = TotalFilterCount + 1;

                // A null Ps_FilterXML yields null for both outputs, while an empty string reaches
                // LoadXml, which throws XmlException.
                if (Ps_FilterXML != null)
                {
                    lstr_FilterXML = new StringBuilder();
                    xmldoc.LoadXml(Ps_FilterXML);

                    // descendant::Filter finds Filter elements at any depth, in document order,
                    // and that order fixes both the ids and the order of terms in the combination.
                    lxml_FilterList = xmldoc.SelectNodes("descendant::Filter");
                    foreach (XmlNode oNode in lxml_FilterList)
                    {
                        // GetAttribute returns an empty string when UIType is absent, so ToUpper
                        // does not throw and the filter matches no case.
                        filterName = ((System.Xml.XmlElement)oNode).GetAttribute("UIType");
                        switch (filterName.ToUpper())
                        {
                            case "DATERANGE":

                                // A DATERANGE filter needs a FilterValue with children. It then
                                // writes one FILTER whose EXPRESSIONVALUE holds StartDate as Order
                                // 1 and EndDate as Order 2, both upper-cased, and adds AND(id) to
                                // the combination.
                                if (oNode.SelectSingleNode("FilterValueList/FilterValue").HasChildNodes)
                                {
                                    lsr_FilterCombination.AppendFormat("AND({0})", TotalFilterCount.ToString());

                                    lstr_FilterXML.AppendFormat("<FILTER>");
                                    lstr_FilterXML.AppendFormat("<FILTERID>{0}</FILTERID>", TotalFilterCount.ToString());
                                    lstr_FilterXML.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", ((System.Xml.XmlElement)oNode).GetAttribute("Name"));
                                    lstr_FilterXML.AppendFormat("<OPERATOR>{0}</OPERATOR>", ((System.Xml.XmlElement)oNode).GetAttribute("Operator"));
                                    lstr_FilterXML.AppendFormat("<EXPRESSIONVALUE>");
                                    lstr_FilterXML.AppendFormat("<VALUE Order='1'>{0}</VALUE>", oNode.SelectSingleNode("FilterValueList/FilterValue/StartDate").InnerXml.ToUpper());
                                    lstr_FilterXML.AppendFormat("<VALUE Order='2'>{0}</VALUE>", oNode.SelectSingleNode("FilterValueList/FilterValue/EndDate").InnerXml.ToUpper());
                                    lstr_FilterXML.AppendFormat("</EXPRESSIONVALUE>");
                                    lstr_FilterXML.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                                    lstr_FilterXML.AppendFormat("</FILTER>");
                                    TotalFilterCount = TotalFilterCount + 1;
                                }
                                break;

                            case "LISTBOX":
                                // A LISTBOX is skipped when its FilterValue has no children or its
                                // Value is exactly "All". This test is case-sensitive, unlike the
                                // upper-cased switch that follows.
                                if (oNode.SelectSingleNode("FilterValueList/FilterValue").HasChildNodes)
                                {
                                    isListBoxChecked = oNode.SelectSingleNode("FilterValueList/FilterValue/Value").InnerText != "All";
                                }
                                else
                                {
                                    isListBoxChecked = false;
                                }

                                if (isListBoxChecked)
                                {
                                    // filterName is reused to hold the upper-cased Value, so
                                    // "Inactive" and "INACTIVE" pick the same branch.
                                    filterName = oNode.SelectSingleNode("FilterValueList/FilterValue/Value").InnerText.ToUpper();
                                    switch (filterName)
                                    {
                                        case "INACTIVE":
                                            // INACTIVE expands to two FILTERs, Completed and
                                            // Cancelled, combined as (n)OR(n+1). For example, with
                                            // next id 3 the combination gains "(3)OR(4)" and the
                                            // next id becomes 5.
                                            lsr_FilterCombination.AppendFormat("({0})", TotalFilterCount.ToString());

                                            lstr_FilterXML.AppendFormat("<FILTER>");
                                            lstr_FilterXML.AppendFormat("<FILTERID>{0}</FILTERID>", TotalFilterCount.ToString());
                                            lstr_FilterXML.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", ((System.Xml.XmlElement)oNode).GetAttribute("Name"));
                                            lstr_FilterXML.AppendFormat("<OPERATOR>{0}</OPERATOR>", ((System.Xml.XmlElement)oNode).GetAttribute("Operator"));
                                            lstr_FilterXML.AppendFormat("<EXPRESSIONVALUE>Completed</EXPRESSIONVALUE>");
                                            lstr_FilterXML.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                                            lstr_FilterXML.AppendFormat("</FILTER>");

                                            TotalFilterCount = TotalFilterCount + 1;

                                            lsr_FilterCombination.AppendFormat("OR({0})", TotalFilterCount.ToString());

                                            lstr_FilterXML.AppendFormat("<FILTER>");
                                            lstr_FilterXML.AppendFormat("<FILTERID>{0}</FILTERID>", TotalFilterCount.ToString());
                                            lstr_FilterXML.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", ((System.Xml.XmlElement)oNode).GetAttribute("Name"));
                                            lstr_FilterXML.AppendFormat("<OPERATOR>{0}</OPERATOR>", ((System.Xml.XmlElement)oNode).GetAttribute("Operator"));
                                            lstr_FilterXML.AppendFormat("<EXPRESSIONVALUE>Cancelled</EXPRESSIONVALUE>");
                                            lstr_FilterXML.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                                            lstr_FilterXML.AppendFormat("</FILTER>");

                                            TotalFilterCount = TotalFilterCount + 1;
                                            break;
                                        case "INACTIVEBRIEFS":
                                            // INACTIVEBRIEFS follows the same two-filter pattern,
                                            // with Project Completed and Project Cancelled.
                                            lsr_FilterCombination.AppendFormat("({0})", TotalFilterCount.ToString());

                                            lstr_FilterXML.AppendFormat("<FILTER>");
                                            lstr_FilterXML.AppendFormat("<FILTERID>{0}</FILTERID>", TotalFilterCount.ToString());
                                            lstr_FilterXML.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", ((System.Xml.XmlElement)oNode).GetAttribute("Name"));
                                            lstr_FilterXML.AppendFormat("<OPERATOR>{0}</OPERATOR>", ((System.Xml.XmlElement)oNode).GetAttribute("Operator"));
                                            lstr_FilterXML.AppendFormat("<EXPRESSIONVALUE>Project Completed</EXPRESSIONVALUE>");
                                            lstr_FilterXML.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                                            lstr_FilterXML.AppendFormat("</FILTER>");

                                            TotalFilterCount = TotalFilterCount + 1;

                                            lsr_FilterCombination.AppendFormat("OR({0})", TotalFilterCount.ToString());

                                            lstr_FilterXML.AppendFormat("<FILTER>");
                                            lstr_FilterXML.AppendFormat("<FILTERID>{0}</FILTERID>", TotalFilterCount.ToString());
                                            lstr_FilterXML.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", ((System.Xml.XmlElement)oNode).GetAttribute("Name"));
                                            lstr_FilterXML.AppendFormat("<OPERATOR>{0}</OPERATOR>", ((System.Xml.XmlElement)oNode).GetAttribute("Operator"));
                                            lstr_FilterXML.AppendFormat("<EXPRESSIONVALUE>Project Cancelled</EXPRESSIONVALUE>");
                                            lstr_FilterXML.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                                            lstr_FilterXML.AppendFormat("</FILTER>");

                                            TotalFilterCount = TotalFilterCount + 1;
                                            break;

                                        case "ACTIVEBRIEFS":
                                            // ACTIVEBRIEFS expands to six statuses: DRAFT, REVIEW
                                            // CLOSED, SUBMITTED FOR REVIEW, SUBMITTED, REJECTED
                                            // and ASSIGNED TO PROJECT. With next id 3 they give
                                            // "(3)OR(4)OR(5)OR(6)OR(7)OR(8)", and the next id
                                            // becomes 9.
                                            lsr_FilterCombination.AppendFormat("({0})", TotalFilterCount.ToString());

                                            lstr_FilterXML.AppendFormat("<FILTER>");
                                            lstr_FilterXML.AppendFormat("<FILTERID>{0}</FILTERID>", TotalFilterCount.ToString());
                                            lstr_FilterXML.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", ((System.Xml.XmlElement)oNode).GetAttribute("Name"));
                                            lstr_FilterXML.AppendFormat("<OPERATOR>{0}</OPERATOR>", ((System.Xml.XmlElement)oNode).GetAttribute("Operator"));
                                            lstr_FilterXML.AppendFormat("<EXPRESSIONVALUE>DRAFT</EXPRESSIONVALUE>");
                                            lstr_FilterXML.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                                            lstr_FilterXML.AppendFormat("</FILTER>");

                                            TotalFilterCount = TotalFilterCount + 1;


                                            lsr_FilterCombination.AppendFormat("OR({0})", TotalFilterCount.ToString());

                                            lstr_FilterXML.AppendFormat("<FILTER>");
                                            lstr_FilterXML.AppendFormat("<FILTERID>{0}</FILTERID>", TotalFilterCount.ToString());
                                            lstr_FilterXML.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", ((System.Xml.XmlElement)oNode).GetAttribute("Name"));
                                            lstr_FilterXML.AppendFormat("<OPERATOR>{0}</OPERATOR>", ((System.Xml.XmlElement)oNode).GetAttribute("Operator"));
                                            lstr_FilterXML.AppendFormat("<EXPRESSIONVALUE>REVIEW CLOSED</EXPRESSIONVALUE>");
                                            lstr_FilterXML.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                                            lstr_FilterXML.AppendFormat("</FILTER>");

                                            TotalFilterCount = TotalFilterCount + 1;

                                            lsr_FilterCombination.AppendFormat("OR({0})", TotalFilterCount.ToString());

                                            lstr_FilterXML.AppendFormat("<FILTER>");
                                            lstr_FilterXML.AppendFormat("<FILTERID>{0}</FILTERID>", TotalFilterCount.ToString());
                                            lstr_FilterXML.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", ((System.Xml.XmlElement)oNode).GetAttribute("Name"));
                                            lstr_FilterXML.AppendFormat("<OPERATOR>{0}</OPERATOR>", ((System.Xml.XmlElement)oNode).GetAttribute("Operator"));
                                            lstr_FilterXML.AppendFormat("<EXPRESSIONVALUE>SUBMITTED FOR REVIEW</EXPRESSIONVALUE>");
                                            lstr_FilterXML.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                                            lstr_FilterXML.AppendFormat("</FILTER>");

                                            TotalFilterCount = TotalFilterCount + 1;

                                            lsr_FilterCombination.AppendFormat("OR({0})", TotalFilterCount.ToString());

                                            lstr_FilterXML.AppendFormat("<FILTER>");
                                            lstr_FilterXML.AppendFormat("<FILTERID>{0}</FILTERID>", TotalFilterCount.ToString());
                                            lstr_FilterXML.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", ((System.Xml.XmlElement)oNode).GetAttribute("Name"));
                                            lstr_FilterXML.AppendFormat("<OPERATOR>{0}</OPERATOR>", ((System.Xml.XmlElement)oNode).GetAttribute("Operator"));
                                            lstr_FilterXML.AppendFormat("<EXPRESSIONVALUE>SUBMITTED</EXPRESSIONVALUE>");
                                            lstr_FilterXML.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                                            lstr_FilterXML.AppendFormat("</FILTER>");

                                            TotalFilterCount = TotalFilterCount + 1;

                                            lsr_FilterCombination.AppendFormat("OR({0})", TotalFilterCount.ToString());

                                            lstr_FilterXML.AppendFormat("<FILTER>");
                                            lstr_FilterXML.AppendFormat("<FILTERID>{0}</FILTERID>", TotalFilterCount.ToString());
                                            lstr_FilterXML.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", ((System.Xml.XmlElement)oNode).GetAttribute("Name"));
                                            lstr_FilterXML.AppendFormat("<OPERATOR>{0}</OPERATOR>", ((System.Xml.XmlElement)oNode).GetAttribute("Operator"));
                                            lstr_FilterXML.AppendFormat("<EXPRESSIONVALUE>REJECTED</EXPRESSIONVALUE>");
                                            lstr_FilterXML.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                                            lstr_FilterXML.AppendFormat("</FILTER>");

                                            TotalFilterCount = TotalFilterCount + 1;

                                            lsr_FilterCombination.AppendFormat("OR({0})", TotalFilterCount.ToString());

                                            lstr_FilterXML.AppendFormat("<FILTER>");
                                            lstr_FilterXML.AppendFormat("<FILTERID>{0}</FILTERID>", TotalFilterCount.ToString());
                                            lstr_FilterXML.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", ((System.Xml.XmlElement)oNode).GetAttribute("Name"));
                                            lstr_FilterXML.AppendFormat("<OPERATOR>{0}</OPERATOR>", ((System.Xml.XmlElement)oNode).GetAttribute("Operator"));
                                            lstr_FilterXML.AppendFormat("<EXPRESSIONVALUE>ASSIGNED TO PROJECT</EXPRESSIONVALUE>");
                                            lstr_FilterXML.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                                            lstr_FilterXML.AppendFormat("</FILTER>");
                                            TotalFilterCount = TotalFilterCount + 1;
                                            break;
                                        default:
                                            // Any other list value becomes one FILTER holding the
                                            // Value text as written, not upper-cased, and is added
                                            // as AND(id).
                                            lsr_FilterCombination.AppendFormat("AND({0})", TotalFilterCount.ToString());

                                            lstr_FilterXML.AppendFormat("<FILTER>");
                                            lstr_FilterXML.AppendFormat("<FILTERID>{0}</FILTERID>", TotalFilterCount.ToString());
                                            lstr_FilterXML.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", ((System.Xml.XmlElement)oNode).GetAttribute("Name"));
                                            lstr_FilterXML.AppendFormat("<OPERATOR>{0}</OPERATOR>", ((System.Xml.XmlElement)oNode).GetAttribute("Operator"));
                                            lstr_FilterXML.AppendFormat("<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>", oNode.SelectSingleNode("FilterValueList/FilterValue/Value").InnerText);
                                            lstr_FilterXML.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                                            lstr_FilterXML.AppendFormat("</FILTER>");

                                            TotalFilterCount = TotalFilterCount + 1;
                                            break;
                                    }
                                }
                                else
                                {
                                    ReturnFilterCombination = null;
                                    FilterList = null;
                                }

                                break;

                            case "EDITBOX":
                                // An EDITBOX uses the whole FilterValue text and is skipped only
                                // when that text is empty. Its term is "(id)", with no AND or OR
                                // before it.
                                if (oNode.SelectSingleNode("FilterValueList/FilterValue").InnerText != "")
                                {
                                    lsr_FilterCombination.AppendFormat("({0})", TotalFilterCount.ToString());
                                    lstr_FilterXML.AppendFormat("<FILTER>");
                                    lstr_FilterXML.AppendFormat("<FILTERID>{0}</FILTERID>", TotalFilterCount.ToString());
                                    lstr_FilterXML.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", ((System.Xml.XmlElement)oNode).GetAttribute("Name"));
                                    lstr_FilterXML.AppendFormat("<OPERATOR>{0}</OPERATOR>", ((System.Xml.XmlElement)oNode).GetAttribute("Operator"));
                                    lstr_FilterXML.AppendFormat("<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>", oNode.SelectSingleNode("FilterValueList/FilterValue").InnerText);
                                    lstr_FilterXML.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                                    lstr_FilterXML.AppendFormat("</FILTER>");
                                    TotalFilterCount = TotalFilterCount + 1;
                                }
                                break;
                        }
                    }
                    // Terms are joined without separators. For example, a DATERANGE followed by an
                    // EDITBOX, starting at id 3, gives "AND(3)(4)" and two FILTER elements with
                    // ids 3 and 4.
                    ReturnFilterCombination = lsr_FilterCombination.ToString();
                    FilterList = lstr_FilterXML.ToString();
                }
                else
                {
                    lsr_FilterCombination.AppendFormat(")");
                    ReturnFilterCombination = null;
                    FilterList = null;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region GetCatalogedTaskXML
        public string GetCatalogedTaskXML(string InputXML)
        {
            // For each completed 'Assignment' workflow process under a SUBFLOWACTIVITY, emits a
            // WORKFLOWPROCESS with its id and name. Inside it go the completed activities that
            // carry ACTIVITY_ITEM content, found by walking sequence numbers down from just before
            // the end activity. Processes that are not completed, or that have no such item, are
            // left out entirely.
            XPathDocument xmlDoc = null;
            StringReader oStringReader = null;
            XPathNavigator XMLNavigator = null;
            XPathNavigator XPInstanceNav = null;
            XPathNavigator PreviousActNav = null;
            XPathNavigator EndActNav = null;
            XPathNavigator SequenceACt = null;
            XPathNodeIterator WFInstanceIterator = null;
            StringBuilder sb = null;
            string Sequence = null;
            string PreviousStatus = null;
            int SequenceIter = 0;
            try
            {

                sb = new StringBuilder();
                oStringReader = new StringReader(InputXML);
                xmlDoc = new XPathDocument(oStringReader);
                XMLNavigator = xmlDoc.CreateNavigator();
                sb.AppendFormat("<WORKFLOWPROCESSCOLLECTION>");
                // The subcategory test is an exact, case-sensitive string match on 'Assignment'.
                WFInstanceIterator = XMLNavigator.Select("descendant::SUBFLOWACTIVITY/WORKFLOWPROCESS[WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY = 'Assignment']");
                while (WFInstanceIterator.MoveNext())
                {

                    XPInstanceNav = WFInstanceIterator.Current;

                    // descendant:: finds the first ACTIVITY_ITEM in document order across all
                    // activities of this process. It only decides whether the process is listed at
                    // all.
                    SequenceACt = XPInstanceNav.SelectSingleNode("descendant::PROCESS_ACTIVITY/ACTIVITY/ACTIVITY_ITEM");
                    // HasChildren is true when the item has any child node, text included, so an
                    // empty ACTIVITY_ITEM does not count. STATUS is compared case-insensitively.
                    if (XPInstanceNav.SelectSingleNode("STATUS").Value.ToUpper() == "COMPLETED" && SequenceACt != null && SequenceACt.HasChildren)
                    {
                        // The end activity is the one whose ENDACTIVITY text is exactly 'True'. A
                        // process without one leaves EndActNav null, and the next read throws.
                        EndActNav = XPInstanceNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY = 'True']");
                        Sequence = EndActNav.SelectSingleNode("SEQUENCENUMBER").Value;
                        // Convert.ToInt32 throws FormatException for a non-numeric SEQUENCENUMBER.
                        // The walk starts one below the end activity's number.
                        SequenceIter = System.Convert.ToInt32(Sequence) - 1;

                        // The process name passes through TrimAndReplaceSpecialChars before it is
                        // placed in PROCESSNAME, while the id goes in as read. The tabs and line
                        // breaks of the verbatim string stay in the output as whitespace.
                        sb.AppendFormat(@"<WORKFLOWPROCESS>
											<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
											<PROCESSNAME>{1}</PROCESSNAME>
											<PROCESS_ACTIVITY>", XPInstanceNav.SelectSingleNode("WORKFLOWPROCESSID").Value, Welbeza.ALCommon.TrimAndReplaceSpecialChars(XPInstanceNav.SelectSingleNode("PROCESSNAME").Value));
                        // The loop runs while SequenceIter is above 1, so sequence 1 is never
                        // visited. Example: an end activity at 5 visits 4, 3 and 2 in that order,
                        // so activities appear in descending sequence; an end at 2 or below emits
                        // an empty PROCESS_ACTIVITY.
                        while (SequenceIter > 1)
                        {

                            // Each visited number must match an ACTIVITY, compared as text, so '3'
                            // does not match '03'. A gap in the numbering leaves PreviousActNav
                            // null, and the next read throws.
                            PreviousActNav = XPInstanceNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER = '" + SequenceIter.ToString() + "']");
                            PreviousStatus = PreviousActNav.SelectSingleNode("STATUS").Value;
                            SequenceACt = PreviousActNav.SelectSingleNode("ACTIVITY_ITEM");
                            // Only completed activities whose ACTIVITY_ITEM has child nodes are
                            // copied whole. Both branches decrement, so every number is visited
                            // once whether or not its activity is copied.
                            if (PreviousStatus.ToUpper() == "COMPLETED" && SequenceACt != null && SequenceACt.HasChildren)
                            {

                                sb.AppendFormat("{0}", PreviousActNav.OuterXml);
                                SequenceIter--;
                            }
                            else
                            {
                                SequenceIter--;
                            }
                        }

                        sb.AppendFormat("</PROCESS_ACTIVITY>");
                        sb.AppendFormat("</WORKFLOWPROCESS>");
                        SequenceIter = 0;
                    }
                }
                sb.AppendFormat("</WORKFLOWPROCESSCOLLECTION>");

                return sb.ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region GetPredecessors
        public string GetPredecessors(XmlNode WFProcessNode, string ActivityID)
        {
            // Builds a PROCESS_ACTIVITY element holding copies of the activities that have a
            // transition into ActivityID, leaving out start activities and transitions marked as
            // deleted. The process node must have PROCESS_ACTIVITY and PROCESS_TRANSITION
            // children.
            XmlNode PRocessActvities = null;
            XmlNode PRocessTransitions = null;
            XmlNode FromActNode = null;
            XmlNode Operation = null;
            XmlNodeList lst_FromAct = null;
            string FromActID = null;
            StringBuilder sb = null;

            try
            {
                sb = new StringBuilder();
                sb.AppendFormat("<PROCESS_ACTIVITY>");

                PRocessActvities = WFProcessNode.SelectSingleNode("PROCESS_ACTIVITY");
                PRocessTransitions = WFProcessNode.SelectSingleNode("PROCESS_TRANSITION");

                // Transitions are matched by the target's ACTIVITYID. Several transitions from one
                // source copy that source more than once, since nothing removes duplicates.
                lst_FromAct = PRocessTransitions.SelectNodes("TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='" + ActivityID + "']");
                foreach (XmlNode nde_FromActivity in lst_FromAct)
                {
                    // Operation is read as an attribute of the TRANSITION element. A missing
                    // attribute and any value other than DELETED, in any case, lead to the same
                    // lookup.
                    Operation = nde_FromActivity.Attributes.GetNamedItem("Operation");
                    if (Operation != null && Operation.InnerText.ToUpper() != "DELETED")
                    {
                        FromActID = nde_FromActivity.SelectSingleNode("FROMACTIVITY/ACTIVITY/ACTIVITYID").InnerText;
                        // The source activity is looked up by ID in the process's own activity
                        // list, so the copied node is that ACTIVITY element rather than the one
                        // nested in the transition. A source missing from that list leaves
                        // FromActNode null, and the next read throws.
                        FromActNode = PRocessActvities.SelectSingleNode("ACTIVITY[ACTIVITYID/text()='" + FromActID + "']");
                        // Start activities are left out, and 'True' in any case counts as a start.
                        if (FromActNode.SelectSingleNode("STARTACTIVITY").InnerText.ToUpper() != "TRUE")
                            sb.AppendFormat("{0}", FromActNode.OuterXml);
                    }
                    else if (Operation == null)
                    {
                        FromActID = nde_FromActivity.SelectSingleNode("FROMACTIVITY/ACTIVITY/ACTIVITYID").InnerText;
                        FromActNode = PRocessActvities.SelectSingleNode("ACTIVITY[ACTIVITYID/text()='" + FromActID + "']");
                        if (FromActNode.SelectSingleNode("STARTACTIVITY").InnerText.ToUpper() != "TRUE")
                            sb.AppendFormat("{0}", FromActNode.OuterXml);

                    }
                }
                sb.AppendFormat("</PROCESS_ACTIVITY>");

                return sb.ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion



    }
    }

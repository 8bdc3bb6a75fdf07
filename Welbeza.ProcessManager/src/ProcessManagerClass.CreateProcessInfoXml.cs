/*
 * Builds the XML for a new workflow process by merging a process definition (the XPDL navigator)
 * with optional caller input, where an input value usually takes precedence over the definition's.
 * The main method appends elements to one StringBuilder in a fixed order, takes the start date
 * from GetStartDate, copies relation elements from the input, adds generated keys for related
 * facets, and resolves access lists through GetGroups_Users and prepareUserGroupAssociationXml.
 * The root element stays open until the last step, so every step in between can append to it. It
 * returns null and sets ReturnXML on success; if the user/group lookup reports a message it
 * returns that message and ReturnXML stays empty.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;

using Welbeza.Framework;



namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Returns null on success and a lookup message on failure. The result reaches the caller
        /// only through ReturnXML. ProcessStartDate is set before any return, so callers get a date
        /// even when a message is returned.
        /// </summary>
        string CreateProcess_ProcessInfoXML(string PackageDefID, string ProcessDefID, XPathNavigator XPDLProcessNav, XPathNavigator InputProcessNav, string str_SolutionName, out DateTime ProcessStartDate, out string ReturnXML)
        {
            // The line breaks and tabs inside the format are written into the output as text. Only
            // the placeholders for day, month and year change.
            const string StartDateFormat = "<DAY>{0}</DAY>\r\n\t\t\t\t\t                                  <MONTH>{1}</MONTH>\r\n\t\t\t\t\t                                  <YEAR>{2}</YEAR>";
            XPathNavigator xpdlNode = null;
            XPathNavigator inputNode = null;
            string relatedFacetNames = null;
            // Stays "0" unless the definition has a ClaimsReq extended attribute. Once it is set,
            // it keeps that value for every later WORKFLOWINFORMATION relation in the loop.
            string claimsReq = "0";
            string groupIDList = null;
            string userIDList = null;
            string groupXML;
            string userXML;
            XPathNavigator groupColl = null;
            XPathNavigator userColl = null;
            bool hasInput = false;
            StringBuilder processXml = new StringBuilder(1024);
            ReturnXML = string.Empty;

            // Most input lookups are guarded by hasInput, which needs a non-null navigator that
            // has children. The FILESYSTEM copy and the relation loop only check for null.
            if (InputProcessNav != null && InputProcessNav.HasChildren)
                hasInput = true;

            processXml.Append("<WORKFLOWPROCESS>");
            if (hasInput)
            {
                inputNode = InputProcessNav.SelectSingleNode("WORKFLOWPROCESSID");
                // If the input has no WORKFLOWPROCESSID, a new id is generated. If there is no
                // input at all, the element is not written.
                processXml.AppendFormat("<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>", inputNode != null ? inputNode.Value : GetUniqueId());
            }

            xpdlNode = XPDLProcessNav.SelectSingleNode("PROCESSNAME");
            processXml.AppendFormat("<SOLUTIONNAME>{0}</SOLUTIONNAME>", str_SolutionName);
            processXml.Append("<PROCESSNAME>");
            inputNode = hasInput ? InputProcessNav.SelectSingleNode("PROCESSNAME") : null;
            // A name from the input overrides the one in the definition. Either way the value goes
            // through ALCommon.TrimAndReplaceSpecialChars before it is written.
            processXml.AppendFormat("{0}</PROCESSNAME>", ALCommon.TrimAndReplaceSpecialChars(inputNode != null ? inputNode.Value : xpdlNode.Value));

            xpdlNode = XPDLProcessNav.SelectSingleNode("DESCRIPTION");
            processXml.Append("<STATUS>New</STATUS>");
            // The DESCRIPTION element is written only when the definition has one. A description
            // in the input alone does not produce it, although it overrides the definition's text
            // when both exist.
            if (xpdlNode != null)
            {
                processXml.Append("<DESCRIPTION>");
                inputNode = hasInput ? InputProcessNav.SelectSingleNode("DESCRIPTION") : null;
                processXml.AppendFormat("{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(inputNode != null ? inputNode.Value : xpdlNode.Value));
            }

            if (hasInput)
            {
                inputNode = InputProcessNav.SelectSingleNode("WORKFLOWPROCESSUNIQUEID");
                // The unique id is copied only when it is present and non-empty. This value is
                // cleaned by ALSpecialCharHandling, not by ALCommon.
                if (inputNode != null && !string.IsNullOrEmpty(inputNode.Value))
                    processXml.Append("<WORKFLOWPROCESSUNIQUEID>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(inputNode.Value) + "</WORKFLOWPROCESSUNIQUEID>");
            }

            if (InputProcessNav != null)
            {
                inputNode = InputProcessNav.SelectSingleNode("FILESYSTEM");
                // OuterXml copies the whole FILESYSTEM element unchanged, including its own tags.
                if (inputNode != null)
                    processXml.Append(inputNode.OuterXml);
            }

            processXml.Append("<STARTDATE>");
            // This is only a default. Both branches below overwrite it through GetStartDate.
            ProcessStartDate = DateTime.Today;
            inputNode = hasInput ? InputProcessNav.SelectSingleNode("STARTDATE") : null;
            if (inputNode != null && inputNode.HasChildren)
            {
                XPathNavigator dayNode = inputNode.SelectSingleNode("DAY");
                XPathNavigator monthNode = inputNode.SelectSingleNode("MONTH");
                XPathNavigator yearNode = inputNode.SelectSingleNode("YEAR");
                XPathNavigator hourNode = inputNode.SelectSingleNode("HOUR");
                XPathNavigator minuteNode = inputNode.SelectSingleNode("MINUTE");
                XPathNavigator secondNode = inputNode.SelectSingleNode("SECOND");
                DateTime requestedStart;
                // DAY, MONTH and YEAR must all be present and numeric. A time is used only when
                // HOUR, MINUTE and SECOND are all given. If any of them is missing, today's
                // current clock time is paired with the requested day.
                if (hourNode != null && minuteNode != null && secondNode != null)
                    requestedStart = new DateTime(Convert.ToInt32(yearNode.Value), Convert.ToInt32(monthNode.Value), Convert.ToInt32(dayNode.Value), Convert.ToInt32(hourNode.Value), Convert.ToInt32(minuteNode.Value), Convert.ToInt32(secondNode.Value));
                else
                    requestedStart = new DateTime(Convert.ToInt32(yearNode.Value), Convert.ToInt32(monthNode.Value), Convert.ToInt32(dayNode.Value), DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                // GetStartDate turns the requested moment into the actual start date. Only its
                // day, month and year go into the XML, so any time part is dropped.
                GetStartDate(requestedStart, out ProcessStartDate);
            }
            else
            {
                GetStartDate(DateTime.Now, out ProcessStartDate);
            }
            processXml.AppendFormat(StartDateFormat, ProcessStartDate.Day.ToString(), ProcessStartDate.Month.ToString(), ProcessStartDate.Year.ToString());
            processXml.Append("</STARTDATE>");

            // The due date is always the same as the start date, which matches the DURATION of 0
            // written below.
            processXml.AppendFormat("<DUEDATE>\r\n                                                <DAY>{0}</DAY>\r\n\t\t\t                                    <MONTH>{1}</MONTH>\r\n\t\t\t                                    <YEAR>{2}</YEAR>\r\n                                             </DUEDATE>",
                ProcessStartDate.Day.ToString(), ProcessStartDate.Month.ToString(), ProcessStartDate.Year.ToString());

            // The placeholders are out of order: {0} is the package id, {1} is the process
            // definition id and {2} is a newly generated info id. The text ends inside an open
            // FINISHMODE element, which the next steps fill and then close.
            processXml.AppendFormat("<PROCESS_INFORMATION TYPE='RELATION'>\r\n\t\t\t\t                                <WORKFLOWPROCESSINFO>\r\n\t\t\t\t                                    <WORKFLOWPROCESSINFOID>{2}</WORKFLOWPROCESSINFOID>\r\n                                                    <PACKAGEDEFINITIONID>{0}</PACKAGEDEFINITIONID>\r\n\t\t\t\t                                    <PROCESSDEFINITIONID>{1}</PROCESSDEFINITIONID>\r\n\t\t\t\t                                    <DURATIONUNIT>D</DURATIONUNIT>\r\n\t\t\t\t                                   <FINISHMODE>",
                PackageDefID, ProcessDefID, GetUniqueId());

            // FINISHMODE is taken from the input first, then from the definition. If neither has
            // one, the element is left empty.
            inputNode = hasInput ? InputProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/FINISHMODE") : null;
            if (inputNode != null)
                processXml.AppendFormat(inputNode.Value);
            else if (XPDLProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/FINISHMODE") != null)
                processXml.Append(XPDLProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/FINISHMODE").Value);

            processXml.AppendFormat("</FINISHMODE>\r\n\t\t\t\t                                <COMPLETEDDURATION>0</COMPLETEDDURATION>\r\n\t\t\t\t                                <PERCENTDONE>0</PERCENTDONE>\r\n\t\t\t\t                                <DURATION>0</DURATION>");

            processXml.Append("<STARTDATELOCKED>");
            inputNode = hasInput ? InputProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/STARTDATELOCKED") : null;
            // Defaults to "0" when the input gives no value.
            processXml.Append(inputNode != null ? inputNode.Value : "0");
            processXml.Append("</STARTDATELOCKED>");

            // PROCESSCOST and PRIORITY come only from the input. The definition is never consulted
            // for them.
            if (hasInput)
            {
                inputNode = InputProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSCOST");
                if (inputNode != null)
                {
                    processXml.Append("<PROCESSCOST>\r\n\t\t\t\t\t\t\t                     <CURRENCY>");
                    // A missing CURRENCY or AMOUNT still produces an empty element, so PROCESSCOST
                    // always has both children.
                    if (inputNode.SelectSingleNode("CURRENCY") != null)
                        processXml.AppendFormat(inputNode.SelectSingleNode("CURRENCY").Value);
                    processXml.AppendFormat("</CURRENCY>\r\n\t\t\t\t\t\t\t                              <AMOUNT>");
                    if (inputNode.SelectSingleNode("AMOUNT") != null)
                        processXml.AppendFormat(inputNode.SelectSingleNode("AMOUNT").Value);
                    processXml.AppendFormat("</AMOUNT>\r\n\t\t\t\t\t\t                        </PROCESSCOST>");
                }

                inputNode = InputProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PRIORITY");
                if (inputNode != null)
                    processXml.AppendFormat("<PRIORITY>{0}</PRIORITY>", inputNode.Value);
            }

            xpdlNode = XPDLProcessNav.SelectSingleNode("PROCESS_DATAFIELDS");
            if (xpdlNode != null)
                processXml.AppendFormat("<RELEVANTDATAFIELDS>{0}</RELEVANTDATAFIELDS>", xpdlNode.OuterXml);

            xpdlNode = XPDLProcessNav.SelectSingleNode("PROCESS_FORMALPARAMETERS");
            if (xpdlNode != null)
                processXml.AppendFormat("<FORMALPARAMETERS>{0}</FORMALPARAMETERS>", xpdlNode.OuterXml);

            processXml.Append("<NOTIFYONRESPONSE>");
            inputNode = hasInput ? InputProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/NOTIFYONRESPONSE") : null;
            processXml.Append(inputNode != null ? inputNode.Value : "0");
            processXml.Append("</NOTIFYONRESPONSE>");

            // Extended attributes are matched by the exact text of EXTENDEDATTRIBUTENAME.
            XPathNavigator canvasWidthNode = XPDLProcessNav.SelectSingleNode("PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME/text() ='CANVASWIDTH']");
            XPathNavigator canvasHeightNode = XPDLProcessNav.SelectSingleNode("PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME/text() ='CANVASHEIGHT']");
            if (canvasWidthNode != null && canvasHeightNode != null)
            {
                string canvasWidth = canvasWidthNode.SelectSingleNode("VALUE") != null ? canvasWidthNode.SelectSingleNode("VALUE").Value : null;
                string canvasHeight = canvasHeightNode.SelectSingleNode("VALUE") != null ? canvasHeightNode.SelectSingleNode("VALUE").Value : null;
                // GRAPHICSINFO is written only when both canvas attributes exist and both have a
                // non-empty VALUE.
                if (!string.IsNullOrEmpty(canvasWidth) && !string.IsNullOrEmpty(canvasHeight))
                {
                    processXml.Append("<GRAPHICSINFO>\r\n                                                    <NodeGraphicsInfos>\r\n\t                                                    <NodeGraphicsInfo CanvasWidth='" + canvasWidth +
                                      "' CanvasHeight='" + canvasHeight +
                                      "' />\r\n                                                    </NodeGraphicsInfos>\r\n                                                </GRAPHICSINFO>");
                }
            }
            // Closes both elements opened by the PROCESS_INFORMATION format above.
            processXml.AppendFormat("</WORKFLOWPROCESSINFO>\r\n\t\t\t\t\t                            </PROCESS_INFORMATION>");

            if (InputProcessNav != null)
            {
                // Every child of the input with TYPE='RELATION' is a candidate. Names are
                // upper-cased before the comparison with the skip list, but the original case is
                // kept in the output.
                XPathNodeIterator relationIter = InputProcessNav.Select("child::node()[@TYPE='RELATION']");
                while (relationIter.MoveNext())
                {
                    XPathNavigator relation = relationIter.Current;
                    string relationName = relation.Name.ToUpper();
                    if (relationName == "PROCESS_ACTIVITY" || relationName == "PROCESS_TRANSITION" || relationName == "PROCESS_FORMALPARAMTERS" ||
                        relationName == "PROCESS_EXTENDEDATTRIBUTE" || relationName == "PROCESS_RESOURCE" || relationName == "PROCESS_INFORMATION")
                        continue;

                    // Collects the names of the copied relations as a comma-separated list. The
                    // facet step uses this list to decide whether a relationship already came from
                    // the input.
                    relatedFacetNames = string.IsNullOrEmpty(relatedFacetNames) ? relation.Name : relatedFacetNames + "," + relation.Name;

                    // WORKFLOWINFORMATION is edited as text. Every closing </WORKFLOWINFORMATION>
                    // tag in the relation gets a CLAIMSREQ element, and a generated
                    // WORKFLOWINFORMATIONID is added only when the relation has no such id as a
                    // direct child.
                    if (relationName == "WORKFLOWPROCESS_WORKFLOWINFORMATION")
                    {
                        XPathNavigator claimsNode = XPDLProcessNav.SelectSingleNode("PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME/text()='ClaimsReq']");
                        if (claimsNode != null)
                            claimsReq = claimsNode.SelectSingleNode("VALUE").Value;

                        string infoXml;
                        if (relation.SelectSingleNode("WORKFLOWINFORMATIONID") == null)
                            infoXml = relation.InnerXml.Replace("</WORKFLOWINFORMATION>", "<WORKFLOWINFORMATIONID>" + GetUniqueId() + "</WORKFLOWINFORMATIONID><CLAIMSREQ>" + claimsReq + "</CLAIMSREQ></WORKFLOWINFORMATION>");
                        else
                            infoXml = relation.InnerXml.Replace("</WORKFLOWINFORMATION>", "<CLAIMSREQ>" + claimsReq + "</CLAIMSREQ></WORKFLOWINFORMATION>");
                        processXml.AppendFormat("<{0} TYPE='RELATION'>{1}</{0}>", relation.Name, infoXml);
                    }
                    else
                    {
                        processXml.AppendFormat("<{0} TYPE='RELATION'>{1}</{0}>", relation.Name, relation.InnerXml);
                    }
                }
            }

            // Facets listed in the definition either add a new relation or fill in missing primary
            // keys on a relation copied from the input.
            XPathNodeIterator facetIter = XPDLProcessNav.Select("PROCESS_RELATEDFACETS/FACET");
            if (facetIter.Count > 0)
            {
                // If no relations were copied, the list becomes "FALSE". The test below is a
                // substring check, so with the list "ORDER_ITEMS" a relationship named "ITEMS"
                // also counts as present.
                relatedFacetNames = string.IsNullOrEmpty(relatedFacetNames) ? "FALSE" : relatedFacetNames.ToUpper();
                while (facetIter.MoveNext())
                {
                    XPathNavigator facet = facetIter.Current;
                    string relationshipName = facet.SelectSingleNode("RELATIONSHIPNAME").Value;
                    string facetTypeName = facet.SelectSingleNode("FACETTYPENAME").Value;
                    string primaryKey = facet.SelectSingleNode("PRIMARYKEY") == null ? "" : facet.SelectSingleNode("PRIMARYKEY").Value;

                    // For a relationship not supplied by the input, one relation is emitted with a
                    // single facet element whose primary key holds a new id. Nothing is emitted
                    // for a facet series or for a facet without PRIMARYKEY.
                    if (!relatedFacetNames.Contains(relationshipName.ToUpper()))
                    {
                        XPathNavigator facetSeries = facet.SelectSingleNode("ISFACETSERIES");
                        if ((facetSeries == null || facetSeries.Value.ToUpper() != "TRUE") && !string.IsNullOrEmpty(primaryKey))
                            processXml.AppendFormat("<{0} TYPE='RELATION'><{1}><{2}>{3}</{2}></{1}></{0}>", relationshipName, facetTypeName, primaryKey, GetUniqueId());
                    }
                    else if (!string.IsNullOrEmpty(primaryKey))
                    {
                        XmlDocument processDoc = new XmlDocument();
                        // The partial XML is parsed by adding a closing root tag for the moment.
                        // The builder itself still has the root open.
                        processDoc.LoadXml(processXml.ToString() + "</WORKFLOWPROCESS>");
                        foreach (XmlNode facetNode in processDoc.SelectNodes("WORKFLOWPROCESS/" + relationshipName.ToUpper() + "/" + facetTypeName))
                        {
                            // Only facet elements that lack the primary-key child get one, so keys
                            // that came from the input are kept.
                            if (facetNode.SelectSingleNode(primaryKey) == null)
                                facetNode.InnerXml = facetNode.InnerXml + "<" + primaryKey + ">" + GetUniqueId() + "</" + primaryKey + ">";
                        }
                        // The builder is rebuilt from the edited document with the root re-opened.
                        // Later steps keep appending, and the final closing tag is added at the
                        // end.
                        processXml = new StringBuilder();
                        processXml.Append("<WORKFLOWPROCESS>" + processDoc.DocumentElement.InnerXml);
                    }
                }
            }

            // Group ids and user ids from all four sections are joined into single comma-separated
            // lists, so each kind is looked up only once.
            string[] accessSections = { "NOTIFYONPROCESSCOMPLETION", "COMPLETEACCESSONPROCESS", "DENYACCESSONPROCESS", "READERSFORPROCESS" };
            foreach (string section in accessSections)
            {
                XPathNavigator groupsNode = XPDLProcessNav.SelectSingleNode("USERSGROUPS/" + section + "/GROUPS");
                if (groupsNode != null && !string.IsNullOrEmpty(groupsNode.InnerXml))
                    groupIDList = string.IsNullOrEmpty(groupIDList) ? groupsNode.InnerXml : groupIDList + "," + groupsNode.InnerXml;

                XPathNavigator usersNode = XPDLProcessNav.SelectSingleNode("USERSGROUPS/" + section + "/USERS");
                if (usersNode != null && !string.IsNullOrEmpty(usersNode.InnerXml))
                    userIDList = string.IsNullOrEmpty(userIDList) ? usersNode.InnerXml : userIDList + "," + usersNode.InnerXml;
            }

            string Message = GetGroups_Users(groupIDList, userIDList, out groupXML, out userXML);
            // A lookup message ends the build here. ReturnXML keeps its initial empty value.
            if (!string.IsNullOrEmpty(Message))
                return Message;

            // A collection stays null when its lookup returned nothing.
            // prepareUserGroupAssociationXml then writes no associations of that kind.
            if (!string.IsNullOrEmpty(groupXML))
                groupColl = new XPathDocument(new StringReader(groupXML)).CreateNavigator().SelectSingleNode("GROUPCOLLECTION");
            if (!string.IsNullOrEmpty(userXML))
                userColl = new XPathDocument(new StringReader(userXML)).CreateNavigator().SelectSingleNode("USERCOLLECTION");

            // Each row holds the section name in the definition, the relationship name for its
            // groups and the relationship name for its users.
            string[,] associations =
            {
                { "NOTIFYONPROCESSCOMPLETION", "PROCESSCOMPLETION_GROUP", "PROCESSCOMPLETION_USER" },
                { "COMPLETEACCESSONPROCESS", "PROCESSCOMPLETEACCESS_GROUP", "PROCESSCOMPLETEACCESS_USER" },
                { "DENYACCESSONPROCESS", "PROCESSDENYACCESS_GROUP", "PROCESSDENYACCESS_USER" },
                { "READERSFORPROCESS", "PROCESSREADER_GROUPS", "READERS" }
            };
            for (int i = 0; i < associations.GetLength(0); i++)
            {
                XPathNavigator groupsNode = XPDLProcessNav.SelectSingleNode("USERSGROUPS/" + associations[i, 0] + "/GROUPS");
                if (groupsNode != null && !string.IsNullOrEmpty(groupsNode.InnerXml))
                    processXml.Append(prepareUserGroupAssociationXml(groupsNode.Value, associations[i, 1], "GROUP", groupColl));

                XPathNavigator usersNode = XPDLProcessNav.SelectSingleNode("USERSGROUPS/" + associations[i, 0] + "/USERS");
                if (usersNode != null && !string.IsNullOrEmpty(usersNode.InnerXml))
                    processXml.Append(prepareUserGroupAssociationXml(usersNode.Value, associations[i, 2], "USER", userColl));
            }

            processXml.Append("</WORKFLOWPROCESS>");
            ReturnXML = processXml.ToString();
            return null;
        }

        /// <summary>
        /// Looks up the listed ids through OMInterface.GetHierarchialData. It returns one message,
        /// or null if there is none. GroupXML and UserXML stay empty when their id list is empty.
        /// </summary>
        string GetGroups_Users(string GroupIDList, string UserIDList, out string GroupXML, out string UserXML)
        {
            string Message = null;
            string StrSearchXML = null;
            // Uses the instance's UserID, CurrentLanguage and TenantName for both searches.
            OMInterface objProcessAdmin = new OMInterface(UserID, CurrentLanguage, TenantName);
            GroupXML = string.Empty;
            UserXML = string.Empty;

            if (!string.IsNullOrEmpty(GroupIDList))
            {
                // The id list is placed inside parentheses for the IN filter, and a second filter
                // keeps only groups whose ISDELETED is 0.
                StrSearchXML = "<SEARCH>" +
                                "<TARGETOBJECT>GROUP</TARGETOBJECT>" +
                                "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
                                "<SEARCHALLFACETS>FALSE</SEARCHALLFACETS>" +
                                "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>" +
                                "<TARGETENTITY>" +
                                "<PRIVILEGENAME>READ</PRIVILEGENAME>" +
                                "<SELECTLIST>" +
                                "<EXPRESSION>" +
                                "<FIELDNAME>GROUPID</FIELDNAME>" +
                                "<ALIAS>GROUPID</ALIAS>" +
                                "</EXPRESSION>" +
                                "</SELECTLIST>" +
                                "<FILTERLIST>" +
                                "<FILTER>" +
                                "<EXPRESSION>GROUPID</EXPRESSION>" +
                                "<OPERATOR>IN</OPERATOR>" +
                                "<EXPRESSIONVALUE>(" + GroupIDList + ")</EXPRESSIONVALUE>" +
                                "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                                "</FILTER>" +
                                "<FILTER>" +
                                "<EXPRESSION>ISDELETED</EXPRESSION>" +
                                "<OPERATOR>EQUALTO</OPERATOR>" +
                                "<EXPRESSIONVALUE>0</EXPRESSIONVALUE>" +
                                "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                                "</FILTER>" +
                                "</FILTERLIST>" +
                                "</TARGETENTITY>  " +
                                "</SEARCH>";

              // GroupXML is filled through ref.
              Message = objProcessAdmin.GetHierarchialData(StrSearchXML, ref GroupXML);

            }

            if (!string.IsNullOrEmpty(UserIDList))
            {
                // Same search for users, but the second filter keeps only users whose STATUS is
                // Active.
                StrSearchXML = "<SEARCH>" +
                                "<TARGETOBJECT>USER</TARGETOBJECT>" +
                                "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
                                "<SEARCHALLFACETS>FALSE</SEARCHALLFACETS>" +
                                "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>" +
                                "<TARGETENTITY>" +
                                "<PRIVILEGENAME>READ</PRIVILEGENAME>" +
                                "<SELECTLIST>" +
                                "<EXPRESSION>" +
                                "<FIELDNAME>USERID</FIELDNAME>" +
                                "<ALIAS>USERID</ALIAS>" +
                                "</EXPRESSION>" +
                                "</SELECTLIST>" +
                                "<FILTERLIST>" +
                                "<FILTER>" +
                                "<EXPRESSION>USERID</EXPRESSION>" +
                                "<OPERATOR>IN</OPERATOR>" +
                                "<EXPRESSIONVALUE>(" + UserIDList + ")</EXPRESSIONVALUE>" +
                                "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                                "</FILTER>" +
                                "<FILTER>" +
                                "<EXPRESSION>STATUS</EXPRESSION>" +
                                "<OPERATOR>EQUALTO</OPERATOR>" +
                                "<EXPRESSIONVALUE>Active</EXPRESSIONVALUE>" +
                                "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                                "</FILTER>                                        " +
                                "</FILTERLIST>" +
                                "</TARGETENTITY>  " +
                                "</SEARCH>";

               // If both searches run, the group search's message is kept when it reports one, so
               // the first message is returned.
               string userMessage = objProcessAdmin.GetHierarchialData(StrSearchXML, ref UserXML);
               if (string.IsNullOrEmpty(Message))
                   Message = userMessage;


            }

            // Null means neither search reported a message.
            return Message;
        }

        /// <summary>
        /// Emits one relation element for each id in IDList that exists in the looked-up
        /// collection. Ids are matched by the child element str_Type + "ID". For example, with
        /// IDList "7,9", type GROUP and only group 7 found, the result is "&lt;PROCESSREADER_GROUPS
        /// TYPE='RELATION'&gt;7&lt;/PROCESSREADER_GROUPS&gt;".
        /// </summary>
        string prepareUserGroupAssociationXml(string IDList, string RelationshipName, string str_Type, XPathNavigator UserGroupColl)
        {
            StringBuilder strreturnXml = null;
            string[] IDArray = null;
            // Ids are not trimmed, so in "7, 9" the second id is " 9" and is matched with its
            // leading space.
            IDArray = IDList.Split(',');
            strreturnXml = new StringBuilder(50);
            // A null collection gives an empty string, so the caller appends nothing.
            if (UserGroupColl != null)
            {
                foreach (string ID in IDArray)
                {
                    if (UserGroupColl.SelectSingleNode(str_Type + "[" + str_Type + "ID='" + ID + "']") != null)
                        strreturnXml.Append("<" + RelationshipName + " TYPE='RELATION'>" + ID + "</" + RelationshipName + ">");
                }
            }
            return strreturnXml.ToString();
        }
    }
}

/*
 * Helpers for creating activities in a workflow process. Each call parses its XML strings into
 * fresh XmlDocument instances. GenerateUniqueIDForNewEntityFacet adds a new unique ID to each
 * child of a relation element that lacks its type's primary-key element, finding the key name
 * through GetTypeDetails once per relation name. CreateTransitionsForCreatedActivity collects the
 * definition's transitions whose two ends are both created activities and sends them to the object
 * manager as one transactional request. GetActivityDueDate,
 * GetMaxDurationFromPredecessorsAndActivityID and UpdateCreatedActivityXML read and write dates as
 * DAY, MONTH and YEAR child elements, and the last of these reschedules activities from a
 * dependency list. The two string-returning processors return early with whatever a called service
 * hands back, so null is what callers get when nothing was reported.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using log4net;




#region DefaultUsing

using File = System.IO.File;

#endregion

namespace Welbeza.ProcessManager
    { 
	public partial class ProcessManagerClass : WelbezaBase
	{

        /// <summary>
        /// Parses InputXML and gives each element child of a qualifying relation node a primary-key
        /// child when it has none, filled from UniqueID.Read. The edited document is then written
        /// back through the ref parameter. The key name comes from resolving the relation's element
        /// name to a relationship type, then to an entity or facet type, whose PRIMARYKEY text
        /// names the element; it is cached per relation name. On a failure the error XML is
        /// returned at once and InputXML keeps its old value, because it is only reassigned after
        /// the loop completes.
        /// </summary>
        private string GenerateUniqueIDForNewEntityFacet(ref string InputXML)
        {
            // The caller's process document, plus two scratch documents that are reloaded for
            // every uncached relation, so their content only reflects the current lookup.
            XmlDocument xmlDocForFullProcess;
            XmlDocument xmlDocForBlankRelationship;
            XmlDocument xmlDocForProcessType;

            string strXPath;
            string strProcessTypeID;
            string strProcessName;
            string strUIDName;
            string strBlankRelationshipXml;
            string strProcessTypeXml;

            XmlNodeList xlRelations;
            XmlNode objNode;
            XmlNode xnContainerType;
            XmlNode xnContainerTypeID;
            XmlNode xnContainsType;
            XmlNode xnContainsTypeID;
            XmlNode xnTypeName;
            XmlNode xnUID;
            XmlNode xnUIDChild;

            // Holds the result of the latest GetTypeDetails call and is returned when no early
            // exit happens; it stays null when no relation matched, because then no lookup ran.
            string strOutputXML = null;
            // Filled by UniqueID.Read through ref; each new ID overwrites it.
            ulong ulongUIDValue = 0;

            // Maps a relation element's name to the primary-key element name found for it, so the
            // type lookups run once per distinct relation name rather than once per child element.
            Hashtable hashUIDModuleDetail = null;
            
            OMError objException = null;
            
            xmlDocForFullProcess = new XmlDocument();
            xmlDocForBlankRelationship = new XmlDocument();
            xmlDocForProcessType = new XmlDocument();
            hashUIDModuleDetail = new System.Collections.Hashtable();

            // LoadXml throws XmlException on malformed input; nothing is caught in this method, so
            // the exception reaches the caller.
            xmlDocForFullProcess.LoadXml(InputXML);

            //Start: Modified for UID for created facet in process

            strXPath = "descendant::node()[@TYPE='RELATION' and (child::node()[not(@MODIFIED='TRUE')])]";

            // Matches any node at any depth with TYPE='RELATION' that has at least one child node
            // without MODIFIED='TRUE'. Once a relation matches, all of its element children are
            // processed below, including any marked MODIFIED='TRUE'.
            xlRelations = xmlDocForFullProcess.SelectNodes(strXPath);

            foreach (XmlNode xmlRelationNodes in xlRelations)
            {
                // Text, comment and other non-element children are passed over by the NodeType
                // test.
                foreach (XmlNode xmlFacetEntityNode in xmlRelationNodes.ChildNodes)
                {
                    if (xmlFacetEntityNode.NodeType == XmlNodeType.Element)
                    {
                        // objNode is the relation node itself, so the cache key is the relation's
                        // element name, not the child's.
                        objNode = xmlFacetEntityNode.ParentNode;
                        strProcessName = objNode.Name;
                        // Only the first element child seen for a relation name drives the
                        // lookups. Later children under that name, in this or another relation
                        // node, reuse the cached key name even if their own element names differ.
                        if (!(hashUIDModuleDetail.ContainsKey(strProcessName)))
                        {
                            // Reads the relationship definition by name. Its XML must contain
                            // RELATIONSHIPTYPE with CONTAINSTYPE, CONTAINSTYPEID and
                            // CONTAINERTYPEID, because their InnerText is read below without null
                            // checks.
                            strOutputXML = GetTypeDetails(
                                "RELATION", "READRELATIONSHIPBYNAME",
                                "RELATIONSHIPNAME", strProcessName,
                                out strBlankRelationshipXml);

                            // LoadXml replaces whatever the previous relation loaded into this
                            // scratch document.
                            xmlDocForBlankRelationship.LoadXml(strBlankRelationshipXml);
                            xnContainerType = xmlDocForBlankRelationship.SelectSingleNode(
                                "RELATIONSHIPTYPE/CONTAINERTYPE");
                            xnContainerTypeID = xmlDocForBlankRelationship.SelectSingleNode(
                                "RELATIONSHIPTYPE/CONTAINERTYPEID");
                            xnContainsType = xmlDocForBlankRelationship.SelectSingleNode(
                                "RELATIONSHIPTYPE/CONTAINSTYPE");
                            xnContainsTypeID = xmlDocForBlankRelationship.SelectSingleNode(
                                "RELATIONSHIPTYPE/CONTAINSTYPEID");

                            // Only CONTAINSTYPE text exactly equal to ENTITY selects entity type
                            // lookups; any other text, including a different case, is treated as a
                            // facet.
                            strUIDName = (xnContainsType.InnerText == "ENTITY") ?
                                "ENTITYTYPE" : "FACETTYPE";

                            // The ID field passed as the READBYID key follows the same choice:
                            // ENTITYTYPEID for entities, FACETTYPEID otherwise.
                            strProcessTypeID = (strUIDName == "ENTITYTYPE") ?
                                "ENTITYTYPEID" : "FACETTYPEID";

                            // For a facet, the contained type is read directly. For an entity, the
                            // container type is tried first, and the contained type is the
                            // fallback when the name check below fails.
                            if (strUIDName == "FACETTYPE")
                            {
                                strOutputXML = GetTypeDetails(
                                    strUIDName, "READBYID",
                                    strProcessTypeID, xnContainsTypeID.InnerText,
                                    out strProcessTypeXml);
                            }
                            else
                            {
                                // Note that desired should be container type of the container entity, and contains type of the contained entity 
                                strOutputXML = GetTypeDetails(
                                    strUIDName, "READBYID",
                                    strProcessTypeID, xnContainerTypeID.InnerText,
                                    out strProcessTypeXml);
                            }

                            xmlDocForProcessType.LoadXml(strProcessTypeXml);
                            // TYPENAME of the loaded type is compared with the child element's
                            // name to decide whether the first read picked the right type.
                            xnTypeName = xmlDocForProcessType.SelectSingleNode("TYPE/TYPENAME");

                            // Example: an entity relation whose container type is named
                            // differently from the child element. The first read is rejected and
                            // the contained type is read instead, and its TYPENAME is not compared
                            // again, so that type's PRIMARYKEY is used either way.
                            if (xnTypeName.InnerText != xmlFacetEntityNode.Name)
                            {
                                // Second read: the contained type ID, under the same entity or
                                // facet choice as before.
                                strOutputXML = GetTypeDetails(
                                                        strUIDName, "READBYID",
                                                        strProcessTypeID,
                                                        xnContainsTypeID.InnerText,
                                                        out strProcessTypeXml);

                                // A null return from GetTypeDetails is taken as success here;
                                // anything else is error XML passed straight back, leaving
                                // InputXML unchanged.
                                if (strOutputXML == null)
                                {
                                    xmlDocForProcessType.LoadXml(strProcessTypeXml);
                                    xnTypeName = xmlDocForProcessType.SelectSingleNode(
                                                    "TYPE/TYPENAME");
                                }
                                else
                                {
                                    return (strOutputXML);
                                }
                            }

                            // PRIMARYKEY text is the name of the element that holds the unique ID
                            // for this type.
                            xnUID = xmlDocForProcessType.SelectSingleNode("TYPE/PRIMARYKEY");
                            strUIDName = xnUID.InnerText;
                            // The bare-name XPath looks only among the element's direct children,
                            // so a key nested deeper is not found and a new one is added.
                            xnUIDChild = xmlFacetEntityNode.SelectSingleNode(strUIDName);

                            // Hashtable.Add throws on a duplicate key, which cannot happen here
                            // because this branch only runs when ContainsKey was false.
                            hashUIDModuleDetail.Add(strProcessName, xnUID.InnerText);
                        }
                        else
                        {
                            // Cached path: no type reads, only the stored key name.
                            strUIDName = hashUIDModuleDetail[strProcessName].ToString();
                            xnUIDChild = xmlFacetEntityNode.SelectSingleNode(strUIDName);
                        }

                        // An existing key child is kept as it is, even with empty text; only a
                        // missing one gets a new ID.
                        if (xnUIDChild == null)
                        {
                            // Created from the document being edited, because AppendChild rejects
                            // a node owned by another XmlDocument.
                            xnUIDChild = xmlDocForFullProcess.CreateElement(strUIDName);
                            // One UniqueID.Read per missing key, so two new children of the same
                            // relation get separate values.
                            objException = UniqueID.Read(ref ulongUIDValue);

                            if (objException == null)
                            {
                                // The ulong is written as plain decimal text.
                                xnUIDChild.InnerText = ulongUIDValue.ToString();
                                xmlFacetEntityNode.AppendChild(xnUIDChild);
                            }
                            else
                            {
                                // IDs already appended stay only in this local document; the early
                                // return skips the write-back, so the caller's InputXML shows none
                                // of them.
                                strOutputXML = objException.Serialize();
                                return(strOutputXML);
                            }
                        }
                    }
                }
            }

            // Reached only when every missing key got an ID; the whole edited document replaces
            // InputXML.
            InputXML = xmlDocForFullProcess.OuterXml;

            // End: Modified for UID for created facet in process

            return(strOutputXML);
        }



        

        /// <summary>
        /// Selects from ProcessDefinitionXML the transitions whose FROMACTIVITY and TOACTIVITY IDs
        /// are both keys of CreatedActivities. It wraps their XML in an INPUTXML request with
        /// TRANSACTION set to TRUE and runs it through a new OMInterface. Execute's result is
        /// returned as is, and ReturnXML is null on every path. When the definition has no
        /// WORKFLOWPROCESS/PROCESS_TRANSITION node, nothing is sent and null is returned.
        /// </summary>
        private string CreateTransitionsForCreatedActivity(string ProcessDefinitionXML, string InputXML, Hashtable CreatedActivities, string ActivityDefinitionID, string ProcessInstanceID, out string ReturnXML)
        {

            XmlDocument xmlProcessDefinition;
            XmlDocument xmlDocForCreatedActivityXml;

            XPathNavigator xpnProcessDefinition = null;
            
            string strXPath;
            string strReturnXML = null;
            string strTransitionDefinitionID;
            string strTransitionInputXml;
            string strFromActivityDefinitionID;
            string strToActivityDefinitionID;

            XmlNode xnTransitionNode;
            XmlNodeList xlTransitionNodes;

            StringBuilder strTransitionInputXmlBuilder;
                        
            xmlProcessDefinition = new XmlDocument();
            xmlDocForCreatedActivityXml = new XmlDocument();
            strTransitionInputXmlBuilder = new System.Text.StringBuilder();

            // The out parameter must be assigned before any return, so it is set here before any
            // parsing can exit.
            ReturnXML = null;
            
            if(InputXML != null)
            {
                xmlDocForCreatedActivityXml.LoadXml(InputXML);
                xpnProcessDefinition = xmlDocForCreatedActivityXml.CreateNavigator();
            }

            // ProcessDefinitionXML is loaded unconditionally and must be well-formed, unlike
            // InputXML, which is only parsed when non-null.
            xmlProcessDefinition.LoadXml(ProcessDefinitionXML);
            strXPath = "WORKFLOWPROCESS/PROCESS_TRANSITION";
            xnTransitionNode = xmlProcessDefinition.SelectSingleNode(strXPath);
            if(xnTransitionNode != null)
            {
                // Keeps a TRANSITION unless each of its FROMACTIVITY and TOACTIVITY ACTIVITYID
                // texts either equals ActivityDefinitionID or is missing. XPath != against an
                // empty node-set is false, so a transition to and from that activity, or one
                // without both IDs, is left out.
                strXPath = "TRANSITION[FROMACTIVITY/ACTIVITYID/text()!='" + ActivityDefinitionID + "' or TOACTIVITY/ACTIVITYID/text()!='" + ActivityDefinitionID + "']";
                xlTransitionNodes = xnTransitionNode.SelectNodes(strXPath);
                
                // Request envelope: matched transition elements are copied in verbatim, then a
                // TRANSACTION flag closes it.
                strTransitionInputXmlBuilder.Append("<INPUTXML>");
                foreach (XmlNode xnTransition in xlTransitionNodes)
                {
                    // TRANSITIONID and both ACTIVITYID paths are required on every selected
                    // transition; a missing one makes SelectSingleNode return null and InnerText
                    // throw NullReferenceException.
                    strTransitionDefinitionID = xnTransition.SelectSingleNode("TRANSITIONID").InnerText;
                    strXPath = "descendant::TRANSITION[@TransitionDefinitionID='" + strTransitionDefinitionID + "']";

                    strFromActivityDefinitionID = xnTransition.SelectSingleNode("FROMACTIVITY/ACTIVITYID").InnerText;
                    strToActivityDefinitionID = xnTransition.SelectSingleNode("TOACTIVITY/ACTIVITYID").InnerText;

                    // Example: with CreatedActivities keys A1 and A2, transition A1 to A2 is sent,
                    // while A2 to A3 is not because A3 is not a key. Keys are compared by string
                    // equality, so the Hashtable must be keyed by the same text as ACTIVITYID.
                    if (CreatedActivities.ContainsKey(strFromActivityDefinitionID) && CreatedActivities.ContainsKey(strToActivityDefinitionID))
                    {
                        // OuterXml carries the transition element with all its attributes and
                        // children unchanged.
                        strTransitionInputXml = xnTransition.OuterXml;
                        if(xpnProcessDefinition != null)
                            xpnProcessDefinition.SelectSingleNode(strXPath);
                        strTransitionInputXmlBuilder.AppendFormat("{0}", strTransitionInputXml);
                    }
                }
                // Appended even when no transition qualified, so a request is always sent once a
                // PROCESS_TRANSITION node exists, possibly carrying only the TRANSACTION flag.
                strTransitionInputXmlBuilder.AppendFormat(@"<TRANSACTION>TRUE</TRANSACTION>
                                                        </INPUTXML>");
                
                if (!String.IsNullOrEmpty(strTransitionInputXmlBuilder.ToString()))
                {
                    strTransitionInputXml = strTransitionInputXmlBuilder.ToString();

                    // A new OMInterface per call, built from this instance's UserID,
                    // CurrentLanguage and TenantName.
                    Welbeza.Framework.OMInterface objOM = new Welbeza.Framework.OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
                    strReturnXML = objOM.Execute(ref strTransitionInputXml);
                    // A non-null result from Execute goes straight back to the caller.
                    if (strReturnXML != null)
                    {
                        ReturnXML = null;
                        return strReturnXML;
                    }
                }
            }
            // Null here means either no transition section existed or Execute returned null.
            return (strReturnXML);
        }

        

        //Start: Updated Logic for Scheduling Activities from Dependency XML

        private DateTime GetActivityDueDate(XmlNode ActivityNode)
        {
            XmlNode xnDueDate;

            // Returns midnight of the DAY, MONTH and YEAR under ActivityNode's DUEDATE. It returns
            // today at midnight when ActivityNode is null, has no DUEDATE, or its DUEDATE has no
            // children. The initial values of 1 are always overwritten before use.
            int intActivityDay = 1;
            int intActivityMonth = 1;
            int intActivityYear = 1;

            DateTime dtActivityDueDate;
            DateTime dtStart = System.DateTime.Today;

            // Defaults come from DateTime.Today, the local date with a zero time of day.
            intActivityDay = dtStart.Day;
            intActivityMonth = System.DateTime.Today.Month;
            intActivityYear = System.DateTime.Today.Year;

            if (ActivityNode != null)
            {
                xnDueDate = ActivityNode.SelectSingleNode("DUEDATE");
                // HasChildNodes counts any child, text included; once it is true, DAY, MONTH and
                // YEAR must all be present or InnerText on a null node throws.
                if (xnDueDate != null && xnDueDate.HasChildNodes)
                {
                    // Convert.ToInt16 throws on empty, non-numeric, or out-of-range text, meaning
                    // anything outside -32768 to 32767.
                    intActivityDay = Convert.ToInt16(xnDueDate.SelectSingleNode("DAY").InnerText);
                    intActivityMonth = Convert.ToInt16(xnDueDate.SelectSingleNode("MONTH").InnerText);
                    intActivityYear = Convert.ToInt16(xnDueDate.SelectSingleNode("YEAR").InnerText);
                }
            }

            // The DateTime constructor throws ArgumentOutOfRangeException for an impossible
            // combination, such as DAY 31 with MONTH 4, or MONTH 13.
            dtActivityDueDate = new System.DateTime(intActivityYear, intActivityMonth, intActivityDay);

            return (dtActivityDueDate);
        }//End: Updated Logic for Scheduling Activities from Dependency XML


        /// <summary>
        /// Builds the ACTIVITY fragment for one activity definition: the ID as a single-quoted
        /// attribute, STARTDATE from ProcessStartDate's day, month and year, and SEQUENCENUMBER.
        /// The time of day is dropped and the numbers are unpadded, so month three is written as 3
        /// and SequenceNo 3 gives &lt;SEQUENCENUMBER&gt;3&lt;/SEQUENCENUMBER&gt;.
        /// </summary>
        private string PrepareActivityInputXML(string ActivityDefinitionID, System.DateTime ProcessStartDate, int SequenceNo)
        {
            StringBuilder strActivityInputXml = null;
            // 150 is only the initial capacity; the builder grows as needed.
            strActivityInputXml = new StringBuilder(150);

            // The verbatim literal's tabs and newlines remain as whitespace between the elements
            // in the output.
            strActivityInputXml.AppendFormat(@"<ACTIVITY ActivityDefinitionID='{0}'>
			                                    <STARTDATE>
				                                    <DAY>{1}</DAY>
				                                    <MONTH>{2}</MONTH>
				                                    <YEAR>{3}</YEAR>
			                                    </STARTDATE>
                                                <SEQUENCENUMBER>{4}</SEQUENCENUMBER>
                                                </ACTIVITY>",
ActivityDefinitionID, ProcessStartDate.Day.ToString(), ProcessStartDate.Month.ToString(), ProcessStartDate.Year.ToString(), SequenceNo.ToString());
            return strActivityInputXml.ToString();
        }

        /// <summary>
        /// This method returns the XML message that is used to get the complete process for a given process ID.
        /// </summary>
        /// <param name="ProcessID"></param>
        /// <returns></returns>
        private string PrepareXMLForGetProcess(string ProcessID)
        {
            // The template's only placeholder is {0}, the ProcessID in the WORKFLOWPROCESSID
            // filter. AppendFormat reads any other brace as a format item, so braces added to the
            // template must be doubled.
            StringBuilder strBuilder = null;

            strBuilder = new System.Text.StringBuilder();

            // Targets the WORKFLOWPROCESS entity with AUTHORIZATIONREQUIRED set to FALSE and
            // selects process dates, status and name. It also requests nested PROCESS_ACTIVITY
            // fields with SUBFLOWACTIVITY, ACTIVITY_RESOURCEREQUEST and ACTIVITY_INFORMATION,
            // PROCESS_TRANSITION with FROMACTIVITY and TOACTIVITY IDs, and PROCESS_INFORMATION.
            // The filter has ISCASESENSITIVE set to False.
            strBuilder.AppendFormat(@"<SEARCH>
	                                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <SELECTLIST>
                                                      <EXPRESSION>
                                                        <FIELDNAME>STARTDATE</FIELDNAME>
                                                        <ALIAS>STARTDATE</ALIAS>
                                                      </EXPRESSION>
                                                      <EXPRESSION>
                                                        <FIELDNAME>DUEDATE</FIELDNAME>
                                                        <ALIAS>DUEDATE</ALIAS>
                                                      </EXPRESSION>
                                                      <EXPRESSION>
                                                        <FIELDNAME>ACTUALSTARTDATE</FIELDNAME>
                                                        <ALIAS>ACTUALSTARTDATE</ALIAS>
                                                      </EXPRESSION>
                                                      <EXPRESSION>
                                                        <FIELDNAME>ACTUALENDDATE</FIELDNAME>
                                                        <ALIAS>ACTUALENDDATE</ALIAS>
                                                      </EXPRESSION>
                                                      <EXPRESSION>
                                                        <FIELDNAME>STATUS</FIELDNAME>
                                                        <ALIAS>STATUS</ALIAS>
                                                      </EXPRESSION>
                                                      <EXPRESSION>
                                                        <FIELDNAME>PROCESSNAME</FIELDNAME>
                                                        <ALIAS>PROCESSNAME</ALIAS>
                                                      </EXPRESSION>
                                                    </SELECTLIST>
		                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                            <ALIAS>ACTIVITYID</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTIVITYNAME</FIELDNAME>
					                                            <ALIAS>ACTIVITYNAME</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>STATUS</FIELDNAME>
					                                            <ALIAS>STATUS</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>STARTACTIVITY</FIELDNAME>
					                                            <ALIAS>STARTACTIVITY</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ENDACTIVITY</FIELDNAME>
					                                            <ALIAS>ENDACTIVITY</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>STARTDATE</FIELDNAME>
					                                            <ALIAS>STARTDATE</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>DUEDATE</FIELDNAME>
					                                            <ALIAS>DUEDATE</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTUALENDDATE</FIELDNAME>
					                                            <ALIAS>ACTUALENDDATE</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
			                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
						                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='ACTIVITY_RESOURCEREQUEST'>
                                                            <SELECTLIST>
                                                              <EXPRESSION>
                                                                <FIELDNAME>FROMDATE</FIELDNAME>
                                                                <ALIAS>FROMDATE</ALIAS>
                                                              </EXPRESSION>
                                                              <EXPRESSION>
                                                                <FIELDNAME>TODATE</FIELDNAME>
                                                                <ALIAS>TODATE</ALIAS>
                                                              </EXPRESSION>
                                                            </SELECTLIST>        
                                                        </RELATIONSHIP>
			                                            <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
						                                            <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
					                                            </EXPRESSION>
					                                            <EXPRESSION>
						                                            <FIELDNAME>DURATION</FIELDNAME>
						                                            <ALIAS>DURATION</ALIAS>
					                                            </EXPRESSION>
					                                            <EXPRESSION>
																	<FIELDNAME>STARTDATELOCKED</FIELDNAME>
																	<ALIAS>STARTDATELOCKED</ALIAS>
																</EXPRESSION>
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
		                                            </RELATIONSHIP>
		                                            <RELATIONSHIP NAME='PROCESS_TRANSITION'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>TRANSITIONID</FIELDNAME>
					                                            <ALIAS>TRANSITIONID</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
			                                            <RELATIONSHIP NAME='FROMACTIVITY'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
						                                            <ALIAS>ACTIVITYID</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
			                                            <RELATIONSHIP NAME='TOACTIVITY'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
						                                            <ALIAS>ACTIVITYID</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
		                                            </RELATIONSHIP>
		                                            <RELATIONSHIP NAME='PROCESS_INFORMATION'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
					                                            <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>DURATION</FIELDNAME>
					                                            <ALIAS>DURATION</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>STARTDATELOCKED</FIELDNAME>
					                                            <ALIAS>STARTDATELOCKED</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
					                                            <ALIAS>PROCESSDEFINITIONID</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
					                                            <ALIAS>PACKAGEDEFINITIONID</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
		                                            </RELATIONSHIP>
		                                            <FILTERLIST>
			                                            <FILTER>
				                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                            <OPERATOR>EQUALTO</OPERATOR>
				                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            <FILTERID>1</FILTERID>
			                                            </FILTER>
		                                            </FILTERLIST>
	                                            </TARGETENTITY>
                                            </SEARCH>", ProcessID);

            // Only builds the text; nothing here sends it.
            return (strBuilder.ToString());
        }

        /// <summary>
        /// Finds the predecessors of ActivityID in ProcessXML: the FROMACTIVITY IDs of transitions
        /// whose TOACTIVITY/ACTIVITY/ACTIVITYID equals ActivityID. It returns them as a
        /// semicolon-separated list, plus the ID of the predecessor with the latest DUEDATE. Both
        /// outputs stay null when there is no PROCESS_TRANSITION node, no matching transition, or
        /// no ACTIVITY under PROCESS_ACTIVITY for those IDs. These paths have an extra ACTIVITY
        /// level compared with the definition paths read in CreateTransitionsForCreatedActivity.
        /// </summary>
        private void GetMaxDurationFromPredecessorsAndActivityID(string ActivityID, string ProcessXML, out string PredecessorList, out string ActivityIDOfMaxDueDate)
        {
            XmlDocument xdProcessXML = null;
            XmlNode xnWorkFlowProcessNode = null;
            XmlNode xnProcessTransitionNode = null;
            XmlNode xnProcessActivityNode = null;

            XmlNodeList xnlTransitionList = null;
            XmlNodeList xnlActivityList = null;

            StringBuilder strPredecessorList = null;
            StringBuilder strQueryBuilder = null;
            
            XmlNode xnActivityDueDate = null;
            XmlNode xnNextActivityDueDate = null;

            DateTime dtActivityDueDate, dtNextDueDate;
            int intDay = 0, intMonth = 0, intYear = 0;
            // Both out parameters are cleared first, so every early return leaves them defined as
            // null.
            ActivityIDOfMaxDueDate = null;
            PredecessorList = null;
            xdProcessXML = new XmlDocument();
            strQueryBuilder = new System.Text.StringBuilder();
            strPredecessorList = new System.Text.StringBuilder();

            xdProcessXML.LoadXml(ProcessXML);
            // ProcessXML must have a WORKFLOWPROCESS root; without one, the next SelectSingleNode
            // call throws NullReferenceException.
            xnWorkFlowProcessNode = xdProcessXML.SelectSingleNode("WORKFLOWPROCESS");
            xnProcessTransitionNode = xnWorkFlowProcessNode.SelectSingleNode("PROCESS_TRANSITION");
            xnProcessActivityNode = xnWorkFlowProcessNode.SelectSingleNode("PROCESS_ACTIVITY");

            if (xnProcessTransitionNode != null)
            {
                xnlTransitionList = xnProcessTransitionNode.SelectNodes("TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='" + ActivityID + "']");

                // count is the number of predecessor terms written into the query; it is later
                // reused as the loop index over the found activities.
                int count = 0;
                if (xnlTransitionList.Count > 0)
                {
                    for (int transitioncount = 0; transitioncount < xnlTransitionList.Count; transitioncount++)
                    {
                        if (count == 0)
                        {
                            // Each transition must have FROMACTIVITY/ACTIVITY/ACTIVITYID, or
                            // InnerText on a null node throws.
                            strQueryBuilder.AppendFormat("ACTIVITY[ACTIVITYID/text()='{0}'", xnlTransitionList[transitioncount].SelectSingleNode("FROMACTIVITY/ACTIVITY/ACTIVITYID").InnerText);
                        }
                        else
                        {
                            strQueryBuilder.AppendFormat(" or ACTIVITYID/text()='{0}'", xnlTransitionList[transitioncount].SelectSingleNode("FROMACTIVITY/ACTIVITY/ACTIVITYID").InnerText);
                        }

                        count++;
                    }

                    if (count > 0)
                    {
                        // Example: transitions from P1 and P2 produce
                        // ACTIVITY[ACTIVITYID/text()='P1' or ACTIVITYID/text()='P2'].
                        strQueryBuilder.Append("]");
                    }
                }

                // No transition leads to ActivityID, so it has no predecessors and both outputs
                // remain null.
                if (count == 0)
                {
                    return;
                }

                // Requires a PROCESS_ACTIVITY node whenever a predecessor exists. Results come in
                // document order of the ACTIVITY elements, not transition order, and an activity
                // named by several transitions appears only once.
                xnlActivityList = xnProcessActivityNode.SelectNodes(strQueryBuilder.ToString());

                if (xnlActivityList.Count > 0)
                {
                    // The first ID always gets a trailing semicolon, and later ones get one except
                    // the last. So one predecessor gives "P1;", two give "P1;P2", and three give
                    // "P1;P2;P3".
                    strPredecessorList.AppendFormat("{0};", xnlActivityList[0].SelectSingleNode("ACTIVITYID").InnerText);
                }
                else
                {
                    //Means that no predecessors are found
                    return;
                }

                
                // The first predecessor's DUEDATE seeds the running maximum. Every ACTIVITY found
                // must have DUEDATE with numeric YEAR, MONTH and DAY, or this or the loop throws.
                xnActivityDueDate = xnlActivityList[0].SelectSingleNode("DUEDATE");
                intYear = Convert.ToInt32(xnActivityDueDate.SelectSingleNode("YEAR").InnerText);
                intMonth = Convert.ToInt32(xnActivityDueDate.SelectSingleNode("MONTH").InnerText);
                intDay = Convert.ToInt32(xnActivityDueDate.SelectSingleNode("DAY").InnerText);
                dtActivityDueDate = new DateTime(intYear, intMonth, intDay);
                ActivityIDOfMaxDueDate = xnlActivityList[0].SelectSingleNode("ACTIVITYID").InnerText;

                for (count = 1; count < xnlActivityList.Count; count++)
                {
                    if (count < (xnlActivityList.Count - 1))
                    {
                        strPredecessorList.AppendFormat("{0};", xnlActivityList[count].SelectSingleNode("ACTIVITYID").InnerText);
                    }
                    else
                    {
                        strPredecessorList.AppendFormat("{0}", xnlActivityList[count].SelectSingleNode("ACTIVITYID").InnerText);
                    }


                    xnNextActivityDueDate = xnlActivityList[count].SelectSingleNode("DUEDATE");
                    intYear = Convert.ToInt32(xnNextActivityDueDate.SelectSingleNode("YEAR").InnerText);
                    intMonth = Convert.ToInt32(xnNextActivityDueDate.SelectSingleNode("MONTH").InnerText);
                    intDay = Convert.ToInt32(xnNextActivityDueDate.SelectSingleNode("DAY").InnerText);
                    dtNextDueDate = new DateTime(intYear, intMonth, intDay);
                    // The comparison is strictly greater, so on equal due dates the activity
                    // earlier in document order is kept. Example: due days 10, 12 and 12 of one
                    // month pick the second activity.
                    if (dtNextDueDate > dtActivityDueDate)
                    {
                        dtActivityDueDate = dtNextDueDate;
                        ActivityIDOfMaxDueDate = xnlActivityList[count].SelectSingleNode("ACTIVITYID").InnerText;
                    }
                }

                // Assigned only after at least one predecessor was found.
                PredecessorList = strPredecessorList.ToString();
            }
        }


        /// <summary>
        /// This method updates the Activity Start and Due Date.
        /// Update only the Activities that are part of the Activity Dependency XML
        /// </summary>
        /// <param name="CreatedActivityXML"></param>
        /// <param name="DependencyXML"></param>
        /// <returns>Updated Activity XML</returns>
        private string UpdateCreatedActivityXML(string CreatedActivityXML, string DependencyXML)
        {
            XmlDocument xdCreatedActivityXML = null;
            XmlDocument xdActivityDependencyXML = null;

            XmlNode xnActivityDependencyNode = null;
            XmlNode xnActivityCollectionNode = null;
            XmlNode xnActivityNode = null;
            XmlNode xnActivityStartDateNode = null;
            XmlNode xnActivityDueDateNode = null;
            XmlNode xnActivityDurationNode = null;

            XmlNode xnActivityIDNode = null;
            XmlNode xnActivityDayNode = null;
            XmlNode xnActivityMonthNode = null;
            XmlNode xnActivityYearNode = null;
            XmlNode xnActivityModifiedNode = null;
            XmlNode xnActivityHourNode = null;
            XmlNode xnActivityMinuteNode = null;
            XmlNode xnActivitySecondNode = null;

            XmlNode xnSourceActivityNode = null;

            // dtBufferedActivityDueDate becomes the new STARTDATE and dtActivityDueDate the new
            // DUEDATE.
            DateTime dtSourceActivityDueDate, dtActivityDueDate, dtBufferedActivityDueDate;
            int intDay = 0;
            int intMonth = 0;
            int intYear = 0;
            long lngDuration = 0;
            long lngRemainder = 0;

            xdCreatedActivityXML = new XmlDocument();
            xdActivityDependencyXML = new XmlDocument();

            // Both strings must be well-formed, with ACTIVITYCOLLECTION and ACTIVITYDEPENDENCY
            // roots; a missing root gives a null node, and its first use throws.
            xdCreatedActivityXML.LoadXml(CreatedActivityXML);
            xdActivityDependencyXML.LoadXml(DependencyXML);

            xnActivityDependencyNode = xdActivityDependencyXML.SelectSingleNode("ACTIVITYDEPENDENCY");
            xnActivityCollectionNode = xdCreatedActivityXML.SelectSingleNode("ACTIVITYCOLLECTION");
            // Entries are handled in document order, and each sees the collection as already
            // rewritten by earlier entries. A chain A to B to C is carried through in one pass
            // only when B's entry comes before C's.
            XmlNodeList ActivityDependenciesNodeList = xnActivityDependencyNode.ChildNodes;
            string strSourceActivity = null;
            string strActivityid = null;
            foreach (XmlNode xnActivityDependency in ActivityDependenciesNodeList)
            {
                // Every child of ACTIVITYDEPENDENCY is treated as an entry, so each needs
                // ACTIVITYID and SOURCEACTIVITYID.
                strActivityid = xnActivityDependency.SelectSingleNode("ACTIVITYID").InnerText;
                strSourceActivity = xnActivityDependency.SelectSingleNode("SOURCEACTIVITYID").InnerText;
                xnSourceActivityNode = xnActivityCollectionNode.SelectSingleNode("ACTIVITY[ACTIVITYID='" + strSourceActivity + "']");
                // An entry whose source activity is not in the collection is skipped, leaving its
                // target untouched.
                if (xnSourceActivityNode != null)
                {

                    // The duration comes from the dependency entry, not from the collection's copy
                    // of the activity.
                    xnActivityDurationNode = xnActivityDependency.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");

                    xnActivityDueDateNode = xnSourceActivityNode.SelectSingleNode("DUEDATE");
                    intDay = Convert.ToInt32(xnActivityDueDateNode.SelectSingleNode("DAY").InnerText);
                    intMonth = Convert.ToInt32(xnActivityDueDateNode.SelectSingleNode("MONTH").InnerText);
                    intYear = Convert.ToInt32(xnActivityDueDateNode.SelectSingleNode("YEAR").InnerText);
                    // Source due date at midnight; any HOUR, MINUTE or SECOND in the XML is
                    // ignored.
                    dtSourceActivityDueDate = new DateTime(intYear, intMonth, intDay);

                    // DURATION text is parsed as Int64 and passed to ConvertMinutesToDays; its
                    // return value is used as the number of days the activity spans.
                    lngDuration = ConvertMinutesToDays(Convert.ToInt64(xnActivityDurationNode.InnerText), out lngRemainder);
                    // Start is the day after the source's due date, and due is start plus
                    // lngDuration minus 1 days, so the start day counts as day one. Example:
                    // source due on day 10 with lngDuration 3 gives start day 11 and due day 13.
                    // lngDuration 1 makes due equal to start, and 0 puts due on day 10, before
                    // start.
                    dtBufferedActivityDueDate = dtSourceActivityDueDate.AddDays(1);
                    dtActivityDueDate = dtBufferedActivityDueDate.AddDays(lngDuration - 1);


                    // Looks up the target by ID; if present, it is removed before the rebuilt
                    // element is added.
                    xnActivityNode = xnActivityCollectionNode.SelectSingleNode("ACTIVITY[ACTIVITYID='" + strActivityid + "']");
                    if (xnActivityNode != null)
                    {
                        // The existing entry is replaced, not edited. Any child other than
                        // ACTIVITYID, STARTDATE, DUEDATE, MODIFIED and the dependency entry's
                        // ACTIVITY_INFORMATION is dropped, and the activity moves to the end of the
                        // collection.
                        xnActivityCollectionNode.RemoveChild(xnActivityNode);
                    }

                    // The rebuilt element goes at the end of ACTIVITYCOLLECTION, so rewritten
                    // activities end up in processing order after the untouched ones.
                    xnActivityNode = xdCreatedActivityXML.CreateElement("ACTIVITY");
                    xnActivityCollectionNode.AppendChild(xnActivityNode);

                    xnActivityIDNode = xdCreatedActivityXML.CreateElement("ACTIVITYID");
                    xnActivityIDNode.InnerText = strActivityid;
                    xnActivityNode.AppendChild(xnActivityIDNode);

                    xnActivityStartDateNode = xdCreatedActivityXML.CreateElement("STARTDATE");
                    xnActivityDueDateNode = xdCreatedActivityXML.CreateElement("DUEDATE");

                    xnActivityNode.AppendChild(xnActivityStartDateNode);
                    xnActivityNode.AppendChild(xnActivityDueDateNode);
                    // ImportNode with a deep copy is required because the node belongs to the
                    // dependency document; appending it directly would throw.
                    xnActivityNode.AppendChild(xdCreatedActivityXML.ImportNode(xnActivityDependency.SelectSingleNode("ACTIVITY_INFORMATION"), true));

                    //Create the structure of the nodes for the new dates
                    xnActivityDayNode = xdCreatedActivityXML.CreateElement("DAY");
                    xnActivityMonthNode = xdCreatedActivityXML.CreateElement("MONTH");
                    xnActivityYearNode = xdCreatedActivityXML.CreateElement("YEAR");
                    xnActivityHourNode = xdCreatedActivityXML.CreateElement("HOUR");
                    xnActivityMinuteNode = xdCreatedActivityXML.CreateElement("MINUTE");
                    xnActivitySecondNode = xdCreatedActivityXML.CreateElement("SECOND");

                    // STARTDATE gets the buffered date. HOUR, MINUTE and SECOND always come out as
                    // 0, because the date was built from day, month and year only and moved by
                    // whole days.
                    xnActivityDayNode.InnerText = dtBufferedActivityDueDate.Day.ToString();
                    xnActivityMonthNode.InnerText = dtBufferedActivityDueDate.Month.ToString();
                    xnActivityYearNode.InnerText = dtBufferedActivityDueDate.Year.ToString();
                    xnActivityHourNode.InnerText = dtBufferedActivityDueDate.Hour.ToString();
                    xnActivityMinuteNode.InnerText = dtBufferedActivityDueDate.Minute.ToString();
                    xnActivitySecondNode.InnerText = dtBufferedActivityDueDate.Second.ToString();
                    xnActivityStartDateNode.AppendChild(xnActivityDayNode);
                    xnActivityStartDateNode.AppendChild(xnActivityMonthNode);
                    xnActivityStartDateNode.AppendChild(xnActivityYearNode);
                    xnActivityStartDateNode.AppendChild(xnActivityHourNode);
                    xnActivityStartDateNode.AppendChild(xnActivityMinuteNode);
                    xnActivityStartDateNode.AppendChild(xnActivitySecondNode);

                    // New elements are created for DUEDATE because the previous ones are now
                    // children of STARTDATE, and appending them again would move them rather than
                    // copy them.
                    xnActivityDayNode = xdCreatedActivityXML.CreateElement("DAY");
                    xnActivityMonthNode = xdCreatedActivityXML.CreateElement("MONTH");
                    xnActivityYearNode = xdCreatedActivityXML.CreateElement("YEAR");
                    xnActivityHourNode = xdCreatedActivityXML.CreateElement("HOUR");
                    xnActivityMinuteNode = xdCreatedActivityXML.CreateElement("MINUTE");
                    xnActivitySecondNode = xdCreatedActivityXML.CreateElement("SECOND");

                    xnActivityDayNode.InnerText = dtActivityDueDate.Day.ToString();
                    xnActivityMonthNode.InnerText = dtActivityDueDate.Month.ToString();
                    xnActivityYearNode.InnerText = dtActivityDueDate.Year.ToString();
                    xnActivityHourNode.InnerText = dtActivityDueDate.Hour.ToString();
                    xnActivityMinuteNode.InnerText = dtActivityDueDate.Minute.ToString();
                    xnActivitySecondNode.InnerText = dtActivityDueDate.Second.ToString();
                    xnActivityDueDateNode.AppendChild(xnActivityDayNode);
                    xnActivityDueDateNode.AppendChild(xnActivityMonthNode);
                    xnActivityDueDateNode.AppendChild(xnActivityYearNode);
                    xnActivityDueDateNode.AppendChild(xnActivityHourNode);
                    xnActivityDueDateNode.AppendChild(xnActivityMinuteNode);
                    xnActivityDueDateNode.AppendChild(xnActivitySecondNode);

                    // MODIFIED is a child element with text TRUE, marking entries rewritten here.
                    xnActivityModifiedNode = xdCreatedActivityXML.CreateElement("MODIFIED");
                    xnActivityModifiedNode.InnerText = "TRUE";
                    xnActivityNode.AppendChild(xnActivityModifiedNode);
                }
            }
            // Activities without an applicable dependency are returned unchanged, in their
            // original relative order.
            return xdCreatedActivityXML.OuterXml;
        }

         //End: Updated Logic for Scheduling Activities from Dependency XML
	}
} 

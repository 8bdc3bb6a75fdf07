/*
 * Builds the XML fragments that a process instance needs: synthetic start and end activities, the
 * transition joining them, search, filter and field-collection requests, and error payloads.
 * CreateStartOrEndActivity picks the start or end definition node and hands it to
 * PrepareActivityXML, which writes an ACTIVITY element with fresh IDs.
 * CreateStartEndActivityTransition links the two new instance IDs. ReplaceActivityIds rewrites
 * transition IDs and grafts a built activity into the shared output document. The search helpers
 * read type and relationship metadata through GetTypeDetails. PrepareErrorXML stamps an error
 * document with the calling method, code and object type.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Xsl;

using System.Xml.XPath;
using System.Diagnostics;
using Engines = Welbeza.Services.Engines;

namespace Welbeza.ProcessManager
{
public partial class ProcessManagerClass: WelbezaBase
	{
    #region Private Methods

    /// <summary>
    /// Does nothing when ActivityInstanceID is null or empty. Otherwise it mutates three shared
    /// objects in turn: the transition document, the output document under ProcessActivityNode, and
    /// the TestCreatedActivites map from definition ID to instance ID.
    /// </summary>
    private void ReplaceActivityIds(ref CreateActivityOnThread TestActivityObj)
		{
			XmlNode processTransitionNode = null;
			XmlDocument tempDocument;

			if (!String.IsNullOrEmpty(TestActivityObj.ActivityInstanceID))
			{
				/* Check if ther are transitions defined for this activity */
				processTransitionNode = TestActivityObj.XPDLTransitionDocument.SelectSingleNode("PROCESS_TRANSITION");
				// With no PROCESS_TRANSITION element the ID rewrite is skipped, but the activity
				// is still appended and recorded below.
				if (processTransitionNode != null)
				{
					// Each FROMACTIVITY/TOACTIVITY ACTIVITYID equal to the definition ID becomes the
					// instance ID; other text and longer IDs stay as they are.
					foreach (XmlNode objActivityID in processTransitionNode.SelectNodes("TRANSITION/*[self::FROMACTIVITY or self::TOACTIVITY]/ACTIVITYID"))
					{
						// The match is on exact text, so a definition ID of "12" is replaced in a
						// node reading "12" but not in one reading "123".
						if (objActivityID.InnerText == TestActivityObj.ActivityDefinitionID)
							objActivityID.InnerText = TestActivityObj.ActivityInstanceID;
					}
				}


				tempDocument = new XmlDocument();
                // ActivityInstanceXML must be a well-formed document with a single root, such as
                // the ACTIVITY string built by PrepareActivityXML; otherwise LoadXml throws.
                tempDocument.LoadXml(TestActivityObj.ActivityInstanceXML);

                // ImportNode copies the root into ReturnOutputXMLDoc first, because AppendChild
                // rejects a node that belongs to a different XmlDocument.
                TestActivityObj.ProcessActivityNode.AppendChild(TestActivityObj.ReturnOutputXMLDoc.ImportNode(tempDocument.DocumentElement, true));

                // The add is serialized on the activity object itself, so only threads that lock
                // the same object are ordered against each other.
                lock (TestActivityObj)
				{
                    TestActivityObj.TestCreatedActivites.Add(TestActivityObj.ActivityDefinitionID, TestActivityObj.ActivityInstanceID);
				}

			}
		}

    
		#endregion

		#region CreateStartAndEndActivityTransition Functions

		/// <summary>
		/// Always returns null as its error value; the result comes back through TransitionXML.
		/// </summary>
		private string CreateStartEndActivityTransition(XPathNavigator XPDLProcessNavigator, string ProcessInstanceID, string SA_DefinitionID, string SA_InstanceID, string EA_DefinitionID, string EA_InstanceID, out string TransitionXML)
		{
			string ErrorXML = null;
			XPathNavigator relationshipNode = null;
			string findRelationName = null;
            StringBuilder transitionbuilder = null;
			string transitionName = null;

            transitionbuilder = new StringBuilder(500);
			TransitionXML = null;

			// The definition IDs are placed inside quoted XPath literals. For start "10" and end
			// "20" the query finds the TRANSITION whose FROMACTIVITY/ACTIVITYID is '10' and whose
			// TOACTIVITY/ACTIVITYID is '20'.
			findRelationName = "PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITYID/text()='" + SA_DefinitionID + "' and TOACTIVITY/ACTIVITYID/text()='" + EA_DefinitionID + "']";
			relationshipNode = XPDLProcessNavigator.SelectSingleNode(findRelationName);

            transitionbuilder.Append("<TRANSITION>");

			// The defined name is used only if the transition exists, has children and carries a
			// non-empty TRANSITIONNAME; any other case falls back to the fixed label.
			if (relationshipNode != null && relationshipNode.HasChildren && relationshipNode.SelectSingleNode("TRANSITIONNAME") != null && !string.IsNullOrEmpty(relationshipNode.SelectSingleNode("TRANSITIONNAME").Value))
			{
				transitionName = ALCommon.TrimAndReplaceSpecialChars(relationshipNode.SelectSingleNode("TRANSITIONNAME").Value);
			}
			else
			{
				transitionName = "From Start Activity To End Activity";
			}
            // The FROMACTIVITY and TOACTIVITY elements take the new instance IDs, while the
            // graphic information is looked up from the definition IDs. TRANSITIONID takes a new
            // value from GetUniqueId on each call.
            transitionbuilder.AppendFormat(@"<TRANSITIONID>{4}</TRANSITIONID><TRANSITIONNAME>{0}</TRANSITIONNAME>
                                                                        <FROMACTIVITY TYPE='RELATION'>{1}</FROMACTIVITY>
                                                                        <TOACTIVITY TYPE='RELATION'>{2}</TOACTIVITY>
                                                                        {3}
                				                                    </TRANSITION>", transitionName, SA_InstanceID, EA_InstanceID, GenerateGraphicInfoNodeForTransition(XPDLProcessNavigator, SA_DefinitionID, EA_DefinitionID), GetUniqueId());

			TransitionXML = transitionbuilder.ToString();

			return ErrorXML;
		}

		/// <summary>
		/// Any ToCreate other than STARTACTIVITY, compared case-insensitively, produces the end
		/// activity. The definition must contain an ACTIVITY flagged True for the requested role,
		/// because its ACTIVITYID is read without a null check.
		/// </summary>
		private string CreateStartOrEndActivity(XPathNavigator XPDLProcessNavigator, XPathNavigator ProcessInstanceNavigator, string ProcessInstanceID, string ProcessDefinitionID, string PackageDefinitionID, DateTime ProcessStartDate, string ToCreate, string SequenceNumber, out string ActivityDefinitionID, out string InstanceID, out string InstanceXML)
		{
			string ErrorXML = null;
			XPathNavigator startEndActivityNode = null;
			XPathNavigator previousSequenceNumber = null;
			string seqExpression = null;

			// Both IDs default to "0" and the XML to null, so callers get those values if the
			// build does not complete.
			ActivityDefinitionID = "0";
			InstanceID = "0";
			InstanceXML = null;
			ActivityDefinitionID = "0";
			InstanceID = "0";
			InstanceXML = null;

			if (ToCreate.ToUpper() == "STARTACTIVITY")
			{
				startEndActivityNode = XPDLProcessNavigator.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text()='True']");
				ActivityDefinitionID = startEndActivityNode.SelectSingleNode("ACTIVITYID").Value;
			}
			else
			{
				startEndActivityNode = XPDLProcessNavigator.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY/text()='True']");
				ActivityDefinitionID = startEndActivityNode.SelectSingleNode("ACTIVITYID").Value;
				if (ProcessInstanceNavigator != null)
				{
					// For an end activity that already exists in the instance, the query takes the
					// first SEQUENCENUMBER below any ACTIVITY whose ActivityDefinitionID attribute
					// equals the end definition ID.
					seqExpression = "descendant::" + "ACTIVITY[@ActivityDefinitionID='" + ActivityDefinitionID + "']" + "/" + "SEQUENCENUMBER";
					previousSequenceNumber = ProcessInstanceNavigator.SelectSingleNode(seqExpression);
					// A non-empty existing sequence number replaces the one passed in, so a
					// rebuilt end activity keeps its earlier position. Without one, the caller's
					// value stands.
					if (previousSequenceNumber != null && !string.IsNullOrEmpty(previousSequenceNumber.Value))
						SequenceNumber = previousSequenceNumber.Value;
				}
			}

			PrepareActivityXML(ToCreate, ProcessStartDate, startEndActivityNode, PackageDefinitionID, ProcessDefinitionID, ActivityDefinitionID, ProcessInstanceID, SequenceNumber, ref InstanceID, ref InstanceXML);

			return ErrorXML;
		}

		/// <summary>
		/// Builds the ACTIVITY element and returns its ID and XML through the ref parameters.
		/// UniqueID.Read supplies ACTIVITYID and InstanceID, while GetUniqueId supplies a separate
		/// ACTIVITYINFORMATIONID, so one call consumes two identifiers.
		/// </summary>
		private void PrepareActivityXML(string ToCreate, DateTime InpProcessStartDate, XPathNavigator InputActivityNode, string PackageDefinitionID, string ProcessDefinitionID, string ActivityDefinitionID, string ProcessInstanceID, string SequenceNumber, ref string InstanceID, ref string InstanceXML)
		{
			DateTime dueDate;
			Int64 totalMinutes = 0;
			ulong uniqueId = 0;
			string activityName = null;
			string description = null;
			StringBuilder activityBuilder = null;
			string startMode = null;
			XPathNavigator startModeNode = null;
			bool isStartAct = false;
			bool isEndAct = false;

			activityBuilder = new StringBuilder(1000);
			activityBuilder.Append("<ACTIVITY>");
			UniqueID.Read(ref uniqueId);
            activityBuilder.AppendFormat("<ACTIVITYID>{0}</ACTIVITYID>", uniqueId.ToString());
            InstanceID = uniqueId.ToString();
            // A definition node that is null or has no children produces fixed names. If it has
            // children, ACTIVITYNAME must be present, because its Value is read directly.
            if (InputActivityNode != null && InputActivityNode.HasChildren)
			{
				activityName = InputActivityNode.SelectSingleNode("ACTIVITYNAME").Value;
			}
			else
			{
				if (ToCreate.ToUpper() == "STARTACTIVITY")
					activityName = "Start Activity";
				else
					activityName = "End Activity";
			}
			// The name and description pass through ALCommon.TrimAndReplaceSpecialChars before
			// insertion. Dates, IDs and the sequence number are inserted as given.
			activityBuilder.AppendFormat("<ACTIVITYNAME>{0}</ACTIVITYNAME>", ALCommon.TrimAndReplaceSpecialChars(activityName));

			if (InputActivityNode != null && InputActivityNode.HasChildren)
			{
				description = InputActivityNode.SelectSingleNode("DESCRIPTION").Value;
			}
			else
			{
				if (ToCreate.ToUpper() == "STARTACTIVITY")
					description = "This is an Start Activity";
				else
					description = "This is an End Activity";
			}
			activityBuilder.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(description));
			// Day, month and year are written as unpadded integers, so day 5 of month 3 gives DAY
			// "5" and MONTH "3".
			activityBuilder.AppendFormat(@"<STARTDATE>
						                            <DAY>{0}</DAY>
						                            <MONTH>{1}</MONTH>
						                            <YEAR>{2}</YEAR>
					                             </STARTDATE>", InpProcessStartDate.Day.ToString(), InpProcessStartDate.Month.ToString(), InpProcessStartDate.Year.ToString());

			// The due date is the start date plus one day expressed in minutes;
			// ConvertDaysToMinutes(1) is reused below as DURATION, so both values describe the
			// same one-day span.
			totalMinutes = ConvertDaysToMinutes(1);
			GetDueDate(InpProcessStartDate, totalMinutes.ToString(), out dueDate);


			activityBuilder.AppendFormat(@"<DUEDATE>
                                                    <DAY>{0}</DAY>
                                                    <MONTH>{1}</MONTH>
                                                    <YEAR>{2}</YEAR>
                                                  </DUEDATE>", dueDate.Day.ToString(), dueDate.Month.ToString(), dueDate.Year.ToString());

			// ENDACTIVITY and STARTACTIVITY are always written as opposite True/False pairs.
			// isStartAct and isEndAct carry the same choice to the graphic-information builder.
			if (ToCreate.ToUpper() == "STARTACTIVITY")
			{
				activityBuilder.Append("<ENDACTIVITY>" + "False" + "</ENDACTIVITY>");
			}
			else
			{
				isEndAct = true;
				activityBuilder.Append("<ENDACTIVITY>" + "True" + "</ENDACTIVITY>");
			}


			if (ToCreate.ToUpper() == "STARTACTIVITY")
			{
				isStartAct = true;
				activityBuilder.Append("<STARTACTIVITY>" + "True" + "</STARTACTIVITY>");
			}
			else
			{
				activityBuilder.Append("<STARTACTIVITY>" + "False" + "</STARTACTIVITY>");
			}



			// An explicit sequence number wins. Otherwise the start activity defaults to 1 and the
			// end activity to 2, placing the end directly after the start.
			if (ToCreate.ToUpper() == "STARTACTIVITY")
			{
				if (!string.IsNullOrEmpty(SequenceNumber))
				{
					activityBuilder.AppendFormat("<SEQUENCENUMBER>{0}</SEQUENCENUMBER>", SequenceNumber);
				}

				else
				{
					activityBuilder.Append("<SEQUENCENUMBER>1</SEQUENCENUMBER>");
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(SequenceNumber))
				{
					activityBuilder.AppendFormat("<SEQUENCENUMBER>{0}</SEQUENCENUMBER>", SequenceNumber);
				}
				else
				{
					activityBuilder.Append("<SEQUENCENUMBER>2</SEQUENCENUMBER>");
				}
			}
			activityBuilder.Append("<IMPLEMENTATIONTYPE>None</IMPLEMENTATIONTYPE>");
			// Only a ToCreate of ENDACTIVITY, in any case, copies STARTMODE from the definition,
			// and an empty or absent value becomes Automatic. Every other value gets Automatic.
			if (ToCreate.ToUpper() == "ENDACTIVITY")
			{
				startModeNode = InputActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE");
				if (startModeNode != null && !string.IsNullOrEmpty(startModeNode.Value))
				{
					startMode = startModeNode.Value;
				}
				else
				{
					startMode = "Automatic";
				}
			}
			else
			{
				startMode = "Automatic";
			}

			activityBuilder.AppendFormat(@"<ACTIVITYTYPE>None</ACTIVITYTYPE>
                                                  <STATUS>New</STATUS>
                                                  <ACTIVITY_INFORMATION TYPE='RELATION'>
                                                  <ACTIVITYINFORMATION>
                                                    <ACTIVITYINFORMATIONID>{6}</ACTIVITYINFORMATIONID>
                                                    <PACKAGEDEFINITIONID>{0}</PACKAGEDEFINITIONID>
                                                    <PROCESSDEFINITIONID>{1}</PROCESSDEFINITIONID>
                                                    <ACTIVITYDEFINITIONID>{2}</ACTIVITYDEFINITIONID>
                                                    <STARTMODE>{3}</STARTMODE>
                                                    <FINISHMODE>Automatic</FINISHMODE>
					                                <STARTDATELOCKED>0</STARTDATELOCKED>
                                                    <DURATION>{4}</DURATION>
                                                    <SLACKTIME>0</SLACKTIME>
                                                    {5}
                                                    </ACTIVITYINFORMATION>
                                                  </ACTIVITY_INFORMATION>
                                            </ACTIVITY>", PackageDefinitionID, ProcessDefinitionID, ActivityDefinitionID, startMode, ConvertDaysToMinutes(1).ToString(), GetActivityGraphicInformationNode(InputActivityNode, isStartAct, isEndAct), GetUniqueId());
            InstanceXML = activityBuilder.ToString();
		}

		/// <summary>
		/// Returns true unless a required part is missing. With ImplementaionType given, a node
		/// whose own type differs returns false. SUBFLOW requires SUBFLOWACTIVITY/WORKFLOWPROCESS
		/// to have children. TASK requires children under either ACTIVITY_PERFORMERTYPE or
		/// ACTIVITY_WEBSERVICE. A missing or empty IMPLEMENTATIONTYPE, or any other type, stays
		/// true.
		/// </summary>
		private bool ValidateActivity(XPathNavigator Activity_Nav, string ImplementaionType)
		{
			XPathNavigator ImpNameNode = null;
			XPathNavigator subflowNameNode = null;
			XPathNavigator performerNode = null;
			XPathNavigator wsNode = null;

			bool validateActivity = true;

			// The type names are compared after ToUpper, so "Task" and "TASK" match.
			if (ImplementaionType != null)
			{
				ImpNameNode = Activity_Nav.SelectSingleNode("IMPLEMENTATIONTYPE");
				if (ImpNameNode != null && ImpNameNode.Value != "")
				{
					if (ImplementaionType.ToUpper() == ImpNameNode.Value.ToUpper())
					{
						if (ImplementaionType.ToUpper() == "SUBFLOW")
						{
							subflowNameNode = Activity_Nav.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");
							if (subflowNameNode != null && subflowNameNode.HasChildren)
							{
								validateActivity = true;
							}
							else
							{
								validateActivity = false;
							}
						}
						else if (ImplementaionType.ToUpper() == "TASK")
						{
							performerNode = Activity_Nav.SelectSingleNode("ACTIVITY_PERFORMERTYPE");
							if (performerNode != null && performerNode.HasChildren)
							{
								validateActivity = true;
							}
							else
							{
								wsNode = Activity_Nav.SelectSingleNode("ACTIVITY_WEBSERVICE");
								if (wsNode != null && wsNode.HasChildren)
								{
									validateActivity = true;
								}
								else
								{
									validateActivity = false;
								}
							}
						}
					}
					else
					{
						validateActivity = false;
					}
				}
			}
			else
			{
				// Without an expected type, the node's own type decides. Here SUBFLOW only needs
				// SUBFLOWACTIVITY to have non-empty text anywhere beneath it, which is looser than
				// the WORKFLOWPROCESS child check above.
				ImpNameNode = Activity_Nav.SelectSingleNode("IMPLEMENTATIONTYPE");
				if (ImpNameNode != null && ImpNameNode.Value != "")
				{
					if (ImpNameNode.Value.ToUpper() == "SUBFLOW")
					{
						subflowNameNode = Activity_Nav.SelectSingleNode("SUBFLOWACTIVITY");
						if (subflowNameNode != null && subflowNameNode.Value != "")
						{
							validateActivity = true;
						}
						else
						{
							validateActivity = false;
						}
					}
					else if (ImpNameNode.Value.ToUpper() == "TASK")
					{
						performerNode = Activity_Nav.SelectSingleNode("ACTIVITY_PERFORMERTYPE");
						if (performerNode != null && performerNode.HasChildren)
						{
							validateActivity = true;
						}
						else
						{
							wsNode = Activity_Nav.SelectSingleNode("ACTIVITY_WEBSERVICE");
							if (wsNode != null && wsNode.HasChildren)
							{
								validateActivity = true;
							}
							else
							{
								validateActivity = false;
							}
						}
					}
				}
			}

			return validateActivity;
		}

		#endregion

		#region ProcessDefinition Functions

		/// <summary>
		/// Returns the first DURATION text found under
		/// ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION. Returns null for a null navigator, a
		/// missing node or an empty value.
		/// </summary>
		private string GetActivityDuration(XPathNavigator InstanceNavigator)
		{
			XPathNavigator ActivityInfoNavigator = null;
			string Duration = null;

			if (InstanceNavigator != null)
			{
				ActivityInfoNavigator = InstanceNavigator.SelectSingleNode("ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
				if (ActivityInfoNavigator != null && ActivityInfoNavigator.Value != "")
				{
					Duration = ActivityInfoNavigator.Value;
				}
			}

			return Duration;
		}

		#endregion

		#region Search Functions

		#region CREATE SEARCH XML

		/// <summary>
		/// Copies every child of the root's RelationShipName node into a new root element named
		/// TargetEntity. The new root gets two attributes: Type, the prefix TARGET joined to the
		/// object type (so "ENTITY" gives "TARGETENTITY"), and TargetEntityType. TargetEntity must
		/// be a valid XML element name for CreateElement to accept it.
		/// </summary>
		private string CreateAssociationXML(string AssociationXML, string TargetEntity, string TargetObjectType, string RelationShipName)
		{
			XmlDocument doc = null;
			XmlDocument doc1 = null;
			XmlElement eleType = null;
			XmlElement ele1 = null;
			XmlNode impNode = null;
			XmlNodeList relNameNodeList = null;
			XmlAttribute AttrType = null;
			XmlAttribute AttrType1 = null;
			XmlNode relationShipNameNode = null;
			string outputXML = null;

			doc = new XmlDocument();
			doc1 = new XmlDocument();

			doc.LoadXml(AssociationXML);

			eleType = doc.DocumentElement;
			// RelationShipName is evaluated as an XPath relative to the root, so a plain name
			// selects the first child element with that name.
			relationShipNameNode = eleType.SelectSingleNode(RelationShipName);
			relNameNodeList = relationShipNameNode.ChildNodes;

			ele1 = doc1.CreateElement(TargetEntity);
			doc1.AppendChild(ele1);
			AttrType = doc1.CreateAttribute("Type");
            AttrType.InnerText = "TARGET" + TargetObjectType;
			AttrType1 = doc1.CreateAttribute("TargetEntityType");
			AttrType1.InnerText = TargetObjectType;
			ele1.Attributes.Append(AttrType);
			ele1.Attributes.Append(AttrType1);

			foreach (XmlNode relNameNode in relNameNodeList)
			{
				// Each child is imported into doc1 before appending, since nodes cannot move
				// directly between documents.
				impNode = doc1.ImportNode(relNameNode, true);
				ele1.AppendChild(impNode);
			}

			outputXML = doc1.OuterXml;
			return outputXML;
		}

		/// <summary>
		/// Produces a SEARCH element holding TARGETOBJECT, TARGETOBJECTTYPE and ISCASESENSITIVE set
		/// to FALSE. A non-null FilterList, such as the output of CreateFilterXML, is appended
		/// after them.
		/// </summary>
		private string CreateSearchXML(string FilterList, string TargetEntity, string TargetObjectType)
		{
			XmlDocument doc = null;
			XmlDocument doc1 = null;
			XmlElement eleType = null;
			XmlElement ele1 = null;
			XmlNode impNode = null;
			XmlNode filterNode = null;
			string outputXML = null;

			doc = new XmlDocument();
			doc1 = new XmlDocument();

			eleType = doc.CreateElement("SEARCH");
			doc.AppendChild(eleType);

			ele1 = doc.CreateElement("TARGETOBJECT");
			ele1.InnerText = TargetEntity;
			eleType.AppendChild(ele1);

			ele1 = doc.CreateElement("TARGETOBJECTTYPE");
			ele1.InnerText = TargetObjectType;
			eleType.AppendChild(ele1);

			ele1 = doc.CreateElement("ISCASESENSITIVE");
			ele1.InnerText = "FALSE";
			eleType.AppendChild(ele1);

			if (FilterList != null)
			{
				// FilterList must be well-formed and have FILTERLIST as its root, since the
				// relative path from the document node only matches the root element.
				doc1.LoadXml(FilterList);
				filterNode = doc1.SelectSingleNode("FILTERLIST");
				impNode = doc.ImportNode(filterNode, true);
				eleType.AppendChild(impNode);

			}
			outputXML = doc.OuterXml;

			return outputXML;
		}

		/// <summary>
		/// With a FieldName this gives one FILTER and Count="1". For example ("ID","7","Order")
		/// yields FIELDNAME ID, OPERATOR EQUALTO, FIELDVALUE 7, NAVIGATIONPATH Order and
		/// ISCASESENSITIVE NO. A null FieldName yields an empty FILTERLIST with no Count attribute.
		/// </summary>
		private string CreateFilterXML(string FieldName, string FValue, string NavPath)
		{
			XmlDocument doc = null;
			XmlElement FilterListEle = null;
			XmlElement FilterEle = null;
			XmlElement FieldNameEle = null;
			XmlElement FieldValEle = null;
			XmlElement FilterIsCaseSensitiveEle = null;
			XmlElement NavPathEle = null;
			XmlElement OperatorEle = null;
			XmlAttribute AttrType = null;

			doc = new XmlDocument();
			string outputXML = null;

			FilterListEle = doc.CreateElement("FILTERLIST");
			doc.AppendChild(FilterListEle);

			if (FieldName != null)
			{
				AttrType = doc.CreateAttribute("Count");
				AttrType.InnerText = "1";
				FilterListEle.Attributes.Append(AttrType);
				FilterEle = doc.CreateElement("FILTER");
				FieldNameEle = doc.CreateElement("FIELDNAME");
				FieldNameEle.InnerText = FieldName;
				OperatorEle = doc.CreateElement("OPERATOR");
				OperatorEle.InnerText = "EQUALTO";
				FieldValEle = doc.CreateElement("FIELDVALUE");
				FieldValEle.InnerText = FValue;

				NavPathEle = doc.CreateElement("NAVIGATIONPATH");
				NavPathEle.InnerText = NavPath;
				FilterIsCaseSensitiveEle = doc.CreateElement("ISCASESENSITIVE");
				FilterIsCaseSensitiveEle.InnerText = "NO";

				FilterEle.AppendChild(FieldNameEle);
				FilterEle.AppendChild(OperatorEle);
				FilterEle.AppendChild(FieldValEle);
				FilterEle.AppendChild(NavPathEle);
				FilterEle.AppendChild(FilterIsCaseSensitiveEle);
				FilterListEle.AppendChild(FilterEle);
			}

			outputXML = doc.OuterXml;
			return outputXML;
		}

		#endregion

		#region FIELD COLLECTION XML PREPARATION

		/// <summary>
		/// Each element in FieldColl is named after a relationship, and its child elements name the
		/// fields to return. The method returns error XML from the first failing lookup, leaving
		/// ReturnFieldColl null. On success it returns null and sets ReturnFieldColl to the
		/// FIELDCOLLECTION document.
		/// </summary>
		private string PrepareFieldCollection(XmlNodeList FieldColl, string TargetEntity, out string ReturnFieldColl)
		{
			XmlDocument doc = null;
			XmlDocument doc1 = null;
			XmlElement eleFieldColl = null;
			XmlElement EleRelFields = null;
			XmlElement EleRelFacetFields = null;

			XmlNode RelationNameNode = null;
			XmlNode containerTypeNode = null;
			XmlNode containerTypeNameNode = null;
			XmlNode containsTypeNode = null;
			XmlNode containsTypeNameNode = null;
			XmlNodeList NameNodes = null;
			XmlAttribute attrRelName = null;
			XmlAttribute attrDisplayname = null;
			XmlAttributeCollection Attr_Col = null;

			string RelationName = null;
			string relationXML = null;
			string typesName = null;
			string ObjType = null;
			string ObjTypeID = null;
			string typesXML = null;
			string typesNameXML = null;

			doc = new XmlDocument();
			doc1 = new XmlDocument();
			ReturnFieldColl = null;

			eleFieldColl = doc.CreateElement("FIELDCOLLECTION");
            doc.AppendChild(eleFieldColl);

			string ErrorXML = null;

			foreach (XmlNode fieldNameList in FieldColl)
			{
				RelationName = fieldNameList.Name;

				// Each relationship costs three GetTypeDetails calls: one for the relationship,
				// one for its container type and one for its contained type.
				ErrorXML = GetTypeDetails("RELATION", "READRELATIONSHIPBYNAME", "RELATIONSHIPNAME", RelationName, out relationXML);

				if (ErrorXML != null)
					return ErrorXML;

				// A relationship lookup that returns no XML is skipped, so no group is written for
				// that name.
				if (relationXML != null)
				{
					doc1.LoadXml(relationXML);

					containerTypeNode = (XmlNode)doc1.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPE");
					containerTypeNameNode = doc1.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID");
					containsTypeNode = (XmlNode)doc1.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPE");
					containsTypeNameNode = doc1.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID");


					// Any kind other than ENTITY is read as a facet, choosing the FACETTYPE lookup
					// with a FACETTYPEID parameter.
					ObjType = containerTypeNode.InnerText == "ENTITY" ? "ENTITYTYPE" : "FACETTYPE";
					ObjTypeID = ObjType == "ENTITYTYPE" ? "ENTITYTYPEID" : "FACETTYPEID";

					ErrorXML = GetTypeDetails(ObjType, "READBYID", ObjTypeID, containerTypeNameNode.InnerText, out typesXML);

					if (ErrorXML != null)
						return ErrorXML;

					ObjType = containsTypeNode.InnerText == "ENTITY" ? "ENTITYTYPE" : "FACETTYPE";
					ObjTypeID = ObjType == "ENTITYTYPE" ? "ENTITYTYPEID" : "FACETTYPEID";

					ErrorXML = GetTypeDetails(ObjType, "READBYID", ObjTypeID, containsTypeNameNode.InnerText, out typesNameXML);

					if (ErrorXML != null)
						return ErrorXML;

					// doc1 is reloaded with the container type's XML. The relationship nodes were
					// already held in locals, and they keep their text because the removed root
					// carries its subtree with it.
					doc1.LoadXml(typesXML);
					typesName = doc1.SelectSingleNode("TYPE/TYPENAME").InnerText;
					// When the target is the container, the contained kind picks the group
					// element. For target "Customer" with a FACET contained type, relation "Addr"
					// becomes RELATEDFACETFIELDS with NavigationPath "Customer.Addr".
					if (TargetEntity == typesName)
					{
						if (containsTypeNode.InnerText == "FACET")
						{
							EleRelFacetFields = doc.CreateElement("RELATEDFACETFIELDS");
							attrRelName = doc.CreateAttribute("NavigationPath");
							attrRelName.InnerText = TargetEntity + "." + RelationName;
                            EleRelFacetFields.Attributes.Append(attrRelName);
							eleFieldColl.AppendChild(EleRelFacetFields);

							XmlElement eleField = null;

							NameNodes = fieldNameList.ChildNodes;
							if (NameNodes.Count > 0)
							{
								foreach (XmlNode NameNode in NameNodes)
								{
									// Each requested child becomes a FIELD whose text is the
									// child's element name; every attribute on that child is
									// copied onto it under the same name.
									eleField = doc.CreateElement("FIELD");
                                    eleField.InnerText = NameNode.Name;
									Attr_Col = NameNode.Attributes;

									for (int i = 0; i < Attr_Col.Count; i++)
									{
										attrDisplayname = doc.CreateAttribute(Attr_Col.Item(i).Name);
										attrDisplayname.InnerText = Attr_Col.Item(i).InnerText;
										eleField.Attributes.Append(attrDisplayname);
									}

									EleRelFacetFields.AppendChild(eleField);
									eleField = null;
								}
							}
						}
						else
						{
							EleRelFields = doc.CreateElement("RELATEDENTITYFIELDS");
							attrRelName = doc.CreateAttribute("NavigationPath");
							attrRelName.InnerText = TargetEntity + "." + RelationName;
							EleRelFields.Attributes.Append(attrRelName);
							eleFieldColl.AppendChild(EleRelFields);

							XmlElement eleField = null;

							NameNodes = fieldNameList.ChildNodes;

							if (NameNodes.Count > 0)
							{
								foreach (XmlNode NameNode in NameNodes)
								{
									eleField = doc.CreateElement("FIELD");
                                    eleField.InnerText = NameNode.Name;
									Attr_Col = NameNode.Attributes;

									for (int i = 0; i < Attr_Col.Count; i++)
									{
										attrDisplayname = doc.CreateAttribute(Attr_Col.Item(i).Name);
										attrDisplayname.InnerText = Attr_Col.Item(i).InnerText;
										eleField.Attributes.Append(attrDisplayname);
									}

									EleRelFields.AppendChild(eleField);
									eleField = null;
								}
							}
						}
					}
					else
					{
						// When the target is not the container, the group is chosen by the
						// container's kind instead. The NavigationPath is still the target joined
						// to the relation name.
						if (containerTypeNode.InnerText == "ENTITY")
						{
							EleRelFields = doc.CreateElement("RELATEDENTITYFIELDS");
							attrRelName = doc.CreateAttribute("NavigationPath");
							attrRelName.InnerText = TargetEntity + "." + RelationName;
							EleRelFields.Attributes.Append(attrRelName);
							eleFieldColl.AppendChild(EleRelFields);

							XmlElement eleField = null;

							NameNodes = fieldNameList.ChildNodes;

							if (NameNodes.Count > 0)
							{
								foreach (XmlNode NameNode in NameNodes)
								{
									eleField = doc.CreateElement("FIELD");
                                    eleField.InnerText = NameNode.Name;
									Attr_Col = NameNode.Attributes;

									for (int i = 0; i < Attr_Col.Count; i++)
									{
										attrDisplayname = doc.CreateAttribute(Attr_Col.Item(i).Name);
										attrDisplayname.InnerText = Attr_Col.Item(i).InnerText;
										eleField.Attributes.Append(attrDisplayname);
									}

									EleRelFields.AppendChild(eleField);
									eleField = null;
								}
							}
						}
						else
						{
							XmlElement EleRelFacetFieldsNode = doc.CreateElement("RELATEDFACETFIELDS");
							attrRelName = doc.CreateAttribute("NavigationPath");
							attrRelName.InnerText = TargetEntity + "." + RelationName;
                            EleRelFacetFieldsNode.Attributes.Append(attrRelName);
							eleFieldColl.AppendChild(EleRelFacetFieldsNode);

							XmlElement eleField = null;

							NameNodes = fieldNameList.ChildNodes;

							if (NameNodes.Count > 0)
							{
								foreach (XmlNode NameNode in NameNodes)
								{
									eleField = doc.CreateElement("FIELD");
                                    eleField.InnerText = NameNode.Name;
									Attr_Col = NameNode.Attributes;

									for (int i = 0; i < Attr_Col.Count; i++)
									{
										attrDisplayname = doc.CreateAttribute(Attr_Col.Item(i).Name);
										attrDisplayname.InnerText = Attr_Col.Item(i).InnerText;
										eleField.Attributes.Append(attrDisplayname);
									}

									EleRelFacetFieldsNode.AppendChild(eleField);
									eleField = null;
								}
							}
						}
					}
				}
			}

			ReturnFieldColl = doc.OuterXml;
			return null;
		}

		/// <summary>
		/// Looks the type up by the element name of FirstChildNode: ENTITY uses
		/// ENTITYTYPE/ENTITYTYPENAME, and anything else uses the facet pair. KeyName becomes the
		/// FIELDNAME of the first FIELD whose ISPRIMARYKEY text is exactly "TRUE". It stays null
		/// when no field matches or the lookup returns no XML.
		/// </summary>
		private string GetPrimaryKeyName(XmlNode FirstChildNode, string TgtObjectType, out string KeyName)
		{
			XmlDocument doc = null;
			XmlNodeList ChildNode = null;
			XmlNode child = null;
			string typesXML = null;
			string ObjType = null;
			string ObjTypeID = null;
			string ErrorXML = null;
			KeyName = null;

			ObjType = TgtObjectType == "ENTITY" ? "ENTITYTYPE" : "FACETTYPE";
			ObjTypeID = TgtObjectType == "ENTITY" ? "ENTITYTYPENAME" : "FACETTYPENAME";

			ErrorXML = GetTypeDetails(ObjType, "READBYNAME", ObjTypeID, FirstChildNode.Name, out typesXML);

			if (ErrorXML != null)
				return ErrorXML;

			if (typesXML != null)
			{
				doc = new XmlDocument();
				doc.LoadXml(typesXML);
				ChildNode = doc.SelectNodes("TYPE/FIELDCOLLECTION/FIELD");
				foreach (XmlNode field in ChildNode)
				{
					child = field.SelectSingleNode("ISPRIMARYKEY");
					if (child.InnerText == "TRUE")
					{
						child = field.SelectSingleNode("FIELDNAME");
						KeyName = child.InnerText;
						break;
					}

					// Resetting KeyName on each non-key field leaves it null after the loop unless
					// the break above was reached.
					KeyName = null;
				}
			}

			return null;
		}

		#endregion

		/// <summary>
		/// Wraps one operation, with a single parameter, in a new queue and sends the queue's XML
		/// to OMInterface.GetTypeData. The call runs under this object's UserID, CurrentLanguage
		/// and TenantName. The result comes back through ReturnRelationXML. The return value is the
		/// error XML, or null on success, and callers treat any non-null value as failure.
		/// </summary>
		private string GetTypeDetails(string ObjectName, string MethodName, string ParameterName, string ParameterValue, out string ReturnRelationXML)
		{
			Engines.OperationQueue Q = null;
			Engines.Operation Op = null;
			Welbeza.Framework.OMInterface OMIObj = null;
			string operationQueueXML = null;
			string ErrorXML = null;
			ReturnRelationXML = null;

			Q = new Engines.OperationQueue(false);
			Op = new Engines.Operation(ObjectName, MethodName);
			Op.AddParameter(ParameterName, ParameterValue);
			Q.AddOperation(Op);
			operationQueueXML = Q.Xml;
			OMIObj = new Welbeza.Framework.OMInterface(UserID, CurrentLanguage, TenantName);
			ErrorXML = OMIObj.GetTypeData(operationQueueXML, ref ReturnRelationXML);
			if (ErrorXML != null)
			{
				return ErrorXML;
			}
			return null;
		}
        
		#endregion

		#region ErrorXML Preparation

        /// <summary>
        /// ErrorXML must contain ERRORCOLLECTION/ERROR with METHODNAME, ERRORCODE and OBJECTTYPE
        /// children. Only the first ERROR is changed. The two enum values are written by name
        /// through ToString.
        /// </summary>
        private string PrepareErrorXML(string ErrorXML, ErrorCodes ErrorCode, ErrorObjectType ObjectType)
		{
			XmlDocument doc = null;
			XmlNode NodeMethodName = null;
			XmlNode NodeErrorCode = null;
			XmlNode NodeObjectType = null;
			string outputXML = null;

			doc = new XmlDocument();
			doc.LoadXml(ErrorXML);

			NodeMethodName = doc.SelectSingleNode("ERRORCOLLECTION/ERROR/METHODNAME");
			NodeMethodName.InnerText = GetExecutingMethodName();

			NodeMethodName = null;

			NodeErrorCode = doc.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORCODE");
			NodeErrorCode.InnerText = ErrorCode.ToString();

			NodeErrorCode = null;

			NodeObjectType = doc.SelectSingleNode("ERRORCOLLECTION/ERROR/OBJECTTYPE");
			NodeObjectType.InnerText = ObjectType.ToString();

            
            outputXML = doc.OuterXml;

			return outputXML;
		}

		/// <summary>
		/// Walks the stack from this method outward and returns the signature of the first frame
		/// whose declaring type differs from the object's exact runtime type, e.g. "Void
		/// Run(System.String)". Frames of this class are skipped this way, and "Unknown" is
		/// returned if every frame matches.
		/// </summary>
		private string GetExecutingMethodName()
		{
            string MethodName = "Unknown";

            // Passing false skips file and line information, which the method does not use.
            StackTrace stackTrace = new StackTrace(false);

            for (int iStackFrame = 0; iStackFrame < stackTrace.FrameCount; iStackFrame++)
            {
                StackFrame stackFrame = stackTrace.GetFrame(iStackFrame);
                System.Reflection.MethodBase methodBase = stackFrame.GetMethod();

                if (methodBase.DeclaringType != this.GetType())
                {
                    MethodName = methodBase.ToString();
                    break;
                }
            }

            return MethodName;
        }

		#endregion
	}
}

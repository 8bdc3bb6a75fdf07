/*
 * Builds XML strings that describe process transitions and entity updates, and checks activity
 * join and split restrictions. CreateTransitionInputXML merges a transition from a definition-side
 * XML string with an optional input navigator into a TRANSITION fragment with conditions and
 * graphic info. UpdateEntity walks an input record tree recursively and turns each create, update,
 * association and disassociation into operation-queue XML via GetOperationXML. It appends only the
 * OPERATION elements to the caller's ReturnXML, which it clears when an error value comes back.
 * ValidateActivityForTransitionRestrictions compares an instance activity's JOIN and SPLIT with
 * its definition, and GetActivitySequence lists activity IDs breadth-first from the start
 * activity.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Framework;
using System.Diagnostics;

namespace Welbeza.ProcessManager
{
	public partial class ProcessManagerClass: WelbezaBase
	{
        /// <summary>
        /// The result goes out through TransitionInfoXML rather than a return value. Values from
        /// TransitionXML win whenever they exist and are non-empty, and InputTransitionNav supplies
        /// the fallbacks and any existing transition ID. If TransitionXML has no TRANSITION
        /// document element, the output is an empty string.
        /// </summary>
        private void CreateTransitionInputXML(XPathNavigator XPDLNavigator, Hashtable ActivityDef_ActivityInstMapping, string TransitionXML, XPathNavigator InputTransitionNav, string ProcessInstanceID, out string TransitionInfoXML)
        {
            XPathNavigator NewTransitionNav = null;
            string ConditionDefID = null;
            System.IO.StringReader TransitionReader = null;
            XPathDocument TransitionXMLDoc = null;

            XPathNavigator TransitionNavigator = null;
            XPathNavigator TransitionsNavigator = null;
            XPathNavigator TempNavigator = null;
            XPathNavigator ConditionsNavigator = null;
            XPathNavigator ConditionNavigator = null;
            XPathNodeIterator ConditionIterator = null;

            StringBuilder TransitionInfoXMLSB = null;

            // These start as the activity IDs found in the transition and are rewritten through
            // the mapping before graphic info is generated.
            string FromInstID = null, ToInstID = null;
            // A 1-based counter written into each emitted CONDITION, in the order the conditions
            // appear in TransitionXML.
            int ConditionSequenceNumber = 1;

            TransitionInfoXMLSB = new StringBuilder(1000);
            // TransitionXML must be well-formed XML; XPathDocument throws XmlException otherwise,
            // and nothing here catches it.
            TransitionReader = new System.IO.StringReader(TransitionXML);
            TransitionXMLDoc = new XPathDocument(TransitionReader);
            TransitionNavigator = TransitionXMLDoc.CreateNavigator();

            // The path is relative to the document root, so TRANSITION must be the document
            // element; anything else leaves the builder empty.
            TransitionsNavigator = TransitionNavigator.SelectSingleNode("TRANSITION");
            if(TransitionsNavigator != null)
            {
                TransitionInfoXMLSB.AppendFormat("<TRANSITION>");
                // A TRANSITIONID already carried by the input transition is reused as is; in every
                // other case a fresh one comes from GetUniqueId.
                if(InputTransitionNav != null)
                {
                    if(InputTransitionNav.SelectSingleNode("TRANSITIONID") != null)
                    {
                        TransitionInfoXMLSB.AppendFormat("<TRANSITIONID>{0}</TRANSITIONID>", InputTransitionNav.SelectSingleNode("TRANSITIONID").Value);
                    }
                    else
                    {
                        TransitionInfoXMLSB.AppendFormat("<TRANSITIONID>{0}</TRANSITIONID>", GetUniqueId());
                    }
                }
                else
                {
                    TransitionInfoXMLSB.AppendFormat("<TRANSITIONID>{0}</TRANSITIONID>", GetUniqueId());
                }

                // Each scalar field below follows the same precedence. A non-empty value from
                // TransitionXML comes first; otherwise the input transition's element is used even
                // if its text is empty. If neither exists, the element is omitted.
                TempNavigator = TransitionsNavigator.SelectSingleNode("TRANSITIONNAME");
                if(TempNavigator != null && !String.IsNullOrEmpty(TempNavigator.Value))
                {
                    // Name and description pass through ALCommon.TrimAndReplaceSpecialChars before
                    // being placed in element text; quantity and activity IDs are inserted
                    // unchanged.
                    TransitionInfoXMLSB.AppendFormat("<TRANSITIONNAME>{0}</TRANSITIONNAME>", ALCommon.TrimAndReplaceSpecialChars(TempNavigator.Value));
                    TempNavigator = null;
                }
                else if (InputTransitionNav != null && InputTransitionNav.SelectSingleNode("TRANSITIONNAME") != null)
                {
                    TransitionInfoXMLSB.AppendFormat("<TRANSITIONNAME>{0}</TRANSITIONNAME>", ALCommon.TrimAndReplaceSpecialChars(InputTransitionNav.SelectSingleNode("TRANSITIONNAME").Value));
                }

                TempNavigator = TransitionsNavigator.SelectSingleNode("DESCRIPTION");
                if(TempNavigator != null && !String.IsNullOrEmpty(TempNavigator.Value))
                {
                    TransitionInfoXMLSB.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(TempNavigator.Value));
                    TempNavigator = null;
                }
                else if (InputTransitionNav != null && InputTransitionNav.SelectSingleNode("DESCRIPTION") != null)
                {
                    TransitionInfoXMLSB.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(InputTransitionNav.SelectSingleNode("DESCRIPTION").Value));
                }

                TempNavigator = TransitionsNavigator.SelectSingleNode("QUANTITY");
                if(TempNavigator != null && !String.IsNullOrEmpty(TempNavigator.Value))
                {
                    TransitionInfoXMLSB.AppendFormat("<QUANTITY>{0}</QUANTITY>",TempNavigator.Value);
                    TempNavigator = null;
                }
                else if(InputTransitionNav != null && InputTransitionNav.SelectSingleNode("QUANTITY") != null)
                {
                    TransitionInfoXMLSB.AppendFormat("<QUANTITY>{0}</QUANTITY>",InputTransitionNav.SelectSingleNode("QUANTITY").Value);
                }

                // FROMACTIVITY and TOACTIVITY are flattened: the nested ACTIVITYID becomes the
                // element's text and the element is tagged TYPE='RELATION'.
                TempNavigator = TransitionsNavigator.SelectSingleNode("FROMACTIVITY/ACTIVITYID");
                if (TempNavigator != null && !String.IsNullOrEmpty(TempNavigator.Value))
                {
                    FromInstID = TempNavigator.Value;
                    TransitionInfoXMLSB.AppendFormat("<FROMACTIVITY TYPE='RELATION'>{0}</FROMACTIVITY>", TempNavigator.Value);
                    TempNavigator = null;
                }
                else if (InputTransitionNav != null && InputTransitionNav.SelectSingleNode("FROMACTIVITY/ACTIVITYID") != null)
                {
                    FromInstID = InputTransitionNav.SelectSingleNode("FROMACTIVITY/ACTIVITYID").Value;
                    TransitionInfoXMLSB.AppendFormat("<FROMACTIVITY TYPE='RELATION'>{0}</FROMACTIVITY>", FromInstID);
                }

                TempNavigator = TransitionsNavigator.SelectSingleNode("TOACTIVITY/ACTIVITYID");
                if (TempNavigator != null && !String.IsNullOrEmpty(TempNavigator.Value))
                {
                    ToInstID = TempNavigator.Value;
                    TransitionInfoXMLSB.AppendFormat("<TOACTIVITY TYPE='RELATION'>{0}</TOACTIVITY>", TempNavigator.Value);
                    TempNavigator = null;
                }
                else if (InputTransitionNav != null  && InputTransitionNav.SelectSingleNode("TOACTIVITY/ACTIVITYID") != null)
                {
                    ToInstID = InputTransitionNav.SelectSingleNode("TOACTIVITY/ACTIVITYID").Value;
                    TransitionInfoXMLSB.AppendFormat("<TOACTIVITY TYPE='RELATION'>{0}</TOACTIVITY>", ToInstID);
                }

                //OD & ID - Performing a reverse check - OD - ID - instead of just id - od
                IDictionaryEnumerator IdEnumerator = ActivityDef_ActivityInstMapping.GetEnumerator();
                // Each instance ID is replaced by the key whose mapped value equals it. Example:
                // with the mapping {D1→I7, D2→I9}, a From of I7 and a To of I9 become D1 and D2.
                // Because of the else-if, one entry rewrites at most one side, and IDs without a
                // match stay unchanged.
                while (IdEnumerator.MoveNext())
                {
                    if (IdEnumerator.Value.ToString() == FromInstID)
                    {
                        FromInstID = (string)IdEnumerator.Key;                        
                    }
                    else if (IdEnumerator.Value.ToString() == ToInstID)
                    {
                        ToInstID = (string)IdEnumerator.Key;                         
                    }
                }

                // GenerateGraphicInfoNodeForTransition receives the mapping keys rather than the
                // instance IDs whenever a match was found above.
                TransitionInfoXMLSB.Append(GenerateGraphicInfoNodeForTransition(XPDLNavigator, FromInstID, ToInstID));

                // Process Conditions
                ConditionIterator = TransitionsNavigator.Select("TRANSITION_CONDITION/CONDITION");
                // The TRANSITION_CONDITION wrapper is written only when at least one condition
                // exists, so a transition without conditions has no empty wrapper.
                if(ConditionIterator.Count > 0)
                {
                    TransitionInfoXMLSB.Append("<TRANSITION_CONDITION TYPE='RELATION'>");
                    while(ConditionIterator.MoveNext())
                    {
                        TransitionInfoXMLSB.Append("<CONDITION>");

                        ConditionNavigator = ConditionIterator.Current;
                        // CONDITIONID is required: without it SelectSingleNode returns null and
                        // reading .Value throws NullReferenceException.
                        ConditionDefID = ConditionNavigator.SelectSingleNode("CONDITIONID").Value;

                        if(InputTransitionNav != null)
                        {
                            // The input condition is found by comparing its ConditionDefinitionID
                            // attribute with the definition's CONDITIONID.
                            NewTransitionNav = InputTransitionNav.SelectSingleNode("TRANSITION_CONDITION/CONDITION[@ConditionDefinitionID = '" + ConditionDefID + "']");
                            if(NewTransitionNav != null)
                            {
                                // A matching input condition supplies OPERATOR, VALUE and
                                // EXPRESSIONTYPE. Its value goes out as VALUE, and this branch
                                // writes no SCHEMAID.
                                TempNavigator = NewTransitionNav.SelectSingleNode("OPERATOR");
                                if(TempNavigator != null && !String.IsNullOrEmpty(TempNavigator.Value))
                                {
                                    // SecurityElement.Escape turns <, >, &, quote and apostrophe
                                    // into XML entities, so operators such as < or <= survive as
                                    // element text.
                                    TransitionInfoXMLSB.AppendFormat("<OPERATOR>{0}</OPERATOR>", System.Security.SecurityElement.Escape(TempNavigator.Value));
                                    TempNavigator = null;
                                }

                                TempNavigator = NewTransitionNav.SelectSingleNode("VALUE");
                                if(TempNavigator != null && !String.IsNullOrEmpty(TempNavigator.Value))
                                {
                                    TransitionInfoXMLSB.AppendFormat("<VALUE>{0}</VALUE>", System.Security.SecurityElement.Escape(TempNavigator.Value));
                                    TempNavigator = null;
                                }

                                TempNavigator = NewTransitionNav.SelectSingleNode("EXPRESSIONTYPE");
                                if(TempNavigator != null && !String.IsNullOrEmpty(TempNavigator.Value))
                                {
                                    TransitionInfoXMLSB.AppendFormat("<EXPRESSIONTYPE>{0}</EXPRESSIONTYPE>", TempNavigator.Value);
                                    TempNavigator = null;
                                }
                            }
                            else
                            {
                                // Without a matching input condition the definition condition is
                                // used. Its VALUE is written as CONDITIONVALUE and its DATAFIELDID
                                // as SCHEMAID, so the element names differ from the matched
                                // branch.
                                TempNavigator = ConditionNavigator.SelectSingleNode("OPERATOR");
                                if(TempNavigator != null && !String.IsNullOrEmpty(TempNavigator.Value))
                                {
                                    TransitionInfoXMLSB.AppendFormat("<OPERATOR>{0}</OPERATOR>", System.Security.SecurityElement.Escape(TempNavigator.Value));
                                    TempNavigator = null;
                                }

                                TempNavigator = ConditionNavigator.SelectSingleNode("EXPRESSIONTYPE");
                                if(TempNavigator != null && !String.IsNullOrEmpty(TempNavigator.Value))
                                {
                                    TransitionInfoXMLSB.AppendFormat("<EXPRESSIONTYPE>{0}</EXPRESSIONTYPE>", TempNavigator.Value);
                                    TempNavigator = null;
                                }

                                TempNavigator = ConditionNavigator.SelectSingleNode("VALUE");
                                if(TempNavigator != null && !String.IsNullOrEmpty(TempNavigator.Value))
                                {
                                    TransitionInfoXMLSB.AppendFormat("<CONDITIONVALUE>{0}</CONDITIONVALUE>", System.Security.SecurityElement.Escape(TempNavigator.Value));
                                    TempNavigator = null;
                                }

                                TempNavigator = ConditionNavigator.SelectSingleNode("DATAFIELDID");
                                if(TempNavigator != null && !String.IsNullOrEmpty(TempNavigator.Value))
                                {
                                    TransitionInfoXMLSB.AppendFormat("<SCHEMAID>{0}</SCHEMAID>", TempNavigator.Value);
                                    TempNavigator = null;
                                }
                            }
                        }
                        else
                        {
                            // With no input transition at all, the same definition-based fields
                            // are emitted as in the unmatched case above.
                            TempNavigator = ConditionNavigator.SelectSingleNode("OPERATOR");
                            if(TempNavigator != null && !String.IsNullOrEmpty(TempNavigator.Value))
                            {
                                TransitionInfoXMLSB.AppendFormat("<OPERATOR>{0}</OPERATOR>", System.Security.SecurityElement.Escape(TempNavigator.Value));
                                TempNavigator = null;
                            }

                            TempNavigator = ConditionNavigator.SelectSingleNode("EXPRESSIONTYPE");
                            if(TempNavigator != null && !String.IsNullOrEmpty(TempNavigator.Value))
                            {
                                TransitionInfoXMLSB.AppendFormat("<EXPRESSIONTYPE>{0}</EXPRESSIONTYPE>", TempNavigator.Value);
                                TempNavigator = null;
                            }

                            TempNavigator = ConditionNavigator.SelectSingleNode("VALUE");
                            if(TempNavigator != null && !String.IsNullOrEmpty(TempNavigator.Value))
                            {
                                TransitionInfoXMLSB.AppendFormat("<CONDITIONVALUE>{0}</CONDITIONVALUE>", System.Security.SecurityElement.Escape(TempNavigator.Value));
                                TempNavigator = null;
                            }

                            TempNavigator = ConditionNavigator.SelectSingleNode("DATAFIELDID");
                            if(TempNavigator != null && !String.IsNullOrEmpty(TempNavigator.Value))
                            {
                                TransitionInfoXMLSB.AppendFormat("<SCHEMAID>{0}</SCHEMAID>", TempNavigator.Value);
                                TempNavigator = null;
                            }
                        }

                        // Example: three conditions get SEQUENCENUMBER 1, 2 and 3, whichever
                        // branch produced their other fields.
                        TransitionInfoXMLSB.AppendFormat("<SEQUENCENUMBER>{0}</SEQUENCENUMBER>", ConditionSequenceNumber.ToString());
                        ConditionSequenceNumber++;
                        TransitionInfoXMLSB.Append("</CONDITION>");
                    }
                    TransitionInfoXMLSB.Append("</TRANSITION_CONDITION>");
                }

                TransitionInfoXMLSB.AppendFormat("</TRANSITION>");
            }

            // This is an empty string when no TRANSITION element was found, since nothing was
            // appended.
            TransitionInfoXML = TransitionInfoXMLSB.ToString();
        }
        
		/// <summary>
		/// The result is false only when the instance activity has restrictions that its definition
		/// does not back. That happens when the definition activity has no TRANSITIONRESTRICTION at
		/// all, or when an added JOIN or SPLIT lacks more than one matching transition. It is true
		/// when ActivityInputXML has no restriction or the definition activity is not found.
		/// </summary>
		private bool ValidateActivityForTransitionRestrictions(string ActivityInputXML, string ProcessDefinitionXML, string ActivityDefinitionID)
		{
			XmlDocument ActivityInputXMLDoc = null;
			XmlDocument ActivityDefXMLDoc = null;
			XmlNode ActTransRestrictionNode = null;
			XmlNode ProcessDefActNode = null;
			XmlNode ProcessDefActTransRestNode = null;
			XmlNode ActJoinNode = null;
			XmlNode ActSplitNode = null;
			XmlNode ProcessDefActJoinNode = null;
			XmlNode ProcessDefActSplitNode = null;
			bool IsValid = true;
			XmlNodeList MappedTransitionNodes = null;

			ActivityInputXMLDoc = new XmlDocument();
			ActivityDefXMLDoc = new XmlDocument();
			ActivityInputXMLDoc.LoadXml(ActivityInputXML);
			// Both strings must be well-formed XML; LoadXml throws otherwise.
			ActivityDefXMLDoc.LoadXml(ProcessDefinitionXML);

			// descendant:: finds, at any depth of the process definition, the ACTIVITY whose
			// ACTIVITYID child equals ActivityDefinitionID.
			ProcessDefActNode = ActivityDefXMLDoc.SelectSingleNode("descendant::ACTIVITY[ACTIVITYID='" + ActivityDefinitionID + "']");
			// Only the first TRANSITIONRESTRICTION found anywhere in the input document is
			// examined.
			ActTransRestrictionNode = ActivityInputXMLDoc.SelectSingleNode("//ACTIVITY_TRANSITIONRESTRICTIONS/TRANSITIONRESTRICTION");

			if(ActTransRestrictionNode != null)
			{
				ActJoinNode = ActTransRestrictionNode.SelectSingleNode("JOIN");
				ActSplitNode = ActTransRestrictionNode.SelectSingleNode("SPLIT");

				if(ProcessDefActNode!= null)
				{
					ProcessDefActTransRestNode = ProcessDefActNode.SelectSingleNode("ACTIVITY_TRANSITIONRESTRICTIONS/TRANSITIONRESTRICTION");
					if(ProcessDefActTransRestNode != null)
					{
						ProcessDefActJoinNode = ProcessDefActTransRestNode.SelectSingleNode("JOIN");
						ProcessDefActSplitNode = ProcessDefActTransRestNode.SelectSingleNode("SPLIT");

						// A JOIN on the instance that the definition lacks is accepted only when
						// more than one PROCESS_TRANSITION in the input ends at
						// ActivityDefinitionID. Example: two incoming transitions give true; one
						// gives false.
						if(ProcessDefActJoinNode == null)
						{
							if(ActJoinNode != null)
							{
								MappedTransitionNodes = ActivityInputXMLDoc.SelectNodes("descendant::PROCESS_TRANSITION/TRANSITION[TOACTIVITY/ACTIVITYID='" + ActivityDefinitionID + "']");
								if(MappedTransitionNodes.Count > 1)
								{
									IsValid = true;
								}
								else
								{
									IsValid = false;
								}
							}
						}
						// The SPLIT check mirrors the JOIN check on outgoing transitions. The &&
						// IsValid keeps a failed JOIN result from being turned back into true.
						// Example: JOIN failed and three outgoing transitions exist, so the result
						// is still false.
						if(ProcessDefActSplitNode == null)
						{
							if(ActSplitNode != null)
							{
								MappedTransitionNodes = ActivityInputXMLDoc.SelectNodes("descendant::PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITYID='" + ActivityDefinitionID + "']");
								if(MappedTransitionNodes.Count > 1 && IsValid)
								{
									IsValid = true;
								}
								else
								{
									IsValid = false;
								}

							}
						}
					}
					else	// Process Activity Definition does not have restrictions. Hence check corresponding Process Instance Activity has a restriction.
					{
						IsValid = false;
					}
				}
			}
            
			return IsValid;
			
		}

        /// <summary>
        /// With a non-empty RelationShipName, TargetEntityID on entry is the parent's ID and the
        /// new record is linked to it; nested calls below pass exactly these values. OPERATION
        /// elements are appended to ReturnXML in the order they are built. The return value is null
        /// on success, or the non-null value from GetTypeDetails or a nested call. PrimaryKeyTable
        /// caches primary-key element names by root element name for the whole recursion.
        /// </summary>
        private string UpdateEntity(string TargetEntityID, string RelationShipName, string ObjectName, string InputXML, ErrorObjectType ObjectTypeName, Hashtable PrimaryKeyTable, ref string ReturnXML)
        {

            XmlDocument InputXMLDoc = null;
            XmlDocument OperationXMLDoc = null;
            XmlDocument getTypeRetDoc = null;
            XmlDocument FacetOperationXMLDoc = null;
            XmlDocument QueryTypeRetDoc = null;
            XmlDocument TempQueryTypeRetDoc = null;

            XmlNode InputRootNode = null;
            XmlNode OperationRootNode = null;
            XmlNode charNode = null;
            XmlNode TypeNameNode = null;
            XmlNode RelationshipTypeIDNode = null;
            XmlNode ContainerTypeNode = null;
            XmlNode ContainsTypeNode = null;
            XmlNode RelationshipTypeNode = null;
            XmlNode ContainerTypeIDNode = null;
            XmlNode ContainsTypeIDNode = null;
            XmlNode AssociationNode = null;
            XmlNode EntityIDNode = null;
            XmlNode FacetIDNode = null;
            XmlNode AssociationIDNode = null;
            XmlNode EntityTypeIDNode = null;
            XmlNode XmlIdentificationNode = null;
            XmlNode ContainerIDNode = null;
            XmlNode ContainsIDNode = null;
            XmlNode RelationshipNameNode = null;
            XmlNode TypeName = null;

            StringBuilder QueryInputXMLSB = null;
            XmlAttribute XMLAttribute = null;
            XmlNodeList OperationNodes = null;
            XmlNodeList ChildEntityNodes = null;
            XmlNodeList RelationshipTypes = null;

            string strXMLID = null;
            string strTypeDetailsXML = null;
            string NodeName = null;
            Hashtable TempHashTable = null;

            // True when the input root carries a MODIFIED attribute. It makes GetOperationXML
            // choose update rather than create methods and skips the parent-linking steps.
            bool IsModified = false;
            
            string QueryIDName = null;
            string TypeSearchID = null;
            // These receive new IDs from UniqueID.Read for the association and assembly records
            // built below.
            ulong NumSepcifiedXMLID = 0;
            ulong NumSpecifiedWelbeZa = 0;
            Welbeza.Framework.OMInterface OMImportObj = null;
            Welbeza.Services.Engines.OperationQueue OperationQueueObj = null;
            Welbeza.Services.Engines.Operation OperationObj = null;
            string DASIdQueueXML = null;
            XmlNode AssemblyContainerTypeIDNode = null;
            XmlNode AssemblyContainsTypeIDNode = null;
            string ParentEntityID = null;

            StringBuilder ReturnXmlSB = null;

            InputXMLDoc = new XmlDocument();
            getTypeRetDoc = new XmlDocument();
            TempQueryTypeRetDoc = new XmlDocument();
            QueryTypeRetDoc = new XmlDocument();
            OperationXMLDoc = new XmlDocument();
            TempHashTable = new Hashtable();
            ReturnXmlSB = new StringBuilder();

            InputXMLDoc.LoadXml(InputXML);

            OperationXMLDoc = new XmlDocument();
            InputRootNode = InputXMLDoc.DocumentElement;
            // The operation document starts with just the root element's name; children are copied
            // in selectively below.
            OperationRootNode = OperationXMLDoc.CreateElement(InputRootNode.Name);
            OperationXMLDoc.AppendChild(OperationRootNode);

            // The attribute's text is never inspected: any MODIFIED attribute is normalised to
            // MODIFIED='TRUE' in the operation document.
            XmlIdentificationNode = InputRootNode.Attributes.GetNamedItem("MODIFIED");
            // This matches every child node, text nodes included, that lacks TYPE='RELATION'.
            // Relation children are handled after the main operation is queued.
            NodeName = "child::node()[not(@TYPE='RELATION')]";

            if(XmlIdentificationNode != null)
            {
                XMLAttribute = OperationXMLDoc.CreateAttribute("MODIFIED");
                XMLAttribute.InnerText = "TRUE";
                OperationRootNode.Attributes.Append(XMLAttribute);
                IsModified = true;
            }
            else
            {
                IsModified = false;
                if(!String.IsNullOrEmpty(RelationShipName))
                {
                    // GetPrimaryKeyName runs at most once per root element name; later calls read
                    // the cached name from PrimaryKeyTable.
                    if(PrimaryKeyTable.ContainsKey(OperationRootNode.Name) == false)
                    {
                        GetPrimaryKeyName(OperationRootNode, ObjectName, out QueryIDName);
                        PrimaryKeyTable.Add(OperationRootNode.Name, QueryIDName);
                    }
                    else
                    {
                        QueryIDName = PrimaryKeyTable[OperationRootNode.Name].ToString();
                    }

                    EntityIDNode = OperationXMLDoc.CreateElement(QueryIDName);
                    // The input root must contain the primary key element; if it is missing,
                    // charNode is null and reading InnerText throws.
                    charNode = InputRootNode.SelectSingleNode(QueryIDName);
                    EntityIDNode.InnerText = charNode.InnerText;

                    // For a child ENTITY, the parent link is written as a relation element named
                    // after the relationship, with the parent's ID as its text.
                    if(ObjectName == "ENTITY")
                    {
                        FacetIDNode = OperationXMLDoc.CreateElement(RelationShipName);
                        FacetIDNode.InnerText = TargetEntityID;
                        OperationRootNode.AppendChild(FacetIDNode);

                        ((XmlElement) FacetIDNode).SetAttribute("TYPE", "RELATION");

                        strXMLID = GetTypeDetails("RELATION", "READRELATIONSHIPBYNAME", "RELATIONSHIPNAME", RelationShipName, out strTypeDetailsXML);
                        getTypeRetDoc.LoadXml(strTypeDetailsXML);

                        ContainerTypeNode = getTypeRetDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID");
                        ContainsTypeNode = getTypeRetDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID");

                        // When the container and contains type IDs are equal, the relationship
                        // joins a type to itself, and the link is marked PARENTID='TRUE'.
                        if(ContainerTypeNode.InnerText == ContainsTypeNode.InnerText)
                        {
                            ((XmlElement) FacetIDNode).SetAttribute("PARENTID", "TRUE");
                        }
                    }

                    // The incoming TargetEntityID belongs to the parent. It is kept in
                    // ParentEntityID for the FACET association below before it is replaced by this
                    // record's own ID.
                    ParentEntityID = TargetEntityID;

                    TargetEntityID = EntityIDNode.InnerText;                    
                }
            }

            ChildEntityNodes = InputRootNode.SelectNodes(NodeName);
           
            // This covers the update and top-level paths. On the nested create path the name is
            // already cached, so it is only read back.
            if(PrimaryKeyTable.ContainsKey(OperationRootNode.Name) == false)
            {
                GetPrimaryKeyName(OperationRootNode, ObjectName, out QueryIDName);
                PrimaryKeyTable.Add(OperationRootNode.Name, QueryIDName);
            }
            else
            {
                QueryIDName = PrimaryKeyTable[OperationRootNode.Name].ToString();
            }

            charNode = InputRootNode.SelectSingleNode(QueryIDName);
            // From here on TargetEntityID is this record's own primary key value, used as
            // CONTAINERID for its relation children.
            TargetEntityID = charNode.InnerText;

            // ImportNode with deep=true copies each child and its subtree into the operation
            // document. The relation element added above for an ENTITY stays first.
            foreach(XmlNode ChildNode in ChildEntityNodes)
            {
                OperationRootNode.AppendChild(OperationXMLDoc.ImportNode(ChildNode, true));
            }

            InputXML = OperationXMLDoc.OuterXml;

            //Make a queue call for updating target entity
            strXMLID = GetOperationXML(ref InputXML, IsModified, ObjectName, null);
            // GetOperationXML has replaced InputXML with the whole queue XML. Only its
            // INPUTXML/OPERATION elements are kept, so the queue wrapper is not repeated in
            // ReturnXML.
            InputXMLDoc = new XmlDocument();
            InputXMLDoc.LoadXml(InputXML);
            OperationNodes = InputXMLDoc.SelectNodes("INPUTXML/OPERATION");
            foreach(XmlNode OperationNode in OperationNodes)
            {
                ReturnXmlSB.Append(OperationNode.OuterXml);
            }
     
            // A newly created facet (not modified) is linked to its parent here. An ENTITY
            // container gets an ENTITYFACETASSOCIATION with a new association ID; any other
            // container gets an ASSEMBLY record with a new assembly ID, linked through
            // ASSOCIATEINSTANCE.
            if(ObjectName == "FACET")
            {
                if(!IsModified)
                {
                    // If its a modified and if its a facet, it means that user is updating the facets i.e. modifying an association. 
                    // We don't want to update corresp. entity.
                    strXMLID = GetTypeDetails("RELATION", "READRELATIONSHIPBYNAME", "RELATIONSHIPNAME", RelationShipName, out strTypeDetailsXML);
                    // A null result from GetTypeDetails means success here. On a non-null result
                    // no association is built, and the value stays in strXMLID unless a later
                    // lookup overwrites it.
                    if(strXMLID == null)
                    {
                        FacetOperationXMLDoc = new XmlDocument();
                        getTypeRetDoc.LoadXml(strTypeDetailsXML);

                        RelationshipTypeIDNode = getTypeRetDoc.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPEID");
                        ContainerTypeNode = getTypeRetDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPE");
                        ContainerTypeIDNode = getTypeRetDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID");
                        ContainsTypeNode = getTypeRetDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPE");
                        ContainsTypeIDNode = getTypeRetDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID");
                   
                        if(ContainerTypeNode.InnerText == "ENTITY")
                        {
                            AssociationNode = FacetOperationXMLDoc.CreateElement("ENTITYFACETASSOCIATION");
                            FacetOperationXMLDoc.AppendChild(AssociationNode);
                            AssociationIDNode = FacetOperationXMLDoc.CreateElement("ASSOCIATIONID");
                            // UniqueID.Read fills the ulong by reference with a new ID for the
                            // association record.
                            UniqueID.Read(ref NumSpecifiedWelbeZa);
                            AssociationIDNode.InnerText = NumSpecifiedWelbeZa.ToString();
                            FacetIDNode = FacetOperationXMLDoc.CreateElement("FACETID");
                            FacetIDNode.InnerText = TargetEntityID;
                            ContainsIDNode = FacetOperationXMLDoc.CreateElement("FACETTYPEID");
                            ContainsIDNode.InnerText = ContainsTypeIDNode.InnerText;
                            EntityIDNode = FacetOperationXMLDoc.CreateElement("ENTITYID");
                            EntityIDNode.InnerText = ParentEntityID;
                            EntityTypeIDNode = FacetOperationXMLDoc.CreateElement("ENTITYTYPEID");
                            EntityTypeIDNode.InnerText = ContainerTypeIDNode.InnerText;
                            RelationshipNameNode = FacetOperationXMLDoc.CreateElement("RELATIONSHIPNAME");
                            RelationshipNameNode.InnerText = RelationShipName;

                            AssociationNode.AppendChild(FacetIDNode);
                            AssociationNode.AppendChild(ContainsIDNode);
                            AssociationNode.AppendChild(EntityIDNode);
                            AssociationNode.AppendChild(EntityTypeIDNode);
                            // The RELATIONSHIPTYPEID node belongs to the type-details document. It
                            // must go through ImportNode, because an XmlNode cannot be appended to
                            // a different XmlDocument.
                            AssociationNode.AppendChild(FacetOperationXMLDoc.ImportNode(RelationshipTypeIDNode, true));
                            AssociationNode.AppendChild(RelationshipNameNode);
                            AssociationNode.AppendChild(AssociationIDNode);

                            // The association is queued under the RELATION object with an explicit
                            // method name, so the create/update choice in GetOperationXML does not
                            // apply.
                            InputXML = FacetOperationXMLDoc.OuterXml;
                            strXMLID = GetOperationXML(ref InputXML, IsModified, "RELATION", "ASSOCIATEENTITYFACET");
                            InputXMLDoc = new XmlDocument();
                            InputXMLDoc.LoadXml(InputXML);
                            OperationNodes = InputXMLDoc.SelectNodes("INPUTXML/OPERATION");
                            foreach(XmlNode OperationNode in OperationNodes)
                            {
                                ReturnXmlSB.Append(OperationNode.OuterXml);
                            }
                        }
                        else
                        {
                            //Related to List/Lookups -  Related to create instance
                            AssociationNode = FacetOperationXMLDoc.CreateElement("ASSEMBLY");
                            FacetOperationXMLDoc.AppendChild(AssociationNode);
                            AssociationIDNode = FacetOperationXMLDoc.CreateElement("ASSEMBLYID");
                            // The ASSEMBLY record links ParentEntityID as container to this record
                            // as contains, and records ObjectName as TYPE.
                            UniqueID.Read(ref NumSepcifiedXMLID);
                            AssociationIDNode.InnerText = NumSepcifiedXMLID.ToString();
                            AssociationNode.AppendChild(AssociationIDNode);
                            ContainerIDNode = FacetOperationXMLDoc.CreateElement("CONTAINERID");
                            ContainerIDNode.InnerText = ParentEntityID;
                            AssociationNode.AppendChild(ContainerIDNode);
                            AssemblyContainerTypeIDNode = FacetOperationXMLDoc.CreateElement("CONTAINERTYPEID");
                            AssemblyContainerTypeIDNode.InnerText = ContainerTypeIDNode.InnerText;
                            AssociationNode.AppendChild(AssemblyContainerTypeIDNode);
                            ContainsIDNode = FacetOperationXMLDoc.CreateElement("CONTAINSID");
                            ContainsIDNode.InnerText = TargetEntityID;
                            AssociationNode.AppendChild(ContainsIDNode);
                            AssemblyContainsTypeIDNode = FacetOperationXMLDoc.CreateElement("CONTAINSTYPEID");
                            AssemblyContainsTypeIDNode.InnerText = ContainsTypeIDNode.InnerText;
                            AssociationNode.AppendChild(AssemblyContainsTypeIDNode);
                            EntityTypeIDNode = FacetOperationXMLDoc.CreateElement("TYPE");
                            EntityTypeIDNode.InnerText = ObjectName;
                            AssociationNode.AppendChild(EntityTypeIDNode);
                            AssociationNode.AppendChild(FacetOperationXMLDoc.ImportNode(getTypeRetDoc.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPE"), true));
                            AssociationNode.AppendChild(FacetOperationXMLDoc.ImportNode(RelationshipTypeIDNode, true));
                            RelationshipNameNode = FacetOperationXMLDoc.CreateElement("RELATIONSHIPNAME");
                            RelationshipNameNode.InnerText = RelationShipName;
                            AssociationNode.AppendChild(RelationshipNameNode);

                            InputXML = FacetOperationXMLDoc.OuterXml;
                            strXMLID = GetOperationXML(ref InputXML, IsModified, "RELATION", "ASSOCIATEINSTANCE");
                            InputXMLDoc = new XmlDocument();
                            InputXMLDoc.LoadXml(InputXML);
                            OperationNodes = InputXMLDoc.SelectNodes("INPUTXML/OPERATION");
                            foreach(XmlNode OperationNode in OperationNodes)
                            {
                                ReturnXmlSB.Append(OperationNode.OuterXml);
                            }
                        }
                    }
                }
            }

            // Since operation is now done through queue call, all return XMLs will be
            // sent along with parent. No more response will be returned if required for disassociate.
            ReturnXML = ReturnXML + ReturnXmlSB.ToString();
            // Disassociation code needed only for Entity - only entity have special delete
            // Delete on Checklist type won't result in check list being deleted

            NodeName = "child::node()[(@TYPE='RELATION')]";
            // Only the relation children skipped by the copy above are selected now. Each one
            // becomes a disassociation, a link to an existing instance by ID, or nested records
            // that are created or updated recursively.
            RelationshipTypes = InputRootNode.SelectNodes(NodeName);
            foreach(XmlNode RelationshipType in RelationshipTypes)
            {
                // Only the presence of DISASSOCIATE matters. It queues DISASSOCIATEINSTANCEEX with
                // this record as container, the element text as contained ID and the element name
                // as relationship name.
                if(RelationshipType.Attributes.GetNamedItem("DISASSOCIATE") != null)
                {
                    OMImportObj = new Welbeza.Framework.OMInterface(UserID, CurrentLanguage, TenantName);
                    // Each disassociation builds its own queue, so every DISASSOCIATE element
                    // yields its own OPERATION text appended to ReturnXML.
                    OperationQueueObj = new Welbeza.Services.Engines.OperationQueue(false);
                    OperationObj = new Welbeza.Services.Engines.Operation("RELATION", "DISASSOCIATEINSTANCEEX");
                    QueryInputXMLSB = new StringBuilder();

                    OperationObj.AddParameter("CONTAINERID", TargetEntityID);
                    OperationObj.AddParameter("CONTAINSID", RelationshipType.InnerText);
                    OperationObj.AddParameter("RELATIONSHIPNAME", RelationshipType.Name);

                    OperationQueueObj.AddOperation(OperationObj);
                    DASIdQueueXML = OperationQueueObj.Xml;
                    // OperationXMLDoc is reused as scratch space; its earlier content was already
                    // serialized above, and LoadXml replaces it.
                    OperationXMLDoc.LoadXml(DASIdQueueXML);

                    OperationNodes = OperationXMLDoc.SelectNodes("INPUTXML/OPERATION");
                    foreach(XmlNode OperationNode in OperationNodes)
                    {
                        QueryInputXMLSB.Append(OperationNode.OuterXml);
                    }

                    ReturnXML = ReturnXML + QueryInputXMLSB.ToString();
                }
                else if(RelationshipType.HasChildNodes && RelationshipType.FirstChild.NodeType != XmlNodeType.Element)
                {
                    //gettype and get the types
                    strXMLID = GetTypeDetails("RELATION", "READRELATIONSHIPBYNAME", "RELATIONSHIPNAME", RelationshipType.Name, out strTypeDetailsXML);
                    if(strXMLID == null)
                    {
                        FacetOperationXMLDoc = new XmlDocument();
                        getTypeRetDoc.LoadXml(strTypeDetailsXML);

                        RelationshipTypeIDNode = getTypeRetDoc.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPEID");
                        ContainerTypeNode = getTypeRetDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPE");
                        ContainerTypeIDNode = getTypeRetDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID");
                        ContainsTypeNode = getTypeRetDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPE");
                        ContainsTypeIDNode = getTypeRetDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID");
                        RelationshipTypeNode = getTypeRetDoc.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPE");

                       
                        AssociationNode = FacetOperationXMLDoc.CreateElement("ASSEMBLY");
                        FacetOperationXMLDoc.AppendChild(AssociationNode);
                        AssociationIDNode = FacetOperationXMLDoc.CreateElement("ASSEMBLYID");
                        // A fresh ASSEMBLYID is drawn for every linked instance, overwriting
                        // NumSepcifiedXMLID each time.
                        UniqueID.Read(ref NumSepcifiedXMLID);
                        AssociationIDNode.InnerText = NumSepcifiedXMLID.ToString();
                        AssociationNode.AppendChild(AssociationIDNode);
                        ContainerIDNode = FacetOperationXMLDoc.CreateElement("CONTAINERID");
                        ContainerIDNode.InnerText = TargetEntityID;
                        AssociationNode.AppendChild(ContainerIDNode);
                        AssemblyContainerTypeIDNode = FacetOperationXMLDoc.CreateElement("CONTAINERTYPEID");
                        AssemblyContainerTypeIDNode.InnerText = ContainerTypeIDNode.InnerText;
                        AssociationNode.AppendChild(AssemblyContainerTypeIDNode);
                        ContainsIDNode = FacetOperationXMLDoc.CreateElement("CONTAINSID");
                        ContainsIDNode.InnerText = RelationshipType.InnerText;
                        AssociationNode.AppendChild(ContainsIDNode);
                        AssemblyContainsTypeIDNode = FacetOperationXMLDoc.CreateElement("CONTAINSTYPEID");
                        AssemblyContainsTypeIDNode.InnerText = ContainsTypeIDNode.InnerText;
                        AssociationNode.AppendChild(AssemblyContainsTypeIDNode);
                        EntityTypeIDNode = FacetOperationXMLDoc.CreateElement("TYPE");
                        // TYPE is fixed to ENTITY here, whereas the FACET path above writes
                        // ObjectName.
                        EntityTypeIDNode.InnerText = "ENTITY";
                        AssociationNode.AppendChild(EntityTypeIDNode);
                        ContainerTypeIDNode = FacetOperationXMLDoc.CreateElement("RELATIONSHIPTYPE");
                        ContainerTypeIDNode.InnerText = RelationshipTypeNode.InnerText;
                        AssociationNode.AppendChild(ContainerTypeIDNode);
                        ContainerTypeIDNode = FacetOperationXMLDoc.CreateElement("RELATIONSHIPTYPEID");
                        ContainerTypeIDNode.InnerText = RelationshipTypeIDNode.InnerText;
                        AssociationNode.AppendChild(ContainerTypeIDNode);
                        ContainerTypeIDNode = FacetOperationXMLDoc.CreateElement("RELATIONSHIPNAME");
                        ContainerTypeIDNode.InnerText = RelationshipType.Name;
                        AssociationNode.AppendChild(ContainerTypeIDNode);

                        InputXML = FacetOperationXMLDoc.OuterXml;
                        strXMLID = GetOperationXML(ref InputXML, IsModified, "RELATION", "ASSOCIATEINSTANCE");
                        InputXMLDoc = new XmlDocument();
                        InputXMLDoc.LoadXml(InputXML);
                        QueryInputXMLSB = new StringBuilder();
                        OperationNodes = InputXMLDoc.SelectNodes("INPUTXML/OPERATION");
                        foreach(XmlNode OperationNode in OperationNodes)
                        {
                            QueryInputXMLSB.Append(OperationNode.OuterXml);
                        }

                        ReturnXML = ReturnXML + QueryInputXMLSB.ToString();
                        QueryInputXMLSB = null;
                    }
                }
                else
                {
                    // The remaining relation elements hold nested records. Each child element is
                    // compared with the relationship's contains type name first and its container
                    // type name second, and the side that matches sets the ObjectName of the
                    // recursive call. A child that matches neither is skipped.
                    ChildEntityNodes = RelationshipType.ChildNodes;
                    /*
                     * Get Query Type to determine if data is a Facet or a Entity
                     */
                    foreach(XmlNode ChildEntityNode in ChildEntityNodes)
                    {
                        // Relationship type details are cached per relationship name in
                        // TempHashTable, which lives only for this call, so siblings under one
                        // relation share a single GetTypeDetails lookup.
                        if(TempHashTable.ContainsKey(RelationshipType.Name))
                        {
                            TempQueryTypeRetDoc.LoadXml(TempHashTable[RelationshipType.Name].ToString());
                        }
                        else
                        {
                            strXMLID = GetTypeDetails("RELATION", "READRELATIONSHIPBYNAME", "RELATIONSHIPNAME", RelationshipType.Name, out strTypeDetailsXML);
                            TempHashTable.Add(RelationshipType.Name, strTypeDetailsXML);
                            TempQueryTypeRetDoc.LoadXml(strTypeDetailsXML);
                        }

                        ContainerTypeNode = TempQueryTypeRetDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPE");
                        ContainerTypeIDNode = TempQueryTypeRetDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID");
                        ContainsTypeNode = TempQueryTypeRetDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPE");
                        ContainsTypeIDNode = TempQueryTypeRetDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID");
                  
                        // The contains type decides whether the type record is read as ENTITYTYPE
                        // by ENTITYTYPEID or as FACETTYPE by FACETTYPEID.
                        TypeNameNode = ContainsTypeNode.InnerText == "ENTITY" ? TypeNameNode = OperationXMLDoc.CreateElement("ENTITYTYPE") : TypeNameNode = OperationXMLDoc.CreateElement("FACETTYPE");
                        QueryIDName = TypeNameNode.Name == "ENTITYTYPE" ? QueryIDName = "ENTITYTYPEID" : QueryIDName = "FACETTYPEID";
                  
                        strXMLID = GetTypeDetails(TypeNameNode.Name, "READBYID", QueryIDName, ContainsTypeIDNode.InnerText, out TypeSearchID);
                        // A non-null result is returned at once, leaving ReturnXML as it stands.
                        if(strXMLID != null)
                        {
                            return strXMLID;
                        }

                        QueryTypeRetDoc.LoadXml(TypeSearchID);
                        TypeName = QueryTypeRetDoc.SelectSingleNode("TYPE/TYPENAME");
                        // Example: a child named INVOICELINE under a relationship whose contains
                        // type is named INVOICELINE recurses with the contains kind. If only the
                        // container type has that name, it recurses with the container kind.
                        if(TypeName.InnerText == ChildEntityNode.Name)
                        {
                            // Create Entity/Facet
                            strXMLID = UpdateEntity(TargetEntityID, RelationshipType.Name, ContainsTypeNode.InnerText, ChildEntityNode.OuterXml, ObjectTypeName, PrimaryKeyTable, ref ReturnXML);
                            // A failing nested call has already set ReturnXML to null through the
                            // ref parameter, so its value is just passed up.
                            if(strXMLID != null)
                            {
                                return strXMLID;
                            }
                        }
                        else
                        {
                            // When the child does not match the contains type, the container type
                            // of the same relationship is read and compared instead.
                            strXMLID = GetTypeDetails(ContainerTypeNode.InnerText == "ENTITY" ? "ENTITYTYPE" : "FACETTYPE", "READBYID", ContainerTypeNode.InnerText == "ENTITY" ? "ENTITYTYPEID" : "FACETTYPEID", ContainerTypeIDNode.InnerText, out TypeSearchID);
                            if(strXMLID != null)
                            {
                                return strXMLID;
                            }

                            QueryTypeRetDoc.LoadXml(TypeSearchID);
                            TypeName = QueryTypeRetDoc.SelectSingleNode("TYPE/TYPENAME");
                            if(TypeName.InnerText == ChildEntityNode.Name)
                            {
                                strXMLID = UpdateEntity(TargetEntityID, RelationshipType.Name, ContainerTypeNode.InnerText, ChildEntityNode.OuterXml, ObjectTypeName, PrimaryKeyTable, ref ReturnXML);
                                if(strXMLID != null)
                                {
                                    return strXMLID;
                                }
                            }
                        }
                    }
                }
            }

            // This is reached when the loop ends with a value left in strXMLID, for example from a
            // failed relationship lookup. The caller then receives null in ReturnXML instead of a
            // partial operation list.
            if(strXMLID != null)
            {
                ReturnXML = null;
            }

            return strXMLID;
        }

        /// <summary>
        /// Wraps InputXML as the INPUTXML parameter of a single operation in a new OperationQueue
        /// and writes the queue's Xml back through the ref parameter. The returned ObjectContent
        /// stays null, so the real output travels through InputXML.
        /// </summary>
        private string GetOperationXML(ref string InputXML, bool UpdateFlag, string ObjectName, string MethodName)
        {
            Welbeza.Services.Engines.OperationQueue OperationQueueObj = null;
            Welbeza.Services.Engines.Operation OperationObj = null;
            string ObjectContent = null;
            string OperationXML = null;

            XmlDocument OperationXMLDoc = null;

            OperationXMLDoc = new XmlDocument();

            Welbeza.Framework.OMInterface OMImportObj = new Welbeza.Framework.OMInterface(UserID, CurrentLanguage, TenantName);
            OperationQueueObj = new Welbeza.Services.Engines.OperationQueue(false);

            // When MethodName is null, ENTITY maps to UPDATEDATA or CREATEDATA and any other
            // object to UPDATE or CREATE. Example: UpdateFlag false with FACET gives CREATE, while
            // an explicit ASSOCIATEINSTANCE skips this choice.
            if(MethodName == null)
            {
                if(UpdateFlag)
                {
                    MethodName = ObjectName == "ENTITY" ? MethodName = "UPDATEDATA" : MethodName = "UPDATE";
                }
                else
                {
                    MethodName = ObjectName == "ENTITY" ? MethodName = "CREATEDATA" : MethodName = "CREATE";
                }
            }

            OperationObj = new Welbeza.Services.Engines.Operation(ObjectName, MethodName);
            OperationObj.AddParameter("INPUTXML", InputXML);

            OperationQueueObj.AddOperation(OperationObj);
            // InputXML now holds the whole queue document; callers extract its INPUTXML/OPERATION
            // children.
            OperationXML = OperationQueueObj.Xml;
            InputXML = OperationXML;
            //Dealloc
            OperationQueueObj = null;
            OperationObj= null;
            OperationXMLDoc = null;
            OperationXMLDoc = null;
            return ObjectContent;
        }

        /// <summary>
        /// Returns activity IDs in breadth-first order from the ACTIVITY whose STARTACTIVITY text
        /// is exactly 'True', following each TRANSITION from FROMACTIVITY to TOACTIVITY. It returns
        /// null without PROCESS_ACTIVITY and an empty array without a start activity. Without
        /// PROCESS_TRANSITION it returns just the start ID.
        /// </summary>
        private string[] GetActivitySequence(XPathNavigator ProcessNavigator)
        {
            XPathNavigator ProcessActivitiesNav = null;
            XPathNavigator ProcessTransitionsNav = null;
            XPathNavigator ActivitiesNav = null;
            XPathNavigator TransitionsNav = null;

            XPathNodeIterator ProcessTransitionIterator = null;

            string ActivityID = null;
            string ToActivityID = null;

            // ActivitySequenceQueue serves both as the visited set and as the final order;
            // TempQueue holds activities waiting to be expanded.
            Queue ActivitySequenceQueue = null;
            Queue TempQueue = null;
            Queue NthLevelActivityCheckerQueue = null;
            
            string[] ActivitySequenceStr = null;

            ActivitySequenceQueue = new Queue();
            NthLevelActivityCheckerQueue = new Queue();
            TempQueue = new Queue();

            ProcessActivitiesNav = ProcessNavigator.SelectSingleNode("PROCESS_ACTIVITY");
            ProcessTransitionsNav = ProcessNavigator.SelectSingleNode("PROCESS_TRANSITION");

            if(ProcessActivitiesNav != null)
            {
                ActivitiesNav = ProcessActivitiesNav.SelectSingleNode("ACTIVITY[STARTACTIVITY/text()='True']"); // Do not use Child::ACTIVITY, since it does not select nested xml
                if(ActivitiesNav != null)
                {
                    // The start activity must have an ACTIVITYID child, or reading .Value throws
                    // NullReferenceException.
                    ActivityID = ActivitiesNav.SelectSingleNode("ACTIVITYID").Value;

                    ActivitySequenceQueue.Enqueue(ActivityID);

                    if(ProcessTransitionsNav != null)
                    {
                        ProcessTransitionIterator = ProcessTransitionsNav.Select("TRANSITION[FROMACTIVITY/ACTIVITYID='" + ActivityID + "']");
                        while(ProcessTransitionIterator.MoveNext())
                        {
                            TransitionsNav = ProcessTransitionIterator.Current;
                            // Every matching transition needs TOACTIVITY/ACTIVITYID, or reading
                            // .Value throws.
                            ToActivityID = TransitionsNav.SelectSingleNode("TOACTIVITY/ACTIVITYID").Value;
                            TempQueue.Enqueue(ToActivityID);
                        }

                        // An ID may be queued several times when several transitions reach it. The
                        // Contains check expands it only on its first dequeue, which also ends
                        // cycles. Example: A→B, A→C, B→C and C→A yield A, B, C.
                        if(TempQueue.Count > 0)
                        {
                            while(TempQueue.Count > 0)
                            {
                                ActivityID = (string) TempQueue.Dequeue();
                                if(!ActivitySequenceQueue.Contains(ActivityID))
                                {
                                    ActivitySequenceQueue.Enqueue(ActivityID);
                                    ProcessTransitionIterator = ProcessTransitionsNav.Select("TRANSITION[FROMACTIVITY/ACTIVITYID='" + ActivityID + "']");
                                    if(ProcessTransitionIterator.Count > 0)
                                    {
                                        while(ProcessTransitionIterator.MoveNext())
                                        {
                                            TransitionsNav = ProcessTransitionIterator.Current;
                                            ToActivityID = TransitionsNav.SelectSingleNode("TOACTIVITY/ACTIVITYID").Value;
                                            TempQueue.Enqueue(ToActivityID);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                StringBuilder ActivitySequenceSB = null;

                ActivitySequenceSB = new StringBuilder();

                int ActivitySequenceCount = ActivitySequenceQueue.Count;
                // The shallow clone is copied into an array of the same size, keeping enqueue
                // order, which is the visit order.
                NthLevelActivityCheckerQueue = (Queue) ActivitySequenceQueue.Clone();
                ActivitySequenceStr = new string[ActivitySequenceCount];
                NthLevelActivityCheckerQueue.CopyTo(ActivitySequenceStr, 0);
                             
                return ActivitySequenceStr;
            }
            else
            {
                return null;
            }
        }
    }
}

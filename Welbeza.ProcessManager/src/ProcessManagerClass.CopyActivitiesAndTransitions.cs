/*
 * Builds the XML for a copy of a workflow process. Each activity and transition is cloned under a
 * fresh ID, user-supplied field values are laid over it, and each related record is either copied
 * in full under a new key or referenced only by its key, as the ASSOCIATION schema's Operation
 * attribute says. CopyProcessActivitiesAndTransitions drives the activity pass and hands each
 * performer-type block to CopyAssociatedResource. Once every activity has a new ID, it passes the
 * old-to-new ID map to CopyTransitions, so transition text that names an old activity points to
 * its copy. GetXMLForCopyProcess applies the same overlay-and-rekey steps recursively to one
 * relation and its facet relations. Errors come back as a serialized ALError string and the
 * generated XML through an out parameter; several steps edit the parsed documents in place, so the
 * order of the passes matters.
 */
using System;
using System.Xml;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass
    {
        /// <summary>
        /// Produces copy XML for one relation. It finds the first element under WFProcessNode named
        /// like RelationShipNode, and each child of that element yields one wrapper element named
        /// after it. The wrapper holds either a rekeyed full copy of the record or, for an
        /// ASSOCIATION operation, only its primary-key text. Edits to the records are made directly
        /// on nodes of WFProcessNode's tree. When PrimaryKey or Operation is missing it returns a
        /// serialized ALError; otherwise it returns what the last nested facet call returned, or
        /// null when no nested call ran.
        /// </summary>
        private string GetXMLForCopyProcess(XmlNode RelationShipNode, XmlNode WFProcessNode,XmlNode Root_InputXML,bool CopyAttachment, out string XML_CopyProcess)
        {
            string str_ReturnXML = null;
            XmlNode WF_ProcessNode = null;
            XmlNode Temp_Node = null;
            XmlNode Temp_Node1 = null;
            XmlNode node_ActID = null;
            XmlNode Temp_Attachments = null;
            XmlNodeList Input_RelationNodes;
            XmlNodeList nl_RelationshipNodes;
            string str_ActivityXpath = null;
            StringBuilder sb_FinalActivityXML = null;
            StringBuilder sb_ActivityXpath = null;
            string str_PrimaryKey = null;
            string str_Operation = null;
            bool bool_InputXMLExists = false;
            ALError Err = null;
            string str_AssociatedResourceXML = null;
            sb_FinalActivityXML = new StringBuilder(500);
            sb_ActivityXpath = new StringBuilder(50);
            // Overrides count as present only when Root_InputXML has child nodes, so an empty
            // input element behaves the same as a null one.
            if (Root_InputXML != null)
            {
                if (Root_InputXML.HasChildNodes == true)
                {
                    bool_InputXMLExists = true;
                }
            }
            //get the primary key
            if (((XmlElement)RelationShipNode).HasAttribute("PrimaryKey") == true)
            {
                // The PrimaryKey attribute names the child element that holds each record's key.
                // For example, PrimaryKey='ITEMID' makes each record's ITEMID child the value that
                // is regenerated or emitted below. The cast assumes RelationShipNode is an
                // element.
                str_PrimaryKey = ((XmlElement)RelationShipNode).GetAttribute("PrimaryKey");
            }
            else
            {
                // A missing key aborts before anything is appended. The out XML is null rather
                // than empty, and the offending schema node is carried in the error.
                Err = new ALError(ErrorCodes.AttributeNotFound,
                                   "Primary key not found.",
                                   ErrorObjectType.API,
                                   "Entity", ErrorType.Application, null, RelationShipNode.OuterXml);
                str_ReturnXML = Err.Serialize();
                XML_CopyProcess = null;
                return str_ReturnXML;
            }

            //get the operation
            if (((XmlElement)RelationShipNode).HasAttribute("Operation") == true)
            {
                // Only the value ASSOCIATION, compared without regard to case, means
                // reference-by-key. Any other value, including an empty one, leads to a full copy
                // of each record.
                str_Operation = ((XmlElement)RelationShipNode).GetAttribute("Operation");
            }
            else
            {
                Err = new ALError(ErrorCodes.AttributeNotFound,
                                   "Operation not found for the current relationship.",
                                   ErrorObjectType.API,
                                   "Entity", ErrorType.Application, null, RelationShipNode.OuterXml);
                str_ReturnXML = Err.Serialize();
                XML_CopyProcess = null;
                return str_ReturnXML;
            }

            //append the Node name as the parent
            //first get the xpath for the Process in the WF process
            str_ActivityXpath = null;
            sb_ActivityXpath.Remove(0, sb_ActivityXpath.Length);
            // The descendant axis matches at any depth, and SelectSingleNode keeps only the first
            // match in document order. If two elements share the relation name, only the first
            // one's records are copied. With no match the out XML is an empty string and the
            // method returns null.
            sb_ActivityXpath.AppendFormat("descendant::{0}", RelationShipNode.Name);
            WF_ProcessNode = WFProcessNode.SelectSingleNode(sb_ActivityXpath.ToString());
            if (WF_ProcessNode != null)
            {
                //Go through the child nodes based on the Process Activities
                Input_RelationNodes = WF_ProcessNode.ChildNodes;
                if (Input_RelationNodes.Count > 0)
                {
                    // Each child of the matched element is treated as one related record and
                    // produces exactly one wrapper element in the output.
                    foreach (XmlNode Input_RelationNode in Input_RelationNodes)
                    {
                        //only process if the operation defined is not to associate
                        if (str_Operation.ToUpper() != "ASSOCIATION")
                        {
                            if (bool_InputXMLExists == true)
                            {
                                // Input values for this relation are read from the first child of
                                // the same-named element in the input. That single sample record
                                // is laid over every copied record, so all copies receive the same
                                // overridden field values.
                                Temp_Node = Root_InputXML.SelectSingleNode("descendant::" + RelationShipNode.Name);
                                if (Temp_Node != null)
                                {
                                    // The input relation element must have a first child, because
                                    // its children are the fields to copy across.
                                    nl_RelationshipNodes = Temp_Node.FirstChild.ChildNodes;
                                    foreach (XmlNode node_Rs in nl_RelationshipNodes)
                                    {
                                        //perform the replacements for the values entered by the user
                                        if (node_Rs.Name.ToUpper() != str_PrimaryKey.ToUpper() && node_Rs.Name.ToUpper() != "FILESYSTEM")
                                        {
                                            // Field names are upper-cased before the lookup, so
                                            // each overriding field is expected to exist on the
                                            // record under its upper-case name. The primary key
                                            // and FILESYSTEM are skipped, so input can never
                                            // overwrite the new key or the attachments.
                                            sb_ActivityXpath.Remove(0, sb_ActivityXpath.Length);
                                            sb_ActivityXpath.Append(node_Rs.Name.ToUpper());
                                            Temp_Node1 = Input_RelationNode.SelectSingleNode(sb_ActivityXpath.ToString());
                                            // Fields carrying nested markup are copied with
                                            // InnerXml to keep their structure; plain fields are
                                            // copied as text with InnerText.
                                            if (node_Rs.HasChildNodes == true)
                                            {
                                                Temp_Node1.InnerXml = node_Rs.InnerXml;
                                            }
                                            else
                                            {
                                                Temp_Node1.InnerText = node_Rs.InnerText;
                                            }
                                        }
                                    }
                                }
                            }
                            //Set the Process id of the latest XML
                            node_ActID = Input_RelationNode.SelectSingleNode(str_PrimaryKey);
                            // The key element gets a value from GetUniqueId so the copy cannot
                            // collide with the source record. A record that lacks the key element
                            // is copied without one.
                            if (node_ActID != null)
                            {
                                node_ActID.InnerText = GetUniqueId();

                            }
                            // check if the copyAttachment is false. then remove the filesystem node.
                            Temp_Attachments = Input_RelationNode.SelectSingleNode("FILESYSTEM");

                            // When attachments are not copied, FILESYSTEM is dropped outright.
                            // When they are copied, an empty FILESYSTEM element is still dropped,
                            // so only attachment lists with content travel with the copy.
                            if (CopyAttachment == false)
                            {
                                if (Temp_Attachments != null)
                                {
                                    Input_RelationNode.RemoveChild(Temp_Attachments);

                                }
                            }
                            else if (Temp_Attachments != null && Temp_Attachments.HasChildNodes == false)
                            {
                                //Remove the node because it does not have any children to copy
                                Input_RelationNode.RemoveChild(Temp_Attachments);
                            }
                            str_ActivityXpath = null;
                            //Get the cumulative relationships of the Behavior, etc
                            str_ActivityXpath = "child::node()[(@Type='RELATION') and (@IsFacet = 'True')]";
                            // Facet relations are the schema node's direct children marked
                            // Type='RELATION' and IsFacet='True'. Their data is nested inside the
                            // record's own element rather than emitted beside it.
                            nl_RelationshipNodes = RelationShipNode.SelectNodes(str_ActivityXpath);
                            if (nl_RelationshipNodes.Count > 0)
                            {
                                sb_FinalActivityXML.Append("<" + WF_ProcessNode.Name + " TYPE='RELATION'>");
                                // A deep clone is stripped of its facet children, so the live
                                // record under WFProcessNode keeps them. The facet data is then
                                // replaced by the output of the nested calls.
                                Temp_Node = Input_RelationNode.CloneNode(true);
                                foreach (XmlNode node_Rs in nl_RelationshipNodes)
                                {
                                    Temp_Node1 = Temp_Node.SelectSingleNode(node_Rs.Name);
                                    if (Temp_Node1 != null)
                                    {
                                        Temp_Node.RemoveChild(Temp_Node1);
                                    }
                                }
                                // The shape built here is <PARENT TYPE='RELATION'><RECORD>plain
                                // fields, then nested facet XML</RECORD></PARENT>. PARENT is the
                                // matched element's name and RECORD is the record's name.
                                sb_FinalActivityXML.Append("<" + Temp_Node.Name + ">");
                                sb_FinalActivityXML.Append(Temp_Node.InnerXml);
                                foreach (XmlNode node_Rs in nl_RelationshipNodes)
                                {
                                    // The nested call searches the whole WFProcessNode for the
                                    // facet name, not only this record. str_ReturnXML is
                                    // overwritten by each call, so only the last facet's result
                                    // survives. A facet's XML is appended only when its call
                                    // returned no error and produced text.
                                    str_ReturnXML = GetXMLForCopyProcess(node_Rs, WFProcessNode, Root_InputXML, CopyAttachment,out str_AssociatedResourceXML);

                                    if (string.IsNullOrEmpty(str_ReturnXML) && !string.IsNullOrEmpty(str_AssociatedResourceXML))
                                    {
                                        sb_FinalActivityXML.Append(str_AssociatedResourceXML);
                                    }
                                }
                                sb_FinalActivityXML.Append("</" + Temp_Node.Name + ">");

                            }
                            else
                            {
                                // Without facets, the record's OuterXml goes in whole, including
                                // its own tag, rather than being rebuilt from its inner fields.
                                sb_FinalActivityXML.Append("<" + WF_ProcessNode.Name + " TYPE='RELATION'>");
                                sb_FinalActivityXML.Append(Input_RelationNode.OuterXml);
                            }
                            sb_FinalActivityXML.Append("</" + WF_ProcessNode.Name + ">");
                        }
                        else
                        {
                            // For ASSOCIATION the wrapper holds only the existing key text, for
                            // example <PARENT TYPE='RELATION'>42</PARENT>. The record must contain
                            // the key element.
                            sb_FinalActivityXML.Append("<" + WF_ProcessNode.Name + " TYPE='RELATION'>");
                            sb_FinalActivityXML.Append(Input_RelationNode.SelectSingleNode(str_PrimaryKey).InnerText);
                            sb_FinalActivityXML.Append("</" + WF_ProcessNode.Name + ">");
                        }
                    }
                }
            }
            // On success the out value is the concatenated wrappers, or an empty string when
            // nothing matched.
            XML_CopyProcess = sb_FinalActivityXML.ToString();
            return str_ReturnXML;
        }

        /// <summary>
        /// Copy Process Activities and Associated Resources are called from this method.
        /// </summary>
        /// <param name="CurrentProcessXML"></param>
        /// <param name="AssociationXML"></param>
        /// <param name="InputXML"></param>
        /// <param name="CopyAttachments"></param>
        /// <param name="ReturnXML"></param>
        /// <param name="HT_ActDefID"></param>
        /// <returns></returns>
        private string CopyProcessActivitiesAndTransitions(string CurrentProcessXML,
                                                          string AssociationXML,
                                                          string InputXML,
                                                          bool CopyAttachments,
                                                          out string ReturnXML, out Hashtable HT_ActDefID)
        {
            string str_ReturnXML = null;
            XmlDocument myXmlDocument = null;
            XmlDocument Root_XmlDocument = null;
            XmlDocument WF_ProcessDoc = null;
            XmlDocument Input_ActivityXML = null;
            XmlNode RootNode = null;
            XmlNode node_Activity = null;
            XmlNode Process_Transition = null;
            XmlNode Root_Node = null;
            XmlNode RSNode = null;
            XmlNode RS_Node = null;
            XmlNode Temp_Node = null;
            XmlNode node_ActID = null;
            XmlNode tempnode_Resource = null;
            XmlNode tempnode_Container = null;
            XmlNode Temp_Attachments = null;
            XmlNode Input_NewNode = null;
            XmlNodeList InputNewNodes;
            XmlNodeList Input_RelationNodes;
            XmlNodeList nl_RelationshipNodes;
            XmlNodeList allRelationshipNodes;
            string str_ActivityXpath = null;
            StringBuilder sb_FinalActivityXML = null;
            StringBuilder sb_ActivityXpath = null;
            string str_PrimaryKey = null;
            string str_Operation = null;
            bool bool_InputXMLExists = false;
            ALError Err = null;
            ulong newres = 0;
            string str_AssociatedResourceXML = null;
            string str_TransitionXML = null;
            Hashtable Old_New_ActivityID = null;
            // sb_FinalActivityXML collects the whole result: one PROCESS_ACTIVITY block followed
            // by the transition block from CopyTransitions.
            sb_FinalActivityXML = new StringBuilder();
            sb_ActivityXpath = new StringBuilder();
            myXmlDocument = new XmlDocument();
            // Old_New_ActivityID maps each source ACTIVITYID to the ID generated for its copy.
            // CopyTransitions depends on it being complete before it runs.
            Old_New_ActivityID = new Hashtable(); //hashtable that stores old and new activity id of keys 
            // HT_ActDefID goes back to the caller and maps each source ACTIVITYID to its
            // ACTIVITYDEFINITIONID. Only activities that carry
            // ACTIVITY_INFORMATION/ACTIVITYINFORMATION get an entry.
            HT_ActDefID = new Hashtable();
            // CurrentProcessXML is parsed twice. myXmlDocument keeps each activity's relation
            // children and is used for reading related records. The copy in WF_ProcessDoc has
            // those children stripped, so its InnerXml gives plain fields. Edits to one document
            // do not appear in the other.
            myXmlDocument.LoadXml(CurrentProcessXML);
            RootNode = myXmlDocument.DocumentElement;

            //if InputXML exits
            if (string.IsNullOrEmpty(InputXML) == false)
            {
                //create the input properties DOM
                Input_ActivityXML = new XmlDocument();
                Input_ActivityXML.LoadXml(InputXML);
                // Only the first ACTIVITY in InputXML supplies overrides, and the same values are
                // laid over every copied activity.
                Input_NewNode = Input_ActivityXML.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY");
                if (Input_NewNode != null)
                {
                    bool_InputXMLExists = true;
                }
            }

            //For the creation of the reference node.
            WF_ProcessDoc = new XmlDocument();
            WF_ProcessDoc.LoadXml(CurrentProcessXML);
            // The process document's root must be WORKFLOWPROCESS for the per-activity lookups
            // below to find anything.
            Root_Node = WF_ProcessDoc.SelectSingleNode("WORKFLOWPROCESS");

            //Get the associationXML
            Root_XmlDocument = new XmlDocument();
            Root_XmlDocument.LoadXml(AssociationXML);
            // The ASSOCIATION schema's PROCESS_ACTIVITY children marked Type='RELATION' name the
            // activity relations. Their PrimaryKey and Operation attributes decide how each is
            // copied.
            RSNode = Root_XmlDocument.SelectSingleNode("ASSOCIATION");

            //Get the activity nodes from the current process
            nl_RelationshipNodes = RootNode.SelectNodes("PROCESS_ACTIVITY/ACTIVITY");
            // With no activities, ReturnXML is an empty string, transitions are not copied and the
            // method returns null.
            if (nl_RelationshipNodes.Count > 0)
            {
                sb_FinalActivityXML.Append("<PROCESS_ACTIVITY TYPE='RELATION'>");
                foreach (XmlNode RelationShipNode in nl_RelationshipNodes)
                {
                    //Get a reference to the Process so we get access to all the Process
                    str_PrimaryKey = RelationShipNode.SelectSingleNode("ACTIVITYID").InnerText;
                    // The twin of this activity in the stripped document is found by its
                    // ACTIVITYID, spliced into the XPath as a quoted literal. ACTIVITYIDs must be
                    // unique, because Hashtable.Add below throws ArgumentException on a repeated
                    // key.
                    Process_Transition = Root_Node.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID/text() = '" + str_PrimaryKey + "']");

                    if (Process_Transition != null)
                    {
                        node_Activity = Process_Transition.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
                        if (node_Activity != null)
                        { 
                            // Any ACTIVITYINFORMATION present must contain ACTIVITYDEFINITIONID.
                            string str = node_Activity.SelectSingleNode("ACTIVITYDEFINITIONID").InnerText;
                            HT_ActDefID.Add(str_PrimaryKey, str);
                        } 
                        str_ActivityXpath = null;
                        str_ActivityXpath = "PROCESS_ACTIVITY/child::node()[(@Type='RELATION')]";
                        // Every relation element named in the schema, at any nesting level, is
                        // removed from the twin. Its InnerXml then holds only plain fields, and
                        // the relations are rebuilt from RelationShipNode further down.
                        allRelationshipNodes = RSNode.SelectNodes(str_ActivityXpath);
                        if (allRelationshipNodes.Count > 0)
                        {
                            foreach (XmlNode node_Rs in allRelationshipNodes)
                            {
                                tempnode_Resource =
                                    Process_Transition.SelectSingleNode(node_Rs.Name.ToUpper());
                                if (tempnode_Resource != null)
                                {

                                    //Remove the child because this might be null.
                                    Process_Transition.RemoveChild(tempnode_Resource);
                                }
                            }
                        }
                        if (bool_InputXMLExists == true)
                        {
                            str_ActivityXpath = null;
                            str_ActivityXpath = "child::node()[not(@TYPE='RELATION')]";
                            // The input marks relation elements with an upper-case TYPE attribute,
                            // as this code's own output does. Only the other children are treated
                            // as field overrides.
                            InputNewNodes = Input_NewNode.SelectNodes(str_ActivityXpath);
                            if (InputNewNodes.Count > 0)
                            {
                                foreach (XmlNode Input_NewNodes in InputNewNodes)
                                {
                                    //perform the replacements for the values entered by the user
                                    if (Input_NewNodes.Name.ToUpper() != "ACTIVITYID" && Input_NewNodes.Name.ToUpper() != "FILESYSTEM")
                                    {
                                        // ACTIVITYID and FILESYSTEM were skipped above. Each
                                        // remaining override must match an upper-case child of the
                                        // twin, whose content it replaces.
                                        sb_ActivityXpath.Remove(0, sb_ActivityXpath.Length);
                                        sb_ActivityXpath.AppendFormat("{0}", Input_NewNodes.Name.ToUpper());
                                        tempnode_Container = Process_Transition.SelectSingleNode(sb_ActivityXpath.ToString());
                                        if (Input_NewNodes.HasChildNodes == true)
                                        {
                                            tempnode_Container.InnerXml = Input_NewNodes.InnerXml;
                                        }
                                        else
                                        {
                                            tempnode_Container.InnerText = Input_NewNodes.InnerText;
                                        }
                                    }
                                }
                            }
                        }

                        //Generation of the UniqueID for the particular Activity.
                        UniqueID.Read(ref newres);
                        // The new ID comes from UniqueID.Read as a ulong and replaces the twin's
                        // ACTIVITYID, which must exist. For example, source 1001 might become
                        // 5005, and the pair 1001→5005 is recorded next.
                        Process_Transition.SelectSingleNode("ACTIVITYID").InnerText = newres.ToString();
                        Old_New_ActivityID.Add(str_PrimaryKey, newres.ToString());

                        //check if the copyAttachment is false. then remove the filesystem node.
                        Temp_Attachments = Process_Transition.SelectSingleNode("FILESYSTEM");
                        // Attachments follow the same rule as related records: FILESYSTEM is
                        // removed when not copying, and also removed when copying if it has no
                        // children.
                        if (CopyAttachments == false)
                        {
                            if (Temp_Attachments != null)
                            {
                                Process_Transition.RemoveChild(Temp_Attachments);
                            }
                        }
                        else if (Temp_Attachments != null && Temp_Attachments.HasChildNodes == false)
                        {
                            //Remove the node because it does not have any children to copy
                            Process_Transition.RemoveChild(Temp_Attachments);
                        }

                        // Each activity is emitted as <ACTIVITY> holding the twin's plain fields,
                        // then its leaf relations, then its performer-type block.
                        sb_FinalActivityXML.Append("<ACTIVITY>");
                        sb_FinalActivityXML.Append(Process_Transition.InnerXml);
                        str_ActivityXpath = null;
                        // Only relations with no Type='RELATION' children of their own are
                        // selected here. A relation whose schema nests further relations is not
                        // emitted by this loop.
                        str_ActivityXpath = "PROCESS_ACTIVITY/child::node()[(@Type='RELATION') and ((count(child::node()[(@Type='RELATION')])) = 0)]";
                        allRelationshipNodes = RSNode.SelectNodes(str_ActivityXpath);
                        if (allRelationshipNodes.Count > 0)
                        {
                            foreach (XmlNode node_Rs in allRelationshipNodes)
                            {
                                //get the primary key
                                if (((XmlElement)node_Rs).HasAttribute("PrimaryKey") == true)
                                {
                                    // str_PrimaryKey now holds the relation's key element name
                                    // instead of the activity ID. It is set from ACTIVITYID again
                                    // at the start of the next activity.
                                    str_PrimaryKey = ((XmlElement)node_Rs).GetAttribute("PrimaryKey");
                                }
                                else
                                {
                                    // A missing attribute aborts the whole copy. ReturnXML is null
                                    // and everything built so far is discarded; the error carries
                                    // InputXML as context.
                                    Err = new ALError(ErrorCodes.AttributeNotFound,
                                                       "Primary key not found.",
                                                       ErrorObjectType.API,
                                                       "Entity", ErrorType.Application, null, InputXML);
                                    str_ReturnXML = Err.Serialize();
                                    ReturnXML = null;
                                    return str_ReturnXML;
                                }

                                //get the operation
                                if (((XmlElement)node_Rs).HasAttribute("Operation") == true)
                                {
                                    str_Operation = ((XmlElement)node_Rs).GetAttribute("Operation");
                                }
                                else
                                {
                                    Err = new ALError(ErrorCodes.AttributeNotFound,
                                                       "Operation not found for the current relationship.",
                                                       ErrorObjectType.API,
                                                       "Entity", ErrorType.Application, null, InputXML);
                                    str_ReturnXML = Err.Serialize();
                                    ReturnXML = null;
                                    return str_ReturnXML;
                                }

                                //append the Node name as the parent
                                //first get the xpath for the Activity in the WF process
                                str_ActivityXpath = null;
                                sb_ActivityXpath.Remove(0, sb_ActivityXpath.Length);
                                sb_ActivityXpath.AppendFormat("{0}", node_Rs.Name.ToUpper());
                                // Related records are read from RelationShipNode in myXmlDocument,
                                // which still has its relation children, not from the stripped
                                // twin.
                                RS_Node = RelationShipNode.SelectSingleNode(sb_ActivityXpath.ToString());
                                if (RS_Node != null)
                                {
                                    //Go through the child nodes based on the Activities
                                    Input_RelationNodes = RS_Node.ChildNodes;
                                    if (Input_RelationNodes.Count > 0)
                                    {
                                        // Each child of the relation element is one related record
                                        // and yields one wrapper.
                                        foreach (XmlNode Input_RelationNode in Input_RelationNodes)
                                        {
                                            if (str_Operation.ToUpper() != "ASSOCIATION")
                                            {
                                                if (bool_InputXMLExists == true)
                                                {
                                                    // The input's same-named relation supplies values
                                                    // from its first child only, so every copied record
                                                    // of this relation receives the same overrides.
                                                    Temp_Node = Input_NewNode.SelectSingleNode(node_Rs.Name.ToUpper());
                                                    if (Temp_Node != null)
                                                    {
                                                        // Reassigning nl_RelationshipNodes does not disturb
                                                        // the outer activity loop. foreach took its
                                                        // enumerator when the loop began.
                                                        nl_RelationshipNodes = Temp_Node.FirstChild.ChildNodes;
                                                        foreach (XmlNode node_Rs1 in nl_RelationshipNodes)
                                                        {
                                                            //perform the replacements for the values entered by the user
                                                            if (node_Rs1.Name.ToUpper() != str_PrimaryKey.ToUpper() && node_Rs1.Name.ToUpper() != "FILESYSTEM")
                                                            {
                                                                sb_ActivityXpath.Remove(0, sb_ActivityXpath.Length);
                                                                sb_ActivityXpath.AppendFormat("{0}", node_Rs1.Name.ToUpper());
                                                                tempnode_Container = Input_RelationNode.SelectSingleNode(sb_ActivityXpath.ToString());
                                                                if (node_Rs1.HasChildNodes == true)
                                                                {
                                                                    tempnode_Container.InnerXml = node_Rs1.InnerXml;
                                                                }
                                                                else
                                                                {
                                                                    tempnode_Container.InnerText = node_Rs1.InnerText;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                //Set the Process id of the latest XML
                                                node_ActID = Input_RelationNode.SelectSingleNode(str_PrimaryKey);
                                                // Each copied related record gets a new key from
                                                // GetUniqueId. These new keys are not recorded in
                                                // any map.
                                                if (node_ActID != null)
                                                {
                                                    node_ActID.InnerText = GetUniqueId();

                                                }
                                                // node_ActID is reused for the FILESYSTEM element;
                                                // the same attachment rule applies as for the
                                                // activity itself.
                                                node_ActID = Input_RelationNode.SelectSingleNode("FILESYSTEM");
                                                if (CopyAttachments == false)
                                                {
                                                    if (node_ActID != null)
                                                    {
                                                        Input_RelationNode.RemoveChild(node_ActID);
                                                    }
                                                }
                                                else if (node_ActID != null && node_ActID.HasChildNodes == false)
                                                {
                                                    //Remove the node because it does not have any children to copy
                                                    Input_RelationNode.RemoveChild(node_ActID);
                                                }
                                                //Added to set status no draft for copied resource requests
                                                if (RS_Node.Name.ToUpper() == "ACTIVITY_RESOURCEREQUEST" && Input_RelationNode.SelectSingleNode("STATUS") != null)
                                                {
                                                    // Copied resource requests always start as DRAFT,
                                                    // whatever status the source request had.
                                                    Input_RelationNode.SelectSingleNode("STATUS").InnerText = "DRAFT";
                                                }

                                                // The wrapper takes the upper-cased relation name,
                                                // for example <ACTIVITY_RESOURCEREQUEST
                                                // TYPE='RELATION'>, around the full record.
                                                sb_FinalActivityXML.AppendFormat("<{0} TYPE='RELATION'>", RS_Node.Name.ToUpper());
                                                sb_FinalActivityXML.Append(Input_RelationNode.OuterXml);
                                                sb_FinalActivityXML.AppendFormat("</{0}>", RS_Node.Name.ToUpper());

                                            }
                                            else if (RS_Node.Name.ToUpper() == "ACTIVITY_CONTRIBUTOR")
                                            {
                                                // Contributors are referenced only when the
                                                // activity's selected performer type is not a
                                                // resource category. Otherwise no contributor
                                                // reference is emitted for this record at all.
                                                if(CheckifCopyAllowed(RelationShipNode))
                                                {
                                                sb_FinalActivityXML.AppendFormat("<{0} TYPE='RELATION'>", RS_Node.Name.ToUpper());
                                                sb_FinalActivityXML.Append(Input_RelationNode.SelectSingleNode(str_PrimaryKey).InnerText);
                                                sb_FinalActivityXML.AppendFormat("</{0}>", RS_Node.Name.ToUpper());
                                                }
                                                
                                            }
                                            else
                                            {
                                                // Any other associated relation is referenced by its
                                                // existing key text. The record must contain the key
                                                // element.
                                                sb_FinalActivityXML.AppendFormat("<{0} TYPE='RELATION'>", RS_Node.Name.ToUpper());
                                                sb_FinalActivityXML.Append(Input_RelationNode.SelectSingleNode(str_PrimaryKey).InnerText);
                                                sb_FinalActivityXML.AppendFormat("</{0}>", RS_Node.Name.ToUpper());
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The performer-type block is read from the unstripped source activity, so
                        // it is present even if the schema names it as a relation.
                        tempnode_Container = RelationShipNode.SelectSingleNode("ACTIVITY_PERFORMERTYPE");
                        if (tempnode_Container != null)
                        {
                            // Input_NewNode is passed on as is and is null when no input activity
                            // exists.
                            str_ReturnXML = CopyAssociatedResource(tempnode_Container, Input_NewNode, RSNode, out str_AssociatedResourceXML);
                            if (string.IsNullOrEmpty(str_ReturnXML) == false)
                            {
                                // An error from the performer-type copy aborts the whole copy,
                                // returning null XML and the error.
                                ReturnXML = null;
                                return str_ReturnXML;
                            }
                            else
                            {
                                sb_FinalActivityXML.Append(str_AssociatedResourceXML);
                            }
                        }
                        sb_FinalActivityXML.Append("</ACTIVITY>");
                    }
                }
                sb_FinalActivityXML.Append("</PROCESS_ACTIVITY>");
                //Copy the Transitions after the Activities are copied, this is because the transitions point to activities
                //that have been copied and this copy has saved ActivityIDs as it's foreign keys
                str_ReturnXML = CopyTransitions(Old_New_ActivityID, RootNode, RSNode, InputXML,out str_TransitionXML);
                // If the transition copy fails, its XML is left out, but ReturnXML still gets the
                // activity block and the error string is returned alongside it.
                if (string.IsNullOrEmpty(str_ReturnXML))
                {
                    sb_FinalActivityXML.Append(str_TransitionXML);
                }
            }
            // On success, ReturnXML is the PROCESS_ACTIVITY block followed by the
            // PROCESS_TRANSITION block, if one was produced.
            ReturnXML = sb_FinalActivityXML.ToString();
            return str_ReturnXML;
        }

        /// <summary>
        /// checks if Copy  is needed
        /// </summary>
        /// <param name="ActivityNode"></param>
        /// <returns></returns>
        private bool CheckifCopyAllowed(XmlNode ActivityNode)
        {
            XmlNode localNode = null;
            // The first PERFORMERTYPE whose ISSELECTED text is exactly '1' is treated as the
            // activity's selected performer type.
            localNode = ActivityNode.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE [ISSELECTED/text() = '1']");
            // Copying is refused only when that selected entry has a TYPE reading RESOURCECATEGORY
            // in any case. No selected entry, or one without TYPE, allows it.
            if(localNode != null && localNode.SelectSingleNode("TYPE") != null && localNode.SelectSingleNode("TYPE").InnerText.ToUpper() == "RESOURCECATEGORY")
            {
                return false;
            }
            return true;
            
        }

        /// <summary>
        /// Copy Process Transitions are called from this method.
        /// </summary>
        /// <param name="Old_New_ActivityID"></param>
        /// <param name="WFProcessNode"></param>
        /// <param name="Root_AssociationXML"></param>
        /// <param name="InputXML"></param>
        /// <param name="str_TransitionXML"></param>
        /// <returns>Result of the Copy Process Transitions call</returns>
        private string CopyTransitions(Hashtable Old_New_ActivityID, XmlNode WFProcessNode, XmlNode Root_AssociationXML,string InputXML, out string str_TransitionXML)
        {
            string str_ReturnXML = null;
            XmlDocument myXmlDocument = null;
            XmlNode Temp_Process = null;
            XmlNode Temp_Process2 = null;
            XmlNode Temp_Node = null;
            XmlNode Temp_Node1 = null;
            XmlNode Input_RootNode = null;
            XmlNode Temp_Node2= null;
            XmlNodeList nl_RSNodes;
            XmlNodeList nl_RelationshipNodes;
            XmlNodeList Input_RelationNodes;
            XmlNodeList Temp_RSNodes;
            string str_TransitionXpath = null;
            string str_ActivityID = null;
            string str_PrimaryKey = null;
            string str_Operation = null;
            StringBuilder sb_TransitionXpath = null;
            StringBuilder sb_FinalTransitionsXML= null;
            bool bool_InputXMLExists = false;
            ALError Err = null;
            // sb_FinalTransitionsXML stays empty when the process has no PROCESS_TRANSITION or no
            // TRANSITION under it, so the caller appends nothing.
            sb_FinalTransitionsXML = new StringBuilder();
            sb_TransitionXpath = new StringBuilder();
            XmlDocument Input_ActivityXML = null;
            //get PROCESS_TRANSITION
            Temp_Process = WFProcessNode.SelectSingleNode("PROCESS_TRANSITION");
            // Without a PROCESS_TRANSITION element nothing below runs and the out XML is an empty
            // string.
            if (Temp_Process != null)
            {
                string oldXML = Temp_Process.InnerXml;

                //make changes to ActivityIDs in the XML 
                foreach (XmlNode node_Text in Temp_Process.SelectNodes("descendant::text()"))
                {
                    // Every text node whose whole value equals an old activity ID is replaced,
                    // whatever element holds it. For example, a transition field reading 1001
                    // becomes 5005 when the map holds 1001→5005. These edits land in the caller's
                    // document.
                    if (Old_New_ActivityID.ContainsKey(node_Text.Value))
                    {
                        node_Text.Value = Old_New_ActivityID[node_Text.Value].ToString();
                    }
                }
                oldXML = Temp_Process.InnerXml;
                Temp_Process.InnerXml = oldXML;
            
            //if InputXML exits
            if (string.IsNullOrEmpty(InputXML) == false)
            {
                //create the input properties DOM
                Input_ActivityXML = new XmlDocument();
                Input_ActivityXML.LoadXml(InputXML);
                // Only the first TRANSITION in the input supplies overrides, and they are applied
                // to every copied transition.
                Input_RootNode = Input_ActivityXML.SelectSingleNode("WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION");
                if (Input_RootNode != null)
                {
                    bool_InputXMLExists = true;
                }
            }

            //Create the new document with the replaced ActivityIDs
            myXmlDocument = new XmlDocument();
            // The twin document is built after the ID rewrite, so it already carries the new
            // activity IDs. WFProcessNode itself must be a WORKFLOWPROCESS element for the lookup
            // on the next line to succeed.
            myXmlDocument.LoadXml(WFProcessNode.OuterXml);
            Temp_Process2 = myXmlDocument.SelectSingleNode("WORKFLOWPROCESS");

            //get the list of process activities
            nl_RSNodes = Temp_Process.SelectNodes("TRANSITION");
            // Transitions are walked in the rewritten source. Each is matched to its twin by
            // TRANSITIONID, and only transitions with a twin produce output.
            if (nl_RSNodes.Count > 0)
            {
                // This wrapper carries Type='RELATION' in mixed case, while the relation wrappers
                // emitted inside it use TYPE.
                sb_FinalTransitionsXML.Append("<PROCESS_TRANSITION Type='RELATION'>");
                foreach (XmlNode node_RS in nl_RSNodes)
                {
                    str_PrimaryKey = null;
                    str_Operation = null;

                    // str_PrimaryKey and str_Operation were cleared just above. Each transition
                    // must have a TRANSITIONID child.
                    str_ActivityID = node_RS.SelectSingleNode("TRANSITIONID").InnerText;
                    Temp_Node1 = Temp_Process2.SelectSingleNode("PROCESS_TRANSITION/TRANSITION[TRANSITIONID/text() = '" + str_ActivityID + "']");

                            if (Temp_Node1 != null)
                            {
                                str_TransitionXpath = null;
                                str_TransitionXpath = "PROCESS_TRANSITION/child::node()[(@Type='RELATION')]";
                                // Every relation element named under the schema's
                                // PROCESS_TRANSITION is removed from the twin, so its InnerXml
                                // holds only plain fields.
                                Temp_RSNodes = Root_AssociationXML.SelectNodes(str_TransitionXpath);
                                if (Temp_RSNodes.Count > 0)
                                {
                                    foreach (XmlNode node_RS1 in Temp_RSNodes)
                                    {
                                        Temp_Node2 =
                                            Temp_Node1.SelectSingleNode(node_RS1.Name.ToUpper());
                                        if (Temp_Node2 != null)
                                        {
                                            //Remove the child because this might be null.
                                            Temp_Node1.RemoveChild(Temp_Node2);
                                        }
                                    }
                                }
                                if (bool_InputXMLExists == true)
                                {
                                    str_TransitionXpath = null;
                                    str_TransitionXpath = "child::node()[not(@TYPE='RELATION')]";
                                    Input_RelationNodes = Input_RootNode.SelectNodes(str_TransitionXpath);
                                    if (Input_RelationNodes.Count > 0)
                                    {
                                        foreach (XmlNode Input_RelNodes in Input_RelationNodes)
                                        {
                                            //perform the replacements for the values entered by the user
                                            if (Input_RelNodes.Name.ToUpper() != "TRANSITIONID" && Input_RelNodes.Name.ToUpper() != "FILESYSTEM")
                                            {
                                                // TRANSITIONID and FILESYSTEM were skipped. Each
                                                // remaining override must match an upper-case child
                                                // of the twin and replaces its content, as markup or
                                                // as text.
                                                sb_TransitionXpath.Remove(0, sb_TransitionXpath.Length);
                                                sb_TransitionXpath.AppendFormat("{0}", Input_RelNodes.Name.ToUpper());
                                                Temp_Node2 = Temp_Node1.SelectSingleNode(sb_TransitionXpath.ToString());
                                                if (Input_RelNodes.HasChildNodes == true)
                                                {
                                                    Temp_Node2.InnerXml = Input_RelNodes.InnerXml;
                                                }
                                                else
                                                {
                                                    Temp_Node2.InnerText = Input_RelNodes.InnerText;
                                                }
                                            }
                                        }
                                    }
                                }

                                //Remove the node TransitionID
                                Temp_Node2 = null;
                                // The copy's TRANSITIONID is given a new value from GetUniqueId
                                // rather than removed. Unlike activity IDs, new transition IDs are
                                // not recorded anywhere.
                                Temp_Node2 = Temp_Node1.SelectSingleNode("TRANSITIONID");
                                if (Temp_Node2 != null)
                                {
                                    Temp_Node2.InnerText = GetUniqueId();
                                }

                                // Transitions never carry attachments into the copy; FILESYSTEM is
                                // dropped regardless of any attachment setting.
                                Temp_Node2 = Temp_Node1.SelectSingleNode("FILESYSTEM");
                                if (Temp_Node2 != null)
                                {
                                    Temp_Node1.RemoveChild(Temp_Node2);
                                }
                                // Each transition is emitted as <TRANSITION> holding the twin's
                                // plain fields followed by its leaf relations.
                                sb_FinalTransitionsXML.Append("<TRANSITION>");
                                sb_FinalTransitionsXML.Append(Temp_Node1.InnerXml);
                                str_TransitionXpath = null;
                                // As for activities, only relations without nested Type='RELATION'
                                // children are handled, and each must have PrimaryKey and
                                // Operation.
                                str_TransitionXpath = "PROCESS_TRANSITION/child::node()[(@Type='RELATION') and ((count(child::node()[(@Type='RELATION')])) = 0)]";
                                Temp_RSNodes = Root_AssociationXML.SelectNodes(str_TransitionXpath);
                                if (Temp_RSNodes.Count > 0)
                                {
                                    foreach (XmlNode node_RS1 in Temp_RSNodes)
                                    {
                                        //get the primary key
                                        if (((XmlElement)node_RS1).HasAttribute("PrimaryKey") == true)
                                        {
                                            str_PrimaryKey = ((XmlElement)node_RS1).GetAttribute("PrimaryKey");
                                        }
                                        else
                                        {
                                            // A missing attribute returns the error at once with
                                            // null transition XML, discarding everything built for
                                            // transitions.
                                            Err = new ALError(ErrorCodes.AttributeNotFound,
                                                               "Primary key not found.",
                                                               ErrorObjectType.API,
                                                               "Entity", ErrorType.Application, null, InputXML);
                                            str_ReturnXML = Err.Serialize();
                                            str_TransitionXML = null;
                                            return str_ReturnXML;
                                        }

                                        //get the operation
                                        if (((XmlElement)node_RS1).HasAttribute("Operation") == true)
                                        {
                                            str_Operation = ((XmlElement)node_RS1).GetAttribute("Operation");
                                        }
                                        else
                                        {
                                            Err = new ALError(ErrorCodes.AttributeNotFound,
                                                               "Operation not found for the current relationship.",
                                                               ErrorObjectType.API,
                                                               "Entity", ErrorType.Application, null, InputXML);
                                            str_ReturnXML = Err.Serialize();
                                            str_TransitionXML = null;
                                            return str_ReturnXML;
                                        }

                                        //append the Node name as the parent
                                        //first get the xpath for the TRANSITION
                                        sb_TransitionXpath.Remove(0, sb_TransitionXpath.Length);
                                        sb_TransitionXpath.AppendFormat("{0}", node_RS1.Name.ToUpper());
                                        // Related records come from the rewritten source
                                        // transition, which keeps its relation children. Any
                                        // activity IDs in them have already been replaced.
                                        Temp_Node = node_RS.SelectSingleNode(sb_TransitionXpath.ToString());
                                        if (Temp_Node != null)
                                        {
                                            //Go through the child nodes based on the Process names
                                            Temp_RSNodes = Temp_Node.ChildNodes;
                                            // Temp_RSNodes now points to the related records, but
                                            // the loop over schema relations keeps its own
                                            // enumerator and is unaffected.
                                            if (Temp_RSNodes.Count > 0)
                                            {
                                                foreach (XmlNode Transition_RelNode in Temp_RSNodes)
                                                {
                                                    if (str_Operation.ToUpper() != "ASSOCIATION")
                                                    {
                                                        //get the Input XML that has the values
                                                        if (bool_InputXMLExists == true)
                                                        {
                                                             // Temp_Node1 is reused here, so it no longer refers
                                                             // to the twin transition. The twin's fields were
                                                             // already appended, so nothing is lost.
                                                             Temp_Node1 = Input_RootNode.SelectSingleNode(node_RS1.Name.ToUpper());
                                                            if (Temp_Node1 != null)
                                                            {
                                                                //iterate through the list of nodes and update the new tagValues
                                                                nl_RelationshipNodes = Temp_Node1.FirstChild.ChildNodes;
                                                                foreach (XmlNode Temp_Node3 in nl_RelationshipNodes)
                                                                {
                                                                    //perform the replacements for the values entered by the user
                                                                    if (Temp_Node3.Name.ToUpper() != str_PrimaryKey.ToUpper() && Temp_Node3.Name.ToUpper() != "FILESYSTEM")
                                                                    {
                                                                        sb_TransitionXpath.Remove(0, sb_TransitionXpath.Length);
                                                                        sb_TransitionXpath.AppendFormat("{0}", Temp_Node3.Name.ToUpper());
                                                                        Temp_Node2 = Transition_RelNode.SelectSingleNode(sb_TransitionXpath.ToString());
                                                                        if (Temp_Node3.HasChildNodes == true)
                                                                        {
                                                                            Temp_Node2.InnerXml = Temp_Node3.InnerXml;
                                                                        }
                                                                        else
                                                                        {
                                                                            Temp_Node2.InnerText = Temp_Node3.InnerText;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // Each copied related record gets a new key from
                                                        // GetUniqueId, and any FILESYSTEM child is then
                                                        // removed.
                                                        Temp_Node1 = Transition_RelNode.SelectSingleNode(str_PrimaryKey);
                                                        if (Temp_Node1 != null)
                                                        {
                                                            Temp_Node1.InnerText = GetUniqueId();

                                                        }
                                                        //delete it if it exists
                                                        Temp_Node1 = Transition_RelNode.SelectSingleNode("FILESYSTEM");
                                                        if (Temp_Node1 != null)
                                                        {
                                                            Transition_RelNode.RemoveChild(Temp_Node1);
                                                        }

                                                        // The full record goes inside a wrapper named after
                                                        // the upper-cased relation element.
                                                        sb_FinalTransitionsXML.AppendFormat("<{0} TYPE='RELATION'>", Temp_Node.Name.ToUpper());
                                                        sb_FinalTransitionsXML.Append(Transition_RelNode.OuterXml);
                                                        sb_FinalTransitionsXML.AppendFormat("</{0}>", Temp_Node.Name.ToUpper());

                                                    }
                                                    else
                                                    {
                                                        // For ASSOCIATION only the key text is emitted, and
                                                        // the record must contain the key element.
                                                        sb_FinalTransitionsXML.AppendFormat("<{0} TYPE='RELATION'>", Temp_Node.Name.ToUpper());
                                                        sb_FinalTransitionsXML.Append(Transition_RelNode.SelectSingleNode(str_PrimaryKey).InnerText);
                                                        sb_FinalTransitionsXML.AppendFormat("</{0}>", Temp_Node.Name.ToUpper());
                                                    }
                                                }

                                            }
                                        }

                                    }
                                }
                                sb_FinalTransitionsXML.Append("</TRANSITION>");
                            }
                }
                // The closing tag is appended only when at least one TRANSITION existed, matching
                // the opening tag above.
                sb_FinalTransitionsXML.Append("</PROCESS_TRANSITION>");
            }

            }
            str_TransitionXML = sb_FinalTransitionsXML.ToString();
            return str_ReturnXML;
        }

        /// <summary>
        /// Copy Associated Resource are called from this method.
        /// </summary>
        /// <param name="Activity_PerformerNode"></param>
        /// <param name="Input_ActivityNode"></param>
        /// <param name="Root_AssociationXML"></param>
        /// <param name="str_ResourceXML"></param>
        /// <returns>Result of the Copy Associated Resource call</returns>
        private string CopyAssociatedResource(XmlNode Activity_PerformerNode, XmlNode Input_ActivityNode, XmlNode Root_AssociationXML, out string str_ResourceXML)
        {           
            string str_ReturnXML = null;
            StringBuilder sb_FinalResourceXML = null;
            XmlNode Temp_Node = null;            
            XmlNode PerformerTypeRS_Node = null;
            XmlNode NewRS_NewNode = null;
            XmlNode RS_NewNode = null;
            XmlNodeList PerformTypeRS_Nodes;         
            string str_PrimaryKey = null;
            string IsSelected = null;
           
            // The ACTIVITY_PERFORMERTYPE wrapper is always emitted, so an activity with no
            // PERFORMERTYPE children still gets an empty block.
            str_ResourceXML = string.Empty;
            sb_FinalResourceXML = new StringBuilder(100);         
            sb_FinalResourceXML.Append("<ACTIVITY_PERFORMERTYPE TYPE='RELATION'>");
            PerformTypeRS_Nodes = Activity_PerformerNode.SelectNodes("PERFORMERTYPE");
            foreach (XmlNode RS_PerRS_Node in PerformTypeRS_Nodes)
            {
                // The schema must contain an ACTIVITY_PERFORMERTYPE element, and its PrimaryKey
                // attribute names each performer entry's key element. It is looked up again for
                // each entry.
                Temp_Node = Root_AssociationXML.SelectSingleNode("descendant::ACTIVITY_PERFORMERTYPE");
                str_PrimaryKey = ((XmlElement)Temp_Node).GetAttribute("PrimaryKey");
                NewRS_NewNode = RS_PerRS_Node.SelectSingleNode(str_PrimaryKey);
                if (NewRS_NewNode != null)
                {
                    // Each performer entry is rekeyed with GetUniqueId; entries without the key
                    // element keep going without one.
                    NewRS_NewNode.InnerText = GetUniqueId();
                }
                //Condition for the ResourceCategory
                PerformerTypeRS_Node = RS_PerRS_Node.SelectSingleNode("PERFORMERTYPE_RESCAT");
                if (PerformerTypeRS_Node != null)
                {
                    // The resource-category element is cloned and then removed. The full element
                    // is replaced by key-only references appended at the end of the entry.
                    RS_NewNode = PerformerTypeRS_Node.Clone();
                    RS_PerRS_Node.RemoveChild(PerformerTypeRS_Node);
                    Temp_Node = Root_AssociationXML.SelectSingleNode("descendant::PERFORMERTYPE_RESCAT");
                    str_PrimaryKey = string.Empty;
                    if (Temp_Node != null)
                    {
                        str_PrimaryKey = ((XmlElement)Temp_Node).GetAttribute("PrimaryKey");
                        if (!string.IsNullOrEmpty(str_PrimaryKey))
                        {
                            // The path selects the key element under each child of the cloned
                            // category element. With PrimaryKey='RESOURCECATID' and two categories
                            // holding 7 and 9, the loop sees 7 and then 9.
                            PerformTypeRS_Nodes = RS_NewNode.SelectNodes("child::node()/" + str_PrimaryKey);
                            foreach (XmlNode node_PerformTypeRS in PerformTypeRS_Nodes)
                            {
                                // Reassigning InnerXml re-parses and replaces every child of the
                                // entry, so earlier references into it go stale. For that reason
                                // each later step selects afresh from RS_PerRS_Node.
                                RS_PerRS_Node.InnerXml = RS_PerRS_Node.InnerXml +
                                                "<PERFORMERTYPE_RESCAT TYPE='RELATION'>" + node_PerformTypeRS.InnerText +
                                                "</PERFORMERTYPE_RESCAT>";
                                //for the ResCat also need to cater for Selected resCat IF
                                IsSelected = RS_PerRS_Node.SelectSingleNode("ISSELECTED").InnerText;
                                // Only after the first category is the selected-category reference
                                // appended. In the 7 and 9 example, with ISSELECTED = '1' the
                                // entry gains RESCAT 7, then SELECTEDRESCAT with the selected ID,
                                // then RESCAT 9. The comparison uses the clone's list, which the
                                // rewrite does not touch.
                                if (IsSelected == "1" && node_PerformTypeRS == PerformTypeRS_Nodes[0] && RS_PerRS_Node.SelectSingleNode("PERFORMERTYPE_SELECTEDRESCAT/RESOURCECAT/RESOURCECATID") != null)
                                {
                                    RS_PerRS_Node.InnerXml = RS_PerRS_Node.InnerXml +
                                                            "<PERFORMERTYPE_SELECTEDRESCAT TYPE='RELATION'>" + RS_PerRS_Node.SelectSingleNode("PERFORMERTYPE_SELECTEDRESCAT/RESOURCECAT/RESOURCECATID").InnerText +
                                                            "</PERFORMERTYPE_SELECTEDRESCAT>";
                                }
                            }
                        }
                    }
                }
                //Condition for the Group
                PerformerTypeRS_Node = RS_PerRS_Node.SelectSingleNode("PERFORMERTYPE_GROUP");
                if (PerformerTypeRS_Node != null)
                {
                    // Groups follow the same pattern as categories. The full group element is
                    // replaced by one key-only PERFORMERTYPE_GROUP per group, plus a
                    // selected-group reference after the first.
                    RS_NewNode = PerformerTypeRS_Node.Clone();
                    RS_PerRS_Node.RemoveChild(PerformerTypeRS_Node);
                    Temp_Node = Root_AssociationXML.SelectSingleNode("descendant::PERFORMERTYPE_GROUP");
                    str_PrimaryKey = string.Empty;
                    if (Temp_Node != null)
                    {
                        str_PrimaryKey = ((XmlElement)Temp_Node).GetAttribute("PrimaryKey");
                        if (!string.IsNullOrEmpty(str_PrimaryKey))
                        {
                            PerformTypeRS_Nodes = RS_NewNode.SelectNodes("child::node()/" + str_PrimaryKey);
                            foreach (XmlNode node_PerformTypeRS in PerformTypeRS_Nodes)
                            {
                                RS_PerRS_Node.InnerXml = RS_PerRS_Node.InnerXml +
                                                "<PERFORMERTYPE_GROUP TYPE='RELATION'>" + node_PerformTypeRS.InnerText +
                                                "</PERFORMERTYPE_GROUP>";
                                //for the Group also need to cater for Selected group IF
                                IsSelected = RS_PerRS_Node.SelectSingleNode("ISSELECTED").InnerText;
                                // The selected-group reference is added only when ISSELECTED is
                                // '1', this is the first group, and the source names a selected
                                // GROUPID.
                                if (IsSelected == "1" && node_PerformTypeRS == PerformTypeRS_Nodes[0] && RS_PerRS_Node.SelectSingleNode("PERFORMERTYPE_SELECTEDGROUP/GROUP/GROUPID") != null)
                                {
                                    RS_PerRS_Node.InnerXml = RS_PerRS_Node.InnerXml +
                                                             "<PERFORMERTYPE_SELECTEDGROUP TYPE='RELATION'>" + RS_PerRS_Node.SelectSingleNode("PERFORMERTYPE_SELECTEDGROUP/GROUP/GROUPID").InnerText +
                                                             "</PERFORMERTYPE_SELECTEDGROUP>";
                                }
                            }
                        }
                    }
                }
                //Condition for the resource request
                PerformerTypeRS_Node = RS_PerRS_Node.SelectSingleNode("PERFORMERTYPE_RESREQUEST/RESOURCEREQUEST");
                // A resource request is kept as a full element marked TYPE='RELATION' rather than
                // being reduced to key-only references like categories and groups.
                if (PerformerTypeRS_Node != null)
                {
                    ((XmlElement)RS_PerRS_Node.SelectSingleNode("PERFORMERTYPE_RESREQUEST")).SetAttribute("TYPE","RELATION");
                    RS_NewNode = null;
                    Temp_Node = Root_AssociationXML.SelectSingleNode("descendant::PERFORMERTYPE_RESREQUEST");
                    str_PrimaryKey = string.Empty;
                    if (Temp_Node != null)
                    {
                        str_PrimaryKey = ((XmlElement)Temp_Node).GetAttribute("PrimaryKey");
                        if (!string.IsNullOrEmpty(str_PrimaryKey))
                        {
                            // The schema's PERFORMERTYPE_RESREQUEST PrimaryKey names the request's
                            // key element; without it, the request is left as it was.
                            NewRS_NewNode = PerformerTypeRS_Node.SelectSingleNode(str_PrimaryKey);
                            if (NewRS_NewNode != null)
                            {
                                NewRS_NewNode.InnerText = GetUniqueId();
                                // The rekeyed request must have a STATUS child, which is set to
                                // DRAFT.
                                PerformerTypeRS_Node.SelectSingleNode("STATUS").InnerText = "DRAFT";
                                // The category element found now is the first key-only reference
                                // appended above, since the original was removed. Its InnerText is
                                // therefore just the first category ID, which is linked to the
                                // request as RESCAT_RESREQUEST with PARENTID='TRUE'.
                                if (RS_PerRS_Node.SelectSingleNode("PERFORMERTYPE_RESCAT") != null) 
                                {

                                    PerformerTypeRS_Node.InnerXml = PerformerTypeRS_Node.InnerXml +
                                                                   "<RESCAT_RESREQUEST TYPE='RELATION' PARENTID='TRUE'>" + RS_PerRS_Node.SelectSingleNode(@"PERFORMERTYPE_RESCAT").InnerText +
                                                                   "</RESCAT_RESREQUEST>";
                                }
                            }
                        }
                    }
                }
                // The entry is appended only after all of its rewrites, so the output reflects the
                // new keys and references.
                sb_FinalResourceXML.Append(RS_PerRS_Node.OuterXml);
            }
            sb_FinalResourceXML.AppendFormat("</ACTIVITY_PERFORMERTYPE>");
            str_ResourceXML = sb_FinalResourceXML.ToString();
            // str_ReturnXML is never assigned in this method, so it returns null and the result
            // travels only through str_ResourceXML.
            return str_ReturnXML;
        }
    }
}

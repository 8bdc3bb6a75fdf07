/*
 * Prepares workflow data for subflow start and document filing. It copies a parent process's
 * data-field references into a starting subflow, rewrites primary-key values in a process
 * instance's relevant-data-field navigation paths, and finds or creates the document section a
 * process files into. Each method reads the process and activity XML through XPath and catches all
 * exceptions, returning error XML instead of throwing. TransferDataOnProcessInitialisation chains
 * three calls on this class in order (parameter lookup, value fetch, then subflow data-field
 * update) and stops at the first that returns an error string. GetPredefinedSectionForProcess
 * builds the filing path from a fixed vault path in the process definition plus segments read from
 * the process's own data.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Diagnostic;
using Welbeza.Framework;
using Welbeza.Services.Engines;
using Welbeza.Services.Engines.DAMEngine;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Moves values from the parent process into a subflow being started. Each IN or INOUT
        /// formal parameter of the subflow is matched by sequence number to the calling activity's
        /// actual parameter, then to the parent data field with that ID. The fields are then
        /// grouped by the entity their navigation path points at. Returns null when every step
        /// succeeds or there is nothing to transfer, otherwise error-collection XML. str_Status is
        /// only passed on to UpdateProcessDataFieldsOnProcessInitialization.
        /// </summary>
        public string TransferDataOnProcessInitialisation(string SubflowActivityID, string str_Status)
        {
            // Holds the result of each helper in turn; every helper returns null on success, so a
            // non-null value at any stage becomes the method's error result.
            string ActivityCollectionDataXML = null;
            string strActivityCollXML = null;
            XPathDocument doc = null;
            XPathNavigator _oXPathNavigator = null;
            XPathNavigator _oXPathNavigatorSubflow = null;
            XPathNavigator _oXPathNavigatorActual = null;
            XPathNavigator _oXPathNavigatorParent = null;
            XPathNavigator _oXPathSubflowInstance = null;
            XPathNavigator _oXPathNavigatorParentDSelfJoin = null;
            XPathNavigator _oXPathNavigatorSubflowDSelfJoin = null;
            XPathNavigator _oXPathNavigatorDataField = null;
            XPathNavigator _oXPathNavigatorNavPath = null;
            XPathNavigator _oSubflowWPInfo = null;
            XPathNodeIterator oXPathNodeIterator = null;
            ParameterMap paramMap = null;
            string strSequenceNumber = null;
            string strSubflowFP = null;
            string strSubflowFPName = null;
            string strParentAP = null;
            // One EntityFacetCollection per distinct entity, each holding the ParameterMap of
            // every data field resolved through that entity; handed by ref to GetDataFieldValues.
            List<EntityFacetCollection> EntityFacetList = null;
            EntityFacetCollection entityFacetCollection = null;
            string strPKname = null;
            string strPKvalue = null;
            string strType = null;
            string strTypeName = null;
            string strDatatype = null;
            string strworkflowsubcategory = null;
            XPathNavigator _oXPathNavigatorPF = null;
            int iIndex = -1;
            Welbeza.Services.Engines.ALEngineError objALEngineError = null;
            StringDictionary oSparams = null;
            try
            {
                ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Start TransferDataOnProcessInitialization() function.");
                ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Before GetFormalParametersAndActualParametersForSubflow() function.");
                // Returns error XML or null; on success the out argument carries the activity
                // collection XML with the parent process, the calling activity and the subflow
                // definition.
                ActivityCollectionDataXML = GetFormalParametersAndActualParametersForSubflow(SubflowActivityID, out strActivityCollXML);
                ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "After GetFormalParametersAndActualParametersForSubflow() function.");
                // When both values are null nothing is parsed and the method returns null, the
                // same result as when the subflow declares no formal parameters.
                if (ActivityCollectionDataXML == null && strActivityCollXML != null)
                {
                    doc = new XPathDocument(new StringReader(strActivityCollXML));
                    _oXPathNavigator = doc.CreateNavigator();
                    // All later lookups are relative to this single ACTIVITY element:
                    // PROCESS_ACTIVITY holds the parent process and SUBFLOWACTIVITY the process
                    // being started.
                    _oXPathNavigator = _oXPathNavigator.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");
                    _oXPathNavigatorActual = _oXPathNavigator.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTUALPARAMETERS");
                    // The parent's relevant data fields are where actual parameter IDs are
                    // resolved; the subflow's own relevant data fields, selected next, are what
                    // receives the values.
                    _oXPathNavigatorParentDSelfJoin = _oXPathNavigator.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS");
                    _oXPathSubflowInstance = _oXPathNavigator.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/FORMALPARAMETERS");
                    _oXPathNavigatorSubflowDSelfJoin = _oXPathNavigator.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS");
                    // Read without a null check, so a missing WORKFLOWSUBCATEGORY node throws and
                    // ends in the catch, which returns PROCESS_DATA_TRANSFER_FAILED.
                    strworkflowsubcategory = _oXPathNavigator.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY").Value;
                    _oSubflowWPInfo = _oXPathNavigator.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
                    if (_oXPathSubflowInstance != null && !string.IsNullOrEmpty(_oXPathSubflowInstance.InnerXml))
                    {
                        EntityFacetList = new List<EntityFacetCollection>();
                        // Only IN and INOUT parameters are selected, since only those take a value
                        // into the subflow.
                        oXPathNodeIterator = _oXPathSubflowInstance.Select("PROCESS_FORMALPARAMETERS/FORMALPARAMETER[MODE='IN' or MODE='INOUT']");
                        while (oXPathNodeIterator.MoveNext())
                        {
                            _oXPathNavigatorSubflow = oXPathNodeIterator.Current;
                            strSubflowFP = _oXPathNavigatorSubflow.SelectSingleNode("FORMALPARAMETERID").Value;
                            strSequenceNumber = _oXPathNavigatorSubflow.SelectSingleNode("SEQUENCENUMBER").Value;
                            // Formal and actual parameters are paired by position: a formal
                            // parameter with SEQUENCENUMBER 2 takes the actual parameter whose
                            // SEQUENCENUMBER is 2. The number is spliced into the XPath as text,
                            // so it is compared as a string.
                            _oXPathNavigatorParent = _oXPathNavigatorActual.SelectSingleNode("ACTUALPARAMETERS/ACTUALPARAMETER[SEQUENCENUMBER='" + strSequenceNumber + "']");
                            // Parameters without a matching actual parameter, or a parent with no
                            // relevant data fields, are skipped without any error.
                            if (_oXPathNavigatorParent != null && _oXPathNavigatorParentDSelfJoin != null)
                            {
                                // The actual parameter's ID names a data field of the parent
                                // process, so the next select joins the parameter to its source
                                // field.
                                strParentAP = _oXPathNavigatorParent.SelectSingleNode("ACTUALPARAMETERID").Value;

                                _oXPathNavigatorDataField = _oXPathNavigatorParentDSelfJoin.SelectSingleNode("PROCESS_DATAFIELDS/DATAFIELD[DATAFIELDID='" + strParentAP + "']");
                                if (_oXPathNavigatorDataField != null)
                                {
                                    // The map records the parent actual-parameter ID, the subflow
                                    // formal-parameter ID, the sequence number and the parent
                                    // field's name; a BASICTYPE is preferred over a DECLAREDTYPE.
                                    strSubflowFPName = _oXPathNavigatorDataField.SelectSingleNode("DATAFIELDNAME").Value;
                                    if (_oXPathNavigatorDataField.SelectSingleNode("DATATYPE/BASICTYPE") != null)
                                        strDatatype = _oXPathNavigatorDataField.SelectSingleNode("DATATYPE/BASICTYPE").Value;
                                    else if (_oXPathNavigatorDataField.SelectSingleNode("DATATYPE/DECLAREDTYPE") != null)
                                        strDatatype = _oXPathNavigatorDataField.SelectSingleNode("DATATYPE/DECLAREDTYPE").Value;
                                    paramMap = new ParameterMap(strParentAP, strSubflowFP, strSequenceNumber, strSubflowFPName);
                                    paramMap.DataType = strDatatype;
                                    // A field without a storage navigation path gets a map but is
                                    // never added to a facet, so it takes no part in the transfer.
                                    _oXPathNavigatorNavPath = _oXPathNavigatorDataField.SelectSingleNode("STORAGE/NAVIGATIONPATH");
                                    if (_oXPathNavigatorNavPath != null)
                                    {
                                        // Reset so that a facet built for an earlier parameter is
                                        // not reused when this field's path yields none.
                                        entityFacetCollection = null;
                                        // Looks two levels down: the path's root entity, its
                                        // RELATION child, and the typed entity under that
                                        // relation. For
                                        // NAVIGATIONPATH/A/R[@Type='RELATION']/B[@Type] this
                                        // selects B.
                                        _oXPathNavigatorPF = _oXPathNavigatorNavPath.SelectSingleNode("child::node()/child::node()[@Type='RELATION']/child::node()[@Type]");
                                        if (_oXPathNavigatorPF != null)
                                        {
                                            // If B itself has a RELATION child, that relation
                                            // gives the field's type name and key name, and B
                                            // becomes the facet entity.
                                            _oXPathNavigatorPF = _oXPathNavigatorPF.SelectSingleNode("child::node()[@Type='RELATION']");
                                            if (_oXPathNavigatorPF != null)
                                            {
                                                paramMap.TypeName = _oXPathNavigatorPF.GetAttribute("TypeName", "");
                                                paramMap.TypePrimaryKeyName = _oXPathNavigatorPF.GetAttribute("PrimaryKeyName", "");

                                                // Moves from the relation node back up to the entity
                                                // B that owns it; B's element name and key
                                                // attributes identify the facet.
                                                _oXPathNavigatorPF.MoveToParent();
                                                strPKname = _oXPathNavigatorPF.GetAttribute("PrimaryKeyName", "");
                                                strPKvalue = _oXPathNavigatorPF.GetAttribute("PrimaryKeyValue", "");
                                                strType = _oXPathNavigatorPF.GetAttribute("Type", "");
                                                strTypeName = _oXPathNavigatorPF.Name;
                                                entityFacetCollection = new EntityFacetCollection(strTypeName, strPKname, strPKvalue, strType);
                                            }
                                            else
                                            {
                                                // B has no relation of its own. The navigator is
                                                // null after the failed select, so B is selected
                                                // again and used as the facet entity, with no type
                                                // information on the map.
                                                _oXPathNavigatorPF = _oXPathNavigatorNavPath.SelectSingleNode("child::node()/child::node()[@Type='RELATION']/child::node()[@Type]");
                                                strPKname = _oXPathNavigatorPF.GetAttribute("PrimaryKeyName", "");
                                                strPKvalue = _oXPathNavigatorPF.GetAttribute("PrimaryKeyValue", "");
                                                strType = _oXPathNavigatorPF.GetAttribute("Type", "");
                                                strTypeName = _oXPathNavigatorPF.Name;
                                                entityFacetCollection = new EntityFacetCollection(strTypeName, strPKname, strPKvalue, strType);
                                            }
                                        }
                                        else
                                        {
                                            // No typed entity sits under a relation, so this
                                            // checks whether the root entity A has a RELATION
                                            // child directly.
                                            _oXPathNavigatorPF = _oXPathNavigatorNavPath.SelectSingleNode("child::node()/child::node()[@Type='RELATION']");
                                            if (_oXPathNavigatorPF != null)
                                            {
                                                // A's relation supplies the field's type, and A
                                                // itself (the first child of the path) becomes the
                                                // facet entity.
                                                paramMap.TypeName = _oXPathNavigatorPF.GetAttribute("TypeName", "");
                                                paramMap.TypePrimaryKeyName = _oXPathNavigatorPF.GetAttribute("PrimaryKeyName", "");
                                                _oXPathNavigatorPF = _oXPathNavigatorNavPath.SelectSingleNode("child::node()");
                                                strPKname = _oXPathNavigatorPF.GetAttribute("PrimaryKeyName", "");
                                                strPKvalue = _oXPathNavigatorPF.GetAttribute("PrimaryKeyValue", "");
                                                strType = _oXPathNavigatorPF.GetAttribute("Type", "");
                                                strTypeName = _oXPathNavigatorPF.Name;
                                                entityFacetCollection = new EntityFacetCollection(strTypeName, strPKname, strPKvalue, strType);
                                            }
                                            else
                                            {
                                                // No relation at all: the root entity alone is the
                                                // facet, and the map gets no TypeName or
                                                // TypePrimaryKeyName.
                                                _oXPathNavigatorPF = _oXPathNavigatorNavPath.SelectSingleNode("child::node()");
                                                if (_oXPathNavigatorPF != null)
                                                {
                                                    strPKname = _oXPathNavigatorPF.GetAttribute("PrimaryKeyName", "");
                                                    strPKvalue = _oXPathNavigatorPF.GetAttribute("PrimaryKeyValue", "");
                                                    strType = _oXPathNavigatorPF.GetAttribute("Type", "");
                                                    strTypeName = _oXPathNavigatorPF.Name;
                                                    entityFacetCollection = new EntityFacetCollection(strTypeName, strPKname, strPKvalue, strType);
                                                }
                                            }

                                        }
                                        // Fields that resolve to equal facets share one
                                        // collection. Contains and IndexOf rely on
                                        // EntityFacetCollection's Equals, so two fields on the
                                        // same entity end up in one entry.
                                        if (entityFacetCollection != null && !EntityFacetList.Contains(entityFacetCollection))
                                        {
                                            entityFacetCollection.AddDataField(paramMap);
                                            EntityFacetList.Add(entityFacetCollection);
                                        }
                                        else if (entityFacetCollection != null)
                                        {
                                            // The collection just built is dropped, and the map is
                                            // added to the equal one already stored in the list.
                                            iIndex = EntityFacetList.IndexOf(entityFacetCollection);
                                            EntityFacetList[iIndex].AddDataField(paramMap);
                                        }

                                    }
                                }
                            }
                        }

                        ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Before GetDataFieldValues() function.");

                        // Fills in values for the grouped fields and returns null on success; it
                        // is called even when the list is empty.
                        ActivityCollectionDataXML = GetDataFieldValues(ref EntityFacetList);

                        if (ActivityCollectionDataXML == null)
                        {
                            ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "After GetDataFieldValues() function.");
                            ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Before UpdateProcessDataFieldsOnProcessInitialization() function.");
                            // The update runs only when the subflow declares relevant data fields
                            // and at least one facet was found; otherwise the result stays null
                            // and the method reports success.
                            if (_oXPathNavigatorSubflowDSelfJoin != null && EntityFacetList.Count > 0)
                            {
                                // Receives the subflow's data-field section, its subcategory, the
                                // caller's status and its process info node, and writes the
                                // fetched values into the subflow's fields.
                                ActivityCollectionDataXML = UpdateProcessDataFieldsOnProcessInitialization(EntityFacetList, _oXPathNavigatorSubflowDSelfJoin, strworkflowsubcategory, str_Status, _oSubflowWPInfo);
                            }

                            // A non-null result here is the update's error XML, which becomes the
                            // inner detail of an UPDATE_DATAFIELDS_FOR_PROCESS_FAILED entry.
                            if (ActivityCollectionDataXML != null)
                            {
                                oSparams = new StringDictionary();
                                oSparams.Add("SUBFLOWACTIVITYID", SubflowActivityID);
                                oSparams.Add("MOREINFO", "Error while updating process data fields on process initialization.");
                                objALEngineError = new ALEngineError();
                                objALEngineError.AppendError("UPDATE_DATAFIELDS_FOR_PROCESS_FAILED", this.GetType().ToString(), "UpdateProcessDataFieldsOnProcessInitialization()", null, ActivityCollectionDataXML);
                                ActivityCollectionDataXML = objALEngineError.ErrorCollectionXML;
                            }
                            ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "After UpdateProcessDataFieldsOnProcessInitialization() function.");
                        }
                        else
                        {
                            oSparams = new StringDictionary();
                            oSparams.Add("SUBFLOWACTIVITYID", SubflowActivityID);
                            oSparams.Add("MOREINFO", "Error while getting data field values.");
                            objALEngineError = new ALEngineError();
                            // The error XML from GetDataFieldValues becomes the detail of a
                            // GET_DATAFIELDS_FAILED entry, and no update is attempted.
                            objALEngineError.AppendError("GET_DATAFIELDS_FAILED", this.GetType().ToString(), "TransferDataOnProcessInitialisation()", null, ActivityCollectionDataXML);
                            ActivityCollectionDataXML = objALEngineError.ErrorCollectionXML;
                        }
                    }
                }
                else if (ActivityCollectionDataXML != null)
                {
                    // Parameter lookup failed; its error XML is wrapped and returned without any
                    // parsing.
                    oSparams = new StringDictionary();
                    oSparams.Add("SUBFLOWACTIVITYID", SubflowActivityID);
                    oSparams.Add("MOREINFO", "Error while getting formal and actual parameters for subflow activity.");
                    objALEngineError = new ALEngineError();
                    objALEngineError.AppendError("GET_FORMAL_ACTUAL_PARAMETERS_FOR_ACTIVITY_FAILED", this.GetType().ToString(), "TransferDataOnProcessInitialisation()", null, ActivityCollectionDataXML);
                    ActivityCollectionDataXML = objALEngineError.ErrorCollectionXML;
                }
                // Reached on every path that does not throw, whether the result is null or error
                // XML.
                ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "End TransferDataOnProcessInitialisation() function.");
                return ActivityCollectionDataXML;
            }
            catch (Exception e)
            {
                // Any exception, including a missing node read through .Value, is turned into
                // PROCESS_DATA_TRANSFER_FAILED error XML, logged, and returned rather than
                // rethrown.
                oSparams = new StringDictionary();
                oSparams.Add("SUBFLOWACTIVITYID", SubflowActivityID);
                oSparams.Add("MOREINFO", "Exception while transfering data on process initialisation.");
                objALEngineError = new ALEngineError();
                objALEngineError.AppendError("PROCESS_DATA_TRANSFER_FAILED", this.GetType().ToString(), "TransferDataOnProcessInitialisation()", e, null);
                ActivityCollectionDataXML = objALEngineError.ErrorCollectionXML;
                ExceptionTracing.LogError(this.TenantName, ActivityCollectionDataXML);
                return ActivityCollectionDataXML;
            }
        }
        /// <summary>
        /// Rewrites the PrimaryKeyValue attributes in the navigation paths of a process instance's
        /// database-stored data fields so they carry this instance's activity, process or entity
        /// keys, then returns the PROCESS_DATAFIELDS XML. The changes are made in place on the
        /// caller's XmlNode tree. Returns null when the instance has no PROCESS_DATAFIELDS, and
        /// serialized error XML on exception.
        /// </summary>
        public string GetRDFXMLWithUpdatedPrimaryKeyValues(XmlNode ProcessInstanceNode)
        {
            XmlNode SubflowActivityNode = null;
            XmlNode ParentNode = null;
            XmlNodeList RelevantDataFieldNodeList = null;
            XmlNodeList NavPathPKNodes = null;
            XmlNodeList NavPathPKNodes2 = null;
            string strNewPK = null;
            string strPrevPK = null;
            ALError errObj = null;
            StringBuilder strBldr = null;
            string strErrXml = null;

            try
            {
                // The predicate matches only a RELEVANTDATAFIELDS element that actually contains
                // PROCESS_DATAFIELDS, so an empty section leads to the null return.
                SubflowActivityNode = ProcessInstanceNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS[PROCESS_DATAFIELDS]");

                if (SubflowActivityNode != null)
                {
                    // Fields not stored in the database have no keys to rewrite and are left
                    // alone. The comparison is case-sensitive, so only the exact text 'True'
                    // qualifies.
                    RelevantDataFieldNodeList = SubflowActivityNode.SelectNodes("PROCESS_DATAFIELDS/DATAFIELD[STORAGE/INDATABASE='True']");
                    foreach (XmlNode RelaventDataFieldNode in RelevantDataFieldNodeList)
                    {
                        // Only the top-level entities of each path are visited here; entities
                        // nested under their relations are handed to UpdateChildNodePrimaryKeys.
                        NavPathPKNodes = RelaventDataFieldNode.SelectNodes("STORAGE/NAVIGATIONPATH/child::node()[@PrimaryKeyName]");
                        foreach (XmlNode NavPathNode in NavPathPKNodes)
                        {
                            // The entity's element name picks the key source: a matching activity,
                            // the process instance itself, or an element found by name anywhere in
                            // the instance.
                            switch (NavPathNode.Name.ToUpper())
                            {
                                case "ACTIVITY":
                                    // For an activity, the stored value is an activity definition
                                    // ID. A value of AD1 finds the instance activity whose
                                    // ACTIVITYDEFINITIONID is AD1 and is replaced by that
                                    // activity's ACTIVITYID.
                                    strPrevPK = ((XmlElement)NavPathNode).GetAttribute("PrimaryKeyValue", "");
                                    ParentNode = ProcessInstanceNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYDEFINITIONID='" + strPrevPK + "']");
                                    // If no activity in this instance matches, the attribute and
                                    // its nested entities keep their old values.
                                    if (ParentNode != null)
                                    {
                                        strNewPK = ParentNode.SelectSingleNode("ACTIVITYID").InnerText;
                                        ((XmlElement)NavPathNode).SetAttribute("PrimaryKeyValue", strNewPK);
                                        // Entities nested under the activity's relations are
                                        // passed on together with the matched activity node.
                                        NavPathPKNodes2 = NavPathNode.SelectNodes("child::node()[@Type='RELATION']/child::node()[@PrimaryKeyName]");
                                        UpdateChildNodePrimaryKeys(NavPathPKNodes2, ref ParentNode);
                                    }
                                    break;
                                case "WORKFLOWPROCESS":
                                    strPrevPK = ((XmlElement)NavPathNode).GetAttribute("PrimaryKeyValue", "");
                                    // The process entity takes the instance's own
                                    // WORKFLOWPROCESSID; the previous value plays no part in
                                    // choosing it.
                                    strNewPK = ProcessInstanceNode.SelectSingleNode("WORKFLOWPROCESSID").InnerText;
                                    ((XmlElement)NavPathNode).SetAttribute("PrimaryKeyValue", strNewPK);

                                    NavPathPKNodes2 = NavPathNode.SelectNodes("child::node()[@Type='RELATION']/child::node()[@PrimaryKeyName]");
                                    UpdateChildNodePrimaryKeys(NavPathPKNodes2, ref ProcessInstanceNode);
                                    break;
                                default:
                                    // Other entities are updated only if an element with the
                                    // entity's name exists in the instance. The new key is the
                                    // text of the first descendant named by the path node's
                                    // PrimaryKeyName attribute, and it is left unchanged if no
                                    // such element exists.
                                    if (ProcessInstanceNode.SelectSingleNode("descendant::" + NavPathNode.Name) != null)
                                    {
                                        ParentNode = ProcessInstanceNode.SelectSingleNode("descendant::" + ((XmlElement)NavPathNode).GetAttribute("PrimaryKeyName"));
                                        if (ParentNode != null)
                                        {
                                            strNewPK = ParentNode.InnerText;
                                            ((XmlElement)NavPathNode).SetAttribute("PrimaryKeyValue", strNewPK);
                                        }

                                    }
                                    break;
                            }
                        }
                    }
                    // Returns the rewritten PROCESS_DATAFIELDS as text; the same edits also remain
                    // in ProcessInstanceNode.
                    return SubflowActivityNode.SelectSingleNode("PROCESS_DATAFIELDS").OuterXml;
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                // The error detail carries the whole process XML, so the logged and returned
                // string grows with the instance.
                strBldr = new StringBuilder(10);
                strBldr.Append("Process XML = " + ProcessInstanceNode.OuterXml);
                errObj = new ALError(ErrorCodes.GetRDFXMLWithPKsFailedException, "Exception in GetRDFXMLWithUpdatedPrimaryKeyValues().", ErrorObjectType.Entity, "Entity", ErrorType.ALException, e, strBldr.ToString());
                strErrXml = errObj.Serialize();
                ExceptionTracing.LogError(this.TenantName, strErrXml);
                // Error XML comes back through the same string return as the data XML, so callers
                // can tell them apart only by content.
                return strErrXml;
            }
        }
        /// <summary>
        /// Works out where a process's documents are filed. It takes the fixed section path from
        /// the definition's TARGETVAULT and, when variable segments exist, extends it with values
        /// from the process data and creates those sections. Outputs the fixed path and ID and the
        /// final path and ID, and returns error text or XML on failure. When the first segment
        /// names no existing vault, only the fixed-path output is set, still in its raw ' &gt; '
        /// form.
        /// </summary>
        public string GetPredefinedSectionForProcess(string str_ProcessID, string str_PackageDefID, string str_ProcessDefID, out string str_FixedSectionPath, out string str_FixedSectionID, out string str_FinalSectionPath, out string str_FinalSectionID)
        {
            Welbeza.Services.Engines.DAMEngine.Section objSection = null;
            string strProcessDef = null;
            string strProcessData = null;
            string strSectionPath = null;
            ulong iFinalSectionID = 0;
            string strFirstSection = null;
            string strMessage = null;
            string strSection = null;
            XPathDocument oDefinitionDoc = null;
            XPathDocument oProcessDoc = null;
            XPathNodeIterator oIterator = null;
            XPathNavigator oVariableSection = null;
            XPathNavigator oProcessNavigator = null;
            bool blVaultExists = false;

            XPathNavigator oSectionTemp = null;
            string strErrMsg = null;
            ALEngineError objALEngineError = null;
            StringDictionary oSparams = null;
            try
            {
                // The outputs start null so that every early return and every branch not taken
                // leaves them defined.
                str_FixedSectionPath = null;
                str_FixedSectionID = null;
                str_FinalSectionPath = null;
                str_FinalSectionID = null;
                Welbeza.Framework.OMInterface objOM = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
                Welbeza.Services.Engines.DAMEngine.DigitalAsset objDigitalAsset = new Welbeza.Services.Engines.DAMEngine.DigitalAsset(this.UserID, this.CurrentLanguage, this.TenantName);
                objSection = new Section(this.UserID, this.CurrentLanguage, this.TenantName);

                // When neither definition ID is given, both are looked up from the process ID. If
                // only one is given, no lookup happens, the next check fails, and the method
                // returns null with all outputs null.
                if (string.IsNullOrEmpty(str_PackageDefID) && string.IsNullOrEmpty(str_ProcessDefID))
                {
                    strErrMsg = GetProcessInformation(str_ProcessID, out str_PackageDefID, out str_ProcessDefID, out strProcessData);
                }

                if (!string.IsNullOrEmpty(str_PackageDefID) && !string.IsNullOrEmpty(str_ProcessDefID))
                {


                    // The package definition ID must be numeric; Convert.ToUInt64 throws on other
                    // text, which ends in the catch.
                    strErrMsg = GetProcessDefinitionByID(Convert.ToUInt64(str_PackageDefID), str_ProcessDefID, out strProcessDef);

                    // An empty definition with no error message skips both branches, and the
                    // method returns null with no section chosen.
                    if (string.IsNullOrEmpty(strErrMsg) && !string.IsNullOrEmpty(strProcessDef))
                    {
                        oDefinitionDoc = new XPathDocument(new StringReader(strProcessDef));
                        // Without FIXEDPATH/SECTIONPATH no section is chosen, and the method
                        // returns whatever the definition lookup returned.
                        if (oDefinitionDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS/TARGETVAULT/FIXEDPATH/SECTIONPATH") != null)
                        {
                            str_FixedSectionPath = oDefinitionDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS/TARGETVAULT/FIXEDPATH/SECTIONPATH").Value;
                            if (!string.IsNullOrEmpty(str_FixedSectionPath))
                            {
                                // The fixed path separates sections with ' > ', and its first
                                // segment names the vault. 'Claims > North' gives 'Claims'; a path
                                // with no separator, or one that starts with it, is used whole
                                // after trimming.
                                if (str_FixedSectionPath.IndexOf(" > ") > 0)
                                {
                                    strFirstSection = str_FixedSectionPath.Substring(0, str_FixedSectionPath.IndexOf(" > "));
                                }
                                else
                                {
                                    strFirstSection = str_FixedSectionPath.Trim();
                                }
                                // Only the vault name is normalised for the existence check; the
                                // path itself keeps its own text.
                                strFirstSection = ALCommon.TrimAndReplaceSpecialChars(strFirstSection);
                                blVaultExists = IsVaultExists(strFirstSection);
                                if (blVaultExists)
                                {
                                    {
                                        // SECTIONID is optional; without it the ID outputs stay
                                        // null while the path outputs are still set.
                                        oSectionTemp = oDefinitionDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS/TARGETVAULT/FIXEDPATH/SECTIONID");
                                        if (oSectionTemp != null)
                                        {
                                            str_FixedSectionID = oSectionTemp.Value;
                                            str_FinalSectionID = str_FixedSectionID;
                                        }
                                        // Converted to backslash form, so 'Claims > North' becomes
                                        // 'Claims\North', and the final section defaults to this
                                        // fixed one.
                                        str_FixedSectionPath = str_FixedSectionPath.Replace(" > ", "\\");
                                        str_FinalSectionPath = str_FixedSectionPath;

                                        // Variable segments are optional; without SECTION entries
                                        // the fixed section is the final one and no section is
                                        // created.
                                        oIterator = oDefinitionDoc.CreateNavigator().Select("WORKFLOWPROCESS/TARGETVAULT/VARIABLEPATH/SECTIONPATH/SECTION");
                                        if (oIterator.Count > 0)
                                        {
                                            if (!string.IsNullOrEmpty(str_FixedSectionPath))
                                            {
                                                strSection = str_FixedSectionPath + "\\";
                                            }

                                            // Fetches the instance data so each segment's
                                            // NAVIGATIONPATH, an XPath relative to the
                                            // WORKFLOWPROCESS root, can be evaluated. If the data
                                            // is empty but no error is reported, the final outputs
                                            // remain the fixed ones.
                                            strErrMsg = GetProcessData(str_ProcessID, str_PackageDefID, str_ProcessDefID, strProcessDef, out strProcessData);
                                            if (string.IsNullOrEmpty(strErrMsg) && !string.IsNullOrEmpty(strProcessData))
                                            {
                                                oProcessDoc = new XPathDocument(new StringReader(strProcessData));
                                                oProcessNavigator = oProcessDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS");

                                                // Each segment adds its data value followed by a
                                                // backslash, and segments whose path or value is
                                                // empty are skipped. Fixed 'Claims\North' with
                                                // values 'Motor' and '' gives 'Claims\North\Motor\'.
                                                while (oIterator.MoveNext())
                                                {
                                                    strMessage = oIterator.Current.SelectSingleNode("NAVIGATIONPATH").Value;
                                                    if (!string.IsNullOrEmpty(strMessage))
                                                    {
                                                        oVariableSection = oProcessNavigator.SelectSingleNode(strMessage);
                                                        if (oVariableSection != null && !string.IsNullOrEmpty(oVariableSection.Value))
                                                        {
                                                            strSectionPath = oVariableSection.Value;
                                                            strSection = strSection + strSectionPath + "\\";
                                                        }
                                                    }
                                                }
                                                // Drops the trailing backslash, so
                                                // 'Claims\North\Motor\' becomes
                                                // 'Claims\North\Motor'. If no segment had a value,
                                                // the result equals the fixed path, and that path is
                                                // still passed to CreateSectionsOnPath.
                                                strSection = strSection.Remove(strSection.LastIndexOf("\\"));
                                                // Creates any missing sections along the path and
                                                // returns the ID of the last one, which becomes the
                                                // final section; the fixed outputs keep their
                                                // values.
                                                strErrMsg = objSection.CreateSectionsOnPath(strSection, out iFinalSectionID);
                                                if (string.IsNullOrEmpty(strErrMsg))
                                                {
                                                    str_FinalSectionID = iFinalSectionID.ToString();
                                                    str_FinalSectionPath = strSection;
                                                }

                                                else if (!string.IsNullOrEmpty(strErrMsg))
                                                {
                                                    // Section creation failed; the final outputs keep
                                                    // the fixed values set earlier, and the wrapped
                                                    // error XML is returned.
                                                    oSparams = new StringDictionary();
                                                    oSparams.Add("VARIABLESECTIONPATH", strSection);
                                                    oSparams.Add("MOREINFO", "Error while creating section on given path.");
                                                    objALEngineError = new ALEngineError();
                                                    objALEngineError.AppendError("CREATE_SECTIONS_ON_PATH_FAILED", this.GetType().ToString(), "GetPredefinedSectionForProcess()", null, strErrMsg);
                                                    strErrMsg = objALEngineError.ErrorCollectionXML;
                                                    return strErrMsg;
                                                }
                                            }
                                            else if (!string.IsNullOrEmpty(strErrMsg))
                                            {
                                                // Process data could not be read; the final outputs
                                                // likewise remain the fixed ones, and the wrapped
                                                // error is returned.
                                                oSparams = new StringDictionary();
                                                oSparams.Add("WORKFLOWPROCESSID", str_ProcessID);
                                                oSparams.Add("MOREINFO", "Error while getting process data.");
                                                objALEngineError = new ALEngineError();
                                                objALEngineError.AppendError("GET_PROCESSDATA_FAILED", this.GetType().ToString(), "GetPredefinedSectionForProcess()", null, strErrMsg);
                                                strErrMsg = objALEngineError.ErrorCollectionXML;
                                                return strErrMsg;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(strErrMsg))
                    {
                        // The definition lookup failed, and its message becomes the detail of a
                        // GET_PROCESSDEFINITIONBYID_FAILED entry.
                        oSparams = new StringDictionary();
                        oSparams.Add("WORKFLOWPROCESSID", str_ProcessID);
                        oSparams.Add("PROCESSDEFINITIONID", str_ProcessDefID);
                        oSparams.Add("PACKAGEDEFINITIONID", str_PackageDefID);
                        oSparams.Add("MOREINFO", "Error while getting process definition by id.");
                        objALEngineError = new ALEngineError();
                        objALEngineError.AppendError("GET_PROCESSDEFINITIONBYID_FAILED", this.GetType().ToString(), "GetPredefinedSectionForProcess()", null, strErrMsg);
                        strErrMsg = objALEngineError.ErrorCollectionXML;
                        return strErrMsg;
                    }
                }
                // Reached on success or when a step was skipped. The value is whatever the last
                // helper returned, including an unwrapped error from GetProcessInformation when
                // the IDs could not be resolved.
                return strErrMsg;
            }
            catch (Exception e)
            {
                // Exceptions, such as a non-numeric package ID, are logged and returned as error
                // XML under the same code used for a failed definition lookup.
                oSparams = new StringDictionary();
                oSparams.Add("WORKFLOWPROCESSID", str_ProcessID);
                oSparams.Add("PROCESSDEFINITIONID", str_ProcessDefID);
                oSparams.Add("PACKAGEDEFINITIONID", str_PackageDefID);
                oSparams.Add("MOREINFO", "Exception while getting predefined section for process.");
                objALEngineError = new ALEngineError();
                objALEngineError.AppendError("GET_PROCESSDEFINITIONBYID_FAILED", this.GetType().ToString(), "GetPredefinedSectionForProcess()", e, null);
                strErrMsg = objALEngineError.ErrorCollectionXML;
                ExceptionTracing.LogError(this.TenantName, strErrMsg);
                // The outputs are assigned again because the compiler requires out parameters to
                // be set on every return path; this also drops anything set before the exception.
                str_FixedSectionPath = null;
                str_FixedSectionID = null;
                str_FinalSectionPath = null;
                str_FinalSectionID = null;
                return strErrMsg;
            }
        }
    }
}

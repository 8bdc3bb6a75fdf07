/*
 * Most methods here turn failures into an error XML string and return null on success.
 * PutDataFieldInList groups a process data field under the entity its storage path points to, in a
 * caller-supplied list of EntityFacetCollection objects. GetWebServiceActivityDetails,
 * ActivityStatusChanged and ProcessStatusChanged each query the object model through a fresh
 * OMInterface and read the hierarchical XML it returns. The two status handlers then move
 * subprocesses, successor activities or start activities to match a status transition. CreateWSDL,
 * UpdateWSDL and DeleteWSDL write registered WSDL records. CalculateTimeLineForCompletedActivity
 * recomputes the owning process timeline, and IsObjectReferenced marks objects with whether any
 * package definition refers to them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Data;
using Welbeza.Framework;
using System.Collections.Specialized;
using Welbeza.Services;
using Welbeza.Services.Engines;
using Welbeza.Diagnostic;
using System.Messaging;
using System.Security.Cryptography;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.IO;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// Manages workflow processes, their activities and registered WSDLs.
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Puts the dataField in list.
        /// </summary>
        /// <param name="str_ActualParameterID">The actual parameter ID.</param>
        /// <param name="nav_ProcessRDF">The nav Process RDF.</param>
        /// <param name="lstEFObj">The LST EF Object.</param>
        private void PutDataFieldInList(string str_ActualParameterID, XPathNavigator nav_ProcessRDF, ref List<EntityFacetCollection> lstEFObj)
        {
            // Finds the DATAFIELD whose DATAFIELDID matches str_ActualParameterID and builds a
            // ParameterMap for it. The map is filed under an EntityFacetCollection built from the
            // field's storage navigation path. The caller's list is changed in place: an equal
            // collection already in it gains the field, otherwise a new collection holding the
            // field is appended. If the data field or its storage path is missing, the list is
            // left untouched and the ParameterMap is discarded.
            string str_DataFieldName;
            string str_DataType = null;
            string str_PrimaryKeyName;
            string str_PrimaryKeyValue;
            string str_EntityType;
            string str_RelationName;
            // Holds the list position of an already-present equal collection; it is only read
            // after IndexOf sets it.
            int int_ElementInCollection = -1;
            XPathNavigator nav_NavPathDetails;
            XPathNavigator nav_StorageDetails = null;
            XPathNavigator nav_DataFieldDetails = null;

            //ADDED 070305 TO STORE TypeObject FOR PROCESSES
            ParameterMap objDataField;
            EntityFacetCollection objEntityFacetCollection = null;

            // The id is placed inside the XPath predicate as a quoted literal, so the match is an
            // exact string comparison against DATAFIELDID text.
            nav_NavPathDetails = nav_ProcessRDF.SelectSingleNode("PROCESS_DATAFIELDS/DATAFIELD[DATAFIELDID='" + str_ActualParameterID + "']");
            if (nav_NavPathDetails != null)
            {
                // DATAFIELDNAME is read with .Value directly, so a matching DATAFIELD is expected
                // to always carry that child element.
                str_DataFieldName = nav_NavPathDetails.SelectSingleNode("DATAFIELDNAME").Value;
                // BASICTYPE takes precedence over DECLAREDTYPE; when neither exists str_DataType
                // stays null and the ParameterMap gets a null DataType.
                if (nav_NavPathDetails.SelectSingleNode("DATATYPE/BASICTYPE") != null)
                {
                    str_DataType = nav_NavPathDetails.SelectSingleNode("DATATYPE/BASICTYPE").Value;
                }
                else if (nav_NavPathDetails.SelectSingleNode("DATATYPE/DECLAREDTYPE") != null)
                {
                    str_DataType = nav_NavPathDetails.SelectSingleNode("DATATYPE/DECLAREDTYPE").Value;
                }

                //ADDED 070305 TO STORE TypeObject FOR PROCESSES
                objDataField = new ParameterMap();
                // The ParameterMap only reaches the list when the STORAGE/NAVIGATIONPATH branch
                // below runs.
                objDataField.ActualParameterID = str_ActualParameterID;
                objDataField.ParameterName = str_DataFieldName;
                objDataField.DataType = str_DataType;

                // The navigation path is tried in three shapes, most specific first, and the first
                // that matches decides which element the facet collection describes.
                nav_StorageDetails = nav_NavPathDetails.SelectSingleNode("STORAGE/NAVIGATIONPATH");
                if (nav_StorageDetails != null)
                {
                    // First shape: the path root element, then a child marked Type='RELATION',
                    // then a typed element under it. For
                    // NAVIGATIONPATH/A/R[@Type='RELATION']/B[@Type='X'], the facet is built from
                    // B, so the field is grouped under the related entity B.
                    nav_DataFieldDetails = nav_StorageDetails.SelectSingleNode("child::node()/child::node()[@Type='RELATION']/child::node()[@Type]");
                    if (nav_DataFieldDetails != null)
                    {
                        // GetAttribute returns an empty string, not null, when an attribute is
                        // absent, so missing keys reach the EntityFacetCollection constructor as
                        // "".
                        str_PrimaryKeyName = nav_DataFieldDetails.GetAttribute("PrimaryKeyName", "");
                        str_PrimaryKeyValue = nav_DataFieldDetails.GetAttribute("PrimaryKeyValue", "");
                        str_EntityType = nav_DataFieldDetails.GetAttribute("Type", "");
                        // The element's own name is passed as the relation name, for example "B"
                        // in the path A/R/B.
                        str_RelationName = nav_DataFieldDetails.Name;
                        objEntityFacetCollection = new EntityFacetCollection(str_RelationName, str_PrimaryKeyName, str_PrimaryKeyValue, str_EntityType);
                    }
                    else
                    {
                        // Second shape: a RELATION child exists but has no typed child element.
                        // The related type's name and key are recorded on the ParameterMap, while
                        // the facet itself describes the root entity.
                        nav_DataFieldDetails = nav_StorageDetails.SelectSingleNode("child::node()/child::node()[@Type='RELATION']");
                        if (nav_DataFieldDetails != null)
                        {
                            //ADDED 070305 TO STORE TypeObject FOR PROCESSES
                            objDataField.TypeName = nav_DataFieldDetails.GetAttribute("TypeName", "");
                            // Only TypeName and TypePrimaryKeyName are set in this branch; in the
                            // other two shapes these ParameterMap properties are left unset.
                            objDataField.TypePrimaryKeyName = nav_DataFieldDetails.GetAttribute("PrimaryKeyName", "");

                            // Re-selects the first child of NAVIGATIONPATH so the facet's name,
                            // keys and type come from the owning entity A rather than the relation
                            // R.
                            nav_DataFieldDetails = nav_StorageDetails.SelectSingleNode("child::node()");
                            str_PrimaryKeyName = nav_DataFieldDetails.GetAttribute("PrimaryKeyName", "");
                            str_PrimaryKeyValue = nav_DataFieldDetails.GetAttribute("PrimaryKeyValue", "");
                            str_EntityType = nav_DataFieldDetails.GetAttribute("Type", "");
                            str_RelationName = nav_DataFieldDetails.Name;
                            objEntityFacetCollection = new EntityFacetCollection(str_RelationName, str_PrimaryKeyName, str_PrimaryKeyValue, str_EntityType);

                        }
                        else
                        {
                            // Third shape: no RELATION at all, so the facet is built from the
                            // first element under NAVIGATIONPATH.
                            nav_DataFieldDetails = nav_StorageDetails.SelectSingleNode("child::node()");
                            if (nav_DataFieldDetails != null)
                            {
                                str_PrimaryKeyName = nav_DataFieldDetails.GetAttribute("PrimaryKeyName", "");
                                str_PrimaryKeyValue = nav_DataFieldDetails.GetAttribute("PrimaryKeyValue", "");
                                str_EntityType = nav_DataFieldDetails.GetAttribute("Type", "");
                                str_RelationName = nav_DataFieldDetails.Name;
                                objEntityFacetCollection = new EntityFacetCollection(str_RelationName, str_PrimaryKeyName, str_PrimaryKeyValue, str_EntityType);
                            }
                        }
                    }
                    // Grouping depends on how EntityFacetCollection defines equality. Contains and
                    // IndexOf decide whether this field joins an existing entry or starts a new
                    // one.
                    if (!lstEFObj.Contains(objEntityFacetCollection))
                    {
                        objEntityFacetCollection.AddDataField(objDataField);
                        lstEFObj.Add(objEntityFacetCollection);
                    }
                    else
                    {
                        // IndexOf yields the first equal entry, so the field is added to the
                        // instance already stored in the list, not to the freshly built duplicate.
                        int_ElementInCollection = lstEFObj.IndexOf(objEntityFacetCollection);
                        lstEFObj[int_ElementInCollection].AddDataField(objDataField);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the web service activity details.
        /// </summary>
        /// <param name="str_ActivityID">The str_ Activity ID.</param>
        /// <param name="XML_OutPutXML">The XM l_ out put XML.</param>
        /// <returns></returns>
        private string GetWebServiceActivityDetails(string str_ActivityID, out string XML_OutPutXML)
        {
            // Reads one activity together with its information, web service, WSDL connection
            // settings, and its process and process information through a single hierarchical
            // search. The result comes back through XML_OutPutXML. The return value is null on
            // success, or error XML that wraps the status returned by the search.
            string stsRetStatus;
            StringBuilder sbInputXML = null;
            OMInterface om = null;
            StringDictionary sdInputDetails = null;
            ALEngineError eErrorCollection = null;
            // The out parameter must be assigned before any return; it stays null unless
            // GetHierarchialData fills it.
            XML_OutPutXML = null;
            sbInputXML = new StringBuilder(500);
            // The request selects only the listed fields per relationship and turns off both the
            // all-facets search and the authorization check. Its FILTERLIST is left open so the
            // activity id can be appended next.
            sbInputXML.Append(@"<SEARCH>
	                                            <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                        <SELECTLIST>
			                                            <EXPRESSION>
					                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                            <ALIAS>ACTIVITYID</ALIAS>
				                                            </EXPRESSION>		
			                                            </SELECTLIST>
		                                            <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTIVITYINFOID</FIELDNAME>
					                                            <ALIAS>ACTIVITYINFOID</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTUALPARAMETERS</FIELDNAME>
					                                            <ALIAS>ACTUALPARAMETERS</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
		                                            </RELATIONSHIP>
		                                            <RELATIONSHIP NAME='ACTIVITY_WEBSERVICE'/>
		                                            <RELATIONSHIP NAME='ACTIVITY_WSDL'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>REGISTEREDWSDLID</FIELDNAME>
					                                            <ALIAS>REGISTEREDWSDLID</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>ANONYMOUSACCESS</FIELDNAME>
					                                            <ALIAS>ANONYMOUSACCESS</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>CREDENTIALSINSOAPHEADER</FIELDNAME>
					                                            <ALIAS>CREDENTIALSINSOAPHEADER</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>USERNAME</FIELDNAME>
					                                            <ALIAS>USERNAME</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>PASSWORD</FIELDNAME>
					                                            <ALIAS>PASSWORD</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>USERNAMEPARAMNAME</FIELDNAME>
					                                            <ALIAS>USERNAMEPARAMNAME</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>PASSWORDPARAMNAME</FIELDNAME>
					                                            <ALIAS>PASSWORDPARAMNAME</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>WEBSERVICEPROTOCOL</FIELDNAME>
					                                            <ALIAS>WEBSERVICEPROTOCOL</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>CREDENTIALSENCODINGMETHOD</FIELDNAME>
					                                            <ALIAS>CREDENTIALSENCODINGMETHOD</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
						                                            <FIELDNAME>USELOGGEDINUSERDETAILS</FIELDNAME>
						                                            <ALIAS>USELOGGEDINUSERDETAILS</ALIAS>
					                                            </EXPRESSION>
                                                            <EXPRESSION>
						                                            <FIELDNAME>WSSCONFIGURATIONXML</FIELDNAME>
						                                            <ALIAS>WSSCONFIGURATIONXML</ALIAS>
					                                            </EXPRESSION>
                                                            <EXPRESSION>
						                                            <FIELDNAME>WSDL</FIELDNAME>
						                                            <ALIAS>WSDL</ALIAS>
					                                            </EXPRESSION>
			                                            </SELECTLIST>
		                                            </RELATIONSHIP>
		                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
					                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
			                                            <RELATIONSHIP NAME='PROCESS_INFORMATION'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
						                                            <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
					                                            </EXPRESSION>                                                                
					                                            <EXPRESSION>
						                                            <FIELDNAME>RELEVANTDATAFIELDS</FIELDNAME>
						                                            <ALIAS>RELEVANTDATAFIELDS</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
		                                            </RELATIONSHIP>
		                                            <FILTERLIST>
			                                            <FILTER>
				                                            <EXPRESSION>ACTIVITYID</EXPRESSION>
				                                            <OPERATOR>EQUALTO</OPERATOR>");

            // The filter value is spliced between the two fixed halves of the request, so the
            // search is limited to the activity whose ACTIVITYID equals str_ActivityID. The match
            // is case-insensitive, as set by ISCASESENSITIVE below.
            sbInputXML.Append("<EXPRESSIONVALUE>" + str_ActivityID + "</EXPRESSIONVALUE>");
            sbInputXML.Append(@"<ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                             <FILTERID>1</FILTERID>
			                                            </FILTER>
		                                            </FILTERLIST>
	                                            </TARGETENTITY>
                                            </SEARCH>");

            // Each call uses its own OMInterface bound to this instance's user, language and
            // tenant, so no connection state is shared between calls.
            om = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
            // The log entries before and after the search bracket the object model call, so its
            // duration and any hang can be told apart from the rest of the method.
            ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "Process Manager (GetWebServiceActivityDetails):- Before GetHierarchialData In GetWebServiceActivityDetails() function.");
            stsRetStatus = om.GetHierarchialData(sbInputXML.ToString(), ref XML_OutPutXML);
            ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "Process Manager (GetWebServiceActivityDetails):- After GetHierarchialData In GetWebServiceActivityDetails() function.");
            // Only a non-empty status counts as a failure here. An empty string is returned
            // unchanged, unlike the != null checks used by the WSDL methods.
            if (!string.IsNullOrEmpty(stsRetStatus))
            {
                sdInputDetails = new StringDictionary();
                // The request XML and a short note are attached as details so the error records
                // exactly what was sent.
                sdInputDetails.Add("INPUTXML", sbInputXML.ToString());
                sdInputDetails.Add("MOREINFO", "Error in GetHierarchialData().");

                eErrorCollection = new ALEngineError();
                eErrorCollection.AppendError(GPConstants.ErrorCode.ACTIVITY_READ_FAILED, this.GetType().ToString(), "GetWebServiceActivityDetails()", null, sdInputDetails, null, stsRetStatus);
                // The raw status is replaced by the error collection XML, which carries it as its
                // last argument, so callers receive one wrapped error document.
                stsRetStatus = eErrorCollection.ErrorCollectionXML;
            }
            return stsRetStatus;
        }

        /// <summary>
        /// This Method Will Create WSDL In LDB
        /// </summary>
        /// <param name="InputXML">Input For Create WSDL</param>
        /// <returns>Return String With Null For Success And With Error XML For Failure Case</returns>
        public string CreateWSDL(ref string InputXML)
        {
            // Delegates to CreateAndUpdateData in create mode. InputXML is passed by ref, so any
            // changes CreateAndUpdateData makes to the string are seen by the caller.
            string status = null;
            ALEngineError objErrorCollection = null;

            try
            {
                status = CreateAndUpdateData(ref InputXML, GPConstants.CREATEDATA, this.UserID, this.CurrentLanguage, this.TenantName);
                // Any non-null status, including an empty string, is treated as failure and
                // wrapped under CREATE_WSDL_FAILED.
                if (status != null)
                {
                    objErrorCollection = new ALEngineError();
                    objErrorCollection.AppendError(GPConstants.ErrorCode.CREATE_WSDL_FAILED, this.GetType().ToString(), "CreateWSDL()", null, status);
                    status = objErrorCollection.ErrorCollectionXML;
                }
                return status;
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown. They are wrapped with the same error code, written
                // to the tenant's exception log, and returned as the status string.
                objErrorCollection = new ALEngineError();
                objErrorCollection.AppendError(GPConstants.ErrorCode.CREATE_WSDL_FAILED, this.GetType().ToString(), "CreateWSDL()", ex, null);
                status = objErrorCollection.ErrorCollectionXML;
                ExceptionTracing.LogError(this.TenantName, status);
                return status;
            }
        }

        /// <summary>
        /// This Method Will Update WSDL In LDB
        /// </summary>
        /// <param name="InputXML">Input For Update WSDL</param>
        /// <returns>Return String With Null For Success And With Error XML For Failure Case</returns>
        public string UpdateWSDL(ref string InputXML)
        {
            // Same shape as CreateWSDL, but uses update mode and the UPDATE_WSDL_FAILED code.
            string status = null;
            ALEngineError objErrorCollection = null;

            try
            {
                status = CreateAndUpdateData(ref InputXML, GPConstants.UPDATEDATA, this.UserID, this.CurrentLanguage, this.TenantName);
                // A non-null status from CreateAndUpdateData marks failure; null passes straight
                // through as success.
                if (status != null)
                {
                    objErrorCollection = new ALEngineError();
                    objErrorCollection.AppendError(GPConstants.ErrorCode.UPDATE_WSDL_FAILED, this.GetType().ToString(), "UpdateWSDL()", null, status);
                    status = objErrorCollection.ErrorCollectionXML;
                }
                return status;
            }
            catch (Exception ex)
            {
                // Failures inside the try block end up here as logged error XML, with the
                // exception attached instead of a status string.
                objErrorCollection = new ALEngineError();
                objErrorCollection.AppendError(GPConstants.ErrorCode.UPDATE_WSDL_FAILED, this.GetType().ToString(), "UpdateWSDL()", ex, null);
                status = objErrorCollection.ErrorCollectionXML;
                ExceptionTracing.LogError(this.TenantName, status);
                return status;
            }
        }
        public string DeleteWSDL(ulong WSDLID)
        {
            // Deletes a registered WSDL by queuing a single entity DELETE operation and executing
            // it through the object model. Returns null on success or error XML coded
            // DELETE_WSDL_FAILED.
            string status = null;
            ALEngineError objErrorCollection = null;
            OperationQueue opQueue = null;
            Operation operation = null;
            string Xml;
            OMInterface om = null;

            try
            {
                opQueue = new OperationQueue(false);
                operation = new Operation(GPConstants.ENTITY, GPConstants.DELETE);

                // The numeric id is sent as its decimal text; for example, 42 becomes "42". The
                // entity type name tells the delete which kind of entity the id belongs to.
                operation.AddParameter(GPConstants.ENTITYID, WSDLID.ToString());
                operation.AddParameter(GPConstants.ENTITYTYPENAME, GPConstants.REGISTEREDWSDL);

                opQueue.AddOperation(operation);
                // The queue is serialized to XML only after the operation is added, so the
                // executed document contains exactly this one delete.
                Xml = opQueue.Xml;

                om = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
                // Execute takes the XML by ref, and its non-null status signals failure.
                status = om.Execute(ref Xml);
                if (status != null)
                {
                    // The object model's status is kept inside the wrapped error so the underlying
                    // cause is not lost.
                    objErrorCollection = new ALEngineError();
                    objErrorCollection.AppendError(GPConstants.ErrorCode.DELETE_WSDL_FAILED, this.GetType().ToString(), "DeleteWSDL()", null, status);
                    status = objErrorCollection.ErrorCollectionXML;
                }
                return status;
            }
            catch (Exception ex)
            {
                // Exceptions, including any thrown by the operation builders, are logged and
                // returned rather than propagated.
                objErrorCollection = new ALEngineError();
                objErrorCollection.AppendError(GPConstants.ErrorCode.DELETE_WSDL_FAILED, this.GetType().ToString(), "DeleteWSDL()", ex, null);
                status = objErrorCollection.ErrorCollectionXML;
                ExceptionTracing.LogError(this.TenantName, status);
                return status;
            }
        }

        #region ActivityStatusChanged
        /// <summary>
        /// Activities the status changed.
        /// </summary>
        /// <param name="str_ActivityID">The string To activity ID.</param>
        /// <param name="str_PrevStatus">The string To previous status.</param>
        /// <param name="str_NewStatus">The string To new status.</param>
        /// <param name="TransferData">if set to <c>true</c> [transfer data].</param>
        /// <returns></returns>
        public string ActivityStatusChanged(string str_ActivityID, string str_PrevStatus, string str_NewStatus, bool TransferData)
        {
            // Reacts to an activity moving from one status to another; only the transitions
            // handled in the switches cause side effects. From NEW, DRAFT or SUBMISSION IN
            // PROGRESS: to ACTIVE or SUBMISSION IN PROGRESS it propagates the status to a
            // subflow's process, and to CANCELLED it cancels that process and starts the next
            // activities. From ACTIVE: to COMPLETED or CANCELLED it updates successors and the
            // timeline for plain activities, or completes or cancels the subflow's process. It
            // then starts the next activities, and for COMPLETED it may complete the parent
            // process. Any other pair returns the search status, which is null on success.
            OMInterface om = null;
            string strOutPutXML = null;
            string strInputXML;
            string stsRetStatus = null;
            XPathDocument docParentInput;
            XPathNavigator navActivityStartEnd;
            XPathNavigator nvgInputNavigator;
            bool blnIsSubflowActivity = false;
            string str_ProcessID;
            string str_ProcessInstanceStatus;
            string lstrWorkflowProcessID = null;

            bool blnIsEndActivity = false;
            bool blnIsProcessFinishModeManual = false;
            ALEngineError objErrorCollection = null;
            ALError objALError = null;
            StringBuilder strsbErrorDetails;
            try
            {
                om = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);

                #region Get Parent Input XML
                // A failed search status is returned as-is, without the wrapping used elsewhere in
                // this method.
                strInputXML = getSearchXMLForActivity(str_ActivityID);
                stsRetStatus = om.GetHierarchialData(strInputXML, ref strOutPutXML);
                #endregion

                if (stsRetStatus == null)
                {
                    #region Get Activity Information
                    // The reader ignores DTDs and has no resolver, so parsing the search output
                    // never loads external resources.
                    docParentInput = new XPathDocument(XmlReader.Create(new StringReader(strOutPutXML), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
                    nvgInputNavigator = docParentInput.CreateNavigator();

                    // If the output has no activity node, nothing is changed and the method
                    // returns null.
                    navActivityStartEnd = nvgInputNavigator.SelectSingleNode(GPConstants.XML_ACTIVITYCOLLECTION_ACTIVITY);

                    if (navActivityStartEnd != null)
                    {
                        // The workflow process node is needed both for its id, used to complete
                        // the whole process, and for its child activities, used to start
                        // successors.
                        XPathNavigator navWorkflowProcess = navActivityStartEnd.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS");
                        if (navWorkflowProcess != null)
                        {
                            lstrWorkflowProcessID = navWorkflowProcess.SelectSingleNode(GPConstants.XML_WORKFLOWPROCESSID).Value;
                        }

                        #region switch (str_PrevStatus.ToUpper())
                        // ToUpper makes the status match case-insensitive. A null status throws
                        // here and is returned as error XML by the catch block.
                        switch (str_PrevStatus.ToUpper())
                        {
                            case "NEW":
                            case "DRAFT":
                            case "SUBMISSION IN PROGRESS":
                                #region switch (str_NewStatus.ToUpper())
                                switch (str_NewStatus.ToUpper())
                                {
                                    case "ACTIVE":
                                    case "SUBMISSION IN PROGRESS":
                                        #region Start Sub Process if Sub Flow Activity
                                        // CheckWhetherSubflowActivity reports the subprocess id
                                        // and its current instance status through its out
                                        // parameters. Only a subflow activity causes a change
                                        // here.
                                        blnIsSubflowActivity = CheckWhetherSubflowActivity(navActivityStartEnd, out str_ProcessID, out str_ProcessInstanceStatus);
                                        if (blnIsSubflowActivity == true)
                                        {
                                            // The new status is passed on in the caller's original
                                            // casing, so the subprocess receives the same status
                                            // value the activity received.
                                            stsRetStatus = ChangeProcessState(Convert.ToUInt64(str_ProcessID), str_NewStatus, true, TransferData);
                                        }
                                        #endregion
                                        break;
                                    case "CANCELLED":
                                        #region Cancel Sub Process if Sub Flow Activity, if not have IsTerminal Attribute
                                        blnIsSubflowActivity = this.CheckWhetherSubflowActivity(navActivityStartEnd, out str_ProcessID, out str_ProcessInstanceStatus);
                                        // Skips the cancel when the subprocess is already
                                        // cancelled. A failed cancel returns at once, so next
                                        // activities are not started.
                                        if (blnIsSubflowActivity == true && str_ProcessID != null && str_ProcessInstanceStatus.ToUpper() != "CANCELLED")
                                        {
                                            stsRetStatus = this.ChangeProcessState(Convert.ToUInt64(str_ProcessID), "Cancelled", true, TransferData);
                                            if (stsRetStatus != null)
                                            {
                                                return stsRetStatus;
                                            }
                                        }
                                        #endregion

                                        #region Start Next Sub Process, if End Activity is Cancelled the start next activity
                                        // Successors are started only when this is not an end
                                        // activity and the workflow process node has child nodes.
                                        blnIsEndActivity = CheckEndActivity(navActivityStartEnd);
                                        if (blnIsEndActivity == true || navWorkflowProcess.HasChildren == false)
                                            break;
                                        // The status from StartNextActivities becomes the method's
                                        // return value.
                                        stsRetStatus = StartNextActivities(Convert.ToUInt64(str_ActivityID), navWorkflowProcess);
                                        #endregion
                                        break;
                                }
                                #endregion
                                break;
                            case "ACTIVE":
                                #region switch (str_NewStatus.ToUpper())
                                switch (str_NewStatus.ToUpper())
                                {
                                    case "COMPLETED":
                                        #region Cancel Sub Process if Sub Flow Activity
                                        // For a plain activity, successors are updated and the
                                        // timeline recalculated; the results of these two calls
                                        // are not checked.
                                        blnIsSubflowActivity = CheckWhetherSubflowActivity(navActivityStartEnd, out str_ProcessID, out str_ProcessInstanceStatus);
                                        if (blnIsSubflowActivity == false)
                                        {
                                            UpdateSuccessors(str_ActivityID, navWorkflowProcess);
                                            CalculateTimeLineForCompletedActivity(str_ActivityID);
                                        }

                                        // Completes the subprocess unless it is already completed.
                                        // A failure is wrapped as ACTIVITY_MODIFICATION_FAILED and
                                        // returned immediately, skipping successor handling.
                                        if (blnIsSubflowActivity == true && str_ProcessID != null && str_ProcessInstanceStatus.ToUpper() != "COMPLETED")
                                        {
                                            stsRetStatus = this.ChangeProcessState(Convert.ToUInt64(str_ProcessID), "Completed", true, TransferData);
                                            if (stsRetStatus != null)
                                            {
                                                objErrorCollection = new ALEngineError();
                                                objErrorCollection.AppendError(GPConstants.ErrorCode.ACTIVITY_MODIFICATION_FAILED, this.GetType().ToString(), "ChangeProcessState()", null, stsRetStatus);
                                                stsRetStatus = objErrorCollection.ErrorCollectionXML;

                                                return stsRetStatus;
                                            }
                                        }
                                        #endregion

                                        #region Start Next Sub Process, if End Activity is Cancelled the start next activity
                                        // A non-end activity hands control to its successors. An
                                        // end activity instead decides whether the whole process
                                        // finishes now.
                                        blnIsEndActivity = CheckEndActivity(navActivityStartEnd);
                                        if (blnIsEndActivity == false)
                                        {
                                            if (navWorkflowProcess.HasChildren == false)
                                                break;

                                            stsRetStatus = StartNextActivities(Convert.ToUInt64(str_ActivityID), navWorkflowProcess);
                                            break;
                                        }

                                        // Only when CheckProcessFinishMode returns true is the
                                        // parent process moved to Completed, using the id read
                                        // from the search output.
                                        blnIsProcessFinishModeManual = CheckProcessFinishMode(navWorkflowProcess);
                                        if (blnIsProcessFinishModeManual == false)
                                            break;

                                        stsRetStatus = ChangeProcessState(Convert.ToUInt64(lstrWorkflowProcessID), "Completed", true, TransferData);
                                        #endregion
                                        break;
                                    case "CANCELLED":
                                        #region Cancel Sub Process if Sub Flow Activity
                                        // Cancelling an active activity follows the same successor
                                        // update and timeline recalculation as completing it.
                                        blnIsSubflowActivity = this.CheckWhetherSubflowActivity(navActivityStartEnd, out str_ProcessID, out str_ProcessInstanceStatus);
                                        if (blnIsSubflowActivity == false)
                                        {
                                            UpdateSuccessors(str_ActivityID, navWorkflowProcess);
                                            CalculateTimeLineForCompletedActivity(str_ActivityID);
                                        }

                                        if (blnIsSubflowActivity == true && str_ProcessID != null && str_ProcessInstanceStatus.ToUpper() != "CANCELLED")
                                        {
                                            stsRetStatus = this.ChangeProcessState(Convert.ToUInt64(str_ProcessID), "Cancelled", true, TransferData);
                                            if (stsRetStatus != null)
                                            {
                                                return stsRetStatus;
                                            }
                                        }
                                        #endregion

                                        #region Start Next Sub Process, if End Activity is Cancelled the start next activity
                                        blnIsEndActivity = CheckEndActivity(navActivityStartEnd);
                                        // Unlike completion, cancelling an end activity never
                                        // completes the parent process. A failure to start
                                        // successors is returned straight away.
                                        if (blnIsEndActivity == false && navWorkflowProcess.HasChildren == true)
                                        {
                                            stsRetStatus = StartNextActivities(Convert.ToUInt64(str_ActivityID), navWorkflowProcess);
                                            if (stsRetStatus != null)
                                            {
                                                return stsRetStatus;
                                            }
                                        }
                                        #endregion
                                        break;
                                }
                                #endregion
                                break;
                        }
                        #endregion
                    }
                    #endregion
                }
                // Transitions not listed in the switches fall through here and return the last
                // status, normally null from a successful search.
                return stsRetStatus;
            }
            catch (Exception exc)
            {
                // Any exception is serialized as an ALError carrying the activity id, logged for
                // the tenant, and returned instead of rethrown.
                strsbErrorDetails = new StringBuilder(10);
                strsbErrorDetails.Append("ActivityID = " + str_ActivityID);
                objALError = new ALError(ErrorCodes.ACTIVITY_MODIFICATION_FAILED, "Exception in Activity Status Change.", ErrorObjectType.Activity, "Entity", ErrorType.Error, exc, strsbErrorDetails.ToString());
                stsRetStatus = objALError.Serialize();
                ExceptionTracing.LogError(this.TenantName, stsRetStatus);

                return stsRetStatus;
            }
        }
        #endregion

        #region ProcessStatusChanged
        /// <summary>
        /// Processes the status changed.
        /// </summary>
        /// <param name="str_ProcessID">The string To process ID.</param>
        /// <param name="str_PrevStatus">The string To previous status.</param>
        /// <param name="str_NewStatus">The string To new status.</param>
        /// <returns></returns>
        public string ProcessStatusChanged(string str_ProcessID, string str_PrevStatus, string str_NewStatus)
        {
            // Handles only the move from NEW, DRAFT or SUBMISSION IN PROGRESS to ACTIVE. It
            // locates the process's start activity and, when CheckActivityStartMode returns true,
            // moves that activity to the same new status. Every other transition, or a process
            // with no matching node, returns the search status, normally null.
            string stsRetStatus = null;
            string strInputXML;
            string strOutPutXML = null;
            OMInterface om;
            XPathDocument docParentInput;
            XPathNavigator navRetStatus;
            XPathNavigator navStartActivity = null;
            XPathNavigator nvgInputNavigator;
            string str_ActivityID;
            bool boo_IsStartActivityAvailable = false;
            bool blnIsActivityStartUsercontrolled = false;
            ALError objALError = null;
            StringBuilder strsbErrorDetails;
            string lstrStartMode;

            try
            {
                #region GET PROCESS INFORMATION
                // The search request for the process is built elsewhere in this class from the
                // process id.
                strInputXML = this.getSearchXMLforProcessStatusChanged(str_ProcessID);

                om = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
                stsRetStatus = om.GetHierarchialData(strInputXML, ref strOutPutXML);

                if (stsRetStatus == null)
                {
                    docParentInput = new XPathDocument(XmlReader.Create(new StringReader(strOutPutXML), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
                    nvgInputNavigator = docParentInput.CreateNavigator();

                    // A missing workflow process node in the output leaves everything unchanged
                    // and returns null.
                    navRetStatus = nvgInputNavigator.SelectSingleNode(GPConstants.XML_WORKFLOWPROCESSCOLLECTION_WORKFLOWPROCESS);

                    if (navRetStatus != null)
                    {
                        switch (str_PrevStatus.ToUpper())
                        {
                            case "NEW":
                            case "DRAFT":
                            case "SUBMISSION IN PROGRESS":
                                switch (str_NewStatus.ToUpper())
                                {
                                    case "ACTIVE":

                                        // GetStartActivity fills navStartActivity by ref and
                                        // returns whether a start activity was found.
                                        boo_IsStartActivityAvailable = this.GetStartActivity(navRetStatus, ref navStartActivity);
                                        if (boo_IsStartActivityAvailable == true)
                                        {
                                            // The start mode string is produced as an out value;
                                            // only the boolean result decides whether the start
                                            // activity is changed.
                                            blnIsActivityStartUsercontrolled = CheckActivityStartMode(navStartActivity, out lstrStartMode);
                                            if (blnIsActivityStartUsercontrolled == true)
                                            {
                                                // ACTIVITYID must exist on the start activity node,
                                                // since its value is converted to ulong on the next
                                                // line.
                                                str_ActivityID = navStartActivity.SelectSingleNode("ACTIVITYID").Value;
                                                // The status string is forwarded unchanged, so the
                                                // start activity receives the same casing the
                                                // process received.
                                                stsRetStatus = this.ChangeActivityState(Convert.ToUInt64(str_ActivityID), str_NewStatus, true, false);
                                            }
                                        }
                                        break;
                                }
                                break;
                        }
                    }
                }
                #endregion
                return stsRetStatus;
            }
            catch (Exception exc)
            {
                // Exceptions are logged with the process id and returned as serialized
                // PROCESS_MODIFICATION_FAILED error XML.
                strsbErrorDetails = new StringBuilder(10);
                strsbErrorDetails.Append("ProcessID = " + str_ProcessID);
                objALError = new ALError(ErrorCodes.PROCESS_MODIFICATION_FAILED, "Exception in Process Status Change.", ErrorObjectType.Process, "Entity", ErrorType.Error, exc, strsbErrorDetails.ToString());
                stsRetStatus = objALError.Serialize();
                ExceptionTracing.LogError(this.TenantName, stsRetStatus);

                return stsRetStatus;
            }
        }
        #endregion

        #region CalculateTimeLineForCompletedActivity
        /// <summary>
        /// Calculates the timeline of the process that holds the completed activity.
        /// </summary>
        /// <param name="str_ActivityID">The activity ID.</param>
        /// <returns></returns>
        public string CalculateTimeLineForCompletedActivity(string str_ActivityID)
        {
            // Builds the activity list for the owning process and numbers it. When the list is
            // empty, it substitutes a single entry for this activity with level "1". It then
            // recalculates the parent process timeline through CalculateTimeLine_Ex. Only that
            // call's status is returned; its offset and end time outputs are discarded.
            List<ActivityInfo> lstActivityInfo;
            ActivityInfo objActivityInfo;
            string stsRetStatus = null;
            string strParentProcessID = null;
            string strMaxParentBeginOffsetInMinutes = null;
            string strMaxParentEndOffsetInMinutes = null;
            DateTime dtBaseDate;
            DateTime dtParentEndTime;
            ALError objALError = null;
            StringBuilder strsbErrorDetails;
            try
            {
                lstActivityInfo = this.getActivityInfoListforProcess(str_ActivityID, out strParentProcessID);
                // new DateTime(1, 1, 1) is the date part of DateTime.MinValue and serves as the
                // base date for the calculation.
                dtBaseDate = new DateTime(1, 1, 1);
                if (lstActivityInfo.Count > 0)
                {
                    for (int cnt = 0; cnt < lstActivityInfo.Count; cnt++)
                    {
                        // LevelIDs follow list order starting at one; for example, three entries
                        // become "1", "2" and "3".
                        lstActivityInfo[cnt].LevelID = (cnt + 1).ToString();
                    }
                }
                else
                {
                    // Without this fallback, the timeline call would receive an empty list for an
                    // activity that has no listed peers.
                    objActivityInfo = new ActivityInfo(str_ActivityID, "1");
                    lstActivityInfo.Add(objActivityInfo);
                }
                // When no parent process id is returned, no timeline is calculated and null is
                // returned.
                if (strParentProcessID != null)
                {
                    // Passing true and a null argument fixes the calculation mode for this call.
                    // The out values are required by the signature but unused here.
                    stsRetStatus = this.CalculateTimeLine_Ex(strParentProcessID, dtBaseDate, lstActivityInfo, true, null, out strMaxParentBeginOffsetInMinutes, out strMaxParentEndOffsetInMinutes, out dtParentEndTime);
                }
                return stsRetStatus;

            }
            catch (Exception exc)
            {
                // Exceptions are logged with the activity id and returned as
                // ACTIVITY_MODIFICATION_FAILED error XML.
                strsbErrorDetails = new StringBuilder(10);
                strsbErrorDetails.Append("ActivityID = " + str_ActivityID);
                objALError = new ALError(ErrorCodes.ACTIVITY_MODIFICATION_FAILED, "Exception in CalculateTimeLineForCompletedActivity.", ErrorObjectType.Activity, "Entity", ErrorType.Error, exc, strsbErrorDetails.ToString());
                stsRetStatus = objALError.Serialize();
                ExceptionTracing.LogError(this.TenantName, stsRetStatus);
                return stsRetStatus;
            }
        }
        #endregion

        #region IsObjectReferenced
        /// <summary>
        /// Marks each OBJECT under the given node with an IsReferenced attribute set to "True" or
        /// "False". PROCESS objects are checked against PROCESSREFID, and PACKAGEDEFINITION objects
        /// against PACKAGEREFID, anywhere in the package definition list. The caller's node is
        /// edited in place; objects of any other type get no attribute.
        /// </summary>
        public string IsObjectReferenced(ref XmlNode xmlNode_ObjectXml)
        {
            string stsRetStatus;
            string strPackageDefinitionXML;
            XPathDocument objXmlNavigatorOuter;
            XmlNodeList objXmlNodeListOuter;
            ALError objALError;
            StringBuilder sbErrorDetail;
            string strError;

            try
            {
                // If the package definition list cannot be read, its error is returned and no
                // object is marked.
                stsRetStatus = GetPackageDefinitionList(true, out strPackageDefinitionXML);

                if (stsRetStatus != null)
                {
                    return stsRetStatus;
                }
                // The package list is parsed once and shared by all objects; a fresh navigator is
                // created for each lookup.
                objXmlNavigatorOuter = new XPathDocument(XmlReader.Create(new StringReader(strPackageDefinitionXML), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));

                // Objects are selected relative to the node passed in, so only its matching
                // children are examined.
                objXmlNodeListOuter = xmlNode_ObjectXml.SelectNodes(GPConstants.XML_OBJECT);

                foreach (XmlNode xmlNode_CurrentObject in objXmlNodeListOuter)
                {
                    // The TYPE text is matched exactly, including case. An object without a TYPE
                    // child throws, and the catch block returns error XML.
                    switch (xmlNode_CurrentObject.SelectSingleNode(GPConstants.XML_TYPE).InnerText)
                    {
                        case "PROCESS":

                            // Any descendant PROCESSREFID whose text equals the object's ID
                            // counts. For example, ID "15" with two references to 15 still gives a
                            // count of 2, which is at least 1, so the object is marked "True".
                            if (objXmlNavigatorOuter.CreateNavigator().Select("descendant::PROCESSREFID[text()='" + xmlNode_CurrentObject.SelectSingleNode(GPConstants.XML_ID).InnerText + "']").Count >= 1)
                            {
                                ((XmlElement)xmlNode_CurrentObject).SetAttribute("IsReferenced", "True");

                            }
                            else
                            {
                                ((XmlElement)xmlNode_CurrentObject).SetAttribute("IsReferenced", "False");
                            }
                            // The cast to XmlElement above assumes each OBJECT node is an element,
                            // which SetAttribute needs.
                            break;

                        case "PACKAGEDEFINITION":

                            // Same test as for processes, but against PACKAGEREFID, so a package
                            // is referenced when another package definition points to its ID.
                            if (objXmlNavigatorOuter.CreateNavigator().Select("descendant::PACKAGEREFID[text()='" + xmlNode_CurrentObject.SelectSingleNode(GPConstants.XML_ID).InnerText + "']").Count >= 1)
                            {
                                ((XmlElement)xmlNode_CurrentObject).SetAttribute("IsReferenced", "True");
                            }
                            else
                            {
                                ((XmlElement)xmlNode_CurrentObject).SetAttribute("IsReferenced", "False");
                            }
                            break;

                        // Unknown types are skipped without an attribute, so callers cannot treat
                        // a missing IsReferenced as "False".
                        default:
                            break;
                    }
                }
                // Null signals success; the results live in the attributes written to the caller's
                // node.
                return null;
            }
            catch (Exception exc)
            {
                // The error records the full input XML, including any attributes already set
                // before the failure, and is logged and returned as REST_FAILED.
                sbErrorDetail = new StringBuilder(10);
                sbErrorDetail.Append("Object XML = " + xmlNode_ObjectXml.OuterXml);
                objALError = new ALError(ErrorCodes.REST_FAILED, "Exception in IsObjectRefenced.", ErrorObjectType.Process, "Entity", ErrorType.Error, exc, sbErrorDetail.ToString());
                strError = objALError.Serialize();
                ExceptionTracing.LogError(this.TenantName, strError);

                return strError;
            }
        }
        #endregion
    }
}

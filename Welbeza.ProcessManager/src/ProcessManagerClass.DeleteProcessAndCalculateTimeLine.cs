/*
 * Deletes a workflow process, updates entities, and recalculates the start and due dates of a
 * process's activities, passing work to an OMInterface built for the current user, language and
 * tenant. DeleteProcess queues one ENTITY UPDATEDATA operation per supplied ACTIVITY, then the
 * WORKFLOWPROCESS delete, and runs the queue in one Execute call. CalculateTimeLine reads the
 * process hierarchy and walks its activities breadth-first from the start activity along
 * transitions. It dates each activity from its predecessor's due date plus its duration via
 * GetDueDate, and recurses into sub-processes. It gathers the results in ACTIVITYCOLLECTION and
 * ACTIVITYDEPENDENCY documents and saves them through Update followed by OMInterface.Execute.
 * DeleteProcess, Update and CalculateTimeLine report failure through a returned error string and
 * log exceptions with ExceptionTracing.LogError against TenantName.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Xml;
using System.Xml.XPath;

using Welbeza.Services.Engines;
using Welbeza.Framework;
using Welbeza.Diagnostic;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// This class is used to manage activities in Welbeza.
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {
        #region Delete Process

        /// <summary>
        /// This method deletes the process passed.
        /// </summary>
        /// <param name="WorkflowProcessID">ID of the process which you want to delete.</param>
        /// <param name="AllocationDisassociationXML">Deletion Mode for associated Entity sets like allocation and disassociation.</param>
        /// <returns>Returns null on successful deletion of Process else returns ErrorXML.</returns>
        public string DeleteProcess( System.UInt64 WorkflowProcessID, string AllocationDisassociationXML ) 
        {
            // The queue gathers every operation for this delete so that they are serialized into
            // one XML document and sent to OMInterface in a single Execute call.
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            OMInterface objOMInterface = null;

            string strReturnValue = null;
            string strXml = null;
            StringBuilder objStringBuilder = null;
            ALError objALError = null;
            try
            {
                // The interface is created per call from the inherited UserID, CurrentLanguage and
                // TenantName, so each call runs under the identity the class currently holds.
                objOMInterface = new OMInterface( UserID, CurrentLanguage, TenantName );
                // Operations run in the order they are added, so the allocation and disassociation
                // updates below go into the queue before the delete.
                objOperationQueue = new OperationQueue( false );
                objStringBuilder = new StringBuilder();

                //Prepare allocation queue
                if( !String.IsNullOrEmpty( AllocationDisassociationXML ) )
                {
                    // The caller's XML is parsed read-only. Malformed XML throws here and is
                    // turned into a PROCESSDELETEEXCEPTION error by the catch block.
                    XPathDocument objXPathDocument = new XPathDocument( new StringReader( AllocationDisassociationXML ) );
                    // The path is relative to the document root, so only ACTIVITY elements that
                    // sit directly under a root named ACTIVITYCOLLECTION are selected; any other
                    // root yields no updates.
                    XPathNodeIterator objXpathIterator = objXPathDocument.CreateNavigator().Select( "ACTIVITYCOLLECTION/ACTIVITY" );

                    // Each selected ACTIVITY becomes its own operation. For example, a collection
                    // with two ACTIVITY children produces two UPDATEDATA operations, queued in
                    // document order ahead of the delete.
                    while( objXpathIterator.MoveNext() )
                    {
                        // The whole ACTIVITY element, including its own tag, is passed as
                        // INPUTXML, so each update receives a self-contained entity document.
                        objOperation = new Operation( "ENTITY", "UPDATEDATA" );
                        objOperation.AddParameter( "INPUTXML", objXpathIterator.Current.OuterXml );
                        objOperationQueue.AddOperation( objOperation );
                    }
                }

                //Add WorkflowProcess delete operation
                objOperation = new Operation( "ENTITY", "DELETE" );
                // The unsigned ID is sent as decimal text, so an ID of 42 is sent as "42".
                objOperation.AddParameter( "ENTITYID" , WorkflowProcessID.ToString() );
                objOperation.AddParameter( "ENTITYTYPENAME" , "WORKFLOWPROCESS" );
                // Added last so that the preceding entity updates are already in the queue when
                // the process itself is deleted.
                objOperationQueue.AddOperation( objOperation );

                // The queue is serialized only after all operations are added, so the XML sent
                // describes the complete set.
                strXml = objOperationQueue.Xml;
                // Execute takes the XML by reference and returns null on success; any non-null
                // string is the engine's error.
                strReturnValue = objOMInterface.Execute( ref strXml );

                // An engine error is wrapped with PROCESSDELETEEXCEPTION and the WorkflowProcess
                // object type before it goes back to the caller; on success null is returned
                // unchanged.
                if( strReturnValue != null )
                    strReturnValue = PrepareErrorXML( strReturnValue, ErrorCodes.PROCESSDELETEEXCEPTION, ErrorObjectType.WorkflowProcess );
                return strReturnValue;
            }
            catch( Exception ex )
            {
                // The process ID is the only context recorded with the error, so the serialized
                // error names which process failed.
                objStringBuilder.AppendFormat( "WorkflowProcessID = {0}", WorkflowProcessID.ToString() );
                // The error is built as an Exception-type ALError carrying the caught exception
                // and the context text.
                objALError = new ALError(ErrorCodes.PROCESSDELETEEXCEPTION, "Exception while deleting process.", ErrorObjectType.WorkflowProcess, "ENTITY", ErrorType.Exception , ex , objStringBuilder.ToString());
                // The serialized error is both logged and returned, so callers see the same text
                // that goes to the trace.
                strReturnValue = objALError.Serialize();
                ExceptionTracing.LogError(TenantName, strReturnValue);
                return strReturnValue;
            }
        }
        #endregion

        #region Update

        /// <summary>
        /// This method is used for updating Entities for Immediate Effect based on the ObjectType Passed.
        /// </summary>
        /// <param name="TargetEntityID">Target Entity whose Facets are to be updated. Required for Update of Facets.</param>
        /// <param name="RelationShipName">Relationship Name between the Entity and Target Entity. Required for Update of Facets</param>
        /// <param name="ObjectName">Objectname of the object that is to updated.</param>
        /// <param name="InputXML">Input Xml with the values to be updated.</param>
        /// <param name="ObjectTypeName">Objecttype of the ObjectName passed.</param>
        /// <param name="ReturnXML">Returns final xml of the updated entity.</param>
        /// <returns>Returns Null if there is no Error else Returns Error</returns>
        public string Update( string TargetEntityID, string RelationShipName, string ObjectName, ref string InputXML, ErrorObjectType ObjectTypeName, ref string ReturnXML )
        {
            // result carries the first error met or the result of UpdateEntity, and is what the
            // method returns.
            string result = null;
            System.Collections.Hashtable htRelationshipsUpdatedForEntity = null;
            ALError objALError = null;
            StringBuilder objStringBuilder = null;
            try
            {
                // A new, empty table is created on every call and handed to UpdateEntity, so
                // nothing is shared between separate Update calls.
                htRelationshipsUpdatedForEntity = new System.Collections.Hashtable();

                //Check if UniqueID element is present for Associations and parents with FACETOPERATIONTYPE=Update and if so get a Unique ID and replace it.
                result = GenerateUniqueIDForNewEntityFacet( ref InputXML );
                // When unique ID generation fails, its error is returned and UpdateEntity is never
                // reached; InputXML is passed by reference and may already have been rewritten.
                if( result != null )
                    return result;
                // UpdateEntity receives the InputXML as rewritten by the unique ID step, and its
                // return value becomes this method's result; ReturnXML is filled by reference.
                result = UpdateEntity( TargetEntityID, RelationShipName, ObjectName, InputXML, ObjectTypeName, htRelationshipsUpdatedForEntity, ref ReturnXML );
            }
            catch ( Exception ex )
            {
                // The builder grows past its initial capacity as needed, so long entity IDs are
                // recorded in full.
                objStringBuilder = new StringBuilder( 10 );
                objStringBuilder.Append( "TargetEntityID = " + TargetEntityID );
                // The error is tagged with UPDATEEXCEPTION and the WorkflowProcess object type
                // whatever ObjectTypeName was passed in.
                objALError = new ALError(ErrorCodes.UPDATEEXCEPTION, "Exception while updating entity.", ErrorObjectType.WorkflowProcess, "Entity", ErrorType.Exception , ex , objStringBuilder.ToString());
                result = objALError.Serialize();
                // The serialized error is logged against the tenant and then returned through
                // result.
                ExceptionTracing.LogError( TenantName, result );
            }
            // Both the success path and the catch block end here.
            return result;
        }

        #endregion

        #region Time Line

        /// <summary>
        /// This function returns the duration passed unchanged.
        /// </summary>
        /// <param name="DurationInMinutes">Duration in minutes</param>
        /// <param name="RemainingMins">Remaining minutes, always zero</param>
        /// <returns>Returns the duration passed</returns>
        public System.Int64 ConvertMinutesToDays(System.Int64 DurationInMinutes, out System.Int64 RemainingMins)
        {
            // For example, a call with 1500 returns 1500 and sets RemainingMins to 0; no division
            // into days takes place.
            RemainingMins = 0;
            return DurationInMinutes;
        }

        /// <summary>
        /// This method Calculates and Updates Process Timeline based on the value passed.
        /// </summary>
        /// <param name="ProcessInstanceID">ProcessInstanceID Whose timeline has to be calculated and updated based on the Start Date passed.</param>
        /// <param name="StartDate">Start Date to be considered to calculate in the process timeline.</param>
        /// <param name="ReturnXML">Returns Updated Process XML.</param>
        /// <param name="TotalProcessDuration">Retruns the Duration taken to Complete Process.</param>
        /// <param name="UpdatedProcessDueDate">Returns updated due date for the process.</param>
        /// <returns>Returns null on successful updation of Process Timeline else returns ErrorXML.</returns>
        public string CalculateTimeLine( string ProcessInstanceID, System.DateTime StartDate, out string ReturnXML, out string TotalProcessDuration, out System.DateTime UpdatedProcessDueDate )
        {
            // strResult holds the first error met; a null value at the end means the timeline was
            // calculated and saved.
            string strResult = null;
            string strInputXML = null;
            string strUpdateXML = null;
            XmlDocument objXmlDocument_OutputXML = null;
            XmlDocument objXmlDocument_Activities = null;
            XmlDocument objXmlDocument_ActivityDependency = null;
            XmlDocument objXmlDocument_ReturnXML = null;
            XmlDocument objXmlDocument_UpdatedProcess = null;
            XmlNode objXmlNode_InputXML = null;
            XmlNode objXmlNode_TransactionElement = null;
            XmlNode objXmlNode_Process = null;
            XmlNode objXmlNode_WorkflowProcess = null;
            XmlNode objXmlNode_Activity = null;
            XmlNode objXmlNode_SourceActivity = null;
            XmlNode objXmlNode_PredecessorActivity = null;
            XmlNode objXmlNode_ProcessActivity = null;
            XmlNode objXmlNode_ProcessTransition = null;
            XmlNode objXmlNode_StartActivity = null;
            XmlNode objXmlNode_ActivityID = null;
            XmlNode objXmlNode_StartDate = null;
            XmlNode objXmlNode_DueDate = null;
            XmlNode objXmlNode_ModifiedActivityInformation = null;
            XmlNode objXmlNode_ModifiedElement = null;
            XmlNode objXmlNode_ActivityDependency = null;
            XmlNode objXmlNode_DependentActivity = null;
            XmlNode objXmlNode_ActivityDueDate = null;
            XmlNode objXmlNode_ActivityDuration = null;
            XmlNode objXmlNode_Temp_StartDate = null;
            XmlNode objXmlNode_Temp_DueDate = null;
            XmlNode objXmlNode_Temp_Duration = null;
            XmlNode objXmlNode_Temp_Status = null;
            XmlNode objXmlNode_UpdatedProcess = null;
            XmlNode objXmlNode_ProcessDueDate = null;

            XmlNodeList objXmlNodeList_Transition = null;
            XmlNodeList objXmlNodeList_ActivityNodes = null;
            string strActivityID = null;
            string strActivityDependencyActivityID = null;
            string strPredecessors = null;
            string[] strPreceedingActivities = null;
            string strInformationCollectionXML = null;
            string strProcessXML = null;
            // Holds IDs of activities still to visit, in breadth-first order from the start
            // activity along PROCESS_TRANSITION links.
            System.Collections.Queue objQueue_TransitionActivityIDS = null;
            // Keys are the IDs of activities already taken from the queue, starting with the start
            // activity. The table stops an activity being processed twice and later supplies the
            // IDs left out of the unconnected-activity query.
            Hashtable objHashTable_UpdatedActivity = null;
            bool blnIsSubProcessCalculated = false;
            bool blnSubWorkFlowExists = false;
            System.DateTime ActivityDueDate;
            System.DateTime dtActivityDueDate;
            System.DateTime dtActivityStartDate;
            System.DateTime dtPredecessorDueDate;
            int intDueDate_Day = 0;
            int intDueDate_Month = 0;
            int intDueDate_Year = 0;
            // Running total of the durations of activities in this process, excluding end
            // activities and sub-flow activities; sub-process totals are added on their own when a
            // sub-flow is dated.
            System.Int64 intProcessDuration = 0;
            System.Int64 intFinishActivityMinutes;
            OMInterface objOMInterface = null;
            StringBuilder sbHashtableElements = null;
            StringBuilder sbBuildString = null;
            string strStartActivity = null;
            string strEndActivity = null;
            // Semicolon-wrapped list of the start activity's direct successors, such as ";A2;A3;",
            // so that a Contains check on ";A2;" matches whole IDs only.
            string strIndependentActivities = null;
            string strProcessWorkflowInformationID = null;
            bool blnIsPreceedingIndependentActivitiesCalculated = false;
            // This flag is set to true only inside the predecessor check, so for an activity whose
            // predecessor list is empty the value left by the previously processed activity
            // decides the branch taken.
            bool blnIsPredecessorsUpdated = true;
            bool blnIsDraftActivity = false;
            StringBuilder sbActivityListToBecalculated = null;
            string strSubActivityErrorXML = null;
            string strProcessErrorXML = null;
            string strActivityInformationElement = null;
            ALError objALError = null;
            StringBuilder objStringBuilder = null;
            int i;

            try
            {
                // Holds the ACTIVITYCOLLECTION of recalculated activities. It is both the output
                // sent for saving and the place where a predecessor's new DUEDATE is looked up.
                objXmlDocument_OutputXML = new XmlDocument();
                // Will hold this process's WORKFLOWPROCESS element. Its activity dates are edited
                // in place, so later lookups through its OuterXml see dates already calculated.
                objXmlDocument_Activities = new XmlDocument();
                // Holds the ACTIVITYDEPENDENCY list of activities that could not be dated because
                // their predecessors had not been processed yet.
                objXmlDocument_ActivityDependency = new XmlDocument();
                objXmlDocument_UpdatedProcess = new XmlDocument();
                // Wraps the Update result in INPUTXML with a TRANSACTION flag before it is sent to
                // Execute.
                objXmlDocument_ReturnXML = new XmlDocument();
                sbHashtableElements = new StringBuilder( 300 );
                // The out parameters are assigned at the start so every return path leaves them
                // set; recursive calls for sub-processes overwrite them later.
                ReturnXML = null;
                objOMInterface = new OMInterface( UserID, CurrentLanguage, TenantName );
                // Builds the query that fetches the process instance with its activities and
                // transitions for GetHierarchialData.
                strInputXML = PrepareXMLForGetProcess( ProcessInstanceID );
                TotalProcessDuration = null;
                // A default DateTime stands for "no due date found" until a saved process supplies
                // one or a recursive call replaces it.
                UpdatedProcessDueDate = new DateTime();
                // The process is read with the search above; its WORKFLOWPROCESS is taken out of
                // the collection below.
                strResult = objOMInterface.GetHierarchialData( strInputXML, ref strProcessXML );
                // When the lookup fails its error is returned as is; the check at the end of the
                // method then clears ReturnXML.
                if( strResult == null )
                {
                    intProcessDuration = 0;

                    // Create Root Element for Activity Collection
                    objXmlNode_Activity = objXmlDocument_OutputXML.CreateElement( "ACTIVITYCOLLECTION" );
                    objXmlDocument_OutputXML.AppendChild( objXmlNode_Activity );

                    // loading process xml to XmlDOcument
                    objXmlDocument_Activities.LoadXml( strProcessXML );
                    // Reloading the document with only the WORKFLOWPROCESS element makes it the
                    // root, so the relative XPath queries below and the OuterXml passed to
                    // GetMaxDurationFromPredecessorsAndActivityID cover this single process. A
                    // collection without a WORKFLOWPROCESS raises an exception that the catch
                    // block turns into an error.
                    objXmlDocument_Activities.LoadXml( objXmlDocument_Activities.SelectSingleNode( "WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS" ).OuterXml );

                    objXmlNode_Process = objXmlDocument_Activities.SelectSingleNode( "WORKFLOWPROCESS" );
                    objXmlNode_ProcessActivity = objXmlNode_Process.SelectSingleNode( "PROCESS_ACTIVITY" );
                    objXmlNode_ProcessTransition = objXmlNode_Process.SelectSingleNode( "PROCESS_TRANSITION" );
                    // The process information ID is later handed to PrepareXMLForUpdate together
                    // with the total duration.
                    strProcessWorkflowInformationID = objXmlNode_Process.SelectSingleNode( "PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID" ).InnerText;

                    // Create Root Element for Activity Dependency
                    objXmlNode_ActivityDependency = objXmlDocument_ActivityDependency.CreateElement( "ACTIVITYDEPENDENCY" );
                    objXmlDocument_ActivityDependency.AppendChild( objXmlNode_ActivityDependency );

                    // get start activity
                    objXmlNode_StartActivity = objXmlNode_ProcessActivity.SelectSingleNode( "ACTIVITY[STARTACTIVITY/text()='True']" );

                    if( objXmlNode_StartActivity != null )
                    {
                        objXmlNode_Temp_Status = objXmlNode_StartActivity.SelectSingleNode( "STATUS" );
                        objXmlNode_StartDate = objXmlNode_StartActivity.SelectSingleNode( "STARTDATE" );
                        objXmlNode_DueDate = objXmlNode_StartActivity.SelectSingleNode( "DUEDATE" );
                        objXmlNode_Temp_Duration = objXmlNode_StartActivity.SelectSingleNode( "ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION" );
                        // The information ID is needed to rebuild the ACTIVITY_INFORMATION
                        // relation sent back with the activity.
                        strInformationCollectionXML = objXmlNode_StartActivity.SelectSingleNode( "ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID" ).InnerText;
                        // The duration is kept as text and passed on in that form to the output
                        // XML.
                        strActivityInformationElement = objXmlNode_Temp_Duration.InnerText;

                        // Status is compared case-insensitively; only a NEW or DRAFT start
                        // activity has its dates replaced, while any other status keeps the stored
                        // dates.
                        if( objXmlNode_Temp_Status.InnerText.ToUpper() == "NEW" || objXmlNode_Temp_Status.InnerText.ToUpper() == "DRAFT" )
                        {
                            blnIsDraftActivity = true;
                        }
                        else
                        {
                            blnIsDraftActivity = false;
                        }

                        strStartActivity = objXmlNode_StartActivity.SelectSingleNode( "ACTIVITYID" ).InnerText;

                        // The start activity is the first entry in the output collection, so its
                        // successors can read its DUEDATE from there.
                        objXmlNode_SourceActivity = objXmlDocument_OutputXML.CreateElement( "ACTIVITY" );
                        objXmlNode_Activity.AppendChild( objXmlNode_SourceActivity );

                        objXmlNode_ActivityID = objXmlDocument_OutputXML.CreateElement( "ACTIVITYID" );
                        objXmlNode_ActivityID.InnerText = strStartActivity;
                        objXmlNode_SourceActivity.AppendChild( objXmlNode_ActivityID );

                        sbBuildString = new StringBuilder();
                        // The MODIFIED attribute holds "TRUE" or "FALSE" from the uppercased
                        // boolean, and the duration is copied unchanged from the stored activity.
                        sbBuildString.AppendFormat("<ACTIVITYINFORMATION MODIFIED='{0}'><ACTIVITYINFORMATIONID>{1}</ACTIVITYINFORMATIONID>", blnIsDraftActivity.ToString().ToUpper(), strInformationCollectionXML);
                        sbBuildString.AppendFormat("<DURATION>{0}</DURATION>", objXmlNode_Temp_Duration.InnerText);
                        sbBuildString.AppendFormat("</ACTIVITYINFORMATION>", new object[0]);

                        // The TYPE attribute value RELATION is set on the wrapper, and the built
                        // ACTIVITYINFORMATION becomes its content.
                        objXmlNode_ModifiedActivityInformation = objXmlDocument_OutputXML.CreateElement( "ACTIVITY_INFORMATION" );
                        ((XmlElement)objXmlNode_ModifiedActivityInformation).SetAttribute( "TYPE", "RELATION" );
                        objXmlNode_ModifiedActivityInformation.InnerXml = sbBuildString.ToString();
                        objXmlNode_SourceActivity.AppendChild( objXmlNode_ModifiedActivityInformation );

                        objXmlNode_ModifiedElement = objXmlDocument_OutputXML.CreateElement( "MODIFIED" );
                        // The MODIFIED element carries the same TRUE or FALSE value as the
                        // attribute above.
                        objXmlNode_ModifiedElement.InnerText = blnIsDraftActivity.ToString().ToUpper();
                        objXmlNode_SourceActivity.AppendChild( objXmlNode_ModifiedElement );

                        // Only a draft start activity is moved to the requested StartDate; the
                        // stored dates of a started activity are kept.
                        if( blnIsDraftActivity )
                        {
                            // Get the start Date.
                            intDueDate_Day = System.Convert.ToInt32( objXmlNode_StartDate.SelectSingleNode( "DAY" ).InnerText );
                            // The DAY, MONTH and YEAR text must be numeric; anything else raises
                            // an exception that the catch block turns into an error.
                            intDueDate_Month = System.Convert.ToInt32( objXmlNode_StartDate.SelectSingleNode( "MONTH" ).InnerText );
                            intDueDate_Year = System.Convert.ToInt32( objXmlNode_StartDate.SelectSingleNode( "YEAR" ).InnerText );

                            // The stored start date is rebuilt at midnight; an impossible date
                            // such as day 31 of month 2 throws and is handled by the catch block.
                            dtActivityStartDate = new System.DateTime( intDueDate_Year, intDueDate_Month, intDueDate_Day );

                            // StartDate is compared with its time of day, so a StartDate carrying
                            // a time differs from the stored midnight date even on the same day
                            // and gets a new node. When they are equal, the existing STARTDATE
                            // node is kept.
                            if( StartDate != dtActivityStartDate )
                            {
                                sbBuildString = new StringBuilder( 125 );
                                // The new node holds only the day, month and year of StartDate,
                                // with hour, minute and second written as 0.
                                sbBuildString.AppendFormat("<DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>0</HOUR><MINUTE>0</MINUTE><SECOND>0</SECOND>",StartDate.Day.ToString(), StartDate.Month.ToString(), StartDate.Year.ToString());
                                objXmlNode_StartDate = objXmlDocument_OutputXML.CreateElement("STARTDATE");
                                objXmlNode_StartDate.InnerXml = sbBuildString.ToString();
                            }

                            sbBuildString = null;
                            sbBuildString = new StringBuilder( 125 );
                            // The draft start activity is given a DUEDATE equal to StartDate, so
                            // it is due on the day it starts.
                            sbBuildString.AppendFormat("<DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>0</HOUR><MINUTE>0</MINUTE><SECOND>0</SECOND>",StartDate.Day.ToString(), StartDate.Month.ToString(), StartDate.Year.ToString());

                            objXmlNode_DueDate = objXmlDocument_OutputXML.CreateElement("DUEDATE");
                            objXmlNode_DueDate.InnerXml = sbBuildString.ToString();
                        }

                        // ImportNode copies the date nodes into the output document, since a node
                        // from one XmlDocument cannot be appended to another.
                        objXmlNode_SourceActivity.AppendChild( objXmlDocument_OutputXML.ImportNode( objXmlNode_StartDate, true ) );
                        objXmlNode_SourceActivity.AppendChild( objXmlDocument_OutputXML.ImportNode( objXmlNode_DueDate, true ) );
                        // The old STARTDATE and DUEDATE are removed from the process copy and
                        // replaced with the chosen ones, so
                        // GetMaxDurationFromPredecessorsAndActivityID later reads the new dates
                        // from the OuterXml of the process copy.
                        objXmlNode_StartActivity.RemoveChild( objXmlNode_StartActivity.SelectSingleNode( "STARTDATE" ) );
                        objXmlNode_StartActivity.RemoveChild( objXmlNode_StartActivity.SelectSingleNode( "DUEDATE" ) );
                        objXmlNode_StartActivity.AppendChild( objXmlDocument_Activities.ImportNode( objXmlNode_StartDate, true ) );
                        objXmlNode_StartActivity.AppendChild( objXmlDocument_Activities.ImportNode( objXmlNode_DueDate, true ) );

                        /* Time Line Calculation*/
                        objXmlNode_WorkflowProcess = objXmlNode_StartActivity.SelectSingleNode( "SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID" );
                        // A start activity that is a sub-flow triggers a recursive calculation
                        // with the same StartDate. The recursion overwrites this call's out
                        // parameters, and its total is not written onto the start activity here.
                        if( objXmlNode_WorkflowProcess != null )
                        {
                            // recursively call and get the duration.
                            strResult = CalculateTimeLine(objXmlNode_WorkflowProcess.InnerText, StartDate, out ReturnXML, out TotalProcessDuration, out UpdatedProcessDueDate);

                            // A failure in the sub-process stops this calculation at once and
                            // returns the sub-process error.
                            if (strResult != null)
                            {
                                return strResult;
                            }
                        }

                        objHashTable_UpdatedActivity = new Hashtable();
                        // The start activity is marked as processed before the walk so a
                        // transition loop back to it is never dated again.
                        objHashTable_UpdatedActivity.Add( strStartActivity, true );

                        // Without a PROCESS_TRANSITION element nothing beyond the start activity
                        // is dated and nothing is saved.
                        if( objXmlNode_ProcessTransition != null )
                        {
                            // Selects every transition leaving the start activity; each gives one
                            // direct successor.
                            objXmlNodeList_Transition = objXmlNode_ProcessTransition.SelectNodes( "TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + strStartActivity + "']" );

                            // A start activity with no outgoing transitions ends the calculation
                            // without saving anything.
                            if( objXmlNodeList_Transition.Count > 0 )
                            {
                                objQueue_TransitionActivityIDS = new Queue();
                                sbActivityListToBecalculated = new StringBuilder();

                                // Each direct successor is queued and also recorded in the
                                // independent list, so it is later dated from the start activity's
                                // due date instead of a computed predecessor.
                                foreach( XmlNode objXmlNode in objXmlNodeList_Transition )
                                {
                                    strActivityDependencyActivityID = objXmlNode.SelectSingleNode( "TOACTIVITY/ACTIVITY/ACTIVITYID" ).InnerText;
                                    objQueue_TransitionActivityIDS.Enqueue( strActivityDependencyActivityID );
                                    sbActivityListToBecalculated.AppendFormat( ";{0}", strActivityDependencyActivityID );
                                }

                                // The closing semicolon puts every ID between two separators; for
                                // successors A2 and A3 the list reads ";A2;A3;".
                                sbActivityListToBecalculated.Append( ";" );
                                strIndependentActivities = sbActivityListToBecalculated.ToString();

                                if( objQueue_TransitionActivityIDS.Count > 0 )
                                {
                                    // Breadth-first walk: successors are queued as activities are
                                    // processed, and the loop ends when no unseen IDs remain.
                                    while( objQueue_TransitionActivityIDS.Count > 0 )
                                    {
                                        // Flags are reset for every activity so values from the
                                        // previous activity do not carry over.
                                        strActivityID = (string)objQueue_TransitionActivityIDS.Dequeue();
                                        objXmlNode_StartActivity = null;
                                        blnIsSubProcessCalculated = false;
                                        blnSubWorkFlowExists = false;
                                        blnIsDraftActivity = false;

                                        // An ID already taken from the queue is dropped, so an
                                        // activity reached along several paths is handled only the
                                        // first time it is dequeued, whether or not it could be
                                        // dated then.
                                        if( !objHashTable_UpdatedActivity.ContainsKey( strActivityID ) )
                                        {
                                            objHashTable_UpdatedActivity.Add( strActivityID, true );

                                            // The activity node is found in the process copy by
                                            // ID; an ID with no matching ACTIVITY raises an
                                            // exception that the catch block turns into an error.
                                            objXmlNode_StartActivity = objXmlNode_ProcessActivity.SelectSingleNode( "ACTIVITY[ACTIVITYID/text()='" + strActivityID + "']" );

                                            objXmlNode_Temp_Status = objXmlNode_StartActivity.SelectSingleNode("STATUS");
                                            objXmlNode_WorkflowProcess = objXmlNode_StartActivity.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID");
                                            if ( objXmlNode_WorkflowProcess != null )
                                            {
                                                blnSubWorkFlowExists = true;
                                            }

                                            // An activity counts as draft when its status is NEW
                                            // or DRAFT, or when it runs a sub-flow; the flag is
                                            // written into the MODIFIED element of its output
                                            // entry.
                                            if(objXmlNode_Temp_Status.InnerText.ToUpper() == "NEW" ||
                                               objXmlNode_Temp_Status.InnerText.ToUpper() == "DRAFT" ||
                                               blnSubWorkFlowExists )
                                            {
                                                blnIsDraftActivity = true;
                                            }

                                            strInformationCollectionXML = objXmlNode_StartActivity.SelectSingleNode( "ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID" ).InnerText;
                                            // ENDACTIVITY text decides whether a duration is added
                                            // and whether a gap is inserted before the start date.
                                            strEndActivity = objXmlNode_StartActivity.SelectSingleNode( "ENDACTIVITY" ).InnerText;
                                            objXmlNode_Temp_StartDate = objXmlNode_StartActivity.SelectSingleNode( "STARTDATE" );
                                            objXmlNode_Temp_DueDate = objXmlNode_StartActivity.SelectSingleNode( "DUEDATE" );
                                            objXmlNode_Temp_Duration = objXmlNode_StartActivity.SelectSingleNode( "ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION" );
                                            // The duration text is kept for the total and for due
                                            // date calculation below.
                                            strActivityInformationElement = objXmlNode_Temp_Duration.InnerText;

                                            // Only ordinary activities add their own duration; end
                                            // activities add nothing and sub-flows add their
                                            // sub-process total later. For example, two ordinary
                                            // activities of 60 and 120 give a total of 180. The
                                            // duration text must parse as a 64-bit integer.
                                            if( strEndActivity.ToUpper() != "TRUE" & !blnSubWorkFlowExists )
                                            {
                                                intProcessDuration = intProcessDuration + System.Convert.ToInt64( strActivityInformationElement );
                                            }

                                            // Successors are queued even if already processed; the
                                            // visited check drops them when they come up.
                                            objXmlNodeList_Transition = objXmlNode_ProcessTransition.SelectNodes( "TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + strActivityID + "']" );

                                            if( objXmlNodeList_Transition.Count > 0 )
                                            {
                                                foreach( XmlNode objXmlNode in objXmlNodeList_Transition )
                                                {
                                                    strActivityDependencyActivityID = objXmlNode.SelectSingleNode( "TOACTIVITY/ACTIVITY/ACTIVITYID" ).InnerText;
                                                    objQueue_TransitionActivityIDS.Enqueue( strActivityDependencyActivityID );
                                                }
                                            }

                                            // True for direct successors of the start activity,
                                            // which skip the predecessor search.
                                            blnIsPreceedingIndependentActivitiesCalculated = strIndependentActivities.Contains( ";" + strActivityID + ";" );

                                            if( !blnIsPreceedingIndependentActivitiesCalculated )
                                            {
                                                // Get Max Predecessor Activity.
                                                GetMaxDurationFromPredecessorsAndActivityID( strActivityID, objXmlDocument_Activities.OuterXml, out strPredecessors, out strActivityDependencyActivityID );
                                            }
                                            else
                                            {
                                                // A direct successor is dated from the start
                                                // activity's due date, and strPredecessors keeps
                                                // whatever value it last received.
                                                strActivityDependencyActivityID = strStartActivity;
                                            }

                                            // With no predecessor list the readiness check is
                                            // skipped and the flag keeps its previous value.
                                            if( strPredecessors != null && strPredecessors != "" )
                                            {
                                                // Splitting Predecessor Activities.
                                                strPreceedingActivities = strPredecessors.Split( ';' );
                                                blnIsPredecessorsUpdated = true;

                                                // Checking whether all the Predecessor Activities are updated or not.
                                                for(i = 0  ; i < strPreceedingActivities.Length ; i++ )
                                                {
                                                    // An activity is ready only when every listed
                                                    // predecessor has already been taken from the queue;
                                                    // one unprocessed predecessor sends it to the
                                                    // dependency list.
                                                    if( strPreceedingActivities[i] != "" && !objHashTable_UpdatedActivity.ContainsKey( strPreceedingActivities[i] ) )
                                                    {
                                                        blnIsPredecessorsUpdated = false;
                                                        break;
                                                    }
                                                }
                                            }

                                            if(blnIsPredecessorsUpdated)
                                            {
                                                // The predecessor's new dates are read from the
                                                // output collection; a predecessor not present there
                                                // sends this activity to the dependency list.
                                                objXmlNode_PredecessorActivity = objXmlNode_Activity.SelectSingleNode("ACTIVITY[ACTIVITYID='" + strActivityDependencyActivityID + "']");
                                                if (objXmlNode_PredecessorActivity != null)
                                                {
                                                    objXmlNode_ActivityDueDate = objXmlNode_PredecessorActivity.SelectSingleNode("DUEDATE");

                                                    intDueDate_Day = System.Convert.ToInt32(objXmlNode_ActivityDueDate.SelectSingleNode("DAY").InnerText);
                                                    intDueDate_Month = System.Convert.ToInt32(objXmlNode_ActivityDueDate.SelectSingleNode("MONTH").InnerText);
                                                    intDueDate_Year = System.Convert.ToInt32(objXmlNode_ActivityDueDate.SelectSingleNode("YEAR").InnerText);
                                                    
                                                    // The predecessor's due date is rebuilt without a
                                                    // time of day; invalid parts throw and are handled
                                                    // by the catch block.
                                                    dtPredecessorDueDate = new System.DateTime(intDueDate_Year, intDueDate_Month, intDueDate_Day);

                                                    // An activity that is not a direct successor and
                                                    // whose ENDACTIVITY reads FALSE starts a gap of
                                                    // ConvertDaysToMinutes(2) minutes after its
                                                    // predecessor's due date, worked out by GetDueDate.
                                                    // Direct successors and other activities start on
                                                    // the predecessor's due date.
                                                    if ((!blnIsPreceedingIndependentActivitiesCalculated) && (strEndActivity.ToUpper() == "FALSE"))
                                                    {
                                                        intFinishActivityMinutes = ConvertDaysToMinutes(2);
                                                        GetDueDate(dtPredecessorDueDate, intFinishActivityMinutes.ToString(), out dtActivityDueDate);
                                                    }
                                                    else
                                                    {
                                                        dtActivityDueDate = dtPredecessorDueDate;
                                                    }

                                                    // An empty STARTDATE is given the full set of child
                                                    // elements first, so the DAY, MONTH and YEAR lookups
                                                    // below find nodes to fill.
                                                    if (!objXmlNode_Temp_StartDate.HasChildNodes)
                                                    {
                                                        objXmlNode_Temp_StartDate.InnerXml = "<DAY/><MONTH/><YEAR/><HOUR>0</HOUR><MINUTE>0</MINUTE><SECOND>0</SECOND>";
                                                    }

                                                    // The start date is written into the process copy
                                                    // itself, so later activities and the output entry
                                                    // see the new value.
                                                    objXmlNode_Temp_StartDate.SelectSingleNode("DAY").InnerText = dtActivityDueDate.Day.ToString();
                                                    objXmlNode_Temp_StartDate.SelectSingleNode("MONTH").InnerText = dtActivityDueDate.Month.ToString();
                                                    objXmlNode_Temp_StartDate.SelectSingleNode("YEAR").InnerText = dtActivityDueDate.Year.ToString();

                                                    if ((!blnIsPreceedingIndependentActivitiesCalculated) && (strEndActivity.ToUpper() == "FALSE"))
                                                    {
                                                        if ((strActivityInformationElement != "") || (strActivityInformationElement != null))
                                                        {
                                                            // A duration of "0" gives a due date equal to the
                                                            // start date without calling GetDueDate; any other
                                                            // value is added to the start date.
                                                            if (strActivityInformationElement != "0")
                                                            {
                                                                GetDueDate(dtActivityDueDate, strActivityInformationElement, out ActivityDueDate);
                                                            }
                                                            else
                                                            {
                                                                ActivityDueDate = dtActivityDueDate;
                                                            }

                                                            // An empty DUEDATE receives the same child skeleton
                                                            // as STARTDATE before it is filled.
                                                            if (!objXmlNode_Temp_DueDate.HasChildNodes)
                                                            {
                                                                objXmlNode_Temp_DueDate.InnerXml = "<DAY/><MONTH/><YEAR/><HOUR>0</HOUR><MINUTE>0</MINUTE><SECOND>0</SECOND>";
                                                            }

                                                            objXmlNode_Temp_DueDate.SelectSingleNode("DAY").InnerText = ActivityDueDate.Day.ToString();
                                                            objXmlNode_Temp_DueDate.SelectSingleNode("MONTH").InnerText = ActivityDueDate.Month.ToString();
                                                            objXmlNode_Temp_DueDate.SelectSingleNode("YEAR").InnerText = ActivityDueDate.Year.ToString();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // For direct successors and activities whose
                                                        // ENDACTIVITY is not FALSE: an ENDACTIVITY of FALSE
                                                        // adds the duration to the start date, any other
                                                        // value gives a due date equal to the start date.
                                                        if (strEndActivity.ToUpper() == "FALSE")
                                                        {
                                                            if (strActivityInformationElement != "0")
                                                            {
                                                                GetDueDate(dtActivityDueDate, strActivityInformationElement, out ActivityDueDate);
                                                            }
                                                            else
                                                            {
                                                                ActivityDueDate = dtActivityDueDate;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            ActivityDueDate = dtActivityDueDate;
                                                        }

                                                        if (!objXmlNode_Temp_DueDate.HasChildNodes)
                                                        {
                                                            objXmlNode_Temp_DueDate.InnerXml = "<DAY/><MONTH/><YEAR/><HOUR>0</HOUR><MINUTE>0</MINUTE><SECOND>0</SECOND>";
                                                        }

                                                        objXmlNode_Temp_DueDate.SelectSingleNode("DAY").InnerText = ActivityDueDate.Day.ToString();
                                                        objXmlNode_Temp_DueDate.SelectSingleNode("MONTH").InnerText = ActivityDueDate.Month.ToString();
                                                        objXmlNode_Temp_DueDate.SelectSingleNode("YEAR").InnerText = ActivityDueDate.Year.ToString();
                                                    }

                                                    // A sub-flow activity is recalculated recursively
                                                    // starting on its own start date. Its duration
                                                    // becomes the sub-process total, that total is added
                                                    // to this process's total, and its DUEDATE becomes
                                                    // the sub-process due date.
                                                    objXmlNode_WorkflowProcess = objXmlNode_StartActivity.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID");
                                                    if (objXmlNode_WorkflowProcess != null)
                                                    {
                                                        // recursively call and get the duration of the sub process.
                                                        blnIsSubProcessCalculated = true;
                                                        strResult = CalculateTimeLine(objXmlNode_WorkflowProcess.InnerText, dtActivityDueDate, out ReturnXML, out TotalProcessDuration, out UpdatedProcessDueDate);
                                                        objXmlNode_Temp_Duration.InnerText = TotalProcessDuration;
                                                        intProcessDuration = intProcessDuration + System.Convert.ToInt64(TotalProcessDuration);
                                                        GetDueDate(dtActivityDueDate, objXmlNode_Temp_Duration.InnerText, out ActivityDueDate);

                                                        objXmlNode_Temp_DueDate.SelectSingleNode("DAY").InnerText = UpdatedProcessDueDate.Day.ToString();
                                                        objXmlNode_Temp_DueDate.SelectSingleNode("MONTH").InnerText = UpdatedProcessDueDate.Month.ToString();
                                                        objXmlNode_Temp_DueDate.SelectSingleNode("YEAR").InnerText = UpdatedProcessDueDate.Year.ToString();

                                                        // The sub-process error is checked after its values
                                                        // have been written into the process copy; on error
                                                        // the calculation stops and the error is returned.
                                                        if (strResult != null)
                                                        {
                                                            return strResult;
                                                        }
                                                    }

                                                    // An activity already in the output collection only
                                                    // has its dates replaced; otherwise a full entry is
                                                    // built.
                                                    objXmlNode_SourceActivity = objXmlNode_Activity.SelectSingleNode("ACTIVITY[ACTIVITYID='" + strActivityID + "']");
                                                    if (objXmlNode_SourceActivity == null)
                                                    {
                                                        // A new entry mirrors the start activity's entry:
                                                        // ID, start and due dates, MODIFIED flag and the
                                                        // ACTIVITY_INFORMATION relation.
                                                        objXmlNode_SourceActivity = objXmlDocument_OutputXML.CreateElement("ACTIVITY");
                                                        objXmlNode_Activity.AppendChild(objXmlNode_SourceActivity);

                                                        objXmlNode_ActivityID = objXmlDocument_OutputXML.CreateElement("ACTIVITYID");
                                                        objXmlNode_ActivityID.InnerText = strActivityID;
                                                        objXmlNode_SourceActivity.AppendChild(objXmlNode_ActivityID);

                                                        objXmlNode_SourceActivity.AppendChild(objXmlDocument_OutputXML.ImportNode(objXmlNode_Temp_StartDate, true));
                                                        objXmlNode_SourceActivity.AppendChild(objXmlDocument_OutputXML.ImportNode(objXmlNode_Temp_DueDate, true));

                                                        objXmlNode_ModifiedElement = objXmlDocument_OutputXML.CreateElement("MODIFIED");
                                                        objXmlNode_ModifiedElement.InnerText = blnIsDraftActivity.ToString().ToUpper();
                                                        objXmlNode_SourceActivity.AppendChild(objXmlNode_ModifiedElement);

                                                        // For a sub-flow the stored duration is the
                                                        // sub-process total, and that total is the value
                                                        // written into the DURATION element below.
                                                        if (blnIsSubProcessCalculated)
                                                        {
                                                            objXmlNode_Temp_Duration.InnerText = TotalProcessDuration;
                                                        }

                                                        sbBuildString = new StringBuilder();
                                                        // The MODIFIED attribute is always TRUE for these
                                                        // entries, while the MODIFIED element reflects the
                                                        // draft flag.
                                                        sbBuildString.AppendFormat("<ACTIVITYINFORMATION MODIFIED='TRUE'><ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>", strInformationCollectionXML);
                                                        sbBuildString.AppendFormat("<DURATION>{0}</DURATION>", objXmlNode_Temp_Duration.InnerText);
                                                        sbBuildString.AppendFormat("</ACTIVITYINFORMATION>", new object[0]);

                                                        objXmlNode_ModifiedActivityInformation = objXmlDocument_OutputXML.CreateElement("ACTIVITY_INFORMATION");
                                                        ((XmlElement)objXmlNode_ModifiedActivityInformation).SetAttribute("TYPE", "RELATION");
                                                        objXmlNode_ModifiedActivityInformation.InnerXml = sbBuildString.ToString();
                                                        objXmlNode_SourceActivity.AppendChild(objXmlNode_ModifiedActivityInformation);
                                                    }
                                                    else
                                                    {
                                                        // The old date nodes are removed before the new
                                                        // copies are added so each entry keeps a single
                                                        // STARTDATE and DUEDATE.
                                                        objXmlNode_SourceActivity.RemoveChild(objXmlNode_SourceActivity.SelectSingleNode("STARTDATE"));
                                                        objXmlNode_SourceActivity.RemoveChild(objXmlNode_SourceActivity.SelectSingleNode("DUEDATE"));
                                                        objXmlNode_SourceActivity.AppendChild(objXmlDocument_OutputXML.ImportNode(objXmlNode_Temp_StartDate, true));
                                                        objXmlNode_SourceActivity.AppendChild(objXmlDocument_OutputXML.ImportNode(objXmlNode_Temp_DueDate, true));
                                                    }
                                                }
                                                else
                                                {
                                                    // The predecessor was not found in the output
                                                    // collection: the activity is recorded with the ID
                                                    // of the predecessor it waits on, and its dates are
                                                    // left unchanged.
                                                    objXmlNode_DependentActivity = objXmlDocument_ActivityDependency.CreateElement("ACTIVITY");
                                                    objXmlNode_ActivityDependency.AppendChild(objXmlNode_DependentActivity);

                                                    objXmlNode_ActivityID = objXmlDocument_ActivityDependency.CreateElement("ACTIVITYID");
                                                    objXmlNode_ActivityID.InnerText = strActivityID;

                                                    // SOURCEACTIVITYID holds the predecessor ID returned
                                                    // by the search or, for direct successors, the start
                                                    // activity ID.
                                                    objXmlNode_ActivityDuration = objXmlDocument_ActivityDependency.CreateElement("SOURCEACTIVITYID");
                                                    objXmlNode_ActivityDuration.InnerText = strActivityDependencyActivityID;

                                                    objXmlNode_DependentActivity.AppendChild(objXmlNode_ActivityID);
                                                    objXmlNode_DependentActivity.AppendChild(objXmlNode_ActivityDuration);

                                                    if (blnIsSubProcessCalculated)
                                                    {
                                                        objXmlNode_Temp_Duration.InnerText = TotalProcessDuration;
                                                    }

                                                    sbBuildString = new StringBuilder();

                                                    sbBuildString.AppendFormat("<ACTIVITYINFORMATION MODIFIED='TRUE'><ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>", strInformationCollectionXML);
                                                    sbBuildString.AppendFormat("<DURATION>{0}</DURATION>", objXmlNode_Temp_Duration.InnerText);
                                                    sbBuildString.AppendFormat("</ACTIVITYINFORMATION>", new object[0]);

                                                    // The relation is built with the dependency document
                                                    // because each node must belong to the document it
                                                    // is appended to.
                                                    objXmlNode_ModifiedActivityInformation = objXmlDocument_ActivityDependency.CreateElement("ACTIVITY_INFORMATION");
                                                    ((XmlElement)objXmlNode_ModifiedActivityInformation).SetAttribute("TYPE", "RELATION");
                                                    objXmlNode_ModifiedActivityInformation.InnerXml = sbBuildString.ToString();
                                                    objXmlNode_DependentActivity.AppendChild(objXmlNode_ModifiedActivityInformation);
                                                }
                                            }
                                            else
                                            {
                                                // Some predecessor has not been processed yet, so
                                                // the activity is recorded in the dependency list in
                                                // the same form as above, without dates.
                                                objXmlNode_DependentActivity = objXmlDocument_ActivityDependency.CreateElement("ACTIVITY");
                                                objXmlNode_ActivityDependency.AppendChild(objXmlNode_DependentActivity);

                                                objXmlNode_ActivityID = objXmlDocument_ActivityDependency.CreateElement("ACTIVITYID");
                                                objXmlNode_ActivityID.InnerText = strActivityID;

                                                objXmlNode_ActivityDuration = objXmlDocument_ActivityDependency.CreateElement("SOURCEACTIVITYID");
                                                objXmlNode_ActivityDuration.InnerText = strActivityDependencyActivityID;

                                                objXmlNode_DependentActivity.AppendChild(objXmlNode_ActivityID);
                                                objXmlNode_DependentActivity.AppendChild(objXmlNode_ActivityDuration);

                                                if (blnIsSubProcessCalculated)
                                                {
                                                    objXmlNode_Temp_Duration.InnerText = TotalProcessDuration;
                                                }

                                                sbBuildString = new StringBuilder();

                                                sbBuildString.AppendFormat("<ACTIVITYINFORMATION MODIFIED='TRUE'><ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>", strInformationCollectionXML);
                                                sbBuildString.AppendFormat("<DURATION>{0}</DURATION>", objXmlNode_Temp_Duration.InnerText);
                                                sbBuildString.AppendFormat("</ACTIVITYINFORMATION>", new object[0]);

                                                objXmlNode_ModifiedActivityInformation = objXmlDocument_ActivityDependency.CreateElement("ACTIVITY_INFORMATION");
                                                ((XmlElement)objXmlNode_ModifiedActivityInformation).SetAttribute("TYPE", "RELATION");
                                                objXmlNode_ModifiedActivityInformation.InnerXml = sbBuildString.ToString();
                                                objXmlNode_DependentActivity.AppendChild(objXmlNode_ModifiedActivityInformation);
                                            }
                                        }
                                    }

                                    // Both documents are merged by UpdateCreatedActivityXML and
                                    // passed to PrepareXMLForUpdate with the start date, process
                                    // information ID and total duration; a null result means
                                    // nothing is saved here.
                                    strSubActivityErrorXML = UpdateCreatedActivityXML( objXmlDocument_OutputXML.OuterXml, objXmlDocument_ActivityDependency.OuterXml );
                                    strUpdateXML = PrepareXMLForUpdate( ProcessInstanceID, StartDate, strSubActivityErrorXML, strProcessWorkflowInformationID, intProcessDuration );
                                    if( strUpdateXML != null )
                                    {
                                        // Update first stores the prepared XML and fills
                                        // ReturnXML; only when it succeeds is the result sent on
                                        // to Execute.
                                        strResult = Update( ProcessInstanceID, "", "ENTITY", ref strUpdateXML, ErrorObjectType.WorkflowProcess, ref ReturnXML );
                                        if( strResult == null )
                                        {
                                            // ReturnXML becomes the content of an INPUTXML root
                                            // with a TRANSACTION element set to TRUE, and that
                                            // document is what Execute receives.
                                            objXmlNode_InputXML = objXmlDocument_ReturnXML.CreateElement( "INPUTXML" );
                                            objXmlDocument_ReturnXML.AppendChild( objXmlNode_InputXML );
                                            objXmlNode_InputXML.InnerXml = ReturnXML;

                                            objXmlNode_TransactionElement = objXmlDocument_ReturnXML.CreateElement( "TRANSACTION" );
                                            objXmlNode_TransactionElement.InnerText = "TRUE";
                                            objXmlNode_InputXML.AppendChild( objXmlNode_TransactionElement );

                                            strProcessErrorXML = objXmlDocument_ReturnXML.OuterXml;
                                            // An Execute failure is wrapped with
                                            // CALCULATETIMELINEQUERYERROR and returned at once.
                                            strResult = objOMInterface.Execute( ref strProcessErrorXML );
                                            if( strResult != null )
                                            {
                                                strResult = PrepareErrorXML( strResult, ErrorCodes.CALCULATETIMELINEQUERYERROR, ErrorObjectType.WorkflowProcess );
                                                return strResult;
                                            }
                                        }
                                    }
                                }

                                // This is done to select the remaining activities in Process
                                // which dont have any dependency.
                                int Index = 0;
                                // Builds one XPath predicate that excludes every processed ID. For
                                // processed IDs A1 and A2 it reads
                                // ACTIVITY[ACTIVITYID/text()!='A1' and ACTIVITYID/text()!='A2'];
                                // table order does not matter because the conditions are joined
                                // with and.
                                foreach( DictionaryEntry objEntry in objHashTable_UpdatedActivity )
                                {
                                    if( Index == 0 )
                                    {
                                        sbHashtableElements.AppendFormat("ACTIVITY[ACTIVITYID/text()!='{0}'", objEntry.Key);                                    
                                    }
                                    else
                                    {
                                        sbHashtableElements.AppendFormat(" and ACTIVITYID/text()!='{0}'", objEntry.Key);
                                    }
                                    Index++;
                                }
                                // The table always holds at least the start activity here, so the
                                // predicate is always closed.
                                if (Index > 0) {
                                    sbHashtableElements.Append("]");
                                }

                                // Selecting all the remaining activities in the Process which dont have any
                                // dependency.
                                objXmlNodeList_ActivityNodes = objXmlNode_ProcessActivity.SelectNodes( sbHashtableElements.ToString() );
                                // Activities never reached from the start activity are handled
                                // only when they run a sub-flow; others keep their stored dates.
                                if( objXmlNodeList_ActivityNodes.Count > 0 )
                                {
                                    foreach( XmlNode objXmlNode in objXmlNodeList_ActivityNodes )
                                    {
                                        objXmlNode_Temp_StartDate = objXmlNode.SelectSingleNode( "STARTDATE" );
                                        objXmlNode_Temp_DueDate = objXmlNode.SelectSingleNode( "DUEDATE" );
                                        strInformationCollectionXML = objXmlNode.SelectSingleNode( "ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID" ).InnerText;                                
                                        objXmlNode_Temp_Duration = objXmlNode.SelectSingleNode( "ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION" );

                                        strActivityID = objXmlNode.SelectSingleNode( "ACTIVITYID" ).InnerText;

                                        // The stored start date parts are parsed, so non-numeric
                                        // text raises an exception that the catch block turns into
                                        // an error.
                                        intDueDate_Day = System.Convert.ToInt32(objXmlNode_Temp_StartDate.SelectSingleNode("DAY").InnerText);
                                        intDueDate_Month = System.Convert.ToInt32(objXmlNode_Temp_StartDate.SelectSingleNode("MONTH").InnerText);
                                        intDueDate_Year = System.Convert.ToInt32(objXmlNode_Temp_StartDate.SelectSingleNode("YEAR").InnerText);

                                        // Unconnected activities are placed at the process
                                        // StartDate with the time of day dropped.
                                        dtActivityDueDate = new System.DateTime(StartDate.Year, StartDate.Month, StartDate.Day);
                                        
                                        objXmlNode_WorkflowProcess = objXmlNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID");

                                        if ( objXmlNode_WorkflowProcess != null )
                                        {
                                            // recursively call and get the duration.
                                            // Here the start date is the start date of the sub process.
                                            strResult = CalculateTimeLine( objXmlNode_WorkflowProcess.InnerText, StartDate, out ReturnXML, out TotalProcessDuration, out UpdatedProcessDueDate );
                                            if( strResult != null )
                                            {
                                                return strResult;
                                            }

                                            // A new entry is always created because none of these
                                            // IDs were reached from the start activity.
                                            objXmlNode_SourceActivity = objXmlDocument_OutputXML.CreateElement( "ACTIVITY" );
                                            objXmlNode_Activity.AppendChild( objXmlNode_SourceActivity );

                                            objXmlNode_ActivityID = objXmlDocument_OutputXML.CreateElement( "ACTIVITYID" );
                                            objXmlNode_ActivityID.InnerText = strActivityID;
                                            objXmlNode_SourceActivity.AppendChild( objXmlNode_ActivityID );

                                            objXmlNode_Temp_Duration.InnerText = TotalProcessDuration;

                                            // The due date is StartDate plus the sub-process
                                            // total, worked out by GetDueDate.
                                            GetDueDate( dtActivityDueDate, objXmlNode_Temp_Duration.InnerText, out ActivityDueDate );

                                            objXmlNode_Temp_DueDate.SelectSingleNode( "YEAR" ).InnerText = ActivityDueDate.Year.ToString();
                                            objXmlNode_Temp_DueDate.SelectSingleNode( "MONTH" ).InnerText = ActivityDueDate.Month.ToString();
                                            objXmlNode_Temp_DueDate.SelectSingleNode( "DAY" ).InnerText = ActivityDueDate.Day.ToString();
                                            // The start date is set to StartDate in the process
                                            // copy, and copies of both date nodes go into the
                                            // output entry.
                                            objXmlNode_Temp_StartDate.SelectSingleNode( "YEAR" ).InnerText = dtActivityDueDate.Year.ToString();
                                            objXmlNode_Temp_StartDate.SelectSingleNode( "MONTH" ).InnerText = dtActivityDueDate.Month.ToString();
                                            objXmlNode_Temp_StartDate.SelectSingleNode( "DAY" ).InnerText = dtActivityDueDate.Day.ToString();

                                            objXmlNode_SourceActivity.AppendChild( objXmlDocument_OutputXML.ImportNode( objXmlNode_Temp_StartDate, true ) );
                                            objXmlNode_SourceActivity.AppendChild( objXmlDocument_OutputXML.ImportNode( objXmlNode_Temp_DueDate, true ) );

                                            objXmlNode_ModifiedElement = objXmlDocument_OutputXML.CreateElement( "MODIFIED" );
                                            objXmlNode_ModifiedElement.InnerText = "TRUE";
                                            objXmlNode_ModifiedElement.InnerText = blnIsDraftActivity.ToString().ToUpper();
                                            objXmlNode_SourceActivity.AppendChild( objXmlNode_ModifiedElement );

                                            sbBuildString = new StringBuilder();

                                            // The relation carries the sub-process total as
                                            // DURATION so the saved activity matches its
                                            // sub-process.
                                            sbBuildString.AppendFormat("<ACTIVITYINFORMATION MODIFIED='TRUE'><ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>", strInformationCollectionXML);
                                            sbBuildString.AppendFormat("<DURATION>{0}</DURATION>", objXmlNode_Temp_Duration.InnerText);
                                            sbBuildString.AppendFormat("</ACTIVITYINFORMATION>", new object[0]);
                                            objXmlNode_ModifiedActivityInformation = objXmlDocument_OutputXML.CreateElement( "ACTIVITY_INFORMATION" );
                                            ((XmlElement)objXmlNode_ModifiedActivityInformation).SetAttribute( "TYPE", "RELATION" );
                                            objXmlNode_ModifiedActivityInformation.InnerXml = sbBuildString.ToString();
                                            objXmlNode_SourceActivity.AppendChild( objXmlNode_ModifiedActivityInformation );
                                        }
                                    }

                                    // The collection and dependency documents still hold the
                                    // entries from the queue pass, so this save sends them again
                                    // along with the sub-flow entries.
                                    strSubActivityErrorXML = UpdateCreatedActivityXML( objXmlDocument_OutputXML.OuterXml, objXmlDocument_ActivityDependency.OuterXml );
                                    strUpdateXML = PrepareXMLForUpdate( ProcessInstanceID, StartDate, strSubActivityErrorXML, strProcessWorkflowInformationID, intProcessDuration );
                                    if( strUpdateXML != null )
                                    {
                                        strResult = Update( ProcessInstanceID, "", "ENTITY", ref strUpdateXML, ErrorObjectType.WorkflowProcess, ref ReturnXML );
                                        if( strResult == null )
                                        {
                                            // A fresh document is needed because the first save
                                            // may already have given the old one an INPUTXML root,
                                            // and a document accepts only one root element.
                                            objXmlDocument_ReturnXML = null;
                                            objXmlDocument_ReturnXML = new XmlDocument();

                                            objXmlNode_InputXML = objXmlDocument_ReturnXML.CreateElement( "INPUTXML" );
                                            objXmlDocument_ReturnXML.AppendChild( objXmlNode_InputXML );
                                            objXmlNode_InputXML.InnerXml = ReturnXML;

                                            objXmlNode_TransactionElement = objXmlDocument_ReturnXML.CreateElement( "TRANSACTION" );
                                            objXmlNode_TransactionElement.InnerText = "TRUE";
                                            objXmlNode_InputXML.AppendChild( objXmlNode_TransactionElement );

                                            strProcessErrorXML = objXmlDocument_ReturnXML.OuterXml;
                                            // The second save is sent to Execute the same way; its
                                            // failure is wrapped with CALCULATETIMELINEQUERYERROR
                                            // and returned.
                                            strResult = objOMInterface.Execute( ref strProcessErrorXML );

                                            if( strResult != null )
                                            {
                                                strResult = PrepareErrorXML( strResult, ErrorCodes.CALCULATETIMELINEQUERYERROR, ErrorObjectType.WorkflowProcess );
                                                return strResult;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // On failure ReturnXML is cleared, while TotalProcessDuration and
                    // UpdatedProcessDueDate keep whatever was last assigned, possibly by a
                    // recursive call.
                    if( strResult != null )
                    {
                        ReturnXML = null;
                    }
                    else
                    {
                        // Without a prepared update XML, ReturnXML keeps its current value and
                        // only the duration total is reported.
                        if( strUpdateXML != null )
                        {
                            // strUpdateXML was passed to Update by reference, so it holds the XML
                            // as Update left it; ReturnXML is replaced with that text.
                            objXmlDocument_UpdatedProcess.LoadXml( strUpdateXML );
                            // The first WORKFLOWPROCESS anywhere in the update XML supplies the
                            // process due date.
                            objXmlNode_UpdatedProcess = objXmlDocument_UpdatedProcess.SelectSingleNode( "descendant::WORKFLOWPROCESS" );

                            ReturnXML = strUpdateXML;

                            objXmlNode_ProcessDueDate = null;
                            objXmlNode_ProcessDueDate = objXmlNode_UpdatedProcess.SelectSingleNode( "DUEDATE" );

                            // Without a DUEDATE element UpdatedProcessDueDate keeps its earlier
                            // value, which may have been set by a recursive call.
                            if( objXmlNode_ProcessDueDate != null )
                            {
                                intDueDate_Year = System.Convert.ToInt32( objXmlNode_ProcessDueDate.SelectSingleNode( "YEAR" ).InnerText );
                                intDueDate_Month = System.Convert.ToInt32( objXmlNode_ProcessDueDate.SelectSingleNode( "MONTH" ).InnerText );
                                intDueDate_Day = System.Convert.ToInt32( objXmlNode_ProcessDueDate.SelectSingleNode( "DAY" ).InnerText );
                                UpdatedProcessDueDate = new System.DateTime( intDueDate_Year, intDueDate_Month, intDueDate_Day );
                            }
                        }
                        // The total is returned as text; a parent call reads it with
                        // Convert.ToInt64 when this process is one of its sub-flows.
                        TotalProcessDuration = intProcessDuration.ToString();
                    }
                }
                return strResult;
            }
            catch( Exception ex )
            {
                // The process instance ID is recorded as the error context.
                objStringBuilder = new StringBuilder( 10 );
                objStringBuilder.Append( "Process ID = " + ProcessInstanceID );
                objALError = new ALError(ErrorCodes.CALCULATETIMELINEQUERYERROR, "Exception while calculating timeline.", ErrorObjectType.WorkflowProcess, "Entity", ErrorType.Exception , ex , objStringBuilder.ToString());
                strResult = objALError.Serialize();
                ExceptionTracing.LogError( TenantName, strResult );
                // All out parameters are reset so a caller never sees partial results together
                // with the error.
                ReturnXML = null;
                TotalProcessDuration = null;
                UpdatedProcessDueDate = new DateTime();
                return strResult;
            }
        }

        #endregion
    }
}

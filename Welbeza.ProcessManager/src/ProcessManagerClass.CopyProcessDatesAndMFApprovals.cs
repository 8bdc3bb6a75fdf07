/*
 * Copies workflow processes, checks package names for clashes, works out start and due dates on a
 * tenant's working-day calendar, rebuilds the approval file binders of a multi-file approval
 * process, and pushes state changes down to activities and subflow processes. Most methods read an
 * XML document, pick nodes by XPath, build a request document or string, and hand it to an update,
 * create or delete call on the same partial class. The string-returning methods report failures as
 * serialized error XML, and a null or empty result stands for success. GetDueDate and GetStartDate
 * share one cache entry per tenant for the working-days setting, so whichever runs first decides
 * what the other sees; GetDueDate caches a default of "5" when no setting exists, while
 * GetStartDate caches nothing then. CopyProcess must read the source, copy the process, then copy
 * activities before it can merge them, and deletes the new process again if the activity copy
 * reports an error without returning XML.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Diagnostic;
using Welbeza.Framework;
using Welbeza.Services.Engines;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        #region CopyProcess
        /// <summary>
        /// Copies a process in three stages, each run only if the previous one returned no error
        /// and non-empty XML: read the source with GetProcess, copy the process and its facets,
        /// then copy its activities and transitions. The copied activity and transition sets are
        /// grafted onto the copied process document, resources are associated, and the relevant
        /// data fields are refreshed; the merged XML is returned through ProcessOperationXML and
        /// the new ID through NewProcessID. On the read, copy and rollback error paths and on
        /// exceptions, both outputs are null and the return value holds the error XML.
        /// </summary>
        public string CopyProcess(string ProcessID, string AssociationXML, string InputXML, bool CopyAttachments, out string NewProcessID, out string ProcessOperationXML)
        {
            //--+[Start Variable Declaration]--

            XmlDocument OutputWorkflowDoc;
            // Receives an out value from the activity and transition copy step.
            Hashtable Activity_Hashdata;
            XmlNode RootElement, ProcessActivitiesElement, ProcessTransitionsElement;
            // Result carries each stage's error XML forward; an empty value means the stage
            // succeeded and the next one may run.
            string Result = null, ProcessCopyXML, ProcessCopyXMLWithRDF, ProcessActivitiesTransitionsXML;
            string ProcessDefinitionID, WorkFlowProcessInfoID;
            XPathDocument NavDoc = null;
            XPathNavigator Nav = null, ProcessActivity_XPathNavigator = null, ProcessTransition_XPathNavigator = null;
            ALError ALEngineError;
            XmlNode RelevantDataFieldsNode;
            string RDF_XML;
            // Only built in the catch block, to hold the call's inputs as context text for the
            // logged error.
            StringBuilder XPathClassForActivityid;
            // Stays null unless attachments are copied, in which case it lists the process fields
            // to read, with FileRequired='Yes' on ATTACHMENTS.
            string SelectRequest = null;

            //--+[End Variable Declaration]--

            ProcessOperationXML = null;

            // Every exception below, including a ProcessID that is not a valid unsigned number or
            // a missing expected node, is turned into a copy-failed error by the catch.
            try
            {
                // Cleared first so that every return path leaves it null unless the merge below
                // reaches the point where the new ID is read.
                NewProcessID = null;
                // An empty association XML stops the copy before any read and is reported as a
                // read failure.
                if (!string.IsNullOrEmpty(AssociationXML))
                {
                    #region SelectRequest
                    if (CopyAttachments)
                    {
                        SelectRequest = "<WORKFLOWPROCESS>\r\n                                            <WORKFLOWPROCESSID/>\r\n                                            <WORKFLOWPROCESSUNIQUEID/>\r\n                                            <PROCESSNAME/>\r\n                                            <DESCRIPTION/>\r\n                                            <STATUS/>\r\n                                            <SOLUTIONNAME/>                                            \r\n                                            <STARTDATE/>\r\n                                            <DUEDATE/>\r\n                                            <ATTACHMENTS FileRequired='Yes'/>\r\n                                        </WORKFLOWPROCESS>";
                    }
                    #endregion

                    //--+[Read the current process by calling GetProcess() method]--

                    Result = GetProcess(Convert.ToUInt64(ProcessID), AssociationXML, SelectRequest, out ProcessCopyXML);

                    //--+[Copy the process and its related facets by calling CopyProcessAndRelatedFacets_OneLevel() method]--                    
                    if (string.IsNullOrEmpty(Result) && !string.IsNullOrEmpty(ProcessCopyXML))
                    {
                        // The copy step gets the XML read from the source and returns the new
                        // process, including its relevant data fields, in ProcessCopyXMLWithRDF.
                        Result = CopyProcessAndRelatedFacets_OneLevel(ProcessCopyXML, AssociationXML, InputXML, CopyAttachments, out ProcessCopyXMLWithRDF);

                        //--+[Copy the activities and transitions by calling CopyProcessActivitiesAndTransitions() method]--                        
                        if (string.IsNullOrEmpty(Result) && !string.IsNullOrEmpty(ProcessCopyXMLWithRDF))
                        {
                            // Activities and transitions are copied from the source XML read by
                            // GetProcess, not from the new copy; the result is looked for below as
                            // PROCESS_ACTIVITY and PROCESS_TRANSITION elements.
                            Result = CopyProcessActivitiesAndTransitions(ProcessCopyXML, AssociationXML, InputXML, CopyAttachments, out ProcessActivitiesTransitionsXML, out Activity_Hashdata);

                            // Rollback happens only when the step reports an error and returns no
                            // XML: the process already created by the copy step is deleted and a
                            // copy-failed error is returned.
                            if (!string.IsNullOrEmpty(Result) && string.IsNullOrEmpty(ProcessActivitiesTransitionsXML))
                            {
                                // At this point NewProcessID is still null, so the ID of the
                                // copied process is read here from the copied document.
                                OutputWorkflowDoc = new XmlDocument();
                                OutputWorkflowDoc.LoadXml(ProcessCopyXMLWithRDF);
                                Result = DeleteProcess(Convert.ToUInt64(OutputWorkflowDoc.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText), null);
                                // The error's detail is DeleteProcess's result, which has replaced
                                // the activity step's result in Result.
                                ALEngineError = new ALError(ErrorCodes.ALERR_COPY_PROCESS_FAILED, "Error while creating process activities and transitions", ErrorObjectType.WorkflowProcess, "Entity", ErrorType.Error, null, Result);
                                Result = ALEngineError.Serialize();
                            }
                            else
                            {
                                // Reached when the activity step gave back XML or reported no
                                // error; the merge works on a fresh DOM of the copied process so
                                // that nodes can be appended to it.
                                OutputWorkflowDoc = new XmlDocument();
                                OutputWorkflowDoc.LoadXml(ProcessCopyXMLWithRDF);

                                // RootElement is the copied process element, which receives the
                                // activity and transition sets and later becomes
                                // ProcessOperationXML.
                                RootElement = OutputWorkflowDoc.SelectSingleNode("WORKFLOWPROCESS");
                                StringBuilder XmlClass = new StringBuilder(1000);
                                // Wrapping the fragment in ROOT lets it parse as one document even
                                // when it holds several top-level elements, such as one activity
                                // set and one transition set; an empty fragment gives an empty
                                // ROOT and nothing is appended.
                                XmlClass.Append("<ROOT>" + ProcessActivitiesTransitionsXML + "</ROOT>");

                                NavDoc = new XPathDocument(new StringReader(XmlClass.ToString()));

                                Nav = NavDoc.CreateNavigator();

                                // Only the first PROCESS_ACTIVITY element is used if several are
                                // present.
                                ProcessActivity_XPathNavigator = Nav.SelectSingleNode("ROOT/PROCESS_ACTIVITY");

                                // A copy with no activities gets no PROCESS_ACTIVITY element at
                                // all rather than an empty one.
                                if (ProcessActivity_XPathNavigator != null)
                                {
                                    // The element is created by the copied document so it can be
                                    // appended there, and carries the same TYPE='RELATION' marker
                                    // that UpdateSubFlowActivity puts on its relation element.
                                    ProcessActivitiesElement = OutputWorkflowDoc.CreateElement("PROCESS_ACTIVITY");
                                    ((XmlElement)ProcessActivitiesElement).SetAttribute("TYPE", "RELATION");
                                    // Only the inner markup is copied, so any attributes of the
                                    // source PROCESS_ACTIVITY element are dropped and the TYPE
                                    // attribute set above stands alone.
                                    ProcessActivitiesElement.InnerXml = ProcessActivity_XPathNavigator.InnerXml;
                                    RootElement.AppendChild(ProcessActivitiesElement);
                                }

                                // Transitions are merged the same way and independently, so a copy
                                // with transitions but no activities still gets its transition
                                // set.
                                ProcessTransition_XPathNavigator = Nav.SelectSingleNode("ROOT/PROCESS_TRANSITION");

                                if (ProcessTransition_XPathNavigator != null)
                                {
                                    ProcessTransitionsElement = OutputWorkflowDoc.CreateElement("PROCESS_TRANSITION");
                                    ((XmlElement)ProcessTransitionsElement).SetAttribute("TYPE", "RELATION");
                                    ProcessTransitionsElement.InnerXml = ProcessTransition_XPathNavigator.InnerXml;
                                    RootElement.AppendChild(ProcessTransitionsElement);
                                }

                                // These lookups expect the copy to hold the process ID and the
                                // process information node; if one is missing, the null result
                                // throws and the catch returns a copy-failed error with
                                // NewProcessID reset to null.
                                NewProcessID = RootElement.SelectSingleNode("WORKFLOWPROCESSID").InnerText;
                                ProcessDefinitionID = RootElement.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID").InnerText;
                                WorkFlowProcessInfoID = RootElement.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").InnerText;

                                //--+[Associating the resources]--

                                AssociateStepsWithResourceRequest(ref RootElement);

                                Activity_Hashdata.GetEnumerator();

                                //-- Get The RelevantDataFields Xml of the Process

                                RelevantDataFieldsNode = RootElement.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS");

                                // The data fields are rewritten only when the process information
                                // carries a RELEVANTDATAFIELDS node.
                                if (RelevantDataFieldsNode != null && RelevantDataFieldsNode.InnerXml != null)
                                {
                                    // The call is given the merged process element, which by now
                                    // also holds the activity and transition sets appended above.
                                    RDF_XML = GetRDFXMLWithUpdatedPrimaryKeyValues(RootElement);

                                    //--+[Update the Process Relevant fields with the Updated RDF]--
                                    if (!string.IsNullOrEmpty(RDF_XML))
                                    {
                                        // The node is looked up again and its content replaced; an
                                        // empty result from the call above leaves the copied
                                        // values as they were.
                                        RootElement.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS").InnerXml = RDF_XML;
                                    }
                                }

                                // ProcessOperationXML is set only here, after every merge step, so
                                // callers get either the full merged process or null.
                                ProcessOperationXML = RootElement.OuterXml;
                            }
                        }
                        else
                        {
                            // Reached when the process copy step fails or returns no XML; that
                            // step's own error XML travels as the detail of the copy-failed error.
                            ALEngineError = new ALError(ErrorCodes.ALERR_COPY_FAILED, "Error while creating process", ErrorObjectType.WorkflowProcess, "Entity", ErrorType.Error, null, Result);
                            Result = ALEngineError.Serialize();
                        }
                    }
                    else
                    {
                        // A failed read, or a read that returns no XML, is reported as a read
                        // failure wrapping GetProcess's result.
                        ALEngineError = new ALError(ErrorCodes.ALERR_READ_FAILED, "Error while getting process", ErrorObjectType.WorkflowProcess, "Entity", ErrorType.Error, null, Result);
                        Result = ALEngineError.Serialize();
                    }
                }
                else
                {
                    // Result is still null here, so the error carries no inner detail.
                    ALEngineError = new ALError(ErrorCodes.ALERR_READ_FAILED, "Association XML is null", ErrorObjectType.WorkflowProcess, "Entity", ErrorType.Error, null, Result);
                    Result = ALEngineError.Serialize();
                }
                return Result;
            }
            catch (Exception exp)
            {
                XPathClassForActivityid = new StringBuilder(10);
                // The context text records all three inputs so the logged error identifies which
                // copy failed.
                XPathClassForActivityid.Append("ProcessID = " + ProcessID + " AssociationXML = " + AssociationXML + " InputXML = " + InputXML);
                ALEngineError = new ALError(ErrorCodes.ALERR_COPY_FAILED, "Exception while copying prcoess.", ErrorObjectType.WorkflowProcess, "Entity", ErrorType.Error, exp, XPathClassForActivityid.ToString());
                Result = ALEngineError.Serialize();
                // The error is logged for the tenant as well as returned.
                ExceptionTracing.LogError(this.TenantName, Result);
                NewProcessID = null;
                return Result;
            }
        }
        #endregion

        #region IsPackageExists
        /// <summary>
        /// Tells whether a package name is already taken by a different package definition. Matches
        /// are found by PACKAGENAME; with exactly one match the answer is true only when its
        /// PACKAGEDEFINITIONID differs from PackageDefID, so a package checked against itself is
        /// not a clash, and with two or more matches the answer is true. For example, if only
        /// definition 7 is named "Invoice", ("Invoice", "7") gives false and ("Invoice", "9") gives
        /// true. A failed list read gives false, as does an exception, which is also logged.
        /// </summary>
        public bool IsPackageExists(string PackageName, string PackageDefID)
        {
            bool isPackageExists = false;

            string ProcessFilterResult;
            string PackageDefinitionCollection_XML;
            XPathDocument NavDoc = null;
            XPathNavigator Nav = null;
            XPathNavigator PackageDefinition_Nav = null;
            XPathNodeIterator PackageDefinition_NI;
            StringReader stringReaderProcessListBeforeFilter = null;
            ALError ALEngineError;
            StringBuilder stringBuilderXPathClass;

            try
            {
                // An error result from the list read skips the check and leaves the answer false.
                ProcessFilterResult = GetPackageDefinitionList(false, out PackageDefinitionCollection_XML);
                if (string.IsNullOrEmpty(ProcessFilterResult))
                {
                    stringReaderProcessListBeforeFilter = new StringReader(PackageDefinitionCollection_XML);
                    NavDoc = new XPathDocument(stringReaderProcessListBeforeFilter);

                    Nav = NavDoc.CreateNavigator();
                    // The name goes through ALXmlUtil.GetXpathValueString before being placed in
                    // the predicate, and XPath's = compares the strings exactly, letter case
                    // included.
                    PackageDefinition_NI = Nav.Select("PACKAGEDEFINITIONCOLLECTION/PACKAGEDEFINITION[PACKAGENAME =" + ALXmlUtil.GetXpathValueString(PackageName) + "]");

                    if (PackageDefinition_NI.Count > 0)
                    {
                        if (PackageDefinition_NI.Count == 1)
                        {
                            // MoveNext is needed before Current points at the single match.
                            PackageDefinition_NI.MoveNext();
                            PackageDefinition_Nav = PackageDefinition_NI.Current;
                            //--+if the Package Definition ID is not equal then the package with same name exsits
                            if (PackageDefinition_Nav.SelectSingleNode("PACKAGEDEFINITIONID").Value != PackageDefID)
                            {
                                isPackageExists = true;
                            }
                        }
                        else
                        {
                            // With several matches the IDs are not compared; the name counts as
                            // taken.
                            isPackageExists = true;
                        }
                    }
                }
                return isPackageExists;
            }
            catch (System.Exception exp)
            {
                stringBuilderXPathClass = new StringBuilder(10);
                stringBuilderXPathClass.Append("Package Name = " + PackageName + " Package Definition ID = " + PackageDefID);
                ALEngineError = new ALError(ErrorCodes.ALERR_GET_FAILED, "Exception in IsPackageExists.", ErrorObjectType.None, "Entity", ErrorType.Error, exp, stringBuilderXPathClass.ToString());
                ProcessFilterResult = ALEngineError.Serialize();
                ExceptionTracing.LogError(this.TenantName, ProcessFilterResult);
                // An exception yields false, the same answer as no clash, after the error is
                // logged.
                return false;
            }
        }
        #endregion

        #region GetDueDate
        /// <summary>
        /// Counts a duration in whole working days forward from StartDate, with StartDate itself as
        /// the first day. The working-days setting comes from the tenant's DATECALCULATION
        /// configuration or the cache; "5" skips Saturdays and Sundays, "6" skips only Sundays, and
        /// any other value adds no days, so the due date equals the start date. The time of day of
        /// StartDate is kept. On an exception, such as a DurationInMin that is not an integer
        /// string, the error is logged and DueDate becomes the default DateTime.
        /// </summary>
        public void GetDueDate(DateTime StartDate, string DurationInMin, out DateTime DueDate)
        {
            // -- Apply the Resource Calender
            XmlNode NDateCalculation;
            XmlNode NWorkingDays;

            string SundaySundayOrSaturdaySunday;

            double KeepAddingDays, DurationInDays;
            DateTime DueDate_Temp;
            string CacheKey;

            ALError alError;
            StringBuilder sbXPathClass;
            string ErrorXml;

            try
            {
                // The key is built from the upper-cased tenant name and an upper-case suffix, so
                // the ToUpper in the lookup below yields the same key used for storing, and
                // GetStartDate reads and writes the same entry.
                CacheKey = this.TenantName.ToUpper() + "_MWB_WEEKDAYS";
                if (!CacheManager.IsCached(CacheKey.ToUpper()))
                {
                    // Only a call that finds no cached entry reads the configuration; otherwise
                    // the cached value is used.
                    ALCommon.GetTenantSettingNode(this.TenantName, "CONFIGURATION/DATECALCULATION", out NDateCalculation);
                    if (NDateCalculation != null && NDateCalculation.HasChildNodes == true)
                    {
                        NWorkingDays = NDateCalculation.SelectSingleNode("WORKINGDAYS");

                        if (NWorkingDays != null && !string.IsNullOrEmpty(NWorkingDays.InnerText))
                        {
                            SundaySundayOrSaturdaySunday = NWorkingDays.InnerText;
                        }
                        else
                        {
                            // An absent or empty WORKINGDAYS node falls back to a five-day week.
                            SundaySundayOrSaturdaySunday = "5";
                        }
                    }
                    else
                    {
                        // A missing or empty DATECALCULATION section falls back to a five-day week
                        // in the same way.
                        SundaySundayOrSaturdaySunday = "5";
                    }
                    // Whatever was chosen, the default included, is cached, so a later
                    // GetStartDate call for the tenant also sees it.
                    CacheManager.AddCacheItem(CacheKey, SundaySundayOrSaturdaySunday);
                }
                else
                {
                    // A cached entry is used without rereading the configuration, even if
                    // GetStartDate stored it.
                    SundaySundayOrSaturdaySunday = CacheManager.GetCacheItem(CacheKey).ToString();
                }

                // A duration of zero or less adds no days, so the due date is the start date; a
                // non-integer string throws here and is handled by the catch.
                if (Convert.ToInt32(DurationInMin) > 0)
                {
                    // From here on the value is counted in working days.
                    KeepAddingDays = Convert.ToDouble(DurationInMin);
                    DurationInDays = KeepAddingDays;

                    if (KeepAddingDays > DurationInDays)
                    {
                        KeepAddingDays = DurationInDays + 1;
                    }
                    else
                    {
                        KeepAddingDays = DurationInDays;
                    }
                    // The start day counts as the first day, so one fewer day is added: a duration
                    // of 3 adds 2 working days.
                    KeepAddingDays = KeepAddingDays - 1;
                }
                else
                {
                    KeepAddingDays = 0;
                }

                // StartDate itself is not moved off a weekend, so a Saturday start with duration 1
                // gives that same Saturday.
                DueDate_Temp = StartDate;

                //--+[Add the days accroding to Due Date time to determine DueDate]
                if (SundaySundayOrSaturdaySunday == "5")
                {
                    // Five-day week: a Friday start with duration 3 steps over Saturday and Sunday
                    // without counting them, then counts Monday and Tuesday, giving Tuesday.
                    while (KeepAddingDays > 0)
                    {
                        DueDate_Temp = DueDate_Temp.AddDays(1);
                        if (DueDate_Temp.DayOfWeek != System.DayOfWeek.Sunday && DueDate_Temp.DayOfWeek != System.DayOfWeek.Saturday)
                        {
                            KeepAddingDays--;
                        }
                    }
                }
                else if (SundaySundayOrSaturdaySunday == "6")
                {
                    // Six-day week: the same Friday start with duration 3 counts Saturday, steps
                    // over Sunday, and counts Monday, giving Monday.
                    while (KeepAddingDays > 0)
                    {
                        DueDate_Temp = DueDate_Temp.AddDays(1);
                        if (DueDate_Temp.DayOfWeek != System.DayOfWeek.Sunday)
                        {
                            KeepAddingDays--;
                        }
                    }
                }
                DueDate = DueDate_Temp;
            }
            catch (System.Exception exp)
            {
                sbXPathClass = new StringBuilder(10);
                sbXPathClass.Append("Start Date = " + StartDate.ToString() + " Duration In Minutes = " + DurationInMin);
                alError = new ALError(ErrorCodes.ALERR_PMGR_DUEDATE_CALCULATION_FAILED, "Exception while getting due date.", ErrorObjectType.Activity, "Entity", ErrorType.Error, exp, sbXPathClass.ToString());
                ErrorXml = alError.Serialize();
                ExceptionTracing.LogError(this.TenantName, ErrorXml);
                // The out value must be assigned on every path, so a failure leaves it at the
                // default DateTime value.
                DueDate = new DateTime();
                return;
            }
        }
        #endregion

        #region UpdateFilesForMFApprovals

        /// <summary>
        /// Reads the approval files of a process and rewrites up to three file binders in one
        /// UpdateProcess call. Each approved reviewer's consolidated file goes into APPROVEDFILES,
        /// each rejected reviewer's into REJECTEDFILES, and every reviewer's file for approval into
        /// FILESFORAPPROVAL; an existing binder with children is updated with all of its current
        /// files marked for deletion, otherwise a new binder is created. Returns null or empty on
        /// success, else error XML; a process with no review details is left untouched.
        /// </summary>
        public string UpdateFilesForMFApprovals(string str_ProcessID)
        {
            //--+[START VARIABLE DECLARAION]--

            XPathDocument XPathDoc_Process;
            XPathNodeIterator XPathNI_AllApprovers;
            XPathNodeIterator XPathNI_ApprovedApprovers;
            XPathNodeIterator XPathNI_RejectedApprovers;
            XPathNodeIterator XPathNI_ApprovedFileNodes;
            XPathNodeIterator XPathNI_RejectedFileNodes;
            XPathNodeIterator XPathNI_FilesForApproval;
            XPathNavigator XPathNav_Consolidated;
            XPathNavigator XPathNav_Approved;
            XPathNavigator XPathNav_FilesForApproval;
            XPathNavigator XPathNav_Process;
            XPathNavigator XPathNav_Rejected;

            string str_Result = null;
            string str_ProcessXML;
            string str_Name;
            string str_Path;
            string str_Description;
            string str_DisplayName;
            string str_UpdateXML;
            string str_FileSize;

            StringBuilder STRBLD_UpdateProcess = null;
            StringDictionary SD_ExceptionMapping;
            ALEngineError ALEngineError = null;

            string FinalResult;
            //--+[END VARIABLE DECLARAION]--

            //--+[Get the files form the Process]--
            try
            {
                // Both outputs matter: an error result is wrapped as a read failure, while a
                // success with no XML returns without any update.
                str_Result = this.GetMFApprovalFiles(str_ProcessID, out str_ProcessXML);

                if (string.IsNullOrEmpty(str_Result) && !string.IsNullOrEmpty(str_ProcessXML))
                {
                    STRBLD_UpdateProcess = new StringBuilder(100);

                    XPathDoc_Process = new XPathDocument(new StringReader(str_ProcessXML));
                    // Only the first WORKFLOWPROCESS in the collection is used; if there is none,
                    // the Select below throws and the catch returns a modification error.
                    XPathNav_Process = XPathDoc_Process.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");

                    // Every review detail entry counts here whatever its REVIEWSTATUS; with none,
                    // the builder stays empty and no update is sent.
                    XPathNI_AllApprovers = XPathNav_Process.Select("WORKFLOWPROCESS_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS");


                    if (XPathNI_AllApprovers.Count > 0)
                    {
                        // The update request carries MODIFIED='TRUE' and the process ID; each
                        // binder below is added as its own FILESYSTEM element inside it.
                        STRBLD_UpdateProcess.Append("<WORKFLOWPROCESS MODIFIED='TRUE'>\r\n\t                                                <WORKFLOWPROCESSID>" + str_ProcessID + "</WORKFLOWPROCESSID>");

                        XPathNI_ApprovedApprovers = XPathNav_Process.Select("WORKFLOWPROCESS_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS[REVIEWSTATUS='Approved']");

                        // The approved binder is written only when at least one reviewer has
                        // REVIEWSTATUS exactly 'Approved'.
                        if (XPathNI_ApprovedApprovers.Count > 0)
                        {
                            XPathNav_Approved = XPathNav_Process.SelectSingleNode("FILESYSTEM/BINDER[FIELDNAME='APPROVEDFILES']");

                            // A binder that exists but has no child nodes is handled like a
                            // missing one, with Operation='Create' and no BINDERID.
                            if (XPathNav_Approved != null && XPathNav_Approved.HasChildren == true)
                            {
                                STRBLD_UpdateProcess.Append("<FILESYSTEM>\r\n                                                        <BINDER Operation='Update'>\r\n                                                            <BINDERID>" + XPathNav_Approved.SelectSingleNode("BINDERID").Value + "</BINDERID>\r\n                                                            <NAME>APPROVEDFILES</NAME>\r\n                                                            <FIELDNAME>APPROVEDFILES</FIELDNAME>");
                                XPathNI_ApprovedFileNodes = XPathNav_Approved.Select("FILE");
                                while (XPathNI_ApprovedFileNodes.MoveNext())
                                {
                                    // Each existing file is copied by its inner XML under
                                    // Operation='DELETE', so the request removes the old files and
                                    // adds the ones below; a binder with 2 files and 3 approving
                                    // reviewers, each with a consolidated file, ends with 2 DELETE
                                    // and 3 CREATE entries.
                                    STRBLD_UpdateProcess.Append("<FILE Operation='DELETE'>" + XPathNI_ApprovedFileNodes.Current.InnerXml + "</FILE>");
                                }
                            }
                            else
                            {
                                STRBLD_UpdateProcess.Append("<FILESYSTEM>\r\n                                                        <BINDER Operation='Create'>\r\n                                                            <NAME>APPROVEDFILES</NAME>\r\n                                                            <FIELDNAME>APPROVEDFILES</FIELDNAME>");
                            }

                            foreach (XPathNavigator Approver in XPathNI_ApprovedApprovers)
                            {
                                // Reviewers without a CONSOLIDATEDFILE entry are skipped, so there
                                // can be fewer new files than approvers.
                                XPathNav_Consolidated = Approver.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='CONSOLIDATEDFILE']");
                                if (XPathNav_Consolidated != null)
                                {
                                    // Text fields pass through TrimAndReplaceSpecialChars before
                                    // being spliced into the XML string, while FILESIZE is
                                    // inserted as read; a missing child node throws and ends in
                                    // the catch.
                                    str_Name = ALSpecialCharHandling.TrimAndReplaceSpecialChars(XPathNav_Consolidated.SelectSingleNode("NAME").Value);
                                    str_DisplayName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(XPathNav_Consolidated.SelectSingleNode("DISPLAYNAME").Value);
                                    str_Description = ALSpecialCharHandling.TrimAndReplaceSpecialChars(XPathNav_Consolidated.SelectSingleNode("DESCRIPTION").Value);
                                    str_Path = ALSpecialCharHandling.TrimAndReplaceSpecialChars(XPathNav_Consolidated.SelectSingleNode("PATH").Value);
                                    str_FileSize = XPathNav_Consolidated.SelectSingleNode("FILESIZE").Value;
                                    // The new entry is tagged with the binder's FIELDNAME rather
                                    // than the CONSOLIDATEDFILE name it had under the reviewer.
                                    STRBLD_UpdateProcess.Append("<FILE Operation='CREATE'>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <DISPLAYNAME>" + str_DisplayName + "</DISPLAYNAME>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <NAME>" + str_Name + "</NAME>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <PATH>" + str_Path + "</PATH>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <DESCRIPTION>" + str_Description + "</DESCRIPTION>\r\n                                                            <FILESIZE>" + str_FileSize + "</FILESIZE>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <FIELDNAME>APPROVEDFILES</FIELDNAME>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t    </FILE>");
                                    str_Name = null;
                                    str_DisplayName = null;
                                    str_Description = null;
                                    str_Path = null;
                                    str_FileSize = null;
                                }
                            }
                            // Closes the binder and its FILESYSTEM element, opened in whichever
                            // branch ran above.
                            STRBLD_UpdateProcess.Append("</BINDER>\r\n                                                </FILESYSTEM>");
                        }

                        // Rejected reviewers are handled the same way as approved ones, against
                        // the REJECTEDFILES binder.
                        XPathNI_RejectedApprovers = XPathNav_Process.Select("WORKFLOWPROCESS_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS[REVIEWSTATUS='Rejected']");

                        if (XPathNI_RejectedApprovers.Count > 0)
                        {
                            XPathNav_Rejected = XPathNav_Process.SelectSingleNode("FILESYSTEM/BINDER[FIELDNAME='REJECTEDFILES']");

                            if (XPathNav_Rejected != null && XPathNav_Rejected.HasChildren == true)
                            {
                                STRBLD_UpdateProcess.Append("<FILESYSTEM>\r\n                                                        <BINDER Operation='Update'>\r\n                                                            <BINDERID>" + XPathNav_Rejected.SelectSingleNode("BINDERID").Value + "</BINDERID>\r\n                                                            <NAME>REJECTEDFILES</NAME>\r\n                                                            <FIELDNAME>REJECTEDFILES</FIELDNAME>");
                                XPathNI_RejectedFileNodes = XPathNav_Rejected.Select("FILE");
                                while (XPathNI_RejectedFileNodes.MoveNext())
                                {
                                    STRBLD_UpdateProcess.Append("<FILE Operation='DELETE'>" + XPathNI_RejectedFileNodes.Current.InnerXml + "</FILE>");
                                }
                            }
                            else
                            {
                                STRBLD_UpdateProcess.Append("<FILESYSTEM>\r\n                                                        <BINDER Operation='Create'>\r\n                                                            <NAME>REJECTEDFILES</NAME>\r\n                                                            <FIELDNAME>REJECTEDFILES</FIELDNAME>");
                            }

                            foreach (XPathNavigator Rejector in XPathNI_RejectedApprovers)
                            {
                                XPathNav_Consolidated = Rejector.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='CONSOLIDATEDFILE']");
                                if (XPathNav_Consolidated != null)
                                {
                                    str_Name = ALSpecialCharHandling.TrimAndReplaceSpecialChars(XPathNav_Consolidated.SelectSingleNode("NAME").Value);
                                    str_DisplayName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(XPathNav_Consolidated.SelectSingleNode("DISPLAYNAME").Value);
                                    str_Description = ALSpecialCharHandling.TrimAndReplaceSpecialChars(XPathNav_Consolidated.SelectSingleNode("DESCRIPTION").Value);
                                    str_Path = ALSpecialCharHandling.TrimAndReplaceSpecialChars(XPathNav_Consolidated.SelectSingleNode("PATH").Value);
                                    str_FileSize = XPathNav_Consolidated.SelectSingleNode("FILESIZE").Value;
                                    STRBLD_UpdateProcess.Append("<FILE Operation='CREATE'>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <DISPLAYNAME>" + str_DisplayName + "</DISPLAYNAME>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <NAME>" + str_Name + "</NAME>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <PATH>" + str_Path + "</PATH>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <DESCRIPTION>" + str_Description + "</DESCRIPTION>\r\n                                                            <FILESIZE>" + str_FileSize + "</FILESIZE>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <FIELDNAME>REJECTEDFILES</FIELDNAME>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t    </FILE>");
                                    str_Name = null;
                                    str_DisplayName = null;
                                    str_Description = null;
                                    str_Path = null;
                                    str_FileSize = null;
                                }
                            }
                            STRBLD_UpdateProcess.Append("</BINDER>\r\n                                                </FILESYSTEM>");
                        }

                        // Unlike the two binders above, FILESFORAPPROVAL is written whenever any
                        // review detail exists, even if no reviewer holds a file for approval, in
                        // which case it gets only the DELETE entries or an empty Create.
                        XPathNav_FilesForApproval = XPathNav_Process.SelectSingleNode("FILESYSTEM/BINDER[FIELDNAME='FILESFORAPPROVAL']");
                        if (XPathNav_FilesForApproval != null && XPathNav_FilesForApproval.HasChildren == true)
                        {
                            STRBLD_UpdateProcess.Append("<FILESYSTEM>\r\n                                                    <BINDER Operation='Update'>\r\n                                                        <BINDERID>" + XPathNav_FilesForApproval.SelectSingleNode("BINDERID").Value + "</BINDERID>\r\n                                                        <NAME>FILESFORAPPROVAL</NAME>\r\n                                                        <FIELDNAME>FILESFORAPPROVAL</FIELDNAME>");
                            XPathNI_FilesForApproval = XPathNav_FilesForApproval.Select("FILE");
                            while (XPathNI_FilesForApproval.MoveNext())
                            {
                                STRBLD_UpdateProcess.Append("<FILE Operation='DELETE'>" + XPathNI_FilesForApproval.Current.InnerXml + "</FILE>");
                            }
                        }
                        else
                        {
                            STRBLD_UpdateProcess.Append("<FILESYSTEM>\r\n                                                    <BINDER Operation='Create'>\r\n                                                        <NAME>FILESFORAPPROVAL</NAME>\r\n                                                        <FIELDNAME>FILESFORAPPROVAL</FIELDNAME>");
                        }

                        foreach (XPathNavigator Approver in XPathNI_AllApprovers)
                        {
                            // Here the file looked for under each reviewer has FIELDNAME
                            // 'FILEFORAPPROVAL', not the consolidated file.
                            XPathNav_Consolidated = Approver.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='FILEFORAPPROVAL']");
                            if (XPathNav_Consolidated != null)
                            {
                                str_Name = ALSpecialCharHandling.TrimAndReplaceSpecialChars(XPathNav_Consolidated.SelectSingleNode("NAME").Value);
                                str_DisplayName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(XPathNav_Consolidated.SelectSingleNode("DISPLAYNAME").Value);
                                str_Description = ALSpecialCharHandling.TrimAndReplaceSpecialChars(XPathNav_Consolidated.SelectSingleNode("DESCRIPTION").Value);
                                str_Path = ALSpecialCharHandling.TrimAndReplaceSpecialChars(XPathNav_Consolidated.SelectSingleNode("PATH").Value);
                                str_FileSize = XPathNav_Consolidated.SelectSingleNode("FILESIZE").Value;
                                STRBLD_UpdateProcess.Append("<FILE Operation='CREATE'>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t    <DISPLAYNAME>" + str_DisplayName + "</DISPLAYNAME>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t    <NAME>" + str_Name + "</NAME>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t    <PATH>" + str_Path + "</PATH>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t    <DESCRIPTION>" + str_Description + "</DESCRIPTION>\r\n                                                        <FILESIZE>" + str_FileSize + "</FILESIZE>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t    <FIELDNAME>FILESFORAPPROVAL</FIELDNAME>\r\n\t\t\t\t\t\t\t\t\t\t\t\t    </FILE>");
                                str_Name = null;
                                str_DisplayName = null;
                                str_Description = null;
                                str_Path = null;
                                str_FileSize = null;
                            }
                        }

                        // Closes the FILESFORAPPROVAL binder, which is always opened above once
                        // review details exist.
                        STRBLD_UpdateProcess.Append("</BINDER>\r\n                                            </FILESYSTEM>");

                        // The builder only gains content inside this branch, so a request exists
                        // only when review details were found.
                        STRBLD_UpdateProcess.Append("</WORKFLOWPROCESS>");
                    }
                }
                else if (!string.IsNullOrEmpty(str_Result))
                {
                    // A read error is wrapped with the process ID; the builder is still null, so
                    // the update step below is skipped and this error is returned.
                    SD_ExceptionMapping = new StringDictionary();
                    SD_ExceptionMapping.Add("WORKFLOWPROCESSID", str_ProcessID);
                    SD_ExceptionMapping.Add("MOREINFO", "Error while getting multifile approval files.");
                    ALEngineError = new ALEngineError();
                    ALEngineError.AppendError("WORKFLOWPROCESS_READ_FAILED", this.GetType().ToString(), "UpdateFilesForMFApprovals()", null, SD_ExceptionMapping, null, str_Result);
                    str_Result = ALEngineError.ErrorCollectionXML;
                }

                // The update runs only when a request was built.
                if (STRBLD_UpdateProcess != null && STRBLD_UpdateProcess.Length > 0)
                {
                    str_UpdateXML = STRBLD_UpdateProcess.ToString();
                    // The request goes by ref, and the value of str_UpdateXML after the call is
                    // what gets recorded as INPUTXML on failure.
                    str_Result = this.UpdateProcess(false, true, ref str_UpdateXML);

                    if (!string.IsNullOrEmpty(str_Result))
                    {
                        SD_ExceptionMapping = new StringDictionary();
                        SD_ExceptionMapping.Add("WORKFLOWPROCESSID", str_ProcessID);
                        SD_ExceptionMapping.Add("INPUTXML", str_UpdateXML);
                        SD_ExceptionMapping.Add("MOREINFO", "Error while updating multifile approval files.");
                        ALEngineError = new ALEngineError();
                        ALEngineError.AppendError("WORKFLOWPROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "UpdateFilesForMFApprovals()", null, SD_ExceptionMapping, null, str_Result);
                        str_Result = ALEngineError.ErrorCollectionXML;
                    }
                }
                FinalResult = str_Result;
            }
            catch (System.Exception ex)
            {
                SD_ExceptionMapping = new StringDictionary();
                SD_ExceptionMapping.Add("WORKFLOWPROCESSID", str_ProcessID);
                SD_ExceptionMapping.Add("MOREINFO", "Exception while updating multifile approval files.");
                ALEngineError = new ALEngineError();
                // Unlike the error paths above, the exception itself goes to AppendError with no
                // inner result, and the error is also logged.
                ALEngineError.AppendError("WORKFLOWPROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "UpdateFilesForMFApprovals()", null, SD_ExceptionMapping, ex, null);
                str_Result = ALEngineError.ErrorCollectionXML;
                ExceptionTracing.LogError(this.TenantName, str_Result);
                FinalResult = str_Result;
            }
            return FinalResult;
        }
        #endregion

        #region UpdateSubFlowActivity
        /*Name: UpdateSubFlowActivity
        * Description: To Update the completed duration of the referenced process
        *              to the SubFlowActivity.
        * Inputs: ActivityNode        - Activity node of the SubFlowActivity
        *         ProcessCompDuration - Completed duration of the Referenced Process.
        * Returns: string             - Error XML.
        */
        private string UpdateSubFlowActivity(XmlNode ActivityNode, ulong ProcessCompDuration, ulong ProcessDuration, double PercentDone, DateTime ProcessDueDate)
        {
            // The request document is built as ACTIVITY holding ACTIVITY_INFORMATION with
            // TYPE='RELATION', which holds ACTIVITYINFORMATION with MODIFIED='TRUE', the
            // information ID and COMPLETEDDURATION.
            string strResult = null;
            ALError alError;
            XmlDocument xdUpdateActivity = new XmlDocument();
            XmlNode xnActivity, xnActivityInformation, xnActivityInfo, xnActivityId, xnActivityInformationId;
            XmlNode xnCompDuration;
            XmlAttribute xaType;
            string strInputXML;
            string SubFlowActivityId;
            string SubFlowInfoId;
            //Create the input xml
            SubFlowActivityId = ActivityNode.SelectSingleNode("ACTIVITYID").InnerText;
            // Both IDs must exist in the activity node; a missing one throws, and with no catch
            // here the exception reaches the caller.
            SubFlowInfoId = ActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").InnerText;

            xnActivity = xdUpdateActivity.CreateElement("ACTIVITY");
            xdUpdateActivity.AppendChild(xnActivity);

            xnActivityId = xdUpdateActivity.CreateElement("ACTIVITYID");
            xnActivityId.InnerText = SubFlowActivityId;
            xnActivity.AppendChild(xnActivityId);

            xnActivityInformation = xdUpdateActivity.CreateElement("ACTIVITY_INFORMATION");
            xaType = xdUpdateActivity.CreateAttribute("TYPE");
            xaType.InnerText = "RELATION";
            xnActivityInformation.Attributes.Append(xaType);
            xnActivity.AppendChild(xnActivityInformation);

            xnActivityInfo = xdUpdateActivity.CreateElement("ACTIVITYINFORMATION");
            xaType = xdUpdateActivity.CreateAttribute("MODIFIED");
            xaType.InnerText = "TRUE";
            xnActivityInfo.Attributes.Append(xaType);
            xnActivityInformation.AppendChild(xnActivityInfo);

            xnActivityInformationId = xdUpdateActivity.CreateElement("ACTIVITYINFORMATIONID");
            xnActivityInformationId.InnerText = SubFlowInfoId;
            xnActivityInfo.AppendChild(xnActivityInformationId);

            xnCompDuration = xdUpdateActivity.CreateElement("COMPLETEDDURATION");
            // The ulong is written in decimal, so 480 becomes "480".
            xnCompDuration.InnerText = ProcessCompDuration.ToString();
            xnActivityInfo.AppendChild(xnCompDuration);

            // The serialized request is passed to UpdateActivity by reference.
            strInputXML = xdUpdateActivity.OuterXml;

            strResult = UpdateActivity(ref strInputXML, true, false, false, true);
            // Any non-null result counts as failure, an empty string included, and becomes the
            // detail of a new error.
            if (strResult != null)
            {
                alError = new ALError(ErrorCodes.ALERR_PMGR_DUEDATE_CALCULATION_FAILED, "Error while upating referrance Activity Percent Done.", ErrorObjectType.Activity, "Entity", ErrorType.Error, null, strResult);
                strResult = alError.Serialize();
                return strResult;
            }
            return strResult;
        }
        #endregion

        #region GetStartDate
        //Returns a Start Date according to Start Date time
        private void GetStartDate(DateTime GivenStartDate, out DateTime ActualStartdate)
        {
            // Moves a start date that falls on a non-working day to the next working day, keeping
            // the time of day: with "5", Saturday moves two days and Sunday one, both to Monday;
            // with "6", only Sunday moves, to Monday. Unlike GetDueDate, nothing is cached when
            // the setting is missing, and the date is then returned unchanged; a value cached by
            // GetDueDate, its "5" default included, is used.
            XmlNode NDateCalculation;
            XmlNode NSundaySaturday;
            string SundaySundayOrSaturdaySunday = null;
            string CacheKey;
            // Set up front so the out value holds the given date on every path, including when no
            // rule applies.
            ActualStartdate = GivenStartDate;

            CacheKey = this.TenantName.ToUpper() + "_MWB_WEEKDAYS";
            // Uses the same tenant key as GetDueDate.
            if (!CacheManager.IsCached(CacheKey.ToUpper()))
            {
                ActualStartdate = GivenStartDate;
                ALCommon.GetTenantSettingNode(this.TenantName, "CONFIGURATION/DATECALCULATION", out NDateCalculation);
                if (NDateCalculation != null && NDateCalculation.HasChildNodes == true)
                {
                    NSundaySaturday = NDateCalculation.SelectSingleNode("WORKINGDAYS");
                    if (NSundaySaturday != null && !string.IsNullOrEmpty(NSundaySaturday.InnerText))
                    {
                        SundaySundayOrSaturdaySunday = NSundaySaturday.InnerText;
                        // Only a value actually found in the configuration is cached here.
                        CacheManager.AddCacheItem(CacheKey, SundaySundayOrSaturdaySunday);
                    }
                }
            }
            else
            {
                SundaySundayOrSaturdaySunday = CacheManager.GetCacheItem(CacheKey).ToString();
            }

            // Any value other than "5" or "6" leaves the date as given.
            if (!string.IsNullOrEmpty(SundaySundayOrSaturdaySunday))
            {
                if (SundaySundayOrSaturdaySunday == "5")
                {
                    if (GivenStartDate.DayOfWeek == System.DayOfWeek.Saturday)
                    {
                        ActualStartdate = GivenStartDate.AddDays(2);
                    }
                    else if (GivenStartDate.DayOfWeek == System.DayOfWeek.Sunday)
                    {
                        ActualStartdate = GivenStartDate.AddDays(1);
                    }
                }
                else if (SundaySundayOrSaturdaySunday == "6")
                {
                    if (GivenStartDate.DayOfWeek == System.DayOfWeek.Sunday)
                    {
                        ActualStartdate = GivenStartDate.AddDays(1);
                    }
                }
            }
        }

        #endregion

        #region CheckProcessFinishMode
        /// <summary>
        /// Returns true only when the first PROCESS_INFORMATION/WORKFLOWPROCESSINFO found at any
        /// depth below the navigator has a non-empty FINISHMODE equal to AUTOMATIC in any letter
        /// case, such as "Automatic"; a missing info node, an info node without children, or a
        /// missing or empty FINISHMODE all give false.
        /// </summary>
        private bool CheckProcessFinishMode(XPathNavigator Root_InputProcessDoc)
        {
            XPathNavigator xpnProcessInfo;
            XPathNavigator xpnFinishMode;

            //--+[Get the WORKFLOWPROCESSINFO]--

            xpnProcessInfo = Root_InputProcessDoc.SelectSingleNode("descendant::PROCESS_INFORMATION/WORKFLOWPROCESSINFO");

            if (xpnProcessInfo != null && xpnProcessInfo.HasChildren == true)
            {
                //--+[Get the Finish Mode]--

                xpnFinishMode = xpnProcessInfo.SelectSingleNode("FINISHMODE");

                if (xpnFinishMode != null && xpnFinishMode.Value != "")
                {
                    if (xpnFinishMode.Value.ToUpper() == "AUTOMATIC")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region ActivateOnHoldActivities
        //Move the OnHold Activities to Active and in the case of the ProcessActivity also change the State of the Referenced Process From OnHold to Active
        /*Name: ActivateOnHoldActivities
         *Description: To change the Status of OnHold Activityies to Active.
         *             For Subflow Activity reference process State also will change to "Active"
         *Input:       WFProcessNode: Process Xml as the XPathNavigator.
         *             
         */
        private string ActivateOnHoldActivities(XPathNavigator WFProcessNode)
        {
            // Only ACTIVITY entries directly under PROCESS_ACTIVITY with STATUS exactly 'OnHold'
            // are handled; the result is null when there are none or when all succeed.
            string strResult = null;
            string ActivityId;
            bool bResult;
            string ReferenceProcessId;
            string RefProcessOldStatus;
            System.Xml.XPath.XPathNodeIterator SubFlowActivityNI;
            System.Xml.XPath.XPathNavigator SubFlowActivityNav;
            StringDictionary SD_ExceptionMapping;
            ALEngineError ALEngineError = null;

            //--+[Get the XML nodes of Process and Its Activities]--
            SubFlowActivityNI = WFProcessNode.Select("PROCESS_ACTIVITY/ACTIVITY[STATUS/text() = 'OnHold']");

            //--+[Check whether the Process has any Activities.]--

            if (SubFlowActivityNI.Count > 0)
            {
                // The iterator walks the matches in document order, one activity at a time.
                while (SubFlowActivityNI.MoveNext())
                {
                    SubFlowActivityNav = SubFlowActivityNI.Current;
                    ActivityId = SubFlowActivityNav.SelectSingleNode("ACTIVITYID").Value;
                    // The activity is moved from OnHold to Active first; its subflow process is
                    // only looked at once this succeeds.
                    strResult = ModifyAcvityState(SubFlowActivityNav, "Active", "OnHold", false, false);
                    if (strResult == null)
                    {
                        // The referenced process is changed only when this returns true, gives a
                        // non-null ID, and gives a status other than ACTIVE in any letter case.
                        bResult = CheckWhetherSubflowActivity(SubFlowActivityNav, out ReferenceProcessId, out RefProcessOldStatus);
                        if (bResult)
                        {
                            if (ReferenceProcessId != null)
                            {
                                if (RefProcessOldStatus.ToUpper() != "ACTIVE")
                                {
                                    // The ID must parse as an unsigned number; there is no catch
                                    // here, so a bad value throws to the caller.
                                    strResult = ChangeProcessState(Convert.ToUInt64(ReferenceProcessId), "Active", false, false);
                                    if (strResult != null)
                                    {
                                        SD_ExceptionMapping = new StringDictionary();
                                        SD_ExceptionMapping.Add("ACTIVITYID", ActivityId);
                                        SD_ExceptionMapping.Add("SUBFLOWPROCESSID", ReferenceProcessId);
                                        SD_ExceptionMapping.Add("PREVIOUS_STATUS", "OnHold");
                                        SD_ExceptionMapping.Add("NEW_STATUS", "Active");
                                        SD_ExceptionMapping.Add("MOREINFO", "Error while updating SubProcess status to active.");
                                        ALEngineError = new ALEngineError();
                                        ALEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ActivateOnHoldActivities()", null, SD_ExceptionMapping, null, strResult);
                                        strResult = ALEngineError.ErrorCollectionXML;
                                        // Processing stops at the first failure; activities
                                        // switched earlier in the loop keep their Active state,
                                        // since nothing is undone.
                                        return strResult;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A failed activity state change is wrapped with the activity ID and the
                        // intended transition, and ends the loop the same way.
                        SD_ExceptionMapping = new StringDictionary();
                        SD_ExceptionMapping.Add("ACTIVITYID", ActivityId);
                        SD_ExceptionMapping.Add("PREVIOUS_STATUS", "OnHold");
                        SD_ExceptionMapping.Add("NEW_STATUS", "Active");
                        SD_ExceptionMapping.Add("MOREINFO", "Error while modifying activity status to active.");
                        ALEngineError = new ALEngineError();
                        ALEngineError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "ActivateOnHoldActivities()", null, SD_ExceptionMapping, null, strResult);
                        strResult = ALEngineError.ErrorCollectionXML;
                        return strResult;
                    }
                }
            }
            return strResult;
        }
        #endregion
    }
}

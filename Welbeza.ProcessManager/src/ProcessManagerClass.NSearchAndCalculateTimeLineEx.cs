/*
 * Builds and runs hierarchical searches and recalculates process timelines for
 * ProcessManagerClass. GetSearchXMLForResourceRequests only builds a SEARCH request string.
 * GetXPDLEx sends its request through NSearch, which uses two XSLT files to merge association and
 * filter XML into one request for OMInterface.GetHierarchialData. CalculateTimeLine_Ex treats its
 * ActivityInfoList as a work queue: it walks level-1 entries, appends successor activities as it
 * goes, recurses into each subflow's process with that step's child entries, and writes new start
 * and due dates through UpdateActivityForTimeLine. A nested call's TotalProcessDuration and
 * UpdatedProcessDueDate become the parent's duration and due date for that subflow activity. The
 * outermost call, marked by IsFirstTime, caches the process XML in a temp file whose path each
 * nested call reuses, and deletes it before returning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using Welbeza.Framework;
using Welbeza.Diagnostic;
namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        #region Get Search XML For ResourceRequests
        //Loads the Search for resource request.
        private string GetSearchXMLForResourceRequests(string RequestIDList, bool GetAllocationResourceDefDetails)
        {
            // Only builds the request text; nothing is searched here. The caller gets back a
            // SEARCH document for RESOURCEREQUEST entities, each carrying its ID, status and
            // related allocations.
            StringBuilder sbGetAllocationResourceDefDetails = null;
            // Optional nested relationship that also pulls the RESOURCEDEFID behind each
            // allocation. It is inserted into the {0} slot of the template below only when
            // GetAllocationResourceDefDetails is true.
            string ResourceDefRelation =
                                        @"<RELATIONSHIP NAME='RESOURCEDEFALLOCATION' HIERARCHY='BOTTOMUP'>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>RESOURCEDEFID</FIELDNAME>
                                                    <ALIAS>RESOURCEDEFID</ALIAS>
                                                </EXPRESSION>                                                
                                            </SELECTLIST>
                                        </RELATIONSHIP>";
                                           

            sbGetAllocationResourceDefDetails = new StringBuilder(500);
            // RequestIDList is placed verbatim inside parentheses for the IN operator, so the
            // caller must pass an already comma-separated list. For example, three IDs give
            // (id1,id2,id3). Session, user, tenant and language values are concatenated into the
            // template before AppendFormat fills {0}.
            sbGetAllocationResourceDefDetails.AppendFormat(@"<SEARCH>
                                <TARGETOBJECT>RESOURCEREQUEST</TARGETOBJECT>
                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                <SESSIONINFO SessionID='" + SessionID + "' UserID='" + UserID + "' TenantName='" + TenantName + "' Language='" + CurrentLanguage + @"'/>
                                <TARGETENTITY>
                                    <SELECTLIST>
                                        <EXPRESSION>
                                            <FIELDNAME>RESOURCEREQUESTID</FIELDNAME>
                                            <ALIAS>RESOURCEREQUESTID</ALIAS>
                                        </EXPRESSION>
                                        <EXPRESSION>
                                            <FIELDNAME>STATUS</FIELDNAME>
                                            <ALIAS>STATUS</ALIAS>
                                        </EXPRESSION>
                                    </SELECTLIST>
                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                    <FILTERLIST>
                                        <FILTER>
                                            <FILTERID>1</FILTERID>
                                            <EXPRESSION>RESOURCEREQUESTID</EXPRESSION>
                                            <OPERATOR>IN</OPERATOR>
                                            <EXPRESSIONVALUE>(" + RequestIDList + @")</EXPRESSIONVALUE>
                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                        </FILTER>
                                    </FILTERLIST>
                                    <RELATIONSHIP NAME='RESREQUEST_ALLOCATION'>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>ALLOCATIONID</FIELDNAME>
                                                <ALIAS>ALLOCATIONID</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME>ALLOCATION</FIELDNAME>
                                                <ALIAS>ALLOCATION</ALIAS>
                                            </EXPRESSION>
                                        </SELECTLIST>
                                        {0}
                                    </RELATIONSHIP>
                                  </TARGETENTITY>
                               </SEARCH>", (GetAllocationResourceDefDetails == true) ? ResourceDefRelation : "");
            // The returned string is the complete SEARCH XML. When the flag is false, the {0} slot
            // is left empty, so allocations are selected without resource definition details.
            return sbGetAllocationResourceDefDetails.ToString();
        }
        #endregion
        #region GetXPDLEx
        /// <summary>
        /// Looks up one package definition either by its ID or by its name, through NSearch. It
        /// returns null on success or an error XML string. The raw search result is returned in
        /// OutputXML, the XPDLFILE node in XPDLDetails, and the package's ID and name in the last
        /// two outputs.
        /// </summary>
        private string GetXPDLEx(string PackageIdentifier, string IdentifierType, out string OutputXML, out XmlNode XPDLDetails, out string str_PackageID, out string str_PackageName)
        {
            string RetString = null;
            XmlDocument XMLData = null;
            XmlElement XMLElement = null;
            XmlAttribute SubXMLAttribute1 = null;
            XmlAttribute SubXMLAttribute2 = null;
            string FilterXML = null;
            XmlDocument DTOutputXML = null;

            // Every out parameter is cleared first, so the error path still leaves them assigned.
            // A search that finds nothing also leaves them null.
            OutputXML = null;
            XPDLDetails = null;
            str_PackageID = null;
            str_PackageName = null;

            XMLData = new XmlDocument();
            DTOutputXML = new XmlDocument();
            // With no resolver, loading the search result cannot pull in external entities or
            // DTDs.
            DTOutputXML.XmlResolver = null;

            StringBuilder sb = new StringBuilder();
            // This PACKAGEDEFINITION element becomes the AssociationXML for NSearch. There it is
            // transformed by GetHierarchicalData.xslt into the SEARCH skeleton, and its attributes
            // mark it as the target entity.
            XMLElement = XMLData.CreateElement("PACKAGEDEFINITION");

            SubXMLAttribute1 = XMLData.CreateAttribute("Type");
            SubXMLAttribute1.Value = "TARGETENTITY";

            SubXMLAttribute2 = XMLData.CreateAttribute("TargetEntityType");
            SubXMLAttribute2.Value = "ENTITY";
            XMLElement.Attributes.Append(SubXMLAttribute2);
            XMLElement.Attributes.Append(SubXMLAttribute1);

            XMLData.AppendChild(XMLElement);

            // The comparison is exact and case-sensitive. Only "ID" filters on
            // PACKAGEDEFINITIONID; any other value, including null or "id", filters on
            // PACKAGENAME.
            if (IdentifierType == "ID")
            {
                FilterXML = this.CreateFilterXML("PACKAGEDEFINITIONID", PackageIdentifier, "PACKAGEDEFINITION");
            }
            else
            {
                FilterXML = this.CreateFilterXML("PACKAGENAME", PackageIdentifier, "PACKAGEDEFINITION");
            }

            // NSearch returns null on success and fills OutputXML with the hierarchical result
            // collection.
            RetString = this.NSearch(FilterXML, XMLData.OuterXml, ref OutputXML);
            // An empty or null result counts as success here; any other text is an error from
            // NSearch.
            if (string.IsNullOrEmpty(RetString))
            {
                DTOutputXML.LoadXml(OutputXML);
                // This node stays null when no package matched or the package has no XPDLFILE
                // child. Callers must check it before use.
                XPDLDetails = DTOutputXML.SelectSingleNode("PACKAGEDEFINITIONCOLLECTION/PACKAGEDEFINITION/XPDLFILE");
                // The ID and name are read only when a PACKAGEDEFINITION row came back. The code
                // then expects both child elements to exist, and reading InnerText throws if
                // either one is missing.
                if (DTOutputXML.SelectSingleNode("PACKAGEDEFINITIONCOLLECTION/PACKAGEDEFINITION") != null)
                {
                    str_PackageID = DTOutputXML.SelectSingleNode("PACKAGEDEFINITIONCOLLECTION/PACKAGEDEFINITION/PACKAGEDEFINITIONID").InnerText;
                    str_PackageName = DTOutputXML.SelectSingleNode("PACKAGEDEFINITIONCOLLECTION/PACKAGEDEFINITION/PACKAGENAME").InnerText;
                }
            }
            else
            {
                // Every NSearch failure is reported under the NoRecord error code. This happens
                // whatever the underlying cause was.
                RetString = PrepareErrorXML(RetString, ErrorCodes.NoRecord, ErrorObjectType.Entity);
            }
            return RetString;
        }
        #endregion

        #region SetBaseForCreateDeliverable

        /// <summary>
        /// Reads and writes the m_SetBaselineForCreateDeliverable field directly, with no
        /// validation or side effects.
        /// </summary>
        public bool SetBaseForCreateDeliverable
        {
            get { return m_SetBaselineForCreateDeliverable; }
            set { m_SetBaselineForCreateDeliverable = value; }
        }

        #endregion
        #region NSearch
        /// <summary>
        /// Combines an association description and an optional filter into one hierarchical search
        /// and runs it. AssociationXML is turned into a SEARCH document by
        /// GetHierarchicalData.xslt, and FilterXML into a FILTERLIST by GetHierarchicalFilter.xslt.
        /// The FILTERLIST is grafted under TARGETENTITY, and the result is sent to
        /// OMInterface.GetHierarchialData. It returns the server's error text or null, and the
        /// result arrives in OutputXML.
        /// </summary>
        private string NSearch(string FilterXML, string AssociationXML, ref string OutputXML)
        {
            string ErrorMsg = null;
            XmlNode AssociationXMLNode = null;
            XmlNode FilterXMLNode = null;
            StringBuilder sbPath = null;
            StreamReader ObjStreamReader = null;
            StringReader ObjStringReader = null;
            string p_InstallationPath = null;
            string str_Association = null;
            string str_Filter = null;
            MemoryStream ObjMemoryStream = null;
            XPathDocument ObjXPathDocument = null;
            XPathNavigator ObjXPathNav = null;
            XmlDocument XMLData = null;
            XmlDocument ObjXmlDocument = null;
            XmlNode ObjXmlNode = null;

            OMInterface OM = null;
            XslCompiledTransform XsltCompiledTransform = null;

            // Both stylesheets are located under the installation directory with backslash
            // separators. A missing file surfaces from ALCommon.GetXslCompiledTransformObject.
            p_InstallationPath = ALCommon.GetInstallationDir();
            sbPath = new StringBuilder();
            sbPath.AppendFormat(@"{0}\XSLT\PROCESSDESIGNER\GetHierarchicalData.xslt", p_InstallationPath);

            XsltCompiledTransform = ALCommon.GetXslCompiledTransformObject(sbPath.ToString());

            //Performing Transformation for Association

            ObjStringReader = new StringReader(AssociationXML);           
            // A read-only XPathDocument is enough as transform input, and it is cheaper than a
            // full XmlDocument.
            ObjXPathDocument = new XPathDocument(ObjStringReader);
            ObjXPathNav = ObjXPathDocument.CreateNavigator();
            if (ObjXPathNav != null)
            {
                ObjMemoryStream = new MemoryStream();
                // The transform runs without an argument list and writes into memory. The position
                // is rewound before reading, because writing leaves the stream at its end.
                XsltCompiledTransform.Transform(ObjXPathNav, null, ObjMemoryStream);
                ObjMemoryStream.Position = 0;
                ObjStreamReader = new StreamReader(ObjMemoryStream);
                str_Association = ObjStreamReader.ReadToEnd();
                ObjMemoryStream.Flush();
                ObjStreamReader.Close();
                // Keeps the text from the first newline onward, dropping the first output line
                // such as a leading XML declaration. The output must contain a newline, since
                // IndexOf returns -1 otherwise and Substring(-1) throws
                // ArgumentOutOfRangeException.
                int nStart = str_Association.IndexOf(Environment.NewLine, 0);
                str_Association = str_Association.Substring(nStart);
            }

            // The association text is only non-null when the first transform ran. The filter is
            // merged into it only when FilterXML is supplied.
            if (str_Association != null)
            {
                //Checking if FilterXml is Not Null
                if (FilterXML != null)
                {
                    XMLData = new XmlDocument();
                    XMLData.XmlResolver = null;
                    XMLData.LoadXml(str_Association);
                    // The first stylesheet must produce a SEARCH root. Without one,
                    // AssociationXMLNode is null and the next line throws.
                    AssociationXMLNode = XMLData.SelectSingleNode("SEARCH");
                    ObjXmlNode = AssociationXMLNode.SelectSingleNode("TARGETENTITY");
                    // TARGETENTITY is created on demand so the imported filter always has a parent
                    // element under SEARCH.
                    if (ObjXmlNode == null)
                    {
                        ObjXmlNode = XMLData.CreateNode(XmlNodeType.Element, "TARGETENTITY", "");
                        AssociationXMLNode.AppendChild(ObjXmlNode);
                    }

                    //Performing Transformation for Filter
                    XsltCompiledTransform = null;
                    // The same StringBuilder is cleared and reused to build the second stylesheet
                    // path.
                    sbPath.Remove(0, sbPath.Length);
                    sbPath.AppendFormat(@"{0}\XSLT\PROCESSDESIGNER\GetHierarchicalFilter.xslt", p_InstallationPath);

                    XsltCompiledTransform = ALCommon.GetXslCompiledTransformObject(sbPath.ToString());
                    ObjStringReader = new StringReader(FilterXML);
                    ObjXPathDocument = new XPathDocument(ObjStringReader);
                    ObjXPathNav = ObjXPathDocument.CreateNavigator();
                    if (ObjXPathNav != null)
                    {
                        ObjMemoryStream = new MemoryStream();
                        XsltCompiledTransform.Transform(ObjXPathNav, null, ObjMemoryStream);
                        ObjMemoryStream.Position = 0;
                        ObjStreamReader = new StreamReader(ObjMemoryStream);
                        str_Filter = ObjStreamReader.ReadToEnd();
                        ObjMemoryStream.Flush();
                        ObjStreamReader.Close();
                        // This applies the same first-line trimming as the association output,
                        // with the same requirement that a newline is present.
                        int nStart = str_Filter.IndexOf(Environment.NewLine, 0);
                        str_Filter = str_Filter.Substring(nStart);
                    }
                    if (str_Filter != null)
                    {
                        ObjXmlDocument = new XmlDocument();
                        ObjXmlDocument.XmlResolver = null;
                        ObjXmlDocument.LoadXml(str_Filter);
                        // The filter stylesheet is expected to emit a FILTERLIST root. That root
                        // is the node grafted into the search below.
                        FilterXMLNode = ObjXmlDocument.SelectSingleNode("FILTERLIST");
                    }
                    // The node belongs to ObjXmlDocument, so it is deep-copied with ImportNode
                    // before appending. Appending a node from another document throws.
                    ObjXmlNode.AppendChild(XMLData.ImportNode(FilterXMLNode, true));
                }
                
                // A fresh OMInterface is created per search, bound to the caller's user, language
                // and tenant.
                OM = new OMInterface(UserID, CurrentLanguage, TenantName);
                // The search is sent as the merged document's markup. A non-null reply is the
                // error text and is passed straight back to the caller.
                ErrorMsg = OM.GetHierarchialData(XMLData.InnerXml, ref OutputXML);
                if (ErrorMsg != null)
                    return ErrorMsg;
            }
            // Reaching here means the search succeeded, or that no association text was produced.
            // In both cases null is returned.
            return null;
        }
        #endregion
        /// <summary>
        /// This method calculates the timeline for the process.
        /// </summary>
        /// <param name="ProcessID">Process ID</param>
        /// <param name="ProcessStartDate">Process Baseline/Process StartDate</param>
        /// <param name="ActivityInfoList">List of ActivityInfo objects to keep check on level and step.</param>
        /// <param name="IsFirstTime">Check whether it is the first call to the method CalculateTimeLine_Ex.</param>
        /// <param name="str_FilePath">File where the process xml is there.</param>
        /// <param name="ReturnXML">Returns the updated process Xml.</param>
        /// <param name="TotalProcessDuration">Returns the Process Total Duration.</param>
        /// <param name="UpdatedProcessDueDate">Returns the updated process due date.</param>
        /// <returns>Returns the error Xml as string, or null on success.</returns>
        public string CalculateTimeLine_Ex(string ProcessID, DateTime ProcessStartDate, List<ActivityInfo> ActivityInfoList, bool IsFirstTime,
                                            string str_FilePath, out string ReturnXML, out string TotalProcessDuration, out DateTime UpdatedProcessDueDate)
        {
            // Error text from helper calls. A non-null value at any step stops the calculation and
            // is returned after temp-file cleanup.
            string ErrorMsg = null;
            string Query = null;
            string TempOutputXML = null;
            XPathDocument xpdoc = null;
            XPathNavigator xpnav = null;
            XPathNavigator ProcessXPNav = null;
            XPathNavigator NextActivityXPNav = null;
            XPathNavigator ProcessInfoXPNav = null;
            XPathNavigator ActivityNavChildAttribute = null;
            XPathNavigator TransitionNode = null;
            XPathNavigator StartDaten = null;
            XPathNodeIterator xpnodeitr_NextActivity = null;
            StringReader sr = null;
            string PredecessorActivityID = null;
            string NextActivityID = null;
            // Only ActivityInfoList entries whose LevelID is "1" are driven by the loop below.
            // Successors discovered along transitions are appended with this same level so the
            // loop reaches them later.
            string level = "1";
            string ActivityStatus = null;
            string WorkflowProcessInfoID = null;
            string SubProcessInfoID = null;
            string ActivityInfoID = null;
            // Counts level-1 entries as they are met. The n-th level-1 entry raises it to n+1 and
            // uses that number as the level of its own child entries. For example, the first such
            // entry looks up level "2" and the second looks up level "3".
            int LevelHere = 1;
            int Day = 0;
            int Month = 0;
            int Year = 0;
            ActivityInfo NextActivityInfoObj = null;
            List<ActivityInfo> LvlStpwiseInfoObj = null;
            List<ActivityInfo> LvlStpwiseInfoObj1 = null;
            Hashtable Duration = null;
            Hashtable DueDate = null;
            DateTime DuedateTemp;
            DateTime DueDate1;
            DateTime DueDateParent;

            List<ActivityTLStatus> ActivitiesTLStatusList = null;
            ActivityTLStatus ActivityTLInfoObj = null;
            bool NewSubProcess = false;
            bool IsUpdateActivity = false;
            bool IsStartDateLocked = false;
            bool IsStartDateChangeAllowed = false;

            OMInterface OM = null;
            TimeLineStatus TLStatus;

            ALError alErr = null;
            StringBuilder errorData = null;

            try
            {
                // Entry and exit are logged with the session ID, which helps to follow nested
                // calls for subflows in the log.
                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (CalculateTimeLine_Ex):- Entered in CalculateTimeLine_Ex.");
                // The out values are assigned at once so every early return has defined results.
                // UpdatedProcessDueDate defaults to today.
                ReturnXML = null;
                TotalProcessDuration = null;
                UpdatedProcessDueDate = DateTime.Today;
                // Year 1, January 1 is the "no date given" marker. It is used both for
                // ProcessStartDate and for an entry's StartDate, and nested calls pass it to make
                // the subprocess keep its stored start date.
                DateTime zeroDate = new DateTime(1, 1, 1);
                DateTime StartDateN = DateTime.Today;
                DateTime staRtDate = DateTime.Today;
                OM = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);

                // Both tables are keyed by ACTIVITYID. Duration holds the DURATION text of middle
                // activities, and DueDate holds a DateTime for every non-end activity. Predecessor
                // lookups and the final process totals read from them.
                Duration = new Hashtable();
                DueDate = new Hashtable();

                // Only the outermost call loads the three-level process XML and writes it to a
                // temp file named after ProcessID. Nested calls receive the same path with
                // IsFirstTime false, so they read that cache instead of loading it again.
                if (IsFirstTime)
                {
                    str_FilePath = ALCommon.GetTempPath() + ProcessID + "_CalculateTimeLine_Ex" + ".xml";
                    ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (CalculateTimeLine_Ex):- before Get3LevelProcessXML() in CalculateTimeLine_Ex.");
                    ErrorMsg = Get3LevelProcessXML(ProcessID, ActivityInfoList, out TempOutputXML);
                    ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (CalculateTimeLine_Ex):- after Get3LevelProcessXML() in CalculateTimeLine_Ex.");
                    if (ErrorMsg != null)
                    {
                        if (IsFirstTime && File.Exists(str_FilePath) == true)
                        {
                            File.Delete(str_FilePath);
                        }
                        return ErrorMsg;
                    }
                    // The cache file is written only when the load returned text. Otherwise later
                    // lookups fall back to a direct server query.
                    if (!string.IsNullOrEmpty(TempOutputXML))
                    {
                        File.WriteAllText(str_FilePath, TempOutputXML);
                    }
                }

                // A non-empty list means an incremental recalculation driven by the queued
                // activities. A null or empty list, which a nested call gets when its step has no
                // child entries, goes to NewCalculateTimeLine instead.
                if (ActivityInfoList != null && ActivityInfoList.Count > 0)
                {
                    // Looks for this process's data in the cached file. For a nested call,
                    // ProcessID is the subflow's process ID.
                    TempOutputXML = GetCurrentProcess(str_FilePath, ProcessID);
                    if (!string.IsNullOrEmpty(TempOutputXML))
                    {
                        sr = new StringReader(TempOutputXML);
                        xpdoc = new XPathDocument(sr);
                        xpnav = xpdoc.CreateNavigator();

                        xpnav = xpnav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");

                        // A cached WORKFLOWPROCESS with fewer than three child nodes of any type
                        // is treated as incomplete. Clearing the text forces the server query
                        // below.
                        if (xpnav.SelectChildren(XPathNodeType.All).Count < 3)
                        {
                            TempOutputXML = null;
                        }
                    }
                    if (string.IsNullOrEmpty(TempOutputXML))
                    {
                        // This fallback fetches the process straight from the server whenever the
                        // cache has no usable copy.
                        Query = PrepareXMLForGetProcess(ProcessID);
                        ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (CalculateTimeLine_Ex):- before GetHierarchialData() in CalculateTimeLine_Ex.");
                        ErrorMsg = OM.GetHierarchialData(Query, ref TempOutputXML);
                        ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (CalculateTimeLine_Ex):- after GetHierarchialData() in CalculateTimeLine_Ex.");
                        if (ErrorMsg != null)
                        {
                            if (IsFirstTime && File.Exists(str_FilePath) == true)
                            {
                                File.Delete(str_FilePath);
                            }
                            return ErrorMsg;
                        }
                        sr = new StringReader(TempOutputXML);
                        xpdoc = new XPathDocument(sr);
                        xpnav = xpdoc.CreateNavigator();

                        xpnav = xpnav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                    }

                    ActivitiesTLStatusList = new List<ActivityTLStatus>();                    
                    // Builds the per-activity timeline status records for the level-1 entries. An
                    // activity's status is set to YES once this call has recalculated it, and that
                    // status drives the re-queuing of successors.
                    ActivitiesTLStatusList = SyncActivityTimeLineStatusList(ActivityInfoList, level);


                    if (xpnav != null)
                    {
                        // The process's own STATUS decides below how the incoming ProcessStartDate
                        // is treated.
                        ActivityStatus = xpnav.SelectSingleNode("STATUS").Value;

                        // A marker date means the caller supplied no start. The process's stored
                        // STARTDATE is then used, if it has day, month and year children.
                        if (ProcessStartDate.Equals(zeroDate))
                        {
                            //First if happens only once when process is created.
                            if (xpnav.SelectSingleNode("STARTDATE") != null && xpnav.SelectSingleNode("STARTDATE").HasChildren == true)
                            {
                                Day = Convert.ToInt32(xpnav.SelectSingleNode("STARTDATE/DAY").Value);
                                Month = Convert.ToInt32(xpnav.SelectSingleNode("STARTDATE/MONTH").Value);
                                Year = Convert.ToInt32(xpnav.SelectSingleNode("STARTDATE/YEAR").Value);
                                ProcessStartDate = new DateTime(Year, Month, Day);
                            }
                        }
                        else if (ActivityStatus.ToUpper() == "NEW" || ActivityStatus.ToUpper() == "DRAFT")
                        {
                            //Moves the start activity to the process baseline set on the header.
                            TransitionNode = xpnav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text() = 'True']");
                            StartDaten = TransitionNode.SelectSingleNode("STARTDATE");
                            if (StartDaten != null)
                            {
                                Day = Convert.ToInt32(StartDaten.SelectSingleNode("DAY").Value);
                                Month = Convert.ToInt32(StartDaten.SelectSingleNode("MONTH").Value);
                                Year = Convert.ToInt32(StartDaten.SelectSingleNode("YEAR").Value);
                                DateTime StrtdateNtemp = new DateTime(Year, Month, Day);
                                if (StrtdateNtemp != ProcessStartDate)
                                {
                                    UpdateActivityForTimeLine(TransitionNode.SelectSingleNode("ACTIVITYID").Value, ProcessStartDate, ProcessStartDate,
                                                              TransitionNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value, "0", string.Empty,
                                                              false, ActivityStatus);
                                }
                            }
                        }
                        else
                        {
                            // For any other process status, the stored STARTDATE wins over the
                            // date the caller passed.
                            if (xpnav.SelectSingleNode("STARTDATE") != null && xpnav.SelectSingleNode("STARTDATE").HasChildren == true)
                            {
                                Day = Convert.ToInt32(xpnav.SelectSingleNode("STARTDATE/DAY").Value);
                                Month = Convert.ToInt32(xpnav.SelectSingleNode("STARTDATE/MONTH").Value);
                                Year = Convert.ToInt32(xpnav.SelectSingleNode("STARTDATE/YEAR").Value);
                                ProcessStartDate = new DateTime(Year, Month, Day);
                            }
                        }
                        if (xpnav.SelectSingleNode("DUEDATE") != null && xpnav.SelectSingleNode("DUEDATE").HasChildren == true)
                        {
                            Day = Convert.ToInt32(xpnav.SelectSingleNode("DUEDATE/DAY").Value);
                            Month = Convert.ToInt32(xpnav.SelectSingleNode("DUEDATE/MONTH").Value);
                            Year = Convert.ToInt32(xpnav.SelectSingleNode("DUEDATE/YEAR").Value);
                            DateTime dueDateN1 = new DateTime(Year, Month, Day);
                        }
                    }

                    // Exactly two activities means the process has no middle work. The dedicated
                    // helper sets duration and due date, and this call returns at once after
                    // temp-file cleanup.
                    if (xpnav.Select("PROCESS_ACTIVITY/ACTIVITY").Count == 2)
                    {
                        ErrorMsg = UpdateProcessWithOnlyStartAndEndActivity(xpnav, ProcessStartDate, out TotalProcessDuration, out UpdatedProcessDueDate);
                        if (IsFirstTime && File.Exists(str_FilePath) == true)
                        {
                            File.Delete(str_FilePath);
                        }
                        return ErrorMsg;
                    }
                    // Duration is seeded only for activities that are neither start nor end.
                    // Hashtable.Add throws if the same ACTIVITYID appears twice.
                    XPathNodeIterator ActivityNodeIterator = xpnav.Select("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text() = 'False' and ENDACTIVITY/text() = 'False']");
                    while (ActivityNodeIterator.MoveNext())
                    {
                        ActivityNavChildAttribute = ActivityNodeIterator.Current;
                        Duration.Add(ActivityNavChildAttribute.SelectSingleNode("ACTIVITYID").Value,
                        ActivityNavChildAttribute.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value);
                    }

                    //This is to get all Child Activities Duedate. I have decided to create a Hashtable as we need to get max Duedate of predecessors.
                    ActivityNodeIterator = xpnav.Select("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY/text()='False']");
                    while (ActivityNodeIterator.MoveNext())
                    {
                        ActivityNavChildAttribute = ActivityNodeIterator.Current;
                        // Finished work counts from when it really ended. A completed or cancelled
                        // activity contributes its ACTUALENDDATE, while any other activity
                        // contributes its planned DUEDATE.
                        if (ActivityNavChildAttribute.SelectSingleNode("STATUS").Value.ToUpper() == "COMPLETED"
                            || ActivityNavChildAttribute.SelectSingleNode("STATUS").Value.ToUpper() == "CANCELLED")
                        {
                            Day = Convert.ToInt32(ActivityNavChildAttribute.SelectSingleNode("ACTUALENDDATE/DAY").Value);
                            Month = Convert.ToInt32(ActivityNavChildAttribute.SelectSingleNode("ACTUALENDDATE/MONTH").Value);
                            Year = Convert.ToInt32(ActivityNavChildAttribute.SelectSingleNode("ACTUALENDDATE/YEAR").Value);
                            DueDate1 = new DateTime(Year, Month, Day);
                        }
                        else
                        {
                            Day = Convert.ToInt32(ActivityNavChildAttribute.SelectSingleNode("DUEDATE/DAY").Value);
                            Month = Convert.ToInt32(ActivityNavChildAttribute.SelectSingleNode("DUEDATE/MONTH").Value);
                            Year = Convert.ToInt32(ActivityNavChildAttribute.SelectSingleNode("DUEDATE/YEAR").Value);
                            DueDate1 = new DateTime(Year, Month, Day);
                        }
                        DueDate.Add(ActivityNavChildAttribute.SelectSingleNode("ACTIVITYID").Value, DueDate1);
                    }

                    //Get the WorkflowProcess description info identifier
                    ProcessInfoXPNav = xpnav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
                    // WorkflowProcessInfoID is kept for the final process update. If the info node
                    // is missing, it stays null.
                    if (ProcessInfoXPNav != null)
                    {
                        WorkflowProcessInfoID = ProcessInfoXPNav.SelectSingleNode("WORKFLOWPROCESSINFOID").Value;
                        IsStartDateLocked = ProcessInfoXPNav.SelectSingleNode("STARTDATELOCKED").Value == "0";
                    }

                    // The bound is re-read on each pass because the list changes while it is
                    // walked. Successors are appended at the end and processed in later passes,
                    // and child entries are removed from it.
                    for (int LevelStepwiseInfoObj = 0; LevelStepwiseInfoObj < ActivityInfoList.Count; LevelStepwiseInfoObj++)
                    {
                        if (ActivityInfoList[LevelStepwiseInfoObj].LevelID == level)
                        {                            
                            LevelHere++;

                            // Only activities that CheckActivityTimeLineStatus reports as needing
                            // an update are recalculated. Other level-1 entries are skipped,
                            // although LevelHere has already moved on.
                            IsUpdateActivity = CheckActivityTimeLineStatus(xpnav, ActivitiesTLStatusList, ActivityInfoList[LevelStepwiseInfoObj].ActivityID);

                            if (IsUpdateActivity)
                            {
                                LvlStpwiseInfoObj = new List<ActivityInfo>();
                                // Collects the entries tagged with this step's level,
                                // LevelHere.ToString(). They are passed to the subflow recursion
                                // as its own work list.
                                LvlStpwiseInfoObj = GetActivityInfoList(ActivityInfoList, LevelHere.ToString());
                                if (LvlStpwiseInfoObj.Count > 0)
                                {
                                    LvlStpwiseInfoObj1 = new List<ActivityInfo>();
                                    // The child entries go through ChangeActivityLevel before they
                                    // are handed down. They are then removed from this call's list
                                    // so they are not processed twice at this level.
                                    LvlStpwiseInfoObj1 = ChangeActivityLevel(LvlStpwiseInfoObj);
                                    for (int i = 0; i < LvlStpwiseInfoObj1.Count; i++)
                                    {
                                        NextActivityInfoObj = new ActivityInfo(LvlStpwiseInfoObj1[i].ActivityID, LevelHere.ToString());
                                        // IndexOf relies on ActivityInfo equality with an ID and
                                        // level built here. If no match is found, idx is -1 and
                                        // RemoveAt throws ArgumentOutOfRangeException.
                                        int idx = ActivityInfoList.IndexOf(NextActivityInfoObj);
                                        ActivityInfoList.RemoveAt(idx);
                                    }
                                }
                                else
                                {
                                    // With no child entries, the nested call receives null and
                                    // therefore takes the NewCalculateTimeLine path for the
                                    // subprocess.
                                    LvlStpwiseInfoObj1 = null;
                                }

                                Query = @"PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + ActivityInfoList[LevelStepwiseInfoObj].ActivityID + "']";
                                ProcessXPNav = xpnav.SelectSingleNode(Query);
                                // Both flags are per activity and must be reset each pass, or a
                                // previous activity's subflow state would leak into this one.
                                NewSubProcess = false;
                                IsStartDateChangeAllowed = false;

                                if (ProcessXPNav != null)
                                {
                                    // This status record is set to YES after the activity is
                                    // updated. Successor handling reads that flag for re-queuing.
                                    ActivityTLInfoObj = GetActivityStatusObject(ActivitiesTLStatusList, ActivityInfoList[LevelStepwiseInfoObj].ActivityID);
                                    ActivityStatus = ProcessXPNav.SelectSingleNode("STATUS").Value;
                                    Query = "SUBFLOWACTIVITY/WORKFLOWPROCESS";
                                    // A SUBFLOWACTIVITY/WORKFLOWPROCESS child marks an activity
                                    // that wraps a subprocess. In this loop, an activity that is
                                    // neither a subflow nor the end activity is left unchanged.
                                    NextActivityXPNav = ProcessXPNav.SelectSingleNode(Query);
                                    // The stored value "0" means unlocked; any other value means
                                    // the activity's start date is locked.
                                    IsStartDateLocked = (ProcessXPNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED").Value == "0") ? false : true;

                                    if (NextActivityXPNav != null)
                                    {
                                        NextActivityID = NextActivityXPNav.SelectSingleNode("WORKFLOWPROCESSID").Value;
                                        // The first descendant WORKFLOWPROCESSINFOID inside the
                                        // subprocess is taken. It is handed to
                                        // UpdateActivityForTimeLine together with the subflow's
                                        // results.
                                        SubProcessInfoID = NextActivityXPNav.SelectSingleNode("descendant::WORKFLOWPROCESSINFOID").Value;

                                        //Getting the startdate for subflow activity updation
                                        StartDateN = ProcessStartDate;
                                        // An entry without its own StartDate starts at the latest
                                        // due date among its predecessors, taken from the DueDate
                                        // table. An explicit StartDate is used as given and marks
                                        // the start as changeable.
                                        if (ActivityInfoList[LevelStepwiseInfoObj].StartDate.Equals(zeroDate))
                                        {
                                            GetMaxDueDateFromPredecessors(xpnav, DueDate, ActivityInfoList[LevelStepwiseInfoObj].ActivityID,
                                                                          out StartDateN, out PredecessorActivityID);
                                        }
                                        else
                                        {
                                            StartDateN = ActivityInfoList[LevelStepwiseInfoObj].StartDate;
                                            IsStartDateChangeAllowed = true;
                                            PredecessorActivityID = null;
                                        }

                                        // PredecessorActivityID is cleared when an explicit
                                        // StartDate skips the lookup, so only a predecessor found
                                        // for this entry may change StartDateN.
                                        if (PredecessorActivityID != null)
                                        {
                                            ActivityNavChildAttribute = xpnav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + PredecessorActivityID + "']");
                                            //Check if this is region, Retain the same Child prev max finish date - for calculations
                                            if (ActivityNavChildAttribute.SelectSingleNode("STARTACTIVITY").Value.ToUpper() == "FALSE" &&
                                               ActivityNavChildAttribute.SelectSingleNode("ENDACTIVITY").Value.ToUpper() == "FALSE")
                                            {
                                                //This is for the "region" activities, not the actual subprocess.
                                                Int64 ChildMaxFinish = ConvertDaysToMinutes(2); //2 Days in min - Child max duration
                                                DueDateParent = StartDateN;
                                                GetDueDate(DueDateParent, ChildMaxFinish.ToString(), out StartDateN); //get child max Finish
                                            }
                                        }
                                        else if (!IsStartDateChangeAllowed)
                                        {
                                            StartDateN = ProcessStartDate;
                                        }

                                        // The activity's currently stored STARTDATE is read here.
                                        // It is the reference for the lock test and the value kept
                                        // when the subprocess is not moved.
                                        Year = Convert.ToInt32(ProcessXPNav.SelectSingleNode("STARTDATE/YEAR").Value);
                                        Month = Convert.ToInt32(ProcessXPNav.SelectSingleNode("STARTDATE/MONTH").Value);
                                        Day = Convert.ToInt32(ProcessXPNav.SelectSingleNode("STARTDATE/DAY").Value);
                                        staRtDate = new DateTime(Year, Month, Day);

                                        // When the start is locked and the computed start is not
                                        // later than the stored one, the subprocess keeps its own
                                        // dates: it gets the marker date and the stored start is
                                        // kept. For example, stored day 10 and computed day 8 keep
                                        // day 10, while computed day 12 falls through to the later
                                        // branches.
                                        if (IsStartDateLocked && (StartDateN <= staRtDate))
                                        {
                                            StartDateN = new DateTime(1, 1, 1);
                                            ErrorMsg = CalculateTimeLine_Ex(NextActivityID, StartDateN, LvlStpwiseInfoObj1, false,
                                                             str_FilePath, out ReturnXML, out TotalProcessDuration, out UpdatedProcessDueDate);
                                            StartDateN = staRtDate;
                                        }
                                        else if (ActivityStatus.ToUpper() == "NEW" || ActivityStatus.ToUpper() == "DRAFT")
                                        {
                                            ErrorMsg = CalculateTimeLine_Ex(NextActivityID, StartDateN, LvlStpwiseInfoObj1, false,
                                                             str_FilePath, out ReturnXML, out TotalProcessDuration, out UpdatedProcessDueDate);
                                            NewSubProcess = true;
                                        }
                                        else
                                        {
                                            StartDateN = new DateTime(1, 1, 1);
                                            ErrorMsg = CalculateTimeLine_Ex(NextActivityID, StartDateN, LvlStpwiseInfoObj1, false,
                                                             str_FilePath, out ReturnXML, out TotalProcessDuration, out UpdatedProcessDueDate);
                                            StartDateN = staRtDate;
                                        }
                                        // A failure in the subprocess aborts the whole
                                        // calculation. Only the outermost call removes the cache
                                        // file.
                                        if (ErrorMsg != null)
                                        {
                                            if (IsFirstTime && File.Exists(str_FilePath) == true)
                                            {
                                                File.Delete(str_FilePath);
                                            }
                                            return ErrorMsg;
                                        }
                                        if (ErrorMsg == null)
                                        {
                                            Query = "ACTIVITY_INFORMATION/ACTIVITYINFORMATION";
                                            NextActivityXPNav = ProcessXPNav.SelectSingleNode(Query);
                                            if (NextActivityXPNav != null)
                                            {
                                                // If ACTIVITYINFORMATION is missing, ActivityInfoID
                                                // keeps the value from an earlier activity.
                                                ActivityInfoID = NextActivityXPNav.SelectSingleNode("ACTIVITYINFORMATIONID").Value;
                                            }
                                            // Completed or cancelled subflow activities are not
                                            // rewritten. Their table entries below are still
                                            // refreshed from the nested call's results.
                                            if (ActivityStatus.ToUpper() != "COMPLETED" && ActivityStatus.ToUpper() != "CANCELLED")
                                            {
                                                // The subflow activity takes the subprocess results:
                                                // its start is StartDateN, its due date is the
                                                // subprocess due date, and its duration is the
                                                // subprocess total duration.
                                                ErrorMsg = UpdateActivityForTimeLine(ActivityInfoList[LevelStepwiseInfoObj].ActivityID, StartDateN, UpdatedProcessDueDate,
                                                                               ActivityInfoID, TotalProcessDuration, SubProcessInfoID, NewSubProcess, ActivityStatus);

                                                if (ErrorMsg != null)
                                                {
                                                    if (IsFirstTime && File.Exists(str_FilePath) == true)
                                                    {
                                                        File.Delete(str_FilePath);
                                                    }
                                                    return ErrorMsg;
                                                }
                                            }

                                            //Updating the duration and Duedate for futher duration calculation in the process
                                            if (Duration.ContainsKey(ActivityInfoList[LevelStepwiseInfoObj].ActivityID))
                                            {
                                                // The subprocess total replaces the activity's
                                                // DURATION text. UpdateProcessDurationAndDueDate
                                                // therefore sums the subflow at its real length.
                                                Duration[ActivityInfoList[LevelStepwiseInfoObj].ActivityID] = TotalProcessDuration;
                                            }

                                            if (DueDate.ContainsKey(ActivityInfoList[LevelStepwiseInfoObj].ActivityID))
                                            {
                                                DuedateTemp = (DateTime)DueDate[ActivityInfoList[LevelStepwiseInfoObj].ActivityID];
                                                // Later successors take their start from the latest
                                                // predecessor due date. Storing the subprocess due
                                                // date here makes them start after it.
                                                DueDate[ActivityInfoList[LevelStepwiseInfoObj].ActivityID] = UpdatedProcessDueDate;
                                            }

                                            ActivityTLInfoObj.Status = TimeLineStatus.YES;

                                            // Selects every activity reached by a transition that
                                            // leaves the current one. Each of these may have to
                                            // move now that this activity's due date changed.
                                            Query = @"PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + ActivityInfoList[LevelStepwiseInfoObj].ActivityID + "']/TOACTIVITY/ACTIVITY";
                                            xpnodeitr_NextActivity = xpnav.Select(Query);
                                            while (xpnodeitr_NextActivity.MoveNext())
                                            {
                                                NextActivityXPNav = xpnodeitr_NextActivity.Current;
                                                NextActivityID = NextActivityXPNav.SelectSingleNode("ACTIVITYID").Value;

                                                // A successor already recalculated in this call,
                                                // with status YES, is queued again with status NO. A
                                                // successor not in the list is queued for the first
                                                // time. A successor queued and not yet processed is
                                                // left as it is.
                                                NextActivityInfoObj = GetActivtiyInfoObj(ActivityInfoList, NextActivityID);
                                                if (NextActivityInfoObj != null)
                                                {
                                                    TLStatus = GetTimeLineStatus(ActivitiesTLStatusList, NextActivityInfoObj.ActivityID);
                                                    if (TLStatus == TimeLineStatus.YES)
                                                    {
                                                        NextActivityInfoObj = new ActivityInfo(NextActivityID, level);
                                                        ActivityInfoList.Add(NextActivityInfoObj);
                                                        ActivityTLInfoObj = new ActivityTLStatus(NextActivityID, TimeLineStatus.NO);
                                                        ActivitiesTLStatusList.Add(ActivityTLInfoObj);
                                                    }
                                                }
                                                else
                                                {
                                                    NextActivityInfoObj = new ActivityInfo(NextActivityID, level);
                                                    ActivityInfoList.Add(NextActivityInfoObj);
                                                    ActivityTLInfoObj = new ActivityTLStatus(NextActivityID, TimeLineStatus.NO);
                                                    ActivitiesTLStatusList.Add(ActivityTLInfoObj);
                                                }
                                            }
                                        }
                                    }
                                    else if (ProcessXPNav.SelectSingleNode("ENDACTIVITY") != null)
                                    {
                                        // The end activity is only rescheduled while still open.
                                        // Its start and due date both become the latest
                                        // predecessor due date.
                                        if (ProcessXPNav.SelectSingleNode("ENDACTIVITY").Value.ToUpper() == "TRUE")
                                        {
                                            ActivityStatus = ProcessXPNav.SelectSingleNode("STATUS").Value;
                                            if (ActivityStatus.ToUpper() != "COMPLETED" && ActivityStatus.ToUpper() != "CANCELLED")
                                            {
                                                ActivityTLInfoObj.Status = TimeLineStatus.YES;
                                                Query = "ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID";
                                                NextActivityXPNav = ProcessXPNav.SelectSingleNode(Query);
                                                if (NextActivityXPNav != null)
                                                {
                                                    ActivityInfoID = NextActivityXPNav.Value;
                                                }

                                                // Finds the predecessor with the latest due date in
                                                // the DueDate table. Its ID is used below to correct
                                                // the date for finished predecessors.
                                                GetMaxDueDateFromPredecessors(xpnav, DueDate, ActivityInfoList[LevelStepwiseInfoObj].ActivityID,
                                                                              out StartDateN, out PredecessorActivityID);
                                                if (PredecessorActivityID != null)
                                                {
                                                    ActivityNavChildAttribute = xpnav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + PredecessorActivityID + "']");
                                                    // The DueDate table holds ACTUALENDDATE for finished
                                                    // activities. A completed or cancelled predecessor
                                                    // makes the end activity use that predecessor's
                                                    // planned DUEDATE instead.
                                                    if (ActivityNavChildAttribute.SelectSingleNode("STATUS").Value.ToUpper() == "COMPLETED"
                                                      || ActivityNavChildAttribute.SelectSingleNode("STATUS").Value.ToUpper() == "CANCELLED")
                                                    {
                                                        Year = Convert.ToInt32(ActivityNavChildAttribute.SelectSingleNode("DUEDATE/YEAR").Value);
                                                        Month = Convert.ToInt32(ActivityNavChildAttribute.SelectSingleNode("DUEDATE/MONTH").Value);
                                                        Day = Convert.ToInt32(ActivityNavChildAttribute.SelectSingleNode("DUEDATE/DAY").Value);
                                                        StartDateN = new DateTime(Year, Month, Day);
                                                    }
                                                }
                                                // The end activity gets a zero duration, with start
                                                // and due on the same date.
                                                ErrorMsg = UpdateActivityForTimeLine(ActivityInfoList[LevelStepwiseInfoObj].ActivityID, StartDateN, StartDateN, ActivityInfoID, "0",
                                                                              null, false, ProcessXPNav.SelectSingleNode("STATUS").Value);
                                                if (ErrorMsg != null)
                                                {
                                                    if (IsFirstTime && File.Exists(str_FilePath) == true)
                                                    {
                                                        File.Delete(str_FilePath);
                                                    }
                                                    return ErrorMsg;
                                                }

                                                //Updating the Duedate for the end activity
                                                if (DueDate.ContainsKey(ActivityInfoList[LevelStepwiseInfoObj].ActivityID))
                                                {
                                                    DueDate[ActivityInfoList[LevelStepwiseInfoObj].ActivityID] = StartDateN;
                                                }
                                            }                                            
                                        }                                        
                                    }
                                }
                            }
                        }
                    }

                    // After the queue is drained, the dependent activities are updated from the
                    // current status list and both tables. The cache path and references to all
                    // three are passed along.
                    UpdateDependantActivities(xpnav, str_FilePath, ref ActivitiesTLStatusList, ref DueDate, ref Duration);
                    // The process's total duration and due date are computed from the two tables.
                    // They are written to the out values, which a parent call uses for its subflow
                    // activity.
                    ErrorMsg = UpdateProcessDurationAndDueDate(ProcessID, WorkflowProcessInfoID, Duration, DueDate, out TotalProcessDuration, out UpdatedProcessDueDate);
                    if (ErrorMsg != null)
                    {
                        if (IsFirstTime && File.Exists(str_FilePath) == true)
                        {
                            File.Delete(str_FilePath);
                        }
                        return ErrorMsg;
                    }
                }
                else
                {
                    // With no queued activities, NewCalculateTimeLine computes the timeline from
                    // the start date given and the cached XML.
                    ErrorMsg = NewCalculateTimeLine(ProcessID, ProcessStartDate, str_FilePath, out TotalProcessDuration, out UpdatedProcessDueDate);
                    if (ErrorMsg != null)
                    {
                        if (IsFirstTime && File.Exists(str_FilePath) == true)
                        {
                            File.Delete(str_FilePath);
                        }
                        return ErrorMsg;
                    }
                }
                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (CalculateTimeLine_Ex):- Leaving in CalculateTimeLine_Ex.");
                // Only the outermost call owns the temp cache. It is deleted here after all nested
                // calls have finished with it.
                if (IsFirstTime && File.Exists(str_FilePath) == true)
                {
                    File.Delete(str_FilePath);
                }
                // At this point ErrorMsg is null, since every non-null error has already been
                // returned.
                return ErrorMsg;
            }
            catch (Exception ex)
            {
                // Any exception, including a missing XML element read by the XPath lookups,
                // becomes a serialized ALError carrying the ProcessID. It is logged, and the out
                // values are reset as on entry.
                errorData = new StringBuilder(10);
                errorData.Append("ProcessID = " + ProcessID);
                alErr = new ALError(ErrorCodes.UnhandledException, "Exception in CalculateTimeLine_Ex().", ErrorObjectType.Entity, "Entity", ErrorType.UserDefined, ex, errorData.ToString());
                ErrorMsg = alErr.Serialize();                
                ExceptionTracing.LogError(TenantName, ErrorMsg);
                ReturnXML = null;
                TotalProcessDuration = null;
                UpdatedProcessDueDate = DateTime.Today;
                // The cache is removed on the exception path too, but only by the outermost call.
                // This way a failing nested call does not delete the file its parent still reads.
                if (IsFirstTime && File.Exists(str_FilePath) == true)
                {
                    File.Delete(str_FilePath);
                }
                return ErrorMsg;
            }
        }
    }
}

using Welbeza.Solutions.Facade.CommonFacade;
using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using Welbeza.Solutions.Facade.PMFacade;
using System.Xml.Xsl;
using Welbeza.CustomControls.HelperClasses;
using System.Globalization;
using System.Collections.Generic;
using Welbeza.WebServices.ALMarketingWorkBenchWS;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
	public partial class MktgWorkBenchFacadeClass:BaseFacade
	{
		/// <summary>
		/// Builds a DateTime from six numeric strings and writes it with the tenant's
		/// ColumnDateTimeFieldFormat in the tenant's culture. int.Parse throws FormatException for
		/// non-numeric parts, and the DateTime constructor throws ArgumentOutOfRangeException for
		/// an impossible combination, for example day "31" with month "2", or hour "24".
		/// </summary>
		public string GetDate(string str_Day, string str_Month, string str_Year, string str_Hour, string str_Minute, string str_second)
		{
			DateTime da_Date;
			string strArtifactCulture = string.Empty , strFormatDetails = string.Empty;
			Formats objFormats=null;
			System.Globalization.CultureInfo cultureInfo=null;

            // The result is written with the tenant's date-time format and culture.
            strFormatDetails = ALCommon.GetFormatDetails(TenantName, out strArtifactCulture);
            // Only ColumnDateTimeFieldFormat of this Formats object is used below.
            objFormats = new Formats(strFormatDetails);
            // The culture name comes from the out value of GetFormatDetails; an unknown name makes
            // the CultureInfo constructor throw.
            cultureInfo = new System.Globalization.CultureInfo(strArtifactCulture);

            // The DateTime constructor takes year, month and day in that order, which is the
            // reverse of this method's parameter order.
            da_Date = new DateTime(int.Parse(str_Year), int.Parse(str_Month), int.Parse(str_Day), int.Parse(str_Hour), int.Parse(str_Minute), int.Parse(str_second));
			return da_Date.ToString(objFormats.ColumnDateTimeFieldFormat, cultureInfo);
		}

		/// <summary>
		/// Date-only form: the culture comes from the tenant's format details, and the formatting
		/// itself is done by ALCommon.FormatDateField using the tenant's format XML file.
		/// </summary>
		public string GetLocalizedDate(string str_Day, string str_Month, string str_Year)
		{
			string strArtifactCulture = string.Empty ;
			string strFormatDetails = string.Empty;
			System.Globalization.CultureInfo cultureInfo=null;
			// Only the culture name from this call feeds the formatting below.
			strFormatDetails = ALCommon.GetFormatDetails(TenantName, out strArtifactCulture);
            cultureInfo = new System.Globalization.CultureInfo(strArtifactCulture);
            string strFormatXMLpath = ALCommon.GetFormatXMLPath(TenantName);
            return ALCommon.FormatDateField(strFormatXMLpath, str_Day, str_Month, str_Year, cultureInfo);
		}

		/// <summary>
		/// Date-and-time form of the overload above; it follows the same steps but calls
		/// FormatDateTimeField and passes string.Empty as its last argument.
		/// </summary>
		public string GetLocalizedDate(string str_Day, string str_Month, string str_Year, string str_Hour, string str_Minute, string str_second)
		{
			string strArtifactCulture = string.Empty ;
			string strFormatDetails = string.Empty;
			System.Globalization.CultureInfo cultureInfo=null;
			strFormatDetails = ALCommon.GetFormatDetails(TenantName, out strArtifactCulture);
            cultureInfo = new System.Globalization.CultureInfo(strArtifactCulture);
            string strFormatXMLpath = ALCommon.GetFormatXMLPath(TenantName);
            return ALCommon.FormatDateTimeField(strFormatXMLpath, str_Day, str_Month, str_Year, str_Hour, str_Minute, str_second, cultureInfo, string.Empty);
		}

		/// <summary>
		/// Returns "True" only when the status is ACTIVE in any letter case and the date lies
		/// strictly before the start of today. A date earlier today, such as 09:00 today, is not
		/// before DateTime.Today (today at midnight), so it gives "False"; any time yesterday gives
		/// "True".
		/// </summary>
		public string CompareDate(string str_Status, string str_date)
		{
			// The date is parsed with the current thread culture before the status is looked at,
			// so an unparseable date throws FormatException even when the status is not ACTIVE.
			DateTime da_Date = Convert.ToDateTime(str_date);
			// ToUpper uses the current culture; a null status throws NullReferenceException here.
			if (str_Status.ToUpper() == "ACTIVE")
			{
				return (DateTime.Today > da_Date) ? "True" : "False";
			}
			else
			{
				return "False";
			}

		}

		/// <summary>
		/// Returns "True" only when the planned date is strictly later than the base date; equal
		/// values give "False". Both strings are parsed with the current thread culture and an
		/// unparseable one throws.
		/// </summary>
		public string CompareExpectedAndBaseDates(string str_PlannedDate, string str_BaseDates)
		{
			DateTime da_PlannedDate = Convert.ToDateTime(str_PlannedDate);
			DateTime da_BaseDate = Convert.ToDateTime(str_BaseDates);
			if (da_PlannedDate > da_BaseDate)
			{
				return "True";
			}
			else
			{
				return "False";
			}
		}

		/// <summary>
		/// Works out where a deliverable's digital assets are stored. It reads the fixed vault path
		/// and section ID from the process definition, checks the vault exists, then appends one
		/// folder per variable section whose NAVIGATIONPATH XPath yields a value in the deliverable
		/// definition, and creates that section. The final path and ID come back in the out values,
		/// with the fixed ones as fallback; the return is null or empty on success, or error XML.
		/// </summary>
		public string GetDefaultSectionForDigitalAssets(string str_PackageDefID, 
			string str_ProcessDefID, string str_DeliverableID, out string str_FixedSectionPath, out string str_FixedSectionID,
			out string str_FinalSectionPath, out string str_FinalSectionID)
		{
			string strOutputXML = null;
			string strProcessDef = null;
			string strFinalSectionPath = null;
			ulong ulSectionID = 0;
			string strDeliverableDef = null;
			string strNode = null;
			string strCabinetName = null;
			PMFacadeClass objPMFacade = null;
			XPathDocument xmldoc = null;
			XPathNodeIterator objNodeIter = null;
			XPathDocument deliverableDoc = null;
			XPathNavigator deliverableNav = null;
			XPathNavigator fixedNav = null;

			try
			{
				// The out values are assigned inside the try so every return path leaves them set;
				// when the process definition cannot be loaded they all stay null.
				str_FixedSectionPath = null;
				str_FixedSectionID = null;
				str_FinalSectionPath = null;
				str_FinalSectionID = null;
				objPMFacade = new PMFacadeClass(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);

				// The process definition XML comes back in the out value; an error string from
				// this call is returned unchanged at the end.
				strOutputXML = objPMFacade.GetProcessDefinitionByID(str_PackageDefID, str_ProcessDefID, out strProcessDef);

				if (string.IsNullOrEmpty(strOutputXML) && !string.IsNullOrEmpty(strProcessDef))
				{
                    xmldoc = new XPathDocument(new StringReader(strProcessDef));
                    // The fixed path is optional; without it the final path is built from variable
                    // segments alone.
                    if (xmldoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS/TARGETVAULT/FIXEDPATH/SECTIONPATH") != null)
                    {
                        str_FixedSectionPath = xmldoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS/TARGETVAULT/FIXEDPATH/SECTIONPATH").Value;
                        // A SECTIONPATH node that is present but empty is reported as an
                        // unselected fixed path.
                        if (String.IsNullOrEmpty(str_FixedSectionPath))
                        {
                            return ALSolutionCommon.PrepareErrorXML(Welbeza.Localization.GetString("ALErrorResource", this.TenantName, "ERR_MWB_Facade_FixedSectionPathNotSelected"));
                        }

                        // The cabinet (vault) name is the text before the first " > ", so
                        // "Marketing > Assets > Images" gives "Marketing". IndexOf must be above
                        // zero, so a path starting with " > " falls to the else branch and the
                        // whole trimmed string is checked as the vault name.
                        if (str_FixedSectionPath.IndexOf(" > ") > 0)
                        {
                            strCabinetName = str_FixedSectionPath.Substring(0, str_FixedSectionPath.IndexOf(" > "));
                        }
                        else
                        {
                            strCabinetName = str_FixedSectionPath.Trim();
                        }

                        // The vault check runs before any section is created, so a missing vault
                        // creates nothing.
                        if (!objPMFacade.IsVaultPresent(strCabinetName))
                        {
                            return ALSolutionCommon.PrepareErrorXML(Welbeza.Localization.GetString("ALErrorResource", this.TenantName, "ERR_MWB_Facade_TargetVaultNotPresent"));
                        }

                        // The display separator becomes a backslash: "Marketing > Assets" turns
                        // into "Marketing\Assets". The final path starts as the fixed path so
                        // callers receive it even when no variable segment applies.
                        str_FixedSectionPath = str_FixedSectionPath.Replace(" > ", @"\");
                        str_FinalSectionPath = str_FixedSectionPath;
                    }

                    // The section ID is read independently of the path, so either one may be set
                    // without the other.
                    if (xmldoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS/TARGETVAULT/FIXEDPATH/SECTIONID") != null)
                    {
                        str_FixedSectionID = xmldoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS/TARGETVAULT/FIXEDPATH/SECTIONID").Value;
                        str_FinalSectionID = str_FixedSectionID;
                    }

                    objNodeIter = xmldoc.CreateNavigator().Select("WORKFLOWPROCESS/TARGETVAULT/VARIABLEPATH/SECTIONPATH/SECTION");
                    if (objNodeIter.Count > 0)
                    {
                        // Without a fixed path, strFinalSectionPath stays null, and string
                        // concatenation treats null as empty, so the path begins with the first
                        // variable segment.
                        if (!string.IsNullOrEmpty(str_FixedSectionPath))
                        {
                            strFinalSectionPath = str_FixedSectionPath + @"\";
                        }
                        // The deliverable definition returned here is parsed as XML, and each
                        // NAVIGATIONPATH below is evaluated against its WORKFLOWPROCESS node.
                        strDeliverableDef = getDeliverable(str_PackageDefID, str_ProcessDefID, str_DeliverableID);

                        if (!string.IsNullOrEmpty(strDeliverableDef))
                        {
                            // read the deliverable definition into XpathNavigators
                            deliverableDoc = new XPathDocument(new StringReader(strDeliverableDef));
                            deliverableNav = deliverableDoc.CreateNavigator().SelectSingleNode(@"WORKFLOWPROCESS");

                            while (objNodeIter.MoveNext())
                            {
                                // Each SECTION is expected to carry a NAVIGATIONPATH child; one
                                // without it makes this line throw NullReferenceException.
                                strNode = objNodeIter.Current.SelectSingleNode("NAVIGATIONPATH").Value;
                                if (!string.IsNullOrEmpty(strNode))
                                {
                                    // Segments whose XPath selects nothing or an empty value are
                                    // skipped, so no empty folder is added. With fixed path
                                    // "Marketing\Assets" and segment values "Spring" and "", the
                                    // path becomes "Marketing\Assets\Spring\".
                                    fixedNav = deliverableNav.SelectSingleNode(strNode);
                                    if (fixedNav != null && !string.IsNullOrEmpty(fixedNav.Value))
                                    {
                                        strFinalSectionPath = strFinalSectionPath + fixedNav.Value + @"\";
                                    }
                                }
                            }
                            // This drops the trailing backslash. If no segment was added at all,
                            // strFinalSectionPath is null and no section is created.
                            if (!string.IsNullOrEmpty(strFinalSectionPath))
                            {
                            // When a fixed path exists but every segment was skipped, this still
                            // runs: "Marketing\Assets\" trims back to "Marketing\Assets" and
                            // CreateSectionOnPath is called for the fixed path itself.
                            strFinalSectionPath = strFinalSectionPath.Remove(strFinalSectionPath.LastIndexOf(@"\"));

                            // On a creation error, the out values keep the fixed path and ID and
                            // the error XML is returned.
                            strOutputXML = objPMFacade.CreateSectionOnPath(strFinalSectionPath, out ulSectionID);
                            if (string.IsNullOrEmpty(strOutputXML))
                            {
                                // The section ID from CreateSectionOnPath replaces the fixed
                                // section ID only on success.
                                str_FinalSectionPath = strFinalSectionPath;
                                str_FinalSectionID = ulSectionID.ToString();
                            }
                            }
                        }
                    }
				}

				// Null when the definition load and any section creation succeeded, else the error
				// XML from the failing call.
				return strOutputXML;
			}
			catch(Exception err)
			{
				throw err;
			}
		}

		/// <summary>
		/// Forwards a task copy to the marketing workbench web service. The service URL is looked
		/// up on every call; when it is missing, a localized error XML is returned and NewTaskID
		/// stays empty. Otherwise the service's output XML and new task ID are passed through.
		/// </summary>
		public string CopyTask(string TaskID, string DeliverableID, string AssociationXML, string InputXML, bool CopyAttachments, out string NewTaskID)
		{
			string strWSURL = null; 
			string strOutputXML= null;

			try
			{
				// The out value must be assigned before any return; it stays empty unless the
				// service call sets it.
				NewTaskID = string.Empty;	
				strWSURL = base.GetWebServiceURL("ALMarketingWorkBenchWS");

				if (!string.IsNullOrEmpty(strWSURL))
				{
                    // The proxy is a shared instance field; CopyTask, CopyDeliverable and
                    // RaiseEvent each set its Url just before calling it.
                    this.ALMktWorkbenchWSObj.Url = strWSURL;

                    strOutputXML = this.ALMktWorkbenchWSObj.CopyTask(TaskID, DeliverableID, AssociationXML, InputXML, CopyAttachments, out NewTaskID);
				}
                else
                    strOutputXML = ALSolutionCommon.PrepareErrorXML(Welbeza.Localization.GetString("ALErrorResource", this.TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));

				return strOutputXML;
			}
			catch(Exception err)
			{
                throw err;
			}
		}

        /// <summary>
        /// Gets the list of additional facets associated to Process &amp; Activity types
        /// where additional facets are the list of facets that are linked to package/process/activity
        /// </summary>
        /// <param name="PackageDefinitionID">string; Package definition ID</param>
        /// <param name="ProcessDefinitionID">string; Process definition ID</param>
        /// <param name="ProcessFacetList">string; OUT; list of facets linked to Process like 'FACETTYPENAME~$~RELATIONSHIPPRIMARYKEY~#~MARKETINGTEMPLATE~0000000081|CAMPAIGN~4611687066776026538'</param>
        /// <param name="ActivityFacetList">string; OUT; list of facets linked to Activity like 'FACETTYPENAME~$~RELATIONSHIPPRIMARYKEY~#~MARKETINGTEMPLATE~0000000081|CAMPAIGN~4611687066776026538'</param>
        /// <returns>string; error XML</returns>
        public string GetAssociatedAdditionaFacets(string PackageDefinitionID,
            string ProcessDefinitionID, out string ProcessFacetList, out string ActivityFacetList)
        {
            PMFacadeClass objPMFacade = null;
            string strActivityList = null;
            string strOutputXML = null;
            string strInputXML = null;
            string strFacetFields = null;
            string strRelationship = null;
            string strActFacetID = null;
            string strFacetTypeName = null;
            string strRelationshipID = null;
            XPathNavigator primKeyNode= null;
            StringBuilder strBld=null;
            StringBuilder strRelshipBld = null;
            StringReader stringReader = null;
            XPathDocument xmldoc = null;
            XPathDocument xmlRelshipDoc = null;
            XPathNavigator xmlNav = null;
            XPathNavigator processNav = null;
            XPathNavigator checkNode = null;
            XPathNavigator nodeTemp = null;
            XPathNavigator nodeTemp2 = null;
            XPathNodeIterator objNodeIter = null;
            XPathNodeIterator nodes = null;
            string strRelationshipTypeName = null;
            string strRelationshipPrimKey = null;

            try
            {
                // The out lists start as null, which is what callers get back when the definition
                // cannot be loaded with an error other than the not-found case handled below.
                objPMFacade = new PMFacadeClass(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                ProcessFacetList = null;
                ActivityFacetList = null;
                // The process definition XML comes back in the out value strActivityList.
                strOutputXML = objPMFacade.GetProcessDefinitionByID(PackageDefinitionID, ProcessDefinitionID, out strActivityList);

                if (string.IsNullOrEmpty(strOutputXML) && !string.IsNullOrEmpty(strActivityList))
                {
                    stringReader = new StringReader(strActivityList);
                    xmldoc = new XPathDocument(stringReader);

                    processNav = xmldoc.CreateNavigator();
                    strRelshipBld = new StringBuilder();
                    strBld = new StringBuilder();
                    // get the additional facets associated with process
                    checkNode = processNav.SelectSingleNode("WORKFLOWPROCESS/PROCESS_RELATEDFACETS");

                    if (checkNode != null)
                    {
                        // Each FACET under PROCESS_RELATEDFACETS is expected to hold FACETTYPEID,
                        // FACETTYPENAME and RELATIONSHIPNAME children; a missing one throws on its
                        // Value read.
                        objNodeIter = checkNode.Select(@"FACET");
                        if (objNodeIter.Count > 0)
                        {
                            while (objNodeIter.MoveNext())
                            {
                                nodeTemp = objNodeIter.Current;
                                strActFacetID = nodeTemp.SelectSingleNode("FACETTYPEID").Value;
                                strFacetTypeName = nodeTemp.SelectSingleNode("FACETTYPENAME").Value;
                                strRelationship = nodeTemp.SelectSingleNode("RELATIONSHIPNAME").Value;
                                // The builder is cleared for each facet so only that facet's
                                // request text is kept.
                                strBld.Remove(0, strBld.Length);
                                strBld.AppendFormat
                                    (@"<INPUTXML>
                                                            <TRANSACTION>False</TRANSACTION>
                                                            <OPERATION>
                                                                <OBJECTNAME>RELATION</OBJECTNAME>
                                                                <METHOD>READTYPEHIERARCHY</METHOD>
                                                                <PARAM Name='OBJECTTYPE'>FACET</PARAM>
                                                                <PARAM Name='TYPENAME'>{0}</PARAM>
                                                                <PARAM Name='HIERARCHYLEVEL'>FACET</PARAM>
                                                            </OPERATION>
                                                        </INPUTXML>", strFacetTypeName);
                                strInputXML = strBld.ToString();
                                // A facet whose type lookup fails or returns no fields adds
                                // nothing to the list. The method returns whatever the last
                                // GetFacetTypeFields call left in strOutputXML, so an error from
                                // the last lookup is returned even when earlier ones succeeded.
                                strOutputXML = objPMFacade.GetFacetTypeFields(strActFacetID, out strFacetFields);
                                if (string.IsNullOrEmpty(strOutputXML) && !string.IsNullOrEmpty(strFacetFields))
                                {
                                    stringReader = new StringReader(strFacetFields);
                                    xmlRelshipDoc = new XPathDocument(stringReader);
                                    xmlNav = xmlRelshipDoc.CreateNavigator();
                                    // The facet type fields XML must have TYPE/PRIMARYKEY; its
                                    // value becomes the relationship's key.
                                    primKeyNode = xmlNav.SelectSingleNode("TYPE/PRIMARYKEY");
                                    strRelationshipID = primKeyNode.Value;
                                    // Entries have the form "RELATIONSHIPNAME$PRIMARYKEY",
                                    // separated by ";" and each followed by its related types as
                                    // "*NAME$KEY". Facet CAMPAIGNREL with key 101 and related type
                                    // AUDIENCE with key 202 gives "CAMPAIGNREL$101*AUDIENCE$202";
                                    // a second facet adds ";REGIONREL$303".
                                    if (strRelshipBld.Length > 0)
                                        strRelshipBld.AppendFormat(";{0}${1}", strRelationship, strRelationshipID);
                                    else
                                        strRelshipBld.AppendFormat("{0}${1}", strRelationship, strRelationshipID);

                                    // Related types take their name from the RelationshipName
                                    // attribute and their key from a PRIMARYKEY child.
                                    nodes = xmlRelshipDoc.CreateNavigator().Select(@"TYPE/RELATEDFACETTYPECOLLECTION/TYPE");
                                    while (nodes.MoveNext())
                                    {
                                        nodeTemp2 = nodes.Current;
                                        strRelationshipTypeName = nodeTemp2.GetAttribute("RelationshipName", "");
                                        strRelationshipPrimKey = nodeTemp2.SelectSingleNode("PRIMARYKEY").Value;
                                        strRelshipBld.AppendFormat("*{0}${1}", strRelationshipTypeName, strRelationshipPrimKey);
                                    }
                                }
                            }
                        }
                    }
                    
                    // ProcessFacetList receives the process part before the builder is cleared, so
                    // the activity part below is built separately.
                    if (strRelshipBld != null)
                    {
                        ProcessFacetList = strRelshipBld.ToString();
                    }
                    
                    strRelshipBld.Remove(0, strRelshipBld.Length);
                    // get the additional facets associated with activities
                    objNodeIter = processNav.Select(@"WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/ACTIVITY_RELATEDFACETS/FACET");

                    // Facets of every activity in the process are gathered into one list.
                    while (objNodeIter.MoveNext())
                    {
                        nodeTemp = objNodeIter.Current;
                        strActFacetID = nodeTemp.SelectSingleNode("FACETTYPEID").Value;
                        strFacetTypeName = nodeTemp.SelectSingleNode("FACETTYPENAME").Value;
                        strRelationship = nodeTemp.SelectSingleNode("RELATIONSHIPNAME").Value;
                        strBld.Remove(0, strBld.Length);
                        strBld.AppendFormat
                            (@"<INPUTXML>
                                                    <TRANSACTION>False</TRANSACTION>
                                                    <OPERATION>
                                                        <OBJECTNAME>RELATION</OBJECTNAME>
                                                        <METHOD>READTYPEHIERARCHY</METHOD>
                                                        <PARAM Name='OBJECTTYPE'>FACET</PARAM>
                                                        <PARAM Name='TYPENAME'>{0}</PARAM>
                                                        <PARAM Name='HIERARCHYLEVEL'>FACET</PARAM>
                                                    </OPERATION>
                                                </INPUTXML>", strFacetTypeName);
                        strInputXML = strBld.ToString();
                        
                        strOutputXML = objPMFacade.GetFacetTypeFields(strActFacetID, out strFacetFields);

                        if (string.IsNullOrEmpty(strOutputXML) && !string.IsNullOrEmpty(strFacetFields))
                        {
                            stringReader = new StringReader(strFacetFields);
                            xmlRelshipDoc = new XPathDocument(stringReader);
                            xmlNav = xmlRelshipDoc.CreateNavigator();
                            primKeyNode = xmlNav.SelectSingleNode("TYPE/PRIMARYKEY");
                            strRelationshipID = primKeyNode.Value;
                            // Contains is a plain substring test on the whole builder text,
                            // related-type names included, so a relationship whose name appears
                            // anywhere in it, even inside a longer name, is treated as present and
                            // not added again.
                            if (strRelshipBld.Length>0 && !strRelshipBld.ToString().Contains(strRelationship))
                                strRelshipBld.AppendFormat(";{0}${1}", strRelationship, strRelationshipID);
                            else if (!strRelshipBld.ToString().Contains(strRelationship))
                                strRelshipBld.AppendFormat("{0}${1}", strRelationship, strRelationshipID);

                            // The related types are appended even when the relationship itself was
                            // skipped as already present.
                            nodes = xmlRelshipDoc.CreateNavigator().Select(@"TYPE/RELATEDFACETTYPECOLLECTION/TYPE");
                            while (nodes.MoveNext())
                            {
                                nodeTemp2 = nodes.Current;
                                strRelationshipTypeName = nodeTemp2.GetAttribute("RelationshipName", "");
                                strRelationshipPrimKey = nodeTemp2.SelectSingleNode("PRIMARYKEY").Value;
                                strRelshipBld.AppendFormat("*{0}${1}", strRelationshipTypeName, strRelationshipPrimKey);
                            }
                        }
                    }
                    
                    if (strRelshipBld != null)
                    {
                        ActivityFacetList = strRelshipBld.ToString();
                    }
                }
                else
                {
                    // Reached when the definition load failed or returned no definition. The
                    // "process not found" message is turned into success with two empty lists; any
                    // other error is returned with both lists left null.
                    if (strOutputXML.Contains("Process node with the given process id not found"))
                    {
                        strOutputXML = null;
                        ActivityFacetList = string.Empty;
                        ProcessFacetList = string.Empty;
                    }
                }
                // Null on success, or the last error XML from the definition load or a facet type
                // lookup.
                return strOutputXML;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// converts the FacetList passed in arguments to Relation xml
        /// </summary>
        /// <param name="FacetList">string; List of facets from  GetAssociatedAdditionaFacets method</param>
        /// <returns>returns the Relation XML</returns>
        public string getRelationshipXMLfromFacetList(string FacetList)
        {
           string[] arrRelPrimKey=null;
            string[] arrSplit=null;
            string[] arrRowSplit=null;
            int iRow=0;
            int iRowCount=0;
            string strRow = null;
            string strRelationship = null;
            string strRelationshipName = null;
            StringBuilder strBld=null;

            try
            {
                strBld = new StringBuilder(100);
                // A null or empty list gives an empty string.
                if (!string.IsNullOrEmpty(FacetList))
                {
                    // Each ";"-separated row becomes one top-level relation element.
                    arrRowSplit = FacetList.Split(';');
                    iRowCount = arrRowSplit.Length;
                    for (iRow = 0; iRow < iRowCount; iRow++)
                    {
                        strRow = arrRowSplit[iRow];
                        // A row with "*" nests: its first part opens an element and the later
                        // parts become self-closing children. "CAMPAIGNREL$101*AUDIENCE$202" gives
                        // "<CAMPAIGNREL Type='RELATION' PrimaryKey='101' ...><AUDIENCE
                        // Type='RELATION' PrimaryKey='202' .../></CAMPAIGNREL>".
                        if (strRow.Contains("*"))
                        {
                            arrSplit = strRow.Split('*');
                            int iCount = arrSplit.Length;
                            for (int i = 0; i < iCount; i++)
                            {
                                strRelationship = arrSplit[i];
                                // Each part must contain "$", otherwise arrRelPrimKey[1] throws
                                // IndexOutOfRangeException. The name is written as an element name
                                // without escaping, so it must already be a valid XML name.
                                arrRelPrimKey = strRelationship.Split('$');
                                if (i == 0)  // first relationship (declaring operation as create)
                                {
                                    strBld.AppendFormat("<{0} Type='RELATION' PrimaryKey='{1}' Operation='Create' IsFacet='True' FileRequired='Yes'>",
                                        arrRelPrimKey[0], arrRelPrimKey[1]);
                                    strRelationshipName = arrRelPrimKey[0];
                                }
                                else
                                {
                                    strBld.AppendFormat("<{0} Type='RELATION' PrimaryKey='{1}' Operation='Create' IsFacet='True' FileRequired='Yes'/>",
                                        arrRelPrimKey[0], arrRelPrimKey[1]);
                                }
                            }//end for

                            // The closing tag uses the name captured from the row's first part.
                            if (!string.IsNullOrEmpty(strRelationshipName))
                            {
                                strBld.Append("</" + strRelationshipName + ">"); // close the outer most parent tag
                            }

                        }//end if for multiple row condition satisifed
                        else
                        {   // not multiple relationship
                            // A row without "*" becomes one self-closing element: "REGIONREL$303"
                            // gives "<REGIONREL Type='RELATION' PrimaryKey='303' .../>".
                            strRelationship = strRow;
                            arrRelPrimKey = strRelationship.Split('$');
                            strBld.AppendFormat("<{0} Type='RELATION' PrimaryKey='{1}' Operation='Create' IsFacet='True' FileRequired='Yes'/>",
                                arrRelPrimKey[0], arrRelPrimKey[1]);
                        }
                    }//end for row loop
                }//end if for empty check

                // The result is a sequence of sibling elements with no wrapping root element.
                return strBld.ToString();
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// this method will get the restricted groups from process defition XML
        /// </summary>
        /// <param name="str_ProcessDefXML">string; XML</param>
        /// <param name="str_GroupXml">string; OUT; XML of format as groups in adcms</param>
        public void GetRestrictedGroups(string str_ProcessDefXML, out string str_GroupXml)
        {
            XPathDocument xmldoc = null;
            XPathNavigator xmlNav = null;
            XPathNavigator subNav = null;
            string strContent = null;
            StringBuilder strbld = null;
            string[] arrSplit = null;
            string[] seperator = new string[] {@","};

            try
            {
                // A null definition string makes the StringReader constructor throw
                // ArgumentNullException.
                xmldoc = new XPathDocument(new StringReader(str_ProcessDefXML));
                str_GroupXml = null;
                xmlNav = xmldoc.CreateNavigator();
                if(xmlNav != null)
                    subNav = xmlNav.SelectSingleNode("WORKFLOWPROCESS/USERSGROUPS/RESTRICTEDGROUPSFORPROCESS/GROUPS");

                if (subNav != null)
                {
                    // The GROUPS content is read as comma-separated group IDs and each becomes a
                    // GROUPID element: "12,,34" gives
                    // "<GROUPID>12</GROUPID><GROUPID>34</GROUPID>". Empty entries are dropped, but
                    // spaces around IDs are kept.
                    strContent = subNav.InnerXml;
                    if (!string.IsNullOrEmpty(strContent))
                    {
                        strbld = new StringBuilder(50);
                        arrSplit = strContent.Split(seperator, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < arrSplit.Length; i++)
                        {
                            strbld.Append(@"<GROUPID>" + arrSplit[i].ToString() + @"</GROUPID>");
                        }
                        // The out value stays null when the GROUPS node is missing or empty.
                        str_GroupXml = strbld.ToString();
                    }
                }
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Forwards a deliverable copy to the marketing workbench web service in the same way as
        /// CopyTask. The new deliverable, package definition and process definition IDs stay null
        /// when the service URL is missing, and otherwise hold whatever the service returns.
        /// </summary>
        public string CopyDeliverable(string DeliverableID, string ProjectID, bool SetBaselineForDeliverable, out string NewDeliverableID, out string PackageDefID, out string ProcessDefID)
        {
            string strWSURL = null;
            string strOutputXML = null;

            try
            {
                NewDeliverableID = null;
                PackageDefID = null;
                ProcessDefID = null;
                strWSURL = base.GetWebServiceURL("ALMarketingWorkBenchWS");

                if (!string.IsNullOrEmpty(strWSURL))
                {
                    this.ALMktWorkbenchWSObj.Url = strWSURL;

                    strOutputXML = this.ALMktWorkbenchWSObj.CopyDeliverable(DeliverableID, ProjectID, SetBaselineForDeliverable, out NewDeliverableID, out PackageDefID, out ProcessDefID);
                }
                else
                    strOutputXML = ALSolutionCommon.PrepareErrorXML(Welbeza.Localization.GetString("ALErrorResource", this.TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));

                return strOutputXML;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Passes an event, action and extra information to the marketing workbench web service and
        /// returns its output XML, or a localized error XML when the service URL is missing.
        /// </summary>
        public string RaiseEvent(string Event, string Action, string ExtraInformation)
        {
            string strWSURL = null;
            string strOutputXML = null;

            try
            {
                strWSURL = base.GetWebServiceURL("ALMarketingWorkBenchWS");

                if (!string.IsNullOrEmpty(strWSURL))
                {
                    this.ALMktWorkbenchWSObj.Url = strWSURL;

                    strOutputXML = this.ALMktWorkbenchWSObj.RaiseEvent(Event, Action, ExtraInformation);
                }
                else
                    strOutputXML = ALSolutionCommon.PrepareErrorXML(Welbeza.Localization.GetString("ALErrorResource", this.TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));

                return strOutputXML;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        #region ActivityPredecessors

        /// <summary>
        /// Add Predecessors
        /// </summary>
        /// <param name="str_PredecessorInputFile">str_PredecessorInputFile</param>
        /// <param name="str_PredecessorOutputFile">str_PredecessorOutputFile</param>
        /// <param name="str_DisplayPredecessorFile">str_DisplayPredecessorFile</param>
        /// <param name="str_ChangeActivityLock">str_ChangeActivityLock</param>
        /// <param name="str_TaskID">str_TaskID</param>
        /// <param name="str_DeliverableID">str_DeliverableID</param>
        /// <param name="str_PredecessorListName">str_PredecessorListName</param>
        /// <param name="b_IsTaskPredecessor">b_IsTaskPredecessor</param>
        /// <param name="str_InputFileModified">str_InputFileModified</param>
        /// <param name="str_PredecessorListInputXml">str_PredecessorListInputXml</param>
        public string AddPredecessors(string str_PredecessorInputFile, string str_PredecessorOutputFile, string str_DisplayPredecessorFile,
            string str_ChangeActivityLock, string str_TaskID, string str_DeliverableID, string str_PredecessorListName,
            bool b_IsTaskPredecessor, out string str_InputFileModified, out string str_PredecessorListInputXml)
        {
            string strOutputXML = null;
            string strPredecessors = null;
            string strActivityDefID = null;
            string strConfigXML = null;

            string strActivityID = null;
            string strActInfoID = null;
            StringBuilder strkey = null;
            StringBuilder strbldDispPredInputXml = null;
            StringBuilder strbldPredecessorInputXml = null;
            StringBuilder strbldPredecessorOutputXml = null;
            StringBuilder strbldLockXml = null;

            XmlDocument xmlInputDoc = null;
            XmlDocument xmlChildDoc = null;
            XmlDocument xmlOutputDoc = null;
            XmlNode xmlRoot = null;
            XmlNode xmlTransitions = null;
            XmlNode xmlActNode = null;
            ListFacade objListfacade = null;

            try
            {
                str_InputFileModified = null;
                str_PredecessorListInputXml = null;
                strkey = new StringBuilder(150);
                strbldDispPredInputXml = new StringBuilder(150);
                strbldPredecessorOutputXml = new StringBuilder(150);

                // All three file names are resolved under the session's temp folder;
                // GetTempFilePath throws ArgumentException for a name that resolves outside it.
                strkey.Append(GetTempFilePath(ALSolutionCommon.GetTempPath(this.SessionID), str_DisplayPredecessorFile));
                strbldDispPredInputXml.Append(GetTempFilePath(ALSolutionCommon.GetTempPath(this.SessionID), str_PredecessorInputFile));
                strbldPredecessorOutputXml.Append(GetTempFilePath(ALSolutionCommon.GetTempPath(this.SessionID), str_PredecessorOutputFile));

                xmlInputDoc = new XmlDocument();
                // Both files must already exist; Load throws if either is missing or not
                // well-formed.
                xmlInputDoc.Load(strbldDispPredInputXml.ToString());

                xmlOutputDoc = new XmlDocument();
                xmlOutputDoc.Load(strbldPredecessorOutputXml.ToString());

                xmlRoot = xmlInputDoc.SelectSingleNode("WORKFLOWPROCESS");
                xmlTransitions = xmlRoot.SelectSingleNode("PROCESS_TRANSITION");
                // The input file's transitions are replaced wholesale by the output file's, whose
                // root element must be PROCESS_TRANSITION.
                xmlTransitions.InnerXml = xmlOutputDoc.SelectSingleNode("PROCESS_TRANSITION").InnerXml;

                // Marked nodes are copied into a list first so the removals below do not change
                // the collection being enumerated.
                List<XmlNode> lstMarkedNodes = new List<XmlNode>();
                foreach (XmlNode objMarkedNode in xmlTransitions.SelectNodes("TRANSITION[@Operation='Deleted' or @Operation='New']"))
                    lstMarkedNodes.Add(objMarkedNode);
                foreach (XmlNode objNode in lstMarkedNodes)
                {
                    // Transitions marked Deleted are removed and those marked New lose all their
                    // attributes, so the saved input file holds plain transitions. The output
                    // document keeps its markers and is what updatePredecessors receives.
                    if (objNode.Attributes.GetNamedItem("Operation").InnerText.ToUpper() == "DELETED")
                    {
                        XmlNode parent = objNode.ParentNode;
                        parent.RemoveChild(objNode);
                    }
                    else if (objNode.Attributes.GetNamedItem("Operation").InnerText.ToUpper() == "NEW")
                    {
                        objNode.Attributes.RemoveAll();
                    }
                }

                // Finds the activity whose subflow process ID equals the task ID; if none matches,
                // xmlActNode is null and the next line throws NullReferenceException.
                xmlActNode = xmlRoot.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID/text() = " + ToXPathLiteral(str_TaskID) + "]");
                
                strActivityID = xmlActNode.SelectSingleNode("ACTIVITYID").InnerText;
                strActInfoID = xmlActNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").InnerText;
                strbldLockXml = new StringBuilder(200);
                // The lock XML, which sets STARTDATELOCKED to 0 for this activity's information
                // record, is built only when a lock change is requested; otherwise an empty string
                // is passed on.
                if (!string.IsNullOrEmpty(str_ChangeActivityLock))
                {
                    strbldLockXml.Append(@"<ACTIVITY MODIFIED='TRUE'>
					                                    <ACTIVITYID>" + strActivityID + @"</ACTIVITYID>
					                                    <ACTIVITY_INFORMATION TYPE='RELATION'>
						                                    <ACTIVITYINFORMATION MODIFIED='TRUE'>
						                                        <ACTIVITYINFORMATIONID>" + strActInfoID + @"</ACTIVITYINFORMATIONID>
						                                        <STARTDATELOCKED>0</STARTDATELOCKED>
						                                    </ACTIVITYINFORMATION>
					                                    </ACTIVITY_INFORMATION>
					                            </ACTIVITY>");
                }

                // Calling function to update inputFile
                strOutputXML = updatePredecessors(b_IsTaskPredecessor, str_DeliverableID, xmlRoot,
                    xmlOutputDoc.SelectSingleNode("PROCESS_TRANSITION"), strbldLockXml.ToString(),
                    out strActivityDefID, out str_InputFileModified);

                // Only a successful update saves the input file, rebuilds the predecessor list and
                // refreshes the display file; on error the files are left as they were, apart from
                // the output file deleted below.
                if (string.IsNullOrEmpty(strOutputXML))
                {
                    xmlInputDoc.Save(strbldDispPredInputXml.ToString());

                    objListfacade = new ListFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                    // The predecessors of this activity are read from the updated in-memory root
                    // and wrapped in SEARCHOUTPUTXML as list input.
                    strPredecessors = getPredecessors(xmlRoot.CreateNavigator(), strActivityID);

                    if (string.IsNullOrEmpty(strPredecessors))
                    {
                        // No predecessors, no list configuration or an empty prepared list each
                        // give a header-only list.
                        objListfacade.ReturnHeaderForEmptyList(base.SolutionName, null, str_PredecessorListName, ref str_PredecessorListInputXml);
                    }
                    else
                    {
                        strbldPredecessorInputXml = new StringBuilder(1000);
                        strbldPredecessorInputXml.Append("<SEARCHOUTPUTXML>" + strPredecessors + "</SEARCHOUTPUTXML>");
                        strConfigXML = objListfacade.GetConfigurationXML(base.SolutionName, null, str_PredecessorListName);

                        if (!string.IsNullOrEmpty(strConfigXML))
                        {
                            objListfacade.PrepareListXml(strConfigXML, strbldPredecessorInputXml.ToString(), out str_PredecessorListInputXml);
                            if (!string.IsNullOrEmpty(str_PredecessorListInputXml))
                            {
                                // The DUEDATE column adjustment is applied only when
                                // PrepareListXml produced a non-empty list.
                                InsertPercentCompleteClass("DUEDATE", ref str_PredecessorListInputXml);
                            }
                            else
                            {
                                objListfacade.ReturnHeaderForEmptyList(base.SolutionName, null, str_PredecessorListName, ref str_PredecessorListInputXml);
                            }
                        }
                        else
                        {
                            objListfacade.ReturnHeaderForEmptyList(base.SolutionName, null, str_PredecessorListName, ref str_PredecessorListInputXml);
                        }
                    }

                    // The display file must already exist with a WORKFLOWPROCESS root; its content
                    // is replaced by the updated process content.
                    xmlChildDoc = new XmlDocument();
                    xmlChildDoc.Load(strkey.ToString());
                    xmlChildDoc.SelectSingleNode("WORKFLOWPROCESS").InnerXml = xmlRoot.InnerXml;
                    xmlChildDoc.Save(strkey.ToString());
                }

                // The output file is removed whether or not the update succeeded, but not when an
                // exception is thrown earlier.
                if (File.Exists(strbldPredecessorOutputXml.ToString()))
                {
                    File.Delete(strbldPredecessorOutputXml.ToString());
                }

                // Null or empty on success, otherwise the error XML from updatePredecessors.
                return strOutputXML;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Removes the selected predecessor links of the task's activity. Each chosen transition is
        /// copied into an in-memory PROCESS_TRANSITION marked Operation='Deleted' and
        /// PredecessorDeleted='True' and removed from the input document; that marker document is
        /// passed to updatePredecessors. On success the input file is saved, the predecessor list
        /// rebuilt and the display file refreshed as in AddPredecessors; no output file is
        /// involved.
        /// </summary>
        public string DeletePredecessors(string str_PredecessorInputFile, string str_DisplayPredecessorFile,
            string str_SelectedPredecessors, string str_TaskID, string str_DeliverableID, string str_PredecessorListName,
            bool b_IsTaskPredecessor, out string str_PredecessorListInputXml)
        {
            string strOutputXML = null;
            string strActivityID = null;
            string strActivityDefID = null;
            string strPredecessors = null;
            string strConfigXml = null;

            StringBuilder strbldXml = null;
            StringBuilder strbldInputXml = null;
            StringBuilder strbldPredecessorInputXml = null;
            StringBuilder strPredkey = null;

            XmlDocument xmlPredDoc = null;
            XmlDocument xmlChildDoc = null;
            XmlDocument xmlOutputDoc = null;
            XmlNode xmlRoot = null;
            XmlNode xmlTransitions = null;
            XmlNode xmlNode = null;
            XmlNode xmlActNode = null;
            ListFacade objListfacade = null;
            string str_InputFileModified = null;

            try
            {
                str_PredecessorListInputXml = null;
                strPredkey = new StringBuilder(150);
                strbldInputXml = new StringBuilder(150);
                strbldPredecessorInputXml = new StringBuilder(500);

                strPredkey.Append(GetTempFilePath(ALSolutionCommon.GetTempPath(this.SessionID), str_DisplayPredecessorFile));
                strbldInputXml.Append(GetTempFilePath(ALSolutionCommon.GetTempPath(this.SessionID), str_PredecessorInputFile));

                xmlPredDoc = new XmlDocument();
                xmlPredDoc.Load(strbldInputXml.ToString());

                xmlRoot = xmlPredDoc.SelectSingleNode("WORKFLOWPROCESS");
                xmlTransitions = xmlRoot.SelectSingleNode("PROCESS_TRANSITION");
                // As in AddPredecessors, a task ID with no matching subflow activity leaves
                // xmlActNode null and the next line throws.
                xmlActNode = xmlRoot.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID/text() = " + ToXPathLiteral(str_TaskID) + "]");

                strActivityID = xmlActNode.SelectSingleNode("ACTIVITYID").InnerText;

                // Prepared output xml to add DeletePredecessorFlag
                strbldPredecessorInputXml.Append("<PROCESS_TRANSITION>");
                string strPredActivityID;
                // The selection is a comma-separated list of predecessor activity IDs; each must
                // match an existing transition into this activity, or xmlNode is null and the loop
                // throws.
                string[] arrSelectedPredecessors = str_SelectedPredecessors.Split(new char[] { ',' });

                for (int i = 0; i < arrSelectedPredecessors.Length; i++)
                {
                    strPredActivityID = arrSelectedPredecessors[i];
                    // Matches the transition from the selected predecessor to this activity. With
                    // selection "A1,A2" and activity "T9", two marked TRANSITION elements are
                    // built and both links are removed.
                    xmlNode = xmlTransitions.SelectSingleNode("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID/text() = " + ToXPathLiteral(strPredActivityID) +
                        " and TOACTIVITY/ACTIVITY/ACTIVITYID/text() = " + ToXPathLiteral(strActivityID) + "]");

                    // The transition's content is copied into the marker element before the node
                    // is removed from the input document.
                    strbldPredecessorInputXml.Append("<TRANSITION Operation='Deleted' PredecessorDeleted='True'>" + xmlNode.InnerXml);
                    strbldPredecessorInputXml.Append("</TRANSITION>");
                    xmlTransitions.RemoveChild(xmlNode);
                }

                strbldPredecessorInputXml.Append("</PROCESS_TRANSITION>");
                xmlOutputDoc = new XmlDocument();
                // The marker document's root, PROCESS_TRANSITION, plays the part that the output
                // file's root plays in AddPredecessors.
                xmlOutputDoc.LoadXml(strbldPredecessorInputXml.ToString());

                // Calling function to update inputFile
                strOutputXML = updatePredecessors(b_IsTaskPredecessor, str_DeliverableID, xmlRoot,
                    xmlOutputDoc.DocumentElement, null, out strActivityDefID, out str_InputFileModified);

                // The modified-input value from updatePredecessors is not returned by this method.
                if (string.IsNullOrEmpty(strOutputXML))
                {
                    xmlPredDoc.Save(strbldInputXml.ToString());

                    objListfacade = new ListFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                    strPredecessors = getPredecessors(xmlRoot.CreateNavigator(), strActivityID);


                    if (string.IsNullOrEmpty(strPredecessors))
                    {
                        objListfacade.ReturnHeaderForEmptyList(base.SolutionName, null, str_PredecessorListName, ref str_PredecessorListInputXml);
                    }
                    else
                    {

                        strbldXml = new StringBuilder(1000);
                        strbldXml.Append("<SEARCHOUTPUTXML>" + strPredecessors + "</SEARCHOUTPUTXML>");
                        strConfigXml = objListfacade.GetConfigurationXML(base.SolutionName, null, str_PredecessorListName);

                        if (!string.IsNullOrEmpty(strConfigXml))
                        {
                            objListfacade.PrepareListXml(strConfigXml, strbldXml.ToString(), out str_PredecessorListInputXml);
                            if (!string.IsNullOrEmpty(str_PredecessorListInputXml))
                            {
                                InsertPercentCompleteClass("DUEDATE", ref str_PredecessorListInputXml);
                            }
                            else
                            {
                                objListfacade.ReturnHeaderForEmptyList(base.SolutionName, null, str_PredecessorListName, ref str_PredecessorListInputXml);
                            }
                        }
                        else
                        {
                            objListfacade.ReturnHeaderForEmptyList(base.SolutionName, null, str_PredecessorListName, ref str_PredecessorListInputXml);
                        }

                    }

                    // The display file must already exist with a WORKFLOWPROCESS root; its content
                    // is replaced by the updated process content.
                    xmlChildDoc = new XmlDocument();
                    xmlChildDoc.Load(strPredkey.ToString());
                    xmlChildDoc.SelectSingleNode("WORKFLOWPROCESS").InnerXml = xmlRoot.InnerXml;
                    xmlChildDoc.Save(strPredkey.ToString());
                }
                // Null or empty on success, otherwise the error XML from updatePredecessors.
                return strOutputXML;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Appends the file name to the temp path and makes sure the result stays inside the temp folder
        /// </summary>
        private static string GetTempFilePath(string str_TempPath, string str_FileName)
        {
            string strSeparator = Path.DirectorySeparatorChar.ToString();
            // Appending "_" makes GetDirectoryName yield the folder that a file name concatenated
            // onto the temp path lands in: "C:\Temp\S1\" gives "C:\Temp\S1".
            string strBase = Path.GetDirectoryName(Path.GetFullPath(str_TempPath + "_"));
            // Falls back to the root of that full path when no directory part comes back.
            if (string.IsNullOrEmpty(strBase))
                strBase = Path.GetPathRoot(Path.GetFullPath(str_TempPath + "_"));
            // The trailing separator stops a sibling folder with a longer name from passing the
            // prefix test: base "C:\Temp\S1\" does not prefix "C:\Temp\S10\x.xml".
            if (!strBase.EndsWith(strSeparator))
                strBase = strBase + strSeparator;
            string strPath = str_TempPath + str_FileName;
            string strFull = Path.GetFullPath(strPath);
            // The comparison ignores case. A name that resolves upward, such as "..\x.xml" giving
            // "C:\Temp\x.xml", fails the prefix test; a result no longer than the base, such as an
            // empty name, fails the length test.
            if (!strFull.StartsWith(strBase, StringComparison.OrdinalIgnoreCase) || strFull.Length <= strBase.Length)
                throw new ArgumentException("Invalid file name.", "str_FileName");
            // The concatenated path is returned as given, not the normalized full path used for
            // the check.
            return strPath;
        }

        /// <summary>
        /// Builds an XPath string literal for the given value, handling embedded quotes
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            // A null value is written as an empty XPath string literal.
            if (value == null)
                return "''";
            // Without single quotes the value can be wrapped in them directly.
            if (!value.Contains("'"))
                return "'" + value + "'";
            // A value with single quotes but no double quotes is wrapped in double quotes.
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            // With both quote kinds, each single quote becomes its own double-quoted piece inside
            // concat: a'b"c gives concat('a',"'",'b"c').
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
        #endregion



    }//MktgWorkBenchFacadeClass{}
}

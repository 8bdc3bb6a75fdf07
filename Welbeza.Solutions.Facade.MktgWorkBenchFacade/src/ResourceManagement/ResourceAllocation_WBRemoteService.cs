using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Configuration;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Globalization;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using FluorineFx;
using Welbeza;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement
{
	/// <summary>
	/// Developed for ERM
	/// </summary>

	// This service can be used for PMSWorkbench (the screen for ERM is not created and E&P itself is being used )

	[RemotingService()]

	public partial class ResourceAllocation_WBRemoteService
	{
		#region private & public member declarations

		/// <summary>
		/// Desired Number of months for looking forward.
		/// </summary>
		public const string TOMONTHS = "3";

		/// <summary>
		/// Language Code
		/// </summary>
		private string m_Language;

		/// <summary>
		/// ScreenName associated with this instance. Might be used for 
		/// Event logging and security checks in workflow  
		/// </summary>
		private string m_ScreenName;

		/// <summary>
		/// ControlID associated with this instance. Might be used for 
		/// Event logging and security checks in workflow 
		/// </summary>
		private string m_ControlID;

		public string SessionID
		{
			get { return m_SessionID; }
			set { m_SessionID = value; }
		}

		/// <summary>
		/// This is used for Authorization of User in Function Library.
		/// </summary>
		public string UserID
		{
			get { return m_UserID; }
			set { m_UserID = value; }
		}

		/// <summary>
		/// This variable holds the Tenant Name of the current client
		/// </summary>
		public string TenantName
		{
			get { return m_TenantName; }
			set { m_TenantName = value; }
		}

		/// <summary>
		/// Language Code
		/// </summary>
		public string Language
		{
			get { return m_Language; }
			set { m_Language = value; }
		}

		/// <summary>
		/// Solution Name
		/// </summary>
		public string SolutionName
		{
			get { return m_SolutionName; }
			set { m_SolutionName = value; }
		}

		/// <summary>
		/// ScreenName associated with this instance. Might be used for 
		/// Event logging and security checks in workflow  
		/// </summary>
		public string ScreenName
		{
			get { return m_ScreenName; }
			set { m_ScreenName = value; }
		}

		/// <summary>
		/// ControlID associated with this instance. Might be used for 
		/// Event logging and security checks in workflow 
		/// </summary>
		public string ControlID
		{
			get { return m_ControlID; }
			set { m_ControlID = value; }
		}
		#endregion

		#region ERM Methods

		/// <summary>
		/// This remote method retrieve initial data for ERM view for E&P
		/// </summary>
		/// <param name="session"></param>
		/// <returns></returns>

		public string GetInitialData(Session session)
		{
			// Culture is set before any localized strings or formats are produced.
			Localization.SetCultureForPage(session.Language, session.Tenant);
			CommonService objCommonService = null;
			objCommonService = new CommonService(session);

			Localization.SetCultureForPage(session.Language, session.Tenant);

			// The personalization XML is kept in the session so GetProjectList and the allocation
			// calls can reuse it without fetching it again.
			string strPersXml = objCommonService.GetPersonalizationFilterXml(PrepreDefaultPersonalizationFilter());
			session.PersonalizationXML = strPersXml;	// store in session when loading. used to reuse in this session before values are updated
			string strResCatXml = GetAllResourceCategories(session, objCommonService);
			string strEastProjsNH = GetProjectFiscalYeadNH(session);
			string strStatusNH = GetProjectStatusNH(session);
			string strProjTypes = "<PROJECTTYPES>" + GetAllProjectTypes(session) + "</PROJECTTYPES>";
			string ProjectPMAPM = "<PROJECTMANAGERS>" + GetALLProjectPMAPM(session) + "</PROJECTMANAGERS>";
			
		string culture ;
		string strNumberFormat = Welbeza.ALCommon.GetFormatDetails(session.Tenant, out culture);
			System.Globalization.CultureInfo cultureinfo = new System.Globalization.CultureInfo(culture);

			// The decimal and group separators come from the tenant's format culture.
			// DecimalDigits is always 2.
			string numberFormatting = "<NumberFormatting DecimalSeparator='" + cultureinfo.NumberFormat.NumberDecimalSeparator + "' GroupSeparator='" + cultureinfo.NumberFormat.NumberGroupSeparator + "' DecimalDigits='2'/>";
			string dateFormat = Helper.GetDateFormatSeetings(session.Tenant, cultureinfo.Name);

			return "<ROOT>" + numberFormatting + dateFormat + strEastProjsNH + strStatusNH + strProjTypes + ProjectPMAPM + strResCatXml + strPersXml + "</ROOT>";
		}

		/// <summary>
		/// This remote method retrieve proejct list details for ERM view for E&P
		/// </summary>
		/// <param name="startYear"></param>
		/// <param name="projectStatuses"></param>
		/// <param name="session"></param>
		/// <returns></returns>

		public string GetProjectList(string startYear, string projectStatuses, string ProjectTypeIDs, string ProjectPMAPMIDs, Session session)
		{
			CommonService objCommonService = null;

			string errXML = null;
			string resultAllProjects = null;
			string projAttributes = null;
			string ProjectList = null;

			objCommonService = new CommonService(session);

			string strPersXml = session.PersonalizationXML;		// Use session and do not get template again veriy time list is loaded. If the resource screen is reloaded then this is needed.

			// The project window is the full calendar year, "yyyy/01/01" to "yyyy/12/31".
			string startDate = startYear + "/01/01";
			string endDate = startYear + "/12/31";

			resultAllProjects = objCommonService.GetProjects(startDate, endDate, projectStatuses, ProjectTypeIDs, ProjectPMAPMIDs, out errXML);

			Localization.SetCultureForPage(session.Language, session.Tenant);

			// The tree is built only when GetProjects returns null or empty; any other return
			// leaves ProjectList and projAttributes null, and an empty Chart element is returned.
			if (string.IsNullOrEmpty(resultAllProjects))
			{
				string projList = "";
				XDocument doc = null;
				doc = XDocument.Parse(strPersXml);
				XElement e = doc.Root.XPathSelectElement("Filter[@Name='PROJECTIDLIST']");
				if (e != null)
				{
					projList = e.Value;
					// The saved id list is wrapped in commas, so "3,7" becomes ",3,7,"; an exact
					// ",id," match then cannot hit a partial id.
					projList = "," + projList + ",";
				}
				objCommonService.GetProjectTreeXml(errXML, projList, out ProjectList, out projAttributes);
			}
			return ("<Chart>" + ProjectList + projAttributes + "</Chart>");
		}

		#endregion

		#region ERM, WG1 and WG3

		/// <summary>
		/// This remote method retrieve resource allocations for each resource category and each resource def( which is in resource cat). And accepts search option
		/// SearchOptoin:
		///1> EARLIESTPENDINGREQUEST // On Launching the screen, its value should be 'EARLIESTPENDINGREQUEST' 
		///2> BYDATE // On Search from 'SearchBox' its value shoulb be 'BYDATE'
		///3> EARLIESTPENDINGREQUESTNEXT // On Clicking Next button for 'EARLIESTPENDINGREQUEST', its Vlaue shoutld be EARLIESTPENDINGREQUESTNEXT on function call 
		///4> EARLIESTPENDINGREQUESTPERVIOUS // On Clicking Previous button for 'EARLIESTPENDINGREQUEST', its value shoutld be EARLIESTPENDINGREQUESTPERVIOUS on function call to get prebious month data when animation isn't finished.
		///5> BYDATENEXT // On Clicking next button for 'BYDATE', ist value should be 'BYDATENEXT'
		///6> BYDATEPERVIOUS // On Clicking previous button for 'BYDATE', ist value should be 'BYDATEPERVIOUS'
		/// </summary>
		/// <param name="ProjectIDList"></param>
		/// <param name="resCatIDList"></param>
		/// <param name="startDateStr"></param>
		/// <param name="toMonths"></param>
		/// <param name="StartYear"></param>
		/// <param name="ProjectStatusIds"></param>
		/// <param name="ProjectTypeIDs"></param>
		/// <param name="ProjectPMAPMIDs"></param>
		/// <param name="SearchOption"></param>
		/// <param name="isPersonalize"></param>
		/// <param name="session"></param>
		/// <returns></returns>
		public string GetResourceAllocationsForResourceCategoryNext(string ProjectIDList, string resCatIDList, string startDateStr, string toMonths, string StartYear, string ProjectStatusIds, string ProjectTypeIDs, string ProjectPMAPMIDs, string SearchOption, bool isPersonalize, Session session)
		{
			// Only the base options are turned into their NEXT form. Values that are already
			// stepped pass through unchanged.
			switch (SearchOption)
			{
				case "EARLIESTPENDINGREQUEST":
					{
						SearchOption = "EARLIESTPENDINGREQUESTNEXT";
						break;
					}
				case "BYDATE":
					{
						SearchOption = "BYDATENEXT";
						break;
					}
				default:
					{
						break;
					}
			}
			return GetResourceAllocationsForResourceCategory(ProjectIDList, resCatIDList, startDateStr, toMonths, StartYear, ProjectStatusIds, ProjectTypeIDs, ProjectPMAPMIDs, SearchOption, isPersonalize, session);
		}


		/// <summary>
		/// This remote method retrieve resource allocations for each resource category and each resource def( which is in resource cat). And accepts search option
		/// SearchOptoin:
		///1> EARLIESTPENDINGREQUEST // On Launching the screen, its value should be 'EARLIESTPENDINGREQUEST' 
		///2> BYDATE // On Search from 'SearchBox' its value shoulb be 'BYDATE'
		///3> EARLIESTPENDINGREQUESTNEXT // On Clicking Next button for 'EARLIESTPENDINGREQUEST', its Vlaue shoutld be EARLIESTPENDINGREQUESTNEXT on function call 
		///4> EARLIESTPENDINGREQUESTPERVIOUS // On Clicking Previous button for 'EARLIESTPENDINGREQUEST', its value shoutld be EARLIESTPENDINGREQUESTPERVIOUS on function call to get prebious month data when animation isn't finished.
		///5> BYDATENEXT // On Clicking next button for 'BYDATE', ist value should be 'BYDATENEXT'
		///6> BYDATEPERVIOUS // On Clicking previous button for 'BYDATE', ist value should be 'BYDATEPERVIOUS'
		/// </summary>
		/// <param name="ProjectIDList"></param>
		/// <param name="resCatIDList"></param>
		/// <param name="startDateStr"></param>
		/// <param name="toMonths"></param>
		/// <param name="StartYear"></param>
		/// <param name="ProjectStatusIds"></param>
		/// <param name="ProjectTypeIDs"></param>
		/// <param name="ProjectPMAPMIDs"></param>
		/// <param name="SearchOption"></param>
		/// <param name="isPersonalize"></param>
		/// <param name="session"></param>
		/// <returns></returns>
		public string GetResourceAllocationsForResourceCategoryPervious(string ProjectIDList, string resCatIDList, string startDateStr, string toMonths, string StartYear, string ProjectStatusIds, string ProjectTypeIDs, string ProjectPMAPMIDs, string SearchOption, bool isPersonalize, Session session)
		{
			// Mirrors the Next wrapper, this time producing the PERVIOUS variants.
			switch (SearchOption)
			{
				case "EARLIESTPENDINGREQUEST":
					{
						SearchOption = "EARLIESTPENDINGREQUESTPERVIOUS";
						break;
					}
				case "BYDATE":
					{
						SearchOption = "BYDATEPERVIOUS";
						break;
					}
				default:
					{
						break;
					}
			}
			return GetResourceAllocationsForResourceCategory(ProjectIDList, resCatIDList, startDateStr, toMonths, StartYear, ProjectStatusIds, ProjectTypeIDs, ProjectPMAPMIDs, SearchOption, isPersonalize, session);
		}
		/// <summary>
		/// This remote method retrieve resource allocations for each resource category and each resource def( which is in resource cat). And accepts search option
		/// SearchOptoin:
		///1> EARLIESTPENDINGREQUEST // On Launching the screen, its value should be 'EARLIESTPENDINGREQUEST' 
		///2> BYDATE // On Search from 'SearchBox' its value shoulb be 'BYDATE'
		///3> EARLIESTPENDINGREQUESTNEXT // On Clicking Next button for 'EARLIESTPENDINGREQUEST', its Vlaue shoutld be EARLIESTPENDINGREQUESTNEXT on function call 
		///4> EARLIESTPENDINGREQUESTPERVIOUS // On Clicking Previous button for 'EARLIESTPENDINGREQUEST', its value shoutld be EARLIESTPENDINGREQUESTPERVIOUS on function call to get prebious month data when animation isn't finished.
		///5> BYDATENEXT // On Clicking next button for 'BYDATE', ist value should be 'BYDATENEXT'
		///6> BYDATEPERVIOUS // On Clicking previous button for 'BYDATE', ist value should be 'BYDATEPERVIOUS'
		/// </summary>
		/// <param name="ProjectIDList"></param>
		/// <param name="resCatIDList"></param>
		/// <param name="startDateStr"></param>
		/// <param name="toMonths"></param>
		/// <param name="StartYear"></param>
		/// <param name="ProjectStatusIds"></param>
		/// <param name="ProjectTypeIDs"></param>
		/// <param name="ProjectPMAPMIDs"></param>
		/// <param name="SearchOption"></param>
		/// <param name="isPersonalize"></param>
		/// <param name="session"></param>
		/// <returns></returns>
		public string GetResourceAllocationsForResourceCategory(string ProjectIDList, string resCatIDList, string startDateStr, string toMonths, string StartYear, string ProjectStatusIds, string ProjectTypeIDs, string ProjectPMAPMIDs, string SearchOption, bool isPersonalize, Session session)
		{
			// The request context is copied onto instance properties here, so this service object
			// holds the values of whichever call ran last; later helpers in this class read
			// TenantName rather than session.Tenant.
			SessionID = session.SessionID;
			Language = session.Language;
			TenantName = session.Tenant;
			UserID = session.UserID;
			ScreenName = session.ScreenName;
			SolutionName = session.SolutionName;
			ControlID = session.ControlID;

			string strPersXml = session.PersonalizationXML;	// Use Session

			// Use session cache rather than get the project tree again which is unmodified anyway by this screen.
			string strProjectListXml = session.ProjectListXml;

			#region "variable declarations"

			CommonService objCommonService = new CommonService(session);

			string strResourceXml = null;

			XDocument oAllocationsDoc = null;
			XDocument oRequestsDoc = null;
			XDocument oActivityDoc = null;
			XDocument oResDefsDoc = null;
			XDocument oResourceUnavailabilityDoc = null;
			XDocument oActivityPrimaryCntrDoc = null;
			XDocument oResCatsDoc = null;

			// all ids
			string allActivityIDs = "";
			string outputXML = "";
			string allResourceIDs = null;
			string endDateStr = "";
			string allPrimaryActivityIDs = null;

			List<string> resourceCountries = new List<string>();
			StringBuilder requestIDs = new StringBuilder();
			string allRequestIDs = null;

			string strDateFormatRSC = null;

			string strShortDateFormat = null;

			string FilterIds = null;

			#endregion

			Localization.SetCultureForPage(Language, TenantName);

			// For each project, get activity ids and filter off where the resource category is not part of that activity
			XDocument oProjDoc = XDocument.Parse(strProjectListXml);

			// A null project list is treated as empty, so Split yields no entries, sFilteres stays
			// empty and the whole allocation block below is skipped; only the request counts and
			// personalization are returned.
			if (ProjectIDList == null) ProjectIDList = "";

			// Filter Project List
			string[] projects = ProjectIDList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			string sFilteres = "";
			// Only project ids that appear as a Project element with a matching id in the cached
			// project tree survive. For example, "12,,99,40" with projects 12 and 40 in the tree
			// becomes "12,40"; empty entries are dropped by the split.
			for (int i = 0; i < projects.Length; i++)
			{
				string projectID = projects[i];
				XElement projlist = oProjDoc.Root.Elements("Project").FirstOrDefault(p => (string)p.Attribute("id") == projectID);
				if (projlist != null)
					sFilteres += projects[i] + ",";
			}
			// Drops the trailing comma added by the loop. When no id matched, the string is left
			// empty.
			if (sFilteres.Length > 0)
				sFilteres = sFilteres.Substring(0, sFilteres.Length - 1);

			// allPrimaryActivityIDs is produced here and is used by every request lookup and by
			// both request counts at the end, so this call must stay ahead of the search-option
			// switch.
			strResourceXml = GetProjectActivityIDList(sFilteres, resCatIDList, out allPrimaryActivityIDs);

			// Contains logic for all states Like
			switch (SearchOption)
			{
				// First load jumps to the earliest pending request. The date that comes back
				// replaces the client's start date only when it is non-empty; otherwise the
				// caller's startDateStr is kept and the window runs toMonths from it.
				case "EARLIESTPENDINGREQUEST":
					{
						strResourceXml = GetRequestsCountForResourceCategory(allPrimaryActivityIDs, resCatIDList, null, null, session.IsReadOnlyView, out strDateFormatRSC);

						if (!string.IsNullOrEmpty(strDateFormatRSC)) startDateStr = strDateFormatRSC; // set a real start date
						endDateStr = GetEndDate(startDateStr, toMonths, false);
						break;
					}
				// Steps forward by searching for the earliest pending request after the current
				// window: the current end date is computed first, the search starts the day after
				// it, and the window is then rebuilt from whatever start date is found.
				case "EARLIESTPENDINGREQUESTNEXT":
					{
						endDateStr = GetEndDate(startDateStr, toMonths, false);
						strResourceXml = GetRequestsCountForResourceCategory(allPrimaryActivityIDs, resCatIDList, GetNextDate(endDateStr), null, session.IsReadOnlyView, out strDateFormatRSC);
						if (!string.IsNullOrEmpty(strDateFormatRSC)) startDateStr = strDateFormatRSC;// set a real start date
						endDateStr = GetEndDate(startDateStr, toMonths, false);
						// The stepped option is folded back to its base value so that the
						// SEARCHOPTION filter saved below never stores a NEXT or PERVIOUS variant.
						SearchOption = "EARLIESTPENDINGREQUEST";
						break;
					}
				case "EARLIESTPENDINGREQUESTPERVIOUS":
					{
						// Steps back by searching for pending requests that end before the day
						// preceding the current start. If nothing is found, the start date is left
						// unchanged and the window does not move.
						strResourceXml = GetRequestsCountForResourceCategory(allPrimaryActivityIDs, resCatIDList, null, GetPreviousDate(startDateStr), session.IsReadOnlyView, out strDateFormatRSC);

						if (!string.IsNullOrEmpty(strDateFormatRSC)) startDateStr = strDateFormatRSC;// set a real start date
						endDateStr = GetEndDate(startDateStr, toMonths, false);
						SearchOption = "EARLIESTPENDINGREQUEST";
						break;
					}
				case "BYDATE":
					{ 
						// By-date windows pass true to GetEndDate, while the
						// earliest-pending-request cases pass false, so the two search modes may
						// size the same toMonths differently.
						endDateStr = GetEndDate(startDateStr, toMonths, true);
						break;
					}
				case "BYDATENEXT":
					{
						// The next by-date window begins the day after the current window ends and
						// has the same length.
						startDateStr = GetNextDate(GetEndDate(startDateStr, toMonths, true));
						endDateStr = GetEndDate(startDateStr, toMonths, true);
						SearchOption = "BYDATE";
						break;
					}
				case "BYDATEPERVIOUS":
					{
						// The previous window's start is derived back from the current start by
						// toMonths, and its end is then recomputed forward from that new start.
						startDateStr = GetStartDate(startDateStr, toMonths, true);
						endDateStr = GetEndDate(startDateStr, toMonths, true);
						SearchOption = "BYDATE";
						break;
					}
				default:
					{
						break;
					}
			}

			// Everything below needs at least one filtered project; with none, outputXML stays
			// empty.
			if (!string.IsNullOrEmpty(sFilteres))
			{
				// get the activity requests
				strResourceXml = GetRequestsForResourceCategory(allPrimaryActivityIDs, resCatIDList, startDateStr, endDateStr, session.IsReadOnlyView, out FilterIds);

				// create a list of request ids which are within s-e-d
				XPathDocument oRequestsXPathDoc = new XPathDocument(new StringReader(FilterIds));
				XPathNavigator oDoc = oRequestsXPathDoc.CreateNavigator();
				FilterIds = null;
				XPathNodeIterator oNodeList = oDoc.Select("RESOURCECATCOLLECTION/RESOURCECAT/RESCAT_RESREQUEST/RESOURCEREQUEST");

				// Builds a comma-separated list of request ids with no leading or trailing comma,
				// such as "5,8,13", or an empty string when there are no requests.
				while (oNodeList.MoveNext())
				{
					XPathNavigator oNode = oNodeList.Current;
					string id = oNode.SelectSingleNode("RESOURCEREQUESTID").Value;
					if (requestIDs.Length > 0)
						requestIDs.Append(",");

					requestIDs.Append(id);
				}
				allRequestIDs = requestIDs.ToString();

				//Get Resource Descriptions, Allocations and Unavailabilities.

				strResourceXml = GetAllocationsForResourceCategory(sFilteres, resCatIDList, startDateStr, endDateStr, allRequestIDs, ref FilterIds);

				XPathDocument oXmlDocAllocations = new XPathDocument(new StringReader(FilterIds));
				XPathNavigator oAllocationsNav = oXmlDocAllocations.CreateNavigator();
				FilterIds = null;

				// Each output section starts as an empty root element, so the response always
				// contains every list tag even when that list has no entries.
				oAllocationsDoc = XDocument.Parse("<ALLOCATIONLIST></ALLOCATIONLIST>");
				oRequestsDoc = XDocument.Parse("<REQUESTLIST></REQUESTLIST>");
				oActivityDoc = XDocument.Parse("<ACTIVITYLIST></ACTIVITYLIST>");
				oResDefsDoc = XDocument.Parse("<RESOURCELIST></RESOURCELIST>");
				oResCatsDoc = XDocument.Parse("<RESOURCECATEGORYLIST></RESOURCECATEGORYLIST>");
				oResourceUnavailabilityDoc = XDocument.Parse("<RESOURCEUNAVAILABILITYLIST></RESOURCEUNAVAILABILITYLIST>");
				oActivityPrimaryCntrDoc = XDocument.Parse("<ACTIVITYPRIMARYCONTRIBUTORLIST></ACTIVITYPRIMARYCONTRIBUTORLIST>");

				List<string> ResourceDefIds = new List<string>();

				// Walks the request XML, which is still held by oDoc after FilterIds was cleared,
				// so the categories come from the requested set and not from the allocations.
				XPathNodeIterator rescatList = oDoc.Select("RESOURCECATCOLLECTION/RESOURCECAT");
				while (rescatList.MoveNext())
				{
					XPathNavigator rescatNode = rescatList.Current;
					string resCatID = rescatNode.SelectSingleNode("RESOURCECATID").Value;
					string resCatName = rescatNode.SelectSingleNode("RESOURCECATNAME").Value;
					string isObsoleteResCat = rescatNode.SelectSingleNode("ISOBSOLETE").Value;

					if (isObsoleteResCat == "1")
						resCatName = resCatName + " (" + Localization.GetString("ALResource", TenantName, "Obsolete_Shared") + ")";
					else
						isObsoleteResCat = "0";

					// The name is encoded before it is spliced into the attribute text, because
					// XElement.Parse would fail on a raw quote or angle bracket.
					ALSolutionCommon.EncodeSpecialCharacters(ref resCatName);

					// Categories the user filtered on are marked userhadselectedcategory='true'.
					// Categories discovered later through allocations get 'false'.
					XElement oResCatEl = XElement.Parse("<RESOURCECATEGORY id='" + resCatID + "' objectname='" + resCatName + "' isobsolete='" + isObsoleteResCat + "' userhadselectedcategory='true'/>");
					oResCatsDoc.Root.Add(oResCatEl);

					XPathNodeIterator resDefList = oAllocationsNav.Select("RESOURCEDEFCOLLECTION/RESOURCEDEF[RESOURCECAT_RESOURCE/RESOURCECAT/RESOURCECATID/text()='" + resCatID + "']");
					while (resDefList.MoveNext())
					{
						XPathNavigator resDefNode = resDefList.Current;
						string resDefID = resDefNode.SelectSingleNode("RESOURCEDEFID").Value;

						// ResourceDefIds keeps allResourceIDs free of duplicates when one resource
						// belongs to several categories. The RESOURCE child is still added under
						// every category it belongs to.
						if (!ResourceDefIds.Contains(resDefID))
						{
							ResourceDefIds.Add(resDefID);
							if (allResourceIDs == null)
								allResourceIDs = resDefID;
							else
								allResourceIDs = allResourceIDs + "," + resDefID;
						}

						oResCatEl.Add(XElement.Parse("<RESOURCE id='" + resDefID + "'/>"));
					}

					XPathNodeIterator requestList = rescatNode.Select("RESCAT_RESREQUEST/RESOURCEREQUEST");
					while (requestList.MoveNext())
					{
						// allActivityIDs is grown by reference in GetRequestNode and
						// GetAllocationNode; the trimming further down removes the first and last
						// character, which implies each id is appended with comma delimiters.
						string requestNode = GetRequestNode(requestList.Current, resCatID, ref allActivityIDs);
						oRequestsDoc.Root.Add(XElement.Parse(requestNode));
					}
				}

				XPathNodeIterator resDefList2 = oAllocationsNav.Select("RESOURCEDEFCOLLECTION/RESOURCEDEF");
				while (resDefList2.MoveNext())
				{
					XPathNavigator resDefNode = resDefList2.Current;
					XPathNodeIterator resAllocList = resDefNode.Select("RESOURCEDEFALLOCATION/ALLOCATION");
					while (resAllocList.MoveNext())
					{
						XPathNavigator resAllocNode = resAllocList.Current;
						string resDefID = resDefNode.SelectSingleNode("RESOURCEDEFID").Value;

						string allocationNode = GetAllocationNode(resAllocNode, resDefID, ref allActivityIDs);

						if (!string.IsNullOrEmpty(allocationNode))
							oAllocationsDoc.Root.Add(XElement.Parse(allocationNode));

						#region "If the resource request exists already and the allocation exists without respective resource cat Id"


						// An allocation may belong to a request whose category was not part of the
						// user's selection. That category is added with
						// userhadselectedcategory='false' so the allocation still has a parent
						// row.
						if (resAllocNode.SelectSingleNode("RESREQUEST_ALLOCATION/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT") != null)
						{
							XPathNavigator Rescat = resAllocNode.SelectSingleNode("RESREQUEST_ALLOCATION/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT");

							XElement oResCatEl1 = null;

							string resCatID = Rescat.SelectSingleNode("RESOURCECATID").Value;
							string resCatName = null;
							string isObsoleteResCat = null;

							if (System.Xml.XPath.Extensions.XPathSelectElement(oResCatsDoc.Root, "RESOURCECATEGORY[@id='" + resCatID + "']") == null)
							{
								resCatName = Rescat.SelectSingleNode("RESOURCECATNAME").Value;
								isObsoleteResCat = Rescat.SelectSingleNode("ISOBSOLETE").Value;

								if (isObsoleteResCat == "1")
									resCatName = resCatName + " (" + Localization.GetString("ALResource", TenantName, "Obsolete_Shared") + ")";
								else
									isObsoleteResCat = "0";

								ALSolutionCommon.EncodeSpecialCharacters(ref resCatName);

								oResCatEl1 = XElement.Parse("<RESOURCECATEGORY id='" + resCatID + "' objectname='" + resCatName + "' isobsolete='" + isObsoleteResCat + "' userhadselectedcategory='false' />");
								oResCatsDoc.Root.Add(oResCatEl1);
							}
							else
								oResCatEl1 = System.Xml.XPath.Extensions.XPathSelectElement(oResCatsDoc.Root, "RESOURCECATEGORY[@id='" + resCatID + "']");


							// Add to allResourceIDs if not alreay added
							if (System.Xml.XPath.Extensions.XPathSelectElement(oResCatEl1, "RESOURCE[@id='" + resDefID + "']") == null)
							{
								// Add the resource to the allResourceIDs even if the Resource Def attributes doesn't exists in the Desired Resource Cat ID
								if (!ResourceDefIds.Contains(resDefID))
								{
									ResourceDefIds.Add(resDefID);

									if (allResourceIDs == null)
										allResourceIDs = resDefID;
									else
										allResourceIDs = allResourceIDs + "," + resDefID;
								}

								// Add to the OResCat only if the Resource Def attributes exists in the Desired Resource Cat ID
								if (resDefNode.SelectSingleNode("RESOURCECAT_RESOURCE/RESOURCECAT[RESOURCECATID/text() = '" + resCatID + "']") != null)
									oResCatEl1.Add(XElement.Parse("<RESOURCE id='" + resDefID + "'/>"));
							}
						}

						#endregion
					}
				}

				// The below code is for pulling the Resource Defs based on the filters set for the screen... 
				// Lets say for example, there was no resource category attached to any Resource Def during Resource Category filter then that resource def must not be pulled ideally.... 
				strResourceXml = GetResourceDefDetails(allResourceIDs, startDateStr, endDateStr, out FilterIds);

				// A null return is treated as success here; any other value skips the resource,
				// country and unavailability sections, which then stay empty.
				if (strResourceXml == null)
				{
					XPathDocument oXmlDocResDefs = new XPathDocument(new StringReader(FilterIds));
					XPathNavigator oResDefsNav = oXmlDocResDefs.CreateNavigator();

					XPathNodeIterator resDefList = oResDefsNav.Select("RESOURCEDEFCOLLECTION/RESOURCEDEF");

					string resourceNode = null;
					FilterIds = null;

					while (resDefList.MoveNext())
					{
						XPathNavigator resDefNode = resDefList.Current;
						string resourceDefID = null;
						string resourceDefName = null;

						string resourceAvailSunday = null;
						string resourceAvailMonday = null;
						string resourceAvailTuesday = null;
						string resourceAvailWednesday = null;
						string resourceAvailThursday = null;
						string resourceAvailFriday = null;
						string resourceAvailSaturday = null;

						string resDefCountry = null;
						string resourceObsolteStatus = null;

						string resourceUserId = null;
						string resourceDefType = null;

						resourceDefID = resDefNode.SelectSingleNode("RESOURCEDEFID").Value;
						resourceDefName = resDefNode.SelectSingleNode("RESDEFNAME").Value;
						resourceAvailSunday = resDefNode.SelectSingleNode("AVAIL_ON_SUNDAY").Value;
						resourceAvailMonday = resDefNode.SelectSingleNode("AVAIL_ON_MONDAY").Value;
						resourceAvailTuesday = resDefNode.SelectSingleNode("AVAIL_ON_TUESDAY").Value;
						resourceAvailWednesday = resDefNode.SelectSingleNode("AVAIL_ON_WEDNESDAY").Value;
						resourceAvailThursday = resDefNode.SelectSingleNode("AVAIL_ON_THURSDAY").Value;
						resourceAvailFriday = resDefNode.SelectSingleNode("AVAIL_ON_FRIDAY").Value;
						resourceAvailSaturday = resDefNode.SelectSingleNode("AVAIL_ON_SATURDAY").Value;
						resourceObsolteStatus = resDefNode.SelectSingleNode("ISOBSOLETE").Value;
						resourceDefType = resDefNode.SelectSingleNode("RESOURCETYPE").Value;
						resDefCountry = resDefNode.SelectSingleNode("COUNTRY").Value;

						if (resourceObsolteStatus == "1")
							resourceDefName = resourceDefName + " (" + Localization.GetString("ALResource", TenantName, "Obsolete_Shared") + ")";
						else
							resourceObsolteStatus = "0";

						ALSolutionCommon.EncodeSpecialCharacters(ref resourceDefName);
						ALSolutionCommon.EncodeSpecialCharacters(ref resourceDefType);
						//Special Characters handled;
						ALSolutionCommon.EncodeSpecialCharacters(ref resDefCountry);
						if (resDefNode.SelectSingleNode("RESOURCEDEF_USER/USER/USERID") != null)
							resourceUserId = resDefNode.SelectSingleNode("RESOURCEDEF_USER/USER/USERID").Value;

						// Remove resource if it has no user associated to it.

						if (string.IsNullOrEmpty(resourceUserId))
						{
							// Remove Resource With No UserID whereever it is under Resource Categories.
							foreach (XElement resourceInbetween in System.Xml.XPath.Extensions.XPathSelectElements(oResCatsDoc.Root, "RESOURCECATEGORY/RESOURCE[@id='" + resourceDefID + "']"))
							{
								resourceInbetween.Remove();
							}
						}
						else
						{
							// Fix - End

							resourceNode = "<RESOURCE id='" + resourceDefID + "' objectname='" + resourceDefName + "' availsunday='" + resourceAvailSunday + "' availmonday='" + resourceAvailMonday + "' availtuesday='" + resourceAvailTuesday + "' availwednesday='" + resourceAvailWednesday + "' availthursday='" + resourceAvailThursday + "' availfriday='" + resourceAvailFriday + "' availsaturday='" + resourceAvailSaturday + "' country='" + resDefCountry + "' isobsolete='" + resourceObsolteStatus + "' RDefUserID='" + resourceUserId + "' resourcetype='" + resourceDefType + "'></RESOURCE>";

							oResDefsDoc.Root.Add(XElement.Parse(resourceNode));

							// The distinct resource countries drive the holiday and weekend lookup
							// below.
							if (!resourceCountries.Contains(resDefCountry))
								resourceCountries.Add(resDefCountry);

							AddResourceUnavailabilty(resDefNode, resourceDefID, ref oResourceUnavailabilityDoc);
						}
					}
				}

				// remove the extra comma's
				if (!string.Equals(allActivityIDs, ""))
				{
					allActivityIDs = allActivityIDs.Replace(" ,", ",");
					allActivityIDs = allActivityIDs.Substring(1, allActivityIDs.Length - 2);
				}

				// An extra bit should be added to get the UserHoliday and Weekend dates
				CommonService objALService = new CommonService(session);

				// This must run after the resource loop, because resourceCountries is only filled
				// there.
				strShortDateFormat = objALService.GetUserSTDHolidaysAndWeekends(startDateStr, endDateStr, resourceCountries);


				string RescDefList = oResDefsDoc.Root.ToString();
				string allocList = oAllocationsDoc.Root.ToString();
				string unavailList = oResourceUnavailabilityDoc.Root.ToString();
				// Get Activities for constrained resources table only.													

				strResourceXml = GetWorkBenchActivities(allActivityIDs, ref oActivityDoc, ref oActivityPrimaryCntrDoc);

				string ACTIVITYLIST = oActivityDoc.Root.ToString();
				string REQUESTLIST = oRequestsDoc.Root.ToString();

				StringBuilder sb = new StringBuilder();
				// Positional placeholders: {5} and {6} supply both Start/End and
				// ActiveStart/ActiveEnd, {7} is passed but not placed, and {8} appends the holiday
				// and weekend XML after DATA.
				sb.AppendFormat(@"{9}
                                                <RESOURCEDATA>
                                                    {0}
                                                    {1}
                                                </RESOURCEDATA>
                                                <DATA Start='{5}' End='{6}' ActiveStart='{5}' ActiveEnd='{6}'>
                                                    <ALLOCATIONDATA>
                                                        {2}
                                                        {3}
                                                    </ALLOCATIONDATA>




                                                    {4}
                                                    {10}
                                                </DATA>
                                                    {8}
                                                ",
										RescDefList,
										unavailList,
										REQUESTLIST,
										allocList,
										ACTIVITYLIST,
										startDateStr,
										endDateStr,
										REQUESTLIST,
										strShortDateFormat,
										oResCatsDoc.Root.ToString(),
										oActivityPrimaryCntrDoc.Root.ToString()
								  );

				outputXML = sb.ToString();
			}

			// The saved TODATE always uses the false window rule, even for a by-date search.
			// startDateStr is stored after any stepping above, so a reload resumes at the window
			// last shown.
			if (isPersonalize)
			{
				StringBuilder sbFilterList = new StringBuilder(1024);
				string sFilterList = null;
				sbFilterList.Append("<FILTERLIST>");

				sbFilterList.Append("<Filter Name='PROJECTIDLIST'>" + EscapeFilterValue(ProjectIDList) + "</Filter>");
				sbFilterList.Append("<Filter Name='FROMDATE'>" + EscapeFilterValue(startDateStr) + "</Filter>");
				sbFilterList.Append("<Filter Name='TODATE'>" + EscapeFilterValue(GetEndDate(startDateStr, toMonths, false)) + "</Filter>");
				sbFilterList.Append("<Filter Name='TOMONTHS'>" + EscapeFilterValue(toMonths) + "</Filter>");
				sbFilterList.Append("<Filter Name='RESCATID'>" + EscapeFilterValue(resCatIDList) + "</Filter>");

				// The status list is encoded with a different helper from the other filters, so it
				// is not escaped twice.
				Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref ProjectStatusIds);
				sbFilterList.Append("<Filter Name='PROJECTSTATUSLIST'>" + ProjectStatusIds + "</Filter>");
				sbFilterList.Append("<Filter Name='PROJECTYEAR'>" + EscapeFilterValue(StartYear) + "</Filter>");
				sbFilterList.Append("<Filter Name='SEARCHOPTION'>" + EscapeFilterValue(SearchOption) + "</Filter>");
				sbFilterList.Append("<Filter Name='PROJECTTYPEIDS'>" + EscapeFilterValue(ProjectTypeIDs) + "</Filter>");
				sbFilterList.Append("<Filter Name='PROJECTPMAPMIDS'>" + EscapeFilterValue(ProjectPMAPMIDs) + "</Filter>");
				sbFilterList.Append("</FILTERLIST>");


				sFilterList = sbFilterList.ToString();
				// The stored personalization is merged with the new filters, and the merged XML
				// replaces the result; the session copy is not updated here.
				objCommonService.CreateUpdatePersonalizationFilters(strPersXml, ref sFilterList);
				strPersXml = sFilterList;
			}

			// These counts tell the client whether there are pending requests before the window
			// start or after the window end. They are computed even when no project matched.
			int intPreviousResourceCounts = 0;
			int intNextResourceCounts = 0;
			GetRequestsCountForResourceCategory(allPrimaryActivityIDs, resCatIDList, null, GetPreviousDate(startDateStr), session.IsReadOnlyView, out intPreviousResourceCounts);
			GetRequestsCountForResourceCategory(allPrimaryActivityIDs, resCatIDList, GetNextDate(endDateStr), null, session.IsReadOnlyView, out intNextResourceCounts);
			string requestCounts = "<RequestCounts PrevAllocationsCount='" + intPreviousResourceCounts + "' NextAllocationsCount='" + intNextResourceCounts + "' />";
			outputXML = "<ROOT>" + requestCounts + outputXML + strPersXml + "</ROOT>";

			return (outputXML);
		}

		/// <summary>
		/// SecurityElement.Escape turns &amp;, &lt;, &gt;, quotes and apostrophes into entities so
		/// the value cannot break the filter XML. A null value returns null, which concatenates as
		/// an empty filter.
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			return System.Security.SecurityElement.Escape(value);
		}
		#endregion
	}
}

/*
 * Builds and rewrites XML strings for a marketing workbench screen. It turns search results and
 * user lists saved in session temp files into sorted dropdown Item fragments, each headed by a
 * localized placeholder item. It also composes search-request XML for entities, groups and
 * resource users, sends such a request through the Search web service, and edits activity step XML
 * to attach performer types and to associate or disassociate contributors. Every method parses its
 * own input string and returns a new string without writing anything back. The session values
 * inherited from BaseFacade (SessionID, UserID, TenantName, CurrentLanguage) fill each request
 * header, temp-file path and localization lookup.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;

using System.Xml.XPath;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.WebServices.ALSearchWS;
using Welbeza.Solutions.Facade.UGMFacade;


namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
	public	partial class		MWB_Helper:BaseFacade
	{
        private const int SOBJECTWIDTH = 170;
        private const int SOBJECTHEIGHT= 120;
        
		/// <summary>
		/// Passes the session identity straight to BaseFacade, which exposes it to every method
		/// here as SessionID, UserID, TenantName and CurrentLanguage.
		/// </summary>
		public		MWB_Helper(string	SessionID,	string	UserID,	string	TenantName,string	CurrentLanguage):base(SessionID,UserID,TenantName,CurrentLanguage)
		{}

		/// <summary>
		/// Variant that also carries a page theme; an empty string goes to the base constructor's
		/// fifth argument.
		/// </summary>
		public		MWB_Helper(string	SessionID,	string	UserID,	string	TenantName,string	CurrentLanguage,string  PageTheme):base(SessionID,UserID,TenantName,CurrentLanguage,"",PageTheme)
		{}

        /// <summary>
        /// Makes one Item per child of InputXML's root element. DisplayValue comes from the
        /// DisplayFieldName child, after ALCommon.TrimAndReplaceSpecialChars, and Value comes from
        /// the ValueFieldName child. The items are sorted by DisplayValue and a selected
        /// placeholder is put in front. The result is a bare sequence of Item elements with no
        /// wrapper, the same shape that getItemListXMLForSelectedValue accepts. For example,
        /// children showing "Zeta" and "Alpha" give placeholder, Alpha, Zeta.
        /// </summary>
        public string PrepareFormInputXML(string InputXML,string DisplayFieldName,string ValueFieldName)
        {

            XmlNode				oSearchResultNode=null;
            XmlNodeList			oSearchNodelist = null;
            XmlNode				oDisplayValNode=null;
            XmlNode				oValueNode=null;
            XmlDocument			oSearchResultDOM=null;
            XmlDocument			oGraphicalSearchDOM=null;
            StringBuilder		oItemListXML=null;
            string				sGraphicalActionRequestXML=null;
            XPathDocument		oXPath = null;
            XPathExpression		oXPExpression = null;
            XPathNodeIterator	oXPIterator = null;

            try
            {
                oSearchResultDOM = new XmlDocument();
                oGraphicalSearchDOM = new XmlDocument();
                oItemListXML =new StringBuilder();
                // Malformed InputXML throws XmlException here, and the catch rethrows it.
                oSearchResultDOM.LoadXml(InputXML);
                oSearchResultNode = oSearchResultDOM.DocumentElement;
                oSearchNodelist = oSearchResultNode.ChildNodes;
                oItemListXML.AppendFormat("<ItemList>");
                foreach (XmlNode oSearchNode in oSearchNodelist)
                {
                    // Both field paths are evaluated relative to each child. A child that lacks
                    // either node makes InnerText below throw NullReferenceException.
                    oDisplayValNode = oSearchNode.SelectSingleNode(DisplayFieldName);
                    oValueNode = oSearchNode.SelectSingleNode(ValueFieldName);
                    oItemListXML.AppendFormat("<Item Selected='No'><DisplayValue>{0}</DisplayValue><Value>{1}</Value></Item>",
                                                                                ALCommon.TrimAndReplaceSpecialChars(oDisplayValNode.InnerText),
                                                                                oValueNode.InnerText);
                }
                oItemListXML.AppendFormat("</ItemList>");

                // The ItemList wrapper exists only so the XPath sort has one root to work on. Only
                // each Item's OuterXml is kept, so the wrapper never reaches the result.
                oXPath = new XPathDocument(new StringReader(oItemListXML.ToString()));
                oXPExpression = XPathExpression.Compile("ItemList/Item");
                // Sorts as text in ascending order with no case-order preference. The empty
                // language argument leaves the culture to the default.
                oXPExpression.AddSort("DisplayValue", XmlSortOrder.Ascending, XmlCaseOrder.None, "",
                                                            XmlDataType.Text);
                oXPIterator = oXPath.CreateNavigator().Select(oXPExpression);
                while (oXPIterator.MoveNext())
                {
                    // The accumulator starts as null, and concatenating null adds nothing. With no
                    // children it stays null, and the result is the placeholder alone.
                    sGraphicalActionRequestXML += oXPIterator.Current.OuterXml;
                }

                // The placeholder is the only item marked Selected='Yes' and carries the literal
                // value None. Its label is the localized SelectGroup_Shared resource.
                sGraphicalActionRequestXML = "<Item Selected='Yes'><DisplayValue>" +
                                                Localization.GetString("ALResource", TenantName, "SelectGroup_Shared") +
                                            "</DisplayValue><Value>None</Value></Item>" +
                                            sGraphicalActionRequestXML;
                return sGraphicalActionRequestXML;

            }
            catch (Exception e)
            {
                throw e;
            }
        }
		
		/// <summary>
		/// Returns the configuration file path for CustomFormName when that name is non-empty and
		/// its file exists on disk. Otherwise it returns the default form's path, whose existence
		/// is not checked. Both names get the "_FormConfiguration" suffix and are resolved under
		/// "MarketingWorkBench" for the current tenant. For example, with "Task" and "TaskX" it
		/// returns the TaskX_FormConfiguration path only if that file is present.
		/// </summary>
		public string GetFormConfigXMLPath(string DefaultFormName,string CustomFormName)
		{
			StringBuilder oCustomFormPath=null;
			StringBuilder oDefaultFormPath=null;
			string sSolutionLibraryPath=null;
			string sDefaultFormName=null;
			string sCustomFormName=null;

			 try
			{

                 oCustomFormPath = new StringBuilder();
                 oDefaultFormPath = new StringBuilder();
                 sSolutionLibraryPath = ALSolutionCommon.GetInstallationDir();
                 sDefaultFormName = DefaultFormName + "_FormConfiguration";

                 oDefaultFormPath.Append(ALSolutionCommon.GetFormConfigurationXMLPath(TenantName, 
                                            "MarketingWorkBench", 
                                            sDefaultFormName));

                 // Null and empty custom names both skip the custom lookup and go straight to the
                 // default path.
                 if (CustomFormName != null && CustomFormName != "")
                 {
                     sCustomFormName = CustomFormName + "_FormConfiguration";

                     oCustomFormPath.Append(ALSolutionCommon.GetFormConfigurationXMLPath(TenantName, 
                                                    "MarketingWorkBench",
                                                    sCustomFormName));

                     if (File.Exists(oCustomFormPath.ToString()))
					{
                            return oCustomFormPath.ToString();
                        }
                    }

                        return oDefaultFormPath.ToString();


			}

			catch(Exception e)
			{

				 throw e;

			}

		}

		/// <summary>
		/// Loads the configuration file and sets the root's DisplayText attribute. It forces
		/// DisplayFormHeading to "true" and, when ShowResponse is false, removes the
		/// PREVIOUS_RESPONSE section. The modified XML is returned as a string and the file itself
		/// is left unchanged. The root must already carry both attributes, because GetNamedItem
		/// returns null for a missing one and the next assignment would throw.
		/// </summary>
		public string SetFormDisplayNameInConfigurationXML(string FormConfigPath,string DisplayText,bool ShowResponse)
		{

			XmlDocument	 oConfigDOM=null;
			XmlNode		oRootNode=null;
			XmlNode oDisplayTextAttributeNode=null;
			XmlNode oPreviousResponseNode=null;
			XmlNode oDisplayFormHeadingAttributeNode=null;
			XmlNodeList oSectionNodesList=null;

			int iSectionOrder=0;
			int iRemovedNodeOrderNumber=0;
			
			 try
				{

                     oConfigDOM = new XmlDocument();
                     oConfigDOM.Load(FormConfigPath);
                     oRootNode = oConfigDOM.DocumentElement;
                     oDisplayTextAttributeNode = oRootNode.Attributes.GetNamedItem("DisplayText");
                     oDisplayTextAttributeNode.InnerText = DisplayText;

                     // To display the section headings in the form
                     oDisplayFormHeadingAttributeNode = oRootNode.Attributes.GetNamedItem("DisplayFormHeading");
                     oDisplayFormHeadingAttributeNode.InnerText = "true";

                     // Removing a section leaves a gap in the Order numbers, so every later
                     // section is shifted down by one. For example, with orders 1, 2, 3, 4 and
                     // PREVIOUS_RESPONSE at 2, the remaining sections become 1, 2, 3.
                     if (!ShowResponse)
                     {
                         oPreviousResponseNode = oRootNode.SelectSingleNode("Section[@Heading='PREVIOUS_RESPONSE']");
                         if (oPreviousResponseNode != null)
                         {
                             // A missing Order attribute yields an empty string, and int.Parse
                             // then throws FormatException.
                             iRemovedNodeOrderNumber = int.Parse((((XmlElement)oPreviousResponseNode)).GetAttribute("Order"));
                             oRootNode.RemoveChild(oPreviousResponseNode);
                             // The section list is selected after RemoveChild, so the removed node
                             // is not renumbered.
                             oSectionNodesList = oRootNode.SelectNodes("Section");
                             foreach (XmlNode oSectionNode in oSectionNodesList)
                             {
                                 iSectionOrder = int.Parse((((XmlElement)oSectionNode)).GetAttribute("Order"));
                                 if (iSectionOrder > iRemovedNodeOrderNumber)
                                 {
                                     iSectionOrder = iSectionOrder - 1;
                                     ((XmlElement)oSectionNode).SetAttribute("Order", iSectionOrder.ToString());
                                 }
                             }
                         }
                     }

                     return oConfigDOM.OuterXml;



				}

			catch (Exception e) 
				{

					 throw e;

				}


		}

		/// <summary>
		/// Composes a single search over TargetObject with an IN filter on FieldName. The IN values
		/// come from TargetEntityList split on ';'. For GROUP targets it adds extra filters, and it
		/// requests related-entity fields when RelatedEntityNavPath is given. TargetEntityList must
		/// not be null. Values are inserted verbatim between quotes.
		/// </summary>
		public string GetSearchXMLForListOfEntities(string TargetObject,string FieldName,string RelatedEntityNavPath,string RelatedEntityFieldList,string TargetEntityList)
		{
			
			StringBuilder oSearchXML=null;
			string[] TargetEntities=null;
			string[] RelatedEntityFields=null;
			
			
			try
			{
                 TargetEntities = TargetEntityList.Split(';');
                 oSearchXML = new StringBuilder();

                 oSearchXML.AppendFormat("<INPUTXML><SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>", TenantName, CurrentLanguage, UserID, SessionID);
                 oSearchXML.AppendFormat("<SEARCHCOLLECTION><SEARCH><TARGETOBJECT>{0}</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><FILTERLIST>", TargetObject);
                 oSearchXML.AppendFormat("<FILTER>");
                 oSearchXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                 oSearchXML.AppendFormat("<OPERATOR>IN</OPERATOR>");
                 oSearchXML.AppendFormat("<FIELDVALUE>(");
                 // Each value is quoted and joined with " , ", so "A;B;C" becomes ('A' , 'B' ,
                 // 'C'). An empty string gives ('') and a trailing ';' adds a final ''.
                 int iContributorCount = TargetEntities.Length;
                 for (int indexTargetEntities = 0; indexTargetEntities < iContributorCount; indexTargetEntities++)
                 {
                     if (indexTargetEntities < (iContributorCount - 1))
                         oSearchXML.AppendFormat("'{0}' , ", TargetEntities[indexTargetEntities]);
                     else
                         oSearchXML.AppendFormat("'{0}'", TargetEntities[indexTargetEntities]);
                 }
                 oSearchXML.AppendFormat(")</FIELDVALUE>");
                 oSearchXML.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                 oSearchXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", TargetObject);
                 oSearchXML.AppendFormat("</FILTER>");
                 // The comparison ignores case, so "group" also triggers the ISDELETED = 0 filter.
                 if (TargetObject.ToUpper() == "GROUP")
                 {
                     oSearchXML.AppendFormat("<FILTER>");
                     oSearchXML.AppendFormat("<FIELDNAME>ISDELETED</FIELDNAME>");
                     oSearchXML.AppendFormat("<OPERATOR>EQUALTO</OPERATOR>");
                     oSearchXML.AppendFormat("<FIELDVALUE>0</FIELDVALUE>");
                     oSearchXML.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                     oSearchXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", TargetObject);
                     oSearchXML.AppendFormat("</FILTER>");
                     // The STATUS = ACTIVE filter is emitted only for the GROUP.GROUP_MEMBERUSER
                     // navigation path. It is the only filter in this request that carries
                     // ApplyFilter='Yes'.
                     if (!string.IsNullOrEmpty(RelatedEntityNavPath) && RelatedEntityNavPath.ToUpper() == "GROUP.GROUP_MEMBERUSER")
                     {
                         oSearchXML.AppendFormat("<FILTER ApplyFilter='Yes'>");
                         oSearchXML.AppendFormat("<FIELDNAME>STATUS</FIELDNAME>");
                         oSearchXML.AppendFormat("<OPERATOR>EQUALTO</OPERATOR>");
                         oSearchXML.AppendFormat("<FIELDVALUE>ACTIVE</FIELDVALUE>");
                         oSearchXML.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                         oSearchXML.AppendFormat("<NAVIGATIONPATH>GROUP.GROUP_MEMBERUSER</NAVIGATIONPATH>");
                         oSearchXML.AppendFormat("</FILTER>");
                     }
                 }

                 oSearchXML.AppendFormat("</FILTERLIST>");
                 // A non-empty navigation path requires RelatedEntityFieldList to be non-null,
                 // because Split would otherwise throw. Each ';'-separated name becomes one FIELD
                 // element.
                 if (RelatedEntityNavPath != null && RelatedEntityNavPath != "")
                 {

                     oSearchXML.AppendFormat("<FIELDCOLLECTION>");
                     oSearchXML.AppendFormat("<RELATEDENTITYFIELDS NavigationPath='{0}' ApplyFilter='YES'>", RelatedEntityNavPath);

                     RelatedEntityFields = RelatedEntityFieldList.Split(';');

                     iContributorCount = RelatedEntityFields.Length;
                     for (int indexTargetEntities = 0; indexTargetEntities < iContributorCount; indexTargetEntities++)
                     {
                         oSearchXML.AppendFormat("<FIELD>{0}</FIELD>", RelatedEntityFields[indexTargetEntities]);
                     }
                     oSearchXML.AppendFormat("</RELATEDENTITYFIELDS>");
                     oSearchXML.AppendFormat("</FIELDCOLLECTION>");
                 }

                 oSearchXML.AppendFormat("</SEARCH>");
                 oSearchXML.AppendFormat("</SEARCHCOLLECTION>");
                 oSearchXML.AppendFormat("</INPUTXML>");

                 return oSearchXML.ToString();
			}
			catch (Exception e)
			{

				throw e;

			}

		}

		/// <summary>
		/// Reads a user list saved under the session temp directory. Each USER descendant becomes
		/// an Item whose Value is its USERID and whose DisplayValue is the name formatted by
		/// ALCommon.FormatUserName. The items are sorted by name and prefixed with the localized
		/// select-contributor placeholder. If the file is absent or has no USER elements, ItemList
		/// holds the placeholder alone.
		/// </summary>
		public void GetContributorListFromGroup(string FileName,out string ItemList)
		{
			StringBuilder		sbFilePath =null;
			string				sTempPath=null;
			StringBuilder		oItemListXML=null;
			XmlDocument			oGroupListDOM=null;
			XmlDocument			oSelectedUserListDOM = null;
			XmlNodeList			oUserListNodes=null;
			string				sContributorID=null;
			string				sContributorFullName=null;
            string              sItemXML=null;
            XPathDocument		oXPath = null;
            XPathExpression		oXPExpression = null;
            XPathNodeIterator	oXPIterator = null;
			
			try
			{
                 oGroupListDOM = new XmlDocument();
                 oItemListXML = new StringBuilder();
                 sbFilePath = new StringBuilder();
                 oSelectedUserListDOM = new XmlDocument();
                 // The out parameter is cleared first, so it already holds a value on every branch
                 // that assigns it later.
                 ItemList = null;

                 sTempPath = ALSolutionCommon.GetTempPath(SessionID); 
                 // FileName is appended directly to the temp path, so the path GetTempPath returns
                 // decides whether a separator is present.
                 sbFilePath.AppendFormat("{0}{1}",sTempPath,FileName);

                 if (File.Exists(sbFilePath.ToString()))
                {
                    oGroupListDOM.Load(sbFilePath.ToString());

                    oItemListXML.AppendFormat("<ItemList>");
                    // descendant::USER matches USER elements at any depth, not only the root's
                    // children.
                    oUserListNodes =oGroupListDOM.SelectNodes("descendant::USER");
                    if (oUserListNodes.Count > 0)
                    {
                        foreach(XmlNode oUser in oUserListNodes)
                        {
                            // A USER without a USERID child throws NullReferenceException here.
                            sContributorID = oUser.SelectSingleNode("USERID").InnerText;
                            sContributorFullName = ALCommon.FormatUserName(oUser.OuterXml, TenantName, CurrentLanguage);
                            oItemListXML.AppendFormat("<Item Selected='No'><DisplayValue>{0}</DisplayValue><Value>{1}</Value></Item>",
                                                                                ALCommon.TrimAndReplaceSpecialChars(sContributorFullName),
                                                                                sContributorID);
                        }

                        oItemListXML.AppendFormat("</ItemList>");

                        // The same wrap-sort-unwrap step as PrepareFormInputXML: the ItemList root
                        // is used only for sorting and is left out of the output.
                        oXPath = new XPathDocument(new StringReader(oItemListXML.ToString()));
                        oXPExpression = XPathExpression.Compile("ItemList/Item");
                        oXPExpression.AddSort("DisplayValue", XmlSortOrder.Ascending, XmlCaseOrder.None, "",
                                                                    XmlDataType.Text);
                        oXPIterator = oXPath.CreateNavigator().Select(oXPExpression);
                        while (oXPIterator.MoveNext())
                        {
                            sItemXML += oXPIterator.Current.OuterXml;

                        }


                        ItemList = "<Item Selected='Yes'><DisplayValue>" +
                                                                                Localization.GetString("ALResource",
                                                                                TenantName,
                                                                                "MWB_Manage_AssignContributor_SelectContributor_Shared") +
                                                ""+
                                                "</DisplayValue><Value>None</Value></Item>" + sItemXML;
                    }
                    else
                    {
                        ItemList = "<Item Selected='Yes'><DisplayValue>" +
                                                Localization.GetString("ALResource",
                                                TenantName,
                                                "MWB_Manage_AssignContributor_SelectContributor_Shared") +
                                "</DisplayValue><Value>None</Value></Item>";
                    }


                 }
                 else
                {
                    ItemList = "<Item Selected='Yes'><DisplayValue>" +
                                            Localization.GetString("ALResource",
                                            TenantName,
                                            "MWB_Manage_AssignContributor_SelectContributor_Shared") +
                            "</DisplayValue><Value>None</Value></Item>";
                }
			}
			catch (Exception e)
			{

				throw e;

			}

		
		}
	
		/// <summary>
		/// The UserID parameter hides the inherited session UserID, so the match is against the
		/// user being looked up. MailAddress gets the EMAILID of the first USER in the temp file
		/// whose USERID equals that value. It stays null when the file is missing or no user
		/// matches.
		/// </summary>
		public void GetMailAddressForSelectedUser(string UserID,string TempXMLFileName,out string MailAddress)
		{

			StringBuilder		sbFilePath =null;
			string				sTempPath=null;
			XmlDocument			oSelectedUserListDOM = null;
			XmlNode				oSelectedUserNode=null;

			
			try
			{
                 oSelectedUserListDOM = new XmlDocument();
                 sbFilePath = new StringBuilder();

                 MailAddress = null;
                 sTempPath = ALSolutionCommon.GetTempPath(SessionID); 
                 sbFilePath.AppendFormat("{0}{1}", sTempPath, TempXMLFileName);

                 if (File.Exists(sbFilePath.ToString()))
                 {
                     oSelectedUserListDOM.Load(sbFilePath.ToString());
                     // The loop stops at the first match, so if user IDs repeat, only the earliest
                     // entry is used.
                     foreach (XmlNode oUserNode in oSelectedUserListDOM.SelectNodes("descendant::USER"))
                     {
                         XmlNode oUserIDNode = oUserNode.SelectSingleNode("USERID");
                         if (oUserIDNode != null && oUserIDNode.InnerText == UserID)
                         {
                             oSelectedUserNode = oUserNode;
                             break;
                         }
                     }
                     if (oSelectedUserNode != null)
                     {
                         // A matching USER without an EMAILID child throws. The catch clears
                         // MailAddress and rethrows.
                         MailAddress = oSelectedUserNode.SelectSingleNode("EMAILID").InnerText;
                     }
                     else
                         MailAddress = null;
                 }
			}
			catch (Exception e)
			{
                MailAddress = null;
				throw e;

			}
		

		}

		/// <summary>
		/// Rebuilds a PERFORMERTYPE element marked MODIFIED='TRUE' and ISSELECTED 1. It copies
		/// PERFORMERTYPEID and TYPE from SelectedActivityResourceXML and attaches ResourceID as a
		/// relation child that matches the type. With no try block, parse errors propagate directly
		/// to the caller.
		/// </summary>
		public void prepareActivityResourceXML(string ResourceID,string ContributorID,string SelectedActivityResourceXML,out string ReturnActivityResourceXML,string ActualResName)
		{
			XPathDocument  oXPathDOC =null;
			XPathNavigator oNavigator =null;
			StringBuilder  oInputXmlBuilder=null;
			string sResourceType=null;
			


			ReturnActivityResourceXML=null;

                 oXPathDOC = new XPathDocument(new StringReader(SelectedActivityResourceXML));
                 oNavigator = oXPathDOC.CreateNavigator();
                 // The navigator starts at the document root, so this finds PERFORMERTYPE only
                 // when it is the root element. Any other root leaves ReturnActivityResourceXML
                 // null.
                 oNavigator = oNavigator.SelectSingleNode("PERFORMERTYPE");
                 if (oNavigator != null)
                 {
                     oInputXmlBuilder = new StringBuilder();
                     oInputXmlBuilder.Append("<PERFORMERTYPE MODIFIED='TRUE'>");
                     oInputXmlBuilder.AppendFormat("<PERFORMERTYPEID>{0}</PERFORMERTYPEID>", oNavigator.SelectSingleNode("PERFORMERTYPEID").Value);
                     oInputXmlBuilder.Append("<ISSELECTED>1</ISSELECTED>");
                     sResourceType = oNavigator.SelectSingleNode("TYPE").Value;
                     oInputXmlBuilder.AppendFormat("<TYPE>{0}</TYPE>", sResourceType);
                     // Both type checks ignore case. GROUP adds PERFORMERTYPE_SELECTEDGROUP and
                     // RESOURCECATEGORY adds PERFORMERTYPE_SELECTEDRESCAT. Any other type gets
                     // neither relation.
                     if (string.Compare(sResourceType, "GROUP", true) == 0)
                     {
                         oInputXmlBuilder.AppendFormat("<PERFORMERTYPE_SELECTEDGROUP TYPE='RELATION'>{0}</PERFORMERTYPE_SELECTEDGROUP>", ResourceID);
                     }
                     if (string.Compare(sResourceType, "RESOURCECATEGORY", true) == 0)
                        oInputXmlBuilder.AppendFormat("<PERFORMERTYPE_SELECTEDRESCAT TYPE='RELATION'>{0}</PERFORMERTYPE_SELECTEDRESCAT>", ResourceID);

                     oInputXmlBuilder.Append("</PERFORMERTYPE>");

                     ReturnActivityResourceXML = oInputXmlBuilder.ToString();
                 }
		}

		/// <summary>
		/// Loads an ACTIVITY step and optionally marks it MODIFIED. When ActivityResourceXML is
		/// given, the method wraps it in ACTIVITY_PERFORMERTYPE. For a GROUP performer, it also
		/// adds contributor and primary-contributor relations. The output of
		/// prepareActivityResourceXML fits ActivityResourceXML, because it produces the
		/// PERFORMERTYPE/TYPE path checked below.
		/// </summary>
		public void prepareActivityXML(bool Modified,string StepXML,string ActivityResourceXML,string ContributorId,out string ReturnActivtityXML )
		{
			
			XmlDocument		 oXmlDoc =null;
			XmlNode			oRootNode =null;
			StringBuilder	oPerformertypeBuilder=null;
			XmlNode			oPerformerTypeNode =null;
			XmlNode			oContributorNode = null;
		
			try
			{
                     oXmlDoc = new XmlDocument();
                     oPerformertypeBuilder = new StringBuilder();
                     oXmlDoc.LoadXml(StepXML);
                     // This returns the root only when it is named ACTIVITY. Otherwise it returns
                     // null, and setting MODIFIED or appending children then throws.
                     oRootNode = oXmlDoc.SelectSingleNode("ACTIVITY");
                           if(Modified)
                             {
                                 ((XmlElement)oRootNode).SetAttribute("MODIFIED", "TRUE");
                             }

                     if(!string.IsNullOrEmpty(ActivityResourceXML))
                             {

                                 oPerformerTypeNode    =oXmlDoc.CreateElement("ACTIVITY_PERFORMERTYPE");
                                 ((XmlElement)oPerformerTypeNode).SetAttribute("TYPE", "RELATION");
                                 oRootNode.AppendChild(oPerformerTypeNode);
                                 // The element is attached first and then filled. Its InnerXml is
                                 // parsed as a fragment, so malformed resource XML throws
                                 // XmlException here.
                                 oPerformerTypeNode.InnerXml =ActivityResourceXML;

                       // Contributors are added only when the attached performer type is GROUP,
                       // compared case-insensitively. Other types leave the activity without
                       // contributor nodes.
                       if ((oPerformerTypeNode.SelectSingleNode("PERFORMERTYPE/TYPE")!=null) && (oPerformerTypeNode.SelectSingleNode("PERFORMERTYPE/TYPE").InnerText.ToUpper()=="GROUP" ))
                                 {
                                
                                 // "NONE" in any case is the placeholder value used by the
                                 // dropdown lists in this class, so it never becomes a
                                 // contributor.
                                 if(!string.IsNullOrEmpty(ContributorId) && ContributorId.ToUpper() != "NONE")
                                    {

                                            // The same ID is written twice, as
                                            // ACTIVITY_CONTRIBUTOR and as
                                            // ACTIVITY_PRIMARYCONTRIBUTOR, each marked
                                            // TYPE='RELATION'.
                                            oContributorNode    =oXmlDoc.CreateElement("ACTIVITY_CONTRIBUTOR");
                                             ((XmlElement)oContributorNode).SetAttribute("TYPE","RELATION");
                                            oContributorNode.InnerText =ContributorId;
                                            oRootNode.AppendChild(oContributorNode);
                                            oContributorNode =null;
                                            oContributorNode    =oXmlDoc.CreateElement("ACTIVITY_PRIMARYCONTRIBUTOR");
                                            ((XmlElement)oContributorNode).SetAttribute("TYPE","RELATION");
                                            oContributorNode.InnerText =ContributorId;
                                            oRootNode.AppendChild(oContributorNode);
                                         }
                       }
                         }
                    
                    ReturnActivtityXML =oXmlDoc.OuterXml;

                   
			}
			catch(Exception e)
			{
				throw e;

			}
		}

		/// <summary>
		/// Builds a GROUP search whose GROUPNAME IN filter comes from the argument split on ';'.
		/// For example, "G1;G2" gives ('G1' , 'G2'). For members reached through
		/// GROUP.GROUP_MEMBERUSER it asks for USERID and LOGINNAME. A null argument throws
		/// NullReferenceException.
		/// </summary>
		public string GetSearchXMLForResourceTypeGroups(string CommaSeparatedListOfGroups)
		{
			StringBuilder oSearchXML=null;
			string[] TargetEntities=null;

			
			try
			{
                 TargetEntities = CommaSeparatedListOfGroups.Split(';');
                 oSearchXML = new StringBuilder();
                 
                 oSearchXML.AppendFormat("<INPUTXML><SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>",TenantName,CurrentLanguage,UserID,SessionID);
                 oSearchXML.AppendFormat("<SEARCHCOLLECTION><SEARCH><TARGETOBJECT>GROUP</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><FILTERLIST>");
                 oSearchXML.AppendFormat("<FILTER>");
                 oSearchXML.AppendFormat("<FIELDNAME>GROUPNAME</FIELDNAME>");
                 oSearchXML.AppendFormat("<OPERATOR>IN</OPERATOR>");
                 oSearchXML.AppendFormat("<FIELDVALUE>(");
                 int iContributorCount = TargetEntities.Length;
                 for (int indexTargetEntities = 0; indexTargetEntities < iContributorCount; indexTargetEntities++)
                 {
                     if(indexTargetEntities<(iContributorCount-1))
                        oSearchXML.AppendFormat("'{0}' , ", TargetEntities[indexTargetEntities]);
                     else
                     oSearchXML.AppendFormat("'{0}'",TargetEntities[indexTargetEntities]);
                 }
                 oSearchXML.AppendFormat(")</FIELDVALUE>");
                 oSearchXML.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                 oSearchXML.AppendFormat("<NAVIGATIONPATH>GROUP</NAVIGATIONPATH>");
                 oSearchXML.AppendFormat("</FILTER>");
                 oSearchXML.AppendFormat("</FILTERLIST>");
                 oSearchXML.AppendFormat("<FIELDCOLLECTION>");
                 oSearchXML.AppendFormat("<RELATEDENTITYFIELDS NavigationPath='GROUP.GROUP_MEMBERUSER'>");
                 oSearchXML.AppendFormat("<FIELD>USERID</FIELD>");
                 oSearchXML.AppendFormat("<FIELD>LOGINNAME</FIELD>");
                 oSearchXML.AppendFormat("</RELATEDENTITYFIELDS>");
                 oSearchXML.AppendFormat("</FIELDCOLLECTION>");
                 oSearchXML.AppendFormat("</SEARCH>");
                 oSearchXML.AppendFormat("</SEARCHCOLLECTION>");
                 oSearchXML.AppendFormat("</INPUTXML>");

                 return oSearchXML.ToString();
			}
			catch(Exception e)
			{
				throw e;
			}

		}

		/// <summary>
		/// Builds a USER search that matches RESOURCEID exactly through USER.RESOURCE_USER. It asks
		/// for the name, login, email and status fields used to show and mail users. ResourceID is
		/// inserted as text without quoting.
		/// </summary>
		public string GetSearchXMLForResourceUsers(string ResourceID)
		{
			StringBuilder oSearchXML=null;
			
			try
				{

                     oSearchXML = new StringBuilder();

                     oSearchXML.AppendFormat("<INPUTXML><SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>", 
                                                TenantName, CurrentLanguage, UserID, SessionID);
                     oSearchXML.AppendFormat("<SEARCHCOLLECTION><SEARCH><TARGETOBJECT>USER</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><FILTERLIST>");
                     oSearchXML.AppendFormat("<FILTER>");
                     oSearchXML.AppendFormat("<FIELDNAME>RESOURCEID</FIELDNAME>");
                     oSearchXML.AppendFormat("<OPERATOR>EQUALTO</OPERATOR>");
                     oSearchXML.AppendFormat("<FIELDVALUE>{0}</FIELDVALUE>", ResourceID);
                     oSearchXML.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                     oSearchXML.AppendFormat("<NAVIGATIONPATH>USER.RESOURCE_USER</NAVIGATIONPATH>");
                     oSearchXML.AppendFormat("</FILTER>");
                     oSearchXML.AppendFormat("</FILTERLIST>");
                     oSearchXML.AppendFormat("<FIELDCOLLECTION>");
                     oSearchXML.AppendFormat("<TARGETENTITYFIELDS>");
                     oSearchXML.AppendFormat("<FIELD>USERID</FIELD>");
                     oSearchXML.AppendFormat("<FIELD>FIRSTNAME</FIELD>");
                     oSearchXML.AppendFormat("<FIELD>LASTNAME</FIELD>");
                     oSearchXML.AppendFormat("<FIELD>LOGINNAME</FIELD>");
                     oSearchXML.AppendFormat("<FIELD>MIDDLEINITIAL</FIELD>");
                     oSearchXML.AppendFormat("<FIELD>EMAILID</FIELD>");
                     oSearchXML.AppendFormat("<FIELD>STATUS</FIELD>");
                     oSearchXML.AppendFormat("</TARGETENTITYFIELDS>");
                     oSearchXML.AppendFormat("</FIELDCOLLECTION>");
                     
                     oSearchXML.AppendFormat("</SEARCH>");
                     oSearchXML.AppendFormat("</SEARCHCOLLECTION>");
                     oSearchXML.AppendFormat("</INPUTXML>");

                     return oSearchXML.ToString();
			}
			catch (Exception e)
			{

				 throw e;

			}
		}

	

		/// <summary>
		/// Sends SearchXML to the Search web service through a new proxy. The result XML comes back
		/// through UserListXML via DoSearch's ref argument, and the method returns whatever string
		/// DoSearch returns. GetSearchXMLForResourceUsers builds a request of the kind this method
		/// takes.
		/// </summary>
		public string GetUserListForActualResources(string SearchXML,out string UserListXML)
		{
			 Search		 oWSSearchObject=null;
			 string		WS_Response=null;
			
			 try
				{

                    oWSSearchObject = new Search();
                     UserListXML = null;

                     WS_Response = oWSSearchObject.DoSearch(SearchXML, ref UserListXML);

                     return WS_Response;

				}
			catch(Exception e)
				{

					throw e;

				}
		}


		
		/// <summary>
		/// Takes a bare Item sequence and moves the Selected='Yes' mark to the item whose Value
		/// equals SelectedItemID. If no item has that value, the ID is treated as a user ID: the
		/// user is fetched through UserFacade and appended as a new selected item. EmailAddress is
		/// set only in that fetch path. The result is again a bare Item sequence.
		/// </summary>
		public string getItemListXMLForSelectedValue(string ItemListXML,string SelectedItemID,  out string EmailAddress)
		{
			XmlDocument  oXmlDom =null;
			XmlNode		oItemParentNode=null;
			XmlNode		oSelectedItemNode=null;
			XmlAttribute oSelectedAttribute=null;
			UserFacade		oUserFacade =null;
			string	sUserDetailXML=null;
			XmlDocument oUserDetailDOM=null;
            StringBuilder oItemSubXML=null;
			string sErrorXML=null;
			
			EmailAddress=null;

			try
				{
                     oXmlDom = new XmlDocument();
                     // Item sequences have no single root, so they are parsed as children of a
                     // temporary ITEMCOLLECTION element. Only its inner XML is returned.
                     oItemParentNode = oXmlDom.CreateElement("ITEMCOLLECTION");
                     oXmlDom.AppendChild(oItemParentNode);
                     oItemParentNode.InnerXml = ItemListXML;

                     // Only the first item marked Yes is cleared, so a list carrying several marks
                     // keeps the rest.
                     oSelectedItemNode = oItemParentNode.SelectSingleNode("Item[@Selected='Yes']");
                     if (oSelectedItemNode != null)
                     {
                         oSelectedItemNode.Attributes.GetNamedItem("Selected").InnerText = "No";
                     }

                     oSelectedItemNode = null;
                     foreach (XmlNode oItemNode in oItemParentNode.SelectNodes("Item"))
                     {
                         XmlNode oValueNode = oItemNode.SelectSingleNode("Value");
                         if (oValueNode != null && oValueNode.InnerText == SelectedItemID)
                         {
                             oSelectedItemNode = oItemNode;
                             break;
                         }
                     }
                     if (oSelectedItemNode != null)
                     {
                         // An existing match without a Selected attribute is left unmarked.
                         if (oSelectedItemNode.Attributes.GetNamedItem("Selected") != null)
                         {
                             oSelectedItemNode.Attributes.GetNamedItem("Selected").InnerText = "Yes";
                         }
                     }
                     else
                     {
                         oSelectedItemNode = oXmlDom.CreateElement("Item");
                         oSelectedAttribute = oXmlDom.CreateAttribute("Selected");
                         oSelectedAttribute.Value = "Yes";
                         oSelectedItemNode.Attributes.Append(oSelectedAttribute);

                         oUserFacade = new UserFacade(SessionID, UserID, TenantName, CurrentLanguage);

                         // Convert.ToUInt64 throws FormatException for a non-numeric ID that
                         // matched no item. For example, "None" is normally found as the
                         // placeholder before reaching this line.
                         sErrorXML = oUserFacade.GetUser(Convert.ToUInt64(SelectedItemID), null, null, ref sUserDetailXML);

                         // When GetUser reports an error, the new item is never appended. The list
                         // is then returned with nothing selected and EmailAddress stays null.
                         if (string.IsNullOrEmpty(sErrorXML))
                         {

                             oUserDetailDOM = new XmlDocument();
                             oUserDetailDOM.LoadXml(sUserDetailXML);
                             oItemSubXML = new StringBuilder();

                             string strDisplayValue = ALCommon.FormatUserName(oUserDetailDOM.SelectSingleNode("USERCOLLECTION").InnerXml, TenantName, CurrentLanguage);

                             // The formatted name has its special characters encoded before it is
                             // placed inside DisplayValue.
                             ALSpecialCharHandling.EncodeSpecialCharacters(ref strDisplayValue);

                             oItemSubXML.AppendFormat("<DisplayValue>{0}</DisplayValue><Value>{1}</Value>", 
                                                                strDisplayValue, 
                                                                SelectedItemID);

                             oSelectedItemNode.InnerXml = oItemSubXML.ToString();

                             EmailAddress = oUserDetailDOM.SelectSingleNode("USERCOLLECTION/USER/EMAILID").InnerText;
                             // The fetched user is appended after all existing items, so it is not
                             // in sorted order.
                             oItemParentNode.AppendChild(oSelectedItemNode);
                         }
                       }
                       

                     return oXmlDom.DocumentElement.InnerXml;



				}

			catch (Exception e)
				{

					 throw e;

				}

		}


		/// <summary>
		/// Reads the ACTIVITY_PERFORMERTYPE/PERFORMERTYPE whose ISSELECTED text is '1' and returns
		/// its PERFORMERTYPEID, TYPE and related performer ID. A null node or no selected performer
		/// leaves both IDs null and PerformerType "NONE".
		/// </summary>
		public void getPerformerIDToBeDisAssociated(XmlNode ActivityNode, out string PerformerTypeID,out string ActualPerformerID, out string  PerformerType)
		{

			XmlNode TempNode =null;
			
			try
			{
				
				PerformerTypeID =null;
				ActualPerformerID=null;
				PerformerType="NONE";

                if (ActivityNode != null)
                {
                    TempNode = ActivityNode.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[ISSELECTED/text()='1']");
                    if (TempNode != null)
                    {

                        // A selected performer missing PERFORMERTYPEID or TYPE throws
                        // NullReferenceException.
                        PerformerTypeID = TempNode.SelectSingleNode("PERFORMERTYPEID").InnerText;
                        PerformerType = TempNode.SelectSingleNode("TYPE").InnerText;

                        // For a GROUP type, the ID comes from a nested GROUP/GROUPID element. For
                        // RESOURCECATEGORY it comes from RESOURCECAT/RESOURCECATID. Both checks
                        // ignore case. If the nested element is absent, ActualPerformerID stays
                        // null.
                        if (string.Compare(PerformerType, "GROUP", true) == 0)
                        {
                            if (TempNode.SelectSingleNode("PERFORMERTYPE_SELECTEDGROUP/GROUP/GROUPID") != null)
                                ActualPerformerID = TempNode.SelectSingleNode("PERFORMERTYPE_SELECTEDGROUP/GROUP/GROUPID").InnerText;
                        }
                        else if (string.Compare(PerformerType, "RESOURCECATEGORY", true) == 0)
                        {
                            if (TempNode.SelectSingleNode("PERFORMERTYPE_SELECTEDRESCAT/RESOURCECAT/RESOURCECATID") != null)
                                ActualPerformerID = TempNode.SelectSingleNode("PERFORMERTYPE_SELECTEDRESCAT/RESOURCECAT/RESOURCECATID").InnerText;
                        }

                    }
                }
                
		    }

			catch (Exception e)
			 {

				 throw e;

			 }
		}

		/// <summary>
		/// Marks the step MODIFIED and adds a performer type holding only ActivityResourceID. It
		/// then writes contributor relations: first disassociating OldUserID, then associating
		/// SelectedContributor. For example, OldUserID "17" and SelectedContributor "42" append the
		/// performer type, two DISASSOCIATE nodes for 17 and two plain nodes for 42. An empty
		/// StepXML returns null.
		/// </summary>
		public void prepareActivity_ActualResourceXML(string ActivityResourceID,string ActualResourceID,string OldUserID, string SelectedContributor, string StepXML,string  SelectedGroupName,out string ReturnActivityXML)
		{

			StringBuilder oActivityXMLBuilder=null;
			XmlDocument  oStepXml=null;
			XmlNode		oTempNode=null;
			XmlNode		oPerformerNode=null;
			XmlNode		oActivityContributorNode=null;

			try
				{
                     oStepXml = new XmlDocument();
                     oActivityXMLBuilder = new StringBuilder();
                     ReturnActivityXML = null;

                     if (!string.IsNullOrEmpty(StepXML))
                     {

                         oStepXml.LoadXml(StepXML);
                         oTempNode = oStepXml.DocumentElement;
                         ((XmlElement)oTempNode).SetAttribute("MODIFIED", "TRUE");

                         oPerformerNode = oStepXml.CreateElement("ACTIVITY_PERFORMERTYPE");
                         ((XmlElement)oPerformerNode).SetAttribute("TYPE", "RELATION");

                         // The embedded line breaks and tabs are only whitespace inside the
                         // fragment. InnerXml parses it into a PERFORMERTYPE with one
                         // PERFORMERTYPEID child.
                         oActivityXMLBuilder.AppendFormat("<PERFORMERTYPE MODIFIED='TRUE'>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<PERFORMERTYPEID>{0}</PERFORMERTYPEID>", ActivityResourceID);

                         oActivityXMLBuilder.Append("</PERFORMERTYPE>");
                         oPerformerNode.InnerXml = oActivityXMLBuilder.ToString();
                         oTempNode.AppendChild(oPerformerNode);

                         // Modify the Activity Contributor start

                         // Dissociate the old performer here if old performer has been selected.
                         if (OldUserID != null)
                         {
                             // Any non-null OldUserID is disassociated, including an empty string,
                             // which produces nodes with empty text.
                             oActivityContributorNode = oStepXml.CreateElement("ACTIVITY_CONTRIBUTOR");
                             ((XmlElement)oActivityContributorNode).SetAttribute("TYPE", "RELATION");
                             ((XmlElement)oActivityContributorNode).SetAttribute("DISASSOCIATE", "TRUE");
                             oActivityContributorNode.InnerText = OldUserID;
                             oTempNode.AppendChild(oActivityContributorNode);

                             oActivityContributorNode = null;
                             oActivityContributorNode = oStepXml.CreateElement("ACTIVITY_PRIMARYCONTRIBUTOR");
                             ((XmlElement)oActivityContributorNode).SetAttribute("TYPE", "RELATION");
                             ((XmlElement)oActivityContributorNode).SetAttribute("DISASSOCIATE", "TRUE");
                             oActivityContributorNode.InnerText = OldUserID;
                             oTempNode.AppendChild(oActivityContributorNode);
                         }


                         oActivityContributorNode = null;
                         // SelectedContributor must be non-null, or ToUpper throws. "NONE" in any
                         // case adds no new contributor, so only a disassociation, if any, is
                         // recorded.
                         if (SelectedContributor.ToUpper() != "NONE")
                         {
                             oActivityContributorNode = oStepXml.CreateElement("ACTIVITY_CONTRIBUTOR");
                             ((XmlElement)oActivityContributorNode).SetAttribute("TYPE", "RELATION");
                             oActivityContributorNode.InnerText = SelectedContributor;
                             oTempNode.AppendChild(oActivityContributorNode);

                             oActivityContributorNode = null;
                             oActivityContributorNode = oStepXml.CreateElement("ACTIVITY_PRIMARYCONTRIBUTOR");
                             ((XmlElement)oActivityContributorNode).SetAttribute("TYPE", "RELATION");
                             oActivityContributorNode.InnerText = SelectedContributor;
                             oTempNode.AppendChild(oActivityContributorNode);
                         }

                         //Modify the Activity Contributor end



                         ReturnActivityXML = oStepXml.OuterXml;
                     }

				}

			catch (Exception e)
				{

					 throw e;

				}
		}
       

	}
}

/*
 * Helpers on the partial MWB_Helper class for marketing workbench screens, each reading the
 * session values SessionID, UserID, TenantName and CurrentLanguage from the base facade. One
 * method builds a SEARCH request for a workflow process and reads the project, acting project and
 * deliverable manager ids from the result. Another rewrites a search input so that its FILTER
 * elements carry a FILTERCOMBINATION expression chosen per list screen. The rest turn XML into
 * other shapes: activity performer types into ACTIVITY/RESOURCE elements, user lists into a sorted
 * item list, group output into a user collection. They also locate a selected activity resource,
 * and build a back URL or a form configuration file path. The methods share no state and can be
 * called in any order.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Security;
using Welbeza.Solutions.Facade.CommonFacade;
using System.IO;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
	public partial class MWB_Helper : BaseFacade
	{
		/// <summary>
		/// Runs a hierarchical search for one workflow process and reports who manages it. The
		/// request asks for PROCESSNAME, the project manager, active complete-access users,
		/// non-deleted complete-access groups and the acting project manager, and, when
		/// DeliverableID is given, that deliverable's manager. It returns a navigator over the
		/// result. It returns null, with all outputs left at their defaults, when the search
		/// reports anything in OutputXML.
		/// </summary>
		public XPathNavigator GetPM_APM_and_DM(string ProjectID, string DeliverableID, out string PMID, out string APMID, out string DMID, out bool b_PCAU)
		{
			SearchConfiguration SrchClass = null;
			string OutputXML, FromDB;
			StringBuilder sb_InputXML;
			StringReader stringR;
			XPathDocument docReader;
			XPathNavigator nvgator = null;
			MktgWorkBenchFacadeClass objBpmFacadeClass;
			try
			{
				// The out values are assigned first so that every path returns them set; "0" and
				// false mean nothing was found.
				b_PCAU = false;
				PMID = "0";
				APMID = "0";
				DMID = "0";
				FromDB = null;
				sb_InputXML = new StringBuilder();
				// The string is left open inside TARGETENTITY so the optional deliverable
				// relationship can be added before the closing tags are appended; the three
				// appends must keep this order. Only the ids are escaped with
				// SecurityElement.Escape, so characters such as & or < in them cannot break the
				// XML.
				sb_InputXML.AppendFormat(
					@"<SEARCH>
                                            <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
                                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
	                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
	                                            <FILTERLIST>
		                                            <FILTER>
			                                            <FILTERID>1</FILTERID>
			                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
			                                            <OPERATOR>EQUALTO</OPERATOR>
			                                            <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
			                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                            </FILTER>
	                                            </FILTERLIST>
	                                            <SELECTLIST>
		                                            <EXPRESSION>
			                                            <FIELDNAME>PROCESSNAME</FIELDNAME>
			                                            <ALIAS>PROCESSNAME</ALIAS>
		                                            </EXPRESSION>
	                                            </SELECTLIST>
                                                <RELATIONSHIP NAME='PROJECTMANAGER'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
	                                                        <FIELDNAME>USERID</FIELDNAME>
	                                                        <ALIAS>USERID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='PROCESSCOMPLETEACCESS_USER'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>USERID</FIELDNAME>
                                                            <ALIAS>USERID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>STATUS</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>Active</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                </RELATIONSHIP>
                                                 <RELATIONSHIP NAME='PROCESSCOMPLETEACCESS_GROUP'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>GROUPID</FIELDNAME>
                                                            <ALIAS>GROUPID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>ISDELETED</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='ACTINGPROJECTMANAGER'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>USERID</FIELDNAME>
                                                            <ALIAS>USERID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>"
					, base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage, SecurityElement.Escape(ProjectID));

				// With a null or empty DeliverableID the PROJECT_DELIVERABLE relationship is not
				// requested, and DMID stays "0".
				if (!string.IsNullOrEmpty(DeliverableID))
				{
					sb_InputXML.AppendFormat(
						@"<RELATIONSHIP NAME='PROJECT_DELIVERABLE'>
                                                    <FILTERLIST>
		                                                <FILTER>
			                                                <FILTERID>1</FILTERID>
			                                                <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>
	                                                </FILTERLIST>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
                                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='DELIVERABLEMANAGER'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>USERID</FIELDNAME>
                                                                <ALIAS>USERID</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                </RELATIONSHIP>"
						, SecurityElement.Escape(DeliverableID));
				}

				// Closes TARGETENTITY and SEARCH, which were opened in the first append.
				sb_InputXML.AppendFormat(
					@"</TARGETENTITY>
                                        </SEARCH>"
					);

				// The search object is created with the same session values that were written into
				// SESSIONINFO.
				SrchClass = new SearchConfiguration(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);

				// FromDB is filled by reference. An empty OutputXML is treated as success, and the
				// data is then read from FromDB.
				OutputXML = SrchClass.GetHierarchialData(sb_InputXML.ToString(), ref FromDB);

				if (string.IsNullOrEmpty(OutputXML))
				{
					// FromDB is parsed only on this path, so a non-empty OutputXML never reaches
					// the parser.
					stringR = new StringReader(FromDB);
					docReader = new XPathDocument(stringR);
					nvgator = docReader.CreateNavigator();

					// SelectSingleNode returns null when the relationship has no user, so a
					// project without a manager or acting manager keeps the id "0".
					if (nvgator.SelectSingleNode("descendant::PROJECTMANAGER/USER/USERID") != null)
						PMID = nvgator.SelectSingleNode("descendant::PROJECTMANAGER/USER/USERID").Value;
					// The acting manager is read the same way as the manager, each from its own
					// relationship element.
					if (nvgator.SelectSingleNode("descendant::ACTINGPROJECTMANAGER/USER/USERID") != null)
						APMID = nvgator.SelectSingleNode("descendant::ACTINGPROJECTMANAGER/USER/USERID").Value;

					// The deliverable manager is read only when a deliverable was requested, so
					// DMID cannot pick up a stray DELIVERABLEMANAGER node in other results.
					if (!string.IsNullOrEmpty(DeliverableID)
						&& nvgator.SelectSingleNode("descendant::DELIVERABLEMANAGER/USER/USERID") != null)
						DMID = nvgator.SelectSingleNode("descendant::DELIVERABLEMANAGER/USER/USERID").Value;

					// A workbench facade object is built with the current session to decide the
					// complete-access flag.
					objBpmFacadeClass = new MktgWorkBenchFacadeClass(base.SessionID, base.UserID, 
						base.TenantName, base.CurrentLanguage);

					// The check is given the current user and the whole navigator, which holds the
					// PROCESSCOMPLETEACCESS_USER and PROCESSCOMPLETEACCESS_GROUP data requested
					// above.
					b_PCAU = objBpmFacadeClass.isUserFromProjectCompleteAccessUserGroup(base.UserID, nvgator);
				}

				// The navigator is at the document root. It is null when OutputXML was not empty.
				return nvgator;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Parses Ps_InputXML and, when its root has more than one direct FILTER child, appends a
		/// FILTERCOMBINATION element built from their FILTERID values. Ps_InputXML is always
		/// replaced by the re-serialized document, even when nothing was added. Two groups are
		/// built: sb holds ids joined with AND, and sbOrFilterID holds ids joined with OR. Each
		/// group opens with "((" for its first id.
		/// </summary>
		public void PrepareFilterCombination(ref string Ps_InputXML, string ListScreenName)
		{
			XmlDocument docInputXML = null;
			XmlNode xmlInputXML, xmlFILTERCOMBINATION;
			XmlNodeList nodeColl;
			StringBuilder sb, sbOrFilterID;
			string RelationshipFilterID = null;
			try
			{
				sb = new StringBuilder();
				sbOrFilterID = new StringBuilder();

				docInputXML = new XmlDocument();
				docInputXML.LoadXml(Ps_InputXML);

				xmlInputXML = docInputXML.DocumentElement;

				// Only direct FILTER children of the root count; nested filters are ignored.
				nodeColl = xmlInputXML.SelectNodes("FILTER");

				// With zero or one filter no FILTERCOMBINATION is added. ListScreenName is read
				// only inside this branch, and here it must not be null, since ToUpper is called
				// on it.
				if (nodeColl.Count > 1)
				{
					foreach (XmlNode Node in nodeColl)
					{
						// Screen names are compared upper-cased, so matching ignores case.
						if (ListScreenName.ToUpper() == "PROJECTLIST" 
							|| ListScreenName.ToUpper() == "REQUESTLIST" 
							|| ListScreenName.ToUpper() == "TASKLIST")
						{
							// On these screens, GROUPID and USERID filters go into the OR group
							// and all others into the AND group. Example: filters 1 STATUS, 2
							// USERID, 3 GROUPID give sb "((1)" and sbOrFilterID "((2)OR(3)", which
							// are later joined to "((1)AND((2)OR(3)))".
							if (Node.SelectSingleNode("EXPRESSION").InnerText.ToUpper() != "GROUPID" && 
								Node.SelectSingleNode("EXPRESSION").InnerText.ToUpper() != "USERID")
							{
								if (sb.Length > 0)
								{
									sb.AppendFormat("AND({0})", Node.SelectSingleNode("FILTERID").InnerText);
								}
								else
								{
									sb.AppendFormat("(({0})", Node.SelectSingleNode("FILTERID").InnerText);
								}
							}
							else
							{
								if (sbOrFilterID.Length > 0)
								{
									sbOrFilterID.AppendFormat("OR({0})", Node.SelectSingleNode("FILTERID").InnerText);
								}
								else
								{
									sbOrFilterID.AppendFormat("(({0})", Node.SelectSingleNode("FILTERID").InnerText);
								}
							}
						}
						else if (ListScreenName.ToUpper() == "SEARCH_AND_COPY_DELIVERABLE")	
						{
							// On this screen only USERID filters are ORed; GROUPID filters are
							// ANDed like any other expression.
							if (Node.SelectSingleNode("EXPRESSION").InnerText.ToUpper() != "USERID")
							{
								if (sb.Length > 0)
								{
									sb.AppendFormat("AND({0})", Node.SelectSingleNode("FILTERID").InnerText);
								}
								else
								{
									sb.AppendFormat("(({0})", Node.SelectSingleNode("FILTERID").InnerText);
								}
							}
							else
							{
								if (sbOrFilterID.Length > 0)
								{
									sbOrFilterID.AppendFormat("OR({0})", Node.SelectSingleNode("FILTERID").InnerText);
								}
								else
								{
									sbOrFilterID.AppendFormat("(({0})", Node.SelectSingleNode("FILTERID").InnerText);
								}
							}
						}
						else if (ListScreenName.ToUpper() == "DELIVERABLELIST")
						{
							// On DELIVERABLELIST, a filter on the DELIVERABLEMANAGER relationship
							// is not written when it is met; only its id is kept. It is ORed with
							// the next WORKFLOWPROCESSID filter. If no WORKFLOWPROCESSID filter
							// follows it, its id never appears in the expression.
							if ((Node.SelectSingleNode("RELATIONSHIPNAME") != null) && 
								(Node.SelectSingleNode("RELATIONSHIPNAME").InnerText.ToUpper() == "DELIVERABLEMANAGER"))
							{
									RelationshipFilterID = Node.SelectSingleNode("FILTERID").InnerText;
							}
							else if (Node.SelectSingleNode("EXPRESSION").InnerText.ToUpper() == "WORKFLOWPROCESSID")
							{
								// A WORKFLOWPROCESSID filter closes the current AND group and
								// opens a new one. Example: filters 1 STATUS, 2
								// DELIVERABLEMANAGER, 3 WORKFLOWPROCESSID give "((1)" then
								// ")AND((2)OR(3)", which ends as "((1))AND((2)OR(3))".
								if (sb.Length > 0)
								{
									if (!string.IsNullOrEmpty(RelationshipFilterID))
									{
										sb.AppendFormat(")AND((" + RelationshipFilterID + ")OR({0})", Node.SelectSingleNode("FILTERID").InnerText);
									}
									else
									{
										sb.AppendFormat(")AND(({0})", Node.SelectSingleNode("FILTERID").InnerText);
									}
								}
								else
								{
									// If WORKFLOWPROCESSID is the first written filter it simply
									// opens the group, and a stored relationship id is not used
									// for it.
									sb.AppendFormat("(({0})", Node.SelectSingleNode("FILTERID").InnerText);
								}
							}
							else
							{
								if (sb.Length > 0)
								{
									sb.AppendFormat("AND({0})", Node.SelectSingleNode("FILTERID").InnerText);
								}
								else
								{
									sb.AppendFormat("(({0})", Node.SelectSingleNode("FILTERID").InnerText);
								}
							}
						}
						else if (ListScreenName.ToUpper() == "DELIVERABLELIST_NO_DEL_ID")
						{
							// On this screen WORKFLOWPROCESSID filters are left out of the
							// expression entirely, though their FILTER elements stay in the XML.
							if (Node.SelectSingleNode("EXPRESSION").InnerText.ToUpper() != "WORKFLOWPROCESSID")
							{
								if (sb.Length > 0)
								{
									sb.AppendFormat("AND({0})", Node.SelectSingleNode("FILTERID").InnerText);
								}
								else
								{
									sb.AppendFormat("(({0})", Node.SelectSingleNode("FILTERID").InnerText);
								}
							}
						}
						else
						{
							// Any other screen name ANDs every filter. Example: ids 1, 2, 3 give
							// "((1)AND(2)AND(3)", which becomes "((1)AND(2)AND(3))".
							if (sb.Length > 0)
							{
								sb.AppendFormat("AND({0})", Node.SelectSingleNode("FILTERID").InnerText);
							}
							else
							{
								sb.AppendFormat("(({0})", Node.SelectSingleNode("FILTERID").InnerText);
							}
						}
					}

					// Closes the OR group so that it is balanced before it is used alone or joined
					// to the AND group.
					if (sbOrFilterID.Length > 0)
					{
						sbOrFilterID.Append(")");
					}

					if (sb.Length > 0)
					{
						// When both groups exist, the OR group is nested as one more AND term. The
						// final ")" closes the extra parenthesis opened by the "((" prefix.
						if (sbOrFilterID.Length > 0)
						{
							sb.AppendFormat("AND{0}", sbOrFilterID.ToString());
						}

						sb.Append(")");

						xmlFILTERCOMBINATION = docInputXML.CreateElement("FILTERCOMBINATION");

						xmlFILTERCOMBINATION.InnerText = sb.ToString();

						xmlInputXML.AppendChild(xmlFILTERCOMBINATION);
					}
					else if (sbOrFilterID.Length > 0)
					{
						sb.AppendFormat("{0}", sbOrFilterID.ToString());

						xmlFILTERCOMBINATION = docInputXML.CreateElement("FILTERCOMBINATION");

						xmlFILTERCOMBINATION.InnerText = sb.ToString();

						xmlInputXML.AppendChild(xmlFILTERCOMBINATION);
					}
				}

				// The caller's string is replaced by the serialized document, so its formatting
				// may differ from the input even when no element was added.
				Ps_InputXML = docInputXML.OuterXml;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Builds a relative URL whose first path segment and TenantName parameter are both the
		/// tenant name, followed by language, session and user. Example: tenant T1, language en,
		/// session S, user U gives
		/// "/T1/Common/ASPX/DefaultScene_DefaultPage.aspx?TenantName=T1&amp;Language=en&amp;SessionID=S&amp;UserID=U".
		/// The values are inserted as they are, without URL encoding.
		/// </summary>
		public string PrepareBackURLforPredefinedSearch(bool GoToDashBoardPage)
		{
			StringBuilder backURL = null;

			try
			{
				backURL = new StringBuilder();
				if (GoToDashBoardPage)
				{
					backURL.AppendFormat("/{0}/Common/ASPX/DefaultScene_DefaultPage.aspx?TenantName={0}" +
								"&Language={1}&SessionID={2}&UserID={3}", 
								base.TenantName, base.CurrentLanguage, base.SessionID, base.UserID); 
				}
				else
				{
					// When false, the URL leads to the project list page, with the same query
					// parameters.
					backURL.AppendFormat("/{0}/MarketingWorkBench/ASPX/Manage_ProjectList.aspx?TenantName={0}" +
								"&Language={1}&SessionID={2}&UserID={3}", 
								base.TenantName, base.CurrentLanguage, base.SessionID, base.UserID);
				}
						
				return backURL.ToString();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Turns one activity node into an ACTIVITY element holding a RESOURCE element for each
		/// GROUP or RESOURCECATEGORY performer type; other types are skipped. A null node gives an
		/// empty string. Names and comments pass through ALCommon.TrimAndReplaceSpecialChars, while
		/// ids, hours and flags are inserted as read. ACTIVITYID, TYPE, ISSELECTED, HOURS, COMMENTS
		/// and the referenced group or category nodes must exist, or InnerText throws on null.
		/// </summary>
		public string GetActivityResourceXML(XmlNode ActivityNode)
		{
			StringBuilder SB = null;
			XmlNodeList ActivityList = null;
			string ResourceType = null;
			string Selected = null;

			try
			{
				SB = new StringBuilder();
				if (ActivityNode != null)
				{
					SB.AppendFormat(@"<ACTIVITY ActivityID='{0}'>",
						ActivityNode.SelectSingleNode("ACTIVITYID").InnerText);

					// Only the direct ACTIVITY_PERFORMERTYPE/PERFORMERTYPE path is read, and one
					// element is produced per performer type found, in document order.
					ActivityList = ActivityNode.SelectNodes("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE");

					foreach (XmlNode XMLNode in ActivityList)
					{
						ResourceType = XMLNode.SelectSingleNode("TYPE").InnerText;
						Selected = XMLNode.SelectSingleNode("ISSELECTED").InnerText;

						// Only the exact text "1" counts as selected; any other value, including
						// an empty one, becomes "False".
						if (Selected == "1")
							Selected = "True";
						else
							Selected = "False";

						// The type comparison ignores case, so "group" and "Group" both match.
						if (string.Compare(ResourceType, "GROUP", true) == 0)
						{
							// A selected subgroup is shown as a separate element only when its id
							// differs from the root group id. Without a selected subgroup, or with
							// the same id, the else branch writes one element.
							if ((XMLNode.SelectSingleNode("PERFORMERTYPE_SELECTEDGROUP") != null) 
								&& (XMLNode.SelectSingleNode("PERFORMERTYPE_SELECTEDGROUP/GROUP/GROUPID").InnerText != XMLNode.SelectSingleNode("PERFORMERTYPE_GROUP/GROUP/GROUPID").InnerText))
							{
								// The root group is written with Selected forced to "False", so
								// that only the subgroup entry below can carry the selection.
								SB.AppendFormat(@"<RESOURCE ResourceID='{0}'  Selected='{3}' Hours='{2}' Comments='{4}' IsDeleted='{5}'>
																<RESOURCETYPE>Group</RESOURCETYPE>
                                                                <RESOURCETYPENAME>{1}</RESOURCETYPENAME></RESOURCE>",
									XMLNode.SelectSingleNode("PERFORMERTYPE_GROUP/GROUP/GROUPID").InnerText,
									ALCommon.TrimAndReplaceSpecialChars(XMLNode.SelectSingleNode("PERFORMERTYPE_GROUP/GROUP/GROUPNAME").InnerText),
									XMLNode.SelectSingleNode("HOURS").InnerText,
									"False",
									ALCommon.TrimAndReplaceSpecialChars(XMLNode.SelectSingleNode("COMMENTS").InnerText),
									XMLNode.SelectSingleNode("PERFORMERTYPE_GROUP/GROUP/ISDELETED").InnerText);

								// The subgroup entry carries the real Selected value and points
								// back to its root through RootGroupId. Its IsDeleted value is
								// taken from the root group, not from the subgroup.
								SB.AppendFormat(@"<RESOURCE ResourceID='{0}'  Selected='{3}' Hours='{2}' Comments='{4}' IsSubgroup='True' RootGroupId='{5}' IsDeleted='{6}'>
																<RESOURCETYPE>Group</RESOURCETYPE>
                                                                <RESOURCETYPENAME>{1}</RESOURCETYPENAME></RESOURCE>",
									XMLNode.SelectSingleNode("PERFORMERTYPE_SELECTEDGROUP/GROUP/GROUPID").InnerText,
									ALCommon.TrimAndReplaceSpecialChars(XMLNode.SelectSingleNode("PERFORMERTYPE_SELECTEDGROUP/GROUP/GROUPNAME").InnerText),
									XMLNode.SelectSingleNode("HOURS").InnerText,
									Selected,
									ALCommon.TrimAndReplaceSpecialChars(XMLNode.SelectSingleNode("COMMENTS").InnerText),
									XMLNode.SelectSingleNode("PERFORMERTYPE_GROUP/GROUP/GROUPID").InnerText,
									XMLNode.SelectSingleNode("PERFORMERTYPE_GROUP/GROUP/ISDELETED").InnerText);
							}
							else
							{
								SB.AppendFormat(@"<RESOURCE ResourceID='{0}'  Selected='{3}' Hours='{2}' Comments='{4}' IsDeleted='{5}'>
																<RESOURCETYPE>Group</RESOURCETYPE>
                                                                <RESOURCETYPENAME>{1}</RESOURCETYPENAME></RESOURCE>", 
									XMLNode.SelectSingleNode("PERFORMERTYPE_GROUP/GROUP/GROUPID").InnerText,
									ALCommon.TrimAndReplaceSpecialChars(XMLNode.SelectSingleNode("PERFORMERTYPE_GROUP/GROUP/GROUPNAME").InnerText),
									XMLNode.SelectSingleNode("HOURS").InnerText,
									Selected,
									ALCommon.TrimAndReplaceSpecialChars(XMLNode.SelectSingleNode("COMMENTS").InnerText),
									XMLNode.SelectSingleNode("PERFORMERTYPE_GROUP/GROUP/ISDELETED").InnerText);
							}
						}
						else if (string.Compare(ResourceType, "RESOURCECATEGORY", true) == 0)
						{
							// Resource categories follow the same split as groups: a differing
							// selected subcategory produces a root entry and a sub entry.
							if ((XMLNode.SelectSingleNode("PERFORMERTYPE_SELECTEDRESCAT") != null) 
								&& (XMLNode.SelectSingleNode("PERFORMERTYPE_SELECTEDRESCAT/RESOURCECAT/RESOURCECATID").InnerText != XMLNode.SelectSingleNode("PERFORMERTYPE_RESCAT/RESOURCECAT/RESOURCECATID").InnerText))
							{
								SB.AppendFormat(@"<RESOURCE ResourceID='{0}'  Selected='{3}' Hours='{2}' IsObsolete='{4}' Comments='{5}'>
																<RESOURCETYPE>ResourceCategory</RESOURCETYPE>
                                                                <RESOURCETYPENAME>{1}</RESOURCETYPENAME></RESOURCE>",
									XMLNode.SelectSingleNode("PERFORMERTYPE_RESCAT/RESOURCECAT/RESOURCECATID").InnerText,
									ALCommon.TrimAndReplaceSpecialChars(XMLNode.SelectSingleNode("PERFORMERTYPE_RESCAT/RESOURCECAT/RESOURCECATNAME").InnerText),
									XMLNode.SelectSingleNode("HOURS").InnerText,
									"False",
									XMLNode.SelectSingleNode("PERFORMERTYPE_RESCAT/RESOURCECAT/ISOBSOLETE").InnerText,
									ALCommon.TrimAndReplaceSpecialChars(XMLNode.SelectSingleNode("COMMENTS").InnerText));

								// Unlike the group case, IsObsolete here comes from the selected
								// subcategory's own node, and RootCatId links it to the root
								// category.
								SB.AppendFormat(@"<RESOURCE ResourceID='{0}'  Selected='{3}' Hours='{2}' IsObsolete='{4}' Comments='{5}' IsSubCat='True' RootCatId='{6}'>
																<RESOURCETYPE>ResourceCategory</RESOURCETYPE>
                                                                <RESOURCETYPENAME>{1}</RESOURCETYPENAME></RESOURCE>",
									XMLNode.SelectSingleNode("PERFORMERTYPE_SELECTEDRESCAT/RESOURCECAT/RESOURCECATID").InnerText,
									ALCommon.TrimAndReplaceSpecialChars(XMLNode.SelectSingleNode("PERFORMERTYPE_SELECTEDRESCAT/RESOURCECAT/RESOURCECATNAME").InnerText),
									XMLNode.SelectSingleNode("HOURS").InnerText,
									Selected,
									XMLNode.SelectSingleNode("PERFORMERTYPE_SELECTEDRESCAT/RESOURCECAT/ISOBSOLETE").InnerText,
									ALCommon.TrimAndReplaceSpecialChars(XMLNode.SelectSingleNode("COMMENTS").InnerText),
									XMLNode.SelectSingleNode("PERFORMERTYPE_RESCAT/RESOURCECAT/RESOURCECATID").InnerText);
							}
							else
							{
								SB.AppendFormat(@"<RESOURCE ResourceID='{0}'  Selected='{3}' Hours='{2}' IsObsolete='{4}' Comments='{5}'>
																<RESOURCETYPE>ResourceCategory</RESOURCETYPE>
                                                                <RESOURCETYPENAME>{1}</RESOURCETYPENAME></RESOURCE>",
									XMLNode.SelectSingleNode("PERFORMERTYPE_RESCAT/RESOURCECAT/RESOURCECATID").InnerText,
									ALCommon.TrimAndReplaceSpecialChars(XMLNode.SelectSingleNode("PERFORMERTYPE_RESCAT/RESOURCECAT/RESOURCECATNAME").InnerText),
									XMLNode.SelectSingleNode("HOURS").InnerText,
									Selected,
									XMLNode.SelectSingleNode("PERFORMERTYPE_RESCAT/RESOURCECAT/ISOBSOLETE").InnerText,
									ALCommon.TrimAndReplaceSpecialChars(XMLNode.SelectSingleNode("COMMENTS").InnerText));
							}
						}
					}

					// Closes ACTIVITY only when it was opened, so a null node still yields an
					// empty string.
					SB.AppendFormat(@"</ACTIVITY>");
				}
				return SB.ToString();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Lists every USER in UserDoc as an Item with its formatted display name and USERID,
		/// sorted by display name. The list is prefixed with a localized placeholder Item whose
		/// Value is None. The result is a sequence of Item elements with no single root, since the
		/// ItemList wrapper used for sorting is dropped. With no users, only the placeholder is
		/// returned.
		/// </summary>
		public string GetContributorXML(XPathDocument UserDoc)
		{
			StringBuilder sb = null;
			XmlDocument docInput;
			XPathNavigator nvgator;
			XPathNodeIterator ItrUser;
			string UserID;
			string ContributorXML, SortedXML = null;

			string FormattedUserDisplayName = null;

			XPathDocument xPathDoc = null;
			XPathExpression sortExpr;
			XPathNodeIterator iterator;
			try
			{
				sb = new StringBuilder();

				docInput = new XmlDocument();
				nvgator = UserDoc.CreateNavigator();

				ItrUser = nvgator.Select("descendant::USER");
				if (ItrUser.Count > 0)
				{
					sb.AppendFormat(@"<ItemList>");
					while (ItrUser.MoveNext())
					{
						// Each USER must have a USERID child, or reading Value throws.
						UserID = ItrUser.Current.SelectSingleNode("USERID").Value;
						FormattedUserDisplayName = ALCommon.FormatUserName(ItrUser.Current.OuterXml, base.TenantName, base.CurrentLanguage);
						// The display name is cleaned before sorting, so the order follows the
						// cleaned text. Every user item starts with Selected='No'.
						sb.AppendFormat("<Item Selected='No'><DisplayValue>{0}</DisplayValue><Value>{1}</Value></Item>",
							ALCommon.TrimAndReplaceSpecialChars(FormattedUserDisplayName), UserID);
					}
					sb.AppendFormat(@"</ItemList>");

					// The unsorted list is re-parsed so that an XPathExpression with AddSort can
					// order the items. ItemList/Item is resolved from the document root.
					xPathDoc = new XPathDocument(new StringReader(sb.ToString()));
					sortExpr = XPathExpression.Compile("ItemList/Item");

					// The sort is ascending text with no case preference. The empty language
					// argument leaves the collation at its default.
					sortExpr.AddSort("DisplayValue", XmlSortOrder.Ascending, XmlCaseOrder.None, "", XmlDataType.Text);

					iterator = xPathDoc.CreateNavigator().Select(sortExpr);
					while (iterator.MoveNext())
					{
						// Items are concatenated in sorted order; SortedXML starts as null, and
						// concatenating null with a string yields that string.
						SortedXML = SortedXML + iterator.Current.OuterXml;
					}

					// The placeholder always comes first and is the only item marked
					// Selected='Yes'.
					ContributorXML = "<Item Selected='Yes'><DisplayValue>" +
						Localization.GetString("ALResource", base.TenantName, "MWB_Manage_AssignContributor_SelectContributor_Shared") +
						"</DisplayValue><Value>None</Value></Item>" + SortedXML;
				}
				else
				{
					ContributorXML = "<Item Selected='Yes'><DisplayValue>" +
						Localization.GetString("ALResource", base.TenantName, "MWB_Manage_AssignContributor_SelectContributor_Shared") +
						"</DisplayValue><Value>None</Value></Item>";
				}

				return ContributorXML;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Reads a group search output. It returns the id of the first GROUP and a
		/// SEARCHOUTPUTXML/USERCOLLECTION wrapper holding copies of the member USER elements. The
		/// user path is selected from the root, so members of every GROUP in the collection are
		/// included, not just the first one. A null GroupXML gives a null GroupID and an empty
		/// UserCollectionXML.
		/// </summary>
		public void GetGroupIDAndUserXML(string GroupXML, out string UserCollectionXML, out string GroupID)
		{
			XPathDocument docReader;
			XPathNavigator nvgator;
			StringBuilder sb;
			XPathNodeIterator Itr;

			try
			{
				sb = new StringBuilder();
				GroupID = null;

				if(GroupXML!=null)
				{
					docReader = new XPathDocument(new StringReader(GroupXML));
					nvgator = docReader.CreateNavigator();

					// When no GROUPID exists, GroupID stays null while the user collection is
					// still built.
					if (nvgator.SelectSingleNode("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP/GROUPID") != null)
						GroupID = nvgator.SelectSingleNode("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP/GROUPID").Value;

					Itr = nvgator.Select("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP/GROUP_MEMBERUSER/USER");

					// The wrapper is written even with no members, giving an empty USERCOLLECTION
					// element.
					sb.Append("<SEARCHOUTPUTXML><USERCOLLECTION>");
					while (Itr.MoveNext())
					{
						sb.Append(Itr.Current.OuterXml);
					}
					sb.Append("</USERCOLLECTION></SEARCHOUTPUTXML>");
				}
				UserCollectionXML = sb.ToString();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		
		/// <summary>
		/// Finds the first RESOURCE marked Selected='True' under the ACTIVITY whose ActivityID
		/// matches StepID. It returns that resource's ResourceID and its RESOURCETYPENAME through
		/// SelectedResName. A null document or no match gives "NONE" and a null name. For a
		/// subgroup or subcategory pair written by GetActivityResourceXML, the root entry is marked
		/// False, so the sub entry's id is the one returned.
		/// </summary>
		public string GetSelectedActivityResourceID(XPathDocument ActResDoc, string StepID, out string SelectedResName)
		{
			XPathNavigator nvGatorSelectedResource;
			StringBuilder sbXpath;

			try
			{
				sbXpath = new StringBuilder();
				SelectedResName = null;

				if (ActResDoc != null)
				{
					// StepID is inserted without quotes, so a numeric StepID such as 12 makes
					// XPath compare ActivityID as a number. An empty StepID leaves an invalid
					// expression, and the select throws.
					sbXpath.AppendFormat("ACTIVITYCOLLECTION/ACTIVITY[@ActivityID={0}]/RESOURCE[@Selected='True']", StepID);
					// XPath expression for getting the selected resource id
					nvGatorSelectedResource = ActResDoc.CreateNavigator();
					nvGatorSelectedResource = nvGatorSelectedResource.SelectSingleNode(sbXpath.ToString());

					if (nvGatorSelectedResource != null)
					{
						// A matched RESOURCE must have a RESOURCETYPENAME child; the elements
						// built by GetActivityResourceXML always have one.
						SelectedResName = nvGatorSelectedResource.SelectSingleNode("RESOURCETYPENAME").Value;

						return nvGatorSelectedResource.GetAttribute("ResourceID", "");
					}
				}

				return "NONE";
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Picks the form configuration file for a screen. The file path is built from the tenant,
		/// the "MarketingWorkBench" module and the form name plus "_FormConfiguration". A dynamic
		/// form wins only when its name is non-empty and its file exists; otherwise the built-in
		/// form's path is returned without checking that file. strSelectedFormName reports which
		/// form was chosen. Example: built-in X and dynamic Y with no Y_FormConfiguration file
		/// return X's path and "X".
		/// </summary>
		public string GetFormConfigXMLPath(string BuiltInFormName, string DynamicFormName, out string strSelectedFormName)
		{
			StringBuilder ConfigFilePath = null, DefaultConfigFilePath = null;
			string InstalledDir = null, DefaultFormConfigFileName = null, FormConfigFileName = null;

			try
			{
				ConfigFilePath = new StringBuilder();
				DefaultConfigFilePath = new StringBuilder();

				InstalledDir = ALSolutionCommon.GetInstallationDir();

				DefaultFormConfigFileName = BuiltInFormName + "_FormConfiguration";
				// The default path is always computed first, so the fallback is ready whenever the
				// dynamic file is missing.
				DefaultConfigFilePath.Append(ALSolutionCommon.GetFormConfigurationXMLPath(base.TenantName, "MarketingWorkBench", DefaultFormConfigFileName));

				// A null or empty dynamic name skips the existence check and goes straight to the
				// built-in form.
				if ((DynamicFormName != null) && (DynamicFormName != ""))
				{
					FormConfigFileName = DynamicFormName + "_FormConfiguration";
					ConfigFilePath.Append(ALSolutionCommon.GetFormConfigurationXMLPath(base.TenantName, "MarketingWorkBench", FormConfigFileName));
					// File.Exists also returns false when the path cannot be accessed, and that
					// case falls back to the built-in form as well.
					if (File.Exists(ConfigFilePath.ToString()))
					{
						strSelectedFormName = DynamicFormName;
						return ConfigFilePath.ToString();
					}
				}

				strSelectedFormName = BuiltInFormName;
				return DefaultConfigFilePath.ToString();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}
}

/*
 * Builds, as one string, an XML search request for workflow process records whose
 * WORKFLOWPROCESSID is in a list the caller supplies, together with related records reached
 * through named, nested relationships. The root SEARCH element opens with a SESSIONINFO element
 * whose four attributes are filled from the facade instance's SessionID, UserID, TenantName and
 * CurrentLanguage, read at the moment the method runs. Those four values and the ID list are the
 * only variable parts; every other element, field name, alias, sort order, flag and relationship
 * nesting is fixed text. Nothing is sent, parsed or checked here: the caller receives the text and
 * decides what to do with it.
 */
using System.Text;
namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    #region #UG_COMMON#

    public partial class MktgWorkBenchFacadeClass : Welbeza.Solutions.Facade.CommonFacade.BaseFacade
    {
        /// <summary>
        /// Returns the finished request text. The str_TaskProcessIDs value is placed verbatim
        /// between the parentheses of the single IN filter, so the caller supplies the list
        /// contents already written in the form that filter reads; for example, passing "101,102"
        /// gives (101,102) inside EXPRESSIONVALUE. An empty string gives (), and so does null,
        /// because C# string concatenation treats a null operand as empty. The method writes no
        /// fields and keeps nothing between calls, so the same IDs and the same session values
        /// always give identical text.
        /// </summary>
        private string getSearchXMLForDeliverableGrid_Task(string str_TaskProcessIDs)
        {
            // Declared null and assigned on the very next line. The builder receives exactly one
            // Append, so it only ever holds the single concatenated literal below.
            StringBuilder _stbxml = null;
            // 1000 is only the starting capacity. The appended text is several thousand characters
            // long, so StringBuilder enlarges its buffer during the Append, and this number has no
            // effect on the returned string.
            _stbxml = new StringBuilder(1000);
            // The @ verbatim literals keep every newline, space and tab as written, so the output
            // carries this indentation, and a consumer must accept whitespace between elements.
            // Attribute values sit in single quotes. The request selects four process fields, then
            // nests PROCESS_INFORMATION for definition IDs, and PROCESS_ACTIVITY, whose rows sort
            // ascending by STARTDATE with ties broken by SEQUENCENUMBER. PROCESS_ACTIVITY in turn
            // nests information, performer type, contributor (with RESOURCEDEF_USER beneath it),
            // primary contributor and resource request relationships. STATUS, REVIEWSTATUS and the
            // name fields recur under the same aliases at several levels and are told apart only
            // by their enclosing RELATIONSHIP.
            _stbxml.Append(@"<SEARCH>
                                    <SESSIONINFO SessionID='" + this.SessionID + @"' UserID='" + this.UserID + @"' TenantName='" + this.TenantName + @"' Language='" + this.CurrentLanguage + @"'/>
                                    <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                    <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                    <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <FILTERLIST>
                                            <FILTER>
	                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
	                                            <OPERATOR>IN</OPERATOR>
	                                            <EXPRESSIONVALUE>(" + str_TaskProcessIDs + @")</EXPRESSIONVALUE>
	                                            <FILTERID>1</FILTERID>
	                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>
                                        <SELECTLIST>
                                            <EXPRESSION>
	                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
	                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
	                                            <FIELDNAME>PROCESSNAME</FIELDNAME>
	                                            <ALIAS>PROCESSNAME</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
	                                            <FIELDNAME>STATUS</FIELDNAME>
	                                            <ALIAS>STATUS</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
	                                            <FIELDNAME>REVIEWSTATUS</FIELDNAME>
	                                            <ALIAS>REVIEWSTATUS</ALIAS>
                                            </EXPRESSION>
                                        </SELECTLIST>
                                        <RELATIONSHIP NAME='PROCESS_INFORMATION'>
			                                <SELECTLIST>
				                                <EXPRESSION>
					                                <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
					                                <ALIAS>PROCESSDEFINITIONID</ALIAS>
				                                </EXPRESSION>
				                                <EXPRESSION>
					                                <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
					                                <ALIAS>PACKAGEDEFINITIONID</ALIAS>
				                                </EXPRESSION>
			                                </SELECTLIST>
		                                </RELATIONSHIP>                                        
                                        <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                            <SORTLIST>
	                                            <SORTEXPRESSION>
		                                            <SORTORDER>ASC</SORTORDER>
		                                            <COLUMNNAME>STARTDATE</COLUMNNAME>
	                                            </SORTEXPRESSION>
	                                            <SORTEXPRESSION>
		                                            <SORTORDER>ASC</SORTORDER>
		                                            <COLUMNNAME>SEQUENCENUMBER</COLUMNNAME>
	                                            </SORTEXPRESSION>
                                            </SORTLIST>
                                            <SELECTLIST>
	                                            <EXPRESSION>
		                                            <FIELDNAME>STARTACTIVITY</FIELDNAME>
		                                            <ALIAS>STARTACTIVITY</ALIAS>
	                                            </EXPRESSION>
	                                            <EXPRESSION>
		                                            <FIELDNAME>ENDACTIVITY</FIELDNAME>
		                                            <ALIAS>ENDACTIVITY</ALIAS>
	                                            </EXPRESSION>
	                                            <EXPRESSION>
		                                            <FIELDNAME>STARTDATE</FIELDNAME>
		                                            <ALIAS>STARTDATE</ALIAS>
	                                            </EXPRESSION>
	                                            <EXPRESSION>
		                                            <FIELDNAME>DUEDATE</FIELDNAME>
		                                            <ALIAS>DUEDATE</ALIAS>
	                                            </EXPRESSION>
                                                <EXPRESSION>
							                        <FIELDNAME>BASESTARTDATE</FIELDNAME>
							                        <ALIAS>BASESTARTDATE</ALIAS>
						                        </EXPRESSION>
                                                <EXPRESSION>
							                        <FIELDNAME>BASEENDDATE</FIELDNAME>
							                        <ALIAS>BASEENDDATE</ALIAS>
						                        </EXPRESSION>
	                                            <EXPRESSION>
		                                            <FIELDNAME>SEQUENCENUMBER</FIELDNAME>
		                                            <ALIAS>SEQUENCENUMBER</ALIAS>
	                                            </EXPRESSION>
	                                            <EXPRESSION>
		                                            <FIELDNAME>ACTUALENDDATE</FIELDNAME>
		                                            <ALIAS>ACTUALENDDATE</ALIAS>
	                                            </EXPRESSION>
	                                            <EXPRESSION>
		                                            <FIELDNAME>ACTIVITYNAME</FIELDNAME>
		                                            <ALIAS>ACTIVITYNAME</ALIAS>
	                                            </EXPRESSION>
	                                            <EXPRESSION>
		                                            <FIELDNAME>STATUS</FIELDNAME>
		                                            <ALIAS>STATUS</ALIAS>
	                                            </EXPRESSION>
                                                <EXPRESSION>
		                                            <FIELDNAME>INSTRUCTIONS</FIELDNAME>
		                                            <ALIAS>INSTRUCTIONS</ALIAS>
	                                            </EXPRESSION>
                                                 <EXPRESSION>
	                                                <FIELDNAME>REVIEWSTATUS</FIELDNAME>
	                                                <ALIAS>REVIEWSTATUS</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
	                                            <SELECTLIST>
		                                            <EXPRESSION>
			                                            <FIELDNAME>PERCENTDONE</FIELDNAME>
			                                            <ALIAS>PERCENTDONE</ALIAS>
		                                            </EXPRESSION>
		                                            <EXPRESSION>
			                                            <FIELDNAME>STARTMODE</FIELDNAME>
			                                            <ALIAS>STARTMODE</ALIAS>
		                                            </EXPRESSION>
	                                            </SELECTLIST>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='ACTIVITY_PERFORMERTYPE'>                                                                
                                                <SELECTLIST>
							                        <EXPRESSION>
								                        <FIELDNAME>PERFORMERTYPEID</FIELDNAME>
								                        <ALIAS>PERFORMERTYPEID</ALIAS>
							                        </EXPRESSION>
							                        <EXPRESSION>
								                        <FIELDNAME>TYPE</FIELDNAME>
								                        <ALIAS>TYPE</ALIAS>
							                        </EXPRESSION>
                                                    <EXPRESSION>
								                        <FIELDNAME>ISSELECTED</FIELDNAME>
								                        <ALIAS>ISSELECTED</ALIAS>
							                        </EXPRESSION>
						                        </SELECTLIST>															                        				                                            
                                            </RELATIONSHIP>                                            
                                            <RELATIONSHIP NAME='ACTIVITY_CONTRIBUTOR'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>FIRSTNAME</FIELDNAME>
                                                        <ALIAS>FIRSTNAME</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
		                                                <FIELDNAME>LASTNAME</FIELDNAME>
		                                                <ALIAS>LASTNAME</ALIAS>
	                                                </EXPRESSION>
	                                                <EXPRESSION>
		                                                <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
		                                                <ALIAS>MIDDLEINITIAL</ALIAS>
	                                                </EXPRESSION>
	                                                <EXPRESSION>
		                                                <FIELDNAME>LOGINNAME</FIELDNAME>
		                                                <ALIAS>LOGINNAME</ALIAS>
	                                                </EXPRESSION> 
                                                    <EXPRESSION>
                                                        <FIELDNAME>EMAILID</FIELDNAME>
                                                        <ALIAS>EMAILID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>STATUS</FIELDNAME>
                                                        <ALIAS>STATUS</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='RESOURCEDEF_USER'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
		                                                    <FIELDNAME>RESDEFNAME</FIELDNAME>
		                                                    <ALIAS>RESDEFNAME</ALIAS>
	                                                    </EXPRESSION>
                                                        <EXPRESSION>
		                                                    <FIELDNAME>ISOBSOLETE</FIELDNAME>
		                                                    <ALIAS>ISOBSOLETE</ALIAS>
	                                                    </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='ACTIVITY_PRIMARYCONTRIBUTOR'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>FIRSTNAME</FIELDNAME>
                                                        <ALIAS>FIRSTNAME</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
							                            <FIELDNAME>LASTNAME</FIELDNAME>
							                            <ALIAS>LASTNAME</ALIAS>
						                            </EXPRESSION>
						                            <EXPRESSION>
							                            <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
							                            <ALIAS>MIDDLEINITIAL</ALIAS>
						                            </EXPRESSION>
						                            <EXPRESSION>
							                            <FIELDNAME>LOGINNAME</FIELDNAME>
							                            <ALIAS>LOGINNAME</ALIAS>
						                            </EXPRESSION>
													<EXPRESSION>
														<FIELDNAME>EMAILID</FIELDNAME>
														<ALIAS>EMAILID</ALIAS>
													</EXPRESSION>
                                                    <EXPRESSION>
														<FIELDNAME>STATUS</FIELDNAME>
														<ALIAS>STATUS</ALIAS>
													</EXPRESSION>
                                                </SELECTLIST>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='ACTIVITY_RESOURCEREQUEST'>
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
                                            </RELATIONSHIP>
                                        </RELATIONSHIP>
                                    </TARGETENTITY>
                                </SEARCH>");
            // The returned text begins with the SEARCH start tag and ends with its closing tag,
            // with no XML declaration before it, so it forms one root element that includes the
            // literal's line breaks and indentation. Changing a FIELDNAME, ALIAS, RELATIONSHIP
            // NAME or the nesting in the literal changes the request every caller receives, since
            // no part of it is built anywhere else in this method.
            return _stbxml.ToString();
        }
    }

    #endregion
}

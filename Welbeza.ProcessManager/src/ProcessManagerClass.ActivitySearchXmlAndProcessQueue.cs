/*
 * Builds the XML request texts that query workflow activities and processes, and posts
 * status-change notices to a media queue. Two builders return a search request as a string. One is
 * keyed by activity id and the other by process id, and neither sends what it builds, so a caller
 * must pass the text on. The queue method is the only one here that calls out, through a router it
 * creates and an id it reads from UniqueID. All three read SessionID, UserID, TenantName and
 * CurrentLanguage from the base class at the moment they run, and each works only on locals it
 * creates.
 */
using System.Text;

namespace Welbeza.ProcessManager
{
	public partial class ProcessManagerClass : WelbezaBase
	{
        /// <summary>
        /// Builds the search request that loads one activity by ACTIVITYID along with the graph
        /// around it. It returns the SUBFLOWACTIVITY link (process id and status) and the owning
        /// process through PROCESS_ACTIVITY, with that process's status, solution name and
        /// PROCESS_INFORMATION finish mode. From the owning process it also returns every activity
        /// with its TRANSITIONRESTRICTIONSFORACTIVITY, and every transition with its FROMACTIVITY
        /// and TOACTIVITY ends. It also returns the activity's own ACTIVITY_INFORMATION. The result
        /// is only text; this method does not send it.
        /// </summary>
        private string getSearchXMLForActivity(string str_ActivityID)
        {

            // Each call fills its own builder, so two calls on the same instance produce
            // independent strings and never append to each other's text. The null start value is
            // replaced on the next statement, before anything reads the variable.
            System.Text.StringBuilder searchXML = null;

            // 100 is only a starting capacity. The builder grows to hold the template, which is
            // many times longer.
            searchXML = new System.Text.StringBuilder(100);


            // The template is a composite format string, so {0} to {4} are positional. {0} is the
            // activity id in the filter, and {1} to {4} are session id, user id, tenant name and
            // language in the SESSIONINFO attributes. The argument list below must keep that
            // order: swapping two arguments silently puts the wrong value in the wrong attribute.
            // Any literal brace added to the template must be doubled as {{ or }}, or AppendFormat
            // throws FormatException. An index above {4} also throws, because only five arguments
            // are passed.
            searchXML.AppendFormat(@"<SEARCH>
	                                    <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
	                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <SESSIONINFO SessionID='{1}' UserID='{2}' TenantName='{3}' Language='{4}'/>
	                                    <TARGETENTITY>
		                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                    <SELECTLIST>
			                                    <EXPRESSION>
				                                    <FIELDNAME>ACTIVITYID</FIELDNAME>
				                                    <ALIAS>ACTIVITYID</ALIAS>
			                                    </EXPRESSION>
			                                    <EXPRESSION>
				                                    <FIELDNAME>STATUS</FIELDNAME>
				                                    <ALIAS>STATUS</ALIAS>
			                                    </EXPRESSION>
			                                    <EXPRESSION>
				                                    <FIELDNAME>STARTACTIVITY</FIELDNAME>
				                                    <ALIAS>STARTACTIVITY</ALIAS>
			                                    </EXPRESSION>
			                                    <EXPRESSION>
				                                    <FIELDNAME>ENDACTIVITY</FIELDNAME>
				                                    <ALIAS>ENDACTIVITY</ALIAS>
			                                    </EXPRESSION>
			                                    <EXPRESSION>
				                                    <FIELDNAME>ACTIVITYTYPE</FIELDNAME>
				                                    <ALIAS>ACTIVITYTYPE</ALIAS>
			                                    </EXPRESSION>
			                                    <EXPRESSION>
				                                    <FIELDNAME>IMPLEMENTATIONTYPE</FIELDNAME>
				                                    <ALIAS>IMPLEMENTATIONTYPE</ALIAS>
			                                    </EXPRESSION>
			                                    <EXPRESSION>
				                                    <FIELDNAME>TASKTYPE</FIELDNAME>
				                                    <ALIAS>TASKTYPE</ALIAS>
			                                    </EXPRESSION>
		                                    </SELECTLIST>
		                                    <FILTERLIST>
			                                    <FILTER>
				                                    <EXPRESSION>ACTIVITYID</EXPRESSION>
				                                    <OPERATOR>EQUALTO</OPERATOR>
				                                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                    <FILTERID>1</FILTERID>
			                                    </FILTER>
		                                    </FILTERLIST>
		                                    <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
			                                    <SELECTLIST>
				                                    <EXPRESSION>
					                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
					                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>
				                                    </EXPRESSION>
                                                    <EXPRESSION>
					                                    <FIELDNAME>STATUS</FIELDNAME>
					                                    <ALIAS>STATUS</ALIAS>
				                                    </EXPRESSION>
			                                    </SELECTLIST>
		                                    </RELATIONSHIP>
		                                    <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
			                                    <SELECTLIST>
				                                    <EXPRESSION>
					                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
					                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>
				                                    </EXPRESSION>
				                                    <EXPRESSION>
					                                    <FIELDNAME>STATUS</FIELDNAME>
					                                    <ALIAS>STATUS</ALIAS>
				                                    </EXPRESSION>
				                                    <EXPRESSION>
					                                    <FIELDNAME>SOLUTIONNAME</FIELDNAME>
					                                    <ALIAS>SOLUTIONNAME</ALIAS>
				                                    </EXPRESSION>
			                                    </SELECTLIST>
			                                    <RELATIONSHIP NAME='PROCESS_INFORMATION'>
				                                    <SELECTLIST>
					                                    <EXPRESSION>
						                                    <FIELDNAME>FINISHMODE</FIELDNAME>
						                                    <ALIAS>FINISHMODE</ALIAS>
					                                    </EXPRESSION>
				                                    </SELECTLIST>
			                                    </RELATIONSHIP>
                                                <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                                    <SELECTLIST>
					                                    <EXPRESSION>
						                                    <FIELDNAME>ACTIVITYID</FIELDNAME>
						                                    <ALIAS>ACTIVITYID</ALIAS>
					                                    </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>STARTDATE</FIELDNAME>
                                                            <ALIAS>STARTDATE</ALIAS>
                                                        </EXPRESSION>
			                                            <EXPRESSION>
				                                            <FIELDNAME>STARTACTIVITY</FIELDNAME>
				                                            <ALIAS>STARTACTIVITY</ALIAS>
			                                            </EXPRESSION>
			                                            <EXPRESSION>
				                                            <FIELDNAME>ENDACTIVITY</FIELDNAME>
				                                            <ALIAS>ENDACTIVITY</ALIAS>
			                                            </EXPRESSION>
			                                            <EXPRESSION>
				                                            <FIELDNAME>ACTIVITYTYPE</FIELDNAME>
				                                            <ALIAS>ACTIVITYTYPE</ALIAS>
			                                            </EXPRESSION>
			                                            <EXPRESSION>
				                                            <FIELDNAME>TASKTYPE</FIELDNAME>
				                                            <ALIAS>TASKTYPE</ALIAS>
			                                            </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='TRANSITIONRESTRICTIONSFORACTIVITY'/>
                                                </RELATIONSHIP>                
			                                    <RELATIONSHIP NAME='PROCESS_TRANSITION'>
				                                    <SELECTLIST>
					                                    <EXPRESSION>
						                                    <FIELDNAME>TRANSITIONID</FIELDNAME>
						                                    <ALIAS>TRANSITIONID</ALIAS>
					                                    </EXPRESSION>
				                                    </SELECTLIST>
				                                    <RELATIONSHIP NAME='FROMACTIVITY'>
					                                    <SELECTLIST>
						                                    <EXPRESSION>
							                                    <FIELDNAME>ACTIVITYID</FIELDNAME>
							                                    <ALIAS>ACTIVITYID</ALIAS>
						                                    </EXPRESSION>
						                                    <EXPRESSION>
							                                    <FIELDNAME>STATUS</FIELDNAME>
							                                    <ALIAS>STATUS</ALIAS>
						                                    </EXPRESSION>
						                                    <EXPRESSION>
							                                    <FIELDNAME>STARTACTIVITY</FIELDNAME>
							                                    <ALIAS>STARTACTIVITY</ALIAS>
						                                    </EXPRESSION>
						                                    <EXPRESSION>
							                                    <FIELDNAME>ENDACTIVITY</FIELDNAME>
							                                    <ALIAS>ENDACTIVITY</ALIAS>
						                                    </EXPRESSION>
					                                    </SELECTLIST>
				                                    </RELATIONSHIP>
				                                    <RELATIONSHIP NAME='TOACTIVITY'>
					                                    <SELECTLIST>
						                                    <EXPRESSION>
							                                    <FIELDNAME>ACTIVITYID</FIELDNAME>
							                                    <ALIAS>ACTIVITYID</ALIAS>
						                                    </EXPRESSION>
						                                    <EXPRESSION>
							                                    <FIELDNAME>STATUS</FIELDNAME>
							                                    <ALIAS>STATUS</ALIAS>
						                                    </EXPRESSION>
						                                    <EXPRESSION>
							                                    <FIELDNAME>STARTACTIVITY</FIELDNAME>
							                                    <ALIAS>STARTACTIVITY</ALIAS>
						                                    </EXPRESSION>
						                                    <EXPRESSION>
							                                    <FIELDNAME>ENDACTIVITY</FIELDNAME>
							                                    <ALIAS>ENDACTIVITY</ALIAS>
						                                    </EXPRESSION>
                                                            <EXPRESSION>
				                                                <FIELDNAME>TASKTYPE</FIELDNAME>
				                                                <ALIAS>TASKTYPE</ALIAS>
			                                                </EXPRESSION>
					                                    </SELECTLIST>
					                                    <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
						                                    <SELECTLIST>
							                                    <EXPRESSION>
								                                    <FIELDNAME>STARTMODE</FIELDNAME>
								                                    <ALIAS>STARTMODE</ALIAS>
							                                    </EXPRESSION>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>FINISHMODE</FIELDNAME>
				                                                    <ALIAS>FINISHMODE</ALIAS>
			                                                    </EXPRESSION>
                                                                <EXPRESSION>
				                                                    <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
				                                                    <ALIAS>PACKAGEDEFINITIONID</ALIAS>
			                                                    </EXPRESSION>
                                                                <EXPRESSION>
				                                                    <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
				                                                    <ALIAS>PROCESSDEFINITIONID</ALIAS>
			                                                    </EXPRESSION>
                                                                <EXPRESSION>
				                                                    <FIELDNAME>ACTIVITYDEFINITIONID</FIELDNAME>
				                                                    <ALIAS>ACTIVITYDEFINITIONID</ALIAS>
			                                                    </EXPRESSION>
                                                                 <EXPRESSION>
					                                                <FIELDNAME>DURATION</FIELDNAME>
					                                                <ALIAS>DURATION</ALIAS>
				                                                 </EXPRESSION>
						                                    </SELECTLIST>
					                                    </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
						                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
				                                    </RELATIONSHIP>
			                                    </RELATIONSHIP>
		                                    </RELATIONSHIP>
                                            <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
	                                            <SELECTLIST>
		                                            <EXPRESSION>
			                                            <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
			                                            <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
		                                            </EXPRESSION>
		                                            <EXPRESSION>
			                                            <FIELDNAME>STARTMODE</FIELDNAME>
			                                            <ALIAS>STARTMODE</ALIAS>
		                                            </EXPRESSION>
		                                            <EXPRESSION>
			                                            <FIELDNAME>FINISHMODE</FIELDNAME>
			                                            <ALIAS>FINISHMODE</ALIAS>
		                                            </EXPRESSION>
                                                    <EXPRESSION>
			                                            <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
			                                            <ALIAS>PACKAGEDEFINITIONID</ALIAS>
		                                            </EXPRESSION>
                                                    <EXPRESSION>
			                                            <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
			                                            <ALIAS>PROCESSDEFINITIONID</ALIAS>
		                                            </EXPRESSION>
                                                    <EXPRESSION>
			                                            <FIELDNAME>ACTIVITYDEFINITIONID</FIELDNAME>
			                                            <ALIAS>ACTIVITYDEFINITIONID</ALIAS>
		                                            </EXPRESSION>
                                                     <EXPRESSION>
					                                    <FIELDNAME>DURATION</FIELDNAME>
					                                    <ALIAS>DURATION</ALIAS>
				                                     </EXPRESSION>
	                                            </SELECTLIST>
	                                            </RELATIONSHIP>
	                                    </TARGETENTITY>
                                    </SEARCH>", str_ActivityID,
                                                base.SessionID.ToString(),
                                                base.UserID.ToString(),
                                                base.TenantName,
                                                base.CurrentLanguage
                                        );
                                        // Returns the filled template. A null str_ActivityID
                                        // formats as an empty EXPRESSIONVALUE rather than
                                        // throwing.
                                        return searchXML.ToString();
        }

        /// <summary>
        /// Builds one status-change notice for a workflow instance and posts it to the
        /// PROCESSMANAGERINFRASTRUCTURE queue through MediaRequestRouter. It returns whatever
        /// receipt string the router gives back. The notice is a run of seven sibling elements with
        /// no enclosing root element, so whatever reads it must accept a fragment. Each call
        /// creates its own router and reads a fresh value from UniqueID, so nothing is shared
        /// between calls.
        /// </summary>
        private string AddMessageToProcessInfrastructureQ(string str_InstanceID, string str_InstanceType, string str_PrevStatus, string str_NewStatus, string str_SolutionName, string str_Event, bool TransferData)
        {
            // The router is created only after the notice text is complete, so an exception raised
            // while building the text comes before any router exists. The variable lives only for
            // this call and is not stored on the instance, so a later call builds a new router
            // from whatever session values the base class holds by then.
            MediaRequestRouter pcc = null;
            // Holds the notice text that becomes the first argument to
            // SendRequestToMediaProcessor. Nothing is appended after the single AppendFormat call,
            // so the text sent is exactly that call's output, with no separators or line breaks
            // between the seven elements.
            System.Text.StringBuilder InfraMessage = null;
            // Stays null until SendRequestToMediaProcessor returns. The method has no try or
            // catch, so if the router constructor, UniqueID.Read or the send throws, the exception
            // reaches the caller and no receipt is returned.
            string str_MessageReceipt = null;
            // The 0 is needed because C# requires a ref argument to be definitely assigned before
            // the call, unlike an out argument. If UniqueID.Read leaves the value untouched, the
            // third argument sent is "0". As a ulong it ranges from 0 to 18446744073709551615, and
            // ToString writes it with no sign and no group separators, so that argument is at most
            // 20 digits long.
            ulong l_ProcessID = 0;

            // 100 is only a starting capacity and is always exceeded. The fourteen fixed tags come
            // to 175 characters (25 for INSTANCEID, 29 for INSTANCETYPE, 25 for PREVSTATUS, 23 for
            // NEWSTATUS, 29 for SOLUTIONNAME, 29 for TRANSFERDATA and 15 for EVENT). "True" or
            // "False" adds 4 or 5 more, so even with every string argument empty the notice is at
            // least 179 characters, and the builder enlarges its buffer.
            InfraMessage = new System.Text.StringBuilder(100);

            // Element order is fixed: INSTANCEID, INSTANCETYPE, PREVSTATUS, NEWSTATUS,
            // SOLUTIONNAME, TRANSFERDATA, EVENT. A null string argument is concatenated as empty,
            // so it gives an empty element such as <EVENT></EVENT> rather than an exception.
            // TransferData is written with bool.ToString, which yields "True" or "False" with a
            // capital first letter. For example, instance "42", type "PROCESS", statuses "RUNNING"
            // and "COMPLETED", solution "S1", event "E" and true give
            // <INSTANCEID>42</INSTANCEID><INSTANCETYPE>PROCESS</INSTANCETYPE>…<TRANSFERDATA>True</TRANSFERDATA><EVENT>E</EVENT>.
            InfraMessage.AppendFormat("<INSTANCEID>" + str_InstanceID+ "</INSTANCEID>"
                                        + "<INSTANCETYPE>" + str_InstanceType + "</INSTANCETYPE>"
                                        + "<PREVSTATUS>" + str_PrevStatus + "</PREVSTATUS>"
                                        + "<NEWSTATUS>" + str_NewStatus + "</NEWSTATUS>"
                                        + "<SOLUTIONNAME>" + str_SolutionName + "</SOLUTIONNAME>"
                                        + "<TRANSFERDATA>" + TransferData.ToString() + "</TRANSFERDATA>"
                                        + "<EVENT>" + str_Event + "</EVENT>");

            // The router is built from the same tenant, user, session and language as the
            // searches, with "PROCESSMANAGER" as the last argument. Note that its argument order
            // (tenant, user, session, language) differs from the SESSIONINFO attribute order used
            // in the search templates.
            pcc = new MediaRequestRouter(base.TenantName, base.UserID.ToString(), base.SessionID.ToString(), base.CurrentLanguage, "PROCESSMANAGER");

            // l_ProcessID starts at 0 and is passed by reference, so it holds whatever
            // UniqueID.Read leaves in it. It is then sent as decimal text, for example 1057
            // becomes "1057".
            UniqueID.Read(ref l_ProcessID);

            // The queue name "PROCESSMANAGERINFRASTRUCTURE" and the empty last argument are passed
            // as literals. The generated id goes in as the third argument.
            str_MessageReceipt = pcc.SendRequestToMediaProcessor(InfraMessage.ToString(), "PROCESSMANAGERINFRASTRUCTURE", l_ProcessID.ToString(), "");

            // The receipt is returned as received, without any check here. Callers decide what an
            // empty or null receipt means.
            return str_MessageReceipt;

        }

        /// <summary>
        /// Builds the search request that loads one WORKFLOWPROCESS by WORKFLOWPROCESSID, for use
        /// when a process changes status. It returns the process's status and solution name, and
        /// its PROCESS_INFORMATION package and process definition ids. It also returns the
        /// SUBFLOWACTIVITY links that point at it (activity id and status). Finally, it returns
        /// each of its activities through PROCESS_ACTIVITY, with ACTIVITY_INFORMATION definition
        /// ids and each activity's own SUBFLOWACTIVITY.
        /// </summary>
        private string getSearchXMLforProcessStatusChanged(string str_ProcessID)
        {
            // This template differs from the activity search in two places. It puts SESSIONINFO
            // before AUTHORIZATIONREQUIRED rather than after it, and it puts FILTERLIST after all
            // the relationships rather than straight after the top-level SELECTLIST. An edit that
            // moves elements in one builder leaves the other's order as it is.
            System.Text.StringBuilder searchXML = null;
            // As in the other builders, 100 is only an initial capacity; the template is far
            // longer, so the builder grows during the single Append. The whole string, session
            // values and process id included, is concatenated before Append runs. For example, a
            // str_ProcessID of "7" yields <EXPRESSIONVALUE>7</EXPRESSIONVALUE> inside the filter
            // that compares WORKFLOWPROCESSID with EQUALTO.
            searchXML = new System.Text.StringBuilder(100);
            // Unlike the activity search, this one is built by plain concatenation and Append, not
            // AppendFormat. Braces in this template need no doubling, and the session values and
            // str_ProcessID go in verbatim. A null in any of them becomes an empty attribute or an
            // empty EXPRESSIONVALUE.
            searchXML.Append(@"<SEARCH>
	                                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                                <SESSIONINFO SessionID='" + base.SessionID.ToString() + "' UserID='" + base.UserID.ToString() + "' TenantName='" + base.TenantName + "' Language='" + base.CurrentLanguage + @"'/>
	                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                            <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                            </EXPRESSION>
			                                            <EXPRESSION>
				                                            <FIELDNAME>STATUS</FIELDNAME>
				                                            <ALIAS>STATUS</ALIAS>
			                                            </EXPRESSION>
                                                        <EXPRESSION>
				                                            <FIELDNAME>SOLUTIONNAME</FIELDNAME>
				                                            <ALIAS>SOLUTIONNAME</ALIAS>
			                                            </EXPRESSION>
		                                            </SELECTLIST>
                                                    <RELATIONSHIP NAME='PROCESS_INFORMATION'>
				                                            <SELECTLIST>				                                            
                                                                <EXPRESSION>
						                                            <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
						                                            <ALIAS>PACKAGEDEFINITIONID</ALIAS>
					                                            </EXPRESSION>
                                                                 <EXPRESSION>
						                                            <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
						                                            <ALIAS>PROCESSDEFINITIONID</ALIAS>
					                                            </EXPRESSION>                                                                 
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
		                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                            <ALIAS>ACTIVITYID</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>STATUS</FIELDNAME>
					                                            <ALIAS>STATUS</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
		                                            </RELATIONSHIP>
		                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                            <ALIAS>ACTIVITYID</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>STATUS</FIELDNAME>
					                                            <ALIAS>STATUS</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>STARTACTIVITY</FIELDNAME>
					                                            <ALIAS>STARTACTIVITY</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ENDACTIVITY</FIELDNAME>
					                                            <ALIAS>ENDACTIVITY</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>IMPLEMENTATIONTYPE</FIELDNAME>
					                                            <ALIAS>IMPLEMENTATIONTYPE</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>TASKTYPE</FIELDNAME>
					                                            <ALIAS>TASKTYPE</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
			                                            <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>STARTMODE</FIELDNAME>
						                                            <ALIAS>STARTMODE</ALIAS>
					                                            </EXPRESSION>
                                                                <EXPRESSION>
						                                            <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
						                                            <ALIAS>PACKAGEDEFINITIONID</ALIAS>
					                                            </EXPRESSION>
                                                                 <EXPRESSION>
						                                            <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
						                                            <ALIAS>PROCESSDEFINITIONID</ALIAS>
					                                            </EXPRESSION>
                                                                 <EXPRESSION>
						                                            <FIELDNAME>ACTIVITYDEFINITIONID</FIELDNAME>
						                                            <ALIAS>ACTIVITYDEFINITIONID</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
			                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
						                                            <ALIAS>ACTIVITYID</ALIAS>
					                                            </EXPRESSION>
					                                            <EXPRESSION>
						                                            <FIELDNAME>STATUS</FIELDNAME>
						                                            <ALIAS>STATUS</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
		                                            </RELATIONSHIP>		                                            
		                                            <FILTERLIST>
			                                            <FILTER>
				                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                            <OPERATOR>EQUALTO</OPERATOR>
				                                            <EXPRESSIONVALUE>" + str_ProcessID + @"</EXPRESSIONVALUE>
				                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            <FILTERID>1</FILTERID>
			                                            </FILTER>
		                                            </FILTERLIST>
	                                            </TARGETENTITY>
                                            </SEARCH>");
            // Returns the request text unchanged, including the tabs and line breaks from the
            // verbatim template.
            return searchXML.ToString();            
        }
	}
}

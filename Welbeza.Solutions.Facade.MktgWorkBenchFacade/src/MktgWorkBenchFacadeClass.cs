/*
 * Fronts a workbench web-service proxy, the search configuration and the form facade for projects,
 * deliverables and forms. Both constructors build a session header from the caller's values and
 * attach it to one shared proxy with an hour-long timeout. Each method that calls the proxy first
 * asks GetWebServiceURL for the service address and sets it on the proxy. When no address is
 * configured, the method returns localized error XML instead of calling. The list methods fill
 * placeholders in a query template and run it through SearchConfiguration. SetActivitySequence
 * orders process steps breadth-first from the start step, and InsertHTMLForSubProcessActivity
 * turns step names in list rows into link markup.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Xml;
using Welbeza.Solutions.Facade.CommonFacade;

//for calling welbeza web services
using Welbeza.WebServices.ALMarketingWorkBenchWS;
using Welbeza.WebServices.ALSearchWS;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : Welbeza.Solutions.Facade.CommonFacade.BaseFacade
    {

        #region Local Variable Declaration

        /// <summary>
        /// Session header that every proxy call carries; it is built once per instance in the
        /// constructors and attached to ALMktWorkbenchWSObj there.
        /// </summary>
        Welbeza.WebServices.ALMarketingWorkBenchWS.ALServiceHeader RequestHeader = null;

        /// <summary>
        /// Search service proxy; the constructors create it and give it the same one-hour timeout
        /// as the workbench proxy.
        /// </summary>
        Search SearchWSObj = null;
        /// <summary>
        /// Shared workbench proxy; each method resets its Url just before calling, so the address
        /// is looked up again on every call rather than fixed at construction.
        /// </summary>
        ALMarketingWorkBenchWS ALMktWorkbenchWSObj = null;

        #endregion

        #region Constructor

        /// <summary>
        /// SessionID and UserID go through Convert.ToUInt64: a null string becomes 0, while
        /// non-numeric text throws FormatException and a negative or too-large number throws
        /// OverflowException, all before any service call can happen.
        /// </summary>
        public MktgWorkBenchFacadeClass(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {

            // The header must be complete before the proxy is created below, because the proxy
            // receives this same header object as ALServiceHeaderValue.
            RequestHeader = new Welbeza.WebServices.ALMarketingWorkBenchWS.ALServiceHeader();
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;
			SearchWSObj = new Search();
            //Make the timeout value as 1 hours = 3600000 ms.
            SearchWSObj.Timeout = 3600000;

            ALMktWorkbenchWSObj = new ALMarketingWorkBenchWS();
            ALMktWorkbenchWSObj.Timeout = 3600000;
            ALMktWorkbenchWSObj.ALServiceHeaderValue = RequestHeader;
        }

        /// <summary>
        /// Same setup as the four-argument constructor; the only difference is that an empty string
        /// and PageTheme are passed on to the base facade.
        /// </summary>
        public MktgWorkBenchFacadeClass(string SessionID, string UserID, string TenantName, string CurrentLanguage, string PageTheme)
            : base(SessionID, UserID, TenantName, CurrentLanguage, "", PageTheme)
        {

            RequestHeader = new Welbeza.WebServices.ALMarketingWorkBenchWS.ALServiceHeader();
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;
			SearchWSObj = new Search();
            //Make the timeout value as 1 hours = 3600000 ms.
			SearchWSObj.Timeout = 3600000;

            ALMktWorkbenchWSObj = new ALMarketingWorkBenchWS();
            ALMktWorkbenchWSObj.Timeout = 3600000;
            ALMktWorkbenchWSObj.ALServiceHeaderValue = RequestHeader;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// ProjectListXML arrives as a query template holding $FILTERCOMBINATION$ and is
        /// overwritten with the search result. Ps_InputXML is rewritten in place into the filter
        /// text for the PROJECTLIST query before it is substituted.
        /// </summary>
        public string GetAllProjects(string Ps_InputXML, ref string ProjectListXML)
        {

            string FilterCombinationSql = null;
            string str_apiOutputXml = null;
            SearchConfiguration SearchConfigurationObj = null;
            MWB_Helper MWB_HelperObj = null;

            try
            {

                SearchConfigurationObj = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                MWB_HelperObj = new MWB_Helper(SessionID, UserID, TenantName, CurrentLanguage);
                
                // Only null skips the filter preparation; an empty string still goes to
                // PrepareFilterCombination, unlike GetAllDeliverablesForDM, which skips both null
                // and empty.
                if ((Ps_InputXML != null))
                {
                    MWB_HelperObj.PrepareFilterCombination(ref Ps_InputXML, "PROJECTLIST");
                }

                // With an empty or null template, FilterCombinationSql stays null and is passed to
                // GetHierarchialData unchanged.
                if (!string.IsNullOrEmpty(ProjectListXML))
                {
                    // With no filter the placeholder is replaced by an empty string, so the
                    // template runs without the extra filter text.
                    if (!string.IsNullOrEmpty(Ps_InputXML))
                        FilterCombinationSql = ProjectListXML.Replace("$FILTERCOMBINATION$", Ps_InputXML);
                    else
                        FilterCombinationSql = ProjectListXML.Replace("$FILTERCOMBINATION$", "");
                }

                // The return value is the error XML from the search; the result data comes back
                // through the ref parameter ProjectListXML.
                str_apiOutputXml = SearchConfigurationObj.GetHierarchialData(FilterCombinationSql, ref ProjectListXML);

                return str_apiOutputXml;

            }
            catch (Exception ex)
            {
                throw ex;
            }


        }

        /// <summary>
        /// Asks the workbench service to delete the project and returns whatever string the service
        /// returns.
        /// </summary>
        public string DeleteProject(string ProjectID)
        {
            string strServiceURL;
            string strXMLOutput = null;

            try
            {
                // The address is resolved on every call; an empty result produces localized error
                // XML and skips the service call.
                strServiceURL = GetWebServiceURL("ALMarketingWorkBenchWS");
                if (!string.IsNullOrEmpty(strServiceURL))
                {
                    ALMktWorkbenchWSObj.Url = strServiceURL;
                    strXMLOutput = ALMktWorkbenchWSObj.DeleteProject(ProjectID);
                }
                else
                    strXMLOutput = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                return strXMLOutput;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// InputXML is passed by ref, so the service's version of it replaces the caller's copy
        /// after creation.
        /// </summary>
        public string CreateProject(string PackageDefinitionID, string ProcessDefinitionID, bool ChildInstantiation, ref string InputXML)
        {

            string strServiceURL;
            string strXMLOutput = null;

            try
            {
                strServiceURL = GetWebServiceURL("ALMarketingWorkBenchWS");
                if (!string.IsNullOrEmpty(strServiceURL))
                {
                    ALMktWorkbenchWSObj.Url = strServiceURL;
                    strXMLOutput = ALMktWorkbenchWSObj.CreateProject(PackageDefinitionID, ProcessDefinitionID, ChildInstantiation, ref InputXML);
                }
                else
                    strXMLOutput = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                return strXMLOutput;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Passes every argument unchanged to the service's CreateDeliverable; the created data
        /// comes back through OutPutXML.
        /// </summary>
        public string CreateDeliverable(string InputXML, string PackageDefinitionID, string ProcessDefinitionID, string ParentProjectID, string PredecessorListXML, string[][] strA_SolutionConfig, ref string OutPutXML)
        {
            string STRXmlOutput = null;
            string strServiceURL = null;
            try
            {

                strServiceURL = GetWebServiceURL("ALMarketingWorkBenchWS");
                if (!string.IsNullOrEmpty(strServiceURL))
                {
                    ALMktWorkbenchWSObj.Url = strServiceURL;
                    STRXmlOutput = ALMktWorkbenchWSObj.CreateDeliverable(InputXML, PackageDefinitionID, ProcessDefinitionID, ParentProjectID, PredecessorListXML, strA_SolutionConfig, ref OutPutXML);
                }
                else
                    STRXmlOutput = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                return STRXmlOutput;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// DeliverableListXML is a template with $FILTERCOMBINATION$ and $DELIVERABLEID$
        /// placeholders and is overwritten with the search result.
        /// </summary>
        public string GetAllDeliverablesForDM(string Ps_InputXML, string str_DelIDList, ref string DeliverableListXML)
        {
            string FilterCombinationSql = null;
            string str_apiOutputXml = null;
            SearchConfiguration SearchConfigurationObj = null;
            MWB_Helper MWB_HelperObj = null;
            string QueryIdentifier = "DELIVERABLELIST";
            try
            {

                SearchConfigurationObj = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                MWB_HelperObj = new MWB_Helper(SessionID, UserID, TenantName, CurrentLanguage);

                // Without a deliverable ID list, the filter is prepared for the
                // DELIVERABLELIST_NO_DEL_ID query instead of DELIVERABLELIST.
                if (string.IsNullOrEmpty(str_DelIDList))
                {
                    QueryIdentifier = "DELIVERABLELIST_NO_DEL_ID";
                }


                // The filter is prepared only after QueryIdentifier is settled, because
                // PrepareFilterCombination receives that identifier.
                if (!string.IsNullOrEmpty(Ps_InputXML))
                {
                    MWB_HelperObj.PrepareFilterCombination(ref Ps_InputXML, QueryIdentifier);
                }

                if (!string.IsNullOrEmpty(DeliverableListXML))
                {
                    if (!string.IsNullOrEmpty(Ps_InputXML))
                        FilterCombinationSql = DeliverableListXML.Replace("$FILTERCOMBINATION$", Ps_InputXML);
                    else
                        FilterCombinationSql = DeliverableListXML.Replace("$FILTERCOMBINATION$", "");

                    // The ID list is substituted exactly as given; when it is null or empty the
                    // placeholder is removed.
                    if (!string.IsNullOrEmpty(str_DelIDList))
                        FilterCombinationSql = FilterCombinationSql.Replace("$DELIVERABLEID$", str_DelIDList);
                    else
                        FilterCombinationSql = FilterCombinationSql.Replace("$DELIVERABLEID$", "");

                }

                // Returns the search's error XML; the rows replace DeliverableListXML.
                str_apiOutputXml = SearchConfigurationObj.GetHierarchialData(FilterCombinationSql, ref DeliverableListXML);

                return str_apiOutputXml;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// When no service address is found, the out parameter is set to null on that path, because
        /// C# requires every out parameter to be assigned before returning.
        /// </summary>
        public string GetProject(string ProjectID, string AttributesXML, string AssociationXML, out string ReturnProjectXML)
        {
            string STRXmlOutput = null;
            string strServiceURL = null;
            try
            {
                strServiceURL = GetWebServiceURL("ALMarketingWorkBenchWS");
                if (!string.IsNullOrEmpty(strServiceURL))
                {
                    ALMktWorkbenchWSObj.Url = strServiceURL;
                    STRXmlOutput = ALMktWorkbenchWSObj.GetProject(ProjectID, AttributesXML, AssociationXML, out ReturnProjectXML);
                }
                else
                {
                    STRXmlOutput = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                    ReturnProjectXML = null;
                }
                return STRXmlOutput;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the service result and the project type list, or error XML with a null list when
        /// no service address is configured.
        /// </summary>
        public string GetProjectTypes(out string ProjectTypeList)
        {
            string STRXmlOutput = null;
            string strServiceURL = null;
            try
            {
                strServiceURL = GetWebServiceURL("ALMarketingWorkBenchWS");
                if (!string.IsNullOrEmpty(strServiceURL))
                {
                    ALMktWorkbenchWSObj.Url = strServiceURL;
                    STRXmlOutput = ALMktWorkbenchWSObj.GetProjectTypes(out ProjectTypeList);
                }
                else
                {
                    STRXmlOutput = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                    ProjectTypeList = null;
                }
                return STRXmlOutput;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The project type is chosen by the package and process definition IDs and returned
        /// through ProjectTypeXML.
        /// </summary>
        public string GetProjectType(string PackageDefinitionID, string ProcessDefinitionID, out string ProjectTypeXML)
        {
            string STRXmlOutput = null;
            string strServiceURL = null;

            try
            {

                strServiceURL = GetWebServiceURL("ALMarketingWorkBenchWS");
                if (!string.IsNullOrEmpty(strServiceURL))
                {
                    ALMktWorkbenchWSObj.Url = strServiceURL;

                    STRXmlOutput = ALMktWorkbenchWSObj.GetProjectType(PackageDefinitionID, ProcessDefinitionID, out ProjectTypeXML);
                }
                else
                {
                    STRXmlOutput = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                    ProjectTypeXML = null;
                }
                return STRXmlOutput;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the input XML for a new form in three steps: get the form's search and field
        /// collection, create the data XML from the attribute list, then build the form input for
        /// Mode from that data.
        /// </summary>
        public string GetNewFormInputXML(string FormName, string SolutionName, string Mode, out string FormInputXML)
        {
            CommonFacade.FormFacade FormFacadeObj = null;
            string SearchConfigXML = null, QueryOutputXML = null, ReturnFormXML = null, AttributesListXML = null;
            string STRXmlOutput = null;
            System.Collections.Generic.List<CommonFacade.ObjectInfo> ReturnObjectInfo = null;
            try
            {
                FormFacadeObj = new CommonFacade.FormFacade(SessionID, UserID, TenantName, CurrentLanguage);
                FormFacadeObj.FormName = FormName;
                FormFacadeObj.SolutionName = SolutionName;
                // Set here so FormInputXML has a value even when the form input step below is
                // skipped.
                FormInputXML = null;
                // Set before the field collection is requested, so that the configured fields are
                // included.
                FormFacadeObj.ShowConfiguredFields = true;

                STRXmlOutput = FormFacadeObj.GetSearchAndFieldCollectionXML(out SearchConfigXML, out AttributesListXML);
                // This result replaces the result of the step above. GetFormInputXML runs only
                // when CreateDataXML returns null; otherwise its error XML is returned and
                // FormInputXML stays null.
                STRXmlOutput = FormFacadeObj.CreateDataXML(AttributesListXML, out QueryOutputXML);
                if (STRXmlOutput == null)
                {
                    //Preparing Input Xml for Edit Form
                    STRXmlOutput = FormFacadeObj.GetFormInputXML(Mode, QueryOutputXML, out FormInputXML, out ReturnObjectInfo);
                }
                return STRXmlOutput;

            }
            catch (Exception ex)
            {
                throw ex;
            }

           
        }

        /// <summary>
        /// Same pattern as GetProjectType, but asks the service for the deliverable type.
        /// </summary>
        public string GetDeliverableType(string PackageDefinitionID, string ProcessDefinitionID, out string DeliverableTypeXML)
        {
            string STRXmlOutput = null;
            string strServiceURL = null;

            try
            {

                strServiceURL = GetWebServiceURL("ALMarketingWorkBenchWS");
                if (!string.IsNullOrEmpty(strServiceURL))
                {
                    ALMktWorkbenchWSObj.Url = strServiceURL;
                    STRXmlOutput = ALMktWorkbenchWSObj.GetDeliverableType(PackageDefinitionID, ProcessDefinitionID, out DeliverableTypeXML);
                }
                else
                {
                    STRXmlOutput = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                    DeliverableTypeXML = null;
                }
                return STRXmlOutput;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fetches the deliverable; AttributesXML and AssociationXML are passed to the service
        /// unchanged.
        /// </summary>
        public string GetDeliverable(string DeliverableID, string AttributesXML, string AssociationXML, out string ReturnDeliverableXML)
        {
            string STRXmlOutput = null;
            string strServiceURL = null;

            try
            {

                strServiceURL = GetWebServiceURL("ALMarketingWorkBenchWS");
                if (!string.IsNullOrEmpty(strServiceURL))
                {
                    ALMktWorkbenchWSObj.Url = strServiceURL;
                    STRXmlOutput = ALMktWorkbenchWSObj.GetDeliverable(DeliverableID, AttributesXML, AssociationXML, out ReturnDeliverableXML);
                }
                else
                {
                    STRXmlOutput = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                    ReturnDeliverableXML = null;
                }
                return STRXmlOutput;

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
         
        /// <summary>
        /// Reorders the process's ACTIVITY nodes breadth-first along PROCESS_TRANSITION, starting
        /// at the start step, and returns them as copies under a new PROCESS_ACTIVITY element in a
        /// separate document. Steps the walk cannot reach are added after the reached ones in
        /// document order. Example: with transitions A→B, A→C, B→D and C→D, the order is A, B, C,
        /// D, followed by any unconnected steps.
        /// </summary>
        public void SetActivitySequence(XmlNode WorkflowProcessNode, ref XmlNode BFS_Process_ActivityNode)
        {
            Queue Queue_AroundActivityID = null;
            Hashtable Hashtable_VisitedActivityID = null;

            XmlDocument BFS_XmlDoc = null;
            XmlNode RefActivity_ActivityElem = null, ActivityNode = null, RefTransition_TransitionElem = null;
            XmlNodeList NodeList_Transition = null, NodeList_Activity = null;
            string StrActivityID = null, str_ToActivityID = null;
            try
            {
                RefActivity_ActivityElem = WorkflowProcessNode.SelectSingleNode("PROCESS_ACTIVITY");
                RefTransition_TransitionElem = WorkflowProcessNode.SelectSingleNode("PROCESS_TRANSITION");
                BFS_XmlDoc = new XmlDocument();
                BFS_Process_ActivityNode = BFS_XmlDoc.CreateElement("PROCESS_ACTIVITY");

                // The start step is matched only when STARTACTIVITY's text is exactly 'True';
                // other casings fall through to the branch that returns the original node list.
                ActivityNode = RefActivity_ActivityElem.SelectSingleNode("ACTIVITY[STARTACTIVITY/text()='True']");
                if (ActivityNode != null)
                {
                    StrActivityID = ActivityNode.SelectSingleNode("ACTIVITYID").InnerText;
                    // add the start activity
                    BFS_Process_ActivityNode.AppendChild(BFS_XmlDoc.ImportNode(ActivityNode, true));
                    // The start step is marked visited first, so a transition leading back to it
                    // does not add it a second time.
                    Hashtable_VisitedActivityID = new Hashtable();
                    Hashtable_VisitedActivityID.Add(StrActivityID, true);
                    // Without a PROCESS_TRANSITION element, the result is the start step followed
                    // by every other step in document order.
                    if (RefTransition_TransitionElem != null)
                    {
                        NodeList_Transition = RefTransition_TransitionElem.SelectNodes("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + StrActivityID + "']");
                        if (NodeList_Transition.Count > 0)
                        {
                            // there are some activities around the start one

                            Queue_AroundActivityID = new Queue();

                            foreach (XmlNode TransitionNode in NodeList_Transition)
                            {
                                str_ToActivityID = TransitionNode.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").InnerText;
                                Queue_AroundActivityID.Enqueue(str_ToActivityID);
                            }
                            // if around activities are not added 
                            if (Queue_AroundActivityID.Count > 0)
                            {
                                // continue until all around activity are added which is empty queue
                                while (Queue_AroundActivityID.Count > 0)
                                {
                                    // An ID may be queued more than once when several steps lead
                                    // to it; the visited check at dequeue time adds each step only
                                    // once and stops cycles from looping.
                                    StrActivityID = (string)Queue_AroundActivityID.Dequeue();
                                    ActivityNode = null;
                                    if (!Hashtable_VisitedActivityID.ContainsKey(StrActivityID))
                                    {
                                        // add the activity
                                        Hashtable_VisitedActivityID.Add(StrActivityID, true);
                                        ActivityNode = RefActivity_ActivityElem.SelectSingleNode("ACTIVITY[ACTIVITYID/text()='" + StrActivityID + "']");
                                        BFS_Process_ActivityNode.AppendChild(BFS_XmlDoc.ImportNode(ActivityNode, true));

                                        // Queues the successors of the step just added, which is
                                        // what makes the order breadth-first: all steps one
                                        // transition away come before those two away.
                                        NodeList_Transition = RefTransition_TransitionElem.SelectNodes("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + StrActivityID + "']");
                                        if (NodeList_Transition.Count > 0)
                                        {
                                            foreach (XmlNode TransitionNode in NodeList_Transition)
                                            {
                                                str_ToActivityID = TransitionNode.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").InnerText;
                                                Queue_AroundActivityID.Enqueue(str_ToActivityID);
                                            }
                                        }
                                    }
                                }

                                // check if any activity left and add it
                                StringBuilder NotNodesQuery = new StringBuilder();
                                Int32 InitialNoOfActivity = 0;
                                // Builds one predicate that excludes every visited ID. For visited
                                // A and B it becomes ACTIVITY[ACTIVITYID/text()!='A' and
                                // ACTIVITYID/text()!='B']. Hashtable order does not matter because
                                // the conditions are joined with and.
                                foreach (DictionaryEntry VisitedActivities in Hashtable_VisitedActivityID)
                                {
                                    if (InitialNoOfActivity == 0)
                                    {
                                        NotNodesQuery.AppendFormat("ACTIVITY[ACTIVITYID/text()!='{0}'", VisitedActivities.Key);
                                    }
                                    else
                                    {
                                        NotNodesQuery.AppendFormat(" and ACTIVITYID/text()!='{0}'", VisitedActivities.Key);
                                    }
                                    // This count is always at least one here, because the start
                                    // step is always in the visited table, so the closing bracket
                                    // below is always written.
                                    InitialNoOfActivity++;
                                }

                                // close the query
                                if (InitialNoOfActivity > 0) NotNodesQuery.Append("]");

                                // get the remaining activity

                                NodeList_Activity = RefActivity_ActivityElem.SelectNodes(NotNodesQuery.ToString());
                                // Steps no transition path reaches are kept, in their original
                                // order, so the result holds the same number of steps as the
                                // input.
                                foreach (XmlNode RemainingNode in NodeList_Activity)
                                {
                                    BFS_Process_ActivityNode.AppendChild(BFS_XmlDoc.ImportNode(RemainingNode, true));
                                }
                            }

                        }
                        else
                        {
                            // there are no around activities
                            NodeList_Activity = RefActivity_ActivityElem.SelectNodes("ACTIVITY[ACTIVITYID/text()!='" + StrActivityID + "']");
                            // The start step has no outgoing transitions, so every other step
                            // follows it in document order.
                            foreach (XmlNode RemainingNode in NodeList_Activity)
                            {
                                BFS_Process_ActivityNode.AppendChild(BFS_XmlDoc.ImportNode(RemainingNode, true));
                            }
                        }
                    }
                    else
                    {
                        // Same fallback as above, used when the process has no PROCESS_TRANSITION
                        // element at all.
                        NodeList_Activity = RefActivity_ActivityElem.SelectNodes("ACTIVITY[ACTIVITYID/text()!='" + StrActivityID + "']");
                        foreach (XmlNode RemainingNode in NodeList_Activity)
                        {
                            BFS_Process_ActivityNode.AppendChild(BFS_XmlDoc.ImportNode(RemainingNode, true));
                        }
                    }
                }
                else
                {
                    // if start activity is not defined then use the sequence which was defined in the process
                    BFS_Process_ActivityNode = RefActivity_ActivityElem;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Rewrites list XML so each row's ACTIVITYNAME column holds link markup to URL followed by
        /// the row's ACTIVITYID. The result goes to ReturnXML, and the return value is null unless
        /// an exception is raised.
        /// </summary>
        public string InsertHTMLForSubProcessActivity(string InputXML, string URL, out string ReturnXML)
        {
            string STRXmlOutput = null;
            XmlDocument XmlDoc = null;
            XmlNode NodeOutput = null, NodeHeader = null, NodeActivityName = null;
            XmlNodeList NodeList_Rows = null;
            StringBuilder ResponseURL = null, HTML = null;
            string str_ActivityName = null, str_ActivityID = null, str_ActualScheduleUrl = null;
            ALSolutionCommon SolutionCommonObj = null;
            try
            {
                ReturnXML = null;
                XmlDoc = new XmlDocument();
                SolutionCommonObj = new ALSolutionCommon();
                XmlDoc.LoadXml(InputXML);
                NodeOutput = XmlDoc.DocumentElement;
                // The Header element is removed, so ReturnXML carries only the data part of the
                // list.
                NodeHeader = NodeOutput.SelectSingleNode("Header");
                if (NodeHeader != null)
                    NodeOutput.RemoveChild(NodeHeader);
                NodeList_Rows = NodeOutput.SelectNodes("Data/Group/Row");
                foreach (XmlNode SubActivity in NodeList_Rows)
                {
                    // Every row must have ACTIVITYID and ACTIVITYNAME columns; a missing one
                    // causes an exception, which the catch block rethrows.
                    str_ActivityID = SubActivity.SelectSingleNode("Column[@Name = 'ACTIVITYID']").InnerText;
                    NodeActivityName = SubActivity.SelectSingleNode("Column[@Name = 'ACTIVITYNAME']");
                    str_ActivityName = NodeActivityName.InnerText;
                    ResponseURL = new StringBuilder();
                    // The ID is appended directly to URL. For example, URL "page.aspx?ActivityID="
                    // and ID 42 give "page.aspx?ActivityID=42".
                    ResponseURL.AppendFormat("{0}{1}", URL, str_ActivityID);
                    // Construct URL to open in a new tab
                    str_ActualScheduleUrl = SolutionCommonObj.EncodeURLForResponseRedirects(ResponseURL.ToString());
                    HTML = new StringBuilder();
                    // Prepare HTML/URL for sub workflow activity
                    HTML.AppendFormat("<table cellspacing=\"0\" cellpadding=\"0\" border=\"0\">", new Object[0]);
                    HTML.AppendFormat("<tr>", new Object[0]);
                    HTML.AppendFormat("<td valign=\"middle\">", new Object[0]);
                    // A 1-pixel-high, 30-pixel-wide spacer image from the tenant's theme folder
                    // indents the link within its cell.
                    HTML.AppendFormat("<img src=\"/{0}/App_Themes/{1}/Images/spacer.gif\" alt=\"\" width=\"30px\" height=\"1px\"/>", TenantName, ThemeName);
                    // The URL is attribute-encoded and the step name is HTML-encoded, so quotes or
                    // angle brackets in either cannot end the attribute or the element early.
                    HTML.AppendFormat("<a href=\"{0}\" class=\"TextLink\">{1}</a>", HttpUtility.HtmlAttributeEncode(str_ActualScheduleUrl), HttpUtility.HtmlEncode(str_ActivityName));
                    HTML.AppendFormat("</td>", new Object[0]);
                    HTML.AppendFormat("</tr>", new Object[0]);
                    HTML.AppendFormat("</table>", new Object[0]);
                    // Assigning InnerText stores the markup as escaped text in the XML; reading
                    // InnerText back gives the HTML string again for the consumer to render.
                    NodeActivityName.InnerText = HTML.ToString();
                    HTML = null;
                }
                ReturnXML = XmlDoc.OuterXml;
                return STRXmlOutput;

            }
            catch (Exception ex)
            {
                throw ex;
            }


        }
        #endregion
    }
}

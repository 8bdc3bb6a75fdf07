/*
 * These integration tests drive the marketing workbench facade, its helper, the visual workflow
 * designer and the resource allocation service against the seeded demo tenant. The assembly
 * attributes reset the store before each test and run the tests one at a time. Most facade and
 * helper calls return an error string, where null (or empty, for some calls) means success, and
 * hand their XML results back through ref or out strings. A test acts through one of these entry
 * points, then checks the stored state with the facade's own readers or with the hierarchical
 * Search helper. Xml parses the results and Names reads them. Screens that read temporary files
 * get those files written first by PredecessorFiles or PrepareDesignerFiles, under the same
 * session ID as the call that reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;
using Welbeza.Solutions.Facade.MktgWorkBenchFacade;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// 009 MktgWorkBenchFacade against install/DemoTenant: seed entities in
    /// Store/MktgWorkBench.xml (project 9401 with deliverable 9402 and task 9403, types 9301-9303,
    /// users 9101-9103, groups 9201-9202, brief 9501).
    /// </summary>
    public class MktgWorkBenchTests
    {
        /// <summary>
        /// Name of the tenant folder under install. Every facade, helper and service in these tests
        /// is built for it, so they all read and write the same seeded store.
        /// </summary>
        private const string Tenant = "DemoTenant";
        /// <summary>
        /// Seeded user 9101 acts as the current user for most calls. The access tests switch to
        /// 9102 or 9103 to see how group membership changes the answers.
        /// </summary>
        private const string User = "9101";

        /// <summary>
        /// Returns a new facade for session 901, acting as user 9101 in the demo tenant with
        /// language en-US. Tests call it again for each step instead of keeping an instance, so
        /// chained steps meet only through the store and the strings passed between them.
        /// </summary>
        private static MktgWorkBenchFacadeClass Facade()
        {
            return new MktgWorkBenchFacadeClass("901", User, Tenant, "en-US");
        }

        /// <summary>
        /// LoadXml throws XmlException on text that is not well formed, so every output parsed here
        /// also serves as a well-formedness check. Internal so the gateway and allocation test
        /// classes can reuse it.
        /// </summary>
        internal static XmlDocument Xml(string str_Xml)
        {
            XmlDocument objDoc = new XmlDocument();
            objDoc.LoadXml(str_Xml);
            return objDoc;
        }

        /// <summary>
        /// A search for WORKFLOWPROCESS rows whose PROCESSTYPE equals PROJECT, selecting
        /// PROCESSNAME. It is sent with its $FILTERCOMBINATION$ token as written, and
        /// GetAllProjects writes its answer back into the same string.
        /// </summary>
        private const string ProjectSearch = @"<SEARCH><TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT><TARGETENTITY>
            <SELECTLIST><EXPRESSION><FIELDNAME>PROCESSNAME</FIELDNAME><ALIAS>PROCESSNAME</ALIAS></EXPRESSION></SELECTLIST>
            <FILTERLIST><FILTER><EXPRESSION>PROCESSTYPE</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>PROJECT</EXPRESSIONVALUE></FILTER></FILTERLIST>
            $FILTERCOMBINATION$</TARGETENTITY></SEARCH>";

        #region Main paths
        /// <summary>
        /// Round trip of the main entities: create a project, create a deliverable inside it, read
        /// both back, then delete the project and check that neither can be read.
        /// </summary>
        [Fact]
        public void CreateProjectAndDeliverableThenReadThemBack()
        {
            // One facade serves the whole test because every step only reads and writes through
            // the store.
            MktgWorkBenchFacadeClass objFacade = Facade();
            // Only the name is given as input. The facade assigns the ID and writes the stored
            // project back into this string.
            string str_Project = "<WORKFLOWPROCESS><PROCESSNAME>Launch M1</PROCESSNAME></WORKFLOWPROCESS>";
            // 9301 is used as the project type here. A null answer means the project was created.
            Assert.Null(objFacade.CreateProject("9300", "9301", false, ref str_Project));
            // The ref string now holds the stored project, and its WORKFLOWPROCESSID is the new
            // key used by the rest of the test.
            string str_ProjectID = Xml(str_Project).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;

            // Must be initialised because it is passed by ref. CreateDeliverable keeps its input
            // XML separate and writes only the result here.
            string str_Output = null;
            // Type 9302 is the deliverable type, and str_ProjectID is the parent. The two nulls
            // leave the optional arguments unset.
            Assert.Null(objFacade.CreateDeliverable("<WORKFLOWPROCESS><PROCESSNAME>Flyer M1</PROCESSNAME></WORKFLOWPROCESS>", "9300", "9302", str_ProjectID, null, null, ref str_Output));
            // The deliverable's generated ID is needed later to check the PROJECT_DELIVERABLE link
            // and the cascade on delete.
            string str_DeliverableID = Xml(str_Output).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;

            // Reused as the out target of each read that follows. Only the value from the latest
            // call is inspected.
            string str_Read;
            // With null for both optional arguments, the read still returns the
            // PROJECT_DELIVERABLE relation, because the next assertion reads the deliverable's ID
            // through it.
            Assert.Null(objFacade.GetProject(str_ProjectID, null, null, out str_Read));
            // Parsed once so that the name and the child link are both read from the same answer.
            XmlDocument objProject = Xml(str_Read);
            // The name given at creation is stored unchanged.
            Assert.Equal("Launch M1", objProject.SelectSingleNode("WORKFLOWPROCESS/PROCESSNAME").InnerText);
            // The deliverable's ID under PROJECT_DELIVERABLE proves the deliverable was attached
            // to this project and not just created.
            Assert.Equal(str_DeliverableID, objProject.SelectSingleNode("WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText);

            // The deliverable got the steps of its type.
            Assert.Null(objFacade.GetDeliverable(str_DeliverableID, null, "<ASSOCIATION><PROCESS_ACTIVITY Type='RELATION'/></ASSOCIATION>", out str_Read));
            // Names keeps document order, so this checks both the set of steps copied from type
            // 9302 and their order.
            Assert.Equal(new[] { "Start", "Design", "Review", "End" }, Names(Xml(str_Read), "WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/ACTIVITYNAME"));

            // Deleting the project is expected to cascade to its deliverable, which the next two
            // reads verify.
            Assert.Null(objFacade.DeleteProject(str_ProjectID));
            // After the delete, a non-null answer is the error for a project that no longer
            // exists.
            Assert.NotNull(objFacade.GetProject(str_ProjectID, null, null, out str_Read));
            // The deliverable is gone too, so deleting a project also removes its deliverables.
            Assert.NotNull(objFacade.GetDeliverable(str_DeliverableID, null, null, out str_Read));
        }

        /// <summary>
        /// Reads the type catalogue and the seeded deliverable 9402 with its links up to its
        /// project and down to its task.
        /// </summary>
        [Fact]
        public void ReadsTypesAndTheSeededDeliverable()
        {
            // A single facade is used for the type reads and the deliverable read.
            MktgWorkBenchFacadeClass objFacade = Facade();
            string str_Types;
            // A null answer means the deliverable type list was read.
            Assert.Null(objFacade.GetDeliverableTypes(out str_Types));
            // Equal, not Contains: the seed holds exactly one deliverable type, named Brochure.
            Assert.Equal(new[] { "Brochure" }, Names(Xml(str_Types), "PROCESSDEFINITIONCOLLECTION/PROCESSDEFINITION/PROCESSNAME"));
            // 9302 is the deliverable type, so asking for it as a project type is expected to
            // return a non-null error.
            Assert.NotNull(objFacade.GetProjectType("9300", "9302", out str_Types));

            // Filled by the out parameter of the next read.
            string str_Deliverable;
            // Null association and filter still return both the parent and the task relations, as
            // the next two assertions read them.
            Assert.Null(objFacade.GetDeliverable("9402", null, null, out str_Deliverable));
            // The parent link of the seeded deliverable points to seed project 9401.
            Assert.Equal("9401", Xml(str_Deliverable).SelectSingleNode("WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText);
            // DELIVERABLE_TASK carries the seeded task, found here by its name.
            Assert.Equal("Write copy", Xml(str_Deliverable).SelectSingleNode("WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROCESSNAME").InnerText);
        }

        /// <summary>
        /// The project list comes back in the same string that carried the search in.
        /// </summary>
        [Fact]
        public void GetAllProjectsListsTheProjects()
        {
            // Copied into a local because GetAllProjects takes it by ref and overwrites it with
            // the result.
            string str_List = ProjectSearch;
            // This call answers an empty string as well as null on success, so IsNullOrEmpty is
            // used instead of Assert.Null.
            Assert.True(string.IsNullOrEmpty(Facade().GetAllProjects(null, ref str_List)));
            // Contains rather than Equal, so further seeded projects do not break the test.
            Assert.Contains("Spring Campaign", Names(Xml(str_List), "WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESSNAME"));
        }

        /// <summary>
        /// The grid's row key joins task 9403, the text PA and step 9421. The search afterwards
        /// shows that the text landed on step 9421.
        /// </summary>
        [Fact]
        public void GridEditOfStepInstructionsIsStored()
        {
            // A null answer means the grid edit was accepted.
            Assert.Null(Facade().UpdateStepInstructionsFromGrid("9403PA9421", "Use the new logo"));
            // Read back through a plain search, not through the facade, so the stored INSTRUCTIONS
            // value is what gets checked.
            Assert.Equal("Use the new logo", Xml(Search(StepSearch("9421"))).SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/INSTRUCTIONS").InnerText);
        }

        /// <summary>
        /// Walks the role picker: list groups and users for a role, pick a group and user on it,
        /// then build the contributor column of the role list from that pick.
        /// </summary>
        [Fact]
        public void RoleContributorsComeFromThePickedGroup()
        {
            // 9201 is the group that acts as the role.
            System.Collections.Generic.List<string> lst_Roles = new System.Collections.Generic.List<string> { "9201" };
            // str_Groups holds the role groups and str_Rows the picked groups' rows.
            string str_Groups, str_Rows;
            // The second list names the picked group 9202. Its rows hold exactly one group, which
            // the next line checks.
            Assert.Null(Facade().GetGroupsAndUsersForRoles(lst_Roles, new System.Collections.Generic.List<string> { "9202" }, out str_Groups, out str_Rows));
            // One GROUP element in the rows answer: only the picked group 9202.
            Assert.Equal(1, Xml(str_Rows).SelectNodes("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP").Count);

            // The role Designers is filled from the picked group Reviewers, whose only member is Ray Vega.
            XmlDocument objGroups = Xml(str_Groups);
            // Selected by GROUPID so that the pick lands on the role's own element.
            XmlElement objRole = (XmlElement)objGroups.SelectSingleNode("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP[GROUPID='9201']");
            // The picker stores its choice as the attributes SelectedGroupID and SelectedUserID on
            // the role's GROUP element. AddUsersForRoles reads the groups XML as edited here.
            objRole.SetAttribute("SelectedGroupID", "9202");
            // User 9103 is the picked user.
            objRole.SetAttribute("SelectedUserID", "9103");
            // Filled by the out parameter of AddUsersForRoles.
            string str_List;
            // Its return value is not checked. The test judges it only by the list it writes,
            // built from RoleList whose CONTRIBUTOR column starts empty.
            Facade().AddUsersForRoles(RoleList, objGroups.OuterXml, "btnRoles", out str_List);
            // The single row's CONTRIBUTOR column, which the next lines inspect.
            XmlNode objColumn = Xml(str_List).SelectSingleNode("List/Data/Group/Row/Column[@Name='CONTRIBUTOR']");
            // The column lists a NONE option first, then one option per member of the picked
            // group, here only 9103.
            Assert.Equal(new[] { "NONE", "9103" }, Names(objColumn.OwnerDocument, "List/Data/Group/Row/Column[@Name='CONTRIBUTOR']/Option/@Value"));
            // Each option's Text carries the user's display name.
            Assert.Equal("Ray Vega", objColumn.SelectSingleNode("Option[@Value='9103']/@Text").Value);
            // SelectedValue is preset to the user picked on the role, not to NONE.
            Assert.Equal("9103", objColumn.Attributes["SelectedValue"].Value);
        }

        /// <summary>
        /// Changing a step duration recalculates the seeded task's dates and, when they still fit,
        /// raises no alert.
        /// </summary>
        [Fact]
        public void StepDurationChangeRecalculatesTheTaskTimeline()
        {
            // Starts true so that the later False shows UpdateStepDuration actively cleared the
            // flag.
            bool bln_Alert = true;
            // The navigator gives the task as the task screen holds it. "2" is the new duration
            // for its steps.
            Assert.Null(Facade().UpdateStepDuration(TaskNavigator(), "2", ref bln_Alert));
            // No alert: the new timeline still ends within the deliverable's due date.
            Assert.False(bln_Alert);
            // Two steps of two days from Monday 2 March 2026: due Thursday 5 March.
            XmlDocument objTask = Xml(Search(ProcessSearch("9403")));
            // Only the DAY part of the task's new due date is compared.
            Assert.Equal("5", objTask.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/DUEDATE/DAY").InnerText);
        }

        /// <summary>
        /// Saving the predecessor screen writes a new transition for a deliverable created in the
        /// test.
        /// </summary>
        [Fact]
        public void PredecessorsAreSavedForANewDeliverable()
        {
            // Step IDs of the new deliverable in type order: Start, Design, Review, End.
            string[] arr_Steps;
            // A fresh deliverable, so no transitions exist before the save.
            string str_DeliverableID = NewDeliverable(out arr_Steps);
            // Both refs start null and are filled by the helper.
            string str_Activity = null;
            // Set by the helper during the save. The test does not read it.
            XmlNode objProcess = null;
            // One new transition, from the first step (Start) to the second (Design).
            string str_Files = PredecessorFiles(str_DeliverableID, arr_Steps, arr_Steps[0] + ">" + arr_Steps[1]);
            // The helper must use session 901, because PredecessorFiles writes under the 901
            // folder and the file paths passed here point there.
            Assert.Null(new MWB_Helper("901", User, Tenant, "en-US").SelectPredecessor_OK_Click(str_Files + "T.xml", str_Files + "RO.xml", str_DeliverableID, ref str_Activity, ref objProcess));
            // Filled by the out parameter of the read below.
            string str_Read;
            // The association pulls each transition with its FROMACTIVITY, so the saved source
            // step can be read.
            Assert.Null(Facade().GetDeliverable(str_DeliverableID, null, "<ASSOCIATION><PROCESS_TRANSITION Type='RELATION'><FROMACTIVITY Type='RELATION'/></PROCESS_TRANSITION></ASSOCIATION>", out str_Read));
            // The first transition's source is Start, the step named on the left of the pair.
            Assert.Equal(arr_Steps[0], Xml(str_Read).SelectSingleNode("WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION/FROMACTIVITY/ACTIVITY/ACTIVITYID").InnerText);
        }

        /// <summary>
        /// Reads the three managers of seed project 9401 and deliverable 9402, and the
        /// complete-access flag, as user 9103.
        /// </summary>
        [Fact]
        public void ManagersAndCompleteAccessOfAProject()
        {
            // Filled by the out parameters of the helper.
            string str_PM, str_APM, str_DM;
            // The helper reports whether user 9103 has complete access.
            bool bln_CompleteAccess;
            // The helper is built for user 9103, and complete access is judged for that user.
            new MWB_Helper("901", "9103", Tenant, "en-US").GetPM_APM_and_DM("9401", "9402", out str_PM, out str_APM, out str_DM, out bln_CompleteAccess);
            // Compared as one array, in the order str_PM, str_APM, str_DM: 9101 appears twice and
            // 9102 once.
            Assert.Equal(new[] { "9101", "9102", "9101" }, new[] { str_PM, str_APM, str_DM });
            // Ray Vega is in Reviewers, the project's complete-access group.
            Assert.True(bln_CompleteAccess);
        }

        /// <summary>
        /// Exports brief types into a zip in the session's download folder.
        /// </summary>
        [Fact]
        public void ExportBriefTypesWritesTheZip()
        {
            // Only the file name comes back. The folder is derived separately on the next lines.
            string str_Zip;
            // An empty answer also means success here, so IsNullOrEmpty is used.
            Assert.True(string.IsNullOrEmpty(Facade().ExportBriefTypes("9502", out str_Zip)));
            // Download folder of the tenant and session 901, plus the returned name.
            string str_Path = Welbeza.ALCommon.GetDownloadFilePath(Tenant, "901") + str_Zip;
            // The zip file was really written to that path.
            Assert.True(System.IO.File.Exists(str_Path));
            // The name starts with the tenant name in upper case, followed by BriefTypes_.
            Assert.StartsWith("DEMOTENANT_BriefTypes_", str_Zip);
            // The using block disposes the archive, so the file is closed again before the test
            // ends.
            using (Ionic.Zip.ZipFile objZip = Ionic.Zip.ZipFile.Read(str_Path))
                Assert.Contains(objZip.EntryFileNames, n => n.EndsWith("BriefTypes.xml"));
        }

        /// <summary>
        /// Transfers deliverable 9402's data to a digital asset as an XML fragment.
        /// </summary>
        [Fact]
        public void DigitalAssetDataIsTransferredFromTheDeliverable()
        {
            // A facade of its own, because SolutionName is set on it.
            MktgWorkBenchFacadeClass objFacade = Facade();
            // SolutionName is set on the facade before the transfer call.
            objFacade.SolutionName = "MarketingWorkbench";
            // Both strings are filled by the call. Only str_Asset is checked.
            string str_Asset, str_BUInfo;
            // 9302 is the deliverable's type.
            Assert.Null(objFacade.GetDigitalAssetTransferredDataXml("9402", "9302", out str_Asset, out str_BUInfo));
            // An exact match: the asset data is just a TITLE element holding the deliverable's
            // name, with nothing around it.
            Assert.Equal("<TITLE>Spring Brochure</TITLE>", str_Asset);
        }

        /// <summary>
        /// Builds the email link to task 9403's screen in READONLY mode.
        /// </summary>
        [Fact]
        public void EmailLinkToATaskScreen()
        {
            // The last argument is left null.
            string str_URL = new MWB_Helper("901", User, Tenant, "en-US").GetEmailScreenURL("MarketingWorkbench", "9403", "READONLY", null);
            // Only the prefix is compared, because the value after Param= is not fixed. The %26
            // sequences are encoded ampersands, which keep the inner query as part of one
            // parameter.
            Assert.StartsWith("http://127.0.0.1/DemoTenant/default.aspx?Language=en-US%26Mode=EMAIL%26SolutionPage=http://127.0.0.1/DemoTenant/MarketingWorkbench/ASPX/WorkBenchLinkHandler.ashx%26Param=", str_URL);
        }

        /// <summary>
        /// Loads the seeded deliverable into the designer, then saves it with an extra connection.
        /// </summary>
        [Fact]
        public void VisualWorkflowDiagramOfTheSeededDeliverable()
        {
            // The designer used for both loading and saving.
            MWB_VisualWorkflow objDesigner = new MWB_VisualWorkflow();
            // The designer reads its input from files under session 912, so they must be written
            // before GetDiagram, under the same session ID.
            PrepareDesignerFiles("912", "9402");
            // The last argument is empty, so no INPUTXMLPATH override is given. The result is a
            // two-element list.
            System.Collections.Generic.List<object> lst_Diagram = objDesigner.GetDiagram("9402", Tenant, "ProcessDesigner", "912", User, "en-US", "");
            // Element 0 of the result is the diagram itself.
            ALVisualEditor.DiagramVO objDiagram = (ALVisualEditor.DiagramVO)lst_Diagram[0];
            // One shape per step, in order, and each shape's defid shows its kind: start, step and
            // end.
            Assert.Equal(new[] { "StartActivity", "Activity", "EndActivity" }, objDiagram.SObjects.ConvertAll(o => o.defid).ToArray());
            // The two connections reuse the IDs of the stored transitions.
            Assert.Equal(new[] { "9416", "9417" }, objDiagram.SConnections.ConvertAll(c => c.id).ToArray());
            // Element 1 is the stencil library. It holds four shape definitions.
            Assert.Equal(4, ((ALVisualEditor.Library)lst_Diagram[1]).SODefinitions.Count);

            // A second path from the start to the end: the diagram is saved and the deliverable gets the transition.
            objDiagram.SConnections.Add(new ALVisualEditor.SConnectionVO { id = "C1", From = "9411", To = "9413" });
            // A successful save answers the stored process XML. Failures answer an error code, as
            // the rule tests show.
            string str_Result = objDesigner.SaveDiagram(objDiagram, null, Tenant, "912", User, "");
            // The process XML starts with WORKFLOWPROCESS.
            Assert.StartsWith("<WORKFLOWPROCESS>", str_Result);
            // Filled by the read below.
            string str_Deliverable;
            // Read again from the store, not from the save's answer.
            Assert.Null(Facade().GetDeliverable("9402", null, "<ASSOCIATION><PROCESS_TRANSITION Type='RELATION'/></ASSOCIATION>", out str_Deliverable));
            // Three transitions: the two already stored plus the one added above.
            Assert.Equal(3, Xml(str_Deliverable).SelectNodes("WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION").Count);
        }

        /// <summary>
        /// Requesting a resource for step 9412 stores a request in REQUESTED status, linked to its
        /// resource category.
        /// </summary>
        [Fact]
        public void ResourceAllocationServiceRequestsAResourceForAStep()
        {
            // Session 913 keeps this service's temporary data apart from the other sessions.
            Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement.ResourceAllocation_WBRemoteService objService =
                new Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement.ResourceAllocation_WBRemoteService { SessionID = "913", UserID = User, TenantName = Tenant, Language = "en-US" };
            // Arguments: step 9412, category 9603, start, end and an allocation of 16. A null
            // answer means the request was created.
            Assert.Null(objService.CreatActitvityResourceRequest("9412", "9603", "2026/03/02", "2026/03/06", "16"));
            // Filtering on ALLOCATION = 16 picks out the request just made. The nested
            // RESCAT_RESREQUEST relation brings in its category.
            string str_Requests = Search(@"<SEARCH><TARGETOBJECT>ACTIVITY</TARGETOBJECT><TARGETENTITY>
                <FILTERLIST><FILTER><EXPRESSION>ACTIVITYID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>9412</EXPRESSIONVALUE></FILTER></FILTERLIST>
                <RELATIONSHIP NAME='ACTIVITY_RESOURCEREQUEST'><FILTERLIST><FILTER><EXPRESSION>ALLOCATION</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>16</EXPRESSIONVALUE></FILTER></FILTERLIST>
                <RELATIONSHIP NAME='RESCAT_RESREQUEST'/></RELATIONSHIP></TARGETENTITY></SEARCH>");
            // Path to the new request inside the search answer.
            XmlNode objRequest = Xml(str_Requests).SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST");
            // A new request starts in REQUESTED status.
            Assert.Equal("REQUESTED", objRequest.SelectSingleNode("STATUS").InnerText);
            // The request is linked to the requested category 9603.
            Assert.Equal("9603", objRequest.SelectSingleNode("RESCAT_RESREQUEST/RESOURCECAT/RESOURCECATID").InnerText);
        }

        /// <summary>
        /// Runs a hierarchical search in the store as user 9101 in session 901, fails the test on
        /// any error text, and returns the result XML.
        /// </summary>
        private static string Search(string SearchXML)
        {
            // Initialised because it is passed by ref and receives the result.
            string str_Output = null;
            // A null or empty answer means the search ran.
            Assert.True(string.IsNullOrEmpty(new Welbeza.Solutions.Facade.CommonFacade.SearchConfiguration("901", User, Tenant, "en-US").GetHierarchialData(SearchXML, ref str_Output)));
            // The caller parses the result, usually with Xml.
            return str_Output;
        }

        /// <summary>
        /// One row for role group 9201, with an empty CONTRIBUTOR column for AddUsersForRoles to
        /// fill.
        /// </summary>
        private const string RoleList = "<List><Data><Group><Row><Column Name='GROUPID'>9201</Column><Column Name='CONTRIBUTOR'/></Row></Group></Data></List>";

        /// <summary>
        /// Search for one ACTIVITY by ID. Callers add relationships by replacing the closing
        /// TARGETENTITY tag with the relationship followed by that tag.
        /// </summary>
        private static string StepSearch(string ActivityID)
        {
            // The ID is inserted into the text exactly as given.
            return "<SEARCH><TARGETOBJECT>ACTIVITY</TARGETOBJECT><TARGETENTITY><FILTERLIST><FILTER><EXPRESSION>ACTIVITYID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>"
                + ActivityID + "</EXPRESSIONVALUE></FILTER></FILTERLIST></TARGETENTITY></SEARCH>";
        }

        /// <summary>
        /// Search for one WORKFLOWPROCESS by ID, extended the same way as StepSearch.
        /// </summary>
        private static string ProcessSearch(string ProcessID)
        {
            // The same template as StepSearch, with the process ID inserted.
            return "<SEARCH><TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT><TARGETENTITY><FILTERLIST><FILTER><EXPRESSION>WORKFLOWPROCESSID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>"
                + ProcessID + "</EXPRESSIONVALUE></FILTER></FILTERLIST></TARGETENTITY></SEARCH>";
        }

        /// <summary>The seeded task with its steps and its deliverable, as the task screen holds it.</summary>
        private static System.Xml.XPath.XPathNavigator TaskNavigator()
        {
            // Filled by the read below.
            string str_Task;
            // Reads task 9403 with its steps, their information and its deliverable. This is the
            // shape the duration update reads.
            Assert.Null(Facade().GetTaskActivities("9403", null, "<ASSOCIATION><PROCESS_ACTIVITY Type='RELATION'><ACTIVITY_INFORMATION Type='RELATION'/></PROCESS_ACTIVITY><DELIVERABLE_TASK Type='RELATION'/></ASSOCIATION>", out str_Task));
            // UpdateStepDuration takes an XPathNavigator, so the answer is wrapped in a read-only
            // XPathDocument.
            return new System.Xml.XPath.XPathDocument(new System.IO.StringReader(str_Task)).CreateNavigator();
        }

        /// <summary>A new deliverable of type Brochure in the seeded project; its step IDs in type order.</summary>
        private static string NewDeliverable(out string[] Steps, string Fields = "")
        {
            // str_Output is passed by ref, so it needs a value first.
            string str_Output = null, str_Read;
            // Fields is inserted inside WORKFLOWPROCESS, so callers can add elements such as a
            // STARTDATE. The parent is seed project 9401.
            Assert.Null(Facade().CreateDeliverable("<WORKFLOWPROCESS><PROCESSNAME>Poster</PROCESSNAME>" + Fields + "</WORKFLOWPROCESS>", "9300", "9302", "9401", null, null, ref str_Output));
            // The new deliverable's ID, taken from the ref output.
            string str_ID = Xml(str_Output).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;
            // Read back with its steps to learn the IDs the store gave them.
            Assert.Null(Facade().GetDeliverable(str_ID, null, "<ASSOCIATION><PROCESS_ACTIVITY Type='RELATION'/></ASSOCIATION>", out str_Read));
            // In document order, so Steps[0] to Steps[3] are Start, Design, Review and End.
            Steps = Names(Xml(str_Read), "WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/ACTIVITYID");
            // The caller needs the ID for the reads and saves that follow.
            return str_ID;
        }

        /// <summary>
        /// The predecessor screen's files for the deliverable: RO.xml the process, T.xml its transitions with the
        /// new ones ("from>to", comma separated) marked Operation='New'. Returns the folder (ending in a separator).
        /// </summary>
        private static string PredecessorFiles(string DeliverableID, string[] Steps, string NewTransitions)
        {
            // The folder is tied to session 901, the session of the helpers that read these files.
            string str_Folder = Welbeza.ALCommon.GetTempPath() + "901\\";
            // Root element of T.xml. The new transitions are appended inside it.
            System.Text.StringBuilder sb_Transitions = new System.Text.StringBuilder("<PROCESS_TRANSITION>");
            // For example, "a>b,c>d" gives two new transitions, a to b and c to d. Each pair must
            // contain '>', or indexing arr_Ends[1] throws.
            foreach (string str_Pair in NewTransitions.Split(','))
            {
                // Element 0 is the source step and element 1 the target step.
                string[] arr_Ends = str_Pair.Split('>');
                // Each pair becomes a TRANSITION marked Operation='New', with its two step IDs.
                sb_Transitions.Append("<TRANSITION Operation='New'><FROMACTIVITY><ACTIVITY><ACTIVITYID>" + arr_Ends[0] + "</ACTIVITYID></ACTIVITY></FROMACTIVITY><TOACTIVITY><ACTIVITY><ACTIVITYID>"
                    + arr_Ends[1] + "</ACTIVITYID></ACTIVITY></TOACTIVITY></TRANSITION>");
            }
            // CreateDirectory does nothing if the folder already exists.
            System.IO.Directory.CreateDirectory(str_Folder);
            // WriteAllText overwrites, so files left by earlier tests in the same session are
            // replaced.
            System.IO.File.WriteAllText(str_Folder + "T.xml", sb_Transitions.Append("</PROCESS_TRANSITION>").ToString());
            // RO.xml carries only the deliverable's ID and an empty PROCESS_TRANSITION.
            System.IO.File.WriteAllText(str_Folder + "RO.xml", "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + DeliverableID + "</WORKFLOWPROCESSID><PROCESS_TRANSITION/></WORKFLOWPROCESS>");
            // The folder path ends in a separator, so callers append the file names directly.
            return str_Folder;
        }

        /// <summary>The files the deliverable page writes for the designer: the process and its details, read from the store.</summary>
        internal static void PrepareDesignerFiles(string Session, string DeliverableID)
        {
            // Filled by the read below.
            string str_Deliverable;
            // The association brings in steps with their details, subflows, and transitions with
            // both ends, which is all the designer draws from.
            Assert.Null(Facade().GetDeliverable(DeliverableID, null, @"<ASSOCIATION><PROCESS_ACTIVITY Type='RELATION'><ACTIVITY_INFORMATION Type='RELATION'/></PROCESS_ACTIVITY><SUBFLOWACTIVITY Type='RELATION'/>
                <PROCESS_TRANSITION Type='RELATION'><FROMACTIVITY Type='RELATION'/><TOACTIVITY Type='RELATION'/></PROCESS_TRANSITION></ASSOCIATION>", out str_Deliverable));
            // One folder per session. It must match the session passed to GetDiagram.
            string str_Folder = Welbeza.ALCommon.GetTempPath() + Session + "\\";
            // CreateDirectory does nothing if the folder already exists.
            System.IO.Directory.CreateDirectory(str_Folder);
            // The file name starts with the deliverable ID. The process is wrapped as the only
            // process of one package.
            System.IO.File.WriteAllText(str_Folder + DeliverableID + "_Pack_ProcessDef.xml", "<PACKAGEDEFINITION><PACKAGE><PACKAGE_PROCESS>" + str_Deliverable + "</PACKAGE_PROCESS></PACKAGE></PACKAGEDEFINITION>");
            // The same process, wrapped in a collection.
            System.IO.File.WriteAllText(str_Folder + DeliverableID + "_WorkflowProcessDtls.xml", "<WORKFLOWPROCESSCOLLECTION>" + str_Deliverable + "</WORKFLOWPROCESSCOLLECTION>");
        }
        #endregion

        #region Edge cases
        [Fact]
        public void Timeline_BaselineDatesAreWrittenInTheTenantsDateFormat()
        {
            // Arguments are day, month and year. Day 11 and month 1 come out as "01/11/2027":
            // month first, with the month padded to two digits.
            Assert.Equal("01/11/2027", Facade().GetDate("11", "1", "2027"));
        }

        /// <summary>
        /// A project created without managers reports "0" for str_APM.
        /// </summary>
        [Fact]
        public void Lookups_AProjectWithoutManagersKeepsTheDefaultIDs()
        {
            // No manager elements are given.
            string str_Project = "<WORKFLOWPROCESS><PROCESSNAME>Summer Launch</PROCESSNAME></WORKFLOWPROCESS>";
            // The ref string comes back with the new project's ID.
            Assert.Null(Facade().CreateProject("9300", "9301", false, ref str_Project));
            // Filled by the out parameters of the helper.
            string str_PM, str_APM, str_DM;
            // Set by the helper but not checked here.
            bool bln_CompleteAccess;
            // A null deliverable ID: only the project is looked up.
            new MWB_Helper("901", User, Tenant, "en-US").GetPM_APM_and_DM(Xml(str_Project).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText, null, out str_PM, out str_APM, out str_DM, out bln_CompleteAccess);
            // "0" is the value reported when no manager is stored.
            Assert.Equal("0", str_APM);
        }

        /// <summary>
        /// The parent lookup for deliverable 9402 returns the deliverable itself, with its project
        /// nested under it.
        /// </summary>
        [Fact]
        public void Lookups_TheParentOfADeliverableComesWithTheDeliverablesName()
        {
            // Filled by the out parameter of the lookup.
            string str_Parents;
            // A null answer means the lookup succeeded.
            Assert.Null(Facade().GetParentForDeliverable("9402", out str_Parents));
            // The deliverable is the outer element of the collection.
            XmlNode objDeliverable = Xml(str_Parents).SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
            // The outer element holds the deliverable's own name.
            Assert.Equal("Spring Brochure", objDeliverable.SelectSingleNode("PROCESSNAME").InnerText);
            // The project's name sits under PROJECT_DELIVERABLE.
            Assert.Equal("Spring Campaign", objDeliverable.SelectSingleNode("PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROCESSNAME").InnerText);
        }

        /// <summary>
        /// Saving a diagram still succeeds when one step's start date is moved and the step after
        /// it is left with no date.
        /// </summary>
        [Fact]
        public void Diagram_AStepWithoutStartDateAfterAChangedOneIsSaved()
        {
            // Filled by NewDeliverable.
            string[] arr_Steps;
            // A fresh deliverable whose steps are not yet connected.
            string str_DeliverableID = NewDeliverable(out arr_Steps);
            // The designer used for loading and saving.
            MWB_VisualWorkflow objDesigner = new MWB_VisualWorkflow();
            // Writes the designer's input files for session 912.
            PrepareDesignerFiles("912", str_DeliverableID);
            // Index 0 of GetDiagram's list is the diagram.
            ALVisualEditor.DiagramVO objDiagram = (ALVisualEditor.DiagramVO)objDesigner.GetDiagram(str_DeliverableID, Tenant, "ProcessDesigner", "912", User, "en-US", "")[0];
            // Loop i from 1 to 3 chains the steps: C1 joins Steps[0] to Steps[1], C2 joins
            // Steps[1] to Steps[2], and C3 joins Steps[2] to Steps[3].
            for (int i = 1; i < 4; i++)
                objDiagram.SConnections.Add(new ALVisualEditor.SConnectionVO { id = "C" + i, From = arr_Steps[i - 1], To = arr_Steps[i] });
            // Design starts with Review; Review has no start date.
            objDiagram.SObjects[1].startdate = objDiagram.SObjects[2].startdate;
            // Review now has no start date.
            objDiagram.SObjects[2].startdate = null;
            // The save still answers the process XML.
            Assert.StartsWith("<WORKFLOWPROCESS>", objDesigner.SaveDiagram(objDiagram, null, Tenant, "912", User, ""));
        }
        #endregion

        #region Rules
        /// <summary>
        /// A duration that would end the steps after the deliverable's due date raises the alert
        /// and leaves the steps unchanged.
        /// </summary>
        [Fact]
        public void Timeline_StepDurationBeyondTheDeliverableDueDateAlertsAndChangesNothing()
        {
            // Step 9461's search result is kept as a snapshot for comparison at the end.
            XmlDocument objBefore = Xml(Search(StepSearch("9461")));
            // Starts false so that True proves the method set the flag.
            bool bln_Alert = false;
            // Two steps of 10 working days from 2 March end after the deliverable's due date (13 March).
            Assert.Null(Facade().UpdateStepDuration(TaskNavigator(), "10", ref bln_Alert));
            // A duration of 10 raises the alert.
            Assert.True(bln_Alert);
            // Reset so the next call is checked on its own.
            bln_Alert = false;
            // A duration of 0 also raises the alert.
            Assert.Null(Facade().UpdateStepDuration(TaskNavigator(), "0", ref bln_Alert));
            // The alert was raised.
            Assert.True(bln_Alert);
            // Comparing the whole OuterXml shows that neither refused call changed the step.
            Assert.Equal(objBefore.OuterXml, Xml(Search(StepSearch("9461"))).OuterXml);
        }

        /// <summary>
        /// With two parallel branches, the deliverable's due date follows the longer branch.
        /// </summary>
        [Fact]
        public void Timeline_ParallelStepsEndTheDeliverableWithTheLongerOne()
        {
            // Filled by NewDeliverable.
            string[] arr_Steps;
            // The deliverable gets a STARTDATE through Fields. str_Activity starts null for the
            // ref call below.
            string str_DeliverableID = NewDeliverable(out arr_Steps, "<STARTDATE><DAY>11</DAY><MONTH>1</MONTH><YEAR>2027</YEAR></STARTDATE>"), str_Activity = null;
            // Set by the helper but not checked.
            XmlNode objProcess = null;
            // Design (3 days) and Review (2 days) both follow Start and precede End: from Monday 11 January, due Wednesday 13.
            string str_Files = PredecessorFiles(str_DeliverableID, arr_Steps, string.Format("{0}>{1},{0}>{2},{1}>{3},{2}>{3}", arr_Steps));
            // Saving the predecessors recalculates the deliverable's dates.
            Assert.Null(new MWB_Helper("901", User, Tenant, "en-US").SelectPredecessor_OK_Click(str_Files + "T.xml", str_Files + "RO.xml", str_DeliverableID, ref str_Activity, ref objProcess));
            // Only the DAY part of the due date is compared.
            Assert.Equal("13", Xml(Search(ProcessSearch(str_DeliverableID))).SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/DUEDATE/DAY").InnerText);
        }

        /// <summary>
        /// A deliverable created in a project saves from the designer with a changed step date, and
        /// the new date reaches the store.
        /// </summary>
        [Fact]
        public void Diagram_ADeliverableCreatedInAProjectIsSavedWithAChangedStepDate()
        {
            // Filled by NewDeliverable.
            string[] arr_Steps;
            // str_Read receives the read-back below.
            string str_DeliverableID = NewDeliverable(out arr_Steps), str_Read;
            // The designer used for loading and saving.
            MWB_VisualWorkflow objDesigner = new MWB_VisualWorkflow();
            // Writes the designer's input files for session 912.
            PrepareDesignerFiles("912", str_DeliverableID);
            // Index 0 of GetDiagram's list is the diagram.
            ALVisualEditor.DiagramVO objDiagram = (ALVisualEditor.DiagramVO)objDesigner.GetDiagram(str_DeliverableID, Tenant, "ProcessDesigner", "912", User, "en-US", "")[0];
            // Chains the four steps in order, as in the previous diagram test.
            for (int i = 1; i < 4; i++)
                objDiagram.SConnections.Add(new ALVisualEditor.SConnectionVO { id = "C" + i, From = arr_Steps[i - 1], To = arr_Steps[i] });
            // Design starts with Review.
            objDiagram.SObjects[1].startdate = objDiagram.SObjects[2].startdate;
            // The save answers the process XML.
            Assert.StartsWith("<WORKFLOWPROCESS>", objDesigner.SaveDiagram(objDiagram, null, Tenant, "912", User, ""));
            // The steps are read back to see the stored start date.
            Assert.Null(Facade().GetDeliverable(str_DeliverableID, null, "<ASSOCIATION><PROCESS_ACTIVITY Type='RELATION'/></ASSOCIATION>", out str_Read));
            // The date text's third '/' part is the day. For example, a part of "05" becomes "5"
            // after TrimStart('0') and is compared with DAY. ACTIVITY[2] is one-based in XPath, so
            // it is Design.
            Assert.Equal(objDiagram.SObjects[2].startdate.Split('/')[2].TrimStart('0'), Xml(str_Read).SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[2]/STARTDATE/DAY").InnerText);
        }

        /// <summary>
        /// Looks up the form configuration for DemoForm in the BuiltIn folder and expects the
        /// form's name back.
        /// </summary>
        [Fact]
        public void Form_TheWorkbenchFolderIsFoundUnderBothSpellings()
        {
            // Filled by the out parameter.
            string str_Form;
            // The return value is not checked, only the out value.
            new MWB_Helper("901", User, Tenant, "en-US").GetFormConfigXMLPath("BuiltIn", "DemoForm", out str_Form);
            // The out value is the form's name.
            Assert.Equal("DemoForm", str_Form);
        }

        /// <summary>
        /// Transitions that form a loop are refused, and none of them are stored.
        /// </summary>
        [Fact]
        public void Predecessors_ACycleIsRefusedAndNothingIsSaved()
        {
            // Filled by NewDeliverable.
            string[] arr_Steps;
            // A fresh deliverable with no transitions.
            string str_DeliverableID = NewDeliverable(out arr_Steps);
            // Both refs start null.
            string str_Activity = null;
            // Not checked after the call.
            XmlNode objProcess = null;
            // Design>Review plus Review>Design is a two-step loop.
            string str_Files = PredecessorFiles(str_DeliverableID, arr_Steps, arr_Steps[1] + ">" + arr_Steps[2] + "," + arr_Steps[2] + ">" + arr_Steps[1]);
            // The answer here is the error text.
            string str_Error = new MWB_Helper("901", User, Tenant, "en-US").SelectPredecessor_OK_Click(str_Files + "T.xml", str_Files + "RO.xml", str_DeliverableID, ref str_Activity, ref objProcess);
            // The error text contains the key MWB_PREDECESSOR_CYCLE.
            Assert.Contains("MWB_PREDECESSOR_CYCLE", str_Error);
            // Filled by the read below.
            string str_Read;
            // The read itself succeeds.
            Assert.Null(Facade().GetDeliverable(str_DeliverableID, null, "<ASSOCIATION><PROCESS_TRANSITION Type='RELATION'/></ASSOCIATION>", out str_Read));
            // No TRANSITION at all: not even the first pair was stored.
            Assert.Null(Xml(str_Read).SelectSingleNode("WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION"));
        }

        /// <summary>
        /// Membership in a group above the complete-access group does not give complete access.
        /// </summary>
        [Fact]
        public void Access_AGroupAboveTheCompleteAccessGroupGivesNoCompleteAccess()
        {
            // Filled by the helper.
            string str_PM, str_APM, str_DM;
            // Checked below.
            bool bln_CompleteAccess;
            // Dana Lane is only in Designers, the group above the complete-access group Reviewers.
            new MWB_Helper("901", "9102", Tenant, "en-US").GetPM_APM_and_DM("9401", null, out str_PM, out str_APM, out str_DM, out bln_CompleteAccess);
            // No complete access for this user.
            Assert.False(bln_CompleteAccess);
            // With no deliverable asked for, str_DM comes back "0".
            Assert.Equal("0", str_DM);
        }

        /// <summary>
        /// Marketing activity 9701 opens only to its owner and to members of its reader group.
        /// </summary>
        [Fact]
        public void Access_MarketingActivityOpensToItsOwnerAndReaderGroupsOnly()
        {
            // User 9101 has access.
            Assert.True(ActivityAccess("9101"));
            // Reviewers reads the activity; Ray Vega is in it, Dana Lane only in the group above it.
            Assert.True(ActivityAccess("9103"));
            // User 9102 has no access.
            Assert.False(ActivityAccess("9102"));
        }

        /// <summary>
        /// Looks up marketing activity 9701 as the given user and returns that user's access flag.
        /// The kind and the path are checked the same way for every user.
        /// </summary>
        private static bool ActivityAccess(string UserID)
        {
            // The path's parts are joined by $ALP$. The helper rewrites them with " > " between
            // the parts.
            string str_Path = "Spring$ALP$Launch";
            // Starts false, and the helper sets it.
            bool bln_Access = false;
            // The answer is the activity's kind, "Program".
            Assert.Equal("Program", new MWB_Helper("901", UserID, Tenant, "en-US").GetMarketingActivityInfo("1", "9701", ref str_Path, ref bln_Access));
            // The rewritten path is returned through the ref.
            Assert.Equal("Spring > Launch", str_Path);
            // This user's access flag.
            return bln_Access;
        }

        /// <summary>
        /// The designer refuses a diagram with a loop, and one with a step that has no connections.
        /// </summary>
        [Fact]
        public void Diagram_CyclesAndUnconnectedShapesAreRejected()
        {
            // The designer used for both saves.
            MWB_VisualWorkflow objDesigner = new MWB_VisualWorkflow();
            // The connections A>B and B>A make a loop between A and B.
            ALVisualEditor.DiagramVO objCycle = Diagram("S>A,A>B,B>A,B>E");
            // The answer to a loop ends with CYCLECONN.
            Assert.EndsWith("CYCLECONN", objDesigner.SaveDiagram(objCycle, null, Tenant, "912", User, ""));
            // A has neither an incoming nor an outgoing connection: it is named for each.
            Assert.Equal("A,AEMPTYOBJECTS", objDesigner.SaveDiagram(Diagram("S>B,B>E"), null, Tenant, "912", User, ""));
        }

        /// <summary>
        /// The designer refuses an INPUTXMLPATH that points to a file outside its temporary folder.
        /// </summary>
        [Fact]
        public void Diagram_AnInputFileOutsideTheTemporaryFolderIsRefused()
        {
            // The system's temporary path, not the tenant's temporary folder.
            string str_File = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mwb_diagram.xml");
            // A diagram that is valid in itself, so only the file's location can cause the
            // refusal.
            System.IO.File.WriteAllText(str_File, ALVisualEditor.VisualEditorHelper.SerializeDiagram(Diagram("S>A,A>B,B>E")));
            // The file's location makes GetDiagram throw ArgumentException instead of answering.
            Assert.Throws<ArgumentException>(() => new MWB_VisualWorkflow().GetDiagram("9402", Tenant, "MarketingWorkbench", "912", User, "en-US", "INPUTXMLPATH=" + str_File));
        }

        /// <summary>A diagram of start S, steps A and B and end E with the connections ("from>to", comma separated).</summary>
        private static ALVisualEditor.DiagramVO Diagram(string Connections)
        {
            // Shapes are matched by their id, and the connection strings in callers use those same
            // letters.
            ALVisualEditor.DiagramVO objDiagram = new ALVisualEditor.DiagramVO { id = "9402", library = "WorkbenchStencil" };
            // Each entry is id:defid, giving start S, steps A and B, and end E in that order.
            foreach (string str_Shape in new[] { "S:StartActivity", "A:Activity", "B:Activity", "E:EndActivity" })
                objDiagram.SObjects.Add(new ALVisualEditor.SObjectVO { id = str_Shape.Split(':')[0], defid = str_Shape.Split(':')[1] });
            // Counter for the connection IDs.
            int int_ID = 0;
            // For example, "S>B,B>E" gives C1 from S to B and C2 from B to E. Pre-increment makes
            // the numbering start at 1.
            foreach (string str_Pair in Connections.Split(','))
                objDiagram.SConnections.Add(new ALVisualEditor.SConnectionVO { id = "C" + (++int_ID), From = str_Pair.Split('>')[0], To = str_Pair.Split('>')[1] });
            // The test saves or serializes this diagram.
            return objDiagram;
        }

        /// <summary>
        /// The facade's server shapes for deliverable type 9302: its steps, its extra facets, the
        /// default digital asset section and the input of a new form.
        /// </summary>
        [Fact]
        public void ServerShapes_TypeStepsFacetsDamSectionAndFormInput()
        {
            // A single facade for all four reads.
            MktgWorkBenchFacadeClass objFacade = Facade();
            // str_Out is reused for the type and for the form input.
            string str_Out, str_Process, str_Activity, str_Section, str_SectionID, str_Final, str_FinalID;
            // A null answer means the type was read.
            Assert.Null(objFacade.GetDeliverableType("9300", "9302", out str_Out));
            // The type's steps in order.
            Assert.Equal(new[] { "Start", "Design", "Review", "End" }, Names(Xml(str_Out), "WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/ACTIVITYNAME"));
            // A null answer means the facets were read.
            Assert.Null(objFacade.GetAssociatedAdditionaFacets("9300", "9302", out str_Process, out str_Activity));
            // The process-level facet comes as a name and an ID joined by '$'.
            Assert.Equal("WORKFLOWPROCESS_PRINTSPECS$9304", str_Process);
            // A null answer means the section was read.
            Assert.Null(objFacade.GetDefaultSectionForDigitalAssets("9300", "9302", "9402", out str_Section, out str_SectionID, out str_Final, out str_FinalID));
            // A section path, with a backslash between its levels.
            Assert.Equal(@"Marketing\Brochures", str_Section);
            // A null answer means the form input was built.
            Assert.Null(objFacade.GetNewFormInputXML("DemoForm", "MarketingWorkbench", "EDIT", out str_Out));
            // The form input holds the WORKFLOWPROCESS fields of the form, here Title.
            Assert.NotNull(Xml(str_Out).SelectSingleNode("FORMINPUT[@FORMNAME='DemoForm']/WORKFLOWPROCESS/Title"));
        }

        /// <summary>
        /// A contributor picked for a role is stored on the step whose performer is that role's
        /// group.
        /// </summary>
        [Fact]
        public void RolesSavedForADeliverableAreReadBackAsContributors()
        {
            // Folder of session 915. The facade below, built for 915, reads RoleGroups.xml from
            // it.
            string str_Dir = Welbeza.Solutions.ALSolutionCommon.GetTempPath("915");
            // CreateDirectory does nothing if the folder already exists.
            System.IO.Directory.CreateDirectory(str_Dir);
            // The role groups file lists only group 9201.
            System.IO.File.WriteAllText(System.IO.Path.Combine(str_Dir, "RoleGroups.xml"), "<SEARCHOUTPUTXML><GROUPCOLLECTION><GROUP><GROUPID>9201</GROUPID></GROUP></GROUPCOLLECTION></SEARCHOUTPUTXML>");
            // 9103 is picked for group 9201. Step 9422 of the new subflow has group 9201 as its
            // selected performer.
            Assert.Null(new MktgWorkBenchFacadeClass("915", User, Tenant, "en-US").PrepareRolesXMLToUpdateDeliverable(
                "<List><Data><Group><Row><Column Name='GROUPID'>9201</Column><Column Name='CONTRIBUTOR' SelectedValue='9103'/></Row></Group></Data></List>",
                "<WORKFLOWPROCESS><PROCESS_ACTIVITY><ACTIVITY><SUBFLOWACTIVITY><WORKFLOWPROCESS><STATUS>New</STATUS><PROCESS_ACTIVITY><ACTIVITY><ACTIVITYID>9422</ACTIVITYID>"
                + "<ACTIVITY_PERFORMERTYPE><PERFORMERTYPE><PERFORMERTYPEID>9431</PERFORMERTYPEID><TYPE>Group</TYPE><ISSELECTED>1</ISSELECTED><PERFORMERTYPE_GROUP><GROUP><GROUPID>9201</GROUPID></GROUP></PERFORMERTYPE_GROUP>"
                + "</PERFORMERTYPE></ACTIVITY_PERFORMERTYPE></ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS></SUBFLOWACTIVITY></ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS>", "RoleGroups.xml"));
            // The search is extended with the ACTIVITY_CONTRIBUTOR relation.
            XmlDocument objStep = Xml(Search(StepSearch("9422").Replace("</TARGETENTITY>", "<RELATIONSHIP NAME='ACTIVITY_CONTRIBUTOR'/></TARGETENTITY>")));
            // The step's contributor is the picked user.
            Assert.Equal("9103", objStep.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_CONTRIBUTOR/USER/USERID").InnerText);
        }

        /// <summary>
        /// Roles for a deliverable type come from the task types that the type's steps run as
        /// subflows.
        /// </summary>
        [Fact]
        public void RolesOfADeliverableTypeComeFromItsSubflowStepsTaskTypes()
        {
            // Folder of session 916. str_Roles receives the answer.
            string str_Dir = Welbeza.Solutions.ALSolutionCommon.GetTempPath("916"), str_Roles;
            // CreateDirectory does nothing if the folder already exists.
            System.IO.Directory.CreateDirectory(str_Dir);
            // Group 9201 is the only selected group.
            System.IO.File.WriteAllText(System.IO.Path.Combine(str_Dir, "SelectedGroups.xml"), "<SEARCHOUTPUTXML><GROUPCOLLECTION><GROUP><GROUPID>9201</GROUPID></GROUP></GROUPCOLLECTION></SEARCHOUTPUTXML>");
            // Task type 9303 has group 9201 as participant and performer. 480 is the step's
            // duration and 8 the performer's hours.
            System.IO.File.WriteAllText(System.IO.Path.Combine(str_Dir, "TaskTypes.xml"), "<ACTIVITYCOLLECTION><ACTIVITY><SUBFLOWACTIVITY><WORKFLOWPROCESS><WORKFLOWPROCESSID>9303</WORKFLOWPROCESSID>"
                + "<PROCESS_EXTENDEDATTRIBUTE><EXTENDEDATTRIBUTE><EXTENDEDATTRIBUTENAME>ProcessType</EXTENDEDATTRIBUTENAME><VALUE>Task</VALUE></EXTENDEDATTRIBUTE></PROCESS_EXTENDEDATTRIBUTE>"
                + "<PROCESS_PARTICIPANT><PARTICIPANT><PARTICIPANTID>9201</PARTICIPANTID></PARTICIPANT></PROCESS_PARTICIPANT><PROCESS_ACTIVITY><ACTIVITY><ACTIVITYID>9321</ACTIVITYID>"
                + "<ACTIVITY_SIMULATIONINFORMATION><SIMULATIONINFORMATION><DURATION>480</DURATION></SIMULATIONINFORMATION></ACTIVITY_SIMULATIONINFORMATION>"
                + "<ACTIVITY_PERFORMER><PERFORMER><PERFORMERTYPE>Group</PERFORMERTYPE><PERFORMERID>9201</PERFORMERID><HOURS>8</HOURS></PERFORMER></ACTIVITY_PERFORMER></ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS></SUBFLOWACTIVITY></ACTIVITY></ACTIVITYCOLLECTION>");
            // The file names are relative to the session folder. The role list picks 9103 for
            // group 9201.
            Assert.Null(new MktgWorkBenchFacadeClass("916", User, Tenant, "en-US").PrepareRolesXMLForDeliverable("9300", "9302", "TaskTypes.xml", "SelectedGroups.xml",
                "<List><Data><Group><Row><Column Name='GROUPID'>9201</Column><Column Name='CONTRIBUTOR' SelectedValue='9103'/></Row></Group></Data></List>", out str_Roles));
            // The Design step (9312) of the Brochure type runs the task type 9303 as its subflow.
            Assert.Equal("9103", Xml(str_Roles).SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[@ActivityDefinitionID='9312']/SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/ACTIVITY_CONTRIBUTOR").InnerText);
        }

        /// <summary>
        /// Both reader updates must answer well-formed XML, which Xml proves by parsing without
        /// throwing.
        /// </summary>
        [Fact]
        public void ReaderUpdatesAnswerWellFormedXml()
        {
            // Filled by the out parameters.
            string str_Project, str_Brief;
            // Readers are given as a comma-separated list of ID_suffix entries.
            Assert.Null(Facade().UpdateReaders("9401", "9301", "", "9103_U,9202_G", "<List/>", true, "PROJECT", "User", out str_Project));
            // The answer is the updated project.
            Assert.Equal("9401", Xml(str_Project).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText);
            // Brief 9501 gets reader 9103.
            Assert.Null(Facade().UpdateBriefReaders("9501", "", "9103_U", "<List/>", "User", out str_Brief));
            // The answer is the updated brief.
            Assert.Equal("9501", Xml(str_Brief).SelectSingleNode("BRIEF/BRIEFID").InnerText);
        }

        /// <summary>
        /// Completing a copied task keeps a start date changed in the same call, together with its
        /// lock flag.
        /// </summary>
        [Fact]
        public void CompleteTrackingTask_KeepsTheNewStartDateAndLock()
        {
            // str_TaskID is filled by CopyTask. str_Task is built below.
            string str_TaskID, str_Task;
            // Task 9403 is copied into deliverable 9402, and the out value is the new task's ID.
            Assert.Null(Facade().CopyTask("9403", "9402", null, null, false, out str_TaskID));
            // The start is moved to day 9. PROCESS_INFORMATION is marked MODIFIED='TRUE' and
            // carries STARTDATELOCKED 1.
            str_Task = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + str_TaskID + "</WORKFLOWPROCESSID><STARTDATE><DAY>9</DAY><MONTH>3</MONTH><YEAR>2026</YEAR></STARTDATE>"
                + "<PROCESS_INFORMATION TYPE='RELATION'><WORKFLOWPROCESSINFO MODIFIED='TRUE'><STARTDATELOCKED>1</STARTDATELOCKED></WORKFLOWPROCESSINFO></PROCESS_INFORMATION></WORKFLOWPROCESS>";
            // The task's changes are passed by ref to the completion.
            Assert.Null(Facade().CompleteTrackingTask(str_TaskID, true, ref str_Task));
            // PROCESS_INFORMATION is added to the search to read back the lock.
            XmlDocument objTask = Xml(Search(ProcessSearch(str_TaskID).Replace("</TARGETENTITY>", "<RELATIONSHIP NAME='PROCESS_INFORMATION'/></TARGETENTITY>")));
            // The start date changed in the call is kept.
            Assert.Equal("9", objTask.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/STARTDATE/DAY").InnerText);
            // The task is completed.
            Assert.Equal("Completed", objTask.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/STATUS").InnerText);
            // The lock flag is kept.
            Assert.Equal("1", objTask.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/STARTDATELOCKED").InnerText);
        }

        /// <summary>
        /// The allocation view lists seeded request 9601 under its step 9421.
        /// </summary>
        [Fact]
        public void AllocationViewListsTheRequestsOfTheProjectsSteps()
        {
            // ProjectListXml limits the view to project 9401. The empty FILTERLIST applies no
            // extra filter.
            Session objSession = new Session { SessionID = "914", UserID = User, Tenant = Tenant, Language = "en-US", PersonalizationXML = "<FILTERLIST/>",
                ProjectListXml = "<ProjectList><Project id='9401'/></ProjectList>" };
            // Project 9401, category 9603, a window start, status Active and project type 9301,
            // viewed BYDATE as user 9101.
            string str_Out = new Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement.ResourceAllocation_WBRemoteService()
                .GetResourceAllocationsForResourceCategory("9401", "9603", "2026/03/01", "3", "2026", "Active", "('9301')", User, "BYDATE", false, objSession);
            // The request's activityid attribute names its step.
            Assert.Equal("9421", Xml(str_Out).SelectSingleNode("ROOT/DATA/ALLOCATIONDATA/REQUESTLIST/REQUEST[@id='9601']/@activityid").Value);
        }

        /// <summary>
        /// A request made in the test is listed next to the seeded one, even though it has no
        /// allocation comments.
        /// </summary>
        [Fact]
        public void AllocationViewListsANewRequestWithoutAllocationComments()
        {
            // The same session, 914, as the view below.
            Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement.ResourceAllocation_WBRemoteService objService =
                new Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement.ResourceAllocation_WBRemoteService { SessionID = "914", UserID = User, TenantName = Tenant, Language = "en-US" };
            // Request for step 9422 with an allocation of 6.
            Assert.Null(objService.CreatActitvityResourceRequest("9422", "9603", "2026/03/09", "2026/03/11", "6"));
            // The view is limited to project 9401 again.
            Session objSession = new Session { SessionID = "914", UserID = User, Tenant = Tenant, Language = "en-US", PersonalizationXML = "<FILTERLIST/>",
                ProjectListXml = "<ProjectList><Project id='9401'/></ProjectList>" };
            // The same view arguments as in the previous test.
            string str_Out = objService.GetResourceAllocationsForResourceCategory("9401", "9603", "2026/03/01", "3", "2026", "Active", "('9301')", User, "BYDATE", false, objSession);
            // Both requests, in the order 9421 then 9422.
            Assert.Equal(new[] { "9421", "9422" }, Names(Xml(str_Out), "ROOT/DATA/ALLOCATIONDATA/REQUESTLIST/REQUEST/@activityid"));
        }

        /// <summary>
        /// A group search built without member users still runs and finds both groups.
        /// </summary>
        [Fact]
        public void GroupSearchWithoutMemberUsersRunsAndFindsTheGroups()
        {
            // One helper builds the search and runs it.
            MWB_Helper objHelper = new MWB_Helper("901", User, Tenant, "en-US");
            // Filled by the out parameter.
            string str_Groups;
            // The IDs are separated by ';' and the other filters are empty.
            Assert.Null(objHelper.GetUserListForActualResources(objHelper.GetSearchXMLForListOfEntities("GROUP", "GROUPID", "", "", "9201;9202"), out str_Groups));
            // Both groups are found.
            Assert.Equal(2, Xml(str_Groups).SelectNodes("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP").Count);
        }

        /// <summary>
        /// Outside edit mode, the reverse timeline writes the due date it computed into the
        /// deliverable.
        /// </summary>
        [Fact]
        public void ReverseTimeline_OutsideEditModeTheDeliverableCarriesTheServicesDates()
        {
            // Only the deliverable's ID is given as input. str_Dates receives the dates.
            string str_Deliverable = "<WORKFLOWPROCESS><WORKFLOWPROCESSID>9402</WORKFLOWPROCESSID></WORKFLOWPROCESS>", str_Dates;
            // Filled by the out parameter.
            double dbl_Duration;
            // Filled by the out parameter.
            DateTime dt_Start;
            // Mode CREATE with an empty list. The due date is given as a DateTime.
            Assert.Null(Facade().CalculateReverseTimeLine(ref str_Deliverable, "<List><Data/></List>", "CREATE", new DateTime(2026, 3, 6), out dbl_Duration, out dt_Start, out str_Dates));
            // The deliverable's DUEDATE day comes from the due date that was passed in.
            Assert.Equal("6", Xml(str_Deliverable).SelectSingleNode("WORKFLOWPROCESS/DUEDATE/DAY").InnerText);
        }

        /// <summary>
        /// A reader newly added to a task gets a notification carrying the task's read-only screen
        /// link.
        /// </summary>
        [Fact]
        public void Readers_ATasksNewReadersAreSentTheTaskLink()
        {
            // Reader 9103 as the process's READERS.
            string str_Process = "<WORKFLOWPROCESS><READERS>9103</READERS></WORKFLOWPROCESS>";
            // A facade of its own, because SolutionName is set on it.
            MktgWorkBenchFacadeClass objFacade = Facade();
            // SolutionName is set before stamping the notification.
            objFacade.SolutionName = "MarketingWorkbench";
            // Task 9403 of type 9303, with reader type User and kind TASK.
            Assert.Null(objFacade.StampNotificationForProjectReaders(ref str_Process, "9403", "9303", "User", "TASK", true, false));
            // Every NOTIFICATION entity in the tenant's store.
            List<XmlElement> lst_Notifications = Welbeza.AppServer.EntityStore.ForTenant(Tenant).GetEntities("NOTIFICATION");
            // The last entity in the list is the one just stamped. It holds the link named
            // RO_TaskScreenURL.
            Assert.NotNull(lst_Notifications[lst_Notifications.Count - 1].SelectSingleNode("LINKS/LINK[@NAME='RO_TaskScreenURL']"));
        }

        #endregion

        /// <summary>
        /// Returns the InnerText of each node the XPath selects, in document order. For attribute
        /// nodes this is the value. No match gives an empty array, which Assert.Empty relies on.
        /// </summary>
        internal static string[] Names(XmlDocument Doc, string XPath)
        {
            // Every node the path selects.
            XmlNodeList objNodes = Doc.SelectNodes(XPath);
            // One entry per node.
            string[] arr_Texts = new string[objNodes.Count];
            // InnerText joins the text of all descendants.
            for (int i = 0; i < objNodes.Count; i++) arr_Texts[i] = objNodes[i].InnerText;
            // An empty array when nothing matches.
            return arr_Texts;
        }
    }

    /// <summary>009's resource allocation remoting service through the web host's gateway (Gateway.aspx).</summary>
    [Collection("web")]
    public class MktgWorkBenchGatewayTests
    {
        /// <summary>
        /// The web host shared by the "web" collection, through which each call is posted.
        /// </summary>
        private readonly WebHost m_Host;

        /// <summary>
        /// xUnit supplies the host through the collection fixture named by the attribute.
        /// </summary>
        public MktgWorkBenchGatewayTests(WebHost Host)
        {
            // Kept for every call in the class.
            m_Host = Host;
        }

        /// <summary>
        /// Posts service, method and args as form fields to Gateway.aspx and returns the "result"
        /// token of the JSON answer.
        /// </summary>
        private JToken Call(string str_Service, string str_Method, params object[] arrArgs)
        {
            // One entry per form field.
            Dictionary<string, string> dctFields = new Dictionary<string, string>();
            // The service name is prefixed with the facade's namespace.
            dctFields["service"] = "Welbeza.Solutions.Facade.MktgWorkBenchFacade." + str_Service;
            // The method to invoke on the service.
            dctFields["method"] = str_Method;
            // The arguments are serialized as one JSON array, so strings and session objects
            // travel in order.
            dctFields["args"] = JArray.FromObject(arrArgs).ToString();
            // Only the result token is returned.
            return JObject.Parse(m_Host.Post("Gateway.aspx", dctFields))["result"];
        }

        /// <summary>
        /// Initial data for the allocation view: years, statuses, project types, managers and
        /// resource categories, all read from the store.
        /// </summary>
        [Fact]
        public void GetInitialData_FiltersYearsStatusesTypesManagersAndCategoriesFromTheStore()
        {
            // The session is sent as a JSON object.
            XmlDocument objData = MktgWorkBenchTests.Xml((string)Call("ResourceManagement.ResourceAllocation_WBRemoteService", "GetInitialData",
                JObject.FromObject(new { SessionID = "914", UserID = "9101", Tenant = "DemoTenant", Language = "en-US" })));
            // The years come from the projects in the store.
            Assert.Equal(new[] { "2026", "2027" }, MktgWorkBenchTests.Names(objData, "ROOT/ProjectYears/TreeNodes/TreeNode/TreeNode/@NodeData"));
            // The default filter selects the statuses Draft, New and Active.
            Assert.Equal(new[] { "Active", "Draft", "New" }, MktgWorkBenchTests.Names(objData, "ROOT/ProjectStatusList/TreeNodes/TreeNode/TreeNode[@selected='true']/@NodeData"));
            // Completed is listed but not selected.
            Assert.Equal(new[] { "Completed" }, MktgWorkBenchTests.Names(objData, "ROOT/ProjectStatusList/TreeNodes/TreeNode/TreeNode[@selected='false']/@NodeData"));
            // Only project type 9301.
            Assert.Equal(new[] { "9301" }, MktgWorkBenchTests.Names(objData, "ROOT/PROJECTTYPES/TreeNodes/TreeNode/TreeNode/@Value"));
            // The project managers' display names.
            Assert.Equal(new[] { "Dana Lane", "Pat Morgan" }, MktgWorkBenchTests.Names(objData, "ROOT/PROJECTMANAGERS/TreeNodes/TreeNode/TreeNode/@NodeData"));
            // Category 9603's objectname.
            Assert.Equal("Designer", objData.SelectSingleNode("ROOT/ResourceCategories/ResourceCategoryList/ResourceCategory[@id='9603']/@objectname").Value);
        }

        /// <summary>
        /// GetProjectList takes its filters as raw strings and returns the matching projects.
        /// </summary>
        [Fact]
        public void GetProjectList_TakesRawXmlArgumentsAndFiltersTheProjects()
        {
            // Its filter list is empty.
            object objSession = JObject.FromObject(new { SessionID = "914", UserID = "9101", Tenant = "DemoTenant", Language = "en-US", PersonalizationXML = "<FILTERLIST/>" });
            // The statuses are joined by $AL$, the types form the list ('9301'), and the managers
            // are separated by commas.
            Assert.Equal(new[] { "9401" }, MktgWorkBenchTests.Names(MktgWorkBenchTests.Xml((string)Call("ResourceManagement.ResourceAllocation_WBRemoteService", "GetProjectList",
                "2026", "Draft$AL$New$AL$Active", "('9301')", "9101,9102", objSession)), "Chart/ProjectList/Project/@id"));
            // With only Completed, no project matches.
            Assert.Empty(MktgWorkBenchTests.Names(MktgWorkBenchTests.Xml((string)Call("ResourceManagement.ResourceAllocation_WBRemoteService", "GetProjectList",
                "2026", "Completed", "('9301')", "9101,9102", objSession)), "Chart/ProjectList/Project/@id"));
        }

        /// <summary>
        /// XML that cannot be read comes back as the service's own error result, not as an
        /// exception.
        /// </summary>
        [Fact]
        public void UpdateAllocations_AnswersTheServicesOwnErrorForRawXmlItCannotRead()
        {
            // Session 914 for the call.
            object objSession = JObject.FromObject(new { SessionID = "914", UserID = "9101", Tenant = "DemoTenant", Language = "en-US" });
            // The input breaks off after its opening tags.
            Assert.StartsWith("<RESULT><ERROR><MESSAGE>", (string)Call("ResourceManagement.ResourceAllocation_WBRemoteService", "UpdateAllocations", "<ALLOCATIONS><BAD>", objSession));
        }
    }

    /// <summary>009's resource allocation service: the allocation view's requests and allocations, and the unavailability screen.</summary>
    public class MktgWorkBenchTestsResourceAllocation
    {
        /// <summary>
        /// Each call builds a new service for session 944 as user 9101.
        /// </summary>
        private static Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement.ResourceAllocation_WBRemoteService Service()
        {
            // The service's session values are set through its properties.
            return new Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement.ResourceAllocation_WBRemoteService { SessionID = "944", UserID = "9101", TenantName = "DemoTenant", Language = "en-US" };
        }

        /// <summary>
        /// Session 944 limited to project 9401, with no extra filter.
        /// </summary>
        private static Session ViewSession()
        {
            // ProjectListXml lists only project 9401.
            return new Session { SessionID = "944", UserID = "9101", Tenant = "DemoTenant", Language = "en-US", PersonalizationXML = "<FILTERLIST/>",
                ProjectListXml = "<ProjectList><Project id='9401'/></ProjectList>" };
        }

        /// <summary>
        /// The year argument is the first four characters of StartDate, so dates must begin with
        /// the year. The window argument is fixed at "1".
        /// </summary>
        private static XmlDocument View(string StartDate)
        {
            // The other arguments match the earlier view calls.
            return MktgWorkBenchTests.Xml(Service().GetResourceAllocationsForResourceCategory("9401", "9603", StartDate, "1", StartDate.Substring(0, 4), "Active", "('9301')", "9101", "BYDATE", false, ViewSession()));
        }

        /// <summary>
        /// A request that starts before the window but ends inside it is still listed.
        /// </summary>
        [Fact]
        public void AllocationView_ListsARequestThatBeganBeforeTheWindow()
        {
            // Request 9601 runs from 2026/03/02 to 2026/03/04.
            Assert.NotNull(View("2026/03/03").SelectSingleNode("ROOT/DATA/ALLOCATIONDATA/REQUESTLIST/REQUEST[@id='9601']"));
        }

        /// <summary>
        /// A request for a step that belongs to the deliverable itself, not to a task, is listed
        /// and can be allocated.
        /// </summary>
        [Fact]
        public void AllocationView_ADeliverableStepsRequestIsListedAndAllocated()
        {
            // The End step 9413 lies in deliverable 9402 itself, not in a task.
            Assert.Null(Service().CreatActitvityResourceRequest("9413", "9603", "2027/02/01", "2027/02/05", "16"));
            // The window starts at the request's start.
            XmlDocument objView = View("2027/02/01");
            // The step appears in the view's activity list.
            Assert.NotNull(objView.SelectSingleNode("//ACTIVITYLIST/ACTIVITY[@id='9413']"));
            // The new request's ID is read from the view and passed on to UpdateAllocations.
            string str_RequestID = objView.SelectSingleNode("ROOT/DATA/ALLOCATIONDATA/REQUESTLIST/REQUEST[@activityid='9413']/@id").Value;

            // One allocation, marked CREATE, against that request for resource 9602 with
            // allocation 16.
            string str_Result = Service().UpdateAllocations("<DATA><ACTIVITYPRIMARYCONTRIBUTORLIST/><ALLOCATIONLIST><ALLOCATION id='N1' operation='CREATE' requestid='" + str_RequestID +
                "' activityid='9413' startdate='2027/02/01' enddate='2027/02/05' resourcedefid='9602' rescatid='9603' allocation='16' RDefUserID='9101'/></ALLOCATIONLIST><REQUESTLIST/></DATA>", ViewSession());
            // The answer is XML.
            XmlDocument objResult = MktgWorkBenchTests.Xml(str_Result);
            // No ERROR element.
            Assert.Null(objResult.SelectSingleNode("RESULT/ERROR"));
            // Exactly one primary contributor entry for the step.
            Assert.Equal(1, objResult.SelectNodes("RESULT/ACTIVITYPRIMARYCONTRIBUTORLIST/ACTIVITY[@id='9413']").Count);
        }

        /// <summary>
        /// An unknown resource gives an error element instead of data.
        /// </summary>
        [Fact]
        public void UnavailabilityScreen_AnUnknownResourceAnswersAnError()
        {
            // 9699 is not a seeded resource.
            Assert.NotNull(MktgWorkBenchTests.Xml(Service().GetUnAvailabilityDataForUnAvailabilityScreen("9699", "2026", ViewSession())).SelectSingleNode("ROOT/ERROR"));
        }
    }
}

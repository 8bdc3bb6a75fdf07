/*
 * Exercises ProcessManagerClass against the tenant's application-server store. It covers package
 * definitions, process instantiation, forward and reverse timelines, activity and process state
 * changes, data and binder hand-over to sub-processes, the WSDL registry, a SOAP service task,
 * media jobs, PDF review annotations and document consolidation. Most tests build their input as
 * XML text, store it through OMInterface.Execute with a CREATEDATA operation, call one manager
 * method and read the result back through GetProcess, GetActivity or the EntityStore. Manager
 * calls are checked for a null result on success and for error text on failure. State changes that
 * go through the PROCESSMANAGER queue only land once Pump has drained it, so those tests call Pump
 * after each change and before reading.
 */
using System;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Framework;
using Welbeza.ProcessManager;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// 011 ProcessManager against the application-server store of install/DemoTenant.
    /// The state machine tests need rabbitmq-server and MONO_MESSAGING_PROVIDER (test.sh): the
    /// PROCESSMANAGER queue is drained here into ProcessManagerQueueComponent, as the listener does.
    /// </summary>
    public class ProcessManagerTests
    {
        /// <summary>
        /// Tenant that every manager, OMInterface and EntityStore call in this class works on.
        /// </summary>
        private const string Tenant = "DemoTenant";

        #region Helpers
        /// <summary>
        /// A new instance is built on each call. Tests that make several calls either call this
        /// each time or keep one instance in a local.
        /// </summary>
        private static ProcessManagerClass Manager() { return new ProcessManagerClass(99, 7, "en-US", Tenant); }

        /// <summary>
        /// Reads a fixture as text from the test project's ProcessManager folder, reached by going
        /// one level up from the installation directory and into tests. A missing file makes
        /// File.ReadAllText throw.
        /// </summary>
        private static string Data(string Name)
        {
            return File.ReadAllText(Path.Combine(ALCommon.GetInstallationDir(), "..", "tests", "Welbeza.Tests", "ProcessManager", Name));
        }

        /// <summary>
        /// Parses XML text into a new document. Malformed text throws XmlException, so a broken
        /// result from a manager call fails the test here.
        /// </summary>
        private static XmlDocument Xml(string Text) { XmlDocument objDoc = new XmlDocument(); objDoc.LoadXml(Text); return objDoc; }

        /// <summary>Creates the designer package of BriefPackage.xml under a new name; returns its PACKAGEDEFINITIONID.</summary>
        private static string CreatePackage(string Name)
        {
            // Replace renames every occurrence of BriefPackage in the fixture, not only the name
            // element. This gives each caller its own package, since PackageNameMustBeUnique shows
            // a repeated name is refused.
            string str_Input = Data("BriefPackage.xml").Replace("BriefPackage", Name);
            // The input is passed by ref and comes back as the stored package, which is where the
            // new PACKAGEDEFINITIONID is read from.
            Assert.Null(Manager().CreatePackageDefinition(ref str_Input));
            return Xml(str_Input).SelectSingleNode("PACKAGEDEFINITION/PACKAGEDEFINITIONID").InnerText;
        }

        /// <summary>Instantiates process REVIEW of the seeded ReviewPackage (11100) starting StartDate and stores it.</summary>
        private static ulong CreateProcess(DateTime StartDate)
        {
            // Tests that use this overload look up the activities Start, Draft, Approve and End by
            // name.
            return CreateProcess("11100", "REVIEW", StartDate);
        }

        /// <summary>Instantiates a process definition of a package starting StartDate and stores it.</summary>
        private static ulong CreateProcess(string PackageID, string DefinitionID, DateTime StartDate)
        {
            // The start date is written as separate DAY, MONTH and YEAR elements without leading
            // zeros, so the 4th of January gives DAY 4 and MONTH 1. The definition ID goes in an
            // attribute, and the Generic sub-category goes in a WORKFLOWINFORMATION relation.
            string str_Process = "<WORKFLOWPROCESS ProcessDefinitionID='" + DefinitionID + "'><PROCESSNAME>Spring brochure</PROCESSNAME><STARTDATE><DAY>" + StartDate.Day
                + "</DAY><MONTH>" + StartDate.Month + "</MONTH><YEAR>" + StartDate.Year + "</YEAR></STARTDATE>"
                + "<WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION><WORKFLOWSUBCATEGORY>Generic</WORKFLOWSUBCATEGORY></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION></WORKFLOWPROCESS>";
            // CreateProcess rewrites str_Process by ref, and the helper then stores that text
            // itself. The third argument is true here, where the test of instantiation without
            // children passes false.
            Assert.Null(Manager().CreateProcess(PackageID, DefinitionID, true, false, "MARKETING WORKBENCH", ref str_Process));
            // Wraps the instantiated process in a CREATEDATA operation on ENTITY with TRANSACTION
            // TRUE. The text is concatenated as is, so it must stay well-formed XML.
            string str_Queue = "<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'>" + str_Process
                + "</PARAM></OPERATION><TRANSACTION>TRUE</TRANSACTION></INPUTXML>";
            Assert.Null(new OMInterface(7, "en-US", Tenant).Execute(ref str_Queue));
            // The process ID is read from the CreateProcess output rather than from the stored
            // queue text, so the ID the tests use is the one CreateProcess put there.
            return Convert.ToUInt64(Xml(str_Process).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText);
        }

        /// <summary>The process with its activities (and their information) and transitions.</summary>
        private static XmlDocument ReadProcess(ulong ProcessID)
        {
            string str_Process;
            // The association names the activity fields and relations the tests read: ID, name,
            // status, dates and information. For each transition it asks only for the IDs of its
            // from and to activities.
            Assert.Null(Manager().GetProcess(ProcessID, "<ASSOCIATION GetAllFacets='FALSE'><PROCESS_ACTIVITY Type='RELATION'><ACTIVITY><ACTIVITYID/><ACTIVITYNAME/><STATUS/>"
                + "<STARTDATE/><DUEDATE/><ACTIVITY_INFORMATION Type='RELATION'/></ACTIVITY></PROCESS_ACTIVITY><PROCESS_TRANSITION Type='RELATION'><TRANSITION><TRANSITIONID/>"
                + "<FROMACTIVITY Type='RELATION'><ACTIVITY><ACTIVITYID/></ACTIVITY></FROMACTIVITY><TOACTIVITY Type='RELATION'><ACTIVITY><ACTIVITYID/></ACTIVITY></TOACTIVITY>"
                + "</TRANSITION></PROCESS_TRANSITION></ASSOCIATION>", null, out str_Process));
            // Callers get a document whose root is WORKFLOWPROCESS, which is where the XPath in
            // ActivityID and Status starts.
            return Xml(str_Process);
        }

        private static string ActivityID(XmlDocument Process, string Name)
        {
            // Finds the first activity whose ACTIVITYNAME equals Name. If none matches,
            // SelectSingleNode returns null and reading InnerText throws NullReferenceException,
            // so a missing activity fails the test right here.
            return Process.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='" + Name + "']/ACTIVITYID").InnerText;
        }

        private static string Status(XmlDocument Process, string Name)
        {
            // Same lookup as ActivityID, but it returns the STATUS text (New, Active, Completed or
            // Cancelled) that the tests compare.
            return Process.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='" + Name + "']/STATUS").InnerText;
        }

        private static DateTime Date(XmlNode Node)
        {
            // Builds a date from the DAY, MONTH and YEAR children of Node; for example DAY 11 and
            // MONTH 1 give the 11th of January of the YEAR given. A missing child throws, and an
            // out-of-range day makes the DateTime constructor throw.
            return new DateTime(int.Parse(Node.SelectSingleNode("YEAR").InnerText), int.Parse(Node.SelectSingleNode("MONTH").InnerText), int.Parse(Node.SelectSingleNode("DAY").InnerText));
        }

        /// <summary>Hands every message waiting in the PROCESSMANAGER queue to the queue component (the listener's work).</summary>
        private static void Pump()
        {
            // Opens the local private PROCESSMANAGER queue by its path name.
            MessageQueue objQueue = new MessageQueue(@".\private$\PROCESSMANAGER");
            // Bodies are read as plain strings, which is what
            // ProcessManagerQueueComponent.ProcessMessage takes.
            objQueue.Formatter = new XmlMessageFormatter(new Type[] { typeof(string) });
            // One component instance handles every message of this drain.
            ProcessManagerQueueComponent objComponent = new ProcessManagerQueueComponent();
            // Messages produced while a message is handled land on the same queue and are picked
            // up by later passes of this loop. One Pump therefore carries a chain of follow-on
            // steps through to its end.
            while (true)
            {
                Message objMessage;
                // Receive waits up to two seconds, and any MessageQueueException, a timeout
                // included, ends the drain. Pump therefore returns only after the queue has stayed
                // empty for two seconds.
                try { objMessage = objQueue.Receive(TimeSpan.FromSeconds(2)); }
                catch (MessageQueueException) { return; }
                // The cast relies on the string formatter set above.
                objComponent.ProcessMessage((string)objMessage.Body);
            }
        }
        #endregion

        #region Timelines with a deferred activity, a process instantiated without its children
        /// <summary>
        /// Stores Start -> A, Start -> B -> C, A and C -> D -> X -> End, D and X with a resource request: D waits for C, X for D.
        /// Returns the stored queue XML with its IDs; IDs holds the process ID, then the activity IDs in that order.
        /// </summary>
        private static XmlDocument BranchedProcess(out ulong[] IDs)
        {
            // Slot 0 holds the process ID, and slots 1 to 7 hold the activities Start, A, B, C, D,
            // X and End in the order of arr_Names.
            IDs = new ulong[8];
            // Each slot gets its ID from UniqueID.Read before any XML is built, so the transitions
            // can refer to activities by ID.
            for (int i = 0; i < IDs.Length; i++) UniqueID.Read(ref IDs[i]);
            // Every activity and the process share one start and due date. Spreading them out is
            // left to the timeline calculations under test.
            string str_Date = "<DAY>4</DAY><MONTH>1</MONTH><YEAR>2027</YEAR>", str_Activities = "", str_Transitions = "";
            string[] arr_Names = { "Start", "A", "B", "C", "D", "X", "End" };
            // For i from 0 to 6, the activity takes IDs[i + 1]. Only i 0 is a start activity and
            // only i 6 an end activity, and each has duration 1 and STARTDATELOCKED 0.
            for (int i = 0; i < 7; i++)
            {
                // i 4 and 5 are D and X, the only two activities that get an empty resource
                // request.
                str_Activities += "<ACTIVITY><ACTIVITYID>" + IDs[i + 1] + "</ACTIVITYID><ACTIVITYNAME>" + arr_Names[i] + "</ACTIVITYNAME><STATUS>New</STATUS><STARTACTIVITY>" + (i == 0 ? "True" : "False")
                    + "</STARTACTIVITY><ENDACTIVITY>" + (i == 6 ? "True" : "False") + "</ENDACTIVITY><STARTDATE>" + str_Date + "</STARTDATE><DUEDATE>" + str_Date + "</DUEDATE>"
                    + "<ACTIVITY_INFORMATION TYPE='RELATION'><ACTIVITYINFORMATION><ACTIVITYINFORMATIONID>0</ACTIVITYINFORMATIONID><DURATION>1</DURATION><STARTDATELOCKED>0</STARTDATELOCKED></ACTIVITYINFORMATION></ACTIVITY_INFORMATION>"
                    + (i == 4 || i == 5 ? "<ACTIVITY_RESOURCEREQUEST TYPE='RELATION'><RESOURCEREQUEST><RESOURCEREQUESTID>0</RESOURCEREQUESTID></RESOURCEREQUEST></ACTIVITY_RESOURCEREQUEST>" : "") + "</ACTIVITY>";
            }
            // Each pair indexes IDs: [1, 2] is Start to A, [1, 3] Start to B, [3, 4] B to C, [2,
            // 5] A to D, [4, 5] C to D, [5, 6] D to X and [6, 7] X to End. D therefore has two
            // incoming transitions.
            foreach (int[] arr_Link in new[] { new[] { 1, 2 }, new[] { 1, 3 }, new[] { 3, 4 }, new[] { 2, 5 }, new[] { 4, 5 }, new[] { 5, 6 }, new[] { 6, 7 } })
            {
                str_Transitions += "<TRANSITION><TRANSITIONID>0</TRANSITIONID><FROMACTIVITY TYPE='RELATION'><ACTIVITY><ACTIVITYID>" + IDs[arr_Link[0]] + "</ACTIVITYID></ACTIVITY></FROMACTIVITY>"
                    + "<TOACTIVITY TYPE='RELATION'><ACTIVITY><ACTIVITYID>" + IDs[arr_Link[1]] + "</ACTIVITYID></ACTIVITY></TOACTIVITY></TRANSITION>";
            }
            // The process carries status New, with duration 0 and STARTDATELOCKED 0 in its
            // information, and its activities and transitions nested as relations.
            string str_Queue = "<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'><WORKFLOWPROCESS><WORKFLOWPROCESSID>" + IDs[0]
                + "</WORKFLOWPROCESSID><STATUS>New</STATUS><STARTDATE>" + str_Date + "</STARTDATE><PROCESS_INFORMATION TYPE='RELATION'><WORKFLOWPROCESSINFO><WORKFLOWPROCESSINFOID>0</WORKFLOWPROCESSINFOID>"
                + "<DURATION>0</DURATION><STARTDATELOCKED>0</STARTDATELOCKED></WORKFLOWPROCESSINFO></PROCESS_INFORMATION><PROCESS_ACTIVITY TYPE='RELATION'>" + str_Activities
                + "</PROCESS_ACTIVITY><PROCESS_TRANSITION TYPE='RELATION'>" + str_Transitions + "</PROCESS_TRANSITION></WORKFLOWPROCESS></PARAM></OPERATION></INPUTXML>";
            // Stored in one CREATEDATA operation, here without a TRANSACTION element, unlike the
            // CreateProcess helper.
            Assert.Null(new OMInterface(7, "en-US", Tenant).Execute(ref str_Queue));
            // The whole INPUTXML document is returned, not just the process, so callers search it
            // with // paths or hand it over as a navigator.
            return Xml(str_Queue);
        }

        /// <summary>
        /// Times the branched process through the create-deliverable timeline, then checks that B
        /// and C end up with no resource request relation.
        /// </summary>
        [Fact]
        public void DeferredActivitiesKeepTheirResourceRequests()
        {
            ulong[] arr_IDs;
            XmlDocument objProcess = BranchedProcess(out arr_IDs);
            string str_Duration;
            DateTime dt_Due;
            // The navigator runs over the stored queue XML from BranchedProcess rather than over a
            // fresh read of the process.
            Assert.Null(Manager().NewCalculateTimeLine_ForCreateDeliverable(arr_IDs[0].ToString(), new DateTime(2027, 1, 4), objProcess.CreateNavigator(), out str_Duration, out dt_Due));
            // B and C are the activities dated just before D and X were deferred.
            Welbeza.AppServer.EntityStore objStore = Welbeza.AppServer.EntityStore.ForTenant(Tenant);
            // arr_IDs[3] is B and arr_IDs[4] is C, because slot 0 holds the process. D and X,
            // which were given resource requests, are slots 5 and 6.
            Assert.Empty(objStore.GetRelated(arr_IDs[3].ToString(), "ACTIVITY_RESOURCEREQUEST"));
            Assert.Empty(objStore.GetRelated(arr_IDs[4].ToString(), "ACTIVITY_RESOURCEREQUEST"));
        }

        /// <summary>
        /// Recalculates the branched process's timeline and compares every saved activity's
        /// information IDs with what was stored.
        /// </summary>
        [Fact]
        public void DeferredActivitiesAreSavedWithTheirOwnActivityInformation()
        {
            ulong[] arr_IDs;
            XmlDocument objProcess = BranchedProcess(out arr_IDs);
            string str_Timeline, str_Duration;
            DateTime dt_Due;
            // CalculateTimeLine hands back the saved timeline as XML in str_Timeline, together
            // with the duration text and the due date.
            Assert.Null(Manager().CalculateTimeLine(arr_IDs[0].ToString(), new DateTime(2027, 1, 4), out str_Timeline, out str_Duration, out dt_Due));
            XmlNodeList objSaved = Xml(str_Timeline).SelectNodes("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY");
            // All seven activities, D and X included, must appear in the saved timeline.
            Assert.Equal(7, objSaved.Count);
            foreach (XmlNode objActivity in objSaved)
            {
                // Joining the saved activity's information IDs with commas turns a duplicate into
                // a mismatch. One node gives its ID alone, while two would give something like
                // 12,34 against the stored 12.
                Assert.Equal(objProcess.SelectSingleNode("//ACTIVITY[ACTIVITYID='" + objActivity["ACTIVITYID"].InnerText + "']/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").InnerText,
                    string.Join(",", objActivity.SelectNodes("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Cast<XmlNode>().Select(objID => objID.InnerText)));
            }
        }

        /// <summary>
        /// Builds a package with its DURATION 0 elements stripped and instantiates REVIEW without
        /// children. It expects just two activities joined by one transition.
        /// </summary>
        [Fact]
        public void ProcessWithoutChildInstantiationGetsItsStartAndEndActivitiesWhenTheDefinitionHasNoDuration()
        {
            // Both replacements apply to every occurrence, so every DURATION 0 element in the
            // fixture is removed.
            string str_Input = Data("BriefPackage.xml").Replace("BriefPackage", "NoDurationPackage").Replace("<DURATION>0</DURATION>", "");
            Assert.Null(Manager().CreatePackageDefinition(ref str_Input));
            string str_Process = "<WORKFLOWPROCESS ProcessDefinitionID='REVIEW'><PROCESSNAME>Spring brochure</PROCESSNAME></WORKFLOWPROCESS>";
            // The third argument is false here, where the CreateProcess helper passes true. The
            // result is only read, never stored.
            Assert.Null(Manager().CreateProcess(Xml(str_Input).SelectSingleNode("PACKAGEDEFINITION/PACKAGEDEFINITIONID").InnerText, "REVIEW", false, false, "MARKETING WORKBENCH", ref str_Process));
            // Two activities and the single transition between them, the start and end ones named
            // in the test.
            Assert.Equal(2, Xml(str_Process).SelectNodes("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY").Count);
            Assert.Equal(1, Xml(str_Process).SelectNodes("WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION").Count);
        }
        #endregion

        /// <summary>
        /// Takes one package through create, existence check, XPDL read, process definition read,
        /// listing and delete by ID.
        /// </summary>
        [Fact]
        public void PackageDefinitionIsStoredAndReadBackAsXPDL()
        {
            string str_ID = CreatePackage("BriefPackage1");
            ProcessManagerClass objPM = Manager();
            // The second argument of IsPackageExists is 0 in every existence check in this class.
            Assert.True(objPM.IsPackageExists("BriefPackage1", "0"));

            XmlNode objXPDL;
            // The XPDL comes back as an XmlNode, and its REVIEW WorkflowProcess must be marked as
            // the current version.
            Assert.Null(objPM.GetXPDL(str_ID, "ID", out objXPDL));
            Assert.Equal("Yes", objXPDL.SelectSingleNode("Package/WorkflowProcesses/WorkflowProcess[@Id='REVIEW']/@CurrentVersion").Value);

            string str_Definition;
            Assert.Null(objPM.GetProcessDefinitionByID(Convert.ToUInt64(str_ID), "REVIEW", out str_Definition));
            // The REVIEW definition has four activities, the same count the instantiation tests
            // find.
            Assert.Equal(4, Xml(str_Definition).SelectNodes("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY").Count);

            string str_List;
            // Called with false here. The next test passes true and finds XPDLFILE entries in the
            // list.
            Assert.Null(objPM.GetPackageDefinitionList(false, out str_List));
            Assert.Contains("BriefPackage1", str_List);

            // After the delete by ID, the same name must no longer be found.
            Assert.Null(objPM.DeletePackageDefinitionByID(Convert.ToUInt64(str_ID)));
            Assert.False(objPM.IsPackageExists("BriefPackage1", "0"));
        }

        /// <summary>
        /// Adds a subflow reference to the seeded package 11100 in Draft, then checks the list with
        /// XPDL and which package counts as referenced.
        /// </summary>
        [Fact]
        public void PackageListWithXPDLAnswersWhichPackagesAreReferenced()
        {
            // The second Replace appends a SUBFLOWINFORMATION with PACKAGEREFID 11100 right after
            // Draft's name, so the new package points at the seeded one.
            string str_Input = Data("BriefPackage.xml").Replace("BriefPackage", "BriefPackage3").Replace("<ACTIVITYNAME>Draft</ACTIVITYNAME>",
                "<ACTIVITYNAME>Draft</ACTIVITYNAME><ACTIVITY_SUBFLOWINFORMATION><SUBFLOWINFORMATION><PACKAGEREFID>11100</PACKAGEREFID></SUBFLOWINFORMATION></ACTIVITY_SUBFLOWINFORMATION>");
            ProcessManagerClass objPM = Manager();
            Assert.Null(objPM.CreatePackageDefinition(ref str_Input));
            string str_ID = Xml(str_Input).SelectSingleNode("PACKAGEDEFINITION/PACKAGEDEFINITIONID").InnerText, str_List;
            Assert.Null(objPM.GetPackageDefinitionList(true, out str_List));
            // With true, the list carries each package's XPDLFILE down to its WORKFLOWPROCESS
            // elements.
            Assert.NotNull(Xml(str_List).SelectSingleNode("//PACKAGEDEFINITION[PACKAGEDEFINITIONID='" + str_ID + "']/XPDLFILE/PACKAGE/WORKFLOWPROCESSES/WORKFLOWPROCESS"));
            bool bln_Used, bln_Unused;
            // The new package refers to 11100, so bln_Used must be true. Nothing refers to the new
            // package, so bln_Unused must be false.
            Assert.Null(objPM.IsObjectReferenced("11100", "PACKAGEDEFINITION", out bln_Used));
            Assert.Null(objPM.IsObjectReferenced(str_ID, "PACKAGEDEFINITION", out bln_Unused));
            Assert.True(bln_Used);
            Assert.False(bln_Unused);
        }

        [Fact]
        public void PackageNameMustBeUnique()
        {
            // The first create must succeed. The second, with the same renamed fixture, must fail
            // with PACKAGENAME_ALREADY_EXISTS in its error text.
            CreatePackage("BriefPackage2");
            string str_Input = Data("BriefPackage.xml").Replace("BriefPackage", "BriefPackage2");
            string str_Error = Manager().CreatePackageDefinition(ref str_Input);
            Assert.Contains("PACKAGENAME_ALREADY_EXISTS", str_Error);
        }

        /// <summary>
        /// BriefPackage4 refers to 11100, so both ways of deleting the seeded package are refused,
        /// while BriefPackage4 itself deletes by name.
        /// </summary>
        [Fact]
        public void DeleteByNameDeletesAnUnreferencedPackageAndRefusesAReferencedOne()
        {
            string str_Input = Data("BriefPackage.xml").Replace("BriefPackage", "BriefPackage4").Replace("<ACTIVITYNAME>Draft</ACTIVITYNAME>",
                "<ACTIVITYNAME>Draft</ACTIVITYNAME><ACTIVITY_SUBFLOWINFORMATION><SUBFLOWINFORMATION><PACKAGEREFID>11100</PACKAGEREFID></SUBFLOWINFORMATION></ACTIVITY_SUBFLOWINFORMATION>");
            ProcessManagerClass objPM = Manager();
            Assert.Null(objPM.CreatePackageDefinition(ref str_Input));
            // Both delete calls run when the array is built, before the loop. Each must return the
            // same refusal message, so ReviewPackage stays.
            foreach (string str_Error in new[] { objPM.DeletePackageDefinitionByID(11100), objPM.DeletePackageDefinitionByName("ReviewPackage") })
            {
                Assert.Contains("<ERRORMESSAGE>Cannot delete referenced package.</ERRORMESSAGE>", str_Error);
            }
            // Nothing references BriefPackage4, so deleting it by name succeeds and the existence
            // check then fails.
            Assert.Null(objPM.DeletePackageDefinitionByName("BriefPackage4"));
            Assert.False(objPM.IsPackageExists("BriefPackage4", "0"));
        }

        /// <summary>
        /// Renames the definition's activity IDs to single letters and checks that each stored
        /// transition leads to the next activity in order.
        /// </summary>
        [Fact]
        public void CreateProcessInstantiatesActivitiesAndTransitionsInOrder()
        {
            // One-letter activity IDs (S, W, P, E): each letter also occurs in the transitions' element names.
            string str_Input = Data("BriefPackage.xml").Replace("BriefPackage", "LetterPackage").Replace(">START<", ">S<").Replace(">DRAFT<", ">W<").Replace(">APPROVE<", ">P<").Replace(">END<", ">E<");
            // The renamed package keeps its REVIEW process, which the call below instantiates.
            Assert.Null(Manager().CreatePackageDefinition(ref str_Input));
            // Creates and stores a process of the new package, then reads it back with its
            // activities and transitions.
            XmlDocument objProcess = ReadProcess(CreateProcess(Xml(str_Input).SelectSingleNode("PACKAGEDEFINITION/PACKAGEDEFINITIONID").InnerText, "REVIEW", new DateTime(2027, 1, 4)));
            Assert.Equal("New", objProcess.SelectSingleNode("WORKFLOWPROCESS/STATUS").InnerText);
            Assert.Equal(4, objProcess.SelectNodes("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY").Count);
            string[] arr_Names = { "Start", "Draft", "Approve", "End" };
            // For i from 0 to 2, the transition leaving names[i] must end at names[i + 1]: Start
            // to Draft, Draft to Approve and Approve to End. SelectSingleNode takes the first
            // transition leaving an activity.
            for (int i = 0; i < 3; i++)
            {
                XmlNode objTransition = objProcess.SelectSingleNode("WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + ActivityID(objProcess, arr_Names[i]) + "']");
                Assert.Equal(ActivityID(objProcess, arr_Names[i + 1]), objTransition.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").InnerText);
            }
        }

        /// <summary>
        /// Reads one activity of a created process with and without an association, then deletes
        /// the process and expects GetProcess to report it missing.
        /// </summary>
        [Fact]
        public void ProcessAndActivityAreReadAndDeleted()
        {
            ulong ul_ID = CreateProcess(new DateTime(2027, 1, 4));
            ProcessManagerClass objPM = Manager();
            string str_Activity;
            // With a null association, the activity still comes back with its name.
            Assert.Null(objPM.GetActivity(Convert.ToUInt64(ActivityID(ReadProcess(ul_ID), "Draft")), null, null, out str_Activity));
            Assert.Equal("Draft", Xml(str_Activity).SelectSingleNode("ACTIVITY/ACTIVITYNAME").InnerText);
            // An association without GetAllFacets still brings the activity's information.
            Assert.Null(objPM.GetActivity(Convert.ToUInt64(ActivityID(ReadProcess(ul_ID), "Draft")), "<ASSOCIATION/>", null, out str_Activity));
            Assert.NotNull(Xml(str_Activity).SelectSingleNode("ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION"));

            // DeleteProcess with a null second argument must succeed. After it, GetProcess returns
            // an error naming ProcessDoesNotExist.
            Assert.Null(objPM.DeleteProcess(ul_ID, null));
            string str_Process;
            Assert.Contains("ProcessDoesNotExist", objPM.GetProcess(ul_ID, null, null, out str_Process));
        }

        /// <summary>
        /// Updates Draft's description and, through its information node marked MODIFIED, its
        /// duration, then reads both back.
        /// </summary>
        [Fact]
        public void ActivityOfACreatedProcessIsUpdated()
        {
            XmlNode objDraft = ReadProcess(CreateProcess(new DateTime(2027, 1, 8))).SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='Draft']");
            // The information node carries its existing ACTIVITYINFORMATIONID so the update
            // targets the stored node. Only DESCRIPTION and DURATION are given.
            string str_ID = objDraft["ACTIVITYID"].InnerText, str_Activity = "<ACTIVITY><ACTIVITYID>" + str_ID + "</ACTIVITYID><DESCRIPTION>Write it again</DESCRIPTION>"
                + "<ACTIVITY_INFORMATION TYPE='RELATION'><ACTIVITYINFORMATION MODIFIED='TRUE'><ACTIVITYINFORMATIONID>" + objDraft.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").InnerText
                + "</ACTIVITYINFORMATIONID><DURATION>5</DURATION></ACTIVITYINFORMATION></ACTIVITY_INFORMATION></ACTIVITY>";
            // All four flags are false. The ref argument is reused for the read below.
            Assert.Null(Manager().UpdateActivity(ref str_Activity, false, false, false, false));
            Assert.Null(Manager().GetActivity(Convert.ToUInt64(str_ID), null, null, out str_Activity));
            Assert.Equal("Write it again", Xml(str_Activity).SelectSingleNode("ACTIVITY/DESCRIPTION").InnerText);
            Assert.Equal("5", Xml(str_Activity).SelectSingleNode("ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").InnerText);
        }

        /// <summary>
        /// Stores an activity set through the object manager and reads it back by the ID found in
        /// the stored queue text.
        /// </summary>
        [Fact]
        public void StoredActivitySetIsReadBack()
        {
            // ACTIVITYSETID goes in as 0, and the test reads the stored ID from str_Queue after
            // Execute.
            string str_Queue = "<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'><ACTIVITYSET><ACTIVITYSETID>0</ACTIVITYSETID>"
                + "<ACTIVITYSETNAME>Reviews</ACTIVITYSETNAME></ACTIVITYSET></PARAM></OPERATION></INPUTXML>", str_Set;
            Assert.Null(new OMInterface(7, "en-US", Tenant).Execute(ref str_Queue));
            Manager().GetActivitySet(Convert.ToUInt64(Xml(str_Queue).SelectSingleNode("//ACTIVITYSETID").InnerText), "<ASSOCIATION/>", out str_Set);
            // The set must come back under its stored name.
            Assert.Equal("Reviews", Xml(str_Set).SelectSingleNode("ACTIVITYSET/ACTIVITYSETNAME").InnerText);
        }

        /// <summary>
        /// Times the process, deletes Draft and checks that Start now leads to Approve, then runs
        /// the process to completion over that new link.
        /// </summary>
        [Fact]
        public void RemovedActivityGoesWithItsTransitionsAndTheFlowRunsOnOverItsNeighbours()
        {
            ulong ul_ID = CreateProcess(new DateTime(2027, 1, 8));
            ProcessManagerClass objPM = Manager();
            string str_Timeline, str_Duration;
            DateTime dt_Due;
            Assert.Null(objPM.CalculateTimeLine(ul_ID.ToString(), new DateTime(2027, 1, 8), out str_Timeline, out str_Duration, out dt_Due));
            XmlDocument objProcess = ReadProcess(ul_ID);
            string str_Draft = ActivityID(objProcess, "Draft");
            // The process ID and the activity ID are passed as strings, with false and null as the
            // remaining arguments.
            Assert.Null(objPM.DeleteActivitiesFromProcess(ul_ID.ToString(), str_Draft, false, null));
            objProcess = ReadProcess(ul_ID);
            Assert.Null(objProcess.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + str_Draft + "']"));
            Assert.Null(objProcess.SelectSingleNode("WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION[*/ACTIVITY/ACTIVITYID='" + str_Draft + "']"));
            // The flow is rejoined: the transition leaving Start must now end at Approve.
            Assert.Equal(ActivityID(objProcess, "Approve"), objProcess.SelectSingleNode("WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='"
                + ActivityID(objProcess, "Start") + "']/TOACTIVITY/ACTIVITY/ACTIVITYID").InnerText);

            // The first Pump handles messages queued before activation. Each later Pump lets the
            // queue component carry out the state change just requested.
            Pump();
            Assert.Null(objPM.ChangeProcessState(ul_ID, "Active", false, false));
            Pump();
            // With Draft gone, completing Approve alone must finish the process.
            Assert.Null(objPM.ChangeActivityState(Convert.ToUInt64(ActivityID(ReadProcess(ul_ID), "Approve")), "Completed", false, false));
            Pump();
            Assert.Equal("Completed", ReadProcess(ul_ID).SelectSingleNode("WORKFLOWPROCESS/STATUS").InnerText);
        }

        [Fact]
        public void ActivityDefinitionWithoutInstantiationIsCreatedOnce()
        {
            // Removes the INSTANTIATION Once element from every activity of the fixture. The
            // process must still get exactly four activities.
            string str_Input = Data("BriefPackage.xml").Replace("BriefPackage", "PlainPackage").Replace("<INSTANTIATION>Once</INSTANTIATION>", "");
            Assert.Null(Manager().CreatePackageDefinition(ref str_Input));
            XmlDocument objProcess = ReadProcess(CreateProcess(Xml(str_Input).SelectSingleNode("PACKAGEDEFINITION/PACKAGEDEFINITIONID").InnerText, "REVIEW", new DateTime(2027, 1, 4)));
            Assert.Equal(4, objProcess.SelectNodes("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY").Count);
        }

        /// <summary>
        /// Renames Draft and gives it duration 5 with the last flag true, checking only that
        /// UpdateActivity succeeds.
        /// </summary>
        [Fact]
        public void ActivityRenamedWithANewDurationUpdatesItsProcessPercentDone()
        {
            ulong ul_ID = CreateProcess(new DateTime(2027, 1, 8));
            XmlNode objDraft = ReadProcess(ul_ID).SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='Draft']");
            string str_Activity = "<ACTIVITY><ACTIVITYID>" + objDraft["ACTIVITYID"].InnerText + "</ACTIVITYID><ACTIVITYNAME>Draft again</ACTIVITYNAME>"
                + "<ACTIVITY_INFORMATION TYPE='RELATION'><ACTIVITYINFORMATION MODIFIED='TRUE'><ACTIVITYINFORMATIONID>" + objDraft.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").InnerText
                + "</ACTIVITYINFORMATIONID><DURATION>5</DURATION></ACTIVITYINFORMATION></ACTIVITY_INFORMATION></ACTIVITY>";
            Assert.Null(Manager().UpdateActivity(ref str_Activity, false, false, false, true));
        }

        /// <summary>
        /// Activates a REVIEW process and completes Draft and then Approve, checking statuses and
        /// percent done after each queue drain.
        /// </summary>
        [Fact]
        public void ProcessRunsThroughItsActivitiesToCompleted()
        {
            ulong ul_ID = CreateProcess(new DateTime(2027, 1, 4));
            ProcessManagerClass objPM = Manager();
            Pump();
            Assert.Null(objPM.ChangeProcessState(ul_ID, "Active", false, false));
            Pump();
            XmlDocument objProcess = ReadProcess(ul_ID);
            // After activation, the start activity is already Completed and only its successor
            // Draft is Active.
            Assert.Equal(new[] { "Completed", "Active", "New", "New" },
                new[] { Status(objProcess, "Start"), Status(objProcess, "Draft"), Status(objProcess, "Approve"), Status(objProcess, "End") });

            Assert.Null(objPM.ChangeActivityState(Convert.ToUInt64(ActivityID(objProcess, "Draft")), "Completed", false, false));
            Pump();
            objProcess = ReadProcess(ul_ID);
            // Completing Draft moves the flow on to Approve and sets Draft's own PERCENTDONE to
            // 100.
            Assert.Equal("Active", Status(objProcess, "Approve"));
            Assert.Equal("100", objProcess.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='Draft']/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/PERCENTDONE").InnerText);

            Assert.Null(objPM.ChangeActivityState(Convert.ToUInt64(ActivityID(objProcess, "Approve")), "Completed", false, false));
            Pump();
            objProcess = ReadProcess(ul_ID);
            // Completing Approve completes End and with it the process.
            Assert.Equal("Completed", Status(objProcess, "End"));
            Assert.Equal("Completed", objProcess.SelectSingleNode("WORKFLOWPROCESS/STATUS").InnerText);
        }

        /// <summary>
        /// Checks which status changes a New activity accepts. Completed and OnHold are refused,
        /// Cancelled is allowed, and Active is then refused from Cancelled.
        /// </summary>
        [Fact]
        public void ActivityStateChangesOutsideTheAllowedMovesAreRefused()
        {
            ulong ul_ID = CreateProcess(new DateTime(2027, 1, 4));
            XmlDocument objProcess = ReadProcess(ul_ID);
            ulong ul_Draft = Convert.ToUInt64(ActivityID(objProcess, "Draft"));
            ProcessManagerClass objPM = Manager();
            // The process was never activated, so Draft is still New when these moves are tried.
            Assert.Contains("ACTIVITY_MODIFICATION_FAILED", objPM.ChangeActivityState(ul_Draft, "Completed", false, false));
            Assert.Contains("ACTIVITY_MODIFICATION_FAILED", objPM.ChangeActivityState(ul_Draft, "OnHold", false, false));
            // A refused change leaves the status as it was.
            Assert.Equal("New", Status(ReadProcess(ul_ID), "Draft"));

            Assert.Null(objPM.ChangeActivityState(ul_Draft, "Cancelled", false, false));
            Assert.Contains("ACTIVITY_MODIFICATION_FAILED", objPM.ChangeActivityState(ul_Draft, "Active", false, false));
            Assert.Equal("Cancelled", Status(ReadProcess(ul_ID), "Draft"));
            // Pump drains whatever the cancellation queued. A message left behind would otherwise
            // be handled by the next test's Pump.
            Pump();
        }

        /// <summary>
        /// Runs a process from the JoinPackage fixture in which Write and Design run side by side
        /// and Merge waits for both.
        /// </summary>
        [Fact]
        public void AndJoinStartsOnlyWhenEveryIncomingActivityIsDone()
        {
            string str_Input = Data("JoinPackage.xml");
            Assert.Null(Manager().CreatePackageDefinition(ref str_Input));
            ulong ul_ID = CreateProcess(Xml(str_Input).SelectSingleNode("PACKAGEDEFINITION/PACKAGEDEFINITIONID").InnerText, "LAUNCH", new DateTime(2027, 1, 4));
            ProcessManagerClass objPM = Manager();
            Pump();
            Assert.Null(objPM.ChangeProcessState(ul_ID, "Active", false, false));
            Pump();
            XmlDocument objProcess = ReadProcess(ul_ID);
            // Activation starts Write and Design together.
            Assert.Equal(new[] { "Active", "Active", "New" }, new[] { Status(objProcess, "Write"), Status(objProcess, "Design"), Status(objProcess, "Merge") });

            Assert.Null(objPM.ChangeActivityState(Convert.ToUInt64(ActivityID(objProcess, "Write")), "Completed", false, false));
            Pump();
            // With only Write done, Merge stays New.
            Assert.Equal("New", Status(ReadProcess(ul_ID), "Merge"));

            // The earlier read is reused only for Design's activity ID.
            Assert.Null(objPM.ChangeActivityState(Convert.ToUInt64(ActivityID(objProcess, "Design")), "Completed", false, false));
            Pump();
            // Once Design is also Completed, Merge turns Active.
            Assert.Equal("Active", Status(ReadProcess(ul_ID), "Merge"));
        }

        /// <summary>
        /// Completes Draft of an active process, then computes percent done directly and once more
        /// onto the process's own information.
        /// </summary>
        [Fact]
        public void PercentDoneIsTheCompletedShareOfTheTaskDurations()
        {
            // Draft (2 days) completed, Approve (2 days) open; Start and End do not count.
            ulong ul_ID = CreateProcess(new DateTime(2027, 1, 4));
            ProcessManagerClass objPM = Manager();
            Pump();
            Assert.Null(objPM.ChangeProcessState(ul_ID, "Active", false, false));
            Pump();
            Assert.Null(objPM.ChangeActivityState(Convert.ToUInt64(ActivityID(ReadProcess(ul_ID), "Draft")), "Completed", false, false));
            Pump();
            double dbl_Percent;
            ulong ul_Completed, ul_Duration;
            // DocumentElement is the WORKFLOWPROCESS node. The out values are percent, completed
            // duration and total duration.
            Assert.Null(objPM.CalculatePercentDone(ReadProcess(ul_ID).DocumentElement, 0, 0, true, out dbl_Percent, out ul_Completed, out ul_Duration));
            // 2 completed days out of 4 counted days give 2 / 4 × 100 = 50.
            Assert.Equal(new double[] { 50, 2, 4 }, new double[] { dbl_Percent, ul_Completed, ul_Duration });
            // CalculatePercentDoneForParent writes the same 50 into the process's
            // WORKFLOWPROCESSINFO, which the next line reads back.
            Assert.Null(objPM.CalculatePercentDoneForParent(ul_ID.ToString(), true));
            Assert.Equal("50", ReadProcess(ul_ID).SelectSingleNode("WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PERCENTDONE").InnerText);
        }

        /// <summary>
        /// Times a process that starts on a Friday and checks that weekends are skipped in its
        /// dates.
        /// </summary>
        [Fact]
        public void TimelineCountsWorkingDaysOnly()
        {
            // Start Friday 8 Jan 2027: Draft (2 days) Fri-Mon, Approve (2 days) Tue-Wed.
            ulong ul_ID = CreateProcess(new DateTime(2027, 1, 8));
            string str_Timeline, str_Duration;
            DateTime dt_Due;
            Assert.Null(Manager().CalculateTimeLine(ul_ID.ToString(), new DateTime(2027, 1, 8), out str_Timeline, out str_Duration, out dt_Due));
            // The process is due on Approve's last day. Counting calendar days instead would give
            // the 11th here and the 9th as Draft's due date.
            Assert.Equal(new DateTime(2027, 1, 13), dt_Due);
            XmlDocument objProcess = ReadProcess(ul_ID);
            XmlNode objDraft = objProcess.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='Draft']");
            // Date turns the DAY, MONTH and YEAR children into a DateTime for comparison.
            Assert.Equal(new DateTime(2027, 1, 11), Date(objDraft.SelectSingleNode("DUEDATE")));
            // Approve starts on the working day after Draft's due date, so the two do not overlap.
            Assert.Equal(new DateTime(2027, 1, 12), Date(objProcess.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='Approve']/STARTDATE")));
        }

        /// <summary>
        /// Plans a stored reverse-timeline fixture back from a due date in Create mode, then moves
        /// the due date a week later in Edit mode.
        /// </summary>
        [Fact]
        public void ReverseTimelinePlansBackFromTheDueDate()
        {
            // Due Wednesday 13 Jan 2027: End on the 13th, Approve (2) Tue 12-Wed 13, two buffer days
            // before it, so Draft (3) ends Mon 11 and starts Thu 7 over the weekend; Start on the 7th.
            string str_Process = Data("ReverseTimeline.xml");
            double dbl_Duration;
            DateTime dt_Start;
            string str_Updated;
            // str_Process is rewritten by ref with the planned dates, and that same text is
            // planned again in Edit mode below.
            Assert.Null(Manager().CalculateReverseTimeLine(ref str_Process, "Create", new DateTime(2027, 1, 13), out dbl_Duration, out dt_Start, out str_Updated));
            XmlDocument objPlanned = Xml(str_Process);
            // Planned finds an activity by its ActivityDefinitionID attribute and reads one date
            // field, as in Planned("DRAFT", "DUEDATE").
            Func<string, string, DateTime> Planned = (ID, Field) => Date(objPlanned.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[@ActivityDefinitionID='" + ID + "']/" + Field));
            Assert.Equal(new DateTime(2027, 1, 12), Planned("APPROVE", "STARTDATE"));
            Assert.Equal(new DateTime(2027, 1, 11), Planned("DRAFT", "DUEDATE"));
            Assert.Equal(new DateTime(2027, 1, 7), Planned("DRAFT", "STARTDATE"));
            Assert.Equal(new DateTime(2027, 1, 7), dt_Start);
            // Five working days from Thursday the 7th to Wednesday the 13th: the 7th, 8th, 11th,
            // 12th and 13th.
            Assert.Equal(5, dbl_Duration);

            // Edit mode with the due date a week later, on the 20th, moves the start a week as
            // well, to Thursday the 14th. That is again five working days: the 14th, 15th, 18th,
            // 19th and 20th.
            Assert.Null(Manager().CalculateReverseTimeLine(ref str_Process, "Edit", new DateTime(2027, 1, 20), out dbl_Duration, out dt_Start, out str_Updated));
            Assert.Equal(new DateTime(2027, 1, 14), dt_Start);
            // str_Updated carries the new due day.
            Assert.Contains("<DAY>20</DAY>", str_Updated);
        }

        /// <summary>
        /// Stores a parent process with a subflow activity and its sub-process, then checks that
        /// initialising the sub-process copies the parent's BUDGET into it.
        /// </summary>
        [Fact]
        public void SubProcessReceivesTheParentsDataFieldOnInitialisation()
        {
            ulong ul_Parent = 0, ul_Activity = 0, ul_Sub = 0;
            UniqueID.Read(ref ul_Parent); UniqueID.Read(ref ul_Activity); UniqueID.Read(ref ul_Sub);
            // {0} is the data field ID and {1} the process whose BUDGET field it points at, so DF1
            // reads the parent and DF2 the sub-process.
            string str_Field = "<DATAFIELD><DATAFIELDID>{0}</DATAFIELDID><DATAFIELDNAME>BUDGET</DATAFIELDNAME><DATATYPE><BASICTYPE>STRING</BASICTYPE></DATATYPE>"
                + "<STORAGE><INDATABASE>True</INDATABASE><NAVIGATIONPATH><WORKFLOWPROCESS PrimaryKeyName='WORKFLOWPROCESSID' PrimaryKeyValue='{1}' Type='ENTITY'/></NAVIGATIONPATH></STORAGE></DATAFIELD>";
            // The parent holds BUDGET 5000 and the sub-process BUDGET 0. The activity's actual
            // parameter DF1 and the sub-process's IN formal parameter DF2, named BUDGET, both
            // carry sequence number 1.
            string str_Queue = "<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'>"
                + "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ul_Parent + "</WORKFLOWPROCESSID><STATUS>Active</STATUS><BUDGET>5000</BUDGET>"
                + "<PROCESS_INFORMATION TYPE='RELATION'><WORKFLOWPROCESSINFO><RELEVANTDATAFIELDS><PROCESS_DATAFIELDS>" + string.Format(str_Field, "DF1", ul_Parent)
                + "</PROCESS_DATAFIELDS></RELEVANTDATAFIELDS></WORKFLOWPROCESSINFO></PROCESS_INFORMATION>"
                + "<PROCESS_ACTIVITY TYPE='RELATION'><ACTIVITY><ACTIVITYID>" + ul_Activity + "</ACTIVITYID><IMPLEMENTATIONTYPE>Subflow</IMPLEMENTATIONTYPE><STATUS>New</STATUS>"
                + "<ACTIVITY_INFORMATION TYPE='RELATION'><ACTIVITYINFORMATION><ACTUALPARAMETERS><ACTUALPARAMETERS><ACTUALPARAMETER><ACTUALPARAMETERID>DF1</ACTUALPARAMETERID>"
                + "<SEQUENCENUMBER>1</SEQUENCENUMBER></ACTUALPARAMETER></ACTUALPARAMETERS></ACTUALPARAMETERS></ACTIVITYINFORMATION></ACTIVITY_INFORMATION>"
                + "<SUBFLOWACTIVITY TYPE='RELATION'><WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ul_Sub + "</WORKFLOWPROCESSID><STATUS>New</STATUS><BUDGET>0</BUDGET>"
                + "<WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION><WORKFLOWSUBCATEGORY>Generic</WORKFLOWSUBCATEGORY></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION>"
                + "<PROCESS_INFORMATION TYPE='RELATION'><WORKFLOWPROCESSINFO><FORMALPARAMETERS><PROCESS_FORMALPARAMETERS><FORMALPARAMETER><FORMALPARAMETERID>DF2</FORMALPARAMETERID>"
                + "<FORMALPARAMETERNAME>BUDGET</FORMALPARAMETERNAME><SEQUENCENUMBER>1</SEQUENCENUMBER><MODE>IN</MODE></FORMALPARAMETER></PROCESS_FORMALPARAMETERS></FORMALPARAMETERS>"
                + "<RELEVANTDATAFIELDS><PROCESS_DATAFIELDS>" + string.Format(str_Field, "DF2", ul_Sub) + "</PROCESS_DATAFIELDS></RELEVANTDATAFIELDS></WORKFLOWPROCESSINFO></PROCESS_INFORMATION>"
                + "</WORKFLOWPROCESS></SUBFLOWACTIVITY></ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS></PARAM></OPERATION></INPUTXML>";
            Assert.Null(new OMInterface(7, "en-US", Tenant).Execute(ref str_Queue));

            // Takes the subflow activity's ID and the status Active. Afterwards the sub-process's
            // BUDGET must read 5000 instead of 0.
            Assert.Null(Manager().TransferDataOnProcessInitialisation(ul_Activity.ToString(), "Active"));
            string str_Sub;
            Assert.Null(Manager().GetProcess(ul_Sub, null, null, out str_Sub));
            Assert.Equal("5000", Xml(str_Sub).SelectSingleNode("WORKFLOWPROCESS/BUDGET").InnerText);
        }

        /// <summary>
        /// Creates a WSDL registry entry, renames it through an update marked MODIFIED and deletes
        /// it, checking the store directly after each step.
        /// </summary>
        [Fact]
        public void WsdlRegistryCreateUpdateDelete()
        {
            ProcessManagerClass objPM = Manager();
            string str_Wsdl = "<REGISTEREDWSDL><REGISTEREDWSDLID>0</REGISTEREDWSDLID><WSDLNAME>Pricing</WSDLNAME><WEBSERVICEPROTOCOL>SOAP</WEBSERVICEPROTOCOL></REGISTEREDWSDL>";
            // CreateWSDL replaces the REGISTEREDWSDLID 0 in str_Wsdl with the stored ID, which
            // must then differ from 0.
            Assert.Null(objPM.CreateWSDL(ref str_Wsdl));
            string str_ID = Xml(str_Wsdl).SelectSingleNode("REGISTEREDWSDL/REGISTEREDWSDLID").InnerText;
            Assert.NotEqual("0", str_ID);

            string str_Update = "<REGISTEREDWSDL MODIFIED='TRUE'><REGISTEREDWSDLID>" + str_ID + "</REGISTEREDWSDLID><WSDLNAME>Pricing v2</WSDLNAME></REGISTEREDWSDL>";
            Assert.Null(objPM.UpdateWSDL(ref str_Update));
            // The new name is read straight from the store, not through the manager.
            Assert.Equal("Pricing v2", Welbeza.AppServer.EntityStore.ForTenant(Tenant).GetEntity("REGISTEREDWSDL", str_ID)["WSDLNAME"].InnerText);

            Assert.Null(objPM.DeleteWSDL(Convert.ToUInt64(str_ID)));
            // GetEntity returns null for the deleted entry.
            Assert.Null(Welbeza.AppServer.EntityStore.ForTenant(Tenant).GetEntity("REGISTEREDWSDL", str_ID));
        }

        /// <summary>
        /// Starts a one-request HTTP listener that answers with a SOAP response, then activates a
        /// service task aimed at it. It checks both the request that arrived and the task's
        /// completion.
        /// </summary>
        [Fact]
        public void ServiceTaskCallsItsWebServiceAndCompletes()
        {
            System.Net.HttpListener objListener = new System.Net.HttpListener();
            // Random().Next(1000) gives 0 to 999, so the port falls between 18000 and 18999.
            int int_Port = 18000 + new Random().Next(1000);
            objListener.Prefixes.Add("http://127.0.0.1:" + int_Port + "/");
            objListener.Start();
            string str_Received = null;
            // The task serves exactly one request. It records the body in str_Received, answers
            // with a GetPrice response carrying Price 12 and closes it.
            System.Threading.Tasks.Task objServer = System.Threading.Tasks.Task.Run(() =>
            {
                System.Net.HttpListenerContext objContext = objListener.GetContext();
                str_Received = new StreamReader(objContext.Request.InputStream).ReadToEnd();
                byte[] arr_Body = System.Text.Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'><soap:Body>"
                    + "<GetPriceResponse xmlns='urn:pricing'><Price>12</Price></GetPriceResponse></soap:Body></soap:Envelope>");
                objContext.Response.ContentType = "text/xml";
                objContext.Response.OutputStream.Write(arr_Body, 0, arr_Body.Length);
                objContext.Response.Close();
            });
            try
            {
                ulong ul_Process = 0;
                UniqueID.Read(ref ul_Process);
                // LAUNCHDATE is stored as DAY, MONTH and YEAR and exposed as DATE data field DF1.
                // The task's MESSAGEIN parameter DF1 with sequence number 1 sits beside the
                // operation's input Launch, also sequence 1, while Item is given as a fixed
                // complex value.
                string str_Queue = "<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'>"
                    + "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ul_Process + "</WORKFLOWPROCESSID><LAUNCHDATE><DAY>15</DAY><MONTH>11</MONTH><YEAR>2027</YEAR></LAUNCHDATE>"
                    + "<PROCESS_INFORMATION TYPE='RELATION'><WORKFLOWPROCESSINFO><RELEVANTDATAFIELDS><PROCESS_DATAFIELDS><DATAFIELD><DATAFIELDID>DF1</DATAFIELDID><DATAFIELDNAME>LAUNCHDATE</DATAFIELDNAME>"
                    + "<DATATYPE><BASICTYPE>DATE</BASICTYPE></DATATYPE><STORAGE><NAVIGATIONPATH><WORKFLOWPROCESS PrimaryKeyName='WORKFLOWPROCESSID' PrimaryKeyValue='" + ul_Process + "' Type='ENTITY'/>"
                    + "</NAVIGATIONPATH></STORAGE></DATAFIELD></PROCESS_DATAFIELDS></RELEVANTDATAFIELDS></WORKFLOWPROCESSINFO></PROCESS_INFORMATION><PROCESS_ACTIVITY TYPE='RELATION'>"
                    + "<ACTIVITY><ACTIVITYID>0</ACTIVITYID><ACTIVITYNAME>Price</ACTIVITYNAME><STATUS>New</STATUS><TASKTYPE>TaskService</TASKTYPE>"
                    + "<STARTACTIVITY>False</STARTACTIVITY><ENDACTIVITY>False</ENDACTIVITY>"
                    + "<ACTIVITY_INFORMATION TYPE='RELATION'><ACTIVITYINFORMATION><DURATION>1</DURATION><ACTUALPARAMETERS><WEBMETHODACTUALPARAMETERS><MESSAGEIN><ACTUALPARAMETERS><ACTUALPARAMETER>"
                    + "<ACTUALPARAMETERID>DF1</ACTUALPARAMETERID><SEQUENCENUMBER>1</SEQUENCENUMBER><TYPE>SIMPLE</TYPE></ACTUALPARAMETER></ACTUALPARAMETERS></MESSAGEIN></WEBMETHODACTUALPARAMETERS></ACTUALPARAMETERS></ACTIVITYINFORMATION></ACTIVITY_INFORMATION>"
                    + "<ACTIVITY_WEBSERVICE TYPE='RELATION'><WEBSERVICEINFO><PATH>http://127.0.0.1:" + int_Port + "/Pricing</PATH><OPERATIONNAME>GetPrice</OPERATIONNAME>"
                    + "<NAMESPACEURI>urn:pricing</NAMESPACEURI><SOAPACTION>urn:pricing/GetPrice</SOAPACTION>"
                    + "<OPERATIONPARAMETERS><GetPrice><INPUTPARAMETERS><Launch SequenceNumber='1'/><Item Type='Complex' SequenceNumber='2'><Code SequenceNumber='1'>BR-1</Code></Item></INPUTPARAMETERS><OUTPUTPARAMETERS/></GetPrice></OPERATIONPARAMETERS></WEBSERVICEINFO></ACTIVITY_WEBSERVICE>"
                    + "<ACTIVITY_WSDL TYPE='RELATION'><REGISTEREDWSDL><WSDLNAME>Pricing</WSDLNAME><WEBSERVICEPROTOCOL>SOAP</WEBSERVICEPROTOCOL></REGISTEREDWSDL></ACTIVITY_WSDL>"
                    + "</ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS></PARAM></OPERATION></INPUTXML>";
                Assert.Null(new OMInterface(7, "en-US", Tenant).Execute(ref str_Queue));
                // The activity went in with ID 0, and its stored ID is read back from the queue
                // text.
                string str_ID = Xml(str_Queue).SelectSingleNode("INPUTXML/OPERATION/PARAM/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/ACTIVITYID").InnerText;

                // Activating the task makes the call. No Pump runs before the assertions below.
                Assert.Null(Manager().ChangeActivityState(Convert.ToUInt64(str_ID), "Active", false, false));
                // Waits up to ten seconds for the server task to finish its one request.
                Assert.True(objServer.Wait(10000));
                Assert.Contains("GetPrice", str_Received);
                // The date field must reach the request in year-month-day form.
                Assert.Contains("<Launch>2027-11-15</Launch>", str_Received);
                // The task is read straight from the store and must already be Completed.
                Assert.Equal("Completed", Welbeza.AppServer.EntityStore.ForTenant(Tenant).GetEntity("ACTIVITY", str_ID)["STATUS"].InnerText);
            }
            finally
            {
                // Stopping the listener and draining the queue run even when an assertion above
                // fails.
                objListener.Stop();
                Pump();
            }
        }

        /// <summary>
        /// Stores a process with a process file and checks that CreateMediaProcessorJob copies the
        /// file and queues a preview request on IMAGEPROCESSOR.
        /// </summary>
        [Fact]
        public void MediaProcessorJobCopiesTheProcessFileAndQueuesTheConversion()
        {
            // Backslashes become forward slashes, and the GUID gives each run its own file name.
            string str_Source = Path.Combine(ALCommon.GetTempPath().Replace('\\', '/'), "cover_" + Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllBytes(str_Source, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            string str_Queue = "<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'>"
                + "<WORKFLOWPROCESS><WORKFLOWPROCESSID>0</WORKFLOWPROCESSID><STATUS>New</STATUS><FILESYSTEM><FILE><FIELDNAME>PROCESSFILE</FIELDNAME><NAME>cover.jpg</NAME>"
                + "<DISPLAYNAME>Cover</DISPLAYNAME><PATH>" + str_Source + "</PATH></FILE></FILESYSTEM></WORKFLOWPROCESS></PARAM></OPERATION></INPUTXML>";
            Assert.Null(new OMInterface(7, "en-US", Tenant).Execute(ref str_Queue));
            string str_ID = Xml(str_Queue).SelectSingleNode("INPUTXML/OPERATION/PARAM/WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;

            // The IMAGEPROCESSOR queue is read with string bodies, like the PROCESSMANAGER queue
            // in Pump.
            MessageQueue objQueue = new MessageQueue(@".\private$\IMAGEPROCESSOR");
            objQueue.Formatter = new XmlMessageFormatter(new Type[] { typeof(string) });
            Assert.Null(Manager().CreateMediaProcessorJob(str_ID));

            string str_Request = null;
            // Messages that do not name this process's ID followed by .JPEG are skipped. Receive
            // throws after five seconds without a message, which fails the test.
            while (str_Request == null || !str_Request.Contains(str_ID + ".JPEG"))
            {
                str_Request = (string)objQueue.Receive(TimeSpan.FromSeconds(5)).Body;
            }
            XmlDocument objRequest = Xml(str_Request);
            string str_JobFile = objRequest.SelectSingleNode("//INPUT/@FILENAME").Value;
            Assert.Equal("GENERATEPREVIEWFILE", objRequest.SelectSingleNode("//INPUT/@EVENT").Value);
            // FILENAME, with backslashes turned into forward slashes, must name a file that
            // exists.
            Assert.True(File.Exists(str_JobFile.Replace('\\', '/')));
        }

        /// <summary>
        /// Builds a one-page PDF and a review post with one annotation and two comments on it. It
        /// then checks that consolidation burns both comments into the PDF as annotations.
        /// </summary>
        [Fact]
        public void ReviewAnnotationsAndTheirCommentsAreBurntIntoThePdf()
        {
            string str_Folder = Path.Combine(ALCommon.GetTempPath().Replace('\\', '/'), "pm8_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(str_Folder);
            string str_Pdf = Path.Combine(str_Folder, "brochure.pdf"), str_Post = Path.Combine(str_Folder, "post.xml"), str_Out = Path.Combine(str_Folder, "reviewed.pdf");
            // An A4 document with one paragraph, closed inside the using block so the file is
            // finished before its stream is disposed.
            iTextSharp.text.Document objDocument = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
            using (FileStream objStream = new FileStream(str_Pdf, FileMode.Create))
            {
                iTextSharp.text.pdf.PdfWriter.GetInstance(objDocument, objStream);
                objDocument.Open();
                objDocument.Add(new iTextSharp.text.Paragraph("Spring brochure"));
                objDocument.Close();
            }
            // B64 base64-encodes JSON text taken as UTF-8, the form the post's data attributes
            // hold.
            Func<string, string> B64 = Json => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Json));
            // The post's w and h of 595 and 842 match the A4 page size in points. Annotation a1
            // sits on page 1 at 100,100, sized 20 by 20, and both comments refer to a1, with
            // orderIndex 0 and 1.
            File.WriteAllText(str_Post, "<POST w='595' h='842'><annotations><anchor hashcode='h1' data='"
                + B64("{\"guid\":\"a1\",\"PageNo\":1,\"x\":100,\"y\":100,\"width\":20,\"height\":20,\"color\":16711680}") + "'/></annotations><comments>"
                + "<comment data='" + B64("{\"annoId\":\"a1\",\"orderIndex\":0,\"guid\":\"c1\",\"authorName\":\"Kim\",\"content\":\"Bigger headline\",\"lastModified\":\"Mon Jan 04 10:00:00 GMT+01:00 2027\"}") + "'/>"
                + "<comment data='" + B64("{\"annoId\":\"a1\",\"orderIndex\":1,\"guid\":\"c2\",\"authorName\":\"Lee\",\"content\":\"Agreed\",\"lastModified\":\"Mon Jan 04 11:00:00 GMT+01:00 2027\"}") + "'/>"
                + "</comments></POST>");
            // The post XML is stored as a POSTATTACHMENTS file of a new topic, whose ID is read
            // from the queue text next.
            string str_Queue = "<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'><TOPIC><TOPICID>0</TOPICID>"
                + "<TOPICPOST TYPE='RELATION'><POST><FILESYSTEM><BINDER><FIELDNAME>POSTATTACHMENTS</FIELDNAME><FILE><NAME>post.xml</NAME><PATH>" + str_Post
                + "</PATH></FILE></BINDER></FILESYSTEM></POST></TOPICPOST></TOPIC></PARAM></OPERATION></INPUTXML>";
            Assert.Null(new OMInterface(7, "en-US", Tenant).Execute(ref str_Queue));
            string str_Topic = Xml(str_Queue).SelectSingleNode("INPUTXML/OPERATION/PARAM/TOPIC/TOPICID").InnerText;

            bool bln_PostAdded = false;
            // The document is handed over as a FILE navigator that holds only its PATH.
            XPathNavigator objFile = new XPathDocument(new StringReader("<FILE><PATH>" + str_Pdf + "</PATH></FILE>")).CreateNavigator().SelectSingleNode("FILE");
            // Success is null or empty text here. str_Out names the output file, and bln_PostAdded
            // must come back true.
            Assert.True(string.IsNullOrEmpty(Manager().GetMediaConsolidatedDocument(str_Topic, objFile, "DOCUMENT", ref str_Out, ref bln_PostAdded)));
            Assert.True(bln_PostAdded);

            iTextSharp.text.pdf.PdfReader objReader = new iTextSharp.text.pdf.PdfReader(str_Out);
            // Reads the annotation array of page 1 of the written file.
            iTextSharp.text.pdf.PdfArray objAnnots = objReader.GetPageN(1).GetAsArray(iTextSharp.text.pdf.PdfName.Annots);
            System.Collections.Generic.List<string> lst_Texts = new System.Collections.Generic.List<string>();
            for (int i = 0; i < objAnnots.Size; i++)
            {
                iTextSharp.text.pdf.PdfDictionary objAnnot = objAnnots.GetAsDict(i);
                // Each entry becomes Subtype:Contents, and the name prints with its leading slash,
                // as in /Circle:Bigger headline.
                lst_Texts.Add(objAnnot.GetAsName(iTextSharp.text.pdf.PdfName.Subtype) + ":" + objAnnot.GetAsString(iTextSharp.text.pdf.PdfName.Contents));
            }
            // The first comment (orderIndex 0) must appear on a circle annotation and the reply
            // (orderIndex 1) on a text annotation.
            Assert.Contains("/Circle:Bigger headline", lst_Texts);
            Assert.Contains("/Text:Agreed", lst_Texts);
        }

        /// <summary>
        /// Stores the same route process once per route method and checks which file ends up as its
        /// CONSOLIDATEDFILE.
        /// </summary>
        [Fact]
        public void BothConsolidationModesKeepTheConsolidatedFileWhereTheProcessNamesIt()
        {
            foreach (string str_Mode in new[] { "Simultaneous", "Sequential" })
            {
                // Each pass gets its own folder under the temp path.
                string str_Folder = ALCommon.GetTempPath() + "pm8_" + Guid.NewGuid().ToString("N") + "\\";
                // Put creates a subfolder and writes a brief.docx whose text is the subfolder's
                // name, so the consolidated file's content shows which copy it came from.
                Func<string, string, string> Put = (Name, Text) => { Directory.CreateDirectory(str_Folder + Name); File.WriteAllText(str_Folder + Name + "\\brief.docx", Text); return str_Folder + Name + "\\brief.docx"; };
                // An activity without a file is the end activity, because (FilePath == null)
                // prints as True or False in ENDACTIVITY.
                Func<string, string, string> Activity = (Sequence, FilePath) => "<ACTIVITY><ACTIVITYID>0</ACTIVITYID><STARTACTIVITY>False</STARTACTIVITY><ENDACTIVITY>" + (FilePath == null) + "</ENDACTIVITY><SEQUENCENUMBER>"
                    + Sequence + "</SEQUENCENUMBER>" + (FilePath == null ? "" : "<FILESYSTEM><FILE><FIELDNAME>ACTIVITYFILE</FIELDNAME><NAME>brief.docx</NAME><PATH>" + FilePath + "</PATH></FILE></FILESYSTEM>") + "</ACTIVITY>";
                // The process file holds base, the activities at sequence 2 and 3 hold r1 and r2,
                // and the end activity at 4 has no file.
                string str_Queue = "<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'><WORKFLOWPROCESS><WORKFLOWPROCESSID>0</WORKFLOWPROCESSID>"
                    + "<FILESYSTEM><FILE><FIELDNAME>PROCESSFILE</FIELDNAME><NAME>brief.docx</NAME><DISPLAYNAME>Brief</DISPLAYNAME><PATH>" + Put("base", "base") + "</PATH></FILE></FILESYSTEM>"
                    + "<WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION><ROUTEMETHOD>" + str_Mode + "</ROUTEMETHOD></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION>"
                    + "<PROCESS_ACTIVITY TYPE='RELATION'>" + Activity("2", Put("r1", "r1")) + Activity("3", Put("r2", "r2")) + Activity("4", null) + "</PROCESS_ACTIVITY></WORKFLOWPROCESS></PARAM></OPERATION></INPUTXML>";
                Assert.Null(new OMInterface(7, "en-US", Tenant).Execute(ref str_Queue));
                string str_ID = Xml(str_Queue).SelectSingleNode("//WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText;

                Assert.Null(Manager().ConsolidateDocument(str_ID));
                XmlNode objFile = Welbeza.AppServer.EntityStore.ForTenant(Tenant).GetEntity("WORKFLOWPROCESS", str_ID).SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='CONSOLIDATEDFILE']/PATH");
                // Simultaneous must keep base's text, while Sequential keeps r2, the file of the
                // last sequence number.
                Assert.Equal(str_Mode == "Simultaneous" ? "base" : "r2", File.ReadAllText(objFile.InnerText));
            }
        }

        /// <summary>
        /// Asks for the graphic information of an empty activity, once as a task and once as a
        /// start node.
        /// </summary>
        [Fact]
        public void DesignerNodesGetTheDefaultSizesAndConnectors()
        {
            ProcessManagerClass objPM = Manager();
            XPathNavigator objEmpty = new XPathDocument(new StringReader("<ACTIVITY/>")).CreateNavigator().SelectSingleNode("ACTIVITY");
            // Both booleans are false for a task, and the start node passes true first.
            XmlDocument objTask = Xml(objPM.GetActivityGraphicInformationNode(objEmpty, false, false));
            XmlDocument objStart = Xml(objPM.GetActivityGraphicInformationNode(objEmpty, true, false));
            // A task node defaults to 150 by 80, and a start node to width 30.
            Assert.Equal("150", objTask.SelectSingleNode("//NodeGraphicsInfo/@Width").Value);
            Assert.Equal("80", objTask.SelectSingleNode("//NodeGraphicsInfo/@Height").Value);
            Assert.Equal("30", objStart.SelectSingleNode("//NodeGraphicsInfo/@Width").Value);
        }

        /// <summary>
        /// Reads type information for a comma-separated list of types plus one more type and one
        /// relationship.
        /// </summary>
        [Fact]
        public void TypeInfoComesFromTheObjectManager()
        {
            string str_Info = null;
            Assert.Null(Manager().GetTypeInfobyName("ACTIVITY,TRANSITION", "ACTIVITYINFORMATION", "PROCESS_ACTIVITY", ref str_Info));
            XmlDocument objInfo = Xml(str_Info);
            // Each of the three types must appear exactly once in the collection.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { "ACTIVITY", "TRANSITION", "ACTIVITYINFORMATION" }.Select(Name => objInfo.SelectNodes("TYPEINFOCOLLECTION/TYPE[TYPENAME='" + Name + "']").Count));
            // An unknown name in the list makes the call report TYPE_NOT_FOUND. objInfo was parsed
            // from the first result before this call, so the checks after it still read that
            // result.
            Assert.Contains("TYPE_NOT_FOUND", Manager().GetTypeInfobyName("ACTIVITY,NOSUCHTYPE", null, null, ref str_Info));
            Assert.Equal("TRUE", objInfo.SelectSingleNode("TYPEINFOCOLLECTION/TYPE[TYPENAME='ACTIVITY']/FIELDCOLLECTION/FIELD[FIELDNAME='ACTIVITYID']/ISPRIMARYKEY").InnerText);
            // The PROCESS_ACTIVITY relationship must have WORKFLOWPROCESS as its container type.
            Assert.Equal("WORKFLOWPROCESS", objInfo.SelectSingleNode("TYPEINFOCOLLECTION/RELATIONSHIPTYPE[RELATIONSHIPNAME='PROCESS_ACTIVITY']/CONTAINERTYPEID").InnerText);
        }

        #region Review-file conversion, binders handed back by a sub-process, a task beside a subflow
        /// <summary>
        /// Hands GenerateFLVs two review files, the first pointing at a missing path, and expects
        /// GET_FILE_FAILED although the second file exists.
        /// </summary>
        [Fact]
        public void GenerateFLVsReportsAFailedFileThoughALaterFileSucceeds()
        {
            string str_Source = Path.Combine(ALCommon.GetTempPath().Replace('\\', '/'), "clip_" + Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllBytes(str_Source, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            string str_Detail = "<PROCESSREVIEWDETAILS><REVIEWFILEID>{0}</REVIEWFILEID><FILESYSTEM><FILE><FIELDNAME>PROCESSFILE</FIELDNAME><NAME>clip.jpg</NAME>"
                + "<DISPLAYNAME>Clip</DISPLAYNAME><PATH>{1}</PATH></FILE></FILESYSTEM></PROCESSREVIEWDETAILS>";
            // The .gone suffix names a file that was never written, while review file 2 uses the
            // real source.
            string str_Details = "<WORKFLOWPROCESS_PROCESSREVIEWDETAILS>" + string.Format(str_Detail, 1, str_Source + ".gone") + string.Format(str_Detail, 2, str_Source) + "</WORKFLOWPROCESS_PROCESSREVIEWDETAILS>";
            Assert.Contains("GET_FILE_FAILED", Manager().GenerateFLVs("19035", str_Details));
        }
        /// <summary>
        /// Completes a sub-process whose two binder fields are output parameters. It checks that
        /// the parent's DOCSB binder keeps its own file and gains the sub-process's.
        /// </summary>
        [Fact]
        public void BinderWithoutOverwriteKeepsItsFilesAfterAnOverwritingBinder()
        {
            // Sub-process completes: its binders DOCSA and DOCSB go back to the parent. Only the
            // parent's DOCSA field says OVERWRITEBINDERFILES; the file already in DOCSB stays.
            ulong ul_Parent = 0, ul_Activity = 0, ul_Sub = 0;
            UniqueID.Read(ref ul_Parent); UniqueID.Read(ref ul_Activity); UniqueID.Read(ref ul_Sub);
            // Field builds a BINDER data field named Name, with optional Extra elements, stored on
            // the process whose ID is Owner.
            Func<string, string, string, string, string> Field = (ID, Name, Extra, Owner) => "<DATAFIELD><DATAFIELDID>" + ID + "</DATAFIELDID><DATAFIELDNAME>" + Name
                + "</DATAFIELDNAME><DATATYPE><BASICTYPE>BINDER</BASICTYPE></DATATYPE>" + Extra + "<STORAGE><NAVIGATIONPATH><WORKFLOWPROCESS PrimaryKeyName='WORKFLOWPROCESSID' PrimaryKeyValue='"
                + Owner + "' Type='ENTITY'/></NAVIGATIONPATH></STORAGE></DATAFIELD>";
            // Binder builds a one-file binder whose file ID, name and path all derive from File,
            // so File F12 gives FILEID F12 and NAME F12.pdf.
            Func<string, string, string> Binder = (Name, File) => "<FILESYSTEM><BINDER><BINDERID>B" + File + "</BINDERID><NAME>" + Name + "</NAME><FIELDNAME>" + Name + "</FIELDNAME><FILE><FILEID>"
                + File + "</FILEID><NAME>" + File + ".pdf</NAME><DISPLAYNAME>" + File + "</DISPLAYNAME><DESCRIPTION/><PATH>" + File + ".pdf</PATH><FILESIZE>1</FILESIZE></FILE></BINDER></FILESYSTEM>";
            // Parameter builds an OUT parameter whose sequence number is its ID without the first
            // letter, so P1 and S1 get 1 and P2 and S2 get 2.
            Func<string, string, string> Parameter = (Kind, ID) => "<" + Kind + "><" + Kind + "ID>" + ID + "</" + Kind + "ID><SEQUENCENUMBER>" + ID.Substring(1) + "</SEQUENCENUMBER><MODE>OUT</MODE></" + Kind + ">";
            // The parent's actual parameters P1 and P2 share sequence numbers with the
            // sub-process's formal parameters S1 and S2. Only P1's field carries
            // OVERWRITEBINDERFILES.
            string str_Queue = "<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'>"
                + "<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ul_Parent + "</WORKFLOWPROCESSID><STATUS>Active</STATUS>" + Binder("DOCSB", "F" + ul_Parent)
                + "<PROCESS_INFORMATION TYPE='RELATION'><WORKFLOWPROCESSINFO><RELEVANTDATAFIELDS><PROCESS_DATAFIELDS>" + Field("P1", "DOCSA", "<OVERWRITEBINDERFILES>TRUE</OVERWRITEBINDERFILES>", ul_Parent.ToString())
                + Field("P2", "DOCSB", "", ul_Parent.ToString()) + "</PROCESS_DATAFIELDS></RELEVANTDATAFIELDS></WORKFLOWPROCESSINFO></PROCESS_INFORMATION>"
                + "<PROCESS_ACTIVITY TYPE='RELATION'><ACTIVITY><ACTIVITYID>" + ul_Activity + "</ACTIVITYID><IMPLEMENTATIONTYPE>Subflow</IMPLEMENTATIONTYPE><STATUS>Active</STATUS>"
                + "<ACTIVITY_INFORMATION TYPE='RELATION'><ACTIVITYINFORMATION><ACTUALPARAMETERS><ACTUALPARAMETERS>" + Parameter("ACTUALPARAMETER", "P1") + Parameter("ACTUALPARAMETER", "P2")
                + "</ACTUALPARAMETERS></ACTUALPARAMETERS></ACTIVITYINFORMATION></ACTIVITY_INFORMATION>"
                + "<SUBFLOWACTIVITY TYPE='RELATION'><WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ul_Sub + "</WORKFLOWPROCESSID><STATUS>Active</STATUS><SOLUTIONNAME>MARKETING WORKBENCH</SOLUTIONNAME>" + Binder("DOCSA", "A" + ul_Sub) + Binder("DOCSB", "B" + ul_Sub)
                + "<WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION><WORKFLOWSUBCATEGORY>Generic</WORKFLOWSUBCATEGORY></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION>"
                + "<PROCESS_INFORMATION TYPE='RELATION'><WORKFLOWPROCESSINFO><PACKAGEDEFINITIONID>11100</PACKAGEDEFINITIONID><PROCESSDEFINITIONID>REVIEW</PROCESSDEFINITIONID><FORMALPARAMETERS><PROCESS_FORMALPARAMETERS>" + Parameter("FORMALPARAMETER", "S1") + Parameter("FORMALPARAMETER", "S2")
                + "</PROCESS_FORMALPARAMETERS></FORMALPARAMETERS><RELEVANTDATAFIELDS><PROCESS_DATAFIELDS>" + Field("S1", "DOCSA", "", ul_Sub.ToString()) + Field("S2", "DOCSB", "", ul_Sub.ToString())
                + "</PROCESS_DATAFIELDS></RELEVANTDATAFIELDS></WORKFLOWPROCESSINFO></PROCESS_INFORMATION></WORKFLOWPROCESS></SUBFLOWACTIVITY></ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS></PARAM></OPERATION></INPUTXML>";
            Assert.Null(new OMInterface(7, "en-US", Tenant).Execute(ref str_Queue));

            // The sub-process is completed with the last flag true, and the parent is read
            // straight from the store right after.
            Assert.Null(Manager().ChangeProcessState(ul_Sub, "Completed", false, true));
            XmlNode objBinder = Welbeza.AppServer.EntityStore.ForTenant(Tenant).GetEntity("WORKFLOWPROCESS", ul_Parent.ToString()).SelectSingleNode("FILESYSTEM/BINDER[FIELDNAME='DOCSB']");
            // The parent's own file in DOCSB must still be there, next to the sub-process's B
            // file.
            Assert.NotNull(objBinder.SelectSingleNode("FILE[FILEID='F" + ul_Parent + "']"));
            Assert.NotNull(objBinder.SelectSingleNode("FILE[NAME='B" + ul_Sub + ".pdf']"));
            Pump();
        }

        /// <summary>
        /// Stores a process whose completed Brief leads to a manual task and to a subflow, then
        /// replays the completion to check that the task starts.
        /// </summary>
        [Fact]
        public void TaskBesideASubflowStartsWhateverTheOrderOfTheTransitions()
        {
            // Marketing workbench process: Brief completed, its transitions lead to a manual task and then to a subflow.
            ulong ul_Process = 0, ul_Brief = 0, ul_Task = 0, ul_Sub = 0, ul_Subflow = 0;
            UniqueID.Read(ref ul_Process); UniqueID.Read(ref ul_Brief); UniqueID.Read(ref ul_Task); UniqueID.Read(ref ul_Sub); UniqueID.Read(ref ul_Subflow);
            // {0} is the activity ID, {1} its status and {2} an extra relation, which only the
            // subflow activity uses.
            string str_Activity = "<ACTIVITY><ACTIVITYID>{0}</ACTIVITYID><STATUS>{1}</STATUS><STARTACTIVITY>False</STARTACTIVITY><ENDACTIVITY>False</ENDACTIVITY><TASKTYPE>TaskManual</TASKTYPE>"
                + "<ACTIVITY_INFORMATION TYPE='RELATION'><ACTIVITYINFORMATION><ACTIVITYINFORMATIONID>0</ACTIVITYINFORMATIONID><PACKAGEDEFINITIONID>1</PACKAGEDEFINITIONID><PROCESSDEFINITIONID>P</PROCESSDEFINITIONID>"
                + "<ACTIVITYDEFINITIONID>A</ACTIVITYDEFINITIONID><STARTMODE>Automatic</STARTMODE><FINISHMODE>Manual</FINISHMODE><DURATION>1</DURATION></ACTIVITYINFORMATION></ACTIVITY_INFORMATION>{2}</ACTIVITY>";
            // Transitions start at Brief and {0} is the target activity. The task's transition is
            // listed before the subflow's.
            string str_Transition = "<TRANSITION><TRANSITIONID>0</TRANSITIONID><FROMACTIVITY TYPE='RELATION'>" + ul_Brief + "</FROMACTIVITY><TOACTIVITY TYPE='RELATION'>{0}</TOACTIVITY></TRANSITION>";
            string str_Queue = "<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'><WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ul_Process
                + "</WORKFLOWPROCESSID><STATUS>Active</STATUS><SOLUTIONNAME>MARKETING WORKBENCH</SOLUTIONNAME><PROCESS_ACTIVITY TYPE='RELATION'>" + string.Format(str_Activity, ul_Brief, "Completed", "")
                + string.Format(str_Activity, ul_Task, "New", "") + string.Format(str_Activity, ul_Sub, "New", "<SUBFLOWACTIVITY TYPE='RELATION'><WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ul_Subflow
                + "</WORKFLOWPROCESSID><STATUS>New</STATUS></WORKFLOWPROCESS></SUBFLOWACTIVITY>") + "</PROCESS_ACTIVITY><PROCESS_TRANSITION TYPE='RELATION'>" + string.Format(str_Transition, ul_Task)
                + string.Format(str_Transition, ul_Sub) + "</PROCESS_TRANSITION></WORKFLOWPROCESS></PARAM></OPERATION></INPUTXML>";
            Assert.Null(new OMInterface(7, "en-US", Tenant).Execute(ref str_Queue));

            // What the PROCESSMANAGER queue component does with the Brief's Completed message.
            Assert.Null(Manager().ActivityStatusChanged(ul_Brief.ToString(), "Active", "Completed", false));
            // The manual task must be Active even though its transition comes before the
            // subflow's.
            Assert.Equal("Active", Welbeza.AppServer.EntityStore.ForTenant(Tenant).GetEntity("ACTIVITY", ul_Task.ToString())["STATUS"].InnerText);
        }
        #endregion

        #region Reverse timeline, consolidation without reviewers, deleting a task without successors
        /// <summary>
        /// Removes the duration from the reverse-timeline fixture's DURATION 3 element and expects
        /// Draft to be planned with 0 days.
        /// </summary>
        [Fact]
        public void ReverseTimelineGivesAnActivityWithoutDurationZeroDays()
        {
            // Draft has no DURATION; it must not take Approve's two days.
            string str_Process = Data("ReverseTimeline.xml").Replace("<DURATION>3</DURATION>", "");
            double dbl_Duration;
            DateTime dt_Start;
            string str_Updated;
            Assert.Null(Manager().CalculateReverseTimeLine(ref str_Process, "Create", new DateTime(2027, 1, 13), out dbl_Duration, out dt_Start, out str_Updated));
            // The planned text must hold DURATION 0 for Draft.
            Assert.Equal("0", Xml(str_Process).SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[@ActivityDefinitionID='DRAFT']/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").InnerText);
        }

        /// <summary>
        /// A simultaneous route process with only an end activity and no reviewer files must leave
        /// the process file's text unchanged.
        /// </summary>
        [Fact]
        public void SimultaneousConsolidationWithoutReviewStepsLeavesTheProcessFileInPlace()
        {
            string str_Folder = ALCommon.GetTempPath() + "pm8_" + Guid.NewGuid().ToString("N") + "\\";
            Directory.CreateDirectory(str_Folder);
            string str_Base = str_Folder + "brief.docx";
            File.WriteAllText(str_Base, "base");
            string str_Queue = "<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'><WORKFLOWPROCESS><WORKFLOWPROCESSID>0</WORKFLOWPROCESSID>"
                + "<FILESYSTEM><FILE><FIELDNAME>PROCESSFILE</FIELDNAME><NAME>brief.docx</NAME><DISPLAYNAME>Brief</DISPLAYNAME><PATH>" + str_Base + "</PATH></FILE></FILESYSTEM>"
                + "<WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION><ROUTEMETHOD>Simultaneous</ROUTEMETHOD></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION>"
                + "<PROCESS_ACTIVITY TYPE='RELATION'><ACTIVITY><ACTIVITYID>0</ACTIVITYID><STARTACTIVITY>False</STARTACTIVITY><ENDACTIVITY>True</ENDACTIVITY><SEQUENCENUMBER>2</SEQUENCENUMBER></ACTIVITY>"
                + "</PROCESS_ACTIVITY></WORKFLOWPROCESS></PARAM></OPERATION></INPUTXML>";
            Assert.Null(new OMInterface(7, "en-US", Tenant).Execute(ref str_Queue));

            Assert.Null(Manager().ConsolidateDocument(Xml(str_Queue).SelectSingleNode("//WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText));
            // The process file must still read base after consolidation.
            Assert.Equal("base", File.ReadAllText(str_Base));
        }

        /// <summary>
        /// Removes a task that leads nowhere and checks that the activity before it stays.
        /// </summary>
        [Fact]
        public void TaskWithoutSuccessorIsRemoved()
        {
            // Start -> Draft -> End, and a Notes task after Draft that leads nowhere yet.
            ulong ul_Process = 0, ul_Start = 0, ul_Draft = 0, ul_Notes = 0, ul_End = 0;
            UniqueID.Read(ref ul_Process); UniqueID.Read(ref ul_Start); UniqueID.Read(ref ul_Draft); UniqueID.Read(ref ul_Notes); UniqueID.Read(ref ul_End);
            string str_Activity = "<ACTIVITY><ACTIVITYID>{0}</ACTIVITYID><ACTIVITYNAME>{1}</ACTIVITYNAME><STATUS>New</STATUS><STARTACTIVITY>{2}</STARTACTIVITY><ENDACTIVITY>{3}</ENDACTIVITY>"
                + "<SEQUENCENUMBER>{4}</SEQUENCENUMBER><ACTIVITY_INFORMATION TYPE='RELATION'><ACTIVITYINFORMATION><ACTIVITYINFORMATIONID>0</ACTIVITYINFORMATIONID><DURATION>1</DURATION></ACTIVITYINFORMATION></ACTIVITY_INFORMATION></ACTIVITY>";
            string str_Transition = "<TRANSITION><TRANSITIONID>0</TRANSITIONID><FROMACTIVITY TYPE='RELATION'>{0}</FROMACTIVITY><TOACTIVITY TYPE='RELATION'>{1}</TOACTIVITY></TRANSITION>";
            // Transitions are Start to Draft, Draft to End and Draft to Notes, and none leaves
            // Notes.
            string str_Queue = "<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'><WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ul_Process
                + "</WORKFLOWPROCESSID><STATUS>New</STATUS><PROCESS_INFORMATION TYPE='RELATION'><WORKFLOWPROCESSINFO><WORKFLOWPROCESSINFOID>0</WORKFLOWPROCESSINFOID><DURATION>2</DURATION><COMPLETEDDURATION>0</COMPLETEDDURATION></WORKFLOWPROCESSINFO></PROCESS_INFORMATION>"
                + "<PROCESS_ACTIVITY TYPE='RELATION'>" + string.Format(str_Activity, ul_Start, "Start", "True", "False", 1) + string.Format(str_Activity, ul_Draft, "Draft", "False", "False", 2)
                + string.Format(str_Activity, ul_Notes, "Notes", "False", "False", 3) + string.Format(str_Activity, ul_End, "End", "False", "True", 4) + "</PROCESS_ACTIVITY><PROCESS_TRANSITION TYPE='RELATION'>"
                + string.Format(str_Transition, ul_Start, ul_Draft) + string.Format(str_Transition, ul_Draft, ul_End) + string.Format(str_Transition, ul_Draft, ul_Notes)
                + "</PROCESS_TRANSITION></WORKFLOWPROCESS></PARAM></OPERATION></INPUTXML>";
            Assert.Null(new OMInterface(7, "en-US", Tenant).Execute(ref str_Queue));

            // Only Notes is named for deletion, with false and null as the remaining arguments.
            Assert.Null(Manager().DeleteActivitiesFromProcess(ul_Process.ToString(), ul_Notes.ToString(), false, null));
            XmlDocument objProcess = ReadProcess(ul_Process);
            Assert.Null(objProcess.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + ul_Notes + "']"));
            // Draft, which still leads to End, must remain.
            Assert.NotNull(objProcess.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + ul_Draft + "']"));
        }
        #endregion

        #region Completing a route process
        /// <summary>
        /// Completes a route process whose process file points into a folder that was never
        /// created, and expects success anyway.
        /// </summary>
        [Fact]
        public void RouteProcessCompletesThoughItsDocumentCannotBeConsolidated()
        {
            // The process file named by the route process is no longer there, so consolidation fails.
            string str_Queue = "<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'><WORKFLOWPROCESS><WORKFLOWPROCESSID>0</WORKFLOWPROCESSID>"
                + "<STATUS>Active</STATUS><SOLUTIONNAME>MARKETING WORKBENCH</SOLUTIONNAME><FILESYSTEM><FILE><FIELDNAME>PROCESSFILE</FIELDNAME><NAME>brief.docx</NAME><DISPLAYNAME>Brief</DISPLAYNAME><PATH>"
                + ALCommon.GetTempPath() + "pm8_" + Guid.NewGuid().ToString("N") + "\\brief.docx</PATH></FILE></FILESYSTEM><WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION>"
                + "<WORKFLOWSUBCATEGORY>Route</WORKFLOWSUBCATEGORY><ROUTEMETHOD>Simultaneous</ROUTEMETHOD></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION><PROCESS_INFORMATION TYPE='RELATION'>"
                + "<WORKFLOWPROCESSINFO><PACKAGEDEFINITIONID>11100</PACKAGEDEFINITIONID><PROCESSDEFINITIONID>REVIEW</PROCESSDEFINITIONID></WORKFLOWPROCESSINFO></PROCESS_INFORMATION></WORKFLOWPROCESS></PARAM></OPERATION></INPUTXML>";
            Assert.Null(new OMInterface(7, "en-US", Tenant).Execute(ref str_Queue));
            // Completing the process must return null although the file cannot be found.
            Assert.Null(Manager().ChangeProcessState(Convert.ToUInt64(Xml(str_Queue).SelectSingleNode("//WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText), "Completed", false, false));
            // Drains the messages the completion queued.
            Pump();
        }
        #endregion

        #region Updating an activity with the time line flag
        /// <summary>
        /// Updates Draft twice with the second flag true, first with only a description and then
        /// with only a status, neither carrying information or a duration.
        /// </summary>
        [Fact]
        public void ActivityUpdatedWithoutADurationRecalculatesItsProcessTimeLine()
        {
            ulong ul_ID = CreateProcess(new DateTime(2027, 1, 8));
            string str_Draft = ActivityID(ReadProcess(ul_ID), "Draft");
            foreach (string str_Field in new[] { "<DESCRIPTION>Write it again</DESCRIPTION>", "<STATUS>Cancelled</STATUS>" })
            {
                // Each update carries only the activity ID and one field.
                string str_Activity = "<ACTIVITY><ACTIVITYID>" + str_Draft + "</ACTIVITYID>" + str_Field + "</ACTIVITY>";
                Assert.Null(Manager().UpdateActivity(ref str_Activity, false, true, false, false));
            }
            // The second update must leave Draft Cancelled.
            Assert.Equal("Cancelled", Status(ReadProcess(ul_ID), "Draft"));
            Pump();
        }
        #endregion

        #region Multi-file consolidation
        /// <summary>
        /// Stores a sequential route process with a photo and a brief under review and expects
        /// multi-file consolidation to report an error.
        /// </summary>
        [Fact]
        public void MultiFileConsolidationReportsAFailedDocumentThoughALaterDocumentSucceeds()
        {
            // The photo's review topic holds no image, so the photo is not consolidated; the brief after it is.
            string str_Folder = ALCommon.GetTempPath() + "pm8_" + Guid.NewGuid().ToString("N") + "\\";
            Directory.CreateDirectory(str_Folder);
            File.WriteAllText(str_Folder + "brief.docx", "base");
            File.WriteAllBytes(str_Folder + "photo.jpg", new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            // Review builds a FILEFORAPPROVAL entry for a file in the test folder, with Extra
            // added after its file system.
            Func<string, string, string> Review = (Name, Extra) => "<PROCESSREVIEWDETAILS><FILESYSTEM><FILE><FIELDNAME>FILEFORAPPROVAL</FIELDNAME><NAME>" + Name + "</NAME><DISPLAYNAME>" + Name
                + "</DISPLAYNAME><PATH>" + str_Folder + Name + "</PATH></FILE></FILESYSTEM>" + Extra + "</PROCESSREVIEWDETAILS>";
            // The photo's review uses the proprietary annotation method with an empty topic, and
            // the brief's review has no extra settings.
            string str_Queue = "<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'><WORKFLOWPROCESS><WORKFLOWPROCESSID>0</WORKFLOWPROCESSID>"
                + "<SOLUTIONNAME>MARKETING WORKBENCH</SOLUTIONNAME><WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION><ANNOTATIONMETHOD>Manual</ANNOTATIONMETHOD>"
                + "<ROUTEMETHOD>Sequential</ROUTEMETHOD></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION><WORKFLOWPROCESS_PROCESSREVIEWDETAILS TYPE='RELATION'>"
                + Review("photo.jpg", "<ANNOTATIONMETHOD>Welbeza Proprietary</ANNOTATIONMETHOD><TOPIC_REVIEWDETAILS TYPE='RELATION'><TOPIC><TOPICID>0</TOPICID></TOPIC></TOPIC_REVIEWDETAILS>")
                + Review("brief.docx", "") + "</WORKFLOWPROCESS_PROCESSREVIEWDETAILS><PROCESS_ACTIVITY TYPE='RELATION'><ACTIVITY><ACTIVITYID>0</ACTIVITYID><STARTACTIVITY>False</STARTACTIVITY>"
                + "<ENDACTIVITY>True</ENDACTIVITY><SEQUENCENUMBER>2</SEQUENCENUMBER></ACTIVITY></PROCESS_ACTIVITY></WORKFLOWPROCESS></PARAM></OPERATION></INPUTXML>";
            Assert.Null(new OMInterface(7, "en-US", Tenant).Execute(ref str_Queue));
            // The error text must name ERROR_CREATING_CONSOLIDATED_MEDIA_FILE. The second argument
            // is null.
            Assert.Contains("ERROR_CREATING_CONSOLIDATED_MEDIA_FILE", Manager().ConsolidateDocument_MultiFile(Xml(str_Queue).SelectSingleNode("//WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText, null));
        }
        #endregion
    }
}

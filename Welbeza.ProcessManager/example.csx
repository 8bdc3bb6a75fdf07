using System; using System.Xml; using System.Messaging; using Welbeza.Framework; using Welbeza.ProcessManager;
var pm = new ProcessManagerClass(99, 7, "en-US", "DemoTenant");
Func<string, XmlDocument> X = s => { var d = new XmlDocument(); d.LoadXml(s); return d; };
Action pump = () => { var q = new MessageQueue(@".\private$\PROCESSMANAGER"); q.Formatter = new XmlMessageFormatter(new[] { typeof(string) }); var c = new ProcessManagerQueueComponent();
  while (true) { Message m; try { m = q.Receive(TimeSpan.FromSeconds(2)); } catch (MessageQueueException) { break; } c.ProcessMessage((string)m.Body); } };
// A package definition from designer XPDL (PACKAGE form) is stored as XPDL; its new ID comes back in the input.
string pkg = System.IO.File.ReadAllText("tests/Welbeza.Tests/ProcessManager/BriefPackage.xml").Replace("BriefPackage", "ExamplePackage");
Console.WriteLine("create package: " + (pm.CreatePackageDefinition(ref pkg) ?? "ok"));
string pkgId = X(pkg).SelectSingleNode("PACKAGEDEFINITION/PACKAGEDEFINITIONID").InnerText;
// A process from its process definition, stored through the object manager.
string proc = "<WORKFLOWPROCESS ProcessDefinitionID='REVIEW'><PROCESSNAME>Spring brochure</PROCESSNAME><STARTDATE><DAY>8</DAY><MONTH>1</MONTH><YEAR>2027</YEAR></STARTDATE></WORKFLOWPROCESS>";
Console.WriteLine("create process: " + (pm.CreateProcess(pkgId, "REVIEW", true, false, "MARKETING WORKBENCH", ref proc) ?? "ok"));
string queue = "<INPUTXML><OPERATION><OBJECTNAME>ENTITY</OBJECTNAME><METHOD>CREATEDATA</METHOD><PARAM Name='INPUTXML'>" + proc + "</PARAM></OPERATION></INPUTXML>";
Console.WriteLine("store: " + (new OMInterface(7, "en-US", "DemoTenant").Execute(ref queue) ?? "ok"));
ulong id = Convert.ToUInt64(X(proc).SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText);
// Timeline over working days.
string tl, dur; DateTime due;
Console.WriteLine("timeline: " + (pm.CalculateTimeLine(id.ToString(), new DateTime(2027, 1, 8), out tl, out dur, out due) ?? "ok") + ", due " + due.ToString("yyyy-MM-dd") + ", " + dur + " days");
// Read it back; move it to Active, then complete the manual activities; the PROCESSMANAGER queue drives the flow.
string assoc = "<ASSOCIATION><PROCESS_ACTIVITY Type='RELATION'><ACTIVITY><ACTIVITYID/><ACTIVITYNAME/><STATUS/></ACTIVITY></PROCESS_ACTIVITY><PROCESS_TRANSITION Type='RELATION'><TRANSITION><TRANSITIONID/><FROMACTIVITY Type='RELATION'><ACTIVITY><ACTIVITYID/></ACTIVITY></FROMACTIVITY><TOACTIVITY Type='RELATION'><ACTIVITY><ACTIVITYID/></ACTIVITY></TOACTIVITY></TRANSITION></PROCESS_TRANSITION></ASSOCIATION>";
Func<XmlDocument> read = () => { string p; pm.GetProcess(id, assoc, null, out p); return X(p); };
Action show = () => { var p = read(); Console.Write(p.SelectSingleNode("WORKFLOWPROCESS/STATUS").InnerText + ":"); foreach (XmlNode a in p.SelectNodes("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY")) Console.Write(" " + a["ACTIVITYNAME"].InnerText + "=" + a["STATUS"].InnerText); Console.WriteLine(" (" + p.SelectNodes("WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION").Count + " transitions)"); };
show();
Console.WriteLine("activate: " + (pm.ChangeProcessState(id, "Active", false, false) ?? "ok")); pump(); show();
foreach (var name in new[] { "Draft", "Approve" }) {
  string act = read().SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='" + name + "']/ACTIVITYID").InnerText;
  Console.WriteLine("complete " + name + ": " + (pm.ChangeActivityState(Convert.ToUInt64(act), "Completed", false, false) ?? "ok")); pump(); show(); }
Environment.Exit(0); // the RabbitMQ connection of the queue keeps csharp running otherwise

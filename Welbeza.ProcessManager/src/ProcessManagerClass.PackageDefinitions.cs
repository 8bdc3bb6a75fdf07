/*
 * Manages package definitions, each of which stores an XPDL document inside an XPDLFILE element.
 * Reads go through GetXPDL. It serves the stored XPDLFILE node either from a tenant-scoped cache
 * or from GetXPDLEx, and it fills three linked cache keys. Get_PackageXSLT then reshapes the
 * stored XPDL for callers. Writes rewrite the caller's upper-case PACKAGE element into an XPDL
 * Package element with Set_PackageXSLT, then send a single CREATEDATA or UPDATEDATA operation
 * through OMInterface; deletes send a single DELETE operation. Updates and deletes remove the
 * linked cache keys so later reads reload. Each public method reports failure through returned
 * error XML, and its catch block wraps and logs any exception.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Collections.Specialized;
using System.Xml.Xsl;
using Welbeza.Services.Engines;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using System.Configuration;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// This class does some manupulations over the XPDL using Package definition.   
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {

        /// <summary>
        /// This method gets the XPDL file stored for the given package definition and gets the 
        /// workflow processes defined in it.
        /// </summary>
        /// <param name="PackageDefinitionID">Package Definition ID for which the Process definition must be read.</param>
        /// <param name="ProcessDefinitionListXML">Process Definition List XML which contains list of process exist
        /// in the given package definition.</param>
        /// <returns>Returns ProcessDefinitionListXML. Will be empty in case of an error.</returns>
        public string GetProcessDefinitionList(ulong PackageDefinitionID, out string ProcessDefinitionListXML)
        {
            // Returns the error XML, which is null on success, and hands the transformed list back
            // through the out parameter. The out value is null on every failure path. GetXPDL
            // supplies the stored XPDLFILE node; its Package/WorkflowProcesses child is run
            // through Get_PackageXSLT and read back as text.
            string ErrorXML = null;
            XslCompiledTransform Stylesheet = null;
            XmlNode TempNode = null;
            XmlNode WorkflowProcesses = null;
            string InstallationDirectory = null;
            StringBuilder XsltFilePath = null;
            Stream XslTransformStream = null;
            StreamReader XslOutputStreamReader = null;
            ALEngineError EngineError = null;
            StringDictionary ErrorParameters = null;


            try
            {
                //Get the XSLT file path.
                XsltFilePath = new StringBuilder();
                // A single in-memory buffer receives the stylesheet output, and only one transform
                // writes to it per call.
                XslTransformStream = new MemoryStream();

                InstallationDirectory = ALCommon.GetInstallationDir();
                // The directory is joined with no separator added, so GetInstallationDir must
                // return a value that already ends in a backslash. For example, "C:\App\" gives
                // "C:\App\XSLT\ProcessDesigner\Get_PackageXSLT.xslt".
                XsltFilePath.AppendFormat("{0}XSLT\\ProcessDesigner\\Get_PackageXSLT.xslt", InstallationDirectory);

                //Extract the required XPDL part from the whole XPDL using xpath.
                Stylesheet = ALCommon.GetXslCompiledTransformObject(XsltFilePath.ToString());

                // The ID is passed as text with the identifier type "ID", which makes GetXPDL use
                // its ID-keyed cache entries. The node it returns is the package's XPDLFILE
                // element.
                ErrorXML = this.GetXPDL(PackageDefinitionID.ToString(), "ID", out TempNode);


                // Fetching the XPDL content, converting to XML 
                if ((TempNode != null) && (ErrorXML == null))
                {
                    // The path is relative to the XPDLFILE node. It expects the XPDL Package
                    // element to sit directly inside that node, which is how the create and update
                    // methods store it.
                    WorkflowProcesses = TempNode.SelectSingleNode("Package/WorkflowProcesses");

                    //Proceed only if any workflow process node exist;
                    if (WorkflowProcesses != null)
                    {
                        Stylesheet.Transform(WorkflowProcesses, null, XslTransformStream);
                        // The transform leaves the stream position at the end of what it wrote.
                        // Without this rewind, ReadToEnd would start at the end and return an
                        // empty string.
                        XslTransformStream.Position = 0;
                        XslOutputStreamReader = new StreamReader(XslTransformStream);
                        ProcessDefinitionListXML = XslOutputStreamReader.ReadToEnd();
                        XslTransformStream.Flush();
                        XslTransformStream = null;
                    }
                    else
                    {
                        // A package that exists but has no WorkflowProcesses element is reported
                        // as an error, not returned as an empty list.
                        ProcessDefinitionListXML = null;
                        ErrorParameters = new StringDictionary();
                        ErrorParameters.Add("PackageDefinitionID", PackageDefinitionID.ToString());

                        EngineError = new ALEngineError();
                        // ErrorXML is known to be null in this branch, so the not-found error
                        // starts a fresh collection with the package ID as its only parameter.
                        // base.GetType() still reports the runtime type of the object.
                        EngineError.AppendError("PACKAGEDEFINITION_WORKFLOWPROCESSNODE_NOT_FOUND", base.GetType().ToString(),
                                        "GetProcessDefinitionList()", null, ErrorParameters, null, ErrorXML);
                        ErrorXML = EngineError.ErrorCollectionXML;
                    }
                }
                else
                {
                    // Reached both when GetXPDL returned error XML and when it gave no node
                    // without an error.
                    ProcessDefinitionListXML = null;
                    ErrorParameters = new StringDictionary();
                    ErrorParameters.Add("PackageDefinitionID", PackageDefinitionID.ToString());

                    EngineError = new ALEngineError();
                    // Whatever GetXPDL returned is passed as the last argument of AppendError
                    // together with the not-found code. When GetXPDL gave no node and no error,
                    // that argument is null.
                    EngineError.AppendError("PACKAGEDEFINITION_XPDLFILE_NOTFOUND", base.GetType().ToString(),
                                    "GetProcessDefinitionList()", null, ErrorParameters, null, ErrorXML);
                    ErrorXML = EngineError.ErrorCollectionXML;
                }

                // Null means success. Any other value is the collection XML built by
                // ALEngineError.
                return ErrorXML;
            }

            catch (Exception theError)
            {
                // The out parameter has to be assigned on this path as well, so a call that fails
                // partway never returns a list together with an error.
                ProcessDefinitionListXML = null;
                ErrorParameters = new StringDictionary();
                ErrorParameters.Add("PackageDefinitionID", PackageDefinitionID.ToString());

                EngineError = new ALEngineError();
                // The exception object is attached here, unlike in the business errors above.
                // ErrorXML may already hold GetXPDL's output and is passed along with it.
                EngineError.AppendError("PACKAGEDEFINITION_PROCESSREAD_FAILED", base.GetType().ToString(),
                                "GetProcessDefinitionList()", null, ErrorParameters,
                                theError, ErrorXML);
                ErrorXML = EngineError.ErrorCollectionXML;

                // Only the exception path is logged. The business errors in the branches above are
                // returned without logging.
                ExceptionTracing.LogError(base.TenantName, ErrorXML);

                return ErrorXML;
            }
        }


        /// <summary>
        /// This method gets the XPDL file stored for the given package definition and gets the 
        /// workflow processes defined in it.
        /// </summary>
        /// <param name="PackageDefinitionName">Package Definition Name for which the Process definition must be read.</param>
        /// <param name="ProcessDefinitionListXML">Process Definition List XML which contains list of process exist
        /// in the given package definition.</param>
        /// <returns>Returns ProcessDefinitionListXML. Will be empty in case of an error.</returns>
        public string GetProcessDefinitionList(string PackageDefinitionName, out string ProcessDefinitionListXML)
        {
            // Follows the same flow as the ID overload. Errors are built as single ALError objects
            // and turned into XML with Serialize, not as an ALEngineError collection, and an error
            // from GetXPDL is returned exactly as it came.
            string ErrorXML = null;
            XslCompiledTransform Stylesheet = null;
            XmlNode TempNode = null;
            XmlNode WorkflowProcesses = null;
            string InstallationDirectory = null;
            StringBuilder XsltFilePath = null;
            StringBuilder ErrorData = null;
            Stream XslTransformStream = null;
            StreamReader XslOutputStreamReader = null;
            ALError SharkError = null;

            try
            {
                //Get the XSLT file path.
                XsltFilePath = new StringBuilder();
                ErrorData = new StringBuilder();
                XslTransformStream = new MemoryStream();

                InstallationDirectory = ALCommon.GetInstallationDir();
                XsltFilePath.AppendFormat("{0}XSLT\\ProcessDesigner\\Get_PackageXSLT.xslt", InstallationDirectory);

                //Extract the required XPDL part from the whole XPDL using xpath.
                Stylesheet = ALCommon.GetXslCompiledTransformObject(XsltFilePath.ToString());

                // The identifier type "Name" makes GetXPDL key its first cache lookup on the
                // upper-cased tenant and name. For example, tenant "t1" and name "Leave" give
                // "T1_LEAVE".
                ErrorXML = this.GetXPDL(PackageDefinitionName, "Name", out TempNode);


                // Fetching the XPDL content, converting to XML 
                if ((TempNode != null) && (ErrorXML == null))
                {
                    // The same relative path as the ID overload, under the XPDLFILE node that
                    // GetXPDL returned.
                    WorkflowProcesses = TempNode.SelectSingleNode("Package/WorkflowProcesses");
                    //Proceed only if any workflow process node exist;
                    if (WorkflowProcesses != null)
                    {
                        Stylesheet.Transform(WorkflowProcesses, null, XslTransformStream);
                        XslTransformStream.Position = 0;
                        XslOutputStreamReader = new StreamReader(XslTransformStream);
                        ProcessDefinitionListXML = XslOutputStreamReader.ReadToEnd();
                        XslTransformStream.Flush();
                        XslTransformStream = null;
                    }
                    else
                    {
                        ProcessDefinitionListXML = null;
                        ErrorData.AppendFormat("PackageDefinitionName = {0}", PackageDefinitionName);
                        // INVALIDPACKAGE with ErrorType.Business marks a package whose stored XPDL
                        // has no WorkflowProcesses element. The package name is recorded as the
                        // error data.
                        SharkError = new ALError(ErrorCodes.INVALIDPACKAGE, "There is no WorkflowProcesses node in the given package.",
                                                            ErrorObjectType.Process, "Entity", ErrorType.Business, null, ErrorData.ToString());

                        //Set the error value into the errorXML.
                        ErrorXML = SharkError.Serialize();
                    }
                }
                else
                {
                    // Reached when GetXPDL gave no node, returned error XML, or both.
                    ProcessDefinitionListXML = null;
                    ErrorData.AppendFormat("PackageDefinitionName = {0}", PackageDefinitionName);

                    // An error from GetXPDL is kept unchanged. Only a missing node with no error
                    // gets the new not-found error.
                    if (ErrorXML == null)
                    {
                        SharkError = new ALError(ErrorCodes.INVALIDPACKAGE, "XPDL file for the given package definition name not found.",
                                                        ErrorObjectType.Process, "Entity", ErrorType.Business, null, ErrorData.ToString());
                        //Set the error value into the errorXML.
                        ErrorXML = SharkError.Serialize();
                    }
                }

                return ErrorXML;
            }
            catch (Exception theError)
            {
                ProcessDefinitionListXML = null;
                // The name is appended here as well, so the system error carries the same context
                // as the business errors.
                ErrorData.AppendFormat("PackageDefinitionName = {0}", PackageDefinitionName);

                // The catch reuses INVALIDPACKAGE but marks it as ErrorType.System and attaches
                // the exception.
                SharkError = new ALError(ErrorCodes.INVALIDPACKAGE, "Process definition with the given package definition name read failed.",
                                                ErrorObjectType.Process, "Entity", ErrorType.System, theError, ErrorData.ToString());

                //Set the error value into the errorXML.
                ErrorXML = SharkError.Serialize();

                ExceptionTracing.LogError(base.TenantName, ErrorXML);

                return ErrorXML;
            }
        }


        /// <summary>
        /// This method gets the all the package definitio list
        /// </summary>
        /// <param name="PackageDefinitionListXML">PackageDefinition List XML which contains 
        /// list of all existing package definition in Welbeza</param>
        /// <returns></returns>
        public string GetPackageDefinitionList(bool XPDLRequired, out string PackageDefinitionListXML)
        {
            // Searches for all package definitions through NSearch. Returns the error XML, which
            // is null on success, with the result list in the out parameter. When XPDLRequired is
            // true, each row's stored XPDL Package element is reshaped by Get_PackageXSLT before
            // the list is returned. When it is false, the search output is handed back untouched.
            string RetErrorXML = null;
            XmlDocument PackageDefinitionDocument = null;
            XmlDocument PackagePreparationDocument = null;
            XmlDocument PackageXPDLDocument = null;
            XmlElement PackageDefinitionNode = null;
            XmlElement PackageDefinitionIDNode = null;
            XmlElement PackageNode = null;
            XmlNodeList XPDLFileNodeList = null;
            XmlNode XPDLFileNode = null;
            XmlNode NewPackageNode = null;
            XmlAttribute PackageDefinitionTypeAttr = null;
            XmlAttribute TargetEntityTypeAttr = null;
            string PackageDefinitionData = null;
            string PackageXPDLData = null;
            string PackageDefinitionListInputXML = null;
            ALError SharkError = null;
            XslCompiledTransform Stylesheet = null;
            Stream XslTransformStream = null;
            StreamReader XslOutputStreamReader = null;
            string InstallationDirectory = null;
            StringBuilder XsltFilePath = null;
            StringBuilder ErrorDetails = null;

            try
            {
                // Three documents, each with one job: one builds the query, one holds the search
                // result that is edited in place, and one is reused to parse each stylesheet
                // output.
                PackageDefinitionDocument = new XmlDocument();
                PackagePreparationDocument = new XmlDocument();
                PackageXPDLDocument = new XmlDocument();
                ErrorDetails = new StringBuilder();

                //Create the input xml required to query data
                PackageDefinitionNode = PackagePreparationDocument.CreateElement("PACKAGEDEFINITION");

                // With XPDLRequired false, the query sent is <PACKAGEDEFINITION
                // Type="TARGETENTITY" TargetEntityType="ENTITY"><PACKAGEDEFINITIONID
                // /><PACKAGENAME /></PACKAGEDEFINITION>. With XPDLRequired true, the same element
                // is sent with no children.
                PackageDefinitionTypeAttr = PackagePreparationDocument.CreateAttribute("Type");
                PackageDefinitionTypeAttr.Value = "TARGETENTITY";

                TargetEntityTypeAttr = PackagePreparationDocument.CreateAttribute("TargetEntityType");
                TargetEntityTypeAttr.Value = "ENTITY";

                PackageDefinitionNode.Attributes.Append(PackageDefinitionTypeAttr);
                PackageDefinitionNode.Attributes.Append(TargetEntityTypeAttr);

                //Following 2 nodeds are rquired only for the engine to understand the input xml.
                //The query will be build on XPDLFile node.
                if (XPDLRequired == false)
                {
                    PackageDefinitionIDNode = PackagePreparationDocument.CreateElement("PACKAGEDEFINITIONID");
                    PackageDefinitionNode.AppendChild(PackageDefinitionIDNode);

                    PackageNode = PackagePreparationDocument.CreateElement("PACKAGENAME");
                    PackageDefinitionNode.AppendChild(PackageNode);
                }

                PackagePreparationDocument.AppendChild(PackageDefinitionNode);

                string XMLFilterXML = CreateFilterXML(null, null, null);

                //This will return nothing, this is equivalent to Select PackageDefinition from PackageDefinition
                RetErrorXML = this.NSearch(XMLFilterXML, PackagePreparationDocument.OuterXml, ref PackageDefinitionListInputXML);

                //Error occured
                if (RetErrorXML != null)
                {
                    // On a search failure the out list is cleared, and PrepareErrorXML rewrites
                    // the search error under PACKAGEFETCH_FAILED.
                    PackageDefinitionListXML = null;

                    //Change the error type
                    RetErrorXML = PrepareErrorXML(RetErrorXML, ErrorCodes.PACKAGEFETCH_FAILED, ErrorObjectType.Entity);

                }
                else
                {
                    //Call XSLT to convert the XPDL file into XML
                    if (XPDLRequired == true)
                    {
                        // The stylesheet path and object are built only when XPDL is wanted. This
                        // is the same Get_PackageXSLT file that GetProcessDefinitionList uses,
                        // applied here to whole Package elements.
                        InstallationDirectory = ALCommon.GetInstallationDir();
                        XsltFilePath = new StringBuilder();
                        XsltFilePath.AppendFormat("{0}XSLT\\ProcessDesigner\\Get_PackageXSLT.xslt", InstallationDirectory);

                        Stylesheet = ALCommon.GetXslCompiledTransformObject(XsltFilePath.ToString());

                        // The search output is parsed once and then changed in place. Its OuterXml
                        // becomes the returned list.
                        PackageDefinitionDocument.LoadXml(PackageDefinitionListInputXML);

                        //Select individual XPDLFile nodes and convert it into XML
                        XPDLFileNodeList = PackageDefinitionDocument.SelectNodes("descendant::XPDLFILE");

                        // descendant::XPDLFILE matches XPDLFILE elements at any depth in the
                        // result. A search with no rows leaves the loop with nothing to do, and
                        // the list is returned as it was searched.
                        foreach (XmlNode TempNode in XPDLFileNodeList)
                        {
                            PackageXPDLData = null;
                            // Only a direct Package child is transformed. An XPDLFILE holding
                            // anything else keeps its stored content.
                            NewPackageNode = TempNode.SelectSingleNode("Package");

                            if (NewPackageNode != null)
                            {
                                // A new memory stream is made for each row, so one package's
                                // stylesheet output is never appended to the previous package's
                                // output.
                                XslTransformStream = new MemoryStream();
                                Stylesheet.Transform(NewPackageNode, null, XslTransformStream);
                                // Rewound before reading, for the same reason as in
                                // GetProcessDefinitionList.
                                XslTransformStream.Position = 0;
                                XslOutputStreamReader = new StreamReader(XslTransformStream);
                                PackageXPDLData = XslOutputStreamReader.ReadToEnd();

                                XslTransformStream.Flush();
                                XslTransformStream = null;
                            }

                            // PackageXPDLData is declared outside the loop and reset on every
                            // pass, so a row with no Package element is skipped here.
                            if (PackageXPDLData != null)
                            {
                                // LoadXml replaces whatever this shared document held for the
                                // previous row.
                                PackageXPDLDocument.LoadXml(PackageXPDLData);
                                // The stylesheet output is expected to have a PACKAGEDEFINITION
                                // root. If it does not, XPDLFileNode is null, the next line
                                // throws, and the whole call ends in the catch with
                                // PACKAGEFETCH_FAILED.
                                XPDLFileNode = PackageXPDLDocument.SelectSingleNode("PACKAGEDEFINITION");
                                PackageXPDLData = XPDLFileNode.InnerXml; ;
                                // Setting InnerXml replaces every child of XPDLFILE. Each row's
                                // XPDLFILE therefore ends up holding the children of the
                                // stylesheet's PACKAGEDEFINITION element in place of the XPDL.
                                TempNode.RemoveChild(NewPackageNode);
                                TempNode.InnerXml = PackageXPDLData;
                            }
                        }

                        PackageDefinitionListXML = PackageDefinitionDocument.OuterXml;
                    }
                    else
                    {
                        // Without XPDL, the NSearch output string is returned unparsed.
                        PackageDefinitionListXML = PackageDefinitionListInputXML;
                    }
                }

                // Null on success. Otherwise the value is the PrepareErrorXML result from the
                // search-failure branch.
                return RetErrorXML;
            }
            catch (Exception theError)
            {
                // An exception anywhere, including a result or stylesheet output that is not
                // well-formed XML, clears the list and returns a system PACKAGEFETCH_FAILED error
                // with no extra data.
                PackageDefinitionListXML = null;

                SharkError = new ALError(ErrorCodes.PACKAGEFETCH_FAILED, "Exception while getting package definition list.",
                                ErrorObjectType.Entity, "Entity", ErrorType.System, theError, null);

                //Set the error value into the errorXML.
                RetErrorXML = SharkError.Serialize();

                ExceptionTracing.LogError(base.TenantName, RetErrorXML);

                return RetErrorXML;
            }
        }


        /// <summary>
        /// This method Creates the package definition with the given input xml.
        /// Only fails if there is any XPDL validation failure, which is not yet 
        /// mentioned.
        /// </summary>
        /// <param name="InputXML">Package definition input xml. It has to have PackageDefinition node with 
        /// valid sub nodes. The same input xml will be returned back with the PackageDefinitionID node, 
        /// if package creation success.</param>
        /// <returns></returns>
        public string CreatePackageDefinition(ref string InputXML)
        {
            // Turns the caller's PACKAGEDEFINITION input into a create request. The upper-case
            // PACKAGEDEFINITION/XPDLFILE/PACKAGE element is rewritten by Set_PackageXSLT into an
            // XPDL Package element and put back under XPDLFILE. The whole document is then sent as
            // a single ENTITY CREATEDATA operation. On success the ref InputXML is replaced with
            // the PACKAGEDEFINITION element taken from the executed queue. On any failure InputXML
            // keeps the caller's text.
            string ErrorXML = null;
            XmlDocument XPDLDocument = null;
            XmlDocument InputDocument = null;
            XmlNode PackageDefinitionNode = null;
            XmlNode PackageNode = null;
            XmlNode XPDLNode = null;
            OMInterface PackageOM = null;
            OperationQueue PackageQueue = null;
            Operation PackageOperation = null;
            string OperationQueueXML = null;
            string ReturnedInputXML = null;
            ALError SharkError = null;
            XslCompiledTransform Stylesheet = null;
            StringBuilder XsltFilePath = null;
            Stream XslTransformStream = null;
            StreamReader XslOutputStreamReader = null;
            string InstallationDirectory = null;

            try
            {
                XPDLDocument = new XmlDocument();
                InputDocument = new XmlDocument();
                // With XmlResolver set to null, loading does not fetch any external entities or
                // DTDs that the caller's XML refers to.
                InputDocument.XmlResolver = null;
                XsltFilePath = new StringBuilder();
                XslTransformStream = new MemoryStream();

                //Fetch the inputXML and check whether the InputXML is valid or not.
                ErrorXML = this.ValidatePackageInputXML(InputXML);

                // An error from ValidatePackageInputXML is returned unchanged, and nothing is
                // parsed or executed.
                if (ErrorXML == null)
                {
                    InstallationDirectory = ALCommon.GetInstallationDir();
                    XsltFilePath.AppendFormat("{0}XSLT\\ProcessDesigner\\Set_PackageXSLT.xslt", InstallationDirectory);

                    Stylesheet = ALCommon.GetXslCompiledTransformObject(XsltFilePath.ToString());

                    InputDocument.LoadXml(InputXML);

                    // XPath names are case-sensitive. The input must use the upper-case name
                    // PACKAGE here, while the stored form uses the XPDL name Package.
                    PackageNode = InputDocument.SelectSingleNode("PACKAGEDEFINITION/XPDLFILE/PACKAGE");

                    if (PackageNode != null)
                    {
                        Stylesheet.Transform(PackageNode, null, XslTransformStream);
                        // Rewound so ReadToEnd returns the whole transform output rather than an
                        // empty string.
                        XslTransformStream.Position = 0;
                        XslOutputStreamReader = new StreamReader(XslTransformStream);
                        ReturnedInputXML = XslOutputStreamReader.ReadToEnd();
                        XslTransformStream.Flush();
                        XslTransformStream = null;

                        // The output is parsed so that only its Package root is kept. If the
                        // output had a different root, PackageNode would be null and the next line
                        // would throw into the catch.
                        XPDLDocument.LoadXml(ReturnedInputXML);
                        PackageNode = XPDLDocument.SelectSingleNode("Package");
                        ReturnedInputXML = PackageNode.OuterXml;

                        // Setting InnerXml replaces every child of XPDLFILE. For example,
                        // <XPDLFILE><PACKAGE>…</PACKAGE></XPDLFILE> becomes
                        // <XPDLFILE><Package>…</Package></XPDLFILE>.
                        XPDLNode = InputDocument.SelectSingleNode("PACKAGEDEFINITION/XPDLFILE");
                        XPDLNode.InnerXml = ReturnedInputXML;

                        // Operation queue to create package.
                        PackageQueue = new OperationQueue(false);
                        // The queue carries a single CREATEDATA operation on ENTITY. Its INPUTXML
                        // parameter is the full rewritten document.
                        PackageOperation = new Operation("ENTITY", "CREATEDATA");
                        PackageOperation.AddParameter("INPUTXML", InputDocument.OuterXml);
                        PackageQueue.AddOperation(PackageOperation);
                        OperationQueueXML = PackageQueue.Xml;

                        //Call the Object Manager.
                        PackageOM = new OMInterface(UserID, this.CurrentLanguage, TenantName);
                        // Execute takes the queue XML by ref. The text it leaves behind is read
                        // back on success.
                        ErrorXML = PackageOM.Execute(ref OperationQueueXML);

                        if (ErrorXML != null)
                        {
                            //Change the error type
                            ErrorXML = PrepareErrorXML(ErrorXML, ErrorCodes.PACKAGECREATION_FAILED, ErrorObjectType.Entity);
                        }
                        else
                        {
                            //Fetch the Child Node from queue.
                            XPDLDocument.LoadXml(OperationQueueXML);
                            // The created definition is read from the executed queue text. A queue
                            // without this path would make the next line throw into the catch.
                            PackageDefinitionNode = XPDLDocument.SelectSingleNode("INPUTXML/OPERATION/PARAM/PACKAGEDEFINITION");

                            //Read the required node and send it back.
                            InputXML = PackageDefinitionNode.OuterXml;
                        }
                    }
                    else
                    {
                        // A validated input that lacks PACKAGEDEFINITION/XPDLFILE/PACKAGE is a
                        // business error, and the whole InputXML is recorded as its data.
                        SharkError = new ALError(ErrorCodes.PACKAGECREATION_FAILED, "In given InputXML XPDLFile node does not contian PackageDefinition node.",
                                ErrorObjectType.Entity, "Entity", ErrorType.Business, null, InputXML);

                        //Set the error value into the errorXML.
                        ErrorXML = SharkError.Serialize();
                    }
                }

                return ErrorXML;
            }
            catch (Exception theError)
            {
                // InputXML has not been changed when this runs, so the caller's original text is
                // recorded as the error data.
                SharkError = new ALError(ErrorCodes.PACKAGECREATION_FAILED, "Exception while creating package",
                                ErrorObjectType.Entity, "Entity", ErrorType.System, theError, InputXML);

                //Set the error value into the errorXML.
                ErrorXML = SharkError.Serialize();

                ExceptionTracing.LogError(base.TenantName, ErrorXML);

                return ErrorXML;
            }
        }


        /// <summary>
        /// This method deletes the package definition using the given package definition id.
        /// </summary>
        /// <param name="PackageDefinitionID">Package definition ID which holds the used XPDL which has to be deleted.</param>
        /// <returns>Error Message in case of any error.</returns>
        public string DeletePackageDefinitionByID(ulong PackageDefinitionID)
        {
            // Checks with IsObjectReferenced whether the package is in use, and if not, deletes it
            // with a single ENTITY DELETE operation. On success it removes the package's cached
            // entries so GetXPDL does not keep serving the deleted definition.
            string sErrorMessage = null;
            OMInterface PackageOM = null;
            OperationQueue PackageQueue = null;
            Operation PackageOperation = null;
            string PackageQueueXML = null;
            StringBuilder ErrorData = null;
            ALError SharkError = null;
            bool IsReferenced = false;

            try
            {
                ErrorData = new StringBuilder();


                // If the reference check fails, its error is returned and nothing is deleted.
                sErrorMessage = IsObjectReferenced(PackageDefinitionID.ToString(), "PACKAGEDEFINITION", out IsReferenced);
                if (sErrorMessage != null)
                {
                    return sErrorMessage;
                }

                // A referenced package is never deleted; the caller gets a business error instead.
                if (IsReferenced == false)
                {
                    // Delete package definition using operation queue
                    PackageQueue = new OperationQueue(false);

                    PackageOperation = new Operation("ENTITY", "DELETE");
                    // The row is identified by its ID and the type name PACKAGEDEFINITION, the
                    // same type name used in the reference check.
                    PackageOperation.AddParameter("ENTITYID", PackageDefinitionID.ToString());
                    PackageOperation.AddParameter("ENTITYTYPENAME", "PACKAGEDEFINITION");

                    //Push this operation into a queue.
                    PackageQueue.AddOperation(PackageOperation);
                    PackageQueueXML = PackageQueue.Xml;

                    //Call the Object Manager.
                    PackageOM = new OMInterface(UserID, this.CurrentLanguage, TenantName);
                    // Any error from Execute is remapped to PACKAGEDELETION_FAILED below, and the
                    // cache is left untouched in that case.
                    sErrorMessage = PackageOM.Execute(ref PackageQueueXML);

                    //Error occured
                    if (sErrorMessage != null)
                    {
                        //Change the error type
                        sErrorMessage = PrepareErrorXML(sErrorMessage, ErrorCodes.PACKAGEDELETION_FAILED, ErrorObjectType.Entity);
                    }
                    else
                    {
                        // Cache cleanup follows the three keys that GetXPDL writes. With tenant
                        // "t1", ID 42 and name "Leave", "T1_42_XPDL" is removed first. Then
                        // "T1_42" is read to get "Leave" and removed, and finally "T1_LEAVE" is
                        // removed. The name keys are checked only when the XPDL key was cached.
                        object XPDLCacheKey = TenantName.ToUpper() + "_" + PackageDefinitionID + "_XPDL";
                        if (CacheManager.IsCached(XPDLCacheKey.ToString().ToUpper()) == true)
                        {
                            CacheManager.RemoveCacheItem(XPDLCacheKey.ToString());

                            object NameCacheKey = TenantName.ToUpper() + "_" + PackageDefinitionID;
                            if (CacheManager.IsCached(NameCacheKey.ToString()) == true)
                            {
                                // The name is read before its key is removed, because it is needed
                                // to build the third key.
                                string PackageDefinitionName = CacheManager.GetCacheItem(NameCacheKey.ToString()).ToString();
                                CacheManager.RemoveCacheItem(NameCacheKey.ToString());

                                NameCacheKey = TenantName.ToUpper() + "_" + PackageDefinitionName.ToUpper();
                                if (CacheManager.IsCached(NameCacheKey.ToString()) == true)
                                {
                                    CacheManager.RemoveCacheItem(NameCacheKey.ToString());
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The ID is recorded as the error data for the referenced-package error.
                    ErrorData.AppendFormat("PackageDefinitionID = {0}", PackageDefinitionID);
                    SharkError = new ALError(ErrorCodes.PACKAGEDELETION_FAILED, "Cannot delete referenced package.",
                                                            ErrorObjectType.Entity, "Entity", ErrorType.Business, null, ErrorData.ToString());

                    //Set the error value into the errorXML.
                    sErrorMessage = SharkError.Serialize();
                }

                return sErrorMessage;
            }
            catch (Exception theError)
            {
                ErrorData.AppendFormat("PackageDefinitionID = {0}", PackageDefinitionID);
                SharkError = new ALError(ErrorCodes.PACKAGEDELETION_FAILED, "Exception while deleting Package definition using package definition id.",
                    ErrorObjectType.Entity, "Entity", ErrorType.System, theError, ErrorData.ToString());

                //Set the error value into the errorXML.
                sErrorMessage = SharkError.Serialize();

                ExceptionTracing.LogError(base.TenantName, sErrorMessage);

                return sErrorMessage;
            }
        }




        /// <summary>
        /// This method deletes the package definition using the given package definition name.
        /// </summary>
        /// <param name="PackageDefinitionName">Name of the package definition which has to be deleted.</param>
        /// <returns>Error Message in case of any error.</returns>
        public string DeletePackageDefinitionByName(string PackageDefinitionName)
        {
            // Looks the package up by name and takes its ID from the returned details. It then
            // follows the same reference check, DELETE operation and cache cleanup as
            // DeletePackageDefinitionByID.
            string sErrorMessage = null;
            XmlDocument XPDLDOM = null;
            XmlNode PackageDefinitionIDNode = null;
            OMInterface PackageOM = null;
            string PackageDefinitionDetails = null;
            string PackageDefinitionID = null;
            OperationQueue PackageQueue = null;
            Operation PackageOperation = null;
            string PackageQueueXML = null;
            StringBuilder ErrorData = null;
            ALError SharkError = null;
            bool IsReferenced = false;

            try
            {
                XPDLDOM = new XmlDocument();
                ErrorData = new StringBuilder();

                //Get the package definition details.
                sErrorMessage = this.GetPackageDefinitionByName(PackageDefinitionName, out PackageDefinitionDetails);

                // An error from GetPackageDefinitionByName is not passed on. The else branch
                // replaces it with a not-found business error that names the package.
                if (sErrorMessage == null)
                {
                    // The details must contain PACKAGEDEFINITION/PACKAGE/PACKAGEDEFINITIONID. If
                    // that node is missing, reading InnerText from null throws and the catch
                    // returns a system deletion error.
                    XPDLDOM.LoadXml(PackageDefinitionDetails);

                    //Fetch the package definition id
                    PackageDefinitionIDNode = XPDLDOM.SelectSingleNode("PACKAGEDEFINITION/PACKAGE/PACKAGEDEFINITIONID");
                    // The ID stays a string and is passed to the reference check and the DELETE
                    // operation exactly as read, without parsing.
                    PackageDefinitionID = PackageDefinitionIDNode.InnerText;

                    // As in the delete by ID, a failed reference check returns its error and
                    // nothing is deleted.
                    sErrorMessage = IsObjectReferenced(PackageDefinitionID.ToString(), "PACKAGEDEFINITION", out IsReferenced);
                    if (sErrorMessage != null)
                    {
                        return sErrorMessage;
                    }
                    if (IsReferenced == false)
                    {
                        //Delete the package
                        PackageQueue = new OperationQueue(false);

                        PackageOperation = new Operation("ENTITY", "DELETE");
                        PackageOperation.AddParameter("ENTITYID", PackageDefinitionID);
                        PackageOperation.AddParameter("ENTITYTYPENAME", "PACKAGEDEFINITION");

                        //Push this operation into a queue.
                        PackageQueue.AddOperation(PackageOperation);
                        PackageQueueXML = PackageQueue.Xml;

                        //Call the Object Manager.
                        PackageOM = new OMInterface(UserID, this.CurrentLanguage, TenantName);
                        sErrorMessage = PackageOM.Execute(ref PackageQueueXML);

                        //Error occured
                        if (sErrorMessage != null)
                        {
                            //Change the error type
                            sErrorMessage = PrepareErrorXML(sErrorMessage, ErrorCodes.PACKAGEDELETION_FAILED, ErrorObjectType.Entity);
                        }
                        else
                        {
                            // Uses the same key scheme as the ID overload, built from the ID read
                            // out of the details. The name used for the third key comes from the
                            // cache, not from the caller's argument.
                            object XPDLCacheKey = TenantName.ToUpper() + "_" + PackageDefinitionID + "_XPDL";
                            if (CacheManager.IsCached(XPDLCacheKey.ToString().ToUpper()) == true)
                            {
                                CacheManager.RemoveCacheItem(XPDLCacheKey.ToString());

                                object NameCacheKey = TenantName.ToUpper() + "_" + PackageDefinitionID;
                                if (CacheManager.IsCached(NameCacheKey.ToString()) == true)
                                {
                                    string PackageName = CacheManager.GetCacheItem(NameCacheKey.ToString()).ToString();
                                    CacheManager.RemoveCacheItem(NameCacheKey.ToString());

                                    NameCacheKey = TenantName.ToUpper() + "_" + PackageName.ToUpper();
                                    if (CacheManager.IsCached(NameCacheKey.ToString()) == true)
                                    {
                                        CacheManager.RemoveCacheItem(NameCacheKey.ToString());
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A referenced package produces a business error that names the package.
                        ErrorData.AppendFormat("PackageDefinitionName = {0}", PackageDefinitionName);
                        SharkError = new ALError(ErrorCodes.PACKAGEDELETION_FAILED, "Cannot delete referenced package.",
                                                                ErrorObjectType.Entity, "Entity", ErrorType.Business, null, ErrorData.ToString());

                        //Set the error value into the errorXML.
                        sErrorMessage = SharkError.Serialize();
                    }
                }
                else
                {
                    // Reached whenever the name lookup returned an error. The original error text
                    // is dropped.
                    ErrorData.AppendFormat("PackageDefinitionName = {0}", PackageDefinitionName);
                    SharkError = new ALError(ErrorCodes.PACKAGEDELETION_FAILED, "Package definition with the given package definition name not found",
                                                            ErrorObjectType.Entity, "Entity", ErrorType.Business, null, ErrorData.ToString());

                    //Set the error value into the errorXML.
                    sErrorMessage = SharkError.Serialize();
                }

                return sErrorMessage;
            }
            catch (Exception theError)
            {
                ErrorData.AppendFormat("PackageDefinitionName = {0}", PackageDefinitionName);
                SharkError = new ALError(ErrorCodes.PACKAGEDELETION_FAILED, "Exception while deleting Package definition using package definition name."
                                        , ErrorObjectType.Entity, "Entity", ErrorType.System, theError, ErrorData.ToString());

                //Set the error value into the errorXML.
                sErrorMessage = SharkError.Serialize();

                ExceptionTracing.LogError(base.TenantName, sErrorMessage);

                return sErrorMessage;
            }
        }


        /// <summary>
        /// This method updates the package definition with the given input xml.
        /// Only fails if there is any XPDL validation failure, which is not yet 
        /// mentioned.
        /// </summary>
        /// <param name="InputXML">Package definition input xml. It has to have PackageDefinition node with 
        /// valid sub nodes including the PackageDefinitionID node.</param>
        /// <returns></returns>
        public string UpdatePackageDefinition(ref string InputXML)
        {
            // Performs the same rewrite as CreatePackageDefinition but sends it as UPDATEDATA, and
            // it first requires a non-empty PACKAGEDEFINITION/PACKAGEDEFINITIONID. The cached
            // entries for that ID are removed before the stylesheet runs and before the update
            // executes, so they are gone even if a later step returns an error. Unlike create,
            // this method never changes the ref InputXML.
            string ErrorXML = null;
            XmlDocument XPDLDocument = null;
            XmlDocument InputDocument = null;
            XmlNode PackageDefinitionNode = null;
            XmlNode PackageNode = null;
            XmlNode XPDLNode = null;
            string PackageDefinitionID = null;
            OMInterface PackageOM = null;
            OperationQueue PackageQueue = null;
            Operation PackageOperation = null;
            string OperationQueueXML = null;
            string ReturnedInputXML = null;
            ALError SharkError = null;
            XslCompiledTransform Stylesheet = null;
            StringBuilder XsltFilePath = null;
            Stream XslTransformStream = null;
            StreamReader XslOutputStreamReader = null;
            string InstallationDirectory = null;

            string CacheKey = null;

            try
            {
                XPDLDocument = new XmlDocument();
                InputDocument = new XmlDocument();
                InputDocument.XmlResolver = null;
                XsltFilePath = new StringBuilder();
                XslTransformStream = new MemoryStream();

                //Fetch the inputXML and check whether the InputXML is valid or not.
                ErrorXML = this.ValidatePackageInputXML(InputXML);

                // Validation, the ID checks and the cache cleanup happen in this first block. The
                // second block runs only if ErrorXML is still null after it.
                if (string.IsNullOrEmpty(ErrorXML))
                {
                    InputDocument.LoadXml(InputXML);
                    PackageDefinitionNode = InputDocument.SelectSingleNode("PACKAGEDEFINITION/PACKAGEDEFINITIONID");

                    if (PackageDefinitionNode != null)
                    {
                        PackageDefinitionID = PackageDefinitionNode.InnerText;
                        // An empty ID element fails with a business error, so the update is never
                        // sent without an ID.
                        if (PackageDefinitionID.Length > 0)
                        {
                            // Built from the ID in the input, following the same three-key scheme
                            // as the delete methods. For example, tenant "t1" and ID 42 give
                            // "T1_42_XPDL", then "T1_42".
                            CacheKey = TenantName.ToUpper() + "_" + PackageDefinitionID + "_XPDL";
                            if (CacheManager.IsCached(CacheKey.ToString().ToUpper()) == true)
                            {
                                CacheManager.RemoveCacheItem(CacheKey.ToString());

                                CacheKey = TenantName.ToUpper() + "_" + PackageDefinitionID;
                                if (CacheManager.IsCached(CacheKey.ToString()) == true)
                                {
                                    string PackageName = CacheManager.GetCacheItem(CacheKey.ToString()).ToString();
                                    CacheManager.RemoveCacheItem(CacheKey.ToString());

                                    CacheKey = TenantName.ToUpper() + "_" + PackageName.ToUpper();
                                    if (CacheManager.IsCached(CacheKey.ToString()) == true)
                                    {
                                        CacheManager.RemoveCacheItem(CacheKey.ToString());
                                    }
                                }
                            }
                        }
                        else
                        {
                            SharkError = new ALError(ErrorCodes.PACKAGEUPDATION_FAILED, "Package definition id not given.",
                                                                ErrorObjectType.Entity, "Entity", ErrorType.Business, null, InputXML);

                            //Set the error value into the errorXML.
                            ErrorXML = SharkError.Serialize();
                        }
                    }
                    else
                    {
                        SharkError = new ALError(ErrorCodes.PACKAGEUPDATION_FAILED, "Package definition id node not present in given InputXML.",
                                                            ErrorObjectType.Entity, "Entity", ErrorType.Business, null, InputXML);

                        //Set the error value into the errorXML.
                        ErrorXML = SharkError.Serialize();
                    }
                }

                // This check also skips the rewrite when validation or the ID checks produced an
                // error.
                if (ErrorXML == null)
                {

                    InstallationDirectory = ALCommon.GetInstallationDir();
                    XsltFilePath.AppendFormat("{0}XSLT\\ProcessDesigner\\Set_PackageXSLT.xslt", InstallationDirectory);

                    Stylesheet = ALCommon.GetXslCompiledTransformObject(XsltFilePath.ToString());

                    // InputDocument is always loaded by this point, because every path that skips
                    // the load leaves ErrorXML set.
                    PackageNode = InputDocument.SelectSingleNode("PACKAGEDEFINITION/XPDLFILE/PACKAGE");

                    if (PackageNode != null)
                    {

                        Stylesheet.Transform(PackageNode, null, XslTransformStream);
                        XslTransformStream.Position = 0;
                        XslOutputStreamReader = new StreamReader(XslTransformStream);
                        ReturnedInputXML = XslOutputStreamReader.ReadToEnd();
                        XslTransformStream.Flush();
                        XslTransformStream = null;

                        XPDLDocument.LoadXml(ReturnedInputXML);
                        PackageNode = XPDLDocument.SelectSingleNode("Package");
                        ReturnedInputXML = PackageNode.OuterXml;

                        // As in create, the children of XPDLFILE are replaced by the XPDL Package
                        // element.
                        XPDLNode = InputDocument.SelectSingleNode("PACKAGEDEFINITION/XPDLFILE");
                        XPDLNode.InnerXml = ReturnedInputXML;


                        // Operation queue to update package.
                        PackageQueue = new OperationQueue(false);
                        // A single UPDATEDATA operation on ENTITY carrying the rewritten document.
                        // The executed queue text is not read back.
                        PackageOperation = new Operation("ENTITY", "UPDATEDATA");
                        PackageOperation.AddParameter("INPUTXML", InputDocument.OuterXml);
                        PackageQueue.AddOperation(PackageOperation);
                        OperationQueueXML = PackageQueue.Xml;

                        //Call the Object Manager.
                        PackageOM = new OMInterface(UserID, this.CurrentLanguage, TenantName);
                        ErrorXML = PackageOM.Execute(ref OperationQueueXML);

                        if (ErrorXML != null)
                        {
                            //Change the error type
                            ErrorXML = PrepareErrorXML(ErrorXML, ErrorCodes.PACKAGEUPDATION_FAILED, ErrorObjectType.Entity);
                        }
                    }
                    else
                    {
                        SharkError = new ALError(ErrorCodes.PACKAGEUPDATION_FAILED, "In given InputXML XPDLFile node does not contian PackageDefinition node.",
                                ErrorObjectType.Entity, "Entity", ErrorType.Business, null, InputXML);

                        //Set the error value into the errorXML.
                        ErrorXML = SharkError.Serialize();
                    }
                }

                return ErrorXML;
            }
            catch (Exception theError)
            {
                // The catch uses PACKAGEUPDATION_FAILED and records the caller's unchanged
                // InputXML.
                SharkError = new ALError(ErrorCodes.PACKAGEUPDATION_FAILED, "Exception while creating package",
                                ErrorObjectType.Entity, "Entity", ErrorType.System, theError, InputXML);

                //Set the error value into the errorXML.
                ErrorXML = SharkError.Serialize();

                ExceptionTracing.LogError(base.TenantName, ErrorXML);

                return ErrorXML;
            }
        }


        /// <summary>
        /// Gets the XPDL content according to the input type(ID OR NAME).
        /// If the input type is INPUTTYPE.ID, the "PackageIdentifier" is the package ID
        /// for which the XPDL has to be read.
        /// If the input type is INPUTTYPE.NAME, the "PackageIdentifier" is the package name
        /// for which the XPDL has to be read.
        /// </summary>
        /// <param name="PackageIdentifier">Package name OR Package ID for which the XPDL has to be read.</param>
        /// <param name="IdentifierType">Input type(Package ID OR Package Name), the value for
        /// the paramater has to be from the INPUTTYPE enum.</param>
        /// <param name="XPDLDetails">Contains the XPDL XmlNode in case of successfull read,
        /// otherwise null</param>
        /// <returns>Package definition error xml in case of any error, otherwise null</returns>
        public string GetXPDL(string PackageIdentifier, string IdentifierType, out XmlNode XPDLDetails)
        {
            // Returns the stored XPDLFILE node for a package given by ID or by name. The
            // OMCacheEnabled app setting switches caching on or off. On a miss it calls GetXPDLEx,
            // which also reports the definition text, name and ID, and those are stored under
            // three linked keys. On a hit the node is rebuilt from the cached definition text in a
            // new XmlDocument, so changes to it never reach the cached string.
            string sErrorXML = null;
            XmlDocument PackageDocument = null;
            string PackageDefinitionDetails = null;
            ALError SharkError = null;
            string XPDLKey = null;
            string PackageName = null;
            string PackageDefinitionID = null;
            bool IsCachingEnabled = false;

            try
            {
                PackageDocument = new XmlDocument();

                // The first lookup key joins the upper-cased tenant and identifier, for example
                // "T1_42" for ID 42 or "T1_LEAVE" for the name "Leave". For an ID, this is the key
                // that holds the package name; for a name, it is the key that holds the ID.
                XPDLKey = TenantName.ToUpper() + "_" + PackageIdentifier.ToUpper();

                // Convert.ToBoolean turns a missing setting (null) into false, so caching is off
                // unless the setting is present. Text other than true or false throws and ends in
                // the catch.
                IsCachingEnabled = Convert.ToBoolean(ConfigurationManager.AppSettings["OMCacheEnabled"]);

                // Assigned up front because an out parameter must be set on every return path,
                // including the early returns below.
                XPDLDetails = null;

                // Caching switched off and a missing first key both lead to the direct read.
                if (IsCachingEnabled == false || CacheManager.IsCached(XPDLKey.ToUpper()) == false)
                {

                    // A single GetXPDLEx call gives the definition text, the XPDLFILE node, the
                    // name and the ID.
                    sErrorXML = this.GetXPDLEx(PackageIdentifier, IdentifierType, out PackageDefinitionDetails, out XPDLDetails,
                                                                out PackageName, out PackageDefinitionID);

                    if (string.IsNullOrEmpty(sErrorXML) == true)
                    {
                        // The cache is written only when a node actually came back.
                        if (XPDLDetails != null)
                        {
                            // Entries are cached only when both the name and the ID are known, so
                            // the three linked keys are always written together. For example,
                            // tenant "t1", name "Leave" and ID "42" give "T1_42_XPDL", "T1_42"
                            // holding "Leave", and "T1_Leave" holding "42".
                            if (string.IsNullOrEmpty(PackageName) == false && string.IsNullOrEmpty(PackageDefinitionID) == false)
                            {
                                XPDLKey = TenantName.ToUpper() + "_" + PackageDefinitionID.ToUpper() + "_XPDL";
                                CacheManager.AddCacheItem(XPDLKey, PackageDefinitionDetails);

                                XPDLKey = TenantName.ToUpper() + "_" + PackageDefinitionID.ToUpper();
                                CacheManager.AddCacheItem(XPDLKey, PackageName);

                                XPDLKey = TenantName.ToUpper() + "_" + PackageName;
                                CacheManager.AddCacheItem(XPDLKey, PackageDefinitionID.ToUpper());

                            }
                        }
                    }
                }
                else
                {
                    // The cache-hit path works out the key of the cached definition text. For an
                    // ID, the XPDL key is built from the identifier as given, for example
                    // "T1_42_XPDL".
                    if (IdentifierType.ToUpper() == "ID")
                    {
                        XPDLKey = TenantName.ToUpper() + "_" + PackageIdentifier + "_XPDL";
                    }
                    else
                    {
                        // For a name, the first key holds the package ID, because the ID is the
                        // value stored under the tenant-and-name key. From here on PackageName
                        // holds that ID. A missing cache item would make ToString throw into the
                        // catch.
                        PackageName = CacheManager.GetCacheItem(XPDLKey).ToString();
                        // An empty cached ID falls back to GetXPDLEx and refills all three keys.
                        if (string.IsNullOrEmpty(PackageName) == true)
                        {
                            sErrorXML = this.GetXPDLEx(PackageIdentifier, IdentifierType, out PackageDefinitionDetails, out XPDLDetails,
                                                                                            out PackageName, out PackageDefinitionID);

                            if (string.IsNullOrEmpty(sErrorXML) == true && string.IsNullOrEmpty(PackageDefinitionDetails) == false)
                            {
                                if (string.IsNullOrEmpty(PackageName) == false && string.IsNullOrEmpty(PackageDefinitionID) == false)
                                {
                                    XPDLKey = TenantName.ToUpper() + "_" + PackageDefinitionID.ToUpper() + "_XPDL";
                                    CacheManager.AddCacheItem(XPDLKey, PackageDefinitionDetails);

                                    XPDLKey = TenantName.ToUpper() + "_" + PackageDefinitionID.ToUpper();
                                    CacheManager.AddCacheItem(XPDLKey, PackageName);

                                    XPDLKey = TenantName.ToUpper() + "_" + PackageName;
                                    CacheManager.AddCacheItem(XPDLKey, PackageDefinitionID.ToUpper());

                                    // Returns at once with the node from GetXPDLEx, skipping the
                                    // cached-text read below.
                                    return sErrorXML;
                                }
                            }
                            else if (string.IsNullOrEmpty(sErrorXML) == false)
                            {
                                // An error from GetXPDLEx is returned, and XPDLDetails is left as
                                // GetXPDLEx set it.
                                return sErrorXML;
                            }
                        }
                        else
                        {
                            // Because the variable holds the ID read from the cache, this builds
                            // the same "T1_42_XPDL" form of key as the ID branch.
                            XPDLKey = TenantName.ToUpper() + "_" + PackageName + "_XPDL";
                        }
                    }

                    // Reads the cached definition text. A missing item makes ToString throw, which
                    // ends in the catch with a fetch error.
                    PackageDefinitionDetails = CacheManager.GetCacheItem(XPDLKey).ToString();

                    // Empty cached text triggers one more direct read and a refill of the cache.
                    if (string.IsNullOrEmpty(PackageDefinitionDetails) == true)
                    {
                        sErrorXML = this.GetXPDLEx(PackageIdentifier, IdentifierType, out PackageDefinitionDetails, out XPDLDetails,
                                                                                        out PackageName, out PackageDefinitionID);

                        if (string.IsNullOrEmpty(sErrorXML) == true && string.IsNullOrEmpty(PackageDefinitionDetails) == false)
                        {
                            if (string.IsNullOrEmpty(PackageName) == false && string.IsNullOrEmpty(PackageDefinitionID) == false)
                            {
                                XPDLKey = TenantName.ToUpper() + "_" + PackageDefinitionID.ToUpper() + "_XPDL";
                                CacheManager.AddCacheItem(XPDLKey, PackageDefinitionDetails);

                                XPDLKey = TenantName.ToUpper() + "_" + PackageDefinitionID.ToUpper();
                                CacheManager.AddCacheItem(XPDLKey, PackageName);

                                XPDLKey = TenantName.ToUpper() + "_" + PackageName;
                                CacheManager.AddCacheItem(XPDLKey, PackageDefinitionID.ToUpper());

                                return sErrorXML;
                            }
                        }
                        else if (string.IsNullOrEmpty(sErrorXML) == false)
                        {
                            return sErrorXML;
                        }
                    }
                    else
                    {
                        // The cached text is a PACKAGEDEFINITIONCOLLECTION document. It is parsed
                        // into a new document, and the XPDLFILE of its first PACKAGEDEFINITION is
                        // returned.
                        PackageDocument.LoadXml(PackageDefinitionDetails);
                        XPDLDetails = PackageDocument.SelectSingleNode("PACKAGEDEFINITIONCOLLECTION/PACKAGEDEFINITION/XPDLFILE");
                    }
                }

                // Carries the GetXPDLEx error when that method was called last, or null when the
                // node came from the cache.
                return sErrorXML;
            }
            catch (Exception theError)
            {
                // The identifier is recorded as the error data, and XPDLDetails is reset so a
                // caller never receives a node together with an error.
                SharkError = new ALError(ErrorCodes.PACKAGEFETCH_FAILED, "Exception while getting package",
                                ErrorObjectType.Entity, "Entity", ErrorType.System, theError, PackageIdentifier);

                //Set the error value into the errorXML.
                sErrorXML = SharkError.Serialize();

                ExceptionTracing.LogError(base.TenantName, sErrorXML);

                XPDLDetails = null;

                return sErrorXML;
            }
        }
    }
}

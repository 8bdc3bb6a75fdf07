/*
 * Builds XML fragments for a workflow engine out of process and activity definitions, plus the
 * caller's input XML. GetActivityInformation assembles one ACTIVITYINFORMATION element for an
 * activity. Each field is taken from the input XML first, then from the activity definition, then
 * from a fixed default. CopyProcessAndRelatedFacets_OneLevel turns a stored WORKFLOWPROCESS
 * document into a new WORKFLOWPROCESS document, rebuilt under the rules of an ASSOCIATION
 * description: keys are replaced by fresh unique ids, input values are laid over the copy, and
 * facet relations are handed to GetXMLForCopyProcess. GetNamedHierarchyByName passes a lookup
 * through to a NamedHierarchy object. The methods return null or an error string, and put their
 * XML in an out parameter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Services.Engines;
using System.Net.Mail;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Web;
using System.Xml.Xsl;
namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        #region Approval Process for Singular Schedule

        //To Save ActivityInformation with INPUTXML
        private string GetActivityInformation(string PackageDefID, string ProcessDefID, string ActivityDefID, XPathNavigator ActivityDefNode , XPathNavigator InputXMLRootNode ,
             string StartActivity, string EndActivity, out string ActivityInformation, ref Boolean IsParentID)
        {
            // Returns null on success, with the built element in ActivityInformation. When
            // PrepareActualParametersXML returns text, that text is returned instead and
            // ActivityInformation is null. Child elements are appended in a fixed order, and the
            // closing tag is added only on the success path.
            XPathNavigator ActNavigator = null;
            XPathNavigator nodeWebserviceInformation = null;
            string strReturn = null;
            string COMPARAMETER = null;
            long intDuration = 0;
            StringBuilder activityinformation=null;
            Boolean bIsOutputActivity = false;
            Boolean bIsInputActivity = false;
            string strTaskType = null;


            try
            {
                activityinformation = new StringBuilder(500);

                // StartActivity and EndActivity match "TRUE" in any letter case; any other value,
                // null or empty leaves the flag false. The flags go to
                // GetActivityGraphicInformationNode and also set the default duration below.
                if (!string.IsNullOrEmpty(StartActivity) && StartActivity.ToUpper() == "TRUE")
                    bIsInputActivity = true;

                if (!string.IsNullOrEmpty(EndActivity) && EndActivity.ToUpper() == "TRUE")
                    bIsOutputActivity = true;

                // The placeholders are numbered out of order, so the unique id ({4}) lands before
                // the graphic node text ({3}). The template's line breaks and indentation go into
                // the output as text.
                activityinformation.AppendFormat(@"<ACTIVITYINFORMATION>
                                            <PACKAGEDEFINITIONID>{0}</PACKAGEDEFINITIONID>
                                            <PROCESSDEFINITIONID>{1}</PROCESSDEFINITIONID>
                                            <ACTIVITYDEFINITIONID>{2}</ACTIVITYDEFINITIONID>
                                            <ACTIVITYINFORMATIONID>{4}</ACTIVITYINFORMATIONID>
                                            {3}",
                                             PackageDefID, ProcessDefID, ActivityDefID, GetActivityGraphicInformationNode(ActivityDefNode, bIsInputActivity, bIsOutputActivity), GetUniqueId());
                                                                            

                // STARTMODE comes from the input's ACTIVITY_INFORMATION/ACTIVITYINFORMATION when
                // present. Otherwise it comes from the same path in the activity definition, and
                // failing both it is an empty element. An input root with no children counts the
                // same as no input at all.
                if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
                {
                    ActNavigator = InputXMLRootNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE");
                    if (ActNavigator != null)
                    {
                        activityinformation.AppendFormat("<STARTMODE>{0}</STARTMODE>", ActNavigator.Value);
                        ActNavigator = null;
                    }
                    else
                    {
                        ActNavigator = ActivityDefNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE");

                        if (ActNavigator != null)
                        {
                            activityinformation.AppendFormat("<STARTMODE>{0}</STARTMODE>", ActNavigator.Value);
                            ActNavigator = null;
                        }
                        else
                        {
                            activityinformation.AppendFormat("<STARTMODE></STARTMODE>");
                        }
                    }
                }
                else
                {
                    ActNavigator = ActivityDefNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE");
                    if (ActNavigator != null)
                    {
                        activityinformation.AppendFormat("<STARTMODE>{0}</STARTMODE>", ActNavigator.Value);
                        ActNavigator = null;
                    }
                    else
                    {
                        activityinformation.AppendFormat("<STARTMODE></STARTMODE>");
                    }
                }

                // STARTDATELOCKED is read only from the input XML. The definition is never
                // consulted, and the value defaults to 0.
                if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
                {
                    ActNavigator = InputXMLRootNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED");
                    if (ActNavigator != null)
                    {
                        activityinformation.AppendFormat("<STARTDATELOCKED>{0}</STARTDATELOCKED>", ActNavigator.Value);
                        ActNavigator = null;

                    }
                    else
                    {
                        activityinformation.Append("<STARTDATELOCKED>0</STARTDATELOCKED>");
                    }

                }
                else
                {
                    activityinformation.Append("<STARTDATELOCKED>0</STARTDATELOCKED>");
                }
                // FINISHMODE follows the same precedence as STARTMODE: input, then definition,
                // then an empty element.
                if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
                {
                    ActNavigator = InputXMLRootNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/FINISHMODE");
                    if (ActNavigator != null)
                    {
                        activityinformation.AppendFormat("<FINISHMODE>{0}</FINISHMODE>", ActNavigator.Value);
                        ActNavigator = null;

                    }
                    else
                    {
                        ActNavigator = ActivityDefNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/FINISHMODE");
                        if (ActNavigator != null)
                        {
                            activityinformation.AppendFormat("<FINISHMODE>{0}</FINISHMODE>", ActNavigator.Value);
                            ActNavigator = null;

                        }
                        else
                        {
                            activityinformation.AppendFormat("<FINISHMODE></FINISHMODE>");
                        }
                    }
                }
                else
                {
                    ActNavigator = ActivityDefNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/FINISHMODE");
                    if (ActNavigator != null)
                    {
                        activityinformation.AppendFormat("<FINISHMODE>{0}</FINISHMODE>", ActNavigator.Value);
                        ActNavigator = null;

                    }
                    else
                    {
                        activityinformation.AppendFormat("<FINISHMODE></FINISHMODE>");
                    }

                }
                // COST is read only from the definition's simulation information. CURRENCY is
                // always written empty, and AMOUNT is empty when the definition has no COST.
                ActNavigator = ActivityDefNode.SelectSingleNode(@"ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/COST");
                if (ActNavigator != null)
                {
                    activityinformation.AppendFormat(@"<COST>
                                                <CURRENCY></CURRENCY>
                                                <AMOUNT>{0}</AMOUNT>
                                            </COST>", ActNavigator.Value);
                    ActNavigator = null;
                }
                else
                {
                    activityinformation.AppendFormat(@"<COST>
                                                <CURRENCY></CURRENCY>
                                                <AMOUNT></AMOUNT>
                                            </COST>");
                }

                // TASKTYPE is read once here because the two DURATION branches below test it in
                // different positions.
                if (ActivityDefNode.SelectSingleNode("TASKTYPE") != null)
                    strTaskType = ActivityDefNode.SelectSingleNode("TASKTYPE").Value;

                // With input XML, DURATION is resolved in this order: the input's DURATION, then
                // the task-service default, then the simulation DURATION if it is neither empty
                // nor "0", then 0 for a start or end activity, else the default step duration.
                // Example: no input DURATION, TASKTYPE "TaskService", simulation DURATION "480"
                // gives ConvertDaysToMinutes(1), not 480.
                if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
                {
                    ActNavigator = InputXMLRootNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                    if (ActNavigator != null)
                    {
                        activityinformation.AppendFormat("<DURATION>{0}</DURATION>", ActNavigator.Value);
                        ActNavigator = null;
                    }
                    else
                    {
                        //A task service activity without a duration in the input defaults to one day
                        if (!string.IsNullOrEmpty(strTaskType) && strTaskType.ToUpper() == "TASKSERVICE")
                            activityinformation.AppendFormat("<DURATION>{0}</DURATION>", ConvertDaysToMinutes(1));
                        else
                        {
                            ActNavigator = ActivityDefNode.SelectSingleNode(@"ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/DURATION");
                            if (ActNavigator != null && !string.IsNullOrEmpty(ActNavigator.Value) && ActNavigator.Value != "0")
                            {
                                activityinformation.AppendFormat("<DURATION>{0}</DURATION>", ActNavigator.Value);
                                ActNavigator = null;
                            }
                            else
                            {
                                if (bIsInputActivity || bIsOutputActivity)
                                {
                                    intDuration = 0;
                                }
                                else
                                {
                                    // strDefaultStepDuration goes through Convert.ToInt64. A null
                                    // string gives 0, and non-numeric text throws FormatException,
                                    // which reaches the catch block and is rethrown.
                                    intDuration = ConvertDaysToMinutes(Convert.ToInt64(strDefaultStepDuration));
                                }

                                activityinformation.AppendFormat("<DURATION>{0}</DURATION>", intDuration.ToString());
                            }
                        }
                    }

                }
                else
                {
                    // Without input XML the order changes: a non-empty, non-"0" simulation
                    // DURATION is checked before the task-service default. The same example with
                    // "480" therefore writes 480 here.
                    ActNavigator = ActivityDefNode.SelectSingleNode(@"ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/DURATION");
                    if (ActNavigator != null && !string.IsNullOrEmpty(ActNavigator.Value) && ActNavigator.Value != "0")
                    {
                        activityinformation.AppendFormat("<DURATION>{0}</DURATION>", ActNavigator.Value);
                        ActNavigator = null;
                    }
                    else if (!string.IsNullOrEmpty(strTaskType) && strTaskType.ToUpper() == "TASKSERVICE")
                    {
                        activityinformation.AppendFormat("<DURATION>{0}</DURATION>", ConvertDaysToMinutes(1));
                    }
                    else
                    {
                        if (bIsInputActivity || bIsOutputActivity)
                        {
                            intDuration = 0;
                        }
                        else
                        {
                            intDuration = ConvertDaysToMinutes(Convert.ToInt64(strDefaultStepDuration));
                        }

                        activityinformation.AppendFormat("<DURATION>{0}</DURATION>", intDuration.ToString());
                    }
                }
                
                // HOURS comes only from the input XML and is left out entirely when the input has
                // none.
                if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
                {
                    ActNavigator = InputXMLRootNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/HOURS");
                    if (ActNavigator != null)
                    {
                        activityinformation.AppendFormat("<HOURS>{0}</HOURS>", ActNavigator.Value);
                        ActNavigator = null;
                    }
                }
                // SLACKTIME comes only from the definition's simulation information. A missing or
                // empty value becomes 0.
                ActNavigator = ActivityDefNode.SelectSingleNode(@"ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/SLACKTIME");
                if (ActNavigator != null && !string.IsNullOrEmpty(ActNavigator.Value))
                {
                    activityinformation.AppendFormat("<SLACKTIME>{0}</SLACKTIME>", ActNavigator.Value);
                    ActNavigator = null;
                }
                else
                {
                    activityinformation.Append("<SLACKTIME>0</SLACKTIME>");
                }
                // RESPONSEBREADCRUMBS comes from the input first. Otherwise it comes from the
                // VALUE child of the definition's extended attribute whose EXTENDEDATTRIBUTENAME
                // is exactly 'ResponseBreadCrumbs', and otherwise it is 0.
                if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
                {
                    ActNavigator = InputXMLRootNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/RESPONSEBREADCRUMBS");
                    if (ActNavigator != null)
                    {
                        activityinformation.AppendFormat("<RESPONSEBREADCRUMBS>{0}</RESPONSEBREADCRUMBS>", ActNavigator.Value);
                        ActNavigator = null;
                    }
                    else
                    {
                        ActNavigator = ActivityDefNode.SelectSingleNode(
                       "ACTIVITY_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME='ResponseBreadCrumbs']");
                        if (ActNavigator != null && ActNavigator.SelectSingleNode(@"VALUE") != null)
                        {
                            activityinformation.AppendFormat("<RESPONSEBREADCRUMBS>{0}</RESPONSEBREADCRUMBS>", ActNavigator.SelectSingleNode(@"VALUE").Value);
                            ActNavigator = null;
                        }
                        else
                        {
                            activityinformation.AppendFormat("<RESPONSEBREADCRUMBS>0</RESPONSEBREADCRUMBS>");
                        }
                    }
                }
                else
                {
                    ActNavigator = ActivityDefNode.SelectSingleNode(
                       "ACTIVITY_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME='ResponseBreadCrumbs']");
                    if (ActNavigator != null && ActNavigator.SelectSingleNode(@"VALUE") != null)
                    {
                        activityinformation.AppendFormat("<RESPONSEBREADCRUMBS>{0}</RESPONSEBREADCRUMBS>", ActNavigator.SelectSingleNode(@"VALUE").Value);
                        ActNavigator = null;
                    }
                    else
                    {
                        activityinformation.AppendFormat("<RESPONSEBREADCRUMBS>0</RESPONSEBREADCRUMBS>");
                    }
                }

                // A definition with a non-empty ACTIVITY_WEBSERVICE builds ACTUALPARAMETERS
                // through PrepareActualParametersXML. It passes the input's ACTIVITY_WEBSERVICE,
                // or null when there is no input or no such node, and the subflow parameters are
                // not consulted at all.
                ActNavigator = ActivityDefNode.SelectSingleNode(@"ACTIVITY_WEBSERVICE");
                if (ActNavigator != null && ActNavigator.HasChildren)
                {
                    if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
                        nodeWebserviceInformation = InputXMLRootNode.SelectSingleNode(@"ACTIVITY_WEBSERVICE");


                    COMPARAMETER = PrepareActualParametersXML(nodeWebserviceInformation, ActivityDefNode, out strReturn);

                    // A non-empty result from PrepareActualParametersXML is treated as an error.
                    // The method returns it at once, and none of the fields after this point are
                    // built.
                    if (!string.IsNullOrEmpty(COMPARAMETER))
                    {
                        ActivityInformation = null;
                        return COMPARAMETER;
                    }

                    activityinformation.Append("<ACTUALPARAMETERS>");
                    activityinformation.Append(strReturn);
                    activityinformation.Append("</ACTUALPARAMETERS>");

                }
                else if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
                {
                    // Subflow parameters are appended with OuterXml, so the source's own
                    // ACTUALPARAMETERS element ends up nested inside the added ACTUALPARAMETERS
                    // wrapper. Input parameters win over the definition's. Only nodes with
                    // children count, and when neither has any the element is omitted.
                    ActNavigator = InputXMLRootNode.SelectSingleNode(@"ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/ACTUALPARAMETERS");
                    if (ActNavigator != null && ActNavigator.HasChildren)
                    {
                        activityinformation.AppendFormat("<ACTUALPARAMETERS>{0}</ACTUALPARAMETERS>", ActNavigator.OuterXml);
                        ActNavigator = null;
                    }
                    else
                    {
                        ActNavigator = ActivityDefNode.SelectSingleNode(@"ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/ACTUALPARAMETERS");
                        if (ActNavigator != null && ActNavigator.HasChildren)
                        {
                            activityinformation.AppendFormat("<ACTUALPARAMETERS>{0}</ACTUALPARAMETERS>", ActNavigator.OuterXml);
                            ActNavigator = null;
                        }
                    }
                }
                else
                {
                    ActNavigator = ActivityDefNode.SelectSingleNode(@"ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/ACTUALPARAMETERS");
                    if (ActNavigator != null && ActNavigator.HasChildren)
                    {
                        activityinformation.AppendFormat("<ACTUALPARAMETERS>{0}</ACTUALPARAMETERS>", ActNavigator.OuterXml);
                        ActNavigator = null;
                    }
                }
                // These fields exist only when input XML was given, and none of them fall back to
                // the definition.
                if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
                {
                    ActNavigator = InputXMLRootNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTQUANTITY");
                    if (ActNavigator != null)
                    {
                        activityinformation.AppendFormat("<STARTQUANTITY>{0}</STARTQUANTITY>", ActNavigator.Value);
                        ActNavigator = null;
                    }
                    ActNavigator = InputXMLRootNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/PRIORITY");
                    if (ActNavigator != null)
                    {
                        activityinformation.AppendFormat("<PRIORITY>{0}</PRIORITY>", ActNavigator.Value);
                        ActNavigator = null;
                    }
                    // COMPLETEDDURATION and PERCENTDONE are read directly under the input root,
                    // not under ACTIVITY_INFORMATION, and default to 0.
                    ActNavigator = InputXMLRootNode.SelectSingleNode(@"COMPLETEDDURATION");
                    if (ActNavigator != null)
                    {
                        activityinformation.AppendFormat("<COMPLETEDDURATION>{0}</COMPLETEDDURATION>", ActNavigator.Value);
                        ActNavigator = null;
                    }
                    else
                    {
                        activityinformation.AppendFormat("<COMPLETEDDURATION>0</COMPLETEDDURATION>");
                    }
                    ActNavigator = InputXMLRootNode.SelectSingleNode(@"PERCENTDONE");
                    if (ActNavigator != null)
                    {
                        activityinformation.AppendFormat("<PERCENTDONE>{0}</PERCENTDONE>", ActNavigator.Value);
                        ActNavigator = null;
                    }
                    else
                    {
                        activityinformation.AppendFormat("<PERCENTDONE>0</PERCENTDONE>");
                    }

                    if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
                    {
                        // CANCELAPPROVALIFREJECTED is copied only when the input carries it; there
                        // is no default.
                        ActNavigator = InputXMLRootNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/CANCELAPPROVALIFREJECTED");
                        if (ActNavigator != null)
                        {
                            activityinformation.Append("<CANCELAPPROVALIFREJECTED>" + ActNavigator.Value + "</CANCELAPPROVALIFREJECTED>");
                            ActNavigator = null;
                        }
                    }

                    // After every input value has been read, ACTIVITY_INFORMATION is deleted from
                    // the caller's input document. Later readers of the same InputXMLRootNode will
                    // not find it. DeleteSelf needs an editable navigator, for example one over an
                    // XmlDocument, and otherwise throws NotSupportedException.
                    ActNavigator = InputXMLRootNode.SelectSingleNode(@"ACTIVITY_INFORMATION");
                    if (ActNavigator != null)
                        ActNavigator.DeleteSelf(); 
                    
                }


                activityinformation.Append("</ACTIVITYINFORMATION>");

                // ActivityInformation is assigned only here on the success path. The early return
                // above sets it to null instead.
                ActivityInformation = activityinformation.ToString();

            }
            catch (Exception e)
            {
                throw e;
            }
            // COMPARAMETER is still null here, because any non-empty value would already have been
            // returned inside the web service branch.
            return COMPARAMETER;
        }

        /// <summary>
        /// A new NamedHierarchy is built for each call from the current UserID, CurrentLanguage and
        /// TenantName. Its GetLookupData result and XML output are passed back unchanged.
        /// </summary>
        private string GetNamedHierarchyByName(string NamedHierarchyName, out string NamedHierarchyXML)
        {
            NamedHierarchy objNamedHierarchy = null;

            objNamedHierarchy = new NamedHierarchy(UserID, CurrentLanguage, TenantName);
            return objNamedHierarchy.GetLookupData(NamedHierarchyName, out NamedHierarchyXML);
        }     

        #endregion

        #region CopyProcess
        /// <summary>
        /// Returns null or error text, and the rebuilt WORKFLOWPROCESS XML in str_ReturnXML. On the
        /// error paths inside the method str_ReturnXML is null. A non-empty InputXML switches on
        /// create mode, in which input values are laid over the copied fields. CopyAttachments
        /// decides whether FILESYSTEM nodes survive.
        /// </summary>
        private string CopyProcessAndRelatedFacets_OneLevel(string CurrentProcessXML, string AssociationXML, string InputXML, bool CopyAttachments,  out string str_ReturnXML)
        {
            string returning = null;
            ALError objError = null;
            XmlDocument CurrentXMLDoc = null;
            XmlDocument AssociationXMLDoc = null;
            XmlDocument XMLDocInput = null;
            XmlDocument XMLDocProcess = null;
            XPathDocument XPathProcessInput = null;
            XPathNavigator XPathProcessDef = null;
            XPathNavigator DataField = null;
            XPathNavigator FParam = null;
            XmlNode ParentNode = null;
            XmlNode RelationNode = null;
            XmlNode PNode = null;
            XmlNode WPNode = null;
            XmlNode TempNode = null;
            XmlNode ChildNode = null;
            XmlNode FieldNode = null;
            XmlNode RemoveNode = null;

            XmlNodeList NodeList = null;
            XmlNodeList NodeList1 = null;
            XmlNodeList NodeList2 = null;
            XmlNodeList NodeList3 = null;
            XmlNodeList NodeList4 = null;
            XmlNodeList NodeList33 = null;
            

            StringBuilder TempXMLForSecondMM = null;
            StringBuilder strbldExpression = null;
            String xPath = null;
            string XMLForProcessDef = null;
            string strDataField = null;
            string strFormalParameter = null;
            string strProcessID = null;
            string strProcessDefinitionID = null;
            string strPackageDefinitionID = null;
            string strApprovalPDFProcessor;    
            Boolean bIsCreate = false;



            // TempXMLForSecondMM gathers the whole output. strbldExpression is reused as the XPath
            // text for several lookups.
            TempXMLForSecondMM = new StringBuilder();
            strbldExpression = new StringBuilder();
            
            // CurrentXMLDoc (ParentNode) is the source of the relation rows, and those rows are
            // changed in place as they are copied. A second document is parsed from the same text
            // further down, so that its plain fields can be stripped of relations without
            // disturbing these rows.
            CurrentXMLDoc = new XmlDocument();
            CurrentXMLDoc.LoadXml(CurrentProcessXML);
            ParentNode = CurrentXMLDoc.DocumentElement;
            // Only the WORKFLOWPROCESS root of InputXML is used. A document with another root
            // leaves WPNode null while create mode is still on.
            if (!string.IsNullOrEmpty(InputXML))
            {
                XMLDocInput = new XmlDocument();
                XMLDocInput.LoadXml(InputXML);
                WPNode = XMLDocInput.SelectSingleNode(@"WORKFLOWPROCESS");
                bIsCreate = true;
            }
            // Tenant setting that replaces a WEBDAV ANNOTATIONMETHOD in the workflow-information
            // and review-detail relations below.
            ALCommonObj.GetTenantSetting(TenantName, "APPROVALSETTINGS/PDFPROCESSOR", out strApprovalPDFProcessor);
            // When the process carries WORKFLOWPROCESSINFO, both PROCESSDEFINITIONID and
            // PACKAGEDEFINITIONID must exist under it. The definition is then loaded so its data
            // fields and formal parameters can be added to the copied WORKFLOWPROCESSINFO row.
            TempNode = ParentNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
            if (TempNode != null)
            {
                strProcessDefinitionID = TempNode.SelectSingleNode("PROCESSDEFINITIONID").InnerText;
                strPackageDefinitionID = TempNode.SelectSingleNode("PACKAGEDEFINITIONID").InnerText;
                if (!string.IsNullOrEmpty(strProcessDefinitionID) && !string.IsNullOrEmpty(strPackageDefinitionID))
                {
                    // The package id must parse as an unsigned 64-bit number. Otherwise
                    // Convert.ToUInt64 throws FormatException or OverflowException.
                    returning = GetProcessDefinitionByID(Convert.ToUInt64(strPackageDefinitionID), strProcessDefinitionID, out XMLForProcessDef);
                    if ((XMLForProcessDef != null) && string.IsNullOrEmpty(returning))
                    {
                        XPathProcessInput = new XPathDocument(new StringReader(XMLForProcessDef));
                        XPathProcessDef = XPathProcessInput.CreateNavigator().SelectSingleNode(@"WORKFLOWPROCESS");
                        DataField = XPathProcessDef.SelectSingleNode(@"PROCESS_DATAFIELDS");
                        FParam = XPathProcessDef.SelectSingleNode(@"PROCESS_FORMALPARAMETERS");
                        if (DataField != null)
                        {
                            // Each block is wrapped whole, with OuterXml, so the
                            // PROCESS_DATAFIELDS and PROCESS_FORMALPARAMETERS elements stay inside
                            // their new wrappers.
                            strDataField = "<RELEVANTDATAFIELDS>" + DataField.OuterXml + "</RELEVANTDATAFIELDS>";
                        }
                        if (FParam != null)
                        {
                            strFormalParameter = "<FORMALPARAMETERS>" + FParam.OuterXml + "</FORMALPARAMETERS>";
                        }
                    }
                    else if (returning.Contains("Process node with the given process id not found"))
                    {
                        returning = null;
                    }
                }

            }

            // PNode belongs to this second parse. Relation children are removed from it, so its
            // InnerXml gives only the process's own plain fields.
            XMLDocProcess = new XmlDocument();
            XMLDocProcess.LoadXml(CurrentProcessXML);
            PNode = XMLDocProcess.SelectSingleNode("WORKFLOWPROCESS");
            AssociationXMLDoc = new XmlDocument();
            AssociationXMLDoc.LoadXml(AssociationXML);
            ChildNode = AssociationXMLDoc.SelectSingleNode("ASSOCIATION");
            xPath = null;
            // XPath attribute names are case-sensitive. The association XML is queried with
            // "Type", while the input and output use "TYPE".
            xPath = "child::node()[(@Type='RELATION')]";
            NodeList2 = ChildNode.SelectNodes(xPath);
            if (NodeList2.Count > 0)
            {
                foreach (XmlNode xn in NodeList2)
                {
                    RemoveNode = null;
                    // Association child names are upper-cased before lookup, so the process's
                    // relation elements must use upper-case names to be removed.
                    RemoveNode = PNode.SelectSingleNode(xn.Name.ToUpper());
                    if (RemoveNode != null)
                    {
                        PNode.RemoveChild(RemoveNode);
                    }
                }
            }
            // In create mode, every non-relation child of the input overwrites the field of the
            // same upper-case name in PNode. Children with sub-elements replace the InnerXml;
            // others replace the text.
            if (bIsCreate)
            {
                xPath = null;
                xPath = "child::node()[not(@TYPE='RELATION')]";
                NodeList33 = WPNode.SelectNodes(xPath);
                if (NodeList33.Count > 0)
                {
                    foreach (XmlNode xn in NodeList33)
                    {
                        // The key and attachments are never taken from the input. The key is
                        // regenerated just below, and FILESYSTEM follows the CopyAttachments rule.
                        if (xn.Name.ToUpper() != "WORKFLOWPROCESSID")
                        {
                            if (xn.Name.ToUpper() != "FILESYSTEM")
                            {
                                strbldExpression.Remove(0, strbldExpression.Length);
                                strbldExpression.AppendFormat("{0}", xn.Name.ToUpper());
                                // Each such input field must already exist in the copied process.
                                // A missing one leaves TempNode null, and the assignment below
                                // throws.
                                TempNode = PNode.SelectSingleNode(strbldExpression.ToString());
                                if (xn.HasChildNodes)
                                {
                                    TempNode.InnerXml = xn.InnerXml;
                                }
                                else
                                {
                                    TempNode.InnerText = xn.InnerText;
                                }
                            }
                        }
                    }
                }
            }
            // The copy always gets a fresh WORKFLOWPROCESSID, and this runs after the input
            // overlay.
            RemoveNode = PNode.SelectSingleNode("WORKFLOWPROCESSID");
            if (RemoveNode != null)
            {
                //get generated ID using GetUniqueID
                RemoveNode.InnerText = GetUniqueId(); 
            }              
             
            // Without CopyAttachments the FILESYSTEM node is dropped. With it, only an empty
            // FILESYSTEM is dropped, so a node holding files is copied as it is.
            RemoveNode = PNode.SelectSingleNode("FILESYSTEM");
            if (!CopyAttachments)
            {
                if (RemoveNode != null)
                {
                    PNode.RemoveChild(RemoveNode);
                }
            }
            else
            {
                if ((RemoveNode != null) && (!RemoveNode.HasChildNodes))
                {
                    PNode.RemoveChild(RemoveNode);
                }
            }
            // The plain fields go straight under the new root. Relation elements are appended
            // after them.
            TempXMLForSecondMM.Append("<WORKFLOWPROCESS>");
            TempXMLForSecondMM.Append(PNode.InnerXml);

            xPath = null;
            // This query selects leaf relations, meaning those without nested relation children,
            // that are not facets. Under XPath 1.0, a relation with no IsFacet attribute fails
            // both this test and the later IsFacet = 'True' test, so it is not copied.
            xPath = "child::node()[(@Type='RELATION') and ((count(child::node()[(@Type='RELATION')])) = 0) and (@IsFacet != 'True')]";
            NodeList4 = ChildNode.SelectNodes(xPath);
            if (NodeList4.Count > 0)
            {
                foreach (XmlNode xn in NodeList4)
                {
                    // Each leaf relation must name its key field in PrimaryKey. A missing
                    // attribute stops the whole copy with a serialized AttributeNotFound error.
                    if (((XmlElement)xn).HasAttribute("PrimaryKey"))
                    {
                        strProcessID = ((XmlElement)xn).GetAttribute("PrimaryKey");
                    }
                    else
                    {
                        objError = new ALError(ErrorCodes.AttributeNotFound, "Primary key not found.", ErrorObjectType.Entity, "Entity", ErrorType.BusinessLogic, null, InputXML);
                        returning = objError.Serialize();
                        str_ReturnXML = null;
                        return returning;

                    }
                    if (((XmlElement)xn).HasAttribute("Operation"))
                    {
                        // From here on, strProcessDefinitionID holds the relation's Operation
                        // value, not the definition id read earlier.
                        strProcessDefinitionID = ((XmlElement)xn).GetAttribute("Operation");
                    }
                    else
                    {
                        objError = new ALError(ErrorCodes.AttributeNotFound, "Operation not found for the current relationship.", ErrorObjectType.Entity, "Entity", ErrorType.BusinessLogic, null, InputXML);
                        returning = objError.Serialize();
                        str_ReturnXML = null;
                        return returning;
                    }
                    xPath = null;
                    strbldExpression.Remove(0, strbldExpression.Length);
                    strbldExpression.AppendFormat("{0}", xn.Name);
                    // The relation is looked up under its exact association name in the source
                    // document. A relation absent from the source writes nothing.
                    RelationNode = ParentNode.SelectSingleNode(strbldExpression.ToString());
                    if (RelationNode != null)
                    {
                        NodeList1 = RelationNode.ChildNodes;
                        if (NodeList1.Count > 0)
                        {
                            foreach (XmlNode xnode in NodeList1)
                            {
                                // For any Operation other than ASSOCIATION, in any letter case,
                                // each row is copied in full with a new key. For ASSOCIATION, only
                                // the referenced key text is written.
                                if (strProcessDefinitionID.ToUpper() != "ASSOCIATION")
                                {
                                    if (bIsCreate)
                                    {
                                        // In create mode, the fields of the first row under the
                                        // matching input relation are laid over each source row.
                                        // The row's key field and FILESYSTEM are skipped, so the
                                        // new key and the attachment rule still apply.
                                        TempNode = WPNode.SelectSingleNode(strbldExpression.ToString());
                                        if (TempNode != null)
                                        {
                                            NodeList = TempNode.FirstChild.ChildNodes;
                                            foreach (XmlNode xn1 in NodeList)
                                            {
                                                if (xn1.Name.ToUpper() != strProcessID.ToUpper())
                                                {
                                                    if (xn1.Name.ToUpper() != "FILESYSTEM")
                                                    {
                                                        strbldExpression.Remove(0, strbldExpression.Length);
                                                        strbldExpression.AppendFormat("{0}", xn1.Name.ToUpper());
                                                        // Each input field must exist on the source row
                                                        // under its upper-case name. Otherwise FieldNode is
                                                        // null.
                                                        FieldNode = xnode.SelectSingleNode(strbldExpression.ToString());
                                                        if (xn1.HasChildNodes)
                                                        {
                                                            FieldNode.InnerXml = xn1.InnerXml;
                                                        }
                                                        else
                                                        {
                                                            FieldNode.InnerText = xn1.InnerText;
                                                        }
                                                    }
                                                }
                                            }
                                            // The consumed relation is removed from the input.
                                            // This keeps it out of the unconsumed-relation pass
                                            // that appends leftover input relations verbatim.
                                            WPNode.RemoveChild(TempNode);
                                        }
                                    }
                                    // The row's key field, named by PrimaryKey, gets a fresh
                                    // unique id. The change is made on the row in CurrentXMLDoc.
                                    RemoveNode = xnode.SelectSingleNode(strProcessID);
                                    if (RemoveNode != null)
                                    {
                                        RemoveNode.InnerText = GetUniqueId();
                                    }
                                    // Rows follow the same attachment rule as the process itself:
                                    // the node is dropped when attachments are not copied, and
                                    // dropped only when empty when they are.
                                    RemoveNode = xnode.SelectSingleNode("FILESYSTEM");
                                    if (!CopyAttachments)
                                    {
                                        if (RemoveNode != null)
                                        {
                                            xnode.RemoveChild(RemoveNode);
                                        }
                                    }
                                    else
                                    {
                                        if ((RemoveNode != null) && (!RemoveNode.HasChildNodes))
                                        {
                                            xnode.RemoveChild(RemoveNode);
                                        }
                                    }
                                    // Each copied row is written as <relation
                                    // TYPE='RELATION'><row>fields</row></relation>. Every row gets
                                    // its own relation wrapper.
                                    TempXMLForSecondMM.AppendFormat("<{0} TYPE='RELATION'>", xn.Name);
                                    TempXMLForSecondMM.AppendFormat("<{0}>", xnode.Name);
                                    // For these two relations, the row is cloned before a WEBDAV
                                    // ANNOTATIONMETHOD, matched in any letter case, is replaced by
                                    // the tenant's PDF processor setting. Only the output shows
                                    // the new value, and the row in ParentNode, later passed to
                                    // GetXMLForCopyProcess, keeps its old one.
                                    if ((xn.Name.ToUpper() == "WORKFLOWPROCESS_WORKFLOWINFORMATION") || (xn.Name.ToUpper() == "WORKFLOWPROCESS_PROCESSREVIEWDETAILS"))
                                    {
                                        XmlNode ClonedNode = null;
                                        ClonedNode = xnode.Clone();
                                        if (xnode.SelectSingleNode("ANNOTATIONMETHOD") != null)
                                        {
                                            if (!string.IsNullOrEmpty(xnode.SelectSingleNode("ANNOTATIONMETHOD").InnerText))
                                            {
                                                if (xnode.SelectSingleNode("ANNOTATIONMETHOD").InnerText.ToUpper() == "WEBDAV")
                                                {
                                                    ClonedNode.SelectSingleNode("ANNOTATIONMETHOD").InnerText = strApprovalPDFProcessor;
                                                }
                                            }
                                        }
                                        TempXMLForSecondMM.Append(ClonedNode.InnerXml);
                                    }
                                    else
                                    {
                                        TempXMLForSecondMM.Append(xnode.InnerXml);
                                    }
                                    // The definition's data fields and formal parameters, when
                                    // found, are added inside the WORKFLOWPROCESSINFO row after
                                    // its own fields.
                                    if (xnode.Name.ToUpper() == "WORKFLOWPROCESSINFO")
                                    {
                                        if (strDataField != null)
                                        {
                                            TempXMLForSecondMM.Append(strDataField);
                                        }
                                        if (strFormalParameter != null)
                                        {
                                            TempXMLForSecondMM.Append(strFormalParameter);
                                        }
                                    }
                                    TempXMLForSecondMM.AppendFormat("</{0}>", xnode.Name);
                                    TempXMLForSecondMM.AppendFormat("</{0}>", xn.Name);
                                }
                                else
                                {
                                    TempXMLForSecondMM.AppendFormat("<{0} TYPE='RELATION'>", xn.Name);
                                    // The ASSOCIATION branch needs the key field on every row. A
                                    // row without it throws, because SelectSingleNode returns
                                    // null.
                                    TempXMLForSecondMM.Append(xnode.SelectSingleNode(strProcessID).InnerText);
                                    TempXMLForSecondMM.AppendFormat("</{0}>", xn.Name);
                                }

                            }
                        }
                    }
                }
            }
            
            // Input relations still present here were not consumed above. Those with no nested
            // relation descendants are appended as they stand, TYPE attribute included.
            if (bIsCreate)
            {
                xPath = null;
                xPath = "child::node()[(@TYPE='RELATION') and (count(descendant::node()[(@TYPE='RELATION')]) = 0)]";
                NodeList3 = WPNode.SelectNodes(xPath);
                foreach (XmlNode xn2 in NodeList3)
                {
                    TempXMLForSecondMM.Append(xn2.OuterXml);
                }
            }
            xPath = null;
            // Facet relations are built by GetXMLForCopyProcess from the source, the input and the
            // attachment flag, and their XML is appended after the other relations.
            xPath = "child::node()[(@Type='RELATION') and (@IsFacet = 'True')]";
            NodeList4 = ChildNode.SelectNodes(xPath);
            if (NodeList4.Count > 0)
            {
                foreach (XmlNode xn in NodeList4)
                {
                    string strOutputXMLForAssociation = null;
                    returning = GetXMLForCopyProcess(xn, ParentNode, WPNode, CopyAttachments, out strOutputXMLForAssociation);
                    // A null or empty result with output appends that output. A non-null result
                    // stops the copy with str_ReturnXML null. A null result with no output adds
                    // nothing, and the loop moves on.
                    if (string.IsNullOrEmpty(returning) && !string.IsNullOrEmpty(strOutputXMLForAssociation))
                    {
                        TempXMLForSecondMM.Append(strOutputXMLForAssociation);
                    }
                    else if (returning != null)
                    {
                        str_ReturnXML = null;
                        return returning;
                    }
                }
            }
            TempXMLForSecondMM.Append("</WORKFLOWPROCESS>");
            // The output is complete only after the closing tag. returning may still carry a kept
            // definition-lookup error or the last facet result, and it is returned beside the XML.
            str_ReturnXML = TempXMLForSecondMM.ToString();
            return returning;
        } 

        #endregion

    }
}

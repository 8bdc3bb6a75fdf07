/*
 * Builds client-side validation script for form fields, creates the form's action bar, and writes
 * hidden inputs that describe how calendar fields depend on one another. AddValidator reads
 * ValidatorInfo, CustomValidatorInfo and lst_ConditionalSectionInfo. It appends nested JavaScript
 * "if ( ... ) {" checks to a StringBuilder owned by the caller and attaches keyup, blur or
 * named-event handlers to the rendered controls, which it reaches by index into the control lists,
 * so those lists must be filled first. AddActionBar builds an ActionBar from XML, sends validating
 * buttons to a HandleSubmit_ script function and sets the shared HandleSubmit flag.
 * RegisterDependantFields reads the form XML again from ViewState and, for each entry in
 * CalendarDependencyInfo, adds hidden inputs to this.Controls. Their ids are built from ClientID,
 * ID, an optional section prefix taken from HT_Calendar_SectionIndexID, FormName and the field
 * name.
 */
using System;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welbeza.CustomControls;
using Welbeza.CustomControls.HelperClasses;


namespace Welbeza.CustomControls
{
    public partial class Form : SquareBlankSection
    {
        #region Private Methods --------------------------

        /// <summary>
        /// Standard validators are matched to the field by FieldName and use their own UIType and
        /// ControlIndex to find the control. Custom validators use the UIType and CtrlIndex
        /// arguments instead. Each matched script opens an "if ( script ) {" block, and every block
        /// is closed before the method returns. For example, two standard checks s1 and s2 and one
        /// custom check c1 give "if ( s1 ) {if ( s2 ) {if ( c1 ) {} else {...custom end} } else
        /// {...} } else {...}". A failing outer check sets NoError to false and skips all inner
        /// checks.
        /// </summary>
        private void AddValidator(string FieldName, string UIType, int CtrlIndex, ref StringBuilder sbValidationFunction, bool IsWebService)
        {
            // Closes one standard block. A failing check there sets the script variable NoError to
            // false.
            string sWebServiceEndFunction = "} else  {   NoError= false;  } ";
            // Closes one custom block. A failure there clears both NoError and
            // CustomValidatorNoError.
            string sCustomWebServiceEndFunction = "} else  {   NoError= false;  CustomValidatorNoError = false;} ";
            string sFunction;
            string sEvent = null;
            string sFinal = null;
            string sWebService = null;
            // Counts the blocks opened for standard validators and for custom validators, so the
            // matching number of closing strings can be appended at the end.
            int iCloseBracketCount = 0;
            int iWebCloseBracketCount = 0;

            // Returns before writing anything if any conditional section lists this field,
            // compared case-insensitively, in HIDDEN or READONLY mode. The break only leaves the
            // inner loop, so later sections are still checked, and a later section that hides the
            // field still causes the return.
            for (int i = 0; i < lst_ConditionalSectionInfo.Count; i++)
            {
                for (int j = 0; j < lst_ConditionalSectionInfo[i].ConditionalFieldInfo.Count; j++)
                {
                    if (string.Compare(lst_ConditionalSectionInfo[i].ConditionalFieldInfo[j].FieldName, FieldName, true) == 0)
                    {
                        // Hidden and ReadOnly mode field validation is removed 
                        if ((string.Compare(lst_ConditionalSectionInfo[i].ConditionalFieldInfo[j].FieldMode, "HIDDEN", true) != 0) && (string.Compare(lst_ConditionalSectionInfo[i].ConditionalFieldInfo[j].FieldMode, "READONLY", true) != 0))
                            break;
                        else
                            return;
                    }
                }
            }

            // The match below works by substring. A validator's IsWebService prints as "TRUE" or
            // "FALSE" once upper-cased. "TRUEFALSE" contains both, so with IsWebService true every
            // standard validator qualifies, and with false only those marked false do.
            if (IsWebService)
                sWebService = "TRUEFALSE";
            else
                sWebService = "FALSE";

            if (ValidatorInfo.Count > 0)
            {
                for (int i = 0; i < ValidatorInfo.Count; i++)
                {
                    sFunction = "";
                    // This match uses == and is case-sensitive, while the conditional-section
                    // check above ignores case.
                    if (ValidatorInfo[i].FieldName == FieldName)
                    {
                        if (sWebService.Contains(ValidatorInfo[i].IsWebService.ToString().ToUpper()))
                        {
                            // The validator's UIType picks the control list and the id that
                            // replaces $CONTROLID$. A UIType not listed here leaves sFunction
                            // empty, so nothing is appended for that validator.
                            switch (ValidatorInfo[i].UIType)
                            {
                                case "EDITBOX":
                                    // ControlIndex must be a valid index into EditBoxList, or the
                                    // indexer throws.
                                    sFunction = ValidatorInfo[i].JSFunction.Replace("$CONTROLID$", EditBoxList[ValidatorInfo[i].ControlIndex].ClientID);

                                    if (sFunction != null && sFunction != "")
                                    {
                                        sFunction = sFunction.Replace("$CONTROLID$", EditBoxList[ValidatorInfo[i].ControlIndex].ClientID);

                                        // Only these keystroke-style validator types are wired to
                                        // onkeyup. For them, $AL$EVENT$AL$ becomes "event", so the
                                        // live browser event reaches the script, while the
                                        // submit-time copy further down passes "null" instead.
                                        if ((ValidatorInfo[i].ValidatorType == "ISNUMERIC") || (ValidatorInfo[i].ValidatorType == "ISALPHABETIC") || (ValidatorInfo[i].ValidatorType == "ISFLOAT") || (ValidatorInfo[i].ValidatorType == "ISALPHANUMERIC") || (ValidatorInfo[i].ValidatorType == "LENGTH"))
                                        {
                                            // With no existing handler the attribute becomes
                                            // "javascript:f(event);". Otherwise the new call is
                                            // appended to the existing text and written back,
                                            // giving for example
                                            // "javascript:f1(event);f2(event);". Several
                                            // validators on one box therefore all run on each key
                                            // press.
                                            if (string.IsNullOrEmpty(EditBoxList[ValidatorInfo[i].ControlIndex].Attributes["onkeyup"]))
                                                EditBoxList[ValidatorInfo[i].ControlIndex].Attributes.Add("onkeyup", "javascript:" + sFunction.Replace("$AL$EVENT$AL$", "event") + ";");
                                            else
                                            {
                                                sEvent = EditBoxList[ValidatorInfo[i].ControlIndex].Attributes["onkeyup"];
                                                sFinal = sFunction.Replace("$AL$EVENT$AL$", "event");
                                                sEvent = sEvent + sFinal;
                                                EditBoxList[ValidatorInfo[i].ControlIndex].Attributes.Add("onkeyup", sEvent + ";");
                                            }
                                            // ISFLOAT also gets an onblur handler. The call name
                                            // Validate_Float( is renamed to ValidateFloatOnBlur(,
                                            // so the blur variant receives the same arguments.
                                            if (ValidatorInfo[i].ValidatorType == "ISFLOAT")
                                                EditBoxList[ValidatorInfo[i].ControlIndex].Attributes.Add("onblur", "javascript:" + sFunction.Replace("$AL$EVENT$AL$", "event").Replace("Validate_Float(", "ValidateFloatOnBlur(") + ";");

                                        }
                                    }
                                    break;
                                case "TEXTAREA":
                                    // Text areas follow the same keyup rules as edit boxes but
                                    // never get an onblur handler, and ISFLOAT is not in their
                                    // keyup list.
                                    sFunction = ValidatorInfo[i].JSFunction.Replace("$CONTROLID$", TextAreaList[ValidatorInfo[i].ControlIndex].ClientID);

                                    if (sFunction != null && sFunction != "")
                                    {
                                        sFunction = sFunction.Replace("$CONTROLID$", TextAreaList[ValidatorInfo[i].ControlIndex].ClientID);

                                        if ((ValidatorInfo[i].ValidatorType == "ISNUMERIC") || (ValidatorInfo[i].ValidatorType == "ISALPHABETIC") || (ValidatorInfo[i].ValidatorType == "ISFLOAT") || (ValidatorInfo[i].ValidatorType == "ISALPHANUMERIC") || (ValidatorInfo[i].ValidatorType == "LENGTH"))
                                        {
                                            if (string.IsNullOrEmpty(TextAreaList[ValidatorInfo[i].ControlIndex].Attributes["onkeyup"]))
                                                TextAreaList[ValidatorInfo[i].ControlIndex].Attributes.Add("onkeyup", "javascript:" + sFunction.Replace("$AL$EVENT$AL$", "event") + ";");
                                            else
                                            {
                                                sEvent = TextAreaList[ValidatorInfo[i].ControlIndex].Attributes["onkeyup"];
                                                sFinal = sFunction.Replace("$AL$EVENT$AL$", "event");
                                                sEvent = sEvent + sFinal;
                                                TextAreaList[ValidatorInfo[i].ControlIndex].Attributes.Add("onkeyup", sEvent + ";");
                                            }
                                        }
                                    }
                                    break;
                                case "CURRENCY":
                                    // Currency fields put the script on the inner
                                    // Currency_EditBox. Their keyup list includes ISCURRENCY
                                    // rather than ISFLOAT.
                                    sFunction = ValidatorInfo[i].JSFunction.Replace("$CONTROLID$", CurrencyList[ValidatorInfo[i].ControlIndex].Currency_EditBox.ClientID);
                                    if (sFunction != null && sFunction != "")
                                    {
                                        sFunction = sFunction.Replace("$CONTROLID$", CurrencyList[ValidatorInfo[i].ControlIndex].Currency_EditBox.ClientID);

                                        if ((ValidatorInfo[i].ValidatorType == "ISCURRENCY") || (ValidatorInfo[i].ValidatorType == "ISNUMERIC") || (ValidatorInfo[i].ValidatorType == "ISALPHABETIC") || (ValidatorInfo[i].ValidatorType == "ISALPHANUMERIC") || (ValidatorInfo[i].ValidatorType == "LENGTH"))
                                        {
                                            if (string.IsNullOrEmpty(CurrencyList[ValidatorInfo[i].ControlIndex].Currency_EditBox.Attributes["onkeyup"]))
                                                CurrencyList[ValidatorInfo[i].ControlIndex].Currency_EditBox.Attributes.Add("onkeyup", "javascript:" + sFunction.Replace("$AL$EVENT$AL$", "event") + ";");
                                            else
                                            {
                                                sEvent = CurrencyList[ValidatorInfo[i].ControlIndex].Currency_EditBox.Attributes["onkeyup"];
                                                sFinal = sFunction.Replace("$AL$EVENT$AL$", "event");
                                                sEvent = sEvent + sFinal;
                                                CurrencyList[ValidatorInfo[i].ControlIndex].Currency_EditBox.Attributes.Add("onkeyup", sEvent + ";");
                                            }

                                            // ISCURRENCY gets a blur handler with
                                            // Validate_Currency( renamed to
                                            // ValidateCurrencyOnBlur(.
                                            if (ValidatorInfo[i].ValidatorType == "ISCURRENCY")
                                                CurrencyList[ValidatorInfo[i].ControlIndex].Currency_EditBox.Attributes.Add("onblur", "javascript:" + sFunction.Replace("$AL$EVENT$AL$", "event").Replace("Validate_Currency(", "ValidateCurrencyOnBlur(") + ";");
                                        }
                                    }
                                    break;
                                case "URL":
                                    // URL, calendar and the other types from here to
                                    // RICHTEXTEDITOR only have the id substituted. They get no
                                    // event wiring, so they are checked only by the submit-time
                                    // script.
                                    sFunction = ValidatorInfo[i].JSFunction.Replace("$CONTROLID$", URLList[ValidatorInfo[i].ControlIndex].URL_TextArea.ClientID);
                                    break;
                                case "CALENDAR":
                                    sFunction = ValidatorInfo[i].JSFunction.Replace("$CONTROLID$", JCalList[ValidatorInfo[i].ControlIndex].ClientID);
                                    break;
                                case "RANGECALENDAR":
                                    sFunction = ValidatorInfo[i].JSFunction.Replace("$CONTROLID$", JRangeCalList[ValidatorInfo[i].ControlIndex].ClientID);
                                    break;
                                case "MULTISELECT":
                                    // MULTISELECT and LISTCONTROL ids are built from the form
                                    // rather than a control list, with spaces turned into
                                    // underscores. For example, ID "F1", FormName "My Form" and
                                    // field "Tags" give "F1_Form_MS_Hidden_My_Form_Tags".
                                    sFunction = ValidatorInfo[i].JSFunction.Replace("$CONTROLID$", this.ID + "_Form_MS_Hidden_" + FormName.Replace(' ', '_') + "_" + ValidatorInfo[i].FieldName.Replace(' ', '_'));
                                    break;
                                case "LISTCONTROL":
                                    sFunction = ValidatorInfo[i].JSFunction.Replace("$CONTROLID$", this.ID + "_LCMP_" + FormName.Replace(' ', '_') + "_" + ValidatorInfo[i].FieldName.Replace(' ', '_') + "_ListRows");
                                    break;
                                case "BINDER":
                                case "FILEBINDER":
                                    // Binder validators point at a hidden file-count element whose
                                    // id is the binder's ClientID with a fixed prefix.
                                    sFunction = ValidatorInfo[i].JSFunction.Replace("$CONTROLID$", "Binder_Hidden_FileCount_" + BinderList[ValidatorInfo[i].ControlIndex].ClientID);
                                    break;
                                case "RADIOBUTTON":
                                    // Radio buttons and check boxes use the server ID here,
                                    // whereas the custom-validator branches below use their
                                    // ClientID.
                                    sFunction = ValidatorInfo[i].JSFunction.Replace("$CONTROLID$", RadioBtnList[ValidatorInfo[i].ControlIndex].ID);
                                    break;
                                case "CHECKBOX":
                                    sFunction = ValidatorInfo[i].JSFunction.Replace("$CONTROLID$", ChkBoxList[ValidatorInfo[i].ControlIndex].ID);
                                    break;
                                case "DROPDOWNLIST":
                                    sFunction = ValidatorInfo[i].JSFunction.Replace("$CONTROLID$", DDList[ValidatorInfo[i].ControlIndex].ClientID);
                                    break;
                                case "USERNAMESUGGESTIONBOX":
                                    sFunction = ValidatorInfo[i].JSFunction.Replace("$CONTROLID$", UserNameSuggestionBox[ValidatorInfo[i].ControlIndex].ClientID);
                                    break;
                                case "MULTIENTITYSUGGESTIONBOX":
                                    sFunction = ValidatorInfo[i].JSFunction.Replace("$CONTROLID$", MultiEntitySuggestionBox[ValidatorInfo[i].ControlIndex].ClientID);
                                    break;
                                case "FILEBROWSER":
                                    // File browsers point at a hidden element, prefixed to the
                                    // upload component's ClientID, that holds whether a file was
                                    // uploaded.
                                    sFunction = ValidatorInfo[i].JSFunction.Replace("$CONTROLID$", "FileUpload_Hidden_IsFileUploaded_" + ALFileUploadComponent[ValidatorInfo[i].ControlIndex].ClientID);
                                    break;
                                case "RICHTEXTEDITOR":
                                    sFunction = ValidatorInfo[i].JSFunction.Replace("$CONTROLID$", RichTextEditor[ValidatorInfo[i].ControlIndex].ClientID);
                                    break;
                                case "SELECTEDITOPTION":
                                    // The target is the combo's text box, whose id is ClientID +
                                    // "_" + ID + "_cmb_Tb". The keyup handler itself goes on the
                                    // control's tb_SelectedValue box.
                                    sFunction = ValidatorInfo[i].JSFunction.Replace("$CONTROLID$", SelectEditOption[ValidatorInfo[i].ControlIndex].ClientID + "_" + SelectEditOption[ValidatorInfo[i].ControlIndex].ID + "_cmb_Tb");

                                    if (sFunction != null && sFunction != "")
                                    {
                                        sFunction = sFunction.Replace("$CONTROLID$", SelectEditOption[ValidatorInfo[i].ControlIndex].ClientID + "_" + SelectEditOption[ValidatorInfo[i].ControlIndex].ID + "_cmb_Tb");

                                        if ((ValidatorInfo[i].ValidatorType == "ISCURRENCY") || (ValidatorInfo[i].ValidatorType == "ISNUMERIC") || (ValidatorInfo[i].ValidatorType == "ISALPHABETIC") || (ValidatorInfo[i].ValidatorType == "ISALPHANUMERIC") || (ValidatorInfo[i].ValidatorType == "LENGTH"))
                                        {
                                            if (string.IsNullOrEmpty(SelectEditOption[ValidatorInfo[i].ControlIndex].tb_SelectedValue.Attributes["onkeyup"]))
                                                SelectEditOption[ValidatorInfo[i].ControlIndex].tb_SelectedValue.Attributes.Add("onkeyup", "javascript:" + sFunction.Replace("$AL$EVENT$AL$", "event") + ";");
                                            else
                                            {
                                                sEvent = SelectEditOption[ValidatorInfo[i].ControlIndex].tb_SelectedValue.Attributes["onkeyup"];
                                                sFinal = sFunction.Replace("$AL$EVENT$AL$", "event");
                                                sEvent = sEvent + sFinal;
                                                SelectEditOption[ValidatorInfo[i].ControlIndex].tb_SelectedValue.Attributes.Add("onkeyup", sEvent + ";");
                                            }

                                        }
                                    }
                                    break;
                                case "SUBFORM":
                                    // Subform scripts are used as given, with no id substitution.
                                    sFunction = ValidatorInfo[i].JSFunction;
                                    break;
                            }

                            // Every non-empty standard script, whether or not it was wired to an
                            // event, joins the submit-time chain. $AL$EVENT$AL$ becomes "null"
                            // because no event object exists at submit time.
                            if (sFunction != null && sFunction != "")
                            {
                                sbValidationFunction.Append("if ( " );
                                sbValidationFunction.Append( sFunction.Replace("$AL$EVENT$AL$", "null") );
                                sbValidationFunction.Append(" ) {");
                                iCloseBracketCount++;
                            }
                        }
                    }
                }
            }

            // Custom validators choose the control from the method's UIType and CtrlIndex
            // arguments, not from fields on the validator entry.
            if ((CustomValidatorInfo.Count > 0))
            {
                for (int i = 0; i < CustomValidatorInfo.Count; i++)
                {
                    sFunction = "";
                    if (CustomValidatorInfo[i].FieldName == FieldName)
                    {
                        switch (UIType)
                        {
                            case "EDITBOX":
                                // When an EventName is given, the script is appended after "
                                // javascript:" to that attribute's current text. If the attribute
                                // is unset, the null value concatenates as empty, giving "
                                // javascript:f();".
                                sFunction = CustomValidatorInfo[i].JSFunction.Replace("$CONTROLID$", EditBoxList[CtrlIndex].ClientID);
                                if (sFunction != null && sFunction != "" && CustomValidatorInfo[i].EventName != null && CustomValidatorInfo[i].EventName != "")
                                    EditBoxList[CtrlIndex].Attributes.Add(CustomValidatorInfo[i].EventName, EditBoxList[CtrlIndex].Attributes[CustomValidatorInfo[i].EventName] + " javascript:" + sFunction + ";");
                                break;
                            case "TEXTAREA":
                                sFunction = CustomValidatorInfo[i].JSFunction.Replace("$CONTROLID$", TextAreaList[CtrlIndex].ClientID);
                                if (sFunction != null && sFunction != "" && CustomValidatorInfo[i].EventName != null && CustomValidatorInfo[i].EventName != "")
                                    TextAreaList[CtrlIndex].Attributes.Add(CustomValidatorInfo[i].EventName, TextAreaList[CtrlIndex].Attributes[CustomValidatorInfo[i].EventName] + " javascript:" + sFunction + ";");
                                break;
                            case "CURRENCY":
                                sFunction = CustomValidatorInfo[i].JSFunction.Replace("$CONTROLID$", CurrencyList[CtrlIndex].Currency_EditBox.ClientID);
                                if (sFunction != null && sFunction != "" && CustomValidatorInfo[i].EventName != null && CustomValidatorInfo[i].EventName != "")
                                    CurrencyList[CtrlIndex].Currency_EditBox.Attributes.Add(CustomValidatorInfo[i].EventName, CurrencyList[CtrlIndex].Currency_EditBox.Attributes[CustomValidatorInfo[i].EventName] + " javascript:" + sFunction + ";");
                                break;
                            case "DROPDOWNLIST":
                                sFunction = CustomValidatorInfo[i].JSFunction.Replace("$CONTROLID$", DDList[CtrlIndex].ClientID);
                                if (sFunction != null && sFunction != "" && CustomValidatorInfo[i].EventName != null && CustomValidatorInfo[i].EventName != "")
                                    DDList[CtrlIndex].Attributes.Add(CustomValidatorInfo[i].EventName, DDList[CtrlIndex].Attributes[CustomValidatorInfo[i].EventName] + " javascript:" + sFunction + ";");
                                break;
                            case "CALENDAR":
                                sFunction = CustomValidatorInfo[i].JSFunction.Replace("$CONTROLID$", JCalList[CtrlIndex].ClientID);
                                if (sFunction != null && sFunction != "" && CustomValidatorInfo[i].EventName != null && CustomValidatorInfo[i].EventName != "")
                                    JCalList[CtrlIndex].Attributes.Add(CustomValidatorInfo[i].EventName, JCalList[CtrlIndex].Attributes[CustomValidatorInfo[i].EventName] + " javascript:" + sFunction + ";");
                                break;
                            case "RANGECALENDAR":
                                sFunction = CustomValidatorInfo[i].JSFunction.Replace("$CONTROLID$", JRangeCalList[CtrlIndex].ClientID);
                                if (sFunction != null && sFunction != "" && CustomValidatorInfo[i].EventName != null && CustomValidatorInfo[i].EventName != "")                                    
                                    JRangeCalList[CtrlIndex].Attributes.Add(CustomValidatorInfo[i].EventName, JRangeCalList[CtrlIndex].Attributes[CustomValidatorInfo[i].EventName] + " javascript:" + sFunction + ";");
                                break;
                            case "RADIOBUTTON":
                                sFunction = CustomValidatorInfo[i].JSFunction.Replace("$CONTROLID$", RadioBtnList[CtrlIndex].ClientID);
                                if (sFunction != null && sFunction != "" && CustomValidatorInfo[i].EventName != null && CustomValidatorInfo[i].EventName != "")
                                    RadioBtnList[CtrlIndex].Attributes.Add(CustomValidatorInfo[i].EventName, RadioBtnList[CtrlIndex].Attributes[CustomValidatorInfo[i].EventName] + " javascript:" + sFunction + ";");                                
                                break;
                            case "CHECKBOX":
                                sFunction = CustomValidatorInfo[i].JSFunction.Replace("$CONTROLID$", ChkBoxList[CtrlIndex].ClientID);
                                if (sFunction != null && sFunction != "" && CustomValidatorInfo[i].EventName != null && CustomValidatorInfo[i].EventName != "")
                                    ChkBoxList[CtrlIndex].Attributes.Add(CustomValidatorInfo[i].EventName, ChkBoxList[CtrlIndex].Attributes[CustomValidatorInfo[i].EventName] + " javascript:" + sFunction + ";");
                                break;
                        }

                        // Only custom validators flagged ValidateOnButtonClick join the
                        // submit-time chain. Others act only through the event attribute set
                        // above.
                        if (sFunction != null && sFunction != "" && CustomValidatorInfo[i].ValidateOnButtonClick)
                        {
                            sbValidationFunction.Append("if ( ");
                            sbValidationFunction.Append(sFunction);
                            sbValidationFunction.Append(" ) {");
                            iWebCloseBracketCount++;
                        }
                    }
                }
                // Custom blocks were opened after the standard ones, so they are closed first to
                // keep the braces nested correctly.
                while (iWebCloseBracketCount > 0)
                {
                    sbValidationFunction.Append(sCustomWebServiceEndFunction);
                    iWebCloseBracketCount--;
                    
                }
             }

            // Closes the standard blocks last. Their else branches clear only NoError.
            while (iCloseBracketCount > 0)
            {
                sbValidationFunction.Append(sWebServiceEndFunction);
                iCloseBracketCount--;
            }
        }

        /// <summary>
        /// Creates the action bar from the inner XML of the given node, links validating buttons to
        /// the form's submit handler, hooks its Click and SelectionChanged events and adds it to
        /// ItemContainer.
        /// </summary>
        private void AddActionBar(XPathNavigator xpActionBarNav)
        {
            ActionBar ALActionBar = new ActionBar();

            ALActionBar.ID = this.ID + "_ActionBar";
            ALActionBar.TenantName = this.TenantName;
            ALActionBar.InputXMLType = ActionBar.XMLType.Content;
            ALActionBar.InputXML = xpActionBarNav.InnerXml;

            // Link formSubmit function to the action-bar Buttons
            XPathExpression oXpExpression = XPathExpression.Compile("ActionControlList/ActionControl[(translate(@CausesValidation,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE')]");
            // The translate call upper-cases CausesValidation, because XPath 1.0 has no upper-case
            // function. As a result "true", "True" and "TRUE" all select the button.
            XPathNodeIterator Xp_ActionControlList_SelectableActionControl = xpActionBarNav.Select(oXpExpression);
            XPathNavigator xp_SelectableActionControlAttributes = null;

            // The flag is reset on each call and becomes true only if at least one button is given
            // the submit href below.
            HandleSubmit = false;           

            while (Xp_ActionControlList_SelectableActionControl.MoveNext())
            {
                // Only buttons with no Attributes/Attribute child get the href. Buttons that
                // declare their own attributes keep them. $CONTROLID$ is passed on unchanged in
                // the attribute value.
                xp_SelectableActionControlAttributes = Xp_ActionControlList_SelectableActionControl.Current.SelectSingleNode("Attributes/Attribute");

                if (xp_SelectableActionControlAttributes == null)
                {
                    ALActionBar.AddAttributes(Xp_ActionControlList_SelectableActionControl.Current.GetAttribute("Name", ""), "href", "javascript:HandleSubmit_" + this.ID + "('$CONTROLID$');");
                    HandleSubmit = true;
                }
            }
            xp_SelectableActionControlAttributes = null;
            Xp_ActionControlList_SelectableActionControl = null;
            oXpExpression = null;

            // The handlers are attached before the bar joins ItemContainer, so they are in place
            // when the control tree processes its events.
            ALActionBar.Click += new EventHandler(ActionBar_Click);
            ALActionBar.SelectionChanged += new EventHandler(ActionBar_SelectionChanged);

            ItemContainer.Controls.Add(ALActionBar);
        }

        /// <summary>
        /// Builds, for each calendar that other calendars depend on, hidden inputs that page script
        /// can read. Each dependent field gets a list of its source fields with their operation and
        /// day, month and year durations, a formula, and optionally week and holiday data. Each
        /// container gets the ids of its dependent date boxes and its UIType and DisplayType.
        /// </summary>
        private void RegisterDependantFields()
        {
            #region string objects
            string sDependantContainerFields = null;
            string sDependantContainerUIType = null;
            string sDependantContainerHiddenField = null;
            string sDependantContainer = null;
            string sDependantControl = null;
            string sDependantControlIDPrefix = null;
            string sDependantField = null;
            string sDependsOnFieldHidden = null;
            string sDependantControls = null;
            string sFormula = null;
            string sFormulaHidden = null;

            string sDependsOnFields = null;
            string sDependantContainerField = null;
            string sDependantContainerIDPrefix = null;
            #endregion

            #region List objects
            List<CalendarDependantField> lst_CalendarDependantField = null;
            List<DependsOnFields> lst_DependsOnFields = null;
            #endregion            
           
            string sSectionPrefix = null;
            // Holds the section index read from HT_Calendar_SectionIndexID. It is shared by all
            // three id-building steps below.
            decimal dSectionIndex = 0;

            #region XML Variable Declaration
            string sConsiderNonWorkingDays = null;
            XPathDocument oXPathDocument = null;
            XPathNavigator oXPathNavigator = null;
            XPathNavigator oXPN_AdditionalInformation = null;
            XmlReaderSettings oXmlReaderSettings = new XmlReaderSettings();
            #endregion

            // Prohibiting DTDs and setting no resolver means the stored XML is parsed without DTD
            // processing or fetching external resources.
            oXmlReaderSettings.DtdProcessing = DtdProcessing.Prohibit;
            oXmlReaderSettings.XmlResolver = null;

            // For XMLPath, ViewState["InputXML"] holds a file path whose \$ALTENANTNAME$\ segment
            // is replaced by the tenant name. For example, "D:\x\$ALTENANTNAME$\f.xml" with tenant
            // "T1" becomes "D:\x\T1\f.xml". Otherwise the ViewState value is the XML text itself.
            // In both cases the ViewState entry must be present, or ToString throws.
            if (this.InputXMLType == InputType.XMLPath)
            {
                using (XmlReader oXmlReader = XmlReader.Create(this.ViewState["InputXML"].ToString().Replace("\\$ALTENANTNAME$\\", "\\" + this.TenantName + "\\"), oXmlReaderSettings))
                    oXPathDocument = new XPathDocument(oXmlReader);
            }
            else
            {
                using (XmlReader oXmlReader = XmlReader.Create(new StringReader(this.ViewState["InputXML"].ToString()), oXmlReaderSettings))
                    oXPathDocument = new XPathDocument(oXmlReader);
            }
            
            oXPathNavigator = oXPathDocument.CreateNavigator();
            // This is null when FieldList/AdditionalInformation is absent, and then none of the
            // week, holiday or non-working-day inputs are written.
            oXPN_AdditionalInformation = oXPathNavigator.SelectSingleNode("FieldList/AdditionalInformation");

            for (int i_DependantCalendar = 0; i_DependantCalendar < this.CalendarDependencyInfo.Count; i_DependantCalendar++)
            {
                sSectionPrefix = null;
                sDependantContainer = this.CalendarDependencyInfo[i_DependantCalendar].FieldName;
                lst_CalendarDependantField = this.CalendarDependencyInfo[i_DependantCalendar].DependantFields;

                // The table stores a zero-based section index, and -1 means no section. A stored 2
                // becomes "_Section_3", giving the prefix ClientID_ID_Section_3_ID. Without a
                // prefix the id starts with just ClientID_ID.
                if (HT_Calendar_SectionIndexID != null && ( HT_Calendar_SectionIndexID.ContainsKey(sDependantContainer) ) )
                {
                    if (HT_Calendar_SectionIndexID[sDependantContainer] != null)
                        dSectionIndex = Convert.ToDecimal( ( HT_Calendar_SectionIndexID[sDependantContainer] ).ToString());

                    if (dSectionIndex != -1)
                    {
                        dSectionIndex = dSectionIndex + 1;
                        sSectionPrefix = "_Section_" + dSectionIndex;
                    }
                }
                if (string.IsNullOrEmpty(sSectionPrefix))
                    sDependantContainerIDPrefix = this.ClientID + "_" + this.ID;
                else
                    sDependantContainerIDPrefix = this.ClientID + "_" + this.ID + sSectionPrefix + "_" + this.ID;

                // For example, ClientID "c_F1", ID "F1", FormName "Leave Form" and container
                // "Start Date" with no section give
                // "c_F1_F1_JCAL_Leave_Form_Start_Date_HiddenValue".
                sDependantContainerHiddenField = sDependantContainerIDPrefix + "_JCAL_" + FormName.Replace(' ', '_') + "_" + sDependantContainer.Replace(' ', '_') + "_HiddenValue";
                sDependantContainerUIType = sDependantContainerIDPrefix + "_JCAL_" + FormName.Replace(' ', '_') + "_" + sDependantContainer.Replace(' ', '_') + "_UIType";

                // The container's type record is its UIType and DisplayType joined by "$AL$".
                sDependantContainerFields = this.CalendarDependencyInfo[i_DependantCalendar].UIType + "$AL$" + this.CalendarDependencyInfo[i_DependantCalendar].DisplayType;

                for (int i_DependantField = 0; i_DependantField < lst_CalendarDependantField.Count; i_DependantField++)
                {
                    #region Control Name Handling 
                    sSectionPrefix = null;
                    sDependantField = lst_CalendarDependantField[i_DependantField].FieldName;
                    // The containment check and the lookup both use the dependent field's key, so
                    // a dependent field missing from the table gets no section prefix.
                    if (HT_Calendar_SectionIndexID != null && (HT_Calendar_SectionIndexID.ContainsKey(sDependantField)))
                    {
                        if (HT_Calendar_SectionIndexID[sDependantField] != null)
                            dSectionIndex = Convert.ToDecimal((HT_Calendar_SectionIndexID[sDependantField]).ToString());

                        if (dSectionIndex != -1)
                        {
                            dSectionIndex = dSectionIndex + 1;
                            sSectionPrefix = "_Section_" + dSectionIndex;
                        }
                    }

                    if (string.IsNullOrEmpty(sSectionPrefix))
                        sDependantControlIDPrefix = this.ClientID + "_" + this.ID;
                    else
                        sDependantControlIDPrefix = this.ClientID + "_" + this.ID + sSectionPrefix + "_" + this.ID;

                    // This is the base id of the dependent calendar. The _DependsOnFields,
                    // _Formula, _TxtDate and week-data suffixes are appended to it.
                    sDependantControl = sDependantControlIDPrefix + "_JCAL_" + FormName.Replace(' ', '_') + "_" + sDependantField.Replace(' ', '_');
                    #endregion

                    #region Control Names and values
                    sDependsOnFieldHidden = sDependantControl + "_DependsOnFields";
                    sFormulaHidden = sDependantControl + "_Formula";

                    sFormula = lst_CalendarDependantField[i_DependantField].OperationFormula;
                    sConsiderNonWorkingDays = lst_CalendarDependantField[i_DependantField].ConsiderNonWorkingDays;
                    #endregion

                    lst_DependsOnFields = lst_CalendarDependantField[i_DependantField].DependsOnFields;
                    // Builds one string for this dependent field. Entries are separated by "#AL#",
                    // and each entry holds six "$AL$"-separated parts: the source date box id,
                    // Operation, DurationDay, DurationMonth, DurationYear and the raw source field
                    // name.
                    for (int i_CalendarDependantFields = 0; i_CalendarDependantFields < lst_DependsOnFields.Count; i_CalendarDependantFields++)
                    {
                        #region Control Name Handling 
                        sSectionPrefix = null;
                        sDependantContainerField = lst_DependsOnFields[i_CalendarDependantFields].FieldName;
                        // The section prefix for each source id is read from the container's entry
                        // in the table.
                        if (HT_Calendar_SectionIndexID != null && (HT_Calendar_SectionIndexID.ContainsKey(sDependantContainer)))
                        {
                            if (HT_Calendar_SectionIndexID[sDependantContainer] != null)
                                dSectionIndex = Convert.ToDecimal((HT_Calendar_SectionIndexID[sDependantContainer]).ToString());

                            if (dSectionIndex != -1)
                            {
                                dSectionIndex = dSectionIndex + 1;
                                sSectionPrefix = "_Section_" + dSectionIndex;
                            }
                        }

                        if (string.IsNullOrEmpty(sSectionPrefix))
                            sDependantContainerIDPrefix = this.ClientID + "_" + this.ID;
                        else
                            sDependantContainerIDPrefix = this.ClientID + "_" + this.ID + sSectionPrefix + "_" + this.ID;

                        // Source ids end in "_TxtDate", so they name each source calendar's date
                        // text box.
                        sDependantContainerField = sDependantContainerIDPrefix + "_JCAL_" + FormName.Replace(' ', '_') + "_" + sDependantContainerField.Replace(' ', '_') + "_TxtDate";
                        #endregion

                        #region Control Names and values
                        // The first entry is written without a leading separator. Each later entry
                        // is prefixed with "#AL#", for example "a$AL$…#AL#b$AL$…".
                        if (string.IsNullOrEmpty(sDependsOnFields))
                            sDependsOnFields = sDependantContainerField + "$AL$" + lst_DependsOnFields[i_CalendarDependantFields].Operation + "$AL$" + lst_DependsOnFields[i_CalendarDependantFields].DurationDay + "$AL$" + lst_DependsOnFields[i_CalendarDependantFields].DurationMonth + "$AL$" + lst_DependsOnFields[i_CalendarDependantFields].DurationYear + "$AL$" + lst_DependsOnFields[i_CalendarDependantFields].FieldName;
                        else
                            sDependsOnFields = sDependsOnFields + "#AL#" + sDependantContainerField + "$AL$" + lst_DependsOnFields[i_CalendarDependantFields].Operation + "$AL$" + lst_DependsOnFields[i_CalendarDependantFields].DurationDay + "$AL$" + lst_DependsOnFields[i_CalendarDependantFields].DurationMonth + "$AL$" + lst_DependsOnFields[i_CalendarDependantFields].DurationYear + "$AL$" + lst_DependsOnFields[i_CalendarDependantFields].FieldName;
                        #endregion
                    }

                    { this.Controls.Add(new LiteralControl("<input type='hidden' id='" + sDependsOnFieldHidden + "' value='" + sDependsOnFields + "'/>")); sDependsOnFields = null; }
                    // The DependsOnFields input was written and its string reset just above, so
                    // each dependent field starts with an empty list. The ids of all dependent
                    // date boxes collect here, separated by "$AL$", and are written once per
                    // container below.
                    if (string.IsNullOrEmpty(sDependantControls))
                        sDependantControls = sDependantControl + "_TxtDate";
                    else
                        sDependantControls = sDependantControls + "$AL$" + sDependantControl + "_TxtDate";

                    // Each of NumberOfWeekDays, WeekEndDays and HolidayList is copied as inner XML
                    // only when present. The DConsiderNonWorkingDays input is written whenever
                    // AdditionalInformation exists.
                    if (oXPN_AdditionalInformation != null)
                    {
                        if (oXPN_AdditionalInformation.SelectSingleNode("NumberOfWeekDays") != null)
                            this.Controls.Add(new LiteralControl("<input type='hidden' id='" + sDependantControl + "_NumberOfWeekDays' value='" + oXPN_AdditionalInformation.SelectSingleNode("NumberOfWeekDays").InnerXml + "'/>"));

                        if (oXPN_AdditionalInformation.SelectSingleNode("WeekEndDays") != null)
                            this.Controls.Add(new LiteralControl("<input type='hidden' id='" + sDependantControl + "_WeekEndDays' value='" + oXPN_AdditionalInformation.SelectSingleNode("WeekEndDays").InnerXml + "'/>"));

                        if (oXPN_AdditionalInformation.SelectSingleNode("HolidayList") != null)
                            this.Controls.Add(new LiteralControl("<input type='hidden' id='" + sDependantControl + "_HolidayList' value='" + oXPN_AdditionalInformation.SelectSingleNode("HolidayList").InnerXml + "'/>"));

                        this.Controls.Add(new LiteralControl("<input type='hidden' id='" + sDependantControl + "_DConsiderNonWorkingDays' value='" + sConsiderNonWorkingDays + "'/>"));
                    }
                    // The formula input is written for every dependent field. A null formula
                    // concatenates as an empty value attribute.
                    this.Controls.Add(new LiteralControl("<input type='hidden' id='" + sFormulaHidden + "' value='" + sFormula + "'/>"));

                    sFormula = null;
                }
                // Written after all dependent fields, this input lists every dependent date box
                // for the container, and the next one records its type.
                this.Controls.Add(new LiteralControl("<input type='hidden' id='" + sDependantContainerHiddenField + "' value='" + sDependantControls + "'/>"));
                this.Controls.Add(new LiteralControl("<input type='hidden' id='" + sDependantContainerUIType + "' value='" + sDependantContainerFields + "'/>"));

                // Both per-container strings are cleared so the next container's inputs do not
                // carry earlier values.
                sDependantControls = null;
                sDependantContainerFields = null;
            }
        }
        #endregion
    }
}

/*
 * Turns a Form's XML field descriptions into client-side validation and date-dependency data, and
 * emits the page's JavaScript validation routine. AddValidationInfo reads one field node and
 * appends Validator records to ValidatorInfo. Each record carries a JavaScript call written as
 * text, with tokens such as '$CONTROLID$' and '$AL$EVENT$AL$' kept literally in the string.
 * AddCalendarDependencyInfo re-reads the whole configuration XML to gather, for one field, the
 * dependant date fields and their DependsOnField rules into CalendarDependencyInfo.
 * GenerateValidationFunction writes ValidateForm_<ID>() by passing each FieldInfo entry to
 * AddValidator, and writes HandleSubmit_<ID> when HandleSubmit is set. GetFormattedValue reparses
 * a default value using the field's culture and number formats.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using System.Resources;
using System.Globalization;
using System.Web.UI.HtmlControls;
using Welbeza;
using Welbeza.CustomControls.HelperClasses;


namespace Welbeza.CustomControls
{
    public partial class Form : SquareBlankSection
    {
        #region private functions

        /// <summary>
        /// Reads one field node and adds zero or more Validator entries to ValidatorInfo. Each
        /// entry holds the field name, the UI type, a kind tag (ISMANDATORY, ISNUMERIC, ISFLOAT,
        /// LENGTH, RANGE and so on), ControlIndex and the JavaScript call text. Attribute values
        /// are uppercased before they are compared, so "yes" and "YES" both count. The final
        /// Validator argument is true only for the button-click mandatory entry.
        /// </summary>
        private void AddValidationInfo(XPathNavigator xpFieldNav, int ControlIndex)
        {
            string DisplayType;
            string ButtonClickMandatory;
            string FieldName;
            string UIType;
            string DataType;
            string IsMandatory;
            XPathNavigator xpTempNav;
            StringBuilder ValidationFunction;
            XPathNavigator xpValidatorNavigator = null;

            // Uppercasing here makes the READONLY test below and the ButtonClickMandatory test
            // case-insensitive.
            DisplayType =  xpFieldNav.GetAttribute("DisplayType", "").ToUpper();
            ButtonClickMandatory = xpFieldNav.GetAttribute("ButtonClickMandatory", "").ToUpper();

            //Mandatory Validator. We have to validate on the Mandatory of NotExpectedValueList for only Dropdownlist
            //We have to validate which are not disabled
            //The field with a readonly displaytype will not be validated.
            if (xpFieldNav != null && DisplayType.ToUpper() != "READONLY")
            {
                // FieldName keeps its original case, while UIType, DataType and IsMandatory are
                // uppercased. This lets "dropdownlist" or "float" match the uppercase literals in
                // the comparisons and the switch below.
                FieldName = xpFieldNav.GetAttribute("Name", "");
                UIType = xpFieldNav.GetAttribute("UIType", "").ToUpper();
                DataType = xpFieldNav.GetAttribute("DataType", "").ToUpper();
                IsMandatory = xpFieldNav.GetAttribute("IsMandatory", "").ToUpper();
                string notExpectedValue = null;
                XPathNavigator notExpectedValueNavigator = null;

                //Set a Mandatory Validation common for all datatypes
                ValidationFunction = new StringBuilder();
                if (IsMandatory == "YES")
                {
                    // Example: MandatoryAlertMessageID "M1" with UIType TEXTBOX gives
                    // Validate_Mandatory('$CONTROLID$', 'M1', 'TEXTBOX',''). A DROPDOWNLIST whose
                    // NotExpectedValueList/Value is "0" gets '0' as the last argument instead.
                    ValidationFunction.Append("Validate_Mandatory('$CONTROLID$', '" +
                           xpFieldNav.GetAttribute("MandatoryAlertMessageID", "") + "', '");
                    ValidationFunction.Append(UIType);
                    ValidationFunction.Append("',");
                    if (UIType == "DROPDOWNLIST")
                    {
                        // Only the first Value under NotExpectedValueList is read. A missing or
                        // empty value becomes the literal "none", so a dropdown's last argument is
                        // never an empty string.
                        notExpectedValueNavigator = xpFieldNav.SelectSingleNode("NotExpectedValueList/Value");
                        if (notExpectedValueNavigator != null)
                            notExpectedValue = notExpectedValueNavigator.Value;
                        if (notExpectedValue == null || notExpectedValue == "")
                            notExpectedValue = "none";
                        // The not-expected value lands inside a single-quoted JavaScript argument,
                        // so it is passed through EncodeSpecialCharactersForJS first. The alert
                        // message ID and UIType are appended as they stand.
                        ValidationFunction.Append("'"+ ALSpecialCharHandling.EncodeSpecialCharactersForJS(notExpectedValue) + "')");
                    }
                    else
                    {
                        ValidationFunction.Append("'')");//Send empty string as add'l parameter that is needed for dropdown list type
                    }

                    ValidatorInfo.Add(new Validator(FieldName, UIType, "ISMANDATORY", ControlIndex, ValidationFunction.ToString(), false));
                }
                //Validation that will be added in case of clicking the button
                if (ButtonClickMandatory != "" && IsMandatory != "YES")
                {
                    ValidationFunction.Append("Validate_Mandatory('$CONTROLID$', '" +
                           xpFieldNav.GetAttribute("MandatoryAlertMessageID", "") + "', '");
                    ValidationFunction.Append(UIType);
                    ValidationFunction.Append("',");
                    if (UIType == "DROPDOWNLIST")
                    {
                        notExpectedValueNavigator = xpFieldNav.SelectSingleNode("NotExpectedValueList/Value");
                        if (notExpectedValueNavigator != null)
                            notExpectedValue = notExpectedValueNavigator.Value;
                        if (notExpectedValue == null || notExpectedValue == "")
                            notExpectedValue = "none";
                        ValidationFunction.Append("'" + ALSpecialCharHandling.EncodeSpecialCharactersForJS(notExpectedValue) + "')");
                    }
                    else
                    {
                        ValidationFunction.Append("'')");//Send empty string as add'l parameter that is needed for dropdown list type
                    }

                    // The call text matches the always-mandatory form above. Only the final
                    // constructor argument differs: true here, false there.
                    ValidatorInfo.Add(new Validator(FieldName, UIType, "ISMANDATORY", ControlIndex, ValidationFunction.ToString(), true));
                }

                //Add validations specific to each datatype  
                XPathNavigator xpValidationNav;
                // DataType picks the extra checks. An empty or unlisted DataType falls to default,
                // which adds something only for SUBFORM.
                switch (DataType)
                {
                    case "NUMERIC":
                    case "INTEGER":
                        // This clears whatever the mandatory branches left in the builder before
                        // the numeric call is built.
                        ValidationFunction.Remove(0, ValidationFunction.Length);

                        //Do not pass digit grouping symbol as we to validate without symbol
                        ValidationFunction.Append("Validate_Numeric('$CONTROLID$', '" +
                            xpFieldNav.GetAttribute("NumericAlertMessageID", "") + "', '");
                        // Example: NumericAlertMessageID "N1", DigitGroupingSymbol "," and no
                        // AllowNegative attribute give Validate_Numeric('$CONTROLID$', 'N1', ',',
                        // $AL$EVENT$AL$, true).
                        ValidationFunction.Append(DigitGroupingSymbol);
                        ValidationFunction.Append("', $AL$EVENT$AL$");
                        // Only the text FALSE, in any case, disallows negatives. An absent, empty
                        // or other value passes true.
                        if (xpFieldNav.GetAttribute("AllowNegative", "").ToUpper() == "FALSE")
                        {
                            ValidationFunction.Append(", false)");
                        }
                        else
                        {
                            ValidationFunction.Append(", true)");
                        }

                        ValidatorInfo.Add(new Validator(FieldName, UIType, "ISNUMERIC", ControlIndex, ValidationFunction.ToString(), false));

                        // Only the first Validator child whose Type is exactly 'Length' is used. A
                        // field without one gets no LENGTH entry.
                        xpValidationNav = xpFieldNav.SelectSingleNode("Validators/Validator [@Type='Length']");
                        if (xpValidationNav != null)
                        {
                            ValidationFunction.Remove(0, ValidationFunction.Length);
                            // Example: LengthAlertMessageID "L1" and MaxLength "10" give
                            // FRM_UpdateCharacterCount(this, '$CONTROLID$', 'L1','10',
                            // 'CharactersRemaining_Shared'). MaxLength is passed as quoted text,
                            // and a missing attribute yields ''.
                            ValidationFunction.Append("FRM_UpdateCharacterCount(this, '$CONTROLID$', '" +
                                xpFieldNav.GetAttribute("LengthAlertMessageID", "") + "','");
                            ValidationFunction.Append(xpValidationNav.GetAttribute("MaxLength", ""));
                            ValidationFunction.Append("', 'CharactersRemaining_Shared')");

                            ValidatorInfo.Add(new Validator(FieldName, UIType, "LENGTH", ControlIndex, ValidationFunction.ToString(), false));
                        }

                        // The first 'Range' validator supplies the bounds.
                        xpValidationNav = xpFieldNav.SelectSingleNode("Validators/Validator [@Type='Range']");
                        if (xpValidationNav != null)
                        {
                            ValidationFunction.Remove(0, ValidationFunction.Length);
                            // Example: RangeAlertMessageID "R1", grouping symbol ",", MinValue "1"
                            // and MaxValue "100" give
                            // Validate_Range('$CONTROLID$','R1',',','1','100'). The bounds are
                            // copied as text without any check, and an absent bound becomes ''.
                            ValidationFunction.Append("Validate_Range('$CONTROLID$','" +
                                xpFieldNav.GetAttribute("RangeAlertMessageID", "") + "','");
                            ValidationFunction.Append(DigitGroupingSymbol);
                            ValidationFunction.Append("','");
                            ValidationFunction.Append(xpValidationNav.GetAttribute("MinValue", ""));
                            ValidationFunction.Append("','");
                            ValidationFunction.Append(xpValidationNav.GetAttribute("MaxValue", ""));
                            ValidationFunction.Append("')");

                            ValidatorInfo.Add(new Validator(FieldName, UIType, "RANGE", ControlIndex, ValidationFunction.ToString(), false));
                        }
                        break;

                    // FLOAT passes both the decimal and the grouping symbol, plus the number of
                    // digits allowed after the decimal point.
                    case "FLOAT":
                        ValidationFunction.Remove(0, ValidationFunction.Length);

                        //Pass the decimal symbol only. We still need to validate the correct symbols were user - cannot put a float
                        //in an integer field
                        ValidationFunction.Append("Validate_Float('$CONTROLID$', '" +
                            xpFieldNav.GetAttribute("FloatAlertMessageID", "") + "','");
                        ValidationFunction.Append(DecimalSymbol);
                        ValidationFunction.Append("','");
                        ValidationFunction.Append(DigitGroupingSymbol);
                        ValidationFunction.Append("',");
                        // Decimal digits are taken in this order: the field's DigitsAfterDecimal,
                        // then OrgFormatsObj.ColumnFloatDecimalDigits, then 2 when OrgFormatsObj
                        // is null.
                        if (!String.IsNullOrEmpty(xpFieldNav.GetAttribute("DigitsAfterDecimal", "")))
                            ValidationFunction.Append(xpFieldNav.GetAttribute("DigitsAfterDecimal", ""));
                        else
                        {
                            if (OrgFormatsObj != null)
                            {

                                ValidationFunction.Append(OrgFormatsObj.ColumnFloatDecimalDigits);
                            }
                            else
                                ValidationFunction.Append("2");

                        }
                        //to validate based on event
                        ValidationFunction.Append(", $AL$EVENT$AL$ ");
                        if (xpFieldNav.GetAttribute("AllowNegative", "").ToUpper() == "FALSE")
                        {
                            ValidationFunction.Append(", false)");
                        }
                        else
                        {
                            ValidationFunction.Append(", true)");
                        }
                        // The optional LENGTH and RANGE entries that follow are built the same way
                        // as in the NUMERIC case.
                        ValidatorInfo.Add(new Validator(FieldName, UIType, "ISFLOAT", ControlIndex, ValidationFunction.ToString(), false));

                        xpValidationNav = xpFieldNav.SelectSingleNode("Validators/Validator [@Type='Length']");
                        if (xpValidationNav != null)
                        {
                            ValidationFunction.Remove(0, ValidationFunction.Length);
                            ValidationFunction.Append("FRM_UpdateCharacterCount(this, '$CONTROLID$','" +
                                xpFieldNav.GetAttribute("LengthAlertMessageID", "") + "','");
                            ValidationFunction.Append(xpValidationNav.GetAttribute("MaxLength", ""));
                            ValidationFunction.Append("', 'CharactersRemaining_Shared')");

                            ValidatorInfo.Add(new Validator(FieldName, UIType, "LENGTH", ControlIndex, ValidationFunction.ToString(), false));
                        }

                        xpValidationNav = xpFieldNav.SelectSingleNode("Validators/Validator [@Type='Range']");
                        if (xpValidationNav != null)
                        {
                            ValidationFunction.Remove(0, ValidationFunction.Length);
                            ValidationFunction.Append("Validate_Range('$CONTROLID$','" +
                                xpFieldNav.GetAttribute("RangeAlertMessageID", "") + "','");
                            ValidationFunction.Append(DigitGroupingSymbol);
                            ValidationFunction.Append("','");
                            ValidationFunction.Append(xpValidationNav.GetAttribute("MinValue", ""));
                            ValidationFunction.Append("','");
                            ValidationFunction.Append(xpValidationNav.GetAttribute("MaxValue", ""));
                            ValidationFunction.Append("')");

                            ValidatorInfo.Add(new Validator(FieldName, UIType, "RANGE", ControlIndex, ValidationFunction.ToString(), false));
                        }
                        break;

                    // Alphabetic and alphanumeric checks pass only the alert message ID, e.g.
                    // Validate_Alphabetic('$CONTROLID$', 'A1'). A LENGTH entry is added only when
                    // a Length validator exists.
                    case "ALPHABETIC":
                        ValidationFunction.Remove(0, ValidationFunction.Length);
                        ValidationFunction.Append("Validate_Alphabetic('$CONTROLID$', '" +
                            xpFieldNav.GetAttribute("AlphabeticAlertMessageID", "") + "')");
                        ValidatorInfo.Add(new Validator(FieldName, UIType, "ISALPHABETIC", ControlIndex, ValidationFunction.ToString(), false));

                        xpValidationNav = xpFieldNav.SelectSingleNode("Validators/Validator [@Type='Length']");
                        if (xpValidationNav != null)
                        {
                            //Currently Validation message isn't used here because javascript isn't validating but
                            //just cutting off text after max length of 256 letters
                            ValidationFunction.Remove(0, ValidationFunction.Length);
                            ValidationFunction.Append("FRM_UpdateCharacterCount(this, '$CONTROLID$','" +
                                xpFieldNav.GetAttribute("LengthAlertMessageID", "") + "','");
                            ValidationFunction.Append(xpValidationNav.GetAttribute("MaxLength", ""));
                            ValidationFunction.Append("', 'CharactersRemaining_Shared')");

                            ValidatorInfo.Add(new Validator(FieldName, UIType, "LENGTH", ControlIndex, ValidationFunction.ToString(), false));
                        }
                        break;

                    // Built like the ALPHABETIC case, with Validate_AlphaNumeric and
                    // AlphaNumericAlertMessageID.
                    case "ALPHANUMERIC":
                        ValidationFunction.Remove(0, ValidationFunction.Length);
                        ValidationFunction.Append("Validate_AlphaNumeric('$CONTROLID$', '" +
                            xpFieldNav.GetAttribute("AlphaNumericAlertMessageID", "") + "')");
                        ValidatorInfo.Add(new Validator(FieldName, UIType, "ISALPHANUMERIC", ControlIndex, ValidationFunction.ToString(), false));

                        xpValidationNav = xpFieldNav.SelectSingleNode("Validators/Validator [@Type='Length']");
                        if (xpValidationNav != null)
                        {
                            //Currently Validation message isn't used here because javascript isn't validating but
                            //just cutting off text after max length of 256 letters
                            ValidationFunction.Remove(0, ValidationFunction.Length);
                            ValidationFunction.Append("FRM_UpdateCharacterCount(this, '$CONTROLID$','" +
                                xpFieldNav.GetAttribute("LengthAlertMessageID", "") + "','");
                            ValidationFunction.Append(xpValidationNav.GetAttribute("MaxLength", ""));
                            ValidationFunction.Append("', 'CharactersRemaining_Shared')");

                            ValidatorInfo.Add(new Validator(FieldName, UIType, "LENGTH", ControlIndex, ValidationFunction.ToString(), false));
                        }
                        break;

                    // TEXT and STRING get no type check, only the optional Length and Email
                    // validators. A text field with neither adds nothing beyond its mandatory
                    // entry.
                    case "TEXT":
                    case "STRING":
                        xpValidationNav = xpFieldNav.SelectSingleNode("Validators/Validator [@Type='Length']");
                        if (xpValidationNav != null)
                        {
                            ValidationFunction.Remove(0, ValidationFunction.Length);
                            ValidationFunction.Append("FRM_UpdateCharacterCount(this, '$CONTROLID$','" +
                                xpFieldNav.GetAttribute("LengthAlertMessageID", "") + "','");
                            ValidationFunction.Append(xpValidationNav.GetAttribute("MaxLength", ""));
                            ValidationFunction.Append("', 'CharactersRemaining_Shared')");

                            ValidatorInfo.Add(new Validator(FieldName, UIType, "LENGTH", ControlIndex, ValidationFunction.ToString(), false));
                        }

                        xpValidationNav = xpFieldNav.SelectSingleNode("Validators/Validator [@Type='Email']");
                        if (xpValidationNav != null)
                        {
                            ValidationFunction.Remove(0, ValidationFunction.Length);
                            // Example: EmailAlertMessageID "E1" gives
                            // Validate_EmailAddress('$CONTROLID$','E1').
                            ValidationFunction.Append("Validate_EmailAddress('$CONTROLID$','" +
                                xpFieldNav.GetAttribute("EmailAlertMessageID", "") + "')");
                            ValidatorInfo.Add(new Validator(FieldName, UIType, "EMAIL", ControlIndex, ValidationFunction.ToString(), false));
                        }
                        break;

                    // Only a RANGECALENDAR adds a DATERANGE entry here. Other DATETIME UI types
                    // get no datatype-specific check.
                    case "DATETIME":
                        //We need to do an extra validation step for rangecalendars - validate whether from and to dates are correct
                        if (UIType == "RANGECALENDAR")
                        {
                            ValidationFunction.Remove(0, ValidationFunction.Length);
                            ValidationFunction.Append("Validate_RangeCalendar_DateRange('$CONTROLID$')");
                            ValidatorInfo.Add(new Validator(FieldName, UIType, "DATERANGE", ControlIndex, ValidationFunction.ToString(), false));
                        }
                        break;

                    // CURRENCY passes no event token and no negative flag. Its decimal digits come
                    // only from OrgFormatsObj.ColumnCurrencyDecimalDigits and are quoted, unlike
                    // FLOAT's digit count.
                    case "CURRENCY":
                        ValidationFunction.Remove(0, ValidationFunction.Length);

                        //Pass the decimal symbol only. We still need to validate the correct symbols were user - cannot put a float
                        //in an integer field
                        
                        
                        ValidationFunction.Append("Validate_Currency('$CONTROLID$', '" +
                            xpFieldNav.GetAttribute("CurrencyAlertMessageID", "") + "','");
                        ValidationFunction.Append(DecimalSymbol);
                        ValidationFunction.Append("','");
                        ValidationFunction.Append(DigitGroupingSymbol);
                        ValidationFunction.Append("','"+OrgFormatsObj.ColumnCurrencyDecimalDigits+ "')");
                        ValidatorInfo.Add(new Validator(FieldName, UIType, "ISCURRENCY", ControlIndex, ValidationFunction.ToString(), false));

                        xpValidationNav = xpFieldNav.SelectSingleNode("Validators/Validator [@Type='Length']");
                        if (xpValidationNav != null)
                        {
                            ValidationFunction.Remove(0, ValidationFunction.Length);
                            ValidationFunction.Append("FRM_UpdateCharacterCount(this, '$CONTROLID$','" +
                                xpFieldNav.GetAttribute("LengthAlertMessageID", "") + "','");
                            ValidationFunction.Append(xpValidationNav.GetAttribute("MaxLength", ""));
                            ValidationFunction.Append("', 'CharactersRemaining_Shared')");

                            ValidatorInfo.Add(new Validator(FieldName, UIType, "LENGTH", ControlIndex, ValidationFunction.ToString(), false));
                        }

                        xpValidationNav = xpFieldNav.SelectSingleNode("Validators/Validator [@Type='Range']");
                        if (xpValidationNav != null)
                        {
                            ValidationFunction.Remove(0, ValidationFunction.Length);
                            ValidationFunction.Append("Validate_Range('$CONTROLID$','" +
                                xpFieldNav.GetAttribute("RangeAlertMessageID", "") + "','");
                            ValidationFunction.Append(DigitGroupingSymbol);
                            ValidationFunction.Append("','");
                            ValidationFunction.Append(xpValidationNav.GetAttribute("MinValue", ""));
                            ValidationFunction.Append("','");
                            ValidationFunction.Append(xpValidationNav.GetAttribute("MaxValue", ""));
                            ValidationFunction.Append("')");

                            ValidatorInfo.Add(new Validator(FieldName, UIType, "RANGE", ControlIndex, ValidationFunction.ToString(), false));
                        }

                        break;

                    default:
                        // A sub-form field calls the sub-form's own ValidateForm_<ID>(), the name
                        // GenerateValidationFunction emits for a Form. SubFormList is indexed by
                        // ControlIndex, so the entry at that index must be a Form. Example: a
                        // sub-form with ID "Child" gives ValidateForm_Child().
                        if (UIType == "SUBFORM")
                        {
                            ValidationFunction.Remove(0, ValidationFunction.Length);
                            ValidationFunction.Append("ValidateForm_" + ((Form)SubFormList[ControlIndex]).ID + "()");
                            ValidatorInfo.Add(new Validator(FieldName, UIType, "FORM", ControlIndex, ValidationFunction.ToString(), false));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// For each DependantField named under this field, finds that field in the full
        /// configuration XML and skips it when its section's ConditionalFieldInfo marks it HIDDEN.
        /// It then collects the field's formula and DependsOnField rules. When at least one
        /// dependant field survives, one CalendarDependencies entry is added and the method returns
        /// true. Otherwise nothing is added and it returns false.
        /// </summary>
        private bool AddCalendarDependencyInfo(XPathNavigator xpFieldnav, int ControlIndex)
        {
            XPathDocument xpDocument = null;
            XPathNavigator xpNavOfConfigXML = null;
            XPathNavigator xpFieldnavOfConfigXML = null;
            List<CalendarDependantField> ListOfCalDependantFields = null;
            List<DependsOnFields> ListOfDependsOnFields = null;
            string ControlToUpdate = null;
            string ControlToUpdateType = null;
            string ControlOperation = null;
            string ControlDisplayType = null;
            string ControlDisabled = null;
            string DependantFieldType = null;
            string CalendarUpdationFormula = null;
            string CalendarUpdationDateOperation = null;
            string CalendarUpdationDateDay = null;
            string CalendarUpdationDateMonth = null;
            string CalendarUpdationDateYear = null;
            string DependsOnFieldName = null;
            bool IsValidDependantFields = false;
            string CalendarConsiderNonWorkingDays = null;
            int ConditionCounter;
            XPathNavigator xpToiplaceholder = null;
            string SectionOrder = null;
            string SectionFieldName = null;
            string CalenderUpdationFieldName = null;

            // The configuration is parsed anew on every call. For a path, the segment
            // \$ALTENANTNAME$\ becomes the tenant folder, e.g. C:\cfg\$ALTENANTNAME$\f.xml with
            // TenantName "TenantA" becomes C:\cfg\TenantA\f.xml. Otherwise ConfigurationXML is
            // read as the XML text itself.
            if (ConfigurationXMLType == InputType.XMLPath)
                xpDocument = new XPathDocument(ConfigurationXML.Replace("\\$ALTENANTNAME$\\", "\\" + TenantName + "\\"));
            else
                xpDocument = new XPathDocument(new StringReader(ConfigurationXML));

            xpNavOfConfigXML = xpDocument.CreateNavigator();
            // Name and UIType keep their original case, while DisplayType and Disabled are
            // uppercased for the mapping below.
            ControlToUpdate = xpFieldnav.GetAttribute("Name", "") ;
            ControlToUpdateType = xpFieldnav.GetAttribute("UIType", "") ;
            ControlDisplayType = xpFieldnav.GetAttribute("DisplayType", "").ToUpper();
            ControlDisabled = xpFieldnav.GetAttribute("Disabled", "").ToUpper();

            // A missing DisplayType counts as EDIT and a missing Disabled counts as NO, so a field
            // with neither attribute maps to "Edit".
            if (string.IsNullOrEmpty(ControlDisplayType))
                ControlDisplayType = "EDIT";
            if (string.IsNullOrEmpty(ControlDisabled))
                ControlDisabled = "NO";

            // EDIT with NO gives Edit, and EDIT with YES gives Disabled. Anything else gives
            // Readonly, whether READONLY or EDIT with some other Disabled value such as "TRUE".
            if (ControlDisplayType == "EDIT" && ControlDisabled == "NO")
                ControlOperation = "Edit";
            else if (ControlDisplayType == "EDIT" && ControlDisabled == "YES")
                ControlOperation = "Disabled";
            else
                ControlOperation = "Readonly";

            ListOfCalDependantFields = new List<CalendarDependantField>();
            foreach (XPathNavigator xpCalNavigator in xpFieldnav.Select("DependantFields/DependantField"))
            {
                CalenderUpdationFieldName = xpCalNavigator.GetAttribute("FieldName", "");
                // Each dependant field gets its own list of DependsOnFields rules.
                ListOfDependsOnFields = new List<DependsOnFields>();

                // A dependant field counts as valid until the hidden check below finds it hidden.
                IsValidDependantFields = true;

                //Added to check the successor field is hidden (Visible=false)
                xpToiplaceholder = xpNavOfConfigXML.SelectSingleNode("Form/Section[Column/Field[@Name='" + CalenderUpdationFieldName + "']]");

                //Check if field is hidden in section and itself is visible
                xpFieldnavOfConfigXML = xpNavOfConfigXML.SelectSingleNode("Form/Section/Column/Field[@Name='" + CalenderUpdationFieldName + "']");
                // The section's Order attribute is used as a 1-based index into ListOfSections, so
                // Order "2" reads ListOfSections[1]. A ConditionalFieldInfo entry with the same
                // field name and FieldMode HIDDEN, in any case, drops this dependant field.
                if (xpToiplaceholder != null)
                {
                    SectionOrder = xpToiplaceholder.GetAttribute("Order", "");
                    SectionFieldName = xpFieldnavOfConfigXML.GetAttribute("Name", "");
                    for (ConditionCounter = 0; ConditionCounter < ListOfSections[Convert.ToInt32(SectionOrder) - 1].ConditionalFieldInfo.Count; ConditionCounter++)
                    {
                        if ((ListOfSections[Convert.ToInt32(SectionOrder) - 1].ConditionalFieldInfo[ConditionCounter].FieldName == SectionFieldName) &&
                           (ListOfSections[Convert.ToInt32(SectionOrder) - 1].ConditionalFieldInfo[ConditionCounter].FieldMode.ToUpper() == "HIDDEN"))
                        {
                            IsValidDependantFields = false;
                            break;
                        }
                    }
                }

                if (IsValidDependantFields == true)
                {
                    // A dependant name that matches no Field in the configuration is skipped
                    // without adding anything.
                    if (xpFieldnavOfConfigXML != null)
                    {
                        DependantFieldType = xpFieldnavOfConfigXML.GetAttribute("UIType", "");
                        // The Formula comes from the DependsOnFields element itself.
                        // ConsiderNonWorkingDays defaults to "No" when absent or empty.
                        CalendarUpdationFormula = xpFieldnavOfConfigXML.SelectSingleNode("DependsOnFields").GetAttribute("Formula", "");
                        CalendarConsiderNonWorkingDays = xpFieldnavOfConfigXML.GetAttribute("ConsiderNonWorkingDays", "");
                        if (string.IsNullOrEmpty(CalendarConsiderNonWorkingDays))
                        {
                            CalendarConsiderNonWorkingDays = "No";
                        }

                        // Each DependsOnField element becomes one rule holding its FieldName,
                        // Operation, Day, Month and Year as raw strings. With no such elements,
                        // the list stays empty but the dependant field is still added.
                        foreach (XPathNavigator xpDependsOnFields in xpFieldnavOfConfigXML.Select("DependsOnFields/DependsOnField"))
                        {
                            CalendarUpdationDateOperation = xpDependsOnFields.GetAttribute("Operation", "");
                            CalendarUpdationDateDay = xpDependsOnFields.GetAttribute("Day", "");
                            CalendarUpdationDateMonth = xpDependsOnFields.GetAttribute("Month", "");
                            CalendarUpdationDateYear = xpDependsOnFields.GetAttribute("Year", "");
                            DependsOnFieldName = xpDependsOnFields.GetAttribute("FieldName", "");

                            ListOfDependsOnFields.Add(new DependsOnFields(DependsOnFieldName, CalendarUpdationDateOperation, CalendarUpdationDateDay, CalendarUpdationDateMonth, CalendarUpdationDateYear));
                        }

                        ListOfCalDependantFields.Add(new CalendarDependantField(CalenderUpdationFieldName, DependantFieldType, CalendarUpdationFormula, CalendarConsiderNonWorkingDays, ListOfDependsOnFields));
                    }
                }
               
            }

            // The controlling field is recorded only when at least one dependant field was
            // collected.
            if (ListOfCalDependantFields.Count > 0)
            {
                CalendarDependencyInfo.Add(new CalendarDependencies
                                                (ControlToUpdate, ControlToUpdateType,
                                                ControlOperation, ListOfCalDependantFields));
                return true;
            }

            return false;
        }

        //Add Custom Validators to Form

        /// <summary>
        /// Adds a validatordescription to the Form calling it.
        /// </summary>
        /// <param name="FieldName">FieldName on which the event of the control occurs</param>
        /// <param name="EventName">Event of the control on which Javascript Function would be called</param>
        /// <param name="JSFunction">Javascript Function to be executed</param>
        /// <param name="ValidateOnButtonClick">True would evaluate the function only on button click</param>
        public void AddCustomValidator(string FieldName, string EventName, string JSFunction, bool ValidateOnButtonClick)
        {
            // The list is created on first need when null. Each call appends an entry, with no
            // check for duplicate field or event names.
            if (CustomValidatorInfo == null)
                CustomValidatorInfo = new List<CustomValidator>();
            CustomValidatorInfo.Add(new CustomValidator(FieldName, EventName, JSFunction, ValidateOnButtonClick));
        }

        //Validation of Float field fails
        //Function generates the code in Client Side for the entire form validation
        string GenerateValidationFunction()
        {
            // Emits one JavaScript function ValidateForm_<ID>() that starts with NoError = true
            // and CustomValidatorNoError = true. Snippets appended by AddValidator follow, and the
            // function returns true, or otherwise alerts, focuses and returns false. Example: ID
            // "Form1" starts the text as "function ValidateForm_Form1(){var NoError = true;...".
            StringBuilder stbValidationFunction = new StringBuilder();

            stbValidationFunction.Append("function ValidateForm_");
            stbValidationFunction.Append(this.ID);
            // Besides building the text, this stores the function name in
            // ValidateFunctionPostBack, so calling this method has that side effect.
            ValidateFunctionPostBack = "ValidateForm_" + this.ID.ToString();
            stbValidationFunction.Append("()");
            stbValidationFunction.Append("{");
            stbValidationFunction.Append("var NoError = true;");
            stbValidationFunction.Append("var CustomValidatorNoError = true;");

            //During executing some operation in response application is throwing an error" ,Field value need to be clear when click on other operation
            stbValidationFunction.Append("document.getElementById('IsButtonSubmitClick_" + this.ID + "').value = 'YES';");
            // With no CurrentFilterValue, the global focus target is cleared before any field
            // check runs, so a control id left from an earlier run is not reused.
            if (String.IsNullOrEmpty(CurrentFilterValue))
                stbValidationFunction.Append(" GlobalVariableControlIDFormValidation=null;");
            // Each FieldInfo entry, in list order, passes its name, UI type and index to
            // AddValidator, which appends into the same builder by reference.
            for (int i = 0; i < FieldInfo.Count; i++)
            {
                AddValidator(FieldInfo[i].FieldName, FieldInfo[i].UIType, FieldInfo[i].Index, ref stbValidationFunction, false);
            }

            // Only synchronous upload components with ShowDescription set get their description
            // function call placed inside the validation body.
            for (int k = 0; k < ALFileUploadComponent.Count; k++)
            {
                if (ALFileUploadComponent[k].ShowDescription)
                {
                    if (ALFileUploadComponent[k].FileUploadType == FileUploadComponent.FileUploadTypes.SYNCHRONOUS)
                        AddUpdateDescription(stbValidationFunction, ALFileUploadComponent[k]);
                }
            }



            // When every check left NoError true, the function returns true. Otherwise the else
            // block below runs and always ends in return false.
            stbValidationFunction.Append("if (NoError)  return true; else {");
            // When CurrentFilterValue is set, no alert or focus code is emitted, and a failed
            // validation just returns false.
            if (String.IsNullOrEmpty(CurrentFilterValue))
            {
                //Date field is empty but not validated
                stbValidationFunction.Append("if(document.getElementById('ShowAlert_" + this.ID + "').value == 'YES' && CustomValidatorNoError == true)");
                stbValidationFunction.Append("ShowAlert('Alert_Frm_ValidationMsg');");
                stbValidationFunction.Append("document.getElementById('ShowAlert_" + this.ID + "').value = 'YES';");//Always make this value YES for valid controls
                // Focus moves only when the global holds a real control id, not null, not empty
                // and not the marker 'NoControlIDToFocus'. The global is then cleared.
                stbValidationFunction.Append("if (GlobalVariableControlIDFormValidation != 'NoControlIDToFocus' && GlobalVariableControlIDFormValidation!=null && GlobalVariableControlIDFormValidation!='') { "); //Calendar does not handle focus so we need the id of the control
                stbValidationFunction.Append("var ControlIDToFocus = document.getElementById(GlobalVariableControlIDFormValidation); ");
                stbValidationFunction.Append(" ControlIDToFocus.focus(); GlobalVariableControlIDFormValidation=null;}");
            }
            // The first brace closes the else block and the second closes ValidateForm_<ID>.
            stbValidationFunction.Append(" return false;} }");

            // HandleSubmit_<ID>(ControlID) runs the validation and posts back through __doPostBack
            // with ControlID only when it returns true. Otherwise it returns without posting back.
            if (HandleSubmit)
            {
                stbValidationFunction.Append("function HandleSubmit_");
                stbValidationFunction.Append(this.ID);
                stbValidationFunction.Append("(ControlID)");
                stbValidationFunction.Append("{");
                stbValidationFunction.Append("if(ValidateForm_" + this.ID + "())");
                stbValidationFunction.Append("{");
                stbValidationFunction.Append("__doPostBack(ControlID,'');");
                stbValidationFunction.Append("}");
                stbValidationFunction.Append("else");
                stbValidationFunction.Append("{ return;}");
                stbValidationFunction.Append("}");
            }
            return stbValidationFunction.ToString();
        }

        #endregion

        /// <summary>
        /// Finds the field by exact, case-sensitive name and reparses DefaultValue for edit boxes
        /// with a numeric or float data type. It returns null when FieldInfo is null, and
        /// DefaultValue unchanged when no field matches.
        /// </summary>
        public string GetFormattedValue(string InputFieldName, string DefaultValue)
        {
            int i = 0;
            string FormattedValue = String.Empty;
            string FieldType = null;
            string FieldDataType = null;
            CultureInfo cInfo = null;
            object NumericValue = null;


            if (FieldInfo == null)
                return null;

            // This is a linear scan, so when two fields share a name the first one wins.
            while (i < FieldInfo.Count)
            {
                if (FieldInfo[i].FieldName == InputFieldName)
                    break;
                i++;
            }

            if (i < FieldInfo.Count)
            {

                FieldType = FieldInfo[i].UIType;
                int FieldStartAt = FieldInfo[i].Index;
                FieldDataType = FieldInfo[i].DataType;
                // A null DataType becomes "", which falls to the default case and returns
                // DefaultValue unchanged.
                if (FieldDataType == null)
                    FieldDataType = "";

                // UIType is compared without uppercasing, so only the exact text "EDITBOX" gets
                // numeric handling.
                switch (FieldType)
                {
                    case "EDITBOX":
                        switch (FieldDataType)
                        {
                            case "NUMERIC" :
                            case "INTEGER" :
                                // An empty or null DefaultValue skips parsing, so the method
                                // returns String.Empty rather than DefaultValue.
                                if (!String.IsNullOrEmpty(DefaultValue))
                                {
                                    cInfo = new CultureInfo(CultureInformation);
                                    // Convert.ChangeType to long parses with integer rules under
                                    // the CultureInformation culture. "1234" gives "1234", while
                                    // text with group separators or a decimal point such as
                                    // "1,234" throws FormatException.
                                    NumericValue = Convert.ChangeType(DefaultValue, typeof(long), cInfo);
                                    FormattedValue = NumericValue.ToString();
                                }
                                break;
                            case "FLOAT" :
                                if (!String.IsNullOrEmpty(DefaultValue))
                                {
                                    cInfo = new CultureInfo(CultureInformation);
                                    // The field's own formats win, and OrgFormatsObj is the
                                    // fallback. ColumnFloatDecimalDigits goes through Int32.Parse,
                                    // so it must be integer text.
                                    if (FieldInfo[i].FormatsObj != null)
                                    {
                                        cInfo.NumberFormat.NumberDecimalDigits = Int32.Parse(FieldInfo[i].FormatsObj.ColumnFloatDecimalDigits);
                                        cInfo.NumberFormat.NumberDecimalSeparator = FieldInfo[i].FormatsObj.ColumnFloatDecimalSeparator;
                                        cInfo.NumberFormat.NumberGroupSeparator = FieldInfo[i].FormatsObj.ColumnFloatGroupSeparator;
                                    }
                                    else
                                    {

                                        cInfo.NumberFormat.NumberDecimalDigits = Int32.Parse(OrgFormatsObj.ColumnFloatDecimalDigits);
                                        cInfo.NumberFormat.NumberDecimalSeparator = OrgFormatsObj.ColumnFloatDecimalSeparator;
                                        cInfo.NumberFormat.NumberGroupSeparator = OrgFormatsObj.ColumnFloatGroupSeparator;

                                    }
                                    // Parsing to decimal accepts the configured separators. With
                                    // decimal "," and group ".", "1.234,50" becomes 1234.50.
                                    // ToString() without a provider then formats with the current
                                    // thread culture, not cInfo.
                                    NumericValue = Convert.ChangeType(DefaultValue, typeof(decimal), cInfo);
                                    FormattedValue = NumericValue.ToString();
                                }
                                break;
                            default:
                                FormattedValue = DefaultValue;
                                break;
                        }
                        break;

                    //When adding other fields in the future 
                    //only add to this switch statement
                    default:
                        FormattedValue = DefaultValue;
                        break;
                }

                return FormattedValue;
            }

            // An unknown field name returns the input unchanged.
            return DefaultValue;
        }

        private void AddUpdateDescription(StringBuilder sbValidationFunction, FileUploadComponent fileUploadComponent)
        {
            // Adds a call to the component's JavascriptFunctionName into the validation body. For
            // example, "UpdateDesc" adds "UpdateDesc();".
            sbValidationFunction.Append(fileUploadComponent.JavascriptFunctionName + "();");

        }
    }
}

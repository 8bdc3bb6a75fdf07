/*
 * Works out an effective display mode of EDIT, READONLY or HIDDEN for every configured form field,
 * and supports the client script and page pieces that depend on it. PopulateFieldInfoClass walks a
 * section's columns and fields in numeric Order. It combines the section mode, the result of
 * ValidateCondition (CONDITIONALDISPLAY checked against input field values), the result of
 * GetDisplayMode (RULEBASEDDISPLAY checked against AccessRule) and the FieldVisible attributes,
 * and produces one ConditionalFieldInfo per field. ValidateCondition reads
 * lst_ConditionalSectionInfo and the list still being built, so a condition can only use the value
 * of a field that is already recorded and is visible or hidden only by FieldVisible.
 * UpdateClientIDs then adds client IDs and data types to the stored entries and writes
 * lst_ConditionalSectionInfo to an XML file. The remaining helpers copy request parameters into
 * the control, append a change-history link, and read a MaxSelectionCount from a condition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Security.Cryptography;

using Welbeza.Solutions;
using Welbeza.CustomControls.HelperClasses;
using Welbeza.CustomControls; 

namespace Welbeza.CustomControls
{ 
    public partial class Form : SquareBlankSection
    {
        #region Helper Methods for security policy APIs
        ///<summary>This function is used to populate the fieldinfo class collection for each field entry in the config file.
        ///By default all fields are populated as Display mode. Only those fields that are validated successfully in the 
        ///conditional display condition validation will be changed to lostest display mode based on the logic and order 
        ///specified in the configuration file </summary>
        /// <param name="xpNav_Section">Configuration input XPath navigator type</param> 
        /// <param name="SectionMode">Parent mode which decides default mode of each fields and sections</param> 
        /// <param name="xpNav_InputFieldList">Input data xml xpath navigator type when obtained form input xml. Used in MAM, And WO input xml
        /// when needs to be applied as conditional display mode instead of default display mode.Also this navigator used when preset fields are provided
        /// i.e when data exists in form and we should prepopulate it with existing data</param> 
        ///<returns>A populated list of FieldInfo class with conditional display data info</returns>
        private List<ConditionalFieldInfo> PopulateFieldInfoClass(XPathNavigator xpNav_Section, string SectionMode, XPathNavigator xpNav_InputFieldList, ref bool IsCondDisplayPresent)
        {
            // Gets one entry per Field element in the section, hidden fields included, in
            // column-then-field Order. ValidateCondition receives this same list while it is still
            // growing.
            List<ConditionalFieldInfo> lst_ConditionalFieldInfo = null;

            string str_Name = null;
            string str_Value = null;
            string str_DisplayMode = null;
            string str_Mode = null;
            string str_RuleType = null;
            // Records why a field ended up hidden: "PARENT", "CONDITION", "RULE" or
            // "FIELDVISIBLE". ValidateCondition reads it back, and only a field hidden for
            // "FIELDVISIBLE" may still feed another field's condition.
            string str_HiddenDueTo = null;

            // These flags are declared once for the whole method and reset at the top of each
            // field iteration, so one field's result never carries into the next.
            Boolean bln_IsConditionSatisfied = false; Boolean bln_IsConditionAwareField = false;
            XPathNavigator xpNav_InputField = null; Boolean bln_HideField = false;

            lst_ConditionalFieldInfo = new List<ConditionalFieldInfo>();

            // The sort uses XmlDataType.Number, so Order "10" comes after "9" rather than before
            // it as text ordering would place it. The order matters because a condition can only
            // use fields already added to lst_ConditionalFieldInfo.
            XPathExpression xPathExpress = XPathExpression.Compile("Column");
            xPathExpress.AddSort("@Order", XmlSortOrder.Ascending,
              XmlCaseOrder.None, ALCommon.GetCurrentCulture(),
              XmlDataType.Number);

            // Fields inside each column are sorted numerically by their own Order in the same way.
            // The full processing order is column Order first, then field Order within that
            // column.
            XPathExpression xpathChildexpr = XPathExpression.Compile("Field");
            xpathChildexpr.AddSort("@Order", XmlSortOrder.Ascending,
              XmlCaseOrder.None, ALCommon.GetCurrentCulture(),
              XmlDataType.Number);
            // Selects Column children relative to the section navigator only, so columns of other
            // sections are never visited here.
            XPathNodeIterator xpni_Identifier = xpNav_Section.Select(xPathExpress);
            string _uiType = null;
            while (xpni_Identifier.MoveNext())
            {
                // Each Field yields exactly one Add at the end of this body, whatever mode it ends
                // up in.
                foreach (XPathNavigator xpNav_Field in xpni_Identifier.Current.Select(xpathChildexpr))
                {
                    // These resets are needed because the variables outlive the iteration.
                    // str_Mode is not reset, but both branches of the IsConditionalDisplay test
                    // below assign it before it is read.
                    bln_IsConditionSatisfied = false;
                    bln_HideField = false;
                    bln_IsConditionAwareField = false;
                    str_HiddenDueTo = "";
                    str_Value = "";
                    // The name is spliced into XPath predicates directly inside single quotes
                    // below. The lookup is by exact, case-sensitive name match on the input Field
                    // elements.
                    str_Name = xpNav_Field.GetAttribute("Name", "");
                    // Gives null when the input data holds no Field with this name. The same
                    // lookup is repeated before the visibility check, and that second result is
                    // what the value collection further down uses.
                    xpNav_InputField = xpNav_InputFieldList.SelectSingleNode("Field [@Name='" + str_Name + "']");
                    // Gives an empty string when the attribute is absent. The value is only used
                    // to detect FILEBINDER and FILEBROWSER fields for the binder list.
                    _uiType = xpNav_Field.GetAttribute("UIType", string.Empty);
                    
                    // Conditions are evaluated only when IsConditionalDisplay is "YES" in any
                    // letter case and at least one CONDITIONALDISPLAY/CONDITION child exists.
                    // Otherwise the field simply inherits the section mode.
                    if (xpNav_Field.GetAttribute("IsConditionalDisplay", "").ToUpper() == "YES" && xpNav_Field.SelectSingleNode("CONDITIONALDISPLAY/CONDITION") != null)
                    {
                        // The ref flag is only ever set to true here, never back to false, so
                        // across several calls it reports whether any field anywhere had
                        // conditional display.
                        IsCondDisplayPresent = true;

                        // A HIDDEN section short-circuits condition evaluation: the field is
                        // hidden because of its parent, and ValidateCondition is never called.
                        if (string.Compare(SectionMode, "HIDDEN", true) == 0)
                        {
                            str_Mode = SectionMode;
                            str_HiddenDueTo = "PARENT";
                        }
                        else
                        {
                            // Passing the list that is still being built lets a condition refer to
                            // fields that come earlier in this section's Order. ValidateCondition
                            // sets both str_Mode and bln_IsConditionSatisfied.
                            ValidateCondition
                            (
                                ref str_Mode, ref bln_IsConditionSatisfied, SectionMode,
                                xpNav_Field, xpNav_InputFieldList,
                                lst_ConditionalFieldInfo
                            );

                            // Marks a field hidden by its condition result, so ValidateCondition
                            // will later refuse to use this field's value in other fields'
                            // conditions.
                            if (string.Compare(str_Mode, "HIDDEN", true) == 0)
                            {
                                str_HiddenDueTo = "CONDITION";
                            }
                        }
                    }
                    else
                    {
                        // A field without conditional display counts as satisfied and starts from
                        // the section mode. A hidden section still marks the reason as PARENT.
                        bln_IsConditionSatisfied = true;
                        str_Mode = SectionMode;
                        if (string.Compare(SectionMode, "HIDDEN", true) == 0)
                        {
                            str_HiddenDueTo = "PARENT";
                        }
                    }

                    // Rules are consulted only when the field is not already HIDDEN. The rule type
                    // comes from the first RULE element's TYPE attribute, upper-cased.
                    if (string.Compare(str_Mode, "HIDDEN", true) != 0 && xpNav_Field.GetAttribute("IsRuleBasedDisplay", "").ToUpper() == "YES" && xpNav_Field.SelectSingleNode("RULEBASEDDISPLAY/RULE") != null)
                    {
                        str_RuleType = xpNav_Field.SelectSingleNode("RULEBASEDDISPLAY/RULE").GetAttribute("TYPE", "").ToUpper();
                        // SectionMode and str_RuleType are passed by ref, but GetDisplayMode as
                        // shown only reads them, so both come back unchanged.
                        str_DisplayMode = GetDisplayMode(ref SectionMode, ref str_RuleType, xpNav_Field);

                        if (string.Compare(str_DisplayMode, "HIDDEN", true) == 0)
                        {
                            // A rule result of HIDDEN overrides any earlier reason. Fields
                            // reaching this point were not hidden yet, so nothing is lost.
                            str_HiddenDueTo = "RULE";
                        }
                    }
                    else
                    {
                        // Without rule-based display the rule result equals the section mode, so
                        // the merge below is decided by the condition result alone.
                        str_DisplayMode = SectionMode;
                    }

                    // Merges the condition result (str_Mode) with the rule result
                    // (str_DisplayMode) so the stricter one wins: HIDDEN beats READONLY, which
                    // beats EDIT. EDIT needs both to be EDIT. For example, EDIT from the condition
                    // with READONLY from a rule gives READONLY. Any other pair, such as an empty
                    // DISPLAYMODE, falls back to SectionMode.
                    if (string.Compare(str_Mode, "HIDDEN", true) == 0 ||
                        string.Compare(str_DisplayMode, "HIDDEN", true) == 0)
                    {
                        str_Mode = "HIDDEN";
                    }
                    else if (string.Compare(str_Mode, "READONLY", true) == 0 ||
                            string.Compare(str_DisplayMode, "READONLY", true) == 0)
                    {
                        str_Mode = "READONLY";
                    }
                    else if (string.Compare(str_Mode, "EDIT", true) == 0 &&
                            string.Compare(str_DisplayMode, "EDIT", true) == 0)
                    {
                        str_Mode = "EDIT";
                    }
                    else
                    {
                        str_Mode = SectionMode;
                    }

                    // Here bln_IsHideField means the reverse of its name: true keeps the field
                    // shown and false hides it. A field that is already HIDDEN skips this block,
                    // so the flag stays false and the block further down still runs for it.
                    if (string.Compare(str_Mode, "HIDDEN", true) != 0)
                    {
                        xpNav_InputField = xpNav_InputFieldList.SelectSingleNode("Field [@Name='" + str_Name + "']");

                        // A field missing from the input data is hidden unless
                        // ShowConfiguredFields is set. In that case its FieldVisible attribute in
                        // the configuration decides instead.
                        if (xpNav_InputField == null && !ShowConfiguredFields)
                        {
                            bln_HideField = false;
                        }
                        else
                        {
                            bln_HideField = true;

                            if (xpNav_InputField != null)
                            {
                                // Only the exact text "FALSE", in any case, hides the field. A
                                // missing or empty FieldVisible attribute, or any other value,
                                // leaves it shown.
                                if (xpNav_InputField.GetAttribute("FieldVisible", "").ToUpper() != "FALSE")
                                {
                                    bln_HideField = true;
                                }
                                else
                                {
                                    bln_HideField = false;
                                }
                            }
                            else
                            {
                                // This uses the configured FieldVisible because the input data has
                                // no entry for the field and ShowConfiguredFields is on.
                                if (xpNav_Field.GetAttribute("FieldVisible", "").ToUpper() != "FALSE")
                                {
                                    bln_HideField = true;
                                }
                                else
                                {
                                    bln_HideField = false;
                                }
                            }
                        }
                    }

                    // Every field that ends hidden goes through here, including those already
                    // hidden by parent, condition or rule. Keeping the original reason, and only
                    // using FIELDVISIBLE when no reason was set, preserves why the field was
                    // hidden.
                    if (false == bln_HideField)
                    {
                        str_Mode = "HIDDEN";

                        if (string.IsNullOrEmpty(str_HiddenDueTo))
                        {
                            str_HiddenDueTo = "FIELDVISIBLE";
                        }

                        // Hidden fields keep their current input value in str_Value, while visible
                        // fields keep an empty string. A Value child takes priority over a
                        // ValueList.
                        if (xpNav_InputField != null)
                        {
                            if (xpNav_InputField.SelectSingleNode("Value") != null)
                            {
                                str_Value = xpNav_InputField.SelectSingleNode("Value").InnerXml;
                            }
                            else if (xpNav_InputField.SelectSingleNode("ValueList") != null)
                            {
                                // Joins list values with "$ALSEP$". CurrentPosition is 1 for the
                                // first node, so Values A, B and C become "A$ALSEP$B$ALSEP$C". An
                                // empty ValueList leaves str_Value empty.
                                XPathNodeIterator xpni_Value = (xpNav_InputField.SelectSingleNode("ValueList")).Select("Value");

                                while (xpni_Value.MoveNext())
                                {
                                    if (xpni_Value.CurrentPosition == 1)
                                    {
                                        str_Value = xpni_Value.Current.InnerXml;
                                    }
                                    else
                                    {
                                        str_Value = str_Value + "$ALSEP$" + xpni_Value.Current.InnerXml;
                                    }
                                }
                            }
                        }

                        // Hidden file binder and browser fields are remembered in
                        // NonResetBinderFieldList, but only while ResetDataPopulated is false. The
                        // UIType comparison ignores case.
                        if (string.Compare(_uiType, "FILEBINDER", true) == 0 || string.Compare(_uiType, "FILEBROWSER", true) == 0)
                        {
                            // Wrapping the name in semicolons makes the Contains check match whole
                            // names. For example, ";Do;" is not found inside ";Doc;", so "Do" is
                            // still added and the list becomes ";Doc;;Do;". A name already present
                            // is not added twice.
                            string BinderFieldNameString = string.Format(";{0};", str_Name);

                            if (!ResetDataPopulated)
                            {
                                if (!String.IsNullOrEmpty(NonResetBinderFieldList) && !NonResetBinderFieldList.Contains(BinderFieldNameString))
                                {
                                    NonResetBinderFieldList += BinderFieldNameString;
                                }
                                else if (String.IsNullOrEmpty(NonResetBinderFieldList))
                                {
                                    NonResetBinderFieldList = BinderFieldNameString;
                                }
                            }
                        }
                    }

                    // An absent or empty attribute leaves the flag false. Boolean.Parse accepts
                    // "true" or "false" in any case and throws FormatException for any other text.
                    if (!string.IsNullOrEmpty(xpNav_Field.GetAttribute("IsConditionAwareField", "")))
                    {
                        bln_IsConditionAwareField = Boolean.Parse(xpNav_Field.GetAttribute("IsConditionAwareField", ""));
                    }

                    // The stored mode is final here. UpdateClientIDs later fills in client ID, UI
                    // type and data type only for EDIT fields whose flag is true.
                    lst_ConditionalFieldInfo.Add(new ConditionalFieldInfo(str_Name, str_Mode, str_Value, bln_IsConditionAwareField, str_HiddenDueTo));
                } // foreach (XPathNavigator xpNav_Field in xpni_Identifier.Current.Select(xpathChildexpr))
            }

            // An empty list comes back when the section has no Column or Field elements. The
            // method never returns null.
            return lst_ConditionalFieldInfo;
        }

        /// <summary>
        /// Returns the parent mode unchanged unless IsRuleBasedDisplay is "YES" and a
        /// RULEBASEDDISPLAY element exists. Otherwise it starts from DEFAULTDISPLAYMODE, or the
        /// parent mode when that is empty, and never turns a READONLY parent into EDIT. It then
        /// returns the DISPLAYMODE of the first RULE of this type, in document order, whose VALUE
        /// matches the AccessRule entry for the type.
        /// </summary>
        private string GetDisplayMode(ref string str_ParentMode, ref string str_RuleType, XPathNavigator xpNav_Node)
        {
            string str_DisplayMode;

            XPathNavigator xpNav_RuleDisplay;
            string str_RuleDisplayDefaultMode;

            XPathNodeIterator xpni_Identifier;

            xpNav_RuleDisplay = xpNav_Node.SelectSingleNode("RULEBASEDDISPLAY");
            if (xpNav_Node.GetAttribute("IsRuleBasedDisplay", "").ToUpper() != "YES" || xpNav_RuleDisplay == null)
            {
                return str_ParentMode;
            }

            // An empty or missing DEFAULTDISPLAYMODE means the field falls back to whatever the
            // parent mode is.
            if (string.IsNullOrEmpty(xpNav_RuleDisplay.GetAttribute("DEFAULTDISPLAYMODE", "")))
            {
                str_RuleDisplayDefaultMode = str_ParentMode;
            }
            else
            {
                str_RuleDisplayDefaultMode = xpNav_RuleDisplay.GetAttribute("DEFAULTDISPLAYMODE", "");
            }

            // For example, parent READONLY with default EDIT gives READONLY. Parent EDIT with
            // default READONLY stays READONLY, so a rule default can tighten the mode but never
            // loosen it here.
            if (string.Compare(str_ParentMode, "READONLY", true) == 0 && string.Compare(str_RuleDisplayDefaultMode, "EDIT", true) == 0)
            {
                str_RuleDisplayDefaultMode = str_ParentMode;
            }

            // translate upper-cases the ASCII letters of @TYPE, and the rule type is upper-cased
            // too, so TYPE "role" and "ROLE" both match. Letters outside a-z are compared
            // unchanged.
            if (xpNav_RuleDisplay.SelectSingleNode("RULE" + "[translate(@TYPE, 'abcdefghijklmnopqrstuvwxyz'," + "'ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + str_RuleType.ToUpper() + "']") == null)
            {
                return str_RuleDisplayDefaultMode;
            }

            // Without an AccessRule dictionary no rule value can match, so the default mode is
            // returned.
            if (AccessRule == null)
            {
                return str_RuleDisplayDefaultMode;
            }

            //Obtain appropriate rule type corresponding to currect rule tokens
            foreach (XPathNavigator xpNav_Rule in xpNav_RuleDisplay.Select("RULE" + "[translate(@TYPE, 'abcdefghijklmnopqrstuvwxyz'," + "'ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + str_RuleType.ToUpper() + "']"))
            {
                // Every VALUELIST/VALUE of the rule is tested against the same AccessRule entry.
                // Rules are tried in document order and VALUEs in document order inside each rule.
                xpni_Identifier = xpNav_Rule.Select("VALUELIST/VALUE");
                while (xpni_Identifier.MoveNext())
                {
                    // The key is looked up with str_RuleType exactly as passed, which the caller
                    // has upper-cased. The value comparison upper-cases both sides, so an entry
                    // "admin" matches VALUE "Admin".
                    if (AccessRule.ContainsKey(str_RuleType) && (AccessRule[str_RuleType].ToString().ToUpper() == xpni_Identifier.Current.Value.ToUpper()))
                    {
                        // An empty DISPLAYMODE attribute is returned as an empty string. The
                        // caller then treats the field as neither HIDDEN, READONLY nor EDIT.
                        str_DisplayMode = xpNav_Rule.GetAttribute("DISPLAYMODE", "");
                        // Repeats the parent cap for rule results: a matching rule that asks for
                        // EDIT under a READONLY parent yields READONLY.
                        if (string.Compare(str_DisplayMode, "EDIT", true) == 0 && string.Compare(str_ParentMode, "READONLY", true) == 0)
                        {
                            return str_ParentMode;
                        }
                        else
                        {
                            return str_DisplayMode;
                        }
                    }
                } // while (xpni_Identifier.MoveNext())
            } // foreach (XPathNavigator xpNav_Rule in xpNav_RuleDisplay.Select(...

            // Reached when no VALUE of any matching rule equals the AccessRule entry, or the
            // entry's key is absent.
            return str_RuleDisplayDefaultMode;
        }

        /// <summary>
        /// Starts from DEFAULTDISPLAYMODE, or the parent mode when that is empty, and tries each
        /// CONDITION in numeric ORDER. A CONDITION holds only when every FIELD in it holds. The
        /// first CONDITION that holds supplies the DISPLAYMODE and ends the search. A CONDITION
        /// with no FIELD children is never satisfied, because the flag is false whenever a new
        /// CONDITION is reached.
        /// </summary>
        private void ValidateCondition(ref string str_Mode, ref Boolean IsConditionSatisfied, string str_ParentMode, XPathNavigator xpNav_Node, XPathNavigator xpNav_InputFieldList, List<ConditionalFieldInfo> lst_ConditionalFieldInfo)
        {
            XPathExpression SortExpr; // Used to sort Condition element
            XPathNodeIterator xpni_Condition, xpni_Field, xpni_Value;
            XPathNavigator xpNav_ValueList, xpNav_Value; string attributeValue;
            XPathNavigator xpNav_Condition = null;
            String FieldName;
            XPathNavigator xpNav_FieldValue = null, xpNav_Field = null;
            XPathNodeIterator xpni_Value1 = null; Boolean bln_IsValueMatched = false;
            XPathNavigator xpNav_FieldValue1 = null; String str_Conjunction = null;
            Boolean isDisAllowedVal = false;
            XPathNavigator xpNavFieldMeta = null; String str_DataType = null;
            Boolean bln_IsFilterField = false; Boolean bln_IsConditionAwareField = false;

            // These are the results if the node has no CONDITIONALDISPLAY element at all. Both out
            // values are reset here, so earlier values passed in by ref are ignored.
            str_Mode = str_ParentMode;
            IsConditionSatisfied = false;

            xpNav_Condition = xpNav_Node.SelectSingleNode("CONDITIONALDISPLAY");
            if (xpNav_Condition != null)
            {
                str_Mode = xpNav_Condition.GetAttribute("DEFAULTDISPLAYMODE", "");
                if (string.IsNullOrEmpty(str_Mode))
                {
                    str_Mode = str_ParentMode;
                }

                //Sort the CONDITION element
                SortExpr = XPathExpression.Compile("CONDITION");
                // Numeric sort on ORDER, so "2" is evaluated before "10". This order decides which
                // condition wins when several would hold.
                SortExpr.AddSort("@ORDER", XmlSortOrder.Ascending,
                                    XmlCaseOrder.None, ALCommon.GetCurrentCulture(),
                                    XmlDataType.Number);
                xpni_Condition = xpNav_Condition.Select(SortExpr);
                while (xpni_Condition.MoveNext())
                {
                    xpni_Field = xpni_Condition.Current.Select("FIELD");
                    while (xpni_Field.MoveNext())
                    {
                        // Resets only this flag for each FIELD. bln_IsValueMatched and
                        // bln_IsConditionAwareField are reassigned before they are read in each
                        // value branch.
                        bln_IsFilterField = false;
                        // A FIELD with no FIELDNAME makes the whole condition fail, through the
                        // final else.
                        FieldName = xpni_Field.Current.GetAttribute("FIELDNAME", "");
                        if (!(string.IsNullOrEmpty(FieldName)))
                        {
                            // Reads the referenced field's DataType from the whole configuration
                            // document, whichever section it is in. An unknown field is compared
                            // as "String", meaning case-insensitive text.
                            xpNavFieldMeta = xpConfigdoc.CreateNavigator();
                            xpNav_Field = xpNavFieldMeta.SelectSingleNode("Form/Section/Column/Field [@Name=" + ALXmlUtil.GetXpathValueString(FieldName) + "]");
                            if (null != xpNav_Field)
                                str_DataType = xpNav_Field.GetAttribute("DataType", "");
                            else
                                str_DataType = "String";
                            // The special name SUBFORMFILTERFIELD compares the condition values
                            // against CurrentFilterValue. It needs no input Field entry.
                            if (string.Compare(FieldName, "SUBFORMFILTERFIELD", true) == 0)
                            {
                                bln_IsFilterField = true;
                            }

                            // isDisAllowedVal true means the referenced field's value may be used.
                            // If the field is found visible, or hidden only through FieldVisible,
                            // it stays true. If it is hidden for PARENT, CONDITION or RULE, it
                            // becomes false and the FIELD fails. A field found nowhere stays
                            // allowed.
                            isDisAllowedVal = true;
                            for (int i = 0; i < lst_ConditionalSectionInfo.Count; i++)
                            {
                                // break leaves only this inner loop, so the outer loop keeps
                                // scanning sections. A match in a later section overwrites the
                                // result from an earlier one.
                                for (int j = 0; j < lst_ConditionalSectionInfo[i].ConditionalFieldInfo.Count; j++)
                                {
                                    if (string.Compare(lst_ConditionalSectionInfo[i].ConditionalFieldInfo[j].FieldName, FieldName, true) == 0)
                                    {
                                        if (string.Compare(lst_ConditionalSectionInfo[i].ConditionalFieldInfo[j].FieldMode, "HIDDEN", true) == 0)
                                        {
                                            if (string.Compare(lst_ConditionalSectionInfo[i].ConditionalFieldInfo[j].HiddenDueTo, "FIELDVISIBLE", true) == 0)
                                            {
                                                isDisAllowedVal = true;
                                                break;
                                            }
                                            else
                                            {
                                                isDisAllowedVal = false;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            isDisAllowedVal = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            // Repeats the same rule against the current section's list. That list
                            // only holds fields that come earlier in Order, so a field later in
                            // the section is not found and stays allowed.
                            if (isDisAllowedVal && lst_ConditionalFieldInfo != null)
                            {
                                for (int i = 0; i < lst_ConditionalFieldInfo.Count; i++)
                                {
                                    if (string.Compare(lst_ConditionalFieldInfo[i].FieldName, FieldName, true) == 0)
                                    {
                                        if (string.Compare(lst_ConditionalFieldInfo[i].FieldMode, "HIDDEN", true) == 0)
                                        {
                                            if (string.Compare(lst_ConditionalFieldInfo[i].HiddenDueTo, "FIELDVISIBLE", true) == 0)
                                            {
                                                isDisAllowedVal = true;
                                                break;
                                            }
                                            else
                                            {
                                                isDisAllowedVal = false;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            isDisAllowedVal = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            // For example, a field "Status" stored as HIDDEN with HiddenDueTo
                            // "CONDITION" makes isDisAllowedVal false, so this FIELD, and
                            // therefore its whole CONDITION, fails.
                            if (isDisAllowedVal)
                            {
                                // With a filter value set, the input entry must also carry a
                                // FilterValue equal to it. The field name itself is quoted
                                // directly in the expression.
                                if (string.IsNullOrEmpty(this.CurrentFilterValue))
                                {
                                    xpNav_FieldValue = xpNav_InputFieldList.SelectSingleNode("Field [@Name='" + FieldName + "']");
                                }
                                else
                                {
                                    xpNav_FieldValue = xpNav_InputFieldList.SelectSingleNode("Field [@Name='" + FieldName + "' and @FilterValue=" + ALXmlUtil.GetXpathValueString(this.CurrentFilterValue) + "]");
                                }

                                // A missing input entry fails the FIELD, except for the filter
                                // field, whose value comes from CurrentFilterValue.
                                if (xpNav_FieldValue != null || bln_IsFilterField)
                                {
                                    // A FIELD with no VALUELIST is satisfied just because the
                                    // input entry exists.
                                    xpNav_ValueList = xpni_Field.Current.SelectSingleNode("VALUELIST");
                                    if (xpNav_ValueList != null)
                                    {
                                        // A missing CONJUNCTION means OR. Any value other than
                                        // "OR", in any case, goes to the AND branch.
                                        attributeValue = xpNav_ValueList.GetAttribute("CONJUNCTION", "");
                                        if (string.IsNullOrEmpty(attributeValue))
                                        {
                                            str_Conjunction = "OR";
                                        }
                                        else
                                        {
                                            str_Conjunction = attributeValue;
                                        }

                                        xpni_Value = xpNav_ValueList.Select("VALUE");
                                        while (xpni_Value.MoveNext())
                                        {
                                            // OR: for each configured VALUE, look for an equal
                                            // input value. The first match satisfies the FIELD.
                                            // Input values are searched in this order: a Value
                                            // child, then Item children, then ValueList/Value,
                                            // then configuration defaults.
                                            if (string.Compare(str_Conjunction, "OR", true) == 0)
                                            {
                                                bln_IsValueMatched = false;

                                                // For the filter field the input entry may be null,
                                                // so this continue, which moves to the next VALUE,
                                                // is what keeps that case away from the input
                                                // lookups below.
                                                if (bln_IsFilterField)
                                                {
                                                    if (string.Compare(this.CurrentFilterValue, xpni_Value.Current.Value, true) == 0)
                                                    {
                                                        IsConditionSatisfied = true;
                                                        bln_IsValueMatched = true;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        continue;
                                                    }
                                                }

                                                // A present but empty Value moves straight to the
                                                // next VALUE. A missing Value falls through to the
                                                // Item and ValueList checks below.
                                                xpNav_Value = xpNav_FieldValue.SelectSingleNode("Value");
                                                if (xpNav_Value != null)
                                                {
                                                    if (!string.IsNullOrEmpty(xpNav_Value.Value))
                                                    {
                                                        // FLOAT uses float.Parse and NUMERIC or INTEGER use
                                                        // int.Parse, both with the current culture, and
                                                        // non-numeric text throws FormatException. Any other
                                                        // type compares text without case. For example, with
                                                        // INTEGER, "007" matches VALUE "7", but as String it
                                                        // would not.
                                                        if (string.Compare(str_DataType, "FLOAT", true) == 0)
                                                        {
                                                            if (float.Parse(xpNav_Value.Value) != float.Parse(xpni_Value.Current.Value))
                                                            {
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                IsConditionSatisfied = true;
                                                                bln_IsValueMatched = true;
                                                                // This break sits directly in the VALUE loop, so the
                                                                // match ends the OR search immediately.
                                                                break;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (string.Compare(str_DataType, "NUMERIC", true) == 0 || string.Compare(str_DataType, "INTEGER", true) == 0)
                                                            {
                                                                if (int.Parse(xpNav_Value.Value) != int.Parse(xpni_Value.Current.Value))
                                                                {
                                                                    continue;
                                                                }
                                                                else
                                                                {
                                                                    IsConditionSatisfied = true;
                                                                    bln_IsValueMatched = true;
                                                                    break;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (string.Compare(xpNav_Value.Value, xpni_Value.Current.Value, true) != 0)
                                                                {
                                                                    continue;
                                                                }
                                                                else
                                                                {
                                                                    IsConditionSatisfied = true;
                                                                    bln_IsValueMatched = true;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        continue;
                                                    }
                                                }

                                                // Item elements are used only when the entry has no
                                                // ValueList/Value. The Value of an Item whose
                                                // Selected is "yes" in any case is compared.
                                                if ((xpNav_FieldValue.SelectSingleNode("Item") != null) &&
                                                        (xpNav_FieldValue.SelectSingleNode("ValueList/Value") == null))
                                                {
                                                    xpNav_Value = xpNav_FieldValue.SelectSingleNode("Item [translate(@Selected,'abcdefghijklmnopqrstuvwxyz'," + "'ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'YES']/Value");
                                                    // For a dropdown with no selected Item: if the
                                                    // configured field has DefaultMessage/DisplayValue,
                                                    // the VALUE loop ends with no match and the FIELD
                                                    // fails. Otherwise the first Item's Value is
                                                    // compared.
                                                    if (xpNav_Value == null && xpNav_FieldValue.GetAttribute("UIType", "").ToUpper() == "DROPDOWNLIST")
                                                    {
                                                        xpNav_Value = xpNavFieldMeta.SelectSingleNode
                                                                    (
                                                                        "Form/Section/Column/Field" +
                                                                        "[@Name='" + FieldName + "']" +
                                                                        "/DefaultMessage/DisplayValue"
                                                                    );

                                                        if (xpNav_Value != null)
                                                            break;

                                                        xpNav_Value = xpNav_FieldValue.SelectSingleNode("Item/Value");

                                                    }
                                                    // A missing or empty Item value skips to the next
                                                    // configured VALUE without failing yet.
                                                    if (xpNav_Value == null || string.IsNullOrEmpty(xpNav_Value.Value))
                                                    {
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        if (string.Compare(str_DataType, "FLOAT", true) == 0)
                                                        {
                                                            if (float.Parse(xpNav_Value.Value) != float.Parse(xpni_Value.Current.Value))
                                                            {
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                IsConditionSatisfied = true;
                                                                bln_IsValueMatched = true;
                                                                break;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (string.Compare(str_DataType, "NUMERIC", true) == 0 || string.Compare(str_DataType, "INTEGER", true) == 0)
                                                            {
                                                                if (int.Parse(xpNav_Value.Value) != int.Parse(xpni_Value.Current.Value))
                                                                {
                                                                    continue;
                                                                }
                                                                else
                                                                {
                                                                    IsConditionSatisfied = true;
                                                                    bln_IsValueMatched = true;
                                                                    break;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (string.Compare(xpNav_Value.Value, xpni_Value.Current.Value, true) != 0)
                                                                {
                                                                    continue;
                                                                }
                                                                else
                                                                {
                                                                    IsConditionSatisfied = true;
                                                                    bln_IsValueMatched = true;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (xpNav_FieldValue.SelectSingleNode("ValueList/Value") != null)
                                                {
                                                    // Any one input value equal to the current VALUE
                                                    // satisfies it. Empty input values are skipped.
                                                    xpni_Value1 = xpNav_FieldValue.Select("ValueList/Value");
                                                    while (xpni_Value1.MoveNext())
                                                    {
                                                        if (!string.IsNullOrEmpty(xpni_Value1.Current.Value))
                                                        {
                                                            if (string.Compare(str_DataType, "FLOAT", true) == 0)
                                                            {
                                                                if (float.Parse(xpni_Value1.Current.Value) != float.Parse(xpni_Value.Current.Value))
                                                                {
                                                                    continue;
                                                                }
                                                                else
                                                                {
                                                                    IsConditionSatisfied = true;
                                                                    bln_IsValueMatched = true;
                                                                    // This break leaves only the input-value loop. The
                                                                    // bln_IsValueMatched check at the end of the body
                                                                    // then ends the VALUE loop.
                                                                    break;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (string.Compare(str_DataType, "NUMERIC", true) == 0 || string.Compare(str_DataType, "INTEGER", true) == 0)
                                                                {
                                                                    if (int.Parse(xpni_Value1.Current.Value) != int.Parse(xpni_Value.Current.Value))
                                                                    {
                                                                        continue;
                                                                    }
                                                                    else
                                                                    {
                                                                        IsConditionSatisfied = true;
                                                                        bln_IsValueMatched = true;
                                                                        break;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    if (string.Compare(xpni_Value1.Current.Value, xpni_Value.Current.Value, true) == 0)
                                                                    {
                                                                        IsConditionSatisfied = true;
                                                                        bln_IsValueMatched = true;
                                                                        break;
                                                                    }
                                                                    else
                                                                    {
                                                                        continue;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // The input entry has no Value, Item or ValueList,
                                                    // so the configured field's own ValueList/Value
                                                    // entries act as its values.
                                                    xpni_Value1 = xpConfigdoc.CreateNavigator().Select
                                                                    (
                                                                        "Form/Section/Column/Field" +
                                                                        "[@Name='" + FieldName + "']" +
                                                                        "/ValueList/Value"
                                                                    );
                                                    
                                                    // Count is taken before MoveNext, so an empty
                                                    // configured list goes to the Item fallback instead.
                                                    if (xpni_Value1.Count > 0)
                                                    {
                                                        while (xpni_Value1.MoveNext())
                                                        {
                                                            if (!string.IsNullOrEmpty(xpni_Value1.Current.Value))
                                                            {
                                                                if (string.Compare(str_DataType, "FLOAT", true) == 0)
                                                                {
                                                                    if (float.Parse(xpni_Value1.Current.Value) != float.Parse(xpni_Value.Current.Value))
                                                                    {
                                                                        continue;
                                                                    }
                                                                    else
                                                                    {
                                                                        IsConditionSatisfied = true;
                                                                        bln_IsValueMatched = true;
                                                                        break;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    if (string.Compare(str_DataType, "NUMERIC", true) == 0 || string.Compare(str_DataType, "INTEGER", true) == 0)
                                                                    {
                                                                        if (int.Parse(xpni_Value1.Current.Value) != int.Parse(xpni_Value.Current.Value))
                                                                        {
                                                                            continue;
                                                                        }
                                                                        else
                                                                        {
                                                                            IsConditionSatisfied = true;
                                                                            bln_IsValueMatched = true;
                                                                            break;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        if (string.Compare(xpni_Value1.Current.Value, xpni_Value.Current.Value, true) == 0)
                                                                        {
                                                                            IsConditionSatisfied = true;
                                                                            bln_IsValueMatched = true;
                                                                            break;
                                                                        }
                                                                        else
                                                                        {
                                                                            continue;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                continue;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Next fallback is the configured field's selected
                                                        // Item, matched with Selected "yes" in any case, and
                                                        // failing that its first Item. If neither exists,
                                                        // this VALUE cannot match.
                                                        xpNav_FieldValue1 = xpConfigdoc.CreateNavigator().SelectSingleNode
                                                        (
                                                            "Form/Section/Column/Field" +
                                                            "[@Name='" + FieldName + "']" +
                                                            "/Item[translate(@Selected,'abcdefghijklmnopqrstuvwxyz'," +
                                                                "'ABCDEFGHIJKLMNOPQRSTUVWXYZ')='YES']/Value"
                                                        );

                                                        if (xpNav_FieldValue1 == null)
                                                        {
                                                            xpNav_FieldValue1 = xpConfigdoc.CreateNavigator().SelectSingleNode
                                                            (
                                                                "Form/Section/Column/Field" +
                                                                "[@Name='" + FieldName + "']" +
                                                                "/Item/Value"
                                                            );
                                                        }
                                                        if (xpNav_FieldValue1 != null)
                                                        {
                                                            if (!string.IsNullOrEmpty(xpNav_FieldValue1.Value))
                                                            {
                                                                if (string.Compare(str_DataType, "FLOAT", true) == 0)
                                                                {
                                                                    if (float.Parse(xpNav_FieldValue1.Value) != float.Parse(xpni_Value.Current.Value))
                                                                    {
                                                                        continue;
                                                                    }
                                                                    else
                                                                    {
                                                                        IsConditionSatisfied = true;
                                                                        bln_IsValueMatched = true;
                                                                        break;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    if (string.Compare(str_DataType, "NUMERIC", true) == 0 || string.Compare(str_DataType, "INTEGER", true) == 0)
                                                                    {
                                                                        if (int.Parse(xpNav_FieldValue1.Value) != int.Parse(xpni_Value.Current.Value))
                                                                        {
                                                                            continue;
                                                                        }
                                                                        else
                                                                        {
                                                                            IsConditionSatisfied = true;
                                                                            bln_IsValueMatched = true;
                                                                            break;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        if (string.Compare(xpNav_FieldValue1.Value, xpni_Value.Current.Value, true) == 0)
                                                                        {
                                                                            IsConditionSatisfied = true;
                                                                            bln_IsValueMatched = true;
                                                                            break;
                                                                        }
                                                                        else
                                                                        {
                                                                            continue;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                continue;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                }

                                                // After one VALUE: a match ends the OR loop.
                                                // Otherwise the next VALUE is tried, and if none is
                                                // left the check after the loop fails the FIELD.
                                                if (!bln_IsValueMatched)
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                // AND: every configured VALUE must equal some input
                                                // value. bln_IsConditionAwareField is reused as the
                                                // per-VALUE hit flag; it is local and separate from
                                                // the field's stored IsConditionAwareField. For
                                                // example, VALUEs A and B with input ValueList A and
                                                // B hold, but input A alone fails on B.
                                                bln_IsValueMatched = true;
                                                bln_IsConditionAwareField = false; //For AND conjunction, if one of the value fails to match then the this flag should be false

                                                // In AND mode a filter field holds only if
                                                // CurrentFilterValue equals every VALUE, in any
                                                // case, so two different VALUEs can never both hold.
                                                if (bln_IsFilterField)
                                                {
                                                    if (string.Compare(this.CurrentFilterValue, xpni_Value.Current.Value, true) == 0)
                                                    {
                                                        bln_IsConditionAwareField = true;
                                                    }
                                                }
                                                else
                                                {
                                                    // Unlike OR, a present but empty Value fails the
                                                    // VALUE here instead of trying later sources, and
                                                    // there are no configuration-default fallbacks.
                                                    xpNav_Value = xpNav_FieldValue.SelectSingleNode("Value");
                                                    if (xpNav_Value != null)
                                                    {
                                                        if (!string.IsNullOrEmpty(xpNav_Value.Value))
                                                        {
                                                            if (string.Compare(str_DataType, "FLOAT", true) == 0)
                                                            {
                                                                if (float.Parse(xpNav_Value.Value) == float.Parse(xpni_Value.Current.Value))
                                                                {
                                                                    bln_IsConditionAwareField = true;
                                                                }
                                                            }
                                                            else if (string.Compare(str_DataType, "NUMERIC", true) == 0 || string.Compare(str_DataType, "INTEGER", true) == 0)
                                                            {
                                                                if (int.Parse(xpNav_Value.Value) == int.Parse(xpni_Value.Current.Value))
                                                                {
                                                                    bln_IsConditionAwareField = true;
                                                                }
                                                            }
                                                            else if (string.Compare(xpNav_Value.Value, xpni_Value.Current.Value, true) == 0)
                                                            {
                                                                bln_IsConditionAwareField = true;
                                                            }
                                                        }
                                                    }
                                                    else if ((xpNav_FieldValue.SelectSingleNode("Item") != null) &&
                                                            (xpNav_FieldValue.SelectSingleNode("ValueList/Value") == null))
                                                    {
                                                        xpNav_Value = xpNav_FieldValue.SelectSingleNode("Item [translate(@Selected,'abcdefghijklmnopqrstuvwxyz'," + "'ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'YES']/Value");
                                                        // Unlike OR, a dropdown with a
                                                        // DefaultMessage/DisplayValue compares that display
                                                        // value itself. Only when it is missing is the first
                                                        // Item's Value used.
                                                        if (xpNav_Value == null && xpNav_FieldValue.GetAttribute("UIType", "").ToUpper() == "DROPDOWNLIST")
                                                        {
                                                            xpNav_Value = xpNavFieldMeta.SelectSingleNode
                                                            (
                                                                "Form/Section/Column/Field" +
                                                                "[@Name='" + FieldName + "']" +
                                                                "/DefaultMessage/DisplayValue"
                                                            );

                                                            if (xpNav_Value == null)
                                                            {
                                                                xpNav_Value = xpNav_FieldValue.SelectSingleNode("Item/Value");
                                                            }
                                                        }
                                                        if (xpNav_Value != null && !string.IsNullOrEmpty(xpNav_Value.Value))
                                                        {
                                                            if (string.Compare(str_DataType, "FLOAT", true) == 0)
                                                            {
                                                                if (float.Parse(xpNav_Value.Value) == float.Parse(xpni_Value.Current.Value))
                                                                {
                                                                    bln_IsConditionAwareField = true;
                                                                }
                                                            }
                                                            else if (string.Compare(str_DataType, "NUMERIC", true) == 0 || string.Compare(str_DataType, "INTEGER", true) == 0)
                                                            {
                                                                if (int.Parse(xpNav_Value.Value) == int.Parse(xpni_Value.Current.Value))
                                                                {
                                                                    bln_IsConditionAwareField = true;
                                                                }
                                                            }
                                                            else if (string.Compare(xpNav_Value.Value, xpni_Value.Current.Value, true) == 0)
                                                            {
                                                                bln_IsConditionAwareField = true;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Reached when the entry has neither Value nor
                                                        // Item-only data. A missing or empty ValueList
                                                        // leaves the flag false, so this VALUE fails.
                                                        xpni_Value1 = xpNav_FieldValue.Select("ValueList/Value");
                                                        while (xpni_Value1.MoveNext())
                                                        {
                                                            if (!string.IsNullOrEmpty(xpni_Value1.Current.Value))
                                                            {
                                                                if (string.Compare(str_DataType, "FLOAT", true) == 0)
                                                                {
                                                                    if (float.Parse(xpni_Value1.Current.Value) == float.Parse(xpni_Value.Current.Value))
                                                                    {
                                                                        bln_IsConditionAwareField = true;
                                                                        break;
                                                                    }
                                                                }
                                                                else if (string.Compare(str_DataType, "NUMERIC", true) == 0 || string.Compare(str_DataType, "INTEGER", true) == 0)
                                                                {
                                                                    if (int.Parse(xpni_Value1.Current.Value) == int.Parse(xpni_Value.Current.Value))
                                                                    {
                                                                        bln_IsConditionAwareField = true;
                                                                        break;
                                                                    }
                                                                }
                                                                else if (string.Compare(xpni_Value1.Current.Value, xpni_Value.Current.Value, true) == 0)
                                                                {
                                                                    bln_IsConditionAwareField = true;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                // The first VALUE with no hit fails the FIELD and
                                                // ends the AND loop. Both flags go false, so the
                                                // check after the loop agrees.
                                                if (!bln_IsConditionAwareField)
                                                {
                                                    IsConditionSatisfied = false;
                                                    bln_IsValueMatched = false;
                                                    break;
                                                }

                                                // Set after each VALUE that hits, so it only stays
                                                // true if the loop finishes with every VALUE
                                                // matched.
                                                IsConditionSatisfied = true;
                                            }
                                        }

                                        // Covers the OR loop finishing without any match. In the
                                        // AND case the flags already agree.
                                        if (!bln_IsValueMatched)
                                        {
                                            IsConditionSatisfied = false;
                                        }
                                    }
                                    else
                                    {
                                        // The input entry exists but no VALUELIST is configured,
                                        // so the FIELD counts as satisfied.
                                        IsConditionSatisfied = true;
                                    }
                                }
                                else
                                {
                                    IsConditionSatisfied = false;
                                }
                            }
                            else
                            {
                                IsConditionSatisfied = false;
                            }
                        }
                        else
                        {
                            IsConditionSatisfied = false;
                        }

                        // CONDITION FIELDs combine with AND: the first failing FIELD ends this
                        // CONDITION, and the next one by ORDER is tried.
                        if (!IsConditionSatisfied)
                        {
                            break;
                        }
                    }

                    if (IsConditionSatisfied)
                    {
                        // The first satisfied CONDITION's DISPLAYMODE wins, and later conditions
                        // are not tried. An empty DISPLAYMODE yields an empty mode, which
                        // PopulateFieldInfoClass resolves to the section mode.
                        str_Mode = xpni_Condition.Current.GetAttribute("DISPLAYMODE", "");
                        break;
                    }
                }
            }   

            // Final cap: a READONLY parent never gets an EDIT field, whether EDIT came from the
            // default or from a satisfied condition.
            if (string.Compare(str_ParentMode, "READONLY", true) == 0 && string.Compare(str_Mode, "EDIT", true) == 0)
            {
                str_Mode = str_ParentMode;
            }
        }

        ///<summary> Adds a section at the end of the form holding the change history link of the widget. The link is built
        ///from the request values (solution, widget name, session id, tenant, user id and language), which are obtained through
        ///the ALSolution common init param functionality</summary>
        private void AddViewHistorySection()
        {
            // The local variable is named ALCommon, so inside this method that name means the
            // instance. That is why the declaration uses the qualified type name.
            ALParam ALParam = null; Welbeza.ALCommon ALCommon;
            ALSolutionCommon ALSolutionCommon = null;
            Boolean ReadOnly = false;

            ALSolutionCommon = new ALSolutionCommon();
            ALParam = new ALParam();
            // The HTTP context must be assigned before InitALParam, which fills the ref ALParam
            // from the current request.
            ALSolutionCommon.httpContext = HttpContext.Current;

            ALSolutionCommon.InitALParam(ref ALParam);

            // Stores the same four values that PopulateSessionVariables sets, so the control's
            // properties match the link built below.
            this.SessionID = ALParam.SessionID;
            this.UserID = ALParam.UserID;
            this.TenantName = ALParam.TenantName;
            this.Language = ALParam.Language;

            ALCommon = new ALCommon();

            // ReadOnly is true only when the configuration was supplied as a URL. It is passed as
            // the last argument to GetChangeHistoryURLHTML.
            if (this.ConfigurationXMLType == InputType.URL)
            {
                ReadOnly = true;
            }
            else
            {
                ReadOnly = false;
            }

            // Appended to ItemContainer, so it renders after the controls already added. The
            // layout is a full-width table with an empty 85% cell and a right-aligned cell holding
            // the returned link HTML.
            ItemContainer.Controls.Add(
                                            new System.Web.UI.LiteralControl
                                                (
                                                    "<div>" +
                                                    "<table style='width:100%;'>" +
                                                    "<tr>" +
                                                    "<td style='width:85%;' >\r\n\t\t\t\t\t" +
                                                    "</td>" +
                                                    "<td style='width:150px;padding-right:5px;' " +
                                                    "align='right' class='AlternateFirstRowLink'>" +
                                                    ALCommon.GetChangeHistoryURLHTML(ALParam.SessionID, ALParam.UserID, ALParam.TenantName, ALParam.Language, this.SolutionName, "FORM", this.FormName, this.WidgetName, this.ChangeObjectID, this.ConfigurationXML, base.ThemeName, ReadOnly) +
                                                    "</td></tr></table></div>"
                                                )
                                       );
        }

        /// <summary>
        /// Only EDIT sections, and within them only EDIT fields flagged IsConditionAwareField, are
        /// enriched. Each FieldInfo entry with the same name, ignoring case, copies its DataType.
        /// The control lists must already hold the rendered controls, because only DROPDOWNLIST,
        /// RADIOBUTTON and CHECKBOX controls with a non-null entry give a ClientID and UI type. The
        /// whole list is then written as XML.
        /// </summary>
        private void UpdateClientIDs()
        {
            int iLoop, jLoop, kLoop;
            XmlSerializer CondSecInfoSerializer;
            // A buffer for the serialized XML. The text is copied from it into the file
            // afterwards, not serialized straight to the file.
            Stream memoryStream = new MemoryStream();
            FileStream fs_CondSecInfoXML = null;
            StreamWriter sw_ConfigXML = null;

            for (iLoop = 0; iLoop < lst_ConditionalSectionInfo.Count; iLoop++)
            {
                if (string.Compare(lst_ConditionalSectionInfo[iLoop].SectionMode, "EDIT", true) == 0)
                {
                    for (jLoop = 0; jLoop < lst_ConditionalSectionInfo[iLoop].ConditionalFieldInfo.Count; jLoop++)
                    {
                        if (string.Compare(lst_ConditionalSectionInfo[iLoop].ConditionalFieldInfo[jLoop].FieldMode, "EDIT", true) == 0 &&
                            lst_ConditionalSectionInfo[iLoop].ConditionalFieldInfo[jLoop].IsConditionAwareField)
                        {
                            // Every FieldInfo entry with a matching name is applied. If names
                            // repeat, the last one's ClientID and DataType remain.
                            for (kLoop = 0; kLoop < this.FieldInfo.Count; kLoop++)
                            {
                                if (string.Compare(FieldInfo[kLoop].FieldName, lst_ConditionalSectionInfo[iLoop].ConditionalFieldInfo[jLoop].FieldName, true) == 0)
                                {
                                    // Other UI types fall through with no ClientID or UI type set.
                                    // Only their DataType is copied below.
                                    switch (FieldInfo[kLoop].UIType.ToUpper())
                                    {
                                        case "DROPDOWNLIST":
                                            // Index is the field's position in the matching
                                            // control array. A null array or null slot leaves the
                                            // entry without a client ID.
                                            if (DDList != null && DDList[FieldInfo[kLoop].Index] != null)
                                            {
                                                lst_ConditionalSectionInfo[iLoop].ConditionalFieldInfo[jLoop].FieldClientID = DDList[FieldInfo[kLoop].Index].ClientID;
                                                lst_ConditionalSectionInfo[iLoop].ConditionalFieldInfo[jLoop].FieldUIType = "DROPDOWNLIST";
                                            }
                                            break;
                                        case "RADIOBUTTON":
                                            if (RadioBtnList != null && RadioBtnList[FieldInfo[kLoop].Index] != null)
                                            {
                                                lst_ConditionalSectionInfo[iLoop].ConditionalFieldInfo[jLoop].FieldClientID = RadioBtnList[FieldInfo[kLoop].Index].ClientID;
                                                lst_ConditionalSectionInfo[iLoop].ConditionalFieldInfo[jLoop].FieldUIType = "RADIOBUTTON";
                                            }
                                            break;
                                        case "CHECKBOX":
                                            if (ChkBoxList != null && ChkBoxList[FieldInfo[kLoop].Index] != null)
                                            {
                                                lst_ConditionalSectionInfo[iLoop].ConditionalFieldInfo[jLoop].FieldClientID = ChkBoxList[FieldInfo[kLoop].Index].ClientID;
                                                lst_ConditionalSectionInfo[iLoop].ConditionalFieldInfo[jLoop].FieldUIType = "CHECKBOX";
                                            }
                                            break;
                                    }
                                    lst_ConditionalSectionInfo[iLoop].ConditionalFieldInfo[jLoop].FieldDataType = FieldInfo[kLoop].DataType;
                                }
                            }
                        }
                    }
                }
            }

            // Built from the list's runtime type, so the XML root and elements reflect the List of
            // section info entries.
            CondSecInfoSerializer = new XmlSerializer(lst_ConditionalSectionInfo.GetType());

            // FileMode.Create replaces any existing file at CondSectionInfoXMLPath or creates a
            // new one.
            fs_CondSecInfoXML = new FileStream(this.CondSectionInfoXMLPath, FileMode.Create);
            sw_ConfigXML = new StreamWriter(fs_CondSecInfoXML);
            CondSecInfoSerializer.Serialize(memoryStream, lst_ConditionalSectionInfo);
            // Serialize leaves the stream position at the end. Without this rewind ReadToEnd would
            // return an empty string and the file would be written empty.
            memoryStream.Position = 0;
            StreamReader sr_CondSecInfoXML = new StreamReader(memoryStream);
            sw_ConfigXML.Write(sr_CondSecInfoXML.ReadToEnd());
            // Closing the writer flushes its buffered text to the file stream. Calling it first
            // ensures the text reaches the file before the stream is closed.
            sw_ConfigXML.Close();
            fs_CondSecInfoXML.Close();
        }

        ///<summary> This method gets all the session parameters and sets them up in the main object.</summary>
        private void PopulateSessionVariables()
        {
            ALSolutionCommon ALSolCom = new ALSolutionCommon();
            ALParam ALParam = new ALParam();
            // The context has to be set before InitALParam fills ALParam from the current request.
            // These are the same steps that start AddViewHistorySection.
            ALSolCom.httpContext = HttpContext.Current;
            ALSolCom.InitALParam(ref ALParam);
            SessionID = ALParam.SessionID;
            UserID = ALParam.UserID;
            this.TenantName = ALParam.TenantName;
            this.Language = ALParam.Language;
        }

        /// <summary>
        /// Function to get maximum selection count attribute for user defined NH param conditional display field.
        /// </summary>
        /// <param name="xpNav_Condition">XPath navigator</param>
        private string GetMaxSelectionValueForNH(XPathNavigator xpNav_Condition)
        {
            string MaxSelectionCount = null; XPathNavigator xpNav_FilterField = null;

            XPathNavigator xpNav_FieldValue = null; XPathNodeIterator xpni_ValueList;

            String FieldName;
            // Uses the first FIELD of the condition. A condition without a FIELD child makes
            // SelectSingleNode return null, and GetAttribute then throws NullReferenceException.
            FieldName = xpNav_Condition.SelectSingleNode("FIELD").GetAttribute("FIELDNAME", "");

            // Looks in DataInputNav's FieldList for an input field of that name. The name is
            // placed inside single quotes in the expression.
            xpNav_FilterField = this.DataInputNav.SelectSingleNode("FieldList/Field[@Name = '" + FieldName + "']");

            if (xpNav_FilterField != null)
            {
                xpni_ValueList = xpNav_FilterField.Select("ValueList/Value");
                while (xpni_ValueList.MoveNext())
                {
                    // XPath "=" on text() is an exact, case-sensitive match against any FIELD's
                    // VALUELIST/VALUE in the condition. Input values are tried in document order,
                    // and the first one found decides.
                    xpNav_FieldValue = xpNav_Condition.SelectSingleNode("FIELD/VALUELIST/VALUE[text() = " + ALXmlUtil.GetXpathValueString(xpni_ValueList.Current.Value) + "]");

                    if (xpNav_FieldValue != null)
                    {
                        // MaxSelectionCount is read from the parent VALUELIST, not the VALUE. For
                        // example, input values X and Y with VALUE Y under a VALUELIST with
                        // MaxSelectionCount "3" return "3".
                        xpNav_FieldValue.MoveToParent();
                        MaxSelectionCount = xpNav_FieldValue.GetAttribute("MaxSelectionCount", "");
                        break;
                    }
                }
            }

            // Returns null when the input field is missing or no input value matches. Returns an
            // empty string when the matching VALUELIST has no MaxSelectionCount.
            return MaxSelectionCount;
        }

        #endregion
    }
}

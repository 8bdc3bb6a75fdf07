/*
 * Builds the fields of one form section inside the section's item container. RenderFields collects
 * each column's visible fields sorted by Order, loads the number and date formats, and walks the
 * grid row by row, calling RenderField for every cell. RenderField finds the matching input Field,
 * decides between edit and read-only, and writes the label and value cells. It then hands the
 * value to RenderFieldControl, which creates a server control, or to RenderFieldText, which writes
 * text. Markup builds up in one shared StringBuilder, which AddFieldMarkup flushes before each
 * control so text and controls keep their order. Each control type has its own list and running
 * index, and that index is what FieldInfo and the validation data refer to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.XPath;
using CKEditor.NET;
using Welbeza.CustomControls.HelperClasses;
using Welbeza.Solutions;

namespace Welbeza.CustomControls
{
    public partial class Form : SquareBlankSection
    {
        #region Render Fields

        /// <summary>
        /// Renders the configured fields of one section: the columns side by side, each column's
        /// fields (sorted by Order) one under the other, every field as a label cell and a value cell.
        /// A field's settings come from its configuration node (Section/Column/Field), its data from
        /// the input FieldList Field of the same name (and of the current filter when filters are
        /// shown). Hidden fields (condition, rule, FieldVisible) are left out; in EDIT mode a field
        /// whose mode is READONLY, or that is disabled, shows its value as text.
        /// </summary>
        private void RenderFields(ref XPathNavigator[] xpColNav, ref int SectionIndex, ref int iColumnsPresent, ref XPathNavigator xpInputFieldListnav, string sSectionOrder, ConditionalSectionInfo objCondSectionInfo)
        {
            // One list per column. A column whose navigator is null keeps an empty list, so its
            // cells are all drawn as blanks.
            List<XPathNavigator>[] lst_ColumnFields = new List<XPathNavigator>[iColumnsPresent];
            int iRows = 0;
            XPathExpression xpExpr_Fields = XPathExpression.Compile("Field");
            // The sort uses XmlDataType.Number, so Order "10" comes after "9" instead of after
            // "1".
            xpExpr_Fields.AddSort("@Order", XmlSortOrder.Ascending, XmlCaseOrder.None, ALCommon.GetCurrentCulture(), XmlDataType.Number);

            #region Fields per column
            for (int iCol = 0; iCol < iColumnsPresent; iCol++)
            {
                lst_ColumnFields[iCol] = new List<XPathNavigator>();
                if (xpColNav[iCol] == null)
                {
                    continue;
                }
                XPathNodeIterator xpIter_Fields = xpColNav[iCol].Select(xpExpr_Fields);
                while (xpIter_Fields.MoveNext())
                {
                    // Fields whose conditional mode is HIDDEN are dropped before the rows are
                    // counted. The remaining fields of that column move up to close the gap.
                    if (GetConfiguredFieldMode(objCondSectionInfo, xpIter_Fields.Current.GetAttribute("Name", "")) != "HIDDEN")
                    {
                        // The iterator moves its Current navigator as it advances, so a clone is
                        // stored to keep each field's position.
                        lst_ColumnFields[iCol].Add(xpIter_Fields.Current.Clone());
                    }
                }
                // The grid is as tall as its longest column. For example, columns with 3 and 5
                // visible fields give 5 rows, and the first column gets blank cells in rows 4 and
                // 5.
                if (lst_ColumnFields[iCol].Count > iRows)
                {
                    iRows = lst_ColumnFields[iCol].Count;
                }
            }
            #endregion

            #region Formats
            string str_Culture = null;
            // The format details are fetched only while no personalization path is known. The
            // culture returned is used only when none is stored in view state yet.
            if (PersonalizationFilePath == "")
            {
                PersonalizationFilePath = ALCommon.GetFormatDetails(this.TenantName, out str_Culture);
                if (string.IsNullOrEmpty((string)ViewState["CultureInformation"]) && !string.IsNullOrEmpty(str_Culture))
                {
                    CultureInformation = str_Culture;
                }
            }
            CultureInfo objCulture = new CultureInfo(CultureInformation);
            if (PersonalizationFilePath != "")
            {
                // A copy of the formats is kept in OrgFormatsObj. When no personalization path is
                // found, OrgFormatsObj is left as it was, and the formatting steps below skip
                // formatting whenever it is null.
                this.OrgFormatsObj = new Formats(PersonalizationFilePath).Copy();
            }
            #endregion

            StringBuilder sb = new StringBuilder();
            // Label and value cells share the width evenly, using integer division. Two columns
            // give 100/4 = 25% per cell, and three columns give 100/6 = 16%.
            int iColsWidth = 100 / (iColumnsPresent * 2);
            sb.Append("<table style=\"width:100%;\" cellspacing=\"0\" cellpadding=\"0\">");
            for (int iRow = 0; iRow < iRows; iRow++)
            {
                sb.Append("<tr style=\"width:100%;\">");
                for (int iCol = 0; iCol < iColumnsPresent; iCol++)
                {
                    if (iCol > 0)
                    {
                        // A 5px spacer cell separates neighbouring columns; it is not placed
                        // before the first column.
                        sb.Append("<td style=\"width:5px\"></td>");
                    }
                    if (iRow < lst_ColumnFields[iCol].Count)
                    {
                        XPathNavigator xpConfigField = lst_ColumnFields[iCol][iRow];
                        // With a single column, the label and value get 25% and 75% instead of the
                        // 50/50 split the formula would give.
                        RenderField(xpConfigField, xpInputFieldListnav, GetConfiguredFieldMode(objCondSectionInfo, xpConfigField.GetAttribute("Name", "")), ref sb, ref SectionIndex, iColumnsPresent == 1 ? 25 : iColsWidth, iColumnsPresent == 1 ? 75 : iColsWidth, objCulture);
                    }
                    else
                    {
                        // A column that has run out of fields fills its label, spacer and value
                        // cells with one spanning cell, so the row keeps its shape.
                        sb.Append("<td colspan=\"3\"></td>");
                    }
                }
                sb.Append("</tr>");
            }
            sb.Append("</table>");
            // The closing markup is flushed without a control, putting the last of the table into
            // the section.
            AddFieldMarkup(ref sb, null, SectionIndex);
        }

        /// <summary>The mode a field gets from conditions and rules: HIDDEN, READONLY or EDIT ("" when unknown).</summary>
        private string GetConfiguredFieldMode(ConditionalSectionInfo objCondSectionInfo, string FieldName)
        {
            // The first ConditionalFieldInfo whose FieldName matches wins. The mode is
            // upper-cased, so "hidden" and "Hidden" both count as HIDDEN.
            if (objCondSectionInfo != null && objCondSectionInfo.ConditionalFieldInfo != null)
            {
                foreach (ConditionalFieldInfo objFieldInfo in objCondSectionInfo.ConditionalFieldInfo)
                {
                    if (objFieldInfo.FieldName == FieldName)
                    {
                        return (objFieldInfo.FieldMode ?? "").ToUpper();
                    }
                }
            }
            // When there is no condition data or no entry for the field, the empty mode is
            // returned. Then only the field's own settings and the display mode decide how it is
            // shown.
            return "";
        }

        /// <summary>Flushes the markup gathered in sb, then adds the control, to the section (or the form when SectionIndex is -1).</summary>
        private void AddFieldMarkup(ref StringBuilder sb, Control objControl, int SectionIndex)
        {
            // SectionIndex -1 stands for the form itself, whose item container is used. Any other
            // value picks that section's item container.
            Control objContainer = SectionIndex == -1 ? (Control)ItemContainer : Sections[SectionIndex].ItemContainer;
            if (sb.Length > 0)
            {
                // The pending text is added before the control and then cleared. This keeps the
                // literal markup ahead of the control in page order and stops the same text from
                // being added twice.
                objContainer.Controls.Add(new LiteralControl(sb.ToString()));
                sb.Remove(0, sb.Length);
            }
            if (objControl != null)
            {
                objContainer.Controls.Add(objControl);
            }
        }

        /// <summary>A field setting: from the configuration node, else from the input Field.</summary>
        private static string GetFieldSetting(XPathNavigator xpConfigField, XPathNavigator xpInputField, string AttributeName)
        {
            string str_Value = xpConfigField.GetAttribute(AttributeName, "");
            // GetAttribute returns "" for a missing attribute. The input Field is therefore
            // consulted both when the configuration lacks the attribute and when it sets it to "".
            if (str_Value == "" && xpInputField != null)
            {
                str_Value = xpInputField.GetAttribute(AttributeName, "");
            }
            return str_Value;
        }

        /// <summary>Renders the label cell and the value cell of one configured field.</summary>
        private void RenderField(XPathNavigator xpConfigField, XPathNavigator xpInputFieldListnav, string FieldMode, ref StringBuilder sb, ref int SectionIndex, int LabelWidth, int ValueWidth, CultureInfo objCulture)
        {
            string fName = xpConfigField.GetAttribute("Name", "");
            // The UI type comes from the configuration only, since no input Field is passed.
            string strUIType = GetFieldSetting(xpConfigField, null, "UIType").ToUpper();
            string strDataType = xpConfigField.GetAttribute("DataType", "").ToUpper();
            // Spaces become underscores in both parts. For example, form "Leave Request" and field
            // "Start Date" give "Leave_Request_Start_Date", the suffix of every control ID built
            // for this field.
            string strCtrlName = FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_');

            #region Input field
            XPathNavigator xpInputField = null;
            if (xpInputFieldListnav != null)
            {
                // When filter tabs are shown, the input Field must match both the name and the
                // current filter. Each filter can then hold its own value for the same field.
                if (ShowFilter && !string.IsNullOrEmpty(CurrentFilterValue))
                {
                    xpInputField = xpInputFieldListnav.SelectSingleNode("Field[@Name=" + ALXmlUtil.GetXpathValueString(fName) + " and @FilterValue=" + ALXmlUtil.GetXpathValueString(CurrentFilterValue) + "]");
                }
                else
                {
                    xpInputField = xpInputFieldListnav.SelectSingleNode("Field[@Name=" + ALXmlUtil.GetXpathValueString(fName) + "]");
                }
            }
            // List items come from the input Field when it has at least one Item. Otherwise the
            // configured Items are used.
            XPathNavigator xpItemsNav = (xpInputField != null && xpInputField.SelectSingleNode("Item") != null) ? xpInputField : xpConfigField;
            XPathNavigator xpValueNav = xpInputField == null ? null : xpInputField.SelectSingleNode("Value");
            // InnerXml returns the value with XML entities still escaped. For example, "a & b"
            // arrives as "a &amp; b", which is why several paths below HTML-decode it.
            string strValue = xpValueNav == null ? "" : xpValueNav.InnerXml;
            #endregion

            if (SectionIndex != -1)
            {
                // Counts every field rendered in a section, whether it ends up editable or
                // read-only.
                FieldsPerSection[SectionIndex] = FieldsPerSection[SectionIndex] + 1;
            }

            #region Mode
            string strDisable = GetFieldSetting(xpConfigField, xpInputField, "Disable").ToUpper();
            string strDisplayType = GetFieldSetting(xpConfigField, xpInputField, "DisplayType").ToUpper();
            // Editing needs the form in EDIT mode and neither the conditional mode nor DisplayType
            // set to READONLY.
            bool bEditMode = (string)ViewState["DisplayMode"] == "EDIT" && FieldMode != "READONLY" && strDisplayType != "READONLY";
            bool bDisabledControl = false;
            // Disable="YES" keeps a disabled control only when DisplayType is explicitly EDIT.
            // Otherwise the field drops to read-only text.
            if (bEditMode && strDisable == "YES")
            {
                if (strDisplayType == "EDIT")
                {
                    bDisabledControl = true;
                }
                else
                {
                    bEditMode = false;
                }
            }
            #endregion

            #region Label
            string strLabelAlign = xpConfigField.GetAttribute("LabelAlign", "").ToLower();
            string strLabelVAlign = xpConfigField.GetAttribute("LabelValign", "").ToLower();
            string strLabelCss = xpConfigField.GetAttribute("LabelCssClass", "");
            string strAlign = xpConfigField.GetAttribute("Align", "").ToLower();
            string strVAlign = xpConfigField.GetAttribute("Valign", "").ToLower();
            // The mandatory star is only shown for editable fields.
            bool bMandatory = bEditMode && xpConfigField.GetAttribute("IsMandatory", "").ToUpper() == "YES";
            if (strLabelAlign == "") strLabelAlign = "right";
            if (strLabelVAlign == "") strLabelVAlign = "top";
            if (strLabelCss == "") strLabelCss = "LabelText";
            if (strAlign == "") strAlign = "left";
            if (strVAlign == "") strVAlign = "top";
            if (xpConfigField.GetAttribute("LabelVisible", "").ToUpper() != "FALSE")
            {
                // The label cell, a 5px spacer and the opening of the value cell are written
                // together. Both branches leave the value cell open for the code below.
                sb.Append("<td style=\"width:" + LabelWidth + "%; padding:2px;\" align=\"" + strLabelAlign + "\" valign=\"" + strLabelVAlign + "\">");
                if (bMandatory)
                {
                    sb.Append("<span class=\"Mandatory\">*</span>");
                }
                sb.Append("<span class=\"" + strLabelCss + "\">");
                // Label text is written only when a resource ID or a Label attribute exists. It is
                // HTML-encoded and followed by ": ".
                if (xpConfigField.GetAttribute("DisplayTextID", "") != "" || xpConfigField.GetAttribute("Label", "") != "")
                {
                    sb.Append(HttpUtility.HtmlEncode(Localization.GetString("ALResource", this.TenantName, "DisplayTextID", "Label", null, xpConfigField)) + ": ");
                }
                sb.Append("</span></td><td style=\"width:5px\"></td>");
                sb.Append("<td style=\"width:" + ValueWidth + "%; padding:2px;\" align=\"" + strAlign + "\" valign=\"" + strVAlign + "\">");
            }
            else
            {
                // With LabelVisible="FALSE", the value takes all three cells of its column,
                // keeping the star but dropping the label.
                sb.Append("<td colspan=\"3\" style=\"padding:2px;\" align=\"" + strAlign + "\" valign=\"" + strVAlign + "\">");
                if (bMandatory)
                {
                    sb.Append("<span class=\"Mandatory\">*</span>");
                }
            }
            #endregion

            if (bEditMode)
            {
                RenderFieldControl(xpConfigField, xpInputField, xpItemsNav, fName, strUIType, strDataType, strCtrlName, strValue, bDisabledControl, ref sb, ref SectionIndex, objCulture);
            }
            else
            {
                // The read-only value is wrapped in the ReadOnlyCssClass span, or in the "Text"
                // class when that attribute is missing or empty.
                sb.Append("<span class=\"" + (xpConfigField.GetAttribute("ReadOnlyCssClass", "") == "" ? "Text" : xpConfigField.GetAttribute("ReadOnlyCssClass", "")) + "\">");
                RenderFieldText(xpConfigField, xpInputField, xpItemsNav, fName, strUIType, strDataType, strCtrlName, strValue, ref sb, ref SectionIndex, objCulture);
                sb.Append("</span>");
                // The change-history marker appears only when the whole form is in READONLY mode,
                // not for read-only fields of an edit form.
                if ((string)ViewState["DisplayMode"] == "READONLY" && TrackChangeHistoryFlag && xpInputField != null)
                {
                    // IsValueChanged is set for this field just before DisplayMoreChangesImage
                    // runs, so it reflects the current field only.
                    IsValueChanged = xpInputField.GetAttribute("IsValueChanged", "").ToUpper() == "TRUE";
                    DisplayMoreChangesImage(ref sb, xpConfigField.GetAttribute("FieldNameInSchema", ""), xpConfigField.GetAttribute("ObjectType", ""), xpConfigField.GetAttribute("ObjectTypeName", ""), xpConfigField.GetAttribute("RelationshipName", ""), PrimaryKeyValue);
                }
            }

            #region Instruction, help, action button
            XPathNavigator xpInstructionNav = xpConfigField.SelectSingleNode("Instruction");
            // Instructions are shown only while editing, but help is shown in both modes.
            if (xpInstructionNav != null && bEditMode)
            {
                AddInstruction(xpInstructionNav, ref sb, xpConfigField);
            }
            XPathNavigator xpHelpNav = xpConfigField.SelectSingleNode("Help");
            if (xpHelpNav != null)
            {
                AddHelp(xpHelpNav, ref sb, ref SectionIndex);
            }
            // The action button needs edit mode and a web service configuration ID under Action.
            if (bEditMode && xpConfigField.SelectSingleNode("Action/WebServiceConfigID") != null)
            {
                AddActionButton(xpConfigField, ref sb, ref SectionIndex);
            }
            #endregion
            // Closes the value cell opened by either label branch.
            sb.Append("</td>");
        }

        /// <summary>The value of a field as read-only text (READONLY mode, read-only or disabled fields).</summary>
        private void RenderFieldText(XPathNavigator xpConfigField, XPathNavigator xpInputField, XPathNavigator xpItemsNav, string fName, string strUIType, string strDataType, string strCtrlName, string strValue, ref StringBuilder sb, ref int SectionIndex, CultureInfo objCulture)
        {
            switch (strUIType)
            {
                case "DROPDOWNLIST":
                case "RADIOBUTTON":
                case "CHECKBOX":
                    {
                        List<string> lst_Selected = new List<string>();
                        XPathNodeIterator xpIter_Items = xpItemsNav.Select("Item");
                        while (xpIter_Items.MoveNext())
                        {
                            XPathNavigator xpItemValue = xpIter_Items.Current.SelectSingleNode("Value");
                            // A list entry counts as chosen when it is marked Selected="YES". For
                            // a dropdown, it also counts when its Value equals the stored value.
                            if (xpIter_Items.Current.GetAttribute("Selected", "").ToUpper() == "YES" || (strUIType == "DROPDOWNLIST" && xpItemValue != null && strValue != "" && xpItemValue.Value == strValue))
                            {
                                lst_Selected.Add(Localization.GetString("ALResource", this.TenantName, "DisplayTextID", null, "DisplayValue", xpIter_Items.Current));
                                // Radio buttons and dropdowns stop at the first chosen item, while
                                // checkboxes collect all of them. For example, two checked boxes
                                // "Red" and "Blue" are shown as "Red, Blue".
                                if (strUIType != "CHECKBOX")
                                {
                                    break;
                                }
                            }
                        }
                        sb.Append(HttpUtility.HtmlEncode(string.Join(", ", lst_Selected.ToArray())));
                        break;
                    }
                case "CALENDAR":
                    // The Day, Month and Year attributes take precedence over the Value text. A
                    // numeric month is turned into its English name first. Without formats,
                    // nothing is written.
                    if (xpInputField != null && xpInputField.GetAttribute("Day", "") != "" && OrgFormatsObj != null)
                    {
                        sb.Append(OrgFormatsObj.FormatDateField(xpInputField.GetAttribute("Day", "") + " " + GetMonthName(xpInputField.GetAttribute("Month", "")) + " " + xpInputField.GetAttribute("Year", ""), objCulture));
                    }
                    else if (strValue != "" && OrgFormatsObj != null)
                    {
                        sb.Append(OrgFormatsObj.FormatDateField(HttpUtility.HtmlDecode(strValue), objCulture));
                    }
                    break;
                case "RANGECALENDAR":
                    // Nothing is written unless a FromDate exists. A missing ToDate is formatted
                    // from an empty string.
                    if (xpInputField != null && xpInputField.SelectSingleNode("Value/FromDate") != null && OrgFormatsObj != null)
                    {
                        sb.Append(OrgFormatsObj.FormatDateField(xpInputField.SelectSingleNode("Value/FromDate").Value, objCulture) + "&nbsp;" +
                            Localization.GetString("ALResource", this.TenantName, "To_Shared") + "&nbsp;" +
                            OrgFormatsObj.FormatDateField(xpInputField.SelectSingleNode("Value/ToDate") == null ? "" : xpInputField.SelectSingleNode("Value/ToDate").Value, objCulture));
                    }
                    break;
                case "CURRENCY":
                    {
                        // The stored value is currency and amount joined by the multiselect
                        // delimiter. The last part is always the amount, and with two parts the
                        // first is the currency code.
                        string[] arr_Currency = HttpUtility.HtmlDecode(strValue).Split(arr_MultiselectDelimiter, StringSplitOptions.None);
                        string strAmount = arr_Currency[arr_Currency.Length - 1];
                        if (strAmount != "" && OrgFormatsObj != null)
                        {
                            strAmount = OrgFormatsObj.FormatCurrencyField(strAmount, objCulture);
                        }
                        // The code is put in front of the amount only when the value had more than
                        // one part and ShowCurrency is not "FALSE". For example, "USD" plus "12.5"
                        // gives "USD " and then the formatted amount.
                        if (arr_Currency.Length > 1 && xpConfigField.GetAttribute("ShowCurrency", "").ToUpper() != "FALSE")
                        {
                            strAmount = arr_Currency[0] + " " + strAmount;
                        }
                        sb.Append(HttpUtility.HtmlEncode(strAmount));
                        break;
                    }
                case "URL":
                    // The decoded value goes to GetHTMLforURL, and its result is written without
                    // further encoding.
                    sb.Append(GetHTMLforURL(HttpUtility.HtmlDecode(strValue)));
                    break;
                case "MULTISELECT":
                    {
                        // Value is "ID:Text$AL$ID:Text..."; the texts of all selected values are shown.
                        List<string> lst_Texts = new List<string>();
                        foreach (string strPart in HttpUtility.HtmlDecode(strValue).Split(arr_MultiselectDelimiter, StringSplitOptions.RemoveEmptyEntries))
                        {
                            // The text starts after the first ':'. For example, "7:Red" gives
                            // "Red"; a part without ':' gives IndexOf -1, so the whole part is
                            // kept.
                            lst_Texts.Add(strPart.Substring(strPart.IndexOf(':') + 1));
                        }
                        sb.Append(HttpUtility.HtmlEncode(string.Join(", ", lst_Texts.ToArray())));
                        break;
                    }
                case "USERNAMESUGGESTIONBOX":
                case "MULTIENTITYSUGGESTIONBOX":
                    {
                        // The selected Item's DisplayValue, else the Field's DisplayValue, else its Value.
                        XPathNavigator xpDisplay = xpInputField == null ? null : xpInputField.SelectSingleNode("Item[translate(@Selected,'yes','YES')='YES']/DisplayValue");
                        if (xpDisplay == null && xpInputField != null) xpDisplay = xpInputField.SelectSingleNode("DisplayValue");
                        // The chosen text is HTML-encoded. When there is no DisplayValue, the
                        // decoded raw value is shown.
                        sb.Append(HttpUtility.HtmlEncode(xpDisplay == null ? HttpUtility.HtmlDecode(strValue) : xpDisplay.Value));
                        break;
                    }
                case "SELECTEDITOPTION":
                    if (xpInputField != null && xpInputField.SelectSingleNode("Value/Input/TextValue") != null)
                    {
                        // The TextValue's inner XML is appended as it is.
                        sb.Append(xpInputField.SelectSingleNode("Value/Input/TextValue").InnerXml);
                    }
                    break;
                case "TEXTAREA":
                    // The value is still entity-escaped from InnerXml, and line breaks become
                    // <br/> so multi-line text keeps its lines.
                    sb.Append(strValue.Replace("\n", "<br/>"));
                    break;
                case "RICHTEXTEDITOR":
                    // Decoding turns the stored, escaped HTML back into markup, so the rich text
                    // renders as formatted HTML.
                    sb.Append(HttpUtility.HtmlDecode(strValue));
                    break;
                case "BINDER":
                case "FILEBINDER":
                    {
                        // Binder fields are shown as a read-only binder control rather than as
                        // text. The pending markup is flushed first.
                        Binder objBinder = CreateBinder(xpConfigField, xpInputField, fName, strCtrlName, Binder.Modes.Readonly);
                        AddFieldMarkup(ref sb, objBinder, SectionIndex);
                        break;
                    }
                case "SUBFORM":
                    RenderSubForm(xpConfigField, xpInputField, fName, strCtrlName, ref sb, ref SectionIndex);
                    break;
                case "LISTCONTROL":
                    // A list field is shown as a non-editable list component over the same rows
                    // file used when editing.
                    AddFieldMarkup(ref sb, CreateListComponent(xpInputField, strCtrlName, false), SectionIndex);
                    break;
                default:
                    // Formatting applies only when formats exist, the value is non-empty,
                    // FormattingRequired is YES, and the data type is FLOAT, NUMERIC or INTEGER.
                    // FLOAT uses the float formatter, while NUMERIC and INTEGER use the numeric
                    // one.
                    if (strValue != "" && OrgFormatsObj != null && xpConfigField.GetAttribute("FormattingRequired", "").ToUpper() == "YES" && (strDataType == "FLOAT" || strDataType == "NUMERIC" || strDataType == "INTEGER"))
                    {
                        sb.Append(strDataType == "FLOAT" ? OrgFormatsObj.FormatFloatField(strValue, objCulture) : OrgFormatsObj.FormatNumericField(strValue, objCulture));
                    }
                    else
                    {
                        sb.Append(strValue);
                    }
                    break;
            }
        }

        /// <summary>The input control of a field in EDIT mode, registered in FieldInfo with its validators.</summary>
        private void RenderFieldControl(XPathNavigator xpConfigField, XPathNavigator xpInputField, XPathNavigator xpItemsNav, string fName, string strUIType, string strDataType, string strCtrlName, string strValue, bool bDisabled, ref StringBuilder sb, ref int SectionIndex, CultureInfo objCulture)
        {
            // Each case below follows the same pattern. It builds a control whose ID is the form
            // ID plus a type prefix plus the control name, adds it to that type's list, and
            // registers a Field and its validation under the same index. It then flushes the
            // markup, and where called, offers the control for focus before advancing the index.
            // The lists and indexes must stay in step, because the index is the control's position
            // in its list.
            string strCss = xpConfigField.GetAttribute("EditableCssClass", "") == "" ? "Text" : xpConfigField.GetAttribute("EditableCssClass", "");
            XPathNavigator xpValueNav = xpInputField == null ? null : xpInputField.SelectSingleNode("Value");
            int iWidth;
            switch (strUIType)
            {
                case "EDITBOX":
                case "TEXTAREA":
                    {
                        TextBox objTextBox = new TextBox();
                        bool bTextArea = strUIType == "TEXTAREA";
                        // IDs are built the same way on every request, so posted values and events
                        // reach the recreated controls.
                        objTextBox.ID = this.ID + (bTextArea ? "_TA_" : "_EB_") + strCtrlName;
                        objTextBox.Text = HttpUtility.HtmlDecode(strValue);
                        objTextBox.CssClass = strCss;
                        objTextBox.Enabled = !bDisabled;
                        if (!int.TryParse(xpConfigField.GetAttribute("ControlWidth", ""), out iWidth))
                        {
                            // Without a numeric ControlWidth, text areas get 32 columns and edit
                            // boxes 30. Text areas default to 5 rows.
                            iWidth = bTextArea ? 32 : 30;
                        }
                        objTextBox.Columns = iWidth;
                        // Text areas and edit boxes have separate counters. The index is read
                        // here, before either counter moves on.
                        int iIndex = bTextArea ? TextAreaIndex : EditBoxIndex;
                        if (bTextArea)
                        {
                            int iHeight;
                            objTextBox.TextMode = TextBoxMode.MultiLine;
                            objTextBox.Rows = int.TryParse(xpConfigField.GetAttribute("ControlHeight", ""), out iHeight) ? iHeight : 5;
                            TextAreaList.Add(objTextBox);
                        }
                        else
                        {
                            // Password boxes hide their text and ask the browser not to
                            // autocomplete.
                            if (xpConfigField.GetAttribute("TextMode", "").ToUpper() == Constants.Password)
                            {
                                objTextBox.TextMode = TextBoxMode.Password;
                                objTextBox.Attributes.Add("autocomplete", Constants.Off);
                            }
                            EditBoxList.Add(objTextBox);
                        }
                        FieldInfo.Add(new Field(fName, strUIType, iIndex, null, FieldSelectionType.NOTAPPLICABLE, -1, strDataType, OrgFormatsObj));
                        AddValidationInfo(xpConfigField, iIndex);
                        AddFieldMarkup(ref sb, objTextBox, SectionIndex);
                        int iMaxCount;
                        XPathNavigator xpLength = xpConfigField.SelectSingleNode("Validators/Validator[@Type='Length']");
                        // A Length validator with a positive MaxLength adds a counter label under
                        // the box. MaxCountInfo ties the label's index to the text control's index
                        // and type, with the maximum length.
                        if (xpLength != null && int.TryParse(xpLength.GetAttribute("MaxLength", ""), out iMaxCount) && iMaxCount > 0)
                        {
                            Label objMaxCount = new Label();
                            objMaxCount.ID = this.ID + "_MaxCount_" + strCtrlName;
                            objMaxCount.CssClass = "TextInstructions";
                            MaxCountLbl.Add(objMaxCount);
                            MaxCountInfoCls.Add(new MaxCountInfo(MaxCountLblIndex, iIndex, strUIType, iMaxCount));
                            MaxCountLblIndex++;
                            sb.Append("<br/>");
                            AddFieldMarkup(ref sb, objMaxCount, SectionIndex);
                        }
                        SetFieldFocus(strUIType, iIndex, bDisabled);
                        if (bTextArea) TextAreaIndex++; else EditBoxIndex++;
                        break;
                    }
                case "DROPDOWNLIST":
                    {
                        DropDownList objDDL = new DropDownList();
                        objDDL.ID = this.ID + "_DDL_" + strCtrlName;
                        objDDL.CssClass = strCss;
                        objDDL.Enabled = !bDisabled;
                        // The first entry has an empty value, so "nothing chosen" posts "". It
                        // carries the defaultoption class.
                        ListItem objDefault = new ListItem("--" + Localization.GetString("ALResource", this.TenantName, "PleaseSelectAValue_Shared") + "--", "");
                        objDefault.Attributes["class"] = "defaultoption";
                        objDDL.Items.Add(objDefault);
                        // Passing the stored value selects the matching item. When the value is
                        // empty, an item marked Selected="YES" is chosen instead.
                        AddListItems(objDDL.Items, xpItemsNav, strValue, false);
                        if (xpConfigField.GetAttribute("AutoPostBack", "").ToUpper() == "TRUE")
                        {
                            objDDL.AutoPostBack = true;
                            objDDL.SelectedIndexChanged += new EventHandler(DropDownList_SelectionChanged);
                        }
                        // Fields that conditions depend on post back on change, so conditions are
                        // checked again against the new choice.
                        AddConditionCheck(xpConfigField, objDDL, "onchange");
                        DDList.Add(objDDL);
                        FieldInfo.Add(new Field(fName, "DROPDOWNLIST", DDLIndex, null, FieldSelectionType.NOTAPPLICABLE, -1, strDataType));
                        AddValidationInfo(xpConfigField, DDLIndex);
                        AddFieldMarkup(ref sb, objDDL, SectionIndex);
                        SetFieldFocus("DROPDOWNLIST", DDLIndex, bDisabled);
                        DDLIndex++;
                        break;
                    }
                case "RADIOBUTTON":
                case "CHECKBOX":
                    {
                        ListControl objList;
                        int iColumnCount;
                        // A missing, non-numeric or non-positive ColumnCount gives 4 columns, and
                        // any count above 10 is capped at 10.
                        if (!int.TryParse(xpConfigField.GetAttribute("ColumnCount", ""), out iColumnCount) || iColumnCount <= 0)
                        {
                            iColumnCount = 4;
                        }
                        if (strUIType == "RADIOBUTTON")
                        {
                            RadioButtonList objRadio = new RadioButtonList();
                            objRadio.ID = this.ID + "_RB_" + strCtrlName;
                            objRadio.RepeatDirection = RepeatDirection.Horizontal;
                            objRadio.RepeatColumns = Math.Min(iColumnCount, 10);
                            objRadio.SelectedIndexChanged += new EventHandler(RadioButton_SelectionChanged);
                            RadioBtnList.Add(objRadio);
                            objList = objRadio;
                        }
                        else
                        {
                            CheckBoxList objCheck = new CheckBoxList();
                            objCheck.ID = this.ID + "_CB_" + strCtrlName;
                            objCheck.RepeatDirection = RepeatDirection.Horizontal;
                            objCheck.RepeatColumns = Math.Min(iColumnCount, 10);
                            ChkBoxList.Add(objCheck);
                            objList = objCheck;
                        }
                        objList.CssClass = strCss;
                        objList.Enabled = !bDisabled;
                        AddConditionCheck(xpConfigField, objList, "onclick");
                        // Radio buttons are selected by the stored value, while checkboxes only
                        // follow their Selected="YES" marks. Item values are passed through the
                        // special-character encoding for both.
                        AddListItems(objList.Items, xpItemsNav, strUIType == "RADIOBUTTON" ? strValue : null, true);
                        int iIndex = strUIType == "RADIOBUTTON" ? RadioBtnIndex : ChkBoxIndex;
                        FieldInfo.Add(new Field(fName, strUIType, iIndex, null, FieldSelectionType.NOTAPPLICABLE, -1, strDataType));
                        AddValidationInfo(xpConfigField, iIndex);
                        AddFieldMarkup(ref sb, objList, SectionIndex);
                        SetFieldFocus(strUIType, iIndex, bDisabled);
                        if (strUIType == "RADIOBUTTON") RadioBtnIndex++; else ChkBoxIndex++;
                        break;
                    }
                case "CALENDAR":
                    {
                        JCalendar objCal = new JCalendar();
                        objCal.ID = this.ID + "_JCAL_" + strCtrlName;
                        objCal.TenantName = this.TenantName;
                        objCal.DateFormat = OrgFormatsObj == null ? "" : OrgFormatsObj.ColumnDateFieldFormat;
                        objCal.ClearButton = xpConfigField.GetAttribute("ClearButton", "").ToUpper() == "TRUE" ? "Yes" : "No";
                        // The date is preset only when Day, Month and Year are all present.
                        // HiddenText keeps the "day month-name year" form, and Text shows the
                        // formatted date, or that same string when there are no formats.
                        if (xpInputField != null && xpInputField.GetAttribute("Day", "") != "" && xpInputField.GetAttribute("Month", "") != "" && xpInputField.GetAttribute("Year", "") != "")
                        {
                            objCal.HiddenText = xpInputField.GetAttribute("Day", "") + " " + GetMonthName(xpInputField.GetAttribute("Month", "")) + " " + xpInputField.GetAttribute("Year", "");
                            objCal.Text = OrgFormatsObj == null ? objCal.HiddenText : OrgFormatsObj.FormatDateField(objCal.HiddenText, objCulture);
                        }
                        if (bDisabled)
                        {
                            objCal.DisplayType = Constants.ReadOnly;
                        }
                        JCalList.Add(objCal);
                        FieldInfo.Add(new Field(fName, "CALENDAR", JCALIndex, null, FieldSelectionType.NOTAPPLICABLE, -1, strDataType));
                        AddValidationInfo(xpConfigField, JCALIndex);
                        // Records which section the calendar belongs to, keyed by field name,
                        // alongside the calendar dependency information added next.
                        HT_Calendar_SectionIndexID[fName] = SectionIndex;
                        AddCalendarDependencyInfo(xpConfigField, JCALIndex);
                        AddFieldMarkup(ref sb, objCal, SectionIndex);
                        SetFieldFocus("CALENDAR", JCALIndex, bDisabled);
                        JCALIndex++;
                        break;
                    }
                case "RANGECALENDAR":
                    {
                        JRangeCalendar objRange = new JRangeCalendar();
                        objRange.ID = this.ID + "_JRANGECAL_" + strCtrlName;
                        objRange.TenantName = this.TenantName;
                        objRange.DateFormat = OrgFormatsObj == null ? "" : OrgFormatsObj.ColumnDateFieldFormat;
                        if (xpInputField != null)
                        {
                            XPathNavigator xpFrom = xpInputField.SelectSingleNode("Value/FromDate");
                            XPathNavigator xpTo = xpInputField.SelectSingleNode("Value/ToDate");
                            objRange.HiddenTextFrom = xpFrom == null ? "" : xpFrom.Value;
                            objRange.HiddenTextTo = xpTo == null ? "" : xpTo.Value;
                            // Each end is formatted only when it is non-empty and formats exist.
                            // Otherwise the raw date string is shown.
                            objRange.TextDateFrom = (objRange.HiddenTextFrom == "" || OrgFormatsObj == null) ? objRange.HiddenTextFrom : OrgFormatsObj.FormatDateField(objRange.HiddenTextFrom, objCulture);
                            objRange.TextDateTo = (objRange.HiddenTextTo == "" || OrgFormatsObj == null) ? objRange.HiddenTextTo : OrgFormatsObj.FormatDateField(objRange.HiddenTextTo, objCulture);
                        }
                        if (bDisabled)
                        {
                            objRange.DisplayType = Constants.ReadOnly;
                        }
                        JRangeCalList.Add(objRange);
                        FieldInfo.Add(new Field(fName, "RANGECALENDAR", JRangeCalIndex, null, FieldSelectionType.NOTAPPLICABLE, -1, strDataType));
                        AddValidationInfo(xpConfigField, JRangeCalIndex);
                        AddFieldMarkup(ref sb, objRange, SectionIndex);
                        SetFieldFocus("RANGECALENDAR", JRangeCalIndex, bDisabled);
                        JRangeCalIndex++;
                        break;
                    }
                case "CURRENCY":
                    {
                        Currency objCurrency = new Currency();
                        objCurrency.Currency_DDList.ID = this.ID + "_CURDDL_" + strCtrlName;
                        objCurrency.Currency_EditBox.ID = this.ID + "_CUREB_" + strCtrlName;
                        objCurrency.Currency_EditBox.CssClass = strCss;
                        objCurrency.Currency_EditBox.Enabled = objCurrency.Currency_DDList.Enabled = !bDisabled;
                        // Split as in read-only mode: with two or more parts, the first preselects
                        // the currency, and the last part always fills the amount box.
                        string[] arr_Currency = HttpUtility.HtmlDecode(strValue).Split(arr_MultiselectDelimiter, StringSplitOptions.None);
                        AddListItems(objCurrency.Currency_DDList.Items, xpItemsNav, arr_Currency.Length > 1 ? arr_Currency[0] : null, false);
                        objCurrency.Currency_EditBox.Text = arr_Currency[arr_Currency.Length - 1];
                        CurrencyList.Add(objCurrency);
                        FieldInfo.Add(new Field(fName, "CURRENCY", CurrencyIndex, null, FieldSelectionType.NOTAPPLICABLE, -1, strDataType, OrgFormatsObj));
                        AddValidationInfo(xpConfigField, CurrencyIndex);
                        // The currency dropdown is added, followed by a non-breaking space, only
                        // when it has items. Otherwise only the amount box appears.
                        if (objCurrency.Currency_DDList.Items.Count > 0)
                        {
                            AddFieldMarkup(ref sb, objCurrency.Currency_DDList, SectionIndex);
                            sb.Append("&nbsp;");
                        }
                        AddFieldMarkup(ref sb, objCurrency.Currency_EditBox, SectionIndex);
                        SetFieldFocus("CURRENCY", CurrencyIndex, bDisabled);
                        CurrencyIndex++;
                        break;
                    }
                case "URL":
                    {
                        URL objURL = new URL();
                        string str_DisplayText = null;
                        string str_URL = null;
                        // The decoded value is split into display text and URL. The URL box comes
                        // first and the display-text box follows on the next line.
                        GetDisplayTextandURL(HttpUtility.HtmlDecode(strValue), ref str_DisplayText, ref str_URL);
                        objURL.URL_TextArea.ID = this.ID + "_URL_" + strCtrlName;
                        objURL.URL_TextArea.Text = str_URL;
                        objURL.URL_TextArea.CssClass = strCss;
                        objURL.DisplayText_EditBox.ID = this.ID + "_URLDT_" + strCtrlName;
                        objURL.DisplayText_EditBox.Text = str_DisplayText;
                        objURL.DisplayText_EditBox.CssClass = strCss;
                        objURL.URL_TextArea.Enabled = objURL.DisplayText_EditBox.Enabled = !bDisabled;
                        URLList.Add(objURL);
                        FieldInfo.Add(new Field(fName, "URL", URLIndex, null, FieldSelectionType.NOTAPPLICABLE, -1, strDataType));
                        AddValidationInfo(xpConfigField, URLIndex);
                        AddFieldMarkup(ref sb, objURL.URL_TextArea, SectionIndex);
                        sb.Append("<br/>");
                        AddFieldMarkup(ref sb, objURL.DisplayText_EditBox, SectionIndex);
                        URLIndex++;
                        break;
                    }
                case "USERNAMESUGGESTIONBOX":
                case "MULTIENTITYSUGGESTIONBOX":
                    {
                        ALSuggestionBox objSuggestion = new ALSuggestionBox();
                        bool bUser = strUIType == "USERNAMESUGGESTIONBOX";
                        objSuggestion.ID = this.ID + (bUser ? "_USB_" : "_MESB_") + strCtrlName;
                        objSuggestion.Enabled = !bDisabled;
                        if (xpInputField != null)
                        {
                            // A selected Item supplies the value and display text, with the value
                            // standing in for a missing DisplayValue. Without one, the Field's own
                            // Value and DisplayValue are used.
                            XPathNavigator xpSelected = xpInputField.SelectSingleNode("Item[translate(@Selected,'yes','YES')='YES']");
                            if (xpSelected != null)
                            {
                                objSuggestion.SelectedValue = xpSelected.SelectSingleNode("Value") == null ? "" : xpSelected.SelectSingleNode("Value").Value;
                                objSuggestion.SelectedText = xpSelected.SelectSingleNode("DisplayValue") == null ? objSuggestion.SelectedValue : xpSelected.SelectSingleNode("DisplayValue").Value;
                            }
                            else if (xpValueNav != null)
                            {
                                objSuggestion.SelectedValue = xpValueNav.Value;
                                XPathNavigator xpDisplay = xpInputField.SelectSingleNode("DisplayValue");
                                objSuggestion.SelectedText = xpDisplay == null ? xpValueNav.Value : xpDisplay.Value;
                            }
                        }
                        int iIndex = bUser ? UserNameSuggestionBoxIndex : MultiEntitySuggestionBoxIndex;
                        if (bUser) UserNameSuggestionBox.Add(objSuggestion); else MultiEntitySuggestionBox.Add(objSuggestion);
                        FieldInfo.Add(new Field(fName, strUIType, iIndex, null, FieldSelectionType.NOTAPPLICABLE, -1, strDataType));
                        AddValidationInfo(xpConfigField, iIndex);
                        AddFieldMarkup(ref sb, objSuggestion, SectionIndex);
                        if (bUser) UserNameSuggestionBoxIndex++; else MultiEntitySuggestionBoxIndex++;
                        break;
                    }
                case "TIMEPICKER":
                    {
                        ALTimePicker objTime = new ALTimePicker();
                        objTime.ID = this.ID + "_TP_" + strCtrlName;
                        objTime.SelectedValue = xpValueNav == null ? "" : xpValueNav.Value;
                        objTime.Enabled = !bDisabled;
                        ALTimePickers.Add(objTime);
                        FieldInfo.Add(new Field(fName, "TIMEPICKER", ALTimePickerIndex, null, FieldSelectionType.NOTAPPLICABLE, -1, strDataType));
                        AddValidationInfo(xpConfigField, ALTimePickerIndex);
                        AddFieldMarkup(ref sb, objTime, SectionIndex);
                        ALTimePickerIndex++;
                        break;
                    }
                case "RICHTEXTEDITOR":
                    {
                        CKEditorControl objEditor = new CKEditorControl();
                        objEditor.ID = this.ID + "_RTE_" + strCtrlName;
                        objEditor.Text = HttpUtility.HtmlDecode(strValue);
                        objEditor.Enabled = !bDisabled;
                        RichTextEditor.Add(objEditor);
                        FieldInfo.Add(new Field(fName, "RICHTEXTEDITOR", RichTextEditorIndex, null, FieldSelectionType.NOTAPPLICABLE, -1, strDataType));
                        AddValidationInfo(xpConfigField, RichTextEditorIndex);
                        AddFieldMarkup(ref sb, objEditor, SectionIndex);
                        RichTextEditorIndex++;
                        break;
                    }
                case "SELECTEDITOPTION":
                    {
                        SelectAndEditOption objSelectEdit = new SelectAndEditOption();
                        objSelectEdit.ID = this.ID + "_SEO_" + strCtrlName;
                        XPathNavigator xpText = xpInputField == null ? null : xpInputField.SelectSingleNode("Value/Input/TextValue");
                        objSelectEdit.Value = xpText == null ? "" : xpText.Value;
                        AddListItems(objSelectEdit.Items, xpItemsNav, null, false);
                        objSelectEdit.tb_SelectedValue.Enabled = !bDisabled;
                        SelectEditOption.Add(objSelectEdit);
                        FieldInfo.Add(new Field(fName, "SELECTEDITOPTION", SelectEditOptionIndex, null, FieldSelectionType.NOTAPPLICABLE, -1, strDataType));
                        AddValidationInfo(xpConfigField, SelectEditOptionIndex);
                        AddFieldMarkup(ref sb, objSelectEdit, SectionIndex);
                        SelectEditOptionIndex++;
                        break;
                    }
                case "FILEBROWSER":
                    {
                        FileUploadComponent objUpload = new FileUploadComponent();
                        objUpload.ID = this.ID + "_FU_" + strCtrlName;
                        // Any FileUploadType other than MULTIPLE, including none, gives a
                        // synchronous upload.
                        objUpload.FileUploadType = GetFieldSetting(xpConfigField, xpInputField, "FileUploadType").ToUpper() == "MULTIPLE" ? FileUploadComponent.FileUploadTypes.MULTIPLE : FileUploadComponent.FileUploadTypes.SYNCHRONOUS;
                        objUpload.ShowDescription = xpConfigField.GetAttribute("ShowDescription", "").ToUpper() == "TRUE";
                        objUpload.UploadFolder = DownloadFilePath;
                        // A reset, for every upload or for this field by name, clears the
                        // component's source XML path.
                        if (ResetFileUploadControls || ResetFileUploadControlList.Contains(fName))
                        {
                            objUpload.SourceXMLPath = null;
                        }
                        // The stored FILESYSTEM XML is written to the component's source file only
                        // when that file does not exist yet. A file already on disk is kept across
                        // post backs.
                        if (xpValueNav != null && xpValueNav.SelectSingleNode("FILESYSTEM") != null && !File.Exists(objUpload.SourceXMLPath))
                        {
                            File.WriteAllText(objUpload.SourceXMLPath, xpValueNav.SelectSingleNode("FILESYSTEM").OuterXml);
                        }
                        objUpload.Enabled = !bDisabled;
                        ALFileUploadComponent.Add(objUpload);
                        FieldInfo.Add(new Field(fName, "FILEBROWSER", ALFileUploadComponentIndex, null, FieldSelectionType.NOTAPPLICABLE, -1, strDataType));
                        AddValidationInfo(xpConfigField, ALFileUploadComponentIndex);
                        AddFieldMarkup(ref sb, objUpload, SectionIndex);
                        ALFileUploadComponentIndex++;
                        break;
                    }
                case "BINDER":
                case "FILEBINDER":
                    {
                        // A disabled binder is created read-only, otherwise in edit mode. The
                        // FieldInfo entry carries the binder's source XML path.
                        Binder objBinder = CreateBinder(xpConfigField, xpInputField, fName, strCtrlName, bDisabled ? Binder.Modes.Readonly : Binder.Modes.Edit);
                        objBinder.DeleteClick += new EventHandler(Binder_DeleteClick);
                        BinderList.Add(objBinder);
                        FieldInfo.Add(new Field(fName, strUIType, BinderIndex, objBinder.SourceXMLPath));
                        AddValidationInfo(xpConfigField, BinderIndex);
                        AddFieldMarkup(ref sb, objBinder, SectionIndex);
                        BinderIndex++;
                        break;
                    }
                case "SPECIALTYPE":
                    {
                        // The value shown in a div, kept in a hidden field, and the button (ALBUTTON,
                        // ALSMALLBUTTON) or link raising FormSpecialTypeClick, or opening URL.
                        XPathNavigator xpHidden = xpInputField == null ? null : xpInputField.SelectSingleNode("HiddenValue");
                        // The value is written into the div unencoded. The hidden input holds
                        // HiddenValue, attribute-encoded.
                        sb.Append("<div id=\"" + this.ID + "_Form_SpecialType_Div_" + strCtrlName + "\" class=\"Text\">" + strValue + "</div>");
                        sb.Append("<input type=\"hidden\" id=\"" + this.ID + "_Form_SpecialType_Hidden_" + strCtrlName + "\" value=\"" + (xpHidden == null ? "" : HttpUtility.HtmlAttributeEncode(xpHidden.Value)) + "\"/>");
                        string strType = GetFieldSetting(xpConfigField, xpInputField, "Type").ToUpper();
                        string strURL = GetFieldSetting(xpConfigField, xpInputField, "URL").Replace(Constants.ALTenantName, this.TenantName);
                        // The control posts back unless EventType is the URL type and a URL is
                        // actually set. Then a button gets the URL as its href, and a link
                        // navigates to it.
                        bool bPostBack = GetFieldSetting(xpConfigField, xpInputField, "EventType").ToUpper() != Constants.URL || strURL == "";
                        WebControl objSpecial;
                        if (strType == "ALBUTTON" || strType == Constants.ALSmallButton)
                        {
                            ALButton objButton = new ALButton();
                            objButton.UIType = strType == "ALBUTTON" ? ALButton.ALButtonType.ALButton : ALButton.ALButtonType.ALSmallButton;
                            objButton.Text = Localization.GetString("ALResource", this.TenantName, "SpecialTypeTextID", "Text", null, xpConfigField);
                            objButton.CommandName = GetFieldSetting(xpConfigField, xpInputField, "EventArgument");
                            if (bPostBack) objButton.Click += new EventHandler(Form_Click); else objButton.Attributes.Add("href", strURL);
                            objSpecial = objButton;
                        }
                        else
                        {
                            HyperlinkControl objLink = new HyperlinkControl();
                            objLink.Text = Localization.GetString("ALResource", this.TenantName, "SpecialTypeTextID", "Text", null, xpConfigField);
                            objLink.CssClass = Constants.TextLinkClass;
                            objLink.CommandName = GetFieldSetting(xpConfigField, xpInputField, "EventArgument");
                            objLink.DoEventHandling = bPostBack;
                            if (bPostBack) objLink.Click += new EventHandler(Form_Click); else objLink.NavigateUrl = strURL;
                            objSpecial = objLink;
                        }
                        objSpecial.ID = this.ID + "_Form_SpecialType_Button_" + strCtrlName;
                        objSpecial.Enabled = !bDisabled;
                        FieldInfo.Add(new Field(fName, "SPECIALTYPE", SpecialTypeIndex, null));
                        AddValidationInfo(xpConfigField, SpecialTypeIndex);
                        AddFieldMarkup(ref sb, objSpecial, SectionIndex);
                        SpecialTypeIndex++;
                        break;
                    }
                case "MULTISELECT":
                    RenderMultiSelect(xpConfigField, xpInputField, fName, strCtrlName, bDisabled, ref sb, ref SectionIndex);
                    break;
                case "SUBFORM":
                    RenderSubForm(xpConfigField, xpInputField, fName, strCtrlName, ref sb, ref SectionIndex);
                    break;
                case "LISTCONTROL":
                    {
                        ListComponent objList = CreateListComponent(xpInputField, strCtrlName, !bDisabled);
                        // The list component is inserted at ListComponentIndex, so its position in
                        // ListComponentList equals the index stored in FieldInfo.
                        ListComponentList.Insert(ListComponentIndex, objList);
                        FieldInfo.Add(new Field(fName, "LISTCONTROL", ListComponentIndex, objList.SearchResultXmlDocPath));
                        AddValidationInfo(xpConfigField, ListComponentIndex);
                        AddFieldMarkup(ref sb, objList, SectionIndex);
                        ListComponentIndex++;
                        break;
                    }
                default:
                    RenderFieldText(xpConfigField, xpInputField, xpItemsNav, fName, strUIType, strDataType, strCtrlName, strValue, ref sb, ref SectionIndex, objCulture);
                    break;
            }
        }

        /// <summary>
        /// A field other sections' or fields' conditions depend on (IsConditionAwareField) posts the
        /// form back through the hidden condition button when it changes, so the conditions are
        /// checked again on the values entered.
        /// </summary>
        private void AddConditionCheck(XPathNavigator xpConfigField, WebControl objControl, string EventName)
        {
            if (xpConfigField.GetAttribute("IsConditionAwareField", "").ToUpper() == "TRUE")
            {
                // setTimeout with 0 delays the post back until the current change or click event
                // has finished, then posts through the hidden condition button.
                objControl.Attributes[EventName] = "javascript:setTimeout(function(){__doPostBack('" + Hidden_CondAwareBtn.UniqueID + "','');},0);";
            }
        }

        /// <summary>Fills a list from the Item nodes (DisplayValue/DisplayTextID, Value, Selected="Yes").</summary>
        private void AddListItems(ListItemCollection Items, XPathNavigator xpItemsNav, string SelectedValue, bool EncodeValues)
        {
            XPathNodeIterator xpIter_Items = xpItemsNav.Select("Item");
            while (xpIter_Items.MoveNext())
            {
                XPathNavigator xpItemValue = xpIter_Items.Current.SelectSingleNode("Value");
                string strItemValue = xpItemValue == null ? "" : xpItemValue.Value;
                ListItem objItem = new ListItem(Localization.GetString("ALResource", this.TenantName, "DisplayTextID", null, "DisplayValue", xpIter_Items.Current),
                    EncodeValues ? ALSpecialCharHandling.EncodeSpecialCharactersToSpecificFormat(strItemValue) : strItemValue);
                // With SelectedValue null, only Selected="YES" marks count. Otherwise an item
                // matches on its raw value, and an empty SelectedValue falls back to the marks.
                // For example, SelectedValue "" with an item marked Selected="Yes" selects that
                // item.
                objItem.Selected = SelectedValue == null ? xpIter_Items.Current.GetAttribute("Selected", "").ToUpper() == "YES" : (strItemValue == SelectedValue || (SelectedValue == "" && xpIter_Items.Current.GetAttribute("Selected", "").ToUpper() == "YES"));
                Items.Add(objItem);
            }
        }

        /// <summary>Remembers the first enabled control of the form for the initial focus.</summary>
        private void SetFieldFocus(string UIType, int Index, bool Disabled)
        {
            // Only the first enabled control to call this is remembered, because the flag is
            // cleared. Types that never call it, such as URL or time pickers, never receive the
            // initial focus.
            if (SetFocus && !Disabled)
            {
                SetFocus = false;
                SetFocusUIType = UIType;
                SetFocusIndex = Index;
            }
        }

        /// <summary>Month name of a month number (1-12); a name is returned as it is.</summary>
        private static string GetMonthName(string Month)
        {
            int iMonth;
            // Invariant culture is used, so "3" always becomes "March" whatever the page culture.
            // Values outside 1-12 or non-numeric ones such as "Mar" come back unchanged.
            if (int.TryParse(Month, out iMonth) && iMonth >= 1 && iMonth <= 12)
            {
                return CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(iMonth);
            }
            return Month;
        }

        /// <summary>A binder for a BINDER/FILEBINDER field, reading its files from the input Field (Value or BinderXML).</summary>
        private Binder CreateBinder(XPathNavigator xpConfigField, XPathNavigator xpInputField, string fName, string strCtrlName, Binder.Modes Mode)
        {
            Binder objBinder = new Binder();
            objBinder.ID = this.ID + "_BINDER_" + strCtrlName;
            objBinder.TenantName = this.TenantName;
            objBinder.SolutionName = SolutionName;
            objBinder.Mode = Mode;
            objBinder.FieldName = xpConfigField.GetAttribute("FIELDNAME", "");
            objBinder.ConfigName = xpConfigField.GetAttribute("BinderConfigName", "");
            objBinder.ShowDescription = xpConfigField.GetAttribute("ShowDescription", "").ToUpper() == "TRUE";
            objBinder.Layout = xpConfigField.GetAttribute("Layout", "").ToUpper() == Constants.List ? Binder.LayoutType.List : Binder.LayoutType.CommaSeparated;
            // The binder starts over when all binders are reset or this field is named in the
            // reset list.
            objBinder.Reset = ResetBinders || ResetBinderList.Contains(fName);
            objBinder.ActionBarClick += new EventHandler(Binder_ActionBarClick);
            if (xpInputField != null)
            {
                // An existing file named by BinderXML wins. Otherwise the Value's inner XML is
                // used as input.
                if (File.Exists(xpInputField.GetAttribute("BinderXML", "")))
                {
                    objBinder.InputXML = xpInputField.GetAttribute("BinderXML", "");
                }
                else if (xpInputField.SelectSingleNode("Value") != null)
                {
                    objBinder.InputXML = xpInputField.SelectSingleNode("Value").InnerXml;
                }
            }
            // When no file exists at the binder's SourceXMLPath, its input XML is set to empty.
            if (!File.Exists(objBinder.SourceXMLPath))
            {
                objBinder.InputXML = "";
            }
            return objBinder;
        }

        /// <summary>
        /// A MULTISELECT field: the chosen values (ValueList/Value with Data and Text) kept in a
        /// selected-values file that GetValues reads, rendered as the additional fields render it.
        /// </summary>
        private void RenderMultiSelect(XPathNavigator xpConfigField, XPathNavigator xpInputField, string fName, string strCtrlName, bool bDisabled, ref StringBuilder sb, ref int SectionIndex)
        {
            string strListPath = DownloadFilePath + this.ID + "_" + strCtrlName + "_SelectedValues.xml";
            // An existing file named by SelectedValueListXML is used directly. Otherwise the
            // form's own file is rebuilt on the first request or when it is missing. On later post
            // backs the file on disk, with the user's changes, is kept.
            if (xpInputField != null && File.Exists(xpInputField.GetAttribute("SelectedValueListXML", "")))
            {
                strListPath = xpInputField.GetAttribute("SelectedValueListXML", "");
            }
            else if (!Page.IsPostBack || !File.Exists(strListPath))
            {
                StringBuilder sbList = new StringBuilder("<ValueList>");
                if (xpInputField != null && xpInputField.SelectSingleNode("Value") != null && xpInputField.SelectSingleNode("Value").Value != "")
                {
                    foreach (string strPart in xpInputField.SelectSingleNode("Value").Value.Split(arr_MultiselectDelimiter, StringSplitOptions.None))
                    {
                        // Each part splits at its first ':'. For example, "7:Red" writes <Value
                        // Data="7" ID="7" Text="Red"/>. A part without ':' puts the same text in
                        // Data, ID and Text.
                        string[] arr_IDText = strPart.Split(new char[] { ':' }, 2);
                        sbList.Append("<Value Data=\"" + HttpUtility.HtmlAttributeEncode(arr_IDText[0]) + "\" ID=\"" + HttpUtility.HtmlAttributeEncode(arr_IDText[0]) + "\" Text=\"" + HttpUtility.HtmlAttributeEncode(arr_IDText[arr_IDText.Length - 1]) + "\"/>");
                    }
                }
                sbList.Append("</ValueList>");
                File.WriteAllText(strListPath, sbList.ToString());
            }
            // A disabled field is passed as "YES" to the shared multiselect renderer, and an
            // enabled one as "".
            RenderMultiSelectControl(xpConfigField, fName, strListPath, bDisabled ? "YES" : "", ref sb, SectionIndex);
        }

        /// <summary>
        /// The list component of a LISTCONTROL field over a rows file: the file the Field's Source names
        /// (written back on post back), else the Field's Value written out when the page is first shown.
        /// </summary>
        private ListComponent CreateListComponent(XPathNavigator xpInputField, string strCtrlName, bool Editable)
        {
            ListComponent objList = new ListComponent();
            objList.ID = this.ID + "_LCMP_" + strCtrlName;
            objList.Editable = Editable;
            objList.SearchResultXmlDocPath = DownloadFilePath + objList.ID + "_Rows.xml";
            if (xpInputField != null && File.Exists(xpInputField.GetAttribute("Source", "")))
            {
                objList.SearchResultXmlDocPath = xpInputField.GetAttribute("Source", "");
            }
            else if (!Page.IsPostBack || !File.Exists(objList.SearchResultXmlDocPath))
            {
                // The first child element of Value is written as the rows file. When there is
                // none, an empty "<ROWS/>" document is written.
                XPathNavigator xpRows = xpInputField == null ? null : xpInputField.SelectSingleNode("Value/*");
                File.WriteAllText(objList.SearchResultXmlDocPath, xpRows == null ? "<ROWS/>" : xpRows.OuterXml);
            }
            return objList;
        }

        /// <summary>A SUBFORM field: a nested form of the same configuration showing the Field's own FieldList.</summary>
        private void RenderSubForm(XPathNavigator xpConfigField, XPathNavigator xpInputField, string fName, string strCtrlName, ref StringBuilder sb, ref int SectionIndex)
        {
            // Without a FieldList on the input Field, nothing is rendered and no FieldInfo entry
            // or index is used.
            if (xpInputField == null || xpInputField.SelectSingleNode("FieldList") == null)
            {
                return;
            }
            Form objSubForm = new Form();
            objSubForm.ID = this.ID + "_SF_" + strCtrlName;
            objSubForm.TenantName = this.TenantName;
            objSubForm.SessionID = this.SessionID;
            objSubForm.SolutionName = this.SolutionName;
            objSubForm.ShowActionBar = false;
            objSubForm.ConfigurationXMLType = this.ConfigurationXMLType;
            // The nested form reads the same configuration XML as this form, and its action bar is
            // hidden.
            objSubForm.ConfigurationXML = (string)ViewState["ConfigurationXML"];
            objSubForm.InputXMLType = InputType.InnerXML;
            if (objSubForm.ViewState["InputXML"] == null)
            {
                // The nested form's input is the Field's FieldList, set only when its view state
                // holds no input yet.
                objSubForm.ViewState["InputXML"] = xpInputField.SelectSingleNode("FieldList").OuterXml;
            }
            SubFormList.Add(objSubForm);
            FieldInfo.Add(new Field(fName, "SUBFORM", SubFormindex, null));
            AddFieldMarkup(ref sb, objSubForm, SectionIndex);
            SubFormindex++;
        }

        #endregion
    }
}

/*
 * Reads the current values of a form's child controls and turns them into strings ready to be sent
 * on. The main GetValues overload finds a field by name in FieldInfo, then uses that entry's
 * UIType to choose which control list to read and its Index to choose the control within it. It
 * builds one string per control type, using "$AL$" separators, small XML fragments or
 * invariant-culture numbers. The other overloads route through it, or read the field's stored
 * value from the input XML through GetFieldValueFromXML. Nearby helpers add Help panels to the
 * item containers in render order, return sub-forms by field name and collect filter values from
 * InputXML.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using Welbeza;
using System.Globalization;
using System.Data;
using System.Reflection;
using System.Resources;
using Welbeza.ALWebServiceInterface;
using Welbeza.CustomControls.HelperClasses;


namespace Welbeza.CustomControls
{
    public partial class Form : SquareBlankSection
    {
        #region "Class specific methods - Common Methods"
        // ------------ Class specific methods - Common Methods ----------------------Begin

        //This ensures whenever a new Help component needs to be added on the page as part of the controls render cycle . These help components  should be added from a controlled access point. 
        private void AddHelp(XPathNavigator xpHelpNav, ref StringBuilder sbItem, ref int SectionIndex)
        {
            XPathNavigator HeaderNav = xpHelpNav.SelectSingleNode("Header");
            XPathNavigator ContentNav = xpHelpNav.SelectSingleNode("Content");
            Help HelpContainer = null;
            if (ContentNav != null)
            {
                if (ContentNav.InnerXml != "" || !string.IsNullOrEmpty(ContentNav.GetAttribute("DisplayTextID", "")))
                {
                    HelpContainer = new Help();
                    // HelpIndex is a counter on the form that this method increments, so each Help
                    // on the form gets its own ID, such as "Help_" + form ID + "_1", then "_2".
                    HelpIndex++;
                    HelpContainer.ID = "Help_" + this.ID + "_" + HelpIndex.ToString();

                    if (HeaderNav != null)
                    {
                        // The comparison ignores case because the attribute is upper-cased; any
                        // value other than HTML keeps the Help control's default heading mode.
                        if (HeaderNav.GetAttribute("HeadingDisplayMode", "").ToUpper() == "HTML")
                        {
                            HelpContainer.HeadingDisplayMode = Help.DisplayModeEnum.HTML;
                        }
                        // The heading text comes from the ALResource localization lookup for the
                        // tenant. It receives the Header node, the whole help node and the form's
                        // placeholders.
                        HelpContainer.Heading = Localization.GetStringEx("ALResource", base.TenantName, "DisplayTextID",null, "Header", HeaderNav, xpHelpNav, this.PlaceHoldersForLocalization);
                        
                    }
                    if (ContentNav.GetAttribute("ContentDisplayMode", "").ToUpper() == "HTML")
                    {
                        HelpContainer.ContentDisplayMode = Help.DisplayModeEnum.HTML;
                    }
                    HelpContainer.Content = Localization.GetStringEx("ALResource", base.TenantName, "DisplayTextID", null, "Content", ContentNav, xpHelpNav, this.PlaceHoldersForLocalization);
                    
                    HelpContainer.TenantName = base.TenantName;

                    // When sbItem holds text, that text is written out as a literal just before
                    // the Help and the builder is cleared. When sbItem is empty, only the Help is
                    // added.
                    if (sbItem.Length > 0)
                    {
                        if (SectionIndex == -1)
                        {
                            this.ItemContainer.Controls.Add(new LiteralControl(sbItem.ToString()));
                            this.ItemContainer.Controls.Add(HelpContainer);
                        }
                        else
                        {
                            this.Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sbItem.ToString()));
                            this.Sections[SectionIndex].ItemContainer.Controls.Add(HelpContainer);
                        }
                        // Clearing the builder here changes the caller's StringBuilder, so the
                        // caller keeps appending after the Help.
                        sbItem.Remove(0, sbItem.Length);
                    }
                    else
                    {
                        if (SectionIndex == -1)
                        {
                            this.ItemContainer.Controls.Add(HelpContainer);
                        }
                        else
                        {
                            this.Sections[SectionIndex].ItemContainer.Controls.Add(HelpContainer);
                        }
                    }

                }
            }
            ContentNav = null;
            HeaderNav = null;
        }

        //Gets the Value of the SubForm
        public Form GetSubFormControl(string FieldName)
        {
            // Searches FieldInfo in order and stops at the first entry whose FieldName matches
            // exactly, with case counted. That entry's Index selects the sub-form from
            // SubFormList. The method returns null when FieldInfo is null or when no field
            // matches.
            if (FieldInfo != null)
            {
                for (int i = 0; i < FieldInfo.Count; i++)
                {
                    if (FieldInfo[i].FieldName == FieldName)
                    {
                        return this.SubFormList[FieldInfo[i].Index];
                    }
                }
            }
            return null;
        }
        #endregion
        // ------------ Class specific methods - Common Methods ----------------------End


        #region "Class specific methods - Filter List"
        // ------------ Class specific methods - Filter List ----------------------Begin

        //Get values for All FIlters
        public void GetFilterValues(bool GetAllValues,out List<FilterInfo> FilterList)
        {
             XPathDocument xpDOC = null;
            XPathNavigator xpNav = null;
            XPathNodeIterator xpNIter = null;
            FilterList = new List<FilterInfo>();
            // InputXML is parsed here as an XML string, not as a file path. Malformed XML makes
            // XPathDocument throw.
            xpDOC = new XPathDocument(new StringReader(InputXML));
            xpNav = xpDOC.CreateNavigator();
            xpNav = xpNav.SelectSingleNode("FieldList/FilterList");
            if (xpNav != null)
            {
                xpNIter = xpNav.Select("Filter");
                while (xpNIter.MoveNext())
                {
                    if (GetAllValues || (xpNIter.Current.GetAttribute("Visited", "").ToUpper() == "YES"))
                    {
                        // for all hidden filters or filters that have been set on beforequery event
                        FilterList.Add(new FilterInfo(xpNIter.Current.GetAttribute("Value", ""), xpNIter.Current.GetAttribute("PrimaryKey", "")));
                    }
                }
            }
        }
        #endregion
        // ------------ Class specific methods - Filter List ----------------------End


        #region "Class specific methods - Get Field Values and Field Selection Value"
        // ------------ Class specific methods - Get Field Values and Field Selection Value ----------------------Begin

        /// <summary>
        /// This returns a comma-delimited list of the URL'S values corresponding to the specified input field.
        /// This method will return all the values among multiple selections.
        /// </summary>
        /// <param name="InputFieldName"></param>
        /// <returns></returns>
        public string GetValues(string InputFieldName)
        {
            Form.FieldSelectionType SelectionFlag;

            // SelectionFlag is thrown away: this overload gives only the value and reads the
            // changed-only view (GetAllValues false).
            return GetValues(InputFieldName, false, out SelectionFlag);
        }

        /// <summary>
        /// This returns the value of specific List NODE NAME present in input XML 
        /// This method will return all the values among multiple selections.
        /// </summary>
        /// <param name="InputFieldName"></param>
        /// <returns></returns>
        public string GetValues(string InputFieldName, string FilterValue)
        {
            // This overload does not read the controls at all. The value comes from the input XML
            // through GetFieldValueFromXML with the given filter.
            return GetFieldValueFromXML(InputFieldName, FilterValue);
        }

        /// <summary>
        /// This returns a comma-delimited list of the URL'S values corresponding to the specified input field.
        /// This method can return all the values among multiple selections if the boolean specifies.
        /// </summary>
        /// <param name="InputFieldName"></param>
        /// <returns></returns>
        public string GetValues(string InputFieldName, bool GetAllValues, out Form.FieldSelectionType SelectionType)
        {
            int i = 0, j = 0;
            string strValue = null;

            string strUIType = null;
            string strDataType = null;

            XPathDocument xpDOC = null;
            XPathNavigator xpNav = null;
            XPathNodeIterator xpNIter = null;
            string[] strSplitDate = null;

            XPathDocument xpDOC_Value = null;
            XPathNavigator xpNav_Value = null;
            XmlDocument XmlDoc = null;
            CultureInfo ochk_CultureInfo = null;
            Object objCultureSpecificValue = null;

            SelectionType = FieldSelectionType.NOTAPPLICABLE;
            if (FieldInfo == null)
            {
                return null;
            }
            // A linear search: after the loop, i equals FieldInfo.Count when there was no match,
            // which the next check uses. If names repeat, the first entry wins.
            for (i = 0; i < FieldInfo.Count; i++)
            {
                if (FieldInfo[i].FieldName == InputFieldName)
                {
                    break;
                }
            }

            if (i < FieldInfo.Count)
            {
                // SelectionIndex -1 means the field has no selection checkbox. Any other value
                // indexes FieldSel_CheckBoxList, and that checkbox's Checked state is reported
                // through SelectionType.
                if (FieldInfo[i].SelectionIndex == -1)
                {
                    SelectionType = Form.FieldSelectionType.NOTAPPLICABLE;
                }
                else
                {
                    if (FieldSel_CheckBoxList[FieldInfo[i].SelectionIndex].Checked)
                    {
                        SelectionType = Form.FieldSelectionType.CHECKED;
                    }
                    else
                    {
                        SelectionType = Form.FieldSelectionType.UNCHECKED;
                    }
                }

                strUIType = FieldInfo[i].UIType;
                // j is an index into the control list that matches this field's UIType
                // (EditBoxList, DDList, URLList and so on), not into FieldInfo.
                j = FieldInfo[i].Index;
                strDataType = FieldInfo[i].DataType;

                // A null DataType becomes "" so that the switch on it falls through to the
                // plain-text default, and so that ToUpper in the CHECKBOX case does not throw.
                if (strDataType == null)
                {
                    strDataType = "";
                }

                switch (strUIType)
                {
                    case "EDITBOX":
                        switch (strDataType)
                        {
                            case "FLOAT":
                                // Empty or whitespace-only text gives "" without any parsing.
                                if (!string.IsNullOrEmpty(EditBoxList[j].Text.Trim()))
                                {
                                    string display_value = null;
                                    Localization Loczn = new Localization(base.TenantName);

                                    display_value = EditBoxList[j].Text.Trim();

                                    //1. Call localization function to convert local to invariant for further processing of floats
                                    Loczn.ConvertDisplayNumberToStdFormat(ref display_value);
                                    // The culture starts from the form's CultureInformation. Its
                                    // decimal digits and separators are then overwritten with the
                                    // field's own formats, or, when the field has none, with the
                                    // organisation's formats. int.Parse throws a FormatException
                                    // if the digits setting is not a whole number.
                                    ochk_CultureInfo = new CultureInfo(this.CultureInformation);
                                    if (FieldInfo[i].FormatsObj != null)
                                    {
                                        ochk_CultureInfo.NumberFormat.NumberDecimalDigits = int.Parse(FieldInfo[i].FormatsObj.ColumnFloatDecimalDigits);
                                        ochk_CultureInfo.NumberFormat.NumberDecimalSeparator = FieldInfo[i].FormatsObj.ColumnFloatDecimalSeparator;
                                        ochk_CultureInfo.NumberFormat.NumberGroupSeparator = FieldInfo[i].FormatsObj.ColumnFloatGroupSeparator;

                                        //2. Float Field 
                                        // Result= 1121231241.456233 or 1,121,231,241.456233 or 1,121,231,241.456233456354
                                        display_value = FieldInfo[i].FormatsObj.FormatFloatField(display_value, ochk_CultureInfo);
                                    }
                                    else
                                    {
                                        ochk_CultureInfo.NumberFormat.NumberDecimalDigits = int.Parse(OrgFormatsObj.ColumnFloatDecimalDigits);
                                        ochk_CultureInfo.NumberFormat.NumberDecimalSeparator = OrgFormatsObj.ColumnFloatDecimalSeparator;
                                        ochk_CultureInfo.NumberFormat.NumberGroupSeparator = OrgFormatsObj.ColumnFloatGroupSeparator;

                                        //2. Float Field 
                                        // Result= 1121231241.456233 or 1,121,231,241.456233 or 1,121,231,241.456233456354
                                        display_value = OrgFormatsObj.FormatFloatField(display_value, ochk_CultureInfo);
                                    }
                                    //3. Convert in terms of Invariant Culture (as it will be saved in the Database)
                                    objCultureSpecificValue = Convert.ChangeType(display_value, typeof(decimal), ochk_CultureInfo);

                                    // The decimal is written with the invariant culture, not
                                    // ochk_CultureInfo.
                                    strValue = Convert.ToString(objCultureSpecificValue, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    strValue = "";
                                }
                                break;
                            case "NUMERIC":
                            case "INTEGER":
                                // Empty text leaves strValue null here (it is not set to ""), so
                                // the method returns null for an empty numeric or integer box.
                                if (!string.IsNullOrEmpty(EditBoxList[j].Text.Trim()))
                                {
                                    ochk_CultureInfo = new CultureInfo(this.CultureInformation);
                                    // Parses to Int64 with the form's culture. For example, "42"
                                    // gives "42". Text with a decimal part, or text that is not a
                                    // number, throws a FormatException, and a value outside the
                                    // Int64 range throws an OverflowException.
                                    objCultureSpecificValue = Convert.ChangeType(EditBoxList[j].Text.Trim(), typeof(Int64), ochk_CultureInfo);
                                    strValue = objCultureSpecificValue.ToString();
                                }
                                break;
                            default:
                                strValue = EditBoxList[j].Text.Trim();
                                break;
                        }
                        break;
                    case "URL":
                        strValue = "";
                        // The result is the trimmed URL text, followed by "$SAS$URLSeperator$SAS$"
                        // and the display text when display text is present. When the URL box is
                        // empty, the result is "" even if display text was entered.
                        if (!string.IsNullOrEmpty(URLList[j].URL_TextArea.Text.Trim()))
                        {
                            strValue = URLList[j].URL_TextArea.Text.Trim();
                            if (!string.IsNullOrEmpty(URLList[j].DisplayText_EditBox.Text.Trim()))
                            {
                                strValue += "$SAS$URLSeperator$SAS$"+URLList[j].DisplayText_EditBox.Text.Trim();
                            }
                            
                        }
                        break;
                    case "TEXTAREA":
                        strValue = TextAreaList[j].Text.Trim();
                        break;
                    case "DROPDOWNLIST":
                        // The selected value is trimmed; the displayed item text is not used.
                        strValue = DDList[j].SelectedValue.Trim();
                        break;
                    case "CALENDAR":
                        // HiddenText is expected to hold three space-separated parts: day, month
                        // name and year. For a value "d m y", the result is "d m y$d/" +
                        // GetMonth(m) + "/y$0:0:0". The original text is kept in front, and a
                        // midnight time is appended.
                        strValue = JCalList[j].HiddenText;
                        strSplitDate = strValue.Split(' ');

                        // With fewer than three parts, the raw hidden text is returned unchanged,
                        // with no "$" suffix.
                        if (strSplitDate == null || strSplitDate.Length < 3)
                            break;

                        strValue = strValue + "$" + strSplitDate[0] + "/" + GetMonth(strSplitDate[1]) + "/" + strSplitDate[2] + "$" + "0" + ":" + "0" + ":" + "0";
                        break;
                    case "RANGECALENDAR":
                        StringBuilder sbRangeCalendar = null;
                        string strFromDateRangeCalendar = null;
                        string strToDateRangeCalendar = null;
                        string[] strFromSplitDate = null;
                        string[] strToSplitDate = null;
                        sbRangeCalendar = new StringBuilder();

                        strFromDateRangeCalendar = JRangeCalList[j].HiddenTextFrom;
                        strToDateRangeCalendar = JRangeCalList[j].HiddenTextTo;
                        // Each end of the range is handled on its own, like the CALENDAR case but
                        // with no time part. An end with fewer than three parts is passed through
                        // raw.
                        strFromSplitDate = strFromDateRangeCalendar.Split(' ');
                        strToSplitDate = strToDateRangeCalendar.Split(' ');

                        if (strFromSplitDate != null && strFromSplitDate.Length >= 3)
                            strFromDateRangeCalendar = strFromDateRangeCalendar + "$" + strFromSplitDate[0] + "/" + GetMonth(strFromSplitDate[1]) + "/" + strFromSplitDate[2];

                        if (strToSplitDate != null && strToSplitDate.Length >= 3)
                            strToDateRangeCalendar = strToDateRangeCalendar + "$" + strToSplitDate[0] + "/" + GetMonth(strToSplitDate[1]) + "/" + strToSplitDate[2];

                        // The range is returned as an XML fragment with FromDate and ToDate
                        // elements. The values are inserted without XML escaping.
                        sbRangeCalendar.AppendFormat("<FromDate>{0}</FromDate><ToDate>{1}</ToDate>", strFromDateRangeCalendar, strToDateRangeCalendar);
                        strValue = sbRangeCalendar.ToString();
                        sbRangeCalendar = null;
                        break;
                    case "MULTISELECT":
                        // ValueListXML holds a file path. When the path is empty or the file does
                        // not exist, strValue stays null.
                        if (FieldInfo[i].ValueListXML != null && FieldInfo[i].ValueListXML != "" && File.Exists(FieldInfo[i].ValueListXML))
                        {
                            xpDOC = new XPathDocument(FieldInfo[i].ValueListXML);
                            xpNav = xpDOC.CreateNavigator();
                            xpNIter = xpNav.Select("ValueList/Value");
                            // When the file has no ValueList/Value nodes, strValue also stays
                            // null.
                            if (xpNIter.Count >= 1)
                            {
                                strValue = "";
                                while (xpNIter.MoveNext())
                                {
                                    // CurrentPosition counts from 1, so the first Data value is
                                    // not preceded by the delimiter. Values "a", "b" and "c"
                                    // become "a" + delimiter + "b" + delimiter + "c", using the
                                    // first entry of arr_MultiselectDelimiter.
                                    if (xpNIter.CurrentPosition == 1)
                                    {
                                        strValue = xpNIter.Current.GetAttribute("Data", "").Trim();

                                    }
                                    else
                                    {
                                        strValue = strValue + arr_MultiselectDelimiter[0] + xpNIter.Current.GetAttribute("Data", "").Trim();
                                    }
                                }
                            }
                            xpNIter = null;
                            xpNav = null;
                            xpDOC = null;
                        }
                        break;
                    case "CURRENCY":
                        // With no currency codes in the dropdown, the raw edit box text is
                        // returned, untrimmed and unparsed.
                        if (CurrencyList[j].Currency_DDList.Items.Count != 0)
                        {
                            if (!string.IsNullOrEmpty(CurrencyList[j].Currency_EditBox.Text.Trim()))
                            {
                                string display_value = null;
                                Localization Loczn = new Localization(base.TenantName);

                                display_value = CurrencyList[j].Currency_EditBox.Text.Trim();

                                //1. Call localization function to convert local to invariant for further processing of currencys
                                Loczn.ConvertDisplayNumberToStdFormat(ref display_value);
                                // Follows the same steps as the FLOAT case, but uses the currency
                                // digits and separators and FormatCurrencyField. Invalid digits or
                                // text throw in the same way.
                                ochk_CultureInfo = new CultureInfo(this.CultureInformation);
                                if (FieldInfo[i].FormatsObj != null)
                                {
                                    ochk_CultureInfo.NumberFormat.NumberDecimalDigits = int.Parse(FieldInfo[i].FormatsObj.ColumnCurrencyDecimalDigits);
                                    ochk_CultureInfo.NumberFormat.NumberDecimalSeparator = FieldInfo[i].FormatsObj.ColumnCurrencyDecimalSeparator;
                                    ochk_CultureInfo.NumberFormat.NumberGroupSeparator = FieldInfo[i].FormatsObj.ColumnCurrencyGroupSeparator;

                                    display_value = FieldInfo[i].FormatsObj.FormatCurrencyField(display_value, ochk_CultureInfo);
                                }
                                else
                                {
                                    ochk_CultureInfo.NumberFormat.NumberDecimalDigits = int.Parse(OrgFormatsObj.ColumnCurrencyDecimalDigits);
                                    ochk_CultureInfo.NumberFormat.NumberDecimalSeparator = OrgFormatsObj.ColumnCurrencyDecimalSeparator;
                                    ochk_CultureInfo.NumberFormat.NumberGroupSeparator = OrgFormatsObj.ColumnCurrencyGroupSeparator;
                                    display_value = OrgFormatsObj.FormatCurrencyField(display_value, ochk_CultureInfo);
                                }

                                objCultureSpecificValue = Convert.ChangeType(display_value, typeof(decimal), ochk_CultureInfo);

                                // The result is the currency code, then "$AL$", then the amount.
                                // For example, code "USD" and amount 12.5 give "USD$AL$12.5". The
                                // amount is written with decimal's parameterless ToString.
                                strValue = CurrencyList[j].Currency_DDList.SelectedValue + "$AL$" + objCultureSpecificValue.ToString();

                            }
                            else
                            {
                                strValue = "";
                            }
                        }
                        else
                        {
                            strValue = CurrencyList[j].Currency_EditBox.Text;
                        }

                        break;
                    case "BINDER":
                    case "FILEBINDER":
                        // When the ValueListXML file exists, the result is the inner XML of the
                        // first BINDER element found anywhere in it, or "" when there is none.
                        // When the path is empty or the file does not exist, strValue stays null.
                        if (FieldInfo[i].ValueListXML != null && FieldInfo[i].ValueListXML != "" && File.Exists(FieldInfo[i].ValueListXML))
                        {
                            xpDOC = new XPathDocument(FieldInfo[i].ValueListXML);
                            xpNav = xpDOC.CreateNavigator();
                            XPathNavigator xpValue = null;
                            strValue = "";
                            xpValue = xpNav.SelectSingleNode("//BINDER");
                            if (xpValue != null)
                            {
                                strValue = xpValue.InnerXml;
                            }
                            else
                            {
                                strValue = "";
                            }
                            xpValue = null;
                            xpNav = null;
                            xpDOC = null;
                        }
                        break;
                    case "RADIOBUTTON":
                        strValue = RadioBtnList[j].SelectedValue;
                        // Decoding happens before the emptiness check. A null or empty result
                        // becomes "", and any other result is trimmed.
                        strValue = ALSpecialCharHandling.DecodeSpecialCharactersToSpecificFormat(strValue);
                        if (strValue != null && strValue != "")
                        {
                            strValue = strValue.Trim();
                        }
                        else
                        {
                            strValue = "";
                        }
                        break;
                    case "CHECKBOX":
                        strValue = "";

                        // Each selected item's trimmed and decoded value is joined with "$AL$".
                        // For example, selected items "A" and "C" give "A$AL$C". The strValue ==
                        // "" test marks the first selected item, which gets no separator.
                        foreach (ListItem myListItem in ChkBoxList[j].Items)
                        {
                            if (myListItem.Selected == true)
                            {
                                if (strValue != null && strValue == "")
                                {
                                    strValue = ALSpecialCharHandling.DecodeSpecialCharactersToSpecificFormat(myListItem.Value.Trim());
                                }
                                else
                                {
                                    strValue = strValue + "$AL$" + ALSpecialCharHandling.DecodeSpecialCharactersToSpecificFormat(myListItem.Value.Trim());
                                }
                            }
                        }
                        if (strValue != null && strValue != "")
                        {
                            strValue = strValue.Trim();
                        }
                        else
                        {
                            strValue = "";
                        }
                        // With data type BOOLEAN (in any case) and nothing selected, the result is
                        // "0" rather than "".
                        if (strDataType.ToUpper() == "BOOLEAN" && string.IsNullOrEmpty(strValue))
                        {
                            //Added to send the unchecked value for the boolean string if the checkbox control is not selected
                            strValue = "0";
                        }
                        break;
                    case "LISTCONTROL":
                        // The ValueListXML file must exist for any value to be read, even though
                        // this case does not open it. When it is missing, strValue stays null.
                        if (FieldInfo[i].ValueListXML != null && FieldInfo[i].ValueListXML != "" && File.Exists(FieldInfo[i].ValueListXML))
                        {
                            if (GetAllValues == true)
                            {
                                // The list component is called by reflection, by method name. If
                                // the component's type has no public instance method with that
                                // name, InvokeMember throws. GetAllValues chooses the full
                                // search-result document. Otherwise the operation document is
                                // used, which GetOMOperationXmlDoc returns. Either way, the result
                                // is the inner XML of the document's first child, or "" when there
                                // is none.
                                XmlDoc = (XmlDocument)ListComponentList[j].GetType().InvokeMember("GetUpdateSearchResultXmlDoc", BindingFlags.InvokeMethod, null, ListComponentList[j], null);
                                if (XmlDoc != null && XmlDoc.FirstChild != null)
                                {
                                    strValue = XmlDoc.FirstChild.InnerXml;
                                }
                                else
                                {
                                    strValue = string.Empty;
                                }
                            }
                            else
                            {
                                XmlDoc = (XmlDocument)ListComponentList[j].GetType().InvokeMember("GetOMOperationXmlDoc", BindingFlags.InvokeMethod, null, ListComponentList[j], null);
                                if (XmlDoc != null && XmlDoc.FirstChild != null)
                                {
                                    strValue = XmlDoc.FirstChild.InnerXml;
                                }
                                else
                                {
                                    strValue = string.Empty;
                                }
                            }
                        }
                        break;
                    case "USERNAMESUGGESTIONBOX":
                        strValue = "";
                        // An empty selection gives "". Otherwise the stored value is read again
                        // from the form's InputXML in ViewState, so it can be compared with the
                        // current selection.
                        if (!string.IsNullOrEmpty(UserNameSuggestionBox[j].SelectedValue))
                        {
                            if (InputXMLType == Form.InputType.XMLPath)
                            {
                                // With the XMLPath input type, ViewState holds a file path. Its
                                // tenant placeholder segment is replaced with the tenant name
                                // before the file is loaded. Otherwise ViewState holds the XML
                                // text itself.
                                xpDOC_Value = new XPathDocument(((string)this.ViewState["InputXML"]).Replace("\\$ALTENANTNAME$\\", "\\" + base.TenantName + "\\"));
                            }
                            else
                            {
                                xpDOC_Value = new XPathDocument(new StringReader(((string)this.ViewState["InputXML"])));
                            }
                            // The field name is placed directly inside the XPath literal, and the
                            // stored entry is the field's Item child.
                            xpNav_Value = xpDOC_Value.CreateNavigator().SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "']/Item");
                            //check if there and validate if it contains empty value then  don't append extra values in it else append the extra values for comparision sack
                            if (xpNav_Value != null && !string.IsNullOrEmpty(xpNav_Value.SelectSingleNode("Value").Value))
                            {
                                // When the selection differs from a non-empty stored value, four
                                // parts are returned: the new value, its display text, the old
                                // value and its display text. For example:
                                // "u2$AL$Name2$AL$u1$AL$Name1".
                                if (UserNameSuggestionBox[j].SelectedValue != xpNav_Value.SelectSingleNode("Value").Value)
                                {
                                    strValue = UserNameSuggestionBox[j].SelectedValue + "$AL$" + UserNameSuggestionBox[j].SelectedText;
                                    strValue = strValue + "$AL$" + xpNav_Value.SelectSingleNode("Value").Value + "$AL$" + xpNav_Value.SelectSingleNode("DisplayValue").Value;
                                }
                                else if (UserNameSuggestionBox[j].SelectedValue == xpNav_Value.SelectSingleNode("Value").Value)
                                {
                                    // When the selection matches the stored value, the result is
                                    // the stored Value and DisplayValue pair, such as
                                    // "u1$AL$Name1".
                                    strValue = xpNav_Value.SelectSingleNode("Value").Value + "$AL$" + xpNav_Value.SelectSingleNode("DisplayValue").Value;
                                }
                            }
                            else
                            {
                                // When there is no stored Item or its Value is empty, the result
                                // is just the new value and its display text.
                                strValue = UserNameSuggestionBox[j].SelectedValue + "$AL$" + UserNameSuggestionBox[j].SelectedText;
                            }
                        }
                        break;
                    
                    case "TIMEPICKER":
                        strValue = "";
                        // Like the suggestion boxes, this reloads InputXML from ViewState. Here,
                        // however, the stored Value sits directly under the Field node, not under
                        // Item, and the returned string has a single part with no "$AL$" pairs.
                        if (!string.IsNullOrEmpty(ALTimePickers[j].SelectedValue))
                        {
                            if (InputXMLType == Form.InputType.XMLPath)
                            {
                                xpDOC_Value = new XPathDocument(((string)this.ViewState["InputXML"]).Replace("\\$ALTENANTNAME$\\", "\\" + base.TenantName + "\\"));
                            }
                            else
                            {
                                xpDOC_Value = new XPathDocument(new StringReader(((string)this.ViewState["InputXML"])));
                            }
                            xpNav_Value = xpDOC_Value.CreateNavigator().SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "']");

                            //check if there and validate if it contains empty value then  don't append extra values in it else append the extra values for comparision sack
                            if (xpNav_Value != null && xpNav_Value.SelectSingleNode("Value") != null)
                            {
                                // In every branch below, the string returned is the same text as
                                // the picker's selected value.
                                if (!string.IsNullOrEmpty(xpNav_Value.SelectSingleNode("Value").Value))
                                {
                                    if (ALTimePickers[j].SelectedValue != xpNav_Value.SelectSingleNode("Value").Value)
                                    {
                                        strValue = ALTimePickers[j].SelectedValue;//This has to be a 24 format time XX:00:00
                                    }
                                    else if (ALTimePickers[j].SelectedValue == xpNav_Value.SelectSingleNode("Value").Value)
                                    {
                                        strValue = xpNav_Value.SelectSingleNode("Value").Value;
                                    }
                                }
                                else
                                {
                                    strValue = ALTimePickers[j].SelectedValue;//This has to be a 24 format time XX:00:00
                                }
                            }
                            else
                            {
                                strValue = ALTimePickers[j].SelectedValue;//This has to be a 24 format time XX:00:00
                            }
                        }
                        break;
                    case "MULTIENTITYSUGGESTIONBOX":
                        strValue = "";
                        // The same reload and compare steps as USERNAMESUGGESTIONBOX, with one
                        // difference. When the selection matches the stored value, the result is
                        // the current value and text, not the stored pair.
                        if (!string.IsNullOrEmpty(MultiEntitySuggestionBox[j].SelectedValue))
                        {
                            if (InputXMLType == Form.InputType.XMLPath)
                            {
                                xpDOC_Value = new XPathDocument(((string)this.ViewState["InputXML"]).Replace("\\$ALTENANTNAME$\\", "\\" + base.TenantName + "\\"));
                            }
                            else
                            {
                                xpDOC_Value = new XPathDocument(new StringReader(((string)this.ViewState["InputXML"])));
                            }
                            xpNav_Value = xpDOC_Value.CreateNavigator().SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "']/Item");
                            //check if there and validate if it contains empty value then  don't append extra values in it else append the extra values for comparision sack
                            if (xpNav_Value != null && !string.IsNullOrEmpty(xpNav_Value.SelectSingleNode("Value").Value))
                            {
                                if (MultiEntitySuggestionBox[j].SelectedValue != xpNav_Value.SelectSingleNode("Value").Value)
                                {
                                    // When the selection differs, the result has four parts: the
                                    // new value, the new text, the old value and the old display
                                    // value.
                                    strValue = MultiEntitySuggestionBox[j].SelectedValue + "$AL$" + MultiEntitySuggestionBox[j].SelectedText;
                                    strValue = strValue + "$AL$" + xpNav_Value.SelectSingleNode("Value").Value + "$AL$" + xpNav_Value.SelectSingleNode("DisplayValue").Value;
                                }
                                else
                                {
                                    strValue = MultiEntitySuggestionBox[j].SelectedValue + "$AL$" + MultiEntitySuggestionBox[j].SelectedText;
                                }
                            }
                            else
                            {
                                strValue = MultiEntitySuggestionBox[j].SelectedValue + "$AL$" + MultiEntitySuggestionBox[j].SelectedText;
                            }
                        }
                        break;
                    case "FILEBROWSER":
                        XPathDocument xpDOC_File = null;
                        XPathNavigator xpNav_File = null;
                        XPathNavigator xpIterNav_File = null;
                        XPathNodeIterator xpNIter_File = null;
                        // SourceXMLPath is the XML file that describes the upload component's
                        // files. When it does not exist, the result is "".
                        if (File.Exists(ALFileUploadComponent[j].SourceXMLPath))
                        {
                            xpDOC_File = new XPathDocument(ALFileUploadComponent[j].SourceXMLPath);
                            xpNav_File = xpDOC_File.CreateNavigator();

                            // GetAllValues chooses every FILESYSTEM/FILE node. Otherwise only
                            // nodes that carry an Operation attribute are chosen. The component's
                            // upload type decides whether one node or all matching nodes are
                            // taken.
                            if (GetAllValues)
                            {
                                if (ALFileUploadComponent[j].FileUploadType == FileUploadComponent.FileUploadTypes.MULTIPLE)
                                {
                                    xpNIter_File = xpNav_File.Select("FILESYSTEM/FILE");
                                }
                                else
                                {
                                    xpIterNav_File = xpNav_File.SelectSingleNode("FILESYSTEM/FILE");
                                }
                            }
                            else
                            {
                                if (ALFileUploadComponent[j].FileUploadType == FileUploadComponent.FileUploadTypes.MULTIPLE)
                                {
                                    xpNIter_File = xpNav_File.Select("FILESYSTEM/FILE[@Operation]");
                                }
                                else
                                {
								    xpIterNav_File = xpNav_File.SelectSingleNode("FILESYSTEM/FILE[@Operation]");
                                }
                            }

                            // In MULTIPLE mode, the outer XML of each chosen FILE node is joined
                            // and wrapped in a FILECOLLECTION element. strValue starts as null,
                            // and adding to null works like adding to "". So with no matching
                            // nodes the result is "<FILECOLLECTION></FILECOLLECTION>".
                            if (ALFileUploadComponent[j].FileUploadType == FileUploadComponent.FileUploadTypes.MULTIPLE)
                            {
                                while (xpNIter_File.MoveNext())
                                {
                                    strValue += xpNIter_File.Current.OuterXml;
                                }
                                strValue = "<FILECOLLECTION>" + strValue + "</FILECOLLECTION>";
                            }
                            else
                            {
                                // In single mode, the result is the outer XML of the first
                                // matching FILE node, or "" when none matches.
                                if (xpIterNav_File != null)
                                {
                                    strValue = xpIterNav_File.OuterXml;
                                }
                                else
                                {
                                    strValue = "";
                                }                                  
                            }
                        }
                        else
                        {
                            strValue = "";
                        }
                        break;
                    case "RICHTEXTEDITOR":
                        // Rich text and select-edit values are returned exactly as the controls
                        // hold them, without trimming.
                        strValue = RichTextEditor[j].Text;
                        break;
                    case "SELECTEDITOPTION":
                        strValue = SelectEditOption[j].Value;
                        break;
                    default:
                        // A UIType that is not listed above gives "", not null, so callers can
                        // tell an unsupported control from an unknown field.
                        strValue = "";
                        break;
                }

                return strValue;

                }

            
            return null;

        }

        /// <summary>
        /// Chooses where a field's value comes from, based on FieldDisplayMode. The comparison
        /// ignores case, and a null or empty mode counts as EDIT. An unrecognised mode returns
        /// null. The selection state from the main overload is always thrown away.
        /// </summary>
        public string GetValues(string InputFieldName, bool GetAllValues, string FieldDisplayMode)
        {
            string picklistvalue = null;
            Form.FieldSelectionType ObjField = Form.FieldSelectionType.NOTAPPLICABLE;

            if (string.IsNullOrEmpty(FieldDisplayMode))
            {
                FieldDisplayMode = "EDIT";
            }

            switch (FieldDisplayMode.ToUpper())
            {
                case "EDIT":
                    // EDIT reads the live control through the main overload, with the caller's
                    // GetAllValues.
                    picklistvalue = GetValues(InputFieldName, GetAllValues, out ObjField);
                    break;
                case "READONLY":
                    int i = 0;
                    string UIType = null;

                    // This finds the field's UIType with the same first-match search used
                    // elsewhere. When FieldInfo is null or no field matches, UIType stays null.
                    if (FieldInfo != null)
                    {
                        for (i = 0; i < FieldInfo.Count; i++)
                        {
                            if (FieldInfo[i].FieldName == InputFieldName)
                            {
                                UIType = FieldInfo[i].UIType;
                                break;
                            }
                        }
                    }
                    // The comparison ignores case. A null UIType is never equal to "CALENDAR", so
                    // an unknown field falls through to the XML lookup.
                    if (String.Compare(UIType, "CALENDAR", true) == 0)
                    {
                        //Calendar in read-only value show the time which is not required
                        picklistvalue = GetValues(InputFieldName, GetAllValues, out ObjField);
                    }
                    else
                    {
                        //To get the complete XML value in original form as passed on the screen = as the above function can't return the complete value
                        picklistvalue = GetFieldValueFromXML(InputFieldName, null);
                    }
                    break;
                case "HIDDEN":
                    // Hidden fields have no editable control to read, so their value always comes
                    // from the input XML, with no filter.
                    picklistvalue = GetFieldValueFromXML(InputFieldName, null);
                    break;
                
            }

            return picklistvalue;
        }
       
        /// <summary>
        /// Shortcut that returns the changed-only value (GetAllValues false) together with the
        /// field's selection checkbox state.
        /// </summary>
        public string GetValues(string InputFieldName, out FieldSelectionType SelectionType)
        {
            return GetValues(InputFieldName, false, out SelectionType);
        }
        #endregion
        // ------------ Class specific methods - Get Field Values and Field Selection Value ----------------------End
    }
}

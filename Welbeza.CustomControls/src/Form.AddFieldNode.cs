/*
 * AddFieldNode writes the current state of one form control back into that field's node of the
 * form XML. The caller passes the field node and its owning document. FieldIndex picks the control
 * from the list kept for the field's UI type, FIndex picks the field's metadata in FieldInfo, and
 * SelectionIndex picks its selection check box. The method first records a SELECTED attribute when
 * selection applies, then branches on the UI type. Most branches reuse the field's existing Value,
 * Item or ValueList children and create them only when they are missing, so calling it again on
 * the same node updates it in place. Float and currency amounts are parsed with a culture built
 * from CultureInformation and from either the field's own FormatsObj or OrgFormatsObj.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Web.UI.WebControls;
using Welbeza.CustomControls.HelperClasses;
using Welbeza.Solutions;
using System.Reflection;
using System.Security;
using Welbeza.CustomControls;

namespace Welbeza.CustomControls
{
    public partial class Form : SquareBlankSection
    {
#region "Method to Update Form XML with Modified Values"
        /*
		Name		:	AddFieldNode
		Description	:	This method is used to update the Form XML with modified values.
		*/

        private void AddFieldNode(string FieldUIType, int FieldIndex, string ValueListXML, FieldSelectionType Selection, int SelectionIndex, int FIndex, ref XmlNode Field, ref XmlDocument Inputdoc)
        {
            // These locals are shared by every case. ValueNode, prevVal and ItemNode are reused
            // for different nodes within a case, so each case selects or creates them again before
            // use instead of relying on an earlier assignment.
            string[] JCalendarParts = null;
            XmlNode ValueListNode = null;
            XmlNode ValueNode = null;
            XmlNodeList ItemNodeList = null;
            XmlNode ItemNode = null;
            XmlNode DispValueNode = null;
            string strXpath = null;
            XmlElement prevVal = null;
            XmlElement ItemElement = null;
            XmlElement DispElement = null;
            XmlElement ValElement = null;
            CultureInfo CI = null;
            Object varObj = null;
            string strEditBoxVal = null;

            //if selection is applicable then using selection index check whether the corresponding selction check box is checked or not.
            if (Selection != FieldSelectionType.NOTAPPLICABLE)
            {
                // A new attribute object is built on each call and filled with TRUE or FALSE
                // before it is attached to the field.
                XmlAttribute SelectedAttrb = Inputdoc.CreateAttribute("SELECTED");
                // A SelectionIndex of -1 means there is no selection check box for this field, and
                // the field is recorded as FALSE. The -1 test comes first because of short-circuit
                // evaluation, so FieldSel_CheckBoxList is never indexed with -1.
                if (SelectionIndex != -1 && FieldSel_CheckBoxList[SelectionIndex].Checked)
                {
                    SelectedAttrb.Value = "TRUE";
                }
                else
                {
                    SelectedAttrb.Value = "FALSE";
                }
                // XmlAttributeCollection.Append removes any existing attribute of the same name
                // before adding this one, so repeated calls leave a single SELECTED attribute on
                // the field.
                Field.Attributes.Append(SelectedAttrb);
            }

            //based on FieldUI type update the form XML.		
            switch (FieldUIType)
            {
                // Case labels are exact upper-case strings. A UI type that matches no case leaves
                // the field's content unchanged, and only the SELECTED attribute above may have
                // been written.
                case "EDITBOX":
                    // SelectSingleNode("Value") matches only a direct child element of Field, so a
                    // Value nested inside an Item is never picked up here.
                    ValueNode = Field.SelectSingleNode("Value");
                    if (ValueNode == null)
                    {
                        ValueNode = Inputdoc.CreateElement("Value");
                        Field.AppendChild(ValueNode);
                    }
                    // The data type comes from the field metadata at FIndex, while the text comes
                    // from the edit box at FieldIndex. The two indexes are separate and must both
                    // refer to this field.
                    switch (FieldInfo[Convert.ToInt32(FIndex)].DataType)
                    {
                        case "FLOAT":
                            // Text that is empty or only whitespace skips parsing and clears the
                            // stored value.
                            if (!String.IsNullOrEmpty(EditBoxList[Convert.ToInt32(FieldIndex)].Text.Trim()))
                            {
                                string FormattedVal = null;
                                // ConvertDisplayNumberToStdFormat receives the trimmed text by ref
                                // and may rewrite it before the format step that follows.
                                Localization loc = new Localization(TenantName);

                                FormattedVal = EditBoxList[Convert.ToInt32(FieldIndex)].Text.Trim();
                                loc.ConvertDisplayNumberToStdFormat(ref FormattedVal);

                                // A CultureInfo created with new is writable, so its NumberFormat
                                // can be changed below without affecting the shared culture for
                                // CultureInformation.
                                CI = new CultureInfo(CultureInformation);
                                // The field's own FormatsObj takes precedence. OrgFormatsObj is
                                // used only when the field has none.
                                if (FieldInfo[Convert.ToInt32(FIndex)].FormatsObj != null)
                                {
                                    // Int32.Parse throws a FormatException on a non-numeric digits
                                    // setting. NumberDecimalDigits also rejects values outside 0
                                    // to 99 with an ArgumentOutOfRangeException.
                                    CI.NumberFormat.NumberDecimalDigits = Int32.Parse(FieldInfo[Convert.ToInt32(FIndex)].FormatsObj.ColumnFloatDecimalDigits);
                                    CI.NumberFormat.NumberDecimalSeparator = FieldInfo[Convert.ToInt32(FIndex)].FormatsObj.ColumnFloatDecimalSeparator;
                                    CI.NumberFormat.NumberGroupSeparator = FieldInfo[Convert.ToInt32(FIndex)].FormatsObj.ColumnFloatGroupSeparator;
                                    FormattedVal = FieldInfo[Convert.ToInt32(FIndex)].FormatsObj.FormatFloatField(FormattedVal, CI);
                                }
                                else
                                {
                                    CI.NumberFormat.NumberDecimalDigits = Int32.Parse(OrgFormatsObj.ColumnFloatDecimalDigits);
                                    CI.NumberFormat.NumberDecimalSeparator = OrgFormatsObj.ColumnFloatDecimalSeparator;
                                    CI.NumberFormat.NumberGroupSeparator = OrgFormatsObj.ColumnFloatGroupSeparator;
                                    FormattedVal = OrgFormatsObj.FormatFloatField(FormattedVal, CI);
                                }

                                // The parse uses the same separators that were just applied. Text
                                // that still does not parse throws a FormatException out of this
                                // method. The value is written with the invariant culture, not CI.
                                varObj = (Object)Convert.ChangeType(FormattedVal, typeof(Decimal), (IFormatProvider)CI);
                                // For example, with '.' as the decimal separator and ',' as the
                                // group separator, formatted text of 1,234.50 parses to the
                                // decimal 1234.50. That decimal keeps its two-place scale and is
                                // written as 1234.50 whatever the thread culture is.
                                strEditBoxVal = Convert.ToString(varObj, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                // An empty string still overwrites the Value node below, so
                                // clearing the box clears the stored value.
                                strEditBoxVal = "";
                            }
                            break;
                        case "NUMERIC":
                        case "INTEGER":
                                // Whitespace-only input is treated as empty, the same as in the
                                // FLOAT branch.
                                if (!String.IsNullOrEmpty(EditBoxList[Convert.ToInt32(FieldIndex)].Text.Trim()))
                                {
                                    CI = new CultureInfo(CultureInformation);
                                    // This conversion parses with integer number styles. Text such
                                    // as 1,000 or 12.5 throws a FormatException, and a value
                                    // beyond the Int64 range throws an OverflowException. Text
                                    // such as " 42 " is trimmed and stored as 42.
                                    varObj = (Object)Convert.ChangeType(EditBoxList[Convert.ToInt32(FieldIndex)].Text.Trim(), typeof(Int64), (IFormatProvider)CI);
                                    strEditBoxVal = varObj.ToString();
                            }
                            else
                            {
                                strEditBoxVal = "";
                            }
                            break;
                        default:
                            // Any other data type is stored as the trimmed text without parsing.
                            strEditBoxVal = EditBoxList[Convert.ToInt32(FieldIndex)].Text.Trim();
                            break;

                    }

                    // InnerXml parses the string as markup rather than plain text. Whatever
                    // TrimAndReplaceSpecialChars returns must be a well-formed fragment, or an
                    // XmlException is thrown.
                    ValueNode.InnerXml = ALSolutionCommon.TrimAndReplaceSpecialChars(strEditBoxVal);

                    break;

                case "TEXTAREA":
                    // Uses the same Value reuse as EDITBOX, but with no data-type handling: the
                    // trimmed text area content goes straight to InnerXml.
                    ValueNode = Field.SelectSingleNode("Value");
                    if (ValueNode == null)
                    {
                        ValueNode = Inputdoc.CreateElement("Value");
                        Field.AppendChild(ValueNode);
                    }
                    ValueNode.InnerXml = ALSolutionCommon.TrimAndReplaceSpecialChars(TextAreaList[Convert.ToInt32(FieldIndex)].Text.Trim());
                    break;

                case "URL":

                    ValueNode = Field.SelectSingleNode("Value");
                    if (ValueNode == null)
                    {
                        ValueNode = Inputdoc.CreateElement("Value");
                        Field.AppendChild(ValueNode);
                    }
                    // The value starts empty, so a blank URL box clears the stored value even when
                    // display text was entered. With a URL u and display text d, the stored value
                    // is u$SAS$URLSeperator$SAS$d. With no display text, only u is stored.
                    string strVal = "";
                    if (!String.IsNullOrEmpty(URLList[Convert.ToInt32(FieldIndex)].URL_TextArea.Text.Trim()))
                    {
                        strVal = ALSolutionCommon.TrimAndReplaceSpecialChars(URLList[Convert.ToInt32(FieldIndex)].URL_TextArea.Text.Trim());
                        if (!String.IsNullOrEmpty(URLList[Convert.ToInt32(FieldIndex)].DisplayText_EditBox.Text.Trim()))
                            strVal = strVal + "$SAS$URLSeperator$SAS$" + ALSolutionCommon.TrimAndReplaceSpecialChars(URLList[Convert.ToInt32(FieldIndex)].DisplayText_EditBox.Text.Trim());
                    }
                    // The combined string is assigned as InnerXml, so both halves must form
                    // well-formed markup after the helper call.
                    ValueNode.InnerXml = strVal;
                    break;

                case "DROPDOWNLIST":
                    // When Item children already exist, only their Selected flags are updated and
                    // the item set is left as it is. Every item whose Value text equals the
                    // selected value is marked Yes, so duplicate values can produce more than one
                    // Yes.
                    ItemNodeList = Field.SelectNodes("Item");
                    if (ItemNodeList.Count > 0)
                    {
                        foreach (XmlNode Item in ItemNodeList)
                        {
                            ValueNode = Item.SelectSingleNode("Value");
                            // Each existing Item must contain a Value child. Without one,
                            // ValueNode is null and reading InnerText throws.
                            if (ValueNode.InnerText == DDList[Convert.ToInt32(FieldIndex)].SelectedValue)
                                ((XmlElement)Item).SetAttribute("Selected", "Yes");
                            else
                                ((XmlElement)Item).SetAttribute("Selected", "No");
                        }
                    }
                    else
                    {
                        // When there are no Item children yet, they are built once from the
                        // control's list items, each with DisplayValue, Value and a Selected flag.
                        foreach (ListItem DDItem in DDList[Convert.ToInt32(FieldIndex)].Items)
                        {
                            // Items with an empty value and items whose class attribute is
                            // defaultoption are not written as options.
                            if (DDItem.Value != "" && (string)DDItem.Attributes["class"] != "defaultoption")
                            {
                                ItemNode = Inputdoc.CreateElement("Item");
                                DispValueNode = Inputdoc.CreateElement("DisplayValue");
                                ValueNode = Inputdoc.CreateElement("Value");
                                DispValueNode.InnerText = DDItem.Text;
                                ValueNode.InnerText = DDItem.Value;
                                if (DDItem.Value == DDList[Convert.ToInt32(FieldIndex)].SelectedValue)
                                    ((XmlElement)ItemNode).SetAttribute("Selected", "Yes");
                                else
                                    ((XmlElement)ItemNode).SetAttribute("Selected", "No");
                                ItemNode.AppendChild(DispValueNode);
                                ItemNode.AppendChild(ValueNode);
                                Field.AppendChild(ItemNode);
                            }
                        }
                    }
                    // Besides the per-item flags, the selected value is also kept in a direct
                    // Value child of the field, which is created on first use.
                    ValueNode = Field.SelectSingleNode("Value");
                    if (ValueNode != null)
                        ValueNode.InnerText = DDList[Convert.ToInt32(FieldIndex)].SelectedValue;
                    else
                    {
                        ValueNode = Inputdoc.CreateElement("Value");
                        ValueNode.InnerText = DDList[Convert.ToInt32(FieldIndex)].SelectedValue;
                        Field.AppendChild(ValueNode);
                    }
                    break;

                case "CALENDAR":
                    ValueNode = Field.SelectSingleNode("Value");
                    if (ValueNode == null)
                    {
                        ValueNode = Inputdoc.CreateElement("Value");
                        Field.AppendChild(ValueNode);
                    }
                    // SecurityElement.Escape replaces the XML special characters, so the hidden
                    // date text goes into InnerXml as plain text.
                    ValueNode.InnerXml = SecurityElement.Escape(JCalList[Convert.ToInt32(FieldIndex)].HiddenText);
                    // The hidden text is split on single spaces. With three or more parts, Day
                    // takes the first part, Month takes GetMonth of the second and Year takes the
                    // third. With fewer parts, the attributes are cleared only when the visible
                    // Text is empty. Otherwise they keep their previous values.
                    JCalendarParts = JCalList[Convert.ToInt32(FieldIndex)].HiddenText.Split(' ');
                    if (JCalendarParts != null && JCalendarParts.Length >= 3)
                    {
                        ((XmlElement)Field).SetAttribute("Day", JCalendarParts[0].ToString());
                        ((XmlElement)Field).SetAttribute("Month", GetMonth(JCalendarParts[1].ToString()));
                        ((XmlElement)Field).SetAttribute("Year", JCalendarParts[2].ToString());
                    }
                    else if (JCalList[Convert.ToInt32(FieldIndex)].Text == "")
                    {
                        ((XmlElement)Field).SetAttribute("Day", "");
                        ((XmlElement)Field).SetAttribute("Month", "");
                        ((XmlElement)Field).SetAttribute("Year", "");
                    }
                    break;

                case "RANGECALENDAR":
                    ValueNode = Field.SelectSingleNode("Value");
                    if (ValueNode == null)
                    {
                        ValueNode = Inputdoc.CreateElement("Value");
                        Field.AppendChild(ValueNode);
                    }
                    StringBuilder str = null;
                    string[] RangeCalendarFromParts = null;
                    string[] RangeCalendarToParts = null;

                    string FromDate, ToDate;
                    FromDate = JRangeCalList[Convert.ToInt32(FieldIndex)].HiddenTextFrom;
                    ToDate = JRangeCalList[Convert.ToInt32(FieldIndex)].HiddenTextTo;
                    str = new StringBuilder();
                    // Both ends are escaped and wrapped in FromDate and ToDate elements, so the
                    // Value node always holds both children, even when one end is empty.
                    str.AppendFormat("<FromDate>{0}</FromDate><ToDate>{1}</ToDate>", SecurityElement.Escape(FromDate), SecurityElement.Escape(ToDate));

                    ValueNode.InnerXml = str.ToString();

                    RangeCalendarFromParts = JRangeCalList[Convert.ToInt32(FieldIndex)].HiddenTextFrom.Split(' ');
                    RangeCalendarToParts = JRangeCalList[Convert.ToInt32(FieldIndex)].HiddenTextTo.Split(' ');

                    // The From and To attributes are decided independently, using the same
                    // three-part rule as CALENDAR. One end can be filled while the other is
                    // cleared or left unchanged.
                    if (RangeCalendarFromParts != null && RangeCalendarFromParts.Length >= 3)
                    {
                        ((XmlElement)Field).SetAttribute("FromDay", RangeCalendarFromParts[0].ToString());
                        ((XmlElement)Field).SetAttribute("FromMonth", GetMonth(RangeCalendarFromParts[1].ToString()));
                        ((XmlElement)Field).SetAttribute("FromYear", RangeCalendarFromParts[2].ToString());
                    }
                    else if (JRangeCalList[Convert.ToInt32(FieldIndex)].TextDateFrom == "")
                    {
                        ((XmlElement)Field).SetAttribute("FromDay", "");
                        ((XmlElement)Field).SetAttribute("FromMonth", "");
                        ((XmlElement)Field).SetAttribute("FromYear", "");
                    }

                    if (RangeCalendarToParts != null && RangeCalendarToParts.Length >= 3)
                    {
                        ((XmlElement)Field).SetAttribute("ToDay", RangeCalendarToParts[0].ToString());
                        ((XmlElement)Field).SetAttribute("ToMonth", GetMonth(RangeCalendarToParts[1].ToString()));
                        ((XmlElement)Field).SetAttribute("ToYear", RangeCalendarToParts[2].ToString());
                    }
                    else if (JRangeCalList[Convert.ToInt32(FieldIndex)].TextDateTo == "")
                    {
                        ((XmlElement)Field).SetAttribute("ToDay", "");
                        ((XmlElement)Field).SetAttribute("ToMonth", "");
                        ((XmlElement)Field).SetAttribute("ToYear", "");
                    }
                    break;

                case "CURRENCY":
                    // Currency options follow the DROPDOWNLIST pattern. When Items exist, only
                    // their Selected flags are updated. Otherwise the Items are built from the
                    // currency drop-down.
                    ItemNodeList = Field.SelectNodes("Item");
                    if (ItemNodeList.Count > 0)
                    {
                        foreach (XmlNode Item in ItemNodeList)
                        {
                            ValueNode = Item.SelectSingleNode("Value");
                            // The comparison here uses InnerXml, unlike the InnerText comparison
                            // for drop-down lists. A value containing escaped characters is
                            // compared in its escaped form.
                            if (ValueNode.InnerXml == CurrencyList[Convert.ToInt32(FieldIndex)].Currency_DDList.SelectedValue)
                                ((XmlElement)Item).SetAttribute("Selected", "Yes");
                            else
                                ((XmlElement)Item).SetAttribute("Selected", "No");
                        }
                    }
                    else
                    {
                        // Unlike DROPDOWNLIST, every currency list item is written, including ones
                        // with empty values.
                        foreach (ListItem DDItem in CurrencyList[Convert.ToInt32(FieldIndex)].Currency_DDList.Items)
                        {
                            ItemNode = Inputdoc.CreateElement("Item");
                            DispValueNode = Inputdoc.CreateElement("DisplayValue");
                            ValueNode = Inputdoc.CreateElement("Value");
                            DispValueNode.InnerText = DDItem.Text;
                            ValueNode.InnerText = DDItem.Value;
                            if (DDItem.Value == CurrencyList[Convert.ToInt32(FieldIndex)].Currency_DDList.SelectedValue)
                                ((XmlElement)ItemNode).SetAttribute("Selected", "Yes");
                            else
                                ((XmlElement)ItemNode).SetAttribute("Selected", "No");
                            ItemNode.AppendChild(DispValueNode);
                            ItemNode.AppendChild(ValueNode);
                            Field.AppendChild(ItemNode);
                        }
                    }
                    string CurrencyVal;
                    // The amount box is converted like a FLOAT edit box, but with the currency
                    // digits and separators from the same FormatsObj or OrgFormatsObj choice.
                    if (!String.IsNullOrEmpty(CurrencyList[Convert.ToInt32(FieldIndex)].Currency_EditBox.Text.Trim()))
                    {
                        CI = new CultureInfo(CultureInformation);
                        string CurrFormattedVal = null;
                        Localization CurrLoc = new Localization(TenantName);

                        CurrFormattedVal = CurrencyList[Convert.ToInt32(FieldIndex)].Currency_EditBox.Text.Trim();
                        CurrLoc.ConvertDisplayNumberToStdFormat(ref CurrFormattedVal);

                        if (FieldInfo[Convert.ToInt32(FIndex)].FormatsObj != null)
                        {

                            // As in the float branch, Int32.Parse and the NumberDecimalDigits
                            // setter throw on a digits setting that is not numeric or is out of
                            // range.
                            CI.NumberFormat.NumberDecimalDigits = Int32.Parse(FieldInfo[Convert.ToInt32(FIndex)].FormatsObj.ColumnCurrencyDecimalDigits);
                            CI.NumberFormat.NumberDecimalSeparator = FieldInfo[Convert.ToInt32(FIndex)].FormatsObj.ColumnCurrencyDecimalSeparator;
                            CI.NumberFormat.NumberGroupSeparator = FieldInfo[Convert.ToInt32(FIndex)].FormatsObj.ColumnCurrencyGroupSeparator;
                            CurrFormattedVal = FieldInfo[Convert.ToInt32(FIndex)].FormatsObj.FormatCurrencyField(CurrFormattedVal, CI);
                        }
                        else
                        {
                            CI.NumberFormat.NumberDecimalDigits = Int32.Parse(OrgFormatsObj.ColumnCurrencyDecimalDigits);
                            CI.NumberFormat.NumberDecimalSeparator = OrgFormatsObj.ColumnCurrencyDecimalSeparator;
                            CI.NumberFormat.NumberGroupSeparator = OrgFormatsObj.ColumnCurrencyGroupSeparator;
                            CurrFormattedVal = OrgFormatsObj.FormatCurrencyField(CurrFormattedVal, CI);
                        }

                        // Text that does not parse with these separators throws a FormatException
                        // out of the method.
                        varObj = (Object)Convert.ChangeType(CurrFormattedVal, typeof(Decimal), (IFormatProvider)CI);
                        CurrencyVal = varObj.ToString();
                    }
                    else
                    {
                        CurrencyVal = "";
                    }

                    ValueNode = Field.SelectSingleNode("Value");
                    if (ValueNode != null)
                    {
                        // With currency options present, the value is the selected code, $AL$,
                        // then the amount. For example, USD with a parsed amount of 1500 gives
                        // USD$AL$1500, and an empty amount gives USD$AL$. With no options, only
                        // the amount is stored.
                        if (CurrencyList[Convert.ToInt32(FieldIndex)].Currency_DDList.Items.Count == 0)
                            ValueNode.InnerText = CurrencyVal;
                        else
                            ValueNode.InnerText = CurrencyList[Convert.ToInt32(FieldIndex)].Currency_DDList.SelectedValue + "$AL$" + CurrencyVal;
                    }
                    else
                    {
                        ValueNode = Inputdoc.CreateElement("Value");
                        if (CurrencyList[Convert.ToInt32(FieldIndex)].Currency_DDList.Items.Count == 0)
                            ValueNode.InnerText = CurrencyVal;
                        else
                            ValueNode.InnerText = CurrencyList[Convert.ToInt32(FieldIndex)].Currency_DDList.SelectedValue + "$AL$" + CurrencyVal;
                        Field.AppendChild(ValueNode);
                    }
                    break;

                // The caller-supplied XML string is stored as an attribute value, so it is escaped
                // on serialization rather than parsed into child nodes.
                case "MULTISELECT":
                    ((XmlElement)Field).SetAttribute("SelectedValueListXML", ValueListXML);

                    break;
                // Both binder types keep the caller's XML string in the BinderXML attribute,
                // leaving child nodes untouched.
                case "BINDER":
                case "FILEBINDER":
                    ((XmlElement)Field).SetAttribute("BinderXML", ValueListXML);
                    break;

                case "RADIOBUTTON":
                    ItemNodeList = Field.SelectNodes("Item");
                    if (ItemNodeList.Count > 0)
                    {
                        foreach (XmlNode Item in ItemNodeList)
                        {
                            ValueNode = Item.SelectSingleNode("Value");
                            // Only the selected value is decoded here. Stored item values were
                            // written already decoded when the items were created below, so both
                            // sides are compared in the same form.
                            if (ValueNode.InnerText == ALSpecialCharHandling.DecodeSpecialCharactersToSpecificFormat(RadioBtnList[Convert.ToInt32(FieldIndex)].SelectedValue))
                                ((XmlElement)Item).SetAttribute("Selected", "Yes");
                            else
                                ((XmlElement)Item).SetAttribute("Selected", "No");
                        }
                    }
                    else
                    {
                        foreach (ListItem DDItem in RadioBtnList[Convert.ToInt32(FieldIndex)].Items)
                        {
                            ItemNode = Inputdoc.CreateElement("Item");
                            DispValueNode = Inputdoc.CreateElement("DisplayValue");
                            ValueNode = Inputdoc.CreateElement("Value");
                            DispValueNode.InnerText = DDItem.Text;
                            ValueNode.InnerText = ALSpecialCharHandling.DecodeSpecialCharactersToSpecificFormat(DDItem.Value);
                            // Newly built items take their flag from each list item's Selected
                            // property rather than from a comparison with SelectedValue.
                            if (DDItem.Selected)
                                ((XmlElement)ItemNode).SetAttribute("Selected", "Yes");
                            else
                                ((XmlElement)ItemNode).SetAttribute("Selected", "No");
                            ItemNode.AppendChild(DispValueNode);
                            ItemNode.AppendChild(ValueNode);
                            Field.AppendChild(ItemNode);
                        }
                    }

                    // The decoded selection is also written to the field's direct Value child.
                    ValueNode = Field.SelectSingleNode("Value");
                    if (ValueNode != null)
                        ValueNode.InnerText = ALSpecialCharHandling.DecodeSpecialCharactersToSpecificFormat(RadioBtnList[Convert.ToInt32(FieldIndex)].SelectedValue);
                    else
                    {
                        ValueNode = Inputdoc.CreateElement("Value");
                        ValueNode.InnerText = ALSpecialCharHandling.DecodeSpecialCharactersToSpecificFormat(RadioBtnList[Convert.ToInt32(FieldIndex)].SelectedValue);
                        Field.AppendChild(ValueNode);
                    }

                    ValueListNode = Field.SelectSingleNode("ValueList");
                    if (ValueListNode == null)
                    {
                        ValueListNode = Inputdoc.CreateElement("ValueList");
                        Field.AppendChild(ValueListNode);
                    }
                    else
                    {
                        // XmlNode.RemoveAll drops the ValueList's child nodes and also its
                        // attributes before it is refilled.
                        ValueListNode.RemoveAll();
                    }
                    // A deep clone is appended because a node can have only one parent. Appending
                    // ValueNode itself would move it out of Field into the ValueList.
                    ValueListNode.AppendChild(ValueNode.CloneNode(true));
                    break;

                case "CHECKBOX":
                    ItemNodeList = Field.SelectNodes("Item");
                    if (ItemNodeList.Count > 0)
                    {
                        // Every existing item is first reset to No, so boxes that were unchecked
                        // since the last call lose their Yes flag.
                        foreach (XmlNode Item in ItemNodeList)
                        {
                            ((XmlElement)Item).SetAttribute("Selected", "No");
                        }
                        foreach (ListItem DDItem in ChkBoxList[Convert.ToInt32(FieldIndex)].Items)
                        {
                            if (DDItem.Selected == true && DDItem.Value != null && DDItem.Value != "")
                            {
                                // GetXpathValueString builds the literal for the predicate, and
                                // the lookup matches an Item whose Value child equals the decoded
                                // value. A checked value with no matching Item is ignored, so no
                                // new Item is added in this branch.
                                strXpath = "Item[Value=" + ALXmlUtil.GetXpathValueString(ALSpecialCharHandling.DecodeSpecialCharactersToSpecificFormat(DDItem.Value)) + "]";
                                ItemNode = Field.SelectSingleNode(strXpath);
                                if (ItemNode != null)
                                    ((XmlElement)ItemNode).SetAttribute("Selected", "Yes");
                            }
                        }
                    }
                    else
                    {
                        // On the first call, one Item is created per list item, including
                        // unchecked ones. Only checked items with a non-empty value are marked
                        // Yes.
                        foreach (ListItem DDItem in ChkBoxList[Convert.ToInt32(FieldIndex)].Items)
                        {
                            ItemNode = Inputdoc.CreateElement("Item");
                            DispValueNode = Inputdoc.CreateElement("DisplayValue");
                            ValueNode = Inputdoc.CreateElement("Value");
                            DispValueNode.InnerText = DDItem.Text;
                            ValueNode.InnerText = ALSpecialCharHandling.DecodeSpecialCharactersToSpecificFormat(DDItem.Value);
                            if (DDItem.Selected == true && DDItem.Value != null && DDItem.Value != "")
                                ((XmlElement)ItemNode).SetAttribute("Selected", "Yes");
                            else
                                ((XmlElement)ItemNode).SetAttribute("Selected", "No");
                            ItemNode.AppendChild(DispValueNode);
                            ItemNode.AppendChild(ValueNode);
                            Field.AppendChild(ItemNode);
                        }
                    }
                    // The ValueList is rebuilt on every call with one Value per checked, non-empty
                    // item. With items A, B and C where A and C are checked, it ends up holding
                    // two Value elements, A then C. No direct Value child is written for check
                    // boxes.
                    ValueListNode = Field.SelectSingleNode("ValueList");
                    if (ValueListNode == null)
                    {
                        ValueListNode = Inputdoc.CreateElement("ValueList");
                        Field.AppendChild(ValueListNode);
                    }
                    else
                    {
                        ValueListNode.RemoveAll();
                    }
                    foreach (ListItem DDItem in ChkBoxList[Convert.ToInt32(FieldIndex)].Items)
                    {
                        if (DDItem.Selected == true && DDItem.Value != null && DDItem.Value != "")
                        {
                            ValueNode = Inputdoc.CreateElement("Value");
                            ValueNode.InnerText = ALSpecialCharHandling.DecodeSpecialCharactersToSpecificFormat(DDItem.Value);
                            ValueListNode.AppendChild(ValueNode);
                        }
                    }
                    break;

                case "LISTCONTROL":
                    // The Source attribute is set only when ValueListXML is non-empty and a list
                    // component exists at FieldIndex. Otherwise the field is left unchanged.
                    if (ValueListXML != null && ValueListXML != "" && ListComponentList != null && ListComponentList[Convert.ToInt32(FieldIndex)] != null)
                    {
                        ((XmlElement)Field).SetAttribute("Source", (string)(ListComponentList[Convert.ToInt32(FieldIndex)].GetType()).GetProperty("SearchResultXmlDocPath").GetValue(ListComponentList[Convert.ToInt32(FieldIndex)], null));
                        // The SearchResultXmlDocPath property is read by reflection, so a
                        // component type without that property makes GetProperty return null and
                        // the call throws. Returning ends the method, which has the same effect as
                        // break here because no code follows the switch.
                        return;
                    }


                    break;
                case "TIMEPICKER":
                    // The picker's selection replaces any earlier DisplayValue and Value.
                    foreach (XmlNode OldNode in Field.SelectNodes("DisplayValue|Value"))
                        Field.RemoveChild(OldNode);

                    // After the old nodes are removed, the new DisplayValue and Value are appended
                    // at the end of the field's children, in that order.
                    DispElement = Inputdoc.CreateElement("DisplayValue");
                    prevVal = Inputdoc.CreateElement("Value");

                    DispElement.InnerText = ALSolutionCommon.TrimAndReplaceSpecialChars(ALTimePickers[FieldIndex].SelectedText);
                    prevVal.InnerText = ALSolutionCommon.TrimAndReplaceSpecialChars(ALTimePickers[FieldIndex].SelectedValue);
                    Field.AppendChild(DispElement);
                    Field.AppendChild(prevVal);
                    break;

                case "USERNAMESUGGESTIONBOX":
                    // A PreviousValues element is created for every call and is appended in both
                    // branches.
                    prevVal = Inputdoc.CreateElement("PreviousValues");
                    ItemElement = (XmlElement)Field.SelectSingleNode("Item");
                    DispElement = null;
                    ValElement = null;

                    // With no Item yet, a new Item holding the selected text and value is added,
                    // followed by an empty PreviousValues.
                    if (ItemElement == null)
                    {
                        ItemElement = Inputdoc.CreateElement("Item");
                        DispElement = Inputdoc.CreateElement("DisplayValue");
                        ValElement = Inputdoc.CreateElement("Value");
                        DispElement.InnerText = ALSolutionCommon.TrimAndReplaceSpecialChars(UserNameSuggestionBox[FieldIndex].SelectedText);
                        ValElement.InnerText = ALSolutionCommon.TrimAndReplaceSpecialChars(UserNameSuggestionBox[FieldIndex].SelectedValue);
                        ItemElement.AppendChild(DispElement);
                        ItemElement.AppendChild(ValElement);
                        Field.AppendChild(ItemElement);
                        Field.AppendChild(prevVal);
                    }
                    else
                    {
                        // The old Item markup is copied into PreviousValues before its children
                        // are overwritten. Reversing these steps would record the new selection
                        // instead of the previous one.
                        prevVal.InnerXml = ItemElement.OuterXml;
                        Field.AppendChild(prevVal);
                        // The existing Item must already contain DisplayValue and Value children.
                        // Otherwise SelectSingleNode returns null and the assignment throws.
                        ItemElement.SelectSingleNode("DisplayValue").InnerText = ALSolutionCommon.TrimAndReplaceSpecialChars(UserNameSuggestionBox[FieldIndex].SelectedText);
                        ItemElement.SelectSingleNode("Value").InnerText = ALSolutionCommon.TrimAndReplaceSpecialChars(UserNameSuggestionBox[FieldIndex].SelectedValue);


                    }
                    break;

                case "MULTIENTITYSUGGESTIONBOX":
                    prevVal = Inputdoc.CreateElement("PreviousValues");
                    ItemElement = (XmlElement)Field.SelectSingleNode("Item");
                    DispElement = null;
                    ValElement = null;
                    if (ItemElement == null)
                    {
                        ItemElement = Inputdoc.CreateElement("Item");
                        DispElement = Inputdoc.CreateElement("DisplayValue");
                        ValElement = Inputdoc.CreateElement("Value");
                        // This mirrors the user-name case, but writes through InnerXml instead of
                        // InnerText. The selected text and value are parsed as markup and must be
                        // well-formed after the helper call.
                        DispElement.InnerXml = ALSolutionCommon.TrimAndReplaceSpecialChars(MultiEntitySuggestionBox[FieldIndex].SelectedText);
                        ValElement.InnerXml = ALSolutionCommon.TrimAndReplaceSpecialChars(MultiEntitySuggestionBox[FieldIndex].SelectedValue);
                        ItemElement.AppendChild(DispElement);
                        ItemElement.AppendChild(ValElement);
                        Field.AppendChild(ItemElement);
                        Field.AppendChild(prevVal);
                    }
                    else
                    {
                        // As above, the old Item is captured in PreviousValues before it is
                        // rewritten.
                        prevVal.InnerXml = ItemElement.OuterXml;
                        Field.AppendChild(prevVal);
                        ItemElement.SelectSingleNode("DisplayValue").InnerXml = ALSolutionCommon.TrimAndReplaceSpecialChars(MultiEntitySuggestionBox[FieldIndex].SelectedText);
                        ItemElement.SelectSingleNode("Value").InnerXml = ALSolutionCommon.TrimAndReplaceSpecialChars(MultiEntitySuggestionBox[FieldIndex].SelectedValue);

                    }
                    break;

                case "FILEBROWSER":

                    // The field's direct Value child is reused or created, even when there is no
                    // file to read.
                    prevVal = (XmlElement)Field.SelectSingleNode("Value");
                    if (prevVal == null)
                    {
                        prevVal = Inputdoc.CreateElement("Value");
                        Field.AppendChild(prevVal);
                    }
                    // When the component's source file is missing, an existing Value keeps its
                    // previous content. When the file exists, its whole text replaces the content
                    // through InnerXml and must be a well-formed XML fragment.
                    if (File.Exists(ALFileUploadComponent[FieldIndex].SourceXMLPath))
                    {
                        prevVal.InnerXml = File.ReadAllText(ALFileUploadComponent[FieldIndex].SourceXMLPath);
                    }
                    break;
                case "RICHTEXTEDITOR":
                    prevVal = (XmlElement)Field.SelectSingleNode("Value");
                    if (prevVal == null)
                    {
                        prevVal = Inputdoc.CreateElement("Value");
                        Field.AppendChild(prevVal);
                    }
                    // The editor text is assigned as InnerXml after the helper call, so it must
                    // form well-formed markup.
                    prevVal.InnerXml = ALSolutionCommon.TrimAndReplaceSpecialChars(RichTextEditor[FieldIndex].Text);
                    break;
                case "SELECTEDITOPTION":
                    XmlNode XTextNode = null; XmlNode Inputnode = null;
                    // This makes sure the path Value/Input/TextValue exists, creating whichever
                    // levels are missing, and reuses any levels already present.
                    ValueNode = Field.SelectSingleNode("Value");
                    if (ValueNode == null)
                    {
                        ValueNode = Inputdoc.CreateElement("Value");
                        XTextNode = Inputdoc.CreateElement("TextValue");
                        Inputnode = Inputdoc.CreateElement("Input");
                        ValueNode.AppendChild(Inputnode);
                        Inputnode.AppendChild(XTextNode);
                        Field.AppendChild(ValueNode);
                    }
                    else
                    {
                        Inputnode = ValueNode.SelectSingleNode("Input");
                        if (Inputnode == null)
                        {
                            Inputnode = Inputdoc.CreateElement("Input");
                            XTextNode = Inputdoc.CreateElement("TextValue");
                            Inputnode.AppendChild(XTextNode);
                            ValueNode.AppendChild(Inputnode);
                        }
                        else
                        {
                            XTextNode = Inputnode.SelectSingleNode("TextValue");
                            if (XTextNode == null)
                            {
                                XTextNode = Inputdoc.CreateElement("TextValue");
                                Inputnode.AppendChild(XTextNode);
                            }

                        }
                    }


                    // Only the TextValue node is rewritten. Other children of Value or Input, if
                    // any, are kept.
                    XTextNode.InnerXml = ALSpecialCharHandling.TrimAndReplaceSpecialChars(SelectEditOption[FieldIndex].Value);
                    break;
                case "SUBFORM":
                    // The SUBFORM branch writes nothing when Field is null.
                    if (Field != null)
                    {
                        // Setting InnerXml replaces all child nodes of the field with the
                        // subform's markup, but keeps the field's attributes, including a SELECTED
                        // attribute written above.
                        Field.InnerXml = SubFormList[FieldIndex].InputXML;
                    }
                    break;
            }

        }

#endregion
	}
}

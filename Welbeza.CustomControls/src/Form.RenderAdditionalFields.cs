/*
 * Builds the read-only or editable view of a form's additional fields from an XML list of Field
 * elements. An XPath filter keeps only visible fields, and any field whose name is in FieldNames
 * is skipped. The rest are laid out in a table with AddSectionColLayOut label/value column pairs
 * per row. When the DisplayMode view-state entry is ReadOnly, each value is written as formatted
 * HTML text. Otherwise each field becomes a server control, added to a per-type list under a
 * running index and registered in FieldInfo and AddValidationInfo. Markup builds up in one
 * StringBuilder and is flushed as a LiteralControl before every server control, into ItemContainer
 * when SectionIndex is -1 and into Sections[SectionIndex] otherwise; RenderMultiSelectControl
 * follows the same rules for editable multi-select fields.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Util;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using System.IO;
using Welbeza;
using Welbeza.CustomControls;
using Welbeza.CustomControls.HelperClasses;
using Welbeza.Solutions;

namespace Welbeza.CustomControls
{
    public partial class Form : SquareBlankSection
    {
        /// <summary>
        /// Renders the fields under xpInputFieldListnav and leaves its results in the control tree
        /// and in shared form state. That state includes the control lists and their indexes,
        /// FieldInfo, FieldsPerSection, SetFocus and, when empty on entry, PersonalizationFilePath
        /// and CultureInformation. SectionIndex is passed by ref because starting a headed section
        /// pre-increments it, and the caller keeps the new value. FieldNames is only searched,
        /// never changed. AddSectionColLayOut must be at least 1, because the width calculation
        /// below divides by twice its value and zero throws DivideByZeroException.
        /// </summary>
        private void RenderAdditionalFields(ref XPathNavigator xpInputFieldListnav, ref int SectionIndex, ref string AddSectionName, ref int AddSectionColLayOut, ref List<string> FieldNames, bool DispAddSectionHeading, bool DisplayAddSectionBorder, string AddSectionImageAlignment)
        {
            // Keeps Field children whose FieldVisible attribute, uppercased with translate, equals
            // TRUE, as well as those with no FieldVisible attribute at all. For example, "true",
            // "True" and a missing attribute pass, while "false", "yes" or an empty
            // FieldVisible="" are dropped, because an attribute that is present must match TRUE
            // exactly after case folding.
            XPathExpression expression = System.Xml.XPath.XPathExpression.Compile("Field[((translate(@FieldVisible,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE') or not(@FieldVisible))]");
            // The selection is relative to the node the navigator is on, so only its direct Field
            // children are visited. The row loop reads the iterator once, from start to end, and
            // never resets it.
            XPathNodeIterator xpathitrfield = xpInputFieldListnav.Select(expression);
            // j is reused for several loops: the FieldNames search, the dropdown placeholder items
            // and the sample currencies. Its value right after the FieldNames search decides
            // whether the current field is skipped, so that search must stay directly before the
            // check that reads it.
            int j;
            StringBuilder sb = new StringBuilder();
            string fName = null;
            // SectionInitialized turns true at the first field that is actually rendered. From
            // then on no further section is created, and the closing table tag is written at the
            // end.
            bool SectionInitialized = false;
            // foundone records whether the current row got at least one rendered field. A row
            // without one is thrown away rather than flushed.
            bool foundone = false;
            // CreatenewRow keeps the row loop going until the field iterator runs out.
            bool CreatenewRow = true;

            // Integer percentage for each label and value cell when there are several column
            // pairs. For example, 2 pairs give 100 / 4 = 25 and 3 pairs give 100 / 6 = 16, with
            // the remainder dropped. A one-pair layout uses fixed 25%/75% widths instead.
            int colsWidth = 100 / (AddSectionColLayOut * 2);
            // Month names are indexed by month number minus one to build "day MonthName year"
            // strings. This is used for the default date range and for the hidden text of the
            // calendar controls.
            string[] arr_Months = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
            string LabelRender = null;
            string LabelTextAlign = null;
            string LabelCssclass = null;
            string LabelVAlign = null;
            string ColumnValignment = null;
            string ColumnAlignment = null;
            string ColumnDisplayCssClass = null;
            // Shared helper used only to encode the URLs built for binder uploads and special-type
            // links.
            ALSolutionCommon objALSol = new ALSolutionCommon();
            bool showCurrency = false;
            int col = 0;
            string tempstr = null;
            if (xpathitrfield != null)
            {
                XPathNavigator xpInputFieldsnav = null;
                XPathNodeIterator xpathitrValueslst = null;
                string strselectionValueDisplayLayout = null;
                string strValue = null;
                XPathNavigator xpValueListnav = null;
                // Local copy of the personalization path, used to build a fresh Formats object for
                // each field. An empty path means no new Formats object is created for that field.
                string strPersonalizationFormatPath = null;
                string strColumnEditableCssclass = null;
                string strColumnDisplayCssclass = null;
                // strDisableCtrl and strDisplayType are assigned only in the editable branch.
                // Because they are declared outside the row loop, they keep their values from one
                // field to the next until they are assigned again.
                string strDisableCtrl = null;
                string strDisplayType = null;
                string strFormattingRequired = null;
                // FormattingRequired is a "Yes"/"No" marker that records whether a formatter
                // already wrote the value. strFormattingRequired holds the field's
                // FormattingRequired attribute text.
                string FormattingRequired = null;
                string formattedData = null;
                string dateFieldFormat = null;
                string columnCurrencyDecimalDigits = null;
                string numberDecDigits = null;
                string strTemp = null;
                // Rebuilt for each field, so per-field overrides such as ColumnDateFieldFormat or
                // ColumnCurrencyDecimalDigits do not carry over from one field to the next.
                Formats clsColPersonalizedFormatObj = null;
                string localName;
                // With no stored personalization path, the path and a culture name are resolved
                // once and written back to PersonalizationFilePath, so later calls take the else
                // branch.
                if (PersonalizationFilePath == "")
                {
                    string str = null;
                    // GetFormatDetails returns the format path and gives a culture name through
                    // its out parameter. That culture name is used only when CultureInformation is
                    // still empty.
                    localName = Welbeza.ALCommon.GetFormatDetails(this.TenantName, out str);
                    strPersonalizationFormatPath = localName;
                    PersonalizationFilePath = localName;
                    // A CultureInformation value that is already set always wins over the culture
                    // returned with the format details.
                    if (string.IsNullOrEmpty(CultureInformation))
                    {
                        CultureInformation = str;
                    }
                }
                else
                {
                    strPersonalizationFormatPath = PersonalizationFilePath;
                    if (string.IsNullOrEmpty(CultureInformation))
                    {
                        // When a path is already known but no culture is set, the current thread's
                        // UI culture name (for example "en-US") is used.
                        CultureInformation = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
                    }
                }
                 
           
                // Every formatter call below uses this culture. A name the runtime does not
                // recognise makes the CultureInfo constructor throw before any markup is produced.
                System.Globalization.CultureInfo format = new System.Globalization.CultureInfo(CultureInformation);
                // The table opening and the width row below stay in sb and go out only with the
                // first row that holds a rendered field. If every field is skipped, they are
                // discarded together with the empty rows.
                sb.Append("<table style=\"width:100%;\" cellspacing=\"0\" cellpadding=\"0\">");
                sb.Append("<tr style=\"width:100%;\">");

                // Builds an empty sizing row with the same cell pattern that the data rows use.
                // Each pair adds a label cell, a 5px gap and a value cell, with another 5px gap
                // between pairs, so n pairs give 4n-1 cells; for example, 2 pairs give 7.
                for (j = 0; j < AddSectionColLayOut; j++)
                {
                    // The gap cell before a pair is skipped for the first pair, so the row does
                    // not start with a gutter.
                    if (j > 0)
                    {
                        sb.Append("<td style=\"width:5px\"></td>");
                    }
                    // A single pair splits the row 25% label to 75% value. Several pairs share the
                    // width equally through colsWidth.
                    if (AddSectionColLayOut == 1)
                    {
                        sb.Append("<td style=\"width:25%; padding:2px;\">");
                    }
                    else
                    {
                        sb.Append("<td style=\"width:" + colsWidth + "%; padding:2px;\">");
                    }
                    // The sizing cells stay empty; they exist only so the browser fixes the column
                    // widths for the rows that follow.
                    sb.Append("</td>");
                    sb.Append("<td style=\"width:5px\"></td>");
                    if (AddSectionColLayOut == 1)
                    {
                        sb.Append("<td style=\"width:75%; padding:2px;\">");
                    }
                    else
                    {
                        sb.Append("<td style=\"width:" + colsWidth + "%; padding:2px;\">");
                    }
                    sb.Append("</td>");
                }
                sb.Append("</tr>");
                // Each pass builds one table row of up to AddSectionColLayOut fields. The loop
                // ends when the field iterator is exhausted.
                while (CreatenewRow)
                {
                    // Reset for each row, so a row that ends up with no rendered field is not
                    // emitted.
                    foundone = false;
                    sb.Append("<tr style=\"width:100%;\">");
                    // col counts the column pairs filled in this row. A skipped field decrements
                    // it further down, so the same slot is tried again with the next field.
                    for (col = 0; col < AddSectionColLayOut; col++)
                    {
                        // When MoveNext returns false, the else branch at the bottom ends both
                        // this row and the outer row loop.
                        if (xpathitrfield.MoveNext())
                        {
                            // A missing Name attribute gives an empty string, since GetAttribute
                            // returns "" for absent attributes. The name is used in control IDs
                            // with spaces replaced by underscores.
                            fName = xpathitrfield.Current.GetAttribute("Name", "");
                            bool isHtmlEncodeRequired = false;
                            // A parseable HTMLDecoding value ("true"/"false", any case) sets the
                            // flag; anything else leaves it false. When true, raw values are
                            // passed through HtmlDecode before they are written.
                            if (xpathitrfield.Current.GetAttribute("HTMLDecoding", "") != "")
                            {
                                isHtmlEncodeRequired = false;
                                if (!string.IsNullOrEmpty(xpathitrfield.Current.GetAttribute("HTMLDecoding", "")) && !Boolean.TryParse(xpathitrfield.Current.GetAttribute("HTMLDecoding", ""), out isHtmlEncodeRequired))
                                {
                                    isHtmlEncodeRequired = false;
                                }
                            }
                            // Linear search of FieldNames for this field's name. After the loop, j
                            // equals FieldNames.Count exactly when no match was found.
                            for (j = 0; j < FieldNames.Count; j++)
                            {
                                if (FieldNames[j] == fName) break;
                            }
                            // Only fields not named in FieldNames are rendered. A matching field
                            // falls through to the else branch that decrements col.
                            if (j >= FieldNames.Count)
                            {
                                // Every field after the first in a row is preceded by a one-cell
                                // gap, matching the gutter cells in the sizing row.
                                if (col > 0)
                                {
                                    sb.Append("<td colspan=\"1\"></td>");
                                }
                                // A new section is made only at the first rendered field and only
                                // when a heading is wanted. With no heading, output goes to the
                                // current Sections[SectionIndex] or, at -1, to ItemContainer.
                                if (!SectionInitialized)
                                {
                                    if (DispAddSectionHeading)
                                    {
                                        // The pre-increment moves the caller's SectionIndex to the
                                        // new slot. For example, -1 becomes 0, so the rest of this
                                        // call writes into Sections[0].
                                        Sections[++SectionIndex] = new SquareBlankSection();
                                        // Section IDs are one-based. For example, with form ID
                                        // "F1" and a new SectionIndex of 2, the ID is
                                        // "F1_Section_3".
                                        Sections[SectionIndex].ID = this.ID + "_Section_" + System.Convert.ToString(SectionIndex + 1);
                                        Sections[SectionIndex].TenantName = this.TenantName;
                                        Sections[SectionIndex].SectionHeading = AddSectionName;
                                        Sections[SectionIndex].TitleBarVisible = true;
                                        // Starts the field count for the new section. The count is
                                        // raised for every rendered field and decides at the end
                                        // whether the section is attached.
                                        FieldsPerSection[SectionIndex] = 0;
                                        FieldsPerSection[SectionIndex] = 0;
                                        if (DisplayAddSectionBorder)
                                        {
                                            Sections[SectionIndex].DisplayBorder = true;
                                        }
                                        else
                                        {
                                            Sections[SectionIndex].DisplayBorder = false;
                                        }
                                        // Maps the alignment text to the section's image setting
                                        // as written: "DISABLE" gives IsImage, "LEFT" gives
                                        // ImgAlignRight, and any other non-empty text gives
                                        // ImgAlignLeft. A null or empty value leaves the section's
                                        // own default in place.
                                        if (AddSectionImageAlignment != null && AddSectionImageAlignment != "")
                                        {
                                            if (AddSectionImageAlignment == "DISABLE")
                                            {
                                                Sections[SectionIndex].ImageAlignment = SquareBlankSection.m_ImageAlignment.IsImage;
                                            }
                                            else if (AddSectionImageAlignment == "LEFT")
                                            {
                                                Sections[SectionIndex].ImageAlignment = SquareBlankSection.m_ImageAlignment.ImgAlignRight;
                                            }
                                            else
                                            {
                                                Sections[SectionIndex].ImageAlignment = SquareBlankSection.m_ImageAlignment.ImgAlignLeft;
                                            }
                                        }
                                    }
                                }
                                // Set even when no headed section was created, so the closing
                                // table tag and the final section handling still run.
                                SectionInitialized = true;
                                foundone = true;

                                // Only "FALSE" in any case hides the label. When the label is
                                // hidden, the value cell spans three columns and the label
                                // settings below keep whatever they held before.
                                if (xpathitrfield.Current.GetAttribute("LabelVisible", "").ToUpper() == "FALSE")
                                {
                                    LabelRender = "FALSE";
                                }
                                else
                                {
                                    LabelRender = "TRUE";
                                    // Alignment values are lowercased so they can go straight into
                                    // the align and valign HTML attributes.
                                    LabelTextAlign = xpathitrfield.Current.GetAttribute("LabelAlign", "").ToLower();
                                    LabelVAlign = xpathitrfield.Current.GetAttribute("LabelValign", "").ToLower();
                                    LabelCssclass = xpathitrfield.Current.GetAttribute("LabelCssClass", "");

                                    // Defaults: the label is right-aligned, top-aligned and uses
                                    // the LabelText class when its attributes are empty.
                                    if ((LabelTextAlign == "") || (LabelTextAlign == null))   LabelTextAlign = "right";
                                    if ((LabelVAlign == "") || (LabelVAlign == null))    LabelVAlign = "top";
                                    if ((LabelCssclass == "") || (LabelCssclass == null))   LabelCssclass = "LabelText";
                                }


                                // The value cell defaults to left and top alignment when the Align
                                // or Valign attributes are empty.
                                ColumnAlignment = xpathitrfield.Current.GetAttribute("Align", "").ToLower();
                                ColumnValignment = xpathitrfield.Current.GetAttribute("Valign", "").ToLower();
                                if ((ColumnAlignment == "") || (ColumnAlignment == null)) ColumnAlignment = "left";
                                if ((ColumnValignment == "") || (ColumnValignment == null)) ColumnValignment = "top";

                                // A missing view-state entry gives null, which does not equal
                                // ReadOnly, so that case takes the editable branch.
                                if (ViewState[Constants.DisplayMode] as string == Constants.ReadOnly)
                                {
                                    // The read-only CSS class for the value span defaults to
                                    // "Text".
                                    ColumnDisplayCssClass = xpathitrfield.Current.GetAttribute("ReadOnlyCssClass", "");
                                    if ((ColumnDisplayCssClass == "") || (ColumnDisplayCssClass == null))
                                        ColumnDisplayCssClass = "Text";
                                    if (LabelRender == "TRUE")
                                    {
                                        // Label cell for the read-only view. The label text is
                                        // HTML-encoded and followed by ": ".
                                        sb.Append("<td colspan=\"1\" style=\"padding:2px;\" align=\"" + LabelTextAlign + "\" valign=\"" + LabelVAlign + "\">");
                                        sb.Append("<span class=\"" + LabelCssclass + "\">");
                                        // The label text is added only when the field has a
                                        // DisplayTextID or Label attribute. Otherwise the span
                                        // stays empty, but the cell is still written so the
                                        // columns line up.
                                        if (xpathitrfield.Current.GetAttribute("DisplayTextID", "") != "" || xpathitrfield.Current.GetAttribute("Label", "") != "")
                                            sb.Append(Page.Server.HtmlEncode(Localization.GetString("ALResource",
                                                this.TenantName,
                                                "DisplayTextID", "Label", null,
                                                xpathitrfield.Current)) + ": ");
                                        sb.Append("</span>");
                                        sb.Append("</td>");
                                    }
                                    if (LabelRender == "TRUE")
                                    {
                                        // Gap cell between label and value, matching the 5px
                                        // gutter in the sizing row.
                                        sb.Append("<td style=\"padding:2px;\" colspan=\"1\"></td>");
                                    }
                                    if (LabelRender == "TRUE")
                                    {
                                        // With a label, the value uses one cell. Without one, the
                                        // value cell spans three columns to cover the label, gap
                                        // and value positions.
                                        sb.Append("<td style=\"padding:2px;\" colspan=\"1\" align=\"" + ColumnAlignment + "\" valign=\"" + ColumnValignment + "\">");
                                    }
                                    else
                                    {
                                        sb.Append("<td style=\"padding:2px;\" colspan=\"3\" align=\"" + ColumnAlignment + "\" valign=\"" + ColumnValignment + "\">");
                                    }
                                    // The value span stays open while the UIType switch writes
                                    // into it. It is closed after the switch.
                                    sb.Append("<span class=\"" + ColumnDisplayCssClass + "\">");
                                    // May be null when the field has no Value child. Each UIType
                                    // case checks for that before it reads a value.
                                    xpValueListnav = xpathitrfield.Current.SelectSingleNode("Value");
                                    // Resets the per-field working values so nothing leaks from
                                    // the previous field.
                                    strValue = "";
                                    formattedData = "";
                                    dateFieldFormat = "";
                                    columnCurrencyDecimalDigits = "";
                                    numberDecDigits = "";
                                    FormattingRequired = "No";
                                    // Formatting applies only when this attribute equals "YES" in
                                    // any case. A missing attribute is treated as "No".
                                    if (xpathitrfield.Current.GetAttribute("FormattingRequired", "") != "")
                                    {
                                        strFormattingRequired = xpathitrfield.Current.GetAttribute("FormattingRequired", "");
                                    }
                                    else
                                    {
                                        strFormattingRequired = "No";
                                    }
                                 

                                    // Built before any column override is applied, so the copy
                                    // stored in OrgFormatsObj keeps the personalized settings
                                    // without this field's overrides.
                                    if (strPersonalizationFormatPath != "")
                                    {
                                        clsColPersonalizedFormatObj = new Formats(strPersonalizationFormatPath);
                                        this.OrgFormatsObj = clsColPersonalizedFormatObj.Copy();
                                    }
                                    if (xpValueListnav != null)
                                    {
                                        // InnerXml keeps any markup and entity escapes inside
                                        // Value. That is why the HTMLDecoding flag decides whether
                                        // the text is decoded before output.
                                        strValue = xpValueListnav.InnerXml;
                                    }
                                    // The currency code is shown unless ShowCurrency equals
                                    // "FALSE" in any case, so a missing attribute shows it.
                                    if (xpathitrfield.Current.GetAttribute("ShowCurrency", "").ToUpper() == "FALSE")
                                    {
                                        showCurrency = false;
                                    }
                                    else
                                    {
                                        showCurrency = true;
                                    }
                                    // UIType is compared in upper case. A type not listed here
                                    // falls to the default case, which writes the raw or
                                    // numerically formatted value.
                                    switch (xpathitrfield.Current.GetAttribute("UIType", "").ToUpper())
                                    {
                                        case "CURRENCY":
                                            {
                                                // Currency values are stored as code and amount
                                                // joined by "$AL$". For example, "USD$AL$1234.5"
                                                // splits into "USD" and "1234.5".
                                                string[] stArrValue = { "$AL$" };
                                                if (xpValueListnav != null)
                                                {
                                                    string[] arrValue = xpValueListnav.InnerXml.Split(stArrValue, StringSplitOptions.None);
                                                    // The amount is formatted only when both parts are
                                                    // present and FormattingRequired is YES. A
                                                    // NumberDecimalDigits attribute first overrides the
                                                    // formatter's currency decimal digits for this
                                                    // field.
                                                    if (arrValue.Length >= 2 && arrValue[1] != null && strFormattingRequired.ToUpper().ToString() == "YES")
                                                    {
                                                        if (xpathitrfield.Current.GetAttribute("NumberDecimalDigits", "") != "")
                                                        {
                                                            columnCurrencyDecimalDigits = xpathitrfield.Current.GetAttribute("NumberDecimalDigits", "");
                                                            clsColPersonalizedFormatObj.ColumnCurrencyDecimalDigits = columnCurrencyDecimalDigits;
                                                        }
                                                        
                                                       
                                                        FormattingRequired = "Yes";
                                                        // The formatted amount replaces the raw one in the
                                                        // array, so the output below prints the formatted
                                                        // text.
                                                        formattedData = clsColPersonalizedFormatObj.FormatCurrencyField(arrValue[1], format);
                                                        arrValue[1] = formattedData;
                                                    }
                                                    if (arrValue != null)
                                                    {
                                                        // A value with no "$AL$" separator splits into one
                                                        // element and writes nothing.
                                                        if (arrValue.Length >= 2 && arrValue[0] != null && arrValue[1] != null)
                                                        {
                                                            // With the code shown, the output is the code, a
                                                            // space, then the amount, for example "USD 1234.5"
                                                            // when unformatted. Without the code, only the
                                                            // amount is written.
                                                            if (showCurrency)
                                                            {
                                                                sb.Append(arrValue[0] + " " + arrValue[1]);
                                                            }
                                                            else
                                                            {
                                                                sb.Append(arrValue[1]);
                                                            }
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        case "CALENDAR":
                                            {
                                                // A calendar field without a Value child writes
                                                // nothing into the span.
                                                if (xpValueListnav != null)
                                                {
                                                    // A DateFieldFormat attribute overrides the
                                                    // personalized date format for this field only.
                                                    if (xpathitrfield.Current.GetAttribute("DateFieldFormat", "") != "")
                                                    {
                                                        dateFieldFormat = xpathitrfield.Current.GetAttribute("DateFieldFormat", "");
                                                        clsColPersonalizedFormatObj.ColumnDateFieldFormat = dateFieldFormat;
                                                    }
                                                    
                                                    // The raw Value text is handed to FormatDateField
                                                    // together with the culture chosen above.
                                                    formattedData = clsColPersonalizedFormatObj.FormatDateField(strValue, format);
                                                    sb.Append(formattedData);
                                                }
                                                break;
                                            }
                                        case "RANGECALENDAR":
                                            {
                                                if (xpValueListnav != null)
                                                {
                                                    // Range values come from the FromDate and ToDate
                                                    // children of Value. Each stays null when its child
                                                    // is missing.
                                                    string strFromDate, strToDate;
                                                    strFromDate = strToDate = null;
                                                    if (xpathitrfield.Current.GetAttribute("DateFieldFormat", "") != "")
                                                    {
                                                        dateFieldFormat = xpathitrfield.Current.GetAttribute("DateFieldFormat", "");
                                                        clsColPersonalizedFormatObj.ColumnDateFieldFormat = dateFieldFormat;
                                                    }
                                                    if ((xpValueListnav.SelectSingleNode("FromDate") != null) && (null != xpathitrfield.Current.GetAttribute("UIType", "")) && (xpathitrfield.Current.GetAttribute("UIType", "").ToUpper().Trim() == "RANGECALENDAR"))
                                                    {
                                                        strFromDate = xpValueListnav.SelectSingleNode("FromDate").Value;
                                                    }
                                                    if ((xpValueListnav.SelectSingleNode("ToDate") != null) && (null != xpathitrfield.Current.GetAttribute("UIType", "")) && (xpathitrfield.Current.GetAttribute("UIType", "").ToUpper().Trim() == "RANGECALENDAR"))
                                                    {
                                                        strToDate = xpValueListnav.SelectSingleNode("ToDate").Value;
                                                    }
                                                    // Only an empty string triggers the default range; a
                                                    // missing child leaves null, which is passed on
                                                    // unchanged. The default runs from seven days before
                                                    // now up to today.
                                                    if (strFromDate == "" || strToDate == "")
                                                    {
                                                        System.DateTime date = System.DateTime.Now;
                                                        date = date.AddDays(-7);

                                                        // Builds "day MonthName year" text from the date
                                                        // parts. For example, day 3 of month 5 gives "3 May"
                                                        // followed by the year.
                                                        strFromDate = date.Day + " " + arr_Months[date.Month - 1] + " " + date.Year;
                                                        strToDate = System.DateTime.Now.Day + " " + arr_Months[System.DateTime.Now.Month - 1] + " " + System.DateTime.Now.Year;
                                                    }
                                                    // Both ends are formatted and joined with
                                                    // non-breaking spaces around the localized "To"
                                                    // text, giving "from   To   to".
                                                    formattedData = clsColPersonalizedFormatObj.FormatDateField(strFromDate, format) + "&nbsp;&nbsp;&nbsp; " + Welbeza.Localization.GetString("ALResource",
                        this.TenantName,
                        "To_Shared") + " &nbsp;&nbsp;&nbsp;" + clsColPersonalizedFormatObj.FormatDateField(strToDate, format);

                                                    strFromDate = formattedData;
                                                    
                                                    sb.Append(strFromDate);
                                                }
                                                break;
                                            }
                                        case "FILEBINDER":
                                        case "BINDER":
                                            {
                                                // A Binder control is created even in the read-only
                                                // view. The markup gathered so far is flushed first,
                                                // so the control lands inside the open value span.
                                                Binder BinderObj = new Binder();
                                                // The ID joins the control ID, form name and field
                                                // name with spaces replaced by underscores. For
                                                // example, form "Order Form" and field "Ship To"
                                                // give "{ID}_BINDER_Order_Form_Ship_To".
                                                BinderObj.ID = this.ID + "_BINDER_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_');
                                                BinderObj.TenantName = this.TenantName;
                                                BinderObj.SolutionName = SolutionName;
                                                BinderObj.ShowUploadButton = false;
                                                BinderObj.ShowErrorMessage = true;
                                                // Action-bar clicks on the binder reach
                                                // Binder_ActionBarClick on this form.
                                                BinderObj.ActionBarClick += new EventHandler(Binder_ActionBarClick);

                                                if (xpathitrfield.Current != null)
                                                {
                                                    // ShowDescription is true only for a parseable
                                                    // "true". Empty or unparseable text leaves it false.
                                                    bool showDescription = false;
                                                    if (!string.IsNullOrEmpty(xpathitrfield.Current.GetAttribute("ShowDescription", "")) && (!Boolean.TryParse(xpathitrfield.Current.GetAttribute("ShowDescription", ""), out showDescription)))
                                                    {
                                                        showDescription = false;
                                                    }
                                                    BinderObj.ShowDescription = showDescription;
                                                    // The binder mode follows the form's display mode.
                                                    // When the Disable value in strDisableCtrl equals
                                                    // Constants.Yes, strDisplayType is used instead.
                                                    strTemp = ViewState[Constants.DisplayMode] as string;
                                                    if (!string.IsNullOrEmpty(strDisableCtrl) && strDisableCtrl.ToUpper().Equals(Constants.Yes))
                                                    {
                                                        strTemp = strDisplayType;
                                                    }
                                                    // Only Constants.Edit gives an editable binder.
                                                    // ReadOnly and every other value give Readonly.
                                                    switch (strTemp.ToUpper())
                                                    {
                                                        case Constants.Edit:
                                                            {
                                                                BinderObj.Mode = Welbeza.CustomControls.Binder.Modes.Edit;
                                                                break;
                                                            }
                                                        case Constants.ReadOnly:
                                                            {
                                                                BinderObj.Mode = Welbeza.CustomControls.Binder.Modes.Readonly;
                                                                break;
                                                            }
                                                            
                                                        default:
                                                            {
                                                                BinderObj.Mode = Welbeza.CustomControls.Binder.Modes.Readonly;
                                                                break;
                                                            }
                                                    }

                                                    // Maps the Layout attribute to a binder layout, with
                                                    // CommaSeparated as the default. The column-count
                                                    // check after this block assigns Layout again.
                                                    strTemp = xpathitrfield.Current.GetAttribute("Layout", "");
                                                    switch (strTemp.ToUpper())
                                                    {
                                                        case Constants.CommaSeparated:
                                                            {
                                                                BinderObj.Layout = Welbeza.CustomControls.Binder.LayoutType.CommaSeparated;
                                                                break;
                                                            }
                                                        case Constants.BinderList:
                                                            {
                                                                BinderObj.Layout = Welbeza.CustomControls.Binder.LayoutType.BinderList;
                                                                break;
                                                            }
                                                        case Constants.List:
                                                            {
                                                                BinderObj.Layout = Welbeza.CustomControls.Binder.LayoutType.List;
                                                                break;
                                                            }
                                                        default:
                                                            {
                                                                BinderObj.Layout = Welbeza.CustomControls.Binder.LayoutType.CommaSeparated;
                                                                break;
                                                            }
                                                    }
                                                    // The binder is reset when its field name appears in
                                                    // ResetBinderList or when ResetBinders is set for
                                                    // all binders.
                                                    if (ResetBinderList.Contains(fName))
                                                    {
                                                        BinderObj.Reset = true;
                                                    }
                                                    else
                                                    {
                                                        BinderObj.Reset = false;
                                                    }
                                                    if (ResetBinders)
                                                    {
                                                        BinderObj.Reset = true;
                                                    }
                                                    // Configuration names, FIELDNAME, download URL and
                                                    // error message are copied straight from the field's
                                                    // attributes.
                                                    strTemp = xpathitrfield.Current.GetAttribute("BinderConfigName", "");
                                                    BinderObj.ConfigName = (strTemp);
                                                    strTemp = xpathitrfield.Current.GetAttribute("ListConfigName", "");
                                                    BinderObj.ListConfigurationName = (strTemp);
                                                    
                                                    strTemp = xpathitrfield.Current.GetAttribute("FIELDNAME", "");
                                                    BinderObj.FieldName = (strTemp);

                                                    strTemp = xpathitrfield.Current.GetAttribute("DownLoadURL", "");
                                                    BinderObj.DownloadUrl = (strTemp);
                                                    BinderObj.ErrorMessage = xpathitrfield.Current.GetAttribute("ErrorMessage", "");
                                                    // InputXML precedence: the Value child's InnerXml
                                                    // replaces a BinderXML file path. The check after
                                                    // this block then sets the file path again when that
                                                    // file exists, so an existing file wins.
                                                    if (File.Exists(xpathitrfield.Current.GetAttribute("BinderXML", "")))
                                                    {
                                                        BinderObj.InputXML = xpathitrfield.Current.GetAttribute("BinderXML", "");
                                                    }
                                                    if (xpathitrfield.Current.SelectSingleNode("Value") != null)
                                                    {
                                                        BinderObj.InputXML = xpathitrfield.Current.SelectSingleNode("Value").InnerXml;
                                                    }
                                                }
                                                // Replaces the layout chosen from the Layout
                                                // attribute. Several column pairs give
                                                // TwoColumnsInARow and a single pair gives Default.
                                                if (AddSectionColLayOut != 1)
                                                {
                                                    BinderObj.Layout = Welbeza.CustomControls.Binder.LayoutType.TwoColumnsInARow;
                                                }
                                                else
                                                {
                                                    BinderObj.Layout = Welbeza.CustomControls.Binder.LayoutType.Default;
                                                }
                                                if (xpathitrfield.Current != null && File.Exists(xpathitrfield.Current.GetAttribute("BinderXML", "")))
                                                {
                                                    BinderObj.InputXML = xpathitrfield.Current.GetAttribute("BinderXML", "");
                                                }
                                                // The markup built so far, including the open cell
                                                // and span, is added before the binder so the
                                                // control appears in the right place. The builder is
                                                // then cleared so that markup is not written twice.
                                                if (SectionIndex == -1)
                                                {
                                                    ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                    ItemContainer.Controls.Add(BinderObj);
                                                }
                                                else
                                                {
                                                    Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                    Sections[SectionIndex].ItemContainer.Controls.Add(BinderObj);
                                                }
                                                sb.Remove(0, sb.Length);
                                                break;
                                            }
                                        case "TEXTAREA":
                                            {

                                                if (xpValueListnav != null)
                                                {
                                                    // For a multi-line value, each newline becomes
                                                    // "<br/>" before optional decoding, so line breaks
                                                    // show in HTML.
                                                    string tempStr = xpValueListnav.InnerXml;
                                                   
                                                    tempStr = tempStr.Replace(('\n').ToString(), "<br/>");
                                                    if (isHtmlEncodeRequired)
                                                    {
                                                        sb.Append(Page.Server.HtmlDecode(tempStr));
                                                    }
                                                    else
                                                    {
                                                        sb.Append(tempStr);
                                                    }
                                                }
                                                break;
                                            }

                                        case "MULTISELECT":
                                            {
                                                // Opens a nested one-cell table around the selected
                                                // values. The LIST path below and the path after it
                                                // each close that table themselves.
                                                sb.Append("<table cellpadding=\"0\" cellspacing=\"0\"><tr>");
                                                sb.Append("<td class=\"Text\">");

                                                string[] arrHidden = null;
                                                if (xpathitrfield == null) break;

                                                // "LIST" in any case writes one value per table row.
                                                // Any other layout writes the stored text as it is.
                                                strselectionValueDisplayLayout = xpathitrfield.Current.GetAttribute("SelectedValueDisplayLayout", "").ToUpper();
                                                if (strselectionValueDisplayLayout == "LIST" && xpValueListnav != null)
                                                {
                                                    // The stored value is split on the delimiters in
                                                    // arr_MultiselectDelimiter. Each part goes into its
                                                    // own row, unencoded.
                                                    arrHidden = xpValueListnav.InnerXml.Split(arr_MultiselectDelimiter, StringSplitOptions.None);
                                                    sb.Append("<table class=\"CalendarDateBK\" cellspacing=\"1\" cellpadding=\"0\">");
                                                    foreach (string s in arrHidden)
                                                    {
                                                        sb.Append("<tr class=\"SectionBK\"><td class=\"Text\">");
                                                        sb.Append(s);
                                                        sb.Append("</td></tr>");
                                                    }
                                                    sb.Append("</table>");
                                                    sb.Append("</td></tr></table>");
                                                    // This break leaves the switch, so the plain-text
                                                    // output below is skipped for the LIST layout.
                                                    break;
                                                }
                                                if (xpValueListnav != null)
                                                    sb.Append(xpValueListnav.InnerXml);
                                                sb.Append("</td></tr></table>");
                                                break;
                                            }
                                        case "RADIOBUTTON":
                                            {
                                                // A radio field without a Value child writes
                                                // nothing. The selection itself is read from the
                                                // Item children, not from Value.
                                                if (xpValueListnav == null) break;
                                                string strSelectedNode = null;
                                                xpathitrValueslst = null;
                                                xpathitrValueslst = xpathitrfield.Current.Select("Item");
                                                while (xpathitrValueslst.MoveNext())
                                                {
                                                    xpValueListnav = xpathitrValueslst.Current.SelectSingleNode("Value");
                                                    // The first Item marked Selected="YES" supplies the
                                                    // text. This break leaves only the while loop, so
                                                    // later selected items are ignored.
                                                    if (xpathitrValueslst.Current.GetAttribute("Selected", "").ToUpper() == "YES")
                                                    {
                                                        strSelectedNode = Localization.GetString("ALResource",
                        this.TenantName, "DisplayTextID", null,
                        "DisplayValue",
                        xpathitrValueslst.Current);

                                                        break;
                                                    }
                                                }
                                                // When nothing is selected, or the text is empty,
                                                // the span stays empty.
                                                if (strSelectedNode == null || strSelectedNode == "")
                                                    break;
                                                // The localized text is HTML-encoded, because it
                                                // comes from resource or XML text rather than stored
                                                // markup.
                                                sb.Append(HttpUtility.HtmlEncode(strSelectedNode));
                                                break;
                                            }
                                        case "CHECKBOX":
                                            {
                                                // A checkbox field without a Value child writes
                                                // nothing. The selection comes from the Item
                                                // children.
                                                if (xpValueListnav == null) break;
                                                string strSelectedNode = null;
                                                string strTextvalue = null;
                                                xpathitrValueslst = null;
                                                xpathitrValueslst = xpathitrfield.Current.Select("Item");
                                                while (xpathitrValueslst.MoveNext())
                                                {
                                                    if (xpathitrValueslst.Current.GetAttribute("Selected", "").ToUpper() == "YES")
                                                    {
                                                        // If the text lookup for an item throws, that item
                                                        // is treated as having empty text and is left out of
                                                        // the list.
                                                        try
                                                        {
                                                            strTextvalue = Localization.GetString("ALResource",
                                                                this.TenantName, "DisplayTextID", null,
                                                                "DisplayValue",
                                                                xpathitrValueslst.Current);


                                                        }
                                                        catch (Exception)
                                                        {

                                                            strTextvalue = "";
                                                        }

                                                        // Selected texts are joined with ", ". For example,
                                                        // items A (selected), B and C (selected) give "A,
                                                        // C".
                                                        if (strTextvalue != null && strTextvalue != "")
                                                        {
                                                            if (strSelectedNode == null || strSelectedNode == "")
                                                            {
                                                                strSelectedNode = strTextvalue;
                                                            }
                                                            else
                                                            {
                                                                strSelectedNode = strSelectedNode + ", " + strTextvalue;
                                                            }
                                                        }
                                                    }
                                                }
                                                if (strSelectedNode == null || strSelectedNode == "")
                                                    break;
                                                sb.Append(HttpUtility.HtmlEncode(strSelectedNode));
                                                break;
                                            }
                                        default:
                                            {
                                                // Default read-only output. Numeric formatting is
                                                // applied only with FormattingRequired YES and a
                                                // matching DataType; otherwise the raw Value is
                                                // written.
                                                if (xpValueListnav != null)
                                                {
                                                    if (strFormattingRequired.ToUpper().ToString() == "YES")
                                                    {
                                                        switch (xpathitrfield.Current.GetAttribute("DataType", "").ToUpper())
                                                        {
                                                            // NUMERIC and INTEGER force zero decimal digits
                                                            // before formatting, whatever the personalized
                                                            // setting.
                                                            case "NUMERIC":
                                                            case "INTEGER":
                                                                {
                                                                    clsColPersonalizedFormatObj.ColumnNumberDecimalDigits = "0";
                                                                    FormattingRequired = "Yes";
                                                                    formattedData = clsColPersonalizedFormatObj.FormatNumericField(strValue, format);
                                                                    sb.Append(formattedData);
                                                                    break;
                                                                }
                                                            // FLOAT uses DigitsAfterDecimal when present, and
                                                            // otherwise the personalized float digits.
                                                            case "FLOAT":
                                                                {
                                                                    if (xpathitrfield.Current.GetAttribute("DigitsAfterDecimal", "") != "")
                                                                    {
                                                                        numberDecDigits = xpathitrfield.Current.GetAttribute("DigitsAfterDecimal", "");
                                                                        clsColPersonalizedFormatObj.ColumnFloatDecimalDigits = numberDecDigits;
                                                                    }
                                                                  
                                                                  
                                                                    FormattingRequired = "Yes";
                                                                    formattedData = clsColPersonalizedFormatObj.FormatFloatField(strValue, format);
                                                                    sb.Append(formattedData);
                                                                    break;
                                                                }
                                                        }
                                                        // Any other DataType leaves the marker at "No", so
                                                        // the raw value is written even though formatting
                                                        // was requested.
                                                        if (FormattingRequired == "No")
                                                        {
                                                            if (isHtmlEncodeRequired)
                                                            {
                                                                sb.Append(Page.Server.HtmlDecode(xpValueListnav.InnerXml));
                                                            }
                                                            else
                                                            {
                                                                sb.Append(xpValueListnav.InnerXml);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Without formatting, the raw InnerXml is written,
                                                        // decoded first when HTMLDecoding was true.
                                                        if (isHtmlEncodeRequired)
                                                        {
                                                            sb.Append(Page.Server.HtmlDecode(xpValueListnav.InnerXml));
                                                        }
                                                        else
                                                        {
                                                            sb.Append(xpValueListnav.InnerXml);
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                    }


                                    // Counts this field toward its section. The count decides
                                    // whether the section is attached at the end.
                                    if (SectionIndex != -1)
                                    {
                                        FieldsPerSection[SectionIndex] = FieldsPerSection[SectionIndex] + 1;
                                    }
                                    // Closes the value span and cell opened before the switch.
                                    // After a binder flush, these tags start the cleared builder.
                                    sb.Append("</span>");
                                    sb.Append("</td>");
                                }
                                else
                                {
                                    // Editable branch: both CSS classes default to "Text". The
                                    // editable class goes on input controls and the read-only
                                    // class on display spans.
                                    strColumnEditableCssclass = xpathitrfield.Current.GetAttribute("EditableCssClass", "");
                                    if ((strColumnEditableCssclass == "") || (strColumnEditableCssclass == null))
                                        strColumnEditableCssclass = "Text";
                                    strColumnDisplayCssclass = xpathitrfield.Current.GetAttribute("ReadOnlyCssClass", "");
                                    if ((strColumnDisplayCssclass == "") || (strColumnDisplayCssclass == null))
                                        strColumnDisplayCssclass = "Text";
                                    // Disable and DisplayType are uppercased, with defaults "NO"
                                    // and Constants.ReadOnly. Disable "YES" with DisplayType Edit
                                    // shows a disabled control; with any other DisplayType it
                                    // shows plain text.
                                    strDisableCtrl = xpathitrfield.Current.GetAttribute("Disable", "").ToUpper();
                                    strDisplayType = xpathitrfield.Current.GetAttribute("DisplayType", "").ToUpper();
                                    if ((strDisableCtrl == null) || (strDisableCtrl == ""))
                                        strDisableCtrl = "NO";
                                    if ((strDisplayType == null) || (strDisplayType == ""))
                                        strDisplayType = Constants.ReadOnly;
                                    // Same per-field formatter rebuild as in the read-only branch.
                                    // Calendar and currency controls below read their formats from
                                    // it.
                                    if (strPersonalizationFormatPath != "")
                                    {
                                        clsColPersonalizedFormatObj = new Formats(strPersonalizationFormatPath);
                                        this.OrgFormatsObj = clsColPersonalizedFormatObj.Copy();
                                    }
                                    // The label cell gets a "*" span in the Mandatory class when
                                    // IsMandatory equals "YES" in any case.
                                    if (LabelRender == "TRUE")
                                    {
                                        sb.Append("<td colspan=\"1\" style=\"padding:2px;\" align=\"" + LabelTextAlign + "\" valign=\"" + LabelVAlign + "\">");
                                        if (xpathitrfield.Current.GetAttribute("IsMandatory", "").ToUpper() == "YES")
                                            sb.Append("<span class=\"Mandatory\">*</span>");
                                        sb.Append("<span class=\"" + LabelCssclass + "\">");
                                        if (xpathitrfield.Current.GetAttribute("DisplayTextID", "") != "" || xpathitrfield.Current.GetAttribute("Label", "") != "")
                                            sb.Append(Page.Server.HtmlEncode(Localization.GetString("ALResource",
                        this.TenantName,
                        "DisplayTextID", "Label", null,
                        xpathitrfield.Current)) + ": ");
                                        sb.Append("</span>");
                                        sb.Append("</td>");
                                    }
                                    if (LabelRender == "TRUE")
                                    {
                                        sb.Append("<td style=\"padding:2px;\" colspan=\"1\"></td>");
                                    }
                                    if (LabelRender == "TRUE")
                                    {
                                        sb.Append("<td style=\"padding:2px;\" colspan=\"1\" align=\"" + ColumnAlignment + "\" valign=\"" + ColumnValignment + "\">");
                                    }
                                    else
                                    {
                                        // With the label hidden, the mandatory star moves into the
                                        // three-column value cell so it is still visible.
                                        sb.Append("<td style=\"padding:2px;\" colspan=\"3\" align=\"" + ColumnAlignment + "\" valign=\"" + ColumnValignment + "\">");
                                        if (xpathitrfield.Current.GetAttribute("IsMandatory", "").ToUpper() == "YES")
                                            sb.Append("<span class=\"Mandatory\">*</span>");
                                    }
                                    // Flushes the row markup up to the open value cell before any
                                    // server control is added. Each control then follows its cell
                                    // in document order.
                                    if (SectionIndex == -1)
                                    {
                                        ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                    }
                                    else
                                    {
                                        Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                    }
                                    sb.Remove(0, sb.Length);
                                    // Same upper-case UIType values as the read-only switch. Any
                                    // other value, including an empty one, becomes a plain text
                                    // box in the default case.
                                    switch (xpathitrfield.Current.GetAttribute("UIType", "").ToUpper())
                                    {
                                        case "EDITBOX":
                                            {
                                                // Each control list and its index move together: the
                                                // index must equal the list count before Add, so
                                                // list[index] is the new control. This holds as long
                                                // as the index is raised only once after each Add.
                                                EditBoxList.Add(new System.Web.UI.WebControls.TextBox());
                                                EditBoxList[EditBoxIndex].ID = this.ID + "_EB_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_');
                                                // FieldInfo links the field name and UI type to this
                                                // control's index, so other code can find the
                                                // control by field name later.
                                                FieldInfo.Add(new Field(fName, "EDITBOX", EditBoxIndex, null));
                                                // Validation rules are registered against the same
                                                // index, which is why this call comes before the
                                                // index is incremented.
                                                AddValidationInfo(xpathitrfield.Current, EditBoxIndex);
                                                xpValueListnav = xpathitrfield.Current.SelectSingleNode("Value");
                                                if (xpValueListnav != null)
                                                {
                                                    strValue = xpValueListnav.InnerXml;
                                                    // The stored value is HTML-decoded for the text box,
                                                    // so an escaped "&amp;" shows as "&".
                                                    EditBoxList[EditBoxIndex].Text = HttpUtility.HtmlDecode(strValue);
                                                }
                                                // TextMode equal to Constants.Password, in any case,
                                                // masks the input. The autocomplete attribute is
                                                // added only for that mode.
                                                if ((xpathitrfield.Current.GetAttribute("TextMode", "").ToUpper() == Constants.Password))
                                                {
                                                    EditBoxList[EditBoxIndex].TextMode = TextBoxMode.Password;
                                                    EditBoxList[EditBoxIndex].Attributes.Add("autocomplete", Constants.Off); // keeps the browser from remembering passwords
                                                }
                                                // Width defaults to 30 columns. A numeric
                                                // ControlWidth replaces it, for example "45" gives
                                                // 45, and text that does not parse falls back to 30.
                                                if (xpathitrfield.Current.GetAttribute("ControlWidth", "") == "")
                                                {
                                                    EditBoxList[EditBoxIndex].Columns = 30;
                                                }
                                                else
                                                {
                                                    EditBoxList[EditBoxIndex].Columns = 30;
                                                    if (!string.IsNullOrEmpty(xpathitrfield.Current.GetAttribute("ControlWidth", "")))
                                                    {
                                                        int nControlWidth = 0;
                                                        if (!Int32.TryParse(xpathitrfield.Current.GetAttribute("ControlWidth", ""), out nControlWidth))
                                                        {
                                                            nControlWidth = 30;
                                                        }
                                                        EditBoxList[EditBoxIndex].Columns = nControlWidth;
                                                    }
                                                }
                                                // The editable CSS class applies whether the box
                                                // ends up enabled or disabled.
                                                EditBoxList[EditBoxIndex].CssClass = strColumnEditableCssclass;
                                                // Places the control in ItemContainer or the current
                                                // section. Not disabled: the live control. Disabled
                                                // with DisplayType other than Edit: a text span.
                                                // Disabled with DisplayType Edit: the control with
                                                // Enabled set to false.
                                                if (SectionIndex == -1)
                                                {
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        ItemContainer.Controls.Add(EditBoxList[EditBoxIndex]);
                                                    }
                                                    else if (strDisplayType != Constants.Edit)
                                                    {
                                                        // Disabled, non-edit display writes the value as
                                                        // text in the read-only class, decoded when
                                                        // HTMLDecoding was true. The span is flushed at
                                                        // once.
                                                        sb.Append("<span class=\"" + strColumnDisplayCssclass + "\">");
                                                        if (strValue != null)
                                                        {
                                                            if (isHtmlEncodeRequired)
                                                            {
                                                                sb.Append(Page.Server.HtmlDecode(strValue));
                                                            }
                                                            else
                                                            {
                                                                sb.Append(strValue);
                                                            }
                                                        }
                                                        sb.Append("</span>");
                                                        ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                    }
                                                    else
                                                    {
                                                        // Disabled in Edit display type: the control is
                                                        // shown but cannot be changed.
                                                        EditBoxList[EditBoxIndex].Enabled = false;
                                                        ItemContainer.Controls.Add(EditBoxList[EditBoxIndex]);
                                                    }
                                                }
                                                else
                                                {
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(EditBoxList[EditBoxIndex]);
                                                    }
                                                    else if (strDisplayType != Constants.Edit)
                                                    {
                                                        sb.Append("<span class=\"" + strColumnDisplayCssclass + "\">");
                                                        if (strValue != null)
                                                        {
                                                            if (isHtmlEncodeRequired)
                                                            {
                                                                sb.Append(Page.Server.HtmlDecode(strValue));
                                                            }
                                                            else
                                                            {
                                                                sb.Append(strValue);
                                                            }
                                                        }
                                                        sb.Append("</span>");
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                    }
                                                    else
                                                    {
                                                        EditBoxList[EditBoxIndex].Enabled = false;
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(EditBoxList[EditBoxIndex]);
                                                    }
                                                }
                                                // The first control that is not disabled claims
                                                // initial focus. SetFocus is cleared so no later
                                                // field overrides it, and the type and index tell
                                                // other code which control to focus.
                                                if ((SetFocus) && (strDisableCtrl != "YES"))
                                                {
                                                    SetFocus = false;
                                                    SetFocusUIType = "EDITBOX";
                                                    SetFocusIndex = EditBoxIndex;
                                                }
                                                // Cleared so the next field's display text does not
                                                // pick up this value.
                                                strValue = "";
                                                // Advancing the index after the Add keeps the list
                                                // and index in step for the next text box.
                                                EditBoxIndex++;
                                                break;
                                            }
                                        case "TEXTAREA":
                                            {
                                                // Multi-line text box. Rows default to 5 and columns
                                                // to 32; numeric ControlHeight and ControlWidth
                                                // override them, and unparsable text keeps the
                                                // defaults.
                                                TextAreaList.Add(new System.Web.UI.WebControls.TextBox());
                                                TextAreaList[TextAreaIndex].ID = this.ID + "_TA_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_');
                                                TextAreaList[TextAreaIndex].TextMode = TextBoxMode.MultiLine;
                                                if (xpathitrfield.Current.GetAttribute("ControlHeight", "") == "")
                                                {
                                                    TextAreaList[TextAreaIndex].Rows = 5;
                                                }
                                                else
                                                {
                                                    TextAreaList[TextAreaIndex].Rows = 5;
                                                    if (!string.IsNullOrEmpty(xpathitrfield.Current.GetAttribute("ControlHeight", "")))
                                                    {
                                                        int nControlHeight = 0;
                                                        if (!Int32.TryParse(xpathitrfield.Current.GetAttribute("ControlHeight", ""), out nControlHeight))
                                                        {
                                                            nControlHeight = 5;
                                                        }
                                                        TextAreaList[TextAreaIndex].Rows = nControlHeight;
                                                    }
                                                }
                                                if (xpathitrfield.Current.GetAttribute("ControlWidth", "") == "")
                                                {
                                                    TextAreaList[TextAreaIndex].Columns = 32;
                                                }
                                                else
                                                {
                                                    TextAreaList[TextAreaIndex].Columns = 32;
                                                    if (!string.IsNullOrEmpty(xpathitrfield.Current.GetAttribute("ControlWidth", "")))
                                                    {
                                                        int nControlWidth = 0;
                                                        if (!Int32.TryParse(xpathitrfield.Current.GetAttribute("ControlWidth", ""), out nControlWidth))
                                                        {
                                                            nControlWidth = 32;
                                                        }
                                                        TextAreaList[TextAreaIndex].Columns = nControlWidth;
                                                    }
                                                }
                                                TextAreaList[TextAreaIndex].CssClass = strColumnEditableCssclass;
                                                // Registered as TEXTAREA with its own index series,
                                                // separate from the edit boxes.
                                                FieldInfo.Add(new Field(fName, "TEXTAREA", TextAreaIndex, null));
                                                AddValidationInfo(xpathitrfield.Current, TextAreaIndex);
                                                xpValueListnav = xpathitrfield.Current.SelectSingleNode("Value");
                                                if (xpValueListnav != null)
                                                {
                                                    strValue = xpValueListnav.InnerXml;
                                                    // As with the edit box, the stored value is decoded
                                                    // before it becomes the text-area content.
                                                    TextAreaList[TextAreaIndex].Text =  HttpUtility.HtmlDecode(strValue);
                                                }
                                                if (SectionIndex == -1)
                                                {
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        ItemContainer.Controls.Add(TextAreaList[TextAreaIndex]);
                                                    }
                                                    else if (strDisplayType != Constants.Edit)
                                                    {
                                                        sb.Append("<span class=\"" + strColumnDisplayCssclass + "\">");
                                                        if (strValue != null)
                                                        {
                                                            // In the text-only view, newlines become "<br />" so
                                                            // line breaks survive in HTML.
                                                            strValue = strValue.Replace("\n", "<br />");
                                                            if (isHtmlEncodeRequired)
                                                            {
                                                                sb.Append(Page.Server.HtmlDecode(strValue));
                                                            }
                                                            else
                                                            {
                                                                sb.Append(strValue);
                                                            }
                                                        }
                                                        sb.Append("</span>");
                                                        ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                    }
                                                    else
                                                    {
                                                        TextAreaList[TextAreaIndex].Enabled = false;
                                                        ItemContainer.Controls.Add(TextAreaList[TextAreaIndex]);
                                                    }
                                                }
                                                else
                                                {
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(TextAreaList[TextAreaIndex]);
                                                    }
                                                    else if (strDisplayType != Constants.Edit)
                                                    {
                                                        sb.Append("<span class=\"" + strColumnDisplayCssclass + "\">");
                                                        if (strValue != null)
                                                        {
                                                            strValue = strValue.Replace("\n", "<br />");
                                                            if (isHtmlEncodeRequired)
                                                            {
                                                                sb.Append(Page.Server.HtmlDecode(strValue));
                                                            }
                                                            else
                                                            {
                                                                sb.Append(strValue);
                                                            }
                                                        }
                                                        sb.Append("</span>");
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                    }
                                                    else
                                                    {
                                                        TextAreaList[TextAreaIndex].Enabled = false;
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(TextAreaList[TextAreaIndex]);
                                                    }
                                                }
                                                // Same first-focus rule as the edit box, using the
                                                // text-area index.
                                                if ((SetFocus) && (strDisableCtrl != "YES"))
                                                {
                                                    SetFocus = false;
                                                    SetFocusUIType = "TEXTAREA";
                                                    SetFocusIndex = TextAreaIndex;
                                                }
                                                strValue = "";
                                                TextAreaIndex++;
                                                break;
                                            }
                                        case "DROPDOWNLIST":
                                            {
                                                // Dropdown options come from the field's Item
                                                // children, each of which is expected to have
                                                // DisplayValue and Value children.
                                                DDList.Add(new System.Web.UI.WebControls.DropDownList());
                                                DDList[DDLIndex].ID = this.ID + "_DDL_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_');
                                                xpathitrValueslst = xpathitrfield.Current.Select("Item");
                                                XPathNavigator xpOptionDisplayValue = null;
                                                XPathNavigator xpOptionValue = null;
                                                // With EventHandling TRUE, the list posts back on
                                                // change to DropDownList_SelectionChanged. Only in
                                                // this mode is the current Value read into strValue
                                                // to choose the selected option.
                                                if (xpathitrfield.Current.GetAttribute("EventHandling", "").ToUpper() == "TRUE")
                                                {
                                                    xpValueListnav = xpathitrfield.Current.SelectSingleNode("Value");
                                                    if (xpValueListnav != null)
                                                    {
                                                        strValue = xpValueListnav.InnerXml;
                                                    }
                                                    DDList[DDLIndex].AutoPostBack = true;
                                                    DDList[DDLIndex].SelectedIndexChanged += new EventHandler(DropDownList_SelectionChanged);
                                                }
                                                // With ShowDefaultMessage TRUE, a prompt item with
                                                // an empty value is inserted first, so a required
                                                // check can tell that nothing was chosen.
                                                if (xpathitrfield.Current.GetAttribute("ShowDefaultMessage", "").ToUpper() == "TRUE")
                                                {
                                                    XPathNavigator xpathDefaultmsg = null;
                                                    XPathNavigator xpathDefaultmsgDisplayValue = null;
                                                    xpathDefaultmsg = xpathitrfield.Current.SelectSingleNode("DefaultMessage");
                                                    xpathDefaultmsgDisplayValue = xpathitrfield.Current.SelectSingleNode("DefaultMessage/DisplayValue");
                                                    ListItem item = new ListItem();

                                                    if (xpathDefaultmsgDisplayValue != null)
                                                    {
                                                        // The localized DefaultMessage/DisplayValue text is
                                                        // used when it has text or a DisplayTextID.
                                                        // Otherwise the shared "please select" resource is
                                                        // used. Either way the text is wrapped in "--".
                                                        if (!string.IsNullOrEmpty(xpathDefaultmsgDisplayValue.Value) || !string.IsNullOrEmpty(xpathDefaultmsgDisplayValue.GetAttribute("DisplayTextID", "")))
                                                        {
                                                            item.Text = "--" + Localization.GetString("ALResource",
                                                                this.TenantName,
                                                                "DisplayTextID", null,
                                                                "DisplayValue",
                                                                xpathDefaultmsgDisplayValue, xpathDefaultmsg) + "--";

                                                        }
                                                        else
                                                        {

                                                            item.Text = "--" + Localization.GetString("ALResource",
                                                                this.TenantName, "PleaseSelectAValue_Shared") + "--";
                                                        }
                                                    }
                                                    else
                                                    {

                                                        item.Text = "--" + Localization.GetString("ALResource",
                                                                this.TenantName, "PleaseSelectAValue_Shared") + "--";
                                                    }
                                                    // The empty value and defaultOption class mark the
                                                    // prompt item apart from real options.
                                                    item.Value = "";
                                                    item.Attributes.Add("class", "defaultOption");
                                                    DDList[DDLIndex].Items.Add(item);
                                                    xpathDefaultmsgDisplayValue = null;
                                                    xpathDefaultmsg = null;

                                                }
                                                // In configuration mode, a field without items gets
                                                // three sample options, "Value 1" to "Value 3", with
                                                // values "Value1" to "Value3".
                                                if (xpathitrValueslst.Count == 0 && ConfigurationMode)
                                                {
                                                    for (j = 1; j <= 3; j++)
                                                    {
                                                        ListItem item = new ListItem();
                                                        item.Text = "Value " + j;
                                                        item.Value = "Value" + j;
                                                        DDList[DDLIndex].Items.Add(item);
                                                    }
                                                }
                                                else
                                                {
                                                    while (xpathitrValueslst.MoveNext())
                                                    {
                                                        ListItem item = new ListItem();
                                                        xpOptionDisplayValue = xpathitrValueslst.Current.SelectSingleNode("DisplayValue");
                                                        item.Text = xpOptionDisplayValue.Value;
                                                        xpOptionValue = xpathitrValueslst.Current.SelectSingleNode("Value");
                                                        item.Value = xpOptionValue.Value;
                                                        // Selection precedence: a non-empty strValue selects
                                                        // the option whose Value InnerXml matches it
                                                        // exactly. Only when strValue is empty does the
                                                        // Selected="YES" attribute decide.
                                                        if (strValue != null && strValue != "")
                                                        {
                                                            if (strValue == xpOptionValue.InnerXml)
                                                            {
                                                                item.Selected = true;
                                                            }
                                                            else
                                                            {
                                                                item.Selected = false;
                                                            }
                                                        }
                                                        else if (xpathitrValueslst.Current.GetAttribute("Selected", "").ToUpper() == "YES")
                                                        {
                                                            item.Selected = true;
                                                        }
                                                        else
                                                        {
                                                            item.Selected = false;
                                                        }
                                                        DDList[DDLIndex].Items.Add(item);
                                                    }
                                                }
                                                // Class and registration follow the same list/index
                                                // pattern as the text boxes.
                                                DDList[DDLIndex].CssClass = strColumnEditableCssclass;
                                                FieldInfo.Add(new Field(fName, "DROPDOWNLIST", DDLIndex, null));
                                                AddValidationInfo(xpathitrfield.Current, DDLIndex);
                                                if (SectionIndex == -1)
                                                {
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        ItemContainer.Controls.Add(DDList[DDLIndex]);
                                                    }
                                                    else if (strDisplayType != Constants.Edit)
                                                    {
                                                        // The text view writes strValue, which holds the raw
                                                        // Value only when EventHandling set it above.
                                                        // Otherwise it is empty or null, and so is the span.
                                                        sb.Append("<span class=\"" + strColumnDisplayCssclass + "\">");
                                                        if (strValue != null)
                                                        {
                                                            sb.Append(strValue);
                                                        }
                                                        sb.Append("</span>");
                                                        ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                    }
                                                    else
                                                    {
                                                        DDList[DDLIndex].Enabled = false;
                                                        ItemContainer.Controls.Add(DDList[DDLIndex]);
                                                    }
                                                }
                                                else
                                                {
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(DDList[DDLIndex]);
                                                    }
                                                    else if (strDisplayType != Constants.Edit)
                                                    {
                                                        sb.Append("<span class=\"" + strColumnDisplayCssclass + "\">");
                                                        if (strValue != null)
                                                        {
                                                            sb.Append(strValue);
                                                        }
                                                        sb.Append("</span>");
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                    }
                                                    else
                                                    {
                                                        DDList[DDLIndex].Enabled = false;
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(DDList[DDLIndex]);
                                                    }
                                                }
                                                // Same first-focus rule, using the dropdown index.
                                                if ((SetFocus) && (strDisableCtrl != "YES"))
                                                {
                                                    SetFocus = false;
                                                    SetFocusUIType = "DROPDOWNLIST";
                                                    SetFocusIndex = DDLIndex;
                                                }
                                                strValue = "";
                                                DDLIndex++;
                                                break;
                                            }
                                        case "CALENDAR":
                                            {
                                                // The calendar takes the personalized date format
                                                // from the formatter rebuilt for this field. A
                                                // DateFieldFormat attribute is not applied in this
                                                // branch.
                                                JCalList.Add(new Welbeza.CustomControls.JCalendar());
                                                JCalList[JCALIndex].ID = this.ID + "_JCAL_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_');
                                                JCalList[JCALIndex].TenantName = this.TenantName;
                                                JCalList[JCALIndex].DateFormat = clsColPersonalizedFormatObj.ColumnDateFieldFormat;
                                                FieldInfo.Add(new Field(fName, "CALENDAR", JCALIndex, null));
                                                AddValidationInfo(xpathitrfield.Current, JCALIndex);
                                                // Only "YES" in any case turns the clear button on.
                                                tempstr = xpathitrfield.Current.GetAttribute("ClearButton", "");
                                                tempstr = tempstr.ToUpper();
                                                if (tempstr == "YES")
                                                {
                                                    JCalList[JCALIndex].ClearButton = "Yes";
                                                }
                                                else
                                                {
                                                    JCalList[JCALIndex].ClearButton = "No";
                                                }
                                                xpValueListnav = xpathitrfield.Current.SelectSingleNode("Value");
                                                // A date is shown only when Value has text and the
                                                // Day, Month and Year attributes are all present.
                                                // Otherwise the calendar starts empty.
                                                if (xpValueListnav != null && xpathitrfield.Current.GetAttribute("Day", "") != "" && xpathitrfield.Current.GetAttribute("Month", "") != "" && xpathitrfield.Current.GetAttribute("Year", "") != "" && xpValueListnav.InnerXml != "")
                                                {
                                                    strValue = clsColPersonalizedFormatObj.FormatDateField(xpValueListnav.InnerXml, format);
                                                    // Hidden text has the form "day MonthName year", for
                                                    // example Day "7" and Month "3" give "7 March".
                                                    // Month must be numeric and between 1 and 12:
                                                    // Convert.ToInt32 throws on other text, and
                                                    // out-of-range numbers index outside arr_Months.
                                                    JCalList[JCALIndex].HiddenText = xpathitrfield.Current.GetAttribute("Day", "") + " " + arr_Months[System.Convert.ToInt32(xpathitrfield.Current.GetAttribute("Month", "")) - 1] + " " + xpathitrfield.Current.GetAttribute("Year", "");
                                                    JCalList[JCALIndex].Text = strValue;
                                                }
                                                if (SectionIndex == -1)
                                                {
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        ItemContainer.Controls.Add(JCalList[JCALIndex]);
                                                    }
                                                    else if (strDisplayType != Constants.Edit)
                                                    {
                                                        sb.Append("<span class=\"" + strColumnDisplayCssclass + "\">");
                                                        if (strValue != null)
                                                        {
                                                            sb.Append(strValue);
                                                        }
                                                        sb.Append("</span>");
                                                        ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                    }
                                                    else
                                                    {
                                                        // A disabled calendar in Edit display type is
                                                        // switched to its read-only display type instead of
                                                        // setting Enabled.
                                                        JCalList[JCALIndex].DisplayType = Constants.ReadOnly;
                                                        ItemContainer.Controls.Add(JCalList[JCALIndex]);
                                                    }
                                                }
                                                else
                                                {
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(JCalList[JCALIndex]);
                                                    }
                                                    else if (strDisplayType != Constants.Edit)
                                                    {
                                                        sb.Append("<span class=\"" + strColumnDisplayCssclass + "\">");
                                                        if (strValue != null)
                                                        {
                                                            sb.Append(strValue);
                                                        }
                                                        sb.Append("</span>");
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                    }
                                                    else
                                                    {
                                                        JCalList[JCALIndex].DisplayType = Constants.ReadOnly;
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(JCalList[JCALIndex]);
                                                    }
                                                }
                                                if ((SetFocus) && (strDisableCtrl != "YES"))
                                                {
                                                    SetFocus = false;
                                                    SetFocusUIType = "CALENDAR";
                                                    SetFocusIndex = JCALIndex;
                                                }
                                                strValue = "";
                                                JCALIndex++;
                                                break;
                                            }
                                        case "RANGECALENDAR":
                                            {
                                                // The range calendar reads both ends from the
                                                // FromDate and ToDate children of Value.
                                                string strFromDate, strToDate;
                                                strFromDate = strToDate = null;
                                                JRangeCalList.Add(new JRangeCalendar());
                                                JRangeCalList[JRangeCalIndex].ID = this.ID + "_JRANGECAL_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_');
                                                JRangeCalList[JRangeCalIndex].TenantName = this.TenantName;
                                                JRangeCalList[JRangeCalIndex].DateFormat = clsColPersonalizedFormatObj.ColumnDateFieldFormat;
                                                FieldInfo.Add(new Field(fName, "RANGECALENDAR", JRangeCalIndex, null));
                                                AddValidationInfo(xpathitrfield.Current, JRangeCalIndex);
                                                xpValueListnav = xpathitrfield.Current.SelectSingleNode("Value");
                                                if (xpValueListnav != null)
                                                {
                                                    if ((xpValueListnav.SelectSingleNode("FromDate") != null) && (null != xpathitrfield.Current.GetAttribute("UIType", "")) && (xpathitrfield.Current.GetAttribute("UIType", "").ToUpper().Trim() == "RANGECALENDAR"))
                                                    {
                                                        // ToString on a navigator gives the node's string
                                                        // value, so this is the plain FromDate text.
                                                        strFromDate = xpValueListnav.SelectSingleNode("FromDate").ToString();
                                                    }
                                                    if ((xpValueListnav.SelectSingleNode("ToDate") != null) && (null != xpathitrfield.Current.GetAttribute("UIType", "")) && (xpathitrfield.Current.GetAttribute("UIType", "").ToUpper().Trim() == "RANGECALENDAR"))
                                                    {
                                                        strToDate = xpValueListnav.SelectSingleNode("ToDate").ToString();
                                                    }

                                                    // The hidden "from" text is built from FromDay,
                                                    // FromMonth and FromYear in the same "day MonthName
                                                    // year" form. The same month-range precondition as
                                                    // the single calendar applies.
                                                    if (xpathitrfield.Current.GetAttribute("FromDay", "") != "" && xpathitrfield.Current.GetAttribute("FromMonth", "") != "" && xpathitrfield.Current.GetAttribute("FromYear", "") != "" && xpValueListnav.InnerXml != "")
                                                    {
                                                        JRangeCalList[JRangeCalIndex].HiddenTextFrom = xpathitrfield.Current.GetAttribute("FromDay", "") + " " + arr_Months[System.Convert.ToInt32(xpathitrfield.Current.GetAttribute("FromMonth", "")) - 1] + " " + xpathitrfield.Current.GetAttribute("FromYear", "");
                                                        JRangeCalList[JRangeCalIndex].TextDateFrom = clsColPersonalizedFormatObj.FormatDateField(strFromDate, format);
                                                    }
                                                    if (xpathitrfield.Current.GetAttribute("ToDay", "") != "" && xpathitrfield.Current.GetAttribute("ToMonth", "") != "" && xpathitrfield.Current.GetAttribute("ToYear", "") != "" && xpValueListnav.InnerXml != "")
                                                    {
                                                        JRangeCalList[JRangeCalIndex].HiddenTextTo = xpathitrfield.Current.GetAttribute("ToDay", "") + " " + arr_Months[System.Convert.ToInt32(xpathitrfield.Current.GetAttribute("ToMonth", "")) - 1] + " " + xpathitrfield.Current.GetAttribute("ToYear", "");
                                                        JRangeCalList[JRangeCalIndex].TextDateTo = clsColPersonalizedFormatObj.FormatDateField(strToDate, format);
                                                    }
                                                    // The combined "from   To   to" text is kept in
                                                    // strValue for the text-only view below.
                                                    formattedData = clsColPersonalizedFormatObj.FormatDateField(strFromDate, format) + "&nbsp;&nbsp;&nbsp; " + Welbeza.Localization.GetString("ALResource",
                        this.TenantName,
                        "To_Shared") + " &nbsp;&nbsp;&nbsp;" + clsColPersonalizedFormatObj.FormatDateField(strToDate, format);
                                                    strValue = formattedData;
                                                }
                                                if (SectionIndex == -1)
                                                {
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        ItemContainer.Controls.Add(JRangeCalList[JRangeCalIndex]);
                                                    }
                                                    else if (strDisplayType != Constants.Edit)
                                                    {
                                                        sb.Append("<span class=\"" + strColumnDisplayCssclass + "\">");
                                                        if (strValue != null)
                                                        {
                                                            sb.Append(strValue);
                                                        }
                                                        sb.Append("</span>");
                                                        ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                    }
                                                    else
                                                    {
                                                        JRangeCalList[JRangeCalIndex].DisplayType = Constants.ReadOnly;
                                                        ItemContainer.Controls.Add(JRangeCalList[JRangeCalIndex]);
                                                    }
                                                }
                                                else
                                                {
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(JRangeCalList[JRangeCalIndex]);
                                                    }
                                                    else if (strDisplayType != Constants.Edit)
                                                    {
                                                        sb.Append("<span class=\"" + strColumnDisplayCssclass + "\">");
                                                        if (strValue != null)
                                                        {
                                                            sb.Append(strValue);
                                                        }
                                                        sb.Append("</span>");
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                    }
                                                    else
                                                    {
                                                        JRangeCalList[JRangeCalIndex].DisplayType = Constants.ReadOnly;
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(JRangeCalList[JRangeCalIndex]);
                                                    }
                                                }
                                                if ((SetFocus) && (strDisableCtrl != "YES"))
                                                {
                                                    SetFocus = false;
                                                    SetFocusUIType = "RANGECALENDAR";
                                                    SetFocusIndex = JRangeCalIndex;
                                                }
                                                strValue = "";
                                                JRangeCalIndex++;
                                                break;
                                            }
                                        case "MULTISELECT":
                                                // Editable multi-select is built by the helper. sb
                                                // was flushed before this switch, so the helper
                                                // starts with an empty builder and leaves it empty.
                                                RenderMultiSelectControl(xpathitrfield.Current, fName, xpathitrfield.Current.GetAttribute("SelectedValueListXML", ""), strDisableCtrl, ref sb, SectionIndex);
                                                break;
                                        case "CURRENCY":
                                            {
                                                // Currency control: a code dropdown and an amount
                                                // edit box, with IDs built from the same form and
                                                // field names plus _CUR_DDL_ and _CUR_EB_.
                                                CurrencyList.Add(new Welbeza.CustomControls.Currency());
                                                CurrencyList[CurrencyIndex].Currency_DDList.ID = this.ID + "_CUR_DDL_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_');
                                                CurrencyList[CurrencyIndex].Currency_DDList.CssClass = strColumnEditableCssclass;
                                                CurrencyList[CurrencyIndex].Currency_EditBox.ID = this.ID + "_CUR_EB_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_');
                                                CurrencyList[CurrencyIndex].Currency_EditBox.CssClass = strColumnEditableCssclass;
                                                FieldInfo.Add(new Field(fName, "CURRENCY", CurrencyIndex, null));
                                                AddValidationInfo(xpathitrfield.Current, CurrencyIndex);
                                                // The stored value is split on "$AL$" into code and
                                                // amount. For example, "EUR$AL$99" gives "EUR" and
                                                // "99".
                                                string[] arrValue = null;
                                                string strVn = null;
                                                xpValueListnav = xpathitrfield.Current.SelectSingleNode("Value");
                                                if (xpValueListnav != null)
                                                {
                                                    strVn = xpValueListnav.InnerXml;
                                                }
                                                if (strVn != null)
                                                {
                                                    string[] stArrValue = { "$AL$" };
                                                    arrValue = strVn.Split(stArrValue, StringSplitOptions.None);
                                                }
                                                xpathitrValueslst = xpathitrfield.Current.Select("Item");
                                                XPathNavigator xpOptionDisplayValue = null;
                                                XPathNavigator xpOptionValue = null;
                                                // In configuration mode, a field without items gets
                                                // four sample currencies with localized names and
                                                // the codes USD, CHF, EUR and JPY.
                                                if ((xpathitrValueslst.Count == 0) && (ConfigurationMode))
                                                {
                                                    string[] arrCcName = { Welbeza.Localization.GetString("ALResource",
                                                        this.TenantName, "USDollar_Shared"),Welbeza.Localization.GetString("ALResource",
                                                        this.TenantName, "SwissFranc_Shared"),Welbeza.Localization.GetString("ALResource",
                                                        this.TenantName, "EURO_Shared"),Welbeza.Localization.GetString("ALResource",
                                                        this.TenantName, "JapaneseYen_Shared")};
                                                    string[] arrCcValue = { "USD", "CHF", "EUR", "JPY" };
                                                    for (j = 0; j < 4; j++)
                                                    {
                                                        ListItem item = new ListItem();
                                                        item.Text = arrCcName[j];
                                                        item.Value = arrCcValue[j];
                                                        CurrencyList[CurrencyIndex].Currency_DDList.Items.Add(item);
                                                    }
                                                }
                                                else
                                                {
                                                    while (xpathitrValueslst.MoveNext())
                                                    {
                                                        ListItem item = new ListItem();
                                                        xpOptionDisplayValue = xpathitrValueslst.Current.SelectSingleNode("DisplayValue");
                                                        item.Text = xpOptionDisplayValue.Value;
                                                        xpOptionValue = xpathitrValueslst.Current.SelectSingleNode("Value");
                                                        item.Value = xpOptionValue.Value;
                                                        // A non-empty stored code selects the option with
                                                        // the same Value. Without a code, the Selected="YES"
                                                        // attribute decides.
                                                        if ((arrValue != null) && (arrValue.Length >= 2) && (arrValue[0] != null) && (arrValue[0] != ""))
                                                        {
                                                            if (arrValue[0] == xpOptionValue.Value)
                                                            {
                                                                item.Selected = true;
                                                            }
                                                            else
                                                            {
                                                                item.Selected = false;
                                                            }
                                                        }
                                                        else if (xpathitrValueslst.Current.GetAttribute("Selected", "").ToUpper() == "YES")
                                                        {
                                                            item.Selected = true;
                                                        }
                                                        else
                                                        {
                                                            item.Selected = false;
                                                        }
                                                        CurrencyList[CurrencyIndex].Currency_DDList.Items.Add(item);
                                                    }
                                                }
                                                // The amount part fills the edit box. A value
                                                // without the separator puts its only part, for
                                                // example "99", into the box instead.
                                                if ((arrValue != null) && (arrValue.Length >= 2) && arrValue[1] != null)
                                                {
                                                    CurrencyList[CurrencyIndex].Currency_EditBox.Text = arrValue[1];
                                                }
                                                else if ((arrValue != null) && (arrValue.Length >= 1))
                                                {
                                                    CurrencyList[CurrencyIndex].Currency_EditBox.Text = arrValue[0];
                                                }
                                                // Amount box width defaults to 30. A numeric
                                                // ControlWidth replaces it, and unparsable text
                                                // keeps 30.
                                                if (xpathitrfield.Current.GetAttribute("ControlWidth", "") == "")
                                                {
                                                    CurrencyList[CurrencyIndex].Currency_EditBox.Columns = 30;
                                                }
                                                else
                                                {
                                                    CurrencyList[CurrencyIndex].Currency_EditBox.Columns = 30;
                                                    int nControlWidth = 30;
                                                    if (!string.IsNullOrEmpty(xpathitrfield.Current.GetAttribute("ControlWidth", "")))
                                                    {
                                                        if (!Int32.TryParse(xpathitrfield.Current.GetAttribute("ControlWidth", ""), out nControlWidth))
                                                        {
                                                            nControlWidth = 30;
                                                        }
                                                    }
                                                    CurrencyList[CurrencyIndex].Currency_EditBox.Columns = nControlWidth;
                                                }
                                                if (SectionIndex == -1)
                                                {
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        // The dropdown, a 10x1 themed spacer image and the
                                                        // edit box are added in that order. The spacer
                                                        // markup is flushed between the two controls so it
                                                        // sits between them.
                                                        ItemContainer.Controls.Add(CurrencyList[CurrencyIndex].Currency_DDList);
                                                        sb.Append("<img src=\"");
                                                        sb.Append("/" + this.TenantName + "/App_Themes/" + this.ThemeName + "/images/spacer.gif");
                                                        sb.Append("\" style=\"width:10px; height:1px;\" alt=\"Blank Image\" />");
                                                        ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                        ItemContainer.Controls.Add(CurrencyList[CurrencyIndex].Currency_EditBox);
                                                    }
                                                    else if (strDisplayType != Constants.Edit)
                                                    {
                                                        sb.Append("<span class=\"" + strColumnDisplayCssclass + "\">");
                                                        if ((arrValue != null) && (arrValue.Length >= 2) && (arrValue[0] != null) && (arrValue[1] != null))
                                                        {
                                                            // In this path the formatter is rebuilt from
                                                            // PersonalizationFilePath before the amount is
                                                            // formatted. The text is the code, a space and the
                                                            // formatted amount.
                                                            strPersonalizationFormatPath = PersonalizationFilePath;
                                                            clsColPersonalizedFormatObj = new Formats(strPersonalizationFormatPath);
                                                            this.OrgFormatsObj = clsColPersonalizedFormatObj.Copy();
                                                            sb.Append(arrValue[0] + " " + clsColPersonalizedFormatObj.FormatCurrencyField(arrValue[1], format));
                                                        }
                                                        sb.Append("</span>");
                                                        ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);

                                                    }
                                                    else
                                                    {
                                                        // Disabled in Edit display type: both parts are
                                                        // shown and disabled, with the same spacer between
                                                        // them.
                                                        CurrencyList[CurrencyIndex].Currency_DDList.Enabled = false;
                                                        ItemContainer.Controls.Add(CurrencyList[CurrencyIndex].Currency_DDList);
                                                        sb.Append("<img src=\"");
                                                        sb.Append("/" + this.TenantName + "/App_Themes/" + this.ThemeName + "/images/spacer.gif");
                                                        sb.Append("\" style=\"width:10px; height:1px;\" alt=\"Blank Image\" />");
                                                        ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                        CurrencyList[CurrencyIndex].Currency_EditBox.Enabled = false;
                                                        ItemContainer.Controls.Add(CurrencyList[CurrencyIndex].Currency_EditBox);
                                                    }
                                                }
                                                else
                                                {
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(CurrencyList[CurrencyIndex].Currency_DDList);
                                                        sb.Append("<img src=\"");
                                                        sb.Append("/" + this.TenantName + "/App_Themes/" + this.ThemeName + "/images/spacer.gif");
                                                        sb.Append("\" style=\"width:10px; height:1px;\" alt=\"Blank Image\" />");
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(CurrencyList[CurrencyIndex].Currency_EditBox);
                                                    }
                                                    else if (strDisplayType != Constants.Edit)
                                                    {
                                                        sb.Append("<span class=\"" + strColumnDisplayCssclass + "\">");
                                                        if ((arrValue != null) && (arrValue.Length >= 2) && (arrValue[0] != null) && (arrValue[1] != null))
                                                        {
                                                            // The section path formats the amount with the
                                                            // formatter already built for this field.
                                                            sb.Append(arrValue[0] + " " + clsColPersonalizedFormatObj.FormatCurrencyField(arrValue[1], format));
                                                        }
                                                        sb.Append("</span>");
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                    }
                                                    else
                                                    {
                                                        CurrencyList[CurrencyIndex].Currency_DDList.Enabled = false;
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(CurrencyList[CurrencyIndex].Currency_DDList);
                                                        sb.Append("<img src=\"");
                                                        sb.Append("/" + this.TenantName + "/App_Themes/" + this.ThemeName + "/images/spacer.gif");
                                                        sb.Append("\" style=\"width:10px; height:1px;\" alt=\"Blank Image\" />");
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                        CurrencyList[CurrencyIndex].Currency_EditBox.Enabled = false;
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(CurrencyList[CurrencyIndex].Currency_EditBox);
                                                    }
                                                }
                                                // The currency field claims first focus under the
                                                // CURRENCY type with its own index.
                                                if ((SetFocus) && (strDisableCtrl != "YES"))
                                                {
                                                    SetFocus = false;
                                                    SetFocusUIType = "CURRENCY";
                                                    SetFocusIndex = CurrencyIndex;
                                                }
                                                CurrencyIndex++;
                                                break;
                                            }
                                        case "BINDER":
                                        case "FILEBINDER":
                                            {
                                                // Editable binder with delete and action-bar
                                                // handlers. Its state is kept in BinderList under
                                                // BinderIndex.
                                                BinderList.Add(new Welbeza.CustomControls.Binder());
                                                BinderList[BinderIndex].ID = this.ID + "_BINDER_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_');
                                                BinderList[BinderIndex].TenantName = this.TenantName;
                                                BinderList[BinderIndex].SolutionName = SolutionName;
                                                BinderList[BinderIndex].DeleteClick += new EventHandler(Binder_DeleteClick);
                                                BinderList[BinderIndex].ActionBarClick += new EventHandler(Binder_ActionBarClick);
                                                // Layout from the column count. When Current is
                                                // non-null, the Layout switch below always assigns a
                                                // value, so this one is replaced.
                                                if (AddSectionColLayOut != 1)
                                                {
                                                    BinderList[BinderIndex].Layout = Welbeza.CustomControls.Binder.LayoutType.TwoColumnsInARowBinderOnly;
                                                }
                                                else
                                                {
                                                    BinderList[BinderIndex].Layout = Welbeza.CustomControls.Binder.LayoutType.BinderOnly;
                                                }
                                                string strBinderHeading;
                                                string strSelectedValueTitle;
                                                string strUploadTitle;
                                                // Heading and titles default to empty strings. They
                                                // go into the upload parameter document written
                                                // below.
                                                if (xpathitrfield.Current != null && xpathitrfield.Current.GetAttribute("BinderHeading", "") != "")
                                                {
                                                    strBinderHeading = xpathitrfield.Current.GetAttribute("BinderHeading", "");
                                                }
                                                else
                                                {
                                                    strBinderHeading = "";
                                                }
                                                if (xpathitrfield.Current != null && xpathitrfield.Current.GetAttribute("SelectedValueTitle", "") != "")
                                                {
                                                    strSelectedValueTitle = xpathitrfield.Current.GetAttribute("SelectedValueTitle", "");
                                                }
                                                else
                                                {
                                                    strSelectedValueTitle = "";
                                                }
                                                if (xpathitrfield.Current != null && xpathitrfield.Current.GetAttribute("UploadTitle", "") != "")
                                                {
                                                    strUploadTitle = xpathitrfield.Current.GetAttribute("UploadTitle", "");
                                                }
                                                else
                                                {
                                                    strUploadTitle = "";
                                                }

                                                if (xpathitrfield.Current != null)
                                                {
                                                    bool showDescription = false;
                                                    if (!string.IsNullOrEmpty(xpathitrfield.Current.GetAttribute("ShowDescription", "")) && (!Boolean.TryParse(xpathitrfield.Current.GetAttribute("ShowDescription", ""), out showDescription)))
                                                    {
                                                        showDescription = false;
                                                    }
                                                    BinderList[BinderIndex].ShowDescription = showDescription;
                                                    // Mode follows the form display mode, or the field's
                                                    // DisplayType when Disable equals Constants.Yes.
                                                    // Only Edit is editable.
                                                    strTemp = ViewState[Constants.DisplayMode] as string;
                                                    if (!string.IsNullOrEmpty(strDisableCtrl) && strDisableCtrl.ToUpper().Equals(Constants.Yes))
                                                    {
                                                        strTemp = strDisplayType;
                                                    }

                                                    switch (strTemp.ToUpper())
                                                    {
                                                        case Constants.Edit:
                                                            {
                                                                BinderList[BinderIndex].Mode = Welbeza.CustomControls.Binder.Modes.Edit;
                                                                break;
                                                            }
                                                        case Constants.ReadOnly:
                                                            {
                                                                BinderList[BinderIndex].Mode = Welbeza.CustomControls.Binder.Modes.Readonly;
                                                                break;
                                                            }
                                                        default:
                                                            {
                                                                BinderList[BinderIndex].Mode = Welbeza.CustomControls.Binder.Modes.Readonly;
                                                                break;
                                                            }
                                                    }
                                                    // Same Layout mapping as the read-only binder, with
                                                    // CommaSeparated as the default. Here nothing is
                                                    // applied after it, so the attribute decides the
                                                    // final layout.
                                                    strTemp = xpathitrfield.Current.GetAttribute("Layout", "");
                                                    switch (strTemp.ToUpper())
                                                    {
                                                        case Constants.CommaSeparated:
                                                            {
                                                                BinderList[BinderIndex].Layout = Welbeza.CustomControls.Binder.LayoutType.CommaSeparated;
                                                                break;
                                                            }
                                                        case Constants.BinderList:
                                                            {
                                                                BinderList[BinderIndex].Layout = Welbeza.CustomControls.Binder.LayoutType.BinderList;
                                                                break;
                                                            }
                                                        case Constants.List:
                                                            {
                                                                BinderList[BinderIndex].Layout = Welbeza.CustomControls.Binder.LayoutType.List;
                                                                break;
                                                            }
                                                        default:
                                                            {
                                                                BinderList[BinderIndex].Layout = Welbeza.CustomControls.Binder.LayoutType.CommaSeparated;
                                                                break;
                                                            }
                                                    }
                                                    // Reset when the field is listed in ResetBinderList
                                                    // or when ResetBinders is set for all binders.
                                                    if (ResetBinderList.Contains(fName))
                                                    {
                                                        BinderList[BinderIndex].Reset = true;
                                                    }
                                                    else
                                                    {
                                                        BinderList[BinderIndex].Reset = false;
                                                    }
                                                    if (ResetBinders)
                                                    {
                                                        BinderList[BinderIndex].Reset = true;
                                                    }
                                                    strTemp = xpathitrfield.Current.GetAttribute("BinderConfigName", "");
                                                    
                                                    BinderList[BinderIndex].ConfigName = strTemp;
                                                    strTemp = xpathitrfield.Current.GetAttribute("ListConfigName", "");
                                                    BinderList[BinderIndex].ListConfigurationName = strTemp;
                                                    
                                                    strTemp = xpathitrfield.Current.GetAttribute("DownLoadURL", "");
                                                    
                                                    BinderList[BinderIndex].DownloadUrl = strTemp;

                                                    // The Value child's InnerXml replaces an existing
                                                    // BinderXML file path, and the check below then sets
                                                    // the file path again, so an existing file wins.
                                                    if (File.Exists(xpathitrfield.Current.GetAttribute("BinderXML", "")))
                                                    {
                                                        BinderList[BinderIndex].InputXML = xpathitrfield.Current.GetAttribute("BinderXML", "");
                                                    }
                                                    if (xpathitrfield.Current.SelectSingleNode("Value") != null)
                                                    {
                                                        BinderList[BinderIndex].InputXML = xpathitrfield.Current.SelectSingleNode("Value").InnerXml;
                                                    }
                                                }
                                                if (xpathitrfield.Current != null)
                                                {
                                                    if (File.Exists(xpathitrfield.Current.GetAttribute("BinderXML", "")))
                                                    {
                                                        BinderList[BinderIndex].InputXML = xpathitrfield.Current.GetAttribute("BinderXML", "");
                                                    }
                                                    // Looks up the hidden upload button among this
                                                    // control's children. If it is not found, the
                                                    // HiddenUploadBtn field's UniqueID is used for
                                                    // ControlID instead.
                                                    ALButton objHiddenButton = (ALButton)this.FindControl(HiddenUploadBtn.ID);
                                                    string strURLParams = null;
                                                    // A field-level UploadURL replaces the default
                                                    // tenant upload page.
                                                    if (xpathitrfield.Current.GetAttribute("UploadURL", "") != "")
                                                    {
                                                        strURLParams = xpathitrfield.Current.GetAttribute("UploadURL", "");                                                        
                                                    }
                                                    else
                                                    {
                                                        strURLParams = "/" + this.TenantName + "/Common/ASPX/UploadFiles.aspx?";                                                        
                                                    }

                                                    // For example, with tenant "T" and the default page,
                                                    // the URL becomes
                                                    // "/T/Common/ASPX/UploadFiles.aspx?&TenantName=T".
                                                    // The parameter file name is appended later.
                                                    strURLParams = strURLParams + "&TenantName=" + this.TenantName;
                                                    StringBuilder sbURLParams = new StringBuilder(100);
                                                    // Upload parameters travel in an XML file rather
                                                    // than the query string. The file holds the binder
                                                    // ID, the postback control ID, the field, headings,
                                                    // theme and tenant.
                                                    sbURLParams.Append("<UPLOADURLPARAMS>");

                                                    // "$XMLPATH$" is written as literal text in the
                                                    // XMLPath element; nothing in this method fills it
                                                    // in.
                                                    sbURLParams.Append("<XMLPath>$XMLPATH$</XMLPath>\r\n                                                                                <BinderID>" + BinderList[BinderIndex].ID + "</BinderID>");
                                                    // UniqueID is the page-wide name of the hidden
                                                    // button, stored so the target button can be
                                                    // identified from this file.
                                                    if (objHiddenButton != null)
                                                    {
                                                        sbURLParams.Append("<ControlID>" + objHiddenButton.UniqueID + "</ControlID>");
                                                    }
                                                    else
                                                    {
                                                        sbURLParams.Append("<ControlID>" + HiddenUploadBtn.UniqueID + "</ControlID>");
                                                    }
                                                    sbURLParams.Append("<FieldName>" + xpathitrfield.Current.GetAttribute("FIELDNAME", "") + "</FieldName>\r\n                                                                                <BinderHeading>" + strBinderHeading + "</BinderHeading>\r\n                                                                                <SelectedValueTitle>" + strSelectedValueTitle + "</SelectedValueTitle>\r\n                                                                                <UploadTitle>" + strUploadTitle + "</UploadTitle>\r\n                                                                                <ThemeName>" + this.ThemeName + "</ThemeName>\r\n                                                                                <TenantName>" + this.TenantName + "</TenantName>\r\n                                                                            </UPLOADURLPARAMS>");
                                                    // The file is named after the binder ID, so every
                                                    // render of the same binder writes to the same file
                                                    // in the session's temp folder.
                                                    string strTempFileName = BinderList[BinderIndex].ID + ".xml";
                                                    string strTempFilePath = Welbeza.Solutions.ALSolutionCommon.GetTempPath(SessionID) + strTempFileName;
                                                    // WriteAllText creates the file or overwrites an
                                                    // existing one. It throws if the temp directory does
                                                    // not exist.
                                                    File.WriteAllText(strTempFilePath, sbURLParams.ToString());
                                                    // Only the file name, not the full path, is added to
                                                    // the URL before encoding.
                                                    strURLParams = strURLParams + "&URLParamFileName=" + strTempFileName;                                                  
                                                    BinderList[BinderIndex].UploadUrl = objALSol.EncodeURLForResponseRedirects(strURLParams);                                                    
                                                    // The binder's SourceXMLPath is stored with its
                                                    // FieldInfo record. When Current is null, no path is
                                                    // stored.
                                                    FieldInfo.Add(new Field(fName, xpathitrfield.Current.GetAttribute("UIType", "").ToUpper(), BinderIndex, BinderList[BinderIndex].SourceXMLPath));
                                                }
                                                else
                                                {
                                                    FieldInfo.Add(new Field(fName, xpathitrfield.Current.GetAttribute("UIType", "").ToUpper(), BinderIndex, null));
                                                }
                                                AddValidationInfo(xpathitrfield.Current, BinderIndex);
                                                // sb is already empty here because it was flushed
                                                // before the switch, so the binder can be added
                                                // directly.
                                                if (SectionIndex == -1)
                                                {
                                                    ItemContainer.Controls.Add(BinderList[BinderIndex]);
                                                }
                                                else
                                                {
                                                    Sections[SectionIndex].ItemContainer.Controls.Add(BinderList[BinderIndex]);
                                                }
                                                // Unlike the other types, a binder takes first focus
                                                // even when it is disabled, under its own UIType
                                                // name.
                                                if (SetFocus)
                                                {
                                                    SetFocus = false;
                                                    SetFocusUIType = xpathitrfield.Current.GetAttribute("UIType", "").ToUpper();
                                                    SetFocusIndex = BinderIndex;
                                                }
                                                BinderIndex++;
                                                break;
                                            }
                                        case "SPECIALTYPE":
                                            {
                                                // Special type: an optional content div with a
                                                // hidden input, followed by a button or link, in a
                                                // one-row table.
                                                sb.Append("<table><tr>");
                                                // Only when AssociateDiv matches Constants.True
                                                // after uppercasing do the div and hidden input get
                                                // written. Their IDs are passed to client code in
                                                // URL mode.
                                                if (xpathitrfield.Current.GetAttribute("AssociateDiv", "").ToUpper() == Constants.True)
                                                {
                                                    sb.Append("<td><div id=\"" + this.ID + "_Form_SpecialType_Div_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_') + "\" class=\"Text\">");
                                                    if (xpathitrfield.Current != null)
                                                    {
                                                        xpValueListnav = xpathitrfield.Current.SelectSingleNode("Value");
                                                        if (xpValueListnav != null)
                                                        {
                                                            strValue = xpValueListnav.InnerXml;
                                                            sb.Append(strValue);
                                                        }
                                                    }
                                                    sb.Append("</div>");
                                                    // The hidden input has an ID but no name attribute.
                                                    // Its value is the HTML-encoded HiddenValue child,
                                                    // when present.
                                                    sb.Append("<input type=\"hidden\" " + "id=\"" + this.ID + "_Form_SpecialType_Hidden_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_') + "\"");
                                                    if (xpathitrfield.Current != null)
                                                    {
                                                        XPathNavigator xpathHiddenVal = null;
                                                        xpathHiddenVal = xpathitrfield.Current.SelectSingleNode("HiddenValue");
                                                        if (xpathHiddenVal != null)
                                                        {
                                                            sb.Append(" value=\"" + Page.Server.HtmlEncode(xpathHiddenVal.Value) + "\"");
                                                        }
                                                        xpathHiddenVal = null;
                                                    }
                                                    sb.Append("/>");
                                                    sb.Append("</td>");
                                                }
                                                else
                                                {
                                                    // Without the div, an empty cell keeps the two-cell
                                                    // layout.
                                                    sb.Append("<td>");
                                                    sb.Append("</td>");
                                                }
                                                sb.Append("<td>");
                                                ALButton oALButton = null;
                                                HyperlinkControl oHyperLink = null;
                                                // A disabled special type shows only the div part;
                                                // no button or link is created.
                                                if (strDisableCtrl != "YES")
                                                {
                                                    // Type ALBUTTON or Constants.ALSmallButton gives a
                                                    // button. Any other Type, including none, gives a
                                                    // hyperlink.
                                                    if (xpathitrfield.Current.GetAttribute("Type", "").ToUpper() == "ALBUTTON" || xpathitrfield.Current.GetAttribute("Type", "").ToUpper() == Constants.ALSmallButton)
                                                    {
                                                        oALButton = new ALButton();
                                                        oALButton.Text = Localization.GetString("ALResource", this.TenantName,
                                                            "SpecialTypeTextID", "Text", null,
                                                            xpathitrfield.Current);
                                                        if (xpathitrfield.Current.GetAttribute("Type", "").ToUpper() == "ALBUTTON")
                                                        {
                                                            oALButton.UIType = ALButton.ALButtonType.ALButton;
                                                        }
                                                        else
                                                        {
                                                            oALButton.UIType = ALButton.ALButtonType.ALSmallButton;
                                                        }
                                                        oALButton.ID = this.ID + "_Form_SpecialType_Button_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_');
                                                        oALButton.ButtonToolTip = xpathitrfield.Current.GetAttribute("ToolTip", "");
                                                        // An empty or POSTBACK EventType posts back to
                                                        // Form_Click, with EventArgument as CommandName when
                                                        // present.
                                                        if (xpathitrfield.Current.GetAttribute("EventType", "") == "" || xpathitrfield.Current.GetAttribute("EventType", "").ToUpper() == "POSTBACK")
                                                        {
                                                            if (xpathitrfield.Current.GetAttribute("EventArgument", "") != "")
                                                            {
                                                                oALButton.CommandName = xpathitrfield.Current.GetAttribute("EventArgument", "");
                                                            }
                                                            oALButton.Click += new EventHandler(Form_Click);
                                                        }
                                                        else
                                                        {
                                                            // Other event types navigate to the URL attribute.
                                                            // Without a URL, the button gets no href.
                                                            string strURLParams = null;
                                                            if (xpathitrfield.Current.GetAttribute("URL", "") != "")
                                                            {
                                                                strURLParams = xpathitrfield.Current.GetAttribute("URL", "");
                                                            }
                                                            if (strURLParams != null)
                                                            {
                                                                // In URL mode, the div and hidden-input IDs and the
                                                                // tenant are appended. The encoded URL is wrapped as
                                                                // javascript:HandleSpecialType("...").
                                                                if (xpathitrfield.Current.GetAttribute("EventType", "").ToUpper() == Constants.URL)
                                                                {
                                                                    strURLParams = strURLParams
                                                                        + "&HTMLContainer=" + this.ID + "_Form_SpecialType_Div_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_')
                                                                        + "&Hiddenip=" + this.ID + "_Form_SpecialType_Hidden_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_')
                                                                        + "&TenantName=" + this.TenantName;
                                                                    strURLParams = objALSol.EncodeURLForResponseRedirects(strURLParams);
                                                                    strURLParams = "javascript:HandleSpecialType(\"" + strURLParams + "\");";
                                                                }
                                                                // The Constants.ALTenantName placeholder is replaced
                                                                // with the tenant after encoding, in the string that
                                                                // becomes the href.
                                                                oALButton.Attributes.Add("href", strURLParams.Replace(Constants.ALTenantName, this.TenantName));
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // The hyperlink variant follows the same event rules
                                                        // as the button, styled with
                                                        // Constants.TextLinkClass.
                                                        oHyperLink = new HyperlinkControl();
                                                        oHyperLink.Text = Localization.GetString("ALResource", this.TenantName,
                                                            "SpecialTypeTextID", "Text", null,
                                                            xpathitrfield.Current);
                                                        oHyperLink.ID = this.ID + "_Form_SpecialType_Button_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_');
                                                        oHyperLink.ToolTip = xpathitrfield.Current.GetAttribute("ToolTip", "");
                                                        oHyperLink.CssClass = Constants.TextLinkClass;
                                                        if (xpathitrfield.Current.GetAttribute("EventType", "") == "" || xpathitrfield.Current.GetAttribute("EventType", "").ToUpper() == "POSTBACK")
                                                        {
                                                            if (xpathitrfield.Current.GetAttribute("EventArgument", "") != "")
                                                            {
                                                                oHyperLink.CommandName = xpathitrfield.Current.GetAttribute("EventArgument", "");
                                                            }
                                                            // DoEventHandling true makes the link post back to
                                                            // Form_Click instead of navigating.
                                                            oHyperLink.DoEventHandling = true;
                                                            oHyperLink.Click += new EventHandler(Form_Click);
                                                        }
                                                        else
                                                        {
                                                            string strURLParams = null;
                                                            if (xpathitrfield.Current.GetAttribute("URL", "") != "")
                                                            {
                                                                strURLParams = xpathitrfield.Current.GetAttribute("URL", "");
                                                            }
                                                            if (strURLParams != null)
                                                            {
                                                                if (xpathitrfield.Current.GetAttribute("EventType", "").ToUpper() == Constants.URL)
                                                                {
                                                                    strURLParams = strURLParams
                                                                        + "&HTMLContainer=" + this.ID + "_Form_SpecialType_Div_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_')
                                                                        + "&Hiddenip=" + this.ID + "_Form_SpecialType_Hidden_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_')
                                                                        + "&TenantName=" + this.TenantName;
                                                                    strURLParams = objALSol.EncodeURLForResponseRedirects(strURLParams);
                                                                    strURLParams = "javascript:HandleSpecialType(\"" + strURLParams + "\");";
                                                                }
                                                                // For URL events, DoEventHandling is turned off so
                                                                // the link uses NavigateUrl.
                                                                oHyperLink.DoEventHandling = false;
                                                                oHyperLink.NavigateUrl = strURLParams.Replace(Constants.ALTenantName, this.TenantName);
                                                            }
                                                        }
                                                    }
                                                }
                                                // Registered with its own special-type index for
                                                // later lookup and validation.
                                                FieldInfo.Add(new Field(fName, "SPECIALTYPE", SpecialTypeIndex, null));
                                                AddValidationInfo(xpathitrfield.Current, SpecialTypeIndex);

                                                // The order matters: the opening markup is flushed
                                                // first, then the control is added, then the closing
                                                // tags. The button or link therefore sits inside the
                                                // second cell.
                                                if (SectionIndex == -1)
                                                {
                                                    ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        if (xpathitrfield.Current.GetAttribute("Type", "").ToUpper() == "ALBUTTON" || xpathitrfield.Current.GetAttribute("Type", "").ToUpper() == Constants.ALSmallButton)
                                                        {
                                                            ItemContainer.Controls.Add(oALButton);
                                                        }
                                                        else
                                                        {
                                                            ItemContainer.Controls.Add(oHyperLink);
                                                        }
                                                    }
                                                    sb.Remove(0, sb.Length);
                                                    sb.Append("</td></tr></table>");
                                                    ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                    sb.Remove(0, sb.Length);
                                                }
                                                else
                                                {
                                                    Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        if (xpathitrfield.Current.GetAttribute("Type", "").ToUpper() == "ALBUTTON" || xpathitrfield.Current.GetAttribute("Type", "").ToUpper() == Constants.ALSmallButton)
                                                        {
                                                            Sections[SectionIndex].ItemContainer.Controls.Add(oALButton);
                                                        }
                                                        else
                                                        {
                                                            Sections[SectionIndex].ItemContainer.Controls.Add(oHyperLink);
                                                        }
                                                    }
                                                    sb.Remove(0, sb.Length);
                                                    sb.Append("</td></tr></table>");
                                                    Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                    sb.Remove(0, sb.Length);
                                                }
                                                // Same first-focus rule, using the special-type
                                                // index.
                                                if ((SetFocus) && (strDisableCtrl != "YES"))
                                                {
                                                    SetFocus = false;
                                                    SetFocusUIType = "SPECIALTYPE";
                                                    SetFocusIndex = SpecialTypeIndex;
                                                }
                                                strValue = "";
                                                SpecialTypeIndex++;
                                                break;
                                            }
                                        case "RADIOBUTTON":
                                            {
                                                // Horizontal radio list with table-style attributes,
                                                // registered under its own index series.
                                                RadioBtnList.Add(new System.Web.UI.WebControls.RadioButtonList());
                                                RadioBtnList[RadioBtnIndex].ID = this.ID + "_RB_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_');
                                                RadioBtnList[RadioBtnIndex].RepeatDirection = RepeatDirection.Horizontal;
                                                RadioBtnList[RadioBtnIndex].Attributes.Add("class", "Text");
                                                RadioBtnList[RadioBtnIndex].Attributes.Add("style", "vertical-align:top");
                                                RadioBtnList[RadioBtnIndex].Attributes.Add("cellpadding", "0");
                                                RadioBtnList[RadioBtnIndex].Attributes.Add("cellspacing", "0");
                                                FieldInfo.Add(new Field(fName, "RADIOBUTTON", RadioBtnIndex, null));
                                                AddValidationInfo(xpathitrfield.Current, RadioBtnIndex);
                                                int ColCount = 0;
                                                // ColumnCount defaults to 4. Unparsable text or
                                                // values of 0 or below give 4, and values above 10
                                                // are capped at 10; for example, "12" gives 10 and
                                                // "x" gives 4.
                                                string strColumnCount = xpathitrfield.Current.GetAttribute("ColumnCount", "");
                                                int nColumnCount = 4;
                                                if (!string.IsNullOrEmpty(strColumnCount))
                                                {
                                                    if (!Int32.TryParse(strColumnCount, out nColumnCount))
                                                    {
                                                        nColumnCount = 4;
                                                    }

                                                    if (nColumnCount <= 0)
                                                    {
                                                        nColumnCount = 4;
                                                    }
                                                    else if (nColumnCount > 10)
                                                    {
                                                        nColumnCount = 10;
                                                    }
                                                }
                                                RadioBtnList[RadioBtnIndex].RepeatColumns = nColumnCount;
                                                if (xpathitrfield.Current != null)
                                                {
                                                    XPathNodeIterator xpIterRadio;
                                                    xpIterRadio = xpathitrfield.Current.Select("Item");
                                                    XPathNavigator xpItermTxt = null;
                                                    while (xpIterRadio.MoveNext())
                                                    {
                                                        ListItem item = new ListItem();
                                                        // Option text is the localized display value,
                                                        // HTML-encoded.
                                                        item.Text = HttpUtility.HtmlEncode(Localization.GetString("ALResource",
                                                            this.TenantName, "DisplayTextID", null,
                                                            "DisplayValue",
                                                            xpIterRadio.Current));

                                                        xpItermTxt = xpIterRadio.Current.SelectSingleNode("Value");
                                                        // Option values are passed through
                                                        // EncodeSpecialCharactersToSpecificFormat before
                                                        // they are stored.
                                                        item.Value = ALSpecialCharHandling.EncodeSpecialCharactersToSpecificFormat(xpItermTxt.Value);
                                                        // Items marked Selected="YES" are selected. If
                                                        // several are marked, strValue keeps the last one's
                                                        // text for the text-only view.
                                                        if ((xpIterRadio.Current.GetAttribute("Selected", "").ToUpper() == "YES"))
                                                        {
                                                            item.Selected = true;
                                                            strValue = item.Text;
                                                        }
                                                        else
                                                        {
                                                            item.Selected = false;
                                                        }
                                                        RadioBtnList[RadioBtnIndex].Items.Add(item);
                                                    }
                                                    // ColCount is the number of items. Zero adds the
                                                    // localized "None" text after the list.
                                                    ColCount = xpIterRadio.Count;
                                                }
                                                // The wrapping table's opening tags stay in sb until
                                                // the next flush; only the text-only path flushes
                                                // right away.
                                                sb.Append("<table cellpadding=\"0\" cellspacing=\"0\"><tr><td valign=\"top\"> ");
                                                if (SectionIndex == -1)
                                                {
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        ItemContainer.Controls.Add(RadioBtnList[RadioBtnIndex]);
                                                    }
                                                    else if (strDisplayType != Constants.Edit)
                                                    {
                                                        sb.Append("<span class=\"" + strColumnDisplayCssclass + "\">");
                                                        if (strValue != null)
                                                        {
                                                            sb.Append(strValue);
                                                        }
                                                        sb.Append("</span>");
                                                        ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                    }
                                                    else
                                                    {
                                                        ItemContainer.Controls.Add(RadioBtnList[RadioBtnIndex]);
                                                    }
                                                }
                                                else
                                                {
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(RadioBtnList[RadioBtnIndex]);
                                                    }
                                                    else if (strDisplayType != Constants.Edit)
                                                    {
                                                        sb.Append("<span class=\"" + strColumnDisplayCssclass + "\">");
                                                        if (strValue != null)
                                                        {
                                                            sb.Append(strValue);
                                                        }
                                                        sb.Append("</span>");
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                    }
                                                    else
                                                    {
                                                        RadioBtnList[RadioBtnIndex].Enabled = false;
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(RadioBtnList[RadioBtnIndex]);
                                                    }
                                                }
                                                // An empty item list shows the localized "None" text
                                                // in bold black instead of leaving the cell blank.
                                                if (ColCount <= 0)
                                                {
                                                    string strNone = Welbeza.Localization.GetString("ALResource", this.TenantName, "None_Shared");
                                                    sb.Append("<span class=\"TextBoldBlack\">" + strNone + "</span>");
                                                }
                                                sb.Append("</td> </tr> </table>");
                                                if ((SetFocus) && (strDisableCtrl != "YES"))
                                                {
                                                    SetFocus = false;
                                                    SetFocusUIType = "RADIOBUTTON";
                                                    SetFocusIndex = RadioBtnIndex;
                                                }
                                                strValue = "";
                                                RadioBtnIndex++;
                                                break;
                                            }
                                        case "CHECKBOX":
                                            {
                                                // A checkbox field creates two controls: the
                                                // CheckBoxList and a "Select all" CheckBox. Each has
                                                // its own list and index.
                                                ChkBoxList.Add(new System.Web.UI.WebControls.CheckBoxList());
                                                SelAllCBList.Add(new System.Web.UI.WebControls.CheckBox());
                                                ChkBoxList[ChkBoxIndex].ID = this.ID + "_CB_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_');
                                                SelAllCBList[SelAllCBIndex].ID = this.ID + "_SACB_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_');
                                                ChkBoxList[ChkBoxIndex].RepeatDirection = RepeatDirection.Horizontal;
                                                ChkBoxList[ChkBoxIndex].Attributes.Add("class", "Text");
                                                ChkBoxList[ChkBoxIndex].Attributes.Add("style", "vertical-align:top");
                                                ChkBoxList[ChkBoxIndex].Attributes.Add("cellpadding", "0");
                                                ChkBoxList[ChkBoxIndex].Attributes.Add("cellspacing", "0");

                                                SelAllCBList[SelAllCBIndex].Attributes.Add("class", "LabelTextLeft");
                                                SelAllCBList[SelAllCBIndex].Attributes.Add("style", "vertical-align:top");
                                                SelAllCBList[SelAllCBIndex].Text = Welbeza.Localization.GetString("ALResource", this.TenantName, "SelectAll_Shared");
                                                int ColCount = 0;
                                                // "Select all" is wanted only when the SelectAll
                                                // attribute equals "YES" in any case.
                                                string strSelectAllCheckBoxRequired = xpathitrfield.Current.GetAttribute("SelectAll", "");
                                                bool bSelectAllCheckBoxRequired;
                                                if (strSelectAllCheckBoxRequired != null && strSelectAllCheckBoxRequired != "" && strSelectAllCheckBoxRequired.ToUpper() == "YES")
                                                {
                                                    bSelectAllCheckBoxRequired = true;
                                                }
                                                else
                                                {
                                                    bSelectAllCheckBoxRequired = false;
                                                }

                                                // Two FieldInfo records share the field name and the
                                                // CHECKBOX type, one with the list index and one
                                                // with the select-all index. Each gets its own
                                                // validation entry.
                                                FieldInfo.Add(new Field(fName, "CHECKBOX", ChkBoxIndex, null));
                                                AddValidationInfo(xpathitrfield.Current, ChkBoxIndex);
                                                FieldInfo.Add(new Field(fName, "CHECKBOX", SelAllCBIndex, null));
                                                AddValidationInfo(xpathitrfield.Current, SelAllCBIndex);

                                                // ColumnCount defaults to 4. Unparsable text or
                                                // values of 0 or below give 4, and values above 50
                                                // are capped at 50.
                                                string strColumnCount = xpathitrfield.Current.GetAttribute("ColumnCount", "");
                                                int nColumnCount = 4;
                                                if (!string.IsNullOrEmpty(strColumnCount))
                                                {
                                                    if (!Int32.TryParse(strColumnCount, out nColumnCount))
                                                    {
                                                        nColumnCount = 4;
                                                    }

                                                    if (nColumnCount <= 0)
                                                    {
                                                        nColumnCount = 4;
                                                    }
                                                    else if (nColumnCount > 50)
                                                    {
                                                        nColumnCount = 50;
                                                    }
                                                }
                                                ChkBoxList[ChkBoxIndex].RepeatColumns = nColumnCount;
                                                if (xpathitrfield.Current != null)
                                                {
                                                    xpathitrValueslst = null;
                                                    XPathNavigator xpItermTxt = null;
                                                    xpathitrValueslst = xpathitrfield.Current.Select("Item");
                                                    while (xpathitrValueslst.MoveNext())
                                                    {
                                                        ListItem item = new ListItem();
                                                        item.Text = HttpUtility.HtmlEncode(Localization.GetString("ALResource",
                                                            this.TenantName,
                                                            "DisplayTextID", null,
                                                            "DisplayValue",
                                                            xpathitrValueslst.Current));

                                                        xpItermTxt = xpathitrValueslst.Current.SelectSingleNode("Value");
                                                        item.Value = xpItermTxt.Value;
                                                        // Selected items are checked. strValue keeps the
                                                        // last selected item's text for the text-only view.
                                                        if ((xpathitrValueslst.Current.GetAttribute("Selected", "").ToUpper() == "YES"))
                                                        {
                                                            item.Selected = true;
                                                            strValue = item.Text;
                                                        }
                                                        else
                                                        {
                                                            item.Selected = false;
                                                        }
                                                        ChkBoxList[ChkBoxIndex].Items.Add(item);
                                                    }
                                                    ColCount = xpathitrValueslst.Count;
                                                }
                                                sb.Append("<table cellpadding=\"0\" cellspacing=\"0\" style=\"vertical-align:top\"><tr><td>");
                                                if (SectionIndex == -1)
                                                {
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        // The "Select all" box is shown only when it is
                                                        // wanted and there are at least two items. For
                                                        // example, a single item never gets one.
                                                        if (ColCount > 1 && bSelectAllCheckBoxRequired != false)
                                                        {
                                                            ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                            sb.Remove(0, sb.Length);
                                                            ItemContainer.Controls.Add(SelAllCBList[SelAllCBIndex]);
                                                            sb.Append(" </td></tr> ");
                                                            sb.Append(" <tr><td valign=\"top\"><table cellpadding=\"0\" cellspacing=\"0\"><tr><td>");
                                                            ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                            sb.Remove(0, sb.Length);
                                                            ItemContainer.Controls.Add(ChkBoxList[ChkBoxIndex]);
                                                            sb.Append("</td></tr></table>");
                                                        }
                                                        else
                                                        {
                                                            ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                            sb.Remove(0, sb.Length);
                                                            ItemContainer.Controls.Add(ChkBoxList[ChkBoxIndex]);
                                                        }
                                                    }
                                                    else if (strDisplayType != Constants.Edit)
                                                    {
                                                        sb.Append("<span class=\"" + strColumnDisplayCssclass + "\">");
                                                        if (strValue != null)
                                                        {
                                                            sb.Append(strValue);
                                                        }
                                                        sb.Append("</span>");
                                                        ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                    }
                                                    else
                                                    {
                                                        if (ColCount > 1 && bSelectAllCheckBoxRequired != false)
                                                        {
                                                            ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                            sb.Remove(0, sb.Length);
                                                            ItemContainer.Controls.Add(SelAllCBList[SelAllCBIndex]);
                                                            sb.Append(" </td></tr> ");
                                                            sb.Append(" <tr><td valign=\"top\"><table cellpadding=\"0\" cellspacing=\"0\"><tr><td valign=\"top\"> ");
                                                            ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                            sb.Remove(0, sb.Length);
                                                            ItemContainer.Controls.Add(ChkBoxList[ChkBoxIndex]);
                                                            sb.Append("</td></tr></table>");
                                                        }
                                                        else
                                                        {
                                                            ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                            sb.Remove(0, sb.Length);
                                                            ItemContainer.Controls.Add(ChkBoxList[ChkBoxIndex]);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        if (ColCount > 1 && bSelectAllCheckBoxRequired != false)
                                                        {
                                                            Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                            sb.Remove(0, sb.Length);
                                                            Sections[SectionIndex].ItemContainer.Controls.Add(SelAllCBList[SelAllCBIndex]);
                                                            sb.Append(" </td></tr> ");
                                                            sb.Append(" <tr><td valign=\"top\"><table cellpadding=\"0\" cellspacing=\"0\"><tr><td valign=\"top\"> ");
                                                            Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                            sb.Remove(0, sb.Length);
                                                            Sections[SectionIndex].ItemContainer.Controls.Add(ChkBoxList[ChkBoxIndex]);
                                                            sb.Append("</td></tr></table>");
                                                            Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                            sb.Remove(0, sb.Length);
                                                        }
                                                        else
                                                        {
                                                            Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                            sb.Remove(0, sb.Length);
                                                            Sections[SectionIndex].ItemContainer.Controls.Add(ChkBoxList[ChkBoxIndex]);
                                                        }
                                                    }
                                                    else if (strDisplayType != Constants.Edit)
                                                    {
                                                        sb.Append("<span class=\"" + strColumnDisplayCssclass + "\">");
                                                        if (strValue != null)
                                                        {
                                                            sb.Append(strValue);
                                                        }
                                                        sb.Append("</span>");
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                    }
                                                    else
                                                    {
                                                        ChkBoxList[ChkBoxIndex].Enabled = false;
                                                        if (ColCount > 1 && bSelectAllCheckBoxRequired != false)
                                                        {
                                                            Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                            sb.Remove(0, sb.Length);
                                                            Sections[SectionIndex].ItemContainer.Controls.Add(SelAllCBList[SelAllCBIndex]);
                                                            sb.Append(" </td></tr> ");
                                                            sb.Append(" <tr><td valign=\"top\"><table cellpadding=\"0\" cellspacing=\"0\"><tr><td valign=\"top\"> ");
                                                            Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                            sb.Remove(0, sb.Length);
                                                            Sections[SectionIndex].ItemContainer.Controls.Add(ChkBoxList[ChkBoxIndex]);
                                                            sb.Append("</td></tr></table>");
                                                            Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                            sb.Remove(0, sb.Length);
                                                        }
                                                        else
                                                        {
                                                            Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                            sb.Remove(0, sb.Length);
                                                            Sections[SectionIndex].ItemContainer.Controls.Add(ChkBoxList[ChkBoxIndex]);
                                                        }
                                                    }
                                                }
                                                // With no items, the localized "None" text follows
                                                // the list.
                                                if (ColCount <= 0)
                                                {
                                                    string strNone = Welbeza.Localization.GetString("ALResource", this.TenantName, "None_Shared");
                                                    sb.Append("<span class=\"TextBoldBlack\">" + strNone + "</span>");
                                                }
                                                sb.Append(" </td></tr></table>");
                                                if ((SetFocus) && (strDisableCtrl != "YES"))
                                                {
                                                    SetFocus = false;
                                                    SetFocusUIType = "CHECKBOX";
                                                    SetFocusIndex = ChkBoxIndex;
                                                }
                                                strValue = "";
                                                // Both indexes advance together, because both
                                                // controls are added for every checkbox field.
                                                ChkBoxIndex++;
                                                SelAllCBIndex++;
                                                break;
                                            }
                                        default:
                                            {
                                                // Any other UIType is rendered as a plain text box,
                                                // registered as EDITBOX and sized like one. No
                                                // password mode is applied.
                                                EditBoxList.Add(new System.Web.UI.WebControls.TextBox());
                                                EditBoxList[EditBoxIndex].ID = this.ID + "_EB_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_');
                                                FieldInfo.Add(new Field(fName, "EDITBOX", EditBoxIndex, null));
                                                AddValidationInfo(xpathitrfield.Current, EditBoxIndex);
                                                xpValueListnav = xpathitrfield.Current.SelectSingleNode("Value");
                                                if (xpValueListnav != null)
                                                {
                                                    strValue = xpValueListnav.InnerXml;
                                                    EditBoxList[EditBoxIndex].Text = HttpUtility.HtmlDecode(strValue);
                                                }
                                                if (xpathitrfield.Current.GetAttribute("ControlWidth", "") == "")
                                                {
                                                    EditBoxList[EditBoxIndex].Columns = 30;
                                                }
                                                else
                                                {
                                                    EditBoxList[EditBoxIndex].Columns = 30;
                                                    if (!string.IsNullOrEmpty(xpathitrfield.Current.GetAttribute("ControlWidth", "")))
                                                    {
                                                        int nControlWidth = 0;
                                                        if (!Int32.TryParse(xpathitrfield.Current.GetAttribute("ControlWidth", ""), out nControlWidth))
                                                        {
                                                            nControlWidth = 30;
                                                        }
                                                        EditBoxList[EditBoxIndex].Columns = nControlWidth;
                                                    }
                                                }
                                                EditBoxList[EditBoxIndex].CssClass = strColumnEditableCssclass;
                                                if (SectionIndex == -1)
                                                {
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        ItemContainer.Controls.Add(EditBoxList[EditBoxIndex]);
                                                    }
                                                    else if (strDisplayType != Constants.Edit)
                                                    {
                                                        sb.Append("<span class=\"" + strColumnDisplayCssclass + "\">");
                                                        if (strValue != null)
                                                        {
                                                            if (isHtmlEncodeRequired)
                                                            {
                                                                sb.Append(Page.Server.HtmlDecode(strValue));
                                                            }
                                                            else
                                                            {
                                                                sb.Append(strValue);
                                                            }
                                                        }
                                                        sb.Append("</span>");
                                                        ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                    }
                                                    else
                                                    {
                                                        EditBoxList[EditBoxIndex].Enabled = false;
                                                        ItemContainer.Controls.Add(EditBoxList[EditBoxIndex]);
                                                    }
                                                }
                                                else
                                                {
                                                    if (strDisableCtrl != "YES")
                                                    {
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(EditBoxList[EditBoxIndex]);
                                                    }
                                                    else if (strDisplayType != Constants.Edit)
                                                    {
                                                        sb.Append("<span class=\"" + strColumnDisplayCssclass + "\">");
                                                        if (strValue != null)
                                                        {
                                                            if (isHtmlEncodeRequired)
                                                            {
                                                                sb.Append(Page.Server.HtmlDecode(strValue));
                                                            }
                                                            else
                                                            {
                                                                sb.Append(strValue);
                                                            }
                                                        }
                                                        sb.Append("</span>");
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                                                        sb.Remove(0, sb.Length);
                                                    }
                                                    else
                                                    {
                                                        EditBoxList[EditBoxIndex].Enabled = false;
                                                        Sections[SectionIndex].ItemContainer.Controls.Add(EditBoxList[EditBoxIndex]);
                                                    }
                                                }
                                                if ((SetFocus) && (strDisableCtrl != "YES"))
                                                {
                                                    SetFocus = false;
                                                    SetFocusUIType = "EDITBOX";
                                                    SetFocusIndex = EditBoxIndex;
                                                }
                                                strValue = "";
                                                EditBoxIndex++;
                                                break;
                                            }
                                    }
                                    // A Help child is handed to AddHelp, which receives the
                                    // builder and section index.
                                    XPathNavigator xpathHelpNav;
                                    xpathHelpNav = xpathitrfield.Current.SelectSingleNode("Help");
                                    if (xpathHelpNav != null)
                                        AddHelp(xpathHelpNav, ref sb, ref SectionIndex);
                                    xpathHelpNav = null;
                                    XPathNavigator xpathInstr;
                                    // An Instruction child is handed to AddInstruction, together
                                    // with the field node.
                                    xpathInstr = xpathitrfield.Current.SelectSingleNode("Instruction");
                                    if (xpathInstr != null)
                                        AddInstruction(xpathInstr, ref sb, xpathitrfield.Current);
                                    xpathInstr = null;
                                    // Closes the value cell. The row is flushed after the last
                                    // column.
                                    sb.Append("</td>");
                                    if (SectionIndex != -1)
                                    {
                                        // Counts the editable field toward its section, matching
                                        // the count in the read-only branch.
                                        FieldsPerSection[SectionIndex] = FieldsPerSection[SectionIndex] + 1;
                                    }
                                }
                            }
                            else
                            {
                                // A field in FieldNames does not use a column slot: this decrement
                                // cancels the loop's increment, so the next field fills the same
                                // slot.
                                col--;
                            }
                        }
                        else
                        {
                            // No fields left: the row ends early and the outer loop stops. A
                            // partly filled row is emitted without padding cells.
                            CreatenewRow = false;
                            break;
                        }
                    }
                    sb.Append("</tr>");
                    // Rows without a rendered field are not emitted. This also discards the table
                    // opening when no field was rendered at all.
                    if (foundone)
                    {
                        if (SectionIndex == -1)
                        {
                            ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                        }
                        else
                        {
                            Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                        }
                    }
                    // Always cleared, so an empty row's markup does not carry into the next row.
                    sb.Remove(0, sb.Length);
                }
                // The closing table tag is written only when a field was rendered, matching the
                // opening that went out with the first flushed row.
                if (SectionInitialized)
                {
                    sb.Append("</table>");
                    if (SectionIndex == -1)
                    {
                        ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                    }
                    else
                    {
                        Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                    }
                    sb.Remove(0, sb.Length);
                }
              
                // Attaches the section that received the fields to ItemContainer. With
                // ShowConfiguredFields it is always attached; otherwise only if it holds at least
                // one field.
                if (SectionInitialized && SectionIndex != -1)
                {
                    if (ShowConfiguredFields)
                    {
                        // Every section except index 0 is preceded by the sbRowPerSection markup
                        // as a separator.
                        if (SectionIndex != 0)
                        {
                            ItemContainer.Controls.Add(new LiteralControl(sbRowPerSection.ToString()));
                        }
                        ItemContainer.Controls.Add(Sections[SectionIndex]);
                        return;
                    }
                    // Without ShowConfiguredFields, an empty section is left out of the page.
                    if (FieldsPerSection[SectionIndex] > 0)
                    {
                        if (SectionIndex != 0)
                        {
                            ItemContainer.Controls.Add(new LiteralControl(sbRowPerSection.ToString()));
                        }
                        ItemContainer.Controls.Add(Sections[SectionIndex]);
                    }
                }
                else if (SectionIndex != -1 && !DispAddSectionHeading)
                {
                    // Reached when no field was rendered here, no heading was requested and a
                    // section is current. That existing section is attached under the same rules.
                    if (ShowConfiguredFields)
                    {
                        if (SectionIndex != 0)
                        {
                            ItemContainer.Controls.Add(new LiteralControl(sbRowPerSection.ToString()));
                        }
                        ItemContainer.Controls.Add(Sections[SectionIndex]);
                        return;
                    }
                    if (FieldsPerSection[SectionIndex] > 0)
                    {
                        if (SectionIndex != 0)
                        {
                            ItemContainer.Controls.Add(new LiteralControl(sbRowPerSection.ToString()));
                        }
                        ItemContainer.Controls.Add(Sections[SectionIndex]);
                    }
                }
            }
        }

        /// <summary>
        /// A MULTISELECT field in EDIT mode: the selected values of the list file strListXML in a div and in the
        /// hidden field {ID}_Form_MS_Hidden_{Form}_{Field} ("ID:Text" joined by $AL$), with the "Add values" button
        /// that opens the selection page. XpNav_Field holds the field's settings.
        /// </summary>
        private void RenderMultiSelectControl(XPathNavigator XpNav_Field, string fName, string strListXML, string strDisableCtrl, ref StringBuilder sb, int SectionIndex)
        {
            // Helper used to encode the selection-page URL.
            ALSolutionCommon objALSol = new ALSolutionCommon();
            string strselectionValueDisplayLayout = null;
            // Outer table: the first cell holds the display div and hidden input, the second holds
            // the button.
            sb.Append("<table cellpadding=\"0\" cellspacing=\"0\"><tr>");
            sb.Append("<td valign=\"top\"><div id=\"" + this.ID + "_Form_MS_Div_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_') + "\" class=\"Text\">");
            // Collects "ID:Text" pairs for the hidden input.
            StringBuilder hiddenValue = new StringBuilder();

            // An empty path, or a path to a file that does not exist, leaves the div and the
            // hidden value empty.
            if (strListXML != "")
            {
                if (File.Exists(strListXML))
                {

                    // Reads ValueList/Value elements from the selection file. Each element
                    // supplies ID and Text attributes.
                    XPathDocument xpSelectionvalDoc = new XPathDocument(strListXML);
                    XPathNavigator xnavSelectionvalNavigator = xpSelectionvalDoc.CreateNavigator();
                    XPathNodeIterator xniterSelectionvalNodeIterator = xnavSelectionvalNavigator.Select("ValueList/Value");
                    if (xniterSelectionvalNodeIterator.Count >= 1)
                    {
                        // "LIST" in any case writes one value per table row. Other layouts write a
                        // comma-separated line.
                        strselectionValueDisplayLayout = XpNav_Field.GetAttribute("SelectedValueDisplayLayout", "").ToUpper();
                        if (strselectionValueDisplayLayout == "LIST")
                        {
                            sb.Append("<table class=\"CalendarDateBK\" cellspacing=\"1\" cellpadding=\"0\">");
                        }
                        while (xniterSelectionvalNodeIterator.MoveNext())
                        {
                            if (strselectionValueDisplayLayout == "LIST")
                            {
                                sb.Append("<tr class=\"SectionBK\"><td class=\"Text\">");
                                // Display text is HTML-encoded in both layouts.
                                sb.Append(HttpUtility.HtmlEncode(xniterSelectionvalNodeIterator.Current.GetAttribute("Text", "")));
                                sb.Append("</td></tr>");
                            }
                            else
                            {
                                // CurrentPosition is 1-based, so position 1 is the first value and
                                // gets no leading comma.
                                if (xniterSelectionvalNodeIterator.CurrentPosition == 1)
                                {
                                    sb.Append(HttpUtility.HtmlEncode(xniterSelectionvalNodeIterator.Current.GetAttribute("Text", "")));
                                }
                                else
                                {
                                    sb.Append(", " + HttpUtility.HtmlEncode(xniterSelectionvalNodeIterator.Current.GetAttribute("Text", "")));
                                }
                            }
                            // The first pair is written without a delimiter; each later pair is
                            // preceded by arr_MultiselectDelimiter[0]. For example, IDs 4 and 9
                            // with texts "Red" and "Blue" give "4:Red", the delimiter, then
                            // "9:Blue".
                            if (xniterSelectionvalNodeIterator.CurrentPosition == 1)
                            {
                                hiddenValue.Append(xniterSelectionvalNodeIterator.Current.GetAttribute("ID", "") + Constants.COLON + HttpUtility.HtmlEncode(xniterSelectionvalNodeIterator.Current.GetAttribute("Text", "")));
                            }
                            else
                            {
                                hiddenValue.Append(arr_MultiselectDelimiter[0] + xniterSelectionvalNodeIterator.Current.GetAttribute("ID", "") + Constants.COLON + HttpUtility.HtmlEncode(xniterSelectionvalNodeIterator.Current.GetAttribute("Text", "")));
                            }
                        }
                        if (xniterSelectionvalNodeIterator.Count > 0)
                        {
                            if (strselectionValueDisplayLayout != "LIST")
                            {
                                // The comma-separated line ends with a non-breaking space.
                                sb.Append("&nbsp;");
                            }
                        }
                        if (strselectionValueDisplayLayout == "LIST")
                        {
                            sb.Append("</table>");
                        }
                    }
                    xniterSelectionvalNodeIterator = null;
                    xnavSelectionvalNavigator = null;
                    xpSelectionvalDoc = null;
                }
            }
            sb.Append("</div>");
            // The hidden input's ID matches the Hiddenip parameter passed to the selection page.
            sb.Append("<input type=\"hidden\" id=\"" + this.ID + "_Form_MS_Hidden_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_') + "\" value=\"" + hiddenValue.ToString() + "\"></input></td>");
            sb.Append("<td valign=\"top\">");

            ALButton objHiddenButton = null;
            // When disabled, no button is created and only the current values are shown.
            if (strDisableCtrl != "YES")
            {
                objHiddenButton = new ALButton();
                objHiddenButton.Text = Welbeza.Localization.GetString("ALResource",
                        this.TenantName, "CC_FormControl_AddValues");
                objHiddenButton.UIType = ALButton.ALButtonType.ALBigButton; 
                objHiddenButton.ImageUrl = "/" + this.TenantName + "/App_Themes/" + this.ThemeName + "/images/icon_Large_Add_Values.gif";
                // The button ID combines ClientID and MSIndex, so each multi-select on the page
                // gets a distinct ID.
                objHiddenButton.ID = "Form_MS_Button_" + this.ClientID + "_" + MSIndex;
                objHiddenButton.ButtonToolTip = Welbeza.Localization.GetString("ALResource",
                        this.TenantName, "CC_FormControl_ClickToSelValues");
                string strURLParams = null;
                // Without NamedHierarchyURL, the tenant's Tree.aspx page is used, and the query
                // starts right after its "?".
                if (XpNav_Field.GetAttribute("NamedHierarchyURL", "") == "")
                {
                    strURLParams = "/" + this.TenantName + "/Common/Aspx/Tree.aspx?"
                        + "SelectedValueListXML=" + strListXML
                        + "&TreeXML=" + XpNav_Field.GetAttribute("NamedHierarchyXML", "")
                        + "&HTMLContainer=" + this.ID + "_Form_MS_Div_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_')
                        + "&Hiddenip=" + this.ID + "_Form_MS_Hidden_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_')
                        + "&SelectedValueDisplayLayout=" + XpNav_Field.GetAttribute("SelectedValueDisplayLayout", "")
                        + "&TenantName=" + this.TenantName
                        + "&Language=" + this.Language
                        + "&NamedHierarchyID=" + XpNav_Field.GetAttribute("NAMEDHIERARCHYID", "")
                        + "&SelectionMode=" + XpNav_Field.GetAttribute("SELECTIONMODE", "")
                        + "&ShowDataonDemand=" + XpNav_Field.GetAttribute("ShowDataonDemand", "")
                        + "&ShowSelectedValuePath=" + XpNav_Field.GetAttribute("ShowSelectedValuePath", "")
                        + "&ObjectType=" + XpNav_Field.GetAttribute("ObjectType", "")
                        + "&ObjectName=" + XpNav_Field.GetAttribute("ObjectName", "")
                        + "&FieldName=" + XpNav_Field.GetAttribute("FieldName", "")
                        + "&ApplySort=" + XpNav_Field.GetAttribute("ApplySort", "")
                        + "&SortOrder=" + XpNav_Field.GetAttribute("SortOrder", "")
                        + "&ThemeName=" + this.ThemeName;

                }
                else
                {
                    // A custom NamedHierarchyURL gets the same parameters starting with "&", so it
                    // must already contain its own "?".
                    strURLParams = XpNav_Field.GetAttribute("NamedHierarchyURL", "")
                        + "&SelectedValueListXML=" + strListXML
                        + "&TreeXML=" + XpNav_Field.GetAttribute("NamedHierarchyXML", "")
                        + "&HTMLContainer=" + this.ID + "_Form_MS_Div_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_')
                        + "&Hiddenip=" + this.ID + "_Form_MS_Hidden_" + FormName.Replace(' ', '_') + "_" + fName.Replace(' ', '_')
                        + "&SelectedValueDisplayLayout=" + XpNav_Field.GetAttribute("SelectedValueDisplayLayout", "")
                        + "&TenantName=" + this.TenantName
                        + "&Language=" + this.Language
                        + "&NamedHierarchyID=" + XpNav_Field.GetAttribute("NAMEDHIERARCHYID", "")
                        + "&SelectionMode=" + XpNav_Field.GetAttribute("SELECTIONMODE", "")
                        + "&ShowDataonDemand=" + XpNav_Field.GetAttribute("ShowDataonDemand", "")
                        + "&ShowSelectedValuePath=" + XpNav_Field.GetAttribute("ShowSelectedValuePath", "")
                        + "&ObjectType=" + XpNav_Field.GetAttribute("ObjectType", "")
                        + "&ObjectName=" + XpNav_Field.GetAttribute("ObjectName", "")
                        + "&FieldName=" + XpNav_Field.GetAttribute("FieldName", "")
                        + "&ApplySort=" + XpNav_Field.GetAttribute("ApplySort", "")
                        + "&SortOrder=" + XpNav_Field.GetAttribute("SortOrder", "")
                        + "&ThemeName=" + this.ThemeName;
                }


                // The encoded URL is wrapped as javascript:HandleMultiSelect("..."). The
                // Constants.ALTenantName placeholder is replaced with the tenant in the encoded
                // string.
                strURLParams = objALSol.EncodeURLForResponseRedirects(strURLParams);
                objHiddenButton.Attributes.Add("href", "javascript:HandleMultiSelect(\"" + strURLParams.Replace(Constants.ALTenantName, this.TenantName) + "\");");

            }
            // The selection file path is stored with the FieldInfo record, and validation uses the
            // MSIndex value of this field.
            FieldInfo.Add(new Field(fName, "MULTISELECT", MSIndex, strListXML));
            AddValidationInfo(XpNav_Field, MSIndex);
            // Flushes the div and hidden-input markup before the button, so the button lands in
            // the second cell.
            if (SectionIndex == -1)
            {
                ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                if (strDisableCtrl != "YES")
                {
                    ItemContainer.Controls.Add(objHiddenButton);
                }
            }
            else
            {
                Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
                if (strDisableCtrl != "YES")
                {
                    Sections[SectionIndex].ItemContainer.Controls.Add(objHiddenButton);
                }
            }
            // Closing tags are flushed after the button. The caller's builder is left empty on
            // return.
            sb.Remove(0, sb.Length);
            sb.Append("</td></tr></table>");
            if (SectionIndex == -1)
            {
                ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
            }
            else
            {
                Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sb.ToString()));
            }
            sb.Remove(0, sb.Length);
            // A multi-select that is not disabled takes first focus, under its own index.
            if ((SetFocus) && (strDisableCtrl != "YES"))
            {
                SetFocus = false;
                SetFocusUIType = "MULTISELECT";
                SetFocusIndex = MSIndex;
            }
            // MSIndex advances for each multi-select field, enabled or disabled, keeping button
            // IDs and FieldInfo indexes distinct.
            MSIndex++;
        }
       
    }
}

/*
 * Generates the XML layout for a grid of series records of one object type, and writes an Excel
 * import template for the same object type. Both methods read field definitions from the
 * FIELDCOLLECTION/FIELD children of the passed navigator, leave out the primary key field, and use
 * each field's FIELDNAME and DISPLAYNAME. The list layout also uses each field's UI type, data
 * type and flags. The two methods share no state beyond the session values held by BaseFacade, so
 * they can be called in either order.
 */
using System;
using System.Data;
using System.Configuration;
using System.IO;
using System.Text;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Web;
using System.Web.Caching;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Services.Protocols;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.Office.Interop.Excel;
using Excel = Microsoft.Office.Interop.Excel;
namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// Holds no fields of its own, so each call works only from its arguments and the inherited
    /// session values.
    /// </summary>
    public class FacetSeries_Form : BaseFacade
    {
        #region class level constructor

        /// <summary>
        /// Passes the session, user, tenant and language values to BaseFacade; TenantName is later
        /// used to pick the tenant folder in the Excel template paths.
        /// </summary>
        public FacetSeries_Form(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        #endregion

        /// <summary>
        /// Returns one Configuration XML string holding a List with a hidden primary key column,
        /// one visible column per selected field, and then an action button bar.
        /// str_InBuiltActionMode picks one of two layouts and is compared to POPUP
        /// case-insensitively. Popup lists get no selection checkboxes, display-style cell types
        /// and a short Add/Import/Export bar. Other lists get a checkbox column keyed on the
        /// primary key, editing controls and a fuller bar. When str_ColumnWidth is given, it sets
        /// the pixel width of every field column; otherwise 1000 pixels are split across the
        /// selected fields.
        /// </summary>
        public string PrepareListConfiguration(string ObjectTypeName, string RelationshipName, string PrimaryKey, ref XPathNavigator xpTypeInfoNav, string FormName, string str_InBuiltActionMode, string str_ColumnWidth)
        {
            // Pixel width per field column; it stays 0 when no field matches, but then no field
            // column is written.
            int ColumnWidth = 0;
            // Pixels left over from the integer split; they are added to the first field column
            // written, and the value is then reset to 0.
            int diffPixelsValue = 0;
            string fieldName = null;
            string fieldUIType = null;
            string fieldDisplayText = null;
            string fieldType = null;
            string str_baseFormName = null;
            // Order 1 belongs to the hidden primary key column, so field columns are numbered from
            // 2.
            int int_Order = 2;
            StringBuilder sbED = null;
            XPathNodeIterator xpTypeInfoIter = null;
            bool fieldIsMndtry = false;

            try
            {
                sbED = new StringBuilder(30);

                if (string.Compare(str_InBuiltActionMode, "POPUP", true) == 0)
                {
                    // In popup mode the object type and a suffix are added to the form name; for
                    // example, form Orders and object type Line give Orders_Line_FacetSeries. The
                    // same pattern appears in the Excel template file name built below.
                    str_baseFormName = FormName + "_" + ObjectTypeName + "_FacetSeries";
                }
                else
                {
                    str_baseFormName = FormName;
                }

                // The Configuration name is the object type with Series appended, while the List
                // name below uses a space, so Line gives LineSeries and Line Series. Argument
                // values are placed into attributes as they are, so they must already be valid
                // attribute text.
                sbED.AppendFormat("<Configuration Name=\"{0}\" DisplayText=\"{1}\"><DisplayLayout>", ObjectTypeName + "Series", ObjectTypeName);

                sbED.AppendFormat("<List Name=\"{0}\" ErrorMessage=\"No records.\" ErrorMessageID=\"ERR_NoRecords_Shared\" PageSize=\"50\" GridLines=\"Yes\" EnableDoubleClickDragDrop=\"False\" EnableColumnDragDrop=\"False\" TARGETOBJECTTYPE=\"FACET\" TARGETOBJECTNAME=\"{1}\" TARGETOBJECTPRIMARYKEY=\"{2}\" FormName=\"{3}\">",
                    ObjectTypeName + " Series", ObjectTypeName, PrimaryKey, str_baseFormName);


                if (string.Compare(str_InBuiltActionMode, "POPUP", true) == 0)
                {
                    sbED.Append("<Header SelectionType=\"None\" SelectAll=\"No\" DisplayHeader=\"Yes\" SelectionName=\"\" SelectionColumnName=\"\"/>");
                }
                else
                {
                    // Non-popup lists add a checkbox on each row named CB_ plus the primary key,
                    // with select-all, and take the checkbox value from the primary key column.
                    sbED.Append("<Header SelectionType=\"CheckBox\" SelectAll=\"Yes\" DisplayHeader=\"Yes\" SelectionName=\"CB_" + PrimaryKey + "\" SelectionColumnName=\"" + PrimaryKey + "\"/>");
                }
                sbED.Append("<DisplayColumns>");

                sbED.AppendFormat("<TargetObject ObjectName=\"{0}\" NavigationPath=\"{1}\">", ObjectTypeName, ObjectTypeName);

                // Selects only fields other than the primary key whose UI type is EDITBOX,
                // TEXTAREA, DROPDOWNLIST, CALENDAR or TREEVIEW and whose type is not BOOLEAN. The
                // primary key sits inside a single-quoted XPath literal, so it must not itself
                // contain a single quote.
                xpTypeInfoIter = xpTypeInfoNav.Select("FIELDCOLLECTION/FIELD [(FIELDNAME/text() != '" + PrimaryKey + "') and (FIELDUITYPE/text() = 'EDITBOX' or FIELDUITYPE/text() = 'TEXTAREA' or FIELDUITYPE/text() = 'DROPDOWNLIST' or FIELDUITYPE/text() = 'CALENDAR' or FIELDUITYPE/text() = 'TREEVIEW') and (FIELDTYPE/text() != 'BOOLEAN')]");

                // Count is read before the loop moves the iterator; XPathNodeIterator.Count does
                // not change the current position, so MoveNext below still starts at the first
                // match.
                if (xpTypeInfoIter.Count > 0)
                {
                    if (string.IsNullOrEmpty(str_ColumnWidth))
                    {
                        // Example: 7 fields give 1000 / 7 = 142 pixels each and 1000 - 142 * 7 = 6
                        // pixels left over, so the first column is 148 pixels wide and the rest
                        // are 142, which sums to 1000.
                        ColumnWidth = 1000 / xpTypeInfoIter.Count;
                        diffPixelsValue = 1000 - ((ColumnWidth) * xpTypeInfoIter.Count);
                    }
                    else
                    {
                        // A width given by the caller applies to every column and leaves no
                        // remainder. A non-numeric value makes int.Parse throw, and the exception
                        // reaches the caller through the catch below.
                        ColumnWidth = int.Parse(str_ColumnWidth);
                        diffPixelsValue = 0;
                    }
                }
                // The primary key column is always written, even when no field matches, with
                // DisplayState No and an empty width, so the key is in the layout but not shown.
                sbED.AppendFormat("<Column Order=\"1\" Name=\"{0}\" Width=\"\" Align=\"left\" Valign=\"middle\" SortDataType=\"Number\" DisplayState=\"No\" ApplySort=\"false\" RowAlign=\"left\" RowValign=\"top\" UIType=\"Text\" DisplayValue=\"{1}\" OBJECTTYPE=\"FACET\" ObjectName=\"{2}\" RELATIONSHIPNAME=\"{3}\" OBJECTTYPENAME=\"{4}\" FIELDNAME=\"{5}\"/>",
                    PrimaryKey, PrimaryKey, ObjectTypeName, RelationshipName, ObjectTypeName, PrimaryKey);

                while (xpTypeInfoIter.MoveNext())
                {
                    // Each matched FIELD must have FIELDNAME, FIELDUITYPE, DISPLAYNAME and
                    // FIELDTYPE children; SelectSingleNode returns null for a missing one, and
                    // reading Value then throws.
                    fieldName = xpTypeInfoIter.Current.SelectSingleNode("FIELDNAME").Value;
                    fieldUIType = xpTypeInfoIter.Current.SelectSingleNode("FIELDUITYPE").Value;
                    fieldDisplayText = xpTypeInfoIter.Current.SelectSingleNode("DISPLAYNAME").Value;
                    fieldType = xpTypeInfoIter.Current.SelectSingleNode("FIELDTYPE").Value;
                    if (xpTypeInfoIter.Current.SelectSingleNode("ISMANDATORY").Value != null)
                    {
                        // Convert.ToBoolean accepts only true or false, in any case, and throws on
                        // any other text.
                        fieldIsMndtry = Convert.ToBoolean(xpTypeInfoIter.Current.SelectSingleNode("ISMANDATORY").Value);
                    }

                    // HIDDEN, FILEBROWSER, FILEBINDER and XMLBROWSER UI types get no column. Only
                    // columns that are written advance int_Order, so column orders stay
                    // consecutive.
                    if (string.Compare(fieldUIType, "HIDDEN", true) != 0 && string.Compare(fieldUIType, "FILEBROWSER", true) != 0 && string.Compare(fieldUIType, "FILEBINDER", true) != 0 && string.Compare(fieldUIType, "XMLBROWSER", true) != 0)
                    {
                        sbED.AppendFormat("<Column Order=\"{0}\" Name=\"{1}\" Width=\"{2}px\" DisplayState=\"YES\" OBJECTTYPE=\"FACET\" ObjectName=\"{3}\" RELATIONSHIPNAME=\"{4}\" OBJECTTYPENAME=\"{5}\" FIELDNAME=\"{6}\"",
                                int_Order, fieldName, ColumnWidth + diffPixelsValue, ObjectTypeName, RelationshipName, ObjectTypeName, fieldName);

                        // Clearing the remainder here means only the first field column written is
                        // widened.
                        diffPixelsValue = 0;

                        // A field with no display name uses its field name as the column header.
                        if (string.IsNullOrEmpty(fieldDisplayText))
                        {
                            sbED.AppendFormat(" DisplayValue=\"{0}\"", fieldName);
                        }
                        else
                        {
                            sbED.AppendFormat(" DisplayValue=\"{0}\"", ALSpecialCharHandling.TrimAndReplaceSpecialChars(fieldDisplayText));
                        }
                        sbED.Append(" DataType='" + fieldType + "'");
                        if (fieldIsMndtry == true)
                        {
                            sbED.AppendFormat(" IsMandatory=\"True\"");
                        }
                        else
                        {
                            sbED.AppendFormat(" IsMandatory=\"False\"");
                        }

                        // The data type sets alignment and sorting. INTEGER and FLOAT are
                        // right-aligned and sorted as numbers, DATETIME is sorted as ALDate, and
                        // STRING and TEXT are sorted as text. CURRENCY and any other type are left
                        // unsorted. Formatting is requested for INTEGER, DATETIME, FLOAT and
                        // CURRENCY.
                        switch (fieldType.ToUpper())
                        {
                            case "STRING":
                            case "TEXT":
                                sbED.Append(" Align=\"left\" Valign=\"middle\" RowAlign=\"left\" RowValign=\"top\" ApplySort=\"true\" SortDataType=\"Text\"");
                                break;
                            case "INTEGER":
                                sbED.Append(" Align=\"right\" Valign=\"middle\" RowAlign=\"right\" RowValign=\"top\" ApplySort=\"true\" SortDataType=\"Number\" FormattingRequired=\"Yes\"");
                                break;
                            case "DATETIME":
                                sbED.Append(" Align=\"left\" Valign=\"middle\" RowAlign=\"left\" RowValign=\"top\" ApplySort=\"true\" SortDataType=\"ALDate\" FormattingRequired=\"Yes\"");
                                break;
                            case "FLOAT":
                                sbED.Append(" Align=\"right\" Valign=\"middle\" RowAlign=\"right\" RowValign=\"top\" ApplySort=\"true\" SortDataType=\"Number\" FormattingRequired=\"Yes\"");
                                break;
                            case "CURRENCY":
                                sbED.Append(" Align=\"left\" Valign=\"middle\" RowAlign=\"left\" RowValign=\"top\" ApplySort=\"false\"  FormattingRequired=\"Yes\"");
                                break;
                            default:
                                sbED.Append(" Align=\"left\" Valign=\"middle\" RowAlign=\"left\" RowValign=\"top\" ApplySort=\"false\"");
                                break;
                        }

                        // Popup grids map the field's UI type to a display cell type, while other
                        // grids map it to an editing control.
                        if (string.Compare(str_InBuiltActionMode, "POPUP", true) == 0)
                        {
                            switch (fieldUIType.ToUpper())
                            {
                                case "EDITBOX":
                                case "TEXTAREA":
                                case "DROPDOWNLIST":
                                case "RADIOBUTTON":
                                    // For text-like controls the data type decides the cell type:
                                    // FLOAT gives FLOAT, INTEGER gives NUMBER, and anything else
                                    // gives Text.
                                    if (string.Compare(fieldType, "FLOAT", true) == 0)
                                    {
                                        sbED.Append(" UIType=\"FLOAT\"");
                                    }
                                    else if (string.Compare(fieldType, "INTEGER", true) == 0)
                                    {
                                        sbED.Append(" UIType=\"NUMBER\"");
                                    }
                                    else
                                    {
                                        sbED.Append(" UIType=\"Text\"");
                                    }
                                    break;
                                case "CALENDAR":
                                    sbED.Append(" UIType=\"ALDate\"");
                                    break;
                                case "TREEVIEW":
                                case "CHECKBOX":
                                    sbED.Append(" UIType=\"Multiselect\"");
                                    break;
                                case "CURRENCYCONTROL":
                                    sbED.Append(" UIType=\"Currency\" ShowCurrency=\"True\"");
                                    break;
                                default:
                                    sbED.Append(" UIType=\"Text\"");
                                    break;
                            }
                        }
                        else
                        {
                            // Edit boxes and text areas get a control width of 25, and text areas
                            // also get a height of 5. CALENDAR becomes JCALENDAR, RADIOBUTTON
                            // becomes a dropdown, CHECKBOX becomes a tree view, and any unlisted
                            // type falls back to EDITBOX.
                            switch (fieldUIType.ToUpper())
                            {
                                case "EDITBOX":
                                    sbED.Append(" UIType=\"EDITBOX\" ControlWidth=\"25\"");
                                    break;
                                case "TEXTAREA":
                                    sbED.Append(" UIType=\"TEXTAREA\" ControlWidth=\"25\" ControlHeight=\"5\"");
                                    break;
                                case "DROPDOWNLIST":
                                case "RADIOBUTTON":
                                    sbED.Append(" UIType=\"DROPDOWNLIST\"");
                                    break;
                                case "CALENDAR":
                                    sbED.Append(" UIType=\"JCALENDAR\"");
                                    break;
                                case "TREEVIEW":
                                case "CHECKBOX":
                                    sbED.Append(" UIType=\"TREEVIEW\"");
                                    break;
                                case "ACTIONCOLUMN":
                                    sbED.Append(" UIType=\"ACTIONCOLUMN\"");
                                    break;
                                default:
                                    sbED.Append(" UIType=\"EDITBOX\"");
                                    break;
                            }
                        }

                        // Every field that gets a column must have an ISNAMEDHIERARCHY child. When
                        // it is true, NAMEDHIERARCHYID and NHVALUETYPE must also be present, and
                        // an NHVALUETYPE of PATH, in any case, asks for the selected value to be
                        // shown as a path.
                        if (string.Compare(xpTypeInfoIter.Current.SelectSingleNode("ISNAMEDHIERARCHY").Value, "true", true) == 0)
                        {
                            sbED.AppendFormat(" NAMEDHIERARCHYID=\"{0}\"", xpTypeInfoIter.Current.SelectSingleNode("NAMEDHIERARCHYID").Value);
                            if (xpTypeInfoIter.Current.SelectSingleNode("NHVALUETYPE").Value.ToUpper() == "PATH")
                            {
                                sbED.Append(" SHOWSELECTEDVALUEPATH=\"true\" ");
                            }
                        }
                        // A column element is closed only after all of its optional attributes
                        // have been appended.
                        sbED.Append("/>");

                        int_Order++;
                    }
                }

                // Closes TargetObject, DisplayColumns, List and DisplayLayout, in reverse order of
                // opening.
                sbED.Append("</TargetObject></DisplayColumns></List></DisplayLayout>");

                if (string.Compare(str_InBuiltActionMode, "POPUP", true) == 0)
                {
                    // Popup bar: Add, a separator, Import and Export. Only Export has
                    // ShowInFormROMode set to True, so it is the one button kept when the form is
                    // read-only.
                    sbED.Append("<ActionControlList ActionBarType='SectionButtonBar'>\t \r\n                                        <ActionControl Alignment='left' Tooltip='Add' DisplayTextID='Add_Shared' TooltipID='Add_Shared' UIType='ALSmallButton' Name='AddSeriesRecord' Order='0' CausesValidation='False' Visible='true' IsDefault='true' ShowInFormROMode='False'>\t\t                                    \r\n                                            <DisplayText>Add</DisplayText>\r\n                                        </ActionControl>         \r\n                                        <ActionControl Alignment='left' UIType='Separator' DisplayTextID='Separator_Shared' Name='BUTTON_SEPARATOR' Order='1' CausesValidation='False' Visible='true'  ShowInFormROMode='False'>\t\t                                    \r\n                                            <DisplayText>Separator</DisplayText>\r\n                                        </ActionControl>                                                                       \r\n                                        <ActionControl Alignment='left' Tooltip='Import' DisplayTextID='ImportBtn_Shared' TooltipID='ImportBtn_Shared' UIType='ALSmallButton' Name='ImportSeriesRecord' Order='2' CausesValidation='False' Visible='true' IsDefault='true'  ShowInFormROMode='False'>\t\t                                   \r\n                                            <DisplayText>Import</DisplayText>\r\n                                        </ActionControl>\r\n                                        <ActionControl Alignment='left' Tooltip='Export' DisplayTextID='ExportBtn_Shared' TooltipID='ExportBtn_Shared' UIType='ALSmallButton' Name='ExportSeriesRecord' Order='3' CausesValidation='False' Visible='true' IsDefault='true'  ShowInFormROMode='True'>\t\t                                    \r\n                                            <DisplayText>Export</DisplayText>\r\n                                        </ActionControl>\r\n                                    </ActionControlList>");
                }
                else
                {
                    // Full bar, by Order: Delete, separator, a row-count list offering 1, 2, 3, 4,
                    // 5, 10 or 20 with 1 preselected, Add, separator, Copy, separator, Import,
                    // Edit and Export. Edit is the only control hidden in edit mode and shown in
                    // read-only mode. Export shows in every mode, and all the rest show only in
                    // edit mode.
                    sbED.Append("<ActionControlList ActionBarType='SectionButtonBar'>\t \r\n                                        <ActionControl Alignment='left' Tooltip='Delete' DisplayTextID='Delete_Shared' TooltipID='Delete_Shared' UIType='ALSmallButton' Name='DeleteSeriesRecord' Order='0' CausesValidation='False' EventArgument='' Visible='true' IsDefault='true' ShowInEditMode='True' ShowInROMode='False'  ShowInFormROMode='False'>\r\n                                            <DisplayText>Delete</DisplayText>\r\n                                        </ActionControl>               \r\n                                        <ActionControl Alignment='left' UIType='Separator' DisplayTextID='Separator_Shared' Name='BUTTON_SEPARATOR' Order='1' CausesValidation='False' Visible='true' ShowInEditMode='True' ShowInROMode='False'  ShowInFormROMode='False'>\t\t                                    \r\n                                            <DisplayText>Separator</DisplayText>\r\n                                        </ActionControl>                          \r\n                                        <ActionControl Alignment='left' Tooltip='ALButton' UIType='Listbox' Name='NumberOfSeriesRows' Order='2' CausesValidation='False' Visible='true' IsDefault='true' ShowInEditMode='True' ShowInROMode='False'  ShowInFormROMode='False'>\t                                        \r\n                                            <Item Text='1' Value='1' Selected='True'/>\r\n                                            <Item Text='2' Value='2' Selected='False'/>\r\n                                            <Item Text='3' Value='3' Selected='False'/>\r\n                                            <Item Text='4' Value='4' Selected='False'/>\r\n                                            <Item Text='5' Value='5' Selected='False'/>\r\n                                            <Item Text='10' Value='10' Selected='False'/>\r\n                                            <Item Text='20' Value='20' Selected='False'/>\r\n                                        </ActionControl>                                  \r\n                                        <ActionControl Alignment='left' Tooltip='Add' DisplayTextID='Add_Shared' TooltipID='Add_Shared' UIType='ALSmallButton' Name='AddSeriesRecord' Order='3' CausesValidation='False' Visible='true' IsDefault='true' ShowInEditMode='True' ShowInROMode='False'  ShowInFormROMode='False'>\t\t                                    \r\n                                            <DisplayText>Add</DisplayText>\r\n                                        </ActionControl>                                        \r\n                                        <ActionControl Alignment='left' DisplayTextID='Separator_Shared' UIType='Separator' Name='BUTTON_SEPARATOR' Order='4' CausesValidation='False' Visible='true' ShowInEditMode='True' ShowInROMode='False'  ShowInFormROMode='False'>\r\n                                            <DisplayText>Separator</DisplayText>\r\n                                        </ActionControl>                                                                       \r\n                                        <ActionControl Alignment='left' Tooltip='Copy' DisplayTextID='Copy_Shared' TooltipID='Copy_Shared' UIType='ALSmallButton' Name='CopySeriesRecord' Order='5' CausesValidation='False' Visible='true' IsDefault='true' ShowInEditMode='True' ShowInROMode='False'  ShowInFormROMode='False'>\t\t                                    \r\n                                            <DisplayText>Copy</DisplayText>\r\n                                        </ActionControl>\r\n                                        <ActionControl Alignment='left' DisplayTextID='Separator_Shared' UIType='Separator' Name='BUTTON_SEPARATOR' Order='6' CausesValidation='False' Visible='true' ShowInEditMode='True' ShowInROMode='False'  ShowInFormROMode='False'>\t\t                                    \r\n                                            <DisplayText>Separator</DisplayText>\r\n                                        </ActionControl>                                                                       \r\n                                        <ActionControl Alignment='left' Tooltip='Import' DisplayTextID='ImportBtn_Shared' TooltipID='ImportBtn_Shared' UIType='ALSmallButton' Name='ImportSeriesRecord' Order='7' CausesValidation='False' Visible='true' IsDefault='true' ShowInEditMode='True' ShowInROMode='False'  ShowInFormROMode='False'>\t\t                                   \r\n                                            <DisplayText>Import</DisplayText>\r\n                                        </ActionControl>\r\n                                        <ActionControl Alignment='left' Tooltip='Edit' DisplayTextID='Edit_Shared' TooltipID='Edit_Shared' UIType='ALSmallButton' Name='EditSeriesRecord' Order='8' CausesValidation='False' Visible='true' IsDefault='true' ShowInEditMode='False' ShowInROMode='True'  ShowInFormROMode='False'>\t\t                                    \r\n                                            <DisplayText>Edit</DisplayText>\r\n                                        </ActionControl>\r\n                                        <ActionControl Alignment='left' Tooltip='Export' DisplayTextID='ExportBtn_Shared' TooltipID='ExportBtn_Shared' UIType='ALSmallButton' Name='ExportSeriesRecord' Order='9' CausesValidation='False' Visible='true' IsDefault='true' ShowInEditMode='True' ShowInROMode='True'  ShowInFormROMode='True'>\t\t                                    \r\n                                            <DisplayText>Export</DisplayText>\r\n                                        </ActionControl>\r\n                                    </ActionControlList>");
                }
                sbED.Append("</Configuration>");

                return sbED.ToString();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown to the caller, so a partly built configuration is never
                // returned.
                throw ex;
            }
        }

        /// <summary>
        /// Builds an Excel workbook whose first row holds one header per field except the primary
        /// key, and saves it over any earlier template. The path is built from the tenant,
        /// solution, form name and object type. Excel is driven through COM interop, so Excel must
        /// be installed where this code runs.
        /// </summary>
        public void PrepareExcelImportTemplate(string ObjectTypeName, string PrimaryKey, ref XPathNavigator xpTypeInfoNav, string str_stdFormName, string SolutionName)
        {
            string fieldName = null;
            string fieldDisplayText = null;
            int appendColmnCount = 1;
            Microsoft.Office.Interop.Excel.ApplicationClass excelApp = null;
            Microsoft.Office.Interop.Excel.WorkbookClass excelWB = null;
            Microsoft.Office.Interop.Excel.Worksheet excelWS = null;
            Microsoft.Office.Interop.Excel.Range excelRange = null;
            StringBuilder sbFileName = null;
            string importTemplateFilename = null;
            XPathNodeIterator xpTypeInfoIter = null;
            try
            {
                sbFileName = new StringBuilder(16);
                // Example: form Orders and object type Line give
                // Orders_Line_FacetSeries_ImportExcelTemplate.xls in the solution's
                // Configuration\XML\FormBuilder folder. The result of GetInstallationDir and
                // TenantName are joined with no separator between them.
                sbFileName.Append(ALCommon.GetInstallationDir() + TenantName + @"\" + SolutionName + @"\Configuration\XML\FormBuilder\" + str_stdFormName + "_" + ObjectTypeName + "_FacetSeries_ImportExcelTemplate.xls");
                importTemplateFilename = sbFileName.ToString();
                // Unlike the list configuration, every field except the primary key is selected
                // here, whatever its UI type or data type, so the template can have more columns
                // than the grid.
                xpTypeInfoIter = xpTypeInfoNav.Select("FIELDCOLLECTION/FIELD [FIELDNAME/text() != '" + PrimaryKey + "']");
                excelApp = new Microsoft.Office.Interop.Excel.ApplicationClass();
                // The new workbook is based on the tenant's ALOffice2007Template.xls, so that
                // file's sheets and formatting are carried into the template.
                excelWB = excelApp.Workbooks.Add(ALCommon.GetInstallationDir() + TenantName + @"\" + "ALOffice2007Template.xls") as Microsoft.Office.Interop.Excel.WorkbookClass;
                // With every argument omitted, Excel inserts one new sheet before the active
                // sheet. It is renamed to the object type, and Excel throws for a sheet name
                // longer than 31 characters or one holding characters such as / or ?.
                excelWS = excelWB.Sheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing) as Microsoft.Office.Interop.Excel.Worksheet;
                excelWS.Name = ObjectTypeName;
                if (xpTypeInfoIter != null)
                {
                    while (xpTypeInfoIter.MoveNext())
                    {
                        fieldName = xpTypeInfoIter.Current.SelectSingleNode("FIELDNAME").Value;
                        fieldDisplayText = xpTypeInfoIter.Current.SelectSingleNode("DISPLAYNAME").Value;
                        // Headers fill row 1 from column 1 rightwards, in the order the fields
                        // appear in the type information.
                        excelRange = excelWS.Cells[1, appendColmnCount] as Microsoft.Office.Interop.Excel.Range;
                        excelRange.Value2 = fieldDisplayText;
                        // Each header cell carries the technical field name as its cell comment,
                        // next to the display text.
                        excelRange.AddComment(fieldName);
                        appendColmnCount++;
                    }
                }
                // Deleting any existing template first means SaveAs never meets a file of the same
                // name.
                if (File.Exists(importTemplateFilename))
                {
                    File.Delete(importTemplateFilename);
                }
                // xlExcel8 saves in the Excel 97-2003 binary format, which matches the .xls
                // extension in the path.
                excelWB.SaveAs(importTemplateFilename, XlFileFormat.xlExcel8, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                excelApp.Quit();
            }
            catch (Exception ex)
            {
                // Errors from Excel or the file system are rethrown to the caller.
                throw ex;
            }
        }
    }
}

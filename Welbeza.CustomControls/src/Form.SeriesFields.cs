/*
 * Adds members to the Form control that manage its series (list control) fields and the settings
 * tied to each field. Per-field options such as custom action bars, read-only flags and hidden
 * scroll bars are kept as lists in ViewState so they survive postbacks, and private lookups read
 * them back by case-insensitive field name. Public accessors map a field name to its Index through
 * FieldInfo, then reach the matching entry in ListComponentList by reflection to read properties,
 * set them or invoke methods. The edit-records path cuts the form configuration XML down to one
 * field, saves it under the list control's TempFilesPath and returns a window.open script. Other
 * members build the tree page parameter XML, refresh remaining-character labels, store upper-case
 * rule overrides and work out each section's display mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Web;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welbeza.CustomControls;
using System.Web.UI.Design;
using Welbeza.Solutions;
using Welbeza.CustomControls.HelperClasses;

namespace Welbeza.CustomControls
{    
    #region Form Control Code

    public partial class Form : SquareBlankSection
    {
        #region Private Methodss

        /// <summary>
        /// Returns true only when the UI type is BINDER or FILEBINDER in any letter case; a null or
        /// empty type gives false.
        /// </summary>
        private bool IsUiTypeBinderOrFileBinder(string str_UiType)
        {
            if (string.IsNullOrEmpty(str_UiType))
            { 
                return false;
            }
            str_UiType = str_UiType.ToUpper();
            if( str_UiType.CompareTo("BINDER") == 0 || str_UiType.CompareTo("FILEBINDER") == 0)
            {
                return true;
            }
            return false;
        }
        # endregion Private Methodss

        #region Series Action Bar Implementation
        // When Actions are Specified for Series (Redirect Action), with control specific buttons available in the 
        // Series UI, then custom ActionBar needs to be created to control this without breaking UnDo Funtionality.
        // Partner should use this method to specify a custom Action Bar for Facet Series.
        public void AddSeriesActionBar(string FieldName, string ActionBarXML)
        {
            // Entries are appended with no duplicate check, so adding the same field twice keeps
            // both, and the lookups below return the first match.
            List<SeriesCustomActionBar> lst_SeriesActionBarClass = null;
            
            // A null or empty field name is ignored and nothing is stored.
            if(!string.IsNullOrEmpty(FieldName))
            {
                if(this.ViewState["SeriesActionBarXMLInfo"] != null)
                {
                    lst_SeriesActionBarClass = (List<SeriesCustomActionBar>)this.ViewState["SeriesActionBarXMLInfo"];
                }
                else
                {
                    lst_SeriesActionBarClass = new List<SeriesCustomActionBar>();
                }
                lst_SeriesActionBarClass.Add(new SeriesCustomActionBar(FieldName, ActionBarXML));
                // Writing the list back stores a newly created list in ViewState so it persists
                // across postbacks.
                this.ViewState["SeriesActionBarXMLInfo"] = lst_SeriesActionBarClass;
            }
        }

        /// <summary>
        /// Case-insensitive check for whether AddSeriesActionBar registered an action bar for this
        /// field; returns false for an empty name or when nothing was ever added.
        /// </summary>
        private bool IsSeriesActionBarXMLExist(String FieldName)
        {
            List<SeriesCustomActionBar> lst_SeriesActionBarClass = null;

            lst_SeriesActionBarClass = (List<SeriesCustomActionBar>)this.ViewState["SeriesActionBarXMLInfo"];

            if(!string.IsNullOrEmpty(FieldName) && lst_SeriesActionBarClass != null)
            {
                for (int i = 0; i < lst_SeriesActionBarClass.Count; i++)
                {
                    if (string.Compare(lst_SeriesActionBarClass[i].FieldName, FieldName, true) == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Returns the ActionBarXML of the first entry whose field name matches case-insensitively,
        /// or null when none matches; the stored XML itself may also be null or empty.
        /// </summary>
        private string GetSeriesActionBarXML(String FieldName)
        {
            List<SeriesCustomActionBar> lst_SeriesActionBarClass = null;

            lst_SeriesActionBarClass = (List<SeriesCustomActionBar>)this.ViewState["SeriesActionBarXMLInfo"];

            if(!string.IsNullOrEmpty(FieldName) && lst_SeriesActionBarClass != null)
            {
                for (int i = 0; i < lst_SeriesActionBarClass.Count; i++)
                {
                    if(string.Compare(lst_SeriesActionBarClass[i].FieldName, FieldName, true) == 0)
                    {
                        return lst_SeriesActionBarClass[i].ActionBarXML;
                    }
                }
            }

            return null;
        }
        #endregion Series Action Bar Implementation

        #region Series Field Read Only Feature

        /// <summary>
        /// Adds the field name to the ViewState list that IsReadOnlySeries consults; names are not
        /// deduplicated, so marking a field twice adds two entries.
        /// </summary>
        public void MarkSeriesFieldAsReadOnly(string SeriesFieldName)
        {
            List<string> lst_ReadonlySeriesFields = null;

            if(!string.IsNullOrEmpty(SeriesFieldName))
            {
                if(this.ViewState["ReadonlySeriesList"] != null)
                {
                    lst_ReadonlySeriesFields = (List<string>)this.ViewState["ReadonlySeriesList"];
                }
                else
                {
                    lst_ReadonlySeriesFields = new List<string>();
                }
                lst_ReadonlySeriesFields.Add(SeriesFieldName);
                this.ViewState["ReadonlySeriesList"] = lst_ReadonlySeriesFields;
            }
        }

        /// <summary>
        /// List.Remove deletes only the first entry that is equal with a case-sensitive comparison,
        /// so with duplicate entries one call removes one of them.
        /// </summary>
        public void RemoveSeriesFieldAsReadOnly(string SeriesFieldName)
        {
            List<string> lst_ReadonlySeriesFields = null;

            if (!string.IsNullOrEmpty(SeriesFieldName) && this.ViewState["ReadonlySeriesList"] != null)
            {
                lst_ReadonlySeriesFields = (List<string>)this.ViewState["ReadonlySeriesList"];
                lst_ReadonlySeriesFields.Remove(SeriesFieldName);
                this.ViewState["ReadonlySeriesList"] = lst_ReadonlySeriesFields;
            }
        }

        #endregion Series Field Read Only Feature

        #region Dynamic Export/Import of Records

        /// <summary>
        /// Scans the list controls in index order and returns the first non-empty ExportJSUrl read
        /// by reflection, or null when no control supplies one.
        /// </summary>
        public string GetSeriesExportUrl()
        {
            string URL = null;
            if (ListComponentList != null && ListComponentList.Count > 0)
            {
                for (int i = 0; i < ListComponentList.Count; i++)
                {
                    if (ListComponentList[i] != null)
                    {
                        // GetProperty looks up a public ExportJSUrl on the control's runtime type,
                        // so each non-null list control is expected to expose that property.
                        URL = (string)ListComponentList[i].GetType().GetProperty("ExportJSUrl").GetValue(ListComponentList[i], null);
                        if (!string.IsNullOrEmpty(URL))
                        {
                            return URL;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan as GetSeriesExportUrl, but it reads ImportJSUrl and returns the first
        /// non-empty value.
        /// </summary>
        public string GetSeriesImportUrl()
        {
            string URL = null;
            if (ListComponentList != null && ListComponentList.Count > 0)
            {
                for (int i = 0; i < ListComponentList.Count; i++)
                {
                    if (ListComponentList[i] != null)
                    {
                        URL = (string)ListComponentList[i].GetType().GetProperty("ImportJSUrl").GetValue(ListComponentList[i], null);
                        if (!string.IsNullOrEmpty(URL))
                        {
                            return URL;
                        }
                    }
                }
            }
            return null;
        }
        #endregion Dynamic Export/Import of Records

        #region Dynamic Editing of Series Records

        /// <summary>
        /// Finds the first list control with a non-empty EditRecordsJSUrl. It then finds the field
        /// whose UI type is listcontrol and whose Index equals that control's position, and passes
        /// both to PrepareEditRecordsUrl. For example, if control 2 is the first with a URL and a
        /// listcontrol field named Items has Index 2, the call becomes PrepareEditRecordsUrl(2,
        /// "Items", url).
        /// </summary>
        public string GetSeriesEditRecordsUrl()
        {
            string URL = null;
            string FieldName = null;

            if (ListComponentList != null && ListComponentList.Count > 0)
            {
                for (int i = 0; i < ListComponentList.Count; i++)
                {
                    if (ListComponentList[i] != null)
                    {
                        URL = (string)ListComponentList[i].GetType().GetProperty("EditRecordsJSUrl").GetValue(ListComponentList[i], null);
                        if (!string.IsNullOrEmpty(URL))
                        {
                            // If no listcontrol field has this index, FieldName stays null and
                            // PrepareEditRecordsUrl receives null.
                            for (int j = 0; j < FieldInfo.Count; j++)
                            {
                                if (string.Compare(FieldInfo[j].UIType, "listcontrol", true) == 0 && FieldInfo[j].Index == i)
                                {
                                    FieldName = FieldInfo[j].FieldName;
                                    break;
                                }
                            }
                            return PrepareEditRecordsUrl(i, FieldName, URL);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Overload for a known field. It maps the name to its Index with an exact, case-sensitive
        /// match, and when no name matches, selectedIndex stays 0 and the first list control is
        /// used.
        /// </summary>
        public string GetSeriesEditRecordsUrl(string FieldName)
        {
            int i = 0;
            int selectedIndex = 0;
            string URL = null;

            if (FieldInfo == null)
            {
                return null;
            }

            for (; i < FieldInfo.Count; i++)
            {
                if (FieldInfo[i].FieldName == FieldName)
                {
                    selectedIndex = FieldInfo[i].Index;
                    break;
                }
            }
            if (ListComponentList != null && ListComponentList[selectedIndex] != null)
            {
                URL = (string)ListComponentList[selectedIndex].GetType().GetProperty("EditRecordsJSUrl").GetValue(ListComponentList[selectedIndex], null);
            }
            // Returns null when the control has no edit URL.
            if (!string.IsNullOrEmpty(URL))
            {
                return PrepareEditRecordsUrl(selectedIndex, FieldName, URL);
            }
            return null;

        }

        /// <summary>
        /// Reads the ActionBarXML property of the list control mapped to the field; this is the
        /// control's own value, separate from the XML registered with AddSeriesActionBar.
        /// </summary>
        public string GetSeriesActionBar(String FieldName)
        {
            int i = 0;
            int selectedIndex = 0;

            if (FieldInfo == null)
            {
                return null;
            }

            for (; i < FieldInfo.Count; i++)
            {
                if (FieldInfo[i].FieldName == FieldName)
                {
                    selectedIndex = FieldInfo[i].Index;
                    break;
                }
            }
            if (ListComponentList != null && ListComponentList.Count > 0 && ListComponentList[selectedIndex] != null)
            {
                return (string)ListComponentList[selectedIndex].GetType().GetProperty("ActionBarXML").GetValue(ListComponentList[selectedIndex], null);
            }
            return null;
        }

        /// <summary>
        /// Reads any public property named PropertyName on the field's list control by reflection
        /// and returns it as object; an unmatched field name falls back to index 0 as in the
        /// methods above.
        /// </summary>
        public object GetFieldListControlProperty(string FieldName, string PropertyName)
        {
            int i = 0;
            int selectedIndex = 0;

            if (FieldInfo == null)
            {
                return null;
            }

            for (; i < FieldInfo.Count; i++)
            {
                if (FieldInfo[i].FieldName == FieldName)
                {
                    selectedIndex = FieldInfo[i].Index;
                    break;
                }
            }
            if (ListComponentList != null && ListComponentList.Count > 0 && ListComponentList[selectedIndex] != null)
            {
                return ListComponentList[selectedIndex].GetType().GetProperty(PropertyName).GetValue(ListComponentList[selectedIndex], null);
            }
            return null;
        }

        /// <summary>
        /// Calls a method by name on the field's list control through Type.InvokeMember with
        /// InvokeMethod binding; Params supplies the arguments and the method's return value is
        /// passed back, which is null for a void method.
        /// </summary>
        public object InvokeFieldListControlMethod(string FieldName, string MethodName, Object[] Params)
        {
            int i = 0;
            int selectedIndex = 0;

            if (FieldInfo == null)
            {
                return null;
            }

            for (; i < FieldInfo.Count; i++)
            {
                if (FieldInfo[i].FieldName == FieldName)
                {
                    selectedIndex = FieldInfo[i].Index;
                    break;
                }
            }
            if (ListComponentList != null && ListComponentList.Count > 0 && ListComponentList[selectedIndex] != null)
            {
                object objResult;
                objResult = ListComponentList[selectedIndex].GetType().InvokeMember(MethodName, System.Reflection.BindingFlags.InvokeMethod, null, ListComponentList[selectedIndex], Params);
                return objResult;
            }
            return null;
        }


        # endregion Dynamic Editing of Series Records
        # region Private Members and methods

        /// <summary>
        /// Case-insensitive membership test against the list built by MarkSeriesFieldAsReadOnly;
        /// returns false for an empty name or when the list was never created.
        /// </summary>
        private bool IsReadOnlySeries(String FieldName)
        {
            List<string> lst_ReadonlySeriesFields = null;

            lst_ReadonlySeriesFields = (List<string>)this.ViewState["ReadonlySeriesList"];

            if (!string.IsNullOrEmpty(FieldName) && (lst_ReadonlySeriesFields != null))
            {
                for (int i = 0; i < lst_ReadonlySeriesFields.Count; i++)
                {
                    if (string.Compare(lst_ReadonlySeriesFields[i], FieldName, true) == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion Private Members and methods

        #region Create MultiSelect Parameter XML to open Tree
        /// <summary>
        /// Builds the PAGEPARAMETERS XML for the tree selection page, writes it to the field's
        /// ParamXmlPath and returns that path. It does this only when NamedHierarchyURL is empty or
        /// points at the common Tree.aspx page, with either slash style. For any other URL, or when
        /// ParamXmlPath is empty, it returns null and writes nothing.
        /// </summary>
        private string CreateMultiSelectParameterXml(System.Xml.XPath.XPathNavigator xpNav_Field, string HTMLContainer, string Hiddenip, string RemovePanelID, string CheckBoxListID, System.Xml.XPath.XPathNavigator xpNav_ConfigField)
        {
            StringBuilder sb_ParamXml = null;
            string FilePath = null;
            string TreeURL = null;
            string MaxSelectionCount = null;
            string MaxSelectionErrorMsg = null;
            XPathNavigator xpNav_CondValues = null;

            TreeURL = xpNav_Field.GetAttribute("NamedHierarchyURL", "");
            if (string.IsNullOrEmpty(TreeURL) || TreeURL.ToUpper().Contains("COMMON\\ASPX\\TREE.ASPX") || TreeURL.ToUpper().Contains("COMMON/ASPX/TREE.ASPX"))
            {
                sb_ParamXml = new StringBuilder();
                sb_ParamXml.Append("<PAGEPARAMETERS>");
                sb_ParamXml.Append("<SelectionMode>" + xpNav_Field.GetAttribute("SELECTIONMODE", "") + "</SelectionMode>");
                sb_ParamXml.Append("<ObjectType>" + xpNav_Field.GetAttribute("ObjectType", "") + "</ObjectType>");
                sb_ParamXml.Append("<NamedHierarchyID>" + xpNav_Field.GetAttribute("NAMEDHIERARCHYID", "") + "</NamedHierarchyID>");
                sb_ParamXml.Append("<ObjectName>" + xpNav_Field.GetAttribute("ObjectName", "") + "</ObjectName>");
                sb_ParamXml.Append("<FieldName>" + xpNav_Field.GetAttribute("FieldName", "") + "</FieldName>");
                sb_ParamXml.Append("<SelectedValueDisplayLayout>" + xpNav_Field.GetAttribute("SelectedValueDisplayLayout", "") + "</SelectedValueDisplayLayout>");
                sb_ParamXml.Append("<ShowDataonDemand>" + xpNav_Field.GetAttribute("ShowDataonDemand", "") + "</ShowDataonDemand>");
                sb_ParamXml.Append("<ShowSelectedValuePath>" + xpNav_Field.GetAttribute("ShowSelectedValuePath", "") + "</ShowSelectedValuePath>");
                sb_ParamXml.Append("<ApplySort>" + xpNav_Field.GetAttribute("ApplySort", "") + "</ApplySort>");
                sb_ParamXml.Append("<SortOrder>" + xpNav_Field.GetAttribute("SortOrder", "") + "</SortOrder>");
                sb_ParamXml.Append("<MainTitle>" + xpNav_Field.GetAttribute("MainTitle", "") + "</MainTitle>");
                sb_ParamXml.Append("<SelectedValueListXML>" + xpNav_Field.GetAttribute("SelectedValueListXML", "") + "</SelectedValueListXML>");
                sb_ParamXml.Append("<TreeXML>" + xpNav_Field.GetAttribute("NamedHierarchyXML", "") + "</TreeXML>");
                
                // CustomTreeXML is written only when present, while the other elements are always
                // written, even when empty.
                if (!string.IsNullOrEmpty(xpNav_Field.GetAttribute("CustomTreeXML", "")))
                {
                    sb_ParamXml.Append("<CustomTreeXML>" + xpNav_Field.GetAttribute("CustomTreeXML", "") + "</CustomTreeXML>");
                }
                
                
                sb_ParamXml.Append("<ThemeName>" + xpNav_Field.GetAttribute("ThemeName", "") + "</ThemeName>");
                sb_ParamXml.Append("<HTMLContainer>" + HTMLContainer + "</HTMLContainer>");
                sb_ParamXml.Append("<Hiddenip>" + Hiddenip + "</Hiddenip>");
                sb_ParamXml.Append("<RemovePanelID>" + RemovePanelID + "</RemovePanelID>");
                sb_ParamXml.Append("<DisplayBorder>TRUE</DisplayBorder>");
                sb_ParamXml.Append("<CheckBoxListID>" + CheckBoxListID + "</CheckBoxListID>");
                sb_ParamXml.Append("<WebServiceConfigId>" + xpNav_Field.GetAttribute("WEBSERVICECONFIGID", "") + "</WebServiceConfigId>");

                // Get MaxSelectionCount
                if (xpNav_ConfigField.SelectSingleNode("NHValidators/CONDITIONALVALUE/CONDITION") == null)
                {
                    // With no conditional limit, the field's own MaxSelectionCount wins and the
                    // configuration field's value is the fallback.
                    MaxSelectionCount = xpNav_Field.GetAttribute("MaxSelectionCount", "");
                    if (string.IsNullOrEmpty(MaxSelectionCount))
                    {
                        MaxSelectionCount = xpNav_ConfigField.GetAttribute("MaxSelectionCount", "");
                    }
                }
                else
                {
                    // With a CONDITION node, GetMaxSelectionValueForNH decides first, and the same
                    // field-then-config fallback applies only when it yields nothing. For example,
                    // condition empty, field attribute empty and config 5 gives 5.
                    xpNav_CondValues = xpNav_ConfigField.SelectSingleNode("NHValidators/CONDITIONALVALUE/CONDITION");
                    MaxSelectionCount = GetMaxSelectionValueForNH(xpNav_CondValues);
                    if (string.IsNullOrEmpty(MaxSelectionCount))
                    {
                        MaxSelectionCount = xpNav_Field.GetAttribute("MaxSelectionCount", "");
                        if (string.IsNullOrEmpty(MaxSelectionCount))
                        {
                            MaxSelectionCount = xpNav_ConfigField.GetAttribute("MaxSelectionCount", "");
                        }
                    }
                }

                // The MaxSelectionCount element is left out entirely when no source supplies a
                // count.
                if (!string.IsNullOrEmpty(MaxSelectionCount))
                {
                    sb_ParamXml.Append("<MaxSelectionCount>" + MaxSelectionCount + "</MaxSelectionCount>");
                }

                // Get MaxSelection Error Message
                MaxSelectionErrorMsg = xpNav_Field.GetAttribute("MaxSelectionErrorMsg", "");
                // The error message uses the same precedence: the field attribute first, then the
                // configuration field.
                if (string.IsNullOrEmpty(MaxSelectionErrorMsg))
                {
                    MaxSelectionErrorMsg = xpNav_ConfigField.GetAttribute("MaxSelectionErrorMsg", "");
                }

                if (!string.IsNullOrEmpty(MaxSelectionErrorMsg))
                {
                    sb_ParamXml.Append("<MaxSelectionErrorMsg>" + MaxSelectionErrorMsg + "</MaxSelectionErrorMsg>");
                }
                // Append Remove From Selected Tree Xml
                if (xpNav_ConfigField.SelectSingleNode("RemoveFromNH") != null)
                {
                    // RemoveFromNH is copied whole, with its own tags, through OuterXml.
                    sb_ParamXml.Append(xpNav_ConfigField.SelectSingleNode("RemoveFromNH").OuterXml);
                }

                sb_ParamXml.Append("</PAGEPARAMETERS>");

                FilePath = xpNav_Field.GetAttribute("ParamXmlPath", "");
                if (!string.IsNullOrEmpty(FilePath))
                {
                    // WriteAllText creates the file or overwrites an existing one at ParamXmlPath.
                    System.IO.File.WriteAllText(FilePath, sb_ParamXml.ToString());
                    return FilePath;
                }
                return null;
            }
            return null;
        }
        #endregion Create MultiSelect Parameter XML to open Tree

        #region Dynamic Series Scoll bar
        /// <summary>
        /// Records a series field whose scroll bars should be hidden;
        /// IsRequireToHideSeriesScrollBars reads the same ViewState list case-insensitively, and
        /// duplicate names are kept.
        /// </summary>
        public void HideSeriesFieldScrollBars(string SeriesFieldName)
        {
            List<string> lst_HideSeriesScrollBars = null;

            if (!string.IsNullOrEmpty(SeriesFieldName))
            {
                if (this.ViewState["HideSeriesScrollBars"] != null)
                {
                    lst_HideSeriesScrollBars = (List<string>)this.ViewState["HideSeriesScrollBars"];
                }
                else
                {
                    lst_HideSeriesScrollBars = new List<string>();
                }
                lst_HideSeriesScrollBars.Add(SeriesFieldName);
                this.ViewState["HideSeriesScrollBars"] = lst_HideSeriesScrollBars;
            }
        }

        /// <summary>
        /// Returns true when the field name matches any entry in the hidden-scroll-bar list,
        /// ignoring case; returns false for an empty name or when no list exists.
        /// </summary>
        private bool IsRequireToHideSeriesScrollBars(String FieldName)
        {
            List<string> lst_HideSeriesScrollBars = null;

            lst_HideSeriesScrollBars = (List<string>)this.ViewState["HideSeriesScrollBars"];

            if (!string.IsNullOrEmpty(FieldName) && (lst_HideSeriesScrollBars != null))
            {
                for (int i = 0; i < lst_HideSeriesScrollBars.Count; i++)
                {
                    if (string.Compare(lst_HideSeriesScrollBars[i], FieldName, true) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion Dynamic Series Scoll bar

        #region Dynamically Selected Records for Series

        /// <summary>
        /// Returns the SelectedRecordIDs property of the field's list control, or null for an empty
        /// name or a missing FieldInfo; an unmatched name falls back to index 0.
        /// </summary>
        public string GetSelectedRecordIDs(string FieldName)
        {
            int i = 0;
            int selectedIndex = 0;
            if (FieldInfo != null && !string.IsNullOrEmpty(FieldName))
            {
                for (; i < FieldInfo.Count; i++)
                {
                    if (FieldInfo[i].FieldName == FieldName)
                    {
                        selectedIndex = FieldInfo[i].Index;
                        break;
                    }
                }
                if (ListComponentList != null && ListComponentList.Count > 0 && ListComponentList[selectedIndex] != null)
                {
                    return (string)ListComponentList[selectedIndex].GetType().GetProperty("SelectedRecordIDs").GetValue(ListComponentList[selectedIndex], null);
                }
            }
            return null;
        }

        /// <summary>
        /// Stores the record list in HT_SelectedIDs and applies it to the field's list control.
        /// Only the first value stored for each field name is kept: a later call with a different
        /// RecordList leaves the table unchanged and re-applies the earlier value.
        /// </summary>
        public void SetSelectedRecordIDs(string FieldName, string RecordList)
        {
            int i = 0;
            int selectedIndex = 0;

            if (!string.IsNullOrEmpty(FieldName))
            {
                if (HT_SelectedIDs == null)
                {
                    HT_SelectedIDs = new Hashtable();
                }
                if (!HT_SelectedIDs.ContainsKey(FieldName))
                {
                    HT_SelectedIDs.Add(FieldName, RecordList);
                }

                if (FieldInfo != null)
                {
                    for (; i < FieldInfo.Count; i++)
                    {
                        if (FieldInfo[i].FieldName == FieldName)
                        {
                            selectedIndex = FieldInfo[i].Index;
                            break;
                        }
                    }
                    if (ListComponentList != null && ListComponentList.Count > 0 && ListComponentList[selectedIndex] != null)
                    {
                        // The value applied comes from the table, not from RecordList, so it is
                        // the first value recorded for this field.
                        ListComponentList[selectedIndex].GetType().GetProperty("SelectedRecordIDs").SetValue(ListComponentList[selectedIndex], HT_SelectedIDs[FieldName], null);
                    }
                }
            }
        }
        
        /// <summary>
        /// Records a section ID for each field name in HT_Series_SectionID; as in
        /// SetSelectedRecordIDs, the first value for a name is kept and later ones are ignored.
        /// </summary>
        public void SetSectionIDForSeries(String FieldName, String SectionID)
        {
            if (!string.IsNullOrEmpty(FieldName))
            {
                if (HT_Series_SectionID == null)
                {
                    HT_Series_SectionID = new Hashtable();
                }
                if (!HT_Series_SectionID.ContainsKey(FieldName))
                {
                    HT_Series_SectionID.Add(FieldName, SectionID);
                }
            }
        }
        #endregion Dynamically Selected Records for Series

        #region Reset Feature for Series (to Support Modify Facets)

        /// <summary>
        /// When list controls already exist, each one's Reset method is invoked at once by
        /// reflection; otherwise only the ResetAllFacetSries flag is set.
        /// </summary>
        public void ResetFacetSeriesFields()
        {
            if(ListComponentList != null && ListComponentList.Count > 0)
            {
                for (int i = 0; i < ListComponentList.Count; i++)
                {
                    ListComponentList[i].GetType().InvokeMember("Reset", System.Reflection.BindingFlags.InvokeMethod, null, ListComponentList[i], null);
                }
            }
            else
            {
                ResetAllFacetSries = true;
            }
        }

        # endregion Reset Feature for Series (to Support Modify Facets)

        #region Edit Feature for Series Field
        /// <summary>
        /// Builds a cut-down copy of the form configuration that holds only the target field, saves
        /// it and returns a window.open call for the edit URL. Sections without the field are
        /// removed. In the section that has it, every other field and every emptied column is
        /// dropped, and the field, its column and the section are set to order 1, a one-column
        /// layout and unconditional display.
        /// </summary>
        private String PrepareEditRecordsUrl(int FieldIndex, string FieldName, string EditUrl)
        {
            string FormXMLDefn = null;
            XmlDocument xDoc = new XmlDocument();
            string NewConfigXmlPath = null;
            XmlNode FormNode = null;
            XmlNodeList SectionNodes;
            XmlNodeList FieldNodes;
            XmlNode Field_Node;
            XmlNodeList SubFieldNodes;
            string NewFormName = null;
            int i, j;
            string ReturnString = null;
            string EditFieldName = null;


            if (ConfigurationXMLType == InputType.XMLPath)
            {
                // A path configuration may contain the $ALTENANTNAME$ folder token, which is
                // replaced by the current TenantName before loading.
                xDoc.Load(ConfigurationXML.Replace(@"\$ALTENANTNAME$\", @"\" + TenantName + @"\"));
            }
            else
            {
                xDoc.LoadXml(ConfigurationXML);
            }

            PopulateFORM_OM_XML(out FormXMLDefn);

            // Replace the Attributes in Form Node
            FormNode = xDoc.SelectSingleNode("Form");

            // The copy is named after the original form with an _Edit suffix; for example, Orders
            // becomes Orders_Edit.
            NewFormName = ((XmlElement)FormNode).GetAttribute("Name") + "_Edit";

            // Select All Sections
            SectionNodes = FormNode.SelectNodes("Section");
            // The sections are copied into a list first because the loop removes section nodes
            // from the form while it iterates.
            foreach (XmlNode SecNodes in SectionNodes.Cast<XmlNode>().ToList())
            {
                Field_Node = SecNodes.SelectSingleNode("Column/Field [@Name='"+FieldName+"']");
                if (Field_Node != null)
                {
                    FieldNodes = SecNodes.SelectNodes("Column/Field [@Name != '"+FieldName+"']");
                    for (i = 0; i < FieldNodes.Count; i++)
                    {
                        // Each other field is removed from its own parent column, which can leave
                        // that column with no children.
                        FieldNodes[i].ParentNode.RemoveChild(FieldNodes[i]);
                    }
                    ((XmlElement)Field_Node).SetAttribute("Order", "1");
                    ((XmlElement)Field_Node).SetAttribute("InBuiltActionMode", "Editable");
                    ((XmlElement)Field_Node).SetAttribute("EnableExcelTemplateLink", "false");
                    ((XmlElement)Field_Node).SetAttribute("IsConditionalDisplay", "NO");
                    ((XmlElement)Field_Node).SetAttribute("IsRuleBasedDisplay", "NO");

                    EditFieldName = ((XmlElement)Field_Node).GetAttribute("Name");

                    SubFieldNodes = SecNodes.SelectNodes("Column");
                    // Update Column Positions
                    for (j = 0; j < SubFieldNodes.Count; j++)
                    {
                        // Columns left empty by the removal are deleted, and the column still
                        // holding the field is renumbered to order 1.
                        if (!SubFieldNodes[j].HasChildNodes)
                        {
                            SecNodes.RemoveChild(SubFieldNodes[j]);
                        }
                        else
                        {
                            ((XmlElement)(SubFieldNodes[j])).SetAttribute("Order", "1");
                        }
                    }

                    // Update Section to have proper values
                    ((XmlElement)(SecNodes)).SetAttribute("ColumnLayout", "1");
                    ((XmlElement)(SecNodes)).SetAttribute("Order", "1");
                    ((XmlElement)(SecNodes)).SetAttribute("IsConditionalDisplay", "NO");
                    ((XmlElement)(SecNodes)).SetAttribute("IsRuleBasedDisplay", "NO");
                }
                else
                {
                    // A section that does not contain the field is dropped from the form
                    // altogether.
                    FormNode.RemoveChild(SecNodes);
                }
            }
            ((XmlElement)FormNode).SetAttribute("Name", NewFormName);


            // Save the File
            NewConfigXmlPath = (string)ListComponentList[FieldIndex].GetType().GetProperty("TempFilesPath").GetValue(ListComponentList[FieldIndex], null) + NewFormName + "_" + (FieldName ?? string.Empty).Replace(' ', '_') + "_FormConfiguration.xml";
            // The file name is TempFilesPath, then the new form name, an underscore, the field
            // name with spaces turned to underscores, and _FormConfiguration.xml. For example,
            // form Orders and field Line Items give Orders_Edit_Line_Items_FormConfiguration.xml.
            xDoc.Save(NewConfigXmlPath);

            // Append the required Parameters
            EditUrl += "&EditFormConfigPath=" + NewConfigXmlPath + "&EditFormName=" + NewFormName + "&EditFieldName=" + EditFieldName;
            

            // Mask it
            ALSolutionCommon objALSolutionCommon = new ALSolutionCommon();
            // The parameters are appended before encoding, so the whole URL, including the config
            // path, passes through EncodeURLForResponseRedirects.
            EditUrl = objALSolutionCommon.EncodeURLForResponseRedirects(EditUrl);
            
            // Put this into a Javascript window.open()
            ReturnString = "window.open('" + EditUrl + "');";
            // The caller receives script text, not a URL: the encoded address wrapped in
            // window.open.
            return ReturnString;
        }

        #endregion Edit Feature for Series Field

        #region Support for MaxCount Labels

        /// <summary>
        /// Refreshes each max-count label with how many characters remain in its edit box or text
        /// area; labels are paired with MaxCountInfoCls entries by position. Each CRLF pair counts
        /// as one character. For example, MaxLength 10 and the text "ab\r\ncd" have length 6 and
        /// split into 2 lines, so the count is 6 - 1 = 5 and the label shows 5 remaining.
        /// </summary>
        private void SetMaxCountLabels()
        {
            int MaxLength = 0;
            int TotalLength = 0;
            int NewLineSplitCount = 0;
            string FieldText = null;
            int NoOfLinesSplitted = 0;
            StringDictionary sd_ReplacementTokens;

            for (int i = 0; i < MaxCountInfoCls.Count; i++ )
            {
                NewLineSplitCount = 0;
                TotalLength = 0;
                MaxLength = 0;
                FieldText = "";
                NoOfLinesSplitted = 0;
                MaxLength = MaxCountInfoCls[i].MaxLength;

                // Any other UI type leaves FieldText empty, so the label shows the full MaxLength.
                switch (MaxCountInfoCls[i].UIType.ToUpper())
                {
                    case "EDITBOX":
                        FieldText = EditBoxList[MaxCountInfoCls[i].ControlIndex].Text;
                        break;

                    case "TEXTAREA":
                        FieldText = TextAreaList[MaxCountInfoCls[i].ControlIndex].Text;
                        break;
                }

                if (!string.IsNullOrEmpty(FieldText))
                {
                    TotalLength = FieldText.Length;

                    NoOfLinesSplitted = FieldText.Split(new String[] { "\r\n" }, StringSplitOptions.None).Length;
                    if (NoOfLinesSplitted > 0)
                    {
                        // The number of lines minus one is the number of CRLF separators, each of
                        // which is counted as a single character.
                        NoOfLinesSplitted--;
                    }
                    TotalLength -= NoOfLinesSplitted;
                }

                // The result can go negative when the text is longer than MaxLength.
                NewLineSplitCount = MaxLength - TotalLength;

                sd_ReplacementTokens = null;
                sd_ReplacementTokens = new StringDictionary();
                sd_ReplacementTokens.Add("REMAININGCHARCNT", NewLineSplitCount.ToString());

                // REMAININGCHARCNT is the token substituted into the localized
                // CharactersRemaining_Shared string.
                MaxCountLbl[i].Text = Welbeza.Localization.GetString("ALResource", TenantName, "CharactersRemaining_Shared", sd_ReplacementTokens);
            }
        }
        #endregion Support for MaxCount Labels

        #region Support for Rule Defination Overriding Feature

        /// <summary>
        /// Stores a rule override with both key and value in upper case; a repeat call for the same
        /// type replaces the earlier value by removing it and adding the new one, and an empty type
        /// is ignored.
        /// </summary>
        public void AddRuleDefination(string RuleType, string RuleValue)
        {
            if (!string.IsNullOrEmpty(RuleType))
            {
                if (AccessRule == null)
                {
                    AccessRule = new Hashtable();
                }

                if (!AccessRule.ContainsKey(RuleType.ToUpper()))
                {
                    AccessRule.Add(RuleType.ToUpper(), RuleValue.ToUpper());                    
                }
                else
                {
                    AccessRule.Remove(RuleType.ToUpper());
                    AccessRule.Add(RuleType.ToUpper(), RuleValue.ToUpper());
                }                
            } 
        }

        # endregion Support for Rule Defination Overriding Feature

        # region Populate Section Information

        // This is the Function which creates Section information and Populates the Field info in each Section
        // This function also finds whether the response xml contains any element which needs to have Conditional or Object based enabling/disabling
        // This will modify the global varible which will be used during the constructin and rendering phases
        private void PouplateSectionInfoClass(ref XPathNavigator xpNav_ConfigXml, ref XPathNavigator xpNav_InputXml, ref bool IsCondDisplayPresent)
        {
            // Each section's final mode combines the form DisplayMode from ViewState, a condition
            // result and a rule result. HIDDEN from either source wins, then READONLY from either,
            // then EDIT only when both agree; anything else falls back to the form mode.
            string SectionMode = null;
            string ConditionDefnedMode = null;
            string RuleDefinedMode = null;
            string ActualMode = null;
            string SecOrder = null;

            XPathNavigator xpNav_FormNode = null;
            List<ConditionalFieldInfo> lst_ConditionalFieldInfo = null;

            bool IsRequiredForCondCheck = false;

            XPathNavigator xpNav_FieldList = null;
            string RuleType = null;
            string SectionValueType = null;

            // The form is looked up by FormName at the root first, then under a FormConfiguration
            // wrapper.
            xpNav_FormNode = xpNav_ConfigXml.SelectSingleNode("Form[@Name='" + FormName + "']");
            if (xpNav_FormNode == null)
            {
                xpNav_FormNode = xpNav_ConfigXml.SelectSingleNode("FormConfiguration/Form[@Name='" + FormName + "']");
            }

            xpNav_FieldList = xpNav_InputXml.SelectSingleNode("FieldList");
            // DisplayMode must already be stored in ViewState before this runs.
            SectionMode = this.ViewState["DisplayMode"].ToString();

            // Create an Instance for the Class
            lst_ConditionalSectionInfo = new List<ConditionalSectionInfo>();

            // Iterate through each Section
            System.Xml.XPath.XPathExpression Exp_Sections = XPathExpression.Compile("Section");
            // Sections are visited in numeric Order, so 2 comes before 10, and
            // lst_ConditionalSectionInfo is filled in that order.
            Exp_Sections.AddSort("@Order", XmlSortOrder.Ascending, XmlCaseOrder.None, Welbeza.ALCommon.GetCurrentCulture(), XmlDataType.Number);
            
            foreach (XPathNavigator xpNav_Section in xpNav_FormNode.Select(Exp_Sections))
            {
                IsRequiredForCondCheck = false;

                SecOrder = xpNav_Section.GetAttribute("Order", "");
                SectionValueType = "";

                if (xpNav_Section.GetAttribute("IsConditionalDisplay", "").ToUpper() == "YES" &&
                    xpNav_Section.SelectSingleNode("CONDITIONALDISPLAY/CONDITION") != null)
                {
                    // IsCondDisplayPresent is only set to true here and is never cleared in this
                    // method.
                    IsCondDisplayPresent = true;
                    ValidateCondition(ref ConditionDefnedMode, ref IsRequiredForCondCheck, SectionMode, xpNav_Section, xpNav_FieldList, null);

                    // SectionValueType records which source hid the section: CONDITION here, RULE
                    // below, or empty.
                    if (string.Compare(ConditionDefnedMode, "HIDDEN", true) == 0)
                    {
                        SectionValueType = "CONDITION";
                    }
                }
                else
                {
                    // With no condition, the section simply takes the form mode.
                    IsRequiredForCondCheck = true;
                    ConditionDefnedMode = SectionMode;
                }

                // Rules are evaluated only when the condition has not already hidden the section.
                if (string.Compare(ConditionDefnedMode, "HIDDEN", true) != 0)
                {
                    if (xpNav_Section.GetAttribute("IsRuleBasedDisplay", "").ToUpper() == "YES" &&
                        xpNav_Section.SelectSingleNode("RULEBASEDDISPLAY/RULE") != null)
                    {
                        RuleType = xpNav_Section.SelectSingleNode("RULEBASEDDISPLAY/RULE").GetAttribute("TYPE", "").ToUpper();
                        RuleDefinedMode = GetDisplayMode(ref SectionMode, ref RuleType, xpNav_Section);

                        if (string.Compare(RuleDefinedMode, "HIDDEN", true) == 0)
                        {
                            SectionValueType = "RULE";
                        }
                    }
                    else
                    {
                        RuleDefinedMode = SectionMode;
                    }
                }
                else
                {
                    RuleDefinedMode = SectionMode;
                }

                // For example, condition EDIT with rule READONLY gives READONLY, condition EDIT
                // with rule EDIT gives EDIT, and any pair outside these cases gives SectionMode.
                if (string.Compare(ConditionDefnedMode, "HIDDEN", true) == 0 || string.Compare(RuleDefinedMode, "HIDDEN", true) == 0)
                {
                    ActualMode = "HIDDEN";
                }
                else if (string.Compare(ConditionDefnedMode, "READONLY", true) == 0 || string.Compare(RuleDefinedMode, "READONLY", true) == 0)
                {
                    ActualMode = "READONLY";
                }
                else if ((string.Compare(ConditionDefnedMode, "EDIT", true) == 0 && string.Compare(RuleDefinedMode, "EDIT", true) == 0))
                {
                    ActualMode = "EDIT";
                }                
                else
                {
                    ActualMode = SectionMode;
                }

                // Iterate through the Fields and create required Property collection for each field
                lst_ConditionalFieldInfo = PopulateFieldInfoClass(xpNav_Section, ActualMode, xpNav_FieldList, ref IsCondDisplayPresent);
                // Fields were populated using the section's resolved mode, so a hidden or
                // read-only section passes that mode down to its fields.
                lst_ConditionalSectionInfo.Add(new ConditionalSectionInfo(ActualMode, SectionValueType, SecOrder, lst_ConditionalFieldInfo));
            }

            // ResetDataPopulated is turned on the first time this runs with a non-empty
            // NonResetBinderFieldList, and this method never turns it off.
            if (!ResetDataPopulated && !string.IsNullOrEmpty(NonResetBinderFieldList))
            {
                ResetDataPopulated = true;
            }
        }

        # endregion Populate Section Information
    }
    #endregion Form Control Code
}

/*
 * Reads and writes the XML behind a form: the input XML holds each field's stored value and the
 * configuration XML gives each field's UIType. GetFieldValueFromXML parses both documents once
 * into the cached xpInputdoc and xpConfigdoc. Each comes from ViewState, either as a file path
 * with its tenant placeholder filled in or as inline XML text. The method then uses the field's
 * UIType to choose how the value is pulled out and shaped. The GetBinderValues overloads all lead
 * to one method that reads a binder XML file and collects its FILE elements while working out a
 * CREATE or UPDATE operation. UpdateFilterList and UpdateInputXML load the input XML into an
 * XmlDocument, change it using FieldInfo and AddFieldNode, and write it back to its file or to
 * ViewState.
 */
using System;
using System.IO;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using CKEditor.NET;
using System.Configuration;
using Welbeza;
using Welbeza.Solutions;
using Welbeza.CustomControls.HelperClasses;


namespace Welbeza.CustomControls
{
#region Start Of Form Custom Control

#region Class Form Members

    public partial class Form : SquareBlankSection
    {
    #region GetFieldValueFromXML

        /// <summary>
        /// Returns one field's stored value as a string. It returns null when the field is not in
        /// the configuration, when its UIType is not handled, or when the expected node is missing.
        /// When FilterValue is non-empty, only the Field element whose FilterValue attribute equals
        /// it is matched. That value is embedded as an XPath literal through
        /// ALXmlUtil.GetXpathValueString.
        /// </summary>
        private string GetFieldValueFromXML(string InputFieldName, string FilterValue)
        {
            XPathNavigator xpnavigate;

            // Get the XPath navigator for the Form Configuration xml
            XPathNavigator xpnavigateConfig;
            XPathNavigator xpFieldNode;

            string strFormConfigPath = null;

            string strControlType;

            XPathNavigator DataNode;
            string strReturnValue = null;

            XPathNavigator xpFilterNode;
            XPathNavigator xpLookupNode;

            XmlDocument xdDoc = null;
            XmlNode xnNode = null;
            XmlNodeList xnListNode = null;

            string strFilterValue = null;
            string strParticipantName = null;

            // Parsed only on the first call; later calls reuse the cached document. With
            // InputType.XMLPath, ViewState holds a path whose "\$ALTENANTNAME$\" segment is
            // replaced by the tenant folder, e.g. "...\$ALTENANTNAME$\in.xml" with tenant "T1"
            // becomes "...\T1\in.xml". Otherwise ViewState holds the XML text itself.
            if (xpInputdoc == null)
            {
                if (InputXMLType == InputType.XMLPath)
                {
                    // ViewState["InputXML"] must already be set; calling ToString on a missing
                    // entry throws a NullReferenceException.
                    xpInputdoc = new XPathDocument(ViewState["InputXML"].ToString().Replace(@"\$ALTENANTNAME$\", @"\" + base.TenantName + @"\"));
                }
                else
                {
                    xpInputdoc = new XPathDocument(new StringReader((string)ViewState["InputXML"]));
                }
            }
            xpnavigate = xpInputdoc.CreateNavigator();

            if (xpConfigdoc == null)
            {
                if (ConfigurationXMLType == InputType.XMLPath)
                {
                    // When no configuration path has been stored yet, it is built from the tenant,
                    // the solution name and FormName plus "_FormConfiguration". It is then kept in
                    // ViewState so later requests skip this lookup.
                    if (ViewState["ConfigurationXML"] == null)
                    {
                        StringBuilder sbFormConfigFile = new StringBuilder(16);
                        sbFormConfigFile.Append(FormName + "_FormConfiguration");
                        ViewState["ConfigurationXML"] = ALSolutionCommon.GetFormConfigurationXMLPath(base.TenantName, this.SolutionName, sbFormConfigFile.ToString());
                    }
                    xpConfigdoc = new XPathDocument(ViewState["ConfigurationXML"].ToString().Replace(@"\$ALTENANTNAME$\", @"\" + base.TenantName + @"\"));
                }
                else
                {
                    xpConfigdoc = new XPathDocument(new StringReader((string)ViewState["ConfigurationXML"]));
                }
            }
            xpnavigateConfig = xpConfigdoc.CreateNavigator();
            

            // Find the appropriate node with form field configuration details
            xpFieldNode = xpnavigateConfig.SelectSingleNode("Form/Section/Column/Field[@Name='" + InputFieldName + "']");
            if (xpFieldNode == null)
            {
                xpFieldNode = xpnavigateConfig.SelectSingleNode("FormConfiguration/Form/Section/Column/Field[@Name='" + InputFieldName + "']");
            }
            
            // A field missing from the configuration gives null before the input XML is looked at
            // at all.
            if (xpFieldNode == null)
            {
                return (null);
            }

            //Get form field details
            strControlType = xpFieldNode.GetAttribute("UIType", "").ToUpper();
            xpFieldNode.GetAttribute("DataType", "").ToUpper();

            // UIType is compared in upper case, so letter case in the configuration does not
            // matter. A UIType not listed below leaves the result null.
            switch (strControlType.ToUpper())
            {
                // Returns the text of the Field's first Value child: "" when that element is
                // empty, null when it is absent.
                case "EDITBOX":
                    if (string.IsNullOrEmpty(FilterValue))
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "']/Value");
                    }
                    else
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "' and @FilterValue=" + ALXmlUtil.GetXpathValueString( FilterValue) + "]/Value");
                    }
                    if (DataNode != null)
                    {
                        strReturnValue = DataNode.Value;
                    }
                    break;

                // Uses the same Value lookup as EDITBOX, then clears an amount that has nothing
                // after its delimiter.
                case "CURRENCY":
                    if (string.IsNullOrEmpty(FilterValue))
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "']/Value");
                    }
                    else
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "' and @FilterValue=" + ALXmlUtil.GetXpathValueString( FilterValue) + "]/Value");
                    }
                    if (DataNode == null)
                    {
                        break;
                    }
                    strReturnValue = DataNode.Value;

                    if (string.IsNullOrEmpty(strReturnValue))
                    {
                        break;
                    }

                    //An amount without a value after the delimiter is treated as empty
                    string[] arrCurrencyParts = strReturnValue.Split(new string[] { "$AL$" }, StringSplitOptions.None);
                    if (arrCurrencyParts.Length == 2 && string.IsNullOrEmpty(arrCurrencyParts[1]))
                    {
                        strReturnValue = "";
                    }
                    break;

                // These three types share the plain Value lookup, and the text is returned exactly
                // as stored.
                case "TEXTAREA":
                case "URL":
                case "SPECIALTYPE":
                    if (string.IsNullOrEmpty(FilterValue))
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "']/Value");
                    }
                    else
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "' and @FilterValue=" + ALXmlUtil.GetXpathValueString( FilterValue) + "]/Value");
                    }
                    if (DataNode != null)
                    {
                        strReturnValue = DataNode.Value;
                    }
                    break;

                // The rich text is returned as stored; no decoding or encoding happens here.
                case "RICHTEXTEDITOR":
                    if (string.IsNullOrEmpty(FilterValue))
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "']/Value");
                    }
                    else
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "' and @FilterValue=" + ALXmlUtil.GetXpathValueString( FilterValue) + "]/Value");
                    }
                    if (DataNode != null)
                    {
                        strReturnValue = DataNode.Value;
                    }
                    break;

                // Without a filter this is the plain Value text. With a filter, the Field element
                // itself is read so that its SelectedValueListXML attribute can point to a
                // separate file of selections.
                case "MULTISELECT":
                    if (string.IsNullOrEmpty(FilterValue))
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "']/Value");
                        if (DataNode == null)
                        {
                            break;
                        }

                        strReturnValue = DataNode.Value;
                        break;
                    }
                    DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "' and @FilterValue=" + ALXmlUtil.GetXpathValueString( FilterValue) + "]");
                    if (DataNode != null)
                    {
                        strFilterValue = DataNode.GetAttribute("SelectedValueListXML", "");
                        // When that attribute names an existing file, the result is built from the
                        // trimmed Data attributes of its ValueList/Value elements. These are
                        // joined with arr_MultiselectDelimiter[0]; e.g. Data "a" and " b " give
                        // "a", then the delimiter, then "b". A file with no Value elements returns
                        // null and does not fall back to the Field's Value child.
                        if (!string.IsNullOrEmpty(strFilterValue) && File.Exists(strFilterValue))
                        {
                            XPathDocument xmlDoc = null;

                            XPathNavigator xpNav = null;
                            XPathNodeIterator xpIter = null;

                            xmlDoc = new XPathDocument(strFilterValue);
                            xpNav = xmlDoc.CreateNavigator();
                            xpIter = xpNav.Select("ValueList/Value");

                            if (xpIter.Count < 1)
                            {
                                break;
                            }
                            strReturnValue = "";

                            while (xpIter.MoveNext())
                            {
                                // CurrentPosition is 1-based, so position 1 is the first item and
                                // starts the string without a leading delimiter.
                                if (xpIter.CurrentPosition == 1)
                                {
                                    strReturnValue = xpIter.Current.GetAttribute("Data", "").Trim();
                                    continue;
                                }
                                strReturnValue = strReturnValue + arr_MultiselectDelimiter[0] + xpIter.Current.GetAttribute("Data", "").Trim();

                            }
                            break;
                        }
                        else
                        {
                            // When there is no list file, or it does not exist, the filtered
                            // Field's Value child text is used as with the other types.
                            DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "' and @FilterValue=" + ALXmlUtil.GetXpathValueString( FilterValue) + "]/Value");
                            if (DataNode == null)
                            {
                                break;
                            }

                            strReturnValue = DataNode.Value;

                        }
                    }
                    break;

                // A direct Value child takes precedence. Only when none exists is the Value of the
                // first Item marked Selected used.
                case "DROPDOWNLIST":
                    if (string.IsNullOrEmpty(FilterValue))
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "']/Value");
                    }


                    else
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "' and @FilterValue=" + ALXmlUtil.GetXpathValueString( FilterValue) + "]/Value");
                    }

                    if (DataNode != null)
                    {
                        strReturnValue = DataNode.Value;
                        break;
                    }


                    if (string.IsNullOrEmpty(FilterValue))
                    {
                        // translate upper-cases the attribute because XPath 1.0 has no upper-case
                        // function, so "yes", "Yes" and "YES" all match.
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "']/Item [translate(@Selected,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='YES']/Value");
                    }
                    else
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "' and @FilterValue=" + ALXmlUtil.GetXpathValueString( FilterValue) + "]/Item [translate(@Selected,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='YES']/Value");
                    }

                    if (DataNode != null)
                    {
                        strReturnValue = DataNode.Value;
                    }

                    break;

                // Every Value under ValueList is joined with "$AL$" in document order; e.g. A, B
                // and C give "A$AL$B$AL$C". Because the check is for an empty result, leading
                // empty values are dropped: "" then "B" gives "B". A ValueList with no Value
                // children returns null.
                case "CHECKBOX":
                    if (string.IsNullOrEmpty(FilterValue))
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "']/ValueList");
                    }
                    else
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "' and @FilterValue=" + ALXmlUtil.GetXpathValueString( FilterValue) + "]/ValueList");
                    }
                    if (DataNode == null)
                    {
                        break;
                    }
                    foreach (XPathNavigator xpChkNavigate in DataNode.Select("Value"))
                    {
                        if (string.IsNullOrEmpty(strReturnValue))
                        {
                            strReturnValue = xpChkNavigate.Value;
                            continue;
                        }
                        strReturnValue = strReturnValue + "$AL$" + xpChkNavigate.Value;
                    }
                    break;

                // Only the first Value under ValueList is returned; any later ones are ignored.
                case "RADIOBUTTON":
                    if (string.IsNullOrEmpty(FilterValue))
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "']/ValueList");
                    }
                    else
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "' and @FilterValue=" + ALXmlUtil.GetXpathValueString( FilterValue) + "]/ValueList");
                    }
                    if (DataNode == null)
                    {
                        break;
                    }
                    xpFilterNode = DataNode.SelectSingleNode("Value");
                    if (xpFilterNode != null)
                    {
                        if (!string.IsNullOrEmpty(strReturnValue))
                        {
                            break;
                        }
                        strReturnValue = xpFilterNode.Value;

                    }
                    break;

                // Builds "value$day/month/year$hh:mm:ss". Day, month and year come from the parent
                // Field's attributes and are not padded. A missing hour, minute or second becomes
                // "00". E.g. Value "x", Day d, Month m, Year y and Hour 14 with no Minute or
                // Second give "x$d/m/y$14:00:00".
                case "CALENDAR":
                    if (string.IsNullOrEmpty(FilterValue))
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "']/Value");
                    }
                    else
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "' and @FilterValue=" + ALXmlUtil.GetXpathValueString( FilterValue) + "]/Value");
                    }
                    if (DataNode == null)
                    {
                        break;
                    }
                    strReturnValue = DataNode.Value;

                    // An empty Value is returned as "" without any date or time parts appended.
                    if (string.IsNullOrEmpty(strReturnValue))
                    {
                        break;
                    }

                    // Moves from the Value element to its parent Field, which carries the Day,
                    // Month, Year, Hour, Minute and Second attributes.
                    DataNode.MoveToParent();
                    strReturnValue = strReturnValue + "$" + DataNode.GetAttribute("Day", "") + "/" + DataNode.GetAttribute("Month", "") + "/" + DataNode.GetAttribute("Year", "");
                    string strHour = string.IsNullOrEmpty(DataNode.GetAttribute("Hour", "")) ? "00" : DataNode.GetAttribute("Hour", "");
                    string strMinute = string.IsNullOrEmpty(DataNode.GetAttribute("Minute", "")) ? "00" : DataNode.GetAttribute("Minute", "");
                    string strSecond = string.IsNullOrEmpty(DataNode.GetAttribute("Second", "")) ? "00" : DataNode.GetAttribute("Second", "");
                    strReturnValue = strReturnValue + "$" + strHour + ":" + strMinute + ":" + strSecond;

                    break;

                // The Field's OperationXMLPath attribute names a separate XML file, and its
                // FIELDNAME attribute names a child element to strip. A missing Field, an empty
                // path or a path to a file that does not exist returns null.
                case "LISTCONTROL":
                    if (string.IsNullOrEmpty(FilterValue))
                    {
                        xpLookupNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "']");
                    }
                    else
                    {
                        xpLookupNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "' and @FilterValue=" + ALXmlUtil.GetXpathValueString( FilterValue) + "]");
                    }
                    if (xpLookupNode == null)
                    {
                        break;
                    }
                    strFormConfigPath = xpLookupNode.GetAttribute("OperationXMLPath", "");
                    strParticipantName = xpLookupNode.GetAttribute("FIELDNAME", "");

                    if (string.IsNullOrEmpty(strFormConfigPath) || !File.Exists(strFormConfigPath))
                    {
                        break;
                    }
                    xdDoc = new XmlDocument();
                    // With no resolver, loading the file does not fetch external DTDs or entities
                    // that it refers to.
                    xdDoc.XmlResolver = null;
                    xdDoc.Load(strFormConfigPath);


                    // The children of the OPERATION root lose their Operation attribute and the
                    // child named by FIELDNAME, then are wrapped in a RELATIONSHIPNAMENODE
                    // element. These edits touch only the in-memory document; the file is never
                    // saved.
                    xnNode = xdDoc.SelectSingleNode("OPERATION");
                    if (xnNode != null)
                    {
                        xnListNode = xnNode.SelectNodes("*");
                        foreach (XmlNode xnChildNode in xnListNode)
                        {
                            ((XmlElement)xnChildNode).RemoveAttribute("Operation");
                            // FIELDNAME is evaluated as an XPath relative to each child, and only
                            // the first match is removed.
                            if (!string.IsNullOrEmpty(strParticipantName) && xnChildNode.SelectSingleNode(strParticipantName) != null)
                            {
                                xnChildNode.RemoveChild(xnChildNode.SelectSingleNode(strParticipantName));
                            }
                        }
                        // A file with no OPERATION root, or with nothing left inside it after
                        // stripping, gives "" rather than null.
                        if (!string.IsNullOrEmpty(xnNode.InnerXml))
                        {
                            strReturnValue = "<RELATIONSHIPNAMENODE TYPE='RELATION'>" + xnNode.InnerXml + "</RELATIONSHIPNAMENODE>";
                            break;
                        }
                        strReturnValue = string.Empty;
                        break;
                    }
                    else
                    {
                        strReturnValue = string.Empty;
                        break;
                    }

                // These UI types have no stored value read here, so they return null.
                case "USERNAMESUGGESTIONBOX":
                    break;

                case "TIMEPICKER":

                    break;

                case "MULTIENTITYSUGGESTIONBOX":
                    break;

                // Returns the outer XML of the first FILE under Value/FILESYSTEM whose Operation
                // is CREATE, in any letter case. FILE entries with any other operation are
                // ignored.
                case "FILEBROWSER":
                    if (string.IsNullOrEmpty(FilterValue))
                    {
                        xpLookupNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "']/Value/FILESYSTEM/FILE[(translate(@Operation, 'abcdefghijklmnopqrstuvwxyz', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'CREATE')]");
                    }
                    else
                    {
                        xpLookupNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "' and @FilterValue=" + ALXmlUtil.GetXpathValueString( FilterValue) + "]/Value/FILESYSTEM/FILE[(translate(@Operation, 'abcdefghijklmnopqrstuvwxyz', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'CREATE')]");
                    }

                    if (xpLookupNode == null)
                    {
                        break;
                    }

                    strReturnValue = xpLookupNode.OuterXml;
                    break;

                case "BINDER":
                case "FILEBINDER":
                    if (string.IsNullOrEmpty(FilterValue))
                    {
                        xpFilterNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "']");
                    }
                    else
                    {
                        xpFilterNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "' and @FilterValue=" + ALXmlUtil.GetXpathValueString( FilterValue) + "]");
                    }

                    if (xpFilterNode == null)
                    {
                        break;
                    }

                    // Concatenates the outer XML of every CREATE FILE inside the BINDER, with no
                    // separator. When there are none the result stays null.
                    foreach (XPathNavigator xpLookupNodeTemp in xpFilterNode.Select("Value/FILESYSTEM/BINDER/FILE[(translate(@Operation, 'abcdefghijklmnopqrstuvwxyz', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'CREATE')]"))
                    {
                        if (string.IsNullOrEmpty(strReturnValue))
                        {
                            strReturnValue = xpLookupNodeTemp.OuterXml;
                            continue;
                        }
                        else
                        {
                            strReturnValue += xpLookupNodeTemp.OuterXml;
                        }
                    }

                    break;

                // Reads only the TextValue under Value/Input.
                case "SELECTEDITOPTION":
                    if (string.IsNullOrEmpty(FilterValue))
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "']/Value/Input/TextValue");
                    }
                    else
                    {
                        DataNode = xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "' and @FilterValue=" + ALXmlUtil.GetXpathValueString( FilterValue) + "]/Value/Input/TextValue");
                    }
                    if (DataNode != null)
                    {
                        strReturnValue = DataNode.Value;
                    }
                    break;


            }//End of Switch

            // Null here means that the UIType was unhandled or that the expected node was missing.
            return (strReturnValue);
        }//End of GetFieldValueFromXML

    #endregion

    #region GetValues

        /// <summary>
        /// Finds the first FieldInfo entry with this name and uses its Index into
        /// ListComponentList. It then reads that component's DeletedRecords property by reflection,
        /// so the component needs a readable DeletedRecords property holding a string. Returns null
        /// when FieldInfo is null or when the name is not found.
        /// </summary>
        public string GetDeletedValuesOfList(string InputFieldName)
        {
            int i = 0;
            if (FieldInfo == null)
            {
                return (null);
            }
            while (i < FieldInfo.Count)
            {
                if (FieldInfo[i].FieldName == InputFieldName)
                {
                    break;
                }
                i++;
            }
            if (i >= FieldInfo.Count)
            {
                return (null);

            }
            return (string)this.ListComponentList[FieldInfo[i].Index].GetType().GetProperty("DeletedRecords").GetValue(this.ListComponentList[FieldInfo[i].Index], null);
        }//End of GetDeletedValuesOfList


        /// <summary>
        /// An empty display mode is treated as EDIT. EDIT reads the binder's current XML. HIDDEN
        /// and READONLY read the stored input XML instead and report "CREATE" when anything was
        /// found. Any other mode returns null and leaves Operation unchanged.
        /// </summary>
        public string GetBinderValues(string InputFieldName, ref string Operation, string FieldDisplayMode, bool GetAllValues)
        {
            //Gets the data from the control without any extra data and returns it to caller
            string retstring = null;

            //Display same functionality in Create and Edit mode
            if (string.IsNullOrEmpty(FieldDisplayMode))
            {
                FieldDisplayMode = "EDIT";
            }
            switch (FieldDisplayMode.ToUpper())
            {
                case "EDIT":
                    // The called overload resets Operation to "" first, so a value passed in by
                    // the caller is never kept.
                    retstring = this.GetBinderValues(InputFieldName, GetAllValues, ref Operation);
                    break;

                case "HIDDEN":
                case "READONLY":
                    retstring = this.GetFieldValueFromXML(InputFieldName, null);
                    if (!string.IsNullOrEmpty(retstring))
                    {
                        Operation = "CREATE";
                    }
                    break;
            }
            //return final value to caller
            return (retstring);
        }

        /// <summary>
        /// Shorthand for changed files only, with no filter.
        /// </summary>
        public string GetBinderValues(string InputFieldName, ref string Operation)
        {
            return this.GetBinderValues(InputFieldName, false, ref Operation);
        }

        /// <summary>
        /// Chooses the binder XML file, then returns its FILE elements while setting Operation.
        /// Operation and the result start as "", so a missing or absent file gives "" rather than
        /// null.
        /// </summary>
        public string GetBinderValues(string InputFieldName, bool GetAllValues, string strFilterValue, ref string Operation)
        {
            int i = 0;
            string strBinderXML = null;

            Operation = "";
            string retstring = "";

            // A filter other than the current one takes the file from the BinderXML attribute of
            // the matching Field in the input XML. No filter, or the current filter, takes it from
            // the FieldInfo entry instead.
            if (!string.IsNullOrEmpty(strFilterValue) && base.CurrentFilterValue != strFilterValue)
            {
                XPathNavigator xpnavigate = null;
                if (xpInputdoc == null)
                {
                    if (InputXMLType == InputType.XMLPath)
                    {
                        xpInputdoc = new XPathDocument((((string)ViewState["InputXML"]).Replace(@"\$ALTENANTNAME$\", @"\" + base.TenantName + @"\")));
                    }
                    else
                    {
                        xpInputdoc = new XPathDocument(new StringReader((string)ViewState["InputXML"]));
                    }
                }
                xpnavigate = xpInputdoc.CreateNavigator();

                //find the node corresponding to InputFieldName
                XPathNavigator xpnodeField;

                xpnodeField =
                    xpnavigate.SelectSingleNode("FieldList/Field[@Name='" + InputFieldName + "' and @FilterValue=" + ALXmlUtil.GetXpathValueString(strFilterValue) + "]");

                if (xpnodeField != null)
                {

                    strBinderXML = xpnodeField.GetAttribute("BinderXML", "");
                }
            }
            else
            {
                while (i < FieldInfo.Count)
                {
                    if (FieldInfo[i].FieldName == InputFieldName)
                    {
                        break;
                    }
                    i++;
                }

                if (i < FieldInfo.Count)
                {
                    string strUIType = FieldInfo[i].UIType;

                    // FieldInfo's ValueListXML is used only when the entry's UI type passes
                    // IsUiTypeBinderOrFileBinder and the path is non-empty.
                    if (IsUiTypeBinderOrFileBinder(strUIType.ToUpper()) && !string.IsNullOrEmpty(FieldInfo[i].ValueListXML))
                    {
                        strBinderXML = FieldInfo[i].ValueListXML;
                    }
                }
            }

            // File.Exists returns false for a null or empty path, so an unresolved source skips
            // all parsing.
            if (File.Exists(strBinderXML))
            {
                XPathDocument xmlDoc = null;

                XPathNavigator xpNav = null;
                XPathNavigator xpFilterNode = null;
                XPathNodeIterator xpIter = null;
                XPathExpression xpFilterExpr = null;

                xmlDoc = new XPathDocument(strBinderXML);
                xpNav = xmlDoc.CreateNavigator();

                // Changes-only mode. Operation becomes UPDATE when the binder has a non-empty
                // BINDERID, any DELETE file, or any FILE without an Operation attribute. Otherwise
                // it becomes CREATE when any CREATE file exists. The result holds the DELETE files
                // followed by the CREATE files; files with no Operation only affect the status.
                if (!GetAllValues)
                {
                    //Check if Binder Exists
                    xpFilterNode = xpNav.SelectSingleNode("//BINDER/BINDERID");
                    if (xpFilterNode != null)
                    {
                        if (!string.IsNullOrEmpty(xpFilterNode.Value))
                        {
                            Operation = "UPDATE";
                        }
                    }

                    //Check for DELETE Operation (Assumption - ELSE Blocks)
                    xpFilterExpr = XPathExpression.Compile("//BINDER/FILE [(translate(@Operation,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='DELETE')]");
                    xpIter = xpNav.Select(xpFilterExpr);
                    while (xpIter.MoveNext())
                    {
                        // Setting UPDATE on the first DELETE match is enough, since every later
                        // match would set the same value.
                        if (xpIter.CurrentPosition == 1)
                        {
                            Operation = "UPDATE";
                        }
                        retstring = retstring + xpIter.Current.OuterXml;
                    }

                    // Untouched files are checked only when UPDATE is not yet set, because they
                    // cannot change an UPDATE result.
                    if (Operation != "UPDATE")
                    {
                        xpFilterExpr = XPathExpression.Compile("//BINDER/FILE [(not(@Operation))]");
                        xpIter = xpNav.Select(xpFilterExpr);
                        if (xpIter.Count > 0)
                        {
                            Operation = "UPDATE";
                        }
                    }
                    //End of DELETE Operation		

                    //Check for CREATE Operation (Assumption - ELSE Blocks)
                    xpFilterExpr = XPathExpression.Compile("//BINDER/FILE [(translate(@Operation,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='CREATE')]");
                    xpIter = xpNav.Select(xpFilterExpr);
                    while (xpIter.MoveNext())
                    {
                        // CREATE is set only while Operation is still "", so it never overrides
                        // UPDATE. E.g. an empty BINDERID with one FILE whose Operation is "create"
                        // gives CREATE; adding a FILE with no Operation gives UPDATE.
                        if (xpIter.CurrentPosition == 1)
                        {
                            if (Operation == "")
                            {
                                Operation = "CREATE";
                            }
                        }

                        retstring = retstring + xpIter.Current.OuterXml;
                    }
                }
                else //entire list is requested
                {
                    // All-values mode returns every FILE element anywhere in the document,
                    // whatever its Operation, and leaves Operation as "".
                    foreach (XPathNavigator xpwalk in xpNav.Select("//FILE"))
                    {
                        retstring = retstring + xpwalk.OuterXml;
                    }
                }
                //End of CREATE Operation		
                xpNav = null;
                xmlDoc = null;
            }

            return (retstring);
        }//end of function

        //Method to get all the xml from binder control
        public string GetBinderValues(string InputFieldName, bool GetAllValues, ref string Operation)
        {
            // A null filter sends the lookup down the FieldInfo path.
            return this.GetBinderValues(InputFieldName, GetAllValues, null, ref Operation);
        }

        /// <summary>
        /// Adds the name only once, so repeated calls for the same binder add no duplicates.
        /// </summary>
        public void AddBinderstoReset(string BinderFieldName)
        {
            if (!ResetBinderList.Contains(BinderFieldName))
            {
                ResetBinderList.Add(BinderFieldName);
            }
        }

        /// <summary>
        /// Same once-only rule, applied to the list of file upload controls.
        /// </summary>
        public void AddFileUploadControlstoReset(string FileUploadControlName)
        {
            if (!ResetFileUploadControlList.Contains(FileUploadControlName))
            {
                ResetFileUploadControlList.Add(FileUploadControlName);
            }
        }

        #endregion

    #region GetMonth()

        /// <summary>
        /// Maps a full or three-letter English month name, in any case, to a two-digit number:
        /// "sep" gives "09". Anything else, such as "Sept", gives the single character "0". A null
        /// MonthName throws on ToUpper.
        /// </summary>
        private string GetMonth(string MonthName)
        {
            switch (MonthName.ToUpper())
            {
                case "JANUARY":
                case "JAN":
                    return ("01");
                case "FEBRUARY":
                case "FEB":
                    return ("02");
                case "MARCH":
                case "MAR":
                    return ("03");
                case "APRIL":
                case "APR":
                    return ("04");
                case "MAY":
                    return ("05");
                case "JUNE":
                case "JUN":
                    return ("06");
                case "JULY":
                case "JUL":
                    return ("07");
                case "AUGUST":
                case "AUG":
                    return ("08");
                case "SEPTEMBER":
                case "SEP":
                    return ("09");
                case "OCTOBER":
                case "OCT":
                    return ("10");
                case "NOVEMBER":
                case "NOV":
                    return ("11");
                case "DECEMBER":
                case "DEC":
                    return ("12");
                default:
                    return ("0");
            }
        }//end of function

        #endregion

    #region Update Contents of InputXML
        /// <summary>
        /// Marks the Filter whose Value equals the current filter with Visited="YES" in the input
        /// XML, then writes the document back the same way it was loaded. Returns early when
        /// filtering is off, when there is no current filter, or when the stored input is an empty
        /// string.
        /// </summary>
        private void UpdateFilterList()
        {
            XmlDocument xmlDoc = null;

            XmlNode xmlNodeOutParam = null;

            XmlNodeList xmlNode_FilterList = null;

            if (!base.ShowFilter)
            {
                return;
            }
            if (string.IsNullOrEmpty(base.CurrentFilterValue))
            {
                return;
            }




            if ((string)ViewState["InputXML"] == string.Empty)
            {
                return;
            }

            xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            // A path is loaded after its tenant placeholder is filled in; inline text is parsed
            // directly.
            if (InputXMLType == InputType.XMLPath)
            {
                xmlDoc.Load(((string)ViewState["InputXML"]).Replace(@"\$ALTENANTNAME$\", @"\" + base.TenantName + @"\"));
            }
            else
            {
                xmlDoc.LoadXml((string)ViewState["InputXML"]);
            }


            //FilterList/Filter
            xmlNodeOutParam = xmlDoc.SelectSingleNode("FieldList");

            xmlNode_FilterList = xmlDoc.SelectNodes("FieldList/FilterList/Filter");

            // Every Filter with a matching Value is marked, so duplicate filter entries are all
            // updated.
            foreach (XmlNode xnodChild in xmlNode_FilterList)
            {
                if (((XmlElement)xnodChild).GetAttribute("Value") == base.CurrentFilterValue)
                {
                    ((XmlElement)xnodChild).SetAttribute("Visited", "YES");
                }
            }

            // Saving back to the file, or replacing the inline text in ViewState, means the next
            // load of the input XML sees the Visited mark.
            if (InputXMLType == InputType.XMLPath)
            {
                xmlDoc.Save(((string)ViewState["InputXML"]).Replace(@"\$ALTENANTNAME$\", @"\" + base.TenantName + @"\"));
            }
            else
            {
                ViewState["InputXML"] = xmlDoc.InnerXml;
            }
            xmlDoc = null;
        }

        /// <summary>
        /// Writes the controls' current values back into the input XML. With filtering on and a
        /// PreviousFilterValue set, only the Field elements tagged with the previous filter are
        /// rewritten. The filter list also marks the previous filter as Visited and only the
        /// current one as Selected="YES", with all the others set to "NO".
        /// </summary>
        private void UpdateInputXML()
        {
            string fieldname = null;

            XmlNodeList xmlNode_FieldList = null;
            XmlNodeList xmlNode_FilterList = null;

            if ((string)ViewState["InputXML"] != string.Empty)
            {
                string uitype = null;
                int componentindex = 0;
                int controlindex = 0;

                XmlDocument xmlDoc = null;
                xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;

                if (InputXMLType == InputType.XMLPath)
                {
                    xmlDoc.Load(((string)ViewState["InputXML"]).Replace(@"\$ALTENANTNAME$\", @"\" + TenantName + @"\"));
                }
                else
                {
                    xmlDoc.LoadXml((string)ViewState["InputXML"]);
                }

                XmlNode xmlNodeFieldList = xmlDoc.SelectSingleNode("FieldList");

                if (ShowFilter && !string.IsNullOrEmpty(PreviousFilterValue))
                {
                    xmlNode_FieldList = xmlDoc.SelectNodes("FieldList/Field [@FilterValue=" + ALXmlUtil.GetXpathValueString( PreviousFilterValue) + "]");

                    xmlNode_FilterList = xmlDoc.SelectNodes("FieldList/FilterList/Filter");
                    foreach (XmlNode xnodChild in xmlNode_FilterList)
                    {
                        if (((XmlElement)xnodChild).GetAttribute("Value") == PreviousFilterValue)
                        {
                            ((XmlElement)xnodChild).SetAttribute("Visited", "YES");
                        }
                        if (((XmlElement)xnodChild).GetAttribute("Value") == CurrentFilterValue)
                        {
                            ((XmlElement)xnodChild).SetAttribute("Selected", "YES");
                        }
                        else
                        {
                            ((XmlElement)xnodChild).SetAttribute("Selected", "NO");
                        }
                    }
                }
                else
                {
                    // With no filtering, or no previous filter, every Field element is rewritten.
                    xmlNode_FieldList = xmlDoc.SelectNodes("FieldList/Field");
                }


                XmlNode xmlNode_Field = null;

                // Each Field element is matched to the first FieldInfo entry with the same name,
                // which supplies the UI type, control index, value list XML and selection details
                // for AddFieldNode. Field elements with no FieldInfo entry are left untouched.
                // Every Field needs a Name attribute, because reading a missing one throws.
                foreach (XmlNode xmlNode_Temp in xmlNode_FieldList)
                {

                    componentindex = 0;

                    //Get the innerxml from the nodename
                    fieldname = xmlNode_Temp.Attributes["Name"].Value;
                    while (componentindex < FieldInfo.Count)
                    {
                        if (FieldInfo[componentindex].FieldName == fieldname)
                        {
                            break;
                        }
                        componentindex++;
                    }

                    if (componentindex < FieldInfo.Count)
                    {

                        //Get the components Datatype
                        uitype = FieldInfo[componentindex].UIType;
                        //Get the component's index
                        controlindex = FieldInfo[componentindex].Index;
                        FieldSelectionType selection = FieldInfo[componentindex].Selection;
                        int selectedindex = FieldInfo[componentindex].SelectionIndex;

                        xmlNode_Field = xmlNode_Temp;

                        //Add XML in the InputXML Node

                        this.AddFieldNode(uitype, controlindex, FieldInfo[componentindex].ValueListXML, selection, selectedindex, componentindex, ref xmlNode_Field, ref xmlDoc);

                    }
                }


                // Second pass: a FieldInfo entry with no matching Field in the chosen set gets a
                // new Field tagged with PreviousFilterValue, appended under FieldList and filled
                // by AddFieldNode. E.g. FieldInfo A, B and C with only A present gives new B and C
                // elements.
                if (FieldInfo != null)
                {
                    int indexTemp = 0;
                    bool IsAdded = true;
                    for (indexTemp = 0; indexTemp < FieldInfo.Count; indexTemp++)
                    {

                        IsAdded = true;

                        //Check whether control is already added
                        foreach (XmlNode xtmpnodeFieldList in xmlNode_FieldList)
                        {
                            if (FieldInfo[indexTemp].FieldName == xtmpnodeFieldList.Attributes["Name"].Value)
                            {
                                IsAdded = false;
                                break;
                            }
                        }
                        if (IsAdded)
                        {
                            //add Field as it is not added to XML yet
                            xmlNode_Field = null;
                            xmlNode_Field = xmlDoc.CreateElement("Field");
                            ((XmlElement)xmlNode_Field).SetAttribute("Name", FieldInfo[indexTemp].FieldName);
                            ((XmlElement)xmlNode_Field).SetAttribute("FilterValue", base.PreviousFilterValue);


                            // The new element is attached to FieldList before AddFieldNode fills
                            // it, so it is already part of the document being saved.
                            xmlNodeFieldList.AppendChild(xmlNode_Field);

                            //Now add control's values
                            //Add XML in the InputXML Node

                            this.AddFieldNode(FieldInfo[indexTemp].UIType, FieldInfo[indexTemp].Index, FieldInfo[indexTemp].ValueListXML, FieldInfo[indexTemp].Selection, FieldInfo[indexTemp].SelectionIndex, indexTemp, ref xmlNode_Field, ref xmlDoc);

                        }
                    }
                }


                xmlNode_FieldList = null;

                // The document is written back to the tenant-resolved path or stored as inline XML
                // in ViewState, matching how it was loaded.
                if (InputXMLType == InputType.XMLPath)
                {
                    xmlDoc.Save(((string)ViewState["InputXML"]).Replace(@"\$ALTENANTNAME$\", @"\" + TenantName + @"\"));
                }
                else
                {
                    ViewState["InputXML"] = xmlDoc.InnerXml;
                }
                xmlDoc = null;
            }
        }






        #endregion





    #region End of Form Custom Control
    #endregion
    #endregion
    }
#endregion
}

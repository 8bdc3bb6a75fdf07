/*
 * Builds the XML that a facet association screen needs: a FACETNAMELIST of facet types to offer, a
 * per-facet form configuration file written to disk and registered in the tenant's master
 * FormConfiguration file, and TreeNodes markup for named hierarchy fields. The constructor stores
 * the session, user, tenant and language values that it passes to the facades it creates, and
 * reads the tenant's change management setting once. PrepareFormConfigXmlforFacetAssociation walks
 * a facet type's FIELD nodes. It builds Field elements only when the form file does not exist yet,
 * but it always collects named hierarchy markup through GetNamedHeirarchyBySchemaID and
 * GetNamedHeirarchyByNHID. Those two methods append trees built by GetNHTreeXML and the recursive
 * CreateTreeNode to a string that the caller threads through every call.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Security;
using System.Xml.XPath;
using Welbeza;
using Welbeza.Solutions.Facade.DAMFacade;
using Welbeza.Solutions.Facade.TMSFacade;

namespace VeltaZa
{
    /// <summary>
    /// This class contains all the functions that are required for implementing facet association.
    /// </summary>
    public class DAMCommonFunctions
    {
        /// <summary>
        /// Session, user, tenant and language are set once by the constructor and passed unchanged
        /// to each DamFacadeBase and NHFacade created below; TenantName also selects the
        /// localization resources and tenant settings.
        /// </summary>
        private string SessionID;
        private string UserID;
        private string Language;
        private string TenantName;
        private string SolutionName;
        /// <summary>
        /// Cached at construction so every form generated by this instance gets the same
        /// TrackChangeHistory value without re-reading the tenant setting per call.
        /// </summary>
        private bool ShowChangeHistory;

        /// <summary>
        /// Constructor to initialize the attribute.
        /// </summary>
        public DAMCommonFunctions(string Sessionid, string Userid, string CurTenantName, string CurLanguage, string str_SolutionName)
        {
            SessionID = Sessionid;
            UserID = Userid;
            Language = CurLanguage;
            TenantName = CurTenantName;
            SolutionName = str_SolutionName;
            // Must run after TenantName is assigned, because CheckIfChangeManagementIsRequired
            // reads TenantName to look up the tenant setting.
            ShowChangeHistory = CheckIfChangeManagementIsRequired();
        }

        /// <summary>
        /// Function that prepares xml for the names of the facets that are to be displayed in the source and destination parts of the Table.
        /// </summary>
        /// <param name="FacetListRootNode">XmlElement for WelbeZa</param>
        /// <returns>xml output for the facets that is to be displayed on the Source and desination part of the Table.</returns>
        public string PopulateSearchTableListforFacetAssociation(XmlElement FacetListRootNode)
        {
            XmlNodeList ObjNodeList = null;
            StringBuilder ReturnXML = new StringBuilder();
            DamFacadeBase objDamFacade = null;
            string strDefaultExpandNames = null;
            string strIsMandatoryNames = null;
            string strSuppressFacetsAssociationFacetNames = null;

            // The facade is created and queried before the try block, so a failure while reading
            // the default facet settings propagates without passing through the rethrow below.
            objDamFacade = new DamFacadeBase(SessionID, UserID, TenantName, Language);
            // Fills three name lists used as membership sets; each name is matched as "$AL$" +
            // TYPENAME + "$AL$", so a list such as "$AL$Color$AL$Size$AL$" matches the types Color
            // and Size but not Col.
            objDamFacade.GetDefaultFacetSettings(ref strDefaultExpandNames, ref strIsMandatoryNames, ref strSuppressFacetsAssociationFacetNames);
            
            // The result is a flat list of empty FACETNAME elements whose attributes carry display
            // name, type name, relationship name and the two flags, wrapped in FACETNAMELIST; it
            // stays as just the wrapper when no TYPE is emitted.
            ReturnXML.Append("<FACETNAMELIST>");
            try
            {
                // Picks up TYPE elements at any depth under the root, in document order, which is
                // the order the FACETNAME entries are written in.
                ObjNodeList = FacetListRootNode.SelectNodes("descendant::TYPE");
                foreach (XmlNode ObjNode in ObjNodeList)
                {
                    // When the suppress list is non-empty, only the types named in it are written,
                    // and their expand and mandatory flags come from the other two lists; when it
                    // is null or empty, every TYPE is written with both flags false.
                    if (!string.IsNullOrEmpty(strSuppressFacetsAssociationFacetNames))
                    {
                        // Each TYPE must have a TYPENAME child and a RelationshipName attribute;
                        // without them the InnerText calls throw and the exception is rethrown to
                        // the caller.
                        if (strSuppressFacetsAssociationFacetNames.Contains("$AL$" + ObjNode.SelectSingleNode("TYPENAME").InnerText + "$AL$"))
                        {
                            // Display name precedence: a non-empty DISPLAYTEXTID is resolved
                            // through the ALSchemaResource localization for the tenant, otherwise
                            // a non-empty DISPLAYNAME is used, otherwise TYPENAME itself.
                            if (ObjNode.SelectSingleNode("DISPLAYTEXTID") != null && !string.IsNullOrEmpty(ObjNode.SelectSingleNode("DISPLAYTEXTID").InnerText))
                            {
                                ReturnXML.Append("<FACETNAME displayname=\"" + SecurityElement.Escape(Localization.GetString("ALSchemaResource", TenantName, ObjNode.SelectSingleNode("DISPLAYTEXTID").InnerText)) + "\" ");
                            }
                            else if (ObjNode.SelectSingleNode("DISPLAYNAME") != null && !string.IsNullOrEmpty(ObjNode.SelectSingleNode("DISPLAYNAME").InnerText))
                            {
                                ReturnXML.Append("<FACETNAME displayname=\"" + SecurityElement.Escape(ObjNode.SelectSingleNode("DISPLAYNAME").InnerText) + "\" ");
                            }
                            else
                            {
                                ReturnXML.Append("<FACETNAME displayname=\"" + SecurityElement.Escape(ObjNode.SelectSingleNode("TYPENAME").InnerText) + "\" ");
                            }
                            // Type and display names pass through SecurityElement.Escape so
                            // characters such as quotes, ampersands and angle brackets stay legal
                            // inside the double-quoted attribute values.
                            ReturnXML.Append("typename= \"" + SecurityElement.Escape(ObjNode.SelectSingleNode("TYPENAME").InnerText) + "\" ");
                            ReturnXML.Append("relationshipname = \"" + ObjNode.Attributes["RelationshipName"].InnerText + "\" ");
                            // For example, with strDefaultExpandNames "$AL$Color$AL$" a TYPE named
                            // Color gets DefaultExpanded="true" and a TYPE named Size gets
                            // "false".
                            if (!string.IsNullOrEmpty(strDefaultExpandNames) && strDefaultExpandNames.Contains("$AL$" + ObjNode.SelectSingleNode("TYPENAME").InnerText + "$AL$"))
                            {
                                ReturnXML.Append("DefaultExpanded =\"true\" ");
                            }
                            else
                            {
                                ReturnXML.Append("DefaultExpanded = \"false\" ");
                            }
                            if (!string.IsNullOrEmpty(strIsMandatoryNames) && strIsMandatoryNames.Contains("$AL$" + ObjNode.SelectSingleNode("TYPENAME").InnerText + "$AL$"))
                            {
                                ReturnXML.Append("IsMandatory  =\"true\">");
                            }
                            else
                            {
                                ReturnXML.Append("IsMandatory = \"false\">");
                            }
                            // FACETNAME elements are closed explicitly rather than self-closed, so
                            // each entry is an empty element with attributes only.
                            ReturnXML.Append("</FACETNAME>");
                        }
                    }
                    else
                    {
                        // Same display name precedence as the filtered branch above, but with
                        // fixed false flags because no settings lists apply here.
                        if(ObjNode.SelectSingleNode("DISPLAYTEXTID")!=null && !string.IsNullOrEmpty(ObjNode.SelectSingleNode("DISPLAYTEXTID").InnerText))
                        {
                            ReturnXML.Append("<FACETNAME displayname=\"" + SecurityElement.Escape(Localization.GetString("ALSchemaResource", TenantName, ObjNode.SelectSingleNode("DISPLAYTEXTID").InnerText)) + "\" ");
                        }
                        else if (ObjNode.SelectSingleNode("DISPLAYNAME") != null && !string.IsNullOrEmpty(ObjNode.SelectSingleNode("DISPLAYNAME").InnerText))
                        {
                            ReturnXML.Append("<FACETNAME displayname=\"" + SecurityElement.Escape(ObjNode.SelectSingleNode("DISPLAYNAME").InnerText) + "\" ");
                        }
                        else
                        {
                            ReturnXML.Append("<FACETNAME displayname=\"" + SecurityElement.Escape(ObjNode.SelectSingleNode("TYPENAME").InnerText) + "\" ");
                        }
                        ReturnXML.Append("typename= \"" + SecurityElement.Escape(ObjNode.SelectSingleNode("TYPENAME").InnerText) + "\" ");
                        ReturnXML.Append("relationshipname = \"" + ObjNode.Attributes["RelationshipName"].InnerText + "\" ");
                        ReturnXML.Append("DefaultExpanded = \"false\" ");
                        ReturnXML.Append("IsMandatory = \"false\">");
                        ReturnXML.Append("</FACETNAME>");
                    }
                }
            }
            catch (Exception Ex)
            {
                // Rethrows any failure from the node walk, so a caller never receives a partially
                // built list.
                throw Ex;
            }
            // The closing tag is added only after the whole loop succeeds.
            ReturnXML.Append("</FACETNAMELIST>");

            return ReturnXML.ToString();
        }

        /// <summary>
        /// Function that creates xml for the Formconfiguration.
        /// </summary>
        /// <param name="TypeNode">XmlNode for the type whose facet is to be displayed.</param>
        /// <param name="m_DisplayMode">Display Mode - Edit or Detail</param>
        /// <param name="SourceEntity">Object Name for which facet is to be added.</param>
        /// <param name="PrimaryKeyName">Primary Key Name for the source entity.</param>
        /// <param name="ColumnLayout">Column Mode - 1 or 2</param>
        /// <param name="SolutionNameforForm">Solution Name - AssetMapping or AssetRegister</param>
        /// <param name="FormName">Out parameter - form name for the facet</param>
        /// <param name="NamedHeirarchyXML">out parameter - contains named hierarchy xml for the named hierarchy fields.</param>
        /// <returns>Form xml for the facet</returns>
        public string PrepareFormConfigXmlforFacetAssociation(XmlNode TypeNode, string m_DisplayMode, string SourceEntity, 
            string PrimaryKeyName, string ColumnLayout, string SolutionNameforForm, ref string FormName, ref string NamedHeirarchyXML)
        {

            XmlDocument XmldocForm = null;
            XmlElement XmleForm = null;
            XmlNode XmlnSection = null;
            XmlNode XmlnColumn1 = null;
            XmlNode XmlnColumn2 = null;
            XmlNode XmlnModeColumn = null;
            XmlNode XmlnColumn = null;
            XmlNodeList XmlnodeFields = null;
            XmlNode XmlnField = null;
            string strFieldName = "";
            string strDispName = "";
            string strfieldUIType = "";
            string strFieldType = "";
            int iFieldCounter = 0;
            int iColumn1 = 0;
            int iColumn2 = 0;
            NHFacade ObjTMS = null;
            StringBuilder strbuilder = null;			// Stores the targetfolder and formconfig file within the targetfolder
            string strXMLFilePath = null;				// Target Folder(where the xml files are put).
            XmlNode xmlnFacetNode = null;
            XmlNode xmlnRelatedFacet = null;
            string RelationshipType = null;
            bool FormExists = true;
            
            try
            {
                // Holds the full path of the per-facet form file, "<FormName>_FormConfiguration"
                // under the tenant and solution form folder; the method returns this path, not the
                // XML text.
                strbuilder = new StringBuilder(20);
                XmldocForm = new XmlDocument();

                // The facet's RelationshipName doubles as the form name, so every relationship
                // gets its own form file and its own entry in the master FormConfiguration file;
                // GetAttribute returns an empty string when the attribute is absent.
                FormName = ((XmlElement)TypeNode).GetAttribute("RelationshipName");
                RelationshipType = ((XmlElement)TypeNode).GetAttribute("RelationshipType");

                strbuilder.Append(Welbeza.Solutions.ALSolutionCommon.GetFormConfigurationXMLPath(TenantName,SolutionNameforForm, FormName + "_FormConfiguration"));
                // Derives the containing folder by deleting the file name; for a form named Rel1,
                // a path ending in Rel1_FormConfiguration.xml becomes that folder path with its
                // trailing separator, which is created further down if missing.
                strXMLFilePath = strbuilder.ToString().Replace(FormName + "_FormConfiguration.xml","");

                ObjTMS = new NHFacade(SessionID, UserID, TenantName, Language);

                // An existing form file is never rebuilt or overwritten: when it exists, every
                // block guarded by FormExists is skipped, and the field loop below only gathers
                // named hierarchy XML.
                if (!File.Exists(strbuilder.ToString()))
                {
                    FormExists = false;
                }
                // Builds the Form root with fixed presentation attributes plus the target entity,
                // its primary key and the requested display mode.
                if (!FormExists)
                {
                    XmleForm = XmldocForm.CreateElement("Form");
                    XmleForm.SetAttribute("Name", FormName);
                    XmleForm.SetAttribute("TARGETOBJECTNAME", SourceEntity);
                    XmleForm.SetAttribute("TARGETOBJECTPRIMARYKEY", PrimaryKeyName);
                    XmleForm.SetAttribute("TARGETOBJECTTYPE", "ENTITY");
                    XmleForm.SetAttribute("DisplayFormHeading", "True");
                    XmleForm.SetAttribute("DisplayFormBorder", "False");
                    XmleForm.SetAttribute("FormImageAlignment", "Disable");
                    XmleForm.SetAttribute("DisplayAdditionalFieldList", "False");
                    XmleForm.SetAttribute("DisplayMode", m_DisplayMode);
                    // Only TrackChangeHistory depends on the tenant's change management setting;
                    // ShowHighLightedFields and ViewHistoryLinkType are the same in both branches.
                    if (ShowChangeHistory)
                    {
                        XmleForm.SetAttribute("TrackChangeHistory", "True");
                        XmleForm.SetAttribute("ShowHighLightedFields", "False");
                        XmleForm.SetAttribute("ViewHistoryLinkType", "LINK");
                    }
                    else
                    {
                        XmleForm.SetAttribute("TrackChangeHistory", "False");
                        XmleForm.SetAttribute("ShowHighLightedFields", "False");
                        XmleForm.SetAttribute("ViewHistoryLinkType", "LINK");
                    }
                    XmldocForm.AppendChild(XmleForm);
                    //Related Facet info
                    xmlnRelatedFacet = XmldocForm.CreateElement("RELATEDFACETS");
                    // RELATEDFACETS records which type and relationship the form edits; the TYPE
                    // node must have TYPENAME, DESCRIPTION, OBJECTTYPE and PRIMARYKEY children and
                    // a RelationshipName attribute, or the InnerText or Value access throws.
                    xmlnFacetNode = XmldocForm.CreateElement("FACET");
                    ((XmlElement)xmlnFacetNode).SetAttribute("TYPENAME", TypeNode.SelectSingleNode("TYPENAME").InnerText);
                    ((XmlElement)xmlnFacetNode).SetAttribute("TYPEDESCRIPTION", TypeNode.SelectSingleNode("DESCRIPTION").InnerText);
                    ((XmlElement)xmlnFacetNode).SetAttribute("OBJECTTYPE", TypeNode.SelectSingleNode("OBJECTTYPE").InnerText);
                    ((XmlElement)xmlnFacetNode).SetAttribute("PRIMARYKEY", TypeNode.SelectSingleNode("PRIMARYKEY").InnerText);
                    ((XmlElement)xmlnFacetNode).SetAttribute("RELATIONSHIPNAME", TypeNode.Attributes.GetNamedItem("RelationshipName").Value);
                    ((XmlElement)xmlnFacetNode).SetAttribute("RELATEDOBJECTTYPE", "ENTITY");
                    ((XmlElement)xmlnFacetNode).SetAttribute("RELATEDOBJECTNAME", SourceEntity);
                    ((XmlElement)xmlnFacetNode).SetAttribute("RELATIONSHIPTYPE", RelationshipType);
                    // The facet information is attached before the Section, so in the saved file
                    // RELATEDFACETS precedes the single Section element.
                    xmlnRelatedFacet.AppendChild(xmlnFacetNode);                    
                    XmleForm.AppendChild(xmlnRelatedFacet);
                    //Section Creation XML		
                    XmlnSection = XmldocForm.CreateElement("Section");
                    ((XmlElement)XmlnSection).SetAttribute("Heading", "Facet Details");
                    ((XmlElement)XmlnSection).SetAttribute("Order", "1");
                    ((XmlElement)XmlnSection).SetAttribute("ColumnLayout", ColumnLayout);
                    ((XmlElement)XmlnSection).SetAttribute("SectionVisibleMode", "Both");
                    ((XmlElement)XmlnSection).SetAttribute("DisplaySectionHeadingOnDetailPage", "False");
                    ((XmlElement)XmlnSection).SetAttribute("DisplaySectionHeadingOnEditPage", "False");
                    // One Section with Order 1 holds every field; ColumnLayout is copied as given
                    // and decides below whether one or two Column elements are created.
                    XmleForm.AppendChild(XmlnSection);
                }       

                // Gets Fields for TenantName Entities and Only those fields that are Visible and Not Hidden
                // Filters Primary Key and Required Fields.
                // Creates Fields node for TenantName Entities.	 
                XmlnModeColumn = TypeNode.SelectSingleNode("descendant::FIELDCOLLECTION");
                // Without a FIELDCOLLECTION the saved form contains only the Form, RELATEDFACETS
                // and Section elements, and no named hierarchy XML is gathered.
                if (XmlnModeColumn != null)
                {
                    // Columns and counters exist only for a new form; when the file already exists
                    // XmlnColumn1, XmlnColumn2 and XmlnField stay null, which is why every use of
                    // them below sits behind the FormExists guard.
                    if (!FormExists)
                    {
                        XmlnColumn1 = XmldocForm.CreateElement("Column");
                        ((XmlElement)XmlnColumn1).SetAttribute("Order", "1");
                        XmlnSection.AppendChild(XmlnColumn1);
                        // Only the exact string "2" yields a second column; any other ColumnLayout
                        // value, such as "1", places every field in column 1.
                        if (ColumnLayout.Equals("2"))
                        {
                            // Set [Column2]
                            XmlnColumn2 = XmldocForm.CreateElement("Column");
                            ((XmlElement)XmlnColumn2).SetAttribute("Order", "2");
                            XmlnSection.AppendChild(XmlnColumn2);
                        }
                        iFieldCounter = 0;
                        iColumn1 = 0;
                        iColumn2 = 0;
                    }

                    // Inserts a Field nodes with Fields for TenantName Entity.	 
                    XmlnodeFields = XmlnModeColumn.SelectNodes("descendant::FIELD");

                    foreach (XmlNode myNode in XmlnodeFields)
                    {
                        // Skips primary key fields, and also skips any FIELD with no ISPRIMARYKEY
                        // element; the comparison is case-sensitive, so only "TRUE" marks a key.
                        XmlnColumn = myNode.SelectSingleNode("descendant::ISPRIMARYKEY");
                        if (XmlnColumn != null && XmlnColumn.InnerText != "TRUE")
                        {
                            // The counter and the name, display name and type are read only when
                            // building a new form; the counter advances here, before the hidden
                            // check, so hidden fields still use up a sequence number.
                            if (!FormExists)
                            {
                                iFieldCounter++;

                                // Get the [FIELDNAME] element
                                XmlnColumn = myNode.SelectSingleNode("FIELDNAME");
                                if (XmlnColumn != null)
                                {
                                    strFieldName = XmlnColumn.InnerText;
                                }
                                // Display name and type are reset for each field so a missing
                                // DISPLAYNAME or FIELDTYPE leaves them empty instead of carrying
                                // over the previous field's value.
                                strDispName = "";
                                strFieldType = "";
                                // Get the [DISPLAYNAME] element. Used in element <Field Label..
                                XmlnColumn = myNode.SelectSingleNode("DISPLAYNAME");
                                if (XmlnColumn != null)
                                {
                                    strDispName = XmlnColumn.InnerText;
                                }
                                // Get the [FIELDTYPE] element
                                XmlnColumn = myNode.SelectSingleNode("FIELDTYPE");
                                if (XmlnColumn != null)
                                {
                                    strFieldType = XmlnColumn.InnerText;
                                }
                            }

                            // Get the [FIELDUITYPE] element
                            XmlnColumn = myNode.SelectSingleNode("FIELDUITYPE");
                            // This part runs for existing forms too, because the hidden check and
                            // the named hierarchy lookup decide which hierarchies are gathered; a
                            // field with no FIELDUITYPE element is skipped entirely.
                            if (XmlnColumn != null)
                            {
                                strfieldUIType = XmlnColumn.InnerText;
                                // CURRENCYCONTROL, in any letter case, is written to the form as
                                // UIType CURRENCY; the switch further down also sees the mapped
                                // value.
                                if (strfieldUIType.ToUpper().Equals("CURRENCYCONTROL"))
                                {
                                    strfieldUIType = "CURRENCY";
                                }

                                // Leave the Field alone if it is a Hidden Field. 
                                // We don't need to draw the Field in the "Field" nodes.
                                if (!(strfieldUIType.ToUpper().Equals("HIDDEN")))
                                {
                                    //Create Form configuration Fields
                                    if (!FormExists)
                                    {
                                        // Each visible field becomes one Field element whose
                                        // UIType, DisplayMode and relationship attributes tie it
                                        // back to the facet type and relationship recorded in
                                        // RELATEDFACETS.
                                        XmlnField = XmldocForm.CreateNode(XmlNodeType.Element, "Field", "");
                                        ((XmlElement)XmlnField).SetAttribute("Name", strFieldName);
                                        ((XmlElement)XmlnField).SetAttribute("FIELDNAME", strFieldName);
                                        ((XmlElement)XmlnField).SetAttribute("DISPLAYNAME", strDispName);
                                        ((XmlElement)XmlnField).SetAttribute("DataType", strFieldType);
                                        ((XmlElement)XmlnField).SetAttribute("LabelAlign", "right");
                                        ((XmlElement)XmlnField).SetAttribute("LabelValign", "top");
                                        ((XmlElement)XmlnField).SetAttribute("LabelVisible", "True");
                                        ((XmlElement)XmlnField).SetAttribute("Align", "left");
                                        ((XmlElement)XmlnField).SetAttribute("DisplayMode", m_DisplayMode);
                                        ((XmlElement)XmlnField).SetAttribute("UIType", strfieldUIType);
                                        ((XmlElement)XmlnField).SetAttribute("FIELDCONTENTTYPE", "DataField");
                                        ((XmlElement)XmlnField).SetAttribute("OBJECTTYPENAME", TypeNode.SelectSingleNode("TYPENAME").InnerText);
                                        ((XmlElement)XmlnField).SetAttribute("OBJECTTYPE", myNode.SelectSingleNode("OBJECTTYPE").InnerText);
                                        ((XmlElement)XmlnField).SetAttribute("RELATIONSHIPNAME", TypeNode.Attributes.GetNamedItem("RelationshipName").Value);
                                        ((XmlElement)XmlnField).SetAttribute("RELATIONSHIPTYPE", RelationshipType);
                                        // IsMandatory is "Yes" only when ISMANDATORY reads TRUE in
                                        // any letter case; a missing, empty or other value gives
                                        // "No".
                                        if (myNode.SelectSingleNode("ISMANDATORY") != null && !string.IsNullOrEmpty(myNode.SelectSingleNode("ISMANDATORY").InnerText) && myNode.SelectSingleNode("ISMANDATORY").InnerText.ToUpper().Equals("TRUE"))
                                        {
                                            ((XmlElement)XmlnField).SetAttribute("IsMandatory", "Yes");
                                        }
                                        else
                                        {
                                            ((XmlElement)XmlnField).SetAttribute("IsMandatory", "No");
                                        }
                                        // The label falls back to the field name when DISPLAYNAME
                                        // is empty or absent.
                                        if (!String.IsNullOrEmpty(strDispName))
                                        {
                                            ((XmlElement)XmlnField).SetAttribute("Label", strDispName);
                                        }
                                        else
                                        {
                                            ((XmlElement)XmlnField).SetAttribute("Label", strFieldName);
                                        }
                                        // The comparison is case-sensitive, so only a FIELDTYPE of
                                        // exactly FLOAT gets three decimal digits.
                                        if (strFieldType == "FLOAT")
                                        {
                                            ((XmlElement)XmlnField).SetAttribute("DigitsAfterDecimal", "3");
                                        }
                                        // Worked example: visible fields with counters 1, 2, 3 go
                                        // to column 1 order 1, column 2 order 1 and column 1 order
                                        // 2; if field 2 were hidden, fields 1 and 3 would both
                                        // land in column 1 with orders 1 and 2, leaving column 2
                                        // empty.
                                        if (ColumnLayout.Equals("2"))
                                        {
                                            // Set the Order attribute.
                                            // Fields with an odd sequence nos. are added to the first Column 1
                                            // Fields with an even sequence nos. are added to the first Column 2
                                            if (iFieldCounter % 2 == 0)
                                            {
                                                iColumn2++;
                                                ((XmlElement)XmlnField).SetAttribute("Order", iColumn2.ToString());
                                                XmlnColumn2.AppendChild(XmlnField);
                                            }
                                            else
                                            {
                                                iColumn1++;
                                                ((XmlElement)XmlnField).SetAttribute("Order", iColumn1.ToString());
                                                XmlnColumn1.AppendChild(XmlnField);
                                            }
                                        }
                                        else
                                        {
                                            // To Add the Fields in all in 1 column
                                            // Set the Order attribute
                                            ((XmlElement)XmlnField).SetAttribute("Order", iFieldCounter.ToString());
                                            // In single-column layout the Order is the raw
                                            // counter, so orders can have gaps where hidden fields
                                            // were skipped, for example 1 and 3.
                                            XmlnColumn1.AppendChild(XmlnField);
                                        }
                                        // Check UI Type for TreeView, CheckBox, RadioButton, File Binder
                                        switch (strfieldUIType.ToUpper())
                                        {
                                            // Replaces the UIType written above, so a TREEVIEW
                                            // field is saved with UIType MultiSelect.
                                            case "TREEVIEW":
                                                ((XmlElement)XmlnField).SetAttribute("UIType", "MultiSelect");
                                                break;
                                            case "CHECKBOX":
                                            // Check boxes and radio buttons are marked to take
                                            // their options from a named hierarchy.
                                            case "RADIOBUTTON":
                                                ((XmlElement)XmlnField).SetAttribute("UseNamedHierarchy", "Yes");
                                                break;
                                            // File binder fields get fixed binder settings: the
                                            // BINDER configuration, a BINDERLIST layout and no
                                            // description.
                                            case "FILEBINDER":
                                                ((XmlElement)XmlnField).SetAttribute("BinderConfigName", "BINDER");
                                                ((XmlElement)XmlnField).SetAttribute("Layout", "BINDERLIST");
                                                ((XmlElement)XmlnField).SetAttribute("ShowDescription", "false");
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    // Check if the Field is a Named Hierarchy Field Type and obtain the xml.
                                    if (myNode.SelectSingleNode("ISNAMEDHIERARCHY").InnerText == "TRUE")
                                    {
                                        // Every visible field must have an ISNAMEDHIERARCHY
                                        // element, or InnerText throws and the exception is
                                        // rethrown; for an existing form XmlnField is null, which
                                        // the schema lookup tolerates, so hierarchies are still
                                        // gathered.
                                        if (!FormExists)
                                        {
                                            ((XmlElement)XmlnField).SetAttribute("ISNAMEDHIERARCHY", "TRUE");
                                            // SHOWSELECTEDVALUEPATH is set only when NHVALUETYPE
                                            // is present and exactly "Path".
                                            if ((myNode.SelectSingleNode("NHVALUETYPE") != null) && (myNode.SelectSingleNode("NHVALUETYPE").InnerText == "Path"))
                                            {
                                                ((XmlElement)XmlnField).SetAttribute("SHOWSELECTEDVALUEPATH", "true");
                                            }
                                        }
                                        // To get the named hierarchy values.
                                        NamedHeirarchyXML = GetNamedHeirarchyBySchemaID(ObjTMS, myNode.SelectSingleNode("SCHEMAID").InnerText, NamedHeirarchyXML, ref XmlnField);
                                    }
                                    else
                                    {
                                        // Non-hierarchy fields on a new form are marked FALSE
                                        // explicitly, so every created Field carries
                                        // ISNAMEDHIERARCHY.
                                        if (!FormExists)
                                        {
                                            ((XmlElement)XmlnField).SetAttribute("ISNAMEDHIERARCHY", "FALSE");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The folder must exist before the save below; CreateDirectory also creates any
                // missing parent folders.
                if (!Directory.Exists(strXMLFilePath))
                {
                    Directory.CreateDirectory(strXMLFilePath);
                }
                // Checked again rather than reusing FormExists, so the save happens only for a
                // form built in this call and an existing file is left as it is.
                if (!File.Exists(strbuilder.ToString()))
                {
                    // Saves the form xml.	
                    XmldocForm.Save(strbuilder.ToString());
                }
                                  
                // If the FormConfiguration file is not found in the RemoteFacetContent folder, one empty file will be created
                StringBuilder strbldrFormConfigFilePath = null;	// To get the path for the FormConfiguration.xml file
                // Second file: the solution's master FormConfiguration file, which lists every
                // form by name.
                strbldrFormConfigFilePath = new StringBuilder(25);
                strbldrFormConfigFilePath.Append(Welbeza.Solutions.ALSolutionCommon.GetFormConfigurationXMLPath(TenantName, SolutionNameforForm, "FormConfiguration"));
                
                // A missing master file is first created as an empty FormConfiguration element so
                // the closing tag exists for the string replacement below.
                if (!File.Exists(strbldrFormConfigFilePath.ToString()))
                {
                    File.WriteAllText(strbldrFormConfigFilePath.ToString(), "<FormConfiguration>" + "</FormConfiguration>");
                }

                //Reads all the text from file
                string strText = File.ReadAllText(strbldrFormConfigFilePath.ToString());
                // Registration is idempotent: the form is added only if the text has no `
                // Name="<FormName>"` yet; for FormName Rel1 it inserts <Form Name="Rel1"
                // DisplayText="Rel1"/> just before the closing FormConfiguration tag.
                if (!strText.Contains(" Name=\"" + FormName + "\""))
                {
                    // Appendes the new form name in to the end of the file and saves it
                    strText = strText.Replace("</FormConfiguration>", "<Form Name=\"" + FormName + "\" DisplayText=\"" + FormName + "\"/></FormConfiguration>");
                    File.WriteAllText(strbldrFormConfigFilePath.ToString(), strText);
                }

                // Returns the path of the per-facet form file, which the caller can read; the
                // named hierarchy markup comes back through the ref parameter.
                return strbuilder.ToString();

            }
            catch (Exception e)
            {
                // Any failure from file access, path lookup or XML building is rethrown to the
                // caller.
                throw e;
            }
        }

        /// <summary>
        /// Function to get the named Heirarchy By Schema ID.
        /// </summary>
        /// <param name="objTMS">Target Management system Facade</param>
        /// <param name="schemaID">Schema ID for the Named Heirarchy Field.</param>
        /// <param name="NamedHeirarchyXML">XML string that is to be send to the Form.</param>
        /// <returns> Named heirarchy xml</returns>
        private string GetNamedHeirarchyBySchemaID(NHFacade objTMS, string schemaID, string NamedHeirarchyXML, ref XmlNode FormFieldNode)
        {
            // Receives the hierarchy information as XML through the ref parameter; it is only used
            // when the method's return value is empty.
            string NHInfo = "";
            XPathNavigator xpIDNode = null;
            XPathDocument xpdoc = null;
            string NHXML = objTMS.GetAssociatedNamedHierarchy(schemaID, ref NHInfo);

            // The hierarchy ID is read from the first NAMEDHIERARCHYID element anywhere in NHInfo;
            // when NHXML is non-empty or NHInfo is empty, xpIDNode stays null and the accumulated
            // XML is returned unchanged.
            if (string.IsNullOrEmpty(NHXML) && !string.IsNullOrEmpty(NHInfo))
            {
                xpdoc = new XPathDocument(new StringReader(NHInfo));
                xpIDNode = xpdoc.CreateNavigator();
                xpIDNode = xpIDNode.SelectSingleNode("descendant::NAMEDHIERARCHYID");
            }
            // FormFieldNode is null when the form file already exists, so the ID attribute is
            // written only onto Field elements being built in this call, while the tree is still
            // gathered either way.
            if (xpIDNode != null)
            {
                // Added for setting NAMEDHIERARCHYID attribute
                if(FormFieldNode != null) 
                {
                    ((XmlElement)FormFieldNode).SetAttribute("NAMEDHIERARCHYID", xpIDNode.Value);
                }
                // The accumulated string is passed in and replaced by the returned one, so trees
                // from earlier fields are kept.
                NamedHeirarchyXML = GetNamedHeirarchyByNHID(objTMS, xpIDNode.Value, NamedHeirarchyXML);
            }
            return NamedHeirarchyXML;
        }

        /// <summary>
        /// Function to get the Named Heirarchy By NHID.
        /// </summary>
        /// <param name="objTMS">Target Management system Facade</param>
        /// <param name="nhID">Named Hierarchy ID</param>
        /// <param name="NamedHeirarchyXML">Named Hierarchy xml</param>
        /// <returns>Named Hierarchy Xml</returns>
        public string GetNamedHeirarchyByNHID(NHFacade objTMS, string nhID, string NamedHeirarchyXML)
        {
            string NHXML = "", tmpXML = "";

            // Deduplicates by searching the accumulated markup for `NodeData="<id>"`; the closing
            // quote keeps id 4 from matching an existing NodeData="42". A repeated id skips the
            // fetch, tmpXML stays empty and nothing is appended. The accumulated string must not
            // be null, or IndexOf throws.
            if (NamedHeirarchyXML.IndexOf("NodeData=\"" + nhID + "\"") < 0)
            {
                // The values come back through tmpXML; they are used only when the returned string
                // is empty.
                NHXML = objTMS.GetNamedHierarchyValues(nhID,false, ref tmpXML);
            }

            if (string.IsNullOrEmpty(NHXML) && !string.IsNullOrEmpty(tmpXML))
            {
                NHXML = GetNHTreeXML(tmpXML);
                // Appends one more TreeNodes block, so the result can hold several TreeNodes roots
                // one after another, one per distinct hierarchy.
                NamedHeirarchyXML += NHXML;
            }
            return NamedHeirarchyXML;
        }

        /// <summary>
        /// Function to get the Named Hierarchy xml
        /// </summary>
        /// <param name="NamedHierarchyXML">Named Hierarchy Information.</param>
        /// <returns>Named Hierarchy xml</returns>
        public string GetNHTreeXML(string NamedHierarchyXML)
        {
            // Expects the hierarchy as a ROOT document element holding NAME, NAMEDHIERARCHYID,
            // NOOFCHILDREN, optionally DISPLAYTEXTID, and a NAMEDHIERARCHYVALUECOLLECTION of child
            // values.
            StringReader sr = new StringReader(NamedHierarchyXML);
            XPathDocument xpdoc = new XPathDocument(sr);
            XPathNavigator xpnavigator = xpdoc.CreateNavigator();
            XPathNavigator xpRoot = xpnavigator.SelectSingleNode("ROOT");
            XPathNavigator xpName = null;
            XPathNavigator NodeChildCount = null;
            XPathNavigator xpID = null;
            StringBuilder sbNHTable = null;
            string strNamedHierarchy = "";
            int intNoNodes = 0;
            XPathNavigator xpDisplayTextID = null;
            // Without a ROOT element the result is an empty string; with a ROOT that lacks a
            // non-empty NAME or ID it is just an empty TreeNodes pair.
            if (xpRoot != null)
            {
                sbNHTable = new StringBuilder();
                sbNHTable.Append("<TreeNodes>");
                xpName = xpRoot.SelectSingleNode("NAME");
                xpID = xpRoot.SelectSingleNode("NAMEDHIERARCHYID");
                NodeChildCount = xpRoot.SelectSingleNode("NOOFCHILDREN");
                xpDisplayTextID = xpRoot.SelectSingleNode("DISPLAYTEXTID");
                // The root becomes a single TreeNode whose NodeData is the hierarchy ID; that
                // NodeData is what GetNamedHeirarchyByNHID later searches for to skip duplicates.
                if (xpName != null && xpID != null && xpName.InnerXml != "" && xpID.InnerXml != "")
                {
                    sbNHTable.Append("<TreeNode ");
                    sbNHTable.Append("NodeData=\"");
                    sbNHTable.Append(xpID.InnerXml);
                    sbNHTable.Append("\" Text=\"");
                    // The root name goes through ALSpecialCharHandling.TrimAndReplaceSpecialChars
                    // on its text value, unlike child names, which use their escaped InnerXml.
                    sbNHTable.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(xpName.Value));
                    // The root node is written with Checked="2", while every child node written by
                    // CreateTreeNode gets Checked="0".
                    sbNHTable.Append("\" Checked=\"2\" ");
                    // Based on Engine responce we need to make decision for DisplayTextID										
                    if (xpDisplayTextID != null && !string.IsNullOrEmpty(xpDisplayTextID.Value))
                    {
                        sbNHTable.AppendFormat(" DisplayTextID=\"{0}\">", xpDisplayTextID.Value);
                    }
                    else
                    {
                        sbNHTable.AppendFormat(" DisplayTextID=\"\">");
                    }
                    try
                    {
                        // A missing NOOFCHILDREN element throws inside the try, and so does
                        // non-numeric text; both count as zero children, so no child nodes are
                        // looked up.
                        intNoNodes = Convert.ToInt32(NodeChildCount.InnerXml);
                    }
                    catch (Exception)
                    {
                        intNoNodes = 0;
                    }
                    if (intNoNodes > 0)
                    {
                        // Children are found by parent ID, starting with the hierarchy ID as the
                        // parent.
                        sbNHTable.Append(CreateTreeNode(xpRoot, xpID.InnerXml));
                    }
                    sbNHTable.Append("</TreeNode>");
                }
                sbNHTable.Append("</TreeNodes>");
                strNamedHierarchy = sbNHTable.ToString();
            }
            return strNamedHierarchy;
        }
        /// <summary>
        /// Function that creates TreeView Node for a Named Heirarchy.
        /// </summary>
        /// <param name="xpRoot"></param>
        /// <param name="NamedHierarchyID"></param>
        /// <returns></returns>
        private string CreateTreeNode(XPathNavigator xpRoot, string NamedHierarchyID)
        {
            XPathNodeIterator xpNodeIter = null;
            XPathNavigator xpID = null;
            XPathNavigator xpName = null;
            XPathNavigator NodeChildCount = null;
            StringBuilder sbNodes = null;
            XPathNavigator xpDisplayTextID = null;
            int intNoNodes = 0;

            try
            {
                sbNodes = new StringBuilder();
                // The values are a flat list under ROOT and the tree is rebuilt by parent ID: the
                // XPath takes every NAMEDHIERARCHYVALUE whose PARENTID text equals the given ID,
                // and each recursion scans the whole collection again from ROOT.
                xpNodeIter = xpRoot.Select("NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE[PARENTID/text() ='" + NamedHierarchyID + "']");
                while (xpNodeIter.MoveNext())
                {
                    xpName = xpNodeIter.Current.SelectSingleNode("NAME");
                    xpID = xpNodeIter.Current.SelectSingleNode("NAMEDHIERARCHYID");
                    NodeChildCount = xpNodeIter.Current.SelectSingleNode("NOOFCHILDREN");
                    xpDisplayTextID = xpNodeIter.Current.SelectSingleNode("DISPLAYTEXTID");
                    // Values lacking a non-empty NAME or NAMEDHIERARCHYID are dropped along with
                    // their whole subtree, since their children are never looked up.
                    if (xpName != null && xpID != null && xpName.InnerXml != "" && xpID.InnerXml != "")
                    {
                        sbNodes.Append("<TreeNode ");
                        sbNodes.Append("NodeData=\"");
                        sbNodes.Append(xpID.InnerXml);
                        sbNodes.Append("\" Text=\"");
                        // InnerXml keeps entities such as &amp; escaped, so only double quotes
                        // need escaping to keep the attribute valid.
                        sbNodes.Append(xpName.InnerXml.Replace("\"", "&quot;"));
                        sbNodes.Append("\" Checked=\"0\" ");
                        // The below condition checks if the display text id is not null or not empty. If not empty appenda the Display text id else append correspnding empty attribute
                        if (xpDisplayTextID != null && !string.IsNullOrEmpty(xpDisplayTextID.Value))
                        {
                            sbNodes.AppendFormat(" DisplayTextID=\"{0}\">", xpDisplayTextID.Value);
                        }
                        else
                        {
                            sbNodes.AppendFormat(" DisplayTextID=\"\">");
                        }
                        try
                        {
                            // As for the root, a missing or non-numeric NOOFCHILDREN counts as
                            // zero, and a value with zero children is not searched for children
                            // even if some list it as their parent.
                            intNoNodes = Convert.ToInt32(NodeChildCount.InnerXml);
                        }
                        catch (Exception)
                        {
                            intNoNodes = 0;
                        }
                        if (intNoNodes > 0)
                        {
                            // Worked example: with hierarchy ID 10 and values 11 (parent 10) and
                            // 12 (parent 11, NOOFCHILDREN of 11 being 1), the output is a TreeNode
                            // for 11 wrapping a TreeNode for 12.
                            sbNodes.Append(CreateTreeNode(xpRoot, xpID.InnerXml));
                            intNoNodes -= 1;
                        }
                        sbNodes.Append("</TreeNode>");
                    }
                }
                // Any exception at this level discards the siblings built so far and returns an
                // empty string, which the caller still wraps in its own closing TreeNode tag.
                return sbNodes.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Function to get if change management settings is required.
        /// </summary>
        /// <returns>True if change management settings i required. else false.</returns>
        private bool CheckIfChangeManagementIsRequired()
        {
            string changemanagement = null;
            Welbeza.ALCommon objCommon = null;
            objCommon = new Welbeza.ALCommon();
            // Function to get whether change management is enabled or not for the association.
            objCommon.GetTenantSetting(TenantName, "CONFIGURATION/DAMSETTINGS/ENABLECHANGEMANAGEMENT", out changemanagement);      
            // Case-insensitive: "YES" or "yes" turns change tracking on, while a missing, empty or
            // any other value, such as "Y", leaves it off.
            if (!string.IsNullOrEmpty(changemanagement) && changemanagement.ToUpper() == "YES")
            {
                return true;
            }
            return false;
        }
    }
}

/*
 * Builds the form control's child controls from two XML documents: input XML with field values and
 * filters, and configuration XML with sections, columns and an action bar. FormRender loads both,
 * either from a tenant path or from inline text held in ViewState. It reads filter and
 * display-mode settings, may emit a hidden Flash object with loading overlays for conditional
 * display, and then walks the configured sections in numeric Order through RenderSection and
 * RenderColumns. A started section waits in the Sections array and joins ItemContainer only when
 * the next headed section starts or the loop ends, so SectionIndex, Sections and FieldsPerSection
 * are shared state across these calls. A filter change calls UpdateInputXML and forces the child
 * controls to be built again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web;
using CKEditor.NET;
using Welbeza.Solutions;
using Welbeza.CustomControls.HelperClasses;

namespace Welbeza.CustomControls
{
    #region Form Control

    public partial class Form : SquareBlankSection
    {
        #region Render Form

        /// <summary>
        /// Builds the whole form from ViewState["InputXML"] and ViewState["ConfigurationXML"]. When
        /// there is no input XML, it only sets the default title, border and image settings for an
        /// empty form.
        /// </summary>
        private void FormRender()
        {
            //if input xml is available
            if (((string)ViewState["InputXML"]) != null)
            {
                #region Variable Declarations and Initializations

                // These settings for the extra section of unconfigured fields keep their defaults
                // unless DisplayAdditionalFieldList is TRUE, which means a heading is shown, there
                // is no border and the layout has two columns.
                string strAdditionalSectionNames = null;
                bool blnDisplayAdditionalSectionHeading = true;
                bool blnDisplayAdditionalSectionBorder = false;
                string strAddSectionImgAlign = null;
                int iAdditionalSectionLayout = 2;
                StringBuilder strFormNameTag = null;
                List<string> lstAdditionalFieldNames = null;

                if (InputXMLType == InputType.XMLPath)// if input xml is path type
                {
                    // TenantName must be known before the path is built, because the
                    // "\$ALTENANTNAME$\" segment of the stored path is replaced with
                    // "\<TenantName>\".
                    if (string.IsNullOrEmpty(SessionID) || string.IsNullOrEmpty(TenantName))
                    {
                        PopulateSessionVariables();
                    }
                    xpInputdoc = new XPathDocument(((string)ViewState["InputXML"]).Replace("\\$ALTENANTNAME$\\", "\\" + TenantName + "\\"));
                }
                else // if inputxml is in innerxml type
                {
                    // In InnerXML mode the ViewState value is the XML text itself, not a path.
                    xpInputdoc = new XPathDocument(new System.IO.StringReader(((string)ViewState["InputXML"])));
                }

                XPathNavigator InputNav = xpInputdoc.CreateNavigator();
                // DataInputNav keeps this navigator after rendering, even though the local
                // variables are cleared at the end.
                this.DataInputNav = InputNav;
                // SelectSingleNode returns null when there is no FieldList root, so the attribute
                // is read only when the root exists.
                if (InputNav.SelectSingleNode("FieldList") != null)
                {
                    this.ChangeObjectID = InputNav.SelectSingleNode("FieldList").GetAttribute("TargetObjectID", "");
                }

                // Every later step that needs field data or filters checks this navigator for
                // null, and it is null when the input has no FieldList root.
                XPathNavigator xpInputFieldListnav = InputNav.SelectSingleNode("FieldList");
                if (xpInputFieldListnav != null)
                {
                    // FormName has to be read here, before the configuration path and the Form
                    // lookup, because both are built from it.
                    this.FormName = xpInputFieldListnav.GetAttribute("FormName", "");
                }

                // This runs for both input types, so the download paths below always have a tenant
                // and session to work with.
                if (string.IsNullOrEmpty(SessionID) || string.IsNullOrEmpty(TenantName))
                {
                    PopulateSessionVariables();
                }

                // There is one physical folder and one matching HTTP address per tenant and
                // session. The temporary XML files are written to the first, and the Flash movie
                // reads them through the second.
                this.DownloadFilePath = ALSolutionCommon.GetDownloadFilePath(TenantName, SessionID);
                this.HttpDownloadFilePath = ALSolutionCommon.GetHTTPDownloadFilePath(TenantName, SessionID);

                // The GUID is created once and kept in ViewState, so every postback reuses the
                // same "<guid>_FormConfig.xml" file name for this control.
                if (ViewState["ConfigFileGuid"] == null)
                {
                    ViewState["ConfigFileGuid"] = Guid.NewGuid().ToString();
                }
                TempFormXMLPath = DownloadFilePath + (string)ViewState["ConfigFileGuid"] + "_FormConfig.xml";

                //if input xml is there. Set PrimaryKeyValue in case filter is available in input xml
                #region Getting CurrentFilterid and PrimarykeyValue

                if (xpInputFieldListnav != null)
                {
                    // The FilterList element is handed on as XML text, so the filter input type is
                    // always InnerXML here.
                    Filter_InputXMLType = "InnerXML";
                    if (xpInputFieldListnav.SelectSingleNode("FilterList") != null)
                    {
                        this.ShowFilter = true;
                        Filter_InputXML = xpInputFieldListnav.SelectSingleNode("FilterList").OuterXml;
                        // This selects the filter whose Value equals the current filter value,
                        // quoted for XPath by ALXmlUtil.GetXpathValueString. If no filter matches,
                        // PrimaryKeyValue and ResetBinders keep whatever they held.
                        XPathNavigator xpFilterValues = xpInputFieldListnav.SelectSingleNode("FilterList/Filter [@Value=" + ALXmlUtil.GetXpathValueString(base.CurrentFilterValue) + "]");
                        if (xpFilterValues != null)
                        {
                            PrimaryKeyValue = xpFilterValues.GetAttribute("PrimaryKey", "");
                        }
                        if (xpFilterValues != null)
                        {
                            // If a filter has a Visited attribute of "NO", or no Visited attribute
                            // at all, binders are reset. Any other value, such as "YES", leaves
                            // ResetBinders unchanged.
                            if (xpFilterValues.GetAttribute("Visited", "") == "NO" || xpFilterValues.GetAttribute("Visited", "") == "")
                            {
                                ResetBinders = true;
                            }
                        }
                    }
                    // Form_FilterChange is subscribed whenever a FieldList exists, even when no
                    // FilterList is present.
                    base.FilterChange += new EventHandler(Form_FilterChange);
                }

                #endregion
                #endregion

                #region Config XML

                if (this.ConfigurationXMLType == InputType.XMLPath)
                {
                    #region  File
                    // When no configuration path is stored yet, it is built from the form name.
                    // For example, a FormName of "Contact" gives "Contact_FormConfiguration". The
                    // result is stored in ViewState so later postbacks reuse it.
                    if ((string)ViewState["ConfigurationXML"] == null)
                    {
                        strFormNameTag = new StringBuilder(16);
                        strFormNameTag.Append(this.FormName + "_FormConfiguration");
                        this.ViewState["ConfigurationXML"] = ALSolutionCommon.GetFormConfigurationXMLPath(this.TenantName, this.SolutionName, strFormNameTag.ToString());
                    }

                    // This uses the same tenant-segment replacement as the input path.
                    xpConfigdoc = new XPathDocument(((string)ViewState["ConfigurationXML"]).Replace("\\$ALTENANTNAME$\\", "\\" + TenantName + "\\"));
                    #endregion
                }
                else
                {
                    #region Stream
                    xpConfigdoc = new XPathDocument(new System.IO.StringReader(((string)ViewState["ConfigurationXML"])));
                    #endregion
                }
                XPathNavigator configNav = xpConfigdoc.CreateNavigator();

                #endregion               

                #region Section Loop    

                if (xpInputFieldListnav != null)
                {
                    // DisplayMode is stored in upper case and compared with "READONLY" and "EDIT"
                    // from here on. Any other value, including empty, takes the non-READONLY path
                    // in this method, but RenderSection then shows no section headings.
                    ViewState["DisplayMode"] = xpInputFieldListnav.GetAttribute("DisplayMode", "").ToUpper();
                    // IsCondDisplayPresent is passed by ref and read straight after this call, so
                    // the call decides whether the conditional-display block below runs.
                    PouplateSectionInfoClass(ref configNav, ref InputNav, ref IsCondDisplayPresent);
                    if (IsCondDisplayPresent)
                    {
                        #region Form FlashFile

                        // The div and object are created with ID-based names such as
                        // "Div_objectag_<ID>" and "<ID>_CondValidationActionScript". The object is
                        // a 1x1 pixel Flash movie, and its version query comes from
                        // ALSolutionCommon.AppendLastModifiedOn.
                        this.Controls.Add(new LiteralControl("<div id='Div_objectag_" + this.ID + "' style='position:absolute'>"));
                        this.Controls.Add(new LiteralControl("<object id='" + this.ID + "_CondValidationActionScript'" + " type='application/x-shockwave-flash' width='1px' height='1px' data='" + ALSolutionCommon.AppendLastModifiedOn("/" + TenantName + "/common/swf/FormControlActionScript.swf") + "'>"));

                        string strFormControlXMLPath = null;
                        string httpFormXMLPath;
                        if (ConfigurationXMLType == InputType.InnerXML)
                        {
                            // The Flash movie reads the configuration over HTTP, so it is copied
                            // into the session download folder. Inline XML is rewritten on every
                            // render, but a file-based configuration is copied only when no copy
                            // exists yet under this control's GUID.
                            System.IO.File.WriteAllText(TempFormXMLPath, (string)ViewState["ConfigurationXML"]);
                        }
                        else
                        {
                            if (!System.IO.File.Exists(TempFormXMLPath))
                            {
                                System.IO.File.Copy(((string)ViewState["ConfigurationXML"]).Replace("\\$ALTENANTNAME$\\", "\\" + TenantName + "\\"), TempFormXMLPath);
                            }
                        }
                        httpFormXMLPath = HttpDownloadFilePath + (string)ViewState["ConfigFileGuid"] + "_FormConfig.xml";

                        // This builds the flashvars query string,
                        // "FormClientID=<ClientID>&ConfigXMLPath=<url>&CondSectionInfoXMLPath=<url>&CurrentFilterValue=<value>".
                        // The last value stays empty when there is no current filter.
                        strFormControlXMLPath = "FormClientID=";
                        strFormControlXMLPath = strFormControlXMLPath + ClientID;
                        strFormControlXMLPath = strFormControlXMLPath + "&" + "ConfigXMLPath=" + httpFormXMLPath + "&";
                        // Unlike the configuration file, this name gets a new GUID on every
                        // render. CondSectionInfoXMLPath gives the physical file and the next line
                        // gives the HTTP address for the same name.
                        Guid gCondSectionInfoXMLPathGuid = System.Guid.NewGuid();
                        string sCondSectionInfoXMLPathGuid = gCondSectionInfoXMLPathGuid.ToString();
                        this.CondSectionInfoXMLPath = DownloadFilePath + sCondSectionInfoXMLPathGuid + "_CondSectionInfoXML.xml";
                        string httpCondSectionInfoXMLPath = HttpDownloadFilePath + sCondSectionInfoXMLPathGuid + "_CondSectionInfoXML.xml";
                        strFormControlXMLPath = strFormControlXMLPath + "CondSectionInfoXMLPath=" + httpCondSectionInfoXMLPath;
                        if (string.IsNullOrEmpty(CurrentFilterValue))
                        {
                            strFormControlXMLPath = strFormControlXMLPath + "&" + "CurrentFilterValue=";
                        }
                        else
                        {
                            // The value is URL-escaped because it sits inside the query string,
                            // and then attribute-encoded because it sits inside a single-quoted
                            // HTML attribute. For example, "a b&c" becomes "a%20b%26c".
                            strFormControlXMLPath = strFormControlXMLPath + "&" + "CurrentFilterValue=" + HttpUtility.HtmlAttributeEncode(Uri.EscapeDataString(CurrentFilterValue));
                        }

                        // allowscriptaccess is limited to samedomain, and a transparent wmode
                        // keeps the movie from painting over the page.
                        this.Controls.Add(new LiteralControl("<param name='allowscriptaccess' value='samedomain' />"));
                        this.Controls.Add(new LiteralControl("<param name='wmode' value='transparent' />"));
                        this.Controls.Add(new LiteralControl("<param name='movie' value='" + ALSolutionCommon.AppendLastModifiedOn("/" + TenantName + "/common/swf/FormControlActionScript.swf") + "' />"));
                        this.Controls.Add(new LiteralControl("<param name='flashvars' value='" + strFormControlXMLPath + "'/>"));
                        this.Controls.Add(new LiteralControl("</object></div>"));

                        // These hidden elements are named by ClientID. One is a processing message
                        // box with the theme's animated image, one is a fader div at z-index 20
                        // under it, and the third is a hidden flag input that starts at "0".
                        this.Controls.Add(new LiteralControl("<div style=\"position:absolute;display:none;z-index:21;\">"));
                        this.Controls.Add(new LiteralControl("<div id='Messagebox_" + ClientID + "' style=\"position:relative;display:none;z-index:21;\" class='AGMessage'>"));
                        this.Controls.Add(new LiteralControl("<table style=\"width:100%; height:100%;\" cellpadding='0' cellspacing='0' border='0'><tr><td width='100%' align='center' valign='middle'>"));
                        this.Controls.Add(new LiteralControl("<img src=\"/" + TenantName + "/App_Themes/" + ThemeName + "/images/Processing_Ani_Transparent_Big.gif\"/>"));
                        this.Controls.Add(new LiteralControl("</td></tr></table>"));
                        this.Controls.Add(new LiteralControl("</div></div>"));
                        this.Controls.Add(new LiteralControl("<div id='Fader_" + ClientID + "' style=\"position:absolute;display:none;z-index:20;\" class='AGPageMessage'></div>"));

                        this.Controls.Add(new LiteralControl("<input type='hidden' id='IsHideDataLoadingExecuted_" + ClientID + "' value='0'/>"));
                        #endregion
                    }
                    //input xml is not null. Note: inputxml might be null if form is in add mode. In that case, there will not be any fields to populate

                    XPathNavigator xpFormnav = null;
                    // The Form element is looked up first under a FormConfiguration root and then
                    // as a root-level Form. If neither matches FormName, nothing after this point
                    // is rendered.
                    xpFormnav = configNav.SelectSingleNode("FormConfiguration/Form [@Name='" + FormName + "']");
                    if (xpFormnav == null)
                    {
                        xpFormnav = configNav.SelectSingleNode("Form [@Name='" + FormName + "']");
                    }
                    if (xpFormnav != null)
                    {
                        #region Set Visual Properties of Form control
                        #region Track Change History
                        // Change tracking is off when the attribute is empty or "false" in any
                        // case. Any other text, such as "yes", turns it on.
                        if (String.IsNullOrEmpty(xpFormnav.GetAttribute("TrackChangeHistory", "")))
                        {
                            this.TrackChangeHistoryFlag = false;
                        }
                        else if (xpFormnav.GetAttribute("TrackChangeHistory", "").ToUpper() == "FALSE")
                        {
                            this.TrackChangeHistoryFlag = false;
                        }
                        else
                        {
                            this.TrackChangeHistoryFlag = true;
                        }
                        #endregion

                        #region Show Highlighted Fields
                        // This uses the same rule as TrackChangeHistory: off for empty or "false",
                        // on for anything else.
                        if (String.IsNullOrEmpty(xpFormnav.GetAttribute("ShowHighLightedFields", "")))
                        {
                            this.ShowHighLightedFieldsFlag = false;
                        }
                        else if (xpFormnav.GetAttribute("ShowHighLightedFields", "").ToUpper() == "FALSE")
                        {
                            this.ShowHighLightedFieldsFlag = false;
                        }
                        else
                        {
                            this.ShowHighLightedFieldsFlag = true;
                        }
                        #endregion

                        #region Display Form Border
                        // The border is on by default and is turned off only by "false" in any
                        // case.
                        if (xpFormnav.GetAttribute("DisplayFormBorder", "").ToUpper() == "FALSE")
                        {
                            base.DisplayBorder = false;
                        }
                        else
                        {
                            base.DisplayBorder = true;
                        }
                        #endregion

                        #region Display Form Heading
                        // When DisplayFormHeadingPropFlag is false, the configuration attribute
                        // decides whether the heading shows. Otherwise the control's own
                        // DisplayFormHeading property decides. Both branches then set the heading
                        // text and image alignment the same way.
                        if (!DisplayFormHeadingPropFlag)
                        {
                            if (xpFormnav.GetAttribute("DisplayFormHeading", "").ToUpper() == "FALSE")
                            {
                                base.TitleBarVisible = false;
                            }
                            else
                            {
                                // The heading is replaced with the localized DisplayText only
                                // while it still holds one of the two default texts. A heading set
                                // explicitly on the control is kept.
                                if (base.SectionHeading.ToUpper() == "SQUARE BLANK SECTION CONTROL")
                                {
                                    base.SectionHeading = Localization.GetStringEx("ALResource", TenantName, "DisplayTextID", "DisplayText",
                                    null, xpFormnav, base.PlaceHoldersForLocalization);
                                }
                                else if (base.SectionHeading.ToUpper() == "FORM CONTROL")
                                {
                                    base.SectionHeading = Localization.GetStringEx("ALResource", TenantName, "DisplayTextID", "DisplayText",
                                    null, xpFormnav, base.PlaceHoldersForLocalization);
                                }
                                base.TitleBarVisible = true;
                                // An empty FormImageAlignment leaves the base alignment unchanged.
                                // "DISABLE" selects IsImage, "LEFT" selects left, and any other
                                // value, such as "CENTER", selects right.
                                if (xpFormnav.GetAttribute("FormImageAlignment", "").ToUpper() != "")
                                {
                                    if (xpFormnav.GetAttribute("FormImageAlignment", "").ToUpper() == "DISABLE")
                                    {
                                        base.ImageAlignment = SquareBlankSection.m_ImageAlignment.IsImage;
                                    }
                                    else if (xpFormnav.GetAttribute("FormImageAlignment", "").ToUpper() == "LEFT")
                                    {
                                        base.ImageAlignment = SquareBlankSection.m_ImageAlignment.ImgAlignLeft;
                                    }
                                    else
                                    {
                                        base.ImageAlignment = SquareBlankSection.m_ImageAlignment.ImgAlignRight;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (!DisplayFormHeading)
                            {
                                base.TitleBarVisible = false;
                            }
                            else
                            {
                                if (base.SectionHeading.ToUpper() == "SQUARE BLANK SECTION CONTROL")
                                {
                                    base.SectionHeading = Localization.GetStringEx("ALResource", TenantName, "DisplayTextID", "DisplayText",
                                    null, xpFormnav, base.PlaceHoldersForLocalization);
                                }
                                else if (base.SectionHeading.ToUpper() == "FORM CONTROL")
                                {
                                    base.SectionHeading = Localization.GetStringEx("ALResource", TenantName, "DisplayTextID", "DisplayText",
                                    null, xpFormnav, base.PlaceHoldersForLocalization);
                                }
                                base.TitleBarVisible = true;
                                if (xpFormnav.GetAttribute("FormImageAlignment", "").ToUpper() != "")
                                {
                                    if (xpFormnav.GetAttribute("FormImageAlignment", "").ToUpper() == "DISABLE")
                                    {
                                        base.ImageAlignment = SquareBlankSection.m_ImageAlignment.IsImage;
                                    }
                                    else if (xpFormnav.GetAttribute("FormImageAlignment", "").ToUpper() == "LEFT")
                                    {
                                        base.ImageAlignment = SquareBlankSection.m_ImageAlignment.ImgAlignLeft;
                                    }
                                    else
                                    {
                                        base.ImageAlignment = SquareBlankSection.m_ImageAlignment.ImgAlignRight;
                                    }
                                }
                            }
                        }
                        #endregion
                        #endregion
                        // The value is stored in upper case and compared with "TRUE".
                        // ButtonsPresent is stored as read and upper-cased only when it is
                        // checked. GetAttribute returns an empty string for a missing attribute,
                        // so neither value is null.
                        this.ViewState["DisplayAdditionalFieldList"] = xpFormnav.GetAttribute("DisplayAdditionalFieldList", "").ToUpper();
                        this.ViewState["ButtonsPresent"] = xpFormnav.GetAttribute("ButtonsPresent", "");

                        if ((string)this.ViewState["DisplayAdditionalFieldList"] == "TRUE")
                        {
                            lstAdditionalFieldNames = new List<string>();

                            // The names of the additional sections are kept in upper case and
                            // passed on unchanged to RenderAdditionalFields.
                            strAdditionalSectionNames = xpFormnav.GetAttribute("AdditionalSectionName", "").ToUpper();

                            #region Display Additional Section Heading
                            // The attribute checked depends on the mode:
                            // DisplayAddSectionHeadingOnDetailPage for READONLY, and the edit-page
                            // attribute for every other mode. An empty or unparsable value, such
                            // as "yes", keeps the heading on.
                            blnDisplayAdditionalSectionHeading = true;
                            if (this.ViewState["DisplayMode"] != null)
                            {
                                if ((string)this.ViewState["DisplayMode"] == "READONLY")
                                {
                                    if (!String.IsNullOrEmpty(xpFormnav.GetAttribute("DisplayAddSectionHeadingOnDetailPage", "")))
                                    {
                                        if (!bool.TryParse(xpFormnav.GetAttribute("DisplayAddSectionHeadingOnDetailPage", ""), out blnDisplayAdditionalSectionHeading))
                                        {
                                            blnDisplayAdditionalSectionHeading = true;
                                        }
                                    }
                                }
                                else
                                {
                                    if (!String.IsNullOrEmpty(xpFormnav.GetAttribute("DisplayAddSectionHeadingOnEditPage", "")))
                                    {
                                        if (!bool.TryParse(xpFormnav.GetAttribute("DisplayAddSectionHeadingOnEditPage", ""), out blnDisplayAdditionalSectionHeading))
                                        {
                                            blnDisplayAdditionalSectionHeading = true;
                                        }
                                    }
                                }
                            }
                            #endregion

                            strAddSectionImgAlign = xpFormnav.GetAttribute("AddSectionImageAlignment", "").ToUpper();

                            #region Dispaly Add Section Borders
                            // The border stays off unless the attribute parses as true.
                            // bool.TryParse accepts "true" and "false" in any case, and any other
                            // text falls back to false.
                            blnDisplayAdditionalSectionBorder = false;
                            if (!String.IsNullOrEmpty(xpFormnav.GetAttribute("DisplayAddSectionBorder", "")))
                            {
                                if (!bool.TryParse(xpFormnav.GetAttribute("DisplayAddSectionBorder", ""), out blnDisplayAdditionalSectionBorder))
                                {
                                    blnDisplayAdditionalSectionBorder = false;
                                }
                            }
                            #endregion

                            // The column count defaults to 2. A value of "3" gives 3, and a
                            // non-numeric value such as "two" falls back to 2.
                            iAdditionalSectionLayout = 2;
                            if (!string.IsNullOrEmpty(xpFormnav.GetAttribute("AdditionalSectionColumnLayOut", "")))
                            {
                                if (!int.TryParse(xpFormnav.GetAttribute("AdditionalSectionColumnLayOut", ""), out iAdditionalSectionLayout))
                                {
                                    iAdditionalSectionLayout = 2;
                                }
                            }
                        }

                        XPathNodeIterator iter = null;
                        XPathExpression conditional_expr_secs = null;
                        // FieldInfo and MaxCountInfoCls are rebuilt in every mode, before the
                        // mode-specific setup.
                        FieldInfo = new List<Field>();
                        MaxCountInfoCls = new List<MaxCountInfo>();
                        if ((string)this.ViewState["DisplayMode"] == "READONLY")
                        {
                            // This first expression only counts the sections that can start a new
                            // SquareBlankSection, so the Sections array can be sized. It matches
                            // sections visible in READONLY or BOTH mode, or with no mode, whose
                            // detail-page heading flag is TRUE or absent. The translate calls make
                            // the comparison case-insensitive.
                            conditional_expr_secs = System.Xml.XPath.XPathExpression.Compile("Section[((translate(@SectionVisibleMode, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='READONLY' or translate(@SectionVisibleMode, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='BOTH' or not(@SectionVisibleMode)) and (translate(@DisplaySectionHeadingOnDetailPage, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE' or not(@DisplaySectionHeadingOnDetailPage)))]");
                            iter = xpFormnav.Select(conditional_expr_secs);
                        }
                        else
                        {
                            // The focus state and all per-control indexes and lists are reset in
                            // every mode but READONLY, whose path builds no input controls. Other
                            // modes count the EDIT sections, as the section loop below selects them.
                            SetFocus = true;
                            SetFocusIndex = -1;
                            SetFocusUIType = null;
                            ValidatorInfo = new List<Validator>();
                            #region Initialize lists and set indexes
                            // The calendar section table and the custom validator list are created
                            // only when null, so they carry over between renders. The other lists
                            // here are replaced on every non-READONLY render.
                            if (HT_Calendar_SectionIndexID == null)
                            {
                                HT_Calendar_SectionIndexID = new Hashtable();
                            }
                            this.CalendarDependencyInfo = new List<CalendarDependencies>();
                            if (CustomValidatorInfo == null)
                            {
                                CustomValidatorInfo = new List<CustomValidator>();
                            }

                            // This is the edit-mode count: sections visible in EDIT or BOTH mode,
                            // or with no mode, whose edit-page heading flag is TRUE or absent.
                            conditional_expr_secs = System.Xml.XPath.XPathExpression.Compile("Section[((translate(@SectionVisibleMode, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='EDIT' or translate(@SectionVisibleMode, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='BOTH' or not(@SectionVisibleMode)) and (translate(@DisplaySectionHeadingOnEditPage, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE' or not(@DisplaySectionHeadingOnEditPage)))]");
                            iter = xpFormnav.Select(conditional_expr_secs);

                            EditBoxIndex = 0;
                            TextAreaIndex = 0;
                            URLIndex = 0;
                            DDLIndex = 0;
                            JCALIndex = 0;
                            JRangeCalIndex = 0;
                            // MSIndex and SpecialTypeIndex start at 1, and every other control
                            // index starts at 0.
                            MSIndex = 1;
                            BtnIndex = 0;
                            SpecialTypeIndex = 1;
                            CurrencyIndex = 0;
                            BinderIndex = 0;
                            RadioBtnIndex = 0;
                            ChkBoxIndex = 0;
                            FieldSel_CheckBoxIndex = 0;
                            SelAllCBIndex = 0;
                            UserNameSuggestionBoxIndex = 0;
                            MultiEntitySuggestionBoxIndex = 0;
                            ALTimePickerIndex = 0;
                            ALFileUploadComponentIndex = 0;
                            MaxCountLblIndex = 0;
                            RichTextEditorIndex = 0;
                            SelectEditOptionIndex = 0;

                            EditBoxList = new List<TextBox>();
                            TextAreaList = new List<TextBox>();
                            DDList = new List<DropDownList>();
                            JCalList = new List<JCalendar>();
                            JRangeCalList = new List<JRangeCalendar>();
                            CurrencyList = new List<Currency>();
                            URLList = new List<URL>();
                            BinderList = new List<Binder>();
                            RadioBtnList = new List<RadioButtonList>();
                            ChkBoxList = new List<CheckBoxList>();
                            SelAllCBList = new List<CheckBox>();
                            FieldSel_CheckBoxList = new List<CheckBox>();
                            UserNameSuggestionBox = new List<ALSuggestionBox>();
                            MultiEntitySuggestionBox = new List<ALSuggestionBox>();
                            ALTimePickers = new List<ALTimePicker>();
                            ALFileUploadComponent = new List<FileUploadComponent>();
                            MaxCountLbl = new List<Label>();
                            RichTextEditor = new List<CKEditorControl>();
                            SelectEditOption = new List<SelectAndEditOption>();
                            #endregion
                        }

                        // The list-component and sub-form collections are reset in every display
                        // mode, including READONLY.
                        ListComponentIndex = 0;
                        ListComponentList = new List<object>();
                        SubFormindex = 0;
                        SubFormList = new List<Form>();  

                        // Each counted section gets one slot, plus one more for the
                        // additional-fields section. For example, 3 counted sections with
                        // DisplayAdditionalFieldList TRUE give 4 slots, indexes 0 to 3.
                        // RenderSection writes at SectionIndex+1, so it needs these slots.
                        if ((string)this.ViewState["DisplayAdditionalFieldList"] == "TRUE")
                        {
                            Sections = new SquareBlankSection[iter.Count + 1];
                            FieldsPerSection = new int[iter.Count + 1];
                        }
                        else
                        {
                            Sections = new SquareBlankSection[iter.Count];
                            FieldsPerSection = new int[iter.Count];
                        }
                        conditional_expr_secs = null;
                        iter = null;

                        #region Accessing Input XML Path

                        XPathExpression conditional_expr = null;
                        if ((string)this.ViewState["DisplayMode"] == "READONLY")
                        {
                            // This second expression selects every section visible in the current
                            // mode, whatever its heading flag, so that sections without a heading
                            // still render their columns into the current pending section.
                            conditional_expr = System.Xml.XPath.XPathExpression.Compile("Section[(translate(@SectionVisibleMode, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='READONLY' or translate(@SectionVisibleMode, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='BOTH' or not(@SectionVisibleMode))]");
                        }
                        else
                        {
                            conditional_expr = System.Xml.XPath.XPathExpression.Compile("Section[(translate(@SectionVisibleMode, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='EDIT' or translate(@SectionVisibleMode, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='BOTH' or not(@SectionVisibleMode))]");
                        }
                        // Sections are sorted by Order as numbers using the current culture.
                        // Orders 10, 2 and 1 are therefore rendered as 1, 2, 10, not in the text
                        // order 1, 10, 2.
                        conditional_expr.AddSort("@Order", XmlSortOrder.Ascending, XmlCaseOrder.None, ALCommon.GetCurrentCulture(), XmlDataType.Number);
                        iter = xpFormnav.Select(conditional_expr);
                        conditional_expr = null;
                        #endregion

                        XPathNavigator xpSectionnav = null;
                        // A value of -1 means no SquareBlankSection has been started yet.
                        // RenderSection advances it by ref each time a headed section begins.
                        int SectionIndex = -1;
                        int iIndex = 0;
                        // In READONLY mode with change tracking on, the view-history section is
                        // added before any configured section.
                        if ((string)this.ViewState["DisplayMode"] == "READONLY" && TrackChangeHistoryFlag)
                        {
                            AddViewHistorySection();
                        }
                        while (iter.MoveNext())
                        {
                            xpSectionnav = iter.Current;
                            // Order must be an integer starting at 1, because it indexes
                            // lst_ConditionalSectionInfo directly. For example, Order "3" reads
                            // entry 2. A missing or non-numeric Order makes int.Parse throw.
                            iIndex = int.Parse(xpSectionnav.GetAttribute("Order", "")) - 1;
                            // Sections whose conditional SectionMode is "HIDDEN", in any case, are
                            // skipped entirely.
                            if (xpSectionnav != null && (lst_ConditionalSectionInfo[iIndex].SectionMode.ToUpper() != "HIDDEN"))
                            {
                                RenderSection(ref xpSectionnav, ref SectionIndex, ref xpInputFieldListnav, lst_ConditionalSectionInfo[iIndex]);
                                xpSectionnav = null;
                            }
                        }

                        // After the loop, the last pending section still has to be added to
                        // ItemContainer. The separator row goes before every section except the
                        // one at index 0. When ShowConfiguredFields is off, a section with a
                        // FieldsPerSection count of 0 is dropped.
                        if ((string)this.ViewState["DisplayAdditionalFieldList"] == "TRUE")
                        {
                            if (SectionIndex != -1)
                            {
                                // When the additional heading is off, the last section is not
                                // added here. SectionIndex is passed on by ref to
                                // RenderAdditionalFields as it stands.
                                if (blnDisplayAdditionalSectionHeading)
                                {
                                    if (ShowConfiguredFields)
                                    {
                                        if (SectionIndex != 0)
                                        {
                                            ItemContainer.Controls.Add(new LiteralControl((sbRowPerSection).ToString())); 
                                        }
                                        ItemContainer.Controls.Add(Sections[SectionIndex]);
                                    }
                                    else
                                    {
                                        if (FieldsPerSection[SectionIndex] > 0)
                                        {
                                            if (SectionIndex != 0)
                                            {
                                                ItemContainer.Controls.Add(new LiteralControl((sbRowPerSection).ToString())); 
                                            }
                                            ItemContainer.Controls.Add(Sections[SectionIndex]);
                                        }
                                    }
                                }
                            }
                            iter = null;
                            // This collects the Name of every configured field in every section of
                            // the form, regardless of visibility mode. The list is passed to
                            // RenderAdditionalFields as the configured field names.
                            iter = xpFormnav.Select("Section/Column/Field");
                            while (iter.MoveNext())
                            {
                                lstAdditionalFieldNames.Add(iter.Current.GetAttribute("Name", ""));
                            }
                            iter = null;

                            RenderAdditionalFields(ref xpInputFieldListnav, ref SectionIndex, ref strAdditionalSectionNames, ref iAdditionalSectionLayout, ref lstAdditionalFieldNames, blnDisplayAdditionalSectionHeading, blnDisplayAdditionalSectionBorder, strAddSectionImgAlign);
                        }
                        else
                        {
                            if (SectionIndex != -1)
                            {
                                if (ShowConfiguredFields)
                                {
                                    if (SectionIndex != 0)
                                    {
                                        ItemContainer.Controls.Add(new LiteralControl((sbRowPerSection).ToString())); 
                                    }
                                    ItemContainer.Controls.Add(Sections[SectionIndex]);
                                }
                                else
                                {
                                    if (FieldsPerSection[SectionIndex] > 0)
                                    {
                                        if (SectionIndex != 0)
                                        {
                                            ItemContainer.Controls.Add(new LiteralControl((sbRowPerSection).ToString())); 
                                        }
                                        ItemContainer.Controls.Add(Sections[SectionIndex]);
                                    }
                                }
                            }
                        }

                        // The action bar is added only when ButtonsPresent is "true" in any case,
                        // ShowActionBar is set, and the Form element has an ActionBar child.
                        if (((string)this.ViewState["ButtonsPresent"]).ToUpper() == "TRUE" && ShowActionBar == true)
                        {
                            XPathNavigator xpActionBarnav = xpFormnav.SelectSingleNode("ActionBar");
                            if (xpActionBarnav != null)
                            {
                                AddActionBar(xpActionBarnav);
                            }
                            xpActionBarnav = null;
                        }
                    }
                    xpFormnav = null;
                }
                #endregion
                // Once rendering is done, the local navigators and the document fields are set to
                // null.
                xpInputFieldListnav = null;
                configNav = null;
                xpConfigdoc = null;
                InputNav = null;
                xpInputdoc = null;
                
            }
            #region Input XML is NULL, then Form is used to display No Record found message
            else
            {
                // With no input XML, the default heading is changed to "Form Control", and the
                // border and IsImage alignment are forced.
                if (base.SectionHeading.ToUpper() == "SQUARE BLANK SECTION CONTROL")
                {
                    base.SectionHeading = "Form Control";
                }
                base.DisplayBorder = true;
                base.ImageAlignment = SquareBlankSection.m_ImageAlignment.IsImage;
            }

            #endregion
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// The order matters here. ChildControlsCreated must be cleared before EnsureChildControls,
        /// because otherwise EnsureChildControls sees the controls as built and skips
        /// CreateChildControls. UpdateInputXML runs first so the rebuild uses the new filter's
        /// input.
        /// </summary>
        private void Form_FilterChange(object sender, System.EventArgs e)
        {
            
            UpdateInputXML();
            this.ResetAllFacetSries = true;
            base.ChildControlsCreated = false;
            this.EnsureChildControls();
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Renders Form Section
        /// </summary>
        /// <param name="xpSectionnav"> Form Section</param>
        /// <param name="SectionIndex">Output index of Section created. If new section is getting created and 
        /// previous section is having any data field(s), this section is rendered.</param>
        /// <param name="xpInputFieldListnav">Input XML containing data</param>
        private void RenderSection(ref XPathNavigator xpSectionnav, ref int SectionIndex, ref XPathNavigator xpInputFieldListnav, ConditionalSectionInfo objCondSectionInfo)
        {
            // The heading flag is read from the detail-page attribute in READONLY mode and from
            // the edit-page attribute in EDIT mode. A missing or unparsable value, or any other
            // mode, leaves it false, so no new SquareBlankSection is started.
            bool blnDisplaySectionHeading = false;
            if ((string)this.ViewState["DisplayMode"] == "READONLY")
            {
                blnDisplaySectionHeading = false;
                if (!String.IsNullOrEmpty(xpSectionnav.GetAttribute("DisplaySectionHeadingOnDetailPage", "")))
                {
                    if (!bool.TryParse(xpSectionnav.GetAttribute("DisplaySectionHeadingOnDetailPage", ""), out blnDisplaySectionHeading))
                    {
                        blnDisplaySectionHeading = false;
                    }
                }
            }
            else if ((string)this.ViewState["DisplayMode"] == "EDIT")
            {
                blnDisplaySectionHeading = false;
                if (!String.IsNullOrEmpty(xpSectionnav.GetAttribute("DisplaySectionHeadingOnEditPage", "")))
                {
                    if (!bool.TryParse(xpSectionnav.GetAttribute("DisplaySectionHeadingOnEditPage", ""), out blnDisplaySectionHeading))
                    {
                        blnDisplaySectionHeading = false;
                    }
                }
            }
            if (blnDisplaySectionHeading)
            {
                #region Display Section Headings
                // Starting a new section first adds the previous pending one, using the same
                // separator and empty-section rule as the flush after the section loop.
                if (SectionIndex != -1)
                {
                    if (ShowConfiguredFields)
                    {
                        if (SectionIndex != 0)
                        {
                            ItemContainer.Controls.Add(new LiteralControl((sbRowPerSection).ToString())); 
                        }
                        ItemContainer.Controls.Add(Sections[SectionIndex]);
                    }
                    else
                    {
                        if (FieldsPerSection[SectionIndex] > 0)
                        {
                            if (SectionIndex != 0)
                            {
                                ItemContainer.Controls.Add(new LiteralControl((sbRowPerSection).ToString())); 
                            }
                            ItemContainer.Controls.Add(Sections[SectionIndex]);
                        }
                    }
                }
                // The new section takes the next slot. For a form with ID "Form1", the first
                // section gets index 0 and the ID "Form1_Section_1".
                SectionIndex = SectionIndex + 1;
                Sections[SectionIndex] = new SquareBlankSection();
                Sections[SectionIndex].ID = this.ID + "_Section_" + (SectionIndex + 1);
                Sections[SectionIndex].TenantName = TenantName;

                // The heading text is localized only when the section has a DisplayTextID or
                // Heading attribute. Otherwise the SquareBlankSection keeps its own default
                // heading.
                if (xpSectionnav.GetAttribute("DisplayTextID", "") != "" || xpSectionnav.GetAttribute("Heading", "") != "")
                {
                    Sections[SectionIndex].SectionHeading = Localization.GetStringEx("ALResource", TenantName, "DisplayTextID", "Heading",
                    null, xpSectionnav, base.PlaceHoldersForLocalization);

                }

                FieldsPerSection[SectionIndex] = 0;
                FieldsPerSection[SectionIndex] = 0;
                // The section border is off unless DisplaySectionBorder parses as true.
                Sections[SectionIndex].DisplayBorder = false;

                #region Display Section Border

                {
                    bool blnDisplaySectionBorder = false;
                    if (!String.IsNullOrEmpty(xpSectionnav.GetAttribute("DisplaySectionBorder", "")))
                    {
                        if (!bool.TryParse(xpSectionnav.GetAttribute("DisplaySectionBorder", ""), out blnDisplaySectionBorder))
                        {
                            blnDisplaySectionBorder = false;
                        }
                    }
                    Sections[SectionIndex].DisplayBorder = blnDisplaySectionBorder;
                }
                #endregion

                // This uses the same alignment rule as the form: empty leaves the default,
                // "DISABLE" selects IsImage, "LEFT" selects left, and anything else selects right.
                if (xpSectionnav.GetAttribute("SectionImageAlignment", "").ToUpper() != "")
                {
                    if (xpSectionnav.GetAttribute("SectionImageAlignment", "").ToUpper() == "DISABLE")
                    {
                        Sections[SectionIndex].ImageAlignment = SquareBlankSection.m_ImageAlignment.IsImage;
                    }
                    else if (xpSectionnav.GetAttribute("SectionImageAlignment", "").ToUpper() == "LEFT")
                    {
                        Sections[SectionIndex].ImageAlignment = SquareBlankSection.m_ImageAlignment.ImgAlignLeft;
                    }
                    else
                    {
                        Sections[SectionIndex].ImageAlignment = SquareBlankSection.m_ImageAlignment.ImgAlignRight;
                    }
                }

                #region Adding CSS To Section

                // Each CSS attribute is copied only when it is non-empty, so the section keeps its
                // own default style classes for anything not configured.
                if (xpSectionnav.GetAttribute("cssHeadingTitle", "") != "")
                {
                    Sections[SectionIndex].cssHeadingTitle = xpSectionnav.GetAttribute("cssHeadingTitle", "");
                }
                if (xpSectionnav.GetAttribute("cssHeadingBackground", "") != "")
                {
                    Sections[SectionIndex].cssHeadingBackground = xpSectionnav.GetAttribute("cssHeadingBackground", "");
                }
                if (xpSectionnav.GetAttribute("cssBorderColor", "") != "")
                {
                    Sections[SectionIndex].cssBorderColor = xpSectionnav.GetAttribute("cssBorderColor", "");
                }
                if (xpSectionnav.GetAttribute("cssSectionContentBK", "") != "")
                {
                    Sections[SectionIndex].cssSectionContentBK = xpSectionnav.GetAttribute("cssSectionContentBK", "");
                }

                #endregion

                #endregion
            }
            // Columns are rendered for every selected section, even when no new section was
            // started. In that case the fields go into the pending section at the unchanged
            // SectionIndex.
            RenderColumns(ref xpSectionnav, ref SectionIndex, ref xpInputFieldListnav, objCondSectionInfo);
        }

        /// <summary>
        /// Renders form columns
        /// </summary>
        private void RenderColumns(ref XPathNavigator xpSectionnav, ref int SectionIndex, ref XPathNavigator xpInputFieldListnav, ConditionalSectionInfo objCondSectionInfo)
        {
            #region Columns
            // A section without a ColumnLayout attribute renders no columns here.
            if (xpSectionnav.GetAttribute("ColumnLayout", "") != "")
            {
                // The column count defaults to 2 when the value is not an integer. For example,
                // "two" gives 2.
                int iColumnsPresent = 2;
                if (!string.IsNullOrEmpty(xpSectionnav.GetAttribute("ColumnLayout", "")))
                {
                    if (!int.TryParse(xpSectionnav.GetAttribute("ColumnLayout", ""), out iColumnsPresent))
                    {
                        iColumnsPresent = 2;
                    }
                }
                string sSectionOrder = xpSectionnav.GetAttribute("Order", "");

                XPathNavigator[] xpColNav = new XPathNavigator[iColumnsPresent];
                // Columns are matched by their Order attribute as text, "1" to "n". For
                // ColumnLayout "3" the lookup asks for Column Order '1', '2' and '3', and a column
                // that is missing leaves a null entry in the array.
                for (int iNoCols = 1; iNoCols <= iColumnsPresent; iNoCols++)
                {
                    xpColNav[iNoCols - 1] = xpSectionnav.SelectSingleNode("Column [@Order='" + iNoCols + "']");
                }
                // The section's Order is passed on as text together with the column navigators.
                // iColumnsPresent is passed by ref, and the clearing loop below reads it after the
                // call.
                RenderFields(ref xpColNav, ref SectionIndex, ref iColumnsPresent, ref xpInputFieldListnav, sSectionOrder, objCondSectionInfo);
                for (int iNoCols = 1; iNoCols <= iColumnsPresent; iNoCols++)
                {
                    xpColNav[iNoCols - 1] = null;
                }
            }
            #endregion
        }

        #endregion
    }
    #endregion
}

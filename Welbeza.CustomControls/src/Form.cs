/*
 * Provides a server control that renders an XML-driven form as a div, keeping most of its settings
 * (input and configuration XML, culture, solution, focus and display flags) in ViewState so they
 * survive postbacks. Each public event is stored in the control's Events list, and private relay
 * methods raise it with the sender and arguments they receive. CreateChildControls builds the
 * control tree on each build: it clears every container, adds a hidden div with state inputs and
 * hidden postback buttons, picks up the page's Ajax object on postbacks, then calls FormRender,
 * UpdateFilterList and finally the base class. Setting InputXML on a postback, or a condition
 * postback, clears ChildControlsCreated so the whole tree is rebuilt from the updated XML.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.XPath;
using System.Collections.Generic;
using Welbeza.Solutions;
using Welbeza.Solutions.Pages;
using Welbeza.CustomControls.HelperClasses;
namespace Welbeza.CustomControls
{
    [ToolboxData("<{0}:Form runat=server></{0}:Form>"), DefaultProperty("InputXML")]
    public partial class Form : SquareBlankSection
    {
        /// <summary>
        /// Both arrays start as null on each new instance, so any code that reads them before they
        /// are assigned has to handle null.
        /// </summary>
        SquareBlankSection[] Sections = null;
        int[] FieldsPerSection = null;
        /// <summary>
        /// None of these per-type control lists is initialized here, so each one is null on a new
        /// instance until it is assigned.
        /// </summary>
        List<Field> FieldInfo;
        List<Validator> ValidatorInfo;
        List<CalendarDependencies> CalendarDependencyInfo;
        List<CustomValidator> CustomValidatorInfo;
        List<TextBox> EditBoxList;
        List<TextBox> TextAreaList;
        List<DropDownList> DDList;
        List<JCalendar> JCalList;
        List<JRangeCalendar> JRangeCalList;
        List<Currency> CurrencyList;
        List<URL> URLList;
        List<Binder> BinderList;
        List<RadioButtonList> RadioBtnList;
        List<CheckBoxList> ChkBoxList;
        List<CheckBox> SelAllCBList;
        List<CheckBox> FieldSel_CheckBoxList;
        List<object> ListComponentList;
        List<Form> SubFormList;
        List<ALSuggestionBox> UserNameSuggestionBox;
        List<ALSuggestionBox> MultiEntitySuggestionBox;
        /// <summary>
        /// Unlike the lists above, these two are created at declaration and start empty rather than
        /// null. The second is a list of pairs rather than a dictionary, so the same key may appear
        /// more than once.
        /// </summary>
        List<string> WebServiceIDs = new List<string>();
        List<KeyValuePair<string, string>> WebServiceMandatoryFieldDictionary = new List<KeyValuePair<string, string>>();
        List<ALTimePicker> ALTimePickers;
        List<FileUploadComponent> ALFileUploadComponent;
        List<ConditionalSectionInfo> lst_ConditionalSectionInfo;
        List<Label> MaxCountLbl;
        List<MaxCountInfo> MaxCountInfoCls;
        List<CKEditor.NET.CKEditorControl> RichTextEditor;
        List<SelectAndEditOption> SelectEditOption;
        /// <summary>
        /// Each running index starts at zero on a new instance. Because these are plain fields and
        /// not ViewState, their values do not carry across postbacks.
        /// </summary>
        int SubFormindex = 0;
        int ListComponentIndex = 0;
        int EditBoxIndex = 0;
        int TextAreaIndex = 0;
        int URLIndex = 0;
        int DDLIndex = 0;
        int JCALIndex = 0;
        int JRangeCalIndex = 0;
        int MSIndex = 0;
        int SpecialTypeIndex = 0;
        int UserNameSuggestionBoxIndex = 0;
        int MultiEntitySuggestionBoxIndex = 0;
        int ALTimePickerIndex = 0;
        int ALFileUploadComponentIndex = 0;
        int MaxCountLblIndex = 0;
        int RichTextEditorIndex = 0;
        int SelectEditOptionIndex = 0;
        int CurrencyIndex = 0;
        int BinderIndex = 0;
        int RadioBtnIndex = 0;
        int ChkBoxIndex = 0;
        int SelAllCBIndex = 0;
        int FieldSel_CheckBoxIndex = 0;

        /// <summary>
        /// Plain fields that default to false, null and zero; their values last only for the
        /// current request.
        /// </summary>
        bool HandleSubmit = false;
        string SetFocusUIType;
        bool SetFocus = false;
        int SetFocusIndex;

        /// <summary>
        /// These hidden buttons are assigned only in CreateChildControls, so they stay null until
        /// that method has run.
        /// </summary>
        ALButton HiddenUploadBtn;
        ALButton Hidden_MSDeleteBtn;
        ALButton Hidden_MSDeleteAllBtn;
        ALButton Hidden_CondAwareBtn;

        string FormName;
        bool DisplayFormHeadingPropFlag;
        /// <summary>
        /// Set to zero by the constructor; its short type limits it to the range -32768 to 32767.
        /// </summary>
        short HelpIndex;


        /// <summary>
        /// Both lists are created in the constructor, so they start each request empty.
        /// </summary>
        List<string> ResetBinderList;
        List<string> ResetFileUploadControlList;

        #region Variables

        /// <summary>
        /// Plain field, not ViewState, so it is null on every new instance until it is assigned.
        /// </summary>
        HelperClasses.Formats OrgFormatsObj;
        /// <summary>
        /// Backing fields for ResetBinders and ResetFileUploadControls; they are not stored in
        /// ViewState, so a value set on one request is lost on the next.
        /// </summary>
        bool m_ResetBinders;
        bool m_ResetFileUploadControls;


        #endregion

        #region ViewState Properties

        /// <summary>
        /// These three are ordinary fields, not ViewState-backed, so their contents are lost
        /// between postbacks despite the region they sit in.
        /// </summary>
        ListItem[] objListItems;
        Hashtable HT_SelectedIDs;
        Hashtable HT_Calendar_SectionIndexID;
        /// <summary>
        /// Round-trips through ViewState and reads as null until something is stored. The table and
        /// its contents must be serializable for ViewState to persist them.
        /// </summary>
        Hashtable HT_Series_SectionID
        {
            get
            {
                if (ViewState["HT_Series_SectionID"] != null)
                {
                    return (System.Collections.Hashtable)ViewState["HT_Series_SectionID"];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                ViewState["HT_Series_SectionID"] = value;
            }
        }
        /// <summary>
        /// Same pattern as HT_Series_SectionID: null when nothing has been stored, otherwise the
        /// Hashtable kept in ViewState.
        /// </summary>
        Hashtable AccessRule
        {
            get
            {
                object objViewState = ViewState["AccessRule"];
                if (objViewState != null)
                {
                    return (System.Collections.Hashtable)ViewState["AccessRule"];
                }
                return null;
            }
            set
            {
                ViewState["AccessRule"] = value;
            }
        }
        /// <summary>
        /// ResetAllFacetSries is set to true by the condition postback handler; like the other
        /// fields here it resets to its default on every new instance.
        /// </summary>
        bool ResetAllFacetSries;
        bool IsValueChanged;
        string StatusValue;
        bool TrackChangeHistoryFlag;
        bool ShowHighLightedFieldsFlag;
        string ChangeObjectID;
        bool IsCondDisplayPresent;

        #endregion

        #region Event Handling

        /// <summary>
        /// Handlers are kept in the control's Events list under the EventFormSelectionChanged key,
        /// so several subscribers combine into one delegate that the relay method invokes.
        /// </summary>
        [Category("Action")]
        [Description("")]
        public event System.EventHandler FormSelectionChanged
        {
            add
            {
                Events.AddHandler(EventFormSelectionChanged, value);
            }
            remove
            {
                Events.RemoveHandler(EventFormSelectionChanged, value);
            }
        }
        /// <summary>
        /// Stored under EventFormSpecialTypeClick and raised by Form_Click.
        /// </summary>
        [Category("Action")]
        [Description("")]
        public event System.EventHandler FormSpecialTypeClick
        {
            add
            {
                Events.AddHandler(EventFormSpecialTypeClick, value);
            }
            remove
            {
                Events.RemoveHandler(EventFormSpecialTypeClick, value);
            }
        }
        /// <summary>
        /// Stored under EventBinderActionBarClick and raised by Binder_ActionBarClick.
        /// </summary>
        [Category("Action")]
        [Description("")]
        public event System.EventHandler BinderActionBarClick
        {
            add
            {
                Events.AddHandler(EventBinderActionBarClick, value);
            }
            remove
            {
                Events.RemoveHandler(EventBinderActionBarClick, value);
            }
        }
        /// <summary>
        /// Raised by Hidden_CondAwareBtn_Click only after the controls have been rebuilt.
        /// </summary>
        [Category("Action")]
        [Description("")]
        public event System.EventHandler ConditionChanged
        {
            add
            {
                Events.AddHandler(EventConditionChanged, value);
            }
            remove
            {
                Events.RemoveHandler(EventConditionChanged, value);
            }
        }
        /// <summary>
        /// Stored under EventActionBarSelectionChanged and raised by ActionBar_SelectionChanged.
        /// </summary>
        [Category("Action")]
        [Description("")]
        public event System.EventHandler ActionBarSelectionChanged
        {
            add
            {
                Events.AddHandler(EventActionBarSelectionChanged, value);
            }
            remove
            {
                Events.RemoveHandler(EventActionBarSelectionChanged, value);
            }
        }
        [Category("Action")]
        [Description("")]
        public event System.EventHandler ActionBarClick
        {
            add
            {
                Events.AddHandler(EventActionBarClick, value);
            }
            remove
            {
                Events.RemoveHandler(EventActionBarClick, value);
            }
        }
        /// <summary>
        /// Stored under EventSeriesActionBarClick and raised by Form_SeriesActionBarClick.
        /// </summary>
        public event System.EventHandler SeriesActionBarClick
        {
            add
            {
                Events.AddHandler(EventSeriesActionBarClick, value);
            }
            remove
            {
                Events.RemoveHandler(EventSeriesActionBarClick, value);
            }
        }
        /// <summary>
        /// Raised by Binder_UploadClick, which is attached to the hidden upload button.
        /// </summary>
        [Category("Action")]
        [Description("")]
        public event System.EventHandler BinderUploadClick
        {
            add
            {
                Events.AddHandler(EventBinderUploadClick, value);
            }
            remove
            {
                Events.RemoveHandler(EventBinderUploadClick, value);
            }
        }
        [Category("Action")]
        [Description("")]
        public event System.EventHandler BinderDeleteClick
        {
            add
            {
                Events.AddHandler(EventBinderDeleteClick, value);
            }
            remove
            {
                Events.RemoveHandler(EventBinderDeleteClick, value);
            }
        }
        [Category("Action")]
        [Description("")]
        public event System.EventHandler RadioButtonSelectionChanged
        {
            add
            {
                Events.AddHandler(EventRadioButtonSelectionChanged, value);
            }
            remove
            {
                Events.RemoveHandler(EventRadioButtonSelectionChanged, value);
            }
        }
        /// <summary>
        /// Each relay method looks up its event in the Events list and invokes it with the original
        /// sender and arguments. When no one has subscribed, the lookup returns null and nothing is
        /// raised.
        /// </summary>
        private void RadioButton_SelectionChanged(object sender, System.EventArgs e)
        {
            System.EventHandler handler;
            handler = (System.EventHandler)Events[EventRadioButtonSelectionChanged];
            if (handler != null)
            {
                handler(sender, e);
            }
        }
        /// <summary>
        /// This dropdown relay raises FormSelectionChanged, not a dropdown-specific event.
        /// </summary>
        private void DropDownList_SelectionChanged(object sender, System.EventArgs e)
        {
            System.EventHandler handler;
            handler = (System.EventHandler)Events[EventFormSelectionChanged];
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Raises FormSpecialTypeClick with the clicked control as sender.
        /// </summary>
        private void Form_Click(object sender, System.EventArgs e)
        {
            System.EventHandler handler;
            handler = (System.EventHandler)Events[EventFormSpecialTypeClick];
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private void ActionBar_SelectionChanged(object sender, System.EventArgs e)
        {
            System.EventHandler handler;
            handler = (System.EventHandler)Events[EventActionBarSelectionChanged];
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private void ActionBar_Click(object sender, System.EventArgs e)
        {
            System.EventHandler handler;
            handler = (System.EventHandler)Events[EventActionBarClick];
            if (handler != null)
            {
                handler(sender, e);
            }
        }
        private void Form_SeriesActionBarClick(object sender, System.EventArgs e)
        {
            System.EventHandler handler;
            handler = (System.EventHandler)Events[EventSeriesActionBarClick];
            if (handler != null)
            {
                handler(sender, e);
            }
        }


        /// <summary>
        /// Attached to the hidden upload button in CreateChildControls. The request parameter is
        /// read only when a handler exists. Example: with this control's ID "Form1" and an event
        /// argument "row3", handlers receive the string "Form1$AL$row3" as sender.
        /// </summary>
        private void Binder_UploadClick(object sender, System.EventArgs e)
        {
            EventHandler handler;
            handler = (EventHandler)Events[EventBinderUploadClick];
            if (handler != null)
            {
                // The postback argument of the hidden upload button, when present, replaces the
                // sender with a string of this control's ID, the "$AL$" delimiter and that
                // argument, so handlers receive a string rather than the button.
                string arrparams = Page.Request.Params.Get("__EVENTARGUMENT");
                // NameValueCollection.Get returns null when the key is absent, and in that case
                // the original button stays the sender.
                if(arrparams!=null)
                {
                    // The "$AL$" delimiter matches arr_MultiselectDelimiter, so a handler can
                    // split the sender back into the form ID and the posted argument.
                    sender = this.ID + "$AL$" + arrparams;
                }
                handler(sender, e);
            }
        }
        private void Binder_DeleteClick(object sender, System.EventArgs e)
        {
            EventHandler handler;
            handler = (EventHandler)Events[EventBinderDeleteClick];
            if (handler != null)
            {
                handler(sender, e);
            }
        }
        private void Binder_ActionBarClick(object sender, System.EventArgs e)
        {
            EventHandler handler;
            handler = (EventHandler)Events[EventBinderActionBarClick];
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Runs when the hidden condition button posts back. The order is to save the values, set
        /// the reset flag, rebuild, and then notify.
        /// </summary>
        private void Hidden_CondAwareBtn_Click(object sender, System.EventArgs e)
        {
            // The current field values are written back into InputXML before the rebuild, so
            // entered data survives recreating the controls under the new conditions.
            UpdateInputXML();
            // Set before the rebuild, so code reached from CreateChildControls during this
            // postback sees the flag as true.
            ResetAllFacetSries = true;
            // Clearing ChildControlsCreated and then calling EnsureChildControls forces
            // CreateChildControls to run again on this postback, so sections shown or hidden by
            // the condition reflect the updated XML before ConditionChanged handlers run.
            ChildControlsCreated = false;
            EnsureChildControls();
            // The handler runs after the rebuild, so subscribers see the new control tree.
            EventHandler handler = (EventHandler)Events[EventConditionChanged];
            if (handler != null)
            {
                handler(sender, e);
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// An unset value reads as false, so the host has to enable this explicitly.
        /// </summary>
        [Category("Appearance"), DefaultValue("false"), Bindable(true), Localizable(true)]
        public bool CreateJSFile
        {
            get
            {
                object objCreateJSFile = ViewState["CreateJSFile"];
                // Missing ViewState means false.
                return objCreateJSFile!=null && (bool)ViewState["CreateJSFile"];
            }
            set
            {
                ViewState["CreateJSFile"] = value;
            }
        }

        [Category("Appearance"), DefaultValue("true"), Localizable(true), Bindable(true)]
        public bool EnableSetFocus
        {
            get
            {
                object objEnableSetFocus = ViewState["EnableSetFocus"];
                // Missing ViewState means true, so focus setting is on until turned off.
                return objEnableSetFocus == null || (bool)ViewState["EnableSetFocus"];
            }
            set
            {
                ViewState["EnableSetFocus"] =value ;
            }
        }

        /// <summary>
        /// An unset value reads as an empty string, not null.
        /// </summary>
        [Category("Appearance"), DefaultValue(""), Localizable(true), Bindable(true)]
        public string JSFilePath
        {
            get
            {
                object objJSPath = ViewState["JSFilePath"];
                if (objJSPath != null)
                {
                    return (string)ViewState["JSFilePath"];
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                ViewState["JSFilePath"] = value;
            }
        }

        /// <summary>
        /// An unset value reads as InputType.XMLPath, so InputXML is treated as a path unless the
        /// host says otherwise.
        /// </summary>
        [DefaultValue(""), Category("Appearance"), Localizable(true), Bindable(true)]
        public InputType InputXMLType
        {
            get
            {
                object objInputType = ViewState["InputXMLType"];
                if (objInputType != null)
                {
                    return (InputType)objInputType;
                }
                else
                {
                    return InputType.XMLPath;
                }
            }
            set
            {
                // Only values between InputType.XMLPath and InputType.InnerXML inclusive are
                // accepted; any other cast enum value throws before ViewState is touched.
                if (value < InputType.XMLPath || value > InputType.InnerXML)
                {
                    throw new System.ArgumentOutOfRangeException("value");
                }
                ViewState["InputXMLType"] = value;
            }
        }

        [Bindable(true), Localizable(true), Category("Appearance"), DefaultValue("")]
        public string InputXML
        {
            // An unset InputXML returns an empty string at once and does not call UpdateInputXML.
            get
            {
                object objInputXML = ViewState["InputXML"];
                if (objInputXML != null)
                {
                    // Outside READONLY mode every read first folds the live field values back into
                    // the stored XML, so reading this property has a side effect and reflects
                    // unsaved edits.
                    if ((string)ViewState["DisplayMode"] != "READONLY")
                    {
                        UpdateInputXML();
                    }
                    return (string)ViewState["InputXML"];
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                // The value is stored before the rebuild, so CreateChildControls reads the new XML
                // and not the old.
                ViewState["InputXML"] = value;
                // On a postback the controls are already built from the old XML, so setting a new
                // value rebuilds them at once; on the first request the normal CreateChildControls
                // pass uses the new value.
                if (Page != null && Page.IsPostBack)
                {
                    ChildControlsCreated = false;
                    EnsureChildControls();
                }
            }
        }

        /// <summary>
        /// Same rules as InputXMLType: an unset value reads as XMLPath, and out-of-range values
        /// throw.
        /// </summary>
        [Bindable(true), Localizable(true), Category("Appearance"), DefaultValue("")]
        public InputType ConfigurationXMLType
        {
            get
            {
                object objConfigType = ViewState["ConfigurationXMLType"];
                if (objConfigType != null)
                {
                    return (InputType)objConfigType;
                }
                else
                {
                    return InputType.XMLPath;
                }
            }
            set
            {
                if (value < InputType.XMLPath || value > InputType.InnerXML)
                {
                    throw new System.ArgumentOutOfRangeException("value");
                }
                ViewState["ConfigurationXMLType"] = value;
            }
        }

        [Bindable(true), Localizable(true), Category("Appearance"), DefaultValue("")]
        public string ConfigurationXML
        {
            get
            {
                object objConfigXML = ViewState["ConfigurationXML"];
                if (objConfigXML != null)
                {
                    return (string)ViewState["ConfigurationXML"];
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                // A case-insensitive change of configuration drops the cached ConfigFileGuid;
                // setting the same text again, differing only in case, keeps it.
                if (string.Compare((string)(ViewState["ConfigurationXML"]), value, true) != 0)
                {
                    // string.Compare treats null as unequal to any non-null string, so the first
                    // assignment also clears the guid. Example: changing "a.xml" to "A.XML" keeps
                    // the guid, while changing it to "b.xml" clears it.
                    ViewState["ConfigFileGuid"] = null;
                }
                ViewState["ConfigurationXML"] = value;
            }
        }

        /// <summary>
        /// An unset value reads as an empty string. There is no tenant fallback here, unlike
        /// DecimalSymbol.
        /// </summary>
        [Category("Appearance"), DefaultValue(""), Localizable(true), Bindable(true)]
        public string DigitGroupingSymbol
        {
            get
            {
                object objDigitSymbol = ViewState["DigitGroupingSymbol"];
                if (objDigitSymbol != null)
                {
                    return (string)ViewState["DigitGroupingSymbol"];
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                ViewState["DigitGroupingSymbol"] = value;
            }
        }

        [Category("Appearance"), DefaultValue(""), Localizable(true), Bindable(true)]
        public string DecimalSymbol
        {
            get
            {
                object objDecimalSymbol = ViewState["DecimalSymbol"];
                if (objDecimalSymbol != null)
                {
                    return (string)ViewState["DecimalSymbol"];
                }
                else
                {
                    // With no explicit symbol the separator comes from the tenant's format
                    // settings, looked up again on every read because nothing is cached here.
                    string Format = null;
                    // The format details are fetched for TenantName on each such read. The
                    // separator comes from the parsed Formats object.
                    string FormatXML = ALCommon.GetFormatDetails(TenantName, out Format);
                    HelperClasses.Formats objDecimalSymbol1 = new HelperClasses.Formats(FormatXML);
                    return objDecimalSymbol1.ColumnFloatDecimalSeparator;
                }
            }
            set
            {
                ViewState["DecimalSymbol"] = value;
            }
        }
        /// <summary>
        /// An unset value reads as false; ShowConfiguredFields below reads as true when unset.
        /// </summary>
        [Bindable(true), DefaultValue(""), Localizable(true), Category("Appearance")]
        public bool ConfigurationMode
        {
            get
            {
                if (ViewState["ConfigurationMode"] == null)
                {
                    return false;
                }
                else
                {
                    return (bool)ViewState["ConfigurationMode"];
                }
            }
            set
            {
                ViewState["ConfigurationMode"] = value;
            }
        }
        [Localizable(true), DefaultValue(""), Bindable(true), Category("Appearance")]
        public bool ShowConfiguredFields
        {
            get
            {
                if (ViewState["ShowConfiguredFields"] == null)
                {
                    return true;
                }
                else
                {
                    return (bool)ViewState["ShowConfiguredFields"];
                }
            }
            set
            {
                ViewState["ShowConfiguredFields"] = value;
            }
        }

        /// <summary>
        /// Other lookups that use SolutionName, such as SolutionDisplayName, receive "." when it
        /// has not been set.
        /// </summary>
        [Localizable(true), Category("Appearance"), Bindable(true), DefaultValue("")]
        public string SolutionName
        {
            get
            {

                object objSolutionName = ViewState["SolutionName"];
                if (objSolutionName != null)
                {
                    return (string)ViewState["SolutionName"];
                }
                else
                {
                    // "." is returned when no solution name has been stored.
                    return ".";
                }
            }

            set
            {
                ViewState["SolutionName"] = value;
            }
        }

        [Category("Appearance"), DefaultValue(""), Bindable(true), Localizable(true)]
        public string SolutionDisplayName
        {
            get
            {
                object objSolutionDisplayName = ViewState["SolutionDisplayName"];
                if (objSolutionDisplayName != null)
                {
                    return (string)ViewState["SolutionDisplayName"];
                }
                else
                {
                    // Computed on every read when no display name is stored, so it follows later
                    // changes to TenantName and SolutionName.
                    return Welbeza.Solutions.ALSolutionCommon.GetLocalizedSolutionDisplayName(TenantName, SolutionName);
                }
            }
            set
            {
                ViewState["SolutionDisplayName"] = value;
            }
        }

        [Bindable(true), Localizable(true), Category("Appearance"), DefaultValue("")]
        public string WidgetName
        {
            get
            {
                object objWidgetName = ViewState["WidgetName"];
                if (objWidgetName != null)
                {
                    return (string)ViewState["WidgetName"];
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                ViewState["WidgetName"] = value;
            }
        }

        /// <summary>
        /// Reads the ViewState value once and returns an empty string when unset.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string PersonalizationFilePath
        {
            get
            {
                object objPersonalizationFilePath = ViewState["PersonalizationFilePath"];
                if (objPersonalizationFilePath != null)
                {
                    return (string)objPersonalizationFilePath;
                }
                return string.Empty;
            }
            set
            {
                ViewState["PersonalizationFilePath"] = value;
            }
        }
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string CultureInformation
        {
            get
            {
                object objCultureInformation = ViewState["CultureInformation"];
                if (objCultureInformation != null)
                {
                    return (string)objCultureInformation;
                }
                else
                {
                    // Falls back to the UI culture of the current request thread, so the value can
                    // differ between requests until it is set.
                    return System.Threading.Thread.CurrentThread.CurrentUICulture.ToString();
                }
            }
            set
            {
                ViewState["CultureInformation"] = value;
            }
        }

        /// <summary>
        /// Private ViewState flag; an unset value reads as false.
        /// </summary>
        bool ResetDataPopulated
        {
            get
            {
                object objResetDataPopulated = ViewState["ResetDataPopulated"];
                return objResetDataPopulated != null && (bool)objResetDataPopulated;
            }
            set
            {
                ViewState["ResetDataPopulated"] = value;
            }
        }
        /// <summary>
        /// Held in a plain field, so the host has to set it again on each request where it is
        /// wanted.
        /// </summary>
        public bool ResetBinders
        {
            get
            {
                return m_ResetBinders;
            }
            set
            {
                m_ResetBinders = value;
            }
        }
        /// <summary>
        /// Same per-request rule as ResetBinders.
        /// </summary>
        public bool ResetFileUploadControls
        {
            get
            {
                return m_ResetFileUploadControls;
            }
            set
            {
                m_ResetFileUploadControls = value;
            }
        }

        [Category("Appearence"), Description("Set DisplayFormHeading for showing or hiding form header"), DefaultValue("true")]
        public bool DisplayFormHeading
        {
            get
            {
                object objFormHeading = ViewState["DisplayFormHeading"];
                // The attribute says "true", yet an unset value reads as false.
                return (objFormHeading != null) && (bool)objFormHeading;
            }
            set
            {
                ViewState["DisplayFormHeading"] = value;
                // Records that the host set this property explicitly, as opposed to leaving the
                // default.
                DisplayFormHeadingPropFlag = true;
            }
        }
        [Category("Appearence"), Description("Set DisplayFormHeading for showing or hiding form header"), DefaultValue("true")]
        public bool ShowActionBar
        {
            get
            {
                object objShowActionBar = ViewState["ShowActionBar"];
                // Unset means the action bar is shown.
                return (objShowActionBar == null) || (bool)objShowActionBar;
            }
            set
            {
                ViewState["ShowActionBar"] = value;
            }
        }

        /// <summary>
        /// An unset value reads as false.
        /// </summary>
        public bool IsDynamicForm
        {
            get
            {
                object objIsDynamicForm = ViewState["IsDynamicForm"];
                return objIsDynamicForm != null && (bool)objIsDynamicForm;
            }
            set
            {
                ViewState["IsDynamicForm"] = value;
            }
        }
        /// <summary>
        /// SessionID, UserID and Language all read as an empty string when unset.
        /// </summary>
        [Bindable(true), Localizable(true), Category("Appearance"), DefaultValue("")]
        public string SessionID
        {
            get
            {
                object objID = ViewState["SessionID"];
                if (objID != null)
                {
                    return (string)objID;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                ViewState["SessionID"] = value;
            }
        }

        [Bindable(true), Localizable(true), Category("Appearance"), DefaultValue("")]
        public string UserID
        {
            get
            {
                object objUserID = ViewState["UserID"];
                if (objUserID != null)
                {
                    return (string)objUserID;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                ViewState["UserID"] = value;
            }
        }
        [Bindable(true), Localizable(true), Category("Appearance"), DefaultValue("")]
        public string Language
        {
            get
            {
                object objLanguage = ViewState["Language"];
                if (objLanguage != null)
                {
                    return (string)objLanguage;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                ViewState["Language"] = value;
            }
        }



        /// <summary>
        /// No copy is made, so callers share the same list instance as the control.
        /// </summary>
        public List<ConditionalSectionInfo> ListOfSections
        {
            get
            {
                // Returns the live list, which may be null before the form is rendered; callers
                // can change its contents.
                return lst_ConditionalSectionInfo;
            }
        }
        /// <summary>
        /// Unlike the other string properties here, this returns null rather than an empty string
        /// when unset.
        /// </summary>
        [Bindable(true), Category("Appearance"), Localizable(true), DefaultValue("")]
        string NonResetBinderFieldList
        {
            get
            {
                object objNonResetBinderFieldList = ViewState["NonResetBinderFieldList"];
                if (objNonResetBinderFieldList != null)
                {
                    return (string)objNonResetBinderFieldList;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                ViewState["NonResetBinderFieldList"] = value;
            }
        }

        /// <summary>
        /// Markup that closes one table row and opens a full-width, top-aligned cell for the next
        /// section.
        /// </summary>
        private StringBuilder sbRowPerSection = new StringBuilder("</td></tr><tr>" +
                                "<td  style=\"width:100%;\" align=\"left\" valign=\"top\">");

        /// <summary>
        /// Plain fields that start as null on each new instance.
        /// </summary>
        string DownloadFilePath;
        string HttpDownloadFilePath;
        /// <summary>
        /// Separator used when multiselect values and event arguments are packed into one string.
        /// </summary>
        private string[] arr_MultiselectDelimiter = { "$AL$" };
        /// <summary>
        /// These three start with fixed values; each new instance starts with them again.
        /// </summary>
        private string ChangeImageName = "MoreChanges.gif";
        private int BtnIndex = 0;
        /// <summary>
        /// The XPathDocument fields hold parsed, read-only documents; they are plain fields and
        /// null until assigned.
        /// </summary>
        XPathNavigator DataInputNav;
        XPathDocument xpInputdoc;
        XPathDocument xpConfigdoc;
        string CondSectionInfoXMLPath;
        string TempFormXMLPath;
        string PrimaryKeyValue;
        string ValidateFunctionPostBack;
        /// <summary>
        /// Public and filled only in CreateChildControls on a postback when it is still null; on
        /// the first request it stays null unless set from outside.
        /// </summary>
        public AjaxData AjaxRef;
        /// <summary>
        /// Starts as true on each new instance.
        /// </summary>
        bool RefreshPage = true;

        public Form()
        {
            // The reset flags and lists start empty per request because they are plain fields, not
            // ViewState.
            ResetBinders = false;
            ResetFileUploadControls = false;
            ResetBinderList = new List<string>();
            ResetFileUploadControlList = new List<string>();
            // Because this flag lives in a plain field, it is true only on a request where the
            // DisplayFormHeading setter actually runs. A value restored from ViewState leaves it
            // false.
            DisplayFormHeadingPropFlag = false;
            TrackChangeHistoryFlag = false;
            ShowHighLightedFieldsFlag = false;
            HelpIndex = 0;
        }

        /// <summary>
        /// Renders the control's outer tag as a div.
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

        /// <summary>
        /// The base implementation is not called, so only these two attributes are written on the
        /// outer div. Example: a ClientID of "ctl00_Form1" gives the div the id "Div_ctl00_Form1",
        /// which script must use rather than ClientID.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Style, "height: 100%; width: 100%;");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "Div_" + this.ClientID);
        }


        /// <summary>
        /// Called by EnsureChildControls, including the forced rebuilds from the InputXML setter
        /// and the condition postback. Each run creates fresh hidden buttons and re-runs
        /// FormRender.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Every container is emptied first, because this method can run more than once per
            // request and would otherwise duplicate controls.
            this.Controls.Clear();
            base.StartTagContainer.Controls.Clear();
            base.HeaderContainer.Controls.Clear();
            base.ItemContainer.Controls.Clear();
            base.FooterContainer.Controls.Clear();
            base.EndTagContainer.Controls.Clear();

            // The hidden div holds the client-side state inputs and the hidden postback buttons,
            // which script clicks to raise upload, delete and condition events.
            this.Controls.Add(new LiteralControl("<div id=\"Div_Hidden_" + this.ID + "\" style=\"visibility: hidden; display:none;\">"));

            // These two inputs get fixed ids with no control prefix, so two forms on one page
            // render duplicate ids for them.
            this.Controls.Add(new LiteralControl("<input type='hidden' id='JSTranslationHandlerURL' value='" + Localization.GenerateURLForJSTranslation(null) + "'/>"));
            this.Controls.Add(new LiteralControl("<input type='hidden' id='PageCulture' value='" + ALCommon.GetCurrentCulture() + "'/>"));
            // IDs and names include this control's ID so several forms on one page do not collide;
            // script flips these values between "NO"/"YES".
            this.Controls.Add(new LiteralControl("<input type='hidden' id='IsButtonSubmitClick_" + this.ID + "' name='IsButtonSubmitClick_" + this.ID + "' value='NO'/>"));
            this.Controls.Add(new LiteralControl("<input type='hidden' id='ShowAlert_" + this.ID + "' name='ShowAlert_" + this.ID + "' value='YES'/>"));
            // These buttons must get fixed IDs and be re-added on every request, including
            // rebuilds, or ASP.NET cannot route their postbacks back to the Click handlers.
            HiddenUploadBtn = new ALButton();
            // Example: ID "Form1" gives "Form1_HiddenButton". Script clicks this button, and the
            // control with this ID receives the postback.
            HiddenUploadBtn.ID = this.ID + "_HiddenButton";
            this.HiddenUploadBtn.Click += new EventHandler(this.Binder_UploadClick);
            Hidden_MSDeleteBtn = new ALButton();
            // The delete buttons have no Click handler attached here.
            Hidden_MSDeleteBtn.ID = this.ID + "_HiddenMSDELETEButton";
            Hidden_MSDeleteAllBtn = new ALButton();
            Hidden_MSDeleteAllBtn.ID = this.ID + "_HiddenMSDELETEALLButton";
            Hidden_CondAwareBtn = new ALButton();
            Hidden_CondAwareBtn.ID = this.ID + "_HiddenCondAwareButton";
            Hidden_CondAwareBtn.Click += new EventHandler(this.Hidden_CondAwareBtn_Click);

            // The IDs and handlers are set before the buttons join the tree, so they enter it with
            // their final IDs and their click events can be matched on postback.
            this.Controls.Add(HiddenUploadBtn);
            this.Controls.Add(Hidden_MSDeleteBtn);
            this.Controls.Add(Hidden_MSDeleteAllBtn);
            this.Controls.Add(Hidden_CondAwareBtn);
            this.Controls.Add(new LiteralControl("</div>"));
            // The Ajax reference is taken only when the page's grandparent type is exactly
            // ALAjaxPage; a deeper or shallower inheritance chain leaves AjaxRef null.
            if (Page != null && Page.IsPostBack && AjaxRef == null && Page.GetType().BaseType != null &&
                    Page.GetType().BaseType.BaseType != null && Page.GetType().BaseType.BaseType == typeof(Welbeza.Solutions.Pages.ALAjaxPage))
            {
                // The cast is valid because the check above confirmed that ALAjaxPage is in the
                // page's inheritance chain.
                AjaxRef = ((Welbeza.Solutions.Pages.ALAjaxPage)Page).Ajax;
            }
            // Fields are rendered before the filter list is updated, since the filters work on the
            // controls FormRender creates.
            FormRender();
            UpdateFilterList();
            // The base call comes last so the base class works with the containers already filled.
            base.CreateChildControls();
        }
        #endregion

    }

}

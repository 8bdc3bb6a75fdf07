/*
 * Holds the small record types a form control uses to describe its fields, validators, calendar
 * date dependencies, conditional sections and per-field controls. It also adds to the partial Form
 * class the code that renders a stored link value as an HTML anchor. Most record types are plain
 * holders whose constructors copy their arguments, and several use -1 or null as the unset value.
 * A stored link value goes through GetDisplayTextandURL, which splits it into address and display
 * text, then GetHTMLforURL, which picks the anchor markup, then GetLinkHref, which checks the href
 * scheme. Every piece of link text is HTML-encoded before it is appended.
 */
namespace Welbeza.CustomControls
{
    #region USING DIRECTIVES

    using System;
    using System.Web;
    using System.Text;
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    using Welbeza.CustomControls.HelperClasses;
    using System.Security.Permissions;
    using System.Security.Policy;
    using System.Security.Cryptography;
    using System.Security.Principal;
    #endregion

    //Class used to store information
    #region INTERNAL	CLASS	=>	"Field"
    internal class Field
    {
        /// <summary>
        /// Index and SelectionIndex use -1 for not set, and Selection starts as NOTAPPLICABLE; the
        /// constructors keep these defaults unless they are given other values.
        /// </summary>
        string m_FieldName = null;
        string m_UIType = null;
        int m_Index = -1;
        string m_ValueListXML = null;
        Form.FieldSelectionType m_Selection = Form.FieldSelectionType.NOTAPPLICABLE;
        int m_SelectionIndex = -1;
        string m_DataType = null;
        /// <summary>
        /// A public field, not a property. Only the longest constructor sets it, so a Field built
        /// any other way has it null until a caller assigns it.
        /// </summary>
        public Welbeza.CustomControls.HelperClasses.Formats FormatsObj = null;

        public string FieldName
        {
            get { return m_FieldName; }
            set { m_FieldName = value; }
        }

        public string UIType
        {
            get { return m_UIType; }
            set { m_UIType = value; }
        }

        public int Index
        {
            get { return m_Index; }
            set { m_Index = value; }
        }

        public string ValueListXML
        {
            get { return m_ValueListXML; }
            set { m_ValueListXML = value; }
        }

        public Form.FieldSelectionType Selection
        {
            get { return m_Selection; }
            set { m_Selection = value; }
        }

        public int SelectionIndex
        {
            get { return m_SelectionIndex; }
            set { m_SelectionIndex = value; }
        }

        public string DataType
        {
            get { return m_DataType; }
            set { m_DataType = value; }
        }

        /// <summary>
        /// Repeats the field initializers, so DataType and FormatsObj stay null.
        /// </summary>
        public Field()
        {
            m_FieldName = null;
            m_UIType = null;
            m_Index = -1;
            m_ValueListXML = null;
            m_Selection = Form.FieldSelectionType.NOTAPPLICABLE;
            m_SelectionIndex = -1;
        }

        /// <summary>
        /// Sets the name, UI type, index and value-list XML. Selection state keeps its
        /// not-applicable defaults, and DataType and FormatsObj stay null.
        /// </summary>
        public Field(string FName, string FUIType, int FIndex, string FValueListXML)
        {
            m_FieldName = FName;
            m_UIType = FUIType;
            m_Index = FIndex;
            m_ValueListXML = FValueListXML;
            m_Selection = Form.FieldSelectionType.NOTAPPLICABLE;
            m_SelectionIndex = -1;
        }

        /// <summary>
        /// Adds explicit selection state on top of the four-argument form; DataType and FormatsObj
        /// are still left null.
        /// </summary>
        public Field(string FName, string FUIType, int FIndex, string FValueListXML, Form.FieldSelectionType Selection, int SelectionIndex)
        {
            m_FieldName = FName;
            m_UIType = FUIType;
            m_Index = FIndex;
            m_ValueListXML = FValueListXML;
            m_Selection = Selection;
            m_SelectionIndex = SelectionIndex;
        }

        /// <summary>
        /// Adds the data type; FormatsObj is still left null.
        /// </summary>
        public Field(string FName, string FUIType, int FIndex, string FValueListXML, Form.FieldSelectionType Selection, int SelectionIndex, string DataType)
        {
            m_FieldName = FName;
            m_UIType = FUIType;
            m_Index = FIndex;
            m_ValueListXML = FValueListXML;
            m_Selection = Selection;
            m_SelectionIndex = SelectionIndex;
            m_DataType = DataType;
        }

        /// <summary>
        /// The only constructor that fills every member, FormatsObj included.
        /// </summary>
        public Field(string FName, string FUIType, int FIndex, string FValueListXML, Form.FieldSelectionType Selection, int SelectionIndex, string DataType, Welbeza.CustomControls.HelperClasses.Formats objFormats)
        {
            m_FieldName = FName;
            m_UIType = FUIType;
            m_Index = FIndex;
            m_ValueListXML = FValueListXML;
            m_Selection = Selection;
            m_SelectionIndex = SelectionIndex;
            m_DataType = DataType;
            this.FormatsObj = objFormats;
        }
    };
    #endregion 

    //Class used to store information of currency i.e html id of drop down list and text box
    #region PUBLIC MEMBER CLASS => "Currency"
    public class Currency
    {
        private DropDownList m_Currency_DDList;

        public DropDownList Currency_DDList
        {
            get { return m_Currency_DDList; }
            set { m_Currency_DDList = value; }
        }

        private TextBox m_Currency_EditBox;

        public TextBox Currency_EditBox
        {
            get { return m_Currency_EditBox; }
            set { m_Currency_EditBox = value; }
        }

        /// <summary>
        /// Both controls are created here, so a new Currency never hands back null from its
        /// properties unless a caller later assigns null.
        /// </summary>
        public Currency()
        {
            m_Currency_DDList = new DropDownList();
            m_Currency_EditBox = new TextBox();
        }
    };
    #endregion

    //Class used to store information of URL i.e html id of text box and text area
    #region PUBLIC MEMBER CLASS => "URL"
    public class URL
    {
        private TextBox m_DisplayText_EditBox;

        public TextBox DisplayText_EditBox
        {
            get { return m_DisplayText_EditBox; }
            set { m_DisplayText_EditBox = value; }
        }

        private TextBox m_URL_TextArea;

        public TextBox URL_TextArea
        {
            get { return m_URL_TextArea; }
            set { m_URL_TextArea = value; }
        }

        /// <summary>
        /// Like Currency, both text boxes exist as soon as the object is built; the text-area role
        /// of the second one comes only from how it is used, since its type is the same TextBox.
        /// </summary>
        public URL()
        {
            m_DisplayText_EditBox = new TextBox();
            m_URL_TextArea = new TextBox();
        }
    };
    #endregion

    //Class used to store information
    #region INTERNAL CLASS => "Validator"
    internal class Validator
    {
        /// <summary>
        /// The null initializers never survive construction. Both constructors overwrite them: the
        /// parameterless one with empty strings, the other with whatever is passed, which may be
        /// null.
        /// </summary>
        string m_FieldName = null;
        string m_UIType = null;
        string m_ValidatorType = null;
        int m_ControlIndex = -1;
        string m_JSFunction = null;
        bool m_IsWebService = false;

        public string FieldName
        {
            get { return m_FieldName; }
            set { m_FieldName = value; }
        }

        public string UIType
        {
            get { return m_UIType; }
            set { m_UIType = value; }
        }

        public bool IsWebService
        {
            get { return m_IsWebService; }
            set { m_IsWebService = value; }
        }

        public string ValidatorType
        {
            get { return m_ValidatorType; }
            set { m_ValidatorType = value; }
        }

        public int ControlIndex
        {
            get { return m_ControlIndex; }
            set { m_ControlIndex = value; }
        }

        public string JSFunction
        {
            get { return m_JSFunction; }
            set { m_JSFunction = value; }
        }

        /// <summary>
        /// Uses empty strings rather than null, so a default Validator reports empty text for name,
        /// UI type, validator type and script function, and -1 for the control index.
        /// </summary>
        public Validator()
        {
            m_FieldName = "";
            m_UIType = "";
            m_IsWebService = false;
            m_ValidatorType = "";
            m_ControlIndex = -1;
            m_JSFunction = "";
        }

        /// <summary>
        /// Stores every argument as given, with no checks, so null or empty values pass straight
        /// through.
        /// </summary>
        public Validator(string strFieldName, string strUIType, string strValidatorType, int iControlIndex, string strJSFunction, bool boolIsWebService)
        {
            m_FieldName = strFieldName;
            m_UIType = strUIType;
            m_IsWebService = boolIsWebService;
            m_ValidatorType = strValidatorType;
            m_ControlIndex = iControlIndex;
            m_JSFunction = strJSFunction;
        }
    };
    #endregion

    #region INTERNAL CLASS => "CalendarDependencies"
    /// <summary>
    /// Groups one calendar field with the list of fields whose dates depend on it. The constructor
    /// never sets SectionIndex, so it stays null until it is assigned through the property.
    /// </summary>
    internal class CalendarDependencies
    {
        string m_FieldName = null;
        string m_UIType = null;
        string m_DisplayType = null;
        string m_SectionIndex = null;

        List<CalendarDependantField> m_DependantFields = null;

        public string FieldName
        {
            get { return m_FieldName; }
            set { m_FieldName = value; }
        }

        public string UIType
        {
            get { return m_UIType; }
            set { m_UIType = value; }
        }

        public string DisplayType
        {
            get { return m_DisplayType; }
            set { m_DisplayType = value; }
        }

        public string SectionIndex
        {
            get { return m_SectionIndex; }
            set { m_SectionIndex = value; }
        }

        public List<CalendarDependantField> DependantFields
        {
            get { return m_DependantFields; }
            set { m_DependantFields = value; }
        }

        public CalendarDependencies(string strFieldName, string strUIType, string strDisplayType, List<CalendarDependantField> lstDependantFields)
        {
            m_FieldName = strFieldName;
            m_UIType = strUIType;
            m_DisplayType = strDisplayType;

            // Keeps the caller's list reference, not a copy, so later changes the caller makes to
            // that list show up here.
            m_DependantFields = lstDependantFields;
        }
    };
    #endregion

    #region INTERNAL CLASS => "CalendarDependantField"
    /// <summary>
    /// One field whose date is derived from others. OperationFormula and ConsiderNonWorkingDays are
    /// kept as raw strings, and the constructor leaves SectionIndex null.
    /// </summary>
    internal class CalendarDependantField
    {
        string m_FieldName = null;
        string m_UIType = null;
        string m_OperationFormula = null;
        string m_SectionIndex = null;
        string m_ConsiderNonWorkingDays = null;

        List<DependsOnFields> m_DependsOnFields = null;

        public string FieldName
        {
            get { return m_FieldName; }
            set { m_FieldName = value; }
        }

        public string UIType
        {
            get { return m_UIType; }
            set { m_UIType = value; }
        }

        public string OperationFormula
        {
            get { return m_OperationFormula; }
            set { m_OperationFormula = value; }
        }

        public List<DependsOnFields> DependsOnFields
        {
            get { return m_DependsOnFields; }
            set { m_DependsOnFields = value; }
        }

        public string SectionIndex
        {
            get { return m_SectionIndex; }
            set { m_SectionIndex = value; }
        }

        public string ConsiderNonWorkingDays
        {
            get { return m_ConsiderNonWorkingDays; }
            set { m_ConsiderNonWorkingDays = value; }
        }

        public CalendarDependantField(string strFieldName, string strUIType, string strOperationFormula, string strConsiderNonWorkingDays, List<DependsOnFields> lst_DependsOnFields)
        {
            m_FieldName = strFieldName;
            m_UIType = strUIType;
            m_OperationFormula = strOperationFormula;
            m_ConsiderNonWorkingDays = strConsiderNonWorkingDays;
            m_DependsOnFields = lst_DependsOnFields;
        }
    };
    #endregion

    #region INTERNAL CLASS => "DependsOnFields"
    /// <summary>
    /// One input to a dependant field. The operation and its day, month and year durations are all
    /// held as strings, so any parsing happens where they are read. The constructor leaves
    /// SectionIndex null.
    /// </summary>
    internal class DependsOnFields
    {
        string m_FieldName = null;
        string m_Operation = null;
        string m_DurationDay = null;
        string m_DurationMonth = null;
        string m_DurationYear = null;
        string m_SectionIndex = null;

        public string FieldName
        {
            get { return m_FieldName; }
            set { m_FieldName = value; }
        }

        public string Operation
        {
            get { return m_Operation; }
            set { m_Operation = value; }
        }

        public string DurationDay
        {
            get { return m_DurationDay; }
            set { m_DurationDay = value; }
        }

        public string DurationMonth
        {
            get { return m_DurationMonth; }
            set { m_DurationMonth = value; }
        }

        public string DurationYear
        {
            get { return m_DurationYear; }
            set { m_DurationYear = value; }
        }

        public string SectionIndex
        {
            get { return m_SectionIndex; }
            set { m_SectionIndex = value; }
        }

        public DependsOnFields(string strFieldName, string strOperation, string strDurationDay, string strDurationMonth, string strDurationYear)
        {
            m_FieldName = strFieldName;
            m_Operation = strOperation;
            m_DurationDay = strDurationDay;
            m_DurationMonth = strDurationMonth;
            m_DurationYear = strDurationYear;
        }
    };
    #endregion

    #region INTERNAL CLASS => "CustomValidator"
    /// <summary>
    /// Pairs a field and an event name with a script function name and a button-click flag. The
    /// parameterless constructor gives empty strings and false instead of nulls.
    /// </summary>
    internal class CustomValidator
    {
        string m_FieldName;
        string m_EventName;
        string m_JSFunction;
        bool m_ValidateOnButtonClick;

        public string FieldName
        {
            get { return m_FieldName; }
            set { m_FieldName = value; }
        }

        public string EventName
        {
            get { return m_EventName; }
            set { m_EventName = value; }
        }

        public string JSFunction
        {
            get { return m_JSFunction; }
            set { m_JSFunction = value; }
        }

        public bool ValidateOnButtonClick
        {
            get { return m_ValidateOnButtonClick; }
            set { m_ValidateOnButtonClick = value; }
        }

        public CustomValidator()
        {
            m_FieldName = "";
            m_EventName = "";
            m_JSFunction = "";
            m_ValidateOnButtonClick = false;
        }

        public CustomValidator(string strFieldName, string strEventName, string strJSFunction, bool bValidateOnButtonClick)
        {
            m_FieldName = strFieldName;
            m_EventName = strEventName;
            m_JSFunction = strJSFunction;
            m_ValidateOnButtonClick = bValidateOnButtonClick;
        }
    };
    #endregion


    //Class used to store information
    #region INTERNAL CLASS => "MaxCountInfo"
    internal class MaxCountInfo
    {
        /// <summary>
        /// The -1 and null initializers are always overwritten, because the only constructor
        /// assigns all four fields.
        /// </summary>
        private int m_LabelIndex = -1;
        private int m_ControlIndex = -1;
        private string m_UIType = null;
        private int m_MaxLength = -1;

        public int LabelIndex
        {
            get { return m_LabelIndex; }
            set { m_LabelIndex = value; }
        }

        public int ControlIndex
        {
            get { return m_ControlIndex; }
            set { m_ControlIndex = value; }
        }

        public string UIType
        {
            get { return m_UIType; }
            set { m_UIType = value; }
        }

        public int MaxLength
        {
            get { return m_MaxLength; }
            set { m_MaxLength = value; }
        }

        public MaxCountInfo(int LabelIndex, int ControlIndex, string UIType, int MaxLength)
        {
            this.m_LabelIndex = LabelIndex;
            this.m_ControlIndex = ControlIndex;
            this.m_UIType = UIType;
            this.m_MaxLength = MaxLength;
        }
    };
    #endregion

    #region INTERNAL CLASS => "SeriesCustomActionBar"
    /// <summary>
    /// Marked serializable so instances can go through .NET runtime serialization; both members are
    /// strings, which serialize as they are.
    /// </summary>
    [Serializable()]
    internal class SeriesCustomActionBar
    {
        private string m_FieldName;
        public string FieldName
        {
            get { return m_FieldName; }
            set { m_FieldName = value; }
        }

        private string m_ActionBarXML;
        public string ActionBarXML
        {
            get { return m_ActionBarXML; }
            set { m_ActionBarXML = value; }
        }

        public SeriesCustomActionBar(string FieldName, string ActionBarXML)
        {
            this.m_FieldName = FieldName;
            this.m_ActionBarXML = ActionBarXML;
        }
    }
    #endregion 

    #region ConditionalSectionInfo: Contains the Information about the Mode/Display Order/Visibilty/Hidden Field for a Conditional Section
    /// <summary>
    /// Mode, hidden reason and display order are plain strings. The field list is null after the
    /// parameterless constructor, so code reading ConditionalFieldInfo must allow for null.
    /// </summary>
    public class ConditionalSectionInfo
    {
        #region Member Variables: Variables Invisible for Outside world
        private string m_SectionMode;
        public string SectionMode
        {
            get { return m_SectionMode; }
            set { m_SectionMode = value; }
        }

        private string m_SectionHiddenDueTo;
        public string SectionHiddenDueTo
        {
            get { return m_SectionHiddenDueTo; }
            set { m_SectionHiddenDueTo = value; }
        }

        private string m_SectionOrder;
        public string SectionOrder
        {
            get { return m_SectionOrder; }
            set { m_SectionOrder = value; }
        }

        private List<ConditionalFieldInfo> m_ConditionalFieldInfo = null;
        public List<ConditionalFieldInfo> ConditionalFieldInfo
        {
            get { return m_ConditionalFieldInfo; }
            set { m_ConditionalFieldInfo = value; }
        }
        #endregion

        #region Constructor and Constructor Variables

        #region Constructor: Default constructor
        public ConditionalSectionInfo()
        {

        }
        #endregion 

        #region Constructor: Constructor overriding used to initialize the whole object
        public ConditionalSectionInfo(string str_SectionMode, string str_SectionHiddenDueTo, string str_SectionOrder, List<ConditionalFieldInfo> lst_ConditionalFieldInfo)
        {
            this.m_SectionMode = str_SectionMode;
            this.m_SectionHiddenDueTo = str_SectionHiddenDueTo;
            this.m_SectionOrder = str_SectionOrder;
            // Stores the caller's list itself, so this object and the caller share one list.
            this.m_ConditionalFieldInfo = lst_ConditionalFieldInfo;
        }
        #endregion 

        #endregion 
    }
    #endregion 

    #region ConditionalFieldInfo: Contains the Information about the Mode/Display Order/Visibilty/Hidden Field for a Conditional Field
    /// <summary>
    /// Describes one field inside a conditional section: its identity, UI and data types, value,
    /// mode and the reason it is hidden, plus a flag for whether it takes part in conditions.
    /// </summary>
    public class ConditionalFieldInfo
    {
        #region Member Variables: Variables Invisible for Outside world
        private string m_FieldName;
        public string FieldName
        {
            get { return m_FieldName; }
            set { m_FieldName = value; }
        }

        private string m_FieldClientID;
        public string FieldClientID
        {
            get { return m_FieldClientID; }
            set { m_FieldClientID = value; }
        }

        private string m_FieldUIType;
        public string FieldUIType
        {
            get { return m_FieldUIType; }
            set { m_FieldUIType = value; }
        }

        private string m_FieldDataType;
        public string FieldDataType
        {
            get { return m_FieldDataType; }
            set { m_FieldDataType = value; }
        }

        private string m_FieldValue;
        public string FieldValue
        {
            get { return m_FieldValue; }
            set { m_FieldValue = value; }
        }

        private string m_FieldMode;
        public string FieldMode
        {
            get { return m_FieldMode; }
            set { m_FieldMode = value; }
        }

        /// <summary>
        /// Defaults to false when the parameterless constructor is used.
        /// </summary>
        private bool m_IsConditionAwareField;
        public bool IsConditionAwareField
        {
            get { return m_IsConditionAwareField; }
            set { m_IsConditionAwareField = value; }
        }

        private string m_HiddenDueTo;
        public string HiddenDueTo
        {
            get { return m_HiddenDueTo; }
            set { m_HiddenDueTo = value; }
        }
        #endregion

        #region Constructor and Constructor Variables

        #region Constructor: Default constructor
        public ConditionalFieldInfo()
        {

        }
        #endregion 

        #region Constructor: Constructor overriding used to initialize the whole object
        /// <summary>
        /// Sets five of the eight members. FieldClientID, FieldUIType and FieldDataType stay null
        /// until they are assigned through their properties.
        /// </summary>
        public ConditionalFieldInfo(string FieldName, string FieldMode, string FieldValue, bool IsConditionAwareField, string HiddenDueTo)
        {
            this.m_FieldName = FieldName;
            this.m_FieldMode = FieldMode;
            this.m_FieldValue = FieldValue;
            this.m_IsConditionAwareField = IsConditionAwareField;
            this.m_HiddenDueTo = HiddenDueTo;
        }
        #endregion 

        #endregion 
    }
    #endregion


    public partial class Form : Welbeza.CustomControls.HelperClasses.SquareBlankSection
    {
        /// <summary>
        /// Turns a stored link value into one anchor element, or into an empty string when both
        /// parts are empty. With display text, that text is the link body; without it, the address
        /// itself is shown. The title attribute carries the full address, while href comes from
        /// GetLinkHref, so a rejected scheme still shows in the title but links to "#".
        /// </summary>
        private string GetHTMLforURL(string URLValue)
        {
            // 50 is only the starting capacity; the builder grows as needed.
            StringBuilder strURL = new StringBuilder(50);
            string str_DisplayText = null;
            string str_URL = null;

            //Obtaining the display text and url from the URLValue
            GetDisplayTextandURL(URLValue, ref str_DisplayText, ref str_URL);

            // Display text is tested first, so when it exists the address only decides the href
            // and title, never the visible text.
            if (!string.IsNullOrEmpty(str_DisplayText))
            {
                if (!string.IsNullOrEmpty(str_URL))
                {
                    strURL.Append("<a class='TextLink TextUnderline' href=\"" + HttpUtility.HtmlAttributeEncode(GetLinkHref(str_URL)) + "\" title=\"" + HttpUtility.HtmlAttributeEncode(str_URL) + "\" target='_blank'>" + HttpUtility.HtmlEncode(str_DisplayText) + "</a>");
                }
                else
                {
                    // Display text with no address still renders as a link, but it points at "#"
                    // and has no title or target.
                    strURL.Append("<a class='TextLink TextUnderline' href=\"#\">" + HttpUtility.HtmlEncode(str_DisplayText) + "</a>");
                }
            }
            else if (!string.IsNullOrEmpty(str_URL))
            {
                // Example: a 45-character address with no display text shows its first 30
                // characters followed by "...", while title and href use all 45 characters.
                if (str_URL.Length > 30)
                {
                    // The cut happens before encoding, so an entity such as &amp; is never split
                    // in half.
                    strURL.Append("<a class='TextLink TextUnderline' href=\"" + HttpUtility.HtmlAttributeEncode(GetLinkHref(str_URL)) + "\" title=\"" + HttpUtility.HtmlAttributeEncode(str_URL) + "\" target='_blank'>" + HttpUtility.HtmlEncode(str_URL.Remove(30)) + "...</a>");
                }
                else
                {
                    // An address of 30 characters or fewer, exactly 30 included, is shown whole.
                    strURL.Append("<a class='TextLink TextUnderline' href=\"" + HttpUtility.HtmlAttributeEncode(GetLinkHref(str_URL)) + "\" title=\"" + HttpUtility.HtmlAttributeEncode(str_URL) + "\" target='_blank'>" + HttpUtility.HtmlEncode(str_URL) + "</a>");
                }
            }
            // Empty when GetDisplayTextandURL found neither display text nor address.
            return strURL.ToString();
        }

        /// <summary>
        /// Returns the address unchanged when it has no scheme or an allowed one, and "#"
        /// otherwise. Whitespace and control characters are removed only for the check, so the
        /// returned string is the original url, not the compacted copy.
        /// </summary>
        private static string GetLinkHref(string url)
        {
            StringBuilder compact = new StringBuilder(url.Length);
            foreach (char c in url)
            {
                // Removing these before looking for a scheme means a scheme broken up by spaces,
                // tabs or line breaks is still found and checked.
                if (!char.IsWhiteSpace(c) && !char.IsControl(c))
                    compact.Append(c);
            }
            string value = compact.ToString();
            // A scheme is present only if a colon comes before any '/', '?' or '#'. For "/page:1"
            // the first match is '/', so the value counts as relative and is returned as it is.
            // With none of the four characters, index is -1 and the value is also returned
            // unchanged.
            int index = value.IndexOfAny(new char[] { ':', '/', '?', '#' });
            if (index >= 0 && value[index] == ':')
            {
                string scheme = value.Substring(0, index);
                // These seven are the only schemes let through. Adding or removing one here
                // changes which links render with a real href.
                string[] allowedSchemes = { Uri.UriSchemeHttp, Uri.UriSchemeHttps, Uri.UriSchemeFtp, Uri.UriSchemeMailto, Uri.UriSchemeFile, Uri.UriSchemeNews, Uri.UriSchemeNntp };
                foreach (string allowed in allowedSchemes)
                {
                    if (string.Equals(scheme, allowed, StringComparison.OrdinalIgnoreCase))
                        return url;
                }
                return "#";
            }
            return url;
        }

        /// <summary>
        /// Resets both outputs to null first, so a null or empty input yields null for both, which
        /// GetHTMLforURL treats as nothing to render.
        /// </summary>
        private void GetDisplayTextandURL(string URLValue, ref string str_DisplayText, ref string str_URL)
        {
            string[] arrURLTerms = null;
            str_DisplayText = null;
            str_URL = null;
            //Create an array of different elements separated by restricted text
            if (!string.IsNullOrEmpty(URLValue))
            {
                // Splits on the literal separator: the part before it is the address and the part
                // after it is the display text. Example: "a.com", then the separator, then "Home"
                // gives address "a.com" and text "Home". StringSplitOptions.None keeps empty
                // parts, and any parts after a second separator are ignored.
                arrURLTerms = URLValue.Split(new string[] { "$SAS$URLSeperator$SAS$" }, StringSplitOptions.None);
                // Without a separator the whole value is the address and the display text is
                // empty, so GetHTMLforURL shows the address itself.
                if (arrURLTerms.Length == 1)
                {
                    str_URL = arrURLTerms[0];
                    str_DisplayText = "";
                }
                else
                {
                    str_URL = arrURLTerms[0];
                    str_DisplayText = arrURLTerms[1];
                }
            }
        }

        #region Delegate function

        // Define form selection changed event
        private static readonly object EventFormSelectionChanged = new object();
        //Add ActionBarSelectionChanged event
        private static readonly object EventActionBarSelectionChanged = new object();
        // Add ActionBarClick event
        private static readonly object EventActionBarClick = new object();
        // Add SeriesActionBarClick event
        private static readonly object EventSeriesActionBarClick = new object();
        //Add Binder BinderUploadClick Event
        private static readonly object EventBinderUploadClick = new object();
        //Add Binder BinderDeleteClick Event
        private static readonly object EventBinderDeleteClick = new object();
        //Add Form Special type click event
        private static readonly object EventFormSpecialTypeClick = new object();
        //Add Binder ActionBarClick Event
        private static readonly object EventBinderActionBarClick = new object();
        //Add condition change event
        private static readonly object EventConditionChanged = new object();
        //Add Radio Button selection Change Event
        private static readonly object EventRadioButtonSelectionChanged = new object();

        #endregion

        /// <summary>
        /// Explicit values 0 to 2. NOTAPPLICABLE is what Field uses when no selection state is
        /// given, so changing it affects every Field built without one.
        /// </summary>
        public enum FieldSelectionType
        {
            CHECKED = 0,
            UNCHECKED = 1,
            NOTAPPLICABLE = 2,
        }

        /// <summary>
        /// The explicit values fix the numbering at 0, 1 and 2, so reordering the members does not
        /// change their numeric values.
        /// </summary>
        public enum InputType
        {
            XMLPath = 0,
            InnerXML = 1,
            URL = 2,
        }
    }
}

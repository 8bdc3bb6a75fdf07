/*
 * Hosts one of three estimate user controls inside a single server control and relays settings,
 * events and refresh calls between the page and that control. Settings are kept in ViewState under
 * the property name, so they survive postbacks. CreateChildControls picks the control from the
 * inherited DefaultScreenName, loads it and copies the settings that screen uses into it by
 * reflection, matching properties by name. Events raised by the loaded control come back through
 * OnEvent, and the public methods call its methods by name. Settings must be assigned before child
 * controls are created, or they only reach the child when the controls are rebuilt.
 */
namespace Welbeza.Widgets.RalleTra
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Welbeza.Widgets.Base;

    /// <summary>
    /// Asset Services Universal Widgets for Estimate.
    /// </summary>
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:RalleTra runat=server></{0}:JALSATOR_SP_Estimate>")]
    public class EstimateWidget : WidgetsBase
    {
        //Any custom variables declaration
        UserControl ALUC_Estimate;

        /// <summary>
        /// Access Mode Enumeration
        /// </summary>
        public enum AccessModeType
        {
            /// <summary>
            /// Readonly mode
            /// </summary>
            READ,

            /// <summary>
            /// Read Write mode
            /// </summary>
            WRITE,

            /// <summary>
            /// No access to any mode
            /// </summary>
            NOACCESS
        }

        /// <summary>
        /// Default Screen enumerator
        /// </summary>
        public enum DefaultScreenType
        {
            /// <summary>
            /// List View
            /// </summary>
            LISTVIEW,

            /// <summary>
            /// Edit View
            /// </summary>
            EDITVIEW,

            /// <summary>
            /// Job List view
            /// </summary>
            JOBLISTVIEW
        }

        /// <summary>
        /// Estimate Mode Enumerator
        /// </summary>
        public enum EstimateModeType
        {
            /// <summary>
            /// Amt Mode
            /// </summary>
            AMT,

            /// <summary>
            /// Vendor Mode
            /// </summary>
            VENDOR,

            /// <summary>
            /// Other Mode
            /// </summary>
            OTHER
        }

        /// <summary>
        /// WorkFlow Mode Enumerator
        /// </summary>
        public enum FormModeType
        {
            /// <summary>
            /// Create Mode
            /// </summary>
            CREATE,

            /// <summary>
            /// Edit Mode
            /// </summary>
            EDIT,

            /// <summary>
            /// Read Only Mode
            /// </summary>
            READONLY
        }

        /// <summary>
        /// Login Estimate Mode Enumerator
        /// </summary>
        public enum LoginEstimateModeType
        {
            /// <summary>
            /// Amt Mode
            /// </summary>
            AMT,

            /// <summary>
            /// Vendor Mode
            /// </summary>
            VENDOR,

            /// <summary>
            /// Other Mode
            /// </summary>
            OTHER,

            /// <summary>
            /// Reviewer Mode
            /// </summary>
            REVIEWER
        }

        /// <summary>
        /// OnEvent Event Procedure
        /// </summary>
        public event SP_Widget_EventHandler OnEvent;

        /// <summary>
        /// Gets or sets EstimateID
        /// </summary>
        [Localizable(true)]
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public string EstimateID
        {
            // Reads the ID from ViewState so it lasts across postbacks; when nothing is stored it
            // returns the string "0", not null, and that value is what the edit screen's control
            // receives.
            get
            {
                string sEstimateID = (string)ViewState["EstimateID"];
                if (sEstimateID != null)
                {
                    return sEstimateID;
                }
                else
                {
                    return "0";
                }
            }

            // Stored unchanged; if null is assigned, the getter reads it back as "0".
            set
            {
                ViewState["EstimateID"] = value;
            }
        }

        /// <summary>
        /// Gets or sets AccessMode
        /// </summary>
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(true)]
        [Category("Appearance")]
        public AccessModeType AccessMode
        {
            // ViewState holds the boxed enum, so the cast below unboxes it; when the key is absent
            // the widget reports WRITE.
            get
            {
                object oViewstate = ViewState["AccessMode"];
                if (oViewstate != null)
                {
                    return (AccessModeType)oViewstate;
                }
                else
                {
                    return AccessModeType.WRITE;
                }
            }

            // Members take declaration order, so READ is 0, WRITE is 1 and NOACCESS is 2.
            set
            {
                // Only READ and WRITE pass this range; assigning NOACCESS (2) or any other cast
                // integer throws before anything is stored.
                if (value < AccessModeType.READ || value > AccessModeType.WRITE)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                ViewState["AccessMode"] = value;
                // On a postback in list view, the child is rebuilt so the newly loaded list
                // control is given the new access mode. On a first request or another screen, the
                // value only reaches the child when CreateChildControls next runs. The
                // IsNullOrEmpty test keeps ToUpper from being called on a null name, and the
                // comparison is case-insensitive against "LISTVIEW".
                if (!string.IsNullOrEmpty(this.DefaultScreenName) && this.DefaultScreenName.ToUpper().Equals(DefaultScreenType.LISTVIEW.ToString()) && Page != null && Page.IsPostBack)
                {
                    // Clearing this flag makes EnsureChildControls call CreateChildControls again
                    // instead of returning early; on a postback that method clears the old child
                    // before loading a new one.
                    this.ChildControlsCreated = false;
                    EnsureChildControls();
                }
            }
        }

        /// <summary>
        /// Gets or sets EstimateMode
        /// </summary>
        [Localizable(true)]
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public EstimateModeType EstimateMode
        {
            // Defaults to AMT when unset; only the edit screen's control is given this value.
            get
            {
                object oViewstate = ViewState["EstimateMode"];
                if (oViewstate != null)
                {
                    return (EstimateModeType)oViewstate;
                }
                else
                {
                    return EstimateModeType.AMT;
                }
            }

            set
            {
                // AMT through OTHER is 0 through 2 and covers every declared member, so only
                // integers cast outside 0..2 throw.
                if (value < EstimateModeType.AMT || value > EstimateModeType.OTHER)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                ViewState["EstimateMode"] = value;
            }
        }

        /// <summary>
        /// Gets or sets LoginEstimateMode
        /// </summary>
        [Localizable(true)]
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public LoginEstimateModeType LoginEstimateMode
        {
            get
            {
                object oViewstate = ViewState["LoginEstimateMode"];
                if (oViewstate != null)
                {
                    return (LoginEstimateModeType)oViewstate;
                }
                else
                {
                    // Until set, the widget behaves as OTHER.
                    return LoginEstimateModeType.OTHER;
                }
            }

            set
            {
                // Only AMT, VENDOR, OTHER and REVIEWER pass; any other cast integer throws before
                // anything is stored.
                if (value < LoginEstimateModeType.AMT || value > LoginEstimateModeType.REVIEWER)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                // Only the edit screen's control receives this value, when child controls are
                // created.
                ViewState["LoginEstimateMode"] = value;
            }
        }

        /// <summary>
        /// Gets or sets FormMode
        /// </summary>
        [Category("Appearance")]
        [Localizable(true)]
        [Bindable(true)]
        [DefaultValue("")]
        public FormModeType FormMode
        {
            // Defaults to READONLY, so an edit screen whose FormMode was never set hands READONLY
            // to its control.
            get
            {
                object oViewstate = ViewState["FormMode"];
                if (oViewstate != null)
                {
                    return (FormModeType)oViewstate;
                }
                else
                {
                    return FormModeType.READONLY;
                }
            }

            set
            {
                // CREATE through READONLY spans 0 through 2, every declared member, so only
                // out-of-range casts throw.
                if (value < FormModeType.CREATE || value > FormModeType.READONLY)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                ViewState["FormMode"] = value;
            }
        }

        /// <summary>
        /// Gets or sets EstimateUserAccessMode
        /// </summary>
        [Localizable(true)]
        [Category("Appearance")]
        [Bindable(true)]
        [DefaultValue("")]
        public AccessModeType EstimateUserAccessMode
        {
            // Kept under its own ViewState key, separate from AccessMode, with its own default of
            // WRITE; the list and edit screens receive both values.
            get
            {
                object oViewstate = ViewState["EstimateUserAccessMode"];
                if (oViewstate != null)
                {
                    return (AccessModeType)oViewstate;
                }
                else
                {
                    return AccessModeType.WRITE;
                }
            }

            set
            {
                // Same bounds as AccessMode, so NOACCESS is rejected; unlike AccessMode, assigning
                // it never rebuilds the child, so a change made after child creation waits for the
                // next CreateChildControls.
                if (value < AccessModeType.READ || value > AccessModeType.WRITE)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                ViewState["EstimateUserAccessMode"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the Delete mark or not
        /// </summary>
        [Localizable(true)]
        [DefaultValue("")]
        [Bindable(true)]
        [Category("Appearance")]
        public bool DeleteApplicable
        {
            // An absent key means true, so delete is shown unless it is turned off; only the list
            // screen receives this flag.
            get
            {
                if (ViewState["DeleteApplicable"] == null)
                {
                    return true;
                }
                else
                {
                    // Unboxes the stored bool; the key only ever holds values written by the
                    // setter below.
                    return (bool)ViewState["DeleteApplicable"];
                }
            }

            set
            {
                ViewState["DeleteApplicable"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the Copy mark or not
        /// </summary>
        [Localizable(true)]
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public bool CopyApplicable
        {
            // Absent means true, like DeleteApplicable; only the list screen's control is given
            // this flag.
            get
            {
                if (ViewState["CopyApplicable"] == null)
                {
                    return true;
                }
                else
                {
                    return (bool)ViewState["CopyApplicable"];
                }
            }

            set
            {
                ViewState["CopyApplicable"] = value;
            }
        }

        /// <summary>
        /// Gets or sets Filter constraints
        /// </summary>
        [Localizable(true)]
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public string FilterListXML
        {
            // A missing value becomes an empty string, so the child always receives a non-null
            // string; all three screens receive this value.
            get
            {
                string sFilterConstraints = (string)ViewState["FilterListXML"];
                if (sFilterConstraints != null)
                {
                    return sFilterConstraints;
                }
                else
                {
                    return string.Empty;
                }
            }

            set
            {
                ViewState["FilterListXML"] = value;
            }
        }

        /// <summary>
        /// Gets or sets Filter Combination XML 
        /// </summary>
        [DefaultValue("")]
        [Localizable(true)]
        [Bindable(true)]
        [Category("Appearance")]
        public string FilterCombinationXML
        {
            // Null maps to an empty string, as with FilterListXML; it is passed to all three
            // screens.
            get
            {
                string sFilterCombinationXML = (string)ViewState["FilterCombinationXML"];
                if (sFilterCombinationXML != null)
                {
                    return sFilterCombinationXML;
                }
                else
                {
                    return string.Empty;
                }
            }

            set
            {
                ViewState["FilterCombinationXML"] = value;
            }
        }

        /// <summary>
        /// Gets or sets RelationshipXML
        /// </summary>
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(true)]
        [Category("Appearance")]
        public string RelationshipXML
        {
            // Null maps to an empty string; only the edit screen's control receives this value.
            get
            {
                string sRelationshipXML = (string)ViewState["RelationshipXML"];
                if (sRelationshipXML != null)
                {
                    return sRelationshipXML;
                }
                else
                {
                    return string.Empty;
                }
            }

            set
            {
                ViewState["RelationshipXML"] = value;
            }
        }

        /// <summary>
        /// Gets or sets Page URL
        /// </summary>
        [Bindable(true)]
        [Category("Appearance")]
        [Localizable(true)]
        [DefaultValue("")]
        public string PageURL
        {
            // Null maps to an empty string; all three screens receive it.
            get
            {
                string sPageURL = (string)ViewState["PageURL"];
                if (sPageURL != null)
                {
                    return sPageURL;
                }
                else
                {
                    return string.Empty;
                }
            }

            set
            {
                ViewState["PageURL"] = value;
            }
        }

        /// <summary>
        /// Gets or sets Additional URL Params
        /// </summary>
        [Category("Appearance")]
        [Localizable(true)]
        [DefaultValue("")]
        [Bindable(true)]
        public string AdditionalURLParams
        {
            // Null maps to an empty string; all three screens receive it alongside PageURL.
            get
            {
                string sAdditionalURLParams = (string)ViewState["AdditionalURLParams"];
                if (sAdditionalURLParams != null)
                {
                    return sAdditionalURLParams;
                }
                else
                {
                    return string.Empty;
                }
            }

            set
            {
                ViewState["AdditionalURLParams"] = value;
            }
        }

        /// <summary>
        /// Gets File Path for Widget required JS Files
        /// </summary>
        [Localizable(true)]
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public string[] JSFilePath
        {
            // Unlike the other child accessors, this one forces child creation first, so it works
            // even when read early in the page life cycle.
            get
            {
                // Reading this property early can run CreateChildControls early, and settings
                // assigned after that only reach the child if it is rebuilt.
                this.EnsureChildControls();

                if (ALUC_Estimate != null)
                {
                    // The property is looked up by name on the runtime type of the loaded control;
                    // if that type has no JSFilePath property, GetProperty returns null and this
                    // call throws.
                    return (string[])ALUC_Estimate.GetType().GetProperty("JSFilePath").GetValue(ALUC_Estimate, null);
                }

                // Reached when DefaultScreenName matched none of the three screens, or when the
                // loaded control was not a UserControl.
                return null;
            }
        }

        /// <summary>
        /// Gets EstimateFormControl Control
        /// </summary>
        [Localizable(true)]
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public Control EstimateFormControl
        {
            // This accessor does not call EnsureChildControls, so it returns null until
            // CreateChildControls has run.
            get
            {
                if (ALUC_Estimate != null)
                {
                    // The lookup is by name on whichever control the current screen loaded, so
                    // that control must expose a public EstimateFormControl property.
                    return (Control)ALUC_Estimate.GetType().GetProperty("EstimateFormControl").GetValue(ALUC_Estimate, null);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets WorkItemListGridControl Control
        /// </summary>
        [DefaultValue("")]
        [Localizable(true)]
        [Bindable(true)]
        [Category("Appearance")]
        public Control WorkItemListGridControl
        {
            get
            {
                if (ALUC_Estimate != null)
                {
                    // Same by-name lookup as EstimateFormControl; it returns null before child
                    // creation and needs the loaded control to expose this property.
                    return (Control)ALUC_Estimate.GetType().GetProperty("WorkItemListGridControl").GetValue(ALUC_Estimate, null);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets CopyWorkItemPopup Control
        /// </summary>
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(true)]
        [Category("Appearance")]
        public Control CopyWorkItemPopup
        {
            get
            {
                if (ALUC_Estimate != null)
                {
                    // The value is read by name from the loaded control and cast to Control; it is
                    // null until the child exists.
                    return (Control)ALUC_Estimate.GetType().GetProperty("CopyWorkItemPopup").GetValue(ALUC_Estimate, null);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets EstimateCoordinatorControl Control
        /// </summary>
        [Bindable(true)]
        [Localizable(true)]
        [DefaultValue("")]
        [Category("Appearance")]
        public Control EstimateCoordinatorControl
        {
            get
            {
                if (ALUC_Estimate != null)
                {
                    // A by-name read from the loaded control, with no EnsureChildControls call, so
                    // it is null before child creation.
                    return (Control)ALUC_Estimate.GetType().GetProperty("EstimateCoordinatorControl").GetValue(ALUC_Estimate, null);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets EstimateReviewListControl Control
        /// </summary>
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(true)]
        [Category("Appearance")]
        public Control EstimateReviewListControl
        {
            get
            {
                if (ALUC_Estimate != null)
                {
                    // The loaded control must expose a public property with this name once the
                    // child exists; otherwise GetProperty returns null and the call throws.
                    return (Control)ALUC_Estimate.GetType().GetProperty("EstimateReviewListControl").GetValue(ALUC_Estimate, null);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the view is for AMT Estimate Approvals or Vendor Estimate Approvals
        /// </summary>
        [DefaultValue("")]
        [Localizable(true)]
        [Category("Appearance")]
        [Bindable(true)]
        public string SolutionNameForFilter
        {
            // Null maps to an empty string; only the job list screen's control receives this
            // value.
            get
            {
                string sSolutionNameForFilter = (string)ViewState["SolutionNameForFilter"];
                if (sSolutionNameForFilter != null)
                {
                    return sSolutionNameForFilter;
                }
                else
                {
                    return string.Empty;
                }
            }

            set
            {
                ViewState["SolutionNameForFilter"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the version is required to be entered in case upgrading from v5.0
        /// </summary>
        [DefaultValue("")]
        [Bindable(true)]
        [Localizable(true)]
        [Category("Appearance")]
        public bool VersionRequired
        {
            // An absent key means false; only the edit screen receives this flag.
            get
            {
                if (ViewState["VersionRequired"] == null)
                {
                    return false;
                }
                else
                {
                    return (bool)ViewState["VersionRequired"];
                }
            }

            set
            {
                ViewState["VersionRequired"] = value;
            }
        }

        /// <summary>
        /// Gets or sets VersionID
        /// </summary>
        [DefaultValue("")]
        [Localizable(true)]
        [Category("Appearance")]
        [Bindable(true)]
        public string VersionID
        {
            // Like EstimateID, an unset value reads as the string "0"; it is passed only to the
            // edit screen.
            get
            {
                string sVersionID = (string)ViewState["VersionID"];
                if (sVersionID != null)
                {
                    return sVersionID;
                }
                else
                {
                    return "0";
                }
            }

            set
            {
                ViewState["VersionID"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the estimate number is required to be generated in estimate form.
        /// </summary>
        [Localizable(true)]
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public bool AutoGenerateEstimateNumber
        {
            // An absent key means false, so number generation is off until enabled; only the edit
            // screen receives it.
            get
            {
                if (ViewState["AutoGenerateEstimateNumber"] == null)
                {
                    return false;
                }
                else
                {
                    return (bool)ViewState["AutoGenerateEstimateNumber"];
                }
            }

            set
            {
                ViewState["AutoGenerateEstimateNumber"] = value;
            }
        }

        /// <summary>
        /// Gets or sets BackURLForErrorPage
        /// </summary>
        [Category("Appearance")]
        [Localizable(true)]
        [Bindable(true)]
        [DefaultValue("")]
        public string BackURLForErrorPage
        {
            // Null maps to an empty string; every screen's control receives this value.
            get
            {
                string sBackURLForErrorPage = (string)ViewState["BackURLForErrorPage"];
                if (sBackURLForErrorPage != null)
                {
                    return sBackURLForErrorPage;
                }
                else
                {                    
                    return string.Empty;
                }
            }

            set
            {
                ViewState["BackURLForErrorPage"] = value;
            }
        }

        /// <summary>
        /// Gets EstimateJobSearchControl Control
        /// </summary>
        [Category("Appearance")]
        [Localizable(true)]
        [Bindable(true)]
        [DefaultValue("")]
        public Control EstimateJobSearchControl
        {
            get
            {
                if (ALUC_Estimate != null)
                {
                    // The property is checked before it is read, so a loaded control without
                    // EstimateJobSearchControl yields null instead of an exception.
                    if (ALUC_Estimate.GetType().GetProperty("EstimateJobSearchControl") != null)
                    {
                        return (Control)ALUC_Estimate.GetType().GetProperty("EstimateJobSearchControl").GetValue(ALUC_Estimate, null);
                    }
                    else
                    {
                        return null;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets PredefineWidgetControlID Control
        /// </summary>
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string PredefineWidgetControlID
        {
            get
            {
                if (ALUC_Estimate != null)
                {
                    // Same existence check as EstimateJobSearchControl; the result is cast to
                    // string, and it is null when there is no child or no such property.
                    if (ALUC_Estimate.GetType().GetProperty("PredefineWidgetControlID") != null)
                    {
                        return (string)ALUC_Estimate.GetType().GetProperty("PredefineWidgetControlID").GetValue(ALUC_Estimate, null);
                    }
                    else
                    {
                        return null;
                    }
                }

                return null;
            }
        }

        #region Methods for Child Control

        /// <summary>
        /// CreateChildControls event handler
        /// </summary>
        protected override void CreateChildControls()
        {
            string sControlToLoad = null;
            EventInfo objOnEvent = null;

            // On a postback, existing children are removed so that a rebuild, such as the one the
            // AccessMode setter starts, does not leave the old control beside the new one.
            if (Page != null && Page.IsPostBack)
            {
                this.Controls.Clear();
            }

            // The screen is chosen by upper-casing DefaultScreenName and comparing it to an enum
            // member name, so "ListView" and "listview" both select the list; a name matching none
            // of the three loads no new control.
            if (base.DefaultScreenName.ToUpper().Equals(DefaultScreenType.LISTVIEW.ToString()))
            {
                // The base class resolves the virtual path of the list control, which LoadControl
                // then instantiates.
                sControlToLoad = base.GetWidgetVirtualPath("EstimateList.ascx");
                // The "as" cast yields null when the loaded control is not a UserControl; the
                // property copying and the Controls.Add below are then skipped.
                ALUC_Estimate = Page.LoadControl(sControlToLoad) as UserControl;
                if (ALUC_Estimate != null)
                {
                    // The widget hands itself to the child first, then copies each setting by
                    // property name. A property missing on the child makes GetProperty return null
                    // and that SetValue throws, so the list control must define all of these.
                    ALUC_Estimate.GetType().GetProperty("SetBaseObj").SetValue(ALUC_Estimate, this, null);
                    ALUC_Estimate.GetType().GetProperty("DeleteApplicable").SetValue(ALUC_Estimate, this.DeleteApplicable, null);
                    ALUC_Estimate.GetType().GetProperty("CopyApplicable").SetValue(ALUC_Estimate, this.CopyApplicable, null);
                    ALUC_Estimate.GetType().GetProperty("AccessMode").SetValue(ALUC_Estimate, this.AccessMode, null);
                    ALUC_Estimate.GetType().GetProperty("EstimateUserAccessMode").SetValue(ALUC_Estimate, this.EstimateUserAccessMode, null);
                    ALUC_Estimate.GetType().GetProperty("FilterListXML").SetValue(ALUC_Estimate, this.FilterListXML, null);
                    ALUC_Estimate.GetType().GetProperty("FilterCombinationXML").SetValue(ALUC_Estimate, this.FilterCombinationXML, null);
                    ALUC_Estimate.GetType().GetProperty("PageURL").SetValue(ALUC_Estimate, this.PageURL, null);
                    ALUC_Estimate.GetType().GetProperty("AdditionalURLParams").SetValue(ALUC_Estimate, this.AdditionalURLParams, null);
                    ALUC_Estimate.GetType().GetProperty("BackURLForErrorPage").SetValue(ALUC_Estimate, this.BackURLForErrorPage, null);

                    // Subscribing is optional: if the child has no public OnEvent, nothing is
                    // wired and its events are not forwarded through this widget.
                    objOnEvent = ALUC_Estimate.GetType().GetEvent("OnEvent");
                    if (objOnEvent != null)
                    {
                        objOnEvent.AddEventHandler(ALUC_Estimate, new SP_Widget_EventHandler(this.OnEvent_Click));
                    }
                }
            }
            else if (base.DefaultScreenName.ToUpper().Equals(DefaultScreenType.EDITVIEW.ToString()))
            {
                // The edit screen's control receives the widest set of values, including both
                // access modes, the three mode enums, version settings and the generated-number
                // flag.
                sControlToLoad = base.GetWidgetVirtualPath("EstimateDetails.ascx");
                ALUC_Estimate = Page.LoadControl(sControlToLoad) as UserControl;
                if (ALUC_Estimate != null)
                {
                    ALUC_Estimate.GetType().GetProperty("SetBaseObj").SetValue(ALUC_Estimate, this, null);
                    ALUC_Estimate.GetType().GetProperty("EstimateID").SetValue(ALUC_Estimate, this.EstimateID, null);
                    ALUC_Estimate.GetType().GetProperty("AccessMode").SetValue(ALUC_Estimate, this.AccessMode, null);
                    ALUC_Estimate.GetType().GetProperty("EstimateMode").SetValue(ALUC_Estimate, this.EstimateMode, null);
                    ALUC_Estimate.GetType().GetProperty("LoginEstimateMode").SetValue(ALUC_Estimate, this.LoginEstimateMode, null);
                    ALUC_Estimate.GetType().GetProperty("FormMode").SetValue(ALUC_Estimate, this.FormMode, null);
                    ALUC_Estimate.GetType().GetProperty("EstimateUserAccessMode").SetValue(ALUC_Estimate, this.EstimateUserAccessMode, null);
                    ALUC_Estimate.GetType().GetProperty("RelationshipXML").SetValue(ALUC_Estimate, this.RelationshipXML, null);
                    ALUC_Estimate.GetType().GetProperty("FilterListXML").SetValue(ALUC_Estimate, this.FilterListXML, null);
                    ALUC_Estimate.GetType().GetProperty("FilterCombinationXML").SetValue(ALUC_Estimate, this.FilterCombinationXML, null);
                    ALUC_Estimate.GetType().GetProperty("PageURL").SetValue(ALUC_Estimate, this.PageURL, null);
                    ALUC_Estimate.GetType().GetProperty("AdditionalURLParams").SetValue(ALUC_Estimate, this.AdditionalURLParams, null);
                    ALUC_Estimate.GetType().GetProperty("VersionRequired").SetValue(ALUC_Estimate, this.VersionRequired, null);
                    ALUC_Estimate.GetType().GetProperty("VersionID").SetValue(ALUC_Estimate, this.VersionID, null);
                    ALUC_Estimate.GetType().GetProperty("AutoGenerateEstimateNumber").SetValue(ALUC_Estimate, this.AutoGenerateEstimateNumber, null);
                    ALUC_Estimate.GetType().GetProperty("BackURLForErrorPage").SetValue(ALUC_Estimate, this.BackURLForErrorPage, null);

                    // The events of the edit control are routed through OnEvent_Click in the same
                    // way as the list control's.
                    objOnEvent = ALUC_Estimate.GetType().GetEvent("OnEvent");
                    if (objOnEvent != null)
                    {
                        objOnEvent.AddEventHandler(ALUC_Estimate, new SP_Widget_EventHandler(this.OnEvent_Click));
                    }
                }
            }
            else if (base.DefaultScreenName.ToUpper().Equals(DefaultScreenType.JOBLISTVIEW.ToString()))
            {
                // The job list receives only filter, URL, solution-name and error-page settings;
                // no access modes or estimate ID are passed.
                sControlToLoad = base.GetWidgetVirtualPath("EstimateApprovalsJobList.ascx");
                ALUC_Estimate = Page.LoadControl(sControlToLoad) as UserControl;
                if (ALUC_Estimate != null)
                {
                    ALUC_Estimate.GetType().GetProperty("SetBaseObj").SetValue(ALUC_Estimate, this, null);
                    ALUC_Estimate.GetType().GetProperty("FilterListXML").SetValue(ALUC_Estimate, this.FilterListXML, null);
                    ALUC_Estimate.GetType().GetProperty("FilterCombinationXML").SetValue(ALUC_Estimate, this.FilterCombinationXML, null);
                    ALUC_Estimate.GetType().GetProperty("PageURL").SetValue(ALUC_Estimate, this.PageURL, null);
                    ALUC_Estimate.GetType().GetProperty("AdditionalURLParams").SetValue(ALUC_Estimate, this.AdditionalURLParams, null);
                    ALUC_Estimate.GetType().GetProperty("SolutionNameForFilter").SetValue(ALUC_Estimate, this.SolutionNameForFilter, null);
                    ALUC_Estimate.GetType().GetProperty("BackURLForErrorPage").SetValue(ALUC_Estimate, this.BackURLForErrorPage, null);

                    // Wired only when the job list control declares a public OnEvent event.
                    objOnEvent = ALUC_Estimate.GetType().GetEvent("OnEvent");
                    if (objOnEvent != null)
                    {
                        objOnEvent.AddEventHandler(ALUC_Estimate, new SP_Widget_EventHandler(this.OnEvent_Click));
                    }
                }
            }

            // Only a control loaded by one of the three branches, or left from an earlier call, is
            // added to the widget.
            if (ALUC_Estimate != null)
            {
                // A fixed ID gives the child and its inner controls the same IDs on every request,
                // which ViewState and posted form values need to map back to the rebuilt child.
                ALUC_Estimate.ID = "SP_EstimateWidget";
                this.Controls.Add(ALUC_Estimate);
            }

            // Base processing runs after the child has been added.
            base.CreateChildControls();
        }

        /// <summary>
        /// Render event handler
        /// </summary>
        /// <param name="writer">Generic html control</param>
        protected override void Render(HtmlTextWriter writer)
        {
            // Wraps the output in a div whose id is "Div_" plus this widget's ClientID, so two
            // widgets on one page get distinct ids; for example, ClientID "Est1" gives "Div_Est1".
            writer.Write("<div id='Div_" + this.ClientID + "'>");
            base.Render(writer);
            writer.Write("</div>");
        }

        #endregion

        #region Events

        /// <summary>
        /// OnEvent_Click event handler
        /// </summary>
        /// <param name="obj">Source object</param>
        /// <param name="e">Event args</param>
        protected virtual void OnEvent_Click(object obj, SP_Widget_EventArgs e)
        {
            // Re-raises the child's event with this widget as sender and the same arguments; when
            // the page has no subscriber, nothing happens. It is virtual, so a subclass can change
            // the forwarding.
            try
            {
                if (OnEvent != null)
                {
                    // Associate Event(coming from inside widget) with the OnEvent_Click event from the Client App
                    OnEvent(this, e);
                }
            }
            catch (Exception ex)
            {
                // Any exception from a subscriber is passed on, so it reaches the code in the
                // child that raised the event.
                throw ex;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// RefreshEstimateList public method
        /// </summary>
        public void RefreshEstimateList()
        {
            // Does nothing when no child is loaded. Otherwise it calls the child's public
            // parameterless RefreshEstimateList by name; a child without that method makes
            // GetMethod return null, and the Invoke call then throws.
            if (ALUC_Estimate != null)
            {
                Control objCustomerControl = ALUC_Estimate.FindControl(string.Empty);
                MethodInfo objMethod = ALUC_Estimate.GetType().GetMethod("RefreshEstimateList");
                objMethod.Invoke(ALUC_Estimate, null);
            }
        }

        /// <summary>
        /// GetEstimateTitle estimate title name
        /// </summary>
        /// <returns>Estimate title name</returns>
        public string GetEstimateTitle()
        {
            // Unlike the refresh methods, this checks that the method exists, so the result is
            // null when there is no child or no GetEstimateTitle method.
            MethodInfo objMethod = null;

            if (ALUC_Estimate != null)
            {
                objMethod = ALUC_Estimate.GetType().GetMethod("GetEstimateTitle");
                if (objMethod != null)
                {
                    // The child's return value is cast to string; a method returning another type
                    // throws here.
                    return (string)objMethod.Invoke(ALUC_Estimate, null);
                }
            }

            return null;
        }

        /// <summary>
        /// Refreshes the Work Item list grid
        /// </summary>
        public void RefreshWorkItemGrid()
        {
            // Does nothing without a child; it invokes RefreshWorkItemGrid by name with no
            // arguments, and throws if the loaded control lacks that method.
            if (ALUC_Estimate != null)
            {
                Control objCustomerControl = ALUC_Estimate.FindControl(string.Empty);
                MethodInfo objMethod = ALUC_Estimate.GetType().GetMethod("RefreshWorkItemGrid");
                objMethod.Invoke(ALUC_Estimate, null);
            }
        }

        /// <summary>
        /// Refreshes the Estimate Approvals Job list grid
        /// </summary>
        public void RefreshApprovalsJobList()
        {
            // Does nothing without a child; it invokes RefreshApprovalsJobList by name, which the
            // job list screen's control is expected to define, or Invoke is called on null and
            // throws.
            if (ALUC_Estimate != null)
            {
                Control objCustomerControl = ALUC_Estimate.FindControl(string.Empty);
                MethodInfo objMethod = ALUC_Estimate.GetType().GetMethod("RefreshApprovalsJobList");
                objMethod.Invoke(ALUC_Estimate, null);
            }
        }
        #endregion
    }
}

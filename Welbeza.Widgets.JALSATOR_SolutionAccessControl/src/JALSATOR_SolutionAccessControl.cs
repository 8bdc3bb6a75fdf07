/*
 * Puts a sign-in user control in front of a solution page and handles its sign-in, password-change
 * and end-active-session actions through the infrastructure facade. LoadSignInControl is reached
 * from CreateChildControls while the session is not valid. It loads the control, sets its
 * properties and subscribes to its events, all through reflection. The control's clicks come back
 * into the GenerateEvent_ methods, which call the facade, write error text and flags back onto the
 * control, and then raise this widget's own events. A successful sign-in stores the new UserID and
 * SessionID, writes the user XML and password policies into the user's data folder, and writes an
 * audit entry when auditing is on. The Mode kept in ViewState picks the path: EMAIL can limit
 * sign-in to a packed user-name list or to group members, and can impersonate a user, while EMAIL
 * and INTERSOLUTION also check that the requested page matches the solution page.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.IO;

using Welbeza;
using Welbeza.Solutions;
using Welbeza.Solutions.Facade;
using Welbeza.Solutions.Facade.InfrastructureFacade;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.AuditsFacade;
using Welbeza.Solutions.Facade.UGMFacade;

using Welbeza.Widgets.Base;

namespace Welbeza.Widgets.JALSATOR_SolutionAccessControl
{
	/// <summary>
	/// SessionID and UserID are written back after a successful sign-in or impersonation, so every
	/// facade created later in the same request is built with the new identity.
	/// </summary>
	public class JALSATOR_SolutionAccessControl : WidgetsBase
	{
        /// <summary>
        /// Cookie name prefix. The tenant name is appended after an underscore, so for tenant T1
        /// the sign-in code looks for the cookie WELBEZA_REMEMBER_ME_T1.
        /// </summary>
        private string REMEMBER_ME_COOKIE = "WELBEZA_REMEMBER_ME";
        /// <summary>
        /// System-wide account name and password. Each is passed through ALCommon.Encrypt to
        /// SystemConnect before a user is impersonated, both in EMAIL impersonation and when a
        /// remembered session has expired.
        /// </summary>
        private string str_SystemWideUserName = "<SYSTEM_USER_NAME>";
        private string str_SystemWideUserPassword = "<SYSTEM_USER_PASSWORD>";
        /// <summary>
        /// Caller identity passed to Connect and ImpersonateUser on every sign-in or impersonation
        /// made here.
        /// </summary>
        private const string str_CallerIdentity = "SOLUTIONACCESSCONTROLWIDGET";

        #region OUTPUT PARAMETERS        
        private string m_Mode;
        private string m_OutputXML;
        private string m_UserName;
        private string m_SignInButtonText;
        private string m_SignInSectionHeading;
        private string m_UserNameLabelText;
        private string m_PasswordLabelText;        
        /// <summary>
        /// Only the value Y, in either case, turns on impersonation. LoadSignInControl then signs
        /// the user in without adding the control to the page, and GenerateEvent_SignInClick only
        /// raises the sign-in event.
        /// </summary>
        private string m_Imp;
        private string m_UserNames;
        private string m_PageID;
        private string m_SolutionPage;
        private string m_Groups; 
        private bool m_DisplayLanguageList;
        private bool m_IsProfileLanguage;
        private string m_UserProfileLanguage;
        private string m_ApplicationContext;
        private InfrastructureFacadeClass InfrastructureFacadeObj;
        /// <summary>
        /// Set by ValidateSession and cleared again there when the page check fails. While it is
        /// false, CreateChildControls rebuilds the sign-in control.
        /// </summary>
        private bool IsValid;
        /// <summary>
        /// True only after ValidateSession found a valid session but a failed page-access check.
        /// LoadSignInControl then shows m_OutputXML as the control's error in INTERSOLUTION mode.
        /// </summary>
        private bool IsPageIDValid;
        /// <summary>
        /// The loaded sign-in user control. All of its members are reached by name through
        /// reflection, so each name used here must exist on the control type; otherwise
        /// GetProperty, GetEvent or GetMethod returns null and the following call throws.
        /// </summary>
        private UserControl SolutionAccessControl;
        /// <summary>
        /// Filled only in LoadSignInControl, then passed to Connect and ImpersonateUser.
        /// </summary>
        private string IPAddress;
        /// <summary>
        /// Reset at the start of each non-impersonated sign-in attempt. It is set only when user
        /// XML came back with no error output. TerminateActiveSession_Click reads it after retrying
        /// the sign-in.
        /// </summary>
        private bool IsSigninSuccessful;
        private bool m_UseCookiesData;

        #endregion // OUTPUT PARAMETERS

        #region INPUT PARAMETERS
        public string Imp { set { m_Imp = value; } }
        /// <summary>
        /// Kept in ViewState so that it survives postbacks. The getter restores the field from
        /// ViewState only while the field is still null. The code compares it against EMAIL and
        /// INTERSOLUTION.
        /// </summary>
        public string Mode
        {
            get
            {
                if (m_Mode == null)
                    m_Mode = (string)ViewState["Mode"];
                return m_Mode;
            }
            set
            {
                m_Mode = value;
                ViewState["Mode"] = value;
            }
        }
        public string UserName { get { return m_UserName; } set { m_UserName = value; } }
        /// <summary>
        /// Packed list of allowed login names for EMAIL mode, in the format read by
        /// IsLoginNamePresentInUserNames. The getter re-reads ViewState on every call and refreshes
        /// m_UserNames, which the sign-in code reads directly. On a postback, LoadSignInControl's
        /// read of this property is what fills that field.
        /// </summary>
        public string UserNames
        {
            get
            {                
                m_UserNames = ViewState["UserNames"] as string;
                return m_UserNames;
            }
            set
            {
                ViewState["UserNames"] = m_UserNames = value;
            }
        }

        public string OutputXML { get { return m_OutputXML; } set { m_OutputXML = value; } }
        public string SignInButtonText { set { m_SignInButtonText = value; } }
        public string SignInSectionHeading { set { m_SignInSectionHeading = value; } }
        public string UserNameLabelText { set { m_UserNameLabelText = value; } }
        public string PasswordLabelText { set { m_PasswordLabelText = value; } }
        public string PageID { get { return m_PageID; } set { m_PageID = value; } }
        public string SolutionPage { set { m_SolutionPage = value; } }
        /// <summary>
        /// Packed list of group IDs, in the format read by ParseGroupIDs. Like UserNames, each read
        /// refreshes m_Groups from ViewState, and the sign-in checks and ParseGroupIDs use that
        /// field.
        /// </summary>
        public string Groups
        {
            get
            {
                m_Groups = ViewState["Groups"] as string;
                return m_Groups;
            }
            set
            {
                ViewState["Groups"] = m_Groups = value;
            }
        }
        /// <summary>
        /// Needs LoadSignInControl or CreateCookieAndStoreData to have loaded the control first,
        /// because the value is read straight from the control.
        /// </summary>
        public string LoginHandler
        {
            get
            {
                return (string)SolutionAccessControl.GetType().GetProperty("LoginHandler").GetValue(SolutionAccessControl, null);
            }
        }
       
        public bool DisplayLanguageList { get { return m_DisplayLanguageList; } set { m_DisplayLanguageList = value; } }
        
        public bool IsProfileLanguage { get { return m_IsProfileLanguage; } set { m_IsProfileLanguage = value; } }

        /// <summary>
        /// Read-only. It is filled from the USERLANGUAGE element of the user XML after a sign-in,
        /// an impersonation or a successful password change, and only when IsProfileLanguage is
        /// true and the element is non-empty.
        /// </summary>
        public String UserProfileLanguage
        {
            get
            {
                return m_UserProfileLanguage;
            }
        }
        public string ApplicationContext { get { return m_ApplicationContext; } set { m_ApplicationContext = value; } }
        /// <summary>
        /// When true, and the remember-me cookie exists while a SessionID is already set, sign-in
        /// reuses or restores that session instead of checking the typed password.
        /// </summary>
        public bool UseCookiesData { get { return m_UseCookiesData; } set { m_UseCookiesData = value; } }
        #endregion // INPUT PARAMETERS
        #region EVENTS

        /// <summary>
        /// Keys into the inherited Events handler list. Each public event below stores its
        /// delegates under one of these keys, and the GenerateEvent_ methods fetch them back with
        /// the same key.
        /// </summary>
        private static readonly object EventSignIn_Click = new object();
        private static readonly object EventSave_Click = new object();
        private static readonly object EventTerminateActiveSession_Click = new object();
        public event EventHandler SignIn_Click_Handler { add { Events.AddHandler(EventSignIn_Click, value); } remove { Events.RemoveHandler(EventSignIn_Click, value); } }
        public event EventHandler Save_Click_Handler { add { Events.AddHandler(EventSave_Click, value); } remove { Events.RemoveHandler(EventSave_Click, value); } }
        public event EventHandler TerminateActiveSession_Click_Handler { add { Events.AddHandler(EventTerminateActiveSession_Click, value); } remove { Events.RemoveHandler(EventTerminateActiveSession_Click, value); } }

        #endregion // EVENTS
        /// <summary>
        /// Does nothing, and leaves IsSessionValid as passed, when SessionID or UserID is null.
        /// Otherwise it asks the facade whether the session is still valid. On an INTERSOLUTION
        /// page with a PageID it also runs IsApplicationAccessValid, and a page error turns the
        /// result to false.
        /// </summary>
        public void ValidateSession(ref bool IsSessionValid)
        {           
            if (SessionID != null && UserID != null)
            {
                InfrastructureFacadeObj = new InfrastructureFacadeClass(SessionID, UserID, TenantName, Language);                
                InfrastructureFacadeObj.IsSessionValid(ref IsValid);                
                IsSessionValid = IsValid;
                // Mode is compared here exactly as it is stored, without upper-casing.
                if (IsValid && m_PageID != null 
                    && (string)ViewState["Mode"] == "INTERSOLUTION")
                {
                    String strIsPageAccessValid = IsApplicationAccessValid();
                    if (strIsPageAccessValid != null)
                    {
                        m_OutputXML = strIsPageAccessValid;
                        // Clearing IsValid makes CreateChildControls load the sign-in control.
                        // IsPageIDValid tells LoadSignInControl to show m_OutputXML as the
                        // control's error.
                        IsSessionValid = false;                        
                        IsValid = false;
                        IsPageIDValid = true;
                    }                    
                }
            }
        }

        /// <summary>
        /// Loads the control on demand when none exists yet. It then forwards to the control's own
        /// CreateCookieAndStoreData method, but only if the control type has one. A control loaded
        /// here is not added to the page.
        /// </summary>
        public void CreateCookieAndStoreData()
        {
            if (SolutionAccessControl == null)
            {
                String controlpath = this.GetWidgetVirtualPath("ALUC_SolutionAccessControl.ascx");
                if (!string.IsNullOrEmpty(controlpath))
                {
                    SolutionAccessControl = this.Page.LoadControl(controlpath) as UserControl;
                }
            }
            if (SolutionAccessControl.GetType().GetMethod("CreateCookieAndStoreData") != null)
            {
                SolutionAccessControl.GetType().GetMethod("CreateCookieAndStoreData").Invoke(SolutionAccessControl, null);
            }
        }

		#region WIDGETS OVERRIDE AND LOAD/INITIALISE FUNCTION
		/// <summary>
		/// Runs the sign-in path only while IsValid is false, so ValidateSession must run earlier
		/// in the request for an authenticated page to skip the sign-in control. Any earlier child
		/// controls are removed before the new one is added.
		/// </summary>
		protected override void CreateChildControls()
        {            
            if (IsValid == false)
            {
                this.Controls.Clear();
                LoadSignInControl();
            }                        
        }

        /// <summary>
        /// Builds the sign-in control only when a Mode is stored in ViewState; with no Mode nothing
        /// is loaded. The control is configured through reflection and its three click events are
        /// wired to this widget's handlers. Mode then shapes it: EMAIL either impersonates the
        /// named user or pre-fills the user name, and other modes get the tenant's language list
        /// when requested.
        /// </summary>
        protected void LoadSignInControl()
        {            
            string controlpath = null;
            string strOutputUserXml = null;
            string strTenantSetting = null;
            string strTenantConfiguration = null;
            ulong ullSessionID = 0;
            string strServiceOutXml = null;
            IPAddress = ALCommon.GetHostIPAddress();
            if ((string)ViewState["Mode"] != null) // Intra Solution
            {
                controlpath = this.GetWidgetVirtualPath("ALUC_SolutionAccessControl.ascx");
                SolutionAccessControl = this.Page.LoadControl(controlpath) as UserControl;
                // A fixed ID gives the control the same ID on every postback, which ASP.NET needs
                // in order to route the control's events back to it.
                SolutionAccessControl.GetType().GetProperty("ID").SetValue(SolutionAccessControl, "LoginUC", null);
                SolutionAccessControl.GetType().GetProperty("SetBaseObj").SetValue(SolutionAccessControl, (WidgetsBase)this, null);
                // SignInClick, SaveClick and TerminateActiveSessionClick are routed to the
                // handlers below. Those handlers call the facade and then raise this widget's
                // matching events.
                SolutionAccessControl.GetType().GetEvent("SignInClick").AddEventHandler(SolutionAccessControl, new EventHandler(SignIn_Click));
                SolutionAccessControl.GetType().GetEvent("SaveClick").AddEventHandler(SolutionAccessControl, new EventHandler(Save_Click));
                SolutionAccessControl.GetType().GetEvent("TerminateActiveSessionClick").AddEventHandler(SolutionAccessControl, new EventHandler(TerminateActiveSession_Click));                
                
                SolutionAccessControl.GetType().GetProperty("TenantName").SetValue(SolutionAccessControl, TenantName, null);
                SolutionAccessControl.GetType().GetProperty("UserID").SetValue(SolutionAccessControl, UserID, null);
                // Reading UserNames and Groups here also refreshes m_UserNames and m_Groups from
                // ViewState, ready for the later sign-in checks.
                SolutionAccessControl.GetType().GetProperty("UserNames").SetValue(SolutionAccessControl, UserNames, null);
                SolutionAccessControl.GetType().GetProperty("Groups").SetValue(SolutionAccessControl, Groups, null);
                SolutionAccessControl.GetType().GetProperty("Language").SetValue(SolutionAccessControl, Language, null);
                SolutionAccessControl.GetType().GetProperty("ApplicationContext").SetValue(SolutionAccessControl, ApplicationContext, null);
                SolutionAccessControl.GetType().GetProperty("SignInButtonText").SetValue(SolutionAccessControl, m_SignInButtonText, null);
                SolutionAccessControl.GetType().GetProperty("SignInSectionHeading").SetValue(SolutionAccessControl, m_SignInSectionHeading, null);
                SolutionAccessControl.GetType().GetProperty("UserNameLabelText").SetValue(SolutionAccessControl, m_UserNameLabelText, null);
                SolutionAccessControl.GetType().GetProperty("PasswordLabelText").SetValue(SolutionAccessControl, m_PasswordLabelText, null);
                SolutionAccessControl.GetType().GetProperty("DisplayLanguageList").SetValue(SolutionAccessControl, m_DisplayLanguageList, null);
                
                if (((string)ViewState["Mode"]).ToUpper() == "EMAIL")
                {
                    // Impersonation path. The widget connects as the system-wide account to get
                    // the tenant setting, then impersonates m_UserName. The user never sees the
                    // control, because it is not added to Controls further down.
                    if (m_Imp != null && m_Imp.ToUpper().CompareTo("Y") == 0)
                    {
                        InfrastructureFacadeObj = new InfrastructureFacadeClass(SessionID, UserID, TenantName, Language);
                        strServiceOutXml = InfrastructureFacadeObj.SystemConnect(ALCommon.Encrypt(str_SystemWideUserName), ALCommon.Encrypt(str_SystemWideUserPassword), ref strTenantSetting);
                        // Each facade call that returns non-null output stores it in m_OutputXML,
                        // so the latest non-null output is the one that remains.
                        if (strServiceOutXml != null)
                            m_OutputXML = strServiceOutXml;
                        // ImpersonateUser is tried only when SystemConnect produced a tenant
                        // setting. Otherwise strServiceOutXml keeps the SystemConnect result.
                        if (strTenantSetting != null)
                            strServiceOutXml = InfrastructureFacadeObj.ImpersonateUser(m_UserName, TenantName, strTenantSetting, IPAddress, m_Mode, str_CallerIdentity, ref ullSessionID, ref strOutputUserXml);
                        if (strServiceOutXml != null)
                            m_OutputXML = strServiceOutXml;
                        // User XML means the impersonation succeeded. The widget takes on the
                        // impersonated UserID and, further down, the new SessionID.
                        if (strOutputUserXml != null)
                        {
                            if (((string)ViewState["Mode"]).ToUpper() == "EMAIL")
                            {
                                SolutionAccessControl.GetType().GetProperty("IsModeEmail").SetValue(SolutionAccessControl, true, null);
                            }

                            // GetUserIDfromUserXML gives 0 when the XML has no USER/USERID, and
                            // then UserID becomes "0".
                            ulong ullUserID = GetUserIDfromUserXML(strOutputUserXml);
                            UserID = ullUserID.ToString();
                            SolutionAccessControl.GetType().GetProperty("UserID").SetValue(SolutionAccessControl, ullUserID.ToString(), null);
                            if (IsProfileLanguage && !string.IsNullOrEmpty(ALCommon.GetInnerValue(ref strOutputUserXml, "<USERLANGUAGE>", "</USERLANGUAGE>")))
                            {
                                m_UserProfileLanguage = ALCommon.GetInnerValue(ref strOutputUserXml, "<USERLANGUAGE>", "</USERLANGUAGE>");
                            }
                            String strPath;
                            // The data folder comes from the tenant and the new UserID. It is
                            // created if missing, and the user XML is written into it as the
                            // UserID followed by .xml, for example 42.xml for user 42.
                            strPath = Solutions.ALSolutionCommon.GetDataFolderPath(this.TenantName, this.UserID);
                            CreateFolderHierarchy(strPath);
                            SaveXML(strOutputUserXml, strPath, UserID + ".xml");
                            // Saving Password Policies in folder hierarchy
                            String strPPOut = null;
                            // A null service result means success. Only then, and only when
                            // policies came back, are they saved as the tenant name followed by
                            // _PasswordPolicies.xml.
                            String strSPOut = InfrastructureFacadeObj.GetPasswordPolicies(ref strPPOut);
                            if (strSPOut == null && strPPOut != null)
                                SaveXML(strPPOut, strPath, TenantName + "_PasswordPolicies.xml");
                            SessionID = ullSessionID.ToString();                            
                        }
                        if (strServiceOutXml != null)
                            m_OutputXML = strServiceOutXml;
                        // Goes through the same handler as a click. With Imp set to Y,
                        // GenerateEvent_SignInClick only raises SignIn_Click_Handler.
                        SignIn_Click(this, null);
                    }
                    else
                    {
                        // Without impersonation, the EMAIL link only pre-fills the user name; the
                        // user still types the password.
                        SolutionAccessControl.GetType().GetProperty("UserName").SetValue(SolutionAccessControl, m_UserName, null);
                        SolutionAccessControl.GetType().GetProperty("IsModeEmail").SetValue(SolutionAccessControl, true, null);
                    }
                }
                else
                {
                    SolutionAccessControl.GetType().GetProperty("IsModeEmail").SetValue(SolutionAccessControl, false, null);
                    // The language list comes from the tenant setting LANGUAGELIST and is wrapped
                    // in a LANGUAGELIST element before it is handed to the control.
                    if (m_DisplayLanguageList == true)
                    {
                        // The facade may already exist from ValidateSession; a new one is created
                        // only when it does not.
                        if(InfrastructureFacadeObj == null)
                        {
                            InfrastructureFacadeObj = new InfrastructureFacadeClass(SessionID, UserID, TenantName, Language);
                        }
                        InfrastructureFacadeObj.GetTenantSetting("LANGUAGELIST", ref strTenantConfiguration);
                        SolutionAccessControl.GetType().GetProperty("LanguageListXml").SetValue(SolutionAccessControl,"<LANGUAGELIST>" + strTenantConfiguration + "</LANGUAGELIST>", null);
                    }
                }

                // An INTERSOLUTION page-access failure found earlier by ValidateSession is shown
                // as the control's error.
                if (((string)ViewState["Mode"]).ToUpper() == "INTERSOLUTION"
                    && IsPageIDValid == true)
                {
                    SolutionAccessControl.GetType().GetProperty("ErrorString").SetValue(SolutionAccessControl, m_OutputXML, null);
                    SolutionAccessControl.GetType().GetProperty("ErrorXML").SetValue(SolutionAccessControl, m_OutputXML, null);
                }

                // The control is added to the page in every case except impersonation.
                if (m_Imp == null || m_Imp.ToUpper().CompareTo("Y") != 0)
                {
                    if (SolutionAccessControl != null)
                        this.Controls.Add(SolutionAccessControl);
                }
            }
        }       
        #endregion // WIDGETS OVERRIDE AND LOAD/INITIALISE FUNCTION
        /// <summary>
        /// Private target for the control's SignInClick event. It only forwards to the virtual
        /// GenerateEvent_SignInClick, which a subclass can override.
        /// </summary>
        private void SignIn_Click(Object sender, EventArgs e)
        {
            GenerateEvent_SignInClick(sender, e);
        }
        /// <summary>
        /// Private target for the control's SaveClick event. It forwards to the virtual
        /// GenerateEvent_SaveClick.
        /// </summary>
        private void Save_Click(Object sender, EventArgs e)
        {
            GenerateEvent_SaveClick(sender, e);
        }
        /// <summary>
        /// Ends the session the control names and then retries the sign-in.
        /// TerminateActiveSession_Click_Handler is raised unless the retried sign-in succeeds,
        /// because the sign-in event has already fired in that case.
        /// </summary>
        protected void TerminateActiveSession_Click(Object sender, EventArgs e)
        {
            ulong ullActiveSessionID = 0;
            string strOutputXML = null;            
            // Any exception in this block, including a failed reflection lookup or cast, ends the
            // method with no event raised.
            try
            {
                // GenerateEvent_SignInClick sets ActiveSessionToTerminate after a failed sign-in,
                // using the session ID that attempt returned. A value of 0 means there is nothing
                // to end.
                ullActiveSessionID = (ulong)SolutionAccessControl.GetType().GetProperty("ActiveSessionToTerminate").GetValue(SolutionAccessControl, null);
                
                if (ullActiveSessionID == 0)
                {
                    SolutionAccessControl.GetType().GetProperty("ActiveSessionTerminated").SetValue(SolutionAccessControl, false, null);
                }
                else
                {
                    // The facade is built around the session being ended, so SignOut closes that
                    // session and not the current one. Empty output means the sign-out succeeded.
                    InfrastructureFacadeObj = new InfrastructureFacadeClass(ullActiveSessionID.ToString(), UserID, TenantName, Language);
                    strOutputXML = InfrastructureFacadeObj.SignOut();
                    if (!String.IsNullOrEmpty(strOutputXML))
                    {
                        SolutionAccessControl.GetType().GetProperty("ActiveSessionTerminated").SetValue(SolutionAccessControl, false, null);
                    }
                    else
                    {
                        SolutionAccessControl.GetType().GetProperty("ActiveSessionTerminated").SetValue(SolutionAccessControl, true, null);

                        // After the other session ends, the sign-in is retried with the
                        // credentials the control still holds. On success the sign-in event has
                        // already fired, so the terminate event is skipped.
                        GenerateEvent_SignInClick(sender, e);

                        if (IsSigninSuccessful == true)
                        {
                            return;
                        }                            
                    }
                }

                // Reached when nothing was ended, when SignOut failed, or when the retried sign-in
                // did not succeed.
                EventHandler handler = (EventHandler)Events[EventTerminateActiveSession_Click];
                if (handler != null) handler(sender, e);
            }
            catch
            {
            }            
        }
        /// <summary>
        /// Changes the password using the old and new values read from the control. ChangePassword
        /// returns null on success, or error XML whose ERROR/MESSAGE text becomes the control's
        /// ChangePasswordError. On success the error is cleared and, with IsProfileLanguage on, the
        /// user's language is reloaded. Save_Click_Handler is raised in both cases.
        /// </summary>
        protected virtual void GenerateEvent_SaveClick(Object Sender, EventArgs e)
        {
            String strOldPassword = (string)SolutionAccessControl.GetType().GetProperty("OldPassword").GetValue(SolutionAccessControl, null);
            String strNewPassword = (string)SolutionAccessControl.GetType().GetProperty("NewPassword").GetValue(SolutionAccessControl, null);
            String strOutputUserXml = null;
            String strInputDataInfo = null;
            UserFacade ObjUser = null;
            // Calls the Infrastructure's ChangePassword Method
            InfrastructureFacadeObj = new InfrastructureFacadeClass(SessionID, UserID, TenantName, Language);
            // UserID must parse as an unsigned 64-bit number, or Convert.ToUInt64 throws.
            String strPasswordChangeStatus = InfrastructureFacadeObj.ChangePassword(System.Convert.ToUInt64(UserID), strOldPassword, strNewPassword);
            if (strPasswordChangeStatus != null)
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strPasswordChangeStatus);
                // The error XML is read with ERROR at the root and its MESSAGE child as the text
                // to show.
                XmlNode xmlNode = xmlDoc.SelectSingleNode("ERROR/MESSAGE");

                SolutionAccessControl.GetType().GetProperty("ChangePasswordError").SetValue(SolutionAccessControl, xmlNode.InnerText, null);
                xmlNode = null;
                xmlDoc = null;
            }
            else // Success
            {
                SolutionAccessControl.GetType().GetProperty("ChangePasswordError").SetValue(SolutionAccessControl, null, null);

                if (IsProfileLanguage)
                {
                    
                    // Template naming the fields GetUser should fill in: the user ID and the
                    // language.
                    strInputDataInfo = "<USER><USERID></USERID><USERLANGUAGE></USERLANGUAGE></USER>";
                    ObjUser = new UserFacade(SessionID, UserID, TenantName, Language);
                    // strPasswordChangeStatus is reused for the GetUser result. On this path,
                    // m_OutputXML below therefore holds the GetUser error, or null.
                    strPasswordChangeStatus = ObjUser.GetUser(System.Convert.ToUInt64(UserID), strInputDataInfo, null, ref strOutputUserXml);
                    if (string.IsNullOrEmpty(strPasswordChangeStatus) && !string.IsNullOrEmpty(ALCommon.GetInnerValue(ref strOutputUserXml, "<USERLANGUAGE>", "</USERLANGUAGE>")))
                    {
                        m_UserProfileLanguage = ALCommon.GetInnerValue(ref strOutputUserXml, "<USERLANGUAGE>", "</USERLANGUAGE>");
                    }
                }
            }
            // On a failed change this is the ChangePassword error XML; after a plain success it is
            // null.
            m_OutputXML = strPasswordChangeStatus;
            EventHandler handler = (EventHandler)Events[EventSave_Click];
            if (handler != null) handler(Sender, e);
        }
        /// <summary>
        /// Signs the user in and reports the outcome. Impersonation only raises the event.
        /// Otherwise the typed name and password are read from the control. EMAIL restrictions are
        /// checked first. The remembered session is then reused or restored, or the widget connects
        /// with the credentials. Returned user XML sets the UserID and saves the user files. Error
        /// output is audited as a failure and shown on the control. A clean result sets SessionID,
        /// audits the sign-in, checks page access and raises SignIn_Click_Handler.
        /// </summary>
        protected virtual void GenerateEvent_SignInClick(Object Sender, EventArgs e)
        {
            String strAuditInfo = null;
            String strAuditData = "";
            StringBuilder strbXML = new StringBuilder();
            Audits ObjAudit = null;

            XmlDocument xmlDoc = new XmlDocument();
            SearchConfiguration ObjSrchConfigure = new SearchConfiguration(SessionID, UserID, TenantName, Language);
            StringDictionary stDict = null;
            String strMessage = null;
            String strOutputXML = null;
            bool bIsSessionValid = false;
            String strTenantSetting = null;
            bool bIsUserPasswordExpired = false;
            String strCookieLoginName = null;
            String strServerVariables = null;

            // With impersonation the sign-in was already done in LoadSignInControl, so only the
            // event is raised.
            if (m_Imp != null && m_Imp.ToUpper().CompareTo("Y") == 0)
            {
                EventHandler handler = (EventHandler)Events[EventSignIn_Click];
                if (handler != null) handler(Sender, e);
            }
            else
            {      
                //Collecting "LoginID" & "Password" from the Widget level UI
                String strLoginName = (string)SolutionAccessControl.GetType().GetProperty("UserName").GetValue(SolutionAccessControl, null);
                String strPassword = (string)SolutionAccessControl.GetType().GetProperty("Password").GetValue(SolutionAccessControl, null);            
                ulong ullSessionID = 0;
                String strUserXML = null;
                // Grab the EventHandler so that it can be invoked on successful signin.
                EventHandler handler = (EventHandler)Events[EventSignIn_Click];

                //Added for Global Password Policy
                bool bUserExists = false;
                // Stored before any check, so the typed name is available from UserName even when
                // sign-in fails.
                m_UserName = strLoginName;
                //Added for Global Password Policy
                IsSigninSuccessful = false;

                // Client host, browser type and user agent. The string is escaped once for XML and
                // reused in each audit entry below.
                strServerVariables = SecurityElement.Escape("ClientHostName:" + System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_HOST"]
                    + " BrowserType :" + System.Web.HttpContext.Current.Request.Browser.Type
                    + " BrowserUserAgent:" + System.Web.HttpContext.Current.Request.ServerVariables["HTTP_USER_AGENT"]);

                // EMAIL restriction with a user-name list. The name must be in that list or else
                // belong to one of the listed groups. The list is checked first, so groups are
                // searched only when the name is not found.
                if (((string)ViewState["Mode"]).ToUpper() == "EMAIL" && m_UserNames != null && m_UserNames != "")
                {
                    if (!this.IsLoginNamePresentInUserNames(strLoginName))
                    {
                        bUserExists = false;

                        //If Emai link users is not present, then check if it is in Group aswell
                        if (m_Groups != null && m_Groups != "")
                        {
                            if (this.IsLoginNamePresentInGroups(strLoginName))
                            {
                                bUserExists = true;
                            }                        
                        }

                        if(bUserExists == false)
                        {
                            // Unauthorized: the localized ERR_LOGIN_UNAUTHORIZEDUSER message, with
                            // the login name filled in for USERNAME, becomes both the control's
                            // error and m_OutputXML. The sign-in event is still raised, and no
                            // connect is attempted.
                            stDict = new StringDictionary();
                            stDict.Add("USERNAME", strLoginName);
                            strMessage = Localization.GetString("ALErrorResource", TenantName, "ERR_LOGIN_UNAUTHORIZEDUSER", stDict);
                           

                            SolutionAccessControl.GetType().GetProperty("ErrorString").SetValue(SolutionAccessControl, strMessage, null);
                            SolutionAccessControl.GetType().GetProperty("ErrorXML").SetValue(SolutionAccessControl, strMessage, null);
                            m_OutputXML = strMessage;
                            if (handler != null) handler(Sender, e);

                            return;                        
                        }
                    }
                }
                else if (((string)ViewState["Mode"]).ToUpper() == "EMAIL" && m_Groups != null && m_Groups != "")
                {
                    if(this.IsLoginNamePresentInGroups(strLoginName))
                    {
                        bUserExists = true;
                    }

                    if (bUserExists == false)
                    {
                        stDict = new StringDictionary();
                        stDict.Add("USERNAME", strLoginName);
                        strMessage = Localization.GetString("ALErrorResource", TenantName, "ERR_LOGIN_UNAUTHORIZEDUSER", stDict);
                        SolutionAccessControl.GetType().GetProperty("ErrorString").SetValue(SolutionAccessControl, strMessage, null);
                        SolutionAccessControl.GetType().GetProperty("ErrorXML").SetValue(SolutionAccessControl, strMessage, null);
                        m_OutputXML = strMessage;
                        if (handler != null) handler(Sender, e);
                        return;  
                    }                
                }

                HttpCookie rememberMeCookie = this.Page.Request.Cookies[REMEMBER_ME_COOKIE + "_" + this.TenantName];

                // A fresh facade built from the current, possibly empty, session values. The
                // branches below use it to connect or to revalidate.
                InfrastructureFacadeObj = new InfrastructureFacadeClass(SessionID, UserID, TenantName, Language);                

                // if cookie values has to be used and unique session already exist
                if (UseCookiesData == true
                    && rememberMeCookie != null
                    && !string.IsNullOrEmpty(SessionID))
                {                    
                    // Remembered-session path, taken only when cookies are allowed, the cookie is
                    // present and a SessionID is already set. A session that is still valid is
                    // reused as it is.
                    strOutputXML = InfrastructureFacadeObj.IsSessionValid(ref bIsSessionValid);

                    // For an expired session, the system account connects and then impersonates
                    // with no user name.
                    if (!bIsSessionValid)
                    {
                        //Connect with system wide username and password
                        strOutputXML = InfrastructureFacadeObj.SystemConnect(ALCommon.Encrypt(str_SystemWideUserName),
                                                                            ALCommon.Encrypt(str_SystemWideUserPassword),
                                                                            ref strTenantSetting);

                        if (!String.IsNullOrEmpty(strOutputXML))
                            m_OutputXML = strOutputXML;
                                                
                        if (!String.IsNullOrEmpty(strTenantSetting))
                        {
                            //Impersonate the user of the remembered session
                            strOutputXML = InfrastructureFacadeObj.ImpersonateUser(null, TenantName, 
                                                                                    strTenantSetting, 
                                                                                    IPAddress,  
                                                                                     m_Mode, 
                                                                                     str_CallerIdentity,
                                                                                     ref ullSessionID,
                                                                                     ref strUserXML);

                            if (!String.IsNullOrEmpty(strOutputXML))
                                m_OutputXML = strOutputXML;
                        }                        
                    }
                    else
                    {
                        // Valid session: its ID is parsed into ullSessionID, and a non-numeric
                        // SessionID leaves 0.
                        ulong.TryParse(SessionID, out ullSessionID);
                    }

                    // user is authenticated ; need to check password expiry 
                    if (string.IsNullOrEmpty(strOutputXML))
                    {                        
                        // Runs only when there is no error so far. strUserXML is passed by
                        // reference into IsUserPasswordExpired, and its LOGINNAME is then compared
                        // with the typed name.
                        strOutputXML = InfrastructureFacadeObj.IsUserPasswordExpired(ref strUserXML, ref bIsUserPasswordExpired);
                        m_OutputXML = strOutputXML;

                        strCookieLoginName = GetUserAttributefromUserXML(strUserXML, 
                                                                    "LOGINNAME");
                        // An empty typed name takes the remembered login name, which is then shown
                        // in the control.
                        if (string.IsNullOrEmpty(m_UserName))
                        {
                            m_UserName = strCookieLoginName;
                            SolutionAccessControl.GetType().GetProperty("UserName").SetValue(SolutionAccessControl, m_UserName, null);
                        }
                        else if (string.Compare(m_UserName, strCookieLoginName, true) != 0)
                        {
                            // the remembered session belongs to another user
                            SolutionAccessControl.GetType().GetProperty("UseCookiesData").SetValue(SolutionAccessControl, false, null);
                            // A different user typed a name. Cookie use is turned off on the
                            // control, the remember-me box is unchecked if the control supports
                            // that, and the remembered session is signed out. The method returns
                            // without raising any event.
                            if (SolutionAccessControl.GetType().GetMethod("UncheckRememeberMeCheckBox") != null)
                            {
                                SolutionAccessControl.GetType().GetMethod("UncheckRememeberMeCheckBox").Invoke(SolutionAccessControl, null);
                            }
                            InfrastructureFacadeObj.SignOut();
                            return;
                        }
                    } 
                }
                else
                {
                    // Normal path: connect with the typed name and password. Null output means
                    // success.
                    strOutputXML = InfrastructureFacadeObj.Connect(strLoginName, strPassword,
                                                                        IPAddress, m_Mode,
                                                                        str_CallerIdentity,
                                                                        ref ullSessionID, ref strUserXML);

                    m_OutputXML = strOutputXML;
                }

                // User XML means the user was identified, even when strOutputXML also carries an
                // error. IsUserAuthorized is set in either case, but IsSigninSuccessful only
                // without an error.
                if (strUserXML != null)
                {
                    // Retrieve the UserID from the User XML and set the value of the UserID property to the retrieved value
                    ulong ullUserID = GetUserIDfromUserXML(strUserXML);
                    UserID = ullUserID.ToString();
                    SolutionAccessControl.GetType().GetProperty("UserID").SetValue(SolutionAccessControl, ullUserID.ToString(), null);
                    if (IsProfileLanguage && !string.IsNullOrEmpty(ALCommon.GetInnerValue(ref strUserXML, "<USERLANGUAGE>", "</USERLANGUAGE>")))
                    {
                        m_UserProfileLanguage = ALCommon.GetInnerValue(ref strUserXML, "<USERLANGUAGE>", "</USERLANGUAGE>");
                    }
                    String strPath;
                    // Create folder hierarchy in the server coresponding to the UserID
                    strPath = Solutions.ALSolutionCommon.GetDataFolderPath(this.TenantName, this.UserID);
                    // Same folder and file layout as the impersonation path: the user XML is saved
                    // as the UserID followed by .xml, and the policies are saved after it.
                    CreateFolderHierarchy(strPath);
                    SaveXML(strUserXML, strPath, UserID + ".xml");
                    // Saving Password Policies in folder hierarchy
                    String strPPOut = null;
                    String strSPOut = InfrastructureFacadeObj.GetPasswordPolicies(ref strPPOut);
                    if (strSPOut == null && strPPOut != null)
                        SaveXML(strPPOut, strPath, TenantName + "_PasswordPolicies.xml");

                    // Set the session-valid property to true
                    SolutionAccessControl.GetType().GetProperty("IsUserAuthorized").SetValue(SolutionAccessControl, true, null);
                    if (string.IsNullOrEmpty(strOutputXML))
                    {
                        IsSigninSuccessful = true;                       
                    } 
                }

                // Any output XML here is treated as a failure. Audit entries are written when
                // auditing is on, and the ERROR/MESSAGE text is shown on the control.
                if (strOutputXML != null)
                {
                    //Audits
                    if (Solutions.ALSolutionCommonExtension.IsAuditingEnabled(this.Page, SessionID, UserID, TenantName, Language))
                    {

                        // strOutputXML is read as XML with an ERROR root. The MESSAGE and
                        // ERRORCODE children may each be missing, and the checks below allow for
                        // that.
                        xmlDoc.LoadXml(strOutputXML);
                        XmlNode xmlNode = xmlDoc.SelectSingleNode("ERROR/MESSAGE");
                        XmlNode xmlNodeErrorCode = xmlDoc.SelectSingleNode("ERROR/ERRORCODE");

                        strAuditInfo = null;
                        strbXML = new StringBuilder();
                        strbXML.Append("<AUDITLOG>");
                        strbXML.Append("<USER_BROWSER_IP>" + System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"] + "</USER_BROWSER_IP>");
                        strbXML.Append("<REQUEST_INFORMATION>" + strServerVariables + "</REQUEST_INFORMATION>");
                        strbXML.Append("<SESSIONID>" + ullSessionID.ToString() + "</SESSIONID>");



                        // The failure description is added only when a login name was typed. The
                        // reason is appended when the error has a MESSAGE.
                        if (!string.IsNullOrEmpty(strLoginName))
                        {
                            if (xmlNode != null)
                            {
                                // Single space only in LOGDESCRIPTION, as a double space is taken as LF in the standard audit log
                                strbXML.Append("<LOGDESCRIPTION>User login failure for user '" + SecurityElement.Escape(strLoginName) + "'. Reason: " + SecurityElement.Escape(xmlNode.InnerText) + " </LOGDESCRIPTION>");
                            }
                            else
                            {
                                strbXML.Append("<LOGDESCRIPTION>User login failure for user '" + SecurityElement.Escape(strLoginName) + "'. </LOGDESCRIPTION>");
                            }
                        }
                        // With no UserID yet, the entry is tied to the fixed relation value 102
                        // instead.
                        if (string.IsNullOrEmpty(UserID))
                        {
                            strbXML.Append("<AUDITLOG_USER TYPE=\"RELATION\">102</AUDITLOG_USER>");
                        }
                        else
                        {
                            strbXML.Append("<AUDITLOG_USER TYPE=\"RELATION\">" + UserID + "</AUDITLOG_USER>");
                        }

                        strbXML.Append("</AUDITLOG>");
                        // Audit Information Added
                        strAuditInfo = strbXML.ToString();
                        // Login activity auditing
                        ObjAudit = new Audits(SessionID, UserID, TenantName, Language);
                        strAuditData = "LOGIN FAILURE";
                        ObjAudit.StampAudit(ref strAuditInfo, true, "SESSIONMANAGER", strAuditData);

                        // A second entry, USER ACCOUNT LOCK, follows when the error code is
                        // AUTHENTICATION_FAILED and the message contains LOCKED in any case, for
                        // example "Account is locked".
                        if (xmlNodeErrorCode != null && xmlNodeErrorCode.InnerText.ToUpper().CompareTo("AUTHENTICATION_FAILED") == 0)
                        {
                            if (xmlNode != null && xmlNode.InnerText.ToUpper().Contains("LOCKED"))
                            {
                                //Account locked audit log
                                strAuditInfo = null;
                                strbXML = new StringBuilder();
                                strbXML.Append("<AUDITLOG>");
                                strbXML.Append("<USER_BROWSER_IP>" + System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"] + "</USER_BROWSER_IP>");
                                strbXML.Append("<REQUEST_INFORMATION>" + strServerVariables + "</REQUEST_INFORMATION>");
                                strbXML.Append("<AUDITLOG_USER TYPE=\"RELATION\">102</AUDITLOG_USER>");
                                strbXML.Append("<SESSIONID>" + ullSessionID.ToString() + "</SESSIONID>");
                                if (!string.IsNullOrEmpty(strLoginName))
                                {
                                    strbXML.Append("<LOGDESCRIPTION>Account locked for User '" + SecurityElement.Escape(strLoginName) + "'.</LOGDESCRIPTION>");
                                }
                                strbXML.Append("</AUDITLOG>");
                                // Audit Information Added
                                strAuditInfo = strbXML.ToString();
                                // Login activity auditing
                                ObjAudit = new Audits(SessionID, UserID, TenantName, Language);
                                strAuditData = "USER ACCOUNT LOCK";
                                ObjAudit.StampAudit(ref strAuditInfo, true, "USER GROUP MANAGEMENT", strAuditData);

                            }
                        }
                    }
                    
                    // The error XML is parsed again outside the audit block, so this part runs
                    // whether or not auditing is enabled.
                    XmlDocument oXMLDoc = new XmlDocument();
                    oXMLDoc.LoadXml(strOutputXML);
                    string strMessageError = oXMLDoc.SelectSingleNode("ERROR/MESSAGE").InnerText;
                    // The session ID from this failed attempt is kept on the control.
                    // TerminateActiveSession_Click signs out that session when the user asks to
                    // end it.
                    SolutionAccessControl.GetType().GetProperty("ActiveSessionToTerminate").SetValue(SolutionAccessControl, ullSessionID, null);
                    SolutionAccessControl.GetType().GetProperty("ErrorString").SetValue(SolutionAccessControl, strMessageError, null);
                    SolutionAccessControl.GetType().GetProperty("ErrorXML").SetValue(SolutionAccessControl, strOutputXML, null);

                    // IsModeEmail stays on only in EMAIL mode with an empty user-name list, not a
                    // null one.
                    if (((string)ViewState["Mode"]).ToUpper() == "EMAIL" && m_UserNames == "")
                        SolutionAccessControl.GetType().GetProperty("IsModeEmail").SetValue(SolutionAccessControl, true, null);
                    else
                        SolutionAccessControl.GetType().GetProperty("IsModeEmail").SetValue(SolutionAccessControl, false, null);
                }
                else
                {
                    // Success: the error is cleared and SessionID is set before auditing, so
                    // IsAuditingEnabled and the SIGNIN entry both use the new session.
                    SolutionAccessControl.GetType().GetProperty("ErrorXML").SetValue(SolutionAccessControl, null, null);
                    SessionID = ullSessionID.ToString();
                    if (Solutions.ALSolutionCommonExtension.IsAuditingEnabled(this.Page, SessionID, UserID, TenantName, Language))
                    {
                        String user = Solutions.ALSolutionCommon.GetFormattedUserName(UserID, TenantName, Language);

                        strAuditInfo = null;
                        strbXML = new StringBuilder();
                        strbXML.Append("<AUDITLOG>");
                        strbXML.Append("<LOGDESCRIPTION>" + user + " logged on to the application.</LOGDESCRIPTION>");
                        strbXML.Append("<SESSIONID>" + ullSessionID.ToString() + "</SESSIONID>");
                        strbXML.Append("<USER_BROWSER_IP>" + System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"] + "</USER_BROWSER_IP>");
                        strbXML.Append("<REQUEST_INFORMATION>" + strServerVariables + "</REQUEST_INFORMATION>");

                        strbXML.Append("<AUDITLOG_USER TYPE=\"RELATION\">" + UserID + "</AUDITLOG_USER>");
                        strbXML.Append("</AUDITLOG>");
                        strAuditInfo = strbXML.ToString();
                        // Login activity auditing
                        ObjAudit = new Audits(ullSessionID.ToString(), UserID, TenantName, Language);
                        ObjAudit.StampAudit(ref strAuditInfo, true, "SESSIONMANAGER", "SIGNIN");
                    }

                    

                    //intra solution page access auditing in case of EMAIL and INTRASOLUTION
                    if (m_PageID != null)
                    {
                        // After a sign-in in EMAIL or INTERSOLUTION mode with a PageID, the page
                        // check runs. A failure is shown on the control and stored in m_OutputXML,
                        // but the sign-in stands and the event is still raised.
                        if (((string)ViewState["Mode"]).ToUpper() == "EMAIL" ||
                            ((string)ViewState["Mode"]).ToUpper() == "INTERSOLUTION") // Intra Solution
                        {
                            String strIsPageAccessValid = IsApplicationAccessValid();

                            if (strIsPageAccessValid != null)
                            {
                                SolutionAccessControl.GetType().GetProperty("ErrorString").SetValue(SolutionAccessControl, strIsPageAccessValid, null);
                                SolutionAccessControl.GetType().GetProperty("ErrorXML").SetValue(SolutionAccessControl, strIsPageAccessValid, null);

                                if (((string)ViewState["Mode"]).ToUpper() == "EMAIL")
                                    SolutionAccessControl.GetType().GetProperty("IsModeEmail").SetValue(SolutionAccessControl, true, null);

                                m_OutputXML = strIsPageAccessValid;
                            }
                        }
                    }   

                    // On the connect path the event is raised only here. The failure branch above
                    // does not raise it.
                    if (handler != null) handler(Sender, e);
                }

                //new session sessionID is set here insted after login so that the new session gets the language id from the access control before login.
                if (ullSessionID != 0)
                {
                    // Any nonzero session ID from Connect or impersonation becomes SessionID,
                    // including one returned with an error.
                    SessionID = ullSessionID.ToString();
                }
            }
        }
        
        /// <summary>
        /// Reads USER/USERID as an unsigned number, for example 42 from
        /// &lt;USER&gt;&lt;USERID&gt;42&lt;/USERID&gt;&lt;/USER&gt;. A missing USER, a missing
        /// USERID, a non-numeric value, null input or malformed XML all give 0, because every
        /// exception is caught.
        /// </summary>
        private ulong GetUserIDfromUserXML(String UserXML)
        {
            XPathDocument hDoc = null;
            XPathNavigator rootNavigator = null;
            XPathNavigator foundNavigator = null;            
            ulong ullUserID = 0;

            try
            {
                hDoc = new XPathDocument(new StringReader(UserXML));
                rootNavigator = hDoc.CreateNavigator();
                foundNavigator = rootNavigator.SelectSingleNode("USER");

                if (foundNavigator != null)
                {
                    ullUserID = System.Convert.ToUInt64(foundNavigator.SelectSingleNode("USERID").Value);
                }
                else
                {
                    ullUserID = 0;
                }
            }
            catch
            {
                ullUserID = 0;
            }
            return ullUserID;
        }
        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders, so a deep data path
        /// is built in one call.
        /// </summary>
        public void CreateFolderHierarchy(String path)
        {
            if (!Directory.Exists(path)) 
          	   Directory.CreateDirectory(path);
        }
        /// <summary>
        /// Parses the XML before writing, so malformed input returns false and no file is written.
        /// The file path is FolderPath and FileName joined with no separator, so FolderPath must
        /// end with one, for example "D:\\data\\" plus "42.xml". Save errors also return false.
        /// </summary>
        public bool SaveXML(String UserXML, String FolderPath, String FileName)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(UserXML);
                FolderPath += FileName;
                doc.Save(FolderPath);
                return true;
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// Checks a login name against the packed list in m_UserNames. The list is two digits for
        /// the entry count, then for each entry two digits for its length followed by that many
        /// characters. For example, "0203bob05alice" gives count 2, reads "bob" at offset 4, then
        /// "alice". The comparison ignores case. A malformed prefix makes Convert.ToInt32 or
        /// Substring throw, and this method does not catch that.
        /// </summary>
        private bool IsLoginNamePresentInUserNames(String UserName)
        {
            String strUserName = "";
            String strTempUserName = "";
            int intOffset = 0;
            int intCount = 0;
            int intUserNameLength = 0;

            intCount = Convert.ToInt32(m_UserNames.Substring(0, 2));
            intUserNameLength = 2;

            while (intCount > 0)
            {
                // The two-digit length is read at the cursor, the cursor moves past it, and the
                // name is read from there.
                intOffset = Convert.ToInt32(m_UserNames.Substring(intUserNameLength, 2));
                intUserNameLength = intUserNameLength + 2;
                strUserName = m_UserNames.Substring(intUserNameLength, intOffset);

                strTempUserName = ConvertUTF8ToUnicode(strUserName);
                
                if (strTempUserName.ToUpper().CompareTo(UserName.ToUpper()) == 0)
                {
                    return true;
                }

                // Skips past the name to the next length prefix.
                intUserNameLength = intUserNameLength + intOffset;
                intCount = intCount - 1;
            }
            return false;            
        }
        /// <summary>
        /// Encodes the string as UTF-16, converts those bytes to UTF-8 and decodes them as UTF-8
        /// again, so well-formed input comes back with the same characters.
        /// </summary>
        private string ConvertUnicodeToString(string UnicodeString)
        {
            Encoding utf8 = System.Text.Encoding.UTF8;
            Encoding unicode = System.Text.Encoding.Unicode;
            Byte[] unicodeBytes = unicode.GetBytes(UnicodeString);
            Byte[] utf8Bytes = System.Text.Encoding.Convert(unicode, utf8, unicodeBytes);  

            char[] utf8Characters = new char[utf8.GetCharCount(utf8Bytes, 0, utf8Bytes.Length)];
            utf8.GetChars(utf8Bytes, 0, utf8Bytes.Length, utf8Characters, 0);
            return new string(utf8Characters);
        }
        /// <summary>
        /// Turns each UTF-8 byte into one character with that byte's value. For example, "é"
        /// becomes the bytes C3 A9 and then the two characters U+00C3 and U+00A9.
        /// </summary>
        private static string ConvertUnicodeToUTF8(String UnicodeString)
        {

            Encoding utf8 = System.Text.Encoding.UTF8;
            Encoding unicode = System.Text.Encoding.Unicode;
            Byte[] unicodeBytes = unicode.GetBytes(UnicodeString);
            Byte[] utf8Bytes = System.Text.Encoding.Convert(unicode, utf8, unicodeBytes);

            String strTmpUTF8String = "";
            for (int i = 0; i < utf8Bytes.Length; i++)
            {
                strTmpUTF8String = strTmpUTF8String + Char.ConvertFromUtf32(utf8Bytes[i]);
            }
            return strTmpUTF8String;
        }
        /// <summary>
        /// Encodes and decodes with the same UTF-16 encoding, so well-formed input comes back with
        /// the same characters.
        /// </summary>
        private string ConvertUTF8ToUnicode(String UTF8String)
        {
            System.Text.UnicodeEncoding u = new System.Text.UnicodeEncoding();
            byte[] by = u.GetBytes(UTF8String);
            return u.GetString(by);
        }

        /// <summary>
        /// Returns null when the page with ID m_PageID belongs to the solution page, and a
        /// localized error string otherwise. A page search by PAGEID returns the page name, and the
        /// configured solution page must end with a slash followed by that name, ignoring case. An
        /// error is also returned for a failed search, a missing or empty page name, or an empty
        /// solution page.
        /// </summary>
        private string IsApplicationAccessValid()
        {
            SearchConfiguration ObjSrchConfigure = new SearchConfiguration(SessionID, UserID, TenantName, Language); 
            String strSearchInputXML = null;
            String strSearchServiceErrOutXml = null;
            string strSearchOutputXML = null;
            XmlDocument hDoc = null;
            XmlNode hNode = null;

            StringBuilder strbSearchInputXML = new StringBuilder();
            strbSearchInputXML.Remove(0, strbSearchInputXML.Length);
            strbSearchInputXML.Append("<INPUTXML>");
            // The current session values go into the search request, so this check runs under
            // whichever session is set at the time it is called.
            strbSearchInputXML.AppendFormat("<SESSIONINFO SessionID=\"{0}\" UserID=\"{1}\" TenantName=\"{2}\" Language=\"{3}\" />", new string[] { SessionID, UserID, TenantName, Language});
            strbSearchInputXML.Append("<SEARCHCOLLECTION>");
            strbSearchInputXML.Append("<SEARCH><TARGETOBJECT>PAGE</TARGETOBJECT>");
            strbSearchInputXML.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
            strbSearchInputXML.Append("<SORTCOLUMN>PAGEID</SORTCOLUMN>");
            strbSearchInputXML.Append("<SORTORDER>ASC</SORTORDER><ISCASESENSITIVE>FALSE</ISCASESENSITIVE><MAXRESULTSIZE>500</MAXRESULTSIZE><SEARCHALLFACETS>FALSE</SEARCHALLFACETS>");

            strbSearchInputXML.Append("<FILTERLIST>");
            strbSearchInputXML.Append("<FILTER><FIELDNAME>PAGEID</FIELDNAME>");
            strbSearchInputXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
            strbSearchInputXML.AppendFormat("<FIELDVALUE>{0}</FIELDVALUE>", m_PageID);
            strbSearchInputXML.Append("<ISCASESENSITIVE>FALSE</ISCASESENSITIVE>");
            strbSearchInputXML.Append("<NAVIGATIONPATH>PAGE</NAVIGATIONPATH>");
            strbSearchInputXML.Append("</FILTER>");
            strbSearchInputXML.Append("</FILTERLIST>");

            strbSearchInputXML.Append("<FIELDCOLLECTION><TARGETENTITYFIELDS>");
            strbSearchInputXML.Append("<FIELD>PAGEID</FIELD>");
            strbSearchInputXML.Append("<FIELD>PAGENAME</FIELD>");
            strbSearchInputXML.Append("</TARGETENTITYFIELDS>");
            strbSearchInputXML.Append("</FIELDCOLLECTION>");
            strbSearchInputXML.Append("</SEARCH></SEARCHCOLLECTION></INPUTXML>");

            strSearchInputXML = strbSearchInputXML.ToString();

            // DoSearch returns error XML or null, and on success fills strSearchOutputXML.
            strSearchServiceErrOutXml = ObjSrchConfigure.DoSearch(strSearchInputXML, ref strSearchOutputXML);

            if (strSearchServiceErrOutXml != null || strSearchOutputXML == null)
            {
                return Localization.GetString("ALErrorResource", TenantName, "ERR_LOGIN_GETPAGEFAILED");
            }

            hDoc = new XmlDocument();
            hDoc.LoadXml(strSearchOutputXML);
            // Only the first matching page's name is used.
            hNode = hDoc.SelectSingleNode("SEARCHOUTPUTXML/PAGECOLLECTION/PAGE/PAGENAME");
            if (hNode == null)
            {
                return Localization.GetString("ALErrorResource", TenantName, "ERR_LOGIN_TRANSITIONTOSOLUTIONPAGEFAILED");
            }

            if (hNode.InnerText == null || hNode.InnerText == "")
            {
                return Localization.GetString("ALErrorResource", TenantName, "ERR_LOGIN_TRANSITIONTOSOLUTIONPAGEFAILED");
            }

            if (m_SolutionPage == null || m_SolutionPage == "")
            {
                return Localization.GetString("ALErrorResource", TenantName, "ERR_LOGIN_INVALIDSOLUTIONPAGE");
            }

            // For example, solution page "/app/Orders.aspx" and page name "orders.aspx":
            // "/APP/ORDERS.ASPX" ends with "/ORDERS.ASPX", so the check passes and null is
            // returned.
            if(m_SolutionPage.ToUpper().EndsWith("/" + hNode.InnerText.ToUpper()))
            {
                return null;
            }
            else
            {
                return Localization.GetString("ALErrorResource", TenantName, "ERR_LOGIN_TRANSITIONTOSOLUTIONPAGEFAILED");
            }
        }
        
        /// <summary>
        /// Searches users by login name together with one filter for each configured group ID,
        /// through the group-membership path. The method returns true when the search yields any
        /// user, and false on a search error or an empty result.
        /// </summary>
        private bool IsLoginNamePresentInGroups(String UserName)
        {
            SearchConfiguration ObjSrchConfigure = new SearchConfiguration(SessionID, UserID, TenantName, Language);
            String strSearchInputXML = null;
            String strSearchServiceErrOutXml = null;
            string strSearchOutputXML = null;
            XmlDocument hDoc = null;
            XmlNode hNode = null;

            StringBuilder strbSearchInputXML = new StringBuilder();
            strbSearchInputXML.Remove(0, strbSearchInputXML.Length);
            strbSearchInputXML.Append("<INPUTXML>");
            // Zero is sent for SessionID and UserID, since this check runs before the user is
            // connected.
            strbSearchInputXML.AppendFormat("<SESSIONINFO SessionID=\"{0}\" UserID=\"{1}\" TenantName=\"{2}\" Language=\"{3}\" />", new object[] { 0, 0, TenantName, Language });
            strbSearchInputXML.Append("<SEARCHCOLLECTION>");
            strbSearchInputXML.Append("<SEARCH><TARGETOBJECT>USER</TARGETOBJECT>");
            strbSearchInputXML.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
            strbSearchInputXML.Append("<SORTCOLUMN>USERID</SORTCOLUMN>");
            strbSearchInputXML.Append("<SORTORDER>ASC</SORTORDER><ISCASESENSITIVE>FALSE</ISCASESENSITIVE><MAXRESULTSIZE>500</MAXRESULTSIZE><SEARCHALLFACETS>FALSE</SEARCHALLFACETS>");

            strbSearchInputXML.Append("<FILTERLIST>");
            strbSearchInputXML.Append("<FILTER>");
            strbSearchInputXML.Append("<FIELDNAME>LOGINNAME</FIELDNAME>");
            strbSearchInputXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
            // The typed login name is XML-escaped before it is placed into the request.
            strbSearchInputXML.AppendFormat("<FIELDVALUE>{0}</FIELDVALUE>", SecurityElement.Escape(UserName));
            strbSearchInputXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
            strbSearchInputXML.Append("<NAVIGATIONPATH>USER</NAVIGATIONPATH>");
            strbSearchInputXML.Append("</FILTER>");
            
            
            // One GROUPID filter is added for each ID in m_Groups.
            ArrayList lstGroupIDs = ParseGroupIDs();

            foreach(String strGroupID in lstGroupIDs)
            {
                strbSearchInputXML.Append("<FILTER>");
                strbSearchInputXML.Append("<FIELDNAME>GROUPID</FIELDNAME>");
                strbSearchInputXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
                strbSearchInputXML.AppendFormat("<FIELDVALUE>{0}</FIELDVALUE>", strGroupID);
                strbSearchInputXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                strbSearchInputXML.Append("<NAVIGATIONPATH>USER.GROUP_MEMBERUSER</NAVIGATIONPATH>");
                strbSearchInputXML.Append("</FILTER>");            
            }
            

            strbSearchInputXML.Append("</FILTERLIST>");

            strbSearchInputXML.Append("<FIELDCOLLECTION><TARGETENTITYFIELDS>");
            strbSearchInputXML.Append("<FIELD>USERID</FIELD>");
            strbSearchInputXML.Append("<FIELD>LOGINNAME</FIELD>");
            strbSearchInputXML.Append("</TARGETENTITYFIELDS>");
            strbSearchInputXML.Append("</FIELDCOLLECTION>");
            strbSearchInputXML.Append("</SEARCH></SEARCHCOLLECTION></INPUTXML>");

            strSearchInputXML = strbSearchInputXML.ToString();

            strSearchServiceErrOutXml = ObjSrchConfigure.DoSearch(strSearchInputXML, ref strSearchOutputXML);

            if (strSearchServiceErrOutXml != null || strSearchOutputXML == null)
            {
                return false;
            }

            hDoc = new XmlDocument();
            hDoc.LoadXml(strSearchOutputXML);
            // Any USER node in the result counts as a match. How the login-name and group filters
            // combine is decided by the search service.
            hNode = hDoc.SelectSingleNode("SEARCHOUTPUTXML/USERCOLLECTION/USER");
            if (hNode == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Splits m_Groups with the same packed format as the user-name list. For example,
        /// "02031010221" means count 02, then length 03 gives "101", then length 02 gives "21", so
        /// the result is ["101", "21"]. A malformed prefix throws, and the exception is not caught.
        /// </summary>
        private ArrayList ParseGroupIDs()
        {
            ArrayList autGroupIDs = null;
            String strGroupID = "";
            int intOffset = 0;
            int intCount = 0;
            int intGroupIDLength = 0;

            intCount = Convert.ToInt32( m_Groups.Substring(0, 2));
            intGroupIDLength = 2;

            autGroupIDs = new ArrayList();

            while (intCount > 0)
            {
                intOffset = Convert.ToInt32(m_Groups.Substring(intGroupIDLength, 2));
                intGroupIDLength = intGroupIDLength + 2;
                strGroupID = m_Groups.Substring(intGroupIDLength, intOffset);
                autGroupIDs.Add(strGroupID);

                intGroupIDLength = intGroupIDLength + intOffset;
                intCount = intCount - 1;
            }
            return autGroupIDs;        
        }

        /// <summary>
        /// Returns the text of the FieldName element under USER, for example LOGINNAME. A missing
        /// USER gives null. A missing field, null input or malformed XML throws inside the try and
        /// also gives null.
        /// </summary>
        private String GetUserAttributefromUserXML(String UserXML, String FieldName)
        {
            XPathDocument hDoc = null;
            XPathNavigator rootNavigator = null;
            XPathNavigator foundNavigator = null;
            try
            {
                hDoc = new XPathDocument(new StringReader(UserXML));
                rootNavigator = hDoc.CreateNavigator();
                foundNavigator = rootNavigator.SelectSingleNode("USER");
                if (foundNavigator != null)
                {
                    return foundNavigator.SelectSingleNode(FieldName).Value;
                }
            }
            catch
            {
            }
            return null;
        }

	}
}

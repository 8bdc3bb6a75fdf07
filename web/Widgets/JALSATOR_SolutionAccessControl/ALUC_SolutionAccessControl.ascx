<%@ Control Language="C#" ClassName="ALUC_SolutionAccessControl" %>
<%@ Import Namespace="Welbeza.Widgets.Base" %>
<%@ Import Namespace="System.Xml" %>
<script runat="server">
    // The view of JALSATOR_SolutionAccessControl: sign in, change password and terminate an active session.
    public event EventHandler SignInClick;
    public event EventHandler SaveClick;
    public event EventHandler TerminateActiveSessionClick;
    public WidgetsBase SetBaseObj { get; set; }
    public string TenantName { get; set; }
    public string UserID { get; set; }
    public string UserNames { get; set; }
    public string Groups { get; set; }
    public string Language { get; set; }
    public string ApplicationContext { get; set; }
    public string SignInButtonText { get; set; }
    public string SignInSectionHeading { get; set; }
    public string UserNameLabelText { get; set; }
    public string PasswordLabelText { get; set; }
    public bool DisplayLanguageList { get; set; }
    public bool IsModeEmail { get; set; }
    public string LanguageListXml { get; set; }
    public string ErrorString { get; set; }
    public string ErrorXML { get; set; }
    public ulong ActiveSessionToTerminate
    {
        get { return ViewState["ActiveSession"] == null ? 0 : (ulong)ViewState["ActiveSession"]; }
        set { ViewState["ActiveSession"] = value; }
    }
    public bool ActiveSessionTerminated { get; set; }
    public string ChangePasswordError { get; set; }
    // True until the widget switches remember-me off (the remembered session belongs to another user); kept over post backs.
    public bool UseCookiesData
    {
        get { return ViewState["UseCookiesData"] == null || (bool)ViewState["UseCookiesData"]; }
        set { ViewState["UseCookiesData"] = value; }
    }
    public bool IsUserAuthorized { get; set; }
    public string LoginHandler { get { return Request.Path; } }
    public string UserName
    {
        get { return txtUserName.Text; }
        set { txtUserName.Text = value; }
    }
    public string Password { get { return txtPassword.Text; } }
    public string OldPassword { get { return txtOldPassword.Text; } }
    public string NewPassword { get { return txtNewPassword.Text; } }

    // Remembers the signed-in session for the tenant when "remember me" is checked.
    public void CreateCookieAndStoreData()
    {
        if (chkRememberMe.Checked && SetBaseObj != null && !string.IsNullOrEmpty(SetBaseObj.SessionID))
        {
            HttpCookie objCookie = new HttpCookie("WELBEZA_REMEMBER_ME_" + SetBaseObj.TenantName, SetBaseObj.SessionID);
            objCookie.Expires = DateTime.Now.AddDays(14);
            Response.Cookies.Add(objCookie);
        }
    }
    public void UncheckRememeberMeCheckBox() { chkRememberMe.Checked = false; }

    protected void SignIn_Click(object sender, EventArgs e) { if (SignInClick != null) SignInClick(this, e); }
    protected void Save_Click(object sender, EventArgs e) { if (SaveClick != null) SaveClick(this, e); }
    protected void Terminate_Click(object sender, EventArgs e) { if (TerminateActiveSessionClick != null) TerminateActiveSessionClick(this, e); }
    protected void Page_PreRender(object sender, EventArgs e)
    {
        lblHeading.Text = SignInSectionHeading ?? "Sign in";
        lblUserName.Text = UserNameLabelText ?? (IsModeEmail ? "E-mail" : "Login");
        lblPassword.Text = PasswordLabelText ?? "Password";
        btnSignIn.Text = SignInButtonText ?? "Sign in";
        lblError.Text = Server.HtmlEncode(ErrorString ?? "");
        lblPasswordError.Text = Server.HtmlEncode(ChangePasswordError ?? "");
        // The terminate panel is offered only with the error that named an active session: cleared once it is
        // terminated, the sign-in succeeded (no error) or the password has expired. The password is typed again.
        if (ActiveSessionTerminated || ErrorXML == null || ErrorXML.Contains("PASSWORD_EXPIRED")) ActiveSessionToTerminate = 0;
        pnlTerminate.Visible = ActiveSessionToTerminate != 0;
        ddlLanguage.Visible = DisplayLanguageList && !string.IsNullOrEmpty(LanguageListXml);
        if (DisplayLanguageList && ddlLanguage.Items.Count == 0 && !string.IsNullOrEmpty(LanguageListXml))
        {
            XmlDocument xmlLanguages = new XmlDocument();
            xmlLanguages.LoadXml(LanguageListXml);
            foreach (XmlNode xmlLanguage in xmlLanguages.SelectNodes("LANGUAGELIST/LANGUAGE"))
                ddlLanguage.Items.Add(new ListItem(xmlLanguage["NAME"].InnerText, xmlLanguage["CODE"].InnerText));
            if (ddlLanguage.Items.FindByValue(Language ?? "") != null) ddlLanguage.SelectedValue = Language;
        }
    }
</script>
<div class="SolutionAccessControl">
  <h2><asp:Label ID="lblHeading" runat="server" /></h2>
  <asp:Label ID="lblUserName" runat="server" AssociatedControlID="txtUserName" /> <asp:TextBox ID="txtUserName" runat="server" />
  <asp:Label ID="lblPassword" runat="server" AssociatedControlID="txtPassword" /> <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" />
  <asp:CheckBox ID="chkRememberMe" runat="server" Text="Remember me" />
  <asp:Button ID="btnSignIn" runat="server" OnClick="SignIn_Click" />
  <span class="Languages"><asp:DropDownList ID="ddlLanguage" runat="server" /></span>
  <span class="Error"><asp:Label ID="lblError" runat="server" /></span>
  <asp:Panel ID="pnlTerminate" runat="server"><asp:Button ID="btnTerminate" runat="server" Text="Terminate the active session and sign in (type the password again)" OnClick="Terminate_Click" /></asp:Panel>
  <fieldset><legend>Change password</legend>
    <asp:TextBox ID="txtOldPassword" runat="server" TextMode="Password" />
    <asp:TextBox ID="txtNewPassword" runat="server" TextMode="Password" />
    <asp:Button ID="btnSave" runat="server" Text="Change password" OnClick="Save_Click" />
    <span class="PasswordError"><asp:Label ID="lblPasswordError" runat="server" /></span>
  </fieldset>
</div>

<%@ Page Language="C#" %>
<%@ Register Assembly="Welbeza.Widgets.JALSATOR_SolutionAccessControl" Namespace="Welbeza.Widgets.JALSATOR_SolutionAccessControl" TagPrefix="wz" %>
<script runat="server">
    // Example page for the sign-in widget. Query: mode (default INTRASOLUTION; EMAIL restricts to users/groups),
    // users / groups (the widget's length-prefixed lists), Imp=Y with user=<login> to impersonate, page=<PAGEID>,
    // remember=Y to sign in again from the remembered session's cookie.
    protected void Page_Init(object sender, EventArgs e)
    {
        Access.TenantName = "DemoTenant";
        Access.Language = "en-US";
        Access.Mode = Request.QueryString["mode"] ?? "INTRASOLUTION";
        Access.UserNames = Request.QueryString["users"];
        Access.Groups = Request.QueryString["groups"];
        Access.Imp = Request.QueryString["Imp"];
        Access.UserName = Request.QueryString["user"];
        Access.PageID = Request.QueryString["page"];
        Access.SolutionPage = Request.QueryString["solutionpage"];
        Access.DisplayLanguageList = true;
        Access.UseCookiesData = Request.QueryString["remember"] == "Y";
        // The host page's part of remember-me: the widget signs in from the cookie's session.
        HttpCookie objRemembered = Request.Cookies["WELBEZA_REMEMBER_ME_" + Access.TenantName];
        if (Access.UseCookiesData && objRemembered != null) Access.SessionID = objRemembered.Value;
        Access.SignIn_Click_Handler += Access_SignIn;
        Access.Save_Click_Handler += Access_Save;
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        // Once the widget's view switched remember-me off (the remembered session was another user's and is
        // ended), the widget no longer takes the cookie's session: the typed user signs in.
        Control objView = IsPostBack ? Access.FindControl("LoginUC") : null;
        if (objView != null && !(bool)objView.GetType().GetProperty("UseCookiesData").GetValue(objView, null)) Access.UseCookiesData = false;
    }
    protected void Access_SignIn(object sender, EventArgs e)
    {
        lblResult.Text = string.IsNullOrEmpty(Access.OutputXML)
            ? "Signed in: SessionID=" + Access.SessionID + " UserID=" + Access.UserID
            : "Sign-in refused: " + Server.HtmlEncode(Access.OutputXML);
        if (string.IsNullOrEmpty(Access.OutputXML)) Access.CreateCookieAndStoreData();
    }
    protected void Access_Save(object sender, EventArgs e)
    {
        lblResult.Text = Access.OutputXML == null ? "Password changed" : "Password not changed: " + Server.HtmlEncode(Access.OutputXML);
    }
    protected void Validate_Click(object sender, EventArgs e)
    {
        bool bValid = false;
        Access.ValidateSession(ref bValid);
        lblResult.Text = "Session valid: " + bValid + (bValid ? "" : " " + Server.HtmlEncode(Access.OutputXML ?? ""));
    }
</script>
<html><body><form id="form1" runat="server">
  <wz:JALSATOR_SolutionAccessControl ID="Access" runat="server" />
  <asp:Button ID="btnValidate" runat="server" Text="Validate session" OnClick="Validate_Click" />
  <p><asp:Label ID="lblResult" runat="server" /></p>
</form></body></html>

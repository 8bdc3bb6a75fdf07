<%@ Page Language="C#" ValidateRequest="false" %>
<%@ Register Assembly="Welbeza.CustomControls" Namespace="Welbeza.CustomControls" TagPrefix="wc" %>
<script runat="server">
    // Example page for the Form control: the sample form DemoForm of install/DemoTenant
    // (configuration MarketingWorkbench/Configuration/XML/FormBuilder/DemoForm_FormConfiguration.xml,
    // data Forms/DemoForm_Input.xml, or Forms/DemoForm_Filters.xml with ?input=DemoForm_Filters) in
    // ?mode=EDIT (default) or ?mode=READONLY. After a post back the page shows the form's InputXML
    // with the edited values folded in, the filters visited and the list field's pending operations.
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            System.Xml.XmlDocument objInput = new System.Xml.XmlDocument();
            objInput.Load(Welbeza.ALCommon.GetInstallationDir() + @"DemoTenant\Forms\" + (Request.QueryString["input"] == "DemoForm_Filters" ? "DemoForm_Filters" : "DemoForm_Input") + ".xml");
            objInput.DocumentElement.SetAttribute("DisplayMode", (Request.QueryString["mode"] ?? "EDIT").ToUpper());
            DemoForm.InputXML = objInput.DocumentElement.OuterXml;
        }
        ClientScript.GetPostBackEventReference(this, "");
    }
    protected void DemoForm_ActionBarClick(object sender, EventArgs e)
    {
        lblEvent.Text = "Action: " + ((Control)sender).ID;
    }
    protected void DemoForm_SpecialTypeClick(object sender, EventArgs e)
    {
        lblEvent.Text = "Special type: " + ((Welbeza.CustomControls.ALButton)sender).CommandName;
    }
    protected void Page_PreRender(object sender, EventArgs e)
    {
        if (IsPostBack)
        {
            lblInputXML.Text = Server.HtmlEncode(DemoForm.InputXML);
            lblList.Text = Server.HtmlEncode(DemoForm.GetValues("Contacts") + " deleted: " + DemoForm.GetDeletedValuesOfList("Contacts"));
            System.Collections.Generic.List<Welbeza.CustomControls.FilterInfo> lstFilters;
            DemoForm.GetFilterValues(false, out lstFilters);
            lblFilters.Text = "";
            foreach (Welbeza.CustomControls.FilterInfo objFilter in lstFilters)
            {
                lblFilters.Text += objFilter.FilterValue + ";";
            }
        }
    }
</script>
<html><head><title>Form example</title></head><body><form id="form1" runat="server">
  <wc:Form ID="DemoForm" runat="server" TenantName="DemoTenant" SolutionName="MarketingWorkbench" SessionID="1" UserID="1" Language="en-US"
      InputXMLType="InnerXML" OnActionBarClick="DemoForm_ActionBarClick"
      OnFormSpecialTypeClick="DemoForm_SpecialTypeClick" />
  <p><asp:Label ID="lblEvent" runat="server" /></p>
  <p>Visited filters: <asp:Label ID="lblFilters" runat="server" /></p>
  <p>Contacts: <asp:Label ID="lblList" runat="server" /></p>
  <pre id="InputXMLOut"><asp:Label ID="lblInputXML" runat="server" /></pre>
</form></body></html>

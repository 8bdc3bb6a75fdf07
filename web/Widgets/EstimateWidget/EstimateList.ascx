<%@ Control Language="C#" ClassName="EstimateList" %>
<%@ Import Namespace="Welbeza.Widgets.Base" %>
<%@ Import Namespace="Welbeza.Widgets.RalleTra" %>
<script runat="server">
    // The estimate list view of EstimateWidget: shows the settings it is handed and raises OnEvent.
    public event SP_Widget_EventHandler OnEvent;
    public object SetBaseObj { get; set; }
    public bool DeleteApplicable { get; set; }
    public bool CopyApplicable { get; set; }
    public EstimateWidget.AccessModeType AccessMode { get; set; }
    public EstimateWidget.AccessModeType EstimateUserAccessMode { get; set; }
    public string FilterListXML { get; set; }
    public string FilterCombinationXML { get; set; }
    public string PageURL { get; set; }
    public string AdditionalURLParams { get; set; }
    public string BackURLForErrorPage { get; set; }
    public Control WorkItemListGridControl { get { return gvEstimates; } }
    public string[] JSFilePath { get { return new string[0]; } }
    public int Refreshed { get; private set; }
    public void RefreshEstimateList() { Refreshed++; }
    public string GetEstimateTitle() { return "Estimate list"; }
    protected void Select_Click(object sender, EventArgs e)
    {
        if (OnEvent != null) OnEvent(this, new SP_Widget_EventArgs { EventName = "ESTIMATELIST_SELECT" });
    }
</script>
<div class="EstimateList">
  <span class="Settings">View=EstimateList; AccessMode=<%= AccessMode %>; UserAccessMode=<%= EstimateUserAccessMode %>; Delete=<%= DeleteApplicable %>; Copy=<%= CopyApplicable %>; PageURL=<%= Server.HtmlEncode(PageURL ?? "") %>; Filter=<%= Server.HtmlEncode(FilterListXML ?? "") %>; Refreshed=<%= Refreshed %></span>
  <asp:GridView ID="gvEstimates" runat="server" />
  <asp:Button ID="btnSelect" runat="server" Text="Select" OnClick="Select_Click" />
</div>

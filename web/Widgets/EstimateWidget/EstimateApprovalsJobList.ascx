<%@ Control Language="C#" ClassName="EstimateApprovalsJobList" %>
<%@ Import Namespace="Welbeza.Widgets.Base" %>
<script runat="server">
    // The estimate approvals job list view of EstimateWidget: shows the settings it is handed and raises OnEvent.
    public event SP_Widget_EventHandler OnEvent;
    public object SetBaseObj { get; set; }
    public string FilterListXML { get; set; }
    public string FilterCombinationXML { get; set; }
    public string PageURL { get; set; }
    public string AdditionalURLParams { get; set; }
    public string SolutionNameForFilter { get; set; }
    public string BackURLForErrorPage { get; set; }
    public Control EstimateJobSearchControl { get { return pnlSearch; } }
    public string PredefineWidgetControlID { get { return pnlSearch.ClientID; } }
    public string[] JSFilePath { get { return new string[0]; } }
    public int Refreshed { get; private set; }
    public void RefreshApprovalsJobList() { Refreshed++; }
    protected void Approve_Click(object sender, EventArgs e)
    {
        if (OnEvent != null) OnEvent(this, new SP_Widget_EventArgs { EventName = "ESTIMATEJOB_APPROVE" });
    }
</script>
<div class="EstimateApprovalsJobList">
  <asp:Panel ID="pnlSearch" runat="server"><span class="Settings">View=EstimateApprovalsJobList; Solution=<%= SolutionNameForFilter %>; PageURL=<%= Server.HtmlEncode(PageURL ?? "") %>; Refreshed=<%= Refreshed %></span></asp:Panel>
  <asp:Button ID="btnApprove" runat="server" Text="Approve" OnClick="Approve_Click" />
</div>

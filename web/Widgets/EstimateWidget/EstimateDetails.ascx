<%@ Control Language="C#" ClassName="EstimateDetails" %>
<%@ Import Namespace="Welbeza.Widgets.Base" %>
<%@ Import Namespace="Welbeza.Widgets.RalleTra" %>
<script runat="server">
    // The estimate details view of EstimateWidget: shows the settings it is handed and raises OnEvent.
    public event SP_Widget_EventHandler OnEvent;
    public object SetBaseObj { get; set; }
    public string EstimateID { get; set; }
    public EstimateWidget.AccessModeType AccessMode { get; set; }
    public EstimateWidget.EstimateModeType EstimateMode { get; set; }
    public EstimateWidget.LoginEstimateModeType LoginEstimateMode { get; set; }
    public EstimateWidget.FormModeType FormMode { get; set; }
    public EstimateWidget.AccessModeType EstimateUserAccessMode { get; set; }
    public string RelationshipXML { get; set; }
    public string FilterListXML { get; set; }
    public string FilterCombinationXML { get; set; }
    public string PageURL { get; set; }
    public string AdditionalURLParams { get; set; }
    public bool VersionRequired { get; set; }
    public string VersionID { get; set; }
    public bool AutoGenerateEstimateNumber { get; set; }
    public string BackURLForErrorPage { get; set; }
    public Control EstimateFormControl { get { return pnlForm; } }
    public Control WorkItemListGridControl { get { return gvWorkItems; } }
    public Control CopyWorkItemPopup { get { return pnlCopy; } }
    public Control EstimateCoordinatorControl { get { return pnlCoordinator; } }
    public Control EstimateReviewListControl { get { return pnlReview; } }
    public string[] JSFilePath { get { return new string[0]; } }
    public int Refreshed { get; private set; }
    public void RefreshWorkItemGrid() { Refreshed++; }
    public string GetEstimateTitle() { return "Estimate " + EstimateID; }
    protected void Save_Click(object sender, EventArgs e)
    {
        if (OnEvent != null) OnEvent(this, new SP_Widget_EventArgs { EventName = "ESTIMATE_SAVE" });
    }
</script>
<div class="EstimateDetails">
  <asp:Panel ID="pnlForm" runat="server"><span class="Settings">View=EstimateDetails; EstimateID=<%= EstimateID %>; AccessMode=<%= AccessMode %>; EstimateMode=<%= EstimateMode %>; LoginEstimateMode=<%= LoginEstimateMode %>; FormMode=<%= FormMode %>; VersionRequired=<%= VersionRequired %>; VersionID=<%= VersionID %>; AutoNumber=<%= AutoGenerateEstimateNumber %>; Refreshed=<%= Refreshed %></span></asp:Panel>
  <asp:GridView ID="gvWorkItems" runat="server" />
  <asp:Panel ID="pnlCopy" runat="server" /><asp:Panel ID="pnlCoordinator" runat="server" /><asp:Panel ID="pnlReview" runat="server" />
  <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="Save_Click" />
</div>

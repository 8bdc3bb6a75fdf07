<%@ Page Language="C#" %>
<%@ Register Assembly="Welbeza.Widgets.RalleTra" Namespace="Welbeza.Widgets.RalleTra" TagPrefix="wz" %>
<script runat="server">
    // Example page for EstimateWidget: ?screen=LISTVIEW|EDITVIEW|JOBLISTVIEW (in any case, as the widget takes it) selects the view.
    protected void Page_Init(object sender, EventArgs e)
    {
        Estimate.DefaultScreenName = Request.QueryString["screen"] ?? "LISTVIEW";
        Estimate.OnEvent += Estimate_OnEvent;
        if (Request.QueryString["estimate"] != null) Estimate.EstimateID = Request.QueryString["estimate"];
    }
    protected void Estimate_OnEvent(object sender, Welbeza.Widgets.Base.SP_Widget_EventArgs e)
    {
        lblEvent.Text = "Event " + e.EventName + " from " + sender.GetType().Name;
        switch (Estimate.DefaultScreenName.ToUpper())
        {
            case "LISTVIEW": Estimate.RefreshEstimateList(); break;
            case "EDITVIEW": Estimate.RefreshWorkItemGrid(); break;
            default: Estimate.RefreshApprovalsJobList(); break;
        }
    }
    protected void Page_PreRenderComplete(object sender, EventArgs e)
    {
        lblTitle.Text = Estimate.GetEstimateTitle();
        lblScripts.Text = "JS files: " + (Estimate.JSFilePath ?? new string[0]).Length;
        if (Estimate.DefaultScreenName.ToUpper() == "EDITVIEW") lblInner.Text = "Form control: " + Estimate.EstimateFormControl.ClientID;
    }
</script>
<html><body><form id="form1" runat="server">
  <h1><asp:Label ID="lblTitle" runat="server" /></h1>
  <wz:EstimateWidget ID="Estimate" runat="server" PageURL="EstimateExample.aspx" FilterListXML="&lt;FILTERLIST/&gt;" />
  <asp:Label ID="lblEvent" runat="server" />
  <asp:Label ID="lblInner" runat="server" />
  <asp:Label ID="lblScripts" runat="server" />
</form></body></html>

<%@ Page Language="C#" %>
<%@ Register Assembly="Welbeza.CustomControls" Namespace="Welbeza.CustomControls" TagPrefix="wc" %>
<script runat="server">
    void Page_Init(object sender, EventArgs e)
    {
        UploadSingle.OnUploadComplete += Single_UploadComplete;
        UploadMultiple.OnUploadComplete_Multiple += Multiple_UploadComplete;
    }

    // The saved names go back to the client script as the callback result.
    void Single_UploadComplete(object sender, AlraZo.FileUploadArgs e)
    {
        e.ReturnValue = e.FileName;
    }

    void Multiple_UploadComplete(object sender, AlraZo.FileUploadArgs_Multiple e)
    {
        foreach (AlraZo.FileUploadArgs objFile in e.FileList)
        {
            e.ReturnValue += objFile.FileName + ";";
        }
    }
</script>
<html>
<head><title>AlraZo upload control</title></head>
<body>
    <form id="form1" runat="server">
        <wc:AlraZo ID="UploadSingle" runat="server" TenantName="DemoTenant" SessionID="DemoSession" UserID="1"
            SolutionName="Demo" ThemeName="Default" Language="en-US" Text="Upload file" FileUploadType="SINGLE" />
        <wc:AlraZo ID="UploadMultiple" runat="server" TenantName="DemoTenant" SessionID="DemoSession" UserID="1"
            SolutionName="Demo" ThemeName="Default" Language="en-US" FileUploadType="MULTIPLE" ShowDescription="true" />
    </form>
</body>
</html>

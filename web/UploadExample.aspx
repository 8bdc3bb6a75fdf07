<%@ Page Language="C#" %>
<%@ Register Assembly="Welbeza.CustomControls" Namespace="Welbeza.CustomControls" TagPrefix="wc" %>
<script runat="server">
    void Page_Init(object sender, EventArgs e)
    {
        UploadSingle.OnUploadComplete += Single_UploadComplete;
        UploadMultiple.OnUploadComplete_Multiple += Multiple_UploadComplete;
        foreach (AlraZo objUpload in new AlraZo[] { UploadSingle, UploadMultiple })
        {
            objUpload.OnRemoveAll += Upload_RemoveAll;
            objUpload.OnUpdateDesc += Upload_UpdateDesc;
        }
    }

    // Remove all: the files uploaded in this session are dropped; the control answers with its empty list.
    void Upload_RemoveAll(object sender, string e)
    {
        AlraZo objUpload = (AlraZo)sender;
        string str_Folder = Welbeza.Solutions.ALSolutionCommon.GetUploadFilePath(objUpload.TenantName, objUpload.SessionID);
        if (System.IO.Directory.Exists(str_Folder)) System.IO.Directory.Delete(str_Folder, true);
    }

    // The descriptions kept go back to the client script as "number:description;".
    void Upload_UpdateDesc(object sender, System.Collections.Generic.List<FileDescription> lstDesc)
    {
        foreach (FileDescription objDesc in lstDesc)
        {
            ((AlraZo)sender).CallbackArgs += objDesc.FileNumber + ":" + objDesc.FileDesc + ";";
        }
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

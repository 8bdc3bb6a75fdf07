/*
 * Builds the form's client-side JavaScript and registers it on the page just before rendering. In
 * edit mode it generates the form validation script, registers dependent fields and counter
 * labels, and picks a control to receive focus. For each web service ID it then gathers the
 * mandatory fields bound to that service and generates a separate validation script. Each script
 * reaches the browser in one of two ways. With no Ajax helper, or when the helper submits all
 * controls, it becomes a page script block. Otherwise it is pushed through the helper into
 * LoadDynamicJavascript. The method can also write the scripts to a file, adds jQuery and tenant
 * common script includes, and clears RefreshPage at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using Welbeza;
using Welbeza.Solutions;
using Welbeza.CustomControls.HelperClasses;

namespace Welbeza.CustomControls
{
    public partial class Form : SquareBlankSection
    {
        protected override void OnPreRender(EventArgs e)
        {
            // Outside edit mode this stays empty, so every later registration of the form
            // validation script is skipped, while the optional file write still runs with no
            // validation content.
            string strJavaScriptFileContent = "";
            int LoopCounter;
            string strFocusID = null;
            StringBuilder JSString = null;
            // DisplayMode comes from ViewState and is compared case-sensitively, so a missing
            // value or "Edit" is not treated as edit mode.
            if ((string)ViewState["DisplayMode"] == "EDIT")
            {
                for (LoopCounter = 0; LoopCounter < Sections.Length; LoopCounter++)
                {
                    if (Sections[LoopCounter] != null)
                    {
                        if (ShowConfiguredFields)
                        {
                            Control ControlFound = ItemContainer.FindControl(Sections[LoopCounter].ID).FindControl("Control");
                        }
                        else
                        {
                            if (FieldsPerSection[LoopCounter] > 0)
                            {
                                Control ControlFound = ItemContainer.FindControl(Sections[LoopCounter].ID).FindControl("Control");
                            }
                        }
                    }
                }
                // The generated text is kept in one variable because it is used twice: it is
                // written to the optional JS file and registered on the page further down.
                strJavaScriptFileContent = GenerateValidationFunction();
                RegisterDependantFields();
                SetMaxCountLabels();

                if (IsCondDisplayPresent)
                {
                    UpdateClientIDs();
                }
                // Set focus only if enable status is true.
                if (EnableSetFocus)
                {
                    // Set focus only if at least any control is not hidden.
                    if (SetFocusUIType != null && SetFocusIndex >= 0)
                    {
                        // ToUpper makes the type name case-insensitive. An unrecognised type
                        // leaves strFocusID null, so no SetFocus script is built. SetFocusIndex
                        // must be within the matching list's range, or the indexer throws.
                        switch (SetFocusUIType.ToUpper())
                        {
                            case "EDITBOX":
                                EditBoxList[SetFocusIndex].Focus();
                                strFocusID = EditBoxList[SetFocusIndex].ClientID;
                                break;

                            case "TEXTAREA":
                                TextAreaList[SetFocusIndex].Focus();
                                strFocusID = TextAreaList[SetFocusIndex].ClientID;
                                break;

                            case "DROPDOWNLIST":
                                DDList[SetFocusIndex].Focus();
                                strFocusID = DDList[SetFocusIndex].ClientID;
                                break;

                            case "CURRENCY":
                                // For a currency control, focus and the recorded client ID both
                                // come from its inner edit box, not from the composite control
                                // itself.
                                CurrencyList[SetFocusIndex].Currency_EditBox.Focus();
                                strFocusID = CurrencyList[SetFocusIndex].Currency_EditBox.ClientID;
                                break;
                        }
                    }
                }
            }

            if (IsCondDisplayPresent)
            {
                UpdateClientIDs();
            }

            // When WebServiceIDs is null, no per-service validation script is generated or
            // registered.
            if (WebServiceIDs != null)
            {
                string strWSJavaScriptFileContent = null;
                string strWebserviceID = null;
                string strWebserviceField = null;
                // One dictionary is reused for every service and cleared at the end of each pass.
                // Without the clear, a service would receive the previous service's fields, and a
                // repeated ID in WebServiceIDs would make Add throw on an existing key.
                var MandatoryWSFieldDictionary = new Dictionary<string, string>();

                for (int WSCounter = 0; WSCounter < WebServiceIDs.Count; WSCounter++)
                {
                    strWebserviceID = WebServiceIDs[WSCounter];
                    // Filters the shared map by value, where the values are service IDs. Example:
                    // with {"Name":"WS1","City":"WS2"} and strWebserviceID "WS1", only
                    // {"Name":"WS1"} is passed on.
                    foreach (KeyValuePair<string, string> item in WebServiceMandatoryFieldDictionary)
                    {
                        strWebserviceField = item.Value;
                        if (strWebserviceID == strWebserviceField)
                        {
                            MandatoryWSFieldDictionary.Add(item.Key, item.Value);
                        }
                    }

                    strWSJavaScriptFileContent = GenerateWebServiceValidationFunction(MandatoryWSFieldDictionary, strWebserviceID);

                    // AjaxRef is filled in lazily, and only on a postback. The page's grandparent
                    // type must be exactly ALAjaxPage; a page deriving from it at a different
                    // depth does not match, and AjaxRef stays null.
                    if (Page.IsPostBack && AjaxRef == null && Page.GetType().BaseType != null && Page.GetType().BaseType.BaseType != null && Page.GetType().BaseType.BaseType == (typeof(Welbeza.Solutions.Pages.ALAjaxPage)))
                    {
                        AjaxRef = ((Welbeza.Solutions.Pages.ALAjaxPage)Page).Ajax;
                    }

                    // Per-service scripts are emitted only when RefreshPage is set; otherwise the
                    // content generated above is discarded for this request.
                    if (RefreshPage)
                    {
                        if (AjaxRef == null)
                        {
                            // The key combines the control ID and the service ID, so each form and
                            // service pair registers its own block once. Null or empty content
                            // registers nothing.
                            if ((!Page.ClientScript.IsClientScriptBlockRegistered("AL_WSValidationScript_" + ID + "_" + strWebserviceID)) && (strWSJavaScriptFileContent != null) && (strWSJavaScriptFileContent != ""))
                            {
                                Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "AL_WSValidationScript_" + ID + "_" + strWebserviceID, "<script type='text/javascript' id='AL_WSValidationScript_" + ID + "_" + strWebserviceID + "'>" + strWSJavaScriptFileContent + "</script>");
                            }
                        }
                        else if (AjaxRef.DoSubmitForAllControls)
                        {
                            if ((!Page.ClientScript.IsClientScriptBlockRegistered("AL_WSValidationScript_" + ID + "_" + strWebserviceID)) && (strWSJavaScriptFileContent != null) && (strWSJavaScriptFileContent != ""))
                            {
                                Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "AL_WSValidationScript_" + ID + "_" + strWebserviceID, "<script type='text/javascript' id='AL_WSValidationScript_" + ID + "_" + strWebserviceID + "'>" + strWSJavaScriptFileContent + "</script>");
                            }
                        }
                        else
                        {
                            // During a partial Ajax update the script text is encoded for a
                            // JavaScript string literal. It is handed to LoadDynamicJavascript
                            // with Div_ plus ClientID as the target container, and an element id
                            // built from ClientID rather than ID.
                            AjaxRef.AppendExecuteJavaScript("javascript:LoadDynamicJavascript('Div_" + ClientID + "','AL_WSValidationScript_" + ClientID + "_" + strWebserviceID + "','" + ALSpecialCharHandling.EncodeSpecialCharactersForJS(strWSJavaScriptFileContent) + "')");
                        }
                    }
                    MandatoryWSFieldDictionary.Clear();
                }
            }
            if (JSString == null)
            {
                JSString = new StringBuilder();
            }
            // Produces, for example, "function Form1_SetFocus(){ HandleSetFocus('ctl00_Edit1'); }"
            // plus a HandleSetFocus helper that does nothing when the element is missing. This
            // text only ends up in the JS file below, because JSString is replaced before any page
            // registration.
            if (strFocusID != null && strFocusID != "")
            {
                JSString.AppendFormat("function {0}_SetFocus()", ID);
                JSString.Append("{" + "  HandleSetFocus('" + strFocusID + "');" + "  }");
                JSString.Append("function HandleSetFocus(Control_id) " +
                                        "{" +
                                        "  var ControlObj = document.getElementById(Control_id);" +
                                        "  if(ControlObj != null)" +
                                        "  { " +
                                        " ControlObj.focus(); " +
                                        " } " +
                                        " }"
                               );
            }
            // FileMode.Create overwrites any existing file. The file receives the validation
            // script followed by the focus functions.
            if (CreateJSFile && !string.IsNullOrEmpty(JSFilePath))
            {
                FileStream JSFileToCreate = null;
                StreamWriter JSFileStream = null;
                JSFileToCreate = new
                FileStream(JSFilePath, FileMode.Create);

                JSFileStream = new StreamWriter(JSFileToCreate);
                JSFileStream.Write(strJavaScriptFileContent);
                JSFileStream.Write(JSString.ToString());
                JSFileStream.Close();
                JSFileToCreate.Close();
            }
            // With no Page, every registration below is skipped, but base.OnPreRender still runs.
            if (Page != null)
            {
                // Repeated here so that AjaxRef is also resolved when WebServiceIDs was null and
                // the lookup inside the loop never ran.
                if (Page.IsPostBack && AjaxRef == null && Page.GetType().BaseType != null && Page.GetType().BaseType.BaseType != null && Page.GetType().BaseType.BaseType == (typeof(Welbeza.Solutions.Pages.ALAjaxPage)))
                {
                    AjaxRef = ((Welbeza.Solutions.Pages.ALAjaxPage)Page).Ajax;
                }
                // On the first load the form validation script always goes out through the same
                // three-way choice. On postbacks it is sent only through the RefreshPage branch
                // further down.
                if (!Page.IsPostBack)
                {
                    if (AjaxRef == null)
                    {
                        if ((!Page.ClientScript.IsClientScriptBlockRegistered("AL_FormValidationScript_" + ID)) && (strJavaScriptFileContent != null) && (strJavaScriptFileContent != ""))
                        {
                            Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "AL_FormValidationScript_" + ID, "<script type='text/javascript' id='AL_FormValidationScript_" + ClientID + "'>" + strJavaScriptFileContent + "</script>");
                        }
                    }
                    else if (AjaxRef.DoSubmitForAllControls)
                    {
                        if ((!Page.ClientScript.IsClientScriptBlockRegistered("AL_FormValidationScript_" + ID)) && (strJavaScriptFileContent != null) && (strJavaScriptFileContent != ""))
                        {
                            Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "AL_FormValidationScript_" + ID, "<script type='text/javascript' id='AL_FormValidationScript_" + ClientID + "'>" + strJavaScriptFileContent + "</script>");
                        }
                    }
                    else
                    {
                        AjaxRef.AppendExecuteJavaScript("javascript:LoadDynamicJavascript('Div_" + ClientID + "','AL_FormValidationScript_" + ClientID + "','" + ALSpecialCharHandling.EncodeSpecialCharactersForJS(strJavaScriptFileContent) + "')");
                    }
                }
                JSString = new StringBuilder(50);
                // The format string has no placeholder, so this path is the same for every tenant,
                // unlike the tenant-prefixed includes added later.
                JSString.AppendFormat("/SASMOMJS/jquery-1.4.2.min.js", TenantName);

                // Binds DOM mutation events on MultiSelectValidation elements. Each change reruns
                // the mandatory check 250 ms later, with the element id and type passed as extra
                // setTimeout arguments.
                string strScriptToWaitUntilFieldsLoaded = "$('.MultiSelectValidation').bind('DOMNodeInserted DOMNodeRemoved DOMNodeModified', function (event) { setTimeout(Validate_Mandatory_CustomControl_Multiselect, 250, this.id, '', 'MULTISELECT', '',event) });";

                string strFileBinderScriptToWaitUntilFieldsLoaded = "$('.FileBrowserValidation').bind('DOMNodeInserted DOMNodeRemoved DOMNodeModified', function (event){ setTimeout(Validate_Mandatory_CustomControl_FileBrowser, 250, this.id, '', 'FILEBROWSER', '',event) });";

                // Full loads and non-Ajax postbacks add the jQuery include and both binder startup
                // scripts once per page, guarded by the jQueryScript key.
                if (!Page.IsPostBack || AjaxRef == null)
                {
                    if (!Page.ClientScript.IsClientScriptBlockRegistered("jQueryScript"))
                    {
                        Page.ClientScript.RegisterClientScriptInclude("jQueryScript", ALSolutionCommon.AppendLastModifiedOn(JSString.ToString()));
                        Page.ClientScript.RegisterStartupScript(GetType(), "MultiSelectValidation", strScriptToWaitUntilFieldsLoaded, true);
                        Page.ClientScript.RegisterStartupScript(GetType(), "FileBrowserValidation", strFileBinderScriptToWaitUntilFieldsLoaded, true);
                    }
                }
                else if (AjaxRef != null)
                {
                    if (!AjaxRef.DoSubmitForAllControls)
                    {
                        // In a partial Ajax update the browser loads jQuery only when it is not
                        // yet defined. The two binder scripts are queued with a 50 ms delay after
                        // that loader call.
                        AjaxRef.AppendExecuteJavaScript("javascript:LoadDynamicJavascript('Div_" + ClientID + "','jQueryScript','" + ALSpecialCharHandling.EncodeSpecialCharactersForJS("if((typeof jQuery == 'undefined')){LoadScript('" + JSString.ToString() + "');}") + "')");

                        AjaxRef.AppendExecuteJavaScript("javascript:setTimeout(LoadDynamicJavascript,50,'Div_" + ClientID + "','MultiSelectValidation','" + ALSpecialCharHandling.EncodeSpecialCharactersForJS(strScriptToWaitUntilFieldsLoaded) + "')");
                        AjaxRef.AppendExecuteJavaScript("javascript:setTimeout(LoadDynamicJavascript,50,'Div_" + ClientID + "','FileBrowserValidation','" + ALSpecialCharHandling.EncodeSpecialCharactersForJS(strFileBinderScriptToWaitUntilFieldsLoaded) + "')");
                    }
                    else if (!Page.ClientScript.IsClientScriptBlockRegistered("jQueryScript"))
                    {
                        Page.ClientScript.RegisterClientScriptInclude("jQueryScript", ALSolutionCommon.AppendLastModifiedOn(JSString.ToString()));
                        Page.ClientScript.RegisterStartupScript(GetType(), "MultiSelectValidation", strScriptToWaitUntilFieldsLoaded, true);
                        Page.ClientScript.RegisterStartupScript(GetType(), "FileBrowserValidation", strFileBinderScriptToWaitUntilFieldsLoaded, true);
                    }
                }
                // Resetting to null lets the SpecialCharHandling block below tell whether the
                // Localization block allocated a fresh builder it can reuse.
                JSString = null;

                if (Page.IsPostBack && RefreshPage)
                {
                    if (AjaxRef == null)
                    {
                        if ((!Page.ClientScript.IsClientScriptBlockRegistered("AL_FormValidationScript_" + ID)) && (strJavaScriptFileContent != null) && (strJavaScriptFileContent != ""))
                        {
                            Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "AL_FormValidationScript_" + ID, "<script type='text/javascript' id='AL_FormValidationScript_" + ClientID + "'>" + strJavaScriptFileContent + "</script>");
                        }
                    }
                    else if (AjaxRef.DoSubmitForAllControls)
                    {
                        if ((!Page.ClientScript.IsClientScriptBlockRegistered("AL_FormValidationScript_" + ID)) && (strJavaScriptFileContent != null) && (strJavaScriptFileContent != ""))
                        {
                            Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "AL_FormValidationScript_" + ID, "<script type='text/javascript' id='AL_FormValidationScript_" + ClientID + "'>" + strJavaScriptFileContent + "</script>");
                        }
                    }
                    else
                    {
                        AjaxRef.AppendExecuteJavaScript("javascript:LoadDynamicJavascript('Div_" + ClientID + "','AL_FormValidationScript_" + ClientID + "','" + ALSpecialCharHandling.EncodeSpecialCharactersForJS(strJavaScriptFileContent) + "')");
                    }

                    // The alert runs only when the posted form value IsButtonSubmitClick_ plus the
                    // control ID equals "YES" and a postback validation function name is
                    // configured.
                    if (Page.Request.Form["IsButtonSubmitClick_" + ID] == "YES" && !string.IsNullOrEmpty(this.ValidateFunctionPostBack))
                    {
                        // If AjaxRef exists and does not submit all controls, the alert goes
                        // through it. Otherwise the page's own Ajax helper is consulted, under the
                        // same exact grandparent type check.
                        if (AjaxRef != null && !AjaxRef.DoSubmitForAllControls)
                        {
                            AjaxRef.WriteExecuteJavaScript("javascript:ShowFormValidationAlert('" + this.ValidateFunctionPostBack + "','ShowAlert_" + ID + "')");
                        }
                        else if (Page.GetType().BaseType != null && Page.GetType().BaseType.BaseType != null && Page.GetType().BaseType.BaseType == (typeof(Welbeza.Solutions.Pages.ALAjaxPage)))
                        {
                            if (!((Welbeza.Solutions.Pages.ALAjaxPage)Page).Ajax.DoSubmitForAllControls)
                            {
                                ((Welbeza.Solutions.Pages.ALAjaxPage)Page).Ajax.WriteExecuteJavaScript("javascript:ShowFormValidationAlert('" + this.ValidateFunctionPostBack + "','ShowAlert_" + ID + "')");
                            }
                            else
                            {
                                // The startup script key is shared by all forms on the page, so
                                // only the first form to reach here registers its alert.
                                if (!Page.ClientScript.IsClientScriptBlockRegistered("ValidateFunctionPostBackScript"))
                                {
                                    Page.ClientScript.RegisterStartupScript(GetType(), "ValidateFunctionPostBackScript", "<script type='text/javascript'>ShowFormValidationAlert('" + this.ValidateFunctionPostBack + "','ShowAlert_" + ID + "');</script>");
                                }
                            }
                        }
                    }
                }

                if (RefreshPage)
                {
                    // Clearing the flag means the per-service and postback form scripts are resent
                    // only on a postback that sets RefreshPage again.
                    RefreshPage = false;
                }

                // The common include needs a tenant name and is skipped when TenantName is empty.
                // The Localization and SpecialCharHandling includes below have no such check, so
                // an empty name yields paths starting with "//Common".
                if (!Page.ClientScript.IsClientScriptBlockRegistered("AL_CustomControls_Common") && !string.IsNullOrEmpty(TenantName))
                {
                    Page.ClientScript.RegisterClientScriptInclude("AL_CustomControls_Common", Welbeza.Solutions.ALSolutionCommon.AppendLastModifiedOn("/" + TenantName + "/Common/JS/CustomControls_Common.js"));
                }

                if (!Page.ClientScript.IsClientScriptBlockRegistered("LocalizationScript"))
                {
                    JSString = new StringBuilder(50);
                    JSString.AppendFormat("/{0}/Common/JS/Localization.js", TenantName);
                    Page.ClientScript.RegisterClientScriptInclude("LocalizationScript", Welbeza.Solutions.ALSolutionCommon.AppendLastModifiedOn(JSString.ToString()));
                }

                if (!Page.ClientScript.IsClientScriptBlockRegistered("SpecialCharHandlingScript"))
                {
                    if (JSString == null)
                    {
                        JSString = new StringBuilder(50);
                    }
                    else
                    {
                        // Reuses the builder from the Localization include when one exists and
                        // empties it before writing the new path.
                        JSString = JSString.Remove(0, JSString.Length);
                    }
                    JSString.AppendFormat("/{0}/Common/JS/SpecialCharHandling.js", TenantName);
                    Page.ClientScript.RegisterClientScriptInclude("SpecialCharHandlingScript", Welbeza.Solutions.ALSolutionCommon.AppendLastModifiedOn(JSString.ToString()));
                }
            }
            // The base pre-render runs last, after all scripts and includes for this control have
            // been registered or queued.
            base.OnPreRender(e);
        }
    }
}

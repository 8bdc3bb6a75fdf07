/*
 * Adds the action buttons that call configured web services to this Form control, along with a
 * multiselect postback handler and small builders for HTML and JavaScript. AddActionButton turns a
 * field's Action node into a button, records the button's web service ID and its mandatory-field
 * pairs, and routes the button's server click to HandleWebServiceEvent.
 * GenerateWebServiceValidationFunction emits a client-side check limited to the fields listed for
 * one web service. On postback, PopulateFORM_OM_XML and HandleWebServiceEvent load a
 * tenant-specific facade assembly through reflection to get the form's data as XML.
 * PopulateFORM_OM_XML records an object-model file path in session, and HandleWebServiceEvent
 * reads that path back for list controls. Each handler reports its result to the browser through
 * AjaxRef, the page's Ajax object, or a registered startup script.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Xml;
using System.Xml.XPath;
using Welbeza;
using Welbeza.ALWebServiceInterface;
using Welbeza.Solutions;
using Welbeza.CustomControls.HelperClasses;
using Welbeza.Solutions.Pages;
namespace Welbeza.CustomControls
{
	public partial class Form: SquareBlankSection
	{
		/// <summary>
		/// MultiselectSelect_Click uses this check to choose between opening the multiselect and
		/// showing an alert; the body shown here returns true on every call.
		/// </summary>
		private bool CheckMandatoryFields()
		{
			return true;
		}

		/// <summary>
		/// Handles a multiselect postback: reads the target URL saved in ViewState, loads the
		/// configuration, refreshes the form data through the facade, then asks the browser to run
		/// HandleMultiSelect with that URL.
		/// </summary>
		protected void MultiselectSelect_Click(object sender, EventArgs args)
		{
			string strMultiSelectURL;
			string strFormDataXML;
			string sConfigurationXML;

			if (CheckMandatoryFields())
			{
				// Requires ViewState to already hold MULTISELECT_URL; if the key is missing,
				// ToString on null throws.
				strMultiSelectURL = this.ViewState["MULTISELECT_URL"].ToString();

				// With InnerXML the ViewState value is the XML itself; in any other case it is a
				// file path to read.
				if (ConfigurationXMLType == InputType.InnerXML)
				{
					sConfigurationXML = this.ViewState["ConfigurationXML"].ToString();
				}
				else
				{
					// Only the token wrapped in backslashes is replaced: with tenant T1,
					// "D:\Sites\$ALTENANTNAME$\Form.xml" becomes "D:\Sites\T1\Form.xml", while a
					// path without those surrounding backslashes is read unchanged.
					sConfigurationXML = File.ReadAllText(
						((string)this.ViewState["ConfigurationXML"]).Replace(@"\$ALTENANTNAME$\", @"\" + TenantName + @"\"));
				}

				// Called for its side effect of recording the object-model file path in session,
				// which a later web service postback may read.
				PopulateFORM_OM_XML(out strFormDataXML);

				// Output channel 1: when an Ajax helper is attached and is not submitting all
				// controls, the script is pushed through the Ajax response.
				if (AjaxRef != null && !AjaxRef.DoSubmitForAllControls)
				{
					// The empty second argument to HandleMultiSelect is passed as a literal '' on
					// every branch.
					AjaxRef.WriteExecuteJavaScript("javascript:HandleMultiSelect('" + strMultiSelectURL + "', '')");
				}
				else if (this.Page.GetType().BaseType != null &&
					this.Page.GetType().BaseType.BaseType != null &&
					this.Page.GetType().BaseType.BaseType == typeof(ALAjaxPage))
				{
					// Output channel 2: this branch is taken only when ALAjaxPage is exactly two
					// levels above the page's runtime type. A page with an extra intermediate base
					// class falls through to the plain startup-script branch below.
					if (!((ALAjaxPage)(this.Page)).Ajax.DoSubmitForAllControls)
					{
						((ALAjaxPage)(this.Page)).Ajax.WriteExecuteJavaScript("javascript:HandleMultiSelect('" + strMultiSelectURL + "', '')");
					}
					else if (!this.Page.ClientScript.IsClientScriptBlockRegistered("FormWebServiceScript"))
					{
						// The Ajax object submits all controls here, so the call goes out as a
						// startup script registered under the key FormWebServiceScript instead.
						this.Page.ClientScript.RegisterStartupScript(this.GetType(),
							"FormWebServiceScript",
							"<script type='text/javascript'>HandleMultiSelect('" + strMultiSelectURL + "', '');</script>");
					}
				}
				else if (!this.Page.ClientScript.IsClientScriptBlockRegistered("FormWebServiceScript"))
				{
					// Output channel 3 is for pages that are not Ajax pages. A full postback runs
					// the registered startup script when the page loads.
					this.Page.ClientScript.RegisterStartupScript(this.GetType(),
						"FormWebServiceScript",
						"<script type='text/javascript'>HandleMultiSelect('" + strMultiSelectURL + "', '');</script>");
				}
			}
			else
			{
				// Failure path: the same three output channels carry a ShowAlert call with a fixed
				// resource key in place of the multiselect call.
				if (AjaxRef != null && !AjaxRef.DoSubmitForAllControls)
				{
					// The alert receives the resource key string, not localized text.
					AjaxRef.WriteExecuteJavaScript("javascript:ShowAlert(\"Alert_PwdAndCnfmPwdNotSame_Shared\");");
				}
				else if (this.Page.GetType().BaseType != null &&
					this.Page.GetType().BaseType.BaseType != null &&
					this.Page.GetType().BaseType.BaseType == typeof(ALAjaxPage))
				{
					// Same two-levels-up ALAjaxPage test as the success path.
					if (!((ALAjaxPage)(this.Page)).Ajax.DoSubmitForAllControls)
					{
						((ALAjaxPage)(this.Page)).Ajax.WriteExecuteJavaScript("javascript:ShowAlert(\"Alert_PwdAndCnfmPwdNotSame_Shared\");");
					}
					else if (!this.Page.ClientScript.IsClientScriptBlockRegistered("FormWebServiceScript"))
					{
						// Startup-script form of the alert, used when the Ajax object submits all
						// controls.
						this.Page.ClientScript.RegisterStartupScript(this.GetType(),
							"FormWebServiceScript",
							"<script type='text/javascript'>ShowAlert(\"Alert_PwdAndCnfmPwdNotSame_Shared\");</script>");
					}
				}
				else if (!this.Page.ClientScript.IsClientScriptBlockRegistered("FormWebServiceScript"))
				{
					// Startup-script form of the alert for pages that are not Ajax pages.
					this.Page.ClientScript.RegisterStartupScript(this.GetType(),
						"FormWebServiceScript",
						"<script type='text/javascript'>ShowAlert(\"Alert_PwdAndCnfmPwdNotSame_Shared\");</script>");
				}
			}
		}

		/// <summary>
		/// Gets the whole form's data as XML from the tenant's FormFacade and returns it through
		/// the out parameter; the result is null when the facade supplies nothing.
		/// </summary>
		private void PopulateFORM_OM_XML(out string StrFormDataXML)
		{
			// Argument array for GetEntireFormDataXml. Reflection writes the by-ref result back
			// into element 3 of this same array.
			Object[] FormFacettargs;
			Object[] FormFacetbusargs = null;
			string strFacadeAssemblyPath;
			Assembly FormFacetBusCompAssembly;
			Type FormFacetBusComp;
			ObjectHandle obj;
			Object objFormFacetBusComp;
			Type[] paramTypes;

			// An out parameter must be assigned before return, and this also seeds the by-ref slot
			// with null.
			StrFormDataXML = null;

			// The argument order must match paramTypes below: mode string, current filter value,
			// this form, by-ref output.
			FormFacettargs = new object[4];
			FormFacettargs[0] = "EDIT";
			FormFacettargs[1] = CurrentFilterValue;
			FormFacettargs[2] = this;
			FormFacettargs[3] = StrFormDataXML;

			// The signature is given explicitly so GetMethod picks the overload whose fourth
			// parameter is a ref string. Without MakeByRefType, no method with a by-ref parameter
			// would match and GetMethod would return null.
			paramTypes = new Type[4];
			paramTypes[0] = typeof(string);
			paramTypes[1] = typeof(string);
			paramTypes[2] = typeof(Form);
			paramTypes[3] = typeof(string).MakeByRefType();

			// The assembly is looked up per tenant: install dir + "\" + TenantName +
			// "\bin\CommonFacadeExtension.dll".
			strFacadeAssemblyPath = ALSolutionCommon.GetInstallationDir() + @"\" + TenantName + @"\bin\CommonFacadeExtension.dll";
			FormFacetBusCompAssembly = Assembly.LoadFrom(strFacadeAssemblyPath);
			// This type lookup is used only for its FullName; the object itself is created by
			// CreateInstanceFrom from the same path.
			FormFacetBusComp = FormFacetBusCompAssembly.GetType("Welbeza.Solutions.Facade.CommonFacade.FormFacade");
			// Null constructor arguments select the parameterless constructor. The returned
			// ObjectHandle has to be unwrapped to get the facade object.
			obj = Activator.CreateInstanceFrom(strFacadeAssemblyPath, FormFacetBusComp.FullName, FormFacetbusargs);
			objFormFacetBusComp = obj.Unwrap();

			// Each context value is pushed by property name. A property the facade lacks makes
			// GetProperty return null, and SetValue then throws.
			objFormFacetBusComp.GetType().GetProperty("FormName").SetValue(objFormFacetBusComp, FormName, null);
			objFormFacetBusComp.GetType().GetProperty("SessionID").SetValue(objFormFacetBusComp, SessionID, null);
			objFormFacetBusComp.GetType().GetProperty("UserID").SetValue(objFormFacetBusComp, UserID, null);
			objFormFacetBusComp.GetType().GetProperty("TenantName").SetValue(objFormFacetBusComp, TenantName, null);
			objFormFacetBusComp.GetType().GetProperty("SolutionName").SetValue(objFormFacetBusComp, SolutionName, null);
			objFormFacetBusComp.GetType().GetProperty("WidgetName").SetValue(objFormFacetBusComp, WidgetName, null);
			objFormFacetBusComp.GetType().GetProperty("CurrentLanguage").SetValue(objFormFacetBusComp, Language, null);
			// This method always declares the configuration as a path and does not set the
			// ConfigurationXML property, unlike HandleWebServiceEvent.
			objFormFacetBusComp.GetType().GetProperty("ConfigurationXMLType").SetValue(objFormFacetBusComp, "XMLPATH", null);

			// Invoke copies the ref string's final value back into FormFacettargs[3], so the
			// result is read from the array and not from StrFormDataXML.
			objFormFacetBusComp.GetType().GetMethod("GetEntireFormDataXml", paramTypes).Invoke(objFormFacetBusComp, FormFacettargs);

			if (FormFacettargs[3] != null)
			{
				// The session key holds only a path built from the session's temp folder and
				// FormName plus "_OMXml.xml"; this method does not write that file.
				StrFormDataXML = FormFacettargs[3].ToString();
				HttpContext.Current.Session["FORM_OM_XML"] = ALSolutionCommon.GetTempPath(SessionID) + FormName + "_OMXml.xml";
			}
		}

		/// <summary>
		/// Appends a clickable "previous change" icon after a field, but only while IsValueChanged
		/// is set.
		/// </summary>
		private void DisplayMoreChangesImage(ref StringBuilder sbItem, string FieldNameInSchema, string ObjectType, string ObjectTypeName, string RelationshipName, string PrimaryKeyValue)
		{
			if (IsValueChanged)
			{
				// A null key is turned into an empty string, so the JavaScript call receives '' as
				// its last argument.
				if (string.IsNullOrEmpty(PrimaryKeyValue))
				{
					PrimaryKeyValue = string.Empty;
				}
				// The flag is cleared as soon as it is used, so each time it is set produces one
				// icon; the next field gets no icon unless something sets the flag again.
				IsValueChanged = false;

				// The image URL is /Tenant/App_Themes/Theme/images/ChangeImageName. The onclick
				// call passes the field, object type, object type name, relationship and key as
				// single-quoted JavaScript strings, in that order.
				sbItem.Append("<img src=\"/" + TenantName + "/App_Themes/" + ThemeName + "/images/" + ChangeImageName +
					"\" width=\"15px\" height=\"12px\" alt=\"\" style=\"border:0;cursor:pointer;cursor:hand;\" title=\"" +
					Localization.GetString("ALResource", TenantName, "ChangeManagement_PreviousChange") +
					"\" onclick=\"javascript:GetChangeFieldDetails(event,'" + FieldNameInSchema + "','" + ObjectType + "','" +
					ObjectTypeName + "','" + RelationshipName + "','" + PrimaryKeyValue + "');\" />");
			}
		}

		/// <summary>
		/// Appends a parenthesized instruction text after a field label when the Instruction node
		/// has content.
		/// </summary>
		private void AddInstruction(XPathNavigator xpInstructionNav, ref StringBuilder sbItem, XPathNavigator xpParentNav)
		{
			string strInstruction;

			strInstruction = xpInstructionNav.InnerXml;
			// The node's raw inner XML decides whether anything is shown. The text actually
			// displayed is looked up through Localization, using both navigators.
			if (strInstruction != null && strInstruction != "")
			{
				sbItem.Append("<span class=\"TextInstructions\" style=\"vertical-align:top;\">(");
				// HtmlEncode is applied to the localized text before it is placed inside the span.
				sbItem.Append(this.Page.Server.HtmlEncode(Localization.GetString("ALResource", TenantName, "DisplayTextID", null, "Instruction", xpInstructionNav, xpParentNav)));
				sbItem.Append(")</span>");
			}
		}

		/// <summary>
		/// Builds a JavaScript function named Frm_WS_ plus the ID (for ID 42: "function
		/// Frm_WS_42(){...}") that validates only the fields keyed in the dictionary. It returns
		/// true when no check clears NoError.
		/// </summary>
		private string GenerateWebServiceValidationFunction(Dictionary<string, string> dictionary, string str_WebServiceID)
		{
			StringBuilder sbFunction = new StringBuilder();

			sbFunction.Append("function Frm_WS_" + str_WebServiceID);
			sbFunction.Append("()");
			sbFunction.Append("{");
			// NoError and CustomValidatorNoError are locals of the generated function; the code
			// the validators append updates them.
			sbFunction.Append("var NoError = true;");
			sbFunction.Append("var CustomValidatorNoError = true;");
			// A form with no current filter value also resets the global focus target, which the
			// failure branch below reads.
			if (string.IsNullOrEmpty(CurrentFilterValue))
			{
				sbFunction.Append(" GlobalVariableControlIDFormValidation=null;");
			}

			// Fields are matched by name against the dictionary keys. AddValidator gets the
			// builder by ref, so its checks land inside this function body.
			for (int fieldIndex = 0; fieldIndex < FieldInfo.Count; fieldIndex++)
			{
				if (dictionary.ContainsKey(FieldInfo[fieldIndex].FieldName))
				{
					AddValidator(FieldInfo[fieldIndex].FieldName, FieldInfo[fieldIndex].UIType, FieldInfo[fieldIndex].Index, ref sbFunction, true);
				}
			}

			// Upload components are matched to fields by position: upload i is included only when
			// there is a FILEBROWSER field whose Index is i and whose name is in the dictionary.
			for (int uploadIndex = 0; uploadIndex < ALFileUploadComponent.Count; uploadIndex++)
			{
				// Only multiple-file uploads that show a description get the description update.
				if (ALFileUploadComponent[uploadIndex].ShowDescription &&
					ALFileUploadComponent[uploadIndex].FileUploadType == FileUploadComponent.FileUploadTypes.MULTIPLE &&
					FieldInfo.Exists(f => f.UIType == "FILEBROWSER" && f.Index == uploadIndex && dictionary.ContainsKey(f.FieldName)))
				{
					AddUpdateDescription(sbFunction, ALFileUploadComponent[uploadIndex]);
				}
			}

			// The else block opened here is closed, together with the function body, by the final
			// append.
			sbFunction.Append("if (NoError)  return true; else {");
			if (string.IsNullOrEmpty(CurrentFilterValue))
			{
				// The hidden input ShowAlert_ plus the control ID gates the alert. The alert is
				// skipped when a custom validator already reported an error, and the input is set
				// back to 'YES' afterwards.
				sbFunction.Append("if(document.getElementById('ShowAlert_" + this.ID + "').value == 'YES' && CustomValidatorNoError == true)");
				sbFunction.Append("ShowAlert('Alert_Frm_ValidationMsg');");
				sbFunction.Append("document.getElementById('ShowAlert_" + this.ID + "').value = 'YES';");
				// Focus moves to the control recorded by the validators unless the value is empty,
				// null or the sentinel 'NoControlIDToFocus'. The global is then cleared.
				sbFunction.Append("if (GlobalVariableControlIDFormValidation != 'NoControlIDToFocus' && GlobalVariableControlIDFormValidation!=null && GlobalVariableControlIDFormValidation!='') { ");
				sbFunction.Append("var ControlIDToFocus = document.getElementById(GlobalVariableControlIDFormValidation); ");
				sbFunction.Append(" ControlIDToFocus.focus(); GlobalVariableControlIDFormValidation=null;}");
			}
			// Forms with a current filter value get neither the alert nor the focus step and just
			// return false.
			sbFunction.Append(" return false;} }");
			return sbFunction.ToString();
		}

		/// <summary>
		/// Builds one action button from a field node and adds it, preceded by any pending markup,
		/// to the form's container or to a section's container.
		/// </summary>
		private void AddActionButton(XPathNavigator xpNav_Field, ref StringBuilder sbItem, ref int SectionIndex)
		{
			
			ALButton bfActionButton;
			string strButtonComponentName;

			XPathNavigator xpWebServiceButton;
            string sWebServiceActivityID;
            string buttonType;
            string imgURL;

            // The field must have an Action child with a WebServiceConfigID; otherwise the
            // dereferences below throw.
            System.Xml.XmlDocument xmlDocWebServiceNode = new System.Xml.XmlDocument();
            xpWebServiceButton = xpNav_Field.SelectSingleNode("Action");
            if(xpNav_Field.SelectSingleNode("MANDATORYFIELD")!=null)
            {
            // The MANDATORYFIELD subtree is copied into its own XmlDocument so XmlNode queries can
            // run over it.
            xmlDocWebServiceNode.LoadXml(xpNav_Field.SelectSingleNode("MANDATORYFIELD").OuterXml.ToString());            
                        System.Xml.XmlNodeList xmlNodeWebServiceNode=  xmlDocWebServiceNode.SelectNodes("MANDATORYFIELD/MANDATORYFIELDSCOLLECTION/MANDATORYFIELDS");
                       foreach(XmlNode node in xmlNodeWebServiceNode)
                       {
                           // Each (FORMFIELDNAME, WebServiceConfigID) pair is recorded once, so a
                           // repeated field name under the same web service is skipped.
                           if(!WebServiceMandatoryFieldDictionary.Contains(new KeyValuePair<string, string>(node.SelectSingleNode("FORMFIELDNAME").InnerXml,xpWebServiceButton.SelectSingleNode("WebServiceConfigID").Value)))
                           {
                               WebServiceMandatoryFieldDictionary.Add(new KeyValuePair<string, string>(node.SelectSingleNode("FORMFIELDNAME").InnerXml,xpWebServiceButton.SelectSingleNode("WebServiceConfigID").Value));
                           }
                       }
            }

            // WebServiceIDs holds each web service ID once, however many buttons share it.
            if (!WebServiceIDs.Contains(xpWebServiceButton.SelectSingleNode("WebServiceConfigID").Value))
            {
                WebServiceIDs.Add(xpWebServiceButton.SelectSingleNode("WebServiceConfigID").Value);
            }
            
            // GetAttribute returns an empty string for a missing Name, which gives an ID that ends
            // in "_".
            strButtonComponentName = xpNav_Field.GetAttribute("Name", "");
			
            bfActionButton = new ALButton();
            bfActionButton.UIType = ALButton.ALButtonType.ALSmallButton;
            // Only spaces are replaced: form "Frm1" with Name "Get Rate" gives
            // "ActionBtn_Frm1_Get_Rate".
            bfActionButton.ID = "ActionBtn_" + this.ID + "_" + strButtonComponentName.Replace(' ', '_');
            
            // The Type attribute is compared in upper case below, so "WebServiceInvoke" also
            // matches.
            string strAction = xpWebServiceButton.GetAttribute("Type", "");
            // A missing ButtonType becomes an empty string, which falls to the default small
            // button.
            buttonType = xpWebServiceButton.GetAttribute("ButtonType", "").ToString().ToUpper();


            // Caption and tooltip are resolved from the Action node's DisplayTextID/DisplayText
            // and ToolTipID/ToolTipText.
            bfActionButton.Text = Localization.GetString("ALResource", TenantName, "DisplayTextID", null, "DisplayText", xpWebServiceButton);
            bfActionButton.ButtonToolTip = Localization.GetString("ALResource", TenantName, "ToolTipID", null, "ToolTipText", xpWebServiceButton);
            // Only WEBSERVICEINVOKE wires behavior; any other Type leaves the button with no click
            // handler and no href.
            switch (strAction.ToUpper())
            {
                // Session values are reloaded if any of them is empty, before the web service ID
                // is read.
                case "WEBSERVICEINVOKE": if (string.IsNullOrEmpty(SessionID) || string.IsNullOrEmpty(UserID) || string.IsNullOrEmpty(TenantName) || string.IsNullOrEmpty(Language))
                                         {
                                             PopulateSessionVariables();

                                         }
                                         if (xpWebServiceButton.SelectSingleNode("WebServiceConfigID") != null)
                                             sWebServiceActivityID = xpWebServiceButton.SelectSingleNode("WebServiceConfigID").Value;
                                         else
                                             sWebServiceActivityID = null;

                    // HandleWebServiceEvent expects the web service ID to arrive as the postback's
                    // __EVENTARGUMENT, and the href passes that ID to the client function next to
                    // the $CONTROLID$ placeholder.
                    bfActionButton.Click += new EventHandler(HandleWebServiceEvent);
                    bfActionButton.Attributes.Add("href",
                                                  "javascript:Frm_HandleWebServiceInvoke('$CONTROLID$','" +
                                                  sWebServiceActivityID + "');");
                    
                    break;
            }

            // This switch overrides the small-button type set above. An image button also takes
            // its ImageURL, with $TENANTNAME$ replaced by the tenant.
            switch (buttonType)
            {
                case "ALBUTTON":
                    bfActionButton.UIType = ALButton.ALButtonType.ALButton;
                     break;
                case "ALSMALLBUTTON":
                    bfActionButton.UIType = ALButton.ALButtonType.ALSmallButton;
                    break;
                case "ALIMAGEBUTTON":
                    bfActionButton.UIType = ALButton.ALButtonType.ALImageButton;
                    imgURL = xpWebServiceButton.GetAttribute("ImageURL", "").Replace("$TENANTNAME$", TenantName);
                    bfActionButton.ImageUrl = imgURL;
                    break;
                default:
                    bfActionButton.UIType = ALButton.ALButtonType.ALSmallButton;
                    break;
            }
		    // Closes the current table cell and opens a top-aligned one, so the button sits in its
		    // own cell.
		    sbItem.Append("</td><td valign=\"top\">");
			// The pending markup becomes a LiteralControl added before the button, so the control
			// order matches the render order. Clearing the builder afterwards stops the same
			// markup from being emitted again.
			if (sbItem.Length > 0)
			{
				// SectionIndex -1 means the form's own container; any other value indexes into
				// Sections.
				if (SectionIndex == -1)
				{
					this.ItemContainer.Controls.Add(new LiteralControl(sbItem.ToString()));
                    this.ItemContainer.Controls.Add(bfActionButton);
				}
				else
				{
					Sections[SectionIndex].ItemContainer.Controls.Add(new LiteralControl(sbItem.ToString()));
                    Sections[SectionIndex].ItemContainer.Controls.Add(bfActionButton);
				}
				
				sbItem.Remove(0, sbItem.Length);
			}
			else
			{
				if (SectionIndex == -1)
				{
					this.ItemContainer.Controls.Add(bfActionButton);
				}
				else
				{
                    Sections[SectionIndex].ItemContainer.Controls.Add(bfActionButton);
				}
			}
		}

        /// <summary>
        /// Method to invoke a webservice and display the output
        /// </summary>
        private void HandleWebServiceEvent(object sender, EventArgs e)
        {
            string sConfigurationXML;

            string strFormDataXML = null;

            Assembly FormFacetBusCompAssembly;
          
            Type FormFacetBusComp;
            Object[] FormFacetbusargs = null;

            ObjectHandle obj;

            Object objFormFacetBusComp;

            Object[] FormFacettargs;
            

            string sOutputXML = null;
            string sValidationMessage = null;
            string sException;

            string sWebServiceActivityID;
            // The ID sent by the button's client call arrives as the postback event argument.
            sWebServiceActivityID = this.Page.Request["__EVENTARGUMENT"];

            ulong webServiceActivityNumber;

            // NumberStyles.None accepts only plain digits: "1024" passes, while " 1024", "-5" and
            // "1,024" are rejected and the handler does nothing. The XPath lookup, the UInt64
            // conversion and the error file name below therefore all get a digits-only string.
            if (!string.IsNullOrEmpty(sWebServiceActivityID) &&
                ulong.TryParse(sWebServiceActivityID, NumberStyles.None, CultureInfo.InvariantCulture, out webServiceActivityNumber))
            {

            // This copy of the configuration is passed to GetUpdatedFormXml on success.
            if (ConfigurationXMLType == InputType.InnerXML)
            {
                sConfigurationXML = (string) this.ViewState["ConfigurationXML"];
            }
            else
            {
                sConfigurationXML = File.ReadAllText (
                    ((string)this.ViewState["ConfigurationXML"]).Replace(@"\$ALTENANTNAME$\" , @"\" + TenantName +@"\"));

            }

             // Same argument layout and facade loading as PopulateFORM_OM_XML, but this path does
             // not record the object-model file path in session.
             FormFacettargs = new object[4];
             FormFacettargs[0] = "EDIT";
             FormFacettargs[1] = CurrentFilterValue;
             FormFacettargs[2] = this;
             FormFacettargs[3] = strFormDataXML;

             FormFacetBusCompAssembly = Assembly.LoadFrom(ALSolutionCommon.GetInstallationDir() + @"\" +
                                                         TenantName + @"\bin\CommonFacadeExtension.dll");
             FormFacetBusComp = FormFacetBusCompAssembly.GetType("Welbeza.Solutions.Facade.CommonFacade.FormFacade");
             obj = Activator.CreateInstanceFrom(ALSolutionCommon.GetInstallationDir() + @"\" + TenantName +
                                                 @"\bin\CommonFacadeExtension.dll", FormFacetBusComp.FullName,
                                                FormFacetbusargs);
             objFormFacetBusComp = obj.Unwrap();

            PropertyInfo pinfo;
             pinfo = objFormFacetBusComp.GetType().GetProperty("FormName");
             pinfo.SetValue(objFormFacetBusComp, FormName,null);

             pinfo = objFormFacetBusComp.GetType().GetProperty("SessionID");
             pinfo.SetValue(objFormFacetBusComp, SessionID, null);

             pinfo = objFormFacetBusComp.GetType().GetProperty("UserID");
             pinfo.SetValue(objFormFacetBusComp, UserID, null);

             pinfo = objFormFacetBusComp.GetType().GetProperty("TenantName");
             pinfo.SetValue(objFormFacetBusComp, TenantName, null);

             pinfo = objFormFacetBusComp.GetType().GetProperty("SolutionName");
             pinfo.SetValue(objFormFacetBusComp, SolutionName, null);

             pinfo = objFormFacetBusComp.GetType().GetProperty("WidgetName");
             pinfo.SetValue(objFormFacetBusComp, WidgetName, null);

             pinfo = objFormFacetBusComp.GetType().GetProperty("CurrentLanguage");
             pinfo.SetValue(objFormFacetBusComp, Language, null);

             // Unlike PopulateFORM_OM_XML, the facade is told the actual configuration kind and
             // also gets ConfigurationXML.
             if (ConfigurationXMLType == InputType.XMLPath)
             {
                 pinfo = objFormFacetBusComp.GetType().GetProperty("ConfigurationXMLType");
                 pinfo.SetValue(objFormFacetBusComp, "XMLPATH", null);
             }
             else
             {
                 pinfo = objFormFacetBusComp.GetType().GetProperty("ConfigurationXMLType");
                 pinfo.SetValue(objFormFacetBusComp, "INNERXML", null);
             }

            pinfo = objFormFacetBusComp.GetType().GetProperty("ConfigurationXML");
            pinfo.SetValue(objFormFacetBusComp, ConfigurationXML, null);            

            Type[] paramTypes = new Type[4];
             paramTypes[0] = typeof(string);
             paramTypes[1] = typeof(string);
             paramTypes[2] = typeof(Form);
             paramTypes[3] = typeof(string).MakeByRefType();

             MethodInfo methodGetEntireForm = FormFacetBusCompAssembly.GetType("Welbeza.Solutions.Facade.CommonFacade.FormFacade").GetMethod("GetEntireFormDataXml", paramTypes);
             methodGetEntireForm.Invoke(objFormFacetBusComp, FormFacettargs);
           
             // The by-ref result is required here: if the facade leaves it null, ToString throws.
             strFormDataXML = FormFacettargs[3].ToString();

            XPathDocument xpathDoc = null;
            XPathNavigator xpNavMain = null;

             // XMLPath treats ConfigurationXML as a file location; otherwise the string itself is
             // parsed as XML.
             if (ConfigurationXMLType == InputType.XMLPath)
                 xpathDoc = new XPathDocument(ConfigurationXML);
             else
                 xpathDoc = new XPathDocument(new StringReader(ConfigurationXML));

             xpNavMain = xpathDoc.CreateNavigator();
            // Finds the first Field directly under Form/Section/Column whose
            // Action/WebServiceConfigID text equals the ID. Fields nested in any other way are not
            // found, and xpNavMain becomes null.
            xpNavMain = xpNavMain.SelectSingleNode("Form/Section/Column/Field [Action/WebServiceConfigID/text()='" + sWebServiceActivityID + "']");

            // To obtain the key field name if the action button is for a list control

            if ((xpNavMain != null) && (string.Compare(xpNavMain.GetAttribute("UIType", ""), "LISTCONTROL",true) == 0))
            {
                // For a list control, RELATIONSHIPNAME names the data element that holds the key.
                // An empty value gives the expression "//", which SelectSingleNode rejects with an
                // exception.
                string sForeignKeyFieldName = xpNavMain.GetAttribute("RELATIONSHIPNAME", "");

                XmlDocument xmldocOM = null;
                xmldocOM = new XmlDocument();
                // With no resolver, references in the document to external resources such as DTDs
                // are not fetched during load.
                xmldocOM.XmlResolver = null;
                xmldocOM.LoadXml(strFormDataXML);

                // Takes the first element with that name anywhere in the freshly gathered form
                // data.
                XmlNode xmlNodeRetrievedValue = xmldocOM.SelectSingleNode("//" + sForeignKeyFieldName);

                string PrimaryKeyFieldValue = null;

                if (xmlNodeRetrievedValue != null)
                {
                    PrimaryKeyFieldValue = xmlNodeRetrievedValue.InnerXml;
                }

                // Example: with RELATIONSHIPNAME "OrderID" and form data holding
                // <OrderID>17</OrderID>, the first <OrderID> in the saved object-model file is set
                // to 17, and the whole file becomes the data sent to the service.
                if (!string.IsNullOrEmpty(PrimaryKeyFieldValue))
                {
                    if (HttpContext.Current.Session["FORM_OM_XML"] != null)
                    {
                        string OmXmlPath = (string)HttpContext.Current.Session["FORM_OM_XML"];

                        xmldocOM = new XmlDocument();
                        xmldocOM.XmlResolver = null;
                        xmldocOM.Load(OmXmlPath);
                        xmlNodeRetrievedValue = xmldocOM.SelectSingleNode("//" + sForeignKeyFieldName);
                        if (xmlNodeRetrievedValue != null)
                        {
                            xmlNodeRetrievedValue.InnerXml = PrimaryKeyFieldValue;
                        }

                        // Without the session path, the freshly gathered form data is sent
                        // unchanged.
                        strFormDataXML = xmldocOM.InnerXml;
                    }
                }
                else
                {
                    // With no key value, the saved file is sent as it is, but only if the session
                    // path exists and the file is on disk.
                    if (HttpContext.Current.Session["FORM_OM_XML"] != null)
                    {
                        if (File.Exists((string)HttpContext.Current.Session["FORM_OM_XML"]))
                            strFormDataXML = File.ReadAllText((string)HttpContext.Current.Session["FORM_OM_XML"]);
                    }
                }
            }
            
            ALWebServiceInterfaceClass objALInterface;
                // The interface is built from the current session values. InvokeWebService returns
                // exception text and fills the output XML and the validation message by ref.
                objALInterface = new ALWebServiceInterfaceClass(SessionID, UserID, TenantName, Language, SolutionName);
                sException = objALInterface.InvokeWebService(Convert.ToUInt64(sWebServiceActivityID), strFormDataXML, ref sOutputXML, ref sValidationMessage);

            // Three outcomes: success when both strings are empty, a validation message when one
            // is present, and otherwise the exception.
            if (string.IsNullOrEmpty(sException) && string.IsNullOrEmpty(sValidationMessage))
            {
                // The argument order must match GetUpdatedFormXml: output parameter list, output
                // XML, current InputXML, configuration, complex-parameter flag, XML-data-type
                // flag, filter value.
                FormFacettargs = new object[7];
                FormFacettargs[0] = objALInterface.ListOfWSOutputParams;
                FormFacettargs[1] = sOutputXML;
                FormFacettargs[2] = InputXML;
                FormFacettargs[3] = sConfigurationXML;
                FormFacettargs[4] = objALInterface.HasComplexParameter;
                FormFacettargs[5] = objALInterface.HasXMLDataType;
                FormFacettargs[6] = CurrentFilterValue;

                // InvokeMember picks the overload from the runtime types of these seven arguments.
                objFormFacetBusComp.GetType().InvokeMember("GetUpdatedFormXml", BindingFlags.InvokeMethod, null,
                                                                 objFormFacetBusComp,
                                                                 FormFacettargs);

                // ResetAllFacetSries is set only after a successful update.
                ResetAllFacetSries = true;
                // Reading element 2 back picks up a new InputXML only if the facade's method takes
                // that parameter by reference.
                InputXML = (string) FormFacettargs[2];;

                String Alert_WebService;
                Alert_WebService = Localization.GetString("ALResource", TenantName, "FRM_WebServiceInvokedSuccessfully");


                // The success alert goes through the same three output channels as the multiselect
                // handler.
                if (AjaxRef != null && !AjaxRef.DoSubmitForAllControls)
                {
                    AjaxRef.WriteExecuteJavaScript("javascript:ShowAlert('Alert_FRM_WebServiceInvokedSuccessfully')");
                }
                else if (this.Page.GetType().BaseType != null &&
                    this.Page.GetType().BaseType.BaseType != null &&                        
                    this.Page.GetType().BaseType.BaseType == typeof(ALAjaxPage))
                {
                    if (!((ALAjaxPage)(this.Page)).Ajax.DoSubmitForAllControls)
                    {
                        ((ALAjaxPage)(this.Page)).Ajax.WriteExecuteJavaScript("javascript:ShowAlert('Alert_FRM_WebServiceInvokedSuccessfully')");
                    }
                    else
                    {
                        if (!this.Page.ClientScript.IsClientScriptBlockRegistered("FormWebServiceScript"))
                        {
                            this.Page.ClientScript.RegisterStartupScript(this.GetType(),
                                                                     "FormWebServiceScript",
                                                                    "<script type='text/javascript'>ShowAlert('Alert_FRM_WebServiceInvokedSuccessfully');</script>");
                        }
                    }
                }
                else
                {
                    if (!this.Page.ClientScript.IsClientScriptBlockRegistered("FormWebServiceScript"))
                    {
                        this.Page.ClientScript.RegisterStartupScript(this.GetType(),
                                                                 "FormWebServiceScript",
                                                                "<script type='text/javascript'>ShowAlert('Alert_FRM_WebServiceInvokedSuccessfully');</script>");
                    }
                }
            }
                else if (!string.IsNullOrEmpty(sValidationMessage))
                {
                    // Each CRLF pair becomes a space before encoding, so the message can be placed
                    // inside a single-quoted JavaScript string.
                    sValidationMessage = sValidationMessage.Replace("\r\n", " ");
                    string EncodeOutput = ALSpecialCharHandling.EncodeSpecialCharactersForJS(sValidationMessage);
                    
                    if (AjaxRef != null && !AjaxRef.DoSubmitForAllControls)
                    {
                        // FRM_ShowWSJavascriptError gets the encoded message through the Ajax
                        // helper when it is not submitting all controls.
                        AjaxRef.WriteExecuteJavaScript("javascript:FRM_ShowWSJavascriptError('" + EncodeOutput + "')");
                    }
                    else if (this.Page.GetType().BaseType != null &&
                        this.Page.GetType().BaseType.BaseType != null &&
                        this.Page.GetType().BaseType.BaseType == typeof(ALAjaxPage))
                    {
                        // Same two-levels-up ALAjaxPage test; otherwise the error display is
                        // registered as a startup script.
                        if (!((ALAjaxPage)(this.Page)).Ajax.DoSubmitForAllControls)
                        {
                            ((ALAjaxPage)(this.Page)).Ajax.WriteExecuteJavaScript("javascript:FRM_ShowWSJavascriptError('" + EncodeOutput + "')");
                        }
                        else
                        {
                            if (!this.Page.ClientScript.IsClientScriptBlockRegistered("FormWebServiceScript"))
                            {
                                this.Page.ClientScript.RegisterStartupScript(this.GetType(),
                                                                         "FormWebServiceScript",
                                                                        "<script type='text/javascript'>FRM_ShowWSJavascriptError('" + EncodeOutput + "');</script>");
                            }
                        }
                    }
                    else
                    {
                        // Startup-script form of the validation error for pages that are not Ajax
                        // pages.
                        if (!this.Page.ClientScript.IsClientScriptBlockRegistered("FormWebServiceScript"))
                        {
                            this.Page.ClientScript.RegisterStartupScript(this.GetType(),
                                                                     "FormWebServiceScript",
                                                                    "<script type='text/javascript'>FRM_ShowWSJavascriptError('" + EncodeOutput + "');</script>");
                        }
                    }
                }
                else
                {
                    // Reached only when the validation message is empty and the exception text is
                    // not.
                    sException = sException.Replace("\r\n", " ");

                    string EncodeException = ALSpecialCharHandling.EncodeSpecialCharactersForJS(sException);
                    
                    StringBuilder WSInvocationErrorQuerystring = new StringBuilder(50);
                    StringBuilder JSScript = new StringBuilder(75);
                    StringBuilder fileName =new StringBuilder(25);

                    ALSolutionCommon objALCommon = new ALSolutionCommon();
                    // For ID 42 the file is 42_InvocationError.xml in the session's temp folder.
                    // The exception text, with its CRLF pairs already replaced, is written there
                    // and overwrites any earlier file for the same ID.
                    fileName.Append(ALSolutionCommon.GetTempPath(SessionID) + sWebServiceActivityID + "_InvocationError.xml");
                    File.WriteAllText(fileName.ToString(), sException);

                    // The query string repeats the session values and the ID; EncryptURL turns it
                    // into the single Param value of the error page URL.
                    WSInvocationErrorQuerystring.Append("Language=" + Language + "&SessionID=" + SessionID + "&UserID=" + UserID + "&TenantName=" + TenantName + "&WebServiceActivityID=" + sWebServiceActivityID);
                    // Opens WebServiceInvocationError.aspx in a 700x350 scrollable window.
                    JSScript.Append(
                        "javascript:OpenNewWindow('/" + TenantName + "/Common/ASPX/WebServiceInvocationError.aspx?Param=" +
                         objALCommon.EncryptURL(WSInvocationErrorQuerystring.ToString()) + "','','left=300,top=350,width=700,height=350,scrollbars=yes');");

                    // The popup script goes out through the same three channels as the other
                    // outcomes.
                    if (AjaxRef != null && !AjaxRef.DoSubmitForAllControls)
                    {
                        AjaxRef.WriteExecuteJavaScript(JSScript.ToString());
                    }
                    else if (this.Page.GetType().BaseType != null &&
                        this.Page.GetType().BaseType.BaseType != null &&
                        this.Page.GetType().BaseType.BaseType == typeof(ALAjaxPage))
                    {
                        if (!((ALAjaxPage)(this.Page)).Ajax.DoSubmitForAllControls)
                        {
                            ((ALAjaxPage)(this.Page)).Ajax.WriteExecuteJavaScript(JSScript.ToString());
                        }
                        else
                        {
                            if (!this.Page.ClientScript.IsClientScriptBlockRegistered("FormWebServiceScript"))
                            {
                                // The startup-script form rebuilds the popup call inline and
                                // encrypts the same query string again.
                                this.Page.ClientScript.RegisterStartupScript(this.GetType(),
                                                                         "FormWebServiceScript",
                                                                        "<script type='text/javascript'>OpenNewWindow('/" + TenantName + "/Common/ASPX/WebServiceInvocationError.aspx?Param=" + objALCommon.EncryptURL(WSInvocationErrorQuerystring.ToString()) + "','','left=300,top=350,width=700,height=350,scrollbars=yes');</script>");
                            }
                        }
                    }
                    else
                    {
                        if (!this.Page.ClientScript.IsClientScriptBlockRegistered("FormWebServiceScript"))
                        {
                            // Startup-script form of the popup for pages that are not Ajax pages.
                            this.Page.ClientScript.RegisterStartupScript(this.GetType(),
                                                                     "FormWebServiceScript",
                                                                    "<script type='text/javascript'>OpenNewWindow('/" + TenantName + "/Common/ASPX/WebServiceInvocationError.aspx?Param=" + objALCommon.EncryptURL(WSInvocationErrorQuerystring.ToString()) + "','','left=300,top=350,width=700,height=350,scrollbars=yes');</script>");
                        }
                    }
                }
            }
            
        }
	}
}

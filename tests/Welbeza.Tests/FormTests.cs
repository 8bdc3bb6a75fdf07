/*
 * Exercises the DemoForm form on web/FormExample.aspx through the shared WebHost of the "web"
 * collection. Tests either fetch the page or post it back, each postback being given the HTML of
 * an earlier response together with a dictionary of posted field names and values. Results are
 * read from the rendered HTML and from the InputXML the page echoes, HTML-encoded, in lblInputXML.
 * Client validation and calendar scripts are run under node against a fake document built from a
 * dictionary of element values. Some tests read or write files in DemoTenant user 1's download
 * folder, which the page uses between requests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Welbeza.CustomControls;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>002 Form control on web/FormExample.aspx: the sample form DemoForm of install/DemoTenant.</summary>
    [Collection("web")]
    public class FormTests
    {
        /// <summary>
        /// Prefix of the posted names of first-section controls: '$'-separated names, whereas the
        /// client ids built in ValidationScriptChecksTheConfiguredRules use '_'.
        /// </summary>
        private const string Section1 = "DemoForm$DemoForm_Section_1$DemoForm_";
        private readonly WebHost m_Host;
        public FormTests(WebHost objHost) { m_Host = objHost; }

        private static string InputXML(string str_Page)
        {
            // Singleline lets the lazy group match XML that spans lines, and HtmlDecode turns the
            // label's encoded text back into XML. If the label is missing, the result is an empty
            // string.
            return WebUtility.HtmlDecode(Regex.Match(str_Page, "<span id=\"lblInputXML\">(.*?)</span>", RegexOptions.Singleline).Groups[1].Value);
        }

        private string Save(IDictionary<string, string> dctFields)
        {
            // Every save posts the Save action with Priority "H". Entries in dctFields go through
            // the indexer, so they replace these defaults instead of adding duplicate keys.
            Dictionary<string, string> dctAll = new Dictionary<string, string> { { "__EVENTTARGET", "DemoForm$DemoForm_ActionBar$Save" }, { Section1 + "DDL_DemoForm_Priority", "H" } };
            foreach (KeyValuePair<string, string> objField in dctFields) dctAll[objField.Key] = objField.Value;
            // Each save starts from a freshly fetched page, so saves do not depend on one another.
            return m_Host.PostBack("FormExample.aspx", m_Host.Get("FormExample.aspx"), dctAll);
        }

        // Runs script in node with a document whose elements hold the given values; prints the result of str_Expression.
        private static string RunScript(string str_Script, IDictionary<string, string> dctValues, string str_Expression)
        {
            // Each fake element has an id, a value, an empty className, a no-op focus and no child
            // elements. Values are put between single quotes without escaping, so a value must not
            // contain a quote or a backslash.
            string str_Elements = "";
            foreach (KeyValuePair<string, string> objValue in dctValues)
                str_Elements += "'" + objValue.Key + "':{id:'" + objValue.Key + "',value:'" + objValue.Value + "',className:'',focus:function(){},getElementsByTagName:function(){return [];}},";
            string str_File = Path.GetTempFileName();
            // The fake querySelector takes the quoted part of the selector and returns the first
            // element whose id ends with it. Alerts are collected in Alerts instead of shown. Both
            // JS libraries load before the page script, and console.log prints its comma-separated
            // values joined by spaces, so "a(), JSON.stringify(Alerts)" prints, for example, "true
            // []".
            File.WriteAllText(str_File, "var Elements={" + str_Elements + "};var Alerts=[];" +
                "var document={getElementById:function(i){return Elements[i]||null;},querySelector:function(s){var k=/'(.*)'/.exec(s)[1];for(var i in Elements)if(i.slice(-k.length)==k)return Elements[i];return null;}};" +
                "function alert(t){Alerts.push(t);}\n" +
                File.ReadAllText(Path.Combine(WebHost.RepoRoot, "web/DemoTenant/Common/JS/Localization.js")) + "\n" +
                File.ReadAllText(Path.Combine(WebHost.RepoRoot, "web/DemoTenant/Common/JS/CustomControls_Common.js")) + "\n" +
                str_Script + "\nconsole.log(" + str_Expression + ");");
            // Needs node on the PATH.
            ProcessStartInfo objStart = new ProcessStartInfo("node", str_File) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process objNode = Process.Start(objStart))
            {
                // All output is read before WaitForExit so a full output pipe cannot block the
                // node process.
                string str_Out = objNode.StandardOutput.ReadToEnd().Trim();
                objNode.WaitForExit();
                File.Delete(str_File);
                return str_Out;
            }
        }

        [Fact]
        public void EditAndReadOnlyModesRenderEveryConfiguredField()
        {
            string str_Edit = m_Host.Get("FormExample.aspx");
            foreach (string str_Part in new[] {
                "<span class=\"SectionHeadingTitle\">Details</span>", "<span class=\"SectionHeadingTitle\">Files and tags</span>",
                "value=\"Spring launch\"", "<option selected=\"selected\" value=\"H\">High</option>", "value=\"PRINT\" checked=\"checked\"",
                "value=\"15 March 2027\"", "value=\"03/15/2027\"", "_Period_To\" name=", "value=\"Ann Lee\"", "value=\"09:30:00\" selected=\"selected\"",
                "Plain notes</textarea>", "value=\"Medium\"", "type=\"file\"", "plan.pdf", "Spring, Launch", ">Add values</a>", "Fill from service",
                "(Short name of the campaign)", "Total spend in the chosen currency.", "<span class=\"SectionHeadingTitle\">MORE</span>", "value=\"Agreed with sales\"" })
                Assert.Contains(str_Part, str_Edit);
            Assert.DoesNotContain("Web channel", str_Edit);
            // The served copy of CustomControls_Common.js must equal the repository file byte for
            // byte.
            Assert.Equal(File.ReadAllText(Path.Combine(WebHost.RepoRoot, "web/DemoTenant/Common/JS/CustomControls_Common.js")), m_Host.Get("DemoTenant/Common/JS/CustomControls_Common.js"));
            // C-42 is the value of the hidden Code field: it is absent from the HTML, yet
            // PostedValuesAreFoldedBackIntoInputXML finds it in InputXML with
            // FieldVisible="FALSE".
            Assert.DoesNotContain("C-42", str_Edit);

            // READONLY mode is chosen through the query string, together with the session, user,
            // tenant and language.
            string str_ReadOnly = m_Host.Get("FormExample.aspx?mode=READONLY&SessionID=1&UserID=1&TenantName=DemoTenant&Language=en-US");
            foreach (string str_Part in new[] { ">View history</a>", "MoreChanges.gif", "<span class=\"Text\">Agreed with sales</span>", "<span class=\"Text\">High</span>", "<span class=\"Text\">North, East</span>", "<span class=\"Text\">USD 5,000.00</span>",
                "<span class=\"Text\">04/01/2027&nbsp;to&nbsp;04/30/2027</span>", "title=\"http://127.0.0.1/campaign\" target='_blank'>Campaign site</a>" })
                Assert.Contains(str_Part, str_ReadOnly);
            Assert.Contains("<span class=\"Text\">Spring, Launch</span>", str_ReadOnly);
            Assert.Contains("<span class=\"Text\">Ann Lee</span>", str_ReadOnly);
            // A read-only form renders no text inputs and no validation script.
            Assert.DoesNotContain("type=\"text\"", str_ReadOnly);
            Assert.DoesNotContain("function ValidateForm_DemoForm", str_ReadOnly);

            // A FieldList whose DisplayMode is neither EDIT nor READONLY shows the values as text.
            Assert.Contains("<span class=\"Text\">Spring launch</span>", m_Host.Get("FormExample.aspx?mode=VIEW"));
        }

        [Fact]
        public void FieldHiddenByItsSectionKeepsItsOwnInputValue()
        {
            // The Web channel section is hidden while Channel is Print; its field LandingPage follows visible fields with values.
            string str_File = Regex.Match(m_Host.Get("FormExample.aspx"), "CondSectionInfoXMLPath=[^&']*/([^/&']+)").Groups[1].Value;
            string str_Info = File.ReadAllText(Welbeza.ALCommon.GetDownloadFilePath("DemoTenant", "1") + str_File);
            Assert.Matches(@"<FieldName>LandingPage</FieldName>\s*<FieldValue>/spring</FieldValue>\s*<FieldMode>HIDDEN</FieldMode>", str_Info);
        }

        [Fact]
        public void PostedValuesAreFoldedBackIntoInputXML()
        {
            // CB_DemoForm_Regions$1 checks the second item, South, while North ends up unselected.
            // Price 99.5 is stored as 99.50. Date 04/20/2027 becomes Day 20, Month 04, Year 2027
            // and "20 April 2027". The budget "EUR" plus "7,000.25" becomes "EUR$AL$7000.25", with
            // the thousands separator dropped.
            string str_Xml = InputXML(Save(new Dictionary<string, string> {
                { Section1 + "EB_DemoForm_Title", "Summer launch" }, { Section1 + "EB_DemoForm_Price", "99.5" },
                { Section1 + "DDL_DemoForm_Priority", "L" }, { Section1 + "CB_DemoForm_Regions$1", "S" },
                { Section1 + "JCAL_DemoForm_StartDate", "04/20/2027" }, { Section1 + "CURDDL_DemoForm_Budget", "EUR" },
                { Section1 + "CUREB_DemoForm_Budget", "7,000.25" }, { Section1 + "USB_DemoForm_Owner", "Bob Roe" } }));
            foreach (string str_Part in new[] { "<Field Name=\"Title\" IsValueChanged=\"TRUE\"><Value>Summer launch</Value>", "<Field Name=\"Price\"><Value>99.50</Value>",
                "<Item Selected=\"Yes\"><DisplayValue>Low</DisplayValue><Value>L</Value></Item>", "<Item Selected=\"Yes\"><DisplayValue>South</DisplayValue>",
                "<Item Selected=\"No\"><DisplayValue>North</DisplayValue>", "<Field Name=\"StartDate\" Day=\"20\" Month=\"04\" Year=\"2027\"><Value>20 April 2027</Value>",
                "<Value>EUR$AL$7000.25</Value>", "<DisplayValue>Bob Roe</DisplayValue>", "<Field Name=\"Code\" FieldVisible=\"FALSE\"><Value>C-42</Value>" })
                Assert.Contains(str_Part, str_Xml);
        }

        [Fact]
        public void RichTextMarkupIsPostedBack()
        {
            // The markup is kept as text, so it shows entity-encoded inside Value.
            Assert.Contains("<Field Name=\"Notes\"><Value>&lt;p&gt;Agenda&lt;/p&gt;</Value>", InputXML(Save(new Dictionary<string, string> { { Section1 + "RTE_DemoForm_Notes", "<p>Agenda</p>" } })));
        }

        [Fact]
        public void MultiSelectListControlAndTimeArePostedBack()
        {
            string str_Page = m_Host.Get("FormExample.aspx");
            // The hidden field holds the selected tags as ID:Text pairs joined by $AL$.
            Assert.Contains("id=\"DemoForm_Form_MS_Hidden_DemoForm_Tags\" value=\"1:Spring$AL$2:Launch\"", str_Page);
            // Two values added, as the selection page writes them.
            File.WriteAllText(Welbeza.ALCommon.GetDownloadFilePath("DemoTenant", "1") + "DemoForm_DemoForm_Tags_SelectedValues.xml",
                "<ValueList><Value Data=\"3\" ID=\"3\" Text=\"Summer\"/><Value Data=\"4\" ID=\"4\" Text=\"Web\"/></ValueList>");
            // DELETE:0 on the Contacts list removes its first row, which is contact 31, Bea Cole.
            // The same postback also carries the new meeting time.
            str_Page = m_Host.PostBack("FormExample.aspx", str_Page, new Dictionary<string, string> {
                { "__EVENTTARGET", "DemoForm$DemoForm_Section_2$DemoForm_LCMP_DemoForm_Contacts" }, { "__EVENTARGUMENT", "DELETE:0" },
                { Section1 + "DDL_DemoForm_Priority", "H" }, { Section1 + "TP_DemoForm_MeetingTime", "15:30:00" } });
            Assert.Contains("Contacts: <span id=\"lblList\">&lt;CONTACT Operation=&quot;DELETE&quot;&gt;&lt;CONTACTID&gt;31&lt;/CONTACTID&gt;&lt;NAME&gt;Bea Cole&lt;/NAME&gt;&lt;/CONTACT&gt; deleted: 31</span>", str_Page);
            string str_Xml = InputXML(str_Page);
            Assert.Contains("<Field Name=\"MeetingTime\"><DisplayValue>", str_Xml);
            Assert.Contains("<Value>15:30:00</Value>", str_Xml);
            Assert.DoesNotContain("09:30:00", str_Xml);
            // SelectedValueListXML and Source hold file paths; the test reads those files to check
            // the added tags and the deleted contact.
            Assert.Contains("Text=\"Summer\"/><Value Data=\"4\"", File.ReadAllText(Regex.Match(str_Xml, "Name=\"Tags\" SelectedValueListXML=\"([^\"]*)\"").Groups[1].Value));
            Assert.Contains("<CONTACT Operation=\"DELETE\"><CONTACTID>31</CONTACTID>", File.ReadAllText(Regex.Match(str_Xml, "Name=\"Contacts\" Source=\"([^\"]*)\"").Groups[1].Value));
        }

        [Fact]
        public void ChoosingTheConditionValueShowsTheConditionalSection()
        {
            string str_Page = m_Host.Get("FormExample.aspx");
            // The Channel radio button posts back through the hidden cond-aware button inside a
            // setTimeout.
            Assert.Contains("_RB_DemoForm_Channel\" class=\"Text\" onclick=\"javascript:setTimeout(function(){__doPostBack(&#39;DemoForm$DemoForm_HiddenCondAwareButton&#39;", str_Page);
            // Posting WEB through that button re-renders the form with the Web channel section and
            // its LandingPage value.
            str_Page = m_Host.PostBack("FormExample.aspx", str_Page, new Dictionary<string, string> {
                { "__EVENTTARGET", "DemoForm$DemoForm_HiddenCondAwareButton" }, { Section1 + "RB_DemoForm_Channel", "WEB" } });
            Assert.Contains("<span class=\"SectionHeadingTitle\">Web channel</span>", str_Page);
            Assert.Contains("value=\"/spring\"", str_Page);
        }

        [Fact]
        public void FilterTabSwitchKeepsTheValuesOfEachFilter()
        {
            const string str_Path = "FormExample.aspx?input=DemoForm_Filters";
            // Switching to tab 1 (FR) while posting an English title shows the French value.
            // Switching back with a French title then shows the English title that was kept, and
            // InputXML holds one Title field per filter value.
            string str_Page = m_Host.PostBack(str_Path, m_Host.Get(str_Path), new Dictionary<string, string> {
                { "__EVENTTARGET", "DemoForm$FilterTab_1" }, { Section1 + "EB_DemoForm_Title", "Spring EN2" } });
            Assert.Contains("value=\"Lancement de printemps\"", str_Page);
            str_Page = m_Host.PostBack(str_Path, str_Page, new Dictionary<string, string> {
                { "__EVENTTARGET", "DemoForm$FilterTab_0" }, { Section1 + "EB_DemoForm_Title", "Lancement 2" } });
            Assert.Contains("value=\"Spring EN2\"", str_Page);
            Assert.Contains("Visited filters: <span id=\"lblFilters\">EN;FR;</span>", str_Page);
            string str_Xml = InputXML(str_Page);
            Assert.Contains("<Filter Value=\"EN\" DisplayText=\"English\" PrimaryKey=\"11\" Selected=\"YES\" Visited=\"YES\" />", str_Xml);
            Assert.Contains("<Field Name=\"Title\" FilterValue=\"EN\"><Value>Spring EN2</Value></Field><Field Name=\"Title\" FilterValue=\"FR\"><Value>Lancement 2</Value></Field>", str_Xml);
        }

        [Fact]
        public void ValidationScriptChecksTheConfiguredRules()
        {
            string str_Page = m_Host.Get("FormExample.aspx");
            // The lazy match runs from ValidateForm_DemoForm to the first "}}" after
            // HandleSubmit_DemoForm, so it relies on that function ending with "}}".
            string str_Script = Regex.Match(str_Page, "function ValidateForm_DemoForm\\(\\).*?function HandleSubmit_DemoForm.*?\\}\\}", RegexOptions.Singleline).Value;
            Assert.Contains("javascript:HandleSubmit_DemoForm(&#39;DemoForm$DemoForm_ActionBar$Save&#39;)", str_Page);
            string str_Id = "DemoForm_DemoForm_Section_1_DemoForm_";
            // A baseline that passes every rule, with IsButtonSubmitClick set to NO.
            Dictionary<string, string> dctValid = new Dictionary<string, string> {
                { "IsButtonSubmitClick_DemoForm", "NO" }, { "ShowAlert_DemoForm", "YES" }, { str_Id + "EB_DemoForm_Title", "T" },
                { str_Id + "DDL_DemoForm_Priority", "H" }, { str_Id + "EB_DemoForm_Email", "a@b.org" }, { str_Id + "EB_DemoForm_Quantity", "100" },
                { "DemoForm_Form_MS_Hidden_DemoForm_Tags", "1:Spring" } };
            Assert.Equal("true []", RunScript(str_Script, dctValid, "ValidateForm_DemoForm(), JSON.stringify(Alerts)"));
            // Each case breaks one rule: a blank title, no priority, an email without a domain
            // dot, quantity 101, a non-numeric quantity, or a 201-character description. The
            // expected output is false, a single alert key, IsButtonSubmitClick changed to YES,
            // and only the broken field marked ValidationError.
            foreach (string[] arrCase in new[] { new[] { "EB_DemoForm_Title", "  " }, new[] { "DDL_DemoForm_Priority", "" },
                new[] { "EB_DemoForm_Email", "a@b" }, new[] { "EB_DemoForm_Quantity", "101" }, new[] { "EB_DemoForm_Quantity", "1x" }, new[] { "TA_DemoForm_Description", new string('x', 201) } })
            {
                Dictionary<string, string> dctCase = new Dictionary<string, string>(dctValid);
                dctCase[str_Id + arrCase[0]] = arrCase[1];
                // Object.keys follows the order in which the elements were written, so the filter
                // lists the marked ids in that order.
                Assert.Equal("false [\"Alert_Frm_ValidationMsg\"] YES " + str_Id + arrCase[0], RunScript(str_Script, dctCase, "ValidateForm_DemoForm(), JSON.stringify(Alerts), " +
                    "Elements['IsButtonSubmitClick_DemoForm'].value, Object.keys(Elements).filter(function(k){return Elements[k].className.indexOf('ValidationError')>=0;}).join(',')"));
            }
            // An empty mandatory check box list (found by its server id) and MULTISELECT fail, and the first gets the focus.
            Dictionary<string, string> dctEmpty = new Dictionary<string, string>(dctValid) { { str_Id + "CB_DemoForm_Regions", "" } };
            dctEmpty["DemoForm_Form_MS_Hidden_DemoForm_Tags"] = "";
            Assert.Equal("false [\"Alert_Frm_ValidationMsg\"] DemoForm_Form_MS_Hidden_DemoForm_Tags," + str_Id + "CB_DemoForm_Regions", RunScript(str_Script, dctEmpty,
                "ValidateForm_DemoForm(), JSON.stringify(Alerts), Object.keys(Elements).filter(function(k){return Elements[k].className.indexOf('ValidationError')>=0;}).join(',')"));
        }

        [Fact]
        public void CalendarDependencyMovesTheDependantDate()
        {
            string str_Page = m_Host.Get("FormExample.aspx");
            string str_Cal = "DemoForm_DemoForm_Section_1_DemoForm_JCAL_DemoForm_";
            // The calendar's hidden inputs are copied from the rendered page so the script sees
            // the same dependency data the browser would.
            Dictionary<string, string> dctValues = new Dictionary<string, string> { { str_Cal + "StartDate_TxtDate", "03/15/2027" }, { str_Cal + "EndDate_TxtDate", "" } };
            foreach (string str_Hidden in new[] { "StartDate_HiddenValue", "EndDate_DependsOnFields", "EndDate_Formula" })
                dctValues[str_Cal + str_Hidden] = Regex.Match(str_Page, "<input type='hidden' id='" + str_Cal + str_Hidden + "' value='([^']*)'/>").Groups[1].Value;
            // The ADD rule with 14 ties EndDate to StartDate: 03/15/2027 gives 03/29/2027.
            Assert.Equal(str_Cal + "StartDate_TxtDate$AL$ADD$AL$14$AL$0$AL$0$AL$StartDate", dctValues[str_Cal + "EndDate_DependsOnFields"]);
            // No page script is needed, because UpdateDependantCalendars comes from
            // CustomControls_Common.js.
            Assert.Equal("03/29/2027", RunScript("", dctValues, "(UpdateDependantCalendars('" + str_Cal + "StartDate'), Elements['" + str_Cal + "EndDate_TxtDate'].value)"));
        }

        [Fact]
        public void ActionBarAndFieldButtonsRaiseTheirEvents()
        {
            Assert.Contains("<span id=\"lblEvent\">Action: Save</span>", Save(new Dictionary<string, string>()));
            string str_Page = m_Host.Get("FormExample.aspx");
            Assert.Contains("<div id=\"DemoForm_Form_SpecialType_Div_DemoForm_Approver\" class=\"Text\">Carl Diaz</div>", str_Page);
            // The special-type button posts its argument, PICKAPPROVER, which the page reports as
            // the event.
            Assert.Contains("<span id=\"lblEvent\">Special type: PICKAPPROVER</span>", m_Host.PostBack("FormExample.aspx", str_Page, new Dictionary<string, string> {
                { "__EVENTTARGET", "DemoForm$DemoForm_Section_2$DemoForm_Form_SpecialType_Button_DemoForm_Approver" }, { "__EVENTARGUMENT", "PICKAPPROVER" },
                { Section1 + "DDL_DemoForm_Priority", "H" } }));
        }

        [Fact]
        public void WebServiceButtonFillsTheFormOrShowsTheServiceMessage()
        {
            string str_Page = m_Host.Get("FormExample.aspx");
            Dictionary<string, string> dctClick = new Dictionary<string, string> {
                { "__EVENTTARGET", "DemoForm$DemoForm_Section_2$ActionBtn_DemoForm_Lookup" }, { "__EVENTARGUMENT", "1" },
                { Section1 + "DDL_DemoForm_Priority", "H" }, { Section1 + "EB_DemoForm_Title", "Autumn sale" } };
            // A title of "Autumn sale" makes the service fill Lookup with "REF-Autumn-sale" and
            // report success.
            string str_Answer = m_Host.PostBack("FormExample.aspx", str_Page, dctClick);
            Assert.Contains("<Field Name=\"Lookup\"><Value>REF-Autumn-sale</Value>", InputXML(str_Answer));
            Assert.Contains("ShowAlert('Alert_FRM_WebServiceInvokedSuccessfully')", str_Answer);

            // An empty title makes the service's message appear as a script error and leaves
            // Lookup empty.
            dctClick[Section1 + "EB_DemoForm_Title"] = "";
            str_Answer = m_Host.PostBack("FormExample.aspx", str_Page, dctClick);
            Assert.Contains("FRM_ShowWSJavascriptError('A title is needed for the look-up.')", str_Answer);
            Assert.Contains("<Field Name=\"Lookup\"><Value></Value>", InputXML(str_Answer));
        }
    }
}

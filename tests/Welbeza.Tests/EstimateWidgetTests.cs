/*
 * Checks the EstimateWidget example page through one shared running web host, plus the widget's
 * property guards in-process. Page tests fetch a screen with Get, find its submit button with
 * Button, and post the page back through PostBack so the server receives a browser-like form. The
 * property test builds the widget directly and needs no host.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Welbeza.Widgets.RalleTra;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>008 EstimateWidget on web/EstimateExample.aspx, served by the web host.</summary>
    [Collection("web")]
    public class EstimateWidgetTests
    {
        /// <summary>
        /// The host is the "web" collection fixture, so every test in that collection talks to one
        /// process, and state left on it, such as Cookie, carries over between tests.
        /// </summary>
        private readonly WebHost m_Host;
        public EstimateWidgetTests(WebHost objHost) { m_Host = objHost; }

        private static string Button(string str_Page)
        {
            // Takes the first submit input whose type attribute comes directly before its name, in
            // double quotes. When nothing matches, Groups[1].Value is the empty string, so the
            // post carries an empty field name.
            return Regex.Match(str_Page, "type=\"submit\" name=\"([^\"]*)\"").Groups[1].Value;
        }

        [Fact]
        public void EachScreenNameLoadsItsViewWithTheWidgetSettings()
        {
            // The screen values mix cases (listview, EDITVIEW, JOBLISTVIEW), so the page must pick
            // a view regardless of case. The filter list appears HTML-encoded in the output.
            Assert.Contains("View=EstimateList; AccessMode=WRITE; UserAccessMode=WRITE; Delete=True; Copy=True; PageURL=EstimateExample.aspx; Filter=&lt;FILTERLIST/&gt;",
                m_Host.Get("EstimateExample.aspx?screen=listview"));
            Assert.Contains("View=EstimateDetails; EstimateID=42; AccessMode=WRITE; EstimateMode=AMT; LoginEstimateMode=OTHER; FormMode=READONLY",
                m_Host.Get("EstimateExample.aspx?screen=EDITVIEW&estimate=42"));
            Assert.Contains("View=EstimateApprovalsJobList;", m_Host.Get("EstimateExample.aspx?screen=JOBLISTVIEW"));
            // An unknown screen loads no view, but the widget's container div is still rendered.
            string str_None = m_Host.Get("EstimateExample.aspx?screen=OTHER");
            Assert.DoesNotContain("View=", str_None);
            Assert.Contains("<div id='Div_Estimate'>", str_None);
        }

        [Fact]
        public void ViewEventIsReRaisedByTheWidgetAndTheViewRefreshes()
        {
            // Each pair is a screen name and the event expected after pressing that view's only
            // submit button.
            foreach (string[] arrCase in new[] { new[] { "listview", "ESTIMATELIST_SELECT" }, new[] { "EditView", "ESTIMATE_SAVE" }, new[] { "JOBLISTVIEW", "ESTIMATEJOB_APPROVE" } })
            {
                string str_Path = "EstimateExample.aspx?screen=" + arrCase[0];
                string str_Page = m_Host.Get(str_Path);
                // The button's name is the field that tells the server which control was pressed;
                // its value "x" is arbitrary.
                string str_After = m_Host.PostBack(str_Path, str_Page, new Dictionary<string, string> { { Button(str_Page), "x" } });
                Assert.Contains("Event " + arrCase[1] + " from EstimateWidget", str_After);
                Assert.Contains("Refreshed=1", str_After);
                // Each view raises its event once, refreshes once and registers no script files.
                Assert.Contains("JS files: 0", str_After);
            }
            // The estimate id in the query string sets the page title: estimate=7 gives "Estimate
            // 7".
            Assert.Contains("<h1><span id=\"lblTitle\">Estimate 7</span></h1>", m_Host.Get("EstimateExample.aspx?screen=EDITVIEW&estimate=7"));
            Assert.Contains("Form control: Estimate_SP_EstimateWidget_pnlForm", m_Host.Get("EstimateExample.aspx?screen=EDITVIEW"));
        }

        [Fact]
        public void PropertySettersRefuseValuesOutsideTheirRange()
        {
            EstimateWidget objWidget = new EstimateWidget();
            // NOACCESS is refused for both access-mode properties, and enum casts beyond their
            // defined members are refused for the other three properties.
            Assert.Throws<ArgumentOutOfRangeException>(() => objWidget.AccessMode = EstimateWidget.AccessModeType.NOACCESS);
            Assert.Throws<ArgumentOutOfRangeException>(() => objWidget.EstimateUserAccessMode = EstimateWidget.AccessModeType.NOACCESS);
            Assert.Throws<ArgumentOutOfRangeException>(() => objWidget.EstimateMode = (EstimateWidget.EstimateModeType)3);
            Assert.Throws<ArgumentOutOfRangeException>(() => objWidget.LoginEstimateMode = (EstimateWidget.LoginEstimateModeType)4);
            Assert.Throws<ArgumentOutOfRangeException>(() => objWidget.FormMode = (EstimateWidget.FormModeType)9);
            // Values inside the range are stored and read back unchanged.
            objWidget.AccessMode = EstimateWidget.AccessModeType.READ;
            Assert.Equal(EstimateWidget.AccessModeType.READ, objWidget.AccessMode);
            objWidget.LoginEstimateMode = EstimateWidget.LoginEstimateModeType.REVIEWER;
            Assert.Equal(EstimateWidget.LoginEstimateModeType.REVIEWER, objWidget.LoginEstimateMode);
        }
    }
}

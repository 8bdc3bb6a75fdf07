/*
 * Configures an existing tab control and its child panels from an XML description. Callers first
 * set TabName, optionally ScreenName, and either WidgetName (file mode) or ConfigXMLType =
 * InnerXML plus TabConfigurationXML (text mode), then call InitializeTab. InitializeTab loads the
 * XML, finds the TAB element whose Name matches TabName, and copies its attributes onto the tab
 * control. It then chooses the selected panel and applies each PANEL element's attributes to the
 * panel control with the matching ID. The properties only wrap fields, so these values must be set
 * before InitializeTab runs.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.XPath;

using Welbeza;
using Welbeza.CustomControls;
using System.Web.UI;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// Holds the inputs for one tab setup. SolutionName and TenantName, used by InitializeTab, are
    /// not declared here and are inherited from the base class, which receives them through the
    /// constructor.
    /// </summary>
    public class TabFacade : BaseFacade
    {
        /// <summary>
        /// XMLPath is 0, the default of an unset field, so the file route is used unless InnerXML
        /// is chosen explicitly.
        /// </summary>
        public enum XMLType
        {
            XMLPath = 0,
            InnerXML
        }

        private string str_TabName;
        private string str_ScreenName;
        private string str_WidgetName;
        /// <summary>
        /// Holds either raw XML text or a resolved file path, depending on ConfigXMLType, and is
        /// overwritten on every InitializeTab call.
        /// </summary>
        private string TabConfigXML;

        private XMLType m_ConfigXMLType;
        /// <summary>
        /// Read only when ConfigXMLType is InnerXML; in file mode it is ignored.
        /// </summary>
        private string m_TabConfigurationXML;

        /// <summary>
        /// Constructor of TabFacade objects
        /// </summary>
        /// <param name="SessionID"></param>
        /// <param name="UserID"></param>
        /// <param name="TenantName"></param>
        /// <param name="CurrentLanguage"></param>
        /// <remarks></remarks>
        public TabFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {

        }

        /// <summary>
        /// The Tab name
        /// </summary>
        public string TabName
        {
            get { return str_TabName; }
            set { str_TabName = value; }
        }
        /// <summary>
        /// What 'Screen' (i.e. Tab configuration) we want to select
        /// </summary>
        public string ScreenName
        {
            get { return str_ScreenName; }
            // When null or empty, InitializeTab skips the SCREEN lookup and goes straight to the
            // default tab.
            set { str_ScreenName = value; }
        }
        /// <summary>
        /// Widget name used to locate the tab configuration file.
        /// </summary>
        public string WidgetName
        {
            get { return str_WidgetName; }
            // Used only in XMLPath mode, to resolve the configuration file location.
            set { str_WidgetName = value; }
        }
        
        /// <summary>
        /// If the configuration XML data is fetched from a xml file or as an inner xml
        /// </summary>
        /// <remarks></remarks>
        public XMLType ConfigXMLType
        {
            get { return m_ConfigXMLType; }
            set { m_ConfigXMLType = value; }
        }
        
        /// <summary>
        /// If the member ConfigXMLType is set to InnerXML then this the configuration XML file for the tabs.
        /// </summary>
        /// <remarks></remarks>
        public string TabConfigurationXML
        {
            get { return m_TabConfigurationXML; }
            set { m_TabConfigurationXML = value; }
        }

        /// <summary>
        /// The main method that does all of the work for initializing the Tabs.
        /// </summary>
        /// <param name="TabCtrl"></param>
        /// <remarks></remarks>
        public void InitializeTab(ref ALTab TabCtrl)
        {
            // The control is passed by ref, but only its properties and child panels are changed;
            // the reference itself is never reassigned.
            XPathDocument doc;
            XPathNavigator nav;
            XPathNavigator TabNav;

            XPathNodeIterator TabGroupIterator;

            ALPanel p;

            string tmpText;
            XPathNavigator SelectedNav;

            try
            {
                if ((ConfigXMLType == XMLType.InnerXML))
                {
                    TabConfigXML = m_TabConfigurationXML;
                }
                else
                {
                    // The path is resolved from SolutionName, WidgetName and the fixed key
                    // "TabConfiguration"; if this yields null or empty, the method returns without
                    // touching the control.
                    TabConfigXML = GetConfigurationXMLPath(SolutionName, WidgetName, "TabConfiguration");
                }
                
                if (!string.IsNullOrEmpty(TabConfigXML))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // DTDs are parsed, but with no resolver any external DTD or entity reference
                    // is not fetched.
                    settings.DtdProcessing = DtdProcessing.Parse;
                    settings.XmlResolver = null;

                    // The same flag decides how TabConfigXML is interpreted: as XML text wrapped
                    // in a StringReader, or as a path or URI handed to XmlReader.Create.
                    if ((ConfigXMLType == XMLType.InnerXML))
                    {
                        using (XmlReader reader = XmlReader.Create(new StringReader(TabConfigXML), settings))
                        {
                            // XPathDocument reads the whole document into memory, so the reader
                            // can be disposed as soon as the using block ends.
                            doc = new XPathDocument(reader);
                        }
                    }
                    else
                    {
                        using (XmlReader reader = XmlReader.Create(TabConfigXML, settings))
                        {
                            doc = new XPathDocument(reader);
                        }
                    }
                    
                    nav = doc.CreateNavigator();
                    // Only the first TAB under a TABCONFIGURATION element with a matching Name is
                    // used; if none matches, the control is left as it was and no error is raised.
                    TabNav = nav.SelectSingleNode("//TABCONFIGURATION/TAB[@Name='" + TabName + "']");
                    if ((TabNav != null))
                    {
                        #region Tabs specific settings

                        // The border is shown unless the attribute equals "false" in any letter
                        // case; GetAttribute returns an empty string for a missing attribute, so
                        // no attribute means true.
                        if ((TabNav.GetAttribute("ShowbodyBorder", "").ToUpper().Equals("FALSE")))
                        {
                            TabCtrl.ShowbodyBorder = false;
                        }
                        else
                        {
                            TabCtrl.ShowbodyBorder = true;
                        }

                        // Matching ignores case and also accepts the spelling "PLANTEXT"; a
                        // missing or unknown Layout falls back to RoundedCorners.
                        switch (TabNav.GetAttribute("Layout", "").ToUpper())
                        {
                            case "PLANTEXT":
                            case "PLAINTEXT":
                                TabCtrl.Layout = ALTab.TabLayout.PlainText;
                                break;
                            case "ROUNDEDCORNERS":
                                TabCtrl.Layout = ALTab.TabLayout.RoundedCorners;
                                break;
                            case "STRIP":
                                TabCtrl.Layout = ALTab.TabLayout.Strip;
                                break;
                            default:
                                TabCtrl.Layout = ALTab.TabLayout.RoundedCorners;
                                break;
                        }
                        
                        // Unlike Layout there is no default branch, so a missing or unknown Size
                        // keeps the control's current size.
                        switch (TabNav.GetAttribute("Size", "").ToUpper())
                        {
                            case "BIG":
                                TabCtrl.Size = ALTab.TabSize.Big;
                                break;
                            case "MEDIUM":
                                TabCtrl.Size = ALTab.TabSize.Medium;
                                break;
                            case "SMALL":
                                TabCtrl.Size = ALTab.TabSize.Small;
                                break;
                        }

                        // For each string attribute below, an absent or empty value keeps whatever
                        // the control already has, so the XML only overrides what it names.
                        tmpText = TabNav.GetAttribute("TabAlignment", "");
                        if (!string.IsNullOrEmpty(tmpText))
                        {
                            TabCtrl.TabAlignment = tmpText;
                        }
                        tmpText = TabNav.GetAttribute("CssTabDivider", "");
                        if (!string.IsNullOrEmpty(tmpText))
                        {
                            TabCtrl.CssTabDivider = tmpText;
                        }
                        tmpText = TabNav.GetAttribute("CssTabBoxBorder", "");
                        if (!string.IsNullOrEmpty(tmpText))
                        {
                            TabCtrl.CssTabBoxBorder = tmpText;
                        }
                        tmpText = TabNav.GetAttribute("CssTabBK", "");
                        if (!string.IsNullOrEmpty(tmpText))
                        {
                            TabCtrl.CssTabBK = tmpText;
                        }
                        tmpText = TabNav.GetAttribute("CssTabDarkBk", "");
                        if (!string.IsNullOrEmpty(tmpText))
                        {
                            TabCtrl.CssTabDarkBk = tmpText;
                        }
                        tmpText = TabNav.GetAttribute("CssTabDarkLeft", "");
                        if (!string.IsNullOrEmpty(tmpText))
                        {
                            TabCtrl.CssTabDarkLeft = tmpText;
                        }
                        tmpText = TabNav.GetAttribute("CssTabDarkRight", "");
                        if (!string.IsNullOrEmpty(tmpText))
                        {
                            TabCtrl.CssTabDarkRight = tmpText;
                        }
                        tmpText = TabNav.GetAttribute("CssTabDarkText", "");
                        if (!string.IsNullOrEmpty(tmpText))
                        {
                            TabCtrl.CssTabDarkText = tmpText;
                        }
                        tmpText = TabNav.GetAttribute("CssTabLightBk", "");
                        if (!string.IsNullOrEmpty(tmpText))
                        {
                            TabCtrl.CssTabLightBk = tmpText;
                        }
                        tmpText = TabNav.GetAttribute("CssTabLightLeft", "");
                        if (!string.IsNullOrEmpty(tmpText))
                        {
                            TabCtrl.CssTabLightLeft = tmpText;
                        }
                        tmpText = TabNav.GetAttribute("CssTabLightRight", "");
                        if (!string.IsNullOrEmpty(tmpText))
                        {
                            TabCtrl.CssTabLightRight = tmpText;
                        }
                        
                        #endregion

                        //find out which is going to be the selected Tab
                        if (!string.IsNullOrEmpty(ScreenName))
                        {
                            // Selection order is a SELECTED/SCREEN whose Name equals ScreenName,
                            // then SELECTED/DEFAULTTAB; e.g. ScreenName "Orders" with no SCREEN
                            // named "Orders" falls back to DEFAULTTAB.
                            SelectedNav = TabNav.SelectSingleNode("SELECTED/SCREEN[@Name='" + ScreenName + "']");
                            if ((SelectedNav == null))
                            {
                                SelectedNav = TabNav.SelectSingleNode("SELECTED/DEFAULTTAB");
                            }
                        }
                        else
                        {
                            SelectedNav = TabNav.SelectSingleNode("SELECTED/DEFAULTTAB");
                        }
                        //if Selected Tab is found, set it
                        if ((SelectedNav != null))
                        {
                            // If neither node exists, SelectedTabName is not touched; if the node
                            // lacks PANELNAME, it is set to an empty string.
                            TabCtrl.SelectedTabName = SelectedNav.GetAttribute("PANELNAME", "");
                        }

                        //Setup Tabs using PANEL elements

                        #region Setup PANELs within a Tab
                        
                        TabGroupIterator = TabNav.Select("PANEL");
                        // PANEL children of this TAB are visited in document order, so for a
                        // PANELID listed twice the later element's settings win.
                        while (TabGroupIterator.MoveNext())
                        {
                            // PANELID must name a control that FindControl returns from the tab
                            // and that is an ALPanel; if none is found, p is null and the next
                            // assignment raises an exception that ends the method through the
                            // outer catch.
                            p = (ALPanel)TabCtrl.FindControl(TabGroupIterator.Current.GetAttribute("PANELID", ""));
                            
                            // AutoPostback and AllowBrowserCahing follow the same rule as
                            // ShowbodyBorder: true unless the attribute is "false", ignoring case.
                            if ((TabGroupIterator.Current.GetAttribute("AutoPostback", "").ToUpper().Equals("FALSE")))
                            {
                                p.AutoPostback = false;
                            }
                            else
                            {
                                p.AutoPostback = true;
                            }
                            if ((TabGroupIterator.Current.GetAttribute("AllowBrowserCahing", "").ToUpper().Equals("FALSE")))
                            {
                                p.AllowBrowserCahing = false;
                            }
                            else
                            {
                                p.AllowBrowserCahing = true;
                            }
                            tmpText = TabGroupIterator.Current.GetAttribute("NavigateUrl", "");
                            if (!string.IsNullOrEmpty(tmpText))
                            {
                                p.NavigateUrl = tmpText;
                            }
                            tmpText = TabGroupIterator.Current.GetAttribute("Visible", "");
                            // Visible is only ever set to false here, never to true, so a panel
                            // already hidden by other code stays hidden.
                            if ((!string.IsNullOrEmpty(tmpText) && tmpText.ToUpper().Equals("FALSE")))
                            {
                                p.Visible = false;
                            }
                            tmpText = TabGroupIterator.Current.GetAttribute("CssTexton", "");
                            if (!string.IsNullOrEmpty(tmpText))
                            {
                                p.CssTexton = tmpText;
                            }
                            tmpText = TabGroupIterator.Current.GetAttribute("CssTextoff", "");
                            if (!string.IsNullOrEmpty(tmpText))
                            {
                                p.CssTextoff = tmpText;
                            }
                            tmpText = TabGroupIterator.Current.GetAttribute("TabonImage", "");
                            if (!string.IsNullOrEmpty(tmpText))
                            {
                                p.TabonImage = tmpText;
                            }

                            tmpText = TabGroupIterator.Current.GetAttribute("TaboffImage", "");
                            if (!string.IsNullOrEmpty(tmpText))
                            {
                                p.TaboffImage = tmpText;
                            }

                            // TabOrder must parse as a short: "3" gives 3, while "abc" or "40000"
                            // throws inside the inner try and is ignored, keeping the panel's
                            // current Order.
                            tmpText = TabGroupIterator.Current.GetAttribute("TabOrder", "");
                            if (!string.IsNullOrEmpty(tmpText))
                            {
                                try
                                {
                                    p.Order = short.Parse(tmpText);
                                }
                                catch (Exception)
                                {
                                }
                            }
                            
                            #region Display Text -(Widget And Localisation)
                            
                            // Unlike the optional attributes above, DisplayText is always
                            // assigned. The lookup receives the current PANEL node, so each
                            // panel's text comes from its own element.
                            p.DisplayText = Localization.GetString("ALResource", TenantName, "DisplayTextID", null, "DISPLAYTEXT", TabGroupIterator.Current);
                            
                            #endregion
                        }
                        
                        #endregion
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure, including malformed XML or a missing panel, reaches the caller.
                // Settings already applied to the tab and to earlier panels stay in place and are
                // not rolled back.
                throw ex;
            }
        }

    }
}

namespace Welbeza
{
    /// <summary>Strings and culture formats from the tenant's resources in the installation folder.</summary>
    public class Localization
    {
        #region Resource strings
        // Loaded resource files by path (resx-format XML: root/data[@name]/value).
        private static readonly System.Collections.Generic.Dictionary<string, System.Xml.XmlDocument> m_ResourceFiles = new System.Collections.Generic.Dictionary<string, System.Xml.XmlDocument>();

        /// <summary>
        /// A string of a tenant's resource in a language: the installation folder's
        /// &lt;Tenant&gt;\Resources\&lt;ResourceName&gt;.&lt;Language&gt;.resx, else the neutral
        /// &lt;ResourceName&gt;.resx; the key itself when neither holds it.
        /// </summary>
        public static string GetStringByPath(string ResourceName, string TenantName, string Language, string ResourceKey)
        {
            string str_ResourceFolder = ALCommon.GetInstallationDir() + TenantName + @"\Resources\";
            string str_Value = null;
            if (!string.IsNullOrEmpty(Language))
            {
                str_Value = GetResourceValue(str_ResourceFolder + ResourceName + "." + Language + ".resx", ResourceKey);
            }
            if (str_Value == null)
            {
                str_Value = GetResourceValue(str_ResourceFolder + ResourceName + ".resx", ResourceKey);
            }
            return str_Value ?? ResourceKey;
        }

        private static string GetResourceValue(string ResourceFilePath, string ResourceKey)
        {
            System.Xml.XmlDocument XmlDoc_Resource = null;
            lock (m_ResourceFiles)
            {
                if (!m_ResourceFiles.TryGetValue(ResourceFilePath, out XmlDoc_Resource))
                {
                    if (System.IO.File.Exists(ResourceFilePath))
                    {
                        XmlDoc_Resource = new System.Xml.XmlDocument();
                        XmlDoc_Resource.Load(ResourceFilePath);
                    }
                    m_ResourceFiles[ResourceFilePath] = XmlDoc_Resource;
                }
            }
            if (XmlDoc_Resource == null || ResourceKey == null || ResourceKey.IndexOf('\'') >= 0)
            {
                return null;
            }
            System.Xml.XmlNode XmlNode_Value = XmlDoc_Resource.SelectSingleNode("root/data[@name='" + ResourceKey + "']/value");
            return XmlNode_Value == null ? null : XmlNode_Value.InnerText;
        }
        #endregion

        #region Tenant strings and formats
        private readonly string m_TenantName;

        /// <summary>The localization of a tenant: its formats (ALCommon.GetFormatXMLPath) and resources.</summary>
        public Localization(string TenantName)
        {
            m_TenantName = TenantName;
        }

        /// <summary>A resource string in the current UI culture's language; the key itself when no resource holds it.</summary>
        public static string GetString(string ResourceName, string TenantName, string ResourceKey)
        {
            return GetStringByPath(ResourceName, TenantName, System.Threading.Thread.CurrentThread.CurrentUICulture.Name, ResourceKey);
        }

        /// <summary>A resource string in the current UI culture's language; DefaultValue when no resource holds it.</summary>
        public static string GetString(string ResourceName, string TenantName, string ResourceKey, string DefaultValue)
        {
            string str_Value = GetString(ResourceName, TenantName, ResourceKey);
            return (str_Value == ResourceKey && DefaultValue != null) ? DefaultValue : str_Value;
        }

        /// <summary>The tenant's month-year pattern (MONTHYEARFORMAT, e.g. "{MONTH} {YEAR}").</summary>
        public string MonthYearFormat
        {
            get { return ALCommon.GetFormatValue(ALCommon.GetFormatXMLPath(m_TenantName), "MONTHYEARFORMAT"); }
        }

        /// <summary>
        /// The SpecifiedFormat XML of a culture, from the tenant's Formats\&lt;SpecificCulture&gt;.xml, else from the
        /// tenant's own formats file (ALCommon.GetFormatXMLPath).
        /// </summary>
        public string getCultureSpecicficFormats(string TenantName, string SpecificCulture)
        {
            string str_FormatXMLPath = ALCommon.GetInstallationDir() + TenantName + @"\Formats\" + SpecificCulture + ".xml";
            if (string.IsNullOrEmpty(SpecificCulture) || !System.IO.File.Exists(str_FormatXMLPath))
            {
                str_FormatXMLPath = ALCommon.GetFormatXMLPath(TenantName);
            }
            System.Xml.XmlDocument XmlDoc_Format = ALCommon.GetFormatDocument(str_FormatXMLPath);
            System.Xml.XmlNode XmlNode_Format = XmlDoc_Format.SelectSingleNode("Formats/LanguageList/Language[@CultureName='" + SpecificCulture + "']/SpecifiedFormat")
                ?? XmlDoc_Format.SelectSingleNode("Formats/LanguageList/Language/SpecifiedFormat");
            return XmlNode_Format.OuterXml;
        }

        /// <summary>A float value written by the tenant's float format.</summary>
        public string FormatFloatField(string Value, System.Globalization.CultureInfo Culture)
        {
            return ALCommon.FormatFloatField(ALCommon.GetFormatXMLPath(m_TenantName), Value, Culture);
        }
        #endregion

        #region Strings of configuration nodes
        /// <summary>
        /// The text of a configuration node: the resource named by its IDAttributeName attribute
        /// when a resource holds it, else its TextAttributeName attribute, else the text of its
        /// TextNodeName child ("" when there is none).
        /// </summary>
        public static string GetString(string ResourceName, string TenantName, string IDAttributeName, string TextAttributeName, string TextNodeName, System.Xml.XPath.XPathNavigator Nav)
        {
            return GetString(ResourceName, TenantName, IDAttributeName, TextAttributeName, TextNodeName, Nav, Nav);
        }

        /// <summary>As above, the text child (TextNodeName) being read from ParentNav.</summary>
        public static string GetString(string ResourceName, string TenantName, string IDAttributeName, string TextAttributeName, string TextNodeName, System.Xml.XPath.XPathNavigator Nav, System.Xml.XPath.XPathNavigator ParentNav)
        {
            if (Nav == null)
            {
                return string.Empty;
            }
            string str_Key = IDAttributeName == null ? "" : Nav.GetAttribute(IDAttributeName, "");
            if (str_Key != "")
            {
                string str_Value = GetString(ResourceName, TenantName, str_Key);
                if (str_Value != str_Key)
                {
                    return str_Value;
                }
            }
            if (TextAttributeName != null && Nav.GetAttribute(TextAttributeName, "") != "")
            {
                return Nav.GetAttribute(TextAttributeName, "");
            }
            System.Xml.XPath.XPathNavigator XpNav_Text = null;
            if (TextNodeName != null)
            {
                XpNav_Text = (ParentNav ?? Nav).SelectSingleNode(TextNodeName);
            }
            if (XpNav_Text != null)
            {
                return XpNav_Text.Value;
            }
            return str_Key;
        }

        /// <summary>A resource string with its $TOKEN$ placeholders replaced by the given values.</summary>
        public static string GetString(string ResourceName, string TenantName, string ResourceKey, System.Collections.Specialized.StringDictionary ReplacementTokens)
        {
            return ReplacePlaceHolders(GetString(ResourceName, TenantName, ResourceKey), ReplacementTokens);
        }

        /// <summary>GetString of a configuration node with its $TOKEN$ placeholders replaced.</summary>
        public static string GetStringEx(string ResourceName, string TenantName, string IDAttributeName, string TextAttributeName, string TextNodeName, System.Xml.XPath.XPathNavigator Nav, System.Collections.Specialized.StringDictionary PlaceHolders)
        {
            return ReplacePlaceHolders(GetString(ResourceName, TenantName, IDAttributeName, TextAttributeName, TextNodeName, Nav, Nav), PlaceHolders);
        }

        /// <summary>GetStringEx reading the text child from ParentNav.</summary>
        public static string GetStringEx(string ResourceName, string TenantName, string IDAttributeName, string TextAttributeName, string TextNodeName, System.Xml.XPath.XPathNavigator Nav, System.Xml.XPath.XPathNavigator ParentNav, System.Collections.Specialized.StringDictionary PlaceHolders)
        {
            return ReplacePlaceHolders(GetString(ResourceName, TenantName, IDAttributeName, TextAttributeName, TextNodeName, Nav, ParentNav), PlaceHolders);
        }

        private static string ReplacePlaceHolders(string Text, System.Collections.Specialized.StringDictionary PlaceHolders)
        {
            if (Text == null || PlaceHolders == null)
            {
                return Text;
            }
            foreach (string str_Key in PlaceHolders.Keys)
            {
                Text = Text.Replace("$" + str_Key.ToUpper() + "$", PlaceHolders[str_Key]);
            }
            return Text;
        }

        /// <summary>
        /// Sets the thread's culture and UI culture to the language: a culture name (en-US) or a language
        /// NAME of the tenant's CONFIGURATION/LANGUAGELIST (its CODE is taken). An unknown language leaves them.
        /// </summary>
        public static void SetCultureForPage(string Language, string TenantName)
        {
            string str_Code = Language;
            System.Xml.XmlNode xmlLanguages = null;
            if (string.IsNullOrEmpty(Language))
                return;
            if (ALCommon.GetTenantSettingNode(TenantName, "CONFIGURATION/LANGUAGELIST", out xmlLanguages) == null && xmlLanguages != null)
            {
                foreach (System.Xml.XmlNode xmlLanguage in xmlLanguages.SelectNodes("LANGUAGE"))
                {
                    if (xmlLanguage.SelectSingleNode("NAME") != null && xmlLanguage.SelectSingleNode("CODE") != null
                        && string.Equals(xmlLanguage.SelectSingleNode("NAME").InnerText.Trim(), Language.Trim(), System.StringComparison.OrdinalIgnoreCase))
                        str_Code = xmlLanguage.SelectSingleNode("CODE").InnerText.Trim();
                }
            }
            try
            {
                System.Globalization.CultureInfo objCulture = new System.Globalization.CultureInfo(str_Code.Trim());
                System.Threading.Thread.CurrentThread.CurrentCulture = objCulture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = objCulture;
            }
            catch (System.Globalization.CultureNotFoundException)
            {
            }
        }

        /// <summary>
        /// The URL the client script (Localization.js) asks for the strings of a language (the
        /// current UI culture's when Language is empty).
        /// </summary>
        public static string GenerateURLForJSTranslation(string Language)
        {
            if (string.IsNullOrEmpty(Language))
            {
                Language = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            }
            return "/JSTranslation.axd?Language=" + System.Uri.EscapeDataString(Language);
        }

        /// <summary>
        /// Turns a number typed in the tenant's display format (GROUPSEPARATOR, DECIMALSEPARATOR)
        /// into the standard form: no group separators, "." as decimal separator.
        /// </summary>
        public void ConvertDisplayNumberToStdFormat(ref string DisplayNumber)
        {
            if (string.IsNullOrEmpty(DisplayNumber))
            {
                return;
            }
            string str_FormatXMLPath = ALCommon.GetFormatXMLPath(m_TenantName);
            string str_Decimal = ALCommon.GetFormatValue(str_FormatXMLPath, "DECIMALSEPARATOR");
            string str_Group = ALCommon.GetFormatValue(str_FormatXMLPath, "GROUPSEPARATOR");
            if (string.IsNullOrEmpty(str_Decimal))
            {
                str_Decimal = ".";
            }
            if (!string.IsNullOrEmpty(str_Group) && str_Group != str_Decimal)
            {
                DisplayNumber = DisplayNumber.Replace(str_Group, "");
            }
            DisplayNumber = DisplayNumber.Trim().Replace(str_Decimal, ".");
        }
        #endregion

    }
}

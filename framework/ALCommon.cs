namespace Welbeza
{
    /// <summary>Common helpers of the product: paths, registry, encryption, formats, tenant settings.</summary>
    public class ALCommon
    {
        #region Constructors, log, IDs, media files, service URLs (ProcessManager)
        private string m_TenantName;
        private string m_UserID;
        private string m_SessionID;
        private string m_Language;

        public ALCommon()
        {
        }

        /// <summary>An ALCommon for one caller (tenant, user, session, language).</summary>
        public ALCommon(string TenantName, string UserID, string SessionID, string Language)
        {
            m_TenantName = TenantName;
            m_UserID = UserID;
            m_SessionID = SessionID;
            m_Language = Language;
        }

        /// <summary>Writes one trace line of a module (tenant, category, source, session) through System.Diagnostics.Trace.</summary>
        public static void WriteLog(string TenantName, string Category, string Source, string SessionID, string Message)
        {
            System.Diagnostics.Trace.WriteLine("[" + TenantName + "] [" + Category + "] [" + Source + "] [" + SessionID + "] " + Message);
        }

        /// <summary>Reads a new unique 64-bit ID.</summary>
        public static void GenerateUniqueID(ref ulong NewID)
        {
            UniqueID.Read(ref NewID);
        }

        /// <summary>The culture name the XML sorts use (the current thread's culture).</summary>
        public static string GetCurrentCulture()
        {
            return System.Threading.Thread.CurrentThread.CurrentCulture.Name;
        }

        /// <summary>
        /// The address of a named web service of the installation: registry SOFTWARE\WELBEZA
        /// "Communication Protocol" (http) :// "Web Server" (127.0.0.1) /WebServices/Name.asmx.
        /// </summary>
        public static string GetWebServiceURL(string ServiceName)
        {
            string str_Server = ReadRegistryValue(@"SOFTWARE\WELBEZA", "Web Server");
            return GetCommunicationProtocol() + (string.IsNullOrEmpty(str_Server) ? "127.0.0.1" : str_Server) + "/WebServices/" + ServiceName + ".asmx";
        }

        /// <summary>
        /// True when the file is a media file (image, video, audio) by its extension; MediaType is
        /// set to IMAGE, VIDEO or AUDIO. The tenant's CONFIGURATION/MEDIAFILES/IMAGE|VIDEO|AUDIO
        /// settings (comma-separated extensions) replace the built-in lists where given.
        /// </summary>
        public static bool IsMediaFile(string TenantName, string FileName, string AnnotationMethod, ref string MediaType)
        {
            string str_Extension = System.IO.Path.GetExtension(FileName ?? "").TrimStart('.').ToUpper();
            if (str_Extension == "")
            {
                return false;
            }
            string[,] arr_Defaults = { { "IMAGE", "JPG,JPEG,PNG,GIF,BMP,TIF,TIFF,PSD,EPS" }, { "VIDEO", "MP4,AVI,MOV,WMV,FLV,MPG,MPEG,M4V" }, { "AUDIO", "MP3,WAV,WMA,AAC,OGG" } };
            for (int int_Index = 0; int_Index < arr_Defaults.GetLength(0); int_Index++)
            {
                string str_List = null;
                System.Xml.XmlNode objSetting;
                GetTenantSettingNode(TenantName, "CONFIGURATION/MEDIAFILES/" + arr_Defaults[int_Index, 0], out objSetting);
                str_List = (objSetting != null && objSetting.InnerText.Trim() != "") ? objSetting.InnerText : arr_Defaults[int_Index, 1];
                foreach (string str_Item in str_List.ToUpper().Split(','))
                {
                    if (str_Item.Trim().TrimStart('.') == str_Extension)
                    {
                        MediaType = arr_Defaults[int_Index, 0];
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region Installation and temp paths
        /// <summary>The installation folder: registry SOFTWARE\WELBEZA "Installed Path" (with its trailing separator), or "".</summary>
        public static string GetInstallationDir()
        {
            return ReadRegistryValue(@"SOFTWARE\WELBEZA", "Installed Path") ?? "";
        }

        /// <summary>The protocol of the product's URLs with its separator: registry SOFTWARE\WELBEZA "Communication Protocol" (http when missing) + "://".</summary>
        public static string GetCommunicationProtocol()
        {
            string str_Protocol = ReadRegistryValue(@"SOFTWARE\WELBEZA", "Communication Protocol");
            return (string.IsNullOrEmpty(str_Protocol) ? "http" : str_Protocol.Trim()) + "://";
        }

        /// <summary>The host (and port) of the product's URLs: registry SOFTWARE\WELBEZA "Internet Address", else 127.0.0.1.</summary>
        public static string GetInternetAddress()
        {
            string str_Address = ReadRegistryValue(@"SOFTWARE\WELBEZA", "Internet Address");
            return string.IsNullOrEmpty(str_Address) ? "127.0.0.1" : str_Address.Trim();
        }

        /// <summary>A solution's configuration XML file: &lt;Installed Path&gt;&lt;Tenant&gt;\&lt;Solution&gt;\Configuration\XML\&lt;File&gt;.xml.</summary>
        public static string GetSolutionConfigurationXMLPath(string TenantName, string SolutionName, string ConfigurationFile)
        {
            return GetInstallationDir() + TenantName + @"\" + SolutionName + @"\Configuration\XML\" + ConfigurationFile + ".xml";
        }

        /// <summary>The values as the list an IN filter takes, e.g. (12,15); empty entries are left out.</summary>
        public static string PrepareFilterValueForINClause(string[] Values)
        {
            System.Text.StringBuilder sb_Values = new System.Text.StringBuilder();
            if (Values != null)
            {
                foreach (string str_Value in Values)
                {
                    if (string.IsNullOrEmpty(str_Value)) continue;
                    if (sb_Values.Length > 0) sb_Values.Append(",");
                    sb_Values.Append(str_Value);
                }
            }
            return "(" + sb_Values.ToString() + ")";
        }

        /// <summary>The Temp folder under the installation folder, ending with a separator; created when missing.</summary>
        public static string GetTempPath()
        {
            string str_TempPath = GetInstallationDir() + @"Temp\";
            System.IO.Directory.CreateDirectory(str_TempPath);
            return str_TempPath;
        }
        #endregion

        #region String helpers
        /// <summary>The text between the first StartTag and the following EndTag of Source; "" when either is missing.</summary>
        public static string GetInnerValue(ref string Source, string StartTag, string EndTag)
        {
            if (string.IsNullOrEmpty(Source))
            {
                return "";
            }
            int int_Start = Source.IndexOf(StartTag);
            if (int_Start < 0)
            {
                return "";
            }
            int_Start += StartTag.Length;
            int int_End = Source.IndexOf(EndTag, int_Start);
            if (int_End < 0)
            {
                return "";
            }
            return Source.Substring(int_Start, int_End - int_Start);
        }
        #endregion

        #region Encryption
        // AES key and IV of the product's parameter encryption (the same on every server of an installation).
        private static readonly byte[] m_CipherKey = System.Security.Cryptography.SHA256.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes("Welbeza.ALCommon.Key"));
        private static readonly byte[] m_CipherIV = System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes("Welbeza.ALCommon.IV"));

        /// <summary>Encrypts a text (AES) into Base64; Decrypt reverses it.</summary>
        public static string Encrypt(string PlainText)
        {
            if (PlainText == null)
            {
                return null;
            }
            using (System.Security.Cryptography.Aes objAes = System.Security.Cryptography.Aes.Create())
            using (System.Security.Cryptography.ICryptoTransform objEncryptor = objAes.CreateEncryptor(m_CipherKey, m_CipherIV))
            {
                byte[] arr_Plain = System.Text.Encoding.UTF8.GetBytes(PlainText);
                return System.Convert.ToBase64String(objEncryptor.TransformFinalBlock(arr_Plain, 0, arr_Plain.Length));
            }
        }

        /// <summary>Decrypts a text made by Encrypt (or EncryptURL).</summary>
        public static string Decrypt(string CipherText)
        {
            if (CipherText == null)
            {
                return null;
            }
            using (System.Security.Cryptography.Aes objAes = System.Security.Cryptography.Aes.Create())
            using (System.Security.Cryptography.ICryptoTransform objDecryptor = objAes.CreateDecryptor(m_CipherKey, m_CipherIV))
            {
                byte[] arr_Cipher = System.Convert.FromBase64String(CipherText.Replace('-', '+').Replace('_', '/').Replace('.', '=').Replace(' ', '+')); // also EncryptURL's form
                return System.Text.Encoding.UTF8.GetString(objDecryptor.TransformFinalBlock(arr_Cipher, 0, arr_Cipher.Length));
            }
        }
        #endregion

        #region Registry, tenant settings and paths
        // Tenant settings: <Installed Path><Tenant>\Configuration\TenantSettings.xml, root CONFIGURATION
        // (children read by XPath from the document: CONFIGURATION/FORMATCODE, CONFIGURATION/MULTISELECTSEPARATOR,
        // CONFIGURATION/MEDIASTREAMING, CONFIGURATION/DATECALCULATION, CONFIGURATION/LANGUAGELIST, ...).
        // Formats: <Installed Path><Tenant>\Formats\<FORMATCODE>.xml, root FORMAT (see GetFormatDetails).

        /// <summary>A value of HKEY_LOCAL_MACHINE\KeyName; null when the key or value is missing.</summary>
        public static string ReadRegistryValue(string KeyName, string ValueName)
        {
            return RegistrySettings.ReadValue(KeyName, ValueName);
        }

        /// <summary>The tenant settings XML file (shared drive root when configured, else the installation folder).</summary>
        public static string GetTenantXMLPath(string TenantName)
        {
            string str_Root = System.Configuration.ConfigurationManager.AppSettings["SHAREDDRIVEROOT"];
            if (string.IsNullOrEmpty(str_Root))
            {
                return GetTenantXMLPath_Default(TenantName);
            }
            return str_Root + TenantName + @"\Configuration\TenantSettings.xml";
        }

        /// <summary>The tenant settings XML file under the installation folder.</summary>
        public static string GetTenantXMLPath_Default(string TenantName)
        {
            return GetInstallationDir() + TenantName + @"\Configuration\TenantSettings.xml";
        }

        /// <summary>The node of the tenant settings at XPath; returns null on success, else the error XML.</summary>
        public static string GetTenantSettingNode(string TenantName, string XPath, out System.Xml.XmlNode SettingNode)
        {
            SettingNode = null;
            try
            {
                System.Xml.XmlDocument XmlDoc_Tenant = new System.Xml.XmlDocument();
                XmlDoc_Tenant.Load(GetTenantXMLPath(TenantName));
                SettingNode = XmlDoc_Tenant.SelectSingleNode(XPath);
                if (SettingNode == null)
                {
                    return PrepareErrorXML("TENANTSETTINGNOTFOUND", "Tenant setting '" + XPath + "' not found for tenant '" + TenantName + "'.");
                }
                return null;
            }
            catch (System.Exception Ex)
            {
                SettingNode = null;
                return PrepareErrorXML("TENANTSETTINGERROR", Ex.Message);
            }
        }

        /// <summary>The inner XML of the tenant setting at XPath; returns null on success, else the error XML.</summary>
        public string GetTenantSetting(string TenantName, string XPath, out string SettingValue)
        {
            System.Xml.XmlNode XmlNode_Setting = null;
            string str_Error = GetTenantSettingNode(TenantName, XPath, out XmlNode_Setting);
            SettingValue = (XmlNode_Setting == null) ? null : XmlNode_Setting.InnerXml;
            return str_Error;
        }

        /// <summary>The separator of multi-select values of the tenant (CONFIGURATION/MULTISELECTSEPARATOR).</summary>
        public string MultiSelectSeparator(string TenantName)
        {
            string str_Separator = null;
            GetTenantSetting(TenantName, "CONFIGURATION/MULTISELECTSEPARATOR", out str_Separator);
            return string.IsNullOrEmpty(str_Separator) ? "," : System.Web.HttpUtility.HtmlDecode(str_Separator);
        }

        /// <summary>
        /// Rejoins a list written with Separator using the tenant's multi-select separator (the
        /// stored form); OutPutStringArray gets the items when PrepareOutputArray. Null on success,
        /// else the error XML.
        /// </summary>
        public string ConvertSeparatorToDelimiterSeparator(string InputString, string Separator, out string OutPutString, out string[] OutPutStringArray, bool PrepareOutputArray, string TenantName)
        {
            return ConvertSeparator(InputString, Separator, MultiSelectSeparator(TenantName), out OutPutString, out OutPutStringArray, PrepareOutputArray);
        }

        /// <summary>
        /// Rejoins a list stored with the tenant's multi-select separator using Separator;
        /// OutPutStringArray gets the items when PrepareOutputArray. Null on success, else the error XML.
        /// </summary>
        public string ConvertDelimiterSeparatorToSeparator(string InputString, string Separator, out string OutPutString, out string[] OutPutStringArray, bool PrepareOutputArray, string TenantName)
        {
            return ConvertSeparator(InputString, MultiSelectSeparator(TenantName), Separator, out OutPutString, out OutPutStringArray, PrepareOutputArray);
        }

        private static string ConvertSeparator(string InputString, string FromSeparator, string ToSeparator, out string OutPutString, out string[] OutPutStringArray, bool PrepareOutputArray)
        {
            OutPutString = null;
            OutPutStringArray = null;
            if (string.IsNullOrEmpty(FromSeparator) || ToSeparator == null)
            {
                return PrepareErrorXML("INVALIDSEPARATOR", "The separator is empty.");
            }
            if (InputString == null)
            {
                return null;
            }
            string[] arr_Items = InputString.Split(new string[] { FromSeparator }, System.StringSplitOptions.None);
            OutPutString = string.Join(ToSeparator, arr_Items);
            if (PrepareOutputArray)
            {
                OutPutStringArray = arr_Items;
            }
            return null;
        }

        /// <summary>The folder of a session's download files: &lt;root&gt;&lt;Tenant&gt;\DownloadFiles\&lt;SessionID&gt;\ (created).</summary>
        public static string GetDownloadFilePath(string TenantName, string SessionID)
        {
            string str_Root = System.Configuration.ConfigurationManager.AppSettings["SHAREDDRIVEROOT"];
            if (string.IsNullOrEmpty(str_Root))
            {
                str_Root = GetInstallationDir();
            }
            string str_FolderPath = str_Root + TenantName + @"\DownloadFiles\" + SessionID + @"\";
            System.IO.Directory.CreateDirectory(str_FolderPath);
            return str_FolderPath;
        }

        /// <summary>
        /// An absolute http(s) URL gets the port of appSettings "PortNumber" when it names none; a relative URL is
        /// returned as it is (the browser keeps the page's host and port).
        /// </summary>
        public static string GetURLWithPortNumber(string URL)
        {
            string str_Port = System.Configuration.ConfigurationManager.AppSettings["PortNumber"];
            if (string.IsNullOrEmpty(URL) || string.IsNullOrEmpty(str_Port))
            {
                return URL;
            }
            int int_HostStart = URL.IndexOf("://");
            if (int_HostStart < 0)
            {
                return URL;
            }
            int_HostStart += 3;
            int int_HostEnd = URL.IndexOf('/', int_HostStart);
            if (int_HostEnd < 0)
            {
                int_HostEnd = URL.Length;
            }
            if (URL.Substring(int_HostStart, int_HostEnd - int_HostStart).Contains(":"))
            {
                return URL;
            }
            return URL.Substring(0, int_HostEnd) + ":" + str_Port + URL.Substring(int_HostEnd);
        }

        /// <summary>The IP address of the calling client in a web request, else this host's first IPv4 address.</summary>
        public static string GetHostIPAddress()
        {
            if (System.Web.HttpContext.Current != null)
            {
                return System.Web.HttpContext.Current.Request.UserHostAddress;
            }
            return GetLocalMachineIPAddress();
        }

        /// <summary>This machine's first IPv4 address (loopback when it has none).</summary>
        public static string GetLocalMachineIPAddress()
        {
            foreach (System.Net.IPAddress objAddress in System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName()))
            {
                if (objAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    return objAddress.ToString();
                }
            }
            return System.Net.IPAddress.Loopback.ToString();
        }

        /// <summary>Error XML in the product's shape: ERRORCOLLECTION/ERROR/(ERRORCODE, ERRORMESSAGE).</summary>
        private static string PrepareErrorXML(string ErrorCode, string Message)
        {
            string str_Message = Message;
            ALSpecialCharHandling.EncodeSpecialCharacters(ref str_Message);
            System.Text.StringBuilder sbErrorXML = new System.Text.StringBuilder();
            sbErrorXML.Append("<ERRORCOLLECTION><ERROR><ERRORCODE>").Append(ErrorCode).Append("</ERRORCODE><ERRORMESSAGE>");
            sbErrorXML.Append(str_Message).Append("</ERRORMESSAGE></ERROR></ERRORCOLLECTION>");
            return sbErrorXML.ToString();
        }
        #endregion

        #region URL encryption and special characters
        /// <summary>Encrypt, with the Base64 made safe for a query string ('+' '-', '/' '_', '=' '.'); Decrypt takes both forms.</summary>
        public string EncryptURL(string InputURL)
        {
            string str_Encrypted = Encrypt(InputURL);
            return (str_Encrypted == null) ? null : str_Encrypted.Replace('+', '-').Replace('/', '_').Replace('=', '.');
        }

        /// <summary>Trims the text and escapes the XML special characters in it.</summary>
        public static string TrimAndReplaceSpecialChars(string InputString)
        {
            return ALSpecialCharHandling.TrimAndReplaceSpecialChars(InputString);
        }

        /// <summary>
        /// A file name safe to store and to pass in URLs and client script: the name part of the path,
        /// each character other than a letter, digit, '.', '-' or '_' replaced by '_'.
        /// </summary>
        public static string ReplaceSpecialChars(string FileName)
        {
            if (string.IsNullOrEmpty(FileName))
            {
                return FileName;
            }
            System.Text.StringBuilder sbFileName = new System.Text.StringBuilder(FileName.Substring(FileName.LastIndexOfAny(new char[] { '\\', '/' }) + 1));
            for (int i = 0; i < sbFileName.Length; i++)
            {
                if (!char.IsLetterOrDigit(sbFileName[i]) && sbFileName[i] != '.' && sbFileName[i] != '-' && sbFileName[i] != '_')
                {
                    sbFileName[i] = '_';
                }
            }
            return sbFileName.ToString();
        }
        #endregion

        #region XSLT
        private static readonly System.Collections.Generic.Dictionary<string, System.Xml.Xsl.XslCompiledTransform> m_Transforms = new System.Collections.Generic.Dictionary<string, System.Xml.Xsl.XslCompiledTransform>();

        /// <summary>The compiled XSLT of a file, compiled once per path.</summary>
        public static System.Xml.Xsl.XslCompiledTransform GetXslCompiledTransformObject(string XsltFilePath)
        {
            System.Xml.Xsl.XslCompiledTransform objTransform = null;
            lock (m_Transforms)
            {
                if (!m_Transforms.TryGetValue(XsltFilePath, out objTransform))
                {
                    objTransform = new System.Xml.Xsl.XslCompiledTransform();
                    objTransform.Load(XsltFilePath, new System.Xml.Xsl.XsltSettings(true, false), new System.Xml.XmlUrlResolver());
                    m_Transforms[XsltFilePath] = objTransform;
                }
            }
            return objTransform;
        }
        #endregion

        #region Formats
        // Formats file (<Installed Path><Tenant>\Formats\<FORMATCODE>.xml):
        // Formats/LanguageList/Language[@CultureName]/SpecifiedFormat with the children DateField, LONGDATEFORMAT, SHORTDATEFORMAT, DATETIMEFORMAT, LONGDATETIMEFORMAT,
        // SHORTDATETIMEFORMAT, MONTHYEARFORMAT ({MONTH} {YEAR}), NUMBERDECIMALDIGITS, FLOATDECIMALDIGITS,
        // CURRENCYDECIMALDIGITS, DECIMALSEPARATOR, GROUPSEPARATOR, USERNAMEFORMAT ({FIRSTNAME} {LASTNAME}: tokens
        // are element names of the user XML).

        /// <summary>The formats file of the tenant (by CONFIGURATION/FORMATCODE).</summary>
        public static string GetFormatXMLPath(string TenantName)
        {
            System.Xml.XmlNode XmlNode_Code = null;
            string str_Error = GetTenantSettingNode(TenantName, "CONFIGURATION/FORMATCODE", out XmlNode_Code);
            if (str_Error != null)
            {
                throw new System.ApplicationException(str_Error);
            }
            return GetInstallationDir() + TenantName + @"\Formats\" + XmlNode_Code.InnerText.Trim() + ".xml";
        }

        /// <summary>The formats file of the tenant; CultureInfo gets its culture name (Language/@CultureName).</summary>
        public static string GetFormatDetails(string TenantName, out string CultureInfo)
        {
            string str_FormatXMLPath = GetFormatXMLPath(TenantName);
            CultureInfo = GetFormatValue(str_FormatXMLPath, "../../@CultureName");
            if (string.IsNullOrEmpty(CultureInfo))
            {
                CultureInfo = System.Globalization.CultureInfo.InvariantCulture.Name;
            }
            return str_FormatXMLPath;
        }

        private static readonly System.Collections.Generic.Dictionary<string, System.Xml.XmlDocument> m_FormatFiles = new System.Collections.Generic.Dictionary<string, System.Xml.XmlDocument>();

        /// <summary>A formats file, loaded once per path.</summary>
        internal static System.Xml.XmlDocument GetFormatDocument(string FormatXMLPath)
        {
            System.Xml.XmlDocument XmlDoc_Format = null;
            lock (m_FormatFiles)
            {
                if (!m_FormatFiles.TryGetValue(FormatXMLPath, out XmlDoc_Format))
                {
                    XmlDoc_Format = new System.Xml.XmlDocument();
                    XmlDoc_Format.Load(FormatXMLPath);
                    m_FormatFiles[FormatXMLPath] = XmlDoc_Format;
                }
            }
            return XmlDoc_Format;
        }

        /// <summary>A child of SpecifiedFormat in a formats file; null when it is missing.</summary>
        internal static string GetFormatValue(string FormatXMLPath, string FormatName)
        {
            System.Xml.XmlDocument XmlDoc_Format = GetFormatDocument(FormatXMLPath);
            System.Xml.XmlNode XmlNode_Value = XmlDoc_Format.SelectSingleNode("Formats/LanguageList/Language/SpecifiedFormat/" + FormatName);
            return (XmlNode_Value == null) ? null : XmlNode_Value.InnerText;
        }

        // A stored number (invariant text) written with the given decimal digits and the format's separators.
        private static string FormatNumber(string FormatXMLPath, string Value, System.Globalization.CultureInfo Culture, string DigitsName)
        {
            double dbl_Value;
            if (string.IsNullOrEmpty(Value) || !double.TryParse(Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dbl_Value))
            {
                return Value;
            }
            System.Globalization.NumberFormatInfo objNumberFormat = (System.Globalization.NumberFormatInfo)(Culture ?? System.Globalization.CultureInfo.InvariantCulture).NumberFormat.Clone();
            string str_Digits = GetFormatValue(FormatXMLPath, DigitsName);
            string str_Decimal = GetFormatValue(FormatXMLPath, "DECIMALSEPARATOR");
            string str_Group = GetFormatValue(FormatXMLPath, "GROUPSEPARATOR");
            if (!string.IsNullOrEmpty(str_Decimal))
            {
                objNumberFormat.NumberDecimalSeparator = str_Decimal;
            }
            if (str_Group != null)
            {
                objNumberFormat.NumberGroupSeparator = str_Group;
            }
            return dbl_Value.ToString("N" + (string.IsNullOrEmpty(str_Digits) ? "0" : str_Digits.Trim()), objNumberFormat);
        }

        public static string FormatFloatField(string FormatXMLPath, string Value, System.Globalization.CultureInfo Culture)
        {
            return FormatNumber(FormatXMLPath, Value, Culture, "FLOATDECIMALDIGITS");
        }

        public static string FormatCurrencyField(string FormatXMLPath, string Value, System.Globalization.CultureInfo Culture)
        {
            return FormatNumber(FormatXMLPath, Value, Culture, "CURRENCYDECIMALDIGITS");
        }

        public static string FormatNumericField(string FormatXMLPath, string Value, System.Globalization.CultureInfo Culture)
        {
            return FormatNumber(FormatXMLPath, Value, Culture, "NUMBERDECIMALDIGITS");
        }

        // A date (and time) from its parts written with CustomFormat, else with the format named; "" when a date part is missing.
        private static string FormatDate(string FormatXMLPath, string Day, string Month, string Year, string Hour, string Minute, string Second, System.Globalization.CultureInfo Culture, string CustomFormat, string FormatName)
        {
            if (string.IsNullOrEmpty(Day) || string.IsNullOrEmpty(Month) || string.IsNullOrEmpty(Year))
            {
                return "";
            }
            System.DateTime dt_Value = new System.DateTime(int.Parse(Year), int.Parse(Month), int.Parse(Day),
                string.IsNullOrEmpty(Hour) ? 0 : int.Parse(Hour), string.IsNullOrEmpty(Minute) ? 0 : int.Parse(Minute), string.IsNullOrEmpty(Second) ? 0 : int.Parse(Second));
            string str_Format = string.IsNullOrEmpty(CustomFormat) ? GetFormatValue(FormatXMLPath, FormatName) : CustomFormat;
            return dt_Value.ToString(string.IsNullOrEmpty(str_Format) ? "d" : str_Format, Culture ?? System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string FormatDateField(string FormatXMLPath, string Day, string Month, string Year, System.Globalization.CultureInfo Culture, string TenantName)
        {
            return FormatDate(FormatXMLPath, Day, Month, Year, null, null, null, Culture, null, "DateField");
        }

        public static string FormatLongDateField(string FormatXMLPath, string Day, string Month, string Year, System.Globalization.CultureInfo Culture, string CustomDateFormat)
        {
            return FormatDate(FormatXMLPath, Day, Month, Year, null, null, null, Culture, CustomDateFormat, "LONGDATEFORMAT");
        }

        public static string FormatShortDateField(string FormatXMLPath, string Day, string Month, string Year, System.Globalization.CultureInfo Culture, string CustomDateFormat)
        {
            return FormatDate(FormatXMLPath, Day, Month, Year, null, null, null, Culture, CustomDateFormat, "SHORTDATEFORMAT");
        }

        public static string FormatDateField(string FormatXMLPath, string Day, string Month, string Year, System.Globalization.CultureInfo Culture)
        {
            return FormatDateField(FormatXMLPath, Day, Month, Year, Culture, null);
        }

        public static string FormatDateTimeField(string FormatXMLPath, string Day, string Month, string Year, string Hour, string Minute, string Second, System.Globalization.CultureInfo Culture, string CustomDateTimeFormat)
        {
            return FormatDateTimeField(FormatXMLPath, Day, Month, Year, Hour, Minute, Second, Culture, CustomDateTimeFormat, null);
        }

        public static string FormatDateTimeField(string FormatXMLPath, string Day, string Month, string Year, string Hour, string Minute, string Second, System.Globalization.CultureInfo Culture, string CustomDateTimeFormat, string TenantName)
        {
            return FormatDate(FormatXMLPath, Day, Month, Year, Hour, Minute, Second, Culture, CustomDateTimeFormat, "DATETIMEFORMAT");
        }

        public static string FormatLongDateDateTimeField(string FormatXMLPath, string Day, string Month, string Year, string Hour, string Minute, string Second, System.Globalization.CultureInfo Culture, string CustomDateTimeFormat)
        {
            return FormatDate(FormatXMLPath, Day, Month, Year, Hour, Minute, Second, Culture, CustomDateTimeFormat, "LONGDATETIMEFORMAT");
        }

        public static string FormatShortDateDateTimeField(string FormatXMLPath, string Day, string Month, string Year, string Hour, string Minute, string Second, System.Globalization.CultureInfo Culture, string CustomDateTimeFormat)
        {
            return FormatDate(FormatXMLPath, Day, Month, Year, Hour, Minute, Second, Culture, CustomDateTimeFormat, "SHORTDATETIMEFORMAT");
        }

        /// <summary>A user's display name from the user XML by the tenant's USERNAMEFORMAT.</summary>
        public static string FormatUserName(string UserXML, string TenantName, string Language)
        {
            return FormatUserName(UserXML, TenantName, Language, GetFormatValue(GetFormatXMLPath(TenantName), "USERNAMEFORMAT"));
        }

        /// <summary>A user's display name: each {NAME} of UserNameFormat replaced by the user XML's element NAME.</summary>
        public static string FormatUserName(string UserXML, string TenantName, string Language, string UserNameFormat)
        {
            if (string.IsNullOrEmpty(UserXML))
            {
                return "";
            }
            System.Xml.XmlDocument XmlDoc_User = new System.Xml.XmlDocument();
            XmlDoc_User.LoadXml(UserXML);
            if (string.IsNullOrEmpty(UserNameFormat))
            {
                UserNameFormat = "{FIRSTNAME} {LASTNAME}";
            }
            return System.Text.RegularExpressions.Regex.Replace(UserNameFormat, @"\{([A-Za-z0-9_]+)\}", delegate (System.Text.RegularExpressions.Match objMatch)
            {
                System.Xml.XmlNode XmlNode_Part = XmlDoc_User.DocumentElement.SelectSingleNode("descendant-or-self::" + objMatch.Groups[1].Value);
                return (XmlNode_Part == null) ? "" : XmlNode_Part.InnerText.Trim();
            }).Trim();
        }
        #endregion

        #region Change history
        /// <summary>
        /// The link (HTML anchor) that opens the change-history page of a form's object; the page's
        /// parameters travel encrypted (EncryptURL). ReadOnly pages show the history without undo.
        /// </summary>
        public string GetChangeHistoryURLHTML(string SessionID, string UserID, string TenantName, string Language, string SolutionName, string ControlType, string ControlName, string WidgetName, string ObjectID, string ConfigurationXML, string ThemeName, bool ReadOnly)
        {
            string str_Params = "SessionID=" + SessionID + "&UserID=" + UserID + "&TenantName=" + TenantName + "&Language=" + Language +
                "&SolutionName=" + SolutionName + "&ControlType=" + ControlType + "&ControlName=" + ControlName + "&WidgetName=" + WidgetName +
                "&ObjectID=" + ObjectID + "&ThemeName=" + ThemeName + "&ReadOnly=" + (ReadOnly ? "TRUE" : "FALSE");
            return "<a class='TextLink' href=\"javascript:OpenNewWindow('/" + TenantName + "/Common/ASPX/ChangeHistory.aspx?Param=" +
                System.Uri.EscapeDataString(EncryptURL(str_Params)) + "','','width=700,height=450,scrollbars=yes');\">" +
                System.Web.HttpUtility.HtmlEncode(Localization.GetString("ALResource", TenantName, "ChangeManagement_ViewHistory")) + "</a>";
        }
        #endregion
    }
}

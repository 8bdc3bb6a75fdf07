/*
 * Serves a desktop client through FluorineFx remoting. It signs a user in and returns a Session,
 * sends localized UI strings and culture formats for each language in the tenant's language list,
 * reports cataloger connection details read from the registry, and answers job status and section
 * hierarchy queries. Most public methods take a Session and pass its tenant, and usually its
 * session id, user id and language, into facade, search or web service objects. Job status results
 * pass from GetJobStatus through UpdateJobStatusXmlWithLocalizedStatus and then
 * AddLinksToErrorJobs, and each step reparses and rewrites the same XML string. GetFacetList
 * stores two facade objects in fields that GetFacetSeriesNH reads later in the same call, and the
 * section tree goes back zlib-compressed inside an AMF3 ByteArray.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.Linq;
using System.Xml.XPath;
using System.IO;
using Welbeza;
using Welbeza.Solutions;
using Welbeza.Solutions.Facade.InfrastructureFacade;
using Welbeza.Solutions.Facade.TMSFacade;
using Welbeza.Solutions.Facade.CommonFacade;
using FluorineFx;
using FluorineFx.AMF3;
using Welbeza.WebServices.ALDAMWS;
namespace VeltaZa
{
    /// <summary>
    /// The FluorineFx RemotingService attribute exposes the public methods of this class to remote
    /// AMF clients; the ByteArray results are the FluorineFx.AMF3 type.
    /// </summary>
    [RemotingService]
    public class InfrastructureService
    {
        /// <summary>
        /// Facade shared between GetFacetList, which creates it from the caller's session, and
        /// GetFacetSeriesNH, which passes it to GetNamedHeirarchyByNHID. GetLocalizedStrings
        /// declares a local variable with the same name, so it never touches this field. Because
        /// this is instance state, a GetFacetSeriesNH call depends on GetFacetList having set the
        /// field first on the same object. If one instance serves overlapping calls, each call
        /// overwrites the other's facade.
        /// </summary>
        NHFacade tmsfacadeObj;
        /// <summary>
        /// Set by GetFacetList only when the DIGITALASSET entity has associated facets. It is read
        /// by GetFacetSeriesNH, which is reached only from inside that same facet loop, so it is
        /// assigned before every use on that path.
        /// </summary>
        DAMCommonFunctions objDAMCommonFunctions;
        /// <summary>
        /// Login without a client version; passing null makes the full overload read the installer
        /// folder's version.xml rather than the other version file.
        /// </summary>
        public Session ValidateUser(string loginname, string password, string tenant)
        {
            return ValidateUser(loginname, password, tenant, null);
        }
        /// <summary>
        /// Opens a system-level connection with encrypted built-in credentials, then connects the
        /// user and turns the results into a Session. The Session's SessionID is the sysid value
        /// that Connect writes back, not the string Connect returns. UserID and Language come from
        /// parsing the user XML that Connect fills in. The expected client version is the raw text
        /// of an installer version file beside the application. currentAppVersion only chooses
        /// which file is read; its value is never compared here.
        /// </summary>
        public Session ValidateUser(string loginname, string password, string tenant, string currentAppVersion)
        {
            string systemid = "SYSTEM_ID_PLACEHOLDER";
            string systempassword = "SYSTEM_PASSWORD_PLACEHOLDER";

            InfrastructureFacadeClass iclass = null;
            string XMLDocOut = null;
            string sessionid = null;
            UInt64 sysid = 0;
            string UserXML = "";
            UInt64 UserID = 0;
            string Language = "";
            string strSystemID, strSystemPWD;
            // Both system credentials go through ALCommon.Encrypt before SystemConnect, while the
            // user's login name and password are passed to Connect as received.
            strSystemID = Welbeza.ALCommon.Encrypt(systemid);
            strSystemPWD = Welbeza.ALCommon.Encrypt(systempassword);

            // The facade is built with a null first argument and a fixed "English" language, with
            // the tenant taken from the caller; this one object handles both the system connection
            // and the user connection.
            iclass = new InfrastructureFacadeClass(null, "102", tenant, "English");
            sessionid = iclass.SystemConnect(strSystemID, strSystemPWD, ref XMLDocOut);
            // Connect reports the numeric session id through sysid and the user record through
            // UserXML. The string it returns replaces the one from SystemConnect, so the
            // SystemConnect return value is never read.
            sessionid = iclass.Connect(loginname, password, Welbeza.ALCommon.GetLocalMachineIPAddress(), "DESKTOP", "VELTAZA", ref sysid, ref UserXML);

            if (sessionid != null)
                return null;
            //UserObject if conatin any data.
            if (UserXML != null)
            {
                // UserXML starts as an empty string, so an empty record still reaches the parser.
                // Parsing empty text throws inside GetInfofromUserXML and is caught there, which
                // leaves UserID at 0 and Language empty.
                GetInfofromUserXML(UserXML, ref UserID, ref Language);
            }

            Session session = new Session();
            session.Language = Language;
            // A sysid of 0 becomes the string "0"; later code such as GetRequestHeader converts
            // these strings back with Convert.ToUInt64, so they must stay numeric.
            session.SessionID = sysid.ToString();
            session.Tenant = tenant;
            session.UserID = UserID.ToString();

            string strhackWelbeza = null;
            // Example: with the application base directory D, a null or empty currentAppVersion
            // reads version.xml from D plus the installer folder, and any other value, even a
            // single space, reads the other version file. The concatenation relies on
            // BaseDirectory ending with a separator, which it normally does.
            if (string.IsNullOrEmpty(currentAppVersion))
                strhackWelbeza = AppDomain.CurrentDomain.BaseDirectory + @"VeltaZaInstaller\version.xml";
            else
                strhackWelbeza = AppDomain.CurrentDomain.BaseDirectory + @"VeltaZaInstaller\MOMDesktop_version.xml";
            
            // When the file is missing, ExpectedADVerion is not assigned and keeps whatever
            // default Session gives it. When the file exists, its whole text becomes the value,
            // including any line breaks.
            if (File.Exists(strhackWelbeza))
            {
                session.ExpectedADVerion = File.ReadAllText(strhackWelbeza);
            }

            return session;
        }
        /// <summary>
        /// Returns the section tree produced by GetNLevelHierarchy, which can be null. Any
        /// exception thrown while building the tree becomes a payload of the same shape. The text
        /// "&lt;Error&gt;", the exception's full ToString output and "&lt;/Error&gt;" are UTF-8
        /// encoded, zlib-compressed and wrapped in a ByteArray. The client therefore receives a
        /// compressed blob on both success and failure and can tell them apart only after
        /// decompressing.
        /// </summary>
        public ByteArray GetSectionHierarchy(Session session)
        {
            ByteArray messageBytes;
            try
            {
                messageBytes = null;
                messageBytes = GetNLevelHierarchy(session);
                return messageBytes;
            }
            catch (Exception ex)
            {
                string strMessage = "<Error>" + ex.ToString() + "</Error>";
                System.IO.MemoryStream ms = new System.IO.MemoryStream();

                // Ionic.Zlib.ZlibStream writes zlib format (header, deflate data and checksum)
                // into the MemoryStream. The using block must end before the bytes are read,
                // because disposing the zlib stream flushes the last compressed block and the
                // checksum; reading the memory stream earlier would give truncated data.
                using (System.IO.Stream stream = new Ionic.Zlib.ZlibStream(ms, Ionic.Zlib.CompressionMode.Compress))
                {
                    System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
                    byte[] bytes = encoding.GetBytes(strMessage);
                    stream.Write(bytes, 0, bytes.Length);
                }
                // MemoryStream.ToArray still works after the zlib stream has closed the memory
                // stream, so the compressed bytes can be copied out here.
                byte[] compressed = ms.ToArray();


                // The compressed bytes go into an AMF3 ByteArray so that FluorineFx sends them to
                // the client as binary data.
                ByteArray byteArr = new ByteArray();
                byteArr.WriteBytes(compressed, 0, (int)compressed.Length);
                return byteArr;
            }
        }

        /// <summary>
        /// Builds one XML document for the client. For every LANGUAGE in the tenant's default XML
        /// it holds a language element with all UI strings from GetLocalizedStrings. After those
        /// come a Formats block with each language's culture formats and a MOMDesktopSettings block
        /// with the file transfer packet size. The languages are walked once while two builders
        /// fill in parallel: localizeXml gets the strings and xml gets the formats, which are
        /// appended after the loop. Result shape: localization, then language elements, then
        /// Formats, then the settings block.
        /// </summary>
        public LocalizationData GetLocalizationXML(Session session)
        {
            string connectioncultureName = null;
            string specificculture = null;
            bool isDefaultLanguage = false;
            StringBuilder languageXml = null;
            string LanguageDisplayName = null;
            // Packet size sent when the tenant has no MD_PACKETSIZE_FOR_FILETRANSFER node; the
            // node's inner text replaces it as is, with no numeric check.
            string defaultsize = "3145728";
            XmlNode n_PACKETSIZE_FOR_FILETRANSFER = null;

            Localization local = new Localization(session.Tenant);
            

            string filepath = ALCommon.GetTenantXMLPath_Default(session.Tenant);
            // The tenant XML must have a LANGUAGELIST element under its root; without it,
            // xEle_LangList is null and the Elements call below throws.
            XDocument xDocResult = XDocument.Load(new StreamReader(filepath));

            XElement xEle_LangList = xDocResult.Root.Element("LANGUAGELIST");
            IEnumerable<XElement> xEles_Language = xEle_LangList.Elements("LANGUAGE");

            StringBuilder xml = null;
            LocalizationData localizationData = new LocalizationData();

            StringBuilder localizeXml = new StringBuilder("<?xml version='1.0' encoding='utf-8'?>");
            localizeXml.Append("<localization>");
            xml = new StringBuilder(500);
            xml.Append("<Formats>");

            foreach (XElement xele_Language in xEles_Language)
            {
                // Each LANGUAGE needs NAME and SPECIFICCULTURE child elements; a missing one makes
                // .Value throw a NullReferenceException that escapes this method.
                connectioncultureName = xele_Language.Element("NAME").Value;
                specificculture = xele_Language.Element("SPECIFICCULTURE").Value;
                isDefaultLanguage = false;
                // IsDefault is matched against "YES" ignoring case. An absent attribute or any
                // other value leaves the language non-default, so zero or several languages can
                // end up marked default. ToString writes "True" or "False".
                if (xele_Language.Attribute("IsDefault") != null)
                    if (xele_Language.Attribute("IsDefault").Value.ToUpper() == "YES")
                        isDefaultLanguage = true;

                // The display name falls back to NAME and is replaced only when a DISPLAYNAME
                // element exists and has non-empty text.
                LanguageDisplayName = connectioncultureName;

                if (xele_Language.Element("DISPLAYNAME") != null && !string.IsNullOrEmpty(xele_Language.Element("DISPLAYNAME").Value))
                    LanguageDisplayName = xele_Language.Element("DISPLAYNAME").Value;

                // Only the display name goes through TrimAndReplaceSpecialChars; the name and the
                // culture are inserted into the single-quoted attributes exactly as read.
                localizeXml.AppendFormat("<language name='{0}' isDefault='{1}' CultureName='{2}' displayName='{3}'>",
                    connectioncultureName, isDefaultLanguage.ToString(), specificculture, Welbeza.ALCommon.TrimAndReplaceSpecialChars(LanguageDisplayName));

                // Each language runs the full GetLocalizedStrings lookup, including a named
                // hierarchy fetch, so the cost of this method grows with the number of languages.
                localizeXml.Append(GetLocalizedStrings(session.Tenant, connectioncultureName, session));

                localizeXml.Append("</language>");

                // The Formats entry repeats the name, default flag and culture but leaves out the
                // display name. Its body comes from Localization.getCultureSpecicficFormats for
                // the specific culture.
                xml.AppendFormat("<language name='{0}' isDefault='{1}' CultureName='{2}'>",
                    connectioncultureName, isDefaultLanguage.ToString(), specificculture);

                string strFormat = local.getCultureSpecicficFormats(session.Tenant, specificculture);
                xml.Append(strFormat);
                xml.Append("</language>");
            }

            xml.Append("</Formats>");
            // The formats block is appended after all language elements, so it is a sibling of
            // them inside localization, not a child of any language.
            localizeXml.Append(xml.ToString());

            // The out parameter receives the tenant setting node for this path, and the default
            // size stays when the node is null. Example: a node with inner text 1048576 makes the
            // settings block carry a PacketSizeForFileTransfer of 1048576.
            ALCommon.GetTenantSettingNode(session.Tenant, "CONFIGURATION/DAMSETTINGS/MD_PACKETSIZE_FOR_FILETRANSFER", out n_PACKETSIZE_FOR_FILETRANSFER);

            if (n_PACKETSIZE_FOR_FILETRANSFER != null)
                defaultsize = n_PACKETSIZE_FOR_FILETRANSFER.InnerText;

            StringBuilder AppSettings_Tag = new StringBuilder(500);
            // The verbatim line breaks and spaces inside this template reach the output as
            // whitespace between the settings elements.
            AppSettings_Tag.AppendFormat("<MOMDesktopSettings>\r\n                                      <PacketSizeForFileTransfer>{0}</PacketSizeForFileTransfer>  \r\n                                   </MOMDesktopSettings>", defaultsize);
            localizeXml.Append(AppSettings_Tag.ToString());

            localizeXml.Append("</localization>");
            localizationData.LocalizationXML = localizeXml.ToString();
            return localizationData;
        }
        /// <summary>
        /// Returns two module elements of string entries for one language. The framework module
        /// holds login, preference, error and progress texts. The batchcataloger module holds batch
        /// cataloger, cataloger screen, named hierarchy and job status texts. Every value is
        /// fetched through Localization.GetStringByPath, passed through TrimAndReplaceSpecialChars
        /// and placed in a double-quoted value attribute, while the ids are fixed literals. Some
        /// ids appear in both modules, and no check prevents a repeated id within a module. The
        /// session supplies the credentials for the named hierarchy lookup.
        /// </summary>
        private string GetLocalizedStrings(string TenantName, string Language, Session session)
        {
            // This local variable hides the class field of the same name, so the facade created
            // further down never reaches GetFacetSeriesNH.
            NHFacade tmsfacadeObj = null;

            //Generating StringBuilder to hold Localized Labels.
            StringBuilder localizedLabels = new StringBuilder();

            //Saving commonly used shared labels
            string Save_LocalisedString = ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_SAVE_SHARED"));
            // The Save value above and this Cancel value are looked up once each and reused in
            // both modules instead of being fetched twice.
            string Cancel_LocalisedString = ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_CANCEL_SHARED"));

            // The framework module name uses a single-quoted attribute, while batchcataloger uses
            // double quotes; both are valid XML.
            localizedLabels.Append("<module name='framework'>");

            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_RESETDATA_CONFIRM\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_RESETDATA_CONFIRM")));
            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_HEADER_RESETDATA\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_HEADER_RESETDATA")));
            localizedLabels.AppendFormat("<string id=\"MD_SCREEN_TITLE_PREFERENCE\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_SCREEN_TITLE_PREFERENCE")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_LOGIN\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_LOGIN")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_PASSWORD\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_PASSWORD")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_SERVER\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_SERVER")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_TENANT\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_TENANT")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_SAVE_SHARED\" value=\"{0}\"/>", Save_LocalisedString);
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_CANCEL_SHARED\" value=\"{0}\"/>", Cancel_LocalisedString);
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_BROWSE\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_BROWSE")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_BROWSE_FOR_DIRECTORY\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_BROWSE_FOR_DIRECTORY")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_REMEMBER_ME\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_REMEMBER_ME")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_HOT_FOLDER\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_HOT_FOLDER")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_PREFERENCE_LINK\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_PREFERENCE_LINK")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_HELP_LINK\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_HELP_LINK")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_ABOUT_LINK\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_ABOUT_LINK")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_OPTIONS_LINK\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_OPTIONS_LINK")));
            localizedLabels.AppendFormat("<string id=\"MD_OPTIONS_RESET_DATA\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_OPTIONS_RESET_DATA")));
            localizedLabels.AppendFormat("<string id=\"MD_OPTIONS_LANGUAGE\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_OPTIONS_LANGUAGE")));
            localizedLabels.AppendFormat("<string id=\"MD_ABOUT_MESSAGE\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ABOUT_MESSAGE")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_LOADING_LANGUAGES\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_LOADING_LANGUAGES")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_ALL_FIELDS_ARE_MANDATORY\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_ALL_FIELDS_ARE_MANDATORY")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_COULD_NOT_CONNECT_TO_SERVER\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_COULD_NOT_CONNECT_TO_SERVER")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_INVALID_CREDENTIALS\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_INVALID_CREDENTIALS")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_DESKTOP_NOT_COMPATIBLE_WITH_SERVER\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_DESKTOP_NOT_COMPATIBLE_WITH_SERVER")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_CONNECTION_FAILURE\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_CONNECTION_FAILURE")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_CATALOGER_CONNECTION_FAILURE\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_CATALOGER_CONNECTION_FAILURE")));
            localizedLabels.AppendFormat("<string id=\"MD_WARNING_APP_DOWNGRADE_SCHEMA_CLEAR_WARNING\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_WARNING_APP_DOWNGRADE_SCHEMA_CLEAR_WARNING")));
            localizedLabels.AppendFormat("<string id=\"MD_NETWORK_STATUS_CONNECTED\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_NETWORK_STATUS_CONNECTED")));
            localizedLabels.AppendFormat("<string id=\"MD_NETWORK_STATUS_DISCONNECTED\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_NETWORK_STATUS_DISCONNECTED")));
            localizedLabels.AppendFormat("<string id=\"MD_WIP_VALIDATING_USER_DATA\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_WIP_VALIDATING_USER_DATA")));
            localizedLabels.AppendFormat("<string id=\"MD_WIP_CONFIGURING_SYSTEM\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_WIP_CONFIGURING_SYSTEM")));
            localizedLabels.AppendFormat("<string id=\"MD_WIP_RESYNCING_WITH_SERVER\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_WIP_RESYNCING_WITH_SERVER")));
            localizedLabels.AppendFormat("<string id=\"MD_WIP_MIGRATING_SCHEMA\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_WIP_MIGRATING_SCHEMA")));
            localizedLabels.AppendFormat("<string id=\"MD_DBERROR_DATABASE_FILES_MISSING\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_DBERROR_DATABASE_FILES_MISSING")));
            localizedLabels.AppendFormat("<string id=\"MD_MESSAGEBOX_TITLE_ALERT\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGEBOX_TITLE_ALERT")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_YES\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_YES")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_OK\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_OK")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_NO\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_NO")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_DELETE_CONFIRMATION\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_DELETE_CONFIRMATION")));
            localizedLabels.AppendFormat("<string id=\"MD_PROGRESSBAR_IMPORTING_FILES\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_PROGRESSBAR_IMPORTING_FILES")));

            localizedLabels.Append("</module>");
            #region Batch Cataloger Screen

            // No closing tag is written at the end of this region. The batchcataloger module stays
            // open through the cataloger screen strings, the named hierarchy values and the job
            // status strings, and it is closed just before the return. All of those entries
            // therefore land in this one module.
            localizedLabels.Append("<module name=\"batchcataloger\">");
            localizedLabels.AppendFormat("<string id=\"MD_PLEASE_SELECT_JOBS_TO_DELETE\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_PLEASE_SELECT_JOBS_TO_DELETE")));
            localizedLabels.AppendFormat("<string id=\"MD_DELETE_JOB_CONFIRMATION\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_DELETE_JOB_CONFIRMATION")));
            localizedLabels.AppendFormat("<string id=\"MD_DELETE_FILES_CONFIRMATION\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_DELETE_FILES_CONFIRMATION")));

            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_HEADER_CONFIRM\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_HEADER_CONFIRM")));
            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_HEADER_ERROR\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_HEADER_ERROR")));
            localizedLabels.AppendFormat("<string id=\"MD_JOBLIST_JOBNAME\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_JOBLIST_JOBNAME")));
            localizedLabels.AppendFormat("<string id=\"MD_JOBLIST_STATUS\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_JOBLIST_STATUS")));
            localizedLabels.AppendFormat("<string id=\"MD_JOBDETAILS_ORIGINAL\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_JOBDETAILS_ORIGINAL")));
            localizedLabels.AppendFormat("<string id=\"MD_JOBDETAILS_PREVIEW\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_JOBDETAILS_PREVIEW")));
            localizedLabels.AppendFormat("<string id=\"MD_JOBDETAILS_THUMBNAIL\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_JOBDETAILS_THUMBNAIL")));
            localizedLabels.AppendFormat("<string id=\"MD_JOBDETAILS_DESCRIPTION\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_JOBDETAILS_DESCRIPTION")));
            localizedLabels.AppendFormat("<string id=\"MD_JOBDETAILS_EXPIRYDATE\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_JOBDETAILS_EXPIRYDATE")));
            localizedLabels.AppendFormat("<string id=\"MD_JOBDETAILS_TARGETLOCATION\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_JOBDETAILS_TARGETLOCATION")));
            localizedLabels.AppendFormat("<string id=\"MD_JOBDETAILS_BUSINESSINFORMATION\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_JOBDETAILS_BUSINESSINFORMATION")));
            localizedLabels.AppendFormat("<string id=\"MD_JOBDETAILS_ASSETINFORMATION\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_JOBDETAILS_ASSETINFORMATION")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_DELTE_JOB\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_DELTE_JOB")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_NEW_JOB\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_NEW_JOB")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_REFRESH_JOBSTATUS\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_REFRESH_JOBSTATUS")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_RESYNC_DATA\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_RESYNC_DATA")));
            localizedLabels.AppendFormat("<string id=\"MD_TOOLTIP_JOBSTATUS_ERROR\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_TOOLTIP_JOBSTATUS_ERROR")));
            
            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_HEADER_RESYNC_CONFIRM\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_HEADER_RESYNC_CONFIRM")));
            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_RESYNC_ALERT\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_RESYNC_ALERT")));

            #endregion

            #region Cataloger Screen
            // The shared Save and Cancel values already sent under framework are repeated here
            // under batchcataloger.
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_SAVE_SHARED\" value=\"{0}\"/>", Save_LocalisedString);
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_SUBMIT\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_SUBMIT")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_CANCEL_SHARED\" value=\"{0}\"/>", Cancel_LocalisedString);
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_ADD_PREVIEWS\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_ADD_PREVIEWS")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_ADD_THUMBNAILS\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_ADD_THUMBNAILS")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_DROP_THUMBNAIL_HERE\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_DROP_THUMBNAIL_HERE")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_DROP_PREVIEW_HERE\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_DROP_PREVIEW_HERE")));

            localizedLabels.AppendFormat("<string id=\"MD_LABEL_JOB_NAME\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_JOB_NAME")));
            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_CHANGE_JOBNAME\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_CHANGE_JOBNAME")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_TARGETLOCATION_SELECT\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_TARGETLOCATION_SELECT")));
            
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_TARGETLOCATION_CREATESECTION\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_TARGETLOCATION_CREATESECTION")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_SELECT_SECTION\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_SELECT_SECTION")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_CREATESECTION_FORM\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_CREATESECTION_FORM")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_CREATESECTION_NAME\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_CREATESECTION_NAME")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_CREATESECTION_DONE\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_CREATESECTION_DONE")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_SECTION_ALREADY_EXIST\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_SECTION_ALREADY_EXIST")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_SELECT\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_SELECT")));

            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_ADD\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_ADD")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_SAVE_DATA\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_SAVE_DATA")));
            localizedLabels.AppendFormat("<string id=\"MD_INVALID_BUSINESSINFO_ERRORMESSAGE\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_INVALID_BUSINESSINFO_ERRORMESSAGE")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_ADD_PREVIEWS\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_ADD_PREVIEWS")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_ADD_THUMBNAILS\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_ADD_THUMBNAILS")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_ADD_FILES_ERROR\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_ADD_FILES_ERROR")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_ADD_PREVIEWS_ERROR_DETAIL\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_ADD_PREVIEWS_ERROR_DETAIL")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_ADD_THUMBNAILS_ERROR_DETAIL\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_ADD_THUMBNAILS_ERROR_DETAIL")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_UPLOAD_PREVIEWS_INFO\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_UPLOAD_PREVIEWS_INFO")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_UPLOAD_THUMBNAILS_INFO\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_UPLOAD_THUMBNAILS_INFO")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_SELECT_PREVIEWS_INFO\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_SELECT_PREVIEWS_INFO")));
            localizedLabels.AppendFormat("<string id=\"MD_LABEL_SELECT_THUMBNAILS_INFO\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_LABEL_SELECT_THUMBNAILS_INFO")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_SELECT_PREVIEWS\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_SELECT_PREVIEWS")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_SELECT_THUMBNAILS\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_BUTTON_SELECT_THUMBNAILS")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_ALL_FIELDS_ARE_MANDATORY\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_ALL_FIELDS_ARE_MANDATORY")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_COULD_NOT_CONNECT_TO_SERVER\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_COULD_NOT_CONNECT_TO_SERVER")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_LOADING_SECTIONS\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_LOADING_SECTIONS")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_LOADING_LANGUAGES\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_LOADING_LANGUAGES")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_CONNECTION_FAILURE\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_CONNECTION_FAILURE")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_CATALOGER_CONNECTION_FAILURE\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_CATALOGER_CONNECTION_FAILURE")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_JOB_NAME_IS_MANDATORY\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_JOB_NAME_IS_MANDATORY")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_JOB_NAME_SPECIALCHARS\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_JOB_NAME_SPECIALCHARS")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_TARGET_LOCATION_NOT_SET_FOR_ALL_ASSETS\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_TARGET_LOCATION_NOT_SET_FOR_ALL_ASSETS")));
            localizedLabels.AppendFormat("<string id=\"MD_ERROR_RETRIEVING_SECTION_HIERARCHY\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ERROR_RETRIEVING_SECTION_HIERARCHY")));
            localizedLabels.AppendFormat("<string id=\"MD_NETWORK_STATUS_CONNECTED\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_NETWORK_STATUS_CONNECTED")));
            localizedLabels.AppendFormat("<string id=\"MD_NETWORK_STATUS_DISCONNECTED\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_NETWORK_STATUS_DISCONNECTED")));

            localizedLabels.AppendFormat("<string id=\"MD_WIP_SAVING\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_WIP_SAVING")));
            localizedLabels.AppendFormat("<string id=\"MD_WIP_SUBMITTING\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_WIP_SUBMITTING")));
            localizedLabels.AppendFormat("<string id=\"MD_WIP_RESYNCING_WITH_SERVER\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_WIP_RESYNCING_WITH_SERVER")));
            localizedLabels.AppendFormat("<string id=\"MD_WIP_LOADING\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_WIP_LOADING")));
            localizedLabels.AppendFormat("<string id=\"MD_WIP_REFRESHING_STATUS\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_WIP_REFRESHING_STATUS")));
            localizedLabels.AppendFormat("<string id=\"MD_WIP_SAVING_BUSINESSINFORMATION\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_WIP_SAVING_BUSINESSINFORMATION")));

            localizedLabels.AppendFormat("<string id=\"MD_FR_BUTTON_SELECT\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_FR_BUTTON_SELECT")));
            localizedLabels.AppendFormat("<string id=\"MD_FR_ERROR_FACETSERIES_DATA_MANDATORY\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_FR_ERROR_FACETSERIES_DATA_MANDATORY")));

            // Month names and day initials use the resource key itself as the id, so changing an
            // id here also changes the key that is looked up.
            localizedLabels.AppendFormat("<string id=\"January_Shared\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "January_Shared")));
            localizedLabels.AppendFormat("<string id=\"Febuary_Shared\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "Febuary_Shared")));
            localizedLabels.AppendFormat("<string id=\"March_Shared\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "March_Shared")));
            localizedLabels.AppendFormat("<string id=\"April_Shared\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "April_Shared")));
            localizedLabels.AppendFormat("<string id=\"May_Shared\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "May_Shared")));
            localizedLabels.AppendFormat("<string id=\"June_Shared\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "June_Shared")));
            localizedLabels.AppendFormat("<string id=\"July_Shared\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "July_Shared")));
            localizedLabels.AppendFormat("<string id=\"August_Shared\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "August_Shared")));
            localizedLabels.AppendFormat("<string id=\"September_Shared\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "September_Shared")));
            localizedLabels.AppendFormat("<string id=\"October_Shared\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "October_Shared")));
            localizedLabels.AppendFormat("<string id=\"November_Shared\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "November_Shared")));
            localizedLabels.AppendFormat("<string id=\"December_Shared\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "December_Shared")));
            localizedLabels.AppendFormat("<string id=\"S_Shared\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "S_Shared")));
            localizedLabels.AppendFormat("<string id=\"M_Shared\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "M_Shared")));
            localizedLabels.AppendFormat("<string id=\"T_Shared\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "T_Shared")));
            localizedLabels.AppendFormat("<string id=\"W_Shared\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "W_Shared")));
            localizedLabels.AppendFormat("<string id=\"F_Shared\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "F_Shared")));
            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_FIELD_REQUIRED\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_FIELD_REQUIRED")));
            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_FIELD_PRECISION_ERROR\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_FIELD_PRECISION_ERROR")));
            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_MAXVALUE_EXCEED_ERROR\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_MAXVALUE_EXCEED_ERROR")));
            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_INTEGER_ERROR\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_INTEGER_ERROR")));
            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_INVALIDCHAR_ERROR\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_INVALIDCHAR_ERROR")));
            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_INVALIDFORMATCHARS_ERROR\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_INVALIDFORMATCHARS_ERROR")));
            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_LOWERTHANMINVALUE_ERROR\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_LOWERTHANMINVALUE_ERROR")));
            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_NEGATIVE_ERROR\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_NEGATIVE_ERROR")));
            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_SEPERATION_ERROR\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_SEPERATION_ERROR")));
            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_TOOLONG_ERROR\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_TOOLONG_ERROR")));
            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_TOOSHORT_ERROR\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_TOOSHORT_ERROR")));
            localizedLabels.AppendFormat("<string id=\"MD_CONFIRM_SAVE_BUSINESSINFO\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_CONFIRM_SAVE_BUSINESSINFO")));

            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_JOBNAME_ALREADY_EXISTS\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_JOBNAME_ALREADY_EXISTS")));
            localizedLabels.AppendFormat("<string id=\"MD_REPLACE_PREVIEW_FILES_CONFIRMATION\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_REPLACE_PREVIEW_FILES_CONFIRMATION")));
            localizedLabels.AppendFormat("<string id=\"MD_REPLACE_THUMBNAIL_FILES_CONFIRMATION\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_REPLACE_THUMBNAIL_FILES_CONFIRMATION")));
            localizedLabels.AppendFormat("<string id=\"MD_ORIGINAL_FILE_ALREADY_PRESENT\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_ORIGINAL_FILE_ALREADY_PRESENT")));
            // This entry, and the tree selection limit further down, read from the ALJSResource
            // set instead of ALResource.
            localizedLabels.AppendFormat("<string id=\"Cnfm_DeleteSelectedItems_shared\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALJSResource", TenantName, Language, "Cnfm_DeleteSelectedItems_shared")));
            localizedLabels.AppendFormat("<string id=\"MD_MESSAGE_ZERO_BYTE_FILE\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_MESSAGE_ZERO_BYTE_FILE")));
            #endregion

            #region Get NH Values from ListConfiguration
            // The facade is created with the session's own language, while the strings are looked
            // up in the Language argument of this call. The named hierarchy id comes from the
            // STATUS column of the list configuration. The display text ids of that hierarchy's
            // values are translated and appended into the still-open batchcataloger module.
            tmsfacadeObj = new NHFacade(session.SessionID, session.UserID, session.Tenant, session.Language);
            string listConfigNH = GetNHIDFromListConfiguration(session.Tenant);
            string NHValuesXML = "";
            tmsfacadeObj.GetNamedHierarchyValues(listConfigNH, false, ref NHValuesXML);
            AddNamedHierarchyLocalizedValues(session, Language, NHValuesXML, ref localizedLabels);
            #endregion
            localizedLabels.AppendFormat("<string id=\"MD_CATALOGER_JOBSTATUS_DRAFT\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_CATALOGER_JOBSTATUS_DRAFT")));
            localizedLabels.AppendFormat("<string id=\"MD_CATALOGER_JOBSTATUS_SUBMITTED\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_CATALOGER_JOBSTATUS_SUBMITTED")));
            localizedLabels.AppendFormat("<string id=\"MD_CATALOGER_JOBSTATUS_DROP_INPROGRESS\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_CATALOGER_JOBSTATUS_DROP_INPROGRESS")));
            // MD_JOB_INPROGRESS_DISPLAYTEXT is the id that UpdateJobStatusXmlWithLocalizedStatus
            // gives to every catalog job in status In-Progress, so that id has a matching string
            // in this module.
            localizedLabels.AppendFormat("<string id=\"MD_JOB_INPROGRESS_DISPLAYTEXT\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_JOB_INPROGRESS_DISPLAYTEXT")));
            localizedLabels.AppendFormat("<string id=\"MD_TOOLTIP_JOBSTATUS_INPROGRESS\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "MD_TOOLTIP_JOBSTATUS_INPROGRESS")));


            // Here the id sent to the client differs from the resource key. SelectAll_Shared,
            // ClearAll_Shared and Alert_MaxSelectCountExceeded_Shared are fetched but published as
            // MD_BUTTON_SELECTALL_SHARED, MD_BUTTON_CLEARALL_SHARED and
            // MD_TREESELECTION_MAXCNT_EXCEED.
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_SELECTALL_SHARED\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "SelectAll_Shared")));
            localizedLabels.AppendFormat("<string id=\"MD_BUTTON_CLEARALL_SHARED\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", TenantName, Language, "ClearAll_Shared")));
            localizedLabels.AppendFormat("<string id=\"MD_TREESELECTION_MAXCNT_EXCEED\" value=\"{0}\"/>", ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALJSResource", TenantName, Language, "Alert_MaxSelectCountExceeded_Shared")));

            // Closes the batchcataloger module that was opened before the batch cataloger region.
            localizedLabels.Append("</module>");

            return localizedLabels.ToString();
        }

        /// <summary>
        /// Returns exactly three strings in fixed order: the preview mount point from tenant
        /// settings, the cataloger address with an optional port, and the communication protocol.
        /// The registry value SecondaryCatalogerMachineIP only decides which mount point setting
        /// and which protocol fallback chain apply. In both branches the address is then
        /// overwritten from CatalogerMachineIP_For_ExternalAccess. The three values are told apart
        /// only by position, so the order of the Add calls is part of the result.
        /// </summary>
        public List<string> GetCatalogerInformation(Session session)
        {
            List<string> objdatalist = new List<string>();
            string strPreviewDir = "";
            string strProtocol = "";
            ALCommon fpsclassobj = new ALCommon();
            string strPrimaryCatalogerForDesktop = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "SecondaryCatalogerMachineIP");
            string strCatalogerInstalled = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "CatalogerInstalled");
            string strIsPrimaryCataloger = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "IsPrimaryCataloger");
            string strInternetAddrPortNo = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "InternetAddressPortNumber");

            // An empty or missing SecondaryCatalogerMachineIP selects the MOUNTPOINT setting; a
            // non-empty value selects SECONDARYCATALOGERMOUNTPOINT in the other branch.
            if (string.IsNullOrEmpty(strPrimaryCatalogerForDesktop))
            {
                fpsclassobj.GetTenantSetting(session.Tenant, "CONFIGURATION/CATALOGER/MOUNTPOINT", out strPreviewDir);
                strPrimaryCatalogerForDesktop = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "CatalogerMachineIP_For_ExternalAccess");
                // CommunicationProtocol_For_ExternalAccess wins when it is set. Only when it is
                // empty does the code fall back to an installation-specific Communication Protocol
                // value.
                strProtocol = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "CommunicationProtocol_For_ExternalAccess");
                if (string.IsNullOrEmpty(strProtocol))
                {
                    // A CatalogerInstalled value of exactly "1" reads the protocol from the
                    // top-level key. Any other value, including empty, reads it from the Cataloger
                    // subkey.
                    if (string.Compare(strCatalogerInstalled, "1") == 0)
                    {
                        strProtocol = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "Communication Protocol");
                    }
                    else
                        strProtocol = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\Cataloger", "Communication Protocol");
                }
            }
            else
            {
                // With a secondary address present, the mount point comes from
                // SECONDARYCATALOGERMOUNTPOINT. The external access address and protocol are read
                // exactly as in the other branch.
                fpsclassobj.GetTenantSetting(session.Tenant, "CONFIGURATION/CATALOGER/SECONDARYCATALOGERMOUNTPOINT", out strPreviewDir);
                strPrimaryCatalogerForDesktop = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "CatalogerMachineIP_For_ExternalAccess");
                strProtocol = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "CommunicationProtocol_For_ExternalAccess");
                if (string.IsNullOrEmpty(strProtocol))
                {
                    if (string.Compare(strCatalogerInstalled, "1") == 0)
                    {
                        // Fallback for this branch: CatalogerInstalled "1" together with
                        // IsPrimaryCataloger "1" reads the SecondaryCataloger subkey.
                        // CatalogerInstalled "1" with any other IsPrimaryCataloger reads the
                        // top-level key. CatalogerInstalled other than "1" also reads the
                        // SecondaryCataloger subkey.
                        if (string.Compare(strIsPrimaryCataloger, "1") == 0)
                        {
                            strProtocol = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\SecondaryCataloger", "Communication Protocol");
                        }
                        else
                            strProtocol = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "Communication Protocol");
                    }
                    else
                        strProtocol = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\SecondaryCataloger", "Communication Protocol");
                }
            }
            if (!strProtocol.Contains("://"))
            {
                strProtocol = "HTTP://";
            }
            {
                // When an internet port is configured, it is appended after a colon. Example:
                // address "host" and port "8080" give "host:8080". With no port the address is
                // returned alone, and an empty address with port 8080 gives ":8080".
                if (!string.IsNullOrEmpty(strInternetAddrPortNo))
                    strPrimaryCatalogerForDesktop = string.Format("{0}:{1}", strPrimaryCatalogerForDesktop, strInternetAddrPortNo);
                objdatalist.Add(strPreviewDir);
                objdatalist.Add(strPrimaryCatalogerForDesktop);
                objdatalist.Add(strProtocol);
            }
            return objdatalist;
        }

        /// <summary>
        /// Looks up the status of the named jobs with one request holding two searches. The first
        /// finds file notifications in Error status for those job names; the second finds catalog
        /// jobs with those names created by the session's user. jobNames is a comma-separated list
        /// of entries shaped name$JBID$id. When the search hands back its XML through errorMessage,
        /// the result gets localized status ids and job ids, then LINK elements, and is returned.
        /// Every other outcome, including any exception, returns an empty string.
        /// </summary>
        public string GetJobStatus(Session session, string jobNames)
        {
            SearchConfiguration objSearchConfig = null;
            StringBuilder searchXML = new StringBuilder();
            StringBuilder commaSeperatedJobNames = new StringBuilder();
            string fileNotificationXML = "";
            string errorMessage = "";
            // A comma inside a job name must arrive as $ALCOMMA$, because the split on commas
            // happens before those markers are turned back into commas.
            string[] arrJobNames = jobNames.Split(',');
            string jobIDString = null;
                string jobIDStr = null;
            System.Collections.Specialized.StringDictionary dict_Jobname_DcJobID = new System.Collections.Specialized.StringDictionary();
            string DELIMITER = "$JBID$";
            try
            {
                for (int i = 0; i < arrJobNames.Length; i++)
                {
                    // Example: "A$ALCOMMA$B$JBID$42,C$JBID$7" splits into "A$ALCOMMA$B$JBID$42"
                    // and "C$JBID$7". The first becomes "A,B$JBID$42", which gives id "42" and
                    // name "A,B"; the second gives id "7" and name "C".
                    if (arrJobNames[i].IndexOf("$ALCOMMA$") >= 0)
                    {
                        arrJobNames[i] = arrJobNames[i].Replace("$ALCOMMA$", ",");
                    }
                    // An encoded apostrophe "&#39;" is doubled to "&#39;&#39;" before the name is
                    // split out, so it appears doubled both in the dictionary key and in the
                    // search value.
                    if (arrJobNames[i].IndexOf("&#39;") >= 0)
                    {
                        arrJobNames[i] = arrJobNames[i].Replace("&#39;", "&#39;&#39;");
                    }
                    jobIDStr = arrJobNames[i];
                    // Everything after the first $JBID$ becomes the id, and everything before it
                    // becomes the name. In an entry without the delimiter, IndexOf returns -1 and
                    // one of the two Substring calls throws. The catch below then turns the whole
                    // call into an empty result.
                    jobIDString = jobIDStr.Substring(jobIDStr.IndexOf(DELIMITER) + DELIMITER.Length);//this will give id
                    jobIDStr = jobIDStr.Substring(0, jobIDStr.IndexOf(DELIMITER));//this will give name
                    // StringDictionary treats keys case-insensitively, and the upper-cased name is
                    // stored as the key. The first id seen for a name is kept and later duplicates
                    // are ignored. The annotation step later matches the JOBNAME values in the
                    // result against these keys.
                    if (!dict_Jobname_DcJobID.ContainsKey(jobIDStr.ToUpper()))
                    {
                        dict_Jobname_DcJobID.Add(jobIDStr.ToUpper(), jobIDString);
                    }
                    // Literal single quotes are doubled before the name is wrapped in single
                    // quotes, so the IN list keeps one quoted value per job. Example: O'Neil
                    // becomes 'O''Neil'. The doubled name then passes through
                    // TrimAndReplaceSpecialChars.
                    jobIDStr = jobIDStr.Replace("'", "''");
                    commaSeperatedJobNames.Append("'" + ALCommon.TrimAndReplaceSpecialChars(jobIDStr) + "'");
                    // Commas go only between entries, so jobNames "A$JBID$1,B$JBID$2" gives the
                    // list 'A','B'. An empty jobNames still yields one entry, and its missing
                    // delimiter throws as described above.
                    if (i != arrJobNames.Length - 1)
                    {
                        commaSeperatedJobNames.Append(",");
                    }
                }

                //Constructing XML Query to retrieve status.
                searchXML.Append("<SEARCHCOLLECTION>");

                // One SESSIONINFO element, shared by both searches, carries the session's
                // language, tenant, user id and session id, inserted as they are into
                // single-quoted attributes.
                searchXML.Append("<SESSIONINFO Language='" + session.Language + "' TenantName='" + session.Tenant + "' UserID='" + session.UserID + "' SessionID='" + session.SessionID + "'/>");
                #region FileNotification

                // First search: FILENOTIFICATION records whose job name matches any listed name,
                // ignoring case, and whose status is Error. The two filters are joined by the
                // explicit (1 AND 2) combination. Results are capped at 1000, no authorization
                // check is requested, and CATALOGJOBID, JOBNAME and STATUS are selected.
                searchXML.Append("<SEARCH>");
                searchXML.Append("<TARGETOBJECT>FILENOTIFICATION</TARGETOBJECT>");
                searchXML.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                searchXML.Append("<MAXRESULTSIZE>1000</MAXRESULTSIZE>");
                searchXML.Append("<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>");
                searchXML.Append("<TARGETENTITY>");
                searchXML.Append("<PRIVILEGENAME>READ</PRIVILEGENAME>");
                searchXML.Append("<FILTERLIST>");
                searchXML.Append("<FILTER>");
                searchXML.Append("<FILTERID>1</FILTERID>");
                searchXML.Append("<EXPRESSION>JOBNAME</EXPRESSION>");
                searchXML.Append("<OPERATOR>IN</OPERATOR>");
                searchXML.Append("<EXPRESSIONVALUE>(" + commaSeperatedJobNames.ToString() + ")</EXPRESSIONVALUE>");
                searchXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                searchXML.Append("</FILTER>");
                searchXML.Append("<FILTER>");
                searchXML.Append("<FILTERID>2</FILTERID>");
                searchXML.Append("<EXPRESSION>STATUS</EXPRESSION>");
                searchXML.Append("<OPERATOR>IN</OPERATOR>");
                searchXML.Append("<EXPRESSIONVALUE>('Error')</EXPRESSIONVALUE>");
                searchXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                searchXML.Append("</FILTER>");
                //Also Only Consider Error Status for File Notification
                searchXML.Append("<FILTERCOMBINATION>(1 AND 2)</FILTERCOMBINATION>");

                searchXML.Append("</FILTERLIST>");
                searchXML.Append("<SELECTLIST>");
                searchXML.Append("<EXPRESSION>");
                searchXML.Append("<FIELDNAME>CATALOGJOBID</FIELDNAME>");
                searchXML.Append("<ALIAS>CATALOGJOBID</ALIAS>");
                searchXML.Append("</EXPRESSION>");
                searchXML.Append("<EXPRESSION>");
                searchXML.Append("<FIELDNAME>JOBNAME</FIELDNAME>");
                searchXML.Append("<ALIAS>JOBNAME</ALIAS>");
                searchXML.Append("</EXPRESSION>");
                searchXML.Append("<EXPRESSION>");
                searchXML.Append("<FIELDNAME>STATUS</FIELDNAME>");
                searchXML.Append("<ALIAS>STATUS</ALIAS>");
                searchXML.Append("</EXPRESSION>");
                searchXML.Append("</SELECTLIST>");
                searchXML.Append("</TARGETENTITY>");
                searchXML.Append("</SEARCH>");

                #endregion

                #region CatalogJob

                //Search For Catalog Job
                searchXML.Append("<SEARCH>");
                // Second search: CATALOGJOB records with any listed name whose creator is the
                // session user, reached through the CATALOGJOB_CREATOR relationship. No
                // FILTERCOMBINATION is written for these two filters. Results are sorted by
                // SUBMITTIME ascending and capped at 1000.
                searchXML.Append("<TARGETOBJECT>CATALOGJOB</TARGETOBJECT>");
                searchXML.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                searchXML.Append("<MAXRESULTSIZE>1000</MAXRESULTSIZE>");
                searchXML.Append("<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>");
                searchXML.Append("<TARGETENTITY>");
                searchXML.Append(@"<SORTLIST>
					                <SORTEXPRESSION>
						                <SORTORDER>ASC</SORTORDER>
						                <COLUMNNAME>SUBMITTIME</COLUMNNAME>
					                </SORTEXPRESSION>
				                </SORTLIST>");
                searchXML.Append("<PRIVILEGENAME>READ</PRIVILEGENAME>");
                searchXML.Append("<FILTERLIST>");

                //Filter Criteria 1
                searchXML.Append("<FILTER>");
                searchXML.Append("<FILTERID>1</FILTERID>");
                searchXML.Append("<EXPRESSION>JOBNAME</EXPRESSION>");
                searchXML.Append("<OPERATOR>IN</OPERATOR>");
                searchXML.Append("<EXPRESSIONVALUE>(" + commaSeperatedJobNames.ToString() + ")</EXPRESSIONVALUE>");
                searchXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                searchXML.Append("</FILTER>");

                searchXML.Append("<FILTER>");
                searchXML.Append("<FILTERID>2</FILTERID>");
                searchXML.Append("<EXPRESSION>USERID</EXPRESSION>");
                searchXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
                searchXML.AppendFormat("<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>", session.UserID);
                searchXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                searchXML.Append("<RELATIONSHIPNAME>CATALOGJOB_CREATOR</RELATIONSHIPNAME>");
                searchXML.Append("</FILTER>");

                
                searchXML.Append("</FILTERLIST>");
                searchXML.Append("<SELECTLIST>");
                searchXML.Append("<EXPRESSION>");
                searchXML.Append("<FIELDNAME>CATALOGJOBID</FIELDNAME>");
                searchXML.Append("<ALIAS>CATALOGJOBID</ALIAS>");
                searchXML.Append("</EXPRESSION>");
                searchXML.Append("<EXPRESSION>");
                searchXML.Append("<FIELDNAME>JOBNAME</FIELDNAME>");
                searchXML.Append("<ALIAS>JOBNAME</ALIAS>");
                searchXML.Append("</EXPRESSION>");
                searchXML.Append("<EXPRESSION>");
                searchXML.Append("<FIELDNAME>STATUS</FIELDNAME>");
                searchXML.Append("<ALIAS>STATUS</ALIAS>");
                searchXML.Append("</EXPRESSION>");

                searchXML.Append(@"<EXPRESSION>
                                        <FIELDNAME>TYPEOFJOB</FIELDNAME>
                                        <ALIAS>TYPEOFJOB</ALIAS>
                                  </EXPRESSION>");

                // TOTALASSETS and NOOFPROCESSEDASSETS become the DIGITALASSETCOUNT and
                // FILECATALOGCOUNT attributes in UpdateJobStatusXmlWithLocalizedStatus, which
                // reads both without a null check.
                searchXML.Append(@"<EXPRESSION>
                                        <FIELDNAME>TOTALASSETS</FIELDNAME>
                                        <ALIAS>TOTALASSETS</ALIAS>
                                  </EXPRESSION>
                                  <EXPRESSION>
                                        <FIELDNAME>NOOFPROCESSEDASSETS</FIELDNAME>
                                        <ALIAS>NOOFPROCESSEDASSETS</ALIAS>
                                  </EXPRESSION>
                                  <EXPRESSION>
                                        <FIELDNAME>SUBMITTIME</FIELDNAME>
                                        <ALIAS>SUBMITTIME</ALIAS>
                                  </EXPRESSION>");

                searchXML.Append("</SELECTLIST>");
                // The processing details relationship adds PROCESSINGSTATUS under each job.
                // AddLinksToErrorJobs checks for CATALOGJOB_PROCESSINGDETAILS/CATALOGJOBDETAILS to
                // choose which page a link opens. AppendFormat with no arguments works here
                // because the text contains no braces.
                searchXML.AppendFormat(@"<RELATIONSHIP NAME='CATALOGJOB_PROCESSINGDETAILS'>
                                        <SELECTLIST>
                                          <EXPRESSION>
                                            <FIELDNAME>PROCESSINGSTATUS</FIELDNAME>
                                            <ALIAS>PROCESSINGSTATUS</ALIAS>
                                          </EXPRESSION>              
                                        </SELECTLIST>
                                      </RELATIONSHIP>");
                searchXML.Append("</TARGETENTITY>");
                searchXML.Append("</SEARCH>");
                #endregion

                searchXML.Append("</SEARCHCOLLECTION>");

                // The combined search runs under the session's credentials through
                // SearchConfiguration.GetHierarchialDataEx.
                objSearchConfig = new SearchConfiguration(session.SessionID, session.UserID, session.Tenant, session.Language);

                fileNotificationXML = objSearchConfig.GetHierarchialDataEx(searchXML.ToString(), ref errorMessage);

                // The result is used only when the returned string is null or empty and
                // errorMessage is not; errorMessage is then read as the search result XML. A
                // non-empty return value goes straight to the empty-string result.
                if (string.IsNullOrEmpty(fileNotificationXML))
                {
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        //Appending Translated Status
                        UpdateJobStatusXmlWithLocalizedStatus(session, dict_Jobname_DcJobID, ref errorMessage);
                        // Localization runs before linking, and each step parses the string again.
                        // Example: a catalog job in status In-Progress first gets
                        // JOBSTATUSDISPLAYTEXTID MD_JOB_INPROGRESS_DISPLAYTEXT, then a LINK to the
                        // job details page.
                        errorMessage = AddLinksToErrorJobs(session, errorMessage);
                        return errorMessage;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached after any exception from building the list, searching, annotating or
            // linking, and whenever the search gives no usable result.
            return "";
        }
        /// <summary>
        /// Adds a LINK child to each file notification in Error status and each catalog job in
        /// Error or In-Progress status, then returns the document's InnerXml. Each link holds a
        /// page URL encoded by ALSolutionCommon.EncodeURLForResponseRedirects.
        /// FILENOTIFICATIONCOLLECTION and CATALOGJOBCOLLECTION must both exist under the root with
        /// a TotalRecordCount attribute. If either is missing, a NullReferenceException reaches
        /// GetJobStatus, which then returns an empty string.
        /// </summary>
        private string AddLinksToErrorJobs(Session session, string SearchResultXml)
        {
            XmlDocument wis_doc = new XmlDocument();
            XmlElement link = null;
            XmlNode jobid_node = null;
            string encodedURL = "";
            XmlNode jobtype_node = null, processingStatus = null;

            XmlNode FileNotificationCollection_node=null;
            XmlNode CatalogJobCollection_node = null;
            wis_doc.LoadXml(SearchResultXml);
            Welbeza.Solutions.ALSolutionCommon objsc = new Welbeza.Solutions.ALSolutionCommon();

            string errorURL, inProgressURL;

            // The placeholders are {0} user id, {1} language and {2} tenant, and the tenant also
            // starts the path. Example: tenant t1, user 5 and language English give
            // /t1/DAM/ASPX/DAM_JobError.aspx?UserID=5&Language=English&TenantName=t1&SolutionName=DAM.
            // The details URL differs only in the page name.
            errorURL = string.Format("/{2}/DAM/ASPX/DAM_JobError.aspx?UserID={0}&Language={1}&TenantName={2}&SolutionName=DAM", session.UserID, session.Language, session.Tenant);
            inProgressURL = string.Format("/{2}/DAM/ASPX/DAM_JobDetails.aspx?UserID={0}&Language={1}&TenantName={2}&SolutionName=DAM", session.UserID, session.Language, session.Tenant);

            FileNotificationCollection_node = wis_doc.DocumentElement.SelectSingleNode("FILENOTIFICATIONCOLLECTION");
            CatalogJobCollection_node = wis_doc.DocumentElement.SelectSingleNode("CATALOGJOBCOLLECTION");

            //Adding the link only when the length is more than 0
            if (FileNotificationCollection_node.Attributes["TotalRecordCount"].Value != "0")
            {
                // A TotalRecordCount of "0" skips the collection. The XPath comparison is
                // case-sensitive, so only a STATUS of exactly Error gets a link, even though the
                // search matched status ignoring case.
                XmlNodeList errorFileNotfication_node_list = FileNotificationCollection_node.SelectNodes("FILENOTIFICATION[STATUS = 'Error']");
                if (errorFileNotfication_node_list.Count > 0)
                {
                    foreach (XmlNode errorFile_node in errorFileNotfication_node_list)
                    {
                        jobid_node = errorFile_node.SelectSingleNode("NOTIFICATIONID");
                        // File notifications are linked by their NOTIFICATIONID, which is passed
                        // in the CatalogJobID parameter with ApplicationName FILENOTIFICATION;
                        // each notification must have that child.
                        encodedURL = string.Format("{0}&CatalogJobID={1}&ApplicationName=FILENOTIFICATION", errorURL, jobid_node.InnerText);

                        encodedURL = objsc.EncodeURLForResponseRedirects(encodedURL);

                        link = wis_doc.CreateElement("LINK");
                        link.InnerText = encodedURL;

                        errorFile_node.AppendChild(link);

                    }
                }
            }
            if (CatalogJobCollection_node.Attributes["TotalRecordCount"].Value != "0")
            {
                // The XPath status comparison is case-sensitive, so only the exact spellings Error
                // and In-Progress get a link.
                XmlNodeList errorCatalogJobCollection_node_list = CatalogJobCollection_node.SelectNodes("CATALOGJOB[STATUS = 'Error' or STATUS = 'In-Progress']");               

                foreach (XmlNode errorCatalogJob_node in errorCatalogJobCollection_node_list)
                {
                    jobid_node = errorCatalogJob_node.SelectSingleNode("CATALOGJOBID");
                    // How the page is chosen: a job with no
                    // CATALOGJOB_PROCESSINGDETAILS/CATALOGJOBDETAILS node and a status other than
                    // In-Progress gets the error page. Every In-Progress job, and every job with
                    // processing details, gets the job details page. Example: an Error job without
                    // details links to DAM_JobError.aspx, and an Error job with details links to
                    // DAM_JobDetails.aspx.
                    processingStatus = errorCatalogJob_node.SelectSingleNode("CATALOGJOB_PROCESSINGDETAILS/CATALOGJOBDETAILS");
                    XmlNode status_node = errorCatalogJob_node.SelectSingleNode("STATUS");
                    if ((processingStatus == null && status_node != null && string.Compare(status_node.InnerText, "In-Progress", true) != 0)
                        || (jobtype_node != null && (string.Compare(jobtype_node.Value, "COPY", true) == 0 || string.Compare(jobtype_node.Value, "MOVE", true) == 0)))
                    {
                        encodedURL = string.Format("{0}&CatalogJobID={1}&ApplicationName=CATALOGER", errorURL, jobid_node.InnerText);
                    }
                    else
                    {
                        encodedURL = string.Format("{0}&CatalogJobID={1}&ApplicationName=CATALOGER", inProgressURL, jobid_node.InnerText);
                    }

                    encodedURL = objsc.EncodeURLForResponseRedirects(encodedURL);

                    link = wis_doc.CreateElement("LINK");
                    link.InnerText = encodedURL;

                    errorCatalogJob_node.AppendChild(link);

                }
            }
            return wis_doc.InnerXml.ToString();
        }

        /// <summary>
        /// Exposes ALSolutionCommon.EncodeURLForResponseRedirects remotely; it is the same encoding
        /// AddLinksToErrorJobs applies to its links.
        /// </summary>
        public string EncodeURLForResponseRedirects(string url)
        {
            Welbeza.Solutions.ALSolutionCommon objSc = new Welbeza.Solutions.ALSolutionCommon();
            url = objSc.EncodeURLForResponseRedirects(url);
            return url;
        }

        /// <summary>
        /// Reverses the link encoding for one parameter. It keeps the URL up to "Param=", decrypts
        /// the value that follows, renames SessionID= to OldSessionID= inside it, and appends the
        /// result. Anything from the next "&amp;" after the value onward is dropped. Example:
        /// "p.aspx?Param=X&amp;k=1" keeps "p.aspx?", decrypts "X" and discards "&amp;k=1". A URL
        /// without "Param=" makes the first Substring throw, because IndexOf returns -1.
        /// </summary>
        public string DecodeURLForResponseRedirects(string url)
        {
            Welbeza.Solutions.ALSolutionCommon objALSolutionCommon = new Welbeza.Solutions.ALSolutionCommon();
            string decodeStr = null;
            // Only the first occurrence of "Param=" is used, both for the kept prefix and for the
            // start of the value.
            string redirectURL = url.Substring(0, url.IndexOf("Param="));
            // Adding 6 skips the six characters of "Param=", so the value starts right after the
            // equals sign.
            int startIndex = url.IndexOf("Param=") + 6;
            int endIndex = url.IndexOf("&", startIndex);
            // startIndex is at least 6, so endIndex is either -1 when no "&" follows or a real
            // position. The > 0 test therefore separates "last parameter" from "more parameters
            // follow".
            if (endIndex > 0)
            {
                decodeStr = url.Substring(startIndex, endIndex - startIndex);

            }
            else
            {
                decodeStr = url.Substring(startIndex);
            }

            decodeStr = objALSolutionCommon.DecryptURL(decodeStr);
            // Every SessionID= in the decrypted text is renamed, so the session id it carried
            // reaches the target page under the OldSessionID name.
            decodeStr = decodeStr.Replace("SessionID=", "OldSessionID=");
            url = string.Format("{0}{1}", redirectURL, decodeStr);
            return url;
        }

        #region Manage Facets Section

        /// <summary>
        /// To Get the list of digital assets and Localization string used in Manage Associated facets.
        /// </summary>
        public FacetAssociationInfo GetFacetList(Session InitObj)
        {
            // For the DIGITALASSET entity, collects one FacetForm per associated facet type with
            // its form configuration and relationship name. It also returns the accumulated named
            // hierarchy XML, the searchable facet list and a localization document. The
            // localization document starts as one empty language element per tenant language, and
            // GetFacetForm and AddLocalizationStrings add string entries to those elements during
            // the loop. The named hierarchy XML is one growing string that opens here, grows with
            // each facet and is closed after the loop.
            XmlDocument kXmlDoc = null;
            XmlNodeList kNewNodeList = null;
            TMFacade objTMFacade = null;

            string FacetNames = "";
            string facetNameList = "";
            string associatedEntityRelationXML = "";
            string SessionID = InitObj.SessionID;
            string UserID = InitObj.UserID;
            string Tenant = InitObj.Tenant;
            string Language = InitObj.Language;
            //Entity Name
            string mEntityName = "DIGITALASSET";
            //Solution Name
            string SolutionName = "DAM";
            string SolutionNameforForm = "DAM";
            //Action
            string ActionforForm = "EDIT";
            //Entity Unique ID Field Name
            string UniqueIDFieldName = "DIGITALASSETID";
            //Display Context
            string DisplayContext = "2";
            string NodeDataType = null;
            string assetCollectionXML = "";
            string namedHeirarchyXML = "";
            string multiSelectSeparator = null;
            string localizedStringsXML = null;
            XDocument xDocResult = null;
            FacetAssociationInfo objAssociationInfo = new FacetAssociationInfo();
            objAssociationInfo.FacetFormList = new List<FacetForm>();
            // Stored in the class field because GetFacetSeriesNH later reads it through
            // GetNamedHeirarchyByNHID; creating it before the loop makes it available for every
            // facet.
            tmsfacadeObj = new NHFacade(SessionID, UserID, Tenant, Language);

            //Root XML tag for NHCollection Initial string
            namedHeirarchyXML = "<NAMEDHIERARCHYCOLLECTION>";
            try
            {

                string filepath = ALCommon.GetTenantXMLPath_Default(Tenant);
                xDocResult = XDocument.Load(new StreamReader(filepath));

                XElement xEle_LangList = xDocResult.Root.Element("LANGUAGELIST");
                IEnumerable<XElement> xEles_Language = xEle_LangList.Elements("LANGUAGE");

                // The skeleton holds only each language's NAME value, with no strings yet. The XML
                // declaration written here is dropped later, because only the root element is
                // serialized.
                StringBuilder xml = new StringBuilder("<?xml version='1.0' encoding='utf-8'?>");
                xml.Append("<localization>");

                foreach (XElement xele_Language in xEles_Language)
                {
                    var culturename = xele_Language.Element("NAME").Value;
                    xml.AppendFormat("<language name='{0}'>", culturename);
                    xml.Append("</language>");
                }
                xml.Append("</localization>");
                localizedStringsXML = xml.ToString();
                // Reparsed into an XDocument so that the language elements can be changed in
                // place, which the facet methods rely on.
                xDocResult = XDocument.Parse(localizedStringsXML);


                if (!string.IsNullOrEmpty(mEntityName))
                {
                    // GetAssociatedSchemaByName returns the FACET types related to the entity
                    // through associatedEntityRelationXML. An empty string means there are no
                    // associations, and the form list stays empty.
                    objTMFacade = new TMFacade(SessionID, UserID, Tenant, Language);

                    //Geting Associated facets from Entity Relation;
                    objTMFacade.GetAssociatedSchemaByName("ENTITY", mEntityName, "FACET", "DESCENDENT", out associatedEntityRelationXML);

                    //For Lookups no associations are present
                    if (!string.IsNullOrEmpty(associatedEntityRelationXML))
                    {
                        // Every TYPE element anywhere in that XML becomes one facet form, in
                        // document order.
                        kXmlDoc = new XmlDocument();
                        kXmlDoc.LoadXml(associatedEntityRelationXML);

                        //Getting List of 'TYPE' nodes
                        kNewNodeList = kXmlDoc.SelectNodes("descendant::TYPE");

                        // Assigned to the field because GetFacetSeriesNH calls its
                        // GetNamedHeirarchyByNHID. PopulateSearchTableListforFacetAssociation
                        // builds the facet name list from the whole association document.
                        objDAMCommonFunctions = new DAMCommonFunctions(SessionID, UserID, Tenant, Language, SolutionName);
                        facetNameList = objDAMCommonFunctions.PopulateSearchTableListforFacetAssociation(kXmlDoc.DocumentElement);

                        // Elements() is lazy, so this sequence yields the current language
                        // elements of xDocResult each time it is enumerated, and strings added
                        // through it go straight into xDocResult.
                        IEnumerable<XElement> xEles_Languages = xDocResult.Root.Elements("language");

                        //Iterating kNewNodeList
                        foreach (XmlNode kNewXMLNode in kNewNodeList)
                        {
                            // Each TYPE needs a TYPENAME child and a RelationshipName attribute; a
                            // missing one throws, and through the catch below it ends the whole
                            // call.
                            FacetNames = kNewXMLNode.SelectSingleNode("TYPENAME").InnerText;
                            // The string returned by PrepareFormConfigXmlforFacetAssociation is
                            // stored as FormConfigXML, and GetFacetForm treats it as a file path
                            // whose contents replace it. assetCollectionXML and namedHeirarchyXML
                            // are passed by reference, so this call can extend them.
                            NodeDataType = objDAMCommonFunctions.PrepareFormConfigXmlforFacetAssociation(kNewXMLNode, ActionforForm, mEntityName,
                                UniqueIDFieldName, DisplayContext, SolutionNameforForm, ref assetCollectionXML, ref namedHeirarchyXML);

                            FacetForm facetForm = new FacetForm();
                            facetForm.Name = FacetNames;
                            XmlAttribute xmlAtrr = kNewXMLNode.Attributes["RelationshipName"];
                            facetForm.RelationshipName = xmlAtrr.InnerText;
                            facetForm.FormConfigXML = NodeDataType;

                            // GetFacetForm may append named hierarchies to namedHeirarchyXML and
                            // strings to the language elements; it returns the same FacetForm with
                            // its configuration loaded.
                            facetForm = GetFacetForm(facetForm, SolutionNameforForm,Tenant, ref namedHeirarchyXML, ref xEles_Languages);

                            objAssociationInfo.FacetFormList.Add(facetForm);
                        }


                    }
                }

                // Set even when no associations exist, in which case the list stays empty.
                objAssociationInfo.FacetNameList = facetNameList;

                ALCommon obj = new ALCommon();
                multiSelectSeparator = obj.MultiSelectSeparator(Tenant);

                //Append Multiselect data separator for checkbox 
                namedHeirarchyXML += "<MultiSelectSeparator>" + multiSelectSeparator + "</MultiSelectSeparator>";
                // The closing tag is written only here, after the separator element. While the
                // loop runs the collection is unterminated, so AddLocalizationStrings closes a
                // copy itself before parsing it.
                namedHeirarchyXML += "</NAMEDHIERARCHYCOLLECTION>";
                objAssociationInfo.NamedHeirarchyXML = namedHeirarchyXML;
                // Root.ToString() serializes the localization element, now holding every string
                // added during the loop, without the XML declaration.
                localizedStringsXML = xDocResult.Root.ToString();
                objAssociationInfo.LocalizationXML = localizedStringsXML;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return objAssociationInfo;
        }

        /// <summary>
        /// Loads the form configuration of a facet and adds its named hierarchies and localization strings.
        /// </summary>
        private FacetForm GetFacetForm(FacetForm FacetFormObj,
            string SolutionNameforForm,string TenantName, ref string NamedHeirarchyXML, ref IEnumerable<XElement> xEles_Language)
        {
            // On entry, FormConfigXML holds a file path. If that file exists, its full text
            // replaces the path; otherwise the property becomes an empty string. The reader is
            // closed explicitly after ReadToEnd.
            string FormConfigXML = "";
            if (System.IO.File.Exists(FacetFormObj.FormConfigXML))
            {
                StreamReader kxmlreader = new StreamReader(FacetFormObj.FormConfigXML);
                FormConfigXML = kxmlreader.ReadToEnd();
                kxmlreader.Close();
            }

            FacetFormObj.FormConfigXML = FormConfigXML;

            // The facet series step runs only when a configuration was loaded from the file.
            if (FormConfigXML != "")
            {
                //Since Type details are extended the NH XML Construction will be diffent from normal process
                NamedHeirarchyXML = GetFacetSeriesNH(FormConfigXML, SolutionNameforForm, TenantName, NamedHeirarchyXML);

                
            }
            // AddLocalizationStrings is called even when the configuration is empty.
            // XDocument.Parse throws on empty text, so a missing configuration file ends
            // GetFacetList with an XmlException.
            AddLocalizationStrings(FormConfigXML, TenantName, NamedHeirarchyXML, ref xEles_Language);
            return FacetFormObj;
        }

        /// <summary>
        /// Add a localization Strings from the 'ActionForm' and 'NH xml'
        /// </summary>
        private void AddLocalizationStrings(string FormConfigXML, string TenantName,
            string NamedHeirarchyXML, ref IEnumerable<XElement> xEles_Language)
        {
            // For one facet form and every language element, adds a string entry for each
            // DisplayTextID the method finds. Ids come from the form's elements, from named
            // hierarchy tree nodes linked to those elements, and from Item children of dropdown,
            // checkbox and radio button elements. Before adding, each path looks for an existing
            // string with the same id in that language, so each id appears at most once per
            // language however many facets use it. Values come from the ALResource set for that
            // language's name.
            XElement xele_localizedString = null;
            string str_string = null;
            string resourceValue_Original = "";

            string DisplayTextID = null;
            string cName = null;
            string NamedHeirarchyID = null;
            XPathDocument doc = null;
            XPathNavigator xav_root = null;
            XPathNodeIterator xav_iter = null;

            string xml = null;
            string isNamedHeirarchy = null;
            string uiType = null;
            // GetFacetList keeps the collection unclosed while facets are processed, so a closed
            // copy is made for parsing. Example:
            // "<NAMEDHIERARCHYCOLLECTION><TreeNodes>…</TreeNodes>" gets
            // "</NAMEDHIERARCHYCOLLECTION>" appended, and the caller's string is not changed.
            if (NamedHeirarchyXML.IndexOf("</NAMEDHIERARCHYCOLLECTION>") == -1)
                xml = string.Format("{0}{1}", NamedHeirarchyXML, "</NAMEDHIERARCHYCOLLECTION>");
            else
                xml = NamedHeirarchyXML;
            doc = new XPathDocument(new StringReader(xml));
            xav_root = doc.CreateNavigator();

            XDocument doc_FormConfigXML = XDocument.Parse(FormConfigXML);
            XElement xele_Root_FormConfigXML = doc_FormConfigXML.Root;
            var eles_tag_DisplayTextID_FormConfigXML = xele_Root_FormConfigXML.XPathSelectElements("//*");


            foreach (XElement xele_Properties_FormConfigXML in eles_tag_DisplayTextID_FormConfigXML)
            {
                // The flag and the UI type are reset for each form element, so values from the
                // previous element do not carry over.
                isNamedHeirarchy = "FALSE";
                uiType = "";
                DisplayTextID = "";
                if (xele_Properties_FormConfigXML.Attribute("ISNAMEDHIERARCHY") != null && !string.IsNullOrEmpty(xele_Properties_FormConfigXML.Attribute("ISNAMEDHIERARCHY").Value))
                    isNamedHeirarchy = xele_Properties_FormConfigXML.Attribute("ISNAMEDHIERARCHY").Value;
                // A non-empty NAMEDHIERARCHYID turns the flag on even when ISNAMEDHIERARCHY says
                // otherwise.
                if (xele_Properties_FormConfigXML.Attribute("NAMEDHIERARCHYID") != null && !string.IsNullOrEmpty(xele_Properties_FormConfigXML.Attribute("NAMEDHIERARCHYID").Value))
                    isNamedHeirarchy = "TRUE";

                if (xele_Properties_FormConfigXML.Attribute("UIType") != null)
                    uiType = xele_Properties_FormConfigXML.Attribute("UIType").Value;

                //Iterating through localized Language
                XElement xele_Language = null;
                // xEles_Language is a lazy sequence, so Count() and ElementAt(i) walk it again on
                // each pass; the elements returned are the live ones inside GetFacetList's
                // document.
                for (int i = 0; i < xEles_Language.Count(); i++)
                {
                    xele_Language = xEles_Language.ElementAt(i);
                    cName = null;
                    if (xele_Properties_FormConfigXML.Attribute("DisplayTextID") != null)
                        DisplayTextID = xele_Properties_FormConfigXML.Attribute("DisplayTextID").Value;

                    // The language name is the name attribute from GetFacetList's skeleton, and it
                    // is used as the culture for the resource lookup.
                    cName = xele_Language.Attribute("name").Value;
                    //Adding Localization Strings of nodes with NH flag as false
                    if (!(string.IsNullOrEmpty(DisplayTextID)) && xele_Language.XPathSelectElement("string[@id='" + DisplayTextID + "']") == null)
                    {
                        // Element-level ids are added when present and not yet stored for this
                        // language. Example: two facets whose fields share DisplayTextID X produce
                        // a single string entry with id X per language.
                        resourceValue_Original = Localization.GetStringByPath("ALResource", TenantName, cName, DisplayTextID);
                        str_string = string.Format("<string id=\"{0}\" value=\"{1}\"/>", DisplayTextID, ALCommon.TrimAndReplaceSpecialChars(resourceValue_Original));

                        xele_localizedString = XElement.Parse(str_string);
                        xele_Language.Add(xele_localizedString);
                    }

                    //Adding Localized Strings of node with NH flag as True - NamedHeirarchyText
                    if (string.Compare(isNamedHeirarchy, "TRUE", true) == 0)
                    {
                        // The attribute is read without a null check, so an element flagged only
                        // through ISNAMEDHIERARCHY="TRUE" and lacking NAMEDHIERARCHYID throws
                        // here.
                        NamedHeirarchyID = xele_Properties_FormConfigXML.Attribute("NAMEDHIERARCHYID").Value;
                        if (!string.IsNullOrEmpty(NamedHeirarchyID))
                        {
                            // Only a top-level TreeNode whose NodeData equals the hierarchy id is
                            // matched. Its own DisplayTextID is added first, then its children
                            // below.
                            XPathNavigator xav_selected_node = xav_root.SelectSingleNode("NAMEDHIERARCHYCOLLECTION/TreeNodes/TreeNode[@NodeData='" + NamedHeirarchyID + "']");
                            if (xav_selected_node != null)
                            {
                                DisplayTextID = xav_selected_node.GetAttribute("DisplayTextID", "");
                                if (!(string.IsNullOrEmpty(DisplayTextID)) && xele_Language.XPathSelectElement("string[@id='" + DisplayTextID + "']") == null)
                                {
                                    resourceValue_Original = Localization.GetStringByPath("ALResource", TenantName, cName, DisplayTextID);
                                    str_string = string.Format("<string id=\"{0}\" value=\"{1}\"/>", DisplayTextID, ALCommon.TrimAndReplaceSpecialChars(resourceValue_Original));

                                    xele_localizedString = XElement.Parse(str_string);
                                    xele_Language.Add(xele_localizedString);
                                }
                            }

                            //Using a recursive method so that any number of levels is accommodated.
                            xav_iter = xav_root.Select("NAMEDHIERARCHYCOLLECTION/TreeNodes/TreeNode[@NodeData='" + NamedHeirarchyID + "']/TreeNode");

                            // Direct children are handled here. Each child with further TreeNode
                            // children is passed to AddLocalizationStringsForNHByPath, so every
                            // depth of the hierarchy is covered.
                            foreach (XPathNavigator node in xav_iter)
                            {
                                DisplayTextID = node.GetAttribute("DisplayTextID", "");
                                if (!(string.IsNullOrEmpty(DisplayTextID)) && xele_Language.XPathSelectElement("string[@id='" + DisplayTextID + "']") == null)
                                {
                                    resourceValue_Original = Localization.GetStringByPath("ALResource", TenantName, cName, DisplayTextID);
                                    str_string = string.Format("<string id=\"{0}\" value=\"{1}\"/>", DisplayTextID, ALCommon.TrimAndReplaceSpecialChars(resourceValue_Original));

                                    xele_localizedString = XElement.Parse(str_string);
                                    xele_Language.Add(xele_localizedString);

                                }
                                if (node.Select("TreeNode").Count > 0)
                                    AddLocalizationStringsForNHByPath(node.Select("TreeNode"), TenantName, cName, ref xele_Language);
                            }
                        }
                    }
                    //If the UIType is dropDownlist, the displayText is retrieved from the item children of the DropDownlist.
                    else if ((string.Compare(uiType, "DROPDOWNLIST", true) == 0) || (string.Compare(uiType, "CHECKBOX", true) == 0) || (string.Compare(uiType, "RADIOBUTTON", true) == 0))
                    {
                        // The Item children are used only for these three UI types, compared
                        // ignoring case, and only when the element is not a named hierarchy field.
                        if (xele_Properties_FormConfigXML.XPathSelectElements("Item").Count() > 0)
                        {
                            var xEle_Items = xele_Properties_FormConfigXML.XPathSelectElements("Item");

                            foreach (XElement xele_Item in xEle_Items)
                            {
                                if (xele_Item.Attribute("DisplayTextID") != null)
                                {
                                    DisplayTextID = xele_Item.Attribute("DisplayTextID").Value;
                                    #region Adding Localization Strings
                                    if (!(string.IsNullOrEmpty(DisplayTextID)) && xele_Language.XPathSelectElement("string[@id='" + DisplayTextID + "']") == null)
                                    {
                                        resourceValue_Original = Localization.GetStringByPath("ALResource", TenantName, cName, DisplayTextID);
                                        str_string = string.Format("<string id=\"{0}\" value=\"{1}\"/>", DisplayTextID, ALCommon.TrimAndReplaceSpecialChars(resourceValue_Original));

                                        xele_localizedString = XElement.Parse(str_string);
                                        xele_Language.Add(xele_localizedString);
                                    }

                                    #endregion
                                }
                            }

                        }
                    }
                }
            }


        }
        /// <summary>
        /// Method to get Facet Series NH
        /// 
        /// To Generate a facet NH Xml as per the Forms Cinfiguration.
        /// </summary>
        private string GetFacetSeriesNH(string formConfigXML,
            string SolutionNameforForm, string TenantName, string NamedHeirarchyXML)
        {
            // Extends the accumulated named hierarchy XML with every hierarchy that a series facet
            // of this form refers to. It reads each FACET with IsSeries YES under the first
            // Form/RELATEDFACETS/FACET/RELATEDFACETS and finds the Field with the same
            // RELATIONSHIPNAME. Within that field's display columns, each visible Column with a
            // NAMEDHIERARCHYID is fetched through GetNamedHeirarchyByNHID using the class field
            // facade. When nothing matches, the input string is returned unchanged.
            StringReader stream = new StringReader(formConfigXML);
            XPathDocument moXmlDoc = new XPathDocument(stream);
            //FormConfigXML Navigator
            XPathNavigator moNavigator = moXmlDoc.CreateNavigator();

            // SelectSingleNode stops at the first matching RELATEDFACETS in document order, so
            // series facets under a later FACET are not examined.
            XPathNavigator FacetSeriesNav = moNavigator.SelectSingleNode("Form/RELATEDFACETS/FACET/RELATEDFACETS");
            if (FacetSeriesNav != null)
            {
                XPathNodeIterator FacetSeriesiter = FacetSeriesNav.Select("FACET[@IsSeries='YES']");

                while (FacetSeriesiter.MoveNext())
                {
                    XPathNavigator FacetSeriesNode = FacetSeriesiter.Current;
                    string RelationshipName = FacetSeriesNode.GetAttribute("RELATIONSHIPNAME", "");

                    // The relationship name is inserted into the XPath inside single quotes, so it
                    // must not contain an apostrophe.
                    XPathNavigator NHFieldNode = moNavigator.SelectSingleNode("Form/Section/Column/Field[@RELATIONSHIPNAME='" + RelationshipName + "']");

                    if (NHFieldNode != null)
                    {
                        //Constructing the taxanomy from the same dataFileXML to ensure 
                        //that it returns only the NH Values in relavant context
                        XPathNavigator TargetObjectNode = NHFieldNode.SelectSingleNode("Configuration/DisplayLayout/List/DisplayColumns/TargetObject");

                        if (TargetObjectNode != null)
                        {
                            // A column needs DisplayState exactly YES and a NAMEDHIERARCHYID
                            // attribute; an empty attribute value is still fetched.
                            XPathNodeIterator TargetObjectIter = TargetObjectNode.Select("Column[@DisplayState='YES' and @NAMEDHIERARCHYID]");
                            while (TargetObjectIter.MoveNext())
                            {
                                string NamedHeirarchyID = TargetObjectIter.Current.GetAttribute("NAMEDHIERARCHYID", "");
                                // Each call receives the string built so far and returns it
                                // extended, so the result accumulates across all columns and
                                // facets.
                                NamedHeirarchyXML = objDAMCommonFunctions.GetNamedHeirarchyByNHID(tmsfacadeObj, NamedHeirarchyID, NamedHeirarchyXML);
                            }
                        }
                    }
                }
            }
            return NamedHeirarchyXML;
        }

        /// <summary>
        /// Walks a set of tree nodes depth first. Each node's DisplayTextID is looked up in the
        /// given language and added to the language element unless a string with that id already
        /// exists. The node's TreeNode children are then handled by a recursive call, so the
        /// recursion depth equals the depth of the hierarchy. Unlike its caller, this method makes
        /// no empty-id check before the lookup.
        /// </summary>
        private void AddLocalizationStringsForNHByPath(XPathNodeIterator XNodeIterr, string TenantName, string currLanguage, ref XElement xEle_Language)
        {
            string DisplayTextID = null;
            string resourceValue_Original = null;
            string str_string = null;
            XElement xele_localizedString = null;
            #region Adding SubNodes Localized Strings
            foreach (XPathNavigator node in XNodeIterr)
            {
                DisplayTextID = node.GetAttribute("DisplayTextID", "");
                if (xEle_Language.XPathSelectElement("string[@id='" + DisplayTextID + "']") == null)
                {
                    resourceValue_Original = Localization.GetStringByPath("ALResource", TenantName, currLanguage, DisplayTextID);
                    str_string = string.Format("<string id=\"{0}\" value=\"{1}\"/>", DisplayTextID, ALCommon.TrimAndReplaceSpecialChars(resourceValue_Original));

                    xele_localizedString = XElement.Parse(str_string);
                    xEle_Language.Add(xele_localizedString);
                }
                // The child set is selected twice: once to test the count and once for the
                // recursive call, which gets its own fresh iterator.
                if (node.Select("TreeNode").Count > 0)
                    AddLocalizationStringsForNHByPath(node.Select("TreeNode"), TenantName, currLanguage, ref xEle_Language);
            }
            #endregion
        }
        #endregion
        #region Utitlity
        
        /// <summary>
        /// To get the userId and Language from the Login XML
        /// </summary>
        private void GetInfofromUserXML(string UserXML, ref UInt64 ulUserID, ref string Language)
        {
            // Reads the user id and language from a USER root element. A missing USER element sets
            // the id to 0 but leaves Language unchanged. A parse error, a missing USERID or
            // USERLANGUAGE child, or a user id that is not an unsigned integer sets the id to 0
            // and the language to empty. Example: USERID 17 with USERLANGUAGE English gives 17 and
            // English.
            XPathDocument doc = null;
            XPathNavigator xpNav = null;
            XPathNavigator udlNav = null;

            try
            {
                doc = new XPathDocument(new StringReader(UserXML));
                xpNav = doc.CreateNavigator();
                udlNav = xpNav.SelectSingleNode("USER");

                if (udlNav != null)
                {
                    ulUserID = Convert.ToUInt64(udlNav.SelectSingleNode("USERID").Value);
                    Language = udlNav.SelectSingleNode("USERLANGUAGE").Value;
                }
                else
                    ulUserID = 0;
            }
            catch
            {
                ulUserID = 0;
                Language = "";
            }
        }
        private string GetXSLT()
        {
            return "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" xmlns:msxsl=\"urn:schemas-microsoft-com:xslt\" ><xsl:output method=\"xml\" version=\"1.0\" omit-xml-declaration =\"yes\" indent=\"yes\"/><xsl:template match=\"/\"><xsl:element name=\"TreeNodes\"><xsl:apply-templates select=\"//VAULT\"/></xsl:element></xsl:template><xsl:template match=\"VAULT\"><xsl:if test =\"VAULTTYPE='Non-System'\"><xsl:apply-templates select=\"VAULT_ROOTSECTION/SECTION\"/></xsl:if ></xsl:template><xsl:template match=\"SECTION\"><xsl:element name=\"TreeNode\"><xsl:attribute name=\"NodeData\"><xsl:value-of select=\"SECTIONID\"/></xsl:attribute><xsl:attribute name=\"Text\"><xsl:value-of select=\"NAME\"/></xsl:attribute> <xsl:attribute name=\"Path\"><xsl:value-of select=\"PATH\"/></xsl:attribute><xsl:apply-templates select=\"SECTION_SUBSECTION/SECTION\"/></xsl:element></xsl:template></xsl:stylesheet>";
        }
        /// <summary>
        /// Builds the service header for the ALDAMWS proxy from the session strings; a non-numeric
        /// SessionID or UserID makes Convert.ToUInt64 throw.
        /// </summary>
        private Welbeza.WebServices.ALDAMWS.ALServiceHeader GetRequestHeader(Session session)
        {
            ALServiceHeader objWSHeaderInfo = null;

            objWSHeaderInfo = new ALServiceHeader();
            objWSHeaderInfo.SessionID = Convert.ToUInt64(session.SessionID);
            objWSHeaderInfo.UserID = Convert.ToUInt64(session.UserID);
            objWSHeaderInfo.Language = session.Language;
            objWSHeaderInfo.TenantName = session.Tenant;
            return objWSHeaderInfo;
        }

        /// <summary>
        /// Builds a search for all sections that are not marked deleted and not in a system vault,
        /// limited by the user's access rights and sorted by path, and runs it through
        /// GetHierarchialData. When that call returns null, the XML in responseErrorMessage is
        /// treated as the section list and passed to GetMaxAccessRightEx. When that call also
        /// returns null, the flat list is rebuilt into a nested tree with write flags; otherwise
        /// the section XML stays as it was. The resulting text is compressed into a ByteArray. A
        /// non-null search return yields null instead.
        /// </summary>
        private ByteArray GetNLevelHierarchy(Session session)
        {
            StringBuilder searchXML = new StringBuilder("<SEARCH><SESSIONINFO SessionID='" + session.SessionID + "' UserID='" + session.UserID + "' TenantName='" + session.Tenant + "' Language='" + session.Language + "' />");
            searchXML.Append("<TARGETOBJECT>SECTION</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
            //AccessRight check will be considered here.
            searchXML.Append("<AUTHORIZATIONREQUIRED>TRUE</AUTHORIZATIONREQUIRED>");

            searchXML.Append("<TARGETENTITY>");
            searchXML.Append("<SORTLIST>");
            searchXML.Append("<SORTEXPRESSION>");
            searchXML.Append("<SORTORDER>ASC</SORTORDER>");
            // Ascending PATH order puts a parent path before its longer child paths. The tree
            // building below depends on that order, because a child is attached only if its
            // parent's node is already registered.
            searchXML.Append("<COLUMNNAME>PATH</COLUMNNAME>");
            searchXML.Append("</SORTEXPRESSION>");
            searchXML.Append("</SORTLIST>");

            searchXML.Append("<FILTERLIST>");
            searchXML.Append("<FILTER>");
            searchXML.Append("<FILTERID>1</FILTERID>");
            searchXML.Append("<EXPRESSION>MARKEDASDELETED</EXPRESSION>");
            searchXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
            searchXML.Append("<EXPRESSIONVALUE>0</EXPRESSIONVALUE>");
            searchXML.Append("</FILTER>");
            searchXML.Append("<FILTER>");
            searchXML.Append("<FILTERID>2</FILTERID>");
            searchXML.Append("<EXPRESSION>ISSYSTEMVAULT</EXPRESSION>");
            searchXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
            searchXML.Append("<EXPRESSIONVALUE>0</EXPRESSIONVALUE>");
            searchXML.Append("</FILTER>");
            searchXML.Append("</FILTERLIST>");

            searchXML.Append("<SELECTLIST>");

            searchXML.Append("<EXPRESSION>");
            searchXML.Append("<FIELDNAME>PATH</FIELDNAME>");
            searchXML.Append("<ALIAS>PATH</ALIAS>");
            searchXML.Append("</EXPRESSION>");

            searchXML.Append("<EXPRESSION>");
            searchXML.Append("<FIELDNAME>SECTIONID</FIELDNAME>");
            searchXML.Append("<ALIAS>SECTIONID</ALIAS>");
            searchXML.Append("</EXPRESSION>");

            searchXML.Append("<EXPRESSION>");
            searchXML.Append("<FIELDNAME>NAME</FIELDNAME>");
            searchXML.Append("<ALIAS>NAME</ALIAS>");
            searchXML.Append("</EXPRESSION>");

            searchXML.Append("</SELECTLIST>");
            searchXML.Append("</TARGETENTITY></SEARCH>");



            string requestXML = searchXML.ToString();

            string responseErrorMessage = null, outPutXML = null;
            SearchConfiguration objSearchConfiguration = new SearchConfiguration(session.SessionID, session.UserID, session.Tenant, session.Language);
            // responseErrorMessage is passed by reference and is read afterwards as the section
            // XML, not as an error text.
            outPutXML = objSearchConfiguration.GetHierarchialData(requestXML, ref responseErrorMessage);
            if (outPutXML == null)
            {
                string actualAccessRightXML = null;
                // The web service URL comes from the search configuration and the header from
                // GetRequestHeader, so the call runs under the same session, user, tenant and
                // language.
                ALDAMWS objALDAMWS = new ALDAMWS();
                objALDAMWS.ALServiceHeaderValue = GetRequestHeader(session);
                objALDAMWS.Url = objSearchConfiguration.GetWebServiceURL("ALDAMWS");
                objALDAMWS.Timeout = 100000;
                // GetMaxAccessRightEx receives the section XML and returns the access right XML
                // through its out parameter. Only a null return leads to the tree rebuild; any
                // other return leaves the section XML to be compressed unchanged.
                outPutXML = objALDAMWS.GetMaxAccessRightEx(responseErrorMessage, out actualAccessRightXML);
                if (outPutXML == null)
                {
                    System.Collections.Hashtable hshSECTIONAttributes = new System.Collections.Hashtable();
                    System.Collections.Hashtable hshSECTIONPathAttributes = new System.Collections.Hashtable();

                    // The section XML must deserialize as SectionHierarchy.SectionCollection; a
                    // mismatch throws, and GetSectionHierarchy turns the exception into a
                    // compressed Error payload.
                    XmlSerializer xs = new XmlSerializer(typeof(SectionHierarchy.SectionCollection));
                    StringReader tr = new StringReader(responseErrorMessage);
                    SectionHierarchy.SectionCollection collSections = (SectionHierarchy.SectionCollection)xs.Deserialize(tr);
                    tr.Close();

                    SectionHierarchy.TreeNodes treeNodes = new SectionHierarchy.TreeNodes();
                    foreach (SectionHierarchy.SECTION sec in collSections)
                    {
                        SectionHierarchy.TreeNode tn = new SectionHierarchy.TreeNode();
                        tn.NodeData = sec.SECTIONID;
                        tn.Text = sec.NAME;
                        tn.Path = sec.PATH;

                        // Two indexes are built: one by SECTIONID for the access pass and one by
                        // lower-cased path for the parent lookup. Hashtable.Add throws on a
                        // repeated key, so two sections with the same id, or with paths that
                        // differ only in case, end the call with an exception.
                        hshSECTIONAttributes.Add(tn.NodeData, tn);
                        hshSECTIONPathAttributes.Add(tn.Path.ToLower(), tn);
                        // Example: paths "Root", "Root\Photos" and "Root\Photos\Raw" arrive in
                        // that order. "Root" has one segment and becomes a top-level node.
                        // "Root\Photos\Raw" splits into three segments, and the loop joins the
                        // first two into "Root\Photos". The lowered key "root\photos" finds the
                        // node registered earlier, which gets Raw as a sub node.
                        string[] tempPaths = tn.Path.Split('\\');
                        if (tempPaths.Length == 1)
                        {
                            treeNodes.Add(tn);
                        }
                        else
                        {
                            string pathStr = "";
                            for (int i = 0; i < tempPaths.Length - 1; i++)
                            {
                                if (pathStr == "")
                                    pathStr = tempPaths[i];
                                else
                                    pathStr += @"\" + tempPaths[i];
                            }
                            // A section whose parent path is not found is still indexed but is
                            // attached nowhere, so it is missing from the serialized tree.
                            if (hshSECTIONPathAttributes[pathStr.ToLower()] != null)
                            {
                                SectionHierarchy.TreeNode parentNode = hshSECTIONPathAttributes[pathStr.ToLower()] as SectionHierarchy.TreeNode;
                                parentNode.SubNodes.Add(tn);
                            }

                        }
                    }

                    // A second deserialization reads the access right XML from the web service
                    // into the same collection type.
                    xs = new XmlSerializer(typeof(SectionHierarchy.SectionCollection));
                    tr = new StringReader(actualAccessRightXML);
                    collSections = (SectionHierarchy.SectionCollection)xs.Deserialize(tr);
                    tr.Close();

                    foreach (SectionHierarchy.SECTION sec in collSections)
                    {
                        // Sections in the access list that are not in the tree index are skipped.
                        if (hshSECTIONAttributes[sec.SECTIONID] != null)
                        {
                            SectionHierarchy.TreeNode actualTN = hshSECTIONAttributes[sec.SECTIONID] as SectionHierarchy.TreeNode;
                            // Any of the three listed rights marks the node "write"; other rights
                            // leave Access as the TreeNode class set it.
                            if (sec.ACCESSRIGHT == "DW_COMPLETE_ACCESS" || sec.ACCESSRIGHT == "DW_DELETE_PERMISSION" || sec.ACCESSRIGHT == "DW_CREATE_PERMISSION")
                            {
                                actualTN.Access = "write";
                            }
                        }
                    }

                    // Serialization starts from the TreeNodes collection, so only top-level nodes
                    // and the sub nodes attached to them are written.
                    StringWriter sw = new StringWriter();
                    XmlSerializer xsTemp = new XmlSerializer(typeof(SectionHierarchy.TreeNodes));
                    xsTemp.Serialize(sw, treeNodes);
                    responseErrorMessage = sw.ToString();
                    //This is added to avoid  Utilities.fromString error in flash. 
                    responseErrorMessage = responseErrorMessage.Replace("xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "");
                    // Together with the xsd removal just above, these lines remove the namespace
                    // declarations that XmlSerializer adds, the UTF-16 declaration a
                    // StringWriter-based serialization carries, and all CRLF line breaks, leaving
                    // a single-line fragment. The xsi pattern includes a space on both sides, so
                    // it matches only where that attribute sits between two spaces.
                    responseErrorMessage = responseErrorMessage.Replace(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ", "");
                    responseErrorMessage = responseErrorMessage.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", "").Trim();
                    responseErrorMessage = responseErrorMessage.Replace("\r\n", "");
                }
                // The same zlib and ByteArray packaging as the error path in GetSectionHierarchy;
                // the using block must close before ToArray so that the compressed data is
                // complete.
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                using (System.IO.Stream stream = new Ionic.Zlib.ZlibStream(ms, Ionic.Zlib.CompressionMode.Compress))
                {
                    System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
                    byte[] bytes = encoding.GetBytes(responseErrorMessage);
                    stream.Write(bytes, 0, bytes.Length);
                }
                byte[] compressed = ms.ToArray();
                ByteArray byteArr = new ByteArray();
                byteArr.WriteBytes(compressed, 0, (int)compressed.Length);
                return byteArr;
            }

            // A non-null search result takes this path, so the caller receives null.
            return null;
        }

        /// <summary>
        /// Reads the tenant's DAM ListConfiguration file and returns the NAMEDHIERARCHYID of the
        /// STATUS column in the Get_CatalogJobStatus_Info_InActive configuration. It returns null
        /// when that column is not found, and an empty string when the column lacks the attribute,
        /// because GetAttribute returns empty for a missing attribute. GetLocalizedStrings and
        /// UpdateJobStatusXmlWithLocalizedStatus both call it, so the status display ids and their
        /// translated strings come from the same hierarchy.
        /// </summary>
        private string GetNHIDFromListConfiguration(string Tenant)
        {
            string NHID = null;
            string FILENOTIFICATIONS_LIST_CONFIGURATIONXML = null;
            XPathDocument doc_FilenotificationListConfig = null;
            XPathNavigator xav_FilenotificationListConfig = null;

            FILENOTIFICATIONS_LIST_CONFIGURATIONXML = ALSolutionCommon.GetConfigurationXMLPath(Tenant, "DAM", "", "ListConfiguration");
            doc_FilenotificationListConfig = new XPathDocument(FILENOTIFICATIONS_LIST_CONFIGURATIONXML);
            xav_FilenotificationListConfig = doc_FilenotificationListConfig.CreateNavigator();

            xav_FilenotificationListConfig = xav_FilenotificationListConfig.SelectSingleNode("ListConfiguration/Configuration[@Name='Get_CatalogJobStatus_Info_InActive']" +
                "/DisplayLayout/List/DisplayColumns/TargetObject/Column[@Name='STATUS']");
            if (xav_FilenotificationListConfig != null)
            {
                NHID = xav_FilenotificationListConfig.GetAttribute("NAMEDHIERARCHYID", "");
            }
            return NHID;
        }
        /// <summary>
        /// Annotates job status search results in place. Each FILENOTIFICATION and CATALOGJOB gets
        /// a JOBSTATUSDISPLAYTEXTID child taken from the status named hierarchy. A job also gets a
        /// JOBID attribute when its name is in the dictionary built by GetJobStatus, and catalog
        /// jobs also get FILECATALOGCOUNT and DIGITALASSETCOUNT attributes. When the hierarchy
        /// returns no values, SearchResultXml is left untouched and no job gets any of these
        /// additions.
        /// </summary>
        private void UpdateJobStatusXmlWithLocalizedStatus(Session session, System.Collections.Specialized.StringDictionary dict_JobName_JobID,
        ref string SearchResultXml)
        {
            XmlDocument wis_doc = null;
            XmlNode jobStatusDisplayText_node = null;
            NHFacade objnhfacade = null;
            string NHID = null;
            string NHValuesXML = "";
            XPathDocument doc_NHValues = null;
            XPathNavigator xav_NHValues = null;
            XmlNodeList node_List = null;
            XPathNodeIterator xpathNode_Iter = null;
            string jobStatus = null;
            string jobStatusDisplayTextID = null;
            Dictionary<string, string> dict_jobstatus_dispTextId = new Dictionary<string, string>();
            string jobName = null;

            objnhfacade = new NHFacade(session.SessionID, session.UserID, session.Tenant, session.Language);
            NHID = GetNHIDFromListConfiguration(session.Tenant);
            objnhfacade.GetNamedHierarchyValues(NHID, false, ref NHValuesXML);
            if (!string.IsNullOrEmpty(NHValuesXML))
            {
                doc_NHValues = new XPathDocument(new StringReader(NHValuesXML));
                xav_NHValues = doc_NHValues.CreateNavigator();

                wis_doc = new XmlDocument();
                wis_doc.LoadXml(SearchResultXml);
                // Maps each status NAME to its DISPLAYTEXTID. Values with an empty display id are
                // skipped, and the first entry for a name wins. Example: a value with NAME Error
                // and DISPLAYTEXTID S1 gives every job in status Error the id S1.
                xpathNode_Iter = xav_NHValues.Select("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE");
                while (xpathNode_Iter.MoveNext())
                {
                    if (!string.IsNullOrEmpty(xpathNode_Iter.Current.SelectSingleNode("DISPLAYTEXTID").Value) &&
                        !dict_jobstatus_dispTextId.ContainsKey(xpathNode_Iter.Current.SelectSingleNode("NAME").Value))
                    {
                        dict_jobstatus_dispTextId.Add(xpathNode_Iter.Current.SelectSingleNode("NAME").Value,
                            xpathNode_Iter.Current.SelectSingleNode("DISPLAYTEXTID").Value);
                    }
                }

                // The result root must be SEARCHOUTPUTXML; with any other root both node lists are
                // empty and the XML is only reserialized.
                node_List = wis_doc.SelectNodes("SEARCHOUTPUTXML/FILENOTIFICATIONCOLLECTION/FILENOTIFICATION");
                foreach (XmlNode Job_node in node_List)
                {
                    jobStatus = Job_node.SelectSingleNode("STATUS").InnerText;
                    jobName = Job_node.SelectSingleNode("JOBNAME").InnerText;

                    // A status missing from the map still gets a display id element, with empty
                    // text.
                    if (dict_jobstatus_dispTextId.ContainsKey(jobStatus))
                    {
                        jobStatusDisplayTextID = dict_jobstatus_dispTextId[jobStatus];
                    }
                    else
                    {
                        jobStatusDisplayTextID = "";
                    }

                    jobStatusDisplayText_node = wis_doc.CreateElement("JOBSTATUSDISPLAYTEXTID");
                    jobStatusDisplayText_node.InnerText = jobStatusDisplayTextID;
                    Job_node.AppendChild(jobStatusDisplayText_node);
                    // Job names are upper-cased before matching, the same form used for the keys
                    // in GetJobStatus, so the id written is the one the caller sent for that name.
                    if (dict_JobName_JobID.ContainsKey(jobName.ToUpper()))
                    {

                        ((XmlElement)Job_node).SetAttribute("JOBID", dict_JobName_JobID[jobName.ToUpper()]);

                    }
                }



                #region CatalogJob

                node_List = wis_doc.SelectNodes("SEARCHOUTPUTXML/CATALOGJOBCOLLECTION/CATALOGJOB");
                foreach (XmlNode Job_node in node_List)
                {
                    jobStatus = Job_node.SelectSingleNode("STATUS").InnerText;
                    jobName = Job_node.SelectSingleNode("JOBNAME").InnerText;

                    if (dict_jobstatus_dispTextId.ContainsKey(jobStatus))
                    {
                        jobStatusDisplayTextID = dict_jobstatus_dispTextId[jobStatus];
                    }
                    else
                    {
                        jobStatusDisplayTextID = "";
                    }

                    // In-Progress, compared ignoring case, always overrides the hierarchy value
                    // with MD_JOB_INPROGRESS_DISPLAYTEXT, the id for which GetLocalizedStrings
                    // sends a string.
                    if ((string.Compare(jobStatus, "In-Progress", true) == 0))
                    {
                        jobStatusDisplayTextID = "MD_JOB_INPROGRESS_DISPLAYTEXT";
                    }
                    jobStatusDisplayText_node = wis_doc.CreateElement("JOBSTATUSDISPLAYTEXTID");
                    jobStatusDisplayText_node.InnerText = jobStatusDisplayTextID;
                    // The counts are copied from NOOFPROCESSEDASSETS and TOTALASSETS, which the
                    // catalog job search selects; a job missing either element throws here.
                    Job_node.AppendChild(jobStatusDisplayText_node);
                    ((XmlElement)Job_node).SetAttribute("FILECATALOGCOUNT", Job_node.SelectSingleNode("NOOFPROCESSEDASSETS").InnerText);
                    ((XmlElement)Job_node).SetAttribute("DIGITALASSETCOUNT", Job_node.SelectSingleNode("TOTALASSETS").InnerText);

                    if (dict_JobName_JobID.ContainsKey(jobName.ToUpper()))
                    {

                        ((XmlElement)Job_node).SetAttribute("JOBID", dict_JobName_JobID[jobName.ToUpper()]);

                    }
                }
                #endregion
                // OuterXml replaces the caller's string, and AddLinksToErrorJobs then parses it
                // again.
                SearchResultXml = wis_doc.OuterXml;
            }
        }
        /// <summary>
        /// Appends one string entry for each named hierarchy value with a non-empty DISPLAYTEXTID,
        /// translated into the given Language. Values are read from
        /// ROOT/NAMEDHIERARCHYVALUECOLLECTION. Ids already in the builder are not checked, so a
        /// display id shared by two values is written twice. An empty hierarchy XML adds nothing.
        /// </summary>
        private void AddNamedHierarchyLocalizedValues(Session session, string Language, string NamedHierarchyXml, ref StringBuilder LocalizedStrs)
        {
            XPathDocument doc_NHValues = null;
            XPathNavigator xav_NHValues = null;
            XPathNodeIterator xpathNode_Iter = null;
            string DisplayTextID = null;
            if (!string.IsNullOrEmpty(NamedHierarchyXml))
            {
                doc_NHValues = new XPathDocument(new StringReader(NamedHierarchyXml));
                xav_NHValues = doc_NHValues.CreateNavigator();
                xpathNode_Iter = xav_NHValues.Select("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE");
                while (xpathNode_Iter.MoveNext())
                {
                    if (!string.IsNullOrEmpty(xpathNode_Iter.Current.SelectSingleNode("DISPLAYTEXTID").Value))
                    {
                        DisplayTextID = xpathNode_Iter.Current.SelectSingleNode("DISPLAYTEXTID").Value;
                        LocalizedStrs.AppendFormat("<string id=\"{0}\" value=\"{1}\"/>", DisplayTextID, ALCommon.TrimAndReplaceSpecialChars(Localization.GetStringByPath("ALResource", session.Tenant, Language, DisplayTextID)));
                    }
                }
            }
        }
        #endregion
    }
}

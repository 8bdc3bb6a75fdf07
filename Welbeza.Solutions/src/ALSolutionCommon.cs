/*
 * Supplies a multi-tenant ASP.NET site with shared helpers: it encrypts and decrypts the single
 * Param query value, resolves tenant folders and configuration XML files, writes exception and
 * error dumps with a master log, builds error-page and download URLs, and formats dates, numbers,
 * sizes and localized names. Most path helpers use the SHAREDDRIVEROOT app setting when it is
 * non-empty and otherwise the installation directory read from the registry. Instance state
 * belongs to one request: DecryptParam fills the parameter dictionary from the HttpContext,
 * GetParamValue reads it, and InitALParam runs both to fill an ALParam. Static dump helpers
 * rebuild that ALParam from HttpContext.Current to find the tenant.
 */
#region "Namespaces"

using System;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;
using System.Configuration;
using System.Web;
using System.Web.Caching;
using System.Web.Configuration;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml.Xsl;
using System.Xml.XPath;
using Microsoft.Win32;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using Welbeza.Framework;

#endregion "Namespaces"

namespace Welbeza.Solutions
{
    /// <summary>
    /// Instances carry the decoded query parameters and standard values of one request; the many
    /// static members use no instance state and can be called without creating an object.
    /// </summary>
    public class ALSolutionCommon
    {

        #region Configuration settings

        /// <summary>
        /// App setting key for an alternate root that only GetConfigurationXMLPath_Default reads;
        /// when its value is empty that method searches the installation directory and does not
        /// fall back to SHAREDDRIVEROOT.
        /// </summary>
        public const string SharedDriveRoot_Default = "SHAREDDRIVEROOT_DEFAULT";
		/// <summary>
		/// App setting key for the shared-drive root. Several helpers append the tenant name right
		/// after this value with no separator, so a value ending in a backslash is what yields
		/// paths such as 'S:\Share\T\Data\'.
		/// </summary>
		public const string SharedDriveRoot = "SHAREDDRIVEROOT";
		/// <summary>
		/// App setting key for the web alias of the shared drive; the HTTP path helpers put it
		/// after a leading '/' to form browser paths to uploaded and download files.
		/// </summary>
		public const string SharedDriveHttpPath = "SHAREDDRIVEHTTPPATH";

		/// <summary>
		/// App setting key for the media server host; a non-empty value switches the file download,
		/// dynamic rendering and media-server helpers to absolute URLs on that host.
		/// </summary>
		public const string MediaServerIP = "MEDIASERVERIP";
		/// <summary>
		/// App setting key for the virtual directory on the media server; GetHTTPPathForMediaServer
		/// builds an absolute URL only when both this and the host are non-empty.
		/// </summary>
		public const string MediaServerVirtualDirectory = "MEDIASERVERVIRTUALDIRECTORY";

		#endregion

        #region Public variables

        /// <summary>
        /// Selects which data folder the private lookups resolve. Because this nested enum is named
        /// Type, code in this class writes System.Type in full wherever it means the reflection
        /// type.
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// The private lookups switch on the member name through ToString, not on these
            /// numbers, so renaming a member changes which case matches.
            /// </summary>
            UploadedFiles = 0,
            DownloadFiles = 1,
            ConfigXML = 2
        }

        #endregion

        #region "Private variables"

        private const string m_HashKey = "HASH_KEY_PLACEHOLDER";       // This is temp key  

        /// <summary>
        /// Context used for all request and response access by the instance methods; set through
        /// httpContext, or taken from HttpContext.Current by EncodeURLForResponseRedirects when
        /// still null.
        /// </summary>
        private HttpContext m_HttpContext;
        /// <summary>
        /// Query text without the leading '?', either decrypted from Param or copied raw from the
        /// URL; DecryptParam splits it into m_ParamList and keeps it on the instance between calls.
        /// </summary>
        private string m_UrlForGetparam;
        /// <summary>
        /// Upper-cased parameter names mapped to their values. It stays null until DecryptParam
        /// runs, and while null GetParamValue returns null for every name.
        /// </summary>
        private Dictionary<string, string> m_ParamList;

        /// <summary>
        /// Static and therefore shared by all callers and threads; GetFileSize replaces it on every
        /// call and uses it for the final number formatting.
        /// </summary>
        private static Localization objLocal = null;
        #endregion

        #region Members

        /// <summary>
        /// Standard values captured by InitALParam. Each stays an empty string until a non-empty
        /// parameter of that name is found, and they feed the TokenID error redirect built there.
        /// </summary>
        private string m_UserID = "";
        private string m_SessionID = "";
        private string m_TenantName = "";
        private string m_Language = "";
        private string m_SolutionName = "";
        #endregion

        #region HttpContext
        /// <summary>
        /// Exposes the context used by the instance helpers. It has to be set, or the call has to
        /// run where EncodeURLForResponseRedirects can take HttpContext.Current, before
        /// InitALParam, because DecryptParam reads RawUrl and Params from it.
        /// </summary>
        public HttpContext httpContext
        {
            get
            {
                return (m_HttpContext);
            }
            set
            {
                m_HttpContext = value;
            }
        }
        #endregion

        #region URL functions

        //common url encoding function used for all response redirects
        public string EncodeURLForResponseRedirects(string inputURL)
        {
            // this  must be the only place from which we invoke host machine information
            int iPos = 0;
            // Slot 0 receives the part before '?', slot 1 the query after it, which is then
            // replaced by its encrypted form.
            string[] strURLSplit = new string[2];

            // Falls back to the ambient request so this method works even if httpContext was never
            // assigned; the SERVER_SOFTWARE lookup below needs a context.
            if (m_HttpContext == null)
            {
                m_HttpContext = HttpContext.Current;
            }

            // When the URL already has a query containing SessionID, the current session ID is
            // added as TokenID before encryption, so InitALParam can later compare the two.
            // EncryptURL, called on the query below, then sees TokenID and adds nothing more.
            if (HttpContext.Current != null && HttpContext.Current.Session != null && !string.IsNullOrEmpty(inputURL) && inputURL.Contains("?") && inputURL.Contains("SessionID"))
            {
                inputURL += "&TokenID=" + HttpContext.Current.Session.SessionID;
            }
            // The server software string selects between two near-identical encodings that differ
            // only in where spaces are escaped.
            string szServerSoftware = m_HttpContext.Request.ServerVariables["SERVER_SOFTWARE"];
            // The input is the default result; with no '?' after position 0 only its spaces are
            // replaced by %20.
            string szOutputURL = inputURL;  // Let it by default support IIS 5.1 .Net 1.1


            // For this exact SERVER_SOFTWARE value spaces are escaped across the whole rebuilt
            // URL, path included. Example: 'Page.aspx?a=b' becomes 'Page.aspx?Param=' followed by
            // EncryptURL('a=b'); the comparison is exact, so any other server string takes the
            // second branch.
            if (szServerSoftware == "Microsoft-IIS/5.0")
            {
                int iInputString = szOutputURL.Length;
                // A '?' at index 0, with no path in front of it, is treated like no query at all,
                // because only a positive index splits the URL.
                iPos = szOutputURL.IndexOf('?');
                if (iPos > 0)
                {
                    strURLSplit[0] = szOutputURL.Substring(0, iPos);
                    // A trailing '?' gives an empty query, which is still passed to EncryptURL
                    // rather than dropped.
                    if (iPos != szOutputURL.Length - 1)
                    {
                        strURLSplit[1] = szOutputURL.Substring(iPos + 1);
                    }
                    else
                    {
                        strURLSplit[1] = "";
                    }
                    // The entire query, including any TokenID added above, becomes one encrypted
                    // Param value; DecryptParam reverses it on the receiving page through
                    // DecryptURL.
                    strURLSplit[1] = EncryptURL(strURLSplit[1]);
                    szOutputURL = strURLSplit[0] + "?Param=" + strURLSplit[1];
                    // there is problem with not() funcion during XPath specification, because of this we are passing %20 inststead of space
                    szOutputURL = szOutputURL.Replace(" ", "%20");
                }
                else
                {
                    // there is problem with not() funcion during XPath specification, because of this we are passing %20 inststead of space
                    szOutputURL = szOutputURL.Replace(" ", "%20");
                }
                return szOutputURL;
            }
            else
            {
                int iInputString = szOutputURL.Length;
                iPos = szOutputURL.IndexOf('?');
                // Same split rules as the first branch: '?' must be after position 0 to count as a
                // query separator.
                if (iPos > 0)
                {
                    strURLSplit[0] = szOutputURL.Substring(0, iPos);
                    if (iPos != szOutputURL.Length - 1)
                    {
                        strURLSplit[1] = szOutputURL.Substring(iPos + 1);
                    }
                    else
                    {
                        strURLSplit[1] = "";
                    }
                    // In this branch only the encrypted value has its spaces escaped, so spaces in
                    // the path part stay as given.
                    strURLSplit[1] = EncryptURL(strURLSplit[1]);
                    // there is problem with not() funcion during XPath specification, because of this we are passing %20 inststead of space
                    strURLSplit[1] = strURLSplit[1].Replace(" ", "%20");

                    // For 'x.aspx?SessionID=1' the result is 'x.aspx?Param=' plus the encrypted
                    // 'SessionID=1&TokenID=' and session ID, the TokenID having been appended
                    // above.
                    szOutputURL = strURLSplit[0] + "?Param=" + strURLSplit[1];
                }
                else
                {
                    // there is problem with not() funcion during XPath specification, because of this we are passing %20 inststead of space
                    szOutputURL = szOutputURL.Replace(" ", "%20");
                }
                return szOutputURL;
            }
        }

        /// <summary>
        /// This function is resoponsible to decrypt the inputurl to return the full url, 
        /// it is the complimentary plan for EncodeURL function, since we uses two types of encryption for enhancing 
        /// the security, we have two types of decryption method, first decrypt using Des encryption and if fails decrypts using md5 also.
        /// </summary>
        /// <param name="PassedInputURL">Encrypted String</param>
        /// <returns>return resulted string</returns>
        public string DecryptURL(string PassedInputURL)
        {
            // Holds whichever decoder result is accepted last; it is what the method returns.
            string szOutputURL = null;
            // The outer handler only rethrows, so failures of the fallback decoders reach the
            // caller.
            try
            {
                // Null or empty input returns an empty string without trying any decoder.
                if (!string.IsNullOrEmpty(PassedInputURL))
                {
                    try
                    {
                        // ALCommon.Decrypt is tried first; its output is kept only if it looks
                        // like a query string.
                        szOutputURL = ALCommon.Decrypt(PassedInputURL);
                        // Since '&TenantName=' and '&Mode=' both contain '=', this test in effect
                        // rejects any result that is empty or has no '=' at all, and the
                        // ALENCODELib decoder is tried next.
                        if (string.IsNullOrEmpty(szOutputURL) || (!szOutputURL.Contains("&TenantName=") && !szOutputURL.Contains("&Mode=") && !szOutputURL.Contains("=")))
                        {
                            // If the string did not decrypt properly then use the md5 approach
                            ALENCODELib.EncodeClass objEnCode = new ALENCODELib.EncodeClass();
                            szOutputURL = objEnCode.DecodeURL(PassedInputURL);
                        }
                    }
                    catch
                    {
                        // If the string did not decrypt properly then use the md5 approach
                        ALENCODELib.EncodeClass objEnCode = new ALENCODELib.EncodeClass();
                        // An exception from the first decoder also falls back to DecodeURL on the
                        // same input.
                        szOutputURL = objEnCode.DecodeURL(PassedInputURL);
                    }

                    // An empty result from the earlier decoders moves on to OldDecodeURL as the
                    // last attempt.
                    if (string.IsNullOrEmpty(szOutputURL))
                    {
                        // If the string did not decrypt properly then use the md5 approach for OLD ENCRYPTION ALGO
                        ALENCODELib.EncodeClass objEnCode = new ALENCODELib.EncodeClass();
                        szOutputURL = objEnCode.OldDecodeURL(PassedInputURL);
                    }
                    else
                    {
                        // Decryptor fix for new algo
                        if (!(szOutputURL.StartsWith("TenantName=") || szOutputURL.Contains ("&TenantName=") || szOutputURL.StartsWith("Mode=") || szOutputURL.Contains("&Mode=") || szOutputURL.Contains("=")))
                        {
                            // If the string did not decrypt properly then use the md5 approach for OLD ENCRYPTION ALGO
                            ALENCODELib.EncodeClass objEnCode = new ALENCODELib.EncodeClass();
                            // A non-empty result without any '=' (the other tests all imply '=')
                            // is replaced by OldDecodeURL's output; for example a decoded 'abc'
                            // goes there, while 'Mode=1' is kept.
                            szOutputURL = objEnCode.OldDecodeURL(PassedInputURL);
                        }
                    }

                    // Whatever OldDecodeURL returns is passed on without another format check.
                    return (szOutputURL);

                }
                else
                {
                    return "";
                }
            }
            catch (System.Exception e)
            {
                // Rethrowing the caught object with 'throw e' restarts its stack trace at this
                // method; the same pattern recurs in the helpers below.
                throw e;
            }
        }


        public static string GetDataFolderPath(string TenantName, string UserID)
        {
            StringBuilder sbInstalledDirPath = null;
            string SharedDrivePath = null;
            string strFolderPath = null;

            try
            {
                // A missing or empty setting selects the installation-directory layout below.
                SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveRoot];
                if (!string.IsNullOrEmpty(SharedDrivePath))
                {
                    //New logic for Shared Drive
                    sbInstalledDirPath = new StringBuilder(100);
                    sbInstalledDirPath.Append(SharedDrivePath);
                    sbInstalledDirPath.Append(TenantName);
                    // No separator is added between the root and the tenant, so the setting's own
                    // trailing backslash shapes the path.
                    sbInstalledDirPath.Append("\\Data\\" + UserID + "\\");
                    strFolderPath = sbInstalledDirPath.ToString();
                    // Directory.CreateDirectory also creates missing parents such as Data, and
                    // does nothing if the folder already exists.
                    if (!Directory.Exists(strFolderPath))
                    {
                        Directory.CreateDirectory(strFolderPath);
                    }
                    sbInstalledDirPath = null;
                    SharedDrivePath = null;
                    return strFolderPath;
                }
                else
                {
                    //Old Logic - No Shared Drive concept
                    strFolderPath = GetInstallationDir() + TenantName + "\\Data\\" + UserID + "\\";
                    // GetInstallationDir yields an empty string when the registry value is absent,
                    // in which case the path here is relative to the process's current directory.
                    if(!Directory.Exists(strFolderPath))
                    {
                        Directory.CreateDirectory(strFolderPath);
                    }
                    return strFolderPath;
                }
            }
            catch (System.Exception e)
            {
                // Errors such as a denied CreateDirectory reach the caller.
                throw e;
            }
        }

        /// <summary>
        /// This method will return temperory folder path for concern session
        /// </summary>
        /// <param name="SessionID"></param>
        /// <returns>Return temporary folder path of a specified session</returns>
        public static string GetTempPath(string SessionID)
        {
            StringBuilder sbInstalledDirPath = null;
            String SharedDrivePath = null;
            String FolderPath=null;
            String TempPath=null;
            String strAudFolder = null;
            String strTempFolderPath = null;

            try
            {
                // With a shared root the temp folder is root + 'Temp\<session>\'.
                SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveRoot];
                if (!string.IsNullOrEmpty(SharedDrivePath))
                {
                    sbInstalledDirPath = new StringBuilder(100);
                    sbInstalledDirPath.Append(SharedDrivePath);
                    // For root 'S:\Share\' and session 'abc' this yields 'S:\Share\Temp\abc\'.
                    sbInstalledDirPath.Append("Temp\\" + SessionID + "\\");
                    strTempFolderPath = sbInstalledDirPath.ToString();

                    // The folder is created on demand so callers can write into it straight away,
                    // as ProcessFileSystems does.
                    if (!Directory.Exists(strTempFolderPath))
                    {
                        Directory.CreateDirectory(strTempFolderPath);
                    }

                    SharedDrivePath = null;
                    sbInstalledDirPath = null;
                    return strTempFolderPath;
                }
                else
                {
                    // Installation-directory layout, used when SHAREDDRIVEROOT is empty.
                    FolderPath = GetInstallationDir();
                    // Here a separator is inserted before Temp, whereas the shared branch relies
                    // on the root's trailing separator.
                    TempPath = FolderPath + "\\Temp\\";

                    // The Temp parent is created first, then the session folder inside it.
                    DirectoryInfo objTempperoryDir = new DirectoryInfo(TempPath);
                    if (!objTempperoryDir.Exists)
                    {
                        objTempperoryDir.Create();
                    }
                    
                    // Session subfolder, e.g. '<install>\Temp\abc\' for session 'abc'.
                    strAudFolder = TempPath + SessionID + "\\";

                    DirectoryInfo objAuditDir = new DirectoryInfo(strAudFolder);
                    if (!objAuditDir.Exists)
                    {
                        objAuditDir.Create();
                    }

                    objAuditDir = null;
                    FolderPath = null;
                    TempPath = null;
                    // The returned folder ends in a backslash, so callers append file names
                    // directly.
                    return strAudFolder;
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the shared-drive root when configured, otherwise the registry installation
        /// directory; unlike the folder helpers it appends no tenant and creates nothing.
        /// </summary>
        public static string GetInstallationDirSharedPath()
        {
            string strInstallationDir = null;

            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings[SharedDriveRoot]))
            {
                strInstallationDir = ConfigurationManager.AppSettings[SharedDriveRoot];
            }
            else
            {
                strInstallationDir = GetInstallationDir();
            }
            return strInstallationDir;
        }

        /// <summary>
        /// To Get the Installed Directory from the Registry Settings
        /// <example><para>The following example demonstrates the GetInstallationDir() method.
        /// This function will return the installed directory path</para></example>
        /// </summary>
        /// <returns>Return installed directory path</returns>
        public static string GetInstallationDir()
        {
            string strInstallationDir;
            
            // Reads the installed path from the registry through RegistrySettings.ReadValue;
            // nothing is cached, so each call reads it again.
            strInstallationDir = RegistrySettings.ReadValue(@"SOFTWARE\WELBEZA", @"Installed Path");
            // A missing value becomes an empty string rather than null, so the many concatenations
            // in callers never receive null from here.
            if (strInstallationDir != null)
            {
                return strInstallationDir;
            }
            return "";
        }

        #endregion

        #region Methods to handle ALParam data
        /// <summary>
        /// This method will return the content of the parameters stored in querystring.
        /// </summary>
        /// <param name="InputParam">Parameter name that needs to be looked in query strings.</param>
        /// <returns>value of the passed parameter within url string</returns>
        public string GetParamValue(string InputParam)
        {
            string strOutput = null;
            // Note: 
            // The querystring will be passed by ASPX pages OR by other clients(in case of flash\Web Service)
            try
            {
                // Null until DecryptParam has run; then nothing is looked up and null is returned.
                if (m_ParamList != null)
                {
                    // Keys are stored upper-cased, so the lookup ignores the name's case:
                    // 'sessionid' finds the entry stored as 'SESSIONID'.
                    if(m_ParamList.TryGetValue(InputParam.ToUpper(), out strOutput) == false)
                    {
                        // Names absent from the decoded list fall back to Request.Params, which
                        // merges query string, form fields, cookies and server variables.
                        return m_HttpContext.Request.Params[InputParam];
                    }
                    else
                    {
                        if (strOutput == null)
                        {
                            return m_HttpContext.Request.Params[InputParam];
                        }

                        // An entry such as 'Mode=' returns an empty string here rather than
                        // falling back to the request.
                        return strOutput;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                // Any exception, for example a null InputParam in ToUpper or a null context in the
                // fallback, yields null.
                return null;
            }
        }

        /// <summary>
        /// Decodes the current request's parameters and copies the five standard values into the
        /// caller's ALParam and this instance. When the CopyURLAllowed setting is 'FALSE' it then
        /// redirects to the tenant's ShowError page if the TokenID in the URL differs from the
        /// current session ID. Missing or empty parameters leave the ALParam fields as they were.
        /// </summary>
        public void InitALParam(ref ALParam objALParam)
        {
            string strParam = "";

            // Must come first: it rebuilds m_ParamList from the current URL, and every
            // GetParamValue call below reads that list.
            DecryptParam(); //Session Hijacking
            strParam = GetParamValue(@"SessionID");
            // Empty and missing values are both skipped, so previously set ALParam fields survive.
            if (strParam != "" && strParam != null)
            {
                objALParam.SessionID = strParam;
                m_SessionID = objALParam.SessionID;
            }
            strParam = GetParamValue(@"UserID");
		    if(strParam  != "" && strParam  != null)
            {
                objALParam.UserID = strParam;
                m_UserID = objALParam.UserID;
            }

            strParam = GetParamValue(@"TenantName");
            if(strParam != "" && strParam != null)
            {
                objALParam.TenantName = strParam;
                m_TenantName = objALParam.TenantName;
            }

            strParam = GetParamValue(@"Language");  
            if(strParam  != "" && strParam != null)
            {
                objALParam.Language = strParam;
                m_Language  = objALParam.Language;
            }

            strParam = GetParamValue(@"SolutionName");    
            if(strParam != "" && strParam != null)
            {
                objALParam.SolutionName = strParam;
                m_SolutionName = objALParam.SolutionName;
            }

            //SessionHijacking
            string copyURLAllowed = ConfigurationManager.AppSettings["CopyURLAllowed"];
            // The comparison is exact and case-sensitive: only the literal 'FALSE' turns the token
            // check on; 'false' or a missing key leaves it off.
            if (copyURLAllowed == "FALSE")
            {
                // TokenID normally arrives inside the encrypted Param, added from the session ID
                // when EncryptURL or EncodeURLForResponseRedirects built the link.
                strParam = GetParamValue("TokenID");

                // A redirect happens only when a TokenID is present, a session exists, the token
                // differs from the current session ID and the request path does not end with
                // Upload.axd (case ignored); a URL without any TokenID passes.
                if (strParam != null && HttpContext.Current.Session != null && 
                    strParam != HttpContext.Current.Session.SessionID && 
                    !m_HttpContext.Request.Path.EndsWith("Upload.axd", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The error page address sits under the tenant's virtual folder, e.g.
                    // '/T/Common/ASPX/ShowError.aspx?' for tenant 'T'.
                    StringBuilder sbShowErrorURL = new StringBuilder(500);
                    sbShowErrorURL.AppendFormat("/{0}/Common/ASPX/ShowError.aspx?", m_TenantName);

                    StringBuilder sbParams = new StringBuilder(400);
                    // ThemeName, ErrorCode, SolutionName and similar fields are sent empty; only
                    // the standard values, the localized ERR_INVALIDURL_SHARED message and its
                    // resource ID are filled.
                    sbParams.AppendFormat("SessionID={0}&UserID={1}&TenantName={2}&Language={3}&ThemeName=",
                                         m_SessionID, m_UserID, m_TenantName, m_Language);
                    
                    sbParams.AppendFormat("&ErrorCode=&SolutionName=&WidgetName=&ErrorMessage={0}&BusinessObject=", 
                                          Localization.GetString("ALErrorResource", m_TenantName, "ERR_INVALIDURL_SHARED"));
                    
                    sbParams.AppendFormat("&ErrorMsgFilePath=&ErrorMsgFileName=&ResourceID=ERR_INVALIDURL_SHARED&ErrorType=&Backurl=/{0}/", m_TenantName);

                    // EncryptURL also appends this session's TokenID because the text contains
                    // SessionID, so the error page link carries the current token.
                    sbShowErrorURL.AppendFormat("Param={0}", EncryptURL(sbParams.ToString()));
                    // Response.Redirect with one argument ends the response, so the caller's code
                    // after InitALParam does not run for this request.
                    m_HttpContext.Response.Redirect(sbShowErrorURL.ToString());
                }
            }
        }

        /// <summary>
        /// This is to encrypt and replace special characters in the QueryString Param(URL).
        /// </summary>
        /// <param name="inputURL">url string</param>
        /// <returns>return encrypted url string</returns>
        public string EncryptURL(string inputURL)
        {
           // Null input returns an empty string without encryption.
           if(inputURL != null)
            {
               // TokenID from the current session is added only when the text contains SessionID
               // and no TokenID yet, so repeated calls do not add it twice. Example:
               // 'SessionID=1&UserID=u' becomes 'SessionID=1&UserID=u&TokenID=' plus the session
               // ID before encryption.
               if (HttpContext.Current != null && HttpContext.Current.Session!=null && !inputURL.Contains("TokenID") && inputURL.Contains("SessionID"))
                {
                    inputURL = inputURL + "&TokenID=" + HttpContext.Current.Session.SessionID;
                }
                // The encryption itself is done by an ALCommon instance; DecryptURL is the reverse
                // path.
                ALCommon objALCommon = new ALCommon();
                return objALCommon.EncryptURL(inputURL);
            }
            return "";
        }

        /// <summary>
        /// Rebuilds m_ParamList from the current request: a Param value is decrypted with
        /// DecryptURL, otherwise the plain query of the raw URL is used. The text is split on
        /// '&amp;' and each 'name=value' pair is stored under its upper-cased name; the first
        /// occurrence of a name wins and pairs without '=' are dropped. m_HttpContext must be set
        /// beforehand.
        /// </summary>
        public void DecryptParam()
        {
            string strRawOriginalUrl = null;
            string[] strURLSplit = new string[2];
            string strEncFormat = null;
            string strParamName = null;
            string strParamValue = null;
            int iPos = 0;
            int iEqualPos = 0;

            //Get Complete requesting URL String
            if (m_HttpContext != null)
            {
                // RawUrl is the path and query as the client sent them, still URL-encoded.
                strRawOriginalUrl  = m_HttpContext.Request.RawUrl;
            }
            // Spaces become '+' in this copy, which only feeds the plain query branch below.
            strRawOriginalUrl  = strRawOriginalUrl.Replace(' ', '+');
            // Get Param from URL
            strEncFormat = m_HttpContext.Request.Params[@"Param"];

            //Check if Param exist, otherwise decrypt other Params in the Url
            if (!string.IsNullOrEmpty(strEncFormat))
            {
                // Restore '+' characters of base64 encoded values
                m_UrlForGetparam = DecryptURL(strEncFormat.Replace(' ', '+'));
            }
            else
            {
                // Without Param the raw query after '?' is used as is, so values stay URL-encoded
                // in the list; 'a%20b' is stored unchanged.
                iPos = 0;
                iPos = strRawOriginalUrl.IndexOf('?');
                // With no '?' after position 0, m_UrlForGetparam keeps whatever an earlier call on
                // this instance left in it.
                if (iPos > 0)
                {
                    strURLSplit[0] =strRawOriginalUrl.Substring(0, iPos);
                    if (iPos != strRawOriginalUrl.Length - 1)
                    {
                        strURLSplit[1] = strRawOriginalUrl.Substring(iPos + 1);
                    }
                    // A trailing '?' leaves slot 1 null, so nothing is assigned either.
                    if (strURLSplit[1] != null)
                    {
                        m_UrlForGetparam = strURLSplit[1];
                    }
                }
            }

            // The variable is reused below only as the throwaway out argument of TryGetValue.
            strEncFormat = null;

            // Prepare parameter list by decrypted string.
            m_ParamList = new Dictionary<string, string>();

            // An empty or null query leaves an empty list (not null), so GetParamValue then falls
            // back to Request.Params for every name.
            if ((m_UrlForGetparam != null) && (m_UrlForGetparam != ""))
            {
                // Splitting on '&' would cut any value that contains '&'; PrepareErrorPageUrl
                // escapes '&' in BackUrl and URL-encodes the message, which keeps those values in
                // one piece here.
                foreach (string str in m_UrlForGetparam.Split('&'))
                {
                    // Only the first '=' separates name and value, so 'Backurl=/a?b=c' is stored
                    // as BACKURL with value '/a?b=c'.
                    iEqualPos = str.IndexOf("=");
                    if (iEqualPos != -1)
                    {
                        strParamName = str.Substring(0, iEqualPos);
                        strParamValue = "";
                        // 'name=' at the end of a pair gives an empty value rather than a
                        // Substring call past the end.
                        if (iEqualPos < str.Length - 1)
                        {
                            strParamValue = str.Substring(iEqualPos + 1);
                        }
                        // Duplicates: 'Mode=1&mode=2' keeps '1', because both names upper-case to
                        // MODE and only the first is added.
                        if (!m_ParamList.TryGetValue(strParamName.ToUpper(), out strEncFormat))
                        {
                            m_ParamList.Add(strParamName.ToUpper(), strParamValue);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the app setting for KeyName, or KeyName itself when no such key exists, so a
        /// missing setting shows up as its own name rather than null.
        /// </summary>
        public string GetAppSettingsKeyfromWebConfig(string KeyName)
        {
            string strKeyValue = null;

            GetInstallationDir();

            strKeyValue = ConfigurationManager.AppSettings.Get(KeyName);

            if (strKeyValue != null)
            {
                return strKeyValue;
            }
            return KeyName;
        }

        /// <summary>
        /// Trim the input string and also replaces any special characters in it by its escape character.
        /// </summary>
        /// <param name="InputString">String</param>
        /// <returns>Trim and replaced string</returns>
        public static string TrimAndReplaceSpecialChars(string InputString)
        {
            //`(~tilde)'(single quote)"(double quote");"(semi colon)//(doubleforward slash)/t(tab).
            InputString = ALCommon.TrimAndReplaceSpecialChars(InputString);
            return InputString;
        }

        /// <summary>
        /// Returns the path for concern XSLTs that need to be accessed from any of the pages.
        /// </summary>
        /// <param name="TenantName"></param>
        /// <param name="SolutionName"></param>
        /// <returns></returns>
        public static string GetXSLTPath(string TenantName, string SolutionName)
        {
            StringBuilder sbConfigLoc = null; //String builder object
            sbConfigLoc = new StringBuilder();
            // An empty or null solution drops that level: tenant 'T' alone gives
            // '<install>T\XSLT\', with solution 'S' it gives '<install>T\S\XSLT\'. SHAREDDRIVEROOT
            // is not consulted and nothing is checked for existence.
            if (SolutionName != null && SolutionName != "")
            {
                sbConfigLoc.AppendFormat("{0}{1}\\{2}\\XSLT\\", GetInstallationDir(), TenantName, SolutionName);
            }
            else
            {
                sbConfigLoc.AppendFormat("{0}{1}\\XSLT\\", GetInstallationDir(), TenantName);
            }
            return sbConfigLoc.ToString();
        }

        /// <summary>
        /// This function will change the attribute Persisted from False to True at server side and creates corresponding temp XML files in respective temp folder .
        /// It also doesn't persists data to DB.
        /// <example><para>The following example demonstrates the ProcessFileSystems() method.
        /// It accepts sessionid : Logged in Sessionid, InputXML: String that can then be converted to XmlDocument using the load method.
        /// This function will change the attribute Persisted from False to True at server side and saves the concern records in 
        /// respective temp files.</para></example>
        /// </summary>
        /// <param name="SessionID">ALParam Session ID.</param>
        /// <param name="InputXML">Input XML string.</param>
        public static void ProcessFileSystems(string SessionID, string InputXML)
        {
            XmlDocument objInputXMLDoc = null;
            XmlDocument objBiderXMLDoc = null;
            XmlDocument objXMLDoc = null;
            XmlNodeList objFeilds = null;
            XmlNodeList objTmpFeilds = null;
            StringBuilder objFileName = null;
            string strFieldName = null;
            string TempFilePath = null;

            try
            {
                objInputXMLDoc = new XmlDocument();
                objInputXMLDoc.LoadXml(InputXML);
                // Files are written into the session temp folder from GetTempPath, which creates
                // it when needed.
                TempFilePath = GetTempPath(SessionID.ToString());

                //Process BINDER values
                objFeilds = objInputXMLDoc.SelectNodes("descendant::FILESYSTEM/BINDER");
                // Each BINDER under any FILESYSTEM element becomes its own file named after its
                // FIELDNAME child, e.g. FIELDNAME 'Docs' gives '<temp>Docs.xml'; a later entry
                // with the same name overwrites the earlier file.
                foreach (XmlNode objField in objFeilds)
                {
                    // A BINDER without FIELDNAME throws here, and the outer catch then silently
                    // stops processing of all remaining entries.
                    strFieldName = objField.SelectSingleNode("FIELDNAME").InnerText;
                    objFileName = new StringBuilder();
                    objFileName.AppendFormat("{0}{1}.xml", TempFilePath, strFieldName);

                    //Process the XML & copy the modified Binder values 
                    objBiderXMLDoc = new XmlDocument();
                    // The binder is copied into its own document so marking its FILE children
                    // leaves the input document untouched.
                    objBiderXMLDoc.LoadXml(objField.OuterXml);

                    // Every FILE directly under the copied BINDER is marked Persisted='True'
                    // before the copy is saved.
                    objTmpFeilds = objBiderXMLDoc.SelectNodes("//BINDER/FILE");
                    foreach (XmlNode Entry in objTmpFeilds)
                    {
                        ((XmlElement)Entry).SetAttribute("Persisted", "True");
                    }

                    objBiderXMLDoc.Save(objFileName.ToString());
                }

                //Process FileSystem values
                objFeilds = objInputXMLDoc.SelectNodes("descendant::FILESYSTEM/FILE");
                // Loose FILE elements under FILESYSTEM are handled the same way, except that the
                // attribute is set on the node of the input document before it is copied out.
                foreach (XmlNode objField in objFeilds)
                {
                    strFieldName = objField.SelectSingleNode("FIELDNAME").InnerText;

                    objFileName = new StringBuilder();
                    objFileName.AppendFormat("{0}{1}.xml", TempFilePath, strFieldName);

                    ((XmlElement)objField).SetAttribute("Persisted", "True");

                    //Process the XML
                    objXMLDoc = new XmlDocument();
                    // OuterXml makes the FILE element itself the root of the saved file.
                    objXMLDoc.LoadXml(objField.OuterXml);
                    objXMLDoc.Save(objFileName.ToString());
                }
            }
            catch (System.Exception Ex)
            {
                //Because of this error function may not work but we are not raising this error to BO
            }
        }

        /// <summary>
        /// This method will return shared data folder directory path based on the concern type parameter passed to it.
        /// Like in case of UploadedFiles we will get shared drive folder path for uploaded files.
        /// Please note that since config XMLs also need same validation hence passing type parameter allows us to avoid 
        /// redundant lines as we already have similar logic developed for uploaded files
        /// </summary>
        /// <param name="Type">Type param of enumerator type that allow us to identify the concern shared drive folder i.e. for which types we need the path</param>
        /// <returns>Return configuration shared drive path</returns>
        private static string GetDataFolderPath(Type Type)
        {
            string strConfigurationFilesPath = null;

            // All three enum members read the same DataFolderPath setting; any other value, such
            // as an integer cast outside the enum, returns null.
            switch(Type.ToString())
            {
                case "UploadedFiles":
                case "DownloadFiles":
                case "ConfigXML":
                    strConfigurationFilesPath = ConfigurationManager.AppSettings.Get("DataFolderPath");
                    break;
            }
            return strConfigurationFilesPath;
        }

        /// <summary>
        /// This method will return the virtual folder name that can be used to access the concern folder on other than same
        /// physical drive on server.
        /// </summary>
        /// <param name="Type">Type param of enumerator type that allow us to identify the concern virtual folder i.e. for which types we need the path</param>
        /// <returns>Return virtual folder name</returns>
        private static string GetVirtualDirForDataFolderPath(Type Type)
        {
            string strConfigurationFilesPath = null;

            // As in GetDataFolderPath(Type), every member maps to the DataFolder setting and
            // anything else yields null.
            switch(Type.ToString())
            {
                case "UploadedFiles":
                case "DownloadFiles":
                case "ConfigXML":
                    strConfigurationFilesPath = ConfigurationManager.AppSettings.Get("DataFolder");
                    break;
            }
            return strConfigurationFilesPath;
        }

        /// <summary>
        /// This method will return shared uploaded file path for the concern tenant
        /// </summary>
        /// <param name="TenantName"></param>
        /// <returns>directory path with shared drive path if available else it will throw file path from normal bo installation</returns>
        public static string GetUploadFilePath(string TenantName)
        {
            StringBuilder sbInstalledDirPath = null;
            String SharedDrivePath = null;
            String strFolderPath = null;

            try
            {
                SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveRoot];
                if (!string.IsNullOrEmpty(SharedDrivePath))
                {
                    //New Shared Drive Logic
                    sbInstalledDirPath = new StringBuilder(100);
                    sbInstalledDirPath.Append(SharedDrivePath);
                    // Unlike GetDataFolderPath, a separator is inserted before the tenant here, so
                    // the result is root + '\T\UploadedFiles\' whatever the root ends with.
                    sbInstalledDirPath.Append("\\" + TenantName + "\\UploadedFiles\\");
                    strFolderPath = sbInstalledDirPath.ToString();
                    // Created on demand, with any missing parents.
                    if (!Directory.Exists(strFolderPath))
                    {
                        Directory.CreateDirectory(strFolderPath);
                    }
                    SharedDrivePath = null;
                    sbInstalledDirPath = null;
                    return strFolderPath;
                }
                else
                {
                    //Old Logic - No Shared Drive concept
                    sbInstalledDirPath = new StringBuilder();
                    // Installation layout '<install>T\UploadedFiles\', created through
                    // DirectoryInfo when missing.
                    sbInstalledDirPath.AppendFormat("{0}{1}\\UploadedFiles\\", GetInstallationDir(), TenantName);

                    DirectoryInfo objAuditDir = new DirectoryInfo(sbInstalledDirPath.ToString());
                    if (!objAuditDir.Exists)
                    {
                        objAuditDir.Create();
                    }
                    objAuditDir = null;
                    return sbInstalledDirPath.ToString();
                }                
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// This method will return shared uploaded file path for the concern tenant along with concern session
        /// </summary>
        /// <param name="TenantName"></param>
        /// <param name="SessionID"></param>
        /// <returns>directory path with shared drive path if available else it will throw file path from normal bo installation</returns>
        public static string GetUploadFilePath(string TenantName, string SessionID)
        {
            StringBuilder UploadedFilesFolder = null;
            StringBuilder sbInstalledDirPath = null;
            String SharedDrivePath = null;
            String strFolderPath = null;

            try
            {
                SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveRoot];
                if (!string.IsNullOrEmpty(SharedDrivePath))
                {
                    //New code for Shared drive
                    sbInstalledDirPath = new StringBuilder(100);
                    sbInstalledDirPath.Append(SharedDrivePath);
                    sbInstalledDirPath.Append("\\" + TenantName + "\\");
                    // The session gets its own subfolder: root + '\T\UploadedFiles\<session>\'.
                    sbInstalledDirPath.Append("UploadedFiles\\" + SessionID + "\\");
                    strFolderPath = sbInstalledDirPath.ToString();
                    if (!Directory.Exists(strFolderPath))
                    {
                        Directory.CreateDirectory(strFolderPath);
                    }
                    SharedDrivePath = null;
                    sbInstalledDirPath = null;
                    return strFolderPath;
                }
                else
                {
                    //Old Logic - No Shared Drive concept
                    UploadedFilesFolder = new StringBuilder();
                    // Same layout under the installation directory,
                    // '<install>T\UploadedFiles\<session>\', created with its parents.
                    UploadedFilesFolder.AppendFormat(@"{0}{1}\UploadedFiles\{2}\", GetInstallationDir(), TenantName, SessionID);
                    
                    DirectoryInfo objAuditDir = new DirectoryInfo(UploadedFilesFolder.ToString());
                    if (!objAuditDir.Exists)
                    {
                        objAuditDir.Create();
                    }
                    objAuditDir = null;
                    return (UploadedFilesFolder.ToString());
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// This method created the folder structure and returns path of the Download files folder
        /// </summary>
        /// <param name="TenantName"></param>
        /// <returns>string</returns>
        public static string GetDownloadFilePath(string TenantName)
        {
            StringBuilder sbInstalledDirPath = null;
            String SharedDrivePath = null;
            String strFolderPath = null;

            try
            {
                SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveRoot];
                if (!string.IsNullOrEmpty(SharedDrivePath))
                {
                    // New logic for Shared Drive
                    sbInstalledDirPath = new StringBuilder(100);
                    sbInstalledDirPath.Append(SharedDrivePath);
                    // No separator before the tenant here, as in GetDataFolderPath: root
                    // 'S:\Share\' and tenant 'T' give 'S:\Share\T\DownloadFiles\'.
                    sbInstalledDirPath.Append(TenantName);
                    sbInstalledDirPath.Append("\\DownloadFiles\\");
                    strFolderPath = sbInstalledDirPath.ToString();
                    if (!Directory.Exists(strFolderPath))
                    {
                        Directory.CreateDirectory(strFolderPath);
                    }
                    SharedDrivePath = null;
                    sbInstalledDirPath = null;
                    return strFolderPath;
                }
                else
                {
                    //Old logic - no Shared Drive path
                    sbInstalledDirPath = new StringBuilder();
                    // Installation layout '<install>T\DownloadFiles\', created when missing.
                    sbInstalledDirPath.AppendFormat("{0}{1}\\DownloadFiles\\", GetInstallationDir(), TenantName);

                    DirectoryInfo objAuditDir = new DirectoryInfo(sbInstalledDirPath.ToString());
                    if (!objAuditDir.Exists)
                    {
                        objAuditDir.Create();
                    }
                    objAuditDir = null;
                    return sbInstalledDirPath.ToString();
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Session-specific download folders are resolved entirely by ALCommon, not by the
        /// shared-drive logic of this class.
        /// </summary>
        public static string GetDownloadFilePath(string TenantName, string SessionID)
        {
	        return (ALCommon.GetDownloadFilePath(TenantName, SessionID));
        }

        /// <summary>
        /// This function will return the HTTP path of the uploaded files folder.
        /// <example><para>The following example demonstrates the GetHTTPUploadFilePath() method.
        /// It accepts the tenant name and returns the uploaded files path</para></example>
        /// </summary>
        /// <param name="TenantName"></param>
        /// <returns>string</returns>
        public static string GetHTTPUploadFilePath(string TenantName)
        {
            StringBuilder sbInstalledDirPath = null;
            String SharedDrivePath = null;
            String strFolderPath = null;

            try
            {
                // Reads the web alias setting rather than the physical root, since the result is a
                // browser path and nothing is created on disk.
                SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveHttpPath];
                if (!string.IsNullOrEmpty(SharedDrivePath))
                {
                    //New code for case of Shared drive                
                    sbInstalledDirPath = new StringBuilder(100);
                    // Segments are joined with doubled forward slashes: alias 'share' and tenant
                    // 'T' give '/share//T//UploadedFiles//'.
                    sbInstalledDirPath.Append("/" + SharedDrivePath);
                    sbInstalledDirPath.Append("//" + TenantName + "//UploadedFiles//");
                    strFolderPath = sbInstalledDirPath.ToString();
                    SharedDrivePath = null;


                    return strFolderPath;
                }
                else
                {
                    //Old code
                    sbInstalledDirPath = new StringBuilder();
                    // Without the alias the tenant's own virtual folder serves the files:
                    // '/T/UploadedFiles/'.
                    sbInstalledDirPath.AppendFormat("/{0}/UploadedFiles/", TenantName);
                    return sbInstalledDirPath.ToString();
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// This function will return FilePath folder which will be used to show files over the HTTP path .
        /// Uploaded files.This function referece from http://localhost/Welbeza/Uploadedfiles/.  
        /// </summary>
        /// <param name="TenantName"></param>
        /// <param name="SessionID"></param>
        /// <returns>string</returns>
        public static string GetHTTPUploadFilePath(string TenantName, string SessionID)
        {
            StringBuilder sbInstalledDirPath = null;
            String SharedDrivePath = null;
            String strFolderPath = null;

            try
            {
                SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveHttpPath];
                if (!string.IsNullOrEmpty(SharedDrivePath))
                {
                    //New code for case of Shared drive                
                    sbInstalledDirPath = new StringBuilder(100);
                    sbInstalledDirPath.Append("/" + SharedDrivePath);
                    sbInstalledDirPath.Append("//" + TenantName);
                    // Session version: '/share//T//UploadedFiles//abc//' for session 'abc'.
                    sbInstalledDirPath.Append("//UploadedFiles//" + SessionID + "//");
                    strFolderPath = sbInstalledDirPath.ToString();
                    SharedDrivePath = null;
                    return strFolderPath;
                }
                else
                {
                    //Old Code
                    sbInstalledDirPath = new StringBuilder();
                    // Without the alias: '/T/UploadedFiles/abc/'.
                    sbInstalledDirPath.AppendFormat("/{0}/UploadedFiles/{1}/", TenantName, SessionID);
                    return sbInstalledDirPath.ToString();
                }
            }
            catch
            {
                // This overload uses a bare throw, which keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// This function will return FilePath folder which will be used to show files over the HTTP path .
        /// Uploaded files.This function referece from https://MediaServerIP/Media/.  
        /// </summary>
        /// <param name="TenantName"></param>
        /// <returns>string</returns>
        public static string GetHTTPPathForMediaServer(string TenantName)
        {
            StringBuilder sbInstalledDirPath = null;
            String commProtocol = null;
            String ServerIp = null;
            String VirtualDirectory = null;

            try
            {
                // The protocol prefix comes from the registry and is placed directly before the
                // host with nothing in between, so it carries its own '://'.
                commProtocol = ALCommon.ReadRegistryValue(@"SOFTWARE\Welbeza", @"Communication Protocol");
                ServerIp = ConfigurationManager.AppSettings[MediaServerIP];
                VirtualDirectory = ConfigurationManager.AppSettings[MediaServerVirtualDirectory];

                // Both host and virtual directory must be non-empty for an absolute media-server
                // URL; otherwise the relative download path is used.
                if (!string.IsNullOrEmpty(ServerIp) && !string.IsNullOrEmpty(VirtualDirectory))
                {
                    sbInstalledDirPath = new StringBuilder(100);
                    sbInstalledDirPath.Append(commProtocol);
                    sbInstalledDirPath.Append(ServerIp);
                    sbInstalledDirPath.Append("//" + VirtualDirectory);
                    sbInstalledDirPath.Append("//" + TenantName);
                    sbInstalledDirPath.Append("//DownloadFiles//");
                    commProtocol = null;
                    ServerIp = null;
                    VirtualDirectory = null;
                    // Both the absolute and the relative result go through
                    // ALCommon.GetURLWithPortNumber before being returned.
                    return ALCommon.GetURLWithPortNumber(sbInstalledDirPath.ToString());
                }
                else
                {
                    return ALCommon.GetURLWithPortNumber(GetHTTPDownloadFilePath(TenantName));
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// This function will return FilePath folder which will be used to show files over the HTTP path .
        /// Uploaded files.This function referece from https://MediaServerIP/Media/.  
        /// </summary>
        /// <param name="TenantName"></param>
        /// <param name="SessionID"></param>
        /// <returns>string</returns>
        public static string GetHTTPPathForMediaServer(string TenantName, string SessionID)
        {
            StringBuilder sbInstalledDirPath = null;
            String commProtocol = null;
            String ServerIp = null;
            String VirtualDirectory = null;

            try
            {
                commProtocol = ALCommon.ReadRegistryValue(@"SOFTWARE\Welbeza", @"Communication Protocol");
                ServerIp = ConfigurationManager.AppSettings[MediaServerIP];
                VirtualDirectory = ConfigurationManager.AppSettings[MediaServerVirtualDirectory];

                if (!string.IsNullOrEmpty(ServerIp) && !string.IsNullOrEmpty(VirtualDirectory))
                {
                    sbInstalledDirPath = new StringBuilder(100);
                    sbInstalledDirPath.Append(commProtocol);
                    sbInstalledDirPath.Append(ServerIp);
                    sbInstalledDirPath.Append("//" + VirtualDirectory);
                    sbInstalledDirPath.Append("//" + TenantName);
                    // Session version adds '//<session>//' after DownloadFiles.
                    sbInstalledDirPath.Append("//DownloadFiles//" + SessionID + "//");
                    commProtocol = null;
                    ServerIp = null;
                    VirtualDirectory = null;
                    return ALCommon.GetURLWithPortNumber(sbInstalledDirPath.ToString());
                }
                else
                {

                    // Falls back to the session download path from GetHTTPDownloadFilePath.
                    return ALCommon.GetURLWithPortNumber(GetHTTPDownloadFilePath(TenantName, SessionID));
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// This function will return FilePath folder which will be used to download xls report .
        /// This function referece from http://localhost/<TenantName>/DownloadFiles/..  
        /// </summary>
        /// <param name="TenantName"></param>
        /// <returns>string</returns>
        public static string GetHTTPDownloadFilePath(string TenantName)
        {
            StringBuilder sbInstalledDirPath = null;
            String SharedDrivePath = null;

            try
            {
                sbInstalledDirPath = new StringBuilder(100);
                SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveHttpPath];
                if (!string.IsNullOrEmpty(SharedDrivePath))
                {
                    //New code for case of Shared drive
                    sbInstalledDirPath.Append("/" + SharedDrivePath);
                    // Alias 'share' and tenant 'T' give '/share//T//DownloadFiles//'.
                    sbInstalledDirPath.Append("//" + TenantName);
                    sbInstalledDirPath.Append("//DownloadFiles//");
                    SharedDrivePath = null;
                    return sbInstalledDirPath.ToString();
                }
                else
                {
                    //Old code                    
                    sbInstalledDirPath.AppendFormat("/{0}/DownloadFiles/", TenantName);
                    // Relative path under the tenant's virtual folder: '/T/DownloadFiles/'.
                    return sbInstalledDirPath.ToString();
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// This function will return FilePath folder which will be used to download xls report .
        /// This function referece from http://localhost/<TenantName>/DownloadFiles/..  
        /// </summary>
        /// <param name="TenantName"></param>
        /// <param name="SessionID"></param>
        /// <returns>string</returns>
        public static string GetHTTPDownloadFilePath(string TenantName, string SessionID)
        {
            StringBuilder sbInstalledDirPath = null;
            String SharedDrivePath = null;
            try
            {
                sbInstalledDirPath = new StringBuilder(100);
                SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveHttpPath];
                if (!string.IsNullOrEmpty(SharedDrivePath))
                {
                    //New code for case of Shared drive
                    sbInstalledDirPath.Append("/" + SharedDrivePath);
                    sbInstalledDirPath.Append("//" + TenantName);
                    // Session version: '/share//T//DownloadFiles//abc//' for session 'abc'.
                    sbInstalledDirPath.Append("//DownloadFiles//" + SessionID + "//");
                    SharedDrivePath = null;
                    return sbInstalledDirPath.ToString();
                }
                else
                {
                    //Old code
                    sbInstalledDirPath.AppendFormat("/{0}/DownloadFiles/{1}/", TenantName, SessionID);
                    return sbInstalledDirPath.ToString();
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Turns month number text into a fixed English month name and joins 'Day Month Year' with
        /// single spaces, e.g. ('5', '3', '2020') gives '5 March 2020'. Day and year are not
        /// checked; a month outside 1 to 12 or non-numeric month text yields an empty string.
        /// </summary>
        public static string GetFormattedDate(string Day,string Month,string Year)
        {
            int tempMonth;
            string szFormattedDate;

            try
            {
                // Convert.ToInt32 turns a null string into 0, which reaches the default case;
                // non-numeric text throws and is caught below.
                tempMonth = Convert.ToInt32(Month);
                switch (tempMonth)
                {
                    case 1:
                        Month = "January";
                        break;
                    case 2:
                        Month = "February";
                        break;
                    case 3:
                        Month = "March";
                        break;
                    case 4:
                        Month = "April";
                        break;
                    case 5:
                        Month = "May";
                        break;
                    case 6:
                        Month = "June";
                        break;
                    case 7:
                        Month = "July";
                        break;
                    case 8:
                        Month = "August";
                        break;
                    case 9:
                        Month = "September";
                        break;
                    case 10:
                        Month = "October";
                        break;
                    case 11:
                        Month = "November";
                        break;
                    case 12:
                        Month = "December";
                        break;
                    default:
                        Month = "";
                        break;
                }
                // An unmatched month returns at once, so a valid day and year alone never produce
                // output.
                if (Month == "")
                {
                    return "";
                }
                szFormattedDate = Day + " " + Month + " " + Year;

            }
            catch (Exception e)
            {
                //Exception has occurred, so, simply return an Empty string value
                szFormattedDate = "";
            }
            return szFormattedDate;
        }

        /// <summary>
        /// Chooses between the shared-drive search and the installation-directory search for a
        /// configuration XML file; both return null when none of their candidate files exists.
        /// </summary>
        public static string GetConfigurationXMLPath(string TenantName, string SolutionName, string WidgetName, string ConfigurationFile)
        {
            string SharedDrivePath = null;

            SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveRoot];

            if (!string.IsNullOrEmpty(SharedDrivePath))
            {
                return GetConfigurationXMLSharedPath(TenantName, SolutionName, WidgetName, ConfigurationFile, SharedDrivePath);
            }
            else
            {
	            return (GetConfigurationXMLFileSystemPath(TenantName, SolutionName, WidgetName, ConfigurationFile));
            }
        }

        /// <summary>
        /// Same as GetConfigurationXMLPath but takes the root from SHAREDDRIVEROOT_DEFAULT; when
        /// that is empty the installation-directory search runs and SHAREDDRIVEROOT is not read.
        /// </summary>
        public static string GetConfigurationXMLPath_Default(string TenantName, string SolutionName, string WidgetName, string ConfigurationFile)
        {
            string SharedDrivePath = null;

            SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveRoot_Default];

            if (!string.IsNullOrEmpty(SharedDrivePath))
            {
                return GetConfigurationXMLSharedPath(TenantName, SolutionName, WidgetName, ConfigurationFile, SharedDrivePath);
            }
            else
            {
                return (GetConfigurationXMLFileSystemPath(TenantName, SolutionName, WidgetName, ConfigurationFile));
            }
        }

        private static string GetConfigurationXMLFileSystemPath(string TenantName, string SolutionName, string WidgetName, string ConfigurationFile)
        {
            string strInstalledDir = null;
            StringBuilder sbConfigLoc = null;
            bool FileExists = false;

            //WelbezaBo/eMerz/TenantName/SolutionName/Widgets/WidgetName/XML
            try
            {
                //Get Insallation directory path
                strInstalledDir = GetInstallationDir();
                sbConfigLoc = new StringBuilder();
                if (WidgetName != null && WidgetName != "")
                {
                    if (SolutionName != null && SolutionName != "")
                    {
                        // A backslash follows the installation directory here, so install
                        // 'C:\App', tenant 'T', solution 'S', widget 'W' and file 'F' give the
                        // first candidate 'C:\App\T\S\Widgets\W\Configuration\XML\F.xml'.
                        sbConfigLoc.AppendFormat("{0}\\{1}\\{2}\\Widgets\\{3}\\Configuration\\XML\\{4}.xml", strInstalledDir, TenantName, SolutionName, WidgetName, ConfigurationFile);
                        FileExists = System.IO.File.Exists(sbConfigLoc.ToString());
                        if (FileExists)
                        {
                            return sbConfigLoc.ToString();
                        }

                        // Clearing the builder before each new candidate keeps the formatted paths
                        // from running together.
                        sbConfigLoc.Remove(0, sbConfigLoc.Length);
                        // Second candidate, the solution-prefixed file in the tenant's widget
                        // folder: '...\T\Widgets\W\Configuration\XML\S_F.xml'.
                        sbConfigLoc.AppendFormat("{0}\\{1}\\Widgets\\{2}\\Configuration\\XML\\{3}_{4}.xml", strInstalledDir, TenantName, WidgetName, SolutionName, ConfigurationFile);
                        FileExists = System.IO.File.Exists(sbConfigLoc.ToString());
                        if (FileExists)
                        {
                            return sbConfigLoc.ToString();
                        }

                        sbConfigLoc.Remove(0, sbConfigLoc.Length);
                        // Last candidate: the widget's generic file 'F.xml' in the same folder.
                        sbConfigLoc.AppendFormat("{0}\\{1}\\Widgets\\{2}\\Configuration\\XML\\{3}.xml", strInstalledDir, TenantName, WidgetName, ConfigurationFile);
                        FileExists = System.IO.File.Exists(sbConfigLoc.ToString());
                        if (FileExists)
                        {
                            return sbConfigLoc.ToString();
                        }
                        return null;
                    }
                    
                    // With no solution only the generic widget file is tried; the Remove does
                    // nothing on the still-empty builder.
                    sbConfigLoc.Remove(0, sbConfigLoc.Length);
                    sbConfigLoc.AppendFormat("{0}\\{1}\\Widgets\\{2}\\Configuration\\XML\\{3}.xml", strInstalledDir, TenantName, WidgetName, ConfigurationFile);
                    FileExists = System.IO.File.Exists(sbConfigLoc.ToString());
                    if (FileExists)
                    {
                        return sbConfigLoc.ToString();
                    }
                    return null;
                }

                // Without a widget only the solution-level file
                // '<install>\T\S\Configuration\XML\F.xml' is checked.
                sbConfigLoc.AppendFormat("{0}\\{1}\\{2}\\Configuration\\XML\\{3}.xml", strInstalledDir, TenantName, SolutionName, ConfigurationFile);
                FileExists = System.IO.File.Exists(sbConfigLoc.ToString());
                if (FileExists)
                {
                    return sbConfigLoc.ToString();
                }
                return null;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Mirrors GetConfigurationXMLFileSystemPath with the given root as prefix, but no
        /// separator is inserted after the root, so the setting's trailing backslash supplies it.
        /// </summary>
        private static string GetConfigurationXMLSharedPath(string TenantName, string SolutionName, string WidgetName, string ConfigurationFile, string SharedDrivePath)
        {
            string strInstalledDir = null;
            StringBuilder sbConfigLoc = null;
            bool FileExists = false;

            //SharedDrivePath\TenantName\SolutionName\Widgets\WidgetName\XML
            try
            {
                //Get Shared Drive Path
                strInstalledDir = SharedDrivePath;
                sbConfigLoc = new StringBuilder(100);
                if (WidgetName != null && WidgetName != "")
                {
                    if (SolutionName != null && SolutionName != "")
                    {
                        // First candidate: root + 'T\S\Widgets\W\Configuration\XML\F.xml'.
                        sbConfigLoc.AppendFormat("{0}{1}\\{2}\\Widgets\\{3}\\Configuration\\XML\\{4}.xml", strInstalledDir, TenantName, SolutionName, WidgetName, ConfigurationFile);
                        FileExists = System.IO.File.Exists(sbConfigLoc.ToString());
                        if (FileExists)
                        {
                            return sbConfigLoc.ToString();
                        }

                        sbConfigLoc.Remove(0, sbConfigLoc.Length);
                        // Then the tenant widget folder with the solution-prefixed name 'S_F.xml'.
                        sbConfigLoc.AppendFormat("{0}{1}\\Widgets\\{2}\\Configuration\\XML\\{3}_{4}.xml", strInstalledDir, TenantName, WidgetName, SolutionName, ConfigurationFile);
                        FileExists = System.IO.File.Exists(sbConfigLoc.ToString());
                        if (FileExists)
                        {
                            return sbConfigLoc.ToString();
                        }

                        sbConfigLoc.Remove(0, sbConfigLoc.Length);
                        // Then the widget's generic 'F.xml'; null if that is missing too.
                        sbConfigLoc.AppendFormat("{0}{1}\\Widgets\\{2}\\Configuration\\XML\\{3}.xml", strInstalledDir, TenantName, WidgetName, ConfigurationFile);
                        FileExists = System.IO.File.Exists(sbConfigLoc.ToString());
                        if (FileExists)
                        {
                            return sbConfigLoc.ToString();
                        }
                        return null;
                    }
                    sbConfigLoc.Remove(0, sbConfigLoc.Length);
                    sbConfigLoc.AppendFormat("{0}{1}\\Widgets\\{2}\\Configuration\\XML\\{3}.xml", strInstalledDir, TenantName, WidgetName, ConfigurationFile);
                    FileExists = System.IO.File.Exists(sbConfigLoc.ToString());
                    if (FileExists)
                    {
                        return sbConfigLoc.ToString();
                    }
                    return null;
                }

                // No widget: only root + 'T\S\Configuration\XML\F.xml' is tried.
                sbConfigLoc.AppendFormat("{0}{1}\\{2}\\Configuration\\XML\\{3}.xml", strInstalledDir, TenantName, SolutionName, ConfigurationFile);
                FileExists = System.IO.File.Exists(sbConfigLoc.ToString());
                if (FileExists)
                {
                    return sbConfigLoc.ToString();
                }
                return null;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Searches the same candidate order as the other configuration lookups but under a
        /// Framework folder inside the tenant, using the shared root when configured and the
        /// installation directory otherwise; returns null when no candidate exists.
        /// </summary>
        public static string GetConfigurationXMLPathForFramework(string TenantName, string SolutionName, string WidgetName, string ConfigurationFile)
        {
            string SharedDrivePath;
            string strInstalledDir = null;
            StringBuilder sbConfigLoc = null;
            bool FileExists = false;

            //TenantName\SolutionName\Framework\Widgets\WidgetName\XML
            try
            {
                sbConfigLoc = new StringBuilder();

                SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveRoot];

                // Unlike the shared search above, this method inserts a separator after either
                // root.
                if (string.IsNullOrEmpty(SharedDrivePath))
                {
                    //Get Insallation directory path
                    strInstalledDir = GetInstallationDir();
                }
                else
                {
                    //Get Shared Drive Path
                    strInstalledDir = SharedDrivePath;                  
                }
                
                if (WidgetName != null && WidgetName != "")
                {
                    if (SolutionName != null && SolutionName != "")
                    {
                        // Candidates in order for tenant T, solution S, widget W, file F:
                        // 'T\Framework\S\Widgets\W\...\F.xml', then
                        // 'T\Framework\Widgets\W\...\S_F.xml', then
                        // 'T\Framework\Widgets\W\...\F.xml', each under Configuration\XML.
                        sbConfigLoc.AppendFormat("{0}\\{1}\\Framework\\{2}\\Widgets\\{3}\\Configuration\\XML\\{4}.xml", strInstalledDir, TenantName, SolutionName, WidgetName, ConfigurationFile);
                        FileExists = System.IO.File.Exists(sbConfigLoc.ToString());

                        if (FileExists)
                        {
                            return sbConfigLoc.ToString();
                        }

                        sbConfigLoc.Remove(0, sbConfigLoc.Length);
                        sbConfigLoc.AppendFormat("{0}\\{1}\\Framework\\Widgets\\{2}\\Configuration\\XML\\{3}_{4}.xml", strInstalledDir, TenantName, WidgetName, SolutionName, ConfigurationFile);
                        FileExists = System.IO.File.Exists(sbConfigLoc.ToString());

                        if (FileExists)
                        {
                            return sbConfigLoc.ToString();
                        }

                        sbConfigLoc.Remove(0, sbConfigLoc.Length);
                        sbConfigLoc.AppendFormat("{0}\\{1}\\Framework\\Widgets\\{2}\\Configuration\\XML\\{3}.xml", strInstalledDir, TenantName, WidgetName, ConfigurationFile);
                        FileExists = System.IO.File.Exists(sbConfigLoc.ToString());

                        if (FileExists)
                        {
                            return sbConfigLoc.ToString();
                        }

                        return null;
                    }

                    sbConfigLoc.Remove(0, sbConfigLoc.Length);
                    sbConfigLoc.AppendFormat("{0}\\{1}\\Framework\\Widgets\\{2}\\Configuration\\XML\\{3}.xml", strInstalledDir, TenantName, WidgetName, ConfigurationFile);

                    FileExists = System.IO.File.Exists(sbConfigLoc.ToString());

                    if (FileExists)
                    {
                        return sbConfigLoc.ToString();
                    }

                    return null;
                }
                else
                {
                    //Otherwise build the SolutionPage Specific Path
                    sbConfigLoc.AppendFormat("{0}\\{1}\\Framework\\{2}\\Configuration\\XML\\{3}.xml", strInstalledDir, TenantName, SolutionName, ConfigurationFile);

                    // Solution-level fallback under the Framework folder, checked only when no
                    // widget name is given.
                    FileExists = System.IO.File.Exists(sbConfigLoc.ToString());

                    if (FileExists)
                    {
                        return sbConfigLoc.ToString();
                    }

                    return null;
                }

            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Passes a null widget, which selects the FormBuilder path in the four-argument overload.
        /// </summary>
        public static string GetFormConfigurationXMLPath(string TenantName, string SolutionName, string ConfigurationFileName)
        {
            return GetFormConfigurationXMLPath(TenantName, SolutionName, null, ConfigurationFileName);
        }

        /// <summary>
        /// Unlike the configuration searches, this never returns null: with a widget it checks two
        /// candidates and otherwise returns the generic widget file path unchecked; without a
        /// widget it returns the solution's FormBuilder path without checking it.
        /// </summary>
        public static string GetFormConfigurationXMLPath(string TenantName, string SolutionName, string WidgetName, string ConfigurationFileName)
        {
            StringBuilder sbConfigLoc = null;
            string SharedDrivePath;

            try
            {
                SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveRoot];
                if (string.IsNullOrEmpty(SharedDrivePath))
                {
                    // Uses ALCommon's installation-directory helper rather than GetInstallationDir
                    // of this class.
                    SharedDrivePath = ALCommon.GetInstallationDir();
                }

                sbConfigLoc = new StringBuilder();
                if (!string.IsNullOrEmpty(WidgetName))
                {
                    // Separators are added after the root here, so root 'R', tenant 'T', solution
                    // 'S', widget 'W' and file 'F' give 'R\T\S\Widgets\W\Configuration\XML\F.xml'.
                    sbConfigLoc.Append(SharedDrivePath + "\\" + TenantName + "\\" + SolutionName + "\\Widgets\\" + WidgetName + "\\Configuration\\XML\\" + ConfigurationFileName + ".xml");
                    if (System.IO.File.Exists(sbConfigLoc.ToString()))
                    {
                        return sbConfigLoc.ToString();
                    }

                    sbConfigLoc.Remove(0, sbConfigLoc.Length);
                    // Second candidate: the solution-prefixed file 'S_F.xml' in the tenant widget
                    // folder.
                    sbConfigLoc.Append(SharedDrivePath + "\\" + TenantName + "\\Widgets\\" + WidgetName + "\\Configuration\\XML\\" + SolutionName + "_" + ConfigurationFileName + ".xml");
                    if (System.IO.File.Exists(sbConfigLoc.ToString()))
                    {
                        return sbConfigLoc.ToString();
                    }

                    sbConfigLoc.Remove(0, sbConfigLoc.Length);
                    // Final fallback, returned even when the file is missing, so callers check
                    // existence themselves.
                    sbConfigLoc.Append(SharedDrivePath + "\\" + TenantName + "\\Widgets\\" + WidgetName + "\\Configuration\\XML\\" + ConfigurationFileName + ".xml");
                    return sbConfigLoc.ToString();
                }
                // No widget: 'R\T\S\Configuration\XML\FormBuilder\F.xml', unchecked.
                sbConfigLoc.Append(SharedDrivePath + "\\" + TenantName + "\\" + SolutionName + "\\Configuration\\XML\\FormBuilder\\" + ConfigurationFileName + ".xml");
                return sbConfigLoc.ToString();
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the folder holding form configuration files: the solution's widget folder if it
        /// exists, else the tenant widget folder unchecked, or with no widget the solution's
        /// FormBuilder folder. Only the FormBuilder result ends with a backslash.
        /// </summary>
        public static string GetFormConfigurationFolderPath(string TenantName, string SolutionName, string WidgetName)
        {
            StringBuilder sbConfigLoc = null;
            string SharedDrivePath;

            try
            {
                SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveRoot];
                if (string.IsNullOrEmpty(SharedDrivePath))
                {
                    SharedDrivePath = ALCommon.GetInstallationDir();
                }
                sbConfigLoc = new StringBuilder();

                if (!string.IsNullOrEmpty(WidgetName))
                {
                    sbConfigLoc.Append(SharedDrivePath + "\\" + TenantName + "\\" + SolutionName + "\\Widgets\\" + WidgetName + "\\Configuration\\XML");
                    if (System.IO.Directory.Exists(sbConfigLoc.ToString()))
                    {
                        return sbConfigLoc.ToString();
                    }

                    sbConfigLoc.Remove(0, sbConfigLoc.Length);
                    sbConfigLoc.Append(SharedDrivePath + "\\" + TenantName + "\\Widgets\\" + WidgetName + "\\Configuration\\XML");
                    return sbConfigLoc.ToString();
                }
                sbConfigLoc.Append(SharedDrivePath + "\\" + TenantName + "\\" + SolutionName + "\\Configuration\\XML\\FormBuilder\\");
                return sbConfigLoc.ToString();
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }
                
        /// <summary>
        /// Builds a FormBuilder file path with Framework placed before the tenant, root +
        /// '\Framework\T\S\Configuration\XML\FormBuilder\F.xml', which is the reverse of the
        /// tenant-then-Framework order used by GetConfigurationXMLPathForFramework; the file is not
        /// checked.
        /// </summary>
        public static string GetFormConfigurationXMLPathForFramework(string TenantName, string SolutionName, string ConfigurationFileName)
        {
            StringBuilder sbConfigLoc = null;
            string SharedDrivePath;
            //TenantName\SolutionName\Framework\SolutionPages\XML
            // We do not have any widgets at this stage to take care which location to use
            try
            {
                SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveRoot];
                if (string.IsNullOrEmpty(SharedDrivePath))
                {
                    SharedDrivePath = GetInstallationDir();
                }
                sbConfigLoc = new StringBuilder(20);
                sbConfigLoc.Append(SharedDrivePath + "\\Framework\\" + TenantName + "\\" + SolutionName + "\\Configuration\\XML\\FormBuilder\\" + ConfigurationFileName + ".xml");
                return sbConfigLoc.ToString();
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns a user control's configuration file path: under
        /// '&lt;tenant&gt;\Common\ASCX\&lt;control&gt;\' when no solution is given, else under
        /// '&lt;tenant&gt;\&lt;solution&gt;\ASCX\&lt;control&gt;\'; the file is not checked.
        /// </summary>
        public static string GetConfigurationXMLPathForUserControl(string TenantName, string SolutionName, string UserControlName, string ConfigurationFileName)
        {
            StringBuilder sbConfigLoc = null;
            string SharedDrivePath;

            try
            {
                SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveRoot];
                if (string.IsNullOrEmpty(SharedDrivePath))
                {
                    SharedDrivePath = GetInstallationDir();
                }
                sbConfigLoc = new StringBuilder(20);
                if (string.IsNullOrEmpty(SolutionName))
                {
                    sbConfigLoc.Append(SharedDrivePath + "\\" + TenantName + "\\Common\\ASCX\\" + UserControlName + "\\Configuration\\XML\\" + ConfigurationFileName + ".xml");
                }
                else
                {
                    sbConfigLoc.Append(SharedDrivePath + "\\" + TenantName + "\\" + SolutionName + "\\ASCX\\" + UserControlName + "\\Configuration\\XML\\" + ConfigurationFileName + ".xml");
                }
                return sbConfigLoc.ToString();
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        #region Excetion and Error xml dump functions

        ///<summary>
        /// This funciton will be resposible for dumping the XML information fer the exception code and create the concern XML file.
        ///</summary>
        /// <param name="PageObj"></param>
        /// <param name="PageName"></param>
        /// <param name="FunctionName"></param>
        /// <param name="ExcepObj"></param>
        /// <param name="AdditionalData"></param>
        /// <param name="ErrorMessage"></param>
        /// <returns></returns>
        public static ulong DumpExceptionInfo(System.Web.UI.Page PageObj, string PageName, string FunctionName, System.Exception ExcepObj, string AdditionalData, string ErrorMessage)
        {
            XmlDocument objExceptionXML = null;
            XmlNode objRootNode = null;
            XmlNode objPageNode = null;
            XmlNode objExceptionNode = null;
            XmlNode objNode = null;
            XmlNode objChildNode = null;
            XmlNode objExtraNode = null;
            NameValueCollection objCollection = null;
            string[] aValues = null;
            StringBuilder strParamValue = null;
            NameObjectCollectionBase.KeysCollection objKeysCollection = null;
            StringBuilder strExceptionId = null;

            // Zero is the result whenever the dump is refused or fails.
            ulong nExceptionID=0;
            ALParam objALParam = null;
            
            try
            {
                // Rebuilds the standard parameters from HttpContext.Current to learn the tenant
                // whose Logs folder receives the dump; outside a request the tenant keeps
                // ALParam's default.
                getStandardParameters(ref objALParam);
                // Tenant names containing characters that are invalid in file names, such as path
                // separators, or containing '..' stop the dump with 0, because the name becomes a
                // folder in the dump path.
                if (!string.IsNullOrEmpty(objALParam.TenantName) &&
                    (objALParam.TenantName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || objALParam.TenantName.Contains("..")))
                {
                    return 0;
                }

                // Document layout: a PAGEEXCEPTION root holding PAGE (page attributes, REQUEST and
                // SESSION) and EXCEPTION, plus ADDITIONALINFO when data is given.
                objExceptionXML = new XmlDocument();

                // PAGEEXCEPTION Node
                objRootNode = objExceptionXML.CreateElement("PAGEEXCEPTION");
                objExceptionXML.AppendChild(objRootNode);
                
                // PAGE Node
                objPageNode = objExceptionXML.CreateElement("PAGE");
                objRootNode.AppendChild(objPageNode);
                // Fills PAGE attributes from the page; that helper swallows its own errors, so a
                // partly filled PAGE is possible.
                prepareBasicPageInfo(objExceptionXML, PageObj, ref objPageNode);

                // EXCEPTION Node
                objExceptionNode = objExceptionXML.CreateElement("EXCEPTION");
                objRootNode.AppendChild(objExceptionNode);
                // Appends MESSAGE, STACKTRACE, SOURCE and nested INNEREXCEPTION elements for the
                // whole exception chain.
                prepareExceptionInfo(objExceptionXML, ExcepObj, ref objExceptionNode);

                // REQUEST Node
                objNode = objExceptionXML.CreateElement("REQUEST");
                objPageNode.AppendChild(objNode);

                try
                {
                    // Page.Request throws when the page has no request available, in which case
                    // the current context's request parameters are used.
                    objCollection = PageObj.Request.Params;
                }
                catch(System.Exception Ex)
                {
                    objCollection = HttpContext.Current.Request.Params;
                }

                // PARAMETER
                for (int x = 0; x <= (objCollection.Count - 1); x++)
                {
                    // Each request parameter becomes a PARAMETER with Name and Value; several
                    // values under one key are joined with no separator, so 'a' and 'b' become
                    // 'ab'.
                    objChildNode = objExceptionXML.CreateElement("PARAMETER");
                    ((XmlElement)objChildNode).SetAttribute("Name", objCollection.GetKey(x));

                    aValues = objCollection.GetValues(x);
                    strParamValue = new StringBuilder();

                    for (int i = 0; i <= (aValues.Length - 1); i++)
                    {
                        strParamValue.AppendFormat("{0}", aValues[i]);
                    }

                    ((XmlElement)objChildNode).SetAttribute("Value", strParamValue.ToString());
                    objNode.AppendChild(objChildNode);
                }

                // SESSION Node
                objExtraNode = objExceptionXML.CreateElement("SESSION");
                objPageNode.AppendChild(objExtraNode);

                // Session keys are read through the page; a page without session state throws
                // here, and the outer catch then returns 0 with nothing saved.
                objKeysCollection = PageObj.Session.Keys;

                for (int x = 0; x < objKeysCollection.Count; x++)
                {
                    objChildNode = objExceptionXML.CreateElement("PARAMETER");
                    ((XmlElement)objChildNode).SetAttribute("Name", objKeysCollection.Get(x));
                    // Null session values are written as empty strings; others use ToString, so
                    // objects without their own override show their type name.
                    if (PageObj.Session[objKeysCollection.Get(x)] != null)
                    {
                        ((XmlElement)objChildNode).SetAttribute("Value", PageObj.Session[objKeysCollection.Get(x)].ToString());
                    }
                    else
                    {
                        ((XmlElement)objChildNode).SetAttribute("Value", "");
                    }
                    objExtraNode.AppendChild(objChildNode);
                }

                // AdditionalData is assigned as InnerXml, so it must be well-formed XML fragment
                // text; invalid markup throws and the dump is abandoned.
                if(AdditionalData != null)
                {
                    objExtraNode = objExceptionXML.CreateElement("ADDITIONALINFO");
                    objExtraNode.InnerXml = AdditionalData;
                    objRootNode.AppendChild(objExtraNode);
                }

                strExceptionId = new StringBuilder();

                // UniqueID.Read supplies the number used both as the dump's file name and as the
                // ErrorID in the master log.
                UniqueID.Read(ref nExceptionID);

                // Saved as '<Logs>\Exception\<id>.xml'; GetTenantLogsFolderPath creates the folder
                // and returns it without a trailing backslash, which the format adds.
                strExceptionId.AppendFormat("{0}\\{1}.xml", GetTenantLogsFolderPath(objALParam.TenantName, "Exception"), nExceptionID.ToString());
                objExceptionXML.Save(strExceptionId.ToString());

                // Then one ERROR entry is appended to the master Exception.xml in the same folder.
                addEntryToMasterLog(nExceptionID, PageName, FunctionName, ErrorMessage, "Exception");
                
                return (nExceptionID);
            }
            catch (System.Exception e)
            {
            }    
            // Every failure is swallowed, so a 0 result is the caller's only sign that nothing was
            // written.
            return (0);
        }

        /// <summary>
        /// Returns, creating it if needed, the tenant's Logs folder or a named subfolder. Shared
        /// root 'S:\Share\', tenant 'T' and folder 'Error' give 'S:\Share\T\Logs\Error' with no
        /// trailing backslash; an empty folder name gives 'S:\Share\T\Logs\'.
        /// </summary>
        public static string GetTenantLogsFolderPath(string TenantName,string LogFolderName)
        {
           string SharedDrivePath = null;
           StringBuilder UploadedFilesFolder=null;

            try
            {
                //Get Shared drive path
                SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveRoot];
                UploadedFilesFolder = new StringBuilder(50);

                if (!string.IsNullOrEmpty(SharedDrivePath))
                {
                    //New code for Shared Drive
                    UploadedFilesFolder = new StringBuilder(100);
                    UploadedFilesFolder.Append(SharedDrivePath);
                    UploadedFilesFolder.Append(TenantName);
                    UploadedFilesFolder.Append("\\Logs\\");
                
                    if (!string.IsNullOrEmpty(LogFolderName))
                    {
                        UploadedFilesFolder.Append(LogFolderName);
                    }
                    if (!Directory.Exists(UploadedFilesFolder.ToString()))
                    {
                        Directory.CreateDirectory(UploadedFilesFolder.ToString());
                    }
                }
                else
                {
                    //Old Code - Non Shared Drive installation
                    UploadedFilesFolder.AppendFormat("{0}{1}\\Logs\\", GetInstallationDir(), TenantName);
                    if (!string.IsNullOrEmpty(LogFolderName))
                    {
                        UploadedFilesFolder.Append(LogFolderName);
                    }
                    if (!Directory.Exists(UploadedFilesFolder.ToString()))
                    {
                        Directory.CreateDirectory(UploadedFilesFolder.ToString());
                    }
                }
                return(UploadedFilesFolder.ToString());
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Always replaces the caller's reference with a new ALParam, then fills it through a
        /// temporary instance's InitALParam when a request is active. That call can redirect to the
        /// error page under the TokenID check, which ends the current request.
        /// </summary>
        private static void getStandardParameters(ref ALParam ALParamObj)
        {
            ALSolutionCommon objALSolutionCommon = new ALSolutionCommon();

            ALParamObj = new ALParam();
            if (HttpContext.Current != null)
            {
                objALSolutionCommon.httpContext = HttpContext.Current;
                objALSolutionCommon.InitALParam(ref ALParamObj);
            }
        }

        /// <summary>
        /// Writes the error text as is to '&lt;Logs&gt;\Error\&lt;id&gt;.xml', appends an entry to
        /// the Error master log and returns the id. Unlike DumpExceptionInfo nothing here is
        /// caught, so file errors reach the caller.
        /// </summary>
        public static ulong DumpErrorInfo(string PageName, string FunctionName, string ErrorXML)
        {
            ulong nErrorId=0;
            StringBuilder strErrorFilePath=null;

            UniqueID.Read(ref nErrorId);

            strErrorFilePath = new StringBuilder();
            ALParam objALParam = null;
            getStandardParameters(ref objALParam);
            // Same tenant-name check as DumpExceptionInfo; a rejected name returns 0 without
            // writing anything.
            if (!string.IsNullOrEmpty(objALParam.TenantName) &&
                (objALParam.TenantName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || objALParam.TenantName.Contains("..")))
            {
                return 0;
            }
            strErrorFilePath.AppendFormat("{0}\\{1}.xml", GetTenantLogsFolderPath(objALParam.TenantName, "Error"), nErrorId.ToString());
            // The text is written without parsing, so malformed error XML is still stored.
            File.WriteAllText(strErrorFilePath.ToString(), ErrorXML);                        
            addEntryToMasterLog(nErrorId, PageName, FunctionName, ErrorXML, "Error");                        
            return nErrorId;
        }
        #endregion

        #region PrepareXML Error

        /// <summary>
        /// This function replaces the special characters with their equivalent HEX value 
        /// </summary>
        /// <param name="InputString">String</param>
        public static void EncodeSpecialCharacters(ref String InputString)
        {
            ALSpecialCharHandling.EncodeSpecialCharacters(ref InputString);
        }

        public static void EncodeSpecialCharacters(ref StringBuilder InputString)
        {
            ALSpecialCharHandling.EncodeSpecialCharacters(ref InputString);
        }

        /// <summary>
        /// This function replaces the HEX values with their equivalent special characters 
        /// </summary>
        /// <param name="InputString">String</param>
        public static void DecodeSpecialCharacters(ref String InputString)
        {
            // The string overload assigns the value returned by ALSpecialCharHandling, while the
            // StringBuilder overload lets that class change the builder through the reference.
            InputString = ALSpecialCharHandling.DecodeSpecialCharacters(InputString);
        }

        public static void DecodeSpecialCharacters(ref StringBuilder InputString)
        {
            ALSpecialCharHandling.DecodeSpecialCharacters(ref InputString);
        }

        /// <summary>
        /// Builds the minimal ERRORCOLLECTION/ERROR/ERRORMESSAGE shape that PrepareErrorPageUrl
        /// reads. Message is inserted verbatim, so any markup characters in it become part of the
        /// XML.
        /// </summary>
        public static string PrepareErrorXML(string Message)
        {
            StringBuilder sbErrorXML = new StringBuilder();
            sbErrorXML.Append("<ERRORCOLLECTION>");
            sbErrorXML.Append("<ERROR>");
            sbErrorXML.Append("<ERRORMESSAGE>");
            sbErrorXML.Append(Message);
            sbErrorXML.Append("</ERRORMESSAGE>");
            sbErrorXML.Append("</ERROR>");
            sbErrorXML.Append("</ERRORCOLLECTION>");
            return sbErrorXML.ToString();
        }
        /// <summary>
        /// Same shape with an ERRORCODE before the message; PrepareErrorPageUrl and GetErrorMessage
        /// turn that code into a resource ID.
        /// </summary>
        public static string PrepareErrorXML(string ErrorCode, string Message)
        {
            StringBuilder sbErrorXML = new StringBuilder();
            sbErrorXML.Append("<ERRORCOLLECTION>");
            sbErrorXML.Append("<ERROR>");
            sbErrorXML.Append("<ERRORCODE>");
            sbErrorXML.Append(ErrorCode);
            sbErrorXML.Append("</ERRORCODE>");
            sbErrorXML.Append("<ERRORMESSAGE>");
            sbErrorXML.Append(Message);
            sbErrorXML.Append("</ERRORMESSAGE>");
            sbErrorXML.Append("</ERROR>");
            sbErrorXML.Append("</ERRORCOLLECTION>");
            return sbErrorXML.ToString();
        }
        #endregion

        #region PrepareErrorPageUrl

        /// <summary>
        /// Builds the encrypted ShowError.aspx URL into ErrorPageUrl, returning null on success or
        /// the exception message on failure. When ErrorMessage is empty it extracts type, code and
        /// message from ErrorXml, descending into the deepest INNERERROR for errors of type
        /// Exception; a code that differs from the message becomes a resource ID.
        /// </summary>
        public string PrepareErrorPageUrl(string SolutionName, string WidgetName, string BusinessObject, string ErrorXml, string ErrorMessage, string ErrorMessageFilePath, string BackUrl, ref string ErrorPageUrl)
        {
            XPathDocument objXpDoc = null;
            XPathNavigator objXpNav = null;
            XPathNavigator objXpNavTemp = null;
            string ErrrorCode = null;
            StringBuilder ErrorUrl = null;
            ALParam objALParam = null;
            string strErrorMessageFilePath = null;
            string tempResourceIdStr = null;
            string tempErrorTypeStr = null;
            StringBuilder sbErrorResourceName = null;
            StringBuilder sbShowErrorUrl = null;
            XPathNavigator nav_ErrorType = null;
            XPathNavigator nav_ErrorCode = null;
            XPathNavigator nav_ErrorMessage = null;
            XPathNavigator nav_InnerError = null;
            XPathNavigator nav_InnerInnerError = null;
            bool blnMessageFound = false;
            // Error Type node information for ApplicationBO/Data Manuplations BO
            //     1. User Defined Exceptions
            //       ErrorCode = Code defined for UserDefined Exceptions, get the ERROR code from config table
            //       ErrorMessage = Error Code + Values substitued in the final error messgage format
            //
            //     2. Unexpected Exceptions
            //       ErrorMessage = Exception.InnerException.Message

            try
            {
                // Standard values come from the request only when a context is set; otherwise
                // tenant, user and session in the URL keep ALParam's defaults.
                objALParam = new ALParam();
                if (httpContext != null)
                {
                    InitALParam(ref objALParam);
                }
                // A caller-supplied message skips all XML parsing, so ErrorXml is only needed when
                // the message is empty.
                if (string.IsNullOrEmpty(ErrorMessage))
                {
                    objXpDoc = new XPathDocument(new StringReader(ErrorXml));
                    objXpNav = objXpDoc.CreateNavigator();
                    objXpNavTemp = objXpNav.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORTYPE");
                    // The Error Type
                    if (objXpNavTemp != null)
                    {
                        tempErrorTypeStr = objXpNavTemp.Value;
                        sbErrorResourceName = new StringBuilder();
                        // The raw type, say 'Exception', is looked up as resource
                        // 'Exception_shared' in ALErrorResource, with the raw type also passed as
                        // the last argument.
                        sbErrorResourceName.AppendFormat("{0}_shared", tempErrorTypeStr);
                        tempErrorTypeStr = Localization.GetString("ALErrorResource", m_TenantName, sbErrorResourceName.ToString(), tempErrorTypeStr);
                    }

                    // The test runs on the localized text, ignoring case; when ErrorXml has no
                    // ERRORTYPE the value stays null and nested errors are not searched.
                    if (string.Compare(tempErrorTypeStr, "Exception", true) == 0)
                    {

                        // Check if the Inner Error node is RESPONSEJOURNEY or CONTENT
                        nav_InnerError = objXpNav.SelectSingleNode("ERRORCOLLECTION/ERROR/INNERERROR");
                        if (nav_InnerError != null)
                        {
                            // Walks down nested ERRORCOLLECTION/ERROR/INNERERROR chains and keeps
                            // the last one found, so with three nested levels the innermost is
                            // used.
                            while (nav_InnerError != null)
                            {
                                nav_InnerInnerError = nav_InnerError;
                                nav_InnerError = nav_InnerError.SelectSingleNode("ERRORCOLLECTION/ERROR/INNERERROR");
                            }
                            // Inside that innermost INNERERROR an ERROR child is tried first, then
                            // ERRORCOLLECTION/ERROR.
                            nav_ErrorType = nav_InnerInnerError.SelectSingleNode("ERROR");
                            if (nav_ErrorType == null)
                            {
                                nav_ErrorType = nav_InnerInnerError.SelectSingleNode("ERRORCOLLECTION/ERROR");
                            }
                            if (nav_ErrorType != null)
                            {
                                // Without ERRORCODE the MESSAGE text is preferred over
                                // ERRORMESSAGE.
                                nav_ErrorCode = nav_ErrorType.SelectSingleNode("ERRORCODE");
                                if (nav_ErrorCode == null)
                                {
                                    nav_ErrorMessage = nav_ErrorType.SelectSingleNode("MESSAGE");
                                    if (nav_ErrorMessage != null)
                                    {
                                        ErrorMessage = nav_ErrorMessage.Value;
                                        blnMessageFound = true;
                                    }
                                    else
                                    {
                                        nav_ErrorMessage = nav_ErrorType.SelectSingleNode("ERRORMESSAGE");
                                        if (nav_ErrorMessage != null)
                                        {
                                            ErrorMessage = nav_ErrorMessage.Value;
                                            blnMessageFound = true;
                                        }
                                    }
                                }
                                else
                                {
                                    ErrrorCode = nav_ErrorCode.Value; // Get user defined Error Code
                                    // This lookup is made from the document root rather than from
                                    // the inner error, and blnMessageFound is set even when it
                                    // finds nothing.
                                    nav_ErrorMessage = objXpNav.SelectSingleNode("ERRORMESSAGE");  // Get the user defined final Error Message
                                    if (nav_ErrorMessage != null)
                                    {
                                        ErrorMessage = nav_ErrorMessage.Value;
                                    }
                                    blnMessageFound = true;
                                }
                            }
                        }
                    }

                    // Falls back to the top-level error: with ERRORCODE, that code and
                    // ERRORCOLLECTION/ERROR/ERRORMESSAGE are taken; without it, ERROR/MESSAGE and
                    // then ERRORCOLLECTION/ERROR/ERRORMESSAGE.
                    if (!blnMessageFound)
                    {
                        nav_ErrorCode = objXpNav.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORCODE");
                        if (nav_ErrorCode == null)
                        {
                            nav_ErrorMessage = objXpNav.SelectSingleNode("ERROR/MESSAGE");
                            if (nav_ErrorMessage != null)
                            {
                                ErrorMessage = nav_ErrorMessage.Value;
                            }
                            else
                            {
                                nav_ErrorMessage = objXpNav.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORMESSAGE");
                                if (nav_ErrorMessage != null)
                                {
                                    ErrorMessage = nav_ErrorMessage.Value;
                                }
                            }
                        }
                        else
                        {
                            ErrrorCode = nav_ErrorCode.Value; // Get user defined Error Code
                            nav_ErrorMessage = objXpNav.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORMESSAGE");  // Get the user defined final Error Message
                            if (nav_ErrorMessage != null)
                            {
                                ErrorMessage = nav_ErrorMessage.Value;
                            }
                        }
                    }
                }
                // The message file is looked up only when no path was given; the caller's path and
                // the found file name travel as separate parameters.
                if (string.IsNullOrEmpty(ErrorMessageFilePath))
                {
                    strErrorMessageFilePath = GetErrorMessageFile(objALParam.TenantName, SolutionName, WidgetName);
                }
                // A resource ID is built only when a code exists and differs from the message
                // text; code '_10356' with mapped solution code 'X' and no business object gives
                // 'ERR_X__10356'.
                if (ErrrorCode != null && ErrrorCode != ErrorMessage)
                {
                    tempResourceIdStr = GenerateResourceIDFromErrorCode(SolutionName, BusinessObject, ErrrorCode);
                }

                //Get the ErrorUrl, call the errror page
                sbShowErrorUrl = new StringBuilder();
                sbShowErrorUrl.AppendFormat("/{0}/Common/ASPX/ShowError.aspx?", objALParam.TenantName);

                // Escaping '&' as %26 keeps the back URL in one piece when DecryptParam later
                // splits the decrypted text on '&'.
                if (BackUrl != null)
                {
                    BackUrl  = BackUrl.Replace("&", "%26");                    
                }

                ErrorUrl = new StringBuilder();
                string strThemeName = null;
                // HttpContext.Current must be non-null here; the theme comes from the executing
                // page, or else from the pages section of configuration.
                if (HttpContext.Current.Handler is System.Web.UI.Page)
                {
                    strThemeName = ((System.Web.UI.Page)HttpContext.Current.Handler).Theme;
                }
                else
                {
                    PagesSection config = (PagesSection)ConfigurationManager.GetSection("system.web/pages");
                    if (config != null)
                    {
                        strThemeName = config.Theme;
                    }
                }
                // Prevent Cross Side Scripting
                ErrorMessage = HttpUtility.UrlDecode(ErrorMessage);
                ErrorMessage = HttpUtility.UrlEncode(ErrorMessage);
                ErrorUrl.AppendFormat("SessionID={0}&UserID={1}&TenantName={2}&Language={3}&ThemeName={4}", objALParam.SessionID, objALParam.UserID, objALParam.TenantName, objALParam.Language, strThemeName);
                ErrorUrl.AppendFormat("&ErrorCode={0}&SolutionName={1}&WidgetName={2}&ErrorMessage={3}&BusinessObject={4}", ErrrorCode, SolutionName, WidgetName, ErrorMessage, BusinessObject);
                ErrorUrl.AppendFormat("&ErrorMsgFilePath={0}&ErrorMsgFileName={1}&ResourceID={2}&ErrorType={3}&Backurl={4}", ErrorMessageFilePath, strErrorMessageFilePath, tempResourceIdStr, tempErrorTypeStr, BackUrl);
                // The whole block becomes one encrypted Param; EncryptURL appends TokenID because
                // SessionID is present.
                sbShowErrorUrl.AppendFormat("Param={0}", EncryptURL(ErrorUrl.ToString()));
                ErrorPageUrl = sbShowErrorUrl.ToString();
            }
            catch (System.Exception e)
            {
                // Exceptions are reported through the return value, and ErrorPageUrl then keeps
                // whatever the caller passed in.
                return e.Message;
            }
            return null;
        }

        #endregion
        #region PrepareFileDownloadUrl

        /// <summary>
        /// Returns a relative page prefix ending in '?', AuditFileDownload.aspx for media-server
        /// files and FileDownload.aspx otherwise; callers append the query.
        /// </summary>
        public static string PrepareFileDownloadURL(bool IsFileOnMediaServer, string TenantName)
        {
            if (IsFileOnMediaServer)
            {
                return ("/" + TenantName + "/Common/ASPX/AuditFileDownload.aspx?");
            }	
            return ("/" + TenantName + "/Common/ASPX/FileDownload.aspx?");
        }

        #endregion

        #region "Get Content Type for Downloaded File"

        /// <summary>
        /// Maps a file extension to a MIME type from a fixed table. The match ignores case but
        /// needs the leading dot, so 'pdf' without a dot, an empty value and any unknown extension
        /// all give application/octet-stream.
        /// </summary>
        public static string GetContentType(string FileExtension)
        {
            /* Find all the MIME (Content) types supported by the OS from
                 HKEY_CLASSES_ROOT\MIME\Database\Content,Type
                 In install, set default for (Default) Key as missing .ext types */

            string strContentType = "application/octet-stream";

            // Null or empty extensions keep the default set above.
            if (!string.IsNullOrEmpty(FileExtension))
            {
                switch (FileExtension.ToLower())
                {
                    case ".323": strContentType = "text/h323"; break;
                    case ".acx": strContentType = "application/internet-property-stream"; break;
                    case ".ai":
                    case ".eps":
                    case ".ps": strContentType = "application/postscript"; break;
                    case ".aif":
                    case ".aifc":
                    case ".aiff": strContentType = "audio/x-aiff"; break;
                    case ".asf":
                    case ".asr":
                    case ".asx": strContentType = "video/x-ms-asf"; break;
                    case ".au": strContentType = "audio/basic"; break;
                    case ".avi": strContentType = "video/x-msvideo"; break;
                    case ".axs": strContentType = "application/olescript"; break;
                    case ".bas":
                    case ".c":
                    case ".h":
                    case ".txt": strContentType = "text/plain"; break;
                    case ".bcpio": strContentType = "application/x-bcpio"; break;
                    case ".bin":
                    case ".class":
                    case ".dms":
                    case ".exe":
                    case ".lha":
                    case ".lzh": strContentType = "application/octet-stream"; break;
                    case ".bmp": strContentType = "image/bmp"; break;
                    case ".cat": strContentType = "application/vnd.ms-pkiseccat"; break;
                    case ".cdf": strContentType = "application/x-cdf"; break;
                    case ".cer": strContentType = "application/x-x509-ca-cert"; break;
                    case ".clp": strContentType = "application/x-msclip"; break;
                    case ".cmx": strContentType = "image/x-cmx"; break;
                    case ".cod": strContentType = "image/cis-cod"; break;
                    case ".cpio": strContentType = "application/x-cpio"; break;
                    case ".crd": strContentType = "application/x-cpio"; break;
                    case ".crl": strContentType = "application/pkix-crl"; break;
                    case ".crt": strContentType = "application/x-x509-ca-cert"; break;
                    case ".csh": strContentType = "application/x-csh"; break;
                    case ".css": strContentType = "text/css"; break;
                    case ".dcr": strContentType = "application/x-director"; break;
                    case ".der": strContentType = "application/x-x509-ca-cert"; break;
                    case ".dir":
                    case ".dxr": strContentType = "application/x-director"; break;
                    case ".dll": strContentType = "application/x-msdownload"; break;
                    case ".doc":
                    case ".dot": strContentType = "application/msword"; break;
                    case ".dvi": strContentType = "application/x-dvi"; break;
                    case ".etx": strContentType = "text/x-setext"; break;
                    case ".evy": strContentType = "application/envoy"; break;
                    case ".fif": strContentType = "application/fractals"; break;
                    case ".flr": strContentType = " x-world/x-vrml"; break;
                    case ".gif": strContentType = "image/GIF"; break;
                    case ".gtar": strContentType = "application/x-gtar"; break;
                    case ".gz": strContentType = "application/x-gzip"; break;
                    case ".hdf": strContentType = "application/x-hdf"; break;
                    case ".hlp": strContentType = "application/winhlp"; break;
                    case ".hqx": strContentType = "application/mac-binhex40"; break;
                    case ".hta": strContentType = "application/hta"; break;
                    case ".htc": strContentType = "text/x-component"; break;
                    case ".htm":
                    case ".html":
                    case ".stm": strContentType = "text/HTML"; break;
                    case ".htt": strContentType = "text/webviewhtml"; break;
                    case ".ico": strContentType = "image/x-icon"; break;
                    case ".ief": strContentType = "image/ief"; break;
                    case ".jpe":
                    case ".jpg":
                    case ".jpeg": strContentType = "image/JPEG"; break;
                    case ".iii": strContentType = "application/x-iphone"; break;
                    case ".ins":
                    case ".isp": strContentType = "application/x-internet-signup"; break;
                    case ".jfif": strContentType = "image/pipeg"; break;
                    case ".js": strContentType = "application/x-javascript"; break;
                    case ".latex": strContentType = "application/x-latex"; break;
                    case ".lsf":
                    case ".lsx": strContentType = "video/x-la-asf"; break;
                    case ".m13":
                    case ".m14": strContentType = "application/x-msmediaview"; break;
                    case ".m3u": strContentType = "audio/x-mpegurl"; break;
                    case ".man": strContentType = "application/x-troff-man"; break;
                    case ".mdb": strContentType = "application/x-msaccess"; break;
                    case ".me": strContentType = "application/x-troff-me"; break;
                    case ".mht":
                    case ".mhtml": strContentType = "message/rfc822"; break;
                    case ".mid": strContentType = "audio/mid"; break;
                    case ".mny": strContentType = "application/x-msmoney"; break;
                    case ".mov":
                    case ".qt": strContentType = "video/quicktime"; break;
                    case ".movie": strContentType = "video/x-sgi-movie"; break;
                    case ".mp2":
                    case ".mp3":
                    case ".mpa":
                    case ".mpe":
                    case ".mpeg":
                    case ".mpg":
                    case ".mpv2": strContentType = "video/mpeg"; break;
                    case ".mpp": strContentType = "application/vnd.ms-project"; break;
                    case ".ms": strContentType = "application/x-troff-ms"; break;
                    case ".mvb": strContentType = "application/x-msmediaview"; break;
                    case ".nws": strContentType = "message/rfc822"; break;
                    case ".oda": strContentType = "application/oda"; break;
                    case ".p10": strContentType = "application/pkcs10"; break;
                    case ".p12": strContentType = "application/x-pkcs12"; break;
                    case ".p7b": strContentType = "application/x-pkcs7-certificates"; break;
                    case ".p7c":
                    case ".p7m": strContentType = "application/x-pkcs7-mime"; break;
                    case ".p7r": strContentType = "application/x-pkcs7-certreqresp"; break;
                    case ".p7s": strContentType = "application/x-pkcs7-signature"; break;
                    case ".pbm": strContentType = "image/x-portable-bitmap"; break;
                    case ".pdf": strContentType = "Application/pdf"; break;
                    case ".pfx": strContentType = "application/x-pkcs12"; break;
                    case ".pgm": strContentType = "image/x-portable-graymap"; break;
                    case ".pko": strContentType = "application/ynd.ms-pkipko"; break;
                    case ".pma":
                    case ".pmc":
                    case ".pml":
                    case ".pmr":
                    case ".pmw": strContentType = "application/x-perfmon"; break;
                    case ".pnm": strContentType = "image/x-portable-anymap"; break;
                    case ".pot,": strContentType = "application/vnd.ms-powerpoint"; break;
                    case ".ppm": strContentType = "image/x-portable-pixmap"; break;
                    case ".pps":
                    case ".ppt": strContentType = "application/vnd.ms-powerpoint"; break;
                    case ".prf": strContentType = "application/pics-rules"; break;
                    case ".pub": strContentType = "application/x-mspublisher"; break;
                    case ".ra":
                    case ".ram": strContentType = "audio/x-pn-realaudio"; break;
                    case ".ras": strContentType = "image/x-cmu-raster"; break;
                    case ".rgb": strContentType = "image/x-rgb"; break;
                    case ".rmi": strContentType = "audio/mid"; break;
                    case ".roff": strContentType = "application/x-troff"; break;
                    case ".rtf": strContentType = "Application/msword"; break;
                    case ".rtx": strContentType = "text/richtext"; break;
                    case ".scd": strContentType = "application/x-msschedule"; break;
                    case ".sct": strContentType = "text/scriptlet"; break;
                    case ".setpay": strContentType = "application/set-payment-initiation"; break;
                    case ".setreg": strContentType = "application/set-registration-initiation"; break;
                    case ".sh": strContentType = "application/x-sh"; break;
                    case ".shar": strContentType = "application/x-shar"; break;
                    case ".sit": strContentType = "application/x-stuffit"; break;
                    case ".snd": strContentType = "audio/basic"; break;
                    case ".spc": strContentType = "application/x-pkcs7-certificates"; break;
                    case ".spl": strContentType = "application/futuresplash"; break;
                    case ".src": strContentType = "application/x-wais-source"; break;
                    case ".sst": strContentType = "application/vnd.ms-pkicertstore"; break;
                    case ".stl": strContentType = "application/vnd.ms-pkistl"; break;
                    case ".svg": strContentType = "image/svg+xml"; break;
                    case ".sv4cpio": strContentType = "application/x-sv4cpio"; break;
                    case ".sv4crc": strContentType = "application/x-sv4crc"; break;
                    case ".swf": strContentType = "application/x-shockwave-flash"; break;
                    case ".t": strContentType = "application/x-troff"; break;
                    case ".tar": strContentType = "application/x-tar"; break;
                    case ".tcl": strContentType = "application/x-tcl"; break;
                    case ".tex": strContentType = "application/x-tex"; break;
                    case ".texi":
                    case ".texinfo": strContentType = "application/x-texinfo"; break;
                    case ".tgz": strContentType = "application/x-compressed"; break;
                    case ".tif":
                    case ".tiff": strContentType = "image/tiff"; break;
                    case ".tr": strContentType = "application/x-troff"; break;
                    case ".trm": strContentType = "application/x-msterminal"; break;
                    case ".tsv": strContentType = "text/tab-separated-values"; break;
                    case ".uls": strContentType = "text/iuls"; break;
                    case ".ustar": strContentType = "application/x-ustar"; break;
                    case ".vcf": strContentType = "text/x-vcard"; break;
                    case ".vrml": strContentType = "x-world/x-vrml"; break;
                    case ".wav": strContentType = "audio/x-wav"; break;
                    case ".wcm":
                    case ".wdb":
                    case ".wks": strContentType = "application/vnd.ms-works"; break;
                    case ".wmf": strContentType = "application/x-msmetafile"; break;
                    case ".wps": strContentType = "application/vnd.ms-works"; break;
                    case ".wri": strContentType = "application/x-mswrite"; break;
                    case ".wrl": strContentType = "x-world/x-vrml"; break;
                    case ".wrz": strContentType = "x-world/x-vrml"; break;
                    case ".xaf": strContentType = "x-world/x-vrml"; break;
                    case ".xbm": strContentType = "image/x-xbitmap"; break;
                    case ".xla":
                    case ".xlc":
                    case ".xlm":
                    case ".xls":
                    case ".xlt":
                    case ".xlw": strContentType = "application/vnd.ms-excel"; break;
                    case ".xof": strContentType = "x-world/x-vrml"; break;
                    case ".xpm": strContentType = "image/x-xpixmap"; break;
                    case ".xwd": strContentType = "image/x-xwindowdump"; break;
                    case ".zip": strContentType = "application/zip"; break;
                    case ".z": strContentType = "application/x-compress"; break;
                    default: strContentType = "application/octet-stream"; break;
                }
            }

            return strContentType;
        }

        #endregion

        /// <summary>
        /// Resolves a localized message for the ERRORCODE in ErrorXml: the code becomes a resource
        /// ID of the form ERR_&lt;solution code&gt;[_&lt;business object&gt;]_&lt;code&gt;, looked
        /// up in ALErrorResource for the tenant. Returns null on success and the exception message
        /// otherwise.
        /// </summary>
        public string GetErrorMessage(string SolutionName, string WidgetName, string BusinessObject, string ErrorXml, string ErrorMessageFilePath, ref string ErrorMessage)
        {

            XPathDocument objXpDoc = null;
            XPathNavigator objXpNav = null;
            XPathNavigator objXpNavTemp = null;
            string ErrorCode = null;
            ALParam objALParam = null;
            string strErrorMessageFilePath = null;
            string strResourceIdStr = null;
            try
            {
                objALParam = new ALParam();
                if (httpContext != null)
                {
                    InitALParam(ref objALParam);
                }

                // Get the concern error message file
                if (string.IsNullOrEmpty(ErrorMessageFilePath))
                {
                    strErrorMessageFilePath = GetErrorMessageFile(objALParam.TenantName, SolutionName, WidgetName);
                    ErrorMessageFilePath = GetInstallationDir() + objALParam.TenantName + @"/Repository/Message/" + strErrorMessageFilePath + ".xml";
                }

                objXpDoc = new XPathDocument(new StringReader(ErrorXml));
                objXpNav = objXpDoc.CreateNavigator();
                objXpNavTemp = objXpNav.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORCODE");
                // A missing ERRORCODE leaves objXpNavTemp null; the resulting exception text is
                // returned instead of a message.
                ErrorCode = objXpNavTemp.Value;
                strResourceIdStr = GenerateResourceIDFromErrorCode(SolutionName, BusinessObject, ErrorCode);

                // Get The ERROR Message
                if (strResourceIdStr != null)
                {
                    ErrorMessage = Localization.GetString("ALErrorResource", objALParam.TenantName, strResourceIdStr,strResourceIdStr);
                }
            }
            catch (System.Exception e)
            {
                return e.Message;
            }
            return null;
        }

        #region "Sorting Xmls using Xsls"
        /// <summary>
        /// This method will take input xml, sorting related params to call sort xsl and return output xml
        /// </summary>
        /// <param name="InputXML"></param>
        /// <param name="SortColumnName"></param>
        /// <param name="SortDataType"></param>
        /// <param name="SortOrder"></param>
        /// <param name="TenantName"></param>
        /// <param name="OutputXML"></param>
        public static void GetSortedXML(string InputXML, string SortColumnName, string SortDataType, string SortOrder, string TenantName, out string OutputXML)
        {
            XsltArgumentList objsortParamList = null;
            XslCompiledTransform cobjTransFom = null;
            StringBuilder path = null;
            XMLSortInfo objXMLSortInfo = null;
            XPathDocument objInputXMLDoc = null;
            XPathNavigator objInputNav = null;
            StringReader objStringReader = null;
            Stream objStream = null;
            StreamReader objStreamReader = null;

            try
            {
                path = new StringBuilder();
                // The stylesheet is always the tenant's SearchXMLSorting.xslt under the
                // installation directory, whatever SHAREDDRIVEROOT says.
                path.AppendFormat("{0}{1}\\XSLT\\SearchXMLSorting.xslt", GetInstallationDir(), TenantName);
                // XMLSortInfo carries column, data type and order into the stylesheet as an
                // extension object under the urn:XMLSort namespace.
                objXMLSortInfo = new XMLSortInfo(SortColumnName, SortDataType, SortOrder);

                // Pass Params
                objsortParamList = new XsltArgumentList();
                objsortParamList.AddExtensionObject("urn:XMLSort", objXMLSortInfo);

                // Create Transformation file object
                cobjTransFom = ALCommon.GetXslCompiledTransformObject(path.ToString());

                // Transform INput to XmlDocument
                objStringReader = new StringReader(InputXML);
                objInputXMLDoc = new XPathDocument(objStringReader);


                objInputNav = objInputXMLDoc.CreateNavigator();

                objStream = new MemoryStream();

                // Output goes to an in-memory stream; rewinding it to 0 lets the reader start from
                // the first byte.
                cobjTransFom.Transform(objInputNav, objsortParamList, objStream);
                objStream.Position = 0;

                //convert output stream to string
                objStreamReader = new StreamReader(objStream);
                OutputXML = objStreamReader.ReadToEnd();
                // Remove encoding from the start of filter string 

                int i = OutputXML.IndexOf(Environment.NewLine, 0);
                // Everything before the first newline, such as an XML declaration, is dropped
                // while the newline itself is kept; output with no newline gives IndexOf -1 and
                // Substring then throws.
                OutputXML = OutputXML.Substring(i);

            }
            catch(System.Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region GetSorted data from hierarchical XML using XPathExpression object and return output xml with only sorted data.

        /// <summary>
        /// Method which is responsible to take input file sorting params and return output file which will have data sorted as per the parameters.
        /// </summary>
        /// <param name="xpNav_InputXml"></param>
        /// <param name="SortExpression"></param>
        /// <param name="SortColumnPath"></param>
        /// <param name="SortDataType"></param>
        /// <param name="SortOrder"></param>
        /// <param name="OutputXML"></param>
        public static void SortHierarchicalXml(XPathNavigator xpNav_InputXml, string SortExpression, string SortColumnPath, string SortDataType, string SortOrder, out string OutputXML)
        {
            XPathNodeIterator iterator = null;
            StringBuilder output = null;
            // Set first so callers receive an empty string when anything below fails, since errors
            // are swallowed.
            OutputXML = "";
            try
            {
                // Create XPathExpression object for sorting 
                XPathExpression sortExp = XPathExpression.Compile(SortExpression);
                // Defaults: ascending order and text comparison.
                if (string.IsNullOrEmpty(SortOrder))
                {
                    SortOrder = "ASCENDING";
                }
                if (string.IsNullOrEmpty(SortDataType))
                {
                    SortDataType = "TEXT";
                }

                // 'ASC' and 'ASCENDING' sort ascending, 'DESC' and 'DESCENDING' descending, and
                // any other order value also sorts ascending.
                switch (SortOrder.ToUpper())
                {
                    case "ASC":
                    case "ASCENDING":
                        // An unknown data type adds no sort key, so the nodes come back in
                        // document order.
                        switch (SortDataType.ToUpper())
                        {
                            case "TEXT":
                                // Text keys compare using the current UI culture's name as the
                                // language.
                                sortExp.AddSort(SortColumnPath, XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Text);
                                break;
                            case "NUMBER":
                                sortExp.AddSort(SortColumnPath, XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                break;
                            // ALDATE sorts by the YEAR, MONTH, DAY, HOUR, MINUTE and SECOND child
                            // elements in that priority, each compared as a number.
                            case "ALDATE":
                                sortExp.AddSort(SortColumnPath + "/YEAR", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                sortExp.AddSort(SortColumnPath + "/MONTH", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                sortExp.AddSort(SortColumnPath + "/DAY", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                sortExp.AddSort(SortColumnPath + "/HOUR", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                sortExp.AddSort(SortColumnPath + "/MINUTE", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                sortExp.AddSort(SortColumnPath + "/SECOND", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                break;
                        }
                        break;
                    case "DESC":
                    case "DESCENDING":
                        switch (SortDataType.ToUpper())
                        {
                            case "TEXT":
                                sortExp.AddSort(SortColumnPath, XmlSortOrder.Descending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Text);
                                break;
                            case "NUMBER":
                                sortExp.AddSort(SortColumnPath, XmlSortOrder.Descending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                break;
                            case "ALDATE":
                                sortExp.AddSort(SortColumnPath + "/YEAR", XmlSortOrder.Descending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                sortExp.AddSort(SortColumnPath + "/MONTH", XmlSortOrder.Descending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                sortExp.AddSort(SortColumnPath + "/DAY", XmlSortOrder.Descending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                sortExp.AddSort(SortColumnPath + "/HOUR", XmlSortOrder.Descending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                sortExp.AddSort(SortColumnPath + "/MINUTE", XmlSortOrder.Descending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                sortExp.AddSort(SortColumnPath + "/SECOND", XmlSortOrder.Descending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                break;
                        }
                        break;
                    default:
                        switch (SortDataType.ToUpper())
                        {
                            case "TEXT":
                                sortExp.AddSort(SortColumnPath, XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Text);
                                break;
                            case "NUMBER":
                                sortExp.AddSort(SortColumnPath, XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                break;
                            case "ALDATE":
                                sortExp.AddSort(SortColumnPath + "/YEAR", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                sortExp.AddSort(SortColumnPath + "/MONTH", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                sortExp.AddSort(SortColumnPath + "/DAY", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                sortExp.AddSort(SortColumnPath + "/HOUR", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                sortExp.AddSort(SortColumnPath + "/MINUTE", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                sortExp.AddSort(SortColumnPath + "/SECOND", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);
                                break;
                        }
                        break;
                }
                // The compiled expression is evaluated relative to the navigator passed in.
                iterator = xpNav_InputXml.Select(sortExp);
                // Create output XmlDocument and return it.
                output = new StringBuilder();
                // Each matching node's OuterXml is copied in sorted order inside a single
                // SORTCOLLECTION root.
                output.Append("<SORTCOLLECTION>");
                while (iterator.MoveNext())
                {
                    output.Append(iterator.Current.OuterXml);
                }
                output.Append("</SORTCOLLECTION>");
                OutputXML = output.ToString();
            }
            catch (System.Exception e)
            {

            }
        }
        #endregion

        #region "ErrorMessage"

        /// <summary>
        /// Returns the base name (no folder, no '.xml') of the first existing message file under
        /// '&lt;install&gt;&lt;tenant&gt;\Repository\Message\', or null. With both names the order
        /// is '&lt;S&gt;_&lt;W&gt;_ErrorMessage', '&lt;W&gt;_ErrorMessage',
        /// '&lt;S&gt;_ErrorMessage'; a widget alone tries '&lt;W&gt;_ErrorMessage', a solution
        /// alone '&lt;S&gt;_ErrorMessage'.
        /// </summary>
        public static string GetErrorMessageFile(string TenantName, string SolutionName, string WidgetName)
        {
            StringBuilder sbConfigLoc = null;
            string strInstallationDir = null;
            string strErrorFileName = null;
            bool iFileExists = false;
            try
            {
                strInstallationDir = GetInstallationDir();
                sbConfigLoc = new StringBuilder();

                if (!string.IsNullOrEmpty(WidgetName))
                {
                    if (!string.IsNullOrEmpty(SolutionName))
                    {
                        // Check for concern widget in concern solution
                        strErrorFileName = SolutionName + "_" + WidgetName + "_ErrorMessage";
                        // For install 'C:\App\', tenant 'T', solution 'S' and widget 'W' the first
                        // probe is 'C:\App\T\Repository\Message\S_W_ErrorMessage.xml'.
                        sbConfigLoc.AppendFormat(@"{0}{1}\Repository\Message\{2}.xml", strInstallationDir, TenantName, strErrorFileName);
                        iFileExists = File.Exists(sbConfigLoc.ToString());
                        if (iFileExists)
                        {
                            return (strErrorFileName);
                        }

                        // Check for concern widget in framework
                        sbConfigLoc = new StringBuilder();
                        strErrorFileName = WidgetName + "_ErrorMessage";
                        sbConfigLoc.AppendFormat(@"{0}{1}\Repository\Message\{2}.xml", strInstallationDir, TenantName, strErrorFileName);
                        iFileExists = File.Exists(sbConfigLoc.ToString());
                        if (iFileExists)
                        {
                            return (strErrorFileName);
                        }

                        // Check for concern solution only
                        sbConfigLoc = new StringBuilder();
                        strErrorFileName = SolutionName + "_ErrorMessage";
                        sbConfigLoc.AppendFormat(@"{0}{1}\Repository\Message\{2}.xml", strInstallationDir, TenantName, strErrorFileName);
                        iFileExists = File.Exists(sbConfigLoc.ToString());
                        if (iFileExists)
                        {
                            return (strErrorFileName);
                        }

                    }
                    else
                    {
                        // Check for concern widget in framework
                        strErrorFileName = WidgetName + "_ErrorMessage";
                        sbConfigLoc.AppendFormat(@"{0}{1}\Repository\Message\{2}.xml", strInstallationDir, TenantName, strErrorFileName);
                        iFileExists = File.Exists(sbConfigLoc.ToString());
                        if (iFileExists)
                        {
                            return (strErrorFileName);
                        }
                    }
                }
                else
                {
                    // Check for concern solution only
                    if (!string.IsNullOrEmpty(SolutionName))
                    {
                        strErrorFileName = SolutionName + "_ErrorMessage";
                        sbConfigLoc.AppendFormat(@"{0}{1}\Repository\Message\{2}.xml", strInstallationDir, TenantName, strErrorFileName);
                        iFileExists = File.Exists(sbConfigLoc.ToString());
                        if (iFileExists)
                        {
                            return (strErrorFileName);
                        }
                    }
                }

                return null;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Appends one ERROR element with Time, Date, ErrorID, PageName and FunctionName to
        /// '&lt;Logs&gt;\&lt;folder&gt;\&lt;folder&gt;.xml', creating the ERRORCOLLECTION document
        /// on first use. Failures are swallowed, so the caller's result does not depend on the log.
        /// </summary>
        private static void addEntryToMasterLog(ulong UID, string PageName, string FunctionName, string Message, string LogFolderName)
        {
            XmlDocument objErrorXMLDoc = null;
            XmlNode objErrorNode = null;
            XmlNode objRootNode = null;
            StringBuilder strErrorXMLPath = null;
            ALParam objALParam = null;

            try
            {

                // The tenant again comes from the current request, as in the dump methods that
                // call this.
                getStandardParameters(ref objALParam);

                strErrorXMLPath = new StringBuilder();
                // With folder 'Error' the file is '...\Logs\Error\Error.xml', beside the numbered
                // dump files.
                strErrorXMLPath.AppendFormat("{0}\\{1}.xml", GetTenantLogsFolderPath(objALParam.TenantName, LogFolderName), LogFolderName);

                // An existing file is loaded and extended; if its root is not ERRORCOLLECTION,
                // objRootNode is null and the append throws into the silent catch.
                if (File.Exists(strErrorXMLPath.ToString()))
                {
                    objErrorXMLDoc = new XmlDocument();
                    objErrorXMLDoc.Load(strErrorXMLPath.ToString());
                    objRootNode = objErrorXMLDoc.SelectSingleNode("ERRORCOLLECTION");
                }
                else
                {
                    objErrorXMLDoc = new XmlDocument();
                    objRootNode = objErrorXMLDoc.CreateElement("ERRORCOLLECTION");
                    objErrorXMLDoc.AppendChild(objRootNode);
                }

                // Date and time attributes use the server's current culture long formats.
                objErrorNode = objErrorXMLDoc.CreateElement("ERROR");
                ((XmlElement)objErrorNode).SetAttribute("Time", DateTime.Now.ToLongTimeString());
                ((XmlElement)objErrorNode).SetAttribute("Date", DateTime.Now.ToLongDateString());
                ((XmlElement)objErrorNode).SetAttribute("ErrorID", UID.ToString());
                ((XmlElement)objErrorNode).SetAttribute("PageName", PageName);
                ((XmlElement)objErrorNode).SetAttribute("FunctionName", FunctionName);
                objRootNode.AppendChild(objErrorNode);

                // The whole document is saved back to the same path on each call.
                objErrorXMLDoc.Save(strErrorXMLPath.ToString());
            }
            catch
            {
            }
        }

        #endregion
        #region DumpException

        /// <summary>
        /// Copies page, request, response and server details onto the PAGE element as attributes.
        /// One try block covers them all, so the first access that throws ends the filling silently
        /// and only the attributes set before it remain.
        /// </summary>
        private static void prepareBasicPageInfo(XmlDocument ExcepXMLDoc, System.Web.UI.Page PageObj, ref XmlNode PageNode)
        {
            try
            {
                // Set PAGE - attribute

                ((XmlElement)PageNode).SetAttribute("Culture", PageObj.Culture.ToString());
                ((XmlElement)PageNode).SetAttribute("QueryString", PageObj.ClientQueryString.ToString());
                ((XmlElement)PageNode).SetAttribute("EnableViewState", PageObj.EnableViewState.ToString());

                ((XmlElement)PageNode).SetAttribute("ContentEncoding", PageObj.Request.ContentEncoding.ToString());
                ((XmlElement)PageNode).SetAttribute("ContentType", PageObj.Request.ContentType.ToString());
                ((XmlElement)PageNode).SetAttribute("FilePath", PageObj.Request.FilePath.ToString());
                ((XmlElement)PageNode).SetAttribute("HostAddress", PageObj.Request.UserHostAddress.ToString());
                ((XmlElement)PageNode).SetAttribute("HostName", PageObj.Request.UserHostName.ToString());
                ((XmlElement)PageNode).SetAttribute("HTTPMETHOD", PageObj.Request.HttpMethod.ToString());

                ((XmlElement)PageNode).SetAttribute("StatusCode", PageObj.Response.StatusCode.ToString());
                ((XmlElement)PageNode).SetAttribute("Buffer", PageObj.Response.Buffer.ToString());

                ((XmlElement)PageNode).SetAttribute("MachineName", PageObj.Server.MachineName.ToString());
                ((XmlElement)PageNode).SetAttribute("ScriptTimeout", PageObj.Server.ScriptTimeout.ToString());

                ((XmlElement)PageNode).SetAttribute("UserName", PageObj.Request.LogonUserIdentity.User.Value);

                ((XmlElement)PageNode).SetAttribute("Time", DateTime.Now.ToString());
                ((XmlElement)PageNode).SetAttribute("Url", PageObj.Request.Url.ToString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes MESSAGE, STACKTRACE and SOURCE for the exception and recurses into
        /// InnerException, nesting each inner one in an INNEREXCEPTION element under its parent; a
        /// chain of three exceptions yields two nested INNEREXCEPTION levels.
        /// </summary>
        private static void prepareExceptionInfo(XmlDocument ExcepXMLDoc, System.Exception ExcepObj, ref XmlNode ExcepNode)
        {
            XmlNode objExcepChildNode = null;
            try
            {
                // Message
                objExcepChildNode = ExcepXMLDoc.CreateElement("MESSAGE");
                objExcepChildNode.InnerText = ExcepObj.Message;
                ExcepNode.AppendChild(objExcepChildNode);
                // Stacktrace
                objExcepChildNode = ExcepXMLDoc.CreateElement("STACKTRACE");
                objExcepChildNode.InnerText = ExcepObj.StackTrace;
                ExcepNode.AppendChild(objExcepChildNode);
                // Source
                objExcepChildNode = ExcepXMLDoc.CreateElement("SOURCE");
                objExcepChildNode.InnerText = ExcepObj.Source;
                ExcepNode.AppendChild(objExcepChildNode);
                // InnerException
                if (ExcepObj.InnerException != null)
                {
                    objExcepChildNode = ExcepXMLDoc.CreateElement("INNEREXCEPTION");
                    ExcepNode.AppendChild(objExcepChildNode);
                    prepareExceptionInfo(ExcepXMLDoc, ExcepObj.InnerException, ref objExcepChildNode);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Walks the control tree depth-first and records each TextBox and HiddenField as a CONTROL
        /// element with type, ID, ClientID and current value. Other controls are not recorded, but
        /// their children are still searched and attached to the nearest recorded ancestor's node.
        /// </summary>
        private static void prepareControlHierarchy(XmlDocument ExcepXMLDoc, System.Web.UI.Control ParentControlObj,ref XmlNode ParentNode)
        {
            XmlNode objNode=null;
            System.Web.UI.WebControls.TextBox objTextBox;
            System.Web.UI.WebControls.HiddenField objHiddenField;

            try
            {
                foreach(System.Web.UI.Control ChildControl in ParentControlObj.Controls)
                {
                    objTextBox = ChildControl as System.Web.UI.WebControls.TextBox;
                    if(objTextBox!= null)
                    {
                        objNode = ExcepXMLDoc.CreateElement("CONTROL");
                        ((XmlElement)objNode).SetAttribute("Type", ChildControl.ToString());
                        ((XmlElement)objNode).SetAttribute("ID", ChildControl.ID);
                        ((XmlElement)objNode).SetAttribute("ClientID", ChildControl.ClientID);
                        ((XmlElement)objNode).SetAttribute("Text", objTextBox.Text);

                        ParentNode.AppendChild(objNode);
                        // Children of a recorded control nest under its CONTROL element.
                        prepareControlHierarchy(ExcepXMLDoc, ChildControl, ref objNode);
                    }
                    else
                    {
                        objHiddenField = ChildControl as System.Web.UI.WebControls.HiddenField;
                        if(objHiddenField!= null)
                        {
                            objNode = ExcepXMLDoc.CreateElement("CONTROL");
                            ((XmlElement)objNode).SetAttribute("Type", ChildControl.ToString());
                            ((XmlElement)objNode).SetAttribute("ID", ChildControl.ID);
                            ((XmlElement)objNode).SetAttribute("ClientID", ChildControl.ClientID);
                            ((XmlElement)objNode).SetAttribute("Text", objHiddenField.Value);

                            ParentNode.AppendChild(objNode);
                            prepareControlHierarchy(ExcepXMLDoc, ChildControl, ref objNode);
                        }
                        else
                        {
                            // Passing the parent's node through keeps unrecorded containers out of
                            // the XML.
                            prepareControlHierarchy(ExcepXMLDoc, ChildControl, ref ParentNode);
                        }
                    }
                }
            }
            catch(System.Exception e)
            {
            }
        }

        #endregion

        #region Snapshot

        /// <summary>
        /// Returns object and embed markup that plays the file at ImagePath at the given size;
        /// width, height and path are inserted without HTML encoding.
        /// </summary>
        public static string GenerateFlashDownloadURL(string ImagePath, string Width, string Height)
        {
            StringBuilder sbFlashObjectValue = null;
            sbFlashObjectValue = new StringBuilder();
            // Width and height go into the object tag attributes; the same ImagePath feeds both
            // the movie parameter and the embed element.
            sbFlashObjectValue.AppendFormat(@"<object classid=""clsid:D27CDB6E-AE6D-11cf-96B8-444553540000"" valign=""middle"" align=""center"" width=""{0}"" height=""{1}"" ", Width, Height);
            sbFlashObjectValue.AppendFormat(@" >", new object[0]);
            sbFlashObjectValue.AppendFormat(@"  <param name=""movie"" value=""{0}"" />", ImagePath);
            sbFlashObjectValue.AppendFormat(@"  <param name=""quality"" value=""high"" />", new object[0]);
            sbFlashObjectValue.AppendFormat(@"  <embed src=""{0}"" type=""application/x-shockwave-flash"" />", ImagePath);
            sbFlashObjectValue.AppendFormat(@"</object>", new object[0]);
            return sbFlashObjectValue.ToString();
        }
        #endregion

        /// <summary>
        /// Builds 'ERR_&lt;code&gt;_&lt;ErrorCode&gt;' or
        /// 'ERR_&lt;code&gt;_&lt;BusinessObject&gt;_&lt;ErrorCode&gt;', where &lt;code&gt; is the
        /// app setting named after the solution. Setting S=X, business object 'Task' and code
        /// '_10356' give 'ERR_X_Task__10356'; a missing setting leaves that segment empty,
        /// 'ERR__Task__10356'.
        /// </summary>
        public string GenerateResourceIDFromErrorCode(string SolutionName, string BusinessObject, string ErrorCode)
        {
            string solutionCode = null;
            StringBuilder ResourceIdStr = null;

            try
            {
                solutionCode = MapSolutionNameForResource(SolutionName);
                // Make sure that ErrorCode has a special char ("_") as a prefix e.g. ERRORCODE= _10356
                ResourceIdStr = new StringBuilder();
                if (string.IsNullOrEmpty(BusinessObject))
                {
                    ResourceIdStr.AppendFormat("ERR_{0}_{1}", solutionCode, ErrorCode);
                }
                else
                {
                    ResourceIdStr.AppendFormat("ERR_{0}_{1}_{2}", solutionCode, BusinessObject, ErrorCode);
                }

                return ResourceIdStr.ToString();
            }
            catch
            {
                // Any failure returns an empty string rather than null.
                return "";
            }
        }

        /// <summary>
        /// Looks up an app setting whose key is the solution name itself; a missing key gives null,
        /// and only an exception gives an empty string.
        /// </summary>
        public string MapSolutionNameForResource(string SolutionName)
        {
            try
            {
                return ConfigurationManager.AppSettings.Get(SolutionName);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Formats the five standard values as
        /// 'TenantName=..&amp;UserID=..&amp;SessionID=..&amp;Language=..&amp;SolutionName=..' with
        /// no leading '?' or '&amp;' and no escaping; null fields become empty values.
        /// </summary>
        public static string AppendStandardParamforURL(ALParam obj_ALParam)
        {
            StringBuilder strRedirectedUrl = new StringBuilder(100);
            strRedirectedUrl.AppendFormat("TenantName={0}&UserID={1}&SessionID={2}&Language={3}&SolutionName={4}",
                                         obj_ALParam.TenantName, obj_ALParam.UserID, obj_ALParam.SessionID,
                                         obj_ALParam.Language, obj_ALParam.SolutionName);
            return strRedirectedUrl.ToString();
        }

        /// <summary>
        /// Returns the FileDownload.aspx prefix ending in '?': absolute on the media server when
        /// MEDIASERVERIP is set, relative under the tenant otherwise, then passed through
        /// ALCommon.GetURLWithPortNumber.
        /// </summary>
        public static string GetFileDownloadPageURL(string TenantName)
        {
            string ServerIp = null;
            StringBuilder sbURLLoc;
             string commProtocol = null;

             sbURLLoc = new StringBuilder(100);
             ServerIp = ConfigurationManager.AppSettings[MediaServerIP];

            if (!string.IsNullOrEmpty(ServerIp))
            {
                // Here the protocol comes from the CommunicationProtocol app setting, whereas
                // GetDynamicRenderingPageURL reads it from the registry.
                commProtocol = ConfigurationManager.AppSettings["CommunicationProtocol"];
                // To avoid null pointer exceptions during setup
                if (string.IsNullOrEmpty(commProtocol))
                {
                    commProtocol = "http://";
                }
                sbURLLoc.AppendFormat("{0}{1}/{2}/Common/ASPX/FileDownload.aspx?", commProtocol, ServerIp,TenantName);
            }
            else
            {
		        sbURLLoc.AppendFormat("/{0}/Common/ASPX/FileDownload.aspx?", TenantName);
            }
	        return ALCommon.GetURLWithPortNumber(sbURLLoc.ToString());
        }

        /// <summary>
        /// Returns the DynamicRendering.aspx prefix ending in '?', absolute on the media server
        /// when MEDIASERVERIP is set and relative under the tenant otherwise.
        /// </summary>
        public static string GetDynamicRenderingPageURL(string TenantName)
        {
            string ServerIp = null;
            string commProtocol = null;
            StringBuilder sbURLLoc = null;
            
             sbURLLoc = new StringBuilder(100);
             ServerIp = ConfigurationManager.AppSettings[MediaServerIP];

            if (!string.IsNullOrEmpty(ServerIp))
            {
                commProtocol = ALCommon.ReadRegistryValue(@"SOFTWARE\Welbeza", @"Communication Protocol");
                // To avoid null pointer exceptions during setup
                if (string.IsNullOrEmpty(commProtocol))
                {
                    commProtocol = "http://";
                }
                sbURLLoc.Append(commProtocol + ServerIp + "//" + TenantName + "/Common/ASPX/DynamicRendering.aspx?");
            }
            else
            {
                sbURLLoc.AppendFormat("/{0}/Common/ASPX/DynamicRendering.aspx?", TenantName);
            }
            return ALCommon.GetURLWithPortNumber(sbURLLoc.ToString());
        }

        /// <summary>
        /// Returns the Configuration\XML folder at root, tenant or solution level depending on
        /// which names are given; a solution without a tenant still yields the root level. Nothing
        /// is checked or created, and the root supplies its own trailing separator.
        /// </summary>
        public static string GetConfigurationPath(string TenantName, string SolutionName)
        {
            string strInstalledDir = null;
            string SharedDrivePath = null;

            SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveRoot];

            if (!string.IsNullOrEmpty(SharedDrivePath))
            {
                // Get Installation directory Shared Drive
                strInstalledDir = SharedDrivePath;
            }
            else
            {
                strInstalledDir = GetInstallationDir();
            }

            if (string.IsNullOrEmpty(TenantName))
            {
                return strInstalledDir + @"Configuration\XML\";
            }

            if (string.IsNullOrEmpty(SolutionName))
            {
                return strInstalledDir + TenantName + @"\Configuration\XML\";
            }

            return strInstalledDir + TenantName + @"\" + SolutionName + @"\Configuration\XML\";
        }

        public static string GetSiteConfigurationXMLPath(string TenantName, string SiteName, string ConfigurationFile)
        {
            string strInstalledDir = null;
            string SharedDrivePath = null;

            SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveRoot];

            if (!string.IsNullOrEmpty(SharedDrivePath))
            {
                //Get Installation direcotiry From Shared Drive
                strInstalledDir = SharedDrivePath;
            }
            else
            {
                strInstalledDir = GetInstallationDir();
            }

            if (string.IsNullOrEmpty(SiteName))
            {
                return strInstalledDir + TenantName + @"\Framework\SiteBuilder\Sites\Configuration\XML\" + ConfigurationFile+".xml";
            }
            return strInstalledDir + TenantName + @"\Framework\SiteBuilder\Sites\" + SiteName + @"\Configuration\XML\" + ConfigurationFile+".xml";
        }

        /// <summary>
        /// Returns '&lt;root&gt;&lt;tenant&gt;\Framework\SiteBuilder\Sites\' without creating or
        /// checking it.
        /// </summary>
        public static string GetSitesFolderPath(string TenantName)
        {
            string strInstalledDir = null;
            string SharedDrivePath = null;

            SharedDrivePath = ConfigurationManager.AppSettings[SharedDriveRoot];

            if (!string.IsNullOrEmpty(SharedDrivePath))
            {
                //Get Installation direcotiry From Shared Drive
                strInstalledDir = SharedDrivePath;
            }
            else
            {
                strInstalledDir = GetInstallationDir();
            }
            return strInstalledDir + TenantName + @"\Framework\SiteBuilder\Sites\";
        }

        /// <summary>
        /// This method calculates the active end date from the active start date and the default active range
        /// of the solution configuration; the result never exceeds the passed end date.
        /// </summary>
        /// <param name="TenantName"></param>
        /// <param name="SolutionName"></param>
        /// <param name="WidgetName"></param>
        /// <param name="strActiveStartDate">Start date in the form year/month/day</param>
        /// <param name="strEnd">End date in the form year/month/day</param>
        /// <param name="dt_ActiveEndDate">Calculated active end date</param>
        public static void GetActiveEndDate(string TenantName, string SolutionName, string WidgetName, string strActiveStartDate, string strEnd, ref DateTime dt_ActiveEndDate)
        {
            string[] strDateParts = null;
            string[] strSeparator = { "/" };
            DateTime dtActiveStartDate;
            // The limit defaults to now and only changes when the start date splits into three
            // parts.
            DateTime dtEndDate = DateTime.Now;
            string strConfigurationFilePath = null;
            XPathDocument objXpDoc = null;
            XPathNavigator objXpNavRange = null;
            XPathNavigator objXpNavValue = null;
            int iValue = 0;

            // Dates are read as year/month/day with empty parts dropped, so '2020//5/3' still
            // gives three parts.
            strDateParts = strActiveStartDate.Split(strSeparator, StringSplitOptions.RemoveEmptyEntries);
            // Any other part count skips parsing and the range lookup; the caller's value is then
            // judged by the final comparison alone.
            if (strDateParts.Length == 3)
            {
                dtActiveStartDate = new DateTime(int.Parse(strDateParts[0]), int.Parse(strDateParts[1]), int.Parse(strDateParts[2]));
                strDateParts = strEnd.Split(strSeparator, StringSplitOptions.RemoveEmptyEntries);
                // strEnd must also have three numeric parts; otherwise int.Parse or the indexing
                // throws, and nothing here catches it.
                dtEndDate = new DateTime(int.Parse(strDateParts[0]), int.Parse(strDateParts[1]), int.Parse(strDateParts[2]));
                dt_ActiveEndDate = dtActiveStartDate;

                // Add the default active range of the solution configuration
                strConfigurationFilePath = GetConfigurationXMLPath(TenantName, SolutionName, WidgetName, "SolutionConfiguration");
                // GetConfigurationXMLPath returns null when no SolutionConfiguration file exists,
                // and XPathDocument then throws.
                objXpDoc = new XPathDocument(strConfigurationFilePath);
                objXpNavRange = objXpDoc.CreateNavigator().SelectSingleNode("SolutionConfiguration/DEFAULTACTIVERANGE");
                if (objXpNavRange != null)
                {
                    objXpNavValue = objXpNavRange.SelectSingleNode("DAY");
                    // A missing or non-numeric DAY, MONTH or YEAR counts as zero.
                    if (objXpNavValue == null || !int.TryParse(objXpNavValue.Value, out iValue))
                    {
                        iValue = 0;
                    }
                    // Offsets apply in the order days, months, years: start 2020/1/31 with DAY 1
                    // and MONTH 1 gives 2020/2/1, then 2020/3/1.
                    dt_ActiveEndDate = dt_ActiveEndDate.AddDays(iValue);

                    objXpNavValue = objXpNavRange.SelectSingleNode("MONTH");
                    if (objXpNavValue == null || !int.TryParse(objXpNavValue.Value, out iValue))
                    {
                        iValue = 0;
                    }
                    // AddMonths clamps to the month's last day, so 2020/1/31 plus one month alone
                    // gives 2020/2/29.
                    dt_ActiveEndDate = dt_ActiveEndDate.AddMonths(iValue);

                    objXpNavValue = objXpNavRange.SelectSingleNode("YEAR");
                    if (objXpNavValue == null || !int.TryParse(objXpNavValue.Value, out iValue))
                    {
                        iValue = 0;
                    }
                    dt_ActiveEndDate = dt_ActiveEndDate.AddYears(iValue);
                }
            }
            else
            {
                dtActiveStartDate = DateTime.Now;
            }

            // A zero range (end equal to start) or an end past the limit is replaced by the limit:
            // start 2020/1/1 with one year and limit 2020/6/30 gives 2020/6/30.
            if (dt_ActiveEndDate == dtActiveStartDate || dt_ActiveEndDate > dtEndDate)
            {
                dt_ActiveEndDate = dtEndDate;
            }
        }

        #region New methods added for reformattting existing code into the new ALFramework

        /// <summary>
        /// This method will retreive the Action Bar XML Path
        /// </summary>
        /// <param name="ScreenName">Screen Name from concern XML will be passed</param>
        /// <param name="SolutionName">Solution Name for concern XML</param>
        /// <param name="TenantName">Tenant Name in case of default actions, if not specifed go for normal bo directory</param>
        /// <param name="XMLFileName">Name of the XML File for Action Bar</param>
        /// <returns>Full Path of Action Bar XML for concern file</returns>
        public static string GetActionBarXMLPath(string ScreenName, string SolutionName, string TenantName, string XMLFileName)
        {
            StringBuilder FilePath = null;
            StringBuilder XMLFile = null;
            try
            {
                FilePath = new StringBuilder();
                XMLFile = new StringBuilder(30);
                XMLFile.AppendFormat("{0}_{1}_{2}_ActionBar", SolutionName, ScreenName, XMLFileName);
                // An empty widget name restricts the search to the solution-level folder; a
                // missing file comes back as an empty string, because appending null to the
                // builder adds nothing.
                FilePath.Append(GetConfigurationXMLPath(TenantName,SolutionName,"" ,XMLFile.ToString()));
                return FilePath.ToString();
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Parses the text, removes the FILESYSTEM elements and writes the remaining markup back
        /// through the ref argument; the document's InnerXml includes any XML declaration.
        /// </summary>
        public static void DeleteFileSystemNodes(ref string StringXML)
        {
            XmlDocument objXmlDoc = null;

            try
            {
                objXmlDoc = new XmlDocument();
                objXmlDoc.LoadXml(StringXML);

                DeleteFileSystemNodes(ref objXmlDoc);

                StringXML = objXmlDoc.InnerXml;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Removes FILESYSTEM elements one at a time, querying again after each removal until none
        /// remain. The pattern only matches FILESYSTEM elements with an element parent, so a
        /// FILESYSTEM document root is kept; nested ones go with their removed ancestor.
        /// </summary>
        public static void DeleteFileSystemNodes(ref XmlDocument XMLDoc)
        {
            XmlNode objDeleteNode = null;

            try
            {
                objDeleteNode = XMLDoc.SelectSingleNode("//*/FILESYSTEM");
                while (objDeleteNode != null)
                {
                    objDeleteNode.ParentNode.RemoveChild(objDeleteNode);
                    objDeleteNode = XMLDoc.SelectSingleNode("//*/FILESYSTEM");
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Get URL of Access Pages from config and access xml
        /// </summary>
        /// <param name="PageID">Page ID value for SolutionPages</param>
        /// <param name="TenantName">TenantName</param>
        /// <param name="SolutionName">SolutionName</param>
        /// <param name="UserID">UserID</param>
        /// <param name="SessionID">SessionID</param>
        /// <param name="CurrentLanguage">CurrentLanguage</param>
        /// <param name="str_SolutionDisplayName">str_SolutionDisplayName</param>
        /// <returns>Return URL with parameters of Access Pages and </returns>
        public static string GetAccessPageUrl(string PageID, string TenantName, string SolutionName, string UserID, string SessionID, string CurrentLanguage, string str_SolutionDisplayName)
        {
            string AccessConfigFilePath = null;
            StringBuilder sbAccessConfigFilePath = null;
            string TempFolderPath = null;
            XPathDocument objXpDocConfig = null;
            XPathDocument objXpDocAccess = null;
            XPathNavigator objXpNavAccessConfig = null;
            XPathNavigator objXpNavAccess = null;
            XPathNavigator objXpNav = null;
            string URL = null;
            XPathNavigator objXpNavSection = null;
            XPathNavigator objXpNavPage = null;
            StringBuilder sbURL = null;
            string Visible = null;
            string tempFilePath = null;
            string ProductEdition = null;
            string strVisibleFor = null;

            LicenseInformation LicMFdn;
            LicenseInformation LicSdm;
            try
            {
                sbURL = new StringBuilder(100);
                sbAccessConfigFilePath = new StringBuilder(50);
                // License objects come from the cache under fixed keys; a missing entry makes the
                // IsLicensed access below throw.
                LicMFdn = (LicenseInformation)CacheManager.GetCacheItem("MOMFDN");
                LicSdm = (LicenseInformation)CacheManager.GetCacheItem("MOMSDM");
                tempFilePath = SolutionName + "_TaskPane";

                // validate the product details
                if (LicMFdn.IsLicensed == "true")
                {
                    // The first licensed edition wins; with neither licensed ProductEdition stays
                    // null and the VisibleFor test then looks for '$$'.
                    ProductEdition = "MOM_STD";
                }
                else if (LicSdm.IsLicensed == "true")
                {
                    ProductEdition = "MOM_SDM";
                }

                //Check that if it is widget then it will have solution\widget.xml
                AccessConfigFilePath = GetConfigurationXMLPath(TenantName, SolutionName, null, tempFilePath);
                //
                TempFolderPath = GetTempPath(SessionID);
                // The per-session page access list '<temp>\<solution>_PageAccess.xml' is read from
                // the session temp folder.
                sbAccessConfigFilePath.AppendFormat("{0}\\{1}_PageAccess.xml", TempFolderPath, SolutionName);
                
                // Both the task pane file and the access list must exist, otherwise the method
                // returns null.
                if (System.IO.File.Exists(AccessConfigFilePath)
                    && System.IO.File.Exists(sbAccessConfigFilePath.ToString()))
                {
                    // Get XML
                    objXpDocConfig = new XPathDocument(AccessConfigFilePath);
                    objXpDocAccess = new XPathDocument(sbAccessConfigFilePath.ToString());

                    // Get Navigator objects
                    objXpNavAccess = objXpDocAccess.CreateNavigator().SelectSingleNode("SOLUTION");
                    // The task pane is matched by name ignoring case, by upper-casing both sides
                    // in the XPath.
                    objXpNavAccessConfig = objXpDocConfig.CreateNavigator().SelectSingleNode("TaskPanes/TaskPane[(translate(@TaskPaneName,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + SolutionName.ToUpper() + "')]/TaskPaneDetails");

                    if (objXpNavAccessConfig != null)
                    {
                        // Looks up the requested page in the session's access list.
                        objXpNavPage = objXpNavAccess.SelectSingleNode("PAGE[@PAGEID='" + PageID + "']");
                        // When the access list has no entry for the requested page, the first
                        // qualifying section by Order is used instead.
                        if (objXpNavPage == null)
                        {
                            // This will have a default page hence we need to read the first node from the list and form the URL using that
                            XPathExpression expr;
                            // Candidates are sections whose Visible is 'true' in any case or
                            // absent, sorted by numeric Order.
                            expr = XPathExpression.Compile("Section[((translate(@Visible,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE') or not(@Visible))]");// Removing @VISIBLEFOR ALEC-39 Issue "text()='true'"
                            expr.AddSort("@Order", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);

                            XPathNodeIterator objNavIterator = objXpNavAccessConfig.Select(expr);
                            while (objNavIterator.MoveNext())
                            {
                                objXpNav = objNavIterator.Current;
                                // Check for concern edition here:
                                if (!string.IsNullOrEmpty(objXpNav.GetAttribute("VisibleFor", "")))
                                {
                                    // A non-empty VisibleFor must contain the edition wrapped in
                                    // dollar signs, e.g. '$MOM_STD$', or the section is skipped.
                                    strVisibleFor = objXpNav.GetAttribute("VisibleFor", "");
                                    // If strVisibleFor contains empty value query should eliminate it as of now
                                    if (!strVisibleFor.Contains("$" + ProductEdition + "$"))
                                    {
                                        continue;
                                    }
                                }
                                PageID = objXpNav.GetAttribute("PageID", "");
                                // A section with a PageID is taken only if the access list has
                                // that page; one without a PageID is taken directly.
                                if (!string.IsNullOrEmpty(PageID))
                                {
                                    objXpNavPage = objXpNavAccess.SelectSingleNode("PAGE[@PAGEID='" + PageID + "']");
                                }
                                if (string.IsNullOrEmpty(PageID) || objXpNavPage != null)
                                {
                                    URL = objXpNav.GetAttribute("URL", "");
                                    // Builds
                                    // '/T/S/ASPX/<URL>?TenantName=T&Language=..&SessionID=..&UserID=..&SolutionName=S',
                                    // then GetURLParameters appends configured extras.
                                    sbURL.AppendFormat(@"/{0}/{1}/ASPX/{2}?TenantName={0}&Language={3}&SessionID={4}&UserID={5}&SolutionName={1}", TenantName, SolutionName, URL, CurrentLanguage, SessionID, UserID);
                                    URL = sbURL.ToString();
                                    GetURLParameters(((XPathNavigator)objXpNav), str_SolutionDisplayName, ref URL);
                                    return URL;
                                }
                            }
                        }
                        else
                        {

                            // With an access entry, the section for that page decides: a visible
                            // section is used directly, otherwise the same default search as above
                            // runs.
                            objXpNavSection = objXpNavAccessConfig.SelectSingleNode("Section[@PageID ='" + PageID + "']");
                            if (objXpNavSection != null)
                            {

                                Visible = objXpNavSection.GetAttribute("Visible", "");
                                // Check for concern edition here:
                                if (!string.IsNullOrEmpty(objXpNavSection.GetAttribute("VisibleFor", "")))
                                {
                                    strVisibleFor = objXpNavSection.GetAttribute("VisibleFor", "");
                                    // If strVisibleFor contains empty value query should eliminate it as of now
                                    if (!strVisibleFor.Contains("$" + ProductEdition + "$"))
                                    {
                                        // An edition missing from VisibleFor hides the section
                                        // just as Visible='False' would.
                                        Visible = "False";
                                    }
                                }
                                // An absent or empty Visible counts as visible; the comparison
                                // ignores case.
                                if (string.IsNullOrEmpty(Visible) || string.Compare(Visible, "true", true) == 0) //PageAccess ALEC-151
                                {
                                    URL = objXpNavSection.GetAttribute("URL", "");
                                    sbURL.AppendFormat(@"/{0}/{1}/ASPX/{2}?TenantName={0}&Language={3}&SessionID={4}&UserID={5}&SolutionName={1}", TenantName, SolutionName, URL, CurrentLanguage, SessionID, UserID);
                                    URL = sbURL.ToString();
                                    GetURLParameters(((XPathNavigator)objXpNavSection), str_SolutionDisplayName, ref URL);
                                    return URL;
                                }
                                else
                                {
                                    // This will have a default page hence we need to read the first node from the list and form the URL using that
                                    XPathExpression expr;
                                    expr = XPathExpression.Compile("Section[((translate(@Visible,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE') or not(@Visible))]");
                                    expr.AddSort("@Order", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Number);

                                    XPathNodeIterator objNavIterator = objXpNavAccessConfig.Select(expr);
                                    while (objNavIterator.MoveNext())
                                    {
                                        objXpNav = objNavIterator.Current;
                                        // Check for concern edition here:
                                        if (!string.IsNullOrEmpty(objXpNav.GetAttribute("VisibleFor", "")))
                                        {
                                            strVisibleFor = objXpNav.GetAttribute("VisibleFor", "");
                                            // If strVisibleFor contains empty value query should eliminate it as of now
                                            if (!strVisibleFor.Contains("$" + ProductEdition + "$"))
                                            {
                                                continue;
                                            }
                                        }
                                        PageID = objXpNav.GetAttribute("PageID", "");
                                        if (!string.IsNullOrEmpty(PageID))
                                        {
                                            objXpNavPage = objXpNavAccess.SelectSingleNode("PAGE[@PAGEID='" + PageID + "']");
                                        }
                                        if (string.IsNullOrEmpty(PageID) || objXpNavPage != null)
                                        {
                                            URL = objXpNav.GetAttribute("URL", "");
                                            sbURL.AppendFormat(@"/{0}/{1}/ASPX/{2}?TenantName={0}&Language={3}&SessionID={4}&UserID={5}&SolutionName={1}", TenantName, SolutionName, URL, CurrentLanguage, SessionID, UserID);
                                            URL = sbURL.ToString();
                                            GetURLParameters(((XPathNavigator)objXpNav), str_SolutionDisplayName, ref URL);
                                            return URL;
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                // Reaches here with null when no section qualifies or the files were missing.
                return URL;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Appends '&amp;Name=Value' for each URLParamList/Param with AutoFill 'NO', and
        /// '&amp;&lt;Name&gt;=&lt;display name&gt;' for AutoFill 'YES' on SOLUTIONDISPLAYNAME when
        /// a display name is given; other params are ignored and nothing is escaped.
        /// </summary>
        private static void GetURLParameters(XPathNavigator nav_Section, string str_SolutionDisplayName, ref string str_URL)
        {
            XPathNodeIterator objXpNavURLParmsList = null;
            string strAutoFill = null;
            string strName = null;
            string strValue = null;

            if (nav_Section != null)
            {
                objXpNavURLParmsList = nav_Section.Select("URLParamList/Param");
                if (objXpNavURLParmsList.Count > 0)
                {
                    foreach (XPathNavigator objParam in objXpNavURLParmsList)
                    {
                        strAutoFill = null;
                        strName = null;
                        strAutoFill = objParam.GetAttribute("AutoFill", "");
                        strName = objParam.GetAttribute("Name", "");
                        strValue = objParam.GetAttribute("Value", "");

                        if (!string.IsNullOrEmpty(strAutoFill) && strAutoFill.ToUpper() == "NO")
                        {
                            str_URL = str_URL + "&" + strName + "=" + strValue;
                        }

                        // GetAttribute returns an empty string for a missing attribute, so these
                        // ToUpper calls do not meet null.
                        if (strAutoFill.ToUpper() == "YES" && strName.ToUpper() == "SOLUTIONDISPLAYNAME"
                            && !string.IsNullOrEmpty(str_SolutionDisplayName))
                        {
                            str_URL = str_URL + "&" + strName + "=" + str_SolutionDisplayName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds an '&amp;LMO=' stamp from the file's last write time to a virtual path, so the URL
        /// changes when the file does. The stamp is cached per physical path with a file
        /// dependency, so the entry drops when the file changes and the next call reads the new
        /// time.
        /// </summary>
        public static string AppendLastModifiedOn(string virtualPath)
        {
            string physicalPath = null;
            string sourceFilepath = null;
            string result = null;
            int OperatorPos;
            FileInfo sourceFileInformation;
            DateTime fileLastModifiedOn;
            StringBuilder sbLastModifiedOn;
            string strModifiedUrlSuffix;
            string FileName;
            int queryStart;


            try
            {
                OperatorPos = virtualPath.IndexOf("?");

                //if ?operator is not present in our url path then 
                //set file path and modified url as virtual path
                if (OperatorPos < 0)
                {
                    sourceFilepath = virtualPath;
                }
                else
                {
                    sourceFilepath = virtualPath.Substring(0, OperatorPos);
                }
                //Get the physical path of source File
                physicalPath = System.Web.Hosting.HostingEnvironment.MapPath(sourceFilepath);
                //insert file name and file last modified date as key to value in system cache

                if (HttpContext.Current.Cache[physicalPath] == null)
                {
                    sourceFileInformation = null;

                    // A path that does not map to an existing file is returned unchanged and
                    // nothing is cached.
                    if (System.IO.File.Exists(physicalPath))
                    {
                        sbLastModifiedOn = new StringBuilder(20);

                        sourceFileInformation = new FileInfo(physicalPath);
                        fileLastModifiedOn = sourceFileInformation.LastWriteTime;
                        // Stamp layout is day_month_year_hour_minute_second, so a last write at
                        // 2021-03-05 14:07:09 gives '&LMO=5_3_2021_14_7_9'.
                        sbLastModifiedOn.AppendFormat("&LMO={0}_{1}_{2}_{3}_{4}_{5}", fileLastModifiedOn.Day, fileLastModifiedOn.Month, fileLastModifiedOn.Year, fileLastModifiedOn.Hour, fileLastModifiedOn.Minute, fileLastModifiedOn.Second);
                        queryStart = virtualPath.IndexOf('?');
                        if (queryStart < 0)
                        {
                            // Without a query the stamp still begins with '&', giving
                            // 'page.js?&LMO=...'.
                            result = virtualPath + "?" + sbLastModifiedOn.ToString();
                        }
                        else
                        {
                            result = virtualPath + sbLastModifiedOn.ToString();
                        }

                        FileName = sourceFileInformation.FullName;
                        // The dependency watches the file so the cached stamp is removed when it
                        // changes.
                        HttpContext.Current.Cache.Insert(physicalPath, sbLastModifiedOn.ToString(), new CacheDependency(FileName));
                        return result;
                    }
                    else
                    {
                        return virtualPath;
                    }
                }
                else
                {
                    strModifiedUrlSuffix = null;
                    strModifiedUrlSuffix = (string)HttpContext.Current.Cache[physicalPath]; 
                    queryStart = virtualPath.IndexOf('?');
                    if (queryStart < 0)
                    {
                        result = virtualPath + "?" + strModifiedUrlSuffix;
                    }
                    else
                    {
                        result = virtualPath + strModifiedUrlSuffix;
                    }
                    return result;
                }
            }
            catch (System.Exception Ex)
            {
                // Any failure, including a null path or no current context, returns the input as
                // given.
                return virtualPath;
            }
        }
        #endregion


        /// <summary>
        /// Formats a numeric string with the tenant's format key and culture from
        /// ALCommon.GetFormatDetails: FLOAT, CURRENCY, NUMBER and INTEGER (any case) go to the
        /// matching ALCommon formatter; other types and an empty type return the value unchanged.
        /// </summary>
        public string FormatFieldValueInXSLTForNumbers(string str_TenantName, string str_Value, string str_DataType)
        {
            string str_Output = null;
            string strFormatLookupStringKey = null;
            string strCultureInfo= null;
            CultureInfo objCultureInfo = null;

            try
            {
                // The format details are only fetched when a data type is given, so an empty type
                // avoids that lookup entirely.
                if (!string.IsNullOrEmpty(str_DataType))
                {
                    strFormatLookupStringKey = ALCommon.GetFormatDetails(str_TenantName, out strCultureInfo);
                    // An unknown culture name makes the CultureInfo constructor throw, which is
                    // rethrown to the caller.
                    objCultureInfo = new CultureInfo(strCultureInfo);
                    switch (str_DataType.ToUpper())
                    {
                        case "FLOAT":
                            //Retrieve Float value
                            str_Output = ALCommon.FormatFloatField(strFormatLookupStringKey, str_Value, objCultureInfo);
                            break;
                        case "CURRENCY":
                            //Retrieve Currency value
                            str_Output = ALCommon.FormatCurrencyField(strFormatLookupStringKey, str_Value, objCultureInfo);
                            break;
                        case "NUMBER":
                        case "INTEGER":
                            //Retrieve numeric value 
                            str_Output = ALCommon.FormatNumericField(strFormatLookupStringKey, str_Value, objCultureInfo);
                            break;
                        default:
                            str_Output = str_Value;
                            break;
                    }
                }
                else
                {
                    //Return actual value
                    str_Output = str_Value;
                }

                return str_Output;
            }
            catch(System.Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Formats a date from separate day, month and year strings in the tenant's culture; the
        /// formatting type picks the regular, long or short ALCommon formatter, and any other value
        /// returns null.
        /// </summary>
        public string FormatFieldValueInXSLTForDate(string str_TenantName, string str_Day, string str_Month, string str_Year, string str_CustomDateFormat, ALSolutionEnums.DateFormattingType DateFormattingType)
        {
            string strOutput = null;
            string strFormatLookupStringKey = null;
            string strCultureInfo = null;
            System.Globalization.CultureInfo objCultureInfo = null;
            try
            {
                strFormatLookupStringKey = ALCommon.GetFormatDetails(str_TenantName, out strCultureInfo);
                objCultureInfo = new System.Globalization.CultureInfo(strCultureInfo);
                {
                    switch (DateFormattingType)
                    {
                        case ALSolutionEnums.DateFormattingType.REGULARDATE:
                            //Retrieve Date
                            strOutput = ALCommon.FormatDateField(strFormatLookupStringKey, str_Day, str_Month, str_Year, objCultureInfo,str_TenantName);
                            break;
                        case ALSolutionEnums.DateFormattingType.LONGDATE:
                            //Retrieve Long Date
                            strOutput = ALCommon.FormatLongDateField(strFormatLookupStringKey, str_Day, str_Month, str_Year, objCultureInfo, str_CustomDateFormat);
                            break;
                        case ALSolutionEnums.DateFormattingType.SHORTDATE:
                            //Retrieve Short Date
                            strOutput = ALCommon.FormatShortDateField(strFormatLookupStringKey, str_Day, str_Month, str_Year, objCultureInfo, str_CustomDateFormat);
                            break;
                    }
                }

                return strOutput;
            }
            catch(System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Formats a date and time from separate parts in the tenant's culture, choosing the
        /// regular, long or short ALCommon formatter; any other type returns null.
        /// </summary>
        public string FormatFieldValueInXSLTForDateTime(string str_TenantName, string str_Day, string str_Month, string str_Year, string str_Hour, string str_Minute, string str_Second, string str_CustomDateTimeFormat, ALSolutionEnums.DateTimeFormattingType DateTimeFormattingType)
        {
            string strOutput = null;
            string strFormatLookupStringKey = null;
            string strCultureInfo = null;
            System.Globalization.CultureInfo objCultureInfo = null;

            try
            {
                strFormatLookupStringKey = ALCommon.GetFormatDetails(str_TenantName, out strCultureInfo);
                objCultureInfo = new System.Globalization.CultureInfo(strCultureInfo);

                switch (DateTimeFormattingType)
                {
                    case ALSolutionEnums.DateTimeFormattingType.REGULARDATETIME:
                        //Retrieve Date
                        strOutput = ALCommon.FormatDateTimeField(strFormatLookupStringKey, str_Day, str_Month, str_Year, str_Hour, str_Minute, str_Second, objCultureInfo,str_CustomDateTimeFormat,str_TenantName);
                        break;
                    case ALSolutionEnums.DateTimeFormattingType.LONGDATETIME:
                        //Retrieve Long Date
                        strOutput = ALCommon.FormatLongDateDateTimeField(strFormatLookupStringKey, str_Day, str_Month, str_Year, str_Hour, str_Minute, str_Second, objCultureInfo, str_CustomDateTimeFormat);
                        break;
                    case ALSolutionEnums.DateTimeFormattingType.SHORTDATETIME:
                        //Retrieve Short Date
                        strOutput = ALCommon.FormatShortDateDateTimeField(strFormatLookupStringKey, str_Day, str_Month, str_Year, str_Hour, str_Minute, str_Second, objCultureInfo, str_CustomDateTimeFormat);
                        break;
                }
                return strOutput;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Turns a byte count string into a localized size such as '1.5' plus the KB resource text.
        /// Below 1024 bytes the whole number is returned with the Bytes text; larger values are
        /// divided by the largest power of 1024 not above them and cut, not rounded, to two
        /// decimals. Unparseable input returns '-'.
        /// </summary>
        public static string GetFileSize(string FileSizeInBytes, string str_TenantName)
        {
            ulong tmpFileSize;

            string szCalculatedSize = "";
            string separator;
            string OutputText = string.Empty;

            string strCultureInfo = null;
            //Retrieve Culture Info from Tenant Format Code for Localization.
            objLocal = new Localization(str_TenantName);
            System.Globalization.CultureInfo objCultureInfo = null;
            // The culture lookup runs outside the try block, so its failures propagate instead of
            // producing '-'.
            ALCommon.GetFormatDetails(str_TenantName, out strCultureInfo);
            objCultureInfo = new System.Globalization.CultureInfo(strCultureInfo);


            try
            {
                // Negative or non-numeric text throws here and yields '-'; a null string converts
                // to 0.
                tmpFileSize = Convert.ToUInt64(FileSizeInBytes);


                double Result = 0;

                // Values under 1024 return directly, without the culture formatting applied to
                // larger sizes.
                if (tmpFileSize < 1024)
                {
                    return tmpFileSize.ToString() + Welbeza.Localization.GetString("ALResource", str_TenantName, "MWB_Bytes_Shared", "Bytes");
                }
                // Thresholds are successive powers of 1024: 1048576 is 1024 squared, 1073741824 is
                // 1024 cubed, and so on up to 1024 to the sixth for the EB branch.
                if (tmpFileSize < 1048576) //KB
                {
                    // Example: 1536 bytes gives 1536 / 1024 = 1.5 with the KB text.
                    Result = (double)tmpFileSize / 1024;
                    OutputText = Welbeza.Localization.GetString("ALResource", str_TenantName, "MWB_KB_Shared", "KB");
                }
                else if (tmpFileSize < 1073741824) // MB
                {
                    Result = (double)tmpFileSize / 1048576;
                    OutputText = Welbeza.Localization.GetString("ALResource", str_TenantName, "MWB_MB_Shared", "MB");
                }
                else if (tmpFileSize < 1099511627776) // GB
                {
                    Result = (double)tmpFileSize / 1073741824;
                    OutputText = Welbeza.Localization.GetString("ALResource", str_TenantName, "MWB_GB_Shared", "GB");
                }
                else if (tmpFileSize < 1125899906842624) // TB
                {
                    Result = (double)tmpFileSize / 1099511627776;
                    OutputText = Welbeza.Localization.GetString("ALResource", str_TenantName, "MWB_TB_Shared", "TB");
                }
                else if (tmpFileSize < 1152921504606846976) // PB
                {
                    Result = (double)tmpFileSize / 1125899906842624;
                    OutputText = Welbeza.Localization.GetString("ALResource", str_TenantName, "MWB_PB_Shared", "PB");
                }
                else // EB
                {
                    Result = (double)tmpFileSize / 1152921504606846976;
                    OutputText = Welbeza.Localization.GetString("ALResource", str_TenantName, "MWB_EB_Shared", "EB");
                }

                szCalculatedSize = Result.ToString();

                // Keep at most two decimal places
                separator = System.Threading.Thread.CurrentThread.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
                // Truncates when at least two digits follow the separator: '1.23456' becomes
                // '1.23', while '1.5' is kept as is.
                if ((szCalculatedSize.IndexOf(separator) != -1) && (((szCalculatedSize.Length - szCalculatedSize.IndexOf(separator))) >= 3))
                {
                    szCalculatedSize = szCalculatedSize.Substring(0, szCalculatedSize.IndexOf(separator) + 3);
                }
            }
            catch(System.Exception Ex)
            {
                return("-");
            }
            // The truncated text is formatted again with the tenant culture, and the unit text is
            // appended directly after it.
            return objLocal.FormatFloatField(szCalculatedSize, objCultureInfo) + OutputText;
        }

        /// <summary>
        /// Loads the TMSFacade assembly by name, calls NHFacade.GetNamedHierarchyValues through
        /// reflection and adds NAME to DISPLAYTEXTID pairs from its XML output to dicStatusKey.
        /// Returns true when at least one value has a non-empty DISPLAYTEXTID, even if its NAME was
        /// already present.
        /// </summary>
        public static bool GetNameHierarchyStatusKey(string NamedHierarchyID, ref Dictionary<string, string> dicStatusKey,
                                            string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            string outputString = null;

            bool blnIsDataRetrieved = false;

            outputString = "";
            if (!string.IsNullOrEmpty(NamedHierarchyID))
            {
                // The assembly is resolved by simple name, so it has to be loadable from the
                // application's probing paths.
                Assembly NHFacadeClassAssembly = Assembly.Load("TMSFacade");
                object[] args = { SessionID, UserID, TenantName, CurrentLanguage };
                System.Type NHFacadeClass = NHFacadeClassAssembly.GetType("Welbeza.Solutions.Facade.TMSFacade.NHFacade");
                Object obj = Activator.CreateInstance(NHFacadeClass, args);
                // The method is matched by its exact signature (string, bool, ref string); if none
                // matches GetMethod returns null and Invoke throws.
                MethodInfo NHFacadeMethod = NHFacadeClass.GetMethod("GetNamedHierarchyValues", BindingFlags.Public | BindingFlags.Instance,
                                                                       null, new System.Type[] { typeof(string), typeof(bool), typeof(string).MakeByRefType() }, null);
                // The third slot stands for the by-ref argument; after Invoke it holds the
                // method's output, read back from the array below.
                object[] args1 = { NamedHierarchyID, true, outputString };
                NHFacadeMethod.Invoke(obj, args1);
                if (args1[2] != null)
                    outputString = args1[2].ToString();
                else
                    outputString = "";
                if (!string.IsNullOrEmpty(outputString))
                {
                    XPathDocument objoutput = new XPathDocument(new StringReader(outputString));
                    XPathNavigator xpNav = objoutput.CreateNavigator();
                    XPathNodeIterator StatusNodeIterator = null;
                    StatusNodeIterator = xpNav.Select("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE");
                    while (StatusNodeIterator.MoveNext())
                    {
                        // An entry without DISPLAYTEXTID or NAME makes SelectSingleNode return
                        // null and the Value access throw; nothing here catches it.
                        if (!string.IsNullOrEmpty(StatusNodeIterator.Current.SelectSingleNode("DISPLAYTEXTID").Value))
                        {
                            // Existing keys are kept, so the first NAME seen wins.
                            if (!dicStatusKey.ContainsKey(StatusNodeIterator.Current.SelectSingleNode("NAME").Value))
                            {
                                dicStatusKey.Add(StatusNodeIterator.Current.SelectSingleNode("NAME").Value, StatusNodeIterator.Current.SelectSingleNode("DISPLAYTEXTID").Value);
                            }
                            blnIsDataRetrieved = true;
                        }
                    }
                }
            }
            return blnIsDataRetrieved;
        }

        /// <summary>
        /// Returns the localized full or short month name, upper-cased, for months 1 to 12; any
        /// other number, or an empty resource string, gives null.
        /// </summary>
        public static string GetMonthNameUsingMonthNumber(string TenantName ,int MonthNumber, bool FlagRetrieveFullName)
        {
            string MonthName = null;
            
            try
            {
                if (FlagRetrieveFullName)
                {
                    switch (MonthNumber)
                    {
                        case 1:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "January_Shared");
                            break;
                        case 2:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "Febuary_Shared");
                            break;
                        case 3:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "March_Shared");
                            break;
                        case 4:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "April_Shared");
                            break;
                        case 5:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "May_Shared");
                            break;
                        case 6:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "June_Shared");
                            break;
                        case 7:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "July_Shared");
                            break;
                        case 8:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "August_Shared");
                            break;
                        case 9:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "September_Shared");
                            break;
                        case 10:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "October_Shared");
                            break;
                        case 11:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "November_Shared");
                            break;
                        case 12:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "December_Shared");
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    switch (MonthNumber)
                    {
                        case 1:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "January_Short_Shared");
                            break;
                        case 2:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "Febuary_Short_Shared");
                            break;
                        case 3:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "March_Short_Shared");
                            break;
                        case 4:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "April_Short_Shared");
                            break;
                        case 5:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "May_Short_Shared");
                            break;
                        case 6:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "June_Short_Shared");
                            break;
                        case 7:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "July_Short_Shared");
                            break;
                        case 8:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "August_Short_Shared");
                            break;
                        case 9:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "September_Short_Shared");
                            break;
                        case 10:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "October_Short_Shared");
                            break;
                        case 11:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "November_Short_Shared");
                            break;
                        case 12:
                            MonthName = Welbeza.Localization.GetString("ALResource", TenantName, "December_Short_Shared");
                            break;
                        default:
                            break;
                    }
                }
                // Upper-casing uses the current culture.
                return string.IsNullOrEmpty(MonthName) ? null : MonthName.ToUpper();
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Maps a solution name, ignoring case, to its localized display name from ALResource;
        /// unknown names are returned unchanged, and a null name throws on ToUpper.
        /// </summary>
        public static string GetLocalizedSolutionDisplayName(string TenantName,string str_SolutionName)
        {
            string SolutionDisplayName = null;

            switch (str_SolutionName.ToUpper())
            {
                case "STRATEGICPLANNER":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "SP_StrategicPlanner_Shared");
                    break;
                case "CAMPAIGNMANAGER":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "CampaignManager_Shared");
                    break;
                case "MARKETINGWORKBENCH":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "MWB_MarketingWorkbench_Shared");
                    break;
                case "APPROVALS":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "Approvals_Approvals_Shared");
                    break;
                case "DAM":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "DAM_DigitalLibrary_Shared");
                    break;
                case "SITEBUILDER":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "SiteBuilder_Shared");
                    break;
                case "ARTWORKPRODUCER":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "AP_ArtworkProducer_Shared");
                    break;
                case "MYCALENDARS":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "MyCalendar_PageTitle");
                    break;
                case "ADMINISTRATION":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "Administration_Shared");
                    break;
                case "MARKETINGEVENT":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "MarketingEvent_Admin");
                    break;
                case "REPORTS":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "Reports_shared");
                    break;
                case "IMPORTDATA":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "ID_ImportData_Shared");
                    break;
                case "RESOURCEMANAGEMENT":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "TS_Settings_TaskPane");
                    break;
                case "SCHEMADESIGNER":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "SD_SchemaDesigner_Shared");
                    break;
                case "PROCESSDESIGNER":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "PD_ProcessDesigner_Shared");
                    break;
                case "PCM":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "PCM_PCM_Shared");
                    break;
                case "BANNERADS":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "AP_BannerAds_Shared");
                    break;
	        case "ADVERTISEMENT":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "AP_Advertisement_Shared");
                    break;
                case "MEDIALIBRARY":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "PCM_MediaLibrary_DisplayName_Shared");
                    break;
                //PCM solution display name mapping
                case "CAPABILITYMANAGEMENT":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "PCM_CapabilityMgmt_Shared");
                    break;
                //for adding promotional planner in solution option in Transaction Viewer
                case "PROMOTIONALPLANNER":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "PP_PromotionalPlanner_PageTitle");
                    break;

                //recovery solution display name mapping
                case "CLAIMSMANAGEMENT":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "CLM_ClaimsManagement_Shared");
                    break;

                //timesheets solution display name mapping
                case "TIMESHEETS":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "TS_Timesheets");
                    break;

                //estimate solution display name mapping
                case "ESTIMATE":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "SP_EstimateWgt_ListHeading_Shared");
                    break;

                case "PIM":
                    SolutionDisplayName = Welbeza.Localization.GetString("ALResource", TenantName, "PIM_ProductInfoMgmt_Shared");
                    break;

                default:
                    SolutionDisplayName = str_SolutionName;
                    break;
            }
            return SolutionDisplayName;
        }
        /// <summary>
        /// Returns the tenant's month-year format with both braces replaced by '$', so '{M} {Y}'
        /// becomes '$M$ $Y$'; an empty format gives '$MONTH$ $YEAR$'.
        /// </summary>
        [Obsolete("GetYearMonthFormate is deprecated, Please use Localization class.")]
        public static string GetYearMonthFormat(string TenantName)
        {
            string YearMonthFormat = null;
            Localization oLoc = new Localization(TenantName);
            YearMonthFormat = oLoc.MonthYearFormat;
            if (!string.IsNullOrEmpty(YearMonthFormat))
            {
                YearMonthFormat = YearMonthFormat.Replace("{", "$");
                YearMonthFormat = YearMonthFormat.Replace("}", "$");
            }
            else
            {
                YearMonthFormat = "$MONTH$ $YEAR$";
            }
            return YearMonthFormat;
        }
        #region Get User Payloads

        /// <summary>
        /// This method will create the concern user xml in the Data folder if not placed there
        /// and return the formatted user name from the same.
        /// </summary>
        /// <param name="str_UserID"></param>
        /// <param name="str_TenantName"></param>
        /// <param name="str_Language"></param>
        /// <returns></returns>
        public static string GetFormattedUserName(string str_UserID, string str_TenantName, string str_Language)
        {
            string strUserFilePath = null;
            string strUserXML = null;
            string strUserName = null;
            string strError = null;

            string strInstallationDir = null;
            string strFolderPath = null;

            string strTempSessionId = null;
            string strTempUserXML = null;

            // The cached user file is '<user Data folder><user>.xml'; GetDataFolderPath creates
            // the folder as a side effect, even for an empty user ID.
            strUserFilePath = GetDataFolderPath(str_TenantName, str_UserID) + str_UserID + ".xml";

            // Only a missing file with a non-empty user ID triggers impersonation to fetch and
            // store the user XML.
            if(!File.Exists(strUserFilePath) && !string.IsNullOrEmpty(str_UserID))
            {
                //This method to impersonate user for the concern call will only be required when we are making a call to API no BO
                strError = ImpersonateUser(str_TenantName, str_Language, str_UserID, ref strTempSessionId, ref strTempUserXML);
                // An impersonation error writes no file, so the method returns null below.
                if (string.IsNullOrEmpty(strError))
                {
                    strFolderPath = GetDataFolderPath(str_TenantName, str_UserID);
                    if (!string.IsNullOrEmpty(strTempUserXML))
                    {
                        // SaveXML's result is not checked; a failed save also ends in a null
                        // result.
                        SaveXML(strTempUserXML, strFolderPath, str_UserID + ".xml");
                    }
                    // The temporary session opened by ImpersonateUser is closed with SignOut on a
                    // fresh facade instance created with that session ID.
                    if (!string.IsNullOrEmpty(strTempSessionId))
                    {

                        // The facade assembly is loaded from the tenant's Bin folder under the
                        // installation directory, not the shared root.
                        strInstallationDir = GetInstallationDir() + str_TenantName + @"\Bin\InfrastructureFacade.dll";
                        Assembly objAssembly = Assembly.LoadFrom(strInstallationDir);
                        System.Type objType = objAssembly.GetType("Welbeza.Solutions.Facade.InfrastructureFacade.InfrastructureFacadeClass", true, true);

                        object[] args = { strTempSessionId, str_UserID, str_TenantName, str_Language };

                        Object obj = Activator.CreateInstance(objType, args);
                        
                        object[] MfdnParams = {                                                  
                                            };

                        strError = (string)obj.GetType().GetMethod("SignOut").Invoke(obj, MfdnParams);
                    }
                }
            }

            // Either the cached file or the one just written is formatted through
            // ALCommon.FormatUserName; if neither exists the result is null.
            if (File.Exists(strUserFilePath))
            {
                strUserXML =  File.ReadAllText (strUserFilePath);
                strUserName = ALCommon.FormatUserName(strUserXML, str_TenantName, str_Language);

            }
            return strUserName;
        }

        /// <summary>
        /// This method will save the input xml at the concern location with filename as provided
        /// </summary>
        /// <param name="UserXML"></param>
        /// <param name="FolderPath"></param>
        /// <param name="FileName"></param>
        /// <returns></returns>
        public static bool SaveXML(string UserXML, string FolderPath, string FileName)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                // Parsing first rejects ill-formed XML, which returns false without writing
                // anything.
                doc.LoadXml(UserXML);
                // Folder and file name are joined by plain concatenation, so the folder needs its
                // trailing separator, as GetDataFolderPath provides.
                FolderPath += FileName;
                doc.Save(FolderPath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// This method will impersonate concern user and return concern user xml from the same based on the input parameters passed.
        /// </summary>
        /// <param name="TenantName"></param>
        /// <param name="Language"></param>
        /// <param name="UserID"></param>
        /// <param name="SessionID"></param>
        /// <param name="UserXML"></param>
        /// <returns></returns>
        private static string ImpersonateUser(string TenantName, string Language, string UserID, ref string SessionID, ref string UserXML)
        {
            string strInstallationDir = null;
            string strError = null;

            String strPassword = null;
            String strUserXML = null;
            UInt64 nTimeStamp = 0;
            
            try
            {                
                strInstallationDir = GetInstallationDir() + TenantName + @"\Bin\InfrastructureFacade.dll";
                Assembly objAssembly = Assembly.LoadFrom(strInstallationDir);
                System.Type objType = objAssembly.GetType("Welbeza.Solutions.Facade.InfrastructureFacade.InfrastructureFacadeClass", true, true);

                // The first facade is constructed with session '0' and the target user for the
                // system connection.
                object[] args = { "0", UserID, TenantName, Language };

                Object obj = Activator.CreateInstance(objType, args);
                // Both credentials pass through ALCommon.Encrypt; the third slot is a by-ref
                // output read back after the call and handed to the impersonation call.
                object[] SystemConnectParams = { ALCommon.Encrypt("SYSTEM_USER_PLACEHOLDER"), 
                                                 ALCommon.Encrypt("SYSTEM_PASSWORD_PLACEHOLDER"), 
                                                 strPassword 
                                                 };

                // An empty return string means success; any error text is returned to the caller
                // unchanged.
                strError = (string)obj.GetType().GetMethod("SystemConnect").Invoke(obj, SystemConnectParams);
                if (string.IsNullOrEmpty(strError))
                {
                    strPassword = SystemConnectParams.GetValue(2).ToString();
                    
                    // A second facade instance, built the same way, performs the impersonation.
                    objAssembly = Assembly.LoadFrom(strInstallationDir);
                    objType = objAssembly.GetType("Welbeza.Solutions.Facade.InfrastructureFacade.InfrastructureFacadeClass", true, true);

                    object[] Admin_args = { "0", UserID, TenantName, Language };
                    
                    Object Admin_obj = Activator.CreateInstance(objType, Admin_args);
                   
                    // Arguments are positional; the values found in slots 6 and 7 after the call
                    // become SessionID and UserXML.
                    object[] ImpersonateParams = {null,    
                                                 TenantName,    
                                                 strPassword,    
                                                 ALCommon.GetHostIPAddress(),    
                                                 "INTERNAL",   
                                                 "SOLUTIONCOMMON",    
                                                 nTimeStamp,    
                                                 strUserXML    };
                    
                    strError = (string)Admin_obj.GetType().GetMethod("ImpersonateUser").Invoke(Admin_obj, ImpersonateParams);
                    if (string.IsNullOrEmpty(strError))
                    {
                        SessionID = ImpersonateParams.GetValue(6).ToString();
                        UserXML = ImpersonateParams.GetValue(7).ToString();
                    }
                    return strError;
                }

                return strError;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }
        #endregion

        /// <summary>
        /// If UserXML is directly acquired from Config Table then it should have member name and CompanyName both
        /// else According to existing format of getuserdetails provide valid string to use it. 
        /// </summary>
        /// <param name="UserXML"></param>
        /// <param name="TenantName"></param>
        /// <param name="Language"></param>
        /// <returns></returns>
        public static string GetUserDetails(string UserXML, string TenantName, string Language)
        {
            return ALCommon.FormatUserName(UserXML,TenantName,Language);
        }

        /// <summary>
        /// Converts an English month name or three-letter abbreviation, in any case, to 1 to 12;
        /// anything else, such as 'Sept', gives 0, and a null name throws.
        /// </summary>
        public static int GetMonthNumeric(string Month)
        {
            int iMonth = 0;
            try
            {
                switch (Month.ToUpper())
                {
                    case "JANUARY":
                    case "JAN":
                        iMonth = 1;
                        break;
                    case "FEBRUARY":
                    case "FEB":
                        iMonth = 2;
                        break;
                    case "MARCH":
                    case "MAR":
                        iMonth = 3;
                        break;
                    case "APRIL":
                    case "APR":
                        iMonth = 4;
                        break;
                    case "MAY":
                        iMonth = 5;
                        break;
                    case "JUNE":
                    case "JUN":
                        iMonth = 6;
                        break;
                    case "JULY":
                    case "JUL":
                        iMonth = 7;
                        break;
                    case "AUGUST":
                    case "AUG":
                        iMonth = 8;
                        break;
                    case "SEPTEMBER":
                    case "SEP":
                        iMonth = 9;
                        break;
                    case "OCTOBER":
                    case "OCT":
                        iMonth = 10;
                        break;
                    case "NOVEMBER":
                    case "NOV":
                        iMonth = 11;
                        break;
                    case "DECEMBER":
                    case "DEC":
                        iMonth = 12;
                        break;
                    default:
                        break;
                }
                return iMonth;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }
    }
}

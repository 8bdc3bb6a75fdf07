/*
 * Keeps dashboard, page and channel definitions read from the tenant's application server in
 * memory until DoInvalidateCache drops them, and rendered channel contents until they expire or
 * are invalidated. The GetUser methods fetch a definition through GetDefinition, which hands out a
 * deep copy, and then add the per-user parts to that copy: personalization read fresh on every
 * call and, for pages and channels, the CHANNELREADERS check. One lock guards both dictionaries,
 * and every key includes the tenant name. Public methods report failure as error XML and success
 * as null.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Security;
using System.Text;
using System.Web;
using System.Xml;
using Welbeza.AppServer;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines;
using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon;
using IDashboardServer;
#endregion

namespace Welbeza.Services.WindowsService.DashboardGenerator.DashboardCacheManager
{
    /// <summary>
    /// Dashboard, page and channel definitions read from the application server (searches on
    /// DASHBOARD, DASHBOARDPAGE, CHANNEL and OBJECTPERSONALIZATION) and kept until invalidated,
    /// with each user's view of them (page order, authorized channels, personalization), and the
    /// rendered channel contents kept until their expiry. All methods return error XML, null on success.
    /// </summary>
    public class CacheManager
    {
        #region Declarations
        /// <summary>
        /// One cached rendering of a channel: its HTML as a string, the local time after which
        /// GetChannelContents discards it, and the tenant-prefixed dependency marker that
        /// DoInvalidateCache compares against.
        /// </summary>
        private class ChannelContent
        {
            public string Contents;
            public DateTime ExpiresAt;
            public string Dependency;
        }

        /// <summary>
        /// Keyed "tenant|kind|id", e.g. "T1|CHANNEL|7"; each value is the first result node of its
        /// search and is only ever handed out as a clone.
        /// </summary>
        private readonly Dictionary<string, XmlNode> m_Definitions = new Dictionary<string, XmlNode>();
        /// <summary>
        /// Keyed by the value GetChannelContentUniqueID builds.
        /// </summary>
        private readonly Dictionary<string, ChannelContent> m_ChannelContents = new Dictionary<string, ChannelContent>();
        /// <summary>
        /// A single lock for both dictionaries, since DoInvalidateCache reads and removes from both
        /// in one pass.
        /// </summary>
        private readonly object m_Lock = new object();

        /// <summary>
        /// Per thread, so concurrent requests each see the personalization of their own last
        /// channel lookup rather than another thread's.
        /// </summary>
        [ThreadStatic]
        private static string m_ChannelUserPersonalizationXML;

        /// <summary>Theme of the dashboard images (AppThemeName setting).</summary>
        public readonly string AppThemeNameConstant;
        /// <summary>Whether a caller may force a channel's regeneration (ExplicitChannelGenerationAllowed setting).</summary>
        public readonly bool IsExplicitChannelGenerationAllowed;
        #endregion

        #region Constructor
        public CacheManager()
        {
            AppThemeNameConstant = ConfigurationManager.AppSettings["AppThemeName"];
            // Only the text "true" in any casing enables it; a missing or different setting leaves
            // it false.
            IsExplicitChannelGenerationAllowed = string.Equals(ConfigurationManager.AppSettings["ExplicitChannelGenerationAllowed"], "true", StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region Properties
        /// <summary>The OBJECTPERSONALIZATION XML of the channel last read by GetUserChannelDetailsbyID on this thread.</summary>
        public string ChannelUserPersonalizationXML
        {
            // Read it on the same thread right after GetUserChannelDetailsbyID; that call resets
            // it to null first, so a channel without personalization, or a failed lookup, yields
            // null rather than the previous channel's XML.
            get { return m_ChannelUserPersonalizationXML; }
        }
        #endregion

        #region Unique IDs
        /// <summary>
        /// The unique IDs ignore StandardData and never fail; the letter prefixes keep them apart,
        /// e.g. dashboard 12 gives "D12".
        /// </summary>
        public string GetDashboardUniqueID(string DashboardID, ref StandardParameters StandardData, out string UniqueID)
        {
            UniqueID = "D" + DashboardID;
            return null;
        }

        public string GetPageUniqueID(string DashboardID, string PageID, ref StandardParameters StandardData, out string UniqueID)
        {
            UniqueID = "D" + DashboardID + "_P" + PageID;
            return null;
        }

        public string GetChannelUniqueID(string DashboardID, string PageID, string ChannelID, ref StandardParameters StandardData, out string UniqueID)
        {
            // Dashboard 12, page 3 and channel 7 give "D12_P3_C7", so the same channel on another
            // page gets another ID.
            UniqueID = "D" + DashboardID + "_P" + PageID + "_C" + ChannelID;
            return null;
        }

        /// <summary>Key of a channel's cached contents: tenant, language, channel on its page and the additional info.</summary>
        public string GetChannelContentUniqueID(string DashboardID, string PageID, string ChannelID, ref StandardParameters StandardData, XmlNode AdditionalInfoNode, out string ContentUniqueID)
        {
            // Tenant T1, language en and the IDs above give "T1_en_D12_P3_C7", so each tenant and
            // language has its own rendering.
            ContentUniqueID = StandardData.TenantName + "_" + StandardData.Language + "_D" + DashboardID + "_P" + PageID + "_C" + ChannelID;
            if (AdditionalInfoNode != null)
            {
                // The whole additional-info markup joins the key, so a channel shown with
                // different additional info is cached separately, while identical markup shares
                // one entry.
                ContentUniqueID += "_" + AdditionalInfoNode.OuterXml;
            }
            return null;
        }
        #endregion

        #region User definitions
        /// <summary>
        /// The dashboard named DashboardName (DASHBOARDID, DASHBOARDSTATUS, DASHBOARD_PAGES/DASHBOARDPAGE)
        /// with the user's page order as DashboardPageCollection/Page[@ID]; null node when there is none.
        /// </summary>
        public string GetUserDashboardDetailsbyName(string DashboardName, out XmlNode DashboardDetailsNode, ref StandardParameters StandardData)
        {
            XmlNode XmlNode_Personalization = null;
            StringBuilder sb_Search = new StringBuilder(512);
            DashboardDetailsNode = null;
            try
            {
                sb_Search.Append("<SEARCH><TARGETOBJECT>DASHBOARD</TARGETOBJECT><TARGETENTITY>");
                sb_Search.Append("<FILTERLIST>" + PrepareFilterXml("DASHBOARDNAME", DashboardName) + "</FILTERLIST>");
                // Pages come back sorted by DASHBOARDPAGEORDER ascending, the order the definition
                // carries when no personal page collection is added.
                sb_Search.Append("<RELATIONSHIP NAME=\"DASHBOARD_PAGES\"><SORTLIST><SORTEXPRESSION><COLUMNNAME>DASHBOARDPAGEORDER</COLUMNNAME><SORTORDER>ASC</SORTORDER></SORTEXPRESSION></SORTLIST></RELATIONSHIP>");
                sb_Search.Append("</TARGETENTITY></SEARCH>");
                // Cached under the name rather than the ID; DoInvalidateCache still finds it
                // because it matches the DASHBOARDID child of the cached node.
                string ErrorXml = GetDefinition("DASHBOARDNAME|" + DashboardName, sb_Search.ToString(), StandardData, out DashboardDetailsNode);
                // A dashboard that is not found yields a null error and a null node, so callers
                // must check the node as well as the error.
                if (ErrorXml != null || DashboardDetailsNode == null)
                {
                    return ErrorXml;
                }
                // Personalization is looked up by the dashboard's ID and, unlike the definition,
                // is read on every call.
                ErrorXml = GetUserPersonalization(DashboardDetailsNode.SelectSingleNode("DASHBOARDID").InnerText, StandardData, out XmlNode_Personalization);
                if (ErrorXml != null)
                {
                    return ErrorXml;
                }
                if (XmlNode_Personalization != null && XmlNode_Personalization.SelectSingleNode("OBJPERSONALIZATIONDETAILS/CONFIGURATION/DashboardPageCollection") != null)
                {
                    // ImportNode is needed because the collection belongs to another XmlDocument
                    // and appending it directly would throw; it goes onto the caller's copy, so
                    // the cached definition stays free of user data.
                    DashboardDetailsNode.AppendChild(DashboardDetailsNode.OwnerDocument.ImportNode(XmlNode_Personalization.SelectSingleNode("OBJPERSONALIZATIONDETAILS/CONFIGURATION/DashboardPageCollection"), true));
                }
                return null;
            }
            catch (Exception ex)
            {
                return PrepareError(StandardData, ex, null, "GetUserDashboardDetailsbyName");
            }
        }

        /// <summary>
        /// The page (DASHBOARDPAGENAME, DASHBOARDPAGESTATUS, PAGE_CHANNEL/CHANNEL/CHANNELID) with
        /// Authorized='True' on the channels the user may read; null node when there is none.
        /// </summary>
        public string GetUserPageDetailsbyID(string DashboardID, string PageID, out XmlNode PageXMLNode, ref StandardParameters StandardData)
        {
            StringBuilder sb_Search = new StringBuilder(512);
            PageXMLNode = null;
            try
            {
                sb_Search.Append("<SEARCH><TARGETOBJECT>DASHBOARDPAGE</TARGETOBJECT><TARGETENTITY>");
                sb_Search.Append("<FILTERLIST>" + PrepareFilterXml("DASHBOARDPAGEID", PageID) + "</FILTERLIST>");
                // Only CHANNELID and CHANNELREADERS of each page channel are fetched; the
                // channel's own details come from GetUserChannelDetailsbyID.
                sb_Search.Append("<RELATIONSHIP NAME=\"PAGE_CHANNEL\"><SELECTLIST><EXPRESSION><FIELDNAME>CHANNELID</FIELDNAME></EXPRESSION><EXPRESSION><FIELDNAME>CHANNELREADERS</FIELDNAME></EXPRESSION></SELECTLIST></RELATIONSHIP>");
                sb_Search.Append("</TARGETENTITY></SEARCH>");
                string ErrorXml = GetDefinition("PAGE|" + PageID, sb_Search.ToString(), StandardData, out PageXMLNode);
                if (ErrorXml != null || PageXMLNode == null)
                {
                    return ErrorXml;
                }
                foreach (XmlElement XmlElement_Channel in PageXMLNode.SelectNodes("PAGE_CHANNEL/CHANNEL"))
                {
                    // Set on the copy on every call because it depends on the user; for readers
                    // "u1, u2" and user u2 the attribute is "True".
                    XmlElement_Channel.SetAttribute("Authorized", IsAuthorized(XmlElement_Channel, StandardData) ? "True" : "False");
                }
                return null;
            }
            catch (Exception ex)
            {
                return PrepareError(StandardData, ex, null, "GetUserPageDetailsbyID");
            }
        }

        /// <summary>
        /// The channel (CHANNELNAME, CHANNELCHANNELTYPE, CHANNELSTATUS, CHANNELDOCACHING, ...) with the
        /// user's PERSONALIZATION, and its definition node (CHANNELDEFINITION with CONFIGURATION);
        /// null nodes when there is none or the user may not read it.
        /// </summary>
        public string GetUserChannelDetailsbyID(string DashboardID, string PageID, string ChannelID, out XmlNode ChannelDetails, out XmlNode ChannelDefNode, ref StandardParameters StandardData)
        {
            XmlNode XmlNode_Personalization = null;
            XmlNode XmlNode_Details = null;
            ChannelDetails = null;
            ChannelDefNode = null;
            // Reset before anything can fail, so this thread never keeps the previous channel's
            // value.
            m_ChannelUserPersonalizationXML = null;
            try
            {
                string ErrorXml = GetDefinition("CHANNEL|" + ChannelID, "<SEARCH><TARGETOBJECT>CHANNEL</TARGETOBJECT><TARGETENTITY><FILTERLIST>" + PrepareFilterXml("CHANNELID", ChannelID) + "</FILTERLIST></TARGETENTITY></SEARCH>", StandardData, out XmlNode_Details);
                // Not found and not authorized both end here with null outputs and, when the
                // search succeeded, a null error, so the return value alone does not tell them
                // apart.
                if (ErrorXml != null || XmlNode_Details == null || !IsAuthorized(XmlNode_Details, StandardData))
                {
                    return ErrorXml;
                }
                ErrorXml = GetUserPersonalization(ChannelID, StandardData, out XmlNode_Personalization);
                if (ErrorXml != null)
                {
                    return ErrorXml;
                }
                if (XmlNode_Personalization != null)
                {
                    m_ChannelUserPersonalizationXML = XmlNode_Personalization.OuterXml;
                    // Created in the copy's own document so it can be appended without import; it
                    // receives the CONFIGURATION markup, while the full personalization record
                    // goes to the thread field above.
                    XmlNode XmlNode_UserPersonalization = XmlNode_Details.OwnerDocument.CreateElement("PERSONALIZATION");
                    XmlNode_UserPersonalization.InnerXml = XmlNode_Personalization.SelectSingleNode("OBJPERSONALIZATIONDETAILS/CONFIGURATION").InnerXml;
                    XmlNode_Details.AppendChild(XmlNode_UserPersonalization);
                }
                ChannelDetails = XmlNode_Details;
                // Points into the same copy as ChannelDetails; null when the channel has no
                // CHANNELDEFINITION child.
                ChannelDefNode = XmlNode_Details.SelectSingleNode("CHANNELDEFINITION");
                return null;
            }
            catch (Exception ex)
            {
                return PrepareError(StandardData, ex, null, "GetUserChannelDetailsbyID");
            }
        }

        /// <summary>
        /// URL of a dashboard page of the web application for the tenant and language, its
        /// parameters encrypted in Param.
        /// </summary>
        public string PrepareRedirectURL(string PagePath, string Parameters, out string RedirectURL, ref StandardParameters StandardData)
        {
            // Example: tenant T1, path "/Dashboard.aspx" and language en give
            // "/T1/Dashboard.aspx?Language=en".
            RedirectURL = "/" + StandardData.TenantName + PagePath + "?Language=" + HttpUtility.UrlEncode(StandardData.Language);
            if (!string.IsNullOrEmpty(Parameters))
            {
                // Encrypted first, then URL-encoded so the cipher text travels as one query value;
                // null or empty Parameters add no Param.
                RedirectURL += "&Param=" + HttpUtility.UrlEncode(ALCommon.Encrypt(Parameters));
            }
            return null;
        }
        #endregion

        #region Channel contents
        /// <summary>The cached contents under ContentUniqueID, or null when there are none or they expired.</summary>
        public string GetChannelContents(string ContentUniqueID, out StringBuilder ChannelContents, ref StandardParameters StandardData)
        {
            ChannelContent obj_Content = null;
            ChannelContents = null;
            lock (m_Lock)
            {
                // An expired entry is removed when read, so it is neither returned nor kept until
                // an invalidation.
                if (m_ChannelContents.TryGetValue(ContentUniqueID, out obj_Content))
                {
                    // Strictly later than now; an entry read exactly at ExpiresAt counts as
                    // expired.
                    if (obj_Content.ExpiresAt > DateTime.Now)
                    {
                        // A new builder for each caller, so appending to the result cannot change
                        // the cached string.
                        ChannelContents = new StringBuilder(obj_Content.Contents);
                    }
                    else
                    {
                        m_ChannelContents.Remove(ContentUniqueID);
                    }
                }
            }
            // Null for both a hit and a miss; the caller checks whether ChannelContents is null.
            return null;
        }

        /// <summary>Caches the contents for the interval; Dependency (&lt;CID&gt;channel&lt;/CID&gt;) ties them to their channel.</summary>
        public string SetChannelContents(string ContentUniqueID, ref StringBuilder ChannelContents, TimeSpan ExpirationInterval, string Dependency, ref StandardParameters StandardData)
        {
            ChannelContent obj_Content = new ChannelContent();
            // Stored as a string snapshot, so later changes to the caller's builder do not reach
            // the cache.
            obj_Content.Contents = ChannelContents.ToString();
            // A zero or negative interval gives an entry that is already expired at its next read.
            obj_Content.ExpiresAt = DateTime.Now.Add(ExpirationInterval);
            // Prefixed with the tenant so DoInvalidateCache matches "T1<CID>7</CID>" only for
            // tenant T1.
            obj_Content.Dependency = StandardData.TenantName + Dependency;
            lock (m_Lock)
            {
                // The indexer replaces any earlier entry under the same key instead of throwing on
                // a duplicate.
                m_ChannelContents[ContentUniqueID] = obj_Content;
            }
            return null;
        }

        public string InvalidateChannelContent(string ContentUniqueID, ref StandardParameters StandardData)
        {
            lock (m_Lock)
            {
                // Removing a key that is not present does nothing.
                m_ChannelContents.Remove(ContentUniqueID);
            }
            return null;
        }
        #endregion

        #region Invalidation
        /// <summary>
        /// Drops the tenant's cached definitions of the listed dashboards, pages or channels (a
        /// channel also drops its cached contents), so the next request reads them again.
        /// </summary>
        public string DoInvalidateCache(InvalidateCache ToInvalidate, string UniqueIDList, ref StandardParameters StandardData)
        {
            List<string> lst_Remove = new List<string>();
            // Any value other than Dashboard or Page is treated as Channel.
            string str_IDField = ToInvalidate == InvalidateCache.Dashboard ? "DASHBOARDID" : (ToInvalidate == InvalidateCache.Page ? "DASHBOARDPAGEID" : "CHANNELID");
            try
            {
                lock (m_Lock)
                {
                    // IDs are comma-separated and trimmed, e.g. "7, 9" gives 7 and 9; a null list
                    // is read as one empty ID.
                    foreach (string str_ID in (UniqueIDList ?? "").Split(','))
                    {
                        foreach (KeyValuePair<string, XmlNode> obj_Definition in m_Definitions)
                        {
                            // Only this tenant's keys are checked, and a definition matches by the
                            // text of its ID child whatever key it is cached under, so a dashboard
                            // cached by name is still found by its DASHBOARDID.
                            if (obj_Definition.Key.StartsWith(StandardData.TenantName + "|") && obj_Definition.Value.SelectSingleNode(str_IDField) != null
                                && obj_Definition.Value.SelectSingleNode(str_IDField).InnerText == str_ID.Trim())
                            {
                                // Keys are collected and removed afterwards, since removing from a
                                // Dictionary while enumerating it throws
                                // InvalidOperationException.
                                lst_Remove.Add(obj_Definition.Key);
                            }
                        }
                        if (ToInvalidate == InvalidateCache.Channel)
                        {
                            foreach (KeyValuePair<string, ChannelContent> obj_Content in m_ChannelContents)
                            {
                                // Contents belong to a channel only through the Dependency passed
                                // to SetChannelContents; contents stored with any other marker are
                                // not matched.
                                if (obj_Content.Value.Dependency == StandardData.TenantName + "<CID>" + str_ID.Trim() + "</CID>")
                                {
                                    lst_Remove.Add(obj_Content.Key);
                                }
                            }
                        }
                    }
                    foreach (string str_Key in lst_Remove)
                    {
                        // Each key is removed from both dictionaries; Remove ignores the one that
                        // lacks it, so definition keys and content keys can share one list.
                        m_Definitions.Remove(str_Key);
                        m_ChannelContents.Remove(str_Key);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                return PrepareError(StandardData, ex, null, "DoInvalidateCache");
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// A copy of the definition cached under the key, read with the search from the tenant's
        /// application server when not cached (null node when the search finds nothing).
        /// </summary>
        private string GetDefinition(string DefinitionKey, string SearchXml, StandardParameters StandardData, out XmlNode Definition)
        {
            XmlNode XmlNode_Cached = null;
            string str_Output = null;
            Definition = null;
            // The tenant prefix makes "CHANNEL|7" of two tenants separate entries.
            DefinitionKey = StandardData.TenantName + "|" + DefinitionKey;
            lock (m_Lock)
            {
                if (m_Definitions.TryGetValue(DefinitionKey, out XmlNode_Cached))
                {
                    // A deep clone, so callers may add attributes and children without changing
                    // the cached node or other threads' copies.
                    Definition = XmlNode_Cached.CloneNode(true);
                    return null;
                }
            }
            // The search runs outside the lock, so other threads are not held while the server
            // answers; two threads missing the same key both run it and the later store is kept.
            string ErrorXml = EntityStore.ForTenant(StandardData.TenantName).GetHierarchialData(SearchXml, ref str_Output);
            if (ErrorXml != null)
            {
                return ErrorXml;
            }
            XmlDocument XmlDoc_Output = new XmlDocument();
            XmlDoc_Output.LoadXml(str_Output);
            // Only the first result node is cached; a search that finds nothing caches nothing, so
            // it is repeated on the next call.
            XmlNode_Cached = XmlDoc_Output.DocumentElement.FirstChild;
            if (XmlNode_Cached != null)
            {
                lock (m_Lock)
                {
                    // The cached node itself stays inside, and only its clone leaves the lock.
                    m_Definitions[DefinitionKey] = XmlNode_Cached;
                    Definition = XmlNode_Cached.CloneNode(true);
                }
            }
            return null;
        }

        /// <summary>The user's OBJECTPERSONALIZATION of an object (read on every request), or null.</summary>
        private string GetUserPersonalization(string ObjectID, StandardParameters StandardData, out XmlNode Personalization)
        {
            string str_Output = null;
            XmlDocument XmlDoc_Output = null;
            Personalization = null;
            // Filters on the user and the object with case-sensitive equality; this result is
            // never cached.
            string ErrorXml = EntityStore.ForTenant(StandardData.TenantName).GetHierarchialData("<SEARCH><TARGETOBJECT>OBJECTPERSONALIZATION</TARGETOBJECT><TARGETENTITY><FILTERLIST>"
                + PrepareFilterXml("USERID", StandardData.UserID) + PrepareFilterXml("OBJECTID", ObjectID) + "</FILTERLIST></TARGETENTITY></SEARCH>", ref str_Output);
            if (ErrorXml == null)
            {
                XmlDoc_Output = new XmlDocument();
                XmlDoc_Output.LoadXml(str_Output);
                // Only the first OBJECTPERSONALIZATION child; null when the user has none. On a
                // server error the node stays null and the error is returned.
                Personalization = XmlDoc_Output.DocumentElement.SelectSingleNode("OBJECTPERSONALIZATION");
            }
            return ErrorXml;
        }

        /// <summary>A channel is readable by everyone unless CHANNELREADERS lists user IDs.</summary>
        private static bool IsAuthorized(XmlNode ChannelNode, StandardParameters StandardData)
        {
            XmlNode XmlNode_Readers = ChannelNode.SelectSingleNode("CHANNELREADERS");
            if (XmlNode_Readers == null || XmlNode_Readers.InnerText.Trim() == "")
            {
                return true;
            }
            // Spaces are removed before splitting, and matching is exact and case-sensitive; for
            // "u1, u2" user u2 passes and U2 does not.
            return Array.IndexOf(XmlNode_Readers.InnerText.Replace(" ", "").Split(','), StandardData.UserID) >= 0;
        }

        private static string PrepareFilterXml(string FieldName, string FieldValue)
        {
            // SecurityElement.Escape turns <, >, &, quotes and apostrophes into entities so the
            // value cannot change the structure of the search XML; null becomes an empty value.
            return "<FILTER><EXPRESSION>" + FieldName + "</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>"
                + SecurityElement.Escape(FieldValue ?? "") + "</EXPRESSIONVALUE><ISCASESENSITIVE>True</ISCASESENSITIVE></FILTER>";
        }

        /// <summary>
        /// Logs an exception only when one is given; server error XML is wrapped under
        /// DASHBOARDGENERATOR_CACHEMANAGER_FAILED with the class and method name and traced in
        /// every case.
        /// </summary>
        private string PrepareError(StandardParameters StandardData, Exception ExcepObj, string ErrorXml, string FunctionName)
        {
            string str_ErrorXml = null;
            ALEngineError ErrorObj = new ALEngineError();
            if (ExcepObj != null)
            {
                str_ErrorXml = ALEngineError.PrepareExceptionXML(ExcepObj);
                ExceptionTracing.LogError(StandardData.TenantName, str_ErrorXml);
            }
            ErrorObj.AppendError("DASHBOARDGENERATOR_CACHEMANAGER_FAILED", GetType().ToString(), FunctionName, ExcepObj, ErrorXml);
            str_ErrorXml = ErrorObj.ErrorCollectionXML;
            ExceptionTracing.TraceLog(str_ErrorXml, FunctionName, StandardData.TenantName, DateTime.Now);
            return str_ErrorXml;
        }
        #endregion
    }
}

// Stand-in for the application server's infrastructure facade (sign-in, sessions, passwords, tenant
// settings). Users (USER: USERID, LOGINNAME, PASSWORD, USERLANGUAGE, ISLOCKED, FAILEDLOGINS,
// PASSWORDCHANGEDON), sessions (SESSION: SESSIONID, USERID, ISACTIVE, IPADDRESS, MODE, CALLERIDENTITY)
// and the password policy (PASSWORDPOLICY: MAXFAILEDLOGINS, PASSWORDEXPIRYDAYS, MINPASSWORDLENGTH) live
// in the one entity store (stubs/AppServer/EntityStore.cs). A user keeps one active session per
// caller identity; a second sign-in is refused with the active session's ID until that one signs out.
// Errors are answered as <ERROR><ERRORCODE/><MESSAGE/></ERROR>; null means success.
#region Using
using System;
using System.Globalization;
using System.Security;
using System.Text;
using System.Xml;
using Welbeza.AppServer;
#endregion

namespace Welbeza.Solutions.Facade.InfrastructureFacade
{
    public class InfrastructureFacadeClass
    {
        #region Fields
        private readonly string m_SessionID;
        private readonly string m_UserID;
        private readonly string m_TenantName;
        private readonly string m_Language;
        #endregion

        public InfrastructureFacadeClass(string SessionID, string UserID, string TenantName, string Language)
        {
            m_SessionID = SessionID;
            m_UserID = UserID;
            m_TenantName = TenantName;
            m_Language = Language;
        }

        #region Helpers
        private EntityStore Store
        {
            get { return EntityStore.ForTenant(m_TenantName); }
        }

        private static string Error(string ErrorCode, string Message)
        {
            return "<ERROR><ERRORCODE>" + SecurityElement.Escape(ErrorCode) + "</ERRORCODE><MESSAGE>" + SecurityElement.Escape(Message) + "</MESSAGE></ERROR>";
        }

        private static string Field(XmlElement Entity, string Name)
        {
            return Entity == null || Entity[Name] == null ? "" : Entity[Name].InnerText.Trim();
        }

        private static void SetField(XmlElement Entity, string Name, string Value)
        {
            if (Entity[Name] == null) Entity.AppendChild(Entity.OwnerDocument.CreateElement(Name));
            Entity[Name].InnerText = Value;
        }

        private XmlElement FindUser(string LoginName)
        {
            foreach (XmlElement xmlUser in Store.GetEntities("USER"))
                if (string.Equals(Field(xmlUser, "LOGINNAME"), LoginName, StringComparison.OrdinalIgnoreCase)) return xmlUser;
            return null;
        }

        private XmlElement ActiveSession(string SessionID)
        {
            XmlElement xmlSession = string.IsNullOrEmpty(SessionID) ? null : Store.GetEntity("SESSION", SessionID);
            return xmlSession != null && Field(xmlSession, "ISACTIVE") == "TRUE" ? xmlSession : null;
        }

        private XmlElement Policy()
        {
            foreach (XmlElement xmlPolicy in Store.GetEntities("PASSWORDPOLICY")) return xmlPolicy;
            return null;
        }

        /// <summary>The user XML the callers read: USER with USERID, LOGINNAME, names and USERLANGUAGE (no password).</summary>
        private static string UserXML(XmlElement User)
        {
            XmlElement xmlCopy = (XmlElement)User.CloneNode(true);
            if (xmlCopy["PASSWORD"] != null) xmlCopy.RemoveChild(xmlCopy["PASSWORD"]);
            return xmlCopy.OuterXml;
        }

        /// <summary>Opens a session of the user for the caller, unless one is active: then SessionID names it.</summary>
        private string OpenSession(XmlElement User, string IPAddress, string Mode, string CallerIdentity, ref ulong SessionID)
        {
            foreach (XmlElement xmlSession in Store.GetEntities("SESSION"))
            {
                if (Field(xmlSession, "ISACTIVE") == "TRUE" && Field(xmlSession, "USERID") == Field(User, "USERID")
                    && Field(xmlSession, "CALLERIDENTITY") == (CallerIdentity ?? ""))
                {
                    SessionID = Convert.ToUInt64(Field(xmlSession, "SESSIONID"));
                    return Error("ACTIVE_SESSION_EXISTS", "User '" + Field(User, "LOGINNAME") + "' already has an active session. Terminate it to sign in.");
                }
            }
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement xmlNew = xmlDoc.CreateElement("SESSION");
            SetField(xmlNew, "SESSIONID", "");
            SetField(xmlNew, "USERID", Field(User, "USERID"));
            SetField(xmlNew, "ISACTIVE", "TRUE");
            SetField(xmlNew, "IPADDRESS", IPAddress ?? "");
            SetField(xmlNew, "MODE", Mode ?? "");
            SetField(xmlNew, "CALLERIDENTITY", CallerIdentity ?? "");
            Store.CreateEntity(xmlNew);
            SessionID = Convert.ToUInt64(Field(xmlNew, "SESSIONID"));
            return null;
        }
        #endregion

        #region Sign in and sessions
        /// <summary>Signs a user in with login name and password; SessionID and UserXML are filled on success.</summary>
        public string Connect(string LoginName, string Password, string IPAddress, string Mode, string CallerIdentity, ref ulong SessionID, ref string UserXMLOut)
        {
            XmlElement xmlUser = FindUser(LoginName ?? "");
            if (xmlUser == null)
                return Error("AUTHENTICATION_FAILED", "Invalid login name or password.");
            if (Field(xmlUser, "ISLOCKED") == "TRUE")
                return Error("AUTHENTICATION_FAILED", "The account of '" + LoginName + "' is locked.");
            if (Field(xmlUser, "PASSWORD") != (Password ?? ""))
            {
                int nFailed = 0;
                int.TryParse(Field(xmlUser, "FAILEDLOGINS"), out nFailed);
                nFailed++;
                SetField(xmlUser, "FAILEDLOGINS", nFailed.ToString());
                int nMax = 0;
                bool bLocks = int.TryParse(Field(Policy(), "MAXFAILEDLOGINS"), out nMax) && nMax > 0 && nFailed >= nMax;
                if (bLocks) SetField(xmlUser, "ISLOCKED", "TRUE");
                Store.UpdateEntity(xmlUser);
                return Error("AUTHENTICATION_FAILED", bLocks ? "The account of '" + LoginName + "' is locked." : "Invalid login name or password.");
            }
            SetField(xmlUser, "FAILEDLOGINS", "0");
            Store.UpdateEntity(xmlUser);
            UserXMLOut = UserXML(xmlUser);
            return OpenSession(xmlUser, IPAddress, Mode, CallerIdentity, ref SessionID);
        }

        /// <summary>Connects the system: opens a system session and answers the tenant token that ImpersonateUser takes.</summary>
        public string SystemConnect(string SystemUserName, string SystemPassword, ref string TenantSetting)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement xmlNew = xmlDoc.CreateElement("SESSION");
            SetField(xmlNew, "SESSIONID", "");
            SetField(xmlNew, "USERID", "0");
            SetField(xmlNew, "ISACTIVE", "TRUE");
            SetField(xmlNew, "CALLERIDENTITY", "SYSTEM");
            Store.CreateEntity(xmlNew);
            TenantSetting = "<TENANTSETTING><TENANTNAME>" + SecurityElement.Escape(Store.TenantName) + "</TENANTNAME><SYSTEMSESSIONID>" + Field(xmlNew, "SESSIONID") + "</SYSTEMSESSIONID></TENANTSETTING>";
            return null;
        }

        /// <summary>Opens a session for the user named (or, with no name, the user of this facade's session, ended or not) under a system connection.</summary>
        public string ImpersonateUser(string UserName, string TenantName, string TenantSetting, string IPAddress, string Mode, string CallerIdentity, ref ulong SessionID, ref string UserXMLOut)
        {
            string str_System = TenantSetting == null ? "" : ALCommon.GetInnerValue(ref TenantSetting, "<SYSTEMSESSIONID>", "</SYSTEMSESSIONID>");
            XmlElement xmlSystem = ActiveSession(str_System);
            if (xmlSystem == null || Field(xmlSystem, "CALLERIDENTITY") != "SYSTEM")
                return Error("AUTHENTICATION_FAILED", "Impersonation needs a system connection.");
            XmlElement xmlUser = null;
            if (!string.IsNullOrEmpty(UserName))
                xmlUser = FindUser(UserName);
            else if (!string.IsNullOrEmpty(m_SessionID) && Store.GetEntity("SESSION", m_SessionID) != null)
                xmlUser = Store.GetEntity("USER", Field(Store.GetEntity("SESSION", m_SessionID), "USERID"));
            else if (!string.IsNullOrEmpty(m_UserID))
                xmlUser = Store.GetEntity("USER", m_UserID);
            if (xmlUser == null)
                return Error("AUTHENTICATION_FAILED", "No user to impersonate.");
            UserXMLOut = UserXML(xmlUser);
            // An active session of the user for the caller is taken over rather than refused.
            OpenSession(xmlUser, IPAddress, Mode, CallerIdentity, ref SessionID);
            return null;
        }

        /// <summary>Whether this facade's session is active.</summary>
        public string IsSessionValid(ref bool IsValid)
        {
            IsValid = ActiveSession(m_SessionID) != null;
            return null;
        }

        /// <summary>Ends this facade's session.</summary>
        public string SignOut()
        {
            XmlElement xmlSession = ActiveSession(m_SessionID);
            if (xmlSession == null)
                return Error("INVALID_SESSION", "Session " + m_SessionID + " is not active.");
            SetField(xmlSession, "ISACTIVE", "FALSE");
            Store.UpdateEntity(xmlSession);
            return null;
        }
        #endregion

        #region Passwords
        /// <summary>Changes the user's password after checking the old one and the policy's minimum length.</summary>
        public string ChangePassword(ulong UserID, string OldPassword, string NewPassword)
        {
            XmlElement xmlUser = Store.GetEntity("USER", UserID.ToString());
            if (xmlUser == null)
                return Error("USER_NOT_FOUND", "User " + UserID + " does not exist.");
            if (Field(xmlUser, "PASSWORD") != (OldPassword ?? ""))
                return Error("INVALID_PASSWORD", "The old password is not correct.");
            int nMin = 0;
            int.TryParse(Field(Policy(), "MINPASSWORDLENGTH"), out nMin);
            if (string.IsNullOrEmpty(NewPassword) || NewPassword.Length < nMin)
                return Error("PASSWORD_POLICY", "The new password must have at least " + nMin + " characters.");
            SetField(xmlUser, "PASSWORD", NewPassword);
            SetField(xmlUser, "PASSWORDCHANGEDON", DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            return Store.UpdateEntity(xmlUser);
        }

        /// <summary>Whether the password of the user of the UserXML handed (with none, of this session's user) is older
        /// than the policy allows; UserXML gets the user.</summary>
        public string IsUserPasswordExpired(ref string UserXMLOut, ref bool IsExpired)
        {
            XmlElement xmlSession = ActiveSession(m_SessionID);
            if (string.IsNullOrEmpty(UserXMLOut) && xmlSession == null)
                return Error("INVALID_SESSION", "Session " + m_SessionID + " is not active.");
            XmlElement xmlUser = Store.GetEntity("USER", string.IsNullOrEmpty(UserXMLOut) ? Field(xmlSession, "USERID")
                : ALCommon.GetInnerValue(ref UserXMLOut, "<USERID>", "</USERID>"));
            if (xmlUser == null)
                return Error("USER_NOT_FOUND", "The user does not exist.");
            UserXMLOut = UserXML(xmlUser);
            int nDays = 0;
            DateTime dtChanged;
            IsExpired = int.TryParse(Field(Policy(), "PASSWORDEXPIRYDAYS"), out nDays) && nDays > 0
                && DateTime.TryParseExact(Field(xmlUser, "PASSWORDCHANGEDON"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtChanged)
                && dtChanged.AddDays(nDays) < DateTime.Today;
            return IsExpired ? Error("PASSWORD_EXPIRED", "The password has expired. Change it to continue.") : null;
        }

        /// <summary>The tenant's password policies.</summary>
        public string GetPasswordPolicies(ref string PasswordPoliciesXML)
        {
            XmlElement xmlPolicy = Policy();
            if (xmlPolicy == null)
                return Error("NO_PASSWORD_POLICY", "The tenant has no password policy.");
            PasswordPoliciesXML = "<PASSWORDPOLICIES>" + xmlPolicy.OuterXml + "</PASSWORDPOLICIES>";
            return null;
        }
        #endregion

        #region Tenant settings
        /// <summary>The inner XML of the tenant setting named (e.g. LANGUAGELIST).</summary>
        public string GetTenantSetting(string SettingName, ref string SettingValue)
        {
            XmlNode xmlSetting = null;
            string str_Error = ALCommon.GetTenantSettingNode(m_TenantName, "CONFIGURATION/" + SettingName, out xmlSetting);
            if (str_Error == null) SettingValue = xmlSetting.InnerXml;
            return str_Error;
        }
        #endregion

        #region Entities and personalization (marketing workbench)
        /// <summary>
        /// Updates the entities of the XML (each top-level element with its key; relation elements may
        /// hold only the related ID). Null or error XML.
        /// </summary>
        public string UpdateEntityInstance(ref string EntityXML)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(EntityXML);
            XmlElement xmlRoot = xmlDoc.DocumentElement;
            bool bln_Collection = xmlRoot.Name.EndsWith("COLLECTION");
            foreach (XmlNode xmlNode in bln_Collection ? xmlRoot.SelectNodes("*") : xmlDoc.SelectNodes("*"))
            {
                string str_Error = Store.ApplyWithIDRelations((XmlElement)xmlNode, false);
                if (str_Error != null) return str_Error;
            }
            EntityXML = xmlDoc.OuterXml;
            return null;
        }

        /// <summary>Creates the entity of the XML (relation elements may hold only the related ID); its new ID is written back.</summary>
        public string CreateEntityInstance(ref string EntityXML)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(EntityXML);
            XmlElement xmlEntity = xmlDoc.DocumentElement;
            if (xmlEntity[xmlEntity.Name + "ID"] == null)
                xmlEntity.PrependChild(xmlDoc.CreateElement(xmlEntity.Name + "ID"));
            string str_Error = Store.ApplyWithIDRelations(xmlEntity, true);
            if (str_Error == null)
                EntityXML = xmlDoc.OuterXml;
            return str_Error;
        }

        /// <summary>The user's saved personalization of the control (USERPERSONALIZATION entity); null XML when none.</summary>
        public string GetUserPersonalizationForControl(string ScreenName, string ControlID, string ColumnName, out string PersonalizationXML)
        {
            XmlElement xmlSaved = FindPersonalization(ScreenName, ControlID, ColumnName);
            PersonalizationXML = xmlSaved == null ? null : Field(xmlSaved, "PERSONALIZATIONXML");
            return null;
        }

        /// <summary>Saves the user's personalization of the control (creates it the first time).</summary>
        public string UpdateUserPersonalizationForControl(string ScreenName, string ControlID, string ColumnName, ref string PersonalizationXML)
        {
            XmlElement xmlSaved = FindPersonalization(ScreenName, ControlID, ColumnName);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml("<USERPERSONALIZATION><USERPERSONALIZATIONID/><USERID/><SCREENNAME/><CONTROLID/><COLUMNNAME/><PERSONALIZATIONXML/></USERPERSONALIZATION>");
            XmlElement xmlEntity = xmlDoc.DocumentElement;
            xmlEntity["USERPERSONALIZATIONID"].InnerText = xmlSaved == null ? "" : Field(xmlSaved, "USERPERSONALIZATIONID");
            xmlEntity["USERID"].InnerText = m_UserID ?? "";
            xmlEntity["SCREENNAME"].InnerText = ScreenName ?? "";
            xmlEntity["CONTROLID"].InnerText = ControlID ?? "";
            xmlEntity["COLUMNNAME"].InnerText = ColumnName ?? "";
            xmlEntity["PERSONALIZATIONXML"].InnerText = PersonalizationXML ?? "";
            if (xmlSaved == null)
            {
                Store.CreateEntity(xmlEntity);
                return null;
            }
            return Store.UpdateEntity(xmlEntity);
        }

        private XmlElement FindPersonalization(string ScreenName, string ControlID, string ColumnName)
        {
            foreach (XmlElement xmlSaved in Store.GetEntities("USERPERSONALIZATION"))
            {
                if (Field(xmlSaved, "USERID") == m_UserID && Field(xmlSaved, "SCREENNAME") == (ScreenName ?? "")
                    && Field(xmlSaved, "CONTROLID") == (ControlID ?? "") && Field(xmlSaved, "COLUMNNAME") == (ColumnName ?? ""))
                    return xmlSaved;
            }
            return null;
        }
        #endregion
    }
}

#region Using
using System;
#endregion

namespace Welbeza
{
    /// <summary>
    /// Base of the engine facades: the caller's session, user, language and tenant, given once at
    /// construction and read by every call of the facade.
    /// </summary>
    public class WelbezaBase
    {
        #region Declarations
        /// <summary>Parameter names of the error XML the engines append (PARAMETERS/PARAM Name='...').</summary>
        public const string MOREINFO = "MOREINFO";
        public const string INPUTXML = "INPUTXML";

        public UInt64 SessionID;
        public UInt64 UserID;
        public string CurrentLanguage;
        public string TenantName;
        #endregion

        #region Constructor
        public WelbezaBase(UInt64 SessionID, UInt64 UserID, string CurrentLanguage, string TenantName)
        {
            this.SessionID = SessionID;
            this.UserID = UserID;
            this.CurrentLanguage = CurrentLanguage;
            this.TenantName = TenantName;
        }
        #endregion
    }
}

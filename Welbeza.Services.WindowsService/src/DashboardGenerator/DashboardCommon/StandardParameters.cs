namespace Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon
{
    /// <summary>
    /// The caller's session, user, tenant and language, shared by a request and every page and
    /// channel generated for it.
    /// </summary>
    public class StandardParameters
    {
        public string SessionID;
        public string UserID;
        public string TenantName;
        public string Language;

        public StandardParameters(string SessionID, string UserID, string TenantName, string Language)
        {
            this.SessionID = SessionID;
            this.UserID = UserID;
            this.TenantName = TenantName;
            this.Language = Language;
        }
    }
}

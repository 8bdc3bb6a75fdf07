#region Using
using System.Text;
#endregion

namespace IDashboardServer
{
    /// <summary>
    /// What DoInvalidateCache drops: the cached definitions of the dashboards, pages or channels
    /// whose IDs are listed (a channel also drops its cached contents).
    /// </summary>
    public enum InvalidateCache
    {
        Dashboard,
        Page,
        Channel
    }

    /// <summary>
    /// The dashboard server published over .NET remoting: each method returns error XML, null
    /// meaning success.
    /// </summary>
    public interface IDashboardServer
    {
        string GenerateDashboard(string DashboardName, string PageToGenerate, out StringBuilder DashboardHTML, out string DashboardID, string SessionID, string UserID, string TenantName, string Language, string AdditionalInfo);

        string GenerateDashboardPage(string DashboardID, string PageID, out StringBuilder PageHTML, out string PageName, string SessionID, string UserID, string TenantName, string Language, string AdditionalInfo);

        string GenerateDashboardChannel(string DashboardID, string PageID, string ChannelID, out StringBuilder ChannelHTML, out string ChannelName, string SessionID, string UserID, string TenantName, string Language, string AdditionalInfo, bool DoExplicitGenerate);

        string DoInvalidateCache(InvalidateCache ToInvalidate, string UniqueIDList, string SessionID, string UserID, string TenantName, string Language);
    }
}

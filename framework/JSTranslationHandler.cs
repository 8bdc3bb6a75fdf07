using System.Web;

namespace Welbeza
{
    /// <summary>
    /// The server side of Localization.GenerateURLForJSTranslation (JSTranslation.axd): answers the
    /// client script's string requests (?Language=..&amp;TenantName=..&amp;Key=..) with the text of the
    /// key in the tenant's ALResource resources (the key itself when none holds it).
    /// </summary>
    public class JSTranslationHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            string str_Key = context.Request.QueryString["Key"];
            string str_Tenant = context.Request.QueryString["TenantName"];
            context.Response.ContentType = "text/plain";
            if (string.IsNullOrEmpty(str_Key) || string.IsNullOrEmpty(str_Tenant) || str_Tenant.IndexOfAny(new char[] { '/', '\\', '.' }) >= 0)
            {
                context.Response.Write(str_Key ?? "");
                return;
            }
            context.Response.Write(Localization.GetStringByPath("ALResource", str_Tenant, context.Request.QueryString["Language"], str_Key));
        }
    }
}

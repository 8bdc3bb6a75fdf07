#region Using
using System;
using System.Configuration;
using System.Text;
using System.Xml;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines;
#endregion

namespace Welbeza.Services.WindowsService.DashboardGenerator.ChannelGenerators
{
    /// <summary>
    /// Base of the channel renderers named in the Welbeza/DashboardChannelGenerators section:
    /// Run lets the renderer write the channel's contents and puts them in the channel frame
    /// (title bar with the remove and personalize icons, body shown or hidden by the display state).
    /// </summary>
    public abstract class ChannelBase
    {
        #region Public Declarations
        public string DashboardID;
        public string PageID;
        public string ChannelID;
        public string ChannelName;
        public string ChannelType;
        /// <summary>Minimized shows only the title bar.</summary>
        public string ChannelDisplayState;
        public string UniqueID;
        /// <summary>The channel definition (its CONFIGURATION is read by the renderer).</summary>
        public XmlNode ChannelDefinitionNode;
        public XmlNode UserPersonalizationNode;
        public XmlNode AdditionalInfoNode;
        public string ChannelUserPersonalizationXML;
        public bool ChannelIsRemovable;
        public bool ChannelCanPersonalize;
        public bool DoExplicitGenerate;
        /// <summary>Whether this renderer's contents may be cached (set per type in the configuration section).</summary>
        public bool DoChannelContentCaching = true;
        public TimeSpan ExpriationInterval;

        /// <summary>The channel HTML after Run.</summary>
        public StringBuilder ChannelHTML;
        /// <summary>Output parameters the renderer hands to the page (empty when none).</summary>
        public StringBuilder ChannelOutputParams = new StringBuilder();
        /// <summary>Error XML of the run, null on success.</summary>
        public string ErrorXML;
        #endregion

        #region Methods
        /// <summary>
        /// Renders the channel: contents from the renderer inside the channel frame. A failing
        /// renderer leaves its error XML and the configured failure message as contents.
        /// </summary>
        public void Run(ChannelContextData Context)
        {
            StringBuilder ContentsHTML = new StringBuilder(2048);
            try
            {
                ErrorXML = GenerateContents(Context, ContentsHTML);
            }
            catch (Exception ex)
            {
                ErrorXML = PrepareError(Context, ex, null, "Run");
            }
            if (ErrorXML != null)
            {
                ContentsHTML = new StringBuilder(ConfigurationManager.AppSettings["Channelgenerationfailed"]);
            }
            ChannelHTML = PrepareChannelHTML(Context, ContentsHTML);
        }

        /// <summary>
        /// Writes the channel's contents; returns error XML, null on success.
        /// </summary>
        protected abstract string GenerateContents(ChannelContextData Context, StringBuilder ContentsHTML);

        /// <summary>
        /// The value of a CONFIGURATION child of the channel definition, or null.
        /// </summary>
        protected string GetConfigurationValue(string Name)
        {
            XmlNode XmlNode_Value = ChannelDefinitionNode == null ? null : ChannelDefinitionNode.SelectSingleNode("CONFIGURATION/" + Name);
            return XmlNode_Value == null ? null : XmlNode_Value.InnerText;
        }

        private StringBuilder PrepareChannelHTML(ChannelContextData Context, StringBuilder ContentsHTML)
        {
            string str_ImagePath = "/" + Context.InputData.Standardparameters.TenantName + "/App_Themes/" + Context.Cachemanger.AppThemeNameConstant + "/Images/";
            StringBuilder sb_ChannelHTML = new StringBuilder(ContentsHTML.Length + 1024);
            sb_ChannelHTML.Append("<div id='Div_Channel_" + UniqueID + "'>");
            sb_ChannelHTML.Append("<table class=\"ChannelBoxBorder\" cellpadding=\"0\" cellspacing=\"0\" style=\"width: 100%\">");
            sb_ChannelHTML.Append("<tr class=\"ChannelSectionBk\">");
            sb_ChannelHTML.Append("<td class=\"ChannelSectionHeader\" style=\"width: 100%\">" + System.Net.WebUtility.HtmlEncode(ChannelName) + "</td>");
            if (ChannelCanPersonalize)
            {
                sb_ChannelHTML.Append("<td><img id=\"Channel_Personalize_" + UniqueID + "\" src=\"" + str_ImagePath + "icon_Personalize_Channel.gif\" onclick=\"Javascript:ShowChannelPersonalizationWindow('" + UniqueID + "');\" style=\"cursor:pointer\" /></td>");
            }
            if (ChannelIsRemovable)
            {
                sb_ChannelHTML.Append("<td><img id=\"Channel_Remove_" + UniqueID + "\" src=\"" + str_ImagePath + "icon_Remove_Channel.gif\" onclick=\"Javascript:RemoveChannel('" + UniqueID + "');\" style=\"cursor:pointer\" /></td>");
            }
            sb_ChannelHTML.Append("</tr>");
            sb_ChannelHTML.Append("<tr>");
            sb_ChannelHTML.Append("<td colspan=\"3\">");
            sb_ChannelHTML.Append("<div id='Div_Channel_Contents_" + UniqueID + "' style=\"display:" + (ChannelDisplayState == "Minimized" ? "none" : "block") + "\">");
            sb_ChannelHTML.Append(ContentsHTML);
            sb_ChannelHTML.Append("</div>");
            sb_ChannelHTML.Append("</td>");
            sb_ChannelHTML.Append("</tr>");
            sb_ChannelHTML.Append("</table>");
            sb_ChannelHTML.Append("</div>");
            return sb_ChannelHTML;
        }

        /// <summary>
        /// Error collection XML of the renderer; an exception is also logged with the tenant.
        /// </summary>
        protected string PrepareError(ChannelContextData Context, Exception ExcepObj, string ErrorXml, string FunctionName)
        {
            string str_ErrorXml = null;
            ALEngineError ErrorObj = new ALEngineError();
            if (ExcepObj != null)
            {
                str_ErrorXml = ALEngineError.PrepareExceptionXML(ExcepObj);
                ExceptionTracing.LogError(Context.InputData.Standardparameters.TenantName, str_ErrorXml);
            }
            ErrorObj.AppendError("DASHBOARDGENERATOR_CHANNELTYPE_FAILED", GetType().ToString(), FunctionName, ExcepObj, ErrorXml);
            str_ErrorXml = ErrorObj.ErrorCollectionXML;
            ExceptionTracing.TraceLog(str_ErrorXml, FunctionName, Context.InputData.Standardparameters.TenantName, DateTime.Now);
            return str_ErrorXml;
        }
        #endregion
    }
}

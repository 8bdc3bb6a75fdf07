#region Using
using System.Text;
#endregion

namespace Welbeza.Services.WindowsService.DashboardGenerator.ChannelGenerators
{
    /// <summary>
    /// Renderer of HTML channels: the HTML held in the channel definition's CONFIGURATION/CONTENT.
    /// </summary>
    public class HTMLChannel : ChannelBase
    {
        protected override string GenerateContents(ChannelContextData Context, StringBuilder ContentsHTML)
        {
            ContentsHTML.Append(GetConfigurationValue("CONTENT"));
            return null;
        }
    }
}

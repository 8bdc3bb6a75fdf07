using System.Collections.Generic;

namespace Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon
{
    /// <summary>
    /// Named outputs of one generator request, with its error XML (null means success).
    /// </summary>
    public class OutPutParameters : Dictionary<string, object>
    {
        public string ErrorXML;

        public OutPutParameters(int Capacity)
            : base(Capacity)
        {
        }
    }
}

using System.Collections.Generic;

namespace Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon
{
    /// <summary>
    /// Named inputs of one generator request, with the standard parameters of the caller.
    /// </summary>
    public class InputParameters : Dictionary<string, object>
    {
        public StandardParameters Standardparameters;

        public InputParameters(int Capacity, string SessionID, string UserID, string TenantName, string Language)
            : base(Capacity)
        {
            Standardparameters = new StandardParameters(SessionID, UserID, TenantName, Language);
        }

        /// <summary>A child request's inputs, sharing the parent's standard parameters.</summary>
        public InputParameters(int Capacity, ref StandardParameters Standardparameters)
            : base(Capacity)
        {
            this.Standardparameters = Standardparameters;
        }
    }
}

#region Using
using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCacheManager;
using Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon;
#endregion

namespace Welbeza.Services.WindowsService.DashboardGenerator.ChannelGenerators
{
    /// <summary>
    /// Context data of one channel renderer run: its inputs, its outputs (e.g. ChannelFiles) and
    /// the shared cache manager.
    /// </summary>
    public class ChannelContextData : GeneratorThreadContextData
    {
        public ChannelContextData(InputParameters Inputdata, int OutputParameterCapacity, ref CacheManager Cachemanger)
            : base(Inputdata, OutputParameterCapacity, ref Cachemanger)
        {
        }
    }
}

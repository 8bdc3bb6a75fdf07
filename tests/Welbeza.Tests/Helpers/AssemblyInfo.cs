using System.IO;
using System.Reflection;
using Xunit;

// The parts share one tenant (install/DemoTenant): its store, its files and the registry. Tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
// Every test starts from the seeds: the store's working copy (shared by all processes) is removed first.
[assembly: Welbeza.Tests.FromSeeds]

namespace Welbeza.Tests
{
    public class FromSeedsAttribute : Xunit.Sdk.BeforeAfterTestAttribute
    {
        public override void Before(MethodInfo methodUnderTest)
        {
            File.Delete(Path.Combine(WebHost.RepoRoot, "install", "DemoTenant", "StoreWorkingCopy.xml"));
        }
    }
}

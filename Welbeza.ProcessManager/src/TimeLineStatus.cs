/*
 * A yes/no flag whose explicit 1 and 0 values keep int casts fixed.
 */
namespace Welbeza.ProcessManager
{
    internal enum TimeLineStatus
    {
        YES =1,
        NO = 0
    }
}

namespace Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon
{
    /// <summary>
    /// Generation stages; a stage's value is the parameter capacity of its requests.
    /// </summary>
    public enum ThreadStatus
    {
        PAGE_GENERATION = 10
    }
}

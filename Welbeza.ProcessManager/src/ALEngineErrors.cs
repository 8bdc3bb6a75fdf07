namespace Welbeza.ProcessManager
{
    /// <summary>Error codes of the engine error XML (ERRORCODE), grouped as the engines name them.</summary>
    public class ALEngineErrors
    {
        public class ErrorCodes
        {
            public const string ACTIVITY_READ_FAILED = "ACTIVITY_READ_FAILED";
            public const string ACTIVITY_MODIFICATION_FAILED = "ACTIVITY_MODIFICATION_FAILED";
        }
    }
}

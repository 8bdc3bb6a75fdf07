#region Using
using System;
using System.Diagnostics;
#endregion

namespace Welbeza.Diagnostic
{
    /// <summary>
    /// Error log and trace of the engines, written through System.Diagnostics.Trace (listeners
    /// come from the program's configuration), each entry tagged with its tenant.
    /// </summary>
    public class ExceptionTracing
    {
        /// <summary>Logs an error XML for a tenant.</summary>
        public static void LogError(string TenantName, string ErrorXml)
        {
            Trace.TraceError("[{0}] {1} {2}", TenantName, DateTime.Now.ToString("s"), ErrorXml);
        }

        /// <summary>Traces a message (usually error XML) of a function for a tenant at a time.</summary>
        public static void TraceLog(string Message, string FunctionName, string TenantName, DateTime LogTime)
        {
            Trace.WriteLine("[" + TenantName + "] " + LogTime.ToString("s") + " " + FunctionName + ": " + Message);
        }
    }
}

#region Using
using System;
using System.IO;
#endregion

namespace Welbeza.IOProxy
{
    /// <summary>The caller of a file-system operation on the shared drive (user, session, tenant, solution).</summary>
    public class Context
    {
        public ulong UserID;
        public ulong SessionID;
        public string TenantName;
        public string SolutionName;
        public string AdditionalInfo;

        public Context(ulong UserID, ulong SessionID, string TenantName, string SolutionName)
        {
            this.UserID = UserID;
            this.SessionID = SessionID;
            this.TenantName = TenantName;
            this.SolutionName = SolutionName;
        }

        /// <summary>A context that also carries what the caller is doing (kept for the log).</summary>
        public Context(ulong UserID, ulong SessionID, string TenantName, string SolutionName, string AdditionalInfo)
            : this(UserID, SessionID, TenantName, SolutionName)
        {
            this.AdditionalInfo = AdditionalInfo;
        }
    }

    /// <summary>Folder operations on the shared drive done on behalf of a Context.</summary>
    public class SASMOMDirectory
    {
        /// <summary>Deletes the folder (with its contents when Recursive); a missing folder is no error.</summary>
        public static void DeleteFolder(string FolderPath, bool Recursive, Context CallerContext)
        {
            if (CallerContext == null)
                throw new ArgumentNullException("CallerContext");
            if (Directory.Exists(FolderPath))
                Directory.Delete(FolderPath, Recursive);
        }
    }
}

// Stand-in for the application server's file-transfer engine (Welbeza.FileTransferInfrastructure and
// Welbeza.FileRetrival, which move files through the ALFileTransferWS / ALMediaFileTransferWS
// services): files are copied on this machine. A relative PATH is taken under install/<tenant>/.
using System;
using System.IO;
using System.Text;
using System.Xml;
using Welbeza.AppServer;

namespace Welbeza
{
    public class FileTransferInfrastructure
    {
        public enum ServiceName
        {
            ALFileTransferWS,
            ALMediaFileTransferWS
        }

        private string m_SessionID, m_UserID, m_TenantName, m_Language;

        public string GetFilePath;
        public string DownloadFileName;
        public ServiceName ToUseServiceName;
        public string ToUseServiceURL;
        public string FileTransferServiceName;

        public FileTransferInfrastructure(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            m_SessionID = SessionID;
            m_UserID = UserID;
            m_TenantName = TenantName;
            m_Language = CurrentLanguage;
            DownloadFileName = "";
        }

        internal static string Resolve(string TenantName, string PathText)
        {
            if (string.IsNullOrEmpty(PathText)) return PathText;
            string str_Path = PathText.Replace('\\', Path.DirectorySeparatorChar);
            return Path.IsPathRooted(str_Path) ? str_Path : Path.Combine(EntityStore.TenantFolder(TenantName), str_Path);
        }

        private static string Text(XmlNode Node, string Name)
        {
            XmlNode obj_Node = Node.SelectSingleNode(Name);
            return obj_Node == null ? "" : obj_Node.InnerText.Trim();
        }

        /// <summary>
        /// Copies each FILECOLLECTION/FILE PATH to its DESTINATIONPATH, or into GetFilePath under
        /// DownloadFileName (when set) or NAME; the destination is written back. Null or error XML.
        /// </summary>
        public string GetFile(ref string FileListXML)
        {
            XmlDocument obj_Doc = new XmlDocument();
            try
            {
                obj_Doc.LoadXml(FileListXML);
                foreach (XmlElement obj_File in obj_Doc.SelectNodes("//FILE"))
                {
                    string str_Source = Resolve(m_TenantName, Text(obj_File, "PATH"));
                    string str_Destination = Text(obj_File, "DESTINATIONPATH");
                    if (str_Destination == "")
                    {
                        string str_Name = !string.IsNullOrEmpty(DownloadFileName) ? DownloadFileName : (Text(obj_File, "NAME") != "" ? Text(obj_File, "NAME") : Path.GetFileName(str_Source));
                        str_Destination = Path.Combine(Resolve(m_TenantName, GetFilePath ?? ""), str_Name);
                    }
                    str_Destination = Resolve(m_TenantName, str_Destination);
                    if (!File.Exists(str_Source))
                    {
                        return EntityStore.ErrorXML("FILE_NOTFOUND", "File " + Text(obj_File, "PATH") + " does not exist.");
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(str_Destination)));
                    File.Copy(str_Source, str_Destination, true);
                    if (obj_File["DESTINATIONPATH"] == null) obj_File.AppendChild(obj_Doc.CreateElement("DESTINATIONPATH"));
                    obj_File["DESTINATIONPATH"].InnerText = str_Destination;
                }
                FileListXML = obj_Doc.OuterXml;
                return null;
            }
            catch (Exception exc)
            {
                return EntityStore.ErrorXML("FILETRANSFER_FAILED", exc.Message);
            }
        }

        /// <summary>Same copy as GetFile (the preview is the file itself).</summary>
        public string GetPreviewFile(ref string FileListXML)
        {
            return GetFile(ref FileListXML);
        }

        /// <summary>Same copy as GetFile, from the caller's PATH to the DESTINATIONPATH on the server side.</summary>
        public string SaveFile(ref string FileListXML)
        {
            return GetFile(ref FileListXML);
        }

        /// <summary>Moves each FILE PATH into MountPoint\UserName\; the new PATH is written back.</summary>
        public string MoveJob(ref string FileListXML, string MountPoint, string UserName)
        {
            XmlDocument obj_Doc = new XmlDocument();
            try
            {
                obj_Doc.LoadXml(FileListXML);
                string str_Target = Path.Combine(Resolve(m_TenantName, MountPoint), UserName ?? "");
                Directory.CreateDirectory(str_Target);
                foreach (XmlElement obj_File in obj_Doc.SelectNodes("//FILE"))
                {
                    string str_Source = Resolve(m_TenantName, Text(obj_File, "PATH"));
                    string str_Destination = Path.Combine(str_Target, Path.GetFileName(str_Source));
                    if (Directory.Exists(str_Source)) Directory.Move(str_Source, str_Destination);
                    else File.Move(str_Source, str_Destination);
                    obj_File["PATH"].InnerText = str_Destination;
                }
                FileListXML = obj_Doc.OuterXml;
                return null;
            }
            catch (Exception exc)
            {
                return EntityStore.ErrorXML("MOVEJOB_FAILED", exc.Message);
            }
        }

        /// <summary>JOBCOLLECTION/JOB (NAME, PATH) of the job folders in MountPoint\UserName\.</summary>
        public string GetPendingJobInfo(string MountPoint, string UserName, ref string PendingJobCollection, bool IsAccessible)
        {
            try
            {
                string str_Folder = Path.Combine(Resolve(m_TenantName, MountPoint), UserName ?? "");
                StringBuilder sb_Jobs = new StringBuilder("<JOBCOLLECTION>");
                if (Directory.Exists(str_Folder))
                {
                    string[] arr_Jobs = Directory.GetDirectories(str_Folder);
                    Array.Sort(arr_Jobs, StringComparer.Ordinal);
                    foreach (string str_Job in arr_Jobs)
                    {
                        sb_Jobs.AppendFormat("<JOB><NAME>{0}</NAME><PATH>{1}</PATH></JOB>", System.Security.SecurityElement.Escape(Path.GetFileName(str_Job)), System.Security.SecurityElement.Escape(str_Job));
                    }
                }
                sb_Jobs.Append("</JOBCOLLECTION>");
                PendingJobCollection = sb_Jobs.ToString();
                return null;
            }
            catch (Exception exc)
            {
                return EntityStore.ErrorXML("PENDINGJOB_FAILED", exc.Message);
            }
        }

        /// <summary>JOB (PATH, FILECOLLECTION/FILE with NAME, SIZE) of the files in the job folder.</summary>
        public string GetOriginalFileDetails(string JobPath, ref string JobDetails, bool IsAccessible)
        {
            try
            {
                string str_Folder = Resolve(m_TenantName, JobPath);
                if (!Directory.Exists(str_Folder))
                {
                    return EntityStore.ErrorXML("JOB_NOTFOUND", "Job " + JobPath + " does not exist.");
                }
                StringBuilder sb_Job = new StringBuilder();
                sb_Job.AppendFormat("<JOB><PATH>{0}</PATH><FILECOLLECTION>", System.Security.SecurityElement.Escape(str_Folder));
                string[] arr_Files = Directory.GetFiles(str_Folder);
                Array.Sort(arr_Files, StringComparer.Ordinal);
                foreach (string str_File in arr_Files)
                {
                    sb_Job.AppendFormat("<FILE><NAME>{0}</NAME><SIZE>{1}</SIZE></FILE>", System.Security.SecurityElement.Escape(Path.GetFileName(str_File)), new FileInfo(str_File).Length);
                }
                sb_Job.Append("</FILECOLLECTION></JOB>");
                JobDetails = sb_Job.ToString();
                return null;
            }
            catch (Exception exc)
            {
                return EntityStore.ErrorXML("JOBDETAILS_FAILED", exc.Message);
            }
        }

        /// <summary>Writes the asset information into ASSETINFO.XML of the job folder.</summary>
        public string SaveJobAssetInfo(string JobPath, string AssetInfo, bool IsAccessible)
        {
            try
            {
                string str_Folder = Resolve(m_TenantName, JobPath);
                if (!Directory.Exists(str_Folder))
                {
                    return EntityStore.ErrorXML("JOB_NOTFOUND", "Job " + JobPath + " does not exist.");
                }
                File.WriteAllText(Path.Combine(str_Folder, "ASSETINFO.XML"), AssetInfo ?? "");
                return null;
            }
            catch (Exception exc)
            {
                return EntityStore.ErrorXML("JOBASSETINFO_FAILED", exc.Message);
            }
        }
    }

    /// <summary>File retrieval: copies the files a FILECOLLECTION names into the session's download folder.</summary>
    public class FileRetrival
    {
        private string m_SessionID, m_UserID, m_TenantName, m_Language;

        public FileRetrival(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            m_SessionID = SessionID;
            m_UserID = UserID;
            m_TenantName = TenantName;
            m_Language = CurrentLanguage;
        }

        /// <summary>Each FILE (PATH) is copied to install/&lt;tenant&gt;/Download/&lt;session&gt;/; DESTINATIONPATH written back.</summary>
        public string GetFile(ref string FileXML)
        {
            FileTransferInfrastructure obj_Transfer = new FileTransferInfrastructure(m_SessionID, m_UserID, m_TenantName, m_Language);
            obj_Transfer.GetFilePath = Path.Combine("Download", m_SessionID ?? "");
            return obj_Transfer.GetFile(ref FileXML);
        }
    }
}

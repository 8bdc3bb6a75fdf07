// Stand-in for the application server's media request router (Welbeza.MediaRequestRouter), which hands
// jobs to the media processors, the update-asset processor and the process manager through their MSMQ
// queues: here each request goes as one message onto the local queue .\private$\<processor name>
// (System.Messaging; under Mono with its RabbitMQ provider), and responses are handed on as their
// REQUEST document.
using System;
using System.Messaging;
using System.Security;
using System.Text;
using System.Xml;
using Welbeza.AppServer;

namespace Welbeza
{
    public class MediaRequestRouter
    {
        #region Variable declaration
        private string m_TenantName, m_UserID, m_SessionID, m_Language, m_SolutionName;
        #endregion

        public MediaRequestRouter(string TenantName, string UserID, string SessionID, string Language, string SolutionName)
        {
            m_TenantName = TenantName;
            m_UserID = UserID;
            m_SessionID = SessionID;
            m_Language = Language;
            m_SolutionName = SolutionName;
        }

        #region Public Methods
        /// <summary>The queue of a processor: .\private$\&lt;processor name&gt;.</summary>
        public static string GetQueuePath(string MediaProcessor)
        {
            return @".\private$\" + MediaProcessor;
        }

        /// <summary>
        /// A processor's response may come as the REQUEST document itself or wrapped in an envelope;
        /// the REQUEST element is handed on (without prolog).
        /// </summary>
        public void TransformResponseXML(ref string ResponseXML)
        {
            XmlDocument obj_Doc = new XmlDocument();
            obj_Doc.LoadXml(ResponseXML);
            XmlNode obj_Request = obj_Doc.DocumentElement.Name == "REQUEST" ? obj_Doc.DocumentElement : obj_Doc.DocumentElement.SelectSingleNode("//REQUEST");
            if (obj_Request != null)
            {
                ResponseXML = obj_Request.OuterXml;
            }
        }

        /// <summary>
        /// Whether a file of this extension needs a media processor: the processor is the NAME of the
        /// tenant's CONFIGURATION/MEDIAPROCESSORS/PROCESSOR whose EXTENSIONS (comma-separated) hold it;
        /// UserSessionID gets this router's session and JobPath the processor's job folder.
        /// </summary>
        public bool IsMediaProcessorRequired(string FileExtension, ref string MediaProcessor, ref string UserSessionID, ref string JobPath)
        {
            System.Xml.XmlNode obj_Processors;
            ALCommon.GetTenantSettingNode(m_TenantName, "CONFIGURATION/MEDIAPROCESSORS", out obj_Processors);
            if (obj_Processors == null || string.IsNullOrEmpty(FileExtension))
            {
                return false;
            }
            string str_Extension = FileExtension.Trim().TrimStart('.').ToUpper();
            foreach (XmlNode obj_Processor in obj_Processors.SelectNodes("PROCESSOR"))
            {
                foreach (string str_Item in obj_Processor.SelectSingleNode("EXTENSIONS").InnerText.ToUpper().Split(','))
                {
                    if (str_Item.Trim().TrimStart('.') == str_Extension)
                    {
                        MediaProcessor = obj_Processor.SelectSingleNode("NAME").InnerText;
                        UserSessionID = m_SessionID;
                        GetJobPath(MediaProcessor, ref JobPath);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>The job folder of a processor: &lt;Installed Path&gt;Temp\Jobs\&lt;processor&gt;\ (created when missing).</summary>
        public void GetJobPath(string MediaProcessor, ref string JobPath)
        {
            JobPath = ALCommon.GetTempPath() + @"Jobs\" + MediaProcessor + @"\";
            System.IO.Directory.CreateDirectory(JobPath);
        }

        /// <summary>
        /// The processor's share under its two names: SaveData as the processor sees it, SourceData as the callers
        /// reach it. One folder, SourceData of its job folder; SaveData is a symbolic link to it (made when missing).
        /// </summary>
        public void GetNetworkPath(string MediaProcessor, ref string SaveDataPath, ref string SourceDataPath)
        {
            string str_JobPath = null;
            GetJobPath(MediaProcessor, ref str_JobPath);
            SaveDataPath = str_JobPath + "SaveData";
            SourceDataPath = str_JobPath + "SourceData";
            System.IO.Directory.CreateDirectory(SourceDataPath);
            if (!System.IO.Directory.Exists(SaveDataPath))
            {
                symlink("SourceData", SaveDataPath.Replace('\\', '/'));
            }
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int symlink(string Target, string LinkPath);

        public string SendRequestToMediaProcessor(string RequestXML, string MediaProcessor, string RequestID, string ExtraInformation)
        {
            return SendRequestToMediaProcessor(RequestXML, MediaProcessor, RequestID, ExtraInformation, MessagePriority.Normal);
        }

        /// <summary>
        /// Sends REQUEST (REQUESTHEADER, INPUTXML = RequestXML, EXTRAINFORMATION = ExtraInformation) to the
        /// processor's queue, labelled with the request id. Returns null on success, else the error XML.
        /// </summary>
        public string SendRequestToMediaProcessor(string RequestXML, string MediaProcessor, string RequestID, string ExtraInformation, MessagePriority Priority)
        {
            StringBuilder stbRequest = new StringBuilder(500);
            stbRequest.Append("<REQUEST><REQUESTHEADER>");
            stbRequest.AppendFormat("<REQUESTID>{0}</REQUESTID><TENANTNAME>{1}</TENANTNAME><USERID>{2}</USERID><SESSIONID>{3}</SESSIONID><LANGUAGE>{4}</LANGUAGE><SOLUTIONNAME>{5}</SOLUTIONNAME>",
                SecurityElement.Escape(RequestID ?? ""), SecurityElement.Escape(m_TenantName ?? ""), SecurityElement.Escape(m_UserID ?? ""),
                SecurityElement.Escape(m_SessionID ?? ""), SecurityElement.Escape(m_Language ?? ""), SecurityElement.Escape(m_SolutionName ?? ""));
            stbRequest.Append("</REQUESTHEADER>");
            stbRequest.AppendFormat("<INPUTXML>{0}</INPUTXML><EXTRAINFORMATION>{1}</EXTRAINFORMATION></REQUEST>", RequestXML, ExtraInformation);

            try
            {
                using (MessageQueue obj_Queue = new MessageQueue(GetQueuePath(MediaProcessor)))
                {
                    Message obj_Message = new Message(stbRequest.ToString(), new XmlMessageFormatter(new Type[] { typeof(string) }));
                    obj_Message.Label = RequestID ?? "";
                    obj_Message.Priority = Priority;
                    obj_Queue.Send(obj_Message);
                }
            }
            catch (Exception ex)
            {
                return EntityStore.ErrorXML("SENDREQUEST_FAILED", MediaProcessor + ": " + ex.Message);
            }
            return null;
        }
        #endregion
    }
}

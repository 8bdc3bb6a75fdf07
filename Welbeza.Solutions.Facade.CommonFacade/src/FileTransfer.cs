/*
 * Exposes file-transfer and cataloger mount-point operations to callers as strings. The file and
 * job methods each build a new FileTransferInfrastructure from the session values held by
 * BaseFacade, copy over whichever of this object's settings that operation uses, and return its
 * result. Any exception becomes an <ERROR><MESSAGE> string instead of being thrown. The
 * mount-point methods use registry values to decide whether to create the folder on this machine
 * or to call a cataloger's ALMTOMWS service; GetCatalogerMTOMWS or GetSecondaryCatalogerMTOMWS
 * builds that service's address from further registry values. Settings such as GetFilePath,
 * DownloadFileName and the service choice must be set before the call that reads them.
 */
#region
using System;
using System.Collections.Specialized;
using System.Text;
using Welbeza;
using Welbeza.ALInfrastructure;
using Welbeza.Images;
using Welbeza.WebServices.ALMTOMWS;
using Welbeza.XMLUtilAccess;
using Util=Welbeza.Utils;
#endregion
namespace Welbeza.Solutions.Facade.CommonFacade
{
	/// <summary>
	/// A new infrastructure object is created on every call, so only the fields below carry
	/// settings from one call to the next.
	/// </summary>
	public class FileTransfer:  BaseFacade
	{
	/// <summary>
	/// Source path copied onto the infrastructure object by GetFile and GetPreviewFile only.
	/// </summary>
	private string m_GetFilePath;
	/// <summary>
	/// Starts as an empty string in the constructor; like the path, it is read only by GetFile and
	/// GetPreviewFile.
	/// </summary>
	private string m_DownloadFileName;
	/// <summary>
	/// Kept in step with ToUseServiceName only through the UseMediaServer setter.
	/// </summary>
	private bool m_UseMediaServer = false;

	/// <summary>
	/// Holds the four constructor arguments in the order SessionID, UserID, TenantName,
	/// CurrentLanguage.
	/// </summary>
	private object[] m_Parameter;
	private Welbeza.FileTransferInfrastructure.ServiceName m_ToUseServiceName;
	private string m_ToUseServiceURL;

	/// <summary>
	/// Setting true selects ALMediaFileTransferWS and setting false selects ALFileTransferWS. A
	/// later direct assignment to ToUseServiceName overrides this without changing the flag, so the
	/// getter can then disagree with the service actually used.
	/// </summary>
	public bool UseMediaServer {
			get { return m_UseMediaServer; }
			set {
							m_UseMediaServer = value;
							if(m_UseMediaServer){
							ToUseServiceName = Welbeza.FileTransferInfrastructure.ServiceName.ALMediaFileTransferWS;
							}
							else
							{
								ToUseServiceName = Welbeza.FileTransferInfrastructure.ServiceName.ALFileTransferWS;
							}
						}
		}
		/// <summary>
		/// Passed on by GetFile and SaveFile only; GetPreviewFile and the job methods leave the
		/// infrastructure object's own service choice in place.
		/// </summary>
		public Welbeza.FileTransferInfrastructure.ServiceName ToUseServiceName {	
			get {return m_ToUseServiceName;		}	
			set { 	m_ToUseServiceName = value;		}
		}

		/// <summary>
		/// Nothing in this class assigns it, so it stays null unless the caller sets it; GetFile
		/// and SaveFile pass it on unchanged.
		/// </summary>
		public string ToUseServiceURL { 
			get { return m_ToUseServiceURL; }
			set { m_ToUseServiceURL = value; }
		}

		

		//File properies
		public string GetFilePath{ 
			get { return m_GetFilePath; }
			set { m_GetFilePath = value; }
		}

		public string DownloadFileName{ 
			get { return m_DownloadFileName; }
			set { m_DownloadFileName = value; }
		}
		#region constructors
		/// <summary>
		/// Hands the session values to BaseFacade, whose SessionID, UserID, TenantName and
		/// CurrentLanguage properties every method later reads. It also sets the default service to
		/// ALFileTransferWS, matching UseMediaServer starting as false.
		/// </summary>
		public FileTransfer(string SessionID, string UserID, string TenantName, string CurrentLanguage):base(SessionID,UserID,TenantName,CurrentLanguage)
		{
			m_Parameter = new object[4];
			m_Parameter[0] = SessionID;
			m_Parameter[1] = UserID;
			m_Parameter[2] = TenantName;
			m_Parameter[3] = CurrentLanguage;
			m_DownloadFileName = "";
			m_ToUseServiceName = Welbeza.FileTransferInfrastructure.ServiceName.ALFileTransferWS;
		}
		#endregion

		#region "File Methods"
		/// <summary>
		/// Copies the path, service name, service URL and download name onto a new infrastructure
		/// object and returns its GetFile result. FileListXML is passed by reference, so whatever
		/// the infrastructure writes back reaches the caller.
		/// </summary>
		public string GetFile(ref string FileListXML)
		{
			

			string gFileStreamData = null;
			StringBuilder sbError = null;

			Welbeza.FileTransferInfrastructure gFileTransfer = null;
			try{

				gFileTransfer = new FileTransferInfrastructure(SessionID,UserID,TenantName,CurrentLanguage);
				gFileTransfer.GetFilePath = m_GetFilePath;
				gFileTransfer.ToUseServiceName = this.ToUseServiceName;
				gFileTransfer.ToUseServiceURL = this.ToUseServiceURL;
				gFileTransfer.DownloadFileName = m_DownloadFileName;
				gFileStreamData = gFileTransfer.GetFile(ref FileListXML);
			
			}
			catch(Exception e){
					// Failure is reported only in the return value as
					// <ERROR><MESSAGE>text</MESSAGE></ERROR>, so callers must check for the ERROR
					// element rather than catch an exception.
					sbError = new StringBuilder();
					sbError.AppendFormat("<ERROR><MESSAGE>{0}</MESSAGE></ERROR>",e.Message );
					return sbError.ToString();
			}
			return gFileStreamData;

		}

		/// <summary>
		/// Same flow as GetFile, but only the path and download name are copied, so the service
		/// name and URL chosen on this object do not apply to previews.
		/// </summary>
		public string GetPreviewFile(ref string FileListXML)
		{
			string gFileStreamData = null;
			StringBuilder sbError = null;
			Welbeza.FileTransferInfrastructure  gFileTransfer = null;

			try{
				gFileTransfer = new FileTransferInfrastructure(SessionID,UserID,TenantName,CurrentLanguage);
                gFileTransfer.GetFilePath = m_GetFilePath;
				gFileTransfer.DownloadFileName = m_DownloadFileName;
				gFileStreamData = gFileTransfer.GetPreviewFile(ref FileListXML);
			}
			catch(Exception e){
					sbError = new StringBuilder();
					sbError.AppendFormat("<ERROR><MESSAGE>{0}</MESSAGE></ERROR>",e.Message );
					return sbError.ToString();
			}
			return gFileStreamData;	
		}
		
		/// <summary>
		/// Forwards the job move without copying any settings from this object; FileListXML,
		/// MountPoint and UserName go straight to the infrastructure call.
		/// </summary>
		public string MoveJob(ref string FileListXML,string MountPoint,string UserName)
		{
			string gFileStreamData = null;
			StringBuilder sbError = null;
			Welbeza.FileTransferInfrastructure  gFileTransfer = null;

			try{
				gFileTransfer = new FileTransferInfrastructure(SessionID,UserID,TenantName,CurrentLanguage);
				gFileStreamData = gFileTransfer.MoveJob(ref FileListXML,MountPoint,UserName);

			}
			catch(Exception e){
				sbError = new StringBuilder();
				sbError.AppendFormat("<ERROR><MESSAGE>{0}</MESSAGE></ERROR>",e.Message );
				return sbError.ToString();
			}
			return gFileStreamData;	
		}

		/// <summary>
		/// PendingJobCollection is a ref argument filled by the infrastructure call, while the
		/// return value carries its status text or the error XML.
		/// </summary>
		public string GetPendingJobInfo(string MountPoint,string UserName,ref string PendingJobCollection,bool IsAccessible)
		{
			string gFileStreamData = null;
			StringBuilder sbError = null;
			Welbeza.FileTransferInfrastructure  gFileTransfer = null;

			try{
				gFileTransfer = new FileTransferInfrastructure(SessionID,UserID,TenantName,CurrentLanguage);
				gFileStreamData = gFileTransfer.GetPendingJobInfo(MountPoint,UserName,ref PendingJobCollection,IsAccessible);
			}
			catch(Exception e){
				sbError = new StringBuilder();
				sbError.AppendFormat("<ERROR><MESSAGE>{0}</MESSAGE></ERROR>",e.Message );
				return sbError.ToString();
			}
			return gFileStreamData;	
		}

		/// <summary>
		/// JobDetails comes back through the ref argument; errors take the same
		/// &lt;ERROR&gt;&lt;MESSAGE&gt; form as in the other file methods.
		/// </summary>
		public string GetOriginalFileDetails(string JobPath,ref string JobDetails,bool IsAccessible)
		{
			string gFileStreamData = null;
			StringBuilder sbError = null;
			Welbeza.FileTransferInfrastructure  gFileTransfer = null;

			try{
				gFileTransfer = new FileTransferInfrastructure(SessionID,UserID,TenantName,CurrentLanguage);
				gFileStreamData = gFileTransfer.GetOriginalFileDetails(JobPath,ref JobDetails,IsAccessible);
			}
			catch(Exception e){
				sbError = new StringBuilder();
				sbError.AppendFormat("<ERROR><MESSAGE>{0}</MESSAGE></ERROR>",e.Message );
				return sbError.ToString();
			}
			return gFileStreamData;	
		}

		/// <summary>
		/// Passes the path, asset text and accessibility flag through unchanged and returns the
		/// infrastructure result or the error XML.
		/// </summary>
		public string SaveJobAssetInfo(string JobPath,string AssetInfo,bool IsAccessible)
		{
			string gFileStreamData = null;
			StringBuilder sbError = null;
			Welbeza.FileTransferInfrastructure  gFileTransfer = null;

			try{
				gFileTransfer = new FileTransferInfrastructure(SessionID,UserID,TenantName,CurrentLanguage);
				gFileStreamData = gFileTransfer.SaveJobAssetInfo(JobPath,AssetInfo,IsAccessible);
			}
			catch(Exception e){
				sbError = new StringBuilder();
				sbError.AppendFormat("<ERROR><MESSAGE>{0}</MESSAGE></ERROR>",e.Message );
				return sbError.ToString();
			}
			return gFileStreamData;	
		}
		/// <summary>
		/// Copies only the service name and URL, not GetFilePath or DownloadFileName, before
		/// handing the save of the files listed in FileListXML to the infrastructure.
		/// </summary>
		public string SaveFile(ref string FileListXML)
		{
			string gFileStreamData = null;
			StringBuilder sbError = null;

			Welbeza.FileTransferInfrastructure gFileTransfer = null;

			try{

				gFileTransfer = new FileTransferInfrastructure(SessionID,UserID,TenantName,CurrentLanguage);
				gFileTransfer.ToUseServiceName = this.ToUseServiceName;
				gFileTransfer.ToUseServiceURL = this.ToUseServiceURL;
				gFileStreamData = gFileTransfer.SaveFile(ref FileListXML);
			}
			catch(Exception e){
				sbError = new StringBuilder();
				sbError.AppendFormat("<ERROR><MESSAGE>{0}</MESSAGE></ERROR>",e.Message );
				return sbError.ToString();
			}
			return gFileStreamData;
		}

		#endregion


		/// <summary>
		/// When the CatalogerInstalled registry value trims to "1", the mount point is a local
		/// folder. If the folder is missing it is created and null is returned; if it already
		/// exists, a localized status message with the path inserted is returned as error XML. For
		/// any other value the request goes to the cataloger's ALMTOMWS service and its answer is
		/// returned. Exceptions come back as PrepareErrorXML text.
		/// </summary>
		public string CreateCatalogerMountPoint(string MountPoint)
		{
			string strError = null;
			Welbeza.WebServices.ALInfrastructureWS.ALServiceHeader aLServiceHeader = null;
			ALMTOMService mtomws = new ALMTOMService();
			Welbeza.WebServices.ALInfrastructureWS.InfrastructureService Infrasturcture = new Welbeza.WebServices.ALInfrastructureWS.InfrastructureService();
			string sInfUrl = null;
			string sCatalogerMTOMWS = null;
			string catalogerInstalled = null;

			try
			{
				catalogerInstalled = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "CatalogerInstalled");
				if(!string.IsNullOrEmpty(catalogerInstalled)  && (catalogerInstalled.Trim().Equals("1")))
				{
					//Creating local folder for the cataloger if not present
                                System.Collections.Specialized.StringDictionary sd = new System.Collections.Specialized.StringDictionary();
                                if (!System.IO.Directory.Exists(MountPoint))
                                {
                                    System.IO.Directory.CreateDirectory(MountPoint);
                                }
                                else
                                {
                                    sd.Add("MountPoint", MountPoint);
                                    strError = Localization.GetString("ALResource", TenantName, "Settings_MountPointDirectory_Status",sd);
                                    strError = ALSolutionCommon.PrepareErrorXML(strError);
                                }
				}
				else
				{
                    aLServiceHeader = new Welbeza.WebServices.ALInfrastructureWS.ALServiceHeader();
					// Convert.ToUInt64 throws for non-numeric or negative text; the catch below
					// turns that into error XML.
					aLServiceHeader.SessionID = Convert.ToUInt64(SessionID);
					aLServiceHeader.UserID = Convert.ToUInt64(UserID);
					aLServiceHeader.Language = CurrentLanguage;
					aLServiceHeader.TenantName = TenantName;
					Infrasturcture.ALServiceHeaderValue = aLServiceHeader;
                    // Nothing further is attempted unless an ALInfrastructureWS address is
                    // configured; with none, strError stays null and null is returned.
                    sInfUrl = GetWebServiceURL("ALInfrastructureWS");

                    if (!string.IsNullOrEmpty(sInfUrl))
                    {
                        Infrasturcture.Url = sInfUrl;
                        // GetCatalogerMTOMWS leaves sCatalogerMTOMWS null unless
                        // CatalogerInstalled is "0" and both cataloger registry values are
                        // present. Its error text is returned only when the remote call below is
                        // skipped; a call that is made replaces it with the service's reply.
                        strError = GetCatalogerMTOMWS(ref sCatalogerMTOMWS);
                        // An empty MountPoint also skips the remote call.
                        if (!string.IsNullOrEmpty(sCatalogerMTOMWS) && !string.IsNullOrEmpty(MountPoint))
                        {
                            mtomws.Url = sCatalogerMTOMWS;
                            strError = mtomws.CreateCatalogerMountPoint(MountPoint);
                        }
                    }              
				}
			}
			catch(Exception inner)
			{
				return ALSolutionCommon.PrepareErrorXML(inner.Message); 
			}

			return strError;
		}

        #region CreateSecondaryCatalogerMountPoint
        /// <summary>
        /// Mirrors CreateCatalogerMountPoint for a secondary cataloger. An IsPrimaryCataloger value
        /// of exactly "0" (no trimming) means the folder is handled on this machine, and only when
        /// SecondaryCatalogerMachineIP is set. Any other value sends the request to the secondary
        /// cataloger's service, returning null at once if no machine IP is configured. The IP value
        /// is only tested for presence; the service address comes from the SECONDARYCATALOGER
        /// registry key.
        /// </summary>
        public string CreateSecondaryCatalogerMountPoint(string MountPoint)
        {
            string strError = null;
            Welbeza.WebServices.ALInfrastructureWS.ALServiceHeader aLServiceHeader = null;
            ALMTOMService mtomws = new ALMTOMService();
            Welbeza.WebServices.ALInfrastructureWS.InfrastructureService Infrasturcture = new Welbeza.WebServices.ALInfrastructureWS.InfrastructureService();
            string sInfUrl = null;
            string sCatalogerMTOMWS = null;
            string sSecondaryCatMachineIP = null;
            string catType = null;
            try
            {
                catType = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "IsPrimaryCataloger");
                sSecondaryCatMachineIP = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "SecondaryCatalogerMachineIP");
                if(catType=="0")
                 {
                     if (!string.IsNullOrEmpty(sSecondaryCatMachineIP))
                     {
                         //Creating local folder for the cataloger if not present
                         System.Collections.Specialized.StringDictionary sd = new System.Collections.Specialized.StringDictionary();
                         if (!System.IO.Directory.Exists(MountPoint))
                         {
                             System.IO.Directory.CreateDirectory(MountPoint);
                         }
                         else
                         {
                             // Backslashes are doubled only in the text placed into the message;
                             // the directory check above used the unchanged path. For example,
                             // C:\Jobs appears as C:\\Jobs in the message.
                             MountPoint = MountPoint.Replace("\\","\\\\");
                             sd.Add("MountPoint", MountPoint);
                             strError = Localization.GetString("ALResource", TenantName, "Settings_SecondaryMountPointDirectory_Status", sd);
                             strError = ALSolutionCommon.PrepareErrorXML(strError);
                         }
                     }
                 }
                 else
                 {
                     if (string.IsNullOrEmpty(sSecondaryCatMachineIP))
                         return null;
                     aLServiceHeader = new Welbeza.WebServices.ALInfrastructureWS.ALServiceHeader();
                     aLServiceHeader.SessionID = Convert.ToUInt64(SessionID);
                     aLServiceHeader.UserID = Convert.ToUInt64(UserID);
                     aLServiceHeader.Language = CurrentLanguage;
                     aLServiceHeader.TenantName = TenantName;
                     Infrasturcture.ALServiceHeaderValue = aLServiceHeader;
                     sInfUrl = GetWebServiceURL("ALInfrastructureWS");

                     if (!string.IsNullOrEmpty(sInfUrl))
                     {
                         Infrasturcture.Url = sInfUrl;
                         strError = GetSecondaryCatalogerMTOMWS(ref sCatalogerMTOMWS);
                         if (!string.IsNullOrEmpty(sCatalogerMTOMWS) && !string.IsNullOrEmpty(MountPoint))
                         {
                             mtomws.Url = sCatalogerMTOMWS;
                             strError = mtomws.CreateCatalogerMountPoint(MountPoint);
                         }
                     }
                 }
            }
            catch (Exception inner)
            {
                return ALSolutionCommon.PrepareErrorXML(inner.Message);
            }
            return strError;
        }
        #endregion
		#region "GetCatalogerMTOMWS"
		/// <summary>
		/// Fills CatalogerMTOMWS only when CatalogerInstalled trims to "0" and both the protocol
		/// and the server address under the CATALOGER key are non-empty. Otherwise the ref argument
		/// keeps the value it came in with. Returns null on success and error XML if reading or
		/// building fails.
		/// </summary>
		public string GetCatalogerMTOMWS(ref string CatalogerMTOMWS)
		{
			
			string strReturnMessage= null;
			string mtomwsprotocol = null;
			string mtomWSServerAddress = null;
			// The "1" starting value is replaced by the registry read below before it is ever
			// tested.
			string catalogerInstalled = "1";
			StringBuilder sbError = null;
			StringBuilder SBTransferReq = new StringBuilder();

			try
			{
				catalogerInstalled = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "CatalogerInstalled");
				if(catalogerInstalled.Trim().Equals("0"))
				{
					mtomwsprotocol = ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA\CATALOGER","Communication Protocol");
				   	mtomWSServerAddress = ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA\CATALOGER","Server Address");
				}
				if(!string.IsNullOrEmpty(mtomwsprotocol) && !string.IsNullOrEmpty(mtomWSServerAddress))
				{
					SBTransferReq.AppendFormat("{0}{1}/alservices/ALMTOMWS.asmx",mtomwsprotocol,mtomWSServerAddress);
					CatalogerMTOMWS = ALCommon.GetURLWithPortNumber(SBTransferReq.ToString());
				}		
			}
			catch(Exception exp)
			{
				sbError = new StringBuilder();
				sbError.AppendFormat("<ERROR><MESSAGE>{0}</MESSAGE></ERROR>",exp.Message );
				return sbError.ToString();
			}
			return strReturnMessage;	
		}


        #endregion
        #region "GetSecondaryCatalogerMTOMWS"
        /// <summary>
        /// Same as GetCatalogerMTOMWS, but reads the SECONDARYCATALOGER key and does not check
        /// CatalogerInstalled.
        /// </summary>
        public string GetSecondaryCatalogerMTOMWS(ref string CatalogerMTOMWS)
        {

            string strReturnMessage = null;
            string mtomwsprotocol = null;
            string mtomWSServerAddress = null;
            StringBuilder sbError = null;
            StringBuilder SBTransferReq = new StringBuilder();
            

            try
            {

                mtomwsprotocol = ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA\SECONDARYCATALOGER", "Communication Protocol");
                mtomWSServerAddress = ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA\SECONDARYCATALOGER", "Server Address");
                if (!string.IsNullOrEmpty(mtomwsprotocol) && !string.IsNullOrEmpty(mtomWSServerAddress))
                {
                    SBTransferReq.AppendFormat("{0}{1}/alservices/ALMTOMWS.asmx", mtomwsprotocol, mtomWSServerAddress);
                    CatalogerMTOMWS = ALCommon.GetURLWithPortNumber(SBTransferReq.ToString());
                }
            }
            catch (Exception exp)
            {
                sbError = new StringBuilder();
                sbError.AppendFormat("<ERROR><MESSAGE>{0}</MESSAGE></ERROR>", exp.Message);
                return sbError.ToString();
            }
            return strReturnMessage;
        }


        #endregion
    }


}

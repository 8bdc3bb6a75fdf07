/*
 * Accepts files posted to an HTTP handler, saves each one under a directory picked from request
 * parameters, and writes the saved name back in the response. ProcessRequest builds one UploadData
 * per posted file, settling its target path, name and the overwrite flag, and passes it to
 * DoActions, which creates the directory if needed and writes the file. The overwrite flag is an
 * instance field that ProcessRequest sets and DoActions reads. Because IsReusable returns false,
 * each request gets a fresh handler instance.
 */
using System;
using System.Web;
using System.IO;
using System.Web.SessionState;
using Welbeza;
using Welbeza.Solutions;

namespace Welbeza.CustomControls
{
	/// <summary>
	/// Holds the settings for one posted file, filled in by ProcessRequest and read by DoActions.
	/// </summary>
	internal class UploadData
	{
		private HttpPostedFile uploadFile;
		private string sessionID;
		private string uploadPath;
		private string fieldName;
		private string outputFileName;
		private string tempPath;
		private string encodedName;

		public HttpPostedFile File
		{
			get { return uploadFile; }
			set { uploadFile = value; }
		}
		public string SessionID
		{
			get { return sessionID; }
			set { sessionID = value; }
		}
		public string UploadPath
		{
			get { return uploadPath; }
			set { uploadPath = value; }
		}

		public string FieldName
		{
			get { return fieldName; }
			set { fieldName = value; }
		}

		public string OutputFileName
		{
			get { return outputFileName; }
			set { outputFileName = value; }
		}

		public string EncodedName
		{
			get { return encodedName; }
			set { encodedName = value; }
		}

		public string TempPath
		{
			get { return tempPath; }
			set { tempPath = value; }
		}
	}


	public class UploadHandler : IHttpHandler, IRequiresSessionState
	{
		/// <summary>
		/// Reset to false at the start of each request and set to true once any file's
		/// OverWriteFile parameter equals "TRUE", ignoring case; it is not reset between files in
		/// the loop.
		/// </summary>
		private bool boverwritefile = false;
		private string FileUploadType;

		public UploadHandler()
		{
		}

		public bool IsReusable
		{
			get { return false; }
		}

		public void ProcessRequest(HttpContext context)
		{
			string strTenantName = null;
			string strOverWriteFile = null;
			string strTargetFilePath = null;
			string strUploadFileName = null;
			ALSolutionCommon objALSolutionCommon = null;
			ALParam objALParam = null;

			boverwritefile = false;

			objALSolutionCommon = new ALSolutionCommon();
			objALParam = new ALParam();

			objALSolutionCommon.httpContext = HttpContext.Current;
			objALSolutionCommon.InitALParam(ref objALParam);

			if (context.Request.Files.Count > 0)
			{
				strTenantName = objALParam.TenantName;
				// Defaults to SINGLE when absent and only decides the response format below.
				FileUploadType = objALSolutionCommon.GetParamValue("FileUploadType");
				if (string.IsNullOrEmpty(FileUploadType))
				{
					FileUploadType = "SINGLE";
				}

				for (int iIndex = 0; iIndex < context.Request.Files.Count; ++iIndex)
				{
					UploadData objUPData = new UploadData();
					objUPData.File = context.Request.Files[iIndex];
					objUPData.SessionID = objALParam.SessionID; 

					// The target path is taken from TargetFilePath, else UploadPath, else a path
					// built from the tenant name and session ID.
					strTargetFilePath = objALSolutionCommon.GetParamValue("TargetFilePath");
					strUploadFileName = objALSolutionCommon.GetParamValue("UploadFileName");	
					if (string.IsNullOrEmpty(strTargetFilePath))
					{
						strTargetFilePath = objALSolutionCommon.GetParamValue("UploadPath");
						if (string.IsNullOrEmpty(strTargetFilePath))
						{									
							strTargetFilePath = ALSolutionCommon.GetUploadFilePath(strTenantName, objUPData.SessionID);				
						}
					}

					strTargetFilePath = strTargetFilePath.Replace("$AL$", "\\");
					strTargetFilePath = strTargetFilePath.Replace("$COLON$", ":");

					objUPData.UploadPath = strTargetFilePath;
					objUPData.FieldName = objALSolutionCommon.GetParamValue("FieldName");
					objUPData.OutputFileName = objALSolutionCommon.GetParamValue("OutputFileName");

					strOverWriteFile = objALSolutionCommon.GetParamValue("OverWriteFile");
					if (!string.IsNullOrEmpty(strOverWriteFile) && string.Compare(strOverWriteFile, "TRUE", true)==0)
					{
						boverwritefile = true;
					}

					// Without an UploadFileName parameter, the client's file name is passed
					// through ReplaceSpecialChars.
					if (string.IsNullOrEmpty(strUploadFileName))
					{
						objUPData.EncodedName = ALCommon.ReplaceSpecialChars(objUPData.File.FileName);
					}
					else
					{
						objUPData.EncodedName = strUploadFileName;
					}
					objUPData.TempPath = ALSolutionCommon.GetTempPath(objUPData.SessionID);

					DoActions(objUPData);

					// The name written here is the one DoActions settled on, which may carry a
					// timestamp suffix. With several files, the entries are written one after
					// another with nothing between them.
					if (FileUploadType.ToUpper() == "SINGLE")
					  HttpContext.Current.Response.Write(HttpUtility.HtmlEncode(objUPData.EncodedName));
					else
					HttpContext.Current.Response.Write(HttpUtility.HtmlEncode(objUPData.EncodedName) + "$AL$" + HttpUtility.HtmlEncode(objUPData.File.FileName));
				}
			}
		}

		private void DoActions(object param)
		{
			UploadData objUPData = (UploadData)param;
			// A zero-length file is not saved and no directory is created, but its name is still
			// written to the response.
			if (objUPData.File.ContentLength > 0)
			{
				if (!Directory.Exists(objUPData.UploadPath))
				{
					Directory.CreateDirectory(objUPData.UploadPath);
				}

				if (File.Exists(Path.Combine(objUPData.UploadPath, objUPData.EncodedName)))
				{
					int iExtensionIndex = objUPData.EncodedName.LastIndexOf(".");
					string strExt = "";
					if (iExtensionIndex > -1)
					{
						strExt = objUPData.EncodedName.Substring(iExtensionIndex + 1);
					}

					if (!boverwritefile)
					{
						// The suffix goes after the whole name, so "report.pdf" saved at
						// 9:05:07.042 becomes "report.pdf_95742.pdf".
						objUPData.EncodedName = objUPData.EncodedName + string.Format(
						"_{0}{1}{2}{3}.{4}", DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond, strExt);
					}
				}
				// When overwrite is on, an existing file with this name is replaced.
				objUPData.File.SaveAs(Path.Combine(objUPData.UploadPath, objUPData.EncodedName));
			}
		}
	}
}

/*
 * Sends image rendering requests to the ALDAMWS service and returns its reply. The constructor
 * prepares a proxy with the session header and configured timeout but no URL. Each
 * Dynamic_Rendering call looks up the URL and, when one is found, replaces that proxy with a fresh
 * one carrying the header, URL and timeout. Otherwise the existing proxy is used with its default
 * URL. Failures come back as error XML instead of exceptions.
 */
using System;
using Welbeza.WebServices.ALComponent;

namespace Welbeza.Solutions.Facade.CommonFacade
{
	public class DynamicRendering:BaseFacade
	{
		
		private  Welbeza.WebServices.ALDAMWS.ALServiceHeader RequestHeader;
		private Welbeza.WebServices.ALDAMWS.ALDAMWS objDAMWS;
		
		#region  "Constructors"
		public DynamicRendering(string SessionID, string UserID, string TenantName, string CurrentLanguage):base (SessionID, UserID, TenantName, CurrentLanguage)
		{

			RequestHeader = new Welbeza.WebServices.ALDAMWS.ALServiceHeader ();
			RequestHeader.SessionID = System.Convert.ToUInt64(SessionID);
			RequestHeader.UserID =System.Convert.ToUInt64 (UserID );
			RequestHeader.TenantName = TenantName;
			RequestHeader.Language =CurrentLanguage ;
			objDAMWS = new Welbeza.WebServices.ALDAMWS.ALDAMWS ();
			objDAMWS.ALServiceHeaderValue =RequestHeader ;
			objDAMWS.Timeout =GetWebServiceTimeout();

		}
		#endregion

		#region "Methods  RenderImage"
		public string  Dynamic_Rendering(string FilePath,int TargetHeight,int TargetWidth,int TargetDPI,string TargetFormat,bool UseLongest,string ActionListXML,out string RenderedFilePath)
		{			
			string WebServiceUrl=""; 
			string ReturnValue =null;
			RenderedFilePath = null;

			try
			{
				WebServiceUrl = GetWebServiceURL ("ALDAMWS");
					
				if(WebServiceUrl !=null && WebServiceUrl.Length > 0)
				{
					objDAMWS = new Welbeza.WebServices.ALDAMWS.ALDAMWS();
					objDAMWS.ALServiceHeaderValue =RequestHeader ;
					objDAMWS.Url =WebServiceUrl ;
					objDAMWS.Timeout =GetWebServiceTimeout();
				}
				// The service fills RenderedFilePath through the reference, and it stays null if
				// the call throws.
				ReturnValue = objDAMWS.DynmaicRendering(FilePath,TargetHeight,TargetWidth,TargetDPI,TargetFormat,UseLongest,ActionListXML,ref RenderedFilePath);
				return ReturnValue;
			}
			catch(Exception Ex)
			{
				return Welbeza.Solutions.ALSolutionCommon.PrepareErrorXML(Ex.Message);
			}
		}
		#endregion
	}
}

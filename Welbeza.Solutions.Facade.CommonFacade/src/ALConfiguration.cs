/*
 * Forwards configuration create, update, delete and read requests to the ALUtilityWS utility
 * service. The constructor gets the service URL through the base class. It then builds one proxy
 * whose header carries the session, user, tenant and language that the base constructor stored
 * first. With no URL it throws, so each constructed instance holds a ready proxy. Every method
 * hands its arguments to that proxy, returns the service's string unchanged and rethrows any
 * failure.
 */
using System;

namespace Welbeza.Solutions.Facade.CommonFacade
{
	public class ALConfiguration : BaseFacade
	{
		#region Class Members Declaration

		#region "Data Members"

		string WebServiceUrl;
		Welbeza.WebServices.ALUtilityWS.Utility objALUtilityWS;

		#endregion "Data Members"
		#endregion  "Class Members Declaration" 
		
		#region "Constructor"

		public ALConfiguration(string SessionID, string UserID, string TenantName, string CurrentLanguage):base(SessionID, UserID, TenantName, CurrentLanguage)
		{
			WebServiceUrl = GetWebServiceURL("ALUtilityWS");

			if(String.IsNullOrEmpty(WebServiceUrl) == false)
			{
				objALUtilityWS = new Welbeza.WebServices.ALUtilityWS.Utility();
				objALUtilityWS.ALServiceHeaderValue		= GetRequestHeader();
				objALUtilityWS.Url						= WebServiceUrl;
			}
			else
			{
				throw new Exception("WebService Url Not Found in web configuration xml");
			}
		}

		#endregion "Constructor"
		
		#region "Class Methods"


		/// <summary>
		/// The XML is passed by reference, so whatever the service writes back into it replaces the
		/// caller's string.
		/// </summary>
		public string CreateConfiguration(ref string ConfigurationCollectionXml)
		{
			string ReturnValue = null;

			try
			{
				ReturnValue = objALUtilityWS.CreateConfiguration(ref ConfigurationCollectionXml);
				return ReturnValue;
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		public string UpdateConfiguration(ref string ConfigurationCollectionXml)
		{
			string ReturnValue = null;

			try
			{
				ReturnValue=objALUtilityWS.UpdateConfiguration(ref ConfigurationCollectionXml);
				return ReturnValue;
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		public string DeleteConfiguration(ref string ConfigurationCollectionXml)
		{
			string ReturnValue = null;

			try
			{
				ReturnValue =objALUtilityWS.DeleteConfiguration(ref ConfigurationCollectionXml);
				return ReturnValue;
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Name and Category go to the service by reference but are local copies here, so changes
		/// the service makes to them do not reach the caller; only Value and the returned XML do.
		/// </summary>
		public string ReadConfiguration(string Name, string Category, bool DoReturnXml, out string Value)
		{
			string Xml = null;
			Value = null;

			try
			{
				Xml = objALUtilityWS.ReadConfiguration(ref Name, ref Category, DoReturnXml, ref Value);
				return Xml;
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// The return carries error XML, while ValueXml receives the values read for the names
		/// listed in NameCollectionXml.
		/// </summary>
		public string ReadConfigurations(string NameCollectionXml, out string ValueXml)
		{
			string ErrorXml = null;
			ValueXml = null;

			try
			{
				ErrorXml = objALUtilityWS.ReadConfigurations(ref NameCollectionXml, ref ValueXml);
				return ErrorXml;
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		#endregion "Class Methods"


		#region "Helper Methods"

		protected Welbeza.WebServices.ALUtilityWS.ALServiceHeader GetRequestHeader()
		{
			Welbeza.WebServices.ALUtilityWS.ALServiceHeader ReqHead = new Welbeza.WebServices.ALUtilityWS.ALServiceHeader();

			// A null ID converts to 0, and a non-numeric one throws FormatException, which escapes
			// from the constructor.
			ReqHead.SessionID							= Convert.ToUInt64(SessionID);
			ReqHead.UserID								= Convert.ToUInt64(UserID);
			ReqHead.Language							= CurrentLanguage;
			ReqHead.TenantName							= TenantName;
			
			return ReqHead;
		}

		#endregion "Helper Methods"
	}
}

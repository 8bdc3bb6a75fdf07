/*
 * Fetches a file by creating a FileRetrival from this facade's session values and returning its
 * GetFile result.
 */
using System;

using Welbeza;

namespace Welbeza.Solutions.Facade.CommonFacade
{
	#region File Facade
	public class FileFacade : BaseFacade
	{
		#region class level constructor

		public FileFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage):base(SessionID, UserID, TenantName, CurrentLanguage)
		{
		}

		#endregion
		
		public string GetFile(ref string FileXML)
		{
			string xmlFile = null;
			FileRetrival objFileRetrival=null;

			try
			{
				objFileRetrival = new FileRetrival(SessionID,UserID,TenantName,CurrentLanguage);
				// FileXML is passed by reference straight through, so changes made by
				// FileRetrival.GetFile reach the caller.
				xmlFile = objFileRetrival.GetFile(ref FileXML);
				return xmlFile; 
			}
			catch(Exception ex)
			{
				throw ex;
			}

		}
	}
	#endregion
}

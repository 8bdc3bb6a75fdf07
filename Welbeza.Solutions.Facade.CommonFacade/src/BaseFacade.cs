/*
 * Holds the per-request identity that each facade sends to its services: session, user, tenant and
 * language, plus optional solution and theme names. It also shares helpers built on that identity.
 * Subclasses pick a constructor to fill these fields, and the properties can change them later,
 * except ThemeName, which only the six-argument constructor sets. One Welbeza.ALCommon instance is
 * created on first use by MultiSelectSeparator or either conversion method and then reused. The
 * helpers pass the current TenantName to the shared utilities, so the tenant must be set before
 * they are called.
 */
using System;
using Welbeza.WebServices.ALComponent;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    public abstract class BaseFacade
	{
		#region Class Members Declaration

		private string m_SessionID;
		private string m_UserID;
		private string m_TenantName;
		private string m_CurrentLanguage;
		private string m_Solutionname;
        private string m_ThemeName;
		private Welbeza.ALCommon m_ALCommon;
		#endregion

		#region Constructors

		public BaseFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
		{
			this.m_SessionID = SessionID;
			this.m_UserID = UserID;
			this.m_TenantName = TenantName;
			this.m_CurrentLanguage = CurrentLanguage;
		}


		/// <summary>
		/// Leaves every field null; the properties must be assigned before tenant-dependent helpers
		/// are used, and ThemeName stays null.
		/// </summary>
		public BaseFacade()
		{
		}


		public BaseFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName)
		{
			this.m_SessionID = SessionID;
			this.m_UserID = UserID;
			this.m_TenantName = TenantName;
			this.m_CurrentLanguage = CurrentLanguage;
			this.m_Solutionname = SolutionName;
		}

        public BaseFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName,string ThemeName)
		{
			this.m_SessionID = SessionID;
			this.m_UserID = UserID;
			this.m_TenantName = TenantName;
			this.m_CurrentLanguage = CurrentLanguage;
            this.m_Solutionname = SolutionName;
            this.m_ThemeName = ThemeName;
			
		}

		#endregion


		#region Class Properties

		public string SessionID
		{
			get
			{
				return this.m_SessionID;
			}
			set
			{
				this.m_SessionID = value;
			}
		}

		public string UserID
		{
			get
			{
				return this.m_UserID;
			}
			set
			{
				this.m_UserID = value;
			}
		}

		public string TenantName
		{
			get
			{
				return this.m_TenantName;
			}
			set
			{
				this.m_TenantName = value;
			}
		}

		public string CurrentLanguage
		{
			get
			{
				return this.m_CurrentLanguage;
			}
			set
			{
				this.m_CurrentLanguage = value;
			}
		}
		public string SolutionName
		{
			get
			{
				return this.m_Solutionname;
			}
			set
			{
				this.m_Solutionname = value;
			}
		}
		/// <summary>
		/// Computed anew on each read from the current TenantName rather than cached.
		/// </summary>
		public string MultiSelectSeparator
		{
			get
			{
				if (m_ALCommon == null)
				{
					m_ALCommon=new Welbeza.ALCommon();
				}
				return m_ALCommon.MultiSelectSeparator(this.TenantName);
			}
		}

        public string ThemeName
        {
            get
            {
                return this.m_ThemeName;
            }
        }
		#endregion

		#region Class Methods
		/// <summary>
		/// The SolutionName argument shadows the property, so the stored solution name is not used
		/// here.
		/// </summary>
		public string GetConfigurationXMLPath(string SolutionName, string WidgetName,string ConfigurationFile)
		{
			string ConfigXMLFilePath;
			
			try
			{
				ConfigXMLFilePath = Welbeza.Solutions.ALSolutionCommon.GetConfigurationXMLPath(TenantName , SolutionName,WidgetName,ConfigurationFile);
				return ConfigXMLFilePath;
			}
			catch(Exception Ex)
			{
				throw Ex;
			}
			
		}

		public string GetWebServiceURL(string ServiceName)
		{
			return Welbeza.ALCommon.GetWebServiceURL (ServiceName );
		}

		/// <summary>
		/// This function retrieves the webservice timeout key from appconfig file
		/// </summary>
		/// <returns></returns>
		public int GetWebServiceTimeout()
		{
			// TryParse fails when the WebServiceTimeout key is missing or not an integer, giving
			// the fallback 3,600,000; DynamicRendering assigns this as the proxy Timeout in
			// milliseconds, one hour. A parsed value such as 0 or a negative number is returned as
			// it is.
			int nTimeout=0;
			try
			{
				if (int.TryParse(System.Configuration.ConfigurationManager.AppSettings["WebServiceTimeout"],out nTimeout ))
				{
					return nTimeout;
				}
				else
				{
                    return 3600000;
				}
					
			}
			catch(Exception Ex)
			{
				throw Ex;
			}
		}

		/// <summary>
		/// Failures are reported through the return value instead of an exception: a thrown
		/// exception's message becomes the result, and the outputs keep whatever was assigned, null
		/// by default.
		/// </summary>
		public string ConvertSeparatorToDelimiterSeparator(string InputString,string Separator, out string OutPutString, out string[] OutPutStringArray, bool PrepareOutputArray)
		{
			string ErrorXml =null;
			OutPutString = null;
			OutPutStringArray = null;
			
			try
			{
				if (m_ALCommon == null)
				{
					m_ALCommon=new Welbeza.ALCommon();
				}
				ErrorXml = m_ALCommon.ConvertSeparatorToDelimiterSeparator(InputString,Separator,out OutPutString,out OutPutStringArray, PrepareOutputArray,this.TenantName);	

			}
			catch(Exception Ex)
			{
				ErrorXml = Ex.Message;
			}
			return ErrorXml;
		}

		/// <summary>
		/// Mirrors ConvertSeparatorToDelimiterSeparator in the opposite direction, with the same
		/// lazy ALCommon creation and error handling.
		/// </summary>
		public string ConvertDelimiterSeparatorToSeparator(string InputString,string Separator, out string OutPutString, out string[] OutPutStringArray, bool PrepareOutputArray)
		{
			string ErrorXml=null;
			OutPutString =null;
			OutPutStringArray = null;
			try
			{			
				if (m_ALCommon == null)
				{
					m_ALCommon=new Welbeza.ALCommon();
				}
				ErrorXml = m_ALCommon.ConvertDelimiterSeparatorToSeparator(InputString,Separator,out OutPutString,out OutPutStringArray,PrepareOutputArray,this.TenantName);	
					
			
			}
			catch(Exception Ex)
			{
				ErrorXml = Ex.Message;
				
			}
			return ErrorXml;
		}
		public string AppendStandardParamforURL()
		{
		
			System.Text.StringBuilder ASBURL=new System.Text.StringBuilder (100);
			
			// Produces a query fragment with no leading ? or &, for example
			// TenantName=T1&UserID=5&SessionID=9&Language=en&SolutionName=S; a null property
			// yields an empty value such as SolutionName=.
			ASBURL.AppendFormat ("TenantName={0}&UserID={1}&SessionID={2}&Language={3}&SolutionName={4}",TenantName ,UserID  ,SessionID ,CurrentLanguage,SolutionName );
			return ASBURL.ToString();

		}
		#endregion

	}
}

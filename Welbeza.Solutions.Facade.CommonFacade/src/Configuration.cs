/*
 * Manages named hierarchies through the ALUtilityWS utility service and turns one hierarchy into
 * item XML for a given control type. The constructor builds the request header from the base
 * session values, and the proxy keeps its default URL when none is configured. Create, update and
 * delete forward to the proxy and rethrow failures. GetNamedHierarchyByName refreshes the URL on
 * every call and answers with error XML when there is none.
 * Get_ControlSpecific_NamedHierarchyValueXml fetches a hierarchy through that method, walks its
 * values with XPath and concatenates one fragment per value in the shape ControlType selects.
 */
using System;
using System.Xml.XPath;
using System.Text;
namespace Welbeza.Solutions.Facade.CommonFacade
{
	public class Configuration:BaseFacade
	{


		private string WebServiceUrl = "";
		private Welbeza.WebServices.ALUtilityWS.ALServiceHeader RequestHeader;
		private  Welbeza.WebServices.ALUtilityWS.Utility UtilObj;
		public Configuration(string SessionID, string UserID, string TenantName, string CurrentLanguage):base (SessionID, UserID, TenantName, CurrentLanguage)
		{
			RequestHeader = new Welbeza.WebServices.ALUtilityWS.ALServiceHeader ();
			// A non-numeric SessionID or UserID throws FormatException here, so construction
			// fails.
			RequestHeader.SessionID = System.Convert.ToUInt64(SessionID);
			RequestHeader.UserID =System.Convert.ToUInt64 (UserID );
			RequestHeader.TenantName = TenantName;
			RequestHeader.Language =CurrentLanguage ;
			
			// The configured URL is set here when present; GetNamedHierarchyByName also reads it
			// again on each call.
			UtilObj = new Welbeza.WebServices.ALUtilityWS.Utility ();
			UtilObj.ALServiceHeaderValue =RequestHeader ;
			WebServiceUrl = GetWebServiceURL("ALUtilityWS");
			if (WebServiceUrl != null && WebServiceUrl.Length >0)
			{
				UtilObj.Url =WebServiceUrl ;
			}
		}

		public string CreateNamedHierarchy(ref string NamedHierarchyXML)
		{
			string ReturnValue = null;
			
			try
			{
				ReturnValue = UtilObj.CreateNamedHierarchy(ref NamedHierarchyXML);	
				return ReturnValue;
			}
			catch(Exception Ex)
			{
				throw Ex;
			}
		}

		/// <summary>
		/// ModifyInstances is handed to the service unchanged; its effect is decided there.
		/// </summary>
		public string UpdateNamedHierarchy(ref string NamedHierarchyXML, bool ModifyInstances)
		{
			string ReturnValue=null;
			try
			{
				ReturnValue = UtilObj.UpdateNamedHierarchy(ref NamedHierarchyXML, ModifyInstances);
				return ReturnValue;
			}
			catch(Exception Ex )
			{
				throw Ex;
			}
		}

		public string DeleteNamedHierarchy(ulong NamedHierarchyID)
		{
			string ReturnValue=null;
			try
			{
				ReturnValue = UtilObj.DeleteNamedHierarchy(NamedHierarchyID);
				return ReturnValue;
			}
			catch(Exception Ex )
			{
				throw Ex;
			}
		}

		public string GetNamedHierarchyByName(string NamedHierarchyName, ref string NamedHierarchyXml)
		{
			string ReturnValue = null;

			try
			{
				WebServiceUrl = GetWebServiceURL("ALUtilityWS");

				if (WebServiceUrl != null && WebServiceUrl.Length >0)
				{
					UtilObj.Url =WebServiceUrl ;
					ReturnValue = UtilObj.GetNamedHierarchyByName(NamedHierarchyName, ref NamedHierarchyXml);
					return ReturnValue;

				}
				else
				{
					// A missing URL is reported as error XML rather than thrown, so a non-empty
					// return means failure; Get_ControlSpecific_NamedHierarchyValueXml relies on
					// this.
					return Welbeza.Solutions.ALSolutionCommon.PrepareErrorXML ("UtilityWebService dose not exists." );
				}
			}
			catch(Exception Ex)
			{
				throw Ex;
			}
		}
		/// <summary>
		/// returns helper xml for Named Hierarchy value
		/// </summary>
		/// <param name="NamedHierarchyName"></param>
		/// <param name="ControlType"></param>
		/// <returns></returns>
		public string Get_ControlSpecific_NamedHierarchyValueXml(string NamedHierarchyName,string ControlType)
		{
			StringBuilder SBuild = null;
			XPathDocument XPATHDoc = null;
			XPathNavigator XPATHNavigator = null;
			XPathNodeIterator xPathIterator = null;
			string Xml = null;
			string ErrorXml = null;	
			string DisplayTextId = null;
			string ReturnValue="";
			try
			{
				 SBuild =new StringBuilder ();	
				 ErrorXml =GetNamedHierarchyByName (NamedHierarchyName ,ref Xml );	
				
				// Only a null or empty error result leads to parsing; error XML skips it, and the
				// method returns an empty string.
				if (String.IsNullOrEmpty(ErrorXml))
				{
					System.Xml.XmlReaderSettings ReaderSettings = new System.Xml.XmlReaderSettings();
					// DTD declarations are skipped, and with no resolver no external resources are
					// fetched while the service's XML is read.
					ReaderSettings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
					ReaderSettings.XmlResolver = null;
					XPATHDoc =new XPathDocument (System.Xml.XmlReader.Create(new System.IO.StringReader(Xml), ReaderSettings));
					XPATHNavigator = XPATHDoc.CreateNavigator ();
					xPathIterator =XPATHNavigator.Select ("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE");

					while (xPathIterator.MoveNext ())
					{
						// Reset for each value so that a value without DISPLAYTEXTID does not
						// inherit the previous one.
						DisplayTextId ="";	
						if (xPathIterator.Current .SelectSingleNode ("DISPLAYTEXTID") != null)
						{
							DisplayTextId =xPathIterator.Current .SelectSingleNode ("DISPLAYTEXTID").Value;
						}
						// Matching ignores case, and an unlisted type appends nothing. A null
						// ControlType throws once any value exists.
						switch(ControlType.ToUpper ())
						{
							case "FORM":
									

								if (!String.IsNullOrEmpty (DisplayTextId))
								{
									// Example: DISPLAYTEXTID 12, NAME Red and NAMEDHIERARCHYID 3
									// give <Item
									// DisplayTextID="12"><DisplayValue>Red</DisplayValue><Value>3</Value></Item>.
									// Each value needs NAME and NAMEDHIERARCHYID nodes, since a
									// missing one makes .Value throw.
									SBuild.AppendFormat ("<Item DisplayTextID=\"{0}\"><DisplayValue>{1}</DisplayValue><Value>{2}</Value></Item>",ALSpecialCharHandling.TrimAndReplaceSpecialChars (DisplayTextId),ALSpecialCharHandling.TrimAndReplaceSpecialChars(xPathIterator.Current .SelectSingleNode ("NAME").Value),ALSpecialCharHandling.TrimAndReplaceSpecialChars(xPathIterator.Current .SelectSingleNode ("NAMEDHIERARCHYID").Value));
								}
								else
								{
									SBuild.Append("<Item><DisplayValue>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(xPathIterator.Current.SelectSingleNode("NAME").Value) + "</DisplayValue><Value>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(xPathIterator.Current.SelectSingleNode("NAMEDHIERARCHYID").Value) + "</Value></Item>");
								}
								break;
							case "LIST":
								// The same value gives <Item Text="Red" Value="3"/>, with no
								// display text ID.
								SBuild.Append("<Item Text=\"" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(xPathIterator.Current.SelectSingleNode("NAME").Value) + "\" Value=\"" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(xPathIterator.Current.SelectSingleNode("NAMEDHIERARCHYID").Value) + "\"/>");
								break;
							case "PREDEFINEDSEARCH":
								// NAME fills both Value and DisplayValue, and the hierarchy ID is
								// not used, giving <FilterValue
								// DisplayTextID="12"><Value>Red</Value><DisplayValue>Red</DisplayValue></FilterValue>;
								// without DISPLAYTEXTID the attribute is empty.
								SBuild.AppendFormat ("<FilterValue DisplayTextID=\"{1}\"><Value>{0}</Value><DisplayValue>{0}</DisplayValue></FilterValue>",ALSpecialCharHandling.TrimAndReplaceSpecialChars(xPathIterator.Current.SelectSingleNode("NAME").Value),ALSpecialCharHandling.TrimAndReplaceSpecialChars(DisplayTextId));
								break;
						}
					}
				}
				
				// The fragments are joined as sibling elements with no enclosing root element.
				ReturnValue = SBuild.ToString ();
			}
			catch(Exception e)
			{
				throw e;
			}

			return ReturnValue;
		}
	}
}

/*
 * Builds XML search requests and runs them through SearchConfiguration to find the groups or users
 * whose IDs are in a supplied list. The result XML comes back through an out parameter, and the
 * call's string result is returned as is. Both lookups have the same shape: one IN filter,
 * AUTHORIZATIONREQUIRED set to FALSE, and a SESSIONINFO element filled from the facade's current
 * language, tenant, user and session. ModifyContributor is a resource-to-contributor record whose
 * equality and hash code depend only on DummyResourceName, so hash-based collections treat records
 * with the same dummy name as one. ContributorFilter holds reference values, and each of its
 * comparison methods tests one field of a ModifyContributor against them.
 */
using System;
using System.IO.Compression;
using System.Collections.Generic;
using System.Text;
using System.Xml.XPath;
using System.Security.Cryptography;

using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.InfrastructureFacade;
using Welbeza.Solutions.Facade.UGMFacade;
using Welbeza.Solutions.Facade.PMFacade;
using Welbeza.Solutions.Facade.ResourceManagementFacade;
using Welbeza.Solutions.Facade.NotificationFacade;
using Welbeza.Solutions.Facade.TMSFacade;
using System.Web;
namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
	public partial class MktgWorkBenchFacadeClass : BaseFacade
	{
		#region "GetGroups"
		/// <summary>
		/// THIS METHOD USED TO GET THE GROUPS FOR THE GIVEN List OF GROUPID
		/// </summary>

		private string GetGroups(string GroupIDList, out string GroupXML)
		{
			#region "Local Variable Declaration"
			SearchConfiguration ObjSearhConfig = null;
			StringBuilder strSearchBuilder = new StringBuilder(100);
			#endregion
			#region "Function Body"
			// The out parameter must be assigned before it can be passed by ref below; the search
			// then fills it with the group data.
			GroupXML = string.Empty;
			// A new instance is created on every call from the facade's current session values.
			ObjSearhConfig = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
			// Placeholders {0} to {3} fill the SESSIONINFO attributes in the order Language,
			// TenantName, UserID, SessionID. GroupIDList is joined into the template before
			// formatting, so it lands unchanged inside EXPRESSIONVALUE as the right-hand side of
			// the IN filter on GROUPID. Only GROUPID is selected, and the match is
			// case-insensitive.
			strSearchBuilder.AppendFormat(@"<SEARCH>
                                        <TARGETOBJECT>GROUP</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'></SESSIONINFO>
                                            <TARGETENTITY>                                                
                                                <SELECTLIST>
                                                   <EXPRESSION>
					                                    <FIELDNAME>GROUPID</FIELDNAME>
					                                    <ALIAS>GROUPID</ALIAS>
				                                   </EXPRESSION>
                                                </SELECTLIST>
                                                <FILTERLIST>
                                                    <FILTER>
				                                        <FILTERID>1</FILTERID>
				                                        <EXPRESSION>GROUPID</EXPRESSION>
				                                        <OPERATOR>IN</OPERATOR>
				                                        <EXPRESSIONVALUE>" + GroupIDList + @"</EXPRESSIONVALUE>
				                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                        </FILTER>
                                                </FILTERLIST>
                                            </TARGETENTITY>
                                         </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID);
			// GroupXML receives the hierarchical result, and the string from GetHierarchialData is
			// passed straight back to the caller.
			return ObjSearhConfig.GetHierarchialData(strSearchBuilder.ToString(), ref GroupXML);
			#endregion
		}
		#endregion "GetGroups"

		#region "GetUsers"
		/// <summary>
		/// THIS METHOD USED TO GET THE USERS FOR THE GIVEN List OF USERID
		/// </summary>

		private string GetUsers(string UserIDList, out string UserXML)
		{
			#region "Local Variable Declaration"
			SearchConfiguration ObjSearhConfig = null;
			StringBuilder strSearchBuilder = new StringBuilder(100);
			#endregion
			#region "Function Body"
			// Must be assigned before the by-ref pass below, as with GroupXML in GetGroups.
			UserXML = string.Empty;
			ObjSearhConfig = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
			// Same request as GetGroups except that the target object is USER and the IN filter
			// and select list use USERID. UserIDList is joined in unchanged, while the four
			// session values go through the placeholders.
			strSearchBuilder.AppendFormat(@"<SEARCH>
                                        <TARGETOBJECT>USER</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'></SESSIONINFO>
                                            <TARGETENTITY>                                                
                                                <SELECTLIST>
                                                   <EXPRESSION>
					                                    <FIELDNAME>USERID</FIELDNAME>
					                                    <ALIAS>USERID</ALIAS>
				                                   </EXPRESSION>
                                                </SELECTLIST>
                                                <FILTERLIST>
                                                    <FILTER>
				                                        <FILTERID>1</FILTERID>
				                                        <EXPRESSION>USERID</EXPRESSION>
				                                        <OPERATOR>IN</OPERATOR>
				                                        <EXPRESSIONVALUE>" + UserIDList + @"</EXPRESSIONVALUE>
				                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                        </FILTER>
                                                </FILTERLIST>
                                            </TARGETENTITY>
                                         </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID);
			// UserXML receives the result, and the returned string is passed back as is.
			return ObjSearhConfig.GetHierarchialData(strSearchBuilder.ToString(), ref UserXML);
			#endregion
		}
		#endregion "GetUsers"
		#region Constants
		/// <summary>
		/// Static and not readonly, so one value is shared by every instance of the partial class,
		/// and any assignment changes it for all of them.
		/// </summary>
		private static string ZipPassword = "<ZIP_PASSWORD>";
		#endregion
	}
	/// <summary>
	/// Equality looks only at DummyResourceName. Two records with different ResourceID,
	/// ActualResourceName or ContributorID still count as duplicates in a HashSet, Dictionary key
	/// or Distinct call if their dummy names match.
	/// </summary>
	public class ModifyContributor : IEquatable<ModifyContributor>
	{
		#region"properties"
		private string _ResourceID;
		public string ResourceID
		{
			get { return _ResourceID; }
			set { _ResourceID = value; }
		}
		private string _DummyResourceName;
		public string DummyResourceName
		{
			get { return _DummyResourceName; }
			set { _DummyResourceName = value; }
		}

		private string _ActualResourceName;
		public string ActualResourceName
		{
			get { return _ActualResourceName; }
			set { _ActualResourceName = value; }
		}

		private string _ContributorID;
		public string ContributorID
		{
			get { return _ContributorID; }
			set { _ContributorID = value; }
		}
		#endregion
		#region" constructor"
		/// <summary>
		/// ActualResourceName and ContributorID stay null with this constructor.
		/// </summary>
		public ModifyContributor(string ResourceID, string DummyResourceName)
		{
			_ResourceID = ResourceID;
			_DummyResourceName = DummyResourceName;
		}

		/// <summary>
		/// The UserID argument is stored as ContributorID.
		/// </summary>
		public ModifyContributor(string ResourceID, string DummyResourceName, string ActualResourceName, string UserID)
		{
			_ResourceID = ResourceID;
			_DummyResourceName = DummyResourceName;
			_ActualResourceName = ActualResourceName;
			_ContributorID = UserID;
		}
		#endregion
		#region "Method"
		/// <summary>
		/// Hashes the same field that Equals compares, which keeps the two consistent; a null dummy
		/// name hashes to 0.
		/// </summary>
		public override int GetHashCode()
		{
			return _DummyResourceName == null ? 0 : _DummyResourceName.GetHashCode();
		}

		/// <summary>
		/// Any object that is not a ModifyContributor, including null, compares unequal.
		/// </summary>
		public override bool Equals(object obj)
		{

			if (obj is ModifyContributor)
				return Equals((ModifyContributor)obj);
			else
				return false;
		}

		/// <summary>
		/// Uses string ==, an ordinal, case-sensitive comparison, so ("R1","Temp A") equals
		/// ("R2","Temp A") but not ("R1","temp a"). Two null dummy names also compare equal.
		/// </summary>
		public bool Equals(ModifyContributor McObj)
		{
			if (_DummyResourceName == McObj._DummyResourceName)
				return true;
			else
				return false;
		}
		#endregion
	}

	/// <summary>
	/// Each Compare method has the Predicate&lt;ModifyContributor&gt; signature, so it can be
	/// passed directly as a method group to List&lt;ModifyContributor&gt;.Find, FindAll or Exists.
	/// </summary>
	class ContributorFilter
	{
		private string _ResourceID;
		public string ResourceID
		{
			get { return _ResourceID; }
			set { _ResourceID = value; }
		}
		private string _DummyResourceName;
		public string DummyResourceName
		{
			get { return _DummyResourceName; }
			set { _DummyResourceName = value; }
		}
		private string _ActualResourceName;
		public string ActualResourceName
		{
			get { return _ActualResourceName; }
			set { _ActualResourceName = value; }
		}

		/// <summary>
		/// ActualResourceName stays null here, so CompareActualResourceName will then match only
		/// contributors whose ActualResourceName is also null.
		/// </summary>
		public ContributorFilter(string ResID, string DummyResName)
		{
			_ResourceID = ResID;
			_DummyResourceName = DummyResName;

		}
		public ContributorFilter(string ResID, string DummyResName, string ActResName)
		{
			_ResourceID = ResID;
			_DummyResourceName = DummyResName;
			_ActualResourceName = ActResName;

		}
		#region "Function"

		/// <summary>
		/// Ordinal, case-sensitive comparison with string ==, so "r1" does not match "R1".
		/// </summary>
		public bool CompareResourceID(ModifyContributor McObj)
		{
			if (McObj.ResourceID == _ResourceID)
				return true;
			else
				return false;
		}
		/// <summary>
		/// Both values null count as a match.
		/// </summary>
		public bool CompareActualResourceName(ModifyContributor McObj)
		{
			if (McObj.ActualResourceName == _ActualResourceName)
				return true;
			else
				return false;
		}
		/// <summary>
		/// Gives the same answer as ModifyContributor.Equals for a record with this filter's dummy
		/// name.
		/// </summary>
		public bool CompareDummyResourceName(ModifyContributor McObj)
		{
			if (McObj.DummyResourceName == _DummyResourceName)
				return true;
			else
				return false;
		}
		#endregion
	}
}

// Stand-in for the application server's taxonomy web service (ALTMSWS.asmx proxy): named-hierarchy
// values from the one entity store (stubs/AppServer/NamedHierarchies.cs).
using System;
using Welbeza.AppServer;

namespace Welbeza.WebServices.ALTMSWS
{
    public class ALServiceHeader
    {
        public ulong SessionID;
        public ulong UserID;
        public string Language;
        public string TenantName;
    }

    public class ALTMSWS : ALWebServiceClient
    {
        public ALServiceHeader ALServiceHeaderValue;

        private EntityStore Store
        {
            get { return StoreOf(ALServiceHeaderValue != null ? ALServiceHeaderValue.TenantName : null); }
        }

        /// <summary>ROOT XML of the node with its direct children. Null or error XML.</summary>
        public string getChildvalues(string NamedHierarchyID, bool IsObsolete, ref string NamedHierarchyXML)
        {
            return NamedHierarchies.Read(Store, NamedHierarchyID, IsObsolete, false, ref NamedHierarchyXML);
        }

        /// <summary>ROOT XML of the node with all values below it. Null or error XML.</summary>
        public string getNamedHierarchyValues(string NamedHierarchyID, bool GetObsoleteValues, ref string NamedHierarchyXML)
        {
            return NamedHierarchies.Read(Store, NamedHierarchyID, GetObsoleteValues, true, ref NamedHierarchyXML);
        }
    }
}

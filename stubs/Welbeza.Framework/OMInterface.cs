// Stand-in for the application server's object manager interface (Welbeza.Framework.OMInterface):
// every call is answered by the one entity store (stubs/AppServer/EntityStore.cs).
#region Using
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Welbeza.AppServer;
#endregion

namespace Welbeza.Framework
{
    /// <summary>Object manager calls of the engines: operation queues, hierarchical searches, type data.</summary>
    public class OMInterface
    {
        #region Declarations
        private UInt64 m_UserID;
        private string m_Language;
        private string m_TenantName;
        #endregion

        #region Constructor
        public OMInterface(UInt64 UserID, string CurrentLanguage, string TenantName)
        {
            m_UserID = UserID;
            m_Language = CurrentLanguage;
            m_TenantName = TenantName;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Applies an operation queue; the new IDs are written back into the queue XML. Null on success.
        /// A date is stored whole, as the engine keeps it: a DAY/MONTH/YEAR date gets HOUR, MINUTE and SECOND 0.
        /// </summary>
        public string Execute(ref string OperationQueueXml)
        {
            XmlDocument objQueue = new XmlDocument();
            try { objQueue.LoadXml(OperationQueueXml); }
            catch (XmlException) { return EntityStore.ForTenant(m_TenantName).Execute(ref OperationQueueXml); }
            foreach (XmlElement objDate in objQueue.SelectNodes("//PARAM//*[DAY and MONTH and YEAR and not(HOUR)]"))
            {
                objDate.InnerXml += "<HOUR>0</HOUR><MINUTE>0</MINUTE><SECOND>0</SECOND>";
            }
            OperationQueueXml = objQueue.OuterXml;
            return EntityStore.ForTenant(m_TenantName).Execute(ref OperationQueueXml);
        }

        /// <summary>Answers a hierarchical SEARCH request with its TCOLLECTION. Null on success.</summary>
        public string GetHierarchialData(string InputXml, ref string OutputXml)
        {
            return EntityStore.ForTenant(m_TenantName).GetHierarchialData(InputXml, ref OutputXml);
        }

        /// <summary>
        /// Type data of every operation in the queue, one after the other, computed from the store:
        /// ENTITYTYPE/FACETTYPE READBYNAME or READBYID (PARAM ENTITYTYPENAME/FACETTYPENAME/...ID; a
        /// type's ID is its name) answer TYPE with TYPEID, TYPENAME and FIELDCOLLECTION/FIELD
        /// (FIELDNAME, ISPRIMARYKEY): the key field &lt;TYPE&gt;ID and the fields the stored entities
        /// of that type carry. RELATION READRELATIONSHIPBYNAME answers RELATIONSHIPTYPE
        /// (RELATIONSHIPTYPEID, RELATIONSHIPNAME, CONTAINERTYPE, CONTAINERTYPEID, CONTAINSTYPE,
        /// CONTAINSTYPEID) from the stored RELATIONSHIPTYPE entity of that name, else from a stored
        /// link of it. Null on success; error XML when the queue names no operation, or a type (no
        /// stored entity of it, no stored RELATIONSHIPTYPE naming it) or relationship is unknown.
        /// </summary>
        public string GetTypeData(string OperationQueueXml, ref string TypeDataXml)
        {
            XmlDocument objQueue = new XmlDocument();
            objQueue.LoadXml(OperationQueueXml);
            XmlNodeList objOperations = objQueue.SelectNodes("INPUTXML/OPERATION");
            if (objOperations.Count == 0)
            {
                return EntityStore.ErrorXML("INVALID_OPERATIONQUEUE", "The operation queue holds no operation.");
            }
            EntityStore objStore = EntityStore.ForTenant(m_TenantName);
            StringBuilder sb_Types = new StringBuilder(256);
            foreach (XmlNode objOperation in objOperations)
            {
                XmlNode objParam = objOperation.SelectSingleNode("PARAM");
                string str_Value = objParam == null ? "" : objParam.InnerText.Trim(), str_Data = null;
                string str_Error = objOperation.SelectSingleNode("OBJECTNAME").InnerText.ToUpper() == "RELATION"
                    ? GetRelationData(objStore, str_Value, ref str_Data) : GetTypeFields(objStore, str_Value, ref str_Data);
                if (str_Error != null)
                {
                    return str_Error;
                }
                sb_Types.Append(str_Data);
            }
            TypeDataXml = sb_Types.ToString();
            return null;
        }

        private string GetTypeFields(EntityStore objStore, string TypeName, ref string TypeDataXml)
        {
            string str_Key = TypeName + "ID";
            List<string> lst_Fields = new List<string>();
            lst_Fields.Add(str_Key);
            List<XmlElement> lst_Entities = objStore.GetEntities(TypeName);
            if (lst_Entities.Count == 0 && !objStore.GetEntities("RELATIONSHIPTYPE").Exists(objType =>
                objType["CONTAINERTYPEID"] != null && objType["CONTAINERTYPEID"].InnerText == TypeName || objType["CONTAINSTYPEID"] != null && objType["CONTAINSTYPEID"].InnerText == TypeName))
            {
                return EntityStore.ErrorXML("TYPE_NOT_FOUND", "No type named " + TypeName + ".");
            }
            foreach (XmlElement objEntity in lst_Entities)
            {
                foreach (XmlNode objField in objEntity.ChildNodes)
                {
                    if (objField is XmlElement && !lst_Fields.Contains(objField.Name)
                        && ((XmlElement)objField).GetAttribute("TYPE") != "RELATION")
                    {
                        lst_Fields.Add(objField.Name);
                    }
                }
            }
            StringBuilder sb_Type = new StringBuilder(256);
            sb_Type.Append("<TYPE><TYPEID>" + TypeName + "</TYPEID><TYPENAME>" + TypeName + "</TYPENAME><FIELDCOLLECTION>");
            foreach (string str_Field in lst_Fields)
            {
                sb_Type.Append("<FIELD><FIELDNAME>" + str_Field + "</FIELDNAME><ISPRIMARYKEY>" + (str_Field == str_Key ? "TRUE" : "FALSE") + "</ISPRIMARYKEY></FIELD>");
            }
            sb_Type.Append("</FIELDCOLLECTION></TYPE>");
            TypeDataXml = sb_Type.ToString();
            return null;
        }

        private string GetRelationData(EntityStore objStore, string RelationName, ref string TypeDataXml)
        {
            foreach (XmlElement objType in objStore.GetEntities("RELATIONSHIPTYPE"))
            {
                if (objType["RELATIONSHIPNAME"] != null && objType["RELATIONSHIPNAME"].InnerText == RelationName)
                {
                    TypeDataXml = objType.OuterXml;
                    return null;
                }
            }
            foreach (string[] arr_Link in objStore.GetLinks(RelationName))
            {
                XmlElement objFrom = objStore.GetEntity(null, arr_Link[0]);
                XmlElement objTo = objStore.GetEntity(null, arr_Link[1]);
                if (objFrom != null && objTo != null)
                {
                    TypeDataXml = "<RELATIONSHIPTYPE><RELATIONSHIPTYPEID>" + RelationName + "</RELATIONSHIPTYPEID><RELATIONSHIPNAME>" + RelationName
                        + "</RELATIONSHIPNAME><CONTAINERTYPE>ENTITY</CONTAINERTYPE><CONTAINERTYPEID>" + objFrom.Name
                        + "</CONTAINERTYPEID><CONTAINSTYPE>ENTITY</CONTAINSTYPE><CONTAINSTYPEID>" + objTo.Name + "</CONTAINSTYPEID></RELATIONSHIPTYPE>";
                    return null;
                }
            }
            return EntityStore.ErrorXML("RELATION_NOT_FOUND", "No relationship named " + RelationName + ".");
        }
        #endregion
    }
}

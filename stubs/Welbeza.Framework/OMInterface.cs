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
        /// <summary>Applies an operation queue; the new IDs are written back into the queue XML. Null on success.</summary>
        public string Execute(ref string OperationQueueXml)
        {
            return EntityStore.ForTenant(m_TenantName).Execute(ref OperationQueueXml);
        }

        /// <summary>Answers a hierarchical SEARCH request with its TCOLLECTION. Null on success.</summary>
        public string GetHierarchialData(string InputXml, ref string OutputXml)
        {
            return EntityStore.ForTenant(m_TenantName).GetHierarchialData(InputXml, ref OutputXml);
        }

        /// <summary>
        /// Type data of the one operation in the queue, computed from the store:
        /// ENTITYTYPE/FACETTYPE READBYNAME or READBYID (PARAM ENTITYTYPENAME/FACETTYPENAME/...ID; a
        /// type's ID is its name) answer TYPE with TYPEID, TYPENAME and FIELDCOLLECTION/FIELD
        /// (FIELDNAME, ISPRIMARYKEY): the key field &lt;TYPE&gt;ID and the fields the stored entities
        /// of that type carry. RELATION READRELATIONSHIPBYNAME answers RELATIONSHIPTYPE
        /// (RELATIONSHIPTYPEID, RELATIONSHIPNAME, CONTAINERTYPE, CONTAINERTYPEID, CONTAINSTYPE,
        /// CONTAINSTYPEID) from the stored RELATIONSHIPTYPE entity of that name, else from a stored
        /// link of it. Null on success; error XML when the queue names no operation or the
        /// relationship is unknown.
        /// </summary>
        public string GetTypeData(string OperationQueueXml, ref string TypeDataXml)
        {
            XmlDocument objQueue = new XmlDocument();
            objQueue.LoadXml(OperationQueueXml);
            XmlNode objOperation = objQueue.SelectSingleNode("INPUTXML/OPERATION");
            if (objOperation == null)
            {
                return EntityStore.ErrorXML("INVALID_OPERATIONQUEUE", "The operation queue holds no operation.");
            }
            EntityStore objStore = EntityStore.ForTenant(m_TenantName);
            string str_Object = objOperation.SelectSingleNode("OBJECTNAME").InnerText.ToUpper();
            XmlNode objParam = objOperation.SelectSingleNode("PARAM");
            string str_Value = objParam == null ? "" : objParam.InnerText.Trim();

            if (str_Object == "RELATION")
            {
                return GetRelationData(objStore, str_Value, ref TypeDataXml);
            }

            string str_Key = str_Value + "ID";
            List<string> lst_Fields = new List<string>();
            lst_Fields.Add(str_Key);
            foreach (XmlElement objEntity in objStore.GetEntities(str_Value))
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
            sb_Type.Append("<TYPE><TYPEID>" + str_Value + "</TYPEID><TYPENAME>" + str_Value + "</TYPENAME><FIELDCOLLECTION>");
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

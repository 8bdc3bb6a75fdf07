// Part of the application-server stand-in (see EntityStore.cs), added for the marketing workbench:
// entity XML whose relation elements hold only the related ID as text
//   <WORKFLOWPROCESS><WORKFLOWPROCESSID>5</WORKFLOWPROCESSID><PROJECT_TAG TYPE='RELATION'>12</PROJECT_TAG>
//   <PROCESS_ACTIVITY TYPE='RELATION' DISASSOCIATE='TRUE'>31</PROCESS_ACTIVITY>
//   <PROCESS_TRANSITION TYPE='RELATION'><TRANSITION><FROMACTIVITY TYPE='RELATION'>31</FROMACTIVITY>...
// (at any depth): the ID is linked to (or, with DISASSOCIATE='TRUE', unlinked from) the entity that
// holds the relation element, after the entities themselves are created or updated.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Welbeza.AppServer
{
    public partial class EntityStore
    {
        /// <summary>
        /// Creates (Create) or updates the entity and its nested entities, then applies the relation
        /// elements that hold only an ID. New IDs are written into Entity. Null or error XML.
        /// </summary>
        public string ApplyWithIDRelations(XmlElement Entity, bool Create)
        {
            List<object[]> lst_Links = new List<object[]>();
            string str_Error = null;
            CollectIDRelations(Entity, lst_Links);
            foreach (object[] arr_Link in lst_Links)
            {
                XmlElement xmlRelation = (XmlElement)arr_Link[1];
                xmlRelation.ParentNode.RemoveChild(xmlRelation);
            }
            if (Create)
                CreateEntity(Entity);
            else
                str_Error = UpdateEntity(Entity);
            if (str_Error != null)
                return str_Error;
            foreach (object[] arr_Link in lst_Links)
            {
                XmlElement xmlOwner = (XmlElement)arr_Link[0];
                XmlElement xmlRelation = (XmlElement)arr_Link[1];
                XmlElement xmlKey = xmlOwner[KeyFieldName(xmlOwner)];
                string str_OwnerID = xmlKey == null ? "" : xmlKey.InnerText.Trim();
                string str_RelatedID = xmlRelation.InnerText.Trim();
                if (GetEntity(null, str_RelatedID) == null)
                    return ErrorXML("ENTITY_NOT_FOUND", xmlRelation.Name + ": entity " + str_RelatedID + " does not exist.");
                if (string.Equals(xmlRelation.GetAttribute("DISASSOCIATE"), "TRUE", StringComparison.OrdinalIgnoreCase))
                    Disassociate(xmlRelation.Name, str_OwnerID, str_RelatedID);
                else
                    Associate(xmlRelation.Name, str_OwnerID, str_RelatedID);
            }
            return null;
        }

        private static void CollectIDRelations(XmlElement Owner, List<object[]> Links)
        {
            foreach (XmlNode xmlChild in Owner.ChildNodes)
            {
                XmlElement xmlRelation = xmlChild as XmlElement;
                if (xmlRelation == null || !IsRelation(xmlRelation)) continue;
                if (xmlRelation.SelectSingleNode("*") == null)
                {
                    if (xmlRelation.InnerText.Trim() != "")
                        Links.Add(new object[] { Owner, xmlRelation });
                    continue;
                }
                foreach (XmlNode xmlRelated in xmlRelation.ChildNodes)
                {
                    if (xmlRelated is XmlElement)
                        CollectIDRelations((XmlElement)xmlRelated, Links);
                }
            }
        }
    }
}

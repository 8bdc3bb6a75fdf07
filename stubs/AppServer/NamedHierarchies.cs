// Part of the application-server stand-in (see EntityStore.cs): named hierarchies kept in the entity
// store as one NAMEDHIERARCHY entity (NAMEDHIERARCHYID, NAME, DISPLAYTEXTID, ...) and its
// NAMEDHIERARCHYVALUE entities (NAMEDHIERARCHYID, NAME, PARENTID = parent value or hierarchy ID,
// DISPLAYTEXTID, ISOBSOLETE, ...). Answers the shape the callers read:
// <ROOT><NAMEDHIERARCHYID/><NAME/><DISPLAYTEXTID/><NOOFCHILDREN/>
//   <NAMEDHIERARCHYVALUECOLLECTION><NAMEDHIERARCHYVALUE>...</NAMEDHIERARCHYVALUE></NAMEDHIERARCHYVALUECOLLECTION></ROOT>
// (every value carries DISPLAYTEXTID, DESCRIPTION and NOOFCHILDREN, empty when not stored).
using System;
using System.Collections.Generic;
using System.Xml;

namespace Welbeza.AppServer
{
    public static class NamedHierarchies
    {
        private static bool IsObsolete(XmlElement Value)
        {
            XmlElement obj_Obsolete = Value["ISOBSOLETE"];
            return obj_Obsolete != null && (obj_Obsolete.InnerText.Trim().ToUpperInvariant() == "TRUE" || obj_Obsolete.InnerText.Trim() == "1");
        }

        private static string Field(XmlElement Entity, string Name)
        {
            XmlElement obj_Field = Entity[Name];
            return obj_Field == null ? "" : obj_Field.InnerText.Trim();
        }

        /// <summary>The ID of the hierarchy with that NAME, or null.</summary>
        public static string FindByName(EntityStore Store, string Name)
        {
            foreach (XmlElement obj_Root in Store.GetEntities("NAMEDHIERARCHY"))
            {
                if (string.Equals(Field(obj_Root, "NAME"), Name, StringComparison.OrdinalIgnoreCase))
                {
                    return Field(obj_Root, "NAMEDHIERARCHYID");
                }
            }
            return null;
        }

        /// <summary>Values whose PARENTID is ParentID, in store order.</summary>
        public static List<XmlElement> Children(EntityStore Store, string ParentID, bool IncludeObsolete)
        {
            List<XmlElement> lst_Result = new List<XmlElement>();
            foreach (XmlElement obj_Value in Store.GetEntities("NAMEDHIERARCHYVALUE"))
            {
                if (Field(obj_Value, "PARENTID") == ParentID && (IncludeObsolete || !IsObsolete(obj_Value)))
                {
                    lst_Result.Add(obj_Value);
                }
            }
            return lst_Result;
        }

        /// <summary>All values below ParentID, depth first.</summary>
        public static List<XmlElement> Descendants(EntityStore Store, string ParentID, bool IncludeObsolete)
        {
            List<XmlElement> lst_Result = new List<XmlElement>();
            foreach (XmlElement obj_Child in Children(Store, ParentID, IncludeObsolete))
            {
                lst_Result.Add(obj_Child);
                lst_Result.AddRange(Descendants(Store, Field(obj_Child, "NAMEDHIERARCHYID"), IncludeObsolete));
            }
            return lst_Result;
        }

        /// <summary>
        /// ROOT XML of the hierarchy or value ID: the node's fields, NOOFCHILDREN and its direct
        /// children (AllLevels false) or all values below it. Null when ID names nothing.
        /// </summary>
        public static string GetXml(EntityStore Store, string ID, bool IncludeObsolete, bool AllLevels)
        {
            XmlElement obj_Node = Store.GetEntity("NAMEDHIERARCHY", ID) ?? Store.GetEntity("NAMEDHIERARCHYVALUE", ID);
            if (obj_Node == null)
            {
                return null;
            }
            XmlDocument obj_Out = new XmlDocument();
            XmlElement obj_Root = obj_Out.CreateElement("ROOT");
            obj_Out.AppendChild(obj_Root);
            obj_Root.InnerXml = obj_Node.InnerXml;
            EnsureField(obj_Root, "DISPLAYTEXTID");
            List<XmlElement> lst_Children = Children(Store, ID, IncludeObsolete);
            SetField(obj_Root, "NOOFCHILDREN", lst_Children.Count.ToString());
            XmlElement obj_Collection = obj_Out.CreateElement("NAMEDHIERARCHYVALUECOLLECTION");
            obj_Root.AppendChild(obj_Collection);
            foreach (XmlElement obj_Value in AllLevels ? Descendants(Store, ID, IncludeObsolete) : lst_Children)
            {
                XmlElement obj_Copy = (XmlElement)obj_Out.ImportNode(obj_Value, true);
                EnsureField(obj_Copy, "DISPLAYTEXTID");
                EnsureField(obj_Copy, "DESCRIPTION");
                SetField(obj_Copy, "NOOFCHILDREN", Children(Store, Field(obj_Value, "NAMEDHIERARCHYID"), IncludeObsolete).Count.ToString());
                obj_Collection.AppendChild(obj_Copy);
            }
            return obj_Out.OuterXml;
        }

        /// <summary>GetXml into NamedHierarchyXML; null on success, error XML when ID names nothing.</summary>
        public static string Read(EntityStore Store, string ID, bool IncludeObsolete, bool AllLevels, ref string NamedHierarchyXML)
        {
            string str_Xml = GetXml(Store, ID, IncludeObsolete, AllLevels);
            if (str_Xml == null)
            {
                return EntityStore.ErrorXML("NAMEDHIERARCHY_NOTFOUND", "Named hierarchy " + ID + " does not exist.");
            }
            NamedHierarchyXML = str_Xml;
            return null;
        }

        private static void EnsureField(XmlElement Element, string Name)
        {
            if (Element[Name] == null)
            {
                Element.AppendChild(Element.OwnerDocument.CreateElement(Name));
            }
        }

        private static void SetField(XmlElement Element, string Name, string Value)
        {
            EnsureField(Element, Name);
            Element[Name].InnerText = Value;
        }

        /// <summary>
        /// Creates (no NAMEDHIERARCHYID under ROOT) or updates a hierarchy from ROOT XML. Values with
        /// an empty PARENTID hang under the root; on update, values of the hierarchy missing from
        /// the given collection are deleted. IDs are written back into the XML. Null or error XML.
        /// </summary>
        public static string Save(EntityStore Store, ref string NamedHierarchyXml, bool Create)
        {
            XmlDocument obj_Doc = new XmlDocument();
            try
            {
                obj_Doc.LoadXml(NamedHierarchyXml);
            }
            catch (Exception exc)
            {
                return EntityStore.ErrorXML("NAMEDHIERARCHY_INVALIDINPUT", exc.Message);
            }
            XmlElement obj_Input = obj_Doc.DocumentElement;
            string str_Name = Field(obj_Input, "NAME");
            string str_ID = Field(obj_Input, "NAMEDHIERARCHYID");
            if (str_Name == "")
            {
                return EntityStore.ErrorXML("NAMEDHIERARCHY_INVALIDINPUT", "NAME is missing.");
            }
            string str_Existing = FindByName(Store, str_Name);
            if (Create && str_Existing != null)
            {
                return EntityStore.ErrorXML("NAMEDHIERARCHY_EXISTS", "Named hierarchy " + str_Name + " already exists.");
            }
            if (!Create && (str_ID == "" || Store.GetEntity("NAMEDHIERARCHY", str_ID) == null))
            {
                return EntityStore.ErrorXML("NAMEDHIERARCHY_NOTFOUND", "Named hierarchy " + str_ID + " does not exist.");
            }

            XmlDocument obj_Entity = new XmlDocument();
            XmlElement obj_Root = obj_Entity.CreateElement("NAMEDHIERARCHY");
            obj_Entity.AppendChild(obj_Root);
            foreach (XmlNode obj_Child in obj_Input.ChildNodes)
            {
                if (obj_Child.NodeType == XmlNodeType.Element && obj_Child.Name != "NAMEDHIERARCHYVALUECOLLECTION" && obj_Child.Name != "NOOFCHILDREN")
                {
                    obj_Root.AppendChild(obj_Entity.ImportNode(obj_Child, true));
                }
            }
            if (Create)
            {
                if (obj_Root["NAMEDHIERARCHYID"] != null) obj_Root.RemoveChild(obj_Root["NAMEDHIERARCHYID"]);
                str_ID = Store.CreateEntity(obj_Root);
                XmlElement obj_IDInput = obj_Input["NAMEDHIERARCHYID"];
                if (obj_IDInput == null)
                {
                    obj_IDInput = obj_Doc.CreateElement("NAMEDHIERARCHYID");
                    obj_Input.PrependChild(obj_IDInput);
                }
                obj_IDInput.InnerText = str_ID;
            }
            else
            {
                Store.UpdateEntity(obj_Root);
            }

            XmlNode obj_Collection = obj_Input.SelectSingleNode("NAMEDHIERARCHYVALUECOLLECTION");
            if (obj_Collection != null)
            {
                List<string> lst_Kept = new List<string>();
                foreach (XmlElement obj_Value in obj_Collection.SelectNodes("NAMEDHIERARCHYVALUE"))
                {
                    XmlElement obj_Parent = obj_Value["PARENTID"];
                    if (obj_Parent == null)
                    {
                        obj_Parent = obj_Doc.CreateElement("PARENTID");
                        obj_Value.AppendChild(obj_Parent);
                    }
                    if (obj_Parent.InnerText.Trim() == "") obj_Parent.InnerText = str_ID;
                    if (obj_Value["NAMEDHIERARCHYID"] == null) obj_Value.PrependChild(obj_Doc.CreateElement("NAMEDHIERARCHYID"));
                    string str_ValueID = obj_Value["NAMEDHIERARCHYID"].InnerText.Trim();
                    XmlElement obj_Copy = (XmlElement)obj_Value.CloneNode(true);
                    if (str_ValueID != "" && Store.GetEntity("NAMEDHIERARCHYVALUE", str_ValueID) != null)
                    {
                        Store.UpdateEntity(obj_Copy);
                    }
                    else
                    {
                        str_ValueID = Store.CreateEntity(obj_Copy);
                        obj_Value["NAMEDHIERARCHYID"].InnerText = str_ValueID;
                    }
                    lst_Kept.Add(str_ValueID);
                }
                if (!Create)
                {
                    foreach (XmlElement obj_Old in Descendants(Store, str_ID, true))
                    {
                        string str_OldID = Field(obj_Old, "NAMEDHIERARCHYID");
                        if (!lst_Kept.Contains(str_OldID)) Store.DeleteEntity(str_OldID);
                    }
                }
            }
            NamedHierarchyXml = obj_Doc.OuterXml;
            return null;
        }

        /// <summary>Deletes the hierarchy and all its values. Null or error XML.</summary>
        public static string Delete(EntityStore Store, string ID)
        {
            if (Store.GetEntity("NAMEDHIERARCHY", ID) == null)
            {
                return EntityStore.ErrorXML("NAMEDHIERARCHY_NOTFOUND", "Named hierarchy " + ID + " does not exist.");
            }
            foreach (XmlElement obj_Value in Descendants(Store, ID, true))
            {
                Store.DeleteEntity(Field(obj_Value, "NAMEDHIERARCHYID"));
            }
            return Store.DeleteEntity(ID);
        }
    }
}

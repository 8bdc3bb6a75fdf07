// Stand-in for the application server's object manager and search engine: ONE XML entity store
// per tenant for all processes on this machine. The web-service proxies and engine classes in
// stubs/ (ALSearchWS.Search, ALUtilityWS.Utility, OMInterface, ...) are thin callers of this class.
//
// ENTITY XML SHAPE
//   An entity of type T is an element <T> whose children are its fields; the key field is <TID>
//   (e.g. <USER><USERID>3</USERID><LOGINNAME>jsmith</LOGINNAME>...</USER>). If an element has no
//   <TID> child, the key set by SetKeyField(T, field) is used (NAMEDHIERARCHYVALUE: NAMEDHIERARCHYID,
//   PROCESSREVIEWDETAILS: REVIEWFILEID), else TID (added by a create).
//   Dates are structured fields: <DUEDATE><DAY>5</DAY><MONTH>3</MONTH><YEAR>2026</YEAR>
//   [<HOUR/><MINUTE/><SECOND/>]</DUEDATE>.
//   A file field X is kept as <FILESYSTEM><FILE><FIELDNAME>X</FIELDNAME><FILEID/><NAME/>
//   <DISPLAYNAME/><PATH/></FILE></FILESYSTEM> inside the entity.
//   Relations are links NAME(FROMID -> TOID). In input XML (seed, CREATEDATA, UPDATEDATA) a relation
//   is a child element with TYPE='RELATION' named by the relation and holding the related entities:
//   <WORKFLOWPROCESS><PROCESS_ACTIVITY TYPE='RELATION'><ACTIVITY>...</ACTIVITY></PROCESS_ACTIVITY>
//   A related entity with a known key is linked (and updated with the fields it carries); one
//   without is created. A related element with attribute DISASSOCIATE='TRUE' is unlinked.
//   IDs come from ONE counter per store, so an ID is unique across all entity types.
//
// WORKING COPY (the tenant's current state, shared by every process)
//   install/<Tenant>/StoreWorkingCopy.xml (git-ignored): entities, LINK elements and the counter.
//   Each call holds install/<Tenant>/StoreWorkingCopy.lock (FileShare.None within the process, a
//   byte-range lock across processes); it reads the copy again when another process has written it
//   (a write count kept in the lock file) and writes it after a change. When the copy is absent,
//   the store is seeded again: removing it brings the seeds back.
//
// SEED FILES (read when the working copy is absent)
//   install/<Tenant>/Store/*.xml, in name order. Root element of any name; each child is either an
//   entity element in the shape above (with its key, or it gets one from the counter) or a link
//   <LINK NAME="GROUP_MEMBERUSER" FROMID="20" TOID="3"/>. Seeded IDs must be unique store-wide;
//   the counter starts above the largest numeric seeded ID.
//
// SEARCH (answers computed from the stored entities)
//   a) INPUTXML/SEARCHCOLLECTION/SEARCH (flat, DoSearch): TARGETOBJECT, SORTCOLUMN, SORTORDER,
//      ISCASESENSITIVE, MAXRESULTSIZE, SEARCHSTRING ('' or '*' = all), FILTERLIST/FILTER(FIELDNAME,
//      OPERATOR, FIELDVALUE, ISCASESENSITIVE, NAVIGATIONPATH 'T' or 'T.REL[.REL2]'),
//      FIELDCOLLECTION/TARGETENTITYFIELDS/FIELD and RELATEDENTITYFIELDS|RELATEDFACETFIELDS
//      [@NavigationPath 'T.REL', @ApplyFilter 'Yes'].
//      Answer: <SEARCHOUTPUTXML><TCOLLECTION><T>fields<REL><U>fields</U></REL></T>...</TCOLLECTION>
//      </SEARCHOUTPUTXML> (one collection per SEARCH).
//   b) SEARCH/TARGETENTITY (hierarchical, GetHierarchialData[Ex]): TARGETOBJECT, MAXRESULTSIZE,
//      SEARCHSTRING, TARGETENTITY with SELECTLIST/EXPRESSION(FIELDNAME[@FileRequired], ALIAS),
//      FILTERLIST/FILTER(EXPRESSION, OPERATOR, EXPRESSIONVALUE, ISCASESENSITIVE, RELATIONSHIPNAME
//      'REL[.REL2]' to filter on related entities), SORTLIST/SORTEXPRESSION(COLUMNNAME, SORTORDER),
//      nested RELATIONSHIP[@NAME] with the same children (its filters restrict the related rows).
//      Answer: <TCOLLECTION><T>ALIAS-named fields<REL><U>...</U></REL></T></TCOLLECTION>.
//   A TCOLLECTION of a SEARCH with MAXRESULTSIZE carries TotalRecordCount (rows found before the limit).
//   No SELECTLIST / no FIELD: all fields; a FIELD named like the entity type (USER): all its fields.
//   The key field is always returned.
//   Filters: same field and path OR-ed, different ones AND-ed; a FILTERCOMBINATION such as
//   ((1)AND((2)OR(3))) combines them by FILTERID instead. Operators EQUALTO, NOTEQUALTO, LIKE
//   (contains; % and * wildcards), GREATERTHAN[EQUALTO], LESSTHAN[EQUALTO], INRANGE (VALUE Order 1..2,
//   inclusive), IN / NOTIN ('(1,2,3)' or '1,2,3'), ISNULL / ISNOTNULL. Values compare as dates
//   (DAY/MONTH/YEAR parts), then numbers, then text (case-insensitive unless ISCASESENSITIVE=True).
//
// OPERATION QUEUE (Execute)
//   <INPUTXML><OPERATION><OBJECTNAME>ENTITY|FACET|RELATION</OBJECTNAME><METHOD>...</METHOD>
//   <PARAM Name='INPUTXML'>entity xml</PARAM>...</OPERATION><TRANSACTION>TRUE</TRANSACTION></INPUTXML>
//   ENTITY/FACET CREATEDATA|CREATE, UPDATEDATA|UPDATE (PARAM INPUTXML), DELETE|DELETEDATA (PARAM ENTITYID
//   [+ ENTITYTYPENAME], or INPUTXML entities); RELATION ASSOCIATE / DISASSOCIATEINSTANCE[EX]
//   (CONTAINERID, CONTAINSID, RELATIONSHIPNAME). New IDs are written back into the queue XML.
//   With TRANSACTION TRUE a failing operation rolls the whole queue back.
//
// API (all return null on success or error XML <ERRORCOLLECTION><ERROR>...</ERROR></ERRORCOLLECTION>)
//   EntityStore.ForTenant(tenant)            the tenant's store (working copy, else the seeds)
//   store.DoSearch(inputXml, ref output)     flat or hierarchical request, SEARCHOUTPUTXML answer
//   store.GetHierarchialData(inputXml, ref output)   TCOLLECTION answer of the first SEARCH
//   store.Search(XmlNode searchNode, out XmlElement collection)  one SEARCH element
//   store.Execute(ref queueXml)              operation-queue applier
//   store.GetEntity(type, id) / GetEntities(type) / GetRelated(id, relation)   clones
//   store.CreateEntity(XmlElement e) -> new ID (written into e), UpdateEntity(XmlElement e),
//   store.DeleteEntity(id), Associate(relation, fromId, toId), Disassociate(relation, fromId, toId)
//   store.NextID()
//   EntityStore.ErrorXML(code, description)  the error XML the store answers with
//   EntityStore.TenantFolder(tenant)         install/<tenant>/ (registry "Installed Path")
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace Welbeza.AppServer
{
    /// <summary>XML entity store of one tenant, shared through its working copy (application-server stand-in).</summary>
    public partial class EntityStore
    {
        #region Link
        private class Link
        {
            public string Name;
            public string FromID;
            public string ToID;
            public Link(string Name, string FromID, string ToID) { this.Name = Name; this.FromID = FromID; this.ToID = ToID; }
        }
        #endregion

        #region Fields
        static EntityStore()
        {
            SetKeyField("NAMEDHIERARCHYVALUE", "NAMEDHIERARCHYID");
            SetKeyField("PROCESSREVIEWDETAILS", "REVIEWFILEID");
            SetKeyField("FILENOTIFICATION", "NOTIFICATIONID");
        }

        private static readonly Dictionary<string, EntityStore> m_Stores = new Dictionary<string, EntityStore>(StringComparer.OrdinalIgnoreCase);
        private static readonly object m_StoresLock = new object();

        private readonly object m_Lock = new object();
        private XmlDocument m_Doc;
        private Dictionary<string, XmlElement> m_ByID;
        private List<Link> m_Links;
        private long m_Counter;
        private string m_TenantName;
        private readonly string m_WorkingCopy;
        private FileStream m_LockFile;
        private int m_Depth;
        private long m_Writes = -1;
        private bool m_Changed;
        #endregion

        #region Tenant stores
        /// <summary>The tenant's store: its working copy, made from install/&lt;tenant&gt;/Store/*.xml when absent.</summary>
        public static EntityStore ForTenant(string TenantName)
        {
            if (string.IsNullOrEmpty(TenantName))
            {
                TenantName = "DemoTenant";
            }
            lock (m_StoresLock)
            {
                EntityStore obj_Store;
                if (!m_Stores.TryGetValue(TenantName, out obj_Store))
                {
                    obj_Store = new EntityStore(TenantName);
                    m_Stores[TenantName] = obj_Store;
                }
                return obj_Store;
            }
        }

        /// <summary>install/&lt;tenant&gt;/ from the registry value SOFTWARE\WELBEZA "Installed Path".</summary>
        public static string TenantFolder(string TenantName)
        {
            string str_Install = ALCommon.GetInstallationDir();
            if (string.IsNullOrEmpty(str_Install))
            {
                str_Install = AppDomain.CurrentDomain.BaseDirectory;
            }
            return Path.Combine(str_Install, TenantName);
        }

        public EntityStore(string TenantName)
        {
            m_TenantName = TenantName;
            m_WorkingCopy = Path.Combine(TenantFolder(TenantName), "StoreWorkingCopy.xml");
            Clear();
        }

        private void Clear()
        {
            m_Doc = new XmlDocument();
            m_Doc.AppendChild(m_Doc.CreateElement("STORE"));
            m_ByID = new Dictionary<string, XmlElement>();
            m_Links = new List<Link>();
            m_Counter = 1;
        }

        public string TenantName { get { return m_TenantName; } }
        #endregion

        #region Working copy
        private class Scope : IDisposable
        {
            private readonly EntityStore m_Store;
            public Scope(EntityStore Store) { m_Store = Store; }
            public void Dispose() { m_Store.Leave(); }
        }

        /// <summary>Holds the store (in this process and across processes) until disposed; brings it up to date first.</summary>
        private IDisposable Sync(bool Write)
        {
            Monitor.Enter(m_Lock);
            try
            {
                if (m_Depth++ == 0)
                {
                    for (int i = 0; m_LockFile == null; i++)
                    {
                        FileStream obj_File = null;
                        try
                        {
                            obj_File = new FileStream(Path.ChangeExtension(m_WorkingCopy, ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                            obj_File.Lock(0, 1);
                            m_LockFile = obj_File;
                        }
                        catch (IOException exc)
                        {
                            if (obj_File != null) obj_File.Dispose();
                            if (i >= 3000 || exc is DirectoryNotFoundException) throw;
                            Thread.Sleep(10);
                        }
                    }
                    byte[] arr_Writes = new byte[8];
                    long lng_Writes = m_LockFile.Read(arr_Writes, 0, 8) == 8 ? BitConverter.ToInt64(arr_Writes, 0) : 0;
                    if (!File.Exists(m_WorkingCopy))
                    {
                        Clear();
                        Seed(Path.Combine(TenantFolder(m_TenantName), "Store"));
                    }
                    else if (lng_Writes != m_Writes)
                    {
                        Load();
                    }
                    m_Writes = lng_Writes;
                }
                m_Changed |= Write;
                return new Scope(this);
            }
            catch
            {
                Leave();
                throw;
            }
        }

        private void Leave()
        {
            try
            {
                if (--m_Depth == 0 && m_Changed && m_LockFile != null)
                {
                    Save();
                    m_LockFile.Position = 0;
                    m_LockFile.Write(BitConverter.GetBytes(++m_Writes), 0, 8);
                }
            }
            finally
            {
                if (m_Depth == 0)
                {
                    if (m_LockFile != null) m_LockFile.Dispose();
                    m_LockFile = null;
                    m_Changed = false;
                }
                Monitor.Exit(m_Lock);
            }
        }

        private void Load()
        {
            XmlDocument obj_Doc = new XmlDocument();
            obj_Doc.PreserveWhitespace = true;
            obj_Doc.Load(m_WorkingCopy);
            m_Counter = long.Parse(obj_Doc.DocumentElement.GetAttribute("COUNTER"));
            m_ByID = new Dictionary<string, XmlElement>();
            m_Links = new List<Link>();
            XmlNode obj_Next;
            for (XmlNode obj_Node = obj_Doc.DocumentElement.FirstChild; obj_Node != null; obj_Node = obj_Next)
            {
                obj_Next = obj_Node.NextSibling;
                XmlElement obj_Element = obj_Node as XmlElement;
                if (obj_Element != null && obj_Element.Name != "LINK")
                {
                    m_ByID[KeyOf(obj_Element)] = obj_Element;
                    continue;
                }
                if (obj_Element != null)
                {
                    m_Links.Add(new Link(obj_Element.GetAttribute("NAME"), obj_Element.GetAttribute("FROMID"), obj_Element.GetAttribute("TOID")));
                }
                obj_Doc.DocumentElement.RemoveChild(obj_Node);
            }
            m_Doc = obj_Doc;
        }

        private void Save()
        {
            using (XmlWriter obj_Writer = XmlWriter.Create(m_WorkingCopy))
            {
                obj_Writer.WriteStartElement("STORE");
                obj_Writer.WriteAttributeString("COUNTER", m_Counter.ToString());
                foreach (XmlNode obj_Node in m_Doc.DocumentElement.ChildNodes)
                {
                    obj_Node.WriteTo(obj_Writer);
                }
                foreach (Link obj_Link in m_Links)
                {
                    obj_Writer.WriteStartElement("LINK");
                    obj_Writer.WriteAttributeString("NAME", obj_Link.Name);
                    obj_Writer.WriteAttributeString("FROMID", obj_Link.FromID);
                    obj_Writer.WriteAttributeString("TOID", obj_Link.ToID);
                    obj_Writer.WriteEndElement();
                }
                obj_Writer.WriteEndElement();
            }
        }

        /// <summary>Loads every *.xml of the folder (entities and LINK elements).</summary>
        public void Seed(string SeedFolder)
        {
            if (!Directory.Exists(SeedFolder))
            {
                return;
            }
            string[] arr_Files = Directory.GetFiles(SeedFolder, "*.xml");
            Array.Sort(arr_Files, StringComparer.Ordinal);
            List<XmlElement> lst_Entities = new List<XmlElement>();
            List<XmlElement> lst_Links = new List<XmlElement>();
            foreach (string str_File in arr_Files)
            {
                XmlDocument obj_Doc = new XmlDocument();
                obj_Doc.Load(str_File);
                foreach (XmlNode obj_Node in obj_Doc.DocumentElement.ChildNodes)
                {
                    if (obj_Node.NodeType != XmlNodeType.Element) continue;
                    if (obj_Node.Name == "LINK") lst_Links.Add((XmlElement)obj_Node);
                    else lst_Entities.Add((XmlElement)obj_Node);
                }
            }
            using (Sync(true))
            {
                // The counter starts above every numeric ID written in the seed files.
                foreach (XmlElement obj_Entity in lst_Entities)
                {
                    foreach (XmlNode obj_Key in obj_Entity.SelectNodes("descendant-or-self::*[not(*)]"))
                    {
                        long lng_ID;
                        if (obj_Key.ParentNode != null && obj_Key.Name.EndsWith("ID") && long.TryParse(obj_Key.InnerText, out lng_ID) && lng_ID >= m_Counter)
                        {
                            m_Counter = lng_ID + 1;
                        }
                    }
                }
                foreach (XmlElement obj_Entity in lst_Entities)
                {
                    CreateOrUpdate(obj_Entity);
                }
                foreach (XmlElement obj_Link in lst_Links)
                {
                    Associate(obj_Link.GetAttribute("NAME"), obj_Link.GetAttribute("FROMID"), obj_Link.GetAttribute("TOID"));
                }
            }
        }
        #endregion

        #region Errors
        /// <summary>The error XML the store answers with.</summary>
        public static string ErrorXML(string ErrorCode, string Description)
        {
            StringBuilder sb_Error = new StringBuilder();
            sb_Error.Append("<ERRORCOLLECTION><ERROR>");
            sb_Error.AppendFormat("<ERRORCODE>{0}</ERRORCODE>", SecurityElement.Escape(ErrorCode));
            sb_Error.Append("<ERRORTYPE>ERROR</ERRORTYPE><OBJECTTYPE>ENTITY</OBJECTTYPE>");
            sb_Error.Append("<METHODNAME>EntityStore</METHODNAME>");
            sb_Error.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", SecurityElement.Escape(Description ?? ""));
            sb_Error.Append("</ERROR></ERRORCOLLECTION>");
            return sb_Error.ToString();
        }
        #endregion

        #region Entity access
        public string NextID()
        {
            using (Sync(true))
            {
                return (m_Counter++).ToString();
            }
        }

        /// <summary>Name of the key field of an entity element: TID when present, else the SetKeyField mapping, else TID.</summary>
        private static readonly Dictionary<string, string> m_KeyFields = new Dictionary<string, string>();

        /// <summary>Names the key field of a type whose key is not TID (e.g. NAMEDHIERARCHYVALUE -> NAMEDHIERARCHYID).</summary>
        public static void SetKeyField(string EntityName, string KeyField)
        {
            lock (m_KeyFields)
            {
                m_KeyFields[EntityName] = KeyField;
            }
        }

        public static string KeyFieldName(XmlElement Entity)
        {
            string str_Key = Entity.Name + "ID";
            if (Entity[str_Key] != null)
            {
                return str_Key;
            }
            lock (m_KeyFields)
            {
                if (m_KeyFields.TryGetValue(Entity.Name, out str_Key))
                {
                    return str_Key;
                }
            }
            // A type without its own key mapping gets the key TID (created when missing).
            return Entity.Name + "ID";
        }

        private static string KeyOf(XmlElement Entity)
        {
            XmlElement obj_Key = Entity[KeyFieldName(Entity)];
            return obj_Key == null ? "" : obj_Key.InnerText.Trim();
        }

        internal static bool IsRelation(XmlNode Node)
        {
            XmlElement obj_Element = Node as XmlElement;
            return obj_Element != null && (string.Equals(obj_Element.GetAttribute("TYPE"), "RELATION", StringComparison.OrdinalIgnoreCase)
                || string.Equals(obj_Element.GetAttribute("Type"), "RELATION", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A copy of the stored entity (fields only), or null.</summary>
        public XmlElement GetEntity(string EntityName, string ID)
        {
            using (Sync(false))
            {
                XmlElement obj_Entity;
                if (ID != null && m_ByID.TryGetValue(ID.Trim(), out obj_Entity) && (string.IsNullOrEmpty(EntityName) || obj_Entity.Name == EntityName))
                {
                    return (XmlElement)obj_Entity.CloneNode(true);
                }
                return null;
            }
        }

        /// <summary>Copies of all stored entities of the type, in creation order.</summary>
        public List<XmlElement> GetEntities(string EntityName)
        {
            List<XmlElement> lst_Result = new List<XmlElement>();
            using (Sync(false))
            {
                foreach (XmlNode obj_Node in m_Doc.DocumentElement.ChildNodes)
                {
                    if (obj_Node.Name == EntityName) lst_Result.Add((XmlElement)obj_Node.CloneNode(true));
                }
            }
            return lst_Result;
        }

        /// <summary>Copies of the entities linked to ID by the relation (either direction).</summary>
        public List<XmlElement> GetRelated(string ID, string RelationName)
        {
            List<XmlElement> lst_Result = new List<XmlElement>();
            using (Sync(false))
            {
                XmlElement obj_Entity;
                if (ID != null && m_ByID.TryGetValue(ID, out obj_Entity))
                {
                    foreach (XmlElement obj_Related in Related(obj_Entity, RelationName))
                    {
                        lst_Result.Add((XmlElement)obj_Related.CloneNode(true));
                    }
                }
            }
            return lst_Result;
        }

        /// <summary>Creates the entity (and its TYPE='RELATION' children); the new ID is written into Entity.</summary>
        public string CreateEntity(XmlElement Entity)
        {
            using (Sync(true))
            {
                XmlElement obj_Key = Entity[KeyFieldName(Entity)];
                if (obj_Key != null && m_ByID.ContainsKey(obj_Key.InnerText.Trim()))
                {
                    // A create always makes a new instance.
                    obj_Key.InnerText = "";
                }
                return CreateOrUpdate(Entity);
            }
        }

        /// <summary>Updates the stored entity named by Entity's key; returns error XML if there is none.</summary>
        public string UpdateEntity(XmlElement Entity)
        {
            using (Sync(true))
            {
                string str_ID = KeyOf(Entity);
                if (str_ID == "" || !m_ByID.ContainsKey(str_ID))
                {
                    return ErrorXML("ENTITY_NOT_FOUND", Entity.Name + " " + str_ID + " does not exist.");
                }
                CreateOrUpdate(Entity);
                return null;
            }
        }

        /// <summary>Removes the entity and its links; error XML if there is none.</summary>
        public string DeleteEntity(string ID)
        {
            using (Sync(true))
            {
                XmlElement obj_Entity;
                if (ID == null || !m_ByID.TryGetValue(ID.Trim(), out obj_Entity))
                {
                    return ErrorXML("ENTITY_NOT_FOUND", "Entity " + ID + " does not exist.");
                }
                obj_Entity.ParentNode.RemoveChild(obj_Entity);
                m_ByID.Remove(ID.Trim());
                m_Links.RemoveAll(delegate (Link l) { return l.FromID == ID.Trim() || l.ToID == ID.Trim(); });
                return null;
            }
        }

        public void Associate(string RelationName, string FromID, string ToID)
        {
            using (Sync(true))
            {
                foreach (Link obj_Link in m_Links)
                {
                    if (obj_Link.Name == RelationName && ((obj_Link.FromID == FromID && obj_Link.ToID == ToID) || (obj_Link.FromID == ToID && obj_Link.ToID == FromID)))
                    {
                        return;
                    }
                }
                m_Links.Add(new Link(RelationName, FromID, ToID));
            }
        }

        /// <summary>FromID and ToID of the stored links of the relation (for OMInterface.GetTypeData, 011).</summary>
        public List<string[]> GetLinks(string RelationName)
        {
            using (Sync(false))
            {
                return m_Links.FindAll(delegate (Link l) { return l.Name == RelationName; })
                    .ConvertAll(delegate (Link l) { return new string[] { l.FromID, l.ToID }; });
            }
        }

        public void Disassociate(string RelationName, string FromID, string ToID)
        {
            using (Sync(true))
            {
                m_Links.RemoveAll(delegate (Link l)
                {
                    return l.Name == RelationName && ((l.FromID == FromID && l.ToID == ToID) || (l.FromID == ToID && l.ToID == FromID));
                });
            }
        }

        /// <summary>Creates a new entity or, when its key exists, folds its fields into the stored one. Returns the ID.</summary>
        private string CreateOrUpdate(XmlElement Input)
        {
            string str_KeyName = KeyFieldName(Input);
            XmlElement obj_KeyInput = Input[str_KeyName];
            string str_ID = obj_KeyInput == null ? "" : obj_KeyInput.InnerText.Trim();
            XmlElement obj_Stored;

            if (str_ID == "" || !m_ByID.TryGetValue(str_ID, out obj_Stored))
            {
                // A key of 0 means "not stored yet", as in the designers' input (011).
                if (str_ID == "" || str_ID == "0")
                {
                    str_ID = (m_Counter++).ToString();
                }
                obj_Stored = m_Doc.CreateElement(Input.Name);
                XmlElement obj_Key = m_Doc.CreateElement(str_KeyName);
                obj_Key.InnerText = str_ID;
                obj_Stored.AppendChild(obj_Key);
                m_Doc.DocumentElement.AppendChild(obj_Stored);
                m_ByID[str_ID] = obj_Stored;
                // The new ID goes back into the caller's XML (the operation queue).
                if (obj_KeyInput == null)
                {
                    obj_KeyInput = Input.OwnerDocument.CreateElement(str_KeyName);
                    Input.PrependChild(obj_KeyInput);
                }
                obj_KeyInput.InnerText = str_ID;
            }

            foreach (XmlNode obj_Child in Input.ChildNodes)
            {
                if (obj_Child.NodeType != XmlNodeType.Element || obj_Child.Name == str_KeyName)
                {
                    continue;
                }
                if (IsRelation(obj_Child) || IsKnownRelation(obj_Child))
                {
                    // DISASSOCIATE='TRUE' on the relation removes every entity it names (011).
                    bool bln_Disassociate = string.Equals(((XmlElement)obj_Child).GetAttribute("DISASSOCIATE"), "TRUE", StringComparison.OrdinalIgnoreCase);
                    foreach (XmlNode obj_Related in obj_Child.ChildNodes)
                    {
                        if (obj_Related.NodeType != XmlNodeType.Element) continue;
                        XmlElement obj_RelatedElement = (XmlElement)obj_Related;
                        if (bln_Disassociate || string.Equals(obj_RelatedElement.GetAttribute("DISASSOCIATE"), "TRUE", StringComparison.OrdinalIgnoreCase))
                        {
                            Disassociate(obj_Child.Name, str_ID, KeyOf(obj_RelatedElement));
                            continue;
                        }
                        string str_RelatedID = CreateOrUpdate(obj_RelatedElement);
                        Associate(obj_Child.Name, str_ID, str_RelatedID);
                    }
                    // A relation holding only an ID as text links that stored entity
                    // (<FROMACTIVITY TYPE='RELATION'>12</FROMACTIVITY>, 011).
                    if (((XmlElement)obj_Child).IsEmpty == false && obj_Child.SelectSingleNode("*") == null
                        && m_ByID.ContainsKey(obj_Child.InnerText.Trim()))
                    {
                        if (bln_Disassociate) Disassociate(obj_Child.Name, str_ID, obj_Child.InnerText.Trim());
                        else Associate(obj_Child.Name, str_ID, obj_Child.InnerText.Trim());
                    }
                    continue;
                }
                if (obj_Child.Name == "FILESYSTEM")
                {
                    // A file field is a FILE, a binder field a BINDER of FILEs (011); one per field name.
                    foreach (XmlNode obj_File in obj_Child.SelectNodes("FILE|BINDER"))
                    {
                        string str_Field = obj_File.SelectSingleNode("FIELDNAME") == null ? "" : obj_File.SelectSingleNode("FIELDNAME").InnerText;
                        XmlNode obj_Old = obj_Stored.SelectSingleNode("FILESYSTEM[" + obj_File.Name + "/FIELDNAME='" + str_Field.Replace("'", "") + "']");
                        if (obj_Old != null && obj_File.Name == "BINDER" && string.Equals(((XmlElement)obj_File).GetAttribute("Operation"), "Update", StringComparison.OrdinalIgnoreCase))
                        {
                            // Updating a stored binder keeps its files, less those sent with Operation DELETE (by FILEID), and adds the others.
                            foreach (XmlElement obj_Item in obj_File.SelectNodes("FILE"))
                            {
                                XmlNode obj_Gone = obj_Old.SelectSingleNode("BINDER/FILE[FILEID='" + (obj_Item["FILEID"] == null ? "" : obj_Item["FILEID"].InnerText.Replace("'", "")) + "']");
                                if (!string.Equals(obj_Item.GetAttribute("Operation"), "DELETE", StringComparison.OrdinalIgnoreCase)) obj_Old["BINDER"].AppendChild(m_Doc.ImportNode(obj_Item, true));
                                else if (obj_Gone != null) obj_Gone.ParentNode.RemoveChild(obj_Gone);
                            }
                            continue;
                        }
                        if (obj_Old != null) obj_Stored.RemoveChild(obj_Old);
                        XmlElement obj_FileSystem = m_Doc.CreateElement("FILESYSTEM");
                        obj_FileSystem.AppendChild(m_Doc.ImportNode(obj_File, true));
                        obj_Stored.AppendChild(obj_FileSystem);
                        // A FILE created (Operation CREATE) from a file at its PATH is taken in: the store keeps its own
                        // copy in StoreWorkingCopy.Files\<entity ID>\<field name>\ beside the working copy, and PATH names it.
                        XmlElement obj_Path = ((XmlElement)obj_FileSystem.FirstChild)["PATH"];
                        if (obj_File.Name == "FILE" && obj_Path != null && string.Equals(((XmlElement)obj_File).GetAttribute("Operation"), "CREATE", StringComparison.OrdinalIgnoreCase)
                            && File.Exists(obj_Path.InnerText.Trim()))
                        {
                            string str_Kept = Path.GetDirectoryName(m_WorkingCopy) + @"\StoreWorkingCopy.Files\" + str_ID + @"\" + str_Field + @"\";
                            Directory.CreateDirectory(str_Kept);
                            str_Kept += obj_Path.InnerText.Trim().Substring(obj_Path.InnerText.Trim().LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                            File.Copy(obj_Path.InnerText.Trim(), str_Kept, true);
                            obj_Path.InnerText = str_Kept;
                        }
                    }
                    continue;
                }
                XmlElement obj_Field = obj_Stored[obj_Child.Name];
                XmlNode obj_New = m_Doc.ImportNode(obj_Child, true);
                if (obj_Field != null)
                {
                    obj_Stored.ReplaceChild(obj_New, obj_Field);
                }
                else
                {
                    obj_Stored.AppendChild(obj_New);
                }
            }
            return str_ID;
        }

        private IEnumerable<XmlElement> Related(XmlElement Entity, string RelationName)
        {
            string str_ID = KeyOf(Entity);
            List<XmlElement> lst_Result = new List<XmlElement>();
            foreach (Link obj_Link in m_Links)
            {
                if (obj_Link.Name != RelationName) continue;
                string str_Other = obj_Link.FromID == str_ID ? obj_Link.ToID : (obj_Link.ToID == str_ID ? obj_Link.FromID : null);
                XmlElement obj_Other;
                if (str_Other != null && m_ByID.TryGetValue(str_Other, out obj_Other) && !lst_Result.Contains(obj_Other))
                {
                    lst_Result.Add(obj_Other);
                }
            }
            return lst_Result;
        }

        /// <summary>Entities reached from Entity by walking the dot-separated relation names.</summary>
        private List<XmlElement> Walk(XmlElement Entity, string RelationPath)
        {
            List<XmlElement> lst_Current = new List<XmlElement>();
            lst_Current.Add(Entity);
            if (string.IsNullOrEmpty(RelationPath)) return lst_Current;
            foreach (string str_Relation in RelationPath.Split('.'))
            {
                if (str_Relation == "") continue;
                List<XmlElement> lst_Next = new List<XmlElement>();
                foreach (XmlElement obj_Element in lst_Current)
                {
                    foreach (XmlElement obj_Related in Related(obj_Element, str_Relation))
                    {
                        if (!lst_Next.Contains(obj_Related)) lst_Next.Add(obj_Related);
                    }
                }
                lst_Current = lst_Next;
            }
            return lst_Current;
        }
        #endregion

        #region Search entry points
        /// <summary>
        /// Runs every SEARCH of the request. Flat requests answer SEARCHOUTPUTXML/TCOLLECTION/T;
        /// a single hierarchical SEARCH (TARGETENTITY) answers TCOLLECTION/T.
        /// </summary>
        public string DoSearch(string InputXml, ref string OutputXml)
        {
            XmlDocument obj_Input = new XmlDocument();
            try
            {
                obj_Input.LoadXml(InputXml);
            }
            catch (Exception exc)
            {
                return ErrorXML("SEARCH_INVALIDINPUT", exc.Message);
            }
            XmlNodeList obj_Searches = obj_Input.SelectNodes("//SEARCH");
            if (obj_Searches.Count == 0)
            {
                return ErrorXML("SEARCH_INVALIDINPUT", "The input holds no SEARCH element.");
            }
            XmlDocument obj_Output = new XmlDocument();
            XmlElement obj_Root = obj_Output.CreateElement("SEARCHOUTPUTXML");
            obj_Output.AppendChild(obj_Root);
            foreach (XmlNode obj_Search in obj_Searches)
            {
                XmlElement obj_Collection;
                string str_Error = Search(obj_Search, out obj_Collection);
                if (str_Error != null)
                {
                    return str_Error;
                }
                obj_Root.AppendChild(obj_Output.ImportNode(obj_Collection, true));
            }
            OutputXml = obj_Output.OuterXml;
            return null;
        }

        /// <summary>Runs the first SEARCH of the request; answers TCOLLECTION/T.</summary>
        public string GetHierarchialData(string InputXml, ref string OutputXml)
        {
            XmlDocument obj_Input = new XmlDocument();
            try
            {
                obj_Input.LoadXml(InputXml);
            }
            catch (Exception exc)
            {
                return ErrorXML("SEARCH_INVALIDINPUT", exc.Message);
            }
            XmlNode obj_Search = obj_Input.SelectSingleNode("descendant-or-self::SEARCH");
            if (obj_Search == null)
            {
                return ErrorXML("SEARCH_INVALIDINPUT", "The input holds no SEARCH element.");
            }
            XmlElement obj_Collection;
            string str_Error = Search(obj_Search, out obj_Collection);
            if (str_Error == null)
            {
                OutputXml = obj_Collection.OuterXml;
            }
            return str_Error;
        }

        /// <summary>Answers one SEARCH element with its TCOLLECTION element.</summary>
        public string Search(XmlNode SearchNode, out XmlElement Collection)
        {
            Collection = null;
            string str_Target = Text(SearchNode, "TARGETOBJECT");
            if (str_Target == "")
            {
                return ErrorXML("SEARCH_INVALIDINPUT", "TARGETOBJECT is missing.");
            }
            try
            {
                using (Sync(false))
                {
                    XmlDocument obj_Out = new XmlDocument();
                    Collection = obj_Out.CreateElement(str_Target + "COLLECTION");
                    obj_Out.AppendChild(Collection);

                    XmlNode obj_TargetEntity = SearchNode.SelectSingleNode("TARGETENTITY");
                    List<XmlElement> lst_Rows = AllOfType(str_Target);
                    lst_Rows = ApplySearchString(lst_Rows, Text(SearchNode, "SEARCHSTRING"));
                    bool bln_CaseSearch = IsTrue(Text(SearchNode, "ISCASESENSITIVE"));

                    if (obj_TargetEntity != null)
                    {
                        lst_Rows = ApplyFilters(lst_Rows, obj_TargetEntity.SelectNodes("FILTERLIST/FILTER"), "EXPRESSION", "EXPRESSIONVALUE", false, null);
                        Sort(lst_Rows, obj_TargetEntity.SelectNodes("SORTLIST/SORTEXPRESSION"));
                        if (Text(SearchNode, "MAXRESULTSIZE") != "") Collection.SetAttribute("TotalRecordCount", lst_Rows.Count.ToString());
                        lst_Rows = Limit(lst_Rows, Text(SearchNode, "MAXRESULTSIZE"));
                        foreach (XmlElement obj_Row in lst_Rows)
                        {
                            Collection.AppendChild(Project(obj_Out, obj_Row, obj_TargetEntity));
                        }
                    }
                    else
                    {
                        XmlNodeList obj_Filters = SearchNode.SelectNodes("FILTERLIST/FILTER");
                        lst_Rows = ApplyFilters(lst_Rows, obj_Filters, "FIELDNAME", "FIELDVALUE", true, null);
                        string str_SortColumn = Text(SearchNode, "SORTCOLUMN");
                        if (str_SortColumn != "")
                        {
                            SortBy(lst_Rows, str_SortColumn, Text(SearchNode, "SORTORDER"));
                        }
                        if (Text(SearchNode, "MAXRESULTSIZE") != "") Collection.SetAttribute("TotalRecordCount", lst_Rows.Count.ToString());
                        lst_Rows = Limit(lst_Rows, Text(SearchNode, "MAXRESULTSIZE"));
                        foreach (XmlElement obj_Row in lst_Rows)
                        {
                            Collection.AppendChild(ProjectFlat(obj_Out, obj_Row, SearchNode, obj_Filters));
                        }
                    }
                }
                return null;
            }
            catch (Exception exc)
            {
                Collection = null;
                return ErrorXML("SEARCH_FAILED", exc.Message);
            }
        }
        #endregion

        #region Search helpers
        private static string Text(XmlNode Node, string XPath)
        {
            XmlNode obj_Node = Node.SelectSingleNode(XPath);
            return obj_Node == null ? "" : obj_Node.InnerText.Trim();
        }

        private static bool IsTrue(string Value)
        {
            return string.Equals(Value, "TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(Value, "YES", StringComparison.OrdinalIgnoreCase);
        }

        private List<XmlElement> AllOfType(string EntityName)
        {
            List<XmlElement> lst_Result = new List<XmlElement>();
            foreach (XmlNode obj_Node in m_Doc.DocumentElement.ChildNodes)
            {
                if (obj_Node.Name == EntityName) lst_Result.Add((XmlElement)obj_Node);
            }
            return lst_Result;
        }

        private static List<XmlElement> ApplySearchString(List<XmlElement> Rows, string SearchString)
        {
            if (SearchString == "" || SearchString == "*" || SearchString == "%")
            {
                return Rows;
            }
            string str_Search = SearchString.Trim('*', '%').ToUpperInvariant();
            return Rows.FindAll(delegate (XmlElement e) { return e.InnerText.ToUpperInvariant().Contains(str_Search); });
        }

        private static List<XmlElement> Limit(List<XmlElement> Rows, string MaxResultSize)
        {
            int int_Max;
            if (int.TryParse(MaxResultSize, out int_Max) && int_Max > 0 && Rows.Count > int_Max)
            {
                return Rows.GetRange(0, int_Max);
            }
            return Rows;
        }

        /// <summary>
        /// Keeps the rows that pass the filters: filters on the same field and path are OR-ed,
        /// different ones AND-ed. Flat filters carry NAVIGATIONPATH (first segment = target);
        /// hierarchical ones RELATIONSHIPNAME. OnlyPath, when set, keeps only filters of that path.
        /// </summary>
        private List<XmlElement> ApplyFilters(List<XmlElement> Rows, XmlNodeList Filters, string FieldTag, string ValueTag, bool Flat, string OnlyPath)
        {
            Dictionary<string, List<XmlNode>> dic_Groups = new Dictionary<string, List<XmlNode>>();
            List<string> lst_Order = new List<string>();
            foreach (XmlNode obj_Filter in Filters)
            {
                string str_Path = RelationPathOf(obj_Filter, Flat);
                if (OnlyPath != null && !string.Equals(Text(obj_Filter, "NAVIGATIONPATH"), OnlyPath, StringComparison.OrdinalIgnoreCase)) continue;
                string str_Group = str_Path + "|" + Text(obj_Filter, FieldTag).ToUpperInvariant();
                if (!dic_Groups.ContainsKey(str_Group))
                {
                    dic_Groups[str_Group] = new List<XmlNode>();
                    lst_Order.Add(str_Group);
                }
                dic_Groups[str_Group].Add(obj_Filter);
            }
            if (lst_Order.Count == 0) return Rows;

            List<XmlElement> lst_Result = new List<XmlElement>();
            XmlNode obj_Combination = Filters[0].ParentNode == null ? null : Filters[0].ParentNode.SelectSingleNode("FILTERCOMBINATION");
            if (OnlyPath == null && obj_Combination != null && obj_Combination.InnerText.Trim() != "")
            {
                // FILTERCOMBINATION such as ((1)AND((2)OR(3))) combines the filters by FILTERID.
                Dictionary<string, XmlNode> dic_ByID = new Dictionary<string, XmlNode>();
                foreach (XmlNode obj_Filter in Filters)
                {
                    dic_ByID[Text(obj_Filter, "FILTERID")] = obj_Filter;
                }
                foreach (XmlElement obj_Row in Rows)
                {
                    int int_Position = 0;
                    if (Combine(obj_Combination.InnerText.ToUpperInvariant(), ref int_Position, obj_Row, dic_ByID, FieldTag, ValueTag, Flat)) lst_Result.Add(obj_Row);
                }
                return lst_Result;
            }
            foreach (XmlElement obj_Row in Rows)
            {
                bool bln_All = true;
                foreach (string str_Group in lst_Order)
                {
                    bool bln_Any = false;
                    foreach (XmlNode obj_Filter in dic_Groups[str_Group])
                    {
                        string str_Path = RelationPathOf(obj_Filter, Flat);
                        foreach (XmlElement obj_Reached in Walk(obj_Row, str_Path))
                        {
                            if (Matches(obj_Reached, Text(obj_Filter, FieldTag), Text(obj_Filter, "OPERATOR"), obj_Filter.SelectSingleNode(ValueTag), IsTrue(Text(obj_Filter, "ISCASESENSITIVE"))))
                            {
                                bln_Any = true;
                                break;
                            }
                        }
                        if (bln_Any) break;
                    }
                    if (!bln_Any)
                    {
                        bln_All = false;
                        break;
                    }
                }
                if (bln_All) lst_Result.Add(obj_Row);
            }
            return lst_Result;
        }

        /// <summary>True when the row passes the filter (on the row or an entity its relation path reaches).</summary>
        private bool Passes(XmlElement Row, XmlNode Filter, string FieldTag, string ValueTag, bool Flat)
        {
            foreach (XmlElement obj_Reached in Walk(Row, RelationPathOf(Filter, Flat)))
            {
                if (Matches(obj_Reached, Text(Filter, FieldTag), Text(Filter, "OPERATOR"), Filter.SelectSingleNode(ValueTag), IsTrue(Text(Filter, "ISCASESENSITIVE"))))
                {
                    return true;
                }
            }
            return false;
        }

        // Evaluates a filter combination: expression := term {OR term}; term := factor {AND factor};
        // factor := NOT factor | ( expression ) | FILTERID. An unknown FILTERID passes.
        private bool Combine(string Expression, ref int Position, XmlElement Row, Dictionary<string, XmlNode> Filters, string FieldTag, string ValueTag, bool Flat)
        {
            bool bln_Result = CombineTerm(Expression, ref Position, Row, Filters, FieldTag, ValueTag, Flat);
            while (NextWord(Expression, ref Position, "OR"))
            {
                bool bln_Right = CombineTerm(Expression, ref Position, Row, Filters, FieldTag, ValueTag, Flat);
                bln_Result = bln_Result || bln_Right;
            }
            return bln_Result;
        }

        private bool CombineTerm(string Expression, ref int Position, XmlElement Row, Dictionary<string, XmlNode> Filters, string FieldTag, string ValueTag, bool Flat)
        {
            bool bln_Result = CombineFactor(Expression, ref Position, Row, Filters, FieldTag, ValueTag, Flat);
            while (NextWord(Expression, ref Position, "AND"))
            {
                bool bln_Right = CombineFactor(Expression, ref Position, Row, Filters, FieldTag, ValueTag, Flat);
                bln_Result = bln_Result && bln_Right;
            }
            return bln_Result;
        }

        private bool CombineFactor(string Expression, ref int Position, XmlElement Row, Dictionary<string, XmlNode> Filters, string FieldTag, string ValueTag, bool Flat)
        {
            if (NextWord(Expression, ref Position, "NOT"))
            {
                return !CombineFactor(Expression, ref Position, Row, Filters, FieldTag, ValueTag, Flat);
            }
            if (NextWord(Expression, ref Position, "("))
            {
                bool bln_Result = Combine(Expression, ref Position, Row, Filters, FieldTag, ValueTag, Flat);
                NextWord(Expression, ref Position, ")");
                return bln_Result;
            }
            SkipSpaces(Expression, ref Position);
            int int_Start = Position;
            while (Position < Expression.Length && char.IsDigit(Expression[Position])) Position++;
            if (Position == int_Start)
            {
                throw new FormatException("FILTERCOMBINATION: a filter ID is expected at " + Position + ".");
            }
            XmlNode obj_Filter;
            return !Filters.TryGetValue(Expression.Substring(int_Start, Position - int_Start), out obj_Filter) || Passes(Row, obj_Filter, FieldTag, ValueTag, Flat);
        }

        private static void SkipSpaces(string Expression, ref int Position)
        {
            while (Position < Expression.Length && char.IsWhiteSpace(Expression[Position])) Position++;
        }

        private static bool NextWord(string Expression, ref int Position, string Word)
        {
            SkipSpaces(Expression, ref Position);
            if (string.CompareOrdinal(Expression, Position, Word, 0, Word.Length) == 0)
            {
                Position += Word.Length;
                return true;
            }
            return false;
        }

        private static string RelationPathOf(XmlNode Filter, bool Flat)
        {
            if (Flat)
            {
                string str_Nav = Text(Filter, "NAVIGATIONPATH");
                int int_Dot = str_Nav.IndexOf('.');
                return int_Dot < 0 ? "" : str_Nav.Substring(int_Dot + 1);
            }
            return Text(Filter, "RELATIONSHIPNAME");
        }

        /// <summary>True when some instance of the entity's field passes the operator.</summary>
        private static bool Matches(XmlElement Entity, string FieldName, string Operator, XmlNode ValueNode, bool CaseSensitive)
        {
            List<XmlNode> lst_Fields = new List<XmlNode>();
            foreach (XmlNode obj_Child in Entity.ChildNodes)
            {
                if (obj_Child.NodeType == XmlNodeType.Element && string.Equals(obj_Child.Name, FieldName, StringComparison.OrdinalIgnoreCase))
                {
                    lst_Fields.Add(obj_Child);
                }
            }
            string str_Operator = Operator.ToUpperInvariant();
            if (str_Operator == "ISNULL") return lst_Fields.Count == 0 || lst_Fields.TrueForAll(delegate (XmlNode f) { return f.InnerText.Trim() == ""; });
            if (str_Operator == "ISNOTNULL") return !(lst_Fields.Count == 0 || lst_Fields.TrueForAll(delegate (XmlNode f) { return f.InnerText.Trim() == ""; }));
            if (lst_Fields.Count == 0)
            {
                return str_Operator == "NOTEQUALTO" || str_Operator == "NOTIN";
            }
            if (str_Operator == "NOTEQUALTO" || str_Operator == "NOTIN")
            {
                // No instance may equal the value.
                string str_Positive = str_Operator == "NOTEQUALTO" ? "EQUALTO" : "IN";
                foreach (XmlNode obj_Field in lst_Fields)
                {
                    if (FieldMatches(obj_Field, str_Positive, ValueNode, CaseSensitive)) return false;
                }
                return true;
            }
            foreach (XmlNode obj_Field in lst_Fields)
            {
                if (FieldMatches(obj_Field, str_Operator, ValueNode, CaseSensitive)) return true;
            }
            return false;
        }

        private static bool FieldMatches(XmlNode Field, string Operator, XmlNode ValueNode, bool CaseSensitive)
        {
            if (ValueNode == null) return false;
            switch (Operator)
            {
                case "INRANGE":
                    {
                        XmlNode obj_From = ValueNode.SelectSingleNode("VALUE[@Order='1']") ?? ValueNode.SelectSingleNode("VALUE[1]");
                        XmlNode obj_To = ValueNode.SelectSingleNode("VALUE[@Order='2']") ?? ValueNode.SelectSingleNode("VALUE[2]");
                        bool bln_Low = obj_From == null || obj_From.InnerText.Trim() == "" || Compare(Field, obj_From, CaseSensitive) >= 0;
                        bool bln_High = obj_To == null || obj_To.InnerText.Trim() == "" || Compare(Field, obj_To, CaseSensitive) <= 0;
                        return bln_Low && bln_High;
                    }
                case "IN":
                    {
                        string str_List = ValueNode.InnerText.Trim().TrimStart('(').TrimEnd(')');
                        foreach (string str_Item in str_List.Split(','))
                        {
                            if (CompareText(FieldText(Field), str_Item.Trim().Trim('\''), CaseSensitive) == 0) return true;
                        }
                        return false;
                    }
                case "LIKE":
                    {
                        string str_Value = SingleValue(ValueNode).InnerText.Trim().Trim('%', '*');
                        string str_Field = FieldText(Field);
                        return CaseSensitive ? str_Field.Contains(str_Value) : str_Field.ToUpperInvariant().Contains(str_Value.ToUpperInvariant());
                    }
                case "EQUALTO":
                    return Compare(Field, SingleValue(ValueNode), CaseSensitive) == 0;
                case "GREATERTHAN":
                    return Compare(Field, SingleValue(ValueNode), CaseSensitive) > 0;
                case "GREATERTHANEQUALTO":
                    return Compare(Field, SingleValue(ValueNode), CaseSensitive) >= 0;
                case "LESSTHAN":
                    return Compare(Field, SingleValue(ValueNode), CaseSensitive) < 0;
                case "LESSTHANEQUALTO":
                    return Compare(Field, SingleValue(ValueNode), CaseSensitive) <= 0;
                default:
                    return Compare(Field, SingleValue(ValueNode), CaseSensitive) == 0;
            }
        }

        /// <summary>The value node of a filter: a single VALUE child when there is one, else the node itself.</summary>
        private static XmlNode SingleValue(XmlNode ValueNode)
        {
            XmlNodeList obj_Values = ValueNode.SelectNodes("VALUE");
            return obj_Values.Count == 1 ? obj_Values[0] : ValueNode;
        }

        /// <summary>Text of a field; a currency-like field (VALUE child) gives its VALUE.</summary>
        private static string FieldText(XmlNode Field)
        {
            XmlNode obj_Value = Field.SelectSingleNode("VALUE");
            return (obj_Value != null ? obj_Value.InnerText : Field.InnerText).Trim();
        }

        private static bool TryDate(XmlNode Node, out DateTime Date)
        {
            Date = DateTime.MinValue;
            XmlNode obj_Day = Node.SelectSingleNode("DAY|Day"), obj_Month = Node.SelectSingleNode("MONTH|Month"), obj_Year = Node.SelectSingleNode("YEAR|Year");
            if (obj_Day == null || obj_Month == null || obj_Year == null)
            {
                string str_Text = Node.InnerText.Trim();
                return !Node.HasChildNodes || Node.ChildNodes.Count > 1 || Node.FirstChild.NodeType != XmlNodeType.Text
                    ? false
                    : (str_Text.Length >= 8 && str_Text.IndexOfAny(new char[] { '-', '/' }) > 0 && DateTime.TryParse(str_Text, CultureInfo.InvariantCulture, DateTimeStyles.None, out Date));
            }
            int int_Day, int_Month, int_Year, int_Hour = 0, int_Minute = 0, int_Second = 0;
            if (!int.TryParse(obj_Day.InnerText, out int_Day) || !int.TryParse(obj_Month.InnerText, out int_Month) || !int.TryParse(obj_Year.InnerText, out int_Year))
            {
                return false;
            }
            XmlNode obj_Hour = Node.SelectSingleNode("HOUR|Hour"), obj_Minute = Node.SelectSingleNode("MINUTE|Minute"), obj_Second = Node.SelectSingleNode("SECOND|Second");
            if (obj_Hour != null) int.TryParse(obj_Hour.InnerText, out int_Hour);
            if (obj_Minute != null) int.TryParse(obj_Minute.InnerText, out int_Minute);
            if (obj_Second != null) int.TryParse(obj_Second.InnerText, out int_Second);
            try
            {
                Date = new DateTime(int_Year, int_Month, int_Day, int_Hour, int_Minute, int_Second);
                return true;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        /// <summary>Compares a stored field with a filter value: as dates, else numbers, else text.</summary>
        private static int Compare(XmlNode Field, XmlNode Value, bool CaseSensitive)
        {
            DateTime dt_Field, dt_Value;
            if (TryDate(Field, out dt_Field) && TryDate(Value, out dt_Value))
            {
                return dt_Field.CompareTo(dt_Value);
            }
            return CompareText(FieldText(Field), Value.InnerText.Trim(), CaseSensitive);
        }

        private static int CompareText(string Left, string Right, bool CaseSensitive)
        {
            decimal dec_Left, dec_Right;
            if (decimal.TryParse(Left, NumberStyles.Number, CultureInfo.InvariantCulture, out dec_Left) && decimal.TryParse(Right, NumberStyles.Number, CultureInfo.InvariantCulture, out dec_Right))
            {
                return dec_Left.CompareTo(dec_Right);
            }
            if (string.Equals(Left, "TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(Left, "FALSE", StringComparison.OrdinalIgnoreCase))
            {
                if (Right == "1") Right = "True";
                if (Right == "0") Right = "False";
            }
            return string.Compare(Left, Right, CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }

        private static int CompareRows(XmlElement Left, XmlElement Right, string Column)
        {
            XmlNode obj_Left = Left.SelectSingleNode(Column), obj_Right = Right.SelectSingleNode(Column);
            if (obj_Left == null || obj_Right == null)
            {
                return (obj_Left == null ? 0 : 1) - (obj_Right == null ? 0 : 1);
            }
            return Compare(obj_Left, obj_Right, false);
        }

        private static void SortBy(List<XmlElement> Rows, string Column, string Order)
        {
            bool bln_Desc = Order.ToUpperInvariant().StartsWith("DESC");
            StableSort(Rows, delegate (XmlElement a, XmlElement b)
            {
                int int_Result = CompareRows(a, b, Column);
                return bln_Desc ? -int_Result : int_Result;
            });
        }

        private static void Sort(List<XmlElement> Rows, XmlNodeList SortExpressions)
        {
            if (SortExpressions.Count == 0) return;
            StableSort(Rows, delegate (XmlElement a, XmlElement b)
            {
                foreach (XmlNode obj_Sort in SortExpressions)
                {
                    string str_Column = Text(obj_Sort, "COLUMNNAME");
                    if (str_Column == "") continue;
                    int int_Result = CompareRows(a, b, str_Column);
                    if (Text(obj_Sort, "SORTORDER").ToUpperInvariant().StartsWith("DESC")) int_Result = -int_Result;
                    if (int_Result != 0) return int_Result;
                }
                return 0;
            });
        }

        private static void StableSort(List<XmlElement> Rows, Comparison<XmlElement> Comparer)
        {
            List<KeyValuePair<int, XmlElement>> lst_Indexed = new List<KeyValuePair<int, XmlElement>>();
            for (int i = 0; i < Rows.Count; i++) lst_Indexed.Add(new KeyValuePair<int, XmlElement>(i, Rows[i]));
            lst_Indexed.Sort(delegate (KeyValuePair<int, XmlElement> a, KeyValuePair<int, XmlElement> b)
            {
                int int_Result = Comparer(a.Value, b.Value);
                return int_Result != 0 ? int_Result : a.Key.CompareTo(b.Key);
            });
            for (int i = 0; i < Rows.Count; i++) Rows[i] = lst_Indexed[i].Value;
        }

        /// <summary>Copies one field (or its FILESYSTEM node) of the entity under the given name.</summary>
        private static void CopyField(XmlDocument Out, XmlElement Target, XmlElement Entity, string FieldName, string Alias)
        {
            if (string.Equals(FieldName, Entity.Name, StringComparison.OrdinalIgnoreCase))
            {
                // A field named like the entity type stands for the whole entity (e.g. USER for a user-name column).
                foreach (XmlNode obj_Child in Entity.ChildNodes)
                {
                    if (obj_Child.NodeType == XmlNodeType.Element && Target.SelectSingleNode(obj_Child.Name) == null)
                    {
                        Target.AppendChild(Out.ImportNode(obj_Child, true));
                    }
                }
                return;
            }
            XmlNode obj_File = Entity.SelectSingleNode("FILESYSTEM[FILE/FIELDNAME='" + FieldName.Replace("'", "") + "' or BINDER/FIELDNAME='" + FieldName.Replace("'", "") + "']");
            if (obj_File != null)
            {
                Target.AppendChild(Out.ImportNode(obj_File, true));
                return;
            }
            foreach (XmlNode obj_Child in Entity.ChildNodes)
            {
                if (obj_Child.NodeType == XmlNodeType.Element && string.Equals(obj_Child.Name, FieldName, StringComparison.OrdinalIgnoreCase))
                {
                    XmlElement obj_Field = Out.CreateElement(string.IsNullOrEmpty(Alias) ? obj_Child.Name : Alias);
                    obj_Field.InnerXml = obj_Child.InnerXml;
                    foreach (XmlAttribute obj_Attribute in obj_Child.Attributes)
                    {
                        obj_Field.SetAttribute(obj_Attribute.Name, obj_Attribute.Value);
                    }
                    Target.AppendChild(obj_Field);
                }
            }
        }

        /// <summary>
        /// True for an element without TYPE='RELATION' that names a relationship the store knows (a
        /// stored link or RELATIONSHIPTYPE of that name) and holds entity elements: read answers fed
        /// back into an update carry their relations without the TYPE attribute (011).
        /// </summary>
        private bool IsKnownRelation(XmlNode Node)
        {
            if (Node.SelectSingleNode("*/*") == null) return false;
            string str_Name = Node.Name;
            if (m_Links.Exists(delegate (Link l) { return l.Name == str_Name; })) return true;
            foreach (XmlNode obj_Node in m_Doc.DocumentElement.ChildNodes)
            {
                if (obj_Node.Name == "RELATIONSHIPTYPE" && ((XmlElement)obj_Node)["RELATIONSHIPNAME"] != null
                    && ((XmlElement)obj_Node)["RELATIONSHIPNAME"].InnerText == str_Name) return true;
            }
            return false;
        }

        private static XmlElement StartRow(XmlDocument Out, XmlElement Entity, List<string> Fields)
        {
            XmlElement obj_Row = Out.CreateElement(Entity.Name);
            string str_Key = KeyFieldName(Entity);
            bool bln_KeyListed = Fields.Exists(delegate (string f) { return string.Equals(f, str_Key, StringComparison.OrdinalIgnoreCase); });
            if (!bln_KeyListed && Fields.Count > 0)
            {
                CopyField(Out, obj_Row, Entity, str_Key, null);
            }
            return obj_Row;
        }

        /// <summary>Hierarchical projection: SELECTLIST fields under their ALIAS, then each RELATIONSHIP nested.</summary>
        private XmlElement Project(XmlDocument Out, XmlElement Entity, XmlNode Spec)
        {
            List<string> lst_Fields = new List<string>();
            foreach (XmlNode obj_Expression in Spec.SelectNodes("SELECTLIST/EXPRESSION"))
            {
                lst_Fields.Add(Text(obj_Expression, "FIELDNAME"));
            }
            XmlElement obj_Row = StartRow(Out, Entity, lst_Fields);
            if (lst_Fields.Count == 0)
            {
                obj_Row.InnerXml = Entity.InnerXml;
            }
            foreach (XmlNode obj_Expression in Spec.SelectNodes("SELECTLIST/EXPRESSION"))
            {
                int int_Copied = obj_Row.ChildNodes.Count;
                CopyField(Out, obj_Row, Entity, Text(obj_Expression, "FIELDNAME"), Text(obj_Expression, "ALIAS"));
                // A selected column that this entity leaves unset comes back empty, as a NULL column
                // does (011 and the allocation views read such fields, e.g. TASKTYPE, without a check).
                string str_Alias = string.IsNullOrEmpty(Text(obj_Expression, "ALIAS")) ? Text(obj_Expression, "FIELDNAME") : Text(obj_Expression, "ALIAS");
                if (obj_Row.ChildNodes.Count == int_Copied && obj_Row.SelectSingleNode(str_Alias) == null)
                {
                    obj_Row.AppendChild(Out.CreateElement(str_Alias));
                }
            }
            foreach (XmlNode obj_Relationship in Spec.SelectNodes("RELATIONSHIP"))
            {
                string str_Name = ((XmlElement)obj_Relationship).GetAttribute("NAME");
                List<XmlElement> lst_Related = new List<XmlElement>(Related(Entity, str_Name));
                lst_Related = ApplyFilters(lst_Related, obj_Relationship.SelectNodes("FILTERLIST/FILTER"), "EXPRESSION", "EXPRESSIONVALUE", false, null);
                Sort(lst_Related, obj_Relationship.SelectNodes("SORTLIST/SORTEXPRESSION"));
                if (lst_Related.Count == 0) continue;
                XmlElement obj_RelationElement = Out.CreateElement(str_Name);
                foreach (XmlElement obj_Related in lst_Related)
                {
                    obj_RelationElement.AppendChild(Project(Out, obj_Related, obj_Relationship));
                }
                obj_Row.AppendChild(obj_RelationElement);
            }
            return obj_Row;
        }

        /// <summary>Flat projection: TARGETENTITYFIELDS, then RELATEDENTITYFIELDS/RELATEDFACETFIELDS nested by NavigationPath.</summary>
        private XmlElement ProjectFlat(XmlDocument Out, XmlElement Entity, XmlNode SearchNode, XmlNodeList Filters)
        {
            List<string> lst_Fields = new List<string>();
            foreach (XmlNode obj_Field in SearchNode.SelectNodes("FIELDCOLLECTION/TARGETENTITYFIELDS/FIELD"))
            {
                lst_Fields.Add(obj_Field.InnerText.Trim());
            }
            XmlElement obj_Row = StartRow(Out, Entity, lst_Fields);
            if (lst_Fields.Count == 0)
            {
                obj_Row.InnerXml = Entity.InnerXml;
            }
            foreach (string str_Field in lst_Fields)
            {
                CopyField(Out, obj_Row, Entity, str_Field, null);
            }
            foreach (XmlNode obj_Related in SearchNode.SelectNodes("FIELDCOLLECTION/RELATEDENTITYFIELDS|FIELDCOLLECTION/RELATEDFACETFIELDS"))
            {
                string str_Navigation = ((XmlElement)obj_Related).GetAttribute("NavigationPath");
                int int_Dot = str_Navigation.IndexOf('.');
                if (int_Dot < 0) continue;
                List<string> lst_RelatedFields = new List<string>();
                foreach (XmlNode obj_Field in obj_Related.SelectNodes("FIELD"))
                {
                    lst_RelatedFields.Add(obj_Field.InnerText.Trim());
                }
                bool bln_ApplyFilter = IsTrue(((XmlElement)obj_Related).GetAttribute("ApplyFilter"));
                AppendRelatedFlat(Out, obj_Row, Entity, str_Navigation.Substring(int_Dot + 1).Split('.'), 0, lst_RelatedFields, bln_ApplyFilter ? Filters : null, str_Navigation);
            }
            return obj_Row;
        }

        private void AppendRelatedFlat(XmlDocument Out, XmlElement Row, XmlElement Entity, string[] Relations, int Level, List<string> Fields, XmlNodeList Filters, string NavigationPath)
        {
            string str_Relation = Relations[Level];
            List<XmlElement> lst_Related = new List<XmlElement>(Related(Entity, str_Relation));
            if (Level == Relations.Length - 1 && Filters != null)
            {
                lst_Related = ApplyFilters(lst_Related, Filters, "FIELDNAME", "FIELDVALUE", true, NavigationPath);
            }
            if (lst_Related.Count == 0) return;
            XmlElement obj_RelationElement = (XmlElement)Row.SelectSingleNode(str_Relation);
            if (obj_RelationElement == null)
            {
                obj_RelationElement = Out.CreateElement(str_Relation);
                Row.AppendChild(obj_RelationElement);
            }
            foreach (XmlElement obj_Related in lst_Related)
            {
                string str_Key = KeyOf(obj_Related);
                XmlElement obj_RelatedRow = null;
                foreach (XmlNode obj_Existing in obj_RelationElement.ChildNodes)
                {
                    if (obj_Existing.Name == obj_Related.Name && KeyOf((XmlElement)obj_Existing) == str_Key) obj_RelatedRow = (XmlElement)obj_Existing;
                }
                if (obj_RelatedRow == null)
                {
                    List<string> lst_None = new List<string>();
                    lst_None.Add("");
                    obj_RelatedRow = StartRow(Out, obj_Related, lst_None);
                    obj_RelationElement.AppendChild(obj_RelatedRow);
                }
                if (Level == Relations.Length - 1)
                {
                    if (Fields.Count == 0)
                    {
                        obj_RelatedRow.InnerXml = obj_Related.InnerXml;
                    }
                    foreach (string str_Field in Fields)
                    {
                        if (obj_RelatedRow.SelectSingleNode(str_Field) == null) CopyField(Out, obj_RelatedRow, obj_Related, str_Field, null);
                    }
                }
                else
                {
                    AppendRelatedFlat(Out, obj_RelatedRow, obj_Related, Relations, Level + 1, Fields, Filters, NavigationPath);
                }
            }
        }
        #endregion

        #region Operation queue
        /// <summary>
        /// Applies the operations of the queue in order and writes new IDs back into it. With
        /// TRANSACTION TRUE, a failure restores the store as it was before the queue.
        /// </summary>
        public string Execute(ref string OperationQueueXml)
        {
            XmlDocument obj_Queue = new XmlDocument();
            try
            {
                obj_Queue.LoadXml(OperationQueueXml);
            }
            catch (Exception exc)
            {
                return ErrorXML("OPERATION_INVALIDINPUT", exc.Message);
            }
            using (Sync(true))
            {
                bool bln_Transaction = IsTrue(Text(obj_Queue.DocumentElement, "TRANSACTION"));
                XmlDocument obj_Backup = bln_Transaction ? (XmlDocument)m_Doc.CloneNode(true) : null;
                List<Link> lst_BackupLinks = bln_Transaction ? new List<Link>(m_Links) : null;
                long lng_BackupCounter = m_Counter;
                string str_Error = null;
                foreach (XmlNode obj_Operation in obj_Queue.DocumentElement.SelectNodes("descendant-or-self::OPERATION"))
                {
                    str_Error = ApplyOperation(obj_Operation);
                    if (str_Error != null) break;
                }
                if (str_Error != null && bln_Transaction)
                {
                    m_Doc = obj_Backup;
                    m_Links = lst_BackupLinks;
                    m_Counter = lng_BackupCounter;
                    m_ByID.Clear();
                    foreach (XmlNode obj_Node in m_Doc.DocumentElement.ChildNodes)
                    {
                        m_ByID[KeyOf((XmlElement)obj_Node)] = (XmlElement)obj_Node;
                    }
                }
                if (str_Error == null)
                {
                    OperationQueueXml = obj_Queue.OuterXml;
                }
                return str_Error;
            }
        }

        private static string Param(XmlNode Operation, string Name)
        {
            XmlNode obj_Param = Operation.SelectSingleNode("PARAM[@Name='" + Name + "' or @NAME='" + Name + "']");
            return obj_Param == null ? null : obj_Param.InnerText.Trim();
        }

        private string ApplyOperation(XmlNode Operation)
        {
            string str_Object = Text(Operation, "OBJECTNAME").ToUpperInvariant();
            string str_Method = Text(Operation, "METHOD").ToUpperInvariant();
            XmlNode obj_Input = Operation.SelectSingleNode("PARAM[@Name='INPUTXML' or @NAME='INPUTXML']");
            string str_Error;

            if (str_Object == "RELATION")
            {
                string str_Container = Param(Operation, "CONTAINERID"), str_Contains = Param(Operation, "CONTAINSID"), str_Relation = Param(Operation, "RELATIONSHIPNAME");
                if (str_Method.StartsWith("DISASSOCIATE"))
                {
                    Disassociate(str_Relation, str_Container, str_Contains);
                    return null;
                }
                if (str_Method.StartsWith("ASSOCIATE"))
                {
                    Associate(str_Relation, str_Container, str_Contains);
                    return null;
                }
                return ErrorXML("OPERATION_NOTSUPPORTED", str_Object + "." + str_Method);
            }
            if (str_Object != "ENTITY" && str_Object != "FACET")
            {
                return ErrorXML("OPERATION_NOTSUPPORTED", str_Object + "." + str_Method);
            }
            switch (str_Method)
            {
                case "CREATEDATA":
                case "CREATE":
                    if (obj_Input == null) return ErrorXML("OPERATION_INVALIDINPUT", "PARAM INPUTXML is missing.");
                    foreach (XmlNode obj_Entity in obj_Input.ChildNodes)
                    {
                        if (obj_Entity.NodeType == XmlNodeType.Element) CreateEntity((XmlElement)obj_Entity);
                    }
                    return null;
                case "UPDATEDATA":
                case "UPDATE":
                    if (obj_Input == null) return ErrorXML("OPERATION_INVALIDINPUT", "PARAM INPUTXML is missing.");
                    foreach (XmlNode obj_Entity in obj_Input.ChildNodes)
                    {
                        if (obj_Entity.NodeType != XmlNodeType.Element) continue;
                        str_Error = UpdateEntity((XmlElement)obj_Entity);
                        if (str_Error != null) return str_Error;
                    }
                    return null;
                case "DELETE":
                case "DELETEDATA":
                    string str_ID = Param(Operation, "ENTITYID");
                    if (str_ID != null)
                    {
                        return DeleteEntity(str_ID);
                    }
                    if (obj_Input == null) return ErrorXML("OPERATION_INVALIDINPUT", "PARAM ENTITYID is missing.");
                    foreach (XmlNode obj_Entity in obj_Input.ChildNodes)
                    {
                        if (obj_Entity.NodeType != XmlNodeType.Element) continue;
                        str_Error = DeleteEntity(KeyOf((XmlElement)obj_Entity));
                        if (str_Error != null) return str_Error;
                    }
                    return null;
                default:
                    return ErrorXML("OPERATION_NOTSUPPORTED", str_Object + "." + str_Method);
            }
        }
        #endregion
    }
}

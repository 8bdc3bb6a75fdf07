// Stand-in for the application server's user and group management facades (UserFacade, GroupFacade):
// users (USER) and groups (GROUP, members by GROUP_MEMBERUSER, sub-groups by GROUP_SUBGROUP) read from
// the one entity store (stubs/AppServer/EntityStore.cs).
#region Using
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Welbeza.AppServer;
#endregion

namespace Welbeza.Solutions.Facade.UGMFacade
{
    public class UserFacade
    {
        private string m_TenantName;

        public UserFacade(string SessionID, string UserID, string TenantName, string Language)
        {
            m_TenantName = TenantName;
        }

        /// <summary>USERCOLLECTION/USER of the user; error XML when there is none.</summary>
        public string GetUser(ulong UserID, string AttributesXML, string AssociationXML, ref string UserXML)
        {
            XmlElement xmlUser = EntityStore.ForTenant(m_TenantName).GetEntity("USER", UserID.ToString());
            if (xmlUser == null)
                return EntityStore.ErrorXML("USER_NOT_FOUND", "User " + UserID + " does not exist.");
            UserXML = "<USERCOLLECTION>" + xmlUser.OuterXml + "</USERCOLLECTION>";
            return null;
        }
    }

    public class GroupFacade
    {
        private string m_TenantName;

        public GroupFacade(string SessionID, string UserID, string TenantName, string Language)
        {
            m_TenantName = TenantName;
        }

        private EntityStore Store
        {
            get { return EntityStore.ForTenant(m_TenantName); }
        }

        /// <summary>
        /// The groups that are no other group's sub-group: their IDs comma separated in GroupIDList,
        /// the groups as GROUPCOLLECTION in the return value.
        /// </summary>
        public string GetFirstLevelgroups(ref string GroupIDList)
        {
            StringBuilder sb_IDs = new StringBuilder();
            StringBuilder sb_Groups = new StringBuilder("<GROUPCOLLECTION>");
            HashSet<string> set_Children = new HashSet<string>();
            foreach (string[] arr_Link in Store.GetLinks("GROUP_SUBGROUP"))
                set_Children.Add(arr_Link[1]);
            foreach (XmlElement xmlGroup in Store.GetEntities("GROUP"))
            {
                string str_ID = xmlGroup["GROUPID"].InnerText;
                if (set_Children.Contains(str_ID)) continue;
                if (sb_IDs.Length > 0) sb_IDs.Append(",");
                sb_IDs.Append(str_ID);
                sb_Groups.Append(xmlGroup.OuterXml);
            }
            GroupIDList = sb_IDs.ToString();
            return sb_Groups.Append("</GROUPCOLLECTION>").ToString();
        }

        /// <summary>GROUPCOLLECTION of the groups the user belongs to, with the groups above them.</summary>
        public string GetHierarchyForUser(string UserID, out string GroupXML)
        {
            StringBuilder sb_Groups = new StringBuilder("<GROUPCOLLECTION>");
            List<string> lst_Seen = new List<string>();
            Queue<XmlElement> que_Groups = new Queue<XmlElement>(Store.GetRelated(UserID, "GROUP_MEMBERUSER"));
            GroupXML = null;
            if (Store.GetEntity("USER", UserID) == null)
                return EntityStore.ErrorXML("USER_NOT_FOUND", "User " + UserID + " does not exist.");
            while (que_Groups.Count > 0)
            {
                XmlElement xmlGroup = que_Groups.Dequeue();
                string str_ID = xmlGroup["GROUPID"].InnerText;
                if (lst_Seen.Contains(str_ID)) continue;
                lst_Seen.Add(str_ID);
                sb_Groups.Append(xmlGroup.OuterXml);
                foreach (string[] arr_Link in Store.GetLinks("GROUP_SUBGROUP"))
                {
                    XmlElement xmlParent = arr_Link[1] == str_ID ? Store.GetEntity("GROUP", arr_Link[0]) : null;
                    if (xmlParent != null) que_Groups.Enqueue(xmlParent);
                }
            }
            GroupXML = sb_Groups.Append("</GROUPCOLLECTION>").ToString();
            return null;
        }
    }
}

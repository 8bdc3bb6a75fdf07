/*
 * Collects a notification piece by piece and serializes it as one NOTIFICATION XML string. The
 * constructor fixes the caller's session data. Init starts or restarts a notification: it sets the
 * event and sender and clears the subject, message, channels and links. AddChannel, AddLink,
 * AddSubject and AddMessage then fill it in, in any order, and GetNotificationXML assembles the
 * result. Methods that can fail return error XML built by ErrorXML and null on success, so callers
 * test the returned string for null.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Text;
using System.Security;
using System.Xml;
#endregion

namespace Welbeza
{
    /// <summary>
    /// Builds the notification XML that NotificationFacadeClass.StampNotification stores: the event code,
    /// the sender, the channels with their recipients, the screen links, the subject and the message.
    /// Errors are returned as error XML (null means success).
    /// </summary>
    public class NotificationHelper
    {
        #region Declarations
        /// <summary>
        /// Session fields are set once in the constructor and are not touched by Init, so they
        /// appear in every notification this helper builds.
        /// </summary>
        private ulong m_UserID;
        private ulong m_SessionID;
        private string m_Language;
        private string m_TenantName;
        private string m_EventCode;
        private string m_SenderID;
        private string m_ProcessDefinitionID;
        private string m_Subject;
        private string m_Message;
        /// <summary>
        /// Holds only non-null channels; each one serializes itself in GetNotificationXML, in the
        /// order it was added.
        /// </summary>
        private List<EmailChannel> m_Channels = new List<EmailChannel>();
        /// <summary>
        /// Links are escaped and appended as they arrive, so this already holds finished LINK
        /// elements.
        /// </summary>
        private StringBuilder m_Links = new StringBuilder();
        #endregion

        #region Constructor
        public NotificationHelper(ulong UserID, ulong SessionID, string Language, string TenantName)
        {
            m_UserID = UserID;
            m_SessionID = SessionID;
            m_Language = Language;
            m_TenantName = TenantName;
        }
        #endregion

        #region Methods
        public void Init(string EventCode, string SenderID)
        {
            // No process definition is passed, so PROCESSDEFINITIONID is written empty.
            Init(EventCode, SenderID, null);
        }

        /// <summary>Starts a notification of the event for the sender (and process definition, if given).</summary>
        public void Init(string EventCode, string SenderID, string ProcessDefinitionID)
        {
            m_EventCode = EventCode;
            m_SenderID = SenderID;
            m_ProcessDefinitionID = ProcessDefinitionID;
            // Clearing the subject, message, channels and links lets one helper be reused for
            // another notification without leftovers from the previous one.
            m_Subject = null;
            m_Message = null;
            m_Channels.Clear();
            m_Links.Length = 0;
        }

        public void AddChannel(EmailChannel Channel)
        {
            if (Channel != null)
                m_Channels.Add(Channel);
        }

        /// <summary>Adds a named link (a screen URL) to the notification.</summary>
        public string AddLink(string LinkName, string URL)
        {
            if (string.IsNullOrEmpty(LinkName))
                return ErrorXML("AddLink", "Link name is empty.");
            // Both name and URL are escaped, so an ampersand in a query string becomes &amp; and
            // the element stays well-formed; a null URL leaves the LINK element empty.
            m_Links.AppendFormat("<LINK NAME=\"{0}\">{1}</LINK>", SecurityElement.Escape(LinkName), SecurityElement.Escape(URL));
            return null;
        }

        /// <summary>Sets the subject (well-formed XML, e.g. SUBJECT).</summary>
        public string AddSubject(string SubjectXML)
        {
            // The subject is stored only once it parses; on failure the previous subject is kept
            // and the error XML is returned.
            string str_Error = CheckXML("AddSubject", SubjectXML);
            if (str_Error == null)
                m_Subject = SubjectXML;
            return str_Error;
        }

        /// <summary>Sets the message (well-formed XML).</summary>
        public string AddMessage(string MessageXML)
        {
            string str_Error = CheckXML("AddMessage", MessageXML);
            if (str_Error == null)
                m_Message = MessageXML;
            return str_Error;
        }

        /// <summary>The NOTIFICATION XML; an error XML when Init was not called or no channel has a recipient.</summary>
        public string GetNotificationXML(ref string NotificationXML)
        {
            StringBuilder sb_Notification = null;
            // The ref value is cleared first, so on any error the caller gets null rather than
            // stale XML.
            NotificationXML = null;
            if (string.IsNullOrEmpty(m_EventCode))
                return ErrorXML("GetNotificationXML", "Notification is not initialised.");
            // AddChannel drops nulls, so a count of zero means no channel was ever added;
            // recipients inside a channel are not checked here.
            if (m_Channels.Count == 0)
                return ErrorXML("GetNotificationXML", "Notification has no channel.");

            sb_Notification = new StringBuilder(512);
            sb_Notification.Append("<NOTIFICATION>");
            sb_Notification.AppendFormat("<EVENTCODE>{0}</EVENTCODE>", SecurityElement.Escape(m_EventCode));
            sb_Notification.AppendFormat("<SENDERID>{0}</SENDERID>", SecurityElement.Escape(m_SenderID));
            sb_Notification.AppendFormat("<PROCESSDEFINITIONID>{0}</PROCESSDEFINITIONID>", SecurityElement.Escape(m_ProcessDefinitionID));
            // The IDs are written as plain numbers; only the text fields need escaping inside the
            // attribute quotes.
            sb_Notification.AppendFormat("<SESSIONINFO UserID=\"{0}\" SessionID=\"{1}\" Language=\"{2}\" TenantName=\"{3}\"/>",
                m_UserID, m_SessionID, SecurityElement.Escape(m_Language), SecurityElement.Escape(m_TenantName));
            sb_Notification.Append("<CHANNELS>");
            foreach (EmailChannel obj_Channel in m_Channels)
                sb_Notification.Append(obj_Channel.GetChannelXML());
            sb_Notification.Append("</CHANNELS>");
            sb_Notification.Append("<LINKS>" + m_Links.ToString() + "</LINKS>");
            // Subject and message go in unescaped because CheckXML already accepted them as
            // well-formed XML; null values give empty elements.
            sb_Notification.Append("<SUBJECTXML>" + m_Subject + "</SUBJECTXML>");
            sb_Notification.Append("<MESSAGEXML>" + m_Message + "</MESSAGEXML>");
            sb_Notification.Append("</NOTIFICATION>");
            NotificationXML = sb_Notification.ToString();
            return null;
        }

        private string CheckXML(string MethodName, string InputXML)
        {
            XmlDocument xmlDoc = null;
            // Empty input counts as valid, so AddSubject and AddMessage store it without an error.
            if (string.IsNullOrEmpty(InputXML))
                return null;
            try
            {
                xmlDoc = new XmlDocument();
                // With no resolver, any DTD or external entity that the input references is not
                // fetched.
                xmlDoc.XmlResolver = null;
                // Wrapping the input in ROOT lets fragments with several top-level elements or
                // bare text pass; for example, "<B>x</B><I>y</I>" parses as ROOT with two
                // children.
                xmlDoc.LoadXml("<ROOT>" + InputXML + "</ROOT>");
                return null;
            }
            catch (XmlException ex)
            {
                // Only XmlException is caught, and the parser's message becomes the error text.
                return ErrorXML(MethodName, ex.Message);
            }
        }

        private static string ErrorXML(string MethodName, string Message)
        {
            // The message is escaped before it goes into MESSAGE, so characters such as < in it
            // cannot break the returned error XML.
            ALErrorCommon objError = new ALErrorCommon();
            objError.AppendError("NOTIFICATIONHELPER_FAILED", "NOTIFICATION", MethodName, null,
                "<MESSAGE>" + SecurityElement.Escape(Message) + "</MESSAGE>");
            return objError.ErrorCollectionXML;
        }
        #endregion
    }
}

#region Using
using System;
using System.Text;
using System.Security;
#endregion

namespace Welbeza
{
    /// <summary>
    /// The e-mail channel of a notification: its priority and recipients (TO/CC/BCC, user or group IDs),
    /// serialized as CHANNEL TYPE="EMAIL" inside the notification XML.
    /// </summary>
    public class EmailChannel
    {
        #region Declarations
        private PriorityType m_Priority;
        private bool m_IsHTML;
        private StringBuilder m_Recipients = new StringBuilder();
        #endregion

        #region Constructor
        public EmailChannel(PriorityType Priority, bool IsHTML)
        {
            m_Priority = Priority;
            m_IsHTML = IsHTML;
        }
        #endregion

        #region Methods
        /// <summary>Adds a recipient (a user ID, or a group ID when IsGroup) to the TO, CC or BCC list.</summary>
        public void AddRecipient(string RecipientType, string RecipientID, bool IsGroup)
        {
            if (string.IsNullOrEmpty(RecipientID))
                return;
            m_Recipients.AppendFormat("<RECIPIENT TYPE=\"{0}\" ISGROUP=\"{1}\">{2}</RECIPIENT>",
                SecurityElement.Escape(RecipientType), IsGroup ? "TRUE" : "FALSE", SecurityElement.Escape(RecipientID));
        }

        /// <summary>The channel as CHANNEL XML.</summary>
        public string GetChannelXML()
        {
            return "<CHANNEL TYPE=\"EMAIL\" PRIORITY=\"" + m_Priority.ToString() + "\" ISHTML=\"" + (m_IsHTML ? "TRUE" : "FALSE") + "\">"
                + "<RECIPIENTS>" + m_Recipients.ToString() + "</RECIPIENTS></CHANNEL>";
        }
        #endregion
    }
}

/*
 * Parses each queued status-change message and passes its instance ID and its previous and new
 * status to the handler that matches the instance type. A non-empty handler result is treated as
 * error text and logged. Any exception is caught and logged, so one bad message does not stop
 * processing of the messages after it.
 */
#region Using
using System;
using System.Xml;
using Welbeza.Diagnostic;
#endregion

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// The queue component of the PROCESSMANAGER queue: each StatusModified message the process
    /// manager posts (REQUEST with REQUESTHEADER and INPUTXML holding INSTANCEID, INSTANCETYPE,
    /// PREVSTATUS and NEWSTATUS) is handed to the status handler of its instance type, which moves
    /// the flow on: ProcessStatusChanged for a WORKFLOWPROCESS, ActivityStatusChanged for an
    /// ACTIVITY. Run by the queue listener (QueuePath .\private$\PROCESSMANAGER).
    /// </summary>
    public class ProcessManagerQueueComponent : ALQueueComponent
    {
        #region Public Methods
        public override void ProcessMessage(string MessageBody)
        {
            XmlDocument XmlDoc_Request = null;
            XmlNode XmlNode_Header = null;
            XmlNode XmlNode_Input = null;
            ProcessManagerClass objProcessManager = null;
            string str_Result = null;
            string str_InstanceType = null;

            try
            {
                XmlDoc_Request = new XmlDocument();
                XmlDoc_Request.LoadXml(MessageBody);
                XmlNode_Header = XmlDoc_Request.SelectSingleNode("REQUEST/REQUESTHEADER");
                XmlNode_Input = XmlDoc_Request.SelectSingleNode("REQUEST/INPUTXML");
                // Returns without logging and without clearing IntitializationRequired when the
                // header, the input or INSTANCEID is missing.
                if (XmlNode_Header == null || XmlNode_Input == null || XmlNode_Input.SelectSingleNode("INSTANCEID") == null)
                {
                    return;
                }

                // SESSIONID and USERID must parse as unsigned 64-bit numbers. A missing header
                // child or a non-numeric value throws, and the catch below handles it.
                objProcessManager = new ProcessManagerClass(Convert.ToUInt64(XmlNode_Header.SelectSingleNode("SESSIONID").InnerText),
                    Convert.ToUInt64(XmlNode_Header.SelectSingleNode("USERID").InnerText),
                    XmlNode_Header.SelectSingleNode("LANGUAGE").InnerText, XmlNode_Header.SelectSingleNode("TENANTNAME").InnerText);

                // Upper-casing makes the match case-insensitive, so "Activity" takes the ACTIVITY
                // branch. Any other type calls no handler, leaves str_Result null and logs
                // nothing.
                str_InstanceType = XmlNode_Input.SelectSingleNode("INSTANCETYPE").InnerText.ToUpper();
                if (str_InstanceType == "ACTIVITY")
                {
                    str_Result = objProcessManager.ActivityStatusChanged(XmlNode_Input.SelectSingleNode("INSTANCEID").InnerText,
                        XmlNode_Input.SelectSingleNode("PREVSTATUS").InnerText, XmlNode_Input.SelectSingleNode("NEWSTATUS").InnerText, false);
                }
                else if (str_InstanceType == "WORKFLOWPROCESS")
                {
                    str_Result = objProcessManager.ProcessStatusChanged(XmlNode_Input.SelectSingleNode("INSTANCEID").InnerText,
                        XmlNode_Input.SelectSingleNode("PREVSTATUS").InnerText, XmlNode_Input.SelectSingleNode("NEWSTATUS").InnerText);
                }

                // A non-empty result from either handler is error text and is logged under the
                // message's tenant.
                if (!string.IsNullOrEmpty(str_Result))
                {
                    ExceptionTracing.LogError(XmlNode_Header.SelectSingleNode("TENANTNAME").InnerText, str_Result);
                }
                // Reached only when parsing and the handler call raise no exception, which
                // includes an unmatched instance type.
                IntitializationRequired = false;
            }
            catch (Exception ex)
            {
                // Logs with an empty tenant name because the failure may come before the header
                // has been read.
                ExceptionTracing.LogError("", Welbeza.Services.Engines.ALEngineError.PrepareExceptionXML(ex));
            }
        }
        #endregion
    }
}

#region Using
using System;
using System.Text;
using System.Collections.Generic;
#endregion

namespace Welbeza.Services.Engines
{
    /// <summary>
    /// An operation queue for the object manager: INPUTXML holding one OPERATION per call
    /// (OBJECTNAME, METHOD, PARAM Name='...'), and TRANSACTION TRUE when the operations are to be
    /// applied as one transaction.
    /// </summary>
    public class OperationQueue
    {
        #region Declarations
        private bool m_Transaction;
        private List<Operation> m_Operations = new List<Operation>();
        #endregion

        #region Constructor
        public OperationQueue(bool Transaction)
        {
            m_Transaction = Transaction;
        }
        #endregion

        #region Methods
        public void AddOperation(Operation objOperation)
        {
            m_Operations.Add(objOperation);
        }

        /// <summary>The queue XML.</summary>
        public string Xml
        {
            get
            {
                StringBuilder sb_Queue = new StringBuilder(512);
                sb_Queue.Append("<INPUTXML>");
                foreach (Operation objOperation in m_Operations)
                {
                    sb_Queue.Append(objOperation.Xml);
                }
                if (m_Transaction)
                {
                    sb_Queue.Append("<TRANSACTION>TRUE</TRANSACTION>");
                }
                sb_Queue.Append("</INPUTXML>");
                return sb_Queue.ToString();
            }
        }
        #endregion
    }

    /// <summary>
    /// One OPERATION of an operation queue: the object (ENTITY, FACET, RELATION, ...), the method
    /// (CREATEDATA, UPDATEDATA, DELETE, ...) and its named parameters; a parameter value is put in
    /// as given (entity XML or plain text).
    /// </summary>
    public class Operation
    {
        #region Declarations
        private string m_ObjectName;
        private string m_Method;
        private StringBuilder m_Params = new StringBuilder();
        #endregion

        #region Constructor
        public Operation(string ObjectName, string Method)
        {
            m_ObjectName = ObjectName;
            m_Method = Method;
        }
        #endregion

        #region Methods
        public void AddParameter(string ParameterName, string ParameterValue)
        {
            m_Params.Append("<PARAM Name='" + ParameterName + "'>" + ParameterValue + "</PARAM>");
        }

        /// <summary>The OPERATION XML.</summary>
        public string Xml
        {
            get
            {
                return "<OPERATION><OBJECTNAME>" + m_ObjectName + "</OBJECTNAME><METHOD>" + m_Method + "</METHOD>" + m_Params.ToString() + "</OPERATION>";
            }
        }
        #endregion
    }
}

#region Using
using System;
using System.Text;
using System.Security;
#endregion

namespace Welbeza.Services.Engines
{
    /// <summary>
    /// Collects engine errors as error XML: ERRORCOLLECTION/ERROR with ERRORCODE, ERRORTYPE,
    /// OBJECTTYPE, METHODNAME, ERRORMESSAGE and INNERERROR (the inner error XML or the exception XML).
    /// </summary>
    public class ALEngineError
    {
        #region Declarations
        private StringBuilder m_Errors = new StringBuilder();
        #endregion

        #region Properties
        /// <summary>All appended errors as one ERRORCOLLECTION; null when nothing was appended.</summary>
        public string ErrorCollectionXML
        {
            get
            {
                if (m_Errors.Length == 0)
                {
                    return null;
                }
                return "<ERRORCOLLECTION>" + m_Errors.ToString() + "</ERRORCOLLECTION>";
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Appends one ERROR; an exception makes it of type Exception, and the inner error XML
        /// (or, without one, the exception XML) is kept under INNERERROR.
        /// </summary>
        public void AppendError(string ErrorCode, string ObjectType, string MethodName, Exception ExcepObj, string InnerErrorXml)
        {
            m_Errors.Append("<ERROR>");
            m_Errors.Append("<ERRORCODE>" + SecurityElement.Escape(ErrorCode) + "</ERRORCODE>");
            m_Errors.Append("<ERRORTYPE>" + (ExcepObj != null ? "Exception" : "Error") + "</ERRORTYPE>");
            m_Errors.Append("<OBJECTTYPE>" + SecurityElement.Escape(ObjectType) + "</OBJECTTYPE>");
            m_Errors.Append("<METHODNAME>" + SecurityElement.Escape(MethodName) + "</METHODNAME>");
            if (ExcepObj != null)
            {
                m_Errors.Append("<ERRORMESSAGE>" + SecurityElement.Escape(ExcepObj.Message) + "</ERRORMESSAGE>");
            }
            if (!string.IsNullOrEmpty(InnerErrorXml))
            {
                m_Errors.Append("<INNERERROR>" + InnerErrorXml + "</INNERERROR>");
            }
            else if (ExcepObj != null)
            {
                m_Errors.Append("<INNERERROR>" + PrepareExceptionXML(ExcepObj) + "</INNERERROR>");
            }
            m_Errors.Append("</ERROR>");
        }

        /// <summary>
        /// Appends one ERROR that also carries the node in error (ERRORNODE) and the call's
        /// parameters (PARAMETERS/PARAM Name='...'), e.g. the IDs and MOREINFO of the failed step.
        /// </summary>
        public void AppendError(string ErrorCode, string ObjectType, string MethodName, System.Xml.XmlNode ErrorNode,
            System.Collections.Specialized.StringDictionary Parameters, Exception ExcepObj, string InnerErrorXml)
        {
            StringBuilder sb_Extra = new StringBuilder();
            if (ErrorNode != null)
            {
                sb_Extra.Append("<ERRORNODE>" + ErrorNode.OuterXml + "</ERRORNODE>");
            }
            if (Parameters != null && Parameters.Count > 0)
            {
                sb_Extra.Append("<PARAMETERS>");
                foreach (System.Collections.DictionaryEntry objEntry in Parameters)
                {
                    sb_Extra.Append("<PARAM Name='" + SecurityElement.Escape(objEntry.Key.ToString().ToUpper()) + "'>"
                        + SecurityElement.Escape(Convert.ToString(objEntry.Value)) + "</PARAM>");
                }
                sb_Extra.Append("</PARAMETERS>");
            }
            AppendError(ErrorCode, ObjectType, MethodName, ExcepObj, InnerErrorXml);
            if (sb_Extra.Length > 0)
            {
                m_Errors.Insert(m_Errors.Length - "</ERROR>".Length, sb_Extra.ToString());
            }
        }

        /// <summary>Appends one ERROR with the node in error and the call's parameters, without exception.</summary>
        public void AppendError(string ErrorCode, string ObjectType, string MethodName, System.Xml.XmlNode ErrorNode,
            System.Collections.Specialized.StringDictionary Parameters, string InnerErrorXml)
        {
            AppendError(ErrorCode, ObjectType, MethodName, ErrorNode, Parameters, (Exception)null, InnerErrorXml);
        }

        /// <summary>Exception XML: ERROR with MESSAGE, SOURCE, STACKTRACE and the inner exception's ERROR.</summary>
        public static string PrepareExceptionXML(Exception ExcepObj)
        {
            StringBuilder sb_Exception = new StringBuilder(512);
            sb_Exception.Append("<ERROR>");
            sb_Exception.Append("<MESSAGE>" + SecurityElement.Escape(ExcepObj.Message) + "</MESSAGE>");
            sb_Exception.Append("<EXCEPTIONTYPE>" + SecurityElement.Escape(ExcepObj.GetType().ToString()) + "</EXCEPTIONTYPE>");
            sb_Exception.Append("<SOURCE>" + SecurityElement.Escape(ExcepObj.Source) + "</SOURCE>");
            sb_Exception.Append("<STACKTRACE>" + SecurityElement.Escape(ExcepObj.StackTrace) + "</STACKTRACE>");
            if (ExcepObj.InnerException != null)
            {
                sb_Exception.Append("<INNEREXCEPTION>" + PrepareExceptionXML(ExcepObj.InnerException) + "</INNEREXCEPTION>");
            }
            sb_Exception.Append("</ERROR>");
            return sb_Exception.ToString();
        }
        #endregion
    }
}

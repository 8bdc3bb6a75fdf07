/*
 * Holds the details of one engine error and writes them as a single-error ERRORCOLLECTION
 * document. The constructor only copies its seven arguments into public fields, which callers may
 * still change before Serialize reads them. Serialize builds the XML by appending strings, and
 * adds the EXCEPTION element only when an exception object is set.
 */
#region Using
using System;
using System.Text;
using System.Security;
#endregion

namespace Welbeza
{
    /// <summary>
    /// One error of an engine call, serialized as ERRORCOLLECTION/ERROR with ERRORCODE, ERRORTYPE,
    /// OBJECTTYPE, OBJECTNAME, ERRORMESSAGE, ERRORDETAILS and, for an exception, its exception XML.
    /// </summary>
    public class ALError
    {
        #region Declarations
        public ErrorCodes ErrorCode;
        public string ErrorMessage;
        public ErrorObjectType ObjectType;
        public string ObjectName;
        public ErrorType Type;
        public Exception ExceptionObject;
        public string ErrorDetails;
        #endregion

        #region Constructor
        public ALError(ErrorCodes ErrorCode, string ErrorMessage, ErrorObjectType ObjectType, string ObjectName,
            ErrorType Type, Exception ExceptionObject, string ErrorDetails)
        {
            this.ErrorCode = ErrorCode;
            this.ErrorMessage = ErrorMessage;
            this.ObjectType = ObjectType;
            this.ObjectName = ObjectName;
            this.Type = Type;
            this.ExceptionObject = ExceptionObject;
            this.ErrorDetails = ErrorDetails;
        }
        #endregion

        #region Methods
        /// <summary>The error as ERRORCOLLECTION XML.</summary>
        public string Serialize()
        {
            // 512 is only the starting capacity; the builder grows for longer messages.
            StringBuilder sb_Error = new StringBuilder(512);
            sb_Error.Append("<ERRORCOLLECTION><ERROR>");
            // Enum values go in by their names without escaping, while the three free-text fields
            // below pass through SecurityElement.Escape so that a message holding < or & stays
            // well-formed.
            sb_Error.Append("<ERRORCODE>" + ErrorCode.ToString() + "</ERRORCODE>");
            sb_Error.Append("<ERRORTYPE>" + Type.ToString() + "</ERRORTYPE>");
            sb_Error.Append("<OBJECTTYPE>" + ObjectType.ToString() + "</OBJECTTYPE>");
            sb_Error.Append("<OBJECTNAME>" + SecurityElement.Escape(ObjectName) + "</OBJECTNAME>");
            sb_Error.Append("<ERRORMESSAGE>" + SecurityElement.Escape(ErrorMessage) + "</ERRORMESSAGE>");
            sb_Error.Append("<ERRORDETAILS>" + SecurityElement.Escape(ErrorDetails) + "</ERRORDETAILS>");
            // Without an exception object the EXCEPTION element is left out entirely rather than
            // written empty.
            if (ExceptionObject != null)
            {
                sb_Error.Append("<EXCEPTION>" + Welbeza.Services.Engines.ALEngineError.PrepareExceptionXML(ExceptionObject) + "</EXCEPTION>");
            }
            sb_Error.Append("</ERROR></ERRORCOLLECTION>");
            return sb_Error.ToString();
        }
        #endregion
    }
}

/*
 * Holds an error code, a message and an optional exception, and renders them as one
 * ERRORCOLLECTION containing a single ERROR; UniqueID.Read declares it as its failure result.
 */
#region Using
using System;
using System.Security;
#endregion

namespace Welbeza
{
    /// <summary>An error of an object-manager helper call (e.g. UniqueID.Read), serialized as ERRORCOLLECTION/ERROR.</summary>
    public class OMError
    {
        #region Declarations
        public string ErrorCode;
        public string ErrorMessage;
        public Exception ExceptionObject;
        #endregion

        public OMError(string ErrorCode, string ErrorMessage, Exception ExceptionObject)
        {
            this.ErrorCode = ErrorCode;
            this.ErrorMessage = ErrorMessage;
            this.ExceptionObject = ExceptionObject;
        }

        /// <summary>The error as ERRORCOLLECTION XML.</summary>
        public string Serialize()
        {
            // Code and message are escaped; a non-null exception is nested under EXCEPTION through
            // ALEngineError.PrepareExceptionXML, which also recurses into inner exceptions.
            return "<ERRORCOLLECTION><ERROR><ERRORCODE>" + SecurityElement.Escape(ErrorCode) + "</ERRORCODE><ERRORTYPE>Error</ERRORTYPE><ERRORMESSAGE>"
                + SecurityElement.Escape(ErrorMessage) + "</ERRORMESSAGE>"
                + (ExceptionObject == null ? "" : "<EXCEPTION>" + Welbeza.Services.Engines.ALEngineError.PrepareExceptionXML(ExceptionObject) + "</EXCEPTION>")
                + "</ERROR></ERRORCOLLECTION>";
        }
    }
}

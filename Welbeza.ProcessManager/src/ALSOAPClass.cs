/*
 * Builds SOAP envelopes, posts them over HTTP and extracts the element that the response carries
 * in its SOAP body, reporting every failure as ERRORCOLLECTION XML instead of throwing. The caller
 * first passes the operation and header XML to PrepareSOAPXML, then hands the envelope it returns
 * to InvokeWebService. Both methods return null on success and deliver their result through a ref
 * parameter. PrepareInvocationErrorXML is the shared builder for the error XML of both steps.
 */
#region Using
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
#endregion

namespace Welbeza.ALWebServiceInterface
{
    /// <summary>
    /// SOAP calls of web-service activities: builds the SOAP 1.1 envelope from the operation and
    /// header XML, posts it to the registered service address and hands back the response
    /// element of the SOAP body; errors come back as ERRORCOLLECTION XML.
    /// </summary>
    public class ALSOAPClass
    {
        #region Declarations
        /// <summary>
        /// The SOAP 1.1 envelope namespace, used both as the default when building an envelope and
        /// to find the body of a 1.1 response.
        /// </summary>
        private const string SOAP_NAMESPACE = "http://schemas.xmlsoap.org/soap/envelope/";
        private string m_SessionID;
        private string m_UserID;
        private string m_TenantName;
        private string m_Language;
        private string m_SolutionName;
        #endregion

        #region Constructors
        public ALSOAPClass()
        {
        }

        public ALSOAPClass(string SessionID, string UserID, string TenantName, string Language, string SolutionName)
        {
            m_SessionID = SessionID;
            m_UserID = UserID;
            m_TenantName = TenantName;
            m_Language = Language;
            m_SolutionName = SolutionName;
        }
        #endregion

        #region Methods
        /// <summary>
        /// One ERROR of a web-service invocation step: code, message, the function that failed,
        /// the inner error XML of the step and, for an exception, its exception XML.
        /// </summary>
        public string PrepareInvocationErrorXML(string ErrorCode, string ErrorMessage, string FunctionName, string InnerErrorXML, Exception ExceptionObject)
        {
            // Code, method name and message go through SecurityElement.Escape, so characters such
            // as < and & become entities and the collection stays well-formed.
            StringBuilder sb_Error = new StringBuilder(300);
            sb_Error.Append("<ERRORCOLLECTION><ERROR>");
            sb_Error.Append("<ERRORCODE>" + SecurityElement.Escape(ErrorCode) + "</ERRORCODE>");
            // ERRORTYPE depends only on whether an exception was passed, not on the error code.
            sb_Error.Append("<ERRORTYPE>" + (ExceptionObject != null ? "Exception" : "Error") + "</ERRORTYPE>");
            sb_Error.Append("<OBJECTTYPE>WEBSERVICE</OBJECTTYPE>");
            sb_Error.Append("<METHODNAME>" + SecurityElement.Escape(FunctionName) + "</METHODNAME>");
            sb_Error.Append("<ERRORMESSAGE>" + SecurityElement.Escape(ErrorMessage) + "</ERRORMESSAGE>");
            // An exception takes precedence, so InnerErrorXML is dropped when both an exception
            // and inner XML are given.
            if (ExceptionObject != null)
            {
                sb_Error.Append("<INNERERROR>" + Welbeza.Services.Engines.ALEngineError.PrepareExceptionXML(ExceptionObject) + "</INNERERROR>");
            }
            else if (!string.IsNullOrEmpty(InnerErrorXML))
            {
                // Text that starts with '<' after leading whitespace is embedded as XML, and
                // anything else is escaped; for example "  <X/>" goes in raw, while "a<b" becomes
                // "a&lt;b".
                sb_Error.Append("<INNERERROR>" + (InnerErrorXML.TrimStart().StartsWith("<") ? InnerErrorXML : SecurityElement.Escape(InnerErrorXML)) + "</INNERERROR>");
            }
            sb_Error.Append("</ERROR></ERRORCOLLECTION>");
            return sb_Error.ToString();
        }

        /// <summary>
        /// The SOAP 1.1 envelope (SOAP 1.2 when the port name ends in 12) holding the header XML
        /// (when given) and the operation XML as body. Null on success, else error XML.
        /// </summary>
        public string PrepareSOAPXML(string PortName, string SOAPOperationXML, string SOAPHeaderXML, ref string SOAPXML)
        {
            string str_Namespace = SOAP_NAMESPACE;
            StringBuilder sb_Envelope = null;
            XmlDocument XmlDoc_Check = null;

            try
            {
                // The port name suffix picks the envelope version: "ServiceSoap12" selects the
                // SOAP 1.2 namespace, while "ServiceSoap" or a null or empty port keeps 1.1.
                if (!string.IsNullOrEmpty(PortName) && PortName.EndsWith("12"))
                    str_Namespace = "http://www.w3.org/2003/05/soap-envelope";
                sb_Envelope = new StringBuilder(500);
                sb_Envelope.Append("<soap:Envelope xmlns:soap='" + str_Namespace + "'>");
                // The Header element is written only for non-empty header XML, so an empty header
                // leaves no empty element behind.
                if (!string.IsNullOrEmpty(SOAPHeaderXML))
                    sb_Envelope.Append("<soap:Header>" + SOAPHeaderXML + "</soap:Header>");
                sb_Envelope.Append("<soap:Body>" + SOAPOperationXML + "</soap:Body></soap:Envelope>");
                // Parsing the concatenated envelope rejects header or operation XML that is not
                // well-formed, because LoadXml throws and the catch turns that into
                // WEBSERVICE_ERROR_PREPARINGSOAPXML; SOAPXML is then left as the caller passed it.
                XmlDoc_Check = new XmlDocument();
                XmlDoc_Check.LoadXml(sb_Envelope.ToString());
                // The caller gets the re-serialized document from the parser rather than the raw
                // concatenated string.
                SOAPXML = XmlDoc_Check.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return PrepareInvocationErrorXML("WEBSERVICE_ERROR_PREPARINGSOAPXML", "The SOAP envelope is not well formed.", "PrepareSOAPXML()", null, ex);
            }
        }

        /// <summary>
        /// Posts the SOAP XML to ServiceURL (SOAPAction header, timeout in seconds when given,
        /// basic credentials when a user name is given) and hands back the first element of the
        /// response's SOAP body in ResponseXML. A SOAP fault or HTTP failure comes back as error
        /// XML (WEBSERVICE_ERROR).
        /// </summary>
        public string InvokeWebService(string ServiceURL, string SOAPAction, string MethodName, int TimeOut, string UserName, string Password,
            bool Base64, string WSConfigurations, string NameSpace, string SOAPXML, string WSDL, ref string ResponseXML)
        {
            HttpWebRequest objRequest = null;
            byte[] arr_Body = null;
            string str_Response = null;
            XmlDocument XmlDoc_Response = null;
            XmlNamespaceManager objNamespaces = null;
            XmlNode XmlNode_Body = null;

            try
            {
                objRequest = (HttpWebRequest)WebRequest.Create(ServiceURL);
                objRequest.Method = "POST";
                objRequest.ContentType = "text/xml; charset=utf-8";
                // The SOAPAction value is always quoted, so a null action is sent as an empty
                // quoted string.
                objRequest.Headers.Add("SOAPAction", "\"" + (SOAPAction ?? "") + "\"");
                if (TimeOut > 0)
                    objRequest.Timeout = TimeOut * 1000;
                if (!string.IsNullOrEmpty(UserName))
                {
                    // With Base64 the credentials go out at once in a Basic Authorization header;
                    // otherwise they are set as NetworkCredential for the request to use when the
                    // server asks for authentication.
                    if (Base64)
                        objRequest.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + Password)));
                    else
                        objRequest.Credentials = new NetworkCredential(UserName, Password);
                }
                // The body is encoded as UTF-8 to match the charset declared in ContentType.
                arr_Body = Encoding.UTF8.GetBytes(SOAPXML);
                using (Stream objStream = objRequest.GetRequestStream())
                {
                    objStream.Write(arr_Body, 0, arr_Body.Length);
                }

                try
                {
                    using (WebResponse objResponse = objRequest.GetResponse())
                    using (StreamReader objReader = new StreamReader(objResponse.GetResponseStream()))
                    {
                        str_Response = objReader.ReadToEnd();
                    }
                }
                catch (WebException wex)
                {
                    // An HTTP error that carries a response, such as a 500 holding a SOAP fault,
                    // is read like a normal reply so the fault can be reported. Without a
                    // response, as on a timeout or a failed connection, the exception is rethrown
                    // to the outer catch.
                    if (wex.Response == null)
                        throw;
                    using (StreamReader objReader = new StreamReader(wex.Response.GetResponseStream()))
                    {
                        str_Response = objReader.ReadToEnd();
                    }
                }

                XmlDoc_Response = new XmlDocument();
                XmlDoc_Response.LoadXml(str_Response);
                objNamespaces = new XmlNamespaceManager(XmlDoc_Response.NameTable);
                objNamespaces.AddNamespace("s11", SOAP_NAMESPACE);
                objNamespaces.AddNamespace("s12", "http://www.w3.org/2003/05/soap-envelope");
                // The union path finds the body of a SOAP 1.1 or 1.2 reply, whichever version the
                // request used.
                XmlNode_Body = XmlDoc_Response.SelectSingleNode("/s11:Envelope/s11:Body|/s12:Envelope/s12:Body", objNamespaces);
                if (XmlNode_Body == null || XmlNode_Body.FirstChild == null)
                {
                    return PrepareInvocationErrorXML("WEBSERVICE_ERROR", "The response holds no SOAP body.", "InvokeWebService()", SecurityElement.Escape(str_Response), null);
                }
                // The fault is matched by local name only, so both versions are caught; InnerText
                // joins all fault text, code and reason, with no separators.
                if (XmlNode_Body.FirstChild.LocalName == "Fault")
                {
                    return PrepareInvocationErrorXML("WEBSERVICE_ERROR", "SOAP fault: " + XmlNode_Body.FirstChild.InnerText, "InvokeWebService()", null, null);
                }
                // Only the first element of the body is returned, and any further body elements
                // are ignored.
                ResponseXML = XmlNode_Body.FirstChild.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                // ResponseXML is cleared only on an exception, so the early error returns above
                // leave it as the caller passed it.
                ResponseXML = null;
                return PrepareInvocationErrorXML("WEBSERVICE_ERROR", "Error while invoking web service " + MethodName + " at " + ServiceURL + ".", "InvokeWebService()", null, ex);
            }
        }
        #endregion
    }
}

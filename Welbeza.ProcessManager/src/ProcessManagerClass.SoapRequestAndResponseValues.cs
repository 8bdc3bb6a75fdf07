/*
 * Translates between a workflow activity's parameters and the XML of a SOAP web-service call. It
 * builds the request's operation body and an optional credential header, and copies values from
 * the response back onto parameter maps. Each parameter is matched by its ACTUALPARAMETERID to a
 * sequence number in the activity's MESSAGEIN or MESSAGEOUT actual parameters. That number is then
 * matched to an element carrying the same SequenceNumber attribute in the OPERATIONPARAMETERS
 * template, and complex parameters add a second, member-level number. GetParameterValue and
 * GetResponseParameterValue convert single values between the workflow form and the wire form,
 * including dates held as DAY/MONTH/YEAR/HOUR/MINUTE/SECOND tags. Failures come back as an
 * error-collection XML string with null meaning success, and each caller nests a callee's error
 * inside its own entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.XPath;
using log4net;
using Welbeza.Services.Engines;


namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// This method populates the Entity facet list and return the Error XmlDocument if any Error occurs
        private string GetResponseValuesInEFList(XPathNavigator nav_Activity, string XML_ResponseXML, ref List<EntityFacetCollection> lstEFObj)
        {
            string XML_ErrorXML = null;
            XPathDocument xpapth_ResponseXML = null;
            XPathNavigator xnav_ResponseXML = null;
            XPathNavigator xnav_SelectedNode = null;
            string str_SeqNumber = null;
            string str_SeqNumberInComplexTag = null;
            string str_SelectAlias = null;
            string str_SimpleTagAlias = null;
            string str_Value = null;
            StringBuilder strB_Query = null;
            XmlDocument XmlDoc_WebServiceOpPara = null;
            XmlDocument XmlDoc_ActualPara = null;
            XmlNode XmlNode_OutputParaSelected = null;
            XmlNode XmlNode_OutputParaComplexTag = null;
            XmlNode XmlNode_OutputParaSimpleTag = null;
            XmlNode XmlNode_SelectList = null;
            XmlNode XmlNode_ResponseXML = null;
            XmlNode XmlNode_DelMem = null;
            XmlNode XmlNode_ParentNode = null;
            XPathNavigator xnav_WebServiceOpPara = null;
            XPathNavigator xnav_ActualPara = null;

            strB_Query = new StringBuilder(50);

            // Nothing is filled unless the activity has a non-empty OPERATIONPARAMETERS template;
            // without it, or without MESSAGEOUT actual parameters, every map keeps its current
            // ParameterValue.
            xnav_WebServiceOpPara = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/OPERATIONPARAMETERS");
            if (xnav_WebServiceOpPara != null && xnav_WebServiceOpPara.HasChildren == true)
            {
                // The template is copied into its own XmlDocument. Its root is the operation
                // element, and the OUTPUTPARAMETERS child under it holds one element per response
                // parameter, each tagged with a SequenceNumber attribute; the element names are
                // the tag names searched for in the response.
                XmlDoc_WebServiceOpPara = new XmlDocument();
                XmlDoc_WebServiceOpPara.LoadXml(xnav_WebServiceOpPara.InnerXml);
                XmlNode_OutputParaSelected = XmlDoc_WebServiceOpPara.SelectSingleNode("child::node()/" + ProcessManagerConstants.OUTPUTPARAMETERS);

                // Output values are located through the MESSAGEOUT actual parameters, the same
                // section MapActualParamToRDF reads for output parameters.
                xnav_ActualPara = nav_Activity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTUALPARAMETERS/WEBMETHODACTUALPARAMETERS/MESSAGEOUT/ACTUALPARAMETERS");
                if (xnav_ActualPara != null)
                {
                    // The response text is parsed once into a read-only XPathDocument, and every
                    // map below queries that one navigator.
                    xpapth_ResponseXML = new XPathDocument(XmlReader.Create(new StringReader(XML_ResponseXML), new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null }));
                    xnav_ResponseXML = xpapth_ResponseXML.CreateNavigator();
                    // The actual parameters are loaded into a separate working copy because
                    // matched entries are removed from it as the loop runs.
                    XmlDoc_ActualPara = new XmlDocument();
                    XmlDoc_ActualPara.LoadXml(xnav_ActualPara.OuterXml);
                    XmlNode_SelectList = XmlDoc_ActualPara.SelectSingleNode(ProcessManagerConstants.ACTUALPARAMETERS);


                    foreach (EntityFacetCollection EFObj in lstEFObj)
                    {
                        foreach (ParameterMap Map in EFObj.ParameterMapList)
                        {
                            // A top-level ACTUALPARAMETER with this ID is a simple parameter: its
                            // own SEQUENCENUMBER picks the template element, and the member number
                            // is cleared. Removing the match from the working copy means a second
                            // map with the same ID finds the next remaining entry instead of this
                            // one again.
                            XmlNode_ResponseXML = XmlNode_SelectList.SelectSingleNode("ACTUALPARAMETER[ACTUALPARAMETERID='" + Map.ActualParameterID + "']");
                            if (XmlNode_ResponseXML != null)
                            {
                                str_SeqNumber = XmlNode_ResponseXML.SelectSingleNode(ProcessManagerConstants.SEQUENCENUMBER).InnerText;
                                str_SeqNumberInComplexTag = null;
                                XmlNode_SelectList.RemoveChild(XmlNode_ResponseXML);
                            }
                            else
                            {
                                // Otherwise the ID is searched among the MEMBER entries of complex
                                // parameters. The member's number selects a child element, and the
                                // owning ACTUALPARAMETER, two levels up past MEMBERS, supplies the
                                // outer number.
                                XmlNode_DelMem = XmlNode_SelectList.SelectSingleNode("ACTUALPARAMETER/MEMBERS/MEMBER[ACTUALPARAMETERID='" + Map.ActualParameterID + "']");
                                if (XmlNode_DelMem != null)
                                {
                                    str_SeqNumberInComplexTag = XmlNode_DelMem.SelectSingleNode(ProcessManagerConstants.SEQUENCENUMBER).InnerText;
                                    XmlNode_ParentNode = XmlNode_DelMem.ParentNode;
                                    XmlNode_ParentNode.RemoveChild(XmlNode_DelMem);

                                    XmlNode_ResponseXML = XmlNode_ParentNode.ParentNode;
                                    str_SeqNumber = XmlNode_ResponseXML.SelectSingleNode(ProcessManagerConstants.SEQUENCENUMBER).InnerText;
                                }
                            }

                            // The sequence number is inserted unquoted, so the predicate compares
                            // the attribute as a number. For example, number 3 selects the
                            // template child whose SequenceNumber attribute is 3.
                            XmlNode_OutputParaComplexTag = XmlNode_OutputParaSelected.SelectSingleNode("child::node()[@SequenceNumber = " + str_SeqNumber + "]");
                            
                            if (XmlNode_OutputParaComplexTag != null)
                            {
                                // With a member number present, the value sits one level deeper. A
                                // template element named Address with a child named City gives the
                                // query descendant::Address/City, which returns the first such
                                // pair anywhere in the response.
                                if (string.IsNullOrEmpty(str_SeqNumberInComplexTag) == false)
                                {
                                    XmlNode_OutputParaSimpleTag = XmlNode_OutputParaComplexTag.SelectSingleNode("child::node()[@SequenceNumber = " + str_SeqNumberInComplexTag + "]");
                                    if (XmlNode_OutputParaSimpleTag != null)
                                    {
                                        str_SelectAlias = XmlNode_OutputParaComplexTag.Name;
                                        str_SimpleTagAlias = XmlNode_OutputParaSimpleTag.Name;

                                        // The builder is shared across all maps, so it is cleared
                                        // before each query is written.
                                        strB_Query.Remove(0, strB_Query.Length);
                                        strB_Query.Append("descendant::" + str_SelectAlias + "/" + str_SimpleTagAlias);

                                        xnav_SelectedNode = xnav_ResponseXML.SelectSingleNode(strB_Query.ToString());
                                        // Only a non-empty node value is converted, and only a
                                        // non-empty conversion overwrites Map.ParameterValue. An
                                        // absent node, an empty node or an unrecognised boolean
                                        // leaves the earlier value in place.
                                        if (xnav_SelectedNode != null && string.IsNullOrEmpty(xnav_SelectedNode.Value) == false)
                                        {
                                            GetResponseParameterValue(xnav_SelectedNode.Value, Map.DataType, out str_Value);
                                            if (string.IsNullOrEmpty(str_Value) == false)
                                            {
                                                Map.ParameterValue = str_Value;
                                            }
                                        }
                                        // The member number is cleared once it has been used for
                                        // this map.
                                        str_SeqNumberInComplexTag = null;
                                    }
                                }
                                else
                                {
                                    // For a simple parameter, the template element's own name is
                                    // searched at any depth; descendant::Total, for example,
                                    // returns the first Total element in document order.
                                    str_SelectAlias = XmlNode_OutputParaComplexTag.Name;

                                    strB_Query.Remove(0, strB_Query.Length);
                                    strB_Query.Append("descendant::" + str_SelectAlias);

                                    xnav_SelectedNode = xnav_ResponseXML.SelectSingleNode(strB_Query.ToString());
                                    if (xnav_SelectedNode != null && string.IsNullOrEmpty(xnav_SelectedNode.Value) == false)
                                    {
                                        GetResponseParameterValue(xnav_SelectedNode.Value, Map.DataType, out str_Value);
                                        if (string.IsNullOrEmpty(str_Value) == false)
                                        {
                                            Map.ParameterValue = str_Value;
                                        }
                                    }                                    
                                }                                
                            }
                        }
                    }
                }
            }
            return XML_ErrorXML;
        }

        /// Get the return value to put in EntityFacet.Map.ParameterValue
        private void GetResponseParameterValue(string str_ResponseParameterValue, string str_PrameterDataType, out string str_ParameterReturnValue)
        {
            StringBuilder strB_Values = null;
            string[] arr_MainTag = null;
            string[] arr_DatePart = null;
            string[] arr_TimePart = null;

            // The result starts as null. It stays null for an unknown data type, or for a boolean
            // other than the exact lowercase words true and false, and callers treat null as no
            // value.
            str_ParameterReturnValue = null;

            // Matching is done against the upper-cased type name, so a null data type throws
            // before any case is tried.
            switch (str_PrameterDataType.ToUpper())
            {
                case ProcessManagerConstants.STRING:
                case ProcessManagerConstants.TEXT:
                case ProcessManagerConstants.XML:
                    // Text-like values containing the entity forms &lt; or &gt; are passed through
                    // DecodeLessThanGraterThan before being returned; all other text is returned
                    // as received.
                    if ((str_ResponseParameterValue.Contains("&lt;") == true) || (str_ResponseParameterValue.Contains("&gt;") == true))
                    {
                        DecodeLessThanGraterThan(ref str_ResponseParameterValue);
                        str_ParameterReturnValue = str_ResponseParameterValue;
                        break;
                    }
                    else
                    {
                        str_ParameterReturnValue = str_ResponseParameterValue;
                        break;
                    }
                // Numbers are passed on as the response text, without parsing or range checks.
                case ProcessManagerConstants.INTEGER:
                case ProcessManagerConstants.FLOAT:
                    str_ParameterReturnValue = str_ResponseParameterValue;
                    break;
                case ProcessManagerConstants.BOOLEAN:
                    // Equals is case-sensitive, so True or TRUE from the service gives null rather
                    // than 1 or 0.
                    if (str_ResponseParameterValue.Equals("true") == true)
                    {
                        str_ParameterReturnValue = "1";
                    }
                    else if (str_ResponseParameterValue.Equals("false") == true)
                    {
                        str_ParameterReturnValue = "0";
                    }
                    break;
                case ProcessManagerConstants.DATE:
                case ProcessManagerConstants.DATETIME:
                    // Date values are rewritten as a fragment of DAY, MONTH, YEAR, HOUR, MINUTE
                    // and SECOND tags, the same tag set GetParameterValue reads when sending a
                    // date back out.
                    strB_Values = new StringBuilder(100);
                    // A full timestamp yyyy-mm-ddThh:mi:ss is split at T into a date and a time,
                    // giving
                    // <DAY>dd</DAY><MONTH>mm</MONTH><YEAR>yyyy</YEAR><HOUR>hh</HOUR><MINUTE>mi</MINUTE><SECOND>ss</SECOND>.
                    if (str_ResponseParameterValue.Contains("T"))
                    {
                        arr_MainTag = str_ResponseParameterValue.Split(new char[] { 'T' });
                        arr_DatePart = arr_MainTag[0].Split(new char[] { '-' });
                        arr_TimePart = arr_MainTag[1].Split(new char[] { ':' });
                        // Split always returns at least one element, so both length tests pass. A
                        // date or time with fewer than three pieces throws
                        // IndexOutOfRangeException rather than being skipped.
                        if (arr_DatePart.Length > 0)
                        {
                            strB_Values.Append("<DAY>" + arr_DatePart[2] + "</DAY><MONTH>" + arr_DatePart[1] + "</MONTH><YEAR>" + arr_DatePart[0] + "</YEAR>");
                        }
                        if (arr_TimePart.Length > 0)
                        {
                            strB_Values.Append("<HOUR>" + arr_TimePart[0] + "</HOUR><MINUTE>" + arr_TimePart[1] + "</MINUTE><SECOND>" + arr_TimePart[2] + "</SECOND>");
                        }
                    }
                    else if (str_ResponseParameterValue.Contains("-") && !str_ResponseParameterValue.Contains(":"))
                    {
                        arr_DatePart = str_ResponseParameterValue.Split(new char[] { '-' });
                        if (arr_DatePart.Length > 0)
                        {
                            strB_Values.Append("<DAY>" + arr_DatePart[2] + "</DAY><MONTH>" + arr_DatePart[1] + "</MONTH><YEAR>" + arr_DatePart[0] + "</YEAR>");
                        }
                        strB_Values.Append("<HOUR>00</HOUR><MINUTE>00</MINUTE><SECOND>00</SECOND>");
                    }
                    else
                    {
                        // Any other text is treated as compact yyyymmdd when it is exactly eight
                        // characters long and is cut by position: characters 0-3 give the year,
                        // 4-5 the month and 6-7 the day. Any other length produces only the
                        // midnight time tags.
                        if (str_ResponseParameterValue.Length == 8)
                        {
                            strB_Values.Append("<DAY>" + str_ResponseParameterValue.Substring(6, 2) + "</DAY><MONTH>" + str_ResponseParameterValue.Substring(4, 2) + "</MONTH><YEAR>" + str_ResponseParameterValue.Substring(0, 4) + "</YEAR>");
                        }
                        strB_Values.Append("<HOUR>00</HOUR><MINUTE>00</MINUTE><SECOND>00</SECOND>");
                    }
                    // Every date branch appends at least the time tags, so a DATE or DATETIME
                    // value that does not throw always yields a non-null result.
                    if (strB_Values.Length > 0)
                    {
                        str_ParameterReturnValue = strB_Values.ToString();
                    }
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Get UserName And Password
        /// </summary>
        private string GetUserNamePassword(XPathNavigator nav_Activity, out string str_UserName, out string str_Password)
        {
            string XML_ErrorXML = null;
            string str_UserXML = null;
            XPathDocument XPathDoc_UserXML = null;
            XPathNavigator nav_UserXML = null;
            XPathNavigator nav_UserNameNodeXML = null;
            XPathNavigator nav_PasswordNodeXML = null;
            XPathNavigator nav_AnonymousAccess = null;
            XPathNavigator nav_UseLoggedInUserDetails = null;
            XPathNavigator nav_ActualPara = null;
            ALEngineError objALEngineError = null;
            StringDictionary sDictParameters = null;
            bool flag = false;

            // Both outputs start null. They stay null, and null is returned, when ANONYMOUSACCESS
            // is missing, empty or anything other than 0.
            str_Password = null;
            str_UserName = null;

            nav_AnonymousAccess = nav_Activity.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/ANONYMOUSACCESS");

            // get the user name and password
            if (nav_AnonymousAccess != null && string.IsNullOrEmpty(nav_AnonymousAccess.Value) == false && nav_AnonymousAccess.Value.Equals("0"))
            {
                // When USELOGGEDINUSERDETAILS equals 0, the credentials registered with the WSDL
                // are used. A missing or different value, or a missing USERNAME, sets flag and
                // switches to the logged-in user's account instead.
                nav_UseLoggedInUserDetails = nav_Activity.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/USELOGGEDINUSERDETAILS");
                if (nav_UseLoggedInUserDetails != null && string.IsNullOrEmpty(nav_UseLoggedInUserDetails.Value) == false && nav_UseLoggedInUserDetails.Value.Equals("0"))
                {
                    nav_ActualPara = nav_Activity.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/USERNAME");
                    if (nav_ActualPara != null && string.IsNullOrEmpty(nav_ActualPara.Value) == false)
                    {
                        str_UserName = nav_ActualPara.Value;

                        // The password is read only once a user name was found, and it is
                        // decrypted with ALCommon.Decrypt. A missing PASSWORD keeps the user name
                        // and leaves the password null.
                        nav_ActualPara = nav_Activity.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/PASSWORD");
                        if (nav_ActualPara != null && string.IsNullOrEmpty(nav_ActualPara.Value) == false)
                        {
                            str_Password = ALCommon.Decrypt(nav_ActualPara.Value);
                        }
                    }
                    else
                    {
                        flag = true;
                    }
                }
                else
                {
                    flag = true;
                }

                // flag marks that the registered credentials were not used, so the current user's
                // own record is looked up.
                if (flag == true)
                {
                    //Get The Logged In User Details
                    XML_ErrorXML = GetLoggedInUserDetails(out str_UserXML);
                    // A failure from GetLoggedInUserDetails is nested inside a new
                    // ACTIVITY_GETLOGGEDINUSERDETAILS_FAILED entry and returned at once, leaving
                    // both credentials null.
                    if (string.IsNullOrEmpty(XML_ErrorXML) == false)
                    {
                        sDictParameters = new StringDictionary();
                        sDictParameters.Add(WelbezaBase.MOREINFO, "Error while getting logged in user details.");
                        objALEngineError = new ALEngineError();
                        objALEngineError.AppendError(ErrorConstants.ACTIVITY_GETLOGGEDINUSERDETAILS_FAILED, this.GetType().ToString(), "GetUserNamePassword()", null, sDictParameters, null, XML_ErrorXML);
                        XML_ErrorXML = objALEngineError.ErrorCollectionXML;
                        return XML_ErrorXML;
                    }
                    // Success with no user XML leaves the credentials null without an error.
                    // Otherwise LOGINNAME and the decrypted PASSWORD are taken from the first USER
                    // element, each only if present.
                    if (string.IsNullOrEmpty(str_UserXML) == false)
                    {
                        XPathDoc_UserXML = new XPathDocument(new StringReader(str_UserXML));
                        nav_UserXML = XPathDoc_UserXML.CreateNavigator();
                        nav_UserNameNodeXML = nav_UserXML.SelectSingleNode("USERCOLLECTION/USER/LOGINNAME");
                        if (nav_UserNameNodeXML != null)
                        {
                            str_UserName = nav_UserNameNodeXML.Value;
                        }
                        nav_PasswordNodeXML = nav_UserXML.SelectSingleNode("USERCOLLECTION/USER/PASSWORD");
                        if (nav_PasswordNodeXML != null)
                        {
                            str_Password = ALCommon.Decrypt(nav_PasswordNodeXML.Value);
                        }
                    }
                }
            }
            return XML_ErrorXML;
        }


        /// <summary>
        /// Get the logged in User Details
        /// </summary>
        private string GetLoggedInUserDetails(out string XML_UserXML)
        {
            string XML_Result = null;
            StringBuilder objSB_InputXML = null;
            Welbeza.Framework.OMInterface objOMi = null;
            ALEngineError objALEngineError = null;
            StringDictionary sDictParameters = null;

            XML_UserXML = null;

            // Builds a search for the USER entity restricted to the current USERID, selecting
            // USERID, PASSWORD and LOGINNAME with authorization checks turned off. The request is
            // split across three appends so that base.UserID can be inserted into EXPRESSIONVALUE.
            objSB_InputXML = new StringBuilder(200);
            objSB_InputXML.Append(@"<SEARCH>
	                                            <TARGETOBJECT>USER</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                        <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>USERID</FIELDNAME>
					                                            <ALIAS>USERID</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>PASSWORD</FIELDNAME>
					                                            <ALIAS>PASSWORD</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>LOGINNAME</FIELDNAME>
					                                            <ALIAS>LOGINNAME</ALIAS>
				                                            </EXPRESSION>					                                            
			                                            </SELECTLIST>
		                                                <FILTERLIST>
			                                                <FILTER>
				                                                <EXPRESSION>USERID</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>");
            objSB_InputXML.Append(@"<EXPRESSIONVALUE>" + base.UserID + @"</EXPRESSIONVALUE>");
            objSB_InputXML.Append(@"<ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                                 <FILTERID>1</FILTERID>
			                                                </FILTER>
		                                                </FILTERLIST>
	                                            </TARGETENTITY>
                                            </SEARCH>");

            // OMInterface is created for the current user, language and tenant. GetHierarchialData
            // fills XML_UserXML through its ref argument, and a non-null return is treated as a
            // failure.
            objOMi = new Welbeza.Framework.OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
            XML_Result = objOMi.GetHierarchialData(objSB_InputXML.ToString(), ref XML_UserXML);
            // The request XML is attached as INPUTXML so that the error entry shows what was
            // searched; the string returned by GetHierarchialData becomes the inner error.
            if (XML_Result != null)
            {
                sDictParameters = new StringDictionary();
                sDictParameters.Add(WelbezaBase.INPUTXML, objSB_InputXML.ToString());
                sDictParameters.Add(WelbezaBase.MOREINFO, "Error while getting the logged in user details.");
                objALEngineError = new ALEngineError();
                objALEngineError.AppendError(ErrorConstants.ACTIVITY_GETLOGGEDINUSERDETAILS_FAILED, this.GetType().ToString(), "GetLoggedInUserDetails()", null, sDictParameters, null, XML_Result);
                XML_Result = objALEngineError.ErrorCollectionXML;
                return XML_Result;
            }

            // Reached only when XML_Result is null, so success returns null and the caller reads
            // XML_UserXML.
            return XML_Result;
        }

        /// <summary>
        /// Prepare the SOAP Header XML
        /// </summary>
        private string PrepareSOAPHeaderXML(XPathNavigator nav_Activity, out string XML_SOAPHeaderXML)
        {
            string XML_ErrorXML = null;
            StringBuilder strB_SOAPHeaderXML = null;
            string str_UserName = null;
            string str_Password = null;
            XPathNavigator nav_HeaderParameters = null;
            XPathNavigator nav_NamespaceUri = null;
            XPathNavigator nav_UserNameParamName = null;
            XPathNavigator nav_PasswordParamName = null;
            ALEngineError objALEngineError = null;
            StringDictionary sDictParameters = null;

            strB_SOAPHeaderXML = new StringBuilder(150);

            // A header is built only when HEADERPARAMETERS names an element; otherwise
            // XML_SOAPHeaderXML comes back null with no error. For example, HEADERPARAMETERS
            // AuthHeader, a namespace ns and parameter names User and Pass give <AuthHeader
            // xmlns='ns'><User>name</User><Pass>pwd</Pass></AuthHeader>.
            nav_HeaderParameters = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/HEADERPARAMETERS");
            if (nav_HeaderParameters != null && string.IsNullOrEmpty(nav_HeaderParameters.Value) == false)
            {
                strB_SOAPHeaderXML.Append("<" + nav_HeaderParameters.Value);
                nav_NamespaceUri = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/NAMESPACEURI");
                if (nav_NamespaceUri != null && string.IsNullOrEmpty(nav_NamespaceUri.Value) == false)
                {
                    // The namespace is written as a default xmlns in single quotes, so the
                    // credential children written below belong to it as well.
                    strB_SOAPHeaderXML.Append(" xmlns='" + nav_NamespaceUri.Value + "'>");
                }
                else
                {
                    strB_SOAPHeaderXML.Append(">");
                }

                // Credentials are fetched after the opening tag is written. On error the partly
                // built header is dropped, the output is set to null, and the error is wrapped as
                // ACTIVITY_PREPARESOAPHEADERXML_FAILED.
                XML_ErrorXML = GetUserNamePassword(nav_Activity, out str_UserName, out str_Password);
                if (string.IsNullOrEmpty(XML_ErrorXML) == false)
                {
                    sDictParameters = new StringDictionary();
                    sDictParameters.Add(WelbezaBase.MOREINFO, "Error while getting UserName and Password.");
                    objALEngineError = new ALEngineError();
                    objALEngineError.AppendError(ErrorConstants.ACTIVITY_PREPARESOAPHEADERXML_FAILED, this.GetType().ToString(), "PrepareSOAPHeaderXML()", null, sDictParameters, null, XML_ErrorXML);
                    XML_ErrorXML = objALEngineError.ErrorCollectionXML;
                    XML_SOAPHeaderXML = null;
                    return XML_ErrorXML;
                }

                nav_UserNameParamName = nav_Activity.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/USERNAMEPARAMNAME");
                if (nav_UserNameParamName != null && string.IsNullOrEmpty(nav_UserNameParamName.Value) == false)
                {
                    // The values go through SecurityElement.Escape, so characters such as < and &
                    // in a name or password do not break the header markup. Each child element is
                    // written only when its parameter name is configured.
                    strB_SOAPHeaderXML.Append("<" + nav_UserNameParamName.Value + ">" + System.Security.SecurityElement.Escape(str_UserName) + "</" + nav_UserNameParamName.Value + ">");
                }

                nav_PasswordParamName = nav_Activity.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/PASSWORDPARAMNAME");
                if (nav_PasswordParamName != null && string.IsNullOrEmpty(nav_PasswordParamName.Value) == false)
                {
                    strB_SOAPHeaderXML.Append("<" + nav_PasswordParamName.Value + ">" + System.Security.SecurityElement.Escape(str_Password) + "</" + nav_PasswordParamName.Value + ">");
                }

                strB_SOAPHeaderXML.Append("</" + nav_HeaderParameters.Value + ">");
            }

            // A non-empty builder means a header element was opened and closed above.
            if (strB_SOAPHeaderXML.Length > 0)
            {
                XML_SOAPHeaderXML = strB_SOAPHeaderXML.ToString();
            }
            else
            {
                XML_SOAPHeaderXML = null;
            }

            return XML_ErrorXML;
        }


        /// Prepare the XML for SOAP Operation
        private string PrepareSOAPOperationXML(XPathNavigator nav_Activity, List<EntityFacetCollection> lstEFObj, out string str_NameSpace, out string XML_SOAPOperationXML)
        {
            string XML_ErrorXML = null;
            string str_SeqNumber = null;
            string str_SeqNumberInComplexTag = null;
            string str_ParamName = null;
            string str_FieldValue = null;
            StringBuilder strB_SOAPOpXML = null;
            XmlDocument XmlDoc_WebServiceOpPara = null;
            XmlDocument XmlDoc_ActualPara = null;
            XmlNode XmlNode_InputParaCompleteSoapXML = null;
            XmlNode XmlNode_InputParaComplexTag = null;
            XmlNode XmlNode_InputParaSelected = null;
            XmlNode XmlNode_SelectList = null;
            XmlNode XmlNode_DelMem = null;
            XmlNode xmlNode_ParentNode = null;
            XPathNavigator XP_WebServiceOpPara = null;
            XPathNavigator XP_ActualPara = null;
            XPathNavigator XP_NameSpaceURI = null;
            XmlNodeList xmlNodeList_DelComplexNode = null;
            XmlNodeList xmlNodeList_Nn = null;
            ALEngineError objALEngineError = null;
            StringDictionary sDictParameters = null;

            // The namespace output is set only when NAMESPACEURI is present and non-empty;
            // otherwise it stays null.
            str_NameSpace = null;

            strB_SOAPOpXML = new StringBuilder(250);

            XP_WebServiceOpPara = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/OPERATIONPARAMETERS");
            if (XP_WebServiceOpPara != null && XP_WebServiceOpPara.HasChildren == true)
            {
                XmlDoc_WebServiceOpPara = new XmlDocument();
                XmlDoc_WebServiceOpPara.LoadXml(XP_WebServiceOpPara.InnerXml);
                // The first child of the template is the operation element, and its name becomes
                // the body's wrapper element. Its INPUTPARAMETERS child is filled in place and
                // later emitted as the body's content.
                str_ParamName = XmlDoc_WebServiceOpPara.SelectSingleNode("child::node()").Name;
                XmlNode_InputParaCompleteSoapXML = XmlDoc_WebServiceOpPara.SelectSingleNode("child::node()/" + ProcessManagerConstants.INPUTPARAMETERS);

                XP_ActualPara = nav_Activity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTUALPARAMETERS/WEBMETHODACTUALPARAMETERS/MESSAGEIN/ACTUALPARAMETERS");
                if (XP_ActualPara != null)
                {
                    // The MESSAGEIN actual parameters are loaded into a working copy because
                    // matched entries are removed from it during the loop.
                    XmlDoc_ActualPara = new XmlDocument();
                    XmlDoc_ActualPara.LoadXml(XP_ActualPara.OuterXml);
                    XmlNode_SelectList = XmlDoc_ActualPara.SelectSingleNode(ProcessManagerConstants.ACTUALPARAMETERS);
                    foreach (EntityFacetCollection EFObj in lstEFObj)
                    {
                        foreach (ParameterMap Map in EFObj.ParameterMapList)
                        {
                            // The ID is looked up first as a top-level simple parameter and then
                            // as a member of a complex one, the same way GetResponseValuesInEFList
                            // does. Removing each match lets a repeated ID move on to the next
                            // entry.
                            XmlNode_InputParaSelected = XmlNode_SelectList.SelectSingleNode("ACTUALPARAMETER[ACTUALPARAMETERID='" + Map.ActualParameterID + "']");
                            if (XmlNode_InputParaSelected != null)
                            {
                                str_SeqNumber = XmlNode_InputParaSelected.SelectSingleNode(ProcessManagerConstants.SEQUENCENUMBER).InnerText;
                                str_SeqNumberInComplexTag = null;
                                XmlNode_SelectList.RemoveChild(XmlNode_InputParaSelected);
                            }
                            else
                            {
                                XmlNode_DelMem = XmlNode_SelectList.SelectSingleNode("ACTUALPARAMETER/MEMBERS/MEMBER[ACTUALPARAMETERID='" + Map.ActualParameterID + "']");
                                if (XmlNode_DelMem != null)
                                {
                                    str_SeqNumberInComplexTag = XmlNode_DelMem.SelectSingleNode(ProcessManagerConstants.SEQUENCENUMBER).InnerText;
                                    xmlNode_ParentNode = XmlNode_DelMem.ParentNode;
                                    xmlNode_ParentNode.RemoveChild(XmlNode_DelMem);

                                    XmlNode_InputParaSelected = xmlNode_ParentNode.ParentNode;
                                    str_SeqNumber = XmlNode_InputParaSelected.SelectSingleNode(ProcessManagerConstants.SEQUENCENUMBER).InnerText;
                                }
                            }

                            // The number is inserted unquoted, so the SequenceNumber attribute is
                            // compared as a number.
                            XmlNode_InputParaComplexTag = XmlNode_InputParaCompleteSoapXML.SelectSingleNode("child::node()[@SequenceNumber = " + str_SeqNumber + "]");
                            if (XmlNode_InputParaComplexTag != null)
                            {
                                if (string.IsNullOrEmpty(str_SeqNumberInComplexTag) == false)
                                {
                                    XmlNode_InputParaSelected = XmlNode_InputParaComplexTag.SelectSingleNode("child::node()[@SequenceNumber = " + str_SeqNumberInComplexTag + "]");
                                    if (XmlNode_InputParaSelected != null)
                                    {
                                        // A non-empty value is converted by GetParameterValue and
                                        // written as the element's text. An empty value removes
                                        // the element unless the data type is STRING, so an empty
                                        // string parameter is still sent as an empty element.
                                        if (string.IsNullOrEmpty(Map.ParameterValue) == false)
                                        {
                                            GetParameterValue(Map.ParameterValue, Map.DataType, out str_FieldValue);
                                            if (string.IsNullOrEmpty(str_FieldValue) == false)
                                            {
                                                XmlNode_InputParaSelected.InnerText = str_FieldValue;
                                            }
                                        }
                                        else
                                        {
                                            if (Map.DataType.ToUpper().Equals(ProcessManagerConstants.STRING) == false)
                                            {
                                                XmlNode_InputParaSelected.ParentNode.RemoveChild(XmlNode_InputParaSelected);
                                            }
                                        }
                                        str_SeqNumberInComplexTag = null;
                                        // Stripping the attributes marks the element as handled;
                                        // the sweep below deletes every element that still carries
                                        // SequenceNumber.
                                        XmlNode_InputParaSelected.Attributes.RemoveAll();
                                    }
                                }
                                else
                                {
                                    // A simple parameter follows the same fill, keep or remove
                                    // rule, applied directly to the top-level template element.
                                    if (string.IsNullOrEmpty(Map.ParameterValue) == false)
                                    {
                                        GetParameterValue(Map.ParameterValue, Map.DataType, out str_FieldValue);
                                        if (string.IsNullOrEmpty(str_FieldValue) == false)
                                        {
                                            XmlNode_InputParaComplexTag.InnerText = str_FieldValue;
                                        }
                                    }
                                    else
                                    {
                                        if (Map.DataType.ToUpper().Equals(ProcessManagerConstants.STRING) == false)
                                        {
                                            XmlNode_InputParaComplexTag.ParentNode.RemoveChild(XmlNode_InputParaComplexTag);
                                        }
                                    }                                    
                                    XmlNode_InputParaComplexTag.Attributes.RemoveAll();
                                }
                            }
                        }
                    }

                    // Sweeps out template elements that no map filled, keeping those whose Type
                    // attribute is Complex. The leading // searches the whole template document,
                    // not just INPUTPARAMETERS. The results are copied to a list first so that
                    // removing nodes does not disturb the enumeration.
                    xmlNodeList_Nn = XmlNode_InputParaCompleteSoapXML.SelectNodes("//*[@SequenceNumber]");
                    foreach (XmlNode XmlNode_Nn in xmlNodeList_Nn.Cast<XmlNode>().ToList())
                    {
                        if (XmlNode_Nn.Attributes.GetNamedItem("Type") == null || (XmlNode_Nn.Attributes.GetNamedItem("Type").Value != "Complex"))
                        {
                            XmlNode_Nn.ParentNode.RemoveChild(XmlNode_Nn);
                        }
                    }

                    // Top-level complex wrappers keep their attributes through the sweep, so their
                    // attributes are stripped here to leave plain elements in the body.
                    xmlNodeList_DelComplexNode = XmlNode_InputParaCompleteSoapXML.SelectNodes("child::node()[@Type='Complex']");
                    foreach (XmlNode XmlNode_Complex in xmlNodeList_DelComplexNode)
                    {
                        XmlNode_Complex.Attributes.RemoveAll();
                    }
                    // For example, operation GetOrder with namespace ns and one filled parameter
                    // Id gives <GetOrder xmlns='ns'><Id>42</Id></GetOrder>.
                    strB_SOAPOpXML.Append("<" + str_ParamName + " ");
                    XP_NameSpaceURI = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/NAMESPACEURI");
                    if (XP_NameSpaceURI != null && string.IsNullOrEmpty(XP_NameSpaceURI.Value) == false)
                    {
                        str_NameSpace = XP_NameSpaceURI.Value;
                        strB_SOAPOpXML.Append("xmlns='" + XP_NameSpaceURI.Value + "'>");

                    }
                    else
                    {
                        strB_SOAPOpXML.Append(">");
                    }
                    strB_SOAPOpXML.Append(XmlNode_InputParaCompleteSoapXML.InnerXml);
                    strB_SOAPOpXML.Append("</" + str_ParamName + ">");
                }
            }

            // An empty builder means either no template or no MESSAGEIN actual parameters were
            // found.
            if (strB_SOAPOpXML.Length > 0)
            {
                XML_SOAPOperationXML = strB_SOAPOpXML.ToString();
            }
            else
            {
                // Falls back to the OPERATIONNAME node when no template root name was read.
                if (string.IsNullOrEmpty(str_ParamName) == true)
                {
                    str_ParamName = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/OPERATIONNAME").Value;
                }
                if (string.IsNullOrEmpty(str_ParamName) == false)
                {
                    strB_SOAPOpXML.Append("<" + str_ParamName + " ");
                    XP_NameSpaceURI = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/NAMESPACEURI");
                    if (XP_NameSpaceURI != null && string.IsNullOrEmpty(XP_NameSpaceURI.Value) == false)
                    {
                        str_NameSpace = XP_NameSpaceURI.Value;
                        strB_SOAPOpXML.Append("xmlns='" + XP_NameSpaceURI.Value + "'>");

                    }
                    else
                    {
                        strB_SOAPOpXML.Append(">");
                    }
                    // If a template was loaded but no actual parameters were found, its input
                    // section is emitted unfilled, with its attributes included.
                    if (XmlNode_InputParaCompleteSoapXML != null)
                    {
                        strB_SOAPOpXML.Append(XmlNode_InputParaCompleteSoapXML.InnerXml);
                    }
                    strB_SOAPOpXML.Append("</" + str_ParamName + ">");
                    XML_SOAPOperationXML = strB_SOAPOpXML.ToString();
                }
                else
                {
                    // Without any operation name the body cannot be built, so an
                    // ACTIVITY_PREPARESOAPOPERATIONXML_FAILED error is returned with a null body.
                    sDictParameters = new StringDictionary();
                    sDictParameters.Add(WelbezaBase.MOREINFO, "Operation name not found.");
                    objALEngineError = new ALEngineError();
                    objALEngineError.AppendError(ErrorConstants.ACTIVITY_PREPARESOAPOPERATIONXML_FAILED, this.GetType().ToString(), "PrepareSOAPOperationXML()", null, sDictParameters, null, XML_ErrorXML);
                    XML_ErrorXML = objALEngineError.ErrorCollectionXML;
                    XML_SOAPOperationXML = null;
                    return XML_ErrorXML;
                }
            }
            return XML_ErrorXML;
        }

        /// <summary>
        /// Get the Parameter Value to pass to OM
        /// </summary>
        private void GetParameterValue(string str_ParameterValue, string str_PrameterDataType, out string str_ParameterReturnValue)
        {
            XPathDocument objXPathDocument_Para = null;
            XPathNavigator objXPathNavigator_Day = null;
            XPathNavigator objXPathNavigator_Month = null;
            XPathNavigator objXPathNavigator_Year = null;
            XPathNavigator objXPathNavigator_Hour = null;
            XPathNavigator objXPathNavigator_Minute = null;
            XPathNavigator objXPathNavigator_Second = null;

            StringBuilder strB_Values = null;

            // The result stays null for an unknown type, a boolean other than 1 or 0, or a date
            // value with none of the expected tags.
            str_ParameterReturnValue = null;

            switch (str_PrameterDataType.ToUpper())
            {
                case ProcessManagerConstants.STRING:
                case ProcessManagerConstants.TEXT:
                case ProcessManagerConstants.XML:
                    // Text-like values containing a raw < or > are passed through
                    // EncodeLessThanGraterThan before being returned.
                    if ((str_ParameterValue.Contains("<") == true) || (str_ParameterValue.Contains(">") == true))
                    {
                        EncodeLessThanGraterThan(ref str_ParameterValue);
                        str_ParameterReturnValue = str_ParameterValue;
                        break;
                    }
                    else
                    {
                        str_ParameterReturnValue = str_ParameterValue;
                        break;
                    }
                case ProcessManagerConstants.INTEGER:
                case ProcessManagerConstants.FLOAT:
                    str_ParameterReturnValue = str_ParameterValue;
                    break;
                case ProcessManagerConstants.BOOLEAN:
                    // Only the exact strings 1 and 0 map to true and false, the reverse of the
                    // mapping in GetResponseParameterValue.
                    if (str_ParameterValue.Equals("1") == true)
                    {
                        str_ParameterReturnValue = "true";
                    }
                    else if (str_ParameterValue.Equals("0") == true)
                    {
                        str_ParameterReturnValue = "false";
                    }
                    break;
                // DATE and DATETIME are converted on the way out. A DATE sends only the date part,
                // the text before the "T".
                case ProcessManagerConstants.DATE:
                case ProcessManagerConstants.DATETIME:
                    // The stored value is a fragment of sibling DAY, MONTH, YEAR, HOUR, MINUTE and
                    // SECOND tags with no single root, so it is wrapped in a DATETIME element
                    // before parsing. Markup that is not well formed makes XPathDocument throw.
                    strB_Values = new StringBuilder(20);
                    DecodeLessThanGraterThan(ref str_ParameterValue);
                    str_ParameterValue = "<DATETIME>" + str_ParameterValue + "</DATETIME>";
                    objXPathDocument_Para = new XPathDocument(new StringReader(str_ParameterValue));
                    // Parts are appended in ISO order with their separators, so tags dd, mm, yyyy,
                    // hh, mi and ss give yyyy-mm-ddThh:mi:ss. A missing tag drops its value and
                    // the separator in front of it, and the T is written only together with a DAY.
                    objXPathNavigator_Year = objXPathDocument_Para.CreateNavigator().SelectSingleNode("DATETIME/YEAR");
                    if (objXPathNavigator_Year != null)
                    {
                        strB_Values.Append(objXPathNavigator_Year.Value);
                    }
                    objXPathNavigator_Month = objXPathDocument_Para.CreateNavigator().SelectSingleNode("DATETIME/MONTH");
                    if (objXPathNavigator_Month != null)
                    {
                        strB_Values.Append("-" + objXPathNavigator_Month.Value);
                    }
                    objXPathNavigator_Day = objXPathDocument_Para.CreateNavigator().SelectSingleNode("DATETIME/DAY");
                    if (objXPathNavigator_Day != null)
                    {
                        strB_Values.Append("-" + objXPathNavigator_Day.Value + "T");
                    }
                    objXPathNavigator_Hour = objXPathDocument_Para.CreateNavigator().SelectSingleNode("DATETIME/HOUR");
                    if (objXPathNavigator_Hour != null)
                    {
                        strB_Values.Append(objXPathNavigator_Hour.Value);
                    }
                    objXPathNavigator_Minute = objXPathDocument_Para.CreateNavigator().SelectSingleNode("DATETIME/MINUTE");
                    if (objXPathNavigator_Minute != null)
                    {
                        strB_Values.Append(":" + objXPathNavigator_Minute.Value);
                    }
                    objXPathNavigator_Second = objXPathDocument_Para.CreateNavigator().SelectSingleNode("DATETIME/SECOND");
                    if (objXPathNavigator_Second != null)
                    {
                        strB_Values.Append(":" + objXPathNavigator_Second.Value);
                    }
                    if (strB_Values.Length > 0)
                    {
                        // For DATE, everything from the first T on is cut, so yyyy-mm-ddThh:mi:ss
                        // becomes yyyy-mm-dd; DATETIME keeps the whole string. A value with none
                        // of the tags leaves the builder empty and the result null.
                        str_ParameterReturnValue = (str_PrameterDataType.ToUpper() == ProcessManagerConstants.DATE) ? strB_Values.ToString().Split('T')[0] : strB_Values.ToString();
                    }
                    break;
                default:
                    break;
            }

        }


        /// <summary>
        /// Method to Encode Characters less than(&lt;) or greater than(&gt;)
        private void EncodeLessThanGraterThan(ref string str_ParameterValue)
        {
            str_ParameterValue.Replace("<", "&lt;");
            str_ParameterValue.Replace(">", "&gt;");
        }

        /// <summary>
        /// Method to Decode characters from (&lt;) and (&gt;) to ( less than (<) or greater than (>)
        private void DecodeLessThanGraterThan(ref string str_ParameterValue)
        {
            str_ParameterValue.Replace("&lt;", "<");
            str_ParameterValue.Replace("&gt;", ">");
        }

        /// Collect it a List of Entityfact
        private void MapActualParamToRDF(XPathNavigator nav_Activity, string str_Parameter, out List<EntityFacetCollection> lstEFObj)
        {
            string str_ActualParameterID = null;
            string str_DataType = null;
            XPathNavigator xNav_XPNav_RDF = null;
            XPathNavigator xNav_ActualParameterID = null;
            XPathNavigator xNav_ActualPara = null;
            XPathNavigator xNav_DataType = null;
            XPathNodeIterator xNav_XPNodeIt = null;
            XPathNodeIterator xNav_MemberIt = null;

            // The list is always created, so callers get an empty list rather than null when
            // nothing matches.
            lstEFObj = new List<EntityFacetCollection>();

            if (string.IsNullOrEmpty(str_Parameter) == false)
            {
                // The direction is compared after upper-casing it. A value equal to neither
                // INPUTPARAMETERS nor OUTPUTPARAMETERS selects no section, and the list stays
                // empty.
                if ((str_Parameter.ToUpper() == ProcessManagerConstants.INPUTPARAMETERS))
                {
                    xNav_ActualPara = nav_Activity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTUALPARAMETERS/WEBMETHODACTUALPARAMETERS/MESSAGEIN/ACTUALPARAMETERS");
                }
                else if ((str_Parameter.ToUpper() == ProcessManagerConstants.OUTPUTPARAMETERS))
                {
                    xNav_ActualPara = nav_Activity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTUALPARAMETERS/WEBMETHODACTUALPARAMETERS/MESSAGEOUT/ACTUALPARAMETERS");
                }
            }

            // The workflow's relevant data fields are handed to PutDataFieldInList together with
            // each parameter ID.
            xNav_XPNav_RDF = nav_Activity.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS");

            if (xNav_ActualPara != null && xNav_ActualPara.HasChildren == true)
            {
                xNav_XPNodeIt = xNav_ActualPara.Select(ProcessManagerConstants.ACTUALPARAMETER);
                if (xNav_XPNodeIt.Count > 0)
                {
                    // Parameters are visited by SEQUENCENUMBER from 1 up to the element count
                    // rather than in document order, so the list follows the numbering. With three
                    // parameters numbered 1, 2 and 4, number 4 is never reached.
                    for (int nNodeIterator = 1; nNodeIterator <= xNav_XPNodeIt.Count; nNodeIterator++)
                    {
                        xNav_ActualParameterID = xNav_ActualPara.SelectSingleNode("ACTUALPARAMETER[SEQUENCENUMBER='" + nNodeIterator + "']");
                        if (xNav_ActualParameterID != null)
                        {
                            str_DataType = xNav_ActualParameterID.SelectSingleNode("TYPE").Value;
                            // SIMPLE adds the parameter's own ID. COMPLEX adds each member's ID in
                            // document order but not the parent's. Any other TYPE adds nothing.
                            if (string.IsNullOrEmpty(str_DataType) == false && ((str_DataType.ToUpper()) == ProcessManagerConstants.SIMPLE))
                            {
                                str_ActualParameterID = xNav_ActualParameterID.SelectSingleNode("ACTUALPARAMETERID").Value;
                                PutDataFieldInList(str_ActualParameterID, xNav_XPNav_RDF, ref lstEFObj);
                            }
                            else if (string.IsNullOrEmpty(str_DataType) == false && ((str_DataType.ToUpper()) == ProcessManagerConstants.COMPLEX))
                            {
                                xNav_MemberIt = xNav_ActualParameterID.Select("MEMBERS/MEMBER");
                                while (xNav_MemberIt.MoveNext())
                                {
                                    xNav_DataType = xNav_MemberIt.Current;
                                    str_ActualParameterID = xNav_DataType.SelectSingleNode("ACTUALPARAMETERID").Value;
                                    PutDataFieldInList(str_ActualParameterID, xNav_XPNav_RDF, ref lstEFObj);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

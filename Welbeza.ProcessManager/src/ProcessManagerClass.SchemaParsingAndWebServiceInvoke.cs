/*
 * Walks an XML schema held in obj_XmlSchema, starting from a qualified type name, and builds a
 * flat XML fragment that lists each element with a SequenceNumber attribute. It descends from
 * complex types to their sequence or all particles and then to each element, recursing through
 * element references and named or inline types. A shared hash set stops a complex type from being
 * entered again while it is already on the walk path. The rest runs a web service activity: it
 * loads activity details, fills input data field values, builds and sends a SOAP request, and
 * writes response values back into process data fields. Helpers fetch a registered WSDL by id,
 * merge activity and definition parameter messages, and reshape error XML. Errors travel as
 * serialized XML strings, and most steps treat a null or empty string as success.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;                
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Linq;


using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Welbeza.ProcessManager
{
  /// <summary>
	///    This is Process Manager class# Handles Process Management functionality.
	/// </summary>
	public partial class ProcessManagerClass : WelbezaBase
	{
    #region XMLUtilities
    // Complex types currently being walked, so that a type nested inside itself is not entered again.
    private HashSet<XmlSchemaComplexType> obj_ComplexTypesInProgress = new HashSet<XmlSchemaComplexType>();

    /// <summary>
    /// Resolves a qualified type name to a complex type through obj_XmlSchema and returns its
    /// flattened element fragment through the out parameter, numbering the first child with
    /// int32_SequenceNo.
    /// </summary>
    private void ParseTypeByQName(XmlQualifiedName xmlQName_Type,
                                 out string str_MessageParameter, int int32_SequenceNo)
    {
      XmlSchemaComplexType obj_SchemaType = null;

      // Assigned up front so the out parameter is set on every path; it stays null when the lookup
      // returns null, which tells the caller that no complex type matched.
      str_MessageParameter = null;

      // The cast requires the lookup result to be a complex type or null, because the code does no
      // type check of its own before casting.
      obj_SchemaType = (XmlSchemaComplexType)obj_XmlSchema.Find(xmlQName_Type,
                                                                typeof(System.Xml.Schema.XmlSchemaComplexType));
      if (obj_SchemaType != null)
      {
        str_MessageParameter = ParseComplexType(obj_SchemaType,
                                                int32_SequenceNo);
      }

    }// End Of ParseTypeByQName

    /// <summary>
    /// Returns the concatenated fragments of the type's child elements. The hash set makes
    /// recursive schemas finite: a type that contains itself gives an empty string at the inner
    /// repeat.
    /// </summary>
    private string ParseComplexType(XmlSchemaComplexType xmlSchemaComplexType,
                                    int int32_SequenceNo)
    {
      StringBuilder obj_StringBuilder = null;

      obj_StringBuilder = new StringBuilder(200);

      // HashSet.Add returns false when the type is already being walked higher up this recursion,
      // so an empty string is returned there and infinite recursion is avoided.
      if (obj_ComplexTypesInProgress.Add(xmlSchemaComplexType) == false)
      {
        return obj_StringBuilder.ToString();
      }

      try
      {
        // The output comes from the Particle alone, so a complex type without a particle
        // contributes an empty string.
        if (xmlSchemaComplexType.Particle != null)
        {
          obj_StringBuilder.Append(Parse_ParticleContent(xmlSchemaComplexType.Particle,
                                                         int32_SequenceNo));
        }
      }
      finally
      {
        // Removing the type in finally, even when an exception is thrown, lets the same type be
        // expanded again in sibling branches. For example, type A with two child elements of type
        // B expands B twice, but if B contains B, the inner B is cut off.
        obj_ComplexTypesInProgress.Remove(xmlSchemaComplexType);
      }

      return obj_StringBuilder.ToString();

    }// End Of ParseComplexType

    /// <summary>
    /// Routes xs:all and xs:sequence to the same item walk, so both produce the same numbering. Any
    /// other particle kind leaves the result null, and callers append null as nothing.
    /// </summary>
    private string Parse_ParticleContent(XmlSchemaParticle xmlSchemaParticle,
                                         int int32_SequenceNo)
    {
      string s = null;

      if (xmlSchemaParticle is XmlSchemaAll)
      {
        s = Parse_SequenceContent(((XmlSchemaAll)xmlSchemaParticle).Items,
                                                (int32_SequenceNo));
      
      }
      else if (xmlSchemaParticle is XmlSchemaSequence)
      {
        s = Parse_SequenceContent(((System.Xml.Schema.XmlSchemaSequence)xmlSchemaParticle).Items,
                                                (int32_SequenceNo));
      }
      else if (xmlSchemaParticle is XmlSchemaGroupRef)
      {
      }
      else
      {
      }

      return s;

    }// End Of Parse_ParticleContent

    /// <summary>
    /// Numbers the items one after another, starting at int32_SequenceNo. The counter is a by-value
    /// copy, so the caller's own number does not move.
    /// </summary>
    private string Parse_SequenceContent(XmlSchemaObjectCollection xmlSchemaObjectCollection,
                                         int int32_SequenceNo)
    {
      StringBuilder obj_StringBuilder = null;

      obj_StringBuilder = new StringBuilder(50);

      //'do for each           
      foreach (XmlSchemaObject xmlSchemaObject in xmlSchemaObjectCollection)
      {
        // The post-increment hands each item the current number and then advances it. With a start
        // of 1, three items get 1, 2 and 3, and an item that produces no text still uses up a
        // number.
        obj_StringBuilder.Append(GetItemType(xmlSchemaObject, int32_SequenceNo++));
      }
      return obj_StringBuilder.ToString();
    }// End Of Parse_SequenceContent

    /// <summary>
    /// Dispatches a single sequence item: elements and nested complex types each have their own
    /// parser, and any other schema object yields an empty string.
    /// </summary>
    private string GetItemType(XmlSchemaObject xmlSchemaObject,int int32_SequenceNo)
    {
      StringBuilder obj_StringBuilder = null;

      obj_StringBuilder = new StringBuilder(200);

      if (xmlSchemaObject is System.Xml.Schema.XmlSchemaElement)
      {
        obj_StringBuilder.Append(ParseXmlSchemaElement((System.Xml.Schema.XmlSchemaElement)xmlSchemaObject,
                                                       int32_SequenceNo));
      }
      else if (xmlSchemaObject is System.Xml.Schema.XmlSchemaComplexType)
      {
        obj_StringBuilder.Append(ParseComplexType((System.Xml.Schema.XmlSchemaComplexType)xmlSchemaObject,
                                                  int32_SequenceNo));
      }
      return obj_StringBuilder.ToString();

    }//End Of GetItemType

    /// <summary>
    /// Produces the fragment for one element by checking, in order, for a ref, then a named type,
    /// then an inline type, and taking the first that is present. Leaf elements become self-closing
    /// tags that carry their sequence number, and named complex types become a wrapper tag whose
    /// children restart numbering at 1.
    /// </summary>
    private string ParseXmlSchemaElement(XmlSchemaElement xmlSchemaElement,
                                         int int32_SequenceNo)
    {
      StringBuilder obj_StringBuilder = null;
      XmlSchemaComplexType obj_SchemaType = null;
      
      obj_StringBuilder = new StringBuilder(200);
      // An element reference is resolved to the referenced global element, which is then parsed
      // with the same sequence number. This reference form takes priority over any type
      // information on the element.
      if (xmlSchemaElement.RefName.IsEmpty == false)
      {
        // When the referenced element is not found, the reference produces no output at all.
        if (obj_XmlSchema.Find(xmlSchemaElement.RefName, typeof(System.Xml.Schema.XmlSchemaElement)) != null)
        {
          obj_StringBuilder.Append(ParseXmlSchemaElement((System.Xml.Schema.XmlSchemaElement)obj_XmlSchema.Find(xmlSchemaElement.RefName,
                                                                                                                 typeof(System.Xml.Schema.XmlSchemaElement)),
                                                                                                                 int32_SequenceNo));
        }
      }
      else if (xmlSchemaElement.SchemaTypeName.IsEmpty == false)
      {
        // The complex-type lookup and the XSD-namespace check below are two separate ifs rather
        // than an else pair. Each one adds its own output when its condition holds.
        obj_SchemaType = (XmlSchemaComplexType)obj_XmlSchema.Find(xmlSchemaElement.SchemaTypeName,
                                                                        typeof(System.Xml.Schema.XmlSchemaComplexType));
        if (obj_SchemaType != null)
        {
          // A complex type with an empty name has its children merged in place at the current
          // number, so those children carry on the numbering of the parent's sequence.
          if (string.IsNullOrEmpty(obj_SchemaType.Name) == true)
          {
            obj_StringBuilder.Append(ParseComplexType(obj_SchemaType, int32_SequenceNo));
          }
          else
          {
            // A named complex type is wrapped in a tag marked Type='Complex'. For example, an
            // element Address of type AddressType at number 2 gives <Address Type='Complex'
            // SequenceNumber='2' > followed by the children and </Address>.
            obj_StringBuilder.Append("<" + xmlSchemaElement.Name +
                                     " Type='Complex' SequenceNumber='" + int32_SequenceNo + "' >");
            // Children of the wrapped type are numbered from 1 because they sit inside their own
            // wrapper element.
            obj_StringBuilder.Append(ParseComplexType(obj_SchemaType, 1));
            obj_StringBuilder.Append("</" + xmlSchemaElement.Name + ">");
          }
        }

        // Built-in XSD types give a leaf tag. For example, element Age of type xs:int at number 3
        // gives <Age SequenceNumber='3' />.
        if (GetXmlSchemaDataType(xmlSchemaElement.SchemaTypeName) == true)
        {
          obj_StringBuilder.Append("<" + xmlSchemaElement.Name +                                   
                                     " SequenceNumber='" + int32_SequenceNo + "' />");
        }
      }
      else if (xmlSchemaElement.SchemaType != null)
      {
        // An inline simple type is treated as a leaf in the same way as a built-in XSD type.
        if (xmlSchemaElement.SchemaType is XmlSchemaSimpleType)
        {
          obj_StringBuilder.Append("<" + xmlSchemaElement.Name +                                      
                                        " SequenceNumber='" + int32_SequenceNo + "' />");
        }
        else if (xmlSchemaElement.SchemaType is XmlSchemaComplexType)
        {
          obj_SchemaType = (XmlSchemaComplexType)xmlSchemaElement.SchemaType;
          // An inline complex type with an empty name is merged into the current numbering, just
          // like a nameless named-type lookup.
          if (string.IsNullOrEmpty(obj_SchemaType.Name) == true)
          {
            obj_StringBuilder.Append(ParseComplexType(obj_SchemaType, int32_SequenceNo));
          }
          else
          {
            // A named inline complex type restarts its children at 1, but no wrapper element is
            // written here.
            obj_StringBuilder.Append(ParseComplexType(obj_SchemaType, 1));
          }
        }
      }
      
      return obj_StringBuilder.ToString();
    }//End Of ParseXmlSchemaElement

    /// <summary>
    /// Returns true only when the name's namespace is exactly the W3C XML Schema namespace, which
    /// is what built-in types such as xs:string use. Any other namespace, including the empty one,
    /// gives false.
    /// </summary>
    private bool GetXmlSchemaDataType(XmlQualifiedName xmlQualifiedName)
    {
      if (xmlQualifiedName.Namespace == "http://www.w3.org/2001/XMLSchema")
      {
        return true;
      }

      return false;

    }//End of GetXmlSchemaDataType
    #endregion
    
    #region Web Service Activity

    #region "Get And Invoke"

    /// <summary>
    /// Looks up one registered WSDL by id through a SEARCH request and returns serialized error
    /// XML, or null on success. On success XML_WSDL receives the WSDL content. The ref flag is only
    /// ever set to true, so the caller's starting value survives unless the record allows no
    /// anonymous access and asks for credentials in the SOAP header.
    /// </summary>
    private string GetWSDLForWebService(string str_RegWSDLID, out string XML_WSDL, ref bool bool_CredentialsInSOAPHeader)
    {
      string str_SearchResponse = null;
      StringBuilder str_SearchRequest = null;
      Welbeza.Framework.OMInterface obj_OM = null;
      string str_ErrorXML = null;
      ALError obj_ALError = null;
      StringReader obj_StringReader = null;
      XPathDocument obj_XPathDoc = null;
      XPathNavigator nav_RegisteredWSDL = null;
      XPathNavigator nav_WSDL = null;
      XPathNavigator nav_CredsInSOAPHeader = null;
      XPathNavigator nav_AnonymousAccess = null;

      str_SearchRequest = new StringBuilder(500);
      // The request selects the id, the anonymous-access flag, the credentials-in-header flag and
      // the WSDL fields, filtered case-insensitively on the id. SecurityElement.Escape turns XML
      // special characters in the id into entities so they cannot break the request markup.
      str_SearchRequest.Append(@"<SEARCH>
                                          <TARGETOBJECT>REGISTEREDWSDL</TARGETOBJECT>
                                          <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                          <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                           <TARGETENTITY>
                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <SELECTIONLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>REGISTEREDWSDLID</FIELDNAME>
                                                        <ALIAS>REGISTEREDWSDLID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION> 
                                                        <FIELDNAME>ANONYMOUSACCESS</FIELDNAME>
                                                        <ALIAS>ANONYMOUSACCESS</ALIAS>                                               
                                                    </EXPRESSION>    
                                                    <EXPRESSION> 
                                                        <FIELDNAME>CREDENTIALSINSOAPHEADER</FIELDNAME>
                                                        <ALIAS>CREDENTIALSINSOAPHEADER</ALIAS>                                               
                                                    </EXPRESSION>                                                    
                                                    <EXPRESSION>
                                                        <FIELDNAME>WSDL</FIELDNAME>
                                                        <ALIAS>WSDL</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTIONLIST>
                                                <FILTERLIST>
							        <FILTER>
							            <EXPRESSION>REGISTEREDWSDLID</EXPRESSION>
							            <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(str_RegWSDLID) + @"</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
						            </FILTER>
					            </FILTERLIST>
                                        </TARGETENTITY>
                                    </SEARCH>");

      obj_OM = new Welbeza.Framework.OMInterface(UserID, CurrentLanguage, TenantName);
      ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager",
                        this.SessionID.ToString(), "Process Manager (GetWSDLForWebService):- Before GetHierarchialData In GetWSDLForWebService() function.");
      // GetHierarchialData returns error XML directly and passes the result set back through the
      // ref string.
      str_ErrorXML = obj_OM.GetHierarchialData(str_SearchRequest.ToString(), ref str_SearchResponse);
      ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager",
                       this.SessionID.ToString(), "Process Manager (GetWSDLForWebService):- After GetHierarchialData In GetWSDLForWebService() function.");
      // Success needs both an empty error string and a non-empty response. An empty response with
      // no error is still reported as an error, with a null inner detail.
      if (string.IsNullOrEmpty(str_ErrorXML) && !string.IsNullOrEmpty(str_SearchResponse))
      {
        obj_StringReader = new StringReader(str_SearchResponse);
        obj_XPathDoc = new XPathDocument(obj_StringReader);
        nav_RegisteredWSDL = obj_XPathDoc.CreateNavigator();
        
        // Only the first REGISTEREDWSDL row is read. InnerXml keeps the WSDL markup itself instead
        // of flattening it to text.
        nav_WSDL = nav_RegisteredWSDL.SelectSingleNode("REGISTEREDWSDLCOLLECTION/REGISTEREDWSDL/WSDL");
        if (nav_WSDL != null)
        {
          XML_WSDL = nav_WSDL.InnerXml;
        }
        else
        {
          // A response that has rows but no WSDL node counts as not found. XML_WSDL is cleared so
          // that the out parameter is assigned on every path.
          obj_ALError = new ALError(ErrorCodes.NOT_FOUND, "WSDL not found.",
                                    ErrorObjectType.Object_Entity, "Entity", ErrorType.Error, null, null);
          str_ErrorXML = obj_ALError.Serialize();
          XML_WSDL = null;
          return str_ErrorXML;    
        }
        nav_AnonymousAccess = nav_RegisteredWSDL.SelectSingleNode("REGISTEREDWSDLCOLLECTION/REGISTEREDWSDL/ANONYMOUSACCESS");
        // The flags are compared as exact strings. The header flag is consulted only when
        // ANONYMOUSACCESS is "0", and only "1" sets it.
        if (nav_AnonymousAccess != null && nav_AnonymousAccess.Value.Equals("0"))
        {
          nav_CredsInSOAPHeader = nav_RegisteredWSDL.SelectSingleNode("REGISTEREDWSDLCOLLECTION/REGISTEREDWSDL/CREDENTIALSINSOAPHEADER");
          if (nav_CredsInSOAPHeader != null && nav_CredsInSOAPHeader.Value.Equals("1"))
          {
            bool_CredentialsInSOAPHeader = true;
          }
        }
      }
      else
      {
        // The error from the search is nested as the inner detail of a NOT_FOUND error.
        obj_ALError = new ALError(ErrorCodes.NOT_FOUND, "Error while getting WSDL.",
                                  ErrorObjectType.Object_Entity, "Entity", ErrorType.Error, null, str_ErrorXML);
        str_ErrorXML = obj_ALError.Serialize();
        XML_WSDL = null;
        return str_ErrorXML;

      }
      return str_ErrorXML;
    }

    /// <summary>
    /// Builds a WEBMETHODACTUALPARAMETERS document that holds MESSAGEIN and then MESSAGEOUT. For
    /// each message the activity's own copy is used when both it and the definition have children
    /// and their parameter counts match. When the activity lacks that message, the definition's
    /// copy is used. A count mismatch, or an activity message with no matching definition message,
    /// returns error XML and sets the out parameter to null.
    /// </summary>
    private string PrepareActualParametersXML(XPathNavigator nav_WebServiceActvity,
                                              XPathNavigator nav_ActivityDef,
                                              out string xml_WebMethodActualParam)
    {
      string str_ErrorXML = null;

      StringBuilder str_InputXMLBuilder = null;
      XPathNavigator nav_MessageIn = null;
      XPathNavigator nav_MessageOut = null;
      XPathNavigator nav_DefMessageIn = null;
      XPathNavigator nav_DefMessageOut = null;

      ALError obj_ALError = null;
      bool bool_InParamsMatch = true;
      bool bool_OutParamsMatch = true;
      
      str_InputXMLBuilder = new StringBuilder(750);

      // Definition messages are read from ACTIVITY_WEBSERVICE under the definition node. Either
      // one may be absent, and each check below allows for that.
      nav_DefMessageIn = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/MESSAGEIN");
      nav_DefMessageOut = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/MESSAGEOUT");

      str_InputXMLBuilder.Append("<WEBMETHODACTUALPARAMETERS>");

      // A missing or childless activity node skips all matching and copies whatever definition
      // messages have children.
      if ((nav_WebServiceActvity != null) && nav_WebServiceActvity.HasChildren == true)
      {

        nav_MessageIn = nav_WebServiceActvity.SelectSingleNode("MESSAGEIN");
        nav_MessageOut = nav_WebServiceActvity.SelectSingleNode("MESSAGEOUT");

       
        if (nav_MessageIn != null && nav_MessageIn.HasChildren == true && nav_DefMessageIn != null && nav_DefMessageIn.HasChildren == true)
        {
          // Only the number of ACTUALPARAMETER entries is compared, so two messages with equal
          // counts pass even if their parameter names differ.
          bool_InParamsMatch = ValidateParameters(nav_MessageIn, nav_DefMessageIn);
          //match number of parameters.
          if (bool_InParamsMatch == true)
          {
            str_InputXMLBuilder.Append(nav_MessageIn.OuterXml);          
          }
          else
          {
            obj_ALError = new ALError(ErrorCodes.INVALID, "Actual Parameter details for IN parameters from InputXML are not valid.",
                                      ErrorObjectType.Object_Entity, "Entity", ErrorType.Error, null, nav_WebServiceActvity.OuterXml);
            str_ErrorXML = obj_ALError.Serialize();
            xml_WebMethodActualParam = null;
            return str_ErrorXML;
          }          
        }
        else
        {
          // The definition copy is used only when the activity has no MESSAGEIN at all. An
          // activity with an empty MESSAGEIN while the definition has parameters appends nothing
          // and raises no error.
          if (nav_DefMessageIn != null && nav_DefMessageIn.HasChildren == true && nav_MessageIn == null)
          {
            //Activity contains some message IN params. Use those and fill with the named in params.
            str_InputXMLBuilder.Append(nav_DefMessageIn.OuterXml);
          }
          // An activity MESSAGEIN, even an empty one, is rejected when the definition declares no
          // MESSAGEIN.
          if (nav_MessageIn != null && nav_DefMessageIn == null)
          {
            obj_ALError = new ALError(ErrorCodes.INVALID, "Activity details from InputXML are not valid.",
                                      ErrorObjectType.Object_Entity, "Entity", ErrorType.Error, null, nav_WebServiceActvity.OuterXml);
            str_ErrorXML = obj_ALError.Serialize();
            xml_WebMethodActualParam = null;
            return str_ErrorXML;
          }
        }

        //Out Params
        if (nav_MessageOut != null && nav_MessageOut.HasChildren == true && nav_DefMessageOut != null && nav_DefMessageOut.HasChildren == true)
        {
          //match number of parameters.
          bool_OutParamsMatch = ValidateParameters(nav_MessageOut, nav_DefMessageOut);
          if (bool_OutParamsMatch == true)
          {
            str_InputXMLBuilder.Append(nav_MessageOut.OuterXml);            
          }
          else
          {
            obj_ALError = new ALError(ErrorCodes.INVALID, "Actual Parameter details for OUT parameters from InputXML are not valid.",
                                      ErrorObjectType.Object_Entity, "Entity", ErrorType.Error, null, nav_WebServiceActvity.OuterXml);
            str_ErrorXML = obj_ALError.Serialize();
            xml_WebMethodActualParam = null;
            return str_ErrorXML;
          }
        }
        else
        {
          // The same rules apply to the out message: the definition is copied only when the
          // activity has no MESSAGEOUT node.
          if (nav_DefMessageOut != null && nav_DefMessageOut.HasChildren == true && nav_MessageOut == null)
          {
            //Activity contains some message Out params. Use those and fill with the named Out params.
            str_InputXMLBuilder.Append(nav_DefMessageOut.OuterXml);
          }
          // An activity MESSAGEOUT with no definition counterpart is rejected with the same error
          // text used for the in message.
          if (nav_MessageOut != null && nav_DefMessageOut == null)
          {
            obj_ALError = new ALError(ErrorCodes.INVALID, "Activity details from InputXML are not valid.",
                                      ErrorObjectType.Object_Entity, "Entity", ErrorType.Error, null, nav_WebServiceActvity.OuterXml);
            str_ErrorXML = obj_ALError.Serialize();
            xml_WebMethodActualParam = null;
            return str_ErrorXML;
          }
        }
      }
      else
      {
        //Activity node is empty.
        if (nav_DefMessageIn != null && nav_DefMessageIn.HasChildren == true)
        {
          str_InputXMLBuilder.Append(nav_DefMessageIn.OuterXml);                   
        }
        if (nav_DefMessageOut != null && nav_DefMessageOut.HasChildren == true)
        {
          str_InputXMLBuilder.Append(nav_DefMessageOut.OuterXml);
        }
      }

      // On every path that reaches this point str_ErrorXML is still null, so the caller receives a
      // null error together with the finished parameter XML.
      str_InputXMLBuilder.Append("</WEBMETHODACTUALPARAMETERS>");
      xml_WebMethodActualParam = str_InputXMLBuilder.ToString();
      return str_ErrorXML;
    }
    
    /// <summary>
    /// Returns true when both messages hold the same number of ACTUALPARAMETERS/ACTUALPARAMETER
    /// nodes, including the case where both hold zero. Names, order and values are not compared.
    /// </summary>
    private bool ValidateParameters(XPathNavigator nav_InputMessage, XPathNavigator nav_DefMessage)
    {
      XPathNodeIterator nodeList1 = null;
      XPathNodeIterator nodeList2 = null;

      nodeList2 = nav_DefMessage.Select("ACTUALPARAMETERS/ACTUALPARAMETER");
      nodeList1 = nav_InputMessage.Select("ACTUALPARAMETERS/ACTUALPARAMETER");

      if (nodeList2.Count == nodeList1.Count)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Runs one web service activity and returns error XML, or null or empty on success. It loads
    /// the stored activity, gathers input data field values, and for the SOAP protocol builds the
    /// operation and header XML. It then hands off to PrepareSOAPXMLandInvokeWebService, which
    /// sends the request and maps the response. Each failing step is wrapped in an invocation error
    /// with its own code.
    /// </summary>
    private string invoke_WebServiceActivity(XPathNavigator ActivityNavigator)
    {
      string str_ActivityID = null;
      string xml_ResponseXML = null;      
      string xml_ActivityStoreContentResult = null;
      string str_ErrorXML = null;
      string str_SOAPOperationXML = null;
      string str_SOAPHeaderXML = null;
      XPathDocument doc_Activity = null;
      XPathNavigator nav_ProtocolXML = null;
      XPathNavigator nav_ActivityNavigator = null;
      List<EntityFacetCollection> obj_EFCollection = null;
      Welbeza.ALWebServiceInterface.ALSOAPClass obj_SOAPClass =
          new Welbeza.ALWebServiceInterface.ALSOAPClass();
      string str_NameSpace = null;

      #region Get Activity Details
      // The incoming navigator must have an ACTIVITYID child, because its Value is read without a
      // null check.
      str_ActivityID = (ActivityNavigator.SelectSingleNode("ACTIVITYID")).Value;
      str_ErrorXML = this.GetWebServiceActivityDetails(str_ActivityID, out xml_ActivityStoreContentResult);
      #endregion
      
      if (string.IsNullOrEmpty(str_ErrorXML) && !string.IsNullOrEmpty(xml_ActivityStoreContentResult))
      {
        #region Create Necessary Objects
        // Every later step works on the ACTIVITYCOLLECTION/ACTIVITY node parsed from the stored
        // activity content.
        doc_Activity = new XPathDocument(new StringReader(xml_ActivityStoreContentResult));
        nav_ActivityNavigator = doc_Activity.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");
        #endregion

        #region Get Data Field Values
        // Count is read right after this call, so the code relies on MapActualParamToRDF always
        // returning a non-null list. An empty list skips the data field fetch entirely.
        MapActualParamToRDF(nav_ActivityNavigator, "INPUTPARAMETERS", out obj_EFCollection);
        if (obj_EFCollection.Count > 0)
        {
          // GetDataFieldValues fills values into the same list by ref. Unlike the other checks
          // here, failure is tested with != null, so an empty string counts as failure.
          str_ErrorXML = GetDataFieldValues(ref obj_EFCollection);
          if (str_ErrorXML != null)
          {
            str_ErrorXML = obj_SOAPClass.PrepareInvocationErrorXML("WEBSERVICE_ERROR_GETTINGDATAFIELDS",
                                    "Error while retrieving Data Fields for Activity: " + str_ActivityID,
                                    "invoke_WebServiceActivity()", str_ErrorXML, null);
            return str_ErrorXML;
          }
        }
        #endregion

        #region Call Web Service
        nav_ProtocolXML = nav_ActivityNavigator.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/WEBSERVICEPROTOCOL");        
        if (nav_ProtocolXML != null && !string.IsNullOrEmpty(nav_ProtocolXML.Value))
        {
          // The protocol is compared in upper case, so values such as "soap" or "Soap" also take
          // the SOAP path.
          if (nav_ProtocolXML.Value.ToUpper() == "SOAP")
          {
            // The namespace produced here is passed on unchanged to the invocation step, together
            // with the operation XML.
            str_ErrorXML = PrepareSOAPOperationXML(nav_ActivityNavigator, obj_EFCollection, out str_NameSpace, out str_SOAPOperationXML);
            if (!string.IsNullOrEmpty(str_ErrorXML))
            {
              str_ErrorXML = obj_SOAPClass.PrepareInvocationErrorXML("WEBSERVICE_ERROR_PREPARINGSOAPXML",
                                    "Error while preparing SOAP Operation XML for Activity: " + str_ActivityID,
                                    "invoke_WebServiceActivity()", str_ErrorXML, null);
              return str_ErrorXML;
            }          

            str_ErrorXML = PrepareSOAPHeaderXML(nav_ActivityNavigator, out str_SOAPHeaderXML);
            if (!string.IsNullOrEmpty(str_ErrorXML))
            {
              str_ErrorXML = obj_SOAPClass.PrepareInvocationErrorXML("WEBSERVICE_ERROR_PREPARINGSOAPHEADERXML",
                                    "Error while preparing SOAP Header XML for Activity: " + str_ActivityID,
                                    "invoke_WebServiceActivity()", str_ErrorXML, null);
              return str_ErrorXML;
            }
            // The result of invocation and response mapping becomes this method's result, and it
            // is returned without further wrapping.
            str_ErrorXML = PrepareSOAPXMLandInvokeWebService(nav_ActivityNavigator, str_SOAPOperationXML,
                                                            str_SOAPHeaderXML, str_NameSpace, out xml_ResponseXML);
          }
          else if (nav_ProtocolXML.Value.ToUpper() == "REST")
          {
          }
        }
        else
        {
          // A missing or empty WEBSERVICEPROTOCOL stops the run, and the activity XML is attached
          // as the error detail.
          str_ErrorXML = obj_SOAPClass.PrepareInvocationErrorXML("WEBSERVICE_ERROR_PROTOCOLNOTPROVIDED",
                                    "Protocol for invoking Web Serivice not provided.",
                                    "invoke_WebServiceActivity()", nav_ActivityNavigator.OuterXml, null);
          return str_ErrorXML;
        }
        #endregion
      }
      else
      {
        str_ErrorXML = obj_SOAPClass.PrepareInvocationErrorXML("WEBSERVICE_ERROR_GETTINGACTIVITYDETAILS",
                       "Error While getting Web Service Activity Details for Activity: " + str_ActivityID,
                       "invoke_WebServiceActivity()", str_ErrorXML, null);
        return str_ErrorXML;
      }

      return str_ErrorXML;
    }
    
    /// <summary>
    /// Reads the port, endpoint path, SOAP action and timeout from the activity's WEBSERVICEINFO,
    /// and credentials when the registered WSDL calls for them. It builds the SOAP envelope,
    /// invokes the service, and maps a non-empty response into process data fields. Missing
    /// settings stay null, and a missing timeout stays 0.
    /// </summary>
    private string PrepareSOAPXMLandInvokeWebService(XPathNavigator nav_Activity, string XML_SOAPOperationXML,
                                        string XML_SOAPHeaderXML, string str_NameSpace, out string XML_ResponseXML)
    {

      string XML_SOAPXML = null;
      string str_WebServiceLink = null;
      string str_WebServiceMethodName = null;
      string str_SoapAction = null;
      string str_PortName = null;
      int int_TimeOut = 0;
      string str_UserName = null;
      string str_Password = null;
      bool bool_Base64 = false;
      string str_WSCoonfigurations = null;
      string str_WSDL = null;
      string str_ErrorXML = null;

      XPathNavigator nav_PortNameXML = null;
      XPathNavigator nav_PathXML = null;
      XPathNavigator nav_SoapActionXML = null;
      XPathNavigator nav_TimeoutXML = null;
      XPathNavigator nav_CredsInSOAPHeader = null;
      XPathNavigator nav_Base64XML = null;      
      XPathNavigator nav_WSDLXML = null;
      XPathNavigator nav_WSSConfigurationsXML = null;
      // This SOAP helper carries session, user, tenant and language, unlike the parameterless
      // instance that invoke_WebServiceActivity uses only to format errors.
      Welbeza.ALWebServiceInterface.ALSOAPClass obj_SOAPClass =
          new Welbeza.ALWebServiceInterface.ALSOAPClass(this.SessionID.ToString(), this.UserID.ToString(),
                                                          this.TenantName, this.CurrentLanguage, "ProcessManager");
      XML_ResponseXML = null;

      //Get SOAPXML;
      #region Get SOAPXML Elements
      nav_PortNameXML = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/PORTNAME");
      if (nav_PortNameXML != null && !string.IsNullOrEmpty(nav_PortNameXML.Value))
      {
        str_PortName = nav_PortNameXML.Value;
      }
      nav_PathXML = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/PATH");
      if (nav_PathXML != null && !string.IsNullOrEmpty(nav_PathXML.Value))
      {
        str_WebServiceLink = nav_PathXML.Value;
      }
      nav_SoapActionXML = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/SOAPACTION");
      if (nav_SoapActionXML != null && !string.IsNullOrEmpty(nav_SoapActionXML.Value))
      {
        str_SoapAction = nav_SoapActionXML.Value;
      }

      nav_TimeoutXML = nav_Activity.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/OPERATIONTIMEOUT");
      if (nav_TimeoutXML != null && !string.IsNullOrEmpty(nav_TimeoutXML.Value))
      {
        // Convert.ToInt32 throws on text that is not an integer: "30" gives 30, but "30s" raises a
        // FormatException that is not caught here.
        int_TimeOut = Convert.ToInt32(nav_TimeoutXML.Value);
      }  
      #endregion

      nav_CredsInSOAPHeader = nav_Activity.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/CREDENTIALSINSOAPHEADER");      
      // Credentials are fetched only when CREDENTIALSINSOAPHEADER is exactly "0". If the value is
      // "1", empty or missing, the user name and password stay null.
      if (nav_CredsInSOAPHeader != null && !string.IsNullOrEmpty(nav_CredsInSOAPHeader.Value) && nav_CredsInSOAPHeader.Value.Equals("0"))
      {
        #region Get Details of if Credentials In SOAP Header
        str_ErrorXML = GetUserNamePassword(nav_Activity, out str_UserName,
                                       out str_Password);
        if (!string.IsNullOrEmpty(str_ErrorXML))
        {
          str_ErrorXML = obj_SOAPClass.PrepareInvocationErrorXML("WEBSERVICE_ERROR_GETTINGUSERANDPASSWORD",
                                  "Error while getting UserName and Password.",
                                  "PrepareSOAPXMLandInvokeWebService()", str_ErrorXML, null);
          XML_ResponseXML = null;
          return str_ErrorXML;
        }
        

        // Base64 encoding is switched on only when at least one credential is non-empty and
        // CREDENTIALSENCODINGMETHOD matches BASE64 in any letter case.
        if (!string.IsNullOrEmpty(str_UserName) || !string.IsNullOrEmpty(str_Password))
        {
          nav_Base64XML = nav_Activity.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/CREDENTIALSENCODINGMETHOD");          
          if (nav_Base64XML != null && !string.IsNullOrEmpty(nav_Base64XML.Value) && nav_Base64XML.Value.ToUpper() == "BASE64")
          {
            bool_Base64 = true;
          }
        }
        #endregion
      }
      
      // PrepareSOAPXML combines the port name, operation XML and header XML into the full SOAP
      // message and returns it through the ref parameter.
      str_ErrorXML = obj_SOAPClass.PrepareSOAPXML(str_PortName, XML_SOAPOperationXML, 
                                                  XML_SOAPHeaderXML, ref XML_SOAPXML);
      if (!string.IsNullOrEmpty(str_ErrorXML))
      {
        str_ErrorXML = obj_SOAPClass.PrepareInvocationErrorXML("WEBSERVICE_ERROR_PREPARINGSOAPXML",
                                  "Error while preparing SOAP XML.",
                                  "PrepareSOAPXMLandInvokeWebService()", str_ErrorXML, null);
        XML_ResponseXML = null;
        return str_ErrorXML;
      }

      nav_WSDLXML = nav_Activity.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/WSDL");
      if (nav_WSDLXML != null)
      {
        // The WSDL is passed as its inner markup. When the node is missing, str_WSDL stays null.
        str_WSDL = nav_WSDLXML.InnerXml;
      }
      nav_WSSConfigurationsXML = nav_Activity.SelectSingleNode("ACTIVITY_WSDL/REGISTEREDWSDL/WSSCONFIGURATIONXML");
      if (nav_WSSConfigurationsXML == null)
      {
        // A missing WSS configuration is passed on as an empty string rather than null.
        str_WSCoonfigurations = string.Empty;
      }
      else
      {
        str_WSCoonfigurations = nav_WSSConfigurationsXML.InnerXml;
      }


      str_ErrorXML = obj_SOAPClass.InvokeWebService(str_WebServiceLink, str_SoapAction, str_WebServiceMethodName, int_TimeOut,
                                       str_UserName, str_Password, bool_Base64, str_WSCoonfigurations,
                                       str_NameSpace, XML_SOAPXML, str_WSDL, ref XML_ResponseXML);


      // Errors from the invocation itself are returned as they are, without the invocation-error
      // wrapper that the other steps add, and the response is cleared.
      if (!string.IsNullOrEmpty(str_ErrorXML))
      {
        XML_ResponseXML = null;
        return str_ErrorXML;
      }
      

      // An empty response skips data field mapping, and the method then returns the empty error
      // from the invocation as success.
      if (!string.IsNullOrEmpty(XML_ResponseXML))
      {
        str_ErrorXML = MapResponseToRDF(nav_Activity, XML_ResponseXML);
        if (!string.IsNullOrEmpty(str_ErrorXML))
        {
          str_ErrorXML = obj_SOAPClass.PrepareInvocationErrorXML("WEBSERVICE_ERROR_UPDATINGRDF",
                                    "Error while updating RDF.",
                                    "PrepareSOAPXMLandInvokeWebService()", str_ErrorXML, null);
          XML_ResponseXML = null;
          return str_ErrorXML;
        }
      }
      
      return str_ErrorXML;
    }
    
    /// <summary>
    /// Reshapes arbitrary error XML into a single ERROR element. It takes the first ERRORCODE,
    /// ERRORMESSAGE or MESSAGE, ERRORTYPE, SOAPEXCEPTION and FUNCTIONNAME found at any depth,
    /// supplies defaults for a missing code, message or type, and appends a timestamp and the full
    /// original XML. Null or empty input returns null.
    /// </summary>
    private string PrepareWebServiceInvocationError(string ErrorXMLString)
    {
      XPathDocument doc_Error = default(XPathDocument);
      XPathNavigator nav_ErrorCode = null;
      XPathNavigator nav_ErrorText = null;
      XPathNavigator nav_ErrorType = null;
      XPathNavigator nav_StackTrace = null;
      XPathNavigator nav_SOAPException = null;
      XPathNavigator nav_FunctionName = null;
      StringBuilder obj_Builder = null;

      obj_Builder = new StringBuilder(100);
      if (string.IsNullOrEmpty(ErrorXMLString) == false)
      {
        obj_Builder.Append("<ERROR>");
        doc_Error = new XPathDocument(new System.IO.StringReader(ErrorXMLString));
        // descendant:: from the document root finds the first ERRORCODE at any depth. The input
        // must be well-formed XML, or XPathDocument throws.
        nav_ErrorCode = doc_Error.CreateNavigator().SelectSingleNode("descendant::ERRORCODE");
        if (nav_ErrorCode != null)
        {
          // Value is the element's full text, so any SUBCODE text inside ERRORCODE also appears
          // here, as well as in ERRORSUBCODE below.
          obj_Builder.Append("<ERRORCODE>" + nav_ErrorCode.Value + "</ERRORCODE>");
          if (nav_ErrorCode.SelectSingleNode("SUBCODE") != null)
          {
            obj_Builder.Append("<ERRORSUBCODE>" + nav_ErrorCode.SelectSingleNode("SUBCODE").Value + "</ERRORSUBCODE>");
          }
        }
        else
        {
          obj_Builder.Append("<ERRORCODE>WEBSERVICE_ERROR_PREPARESOAPXMLANDCALLWEBSERVICE</ERRORCODE>");
        }

        nav_ErrorText = doc_Error.CreateNavigator().SelectSingleNode("descendant::ERRORMESSAGE");
        if (nav_ErrorText == null)
        {
          // MESSAGE is used as the message when no ERRORMESSAGE exists anywhere in the input.
          nav_ErrorText = doc_Error.CreateNavigator().SelectSingleNode("descendant::MESSAGE");
        }
        if (nav_ErrorText != null)
        {         
            // The message text goes through ALSpecialCharHandling.TrimAndReplaceSpecialChars
            // before it is embedded; the stack trace is treated the same way.
            obj_Builder.Append("<ERRORMESSAGE>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(nav_ErrorText.Value) + "</ERRORMESSAGE>");          
        }
        else
        {
          obj_Builder.Append("<ERRORMESSAGE>Error While preparing SOAP XML and invoking Web Service.</ERRORMESSAGE>");
        }

        nav_ErrorType = doc_Error.CreateNavigator().SelectSingleNode("descendant::ERRORTYPE");
        if (nav_ErrorType != null)
        {
          obj_Builder.Append("<ERRORTYPE>" + nav_ErrorType.Value + "</ERRORTYPE>");
          // A stack trace is copied only when the error type matches EXCEPTION in any letter case.
          if (!string.IsNullOrEmpty(nav_ErrorType.Value) && nav_ErrorType.Value.ToUpper() == "EXCEPTION")
          {
            nav_StackTrace = doc_Error.CreateNavigator().SelectSingleNode("descendant::STACKTRACE");
            if (nav_StackTrace != null)
            {
              obj_Builder.Append("<STACKTRACE>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(nav_StackTrace.Value) + "</STACKTRACE>");
            }
          }
        }
        else
        {
          obj_Builder.Append("<ERRORTYPE>ERROR</ERRORTYPE>");
        }

        nav_SOAPException = doc_Error.CreateNavigator().SelectSingleNode("descendant::SOAPEXCEPTION");
        if (nav_SOAPException != null)
        {
          // The SOAP exception's inner markup is appended directly inside ERROR, without a
          // wrapping element.
          obj_Builder.Append(nav_SOAPException.InnerXml);
        }

        nav_FunctionName = doc_Error.CreateNavigator().SelectSingleNode("descendant::FUNCTIONNAME");
        if (nav_FunctionName != null)
        {
          obj_Builder.Append("<METHODNAME>" + nav_FunctionName.Value + "</METHODNAME>");
        }       

        // The date parts come from DateTime.Today and the time parts from DateTime.Now, read
        // separately. The whole input document is embedded again under ERRORXML.
        obj_Builder.Append(@"<ERRORDATETIME>
                                            <DAY>" + DateTime.Today.Day.ToString() + @"</DAY>
                                            <MONTH>" + DateTime.Today.Month.ToString() + @"</MONTH>
                                            <YEAR>" + DateTime.Today.Year.ToString() + @"</YEAR>
                                            <HOUR>" + DateTime.Now.Hour.ToString() + @"</HOUR>
                                            <MINUTE>" + DateTime.Now.Minute.ToString() + @"</MINUTE>
                                            <SECOND>" + DateTime.Now.Second.ToString() + @"</SECOND>
                                        </ERRORDATETIME>
                                        <ERRORXML>" + doc_Error.CreateNavigator().OuterXml + @"</ERRORXML>
                                    </ERROR>");

      }

      // The builder is empty only when the input was null or empty, which is the case that returns
      // null.
      if (obj_Builder.Length > 0)
      {
        return obj_Builder.ToString();
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Writes web service response values into process data fields. It builds the output parameter
    /// list from OUTPUTPARAMETERS, fills it from the response XML, and updates the data fields with
    /// status COMPLETED. Each failure is wrapped in an ALEngineError with a MOREINFO note and
    /// returned as its collection XML.
    /// </summary>
    private string MapResponseToRDF(XPathNavigator nav_Activity, string XML_ResponseXML)
    {
      string str_ErrorXML = null;
      List<EntityFacetCollection> obj_EFCollection = null;
      Welbeza.Services.Engines.ALEngineError obj_Error = null;
      System.Collections.Specialized.StringDictionary objstr_ErrorInfo = null;


      #region update process data fields with response values
      MapActualParamToRDF(nav_Activity, "OUTPUTPARAMETERS", out obj_EFCollection);
      // The same list built by MapActualParamToRDF is filled in place by ref, so the two calls
      // must run in this order.
      str_ErrorXML = GetResponseValuesInEFList(nav_Activity, XML_ResponseXML, ref obj_EFCollection);

      if (!string.IsNullOrEmpty(str_ErrorXML))
      {
        objstr_ErrorInfo = new System.Collections.Specialized.StringDictionary();
        objstr_ErrorInfo.Add("MOREINFO", "Error while getting response values.");
        obj_Error = new Welbeza.Services.Engines.ALEngineError();
        obj_Error.AppendError("ACTIVITY_GETRESPONSEVALUESINEFLIST_FAILED", this.GetType().ToString(),
                              "MapResponseToRDF()", null, objstr_ErrorInfo, null, str_ErrorXML);
        str_ErrorXML = obj_Error.ErrorCollectionXML;
        return str_ErrorXML;
      }
      // When the output parameter list is empty, no data fields are updated and the error from the
      // value step, null or empty, is returned as success.
      if (obj_EFCollection.Count > 0)
      {
        // "COMPLETED" is the status passed along with the updated values. The third argument is
        // null.
        str_ErrorXML = UpdateProcessDataFields("COMPLETED", obj_EFCollection, null);
        if (!string.IsNullOrEmpty(str_ErrorXML))
        {
          objstr_ErrorInfo = new System.Collections.Specialized.StringDictionary();
          objstr_ErrorInfo.Add("MOREINFO", "Error while updating response values.");
          obj_Error = new Welbeza.Services.Engines.ALEngineError();
          obj_Error.AppendError("ACTIVITY_UPDATEPROCESSDATAFIELDS_FAILED", this.GetType().ToString(),
                                "MapResponseToRDF()", null, objstr_ErrorInfo, null, str_ErrorXML);
          str_ErrorXML = obj_Error.ErrorCollectionXML;
          return str_ErrorXML; 
        }
      }
      #endregion

      return str_ErrorXML;
    }

    #endregion

    #endregion

  }
}

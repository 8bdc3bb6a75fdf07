/*
 * Merges binder file mappings sent with a request into the stored BINDERFILEMAPPING XML, checks
 * whether a stored source-to-destination file mapping still holds, and builds the WEBSERVICEINFO
 * XML that describes a web service activity. For the web service path, PrepareWebServiceInfoXML
 * reads each setting from the runtime input first and falls back to the activity definition. It
 * then calls GetActualAndOverLoadedOperationName, GetWSDLForWebService and
 * GetOperationDetailsFromWSDL in that order, and the last reads the WSDL with
 * System.Web.Services.Description. GetOperationDetailsFromWSDL stores the WSDL schemas in the
 * obj_XmlSchema field, which ParseElementByQName reads, so that parse can only follow it. Errors
 * come back as serialized ALError strings; success returns null.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web.Services.Description;
using log4net.Config;
using log4net;
namespace Welbeza.ProcessManager
{
	public partial class ProcessManagerClass : Welbeza.WelbezaBase
	{
		/// <summary>
		///Private method to prepare Setbinderfilemapping xml.
		/// </summary>
		/// <param name="EFC_BinderFile">List of EntityFacetCollection contains list of parameters.</param>
		/// <param name="str_ProcessStatus">Process status(IN PROGRESS, COMPLETED).</param>
		/// <param name="xpNav_BinderFileMapping">XPathNavigator object contains BINDERFILEMAPPING xml.</param>
		/// <param name="strBinderFileMapping">String containing XML of BINDER file mapping.</param>
		/// <returns>Error XML or Null.</returns>
		private string GetBinderFileMappingXML(List<EntityFacetCollection> EFC_BinderFile, string str_ProcessStatus, XPathNavigator xpNav_BinderFileMapping, ref string strBinderFileMapping)
		{
			StringBuilder sb_BinderFileMapping = null;
			string dataType = null;
			string actualParameterID = null;
			XPathDocument bindFileSystemDOM = null;
			XPathNavigator xpNavBindFS = null;
			XPathNavigator xpNavBinderFS = null;
			XmlNode xmlNodeBinderMappingElem = null;
			string binderID = null;
			string binderStr = null;
			string resourceName = null;
			XmlDocument OutputXMLDOM = null;
			XmlNode outputMetadataRootElem = null;
			XmlDocument outputXMLDOM = null;
			XmlNodeList fileMappingElems = null;
			XmlNode xmlNodeBinderMapping = null;
			string sourceFileID = null;
			string OperationName = null;
			// Collects whole BINDERMAPPING elements produced for each BINDER parameter. At the end
			// they are joined, without a wrapper, into strBinderFileMapping.
			sb_BinderFileMapping = new StringBuilder(1000);
			// With no stored mapping navigator, nothing is parsed. strBinderFileMapping keeps its
			// incoming value and the method returns null.
			if (xpNav_BinderFileMapping != null)
			{
				outputXMLDOM = new XmlDocument();
				// The incoming mapping must be well-formed XML whose root is MAPPINGXML, because
				// later lookups use the absolute-style path MAPPINGXML/BINDERMAPPING from the
				// document node.
				outputXMLDOM.LoadXml(strBinderFileMapping);
				OutputXMLDOM = new XmlDocument();
				// Works on a separate XmlDocument copy of the stored mapping, so edits below
				// change this copy and not the navigator passed in.
				OutputXMLDOM.LoadXml(xpNav_BinderFileMapping.OuterXml);
				// Null when the stored XML has no BINDERFILEMAPPING/MAPPINGXML path. In that case
				// no stored BINDERMAPPING can be found, and every incoming one is treated as new.
				outputMetadataRootElem = OutputXMLDOM.SelectSingleNode("BINDERFILEMAPPING/MAPPINGXML");
				foreach (EntityFacetCollection entityFacetObj in EFC_BinderFile)
				{
					foreach (ParameterMap parameterMapObj in entityFacetObj.ParameterMapList)
					{
						dataType = parameterMapObj.DataType;
						// Parameters with an empty value are skipped while the process is still
						// running. Once the status is COMPLETED (in any letter case), they are
						// processed too. The status and DataType must be non-null, because ToUpper
						// is called on them.
						if (string.IsNullOrEmpty(parameterMapObj.ParameterValue) && (str_ProcessStatus.ToUpper() != "COMPLETED"))
						{
							continue;
						}
						// Only the BINDER data type is handled; every other data type drops to the
						// break and is ignored.
						switch (dataType.ToUpper())
						{
							case "BINDER":
							{
								// GetBinder returns a resource name and the binder XML through
								// binderStr. The mapping is merged only when the name is empty.
								// The name is overwritten for each BINDER parameter, so the method
								// returns the value from the last one processed.
								resourceName = GetBinder(entityFacetObj, out binderStr);
								if (string.IsNullOrEmpty(resourceName))
								{
									bindFileSystemDOM = new XPathDocument(new System.IO.StringReader(binderStr));
									XPathNavigator navigatorTemp = bindFileSystemDOM.CreateNavigator();
									// For TypeName "CASE" and parameter "Docs", the path is
									// CASECOLLECTION/CASE/FILESYSTEM/BINDER[FIELDNAME='Docs'],
									// which picks the binder's file list for this field.
									xpNavBindFS = navigatorTemp.SelectSingleNode(entityFacetObj.TypeName + "COLLECTION/" + entityFacetObj.TypeName + "/FILESYSTEM/BINDER[FIELDNAME='" + parameterMapObj.ParameterName + "']");
									if (xpNavBindFS != null)
									{
										if (outputMetadataRootElem != null)
										{
											// Looks for a stored mapping with the same sequence
											// number and actual parameter ID, for example
											// SEQNO='2' and APID='15'. The incoming mapping below
											// is matched by the same pair.
											xmlNodeBinderMapping = outputMetadataRootElem.SelectSingleNode("BINDERMAPPING[@SEQNO='" + parameterMapObj.SequenceNumber + "' and @APID='" + parameterMapObj.ActualParameterID + "']");
										}
										xmlNodeBinderMappingElem = outputXMLDOM.SelectSingleNode("MAPPINGXML/BINDERMAPPING[@SEQNO='" + parameterMapObj.SequenceNumber + "' and @APID='" + parameterMapObj.ActualParameterID + "']");
										// Only an incoming mapping exists. Each FILE's DFID holds
										// a sequence order in the binder. For example, DFID="3" is
										// matched to FILE[SEQUENCEORDER=3], DFID is replaced by
										// that file's FILEID, and the Operation attribute is
										// dropped. If no file has order 3, the FILE element is
										// removed.
										if ((xmlNodeBinderMapping == null) && (xmlNodeBinderMappingElem != null))
										{
											fileMappingElems = xmlNodeBinderMappingElem.SelectNodes("FILE");
											foreach (XmlNode fileMappingElem in fileMappingElems.Cast<XmlNode>().ToList())
											{
												// Removing a child while iterating is possible
												// because the loop runs over a copy of the list
												// that SelectNodes returned.
												sourceFileID = null;
												sourceFileID = ((XmlElement)fileMappingElem).GetAttribute("DFID", "");
												// DFID is inserted unquoted as a number, so it must
												// hold digits. An empty value would make the XPath
												// expression invalid.
												xpNavBinderFS = xpNavBindFS.SelectSingleNode("FILE[SEQUENCEORDER=" + sourceFileID + "]");
												if (xpNavBinderFS != null)
												{
													((XmlElement)fileMappingElem).SetAttribute("DFID", xpNavBinderFS.SelectSingleNode("FILEID").Value);
													((XmlElement)fileMappingElem).RemoveAttribute("Operation");
												}
												else
												{
													xmlNodeBinderMappingElem.RemoveChild(fileMappingElem);
												}
											}
											// The translated incoming mapping itself becomes the
											// output element, because there is nothing stored to
											// merge into.
											sb_BinderFileMapping.Append(xmlNodeBinderMappingElem.OuterXml);
										}
										else if ((xmlNodeBinderMapping != null) && (xmlNodeBinderMappingElem != null))
										{
											fileMappingElems = xmlNodeBinderMappingElem.SelectNodes("FILE");
											foreach (XmlNode fileMappingElem in fileMappingElems)
											{
												sourceFileID = null;
												OperationName = null;
												OperationName = ((XmlElement)fileMappingElem).GetAttribute("Operation", "");
												// A FILE without an Operation becomes "Empty". That
												// matches neither case, so the element is left
												// unchanged and copied as it is into the stored
												// mapping at the end.
												if (string.IsNullOrEmpty(OperationName))
												{
													OperationName = "Empty";
												}
												switch (OperationName.ToUpper())
												{
													case "REMOVEMAPPING":
													{
														// For REMOVEMAPPING, DFID is preferred and SFID is
														// used only when DFID is empty. Only the first
														// stored FILE that matches is removed.
														binderID = ((XmlElement)fileMappingElem).GetAttribute("DFID", "");
														actualParameterID = ((XmlElement)fileMappingElem).GetAttribute("SFID", "");
														if (!string.IsNullOrEmpty(binderID))
														{
															XmlNode node = xmlNodeBinderMapping.SelectSingleNode("FILE[@DFID='" + binderID + "']");
															if (node != null)
															{
																xmlNodeBinderMapping.RemoveChild(node);
															}
														}
														else if (!string.IsNullOrEmpty(actualParameterID))
														{
															XmlNode node = xmlNodeBinderMapping.SelectSingleNode("FILE[@SFID='" + actualParameterID + "']");
															if (node != null)
															{
																xmlNodeBinderMapping.RemoveChild(node);
															}
														}
														// The instruction element is removed from the
														// incoming mapping so that it is not copied into the
														// stored mapping below.
														xmlNodeBinderMappingElem.RemoveChild(fileMappingElem);
														break;
													}
													case "CREATEMAPPING":
													{
														sourceFileID = ((XmlElement)fileMappingElem).GetAttribute("DFID", "");
														// CREATEMAPPING uses the same sequence-order to
														// FILEID translation as the new-mapping case, and
														// drops the FILE when no binder file has that order.
														xpNavBinderFS = xpNavBindFS.SelectSingleNode("FILE[SEQUENCEORDER=" + sourceFileID + "]");
														if (xpNavBinderFS != null)
														{
															((XmlElement)fileMappingElem).SetAttribute("DFID", xpNavBinderFS.SelectSingleNode("FILEID").Value);
															((XmlElement)fileMappingElem).RemoveAttribute("Operation");
														}
														else
														{
															xmlNodeBinderMappingElem.RemoveChild(fileMappingElem);
														}
														break;
													}
												}
											}
											// Whatever FILE elements remain in the incoming
											// mapping are appended to the stored mapping as text.
											// No check is made for a FILE that is already present.
											xmlNodeBinderMapping.InnerXml += xmlNodeBinderMappingElem.InnerXml;
											sb_BinderFileMapping.Append(xmlNodeBinderMapping.OuterXml);
										}
									}
								}
							}
							break;
						}
					}
				}
				// If any BINDER parameter produced output, the result holds only those
				// BINDERMAPPING elements. Otherwise it holds the stored MAPPINGXML content, and if
				// that node is absent the input string is left as it was.
				if (sb_BinderFileMapping.Length > 0)
				{
					strBinderFileMapping = sb_BinderFileMapping.ToString();
				}
				else if (outputMetadataRootElem != null)
				{
					strBinderFileMapping = outputMetadataRootElem.InnerXml;
				}
			}
			// Returns null when there was no navigator or no BINDER parameter; otherwise it
			// returns the last GetBinder result.
			return resourceName;
		}
		/// <summary>
		///Private method to check whether the binder file mapping exists.
		/// </summary>
		/// <param name="PmObj">ParameterMap Object.</param>
		/// <param name="OutputXML">String containing XML having list of parameters.</param>
		/// <param name="xpNavFileSystem">XPathNavigator object pointing to FILESYSTEM node.</param>
		/// <param name="xpNav_BinderFileMapping">XPathNavigator object contains BINDERFILEMAPPING xml.</param>
		/// <param name="str_SearchFor">Flag to search for source file or destination file.</param>
		/// <param name="str_SourceFileID">String containing the source File ID.</param>
		/// <param name="str_DestFileID">String containing the destination File ID.</param>
		/// <param name="bool_RemoveMapping">Boolean variable to determine whether the mapping node to be removed.</param>
		/// <returns>True if mapping exists else false.</returns>
		private bool IsMappingExists(ParameterMap PmObj, string OutputXML, XPathNavigator xpNavFileSystem, XPathNavigator xpNav_BinderFileMapping, string str_SearchFor, out string str_SourceFileID, out string str_DestFileID, out bool bool_RemoveMapping)
		{
			bool bool_FileExists = false;
			XPathNavigator xpNav_Mapping = null;
			XPathNavigator xpNav_File = null;
			string str_Temp = null;
			// The out values start null and false, so every path that returns early still gives
			// the caller defined values.
			str_SourceFileID = null;
			str_DestFileID = null;
			bool_RemoveMapping = false;
			if (xpNav_BinderFileMapping != null)
			{
				xpNav_Mapping = xpNav_BinderFileMapping.SelectSingleNode("MAPPINGXML/BINDERMAPPING[@SEQNO='" + PmObj.SequenceNumber + "' and @APID='" + PmObj.ActualParameterID + "']");
			}
			// A result is computed only when a stored mapping with at least one child exists and a
			// FILESYSTEM node is given. Otherwise the method returns false with null IDs.
			if (xpNav_Mapping != null && xpNav_Mapping.HasChildren == true && xpNavFileSystem != null)
			{
				// DEST treats the FILESYSTEM node as the destination file. For example, FILEID 12
				// leads to FILE[@DFID='12'] with SFID 40, and the method then looks for
				// "<FILEID>40</FILEID>" in the parameter value.
				if ((string.IsNullOrEmpty(str_SearchFor) == false) && (str_SearchFor.ToUpper() == "DEST"))
				{
					// The FILESYSTEM node must contain a FILEID child, because Value is read from
					// the lookup without a null check.
					str_DestFileID = xpNavFileSystem.SelectSingleNode("FILEID").Value;
					xpNav_File = xpNav_Mapping.SelectSingleNode("FILE[@DFID='" + str_DestFileID + "']");
					if (xpNav_File != null)
					{
						str_SourceFileID = xpNav_File.GetAttribute("SFID", "");
						if (string.IsNullOrEmpty(str_SourceFileID) == false)
						{
							str_Temp = "<FILEID>" + str_SourceFileID + "</FILEID>";
							// This is a plain, case-sensitive substring test on the raw XML text,
							// so the tag must be spelled exactly as shown.
							if (PmObj.ParameterValue.Contains(str_Temp))
							{
								bool_FileExists = true;
							}
							else
							{
								// The mapped source file is no longer in the parameter value, so
								// the caller is told the mapping is stale. If the FILE is found
								// but its SFID is empty, both flags stay false.
								bool_RemoveMapping = true;
							}
						}
					}
				}
				else if ((string.IsNullOrEmpty(str_SearchFor) == false) && (str_SearchFor.ToUpper() == "SOURCE"))
				{
					str_SourceFileID = xpNavFileSystem.SelectSingleNode("FILEID").Value;
					xpNav_File = xpNav_Mapping.SelectSingleNode("FILE[@SFID='" + str_SourceFileID + "']");
					if (xpNav_File != null)
					{
						str_DestFileID = xpNav_File.GetAttribute("DFID", "");
						if (string.IsNullOrEmpty(str_DestFileID) == false)
						{
							str_Temp = "<FILEID>" + str_DestFileID + "</FILEID>";
							if (OutputXML.Contains(str_Temp))
							{
								bool_FileExists = true;
							}
							else
							{
								bool_RemoveMapping = true;
							}
						}
					}
				}
			}
			return bool_FileExists;
		}
		/// <summary>
		///Private method to prepare WEBSERVICE magic parameter Xml.
		/// </summary>
		/// <param name="nav_ActivityDef">XPathNavigator object pointing to ACTIVITY node.</param>
		/// <param name="InputXMLRootNode">XPathNavigator object pointing input XML.</param>
		/// <param name="WSActivityInformation">String containing XML of Web Service information.</param>
		/// <param name="str_WSDLID">String containing ID of the registered WSDL.</param>
		/// <returns>Error XML or Null.</returns>
		private string PrepareWebServiceInfoXML(XPathNavigator nav_ActivityDef, XPathNavigator InputXMLRootNode, out string WSActivityInformation, out string str_WSDLID)
		{
			string OutPutXML = null;
			StringBuilder operationDef = null;
			string str_WSDLXML = null;
			string str_OperationsAction = null;
			string str_HeaderParamName = null;
			string str_NameSpaceURI = null;
			string str_SOAPAction = null;
			string str_WSDL = null;
			string str_PortName = null;
			string str_WebServiceName = null;
			XPathNavigator xPathNavTemp = null;
			XPathNavigator xpNav_WebServices = null;
			bool bool_UseActivityDef = false;
			bool bool_UseActivityWebService = false;
			bool bool_HeaderParam = false;
			ALError albaseErrObj = null;
			string str_ActualOperationName = null;
			string str_OverLoadedOperationName = null;
			operationDef = new StringBuilder(1000);
			// The builder always starts with this opening tag, and the closing tag is added at the
			// end on success.
			operationDef.Append("<WEBSERVICEINFO>");
			if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
			{
				// Runtime values under ACTIVITY_WEBSERVICE in the input take priority, but only
				// when that node has children. An empty node sends every lookup to the activity
				// definition.
				xpNav_WebServices = InputXMLRootNode.SelectSingleNode("ACTIVITY_WEBSERVICE");
				if (xpNav_WebServices != null && xpNav_WebServices.HasChildren)
				{
					bool_UseActivityWebService = true;
				}
			}
			ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (GetActualAndOverLoadedOperationName):- Before GetActualAndOverLoadedOperationName function.");
			GetActualAndOverLoadedOperationName(nav_ActivityDef, InputXMLRootNode, out str_ActualOperationName, out str_OverLoadedOperationName);
			ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (GetActualAndOverLoadedOperationName):- After GetActualAndOverLoadedOperationName function.");
			// The overloaded name is preferred for the OPERATIONNAME element. The actual name is
			// still required later for the WSDL lookup.
			if (string.IsNullOrEmpty(str_OverLoadedOperationName) == false)
			{
				operationDef.Append("<OPERATIONNAME>");
				operationDef.Append(str_OverLoadedOperationName);
				operationDef.Append("</OPERATIONNAME>");
			}
			else if (string.IsNullOrEmpty(str_ActualOperationName) == false)
			{
				operationDef.Append("<OPERATIONNAME>");
				operationDef.Append(str_ActualOperationName);
				operationDef.Append("</OPERATIONNAME>");
			}
			else
			{
				albaseErrObj = new ALError(ErrorCodes.WEBSERVICE_ERROR, "Operation for the Web Service Activity not found.", ErrorObjectType.Activity, "Entity", ErrorType.Error, null, InputXMLRootNode.OuterXml);
				OutPutXML = albaseErrObj.Serialize();
				WSActivityInformation = null;
				str_WSDLID = null;
				return OutPutXML;
			}
			// The same pattern repeats for port, path, timeout, WSDL ID and service name.
			// bool_UseActivityDef is set when the runtime input lacks the node, and the following
			// block then reads the activity definition instead.
			if (bool_UseActivityWebService == true)
			{
				xPathNavTemp = xpNav_WebServices.SelectSingleNode("WEBSERVICEOPERATION/WEBSERVICE/PORTNAME");
				// A runtime PORTNAME is accepted even when its text is empty, unlike WSDLID and
				// WEBSERVICENAME, which must be non-empty before the fallback is skipped.
				if (xPathNavTemp != null)
				{
					str_PortName = xPathNavTemp.Value;
					operationDef.Append("<PORTNAME>");
					// The element gets the processed text, while str_PortName keeps the raw value
					// that is later used to find the port in the WSDL.
					operationDef.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_PortName));
					operationDef.Append("</PORTNAME>");
					xPathNavTemp = null;
					bool_UseActivityDef = false;
				}
				else
				{
					bool_UseActivityDef = true;
				}
			}
			else
			{
				bool_UseActivityDef = true;
			}
			if (bool_UseActivityDef)
			{
				xPathNavTemp = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/WEBSERVICE/PORTNAME");
				if (xPathNavTemp != null)
				{
					str_PortName = xPathNavTemp.Value;
					operationDef.Append("<PORTNAME>");
					operationDef.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_PortName));
					operationDef.Append("</PORTNAME>");
					xPathNavTemp = null;
				}
				else
				{
					// With no port in either source, an empty element is written and str_PortName
					// stays null. The check before the WSDL lookup then fails with "Details about
					// Web Service not found."
					operationDef.Append("<PORTNAME></PORTNAME>");
				}
				bool_UseActivityDef = false;
			}
			if (bool_UseActivityWebService == true)
			{
				xPathNavTemp = xpNav_WebServices.SelectSingleNode("WEBSERVICEOPERATION/WEBSERVICE/ENDPOINT/EXTERNALREFERENCE/LOCATION");
				if (xPathNavTemp != null)
				{
					operationDef.Append("<PATH>");
					operationDef.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(xPathNavTemp.Value));
					operationDef.Append("</PATH>");
					xPathNavTemp = null;
					bool_UseActivityDef = false;
				}
				else
				{
					bool_UseActivityDef = true;
				}
			}
			else
			{
				bool_UseActivityDef = true;
			}
			if (bool_UseActivityDef == true)
			{
				xPathNavTemp = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/WEBSERVICE/ENDPOINT/EXTERNALREFERENCE/LOCATION");
				if (xPathNavTemp != null)
				{
					operationDef.Append("<PATH>");
					operationDef.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(xPathNavTemp.Value));
					operationDef.Append("</PATH>");
					xPathNavTemp = null;
				}
				else
				{
					operationDef.Append("<PATH></PATH>");
				}
				bool_UseActivityDef = false;
			}
			if (bool_UseActivityWebService == true)
			{
				xPathNavTemp = xpNav_WebServices.SelectSingleNode("WEBSERVICEOPERATION/TIMEOUT");
				if (xPathNavTemp != null)
				{
					operationDef.Append("<OPERATIONTIMEOUT>");
					// The timeout value is copied without being passed through
					// TrimAndReplaceSpecialChars, unlike the port and path.
					operationDef.Append(xPathNavTemp.Value);
					operationDef.Append("</OPERATIONTIMEOUT>");
					xPathNavTemp = null;
					bool_UseActivityDef = false;
				}
				else
				{
					bool_UseActivityDef = true;
				}
			}
			else
			{
				bool_UseActivityDef = true;
			}
			if (bool_UseActivityDef == true)
			{
				xPathNavTemp = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/TIMEOUT");
				if (xPathNavTemp != null)
				{
					operationDef.Append("<OPERATIONTIMEOUT>");
					operationDef.Append(xPathNavTemp.Value);
					operationDef.Append("</OPERATIONTIMEOUT>");
					xPathNavTemp = null;
				}
				else
				{
					operationDef.Append("<OPERATIONTIMEOUT></OPERATIONTIMEOUT>");
				}
				bool_UseActivityDef = false;
			}
			if (bool_UseActivityWebService == true)
			{
				xPathNavTemp = xpNav_WebServices.SelectSingleNode("WEBSERVICEOPERATION/WEBSERVICE/WSDLID");
				if (xPathNavTemp != null && string.IsNullOrEmpty(xPathNavTemp.Value) == false)
				{
					str_WSDL = xPathNavTemp.Value;
					bool_UseActivityDef = false;
				}
				else
				{
					bool_UseActivityDef = true;
				}
			}
			else
			{
				bool_UseActivityDef = true;
			}
			if (bool_UseActivityDef == true)
			{
				xPathNavTemp = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/WEBSERVICE/WSDLID");
				if (xPathNavTemp != null && string.IsNullOrEmpty(xPathNavTemp.Value) == false)
				{
					str_WSDL = xPathNavTemp.Value;
				}
				else
				{
					// Unlike port, path and timeout, a missing WSDL ID has no empty default and
					// ends the method with an error.
					albaseErrObj = new ALError(ErrorCodes.WEBSERVICE_ERROR, "Registered Web Service ID not found in Activity definition.", ErrorObjectType.Activity, "Entity", ErrorType.Error, null, InputXMLRootNode.OuterXml);
					OutPutXML = albaseErrObj.Serialize();
					WSActivityInformation = null;
					str_WSDLID = null;
					return OutPutXML;
				}
				bool_UseActivityDef = false;
			}
			if (bool_UseActivityWebService == true)
			{
				xPathNavTemp = xpNav_WebServices.SelectSingleNode("WEBSERVICEOPERATION/WEBSERVICE/WEBSERVICENAME");
				if (xPathNavTemp != null && string.IsNullOrEmpty(xPathNavTemp.Value) == false)
				{
					str_WebServiceName = xPathNavTemp.Value;
					bool_UseActivityDef = false;
				}
				else
				{
					bool_UseActivityDef = true;
				}
			}
			else
			{
				bool_UseActivityDef = true;
			}
			if (bool_UseActivityDef == true)
			{
				xPathNavTemp = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/WEBSERVICE/WEBSERVICENAME");
				if (xPathNavTemp != null && string.IsNullOrEmpty(xPathNavTemp.Value) == false)
				{
					str_WebServiceName = xPathNavTemp.Value;
				}
				else
				{
					albaseErrObj = new ALError(ErrorCodes.WEBSERVICE_ERROR, "Registered Web Service Name not found in Activity definition.", ErrorObjectType.Activity, "Entity", ErrorType.Error, null, InputXMLRootNode.OuterXml);
					OutPutXML = albaseErrObj.Serialize();
					WSActivityInformation = null;
					str_WSDLID = null;
					return OutPutXML;
				}
				bool_UseActivityDef = false;
			}
			// All four values are required here. The actual operation name is required even when
			// an overloaded name was given, because the WSDL is searched by the actual name.
			if (string.IsNullOrEmpty(str_WSDL) == false && string.IsNullOrEmpty(str_ActualOperationName) == false && string.IsNullOrEmpty(str_WebServiceName) == false && string.IsNullOrEmpty(str_PortName) == false)
			{
				ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (GetWSDLForWebService):- Before GetWSDLForWebService function.");
				OutPutXML = GetWSDLForWebService(str_WSDL, out str_WSDLXML, ref bool_HeaderParam);
				ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (GetWSDLForWebService):- After GetWSDLForWebService function.");
				// An error is raised only when GetWSDLForWebService reports one and returns no
				// WSDL text. A report that comes with WSDL text is ignored and overwritten by the
				// next call.
				if ((string.IsNullOrEmpty(OutPutXML) == false) && string.IsNullOrEmpty(str_WSDLXML))
				{
					albaseErrObj = new ALError(ErrorCodes.WEBSERVICE_ERROR, "Error while getting WSDL.", ErrorObjectType.Activity, "Entity", ErrorType.Error, null, InputXMLRootNode.OuterXml);
					OutPutXML = albaseErrObj.Serialize();
					WSActivityInformation = null;
					str_WSDLID = null;
					return OutPutXML;
				}
				if (bool_HeaderParam == true)
				{
					// "Required" is a signal to GetOperationDetailsFromWSDL, which replaces it
					// with the header part name from the WSDL, or with null when none is found.
					str_HeaderParamName = "Required";
				}
				ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (GetOperationDetailsFromWSDL):- Before GetOperationDetailsFromWSDL function.");
				OutPutXML = GetOperationDetailsFromWSDL(str_WSDLXML, str_WebServiceName, str_ActualOperationName, str_OverLoadedOperationName, str_PortName, out str_OperationsAction, out str_NameSpaceURI, out str_SOAPAction, ref str_HeaderParamName);
				ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (GetOperationDetailsFromWSDL):- After GetOperationDetailsFromWSDL function.");
				if (!string.IsNullOrEmpty(OutPutXML))
				{
					// The inner error XML is kept as the detail of the new error, rather than the
					// input XML.
					albaseErrObj = new ALError(ErrorCodes.WEBSERVICE_ERROR, "Error while getting operation details from WSDL.", ErrorObjectType.Activity, "Entity", ErrorType.Error, null, OutPutXML);
					OutPutXML = albaseErrObj.Serialize();
					WSActivityInformation = null;
					str_WSDLID = null;
					return OutPutXML;
				}
				if (string.IsNullOrEmpty(str_OperationsAction) == false)
				{
					// The parameter XML is inserted as markup rather than as escaped text, so it
					// nests as child elements.
					operationDef.Append("<OPERATIONPARAMETERS>");
					operationDef.Append(str_OperationsAction);
					operationDef.Append("</OPERATIONPARAMETERS>");
				}
				if (string.IsNullOrEmpty(str_NameSpaceURI) == false)
				{
					operationDef.Append("<NAMESPACEURI>");
					operationDef.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_NameSpaceURI));
					operationDef.Append("</NAMESPACEURI>");
				}
				if (string.IsNullOrEmpty(str_SOAPAction) == false)
				{
					operationDef.Append("<SOAPACTION>");
					operationDef.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_SOAPAction));
					operationDef.Append("</SOAPACTION>");
				}
				if (string.IsNullOrEmpty(str_HeaderParamName) == false)
				{
					operationDef.Append("<HEADERPARAMETERS>");
					operationDef.Append(str_HeaderParamName);
					operationDef.Append("</HEADERPARAMETERS>");
				}
			}
			else
			{
				albaseErrObj = new ALError(ErrorCodes.WEBSERVICE_ERROR, "Details about Web Service not found.", ErrorObjectType.Activity, "Entity", ErrorType.Error, null, InputXMLRootNode.OuterXml);
				OutPutXML = albaseErrObj.Serialize();
				WSActivityInformation = null;
				str_WSDLID = null;
				return OutPutXML;
			}
			// The opening tag was appended at the start, so this test always passes and
			// WSActivityInformation is always set when the method gets this far.
			if (operationDef.Length > 0)
			{
				operationDef.Append("</WEBSERVICEINFO>");
				WSActivityInformation = operationDef.ToString();
			}
			else 
				WSActivityInformation = null;
			// str_WSDL is always non-empty here, because both the runtime and the definition
			// lookups either set it or returned an error.
			if (string.IsNullOrEmpty(str_WSDL) == false)
			{
				str_WSDLID = str_WSDL;
			}
			else
			{
				str_WSDLID = null;
			}
			// On success this holds the null or empty result of GetOperationDetailsFromWSDL.
			return OutPutXML;
		}
		/// <summary>
		///Private method to get operation details from the WSDL.
		/// </summary>
		/// <param name="XML_WSDL">WSDL.</param>
		/// <param name="str_WebServiceName">Name of the Web Service.</param>
		/// <param name="str_OperationName">Operation Name.</param>
		/// <param name="str_OverLoadedOperationName">Over Loaded Operation Name.</param>
		/// <param name="str_PortName">Name of the Port.</param>
		/// <param name="XML_OperationParamXML">XML that contains details about Operation Parameters.</param>
		/// <param name="str_NameSpaceURI">Target NameSpace in the given WSDL.</param>
		/// <param name="str_SOAPAction">SOAP Action.</param>
		/// <param name="str_HeaderParamName">Header Parameter.</param>
		/// <returns>Error Xml or Null.</returns>
		private string GetOperationDetailsFromWSDL(string XML_WSDL, string str_WebServiceName, string str_OperationName, string str_OverLoadedOperationName, string str_PortName, out string XML_OperationParamXML, out string str_NameSpaceURI, out string str_SOAPAction, ref string str_HeaderParamName)
		{
			ServiceDescription obj_ServiceDescription = null;
			PortType obj_PortType = null;
			Port obj_Port = null;
			Service obj_Service = null;
			Binding obj_Binding = null;
			Message obj_InputMessage = null;
			SoapOperationBinding obj_SoapOperBinding = null;
			SoapHeaderBinding obj_SoapHeaderBinding = null;
			Soap12HeaderBinding obj_Soap12HeaderBinding = null;
			bool bool_WSDL_Op_Found = false;
			string operationParam = null;
			string OperationParam = null;
			StringBuilder operaionDef = null;
			string OutPutXML = null;
			ALError albaseErrObj = null;
			string ActualInputMessageName = null;
			string WSDLInputMessageName = null;
			string OperationIndex = null;
			NameValueCollection OpeartionNameANDIndex_NVCollection = null;
			Operation Operation_WSDL = null;
			int Int16_OperationCount = 0;
			int int32_ParamaterCount = 0;
			str_NameSpaceURI = null;
			str_SOAPAction = null;
			operaionDef = new StringBuilder(250);
			obj_ServiceDescription = ServiceDescription.Read(new System.IO.StringReader(XML_WSDL));
			if (obj_ServiceDescription != null)
			{
				// The WSDL's target namespace is returned as the namespace URI even when the
				// operation is not found later.
				str_NameSpaceURI = obj_ServiceDescription.TargetNamespace;
				obj_Service = (Service)obj_ServiceDescription.Services[str_WebServiceName];
				// Stores the WSDL's schemas in the shared obj_XmlSchema field, which
				// ParseElementByQName reads when it resolves message parts below.
				obj_XmlSchema = obj_ServiceDescription.Types.Schemas;
				if (obj_Service != null)
				{
					obj_Port = (Port)obj_Service.Ports[str_PortName];
					if (obj_Port != null)
					{
						// The binding is found by the local name of the port's binding reference;
						// the namespace of that qualified name is not used.
						obj_Binding = (Binding)obj_ServiceDescription.Bindings[obj_Port.Binding.Name];
						// When the binding is missing, no error is built. The method returns null,
						// and the parameter XML is null because the builder stays empty.
						if (obj_Binding != null)
						{
							obj_PortType = (PortType)obj_ServiceDescription.PortTypes[obj_Binding.Type.Name];
							// Maps each port type operation name to its positions, with one entry
							// per duplicate name. For example, operations [Add, Sub, Add] give Add
							// → "0","2" and Sub → "1".
							OpeartionNameANDIndex_NVCollection = new NameValueCollection(obj_PortType.Operations.Count);
							Int16_OperationCount = 0;
							foreach (Operation Operation_WSDLTemp in obj_PortType.Operations)
							{
								OpeartionNameANDIndex_NVCollection.Add(Operation_WSDLTemp.Name, Convert.ToString(Int16_OperationCount++));
							}
							foreach(OperationBinding oper in obj_Binding.Operations)
							{
								ActualInputMessageName = null;
								// For a name that appears more than once, the binding operation's
								// input name selects the port type operation whose input message
								// name is equal, or the one where both are empty. If none matches,
								// the loop ends on the last candidate, and the check below still
								// compares the binding input name with the requested overload.
								if (OpeartionNameANDIndex_NVCollection.GetValues(oper.Name).Length > 1)
								{
									ActualInputMessageName = oper.Input.Name;
									foreach (string operationIndex in OpeartionNameANDIndex_NVCollection.GetValues(oper.Name))
									{
										Operation_WSDL = obj_PortType.Operations[Convert.ToInt32(operationIndex)];
										if (Operation_WSDL != null)
										{
											WSDLInputMessageName = null;
											WSDLInputMessageName = Operation_WSDL.Messages.Input.Name;
											if ((string.IsNullOrEmpty(ActualInputMessageName) == false && ActualInputMessageName.Equals(WSDLInputMessageName)) || (string.IsNullOrEmpty(WSDLInputMessageName) && string.IsNullOrEmpty(ActualInputMessageName)))
											{
												break;
											}
										}
									}
								}
								else
								{
									// For a unique name, ActualInputMessageName stays null. Such
									// an operation then matches only when no overloaded name was
									// requested.
									OperationIndex = OpeartionNameANDIndex_NVCollection.GetValues(oper.Name).Length == 1 ? OpeartionNameANDIndex_NVCollection.GetValues(oper.Name)[0] : null;
									if (string.IsNullOrEmpty(OperationIndex) == false)
									{
										Operation_WSDL = obj_PortType.Operations[Convert.ToInt32(OperationIndex)];
									}
									else
									{
										Operation_WSDL = null;
									}
								}
								if (Operation_WSDL != null && Operation_WSDL.Name.Equals(str_OperationName))
								{
									// The name comparison is case-sensitive, and the requested
									// overloaded name must equal the binding operation's input
									// name.
									if ((string.IsNullOrEmpty(ActualInputMessageName) == false && ActualInputMessageName.Equals(str_OverLoadedOperationName)) || (string.IsNullOrEmpty(ActualInputMessageName) && string.IsNullOrEmpty(str_OverLoadedOperationName)))
									{
										// Only the SOAP 1.1 operation binding is searched for the
										// SOAP action. Without one, str_SOAPAction stays null.
										obj_SoapOperBinding = (SoapOperationBinding)oper.Extensions.Find(typeof(SoapOperationBinding));
										if (obj_SoapOperBinding != null)
										{
											if (string.IsNullOrEmpty(obj_SoapOperBinding.SoapAction) == false)
											{
												str_SOAPAction = obj_SoapOperBinding.SoapAction;
											}
											else
											{
												str_SOAPAction = null;
											}
										}
										// The header lookup runs only when the caller passed
										// "Required". It tries a SOAP 1.1 header first, then SOAP
										// 1.2, and otherwise clears the value. Any other incoming
										// value passes through unchanged.
										if (string.IsNullOrEmpty(str_HeaderParamName) == false && str_HeaderParamName.Equals("Required"))
										{
											obj_SoapHeaderBinding = (SoapHeaderBinding)oper.Input.Extensions.Find(typeof(SoapHeaderBinding));
											if (obj_SoapHeaderBinding != null)
											{
												if (string.IsNullOrEmpty(obj_SoapHeaderBinding.Part) == false)
												{
													str_HeaderParamName = obj_SoapHeaderBinding.Part;
												}
												else 
													str_HeaderParamName = null;
											}
											else
											{
												obj_Soap12HeaderBinding = (Soap12HeaderBinding)oper.Input.Extensions.Find(typeof(Soap12HeaderBinding));
												if (obj_Soap12HeaderBinding != null)
												{
													if (string.IsNullOrEmpty(obj_Soap12HeaderBinding.Part) == false)
													{
														str_HeaderParamName = obj_Soap12HeaderBinding.Part;
													}
													else 
														str_HeaderParamName = null;
												}
												else 
													str_HeaderParamName = null;
											}
										}
										// The wrapper element is named after the overloaded name
										// when there is one, so the parameter XML looks like
										// <Op><INPUTPARAMETERS>…</INPUTPARAMETERS><OUTPUTPARAMETERS>…</OUTPUTPARAMETERS></Op>.
										if (string.IsNullOrEmpty(str_OverLoadedOperationName) == false)
										{
											OperationParam = str_OverLoadedOperationName;
										}
										else
										{
											OperationParam = str_OperationName;
										}
										operaionDef.Append("<" + OperationParam + ">");
										// The message is looked up by the local name of the input
										// message reference.
										obj_InputMessage = (Message)obj_ServiceDescription.Messages[Operation_WSDL.Messages.Input.Message.Name];
										if (obj_InputMessage != null)
										{
											if (obj_InputMessage.Parts.Count > 0)
											{
												// Sequence numbers start at 1 within each message
												// and count every part, including parts that produce
												// no XML. For example, a type part followed by an
												// element part gives numbers 1 and 2.
												int32_ParamaterCount = 0;
												operaionDef.Append("<INPUTPARAMETERS>");
												foreach(MessagePart msgPart in obj_InputMessage.Parts)
												{
													int32_ParamaterCount++;
													// Type-based parts for which GetXmlSchemaDataType is
													// true become an empty element carrying the sequence
													// number. Other type parts go to ParseTypeByQName,
													// and element-based parts go to ParseElementByQName.
													if (msgPart.Type != System.Xml.XmlQualifiedName.Empty)
													{
														if (GetXmlSchemaDataType(msgPart.Type))
														{
															operaionDef.Append("<" + msgPart.Name + " SequenceNumber='" + int32_ParamaterCount + "' />");
														}
														else 
														{
															ParseTypeByQName(msgPart.Type, out operationParam, int32_ParamaterCount);
															if (string.IsNullOrEmpty(operationParam) == false)
															{
																operaionDef.Append(operationParam);
															}
														}
													}
													else if (msgPart.Element != System.Xml.XmlQualifiedName.Empty)
													{
														ParseElementByQName(msgPart.Element, out operationParam, int32_ParamaterCount);
														if (string.IsNullOrEmpty(operationParam) == false)
														{
															operaionDef.Append(operationParam);
														}
													}
												}
												operaionDef.Append("</INPUTPARAMETERS>");
											}
										}
										// The output message is optional, and the same variable is
										// reused for it. Without an output, no OUTPUTPARAMETERS
										// element is written.
										obj_InputMessage = Operation_WSDL.Messages.Output != null ? (Message)obj_ServiceDescription.Messages[Operation_WSDL.Messages.Output.Message.Name] : null;
										if (obj_InputMessage != null)
										{
											if (obj_InputMessage.Parts.Count > 0)
											{
												int32_ParamaterCount = 0;
												operaionDef.Append("<OUTPUTPARAMETERS>");
												foreach(MessagePart msgPart in obj_InputMessage.Parts)
												{
													int32_ParamaterCount++;
													if (msgPart.Type != System.Xml.XmlQualifiedName.Empty)
													{
														if (GetXmlSchemaDataType(msgPart.Type))
														{
															operaionDef.Append("<" + msgPart.Name + " SequenceNumber='" + int32_ParamaterCount + "' />");
														}
														else 
														{
															ParseTypeByQName(msgPart.Type, out operationParam, int32_ParamaterCount);
															if (string.IsNullOrEmpty(operationParam) == false)
															{
																operaionDef.Append(operationParam);
															}
														}
													}
													else if (msgPart.Element != System.Xml.XmlQualifiedName.Empty)
													{
														ParseElementByQName(msgPart.Element, out operationParam, int32_ParamaterCount);
														if (string.IsNullOrEmpty(operationParam) == false)
														{
															operaionDef.Append(operationParam);
														}
													}
												}
												operaionDef.Append("</OUTPUTPARAMETERS>");
											}
										}
										operaionDef.Append("</" + OperationParam + ">");
										bool_WSDL_Op_Found = true;
										// Only the first binding operation that matches is
										// described. Any later matches are not looked at.
										break;
									}
								}
							}
							// Reaching this point without a match means no binding operation
							// satisfied both the name and the overload checks.
							if (bool_WSDL_Op_Found == false)
							{
								albaseErrObj = new ALError(ErrorCodes.WEBSERVICE_ERROR, "Given operation not found in registered WSDL.", ErrorObjectType.Activity, "Entity", ErrorType.Error, null, XML_WSDL);
								OutPutXML = albaseErrObj.Serialize();
								XML_OperationParamXML = null;
								return OutPutXML;
							}
						}
					}
					else
					{
						albaseErrObj = new ALError(ErrorCodes.WEBSERVICE_ERROR, "Port not found in WSDL.", ErrorObjectType.Activity, "Entity", ErrorType.Error, null, XML_WSDL);
						OutPutXML = albaseErrObj.Serialize();
						XML_OperationParamXML = null;
						return OutPutXML;
					}
				}
				else
				{
					albaseErrObj = new ALError(ErrorCodes.WEBSERVICE_ERROR, "Service not found in WSDL.", ErrorObjectType.Activity, "Entity", ErrorType.Error, null, XML_WSDL);
					OutPutXML = albaseErrObj.Serialize();
					XML_OperationParamXML = null;
					return OutPutXML;
				}
			}
			else
			{
				albaseErrObj = new ALError(ErrorCodes.WEBSERVICE_ERROR, "Can not read WSDL.", ErrorObjectType.Activity, "Entity", ErrorType.Error, null, XML_WSDL);
				OutPutXML = albaseErrObj.Serialize();
				XML_OperationParamXML = null;
				return OutPutXML;
			}
			// The builder holds text only after an operation was found. The parameter XML is null
			// on the paths that end without an error but also without a match.
			if (operaionDef.Length > 0)
			{
				XML_OperationParamXML = operaionDef.ToString();
			}
			else
				XML_OperationParamXML = null;
			return OutPutXML;
		}
		/// <summary>
		///Private method to get actual operation name and overloaded operation name.
		/// </summary>
		/// <param name="nav_ActivityDef">XPathNavigator object pointing ACTIVITY node.</param>
		/// <param name="InputXMLRootNode">XPathNavigator object pointing to input XML.</param>
		/// <param name="str_ActualOperationName">Actual Operation Name.</param>
		/// <param name="str_OverLoadedOperationName">OverLoaded Operation Name.</param>
		private void GetActualAndOverLoadedOperationName(XPathNavigator nav_ActivityDef, XPathNavigator InputXMLRootNode, out string str_ActualOperationName, out string str_OverLoadedOperationName)
		{
			XPathNavigator XPathNavOverloadedOperName = null;
			XPathNavigator XPathNavActualOperName = null;
			// Each name is taken from the runtime input first and from the activity definition
			// second, and an empty value counts as absent. The activity definition navigator must
			// be non-null whenever the fallback is reached.
			if (InputXMLRootNode != null)
			{
				XPathNavOverloadedOperName = InputXMLRootNode.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/OVERLOADEDOPERATIONNAME");
				if (XPathNavOverloadedOperName != null && string.IsNullOrEmpty(XPathNavOverloadedOperName.Value) == false)
				{
					str_OverLoadedOperationName = XPathNavOverloadedOperName.Value;
				}
				else
				{
					XPathNavOverloadedOperName = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/OVERLOADEDOPERATIONNAME");
					if (XPathNavOverloadedOperName != null && string.IsNullOrEmpty(XPathNavOverloadedOperName.Value) == false)
					{
						str_OverLoadedOperationName = XPathNavOverloadedOperName.Value;
					}
					else
					{
						str_OverLoadedOperationName = null;
					}
				}
				XPathNavActualOperName = InputXMLRootNode.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/OPERATIONNAME");
				if (XPathNavActualOperName != null && string.IsNullOrEmpty(XPathNavActualOperName.Value) == false)
				{
					str_ActualOperationName = XPathNavActualOperName.Value;
				}
				else
				{
					XPathNavActualOperName = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/OPERATIONNAME");
					if (XPathNavActualOperName != null && string.IsNullOrEmpty(XPathNavActualOperName.Value) == false)
					{
						str_ActualOperationName = XPathNavActualOperName.Value;
					}
					else
					{
						str_ActualOperationName = null;
					}
				}
			}
			else
			{
				// With no runtime input, both names come only from the activity definition, and
				// each is null when missing or empty.
				XPathNavOverloadedOperName = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/OVERLOADEDOPERATIONNAME");
				if (XPathNavOverloadedOperName != null && string.IsNullOrEmpty(XPathNavOverloadedOperName.Value) == false)
				{
					str_OverLoadedOperationName = XPathNavOverloadedOperName.Value;
				}
				else
				{
					str_OverLoadedOperationName = null;
				}
				XPathNavActualOperName = nav_ActivityDef.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEOPERATION/OPERATIONNAME");
				if (XPathNavActualOperName != null && string.IsNullOrEmpty(XPathNavActualOperName.Value) == false)
				{
					str_ActualOperationName = XPathNavActualOperName.Value;
				}
				else
				{
					str_ActualOperationName = null;
				}
			}
		}
		/// <summary>
		///Private method to parse the Element.
		/// </summary>
		/// <param name="xmlQName_Element">XmlQualifiedName object pointing to the Element.</param>
		/// <param name="str_MessageParameter">String containing parameter name.</param>
		/// <param name="int32_SequenceNo">Parameter sequence in the WSDL.</param>
		private void ParseElementByQName(XmlQualifiedName xmlQName_Element, out string str_MessageParameter, int int32_SequenceNo)
		{
			XmlSchemaElement obj_SchemaElement = null;
			// Looks up the global element by qualified name in the schemas stored by
			// GetOperationDetailsFromWSDL. The lookup yields null when the element is absent, and
			// that null is passed on as it is.
			obj_SchemaElement = (XmlSchemaElement)obj_XmlSchema.Find(xmlQName_Element, typeof(XmlSchemaElement));
			// The element and the part's sequence number are handed to ParseXmlSchemaElement, and
			// its result becomes the out parameter.
			str_MessageParameter = ParseXmlSchemaElement(obj_SchemaElement, int32_SequenceNo);
		}
	}
}

/*
 * Reads and writes workflow process data fields by building XML search requests for
 * OMInterface.GetHierarchialData and mapping the XML it returns. GetDataFieldValues asks for one
 * entity per EntityFacetCollection, filtered by its primary key, and writes the returned values
 * back into the same ParameterMap objects. The two update methods look up each parameter's
 * DATAFIELD entry in a RELEVANTDATAFIELDS fragment and read its NAVIGATIONPATH to find the entity
 * that stores the value. They then group the resulting ParameterMaps by target entity and pass the
 * groups to UpdateProcessDataFields. Every method returns null on success or an ALEngineError
 * collection XML string on failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Framework;
using Welbeza.Services.Engines;

namespace Welbeza.ProcessManager
{
public partial class ProcessManagerClass : WelbezaBase
{
/// <summary>
/// For each collection, builds one SEARCH request that selects the mapped fields, related-entity
/// fields and relationship blocks, then runs it and copies the answers into each ParameterMap's
/// ParameterValue. The list is passed by ref, but results reach the caller by changing the
/// ParameterMap objects in place, not by replacing the list. Returns null when every query succeeds
/// and an error collection string on the first failed query.
/// </summary>
private String GetDataFieldValues(ref List<EntityFacetCollection> lstEFObj)		
{		
	
	System.Xml.XPath.XPathDocument			XpDocReturn					=	null;
	System.Xml.XPath.XPathNavigator			XpNavSearch					=	null;
	System.Xml.XPath.XPathNavigator			XpNav						=	null;
	System.Xml.XPath.XPathNavigator			XpNavNode					=	null;
    XmlDocument								XmlDocParam					=	null;
    XmlNodeList								XmlNodeList					=	null;
    XmlNode									XmlNodeSearch				=	null;	
    System.Text.StringBuilder				sbEntityInputXML			=	null;        
    System.Text.StringBuilder				sbSelectList				=	null;
	string									strOMInputXML				=	null;
    string                                  strOMOutputXML				=	null;
    string                                  strEntityTypeName			=	null;
    string                                  strOutputXML				=	null;
	XPathNodeIterator						XpNodeIterRelFacets			=   null;
	System.Text.StringBuilder				sbRelFacetSearchCriteria	=	null;
	string									strIterator					=	null;
	Hashtable								htTypeAndDataField			=	null;
    StringDictionary                        objErrorStringDictionary    =   null;
    ALEngineError                           objALEngineError            =   null;
    
    #region Fetch the data field values
	// An empty list skips all queries, so the method returns the initial null.
	if(lstEFObj.Count > 0)
	{
		// One OMInterface instance, created from the base user, language and tenant, serves the
		// queries for every entity in the list.
		OMInterface		objOMIntfc = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
        for(int i=0;i<lstEFObj.Count;i++)
        {
            // The builders, relationship table and DIGITALASSET name list are recreated for each
            // entity so no request text carries over from the previous one.
            sbSelectList			=	new System.Text.StringBuilder(1000);
            sbEntityInputXML		=	new System.Text.StringBuilder(1000);
            htTypeAndDataField		=	new System.Collections.Hashtable();
            strIterator             =   string.Empty; 
            strEntityTypeName		=	lstEFObj[i].TypeName;
            // Only the opening part of the request is written here; relationship blocks, the
            // select list and the closing TARGETENTITY and SEARCH tags are appended later, in that
            // order. The filter matches the entity's primary key name to its value, and results
            // are capped at 1000.
            sbEntityInputXML.AppendFormat(@"<SEARCH>
											<TARGETOBJECT>{0}</TARGETOBJECT>
											<TARGETOBJECTTYPE>{1}</TARGETOBJECTTYPE>
											<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
											<SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
											<MAXRESULTSIZE>1000</MAXRESULTSIZE>
											<TARGETENTITY>
											<PRIVILEGENAME>READ</PRIVILEGENAME>
											<FILTERLIST>
											    <FILTER>
												     <EXPRESSION>{2}</EXPRESSION>
													     <OPERATOR>EQUALTO</OPERATOR>
														 <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
												</FILTER>
											</FILTERLIST>								
					 							",strEntityTypeName,lstEFObj[i].Type,
												lstEFObj[i].PrimaryKeyName,lstEFObj[i].PrimaryKeyValue);
            // The top-level select list is built separately and inserted only after all
            // relationship blocks are appended to the request.
            sbSelectList.Append("<SELECTLIST>");
            foreach(ParameterMap objParamMap in lstEFObj[i].ParameterMapList)
            {
                if (!string.IsNullOrEmpty(objParamMap.RelationshipName))
                {
                    //For relationships some values must added for navigation internally
                    //In normal case only the attribute names are appended and not as expression
					if(!htTypeAndDataField.ContainsKey(objParamMap.RelationshipName))
					{
						sbRelFacetSearchCriteria = new System.Text.StringBuilder();
						sbRelFacetSearchCriteria.AppendFormat(@"<RELATIONSHIP NAME='{0}'><SELECTLIST>",
													objParamMap.RelationshipName);
						htTypeAndDataField.Add(objParamMap.RelationshipName, sbRelFacetSearchCriteria.ToString());
						sbRelFacetSearchCriteria = null;
					}
					// The Hashtable holds strings, not builders, so the stored text is copied into
					// a new builder, extended, and written back at the end of this branch; without
					// that write-back the new EXPRESSION would be lost.
					sbRelFacetSearchCriteria = new System.Text.StringBuilder();
					sbRelFacetSearchCriteria.Append(htTypeAndDataField[objParamMap.RelationshipName]);
	                // FILE and BINDER fields carry FileRequired='YES' so the response includes the
	                // file system data read in the second pass.
	                if (objParamMap.DataType.ToUpper() == "FILE" || 
						objParamMap.DataType.ToUpper() == "BINDER")
	                {
						sbRelFacetSearchCriteria.AppendFormat(@"<EXPRESSION>
																<FIELDNAME FileRequired='YES'>{0}</FIELDNAME>
																<ALIAS>{0}</ALIAS>
															   </EXPRESSION>", objParamMap.ParameterName);
	                }
	                else
	                {
						sbRelFacetSearchCriteria.AppendFormat(@"<EXPRESSION>
																<FIELDNAME>{0}</FIELDNAME>
																<ALIAS>{0}</ALIAS>
															   </EXPRESSION>", objParamMap.ParameterName);
	                }
					htTypeAndDataField[objParamMap.RelationshipName] = sbRelFacetSearchCriteria.ToString();
	                
                }
                else
                {
                    // RELATIONSHIP-typed fields become RELATIONSHIP elements written straight into
                    // the request rather than entries in the select list.
                    if (objParamMap.DataType.ToUpper() == "RELATIONSHIP")
					{
						// A DIGITALASSET relationship is requested once per name without all
						// facets; any other typed relationship is added for every mapped field,
						// with all facets and FileRequired set.
						if(objParamMap.TypeName.ToUpper() == "DIGITALASSET")
						{
							// strIterator records the DIGITALASSET names already added, each
							// followed by ';', for example "ASSETS;PHOTOS;", and the name is
							// skipped when it already appears there.
							if(! strIterator.Contains(objParamMap.ParameterName))
							{
								sbEntityInputXML.AppendFormat(@"<RELATIONSHIP NAME='{0}'><SEARCHALLFACETS>FALSE</SEARCHALLFACETS></RELATIONSHIP>",objParamMap.ParameterName,strOutputXML);
								strIterator = strIterator + objParamMap.ParameterName + ";";
							}
						}
						else
						{
							sbEntityInputXML.AppendFormat(@"<RELATIONSHIP NAME='{0}' FileRequired='YES'><SEARCHALLFACETS>TRUE</SEARCHALLFACETS></RELATIONSHIP>",objParamMap.ParameterName);
						}
					}
	                else if (objParamMap.DataType.ToUpper() == "FILE" || 
						objParamMap.DataType.ToUpper() == "BINDER")
	                {                    
						sbSelectList.AppendFormat(@"<EXPRESSION>
														<FIELDNAME FileRequired='YES'>{0}</FIELDNAME>
														<ALIAS>{0}</ALIAS>
													   </EXPRESSION>", objParamMap.ParameterName);
	                }
	                else
	                {
						sbSelectList.AppendFormat(@"<EXPRESSION>
														<FIELDNAME>{0}</FIELDNAME>
														<ALIAS>{0}</ALIAS>
													   </EXPRESSION>", objParamMap.ParameterName);                    
	                }
                }               
            }
            sbSelectList.Append("</SELECTLIST>");
            
			// Each stored relationship text is closed with its SELECTLIST and RELATIONSHIP end
			// tags. Hashtable enumeration order is not defined, so the order of these blocks in
			// the request can vary.
			IDictionaryEnumerator htEnum = null; 
			htEnum = htTypeAndDataField.GetEnumerator();
			while(htEnum.MoveNext())
			{
				sbEntityInputXML.AppendFormat("{0}</SELECTLIST></RELATIONSHIP>", htEnum.Value);
			}
			// The main select list comes after every relationship block, followed by the closing
			// tags that complete the request.
			sbEntityInputXML.AppendFormat(@"{0}</TARGETENTITY></SEARCH>",sbSelectList.ToString());
            strOMInputXML = sbEntityInputXML.ToString();
            // GetHierarchialData returns null on success and puts the result document into
            // strOutputXML; a non-null return is error text.
            strOMOutputXML = objOMIntfc.GetHierarchialData(strOMInputXML, ref strOutputXML);
			// On failure the request XML and error text are wrapped in a READ_FAILED error and
			// returned at once. Entities later in the list are not queried, while earlier ones
			// keep the values already written.
			if(strOMOutputXML != null)
			{
				objErrorStringDictionary = new StringDictionary();
				objErrorStringDictionary.Add("INPUTXML", strOMInputXML);
				objErrorStringDictionary.Add("MOREINFO", "Error in GetHierarchialData().");
				objALEngineError = new ALEngineError();
                objALEngineError.AppendError("READ_FAILED", this.GetType().ToString(), "GetDataFieldValues()", null, objErrorStringDictionary , null, strOMOutputXML);
				strOMOutputXML = objALEngineError.ErrorCollectionXML;
				return strOMOutputXML;                
			}
            else
            {
                // DTD processing is prohibited and no resolver is set, so the response is parsed
                // without reading any external DTD or entity.
                XpDocReturn = new System.Xml.XPath.XPathDocument(XmlReader.Create(new System.IO.StringReader(strOutputXML),
                    new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                XpNavSearch = XpDocReturn.CreateNavigator();
                // The result is expected as the type name followed by COLLECTION, then the type
                // name; for TypeName "ORDER" the path is "ORDERCOLLECTION/ORDER". Only the first
                // match is read, and when none exists no ParameterValue is set for this entity.
                XpNavNode = XpNavSearch.SelectSingleNode(strEntityTypeName + "COLLECTION/" + strEntityTypeName);
                if (XpNavNode != null)
                {
                    // The second pass walks the same ParameterMap list, so each value lands on the
                    // object that asked for it.
                    foreach (ParameterMap objParamMap in lstEFObj[i].ParameterMapList)
                    {
                        if (!string.IsNullOrEmpty(objParamMap.RelationshipName))
                        {
							sbRelFacetSearchCriteria = new System.Text.StringBuilder();
							// A BINDER reached through a relationship appends the outer XML of
							// every FILE, under every related node, to whatever ParameterValue
							// already holds.
							if(objParamMap.DataType.ToUpper() == "BINDER")
							{
								sbRelFacetSearchCriteria.AppendFormat("{0}/child::node()/FILESYSTEM/BINDER/FILE",objParamMap.RelationshipName);
								XpNodeIterRelFacets = XpNavNode.Select(sbRelFacetSearchCriteria.ToString());
								while (XpNodeIterRelFacets.MoveNext())
								{									
									objParamMap.ParameterValue = objParamMap.ParameterValue + XpNodeIterRelFacets.Current.OuterXml ;
								}
								sbRelFacetSearchCriteria.Remove(0,sbRelFacetSearchCriteria.Length);
							}
							else
							{
							
								// Other related fields are read from the element named after the
								// parameter under each related node, so one field can receive
								// values from several related records.
								sbRelFacetSearchCriteria.AppendFormat("{0}/child::node()/{1}",objParamMap.RelationshipName,objParamMap.ParameterName);
							
								XpNodeIterRelFacets = XpNavNode.Select(sbRelFacetSearchCriteria.ToString());
								while(XpNodeIterRelFacets.MoveNext())
								{
									// Values are joined with a newline, today's long date and
									// another newline. If "A" is already present and "B" is found,
									// the result is "A\n<today's long date>\nB". A value already
									// set before this method runs is also extended this way, even
									// on the first match.
									if(objParamMap.ParameterValue != null)
									{
										objParamMap.ParameterValue = objParamMap.ParameterValue + "\n" 
											+ DateTime.Today.ToLongDateString() + "\n" + XpNodeIterRelFacets.Current.Value;
									}
									else
									{
										objParamMap.ParameterValue = XpNodeIterRelFacets.Current.Value ;
									}
								}
							}
							sbRelFacetSearchCriteria = null;
                        }
                        else if (objParamMap.DataType.ToUpper() == "FILE")
                        {
							System.Text.StringBuilder sbFile = null;
							// A FILE field is found by the FILESYSTEM FILE entry whose FIELDNAME
							// equals the parameter name; when none matches, ParameterValue is left
							// unchanged.
							XpNav = XpNavNode.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='" + objParamMap.ParameterName + "']");
							if(XpNav != null)
							{
								sbFile = new System.Text.StringBuilder(500);
								// The value becomes a NAME, DISPLAYNAME and PATH fragment built
								// from those children of the matched entry, each passed through
								// TrimAndReplaceSpecialChars first.
								sbFile.AppendFormat("<NAME>{0}</NAME>",
									ALSpecialCharHandling.TrimAndReplaceSpecialChars(XpNav.SelectSingleNode("NAME").Value));
								sbFile.AppendFormat("<DISPLAYNAME>{0}</DISPLAYNAME>",
									ALSpecialCharHandling.TrimAndReplaceSpecialChars(XpNav.SelectSingleNode("DISPLAYNAME").Value));
								sbFile.AppendFormat("<PATH>{0}</PATH>",
									ALSpecialCharHandling.TrimAndReplaceSpecialChars(XpNav.SelectSingleNode("PATH").Value));
								objParamMap.ParameterValue = sbFile.ToString();                                                        
							}
                        }
                        else if (objParamMap.DataType.ToUpper() == "BINDER")
                        {
							// A BINDER field gets the binder's inner XML only when the binder
							// exists and has at least one FILE child; otherwise ParameterValue is
							// left unchanged.
							if(XpNavNode.SelectSingleNode("FILESYSTEM/BINDER[FIELDNAME='" + objParamMap.ParameterName + "']")!= null)
							{
								if(XpNavNode.Select("FILESYSTEM/BINDER[FIELDNAME='" + objParamMap.ParameterName + "']/FILE").Count > 0)
								{
                                    objParamMap.ParameterValue = XpNavNode.SelectSingleNode("FILESYSTEM/BINDER[FIELDNAME='" + objParamMap.ParameterName + "']").InnerXml;
								}
							}
                        }
                        else
                        {
                            // Plain fields are read from the child element of the entity node
                            // named after the parameter.
                            XpNav = XpNavNode.SelectSingleNode(objParamMap.ParameterName);
                            if (XpNav != null)
                            {
								// A non-empty TypeName marks a field whose element holds related
								// typed records instead of a simple value.
								if(! string.IsNullOrEmpty(objParamMap.TypeName))
								{
									if(objParamMap.TypeName.ToUpper() == "DIGITALASSET")
									{
										// DIGITALASSET keeps the whole element, including its own
										// tag, as the value.
										objParamMap.ParameterValue = XpNav.OuterXml;
										
									}
									else
									{
										// Other typed records are reloaded into an XmlDocument so
										// that each child record's primary key element, named by
										// TypePrimaryKeyName, can be removed. The value is then
										// the remaining inner XML, without the outer element.
										XmlDocParam = new XmlDocument();
										XmlDocParam.LoadXml(XpNav.OuterXml);
										XmlNodeList = XmlDocParam.DocumentElement.ChildNodes;
										foreach(XmlNode objParamNode in XmlNodeList)
										{
											XmlNodeSearch = objParamNode.SelectSingleNode(objParamMap.TypePrimaryKeyName);
											if(XmlNodeSearch != null)											
												objParamNode.RemoveChild(XmlNodeSearch);
										}
										objParamMap.ParameterValue = XmlDocParam.DocumentElement.InnerXml;
									}									
								}
								else
								{
	                                // XML, DATE and DATETIME keep their inner markup. CURRENCY keeps
	                                // it only when an AMOUNT child exists and is otherwise left
	                                // unchanged. Every other type takes the text value.
	                                switch (objParamMap.DataType.ToUpper())
	                                {
	                                    case "XML":
	                                    case "DATE":
	                                    case "DATETIME":
	                                        objParamMap.ParameterValue = XpNav.InnerXml;
	                                        break;
	                                    case "CURRENCY":
	                                        if (XpNav.SelectSingleNode("AMOUNT") != null)
	                                        {
	                                            objParamMap.ParameterValue = XpNav.InnerXml;
	                                        }
	                                        break;
	                                    default:
	                                        objParamMap.ParameterValue = XpNav.Value;
	                                        break;
	                                }
								}
                            }
                        }
                    }
                }
            }
        }
	}
	#endregion
    // Reaching this line means no query failed, so the value returned is null; all results are
    // held in the ParameterMaps.
    return strOMOutputXML;
    
}

/// <summary>
/// Runs when a subflow completes. It finds the workflow process linked to the given activity,
/// matches each of the subflow's parameters to the process's DATAFIELD entries, and groups the
/// fields by the entity where they are stored. It then calls UpdateProcessDataFields with status
/// COMPLETED, returning null on success or an error collection string.
/// </summary>
private String UpdateProcessDataFieldsOnCompletion(List<EntityFacetCollection> lstEFObj, String SubflowActivityID)
{
	
    //UI calls this webservice from the framework class save method -
    //With the Literal string the WFP service will call the other UpdateProcessDataField method
    //with the process status COMPLETED	

    string                                  strOutputXML				= null;
    // Holds the error text from GetHierarchialData, which is null on success.
    string                                  strOutputXPDLDetails		= null;
    System.Text.StringBuilder				sbOMInput					= null;
    Welbeza.Framework.OMInterface			objOM_Intfc					= null;
    System.Xml.XPath.XPathDocument			XpDocReturn					= null;
    System.Xml.XPath.XPathNavigator			XpNavReturn					= null;
    System.Xml.XPath.XPathNavigator			XpNav						= null;
    System.Xml.XPath.XPathNavigator			XpNavRDF					= null;
	System.Xml.XPath.XPathNavigator			XpNavPath					= null;
	System.Xml.XPath.XPathNavigator			XpNavParent					= null;
	string									strRelName					= null;
    string                                  strPrimaryName				= null;
    string                                  strPrimaryValue				= null;
    string                                  strType						= null;
    string                                  _parent_proc_name			= null;
    string                                  _parent_proc_type			= null;
    string                                  _overwritebinderfiles		= null;
	List<EntityFacetCollection>				lst_efctypeDataFields		= null;
	EntityFacetCollection					efMainType					= null;
	ParameterMap							parameterMap				= null;
    int                                     facetIndex                  = -1;
    System.Collections.Specialized.StringDictionary objErrorStringDictionary = null;
	
    Welbeza.Services.Engines.ALEngineError objALEngineError = null;

    // With an empty list nothing is queried and null is returned.
    if (lstEFObj.Count > 0)
    {
		//Step - 1 GetSubflowActivity Details to retireve the Package, ProcessId 
		sbOMInput = new System.Text.StringBuilder(1000);
        // The search finds the WORKFLOWPROCESS linked to the activity through PROCESS_ACTIVITY,
        // with the activity ID compared without regard to case, and reads the RELEVANTDATAFIELDS
        // of its PROCESS_INFORMATION record.
        sbOMInput.AppendFormat(@"<SEARCH>
									<TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
									<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
									<SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
									<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
									<TARGETENTITY>
										<PRIVILEGENAME>READ</PRIVILEGENAME>
										<SELECTLIST>
											<EXPRESSION>
												<FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
												<ALIAS>WORKFLOWPROCESSID</ALIAS>
											</EXPRESSION>
										</SELECTLIST>						
										<FILTERLIST>
											<FILTER>
												<EXPRESSION>ACTIVITYID</EXPRESSION>
												<OPERATOR>EQUALTO</OPERATOR>
												<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
												<ISCASESENSITIVE>False</ISCASESENSITIVE>
												<RELATIONSHIPNAME>PROCESS_ACTIVITY</RELATIONSHIPNAME>
											</FILTER>
										</FILTERLIST>
										<RELATIONSHIP NAME='PROCESS_INFORMATION'>
											<SELECTLIST>
												<EXPRESSION>
													<FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
													<ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
												</EXPRESSION>
												<EXPRESSION>
													<FIELDNAME>RELEVANTDATAFIELDS</FIELDNAME>
													<ALIAS>RELEVANTDATAFIELDS</ALIAS>
												</EXPRESSION>	
											</SELECTLIST>
										</RELATIONSHIP>		                                          
									</TARGETENTITY>
								</SEARCH>",SubflowActivityID);
		objOM_Intfc = new Welbeza.Framework.OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
		strOutputXPDLDetails = objOM_Intfc.GetHierarchialData(sbOMInput.ToString(), ref strOutputXML);
		
		if(strOutputXPDLDetails == null)
		{
			// Collects one EntityFacetCollection per target entity, each holding the ParameterMaps
			// written to that entity.
			lst_efctypeDataFields = new List<EntityFacetCollection>();
			XpDocReturn = new System.Xml.XPath.XPathDocument(XmlReader.Create(new System.IO.StringReader(strOutputXML),
				new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
			XpNavReturn = XpDocReturn.CreateNavigator();
			XpNavReturn = XpNavReturn.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
			XpNavRDF = XpNavReturn.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS");
			foreach(EntityFacetCollection objEFType in lstEFObj)
			{
				foreach (ParameterMap parameterField in objEFType.ParameterMapList)
				{
					// Each subflow parameter is matched to the process DATAFIELD whose DATAFIELDID
					// equals its ActualParameterID; parameters with no match are skipped.
					XpNav = XpNavRDF.SelectSingleNode("PROCESS_DATAFIELDS/DATAFIELD[DATAFIELDID='" + parameterField.ActualParameterID + "']");
					if(XpNav != null)
					{
						_parent_proc_name = XpNav.SelectSingleNode("DATAFIELDNAME").Value;
						// BASICTYPE takes precedence over DECLAREDTYPE as the field's data type.
						if (XpNav.SelectSingleNode("DATATYPE/BASICTYPE") != null)
						{
							_parent_proc_type = XpNav.SelectSingleNode("DATATYPE/BASICTYPE").Value;
						}
						else if (XpNav.SelectSingleNode("DATATYPE/DECLAREDTYPE") != null)
						{
							_parent_proc_type = XpNav.SelectSingleNode("DATATYPE/DECLAREDTYPE").Value;
						}
						// Both values are reset for every field so an earlier field's binder flag
						// or target entity cannot be reused.
						_overwritebinderfiles = null;
						efMainType = null;
						if (XpNav.SelectSingleNode("OVERWRITEBINDERFILES") != null)
						{
							_overwritebinderfiles = XpNav.SelectSingleNode("OVERWRITEBINDERFILES").Value;
						}
						
						// The navigation path's first child element names the root entity and
						// carries its PrimaryKeyName, PrimaryKeyValue and Type attributes. Child
						// elements with Type='RELATION' lead to related entities.
						XpNavPath = XpNav.SelectSingleNode("STORAGE/NAVIGATIONPATH");
						
						if (XpNavPath != null)
						{
                            // Selects a node with a Type attribute under a RELATION child of the
                            // root element, meaning the path goes at least two levels deep.
                            XpNavParent = XpNavPath.SelectSingleNode("child::node()/child::node()[@Type='RELATION']/child::node()[@Type]");
							if (XpNavParent != null)
							{
								// A further RELATION under that entity means the field holds
								// records of a related type.
								XpNavParent = XpNavParent.SelectSingleNode("child::node()[@Type='RELATION']");
								if(XpNavParent != null)
								{
									parameterMap = new ParameterMap();
									// In this case the map takes TypeName and TypePrimaryKeyName
									// from the inner relation, and its data type comes from the
									// DATAFIELD.
									parameterMap.TypeName = XpNavParent.GetAttribute("TypeName", "");
									parameterMap.TypePrimaryKeyName = XpNavParent.GetAttribute("PrimaryKeyName", "");
									// Moving back to the parent returns to the entity node, whose
									// attributes and element name then identify the target
									// collection.
									XpNavParent.MoveToParent();
									strPrimaryName = XpNavParent.GetAttribute("PrimaryKeyName", "");
									strPrimaryValue = XpNavParent.GetAttribute("PrimaryKeyValue", "");
									strType = XpNavParent.GetAttribute("Type", "");
									strRelName = XpNavParent.Name;
									parameterMap.ParameterName = _parent_proc_name;
									parameterMap.ParameterValue = parameterField.ParameterValue;
									parameterMap.DataType = _parent_proc_type;
									efMainType = new EntityFacetCollection(strRelName, strPrimaryName, strPrimaryValue, strType);
								}
								else
								{
									// The two-level node is selected again because the failed
									// lookup above left XpNavParent null.
									XpNavParent = XpNavPath.SelectSingleNode("child::node()/child::node()[@Type='RELATION']/child::node()[@Type]");
									strPrimaryName = XpNavParent.GetAttribute("PrimaryKeyName", "");
									strPrimaryValue = XpNavParent.GetAttribute("PrimaryKeyValue", "");
									strType = XpNavParent.GetAttribute("Type", "");
									strRelName = XpNavParent.Name;
									parameterMap = new ParameterMap();
                                    parameterMap.ParameterName = _parent_proc_name;
									parameterMap.ParameterValue = parameterField.ParameterValue;
									parameterMap.DataType = _parent_proc_type;
									// For BINDER fields the overwrite flag comes from
									// OVERWRITEBINDERFILES and defaults to "FALSE" when that is
									// missing or empty.
									if (_parent_proc_type.ToUpper() == "BINDER")
									{
										if (!string.IsNullOrEmpty(_overwritebinderfiles))
										{
											parameterMap.OverwriteBinderFiles = _overwritebinderfiles;
										}
										else
										{
											parameterMap.OverwriteBinderFiles = "FALSE";
										}
									}
									efMainType = new EntityFacetCollection(strRelName, strPrimaryName, strPrimaryValue, strType);
								}
							}
							else
							{
							
								// Reached when the RELATION under the root has no typed child: the
								// field is written through that relationship of the root entity.
								XpNavParent = XpNavPath.SelectSingleNode("child::node()/child::node()[@Type='RELATION']");
								if(XpNavParent != null)
								{
									parameterMap = new ParameterMap();
									parameterMap.ParameterName = _parent_proc_name;
									parameterMap.ParameterValue = parameterField.ParameterValue;
									parameterMap.DataType = _parent_proc_type;
									parameterMap.TypeName = XpNavParent.GetAttribute("TypeName", "");
									parameterMap.TypePrimaryKeyName = XpNavParent.GetAttribute("PrimaryKeyName", "");
									// RelationshipName, TypeName and TypePrimaryKeyName come from
									// the RELATION element, and TransferType from the subflow's
									// own parameter.
									parameterMap.RelationshipName = XpNavParent.Name;
									parameterMap.TransferType = parameterField.TransferType;
									// The root element supplies the key and type of the entity
									// that owns the relationship.
									XpNavParent = XpNavPath.SelectSingleNode("child::node()");
									strPrimaryName = XpNavParent.GetAttribute("PrimaryKeyName", "");
									strPrimaryValue = XpNavParent.GetAttribute("PrimaryKeyValue", "");
									strType = XpNavParent.GetAttribute("Type", "");
									strRelName = XpNavParent.Name;
									efMainType = new EntityFacetCollection(strRelName, strPrimaryName, strPrimaryValue, strType);
								}
								else
								{	
									// With no relation in the path, the field belongs directly to
									// the root entity.
									XpNavParent = XpNavPath.SelectSingleNode("child::node()");
									if(XpNavParent != null)
									{
										strPrimaryName = XpNavParent.GetAttribute("PrimaryKeyName", "");
										strPrimaryValue = XpNavParent.GetAttribute("PrimaryKeyValue", "");
										strType = XpNavParent.GetAttribute("Type", "");
										strRelName = XpNavParent.Name;
										parameterMap = new ParameterMap();
										parameterMap.ParameterName = _parent_proc_name;
										parameterMap.ParameterValue = parameterField.ParameterValue;
										parameterMap.DataType = _parent_proc_type;
										if (_parent_proc_type.ToUpper() == "BINDER")
										{
											if (!string.IsNullOrEmpty(_overwritebinderfiles))
											{
												parameterMap.OverwriteBinderFiles = _overwritebinderfiles;
											}
											else
											{
												parameterMap.OverwriteBinderFiles = "FALSE";
											}
										}
										efMainType = new EntityFacetCollection(strRelName, strPrimaryName, strPrimaryValue, strType);
									}
								}
							}
						}
						// Fields are grouped by target using List.Contains and IndexOf, which rely
						// on EntityFacetCollection equality. With two fields stored on the same
						// root entity, the first adds a new collection and the second is added to
						// that stored instance, giving one collection with two fields.
						if (efMainType != null && !lst_efctypeDataFields.Contains(efMainType))
						{
							efMainType.AddDataField(parameterMap);
							lst_efctypeDataFields.Add(efMainType);
						}
						else if (efMainType != null)
						{
							facetIndex = lst_efctypeDataFields.IndexOf(efMainType);
							if (facetIndex >= 0)
							{
								lst_efctypeDataFields[facetIndex].AddDataField(parameterMap);
							}
						}
					}
				}
			}
            // Sends every grouped field with status COMPLETED and no process info navigator; a
            // non-empty result is treated as an error.
            strOutputXML = UpdateProcessDataFields("COMPLETED", lst_efctypeDataFields, null);
			if (!string.IsNullOrEmpty(strOutputXML))
			{
				objErrorStringDictionary = new System.Collections.Specialized.StringDictionary();
				objErrorStringDictionary.Add("MOREINFO", "Error while updating process data fields.");
				objALEngineError = new Welbeza.Services.Engines.ALEngineError();
				// The inner error text is kept as the cause of a PROCESS_MODIFICATION_FAILED
				// error, and that collection is returned.
				objALEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "UpdateProcessDataFieldsOnCompletion()", null, objErrorStringDictionary, null, strOutputXML);
				strOutputXML = objALEngineError.ErrorCollectionXML;
				return strOutputXML;
			}
		}
		else
		{
			// A failed process lookup is reported as PROCESS_READ_FAILED, along with the activity
			// ID and the request XML.
			objErrorStringDictionary = new System.Collections.Specialized.StringDictionary();
			objErrorStringDictionary.Add("SUBFLOWACTIVITYID", SubflowActivityID);
			objErrorStringDictionary.Add("INPUTXML", sbOMInput.ToString());
			objErrorStringDictionary.Add("MOREINFO", "Error in  GetHierarchialData(), while getting parent process.");
			objALEngineError = new Welbeza.Services.Engines.ALEngineError();
			objALEngineError.AppendError("PROCESS_READ_FAILED", this.GetType().ToString(), "UpdateProcessDataFieldsOnCompletion()", null, objErrorStringDictionary, null, strOutputXPDLDetails);
			strOutputXML = objALEngineError.ErrorCollectionXML;
			return strOutputXML;
		}
    }
    // Null here means the update succeeded, or that the list was empty.
    return strOutputXML;
}

/// <summary>
/// Runs when a process is initialised. It uses the caller's RELEVANTDATAFIELDS navigator instead of
/// querying, matches each parameter by FormalParameterID, and groups the resolved fields by target
/// entity as the completion path does. It passes the given status and process info navigator to
/// UpdateProcessDataFields and returns null when nothing is resolved or the update succeeds.
/// </summary>
private String UpdateProcessDataFieldsOnProcessInitialization(List<EntityFacetCollection> lstEFColl, System.Xml.XPath.XPathNavigator XpNavRDF, string str_Workflowcategory,string str_ProcessStatus, System.Xml.XPath.XPathNavigator xpNav_WFProcessInfo)
{
	System.Xml.XPath.XPathNavigator		XpNav					=	null;
	System.Xml.XPath.XPathNavigator		XpNavPath				=	null;
	System.Xml.XPath.XPathNavigator		XpNavParent				=	null;
	string								strRelationshipName		=	null;
	string								_parent_proc_name		=	null;
	string								_parent_proc_type		=	null;
	string                              strPrimaryName			=   null;
    string                              strPrimaryValue			=   null;
    string                              strType					=   null;
	string								strTransferType			=   null;		
	string                              _overwritebinderfiles	=	null;
	List<EntityFacetCollection>			lst_efctypeDataFields	=	null;
	EntityFacetCollection				efMainType				=	null;
	ParameterMap						parameterMap			=	null;
    int									facetIndex              =	-1;
    string								strOutputXML			=	null;
    System.Collections.Specialized.StringDictionary objErrorStringDictionary = null;
    Welbeza.Services.Engines.ALEngineError objALEngineError = null;

	// Collects the target entities, each with the ParameterMaps to be written to it.
	lst_efctypeDataFields = new List<EntityFacetCollection>();
    foreach (EntityFacetCollection objEFType in lstEFColl)
    {
        foreach (ParameterMap parameterField in objEFType.ParameterMapList)
        {
            // Lookup here uses FormalParameterID, while the completion path matches on
            // ActualParameterID.
            XpNav = XpNavRDF.SelectSingleNode("PROCESS_DATAFIELDS/DATAFIELD[DATAFIELDID='" + parameterField.FormalParameterID + "']");
            if (XpNav != null)
            {
                _parent_proc_name = XpNav.SelectSingleNode("DATAFIELDNAME").Value;
                if (XpNav.SelectSingleNode("DATATYPE/BASICTYPE") != null)
                {
                    _parent_proc_type = XpNav.SelectSingleNode("DATATYPE/BASICTYPE").Value;
                }
                else if (XpNav.SelectSingleNode("DATATYPE/DECLAREDTYPE") != null)
                {
                    _parent_proc_type = XpNav.SelectSingleNode("DATATYPE/DECLAREDTYPE").Value;
                }
				// Reset for each field, so a TRANSFERTYPE read for one field does not carry over
				// to the next.
				strTransferType = null;
				if (XpNav.SelectSingleNode("TRANSFERTYPE") != null)
                {
                    strTransferType = XpNav.SelectSingleNode("TRANSFERTYPE").Value;
                }
				_overwritebinderfiles = null;
				efMainType = null;
				if (XpNav.SelectSingleNode("OVERWRITEBINDERFILES") != null)
                {
					_overwritebinderfiles = XpNav.SelectSingleNode("OVERWRITEBINDERFILES").Value;
                }
                
                XpNavPath = XpNav.SelectSingleNode("STORAGE/NAVIGATIONPATH");
                if (XpNavPath != null)
                {
                    // With a two-level path the typed node under the relation is always the
                    // target; unlike the completion path, no deeper RELATION is checked.
                    XpNavParent = XpNavPath.SelectSingleNode("child::node()/child::node()[@Type='RELATION']/child::node()[@Type]");
                    if (XpNavParent != null)
                    {
                        strPrimaryName = XpNavParent.GetAttribute("PrimaryKeyName", "");
                        strPrimaryValue = XpNavParent.GetAttribute("PrimaryKeyValue", "");
                        strType = XpNavParent.GetAttribute("Type", "");
                        strRelationshipName = XpNavParent.Name;
						
						parameterMap = new ParameterMap();
						parameterMap.ParameterName = _parent_proc_name;
						parameterMap.ParameterValue = parameterField.ParameterValue;
                        parameterMap.DataType = _parent_proc_type;
						// ActualParameterID and SequenceNumber are copied from the incoming
						// parameter onto the new map.
						parameterMap.ActualParameterID = parameterField.ActualParameterID;
						parameterMap.SequenceNumber = parameterField.SequenceNumber;
						if (_parent_proc_type.ToUpper() == "BINDER")
						{
							if (!string.IsNullOrEmpty(_overwritebinderfiles))
							{
								parameterMap.OverwriteBinderFiles = _overwritebinderfiles;
							}
							else
							{
								parameterMap.OverwriteBinderFiles = "FALSE";
							}
						}
						
						efMainType = new EntityFacetCollection(strRelationshipName, strPrimaryName, strPrimaryValue, strType);
                    }
                    else
                    {
						// Reached when the root's RELATION has no typed child; the field is
						// written through that relationship of the root entity.
						XpNavParent = XpNavPath.SelectSingleNode("child::node()/child::node()[@Type='RELATION']");
                        if (XpNavParent != null)
                        {
							parameterMap = new ParameterMap();
							parameterMap.ParameterName = _parent_proc_name;
							parameterMap.ParameterValue = parameterField.ParameterValue;
                            parameterMap.DataType = _parent_proc_type;
							parameterMap.TypeName = XpNavParent.GetAttribute("TypeName", "");
							parameterMap.TypePrimaryKeyName = XpNavParent.GetAttribute("PrimaryKeyName", "");
							parameterMap.RelationshipName = XpNavParent.Name;
							parameterMap.ActualParameterID = parameterField.ActualParameterID;
							parameterMap.SequenceNumber = parameterField.SequenceNumber;
							
							// TransferType is set only when the DATAFIELD supplies one; otherwise
							// the map keeps its default.
							if (strTransferType != null)
							{
								parameterMap.TransferType = strTransferType;
							}
							
							
							// The root element then supplies the key, type and name of the owning
							// entity.
							XpNavParent = XpNavPath.SelectSingleNode("child::node()");
	                        
							strPrimaryName = XpNavParent.GetAttribute("PrimaryKeyName", "");
							strPrimaryValue = XpNavParent.GetAttribute("PrimaryKeyValue", "");
							strType = XpNavParent.GetAttribute("Type", "");
							strRelationshipName = XpNavParent.Name;
							efMainType = new EntityFacetCollection(strRelationshipName, strPrimaryName, strPrimaryValue, strType);
                        }
                        else
                        {
							// A path with no relation stores the field directly on the root
							// entity.
							XpNavParent = XpNavPath.SelectSingleNode("child::node()");
							if (XpNavParent != null)
							{
								strPrimaryName = XpNavParent.GetAttribute("PrimaryKeyName", "");
								strPrimaryValue = XpNavParent.GetAttribute("PrimaryKeyValue", "");
								strType = XpNavParent.GetAttribute("Type", "");
								strRelationshipName = XpNavParent.Name;
								parameterMap = new ParameterMap();
								parameterMap.ParameterName = _parent_proc_name;
								parameterMap.ParameterValue = parameterField.ParameterValue;
                                parameterMap.DataType = _parent_proc_type;
								parameterMap.ActualParameterID = parameterField.ActualParameterID;
								parameterMap.SequenceNumber = parameterField.SequenceNumber;
								if (_parent_proc_type.ToUpper() == "BINDER")
								{
									if (!string.IsNullOrEmpty(_overwritebinderfiles))
									{
										parameterMap.OverwriteBinderFiles = _overwritebinderfiles;
									}
									else
									{
										parameterMap.OverwriteBinderFiles = "FALSE";
									}
								}
								
								efMainType = new EntityFacetCollection(strRelationshipName, strPrimaryName, strPrimaryValue, strType);
							}
                        }
                    }
					// Same equality-based grouping as on completion: a new target is added with
					// its first field, and a known target receives the field on its stored
					// instance.
					if (efMainType != null && !lst_efctypeDataFields.Contains(efMainType))
					{
						efMainType.AddDataField(parameterMap);
						lst_efctypeDataFields.Add(efMainType);
					}
					else if (efMainType != null)
					{
						facetIndex = lst_efctypeDataFields.IndexOf(efMainType);
						if (facetIndex >= 0)
						{
							lst_efctypeDataFields[facetIndex].AddDataField(parameterMap);
						}
					}
                }
            }
        }
    }
	
	// When no DATAFIELD resolved to a target, no update is made and null is returned.
	if (lst_efctypeDataFields.Count > 0)
	{
		
		
		// The caller's status and WORKFLOWPROCESSINFO navigator are passed through unchanged; a
		// non-empty result is wrapped as PROCESS_MODIFICATION_FAILED.
		strOutputXML = UpdateProcessDataFields(str_ProcessStatus, lst_efctypeDataFields, xpNav_WFProcessInfo);
		if (!string.IsNullOrEmpty(strOutputXML))
		{
			objErrorStringDictionary = new System.Collections.Specialized.StringDictionary();
			objErrorStringDictionary.Add("MOREINFO", "Error while updating process data fields.");
			objALEngineError = new Welbeza.Services.Engines.ALEngineError();
            objALEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "UpdateProcessDataFieldsOnProcessInitialization()", null, objErrorStringDictionary, null, strOutputXML);
            strOutputXML = objALEngineError.ErrorCollectionXML;
		}
	}
	// Returns null on success or when nothing was updated; otherwise it returns the error
	// collection XML.
	return strOutputXML;
}
}
}

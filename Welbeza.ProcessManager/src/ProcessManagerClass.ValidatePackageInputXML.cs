/*
 * Checks a package-definition XML string in a fixed order and returns null when every check
 * passes, or else the error-collection XML of a new ALEngineError holding one error for the first
 * failed check. It parses the input, requires a PACKAGEDEFINITION root with child nodes, then a
 * non-empty PACKAGEDEFINITIONID and a non-empty PACKAGENAME. It then asks IsPackageExists whether
 * the name is taken, and finally requires an XPDLFILE element with child content. Each check
 * returns at once on failure, so later checks never run. Every error entry carries a MESSAGE and
 * the whole input XML.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Xml;
using System.Xml.Schema;
using Welbeza;
using Welbeza.Services;
using Welbeza.Services.Engines;
using log4net;
using Welbeza.Services.Engines;
using System.Collections.Specialized;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase 
    {
         /// <summary>
        /// Validate package input xml
        /// </summary>
        /// <param name="InputXML"></param>
        /// <returns></returns>
        private string ValidatePackageInputXML(string InputXML)
        {
            // Stays null unless a check fails, so a null return is how callers see that the input
            // passed validation.
            string stRet = null;
            XmlDocument objInputXMLDOM = null;
            XmlNode objPackageDefinitionNode = null;
            XmlNode objPackageCodeNode = null;
            XmlNode objPackageNameNode = null;
            XmlNode objXPDLFileNode = null;
            string stPackageCode = null;
            string stPackageName = null;
            bool isNameExists = false;

            ALEngineError objErrorCollection = null;
            StringDictionary objErrorCollectionEntry = null;

            objInputXMLDOM = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities that the input
            // refers to.
            objInputXMLDOM.XmlResolver = null;
            XmlDocument objXPDLFileDOM = new XmlDocument();
            // LoadXml throws XmlException for malformed text; nothing here catches it, so the
            // exception reaches the caller rather than becoming an error-collection string.
            objInputXMLDOM.LoadXml(InputXML);

            // A relative path on the document matches only the document element, so a root with
            // any other name, such as PACKAGE, yields null and this error.
            objPackageDefinitionNode = objInputXMLDOM.SelectSingleNode("PACKAGEDEFINITION");
            if (objPackageDefinitionNode == null)
            {
                //Raise error "Package definition node not found."
                objErrorCollectionEntry = new StringDictionary();
                objErrorCollectionEntry.Add("MESSAGE", "Package definition node not found.");
                objErrorCollectionEntry.Add("INPUTXML", InputXML);
                objErrorCollection = new ALEngineError();
                // The error code, this object's runtime type name and the method name locate the
                // failure; the entry dictionary supplies the message and input.
                objErrorCollection.AppendError("PACKAGEDEFINITIONNODE_NOT_FOUND", this.GetType().ToString(), "ValidatePackageInputXML()", null, objErrorCollectionEntry, null);
                stRet = objErrorCollection.ErrorCollectionXML;
                return stRet;
            }

            // ChildNodes counts text as well as elements, so a root holding only text passes here
            // and then fails at the id lookup below.
            if (objPackageDefinitionNode.ChildNodes.Count > 0)
            {
                //check the package codenode.
                objPackageCodeNode = objPackageDefinitionNode.SelectSingleNode("PACKAGEDEFINITIONID");
                if (objPackageCodeNode != null)
                {
                    // InnerText joins all descendant text, so an empty element such as
                    // PACKAGEDEFINITIONID/ gives an empty string and the error below.
                    stPackageCode = objPackageCodeNode.InnerText;
                    // Length is never negative, so this test is true only for an empty string.
                    if (stPackageCode.Length <= 0)
                    {
                        //Raise error "code not given."
                        objErrorCollection = new ALEngineError();
                        objErrorCollectionEntry = new StringDictionary();
                        objErrorCollectionEntry.Add("MESSAGE", "Package ID not given.");
                        objErrorCollectionEntry.Add("INPUTXML", InputXML);
                        objErrorCollection.AppendError("PACKAGEID_NOT_GIVEN", this.GetType().ToString(), "ValidatePackageInputXML()", null, objErrorCollectionEntry, null);
                        stRet = objErrorCollection.ErrorCollectionXML;
                        return stRet;
                    }
                }
                else
                {
                    // The id element is absent altogether, which is reported apart from an id
                    // element that is present but empty.
                    objErrorCollectionEntry = new StringDictionary();
                    objErrorCollectionEntry.Add("MESSAGE", "Package ID node not found.");
                    objErrorCollectionEntry.Add("INPUTXML", InputXML);
                    objErrorCollection = new ALEngineError();
                    objErrorCollection.AppendError("PACKAGEIDNODE_NOT_FOUND", this.GetType().ToString(), "ValidatePackageInputXML()", null, objErrorCollectionEntry, null);
                    stRet = objErrorCollection.ErrorCollectionXML;
                    return stRet;
                }

                //check the package namenode.
                objPackageNameNode = objPackageDefinitionNode.SelectSingleNode("PACKAGENAME");
                if (objPackageNameNode != null)
                {
                    // Read the same way as the id: only an empty InnerText is rejected.
                    stPackageName = objPackageNameNode.InnerText;
                    if (stPackageName.Length <= 0)
                    {

                        //Raise error "name not given."
                        objErrorCollectionEntry = new StringDictionary();
                        objErrorCollectionEntry.Add("MESSAGE", "Package name not given.");
                        objErrorCollectionEntry.Add("INPUTXML", InputXML);
                        objErrorCollection = new ALEngineError();
                        objErrorCollection.AppendError("PACKAGENAME_NOT_GIVEN", this.GetType().ToString(), "ValidatePackageInputXML()", null, objErrorCollectionEntry, null);
                        stRet = objErrorCollection.ErrorCollectionXML;
                        return stRet;
                    }

                    // Check the Unique Constraint
                    isNameExists = IsPackageExists(stPackageName, stPackageCode);
                    // A true result stops validation before the XPDLFILE element is looked at.
                    if (isNameExists)
                    {
                        //Raise error "name already exists."
                        objErrorCollectionEntry = new StringDictionary();
                        objErrorCollectionEntry.Add("MESSAGE", "Package with the same name already exists.");
                        objErrorCollectionEntry.Add("INPUTXML", InputXML);
                        objErrorCollection = new ALEngineError();
                        objErrorCollection.AppendError("PACKAGENAME_ALREADY_EXISTS", this.GetType().ToString(), "ValidatePackageInputXML()", null, objErrorCollectionEntry, null);
                        stRet = objErrorCollection.ErrorCollectionXML;
                        return stRet;
                    }
                }
                else
                {
                    // Reached when PACKAGENAME is missing, which is checked only after the id has
                    // passed.
                    objErrorCollectionEntry = new StringDictionary();
                    objErrorCollectionEntry.Add("MESSAGE", "Package name node not found.");
                    objErrorCollectionEntry.Add("INPUTXML", InputXML);
                    objErrorCollection = new ALEngineError();
                    objErrorCollection.AppendError("PACKAGENAMENODE_NOT_FOUND", this.GetType().ToString(), "ValidatePackageInputXML()", null, objErrorCollectionEntry, null);
                    stRet = objErrorCollection.ErrorCollectionXML;
                    return stRet;
                }

                //check the XPDLFile node.
                objXPDLFileNode = objPackageDefinitionNode.SelectSingleNode("XPDLFILE");
                if (objXPDLFileNode != null)
                {
                    // Any child node counts, text or element, and its content is not inspected
                    // further, so only an empty XPDLFILE element fails here.
                    if (objXPDLFileNode.ChildNodes.Count <= 0)
                    {
                        //Raise error "XPDL file not given."
                        objErrorCollectionEntry = new StringDictionary();
                        objErrorCollectionEntry.Add("MESSAGE", "XPDL file not given.");
                        objErrorCollectionEntry.Add("INPUTXML", InputXML);
                        objErrorCollection = new ALEngineError();
                        objErrorCollection.AppendError("XPDLFILE_NOT_GIVEN", this.GetType().ToString(), "ValidatePackageInputXML()", null, objErrorCollectionEntry, null);
                        stRet = objErrorCollection.ErrorCollectionXML;
                        objXPDLFileNode = null;
                        return stRet;
                    }
                    objXPDLFileNode = null;
                }
                else
                {
                    // Reached when XPDLFILE is missing, after the id, the name and the uniqueness
                    // check have all passed.
                    objErrorCollectionEntry = new StringDictionary();
                    objErrorCollectionEntry.Add("MESSAGE", "XPDLFile node not found.");
                    objErrorCollectionEntry.Add("INPUTXML", InputXML);
                    objErrorCollection = new ALEngineError();
                    objErrorCollection.AppendError("XPDLFILENODE_NOT_FOUND", this.GetType().ToString(), "ValidatePackageInputXML()", null, objErrorCollectionEntry, null);
                    stRet = objErrorCollection.ErrorCollectionXML;
                    objXPDLFileNode = null;
                    return stRet;
                }
            }
            else
            {
                // if the definition has no child nodes.
                objErrorCollectionEntry = new StringDictionary();
                // The root exists but holds nothing, so none of the three required elements can be
                // present.
                objErrorCollectionEntry.Add("MESSAGE", "Incorrect InputXML.");
                objErrorCollectionEntry.Add("INPUTXML", InputXML);
                objErrorCollection = new ALEngineError();
                objErrorCollection.AppendError("INCORRECT_INPUTXML", this.GetType().ToString(), "ValidatePackageInputXML()", null, objErrorCollectionEntry, null);
                stRet = objErrorCollection.ErrorCollectionXML;
                return stRet;
            }
            // Reached only after all checks pass, with stRet still null.
            return stRet;
        }
    }
}

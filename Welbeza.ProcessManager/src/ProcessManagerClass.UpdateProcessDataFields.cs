/*
 * Writes the values gathered by a workflow process back onto each parent entity, one XML update
 * request per parent, sent through OMInterface.Execute. UpdateProcessDataFields walks every
 * ParameterMap of every EntityFacetCollection. Scalar and relationship values go into one builder,
 * while single-file and binder operations go into others that end up under FILESYSTEM. Binder
 * fields also append source-to-destination file mapping entries to a builder shared by all
 * parents; that builder is saved on the WORKFLOWPROCESSINFO record once every parent is written,
 * and digital-asset relationships are copied last. CheckForDuplicateFiles trims a parent binder's
 * file list against files already marked for deletion in the pending binder XML. Any failure
 * returns an error collection XML at once, leaving earlier parents already written; otherwise the
 * method falls through and returns null.
 */
using System;
using Welbeza.Framework;
using Welbeza.Services.Engines;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Text;
using System.Xml.Linq;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// This class takes care of process updation
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {

        #region Methods

        /// <summary>
        /// Used to update the process data fields.
        /// </summary>
        /// <param name="str_ProcessStatus">Process Status</param>
        /// <param name="lstProcessEFColl">List of Entity Facet Collection</param>
        /// <param name="xpNav_WFProcessInfo">WFProcessInfo Navigator</param>
        /// <returns>fail xml or null</returns>
        private string UpdateProcessDataFields(string str_ProcessStatus, List<EntityFacetCollection> lstProcessEFColl, XPathNavigator xpNav_WFProcessInfo)
        {
            OMInterface objOM = null;
            StringBuilder stbInputXML = null;
            StringBuilder stbExtraInputXML = null;
            XPathDocument objXPathDoc = null;
            XPathNavigator objXPathNav = null;
            XPathNodeIterator xpIter = null;
            string str_InputXML = null;
            string str_UpdatedBinderXML = null;
            string str_TempDestRelOp = null;
            string str_TempOutputXML = null;
            string str_TransferDataType = null;
            StringBuilder stbTempBinder = null;
            StringBuilder stbTempDeletableBinder = null;
            XPathDocument xpdoc = null;
            XPathNavigator xpNav_BinderFile = null;
            XPathNodeIterator xpIterFiles = null;
            string str_TempFileName = null;
            string str_TempDisplayName = null;
            string str_TempDescription = null;
            string str_TempPath = null;
            string str_BinderName = null;
            string str_BinderID = null;
            string str_FieldName = null;
            string str_TempFileSize = null;
            // Set for each parameter when the parent already has a binder for the field, so that
            // new files go into an Update BINDER element that reuses the existing ID, name and
            // field name instead of a Create element.
            bool blnCloseBinderInValue = false;
            // Guards GetBinder so it runs at most once per parent; it is reset at the top of each
            // parent iteration.
            bool blnReferenceBinderChanged = false;
            // Decides whether the parent's built XML is sent to OM; the decision is taken from the
            // child nodes of that XML after all of its parameter maps are handled.
            bool blnIsProcessableType = false;
            // Becomes the METHOD of the parent's OPERATION; each branch that adds content switches
            // it to UPDATEDATA.
            string str_OperationType = "UPDATE";
            ALEngineError objALError = null;
            string str_BinderXML = null;
            StringBuilder stbFileXML = null;
            // True only when this pass opened a BINDER element as text in stbTempBinder, which
            // must then be closed with a matching end tag.
            bool blnUpdateData = false;

            // Parents with DIGITALASSET relationships that are not associations; their assets are
            // copied only after every parent has been updated.
            List<EntityFacetCollection> lstParentWithDigitalAsset = null;
            // Parents whose binder fields produced mapping entries; this list is handed to
            // GetBinderFileMappingXML at the end.
            List<EntityFacetCollection> lstParentWithBinderMapping = null;
            EntityFacetCollection objParentEFCollection = null;
            StringDictionary sdErrors = null;

            // True when the field's binder element is already in stbTempBinder, so new files are
            // added to a parsed copy of it through xelBinder instead of being appended as text.
            bool blnIsExistingBinder = false;
            XElement xelBinder = null;
            // Set as soon as any mapping entry is written and never cleared, so it also decides
            // whether the mapping XML is saved after the loop.
            bool blnCreateParent = false;
            string str_BinderFileMappingXML = null;
            // BINDERFILEMAPPING node of the process info; it stays null without process info or
            // without that node, and then no CreateMapping entries are written.
            XPathNavigator xpNav_BinderFileFinal = null;

            // For mapping related
            string str_TempSourceFileID = null;
            string str_TempDestFileID = null;
            // Running SEQUENCEORDER for files written into a binder; it starts at the highest
            // order among kept existing files and rises by one for each new file. Example: kept
            // files with orders 2 and 5 mean two new files get 6 and 7.
            int seqOrder = 0;
            // Shared by all parents; each binder field adds one BINDERMAPPING element holding its
            // CreateMapping and RemoveMapping entries.
            StringBuilder stbBinderFileMapping = null;
            string str_CurrentFileID = null;
            // Filled by IsMappingExists through its out parameter and read right after each call.
            bool bMappingExists = false;
            string str_WFProcessInfoID = null;

            // One OM instance, built from the current user, language and tenant, serves the update
            // of every parent and the mapping save.
            objOM = new OMInterface(UserID, CurrentLanguage, TenantName);

            // Instantiate collections to hold parents with digital assets and parents with binder file mappings
            lstParentWithDigitalAsset = new List<EntityFacetCollection>();
            lstParentWithBinderMapping = new List<EntityFacetCollection>();

            // Process Releated mapping forming.
            stbBinderFileMapping = new StringBuilder(1000);

            // Get BinderFile mapping from the process info
            if (xpNav_WFProcessInfo != null)
            {
                // SelectSingleNode returns null when the child is absent, which leaves the mapping
                // navigator null.
                xpNav_BinderFileFinal = xpNav_WFProcessInfo.SelectSingleNode("BINDERFILEMAPPING");
            }

            // For each parent in collection
            foreach (EntityFacetCollection objEFCollection in lstProcessEFColl)
            {
                // Reset so the parent's binder XML is fetched fresh on its first FILE or BINDER
                // parameter.
                blnReferenceBinderChanged = false;

                // Fresh builders per parent: stbInputXML holds the entity XML, stbTempBinder the
                // pending BINDER elements, stbTempDeletableBinder one field's delete list and
                // stbFileXML the single-file operations.
                stbInputXML = new StringBuilder(500);
                stbTempBinder = new StringBuilder(500);
                stbTempDeletableBinder = new StringBuilder(500);
                stbFileXML = new StringBuilder(100);
                // Cleared so disassociation operations queued for one parent are not sent with the
                // next.
                str_TempDestRelOp = null;

                //Query collection creation.
                stbInputXML.AppendFormat("<{0} MODIFIED='TRUE'>", objEFCollection.TypeName);
                // The request always starts with the primary key element. Example: TypeName
                // ACTIVITY, key ACTIVITYID with value 42 gives <ACTIVITY
                // MODIFIED='TRUE'><ACTIVITYID>42</ACTIVITYID>.
                stbInputXML.AppendFormat("<{0}>{1}</{0}>", objEFCollection.PrimaryKeyName, objEFCollection.PrimaryKeyValue);

                // For each parameter map in the entity
                foreach (ParameterMap objPMap in objEFCollection.ParameterMapList)
                {
                    // Binder details are reset for each parameter so values from an earlier binder
                    // field cannot be reused.
                    blnCloseBinderInValue = false;

                    str_BinderID = null;
                    str_BinderName = null;
                    str_FieldName = null;
                    str_TempFileSize = null;

                    // Transfer DataType
                    str_TransferDataType = objPMap.DataType;
                    bMappingExists = false;
                    // Empty values pass this test only when the process is COMPLETED. FILE, BINDER
                    // and RELATIONSHIP then skip them with continue, so only the XML, date,
                    // currency and scalar cases write an empty element for the field.
                    if (!string.IsNullOrEmpty(objPMap.ParameterValue) || str_ProcessStatus.ToUpper() == "COMPLETED")
                    {
                        // Matching is case-insensitive through ToUpper; a data type not listed
                        // below falls out of the switch and adds nothing.
                        switch (str_TransferDataType.ToUpper())
                        {
                            case "FILE":

                                // continue leaves the switch and moves to the next parameter map
                                // of the same parent.
                                if (string.IsNullOrEmpty(objPMap.ParameterValue))
                                    continue;

                                // The binder XML is fetched lazily and shared by every FILE and
                                // BINDER parameter of this parent; a failed fetch is kept too, so
                                // each later file parameter also reports it.
                                if (!blnReferenceBinderChanged)
                                {
                                    // A null result means success, with the parent's XML returned
                                    // through the out parameter; any other result is treated as an
                                    // error below.
                                    str_TempOutputXML = GetBinder(objEFCollection, out str_UpdatedBinderXML);
                                    blnReferenceBinderChanged = true;
                                }

                                // Only the FILE case checks the result here; the BINDER case
                                // repeats the same check on its own.
                                if (str_TempOutputXML == null)
                                {
                                    objXPathDoc = new XPathDocument(new StringReader(str_UpdatedBinderXML));
                                    objXPathNav = objXPathDoc.CreateNavigator();
                                    // The binder XML is read as <TypeNameCOLLECTION><TypeName>,
                                    // for example ACTIVITYCOLLECTION/ACTIVITY.
                                    objXPathNav = objXPathNav.SelectSingleNode(objEFCollection.TypeName + "COLLECTION/" + objEFCollection.TypeName);
                                    xpNav_BinderFile = objXPathNav.SelectSingleNode("FILESYSTEM");

                                    // An existing file of the same field is deleted before the new one is created.
                                    if (xpNav_BinderFile != null && xpNav_BinderFile.HasChildren)
                                    {
                                        // The parameter name goes straight into the XPath
                                        // predicate to find the file already stored for this
                                        // field.
                                        objXPathNav = xpNav_BinderFile.SelectSingleNode("FILE[FIELDNAME='" + objPMap.ParameterName + "']");

                                        if (objXPathNav != null )
                                        {
                                            // The DELETE is written before the CREATE below, so
                                            // the field's old file is replaced rather than kept
                                            // beside the new one.
                                            stbFileXML.Append("<FILE Operation='DELETE'>" + objXPathNav.InnerXml + "</FILE>");
                                        }
                                    }

                                    // Marks the request as a data update now that a file operation
                                    // exists.
                                    str_OperationType = "UPDATEDATA";
                                    // ParameterValue is inserted as raw XML content of the FILE
                                    // element, so it must already hold the file's child elements;
                                    // the FIELDNAME element ties the new file to its field.
                                    stbFileXML.AppendFormat("<FILE Operation='CREATE'>{0}\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<FIELDNAME>{1}</FIELDNAME>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t</FILE>", objPMap.ParameterValue, objPMap.ParameterName);

                                    // Navigators are cleared so the next parameter starts with no
                                    // stale position.
                                    objXPathDoc = null;
                                    objXPathNav = null;
                                    xpNav_BinderFile = null;
                                }
                                else
                                {
                                    // The error names the data type, entity, key and value; the
                                    // method returns at once, so parents handled in earlier
                                    // iterations stay updated.
                                    sdErrors = new StringDictionary();
                                    sdErrors.Add("DATATYPE", str_TransferDataType);
                                    sdErrors.Add("TYPENAME", objEFCollection.TypeName);
                                    sdErrors.Add("PRIMARYKEY", objEFCollection.PrimaryKeyValue);
                                    sdErrors.Add("PARAMETERVALUE", objPMap.ParameterValue);
                                    sdErrors.Add("MOREINFO", "Error while getting binder.");

                                    objALError = new ALEngineError();
                                    objALError.AppendError("GET_BINDER_FAILED", this.GetType().ToString(), "UpdateProcessDataFields()", null, sdErrors, null, str_TempOutputXML);

                                    str_TempOutputXML = objALError.ErrorCollectionXML;
                                    return str_TempOutputXML;
                                }
                                break;

                            case "BINDER":
                                if (string.IsNullOrEmpty(objPMap.ParameterValue))
                                    continue;

                                // For mapping related
                                seqOrder = 0;
                                // Opens this field's mapping group, keyed by sequence number and
                                // actual parameter ID; it is closed after the binder handling,
                                // just before the break.
                                stbBinderFileMapping.AppendFormat("<BINDERMAPPING SEQNO='{0}' APID='{1}'>", objPMap.SequenceNumber, objPMap.ActualParameterID);

                                if (!blnReferenceBinderChanged)
                                {
                                    str_TempOutputXML = GetBinder(objEFCollection, out str_UpdatedBinderXML);
                                    blnReferenceBinderChanged = true;
                                }

                                if (str_TempOutputXML == null)
                                {
                                    objXPathDoc = new XPathDocument(new StringReader(str_UpdatedBinderXML));
                                    objXPathNav = objXPathDoc.CreateNavigator();
                                    objXPathNav = objXPathNav.SelectSingleNode(objEFCollection.TypeName + "COLLECTION/" + objEFCollection.TypeName);
                                    // Finds the parent's binder for this field; a node with
                                    // children means the binder already exists.
                                    xpNav_BinderFile = objXPathNav.SelectSingleNode("FILESYSTEM/BINDER[FIELDNAME='" + objPMap.ParameterName + "']");

                                    if (xpNav_BinderFile != null && xpNav_BinderFile.HasChildren)
                                    {
                                        blnCloseBinderInValue = true;
                                        // BINDERID, NAME and FIELDNAME are read with .Value
                                        // directly, so the existing binder must carry all three.
                                        str_BinderID = xpNav_BinderFile.SelectSingleNode("BINDERID").Value;
                                        str_BinderName = xpNav_BinderFile.SelectSingleNode("NAME").Value;
                                        str_FieldName = xpNav_BinderFile.SelectSingleNode("FIELDNAME").Value;

                                        // Enhancement 2441: Existing files in a Binder should not delete for a digital asset, if the status is draft/active 
                                        // (INC3230: To overwrite, mapping should be 'true').    
                                       if(str_ProcessStatus.ToUpper() != "COMPLETED" || (!string.IsNullOrEmpty(objPMap.OverwriteBinderFiles) 
                                            && objPMap.OverwriteBinderFiles.ToUpper() == "TRUE")) 
                                        {
                                            // to give preference to parent files than workflow files. If file already exists, then we are going to delete from stbTempBinder.
                                            if (stbTempBinder.Length > 0)
                                            {
                                                // For checking whether the file exists in the parent or not.
                                                CheckForDuplicateFiles(stbTempBinder.ToString(), str_BinderID, ref xpNav_BinderFile);
                                            }

                                            // CheckForDuplicateFiles may have set the navigator to
                                            // null when every file was already marked for
                                            // deletion, and then no existing file is examined.
                                            if (xpNav_BinderFile != null && xpNav_BinderFile.HasChildren)
                                            {
                                                // Each existing file is tested with IsMappingExists
                                                // against the DEST side of the mapping to decide
                                                // whether it stays or is deleted.
                                                xpIterFiles = xpNav_BinderFile.Select("FILE");

                                                while (xpIterFiles.MoveNext())
                                                {
                                                    // Check for existing files, find the files that are to be deleted.
                                                    // To avoid the deletion of the file, where the 'ActualParameterID' doesn't match with 'SourceFile Attribute' on Process'. 
                                                    if (!IsMappingExists(objPMap, str_UpdatedBinderXML, xpIterFiles.Current, xpNav_BinderFileFinal, "DEST",
                                                                                    out str_TempSourceFileID, out str_TempDestFileID, out bMappingExists))
                                                    {
                                                        // A file with no matching mapping is queued for
                                                        // deletion on the parent.
                                                        stbTempDeletableBinder.Append("<FILE Operation='DELETE'>" + xpIterFiles.Current.InnerXml + "</FILE>");

                                                        // When IsMappingExists still reports a mapping, the
                                                        // destination file's mapping is removed as well, and
                                                        // the parent is flagged for the mapping save.
                                                        if (bMappingExists)
                                                        {
                                                            blnCreateParent = true;
                                                            stbBinderFileMapping.AppendFormat(@"<FILE DFID='{0}' Operation='RemoveMapping' />", str_TempDestFileID);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Kept files feed seqOrder so new files are numbered
                                                        // after them; a missing or empty SEQUENCEORDER is
                                                        // skipped.
                                                        if (xpIterFiles.Current.SelectSingleNode("SEQUENCEORDER") != null &&
                                                            !string.IsNullOrEmpty(xpIterFiles.Current.SelectSingleNode("SEQUENCEORDER").Value))
                                                        {
                                                            // Convert.ToInt32 throws on a value that is not
                                                            // numeric, which is not caught here.
                                                            int itrSeqOrder = Convert.ToInt32(xpIterFiles.Current.SelectSingleNode("SEQUENCEORDER").Value);

                                                            // to get the maximum sequence order, to resolve the issue 
                                                            // that sequence order is not coming correctly if there are existing files.
                                                            if(itrSeqOrder > seqOrder)
                                                                seqOrder = itrSeqOrder;
                                                        }
                                                    }
                                                }

                                                // stbTempDeletableBinder is created once per parent
                                                // and cleared after its entries are appended, so each
                                                // binder field carries only its own delete list.
                                                if (stbTempDeletableBinder.Length > 0)
                                                {
                                                    // The delete list is wrapped in an Update BINDER
                                                    // carrying the existing binder's ID, name and field
                                                    // name.
                                                    stbTempBinder.AppendFormat("<BINDER Operation='Update'><BINDERID>{0}</BINDERID>", str_BinderID);
                                                    stbTempBinder.AppendFormat("<NAME>{0}</NAME>", str_BinderName);
                                                    stbTempBinder.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", str_FieldName);
                                                    stbTempBinder.Append(stbTempDeletableBinder);
                                                    stbTempBinder.Append("</BINDER>");
                                                    stbTempDeletableBinder.Length = 0;
                                                }
                                            }
                                        }
                                    }
                                    // Navigators are cleared before the parameter's own file list
                                    // is parsed.
                                    objXPathDoc = null;
                                    objXPathNav = null;
                                    xpNav_BinderFile = null;
                                   
                                    // Marks the request as a data update for the binder field.
                                    str_OperationType = "UPDATEDATA";

                                    // ParameterValue contains multiple file inputxml.
                                    objXPathDoc = new XPathDocument(new StringReader("<BINDER>" + objPMap.ParameterValue + "</BINDER>"));

                                    // Wrapping ParameterValue in a BINDER root lets a value
                                    // holding several FILE elements parse as one document.
                                    objXPathNav = objXPathDoc.CreateNavigator();
                                    objXPathNav = objXPathNav.SelectSingleNode("BINDER");
                                    
                                    // With XPath Iterator attaching files to the binder
                                    xpIterFiles = objXPathNav.Select("FILE");
                                    
                                    // With no FILE elements in the value nothing is added to the
                                    // binder, though the mapping group is still closed.
                                    if (xpIterFiles.Count > 0)
                                    {
                                        // blnCloseBinderInValue is true when the binder already exists on the parent.
                                        if (blnCloseBinderInValue)
                                        {
                                            // Opens an Update element for the existing binder; the
                                            // new files follow and the end tag is added further
                                            // down.
                                            stbTempBinder.AppendFormat("<BINDER Operation='Update'><BINDERID>{0}</BINDERID>", str_BinderID);
                                            stbTempBinder.AppendFormat("<NAME>{0}</NAME>", str_BinderName);
                                            stbTempBinder.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", str_FieldName);
                                            // Records that an end tag is owed for the element just
                                            // opened.
                                            blnUpdateData = true;
                                        }
                                        else if (stbTempBinder.Length > 0 && stbTempBinder.ToString().Contains("<FIELDNAME>" + objPMap.ParameterName + "</FIELDNAME>"))
                                        {
                                            // The field's binder is already pending, for example
                                            // from an earlier parameter map of this parent with
                                            // the same name, so files go into that element and no
                                            // new one is opened.
                                            blnIsExistingBinder = true;
                                            blnUpdateData = false;
                                            // The pending binder text is parsed into an XElement
                                            // so new FILE elements can be added as children of its
                                            // root.
                                            xelBinder = XElement.Load(XmlReader.Create(
                                                                    new StringReader(stbTempBinder.ToString())));
                                        }
                                        else
                                        {
                                            // No binder exists for the field, so one is created,
                                            // named after the parameter.
                                            stbTempBinder.Append("<BINDER Operation='Create'>");
                                            stbTempBinder.AppendFormat("<NAME>{0}</NAME>", objPMap.ParameterName);
                                            stbTempBinder.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", objPMap.ParameterName);

                                            // Records that the Create element needs an end tag.
                                            blnUpdateData = true;
                                        }

                                        // Each incoming file is tested against the SOURCE side of
                                        // the mapping; only files for which IsMappingExists
                                        // returns false are written.
                                        foreach (XPathNavigator xpNavIterCurrent in xpIterFiles)
                                        {
                                            // bMappingExists & str_TempSourceFileID are out variable.
                                            if (!IsMappingExists(objPMap, str_UpdatedBinderXML, xpNavIterCurrent, xpNav_BinderFileFinal,
                                                                            "SOURCE", out str_TempSourceFileID, out str_TempDestFileID, out bMappingExists))
                                            {
                                                // Name, display name, description and path are
                                                // trimmed and have special characters replaced;
                                                // FILESIZE and FILEID are taken as they stand. Each
                                                // of these child elements must exist.
                                                str_TempFileName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(xpNavIterCurrent.SelectSingleNode("NAME").Value);
                                                str_TempDisplayName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(xpNavIterCurrent.SelectSingleNode("DISPLAYNAME").Value);
                                                str_TempDescription = ALSpecialCharHandling.TrimAndReplaceSpecialChars(xpNavIterCurrent.SelectSingleNode("DESCRIPTION").Value);
                                                str_TempPath = ALSpecialCharHandling.TrimAndReplaceSpecialChars(xpNavIterCurrent.SelectSingleNode("PATH").Value);
                                                str_TempFileSize = xpNavIterCurrent.SelectSingleNode("FILESIZE").Value;

                                                // Binder change (To map file replicate/transfer enhancement).
                                                str_CurrentFileID = xpNavIterCurrent.SelectSingleNode("FILEID").Value;

                                                // Files are added to the binder that is already in the input.
                                                if (blnIsExistingBinder && xelBinder != null)
                                                {
                                                    // Incremented before use, so the first new file gets
                                                    // the highest kept order plus one.
                                                    seqOrder++;
                                                    // The new FILE element is built as text with the
                                                    // field name, size and sequence order, then parsed
                                                    // so it can be added to the tree.
                                                    string str_TempInputFile = "<FILE Operation='CREATE'>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <DISPLAYNAME>" + str_TempDisplayName + "</DISPLAYNAME>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <NAME>" + str_TempFileName + "</NAME>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <PATH>" + str_TempPath + "</PATH>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <DESCRIPTION>" + str_TempDescription + "</DESCRIPTION>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <FIELDNAME>" + objPMap.ParameterName + "</FIELDNAME>\r\n" +
@"                                                                                    <FILESIZE>" + str_TempFileSize + @"</FILESIZE> 
                                                                                    <SEQUENCEORDER>" + seqOrder + @"</SEQUENCEORDER>
						                                        </FILE>";
                                                    XElement xelFile = null;
                                                    xelFile = XElement.Load(XmlReader.Create(
                                            new StringReader(str_TempInputFile)));

                                                    // The file is added as the last child of the root of
                                                    // the parsed pending binder.
                                                    xelBinder.Add(xelFile);

                                                    // Mapping entries are written only when the process
                                                    // info has a BINDERFILEMAPPING node.
                                                    if (xpNav_BinderFileFinal != null)
                                                    {
                                                        // DFID carries the new file's sequence order.
                                                        // Example: source file F1 written with order 6 gives
                                                        // SFID='F1' DFID='6'.
                                                        stbBinderFileMapping.AppendFormat(@"<FILE SFID='{0}' DFID='{1}' Operation='CreateMapping' />", str_CurrentFileID, seqOrder);
                                                        blnCreateParent = true;
                                                    }
                                                }
                                                else
                                                {
                                                    seqOrder++;
                                                   // The file is appended as text inside the BINDER
                                                   // element opened above.
                                                   stbTempBinder.AppendFormat(@"<FILE Operation='CREATE'>
							                                        <DISPLAYNAME>{0}</DISPLAYNAME>
							                                        <NAME>{1}</NAME>
							                                        <PATH>{2}</PATH>
							                                        <DESCRIPTION>{3}</DESCRIPTION>
							                                        <FIELDNAME>{4}</FIELDNAME>
                                                                    <FILESIZE>" + str_TempFileSize + @"</FILESIZE> 
                                                                    <SEQUENCEORDER>" + seqOrder + @"</SEQUENCEORDER>
						                                        </FILE>", str_TempDisplayName, str_TempFileName, str_TempPath, str_TempDescription, objPMap.ParameterName);

                                                    // For creating mapping.
                                                    if (xpNav_BinderFileFinal != null)
                                                    {
                                                        // Same mapping entry as in the parsed-binder branch:
                                                        // the source FILEID paired with the new sequence
                                                        // order.
                                                        stbBinderFileMapping.AppendFormat(@"<FILE SFID='{0}' DFID='{1}' Operation='CreateMapping' />", str_CurrentFileID, seqOrder);
                                                        blnCreateParent = true;
                                                    }
                                                }
                                                // Destination file has mapping exists, means source file delete & Destination file remove mapping.
                                                if (bMappingExists)
                                                    stbBinderFileMapping.AppendFormat(@"<FILE SFID='{0}' Operation='RemoveMapping' />", str_TempSourceFileID);
                                            }
                                        }

                                        // blnCreateParent is never reset, so once any mapping
                                        // exists every later binder field with files also
                                        // registers its parent here.
                                        if (blnCreateParent)
                                        {
                                            // A new instance is built for each field; whether
                                            // Contains and IndexOf find an earlier entry depends
                                            // on how EntityFacetCollection compares equal.
                                            objParentEFCollection = new EntityFacetCollection(objEFCollection.TypeName, objEFCollection.PrimaryKeyName, objEFCollection.PrimaryKeyValue, objEFCollection.Type);

                                            if (!lstParentWithBinderMapping.Contains(objParentEFCollection))
                                            {
                                                // The new entry carries the current parameter map as
                                                // its first data field.
                                                objParentEFCollection.AddDataField(objPMap);
                                                lstParentWithBinderMapping.Add(objParentEFCollection);
                                            }
                                            else
                                            {
                                                // An entry already listed gains this parameter map
                                                // as an extra data field instead of being added
                                                // twice.
                                                int itrIdx = -1;
                                                itrIdx = lstParentWithBinderMapping.IndexOf(objParentEFCollection);
                                                if (itrIdx >= 0)
                                                    lstParentWithBinderMapping[itrIdx].AddDataField(objPMap);
                                            }
                                        }

                                        // The pending binder text is replaced by the edited tree,
                                        // which holds the new files and its own end tags.
                                        if (blnIsExistingBinder && xelBinder != null)
                                        {
                                            // Clearing first keeps the old text from being
                                            // duplicated when the tree is appended.
                                            stbTempBinder.Remove(0, stbTempBinder.Length);
                                            stbTempBinder.Append(xelBinder.ToString());
                                            blnIsExistingBinder = false;
                                        }

                                        // Only an element opened as text in this pass is closed
                                        // here; the parsed-binder branch needs no end tag.
                                        if(blnUpdateData)
                                        stbTempBinder.Append("</BINDER>");

                                        // Reset so the next binder field starts without an owed
                                        // end tag.
                                        blnUpdateData = false;
                                    }
                                }
                                else
                                {
                                    // Same error shape as the FILE case; the method returns before
                                    // the mapping group is closed or the parent is written.
                                    sdErrors = new StringDictionary();
                                    sdErrors.Add("DATATYPE", str_TransferDataType);
                                    sdErrors.Add("TYPENAME", objEFCollection.TypeName);
                                    sdErrors.Add("PRIMARYKEY", objEFCollection.PrimaryKeyValue);
                                    sdErrors.Add("PARAMETERVALUE", objPMap.ParameterValue);
                                    sdErrors.Add("MOREINFO", "Error while getting binder.");

                                    objALError = new ALEngineError();
                                    objALError.AppendError("GET_BINDER_FAILED", this.GetType().ToString(), "UpdateProcessDataFields()", null, sdErrors, null, str_TempOutputXML);

                                    str_TempOutputXML = objALError.ErrorCollectionXML;
                                    return str_TempOutputXML;
                                }
                                // For mapping related
                                stbBinderFileMapping.AppendFormat(@"</BINDERMAPPING>");
                                break;

                            case "RELATIONSHIP":
                                if (string.IsNullOrEmpty(objPMap.ParameterValue))
                                    continue;

                                // Digital-asset relationships that are not plain associations are
                                // not written into the parent XML; their assets are copied later.
                                if (objPMap.TypeName.ToUpper() == "DIGITALASSET" && objPMap.TransferType.ToUpper() != "ASSOCIATE")
                                {
                                    // The parent's own update decision is made from its XML after
                                    // the parameter loop.
                                    blnIsProcessableType = false;
                                    // Copies happen only for ACTIVE or COMPLETED processes; for
                                    // other statuses the parameter is skipped.
                                    if (str_ProcessStatus.ToUpper() == "ACTIVE" || str_ProcessStatus.ToUpper() == "COMPLETED")
                                    {
                                        // Add to collection to copy the digital assets after updating the parents.
                                        if (!lstParentWithDigitalAsset.Contains(objEFCollection))
                                            lstParentWithDigitalAsset.Add(objEFCollection);
                                    }
                                }
                                else if (objPMap.TransferType.ToUpper() == "ASSOCIATE")
                                {
                                    // Create associations
                                    str_OperationType = "UPDATEDATA";
                                    // CreateAssociations receives the parent XML by reference and
                                    // may append to it; a null return means success.
                                    str_TempOutputXML = CreateAssociations(objEFCollection, objPMap.ParameterValue, objPMap, str_ProcessStatus, ref stbInputXML);

                                    if (str_TempOutputXML != null)
                                    {
                                        sdErrors = new StringDictionary();
                                        sdErrors.Add("DATATYPE", str_TransferDataType);
                                        sdErrors.Add("TYPENAME", objEFCollection.TypeName);
                                        sdErrors.Add("PRIMARYKEY", objEFCollection.PrimaryKeyValue);
                                        sdErrors.Add("PARAMETERVALUE", objPMap.ParameterValue);
                                        sdErrors.Add("MOREINFO", "Error while creating associations.");

                                        objALError = new ALEngineError();
                                        // The association output is logged as the inner error and
                                        // the method returns at once.
                                        objALError.AppendError("DIGITALASSET_ASSOCIATION_FAILED", this.GetType().ToString(), "UpdateProcessDataFields()", null, str_TempOutputXML);
                                        str_TempOutputXML = objALError.ErrorCollectionXML;
                                        return str_TempOutputXML;
                                    }

                                    // continue skips the rest of this iteration, since the
                                    // associations are already handled.
                                    continue;
                                }
                                else
                                {
                                    // Disassociate to remove the relationship.
                                    if (str_ProcessStatus.ToUpper() != "COMPLETED")
                                    {
                                        // A DISASSOCIATEALLINSTANCESEX operation is queued for
                                        // each relationship field unless the process is COMPLETED;
                                        // these run ahead of the parent update in the same
                                        // request.
                                        str_TempDestRelOp = str_TempDestRelOp + 
                                        "<OPERATION>\r\n" +
                                        "                                                                        <METHOD>DISASSOCIATEALLINSTANCESEX</METHOD>\r\n" +
                                        "                                                                        <OBJECTNAME>RELATION</OBJECTNAME>" +
                                        "<PARAM Name='OBJECTID'>" + objEFCollection.PrimaryKeyValue + "</PARAM>" +
                                        "<PARAM Name='OBJECTTYPE'>" + objEFCollection.Type + "</PARAM>" +
                                        "<PARAM Name='ISCONTAINER'>TRUE</PARAM>" +
                                        "<PARAM Name='ISCONTAINS'>FALSE</PARAM>" +
                                        "<PARAM Name='RELATIONSHIPNAME'>" + objPMap.ParameterName + "</PARAM>" +
                                        "</OPERATION>";
                                    }


                                    // Marks the request as a data update for the relationship.
                                    str_OperationType = "UPDATEDATA";
                                    // The relationship value is inserted as raw XML inside an
                                    // element named after the parameter and tagged
                                    // TYPE='RELATION'.
                                    stbInputXML.AppendFormat("<{0} {1}>", objPMap.ParameterName, "TYPE='RELATION'");
                                    stbInputXML.Append(objPMap.ParameterValue);
                                    stbInputXML.AppendFormat("</{0}>", objPMap.ParameterName);
                                }
                                break;

                            case "XML":
                            case "DATETIME":
                            case "CURRENCY":
                                // XML, date and currency values are inserted without
                                // special-character handling, so they must keep the parent XML
                                // well-formed, since it is parsed again after the loop.
                                str_OperationType = "UPDATEDATA";
                                stbInputXML.AppendFormat("<{0}>", objPMap.ParameterName);
                                stbInputXML.Append(objPMap.ParameterValue);
                                stbInputXML.AppendFormat("</{0}>", objPMap.ParameterName);
                                break;

                            case "BOOLEAN":
                            case "INTEGER":
                            case "STRING":
                            case "TEXT":
                            case "FLOAT":
                                // Text-like values are trimmed and have special characters
                                // replaced before insertion.
                                str_OperationType = "UPDATEDATA";
                                stbInputXML.AppendFormat("<{0}>", objPMap.ParameterName);
                                stbInputXML.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(objPMap.ParameterValue));
                                stbInputXML.AppendFormat("</{0}>", objPMap.ParameterName);
                                break;
                        }
                    }
                }

                // FILESYSTEM is written only when there is at least one binder or single-file
                // operation.
                if (stbFileXML.Length > 0 || stbTempBinder.Length > 0)
                {
                    // Binder elements come first inside FILESYSTEM, followed by single-file
                    // operations.
                    stbInputXML.Append("<FILESYSTEM>");

                    if (stbTempBinder != null && stbTempBinder.Length > 0)
                    {
                        stbInputXML.Append(stbTempBinder.ToString());
                        // The builder is released once copied; a new one is made for the next
                        // parent.
                        stbTempBinder = null;
                    }

                    if (stbFileXML.Length > 0)
                    {
                        stbInputXML.Append(stbFileXML.ToString());
                    }


                    stbInputXML.Append("</FILESYSTEM>");
                }

                // Closes the parent element opened with the primary key.
                stbInputXML.AppendFormat("</{0}>", objEFCollection.TypeName);


                //Reading the XML in to the Xpath navigator
                xpdoc = new XPathDocument(new StringReader(stbInputXML.ToString()));
                // The finished parent XML is parsed to count what it holds.
                objXPathNav = xpdoc.CreateNavigator();
                // Selects the parent element so its child nodes can be counted.
                objXPathNav = objXPathNav.SelectSingleNode(objEFCollection.TypeName);

                //Checking for child nodes.. if child nodes are available means that there are some files attached or process properties added
                xpIter = objXPathNav.Select("child::node()");
                // More than one child means at least one field beyond the primary key. Example:
                // <ACTIVITY><ACTIVITYID>42</ACTIVITYID><NAME>x</NAME></ACTIVITY> has two children
                // and is sent.
                if (xpIter.Count > 1)
                    blnIsProcessableType = true;
                else if (xpIter.Count == 1)
                {
                    // In any one node is there, if that is primarykey then no operation.
                    if (string.Compare(xpIter.Current.SelectSingleNode("child::node()").Name, objEFCollection.PrimaryKeyName, true) == 0)
                        blnIsProcessableType = false;
                }

                // Parents holding only their key produce no request.
                if (blnIsProcessableType)
                {
                    //The OperationType indicates the OM behaviour and
                    //OBJECTNAME indicates the entity that will be updated.
                    stbExtraInputXML = new StringBuilder(500);
                    // The request may hold the queued disassociations ahead of the parent update,
                    // all inside one INPUTXML.
                    stbExtraInputXML.Append("<INPUTXML>");

                    //Appending the Relationship which should be deleted before creating it.
                    if (!string.IsNullOrEmpty(str_TempDestRelOp))
                        stbExtraInputXML.Append(str_TempDestRelOp);

                    // Each OPERATION names the entity type as OBJECTNAME, so the update targets
                    // the parent's Type rather than its TypeName.
                    stbExtraInputXML.Append("<OPERATION>\r\n" +
                                               "<OBJECTNAME>");
                    stbExtraInputXML.AppendFormat("{0}</OBJECTNAME>", objEFCollection.Type);
                    // Format argument {1} fills METHOD with the operation type and {0} puts the
                    // parent XML into the INPUTXML parameter; TRANSACTION TRUE follows the
                    // operation.
                    stbExtraInputXML.AppendFormat("<METHOD>{1}</METHOD>\r\n" +
                                                    "<PARAM Name='INPUTXML'>{0}</PARAM>\r\n" +
                                                    "</OPERATION>\r\n" +
                                                    "<TRANSACTION>TRUE</TRANSACTION>", stbInputXML.ToString(), str_OperationType);
                    stbExtraInputXML.Append("</INPUTXML>");

                    // The request is kept in its own variable because Execute takes it by
                    // reference.
                    str_InputXML = stbExtraInputXML.ToString();

                    // Cal proc to update.
                    str_TempOutputXML = objOM.Execute(ref str_InputXML);

                    // A response whose OBJECTTYPE is DEFERREDQUERY counts as success.
                    if (str_TempOutputXML != null && str_TempOutputXML.Contains("<OBJECTTYPE>DEFERREDQUERY</OBJECTTYPE>"))
                        str_TempOutputXML = null;

                    // Any other non-null response is wrapped with the sent request and stops the
                    // method.
                    if (str_TempOutputXML != null)
                    {
                        sdErrors = new StringDictionary();
                        sdErrors.Add("DATATYPE", str_TransferDataType);
                        sdErrors.Add("TYPENAME", objEFCollection.TypeName);
                        sdErrors.Add("PRIMARYKEY", objEFCollection.PrimaryKeyValue);
                        sdErrors.Add("INPUTXML", str_InputXML);
                        sdErrors.Add("MOREINFO", "Error in OM Execute.");

                        objALError = new ALEngineError();
                        objALError.AppendError("UPDATE_FAILED", this.GetType().ToString(), "UpdateProcessDataFields()", null, str_TempOutputXML);

                        str_TempOutputXML = objALError.ErrorCollectionXML;
                        return str_TempOutputXML;
                    }
                }//Processable type check ends here.

            }//End of for each Entity Facet

            // Binder file mappings are saved on the workflow process info.
            if (blnCreateParent)
            {
                // All BINDERMAPPING groups from every parent are wrapped in one MAPPINGXML root.
                str_BinderFileMappingXML = "<MAPPINGXML>" + stbBinderFileMapping.ToString() + "</MAPPINGXML>";
                // GetBinderFileMappingXML receives the mapping XML by reference and may rewrite
                // it; a null return means success.
                str_TempOutputXML = GetBinderFileMappingXML(lstParentWithBinderMapping, str_ProcessStatus, xpNav_BinderFileFinal, ref str_BinderFileMappingXML);

                if (str_TempOutputXML != null)
                {
                    sdErrors = new StringDictionary();
                    sdErrors.Add("MOREINFO", "Error in getting binder file mapping XML.");

                    objALError = new ALEngineError();
                    objALError.AppendError("UPDATE_FAILED", this.GetType().ToString(), "UpdateProcessDataFields()", null, str_TempOutputXML);

                    str_TempOutputXML = objALError.ErrorCollectionXML;
                    return str_TempOutputXML;
                }

                // The save is skipped without process info or when the rewritten mapping is empty.
                if (xpNav_WFProcessInfo != null && !string.IsNullOrEmpty(str_BinderFileMappingXML))
                {
                    // The process info must carry WORKFLOWPROCESSINFOID, since .Value is read
                    // directly.
                    str_WFProcessInfoID = xpNav_WFProcessInfo.SelectSingleNode("WORKFLOWPROCESSINFOID").Value;
                    // The string returned by reference is wrapped in MAPPINGXML again before being
                    // placed inside BINDERFILEMAPPING.
                    str_BinderFileMappingXML = "<MAPPINGXML>" + str_BinderFileMappingXML + "</MAPPINGXML>";

                    // The builder from the parent loop is cleared and reused for this request.
                    stbExtraInputXML.Remove(0, stbExtraInputXML.Length);
                    stbExtraInputXML.Append("<INPUTXML>\r\n" +
                                            "<OPERATION>\r\n" +
                                            "<OBJECTNAME>FACET</OBJECTNAME>\r\n" +
                                            "<METHOD>UPDATE</METHOD>\r\n" +
                                            "<PARAM Name='INPUTXML'>\r\n" +
                                            "<WORKFLOWPROCESSINFO MODIFIED='TRUE'>\r\n" +
                                            "<WORKFLOWPROCESSINFOID>" + str_WFProcessInfoID + "</WORKFLOWPROCESSINFOID>" +
                                            "<BINDERFILEMAPPING>" + str_BinderFileMappingXML + "</BINDERFILEMAPPING></WORKFLOWPROCESSINFO>\r\n" +
                                            "</PARAM>\r\n" +
                                            "</OPERATION>\r\n" +
                                            "<TRANSACTION>TRUE</TRANSACTION>\r\n" +
                                            "</INPUTXML>");

                    // Updates the WORKFLOWPROCESSINFO facet in its own transaction, after all
                    // parent updates have been sent.
                    str_InputXML = stbExtraInputXML.ToString();
                    str_TempOutputXML = objOM.Execute(ref str_InputXML);

                    // Unlike the parent update, a DEFERREDQUERY response is not exempted here.
                    if (str_TempOutputXML != null)
                    {
                        sdErrors = new StringDictionary();
                        sdErrors.Add("INPUTXML", str_InputXML);
                        sdErrors.Add("MOREINFO", "Error in OM Execute. While updating BinderFile Mapping.");

                        objALError = new ALEngineError();
                        objALError.AppendError("UPDATE_FAILED", this.GetType().ToString(), "UpdateProcessDataFields()", null, str_TempOutputXML);

                        str_TempOutputXML = objALError.ErrorCollectionXML;
                        return str_TempOutputXML;
                    }
                }
            }

            //If any of the parameter map are of type digital asset, then the digital assets are copied to the parent.
            foreach (EntityFacetCollection objEFC in lstParentWithDigitalAsset)
            {
                // Every parameter map of the parent is scanned again, so each qualifying
                // digital-asset relationship is copied separately.
                foreach (ParameterMap objPMap in objEFC.ParameterMapList)
                {
                    str_TransferDataType = objPMap.DataType;

                    // Same selection as in the parent loop: a non-empty DIGITALASSET relationship
                    // that is not an association.
                    if (str_TransferDataType.ToUpper() == "RELATIONSHIP" && !string.IsNullOrEmpty(objPMap.ParameterValue) && objPMap.TypeName.ToUpper() == "DIGITALASSET"
                        && objPMap.TransferType.ToUpper() != "ASSOCIATE")
                    {
                        blnIsProcessableType = false;

                        if (str_ProcessStatus.ToUpper() == "ACTIVE" || str_ProcessStatus.ToUpper() == "COMPLETED")
                        {
                            // For ACTIVITY parents the binder XML is cleared before each copy; for
                            // other parents the value returned by the previous copy is passed on.
                            if(objEFC.TypeName.ToUpper() == "ACTIVITY")
                                str_BinderXML = null;

                            // CopyDigitalAssets receives the binder XML by reference; a null
                            // return means success.
                            str_TempOutputXML = CopyDigitalAssets(objEFC, objPMap.ParameterValue, objPMap.RelationshipName, ref str_BinderXML);

                            if (str_TempOutputXML != null)
                            {
                                sdErrors = new StringDictionary();
                                sdErrors.Add("DATATYPE", str_TransferDataType);
                                sdErrors.Add("TYPENAME", objEFC.TypeName);
                                sdErrors.Add("PRIMARYKEY", objEFC.PrimaryKeyValue);
                                sdErrors.Add("PARAMETERVALUE", objPMap.ParameterValue);
                                sdErrors.Add("MOREINFO", "Error while copying digital assets.");

                                objALError = new ALEngineError();
                                // The error is recorded under the CopyDigitalAssets method name
                                // with its output as the inner error.
                                objALError.AppendError("COPY_DIGITALASSET_FAILED", this.GetType().ToString(), "CopyDigitalAssets()", null, str_TempOutputXML);

                                str_TempOutputXML = objALError.ErrorCollectionXML;
                                return str_TempOutputXML;
                            }
                        }
                    }
                }//End of ParameterMap
            }// End of EntityFacetCollection

            // Each failing step returns earlier, so reaching this line gives null.
            return str_TempOutputXML;
        }
        /// <summary>
        /// For file checking.
        /// </summary>
        /// <param name="str_ExistingBinderXML">Existing Binder XML</param>
        /// <param name="str_BinderID">Binder ID</param>
        /// <param name="xpNavFileSystem">Ref of file system.</param>
        private void CheckForDuplicateFiles(string str_ExistingBinderXML, string str_BinderID, ref XPathNavigator xpNavFileSystem)
        {
            // Take out IDs from Parent's binder and which are already there in the Workflow file system (eg. WORKFLOWPROCESSINFO)
            XPathDocument objXP = null;
            // Iterator over pending BINDER elements that carry the same BINDERID as the parent's
            // binder.
            XPathNodeIterator objXPIter = null;
            XPathNavigator xpNav = null;
            // An editable copy of the parent's binder, since an XPathDocument cannot be changed.
            XmlDocument xmldoc;
            XmlNodeList lstFiles;
            
            // stbTempBinder may hold several BINDER elements, so a FILESYSTEM root is added to
            // parse them as one document.
            str_ExistingBinderXML = "<FILESYSTEM>" + str_ExistingBinderXML + "</FILESYSTEM>";
            
            objXP = new XPathDocument(new StringReader(str_ExistingBinderXML));
            // The binder ID goes straight into the XPath predicate to find pending binders for the
            // same binder.
            objXPIter = objXP.CreateNavigator().Select("FILESYSTEM/BINDER[BINDERID='" + str_BinderID + "']");

            // With no pending binder for this ID, the navigator passed in is left as it was.
            if (objXPIter.Count > 0)
            {
                xmldoc = new XmlDocument();
                // The parent's binder node is loaded into an XmlDocument so file nodes can be
                // removed.
                xmldoc.LoadXml(xpNavFileSystem.OuterXml);
                // Files are selected under the BINDER root of the copied node.
                lstFiles = xmldoc.SelectNodes("BINDER/FILE");

                // Every pending binder with this ID is checked, in case more than one was queued.
                foreach (XPathNavigator xpNavParentFilesCurrent in objXPIter)
                {
                    // The loop runs over a copy of lstFiles, so removing nodes does not change
                    // the list being iterated.
                    foreach (XmlNode attCurrent in lstFiles.Cast<XmlNode>().ToList())
                    {
                        // Each parent file must have a FILEID child, read through InnerText.
                        string str_FileID = attCurrent.SelectSingleNode("FILEID").InnerText;
                        xpNav = xpNavParentFilesCurrent.SelectSingleNode("FILE[FILEID='" + str_FileID + "']");
                        
                        // Only files marked DELETE in the pending XML are dropped. Example: parent
                        // files F1, F2 and F3 with F2 pending deletion leave F1 and F3.
                        if (xpNav != null && xpNav.GetAttribute("Operation", "").ToUpper() == "DELETE")
                        {
                            // Removal happens on the editable copy, not on the caller's original
                            // navigator.
                            attCurrent.ParentNode.RemoveChild(attCurrent);
                        }
                    }
                }

                lstFiles = null;
                // Files are selected again so the count reflects the removals.
                lstFiles = xmldoc.SelectNodes("BINDER/FILE");

                if (lstFiles.Count > 0)
                {
                    // The caller's navigator is swapped for one over the trimmed copy, so its loop
                    // sees only the files left.
                    xpNavFileSystem = xmldoc.CreateNavigator().SelectSingleNode("BINDER");
                }
                else
                {
                    // With no files left the navigator becomes null, and the caller then skips its
                    // own deletion pass.
                    xpNavFileSystem = null;
                }
            }
        }

        #endregion
    }//End of Class
}//End of namespace

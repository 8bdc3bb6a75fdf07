// Stand-in for the MS-Office processor web service proxy
// (Welbeza.WebServices.ALMSOfficeProcessorWS.ALMSOfficeProcessorWS), which merges the reviewers'
// copies of a document into its base file with MS Office. Office is not to be had here: the plain
// stand-in checks the folder of copies and the base file and leaves the base file as it is.
#region Using
using System;
using System.IO;
#endregion

namespace Welbeza.WebServices.ALMSOfficeProcessorWS
{
    public class ALMSOfficeProcessorWS
    {
        public string Url;

        /// <summary>Null (success) when the folder of copies and the base file exist; else the error text.</summary>
        public string ConsolidatePDFDocument(string SourceFolderPath, string BaseFilePath)
        {
            return Check(SourceFolderPath, BaseFilePath);
        }

        public string ConsolidateWordDocument(string SourceFolderPath, string BaseFilePath)
        {
            return Check(SourceFolderPath, BaseFilePath);
        }

        public string ConsolidateExcelSpreadSheet(string SourceFolderPath, string BaseFilePath)
        {
            return Check(SourceFolderPath, BaseFilePath);
        }

        private string Check(string SourceFolderPath, string BaseFilePath)
        {
            if (!Directory.Exists(SourceFolderPath))
                return "Source folder " + SourceFolderPath + " not found.";
            if (!File.Exists(BaseFilePath))
                return "Base file " + BaseFilePath + " not found.";
            return null;
        }
    }
}

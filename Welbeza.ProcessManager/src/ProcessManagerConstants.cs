namespace Welbeza.ProcessManager
{
    /// <summary>
    /// Names of the web-service activity parameters (node names of the WSDL parameter XML) and the
    /// data types of process data fields, upper case as the callers compare them.
    /// </summary>
    public class ProcessManagerConstants
    {
        #region Parameter nodes
        public const string INPUTPARAMETERS = "INPUTPARAMETERS";
        public const string OUTPUTPARAMETERS = "OUTPUTPARAMETERS";
        public const string ACTUALPARAMETERS = "ACTUALPARAMETERS";
        public const string ACTUALPARAMETER = "ACTUALPARAMETER";
        public const string SEQUENCENUMBER = "SEQUENCENUMBER";
        #endregion

        #region Data types
        public const string SIMPLE = "SIMPLE";
        public const string COMPLEX = "COMPLEX";
        public const string STRING = "STRING";
        public const string TEXT = "TEXT";
        public const string XML = "XML";
        public const string INTEGER = "INTEGER";
        public const string FLOAT = "FLOAT";
        public const string BOOLEAN = "BOOLEAN";
        public const string DATE = "DATE";
        public const string DATETIME = "DATETIME";
        #endregion
    }

    /// <summary>Error codes of the web-service activity steps.</summary>
    public class ErrorConstants
    {
        public const string ACTIVITY_GETLOGGEDINUSERDETAILS_FAILED = "ACTIVITY_GETLOGGEDINUSERDETAILS_FAILED";
        public const string ACTIVITY_PREPARESOAPHEADERXML_FAILED = "ACTIVITY_PREPARESOAPHEADERXML_FAILED";
        public const string ACTIVITY_PREPARESOAPOPERATIONXML_FAILED = "ACTIVITY_PREPARESOAPOPERATIONXML_FAILED";
    }
}

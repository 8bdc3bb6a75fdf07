namespace Welbeza.Framework
{
    /// <summary>
    /// Names shared by the engines' calls: object-manager objects and methods, entity types,
    /// XPaths of the search answers and the engine error codes.
    /// </summary>
    public class GPConstants
    {
        #region Object manager
        public const string ENTITY = "ENTITY";
        public const string CREATEDATA = "CREATEDATA";
        public const string UPDATEDATA = "UPDATEDATA";
        public const string DELETE = "DELETE";
        public const string ENTITYID = "ENTITYID";
        public const string ENTITYTYPENAME = "ENTITYTYPENAME";
        public const string REGISTEREDWSDL = "REGISTEREDWSDL";
        #endregion

        #region XPaths
        public const string XML_ACTIVITYCOLLECTION_ACTIVITY = "ACTIVITYCOLLECTION/ACTIVITY";
        public const string XML_WORKFLOWPROCESSCOLLECTION_WORKFLOWPROCESS = "WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS";
        public const string XML_WORKFLOWPROCESSID = "WORKFLOWPROCESSID";
        public const string XML_OBJECT = "OBJECT";
        public const string XML_TYPE = "TYPE";
        public const string XML_ID = "ID";
        #endregion

        /// <summary>Error codes of the engine error XML.</summary>
        public class ErrorCode
        {
            public const string ACTIVITY_READ_FAILED = "ACTIVITY_READ_FAILED";
            public const string ACTIVITY_MODIFICATION_FAILED = "ACTIVITY_MODIFICATION_FAILED";
            public const string CREATE_WSDL_FAILED = "CREATE_WSDL_FAILED";
            public const string UPDATE_WSDL_FAILED = "UPDATE_WSDL_FAILED";
            public const string DELETE_WSDL_FAILED = "DELETE_WSDL_FAILED";
        }
    }
}

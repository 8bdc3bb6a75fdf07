namespace Welbeza.ProcessManager
{
    /// <summary>
    /// One data field handed between a parent process and a sub-process: the actual parameter
    /// (parent data field) paired by sequence number with the formal parameter of the sub-process,
    /// the field name and type, where it is stored (type, relationship) and the value read.
    /// </summary>
    public class ParameterMap
    {
        #region Declarations
        public string ActualParameterID;
        public string FormalParameterID;
        public string SequenceNumber;
        public string ParameterName;
        public string ParameterValue;
        public string DataType;
        public string TypeName;
        public string TypePrimaryKeyName;
        public string RelationshipName;
        public string TransferType;
        public string OverwriteBinderFiles;
        #endregion

        #region Constructors
        public ParameterMap()
        {
        }

        public ParameterMap(string ActualParameterID, string FormalParameterID, string SequenceNumber, string ParameterName)
        {
            this.ActualParameterID = ActualParameterID;
            this.FormalParameterID = FormalParameterID;
            this.SequenceNumber = SequenceNumber;
            this.ParameterName = ParameterName;
        }
        #endregion
    }
}

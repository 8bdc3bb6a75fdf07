#region Using
using System;
using System.Collections.Generic;
#endregion

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// The data fields of a process that are stored on one record (type name, primary key name and
    /// value, entity type). Two collections are equal when they name the same record, so the fields
    /// of one record are gathered in one collection and the record is read and updated once.
    /// </summary>
    public class EntityFacetCollection
    {
        #region Declarations
        public string TypeName;
        public string PrimaryKeyName;
        public string PrimaryKeyValue;
        public string Type;
        public List<ParameterMap> ParameterMapList = new List<ParameterMap>();
        #endregion

        #region Constructor
        public EntityFacetCollection(string TypeName, string PrimaryKeyName, string PrimaryKeyValue, string Type)
        {
            this.TypeName = TypeName;
            this.PrimaryKeyName = PrimaryKeyName;
            this.PrimaryKeyValue = PrimaryKeyValue;
            this.Type = Type;
        }
        #endregion

        #region Methods
        public void AddDataField(ParameterMap DataField)
        {
            ParameterMapList.Add(DataField);
        }

        public override bool Equals(object obj)
        {
            EntityFacetCollection objOther = obj as EntityFacetCollection;
            return objOther != null
                && string.Equals(objOther.TypeName, TypeName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(objOther.PrimaryKeyName, PrimaryKeyName, StringComparison.OrdinalIgnoreCase)
                && objOther.PrimaryKeyValue == PrimaryKeyValue
                && string.Equals(objOther.Type, Type, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (TypeName + "|" + PrimaryKeyName + "|" + PrimaryKeyValue).ToUpperInvariant().GetHashCode();
        }
        #endregion
    }
}

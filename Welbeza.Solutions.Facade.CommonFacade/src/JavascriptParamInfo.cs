/*
 * Holds one parameter as a column name, a text value and a DataType, all set together by the
 * constructor and readable or replaceable through properties; nothing is validated, so null or
 * empty values are stored as given.
 */
using System;

namespace Welbeza.Solutions.Facade.CommonFacade
{
   internal class JavascriptParamInfo
    {
        private string m_ColumnName;
        public string ColumnName
        {
            get { return m_ColumnName; }
            set { m_ColumnName = value; }
        }
        private string m_ParamValue;
        public string ParamValue
        {
            get { return m_ParamValue; }
            set { m_ParamValue = value; }
        }

        private DataType m_DataType;
        public DataType ParamDataType
        {
            get { return m_DataType; }
            set { m_DataType = value; }
        }
        public JavascriptParamInfo(string Name, string Value, DataType Type)
        {
            this.m_ColumnName = Name;
            this.m_ParamValue = Value;
            this.m_DataType = Type;
        }

    }
}

/*
 * Holds one parameter as a column name, a string value and a DataType, all set together by the
 * constructor and each replaceable afterwards through its property.
 */
using System;

using Welbeza.Solutions.Facade.CommonFacade;
namespace Welbeza.Solutions.Facade.PredefinedSearchFacade
{
    /// <summary>
    /// With no access modifier, this class is internal and usable only inside its own assembly.
    /// </summary>
    class JavascriptParamInfo
    {
        private string m_ColumnName;
        private string m_ParamValue;
        /// <summary>
        /// Exposed through the ParamDataType property.
        /// </summary>
        private DataType m_DataType;

        public string ColumnName
        {
            get
            {
                return m_ColumnName;
            }
            set
            {
                m_ColumnName = value;
            }
        }
        public string ParamValue
        {
            get
            {
                return m_ParamValue;
            }
            set
            {
                m_ParamValue = value;
            }
        }
        public DataType ParamDataType
        {
            get
            {
                return m_DataType;
            }
            set
            {
                m_DataType = value;
            }
        }
        /// <summary>
        /// Arguments are stored as given, with no checks, so a null name or value stays null.
        /// </summary>
        public JavascriptParamInfo(string Name, string Value,DataType Type)
        {
            m_ColumnName = Name;
            m_ParamValue = Value;
            m_DataType = Type;
        }     
    }
}

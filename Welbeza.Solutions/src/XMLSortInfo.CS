namespace Welbeza.Solutions
{
        /// <summary>
        /// XMLSortInfo holds the information for Sorting the XML before transforming.
        /// </summary>
	public class XMLSortInfo{ 
            private string m_SortColumn;
            private string m_SortOrder;
            private string m_SortDataType;              
            
            public XMLSortInfo(string SortColumnName, string SortDataType, string SortOrder)
            {
                this.m_SortColumn = SortColumnName;
                this.m_SortOrder = SortOrder;
                this.m_SortDataType = SortDataType;                
            }

            public string SortColumn
            {
                get { return m_SortColumn; }
                set { m_SortColumn = value; }
            }

            public string SortOrder
            {
                get { return m_SortOrder; }
                set { m_SortOrder = value; }
            }

            public string SortDataType
            {
                get { return m_SortDataType; }
                set { m_SortDataType = value; }
            }

            public string GetSortColumn()
            {
                return m_SortColumn;
            }

            public string GetSortOrder()
            {
                return m_SortOrder;
            }

            public string GetSortDataType()
            {
                return m_SortDataType;
            }
	}
}

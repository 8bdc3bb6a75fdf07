using System.Collections;

namespace Welbeza.ALSandbox
{
    /// <summary>One edited row of the sandbox: its values by column name (a missing column reads as null).</summary>
    public class UpdatedData
    {
        private Hashtable m_ColumnValueList = new Hashtable();

        public Hashtable ColumnValueList
        {
            get { return m_ColumnValueList; }
            set { m_ColumnValueList = value; }
        }
    }
}

using System.Xml.Linq;
using System.Linq;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement
{
    // This is a helper class used in our custom linq query against the XML treeview
    // our custom Linq query involves a group by clause and we ultimately map the EXACT same results to XML nodes 
    // the query its self will do the group by and returns us the group by column value and default display value 
    // since the results yielded from the query does not map to the XML node structure of our Tree we created a temp helper class
    // which gets set to the original values return by the linq group by query and is them easier to work with, very few properties
    // to in fact the only values set are the GroupByColumnValue and defaultDisplayValue, both of which are sufficent for what we 
    // need to do with this query
    
    internal class GroupByQueryResult
    {
        /// <summary>
        /// Holds the key of one group from the group-by query, later copied onto the tree XML
        /// nodes.
        /// </summary>
        private string _groupByColumnValue;
        /// <summary>
        /// Holds the elements that fell into this group, kept as the grouping itself so callers can
        /// still read its Key and members.
        /// </summary>
        private IGrouping<string, XElement> _groupData;

        public string GroupByColumnValue
        {
            get { return _groupByColumnValue; }
            set { _groupByColumnValue = value; }
        }

        public IGrouping<string, XElement> groupData
        {
            get { return _groupData; }
            set { _groupData = value; }
        }
    }
}

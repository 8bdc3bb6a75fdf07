namespace VeltaZa
{
    /// <summary>
    /// Class used to store the facet member information.
    /// </summary>
    public class FacetForm
    {
        // instance variable for the name
        private string name;

        /// <summary>
        /// Gets or storesname value.
        /// </summary>
        public string Name
        {
            // Every property here stores the value as given, with no checks, and reads null until
            // set.
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        /// <summary>
        /// variable for relationship name.
        /// </summary>
        private string _relationshipName;

        /// <summary>
        /// Gets or stores the RelationshipName  value.
        /// </summary>
        public string RelationshipName
        {
            // Kept separately from Name; nothing in this class keeps the two equal.
            get { return _relationshipName; }
            set { _relationshipName = value; }
        }

        
        // Variable for formConfigXML
        private string formConfigXML;

        /// <summary>
        /// Gets or sets the FormConfigXML value.
        /// </summary>
        public string FormConfigXML
        {
            get
            {
                return formConfigXML;
            }
            set
            {
                formConfigXML = value;
            }
        }
    }
}

using System.Collections.Generic;

namespace VeltaZa
{
    /// <summary>
    /// Class which stores the facet association information.
    /// </summary>
    public class FacetAssociationInfo
    {
        // Named Heirarchy XML
        private string namedHeirarchyXML;

        /// <summary>
        /// Gets or sets NamedHeirarchyXML member value
        /// </summary>
        public string NamedHeirarchyXML
        {
            // The fields have no initializers, so this and the other properties read null until
            // assigned. No property checks or changes the value it is given.
            get
            {
                return namedHeirarchyXML;
            }
            set
            {
                namedHeirarchyXML = value;
            }
        }

        // Localization xml
        private string localizationXML;

        /// <summary>
        /// Gets or sets LocalizationXML member value
        /// </summary>
        public string LocalizationXML
        {
            get
            {
                return localizationXML;
            }
            set
            {
                localizationXML = value;
            }
        }

        /// <summary>
        /// stores list of facet names in the xml string format.
        /// </summary>
        private string _FacetNameList;
        /// <summary>
        /// Gets or Sets the Facet Name List member value.
        /// </summary>
        public string FacetNameList
        {
            get { return _FacetNameList; }
            set { _FacetNameList = value; }
        }

        /// <summary>
        /// List of info regarding facet forms.
        /// </summary>
        private List<FacetForm> _FacetFormList;
        /// <summary>
        /// Gets or Sets the Facet Form List member value.
        /// </summary>
        public List<FacetForm> FacetFormList
        {
            // The list is not created here. It stays null until a caller assigns one, so entries
            // can be added only after it is set.
            get { return _FacetFormList; }
            set { _FacetFormList = value; }
        }
    }
}

using Welbeza.CustomControls.HelperClasses;

namespace Welbeza.CustomControls
{
    #region Filter Info

    /// <summary>
    /// Holds one filter choice: the text to show and the key to send back when it is picked.
    /// </summary>
    public class FilterInfo
    {
        /// <summary>
        /// Public fields with no checks; either value may be null.
        /// </summary>
        public string FilterValue;
        public string PrimaryKey;
        /// <summary>
        /// Parameterized constructor runs to initialize the variables
        /// </summary>
        /// <param name="_FilterValue">Field display text</param>
        /// <param name="_PrimaryKey">Primary KEY attributes which needs to be passed back to BMO from Webservice</param>
        public FilterInfo(string _FilterValue, string _PrimaryKey)
        {
            FilterValue = _FilterValue;
            PrimaryKey = _PrimaryKey;
        }
    }

    #endregion
}

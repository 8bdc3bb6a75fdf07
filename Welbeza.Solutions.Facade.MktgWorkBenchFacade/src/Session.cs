/*
 * Holds a user's session settings as a mutable property bag with no logic of its own. It covers
 * identity, tenant, language, solution, theme, current screen and control, personalization and
 * project-list XML, and a read-only flag. String fields start empty rather than null, except the
 * theme, which starts as "Default", and the flag starts false.
 */
namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public class Session
    {
        /// <summary>
        /// Setters accept any value, including null, so the empty defaults hold only until a
        /// property is assigned.
        /// </summary>
        private string _sessionID = "";
        private string _tenant = "";
        private string _language = "";
        private string _userID = "";
        private string _solutionName = "";
        /// <summary>
        /// This is the only non-empty default, so ThemeName reads "Default" until it is set.
        /// </summary>
        private string m_ThemeName = "Default";

        private string _screenName = "";
        private string _controlID = "";
        /// <summary>
        /// The XML properties hold raw strings that this class neither parses nor checks.
        /// </summary>
        private string _personalizationXML = "";
        private string _ProjectListXml = "";
        private bool _IsReadOnlyView = false;

        public string SessionID
        {
            get { return _sessionID; }
            set { _sessionID = value; }
        }
        public string Tenant
        {
            get { return _tenant; }
            set { _tenant = value; }
        }
        public string Language
        {
            get { return _language; }
            set { _language = value; }
        }
        public string UserID
        {
            get { return _userID; }
            set { _userID = value; }
        }
        public string SolutionName
        {
            get { return _solutionName; }
            set { _solutionName = value; }
        }
        public string ThemeName
        {
            get { return m_ThemeName; }
            set { m_ThemeName = value; }
        }
        public string ScreenName
        {
            get { return _screenName; }
            set { _screenName = value; }
        }
        public string ControlID
        {
            get { return _controlID; }
            set { _controlID = value; }
        }
        public string PersonalizationXML
        {
            get { return _personalizationXML; }
            set { _personalizationXML = value; }
        }
        public string ProjectListXml
        {
            get { return _ProjectListXml; }
            set { _ProjectListXml = value; }
        }
        public bool IsReadOnlyView
        {
            get { return _IsReadOnlyView; }
            set { _IsReadOnlyView = value; }
        }
    }

}

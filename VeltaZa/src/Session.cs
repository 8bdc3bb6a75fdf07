/*
 * Carries per-session context as mutable string properties over private fields: session id,
 * tenant, language, user id and an expected version string. A public Key field sits alongside
 * them. Every value starts empty except the version and the key defaults. Nothing validates or
 * links these values, so callers may fill them in any order.
 */
namespace VeltaZa
{
    public class Session
    {
        public Session()
        {

        }
        private string _sessionID = "";

        private string _tenant = "";

        private string _language = "";

        private string _userID = "";

        /// <summary>
        /// ExpectedADVerion returns this default until a caller overwrites it. It is kept as a
        /// plain string, and nothing here parses it.
        /// </summary>
        private string _expectedADVerion = "1.0.1.0";

        /// <summary>
        /// Unlike the other values, Key is a public field with no property wrapper, so any holder
        /// of the session can replace it directly.
        /// </summary>
        public string Key = "YOUR_KEY_HERE";

        public string SessionID
        {
            get
            {
                return _sessionID;
            }
            set
            {
                _sessionID = value;
            }
        }


        public string Tenant
        {
            get
            {
                return _tenant;
            }
            set
            {
                _tenant = value;
            }
        }

        public string Language
        {
            get
            {
                return _language;
            }
            set
            {
                _language = value;
            }
        }

        public string UserID
        {
            get
            {
                return _userID;
            }

            set
            {
                _userID = value;
            }
        }

        public string ExpectedADVerion
        {
            get
            {
                return _expectedADVerion;
            }

            set
            {
                _expectedADVerion = value;
            }
        }

    }
}

/*
 * Holds only string constants, so their values are compiled into each assembly that uses them.
 * Most are upper case, but DisplayMode, Off and TextLinkClass are not.
 */
namespace Welbeza
{
    /// <summary>Values the custom controls compare their configuration attributes and view state against.</summary>
    public class Constants
    {
        public const string DisplayMode = "DisplayMode";
        public const string ReadOnly = "READONLY";
        public const string Edit = "EDIT";
        public const string Yes = "YES";
        public const string True = "TRUE";
        public const string Password = "PASSWORD";
        public const string Off = "off";
        public const string URL = "URL";
        public const string CommaSeparated = "COMMASEPARATED";
        public const string BinderList = "BINDERLIST";
        public const string List = "LIST";
        public const string ALSmallButton = "ALSMALLBUTTON";
        /// <summary>
        /// Has the $TOKEN$ shape that Localization's placeholder replacement substitutes.
        /// </summary>
        public const string ALTenantName = "$ALTENANTNAME$";
        public const string COLON = ":";
        public const string TextLinkClass = "TextLink";
    }
}

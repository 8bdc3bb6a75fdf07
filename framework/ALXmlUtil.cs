#region Using
using System;
#endregion

namespace Welbeza
{
    /// <summary>XML helpers.</summary>
    public class ALXmlUtil
    {
        /// <summary>
        /// A value as an XPath string literal: in ' or " quotes, or concat() of pieces when it holds both.
        /// </summary>
        public static string GetXpathValueString(string Value)
        {
            if (Value == null)
            {
                Value = "";
            }
            if (Value.IndexOf('\'') < 0)
            {
                return "'" + Value + "'";
            }
            if (Value.IndexOf('"') < 0)
            {
                return "\"" + Value + "\"";
            }
            return "concat('" + Value.Replace("'", "', \"'\", '") + "')";
        }
    }
}

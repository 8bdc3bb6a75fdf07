#region Using
using System;
using System.Text;
#endregion

namespace Welbeza
{
    /// <summary>
    /// Escaping of the characters that break XML text and attributes (&amp; &lt; &gt; " '):
    /// encoded as hexadecimal character references, decoded back (named entities too).
    /// </summary>
    public class ALSpecialCharHandling
    {
        #region Declarations
        // Special characters and their hexadecimal references; '&' first when encoding, last when decoding.
        private static readonly string[,] m_SpecialChars = new string[,] {
            { "&", "&#x26;" }, { "<", "&#x3C;" }, { ">", "&#x3E;" }, { "\"", "&#x22;" }, { "'", "&#x27;" } };
        private static readonly string[,] m_NamedEntities = new string[,] {
            { "<", "&lt;" }, { ">", "&gt;" }, { "\"", "&quot;" }, { "'", "&apos;" }, { "&", "&amp;" } };
        #endregion

        #region Encode
        /// <summary>This function replaces the special characters with their equivalent HEX value.</summary>
        public static void EncodeSpecialCharacters(ref string InputString)
        {
            if (string.IsNullOrEmpty(InputString))
            {
                return;
            }
            StringBuilder sbInput = new StringBuilder(InputString);
            EncodeSpecialCharacters(ref sbInput);
            InputString = sbInput.ToString();
        }

        public static void EncodeSpecialCharacters(ref StringBuilder InputString)
        {
            if (InputString == null)
            {
                return;
            }
            for (int i = 0; i < m_SpecialChars.GetLength(0); i++)
            {
                InputString.Replace(m_SpecialChars[i, 0], m_SpecialChars[i, 1]);
            }
        }
        #endregion

        #region Decode
        /// <summary>This function replaces the HEX values (and named entities) with their equivalent special characters.</summary>
        public static string DecodeSpecialCharacters(string InputString)
        {
            if (string.IsNullOrEmpty(InputString))
            {
                return InputString;
            }
            StringBuilder sbInput = new StringBuilder(InputString);
            DecodeSpecialCharacters(ref sbInput);
            return sbInput.ToString();
        }

        public static void DecodeSpecialCharacters(ref string InputString)
        {
            InputString = DecodeSpecialCharacters(InputString);
        }

        public static void DecodeSpecialCharacters(ref StringBuilder InputString)
        {
            if (InputString == null)
            {
                return;
            }
            for (int i = m_SpecialChars.GetLength(0) - 1; i >= 0; i--)
            {
                InputString.Replace(m_SpecialChars[i, 1], m_SpecialChars[i, 0]);
                InputString.Replace(m_SpecialChars[i, 1].ToLower(), m_SpecialChars[i, 0]);
            }
            for (int i = 0; i < m_NamedEntities.GetLength(0); i++)
            {
                InputString.Replace(m_NamedEntities[i, 1], m_NamedEntities[i, 0]);
            }
        }
        #endregion

        #region JavaScript strings
        /// <summary>
        /// Escapes a text to stand inside a quoted JavaScript string, itself inside an HTML attribute or script block:
        /// \ ' " &amp; &lt; &gt; as \xNN, line breaks and tabs as \r \n \t.
        /// </summary>
        public static string EncodeSpecialCharactersForJS(string InputString)
        {
            if (string.IsNullOrEmpty(InputString))
            {
                return InputString;
            }
            StringBuilder sbOutput = new StringBuilder(InputString.Length + 16);
            foreach (char chInput in InputString)
            {
                switch (chInput)
                {
                    case '\\': case '\'': case '"': case '&': case '<': case '>':
                        sbOutput.Append("\\x").Append(((int)chInput).ToString("X2"));
                        break;
                    case '\r': sbOutput.Append("\\r"); break;
                    case '\n': sbOutput.Append("\\n"); break;
                    case '\t': sbOutput.Append("\\t"); break;
                    default: sbOutput.Append(chInput); break;
                }
            }
            return sbOutput.ToString();
        }

        /// <summary>Reverses the escapes of a JavaScript string (\xNN, \uNNNN, \r \n \t, \ before any other character).</summary>
        public static string DecodeSpecialCharactersForJS(string InputString)
        {
            if (string.IsNullOrEmpty(InputString) || InputString.IndexOf('\\') < 0)
            {
                return InputString;
            }
            StringBuilder sbOutput = new StringBuilder(InputString.Length);
            for (int i = 0; i < InputString.Length; i++)
            {
                char chInput = InputString[i];
                if (chInput != '\\' || i == InputString.Length - 1)
                {
                    sbOutput.Append(chInput);
                    continue;
                }
                chInput = InputString[++i];
                int iHexLength = (chInput == 'x') ? 2 : (chInput == 'u') ? 4 : 0;
                int iCode;
                if (iHexLength > 0 && i + iHexLength < InputString.Length
                    && int.TryParse(InputString.Substring(i + 1, iHexLength), System.Globalization.NumberStyles.HexNumber, null, out iCode))
                {
                    sbOutput.Append((char)iCode);
                    i += iHexLength;
                }
                else
                {
                    sbOutput.Append(chInput == 'r' ? '\r' : chInput == 'n' ? '\n' : chInput == 't' ? '\t' : chInput);
                }
            }
            return sbOutput.ToString();
        }
        #endregion

        #region Trim and replace
        #region Specific format
        /// <summary>
        /// A value made safe to carry in a list item's value and back (the special characters
        /// as hexadecimal references); DecodeSpecialCharactersToSpecificFormat gives it back.
        /// </summary>
        public static string EncodeSpecialCharactersToSpecificFormat(string InputString)
        {
            EncodeSpecialCharacters(ref InputString);
            return InputString;
        }

        /// <summary>The value an EncodeSpecialCharactersToSpecificFormat result was made from.</summary>
        public static string DecodeSpecialCharactersToSpecificFormat(string InputString)
        {
            return DecodeSpecialCharacters(InputString);
        }
        #endregion

        /// <summary>Trims the text and escapes its XML special characters, so that it can stand in XML text or an attribute.</summary>
        public static string TrimAndReplaceSpecialChars(string InputString)
        {
            if (InputString == null)
            {
                return null;
            }
            string str_Output = InputString.Trim();
            EncodeSpecialCharacters(ref str_Output);
            return str_Output;
        }
        #endregion
    }
}

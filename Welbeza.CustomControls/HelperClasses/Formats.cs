/*
 * Loads display settings from a formats XML file into public Column* fields and falls back to
 * defaults for any missing element. Dates are parsed from a fixed list of invariant input patterns
 * and rewritten in the configured pattern. Numbers are parsed as invariant decimals and written
 * with the configured digits and separators. Values that do not parse are returned unchanged, and
 * callers change fields on a Copy so per-column overrides leave the shared instance as it is.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Welbeza.CustomControls.HelperClasses
{
    /// <summary>
    /// The tenant's display formats (formats file, root FORMAT: DATEFORMAT, DATETIMEFORMAT,
    /// NUMBERDECIMALDIGITS, CURRENCYDECIMALDIGITS, DECIMALSEPARATOR, GROUPSEPARATOR). The Column*
    /// values start from the file and may be overridden per column before formatting.
    /// </summary>
    public class Formats
    {
        #region Declarations
        /// <summary>
        /// FormatDate tries these in order with the invariant culture; a value matching none of
        /// them is returned as it came.
        /// </summary>
        private static readonly string[] m_DateInputFormats = {
            "MM dd yyyy HH:mm:ss", "MM dd yyyy H:m:s", "MM dd yyyy",
            "dd MMMM yyyy HH:mm:ss", "dd MMMM yyyy H:m:s", "dd MMMM yyyy", "d MMMM yyyy",
            "dd MMM yyyy", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss" };

        public string ColumnDateFieldFormat;
        public string ColumnDateTimeFieldFormat;
        public string ColumnNumberDecimalDigits;
        public string ColumnNumberDecimalSeparator;
        public string ColumnNumberGroupSeparator;
        public string ColumnCurrencyDecimalDigits;
        public string ColumnCurrencyDecimalSeparator;
        public string ColumnCurrencyGroupSeparator;
        public string ColumnFloatDecimalDigits;
        public string ColumnFloatDecimalSeparator;
        public string ColumnFloatGroupSeparator;
        #endregion

        #region Constructor
        public Formats(string FormatXMLPath)
        {
            XmlDocument XmlDoc_Format = new XmlDocument();
            XmlDoc_Format.Load(FormatXMLPath);
            // Each setting is read from Formats/LanguageList/Language/SpecifiedFormat/<Name>, and
            // a missing element takes the default given here.
            ColumnDateFieldFormat = Value(XmlDoc_Format, "DateField", "dd MMMM yyyy");
            // The date-time default builds on the date format just read: dd MMMM yyyy gives dd
            // MMMM yyyy HH:mm:ss.
            ColumnDateTimeFieldFormat = Value(XmlDoc_Format, "DATETIMEFORMAT", ColumnDateFieldFormat + " HH:mm:ss");
            ColumnNumberDecimalDigits = Value(XmlDoc_Format, "NUMBERDECIMALDIGITS", "2");
            ColumnNumberDecimalSeparator = Value(XmlDoc_Format, "DECIMALSEPARATOR", ".");
            ColumnNumberGroupSeparator = Value(XmlDoc_Format, "GROUPSEPARATOR", ",");
            // Currency digits fall back to the number digits, and the currency and float
            // separators copy the number separators. Float digits have their own default of 2.
            ColumnCurrencyDecimalDigits = Value(XmlDoc_Format, "CURRENCYDECIMALDIGITS", ColumnNumberDecimalDigits);
            ColumnCurrencyDecimalSeparator = ColumnNumberDecimalSeparator;
            ColumnCurrencyGroupSeparator = ColumnNumberGroupSeparator;
            ColumnFloatDecimalDigits = Value(XmlDoc_Format, "FLOATDECIMALDIGITS", "2");
            ColumnFloatDecimalSeparator = ColumnNumberDecimalSeparator;
            ColumnFloatGroupSeparator = ColumnNumberGroupSeparator;
        }

        private Formats()
        {
        }

        /// <summary>A copy whose Column* values can be overridden without touching this one.</summary>
        public Formats Copy()
        {
            // A shallow copy is enough because every field is a string, so assigning a field on
            // the copy leaves this instance unchanged.
            return (Formats)MemberwiseClone();
        }

        private static string Value(XmlDocument XmlDoc_Format, string Name, string Default)
        {
            XmlNode XmlNode_Value = XmlDoc_Format.SelectSingleNode("Formats/LanguageList/Language/SpecifiedFormat/" + Name);
            return (XmlNode_Value == null) ? Default : XmlNode_Value.InnerText;
        }
        #endregion

        #region Methods
        // "DD MMMM YYYY" style patterns of the formats file become .NET patterns ("dd MMMM yyyy").
        private static string NetPattern(string Pattern)
        {
            // Only DD, YYYY and YY are translated and other letters pass through, so DD/MM/YYYY
            // becomes dd/MM/yyyy. YYYY is replaced before YY, so four-digit years stay four
            // digits.
            return Pattern.Replace("DD", "dd").Replace("YYYY", "yyyy").Replace("YY", "yy");
        }

        private static string FormatDate(string DateValue, CultureInfo Culture, string Pattern)
        {
            DateTime dt_Value;
            // Null, empty or unmatched input is returned untouched instead of failing.
            if (string.IsNullOrEmpty(DateValue) || !DateTime.TryParseExact(DateValue.Trim(), m_DateInputFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt_Value))
            {
                return DateValue;
            }
            // Month and day names follow the given culture, or the invariant one when none is
            // passed.
            return dt_Value.ToString(NetPattern(Pattern), Culture ?? CultureInfo.InvariantCulture);
        }

        /// <summary>A date ("MM dd yyyy" or "dd MMMM yyyy", optionally with time) in ColumnDateFieldFormat.</summary>
        public string FormatDateField(string DateValue, CultureInfo Culture)
        {
            return FormatDate(DateValue, Culture, ColumnDateFieldFormat);
        }

        /// <summary>A date and time in ColumnDateTimeFieldFormat.</summary>
        public string FormatDateTimeField(string DateValue, CultureInfo Culture)
        {
            return FormatDate(DateValue, Culture, ColumnDateTimeFieldFormat);
        }

        private static string FormatNumber(string Value, CultureInfo Culture, string Digits, string DecimalSeparator, string GroupSeparator)
        {
            decimal dec_Value;
            // Input is read as invariant text, so 1234.5 means the number itself; anything that
            // does not parse is returned unchanged.
            if (string.IsNullOrEmpty(Value) || !decimal.TryParse(Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out dec_Value))
            {
                return Value;
            }
            // Cloning leaves the culture's own format object unchanged while the separators are
            // swapped in.
            NumberFormatInfo obj_Format = (NumberFormatInfo)(Culture ?? CultureInfo.InvariantCulture).NumberFormat.Clone();
            // An empty decimal separator keeps the culture's own. A null group separator also
            // keeps the culture's, but an empty one removes grouping.
            if (!string.IsNullOrEmpty(DecimalSeparator)) obj_Format.NumberDecimalSeparator = DecimalSeparator;
            if (GroupSeparator != null) obj_Format.NumberGroupSeparator = GroupSeparator;
            int int_Digits;
            // Digits that are not an integer fall back to 2. For example, 1234.5 with digits 2,
            // decimal separator "," and group separator "." gives 1.234,50.
            if (!int.TryParse(Digits, out int_Digits)) int_Digits = 2;
            return dec_Value.ToString("N" + int_Digits, obj_Format);
        }

        /// <summary>A number (invariant text) with the column's digits and separators.</summary>
        public string FormatNumericField(string Value, CultureInfo Culture)
        {
            return FormatNumber(Value, Culture, ColumnNumberDecimalDigits, ColumnNumberDecimalSeparator, ColumnNumberGroupSeparator);
        }

        /// <summary>A float (invariant text) with the column's float digits and separators.</summary>
        public string FormatFloatField(string Value, CultureInfo Culture)
        {
            return FormatNumber(Value, Culture, ColumnFloatDecimalDigits, ColumnFloatDecimalSeparator, ColumnFloatGroupSeparator);
        }

        /// <summary>An amount (invariant text) with the column's currency digits and separators.</summary>
        public string FormatCurrencyField(string Value, CultureInfo Culture)
        {
            return FormatNumber(Value, Culture, ColumnCurrencyDecimalDigits, ColumnCurrencyDecimalSeparator, ColumnCurrencyGroupSeparator);
        }
        #endregion
    }
}

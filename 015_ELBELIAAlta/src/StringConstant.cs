/*
 * Shared text constants: .NET custom number formats, separators, language codes, language names
 * and small fixed strings.
 */
namespace ELBELIA.Alta
{
    /// <summary>
    /// Constant Object for processing and viewing Strings
    /// </summary>
    public static class StringConstant
    {
        /// <summary>
        /// Despite the name, this gives two fixed decimals: 1.5 becomes 1.50.
        /// </summary>
        public const string NumberFormat000 = "0.00";
        public const string NumberFormat1Decimal = "0.#";
        /// <summary>
        /// With # places, trailing zeros drop: under this format 2 gives 2 and 1.5 gives 1.5.
        /// </summary>
        public const string NumberFormat2Decimal = "0.##";
        public const string NumberFormat3Decimal = "0.###";
        /// <summary>
        /// Up to six decimals, with trailing zeros dropped.
        /// </summary>
        public const string NumberFormatLargeDecimal = "0.######";
        /// <summary>
        /// Two fixed decimals and a third when needed: 1.5 gives 1.50, and 1.2346 gives 1.235.
        /// </summary>
        public const string NumberFormatThousandsPlaceHolder = "0.00#";
        public const string NumberFormatForced3Decimal = "0.000";
        /// <summary>
        /// No forced integer digit: 0.5 gives .5, and 0 gives an empty string.
        /// </summary>
        public const string NumberFormat2DecimalPlaceHolder = "#.##";
        public const string Comma = ",";
        public const string EmptyString = "";
        public const string LineFeed = "\n";
        public const string CarriageReturn = "\r";
        public const string Period = ".";
        public const string LanguageCodeEnglish = "en";
        /// <summary>
        /// German and Chinese carry a region or script part; the other codes are bare language
        /// codes.
        /// </summary>
        public const string LanguageCodeGerman = "de-DE";
        public const string LanguageCodeFrench = "fr";
        public const string LanguageCodeItalian = "it";
        public const string LanguageCodeSpanish = "es";
        public const string LanguageCodePortuguese = "pt";
        public const string LanguageCodeChinese = "zh-chs";
        public const string Colon = ":";
        public const string Space = " ";
        public const string MelbevoTitle = "Melbevo";
        public const string Zero = "0";
        public const string QuestionMark = "?";
        public const string Tab = "\t";
        public const string TabDoubled = "\t\t";
        public const string XLowerCase = "x";
        public const string NumberOne = "1";
        public const string NumberNine = "9";
        public const string NumberTen = "10";
        public const string Asterisk = "*";
        public const string DoubleZero = "00";
        public const string Dash = "-";

        /// <summary>
        /// Lower-case language names, kept apart from the codes above.
        /// </summary>
        public const string LanguageEnglish = "english";
        public const string LanguageFrench = "french";
        public const string LanguageSpanish = "spanish";
        public const string LanguageItalian = "italian";
        public const string LanguagePortuguese = "portuguese";
        public const string LanguageGerman = "german";
        public const string LanguageChinese = "chinese";
    }
}

namespace ELBELIA.Alta
{
    /// <summary>
    /// Constant Object for processing and viewing Strings
    /// </summary>
    public static class CharConstant
    {
        /// <summary>
        /// Single characters used for splitting and building text.
        /// </summary>
        public const char LineFeed = '\n';
        public const char Comma = ',';
        public const char Space = ' ';
        public const char Period = '.';
        public const char Dash = '-';
        /// <summary>
        /// Same character as Dash, named for sign handling.
        /// </summary>
        public const char NegativeSign = '-';

    }
}

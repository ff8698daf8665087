using System;
using System.Globalization;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Trait names as the harvest lists write them: a repetitive trait's entry is "name:date".
    /// </summary>
    public static class TraitNameExtensions
    {
        /// <summary>
        /// Splits "name:date" into the trait name and the entry's date; a name without a date suffix
        /// comes back whole, with no date.
        /// </summary>
        public static (string Name, DateTime? RepetitiveId) DeconstructTraitName(this string traitName)
        {
            int separator = traitName?.LastIndexOf(':') ?? -1;
            if (separator > 0 && DateTime.TryParse(traitName.Substring(separator + 1), CultureInfo.CurrentCulture, DateTimeStyles.None, out var date))
            {
                return (traitName.Substring(0, separator), date.Date);
            }

            return (traitName, null);
        }
    }
}

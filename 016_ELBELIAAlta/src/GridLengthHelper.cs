/*
 * Turns a grid length string into a star-sized GridLength, keeping the parsed number but always
 * using star units.
 */
namespace ELBELIA.Alta
{
    using System.Windows;

    public static class GridLengthHelper
    {
        #region Methods

        public static GridLength GetGridLength(string gridLengthString)
        {
            var gridLengthConverter = new GridLengthConverter();

            if (!string.IsNullOrEmpty(gridLengthString))
            {
                object gridLength;
                if ((gridLength = gridLengthConverter.ConvertFromString(gridLengthString)) != null)
                {
                    var length = (GridLength) gridLength;
                    // A pixel value such as "200" becomes 200*, keeping the number.
                    if (!length.IsStar)
                    {
                        length = new GridLength(length.Value, GridUnitType.Star);
                    }
                    return length;
                }
            }

            // Null or empty input gives 1*.
            return new GridLength(1, GridUnitType.Star);
        }
        #endregion Methods
    }
}

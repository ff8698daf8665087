namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Value types a map column can hold.
    /// </summary>
    public enum DataType
    {
        Int,
        Float,
        DateTime,
        String,

        /// <summary>
        /// No value type: a trait that holds no editable value.
        /// </summary>
        None = -1,

        // The program's names for the same types.
        Integer = Int,
        Rating = Int,
        Double = Float,
        Number = Float,
        Real = Float,
        Numeric = Float,
        Date = DateTime,
        Text = String,
        Character = String,
        ASCII = String,
        INFO = String,
        // The spatial screen's names for the numeric types a heat map shows.
        IntegerContinuous = Int,
        RealContinuous = Float,
        // A trait that holds several values; the trait editor does not edit it.
        MultiValue = String + 1
    }
}

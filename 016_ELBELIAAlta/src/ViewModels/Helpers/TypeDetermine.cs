using System.Text.RegularExpressions;

using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.ViewModels.Helpers;

/// <summary>
/// User this Type to determine the type of a string.
/// </summary>
public class TypeDetermine
{

    /// <summary>
    /// A date string to match. The format is dd/dd/dddd.
    /// </summary>
    private const string DateMatch = @"^(\d{1,2}\/\d{1,2}\/\d{4})$";

    /// <summary>
    /// A date and time string to match. The format is dd/dd/dddd:dd:dd:dd
    /// </summary>
    private const string DateTimeMatch = @"^(\d{1,2}\/\d{1,2}\/\d{4}(:\d{1,2}){3})$";

    /// <summary>
    /// A floating-point number string to match.
    /// </summary>
    private const string FloatMatch = @"^(-)?\d+(\.\d+)$";

    /// <summary>
    /// An integer string to match.
    /// </summary>
    private const string IntMatch = @"^(-)?\d+$";
    
    /// <summary>
    /// The length of the string when specified or determined.
    /// </summary>
    public int Length { get; private set; }

    /// <summary>
    /// The precision of the string when specified or determined.
    /// </summary>
    public int Precision { get; private set; }
    
    /// <summary>
    /// Determines the type of the specified string.
    /// </summary>
    /// <param name="strObj">The string to define the type</param>
    /// <returns>The type defined</returns>

    public DataType DetermineType(string strObj)
    {
        // Length and Precision are reset first so values from an earlier call never leak into this
        // result; only the branch that matches sets them again.
        Length = 0;
        Precision = 0;
        // Order matters: an integer string such as "12" must be tested before the decimal pattern,
        // and numbers before dates, so the narrowest type wins.
        if (IsInteger(strObj)) return DataType.Integer;
        if (IsDouble(strObj)) return DataType.Number;
        if (IsDate(strObj)) return DataType.Date;
        // Anything not matched falls back to text, with Length as the character count. A null
        // input throws here or in the regex checks above.
        Length = strObj.Length;
        return DataType.Character;
    }
    
    /// <summary>
    /// Determines if the specified value is a date.
    /// </summary>
    /// <param name="strNumber">The value to check.</param>
    /// <returns>True if the value is a date; otherwise, false.</returns>
    private bool IsDate(string strNumber)
    {
        // Regular Expression for Date and DateTime

        Regex regularExpression = new(DateMatch + "|" + DateTimeMatch);
        // Both slash-separated date forms are accepted, with or without three trailing
        // colon-separated parts, for example "1/2/2024" or "1/2/2024:10:30:00". Day and month
        // ranges are not checked.
        if (regularExpression.IsMatch(strNumber))
        {
            Precision = 0;
            Length = strNumber.Length;
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Determines of a value is a number (float, double).
    /// </summary>
    /// <param name="strNumber">The value to check.</param>
    /// <returns>True if the value is a number; otherwise, false.</returns>
    private bool IsDouble(string strNumber)
    {

        //Regular expression for float, double etc.

        Regex floatRegex = new(FloatMatch);

        if (floatRegex.IsMatch(strNumber))
        {
            // The decimal pattern requires exactly one dot followed by digits, so this lookup
            // always finds it once the match succeeds.
            int fractionPosition = strNumber.LastIndexOf('.');
            if (fractionPosition != -1)
            {
                // Precision is the number of digits after the dot: "-12.345" gives Precision 3.
                Precision = strNumber[(fractionPosition + 1)..].Length;
                // Length leaves out the dot but keeps any minus sign: "-12.345" gives Length 6.
                Length = strNumber.Length - 1;
                return true;
            }
        }

        return false;

    }

    /// <summary>
    /// Determines if the specified value is an integer.
    /// </summary>
    /// <param name="strNumber">The value to check.</param>
    /// <returns>True if the value is an integer; otherwise, false.</returns>
    private bool IsInteger(string strNumber)
    {
        //Regular Expression for integer etc

        Regex floatRegex = new(IntMatch);
        if (floatRegex.IsMatch(strNumber))
        {
            // Length counts a leading minus sign, so "-42" gives Length 3, and Precision stays 0.
            Length = strNumber.Length;
            return true;
        }

        return false;
    }
}

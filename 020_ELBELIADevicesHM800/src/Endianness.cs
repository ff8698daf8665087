using System; 

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Kept only so existing references still compile; new code should use the enum that the
    /// attribute names.
    /// </summary>
    [Obsolete("This enumeration is obsolete. Use SELVEREN.Common.Endianness instead")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Endianness")]
    public enum Endianness
    {
        /// <summary>
        /// The big endian
        /// </summary>
        Big,

        /// <summary>
        /// The little endian
        /// </summary>
        Little
    }
}

// Stand-in for JS.Common.Endianness: the byte order of multi-byte values (several names per order).
namespace JS.Common
{
    public enum Endianness
    {
        Little = 0,
        LittleEndian = Little,
        LSBFirst = Little,
        Big = 1,
        BigEndian = Big,
        MSBFirst = Big
    }
}

/*
 * Marks a property as mapped to a whole byte, or to one bit of a byte, in a received PDO payload.
 * StatefulRpdoHandler reads these marks by reflection and treats bit 0 as the least significant
 * bit.
 */
using System;

namespace ELBELIA.Devices.VCG.Emulator.H2
{
    [AttributeUsage(AttributeTargets.Property)]
    internal class PdoByteAttribute : Attribute
    {
        public int ByteIndex { get; }

        public PdoByteAttribute(int byteIndex)
        {
            ByteIndex = byteIndex;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    internal class PdoFlagAttribute : Attribute
    {
        public int ByteIndex { get; }
        public int BitIndex { get; }

        public PdoFlagAttribute(int byteIndex, int bitIndex)
        {
            ByteIndex = byteIndex;
            BitIndex = bitIndex;
        }
    }
}

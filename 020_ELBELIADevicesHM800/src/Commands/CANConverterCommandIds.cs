/*
 * Command ids for the CAN converter's FIFO status query (0x7F) and FIFO reset (0x7E).
 */
namespace ELBELIA.Devices.HM800.Commands
{
    public static class CANConverterCommandIds
    {
        #region Data Commands
        public const byte GetFifoStatus = 0x7F;

        public const byte ResetFifo = 0x7E;
        #endregion
    }
}

/*
 * Command id bytes for the console module: switches, manual setup, printing, panel and stop/go
 * lights, and classic grain gage control.
 */
namespace ELBELIA.Devices.HM800.Commands
{
    #region Operational Commands
    #endregion

    #region Informational Commands
    #endregion

    #region Data Commands
    public static class ConsoleCommandIds
    {
        /// <summary>
        /// 0x76 is also ActuatorCommandIds.ControlCmdId, so an id only means something together
        /// with the module it is sent to.
        /// </summary>
        public const byte ClassicGrainGageControl = 0x76;
        
        public const byte GetConsoleSwitches = 0x7A;

        public const byte GetManualSetup = 0x79;

        public const byte Print = 0x77;

        public const byte SetManualSetup = 0x78;

        public const byte SetPanelLights = 0x7B;

        public const byte SetStopGoLight = 0x7C;

        public const byte TrippedRemoteEnter = 0x7E;

        public const byte TrippedSwitch = 0x7D;
    }
    #endregion
}

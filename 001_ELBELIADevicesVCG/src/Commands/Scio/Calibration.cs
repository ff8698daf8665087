namespace ELBELIA.Devices.Commands.Scio
{
    /// <summary>
    /// The SCiO self-test's commands and stages as the gateway takes them: the start command sent
    /// with the calibration commands, the stages written to the self-test stage entry, and the
    /// code the self-test reports on success (failures report 6000 to 6007).
    /// </summary>
    public static class Calibration
    {
        public const int StartSelfTest = 1;
        public const int SelfTestStep2 = 2;
        public const int SelfTestStep3 = 3;
        public const int SelfTestStep5 = 5;
        public const int SelfTestSuccess = 0;
    }
}

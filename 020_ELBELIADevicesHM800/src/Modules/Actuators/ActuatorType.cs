namespace ELBELIA.Devices.HM800.Modules.Actuators
{
    /// <summary>
    /// The actuator types an HM800 actuator module drives, as stored in the low six bits of each
    /// actuator's type byte (Dual is the highest the module stores). The *Type names are the
    /// pick list's names for the same types.
    /// </summary>
    public enum ActuatorType : byte
    {
        None = 0,
        Pneumatic = 1,
        HighCapacityPneumatic = 2,
        GrainGaugePneumatic = 3,
        Electromechanical = 4,
        Hydraulic = 5,
        WiperMotor = 6,
        Dual = 7,
        Pulse = 8,
        UniPolarGate = 9,
        UniPolarPneumaticGate = 10,
        PackageHolder = 11,
        Virtual = 12,

        DisabledType = None,
        PneumaticType = Pneumatic,
        HighCapacityPneumaticType = HighCapacityPneumatic,
        GrainGageType = GrainGaugePneumatic,
        InductiveType = Electromechanical,
        HydraulicType = Hydraulic,
        WiperMotorType = WiperMotor,
        DualAirType = Dual,
    }

    /// <summary>The mode byte of the actuator module's set/get mode command.</summary>
    public enum ActuatorModuleMode : byte
    {
        Actuator = 0,
        Planter0 = 1,
        Planter270 = 2,
    }
}

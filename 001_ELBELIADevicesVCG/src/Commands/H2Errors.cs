/*
 * Lists the error codes carried in error-status PDO frames, each with a display name.
 * ErrorPdoCommand casts raw 16-bit words to this type and calls ToDisplayName on them for warning
 * text. Values are grouped by range: small numbers for startup and configuration faults, 0x100 and
 * up for actuator module and EM2 presence or compatibility, and 0x200 and up for vibration and
 * supply conditions.
 */
using System.ComponentModel.DataAnnotations;

namespace ELBELIA.Devices.VCG.Commands
{
    public enum H2Errors
    {
        /// <summary>
        /// Zero marks an empty code slot in a frame and is filtered out, so it never enters an
        /// active list.
        /// </summary>
        [Display(Name = "None")]
        None = 0,
        [Display(Name = "Initialize Failed")]
        InitializeFailed = 1,
        [Display(Name = "Invalid GrainGage Type")]
        InvalidGrainGageType = 16,
        [Display(Name = "Invalid Collection Mode")]
        InvalidCollectionMode = 17,
        [Display(Name = "Unconfigured GrainGage Type")]
        GrainGageTypeUnconfigured = 18,

        [Display(Name = "Missing Actuator Module 1")]
        MissingActuatorModule1 = 0x100,
        [Display(Name = "Missing Actuator Module 2")]
        MissingActuatorModule2 = 0x101,
        [Display(Name = "Missing Actuator Module 3")]
        MissingActuatorModule3 = 0x102,
        [Display(Name = "Missing Actuator Module 4")]
        MissingActuatorModule4 = 0x103,
        [Display(Name = "Missing Actuator Module 5")]
        MissingActuatorModule5 = 0x104,

        [Display(Name = "Actuator Module 1 Incompatible")]
        ActuatorModule1Incompatible = 0x110,
        [Display(Name = "Actuator Module 2 Incompatible")]
        ActuatorModule2Incompatible = 0x111,
        [Display(Name = "Actuator Module 3 Incompatible")]
        ActuatorModule3Incompatible = 0x112,
        [Display(Name = "Actuator Module 4 Incompatible")]
        ActuatorModule4Incompatible = 0x113,
        [Display(Name = "Actuator Module 5 Incompatible")]
        ActuatorModule5Incompatible = 0x114,
        [Display(Name = "Missing EM2")]
        MissingEM2 = 0x120,

        /// <summary>
        /// ExcessVibration and LowSupplyVoltage raise events but no device warning.
        /// </summary>
        [Display(Name = "ExcessVibration")]
        ExcessVibration = 0x200,
        [Display(Name = "Low Supply Voltage")]
        LowSupplyVoltage = 0x201,
        [Display(Name = "Power Suppy Low Spike")]
        PowerSupplyLowSpike = 0x202,
        [Display(Name = "High Supply Voltage")]
        HighSupplyVoltage = 0x203,
    }
}

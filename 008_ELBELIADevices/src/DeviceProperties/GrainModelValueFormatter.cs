/*
 * Converts GrainModel values to and from display text, using an optional list of available grain
 * types.
 */
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Devices.DeviceProperties
{
    internal class GrainModelValueFormatter : IDevicePropertyValueFormatter
    {
        public GrainModelValueFormatter()
        {
        }

        public GrainModelValueFormatter(IEnumerable<GrainTypeInformation> availableGrainTypeInformation)
        {
            AvailableGrainTypeInformation = availableGrainTypeInformation;
        }

        public IEnumerable<GrainTypeInformation>? AvailableGrainTypeInformation { get; set; }

        /// <summary>
        /// The unit is ignored. A non-GrainModel value, a missing list or a model absent from the
        /// list yields the resource's unknown text.
        /// </summary>
        public string GetValueAsString(object? value, Units unit) => value switch
        {
            GrainModel model => AvailableGrainTypeInformation?.FirstOrDefault(i => i.GrainModel == model)?.Name,
            _ => null
        } ?? Properties.Resource.CAN_NodeState_Unknown;

        public object? GetValueFromString(string? value)
        {
            // Blank text means None. Otherwise lookup goes by Name, then InvariantName, then a
            // case-insensitive enum name, and ends at Unknown.
            return string.IsNullOrWhiteSpace(value)
                ? GrainModel.None
                : AvailableGrainTypeInformation?.FirstOrDefault(i => i.Name == value)?.GrainModel
                  ?? AvailableGrainTypeInformation?.FirstOrDefault(i => i.InvariantName == value)?.GrainModel
                  ?? (GrainModel.TryParse<GrainModel>(value, true, out var modelEnum) ? modelEnum : GrainModel.Unknown);
        }
    }
}

/*
 * Converts between a list of grain type entries and a string delimited by the current culture's
 * list separator. Formatting joins entry names, and parsing maps each token to a GrainModel, with
 * value -1 and the name "Unknown" for tokens that fail to parse.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices.VCG.DeviceProperties
{
    internal class GrainTypeInformationListFormatter : IDevicePropertyValueFormatter
    {
        public string GetValueAsString(object value, Units unit)
        {
            // Any other value, including null, gives an empty string, and the unit is not used.
            if (value is IEnumerable<GrainTypeInformation> info)
            {
                var listSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
                // When the culture uses the invariant comma, a space is added, so two names format
                // as "A, B".
                if (listSeparator == CultureInfo.InvariantCulture.TextInfo.ListSeparator)
                {
                    listSeparator += " ";
                }

                return string.Join(listSeparator, info.Select(i => i.Name));
            }

            return string.Empty;
        }

        public object GetValueFromString(string value)
        {
            // Parsing splits on the bare separator and trims each token, which removes that added
            // space. An empty input yields one "Unknown" entry, and Enum.TryParse also accepts
            // numeric tokens such as "5".
            return value.Split(new[] { CultureInfo.CurrentCulture.TextInfo.ListSeparator }, System.StringSplitOptions.None)
                .Select(s => (success: System.Enum.TryParse<GrainModel>(s.Trim(), out var parsedGrainType), grainModel: parsedGrainType))
                .Select(p => p.success ? new GrainTypeInformation { GrainModel = p.grainModel, InvariantName = p.grainModel.GetInvariantName() } : new GrainTypeInformation { GrainModel = (GrainModel)(-1), InvariantName = "Unknown" })
                .ToList()
                .AsReadOnly();
        }
    }
}

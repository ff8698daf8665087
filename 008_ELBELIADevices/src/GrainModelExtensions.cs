using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace ELBELIA.Devices
{
    public static class GrainModelExtensions
    {
        /// <summary>
        /// The invariant name of the model's field, else the enum name, else the number.
        /// </summary>
        public static string GetInvariantName(this GrainModel grainModel)
        {
            var field = GetField(grainModel);
            return field?.GetCustomAttribute<InvariantNameAttribute>()?.InvariantName ?? field?.Name ?? ((int)grainModel).ToString();
        }

        /// <summary>
        /// The model's description attribute, else its invariant name; null for an undefined value.
        /// </summary>
        public static string GetDisplayDescription(this GrainModel grainModel)
        {
            var field = GetField(grainModel);
            if (field == null)
            {
                return null;
            }

            return field.GetCustomAttribute<DescriptionAttribute>()?.Description ?? grainModel.GetInvariantName();
        }

        private static FieldInfo GetField(GrainModel grainModel)
        {
            // Aliases share a value: the field carrying an invariant name wins, else the first declared.
            var fields = typeof(GrainModel).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => (GrainModel)f.GetValue(null) == grainModel).ToList();
            return fields.FirstOrDefault(f => f.IsDefined(typeof(InvariantNameAttribute))) ?? fields.FirstOrDefault();
        }
    }
}

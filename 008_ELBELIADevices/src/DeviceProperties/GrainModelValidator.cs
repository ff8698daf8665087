/*
 * Validates and coerces device property values of type GrainModel against a lazily supplied list
 * of available grain types. Coerce maps many input shapes to a GrainModel and falls back to
 * Unknown. ValidateValue then rejects Unknown, and rejects None unless None was allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Devices.DeviceProperties
{
    public class GrainModelValidator : DevicePropertyValueValidator
    {
        /// <summary>
        /// Lazy, so the list is built or enumerated only when a coercion first needs it.
        /// </summary>
        private readonly Lazy<IEnumerable<GrainTypeInformation>> _lazyAvailableGrainTypeInformation;
        private readonly bool _allowNone;

        public GrainModelValidator(
            IEnumerable<GrainTypeInformation>? availableGrainTypeInformation,
            bool allowNone = false)
            : this(
                new Lazy<IEnumerable<GrainTypeInformation>>(() => availableGrainTypeInformation ?? Array.Empty<GrainTypeInformation>().WithNone()),
                allowNone)
        {
        }

        public GrainModelValidator(
            Lazy<IEnumerable<GrainTypeInformation>> lazyAvailableGrainTypeInformation,
            bool allowNone = false) : base(typeof(GrainModel))
        {
            _lazyAvailableGrainTypeInformation = lazyAvailableGrainTypeInformation ?? throw new ArgumentNullException(nameof(lazyAvailableGrainTypeInformation));
            _allowNone = allowNone;
        }

        private IEnumerable<GrainTypeInformation> AvailableGrainTypeInformation => _lazyAvailableGrainTypeInformation.Value;


        public override object Coerce(object? value)
        {
            GrainModel? result;
            try
            {
                // Order matters: string and int are also IComparable, so they must be matched
                // first. A string is tried as a display Name, then as InvariantName, then as a
                // case-sensitive enum name. Other comparables such as a long 3 must equal the int
                // value of an available model, or they come out as Unknown.
                result = value switch
                {
                    null => null,
                    GrainModel model => model,
                    int i => (GrainModel)i,
                    string named => AvailableGrainTypeInformation.FirstOrDefault(i => i.Name == named)?.GrainModel
                                   ?? AvailableGrainTypeInformation.FirstOrDefault(i => i.InvariantName == named)?.GrainModel
                                   ?? (GrainModel.TryParse<GrainModel>(named, out var m) ? m : (GrainModel?)null),
                    IComparable comparable => AvailableGrainTypeInformation.FirstOrDefault(i => Convert.ToDecimal(comparable) == (int)i.GrainModel)?.GrainModel,
                    _ => (GrainModel)ConvertType(value)
                };
            }
            catch (Exception)
            {
                // Any conversion failure, including one from the base ConvertType, is folded into
                // Unknown instead of being thrown.
                result = null;
            }

            return result ?? GrainModel.Unknown;
        }


        protected override void ValidateValue(object? value)
        {
            // Handles both enum values and their raw int form. Any other type yields no error
            // here.
            var errorMessage = value switch
            {
                GrainModel model when model == GrainModel.Unknown => "Unknown",
                GrainModel model when model == GrainModel.None && !_allowNone => value.ToString(),
                int number when number == (int)GrainModel.Unknown => "Unknown",
                int number when number == (int)GrainModel.None && !_allowNone => value.ToString(),
                _ => null,
            };

            if (errorMessage != null)
            {
                throw new PropertyValueValidationException($@"Value ""{errorMessage}"" is disallowed for this usage.");
            }
        }


        /// <summary>
        /// Left empty so the base type check is skipped, because Coerce already accepts
        /// non-GrainModel inputs.
        /// </summary>
        protected override void ValidateType(object? value)
        {
        }
    }
}

/*
 * Pairs a GrainModel with an invariant name and derives a display name. Equality and hashing use
 * only GrainModel, so lists of these can be deduplicated by model.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Devices
{
    public class GrainTypeInformation
    {
        /// <summary>
        /// Both caches are filled on first read of IsGrainModelDefined and Name.
        /// </summary>
        private bool? _isGrainModelDefined;
        private string? _displayDescription;

        public GrainTypeInformation()
        {
        }

        public GrainTypeInformation(GrainModel grainModel, string? invariantName)
        {
            GrainModel = grainModel;
            InvariantName = invariantName;
        }

        public GrainModel GrainModel { get; set; }

        public bool IsGrainModelDefined => _isGrainModelDefined ??= Enum.IsDefined(typeof(GrainModel), GrainModel);

        public string? InvariantName { get; set; }

        /// <summary>
        /// Defined enum values show their display description; undefined values fall back to
        /// InvariantName, which may be null.
        /// </summary>
        public string? Name => IsGrainModelDefined
            ? _displayDescription ??= GrainModel.GetDisplayDescription()
            : InvariantName;

        public override string ToString() => Name;


        public override bool Equals(object? obj) => (obj as GrainTypeInformation)?.GrainModel == GrainModel;


        public override int GetHashCode() => GrainModel.GetHashCode();
    }

    public static class GrainTypeInformationEnumerableExtensions
    {
        /// <summary>
        /// The None entry is placed first, and Distinct keeps first occurrences, so an input None
        /// entry is dropped in favour of this one.
        /// </summary>
        public static IEnumerable<GrainTypeInformation> WithNone(
            this IEnumerable<GrainTypeInformation> grainTypeInformation) =>
            grainTypeInformation.StartWith(new GrainTypeInformation(GrainModel.None, GrainModel.None.GetInvariantName())).Distinct();
    }
}

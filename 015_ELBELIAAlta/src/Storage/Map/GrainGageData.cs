/*
 * Immutable holder for three optional grain readings (weight, moisture and test weight): the
 * constructor sets each value once, and null means that reading is absent.
 */
using JetBrains.Annotations;

namespace ELBELIA.Alta.Storage.Map
{
    public class GrainGageData
    {
        public GrainGageData(double? weightData, double? moistureData, double? testWeightData)
        {
            WeightData = weightData;
            MoistureData = moistureData;
            TestWeightData = testWeightData;
        }

        [PublicAPI]
        public double? MoistureData { get; }

        [PublicAPI]
        public double? TestWeightData { get; }

        [PublicAPI]
        public double? WeightData { get; }
    }
}

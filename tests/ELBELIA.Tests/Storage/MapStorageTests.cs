/*
 * Checks that map files keep what was written to them after they are closed and opened again, for
 * both registered storage backends. Each test gets its own temporary folder and a MapFactory that
 * picks a backend from the file's extension. Most tests write through one IMapStorage, dispose it,
 * then open the same file with OpenMap and assert on what comes back. One test builds an
 * older-schema SqlCe file first, to check that opening it still allows the newer trait and cycle
 * data to be stored.
 */
using System.Text.RegularExpressions;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.Map.SQLite;
using ELBELIA.Alta.Storage.Map.SqlCe;
using ELBELIA.Alta.Storage.Properties;
using JS.Common.Data.SqlCe;
using Xunit;

namespace ELBELIA.Tests.Storage
{
    /// <summary>Map files opened by extension through MapFactory, registered as DataManager does.</summary>
    public sealed class MapStorageTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each test instance gets its own
        /// folder name.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "elbelia-maps-" + Guid.NewGuid().ToString("N"));
        private readonly MapFactory _factory = new MapFactory();

        public MapStorageTests()
        {
            Directory.CreateDirectory(_folder);
            // The theories below pass ".sdf" or ".hmf", so these two registrations let the same
            // steps run against both backends.
            _factory.RegisterExtension(".sdf", new SqlCeMapFactory());
            _factory.RegisterExtension(".hmf", new SQLiteMapFactory());
        }

        public void Dispose()
        {
            // Deletes recursively so the map files the test created go with the folder.
            Directory.Delete(_folder, true);
        }

        [Theory]
        [InlineData(".sdf")]
        [InlineData(".hmf")]
        public void MapKeepsPlotsTraitsAndTraitDataAfterReopening(string extension)
        {
            string file = Path.Combine(_folder, "Field" + extension);
            // A 450-character value checks that a long string comes back whole after reopening.
            var note = new string('n', 450);
            // The using block disposes this map before OpenMap, so the asserts below read from the
            // file, not from the same open instance.
            using (IMapStorage map = _factory.CreateMap(new MapInfo("Field", new MapSize(2, 3), new PlotPosition(1, 1)), file))
            {
                map.SaveTrait(new Trait("Height", "Plant height", DataType.Int));
                map.SaveTrait(new Trait("Note", DataType.String));
                map.SaveTrait(new Trait("Weight", DataType.Float));
                // Plot (1,1) is saved as Filler and plot (1,2) with its default status; the
                // callback passed is a no-op.
                map.SavePlots(new[] { new Plot(1, 1) { Status = PlotStatus.Filler }, new Plot(1, 2) }, () => { });
                map.SaveTraitData(42, new TraitDataKey("Height", new PlotKey(1, 1)));
                map.SaveTraitData(note, new TraitDataKey("Note", new PlotKey(1, 2)));
                map.SaveWeightData(12.5, new PlotKey(1, 2));
            }

            using (IMapStorage map = _factory.OpenMap(file))
            {
                Assert.Equal("Field", map.GetMapInfo().Name);
                Assert.Equal(PlotStatus.Filler, map.GetPlot(new PlotKey(1, 1)).Status);
                Assert.NotNull(map.GetPlot(new PlotKey(1, 2)));
                // Plot (2,2) was never saved, so the lookup is expected to return null.
                Assert.Null(map.GetPlot(new PlotKey(2, 2)));
                Assert.Equal("Plant height", map.GetTrait("Height").DisplayName);
                // Sorting the names makes the check independent of the order GetAllTraits returns
                // them in.
                Assert.Equal(new[] { "Height", "Note", "Weight" }, map.GetAllTraits().Select(t => t.Name).OrderBy(n => n));
                Assert.Equal(42, map.GetTraitData(new TraitDataKey("Height", new PlotKey(1, 1))).NumericValue);
                Assert.Equal(note, map.GetTraitData(new TraitDataKey("Note", new PlotKey(1, 2))).StringValue);
                Assert.Equal(12.5, map.GetWeightData(new PlotKey(1, 2)));
                // Plot (1,2) has Note through SaveTraitData and Weight only through
                // SaveWeightData, yet both must count as data for those traits.
                Assert.True(map.HasDataForAllTraits(new PlotKey(1, 2), "Note", "Weight"));
                // Only plot (1,2) got a weight, so plot (1,1) has none even though it holds Height
                // data.
                Assert.False(map.HasWeightData(new PlotKey(1, 1)));
            }
        }

        [Theory]
        [InlineData(".sdf")]
        [InlineData(".hmf")]
        public void TraitValueIsReplacedAndDeleted(string extension)
        {
            string file = Path.Combine(_folder, "Values" + extension);
            var key = new TraitDataKey("Note", new PlotKey(3, 4));
            using (IMapStorage map = _factory.CreateMap(new MapInfo("Values", new MapSize(5, 5), new PlotPosition(1, 1)), file))
            {
                map.SaveTrait(new Trait("Note", DataType.String));
                map.SaveTraitData("first", key);
                // A second save on the same key must replace the first value; the Single assert
                // below shows that no second row is added.
                map.SaveTraitData("second", key);
                Assert.Equal("second", map.GetTraitData(key).StringValue);
                Assert.Single(map.GetTraitDataForPlot(key.PlotKey));

                map.DeleteTraitData(key);
                Assert.Null(map.GetTraitData(key));
                // After the plot's only value is deleted, the plot must report no data at all.
                Assert.False(map.HasAnyData(key.PlotKey));
            }

            using (IMapStorage map = _factory.OpenMap(file))
            {
                // Reopening shows that the deletion was stored in the file, not just in the open
                // instance.
                Assert.Null(map.GetTraitData(key));
            }
        }

        [Fact]
        public void SqlCeMapIsCreatedWithItsMapInfo()
        {
            // Goes straight to SqlCeMapFactory, with no extension lookup; the null-conditional
            // lets a missing map info fail the assert rather than throw.
            using (IMapStorage map = new SqlCeMapFactory().CreateMap(new MapInfo("Direct", new MapSize(4, 6), new PlotPosition(1, 1)), Path.Combine(_folder, "Direct.sdf")))
            {
                Assert.Equal(new MapSize(4, 6), map.GetMapInfo()?.MapSize);
            }
        }

        [Fact]
        public void OlderSqlCeMapIsUpdatedWhenOpened()
        {
            string file = Path.Combine(_folder, "Old.sdf");
            // Builds the database from the older Map1_0 script, split into batches at each "GO",
            // and disposes it at once so the file is closed before OpenMap.
            new SqlCeDatabaseCreator().CreateDatabase<SqlCeMapDatabase>(file, Regex.Split(DatabaseResource.Map1_0, "GO")).Dispose();

            using (IMapStorage map = _factory.OpenMap(file))
            {
                // Hidden and CollectPostPlot are stored on a file created from the older script,
                // so opening it must have brought its schema up to date.
                map.SaveTrait(new Trait("Yield", "Plot yield", DataType.Float) { Hidden = true, CollectPostPlot = true });
                map.SaveTraitData(3.25, new TraitDataKey("Yield", new PlotKey(1, 1)));
                map.SaveCycleData(7.5, new TraitDataKey("Yield", new PlotKey(1, 1)), 2);
            }

            using (IMapStorage map = _factory.OpenMap(file))
            {
                Trait trait = map.GetTrait("Yield");
                Assert.True(trait.Hidden);
                Assert.True(trait.CollectPostPlot);
                Assert.Equal("Plot yield", trait.DisplayName);
                Assert.Equal(3.25, map.GetTraitData(new TraitDataKey("Yield", new PlotKey(1, 1))).DecimalValue);
                // The cycle data is keyed by the cycle number passed to SaveCycleData, so only 2
                // is expected.
                Assert.Equal(new[] { 2 }, map.GetCycleDataForPlot(new PlotKey(1, 1)).Keys);
            }
        }
    }
}

/*
 * Exercises the SQL CE system database through its factory: maps, the current map, sub-maps, and
 * the update of older schemas on open. Each test instance gets its own temporary folder, created
 * in the constructor and deleted with all its files in Dispose, so database files never carry over
 * between tests. The first test closes its handle and reopens the file, so its checks read what
 * was stored rather than what one handle remembers.
 */
using System.Text.RegularExpressions;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Properties;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.Storage.System.SqlCe;
using JS.Common.Data.SqlCe;
using Xunit;

namespace ELBELIA.Tests.Storage
{
    public sealed class SystemStorageTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "elbelia-system-" + Guid.NewGuid().ToString("N"));

        public SystemStorageTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void SystemDatabaseKeepsMapsAndCurrentMap()
        {
            string file = Path.Combine(_folder, "system.sdf");
            var factory = new SqlCeSystemFactory();
            using (var system = factory.CreateSystemData(file))
            {
                // The creation time has whole seconds, and the reopened database must give it back
                // unchanged.
                system.SaveMap(new SystemMapInfo("North", Path.Combine(_folder, "North.hmf")) { CreationDate = new DateTime(2026, 5, 1, 8, 30, 15) });
                system.SaveMap(new SystemMapInfo("South", Path.Combine(_folder, "South.sdf")) { CreationDate = DateTime.Now });
                system.SetCurrentMap("North", string.Empty);
            }

            using (var system = factory.OpenSystemData(file))
            {
                Assert.Equal(new[] { "North", "South" }, system.GetAllMaps().Select(m => m.Name).OrderBy(n => n));
                // A lookup with a lower-case name still finds North.
                Assert.Equal(new DateTime(2026, 5, 1, 8, 30, 15), system.GetMap("north").CreationDate);
                Assert.Equal("North", system.GetActiveMapInfo().MapInfo.Name);

                system.DeleteMap("North");
                // Deleting the active map also clears the active map record.
                Assert.Null(system.GetActiveMapInfo());
                Assert.Equal(new[] { "South" }, system.GetAllMaps().Select(m => m.Name));
            }
        }

        [Fact]
        public void DeletingASubMapOfAnotherMapKeepsTheActiveSubMap()
        {
            string file = Path.Combine(_folder, "submaps.sdf");
            using (var system = new SqlCeSystemFactory().CreateSystemData(file))
            {
                system.SaveMap(new SystemMapInfo("North", Path.Combine(_folder, "North.hmf")) { CreationDate = DateTime.Now });
                system.SaveMap(new SystemMapInfo("South", Path.Combine(_folder, "South.hmf")) { CreationDate = DateTime.Now });
                system.SaveSubMap(new SystemSubMapInfo("Rep1", "North"));
                // Both maps get a sub-map with the same name, so the delete below must match on
                // map and sub-map together.
                system.SaveSubMap(new SystemSubMapInfo("Rep1", "South"));
                system.SetCurrentMap("North", "Rep1");

                system.DeleteSubMap("South", "Rep1");

                Assert.Equal("North", system.GetActiveMapInfo().MapInfo.Name);
                Assert.Equal("Rep1", system.GetActiveMapInfo().SubMapInfo.Name);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OlderSystemDatabaseIsUpdatedWhenOpened(bool displayNameAlreadyAdded)
        {
            string file = Path.Combine(_folder, "old-system.sdf");
            // The true case also appends the System1_4 script, so opening must cope with a
            // database where that step is already in place. The combined text is split into
            // batches at each GO.
            string schema = DatabaseResource.System1_0 + (displayNameAlreadyAdded ? DatabaseResource.System1_4 : string.Empty);
            new SqlCeDatabaseCreator().CreateDatabase<SqlCeSystemDatabase>(file, Regex.Split(schema, "GO")).Dispose();

            using (var system = new SqlCeSystemFactory().OpenSystemData(file))
            {
                // The update is checked by this trait round trip through the database that was
                // just opened.
                system.SaveTrait(new Trait("Moisture", "Grain moisture", DataType.Float) { Hidden = true });
                Trait trait = system.GetTrait("Moisture");
                Assert.Equal("Grain moisture", trait.DisplayName);
                Assert.True(trait.Hidden);
            }
        }
    }
}

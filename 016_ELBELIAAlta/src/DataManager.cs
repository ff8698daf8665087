/*
 * Brings the maps folder and the system database that catalogues maps into agreement. The
 * parameterless entry point builds the real directory and file wrappers and a map factory with a
 * SqlCe map factory registered for .sdf files and a SQLite one for .hmf files. It then creates or
 * opens the system database and hands everything to the overload. The overload makes the system
 * folder exist and be hidden, then runs four passes in a fixed order: register loose map files in
 * the maps root, move each into a folder named after it, register or repair map folders, and drop
 * catalogue entries whose database file is gone.
 */
namespace ELBELIA.Alta
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using ELBELIA.Alta.Map;
    using ELBELIA.Alta.Storage;
    using ELBELIA.Alta.Storage.Map;
    using ELBELIA.Alta.Storage.System;
    using ELBELIA.Alta.Storage.System.SqlCe;
    using ELBELIA.Devices;
    using JS.Common.IO;
    using JS.Common.Logging;
    using System.Diagnostics.CodeAnalysis;
    using ELBELIA.Alta.Storage.Map.SqlCe;
    using ELBELIA.Alta.Storage.Map.SQLite;
    using JS.Common.Data.SqlCe;

    /// <summary>
    /// Holds no state of its own; each pass works only from the directory listings and the system
    /// storage it is given.
    /// </summary>
    public static class DataManager
    {
        #region Methods

        /// <summary>
        /// Uses the real directory and file wrappers, so every check acts on disk; the overload
        /// below takes the same pieces as interfaces.
        /// </summary>
        public static void VerifySystemIntegrity()
        {
            var dir = new DirectoryEx();
            var file = new FileEx();
            var sysFactory = new SqlCeSystemFactory();
            var mapFactory = new MapFactory();

            var mapSqlCeFactory = new SqlCeMapFactory();
            // SqlCe maps are opened without encryption, and the buffer and database size limits
            // set here are passed through as connection parameters.
            mapSqlCeFactory.SetSqlCeConnectionParameters(new SqlCeConnectionParameters
                                                         {
                                                             MaxBufferSize = 2048,
                                                             MaxDatabaseSize = 4000,
                                                             FileMode = SqlCeFileMode.NoEncryption
                                                         });

            // Only files under these two registered extensions are given a backend for the later
            // passes to open.
            mapFactory.RegisterExtension(".sdf", mapSqlCeFactory);

            var mapSqLiteFactory = new SQLiteMapFactory();
            mapFactory.RegisterExtension(".hmf", mapSqLiteFactory);

            // A missing system database file is created and an existing one is opened; the using
            // block disposes the storage once every pass has run.
            using (var sysStorage = !file.Exists(Locations.SystemDataPath)
                    ? sysFactory.CreateSystemData(Locations.SystemDataPath) : sysFactory.OpenSystemData(Locations.SystemDataPath))
            {
                VerifySystemIntegrity(dir, file, sysStorage, mapFactory);
            }
        }

        /// <summary>
        /// The passes depend on this order: files registered by the first pass keep their creation
        /// date and description when the second moves them, and cleanup runs last so it checks the
        /// paths the migration and repair passes just saved.
        /// </summary>
        public static void VerifySystemIntegrity(IDirectory dir, IFile file, ISystemStorage systemStorage, IMapFactory mapFactory)
        {
            // Make sure that the system store folder exists.
            if (!dir.Exists(Locations.SystemFolderPath))
            {
                dir.CreateDirectory(Locations.SystemFolderPath, true);
            }

            // Check to make sure attributes are set properly
            var systemFolder = new DirectoryInfo(Locations.SystemFolderPath);
            // Attributes are read and set through DirectoryInfo on the real disk rather than
            // through dir, and Hidden is only OR-ed in, so any other attribute bits stay as they
            // were.
            if ((systemFolder.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
            {
                systemFolder.Attributes |= FileAttributes.Hidden;
            }

            Version_1_2_GatherUnknownLooseFiles(dir, systemStorage, mapFactory);
            Version_1_3_MigrateLooseFilesToFolders(dir, file, systemStorage, mapFactory);

            Version_1_3_GatherUnknownLooseDirectories(dir, file, systemStorage, mapFactory);

            CleanUpMissingDatabases(dir, file, systemStorage);
        }

        /// <summary>
        /// Version_1_3_s the gather unknown loose directories.
        /// </summary>
        /// <param name="dir">The dir.</param>
        /// <param name="file">The file.</param>
        /// <param name="systemStorage">The system storage.</param>
        /// <param name="mapFactory">The map factory.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters",
            MessageId = "JS.Common.Logging.ErrorLogger.Info(System.String,System.Exception)")]
        [Localizable(false)]
        public static void Version_1_3_GatherUnknownLooseDirectories(IDirectory dir, IFile file, ISystemStorage systemStorage, IMapFactory mapFactory)
        {
            // The extensions are searched in this order, so a folder holding both <name>.sdf and
            // <name>.hmf is registered with the .sdf file.
            AddUnknownDirectoriesToSystemDatabase(dir, file, systemStorage, mapFactory, new[] { ".sdf", ".hmf" });
        }

        /// <summary>
        /// For each folder directly under the maps root, finds its database file and registers it
        /// under the folder's own name.
        /// </summary>
        [Localizable(false)]
        private static void AddUnknownDirectoriesToSystemDatabase(IDirectory dir, IFile file, ISystemStorage systemStorage, IMapFactory mapFactory, string[] extensions)
        {
            var folders = dir.GetDirectories(Locations.MapsDataRoot);
            foreach (var subFolder in folders)
            {
                // The last path segment is the folder's name and becomes the map name; an empty
                // result, as for a path ending in a separator, is skipped.
                var mapName = Path.GetFileName(subFolder);
                if (string.IsNullOrWhiteSpace(mapName)) continue;

                var sysMap = systemStorage.GetMap(mapName);
                // A known name is skipped only when dir also reports its stored path as existing;
                // otherwise the folder is examined again.
                if (sysMap != null && dir.Exists(sysMap.Path)) continue;

                // Try the most common localtion.
                string mapFile = null;
                // First tries the exact file <folder name><extension>; for a folder Maps/North
                // that is North.sdf, then North.hmf.
                foreach (var extension in extensions)
                {
                    mapFile = dir.GetFiles(subFolder, string.Format(CultureInfo.InvariantCulture, "{0}{1}", mapName, extension))
                        .FirstOrDefault();
                    if (mapFile != null)
                        break;
                }

                // Look to see if we can find any other .sdf or .hmf files, and ditch it if none are there as there is nothing to do.
                if(mapFile == null)
                {
                    // With no name match, a folder holding no files at all is kept with a warning
                    // when it has subfolders, and deleted as empty when it has none.
                    var fileList = dir.GetFiles(subFolder);
                    if (fileList == null || !fileList.Any())
                    {
                        if (dir.GetDirectories(subFolder).ToList().Count > 0)
                        {
                            ErrorLogger.WarnFormatted("{0} exists in the maps directory, but no map file is found within it.", subFolder);
                            continue;
                        }
                        ErrorLogger.Info(string.Format(CultureInfo.InvariantCulture, "Found unexpected directory {0} in maps folder but it was " +
                                                                   "empty so it will be deleted.", subFolder));
                        try
                        {
                            // A failed delete is only logged, and the loop moves on to the next
                            // folder.
                            dir.Delete(subFolder);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.Error(ex.Message, ex);
                        }
                        continue;
                    }
                    // OK, we didn't know we were suppoted to have a location.sdf or location.hmf, but we appear to have a .sdf or .hmf file with a different name
                    // we are going to use it.
                    foreach (var extension in extensions)
                    {
                        // Falls back to any file with the extension: exactly one match is renamed
                        // to <folder name><extension> and used, while several matches only warn
                        // and the next extension is tried. Maps/North holding old.hmf becomes
                        // Maps/North/North.hmf; holding a.sdf, b.sdf and c.hmf, the .sdf files
                        // stay and c.hmf is renamed.
                        var mapFiles = dir.GetFiles(subFolder, string.Format(CultureInfo.InvariantCulture, "*{0}", extension)).ToList();
                        if (mapFiles.Count == 0) continue;
                        if (mapFiles.Count > 1)
                        {
                            ErrorLogger.WarnFormatted("More than one {0} file was found inside of the directory {1} and none of them match the map name {2}",
                                extension, subFolder, mapName);
                        }
                        else
                        {
                            ErrorLogger.Info(string.Format(CultureInfo.InvariantCulture, "Found a previously unknown directory {0} that has a database file that will be moved from {1} to {2} to match the mapname {2}",
                                subFolder, Path.GetFileNameWithoutExtension(mapFiles.First()), mapName));

                            var destinationFile = Path.Combine(subFolder, mapName + extension);
                            file.Move(mapFiles.First(), destinationFile);
                            mapFile = destinationFile;
                            break;
                        }
                    }
                }

                // mapFile is still null when nothing suitable was found, and this call then
                // returns at once.
                AddMapToSystemDatabaseIfMissing(mapFile, systemStorage, mapFactory);
            }
        }

        /// <summary>
        /// Cleans up missing databases.
        /// </summary>
        /// <param name="dir">The dir.</param>
        /// <param name="file">The file.</param>
        /// <param name="systemStorage">The system storage.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters",
            MessageId = "JS.Common.Logging.ErrorLogger.Info(System.String,System.Exception)")]
        [Localizable(false)]
        public static void CleanUpMissingDatabases(IDirectory dir, IFile file, ISystemStorage systemStorage)
        {
            // Does nothing when the storage returns no map list.
            var maps = systemStorage.GetAllMaps();
            if (maps == null) return;

            foreach (var map in maps)
            {
                // Only entries whose database file no longer exists are touched, and the entry is
                // deleted by name before its folder is considered.
                if(!file.Exists(map.Path))
                {
                    ErrorLogger.Info(string.Format(CultureInfo.InvariantCulture, "Found a map [{0}] in the system storage that does not appear to have " +
                                                                                 "a database file.  Deleting the map from " +
                                                                                 "the system storage", map.Name));
                    systemStorage.DeleteMap(map.Name);

                    // The folder is kept when the path has no directory part, when it is the maps
                    // root itself, where loose map files sit until the migration pass moves them
                    // (an exact ordinal string match), or when it no longer exists.
                    var folder = Path.GetDirectoryName(map.Path);
                    if(folder == null) continue;
                    if(folder.Equals(Locations.MapsDataRoot)) continue;
                    if(!dir.Exists(folder)) continue;

                    // If there are no files still in the map's directory, we can delete it as it is not used.
                    // If it still has files, just notify the user and do not delete.
                    var mapSubFolderList = dir.GetFiles(folder);
                    // Only files are counted, so a folder holding nothing but subfolders still
                    // goes to Delete; any exception there is logged and the loop continues. When
                    // files remain, the folder is kept and a warning names it.
                    if (mapSubFolderList == null || !mapSubFolderList.Any())
                    {
                        try
                        {
                            dir.Delete(folder);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.Error(ex.Message, ex);
                        }
                        continue;
                    }
                    ErrorLogger.Warn(string.Format(CultureInfo.InvariantCulture, "Removed map {0} from the system storage database because the database filepath did not exist. " +
                        "However, there may still be data left in {1}", map.Name, folder));
                }
            }
        }

        /// <summary>
        /// Version_1_3_s the migrate loose files to folders.
        /// if you are thinking of removing this method, don't.
        /// </summary>
        /// <param name="dir">The dir.</param>
        /// <param name="file">The file.</param>
        /// <param name="systemStorage">The system storage.</param>
        /// <param name="mapFactory">The map factory.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters",
            MessageId = "JS.Common.Logging.ErrorLogger.Warn(System.String,System.Exception)")]
        [Localizable(false)]
        public static void Version_1_3_MigrateLooseFilesToFolders(IDirectory dir, IFile file, ISystemStorage systemStorage, IMapFactory mapFactory)
        {
            // Gathers the .sdf files and then the .hmf files lying directly in the maps root;
            // Union drops any path listed twice.
            var fileList = dir.GetFiles(Locations.MapsDataRoot, string.Format(CultureInfo.InvariantCulture, "*{0}", ".sdf")).Select(map => map)
                .Union(dir.GetFiles(Locations.MapsDataRoot, string.Format(CultureInfo.InvariantCulture, "*{0}", ".hmf")));
            foreach (var mapFile in fileList)
            {
                if(string.IsNullOrEmpty(mapFile)) continue;

                var mapName = Path.GetFileNameWithoutExtension(mapFile);
                if(string.IsNullOrWhiteSpace(mapName)) continue;

                var mapFolder = Path.Combine(Locations.MapsDataRoot, mapName);
                // A folder with the map's name that already holds files stops the move, so nothing
                // there is overwritten: with Farm.sdf and Farm.hmf both in the root, Farm.sdf is
                // moved first and Farm.hmf is logged and left in place.
                if(dir.Exists(mapFolder))
                {
                    // Precautionary stuff here.
                    // It should never pass this point because it would have been added to the system db above which would
                    // have caused it to not be passed later on.
                    var subList = dir.GetFiles(mapFolder);
                    if(subList != null && subList.Any())
                    {
                        ErrorLogger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot move map {0} to the location {1} because it would overwrite existing data.", mapName, mapFolder));
                        continue;
                    }
                }

                // An existing but empty folder also reaches this call.
                dir.CreateDirectory(mapFolder);

                var extension = Path.GetExtension(mapFile);
                var newFile = Path.Combine(mapFolder, mapName + extension);
                // Path.Combine returns mapFile unchanged when it is already rooted, so this gives
                // the right source whether GetFiles returns names or full paths; Maps/Farm.sdf
                // moves to Maps/Farm/Farm.sdf.
                dir.Move(Path.Combine(Locations.MapsDataRoot, mapFile), newFile);

                // The first pass normally registered this name already, and its entry is reused so
                // the creation date and description carry over to the new path.
                var map = systemStorage.GetMap(mapName);

                // An unregistered map still gets an entry, with the new path and whatever creation
                // date and description a new SystemMapInfo holds.
                if (map == null)
                {
                    ErrorLogger.Warn(string.Format(CultureInfo.InvariantCulture, "Could not find map [{0}] in system storage", mapName));
                    map = new SystemMapInfo(mapName, string.Empty);
                }

                var newMap = new SystemMapInfo(map.Name, newFile)
                {
                    CreationDate = map.CreationDate,
                    Description = map.Description
                };

                // The entry now points at the file inside its folder, the path the cleanup pass
                // checks later.
                systemStorage.SaveMap(newMap);
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters",
            MessageId = "JS.Common.Logging.ErrorLogger.Error(System.String,System.Exception)")]
        [Localizable(false)]
        public static void Version_1_2_GatherUnknownLooseFiles(IDirectory dir, ISystemStorage systemStorage, IMapFactory mapFactory)
        {
            // Registers every loose .sdf and .hmf file in the maps root; names already known are
            // skipped inside AddMapToSystemDatabaseIfMissing.
            var fileList = dir.GetFiles(Locations.MapsDataRoot, string.Format(CultureInfo.InvariantCulture, "*{0}", ".sdf"))
                .Union(dir.GetFiles(Locations.MapsDataRoot, string.Format(CultureInfo.InvariantCulture, "*{0}", ".hmf")));
            foreach (var mapPath in fileList)
            {
                AddMapToSystemDatabaseIfMissing(mapPath, systemStorage, mapFactory);
            }
        }

        /// <summary>
        /// Opens a map file and records it and its sub-maps in the system storage unless its name
        /// is already registered; the map name is always the file name without extension, not the
        /// name stored inside the database.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters",
            MessageId = "JS.Common.Logging.ErrorLogger.ErrorFormatted(System.String,System.Object[])")]
        [Localizable(false)]
        private static void AddMapToSystemDatabaseIfMissing(string mapPath, ISystemStorage systemStorage, IMapFactory mapFactory)
        {
            if(string.IsNullOrEmpty(mapPath))
                return;

            // The extension test is exact and case-sensitive, so a file ending in .SDF is ignored.
            var extenstion = Path.GetExtension(mapPath);
            if (string.IsNullOrWhiteSpace(extenstion)
                || (!extenstion.Equals(".sdf") && !extenstion.Equals(".hmf"))) return;

            var mapName = Path.GetFileNameWithoutExtension(mapPath);
            if (string.IsNullOrWhiteSpace(mapName)) return;

            // An existing entry with this name wins, and the file is not opened at all.
            if (systemStorage.GetMap(mapName) != null) return;

            try
            {
                // The using block disposes the map storage on every path, including the early
                // return when there is no sub-map list.
                using (var currentStorage = mapFactory.OpenMap(mapPath))
                {
                    var mapInfo = currentStorage.GetMapInfo();
                    // A stored name that differs is overwritten in the database itself: for
                    // North.hmf whose stored name is N1, the map is renamed North.
                    if(mapInfo.Name != mapName)
                    {
                        ErrorLogger.WarnFormatted(string.Format(CultureInfo.InvariantCulture,
                                                                "Found a map database whose file name {0} does not match the map name {1}.  Updating the map info to" +
                                                                " use the file name.", mapPath, mapInfo.Name));
                        mapInfo.Name = mapName;
                        currentStorage.UpdateMapInfo(mapInfo);
                    }

                    // The map entry is saved before sub-maps are read, so if reading or saving
                    // sub-maps throws, the map stays registered while some or all of its sub-maps
                    // are not.
                    systemStorage.SaveMap(new SystemMapInfo(mapName, mapPath));

                    var subMaps = currentStorage.GetAllSubMapInfo();
                    if (subMaps == null) return;
                    // Each sub-map is recorded by its own name together with the parent map name.
                    foreach (var subMap in subMaps)
                    {
                        systemStorage.SaveSubMap(new SystemSubMapInfo(subMap.Name, mapName));
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure, including a file the factory cannot open, is logged with its path
                // and swallowed, so one bad file does not stop the remaining files or passes.
                ErrorLogger.ErrorFormatted("Failed to add {0} to the system database", mapPath);
                ErrorLogger.Error(ex.Message, ex);
            }
        }

        #endregion Methods
    }
}

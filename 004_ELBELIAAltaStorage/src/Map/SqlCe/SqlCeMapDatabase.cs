using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Devices;
using JS.Common.Data;
using JS.Common.Data.Schema;
using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.Map.SqlCe
{
    /// <summary>
    /// A SQlCe database that implements <see cref="IMapStorage"/>.
    /// </summary>
    public class SqlCeMapDatabase: SqlCeDatabase, IMapStorage
    {
        /// <summary>
        /// The map database file extension.
        /// </summary>
        public const string Extension = ".sdf";

        /// <summary>
        /// The schema creator instance.
        /// </summary>
        private static readonly SqlCeDatabaseCreator _sqlCeDatabaseCreator = new SqlCeDatabaseCreator();

        /// <summary>
        /// The schema for creating a new database.
        /// </summary>
        private static string[] _sqlCeSchema;

        /// <summary>
        /// A cached array of custom traits. Used to speed up fast lookup of exiting plot trait data.
        /// </summary>
        private string[] _customTraits;

        /// <summary>
        /// The collection info table mapper.
        /// </summary>
        private readonly CollectionInfoTableMapper _collectionInfoTableMapper = new CollectionInfoTableMapper();

        /// <summary>
        /// Used to lock access to the custom traits cache.
        /// </summary>
        private readonly object _customTraitsCacheLock = new object();

        /// <summary>
        /// The cycle data table mapper.
        /// </summary>
        private readonly CycleDataTableMapper _cycleDataTableMapper = new CycleDataTableMapper();

        /// <summary>
        /// A list of existing traits. Cached locally for rapid lookup.
        /// </summary>
        private readonly List<string> _existingTraitsList = new List<string>();

        /// <summary>
        /// The identifier data table mapper.
        /// </summary>
        private readonly IdentifierDataTableMapper _identifierDataTableMapper = new IdentifierDataTableMapper();

        /// <summary>
        /// The identifier table mapper.
        /// </summary>
        private readonly IdentifierTableMapper _identifierTableMapper = new IdentifierTableMapper();

        /// <summary>
        /// The license table mapper.
        /// </summary>
        private readonly LicenseTableMapper _licenseTableMapper = new LicenseTableMapper();

        /// <summary>
        /// The map info table mapper.
        /// </summary>
        private readonly MapInfoTableMapper _mapInfoTableMapper = new MapInfoTableMapper();

        /// <summary>
        /// A map of <see cref="PlotKey"/> instances to plot ID's. Used to speed up plot ID fetching.
        /// </summary>
        private readonly Dictionary<PlotKey, Guid?> _plotKeyMap = new Dictionary<PlotKey, Guid?>();

        /// <summary>
        /// Lock for accessing the plot key map.
        /// </summary>
        private readonly object _plotKeyMapLock = new object();

        /// <summary>
        /// The plot table mapper.
        /// </summary>
        private readonly PlotTableMapper _plotTableMapper = new PlotTableMapper();

        /// <summary>
        /// The quick note table mapper.
        /// </summary>
        private readonly QuickNoteTableMapper _quickNoteTableMapper = new QuickNoteTableMapper();

        /// <summary>
        /// The settings table mapper.
        /// </summary>
        private readonly SettingsTableMapper _settingsTableMapper = new SettingsTableMapper();

        /// <summary>
        /// The string data table mapper.
        /// </summary>
        private readonly StringDataTableMapper _stringDataTableMapper = new StringDataTableMapper();

        /// <summary>
        /// The sub map info table mapper.
        /// </summary>
        private readonly SubMapInfoTableMapper _subMapInfoTableMapper = new SubMapInfoTableMapper();

        /// <summary>
        /// The template table mapper.
        /// </summary>
        private readonly TemplateTableMapper _templateTableMapper = new TemplateTableMapper();

        /// <summary>
        /// The trait data table mapper.
        /// </summary>
        private readonly TraitDataTableMapper _traitDataTableMapper = new TraitDataTableMapper();

        /// <summary>
        /// The trait dependencies table mapper.
        /// </summary>
        private readonly TraitDependenciesTableMapper _traitDependenciesTableMapper = new TraitDependenciesTableMapper();

        /// <summary>
        /// Lock for accessing the exist traits list.
        /// </summary>
        private readonly object _traitExistsListLock = new object();

        /// <summary>
        /// The trait table mapper instance.
        /// </summary>
        private readonly TraitTableMapper _traitTableMapper = new TraitTableMapper();

        /// <summary>
        /// The trait template link table mapper instances.
        /// </summary>
        private readonly TraitTemplateLinkTableMapper _traitTemplateLinkTableMapper = new TraitTemplateLinkTableMapper();

        /// <summary>
        /// A map of trait names to their respective types. Used to speed up data base calls to fetch trait data.
        /// </summary>
        private readonly Dictionary<string, DataType> _traitTypeMap = new Dictionary<string, DataType>();

        /// <summary>
        /// Lock for accessing the trait type map.
        /// </summary>
        private readonly object _traitTypeMapLock = new object();

        /// <summary>
        /// Constructs a new instance of the <see cref="SqlCeMapDatabase"/> class.
        /// </summary>
        /// <param name="fileName"> The name of the database file. </param>
        public SqlCeMapDatabase(string fileName)
            : base(fileName)
        {
        }

        /// <summary>
        /// Creates a new map database.
        /// </summary>
        /// <param name="file"> The database file name. </param>
        /// <returns> A new SQlCe map database. </returns>
        public static SqlCeMapDatabase Create(string file)
        {
            // The schema script is split on its GO separators the first time it is needed and kept
            // for later creations.
            if (_sqlCeSchema == null)
            {
                _sqlCeSchema = Regex.Split(Properties.DatabaseResource.MapSchema, "GO");
            }

            return _sqlCeDatabaseCreator.CreateDatabase<SqlCeMapDatabase>(file, _sqlCeSchema);
        }

        /// <summary>
        /// Checks if the specified date time value is within acceptable bounds.
        /// </summary>
        /// <param name="dateTime"> The date time value to check. </param>
        private static void ThrowIfOutOfRange(DateTime dateTime)
        {
            // These bounds are the range accepted by a SQL datetime column, checked before saving
            // so the value is refused here.
            DateTime maxDate = new DateTime(9999, 12, 31);
            DateTime minDate = new DateTime(1753, 1, 1);
            if (dateTime < minDate || dateTime > maxDate)
            {
                throw new StorageException("The specified date time is outside of the allowed value range.");
            }
        }

        /// <summary>
        /// Closes the database.
        /// </summary>
        public override void Close()
        {
            // Closing disposes the instance, which also clears the plot key cache.
            Dispose();
        }

        /// <summary>
        /// Deletes a setting.
        /// </summary>
        /// <param name="name"> The name of the setting to delete. </param>
        /// <exception cref="ArgumentNullException"> When the name is null or empty. </exception>
        public override void DeleteSetting(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            if (!HasTable(SettingsTableMapper.TableName))
            {
                return;
            }

            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command, SettingsTableMapper.TableName,
                                                                                   SettingsTableMapper.PrimaryKey,
                                                                                   new object[] {name}))
                        {
                            if (resultSet.Read())
                            {
                                DeleteRecord(resultSet);
                            }
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Gets a setting.
        /// </summary>
        /// <typeparam name="T"> The type of setting expected. </typeparam>
        /// <param name="name"> The name of the setting to get. </param>
        /// <param name="converter"> A converter that converts the setting from a string to the type specified. </param>
        /// <returns> The setting. </returns>
        /// <exception cref="ArgumentNullException"> When the name is null or empty is specified or when the converted is not specified. </exception>
        public override T GetSetting<T>(string name, Func<string, T> converter)
        {
            if (converter == null)
            {
                throw new ArgumentNullException("converter");
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            // A missing Settings table is treated the same as a missing setting.
            if (!HasTable(SettingsTableMapper.TableName))
            {
                return default(T);
            }

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, SettingsTableMapper.TableName,
                                                                           SettingsTableMapper.PrimaryKey,
                                                                           new object[] {name}))
                {
                    if (resultSet.Read())
                    {
                        string data = string.Empty;
                        Guid? stringDataId = _settingsTableMapper.GetStringDataId(resultSet);
                        if (!stringDataId.HasValue)
                        {
                            return default(T);
                        }

                        // The string is read on a task and awaited, so this call blocks until the
                        // value has been loaded.
                        Task.Factory.StartNew(() => data = GetString(stringDataId)).Wait();
                        // A blank stored value gives default(T), and the converter is never
                        // called.
                        if (!string.IsNullOrWhiteSpace(data))
                        {
                            return converter(data);
                        }
                    }

                    return default(T);
                }
            }
        }

        /// <summary>
        /// Starts a transaction.
        /// </summary>
        public void BeginTransaction()
        {
            ConnectionPool.BeginTransaction();
        }

        /// <summary>
        /// Clears the collection and template associated with the map.
        /// </summary>
        public void ClearCollectionInfo()
        {
            Action action = () =>
                {
                    using (SqlCeCommand command = GetCommand())
                    {
                        using (SqlCeResultSet resultSet = GetResultSetForTable(command,
                                                                                   CollectionInfoTableMapper.TableName))
                        {
                            // The single CollectionInfo row is created on demand before any field
                            // is read or cleared.
                            if (!resultSet.Read())
                            {
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }

                            SettableRecord settableRecord = resultSet.ToSettableRecord();
                            _collectionInfoTableMapper.SetCollectionMode(settableRecord, null);
                            _collectionInfoTableMapper.SetMoistureCurveName(settableRecord, null);
                            _collectionInfoTableMapper.SetNavigationName(settableRecord, null);
                            _collectionInfoTableMapper.SetSubNavigationName(settableRecord, null);
                            _collectionInfoTableMapper.SetTemplateName(settableRecord, null);
                            UpdateResultSet(resultSet);
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Commits a previously started transaction.
        /// </summary>
        public void CommitTransaction()
        {
            ConnectionPool.CommitTransaction();
        }

        /// <summary>
        /// Deletes an identifier.
        /// </summary>
        /// <param name="identifierName"> The name of the identifier to delete. </param>
        /// <exception cref="ArgumentNullException"> When the identifier name is null. </exception>
        public void DeleteIdentifier(string identifierName)
        {
            if (string.IsNullOrEmpty(identifierName))
            {
                throw new ArgumentNullException("identifierName");
            }

            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command, IdentifierTableMapper.TableName,
                                                                                   IdentifierTableMapper.PrimaryKey,
                                                                                   new object[] {identifierName}))
                        {
                            if (resultSet.Read())
                            {
                                DeleteRecord(resultSet);
                            }
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Deletes an identifier data item.
        /// </summary>
        /// <param name="identifierDataKey"> An identifier data key identifying the record to delete. </param>
        /// <exception cref="ArgumentNullException"> When the key is null. </exception>
        /// <exception cref="ArgumentException"> When the plot key on the identifier data is null. </exception>
        public void DeleteIdentifierData(IdentifierDataKey identifierDataKey)
        {
            if (identifierDataKey == null)
            {
                throw new ArgumentNullException("identifierDataKey");
            }

            if (identifierDataKey.PlotKey == null)
            {
                throw new ArgumentException("The plot key cannot be null.");
            }

            // The old string id is captured inside the action and its chain is deleted after the
            // data row, in the same transaction.
            Guid? oldStringId = null;
            Guid? plotId = GetPlotId(identifierDataKey.PlotKey);
            if (!plotId.HasValue)
            {
                return;
            }

            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command,
                                                                                   IdentifierDataTableMapper.TableName,
                                                                                   IdentifierDataTableMapper.PrimaryKey,
                                                                                   new object[]
                                                                                       {
                                                                                           plotId,
                                                                                           identifierDataKey.IdentifierName
                                                                                       }))
                        {
                            if (resultSet.Read())
                            {
                                oldStringId = _identifierDataTableMapper.GetStringDataId(resultSet);
                                DeleteRecord(resultSet);
                            }
                        }
                    }

                    if (oldStringId.HasValue)
                    {
                        DeleteStringData(oldStringId.Value);
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Deletes the database license information.
        /// </summary>
        public void DeleteLicense()
        {
            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetResultSetForTable(command, LicenseTableMapper.TableName))
                        {
                            if (resultSet.Read())
                            {
                                DeleteRecord(resultSet);
                            }
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Deletes a plot from the database.
        /// </summary>
        /// <param name="plotKey"> A plot key identifying the plot to delete. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="plotKey"/> is null. </exception>
        public void DeletePlot(PlotKey plotKey)
        {
            if (plotKey == null)
            {
                throw new ArgumentNullException("plotKey");
            }

            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command, PlotTableMapper.TableName,
                                                                                   PlotTableMapper.PlotPositionIndex,
                                                                                   new object[]
                                                                                       {
                                                                                           plotKey.PlotRange,
                                                                                           plotKey.PlotRow,
                                                                                           plotKey.PlotSubRange,
                                                                                           plotKey.PlotSubRow
                                                                                       }))
                        {
                            if (resultSet.Read())
                            {
                                DeleteRecord(resultSet);
                            }
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Deletes a quick note.
        /// </summary>
        /// <param name="plotKey"> The plot key identifying plot to delete the quick note of. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="plotKey"/> is null. </exception>
        public void DeleteQuickNote(PlotKey plotKey)
        {
            if (plotKey == null)
            {
                throw new ArgumentNullException("plotKey");
            }

            Guid? oldStringId = null;
            Guid? plotId = GetPlotId(plotKey);
            if (!plotId.HasValue)
            {
                return;
            }

            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command,
                                                                                   QuickNoteTableMapper.TableName,
                                                                                   QuickNoteTableMapper.PrimaryKey,
                                                                                   new object[] {plotId}))
                        {
                            if (resultSet.Read())
                            {
                                oldStringId = _quickNoteTableMapper.GetStringDataId(resultSet);
                                DeleteRecord(resultSet);
                            }
                        }
                    }

                    if (oldStringId != null)
                    {
                        DeleteStringData(oldStringId.Value);
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Deletes sub map info from the database.
        /// </summary>
        /// <param name="name"> The name of the sub map info to delete. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="name"/> is null or empty. </exception>
        public void DeleteSubMapInfo(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command, SubMapInfoTableMapper.TableName,
                                                                                   SubMapInfoTableMapper.PrimaryKey,
                                                                                   new object[] {name}))
                        {
                            if (resultSet.Read())
                            {
                                DeleteRecord(resultSet);
                            }
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Deletes a <see cref="Template"/>.
        /// </summary>
        /// <param name="templateName"> The name of the <see cref="Template"/> to delete. </param>
        /// <exception cref="ArgumentNullException"> When the template name is null or empty. </exception>
        public void DeleteTemplate(string templateName)
        {
            if (string.IsNullOrEmpty(templateName))
            {
                throw new ArgumentNullException("templateName");
            }

            Action action = () =>
                {
                    // Links to traits are removed before the template row itself, inside the same
                    // transaction.
                    ClearTemplate(templateName);

                    using (SqlCeCommand command = GetCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command, TemplateTableMapper.TableName,
                                                                                   TemplateTableMapper.PrimaryKey,
                                                                                   new object[] {templateName}))
                        {
                            if (resultSet.Read())
                            {
                                DeleteRecord(resultSet);
                            }
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Deletes a trait.
        /// </summary>
        /// <param name="traitName"> The name of the trait to delete. </param>
        public void DeleteTrait(string traitName)
        {
            if (string.IsNullOrEmpty(traitName))
            {
                throw new ArgumentNullException("traitName");
            }

            Action action = () =>
                {
                    // The trait-exists list is updated under its lock, together with the row
                    // deletion.
                    lock (_traitExistsListLock)
                    {
                        using (SqlCeCommand command = GetTableDirectCommand())
                        {
                            using (SqlCeResultSet resultSet = GetMatchingResultSet(command, TraitTableMapper.TableName,
                                                                                       TraitTableMapper.PrimaryKey,
                                                                                       new object[] {traitName}))
                            {
                                if (resultSet.Read())
                                {
                                    DeleteRecord(resultSet);
                                    if (_existingTraitsList.Contains(traitName))
                                    {
                                        _existingTraitsList.Remove(traitName);
                                    }
                                }
                            }
                        }
                    }

                    // The custom trait cache is cleared after deletion so HasCustomTraitData does
                    // not keep using the removed name.
                    InvalidateCustomTraits();
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Deletes a trait data item.
        /// </summary>
        /// <param name="traitDataKey"> An trait data key identifying the record to delete. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="traitDataKey"/> is null. </exception>
        /// <exception cref="ArgumentException"> When the plot key on the trait key is null. </exception>
        public void DeleteTraitData(TraitDataKey traitDataKey)
        {
            if (traitDataKey == null)
            {
                throw new ArgumentNullException("traitDataKey");
            }

            if (traitDataKey.PlotKey == null)
            {
                throw new ArgumentException("The plot key on the trait data key cannot be null.");
            }

            Guid? oldStringId = null;
            Guid? plotId = GetPlotId(traitDataKey.PlotKey);
            if (!plotId.HasValue)
            {
                return;
            }

            // The key must use the same adjusted repetitive id that was used when saving, or the
            // row is not found.
            DateTime adjustedRepId = GetAdjustedRepId(traitDataKey.RepetitiveId);

            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command,
                                                                                   TraitDataTableMapper.TableName,
                                                                                   TraitDataTableMapper.PrimaryKey,
                                                                                   new object[]
                                                                                       {
                                                                                           plotId,
                                                                                           traitDataKey.TraitName,
                                                                                           adjustedRepId
                                                                                       }))
                        {
                            if (resultSet.Read())
                            {
                                oldStringId = _traitDataTableMapper.GetStringDataId(resultSet);
                                DeleteRecord(resultSet);
                            }
                        }
                    }

                    if (oldStringId.HasValue)
                    {
                        DeleteStringData(oldStringId.Value);
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Finds all plot keys with identifiers matching the specified name and value.
        /// </summary>
        /// <param name="identifierName"> The identifier name to search for. </param>
        /// <param name="filterValue"> The identifier value to use as a filter. </param>
        /// <param name="comparison"> A <see cref="StringFilterComparison"/> value specifying how to compare the filter value to plot values. </param>
        /// <returns> A collection of plots. </returns>
        /// <exception cref="ArgumentNullException"> When the identifier name is null or empty. </exception>
        /// <exception cref="InvalidOperationException"> When using a contains comparison and the <paramref name="filterValue"/> is null. </exception>
        public IList<PlotKey> FindPlotsByStringIdentifier(string identifierName, string filterValue,
                                                          StringFilterComparison comparison)
        {
            if (string.IsNullOrEmpty(identifierName))
            {
                throw new ArgumentNullException("identifierName");
            }

            // An empty filter with Contains would match every string, so that combination is
            // rejected. An empty filter with Equals matches plots that have no value.
            if (string.IsNullOrEmpty(filterValue) && comparison == StringFilterComparison.Contains)
            {
                throw new InvalidOperationException("The value cannot be null when using a contains comparison.");
            }

            ThrowIfInvalidIdentifierType(identifierName, DataType.String);

            List<PlotKey> plotKeys = new List<PlotKey>();
            using (SqlCeCommand command = GetTextCommand())
            {
                //--- need to get the FK to string Data ID, the plot range and row as well
                command.CommandText =
                    "SELECT Plot.Range, Plot.Row, IdentifierData.StringDataId FROM IdentifierData INNER JOIN Plot ON IdentifierData.PlotId = Plot.Id WHERE IdentifierData.IdentifierName = @identifierName;";
                command.Parameters.Add("@identifierName", identifierName);
                bool isFilterEmpty = string.IsNullOrEmpty(filterValue);
                using (SqlCeDataReader dataReader = GetReaderForSqlCommand(command))
                {
                    using (SqlCeCommand indexCommand = command.Connection.CreateCommand())
                    {
                        // A single StringData result set serves every row, so each value is read
                        // without opening a new cursor.
                        using (SqlCeResultSet resultSet = GetUpdatableScrollableResultSet(indexCommand,
                                                                                              StringDataTableMapper.TableName,
                                                                                              StringDataTableMapper.
                                                                                                  PrimaryKey))
                        {
                            while (dataReader.Read())
                            {
                                bool isPlotKeyMatch = false;
                                Guid? stringDataId = DbDataHandler.GetNullableGuid(2, dataReader);
                                // With an empty filter, only plots with no stored string count as
                                // a match. With a filter, only plots with a stored string are
                                // compared.
                                if (isFilterEmpty && !stringDataId.HasValue)
                                {
                                    isPlotKeyMatch = true;
                                }
                                else if ((!isFilterEmpty) && stringDataId.HasValue)
                                {
                                    string plotValue = GetString(stringDataId, resultSet);
                                    switch (comparison)
                                    {
                                        case StringFilterComparison.Equals:
                                            // Both comparisons ignore case using ordinal rules.
                                            isPlotKeyMatch =
                                                (string.Compare(plotValue, filterValue,
                                                                StringComparison.OrdinalIgnoreCase) == 0);
                                            break;
                                        case StringFilterComparison.Contains:
                                            isPlotKeyMatch =
                                                (plotValue.IndexOf(filterValue, StringComparison.OrdinalIgnoreCase) >=
                                                 0);
                                            break;
                                    }
                                }

                                if (isPlotKeyMatch)
                                {
                                    int plotRange = DbDataHandler.GetInt32(0, dataReader);
                                    int plotRow = DbDataHandler.GetInt32(1, dataReader);
                                    // The key is built from range and row only.
                                    plotKeys.Add(new PlotKey(plotRange, plotRow));
                                }
                            }
                        }
                    }
                }
            }

            return plotKeys;
        }

        /// <summary>
        /// Gets all grain gage data for the specified plot key.
        /// </summary>
        /// <param name="plotKey"> A plot key identifying the plot to get the data for. </param>
        /// <returns> An grain gage data instance containing the grain gage data. May contain only partial data. </returns>
        public GrainGageData GetAllGrainGageData(PlotKey plotKey)
        {
            Guid? plotId = GetPlotId(plotKey);
            if (!plotId.HasValue)
            {
                return null;
            }

            // With no repetitive id this reads the non-repetitive rows only.
            DateTime? repId = GetAdjustedRepId(null);
            double? weight = null;
            double? moisture = null;
            double? testWeight = null;

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (
                    SqlCeResultSet resultSet = GetResultSetForIndex(command, TraitDataTableMapper.TableName,
                                                                        TraitDataTableMapper.PrimaryKey)
                    )
                {
                    // The same result set is sought three times. Each value stays null when its
                    // row is missing.
                    if (
                        SeekReaderToMatchingRow(resultSet,
                                                new object[] {plotId, "Weight", repId}) &&
                        resultSet.Read())
                    {
                        weight = _traitDataTableMapper.GetDecimalData(resultSet);
                    }

                    if (
                        SeekReaderToMatchingRow(resultSet,
                                                new object[] {plotId, "Moisture", repId}) &&
                        resultSet.Read())
                    {
                        moisture = _traitDataTableMapper.GetDecimalData(resultSet);
                    }

                    if (
                        SeekReaderToMatchingRow(resultSet,
                                                new object[] {plotId, "TestWeight", repId}) &&
                        resultSet.Read())
                    {
                        testWeight = _traitDataTableMapper.GetDecimalData(resultSet);
                    }
                }
            }

            return new GrainGageData(weight, moisture, testWeight);
        }

        /// <summary>
        /// Gets a list of all identifiers.
        /// </summary>
        /// <returns> A list of all identifiers. </returns>
        public IList<Identifier> GetAllIdentifiers()
        {
            List<Identifier> identifiers = new List<Identifier>();

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (
                    SqlCeResultSet resultSet = GetResultSetForTable(command, IdentifierTableMapper.TableName)
                    )
                {
                    while (resultSet.Read())
                    {
                        identifiers.Add(_identifierTableMapper.ConvertRecord(resultSet));
                    }
                }
            }

            // Identifiers are returned in their SortOrder, not in table order.
            identifiers.Sort((a, b) => a.SortOrder.CompareTo(b.SortOrder));
            return new Collection<Identifier>(identifiers);
        }

        /// <summary>
        /// Gets all sub map info.
        /// </summary>
        /// <returns> A list of all sub map info. </returns>
        public IList<SubMapInfo> GetAllSubMapInfo()
        {
            Collection<SubMapInfo> subMapInfos = new Collection<SubMapInfo>();
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (
                    SqlCeResultSet resultSet = GetResultSetForTable(command, SubMapInfoTableMapper.TableName)
                    )
                {
                    while (resultSet.Read())
                    {
                        subMapInfos.Add(_subMapInfoTableMapper.ConvertRecord(resultSet));
                    }
                }
            }

            return subMapInfos;
        }

        /// <summary>
        /// Gets all over view purposes only <see cref="Template"/>.
        /// </summary>
        /// <returns> A list of all existing templates. </returns>
        public IList<Template> GetAllTemplates()
        {
            Collection<Template> templates = new Collection<Template>();
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (
                    SqlCeResultSet resultSet = GetResultSetForTable(command, TemplateTableMapper.TableName)
                    )
                {
                    while (resultSet.Read())
                    {
                        templates.Add(_templateTableMapper.ConvertRecord(resultSet));
                    }
                }
            }

            // Traits are loaded after the template reader has been closed, one query per template.
            foreach (Template template in templates)
            {
                List<Trait> traits = GetTemplateTraits(template.Name);
                FillTemplateTraits(template, traits);
            }

            return templates;
        }

        /// <summary>
        /// Gets all over view purposes only <see cref="Trait"/>.
        /// </summary>
        /// <returns> A list of all existing traits. </returns>
        public IList<Trait> GetAllTraits()
        {
            Collection<Trait> traits = new Collection<Trait>();
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (
                    SqlCeResultSet resultSet = GetResultSetForTable(command, TraitTableMapper.TableName)
                    )
                {
                    while (resultSet.Read())
                    {
                        traits.Add(_traitTableMapper.ConvertRecord(resultSet));
                    }
                }
            }

            return traits;
        }

        /// <summary>
        /// Gets the collection mode of the current <see cref="IMap"/>.
        /// </summary>
        /// <returns> The collection mode of the map or NULL if not specified. </returns>
        public CollectionMode? GetCurrentCollectionMode()
        {
            using (SqlCeCommand command = GetCommand())
            {
                using (SqlCeResultSet resultSet = GetResultSetForTable(command, CollectionInfoTableMapper.TableName))
                {
                    // The inserted row has default values, so a fresh database reads back no
                    // collection mode.
                    if (!resultSet.Read())
                    {
                        SqlCeUpdatableRecord editableRecord = GetUpdatableRecord(resultSet);
                        InsertUpdatableRecord(resultSet, editableRecord);
                    }

                    return _collectionInfoTableMapper.GetCollectionMode(resultSet);
                }
            }
        }

        /// <summary>
        /// Gets the current moisture curve name for the <see cref="IMap"/>.
        /// </summary>
        /// <returns> A moisture curve name. </returns>
        public string GetCurrentMoistureCurveName()
        {
            using (SqlCeCommand command = GetCommand())
            {
                using (SqlCeResultSet resultSet = GetResultSetForTable(command, CollectionInfoTableMapper.TableName))
                {
                    if (!resultSet.Read())
                    {
                        SqlCeUpdatableRecord editableRecord = GetUpdatableRecord(resultSet);
                        InsertUpdatableRecord(resultSet, editableRecord);
                    }

                    return _collectionInfoTableMapper.GetMoistureCurveName(resultSet);
                }
            }
        }

        /// <summary>
        /// Gets the template assigned to the current <see cref="IMap"/>.
        /// </summary>
        /// <returns> The template used for the <see cref="IMap"/> or null if no template is assigned. </returns>
        public Template GetCurrentTemplate()
        {
            string templateName;
            using (SqlCeCommand command = GetCommand())
            {
                using (SqlCeResultSet resultSet = GetResultSetForTable(command, CollectionInfoTableMapper.TableName))
                {
                    if (!resultSet.Read())
                    {
                        SqlCeUpdatableRecord editableRecord = GetUpdatableRecord(resultSet);
                        InsertUpdatableRecord(resultSet, editableRecord);
                        // This is the only getter here that also calls UpdateResultSet after
                        // inserting the default row.
                        UpdateResultSet(resultSet);
                    }

                    templateName = _collectionInfoTableMapper.GetTemplateName(resultSet);
                }
            }

            if (string.IsNullOrEmpty(templateName))
            {
                return null;
            }

            return GetTemplate(templateName);
        }

        /// <summary>
        /// Gets the number of cycled for the specified <see cref="PlotKey"/>.
        /// </summary>
        /// <param name="plotKey"> A plot key identifying the plot to fetch the cycle count of. </param>
        /// <returns> The number of cycles or NULL if it is not specified or the plot does not exist. </returns>
        public int? GetCycleCount(PlotKey plotKey)
        {
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (
                    SqlCeResultSet resultSet = GetMatchingResultSet(command, PlotTableMapper.TableName,
                                                                        PlotTableMapper.PlotPositionIndex,
                                                                        new object[]
                                                                            {
                                                                                plotKey.PlotRange,
                                                                                plotKey.PlotRow,
                                                                                plotKey.PlotSubRange,
                                                                                plotKey.PlotSubRow
                                                                            }))
                {
                    if (!resultSet.Read())
                    {
                        return null;
                    }

                    return _plotTableMapper.GetCycleCount(resultSet);
                }
            }
        }

        /// <summary>
        /// Gets all <see cref="CycleData"/> matching the <see cref="PlotKey"/>.
        /// </summary>
        /// <param name="plotKey"> A plot key identifying the plot to get the cycle data for. </param>
        /// <returns> A list of cycle data for the specified plot or a empty list if none is found. </returns>
        public Dictionary<int, IList<TraitData>> GetCycleDataForPlot(PlotKey plotKey)
        {
            Dictionary<string, DataType> traitMap = new Dictionary<string, DataType>();
            Dictionary<int, IList<TraitData>> cycleData = new Dictionary<int, IList<TraitData>>();
            Guid? plotId = GetPlotId(plotKey);
            if (!plotId.HasValue)
            {
                return cycleData;
            }

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (
                    SqlCeResultSet resultSet = GetMatchingResultSet(command, CycleDataTableMapper.TableName,
                                                                        CycleDataTableMapper.PlotIdIndex,
                                                                        new object[] {plotId})
                    )
                {
                    while (resultSet.Read())
                    {
                        string traitName = _cycleDataTableMapper.GetTraitName(resultSet);
                        int cycle = _cycleDataTableMapper.GetCycle(resultSet);
                        if (!traitMap.ContainsKey(traitName))
                        {
                            // The lookup runs on a task and is awaited straight away, so the loop
                            // is still serial. Each trait name is resolved once per call and
                            // reused from traitMap after that.
                            Task.Factory.StartNew(() =>
                                {
                                    DataType? type = GetTraitType(traitName);
                                    if (type.HasValue)
                                    {
                                        traitMap.Add(traitName, type.Value);
                                    }
                                }).Wait();
                        }

                        if (!cycleData.ContainsKey(cycle))
                        {
                            cycleData.Add(cycle, new List<TraitData>());
                        }

                        // traitMap[traitName] throws when the trait no longer exists in the Trait
                        // table, because nothing is added to the map in that case.
                        cycleData[cycle].Add(GetCycleData(resultSet, new TraitDataKey(traitName, plotKey),
                                                          traitMap[traitName]));
                    }
                }
            }

            return cycleData;
        }

        /// <summary>
        /// Gets all <see cref="CycleData"/> matching the <see cref="PlotKey"/> and cycle number.
        /// </summary>
        /// <param name="plotKey"> A plot key identifying the plot to get the cycle data for. </param>
        /// <param name="cycle"> The cycle to get the data for. </param>
        /// <returns> A list of cycle data for the specified plot or a empty list if none is found. </returns>
        public IList<TraitData> GetCycleDataForPlot(PlotKey plotKey, int cycle)
        {
            Dictionary<string, DataType> traitMap = new Dictionary<string, DataType>();
            List<TraitData> cycleData = new List<TraitData>();
            Guid? plotId = GetPlotId(plotKey);
            if (!plotId.HasValue)
            {
                return cycleData;
            }

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (
                    SqlCeResultSet resultSet = GetMatchingResultSet(command, CycleDataTableMapper.TableName,
                                                                        CycleDataTableMapper.PlotIdIndex,
                                                                        new object[] {plotId})
                    )
                {
                    while (resultSet.Read())
                    {
                        // Rows are filtered by cycle in memory, because the seek uses only the
                        // plot-id index.
                        if (_cycleDataTableMapper.GetCycle(resultSet) == cycle)
                        {
                            string traitName = _cycleDataTableMapper.GetTraitName(resultSet);
                            if (!traitMap.ContainsKey(traitName))
                            {
                                Task.Factory.StartNew(() =>
                                    {
                                        DataType? type = GetTraitType(traitName);
                                        if (type.HasValue)
                                        {
                                            traitMap.Add(traitName, type.Value);
                                        }
                                    }).Wait();
                            }

                            cycleData.Add(GetCycleData(resultSet, new TraitDataKey(traitName, plotKey),
                                                       traitMap[traitName]));
                        }
                    }
                }
            }

            return cycleData;
        }

        /// <summary>
        /// Gets <see cref="CycleData" /> matching the <see cref="PlotKey" /> and <see cref="TraitData" /> name.
        /// </summary>
        /// <param name="traitDataKey">A trait Data Key identifying the plot and trait to get the cycle data for.</param>
        /// <param name="cycle">The cycle to get the data for.</param>
        /// <returns>Cycle data for the specified trait name and plot or a NULL if none is found.</returns>
        public TraitData GetCycleDataForPlot(TraitDataKey traitDataKey,int cycle)
        {
            Dictionary<string, DataType> traitMap = new Dictionary<string, DataType>();
            Guid? plotId = GetPlotId(traitDataKey.PlotKey);
            if (!plotId.HasValue)
            {
                return null;
            }

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (
                    SqlCeResultSet resultSet = GetMatchingResultSet(command, CycleDataTableMapper.TableName,
                                                                        CycleDataTableMapper.PlotIdIndex,
                                                                        new object[] { plotId })
                    )
                {
                    while (resultSet.Read())
                    {
                        int lCycle = _cycleDataTableMapper.GetCycle(resultSet);
                        string traitName = _cycleDataTableMapper.GetTraitName(resultSet);
                        // The trait name comparison here is case-sensitive. The dictionary
                        // overload below compares ignoring case.
                        if ((lCycle == cycle) && (traitName == traitDataKey.TraitName))
                        {
                            if (!traitMap.ContainsKey(traitName))
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    DataType? type = GetTraitType(traitName);
                                    if (type.HasValue)
                                    {
                                        traitMap.Add(traitName, type.Value);
                                    }
                                }).Wait();
                            }

                            return GetCycleData(resultSet, new TraitDataKey(traitName, traitDataKey.PlotKey),
                                                       traitMap[traitName]);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets all <see cref="CycleData" /> matching the <see cref="PlotKey" /> and <see cref="TraitData" /> name.
        /// </summary>
        /// <param name="traitDataKey">A trait Data Key identifying the plot and trait to get the cycle data for.</param>
        /// <returns>A list of cycle data for the specified plot or a empty list if none is found.</returns>
        public Dictionary<int, TraitData> GetCycleDataForPlot(TraitDataKey traitDataKey)
        {
            Dictionary<string, DataType> traitMap = new Dictionary<string, DataType>();
            Dictionary<int, TraitData> cycleData = new Dictionary<int, TraitData>();
            Guid? plotId = GetPlotId(traitDataKey.PlotKey);
            if (!plotId.HasValue)
            {
                return cycleData;
            }

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (
                    SqlCeResultSet resultSet = GetMatchingResultSet(command, CycleDataTableMapper.TableName,
                                                                        CycleDataTableMapper.PlotIdIndex,
                                                                        new object[] { plotId })
                    )
                {
                    while (resultSet.Read())
                    {
                        string traitName = _cycleDataTableMapper.GetTraitName(resultSet);

                        if (String.Compare(traitDataKey.TraitName, traitName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            int cycle = _cycleDataTableMapper.GetCycle(resultSet);
                            if (!traitMap.ContainsKey(traitName))
                            {
                                Task.Factory.StartNew(() =>
                                    {
                                        DataType? type = GetTraitType(traitName);
                                        if (type.HasValue)
                                        {
                                            traitMap.Add(traitName, type.Value);
                                        }
                                    }).Wait();
                            }

                            // Add throws if the same cycle appears twice for the trait.
                            cycleData.Add(cycle, GetCycleData(resultSet, new TraitDataKey(traitName, traitDataKey.PlotKey),
                                                              traitMap[traitName]));
                        }
                    }
                }
            }

            return cycleData;
        }

        /// <summary>
        /// Gets the flush count for the plot.
        /// </summary>
        /// <param name="plotKey"> The plot key for the plot to get the flush count for. </param>
        /// <returns> The flush count or NULL if not set. </returns>
        public int? GetFlushCount(PlotKey plotKey)
        {
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (
                    SqlCeResultSet resultSet = GetMatchingResultSet(command, PlotTableMapper.TableName,
                                                                        PlotTableMapper.PlotPositionIndex,
                                                                        new object[]
                                                                            {
                                                                                plotKey.PlotRange,
                                                                                plotKey.PlotRow,
                                                                                plotKey.PlotSubRange,
                                                                                plotKey.PlotSubRow
                                                                            }))
                {
                    if (!resultSet.Read())
                    {
                        return null;
                    }

                    return _plotTableMapper.GetFlushCount(resultSet);
                }
            }
        }

        /// <summary>
        /// Gets an <see cref="Identifier"/>.
        /// </summary>
        /// <param name="identifierName"> The name of the identifier to get. </param>
        /// <returns> An <see cref="Identifier"/> matching the specified identifier name or a NULL reference if not found. </returns>
        public Identifier GetIdentifier(string identifierName)
        {
            if (string.IsNullOrEmpty(identifierName))
            {
                throw new ArgumentNullException("identifierName");
            }

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, IdentifierTableMapper.TableName,
                                                                           IdentifierTableMapper.PrimaryKey,
                                                                           new object[] {identifierName}))
                {
                    return resultSet.Read() ? _identifierTableMapper.ConvertRecord(resultSet) : null;
                }
            }
        }

        /// <summary>
        /// Gets data for an identifier item.
        /// </summary>
        /// <param name="identifierDataKey"> An identifier data key identifying the item to fetch. </param>
        /// <returns> The <see cref="IdentifierData"/> for the specified identifier or a NULL reference if the data cannot be found. </returns>
        public IdentifierData GetIdentifierData(IdentifierDataKey identifierDataKey)
        {
            DataType? dataType = GetIdentifierType(identifierDataKey.IdentifierName);
            if (!dataType.HasValue)
            {
                return null;
            }

            Guid? plotId = GetPlotId(identifierDataKey.PlotKey);
            if (!plotId.HasValue)
            {
                return null;
            }

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, IdentifierDataTableMapper.TableName,
                                                                           IdentifierDataTableMapper.PrimaryKey,
                                                                           new object[]
                                                                               {
                                                                                   plotId,
                                                                                   identifierDataKey.IdentifierName
                                                                               }))
                {
                    return resultSet.Read()
                               ? GetIdentifierData(resultSet, identifierDataKey, dataType.Value)
                               : null;
                }
            }
        }

        /// <summary>
        /// Gets data for a plot item.
        /// </summary>
        /// <param name="plotKey"> A plot key identifying the plot to get the data for. </param>
        /// <returns> A collection of identifier items. </returns>
        public IList<IdentifierData> GetIdentifierDataForPlot(PlotKey plotKey)
        {
            Dictionary<string, DataType> identifierMap = new Dictionary<string, DataType>();
            Collection<IdentifierData> identifierData = new Collection<IdentifierData>();
            Guid? plotId = GetPlotId(plotKey);
            if (!plotId.HasValue)
            {
                // This overload returns null for a missing plot, while most other per-plot list
                // methods return an empty list.
                return null;
            }

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, IdentifierDataTableMapper.TableName,
                                                                           IdentifierDataTableMapper.PlotIdIndex,
                                                                           new object[] {plotId}))
                {
                    while (resultSet.Read())
                    {
                        string identifierName = _identifierDataTableMapper.GetIdentifierName(resultSet);
                        if (!identifierMap.ContainsKey(identifierName))
                        {
                            Task.Factory.StartNew(() =>
                                {
                                    DataType? type = GetIdentifierType(identifierName);
                                    if (type.HasValue)
                                    {
                                        identifierMap.Add(identifierName, type.Value);
                                    }
                                }).Wait();
                        }

                        identifierData.Add(GetIdentifierData(resultSet, new IdentifierDataKey(identifierName, plotKey),
                                                             identifierMap[identifierName]));
                    }
                }
            }

            return identifierData;
        }

        /// <summary>
        /// Gets the last sequence number used for the specified navigation order.
        /// </summary>
        /// <param name="navigationOrder"> The <see cref="NavigationOrder"/> to get the last value for. </param>
        /// <returns> The last sequence number. May be zero if not set. </returns>
        /// <exception cref="ArgumentOutOfRangeException"> When the <paramref name="navigationOrder"/> is not recognized. </exception>
        public int GetLastSequenceNumber(NavigationOrder navigationOrder)
        {
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetResultSetForTable(command, CollectionInfoTableMapper.TableName))
                {
                    // A missing row is created, so the counters start from the row's default
                    // values.
                    if (!resultSet.Read())
                    {
                        SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                        InsertUpdatableRecord(resultSet, newRecord);
                    }

                    switch (navigationOrder)
                    {
                        case NavigationOrder.NoteTaking:
                            return _collectionInfoTableMapper.GetNoteTakingSequenceNumber(resultSet);
                        case NavigationOrder.Harvest:
                            return _collectionInfoTableMapper.GetHarvestSequenceNumber(resultSet);
                        default:
                            throw new ArgumentOutOfRangeException("navigationOrder");
                    }
                }
            }
        }

        /// <summary>
        /// Gets the license.
        /// </summary>
        /// <returns> The first license or null if it is not set. </returns>
        public AltaLicense GetLicense()
        {
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetResultSetForTable(command, LicenseTableMapper.TableName))
                {
                    return resultSet.Read() ? _licenseTableMapper.ConvertRecord(resultSet) : null;
                }
            }
        }

        /// <summary>
        /// Gets info about the map.
        /// </summary>
        /// <returns> <see cref="MapInfo"/> about the map. </returns>
        public MapInfo GetMapInfo()
        {
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetResultSetForTable(command, MapInfoTableMapper.TableName))
                {
                    return resultSet.Read() ? _mapInfoTableMapper.ConvertRecord(resultSet) : null;
                }
            }
        }

        /// <summary>
        /// Gets the moisture data for a given <see cref="PlotKey"/>.
        /// </summary>
        /// <param name="plotKey"> A plot key identifying the plot to get the data from. </param>
        /// <param name="repetitiveId"> The repetitive id to get the data for. </param>
        /// <returns> The moisture value or NULL if not set. </returns>
        public double? GetMoistureData(PlotKey plotKey, DateTime? repetitiveId)
        {
            TraitData data = GetTraitData(new TraitDataKey("Moisture", repetitiveId, plotKey));
            return data?.DecimalValue;
        }

        /// <summary>
        /// Gets the moisture data for a given <see cref="PlotKey"/>.
        /// </summary>
        /// <param name="plotKey"> A plot key identifying the plot to get the data from. </param>
        /// <returns> The moisture value or NULL if not set. </returns>
        public double? GetMoistureData(PlotKey plotKey)
        {
            return GetMoistureData(plotKey, null);
        }

        /// <summary>
        /// Gets the observer number assigned to a plot.
        /// </summary>
        /// <param name="plotKey"> The plot key of the plot to get the observer number for. </param>
        /// <returns> The observer number or NULL if not set or the plot does not exist. </returns>
        public int? GetObserverForPlot(PlotKey plotKey)
        {
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (
                    SqlCeResultSet resultSet = GetMatchingResultSet(command, PlotTableMapper.TableName,
                                                                        PlotTableMapper.PlotPositionIndex,
                                                                        new object[]
                                                                            {
                                                                                plotKey.PlotRange,
                                                                                plotKey.PlotRow,
                                                                                plotKey.PlotSubRange,
                                                                                plotKey.PlotSubRow
                                                                            }))
                {
                    if (!resultSet.Read())
                    {
                        return null;
                    }

                    return _plotTableMapper.GetObserver(resultSet);
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="Plot"/> for the specified <see cref="PlotKey"/>.
        /// </summary>
        /// <param name="plotKey"> The plot key identifying the plot. </param>
        /// <returns> The <see cref="Plot"/> or null if no matching plot was found. </returns>
        public Plot GetPlot(PlotKey plotKey)
        {
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, PlotTableMapper.TableName,
                                                                           PlotTableMapper.PlotPositionIndex,
                                                                           new object[]
                                                                               {
                                                                                   plotKey.PlotRange, plotKey.PlotRow,
                                                                                   plotKey.PlotSubRange,
                                                                                   plotKey.PlotSubRow
                                                                               }))
                {
                    return resultSet.Read() ? _plotTableMapper.ConvertRecord(resultSet) : null;
                }
            }
        }

        /// <summary>
        /// Gets a <see cref="Plot"/> by sequence number.
        /// </summary>
        /// <param name="sequenceNumber"> The sequence number of the plot. </param>
        /// <param name="navigationOrder"> The <see cref="NavigationOrder"/> the sequence number is in. </param>
        /// <returns> The matching plot or a NULL reference if not found. </returns>
        public Plot GetPlot(int sequenceNumber, NavigationOrder navigationOrder)
        {
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                // Any order other than Harvest uses the note-taking index.
                string indexName = navigationOrder == NavigationOrder.Harvest
                                       ? PlotTableMapper.HarvestSequenceNumberIndex
                                       : PlotTableMapper.NoteTakingSequenceNumberIndex;
                using (
                    SqlCeResultSet resultSet = GetMatchingResultSet(command, PlotTableMapper.TableName, indexName,
                                                                        new object[] {sequenceNumber})
                    )
                {
                    return resultSet.Read() ? _plotTableMapper.ConvertRecord(resultSet) : null;
                }
            }
        }

        /// <summary>
        /// Gets the plot key of a plot by sequence number.
        /// </summary>
        /// <param name="sequenceNumber"> The sequence number of the plot. </param>
        /// <param name="navigationOrder"> The <see cref="NavigationOrder"/> the sequence number is in. </param>
        /// <returns> The matching plot key or a NULL reference if not found. </returns>
        public PlotKey GetPlotKey(int sequenceNumber, NavigationOrder navigationOrder)
        {
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                string indexName = navigationOrder == NavigationOrder.Harvest
                                       ? PlotTableMapper.HarvestSequenceNumberIndex
                                       : PlotTableMapper.NoteTakingSequenceNumberIndex;
                using (
                    SqlCeResultSet resultSet = GetMatchingResultSet(command, PlotTableMapper.TableName, indexName,
                                                                        new object[] {sequenceNumber})
                    )
                {
                    return resultSet.Read() ? _plotTableMapper.GetPlotKey(resultSet) : null;
                }
            }
        }

        /// <summary>
        /// Gets a collection of plot keys sorted by sequence number.
        /// </summary>
        /// <param name="navigationOrder"> The <see cref="NavigationOrder"/> the sequence number is in. </param>
        /// <returns> A collection plot keys sorted in the navigation. order. </returns>
        public IList<PlotKey> GetPlotsInSequenceOrder(NavigationOrder navigationOrder)
        {
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                string indexName = navigationOrder == NavigationOrder.Harvest
                                       ? PlotTableMapper.HarvestSequenceNumberIndex
                                       : PlotTableMapper.NoteTakingSequenceNumberIndex;
                using (SqlCeResultSet resultSet = GetResultSetForIndex(command, PlotTableMapper.TableName, indexName))
                {
                    Collection<PlotKey> sortedPlots = new Collection<PlotKey>();
                    while (resultSet.Read())
                    {
                        //--- only return plots that have a valid sequence number, we don't want the master map..
                        int? sequenceNumber = null;
                        switch (navigationOrder)
                        {
                            case NavigationOrder.NoteTaking:
                                sequenceNumber = _plotTableMapper.GetNoteTakingSequenceNumber(resultSet);
                                break;
                            case NavigationOrder.Harvest:
                                sequenceNumber = _plotTableMapper.GetHarvestSequenceNumber(resultSet);
                                break;
                        }

                        // Plots whose sequence number is null or not above zero are left out,
                        // which excludes plots not in the navigation.
                        if (sequenceNumber.HasValue && sequenceNumber > 0)
                        {
                            sortedPlots.Add(_plotTableMapper.GetPlotKey(resultSet));
                        }
                    }

                    return sortedPlots;
                }
            }
        }

        /// <summary>
        /// Gets the quick note for the <see cref="Plot"/>.
        /// </summary>
        /// <param name="plotKey"> The plot key identifying the plot. </param>
        /// <returns> A string containing the quick note. May be a NULL reference if there is no note or no plot was found. </returns>
        /// <exception cref="ArgumentNullException"> When the plot key is null. </exception>
        public string GetQuickNote(PlotKey plotKey)
        {
            if (plotKey == null)
            {
                throw new ArgumentNullException("plotKey");
            }

            Guid? plotId = GetPlotId(plotKey);
            if (!plotId.HasValue)
            {
                return null;
            }

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, QuickNoteTableMapper.TableName,
                                                                           QuickNoteTableMapper.PrimaryKey,
                                                                           new object[] {plotId}))
                {
                    if (resultSet.Read())
                    {
                        Guid? stringDataId = _quickNoteTableMapper.GetStringDataId(resultSet);
                        // A quick-note row with no string gives an empty string, and no row at all
                        // also gives an empty string. Null is returned only when the plot is
                        // missing.
                        return GetString(stringDataId);
                    }

                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the list of repetitive id's present for the specified repetitive trait name.
        /// </summary>
        /// <param name="repetitiveTraitName"> The name of the trait to get the repetitive potions of. </param>
        /// <param name="includeToday"> Indicates whether to include today's repetitive id when no data exists. </param>
        /// <returns> A list of repetitive id's for the specified trait. </returns>
        /// <exception cref="ArgumentNullException"> When the <paramref name="repetitiveTraitName"/> is null or empty. </exception>
        public IList<DateTime> GetRepetitiveIds(string repetitiveTraitName, bool includeToday)
        {
            if (string.IsNullOrEmpty(repetitiveTraitName))
            {
                throw new ArgumentNullException("repetitiveTraitName");
            }

            List<DateTime> repIds = new List<DateTime>();
            using (SqlCeCommand command = GetCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, TraitDataTableMapper.TableName,
                                                                           TraitDataTableMapper.TraitNameIndex,
                                                                           new object[] {repetitiveTraitName}))
                {
                    while (resultSet.Read())
                    {
                        DateTime? repId = _traitDataTableMapper.GetRepetitiveId(resultSet);
                        // A repetitive id appears once for each plot that has data on that day, so
                        // duplicates are dropped here.
                        if (repId.HasValue && !repIds.Contains(repId.Value))
                        {
                            repIds.Add(repId.Value);
                        }
                    }
                }
            }

            if (includeToday)
            {
                // Compared by date only, matching the way repetitive ids are stored.
                DateTime today = DateTime.Now.Date;
                if (!repIds.Contains(today))
                {
                    repIds.Add(today);
                }
            }

            // Sorts newest first. Today is added before sorting, so it lands in its proper place.
            repIds.Sort((a, b) => b.CompareTo(a));
            return repIds;
        }

        /// <summary>
        /// Gets the sequence number of a plot.
        /// </summary>
        /// <param name="plotKey"> The plot key of the plot to get the sequence number of. </param>
        /// <param name="navigationOrder"> A <see cref="NavigationOrder"/> indicating which navigation system to get the number for. </param>
        /// <returns> The sequence number or a NULL reference if the plot does not exist or a sequence number is not set. </returns>
        public int? GetSequenceNumber(PlotKey plotKey, NavigationOrder navigationOrder)
        {
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, PlotTableMapper.TableName,
                                                                           PlotTableMapper.PlotPositionIndex,
                                                                           new object[]
                                                                               {
                                                                                   plotKey.PlotRange, plotKey.PlotRow,
                                                                                   plotKey.PlotSubRange,
                                                                                   plotKey.PlotSubRow
                                                                               }))
                {
                    if (resultSet.Read())
                    {
                        switch (navigationOrder)
                        {
                            case NavigationOrder.NoteTaking:
                                return _plotTableMapper.GetNoteTakingSequenceNumber(resultSet);
                            case NavigationOrder.Harvest:
                                return _plotTableMapper.GetHarvestSequenceNumber(resultSet);
                            default:
                                return null;
                        }
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Gets a collection of sequence numbers present for the specified <see cref="SubMapInfo"/>.
        /// </summary>
        /// <param name="submapInfo"> The sub map info to get the sequence numbers for. </param>
        /// <param name="navigationOrder"> The <see cref="NavigationOrder"/> to get the sequence numbers of. </param>
        /// <returns> A list of sequence numbers sorted by the specified navigation order. </returns>
        /// <exception cref="ArgumentNullException"> When the <paramref name="submapInfo"/> is null. </exception>
        public IList<int> GetSequenceNumbersForSubMap(SubMapInfo submapInfo, NavigationOrder navigationOrder)
        {
            if (submapInfo == null)
            {
                throw new ArgumentNullException("submapInfo");
            }

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                string indexName = navigationOrder == NavigationOrder.Harvest
                                       ? PlotTableMapper.HarvestSequenceNumberIndex
                                       : PlotTableMapper.NoteTakingSequenceNumberIndex;
                using (SqlCeResultSet resultSet = GetResultSetForIndex(command, PlotTableMapper.TableName, indexName))
                {
                    Collection<int> sortedSequenceNumbers = new Collection<int>();
                    while (resultSet.Read())
                    {
                        //--- only return plots that have a valid sequence number, we don't want the master map..
                        int? sequenceNumber = null;
                        switch (navigationOrder)
                        {
                            case NavigationOrder.NoteTaking:
                                sequenceNumber = _plotTableMapper.GetNoteTakingSequenceNumber(resultSet);
                                break;
                            case NavigationOrder.Harvest:
                                sequenceNumber = _plotTableMapper.GetHarvestSequenceNumber(resultSet);
                                break;
                        }
                        
                        // Applies the same positive-number filter as GetPlotsInSequenceOrder, then
                        // keeps only plots inside the sub map.
                        if (sequenceNumber.HasValue && sequenceNumber.Value > 0)
                        {
                            PlotKey plotKey = _plotTableMapper.GetPlotKey(resultSet);
                            if (!submapInfo.IsOutSideSubMap(plotKey))
                            {
                                sortedSequenceNumbers.Add(sequenceNumber.Value);
                            }
                        }
                    }

                    return sortedSequenceNumbers;
                }
            }
        }

        /// <summary>
        /// Gets <see cref="SubMapInfo"/>.
        /// </summary>
        /// <param name="subMapName"> The name of the sub map info to get. </param>
        /// <returns> The sub map info matching the specified name or a NULL reference if not found. </returns>
        /// <exception cref="ArgumentNullException"> When the <paramref name="subMapName"/> is null or empty. </exception>
        public SubMapInfo GetSubMapInfo(string subMapName)
        {
            if (string.IsNullOrEmpty(subMapName))
            {
                throw new ArgumentNullException("subMapName");
            }

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, SubMapInfoTableMapper.TableName,
                                                                           SubMapInfoTableMapper.PrimaryKey,
                                                                           new object[] {subMapName}))
                {
                    return resultSet.Read() ? _subMapInfoTableMapper.ConvertRecord(resultSet) : null;
                }
            }
        }

        /// <summary>
        /// Gets the over view purposes only <see cref="Template"/> matching the specified name.
        /// </summary>
        /// <param name="templateName"> The name of the template to get. </param>
        /// <returns> The template or NULL if the template does not exist. </returns>
        /// <exception cref="ArgumentNullException"> When the <paramref name="templateName"/> is null or empty. </exception>
        public Template GetTemplate(string templateName)
        {
            if (string.IsNullOrEmpty(templateName))
            {
                throw new ArgumentNullException("templateName");
            }

            Template template = null;
            using (SqlCeCommand command = GetCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, TemplateTableMapper.TableName,
                                                                           TemplateTableMapper.PrimaryKey,
                                                                           new object[] {templateName}))
                {
                    if (resultSet.Read())
                    {
                        template = _templateTableMapper.ConvertRecord(resultSet);
                    }
                }
            }

            if (template != null)
            {
                List<Trait> traits = GetTemplateTraits(templateName);
                FillTemplateTraits(template, traits);
            }

            return template;
        }

        /// <summary>
        /// Gets the test weight data for a given <see cref="PlotKey"/>.
        /// </summary>
        /// <param name="plotKey"> A plot key identifying the plot to get the data for. </param>
        /// <param name="repetitiveId"> The repetitive id to get the test weight data for. </param>
        /// <returns> The test weight value or NULL if not set. </returns>
        public double? GetTestWeightData(PlotKey plotKey, DateTime? repetitiveId)
        {
            TraitData data = GetTraitData(new TraitDataKey("TestWeight", repetitiveId, plotKey));
            return data?.DecimalValue;
        }

        /// <summary>
        /// Gets the test weight data for a given <see cref="PlotKey"/>.
        /// </summary>
        /// <param name="plotKey"> A plot key identifying the plot to get the data for. </param>
        /// <returns> The test weight value or NULL if not set. </returns>
        public double? GetTestWeightData(PlotKey plotKey)
        {
            return GetTestWeightData(plotKey, null);
        }

        /// <summary>
        /// Gets an <see cref="Trait"/>.
        /// </summary>
        /// <param name="traitName"> The name of the trait to get. </param>
        /// <returns> An <see cref="Trait"/> matching the specified trait name. Or a NULL reference if not found. </returns>
        /// <exception cref="ArgumentNullException"> When the <paramref name="traitName"/> is null or empty. </exception>
        public Trait GetTrait(string traitName)
        {
            if (string.IsNullOrEmpty(traitName))
            {
                throw new ArgumentNullException("traitName");
            }

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, TraitTableMapper.TableName,
                                                                           TraitTableMapper.PrimaryKey,
                                                                           new object[] {traitName}))
                {
                    return resultSet.Read() ? _traitTableMapper.ConvertRecord(resultSet) : null;
                }
            }
        }

        /// <summary>
        /// Gets data for a trait item.
        /// </summary>
        /// <param name="traitDataKey"> A trait data key identifying the item to fetch. </param>
        /// <returns> The <see cref="TraitData"/> for the specified trait name or a NULL reference if the data cannot be found. </returns>
        public TraitData GetTraitData(TraitDataKey traitDataKey)
        {
            DataType? dataType = GetTraitType(traitDataKey.TraitName);
            if (!dataType.HasValue)
            {
                return null;
            }

            Guid? plotId = GetPlotId(traitDataKey.PlotKey);
            if (!plotId.HasValue)
            {
                return null;
            }

            // The lookup uses the adjusted id, while the returned TraitData keeps the caller's
            // original repetitive id.
            DateTime adjustedRepId = GetAdjustedRepId(traitDataKey.RepetitiveId);

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, TraitDataTableMapper.TableName,
                                                                           TraitDataTableMapper.PrimaryKey,
                                                                           new object[]
                                                                               {
                                                                                   plotId, traitDataKey.TraitName,
                                                                                   adjustedRepId
                                                                               }))
                {
#pragma warning disable 618
                    // Warning 618 is suppressed for the call on this line only.
                    return resultSet.Read() ? GetTraitData(resultSet, traitDataKey, dataType.Value) : null;
#pragma warning restore 618
                }
            }
        }

        /// <summary>
        /// Gets trait data that was archived.
        /// </summary>
        /// <param name="traitDataKey"> A trait data key identifying the item to fetch. </param>
        /// <param name="cycleNumber"> The cycle number to get the trait data for. </param>
        /// <returns> The <see cref="TraitData"/> for the specified trait name or a NULL reference if the data cannot be found. </returns>
        public TraitData GetTraitData(TraitDataKey traitDataKey, int cycleNumber)
        {
            //--- current cycle, just get the trait data...
            if (cycleNumber == 0)
            {
                TraitData traitData = GetTraitData(traitDataKey);
                if (traitData != null)
                {
                    return traitData;
                }
            }

            return GetCycleDataForPlot(traitDataKey, cycleNumber);
        }

        /// <summary>
        /// Gets the trait data for a plot item.
        /// </summary>
        /// <param name="plotKey"> A plot key identifying the plot to get the data for. </param>
        /// <returns> A collection of trait items. </returns>
        public IList<TraitData> GetTraitDataForPlot(PlotKey plotKey)
        {
            Dictionary<string, DataType> traitMap = new Dictionary<string, DataType>();
            Collection<TraitData> traitData = new Collection<TraitData>();
            Guid? plotId = GetPlotId(plotKey);
            if (!plotId.HasValue)
            {
                return traitData;
            }

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, TraitDataTableMapper.TableName,
                                                                           TraitDataTableMapper.PlotIdIndex,
                                                                           new object[] {plotId}))
                {
                    while (resultSet.Read())
                    {
                        string traitName = _traitDataTableMapper.GetTraitName(resultSet);
                        DateTime? repId = _traitDataTableMapper.GetRepetitiveId(resultSet);
                        if (!traitMap.ContainsKey(traitName))
                        {
                            Task.Factory.StartNew(() =>
                                {
                                    DataType? type = GetTraitType(traitName);
                                    if (type.HasValue)
                                    {
                                        traitMap.Add(traitName, type.Value);
                                    }
                                }).Wait();
                        }

                        traitData.Add(GetTraitData(resultSet, new TraitDataKey(traitName, repId, plotKey),
                                                   traitMap[traitName]));
                    }
                }
            }

            return traitData;
        }

        /// <summary>
        /// Gets a list of trait data that needs to be exported.
        /// </summary>
        /// <returns> A list of unexported trait data. </returns>
        public IList<TraitData> GetUnExportedTraitData()
        {
            Dictionary<string, DataType> traitMap = new Dictionary<string, DataType>();
            Dictionary<Guid, PlotKey> plotIdMap = new Dictionary<Guid, PlotKey>();
            Collection<TraitData> traitData = new Collection<TraitData>();

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, TraitDataTableMapper.TableName,
                                                                           TraitDataTableMapper.ExportedIndex,
                                                                           new object[] {false}))
                {
                    while (resultSet.Read())
                    {
                        string traitName = _traitDataTableMapper.GetTraitName(resultSet);
                        DateTime? repId = _traitDataTableMapper.GetRepetitiveId(resultSet);
                        Guid plotId = _traitDataTableMapper.GetPlotId(resultSet);

                        if (!plotIdMap.ContainsKey(plotId))
                        {
                            // Each distinct plot id is resolved to its key once. GetPlotKey throws
                            // when the plot row is missing.
                            Task.Factory.StartNew(() => plotIdMap.Add(plotId, GetPlotKey(plotId))).Wait();
                        }

                        if (!traitMap.ContainsKey(traitName))
                        {
                            Task.Factory.StartNew(() =>
                                {
                                    DataType? type = GetTraitType(traitName);
                                    if (type.HasValue)
                                    {
                                        traitMap.Add(traitName, type.Value);
                                    }
                                }).Wait();
                        }

                        traitData.Add(GetTraitData(resultSet, new TraitDataKey(traitName, repId, plotIdMap[plotId]),
                                                   traitMap[traitName]));
                    }
                }
            }

            return traitData;
        }

        /// <summary>
        /// Gets a list of trait data for the specified plot that need to be exported.
        /// </summary>
        /// <param name="plotKey"> A plot key identifying the plot to get the unexported trait data for. </param>
        /// <returns> A list of unexported trait data. </returns>
        public IList<TraitData> GetUnExportedTraitDataForPlot(PlotKey plotKey)
        {
            Dictionary<string, DataType> traitMap = new Dictionary<string, DataType>();
            Collection<TraitData> traitData = new Collection<TraitData>();
            Guid? plotId = GetPlotId(plotKey);
            if (!plotId.HasValue)
            {
                return traitData;
            }

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, TraitDataTableMapper.TableName,
                                                                           TraitDataTableMapper.ExportedPlotIndex,
                                                                           new object[] {plotId, false}))
                {
                    while (resultSet.Read())
                    {
                        string traitName = _traitDataTableMapper.GetTraitName(resultSet);
                        DateTime? repId = _traitDataTableMapper.GetRepetitiveId(resultSet);
                        if (!traitMap.ContainsKey(traitName))
                        {
                            Task.Factory.StartNew(() =>
                                {
                                    DataType? type = GetTraitType(traitName);
                                    if (type.HasValue)
                                    {
                                        traitMap.Add(traitName, type.Value);
                                    }
                                }).Wait();
                        }

                        traitData.Add(GetTraitData(resultSet, new TraitDataKey(traitName, repId, plotKey),
                                                   traitMap[traitName]));
                    }
                }
            }

            return traitData;
        }

        /// <summary>
        /// Gets the weight data for a given <see cref="PlotKey"/>.
        /// </summary>
        /// <param name="plotKey"> A plot key identifying the plot to get the data from. </param>
        /// <param name="repetitiveId"> The repetitive id to get the data from. </param>
        /// <returns> The weight value or NULL if not set. </returns>
        public double? GetWeightData(PlotKey plotKey, DateTime? repetitiveId)
        {
            TraitData data = GetTraitData(new TraitDataKey("Weight", repetitiveId, plotKey));
            return data?.DecimalValue;
        }

        /// <summary>
        /// Gets the weight data for a given <see cref="PlotKey"/>.
        /// </summary>
        /// <param name="plotKey"> A plot key identifying the plot to get the data from. </param>
        /// <returns> The weight value or NULL if not set. </returns>
        public double? GetWeightData(PlotKey plotKey)
        {
            return GetWeightData(plotKey, null);
        }

        /// <summary>
        /// Checks if the database has all grain gage data for the given plot key.
        /// </summary>
        /// <param name="plotKey"> A plot key identifying the plot to check. </param>
        /// <param name="repetitiveId"> The repetitive id to check the data for. </param>
        /// <returns> Whether all grain gage data is present. </returns>
        public bool HasAllGrainGageData(PlotKey plotKey, DateTime? repetitiveId)
        {
            return HasDataForAllTraits(plotKey, repetitiveId, "Weight", "Moisture", "TestWeight");
        }

        /// <summary>
        /// Checks if the database has all grain gage data for the given plot key.
        /// </summary>
        /// <param name="plotKey"> A plot key identifying the plot to check. </param>
        /// <returns> Whether all grain gage data is present. </returns>
        public bool HasAllGrainGageData(PlotKey plotKey)
        {
            return HasAllGrainGageData(plotKey, null);
        }

        /// <summary>
        /// Checks if the plot has any kind of data associated with it.
        /// </summary>
        /// <param name="plotKey"> The plot key of the plot. </param>
        /// <returns> Whether any trait data exists for the plot. </returns>
        public bool HasAnyData(PlotKey plotKey)
        {
            Guid? plotId = GetPlotId(plotKey);
            if (!plotId.HasValue)
            {
                return false;
            }

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, TraitDataTableMapper.TableName,
                                                                           TraitDataTableMapper.PlotIdIndex,
                                                                           new object[] {plotId}))
                {
                    return resultSet.Read();
                }
            }
        }

        /// <summary>
        /// Checks if the database has any grain gage data for the given plot key.
        /// </summary>
        /// <param name="plotKey"> A plot key identifying the plot to check. </param>
        /// <returns> Whether any grain gage data is present. </returns>
        public bool HasAnyGrainGageData(PlotKey plotKey)
        {
            return HasAnyGrainGageData(plotKey, null);
        }

        /// <summary>
        /// Checks if the database has any grain gage data for the given plot key.
        /// </summary>
        /// <param name="plotKey"> A plot key identifying the plot to check. </param>
        /// <param name="repetitiveId"> The repetitive id to check for the data. </param>
        /// <returns> Whether any grain gage data is present. </returns>
        public bool HasAnyGrainGageData(PlotKey plotKey, DateTime? repetitiveId)
        {
            return HasDataForAnyTrait(plotKey, repetitiveId, "Weight", "Moisture", "TestWeight");
        }

        /// <summary>
        /// Checks if the plot has any custom traits associated with it.
        /// </summary>
        /// <param name="plotKey"> The plot key of the plot. </param>
        /// <param name="repetitiveId"> The repetitive id to check for the data on. </param>
        /// <returns> Whether custom trait data exists for the plot. </returns>
        public bool HasCustomTraitData(PlotKey plotKey, DateTime? repetitiveId)
        {
            return HasDataForAnyTrait(plotKey, repetitiveId, GetCachedCustomTraits());
        }

        /// <summary>
        /// Checks if the plot has any custom traits associated with it.
        /// </summary>
        /// <param name="plotKey"> The plot key of the plot. </param>
        /// <returns> Whether custom trait data exists for the plot. </returns>
        public bool HasCustomTraitData(PlotKey plotKey)
        {
            return HasCustomTraitData(plotKey, null);
        }

        /// <summary>
        /// Checks if the database contains data for all the specified traits on the provided plot.
        /// </summary>
        /// <param name="plotKey"> The key to the plot to check. </param>
        /// <param name="traits"> A list of trait names to check the data for. </param>
        /// <returns> Whether all trait names are present for the plot. </returns>
        public bool HasDataForAllTraits(PlotKey plotKey, params string[] traits)
        {
            return HasDataForAllTraits(plotKey, null, traits);
        }

        /// <summary>
        /// Checks if the database contains data for all the specified traits on at least one of the provided plot and repetitive id.
        /// </summary>
        /// <param name="plotKey"> The key to the plot to check. </param>
        /// <param name="repetitiveId"> The repetitive id to check for data on. </param>
        /// <param name="traits"> A list of trait names to check the data for. </param>
        /// <returns> Whether all trait names are present for the given plot and repetitive id. </returns>
        public bool HasDataForAllTraits(PlotKey plotKey, DateTime? repetitiveId, params string[] traits)
        {
            Guid? plotId = GetPlotId(plotKey);
            if (!plotId.HasValue)
            {
                return false;
            }

            // An empty trait list returns false rather than the true that All would give.
            if (traits == null || traits.Length == 0)
            {
                return false;
            }

            DateTime? adjustedRepId = GetAdjustedRepId(repetitiveId);
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetResultSetForIndex(command, TraitDataTableMapper.TableName, TraitDataTableMapper.PrimaryKey))
                {
                    // All traits share one result set. All stops at the first trait without data.
                    return traits.All(trait => SeekReaderToMatchingRow(resultSet, plotId, trait, adjustedRepId));
                }
            }
        }

        /// <summary>
        /// Checks if the database contains data for any of the specified traits on the provided plot.
        /// </summary>
        /// <param name="plotKey"> The key to the plot to check. </param>
        /// <param name="traits"> A list of trait names to check the data for. </param>
        /// <returns> Whether any trait name is present for the plot. </returns>
        public bool HasDataForAnyTrait(PlotKey plotKey, params string[] traits)
        {
            return HasDataForAnyTrait(plotKey, null, traits);
        }

        /// <summary>
        /// Checks if the database contains data for any of the specified traits on the provided plot.
        /// </summary>
        /// <param name="plotKey"> The key to the plot to check. </param>
        /// <param name="repetitiveId"> The repetitive id to check for data on. </param>
        /// <param name="traits"> A list of trait names to check the data for. </param>
        /// <returns> Whether any trait name is present for the plot and repetitive id. </returns>
        public bool HasDataForAnyTrait(PlotKey plotKey, DateTime? repetitiveId, params string[] traits)
        {
            Guid? plotId = GetPlotId(plotKey);
            if (!plotId.HasValue)
            {
                return false;
            }

            if (traits == null || traits.Length == 0)
            {
                return false;
            }

            DateTime? adjustedRepId = GetAdjustedRepId(repetitiveId);
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetResultSetForIndex(command, TraitDataTableMapper.TableName, TraitDataTableMapper.PrimaryKey))
                {
                    // Any stops at the first trait that has data.
                    return traits.Any(trait => SeekReaderToMatchingRow(resultSet, plotId, trait, adjustedRepId));
                }
            }
        }

        /// <summary>
        /// Checks if the database contains data for traits other than the ones specified.
        /// </summary>
        /// <param name="plotKey"> The key to the plot to check. </param>
        /// <param name="traits"> A list of trait names to check the data for. </param>
        /// <returns> Whether traits other than the one identified is present in the plot data. </returns>
        public bool HasDataForTraitsOtherThan(PlotKey plotKey, params string[] traits)
        {
            return HasDataForTraitsOtherThan(plotKey, null, traits);
        }

        /// <summary>
        /// Checks if the database contains data for traits other than the ones specified.
        /// </summary>
        /// <param name="plotKey"> The key to the plot to check. </param>
        /// <param name="repetitiveId"> The repetitive id to check for data on. </param>
        /// <param name="traits"> A list of trait names to check the data for. </param>
        /// <returns> Whether traits other than the one identified is present in the plot data. </returns>
        public bool HasDataForTraitsOtherThan(PlotKey plotKey, DateTime? repetitiveId, params string[] traits)
        {
            Guid? plotId = GetPlotId(plotKey);
            if (!plotId.HasValue)
            {
                return false;
            }

            DateTime? adjustedRepId = GetAdjustedRepId(repetitiveId);
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, TraitDataTableMapper.TableName,
                                                                           TraitDataTableMapper.PlotIdIndex,
                                                                           new object[] {plotId}))
                {
                    while (resultSet.Read())
                    {
                        DateTime? traitRepId = _traitDataTableMapper.GetRepetitiveId(resultSet);
                        string traitName = _traitDataTableMapper.GetTraitName(resultSet);
                        // A null trait list means every trait counts as "other".
                        if (traits == null || !traits.Contains(traitName))
                        {
                            // Only rows on the same adjusted repetitive id count. Non-repetitive
                            // data matches only when repetitiveId is null.
                            if (adjustedRepId == traitRepId)
                            {
                                return true;
                            }
                        }
                        
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Checks if the plot has any moisture data assigned to it.
        /// </summary>
        /// <param name="plotKey"> The plot key of the plot to check for. </param>
        /// <returns> Whether there is moisture data assigned or not. </returns>
        public bool HasMoistureData(PlotKey plotKey)
        {
            return HasMoistureData(plotKey, null);
        }

        /// <summary>
        /// Checks if the plot has any moisture data assigned to it.
        /// </summary>
        /// <param name="plotKey"> The plot key of the plot to check for. </param>
        /// <param name="repetitiveId"> The repetitive id to check for. </param>
        /// <returns> Whether there is moisture data assigned or not. </returns>
        public bool HasMoistureData(PlotKey plotKey, DateTime? repetitiveId)
        {
            return HasTraitData(plotKey, repetitiveId, "Moisture");
        }

        /// <summary>
        /// Checks if the plot has a quick note.
        /// </summary>
        /// <returns> Whether there is a quick note assigned to the plot or not. </returns>
        /// <exception cref="ArgumentNullException"> When the plot key is null. </exception>
        public bool HasQuickNote(PlotKey plotKey)
        {
            if (plotKey == null)
            {
                throw new ArgumentNullException("plotKey");
            }

            Guid? plotId = GetPlotId(plotKey);
            if (!plotId.HasValue)
            {
                return false;
            }

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, QuickNoteTableMapper.TableName,
                                                                           QuickNoteTableMapper.PrimaryKey,
                                                                           new object[] {plotId}))
                {
                    return resultSet.Read();
                }
            }
        }

        /// <summary>
        /// Checks if the application setting already exists.
        /// </summary>
        /// <param name="name"> The name of the setting to check for. </param>
        /// <returns> True if the setting already exists, otherwise false. </returns>
        /// <exception cref="ArgumentNullException"> When the name is null or empty. </exception>
        public bool HasSetting(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            if (!HasTable(SettingsTableMapper.TableName))
            {
                return false;
            }

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, SettingsTableMapper.TableName,
                                                                           SettingsTableMapper.PrimaryKey,
                                                                           new object[] {name}))
                {
                    return resultSet.Read();
                }
            }
        }

        /// <summary>
        /// Checks if the plot has any test weight data assigned to it.
        /// </summary>
        /// <param name="plotKey"> The plot key of the plot to check for. </param>
        /// <returns> Whether there is test weight data assigned or not. </returns>
        public bool HasTestWeightData(PlotKey plotKey)
        {
            return HasTestWeightData(plotKey, null);
        }

        /// <summary>
        /// Checks if the plot has any test weight data assigned to it.
        /// </summary>
        /// <param name="plotKey"> The plot key of the plot to check for. </param>
        /// <param name="repetitiveId"> The repetitive id to check for. </param>
        /// <returns> Whether there is test weight data assigned or not. </returns>
        public bool HasTestWeightData(PlotKey plotKey, DateTime? repetitiveId)
        {
            return HasTraitData(plotKey, repetitiveId, "TestWeight");
        }

        /// <summary>
        /// Checks if the plot has any weight data assigned to it.
        /// </summary>
        /// <param name="plotKey"> The plot key of the plot to check for. </param>
        /// <returns> Whether there is weight data assigned or not. </returns>
        public bool HasWeightData(PlotKey plotKey)
        {
            return HasWeightData(plotKey, null);
        }

        /// <summary>
        /// Checks if the plot has any weight data assigned to it.
        /// </summary>
        /// <param name="plotKey"> The plot key of the plot to check for. </param>
        /// <param name="repetitiveId"> The repetitive id to check for. </param>
        /// <returns> Whether there is weight data assigned or not. </returns>
        public bool HasWeightData(PlotKey plotKey, DateTime? repetitiveId)
        {
            return HasTraitData(plotKey, repetitiveId, "Weight");
        }

        /// <summary>
        /// Increments the cycle count for the specified plot.
        /// </summary>
        /// <param name="plot"> The <see cref="Plot"/> to increment the cycle count for. </param>
        /// <param name="flush"> Indicate that the is a flush cycle. </param>
        /// <exception cref="StorageException"> Thrown when the specified plot does not exist. Plots need to saved before setting sequence numbers. </exception>
        public void IncrementCycleCount(Plot plot, bool flush)
        {
            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command, PlotTableMapper.TableName,
                                                                                   PlotTableMapper.PlotPositionIndex,
                                                                                   new object[]
                                                                                       {
                                                                                           plot.Key.PlotRange,
                                                                                           plot.Key.PlotRow,
                                                                                           plot.Key.PlotSubRange,
                                                                                           plot.Key.PlotSubRow
                                                                                       }))
                        {
                            if (resultSet.Read())
                            {
                                // The pre-increment stores the new value. For example, a stored 3
                                // is written back as 4, and 4 is also copied to plot.Cycles.
                                int cycleCount = _plotTableMapper.GetCycleCount(resultSet);
                                _plotTableMapper.SetCycleCount(resultSet.ToSettableRecord(), ++cycleCount);
                                // The flush count is read even when it does not change, so
                                // plot.FlushCycles always reflects the stored value.
                                int flushCount = _plotTableMapper.GetFlushCount(resultSet);
                                if (flush)
                                {
                                    _plotTableMapper.SetFlushCount(resultSet.ToSettableRecord(), ++flushCount);
                                }
                                // The plot object is updated only after the row has been written.
                                UpdateResultSet(resultSet);
                                plot.Cycles = cycleCount;
                                plot.FlushCycles = flushCount;
                            }
                            else
                            {
                                throw new StorageException("Unable to set the sequence number. A plot wit the specified key does not exist.");
                            }
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Marks a trait data item as exported.
        /// </summary>
        /// <param name="traitDataKey"> A trait data key identifying item to mark. </param>
        /// <exception cref="StorageException"> When the trait data does not exist. Trait data must be saved prior to this call. </exception>
        public void MarkTraitDataAsExported(TraitDataKey traitDataKey)
        {
            // Marking requires both the plot and the data row to exist. Neither is created here.
            Guid? plotId = GetPlotId(traitDataKey.PlotKey);
            if (!plotId.HasValue)
            {
                throw new StorageException(string.Format(CultureInfo.InvariantCulture,
                                                         "A record for plot {0},{1} does not exist.",
                                                         traitDataKey.PlotKey.PlotRange,
                                                         traitDataKey.PlotKey.PlotRow));
            }

            DateTime adjustedRepId = GetAdjustedRepId(traitDataKey.RepetitiveId);
            // This update also runs outside ExecuteInTransaction.
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, TraitDataTableMapper.TableName,
                                                                           TraitDataTableMapper.PrimaryKey,
                                                                           new object[]
                                                                               {
                                                                                   plotId, traitDataKey.TraitName,
                                                                                   adjustedRepId
                                                                               }))
                {
                    if (!resultSet.Read())
                    {
                        throw new StorageException("A trait data record matching the specified trait data key could not be found.");
                    }

                    //--- Mark as exported
                    _traitDataTableMapper.MarkAsExported(resultSet.ToSettableRecord());
                    UpdateResultSet(resultSet);
                }
            }
        }

        /// <summary>
        /// Stores string data in a cycle data slot in the database matching the specified plot key and trait.
        /// </summary>
        /// <param name="value"> The string data to store. </param>
        /// <param name="traitDataKey"> A trait data key identifying item to store. </param>
        /// <param name="cycle"> The cycle to the data for. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="traitDataKey"/> is null. </exception>
        /// <exception cref="ArgumentException"> When the plot key on the trait key is null. </exception>
        public void SaveCycleData(string value, TraitDataKey traitDataKey, int cycle)
        {
            if (traitDataKey == null)
            {
                throw new ArgumentNullException("traitDataKey");
            }

            if (traitDataKey.PlotKey == null)
            {
                throw new ArgumentException("The plot key on the trait data key cannot be null.");
            }

            ThrowIfInvalidTraitType(traitDataKey.TraitName, DataType.String);

            Guid? oldStringId = null;
            Guid? plotId = GetPlotId(traitDataKey.PlotKey);
            if (!plotId.HasValue)
            {
                // Saving data for a plot that does not exist yet creates an empty plot with status
                // None first. The data row needs the plot id as its foreign key.
                Plot newPlot = new Plot(traitDataKey.PlotKey) {Status = PlotStatus.None};
                SavePlot(newPlot);

                //--- Set again to return the id of the new plot.
                plotId = GetPlotId(traitDataKey.PlotKey);

                if (!plotId.HasValue)
                {
                    throw new StorageException(string.Format(CultureInfo.InvariantCulture,
                                                             "A record for plot {0},{1} could not be created.",
                                                             traitDataKey.PlotKey.PlotRange,
                                                             traitDataKey.PlotKey.PlotRow));
                }
            }

            DateTime adjustedRepId = GetAdjustedRepId(traitDataKey.RepetitiveId);

            // A new string chain is written first. The old chain is deleted only after the row
            // points at the new one, and all of this happens in one transaction.
            Action action = () =>
                {
                    Guid? stringDataId = SaveStringData(value);

                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command,
                                                                                   CycleDataTableMapper.TableName,
                                                                                   CycleDataTableMapper.PrimaryKey,
                                                                                   new object[]
                                                                                       {
                                                                                           plotId,
                                                                                           traitDataKey.TraitName,
                                                                                           cycle
                                                                                       }))
                        {
                            if (!resultSet.Read())
                            {
                                //--- create a new record
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _cycleDataTableMapper.FillStringRecord(newRecord.ToSettableRecord(), plotId.Value,
                                                                           traitDataKey.TraitName, cycle, adjustedRepId, stringDataId);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }
                            else
                            {
                                //--- update the string id and data
                                oldStringId = _cycleDataTableMapper.GetStringDataId(resultSet);
                                _cycleDataTableMapper.FillStringRecord(resultSet.ToSettableRecord(), stringDataId);
                            }

                            UpdateResultSet(resultSet);
                        }
                    }

                    // The replaced chain is removed last, so a failure earlier in the transaction
                    // does not leave the row pointing at deleted strings.
                    if (oldStringId != null)
                    {
                        DeleteStringData(oldStringId.Value);
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Stores a date in a cycle data slot matching the specified plot key and trait. 
        /// </summary>
        /// <param name="value"> The date time data to store. </param>
        /// <param name="traitDataKey"> A trait data key identifying item to store. </param>
        /// <param name="cycle"> The cycle to the data for. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="traitDataKey"/> is null. </exception>
        /// <exception cref="ArgumentException"> When the plot key on the trait key is null. </exception>
        public void SaveCycleData(DateTime value, TraitDataKey traitDataKey, int cycle)
        {
            if (traitDataKey == null)
            {
                throw new ArgumentNullException("traitDataKey");
            }

            if (traitDataKey.PlotKey == null)
            {
                throw new ArgumentException("The plot key on the trait data key cannot be null.");
            }

            // Dates are range-checked before the type check and before any plot is created.
            ThrowIfOutOfRange(value);
            ThrowIfInvalidTraitType(traitDataKey.TraitName, DataType.DateTime);

            Guid? plotId = GetPlotId(traitDataKey.PlotKey);
            if (!plotId.HasValue)
            {
                Plot newPlot = new Plot(traitDataKey.PlotKey) {Status = PlotStatus.None};
                SavePlot(newPlot);

                //--- Set again to return the id of the new plot.
                plotId = GetPlotId(traitDataKey.PlotKey);

                if (!plotId.HasValue)
                {
                    throw new StorageException(string.Format(CultureInfo.InvariantCulture,
                                                             "A record for plot {0},{1} could not be created.",
                                                             traitDataKey.PlotKey.PlotRange,
                                                             traitDataKey.PlotKey.PlotRow));
                }
            }

            DateTime adjustedRepId = GetAdjustedRepId(traitDataKey.RepetitiveId);
            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command,
                                                                                   CycleDataTableMapper.TableName,
                                                                                   CycleDataTableMapper.PrimaryKey,
                                                                                   new object[]
                                                                                       {
                                                                                           plotId,
                                                                                           traitDataKey.TraitName,
                                                                                           cycle
                                                                                       }))
                        {
                            if (!resultSet.Read())
                            {
                                //--- create a new record
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _cycleDataTableMapper.FillDateTimeRecord(newRecord.ToSettableRecord(), plotId.Value,
                                                                           traitDataKey.TraitName, cycle, adjustedRepId, value);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }
                            else
                            {
                                _cycleDataTableMapper.FillDateTimeRecord(resultSet.ToSettableRecord(), value);
                            }

                            UpdateResultSet(resultSet);
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Stores a double in a cycle data slot matching the specified plot key and trait.
        /// </summary>
        /// <param name="value"> The double data to store. </param>
        /// <param name="traitDataKey"> A trait data key identifying item to store. </param>
        /// <param name="cycle"> The cycle to the data for. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="traitDataKey"/> is null. </exception>
        /// <exception cref="ArgumentException"> When the plot key on the trait key is null. </exception>
        /// <summary>
        /// The SQL CE map file has no table of sub-cycles: it keeps whole cycles only.
        /// </summary>
        public void SaveSubCycleData(double value, TraitDataKey traitDataKey, int cycle, int subCycle)
        {
        }

        public void SaveCycleData(double value, TraitDataKey traitDataKey, int cycle)
        {
            if (traitDataKey == null)
            {
                throw new ArgumentNullException("traitDataKey");
            }

            if (traitDataKey.PlotKey == null)
            {
                throw new ArgumentException("The plot key on the trait data key cannot be null.");
            }

            ThrowIfInvalidTraitType(traitDataKey.TraitName, DataType.Float);

            Guid? plotId = GetPlotId(traitDataKey.PlotKey);
            if (!plotId.HasValue)
            {
                Plot newPlot = new Plot(traitDataKey.PlotKey) {Status = PlotStatus.None};
                SavePlot(newPlot);

                //--- Set again to return the id of the new plot.
                plotId = GetPlotId(traitDataKey.PlotKey);

                if (!plotId.HasValue)
                {
                    throw new StorageException(string.Format(CultureInfo.InvariantCulture,
                                                             "A record for plot {0},{1} could not be created.",
                                                             traitDataKey.PlotKey.PlotRange,
                                                             traitDataKey.PlotKey.PlotRow));
                }
            }

            DateTime adjustedRepId = GetAdjustedRepId(traitDataKey.RepetitiveId);

            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command,
                                                                                   CycleDataTableMapper.TableName,
                                                                                   CycleDataTableMapper.PrimaryKey,
                                                                                   new object[]
                                                                                       {
                                                                                           plotId,
                                                                                           traitDataKey.TraitName,
                                                                                           cycle
                                                                                       }))
                        {
                            if (!resultSet.Read())
                            {
                                //--- create a new record
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _cycleDataTableMapper.FillDecimalRecord(newRecord.ToSettableRecord(), plotId.Value,
                                                                           traitDataKey.TraitName, cycle, adjustedRepId, value);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }
                            else
                            {
                                _cycleDataTableMapper.FillDecimalRecord(resultSet.ToSettableRecord(), value);
                            }

                            UpdateResultSet(resultSet);
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Stores an integer in a cycle data slot matching the specified plot key and trait.
        /// </summary>
        /// <param name="value"> The integer data to store. </param>
        /// <param name="traitDataKey"> A trait data key identifying item to store. </param>
        /// <param name="cycle"> The cycle to the data for. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="traitDataKey"/> is null. </exception>
        /// <exception cref="ArgumentException"> When the plot key on the trait key is null. </exception>
        public void SaveCycleData(int value, TraitDataKey traitDataKey, int cycle)
        {
            if (traitDataKey == null)
            {
                throw new ArgumentNullException("traitDataKey");
            }

            if (traitDataKey.PlotKey == null)
            {
                throw new ArgumentException("The plot key on the trait data key cannot be null.");
            }

            ThrowIfInvalidTraitType(traitDataKey.TraitName, DataType.Int);

            Guid? plotId = GetPlotId(traitDataKey.PlotKey);
            if (!plotId.HasValue)
            {
                Plot newPlot = new Plot(traitDataKey.PlotKey) {Status = PlotStatus.None};
                SavePlot(newPlot);

                //--- Set again to return the id of the new plot.
                plotId = GetPlotId(traitDataKey.PlotKey);

                if (!plotId.HasValue)
                {
                    throw new StorageException(string.Format(CultureInfo.InvariantCulture,
                                                             "A record for plot {0},{1} could not be created.",
                                                             traitDataKey.PlotKey.PlotRange,
                                                             traitDataKey.PlotKey.PlotRow));
                }
            }

            DateTime adjustedRepId = GetAdjustedRepId(traitDataKey.RepetitiveId);

            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command,
                                                                                   CycleDataTableMapper.TableName,
                                                                                   CycleDataTableMapper.PrimaryKey,
                                                                                   new object[]
                                                                                       {
                                                                                           plotId,
                                                                                           traitDataKey.TraitName,
                                                                                           cycle
                                                                                       }))
                        {
                            if (!resultSet.Read())
                            {
                                //--- create a new record
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _cycleDataTableMapper.FillNumericRecord(newRecord.ToSettableRecord(), plotId.Value,
                                                                           traitDataKey.TraitName, cycle, adjustedRepId, value);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }
                            else
                            {
                                _cycleDataTableMapper.FillNumericRecord(resultSet.ToSettableRecord(), value);
                            }

                            UpdateResultSet(resultSet);
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Saves an identifier.
        /// </summary>
        /// <param name="identifier"> The <see cref="Identifier"/> to save. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="identifier"/> is null. </exception>
        public void SaveIdentifier(Identifier identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }

            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command,
                                                                                   IdentifierTableMapper.TableName,
                                                                                   IdentifierTableMapper.PrimaryKey,
                                                                                   new object[] {identifier.Name}))
                        {
                            if (!resultSet.Read())
                            {
                                //--- create a new record
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _identifierTableMapper.FillRecord(newRecord.ToSettableRecord(), identifier, true);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }
                            else
                            {
                                _identifierTableMapper.FillRecord(resultSet.ToSettableRecord(), identifier, false);
                            }

                            UpdateResultSet(resultSet);
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Stores string data in an identifier slot in the database matching the specified plot key and identifier.
        /// </summary>
        /// <param name="value"> The string data to store. </param>
        /// <param name="identifierDataKey"> An identifier data key identifying item to store. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="identifierDataKey"/> is null. </exception>
        /// <exception cref="ArgumentException"> When the plot key on the identifier data key is null. </exception>
        public void SaveIdentifierData(string value, IdentifierDataKey identifierDataKey)
        {
            if (identifierDataKey == null)
            {
                throw new ArgumentNullException("identifierDataKey");
            }

            if (identifierDataKey.PlotKey == null)
            {
                throw new ArgumentException("The plot key cannot be null.");
            }

            ThrowIfInvalidIdentifierType(identifierDataKey.IdentifierName, DataType.String);

            Guid? oldStringId = null;
            Guid? plotId = GetPlotId(identifierDataKey.PlotKey);
            if (!plotId.HasValue)
            {
                Plot newPlot = new Plot(identifierDataKey.PlotKey) {Status = PlotStatus.None};
                SavePlot(newPlot);

                //--- Set again to return the id of the new plot.
                plotId = GetPlotId(identifierDataKey.PlotKey);

                if (!plotId.HasValue)
                {
                    throw new StorageException(string.Format(CultureInfo.InvariantCulture,
                                                             "A record for plot {0},{1} could not be created.",
                                                             identifierDataKey.PlotKey.PlotRange,
                                                             identifierDataKey.PlotKey.PlotRow));
                }
            }

            Action action = () =>
                {
                    Guid? stringDataId = SaveStringData(value);

                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command,
                                                                                   IdentifierDataTableMapper.
                                                                                       TableName,
                                                                                   IdentifierDataTableMapper.
                                                                                       PrimaryKey,
                                                                                   new object[]
                                                                                       {
                                                                                           plotId,
                                                                                           identifierDataKey.
                                                                                               IdentifierName
                                                                                       }))
                        {
                            if (!resultSet.Read())
                            {
                                //--- create a new record
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _identifierDataTableMapper.FillStringRecord(newRecord.ToSettableRecord(),
                                                                            plotId.Value,
                                                                            identifierDataKey.IdentifierName,
                                                                            stringDataId);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }
                            else
                            {
                                //--- update the string id and data
                                oldStringId = _identifierDataTableMapper.GetStringDataId(resultSet);
                                _identifierDataTableMapper.FillStringRecord(resultSet.ToSettableRecord(), stringDataId);
                            }

                            UpdateResultSet(resultSet);
                        }
                    }

                    if (oldStringId != null)
                    {
                        DeleteStringData(oldStringId.Value);
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Stores multiple identifier data values.
        /// </summary>
        /// <param name="identifierName"> The name of the identifier to store data for. </param>
        /// <param name="values"> A collection mapping <see cref="PlotKey"/> instances to identifier data values. </param>
        /// <param name="progressHandler"> A delegate to notify callers of progress. </param>
        public void SaveIdentifierData(string identifierName, Dictionary<PlotKey, string> values,
                                       Action progressHandler)
        {
            if (string.IsNullOrEmpty(identifierName))
            {
                throw new ArgumentNullException("identifierName");
            }

            ThrowIfInvalidIdentifierType(identifierName, DataType.String);

            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            // The strings, the plot creation and the data rows are all in one transaction, so a
            // bulk import is applied completely or not at all.
            Action action = () =>
                {
                    //--- First save all the new strings.
                    IList<Guid?> stringIds = SaveStringData(values.Values.ToList());
                    IList<Guid> oldStringIds = new List<Guid>();

                    //--- Locate all the plot ids and create plot records for plot keys where necessary.
                    List<PlotKey> plotKeys = values.Keys.ToList();
                    IList<Guid> plotIds = new List<Guid>();
                    foreach (PlotKey plotKey in plotKeys)
                    {
                        Guid? plotId = GetPlotId(plotKey);
                        if (!plotId.HasValue)
                        {
                            Plot newPlot = new Plot(plotKey) {Status = PlotStatus.None};
                            SavePlot(newPlot);

                            //--- Set again to return the id of the new plot.
                            plotId = GetPlotId(plotKey);
                            if (!plotId.HasValue)
                            {
                                throw new StorageException(string.Format(CultureInfo.InvariantCulture,
                                                                         "A record for plot {0},{1} could not be created.",
                                                                         plotKey.PlotRange,
                                                                         plotKey.PlotRow));
                            }
                        }

                        plotIds.Add(plotId.Value);
                    }

                    //--- Write out all the data.
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (
                            SqlCeResultSet resultSet = GetResultSetForIndex(command, IdentifierDataTableMapper.TableName,
                                                                                IdentifierDataTableMapper.PrimaryKey))
                        {
                            int index = 0;
                            foreach (Guid plotId in plotIds)
                            {
                                Guid? oldStringId = null;
                                // The index moves forward once per plot, keeping it in step with
                                // plotIds.
                                Guid? newStringId = stringIds[index];
                                if (SeekReaderToMatchingRow(resultSet, plotId, identifierName))
                                {
                                    // After a successful seek, Read positions the cursor on the
                                    // matched row so it can be read and updated.
                                    resultSet.Read();
                                    oldStringId = _identifierDataTableMapper.GetStringDataId(resultSet);
                                    _identifierDataTableMapper.FillStringRecord(resultSet.ToSettableRecord(),
                                                                                newStringId);
                                }
                                else
                                {
                                    SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                    _identifierDataTableMapper.FillStringRecord(newRecord.ToSettableRecord(), plotId,
                                                                                identifierName, newStringId);
                                    InsertUpdatableRecord(resultSet, newRecord);
                                }

                                // Each row is written back before the next seek moves the cursor.
                                UpdateResultSet(resultSet);

                                if (oldStringId != null)
                                {
                                    oldStringIds.Add(oldStringId.Value);
                                }

                                ++index;

                                if (progressHandler != null)
                                {
                                    progressHandler();
                                }
                            }
                        }
                    }

                    // Old chains are deleted only after every row has been repointed.
                    foreach (Guid id in oldStringIds)
                    {
                        DeleteStringData(id);
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Stores a date in an identifier slot matching the specified plot key and identifier.
        /// </summary>
        /// <param name="value"> The date time data to store. </param>
        /// <param name="identifierDataKey"> An identifier data key identifying item to store. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="identifierDataKey"/> is null. </exception>
        /// <exception cref="ArgumentException"> When the plot key on the identifier data key is null. </exception>
        public void SaveIdentifierData(DateTime value, IdentifierDataKey identifierDataKey)
        {
            if (identifierDataKey == null)
            {
                throw new ArgumentNullException("identifierDataKey");
            }

            if (identifierDataKey.PlotKey == null)
            {
                throw new ArgumentException("The plot key cannot be null.");
            }

            ThrowIfOutOfRange(value);
            ThrowIfInvalidIdentifierType(identifierDataKey.IdentifierName, DataType.DateTime);

            Guid? plotId = GetPlotId(identifierDataKey.PlotKey);
            if (!plotId.HasValue)
            {
                Plot newPlot = new Plot(identifierDataKey.PlotKey) {Status = PlotStatus.None};
                SavePlot(newPlot);

                //--- Set again to return the id of the new plot.
                plotId = GetPlotId(identifierDataKey.PlotKey);

                if (!plotId.HasValue)
                {
                    throw new StorageException(string.Format(CultureInfo.InvariantCulture,
                                                             "A record for plot {0},{1} could not be created.",
                                                             identifierDataKey.PlotKey.PlotRange,
                                                             identifierDataKey.PlotKey.PlotRow));
                }
            }

            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command,
                                                                                   IdentifierDataTableMapper.
                                                                                       TableName,
                                                                                   IdentifierDataTableMapper.
                                                                                       PrimaryKey,
                                                                                   new object[]
                                                                                       {
                                                                                           plotId,
                                                                                           identifierDataKey.
                                                                                               IdentifierName
                                                                                       }))
                        {
                            if (!resultSet.Read())
                            {
                                //--- create a new record
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _identifierDataTableMapper.FillDateTimeRecord(newRecord.ToSettableRecord(),
                                                                              plotId.Value,
                                                                              identifierDataKey.IdentifierName,
                                                                              value);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }
                            else
                            {
                                _identifierDataTableMapper.FillDateTimeRecord(resultSet.ToSettableRecord(), value);
                            }

                            UpdateResultSet(resultSet);
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Stores a double in an identifier slot matching the specified plot key and identifier.
        /// </summary>
        /// <param name="value"> The double data to store. </param>
        /// <param name="identifierDataKey"> An identifier data key identifying item to store. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="identifierDataKey"/> is null. </exception>
        /// <exception cref="ArgumentException"> When the plot key on the identifier data key is null. </exception>
        public void SaveIdentifierData(double value, IdentifierDataKey identifierDataKey)
        {
            if (identifierDataKey == null)
            {
                throw new ArgumentNullException("identifierDataKey");
            }

            if (identifierDataKey.PlotKey == null)
            {
                throw new ArgumentException("The plot key cannot be null.");
            }

            ThrowIfInvalidIdentifierType(identifierDataKey.IdentifierName, DataType.Float);

            Guid? plotId = GetPlotId(identifierDataKey.PlotKey);
            if (!plotId.HasValue)
            {
                Plot newPlot = new Plot(identifierDataKey.PlotKey) {Status = PlotStatus.None};
                SavePlot(newPlot);

                //--- Set again to return the id of the new plot.
                plotId = GetPlotId(identifierDataKey.PlotKey);

                if (!plotId.HasValue)
                {
                    throw new StorageException(string.Format(CultureInfo.InvariantCulture,
                                                             "A record for plot {0},{1} could not be created.",
                                                             identifierDataKey.PlotKey.PlotRange,
                                                             identifierDataKey.PlotKey.PlotRow));
                }
            }

            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command,
                                                                                   IdentifierDataTableMapper.
                                                                                       TableName,
                                                                                   IdentifierDataTableMapper.
                                                                                       PrimaryKey,
                                                                                   new object[]
                                                                                       {
                                                                                           plotId,
                                                                                           identifierDataKey.
                                                                                               IdentifierName
                                                                                       }))
                        {
                            if (!resultSet.Read())
                            {
                                //--- create a new record
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _identifierDataTableMapper.FillDecimalRecord(newRecord.ToSettableRecord(),
                                                                             plotId.Value,
                                                                             identifierDataKey.IdentifierName,
                                                                             value);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }
                            else
                            {
                                _identifierDataTableMapper.FillDecimalRecord(resultSet.ToSettableRecord(), value);
                            }

                            UpdateResultSet(resultSet);
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Stores an integer in an identifier slot matching the specified plot key and identifier.
        /// </summary>
        /// <param name="value"> The integer data to store. </param>
        /// <param name="identifierDataKey"> An identifier data key identifying item to store. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="identifierDataKey"/> is null. </exception>
        /// <exception cref="ArgumentException"> When the plot key on the identifier data key is null. </exception>
        public void SaveIdentifierData(int value, IdentifierDataKey identifierDataKey)
        {
            if (identifierDataKey == null)
            {
                throw new ArgumentNullException("identifierDataKey");
            }

            if (identifierDataKey.PlotKey == null)
            {
                throw new ArgumentException("The plot key cannot be null.");
            }

            ThrowIfInvalidIdentifierType(identifierDataKey.IdentifierName, DataType.Int);

            Guid? plotId = GetPlotId(identifierDataKey.PlotKey);
            if (!plotId.HasValue)
            {
                Plot newPlot = new Plot(identifierDataKey.PlotKey) {Status = PlotStatus.None};
                SavePlot(newPlot);

                //--- Set again to return the id of the new plot.
                plotId = GetPlotId(identifierDataKey.PlotKey);

                if (!plotId.HasValue)
                {
                    throw new StorageException(string.Format(CultureInfo.InvariantCulture,
                                                             "A record for plot {0},{1} could not be created.",
                                                             identifierDataKey.PlotKey.PlotRange,
                                                             identifierDataKey.PlotKey.PlotRow));
                }
            }

            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command,
                                                                                   IdentifierDataTableMapper.
                                                                                       TableName,
                                                                                   IdentifierDataTableMapper.
                                                                                       PrimaryKey,
                                                                                   new object[]
                                                                                       {
                                                                                           plotId,
                                                                                           identifierDataKey.
                                                                                               IdentifierName
                                                                                       }))
                        {
                            if (!resultSet.Read())
                            {
                                //--- create a new record
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _identifierDataTableMapper.FillNumericRecord(newRecord.ToSettableRecord(),
                                                                             plotId.Value,
                                                                             identifierDataKey.IdentifierName,
                                                                             value);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }
                            else
                            {
                                _identifierDataTableMapper.FillNumericRecord(resultSet.ToSettableRecord(), value);
                            }

                            UpdateResultSet(resultSet);
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Convenience method to save moisture data.
        /// </summary>
        /// <param name="value"> The moisture value to save. </param>
        /// <param name="plotKey"> A plot key identifying the plot the data belongs to. </param>
        public void SaveMoistureData(double value, PlotKey plotKey)
        {
            SaveMoistureData(value, plotKey, null);
        }

        /// <summary>
        /// Convenience method to save moisture data.
        /// </summary>
        /// <param name="value"> The moisture value to save. </param>
        /// <param name="plotKey"> A plot key identifying the plot the data belongs to. </param>
        /// <param name="repetitiveId"> The repetitive id to save the data on. </param>
        public void SaveMoistureData(double value, PlotKey plotKey, DateTime? repetitiveId)
        {
            // The reserved trait is created the first time it is needed, so the type check in
            // SaveTraitData passes.
            if (!HasTrait("Moisture"))
            {
                SaveTrait(ReservedTraits.MoistureTrait);
            }
            SaveTraitData(value, new TraitDataKey("Moisture", repetitiveId, plotKey));
        }

        /// <summary>
        /// Saves a plot.
        /// </summary>
        /// <param name="plot"> The <see cref="Plot"/> to save. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="plot"/> is null. </exception>
        public void SavePlot(Plot plot)
        {
            if (plot == null)
            {
                throw new ArgumentNullException("plot");
            }

            Action action = () =>
            {
                using (SqlCeCommand command = GetTableDirectCommand())
                {
                    using (SqlCeResultSet resultSet = GetMatchingResultSet(command, PlotTableMapper.TableName,
                                                                               PlotTableMapper.PlotPositionIndex,
                                                                               new object[]
                                                                                       {
                                                                                           plot.Key.PlotRange, plot.Key.PlotRow,
                                                                                           plot.Key.PlotSubRange,
                                                                                           plot.Key.PlotSubRow
                                                                                       }))
                    {
                        // A fresh Guid is only used when no row matches the plot position. An
                        // existing row keeps the id it already has.
                        Guid plotId = Guid.NewGuid();
                        if (!resultSet.Read())
                        {
                            SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                            _plotTableMapper.FillRecord(newRecord.ToSettableRecord(), plot, plotId);
                            InsertUpdatableRecord(resultSet, newRecord);

                            // A newly inserted plot gets its generated id cached right away, so
                            // the GetPlotId call that follows in the Save*Data methods reads it
                            // from the cache.
                            lock (_plotKeyMapLock)
                            {
                                if (!_plotKeyMap.ContainsKey(plot.Key))
                                {
                                    _plotKeyMap.Add(plot.Key, plotId);
                                }
                            }
                        }
                        else
                        {
                            _plotTableMapper.FillRecord(resultSet.ToSettableRecord(), plot);
                        }

                        UpdateResultSet(resultSet);
                    }
                }
            };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Saves plots to the database.
        /// </summary>
        /// <param name="plots"> A collection of plots to save. </param>
        /// <param name="progressHandler"> A delegate to notify callers of progress. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="plots"/> is null. </exception>
        public void SavePlots(IEnumerable<Plot> plots, Action progressHandler)
        {
            if (plots == null)
            {
                throw new ArgumentNullException("plots");
            }

            Action action = () =>
            {
                using (SqlCeCommand command = GetTableDirectCommand())
                {
                    using (SqlCeResultSet resultSet =
                        GetResultSetForIndex(command, PlotTableMapper.TableName, PlotTableMapper.PlotPositionIndex)
                        )
                    {
                        foreach (Plot plot in plots)
                        {
                            // As in SavePlot, the new Guid is used only on insert.
                            Guid plotId = Guid.NewGuid();
                            // A single index-ordered result set is reused for every plot. Seeking
                            // per plot avoids opening a new result set on each iteration.
                            if (SeekReaderToMatchingRow(resultSet, plot.Key.PlotRange, plot.Key.PlotRow,
                                                        plot.Key.PlotSubRange, plot.Key.PlotSubRow))
                            {
                                resultSet.Read();
                                _plotTableMapper.FillRecord(resultSet.ToSettableRecord(), plot);
                            }
                            else
                            {
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _plotTableMapper.FillRecord(newRecord.ToSettableRecord(), plot, plotId);
                                InsertUpdatableRecord(resultSet, newRecord);

                                lock (_plotKeyMapLock)
                                {
                                    if (!_plotKeyMap.ContainsKey(plot.Key))
                                    {
                                        _plotKeyMap.Add(plot.Key, plotId);
                                    }
                                }
                            }

                            // Each plot is written back before the next seek moves the cursor.
                            UpdateResultSet(resultSet);

                            if (progressHandler != null)
                            {
                                progressHandler();
                            }
                        }
                    }
                }
            };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Saves a quick note.
        /// </summary>
        /// <param name="note"> The quick note to save. </param>
        /// <param name="plotKey"> The plot key identifying the plot to save the note for. </param>
        /// <exception cref="ArgumentNullException"> When the plot key is null. </exception>
        public void SaveQuickNote(string note, PlotKey plotKey)
        {
            if (plotKey == null)
            {
                throw new ArgumentNullException("plotKey");
            }

            Guid? oldStringId = null;
            Guid? plotId = GetPlotId(plotKey);
            if (!plotId.HasValue)
            {
                Plot newPlot = new Plot(plotKey) {Status = PlotStatus.None};
                SavePlot(newPlot);

                //--- Set again to return the id of the new plot.
                plotId = GetPlotId(plotKey);

                if (!plotId.HasValue)
                {
                    throw new StorageException(string.Format(CultureInfo.InvariantCulture,
                                                             "A record for plot {0},{1} could not be created.",
                                                             plotKey.PlotRange,
                                                             plotKey.PlotRow));
                }
            }

            Action action = () =>
                {
                    Guid? stringDataId = SaveStringData(note);

                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command,
                                                                                   QuickNoteTableMapper.TableName,
                                                                                   QuickNoteTableMapper.PrimaryKey,
                                                                                   new object[] {plotId}))
                        {
                            if (!resultSet.Read())
                            {
                                //--- create a new record
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _quickNoteTableMapper.FillRecord(newRecord.ToSettableRecord(), plotId.Value, stringDataId);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }
                            else
                            {
                                //--- update the string id and data
                                oldStringId = _quickNoteTableMapper.GetStringDataId(resultSet);
                                _quickNoteTableMapper.FillRecord(resultSet.ToSettableRecord(), stringDataId);
                            }

                            UpdateResultSet(resultSet);
                        }
                    }

                    if (oldStringId != null)
                    {
                        DeleteStringData(oldStringId.Value);
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Stores a setting.
        /// </summary>
        /// <param name="name"> The name of the setting to store. </param>
        /// <param name="value"> The setting value. </param>
        /// <exception cref="ArgumentNullException"> When the name is null or empty. </exception>
        public void SaveSetting(string name, string value)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            if (!HasTable(SettingsTableMapper.TableName))
            {
                // An older database without the Settings table gets it created on first save. The
                // read methods simply return defaults when it is missing.
                string[] schema = SettingsTableMapper.GetTableSchema().ToArray();
                LoadSchema(schema);
            }

            Action action = () =>
                {
                    Guid? oldStringId = null;
                    Guid? stringDataId = SaveStringData(value);

                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command,
                                                                                   SettingsTableMapper.TableName,
                                                                                   SettingsTableMapper.PrimaryKey,
                                                                                   new object[] {name}))
                        {
                            if (!resultSet.Read())
                            {
                                //--- create a new record
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _settingsTableMapper.FillRecord(newRecord.ToSettableRecord(), name, stringDataId);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }
                            else
                            {
                                //--- update the string id and data
                                oldStringId = _settingsTableMapper.GetStringDataId(resultSet);
                                _settingsTableMapper.FillRecord(resultSet.ToSettableRecord(), name, stringDataId);
                            }

                            UpdateResultSet(resultSet);
                        }
                    }

                    if (oldStringId != null)
                    {
                        DeleteStringData(oldStringId.Value);
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Saves <see cref="SubMapInfo"/>.
        /// </summary>
        /// <param name="subMapInfo"> The sub map info to save. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="subMapInfo"/> is null. </exception>
        /// <exception cref="ArgumentException"> When the sub map info name is null. </exception>
        public void SaveSubMapInfo(SubMapInfo subMapInfo)
        {
            if (subMapInfo == null)
            {
                throw new ArgumentNullException("subMapInfo");
            }

            if (string.IsNullOrEmpty(subMapInfo.Name))
            {
                throw new ArgumentException("The sub map info's name cannot be null.");
            }

            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command,
                                                                                   SubMapInfoTableMapper.TableName,
                                                                                   SubMapInfoTableMapper.PrimaryKey,
                                                                                   new object[] {subMapInfo.Name}))
                        {
                            if (!resultSet.Read())
                            {
                                //--- create a new record
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _subMapInfoTableMapper.FillRecord(newRecord.ToSettableRecord(), subMapInfo);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }
                            else
                            {
                                _subMapInfoTableMapper.FillRecord(resultSet.ToSettableRecord(), subMapInfo);
                            }

                            UpdateResultSet(resultSet);
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Saves a <see cref="Template"/> to the database.
        /// </summary>
        /// <param name="template"> The template to save. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="template"/> is null. </exception>
        /// <exception cref="ArgumentException"> When the templat name is null. </exception>
        public void SaveTemplate(Template template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }

            if (string.IsNullOrEmpty(template.Name))
            {
                throw new ArgumentException("The template's name cannot be null.");
            }

            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command, TemplateTableMapper.TableName,
                                                                                   TemplateTableMapper.PrimaryKey,
                                                                                   new object[] {template.Name}))
                        {
                            if (!resultSet.Read())
                            {
                                //--- create a new record
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _templateTableMapper.FillRecord(newRecord.ToSettableRecord(), template);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }
                            else
                            {
                                _templateTableMapper.FillRecord(resultSet.ToSettableRecord(), template);
                            }

                            UpdateResultSet(resultSet);
                        }
                    }

                    SetTemplate(template);
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Saves test weight data.
        /// </summary>
        /// <param name="value"> The weight data to save. </param>
        /// <param name="plotKey"> A plot key identifying the plot the data belongs to. </param>
        public void SaveTestWeightData(double value, PlotKey plotKey)
        {
            SaveTestWeightData(value, plotKey, null);
        }

        /// <summary>
        /// Saves test weight data.
        /// </summary>
        /// <param name="value"> The weight data to save. </param>
        /// <param name="plotKey"> A plot key identifying the plot the data belongs to. </param>
        /// <param name="repetitiveId"> The repetitive id to save the data on. </param>
        public void SaveTestWeightData(double value, PlotKey plotKey, DateTime? repetitiveId)
        {
            if (!HasTrait("TestWeight"))
            {
                SaveTrait(ReservedTraits.TestWeightTrait);
            }
            SaveTraitData(value, new TraitDataKey("TestWeight", repetitiveId, plotKey));
        }

        /// <summary>
        /// Saves a trait.
        /// </summary>
        /// <param name="trait"> The <see cref="Trait"/> to save. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="trait"/> is null. </exception>
        public void SaveTrait(Trait trait)
        {
            if (trait == null)
            {
                throw new ArgumentNullException("trait");
            }

            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command, TraitTableMapper.TableName,
                                                                                   TraitTableMapper.PrimaryKey,
                                                                                   new object[] {trait.Name}))
                        {
                            if (!resultSet.Read())
                            {
                                //--- create a new record
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _traitTableMapper.FillRecord(newRecord.ToSettableRecord(), trait, true);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }
                            else
                            {
                                _traitTableMapper.FillRecord(resultSet.ToSettableRecord(), trait, false);
                            }

                            UpdateResultSet(resultSet);
                        }
                    }

                    // Any change to a trait may change which traits are manual, so the cache is
                    // cleared.
                    InvalidateCustomTraits();
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Stores string data in a trait slot in the database matching the specified plot key and trait.
        /// </summary>
        /// <param name="value"> The string data to store. </param>
        /// <param name="traitDataKey"> A trait data key identifying item to store. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="traitDataKey"/> is null. </exception>
        /// <exception cref="ArgumentException"> When the plot key on the trait key is null. </exception>
        public void SaveTraitData(string value, TraitDataKey traitDataKey)
        {
            if (traitDataKey == null)
            {
                throw new ArgumentNullException("traitDataKey");
            }

            if (traitDataKey.PlotKey == null)
            {
                throw new ArgumentException("The plot key on the trait data key cannot be null.");
            }

            ThrowIfInvalidTraitType(traitDataKey.TraitName, DataType.String);

            Guid? oldStringId = null;
            Guid? plotId = GetPlotId(traitDataKey.PlotKey);
            if (!plotId.HasValue)
            {
                Plot newPlot = new Plot(traitDataKey.PlotKey) {Status = PlotStatus.None};
                SavePlot(newPlot);

                //--- Set again to return the id of the new plot.
                plotId = GetPlotId(traitDataKey.PlotKey);

                if (!plotId.HasValue)
                {
                    throw new StorageException(string.Format(CultureInfo.InvariantCulture,
                                                             "A record for plot {0},{1} could not be created.",
                                                             traitDataKey.PlotKey.PlotRange,
                                                             traitDataKey.PlotKey.PlotRow));
                }
            }

            DateTime adjustedRepId = GetAdjustedRepId(traitDataKey.RepetitiveId);

            Action action = () =>
                {
                    Guid? stringDataId = SaveStringData(value);

                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command,
                                                                                   TraitDataTableMapper.TableName,
                                                                                   TraitDataTableMapper.PrimaryKey,
                                                                                   new object[]
                                                                                       {
                                                                                           plotId,
                                                                                           traitDataKey.TraitName,
                                                                                           adjustedRepId
                                                                                       }))
                        {
                            if (!resultSet.Read())
                            {
                                //--- create a new record
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _traitDataTableMapper.FillStringRecord(newRecord.ToSettableRecord(), plotId.Value,
                                                                         traitDataKey.TraitName, stringDataId, adjustedRepId);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }
                            else
                            {
                                //--- update the string id and data
                                oldStringId = _traitDataTableMapper.GetStringDataId(resultSet);
                                _traitDataTableMapper.FillStringRecord(resultSet.ToSettableRecord(), stringDataId);
                            }

                            UpdateResultSet(resultSet);
                        }
                    }

                    if (oldStringId != null)
                    {
                        DeleteStringData(oldStringId.Value);
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Stores a date in a trait slot matching the specified plot key and trait.
        /// </summary>
        /// <param name="value"> The date time data to store. </param>
        /// <param name="traitDataKey"> A trait data key identifying item to store. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="traitDataKey"/> is null. </exception>
        /// <exception cref="ArgumentException"> When the plot key on the trait key is null. </exception>
        public void SaveTraitData(DateTime value, TraitDataKey traitDataKey)
        {
            if (traitDataKey == null)
            {
                throw new ArgumentNullException("traitDataKey");
            }

            if (traitDataKey.PlotKey == null)
            {
                throw new ArgumentException("The plot key on the trait data key cannot be null.");
            }

            ThrowIfOutOfRange(value);
            ThrowIfInvalidTraitType(traitDataKey.TraitName, DataType.DateTime);

            Guid? plotId = GetPlotId(traitDataKey.PlotKey);
            if (!plotId.HasValue)
            {
                Plot newPlot = new Plot(traitDataKey.PlotKey) {Status = PlotStatus.None};
                SavePlot(newPlot);

                //--- Set again to return the id of the new plot.
                plotId = GetPlotId(traitDataKey.PlotKey);

                if (!plotId.HasValue)
                {
                    throw new StorageException(string.Format(CultureInfo.InvariantCulture,
                                                             "A record for plot {0},{1} could not be created.",
                                                             traitDataKey.PlotKey.PlotRange,
                                                             traitDataKey.PlotKey.PlotRow));
                }
            }

            DateTime adjustedRepId = GetAdjustedRepId(traitDataKey.RepetitiveId);

            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command,
                                                                                   TraitDataTableMapper.TableName,
                                                                                   TraitDataTableMapper.PrimaryKey,
                                                                                   new object[]
                                                                                       {
                                                                                           plotId,
                                                                                           traitDataKey.TraitName,
                                                                                           adjustedRepId
                                                                                       }))
                        {
                            if (!resultSet.Read())
                            {
                                //--- create a new record
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _traitDataTableMapper.FillDateTimeRecord(newRecord.ToSettableRecord(), plotId.Value,
                                                                         traitDataKey.TraitName, value, adjustedRepId);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }
                            else
                            {
                                _traitDataTableMapper.FillDateTimeRecord(resultSet.ToSettableRecord(), value);
                            }

                            UpdateResultSet(resultSet);
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Stores a double in a trait slot matching the specified plot key and trait.
        /// </summary>
        /// <param name="value"> The double data to store. </param>
        /// <param name="traitDataKey"> A trait data key identifying item to store. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="traitDataKey"/> is null. </exception>
        /// <exception cref="ArgumentException"> When the plot key on the trait key is null. </exception>
        public void SaveTraitData(double value, TraitDataKey traitDataKey)
        {
            if (traitDataKey == null)
            {
                throw new ArgumentNullException("traitDataKey");
            }

            if (traitDataKey.PlotKey == null)
            {
                throw new ArgumentException("The plot key on the trait data key cannot be null.");
            }

            ThrowIfInvalidTraitType(traitDataKey.TraitName, DataType.Float);

            Guid? plotId = GetPlotId(traitDataKey.PlotKey);
            if (!plotId.HasValue)
            {
                Plot newPlot = new Plot(traitDataKey.PlotKey) {Status = PlotStatus.None};
                SavePlot(newPlot);

                //--- Set again to return the id of the new plot.
                plotId = GetPlotId(traitDataKey.PlotKey);

                if (!plotId.HasValue)
                {
                    throw new StorageException(string.Format(CultureInfo.InvariantCulture,
                                                             "A record for plot {0},{1} could not be created.",
                                                             traitDataKey.PlotKey.PlotRange,
                                                             traitDataKey.PlotKey.PlotRow));
                }
            }

            DateTime adjustedRepId = GetAdjustedRepId(traitDataKey.RepetitiveId);

            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command,
                                                                                   TraitDataTableMapper.TableName,
                                                                                   TraitDataTableMapper.PrimaryKey,
                                                                                   new object[]
                                                                                       {
                                                                                           plotId,
                                                                                           traitDataKey.TraitName,
                                                                                           adjustedRepId
                                                                                       }))
                        {
                            if (!resultSet.Read())
                            {
                                //--- create a new record
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _traitDataTableMapper.FillDecimalRecord(newRecord.ToSettableRecord(), plotId.Value,
                                                                        traitDataKey.TraitName, value, adjustedRepId);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }
                            else
                            {
                                _traitDataTableMapper.FillDecimalRecord(resultSet.ToSettableRecord(), value);
                            }

                            UpdateResultSet(resultSet);
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Stores an integer in a trait slot matching the specified plot key and trait.
        /// </summary>
        /// <param name="value"> The integer data to store. </param>
        /// <param name="traitDataKey"> A trait data key identifying item to store. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="traitDataKey"/> is null. </exception>
        /// <exception cref="ArgumentException"> When the plot key on the trait key is null. </exception>
        public void SaveTraitData(int value, TraitDataKey traitDataKey)
        {
            if (traitDataKey == null)
            {
                throw new ArgumentNullException("traitDataKey");
            }

            if (traitDataKey.PlotKey == null)
            {
                throw new ArgumentException("The plot key on the trait data key cannot be null.");
            }

            ThrowIfInvalidTraitType(traitDataKey.TraitName, DataType.Int);

            Guid? plotId = GetPlotId(traitDataKey.PlotKey);
            if (!plotId.HasValue)
            {
                Plot newPlot = new Plot(traitDataKey.PlotKey) {Status = PlotStatus.None};
                SavePlot(newPlot);

                //--- Set again to return the id of the new plot.
                plotId = GetPlotId(traitDataKey.PlotKey);

                if (!plotId.HasValue)
                {
                    throw new StorageException(string.Format(CultureInfo.InvariantCulture,
                                                             "A record for plot {0},{1} could not be created.",
                                                             traitDataKey.PlotKey.PlotRange,
                                                             traitDataKey.PlotKey.PlotRow));
                }
            }

            DateTime adjustedRepId = GetAdjustedRepId(traitDataKey.RepetitiveId);

            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command,
                                                                                   TraitDataTableMapper.TableName,
                                                                                   TraitDataTableMapper.PrimaryKey,
                                                                                   new object[]
                                                                                       {
                                                                                           plotId,
                                                                                           traitDataKey.TraitName,
                                                                                           adjustedRepId
                                                                                       }))
                        {
                            if (!resultSet.Read())
                            {
                                //--- create a new record
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _traitDataTableMapper.FillNumericRecord(newRecord.ToSettableRecord(), plotId.Value,
                                                                        traitDataKey.TraitName, value, adjustedRepId);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }
                            else
                            {
                                _traitDataTableMapper.FillNumericRecord(resultSet.ToSettableRecord(), value);
                            }

                            UpdateResultSet(resultSet);
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Convenience method to save weight data.
        /// </summary>
        /// <param name="value"> The weight value to save. </param>
        /// <param name="plotKey"> A plot key identifying the plot the data belongs to. </param>
        public void SaveWeightData(double value, PlotKey plotKey)
        {
            SaveWeightData(value, plotKey, null);
        }

        /// <summary>
        /// Convenience method to save weight data.
        /// </summary>
        /// <param name="value"> The weight value to save. </param>
        /// <param name="plotKey"> A plot key identifying the plot the data belongs to. </param>
        /// <param name="repetitiveId"> The repetitive id to save the data on. </param>
        public void SaveWeightData(double value, PlotKey plotKey, DateTime? repetitiveId)
        {
            if (!HasTrait("Weight"))
            {
                SaveTrait(ReservedTraits.WeightTrait);
            }
            SaveTraitData(value, new TraitDataKey("Weight", repetitiveId, plotKey));
        }

        /// <summary>
        /// Sets the current collection mode.
        /// </summary>
        /// <param name="collectionMode"> The <see cref="CollectionMode"/> to set. Or a NULL reference to clear it. </param>
        public void SetCurrentCollectionMode(CollectionMode? collectionMode)
        {
            Action action = () =>
                {
                    using (SqlCeCommand command = GetCommand())
                    {
                        using (SqlCeResultSet resultSet = GetResultSetForTable(command,
                                                                                   CollectionInfoTableMapper.TableName))
                        {
                            if (!resultSet.Read())
                            {
                                SqlCeUpdatableRecord editableRecord = GetUpdatableRecord(resultSet);
                                InsertUpdatableRecord(resultSet, editableRecord);
                            }

                            _collectionInfoTableMapper.SetCollectionMode(resultSet.ToSettableRecord(), collectionMode);
                            UpdateResultSet(resultSet);
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Sets the current <see cref="MoistureCurve"/> for the <see cref="IMap"/>.
        /// </summary>
        /// <param name="moistureCurveName"> The name of the moisture curve to set  or a null reference to clear the <see cref="MoistureCurve"/>.  </param>
        public void SetCurrentMoistureCurveName(string moistureCurveName)
        {
            Action action = () =>
                {
                    using (SqlCeCommand command = GetCommand())
                    {
                        using (SqlCeResultSet resultSet = GetResultSetForTable(command,
                                                                                   CollectionInfoTableMapper.TableName))
                        {
                            if (!resultSet.Read())
                            {
                                SqlCeUpdatableRecord editableRecord = GetUpdatableRecord(resultSet);
                                InsertUpdatableRecord(resultSet, editableRecord);
                            }

                            _collectionInfoTableMapper.SetMoistureCurveName(resultSet.ToSettableRecord(),
                                                                         moistureCurveName);
                            UpdateResultSet(resultSet);
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Sets the current navigation.
        /// </summary>
        /// <param name="navigationName"> A navigation name to set as the current navigation or a null reference to clear it. </param>
        public void SetCurrentNavigation(string navigationName)
        {
            Action action = () =>
                {
                    using (SqlCeCommand command = GetCommand())
                    {
                        using (SqlCeResultSet resultSet = GetResultSetForTable(command,
                                                                                   CollectionInfoTableMapper.TableName))
                        {
                            if (!resultSet.Read())
                            {
                                SqlCeUpdatableRecord editableRecord = GetUpdatableRecord(resultSet);
                                InsertUpdatableRecord(resultSet, editableRecord);
                            }

                            _collectionInfoTableMapper.SetNavigationName(resultSet.ToSettableRecord(), navigationName);
                            UpdateResultSet(resultSet);
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Sets the current <see cref="SubMapInfo"/> by name for the <see cref="IMap"/>.
        /// </summary>
        /// <param name="navigationName"> The name of the <see cref="SubMapInfo"/> to set as the current sub map or a null reference to clear .  </param>
        public void SetCurrentSubNavigation(string navigationName)
        {
            Action action = () =>
                {
                    using (SqlCeCommand command = GetCommand())
                    {
                        using (SqlCeResultSet resultSet = GetResultSetForTable(command,
                                                                                   CollectionInfoTableMapper.TableName))
                        {
                            if (!resultSet.Read())
                            {
                                SqlCeUpdatableRecord editableRecord = GetUpdatableRecord(resultSet);
                                InsertUpdatableRecord(resultSet, editableRecord);
                            }

                            _collectionInfoTableMapper.SetSubNavigationName(resultSet.ToSettableRecord(),
                                                                            navigationName);
                            UpdateResultSet(resultSet);
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Sets the current template.
        /// </summary>
        /// <param name="templateName"> A <see cref="Template"/> name to set as the current template or a null reference to clear the <see cref="Template"/>. </param>
        public void SetCurrentTemplateName(string templateName)
        {
            Action action = () =>
                {
                    using (SqlCeCommand command = GetCommand())
                    {
                        using (SqlCeResultSet resultSet = GetResultSetForTable(command,
                                                                                   CollectionInfoTableMapper.TableName))
                        {
                            if (!resultSet.Read())
                            {
                                SqlCeUpdatableRecord editableRecord = GetUpdatableRecord(resultSet);
                                InsertUpdatableRecord(resultSet, editableRecord);
                            }

                            _collectionInfoTableMapper.SetTemplateName(resultSet.ToSettableRecord(), templateName);
                            UpdateResultSet(resultSet);
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Sets the license.
        /// </summary>
        /// <param name="license"> The <see cref="AltaLicense"/> to set. </param>
        public void SetLicense(AltaLicense license)
        {
            if (license == null)
            {
                throw new ArgumentNullException("license");
            }

            Action action = () =>
                {
                    // Only one license row is kept; a new license overwrites it.
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetResultSetForTable(command, LicenseTableMapper.TableName))
                        {
                            if (!resultSet.Read())
                            {
                                SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                                _licenseTableMapper.FillRecord(newRecord.ToSettableRecord(), license);
                                InsertUpdatableRecord(resultSet, newRecord);
                            }
                            else
                            {
                                _licenseTableMapper.FillRecord(resultSet.ToSettableRecord(), license);
                            }

                            UpdateResultSet(resultSet);
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Sets the observer number on a plot.
        /// </summary>
        /// <param name="plot"> The <see cref="Plot"/> to set the observer number on. </param>
        /// <param name="observer"> The observer number to set. </param>
        /// <exception cref="StorageException"> Thrown when the specified plot does not exist. Plots need to saved before setting sequence numbers. </exception>
        public void SetObserverForPlot(Plot plot, int observer)
        {
            Action action = () =>
                {
                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command, PlotTableMapper.TableName,
                                                                                   PlotTableMapper.PlotPositionIndex,
                                                                                   new object[]
                                                                                       {
                                                                                           plot.Key.PlotRange,
                                                                                           plot.Key.PlotRow,
                                                                                           plot.Key.PlotSubRange,
                                                                                           plot.Key.PlotSubRow
                                                                                       }))
                        {
                            if (resultSet.Read())
                            {
                                _plotTableMapper.SetObserver(resultSet.ToSettableRecord(), observer);
                                UpdateResultSet(resultSet);
                                // The plot object changes only after the row has been written.
                                plot.Observer = observer;
                            }
                            else
                            {
                                throw new StorageException("Unable to set the sequence number. A plot wit the specified key does not exist.");
                            }
                        }
                    }
                };

            ExecuteInTransaction(action);
        }


        /// <summary>
        /// Sets the <see cref="Plot"/> sequence numbers.
        /// </summary>
        /// <param name="plot"> The <see cref="Plot"/> to set the sequence numbers on. </param>
        /// <param name="navigationOrder"> The <see cref="NavigationOrder"/> to assign the sequence number to. </param>
        /// <exception cref="StorageException"> Thrown when the specified plot does not exist. Plots need to saved before setting sequence numbers. </exception>
        /// <exception cref="ArgumentOutOfRangeException"> When the <paramref name="navigationOrder"/> is not recognized. </exception>
        public void SetSequenceNumber(Plot plot, NavigationOrder navigationOrder)
        {
            // The counter in CollectionInfo is incremented and saved first. The plot then gets
            // that new value, so sequence numbers only ever rise and are never reused while the
            // counter stays.
            Action action = () =>
                {
                    int sequenceNumber;

                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetResultSetForTable(command,
                                                                                   CollectionInfoTableMapper.TableName))
                        {
                            if (!resultSet.Read())
                            {
                                SqlCeUpdatableRecord editableRecord = GetUpdatableRecord(resultSet);
                                InsertUpdatableRecord(resultSet, editableRecord);
                            }

                            switch (navigationOrder)
                            {
                                case NavigationOrder.NoteTaking:
                                    // The next number is the last number used plus one. For
                                    // example, a stored 41 gives the plot 42, and 42 becomes the
                                    // new last value.
                                    sequenceNumber = _collectionInfoTableMapper.GetNoteTakingSequenceNumber(resultSet)
                                                     + 1;
                                    _collectionInfoTableMapper.SetNoteTakingSequenceNumber(resultSet.ToSettableRecord(),
                                                                                           sequenceNumber);
                                    break;
                                case NavigationOrder.Harvest:
                                    sequenceNumber = _collectionInfoTableMapper.GetHarvestSequenceNumber(resultSet) + 1;
                                    _collectionInfoTableMapper.SetHarvestSequenceNumber(resultSet.ToSettableRecord(),
                                                                                        sequenceNumber);
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException("navigationOrder");
                            }

                            UpdateResultSet(resultSet);
                        }
                    }

                    using (SqlCeCommand command = GetTableDirectCommand())
                    {
                        using (SqlCeResultSet resultSet = GetMatchingResultSet(command, PlotTableMapper.TableName,
                                                                                   PlotTableMapper.PlotPositionIndex,
                                                                                   new object[]
                                                                                       {
                                                                                           plot.Key.PlotRange,
                                                                                           plot.Key.PlotRow,
                                                                                           plot.Key.PlotSubRange,
                                                                                           plot.Key.PlotSubRow
                                                                                       }))
                        {
                            if (resultSet.Read())
                            {
                                switch (navigationOrder)
                                {
                                    case NavigationOrder.NoteTaking:
                                        _plotTableMapper.SetNoteTakingSequenceNumber(resultSet.ToSettableRecord(),
                                                                                     sequenceNumber);
                                        UpdateResultSet(resultSet);
                                        plot.NoteTakingSequenceNumber = sequenceNumber;
                                        break;
                                    case NavigationOrder.Harvest:
                                        _plotTableMapper.SetHarvestSequenceNumber(resultSet.ToSettableRecord(),
                                                                                  sequenceNumber);
                                        UpdateResultSet(resultSet);
                                        plot.HarvestSequenceNumber = sequenceNumber;
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException("navigationOrder");
                                }
                            }
                            else
                            {
                                // This throw happens inside the transaction, so the counter
                                // increment made above is not kept when the plot does not exist.
                                throw new StorageException("Unable to set the sequence number. A plot wit the specified key does not exist.");
                            }
                        }
                    }
                };

            ExecuteInTransaction(action);
        }

        /// <summary>
        /// Updates the to latest map info.
        /// </summary>
        /// <param name="mapInfo"> The current map info. </param>
        /// <exception cref="ArgumentNullException"> When the <paramref name="mapInfo"/> is null. </exception>
        public void UpdateMapInfo(MapInfo mapInfo)
        {
            if (mapInfo == null)
            {
                throw new ArgumentNullException("mapInfo");
            }

            // This method does not run inside ExecuteInTransaction.
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetResultSetForTable(command, MapInfoTableMapper.TableName))
                {
                    if (!resultSet.Read())
                    {
                        SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                        _mapInfoTableMapper.FillRecord(newRecord.ToSettableRecord(), mapInfo);
                        InsertUpdatableRecord(resultSet, newRecord);
                    }
                    else
                    {
                        _mapInfoTableMapper.FillRecord(resultSet.ToSettableRecord(), mapInfo);
                    }

                    UpdateResultSet(resultSet);
                }
            }
        }

        /// <summary>
        /// Returns the executed plot navigations.
        /// </summary>
        /// <returns> A list of executed navigations. </returns>
        public IList<ExecutedNavigationData> GetExecutedNavigations()
        {
            return ReservedNavigation.GetExecutedNavigations(this);
        }

        public void AddOrUpdateExecutedNavigation(ExecutedNavigationData executedNavigationData)
        {
            ReservedNavigation.AddOrUpdateExecutedNavigation(this, executedNavigationData);
        }

        /// <summary>
        /// Removes references to managed fields from memory.
        /// </summary>
        protected override void DisposeManagedFields()
        {
            // The cached plot ids belong to this database file, so they are dropped when it is
            // disposed.
            lock (_plotKeyMapLock)
            {
                _plotKeyMap.Clear();
            }

            base.DisposeManagedFields();
        }

        /// <summary>
        /// Gets available database schema updates.
        /// </summary>
        /// <returns> A list of schema updates. </returns>
        protected override SchemaUpdateList GetAvailableUpdates()
        {
            return new SchemaUpdateList
                {
                    SchemaUpdates = new List<SchemaUpdate>
                        {
                            new SchemaUpdate(new SchemaVersion(1, 0), new SchemaVersion(1, 1),
                                             Properties.DatabaseResource.Map1_1),
                            new SchemaUpdate(new SchemaVersion(1, 1), new SchemaVersion(1, 2),
                                             Properties.DatabaseResource.Map1_2),
                            new SchemaUpdate(new SchemaVersion(1, 2), new SchemaVersion(1, 3),
                                             Properties.DatabaseResource.Map1_3),
                            new SchemaUpdate(new SchemaVersion(1, 3), new SchemaVersion(1, 4),
                                             Properties.DatabaseResource.Map1_4),
                            new SchemaUpdate(new SchemaVersion(1, 4), new SchemaVersion(1, 5),
                                             Properties.DatabaseResource.Map1_5),
                            new SchemaUpdate(new SchemaVersion(1, 5), new SchemaVersion(1, 6),
                                             Properties.DatabaseResource.Map1_6),
                            new SchemaUpdate(new SchemaVersion(1, 6), new SchemaVersion(1, 7),
                                             Properties.DatabaseResource.Map1_7),
                        }
                };
        }

        void IMapStorage.Open()
        {
            base.Open();
        }

        /// <summary>
        /// Called after the schema has been loaded to potentially verify and update tables.
        /// </summary>
        protected override void VerifyTables()
        {
            // Pending schema updates are applied when the tables are verified.
            if (CanUpdate())
            {
                Update();
            }
        }

        /// <summary>
        /// Clears all template data.
        /// </summary>
        /// <param name="templateName"> The name of the template to clear. </param>
        private void ClearTemplate(string templateName)
        {
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, TraitTemplateLinkTableMapper.TableName,
                                                                           TraitTemplateLinkTableMapper.
                                                                               TemplateNameIndex,
                                                                           new object[] {templateName}))
                {
                    while (resultSet.Read())
                    {
                        DeleteRecord(resultSet);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes string data found at the specified ID.
        /// This method will follow the chain of string data id's.
        /// </summary>
        /// <param name="stringDataId"> The string data id to delete. </param>
        private void DeleteStringData(Guid stringDataId)
        {
            // Walks the same chain as GetString, reading each record's NextId before deleting it,
            // so the link is not lost along with the row.
            Guid? newStringDataId = stringDataId;
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (
                    SqlCeResultSet resultSet = GetUpdatableScrollableResultSet(command, StringDataTableMapper.TableName,
                                                                                   StringDataTableMapper.PrimaryKey))
                {
                    while (newStringDataId.HasValue)
                    {
                        if (SeekReaderToMatchingRow(resultSet, newStringDataId))
                        {
                            resultSet.Read();
                            // The next id must be read before DeleteRecord removes the current
                            // row.
                            newStringDataId = _stringDataTableMapper.GetNextId(resultSet);
                            DeleteRecord(resultSet);
                            continue;
                        }

                        newStringDataId = null;
                    }
                }
            }
        }

        /// <summary>
        /// Fills in the template traits for the specified template.
        /// </summary>
        /// <param name="template"> The <see cref="Template"/> to fill. </param>
        /// <param name="traits"> A collection of traits linked to the template. </param>
        private void FillTemplateTraits(Template template, List<Trait> traits)
        {
            // Device traits become data sources together with the dependency traits found among
            // this template's traits. Dependencies not linked to the template are dropped.
            IEnumerable<Trait> deviceTraits = from t in traits
                                              where t.DataSource == TraitDataSource.Device
                                              select t;

            foreach (Trait deviceTrait in deviceTraits)
            {
                List<Trait> dependencyTraits =
                    (from dependency in GetDependencyTraitNames(deviceTrait.Name)
                     select traits.Find(t => t.Name == dependency)).Where(dependencyTrait => dependencyTrait != null)
                        .ToList();
                template.DataSources.Add(deviceTrait, dependencyTraits);
            }

            // Hidden manual traits are left out of CustomTraits.
            IEnumerable<Trait> manualTraits = from t in traits
                                              where (t.DataSource == TraitDataSource.Keyboard) && (!t.Hidden)
                                              select t;
            foreach (Trait manualTrait in manualTraits)
            {
                template.CustomTraits.Add(manualTrait);
            }
        }

        /// <summary>
        /// Gets a repetitive id that matches a time value rounded down .
        /// </summary>
        /// <param name="repId"> A repetitive id value to round down. </param>
        /// <returns> A date time corresponding to the specified date but rounded down to the nearest day. </returns>
        private DateTime GetAdjustedRepId(DateTime? repId)
        {
            // Non-repetitive data is keyed by the mapper's NullRepetitiveId rather than by a
            // database null. The primary-key seek always needs a concrete DateTime.
            if (!repId.HasValue)
            {
                return TraitDataTableMapper.NullRepetitiveId;
            }

            // Only the date part is kept, so all readings taken on the same day share one key. For
            // example, 14:35 and 09:10 on the same day both map to that day at midnight.
            return repId.Value.Date;
        }

        private string[] GetCachedCustomTraits()
        {
            lock (_customTraitsCacheLock)
            {
                // The list of manual traits is built once and kept until SaveTrait or DeleteTrait
                // clear it.
                return _customTraits ??
                       (_customTraits =
                        (from t in GetAllTraits() where t.DataSource == TraitDataSource.Keyboard select t.Name).ToArray());
            }
        }

        /// <summary>
        /// Gets a specific <see cref="CycleData"/> from a <see cref="SqlCeResultSet"/>.
        /// </summary>
        /// <param name="resultSet"> The <see cref="SqlCeResultSet"/> to get the cycle data from. </param>
        /// <param name="traitDataKey"> A trait data key identifying the plot and trait the cycle data belongs to. </param>
        /// <param name="dataType"> The type of data on the <see cref="SqlCeResultSet"/>. </param>
        /// <returns> The <see cref="TraitData"/> for the cycle data on the result set. </returns>
        /// <exception cref="ArgumentOutOfRangeException"> When the <see cref="DataType"/> is not recognized. </exception>
        private TraitData GetCycleData(SqlCeResultSet resultSet, TraitDataKey traitDataKey, DataType dataType)
        {
            TraitData traitData;
            switch (dataType)
            {
                case DataType.Int:
                    int intValue = _cycleDataTableMapper.GetNumericData(resultSet);
                    traitData = TraitData.Create(traitDataKey.PlotKey, traitDataKey.TraitName, traitDataKey.RepetitiveId,
                                                 intValue);
                    break;
                case DataType.Float:
                    double decimalValue = _cycleDataTableMapper.GetDecimalData(resultSet);
                    traitData = TraitData.Create(traitDataKey.PlotKey, traitDataKey.TraitName, traitDataKey.RepetitiveId,
                                                 decimalValue);
                    break;
                case DataType.DateTime:
                    DateTime dateTimeValue = _cycleDataTableMapper.GetDateData(resultSet);
                    traitData = TraitData.Create(traitDataKey.PlotKey, traitDataKey.TraitName, traitDataKey.RepetitiveId,
                                                 dateTimeValue);
                    break;
                case DataType.String:
                    string stringValue = string.Empty;
                    Guid? stringDataId = _cycleDataTableMapper.GetStringDataId(resultSet);
                        Task.Factory.StartNew(() => stringValue = GetString(stringDataId)).Wait();
                    traitData = TraitData.Create(traitDataKey.PlotKey, traitDataKey.TraitName, traitDataKey.RepetitiveId,
                                                 stringValue);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // A stored timestamp replaces the one TraitData.Create assigns.
            DateTime? timeStamp = _cycleDataTableMapper.GetTimeStamp(resultSet);
            if (timeStamp != null)
            {
                traitData.OverrideTimeStamp(timeStamp.Value);
            }

            return traitData;
        }

        private IEnumerable<string> GetDependencyTraitNames(string deviceTrait)
        {
            List<string> dependencyTraits = new List<string>();

            using (SqlCeCommand command = GetCommand())
            {
                // The table and index names are given as literals here rather than through the
                // mapper constants.
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, "TraitDependencies",
                                                                           "IDX_TraitDependencies_TraitName",
                                                                           new object[] {deviceTrait}))
                {
                    while (resultSet.Read())
                    {
                        dependencyTraits.Add(_traitDependenciesTableMapper.GetDependencyTraitName(resultSet));
                    }
                }
            }

            return dependencyTraits;
        }

        /// <summary>
        /// Gets <see cref="IdentifierData"/> from a <see cref="SqlCeResultSet"/>.
        /// </summary>
        /// <param name="resultSet"> The <see cref="SqlCeResultSet"/> to get the trait data from.. </param>
        /// <param name="identifierDataKey"> An identifier data key identifying the plot and identifier the trait data belongs to. </param>
        /// <param name="dataType"> The type of data on the <see cref="SqlCeResultSet"/>. </param>
        /// <returns> The <see cref="IdentifierData"/> from the result set. </returns>
        /// <exception cref="ArgumentOutOfRangeException"> When the <see cref="DataType"/> is not recognized. </exception>
        private IdentifierData GetIdentifierData(SqlCeResultSet resultSet, IdentifierDataKey identifierDataKey,
                                                 DataType dataType)
        {
            object data;
            switch (dataType)
            {
                case DataType.Int:
                    data = _identifierDataTableMapper.GetNumericData(resultSet);
                    break;
                case DataType.Float:
                    data = _identifierDataTableMapper.GetDecimalData(resultSet);
                    break;
                case DataType.DateTime:
                    data = _identifierDataTableMapper.GetDateData(resultSet);
                    break;
                case DataType.String:
                    string stringValue = string.Empty;
                    Guid? stringDataId = _identifierDataTableMapper.GetStringDataId(resultSet);
                        Task.Factory.StartNew(() => stringValue = GetString(stringDataId)).Wait();
                    data = stringValue;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return new IdentifierData(identifierDataKey, data, dataType);
        }

        /// <summary>
        /// Gets a <see cref="DataType"/> for the specified identifier.
        /// </summary>
        /// <param name="identifierName"> The name of the identifier to get the type of data for. </param>
        /// <returns> A <see cref="DataType"/> matching the type of data store for the specified identifier or NULL if the identifier does not exist. </returns>
        private DataType? GetIdentifierType(string identifierName)
        {
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, IdentifierTableMapper.TableName,
                                                                           IdentifierTableMapper.PrimaryKey,
                                                                           new object[] {identifierName}))
                {
                    return resultSet.Read() ? _identifierTableMapper.GetIdentifierType(resultSet) : (DataType?) null;
                }
            }
        }

        /// <summary>
        /// Gets the plot id for the given plot key.
        /// </summary>
        /// <param name="plotKey"> A plot key. </param>
        /// <returns> A unique identifier. </returns>
        private Guid? GetPlotId(PlotKey plotKey)
        {
            // The whole lookup runs under the lock, so a cache miss and the following insert into
            // the map happen as one step.
            lock (_plotKeyMapLock)
            {
                if (_plotKeyMap.ContainsKey(plotKey))
                {
                    return _plotKeyMap[plotKey];
                }
                using (SqlCeCommand command = GetTableDirectCommand())
                {
                    using (SqlCeResultSet resultSet = GetMatchingResultSet(command, PlotTableMapper.TableName,
                                                                               PlotTableMapper.PlotPositionIndex,
                                                                               new object[]
                                                                                       {
                                                                                           plotKey.PlotRange, plotKey.PlotRow,
                                                                                           plotKey.PlotSubRange,
                                                                                           plotKey.PlotSubRow
                                                                                       }))
                    {
                        if (!resultSet.Read())
                        {
                            return null;
                        }

                        // A found id is cached. A missing plot is not cached (the method returns
                        // null before this), so a plot created later will still be found.
                        Guid? plotId = _plotTableMapper.GetPlotId(resultSet);
                        _plotKeyMap.Add(plotKey, plotId);
                        return plotId;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a plot key for the given plot id.
        /// </summary>
        /// <param name="plotId"> A plot id. </param>
        /// <returns> The plot key of the plot matching the plot id. </returns>
        private PlotKey GetPlotKey(Guid plotId)
        {
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, PlotTableMapper.TableName,
                                                                           PlotTableMapper.PrimaryKey,
                                                                           new object[] {plotId}))
                {
                    if (resultSet.Read())
                    {
                        return _plotTableMapper.GetPlotKey(resultSet);
                    }
                    throw new StorageException("A plot matching the specified plot id does not exist.");
                }
            }
        }

        /// <summary>
        /// Gets data found at a given <see cref="SqlCeResultSet"/>.
        /// </summary>
        /// <param name="stringDataId"> The string data id to get. </param>
        /// <returns> A concatenated string of the string data. </returns>
        private string GetString(Guid? stringDataId)
        {
            // A null id stands for "no string stored" and maps to an empty string.
            if (!stringDataId.HasValue)
            {
                return string.Empty;
            }

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetUpdatableScrollableResultSet(command,
                                                                                      StringDataTableMapper.TableName,
                                                                                      StringDataTableMapper.PrimaryKey))
                {
                    return GetString(stringDataId, resultSet);
                }
            }
        }

        /// <summary>
        /// Gets data found at a given <see cref="SqlCeResultSet"/>.
        /// </summary>
        /// <param name="stringDataId"> The string data id to get. </param>
        /// <param name="resultSet"> The <see cref="SqlCeResultSet"/> to find the data in. </param>
        /// <returns> A concatenated string of the string data. </returns>
        private string GetString(Guid? stringDataId, SqlCeResultSet resultSet)
        {
            // Follows the NextId links from the head record, joining the slices in chain order.
            // For example, a head of 200 characters and a tail of 50 characters rebuild a
            // 250-character string.
            StringBuilder builder = new StringBuilder();
            Guid? newStringDataId = stringDataId;
            while (newStringDataId.HasValue)
            {
                // A missing record ends the walk. Whatever slices were found up to that point are
                // returned.
                if (SeekReaderToMatchingRow(resultSet, newStringDataId))
                {
                    resultSet.Read();
                    newStringDataId = _stringDataTableMapper.GetNextId(resultSet);
                    builder.Append(_stringDataTableMapper.GetStringData(resultSet));
                    continue;
                }

                newStringDataId = null;
            }

            return builder.ToString();
        }

        /// <summary>
        /// Gets the trait names for the specified template.
        /// </summary>
        /// <param name="templateName"> The name of the template to get the traits for. </param>
        /// <returns> A collection of traits. </returns>
        private List<Trait> GetTemplateTraits(string templateName)
        {
            List<Trait> traitList = new List<Trait>();
            IList<string> traitNames;
            using (SqlCeCommand command = GetCommand())
            {
                traitNames = _traitTemplateLinkTableMapper.GetTraitNamesForTemplate(command, templateName);
            }

            if (traitNames != null)
            {
                // Each name is looked up again. A name with no Trait row adds null to the list.
                traitList.AddRange(traitNames.Select(GetTrait));
            }

            return traitList;
        }

        /// <summary>
        /// Gets <see cref="TraitData"/> from a <see cref="SqlCeResultSet"/>.
        /// </summary>
        /// <param name="resultSet"> The <see cref="SqlCeResultSet"/> to get the trait data from.. </param>
        /// <param name="traitDataKey"> A trait data key identifying the plot and trait the trait data belongs to. </param>
        /// <param name="dataType"> The type of data on the <see cref="SqlCeResultSet"/>. </param>
        /// <returns> The <see cref="TraitData"/> from the result set. </returns>
        /// <exception cref="ArgumentOutOfRangeException"> When the <see cref="DataType"/> is not recognized. </exception>
        private TraitData GetTraitData(SqlCeResultSet resultSet, TraitDataKey traitDataKey, DataType dataType)
        {
            TraitData traitData;
            switch (dataType)
            {
                case DataType.Int:
                    int intValue = _traitDataTableMapper.GetNumericData(resultSet);
                    traitData = TraitData.Create(traitDataKey.PlotKey, traitDataKey.TraitName, traitDataKey.RepetitiveId,
                                                 intValue);
                    break;
                case DataType.Float:
                    double decimalValue = _traitDataTableMapper.GetDecimalData(resultSet);
                    traitData = TraitData.Create(traitDataKey.PlotKey, traitDataKey.TraitName, traitDataKey.RepetitiveId,
                                                 decimalValue);
                    break;
                case DataType.DateTime:
                    DateTime dateTimeValue = _traitDataTableMapper.GetDateData(resultSet);
                    traitData = TraitData.Create(traitDataKey.PlotKey, traitDataKey.TraitName, traitDataKey.RepetitiveId,
                                                 dateTimeValue);
                    break;
                case DataType.String:
                    string stringValue = string.Empty;
                    Guid? stringDataId = _traitDataTableMapper.GetStringDataId(resultSet);
                        Task.Factory.StartNew(() => stringValue = GetString(stringDataId)).Wait();
                    traitData = TraitData.Create(traitDataKey.PlotKey, traitDataKey.TraitName, traitDataKey.RepetitiveId,
                                                 stringValue);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            DateTime? timeStamp = _traitDataTableMapper.GetTimeStamp(resultSet);
            if (timeStamp != null)
            {
                traitData.OverrideTimeStamp(timeStamp.Value);
            }

            // The export flag is copied so exported data is not offered for export again.
            if (_traitDataTableMapper.IsExported(resultSet))
            {
                traitData.MarkAsExported();
            }

            return traitData;
        }

        /// <summary>
        /// Gets the trait data type for a specific trait.
        /// </summary>
        /// <param name="traitName"> The name of the trait to get the type of data for. </param>
        /// <returns> A <see cref="DataType"/> matching the data type of the specified trait or a NULL reference if the trait does not exist. </returns>
        private DataType? GetTraitType(string traitName)
        {
            // The type map is filled on first use and never cleared, even when a trait is saved or
            // deleted.
            lock (_traitTypeMapLock)
            {
                if (_traitTypeMap.ContainsKey(traitName))
                {
                    return _traitTypeMap[traitName];
                }
                using (SqlCeCommand command = GetTableDirectCommand())
                {
                    using (SqlCeResultSet resultSet = GetMatchingResultSet(command, TraitTableMapper.TableName,
                                                                               TraitTableMapper.PrimaryKey,
                                                                               new object[] {traitName}))
                    {
                        if (!resultSet.Read())
                        {
                            return null;
                        }

                        DataType dataType = _traitTableMapper.GetTraitType(resultSet);

                        _traitTypeMap.Add(traitName, dataType);
                        return dataType;
                    }
                }
            }
        }

        /// <summary>
        /// Checks if the specified trait exists.
        /// </summary>
        /// <param name="traitName"> The name of the trait to check. </param>
        /// <returns> Whether the trait exists. </returns>
        private bool HasTrait(string traitName)
        {
            lock (_traitExistsListLock)
            {
                if (_existingTraitsList.Contains(traitName))
                {
                    return true;
                }
                using (SqlCeCommand command = GetTableDirectCommand())
                {
                    using (SqlCeResultSet resultSet = GetMatchingResultSet(command, TraitTableMapper.TableName,
                                                                               TraitTableMapper.PrimaryKey,
                                                                               new object[] {traitName}))
                    {
                        // The name is cached before the result is known.
                        _existingTraitsList.Add(traitName);
                        return resultSet.Read();
                    }
                }
            }
        }

        /// <summary>
        /// Checks if the plot has a specific trait that was filled out.
        /// </summary>
        /// <param name="plotKey"> The key identifying the plot. </param>
        /// <param name="repetitiveId"> The repetitive id to check for data on. May be NULL if the data is not reptetive. </param>
        /// <param name="traitName"> The name of the trait to check for. </param>
        /// <returns> Whether the trait is present or not. </returns>
        private bool HasTraitData(PlotKey plotKey, DateTime? repetitiveId, string traitName)
        {
            Guid? plotId = GetPlotId(plotKey);
            if (!plotId.HasValue)
            {
                return false;
            }

            DateTime? adjustedRepId = GetAdjustedRepId(repetitiveId);

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetMatchingResultSet(command, TraitDataTableMapper.TableName,
                                                                           TraitDataTableMapper.PrimaryKey,
                                                                           new object[] {plotId, traitName, adjustedRepId}))
                {
                    return resultSet.Read();
                }
            }
        }

        /// <summary>
        /// Invalidates the custom trait cache.
        /// </summary>
        private void InvalidateCustomTraits()
        {
            lock (_customTraitsCacheLock)
            {
                _customTraits = null;
            }
        }

        /// <summary>
        /// Links the specified traits to the specified device trait.
        /// </summary>
        /// <param name="deviceTrait"> The name of the device trait to link. </param>
        /// <param name="dependencyTraits"> The traits to link to the device trait. </param>
        private void LinkDependencyTraits(string deviceTrait, IEnumerable<string> dependencyTraits)
        {
            using (SqlCeCommand command = GetCommand())
            {
                using (
                    SqlCeResultSet resultSet = GetUpdatableScrollableResultSet(command,
                                                                                   "TraitDependencies",
                                                                                   "PK_TraitDependencies_Id"))
                {
                    bool wasModified = false;
                    foreach (string dependencyTrait in dependencyTraits)
                    {
                        // Pairs that already exist are skipped. Only new pairs are inserted.
                        if (!SeekReaderToMatchingRow(resultSet, deviceTrait, dependencyTrait))
                        {
                            SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                            _traitDependenciesTableMapper.FillRecord(deviceTrait, dependencyTrait,
                                                                     newRecord.ToSettableRecord());
                            InsertUpdatableRecord(resultSet, newRecord);
                            wasModified = true;
                        }
                        else
                        {
                            resultSet.Read();
                        }
                    }

                    // The result set is written back only when something was inserted.
                    if (wasModified)
                    {
                        UpdateResultSet(resultSet);
                    }
                }
            }
        }

        /// <summary>
        /// Saves string data to the database.
        /// If the string is larger than 200 characters, the string is broken up over multiple records.
        /// </summary>
        /// <param name="data"> The string data to save. </param>
        /// <returns> The <see cref="StringDataTableMapper.PrimaryKey"/> to the first record of the string data. </returns>
        private Guid? SaveStringData(string data)
        {
            // Null or empty text is not stored at all. A null id means "no string", and GetString
            // turns it back into an empty string.
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }

            // A string of 200 characters or fewer is stored as one slice; longer strings are cut
            // into 200-character slices. For example, 450 characters give Math.Ceiling(450 /
            // 200.0) = 3 slices of 200, 200 and 50 characters.
            string[] dataSlices = new[] {data};
            if (data.Length > 200)
            {
                int sliceCount = (int) Math.Ceiling(data.Length/200.0);
                dataSlices = new string[sliceCount];

                for (int index = 0, start = 0; index < sliceCount && start < data.Length; ++index, start += 200)
                {
                    int size = 200;
                    int sizeLeft = data.Length - start;
                    if (sizeLeft < 200)
                    {
                        size = sizeLeft;
                    }

                    dataSlices[index] = data.Substring(index*200, size);
                }
            }

            // Null marks the end of the chain, so the last slice written is the one whose next id
            // is null.
            Guid? nextId = null;
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetResultSetForTable(command, StringDataTableMapper.TableName))
                {
                    // Slices are inserted from last to first so each new record can point to the
                    // one written before it. The loop ends holding the id of the first slice,
                    // which is the head of the chain that readers start from.
                    for (int index = dataSlices.Length - 1; index >= 0; --index)
                    {
                        Guid newId = Guid.NewGuid();
                        SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                        _stringDataTableMapper.FillRecord(newRecord.ToSettableRecord(), newId, dataSlices[index],
                                                            nextId);
                        InsertUpdatableRecord(resultSet, newRecord);
                        nextId = newId;
                    }

                    //--- Update the table to make sure all records are physically written.
                    UpdateResultSet(resultSet);
                }
            }

            // This is the head of the chain. Callers store it in a foreign-key column and later
            // pass it to GetString or DeleteStringData.
            return nextId;
        }

        /// <summary>
        /// Saves string data to the database.
        /// If the string is larger than 200 characters, the strings are broken up over multiple records.
        /// </summary>
        /// <param name="strings"> A collection of strings to save. </param>
        /// <returns> A list of <see cref="StringDataTableMapper.PrimaryKey"/> to the first record of each string data respectively. </returns>
        private IList<Guid?> SaveStringData(IEnumerable<string> strings)
        {
            if (strings == null)
            {
                throw new ArgumentNullException("strings");
            }

            IList<Guid?> stringIdList = new List<Guid?>();
            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetResultSetForTable(command, StringDataTableMapper.TableName))
                {
                    foreach (string data in strings)
                    {
                        // A null entry still gets a null slot in the output, so positions in the
                        // returned list match positions in the input. SaveIdentifierData relies on
                        // this to pair each id with its plot.
                        if (data == null)
                        {
                            stringIdList.Add(null);
                            continue;
                        }

                        Guid? nextId = null;
                        string[] dataSlices = new[] {data};
                        if (data.Length > 200)
                        {
                            int sliceCount = (int) Math.Ceiling(data.Length/200.0);
                            dataSlices = new string[sliceCount];

                            for (int index = 0, start = 0; index < sliceCount && start < data.Length; ++index, start += 200)
                            {
                                int size = 200;
                                int sizeLeft = data.Length - start;
                                if (sizeLeft < 200)
                                {
                                    size = sizeLeft;
                                }

                                dataSlices[index] = data.Substring(index*200, size);
                            }
                        }

                        // Same tail-first insertion as the single-string overload: the last record
                        // written is the head of the chain.
                        for (int index = dataSlices.Length - 1; index >= 0; --index)
                        {
                            Guid newId = Guid.NewGuid();
                            SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                            _stringDataTableMapper.FillRecord(newRecord.ToSettableRecord(), newId,
                                                                                         dataSlices[index], nextId);
                            InsertUpdatableRecord(resultSet, newRecord);
                            nextId = newId;
                        }

                        //--- Update the table to make sure all records are physically written.
                        UpdateResultSet(resultSet);

                        // One id is added per input string, so for n strings the list always has n
                        // entries.
                        stringIdList.Add(nextId);
                    }
                }
            }

            return stringIdList;
        }

        /// <summary>
        /// Adds the specified template to the database.
        /// </summary>
        /// <param name="template"> The <see cref="Template"/> to add. </param>
        private void SetTemplate(Template template)
        {
            // Existing links are removed first, so saving a template replaces its trait list
            // instead of adding to it.
            ClearTemplate(template.Name);

            if (template.AllTraits.Count == 0)
            {
                return;
            }

            List<string> existingTraits = new List<string>();

            using (SqlCeCommand command = GetTableDirectCommand())
            {
                using (SqlCeResultSet resultSet = GetResultSetForIndex(command, TraitTemplateLinkTableMapper.TableName,
                                                                           TraitTemplateLinkTableMapper.
                                                                               TemplateNameIndex))
                {
                    foreach (KeyValuePair<Trait, IList<Trait>> pair in template.DataSources)
                    {
                        // existingTraits stops a trait from being linked twice when it is both a
                        // device trait and a dependency, or is listed more than once.
                        if (existingTraits.Contains(pair.Key.Name))
                        {
                            continue;
                        }

                        SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                        // Device traits and their dependencies are linked with position 0. Custom
                        // traits are numbered from 1 in the order given.
                        _traitTemplateLinkTableMapper.FillRecord(newRecord.ToSettableRecord(), template.Name, pair.Key.Name, 0);
                        InsertUpdatableRecord(resultSet, newRecord);
                        existingTraits.Add(pair.Key.Name);

                        foreach (Trait dependency in pair.Value)
                        {
                            if (existingTraits.Contains(dependency.Name))
                            {
                                continue;
                            }

                            newRecord = GetUpdatableRecord(resultSet);
                            _traitTemplateLinkTableMapper.FillRecord(newRecord.ToSettableRecord(), template.Name, dependency.Name, 0);
                            InsertUpdatableRecord(resultSet, newRecord);
                            existingTraits.Add(dependency.Name);
                        }
                    }

                    int index = 1;
                    foreach (Trait trait in template.CustomTraits)
                    {
                        if (existingTraits.Contains(trait.Name))
                        {
                            continue;
                        }

                        SqlCeUpdatableRecord newRecord = GetUpdatableRecord(resultSet);
                        _traitTemplateLinkTableMapper.FillRecord(newRecord.ToSettableRecord(), template.Name, trait.Name, index++);
                        InsertUpdatableRecord(resultSet, newRecord);
                        existingTraits.Add(trait.Name);
                    }

                    // The link rows are written before the device traits are saved.
                    UpdateResultSet(resultSet);

                    foreach (KeyValuePair<Trait, IList<Trait>> pair in template.DataSources)
                    {
                        SaveTrait(pair.Key);
                    }
                }
            }

            // Dependency links are added after the result set above has been closed.
            foreach (KeyValuePair<Trait, IList<Trait>> pair in template.DataSources)
            {
                LinkDependencyTraits(pair.Key.Name, from t in pair.Value select t.Name);
            }
        }

        /// <summary>
        /// Check if the specified identifier exists, and if the type matches.
        /// </summary>
        /// <param name="identifierName"> The name of the trait to check for. </param>
        /// <param name="expectedDataType"> The data type to check against. </param>
        /// <exception cref="StorageException"> When the trait does not exist or the data type does not match. </exception>
        private void ThrowIfInvalidIdentifierType(string identifierName, DataType expectedDataType)
        {
            // Identifiers report "does not exist" separately from a type mismatch.
            DataType? actualDataType = GetIdentifierType(identifierName);
            if (!actualDataType.HasValue)
            {
                throw new StorageException("The identifier does not exist.");
            }

            if (actualDataType != expectedDataType)
            {
                throw new StorageException("The data type does not match the specified identifier.");
            }
        }

        /// <summary>
        /// Check if the specified trait exists, and if the type matches.
        /// </summary>
        /// <param name="traitName"> The name of the trait to check for. </param>
        /// <param name="expectedDataType"> The data type to check against. </param>
        /// <exception cref="StorageException"> When the trait does not exist or the data type does not match. </exception>
        private void ThrowIfInvalidTraitType(string traitName, DataType expectedDataType)
        {
            DataType? actualDataType = GetTraitType(traitName);
            // A missing trait gives a null type, which never equals the expected type, so it is
            // reported as a type mismatch.
            if (actualDataType != expectedDataType)
            {
                throw new StorageException("The data type does not match the specified trait.");
            }
        }
    }
}

/*
 * Stores a field map in a SQLite file and exposes it through synchronous methods. Plots, their
 * trait and identifier values, descriptors, templates with their trait links and dependencies,
 * quick notes, sub maps and key/value settings each live in their own table. Values sit in
 * PlotData rows keyed by plot id, descriptor name, a date-only RepId and a cycle number. Every
 * call builds an async connection wrapper over one lazily opened locked connection, runs the work
 * on a dedicated scheduler and blocks on the task. BeginTransaction and CommitTransaction bracket
 * an outer transaction that DoInTransaction then joins instead of starting its own. Dispose ends
 * the object; any later call throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Devices;
using JS.Common.Data;
using JS.Common.Tasks;
using SQLite.Net;
using SQLite.Net.Async;
using SQLite.Net.Interop;
using SQLite.Net.Platform.Win32;

namespace ELBELIA.Alta.Storage.Map.SQLite
{
   /// <summary>
   /// Serves both as the map store and as the settings store. Settings are rows of the KeyValue
   /// table, and the "Current..." accessors use fixed keys in that same table.
   /// </summary>
   public class SQLiteMapDatabase : IMapStorage, IMapSettingStore
   {
      /// <summary>
      /// One platform object is shared by every instance and handed to each
      /// SQLiteConnectionWithLock opened in GetLockedConnection.
      /// </summary>
      private static readonly SQLitePlatformWin32 Platform = new SQLitePlatformWin32();

      /// <summary>
      /// Fixed keys in the KeyValue table. ClearCollectionInfo removes five of them and leaves the
      /// two sequence-number counters untouched.
      /// </summary>
      private const string CurrentCollectionModeKey = "CI_CurrentCollectionMode";
      private const string CurrentHarvestSequenceNumberKey = "CI_CurrentHarvestSequenceNumber";
      private const string CurrentMoistureCurveNameKey = "CI_CurrentMoistureCurveName";
      private const string CurrentNavigationKey = "CI_CurrentNavigation";
      private const string CurrentNoteTakingSequenceNumberKey = "CI_CurrentNoteTakingSequenceNumber";
      private const string CurrentSubNavigationKey = "CI_CurrentSubNavigation";
      private const string CurrentTemplateNameKey = "CI_CurrentTemplateName";
      /// <summary>
      /// Primary key of the single InternalMapInfo row that GetMapInfo reads and UpdateMapInfo
      /// writes.
      /// </summary>
      public const int SingleRowId = 1;

      /// <summary>
      /// Caches descriptor name to DataType, filled by GetDescriptorType. The key is the name
      /// alone, so the first lookup fixes the type for that name whether it was asked for as a
      /// trait or an identifier. Entries are only ever added, and InvalidateTraits does not touch
      /// this map.
      /// </summary>
      private readonly Dictionary<string, DataType> _descriptorTypeMap = new Dictionary<string, DataType>();
      /// <summary>
      /// Guards _connection, _disposed and _transactionEnabled. GetLockedConnection takes this lock
      /// too, and the callers that already hold it rely on C# locks being reentrant on the same
      /// thread.
      /// </summary>
      private readonly object _connectionGate = new object();
      /// <summary>
      /// The three grain gage descriptor names. HasAllGrainGageData compares the stored row count
      /// against this list's count of 3.
      /// </summary>
      private readonly List<string> _ggDescriptors = new List<string> {"Weight", "Moisture", "TestWeight"};
      private readonly string _path;
      /// <summary>
      /// Lazily filled list of all trait names. InvalidateTraits resets it to null so the next read
      /// queries the descriptors again.
      /// </summary>
      private IList<string> _allTraitDescriptors;
      /// <summary>
      /// All work from GetAsyncConnection runs on this scheduler, and so does DoInTransaction while
      /// an outer transaction is open. Dispose disposes it and sets the field to null.
      /// </summary>
      private DedicatedTaskScheduler _scheduler = new DedicatedTaskScheduler(ThreadPriority.Normal, "Map Storage Scheduler", true);
      /// <summary>
      /// Opened on first use by GetLockedConnection. Close sets it back to null, so a later call
      /// reopens the file.
      /// </summary>
      private SQLiteConnectionWithLock _connection;
      /// <summary>
      /// Lazily filled names of traits whose DataSource is Keyboard, used by HasCustomTraitData. It
      /// is reset by InvalidateTraits.
      /// </summary>
      private IList<string> _customTraitDescriptors;
      private bool _disposed;
      /// <summary>
      /// When true, DoInTransaction runs its action directly on the open connection, so the writes
      /// become part of the transaction that BeginTransaction started.
      /// </summary>
      private bool _transactionEnabled;

      /// <summary>
      /// Only validates and stores the path. No file is opened and no table is created until a
      /// method first needs the connection. A null, empty or all-whitespace path throws.
      /// </summary>
      public SQLiteMapDatabase(string path)
      {
         if (string.IsNullOrWhiteSpace(path))
         {
            throw new ArgumentNullException(nameof(path));
         }

         _path = path;
      }

      /// <summary>
      ///    Creates a database at the specified path.
      /// </summary>
      /// <param name="path">A string containing the path at which to create the new database. </param>
      /// <returns>
      ///    A new database instance.
      /// </returns>
      public static SQLiteMapDatabase Create(string path)
      {
         // The file is opened and the tables are created before the instance is returned, so the
         // caller gets a ready database.
         var database = new SQLiteMapDatabase(path);

         database.Create();

         return database;
      }

      /// <summary>
      /// Creates every table the class maps and blocks until that finishes. This opens the
      /// connection as a side effect.
      /// </summary>
      private void Create()
      {
         var connection = GetAsyncConnection();

         connection.CreateTablesAsync(
            typeof(InternalMapInfo),
            typeof(InternalTemplate),
            typeof(PlotDataDescriptor),
            typeof(TraitTemplateLink),
            typeof(PlotDataDescriptor),
            typeof(KeyValue),
            typeof(TraitDependency),
            typeof(InternalPlot),
            typeof(PlotData),
            typeof(QuickNote),
            typeof(InternalSubMapInfo),
            typeof(SubCycleData)).Wait();
      }

      /// <summary>
      /// Clears the current mode, moisture curve, navigation, sub navigation and template keys. The
      /// note-taking and harvest sequence counters survive, so numbering continues after a clear.
      /// </summary>
      public void ClearCollectionInfo()
      {
         ClearKeyValue(CurrentCollectionModeKey);
         ClearKeyValue(CurrentMoistureCurveNameKey);
         ClearKeyValue(CurrentNavigationKey);
         ClearKeyValue(CurrentSubNavigationKey);
         ClearKeyValue(CurrentTemplateNameKey);
      }

      /// <summary>
      /// The connection is fetched before the lock is taken. BEGIN is issued directly on the shared
      /// connection, and the flag then routes DoInTransaction into this transaction. Each call must
      /// be paired with CommitTransaction, which clears the flag.
      /// </summary>
      public void BeginTransaction()
      {
         var connection = GetLockedConnection();

         lock (_connectionGate)
         {
            connection.BeginTransaction();
            _transactionEnabled = true;
         }
      }

      /// <summary>
      /// Releases the file but leaves _disposed false, so the next operation opens a fresh
      /// connection through GetLockedConnection.
      /// </summary>
      public void Close()
      {
         lock (_connectionGate)
         {
            _connection.Dispose();
            _connection = null;
         }
      }

      /// <summary>
      /// Commits on the same shared connection and switches DoInTransaction back to running its own
      /// transactions.
      /// </summary>
      public void CommitTransaction()
      {
         var connection = GetLockedConnection();

         lock (_connectionGate)
         {
            connection.Commit();
            _transactionEnabled = false;
         }
      }

      /// <summary>
      ///    Compacts the database. This is irreversible.
      /// </summary>
      public void Compact()
      {
         // VACUUM rebuilds the whole file to drop free pages. It blocks until the rebuild ends.
         GetAsyncConnection().ExecuteAsync("VACUUM").Wait();
      }

      /// <summary>
      /// Deletes only the descriptor row, found by its primary key (the name). PlotData rows stored
      /// under that name are left in place, and the trait name caches are not reset because they
      /// hold traits only.
      /// </summary>
      public void DeleteIdentifier(string identifierName)
      {
         Delete<PlotDataDescriptor>(identifierName);
      }

      /// <summary>
      /// Removes the identifier's base row, the one with no RepId at the base cycle, through
      /// DeletePlotData's defaults.
      /// </summary>
      public void DeleteIdentifierData(IdentifierDataKey identifierDataKey)
      {
         var plotId = InternalPlot.GetId(identifierDataKey.PlotKey);

         DeletePlotData(plotId, identifierDataKey.IdentifierName);
      }

      public void DeleteLicense()
      {
      }

      /// <summary>
      /// Deletes only the Plot row keyed by the id derived from the key. PlotData, QuickNote and
      /// SubCycleData rows that carry the same id are not removed here.
      /// </summary>
      public void DeletePlot(PlotKey plotKey)
      {
         Delete<InternalPlot>(InternalPlot.GetId(plotKey));
      }

      /// <summary>
      /// A QuickNote's primary key is the plot id, so there is at most one note per plot.
      /// </summary>
      public void DeleteQuickNote(PlotKey plotKey)
      {
         var plotId = InternalPlot.GetId(plotKey);

         Delete<QuickNote>(plotId);
      }

      /// <summary>
      /// An empty name is rejected here, and deleting a key that has no row is a no-op.
      /// </summary>
      public void DeleteSetting(string name)
      {
         if (string.IsNullOrEmpty(name))
         {
            throw new ArgumentNullException(nameof(name));
         }

         ClearKeyValue(name);
      }

      /// <summary>
      /// Sub maps are keyed by name, so this deletes by primary key.
      /// </summary>
      public void DeleteSubMapInfo(string name)
      {
         Delete<InternalSubMapInfo>(name);
      }

      /// <summary>
      /// The links and the template row are removed in one transaction, so a failure keeps both.
      /// TraitDependency rows are left as they are.
      /// </summary>
      public void DeleteTemplate(string templateName)
      {
         DoInTransaction(connection =>
         {
            connection.Execute("DELETE FROM TraitTemplateLink WHERE TemplateName=?", templateName);
            connection.Delete<InternalTemplate>(templateName);
         });
      }

      /// <summary>
      /// The name caches are reset so HasCustomTraitData stops counting the deleted trait.
      /// _descriptorTypeMap still holds any type read earlier for this name.
      /// </summary>
      public void DeleteTrait(string traitName)
      {
         Delete<PlotDataDescriptor>(traitName);

         InvalidateTraits();
      }

      /// <summary>
      /// The key's RepetitiveId is cut to its date inside DeletePlotData, so any time of day on the
      /// same date removes the same row. Only the base cycle row is affected.
      /// </summary>
      public void DeleteTraitData(TraitDataKey traitDataKey)
      {
         var plotId = InternalPlot.GetId(traitDataKey.PlotKey);

         DeletePlotData(plotId, traitDataKey.TraitName, traitDataKey.RepetitiveId);
      }

      /// <summary>
      /// Standard dispose pattern. The finalizer is suppressed because all cleanup happens in
      /// Dispose(true).
      /// </summary>
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Returns the keys of plots whose stored string value for the identifier matches, either
      /// equal or containing the filter, ignoring case. There is no filter on cycle or RepId, so a
      /// plot holding the value in several rows appears once per matching row.
      /// </summary>
      public IList<PlotKey> FindPlotsByStringIdentifier(string identifierName, string filterValue,
         StringFilterComparison comparison)
      {
         if (string.IsNullOrEmpty(identifierName))
         {
            throw new ArgumentNullException(nameof(identifierName));
         }

         // An empty Contains filter would become "%%" and match every row, so it is refused. A
         // null Equals filter is allowed and matches empty strings.
         if (string.IsNullOrEmpty(filterValue) && comparison == StringFilterComparison.Contains)
         {
            throw new InvalidOperationException("The value cannot be null when using a contains comparison.");
         }

         // A descriptor with no stored row reports String from GetDescriptorType, so an unknown
         // identifier name passes this check and simply finds nothing.
         if (GetDescriptorType(identifierName, PlotDataDescriptor.IdentifierType) != DataType.String)
         {
            throw new StorageException("The data type does not match the specified identifier.");
         }

         var connection = GetAsyncConnection();

         string sql;
         string filterParameter;

         switch (comparison)
         {
            case StringFilterComparison.Equals:
               sql =
                  "SELECT Plot.Id AS Result FROM PlotData LEFT OUTER JOIN Plot ON PlotData.PlotId = Plot.Id WHERE PlotData.DescriptorName = ? AND PlotData.StringData = ? COLLATE NOCASE";
               filterParameter = filterValue ?? string.Empty;
               break;
            case StringFilterComparison.Contains:
               sql =
                  "SELECT Plot.Id AS Result FROM PlotData LEFT OUTER JOIN Plot ON PlotData.PlotId = Plot.Id WHERE PlotData.DescriptorName = ? AND PlotData.StringData LIKE ? COLLATE NOCASE";
               // The filter is wrapped for LIKE, so "12" becomes "%12%" and matches "A120". Any %
               // or _ inside the filter also acts as a LIKE wildcard.
               filterParameter = $"%{filterValue}%";
               break;
            default:
               throw new ArgumentOutOfRangeException(nameof(comparison));
         }

         var task = connection.QueryAsync<IntResult>(sql, new object[] {identifierName, filterParameter});
         task.Wait();

         return task.Result.Select(r => InternalPlot.GetPlotKey(r.Result)).ToList();
      }

      /// <summary>
      /// Reads the base rows (no RepId, base cycle) for all three grain gage values in one query.
      /// Each value not found stays null in the result.
      /// </summary>
      public GrainGageData GetAllGrainGageData(PlotKey plotKey)
      {
         var plotId = InternalPlot.GetId(plotKey);
         var rawData =
            GetAll<PlotData>(
               pd =>
                  pd.PlotId == plotId &&
                  (pd.DescriptorName == "Weight" || pd.DescriptorName == "Moisture" ||
                   pd.DescriptorName == "TestWeight") && pd.RepId == null && pd.Cycle == PlotData.TotalCycle);
         double? weight = null;
         double? moisture = null;
         double? testWeight = null;
         foreach (var plotData in rawData)
         {
            if ("Weight".Equals(plotData.DescriptorName))
            {
               weight = plotData.DecimalData;
            }
            else if ("TestWeight".Equals(plotData.DescriptorName))
            {
               testWeight = plotData.DecimalData;
            }
            else if ("Moisture".Equals(plotData.DescriptorName))
            {
               moisture = plotData.DecimalData;
            }
         }
            
         return new GrainGageData(weight, moisture, testWeight);
      }

      /// <summary>
      /// Returns identifiers only, sorted by SortOrder ascending. In SQLite ascending order puts
      /// NULL SortOrder values first.
      /// </summary>
      public IList<Identifier> GetAllIdentifiers()
      {
         return
            GetAllOrderedAscending<PlotDataDescriptor, int?>(d => d.Type == PlotDataDescriptor.IdentifierType, d => d.SortOrder)
               .Select(d => d.ToIdentifier())
               .ToList();
      }

      /// <summary>
      /// Converts every stored sub map with no filtering or ordering.
      /// </summary>
      public IList<SubMapInfo> GetAllSubMapInfo()
      {
         return GetAll<InternalSubMapInfo>().Select(l => l.ToSubMapInfo()).ToList();
      }

      /// <summary>
      /// Each template goes through BuildTemplate, which runs its own link query plus one
      /// dependency query for each calculated trait.
      /// </summary>
      public IList<Template> GetAllTemplates()
      {
         return GetAll<InternalTemplate>()
            .Select(BuildTemplate)
            .ToList();
      }

      /// <summary>
      /// Returns trait descriptors in table order. Identifiers are filtered out by Type.
      /// </summary>
      public IList<Trait> GetAllTraits()
      {
         return GetAll<PlotDataDescriptor>(d => d.Type == PlotDataDescriptor.TraitType)
            .Select(d => d.ToTrait())
            .ToList();
      }

      /// <summary>
      /// The mode is stored as the enum member name. A stored string that is not a member name
      /// makes Enum.Parse throw, while an absent or empty value gives null.
      /// </summary>
      public CollectionMode? GetCurrentCollectionMode()
      {
         if (TryGetKeyValue(CurrentCollectionModeKey, (string str) => (CollectionMode) Enum.Parse(typeof (CollectionMode), str),
            out CollectionMode? result))
         {
            return result;
         }

         return null;
      }

      /// <summary>
      /// Gives an empty string rather than null when no curve name is stored.
      /// </summary>
      public string GetCurrentMoistureCurveName()
      {
         if (TryGetKeyValue(CurrentMoistureCurveNameKey, KeyValueStubs.StringOut, out string name))
         {
            return name;
         }

         return string.Empty;
      }

      /// <summary>
      /// Returns null when no name is stored and also when the stored name has no template row.
      /// </summary>
      public Template GetCurrentTemplate()
      {
         if (TryGetKeyValue(CurrentTemplateNameKey, KeyValueStubs.StringOut, out string name))
         {
            return GetTemplate(name);
         }

         return null;
      }

      /// <summary>
      /// Null when the plot has no row or its Cycles column was never set. IncrementCycleCount is
      /// what advances it.
      /// </summary>
      public int? GetCycleCount(PlotKey plotKey)
      {
         var plotId = InternalPlot.GetId(plotKey);
         var plot = GetOrNull<InternalPlot>(ip => ip.Id == plotId);

         return plot?.Cycles;
      }

      /// <summary>
      /// Groups every row of the plot that has a cycle number by that cycle. The base cycle is
      /// included when its value is stored. For example, rows at cycles 1, 2 and 2 give {1: [a], 2:
      /// [b, c]}. Each row is converted using its trait type.
      /// </summary>
      public Dictionary<int, IList<TraitData>> GetCycleDataForPlot(PlotKey plotKey)
      {
         var plotId = InternalPlot.GetId(plotKey);
         var allData = GetAll<PlotData>(pd => pd.PlotId == plotId && pd.Cycle != null);

         Dictionary<int, IList<TraitData>> ret = new Dictionary<int, IList<TraitData>>();
         foreach (var plotData in allData)
         {
            if (plotData.Cycle != null)
            {
               if (!ret.ContainsKey((int)plotData.Cycle))
               {
                  ret.Add((int) plotData.Cycle, new List<TraitData>());
               }

               ret[(int) plotData.Cycle].Add(GetTraitData(plotData));
            }
         }

         return ret;
      }

      /// <summary>
      /// All traits and RepIds of the plot at one cycle, with no ordering.
      /// </summary>
      public IList<TraitData> GetCycleDataForPlot(PlotKey plotKey, int cycle)
      {
         var plotId = InternalPlot.GetId(plotKey);

         return GetAll<PlotData>(pd => pd.PlotId == plotId && pd.Cycle == cycle).Select(GetTraitData).ToList();
      }

      /// <summary>
      /// The key's RepetitiveId is reduced to its date the same way SetTraitData stores it, so a
      /// save and a read with different times on one day meet. Returns null when no row matches.
      /// </summary>
      public TraitData GetCycleDataForPlot(TraitDataKey traitDataKey, int cycle)
      {
         var plotId = InternalPlot.GetId(traitDataKey.PlotKey);
         var repId = AdjustRepId(traitDataKey.RepetitiveId);
         var plotData = Get<PlotData>(pd =>
            pd.PlotId == plotId && pd.Cycle == cycle && pd.DescriptorName == traitDataKey.TraitName &&
            pd.RepId == repId);
         return plotData != null ? GetTraitData(plotData) : null;
      }

      /// <summary>
      /// Keeps one row per cycle for the trait. When several RepIds exist in one cycle, only the
      /// first row the query returns is kept; for example two rows at cycle 3 yield a single entry
      /// for 3.
      /// </summary>
      public Dictionary<int, TraitData> GetCycleDataForPlot(TraitDataKey traitDataKey)
      {
         var plotId = InternalPlot.GetId(traitDataKey.PlotKey);
         var allData = GetAll<PlotData>(pd => 
            pd.PlotId == plotId 
            && pd.Cycle != null
            && pd.DescriptorName == traitDataKey.TraitName);

         Dictionary<int, TraitData> ret = new Dictionary<int, TraitData>();
         foreach (var plotData in allData)
         {
            if (plotData.Cycle != null)
            {
               if (!ret.ContainsKey((int)plotData.Cycle))
               {
                  ret.Add((int)plotData.Cycle, GetTraitData(plotData));
               }
            }
         }

         return ret;
      }

      /// <summary>
      /// Null when there is no plot row or no flush was ever counted.
      /// </summary>
      public int? GetFlushCount(PlotKey plotKey)
      {
         var plotId = InternalPlot.GetId(plotKey);
         var plot = GetOrNull<InternalPlot>(ip => ip.Id == plotId);

         return plot?.FlushCycles;
      }

      /// <summary>
      /// Matches only identifier descriptors, so a trait with the same name gives null.
      /// </summary>
      public Identifier GetIdentifier(string identifierName)
      {
         var desc = GetOrNull<PlotDataDescriptor>(d => d.Name == identifierName && d.Type == PlotDataDescriptor.IdentifierType);

         return desc?.ToIdentifier();
      }

      /// <summary>
      /// Resolves the value's type (cached, or String for an unknown name) before loading the base
      /// row.
      /// </summary>
      public IdentifierData GetIdentifierData(IdentifierDataKey identifierDataKey)
      {
         var descriptorType = GetDescriptorType(identifierDataKey.IdentifierName, PlotDataDescriptor.IdentifierType);
         return GetIdentifierData(identifierDataKey, descriptorType);
      }

      /// <summary>
      /// Returns every base-cycle row of the plot. The query does not filter by descriptor kind, so
      /// each row is converted with its identifier type lookup.
      /// </summary>
      public IList<IdentifierData> GetIdentifierDataForPlot(PlotKey plotKey)
      {
         var plotId = InternalPlot.GetId(plotKey);

         return GetAll<PlotData>(pd => pd.PlotId == plotId && pd.Cycle == PlotData.TotalCycle).Select(GetIdentifierData).ToList();
      }

      /// <summary>
      /// Reads the per-order counter kept in KeyValue, not the highest number stored on plots. It
      /// is 0 when the counter has never been written, so the first SetSequenceNumber hands out 1.
      /// </summary>
      public int GetLastSequenceNumber(NavigationOrder navigationOrder)
      {
         string key;
         switch (navigationOrder)
         {
            case NavigationOrder.NoteTaking:
               key = CurrentNoteTakingSequenceNumberKey;
               break;
            case NavigationOrder.Harvest:
               key = CurrentHarvestSequenceNumberKey;
               break;
            default:
               throw new ArgumentOutOfRangeException(nameof(navigationOrder));
         }

         if(!TryGetKeyValue(key, KeyValueStubs.IntOut, out int cur)) return 0;

         return cur;
      }

      public AltaLicense GetLicense()
      {
         return null;
      }

      /// <summary>
      /// GetAsync looks the row up by primary key SingleRowId and fails when that row is absent, so
      /// UpdateMapInfo must have written it first.
      /// </summary>
      public MapInfo GetMapInfo()
      {
         var info = GetAsyncConnection().GetAsync<InternalMapInfo>(SingleRowId).Result;

         return info.ToMapInfo();
      }

      public double? GetMoistureData(PlotKey plotKey, DateTime? repetitiveId)
      {
         // The repetitiveId is compared by date against the stored RepId, like the Has* checks,
         // which use AdjustRepId.
         var data = GetTraitData(new TraitDataKey("Moisture", repetitiveId, plotKey));

         return data?.DecimalValue;
      }

      /// <summary>
      /// Without a RepetitiveId the key reads the row whose RepId is null at the base cycle.
      /// </summary>
      public double? GetMoistureData(PlotKey plotKey)
      {
         var data = GetTraitData(new TraitDataKey("Moisture", plotKey));

         return data?.DecimalValue;
      }

      /// <summary>
      /// Null when there is no plot row or no observer was set on it.
      /// </summary>
      public int? GetObserverForPlot(PlotKey plotKey)
      {
         var plotId = InternalPlot.GetId(plotKey);
         var plot = GetOrNull<InternalPlot>(ip => ip.Id == plotId);

         return plot?.Observer;
      }

      public Plot GetPlot(PlotKey plotKey)
      {
         var plotId = InternalPlot.GetId(plotKey);
         var plot = GetOrNull<InternalPlot>(p => p.Id == plotId);

         return plot?.ToPlot();
      }

      /// <summary>
      /// Looks the plot up by its number in the chosen order. If several plots share a number, the
      /// first row the query returns is used.
      /// </summary>
      public Plot GetPlot(int sequenceNumber, NavigationOrder navigationOrder)
      {
         InternalPlot plot;
         switch (navigationOrder)
         {
            case NavigationOrder.NoteTaking:
               plot = GetOrNull<InternalPlot>(ip => ip.NoteTakingSequenceNumber == sequenceNumber);
               break;
            case NavigationOrder.Harvest:
               plot = GetOrNull<InternalPlot>(ip => ip.HarvestSequenceNumber == sequenceNumber);
               break;
            default:
               throw new ArgumentOutOfRangeException(nameof(navigationOrder));
         }

         return plot?.ToPlot();
      }

      /// <summary>
      /// Selects only Range and Row, so no full plot is loaded. Returns null when no plot has that
      /// sequence number.
      /// </summary>
      public PlotKey GetPlotKey(int sequenceNumber, NavigationOrder navigationOrder)
      {
         RangeRowResult result;
         switch (navigationOrder)
         {
            case NavigationOrder.NoteTaking:
               result = QueryFirstOrDefault<RangeRowResult>("SELECT Range, Row FROM Plot WHERE NoteTakingSequenceNumber = ?", sequenceNumber);
               break;
            case NavigationOrder.Harvest:
               result = QueryFirstOrDefault<RangeRowResult>("SELECT Range, Row FROM Plot WHERE HarvestSequenceNumber = ?", sequenceNumber);
               break;
            default:
               throw new ArgumentOutOfRangeException(nameof(navigationOrder));
         }

         if (result == null)
         {
            return null;
         }

         return new PlotKey(result.Range, result.Row);
      }

      /// <summary>
      /// Maps the raw SQL columns by name onto T and returns the first row, or null.
      /// </summary>
      private T QueryFirstOrDefault<T>(string sql, params object[] args) where T : class, new()
      {
         var connection = GetAsyncConnection();

         var task = connection.QueryAsync<T>(sql, args);
         task.Wait();

         return task.Result.FirstOrDefault();
      }

      /// <summary>
      /// Plots with a null or 0 number in the chosen order are left out. The rest come back
      /// ascending, and each id is turned back into a key by InternalPlot.GetPlotKey.
      /// </summary>
      public IList<PlotKey> GetPlotsInSequenceOrder(NavigationOrder navigationOrder)
      {
         var connection = GetAsyncConnection();

         Task<List<IntResult>> task;

         switch (navigationOrder)
         {
            case NavigationOrder.NoteTaking:
               task =
                  connection.QueryAsync<IntResult>(
                     "SELECT Id AS Result FROM Plot WHERE NoteTakingSequenceNumber NOT NULL AND NoteTakingSequenceNumber != 0 ORDER BY NoteTakingSequenceNumber ASC");
               break;
            case NavigationOrder.Harvest:

               task =
                  connection.QueryAsync<IntResult>(
                     "SELECT Id AS Result FROM Plot WHERE HarvestSequenceNumber NOT NULL AND HarvestSequenceNumber != 0 ORDER BY HarvestSequenceNumber ASC");
               break;
            default:
               throw new ArgumentOutOfRangeException(nameof(navigationOrder));
         }

         task.Wait();

         return task.Result.Select(r => InternalPlot.GetPlotKey(r.Result)).ToList();
      }

      /// <summary>
      /// Gives an empty string instead of null when the plot has no note.
      /// </summary>
      public string GetQuickNote(PlotKey plotKey)
      {
         var plotId = InternalPlot.GetId(plotKey);
         var note = GetOrNull<QuickNote>(qn => qn.Id == plotId);

         return note == null ? string.Empty : note.Note;
      }

      /// <summary>
      /// Lists each distinct date stored for the repetitive trait, in ascending order. With
      /// includeToday, today is put at the front when missing, so stored days D1 &lt; D2 with today
      /// T absent give [T, D1, D2]. Contains finds a stored today because RepIds are saved
      /// date-only.
      /// </summary>
      public IList<DateTime> GetRepetitiveIds(string repetitiveTraitName, bool includeToday)
      {
         var connection = GetAsyncConnection();

         var task =
            connection.QueryAsync<DateTimeResult>(
               "SELECT DISTINCT RepId as Value FROM PlotData WHERE DescriptorName = ? AND RepId IS NOT NULL ORDER BY RepId ASC",
               repetitiveTraitName);
         task.Wait();

         var ret = task.Result.Select(r => r.Value).ToList();

         if (includeToday)
         {
            if (!ret.Contains(DateTime.Today))
            {
               ret.Insert(0, DateTime.Today);
            }
         }

         return ret;
      }

      /// <summary>
      /// Null when the plot row is absent; otherwise the stored number for the order, which may
      /// itself be null.
      /// </summary>
      public int? GetSequenceNumber(PlotKey plotKey, NavigationOrder navigationOrder)
      {
         var plotId = InternalPlot.GetId(plotKey);
         var plot = GetOrNull<InternalPlot>(ip => ip.Id == plotId);

         if (plot == null)
         {
            return null;
         }

         switch (navigationOrder)
         {
            case NavigationOrder.NoteTaking:
               return plot.NoteTakingSequenceNumber;
            case NavigationOrder.Harvest:
               return plot.HarvestSequenceNumber;
            default:
               throw new ArgumentOutOfRangeException(nameof(navigationOrder));
         }
      }

      public IList<int> GetSequenceNumbersForSubMap(SubMapInfo submapInfo, NavigationOrder navigationOrder)
      {
         var connection = GetAsyncConnection();

         // The column name comes only from the two fixed strings below, so interpolating it into
         // the SQL cannot inject anything the caller supplies.
         string sequenceNumber;

         switch (navigationOrder)
         {
            case NavigationOrder.NoteTaking:
               sequenceNumber = "NoteTakingSequenceNumber";
               break;
            case NavigationOrder.Harvest:
               sequenceNumber = "HarvestSequenceNumber";
               break;
            default:
               throw new ArgumentOutOfRangeException(nameof(navigationOrder));
         }

         // The bounds are inclusive on both axes. A start of (2, 3) and an end of (4, 5) selects
         // ranges 2 to 4 and rows 3 to 5, keeping only numbers above 0 in ascending order.
         var task =
            connection.QueryAsync<IntResult>(
               $"SELECT {sequenceNumber} as Result FROM Plot WHERE {sequenceNumber} IS NOT NULL AND {sequenceNumber} > 0 AND Range >= ? AND Row >= ? AND Range <= ? AND Row <= ? ORDER BY {sequenceNumber} ASC",
               submapInfo.StartPlotPosition.Range, submapInfo.StartPlotPosition.Row, submapInfo.EndPlotPosition.Range, submapInfo.EndPlotPosition.Row);
         task.Wait();

         return task.Result.Select(r => r.Result).ToList();
      }

      /// <summary>
      /// Returns default(T) when the key is absent or its value is empty. The converter runs only
      /// on a present value, and anything it throws reaches the caller.
      /// </summary>
      public T GetSetting<T>(string name, Func<string, T> converter)
      {
         if (converter == null)
         {
            throw new ArgumentNullException(nameof(converter));
         }

         if (string.IsNullOrEmpty(name))
         {
            throw new ArgumentNullException(nameof(name));
         }

         if (!TryGetKeyValue(name, converter, out T value))
         {
            return default(T);
         }

         return value;
      }

      public SubMapInfo GetSubMapInfo(string subMapName)
      {
         var internalSubMap = GetOrNull<InternalSubMapInfo>(mi => mi.Name == subMapName);

         return internalSubMap?.ToSubMapInfo();
      }

      /// <summary>
      /// Returns null for an unknown name; otherwise the template is rebuilt with its traits and
      /// data sources by BuildTemplate.
      /// </summary>
      public Template GetTemplate(string templateName)
      {
         var internalTemplate = GetOrNull<InternalTemplate>(it => it.Name == templateName);
         if (internalTemplate == null)
         {
            return null;
         }

         return BuildTemplate(internalTemplate);
      }

      public double? GetTestWeightData(PlotKey plotKey, DateTime? repetitiveId)
      {
         var data = GetTraitData(new TraitDataKey("TestWeight", repetitiveId, plotKey));

         return data?.DecimalValue;
      }

      public double? GetTestWeightData(PlotKey plotKey)
      {
         var data = GetTraitData(new TraitDataKey("TestWeight", plotKey));

         return data?.DecimalValue;
      }

      public Trait GetTrait(string traitName)
      {
         var desc = GetOrNull<PlotDataDescriptor>(d => d.Name == traitName && d.Type == PlotDataDescriptor.TraitType);

         return desc?.ToTrait();
      }

      /// <summary>
      /// Resolves the trait's type, then reads the base cycle row for the key's plot, name and
      /// date.
      /// </summary>
      public TraitData GetTraitData(TraitDataKey traitDataKey)
      {
         var descriptorType = GetDescriptorType(traitDataKey.TraitName, PlotDataDescriptor.TraitType);
         return GetTraitData(traitDataKey, descriptorType);
      }

      /// <summary>
      /// Any cycle at or below zero is read as cycle 0, so -3 and 0 return the same row.
      /// </summary>
      public TraitData GetTraitData(TraitDataKey traitDataKey, int cycle)
      {
         if (cycle <= 0)
         {
            cycle = 0;
         }

         return GetCycleDataForPlot(traitDataKey, cycle);
      }

      /// <summary>
      /// Returns every base-cycle row of the plot converted as trait data. Identifier rows are
      /// included because the query does not filter by descriptor kind.
      /// </summary>
      public IList<TraitData> GetTraitDataForPlot(PlotKey plotKey)
      {
         var plotId = InternalPlot.GetId(plotKey);

         return GetAll<PlotData>(pd => pd.PlotId == plotId && pd.Cycle == PlotData.TotalCycle).Select(GetTraitData).ToList();
      }

      /// <summary>
      /// Across all plots, selects rows whose Exported flag is null or false and whose cycle is
      /// null or the base cycle.
      /// </summary>
      public IList<TraitData> GetUnExportedTraitData()
      {
         return GetAll<PlotData>(pd => (pd.Exported == null || pd.Exported == false) && (pd.Cycle == null || pd.Cycle == PlotData.TotalCycle)).Select(GetTraitData).ToList();
      }

      public IList<TraitData> GetUnExportedTraitDataForPlot(PlotKey plotKey)
      {
         var plotId = InternalPlot.GetId(plotKey);

         return
            GetAll<PlotData>(
                  pd =>
                     pd.PlotId == plotId && (pd.Exported == null || pd.Exported == false) && (pd.Cycle == null || pd.Cycle == PlotData.TotalCycle))
               .Select(GetTraitData)
               .ToList();
      }

      public double? GetWeightData(PlotKey plotKey, DateTime? repetitiveId)
      {
         var data = GetTraitData(new TraitDataKey("Weight", repetitiveId, plotKey));

         return data?.DecimalValue;
      }

      public double? GetWeightData(PlotKey plotKey)
      {
         var data = GetTraitData(new TraitDataKey("Weight", plotKey));

         return data?.DecimalValue;
      }

      /// <summary>
      /// True only when all three grain gage names have a base row with no RepId.
      /// </summary>
      public bool HasAllGrainGageData(PlotKey plotKey)
      {
         return HasDataForAllDescriptors(plotKey, _ggDescriptors, null);
      }

      public bool HasAllGrainGageData(PlotKey plotKey, DateTime? repetitiveId)
      {
         return HasDataForAllDescriptors(plotKey, _ggDescriptors, repetitiveId);
      }

      /// <summary>
      /// Counts rows of any cycle and any RepId, so data from a single cycle is enough for true.
      /// </summary>
      public bool HasAnyData(PlotKey plotKey)
      {
         var plotId = InternalPlot.GetId(plotKey);

         return GetScalar<int>("SELECT COUNT(*) FROM PlotData WHERE PlotId = ?", plotId) > 0;
      }

      public bool HasAnyGrainGageData(PlotKey plotKey)
      {
         return HasDataForAnyDescriptors(plotKey, _ggDescriptors, null);
      }

      public bool HasAnyGrainGageData(PlotKey plotKey, DateTime? repetitiveId)
      {
         return HasDataForAnyDescriptors(plotKey, _ggDescriptors, repetitiveId);
      }

      /// <summary>
      /// Checks keyboard-entered traits only, taken from the cached name list that SaveTrait and
      /// DeleteTrait reset.
      /// </summary>
      public bool HasCustomTraitData(PlotKey plotKey, DateTime? repetitiveId)
      {
         return HasDataForAnyDescriptors(plotKey, GetAllCustomTraitDescriptors(), repetitiveId);
      }

      public bool HasCustomTraitData(PlotKey plotKey)
      {
         return HasDataForAnyDescriptors(plotKey, GetAllCustomTraitDescriptors());
      }

      /// <summary>
      /// True when the number of matching rows equals the array length. A name listed twice counts
      /// once in the query, so ["A", "A"] with A stored gives 1 against 2, which is false.
      /// </summary>
      public bool HasDataForAllTraits(PlotKey plotKey, DateTime? repetitiveId, params string[] traits)
      {
         return HasDataForAllDescriptors(plotKey, traits, repetitiveId);
      }

      public bool HasDataForAllTraits(PlotKey plotKey, params string[] traits)
      {
         return HasDataForAllDescriptors(plotKey, traits);
      }

      public bool HasDataForAnyTrait(PlotKey plotKey, DateTime? repetitiveId, params string[] traits)
      {
         return HasDataForAnyDescriptors(plotKey, traits, repetitiveId);
      }

      public bool HasDataForAnyTrait(PlotKey plotKey, params string[] traits)
      {
         return HasDataForAnyDescriptors(plotKey, traits);
      }

      /// <summary>
      /// True when the plot has a base row, under the same RepId rule, for any descriptor outside
      /// the given names.
      /// </summary>
      public bool HasDataForTraitsOtherThan(PlotKey plotKey, DateTime? repetitiveId, params string[] traits)
      {
         return GetExclusiveDescriptorDataCount(plotKey, traits, repetitiveId) > 0;
      }

      public bool HasDataForTraitsOtherThan(PlotKey plotKey, params string[] traits)
      {
         return GetExclusiveDescriptorDataCount(plotKey, traits) > 0;
      }

      public bool HasMoistureData(PlotKey plotKey)
      {
         return HasPlotData(plotKey, "Moisture");
      }

      public bool HasMoistureData(PlotKey plotKey, DateTime? repetitiveId)
      {
         return HasPlotData(plotKey, "Moisture", repetitiveId);
      }

      /// <summary>
      /// The EXISTS query returns no row when there is no note. ExecuteScalar then gives
      /// default(int), 0, so the comparison with 1 is false.
      /// </summary>
      public bool HasQuickNote(PlotKey plotKey)
      {
         return GetScalar<int>("SELECT 1 WHERE EXISTS(Select 1 FROM QuickNote WHERE Id = ?)", InternalPlot.GetId(plotKey)) == 1;
      }

      /// <summary>
      /// SetKeyValue deletes the key instead of storing an empty value, so an existing row here
      /// always holds a non-empty value.
      /// </summary>
      public bool HasSetting(string name)
      {
         return GetScalar<int>("SELECT 1 WHERE EXISTS(SELECT 1 FROM KeyValue WHERE Key = ?)", name) == 1;
      }

      public bool HasTestWeightData(PlotKey plotKey, DateTime? repetitiveId)
      {
         return HasPlotData(plotKey, "TestWeight", repetitiveId);
      }

      public bool HasTestWeightData(PlotKey plotKey)
      {
         return HasPlotData(plotKey, "TestWeight");
      }

      public bool HasWeightData(PlotKey plotKey)
      {
         return HasPlotData(plotKey, "Weight");
      }

      public bool HasWeightData(PlotKey plotKey, DateTime? repetitiveId)
      {
         return HasPlotData(plotKey, "Weight", repetitiveId);
      }

      /// <summary>
      /// Advances the plot's cycle count, and its flush count when flush is set, then copies the
      /// new counts onto the passed plot. A null count starts at 1. For example, Cycles 2 and
      /// FlushCycles null with flush true become 3 and 1. The read and the write are separate
      /// calls, not one transaction.
      /// </summary>
      public void IncrementCycleCount(Plot plot, bool flush)
      {
         var plotId = InternalPlot.GetId(plot.Position);
         var existing = GetOrNull<InternalPlot>(p => p.Id == plotId);
         if (existing == null)
         {
            // With no plot row yet, a new row is created holding only the id and counts, so the
            // other plot columns stay at their defaults until SavePlot writes them.
            existing = new InternalPlot(plotId) {Cycles = 1};
            if (flush)
            {
               existing.FlushCycles = 1;
            }

            Insert(existing);
            plot.Cycles = 1;
            if (flush)
            {
               plot.FlushCycles = 1;
            }
         }
         else
         {
            existing.Cycles = existing.Cycles.HasValue ? existing.Cycles.Value + 1 : 1;
            if (flush)
            {
               existing.FlushCycles = existing.FlushCycles.HasValue ? existing.FlushCycles.Value + 1 : 1;
            }

            UpdateOrInsert(existing);
            plot.Cycles = existing.Cycles.Value;
            if (flush)
            {
               plot.FlushCycles = existing.FlushCycles.Value;
            }
         }
      }

      /// <summary>
      /// Nothing to open: GetLockedConnection opens the file on first use.
      /// </summary>
      public void Open()
      {
      }

      public void MarkTraitDataAsExported(TraitDataKey traitDataKey)
      {
         var connection = GetAsyncConnection();
         var plotId = InternalPlot.GetId(traitDataKey.PlotKey);
         Task task;
         // Only base cycle 0 rows are marked. The RepId is truncated to the date before it is
         // bound.
         if (!traitDataKey.RepetitiveId.HasValue)
         {
            task =
               connection.ExecuteAsync("UPDATE PlotData SET Exported = 1 WHERE PlotId = ? AND DescriptorName = ? AND RepId IS NULL AND Cycle = ?",
                  plotId, traitDataKey.TraitName, PlotData.TotalCycle);
         }
         else
         {
            task =
               connection.ExecuteAsync("UPDATE PlotData SET Exported = 1 WHERE PlotId = ? AND DescriptorName = ? AND RepId = ? AND Cycle = ?", plotId,
                  traitDataKey.TraitName, AdjustRepId(traitDataKey.RepetitiveId), PlotData.TotalCycle);
         }

         task.Wait();
      }

      /// <summary>
      /// Writes the value into a row at the given cycle, not the base one. The RepId comes from the
      /// key and is cut to its date. An update also refreshes TimeStamp.
      /// </summary>
      public void SaveCycleData(string value, TraitDataKey traitDataKey, int cycle)
      {
         SetTraitData(traitDataKey, pd => pd.StringData = value, cycle);
      }

      public void SaveCycleData(DateTime value, TraitDataKey traitDataKey, int cycle)
      {
         SetTraitData(traitDataKey, pd => pd.DateTimeData = value, cycle);
      }

      public void SaveCycleData(double value, TraitDataKey traitDataKey, int cycle)
      {
         SetTraitData(traitDataKey, pd => pd.DecimalData = value, cycle);
      }

      public void SaveCycleData(int value, TraitDataKey traitDataKey, int cycle)
      {
         SetTraitData(traitDataKey, pd => pd.NumericData = value, cycle);
      }

      /// <summary>
      /// Sub-cycle values go to their own table keyed by plot, trait, cycle and sub cycle. The
      /// key's RepetitiveId is not used at all here.
      /// </summary>
      public void SaveSubCycleData(double value, TraitDataKey traitDataKey, int cycle, int subCycle)
      {
         var plotId = InternalPlot.GetId(traitDataKey.PlotKey);
         var existing = GetOrNull<SubCycleData>(
            d => d.PlotId == plotId && d.TraitName == traitDataKey.TraitName && d.Cycle == cycle && d.SubCycle == subCycle);
         if (existing == null)
         {
            Insert(new SubCycleData { PlotId = plotId, TraitName = traitDataKey.TraitName, Cycle = cycle, SubCycle = subCycle, Value = value });
         }
         else
         {
            existing.Value = value;
            UpdateOrInsert(existing);
         }
      }

      /// <summary>
      /// Upserts the descriptor by its primary key, so saving an existing name overwrites that
      /// descriptor.
      /// </summary>
      public void SaveIdentifier(Identifier identifier)
      {
         var internalIdentifier = PlotDataDescriptor.FromIdentifier(identifier);

         UpdateOrInsert(internalIdentifier);
      }

      public void SaveIdentifierData(string value, IdentifierDataKey identifierDataKey)
      {
         SetIdentifierData(identifierDataKey, pd => pd.StringData = value);
      }

      public void SaveIdentifierData(DateTime value, IdentifierDataKey identifierDataKey)
      {
         SetIdentifierData(identifierDataKey, pd => pd.DateTimeData = value);
      }

      public void SaveIdentifierData(double value, IdentifierDataKey identifierDataKey)
      {
         SetIdentifierData(identifierDataKey, pd => pd.DecimalData = value);
      }

      public void SaveIdentifierData(int value, IdentifierDataKey identifierDataKey)
      {
         SetIdentifierData(identifierDataKey, pd => pd.NumericData = value);
      }

      /// <summary>
      /// Saves every value inside one transaction and calls the progress handler once per value.
      /// Each value is stored as a string in the base row of the identifier.
      /// </summary>
      public void SaveIdentifierData(string identifierName, Dictionary<PlotKey, string> values, Action progressHandler)
      {
         DoInTransaction(connection =>
         {
            foreach (var valuePair in values)
            {
               SetIdentifierData(new IdentifierDataKey(identifierName, valuePair.Key), pd => pd.StringData = valuePair.Value);
               progressHandler.Invoke();
            }
         });
      }

      public void SaveMoistureData(double value, PlotKey plotKey)
      {
         SaveTraitData(value, new TraitDataKey("Moisture", plotKey));
      }

      public void SaveMoistureData(double value, PlotKey plotKey, DateTime? repetitiveId)
      {
         SaveTraitData(value, new TraitDataKey("Moisture", repetitiveId, plotKey));
      }

      /// <summary>
      /// Upserts the plot row keyed by the id derived from its position.
      /// </summary>
      public void SavePlot(Plot plot)
      {
         var internalPlot = InternalPlot.FromPlot(plot);

         UpdateOrInsert(internalPlot);
      }

      /// <summary>
      /// Runs in one transaction. Each plot is updated first and inserted only when no row changed.
      /// Progress is reported only for plots that were inserted, not for plots that were updated.
      /// </summary>
      public void SavePlots(IEnumerable<Plot> plots, Action progressHandler)
      {
         DoInTransaction(connection =>
         {
            foreach (var plot in plots)
            {
               var internalPlot = InternalPlot.FromPlot(plot);
               if (connection.Update(internalPlot) == 0)
               {
                  connection.Insert(internalPlot);
                  progressHandler.Invoke();
               }
            }
         });
      }

      /// <summary>
      /// An empty note is still stored, unlike settings, so HasQuickNote stays true until
      /// DeleteQuickNote runs.
      /// </summary>
      public void SaveQuickNote(string note, PlotKey plotKey)
      {
         var plotId = InternalPlot.GetId(plotKey);

         var internalNote = new QuickNote {Id = plotId, Note = note};

         UpdateOrInsert(internalNote);
      }

      /// <summary>
      /// A null or empty value removes the key rather than storing it, as SetKeyValue does.
      /// </summary>
      public void SaveSetting(string name, string value)
      {
         if (string.IsNullOrEmpty(name))
         {
            throw new ArgumentNullException(nameof(name));
         }

         SetKeyValue(name, value);
      }

      public void SaveSubMapInfo(SubMapInfo subMapInfo)
      {
         UpdateOrInsert(InternalSubMapInfo.FromSubMapInfo(subMapInfo));
      }

      /// <summary>
      /// Replaces the template's trait links within one transaction. Old links are deleted and the
      /// template row is upserted. Links are added for each calculated trait and its sources, then
      /// for the custom traits numbered 1, 2, 3 in list order. Missing dependency pairs are added,
      /// and dependency rows already stored are never removed.
      /// </summary>
      public void SaveTemplate(Template template)
      {
         DoInTransaction(c =>
         {
            c.Execute("DELETE FROM TraitTemplateLink WHERE TemplateName = ?", template.Name);

            var internalTemplate = InternalTemplate.FromTemplate(template);
            UpdateOrInsert(internalTemplate);

            List<TraitTemplateLink> links = new List<TraitTemplateLink>();

            foreach (var dependency in template.DataSources)
            {
               links.Add(new TraitTemplateLink {TemplateName = template.Name, TraitName = dependency.Key.Name});
               links.AddRange(dependency.Value.Select(d => new TraitTemplateLink {TemplateName = template.Name, TraitName = d.Name}));
            }

            int sortOrder = 1;
            foreach (var trait in template.CustomTraits)
            {
               links.Add(new TraitTemplateLink
               {
                  TemplateName = template.Name,
                  TraitName = trait.Name,
                  SortOrder = sortOrder
               });
               sortOrder++;
            }

            // Distinct relies on TraitTemplateLink's equality to drop repeated pairs before the
            // bulk insert.
            c.InsertAll(links.Distinct(), true);

            List<TraitDependency> dependencies = new List<TraitDependency>();

            foreach (var dependency in template.DataSources)
            {
               dependencies.AddRange(dependency.Value.Select(d => new TraitDependency
               {
                  TraitName = dependency.Key.Name,
                  DependencyTraitName = d.Name
               }));
            }

            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (var dependency in dependencies)
            {
               var localLink = dependency;
               // Inserts a dependency pair only when it is not stored yet, so saving the same
               // template twice adds no duplicate rows.
               if (GetOrNull<TraitDependency>(td => td.DependencyTraitName == localLink.DependencyTraitName && td.TraitName == localLink.TraitName) == null
               )
               {
                  Insert(dependency);
               }
            }
         });
      }

      public void SaveTestWeightData(double value, PlotKey plotKey)
      {
         SaveTraitData(value, new TraitDataKey("TestWeight", plotKey));
      }

      public void SaveTestWeightData(double value, PlotKey plotKey, DateTime? repetitiveId)
      {
         SaveTraitData(value, new TraitDataKey("TestWeight", repetitiveId, plotKey));
      }

      /// <summary>
      /// Upserts the descriptor and resets the trait name caches. A type already held in
      /// _descriptorTypeMap for this name is kept.
      /// </summary>
      public void SaveTrait(Trait trait)
      {
         var internalTrait = PlotDataDescriptor.FromTrait(trait);

         UpdateOrInsert(internalTrait);

         InvalidateTraits();
      }

      public void SaveTraitData(string value, TraitDataKey traitDataKey)
      {
         SetTraitData(traitDataKey, pd => pd.StringData = value);
      }

      public void SaveTraitData(DateTime value, TraitDataKey traitDataKey)
      {
         SetTraitData(traitDataKey, pd => pd.DateTimeData = value);
      }

      public void SaveTraitData(double value, TraitDataKey traitDataKey)
      {
         SetTraitData(traitDataKey, pd => pd.DecimalData = value);
      }

      public void SaveTraitData(int value, TraitDataKey traitDataKey)
      {
         SetTraitData(traitDataKey, pd => pd.NumericData = value);
      }

      public void SaveWeightData(double value, PlotKey plotKey)
      {
         SaveTraitData(value, new TraitDataKey("Weight", plotKey));
      }

      public void SaveWeightData(double value, PlotKey plotKey, DateTime? repetitiveId)
      {
         SaveTraitData(value, new TraitDataKey("Weight", repetitiveId, plotKey));
      }

      /// <summary>
      /// Null becomes an empty string, which SetKeyValue treats as a request to delete the key.
      /// </summary>
      public void SetCurrentCollectionMode(CollectionMode? collectionMode)
      {
         SetKeyValue(CurrentCollectionModeKey, collectionMode, m => m == null ? string.Empty : m.ToString());
      }

      public void SetCurrentMoistureCurveName(string moistureCurveName)
      {
         SetKeyValue(CurrentMoistureCurveNameKey, moistureCurveName);
      }

      public void SetCurrentNavigation(string navigationName)
      {
         SetKeyValue(CurrentNavigationKey, navigationName);
      }

      public void SetCurrentSubNavigation(string navigationName)
      {
         SetKeyValue(CurrentSubNavigationKey, navigationName);
      }

      public void SetCurrentTemplateName(string templateName)
      {
         SetKeyValue(CurrentTemplateNameKey, templateName);
      }

      public void SetLicense(AltaLicense license)
      {
      }

      /// <summary>
      /// Runs an UPDATE only. A plot with no row gets nothing, and the passed plot object is not
      /// changed.
      /// </summary>
      public void SetObserverForPlot(Plot plot, int observer)
      {
         var connection = GetAsyncConnection();
         var task = connection.ExecuteAsync("UPDATE Plot SET Observer = ? WHERE Id = ?", observer, InternalPlot.GetId(plot.Position));
         task.Wait();
      }

      /// <summary>
      /// Hands the plot the next number in the chosen order and stores the advanced counter in the
      /// same transaction. A counter of 7 gives the plot 8 and leaves 8 stored. The counter
      /// advances even when no plot row matches the UPDATE.
      /// </summary>
      public void SetSequenceNumber(Plot plot, NavigationOrder navigationOrder)
      {
         if (plot == null)
         {
            throw new ArgumentNullException(nameof(plot));
         }

         DoInTransaction(connection =>
         {
            var sequenceNumber = GetLastSequenceNumber(navigationOrder) + 1;

            switch (navigationOrder)
            {
               case NavigationOrder.NoteTaking:
                  connection.Execute("UPDATE Plot SET NoteTakingSequenceNumber = ? WHERE Id = ?", sequenceNumber,
                     InternalPlot.GetId(plot.Position));
                  SetKeyValue(CurrentNoteTakingSequenceNumberKey, sequenceNumber, KeyValueStubs.IntIn);
                  plot.NoteTakingSequenceNumber = sequenceNumber;
                  break;
               case NavigationOrder.Harvest:
                  connection.Execute("UPDATE Plot SET HarvestSequenceNumber = ? WHERE Id = ?", sequenceNumber,
                     InternalPlot.GetId(plot.Position));
                  SetKeyValue(CurrentHarvestSequenceNumberKey, sequenceNumber, KeyValueStubs.IntIn);
                  plot.HarvestSequenceNumber = sequenceNumber;
                  break;
               default:
                  throw new ArgumentOutOfRangeException(nameof(navigationOrder));
            }
         });
      }

      /// <summary>
      /// Updates the single map info row and inserts it when no row changed, so the first call
      /// creates it.
      /// </summary>
      public void UpdateMapInfo(MapInfo mapInfo)
      {
         var internalMapInfo = InternalMapInfo.FromMapInfo(mapInfo);
         var connection = GetAsyncConnection();

         var task = connection.UpdateAsync(internalMapInfo);
         task.Wait();

         if (task.Result == 0)
         {
            connection.InsertAsync(internalMapInfo).Wait();
         }
      }

      /// <summary>
      /// Both executed-navigation methods hand this storage to ReservedNavigation and return what
      /// it produces.
      /// </summary>
      public IList<ExecutedNavigationData> GetExecutedNavigations()
      {
         return ReservedNavigation.GetExecutedNavigations(this);
      }

      public void AddOrUpdateExecutedNavigation(ExecutedNavigationData executedNavigationData)
      {
         ReservedNavigation.AddOrUpdateExecutedNavigation(this, executedNavigationData);
      }

      /// <summary>
      /// Called with false there is nothing to release. Under the lock, a second call returns
      /// early. Afterwards GetLockedConnection throws ObjectDisposedException for every operation.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
         if (!disposing)
         {
            return;
         }

         lock (_connectionGate)
         {
            if (_disposed)
            {
               return;
            }

            _connection?.Dispose();
            _connection = null;

            _disposed = true;
            _scheduler.Dispose();
            _scheduler = null;
         }
      }

      /// <summary>
      /// Strips the time of day so that RepIds compare by date; 14:30 on a day becomes 00:00 of
      /// that day. Null stays null so callers can choose an IS NULL test.
      /// </summary>
      private DateTime? AdjustRepId(DateTime? repId)
      {
         if (!repId.HasValue)
         {
            return null;
         }

         return repId.Value.Date;
      }

      /// <summary>
      /// Builds one placeholder per name, so three names give "(?,?,?)". The names themselves are
      /// bound as parameters after the fixed ones.
      /// </summary>
      private static string BuildInclusiveParameterList(IEnumerable<string> descriptorNames)
      {
         StringBuilder builder = new StringBuilder();
         builder.Append("(");
         bool first = true;
         foreach (var desc in descriptorNames)
         {
            if (!first)
            {
               builder.Append(",?");
            }
            else
            {
               builder.Append("?");
               first = false;
            }
         }

         builder.Append(")");
         return builder.ToString();
      }

      /// <summary>
      /// Loads the descriptors linked to the template in SortOrder order. The WHERE on TemplateName
      /// makes the outer join behave as an inner one. Each calculated trait gets a DataSources
      /// entry with only those dependencies also linked to this template. Keyboard traits whose
      /// Hidden is explicitly false go into CustomTraits in link order; a null Hidden is left out.
      /// </summary>
      private Template BuildTemplate(InternalTemplate internalTemplate)
      {
         var result = internalTemplate.ToTemplate();
         var connection = GetAsyncConnection();

         var task =
            connection.QueryAsync<PlotDataDescriptor>(
               "Select * FROM PlotDataDescriptor LEFT OUTER JOIN TraitTemplateLink ON TraitTemplateLink.TraitName=PlotDataDescriptor.Name WHERE TraitTemplateLink.TemplateName = ? ORDER BY TraitTemplateLink.SortOrder ASC;",
               internalTemplate.Name);
         task.Wait();

         var links = task.Result;

         foreach (
            PlotDataDescriptor calculatedTrait in links.Where(t => t.DataSource == TraitDataSource.Calculated))
         {
            var dependentDescriptors = GetDependencyTraitNames(calculatedTrait.Name)
               .Select(dependency => links.Find(t => t.Name == dependency)).Where(dependencyTrait => dependencyTrait != null).ToList();
            result.DataSources.Add(calculatedTrait.ToTrait(), dependentDescriptors.Select(d => d.ToTrait()).ToList());
         }

         foreach (var traitDescriptor in
            links.Where(
               t =>
                  t.DataSource.HasValue && t.DataSource.Value == TraitDataSource.Keyboard && t.Hidden.HasValue &&
                  t.Hidden.Value == false))
         {
            result.CustomTraits.Add(traitDescriptor.ToTrait());
         }

         return result;
      }

      /// <summary>
      /// Deletes by the Key primary key. A missing key deletes nothing and raises no error.
      /// </summary>
      private void ClearKeyValue(string key)
      {
         var connection = GetAsyncConnection();

         connection.DeleteAsync<KeyValue>(key).Wait();
      }

      private void Delete<T>(object pk)
      {
         var connection = GetAsyncConnection();

         connection.DeleteAsync<T>(pk).Wait();
      }

      /// <summary>
      /// A null RepId needs "IS NULL" because "= NULL" never matches in SQL. A non-null RepId is
      /// cut to its date to match how rows are saved. The cycle defaults to the base cycle.
      /// </summary>
      private void DeletePlotData(int plotId, string descriptorName, DateTime? repId = null, int cycle = PlotData.TotalCycle)
      {
         var connection = GetAsyncConnection();
         Task<int> task;
         if (!repId.HasValue)
         {
            task = connection.ExecuteAsync("DELETE FROM PlotData WHERE PlotId = ? AND DescriptorName = ? AND RepId IS NULL AND Cycle = ?", plotId, descriptorName, cycle);
         }
         else
         {
            task = connection.ExecuteAsync("DELETE FROM PlotData WHERE PlotId = ? AND DescriptorName = ? AND RepId = ? AND Cycle = ?", plotId, descriptorName, AdjustRepId(repId), cycle);
         }
         task.Wait();
      }

      /// <summary>
      /// Blocks until the action finishes, and exceptions arrive wrapped by Task.Wait. With an
      /// outer transaction open, the action runs on the scheduler with the shared connection so no
      /// nested BEGIN is issued. Otherwise RunInTransactionAsync wraps it in its own transaction,
      /// which commits when the action returns and rolls back if it throws.
      /// </summary>
      private void DoInTransaction(Action<SQLiteConnection> action)
      {
         if (_transactionEnabled)
         {
            Task.Factory.StartNew(() =>
            {
               SQLiteConnectionWithLock connection = GetLockedConnection();
               action(connection);
            }, CancellationToken.None, TaskCreationOptions.None, _scheduler).Wait();
         }
         else
         {
            GetAsyncConnection().RunInTransactionAsync(action).Wait();
         }
      }

      /// <summary>
      /// Returns the table's first row, or null when the table is empty.
      /// </summary>
      private T Get<T>() where T : class, new()
      {
         var connection = GetAsyncConnection();

         var task = connection.Table<T>().FirstOrDefaultAsync();
         task.Wait();

         return task.Result;
      }

      /// <summary>
      /// Returns the first row matching the translated predicate, or null; GetOrNull does the same
      /// query.
      /// </summary>
      private T Get<T>(Expression<Func<T, bool>> predicate) where T : class, new()
      {
         var connection = GetAsyncConnection();

         var task = connection.Table<T>().Where(predicate).FirstOrDefaultAsync();
         task.Wait();

         return task.Result;
      }

      private IList<T> GetAll<T>() where T : class, new()
      {
         var connection = GetAsyncConnection();

         var task = connection.Table<T>().ToListAsync();
         task.Wait();

         return task.Result;
      }

      private IList<T> GetAll<T>(Expression<Func<T, bool>> predicate) where T : class, new()
      {
         var connection = GetAsyncConnection();

         var task = connection.Table<T>().Where(predicate).ToListAsync();
         task.Wait();

         return task.Result;
      }

      /// <summary>
      /// Fills the keyboard-trait name cache from GetAllTraits on first use and returns the cached
      /// list until InvalidateTraits clears it.
      /// </summary>
      private IEnumerable<string> GetAllCustomTraitDescriptors()
      {
         return _customTraitDescriptors ?? (_customTraitDescriptors =
            GetAllTraits()
               .Where(t => t.DataSource == TraitDataSource.Keyboard)
               .Select(t => t.Name)
               .ToList());
      }

      private IList<T> GetAllOrderedAscending<T, TValue>(Expression<Func<T, bool>> predicate, Expression<Func<T, TValue>> order)
         where T : class, new()
      {
         var connection = GetAsyncConnection();

         var task = connection.Table<T>().Where(predicate).OrderBy(order).ToListAsync();
         task.Wait();

         return task.Result;
      }

      /// <summary>
      /// Caches all trait names the same way, and InvalidateTraits resets this cache too.
      /// </summary>
      private IEnumerable<string> GetAllTraitDescriptors()
      {
         return _allTraitDescriptors ?? (_allTraitDescriptors = GetAllTraits().Select(t => t.Name).ToList());
      }

      /// <summary>
      /// A new wrapper is made on every call, but all of them reach the same single connection
      /// through GetLockedConnection, which also checks _disposed. Their tasks run on _scheduler.
      /// </summary>
      private SQLiteAsyncConnection GetAsyncConnection()
      {
         return new SQLiteAsyncConnection(GetLockedConnection, _scheduler, TaskCreationOptions.None);
      }

      /// <summary>
      /// The Select is deferred, but GetAll has already loaded the rows into a list, so enumerating
      /// it runs no further query.
      /// </summary>
      private IEnumerable<string> GetDependencyTraitNames(string name)
      {
         return GetAll<TraitDependency>(t => t.TraitName == name).Select(t => t.DependencyTraitName);
      }

      /// <summary>
      /// A cache hit skips the database. An unknown descriptor reports String without being cached,
      /// so it is looked up again on the next call.
      /// </summary>
      private DataType GetDescriptorType(string descriptorName, int type)
      {
         if (_descriptorTypeMap.ContainsKey(descriptorName))
         {
            return _descriptorTypeMap[descriptorName];
         }

         var desc = GetOrNull<PlotDataDescriptor>(d => d.Name == descriptorName && d.Type == type);
         if (desc == null)
         {
            return DataType.String;
         }

         _descriptorTypeMap.Add(descriptorName, desc.DataType);

         return desc.DataType;
      }

      /// <summary>
      /// Counts base-cycle rows of the plot whose name is not in the list. Arguments go in
      /// placeholder order: plot id, the RepId when present, the cycle, then the names. For
      /// example, with Weight and Color stored and ["Weight"] given, the count is 1.
      /// </summary>
      private int GetExclusiveDescriptorDataCount(PlotKey plotKey, IEnumerable<string> descriptorNames, DateTime? repId = null,
         int cycle = PlotData.TotalCycle)
      {
         var enumerable = descriptorNames as string[] ?? descriptorNames.ToArray();
         var parameterList = BuildInclusiveParameterList(enumerable);

         var plotId = InternalPlot.GetId(plotKey);

         if (repId == null)
         {
            var args = (new object[] { plotId, cycle }).Concat(enumerable).ToArray();

            return GetScalar<int>($"SELECT COUNT(*) FROM PlotData WHERE PlotId = ? AND RepId IS NULL AND Cycle = ? AND DescriptorName NOT IN {parameterList};", args);
         }

         var args2 = (new object[] { plotId, AdjustRepId(repId), cycle }).Concat(enumerable).ToArray();

         return GetScalar<int>($"SELECT COUNT(*) FROM PlotData WHERE PlotId = ? AND RepId = ? AND Cycle = ? AND DescriptorName NOT IN {parameterList};", args2);
      }

      private IdentifierData GetIdentifierData(IdentifierDataKey identifierDataKey, DataType descriptorType)
      {
         var plotId = InternalPlot.GetId(identifierDataKey.PlotKey);

         var data = Get<PlotData>(pd => pd.PlotId == plotId && pd.DescriptorName == identifierDataKey.IdentifierName && pd.RepId == null && pd.Cycle == PlotData.TotalCycle);

         return data?.ToIdentifierData(descriptorType);
      }

      private IdentifierData GetIdentifierData(PlotData plotData)
      {
         var descriptorType = GetDescriptorType(plotData.DescriptorName, PlotDataDescriptor.IdentifierType);
         return plotData.ToIdentifierData(descriptorType);
      }

      /// <summary>
      /// Counts rows of the plot whose name is in the list. The save methods upsert one row per
      /// plot, name, RepId and cycle, so the count is the number of listed names that have data.
      /// </summary>
      private int GetAllInclusiveDescriptorDataCount(PlotKey plotKey, IEnumerable<string> descriptorNames, DateTime? repId = null,
         int cycle = PlotData.TotalCycle)
      {
         var enumerable = descriptorNames as string[] ?? descriptorNames.ToArray();
         var parameterList = BuildInclusiveParameterList(enumerable);

         var plotId = InternalPlot.GetId(plotKey);

         if (repId == null)
         {
            var args = (new object[] { plotId, cycle }).Concat(enumerable).ToArray();

            return GetScalar<int>($"SELECT COUNT(*) FROM PlotData WHERE PlotId = ? AND RepId IS NULL AND Cycle = ? AND DescriptorName IN {parameterList};", args);
         }

         var args2 = (new object[] { plotId, AdjustRepId(repId), cycle }).Concat(enumerable).ToArray();

         return GetScalar<int>($"SELECT COUNT(*) FROM PlotData WHERE PlotId = ? AND RepId = ? AND Cycle = ? AND DescriptorName IN {parameterList};", args2);
      }

      /// <summary>
      /// Gives 1 when at least one listed name has a row and 0 otherwise, because an EXISTS query
      /// with no row reads as 0.
      /// </summary>
      private int GetAnyInclusiveDescriptorDataCount(PlotKey plotKey, IEnumerable<string> descriptorNames, DateTime? repId = null,
         int cycle = PlotData.TotalCycle)
      {
         var enumerable = descriptorNames as string[] ?? descriptorNames.ToArray();
         var parameterList = BuildInclusiveParameterList(enumerable);

         var plotId = InternalPlot.GetId(plotKey);

         if (repId == null)
         {
            var args = (new object[] { plotId, cycle }).Concat(enumerable).ToArray();

            return GetScalar<int>($"SELECT 1 WHERE EXISTS (SELECT Id FROM PlotData WHERE PlotId = ? AND RepId IS NULL AND Cycle = ? AND DescriptorName IN {parameterList});", args);
         }

         var args2 = (new object[] { plotId, AdjustRepId(repId), cycle }).Concat(enumerable).ToArray();

         return GetScalar<int>($"SELECT 1 WHERE EXISTS(SELECT Id FROM PlotData WHERE PlotId = ? AND RepId = ? AND Cycle = ? AND DescriptorName IN {parameterList});", args2);
      }

      /// <summary>
      /// Opens the file on first use under the lock and returns the shared connection. The false
      /// argument is the library's storeDateTimeAsTicks flag, so DateTime values such as RepId are
      /// stored as text. After Dispose it throws instead of reopening.
      /// </summary>
      private SQLiteConnectionWithLock GetLockedConnection()
      {
         lock (_connectionGate)
         {
            if (_disposed)
            {
               throw new ObjectDisposedException(GetType().Name);
            }

            return _connection ?? (_connection = new SQLiteConnectionWithLock(Platform, new SQLiteConnectionString(_path, false)));
         }
      }

      /// <summary>
      /// Returns the first row matching the predicate, which the library turns into SQL, or null
      /// when none does.
      /// </summary>
      private T GetOrNull<T>(Expression<Func<T, bool>> predicate) where T : class, new()
      {
         var connection = GetAsyncConnection();

         var task = connection.Table<T>().Where(predicate).FirstOrDefaultAsync();
         task.Wait();

         return task.Result;
      }

      /// <summary>
      /// Returns the first column of the first row converted to T, blocking until the query ends.
      /// </summary>
      private T GetScalar<T>(string sql, params object[] args)
      {
         var connection = GetAsyncConnection();

         var task = connection.ExecuteScalarAsync<T>(sql, args);
         task.Wait();

         return task.Result;
      }

      /// <summary>
      /// Reads a single row for the key's plot and trait at the given cycle, which defaults to the
      /// base cycle. It returns null when no row matches.
      /// </summary>
      private TraitData GetTraitData(TraitDataKey traitDataKey, DataType descriptorType, int cycle = PlotData.TotalCycle)
      {
         var plotId = InternalPlot.GetId(traitDataKey.PlotKey);

         // A null RepetitiveId translates to an IS NULL test. Otherwise the RepId is matched
         // by date.
         var repId = AdjustRepId(traitDataKey.RepetitiveId);
         var data = Get<PlotData>(
               pd =>
                  pd.PlotId == plotId && pd.DescriptorName == traitDataKey.TraitName && pd.RepId == repId && pd.Cycle == cycle);

         return data?.ToTraitData(descriptorType);
      }

      /// <summary>
      /// Looks up the row's type as a trait. A name with no descriptor falls back to String.
      /// </summary>
      private TraitData GetTraitData(PlotData plotData)
      {
         var descriptorType = GetDescriptorType(plotData.DescriptorName, PlotDataDescriptor.TraitType);
         return plotData.ToTraitData(descriptorType);
      }

      /// <summary>
      /// True when the matching row count equals the number of names. With Weight and Moisture
      /// stored, the three grain gage names give 2 against 3, which is false.
      /// </summary>
      private bool HasDataForAllDescriptors(PlotKey plotKey, IList<string> descriptorNames, DateTime? repId = null, int cycle = PlotData.TotalCycle)
      {
         return GetAllInclusiveDescriptorDataCount(plotKey, descriptorNames, repId, cycle) == descriptorNames.Count;
      }

      private bool HasDataForAnyDescriptors(PlotKey plotKey, IEnumerable<string> descriptorNames, DateTime? repId = null,
         int cycle = PlotData.TotalCycle)
      {
         return GetAnyInclusiveDescriptorDataCount(plotKey, descriptorNames, repId, cycle) > 0;
      }

      /// <summary>
      /// Chooses IS NULL or a date-only comparison for the RepId, as DeletePlotData does, so the
      /// check finds the same rows the save methods write.
      /// </summary>
      private bool HasPlotData(PlotKey plotKey, string descriptorName, DateTime? repId = null, int cycle = PlotData.TotalCycle)
      {
         if (!repId.HasValue)
         {
            return GetScalar<int>("SELECT 1 WHERE EXISTS (SELECT Id FROM PlotData WHERE PlotId = ? AND DescriptorName = ? AND RepId IS NULL AND Cycle = ?)",
                  InternalPlot.GetId(plotKey), descriptorName, cycle) == 1;
         }

         return GetScalar<int>("SELECT 1 WHERE EXISTS (SELECT Id FROM PlotData WHERE PlotId = ? AND DescriptorName = ? AND RepId = ? AND Cycle = ?)",
               InternalPlot.GetId(plotKey), descriptorName, AdjustRepId(repId), cycle) == 1;
      }

      /// <summary>
      /// Inserts without checking for an existing row. The callers here only insert after finding
      /// none.
      /// </summary>
      private void Insert<T>(T obj)
      {
         var connection = GetAsyncConnection();

         connection.InsertAsync(obj).Wait();
      }

      /// <summary>
      /// Forces both trait name lists to be read again on their next use.
      /// </summary>
      private void InvalidateTraits()
      {
         _customTraitDescriptors = null;
         _allTraitDescriptors = null;
      }

      /// <summary>
      /// Identifier rows never carry a RepId. An existing row keeps its TimeStamp, unlike
      /// SetTraitData. The action sets one typed column, and the other columns of an existing row
      /// keep their old values.
      /// </summary>
      private void SetIdentifierData(IdentifierDataKey dataKey, Action<PlotData> setAction, int cycle = PlotData.TotalCycle)
      {
         if (setAction == null)
         {
            throw new ArgumentNullException(nameof(setAction));
         }

         var plotId = InternalPlot.GetId(dataKey.PlotKey);

         var existing =
               GetOrNull<PlotData>(pd => pd.PlotId == plotId && pd.DescriptorName == dataKey.IdentifierName && pd.RepId == null && pd.Cycle == cycle);

         if (existing == null)
         {
            existing = new PlotData(plotId, dataKey.IdentifierName, cycle: cycle);
            setAction(existing);
            Insert(existing);
         }
         else
         {
            setAction(existing);
            UpdateOrInsert(existing);
         }
      }

      /// <summary>
      /// The converter turns the value into a string. An empty result deletes the key, as
      /// SetCurrentCollectionMode relies on for null.
      /// </summary>
      private void SetKeyValue<T>(string key, T value, Func<T, string> converter)
      {
         SetKeyValue(key, converter(value));
      }

      /// <summary>
      /// An empty or null value deletes the key, so TryGetKeyValue and HasSetting never see an
      /// empty stored value.
      /// </summary>
      private void SetKeyValue(string key, string value)
      {
         if (string.IsNullOrEmpty(value))
         {
            ClearKeyValue(key);
            return;
         }

         var kv = new KeyValue {Key = key, Value = value};
         UpdateOrInsert(kv);
      }

      /// <summary>
      /// Finds the row by plot, name, date-only RepId and cycle. A missing row is created and
      /// inserted; an existing one gets a fresh TimeStamp, then the new value. Only the column that
      /// setAction writes changes.
      /// </summary>
      private void SetTraitData(TraitDataKey dataKey, Action<PlotData> setAction, int cycle = PlotData.TotalCycle)
      {
         if (setAction == null)
         {
            throw new ArgumentNullException(nameof(setAction));
         }

         var plotId = InternalPlot.GetId(dataKey.PlotKey);

         // The RepId is passed through AdjustRepId here, so the stored row matches the date-based
         // delete and Has* checks.
         var repId = AdjustRepId(dataKey.RepetitiveId);
         var existing =
            GetOrNull<PlotData>(
               pd =>
                  pd.PlotId == plotId && pd.DescriptorName == dataKey.TraitName && pd.RepId == repId && pd.Cycle == cycle);

         if (existing == null)
         {
            existing = new PlotData(plotId, dataKey.TraitName, cycle, repId);
            setAction(existing);
            Insert(existing);
         }
         else
         {
            existing.TimeStamp = DateTime.Now;
            setAction(existing);
            UpdateOrInsert(existing);
         }
      }

      /// <summary>
      /// Returns false with default(T) when the key is missing or its value is empty. Otherwise the
      /// converter's result is returned, and any exception it throws reaches the caller.
      /// </summary>
      private bool TryGetKeyValue<T>(string key, Func<string, T> converter, out T value)
      {
         var connection = GetAsyncConnection();

         var task = connection.Table<KeyValue>().Where(kv => kv.Key == key).FirstOrDefaultAsync();
         task.Wait();

         if (task.Result == null || string.IsNullOrEmpty(task.Result.Value))
         {
            value = default(T);
            return false;
         }

         value = converter(task.Result.Value);
         return true;
      }

      /// <summary>
      /// UpdateAsync matches by primary key and returns the number of rows changed. When that is 0
      /// the object is inserted instead. The two steps are separate calls, not one transaction.
      /// </summary>
      private void UpdateOrInsert<T>(T obj)
      {
         SQLiteAsyncConnection connection = GetAsyncConnection();

         Task<int> task = connection.UpdateAsync(obj);
         task.Wait();
         if (task.Result == 0)
         {
            connection.InsertAsync(obj).Wait();
         }
      }

      /// <summary>
      /// Receives the Range and Row columns from GetPlotKey's raw query, matched by column name.
      /// </summary>
      private class RangeRowResult
      {
         public int Range { get; set; }
         public int Row { get; set; }
      }

      /// <summary>
      /// Receives the "Value" alias used by GetRepetitiveIds.
      /// </summary>
      private class DateTimeResult
      {
         public DateTime Value { get; set; }
      }

      /// <summary>
      /// Receives the "Result" alias used by the id and sequence-number queries.
      /// </summary>
      private class IntResult
      {
         public int Result { get; set; }
      }
   }
}

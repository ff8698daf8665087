/*
 * Reads a CSV file, works out which columns most likely hold range and plot numbers and how large
 * the map should be, lets the user adjust those guesses, and then builds a map from them. Load
 * runs GetCsvExtraction on a background task, then AnalyzeExtraction stores a CsvImportAnalysis in
 * _analysis and fills the candidate lists and selected columns. Setting a selected column fires a
 * change handler that recomputes increment, size and start for that axis. StartImport is reached
 * from Load during smart import or from Proceed; it turns the validated numbers into a MapInfo and
 * hands the parent a callback that runs a CsvMapImporter. _analysis must be set by a successful
 * analysis before StartImport runs or the plot column changes, because both dereference it.
 */
using System.Globalization;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.ViewModels.Maps;
using ELBELIA.Alta.Views;
using DorneBex.Core;
using DorneBex.Core.Csv;
using DorneBex.Core.Diagnostics;
using DorneBex.Core.IO;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Mvvm.ViewModel.Validation;
using Microsoft.Extensions.Logging;
using IView = DorneBex.Mvvm.IView;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
///     All logic for the CSV map importer.
/// </summary>
public partial class CsvMapImportViewModel : ImportViewModel
{
 /// <summary>
 /// These bounds feed the Range validation attributes below and also serve as fallback values; only
 /// the starting range and plot may go down to 0.
 /// </summary>
 public const uint RangesDeepMinimum = 1u;
 public const uint RangesDeepMaximum = 999u;
 public const uint RangesDeepDefault = 1u;
 public const uint PlotsWideMinimum = 1u;
 public const uint PlotsWideMaximum = 999u;
 public const uint PlotsWideDefault = 10u;
 public const uint RangeIncrementMinimum = 1u;
 public const uint RangeIncrementMaximum = 10000u;
 public const uint RangeIncrementDefault = 1u;
 public const uint PlotIncrementMinimum = 1u;
 public const uint PlotIncrementMaximum = 10000u;
 public const uint PlotIncrementDefault = 1u;
 public const uint StartingRangeMinimum = 0u;
 public const uint StartingRangeMaximum = 9999u;
 public const uint StartingRangeDefault = 1u;
 public const uint StartingPlotMinimum = 0u;
 public const uint StartingPlotMaximum = 9999u;
 public const uint StartingPlotDefault = 1u;

 /// <summary>
 /// Used to create typed loggers for the CsvImportAnalysis and CsvMapImporter instances built per
 /// file.
 /// </summary>
 private readonly ILoggerFactory _loggerFactory;
 /// <summary>
 /// Null until AnalyzeExtraction succeeds; StartImport and the column change handlers read it.
 /// </summary>
 private CsvImportAnalysis? _analysis;
 /// <summary>
 /// The most recent reader progress event, reset for each extraction; Load uses it to report
 /// roughly where a failure happened.
 /// </summary>
 private ProgressEventArgs? _lastProgress;

 /// <summary>
 /// Set from the plot column change handler when the new column is a filler candidate; when true,
 /// StartImport builds a CSV4Row map of doubled width.
 /// </summary>
 [ObservableProperty]
 private bool _as4Row;

 /// <summary>
 /// Range choices exclude filler candidate columns, while plot choices keep every integer column.
 /// </summary>
 [ObservableProperty]
 private IList<string> _rangeCandidates;

 [ObservableProperty]
 private IList<string> _plotCandidates;

 /// <summary>
 /// Assigning either selected column runs the matching partial change handler at the end of the
 /// class.
 /// </summary>
 [ObservableProperty]
 private string _selectedRangeColumn;

 [ObservableProperty]
 private string _selectedPlotColumn;

 /// <summary>
 /// Errors are raised through data error notification, so an out-of-range value makes CanProceed
 /// report false.
 /// </summary>
 [ObservableProperty]
 [NotifyDataErrorInfo]
 [Range(RangesDeepMinimum, RangesDeepMaximum, ErrorMessageResourceName = "Validation_0_Must_Be_Between_1_2", ErrorMessageResourceType = typeof(Resource), ErrorArguments = new object[] { "RangesDeep", RangesDeepMinimum, RangesDeepMaximum }, ErrorArgumentsResourceType = typeof(Resource))]
 private uint _rangesDeep = RangesDeepDefault;

 [ObservableProperty]
 [NotifyDataErrorInfo]
 [Range(PlotsWideMinimum, PlotsWideMaximum, ErrorMessageResourceName = "Validation_0_Must_Be_Between_1_2", ErrorMessageResourceType = typeof(Resource), ErrorArguments = new object[] { "PlotsWide", PlotsWideMinimum, PlotsWideMaximum }, ErrorArgumentsResourceType = typeof(Resource))]
 private uint _plotsWide = PlotsWideDefault;

 [ObservableProperty]
 [NotifyDataErrorInfo]
 [Range(RangeIncrementMinimum, RangeIncrementMaximum, ErrorMessageResourceName = "Validation_0_Must_Be_Between_1_2", ErrorMessageResourceType = typeof(Resource), ErrorArguments = new object[] { "RangeIncrement", RangeIncrementMinimum, RangeIncrementMaximum }, ErrorArgumentsResourceType = typeof(Resource))]
 private uint _rangeIncrement = RangeIncrementDefault;

 [ObservableProperty]
 [NotifyDataErrorInfo]
 [Range(PlotIncrementMinimum, PlotIncrementMaximum, ErrorMessageResourceName = "Validation_0_Must_Be_Between_1_2", ErrorMessageResourceType = typeof(Resource), ErrorArguments = new object[] { "PlotIncrement", PlotIncrementMinimum, PlotIncrementMaximum }, ErrorArgumentsResourceType = typeof(Resource))]
 private uint _plotIncrement = PlotIncrementDefault;

 [ObservableProperty]
 [NotifyDataErrorInfo]
 [Range(StartingRangeMinimum, StartingRangeMaximum, ErrorMessageResourceName = "Validation_0_Must_Be_Between_1_2", ErrorMessageResourceType = typeof(Resource), ErrorArguments = new object[] { "StartingRange", StartingRangeMinimum, StartingRangeMaximum }, ErrorArgumentsResourceType = typeof(Resource))]
 private uint _startingRange = StartingRangeDefault;

 [ObservableProperty]
 [NotifyDataErrorInfo]
 [Range(StartingPlotMinimum, StartingPlotMaximum, ErrorMessageResourceName = "Validation_0_Must_Be_Between_1_2", ErrorMessageResourceType = typeof(Resource), ErrorArguments = new object[] { "StartingPlot", StartingPlotMinimum, StartingPlotMaximum }, ErrorArgumentsResourceType = typeof(Resource))]
 private uint _startingPlot = StartingPlotDefault;

 public CsvMapImportViewModel(ImportMapViewModel parent, ILoggerFactory loggerFactory)
  : base(parent, loggerFactory)
 {
  // The null check happens only after the base constructor has already received the same factory.
  _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
 }

 public override bool CanProceed()
 {
  // Smart import also gates its automatic start on this check.
  return ValidateConfiguration();
 }

 /// <summary>
 /// Loads and analyzes the given import file.
 /// </summary>
 /// <param name="importFile">The import file.</param>
 public async Task Load(FilePath importFile)
 {
  // One source backs both the user's cancel button on the progress message and the analysis task.
  using var cancellation = new CancellationTokenSource();
  await using var analyzeProgressMessage = new ProgressMessage(Resource.Loading, null, true, cancellation);
  await analyzeProgressMessage.Show().ConfigureAwait(false);

  CsvExtraction? extraction;
  try
  {
   // Reading runs off the calling thread; a null result means the file was missing or the read was
   // aborted, and GetCsvExtraction has already posted a notice in both cases.
   extraction = await Task.Run(() => GetCsvExtraction(importFile, analyzeProgressMessage)).ConfigureAwait(false);
  }
  catch (IOException ioException)
  {
   // An IOException gets a warning whose button advances to the next queued file instead of the
   // generic aborted path.
   Logger.LogError(ioException);
   await UserNotification.ShowWarning(
    string.Format(Resource.FailedToOpenFileFormatError, importFile, ioException.Message),
    Resource.ImportToolboxViewModel_OnCreateMapCompleted_Import_error,
    NotificationAction.ForAction(Parent.AdvanceToNextImportFile, Resource.Ok)).ConfigureAwait(false);
   await analyzeProgressMessage.Hide().ConfigureAwait(false);
   return;
  }
  catch (Exception exception)
  {
   var lineInfo = string.Empty;
   if (_lastProgress is not null)
   {
    lineInfo = string.Format(Resource.ImportErrorOcurredAroundLine_0_About_1_ThroughTheFile, _lastProgress.CurrentWork + 1, _lastProgress.ProgressPercent);
   }

   await UserNotification.ShowError(lineInfo + exception.GetType().Name + ": " + exception.Message, Resource.Import_Failed).ConfigureAwait(false);
   await analyzeProgressMessage.Hide().ConfigureAwait(false);
   ShowAbortedMessage(importFile);
   return;
  }

  if (extraction is null)
  {
   // Nothing more to tell the user, since GetCsvExtraction already posted its message.
   return;
  }

  analyzeProgressMessage.Status = Resource.StartingAnalysis;
  try
  {
   // The token passed here only stops the task from starting if it is already cancelled;
   // RunAnalysis itself watches the notifier's token.
   await Task.Run(() => AnalyzeExtraction(extraction, analyzeProgressMessage), cancellation.Token).ConfigureAwait(false);

   // Smart import continues on its own only when the configuration validates and the analysis
   // found eligible columns; if none were found it pauses with a toast, and if they were found but
   // validation fails it waits silently for the user.
   if (Parent.IsSmartImport && CanProceed() && _analysis.FoundEligibleRangeRowCandidates)
   {
    await StartImport(importFile).ConfigureAwait(false);
   }
   else if (!_analysis.FoundEligibleRangeRowCandidates && Parent.IsSmartImport)
   {
    await ToastNotification.ShowWarning(Resource.SmartImportRangeRowNotDeterminedMessage, Resource.SmartImportPaused).ConfigureAwait(false);
   }
  }
  catch (OperationCanceledException)
  {
   // Cancellation during analysis is reported like any other aborted file.
   ShowAbortedMessage(importFile);
  }
  catch (Exception exception)
  {
   // Any other analysis failure, including the InvalidDataException cases thrown by
   // AnalyzeExtraction, shows its message and then the aborted notice.
   await UserNotification.ShowError(exception.Message, Resource.FailedToAnalyzeFile).ConfigureAwait(false);
   ShowAbortedMessage(importFile);
  }
 }

 public override async Task<bool> Proceed(FilePath importFile)
 {
  await StartImport(importFile).ConfigureAwait(false);
  // Always reports success; exceptions from StartImport propagate to the caller instead.
  return true;
 }

 protected override IView CreateView()
 {
  return ViewFactory.CreateView<CsvMapImportView>();
 }

 /// <summary>
 /// Analyzes the CSV extraction.
 /// </summary>
 /// <param name="extraction">The CSV extraction.</param>
 /// <param name="progressNotifier">The progress notifier.</param>
 internal void AnalyzeExtraction(CsvExtraction extraction, IProgressNotifier progressNotifier)
 {
  if (extraction.ParseErrors is not null)
  {
   // The counter is checked after incrementing, so at most six parse errors are toasted before the
   // loop breaks.
   var errorCount = 0;
   foreach (var error in extraction.ParseErrors)
   {
    ToastNotificationPost.SendWarning(error.ToString(), Resource.CsvFormatWarning);

    errorCount++;
    if (errorCount > 5)
    {
     break;
    }
   }
  }

  // True when the payload or header is null or has fewer than two columns, since range and plot
  // each need their own column.
  if (extraction.CsvPayload?.Header?.Count is not > 1)
  {
   throw new InvalidDataException(
    Resource.The_CSV_file_header_appears_to_be_in_an_invalid_format___Columns_must_exist_for_at_least_Range___Row);
  }

  _analysis = new CsvImportAnalysis(extraction.CsvPayload, _loggerFactory.CreateLogger<CsvImportAnalysis>());
  // Subscribed before RunAnalysis so that its progress reaches the notifier.
  _analysis.ProgressChanged += (_, args) =>
  {
   progressNotifier.UpdateProgress(Progress.FromRatio(args.ProgressPercent));
   progressNotifier.UpdateStatus(string.Format(Resource.AnalyzingProgressMessage, args.CurrentWork, args.TotalWork));
  };

  _analysis.RunAnalysis(progressNotifier.CancellationToken);

  if (_analysis.IsPartial)
  {
   ToastNotificationPost.SendWarning(Resource.LargeImportFileWarningMessage, Resource.LargeImportFile);
  }

  if (_analysis.HasDuplicateHeaderColumns)
  {
   // With names such as Plot, Entry and Rep, the message shows Plot and two others; a single
   // duplicate is shown quoted.
   var columns = _analysis.DuplicateHeaderNames.Count > 1
    ? string.Format(Resource.CsvMapImportViewModel_AnalyzeExtraction___0__and__1__others_, _analysis.DuplicateHeaderNames[0], _analysis.DuplicateHeaderNames.Count - 1 )
    : "'" + _analysis.DuplicateHeaderNames.First() + "'";

   throw new InvalidDataException(
    string.Format(
     Resource
      .CsvMapImportViewModel_AnalyzeExtraction_The_CSV_data_contains_duplicate_column_names__This_is_currently_not_supported__Please_remove_duplicate_column_s___0__and_try_again_,
     columns));
  }

  // Ranges are usually the smaller values, plots the larger so we'll make them available for this scenario only
  RangeCandidates = _analysis.IntegerColumns
   .Where(column => !_analysis.IsFillerCandidate(column))
   .ToList();
  // Filler candidates stay available for plots because choosing one switches the map to the
  // four-row layout.
  PlotCandidates = _analysis.IntegerColumns;

  // These assignments fire the change handlers, which recompute range and plot estimates from
  // _analysis, so they must come after _analysis is set; the plot handler also updates As4Row.
  var (rangeColumn, plotColumn) = _analysis.FindBestRangeRowCandidates();
  SelectedRangeColumn = rangeColumn;
  SelectedPlotColumn = plotColumn;

  // This check runs after the columns are selected, so the properties may already hold estimates
  // when the exception is thrown.
  if (_analysis.IntegerColumns.Count <= 1)
  {
   throw new InvalidDataException(
    Resource
     .The_CSV_data_does_not_include_numeric_columns_to_represent_Range_and_Row___Make_sure_the_columns_you_are_using_to_represent_Range_Row_only_include_numeric_values);
  }

  // Identical picks only warn, leaving the user to correct them in the view.
  if (SelectedRangeColumn == SelectedPlotColumn)
  {
   ToastNotificationPost.SendWarning(
    Resource
     .Range___Row_Columns_are_likely_incorrect_and_need_manual_correction___This_may_indicate_that_there_is_a_formatting_error_within_the_CSV_file_,
    Resource.FailedToAnalyzeFile);
  }

  // Reserved columns are reported only when trait import is off; with it on, the method ends
  // quietly.
  if (!_analysis.HasReservedHeaderColumns || Settings.Default.ImportDataAsTrait)
  {
   return;
  }

  // Names are joined with the current UI culture's list separator and a space, giving Weight,
  // Moisture under an en-US culture.
  var headerNames = string.Join(CultureInfo.CurrentUICulture.TextInfo.ListSeparator + " ", _analysis.ReservedHeaderNames);
  Logger.LogWarning("CSV file contains reserved traits {ReservedHeaderNames}. These columns will not be imported.", headerNames);
  ToastNotificationPost.SendWarning(
   string.Format(
    Resource
     .CsvMapImportViewModel_AnalyzeExtraction_CSV_file_contains_reserved_traits__0___These_columns_will_not_be_imported_,
    headerNames),
   Resource.CsvMapImportViewModel_AnalyzeExtraction_Ignoring_CSV_Column_Data);
 }

 /// <summary>
 /// Gets the CSV extraction.
 /// </summary>
 /// <param name="importFile">The import file.</param>
 /// <param name="progressNotifier">The progress notifier.</param>
 internal CsvExtraction? GetCsvExtraction(FilePath importFile, IProgressNotifier progressNotifier)
 {
  // Cleared so a failure on this file never reports a line position from a previous file.
  _lastProgress = null;
  if (!File.Exists(importFile))
  {
   // A missing file produces a warning whose button moves on to the next file, and no extraction.
   UserNotificationPost.SendWarning(string.Format(Resource.FailedToOpenFileDoseNotExistFormatMessage, importFile), Resource.ImportToolboxViewModel_OnCreateMapCompleted_Import_error, NotificationAction.ForAction(Parent.AdvanceToNextImportFile, Resource.Ok));

   return null;
  }

  var aborted = false;

  CsvExtraction? extraction;
  // Opened outside the using block and copied to abortStream so the progress handler can dispose
  // it to stop reading midway.
  var dataStream = File.OpenRead(importFile);
  using (var reader = new StreamReader(dataStream))
  {
   var abortStream = dataStream;

   progressNotifier.UpdateStatus(Resource.ReadingFile);
   var csvImporter = new CsvImporter(reader);
   csvImporter.ProgressChanged += (_, args) =>
    {
     // After an abort, later progress events are ignored, so the size error and abort happen only
     // once.
     if (aborted)
     {
      return;
     }

     progressNotifier.UpdateProgress(Progress.FromRatio(args.ProgressPercent));
     progressNotifier.UpdateStatus(string.IsNullOrEmpty(args.Status)
      ? string.Format(Resource.LoadingProgressMessageFormat, args.CurrentWork, args.TotalWork)
      : args.Status);

     // The import screen is super slow and will freeze up the UI if trying to import files with >998,001 rows of data
     // Thus we need to abort if that is the case
     if (args.TotalWork > 998_001)
     {
      // The limit 998,001 equals 999 by 999, the largest map the RangesDeep and PlotsWide maxima
      // allow.
      UserNotificationPost.SendError(Resource.ImportFileIsTooLargeMessage, Resource.MapSizeExceeded);
     }

     if (progressNotifier.CancellationToken.IsCancellationRequested || args.TotalWork > 998_001)
     {
      Logger.LogWarning("Aborting import of {File} at line {Current} of {Total}", importFile, args.CurrentWork, args.TotalWork);
      aborted = true;
      // Disposing the stream makes the reader's next read throw ObjectDisposedException, which the
      // catch below absorbs.
      abortStream.Dispose();
     }

     _lastProgress = args;
    };
   try
   {
    extraction = csvImporter.ExtractCsvPayload();
   }
   catch (ObjectDisposedException ode)
   {
    // The disposed-stream exception is swallowed only when it came from cancellation or the abort
    // above; otherwise it is logged and rethrown to Load.
    extraction = null;
    if (!progressNotifier.CancellationToken.IsCancellationRequested && !aborted)
    {
     Logger.LogError(ode);
     throw;
    }
   }
  }

  // An aborted read has already disposed the stream, so only the aborted notice is needed.
  if (!aborted)
  {
   dataStream.Dispose();
  }
  else
  {
   ShowAbortedMessage(importFile);
  }

  return extraction;
 }


 /// <summary>
 /// Get range estimates for a given column.
 /// </summary>
 /// <param name="analysis">The import analysis.</param>
 private void InvalidateRangeInfo(CsvImportAnalysis? analysis)
 {
  if (analysis is null)
  {
   // With no analysis, the range fields fall back to 1 for increment, depth and starting range.
   RangeIncrement = RangeIncrementMinimum;
   RangesDeep = RangesDeepMinimum;
   StartingRange = StartingRangeDefault;
   return;
  }

  // Increment, size and start are all estimated from the currently selected range column and cast
  // to uint; the validation attributes then judge the results.
  RangeIncrement = (uint)analysis.DetermineIncrement(SelectedRangeColumn);
  RangesDeep = (uint)analysis.DetermineSize(SelectedRangeColumn);
  StartingRange = (uint)analysis.DetermineStart(SelectedRangeColumn);
 }

 /// <summary>
 /// Get plot estimates for a given column.
 /// </summary>
 /// <param name="analysis">The import analysis.</param>
 private void InvalidatePlotInfo(CsvImportAnalysis? analysis)
 {
  if (analysis is null)
  {
   // Same fallback as the range side: increment, width and starting plot all become 1.
   PlotIncrement = PlotIncrementMinimum;
   PlotsWide = PlotsWideMinimum;
   StartingPlot = StartingPlotDefault;
   return;
  }

  // Estimates come from the currently selected plot column in the same way as for ranges.
  PlotIncrement = (uint)analysis.DetermineIncrement(SelectedPlotColumn);
  PlotsWide = (uint)analysis.DetermineSize(SelectedPlotColumn);
  StartingPlot = (uint)analysis.DetermineStart(SelectedPlotColumn);
 }

 private void ShowAbortedMessage(FilePath importFile)
 {
  // The button on this warning advances the parent to its next import file.
  UserNotificationPost.SendWarning(string.Format(Resource.AbortedImportMessageFormat, importFile), Resource.ImportToolboxViewModel_OnCreateMapCompleted_Import_error, NotificationAction.ForAction(Parent.AdvanceToNextImportFile, Resource.Ok));
 }

 private async Task StartImport(FilePath importFile)
 {
  // The validated uint settings are cast to int for the map model; the trimmed MapName becomes the
  // map's name.
  var mapInfo = new MapInfo(MapName.Trim(), new MapSize((int)RangesDeep, (int)PlotsWide), new PlotPosition((int)StartingRange, (int)StartingPlot))
  {
   Description = Description,
   RangeIncrement = (int)RangeIncrement,
   RowIncrement = (int)PlotIncrement,
  };

  // Either a filler plot column or the As4Row flag selects the four-row type and doubles the
  // width, so 10 plots wide becomes 20.
  if (_analysis.IsFillerCandidate(SelectedPlotColumn) || As4Row)
  {
   mapInfo.MapType = MapType.CSV4Row;
   mapInfo.MapSize = new MapSize((int)RangesDeep, (int)PlotsWide * 2);
  }

  var importer = new CsvMapImporter(_analysis, _loggerFactory.CreateLogger<CsvMapImporter>());

  // Each error is counted, but only the first four are toasted; a summary follows after the map is
  // created when more than five occurred.
  var errorCount = 0;
  importer.ImportError += (_, error) =>
  {
   errorCount++;

   if (errorCount < 5)
   {
    ToastNotificationPost.SendWarning(error.ErrorMessage, Resource.Import_Error);
   }
  };

  List<string>? traitColumns = null;
  if (Settings.Default.ImportDataAsTrait)
  {
   var possibleTraits = string.Empty;
   if (!string.IsNullOrEmpty(Settings.Default.ImportTraits))
   {
    possibleTraits = Resource.ViewModelText_and + " " + Settings.Default.ImportTraits;
   }

   // In smart import the trait notice appears only for the first queued file, otherwise for every
   // import.
   if (!Parent.IsSmartImport || Parent.FilesToImport.ToList().IndexOf(importFile) == 0)
   {
    await ToastNotification.Show(
     string.Format(
      Resource._0___1___2__3__will_be_imported_as_trait_data_if_they_are_available,
      "Weight",
      "Moisture",
      "TestWeight",
      possibleTraits),
     Resource.Trait_Import_Enabled,
     NotificationSeverity.High).ConfigureAwait(false);
   }

   // Fixed trait names plus any space-separated names from the ImportTraits setting; the list
   // stays null when trait import is off.
   traitColumns =
    [
     "Weight",
     "Moisture",
     "TestWeight",
     "HopperWeight",
     ReservedTraits.TestWeightTrait.DisplayName,
     "__QuickNote"
    ];
   if (!string.IsNullOrEmpty(Settings.Default.ImportTraits))
   {
    traitColumns.AddRange(
     Settings.Default.ImportTraits.Split(' '));
   }
  }

  using var abortCancellation = new CancellationTokenSource();
  // The progress message starts with no title or status and can be cancelled through
  // abortCancellation.
  await using var progressMessage = await ProgressMessage.ShowAsync(null!, null!, true, abortCancellation).ConfigureAwait(false);
  // The map creation request calls back with a stream and a notifier, and the importer reads the
  // chosen range and plot columns plus trait columns from it.
  var request = Parent.BuildCreateMapRequest(
   mapInfo,
   progressMessage!,
   (s, n) =>
    importer!.Import(
     s!,
     SelectedRangeColumn!,
     SelectedPlotColumn!,
     n!,
     traitColumns!));

  // The new map's id is recorded with the parent before the error summary and success toast are
  // shown.
  var id = await Parent.MapProjectManager.CreateNewMap(request).ConfigureAwait(false);
  Parent.AddCompletedImport(id);

  if (errorCount > 5)
  {
   await ToastNotification.ShowError(
    string.Format(Resource.Import_file_contained__0__errors__Import_may_have_been_invalid_,
     errorCount),
    Resource.Import_Error).ConfigureAwait(false);
  }

  await ToastNotification.ShowSuccess(
   string.Format(Resource.ImportSuccessfulFormat, mapInfo.Name),
   Resource.MapImportComplete).ConfigureAwait(false);
 }

 /// <summary>
 /// Notifies when the selected range column has changed.
 /// </summary>
 /// <param name="value">The new value.</param>
 partial void OnSelectedRangeColumnChanged(string value)
 {
  // Null analysis resets range settings to their fallbacks instead of estimating.
  InvalidateRangeInfo(_analysis);
 }

 /// <summary>
 /// Notifies when the selected plot column has changed.
 /// </summary>
 /// <param name="value">The new value.</param>
 partial void OnSelectedPlotColumnChanged(string value)
 {
  // Plot estimates are refreshed, then the four-row flag follows whether the new column is a
  // filler candidate.
  InvalidatePlotInfo(_analysis);
  As4Row = _analysis.IsFillerCandidate(value);
 }
}

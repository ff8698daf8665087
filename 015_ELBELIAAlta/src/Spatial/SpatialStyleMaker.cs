/*
 * Turns a plot's stored data into a drawing style in two steps. GetPlotStyle queries the map
 * storage and builds a PlotStyle flag set: filler, grain gage data, custom trait data (flagged as
 * combine observations) and quick notes. GetSpatialStyle then maps an exact flag combination to a
 * SpatialStyle with white text and one fill colour for each kind of data present. Three base
 * colours, one per data kind, are combined into arrays in a fixed order: quick note, combine
 * observation, grain gage. Edited variants lighten each colour, and filler variants darken each
 * colour by 0.15. The derived arrays and colours are built on first read and kept in static fields
 * that all callers share.
 */
using System.Windows.Media;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.Spatial {
	public static class SpatialStyleMaker {
		#region Timing Variables
		public static double TimeRetreivingPlot;
		public static double TimeCheckingDataType;
		public static double TimeGettingGGData;
		public static double TimeGettingCustomData;
		public static double TimeGettingQuickNoteData;
		#endregion

		#region Color Constants
		/// <summary>
		/// Parsed from hex strings once, when the type is initialised.
		/// </summary>
		private static readonly Color CombineObsColor = "7C54A4".GetColorFromHexString();
		private static readonly Color GrainGageDataColor = "E7A24D".GetColorFromHexString();
		private static readonly Brush LightTextBrush = Brushes.White;
		private static readonly Color QuickNoteColor = "6498B2".GetColorFromHexString();
		#endregion

		#region SpatialStyle Color Lists
		/// <summary>
		/// Each field stays null until its property is first read; the property then builds the
		/// value and stores it.
		/// </summary>
		private static Color[] _allDataColor;
		private static Color[] _combineObsAndGgDataColor;
		private static Color[] _combineObsAndQuickNoteColor;
		private static Color[] _editedAllDataColor;
		private static Color[] _editedCombineObsAndGgDataColor;
		private static Color[] _editedCombineObsAndQuickNoteColor;
		/// <summary>
		/// These fields are nullable so that null can mean "not built yet" for a single colour,
		/// because a Color struct cannot be null.
		/// </summary>
		private static Color? _editedCombineObservationOnlyColor;
		private static Color? _editedGrainGageDataOnlyColor;
		private static Color[] _editedQuickNoteAndGgDataColor;
		private static Color? _editedQuickNoteOnlyColor;
		private static Color[] _filledAllDataColors;
		private static Color[] _fillerCombineObsAndGgDataColor;
		private static Color[] _fillerCombineObsAndQuickNoteColor;
		private static Color? _fillerCombineObservationOnlyColor;
		private static Color? _fillerGrainGageDataOnlyColor;
		private static Color[] _fillerQuickNoteAndGgDataColor;
		private static Color? _fillerQuickNoteOnlyColor;
		private static Color[] _quickNoteAndGgDataColor;

		/// <summary>
		/// Every read returns the same cached array instance, and SpatialStyle keeps the array it
		/// is given. Changing an element therefore changes every style that uses the array.
		/// </summary>
		public static Color[] AllDataColor {
			get { return _allDataColor ?? (_allDataColor = CreateAllDataColor()); }
		}
		public static Color[] CombineObsAndGgDataColor {
			get { return _combineObsAndGgDataColor ?? (_combineObsAndGgDataColor = CreateCombineObsAndGgDataColor()); }
		}
		public static Color[] CombineObsAndQuickNoteColor {
			get { return _combineObsAndQuickNoteColor ?? (_combineObsAndQuickNoteColor = CreateCombineObsAndQuickNoteColor()); }
		}
		/// <summary>
		/// Base colours are returned straight from the constants because they need no computing.
		/// </summary>
		public static Color CombineObservationsOnlyColor {
			get { return CombineObsColor; }
		}
		public static Color[] EditAllDataColor {
			get { return _editedAllDataColor ?? (_editedAllDataColor = CreateEditAllDataColor()); }
		}
		public static Color[] EditedCombineObsAndGgDataColor {
			get { return _editedCombineObsAndGgDataColor ?? (_editedCombineObsAndGgDataColor = CreateEditedCombineObsAndGgDataColor()); }
		}
		public static Color[] EditedCombineObsAndQuickNoteColor {
			get { return _editedCombineObsAndQuickNoteColor ?? (_editedCombineObsAndQuickNoteColor = CreateEditedCombineObsAndQuickNoteColor()); }
		}
		public static Color EditedCombineObservationOnlyColor {
			// The first read stores the lightened colour in the nullable field, and later reads
			// return the stored value.
			get { return _editedCombineObservationOnlyColor ?? (_editedCombineObservationOnlyColor = CreateEditedCombineObservationOnlyColor()) ?? new Color(); }
		}
		public static Color EditedGrainGageDataOnlyColor {
			get { return _editedGrainGageDataOnlyColor ?? (_editedGrainGageDataOnlyColor = CreateEditedGrainGageDataOnlyColor()) ?? new Color(); }
		}
		public static Color[] EditedQuickNoteAndGgDataColor {
			get { return _editedQuickNoteAndGgDataColor ?? (_editedQuickNoteAndGgDataColor = CreateEditedQuickNoteAndGgDataColor()); }
		}
		public static Color EditedQuickNoteOnlyColor {
			get { return _editedQuickNoteOnlyColor ?? (_editedQuickNoteOnlyColor = CreateEditedQuickNoteOnlyColor()) ?? new Color(); }
		}
		public static Color[] FillerAllDataColor {
			get { return _filledAllDataColors ?? (_filledAllDataColors = CreateFillerAllDataColor()); }
		}
		public static Color[] FillerCombineObsAndGgDataColor {
			get { return _fillerCombineObsAndGgDataColor ?? (_fillerCombineObsAndGgDataColor = CreateFillerCombineObsAndGgDataColor()); }
		}
		public static Color[] FillerCombineObsAndQuickNoteColor {
			get { return _fillerCombineObsAndQuickNoteColor ?? (_fillerCombineObsAndQuickNoteColor = CreateFillerCombineObsAndQuickNoteColor()); }
		}
		public static Color FillerCombineObservationOnlyColor {
			get { return _fillerCombineObservationOnlyColor ?? (_fillerCombineObservationOnlyColor = CreateFillerCombineObservationOnlyColor()) ?? new Color(); }
		}
		public static Color FillerGrainGageDataOnlyColor {
			get { return _fillerGrainGageDataOnlyColor ?? (_fillerGrainGageDataOnlyColor = CreateFillerGrainGageDataOnlyColor()) ?? new Color(); }
		}
		public static Color[] FillerQuickNoteAndGgDataColor {
			get { return _fillerQuickNoteAndGgDataColor ?? (_fillerQuickNoteAndGgDataColor = CreateFillerQuickNoteAndGgDataColor()); }
		}
		public static Color FillerQuickNoteOnlyColor {
			get { return _fillerQuickNoteOnlyColor ?? (_fillerQuickNoteOnlyColor = CreateFillerQuickNoteOnlyColor()) ?? new Color(); }
		}
		public static Color GrainGageDataOnlyColor {
			get { return GrainGageDataColor; }
		}
		public static Color[] QuickNoteAndGgDataColor {
			get { return _quickNoteAndGgDataColor ?? (_quickNoteAndGgDataColor = CreateQuickNoteAndGgDataColor()); }
		}
		public static Color QuickNoteOnlyColor {
			get { return QuickNoteColor; }
		}
		/// <summary>
		/// These are fixed named colours and are not cached; OutsideSubMapColor returns the same
		/// value as OutsideSubmapColor.
		/// </summary>
		public static Color FillerOnlyColor => Colors.IndianRed;
		public static Color OutsideSubmapColor => Colors.DarkGray;
		public static Color OutsideSubMapColor => OutsideSubmapColor;
		#endregion

		public static Color DarkenColor(Color color) {
			// Every filler colour passes through here, so all filler variants are darkened by the
			// same 0.15.
			return color.DarkenColorByAmount(0.15);
		}

		public static PlotStyle GetPlotStyle(PlotKey plotKey, IMapStorageAccess storageManager, bool searchRepetitiveTraits = true, bool searchRepetitiveDatasources = true) {
			// A null key or a null storage manager gives PlotStyle.None without touching storage.
			if (plotKey == null || storageManager == null) {
				return PlotStyle.None;
			}

			#region Get Plot Style

			var plotStyle = PlotStyle.None;
			// A null result means no plot is stored for this key.
			var plot = storageManager.CachedStorage.AsMapStorage().GetPlot(plotKey);

			// In a FourRow map, every even plot row is marked as filler whatever data it holds.
			// For example, PlotRow 4 gets IsFiller, while PlotRow 3 gets it only if its plot
			// status is Filler.
			if (storageManager.MapContext.MapType == MapType.FourRow && plotKey.PlotRow % 2 == 0) {
				plotStyle |= PlotStyle.IsFiller;
			}

			// Without a stored plot, only custom trait data and quick notes are checked, and grain
			// gage data and plot status are skipped. The result can then hold only IsFiller,
			// HasCombineObservations and HasQuickNoteData.
			if (plot == null) {
				if (storageManager.CachedStorage.AsMapStorage().HasCustomTraitData(plotKey)) {
					plotStyle |= PlotStyle.HasCombineObservations;
				} else if (searchRepetitiveTraits) {
					// The dated overload runs only when the plain check finds nothing and
					// searchRepetitiveTraits is true, and it receives today's date.
					if (storageManager.CachedStorage.AsMapStorage().HasCustomTraitData(plotKey, System.DateTime.Today)) {
						plotStyle |= PlotStyle.HasCombineObservations;
					}
				}

				if (storageManager.CachedStorage.AsMapStorage().HasQuickNote(plotKey)) {
					plotStyle |= PlotStyle.HasQuickNoteData;
				}

				return plotStyle;
			}

			// Only Filler status adds a flag; Active, NonActive, FillWithData and any other status
			// leave the flags unchanged.
			switch (plot.Status) {
				case PlotStatus.Filler:
					plotStyle |= PlotStyle.IsFiller;
					break;
				case PlotStatus.Active:
					break;
				case PlotStatus.NonActive:
					break;
				case PlotStatus.FillWithData:
					break;
			}


			// The flags are ORed together, so a plot can carry several. For example, grain gage
			// data plus a quick note on an odd row of a FourRow map gives HasGrainGageData |
			// HasQuickNoteData.
			if (storageManager.CachedStorage.AsMapStorage().HasAnyGrainGageData(plotKey)) {
				plotStyle |= PlotStyle.HasGrainGageData;
			} else if (searchRepetitiveDatasources) {
				// DateTime.Now.Date is the same day value as the DateTime.Today used by the trait
				// checks.
				if (storageManager.CachedStorage.AsMapStorage().HasAnyGrainGageData(plotKey, System.DateTime.Now.Date)) {
					plotStyle |= PlotStyle.HasGrainGageData;
				}
			}

			if (storageManager.CachedStorage.AsMapStorage().HasCustomTraitData(plotKey)) {
				plotStyle |= PlotStyle.HasCombineObservations;
			} else if (searchRepetitiveTraits) {
				if (storageManager.CachedStorage.AsMapStorage().HasCustomTraitData(plotKey, System.DateTime.Today)) {
					plotStyle |= PlotStyle.HasCombineObservations;
				}
			}

			if (storageManager.CachedStorage.AsMapStorage().HasQuickNote(plotKey)) {
				plotStyle |= PlotStyle.HasQuickNoteData;
			}
			#endregion

			return plotStyle;
		}

		/// <summary>
		/// Matches the whole flag value exactly, so any combination not listed falls to Default;
		/// examples are HasEdit together with IsFiller, and HasEdit on its own. GetPlotStyle never
		/// sets HasEdit.
		/// </summary>
		public static SpatialStyle GetSpatialStyle(PlotStyle plotStyle) {
			switch (plotStyle) {
				// With all three data kinds on a filler plot, the fill gets the three darkened
				// base colours.
				case PlotStyle.HasGrainGageData
				   | PlotStyle.HasQuickNoteData
				   | PlotStyle.HasCombineObservations
				   | PlotStyle.IsFiller:
					return new SpatialStyle(LightTextBrush, FillerAllDataColor);

				case PlotStyle.HasGrainGageData
				   | PlotStyle.HasQuickNoteData
				   | PlotStyle.HasCombineObservations
				   | PlotStyle.HasEdit:
					return new SpatialStyle(LightTextBrush, EditAllDataColor);

				case PlotStyle.HasGrainGageData
				   | PlotStyle.HasQuickNoteData
				   | PlotStyle.HasCombineObservations:
					return new SpatialStyle(LightTextBrush, AllDataColor);

				case PlotStyle.HasGrainGageData
				   | PlotStyle.HasCombineObservations
				   | PlotStyle.HasEdit:
					return new SpatialStyle(LightTextBrush, EditedCombineObsAndGgDataColor);

				case PlotStyle.HasGrainGageData
				   | PlotStyle.HasQuickNoteData
				   | PlotStyle.HasEdit:
					return new SpatialStyle(LightTextBrush, EditedQuickNoteAndGgDataColor);

				case PlotStyle.HasQuickNoteData
				   | PlotStyle.HasCombineObservations
				   | PlotStyle.HasEdit:
					return new SpatialStyle(LightTextBrush, EditedCombineObsAndQuickNoteColor);

				case PlotStyle.HasGrainGageData | PlotStyle.HasCombineObservations | PlotStyle.IsFiller:
					return new SpatialStyle(LightTextBrush, FillerCombineObsAndGgDataColor);
				case PlotStyle.HasGrainGageData | PlotStyle.HasQuickNoteData | PlotStyle.IsFiller:
					return new SpatialStyle(LightTextBrush, FillerQuickNoteAndGgDataColor);

				case PlotStyle.HasQuickNoteData | PlotStyle.HasCombineObservations | PlotStyle.IsFiller:
					return new SpatialStyle(LightTextBrush, FillerCombineObsAndQuickNoteColor);

				case PlotStyle.HasGrainGageData | PlotStyle.HasCombineObservations:
					return new SpatialStyle(LightTextBrush, CombineObsAndGgDataColor);
				case PlotStyle.HasGrainGageData | PlotStyle.HasQuickNoteData:
					return new SpatialStyle(LightTextBrush, QuickNoteAndGgDataColor);

				case PlotStyle.HasQuickNoteData | PlotStyle.HasCombineObservations:
					return new SpatialStyle(LightTextBrush, CombineObsAndQuickNoteColor);

				case PlotStyle.HasGrainGageData | PlotStyle.HasEdit:
					return new SpatialStyle(LightTextBrush, EditedGrainGageDataOnlyColor);

				case PlotStyle.HasGrainGageData | PlotStyle.IsFiller:
					return new SpatialStyle(LightTextBrush, FillerGrainGageDataOnlyColor);

				case PlotStyle.HasQuickNoteData | PlotStyle.HasEdit:
					return new SpatialStyle(LightTextBrush, EditedQuickNoteOnlyColor);
				case PlotStyle.HasQuickNoteData | PlotStyle.IsFiller:
					return new SpatialStyle(LightTextBrush, FillerQuickNoteOnlyColor);
				case PlotStyle.HasCombineObservations | PlotStyle.HasEdit:
					return new SpatialStyle(LightTextBrush, EditedCombineObservationOnlyColor);
				case PlotStyle.HasCombineObservations | PlotStyle.IsFiller:
					return new SpatialStyle(LightTextBrush, FillerCombineObservationOnlyColor);

				// A single base colour becomes a one-element fill array.
				case PlotStyle.HasGrainGageData:
					return new SpatialStyle(LightTextBrush, GrainGageDataOnlyColor);
				case PlotStyle.HasCombineObservations:
					return new SpatialStyle(LightTextBrush, CombineObservationsOnlyColor);
				case PlotStyle.HasQuickNoteData:
					return new SpatialStyle(LightTextBrush, QuickNoteOnlyColor);
				case PlotStyle.IsFiller:
					// A filler plot with no data gets the fixed IndianRed rather than a darkened
					// base colour.
					return new SpatialStyle(LightTextBrush, FillerOnlyColor);
				default:
					return SpatialStyle.Default;
			}
		}

		private static Color[] CreateAllDataColor() {
			// The order is quick note, combine observation, grain gage, and every two-colour array
			// keeps the same relative order.
			return new[] { QuickNoteColor, CombineObsColor, GrainGageDataColor };
		}
		private static Color[] CreateCombineObsAndGgDataColor() {
			return new[] { CombineObsColor, GrainGageDataColor };
		}
		private static Color[] CreateCombineObsAndQuickNoteColor() {
			return new[] { QuickNoteColor, CombineObsColor };
		}
		private static Color[] CreateEditAllDataColor() {
			// Edited arrays lighten each base colour separately and keep the unedited order.
			return new[] { QuickNoteColor.LightenColor(), CombineObsColor.LightenColor(), GrainGageDataColor.LightenColor() };
		}
		private static Color[] CreateEditedCombineObsAndGgDataColor() {
			return new[] { CombineObsColor.LightenColor(), GrainGageDataColor.LightenColor() };
		}
		private static Color[] CreateEditedCombineObsAndQuickNoteColor() {
			return new[] { QuickNoteColor.LightenColor(), CombineObsColor.LightenColor() };
		}
		private static Color CreateEditedCombineObservationOnlyColor() {
			return CombineObsColor.LightenColor();
		}
		private static Color CreateEditedGrainGageDataOnlyColor() {
			return GrainGageDataColor.LightenColor();
		}
		private static Color[] CreateEditedQuickNoteAndGgDataColor() {
			return new[] { QuickNoteColor.LightenColor(), GrainGageDataColor.LightenColor() };
		}
		private static Color CreateEditedQuickNoteOnlyColor() {
			return QuickNoteColor.LightenColor();
		}
		private static Color[] CreateFillerAllDataColor() {
			// Filler arrays darken each base colour through DarkenColor and keep the same order.
			return new[] { DarkenColor(QuickNoteColor), DarkenColor(CombineObsColor), DarkenColor(GrainGageDataColor) };
		}
		private static Color[] CreateFillerCombineObsAndGgDataColor() {
			return new[] { DarkenColor(CombineObsColor), DarkenColor(GrainGageDataColor) };
		}
		private static Color[] CreateFillerCombineObsAndQuickNoteColor() {
			return new[] { DarkenColor(QuickNoteColor), DarkenColor(CombineObsColor) };
		}
		private static Color CreateFillerCombineObservationOnlyColor() {
			return DarkenColor(CombineObsColor);
		}
		private static Color CreateFillerGrainGageDataOnlyColor() {
			return DarkenColor(GrainGageDataColor);
		}
		private static Color[] CreateFillerQuickNoteAndGgDataColor() {
			return new[] { DarkenColor(QuickNoteColor), DarkenColor(GrainGageDataColor) };
		}
		private static Color CreateFillerQuickNoteOnlyColor() {
			return DarkenColor(QuickNoteColor);
		}
		private static Color[] CreateQuickNoteAndGgDataColor() {
			return new[] { QuickNoteColor, GrainGageDataColor };
		}
	}
}

/*
 * Builds the map legend for navigation views, choosing its entries from constructor arguments kept
 * in read-only fields. With a navigator, it lists fixed navigation markers, styles the visited
 * entry by the navigation order, and adds submap and filler entries when they apply. Without a
 * navigator, it copies the entries of a default legend built from the same map context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.ViewModels.Spatial
{
	/// <inheritdoc />
	public class NavigationSpatialLegend : SpatialLegendViewModel
	{
		private static readonly string CurrentPrimaryObserverPositionDescription = Resource.NavigationSpatialLegend_CurrentPrimaryObserverPositionDescription_Current_position;
		private static readonly string NextPositionDescription = Resource.NavigationSpatialLegend_NextPositionDescription_Next_position;
		private static readonly string VisitedPositionDescription = Resource.NavigationSpatialLegend_VisitedPositionDescription_Visited;
		private static readonly string OutsideNavigationDescription = Resource.NavigationSpatialLegend_OutsideNavigationDescription_Outside_navigation_pattern;
		private static readonly string ProjectedSequenceDescription = Resource.NavigationSpatialLegend_ProjectedSequenceDescription_Projected_sequence_number;
		private readonly MapContext _mapContext;
		private readonly bool _hasNavigator;
		private readonly MapContext _subMapContext;
		private readonly NavigationOrder _navigationOrder;

		/// <inheritdoc />
		public NavigationSpatialLegend(MapContext mapContext, bool hasNavigator, MapContext subMapContext, NavigationOrder navigationOrder) : base(mapContext) {
			// All four fields must be set before CreateLegend runs, because it reads them.
			_mapContext = mapContext;
			_hasNavigator = hasNavigator;
			_subMapContext = subMapContext;
			_navigationOrder = navigationOrder;
			CreateLegend();
		}

		/// <inheritdoc />
		public sealed override void CreateLegend() {
			// With no navigator and a null map context, neither branch runs, so LegendElements
			// keeps whatever value it already had.
			if (_hasNavigator) {
				LegendElement visitedPosition;
				// Only the visited marker depends on the order, and any value other than
				// NotVisited or Visited throws.
				switch (_navigationOrder) {
					case NavigationOrder.NotVisited:
						visitedPosition = new LegendElement(new SpatialStyle(Brushes.White, new[] {SpatialStyleMaker.CombineObservationsOnlyColor}) {SampleText = "1"}, VisitedPositionDescription);
						break;
					case NavigationOrder.Visited:
						visitedPosition = new LegendElement(new SpatialStyle(Brushes.Black, new[] {Colors.Tan}) {SampleText = "1"}, VisitedPositionDescription);
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(_navigationOrder));
				}

				// The five fixed entries always come first in this order, and optional entries are
				// added after them, so a submap on a CustomVariableSize map gives seven entries.
				var navigationLegend = new List<LegendElement> {
					new LegendElement(Colors.ForestGreen, CurrentPrimaryObserverPositionDescription),
					new LegendElement(Colors.LightGreen, NextPositionDescription),
					visitedPosition,
					new LegendElement(new SpatialStyle(Brushes.DimGray, new[] {Colors.White}) {SampleText = "9"}, ProjectedSequenceDescription),
					new LegendElement(new SpatialStyle(Brushes.Red, new[] {Colors.White}) {SampleText = "?"}, OutsideNavigationDescription)
				};
				if (_subMapContext != null) {
					navigationLegend.Add(new LegendElement(SpatialStyleMaker.OutsideSubmapColor, DefaultSpatialLegendViewModel.OutsideSubmapDescription));
				}
				if (_mapContext.MapType == MapType.CustomVariableSize) {
					navigationLegend.Add(new LegendElement(SpatialStyleMaker.FillerOnlyColor, DefaultSpatialLegendViewModel.FillerDataDescription));
				}

				LegendElements = new ReadOnlyCollection<LegendElement>(navigationLegend);
			} else if (_mapContext != null) {
				// The default legend gets null as its first argument and only a flag saying
				// whether a sub-map context exists, and its element list is reused as is.
				var defaultLegend = new DefaultSpatialLegendViewModel(null, _mapContext, _subMapContext != null);
				LegendElements = defaultLegend.LegendElements;
			}
		}
	}
}

/*
 * Builds a one-entry map legend that uses green to mark plots matching the identifier filter.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.ViewModels.Spatial
{
	/// <inheritdoc />
	public class IdentifierFilterLegend : SpatialLegendViewModel
	{
		/// <inheritdoc />
		public IdentifierFilterLegend(MapContext mapContext) : base(mapContext) {
			// Fills the legend during construction.
			CreateLegend();
		}

		/// <inheritdoc />
		public sealed override void CreateLegend() {
			// Replaces any earlier legend with a new read-only list holding one item.
			LegendElements = new ReadOnlyCollection<LegendElement>(
				new List<LegendElement> {new LegendElement(Colors.Green, Resource.IdentifierFilterLegend_CreateLegend_Matching_plot)});
		}
	}
}

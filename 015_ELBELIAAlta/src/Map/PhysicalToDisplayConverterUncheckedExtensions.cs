namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// The converter's sums without the map-bounds checks, for input fields that show a value
    /// while it is typed, before it is known to lie in the map.
    /// </summary>
    public static class PhysicalToDisplayConverterUncheckedExtensions
    {
        public static int CalculateDisplayRangePositionUnchecked(this PhysicalToDisplayConverter converter, int physicalRange)
        {
            var map = converter.CurrentSelectedMap;
            return map == null ? 0 : ((physicalRange - 1) * map.RangeIncrement) + map.StartPlotPosition.Range;
        }

        public static int CalculateDisplayRowPositionUnchecked(this PhysicalToDisplayConverter converter, int physicalRow)
        {
            var map = converter.CurrentSelectedMap;
            if (map == null)
            {
                return 0;
            }

            if (map.MapType == MapType.FourRow)
            {
                if (physicalRow % 2 == 0)
                {
                    physicalRow--;
                }

                return (((physicalRow - 1) * map.RowIncrement) / 2) + map.StartPlotPosition.Row;
            }

            return ((physicalRow - 1) * map.RowIncrement) + map.StartPlotPosition.Row;
        }

        public static double CalculatePhysicalRangePositionUnchecked(this PhysicalToDisplayConverter converter, int displayRange)
        {
            var map = converter.CurrentSelectedMap;
            return (double)(displayRange - map.StartPlotPosition.Range + map.RangeIncrement) / map.RangeIncrement;
        }

        public static double CalculatePhysicalRowPositionUnchecked(this PhysicalToDisplayConverter converter, int displayRow)
        {
            var map = converter.CurrentSelectedMap;
            return (double)(displayRow - map.StartPlotPosition.Row + map.RowIncrement) / map.RowIncrement;
        }
    }
}

/*
 * Carries a plot's range and row as integers, fixed at construction, with no range check.
 */
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Messaging
{
    public class SelectedPlotPositionData
    {
        public int Range { get; private set; }
        public int Row { get; private set; }

        public SelectedPlotPositionData(int range, int row)
        {
            Range = range;
            Row = row;
        }
    }
}

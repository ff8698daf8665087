namespace ELBELIA.Devices
{
    /// <summary>
    /// A plugin told where collection stands: the plot being collected and the map's identifiers.
    /// </summary>
    public interface ICollectionAware
    {
        DataPosition DataPosition { get; set; }

        IdentifierConfiguration Identifiers { get; set; }

        /// <summary>Prepares for collection; runs each time collection is set up.</summary>
        void SetupForCollect();
    }

    /// <summary>
    /// The plot being collected: its physical range and row, the range and row shown to the user,
    /// the observer, its sequence number and its identifier values.
    /// </summary>
    public class DataPosition
    {
        public DataPosition(int range, int row, string displayRange, string displayRow, int observer, int sequenceNumber,
            string id1, string id2, string id3)
        {
            Range = range;
            Row = row;
            DisplayRange = displayRange;
            DisplayRow = displayRow;
            Observer = observer;
            SequenceNumber = sequenceNumber;
            Id1 = id1;
            Id2 = id2;
            Id3 = id3;
        }

        public int Range { get; }

        public int Row { get; }

        public string DisplayRange { get; }

        public string DisplayRow { get; }

        public int Observer { get; }

        public int SequenceNumber { get; }

        public string Id1 { get; }

        public string Id2 { get; }

        public string Id3 { get; }
    }

    /// <summary>
    /// Names and display names of the map's identifiers: range/row, plot id and the three
    /// selected identifiers.
    /// </summary>
    public class IdentifierConfiguration
    {
        public IdentifierConfiguration(string rangeRowDisplayName, string plotIdDisplayName, string id1Name, string id1DisplayName,
            string id2Name, string id2DisplayName, string id3Name, string id3DisplayName)
        {
            RangeRowDisplayName = rangeRowDisplayName;
            PlotIdDisplayName = plotIdDisplayName;
            Id1Name = id1Name;
            Id1DisplayName = id1DisplayName;
            Id2Name = id2Name;
            Id2DisplayName = id2DisplayName;
            Id3Name = id3Name;
            Id3DisplayName = id3DisplayName;
        }

        public string RangeRowDisplayName { get; }

        public string PlotIdDisplayName { get; }

        public string Id1Name { get; }

        public string Id1DisplayName { get; }

        public string Id2Name { get; }

        public string Id2DisplayName { get; }

        public string Id3Name { get; }

        public string Id3DisplayName { get; }
    }
}

using SQLite;

namespace ELBELIA.Alta.Storage.Map.SQLite
{
    /// <summary>
    /// The value of one trait for one sub-cycle of a plot's cycle.
    /// </summary>
    internal class SubCycleData
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed(Name = "SubCycleKey", Order = 1, Unique = true)]
        public int PlotId { get; set; }

        [Indexed(Name = "SubCycleKey", Order = 2, Unique = true)]
        public string TraitName { get; set; }

        [Indexed(Name = "SubCycleKey", Order = 3, Unique = true)]
        public int Cycle { get; set; }

        [Indexed(Name = "SubCycleKey", Order = 4, Unique = true)]
        public int SubCycle { get; set; }

        public double Value { get; set; }
    }
}

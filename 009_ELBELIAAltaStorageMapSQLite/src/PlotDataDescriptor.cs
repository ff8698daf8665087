/*
 * Persists both traits and identifiers in one descriptor table keyed by Name, with Type set to
 * TraitType (0) or IdentifierType (1) to tell them apart. FromTrait and ToTrait carry the full
 * trait settings, including unit names. FromIdentifier and ToIdentifier use only DataType,
 * DisplayName, Name and SortOrder. Nullable columns are read back with fallbacks such as false, 0,
 * TraitDataSource.UdpImport and Unit.None.
 */
using System;
using ELBELIA.Alta.Map;
using SQLite;

namespace ELBELIA.Alta.Storage.Map.SQLite
{
    internal class PlotDataDescriptor
    {
        /// <summary>
        /// Values written to the Type column by FromTrait and FromIdentifier.
        /// </summary>
        public const int TraitType = 0;
        public const int IdentifierType = 1;

        /// <summary>
        /// Traits and identifiers share this key, so a trait and an identifier cannot both be
        /// stored under one name.
        /// </summary>
        [MaxLength(50)]
        [PrimaryKey]
        public string Name { get; set; }

        [MaxLength(200)]
        public string Description { get; set; }

        [Indexed]
        public int Type { get; set; }

        public DataType DataType { get; set; }

        public int? Length { get; set; }

        public int? Precision { get; set; }

        public bool? Repetitive { get; set; }

        public TraitDataSource? DataSource { get; set; }

        /// <summary>
        /// Holds the trait's raw default value text from GetRawDefaultValue, up to 20 characters.
        /// </summary>
        [MaxLength(20)]
        public string DefaultValue { get; set; }

        public bool? Hidden { get; set; }

        public bool? CollectPostPlot { get; set; }

        [MaxLength(50)]
        public string DisplayName { get; set; }

        public int? SortOrder { get; set; }

        /// <summary>
        /// Unit names only. ToTrait resolves them to unit objects, and null here stands for no
        /// unit.
        /// </summary>
        public string RawUnit { get; set; }

        public string MetricUnit { get; set; }

        public string EnglishUnit { get; set; }

        public Trait ToTrait()
        {
            // A row without these columns still gives a usable Trait, e.g. a null Length becomes 0
            // and a null DataSource becomes UdpImport.
            var trait = new Trait(Name, DisplayName, DataType)
            {                
                CollectPostPlot = CollectPostPlot ?? false,
                DataSource = DataSource ?? TraitDataSource.UdpImport,
                Description = Description,
                Hidden = Hidden ?? false,
                Length = Length ?? 0,
                Precision = Precision ?? 0,
                Repetitive = Repetitive ?? false,
                DefaultValue = DefaultValue
            };            
            JS.Common.Units.Unit rawUnit;
            JS.Common.Units.Unit metricUnit;
            JS.Common.Units.Unit englishUnit;
            // A null or empty name gives Unit.None. Any other name is resolved through
            // TryFindAndRegisterUnit, and the unit it returns through its out parameter is used.
            if (string.IsNullOrEmpty(RawUnit))
                rawUnit = JS.Common.Units.Unit.None;
            else
                JS.Common.Units.Unit.TryFindAndRegisterUnit(RawUnit, out rawUnit);
            if (string.IsNullOrEmpty(MetricUnit))
                metricUnit = JS.Common.Units.Unit.None;
            else
                JS.Common.Units.Unit.TryFindAndRegisterUnit(MetricUnit, out metricUnit);
            if (string.IsNullOrEmpty(EnglishUnit))
                englishUnit = JS.Common.Units.Unit.None;
            else
                JS.Common.Units.Unit.TryFindAndRegisterUnit(EnglishUnit, out englishUnit);
            // All three units are set in one call after each has been resolved.
            trait.SetUnits(rawUnit, metricUnit, englishUnit);

            return trait;
        }

        /// <summary>
        /// Type is fixed to TraitType and SortOrder stays null. A unit that is null is stored as a
        /// null name.
        /// </summary>
        public static PlotDataDescriptor FromTrait(Trait trait)
        {
            return new PlotDataDescriptor
            {               
                CollectPostPlot = trait.CollectPostPlot,
                DataSource = trait.DataSource,
                DataType = trait.DataType,
                DefaultValue = trait.GetRawDefaultValue(),
                Description = trait.Description,
                DisplayName = trait.DisplayName,
                Hidden = trait.Hidden,
                Length = trait.Length,
                Name = trait.Name,
                Precision = trait.Precision,
                Repetitive = trait.Repetitive,
                Type = TraitType,
                RawUnit = trait.RawUnit == null ? null : trait.RawUnit.Name,
                MetricUnit = trait.MetricUnit == null ? null : trait.MetricUnit.Name,
                EnglishUnit = trait.EnglishUnit == null ? null : trait.EnglishUnit.Name
            };
        }

        /// <summary>
        /// Only DataType, DisplayName, Name and SortOrder are filled, plus Type as IdentifierType.
        /// The trait columns stay null.
        /// </summary>
        public static PlotDataDescriptor FromIdentifier(Identifier identifier)
        {
            return new PlotDataDescriptor
            {
                DataType = identifier.DataType,               
                DisplayName = identifier.DisplayName,
                Name = identifier.Name,
                Type = IdentifierType,
                SortOrder = identifier.SortOrder,                           
            };
        }

        public Identifier ToIdentifier()
        {
            // A null SortOrder becomes 0.
            return new Identifier(Name, DataType)
            {                
                DisplayName = DisplayName,
                SortOrder = SortOrder ?? 0,               
            };
        }
    }
}

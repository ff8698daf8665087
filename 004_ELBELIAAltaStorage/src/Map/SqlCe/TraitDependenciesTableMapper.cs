using System.Data;
using JS.Common.Data;
using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.Map.SqlCe
{
    /// <summary>
    /// Maps the TraitDependencies table.
    /// </summary>
    public class TraitDependenciesTableMapper
    {
        #region Fields

        /// <summary>The name of the TraitDependencies primary key.</summary>
        public const string PrimaryKey = "PK_TraitDependencies_Id";

        /// <summary>The name of the TraitDependencies table.</summary>
        public const string TableName = "TraitDependencies";

        /// <summary>The name of the TraitDependencies TraitName index.</summary>
        public const string TraitNameIndex = "IDX_TraitDependencies_TraitName";
        /// <summary>
        /// These ordinals must match the TraitDependencies column order: TraitName, then
        /// DependencyTraitName.
        /// </summary>
        private const int DependencyTraitNameOrdinal = 1;
        private const int TraitNameOrdinal = 0;

        #endregion Fields

        #region Methods

        /// <summary>Loads up an <see cref="ISettableRecord" /> with data.</summary>
        /// <param name="traitName">The name of the trait that depends on something else.</param>
        /// <param name="dependencyTraitName">The name of the thing that <paramref name="traitName"/> depends on.</param>
        /// <param name="record">The record to fill in.</param>
        public void FillRecord(string traitName,
                               string dependencyTraitName,
                               ISettableRecord record)
        {
            // Nothing is validated here. Null or duplicate pairs go straight to the database.
            record.SetString(TraitNameOrdinal, traitName);
            record.SetString(DependencyTraitNameOrdinal, dependencyTraitName);
        }

        /// <summary>Gets the name of the trait that something else is dependent upon.</summary>
        /// <param name="record">The record containing the data.</param>
        /// <returns>
        /// The name of the trait to use for <paramref name="record" />.
        /// </returns>
        public string GetDependencyTraitName(IDataRecord record)
        {
            return DbDataHandler.GetString(DependencyTraitNameOrdinal, record);
        }

        #endregion Methods
    }
}

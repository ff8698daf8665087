/*
 * Maps a table row recording that one named trait requires another. A unique index on the pair
 * allows each TraitName and DependencyTraitName combination only once, and equality uses only the
 * two names.
 */
using SQLite;

namespace ELBELIA.Alta.Storage.Map.SQLite
{
    // 特性依赖
    internal class TraitDependency
    {
        /// <summary>
        /// Database-assigned key. Equals and GetHashCode ignore it, so two rows with the same names
        /// match even with different Ids.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int       Id { get; set; }

        /// <summary>
        /// 特性名称，每个名称一定要确保唯一，因此建议采用完整的类型名称加版本号作为特性的名称
        /// </summary>
        [MaxLength(50), Indexed("DependencyLink", 1, Unique = true)]
        public string TraitName { get; set; }

        /// <summary>
        /// 特性依赖名称，即要求的特性名称
        /// </summary>
        [MaxLength(50), Indexed("DependencyLink", 2, Unique = true)]
        public string DependencyTraitName { get; set; }

        #region 需要重写Equals,GetHashcode才能正确使用Relation

        protected bool Equals(TraitDependency other)
        {
            return string.Equals(DependencyTraitName, other.DependencyTraitName) && string.Equals(TraitName, other.TraitName);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check stops a subclass instance from equalling a base instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((TraitDependency)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines both name hashes, with null counting as 0. Multiplying by 397 usually
                // makes swapped names hash differently, and unchecked lets the product wrap.
                return ((DependencyTraitName != null ? DependencyTraitName.GetHashCode() : 0) * 397) ^ (TraitName != null ? TraitName.GetHashCode() : 0);
            }
        } 

        #endregion
    }
}

/*
 * Maps a table row linking a trait to a template, with a render sort order. A unique index on
 * TemplateName, then TraitName, allows each pair once, and equality uses only the two names.
 */
using SQLite;

namespace ELBELIA.Alta.Storage.Map.SQLite
{
    // 特性与模板的对应关系
    internal class TraitTemplateLink
    {
        [AutoIncrement, PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Second column of the TemplateMapping index, so lookups by TemplateName alone can use the
        /// index.
        /// </summary>
        [MaxLength(50), Indexed("TemplateMapping", 2, Unique = true)]
        public string TraitName { get; set; }

        [MaxLength(50),  Indexed("TemplateMapping", 1, Unique = true)]
        public string TemplateName { get; set; }

        /// <summary>
        /// 渲染时特性的顺序，小的在前，大的在后
        /// </summary>
        public int SortOrder { get; set; }

        #region 需要重写Equals,GetHashcode才能正确使用Relation

        /// <summary>
        /// SortOrder and Id are left out, so the same pair with a different order counts as equal.
        /// </summary>
        protected bool Equals(TraitTemplateLink other)
        {
            return string.Equals(TraitName, other.TraitName) && string.Equals(TemplateName, other.TemplateName);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((TraitTemplateLink) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Null names hash as 0, and unchecked lets the 397 multiply wrap.
                return ((TraitName != null ? TraitName.GetHashCode() : 0) * 397) ^ (TemplateName != null ? TemplateName.GetHashCode() : 0);
            }
        } 

        #endregion
    }
}

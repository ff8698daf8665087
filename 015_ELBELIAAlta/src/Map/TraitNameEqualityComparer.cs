using System.Collections.Generic;

namespace ELBELIA.Alta.Map
{
    /// <summary> Compares <see cref="Trait"/>s by their exact name. </summary>
    public class TraitNameEqualityComparer : IEqualityComparer<Trait>
    {
        public bool Equals( Trait x, Trait y )
        {
            // Null traits are not handled, so a null in a Distinct source throws
            // NullReferenceException. The comparison is ordinal and case-sensitive.
            return x.Name == y.Name;
        }

        public int GetHashCode( Trait obj )
        {
            return obj.Name.GetHashCode();
        }
    }
}

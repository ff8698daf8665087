/*
 * Name and display-name pair whose equality and hash use only Name, so two statistics with the
 * same Name but different display names are equal.
 */
using System.ComponentModel;

namespace ELBELIA.Alta.Map
{
    public class Statistic
    {
        public Statistic([Localizable(false)] string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public string DisplayName { get; private set; }
        public string Name { get; private set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Runtime types are compared, so instances of different subclasses are never equal
            // even when their Names match.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((Statistic) obj);
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }

        protected bool Equals(Statistic other)
        {
            return Equals(Name, other.Name);
        }
    }
}

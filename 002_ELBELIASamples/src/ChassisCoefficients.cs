/*
 * A value type that holds eight double coefficients, four with a p suffix and four with a t
 * suffix. It provides field-by-field equality, a combined hash code and a labeled string form.
 * Default sets Ap and At to 1 and the other six to 0.
 */
using System;

namespace ELBELIA.Samples
{
    public struct ChassisCoefficients
    {
        public ChassisCoefficients(double ap, double bp, double cp, double dp, double at, double bt, double ct, double dt)
            : this()
        {
            Ap = ap;
            Bp = bp;
            Cp = cp;
            Dp = dp;
            At = at;
            Bt = bt;
            Ct = ct;
            Dt = dt;
        }

        public double Ap { get; set; }

        public double Bp { get; set; }

        public double Cp { get; set; }

        public double Dp { get; set; }

        public double At { get; set; }

        public double Bt { get; set; }

        public double Ct { get; set; }

        public double Dt { get; set; }

        public static ChassisCoefficients Default
        {
            get { return new ChassisCoefficients(1, 0, 0, 0, 1, 0, 0, 0); }
        }

        public bool Equals(ChassisCoefficients other)
        {
            // Uses double.Equals, so NaN compares equal to NaN here, unlike the == operator on
            // doubles.
            return Ap.Equals(other.Ap) && Bp.Equals(other.Bp) && Cp.Equals(other.Cp)
                   && Dp.Equals(other.Dp) && At.Equals(other.At) && Bt.Equals(other.Bt) && Ct.Equals(other.Ct)
                   && Dt.Equals(other.Dt);
        }

        public override bool Equals(object obj)
        {
            // A null or a boxed value of any other type compares unequal.
            if (obj is ChassisCoefficients)
            {
                var b = (ChassisCoefficients) obj;
                return Equals(b);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply wrap on overflow instead of throwing in a checked build.
            unchecked
            {
                var hashCode = Ap.GetHashCode();
                // Each step multiplies the running hash by 397 and XORs in the next field, so
                // swapping two different values usually changes the result.
                hashCode = (hashCode*397) ^ Bp.GetHashCode();
                hashCode = (hashCode*397) ^ Cp.GetHashCode();
                hashCode = (hashCode*397) ^ Dp.GetHashCode();
                hashCode = (hashCode*397) ^ At.GetHashCode();
                hashCode = (hashCode*397) ^ Bt.GetHashCode();
                hashCode = (hashCode*397) ^ Ct.GetHashCode();
                hashCode = (hashCode*397) ^ Dt.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(ChassisCoefficients left, ChassisCoefficients right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ChassisCoefficients left, ChassisCoefficients right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            // Default formats as "Ap: 1, Bp: 0, Cp: 0, Dp: 0, At: 1, Bt: 0, Ct: 0, Dt: 0", with
            // numbers formatted for the current culture.
            return string.Format("{0}: {1}, {2}: {3}, {4}: {5}, {6}: {7}, {8}: {9}, {10}: {11}, {12}: {13}, {14}: {15}", "Ap", Ap, "Bp", Bp, "Cp", Cp, "Dp", Dp, "At", At, "Bt", Bt, "Ct", Ct, "Dt", Dt);
        }
    }
}

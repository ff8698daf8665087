/*
 * Holds twelve double coefficients in three groups of four, A to D, for each of x, y and z, as a
 * mutable value type. Equality compares all twelve fields, and the == and != operators and
 * GetHashCode agree with it. Default gives a set where Ax, By and Cz are 1 and every other value
 * is 0.
 */
namespace ELBELIA.ServiceApp
{
    public struct ModuleCoefficients
    {
        /// <summary>
        ///     Supply a comma separated list of 12 coefficients in the following order;
        ///     Ax Bx Cx Dx Ay By Cy Dy Az Bz Cz Dz
        /// </summary>
        public ModuleCoefficients(double ax, double bx, double cx, double dx,
            double ay, double by, double cy, double dy,
            double az, double bz, double cz, double dz)
        {
            Ax = ax;
            Bx = bx;
            Cx = cx;
            Dx = dx;
            Ay = ay;
            By = by;
            Cy = cy;
            Dy = dy;
            Az = az;
            Bz = bz;
            Cz = cz;
            Dz = dz;
        }

        /// <summary>
        /// Because this is a struct, setting a property on a copy, such as one returned by another
        /// property, does not change the original.
        /// </summary>
        public double Ax { get; set; }
        public double Bx { get; set; }
        public double Cx { get; set; }
        public double Dx { get; set; }

        public double Ay { get; set; }
        public double By { get; set; }
        public double Cy { get; set; }
        public double Dy { get; set; }

        public double Az { get; set; }
        public double Bz { get; set; }
        public double Cz { get; set; }
        public double Dz { get; set; }

        /// <summary>
        /// A new value is built on each read: Ax=1, By=1, Cz=1, and the other nine values are 0.
        /// </summary>
        public static ModuleCoefficients Default
        {
            get { return new ModuleCoefficients(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0); }
        }

        #region Equality

        /// <summary>
        /// Uses double.Equals per field, so NaN counts as equal to NaN here, unlike the double ==
        /// operator.
        /// </summary>
        public bool Equals(ModuleCoefficients other)
        {
            return Ax.Equals(other.Ax) &&
                   Bx.Equals(other.Bx) &&
                   Cx.Equals(other.Cx) &&
                   Dx.Equals(other.Dx) &&
                   Ay.Equals(other.Ay) &&
                   By.Equals(other.By) &&
                   Cy.Equals(other.Cy) &&
                   Dy.Equals(other.Dy) &&
                   Az.Equals(other.Az) &&
                   Bz.Equals(other.Bz) &&
                   Cz.Equals(other.Cz) &&
                   Dz.Equals(other.Dz);
        }

        /// <summary>
        /// Boxed values of any other type, and null, return false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ModuleCoefficients)
            {
                var coefficients = (ModuleCoefficients) obj;
                return Equals(coefficients);
            }

            return false;
        }

        /// <summary>
        /// Each step multiplies the running hash by 397 and XORs in the next field's hash, in the
        /// same field order as Equals; in the default unchecked context the multiply wraps on
        /// overflow instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = Ax.GetHashCode();
            hashCode = (hashCode*397) ^ Bx.GetHashCode();
            hashCode = (hashCode*397) ^ Cx.GetHashCode();
            hashCode = (hashCode*397) ^ Dx.GetHashCode();
            hashCode = (hashCode*397) ^Ay.GetHashCode();
            hashCode = (hashCode*397) ^ By.GetHashCode();
            hashCode = (hashCode*397) ^ Cy.GetHashCode();
            hashCode = (hashCode*397) ^ Dy.GetHashCode();
            hashCode = (hashCode*397) ^ Az.GetHashCode();
            hashCode = (hashCode*397) ^ Bz.GetHashCode();
            hashCode = (hashCode*397) ^ Cz.GetHashCode();
            hashCode = (hashCode*397) ^ Dz.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Delegates to Equals, so the same NaN rule applies to == and !=.
        /// </summary>
        public static bool operator ==(ModuleCoefficients left, ModuleCoefficients right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ModuleCoefficients left, ModuleCoefficients right)
        {
            return !left.Equals(right);
        }

        #endregion

        /// <summary>
        /// Produces "Ax: 1, Bx: 0, Cx: 0, Dx: 0, Ay: 0, By: 1, ..." for Default; without a format
        /// provider the numbers use the current culture's decimal separator.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: {1}, {2}: {3}, {4}: {5}, {6}: {7}, {8}: {9}, {10}: {11}, {12}: {13}, {14}: {15}, {16}: {17}, {18}: {19}, {20}: {21}, {22}: {23}",
                "Ax", Ax, "Bx", Bx, "Cx", Cx, "Dx", Dx,
                "Ay", Ay, "By", By, "Cy", Cy, "Dy", Dy,
                "Az", Az, "Bz", Bz, "Cz", Cz, "Dz", Dz);
        }
    }
}

namespace ELBELIA.ServiceApp
{
  /// <summary>
  /// Chassis coefficients from device.
  /// </summary>
  public struct ChassisCoefficients
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ChassisCoefficients"/> struct.
    /// </summary>
    /// <param name="ap">The ap.</param>
    /// <param name="bp">The bp.</param>
    /// <param name="cp">The cp.</param>
    /// <param name="dp">The dp.</param>
    /// <param name="at">At.</param>
    /// <param name="bt">The bt.</param>
    /// <param name="ct">The ct.</param>
    /// <param name="dt">The dt.</param>
    public ChassisCoefficients(double ap, double bp, double cp, double dp, double at, double bt, double ct, double dt)
    {
      // default(ChassisCoefficients) leaves all eight values at zero, unlike Default, which sets
      // Ap and At to 1. This is a mutable struct, so assigning it copies the values, and editing a
      // copy leaves the source unchanged.
      Ap = ap;
      Bp = bp;
      Cp = cp;
      Dp = dp;
      At = at;
      Bt = bt;
      Ct = ct;
      Dt = dt;
    }

    /// <summary>
    /// Gets or sets the ap coefficient.
    /// </summary>
    /// <value>The ap.</value>
    public double Ap { get; set; }

    /// <summary>
    /// Gets or sets the bp coefficient.
    /// </summary>
    /// <value>The bp.</value>
    public double Bp { get; set; }

    /// <summary>
    /// Gets or sets the cp coefficient.
    /// </summary>
    /// <value>The cp.</value>
    public double Cp { get; set; }

    /// <summary>
    /// Gets or sets the dp coefficient.
    /// </summary>
    /// <value>The dp.</value>
    public double Dp { get; set; }

    /// <summary>
    /// Gets or sets the at coefficient.
    /// </summary>
    /// <value>The at.</value>
    public double At { get; set; }

    /// <summary>
    /// Gets or sets the bt coefficient.
    /// </summary>
    /// <value>The bt.</value>
    public double Bt { get; set; }

    /// <summary>
    /// Gets or sets the ct coefficient.
    /// </summary>
    /// <value>The ct.</value>
    public double Ct { get; set; }

    /// <summary>
    /// Gets or sets the dt coefficient.
    /// </summary>
    /// <value>The dt.</value>
    public double Dt { get; set; }

    /// <summary>
    /// Gets the default chassis coefficients.
    /// </summary>
    /// <value>The default.</value>
    public static ChassisCoefficients Default => new ChassisCoefficients(1, 0, 0, 0, 1, 0, 0, 0);

    /// <inheritdoc />
    public bool Equals(ChassisCoefficients other)
    {
      // double.Equals treats NaN as equal to NaN, unlike ==, so two instances holding NaN compare
      // equal. Otherwise values must match exactly; results of float arithmetic that differ in the
      // last bit are unequal.
      return Ap.Equals(other.Ap) && Bp.Equals(other.Bp) && Cp.Equals(other.Cp) && Dp.Equals(other.Dp) && At.Equals(other.At) && Bt.Equals(other.Bt) && Ct.Equals(other.Ct) && Dt.Equals(other.Dt);
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
      // Boxed values of other types, and null, return false.
      return obj is ChassisCoefficients coefficients && Equals(coefficients);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
      // unchecked keeps the multiply from throwing on overflow if checked arithmetic is enabled
      // for the project; the value wraps instead.
      unchecked
      {
        var hashCode = Ap.GetHashCode();
        // Multiplying before each XOR makes the hash depend on order. Ap = 1, Bp = 2 hashes
        // differently from Ap = 2, Bp = 1.
        hashCode = (hashCode * 397) ^ Bp.GetHashCode();
        hashCode = (hashCode * 397) ^ Cp.GetHashCode();
        hashCode = (hashCode * 397) ^ Dp.GetHashCode();
        hashCode = (hashCode * 397) ^ At.GetHashCode();
        hashCode = (hashCode * 397) ^ Bt.GetHashCode();
        hashCode = (hashCode * 397) ^ Ct.GetHashCode();
        hashCode = (hashCode * 397) ^ Dt.GetHashCode();
        return hashCode;
      }
    }

    /// <summary>
    /// Implements the ==.
    /// </summary>
    public static bool operator ==(ChassisCoefficients left, ChassisCoefficients right)
    {
      // Same rule as Equals, so NaN == NaN is true here, unlike for plain doubles.
      return left.Equals(right);
    }

    /// <summary>
    /// Implements the !=.
    /// </summary>
    public static bool operator !=(ChassisCoefficients left, ChassisCoefficients right)
    {
      return !left.Equals(right);
    }

    /// <inheritdoc />
    public override string ToString()
    {
      // The doubles are formatted with the current culture, so 1.5 may print as "1,5". This text
      // is for display, not for parsing back.
      return $"{nameof(Ap)}: {Ap}, {nameof(Bp)}: {Bp}, {nameof(Cp)}: {Cp}, {nameof(Dp)}: {Dp}, {nameof(At)}: {At}, {nameof(Bt)}: {Bt}, {nameof(Ct)}: {Ct}, {nameof(Dt)}: {Dt}";
    }
  }
}

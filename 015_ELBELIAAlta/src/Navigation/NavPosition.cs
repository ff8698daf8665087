/*
 * Pairs a plot and a sub-plot position with value equality. Two instances are equal when both
 * parts are equal by their own Equals, and == and != follow the same rule, so two nulls compare
 * equal.
 */
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Navigation
{
	public class NavPosition
	{
		public NavPosition(PlotPosition plotPosition, PlotPosition subPlotPosition)
		{
			Plot = plotPosition;
			SubPlot = subPlotPosition;
		}

		public PlotPosition Plot { get; private set; }
		public PlotPosition SubPlot { get; private set; }

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			if (obj.GetType() != typeof (NavPosition))
				return false;
			return Equals((NavPosition) obj);
		}

		public bool Equals(NavPosition other)
		{
			if (ReferenceEquals(other, null))
				return false;
			if (ReferenceEquals(this, other))
				return true;
			return Equals(other.Plot, Plot) && Equals(other.SubPlot, SubPlot);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Unchecked so the multiply by 397 wraps instead of throwing on overflow; a null
				// part contributes 0.
				return ((Plot != null ? Plot.GetHashCode() : 0)*397) ^ (SubPlot != null ? SubPlot.GetHashCode() : 0);
			}
		}

		public static bool operator ==(NavPosition left, NavPosition right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(NavPosition left, NavPosition right)
		{
			return !Equals(left, right);
		}
	}
}

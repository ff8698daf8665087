/*
 * Carries old and new minimum and maximum doubles for an event, all settable; constructor order is
 * oldMin, newMin, oldMax, newMax.
 */
using System;

namespace ELBELIA.Alta.Views {
	public class ZoomRangeChangedEventArgs : EventArgs {
		public ZoomRangeChangedEventArgs(double oldMin, double newMin, double oldMax, double newMax) {
			OldMin = oldMin;
			NewMin = newMin;
			OldMax = oldMax;
			NewMax = newMax;
		}

		public double NewMax { get; set; }

		public double NewMin { get; set; }

		public double OldMax { get; set; }

		public double OldMin { get; set; }
	}
}

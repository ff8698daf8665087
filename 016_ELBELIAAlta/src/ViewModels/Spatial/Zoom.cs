/*
 * Holds a map zoom level with separate axis values and an at-extent state, and reports each
 * accepted change through ZoomChanged. Assigning CurrentZoom routes to ZoomIn or ZoomOut, which
 * quietly refuse levels above MaximumZoom or below MinimumZoom. Fitting to extent sets independent
 * axis zooms.
 */
using System;

namespace ELBELIA.Alta.ViewModels.Spatial;
public class Zoom {
	private double _currentZoom;
	private double _minimumZoom;

	public Zoom() {
		CurrentZoom = 1;
	}

	public bool AtExtent { get; private set; }
	public double CurrentZoom {
		get => _currentZoom;
		set {
			// An equal value goes to ZoomOut, which re-applies it and raises the event again.
			if (value > _currentZoom)
				ZoomIn(value);
			else
				ZoomOut(value);
		}
	}

	public double MaximumZoom {
		get; set;
	}

	public double MinimumZoom {
		get => _minimumZoom;
		set {
			_minimumZoom = value;
			// Raising the minimum above the current level pulls the level up through ZoomIn. For
			// example, minimum 2 with current 1 calls ZoomIn(2), which still refuses if 2 exceeds
			// MaximumZoom.
			if (CurrentZoom < _minimumZoom)
				CurrentZoom = MinimumZoom;
		}
	}

	public double XAxisZoom { get; private set; }
	public double YAxisZoom { get; private set; }
	public EventHandler<ZoomChangedEventArgs>? ZoomChanged { get; set; }

	public void SetZoom(double zoom) {
		// For a zoom-out AtExtent is cleared before the setter runs, since ZoomOut refuses a
		// zoom-out from extent.
		if (zoom <= _currentZoom)
			AtExtent = false;
		CurrentZoom = zoom;
		XAxisZoom = zoom;
		YAxisZoom = zoom;
		AtExtent = false;
	}

	public void SetZoomToExtent(double zoomValueOfXAxis, double zoomValueOfYAxis) {
		XAxisZoom = zoomValueOfXAxis;
		YAxisZoom = zoomValueOfYAxis;
		AtExtent = true;
		ZoomChanged?.Invoke(this, new ZoomChangedEventArgs {
			ToExtent = true,
			MaxZoom = MaximumZoom,
		});
	}

	public bool ZoomIn(double newZoom) {
		// At extent, the maximum does not limit zooming in.
		if (!AtExtent && newZoom > MaximumZoom)
			return false;
		var zoomChangeArgs = new ZoomChangedEventArgs {
			ZoomingIn = true,
			FromExtent = AtExtent,
			PreviousZoom = _currentZoom
		};
		// Any accepted zoom-in leaves extent mode.
		AtExtent = false;
		XAxisZoom = YAxisZoom = _currentZoom = newZoom;
		if (ZoomChanged != null) {
			zoomChangeArgs.CurrentZoom = CurrentZoom;
			zoomChangeArgs.MaxZoom = MaximumZoom;
			ZoomChanged.Invoke(this, zoomChangeArgs);
		}
		return true;
	}

	public bool ZoomOut(double newZoom) {
		// Zooming out from extent is refused; SetZoom clears the extent first for a zoom-out.
		if (AtExtent || newZoom < MinimumZoom)
			return false;

		var zoomChangeArgs = new ZoomChangedEventArgs {
			ZoomingOut = true,
			PreviousZoom = _currentZoom
		};
		XAxisZoom = YAxisZoom = _currentZoom = newZoom;
		if (ZoomChanged != null) {
			zoomChangeArgs.CurrentZoom = newZoom;
			zoomChangeArgs.MaxZoom = MaximumZoom;
			ZoomChanged.Invoke(this, zoomChangeArgs);
		}
		return true;
	}

	public void ZoomToMax() {
		// Levels within float.Epsilon of the maximum count as already there, so nothing changes
		// and no event is raised.
		if (Math.Abs(CurrentZoom - MaximumZoom) > float.Epsilon) {
			var zoomChangeArgs = new ZoomChangedEventArgs {
				ZoomingIn = true,
				FromExtent = AtExtent,
				PreviousZoom = CurrentZoom
			};
			// Sets the field directly, so only the event below is raised.
			XAxisZoom = YAxisZoom = _currentZoom = MaximumZoom;
			AtExtent = false;
			if (ZoomChanged != null) {
				zoomChangeArgs.CurrentZoom = CurrentZoom;
				zoomChangeArgs.MaxZoom = MaximumZoom;
				ZoomChanged.Invoke(this, zoomChangeArgs);
			}
		}
	}
}

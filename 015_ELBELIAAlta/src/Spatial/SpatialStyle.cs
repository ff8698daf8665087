/*
 * Describes how a map cell is drawn: a text brush, one or more fill colours, a border colour and
 * thickness, and sample text. FillColors and TextBrush are set only by the constructors. Equality
 * and hashing look only at the text brush and at the fill colours element by element, so two
 * styles built from different arrays holding the same colours compare equal, while border and
 * sample text are ignored. The == and != operators go through the same equality. Default builds a
 * new instance on every read, whereas OutsideSubmap is built once and then reused.
 */
using System;
using System.Linq;
using System.Windows.Media;

namespace ELBELIA.Alta.Spatial {
	public class SpatialStyle : IEquatable<SpatialStyle> {
		/// <summary>The program's form, with its argument names: the text brush and one fill colour.</summary>
		public SpatialStyle(Brush background, Color foreground) : this(background, new[] { foreground }) {
		}

		public SpatialStyle(Brush textBrush, params Color[] fillColors) {
			// The border starts transparent, and BorderThickness starts at its default of 0.
			BorderBrush = Colors.Transparent;
			FillColors = fillColors;
			TextBrush = textBrush;
		}

		public static SpatialStyle Default => new SpatialStyle(Brushes.Black, Colors.White);

		public Color[] FillColors { get; private set; }
		public Color BorderBrush { get; set; }
		public int BorderThickness { get; set; }
		public Brush TextBrush { get; private set; }
		public string SampleText { get; set; }

		private static SpatialStyle _outsideSubmapStyle;
		/// <summary>
		/// Built on first read and stored, so every later read returns the same instance.
		/// </summary>
		public static SpatialStyle OutsideSubmap => _outsideSubmapStyle ?? (_outsideSubmapStyle = new SpatialStyle(WhiteBrush, Colors.DarkGray));
		public static readonly Brush BlackBrush = Brushes.Black;
		public static readonly Brush WhiteBrush = Brushes.White;

		public bool Equals(SpatialStyle other) {
			if (other == null) {
				return false;
			}

			if (ReferenceEquals(this, other)) {
				return true;
			}

			return Equals(TextBrush, other.TextBrush) && FillColorsEqual(other.FillColors);
		}

		private bool FillColorsEqual(Color[] fillColors) {
			if (fillColors == null && FillColors == null) {
				return true;
			}

			if (fillColors == null) {
				return false;
			}

			if (FillColors.Length != fillColors.Length) {
				return false;
			}

			// Compares position by position, so order matters: {A, B} equals {A, B} but not {B,
			// A}.
			return !FillColors.Where((t, i) => t != fillColors[i]).Any();
		}

		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			}
			if (ReferenceEquals(this, obj)) {
				return true;
			}
			// The runtime types must match exactly, so through this overload an instance of a
			// derived type never equals a plain SpatialStyle.
			if (obj.GetType() != GetType()) {
				return false;
			}
			return Equals((SpatialStyle)obj);
		}

		public override int GetHashCode() {
			unchecked {
				// Uses the colours held in the array, not the array reference, so equal styles give
				// equal hash codes.
				return ((FillColors != null ? FillColors.Aggregate(17, (h, c) => h * 31 + c.GetHashCode()) : 0) * 397) ^ (TextBrush != null ? TextBrush.GetHashCode() : 0);
			}
		}

		public static bool operator ==(SpatialStyle left, SpatialStyle right) {
			// The static object.Equals returns true when both sides are null, returns false when
			// only one side is null, and otherwise calls the overridden Equals(object).
			return Equals(left, right);
		}

		public static bool operator !=(SpatialStyle left, SpatialStyle right) {
			return !Equals(left, right);
		}
	}
}

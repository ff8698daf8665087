/*
 * Declares empty UserControl classes so that code and markup naming these icons can create them.
 * Each one draws nothing; only Moisture adds a member, a StrokeThickness dependency property with
 * a default of 0.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.VectorImages
{
    // Icons ButtonIconConverter builds whose drawings are missing: blank placeholders.

    public class OkIcon : UserControl
    {
    }

    /// <summary>
    /// Like every other class here it has no content, so it takes only the size its layout gives it
    /// and renders blank.
    /// </summary>
    public class QuestionMark : UserControl
    {
    }

    public class Trash : UserControl
    {
    }

    public class Plug : UserControl
    {
    }

    public class Import : UserControl
    {
    }

    public class Export : UserControl
    {
    }

    public class Internet : UserControl
    {
    }

    public class Phone : UserControl
    {
    }

    public class Wrench : UserControl
    {
    }

    public class NextIcon : UserControl
    {
    }

    public class Diagnostics : UserControl
    {
    }

    public class Undo : UserControl
    {
    }

    public class Copy : UserControl
    {
    }

    public class Edit : UserControl
    {
    }

    public class New : UserControl
    {
    }

    public class Add : UserControl
    {
    }

    public class Moisture : UserControl
    {
        // The harvest list's name-to-image converter sets it, as on Weight and TestWeight.
        public static DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(Moisture), new PropertyMetadata(default(double)));

        /// <summary>
        /// A CLR wrapper over the dependency property; the value is stored and can be bound, but
        /// nothing in this control draws with it.
        /// </summary>
        public double StrokeThickness
        {
            // The unboxing cast holds because the property is registered with type double and a
            // double default of 0.0.
            get => (double) GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }
    }

    public class Health : UserControl
    {
    }

    public class LevelDetect : UserControl
    {
    }

    public class Actuator : UserControl
    {
    }

    public class Map : UserControl
    {
    }

    public class Graph : UserControl
    {
    }

    public class SpreadSheet : UserControl
    {
    }

    public class GraphInfo : UserControl
    {
    }

    public class TenKeyIcon : UserControl
    {
    }

    /// <summary>
    /// Its name matches System.DateTime, so code in this namespace that means the system type has
    /// to qualify it.
    /// </summary>
    public class DateTime : UserControl
    {
    }

    public class Compass : UserControl
    {
    }

    public class Lock : UserControl
    {
    }

    public class Magnify : UserControl
    {
    }

    public class ZoomIn : UserControl
    {
    }

    public class ZoomOut : UserControl
    {
    }

    public class Timer : UserControl
    {
    }

    public class Home : UserControl
    {
    }

    public class Cycle : UserControl
    {
    }

    public class Quad : UserControl
    {
    }

    public class BackArrow : UserControl
    {
    }

    public class Satellite : UserControl
    {
    }

    public class Printer : UserControl
    {
    }

    public class Harvest : UserControl
    {
    }

    public class Barcode : UserControl
    {
    }

    public class LineGraph : UserControl
    {
    }

    public class Eye : UserControl
    {
    }

    /// <summary>
    /// The last of these placeholders; callers that only create it by name keep working if a drawn
    /// control replaces it.
    /// </summary>
    public class Placemark : UserControl
    {
    }
}

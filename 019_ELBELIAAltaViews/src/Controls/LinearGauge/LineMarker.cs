/*
 * Draws a one-pixel horizontal line with a text label docked at its right. Both are bound to this
 * control's own Value and LineBrush dependency properties, so setting either one redraws the
 * marker.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ELBELIA.Alta.Views.Controls.LinearGauge
{
    /// <summary>
    /// A marker line across the gauge bar, labelled with its value.
    /// </summary>
    public class LineMarker : UserControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(LineMarker), new PropertyMetadata(null));

        public static readonly DependencyProperty LineBrushProperty =
            DependencyProperty.Register("LineBrush", typeof(Brush), typeof(LineMarker), new PropertyMetadata(Brushes.Black));

        public LineMarker()
        {
            // The line is added last so the DockPanel stretches it over the width the label
            // leaves; with a null Value, only the label's 4-pixel margin remains.
            var line = new Rectangle { Height = 1, VerticalAlignment = VerticalAlignment.Center };
            // Source = this ties the bindings to the marker itself, so they do not depend on
            // whatever DataContext the marker inherits.
            line.SetBinding(Shape.FillProperty, new Binding("LineBrush") { Source = this });
            var label = new TextBlock { Margin = new Thickness(2, 0, 2, 0) };
            label.SetBinding(TextBlock.TextProperty, new Binding("Value") { Source = this });
            var panel = new DockPanel();
            DockPanel.SetDock(label, Dock.Right);
            panel.Children.Add(label);
            panel.Children.Add(line);
            Content = panel;
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Brush LineBrush
        {
            get { return (Brush)GetValue(LineBrushProperty); }
            set { SetValue(LineBrushProperty, value); }
        }
    }
}

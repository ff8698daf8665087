/*
 * Holds one legend entry: a description and a small WPF symbol, either a plain colored rectangle
 * or a rectangle with a fill and sample text taken from a SpatialStyle. The symbol is built
 * through the current application's dispatcher, so Symbol stays null when no WPF application is
 * running. Stroke brush and thickness are set before the symbol is built, because the builders
 * read them. Equality uses both symbol and description, while the hash uses the description alone.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ELBELIA.Alta.Properties;
using Mvvm.Overlay.Notification;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace ELBELIA.Alta.Spatial
{
    public class LegendElement 
    {
        private readonly string _description;
        private UIElement _symbol;

        public LegendElement(Color color, string description)
        {
            // The stroke defaults come first because CreateSymbolFromColor reads them; a null
            // description then throws.
            StrokeBrush = Brushes.Black;
            StrokeThickness = 2;
            if(description == null)
                throw new ArgumentNullException("description");
            
            if(Application.Current != null && Application.Current.Dispatcher != null)
            {
                // Skipped when there is no application or dispatcher, which leaves Symbol null.
                Application.Current.InvokeOnUI(() => CreateSymbolFromColor(color));
            }
            _description = description;
            
        }

        /// <summary>
        /// The program's forms: the symbol is built on the application's UI dispatcher, as in the
        /// forms without one.
        /// </summary>
        public LegendElement(Color color, string description, DorneBex.Mvvm.IAsyncDispatcher dispatcher)
            : this(color, description)
        {
        }

        public LegendElement(SpatialStyle style, string description, DorneBex.Mvvm.IAsyncDispatcher dispatcher)
            : this(style, description)
        {
        }

        public LegendElement(SpatialStyle style, string description)
        {
            _description = description;
            // A border thickness of zero gives the default black stroke of width 2; otherwise the
            // style's own border color and width are used. Unlike the Color form, this form
            // accepts a null description.
            if(style.BorderThickness == 0)
            {
                StrokeBrush = Brushes.Black;
                StrokeThickness = 2;
            }
            else
            {
                StrokeThickness = style.BorderThickness;
                StrokeBrush = new SolidColorBrush(style.BorderBrush);
            }
            if(Application.Current != null && Application.Current.Dispatcher != null)
            {
                // BeginInvoke queues the build, so Symbol is null until the dispatcher runs it,
                // and any stroke values changed before then are the ones drawn.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => CreateSymbolFromSpatialStyle(style)));
            }
            
        }

        public int StrokeThickness { get; set; }

        public Brush StrokeBrush { get; set; }

        private void CreateSymbolFromSpatialStyle(SpatialStyle style)
        {
            var fill = GetFillBrush(style.FillColors);

            var rect = new Rectangle
            {
                Fill = fill,
                Stroke = StrokeBrush,
                StrokeThickness = StrokeThickness
            };

            var text = new TextBlock
            {
                Text = style.SampleText,
                Foreground = style.TextBrush,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // The rectangle and the text share the one Grid cell, so the sample text sits centered
            // over the 40 by 30 fill.
            var element = new Grid {Width = 40, Height = 30};
            element.Children.Add(rect);
            element.Children.Add(text);

            _symbol = element;
        }

        private Brush GetFillBrush(Color[] styleColors)
        {
            // One color gives a solid fill. More colors become equal hard-edged bands along the
            // brush's default diagonal, because each color gets two stops at i/n and (i+1)/n.
            // Example with two colors: the first at 0 and 0.5, the second at 0.5 and 1.
            if (styleColors.Length == 1) return new SolidColorBrush(styleColors[0]);

            var gradientStopCollection = new GradientStopCollection();
            double total = styleColors.Length;
            double current = 0;
            foreach (var color in styleColors)
            {
                gradientStopCollection.Add(new GradientStop(color, current/total));
                current++;
                gradientStopCollection.Add(new GradientStop(color, current/total));
            }
            return new LinearGradientBrush(gradientStopCollection);
        }

        private void CreateSymbolFromColor(Color color)
        {
            _symbol = new Rectangle
                      {
                          Fill = new SolidColorBrush(color),
                          Stroke = StrokeBrush,
                          StrokeThickness = StrokeThickness,
                          Height = 30,
                          Width = 40
                      };
        }

        public UIElement Symbol
        {
            get { return _symbol; }
        }

        public string Description
        {
            get { return _description; }
        }

        public bool Equals(LegendElement other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // WPF elements compare by reference, so two entries built separately are unequal even
            // with the same color and text. Two entries whose symbols are both null are equal when
            // their descriptions match.
            return Equals(other._symbol, _symbol) && Equals(other._description, _description);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The types must match exactly, so an instance of a subclass never equals a
            // LegendElement.
            if (obj.GetType() != typeof (LegendElement)) return false;
            return Equals((LegendElement) obj);
        }

        public override int GetHashCode()
        {
            // The hash uses only the description, which equal elements always share.
            if (_description == null) return 0;
            return _description.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture,
                                 Resource.LegendElement_ToString_Symbol___0___Description___1_, _symbol, _description);
        }
    }
}

/*
 * Draws a vertical bar gauge whose fill label, tick and up to three marker lines are placed by
 * hand in code, not by layout. Every property callback, size change and the initialization step
 * lead into Invalidate. Invalidate formats all texts through the display converter, turns values
 * into fractions of the bar's height, and sets margins and visibility on the named XAML elements.
 * Placement reads the ActualHeight and ActualWidth of those elements, so results only hold after a
 * layout pass, and later size events recompute them. The control also exposes itself through IView
 * by forwarding each member to the matching UserControl member.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ELBELIA.Alta.Views.Controls.LinearGauge
{
    /// <summary>
    /// Turns a numeric gauge value into display text; the gauge calls it for Value, each marker
    /// value, Minimum and Maximum, passing itself as sender.
    /// </summary>
    public interface ILinearGaugeDisplayConverter
    {
        string Convert(IView sender, double value);
    }

    public class LinearGaugeDisplayConverter : ILinearGaugeDisplayConverter
    {
        public string Convert(IView sender, double value)
        {
            // Invariant culture keeps the decimal separator a period whatever the UI culture, so
            // 12.5 always shows as 12.5; the sender is not used.
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// LinearGauge.xaml 的交互逻辑
    /// </summary>
    public partial class LinearGauge : UserControl, IView
    {
        /// <summary>
        /// This and BarBackground have no change callback, so setting them never runs Invalidate.
        /// </summary>
        public static readonly DependencyProperty BarBorderBrushProperty =
            DependencyProperty.Register(
                "BarBorderBrush",
                typeof(Brush),
                typeof(LinearGauge), new PropertyMetadata(Brushes.Black));
        public static readonly DependencyProperty BarBackgroundProperty =
            DependencyProperty.Register(
                "BarBackground",
                typeof(Brush),
                typeof(LinearGauge), new PropertyMetadata(new SolidColorBrush((Color) ColorConverter.ConvertFromString("#E6E6E6"))));
        /// <summary>
        /// Value, Minimum, Maximum, TextBrush and the marker value and text properties share
        /// PropertyChangedCallback, so any change among them lays out the whole gauge again.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value",
                typeof(double),
                typeof(LinearGauge), new PropertyMetadata(0.0, PropertyChangedCallback));

        /// <summary>
        /// Has no change callback, so a new converter is first used at the next Invalidate, where a
        /// null value falls back to a fresh default converter. The default instance in the metadata
        /// is shared by every gauge and holds no state.
        /// </summary>
        public static readonly DependencyProperty DisplayValueConverterProperty =
            DependencyProperty.Register(
                "DisplayValueConverter",
                typeof(ILinearGaugeDisplayConverter),
                typeof(LinearGauge), new PropertyMetadata(new LinearGaugeDisplayConverter()));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(
                "Minimum",
                typeof(double),
                typeof(LinearGauge), new PropertyMetadata(0.0, PropertyChangedCallback));
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(
                "Maximum",
                typeof(double),
                typeof(LinearGauge), new PropertyMetadata(100.0, PropertyChangedCallback));

        public static readonly DependencyProperty TextBrushProperty =
            DependencyProperty.Register(
                "TextBrush",
                typeof(Brush),
                typeof(LinearGauge), new PropertyMetadata(Brushes.Black, PropertyChangedCallback));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public ILinearGaugeDisplayConverter DisplayValueConverter
        {
            get { return (ILinearGaugeDisplayConverter)GetValue(DisplayValueConverterProperty); }
            set { SetValue(DisplayValueConverterProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty MidLineMarkerLineBrushProperty =
            DependencyProperty.Register("MidMarkerLineBrush", typeof(Brush),
                typeof(LinearGauge), new PropertyMetadata(Brushes.Black));

        /// <summary>
        /// The default of 0 keeps the min marker hidden, since Invalidate collapses markers whose
        /// value is within 0.001 of zero.
        /// </summary>
        public static readonly DependencyProperty MinimumLineMarkerValueProperty =
            DependencyProperty.Register("MinMarkerValue", typeof(double),
                typeof(LinearGauge), new PropertyMetadata(default(double), PropertyChangedCallback));
        public static readonly DependencyProperty MidLineMarkerValueProperty =
            DependencyProperty.Register("MidMarkerValue", typeof(double),
                typeof(LinearGauge), new PropertyMetadata(default(double), PropertyChangedCallback));
        public static readonly DependencyProperty MinimumLineMarkerTextProperty =
            DependencyProperty.Register("MinMarkerText", typeof(string),
                typeof(LinearGauge), new PropertyMetadata("Min", PropertyChangedCallback));
        public static readonly DependencyProperty MidLineMarkerTextProperty =
            DependencyProperty.Register("MidMarkerText", typeof(string),
                typeof(LinearGauge), new PropertyMetadata("Mid", PropertyChangedCallback));

        /// <summary>
        /// The default of 50 sits at the middle of the default 0 to 100 range, so the max marker
        /// shows unless changed.
        /// </summary>
        public static readonly DependencyProperty MaximumLineMarkerValueProperty =
            DependencyProperty.Register("MaxMarkerValue", typeof(double),
                typeof(LinearGauge), new PropertyMetadata(50d, PropertyChangedCallback));

        public static readonly DependencyProperty MaximumLineMarkerLineBrushProperty =
            DependencyProperty.Register("MaxMarkerLineBrush", typeof(Brush),
                typeof(LinearGauge), new PropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty MaxmumLineMarkerTextProperty =
            DependencyProperty.Register("MaxMarkerText", typeof(string),
                typeof(LinearGauge), new PropertyMetadata("Max", PropertyChangedCallback));

        /// <summary>
        /// No change callback: a new visibility takes effect at the next Invalidate, and only when
        /// the max marker passes its own position checks.
        /// </summary>
        public static readonly DependencyProperty MaximumMarkerVisibilityProperty =
            DependencyProperty.Register("MaxMarkerVisibility", typeof(Visibility),
                typeof(LinearGauge), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// The cast holds because every property using this callback is registered on LinearGauge.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            var linearGauge = (LinearGauge)dependencyObject;

            // HasMidValue is raised the first time a non-zero mid value arrives; nothing in this
            // code lowers it, so setting the value back to 0 leaves the flag on.
            if (e.Property.Equals(MidLineMarkerValueProperty))
            {
                if (!0.0.Equals(e.NewValue))
                {
                    linearGauge.HasMidValue = true;
                }
            }

            linearGauge.Invalidate();
        }

        public double MinMarkerValue
        {
            get { return (double)this.GetValue(MinimumLineMarkerValueProperty); }
            set { SetValue(MinimumLineMarkerValueProperty, value); }
        }

        public double MidMarkerValue
        {
            get { return (double)this.GetValue(MidLineMarkerValueProperty); }
            set { SetValue(MidLineMarkerValueProperty, value); }
        }

        public double MaxMarkerValue
        {
            get { return (double)GetValue(MaximumLineMarkerValueProperty); }
            set { SetValue(MaximumLineMarkerValueProperty, value); }
        }

        public Brush MinMarkerLineBrush
        {
            get { return (Brush)this.GetValue(MidLineMarkerLineBrushProperty); }
            set { this.SetValue(MidLineMarkerLineBrushProperty, value); }
        }

        public Brush MidMarkerLineBrush
        {
            get { return (Brush)this.GetValue(MidLineMarkerLineBrushProperty); }
            set { SetValue(MidLineMarkerLineBrushProperty, value); }
        }

        public Brush MaxMarkerLineBrush
        {
            get { return (Brush)GetValue(MaximumLineMarkerLineBrushProperty); }
            set { SetValue(MaximumLineMarkerLineBrushProperty, value); }
        }

        public string MinMarkerText
        {
            get { return (string)GetValue(MinimumLineMarkerTextProperty); }
            set { SetValue(MinimumLineMarkerTextProperty, value); }
        }

        public string MidMarkerText
        {
            get { return (string)this.GetValue(MidLineMarkerTextProperty); }
            set { SetValue(MidLineMarkerTextProperty, value); }
        }

        public string MaxMarkerText
        {
            get { return (string)this.GetValue(MaxmumLineMarkerTextProperty); }
            set { SetValue(MaxmumLineMarkerTextProperty, value); }
        }

        public Visibility MaxMarkerVisibility
        {
            get { return (Visibility)GetValue(MaximumMarkerVisibilityProperty); }
            set { SetValue(MaximumMarkerVisibilityProperty, value); }
        }

        /// <summary>
        /// Listens to SizeChanged as well as overriding OnRenderSizeChanged, so one resize runs
        /// Invalidate from both.
        /// </summary>
        public LinearGauge()
        {
            InitializeComponent();
            this.SizeChanged += WhenGaugeSizeChanges;
        }
        
        /// <summary>
        /// Layout has not run yet, so ActualHeight values are 0. The fill height is then 0 and the
        /// label margins reset, while texts are already filled. The first size change repeats the
        /// work with real sizes.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            Invalidate();
        }

        private void WhenGaugeSizeChanges(object sender, SizeChangedEventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// When the gauge column is narrower than the gauge's MinWidth, the gauge is shifted left
        /// by the shortfall and the tick is hidden; a 30-wide column with MinWidth 50 gives a left
        /// margin of -20. Each assignment replaces the whole Thickness, so any top or bottom margin
        /// on Gauge becomes 0, which also changes the bar height Invalidate computes.
        /// </summary>
        private void UpdateSize()
        {
            if (RootGrid.ColumnDefinitions[1].ActualWidth < Gauge.MinWidth)
            {
                double offset = -(Gauge.MinWidth - RootGrid.ColumnDefinitions[1].ActualWidth);
                Gauge.Margin = new Thickness(offset, 0, 0, 0);
                LabelTick.Visibility = Visibility.Collapsed;
            }
            else
            {
                LabelTick.Visibility = Visibility.Visible;
                // Resets only when a shift is present, so an unshifted gauge gets no margin
                // assignment and no layout pass from it.
                if (Math.Abs(Gauge.Margin.Left) > 0.00001)
                {
                    Gauge.Margin = new Thickness(0);
                }
            }
        }

        public Brush TextBrush
        {
            get { return (Brush)this.GetValue(TextBrushProperty); }
            set { this.SetValue(TextBrushProperty, value); }
        }

        public Brush BarBorderBrush
        {
            get { return (Brush)GetValue(BarBorderBrushProperty); }
            set { SetValue(BarBorderBrushProperty, value); }
        }

        public Brush BarBackground
        {
            get { return (Brush)GetValue(BarBackgroundProperty); }
            set { SetValue(BarBackgroundProperty, value); }
        }
        /// <summary>
        /// Plain CLR property with no change notification, set by PropertyChangedCallback and read
        /// by Invalidate to decide whether a zero MidMarkerValue may still reach the mid marker
        /// checks.
        /// </summary>
        public bool HasMidValue { get; set; }
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            Invalidate();
        }

        /// <summary>
        /// Recomputes all text and placement from current property values and the last measured
        /// element sizes, then runs UpdateSize.
        /// </summary>
        private void Invalidate()
        {
            var converter = this.DisplayValueConverter ?? new LinearGaugeDisplayConverter();
            this.LabelTextBlock.Text = converter.Convert(this, Value);
            // An empty or inverted range, or a Maximum of 0, skips placement and hides all three
            // markers. The range test also keeps the divisions below from dividing by zero or by a
            // negative span.
            if (Maximum - Minimum > 0 && Math.Abs(Maximum - 0) > double.Epsilon)
            {
                var progressBarHeight = Gauge.ActualHeight - Gauge.Margin.Top - Gauge.Margin.Bottom;
                // Values below Minimum clamp to 0, but values above Maximum are not clamped, so
                // height can exceed the bar; the first branch below then keeps the label inside.
                var ratio = (Value - Minimum) / (Maximum - Minimum);
                if (ratio < 0)
                {
                    ratio = 0;
                }
                var height = progressBarHeight * ratio;
                if (height > 0)
                {
                    double offset;
                    // Example with a 200-high bar and a 20-high label (half 10): ratio 0.25 gives
                    // height 50 and offset 10, so the label's bottom margin is 40 and it is
                    // centred on the fill top. Height 195 gives 205 > 200, offset 15, margin 180,
                    // so the label's top meets the bar's top. Height 4 gives offset 4 and margin
                    // 0, so the label rests on the bottom.
                    if (height + LabelBorder.ActualHeight / 2 > progressBarHeight)
                    {
                        offset = Math.Max(0, height + LabelBorder.ActualHeight / 2 - progressBarHeight) + LabelBorder.ActualHeight / 2;
                    }
                    else if (height < LabelBorder.ActualHeight / 2)
                    {
                        offset = height;
                    }
                    else
                    {
                        offset = LabelBorder.ActualHeight / 2;
                    }

                    // The tick sits exactly at the fill height while the label is shifted down by
                    // offset; both get a negative top margin of FontSize, at least 10.
                    LabelBorder.Margin = new Thickness(0, -Math.Max(FontSize, 10), 0, height - offset);
                    LabelTick.Margin = new Thickness(0, -Math.Max(FontSize, 10), 0, height);
                }
                else
                {
                    // At zero fill both return to their default place.
                    LabelBorder.Margin = new Thickness(0);
                    LabelTick.Margin = new Thickness(0);
                }
                // The max marker is placed from the top while min and mid are placed from the
                // bottom. maxMarkerMargin expresses it as a bottom distance so the overlap test
                // below can compare it with the mid marker. With a 200-high bar, range 0 to 100,
                // MaxMarkerValue 50 and half-height 5, the top margin is 95 and the bottom
                // distance is 95.
                var maxMarkerHeight = MaxLineMarker.ActualHeight / 2;
                var maxMarkerRatio = (Maximum - MaxMarkerValue) / (Maximum - Minimum);
                var maxMarkerUpValue = (MaxMarkerValue - Minimum) / (Maximum - Minimum);
                double maxMarkerMargin;
                // Hidden when within 1% of Maximum, above it, or within 0.001 of zero;
                // maxMarkerMargin is then 0 for the overlap test.
                if (maxMarkerRatio < 0.01 || Math.Abs(MaxMarkerValue) < 0.001)
                {
                    MaxLineMarker.Visibility = Visibility.Collapsed;
                    maxMarkerMargin = 0;
                }
                else
                {
                    var maxMarkerTopMargin = progressBarHeight * maxMarkerRatio - maxMarkerHeight;
                    maxMarkerMargin = progressBarHeight * maxMarkerUpValue - maxMarkerHeight;
                    MaxLineMarker.Margin = new Thickness(0, maxMarkerTopMargin, 0, 0);
                    // Only here does MaxMarkerVisibility apply, and the overlap check below may
                    // still collapse the marker.
                    MaxLineMarker.Visibility = MaxMarkerVisibility;
                }

                var minimumLineMarkerHeight = MinLineMarker.ActualHeight / 2;
                var minimumLineMarkerRatio = (MinMarkerValue - Minimum) / (Maximum - Minimum);
                // Hidden when below Minimum, within 1% of it, or within 0.001 of zero, so a marker
                // at value 0 stays hidden even when Minimum is negative.
                if (minimumLineMarkerRatio < 0.01 || Math.Abs(MinMarkerValue) < 0.001)
                {
                    MinLineMarker.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // The bottom margin centres the line on its value: a 200-high bar, range 0 to
                    // 100, value 20 and half-height 5 give 35.
                    var minMarkerMargin = progressBarHeight * minimumLineMarkerRatio - minimumLineMarkerHeight;
                    MinLineMarker.Margin = new Thickness(0, 0, 0, minMarkerMargin);
                    MinLineMarker.Visibility = Visibility.Visible;
                }

                // A mid value of exactly 0 hides the marker unless HasMidValue was raised earlier.
                if (MidMarkerValue.Equals(0.0) && !HasMidValue)
                {
                    MidLineMarker.Visibility = Visibility.Collapsed;
                }
                else
                {
                    var midLineMarkerHeight = MidLineMarker.ActualHeight / 2;
                    var midLineMarkerRatio = (MidMarkerValue - Minimum) / (Maximum - Minimum);
                    if (midLineMarkerRatio < 0.01 || Math.Abs(MidMarkerValue) < 0.001)
                    {
                        MidLineMarker.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        var midMarkerMargin = progressBarHeight * midLineMarkerRatio - midLineMarkerHeight;
                        MidLineMarker.Margin = new Thickness(0, 0, 0, midMarkerMargin);
                        // When the mid and max markers lie closer than the larger half-height,
                        // they would overlap, so only one is shown: the mid marker when max is
                        // higher, otherwise the max marker if it is shown, else the mid marker.
                        // When they are apart, MaxLineMarker
                        // keeps the visibility set above.
                        if (Math.Abs(midMarkerMargin - maxMarkerMargin) < Math.Max(midLineMarkerHeight, maxMarkerHeight))
                        {
                            if (maxMarkerMargin > midMarkerMargin)
                            {
                                MidLineMarker.Visibility = Visibility.Visible;
                                MaxLineMarker.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                MidLineMarker.Visibility = MaxLineMarker.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                            }
                        }
                        else
                        {
                            MidLineMarker.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            else
            {
                MidLineMarker.Visibility = Visibility.Collapsed;
                MaxLineMarker.Visibility = Visibility.Collapsed;
                MinLineMarker.Visibility = Visibility.Collapsed;
            }

            // Marker texts are refreshed even when markers are hidden or the range is invalid.
            MaxLineMarker.Value = converter.Convert(this, MaxMarkerValue);
            MinLineMarker.Value = converter.Convert(this, MinMarkerValue);
            MidLineMarker.Value = converter.Convert(this, MidMarkerValue);
            // Each marker line takes TextBrush once Value is strictly above its value, and black
            // when equal or below; for Value 30, a min marker at 20 uses TextBrush and a max
            // marker at 50 stays black.
            if (Value > MinMarkerValue)
            {
                MinLineMarker.LineBrush = TextBrush;
            }
            else
            {
                MinLineMarker.LineBrush = Brushes.Black;
            }
            if (Value > MaxMarkerValue)
            {
                MaxLineMarker.LineBrush = TextBrush;
            }
            else
            {
                MaxLineMarker.LineBrush = Brushes.Black;
            }
            if (Value > MidMarkerValue)
            {
                MidLineMarker.LineBrush = TextBrush;
            }
            else
            {
                MidLineMarker.LineBrush = Brushes.Black;
            }

            // The range end labels use 60% of the control's FontSize, for example 9 for FontSize
            // 15.
            MaxDisplay.Text = converter.Convert(this, Maximum);
            MinDisplay.Text = converter.Convert(this, Minimum);
            MaxDisplay.FontSize = MinDisplay.FontSize = this.FontSize * 0.6;

            // Runs last, and the width check inside uses the column and gauge sizes from the most
            // recent layout.
            UpdateSize();
        }

        /// <summary>
        /// Each IView member below forwards to the matching UserControl property or event, so code
        /// holding an IView reads and changes the same state as WPF.
        /// </summary>
        object IView.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }

        event DependencyPropertyChangedEventHandler IView.DataContextChanged
        {
            add { this.DataContextChanged += value; }
            remove { this.DataContextChanged -= value; }
        }

        object IView.Tag
        {
            get { return this.Tag; }
            set { this.Tag = value; }
        }

        double IView.ActualWidth
        {
            get { return this.ActualWidth; }
        }

        double IView.ActualHeight
        {
            get { return this.ActualHeight; }
        }

        double IView.MinWidth
        {
            get { return this.MinWidth; }
            set { this.MinWidth = value; }
        }

        double IView.MaxWidth
        {
            get { return this.MaxWidth; }
            set { this.MaxWidth = value; }
        }

        double IView.MinHeight
        {
            get { return this.MinHeight; }
            set { this.MinHeight = value; }
        }

        double IView.MaxHeight
        {
            get { return this.MaxHeight; }
            set { this.MaxHeight = value; }
        }

        bool IView.IsFocused
        {
            get { return this.IsFocused; }
        }

        bool IView.IsVisible
        {
            get { return this.IsVisible; }
        }

        Visibility IView.Visibility
        {
            get { return this.Visibility; }
            set { this.Visibility = value; }
        }

        HorizontalAlignment IView.HorizontalAlignment
        {
            get { return this.HorizontalAlignment; }
            set { this.HorizontalAlignment = value; }
        }

        VerticalAlignment IView.VerticalAlignment
        {
            get { return this.VerticalAlignment; }
            set { this.VerticalAlignment = value; }
        }

        Thickness IView.Margin
        {
            get { return this.Margin; }
            set { this.Margin = value; }
        }

        event MouseButtonEventHandler IView.MouseDown
        {
            add { this.MouseDown += value; }
            remove { this.MouseDown -= value; }
        }

        event MouseButtonEventHandler IView.MouseUp
        {
            add { this.MouseUp += value; }
            remove { this.MouseUp -= value; }
        }

        event DependencyPropertyChangedEventHandler IView.IsVisibleChanged
        {
            add { this.IsVisibleChanged += value; }
            remove { this.IsVisibleChanged -= value; }
        }
    }
}

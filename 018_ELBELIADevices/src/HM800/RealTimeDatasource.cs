/*
 * Supplies the state for a linear gauge display. This covers the current value within a min–max
 * range (0 to 100 by default), the min, mid and max marker positions, the max marker visibility, a
 * display value converter, a text brush, and a bar brush with a darker derived variant. Every
 * setter raises change notification. The BarColor setter also raises it for DarkenedBarColor,
 * because that value is computed from the bar brush.
 */
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Views.Controls.LinearGauge;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using ELBELIA.Alta;

namespace ELBELIA.Devices.HM800
{
    public class RealTimeDatasource : ViewModelBase
    {
        private string _displayPlotPosition;
        /// <summary>
        /// These defaults apply until a setter runs: a green bar and white text.
        /// </summary>
        private Brush _barColor = Brushes.LawnGreen;
        private double _minValue;
        private double _maxValue = 100;
        private double _value;
        private ILinearGaugeDisplayConverter _displayValueConverter;
        private double _maxMarkerValue;
        private Brush _textBrush = Brushes.White;
        private double _minMarkerValue;
        /// <summary>
        /// This starts as Visibility.Visible, the enum's zero value, so the max marker shows unless
        /// it is hidden explicitly.
        /// </summary>
        private Visibility _maxMarkerVisibility;
        private double _midMarkerValue;

        public RealTimeDatasource(ILinearGaugeDisplayConverter converter)
        {
            // The converter is assigned through the property so the view is notified. A null
            // converter is not rejected.
            DisplayValueConverter = converter;
        }

        public string DisplayPlotPosition
        {
            get { return _displayPlotPosition; }
            set
            {
                // Unlike the Set-based properties, these setters always assign and notify, even
                // when the value is unchanged.
                _displayPlotPosition = value;
                RaisePropertyChanged("DisplayPlotPosition");
            }
        }

        public Brush BarColor
        {
            get { return _barColor; }
            set
            {
                _barColor = value;
                RaisePropertyChanged("BarColor");
                // DarkenedBarColor has no backing field. Without this extra notification, views
                // bound to it would keep the old shade after the bar color changes.
                RaisePropertyChanged(() => DarkenedBarColor);
            }
        }

        public double Value
        {
            get { return _value; }
            // Nothing here keeps Value between MinValue and MaxValue. Values outside the range are
            // stored as given.
            set { Set(ref _value, value); }
        }

        public double MinValue
        {
            get { return _minValue; }
            set { Set(ref _minValue, value); }
        }

        public double MaxValue
        {
            get { return _maxValue; }
            set { Set(ref _maxValue, value); }
        }

        public double MinMarkerValue
        {
            get { return _minMarkerValue; }
            set { Set(ref _minMarkerValue, value); }
        }
        
        public double MidMarkerValue
        {
            get { return _midMarkerValue; }
            set { Set(ref _midMarkerValue, value); }
        }
        
        /// <summary>
        /// Used for the value of the max marker
        /// </summary>
        public double MaxMarkerValue
        {
            get { return _maxMarkerValue; }
            set { Set(ref _maxMarkerValue, value); }
        }

        /// <summary>
        /// Sets the visibility of the max marker
        /// </summary>
        public Visibility MaxMarkerVisibility
        {
            get { return _maxMarkerVisibility; }
            set { Set(ref _maxMarkerVisibility, value); }
        }

        public ILinearGaugeDisplayConverter DisplayValueConverter
        {
            get { return _displayValueConverter; }
            set
            {
                _displayValueConverter = value;
                RaisePropertyChanged("DisplayValueConverter");
            }
        }

        public Brush TextBrush
        {
            get { return _textBrush; }
            set
            {
                _textBrush = value;
                RaisePropertyChanged("TextBrush");
            }
        }

        public Brush DarkenedBarColor
        {
            get
            {
                // Only a SolidColorBrush has a single Color that can be darkened. Gradient
                // brushes, other brush types and null are returned as they are.
                var solidColor = BarColor as SolidColorBrush;
                //protect against WPF happiness to do some black brush default (which is not proper to check when defining generic brush as an argument)
                if (solidColor != null)
                {
                    // A new brush is created on every read, so each read returns a separate
                    // object.
                    return new SolidColorBrush(solidColor.Color.DarkenColor());
                }
                else
                {
                    return BarColor;
                }
            }
        }
    }
}

/*
 * Code-behind for a vector logo control that exposes two brush dependency properties, CornColor
 * and FillColor, so each instance can set or bind its own colors. Each property is registered with
 * a default brush built from a hex color string by a matching static getter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELBELIA.Alta.Views.VectorImages
{
    public partial class HMLogo : UserControl
    {
        #region CornColorProperty
        /// <summary>
        /// Registration reads DefaultCornColor once, so every HMLogo without its own CornColor
        /// shares that single default brush.
        /// </summary>
        public static

        readonly DependencyProperty CornColorProperty = DependencyProperty.Register("CornColor", typeof(Brush), typeof(HMLogo), new PropertyMetadata(DefaultCornColor));

        public Brush CornColor
        {
            get { return (Brush)GetValue(CornColorProperty); }
            set { SetValue(CornColorProperty, value); }
        }

        public static object DefaultFillColor
        {
            get
            {
                // Each read builds a new brush; the cast is needed because ConvertFromString
                // returns object.
                return new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#6CC04A")));
            }
        }
        #endregion



        #region FillColorProperty
        public static

        readonly DependencyProperty FillColorProperty = DependencyProperty.Register("FillColor", typeof(Brush), typeof(HMLogo), new PropertyMetadata(DefaultFillColor));

        public Brush FillColor
        {
            get { return (Brush)GetValue(FillColorProperty); }
            set { SetValue(FillColorProperty, value); }
        }

        public static Brush DefaultCornColor
        {
            get
            {
                return new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#C4D600")));
            }
        }
        #endregion



        public HMLogo()
        {
            InitializeComponent();
        }
    }
}

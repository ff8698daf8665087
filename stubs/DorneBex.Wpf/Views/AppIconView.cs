// Stands in for DorneBex.Wpf.Views.AppIconView of the maker's WPF library: shows an AppIcon at a size and colour (the icon artwork is not available: a blank placeholder of that size and colour).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using DorneBex.Mvvm;

namespace DorneBex.Wpf.Views
{
    public class AppIconView : ContentControl
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(AppIcon), typeof(AppIconView), new PropertyMetadata(AppIcon.None, WhenChanged));

        public static readonly DependencyProperty IconSizeProperty =
            DependencyProperty.Register(nameof(IconSize), typeof(double), typeof(AppIconView), new PropertyMetadata(24d, WhenChanged));

        public static readonly DependencyProperty IconColorProperty =
            DependencyProperty.Register(nameof(IconColor), typeof(Brush), typeof(AppIconView), new PropertyMetadata(Brushes.Black, WhenChanged));

        private readonly Rectangle _shape = new();

        public AppIconView()
        {
            Content = _shape;
            Update();
        }

        public AppIcon Icon
        {
            get => (AppIcon)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public double IconSize
        {
            get => (double)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }

        public Brush IconColor
        {
            get => (Brush)GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }

        private static void WhenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((AppIconView)d).Update();

        private void Update()
        {
            _shape.Width = IconSize;
            _shape.Height = IconSize;
            _shape.Fill = Icon == AppIcon.None ? Brushes.Transparent : IconColor;
            ToolTip = Icon == AppIcon.None ? null : Icon.ToString();
        }
    }
}

/*
 * User control that implements IView explicitly, with each member forwarding to the inherited WPF
 * property or event of the same name. This lets code that holds only an IView read and set the
 * control's layout, visibility, data context and mouse events.
 */
using System.Windows;
using System.Windows.Controls;
using ELBELIA.Alta.Views;

namespace ELBELIA.ServiceApp.Views
{
    public partial class SampleView : IView
    {
        #region Constructors

        public SampleView()
        {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// These members are read-only because WPF layout computes the actual size.
        /// </summary>
        double IView.ActualHeight => ActualHeight;

        double IView.ActualWidth => ActualWidth;

        /// <summary>
        /// A DataContext set through IView lands on the control itself, so it is inherited by the
        /// child elements as usual.
        /// </summary>
        object IView.DataContext { get => DataContext; set => DataContext = value; }

        HorizontalAlignment IView.HorizontalAlignment { get => HorizontalAlignment; set => HorizontalAlignment = value; }

        bool IView.IsFocused => IsFocused;

        bool IView.IsVisible => IsVisible;

        Thickness IView.Margin { get => Margin; set => Margin = value; }

        double IView.MaxHeight { get => MaxHeight; set => MaxHeight = value; }

        double IView.MaxWidth { get => MaxWidth; set => MaxWidth = value; }

        double IView.MinHeight { get => MinHeight; set => MinHeight = value; }

        double IView.MinWidth { get => MinWidth; set => MinWidth = value; }

        object IView.Tag { get => Tag; set => Tag = value; }

        VerticalAlignment IView.VerticalAlignment { get => VerticalAlignment; set => VerticalAlignment = value; }

        Visibility IView.Visibility { get => Visibility; set => Visibility = value; }

        /// <summary>
        /// These accessors attach handlers to the control's own events, so a handler added through
        /// IView can be removed either through IView or directly.
        /// </summary>
        event DependencyPropertyChangedEventHandler IView.DataContextChanged
        {
            add { DataContextChanged += value; }
            remove { DataContextChanged -= value; }
        }

        event DependencyPropertyChangedEventHandler IView.IsVisibleChanged
        {
            add { IsVisibleChanged += value; }
            remove { IsVisibleChanged -= value; }
        }

        event System.Windows.Input.MouseButtonEventHandler IView.MouseDown
        {
            add { MouseDown += value; }
            remove { MouseDown -= value; }
        }

        event System.Windows.Input.MouseButtonEventHandler IView.MouseUp
        {
            add { MouseUp += value; }
            remove { MouseUp -= value; }
        }
    }
}

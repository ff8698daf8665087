/*
 * Presents a WPF control through IView and gives each instance a fresh Guid as its Tag, so
 * instances can be told apart. All interface members forward to the inherited members of the same
 * name.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
    public partial class NavigationLightbox : IView  {
        public NavigationLightbox()
        {
            InitializeComponent();
            // Set after InitializeComponent, so the Guid replaces any Tag from the XAML; a caller
            // can still overwrite it through IView.Tag, and then the value is no longer unique.
            Tag = Guid.NewGuid();
        }

        #region Implementation of IView

        object IView.DataContext {
            get { return DataContext; }
            set { DataContext = value; }
        }

        event DependencyPropertyChangedEventHandler IView.DataContextChanged {
            add { DataContextChanged += value; }
            remove { DataContextChanged -= value; }
        }

        /// <summary>
        /// Returns the boxed Guid until something assigns another value.
        /// </summary>
        object IView.Tag {
            get { return Tag; }
            set { Tag = value; }
        }

        /// <summary>
        /// Layout-computed sizes are read-only and stay zero until the control has been measured
        /// and arranged.
        /// </summary>
        double IView.ActualWidth {
            get { return ActualWidth; }
        }

        double IView.ActualHeight {
            get { return ActualHeight; }
        }

        /// <summary>
        /// Size limits pass straight to WPF, which throws on invalid values such as a negative
        /// minimum.
        /// </summary>
        double IView.MinWidth {
            get { return MinWidth; }
            set { MinWidth = value; }
        }

        double IView.MaxWidth {
            get { return MaxWidth; }
            set { MaxWidth = value; }
        }

        double IView.MinHeight {
            get { return MinHeight; }
            set { MinHeight = value; }
        }

        double IView.MaxHeight {
            get { return MaxHeight; }
            set { MaxHeight = value; }
        }

        bool IView.IsFocused {
            get { return IsFocused; }
        }

        bool IView.IsVisible {
            get { return IsVisible; }
        }

        Visibility IView.Visibility {
            get { return Visibility; }
            set { Visibility = value; }
        }

        HorizontalAlignment IView.HorizontalAlignment {
            get { return HorizontalAlignment; }
            set { HorizontalAlignment = value; }
        }

        VerticalAlignment IView.VerticalAlignment {
            get { return VerticalAlignment; }
            set { VerticalAlignment = value; }
        }

        Thickness IView.Margin {
            get { return Margin; }
            set { Margin = value; }
        }

        /// <summary>
        /// Subscribing through the interface attaches to the control's own routed events, so either
        /// route can remove the handler.
        /// </summary>
        event System.Windows.Input.MouseButtonEventHandler IView.MouseDown {
            add { MouseDown += value; }
            remove { MouseDown -= value; }
        }

        event System.Windows.Input.MouseButtonEventHandler IView.MouseUp {
            add { MouseUp += value; }
            remove { MouseUp -= value; }
        }

        event DependencyPropertyChangedEventHandler IView.IsVisibleChanged {
            add { IsVisibleChanged += value; }
            remove { IsVisibleChanged -= value; }
        }

        #endregion
    }
}

/*
 * Hosts the actuator configuration wizard as a WPF user control that the Mvvm.Overlay lightbox
 * code can drive through IView. Each IView member is implemented explicitly and forwards to the
 * property or event of the same name inherited from UserControl. Values set through IView
 * therefore change the real control, and handlers added through IView are attached to the
 * control's own events. The nested LightboxMessage carries the HM800Device to configure and hands
 * a new ActuatorConfiguratorWizardViewModel to its base. That view model's OnLightboxLoad reads
 * the device back out of the message.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using ELBELIA.Devices.HM800.Modules;

using ELBELIA.Alta.Views;

using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Interaction logic for ActuatorConfiguratorWizard.xaml
    /// </summary>
    public partial class ActuatorConfiguratorWizard : UserControl, IView
    {
        /// <summary>
        /// InitializeComponent builds the controls declared in the XAML; no data context is
        /// assigned here.
        /// </summary>
        public ActuatorConfiguratorWizard() {
            InitializeComponent();
        }

        /// <summary>
        /// Opens this view as a lightbox; each message constructs its own view model, so state such
        /// as the selected actuator starts fresh every time.
        /// </summary>
        public class LightboxMessage : Mvvm.Overlay.Lightboxes.LightboxMessage<ActuatorConfiguratorWizard> {
            private readonly HM800Device _device;

            /// <summary>
            /// The device is only stored here; the view model picks it up later by reading Device
            /// in OnLightboxLoad.
            /// </summary>
            public LightboxMessage(HM800Device device) : base(new ActuatorConfiguratorWizardViewModel()) {
                _device = device;
            }

            public HM800Device Device {
                get { return _device; }
            }
        }

        /// <summary>
        /// Explicit implementation keeps the IView members off the control's public surface while
        /// reads and writes go straight to FrameworkElement.DataContext.
        /// </summary>
        object IView.DataContext {
            get {
                return this.DataContext;
            }

            set {
                this.DataContext = value;
            }
        }

        /// <summary>
        /// Add and remove are both forwarded, so removing through IView detaches the same delegate
        /// from the control's event.
        /// </summary>
        event DependencyPropertyChangedEventHandler IView.DataContextChanged {
            add {
                this.DataContextChanged += value;
            }

            remove {
                this.DataContextChanged -= value;
            }
        }

        object IView.Tag {
            get {
                return this.Tag;
            }

            set {
                this.Tag = value;
            }
        }

        /// <summary>
        /// Read-only because the actual size comes from layout and cannot be assigned.
        /// </summary>
        double IView.ActualWidth {
            get {
                return this.ActualWidth;
            }
        }

        double IView.ActualHeight {
            get {
                return this.ActualHeight;
            }
        }

        double IView.MinWidth {
            get {
                return this.MinWidth;
            }

            set {
                this.MinWidth = value;
            }
        }

        double IView.MaxWidth {
            get {
                return this.MaxWidth;
            }

            set {
                this.MaxWidth = value;
            }
        }

        double IView.MinHeight {
            get {
                return this.MinHeight;
            }

            set {
                this.MinHeight = value;
            }
        }

        double IView.MaxHeight {
            get {
                return this.MaxHeight;
            }

            set {
                this.MaxHeight = value;
            }
        }

        bool IView.IsFocused {
            get {
                return this.IsFocused;
            }
        }

        bool IView.IsVisible {
            get {
                return this.IsVisible;
            }
        }

        Visibility IView.Visibility {
            get {
                return this.Visibility;
            }

            set {
                this.Visibility = value;
            }
        }

        HorizontalAlignment IView.HorizontalAlignment {
            get {
                return this.HorizontalAlignment;
            }

            set {
                this.HorizontalAlignment = value;
            }
        }

        VerticalAlignment IView.VerticalAlignment {
            get {
                return this.VerticalAlignment;
            }

            set {
                this.VerticalAlignment = value;
            }
        }

        Thickness IView.Margin {
            get {
                return this.Margin;
            }

            set {
                this.Margin = value;
            }
        }

        event MouseButtonEventHandler IView.MouseDown {
            add {
                this.MouseDown += value;
            }

            remove {
                this.MouseDown -= value;
            }
        }

        event MouseButtonEventHandler IView.MouseUp {
            add {
                this.MouseUp += value;
            }

            remove {
                this.MouseUp -= value;
            }
        }

        event DependencyPropertyChangedEventHandler IView.IsVisibleChanged {
            add {
                this.IsVisibleChanged += value;
            }

            remove {
                this.IsVisibleChanged -= value;
            }
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELBELIA.Samples.Views {
    /// <summary>
    /// Interaction logic for the ProgressOverlay
    /// </summary>
    public partial class ProgressOverlay : UserControl {
        /// <summary>
        /// Register the AllowsCancellation dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowsCancellationProperty = DependencyProperty.Register("AllowsCancellation", typeof(bool), typeof(ProgressOverlay), new PropertyMetadata(false));

        /// <summary>
        /// Register the CancelCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register("CancelCommand", typeof(ICommand), typeof(ProgressOverlay), new PropertyMetadata(null));

        /// <summary>
        /// Register the HasStatus dependency property.
        /// </summary>
        public static readonly DependencyProperty HasStatusProperty = DependencyProperty.Register("HasStatus", typeof(bool), typeof(ProgressOverlay), new PropertyMetadata(false));

        /// <summary>
        /// Register the Indeterminant dependency property.
        /// </summary>
        public static readonly DependencyProperty IndeterminantProperty = DependencyProperty.Register("Indeterminant", typeof(bool), typeof(ProgressOverlay), new PropertyMetadata(false));

        /// <summary>
        /// Register the Progress dependency property.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(double), typeof(ProgressOverlay), new PropertyMetadata(0d));

        /// <summary>
        /// Register the Status dependency property.
        /// </summary>
        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register("Status", typeof(string), typeof(ProgressOverlay), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Initializes a new instance of the ProgressOverlay class.
        /// </summary>
        public ProgressOverlay() {
            // All six properties default through their metadata: false, null, 0 and an empty
            // status, until a binding or setter overrides them.
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets a value indicating whether, or not the user can cancel
        ///  the task being executed.
        /// </summary>
        public bool AllowsCancellation {
            // AllowsCancellation and CancelCommand are separate; setting the command alone does
            // not enable cancelling.
            get { return (bool)this.GetValue(AllowsCancellationProperty); }
            set { this.SetValue(AllowsCancellationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command to execute when the cancel button is
        ///  clicked.
        /// </summary>
        public ICommand CancelCommand {
            get { return (ICommand)this.GetValue(CancelCommandProperty); }
            set { this.SetValue(CancelCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether, or not a status message
        ///  should be displayed below the progress indicator.
        /// </summary>
        public bool HasStatus {
            // HasStatus and Status are set independently, so a non-empty Status is kept while
            // HasStatus is false.
            get { return (bool)this.GetValue(HasStatusProperty); }
            set { this.SetValue(HasStatusProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether, or not the progress is
        ///  determinant or indeterminate.
        /// </summary>
        public bool Indeterminant {
            // When true, Progress is ignored by the display for an indeterminate indicator; the
            // name is kept as spelled because the registered property string must match it.
            get { return (bool)this.GetValue(IndeterminantProperty); }
            set { this.SetValue(IndeterminantProperty, value); }
        }

        /// <summary>
        /// Gets or sets the progress of the task.
        /// </summary>
        public double Progress {
            // The value is stored as given, with no coercion or range check, so callers must agree
            // with the view on its scale.
            get { return (double)this.GetValue(ProgressProperty); }
            set { this.SetValue(ProgressProperty, value); }
        }

        /// <summary>
        /// Gets or sets the progress indicator's status message.
        /// </summary>
        public string Status {
            // The default is an empty string rather than null, so bindings see a non-null value
            // until it is set.
            get { return (string)this.GetValue(StatusProperty); }
            set { this.SetValue(StatusProperty, value); }
        }
    }
}

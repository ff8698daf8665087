/*
 * Code-behind for a reference value entry control with three bindable properties: CanProceedNext
 * and IsReadOnly, which both default to false, and LastValueCommand, which defaults to null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELBELIA.Devices.Plugin.H2.Views
{
    public partial class ReferenceValueEntryView : UserControl
    {
        public ReferenceValueEntryView()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty CanProceedNextProperty =
            DependencyProperty.Register("CanProceedNext", typeof (bool), typeof (ReferenceValueEntryView), new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof (bool), typeof (ReferenceValueEntryView), new UIPropertyMetadata(false));

        /// <summary>
        /// Registered through nameof, unlike the other two, which use literal names. A rename
        /// therefore keeps this registration in step with its wrapper.
        /// </summary>
        public static readonly DependencyProperty LastValueCommandProperty =
	        DependencyProperty.Register(nameof(LastValueCommand), typeof (ICommand), typeof (ReferenceValueEntryView), new UIPropertyMetadata(null));

        /// <summary>
        /// The wrappers only forward to GetValue and SetValue, so bindings and styles that set the
        /// dependency properties bypass any code placed here.
        /// </summary>
        public bool CanProceedNext
        {
            get { return (bool) GetValue(CanProceedNextProperty); }
            set { SetValue(CanProceedNextProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool) GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public ICommand LastValueCommand
        {
            get { return (ICommand) GetValue(LastValueCommandProperty); }
            set { SetValue(LastValueCommandProperty, value); }
        }
	}
}

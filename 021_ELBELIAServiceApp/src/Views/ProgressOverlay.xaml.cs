/*
 * Progress overlay control whose state is held in six dependency properties: the cancellation
 * flag, cancel command, status flag and text, indeterminate flag, and progress value. The code
 * only registers these properties and wraps each one in a CLR property, so markup can bind them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELBELIA.ServiceApp.Views
{
	public partial class ProgressOverlay : UserControl
	{
        /// <summary>
        /// The defaults are false, null, false, false, 0.0 and an empty string, so a fresh overlay
        /// shows no cancel option and no status.
        /// </summary>
        public static readonly DependencyProperty AllowsCancellationProperty = DependencyProperty.Register(nameof(AllowsCancellation), typeof(Boolean), typeof(ProgressOverlay), new PropertyMetadata(false));
		public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register(nameof(CancelCommand), typeof(ICommand), typeof(ProgressOverlay), new PropertyMetadata(null));
        /// <summary>
        /// HasStatus is stored apart from Status, and nothing here derives it from whether the text
        /// is empty.
        /// </summary>
        public static readonly DependencyProperty HasStatusProperty = DependencyProperty.Register(nameof(HasStatus), typeof(Boolean), typeof(ProgressOverlay), new PropertyMetadata(false));
        public static readonly DependencyProperty IndeterminantProperty = DependencyProperty.Register(nameof(Indeterminant), typeof(Boolean), typeof(ProgressOverlay), new PropertyMetadata(false));
        /// <summary>
        /// The default is written as 0.0 because WPF requires a default value of exactly the
        /// registered type. An int 0 here would throw when the type is initialized.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register(nameof(Progress), typeof(double), typeof(ProgressOverlay), new PropertyMetadata(0.0));
		public static readonly DependencyProperty StatusProperty = DependencyProperty.Register(nameof(Status), typeof(String), typeof(ProgressOverlay), new PropertyMetadata(String.Empty));

		public ProgressOverlay()
		{
			InitializeComponent();
		}

		public Boolean AllowsCancellation
		{
			// The cast is safe because the registration fixes the stored type to Boolean.
			get => (Boolean)this.GetValue(AllowsCancellationProperty);
            set => this.SetValue(AllowsCancellationProperty, value);
        }

		public ICommand CancelCommand
		{
			get => (ICommand)this.GetValue(CancelCommandProperty);
			set => this.SetValue(CancelCommandProperty, value);
		}

        public Boolean HasStatus
        {
            get => (Boolean)this.GetValue(HasStatusProperty);
            set => this.SetValue(HasStatusProperty, value);
        }

        public Boolean Indeterminant
        {
            get => (Boolean)this.GetValue(IndeterminantProperty);
            set => this.SetValue(IndeterminantProperty, value);
        }

        public double Progress
        {
            get => (double)this.GetValue(ProgressProperty);
            set => this.SetValue(ProgressProperty, value);
        }

		public String Status
		{
			get => (String)this.GetValue(StatusProperty);
			set => this.SetValue(StatusProperty, value);
		}
	}
}

/*
 * Backs a close button control with a bindable Command and default padding and border colour.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight;

namespace ELBELIA.PluginManager.Views.Controls
{
	public partial class CloseButton
	{
		public CloseButton()
		{
            InitializeComponent();
            // These are set after InitializeComponent, so these local values replace any that the
            // markup gives the control itself; the border is an opaque dark grey.
            Padding = new Thickness(5);
            BorderBrush = new SolidColorBrush(new Color { A = 255, R = 50, G = 50, B = 50 });
		}////ctor

		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		////dependency props////////////////////////////////////////////////////////////////////////////////
		public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(CloseButton), new PropertyMetadata(null));
	}
}

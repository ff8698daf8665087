/*
 * A ComboBox with a string HeaderText dependency property whose default is the literal
 * "HeaderText", which binds two-way by default and requests a redraw when changed;
 * InitializeComponent loads the paired markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.Controls
{
	/// <summary>
	/// Interaction logic for AltaComboBox.xaml
	/// </summary>
	public partial class AltaComboBox : ComboBox
	{
		public static readonly DependencyProperty HeadingTextProperty =
			DependencyProperty.Register("HeaderText", typeof(string), typeof(AltaComboBox),
				new FrameworkPropertyMetadata("HeaderText",
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault |
					FrameworkPropertyMetadataOptions.AffectsRender));

		public AltaComboBox()
		{
			InitializeComponent();
		}

		public string HeaderText
		{
			get
			{
				return (string)GetValue(HeadingTextProperty);
			}

			set
			{
				SetValue(HeadingTextProperty, value);
			}
		}
	}
}

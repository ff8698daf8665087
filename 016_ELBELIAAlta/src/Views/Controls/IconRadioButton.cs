/*
 * A RadioButton carrying an icon, its size and separate brushes for the checked and unchecked
 * states. The class only stores these as dependency properties; nothing in it reads them, so how
 * they appear depends on the style found through its default style key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorneBex.Mvvm;

namespace ELBELIA.Alta.Views.Controls
{
	public class IconRadioButton : RadioButton
	{
		/// <summary>
		/// Registered as the IconSize default, so an unset size reads as 28.
		/// </summary>
		private const double DefaultIconSize = 28.0;

		/// <summary>
		/// Defaults to null, as does UncheckedIconColor.
		/// </summary>
		public static readonly DependencyProperty CheckedIconColorProperty =
			DependencyProperty.Register("CheckedIconColor", typeof(Brush), typeof(IconRadioButton), new PropertyMetadata(default(Brush)));

		public static readonly DependencyProperty IconProperty =
			DependencyProperty.Register("Icon", typeof(AppIcon), typeof(IconRadioButton), new PropertyMetadata(default(AppIcon)));

		public static readonly DependencyProperty UncheckedIconColorProperty =
			DependencyProperty.Register("UncheckedIconColor", typeof(Brush), typeof(IconRadioButton), new PropertyMetadata(default(Brush)));

		public static readonly DependencyProperty IconSizeProperty =
			DependencyProperty.Register("IconSize", typeof(double), typeof(IconRadioButton), new PropertyMetadata(DefaultIconSize));

		static IconRadioButton()
		{
			// Makes implicit style lookup use this type's key instead of RadioButton's; this runs
			// once for the type.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(IconRadioButton), new FrameworkPropertyMetadata(typeof(IconRadioButton)));
		}

		public Brush CheckedIconColor
		{
			get
			{
				return (Brush)GetValue(CheckedIconColorProperty);
			}

			set
			{
				SetValue(CheckedIconColorProperty, value);
			}
		}

		public AppIcon Icon
		{
			get
			{
				return (AppIcon)GetValue(IconProperty);
			}

			set
			{
				SetValue(IconProperty, value);
			}
		}

		public double IconSize
		{
			get
			{
				return (double)GetValue(IconSizeProperty);
			}

			set
			{
				SetValue(IconSizeProperty, value);
			}
		}

		public Brush UncheckedIconColor
		{
			get
			{
				return (Brush)GetValue(UncheckedIconColorProperty);
			}

			set
			{
				SetValue(UncheckedIconColorProperty, value);
			}
		}
	}
}

/*
 * A Button whose template shows an image with a main and a secondary line of text, each collapsed
 * while its string is null or empty. The two text blocks are template parts found in
 * OnApplyTemplate. A property-changed callback on MainText and SubText and the template step both
 * call UpdateTextVisibility, so text set before or after the template applies ends up with the
 * right visibility. ButtonImage, IsActive and ShowWaitImage are only stored and flagged to affect
 * rendering.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DorneBex.Wpf.Views;

namespace ELBELIA.Alta.Views.Controls
{
	[TemplatePart(Name = "LargeText", Type = typeof(TextBlock))]
	[TemplatePart(Name = "SmallText", Type = typeof(TextBlock))]
	public class ImageButton : Button
	{
		public static readonly DependencyProperty ButtonImageProperty =
			DependencyProperty.Register("ButtonImage", typeof(ImageSource), typeof(ImageButton), new FrameworkPropertyMetadata(default, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty IsActiveProperty =
			DependencyProperty.Register("IsActive", typeof(bool), typeof(ImageButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty MainTextProperty =
			DependencyProperty.Register("MainText", typeof(string), typeof(ImageButton), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender, OnTextChanged));

		public static readonly DependencyProperty ShowWaitImageProperty =
		DependencyProperty.Register("ShowWaitImage", typeof(bool), typeof(ImageButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty SubTextProperty =
			DependencyProperty.Register("SubText", typeof(string), typeof(ImageButton), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender, OnTextChanged));

		/// <summary>
		/// Null until the template applies, or when the template has no part named LargeText; every
		/// use checks for null.
		/// </summary>
		private TextBlock _largeTextBlock;

		private TextBlock _smallTextBlock;

		static ImageButton()
		{
			// Makes implicit style lookup use this type's key, so a style keyed to ImageButton
			// supplies the template.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
		}

		public ImageSource ButtonImage
		{
			get
			{
				return (ImageSource)GetValue(ButtonImageProperty);
			}

			set
			{
				SetValue(ButtonImageProperty, value);
			}
		}

		public bool IsActive
		{
			get
			{
				return (bool)GetValue(IsActiveProperty);
			}

			set
			{
				SetValue(IsActiveProperty, value);
			}
		}

		/// <summary>
		/// Visibility is adjusted whenever the property changes, including by binding, style or
		/// SetValue, and again when the template applies.
		/// </summary>
		public string MainText
		{
			get
			{
				return (string)GetValue(MainTextProperty);
			}

			set
			{
				// Updates visibility at once when the setter is called from code; bindings and
				// styles skip this setter and rely on the callback instead.
				if (_largeTextBlock is not null)
				{
					if (string.IsNullOrEmpty(value))
					{
						_largeTextBlock.Visibility = Visibility.Collapsed;
					}
					else
					{
						_largeTextBlock.Visibility = Visibility.Visible;
					}
				}

				SetValue(MainTextProperty, value);
			}
		}

		public bool ShowWaitImage
		{
			get
			{
				return (bool)GetValue(ShowWaitImageProperty);
			}

			set
			{
				SetValue(ShowWaitImageProperty, value);
			}
		}

		public string SubText
		{
			get
			{
				return (string)GetValue(SubTextProperty);
			}

			set
			{
				// The same direct update as MainText, applied to the small text block.
				if (_smallTextBlock is not null)
				{
					if (string.IsNullOrEmpty(value))
					{
						_smallTextBlock.Visibility = Visibility.Collapsed;
					}
					else
					{
						_smallTextBlock.Visibility = Visibility.Visible;
					}
				}

				SetValue(SubTextProperty, value);
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Template parts are fetched after the template applies; visibility is then refreshed
			// for text set before this.
			_largeTextBlock = GetTemplateChild("LargeText") as TextBlock;
			_smallTextBlock = GetTemplateChild("SmallText") as TextBlock;
			UpdateTextVisibility();
		}

		/// <summary>
		/// Runs only when the value actually changes, whatever the source of the change.
		/// </summary>
		private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ImageButton)d).UpdateTextVisibility();
		}

		private void UpdateTextVisibility()
		{
			if (_largeTextBlock is not null)
			{
				// Only null or empty hides the block: "" collapses it, while a single space leaves
				// it visible.
				_largeTextBlock.Visibility = string.IsNullOrEmpty(MainText) ? Visibility.Collapsed : Visibility.Visible;
			}

			if (_smallTextBlock is not null)
			{
				_smallTextBlock.Visibility = string.IsNullOrEmpty(SubText) ? Visibility.Collapsed : Visibility.Visible;
			}
		}
	}
}

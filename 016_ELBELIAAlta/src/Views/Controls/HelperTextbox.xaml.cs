/*
 * Shows HelperText as gray placeholder text inside the box while it is empty and unfocused, and
 * clears it to black input text on focus. Initialization, focus changes and every text change all
 * run the same update.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorneBex.Wpf.Views;

namespace ELBELIA.Alta.Views.Controls
{
	public class HelperTextbox : TextBox
	{
		public static readonly DependencyProperty HelperTextProperty = DependencyProperty.Register("HelperText", typeof(string), typeof(HelperTextbox),
			new FrameworkPropertyMetadata(default, FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// Guards UpdateTextbox, since its own writes to Text raise OnTextChanged and would
		/// re-enter it.
		/// </summary>
		bool _preventRecurse = false;

		public string HelperText
		{
			get
			{
				return (string)GetValue(HelperTextProperty);
			}

			set
			{
				SetValue(HelperTextProperty, value);
			}
		}

		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);
			UpdateTextbox();
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			UpdateTextbox();
		}

		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);
			UpdateTextbox();
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			UpdateTextbox();
		}

		private void UpdateTextbox()
		{
			if (_preventRecurse) return;
			_preventRecurse = true;

			if ((string.IsNullOrWhiteSpace(this.Text)) && IsFocused == false)
			{
				this.Text = HelperText;
				Foreground = Brushes.DarkGray;
			}
			else if (IsFocused)
			{
				// Text equal to HelperText is treated as the placeholder and cleared, even if the
				// user typed it.
				if (this.Text == HelperText)
				{
					this.Text = string.Empty;
				}
				Foreground = Brushes.Black;
			}
			else if (IsFocused == false && this.Text == HelperText)
			{
				Foreground = Brushes.DarkGray;
			}

			_preventRecurse = false;
		}

	}
}

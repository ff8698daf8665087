/*
 * A radio button for a toolbox that holds two optional images, one for the checked state and one
 * for the unchecked state. They are stored as dependency properties that a style or template can
 * bind to.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.Controls
{
    public class ToolboxButton : RadioButton
    {
		/// <summary>
		/// Both image properties default to null and use Inherits, so a value set on an ancestor
		/// flows down to descendant elements.
		/// </summary>
		public static readonly DependencyProperty CheckedImageProperty = DependencyProperty.Register
			(nameof(CheckedImage), typeof(UIElement), typeof(ToolboxButton),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
		
		public static readonly DependencyProperty UncheckedImageProperty = DependencyProperty.Register
			(nameof(UncheckedImage), typeof(UIElement), typeof(ToolboxButton),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
		
		static ToolboxButton()
        {
			// Points the default style key at this type, so WPF looks up a ToolboxButton style
			// rather than the RadioButton one.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolboxButton), new FrameworkPropertyMetadata(typeof(ToolboxButton)));
		} // End of: static ToolboxButton()
		
		public UIElement CheckedImage
		{
			// The as cast yields null if the stored value is not a UIElement.
			get { return ((base.GetValue(CheckedImageProperty)) as UIElement); }
			set { base.SetValue(CheckedImageProperty, value); }
		} // End of: public UIElement CheckedImage

		public UIElement UncheckedImage
		{
			get { return ((base.GetValue(UncheckedImageProperty)) as UIElement); }
			set { base.SetValue(UncheckedImageProperty, value); }
		} // End of: public UIElement UncheckedImage
	}
}

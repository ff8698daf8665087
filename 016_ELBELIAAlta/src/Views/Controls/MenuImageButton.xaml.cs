/*
 * Gives a Button subclass its own default style key, so a theme style keyed by this type supplies
 * its look.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.Controls
{
    public class MenuImageButton : Button
    {
        static MenuImageButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuImageButton), new FrameworkPropertyMetadata(typeof(MenuImageButton)));
        }
    }
}

// Stands in for DorneBex.Wpf.Views.LightboxView of the maker's WPF library: a dimmed layer that shows its content over the screen while it has some.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorneBex.Wpf.Views
{
    public class LightboxView : ContentControl
    {
        public LightboxView()
        {
            Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0));
            Visibility = Visibility.Collapsed;
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            Visibility = newContent == null ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}

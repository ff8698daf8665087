/*
 * Turns a cell value into the element that displays it. A trait cell gets the icon created for its
 * trait's name, capped at 32 and with its color bound live to the cell's Color through one shared
 * color-to-brush converter. An AppIconView gets its IconColor bound, while a ContentControl gets
 * Foreground plus padding. Any other value gets a starburst icon.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ELBELIA.Alta.ViewModels;
using DorneBex.Mvvm;
using DorneBex.Wpf.Views;

namespace ELBELIA.Alta.Views;

public class TemplateDataCellToSymbolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is TemplateDataTraitCellViewModel filledCellViewModel)
        {
            var element = TraitIconProvider.Instance.CreateIcon(filledCellViewModel.Trait.Name);
            // An element that is neither type is returned as created, with no size or color set.
            if (element is AppIconView appIconView)
            {
                appIconView.IconSize = 32;
                // Source points at the view-model itself, so later Color changes update the icon
                // without rebuilding it.
                appIconView.SetBinding(AppIconView.IconColorProperty, new Binding(nameof(filledCellViewModel.Color)){
                    Source = filledCellViewModel,
                    Converter = BrushConverter});
            }
            else if (element is ContentControl  contentControl)
            {
                contentControl.MaxHeight = 32;
                contentControl.Padding = new Thickness(5);
                contentControl.SetBinding(ContentControl.ForegroundProperty, new Binding(nameof(filledCellViewModel.Color)){
                    Source = filledCellViewModel,
                    Converter = BrushConverter});
            }

            return element;
        }
        else
        {
            var defaultIcon = new AppIconView() { Icon = AppIcon.Starburst };
            // A resource reference, unlike a copied value, follows the brush if that resource is
            // later replaced.
            defaultIcon.SetResourceReference(AppIconView.IconColorProperty, "Alta.Brush.CustomTrait");
            return defaultIcon;
        }
    }
    /// <summary>
    /// Static, so every binding this converter creates shares one instance.
    /// </summary>
    private static readonly ColorToBrushConverter BrushConverter = new ColorToBrushConverter(){ DefaultBrush =  MelbevoMaterialTheme.CustomTraitBrush};

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

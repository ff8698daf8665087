// Stands in for MaterialDesignThemes.Wpf.MaterialWindow (MaterialDesignThemes): a window of the Material Design theme; here a plain window.
using System.Windows;

namespace MaterialDesignThemes.Wpf;

public class MaterialWindow : Window
{
}

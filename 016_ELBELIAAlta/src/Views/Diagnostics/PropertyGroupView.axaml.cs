using System.Windows.Controls;

namespace ELBELIA.Alta.Views.Diagnostics;

/// <summary>
/// Interaction logic for PropertyGroupView.xaml
/// </summary>
public partial class PropertyGroupView : UserControl
{
    /// <summary>
    /// Plain view with no view-model binding of its own.
    /// </summary>
    public PropertyGroupView()
    {
        InitializeComponent();
    }
}

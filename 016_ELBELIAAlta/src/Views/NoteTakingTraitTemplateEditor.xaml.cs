/*
 * Code-behind for a user control whose constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using DorneBex.Core;

namespace ELBELIA.Alta.Views;

public partial class NoteTakingTraitTemplateEditor : UserControl
{
    public NoteTakingTraitTemplateEditor()
    {
        InitializeComponent();
    }
}

using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// A list box whose items are laid out in two columns.
    /// </summary>
    public class TwoColumnListBox : ListBox
    {
    }
}

using System.Windows.Controls;

namespace ELBELIA.Alta.Views.Controls
{
    /// <summary>
    /// Text box for a value the form cannot do without.
    /// </summary>
    public class RequiredTextBox : TextBox
    {
    }
}

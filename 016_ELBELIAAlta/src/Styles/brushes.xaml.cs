/*
 * Code-behind for a resource dictionary whose constructor performs no work.
 */
using System.Windows;

namespace ELBELIA.Alta.Styles
{
    public partial class Brushes : ResourceDictionary
    {
        public Brushes()
        {
        }
    }
}

/*
 * Code-behind for a resource dictionary; the constructor adds no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ELBELIA.Alta.Styles
{
    public partial class Animations : ResourceDictionary
    {
        public Animations()
        {
        }
    }
}

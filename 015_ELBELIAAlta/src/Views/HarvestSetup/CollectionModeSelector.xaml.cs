/*
 * Code-behind of a view; its constructor only loads the components defined in its XAML.
 */
namespace ELBELIA.Alta.Views.HarvestSetup
{
    public partial class CollectionModeSelector : IView
    {
        public CollectionModeSelector()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind of a XAML view whose constructor only loads its markup.
 */
namespace ELBELIA.Alta.Views.HarvestSetup
{
    public partial class MoistureCurveSelector : IView
    {
        public MoistureCurveSelector()
        {
            InitializeComponent();
        }
    }
}

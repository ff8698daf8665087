/*
 * Code-behind of a XAML view whose constructor only loads its markup.
 */
namespace ELBELIA.Alta.Views.Setup
{
    public partial class SetupDescriptionView : IView
    {
        public SetupDescriptionView()
        {
            InitializeComponent();
        }
    }
}

using System.Threading.Tasks;

namespace ELBELIA.Alta.NoteTaking
{
    /// <summary>
    /// Makes a note-taking navigator the active one for the harvest, or drops it.
    /// </summary>
    public interface INoteTakingNavigatorActivator
    {
        INoteTakingNavigator NoteTakingNavigator { get; }

        Task ActivateNavigator(INoteTakingNavigator navigator);

        void DeactivateNavigator();
    }
}

using System;
using System.Threading.Tasks;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// The selected custom trait of the template and the moves made on it.
    /// </summary>
    public interface ITraitSelection
    {
        event EventHandler SelectedTraitChanged;

        Trait SelectedTrait { get; set; }

        Trait GetCustomTraitAtIndex(int index);

        bool CanMoveSelectedTraitDown();

        bool CanMoveSelectedTraitUp();

        bool CanRemoveSelectedTrait();

        Task MoveSelectedTraitDown();

        Task MoveSelectedTraitUp();

        Task RemoveSelectedTrait();
    }
}

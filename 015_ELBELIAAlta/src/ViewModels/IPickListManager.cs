namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// Holds the pick-list values of a trait being edited.
    /// </summary>
    public interface IPickListManager
    {
        void RemovePickListItem(PickListValueViewModel vm);
    }
}

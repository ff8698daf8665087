using System.Threading.Tasks;

namespace ELBELIA.Alta.Setup
{
    /// <summary>
    /// A setup entry that can be changed, saved and undone, and reports its state to its parent list.
    /// </summary>
    public interface IPersistableSetupItem : IParentedSettingPanelItem
    {
        new IPersistableSetupList Parent { get; }

        bool IsDirty { get; }

        bool IsInvalid { get; }

        Task Save();

        void Undo();
    }

    /// <summary>
    /// A setup entry that tracks which of its children are dirty or invalid.
    /// </summary>
    public interface IPersistableSetupList : IPersistableSetupItem
    {
        void AddDirtyChild(IPersistableSetupItem child);

        void AddInvalidChild(IPersistableSetupItem child);

        void RemoveDirtyChild(IPersistableSetupItem child);

        void RemoveInvalidChild(IPersistableSetupItem child);
    }

    /// <summary>
    /// The view model of a setup view, told its parent list when the view is created.
    /// </summary>
    public interface IPersistableViewModel : IPersistableSetupItem
    {
        void OnCreate(IPersistableSetupList parent);
    }

    /// <summary>
    /// A provider's own panel item that is given the list it is shown in.
    /// </summary>
    public interface ICustomPersistableSetupItem : IPersistableSetupItem
    {
        void SetParent(IPersistableSetupList parent);
    }
}

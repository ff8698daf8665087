/*
 * Base of settings-tree nodes that can change. It holds the parent list given at construction and
 * leaves dirty and invalid state, saving and undoing to subclasses. The interface's task-returning
 * Save is met by running the synchronous Save.
 */
using System.Threading.Tasks;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Views;
using JS.Common.Logging;

namespace ELBELIA.Alta.ViewModels.Setup
{
    /// <summary>
    /// Settings tree node that can be changed, saved and undone, and belongs to a parent list.
    /// </summary>
    public abstract class PersistableSetupItem : SettingPanelItem, IPersistableSetupItem
    {
        private readonly IPersistableSetupList _parent;

        protected PersistableSetupItem(IPersistableSetupList parent, IViewFactory factory, ILogger logger)
            : base(factory, logger)
        {
            _parent = parent;
        }

        public IPersistableSetupList Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Explicit interface form: returns the parent as a panel item, or null when the parent
        /// list is not one.
        /// </summary>
        ISettingPanelItem IParentedSettingPanelItem.Parent
        {
            get { return _parent as ISettingPanelItem; }
        }

        public abstract bool IsDirty { get; }

        public abstract bool IsInvalid { get; }

        public abstract void Save();

        public abstract void Undo();

        /// <summary>
        /// The synchronous Save runs to completion before the already-completed task is returned.
        /// </summary>
        Task IPersistableSetupItem.Save()
        {
            Save();
            return Task.CompletedTask;
        }
    }
}

/*
 * Tracks which child setup items of a setup list are dirty or invalid, on behalf of a delegating
 * list. Children report through the Add and Remove methods. Each list changes its flag only when
 * it goes from empty to non-empty or back; it then calls the optional callback, raises its event,
 * and passes the change up to the delegator's parent with the delegator as the child. Save and
 * Undo act on the recorded children, and ValidChildren, when set, narrows which children are
 * accepted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ELBELIA.Alta.Setup;

namespace ELBELIA.Alta.ViewModels.Setup
{
    public class SettingWatcher : IPersistableSetupList, IDisposable
    {
        private readonly IPersistableSetupList _delegator;
        private readonly IList<IPersistableSetupItem> _dirtySettings = new List<IPersistableSetupItem>();
        private readonly IList<IPersistableSetupItem> _invalidSettings = new List<IPersistableSetupItem>();

        private IList<IPersistableSetupItem> _validChildren;

        private Action<SettingWatcher> _onDirtyAction;
        private Action<SettingWatcher> _onInvalidAction;

        public SettingWatcher()
        {
        }

        public SettingWatcher(IPersistableSetupList delegator) : this(delegator, null, null)
        {
        }

        public SettingWatcher(IPersistableSetupList delegator, Action<SettingWatcher> onDirtyAction, Action<SettingWatcher> onInvalidAction)
        {
            _delegator = delegator;
            _onDirtyAction = onDirtyAction;
            _onInvalidAction = onInvalidAction;
        }

        public IList<IPersistableSetupItem> ValidChildren
        {
            get { return _validChildren; }
            set
            {
                // Replacing the accepted children resets both lists and always notifies both, even
                // when they were already empty.
                _validChildren = value;
                _dirtySettings.Clear();
                _invalidSettings.Clear();

                NotifyDirtyChanged();
                NotifyInvalidChanged();
            }
        }

        public IReadOnlyCollection<IPersistableSetupItem> DirtyChildren
        {
            get { return new ReadOnlyCollection<IPersistableSetupItem>(_dirtySettings); }
        }

        public IReadOnlyCollection<IPersistableSetupItem> InvalidChildren
        {
            get { return new ReadOnlyCollection<IPersistableSetupItem>(_invalidSettings); }
        }

        public IPersistableSetupList Parent
        {
            // Without a delegator the watcher has no parent, so nothing is passed up.
            get { return _delegator == null ? null : _delegator.Parent; }
        }

        ISettingPanelItem IParentedSettingPanelItem.Parent
        {
            get { return Parent as ISettingPanelItem; }
        }

        public bool IsDirty
        {
            get { return _dirtySettings.Count > 0; }
        }

        public bool IsInvalid
        {
            get { return _invalidSettings.Count > 0; }
        }

        public event EventHandler IsDirtyChanged;
        public event EventHandler IsInvalidChanged;

        public async Task Save()
        {
            // Iterates a copy, so the loop is unaffected if a child's Save removes it from the
            // dirty list; the saves run one after another.
            foreach (var dirty in new List<IPersistableSetupItem>(DirtyChildren))
            {
                await dirty.Save();
            }
        }

        public void Undo()
        {
            // Invalid children are undone before dirty ones; a child recorded in both lists is
            // undone twice.
            foreach (var invalid in new List<IPersistableSetupItem>(InvalidChildren))
            {
                invalid.Undo();
            }

            foreach (var dirty in new List<IPersistableSetupItem>(DirtyChildren))
            {
                dirty.Undo();
            }
        }


        public void AddDirtyChild(IPersistableSetupItem child)
        {
            // Throws for a child that does not belong here before anything is recorded.
            ValidateChild(child);

            if (!_dirtySettings.Contains(child))
            {
                _dirtySettings.Add(child);
                // Notifies only on the first dirty child, since adding a second leaves IsDirty
                // unchanged.
                if (IsDirty && _dirtySettings.Count == 1)
                {
                    NotifyDirtyChanged();
                }
            }

            // The parent is told on every call, including for a child that is already recorded
            // here.
            if (Parent != null)
                Parent.AddDirtyChild(_delegator);
        }

        public void AddInvalidChild(IPersistableSetupItem child)
        {
            ValidateChild(child);

            if (!_invalidSettings.Contains(child))
            {
                _invalidSettings.Add(child);
                if (IsInvalid && _invalidSettings.Count == 1)
                {
                    NotifyInvalidChanged();
                }
            }

            if (Parent != null)
                Parent.AddInvalidChild(_delegator);
        }

        public void RemoveDirtyChild(IPersistableSetupItem child)
        {
            // Only the removal that empties the list notifies and reaches the parent; removing an
            // unknown child does nothing.
            if (_dirtySettings.Remove(child) && !IsDirty)
            {
                NotifyDirtyChanged();

                if(Parent != null)
                    Parent.RemoveDirtyChild(_delegator);
            }
        }

        public void RemoveInvalidChild(IPersistableSetupItem child)
        {
            if (_invalidSettings.Remove(child) && !IsInvalid)
            {
                NotifyInvalidChanged();

                if (Parent != null)
                    Parent.RemoveInvalidChild(_delegator);
            }
        }

        private void ValidateChild(IPersistableSetupItem child)
        {
            // Rejects a child whose parent is neither this watcher nor the delegator. When
            // ValidChildren is set, a child whose parent is the delegator must also be in that
            // list. For example, a delegator child missing from ValidChildren throws, while a
            // child whose parent is this watcher passes.
            var isValidChild = !(child.Parent == this || child.Parent == _delegator);
            if (ValidChildren != null && !isValidChild && (child.Parent != this && !ValidChildren.Contains(child)))
            {
                isValidChild = true;
            }

            if (isValidChild)
            {
                throw new InvalidOperationException(string.Format("{0} is not a child of this persistable setup list (SettingWatcher)", child));
            }
        }

        protected void NotifyInvalidChanged()
        {
            // The callback runs before the event subscribers.
            _onInvalidAction?.Invoke(this);
            IsInvalidChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void NotifyDirtyChanged()
        {
            _onDirtyAction?.Invoke(this);
            IsDirtyChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Cleanup()
        {
            // Only the callbacks are dropped; event subscribers stay attached.
            _onDirtyAction = null;
            _onInvalidAction = null;
        }

        public void Dispose()
        {
            Cleanup();
        }
    }
}

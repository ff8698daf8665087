/*
 * Two abstract settings-tree nodes built from a settings builder. The leaf kind takes its view
 * factory and logger from the builder and has no children. The list kind tracks which of its own
 * children have reported themselves dirty or invalid. A child calls AddDirtyChild or
 * AddInvalidChild, the list records it once and forwards itself to its own parent, so every
 * ancestor becomes dirty or invalid too. Remove calls pass upward only once the last such child is
 * gone. Save saves the dirty children, and Undo undoes the union of dirty and invalid ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Setup;

namespace ELBELIA.Alta.ViewModels.Setup
{
    /// <summary>
    /// Settings tree node made by an <see cref="ISettingsBuilder"/>, sharing its view factory and logger.
    /// </summary>
    public abstract class PersistableSettingsProviderItem : PersistableSetupItem, IPersistableSettingsProviderItem
    {
        protected PersistableSettingsProviderItem(IPersistableSetupList parent, ISettingsBuilder builder)
            : base(parent, builder.ViewFactory, builder.Logger)
        {
            Builder = builder;
        }

        public ISettingsBuilder Builder { get; private set; }

        public override bool HasChildren
        {
            get { return false; }
        }

        protected override IList<ISettingPanelItem> GetChildren()
        {
            return null;
        }
    }

    /// <summary>
    /// Settings tree node with children: it is dirty or invalid while any child it was told of is,
    /// and passes that on to its own parent.
    /// </summary>
    public abstract class PersistableSettingsProviderList : PersistableSettingsProviderItem, IPersistableSetupList
    {
        /// <summary>
        /// Each child appears at most once in each list; whether a list is empty, not a count,
        /// decides IsDirty and IsInvalid.
        /// </summary>
        private readonly IList<IPersistableSetupItem> _dirtyChildren = new List<IPersistableSetupItem>();
        private readonly IList<IPersistableSetupItem> _invalidChildren = new List<IPersistableSetupItem>();

        protected PersistableSettingsProviderList(IPersistableSetupList parent, ISettingsBuilder builder)
            : base(parent, builder)
        {
        }

        public override bool HasChildren
        {
            get { return true; }
        }

        public override bool IsDirty
        {
            get { return _dirtyChildren.Count > 0; }
        }

        public override bool IsInvalid
        {
            get { return _invalidChildren.Count > 0; }
        }

        public override void Save()
        {
            OnSave();
        }

        public override void Undo()
        {
            OnUndo();
        }

        protected virtual void OnSave()
        {
            // Loops over a copy, so a child that removes itself from the list while saving does
            // not break the loop.
            foreach (var child in _dirtyChildren.ToList())
            {
                child.Save();
            }
        }

        protected virtual void OnUndo()
        {
            // Union drops a child that is both invalid and dirty, so each child is undone only
            // once; the loop runs over a copy for the same reason as in OnSave.
            foreach (var child in _invalidChildren.Union(_dirtyChildren).ToList())
            {
                child.Undo();
            }
        }

        public void AddDirtyChild(IPersistableSetupItem child)
        {
            ValidateChild(child);
            // The parent is told even when the child was already listed, so repeated calls still
            // reach every ancestor; a parent that already holds this list does not add it again.
            if (!_dirtyChildren.Contains(child))
            {
                _dirtyChildren.Add(child);
                RaisePropertyChanged(() => IsDirty);
            }

            if (Parent != null)
                Parent.AddDirtyChild(this);
        }

        public void AddInvalidChild(IPersistableSetupItem child)
        {
            ValidateChild(child);
            if (!_invalidChildren.Contains(child))
            {
                _invalidChildren.Add(child);
                RaisePropertyChanged(() => IsInvalid);
            }

            if (Parent != null)
                Parent.AddInvalidChild(this);
        }

        public void RemoveDirtyChild(IPersistableSetupItem child)
        {
            // Only removing the last dirty child raises the change and tells the parent. With two
            // dirty children, the first removal leaves IsDirty true and stops here.
            if (_dirtyChildren.Remove(child) && !IsDirty)
            {
                RaisePropertyChanged(() => IsDirty);
                if (Parent != null)
                    Parent.RemoveDirtyChild(this);
            }
        }

        public void RemoveInvalidChild(IPersistableSetupItem child)
        {
            if (_invalidChildren.Remove(child) && !IsInvalid)
            {
                RaisePropertyChanged(() => IsInvalid);
                if (Parent != null)
                    Parent.RemoveInvalidChild(this);
            }
        }

        protected virtual void ValidateChild(IPersistableSetupItem child)
        {
            // A child must name this list as its parent. A null child or one with any other parent
            // throws, which keeps both lists to direct children only.
            if (child == null || !Equals(child.Parent, this))
                throw new InvalidOperationException(string.Format(Resource.__0__is_not_a_child_of__1_, child, DisplayName));
        }
    }
}

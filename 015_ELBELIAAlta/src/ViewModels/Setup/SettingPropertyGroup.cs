/*
 * Represents one device property group as a node in the setup tree, shown in a
 * SettingPropertyGroupView. The group's SettingPropertyGroupViewModel is created through the
 * builder each time the view is built. IsDirty, IsInvalid, Save and Undo delegate to that view
 * model and act as clean and do nothing before it exists. The group view model reports changes
 * back here as its parent list, and this node raises the property and passes itself on to its own
 * parent.
 */
using System;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Setup;
using ELBELIA.Devices.DeviceProperties;
using GalaSoft.MvvmLight;
using System.Linq.Expressions;

namespace ELBELIA.Alta.ViewModels.Setup
{
    public class SettingPropertyGroup : PersistableSettingsProviderItem, IPersistableSetupList
    {
        private readonly DevicePropertyGroup<IDeviceSetting> _group;
        private IPersistableSetupItem _viewModel;

        public SettingPropertyGroup(DevicePropertyGroup<IDeviceSetting> propertyGroup, IPersistableSetupList parent, ISettingsBuilder builder)
            : base(parent, builder)
        {
            _group = propertyGroup;
        }

        public override int? Order
        {
            get
            {
                return _group.SortOrder;
            }
        }

        public override string DisplayName
        {
            get
            {
                return _group.GroupDisplayName ?? _group.GroupName;
            }
        }

        public override bool IsDirty
        {
            get
            {
                if (_viewModel == null)
                    return false;
                return _viewModel.IsDirty;
            }
        }

        public override bool IsInvalid
        {
            get
            {
                if (_viewModel == null)
                    return false;
                return _viewModel.IsInvalid;
            }
        }

        public override void Save()
        {
            if (_viewModel != null)
                _viewModel.Save();
        }

        public override void Undo()
        {
            if (_viewModel != null)
                _viewModel.Undo();
        }

        public void AddDirtyChild(IPersistableSetupItem child)
        {
            ValidateChild(child);
            RaisePropertyChanged(() => IsDirty);
            // The change is forwarded only when a parent exists and the view model now reports
            // dirty.
            if (IsDirty && Parent != null)
                Parent.AddDirtyChild(this);
        }

        private void ValidateChild(IPersistableSetupItem child)
        {
            // A child with a null Parent passes, while one parented elsewhere throws. Adding
            // before the view, and so the view model, exists also throws.
            if (child.Parent != null && !child.Parent.Equals(this)) throw new InvalidOperationException();
            if (_viewModel == null) throw new InvalidOperationException();
        }

        public void AddInvalidChild(IPersistableSetupItem child)
        {
            ValidateChild(child);
            RaisePropertyChanged(() => IsInvalid);
            if (Parent != null)
                if (IsInvalid)
                    Parent.AddInvalidChild(this);
        }

        public void RemoveDirtyChild(IPersistableSetupItem child)
        {
            RaisePropertyChanged(() => IsDirty);
            // Removals are forwarded whenever a parent exists, without checking the child or the
            // current state.
            if (Parent != null)
                Parent.RemoveDirtyChild(this);
        }

        public void RemoveInvalidChild(IPersistableSetupItem child)
        {
            RaisePropertyChanged(() => IsInvalid);
            if (Parent != null)
                Parent.RemoveInvalidChild(this);
        }

        protected override object OnCreateView()
        {
            var view = ViewFactory.GetView<SettingPropertyGroupView>();
            // A new view model is made for each view; since the base Cleanup drops the cached
            // view, the next View read creates a fresh view model too.
            _viewModel = Builder.CreateSettingPropertyGroupViewModel(_group, this);
            view.DataContext = _viewModel;
            return view;
        }

        public override void Cleanup()
        {
            // The view model is cleaned after the base cleanup, but the field keeps its reference
            // until the next view is built.
            base.Cleanup();
            (_viewModel as ICleanup)?.Cleanup();
        }
    }
}

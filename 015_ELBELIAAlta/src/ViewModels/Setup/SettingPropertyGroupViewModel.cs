/*
 * Holds the per-setting view models of one device property group and a SettingView for each, all
 * created on the first read of SettingViews. Each setting view model reports to this list, which
 * keeps distinct sets of dirty and invalid children and derives IsDirty and IsInvalid from their
 * counts. Only the first dirty or invalid child sends a notice to the parent, and emptying a set
 * tells the parent it is clean or valid again. Save and Undo walk the view models in creation
 * order, which requires SettingViews to have been read first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Setup;
using ELBELIA.Devices.DeviceProperties;
using GalaSoft.MvvmLight;
using System.Linq.Expressions;

namespace ELBELIA.Alta.ViewModels.Setup
{
    public class SettingPropertyGroupViewModel : ViewModelBase, IPersistableSetupList
    {
        /// <summary>
        /// Each list holds a child at most once; a count above zero means dirty or invalid.
        /// </summary>
        private readonly IList<IPersistableSetupItem> _dirtySettings = new List<IPersistableSetupItem>();
        private readonly IList<IPersistableSetupItem> _invalidSettings = new List<IPersistableSetupItem>();
        private readonly ISettingsBuilder _builder;
        private readonly IApplicationSettingsProvider _applicationSettings;
        private readonly DevicePropertyGroup<IDeviceSetting> _group;
        private readonly IPersistableSetupList _parent;

        private IList<IView> _settingViews;
        private IList<IPersistableSetupItem> _viewModels;

        public SettingPropertyGroupViewModel(DevicePropertyGroup<IDeviceSetting> propertyGroup, IPersistableSetupList listItem, ISettingsBuilder builder, IApplicationSettingsProvider applicationSettings)
        {
            _group = propertyGroup;
            _parent = listItem;
            _builder = builder;
            _applicationSettings = applicationSettings;
        }

        public bool IsDirty
        {
            get { return _dirtySettings.Count > 0; }
        }

        public bool IsInvalid
        {
            get { return _invalidSettings.Count > 0; }
        }

        public IPersistableSetupList Parent
        {
            get { return _parent; }
        }

        ISettingPanelItem IParentedSettingPanelItem.Parent
        {
            // Returns null when the parent is not an ISettingPanelItem.
            get { return _parent as ISettingPanelItem; }
        }

        public IList<IView> SettingViews
        {
            // Built once; later reads return the same list.
            get { return _settingViews ?? (_settingViews = CreateSubViews()); }
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // Only child view models that implement ICleanup are cleaned, and the list itself is
            // kept.
            if (_viewModels != null)
            {
                foreach (var vm in _viewModels)
                {
                    (vm as ICleanup)?.Cleanup();
                }
            }
        }

        public void AddDirtyChild(IPersistableSetupItem child)
        {
            ValidateChild(child);
            // A child already in the set is ignored, so repeated dirty reports do not notify the
            // parent again.
            if (!_dirtySettings.Contains(child))
            {
                _dirtySettings.Add(child);
                RaisePropertyChanged(() => IsDirty);
                // The parent hears only of the change from 0 to 1. Example: editing two settings
                // adds both, but the parent is notified once, when the first is added.
                if (IsDirty && _dirtySettings.Count == 1)
                    Parent.AddDirtyChild(this);
            }
        }

        public void AddInvalidChild(IPersistableSetupItem child)
        {
            ValidateChild(child);
            if (!_invalidSettings.Contains(child))
            {
                _invalidSettings.Add(child);
                RaisePropertyChanged(() => IsInvalid);
                if (IsInvalid && _invalidSettings.Count == 1)
                    Parent.AddInvalidChild(this);
            }
        }

        public void RemoveDirtyChild(IPersistableSetupItem child)
        {
            // Removing a child that is not in the set does nothing to the set, but the parent is
            // still told whenever the set is empty, so it may get repeated removals.
            _dirtySettings.Remove(child);
            RaisePropertyChanged(() => IsDirty);
            if (!IsDirty)
                Parent.RemoveDirtyChild(this);
        }

        public void RemoveInvalidChild(IPersistableSetupItem child)
        {
            _invalidSettings.Remove(child);
            RaisePropertyChanged(() => IsInvalid);
            if (!IsInvalid)
                Parent.RemoveInvalidChild(this);
        }

        public async Task Save()
        {
            // Saves are awaited one at a time, so each view model finishes before the next one
            // starts.
            foreach (var vm in _viewModels)
            {
                await vm.Save();
            }
        }

        public void Undo()
        {
            foreach (var vm in _viewModels)
            {
                vm.Undo();
            }
        }

        private IList<IView> CreateSubViews()
        {
            var views = new List<IView>();
            _viewModels = new List<IPersistableSetupItem>();
            foreach (var setting in _group.Properties)
            {
                // Advanced settings are skipped unless developer mode is on, the same filter
                // SettingCategory applies to groups. Each kept setting adds its view and its view
                // model at the same index.
                if (!setting.Advanced || (_applicationSettings != null && ReservedApplicationSettings.GetDeveloperModeEnabled(_applicationSettings)))
                {
                    var view = _builder.ViewFactory.GetView<SettingView>();
                    var viewModel = _builder.CreateSettingViewModel(setting, this);
                    view.DataContext = viewModel;
                    views.Add(view);
                    _viewModels.Add(viewModel);
                }
            }
            return views;
        }

        private void ValidateChild(IPersistableSetupItem child)
        {
            // Rejects any child before the sub-views exist and any child whose Parent is not this
            // instance; the message names the group.
            if (_viewModels == null || child.Parent == null || !this.Equals(child.Parent))
                throw new InvalidOperationException(string.Format("{0} is not a valid child of {1}", child, _group.GroupName));
        }
    }
}

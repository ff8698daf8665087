/*
 * Presents one side, left or right, of a double grain gage as an expandable setup item whose dirty
 * and invalid state comes from a private SettingWatcher. The constructor gives a new watcher to
 * the base class, reads it back through Parent and subscribes to its change events. Each change is
 * forwarded to the list set through SetParent and raised as a property change. Save and Undo go
 * straight to the watcher, and the children are built from the creator's objects for the chosen
 * side.
 */
using GalaSoft.MvvmLight;
using ELBELIA.Alta;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Setup;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Setting panel item that groups the settings of one side of a double grain gage.
    /// </summary>
    public class DoubleDeviceSetting : PersistableSetupItem, ICustomPersistableSetupItem
    {
        private readonly DoubleHM800Creator _creator;
        private readonly DoubleGrainGage _device;
        private readonly HM800Device _hm800;
        private readonly bool _isLeft;
        /// <summary>
        /// The same object the base class holds as Parent, kept typed so its events and Save/Undo
        /// can be reached without a cast.
        /// </summary>
        private readonly SettingWatcher _watcher;
        /// <summary>
        /// Null until SetParent is called; while null, dirty and invalid changes are only raised as
        /// property changes and no list is told.
        /// </summary>
        private IPersistableSetupList _realParent;

        public DoubleDeviceSetting(DoubleHM800Creator creator, bool isLeft)
            : base(new SettingWatcher(), creator.ServiceProvider.GetService<IViewFactory>(), creator.ServiceProvider.GetService<JS.Common.Logging.ILogger>())
        {
            _creator = creator;
            _device = _creator.Device;
            _hm800 = isLeft ? _device.LeftGrainGage : _device.RightGrainGage;
            _isLeft = isLeft;
            // The cast succeeds because the base constructor was given the SettingWatcher created
            // in the initializer above.
            _watcher = (SettingWatcher)Parent;
            _watcher.IsDirtyChanged += WhenIsDirtyChanges;
            _watcher.IsInvalidChanged += WhenIsInvalidChanges;
        }

        public override string DisplayName
        {
            get
            {
                // Falls back to the device Name when DisplayName is null, then wraps it in the
                // left or right prefix format resource.
                var name = _hm800.DisplayName ?? _hm800.Name;
                return _isLeft
                    ? string.Format(ELBELIA.Devices.Properties.Resource.LeftPrefixFormat, name)
                    : string.Format(ELBELIA.Devices.Properties.Resource.RightPrefixFormat, name);
            }
        }

        public override bool HasChildren => true;

        public override bool IsDirty => _watcher.IsDirty;

        public override bool IsInvalid => _watcher.IsInvalid;

        public override void Save()
        {
            _watcher.Save();
        }

        public void SetParent(IPersistableSetupList parent)
        {
            _realParent = parent;
        }

        public override void Undo()
        {
            _watcher.Undo();
        }

        protected override IList<ISettingPanelItem> GetChildren()
        {
            // These creator properties are filled by CreatePlugin, so they are null if children
            // are requested before the plugin was created.
            var moistureCurve = _isLeft ? _creator.LeftMoistureCurveConfigurable : _creator.RightMoistureCurveConfigurable;
            var calibrationProvider = _isLeft ? _creator.LeftCalibrationProvider : _creator.RightCalibrationProvider;
            var settingsManager = _isLeft ? _creator.LeftSettingsManager : _creator.RightSettingsManager;

            var panelProvider = new HM800SettingPanelProvider(_hm800, _hm800.ImagePath ?? _creator.ImagePath, settingsManager, moistureCurve, calibrationProvider, ViewFactory, Logger);
            // A new group is built on each call with the watcher as its parent, and only the
            // group's children are returned, so the group itself is not in the tree.
            var group = new SettingsServicesGroupListItem(panelProvider, Logger, ViewFactory, Parent, _creator.ServiceProvider.GetService<IApplicationSettingsProvider>());

            return group.Children.ToList();
        }

        protected override object OnCreateView()
        {
            var view = ViewFactory.GetView<SettingsProviderSetupView>();
            var viewModel = (SettingsProviderViewModel)view.DataContext;
            // A DataContext of another type makes the cast above throw; a null one ends here, and
            // the view is still returned after a warning.
            if (viewModel != null)
            {
                viewModel.OnCreateView(_hm800.DisplayName, _hm800.ImagePath);
                return view;
            }

            Logger.Warn("Failed to provide the settings provider to the viewmodel of the SettingsProviderView");
            return view;
        }

        /// <summary>
        /// Keeps the real parent's dirty children in step: this item is added while the watcher is
        /// dirty and removed once it is clean again.
        /// </summary>
        private void WhenIsDirtyChanges(object sender, EventArgs e)
        {
            if (_realParent != null)
            {
                if (_watcher.IsDirty)
                {
                    _realParent.AddDirtyChild(this);
                }
                else
                {
                    _realParent.RemoveDirtyChild(this);
                }
            }

            RaisePropertyChanged(() => IsDirty);
        }

        private void WhenIsInvalidChanges(object sender, EventArgs e)
        {
            if (_realParent != null)
            {
                if (_watcher.IsInvalid)
                {
                    _realParent.AddInvalidChild(this);
                }
                else
                {
                    _realParent.RemoveInvalidChild(this);
                }
            }

            RaisePropertyChanged(() => IsInvalid);
        }
    }
}

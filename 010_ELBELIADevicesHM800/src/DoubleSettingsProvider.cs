/*
 * Builds the setup panel for the double grain gage from one item per side plus a firmware item.
 * The items are created on the first read of PanelItems and cached until Cleanup. The name and
 * image come from the device and the creator, while the info provider, buttons and settings
 * provider are null.
 */
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Setup;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Firmware;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Setup;
using JS.Common.Extensions;
using JS.Common.Logging;
using System;
using System.Collections.Generic;
using ELBELIA.Plugins;

namespace ELBELIA.Devices.HM800
{
    public class DoubleSettingsProvider : ISettingPanelProvider
    {
        private readonly DoubleHM800Creator _creator;
        private readonly DoubleGrainGage _device;
        private readonly ILogger _logger;
        private readonly IViewFactory _viewFactory;
        private IList<ISettingPanelItem> _panelItems;

        public DoubleSettingsProvider(DoubleGrainGage device, DoubleHM800Creator creator, IViewFactory viewFactory, JS.Common.Logging.ILogger logger)
        {
            _device = device;
            _creator = creator;
            _viewFactory = viewFactory;
            _logger = logger;
        }

        public string DisplayName => _device.DisplayName;

        public string ImagePath => _creator.ImagePath;

        public IInfoProvider InfoProvider => null;

        /// <summary>
        /// The order is left, right, firmware; the device object fills both of the first two
        /// arguments of FirmwareListItem.
        /// </summary>
        public IList<ISettingPanelItem> PanelItems => _panelItems ?? (_panelItems = new List<ISettingPanelItem>
        {
            new DoubleDeviceSetting(_creator, true),
            new DoubleDeviceSetting(_creator, false),
            new FirmwareListItem(_device, _device, _viewFactory, _logger)
        });

        public IEnumerable<ELBELIA.Alta.Setup.IconButtonViewModel> Buttons => null;

        public event EventHandler SettingsChanged;

        protected virtual void RaiseSettingsChanged()
        {
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        public ISettingsProvider SettingsProvider => null;

        public void Cleanup()
        {
            if (_panelItems != null)
            {
                // The foreach casts each item to ICleanup, and clearing the cache afterwards makes
                // the next read build new items.
                foreach (ICleanup cleanup in _panelItems)
                {
                    cleanup?.Cleanup();
                }
                _panelItems = null;
            }
        }
    }
}

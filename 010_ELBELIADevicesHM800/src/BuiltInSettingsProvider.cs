/*
 * Supplies a device utilities settings section that is visible only while no plot collector
 * interface is active. Its single panel item is a node id panel obtained from the view model
 * locator. Panel items are built lazily on the first read of PanelItems, and building also
 * subscribes once to the device connection listener. That listener's enable and disable events
 * drop the cached list and raise SettingsChanged, so the next read rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using ELBELIA.Alta;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.Views;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Listeners;
using JS.Common.Logging;

namespace ELBELIA.Devices.HM800
{
    public class BuiltInSettingsProvider : IOrderedSettingPanelProvider
    {
        #region Fields

        private IDeviceConnectionListener _connectionListener;
        private IList<ISettingPanelItem> _panelItems;
        private readonly IApplicationServiceProvider _services;

        #endregion

        #region Constructors

        public BuiltInSettingsProvider(IApplicationServiceProvider services)
        {
            _services = services;
        }
        #endregion

        #region Implementation of ISettingPanelProvider

        public string DisplayName
        {
            get { return Devices.Properties.Resource.DeviceUtilities; }
        }

        public string ImagePath
        {
            get { return null; }
        }


        public ISettingsProvider SettingsProvider
        {
            get { return null; }
        }

        public IInfoProvider InfoProvider
        {
            get { return null; }
        }

        public IList<ISettingPanelItem> PanelItems
        {
            // Null means the list is not yet built or was invalidated by a device enable or
            // disable; the next read calls CreatePanelItems again.
            get { return _panelItems ?? (_panelItems = CreatePanelItems()); }
        }

        public IEnumerable<IconButtonViewModel> Buttons
        {
            get { return null; }
        }

        public event EventHandler SettingsChanged;

        /// <summary>
        /// A second call does nothing further, since both fields are set to null after they are
        /// released.
        /// </summary>
        public void Cleanup()
        {
            if (_panelItems != null)
            {
                foreach (var settingPanelItem in _panelItems) settingPanelItem.Cleanup();
                _panelItems = null;
            }

            if (_connectionListener != null)
            {
                _connectionListener.DeviceDisabled -= WhenDeviceDisables;
                _connectionListener.DeviceEnabled -= WhenDeviceEnables;
                _connectionListener = null;
            }
        }

        /// <summary>
        /// Returns -1 as this provider's sort key among ordered providers.
        /// </summary>
        public int Order { get { return -1; } }
        #endregion

        #region Private Methods

        public object Icon
        {
            get { return ButtonIcons.SetupApplication; }
        }

        public bool IsVisible
        {
            get { return _services.GetService<IPluginHost>().PlotCollectorPlugins.ActivePlotCollectorInterface == null; }
        }

        private IList<ISettingPanelItem> CreatePanelItems()
        {
            IViewModelLocator vmLocator = _services.GetService<IViewModelLocator>();

            // The listener is fetched and subscribed only the first time, so rebuilding the list
            // after a device change adds no duplicate handlers.
            if (_connectionListener == null)
            {
                _connectionListener = _services.GetService<IDeviceConnectionListener>();
                _connectionListener.DeviceDisabled += WhenDeviceDisables;
                _connectionListener.DeviceEnabled += WhenDeviceEnables;
            }

            return new List<ISettingPanelItem>
            {
                vmLocator.GetFromKernel<NodeIdPanelItem>(MelbevoViewContext.Setup),
            };
        }

        /// <summary>
        /// Enable and disable are handled alike: the cache is dropped so the panel list is rebuilt
        /// on demand, then listeners are told the settings changed.
        /// </summary>
        private void WhenDeviceEnables(object sender, EnabledEventArgs e)
        {
            _panelItems = null;
            RaiseSettingsChanged();
        }

        private void WhenDeviceDisables(object sender, DisabledEventArgs e)
        {
            _panelItems = null;
            RaiseSettingsChanged();
        }

        protected virtual void RaiseSettingsChanged()
        {
            var handler = SettingsChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
        #endregion
    }
}

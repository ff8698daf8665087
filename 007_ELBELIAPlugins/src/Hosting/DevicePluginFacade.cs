using System;
using System.Collections.Generic;
using System.Linq;

using ELBELIA.Devices;

using JS.Common.Logging;

namespace ELBELIA.Plugins.Hosting
{
  /// <summary>
  /// A generic plugin registry provider for devices.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class DevicePluginFacade<T> : PluginRegistryPluginFacade<T>,
                                       IDevicePluginProviderFacade<T>
                                       where T : class, IDevice
  {
    /// <summary>
    /// Plugins whose device events are hooked; the Contains check on load uses it to avoid
    /// subscribing twice, and Dispose uses it to unsubscribe.
    /// </summary>
    private IList<IPlugin<T>> _attachedPlugins;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="pluginRegistry"></param>
    /// <param name="logger"></param>
    public DevicePluginFacade(IPluginRegistry pluginRegistry, ILogger logger)
      : base(pluginRegistry, logger)
    {
    }

    /// <summary>
    /// Process a new plugin whenever one is added to the registry.
    /// </summary>
    /// <param name="plugin"></param>
    protected override void ProcessNewPlugin(IPlugin<T> plugin)
    {
      base.ProcessNewPlugin(plugin);
    }

    /// <summary>
    /// Implementation of IDevicePluginProviderFacade interface.
    /// </summary>
    public event EventHandler<DisabledEventArgs> DeviceDisabled;
    /// <summary>
    /// Implementation of IDevicePluginProviderFacade interface.
    /// </summary>
    public event EventHandler<EnabledEventArgs> DeviceEnabled;
    /// <summary>
    /// Implementation of IDevicePluginProviderFacade interface.
    /// </summary>
    public event EventHandler<HaltedEventArgs> DeviceHalted;
    /// <summary>
    /// Implementation of IDevicePluginProviderFacade interface.
    /// </summary>
    public event EventHandler DeviceResumed;
    /// <summary>
    /// Implementation of IDevicePluginProviderFacade interface.
    /// </summary>
    public event EventHandler<ErrorEventArgs> ErrorOccured;
    /// <summary>
    /// Implementation of IDevicePluginProviderFacade interface.
    /// </summary>
    public event EventHandler<WarningEventArgs> WarningOccurred;

    /// <summary>
    /// Gets all the currently enabled interfaces.
    /// </summary>
    public IList<T> EnabledInterfaces
    {
      get
      {
        // Builds a new list on each read, so callers get a snapshot that later enable or disable
        // changes do not alter.
        return Interfaces.Where(pi => pi.IsEnabled).ToList();
      }
    }

    /// <summary>
    /// Gets all the loaded plugins whose interface is currently enabled.
    /// </summary>
    public IList<IPlugin<T>> EnabledPlugins
    {
      get
      {
        // Assumes every loaded plugin has a PluginInterface; a null one throws here.
        return LoadedPlugins.Where(pi => pi.PluginInterface.IsEnabled).ToList();
      }
    }

    /// <summary>
    /// Called when a device's <see cref="IDevice.ErrorOccurred"/> event is raised. The <see cref="ErrorOccured"/> event be raised back to the device manager.
    /// </summary>
    protected virtual void WhenDeviceErrorOccurs(object sender,
                                                 ErrorEventArgs e)
    {
      // These handlers are virtual so subclasses can act on device state, but overrides must call
      // the base method or the manager stops receiving the event.
      if (null != ErrorOccured)
        ErrorOccured(sender, e);
    }

    /// <summary>
    /// Called when a device's <see cref="IEnableable.Disabled"/> event is raised. The <see cref="DeviceDisabled"/> event be raised back to the device manager.
    /// </summary>
    protected virtual void WhenDeviceIsDisabled(object sender,
                                                DisabledEventArgs e)
    {
      if (null != DeviceDisabled)
        DeviceDisabled(sender, e);
    }

    /// <summary>
    /// Called when a device's <see cref="IEnableable.Enabled"/> event is raised. The <see cref="DeviceEnabled"/> event be raised back to the device manager.
    /// </summary>
    protected virtual void WhenDeviceIsEnabled(object sender,
                                               EnabledEventArgs e)
    {
      if (null != DeviceEnabled)
        DeviceEnabled(sender, e);
    }

    /// <summary>
    /// Called when a device's <see cref="IDevice.WarningOccurred"/> event is raised. The <see cref="WarningOccurred"/> event be raised back to the device manager.
    /// </summary>
    protected virtual void WhenDeviceWarningOccurs(object sender,
                                                   WarningEventArgs e)
    {
      if (null != WarningOccurred)
        WarningOccurred(sender, e);
    }

    /// <summary>
    /// Dispose of unmanaged resources.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      // Unsubscribing is required so devices do not keep this facade alive through their event
      // handlers after disposal.
      if (disposing && (_attachedPlugins != null))
      {

        foreach (var plugin in _attachedPlugins)
        {
          // A plugin whose interface is already gone is skipped but still cleared from the list
          // below.
          if (plugin.PluginInterface != null)
          {
            plugin.PluginInterface.Enabled -= WhenDeviceIsEnabled;
            plugin.PluginInterface.Disabled -= WhenDeviceIsDisabled;
            plugin.PluginInterface.ErrorOccurred -= WhenDeviceErrorOccurs;
            plugin.PluginInterface.WarningOccurred -= WhenDeviceWarningOccurs;
            if (plugin.PluginInterface is IPlotCollector collector)
            {
              collector.Halted -= WhenDeviceHalts;
              collector.Resumed -= WhenDeviceResumes;
            }
          }
        }
        _attachedPlugins.Clear();
      }
      // The base is disposed last, after every device handler is removed.
      base.Dispose(disposing);
    }

    /// <summary>
    /// Attach to the plugin's events when it's loaded.
    /// </summary>
    /// <param name="plugin"></param>
    protected override void ProcessPluginLoad(IPlugin<T> plugin)
    {
      base.ProcessPluginLoad(plugin);

      if (_attachedPlugins == null)
        _attachedPlugins = new List<IPlugin<T>>();

      // Loading the same plugin again must not add a second set of handlers, which would raise
      // each event twice.
      if (!_attachedPlugins.Contains(plugin))
      {
        plugin.PluginInterface.Enabled += WhenDeviceIsEnabled;
        plugin.PluginInterface.Disabled += WhenDeviceIsDisabled;
        plugin.PluginInterface.ErrorOccurred += WhenDeviceErrorOccurs;
        plugin.PluginInterface.WarningOccurred += WhenDeviceWarningOccurs;
        if (plugin.PluginInterface is IPlotCollector collector)
        {
          collector.Halted += WhenDeviceHalts;
          collector.Resumed += WhenDeviceResumes;
        }
        _attachedPlugins.Add(plugin);
      }
    }

    /// <summary>
    /// When the attached device hits a halt condition listen for it and basicaly act as a go between.
    /// </summary>
    private void WhenDeviceHalts(object sender,
                                 HaltedEventArgs e)
    {
      if (DeviceHalted != null)
        DeviceHalted(sender, e);
    }

    /// <summary>
    /// When the device resumes after a halt, pass the event on.
    /// </summary>
    private void WhenDeviceResumes(object sender,
                                   EventArgs e)
    {
      if (DeviceResumed != null)
        DeviceResumed(sender, e);
    }
  }
}

using System;
using System.Linq;

using ELBELIA.Devices;

using JS.Common.Logging;

namespace ELBELIA.Plugins.Hosting
{
  /// <summary>
  /// Responsible for managing the <see cref="DevicePluginFacade{T}"/> of <see cref="IPlotCollector"/>. As a device implimentation the Enabled and Disabled states are handled gracefully with respect to the <see cref="IPlotCollector"/> describing the application body and the compatible <see cref="IPlotCollectorAttachment"/> used to provide measurements derived from that body - typically grain gages.
  /// </summary>
  public class PlotCollectorPluginFacade : DevicePluginFacade<IPlotCollector>, IPlotCollectorPluginFacade
  {
    /// <summary>
    /// The attachment facade's enable and disable events drive attach and detach against the active
    /// collector.
    /// </summary>
    private readonly IDevicePluginProviderFacade<IPlotCollectorAttachment> _attachmentFacade;
    private IPlotCollector _activePlotCollectorInterface;

    /// <summary>
    /// Construtor
    /// </summary>
    public PlotCollectorPluginFacade(IDevicePluginProviderFacade<IPlotCollectorAttachment> attachmentFacade,
                                     IPluginRegistry pluginRegistry,
                                     ILogger logger)
      : base(pluginRegistry, logger)
    {
      if (null == attachmentFacade)
        throw new ArgumentNullException("attachmentFacade");

      _attachmentFacade = attachmentFacade;
      _attachmentFacade.DeviceEnabled += WhenAttachmentIsEnabled;
      _attachmentFacade.DeviceDisabled += WhenAttachmentIsDisabled;
    }

    /// <summary>
    /// Implementation of <see cref="IPlotCollectorPluginFacade.ActiveCollectorChanged"/>.
    /// </summary>
    public event EventHandler<AsyncEventArgs> ActiveCollectorChanged;
    /// <summary>
    /// Implementation of <see cref="IPlotCollectorPluginFacade.AttachmentFailed"/>
    /// </summary>
    public event EventHandler<ErrorEventArgs> AttachmentFailed;

    /// <summary>
    /// Implementation of <see cref="IPlotCollectorPluginFacade.ActivePlotCollectorInterface"/>
    /// </summary>
    public IPlotCollector ActivePlotCollectorInterface
    {
      get { return _activePlotCollectorInterface; }
      private set
      {
        // ActiveCollectorChanged fires only on an actual change, including the change to null.
        if (_activePlotCollectorInterface == value)
          return;

        _activePlotCollectorInterface = value;
        if (ActiveCollectorChanged != null)
          ActiveCollectorChanged(this, new AsyncEventArgs());
      }
    }

    /// <summary>
    /// Implementation of <see cref="IPlotCollectorPluginFacade.ActivePlotCollectorPlugin"/>
    /// </summary>
    public IPlugin<IPlotCollector> ActivePlotCollectorPlugin
    {
      get
      {
        // Returns null when the active interface is no longer among the enabled plugins.
        return ActivePlotCollectorInterface == null ? null : EnabledPlugins.FirstOrDefault(p => p.PluginInterface == ActivePlotCollectorInterface);
      }
    }

    /// <summary>
    /// Disables all enabled interfaces and removes the current active plot collector if required.
    /// </summary>
    protected override void WhenDeviceIsDisabled(object sender, DisabledEventArgs e)
    {
      // The base raises DeviceDisabled first, so listeners hear about the disable before
      // attachments are torn down.
      base.WhenDeviceIsDisabled(sender, e);

      // A disable that is both unexpected and recoverable keeps the collector active with its
      // attachments, expecting it to come back.
      if (e.Unexpected && e.Recoverable)
        return;

      if (ActivePlotCollectorInterface == sender)
      {
        // Attachments cannot stay enabled without a collector; disabling each one triggers
        // WhenAttachmentIsDisabled, which detaches it while the collector is still active.
        foreach (var attachment in _attachmentFacade.EnabledInterfaces)
          attachment.Disable();
        // Cleared only after the attachments are disabled, so their detach still finds the
        // collector.
        ActivePlotCollectorInterface = null;
      }
    }

    /// <summary>
    /// When the plot collector becomes enabled set it as the ActivePlotCollectorInterface so attachments know how to talk.
    /// </summary>
    protected override void WhenDeviceIsEnabled(object sender, EnabledEventArgs e)
    {
      base.WhenDeviceIsEnabled(sender, e);

      var newActivePlotCollectorInterface = sender as IPlotCollector;
      // Events from senders that are not plot collectors are ignored for the active-collector
      // rule.
      if (newActivePlotCollectorInterface == null)
        return;

      // Here's the gotcha. We can't have two. There can be zero or one.
      if ((ActivePlotCollectorInterface != null) && (ActivePlotCollectorInterface != sender))
      {
        // The second collector is disabled before the throw, so at most one stays enabled even
        // though the caller sees an exception.
        newActivePlotCollectorInterface.Disable();
        throw new InvalidOperationException(Properties.Resources.OnlyOneGrainGageCanBeEnabled);
      }

      // Re-enabling the active collector itself falls through here and changes nothing.
      ActivePlotCollectorInterface = newActivePlotCollectorInterface;
    }

    /// <summary>
    /// Detach the attachment from the active plot collector.
    /// </summary>
    private void WhenAttachmentIsDisabled(object sender, DisabledEventArgs e)
    {
      var attachment = sender as IPlotCollectorAttachment;
      if (null == attachment)
        return;

      if (null == ActivePlotCollectorInterface)
        return;

      try
      {
        // Detach failures are only logged; the attachment stays disabled either way.
        ActivePlotCollectorInterface.DetachAttachment(attachment);
      }
      catch (Exception exc)
      {
        Logger.Error(exc.Message, exc);
      }
    }

    /// <summary>
    /// When the grain gage becomes enable try and attach it to the current active plot collector. If it fails then disable the device and raise that exception for the user via the AttachmentFailed event.
    /// </summary>
    private void WhenAttachmentIsEnabled(object sender, EnabledEventArgs e)
    {
      var attachment = sender as IPlotCollectorAttachment;
      if (null == attachment)
        return;

      if (null == ActivePlotCollectorInterface)
      {
        // An attachment is never left enabled without a collector to attach to.
        attachment.Disable();
        throw new InvalidOperationException(Properties.Resources.AGrainGageIsNotCurrentlyEnabled);
      }

      try
      {
        ActivePlotCollectorInterface.AttachAttachment(attachment);
      }
      catch (Exception exc)
      {
        Logger.Error(exc.Message, exc);
        // The attachment is disabled before listeners are told and the exception is rethrown, so
        // on failure it is never left enabled.
        attachment.Disable();

        AttachmentFailed?.Invoke(
          this,
          new ErrorEventArgs(ELBELIA.Alta.Properties.Resource.PlotCollectorPluginFacade_WhenAttachmentIsEnabled_Attachment_failed_, exc));

        throw;
      }
    }
  }
}

/*
 * Shows device warnings from the plugin host's device facades as toast notifications, and nothing
 * waits for a reply. Warnings are taken from the same four facade collections used for errors,
 * plus any facades attached later, and Dispose removes each subscription. The caption defaults to
 * a message naming the sending device, and the device severity is mapped to a notification
 * severity.
 */
using ELBELIA.Devices;
using ELBELIA.Plugins.Hosting;
using Mvvm.Overlay.Notification;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ELBELIA.Plugins.Listeners
{
    public class DeviceWarningListener : IDisposable
    {
        private readonly List<IDevicePluginProviderFacade> _proxies = new List<IDevicePluginProviderFacade>();

        public DeviceWarningListener(IPluginHost pluginHost)
        {
            if (pluginHost is null)
            {
                throw new ArgumentNullException(nameof(pluginHost));
            }

            this.AttachFacade(pluginHost.PlotCollectorPlugins);
            this.AttachFacade(pluginHost.PlotCollectorAttachmentPlugins);
            this.AttachFacade(pluginHost.StandaloneDevicePlugins);
            this.AttachFacade(pluginHost.ObservationWedgePlugins);
        }


        public void AttachFacade(IDevicePluginProviderFacade facade)
        {
            if (facade is null)
            {
                throw new ArgumentNullException(nameof(facade));
            }

            // The handler is static, so the same method group removes the subscription in Dispose.
            facade.WarningOccurred += OnDeviceWarningOccurred;
            this._proxies.Add(facade);
        }


        public void Dispose()
        {
            foreach (IDevicePluginProviderFacade proxy in this._proxies)
            {
                proxy.WarningOccurred -= OnDeviceWarningOccurred;
            }
        }


        private static void OnDeviceWarningOccurred(object sender, WarningEventArgs e)
        {
            IDevice device = sender as IDevice;
            // A sender that is not an IDevice leaves the device name empty in the fallback
            // caption.
            string arg = (device is null) ? string.Empty : device.Name;

            ToastNotification.Send(e.Message, e.Caption ?? string.Format(CultureInfo.CurrentCulture, ELBELIA.Alta.Properties.Resource.WarningPanelViewModel_DeviceWarningOccurred_Warning_received_from___0_, arg), DeviceWarningListener.GetNotificationSeverity(e.Severity));
        }

        private static NotificationSeverity GetNotificationSeverity(Severity severity)
        {
            // Critical stays Critical and Serious becomes Error; every other severity is shown as
            // a Warning.
            switch (severity)
            {
                case Severity.Critical:
                    return NotificationSeverity.Critical;
                case Severity.Serious:
                    return NotificationSeverity.Error;
                default:
                    return NotificationSeverity.Warning;
            }
        }
    }
}

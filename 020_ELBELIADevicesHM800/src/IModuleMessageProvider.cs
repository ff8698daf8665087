/*
 * Declares the channel to the HM800 modules. Enable takes the module addresses to connect and
 * Disable shuts the channel down, while IsEnabled and ConnectedModules report its state. The port
 * name and the emulator settings are exposed as properties. Events report connection changes,
 * command replies, command errors and other exceptions.
 */
using System;

namespace ELBELIA.Devices.HM800
{
    public interface IModuleMessageProvider
    {
        #region Properties

        byte[] ConnectedModules { get; }
        string EmulatorDirectory { get; set; }

        [Obsolete]
        string EmulatorFilePath { get; set; }

        bool EnableEmulator { get; set; }
        bool IsEnabled { get; }
        string PortName { get; set; }

        #endregion

        #region Public Methods

        void Disable();
        void Enable(byte[] moduleAddresses);

        #endregion
        event EventHandler<HM800CommandErrorEventArgs> CommandErrorReceived;

        event EventHandler<HM800CommandReplyEventArgs> CommandReplyReceived;

        event EventHandler<EnabledEventArgs> Connected;

        event EventHandler<DisabledEventArgs> Disconnected;

        event EventHandler<ExceptionEventArgs> ErrorOccurred;
    }
}

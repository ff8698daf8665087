/*
 * Shows a module's debug data buffer as ASCII text for a view. The constructor subscribes to the
 * module's debug-stream event and fills the text once, each event re-reads the buffer, and Cleanup
 * detaches the handler so the module stops calling this view model.
 */
using GalaSoft.MvvmLight;
using ELBELIA.Devices.VCG.Commands;

namespace ELBELIA.Devices.Plugin.H2.ViewModels
{
    public class DebugStreamingDiagnosticViewModel : ViewModelBase
    {
        private const int MaxBufferSize = 10000;
        private readonly Tpdo4KernelCommand _module;
        private string _consoleText;

        public DebugStreamingDiagnosticViewModel(Tpdo4KernelCommand module)
        {
            _module = module;
            _module.DebugStreamDataReceived += ModuleOnDebugStreamDataReceived;
            UpdateBuffer();
        }

        private void ModuleOnDebugStreamDataReceived(object sender, byte[] bytes)
        {
            UpdateBuffer();
        }

        private void UpdateBuffer()
        {
            // Decodes the buffer's whole current Count of bytes and ignores the bytes passed with
            // the event, so the text is rebuilt from the buffer each time.
            ConsoleText = System.Text.Encoding.ASCII.GetString(_module.DebugDataBuffer.Peek(_module.DebugDataBuffer.Count));
        }

        public string ConsoleText
        {
            get
            {
                return _consoleText;
            }
            private set
            {
                _consoleText = value;
                RaisePropertyChanged(() => ConsoleText);
            }
        }

        public override void Cleanup()
        {
            _module.DebugStreamDataReceived -= ModuleOnDebugStreamDataReceived;
            base.Cleanup();
        }
    }
}

/*
 * Base for commands bound to a typed VCG device: it keeps the device as H2 and exposes the integer
 * command key as H2VCGCommandKeys.
 */
using ELBELIA.Devices.Commands;

namespace ELBELIA.Devices.VCG.Commands
{
    public abstract class H2VCGCommand<T> : VCGCommand where T: IVCGDevice
    {
        protected H2VCGCommand(H2VCGCommandKeys commandKey, T h2) : base((int)commandKey, h2)
        {
            H2 = h2;
        }

        public T H2 { get; }

        public new H2VCGCommandKeys CommandKey => (H2VCGCommandKeys)base.CommandKey;
    }
}

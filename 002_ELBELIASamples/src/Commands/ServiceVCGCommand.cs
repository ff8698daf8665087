/*
 * Base class for service commands that holds the module and moves a nonzero ReceiverNodeId by the
 * same amount as the module's address. For example, 0x12 becomes 0x22 when the address goes from
 * 0x10 to 0x20. A zero ID stays zero.
 */
namespace ELBELIA.Samples.Commands
{
	using ELBELIA.Devices.VCG.Commands;
	using JS.Common;

	public abstract class ServiceVCGCommand : VCGCommand
	{
		protected ServiceVCGCommand(int commandKey, ModuleInterface module) : base(commandKey, module)
		{
			this.Module = module;
			module.AddressChanged += this.HandleAddressChange;
		}

		public ModuleInterface Module { get; }

		private void HandleAddressChange(object sender, ValueChangedEventArgs<byte> args)
		{
			if (this.ReceiverNodeId != 0)
			{
				this.ReceiverNodeId = (byte)(this.ReceiverNodeId + args.NewValue - args.OldValue);
			}
		}
	}
}

/*
 * Mirrors twelve DSP chassis-tilt coefficients (A through D on each of the X, Y and Z axes) as
 * device properties of one module, and writes them back to the device. The constructor registers
 * each coefficient under its SDO sub-index. ProcessSdoReply decodes each reply as a four-byte
 * float and stores it in the property for that sub-index. SaveAll sends the current property
 * values one at a time on a background task, awaiting each write before the next, and then writes
 * the commit sub-index. A reply on the commit sub-index completes the command.
 */
using System;
using System.Threading.Tasks;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.Properties;
using static ELBELIA.Devices.VCG.VCG.Sdo;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class DspModuleTiltCommands : SDOCommand<IVCGDevice, ModuleCoefficients>
    {
        public DspModuleTiltCommands(IComponentContainer module, IVCGDevice gg) : base(0x5139, 13, gg)
        {
            PropertyContainer = module;
            // One validator is shared by all twelve coefficients and bounds them to the float
            // range, matching the four-byte single values that ProcessSdoReply decodes.
            var dsToleranceValidator = new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 4);
            var dsValueFormatter = new DecimalValueFormatter(4, 4);
            // The A, B and C coefficients use dsValueFormatter, while Dx, Dy and Dz use this
            // second formatter, which differs only in its second argument.
            var dsValueFormatterDelta4 = new DecimalValueFormatter(4, 2);

            // Each coefficient is keyed by its ModuleCoefficients sub-index, the same value that
            // ProcessSdoReply switches on and SaveAll writes to, and is grouped as gateway info.
            ModuleAx = RegisterProperty<double>(ModuleCoefficients.Ax, nameof(ModuleAx), "AX",
                valueFormatter: dsValueFormatter, propertyValueValidator: dsToleranceValidator).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);
            
            ModuleAy = RegisterProperty<double>(ModuleCoefficients.Ay, nameof(ModuleAy), "AY", 
                valueFormatter: dsValueFormatter, propertyValueValidator: dsToleranceValidator).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);

            ModuleAz = RegisterProperty<double>(ModuleCoefficients.Az, nameof(ModuleAz), "AZ", 
                valueFormatter: dsValueFormatter, propertyValueValidator: dsToleranceValidator).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);

            ModuleBx = RegisterProperty<double>(ModuleCoefficients.Bx, nameof(ModuleBx), "BX", 
                valueFormatter: dsValueFormatter, propertyValueValidator: dsToleranceValidator).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);

            ModuleBy = RegisterProperty<double>(ModuleCoefficients.By, nameof(ModuleBy), "BY", 
                valueFormatter: dsValueFormatter, propertyValueValidator: dsToleranceValidator).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);

            ModuleBz = RegisterProperty<double>(ModuleCoefficients.Bz, nameof(ModuleBz), "BZ", 
                valueFormatter: dsValueFormatter, propertyValueValidator: dsToleranceValidator).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);

            ModuleCx = RegisterProperty<double>(ModuleCoefficients.Cx, nameof(ModuleCx), "CX", 
                valueFormatter : dsValueFormatter, propertyValueValidator: dsToleranceValidator).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);

            ModuleCy = RegisterProperty<double>(ModuleCoefficients.Cy, nameof(ModuleCy), "CY", 
                valueFormatter : dsValueFormatter, propertyValueValidator: dsToleranceValidator).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);

            ModuleCz = RegisterProperty<double>(ModuleCoefficients.Cz, nameof(ModuleCz), "CZ", 
                valueFormatter : dsValueFormatter, propertyValueValidator: dsToleranceValidator).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);

            ModuleDx = RegisterProperty<double>(ModuleCoefficients.Dx, nameof(ModuleDx), "DX", 
                valueFormatter : dsValueFormatterDelta4, propertyValueValidator: dsToleranceValidator).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);

            ModuleDy = RegisterProperty<double>(ModuleCoefficients.Dy, nameof(ModuleDy), "DY", 
                valueFormatter : dsValueFormatterDelta4, propertyValueValidator: dsToleranceValidator).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);

            ModuleDz = RegisterProperty<double>(ModuleCoefficients.Dz, nameof(ModuleDz), "DZ", 
                valueFormatter : dsValueFormatterDelta4, propertyValueValidator: dsToleranceValidator).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);
        }

        public DeviceProperty<double> ModuleAx { get; }
        public DeviceProperty<double> ModuleAy { get; }
        public DeviceProperty<double> ModuleAz { get; }
        public DeviceProperty<double> ModuleBx { get; }
        public DeviceProperty<double> ModuleBy { get; }
        public DeviceProperty<double> ModuleBz { get; }
        public DeviceProperty<double> ModuleCx { get; }
        public DeviceProperty<double> ModuleCy { get; }
        public DeviceProperty<double> ModuleCz { get; }
        public DeviceProperty<double> ModuleDx { get; }
        public DeviceProperty<double> ModuleDy { get; }
        public DeviceProperty<double> ModuleDz { get; }
        /// <summary>
        /// Returns the module passed to the constructor.
        /// </summary>
        protected override IComponentContainer PropertyContainer { get; }

        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            var frame = args.Data;
            // The whole payload is read as one single-precision value before the switch, whatever
            // the sub-index, so even the commit reply is decoded here.
            var receivedVal = EndianAwareBitConverter.ToSingle(frame.Data);

            // Coefficient replies only update their property and leave args.Handled unset; any
            // sub-index other than the twelve coefficients and CommitIndex throws.
            switch ((ModuleCoefficients)frame.SubIndex)
            {
                case ModuleCoefficients.Ax:
                    ModuleAx.TrySetValue(receivedVal);
                    break;
                case ModuleCoefficients.Bx:
                    ModuleBx.TrySetValue(receivedVal);
                    break;
                case ModuleCoefficients.Cx:
                    ModuleCx.TrySetValue(receivedVal);
                    break;
                case ModuleCoefficients.Dx:
                    ModuleDx.TrySetValue(receivedVal);
                    break;
                case ModuleCoefficients.Ay:
                    ModuleAy.TrySetValue(receivedVal);
                    break;
                case ModuleCoefficients.By:
                    ModuleBy.TrySetValue(receivedVal);
                    break;
                case ModuleCoefficients.Cy:
                    ModuleCy.TrySetValue(receivedVal);
                    break;
                case ModuleCoefficients.Dy:
                    ModuleDy.TrySetValue(receivedVal);
                    break;
                case ModuleCoefficients.Az:
                    ModuleAz.TrySetValue(receivedVal);
                    break;
                case ModuleCoefficients.Bz:
                    ModuleBz.TrySetValue(receivedVal);
                    break;
                case ModuleCoefficients.Cz:
                    ModuleCz.TrySetValue(receivedVal);
                    break;
                case ModuleCoefficients.Dz:
                    ModuleDz.TrySetValue(receivedVal);
                    break;
                // The commit reply is the one that ends the command: it is marked handled and
                // CompleteCommand is called.
                case ModuleCoefficients.CommitIndex:
                    args.Handled = true;
                    CompleteCommand();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Sends all of the coefficients to the DSP on a background task and has them saved to flash
        /// </summary>
        /// <returns>The result that completes once the coefficients have been saved</returns>
        public IDeviceCommandResult SaveAll()
        {
            // Created with this command's key and returned at once, before any write runs; the
            // background task completes it later, with an exception on the first failed write.
            var result = new DeviceCommandResult(CommandKey);

            Task.Run(() =>
            {
                // Coefficients go out axis by axis, A to D within each axis, and each reads the
                // property's current Value only when its turn comes, so an edit made while earlier
                // writes are pending is picked up.
                Logger.Info("Saving all DSP chassis tilt coefficients");

                // A failed or timed-out write stops the sequence here, with the result already
                // completed by SendAndAwait; later coefficients and the commit are not sent. With
                // twelve writes plus the commit each waiting up to 5000 ms, one save can block
                // this task for up to 65 s.
                if (!SendAndAwait(result, ModuleAx.Value, ModuleCoefficients.Ax)) return;
                if (!SendAndAwait(result, ModuleBx.Value, ModuleCoefficients.Bx)) return;
                if (!SendAndAwait(result, ModuleCx.Value, ModuleCoefficients.Cx)) return;
                if (!SendAndAwait(result, ModuleDx.Value, ModuleCoefficients.Dx)) return;

                if (!SendAndAwait(result, ModuleAy.Value, ModuleCoefficients.Ay)) return;
                if (!SendAndAwait(result, ModuleBy.Value, ModuleCoefficients.By)) return;
                if (!SendAndAwait(result, ModuleCy.Value, ModuleCoefficients.Cy)) return;
                if (!SendAndAwait(result, ModuleDy.Value, ModuleCoefficients.Dy)) return;

                if (!SendAndAwait(result, ModuleAz.Value, ModuleCoefficients.Az)) return;
                if (!SendAndAwait(result, ModuleBz.Value, ModuleCoefficients.Bz)) return;
                if (!SendAndAwait(result, ModuleCz.Value, ModuleCoefficients.Cz)) return;
                if (!SendAndAwait(result, ModuleDz.Value, ModuleCoefficients.Dz)) return;


                // Only after all twelve writes succeed is the fixed value 0x1234 written to
                // CommitIndex so the device saves the coefficients; the wait blocks for up to 5000
                // ms.
                var commitRes = Write(0x1234, ModuleCoefficients.CommitIndex);
                CommandHandler.Wait(commitRes, true, 5000);

                // Reached only when every coefficient write succeeded, and only after the commit
                // wait returns.
                result.Complete();
                Logger.Info("Save chassis tilt complete");
            });

            return result;
        }

        /// <summary>
        /// Write a value and lock the thread waiting for the response to the command
        /// </summary>
        /// <param name="finalResult">The overall result (aggregating several writes in the case)</param>
        /// <param name="value">The value to write</param>
        /// <param name="sdoSubIndex">The index to write to</param>
        /// <returns>Whether the command succeeded or not</returns>
        private bool SendAndAwait(DeviceCommandResult finalResult, double value, ModuleCoefficients sdoSubIndex)
        {
            // The value is handed to Write with the coefficient's sub-index; Wait then blocks this
            // thread until the write reports back or 5000 ms pass.
            var writeResult = Write(value, sdoSubIndex);

            const int defsaveTimeout = 5000;

            if (CommandHandler.Wait(writeResult, true, defsaveTimeout) != CommandHandlerWaitResult.Success)
            {
                // Any outcome other than Success fails the overall result; when the write carries
                // no exception, a new DeviceCommandException is used, so the caller always
                // receives an error.
                finalResult.Complete(writeResult.Exception ?? new DeviceCommandException());
                return false;
            }

            return true;
        }
    }
}

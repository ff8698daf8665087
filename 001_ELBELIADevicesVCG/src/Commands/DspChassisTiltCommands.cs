/*
 * Reads and writes eight chassis-tilt coefficients through SDO object 0x5138: four for plot weight
 * and four for test weight. The constructor registers each coefficient as a double device property
 * in the given module. Incoming SDO replies are decoded as big-endian floats and routed by
 * subindex into the matching property. SaveAll returns a pending result at once. On a background
 * task it writes the coefficients one by one in a fixed order and stops at the first failed write.
 * After all eight succeed, it writes the commit subindex and then completes the result.
 */
using static ELBELIA.Devices.VCG.VCG;
using System;
using System.Threading.Tasks;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class DspChassisTiltCommands : SDOCommand<IVCGDevice, Sdo.ChassisCoefficients>
    {
        /// <summary>
        /// Each coefficient defaults to 0.0 and is listed in the gateway info grouping. The A to C
        /// coefficients use the first formatter, while both D coefficients use the second.
        /// </summary>
        public DspChassisTiltCommands(IComponentContainer module, IVCGDevice parent)
            : base(0x5138, 12, parent)
        {
            PropertyContainer = module;
            // The validator spans the full float range, which matches the single-precision values
            // decoded from replies.
            var propertyValueValidator = new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 4);
            var propertyValueFormatter = new DecimalValueFormatter(4, 4);
            var propertyValueFormatter2 = new DecimalValueFormatter(4, 2);

            PlotWeightA = RegisterProperty(Sdo.ChassisCoefficients.Ap, nameof(PlotWeightA), "PA", defaultValue: 0.0, validator: propertyValueValidator, valueFormatter: propertyValueFormatter).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);
            PlotWeightB = RegisterProperty(Sdo.ChassisCoefficients.Bp, nameof(PlotWeightB), "PB", defaultValue: 0.0, validator: propertyValueValidator, valueFormatter: propertyValueFormatter).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);
            PlotWeightC = RegisterProperty(Sdo.ChassisCoefficients.Cp, nameof(PlotWeightC), "PC", defaultValue: 0.0, validator: propertyValueValidator, valueFormatter: propertyValueFormatter).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);
            PlotWeightD = RegisterProperty(Sdo.ChassisCoefficients.Dp, nameof(PlotWeightD), "PD", defaultValue: 0.0, validator: propertyValueValidator, valueFormatter: propertyValueFormatter2).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);

            TestWeightA = RegisterProperty(Sdo.ChassisCoefficients.At, nameof(TestWeightA), "TA", defaultValue: 0.0, validator: propertyValueValidator, valueFormatter: propertyValueFormatter).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);
            TestWeightB = RegisterProperty(Sdo.ChassisCoefficients.Bt, nameof(TestWeightB), "TB", defaultValue: 0.0, validator: propertyValueValidator, valueFormatter: propertyValueFormatter).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);
            TestWeightC = RegisterProperty(Sdo.ChassisCoefficients.Ct, nameof(TestWeightC), "TC", defaultValue: 0.0, validator: propertyValueValidator, valueFormatter: propertyValueFormatter).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);
            TestWeightD = RegisterProperty(Sdo.ChassisCoefficients.Dt, nameof(TestWeightD), "TD", defaultValue: 0.0, validator: propertyValueValidator, valueFormatter: propertyValueFormatter2).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);
        }

        public DeviceProperty<double> PlotWeightA { get; }
        public DeviceProperty<double> PlotWeightB { get; }
        public DeviceProperty<double> PlotWeightC { get; }
        public DeviceProperty<double> PlotWeightD { get; }
        public DeviceProperty<double> TestWeightA { get; }
        public DeviceProperty<double> TestWeightB { get; }
        public DeviceProperty<double> TestWeightC { get; }
        public DeviceProperty<double> TestWeightD { get; }
        /// <summary>
        /// This is the module passed to the constructor, which holds the registered properties.
        /// </summary>
        protected override IComponentContainer PropertyContainer { get; }

        /// <summary>
        /// The reply payload is read as a big-endian single and stored with TrySetValue in the
        /// property selected by the reply's subindex.
        /// </summary>
        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            CanData data = args.Data;
            float temp = data.Data.ToSingle(endianness: Endianness.Big);

            switch (data.SubIndex.ToEnum<Sdo.ChassisCoefficients>())
            {
                case Sdo.ChassisCoefficients.Ap:
                    PlotWeightA.TrySetValue(temp);
                    break;
                case Sdo.ChassisCoefficients.Bp:
                    PlotWeightB.TrySetValue(temp);
                    break;
                case Sdo.ChassisCoefficients.Cp:
                    PlotWeightC.TrySetValue(temp);
                    break;
                case Sdo.ChassisCoefficients.Dp:
                    PlotWeightD.TrySetValue(temp);
                    break;
                case Sdo.ChassisCoefficients.At:
                    TestWeightA.TrySetValue(temp);
                    break;
                case Sdo.ChassisCoefficients.Bt:
                    TestWeightB.TrySetValue(temp);
                    break;
                case Sdo.ChassisCoefficients.Ct:
                    TestWeightC.TrySetValue(temp);
                    break;
                case Sdo.ChassisCoefficients.Dt:
                    TestWeightD.TrySetValue(temp);
                    break;
                // A commit reply carries no coefficient, so it only marks the reply handled and
                // completes the command.
                case Sdo.ChassisCoefficients.CommitIndex:
                    break;
                default:
                    // An unknown subindex throws here, before the reply is marked handled or the
                    // command is completed.
                    throw new ArgumentOutOfRangeException();
            }

            args.Handled = true;
            CompleteCommand();
        }

        /// <summary>
        /// The caller gets finalResult before any write is sent. The writes run inside Task.Run, so
        /// the caller must observe this result to learn whether the save succeeded.
        /// </summary>
        public IDeviceCommandResult SaveAll()
        {
            var finalResult = new DeviceCommandResult(CommandKey);

            Task.Run(() =>
            {
                Logger.Info("Saving all DSP chassis tilt coefficients");

                // Order is plot A to D, then test A to D. If a write fails, SendAndAwait has
                // already completed finalResult with the error, so the remaining writes and the
                // commit are skipped.
                if (!SendAndAwait(finalResult, PlotWeightA.Value, Sdo.ChassisCoefficients.Ap)) return;
                if (!SendAndAwait(finalResult, PlotWeightB.Value, Sdo.ChassisCoefficients.Bp)) return;
                if (!SendAndAwait(finalResult, PlotWeightC.Value, Sdo.ChassisCoefficients.Cp)) return;
                if (!SendAndAwait(finalResult, PlotWeightD.Value, Sdo.ChassisCoefficients.Dp)) return;

                if (!SendAndAwait(finalResult, TestWeightA.Value, Sdo.ChassisCoefficients.At)) return;
                if (!SendAndAwait(finalResult, TestWeightB.Value, Sdo.ChassisCoefficients.Bt)) return;
                if (!SendAndAwait(finalResult, TestWeightC.Value, Sdo.ChassisCoefficients.Ct)) return;
                if (!SendAndAwait(finalResult, TestWeightD.Value, Sdo.ChassisCoefficients.Dt)) return;

                // The commit subindex is written with 0x1234 and waited on. finalResult is then
                // completed without an error argument.
                CommandHandler.Wait(Write(0x1234, Sdo.ChassisCoefficients.CommitIndex), true);
                finalResult.Complete();

                Logger.Info("Save chassis tilt complete");
            });

            return finalResult;
        }

        /// <summary>
        /// Sends one write and blocks until the command handler returns. Any outcome other than
        /// Success completes finalResult with the write's exception, or with a new
        /// DeviceCommandException when the write recorded none. It then returns false so SaveAll
        /// stops.
        /// </summary>
        private bool SendAndAwait(DeviceCommandResult finalResult, double value, Sdo.ChassisCoefficients sdoSubIndex)
        {
            var writeResult = Write(value, sdoSubIndex);

            if (CommandHandler.Wait(writeResult, true) != CommandHandlerWaitResult.Success)
            {
                finalResult.Complete(writeResult.Exception ?? new DeviceCommandException());
                return false;
            }

            return true;
        }
    }
}

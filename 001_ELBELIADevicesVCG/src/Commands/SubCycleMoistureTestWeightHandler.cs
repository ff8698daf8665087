/*
 * Decodes one sub-sample CAN frame carrying moisture and test weight and feeds both to the grain
 * measurement aggregator and the diagnostics. Moisture is recorded only while moisture is not
 * disabled. Test weight is always recorded. A set fill flag also raises a chamber-fill warning.
 */
using ELBELIA.Devices.Properties;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class SubCycleMoistureTestWeightHandler : PlotDataHandler<H2GrainGage>
    {
        public SubCycleMoistureTestWeightHandler(H2GrainGage h2)
            : base(VCG.Tpdo2.SubSampleMoistureTestWeight, h2)
        {
        }

        public override GrainGageDataType DataType => GrainGageDataType.LoadCell;

        public override bool Required => true;

        protected override void Parse(CanData data)
        {
            // Byte 1 holds status bits: bit 5 flags the chamber as filling and bit 6 flags the
            // reading as overridden.
            var isFilling = ((data.Data[1]) & (1 << 5)) == (1 << 5);
            var isOverridden = ((data.Data[1]) & (1 << 6)) == (1 << 6);
            var moisture = EndianAwareBitConverter.ToInt16(data.Data, 2, Endianness.LittleEndian);
            var grossMoisture = EndianAwareBitConverter.ToInt16(data.Data, 4, Endianness.LittleEndian);
            var syncValue = EndianAwareBitConverter.ToUInt16(data.Data, 6, Endianness.BigEndian);
            int observerId = data.Data[7];
            // A zero observer id forces the sync value to zero, whatever bytes 6 and 7 held.
            if (observerId == 0 && syncValue != 0)
            {
                syncValue = 0;
            }

            SyncValue = syncValue;
            double m = 0;
            double tw = 0;
            // Raw values are scaled integers: moisture is in hundredths and test weight in tenths,
            // so raw 1523 gives 15.23 and raw 562 gives 56.2.
            m = (double)moisture / 100;
            tw = (double)grossMoisture / 10;

            int observer = GetObserver(data);
            if (!H2.Commands.H2ControlCommands.MoistureDisable)
            {
                // The last argument is the negation of the override bit, so an overridden reading
                // is passed as false.
                H2.GrainMeasurementAggregator.AddSubSampleData(H2.Moisture, observerId, observer, m, null, !isOverridden);
                H2.DiagnosticModule.Moisture.TrySetValue(m);
                // The EM moisture value is mirrored only when the current curve's grain model is
                // BaseGrain.
                if (H2.MoistureCurveProvider.MoistureCurve?.M2GrainModel == GrainModel.BaseGrain)
                    H2.EmMoisture.TrySetValue(m, true);
            }
            
            H2.GrainMeasurementAggregator.AddSubSampleData(H2.TestWeight, observerId, observer, tw, null, !isOverridden);
            H2.DiagnosticModule.TestWeight.TrySetValue(tw);
            if (isFilling)
            {
                H2.RaiseWarningOccurred(new WarningEventArgs(Resource.ChamberFillWarning, Resource.ChamberDidNotFill));
            }
        }
    }
}

/*
 * Stores a moisture calibration curve on a grain gauge and reads it back, over the CAN SDO indices
 * given to the base command. The public LoadMoistureCurve runs the private overload on a
 * background task, retrying while error handlers ask for it. That overload writes points,
 * parameters, name, crop, constituent offsets and weight settings one at a time and stops at the
 * first failed wait. RetrieveMoistureCurve clears the collected state and sends a transfer
 * request. Device replies then arrive through ProcessSdoReply and are parsed into fields until
 * InvalidateCurveCommandCompletion builds the curve. The _retrievingMoistureCurve flag tells
 * CompleteSdoWriteCommand to ignore the acknowledgement of that transfer request.
 */
using static ELBELIA.Devices.VCG.VCG;
namespace ELBELIA.Devices.VCG.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using JS.Common;
    using Sdo = VCG.Sdo;
    using System.Threading.Tasks;
    using System.Linq;
    using ELBELIA.Devices.Commands;
    using ELBELIA.Devices.DeviceProperties;
    using ELBELIA.Devices.VCG.Properties;
    using JS.Common.Units;
    using static ELBELIA.Devices.DeviceProperties.ReservedPropertyGroupings;

    /// <summary>
    /// Handles the three curve indices 0x5134 to 0x5136, the constituent index 0x513A and the CAN
    /// settings index, and exposes the curve through registered device properties.
    /// </summary>
    public class MoistureCurveCommands : SDOCommand, IMoistureCurveProvider
    {
        /// <summary>
        /// Set by RetrieveMoistureCurve and cleared by CompileCurve or by any write acknowledgement
        /// that is not ignored. While it is set, CompleteSdoWriteCommand leaves the pending command
        /// open.
        /// </summary>
        private bool _retrievingMoistureCurve;
        private MoistureCurve _moistureCurve;
        /// <summary>
        /// Twelve name bytes collected from the three name sub-indices of one constituent slot.
        /// They are consumed when that slot's offset sub-index arrives. A new buffer is allocated
        /// on each first name part.
        /// </summary>
        private byte[] _pendingConstituentName;
        /// <summary>
        /// Points in reply order: ParseMoistureCurvePercent appends a point with zero voltage, and
        /// ParseMoistureCurveVoltage then replaces the last point with its voltage filled in.
        /// </summary>
        private readonly List<MoisturePoint> _moisturePoints = new List<MoisturePoint>();

        /// <inheritdoc />
        public MoistureCurveCommands(IH2GrainGage grainGageDevice)
            : base(new short[] { 0x5134, 0x5135, 0x5136, 0x513A, Sdo.CanSettingsIndex }, 10, grainGageDevice)
        {
            // The per-write waits in this class pass their own 5000 limit, separate from this
            // value.
            this.Timeout = 2500;
            this.H2 = grainGageDevice;
            // Sort orders -5, -4 and -3 put name, sensor type and crop ahead of the other
            // properties in that order. Only name and sensor type are attached to the moisture
            // diagnostics here; InvalidateMoistureProperties decides the crop and grain model.
            CalibrationNameProperty = H2.RegisterProperty(new DeviceProperty<string>(nameof(CalibrationName), Devices.Properties.Resource.CalibrationName, null, false, null, new StringPropertyValueValidator(null, null)) { SortOrder = -5 }).AsDiagnostic(MoistureCategory);
            MoistureSensorTypeProperty = H2.RegisterProperty(new DeviceProperty<string>(Devices.Properties.Resource.MoistureCalibrationType, Devices.Properties.Resource.MoistureCalibrationType, null, false, null, new StringPropertyValueValidator(null, null)) { SortOrder = -4 }).AsDiagnostic(MoistureCategory);
            ScioCropProperty = H2.RegisterProperty(new DeviceProperty<string>("Scio Crop", Devices.Properties.Resource.SCiO_Crop, null, false, null, new StringPropertyValueValidator(null, null)) { SortOrder = -3 });
            // The enum formatter gives the grain model its display text. The property is not added
            // to the diagnostics until InvalidateMoistureProperties runs.
            M2GrainModelProperty = H2.RegisterProperty(new DeviceProperty<GrainModel>(
                nameof(M2GrainModel), 
                Devices.Properties.Resource.ChamberCalibrationStartState_CreateGrainModelProperty_Grain_Model, 
                valueFormatter: new EnumValueFormatter(typeof(GrainModel))));
            // Shared by both paths: the store path refills it from the curve being loaded, and
            // retrieval fills it from ParseConstituentOffset. It is keyed by constituent name, so
            // Dictionary.Add throws on a repeated name.
            ConstituentOffsets = new Dictionary<string, float>();
        }

        // Hides unrelated moisture properties based on which moisture sensor type has been selected.
        // If selection is changed after creation, this method needs to be called to update properties.
        internal void InvalidateMoistureProperties(MoistureSensorType moistureSensorType)
        {
            // SCiO shows the crop and hides the grain model; every other sensor type does the
            // opposite.
            if (moistureSensorType == MoistureSensorType.SCiO)
            {
                ScioCropProperty.AsDiagnostic(MoistureCategory);
                M2GrainModelProperty.UnregisterDiagnostic(MoistureCategory);
            }
            else 
            {
                ScioCropProperty.UnregisterDiagnostic(MoistureCategory);
                M2GrainModelProperty.AsDiagnostic(MoistureCategory);
            }
        }

        public DeviceProperty<string> CalibrationNameProperty { get; }

        public DeviceProperty<string> MoistureSensorTypeProperty { get; }

        public DeviceProperty<string> ScioCropProperty { get; }

        public DeviceProperty<GrainModel> M2GrainModelProperty { get; }

        public IH2GrainGage H2 { get; }

        /// <summary>
        /// Set from the calibration temperature parameter reply and passed to the MoistureCurve
        /// constructor in CompileCurve.
        /// </summary>
        public double CalibrationTemp { get; private set; }

        public double TemeratureCompensationCoefficient { get; private set; }

        /// <summary>
        /// The five name parts are 4-byte ASCII chunks with NULs turned into spaces. For example, a
        /// name stored as "Corn" plus zeros gives "Corn" and four blank parts, and CalibrationName
        /// trims this back to "Corn".
        /// </summary>
        public string CurveNamePart1 { get; private set; }

        public string CurveNamePart2 { get; private set; }

        public string CurveNamePart3 { get; private set; }

        public string CurveNamePart4 { get; private set; }

        public string CurveNamePart5 { get; private set; }

        public GrainModel M2GrainModel { get; private set; }

        public float M2Offset { get; private set; }

        /// <summary>
        /// Eight 4-byte crop chunks, stored at the position given by the reply sub-index minus 10.
        /// The store side writes them at 10 through 17.
        /// </summary>
        public string[] ScioCropParts { get; private set; }

        protected List<MoisturePoint> MoisturePoints { get; }

        public int SampleCount { get; private set; }

        /// <summary>
        /// Both paths refill this in slot order, and CompileCurve copies it into the compiled
        /// curve.
        /// </summary>
        public Dictionary<string, float> ConstituentOffsets { get; }

        /// <summary>Gets the device's name for the current moisture settings, if defined.</summary>
        public string CalibrationName => $"{CurveNamePart1}{CurveNamePart2}{CurveNamePart3}{CurveNamePart4}{CurveNamePart5}".Trim();

        /// <summary>
        /// Alias kept for the curve provider interface; it returns the same trimmed concatenation.
        /// </summary>
        public string CurveName => CalibrationName;

        public MoistureCurve MoistureCurve
        {
            get => _moistureCurve;
            // A null value only clears the field, so the registered properties keep the last
            // curve's values.
            private set
            {
                _moistureCurve = value;

                if (value != null)
                {
                    // Falls back to the name assembled from the device replies when the curve
                    // carries no name.
                    CalibrationNameProperty.TrySetValue(value.Name ?? CalibrationName);
                    ScioCropProperty.TrySetValue(value.ScioCrop ?? string.Empty);
                    // Sensor type precedence: a non-blank crop means SCiO, otherwise a defined
                    // grain model means M2, otherwise EM.
                    if (!string.IsNullOrWhiteSpace(value.ScioCrop))
                    {
                        MoistureSensorTypeProperty.TrySetValue("SCiO");
                    }
                    else if (value.M2GrainModel != GrainModel.NotDefined)
                    {
                        MoistureSensorTypeProperty.TrySetValue("M2");
                    }
                    else
                    {
                        MoistureSensorTypeProperty.TrySetValue("EM");
                    }

                    // This uses the grain model last parsed from the device replies, not
                    // value.M2GrainModel.
                    M2GrainModelProperty.TrySetValue(M2GrainModel);
                }
            }
        }

        public IDeviceProperty ProbeTemperatureProperty => H2.Commands.H2PlotData.ProbeTemperature;

        public IDeviceProperty MoistureVoltageProperty => H2.Commands.H2PlotData.MoistureVoltage;

        /// <summary>
        /// Reads the property rather than the curve, and the MoistureCurve setter writes an empty
        /// string there when the curve has no crop.
        /// </summary>
        public bool IsScio => !string.IsNullOrWhiteSpace(ScioCropProperty.Value);

        public IDeviceCommandResult LoadMoistureCurve(MoistureCurve moistureCurve, DeviceCommandCallback callback = null)
        {
            // Validation throws on the caller's thread before any task is started or anything is
            // written.
            if (moistureCurve.IsInvalid)
                throw new InvalidOperationException(Devices.Properties.Resource.MoistureCurveCommands_LoadMoistureCurve_ + MoistureCurve.GetErrorMessage(moistureCurve));

            // Returned to the caller at once and completed only by the background task after the
            // loop ends.
            var mainResult = new DeviceCommandResult();
            Task.Factory.StartNew(() =>
            {
                DeviceCommandResult result;
                // Each attempt gets a fresh result. mainResult is not completed inside the loop,
                // so the loop only exits through the success break or the no-retry break.
                do
                {
                    result = new DeviceCommandResult();
                    try
                    {
                        // The private overload completes the result itself on every failure path,
                        // and exceptions it throws are caught into the result here.
                        LoadMoistureCurve(moistureCurve, callback, result);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message, ex);
                        result.Complete(ex);
                    }

                    if (result.CompletedSuccessfully)
                        break;

                    // CanRetry lets a handler of NotifyErrorOccurred set Retry, which runs the
                    // whole store again from the first point.
                    var error = new ErrorEventArgs(Properties.Resources.MoistureCurveCommands_LoadMoistureCurve_Store_moisture_curve_command_failed_ + Environment.NewLine + result.Exception?.Message, result.Exception) { CanRetry = true };
                    H2.NotifyErrorOccurred(error);
                    if (!error.Retry)
                    {
                        // When the user declines a retry, the cached curve is dropped. The device
                        // may hold a partly written curve at this point.
                        MoistureCurve = null;
                        break;
                    }
                } while (!mainResult.CompletedSuccessfully);

                // mainResult takes the outcome of the last attempt only.
                if (result.Exception != null)
                    mainResult.Complete(result.Exception, result.CompletedSynchronously);
                else
                    mainResult.Complete(result.CompletedSynchronously);
            });

            return mainResult;
        }

        /// <summary>
        /// The writes follow a fixed order. Each write waits up to 5000 ms, and the first failure
        /// completes mainResult and returns, so later settings stay as they were on the device.
        /// </summary>
        private void LoadMoistureCurve(MoistureCurve moistureCurve, DeviceCommandCallback callback, DeviceCommandResult mainResult)
        {
            Logger.DebugFormatted("Beginning store moisture curve process, curver:{0}", moistureCurve.Name);
            var index = 0;
            // Points are written at their zero-based position in the device table, and index ends
            // equal to the number of points.
            foreach (var point in moistureCurve.MoisturePoints)
            {
                var pointIndex = index;
                index++;

                Logger.DebugFormatted($"Moisture Point {point.Moisture}, value {point.Voltage}");

                var ex = StoreMoisturePoint(point, pointIndex);
                if (ex != null)
                {
                    mainResult.Complete(ex);
                    return;
                }
            }

            // With fewer than 22 points, a zero point is written right after the last one.
            // Retrieval treats this as the end of the curve. For example, 10 points occupy indices
            // 0 to 9 and the marker goes to index 10. With 22 points the table is full and no
            // marker is written.
            if (index < 22)
            {
                StoreMoisturePoint(new MoisturePoint(0, 0), index);
            }

            // The calibration temperature is written as a float to the parameter index 0x5134; the
            // remaining parameters use sub-indices 7, 8 and 9 of the same index.
            IDeviceCommandResult commandResult = Write((float)moistureCurve.CalibrationTemperature, (byte)0, 0x5134, null);
            if (commandResult.Wait(blockingMode: true, millisecondsTimeOut: 5000) != CommandHandlerWaitResult.CompletedWithSuccess)
            {
                mainResult.Complete(new DeviceCommandException(Resources.MoistureCurveCommands_LoadMoistureCurve_Failed_to_store_calibration_temperature));
                return;
            }

            commandResult = Write((int)moistureCurve.M2GrainModel, (byte)7, 0x5134, null);
            if (commandResult.Wait(blockingMode: true, millisecondsTimeOut: 5000) != CommandHandlerWaitResult.CompletedWithSuccess)
            {
                Logger.Error("Failed to store H2 Moisture 2.0 grain model.");
                mainResult.Complete(new DeviceCommandException(Resources.MoistureCurveCommands_LoadMoistureCurve_Failed_to_store_H2_Moisture_2_0_grain_model_));
                return;
            }

            commandResult = Write(moistureCurve.M2Offset, (byte)8, 0x5134, null);
            if (commandResult.Wait(blockingMode: true, millisecondsTimeOut: 5000) != CommandHandlerWaitResult.CompletedWithSuccess)
            {
                Logger.Error("Failed to store H2 Moisture 2.0 offset.");
                mainResult.Complete(new DeviceCommandException(Resources.MoistureCurveCommands_LoadMoistureCurve_Failed_to_store_H2_Moisture_2_0_offset_));
                return;
            }

            commandResult = Write(moistureCurve.SampleCount, (byte)9, 0x5134, null);
            if (commandResult.Wait(blockingMode: true, millisecondsTimeOut: 5000) != CommandHandlerWaitResult.CompletedWithSuccess)
            {
                Logger.Error("Failed to store sample count.");
                mainResult.Complete(new DeviceCommandException(Resources.MoistureCurveCommands_LoadMoistureCurve_Failed_to_store_H2_Moisture_2_0_offset_));
                return;
            }

            // The insert count is stored through the system settings property instead of a direct
            // write, so that property's value is updated as well.
            H2.Commands.SystemSettings.InsertCount.TrySetValue(moistureCurve.ChamberInsertsCount);
            commandResult = H2.Commands.SystemSettings.InsertCount.StorePropertyValue();

            if (commandResult.Wait(blockingMode: true, millisecondsTimeOut: 5000) != CommandHandlerWaitResult.CompletedWithSuccess)
            {
                Logger.Error("Command Failed to store insert count.");
                mainResult.Complete(new DeviceCommandException(Resources.MoistureCurveCommands_LoadMoistureCurve_Command_Failed_to_store_insert_count_));
                return;
            }

            commandResult = Write((float)moistureCurve.TemperatureCoefficient, (byte)1, 0x5134, null);
            if (commandResult.Wait(blockingMode: true, millisecondsTimeOut: 5000) != CommandHandlerWaitResult.CompletedWithSuccess)
            {
                mainResult.Complete(new DeviceCommandException(Resources.MoistureCurveCommands_LoadMoistureCurve_Failed_to_store_temperature_coefficient));
                return;
            }

            // The name goes to sub-indices 2 to 6 of 0x5134, and the crop goes to sub-indices 10
            // to 17.
            if (!StoreCurveName(moistureCurve.Name))
            {
                mainResult.Complete(new DeviceCommandException(Resources.MoistureCurveCommands_LoadMoistureCurve_Failed_to_store_moisture_curve_name));
                return;
            }

            // A null crop is stored as an empty string, which zero-fills all eight crop chunks.
            if (!StoreScioCrop(moistureCurve.ScioCrop ?? string.Empty))
            {
                mainResult.Complete(new DeviceCommandException("Failed to store SCiO crop."));
                return;
            }

            // also set it as active
            if (this.H2 is IH3GrainGage h3dev && h3dev.ScioModule != null && !string.IsNullOrWhiteSpace(moistureCurve.ScioCrop))
                h3dev.ScioModule.SetActiveCrop(moistureCurve.ScioCrop).ConfigureAwait(false).GetAwaiter().GetResult();

            // The cached offsets are replaced by the curve's own values, each converted to float.
            ConstituentOffsets.Clear();

            foreach (var keyValuePair in moistureCurve.ConstituentOffsets)
            {
                ConstituentOffsets.Add(keyValuePair.Key, (float)keyValuePair.Value);
            }

            // The device has six constituent slots, so the user is warned that any names beyond
            // six will be dropped.
            if (ConstituentOffsets.Count > 6)
            {
                H2.NotifyErrorOccurred(new ErrorEventArgs($"Curve {moistureCurve.Name} contains offsets for more than {6} constituents. Some offset values will be lost."));
            }

            // Slots are assigned in sorted name order and only the first six are kept. For
            // example, Starch, Oil and Protein go to slots 0, 1 and 2 as Oil, Protein and Starch.
            var constituents = ConstituentOffsets.Keys.OrderBy(s => s).Select((s, i) => (s, i)).Take(6).ToArray();
            foreach (var (constituent, index2) in constituents)
            {
                commandResult = StoreConstituentOffset(index2, constituent, ConstituentOffsets[constituent]);
                // A failure here records the error and stops the store, so the remaining
                // slots are not written.
                if (!commandResult.CompletedSuccessfully)
                {
                    mainResult.Complete(new DeviceCommandException("Failed to store constituent offset.", commandResult.Exception));
                    return;
                }
            }

            // Unused slots are written with an empty name, so offsets left there by an earlier
            // curve are overwritten.
            for (var i = constituents.Length; i < 6; i++)
            {
                commandResult = StoreConstituentOffset(i, string.Empty, 0);
                if (!commandResult.CompletedSuccessfully)
                {
                    mainResult.Complete(new DeviceCommandException("Failed to store constituent offset.", commandResult.Exception));
                    return;
                }
            }

            Logger.Debug("Retrieving curve chamber calibration values.");
            var templateCurve = moistureCurve;
            // A weight of zero or less is not stored, and the device keeps its current value.
            if (templateCurve.FullChamberWeight > 0)
            {
                H2.Commands.WeightSensor.FullChamberWeight.SetValue(templateCurve.FullChamberWeight);

                commandResult = H2.Commands.WeightSensor.FullChamberWeight.StorePropertyValue();
                if (commandResult.Wait(true, 5000) != CommandHandlerWaitResult.CompletedWithSuccess)
                {
                    mainResult.Complete(new DeviceCommandException(
                        Resources.MoistureCurveCommands_LoadMoistureCurve_Failed_to_store_min_weight_threshold_from_the_moisture_curve, commandResult.Exception));
                    return;
                }

                // After the store, the minimum weight threshold and the full chamber weight are
                // read back. Their results do not affect mainResult.
                commandResult = H2.Commands.WeightSensor.MinimumWeightThreshold.QueryPropertyValue();
                commandResult.Wait(true, 5000);

                commandResult = H2.Commands.WeightSensor.FullChamberWeight.QueryPropertyValue();
                commandResult.WaitOnResult(false, 5000);
            }
            else
            {
                // This prevents us from having a scenario where the chamber weight drops below (some percent) of zero and triggers a cup abort.
                Logger.Warn("Full chamber weight is 0 and will not be stored with curve.");
            }

            // The effective cup volume follows the same rule: only a positive value is stored.
            if (templateCurve.EffectiveCupVolume > 0)
            {
                H2.Commands.TestWeightSensor.CompensatedChamberVolume.SetValue(templateCurve.EffectiveCupVolume);
                commandResult = H2.Commands.TestWeightSensor.CompensatedChamberVolume.StorePropertyValue();
                if (commandResult.Wait(true, 5000) != CommandHandlerWaitResult.CompletedWithSuccess)
                {
                    mainResult.Complete(new DeviceCommandException(
                        Resources.MoistureCurveCommands_LoadMoistureCurve_Failed_to_store_cup_volume_from_the_moisture_curve, commandResult.Exception));
                    return;
                }
            }
            else
            {
                Logger.WarnFormatted("Effective cup volume is 0 and will not be stored with curve.");
            }

            if (templateCurve.FullBucketWeight > 0)
            {
                H2.Commands.WeightSensor.FullBucketWeight.SetValue(templateCurve.FullBucketWeight);

                commandResult = H2.Commands.WeightSensor.FullBucketWeight.StorePropertyValue();
                if (commandResult.Wait(blockingMode: true, millisecondsTimeOut: 5000) != CommandHandlerWaitResult.CompletedWithSuccess)
                {
                    mainResult.Complete(new DeviceCommandException(
                        Resources.MoistureCurveCommands_LoadMoistureCurve_Failed_to_store_full_bucket_weight_with_moisture_curve, commandResult.Exception));
                    return;
                }
                // After the bucket weight is stored, the trip weight threshold is retrieved again,
                // and its outcome is not checked.
                commandResult = H2.Commands.WeightSensor.RetrieveTripWeightThreshold();
                commandResult.WaitOnResult(deleteResultWhenDone: true, millisecondsTimeOut: 5000);
            }
            else
            {
                Logger.WarnFormatted("Full bucket weight is 0 and will not be stored with curve");
            }

            // The cached curve and its properties change only after every write above has
            // succeeded.
            MoistureCurve = moistureCurve;

            // The callback receives the completed result before it is disposed about 10 ms later.
            mainResult.Complete();
            callback?.Invoke(mainResult);
            Task.Delay(10).Wait();
            mainResult.Dispose();
        }

        /// <summary>Stores the MoistureCurve name in the device.</summary>
        /// <param name="curveName">The name to be given to the curve.</param>
        public bool StoreCurveName(string curveName)
        {
            Logger.InfoFormatted("Storing curve name: {0}", curveName);

            // The UTF-8 bytes are cut to 20 and zero-padded, then sent as five 4-byte chunks to
            // sub-indices 2 to 6. For example, "Wheat HRW" fills chunks 0 to 2 and leaves chunks 3
            // and 4 zero.
            var rawName = Encoding.UTF8.GetBytes(curveName);
            var bytes = new byte[20];
            Array.Copy(rawName, bytes, Math.Min(rawName.Length, 20));
            // Returns false at the first chunk whose wait does not succeed, leaving later chunks
            // unwritten.
            for (var i = 0; i < 5; ++i)
            {
                var j = i;
                var data = bytes.Skip(j * 4).Take(4).ToArray();
                var result = Write((byte)(2 + j), data, null, 0x5134);
                if (result.Wait(true, 5000) != CommandHandlerWaitResult.CompletedWithSuccess)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Slot n uses sub-indices 4n to 4n+2 of 0x513A for the name and 4n+3 for the big-endian
        /// float offset. For example, slot 2 uses 8 to 10 for the name and 11 for the offset.
        /// </summary>
        private IDeviceCommandResult StoreConstituentOffset(int index, string name, float value)
        {
            //Pack the chars 4 at a time
            if (index >= 6) throw new ArgumentOutOfRangeException(nameof(index));
            DeviceCommandResult commandResult = null;
            var rawName = Encoding.UTF8.GetBytes(name);
            var length = rawName.Length;
            var bytes = new byte[12];
            // The name is capped at 11 bytes, so the twelfth byte always stays zero as a
            // terminator.
            if (rawName.Length <= 11)
            {
                Array.Copy(rawName, bytes, rawName.Length);
            }
            else
            {
                Array.Copy(rawName, bytes, 11);
                length = 11;
            }

            // length/4 + 1 chunks are sent, which always includes the chunk holding the zero
            // terminator. For example, 5 bytes send 2 chunks, 4 bytes send 2 chunks with the
            // second all zero, 11 bytes send 3 chunks, and an empty name sends one zero chunk.
            var storeCount = (length / 4) + 1;
            for (var i = 0; i < storeCount; i++)
            {
                var j = i;
                var data = bytes.Skip(j * 4).Take(4).ToArray();
                commandResult = Write((byte)(4 * index + j), data, null, 0x513A);
                if (commandResult.Wait(true, 5000) != CommandHandlerWaitResult.CompletedWithSuccess)
                {
                    return commandResult;
                }
            }

            // An empty name writes only the zeroed first chunk and no offset value.
            if (!string.IsNullOrEmpty(name))
            {
                var data = EndianAwareBitConverter.GetBytes(value, Endianness.BigEndian);
                commandResult = Write((byte)(3 + 4 * index), data, null, 0x513A);
                commandResult.Wait(true, 5000);
            }

            // Returns the last write's result. Callers check CompletedSuccessfully on it, and that
            // covers the offset write, whose wait result is not checked here.
            return commandResult;
        }

        /// <summary>
        /// Also sets ScioCropProperty before writing, so the property changes even if a chunk write
        /// then fails.
        /// </summary>
        public bool StoreScioCrop(string crop)
        {
            ScioCropProperty.SetValue(crop);
            var bytes = new byte[32];
            var raw = Encoding.UTF8.GetBytes(crop);
            Array.Copy(raw, 0, bytes, 0, Math.Min(32, raw.Length));
            Logger.InfoFormatted("Storing SCiO crop: {0}", crop);
            for (var i = 0; i < 8; ++i)
            {
                var data = new byte[4];
                Array.Copy(bytes, i * 4, data, 0, 4);
                var result = Write((byte)(10 + i), data, null, 0x5134);
                if (result.Wait(true, 5000) != CommandHandlerWaitResult.CompletedWithSuccess)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Stores the supplied moisture point to the device
        /// </summary>
        /// <param name="point">The moisture point that should be stored to the device</param>
        /// <param name="index">The 0 based index indicating where in the devices table of moisture points the point should be stored.</param>
        private Exception StoreMoisturePoint(MoisturePoint point, int index)
        {
            // Moisture is stored as an integer in hundredths of a percent, and voltage in
            // millivolts. For example, 15.5% and 2.45 V become 1550 and 2450 at the same index of
            // 0x5135 and 0x5136.
            var result = Write(System.Convert.ToInt32(point.Moisture * 100), (byte)index, 0x5135, 500);
            if (result.Wait(true, 5000) != CommandHandlerWaitResult.CompletedWithSuccess)
            {
                Logger.Error("Failed to store moisture percent at index " + index, result.Exception);
                // Falls back to a new exception when the failed write carries none, so the caller
                // always gets a non-null value on failure.
                return result.Exception ?? new DeviceCommandException(Resources.MoistureCurveCommands_StoreMoisturePoint_Failed_to_store_moisture_percent_at_index_ + index);
            }

            result = Write(System.Convert.ToInt32(UnitConverter.ConvertValue(point.Voltage, Unit.Volts, Unit.Millivolts)), (byte)index, 0x5136, 500);
            if (result.Wait(true, 5000) != CommandHandlerWaitResult.CompletedWithSuccess)
            {
                Logger.Error("Failed to store moisture voltage at index " + index, result.Exception);
                return result.Exception ?? new DeviceCommandException(Resources.MoistureCurveCommands_StoreMoisturePoint_Failed_to_store_moisture_voltage_at_index_ + index);
            }

            return null;
        }

        /// <summary>
        /// Clearing CurveNamePart1 and the points stops InvalidateCurveCommandCompletion from
        /// completing until fresh replies arrive. The callback argument is not used.
        /// </summary>
        public IDeviceCommandResult RetrieveMoistureCurve(DeviceCommandCallback callback)
        {
            CurveNamePart1 = null;
            _moisturePoints.Clear();
            ConstituentOffsets.Clear();
            _retrievingMoistureCurve = true;
            // This write only starts the transfer. Its acknowledgement is ignored while the flag
            // is set, and the command completes later from the parsed replies.
            return Write(1111, (byte)Sdo.CanSettings.InitiateMoistureCurveTransfer, Sdo.CanSettingsIndex, null);
        }

        /// <summary>
        /// No device command is sent; the result is completed synchronously and the callback is not
        /// used.
        /// </summary>
        public IDeviceCommandResult ResetMoistureCurve(DeviceCommandCallback callback)
        {
            Logger.Warn("Currently do not have a command to just factory reset the moisture curve.");
            var result = new DeviceCommandResult(CommandKey);
            result.Complete(true);
            return result;
        }

        /// <summary>
        /// The decimal cases 20788, 20789, 20790 and 20794 are 0x5134, 0x5135, 0x5136 and 0x513A,
        /// the indices registered in the constructor.
        /// </summary>
        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            var canData = args.Data;
            switch (canData.Index)
            {
                // Replies on the CAN settings index are returned without setting Handled.
                case Sdo.CanSettingsIndex:
                    // this is a request
                    return;
                case 20788:
                    args.Handled = ParseMoistureCurveParameters(canData);
                    break;
                case 20789:
                    args.Handled = ParseMoistureCurvePercent(canData);
                    break;
                case 20790:
                    args.Handled = ParseMoistureCurveVoltage(canData);
                    break;
                case 20794:
                    args.Handled = ParseConstituentOffset(canData);
                    break;
                default:
                    // Any index outside the five registered ones throws.
                    throw new ArgumentOutOfRangeException(nameof(canData.Index), $"Invalid SDO index {canData.Index:X2}");
            }
        }

        private bool ParseConstituentOffset(CanData data)
        {
            // The sub-index modulo 4 gives the position within a four-sub-index slot, matching the
            // 4n+j layout StoreConstituentOffset writes.
            var subIndex = (Sdo.ConstituentOffset)(data.SubIndex % 4);
            switch (subIndex)
            {
                case Sdo.ConstituentOffset.NamePart1:
                    _pendingConstituentName = new byte[12];
                    Array.Copy(data.Data, _pendingConstituentName, 4);
                    break;
                case Sdo.ConstituentOffset.NamePart2:
                    Array.Copy(data.Data, 0, _pendingConstituentName, 4, 4);
                    break;
                case Sdo.ConstituentOffset.NamePart3:
                    Array.Copy(data.Data, 0, _pendingConstituentName, 8, 4);
                    break;
                case Sdo.ConstituentOffset.Offset:
                    // The name ends at the first zero byte, or at all 12 bytes when there is none.
                    var nameTerminatorIndex = Array.IndexOf(_pendingConstituentName, (byte)0);
                    if (nameTerminatorIndex == -1)
                    {
                        nameTerminatorIndex = _pendingConstituentName.Length;
                    }

                    // Empty slots, such as those cleared with an empty name, and slots whose first
                    // byte is 0xFF add no entry.
                    if (nameTerminatorIndex > 0 && _pendingConstituentName[0] != 0xFF)
                    {
                        var constituentName = Encoding.UTF8.GetString(_pendingConstituentName, 0, nameTerminatorIndex);
                        var constituentValue = EndianAwareBitConverter.ToSingle(data.Data, 0, Endianness.BigEndian);
                        ConstituentOffsets.Add(constituentName, constituentValue);
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return true;
        }

        private bool ParseMoistureCurveVoltage(CanData canData)
        {

            // The raw value is millivolts, so 2450 becomes 2.45 V.
            var rawvalue = EndianAwareBitConverter.ToInt32(canData.Data, 0, Endianness.BigEndian);
            var volts = System.Convert.ToDouble(rawvalue) / 1000;

            // A voltage reply with no moisture point to attach to fails a pending command and is
            // reported as unhandled.
            if (_moisturePoints.Count == 0)
            {
                if (IsPending)
                {
                    FailCommand(new DeviceCommandException(Resources.MoistureCurveCommands_ParseMoistureCurveVoltage_Received_Voltage_point_but_could_not_find_a_corresponding_moisture_point));
                }

                Logger.Warn("Voltage data should only be retrieved after moisture percentage");
                return false;
            }

            var lastPoint = _moisturePoints.Last();
            if (Math.Abs(lastPoint.Voltage) > double.Epsilon
                && rawvalue > 0 && rawvalue < 0xFFFF)
            {
                // previous SDO provided a different value
                Logger.Warn($"Voltage point {_moisturePoints.Count} ({lastPoint.Voltage}) will be overwritten with value {volts}");
            }

            // The voltage is expected at the index of the last moisture point. A mismatched
            // positive value other than int.MaxValue is logged and still applied; otherwise the
            // reply is taken as the end marker and dropped.
            if (canData.SubIndex != _moisturePoints.Count - 1)
            {
                if (rawvalue > 0 && rawvalue != int.MaxValue)
                {
                    // not expected subindex, but we are moving on!
                    Logger.Warn($"Voltage subindex {canData.SubIndex} did not match expected {_moisturePoints.Count - 1}");
                }
                else
                {
                    // ignore the last, "end of curve" point.
                    return true;
                }
            }

            _moisturePoints[_moisturePoints.Count - 1] = new MoisturePoint(lastPoint.Moisture, volts);

            // Twenty-two points is the full table, so no end marker follows and completion is
            // attempted here.
            if (_moisturePoints.Count == 22)
            {
                Logger.Info($"Moisture curve ends at index {canData.SubIndex} with {_moisturePoints.Count} points");
                InvalidateCurveCommandCompletion();
            }

            return true;
        }

        private bool ParseMoistureCurvePercent(CanData canData)
        {
            // The raw value is hundredths of a percent, so 1550 becomes 15.5%.
            var rawvalue = EndianAwareBitConverter.ToInt32(canData.Data, 0, Endianness.BigEndian);
            var splitIndex = _moisturePoints.Count;
            // Only the sub-index equal to the current point count is accepted. Any other reply is
            // reported as unhandled, and it is logged only when it looks like a real value.
            if (canData.SubIndex != splitIndex)
            {
                if (rawvalue > 0 && rawvalue < 0xFFFF)
                {
                    // not expected subindex, but we are moving on!
                    Logger.Warn($"Moisture Percent subindex {canData.SubIndex} did not match expected {_moisturePoints.Count}. Received: {rawvalue * 0.01}%");
                }

                return false;
            }

            // The first point is always added. After that, a value of zero or less, or
            // int.MaxValue, ends the curve.
            if (canData.SubIndex > 0
                && _moisturePoints.Count > 0)
            {
                // stop looking once we get 0s

                if (rawvalue <= 0 || rawvalue == int.MaxValue)
                {
                    // If only one point has arrived, the end marker is added as a second point so
                    // the point count exceeds one, which InvalidateCurveCommandCompletion
                    // requires.
                    if (_moisturePoints.Count == 1)
                    {
                        _moisturePoints.Add(new MoisturePoint(rawvalue * 0.01, 0));
                    }
                    Logger.Info($"Moisture curve ends at index {canData.SubIndex} with {_moisturePoints.Count} points");
                    InvalidateCurveCommandCompletion();
                    return true;
                }
            }
            _moisturePoints.Add(new MoisturePoint(rawvalue * 0.01, 0));
            return true;
        }

        private bool ParseMoistureCurveParameters(CanData canData)
        {
            switch ((Sdo.MoistureParameters)canData.SubIndex)
            {
                case Sdo.MoistureParameters.CurveCalibrationTemperature:
                    CalibrationTemp = EndianAwareBitConverter.ToSingle(canData.Data, 0, Endianness.BigEndian);
                    InvalidateCurveCommandCompletion();
                    break;
                case Sdo.MoistureParameters.CurveTemperatureCoefficient:
                    TemeratureCompensationCoefficient = EndianAwareBitConverter.ToSingle(canData.Data, 0, Endianness.BigEndian);
                    InvalidateCurveCommandCompletion();
                    break;
                // Receiving the first name part clears the other parts, so a repeated transfer
                // does not mix parts from two names.
                case Sdo.MoistureParameters.MoistureCurveName1:
                    //This resets the other parts so that name is reconstructed in order here if we have the command partially completed
                    CurveNamePart2 = null;
                    CurveNamePart3 = null;
                    CurveNamePart4 = null;
                    CurveNamePart5 = null;
                    CurveNamePart1 = Encoding.ASCII.GetString(canData.Data).Replace('\0', ' ');
                    break;
                case Sdo.MoistureParameters.MoistureCurveName2:
                    CurveNamePart2 = Encoding.ASCII.GetString(canData.Data).Replace('\0', ' ');
                    // A blank middle part means the name ended early, so completion is attempted
                    // without waiting for the remaining parts.
                    if (string.IsNullOrWhiteSpace(CurveNamePart2))
                        InvalidateCurveCommandCompletion();
                    break;
                case Sdo.MoistureParameters.MoistureCurveName3:
                    CurveNamePart3 = Encoding.ASCII.GetString(canData.Data).Replace('\0', ' ');
                    if (string.IsNullOrWhiteSpace(CurveNamePart3))
                        InvalidateCurveCommandCompletion();
                    break;
                case Sdo.MoistureParameters.MoistureCurveName4:
                    CurveNamePart4 = Encoding.ASCII.GetString(canData.Data).Replace('\0', ' ');
                    if (string.IsNullOrWhiteSpace(CurveNamePart4))
                        InvalidateCurveCommandCompletion();
                    break;
                case Sdo.MoistureParameters.MoistureCurveName5:
                    CurveNamePart5 = Encoding.ASCII.GetString(canData.Data).Replace('\0', ' ');
                    // The last name part always attempts completion.
                    InvalidateCurveCommandCompletion();
                    break;
                case Sdo.MoistureParameters.GrainType:
                    M2GrainModel = (GrainModel)(int)EndianAwareBitConverter.ToUInt32(canData.Data, 0, Endianness.BigEndian);
                    InvalidateCurveCommandCompletion();
                    break;
                case Sdo.MoistureParameters.Offset:
                    M2Offset = EndianAwareBitConverter.ToSingle(canData.Data, 0, Endianness.BigEndian);
                    InvalidateCurveCommandCompletion();
                    break;
                case Sdo.MoistureParameters.SampleCount:
                    SampleCount = EndianAwareBitConverter.ToInt32(canData.Data, 0, Endianness.BigEndian);
                    InvalidateCurveCommandCompletion();
                    break;
                case Sdo.MoistureParameters.ScioCropPart1:
                case Sdo.MoistureParameters.ScioCropPart2:
                case Sdo.MoistureParameters.ScioCropPart3:
                case Sdo.MoistureParameters.ScioCropPart4:
                case Sdo.MoistureParameters.ScioCropPart5:
                case Sdo.MoistureParameters.ScioCropPart6:
                case Sdo.MoistureParameters.ScioCropPart7:
                case Sdo.MoistureParameters.ScioCropPart8:
                    // The array is created on the first crop reply. Its index is the sub-index
                    // minus 10, so sub-indices 10 to 17 fill positions 0 to 7.
                    if (ScioCropParts?.Length != 8)
                        ScioCropParts = new string[8];
                    var index = canData.SubIndex - 10;
                    ScioCropParts[index] = Encoding.ASCII.GetString(canData.Data).Replace('\0', ' ');
                    if (string.IsNullOrEmpty(ScioCropParts[index]))
                        InvalidateCurveCommandCompletion();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return true;
        }

        /// <summary>
        /// This is called after many replies, and each call checks the conditions again, so the
        /// first reply that arrives after the name start, two points and a pending command are all
        /// present triggers the compile.
        /// </summary>
        private async void InvalidateCurveCommandCompletion()
        {
            if (CurveNamePart1 != null
                && _moisturePoints.Count > 1            // we need all moisture/voltage pairs
                && IsPending)
            {
                Logger.Debug("Compiling received moisture curve");
                await CompileCurve();

                // An invalid curve raises a warning but the command still completes, with the
                // curve kept.
                if (MoistureCurve?.IsInvalid ?? false)
                {
                    Logger.Warn("Retrieved an invalid moisture curve: " + MoistureCurve);
                    Device.NotifyWarningOccurred(new WarningEventArgs(
                        string.Format(Resources.MoistureCurveCommands_InvalidateCurveCommandCompletion_, MoistureCurve.Name, MoistureCurve.GetErrorMessage(MoistureCurve)),
                        Resources.MoistureCurveCommands_InvalidateCurveCommandCompletion_Invalid_Moisture_Curve));
                }

                CompleteCommand();
            }
        }

        private async Task CompileCurve()
        {
            // With no assembled name the cached curve becomes null, but the retrieval still ends.
            if (!string.IsNullOrEmpty(CalibrationName))
            {
                var curve = new MoistureCurve(CalibrationName, CalibrationTemp)
                {
                    ScioCrop = string.Join(string.Empty, ScioCropParts ?? Enumerable.Empty<string>()).Trim(),
                    TemperatureCoefficient = TemeratureCompensationCoefficient,
                    M2GrainModel = M2GrainModel,
                    M2Offset = M2Offset,
                    SampleCount = SampleCount
                };
                foreach (var point in _moisturePoints)
                {
                    // Points after the first two stop at the first one with non-positive moisture
                    // or voltage. For example, 12%/1.8 V, 20%/2.6 V, then 0%/0 V keeps two points.
                    if (curve.MoisturePoints.Count > 1 &&
                        (point.Moisture <= 0 || point.Voltage <= 0))
                    {
                        break;
                    }

                    curve.MoisturePoints.Add(point);
                }

                // Insert count is taken from the cached value, but the weight and volume settings
                // are queried from the device again before they are copied.
                curve.ChamberInsertsCount = H2.Commands.SystemSettings.InsertCount.Value;
                await H2.Commands.WeightSensor.FullChamberWeight.QueryAsync();
                curve.FullChamberWeight = H2.Commands.WeightSensor.FullChamberWeight.Value;
                await H2.Commands.WeightSensor.FullBucketWeight.QueryAsync();
                curve.FullBucketWeight = H2.Commands.WeightSensor.FullBucketWeight.Value;
                await H2.Commands.TestWeightSensor.CompensatedChamberVolume.QueryAsync();
                curve.EffectiveCupVolume = H2.Commands.TestWeightSensor.CompensatedChamberVolume.Value;

                curve.ConstituentOffsets.Clear();
                foreach (var valuePair in ConstituentOffsets)
                {
                    curve.ConstituentOffsets.Add(valuePair.Key, valuePair.Value);
                }

                MoistureCurve = curve;
            }
            else
            {
                MoistureCurve = null;
            }
            // Clearing the flag here means the next write acknowledgement is handled normally.
            _retrievingMoistureCurve = false;
        }

        /// <summary>
        /// An acknowledgement for pending sub-index 0x5 while the flag is set is marked handled and
        /// leaves the command pending. Any other acknowledgement clears the flag and completes
        /// through the base class.
        /// </summary>
        protected override void CompleteSdoWriteCommand(CanDataReceivedEventArgs args)
        {
            // this is on response to retrieving a curve - we have to ignore this ack.
            if (PendingSdoSubIndex == 0x5
                && args.Data.SubIndex == PendingSdoSubIndex
                && _retrievingMoistureCurve)
            {
                Logger.Debug("Received moisture curve transfer write acknowledgement");
                args.Handled = true;
            }
            else
            {
                _retrievingMoistureCurve = false;
                base.CompleteSdoWriteCommand(args);
            }
        }
    }
}

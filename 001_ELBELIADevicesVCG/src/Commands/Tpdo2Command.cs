/*
 * Receives TPDO2 plot data from a VCG device and passes each packet to a PlotDataHandler chosen by
 * its command index. The constructor registers the weight-related properties through AsDependency
 * against H2.Weight. It then builds the handler list and a dictionary keyed by each handler's
 * Command, and subscribes to CollectionEnabledChanged, which Dispose removes. When collection is
 * switched on, every handler in the dictionary is reset. The command only receives, so SendData
 * throws, and subclasses append handlers and rebuild the dictionary after this constructor has
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG.DeviceProperties;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class Tpdo2Command : H2VCGCommand<VCGDevice>, IDisposable, IGrainGageTypeMonitor
    {
        /// <summary>
        /// Routing table used by ProcessReply, Reset and Get(command). It must be rebuilt whenever
        /// _plotDataHandlers grows, or the new handlers are never reached.
        /// </summary>
        protected Dictionary<VCG.Tpdo2, PlotDataHandler> _handlers;

        /// <summary>
        /// Source list for _handlers and the object exposed through Handlers.
        /// </summary>
        protected List<PlotDataHandler> _plotDataHandlers;

        public DeviceProperty<bool> IsOverflowCycle { get; } =
            CreateProperty<bool>(new DevicePropertyMetadata(Properties.Resources.Tpdo2Command_IsOverflowCycle_Is_Overflow_Cycle));

        public DeviceProperty<bool> IsFlush { get; } =
            CreateProperty<bool>(new DevicePropertyMetadata(Properties.Resources.Tpdo2Command_IsFlush_Is_Flush));

        public DeviceProperty<bool> MinWeightNotSatisfied { get; } =
            CreateProperty<bool>(new DevicePropertyMetadata(Properties.Resources.Tpdo2Command_MinWeightNotSatisfied_Min_Weight_Unsatisfied));

        /// <summary>
        /// Property objects are taken from VCGProperties rather than created here, unlike the three
        /// flags above and RemainingWeight.
        /// </summary>
        public DeviceProperty<int> CPWEOP { get; } = VCGProperties.CPWEOP;

        /// <summary>
        /// RemainingWeight validates, formats and reports units through the weight data-source
        /// helpers of GrainGageDataUnits.
        /// </summary>
        public DeviceProperty<double> RemainingWeight { get; } =
            CreateProperty<double>(new DevicePropertyMetadata(Resource.RemainingWeight, true),
                           new DevicePropertyValueMetadata(GrainGageDataUnits.WeightDataSourceValidator,
                                                           GrainGageDataUnits.WeightDataSourceFormatter,
                                                           GrainGageDataUnits.WeightDataSourceUnits));

        public DeviceProperty<double> WeightTareCheck { get; } = VCGProperties.WeightTareCheck;

        public DeviceProperty<double> MoistureTareCheck { get; } = VCGProperties.MoistureTareCheck;

        public DeviceProperty<double> TestWeightTareCheck { get; } = VCGProperties.TestWeightTareCheck;

        public DeviceProperty<double> LoadCell1Volts { get; } = VCGProperties.LoadCell1Voltage;

        public DeviceProperty<double> LoadCell2Volts { get; } = VCGProperties.LoadCell2Voltage;

        public DeviceProperty<double> LoadCell3Volts { get; } = VCGProperties.LoadCell3Voltage;

        public DeviceProperty<double> LoadCell4Volts { get; } = VCGProperties.LoadCell4Voltage;

        public DeviceProperty<double> UncompensatedWeight { get; } = VCGProperties.UncompensatedWeight;

        public DeviceProperty<int> UPWEOP { get; } = VCGProperties.UPWEOP;

        public DeviceProperty<int> CTWEOP { get; } = VCGProperties.CTWEOP;

        public DeviceProperty<int> UTWEOP { get; } = VCGProperties.UTWEOP;

        public DeviceProperty<double> AbsoluteMoistureVolts { get; } = VCGProperties.AbsoluteMoistureVoltage;

        public DeviceProperty<double> OSCVoltage { get; } = VCGProperties.OSCVoltage;

        public DeviceProperty<double> OSCFrequency { get; } = VCGProperties.OSCFrequency;

        public DeviceProperty<double> BulkDensity { get; } = VCGProperties.BulkDensity;

        public DeviceProperty<double> ChamberWeight { get; } = VCGProperties.ChamberWeight;

        public DeviceProperty<double> ProbeTemperature { get; } = VCGProperties.ProbeTemperature;

        public DeviceProperty<double> MoistureVoltage { get; } = VCGProperties.MoistureVoltage;

        public DeviceProperty<double> EmSupplyVoltage { get; } = VCGProperties.EMSupplyVoltage;

        public DeviceProperty<double> QValuePw { get; } = VCGProperties.QValuePW;

        public DeviceProperty<double> QValueTw { get; } = VCGProperties.QValueTW;

        public DeviceProperty<int> AccelEop { get; } = VCGProperties.AccelEOP;

        public Tpdo2Command(VCGDevice vcgDevice)
            : base(H2VCGCommandKeys.Tpdo2, vcgDevice)
        {
            IsOverflowCycle.AsDependency(H2.Weight);
            IsFlush.AsDependency(H2.Weight);
            CPWEOP.AsDependency(H2.Weight);
            LoadCell1Volts.AsDependency(H2.Weight);
            LoadCell2Volts.AsDependency(H2.Weight);
            UPWEOP.AsDependency(H2.Weight);
            UncompensatedWeight.AsDependency(H2.Weight);
            RemainingWeight.AsDependency(H2.Weight);
            MinWeightNotSatisfied.AsDependency(H2.Weight);
            WeightTareCheck.AsDependency(H2.Weight);
            QValuePw.AsDependency(H2.Weight);
            AccelEop.AsDependency(H2.Weight);

            _plotDataHandlers = new List<PlotDataHandler>
                {
                    new PlotWeightDataHandler(H2),
                    new CycleWeightDataHandler(H2),
                    new SubCycleWeightData(H2),
                    new PlotTareCheckValues(H2),
                    new CycleLoadCellVoltages(H2),
                    new SubCycleLoadCellVoltages(H2),
                    new PlotUncompensatedWeightDataHandler(H2),
                    new CycleUncompensatedWeightDataHandler(H2),
                    new SubCycleUncompensatedWeightDataHandler(H2),
                    new CycleDependenciesHandler(H2),
                    new AdditionalCycleLoadCellVoltages(H2)
                };

            // ToDictionary throws ArgumentException if two handlers report the same Command.
            _handlers = _plotDataHandlers.ToDictionary(handler => handler.Command);
            Handlers = _plotDataHandlers;

            // Subscribed after the dictionary exists, since the callback resets through it.
            H2.CollectionEnabledChanged += WhenCollectionEnableChanges;
        }

        private void WhenCollectionEnableChanges(object sender, CollectionEnabledChangedArgs e)
        {
            // Only a switch to enabled resets; disabling does nothing here.
            if (e.NewValue)
            {
                Reset();
            }
        }

        public override void Reset()
        {
            // Iterates the dictionary, so in a subclass it also covers the handlers added when the
            // dictionary is rebuilt.
            foreach (var handler in _handlers)
            {
                handler.Value.Reset();
            }
        }

        public T Get<T>() where T : PlotDataHandler
        {
            // Returns the first handler of type T in dictionary order, or null when none matches.
            return _handlers.Values.OfType<T>().FirstOrDefault();
        }

        public PlotDataHandler Get(VCG.Tpdo2 command)
        {
            // Throws KeyNotFoundException for a command with no handler, unlike ProcessReply,
            // which only logs.
            return _handlers[command];
        }

        public IReadOnlyList<PlotDataHandler> Handlers { get; protected set; }

        /// <summary>
        /// The command is receive-only, so asking it for outgoing data throws.
        /// </summary>
        protected internal override CanData SendData => throw new InvalidOperationException();

        protected override CanCommandType Type => CanCommandType.Sdo;

        public override bool IsHandler => true;

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            if (args.Data.PacketType != PacketType.Tpdo2)
            {
                return;
            }

            var data = args.Data;
            // Bit 7 of the index is cleared before lookup, so 0x83 and 0x03 reach the same
            // handler.
            var command = (VCG.Tpdo2)(data.Index & ~0x80);

            // Packets for commands with no handler are logged at debug level and left unhandled.
            if (!_handlers.ContainsKey(command))
            {
                Logger.Debug($"Failed to find a handler to process {command}");
                return;
            }

            _handlers[command].ProcessReply(data);
            args.Handled = true;
        }

        public void Dispose()
        {
            // Removes the subscription made in the constructor so the gage no longer holds this
            // command through the event.
            H2.CollectionEnabledChanged -= WhenCollectionEnableChanges;
        }

        public void OnGrainGageTypeChanged(IVCGDevice gg, DevicePropertyChangedEventArgs<GrainGageType> e)
        {
            // Only a change to Generic adds these dependencies; other types leave LoadCell3Volts
            // and LoadCell4Volts as they are. The device is cast to IGrainMeasurer to reach its
            // WeightDataSource.
            if (e.NewValue == GrainGageType.Generic)
            {
                LoadCell3Volts.AsDependency(((IGrainMeasurer)gg).WeightDataSource);
                LoadCell4Volts.AsDependency(((IGrainMeasurer)gg).WeightDataSource);
            }
        }
    }
}

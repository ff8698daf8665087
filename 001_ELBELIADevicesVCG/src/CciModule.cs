/*
 * Presents the CCI board of a VCG device as a module of observable device properties, and turns
 * changes in its sub-sampler lock flags into collection-halt and warning events. The constructor
 * builds the command helper and the diagnostic grouping before it registers the properties,
 * because each registration is attached to that grouping. RaiseDevicePropertyChanged runs on each
 * property change: it logs the change and compares the old and new lock values.
 * RaiseCollectionHaltedChanged stores the halted state in CollectionHalted before it notifies
 * subscribers, so InvalidateCollectionHalt and later lock releases read the latest state.
 * OnGrainGageTypeChanged removes or re-adds two diagnostics as the gage type moves into or out of
 * Stationary and ELWS.
 */
using System;
using System.Linq.Expressions;

using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Devices.VCG.Properties;

namespace ELBELIA.Devices.VCG
{
    public class CciModule : VCGModule, IGrainGageTypeMonitor
    {
        public event EventHandler<CollectionHaltedEventArgs> CollectionHaltedChanged;
        public event EventHandler<WarningEventArgs> Warning;

        public CciModule(IVCGDevice device)
            : base(device, "CciModule")
        {
            // Created before RegisterProperties runs; SendRpdo1 reads its SendData and sends
            // through it.
            CciCommands = new CciCommands(this, device);
            // Must be set before RegisterProperties, because every property registered there is
            // attached to this grouping with AsDiagnostic; OnGrainGageTypeChanged reuses the same
            // grouping to remove or re-add diagnostics.
            DiagnosticGrouping = new DevicePropertyGrouping("System", "CCI");
            // Runs last in the constructor, so the command helper and grouping it depends on
            // already exist.
            RegisterProperties();
        }

        public CciCommands CciCommands
        {
            get;
        }

        public DevicePropertyGrouping DiagnosticGrouping
        {
            get;
        }

        public bool IsIdle
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
            }
        }

        public bool IsCycling
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
            }
        }

        public bool IsBottomGateClosed
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
            }
        }

        public bool IsTopGateClosed
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Holds the registration returned by RegisterProperty, so OnGrainGageTypeChanged can
        /// unregister and re-add this diagnostic when the gage type changes.
        /// </summary>
        public DeviceProperty IsTopGateClosedDeviceProperty
        {
            get; private set;
        }

        public bool IsFlushing
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
            }
        }

        public bool IsIsolationGateClosed
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
            }
        }

        public bool IsFlushCycleRequest
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
            }
        }

        public bool IsReadyToFill
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
            }
        }

        public bool IsChamberCalibrationInProgress
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
            }
        }

        public double ChamberVolume
        {
            get
            {
                return GetPropertyValue(() => ChamberVolume);
            }
            set
            {
                SetPropertyValue(() => ChamberVolume, value);
            }
        }

        /// <summary>
        /// Kept for the same reason as IsTopGateClosedDeviceProperty: OnGrainGageTypeChanged
        /// toggles this diagnostic by gage type.
        /// </summary>
        public DeviceProperty ChamberVolumeDeviceProperty
        {
            get; private set;
        }

        public double TripVolume
        {
            get
            {
                return GetPropertyValue(() => TripVolume);
            }
            set
            {
                SetPropertyValue(() => TripVolume, value);
            }
        }

        /// <summary>
        /// Cleared by SendRpdo1 once the flush-cycle request has been sent and its data passed
        /// through reply processing.
        /// </summary>
        public bool RemoteCycleStart
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// A change in this value, seen by RaiseDevicePropertyChanged, halts or resumes collection;
        /// InvalidateCollectionHalt also reads it.
        /// </summary>
        public bool LockWeighBucket
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Setting this only logs a message; clearing it can end a halt, but only when
        /// LockWeighBucket is also clear and CollectionHalted is set.
        /// </summary>
        public bool LockCycleStart
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Changes to this and to LastCciTpdo are the only ones RaiseDevicePropertyChanged does not
        /// log.
        /// </summary>
        public DateTime LastCciRpdo
        {
            get
            {
                return GetPropertyValue(() => LastCciRpdo);
            }
            set
            {
                SetPropertyValue(() => LastCciRpdo, value);
            }
        }

        public DateTime LastCciTpdo
        {
            get
            {
                return GetPropertyValue(() => LastCciTpdo);
            }
            set
            {
                SetPropertyValue(() => LastCciTpdo, value);
            }
        }

        public bool IsRightActive
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
            }
        }

        public override string DisplayName => "CCI";
        public override string ModuleName => "CCI";
        public byte Address => VCG.CCINodeId;

        protected override void RaiseDevicePropertyChanged(DevicePropertyChangedEventArgs e)
        {
            // Base handling runs first, before this module logs the change and evaluates the lock
            // flags.
            base.RaiseDevicePropertyChanged(e);
            // All four start false, so for any property other than the two locks the comparisons
            // below are equal and no halt event is raised.
            bool oldLockWeighBucket = false;
            bool newLockWeighBucket = false;
            bool oldLockCycleStart = false;
            bool newLockCycleStart = false;

            // Skips the two timestamp properties; every other change is logged with its old and
            // new values.
            if (e.Property.Name != nameof(LastCciTpdo) && e.Property.Name != nameof(LastCciRpdo))
                Logger.InfoFormatted("{0} changed from '{1}' to '{2}'", e.Property.Name, e.OldValue, e.NewValue);

            // Each event concerns one property, so at most one pair is filled; the other pair
            // stays false and false.
            if (e.Property.Name == nameof(LockWeighBucket))
            {
                oldLockWeighBucket = (bool)e.OldValue;
                newLockWeighBucket = (bool)e.NewValue;
            }
            else if (e.Property.Name == nameof(LockCycleStart))
            {
                oldLockCycleStart = (bool)e.OldValue;
                newLockCycleStart = (bool)e.NewValue;
            }

            // weigh bucket lock was invoked by the sub-sampler
            if (oldLockWeighBucket != newLockWeighBucket)
            {
                // Example: LockWeighBucket going from false to true raises a halt with a message
                // and then a warning; going from true to false raises a cleared halt with a null
                // message.
                if (newLockWeighBucket)
                {
                    Logger.InfoFormatted("Weigh bucket was locked by the sub-sampler");
                    // The halt is raised before the warning, so CollectionHalted is already true
                    // when warning subscribers run.
                    RaiseCollectionHaltedChanged(new CollectionHaltedEventArgs(Resources.CciModule_RaiseDevicePropertyChanged_Weigh_Bucket_locked_by_Sub_Sampler, true));
                    RaiseWarning(new WarningEventArgs(Resources.CciModule_RaiseDevicePropertyChanged_A_CAN_device_has_halted_the_GrainGage_evacuation__CCI__));
                }
                else
                {
                    Logger.InfoFormatted("Weigh bucket was unlocked by the sub-sampler");
                    RaiseCollectionHaltedChanged(new CollectionHaltedEventArgs(null, false));
                }
            }
            if (oldLockCycleStart != newLockCycleStart)
            {
                // Locking cycle start raises no halt event here; InvalidateCollectionHalt reports
                // that lock when it is called.
                if (newLockCycleStart)
                    Logger.InfoFormatted("Cycle start was locked by the sub-sampler");
                else
                {
                    Logger.InfoFormatted("Cycle was unlocked by the sub-sampler");

                    // Example: LockCycleStart going from true to false while LockWeighBucket is
                    // false and CollectionHalted is true raises a cleared halt; if LockWeighBucket
                    // is still true, nothing is raised.
                    if (!LockWeighBucket)
                    {
                        //lock was released, so report if there was an active halt from the sub-sampler
                        if (CollectionHalted)
                            RaiseCollectionHaltedChanged(new CollectionHaltedEventArgs(null, false));
                    }
                }
            }
        }

        /// <summary>
        /// Registers each property with a Resources label and value metadata: a yes/no formatter
        /// for the bools, a date formatter for the two timestamps and default metadata for the two
        /// volumes. Each property is added to DiagnosticGrouping.
        /// </summary>
        private void RegisterProperties()
        {
            // The returned property is stored so that OnGrainGageTypeChanged can toggle its
            // diagnostic later.
            IsTopGateClosedDeviceProperty = RegisterProperty(() => IsTopGateClosed,
                                            new DevicePropertyMetadata(Resources.CciModule_RegisterProperties_Top_Gate_Closed),
                                            new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                                            .AsDiagnostic(DiagnosticGrouping);
            RegisterProperty(() => IsIdle,
                            new DevicePropertyMetadata(Resources.CciModule_RegisterProperties_Idle),
                            new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                            .AsDiagnostic(DiagnosticGrouping);
            RegisterProperty(() => IsCycling,
                            new DevicePropertyMetadata(Resources.CciModule_RegisterProperties_Cycling),
                            new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                            .AsDiagnostic(DiagnosticGrouping);
            RegisterProperty(() => IsBottomGateClosed,
                            new DevicePropertyMetadata(Resources.CciModule_RegisterProperties_Bottom_Gate_Closed),
                            new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                            .AsDiagnostic(DiagnosticGrouping);
            RegisterProperty(() => IsFlushing,
                            new DevicePropertyMetadata(Resources.CciModule_RegisterProperties_Flushing),
                            new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                            .AsDiagnostic(DiagnosticGrouping);
            RegisterProperty(() => IsIsolationGateClosed,
                            new DevicePropertyMetadata(Resources.CciModule_RegisterProperties_Isolation_Gate_Closed),
                            new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                            .AsDiagnostic(DiagnosticGrouping);
            RegisterProperty(() => IsFlushCycleRequest,
                            new DevicePropertyMetadata(Resources.CciModule_RegisterProperties_Flush_cycle_Requested),
                            new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                            .AsDiagnostic(DiagnosticGrouping);
            RegisterProperty(() => IsReadyToFill,
                            new DevicePropertyMetadata(Resources.CciModule_RegisterProperties_Ready_to_Fill),
                            new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                            .AsDiagnostic(DiagnosticGrouping);
            ChamberVolumeDeviceProperty = RegisterProperty(() => ChamberVolume,
                                                           new DevicePropertyMetadata(Resources.CciModule_RegisterProperties_Chamber_Volume),
                                                           new DevicePropertyValueMetadata())
                                                           .AsDiagnostic(DiagnosticGrouping);
            RegisterProperty(() => TripVolume,
                            new DevicePropertyMetadata(Resources.CciModule_RegisterProperties_Trip_Volume),
                            new DevicePropertyValueMetadata())
                            .AsDiagnostic(DiagnosticGrouping);
            RegisterProperty(() => LastCciTpdo,
                            new DevicePropertyMetadata(Resources.CciModule_RegisterProperties_Last_CCI_TPDO,
                            Resources.CciModule_RegisterProperties_The_last_time_the_CCI_sent_a_TPDO, true),
                            new DevicePropertyValueMetadata(new DateValueFormatter()))
                            .AsDiagnostic(DiagnosticGrouping);
            RegisterProperty(() => RemoteCycleStart,
                            new DevicePropertyMetadata(Resources.CciModule_RegisterProperties_Remote_Cycle_Request, true),
                            new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                            .AsDiagnostic(DiagnosticGrouping);
            RegisterProperty(() => LockWeighBucket,
                            new DevicePropertyMetadata(Resources.CciModule_RegisterProperties_Weigh_Bucket_Lock, true),
                            new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                            .AsDiagnostic(DiagnosticGrouping);
            RegisterProperty(() => LockCycleStart,
                            new DevicePropertyMetadata(Resources.CciModule_RegisterProperties_Cycle_Start_Lock, true),
                            new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                            .AsDiagnostic(DiagnosticGrouping);
            RegisterProperty(() => LastCciRpdo,
                            new DevicePropertyMetadata(Resources.CciModule_RegisterProperties_Last_CCI_Command,
                            Resources.CciModule_RegisterProperties_The_last_time_the_CCI_received_an_RPDO, true),
                            new DevicePropertyValueMetadata(new DateValueFormatter()))
                            .AsDiagnostic(DiagnosticGrouping);
            RegisterProperty(() => IsChamberCalibrationInProgress,
                            new DevicePropertyMetadata(Resources.CciModule_RegisterProperties_Chamber_Calibration_In_Progress),
                            new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                            .AsDiagnostic(DiagnosticGrouping);
            RegisterProperty(() => IsRightActive, new DevicePropertyMetadata(Resources.CciModule_RegisterProperties_Is_Right_Active),
                            new DevicePropertyValueMetadata(new YesNoBooleanFormatter())).AsDiagnostic(DiagnosticGrouping);
        }

        /// <summary>
        /// Invokes Warning synchronously; with no subscribers nothing happens.
        /// </summary>
        public void RaiseWarning(WarningEventArgs warningEventArgs)
        {
            Warning?.Invoke(this, warningEventArgs);
        }

        /// <summary>
        /// An override that does not call this base version leaves CollectionHalted unchanged.
        /// </summary>
        protected virtual void RaiseCollectionHaltedChanged(CollectionHaltedEventArgs e)
        {
            // The state is updated before subscribers run, so a handler that reads
            // CollectionHalted sees the new value.
            CollectionHalted = e.IsHalted;
            CollectionHaltedChanged?.Invoke(this, e);
        }
        /// <summary>
        /// Starts false and is set only through RaiseCollectionHaltedChanged.
        /// </summary>
        public bool CollectionHalted
        {
            get; private set;
        }
        /// <summary>
        /// Returns true and raises a flush-locked halt when either lock is set; for example,
        /// LockCycleStart true with LockWeighBucket false gives true. With both locks clear it
        /// returns false, raises nothing and leaves any existing halt as it is.
        /// </summary>
        public bool InvalidateCollectionHalt()
        {
            if (LockCycleStart || LockWeighBucket)
            {
                Logger.Warn("The flush cycle start was prevented by the sub-sampler (CCI)");
                RaiseCollectionHaltedChanged(new CollectionHaltedEventArgs(Resources.CciModule_InvalidateCollectionHalt_Flush_cycle_locked_by_Sub_Sampler, true));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Exposes the IsEnabled setter to this assembly and to derived types.
        /// </summary>
        protected internal void SetEnabled(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// This method sends RTR CAN message to the CCI board which has a CAN Data
        /// request for RPDO1 buffer instructing the CCI to initiate a flush cycle
        /// and evacuate the sample.
        /// </summary>
        public void SendRpdo1()
        {
            // SendData is read before Send, and that same data is then passed to ProcessReply as
            // received CAN data, so the reply handling runs on what was just sent.
            var canData = CciCommands.SendData;
            CciCommands.Send();
            CciCommands.ProcessReply(new CanDataReceivedEventArgs(canData));
            // reset the `RemoteCycleStart` property. Flush cycle request processed.
            RemoteCycleStart = false;
        }

        /// <summary>
        /// Every gage type except Stationary and ELWS counts as supporting the extended CCI.
        /// Example: Stationary to another type re-adds the top gate and chamber volume diagnostics,
        /// and that type to ELWS removes them; Stationary to ELWS, or a change between two
        /// supporting types, does nothing.
        /// </summary>
        public void OnGrainGageTypeChanged(IVCGDevice gg, DevicePropertyChangedEventArgs<GrainGageType> e)
        {
            var oldSupportsExtendedCci = e.OldValue != GrainGageType.Stationary && e.OldValue != GrainGageType.ELWS;
            var newSupportsExtendedCci = e.NewValue != GrainGageType.Stationary && e.NewValue != GrainGageType.ELWS;
            if (oldSupportsExtendedCci && !newSupportsExtendedCci)
            {
                // Removes only the two diagnostics; the stored registrations remain, so
                // AsDiagnostic below can add them back.
                UnregisterDiagnostic(IsTopGateClosedDeviceProperty, DiagnosticGrouping);
                UnregisterDiagnostic(ChamberVolumeDeviceProperty, DiagnosticGrouping);
            }
            if (!oldSupportsExtendedCci && newSupportsExtendedCci)
            {
                IsTopGateClosedDeviceProperty.AsDiagnostic(DiagnosticGrouping);
                ChamberVolumeDeviceProperty.AsDiagnostic(DiagnosticGrouping);
            }
        }
    }
}

/*
 * Drives an emulator panel for the CCI module of the active grain gage. The constructor requires
 * the host's active plot collector to be an H2 grain gage. It then copies the module's status
 * flags into bindable properties and copies them again on every device property change. Commands
 * toggle the module's lock flags or pulse the remote cycle start, and each one calls SendRpdo1 to
 * transmit the new state. The trip command goes to the grain gage itself.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG;
using ELBELIA.Plugins.Hosting;

namespace ELBELIA.Devices.Plugin.H2.ViewModels
{
    internal class EcuEmulatorViewModel : ViewModelBase
    {
        private bool _isIdle;
        private bool _isCycling;
        private bool _isBottomGateClosed;
        private bool _isFlushing;
        private ICommand _remoteCycleCommand;
        private ICommand _lockWeighBucketCommand;
        private ICommand _lockCycleCommand;
        private ICommand _softwareTrippedCycleCommand;
        private readonly CciModule _cci;
        private bool _isRemoteCycleRequested;
        private bool _isTopGateClosed;
        private readonly IH2GrainGage _grainGage;

        public EcuEmulatorViewModel(IPluginHost pluginHost)
        {
            // The cast yields null for any other collector type, and nothing here works without
            // the gage, so construction fails early.
            _grainGage = pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface as IH2GrainGage;
            if (_grainGage == null)
                throw new InvalidOperationException("Unsupported GrainGage type.");
            _cci = _grainGage.CciModule;

            _cci.DevicePropertyChanged += OnPropertyChanged;
            InvalidateEmulator();
        }

        private void OnPropertyChanged(object sender, DevicePropertyChangedEventArgs e)
        {
            InvalidateEmulator();
        }

        /// <summary>
        /// Copies all six status flags; Set raises PropertyChanged only for values that actually
        /// differ.
        /// </summary>
        private void InvalidateEmulator()
        {
            IsIdle = _cci.IsIdle;
            IsCycling = _cci.IsCycling;
            IsBottomGateClosed = _cci.IsBottomGateClosed;
            IsTopGateClosed = _cci.IsTopGateClosed;
            IsFlushing = _cci.IsFlushing;
            IsRemoteCycleRequested = _cci.RemoteCycleStart;
        }

        public bool IsIdle
        {
            get { return _isIdle; }
            set { Set(ref _isIdle, value); }
        }

        public bool IsCycling
        {
            get { return _isCycling; }
            set { Set(ref _isCycling, value); }
        }

        public bool IsBottomGateClosed
        {
            get { return _isBottomGateClosed; }
            set { Set(ref _isBottomGateClosed, value); }
        }

        public bool IsTopGateClosed
        {
            get { return _isTopGateClosed; }
            set { Set(ref _isTopGateClosed, value); }
        }

        public bool IsFlushing
        {
            get { return _isFlushing; }
            set { Set(ref _isFlushing, value); }
        }

        /// <summary>
        /// Each command is created on first access and cached in its field.
        /// </summary>
        public ICommand RemoteCycleCommand => _remoteCycleCommand ?? (_remoteCycleCommand = new RelayCommand(SendRemoteCycle));

        public ICommand LockWeighBucketCommand => _lockWeighBucketCommand ?? (_lockWeighBucketCommand = new RelayCommand(LockWeighBucket));

        public ICommand SimulateTrippedCycle => _softwareTrippedCycleCommand ?? (_softwareTrippedCycleCommand = new RelayCommand(SendSoftwareTrippedCycle));

        private void LockWeighBucket()
        {
            // Flips the lock state the module currently holds, so each press toggles it rather
            // than setting it.
            _cci.LockWeighBucket = !_cci.LockWeighBucket;
            _cci.SendRpdo1();
        }

        public ICommand LockCycleCommand => _lockCycleCommand ?? (_lockCycleCommand = new RelayCommand(LockCycleStart));

        public bool IsRemoteCycleRequested
        {
            get { return _isRemoteCycleRequested; }
            set { Set(ref _isRemoteCycleRequested, value); }
        }

        /// <summary>
        /// Same toggle-then-transmit pattern as LockWeighBucket, for the cycle start lock.
        /// </summary>
        private void LockCycleStart()
        {
            _cci.LockCycleStart = !_cci.LockCycleStart;
            _cci.SendRpdo1();
        }

        /// <summary>
        /// Sends a pulse: the start flag is set true and transmitted, then set false and
        /// transmitted again, so the module is not left requesting a cycle. Refreshing between the
        /// sends keeps the bound properties in step with each state.
        /// </summary>
        private void SendRemoteCycle()
        {
            _cci.RemoteCycleStart = true;
            InvalidateEmulator();
            _cci.SendRpdo1();
            _cci.RemoteCycleStart = false;
            InvalidateEmulator();
            _cci.SendRpdo1();
        }

        private void SendSoftwareTrippedCycle()
        {
            // Unlike the other commands, this does not change the CCI flags or call SendRpdo1.
            _grainGage.RunTripCycle();
        }
    }
}

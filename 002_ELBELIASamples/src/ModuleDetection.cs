/*
 * Finds modules on a CAN bus. It takes a port, broadcasts two detect packets, then gathers replies
 * into a table keyed by sender address until every known module has reported enough or the timeout
 * passes. Replies arrive through port events and update entries under a shared lock, then signal
 * an auto-reset event that the waiting loop wakes on. A module's view model is built and passed to
 * the callback once its entry is complete, and entries still incomplete at the end are reported
 * late. The result is every module's view model ordered by address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using ELBELIA.Devices;
using ELBELIA.Samples.ViewModel;
using ELBELIA.Samples.Interfaces;
using JS.Common;

namespace ELBELIA.Samples
{
    public static class ModuleDetection
    {
        /// <summary>
        /// Each call creates a fresh detector, so module tables and events are never shared between
        /// detection runs.
        /// </summary>
        public static async Task<ModuleViewModel[]> DetectModulesAsync(ICanPortManager portManager, Action<ModuleViewModel> detectionCallback, IViewHelper viewHelper, OpenFileDialog firmwareDialog, IDeviceLogger logger)
        {
            var d = new ModuleDetector(portManager, detectionCallback, viewHelper, firmwareDialog, logger);

            return await d.DetectAsync();
        }

        /// <summary>
        /// Holds the state for a single detection run. _can is set only while DetectAsync holds the
        /// port.
        /// </summary>
        private class ModuleDetector
        {
            private readonly Action<ModuleViewModel> _detectionCallback;
            private readonly IViewHelper _viewHelper;
            private readonly IDeviceLogger _logger;
            /// <summary>
            /// Keyed by sender address. An entry is created on the first packet or conflict error
            /// from that address.
            /// </summary>
            private readonly Dictionary<byte, ModuleInfo> _modules;
            /// <summary>
            /// Set after each processed packet so the wait loop re-checks whether all modules are
            /// complete.
            /// </summary>
            private readonly AutoResetEventAsync _moduleUpdatedEvent;

            private readonly ICanPortManager _portManager;
            private readonly OpenFileDialog _firmwareDialog;
            /// <summary>
            /// Guards _modules and the ModuleInfo fields, which are touched both by port event
            /// handlers and by DetectAsync.
            /// </summary>
            private readonly object _sync = new object();

            private ICanPort _can;

            public ModuleDetector(ICanPortManager portManager, Action<ModuleViewModel> detectionCallback, IViewHelper viewHelper, OpenFileDialog firmwareDialog, IDeviceLogger logger)
            {
                _logger = logger;
                _firmwareDialog = firmwareDialog;
                _modules = new Dictionary<byte, ModuleInfo>();
                _moduleUpdatedEvent = new AutoResetEventAsync(false);
                _portManager = portManager;
                _detectionCallback = detectionCallback;
                _viewHelper = viewHelper;
            }

            /// <summary>
            /// The timeout is in milliseconds. The two broadcasts take about 500 ms, and then
            /// detection waits up to the timeout for replies.
            /// </summary>
            public async Task<ModuleViewModel[]> DetectAsync(int timeout = 3000)
            {
                try
                {
                    // Disposing the handle at the end of the using block releases the port, after
                    // the finally block below has detached the handlers.
                    using (var canHandle = await _portManager.GetPortAsync())
                    {
                        _can = canHandle.Port;
                        // Handlers are attached before any detect packet is written so that early
                        // replies are not lost.
                        _can.CanDataReceived += ProcessPacket;
                        _can.CanErrorReceived += HandleCanError;

                        var detectPackets = new[]
                        {
                            new CanData(0x09, 1, 0, 0xFF, null),
                            new CanData(0x0B, 2, 0, 0xFF, 0xFF)
                        };

                        foreach (var packet in detectPackets)
                        {
                            _can.Write(packet);
                            // Pauses 250 ms after each broadcast.
                            await Task.Delay(250);
                        }

                        await AwaitDetectionAsync(timeout);

                        List<KeyValuePair<byte, ModuleInfo>> late;
                        // Marks the late modules inside the lock so a packet processed at the same
                        // moment cannot invoke the callback for them a second time. The callbacks
                        // themselves run outside the lock.
                        lock (_sync)
                        {
                            late = _modules.Where(m => !m.Value.DetectionCallbackInvoked).ToList();
                            late.ForEach(m => m.Value.DetectionCallbackInvoked = true);
                        }

                        foreach (var missing in late)
                        {
                            _logger.Debug($"Late invoking detection callback for {missing.Value.Address:X}.");
                            // A late module may still lack its serial or version. Its view model
                            // is built from whatever has been gathered.
                            missing.Value.ViewModel = CreateViewModel(missing.Value);
                            _detectionCallback?.Invoke(missing.Value.ViewModel);
                        }

                        lock (_sync)
                        {
                            // By now every entry has a ViewModel, set either in ProcessPacket or
                            // in the late pass above.
                            return _modules.Values.OrderBy(m => m.Address).Select(m => m.ViewModel).ToArray();
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("Failed to detect modules.", e);
                    // The exception is logged and rethrown. The finally block still detaches the
                    // handlers.
                    throw;
                }
                finally
                {
                    // _can is still null if GetPortAsync failed, and in that case there is nothing
                    // to detach.
                    if (_can != null)
                    {
                        _can.CanDataReceived -= ProcessPacket;
                        _can.CanErrorReceived -= HandleCanError;
                        _can = null;
                    }
                }
            }

            /// <summary>
            /// Only an InvalidPacket error whose message contains "Multiple Modules with ID"
            /// matters here. It marks the sender's entry as conflicting and creates the entry if
            /// needed, so that sender also appears in the result.
            /// </summary>
            private void HandleCanError(object sender, CanErrorReceivedEventArgs e)
            {
                if (e.Error == CanError.InvalidPacket)
                {
                    if (e.Exception.Message.Contains("Multiple Modules with ID"))
                    {
                        lock (_sync)
                        {
                            var module = GetOrCreateModuleInfo(e.Sender);
                            module.AddressConflict = true;
                        }
                    }
                }
            }

            /// <summary>
            /// Never ends before 1 s. After that it ends as soon as every entry reports HasAll, or
            /// when the timeout passes. With no entries, All is true, so detection with no replies
            /// ends at 1 s.
            /// </summary>
            private async Task AwaitDetectionAsync(int timeout)
            {
                var timer = Stopwatch.StartNew();

                while (timer.ElapsedMilliseconds < timeout)
                {
                    /*
                     * Only short-circuit out of detection after 1s has elapsed.
                     * This is to give new hardware a chance to wake up and be detected.
                     */
                    if (timer.ElapsedMilliseconds >= 1000)
                    {
                        lock (_sync)
                        {
                            if (_modules.Values.All(m => m.HasAll))
                            {
                                return;
                            }
                        }
                    }

                    // Waits only for the remaining time and wakes early on each Set. For example,
                    // with timeout 3000 and 1200 ms elapsed, it waits at most 1800 ms. Math.Max
                    // keeps the wait at least 1 ms if the elapsed time has overshot.
                    await _moduleUpdatedEvent.WaitAsync(TimeSpan.FromMilliseconds(Math.Max(1, timeout - timer.ElapsedMilliseconds)));
                }
            }

            /// <summary>
            /// Callers must hold _sync, because the dictionary is not synchronised here.
            /// </summary>
            private ModuleInfo GetOrCreateModuleInfo(byte address)
            {
                if (!_modules.ContainsKey(address))
                {
                    var m = new ModuleInfo(address);
                    _modules.Add(address, m);
                    return m;
                }
                return _modules[address];
            }

            /// <summary>
            /// Runs for every frame received on the port during detection. It updates the sender's
            /// entry, fires the callback once the entry is complete, and always signals the wait
            /// loop.
            /// </summary>
            private void ProcessPacket(object sender, CanDataReceivedEventArgs args)
            {
                var address = args.Data.Sender;
                // Frames from these four sender addresses are ignored entirely and create no
                // entry.
                if (address == 0x32 ||
                    address == 0x33 ||
                    address == 0x3A ||
                    address == 0x3B)
                {
                    return;
                }

                // Tpdo4 frames with index 0x80 are dropped. Other Tpdo4 frames still update state
                // but are not logged.
                if (args.Data.PacketType == PacketType.Tpdo4 && args.Data.Index == 0x80)
                {
                    return;
                }

                if (args.Data.PacketType != PacketType.Tpdo4)
                {
                    _logger.Debug($"Got detect response: {args.Data}.");
                }

                ModuleViewModel createdModel = null;
                lock (_sync)
                {
                // On the first frame from an unknown address, an SDO read of 0x3001 subindex 2 is
                // sent to it. The reply is handled by the SdoResponse branch below, which sets
                // PatchVersion.
                if (!_modules.ContainsKey(address))
                {
                    /*
                     * Send a request to the module to verify it knows about this module.
                     * This prevents:
                     * 
                     * Test | Somehow a module is cross-wired to another and interfering so
                     *      | we'll check to see if there are modules we're not talking to.
                     */
                    var request = CanData.CreateSdoRequest(false, 0x3001, 2, new byte[0], address);
                    _can.Write(request);
                }

                var data = args.Data;
                var module = GetOrCreateModuleInfo(address);
                // Clearing bit 0x80 makes 0x8B and 0x0B both count as 0x0B.
                var messageId = data.CommandId & ~0x80;

                if (messageId == 0x0B)
                {
                    // Drops 0xFF padding bytes, decodes the rest as UTF-8, then trims NUL
                    // characters and whitespace.
                    var chars = data.Data.Where(b => b != 0xFF).ToArray();
                    var serial = System.Text.Encoding.UTF8.GetString(chars, 0, chars.Length).Trim((char)0).Trim();

                    // If a second, different serial arrives for an address that already has one,
                    // the address is marked as conflicting. The newest serial is kept either way.
                    if (!string.IsNullOrWhiteSpace(module.SerialNumber))
                    {
                        if (serial != module.SerialNumber)
                        {
                            module.AddressConflict = true;
                        }
                    }

                    module.SerialNumber = serial;
                }
                else if (messageId == 0x09)
                {
                    // Needs at least 4 data bytes. Bytes 1 and 2 become major.minor, so data [x,
                    // 7, 2, y] gives version 7.2.
                    if (args.Data.Data.Length >= 4)
                    {
                        module.InBootLoader = false;
                        module.FirmwareVersion = new Version(args.Data.Data[1], args.Data.Data[2]);
                    }
                }
                else if (args.Data.PacketType == PacketType.SdoResponse &&
                         args.Data.Index == 0x3001 &&
                         args.Data.SubIndex == 2 &&
                         args.Data.CommandSpecifier == CanOpenSdoCommandSpecifiers.ReadResponse)
                {
                    module.InBootLoader = false;
                    module.PatchVersion = args.Data.Data[0];
                }
                else if (messageId == 0x03)
                {
                    // A message id of 0x03 marks the module as being in its boot loader.
                    module.InBootLoader = true;
                }

                // The flag, set inside the lock, ensures the callback fires at most once per
                // module.
                if (module.HasAll && !module.DetectionCallbackInvoked)
                {
                    module.ViewModel = CreateViewModel(module);
                    module.DetectionCallbackInvoked = true;
                    createdModel = module.ViewModel;
                }
                }

                // The callback runs outside the lock so handler code cannot block other packets.
                if (createdModel != null)
                {
                    _logger.Debug($"Invoking detection callback for {address:X}.");
                    _detectionCallback?.Invoke(createdModel);
                }

                // Signalled even when the frame changed nothing, so the wait loop re-evaluates.
                _moduleUpdatedEvent.Set();
            }

            /// <summary>
            /// An address whose high nibble is 3 gets a DSP view model. For example, 0x35 &amp;
            /// 0xF0 = 0x30 picks DSP, while 0x41 gives 0x40 and a plain module view model.
            /// </summary>
            private ModuleViewModel CreateViewModel(ModuleInfo info)
            {
                ModuleViewModel viewModel;

                if ((info.Address & 0xF0) == 0x30)
                {
                    viewModel = new DspModuleViewModel(new DspInterface(info.Address, _portManager, _logger) { Serial = info.SerialNumber }, _viewHelper, _firmwareDialog, _logger);
                }
                else
                {
                    viewModel = new ModuleViewModel(new ModuleInterface(info.Address, _portManager, _logger) { Serial = info.SerialNumber }, _viewHelper, _firmwareDialog, _logger);
                }

                viewModel.AddressConflict = info.AddressConflict;
                viewModel.InBootLoader = info.InBootLoader;
                // The patch number becomes the third version part, so firmware 7.2 with patch 5
                // gives 7.2.5. Without a patch or firmware version, FirmwareVersion is used as is,
                // possibly null.
                viewModel.FirmwareVersion = info.PatchVersion.HasValue && info.FirmwareVersion != null ? new Version(info.FirmwareVersion.Major, info.FirmwareVersion.Minor, info.PatchVersion.Value) : info.FirmwareVersion;
                viewModel.Serial = info.SerialNumber;
                return viewModel;
            }

            private class ModuleInfo
            {
                public ModuleInfo(byte address)
                {
                    Address = address;
                }

                public byte Address { get; }

                public bool AddressConflict { get; set; }

                public Version FirmwareVersion { get; set; }

                public byte? PatchVersion { get; set; }

                /// <summary>
                /// An entry is complete with a serial and a firmware version, plus a patch number
                /// when the major version is 7 or higher. For example, serial "A1" with 6.4 is
                /// complete, while 7.0 also needs a patch. Otherwise an entry in the boot loader
                /// still counts as complete.
                /// </summary>
                public bool HasAll
                {
                    get
                    {
                        if (!string.IsNullOrEmpty(SerialNumber) &&
                            FirmwareVersion != null &&
                            ((FirmwareVersion?.Major >= 7 && PatchVersion != null) || FirmwareVersion?.Major < 7))
                        {
                            return true;
                        }
                        return InBootLoader;
                    }
                }

                public bool InBootLoader { get; set; }

                public string SerialNumber { get; set; }

                public ModuleViewModel ViewModel { get; set; }

                public bool DetectionCallbackInvoked { get; set; }
            }
        }
    }
}

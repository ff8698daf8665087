/*
 * Emulates a SCiO device host offline: it answers each API request with fixed connection details
 * or values derived from a small in-memory table of crops. The constructor fills that table and
 * picks an active crop; SetCrop changes it, and Scan, GetCrop, GetModels and SetCrop read it.
 * Scan, Connect and SelfTest wait one second before answering, while the other calls return
 * already completed tasks. The only other shared state is the data-sync flag, which DataSync
 * writes and Status reads back.
 */
namespace ELBELIA.Devices.VCG.Emulator.H3
{
    using ELBELIA.Devices.Scio;
    using ELBELIA.Devices.Scio.Api;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Implements an emulated SCiO API host for offline use.
    /// </summary>
    public class EmulatedScioApiClient : IScioApiClient
    {
        private const string DeviceId = "SCIOEMU";
        /// <summary>
        /// Maps each crop name to the constituents a scan reports for it. The table is filled once
        /// by RegisterEmulatedCrops, and the same Constituent instances appear in several crops'
        /// arrays.
        /// </summary>
        private readonly Dictionary<string, Constituent[]> _crops;
        /// <summary>
        /// Always holds a key stored in _crops, once the constructor has at least one crop to pick.
        /// Scan, GetCrop and SetCrop index _crops with it and would throw KeyNotFoundException if
        /// it were not a key.
        /// </summary>
        private string _activeCrop;
        /// <summary>
        /// Starts enabled, so Status reports sync as on until DataSync is called with false.
        /// </summary>
        private bool _dataSyncEnabled = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="EmulatedScioApiClient"/> class.
        /// </summary>
        public EmulatedScioApiClient()
        {
            _crops = new Dictionary<string, Constituent[]>();
            RegisterEmulatedCrops();
            // Takes the first key the dictionary enumerates. Since entries are only added and
            // never removed, that is the first crop RegisterEmulatedCrops adds. The empty-string
            // fallback applies only when no crop is registered.
            _activeCrop = _crops.Keys.FirstOrDefault() ?? string.Empty;
        }

        /// <inheritdoc />
        public async Task<ScanResponse> Scan(
            string plotId,
            string[] plotIdFields,
            double? latitude,
            double? longitude,
            string grainGageId)
        {
            // Simulate scanning delay:
            await Task.Delay(1000);
            // Each call makes a new Random for the scan id and all of that scan's constituent
            // values.
            var rand = new Random();
            // Results has one entry per constituent of the active crop, drawn uniformly from
            // [LowValue, HighValue). For moisture (8 to 12), a draw of 0.25 gives 8 + 0.25 × 4 =
            // 9.
            return new ScanResponse
            {
                CropName = _activeCrop,
                PlotId = plotId,
                ScanId = rand.Next().ToString(),
                Results = _crops[_activeCrop].ToDictionary(
                    c => c.Name,
                    c => (double?)(rand.NextDouble() * (c.HighValue - c.LowValue) + c.LowValue)),
                Temperature = 20,
            };
        }

        /// <inheritdoc />
        public async Task<ConnectResponse> Connect()
        {
            await Task.Delay(1000);
            return new ConnectResponse
                   {
                       DeviceId = DeviceId,
                       ScioIsConnected = true,
                       Temperature = 20,
                   };
        }

        /// <inheritdoc />
        public Task<DataSyncResponse> DataSync(bool enable)
        {
            // Stored so that later Status calls report the same setting.
            _dataSyncEnabled = enable;
            return Task.FromResult(
                new DataSyncResponse { Enabled = enable, TaskName = "ScioCloudSync" });
        }

        /// <inheritdoc />
        public Task<ExportScanResponse> ExportScans()
        {
            return Task.FromResult(
                new ExportScanResponse { ZipPath = @"C:\Some\Fake\Path.zip" });
        }

        /// <inheritdoc />
        public Task<IsConnectedResponse> IsConnected()
        {
            return Task.FromResult(
                new IsConnectedResponse
                {
                    DeviceId = DeviceId,
                    Port = string.Empty,
                    ScioIsConnected = true
                });
        }

        /// <inheritdoc />
        public Task<StatusResponse> Status()
        {
            // Apart from the flag set by DataSync, these values are fixed, and LastDataSync is
            // always one minute before the call.
            var response = new StatusResponse
                           {
                               DeviceId = DeviceId,
                               Port = string.Empty,
                               ScioIsConnected = true,
                               Temperature = 20,
                               DataSyncEnabled = _dataSyncEnabled,
                               LastDataSync = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd hh:mm:ss")
                           };

            return Task.FromResult(response);
        }

        /// <inheritdoc />
        public Task<CodeVersionResponse> GetCodeVersion()
        {
            // Emulate actual SCiO API firmware version:
            return Task.FromResult(
                new CodeVersionResponse
                {
                    Version = "v1.010.010.05"
                });
        }

        /// <inheritdoc />
        public Task<GetCropResponse> GetCrop()
        {
            return Task.FromResult(new GetCropResponse
                                   {
                                       CropName = _activeCrop,
                                       Models = _crops[_activeCrop].Select(m => m.Name).ToArray()
                                   });
        }

        /// <inheritdoc />
        public Task<SetCropResponse> SetCrop(string crop)
        {
            // The name matches a registered crop regardless of case, and the registered spelling
            // replaces the argument, so "corn" becomes "Corn" in both the active crop and the
            // response. The method is not async, so an unknown name throws ArgumentException
            // directly to the caller rather than returning a faulted task.
            crop = _crops.Keys.FirstOrDefault(
                       c => c.Equals(crop, StringComparison.InvariantCultureIgnoreCase)) ??
                   throw new ArgumentException("Non-existent crop.");
            // Only set after the lookup succeeds, so a failed SetCrop leaves the previous active
            // crop in place.
            _activeCrop = crop;
            return Task.FromResult(
                new SetCropResponse
                {
                    CropName = crop,
                    Models = _crops[_activeCrop].Select(m => m.Name).ToList()
                });
        }

        /// <inheritdoc />
        public Task<GetModelsResponse> GetModels(bool allowCached = true)
        {
            return Task.FromResult(new GetModelsResponse
                                   {
                                       CurrentCrop = _activeCrop,
                                       Crops = _crops.Select(
                                           c => new GetModelsResponse.CropInfo
                                                {
                                                    CropName = c.Key,
                                                    UpdatedAt = "2022-06-22",
                                                    Models = c.Value.Select(m => m.Name).ToArray()
                                                }).ToArray(),
                                       LicenseExpiredAt = DateTime.Now.AddYears(1).ToString("yyyy-MM-dd")
                                   });
        }

        /// <inheritdoc />
        public async Task<SelfTestResponse> SelfTest()
        {
            await Task.Delay(1000);
            return new SelfTestResponse { IsValid = true };
        }

        /// <inheritdoc />
        public Task<SetPortResponse> SetPort(string serialPort)
        {
            // Port number is ignored.
            return Task.FromResult(
                new SetPortResponse
                {
                    DeviceId = DeviceId,
                    ScioIsConnected = true,
                    Temperature = 20
                });
        }

        /// <summary>
        /// Registers the crops supported by the emulator, along with constituent values for that crop.
        /// </summary>
        private void RegisterEmulatedCrops()
        {
            // Each constituent gives the lower and upper bounds Scan uses for its random values.
            var moisture = new Constituent("moisture", 8, 12);
            var oil = new Constituent("oil", 3, 7);
            var protein = new Constituent("protein", 10, 15);
            var nitrogen = new Constituent("nitrogen", 1, 2);

            // The order of these additions decides which crop the constructor makes active first.
            // A duplicate name would make Add throw ArgumentException.
            _crops.Add("Soybean", new[] { moisture, oil, protein });
            _crops.Add("Corn", new[] { moisture });
            _crops.Add("Barley", new[] { moisture, nitrogen });
            _crops.Add("Wheat", new[] { moisture, protein });
        }

        /// <summary>
        /// Represents a crop constituent, with an expected range for the values.
        /// </summary>
        private class Constituent
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Constituent"/> class.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="lowValue">The low value.</param>
            /// <param name="highValue">The high value.</param>
            public Constituent(string name, double lowValue, double highValue)
            {
                Name = name;
                LowValue = lowValue;
                HighValue = highValue;
            }

            public string Name { get; set; }

            public double LowValue { get; set; }

            public double HighValue { get; set; }
        }
    }
}

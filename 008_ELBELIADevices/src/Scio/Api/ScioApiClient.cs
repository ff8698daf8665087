/*
 * Wraps each operation of the local SCiO service in one HTTP call. Each public method picks a
 * relative path and, for POSTs, an anonymous object whose member names become the JSON keys. Every
 * call then goes through Send, which reads the reply, turns failures into ScioDeviceException and
 * deserializes the JSON into the response type. GetModels also raises ScioLicenseExpiredException
 * when the reported licence date has passed. One HttpClient serves every call for the client's
 * lifetime.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ELBELIA.Devices.Scio.Api
{
    /// <summary>
    /// Talks JSON over HTTP to the SCiO service on this machine.
    /// </summary>
    public class ScioApiClient : IScioApiClient
    {
        public const string DefaultBaseAddress = "http://127.0.0.1:8000/";
        private readonly HttpClient _http;
        private readonly IDeviceLogger _logger;

        public ScioApiClient(IDeviceLogger logger, string baseAddress = DefaultBaseAddress)
        {
            _logger = logger;
            // Request paths have no leading slash, so they resolve relative to this base address;
            // a base without a trailing slash would lose its last segment.
            _http = new HttpClient { BaseAddress = new Uri(baseAddress), Timeout = TimeSpan.FromMinutes(2) };
        }

        /// <summary>
        /// Newtonsoft includes null members by default, so a missing latitude or grain gage id is
        /// sent as a JSON null.
        /// </summary>
        public Task<ScanResponse> Scan(string plotId, string[] plotIdFields, double? latitude, double? longitude, string grainGageId)
            => Post<ScanResponse>("scan", new { plot_id = plotId, plot_id_fields = plotIdFields, latitude, longitude, grain_gage_id = grainGageId });

        public Task<ConnectResponse> Connect() => Post<ConnectResponse>("connect", null);

        public Task<DataSyncResponse> DataSync(bool enable) => Post<DataSyncResponse>("data_sync", new { enabled = enable });

        public Task<ExportScanResponse> ExportScans() => Post<ExportScanResponse>("export_scans", null);

        public Task<IsConnectedResponse> IsConnected() => Get<IsConnectedResponse>("is_connected");

        public Task<StatusResponse> Status() => Get<StatusResponse>("status");

        public Task<CodeVersionResponse> GetCodeVersion() => Get<CodeVersionResponse>("code_version");

        public Task<GetCropResponse> GetCrop() => Get<GetCropResponse>("crop");

        public Task<SetCropResponse> SetCrop(string crop) => Post<SetCropResponse>("crop", new { crop_name = crop });

        public async Task<GetModelsResponse> GetModels(bool allowCached = true)
        {
            // The flag is written in lowercase; for example, allowCached false gives
            // models?allow_cached=false.
            var response = await Get<GetModelsResponse>("models?allow_cached=" + (allowCached ? "true" : "false"));
            // Only a value that parses exactly as yyyy-MM-dd and lies before today throws. An
            // expiry of today, a missing value or any other format lets the response through.
            if (DateTime.TryParseExact(response.LicenseExpiredAt, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var expiry)
                && expiry < DateTime.Today)
            {
                throw new ScioLicenseExpiredException(expiry);
            }

            return response;
        }

        public Task<SelfTestResponse> SelfTest() => Post<SelfTestResponse>("self_test", null);

        public Task<SetPortResponse> SetPort(string serialPort) => Post<SetPortResponse>("port", new { port = serialPort });

        private Task<T> Get<T>(string path) => Send<T>(new HttpRequestMessage(HttpMethod.Get, path));

        private Task<T> Post<T>(string path, object body)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path);
            // A null body sends the POST with no content.
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return Send<T>(request);
        }

        private async Task<T> Send<T>(HttpRequestMessage request)
        {
            string json;
            try
            {
                using (var response = await _http.SendAsync(request).ConfigureAwait(false))
                {
                    // The body is read before the status check, so a failure message carries the
                    // service's own reply.
                    json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        throw new ScioDeviceException($"SCiO service {request.RequestUri} answered {(int)response.StatusCode}: {json}");
                }
            }
            catch (HttpRequestException ex)
            {
                // Only HttpRequestException is logged and wrapped here. The ScioDeviceException
                // for a non-success status, and any other exception, pass through as thrown.
                _logger?.Error($"SCiO service request {request.RequestUri} failed", ex);
                throw new ScioDeviceException("The SCiO service could not be reached", ex);
            }

            // Deserialization runs outside the try, so a JSON error surfaces as Newtonsoft's own
            // exception.
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}

/*
 * Plain data classes that Newtonsoft fills from the SCiO service's JSON replies, with each
 * property mapped to its snake_case key by JsonProperty. Nullable numbers and flags stay null when
 * a key is absent or null, while plain bool properties fall back to false. SetPortResponse and
 * StatusResponse inherit the keys of ConnectResponse and IsConnectedResponse, so one reply shape
 * serves related endpoints.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ELBELIA.Devices.Scio.Api
{
    public class ScanResponse
    {
        [JsonProperty("crop_name")] public string CropName { get; set; }
        [JsonProperty("plot_id")] public string PlotId { get; set; }
        [JsonProperty("scan_id")] public string ScanId { get; set; }
        /// <summary>
        /// Each result name maps to a nullable value, so a JSON null for one constituent does not
        /// fail the whole reply.
        /// </summary>
        [JsonProperty("results")] public Dictionary<string, double?> Results { get; set; }
        [JsonProperty("temperature")] public double? Temperature { get; set; }
        /// <summary>
        /// Scan errors arrive as one string, not a list; ScioScanResultException exists for scans
        /// whose result holds errors.
        /// </summary>
        [JsonProperty("errors")] public string Errors { get; set; }
    }

    public class ConnectResponse
    {
        [JsonProperty("device_id")] public string DeviceId { get; set; }
        [JsonProperty("scio_is_connected")] public bool ScioIsConnected { get; set; }
        [JsonProperty("temperature")] public double? Temperature { get; set; }
        [JsonProperty("error_message")] public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Adds no keys, so the port call is read with exactly the connect reply's shape.
    /// </summary>
    public class SetPortResponse : ConnectResponse
    {
    }

    public class IsConnectedResponse
    {
        [JsonProperty("device_id")] public string DeviceId { get; set; }
        [JsonProperty("port")] public string Port { get; set; }
        [JsonProperty("scio_is_connected")] public bool ScioIsConnected { get; set; }
    }

    /// <summary>
    /// Adds temperature and data sync details to the keys of the connection check.
    /// </summary>
    public class StatusResponse : IsConnectedResponse
    {
        [JsonProperty("temperature")] public double? Temperature { get; set; }
        [JsonProperty("data_sync_enabled")] public bool? DataSyncEnabled { get; set; }
        [JsonProperty("last_data_sync")] public string LastDataSync { get; set; }
    }

    public class DataSyncResponse
    {
        [JsonProperty("enabled")] public bool Enabled { get; set; }
        [JsonProperty("task_name")] public string TaskName { get; set; }
    }

    public class ExportScanResponse
    {
        [JsonProperty("zip_path")] public string ZipPath { get; set; }
    }

    public class CodeVersionResponse
    {
        [JsonProperty("version")] public string Version { get; set; }
        [JsonProperty("firmware_version")] public string FirmwareVersion { get; set; }
    }

    public class GetCropResponse
    {
        [JsonProperty("crop_name")] public string CropName { get; set; }
        [JsonProperty("models")] public string[] Models { get; set; }
    }

    public class SetCropResponse
    {
        [JsonProperty("crop_name")] public string CropName { get; set; }
        [JsonProperty("models")] public List<string> Models { get; set; }
    }

    /// <summary>
    /// LicenseExpiredAt is kept as text here; ScioApiClient.GetModels parses it and throws when the
    /// date has passed.
    /// </summary>
    public class GetModelsResponse
    {
        [JsonProperty("current_crop")] public string CurrentCrop { get; set; }
        [JsonProperty("crops")] public CropInfo[] Crops { get; set; }
        /// <summary>The SCiO licence expiry, "yyyy-MM-dd".</summary>
        [JsonProperty("license_expired_at")] public string LicenseExpiredAt { get; set; }

        /// <summary>
        /// One entry per crop in the reply, with that crop's model names.
        /// </summary>
        public class CropInfo
        {
            [JsonProperty("crop_name")] public string CropName { get; set; }
            [JsonProperty("updated_at")] public string UpdatedAt { get; set; }
            [JsonProperty("models")] public string[] Models { get; set; }
        }
    }

    public class SelfTestResponse
    {
        [JsonProperty("is_valid")] public bool IsValid { get; set; }
    }
}

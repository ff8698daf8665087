using System;
using System.Threading.Tasks;

namespace ELBELIA.Devices.Scio.Api
{
    /// <summary>The local SCiO service.</summary>
    public interface IScioApiClient
    {
        Task<ScanResponse> Scan(string plotId, string[] plotIdFields, double? latitude, double? longitude, string grainGageId);
        Task<ConnectResponse> Connect();
        Task<DataSyncResponse> DataSync(bool enable);
        Task<ExportScanResponse> ExportScans();
        Task<IsConnectedResponse> IsConnected();
        Task<StatusResponse> Status();
        Task<CodeVersionResponse> GetCodeVersion();
        Task<GetCropResponse> GetCrop();
        Task<SetCropResponse> SetCrop(string crop);
        Task<GetModelsResponse> GetModels(bool allowCached = true);
        Task<SelfTestResponse> SelfTest();
        Task<SetPortResponse> SetPort(string serialPort);
    }

    /// <summary>The SCiO sensor or its service failed.</summary>
    public class ScioDeviceException : Exception
    {
        public ScioDeviceException(string message) : base(message) { }
        public ScioDeviceException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>The SCiO service is up but no sensor is connected to it.</summary>
    public class ScioConnectedDeviceException : ScioDeviceException
    {
        public ScioConnectedDeviceException(string message) : base(message) { }
    }

    /// <summary>A scan ran but its result holds errors.</summary>
    public class ScioScanResultException : Exception
    {
        public ScioScanResultException(string message) : base(message) { }
    }

    /// <summary>The SCiO model licence has expired.</summary>
    public class ScioLicenseExpiredException : ScioDeviceException
    {
        public ScioLicenseExpiredException(DateTime expirationDate)
            : base($"SCiO license expired on {expirationDate:yyyy-MM-dd}")
        {
            ExpirationDate = expirationDate;
        }

        public DateTime ExpirationDate { get; }
    }
}

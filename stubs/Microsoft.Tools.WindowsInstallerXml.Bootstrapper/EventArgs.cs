// Stand-in for the event arguments of WiX 3 BootstrapperCore: what the Burn engine passes to the bootstrapper application's callbacks.
using System;
using System.Collections.Generic;

namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
    public abstract class ResultEventArgs : EventArgs
    {
        public Result Result { get; set; }
    }

    public abstract class StatusEventArgs(int status) : EventArgs
    {
        public int Status { get; } = status;
    }

    public abstract class ResultStatusEventArgs(int status) : ResultEventArgs
    {
        public int Status { get; } = status;
    }

    public class DetectBeginEventArgs(bool installed, int packageCount) : ResultEventArgs
    {
        public bool Installed { get; } = installed;
        public int PackageCount { get; } = packageCount;
    }

    public class DetectForwardCompatibleBundleEventArgs(string bundleId, RelationType relationType, string bundleTag, bool perMachine, Version version) : ResultEventArgs
    {
        public string BundleId { get; } = bundleId;
        public RelationType RelationType { get; } = relationType;
        public string BundleTag { get; } = bundleTag;
        public bool PerMachine { get; } = perMachine;
        public Version Version { get; } = version;
    }

    public class DetectUpdateBeginEventArgs(string updateLocation) : ResultEventArgs
    {
        public string UpdateLocation { get; } = updateLocation;
    }

    public class DetectUpdateCompleteEventArgs(int status, string updateLocation) : StatusEventArgs(status)
    {
        public string UpdateLocation { get; } = updateLocation;
    }

    public class DetectPriorBundleEventArgs(string bundleId) : ResultEventArgs
    {
        public string BundleId { get; } = bundleId;
    }

    public class DetectRelatedBundleEventArgs(string productCode, RelationType relationType, string bundleTag, bool perMachine, Version version, RelatedOperation operation) : ResultEventArgs
    {
        public string ProductCode { get; } = productCode;
        public RelationType RelationType { get; } = relationType;
        public string BundleTag { get; } = bundleTag;
        public bool PerMachine { get; } = perMachine;
        public Version Version { get; } = version;
        public RelatedOperation Operation { get; } = operation;
    }

    public class DetectPackageBeginEventArgs(string packageId) : ResultEventArgs
    {
        public string PackageId { get; } = packageId;
    }

    public class DetectRelatedMsiPackageEventArgs(string packageId, string productCode, bool perMachine, Version version, RelatedOperation operation) : ResultEventArgs
    {
        public string PackageId { get; } = packageId;
        public string ProductCode { get; } = productCode;
        public bool PerMachine { get; } = perMachine;
        public Version Version { get; } = version;
        public RelatedOperation Operation { get; } = operation;
    }

    public class DetectTargetMsiPackageEventArgs(string packageId, string productCode, PackageState state) : ResultEventArgs
    {
        public string PackageId { get; } = packageId;
        public string ProductCode { get; } = productCode;
        public PackageState State { get; } = state;
    }

    public class DetectMsiFeatureEventArgs(string packageId, string featureId, FeatureState state) : ResultEventArgs
    {
        public string PackageId { get; } = packageId;
        public string FeatureId { get; } = featureId;
        public FeatureState State { get; } = state;
    }

    public class DetectPackageCompleteEventArgs(string packageId, int status, PackageState state) : StatusEventArgs(status)
    {
        public string PackageId { get; } = packageId;
        public PackageState State { get; } = state;
    }

    public class DetectCompleteEventArgs(int status) : StatusEventArgs(status)
    {
    }

    public class PlanBeginEventArgs(int packageCount) : ResultEventArgs
    {
        public int PackageCount { get; } = packageCount;
    }

    public class PlanRelatedBundleEventArgs(string bundleId, RequestState state) : ResultEventArgs
    {
        public string BundleId { get; } = bundleId;
        public RequestState State { get; set; } = state;
    }

    public class PlanPackageBeginEventArgs(string packageId, RequestState state) : ResultEventArgs
    {
        public string PackageId { get; } = packageId;
        public RequestState State { get; set; } = state;
    }

    public class PlanTargetMsiPackageEventArgs(string packageId, string productCode, RequestState state) : ResultEventArgs
    {
        public string PackageId { get; } = packageId;
        public string ProductCode { get; } = productCode;
        public RequestState State { get; set; } = state;
    }

    public class PlanMsiFeatureEventArgs(string packageId, string featureId, FeatureState state) : ResultEventArgs
    {
        public string PackageId { get; } = packageId;
        public string FeatureId { get; } = featureId;
        public FeatureState State { get; set; } = state;
    }

    public class PlanPackageCompleteEventArgs(string packageId, int status, PackageState state, RequestState requested, ActionState execute, ActionState rollback) : StatusEventArgs(status)
    {
        public string PackageId { get; } = packageId;
        public PackageState State { get; } = state;
        public RequestState Requested { get; } = requested;
        public ActionState Execute { get; } = execute;
        public ActionState Rollback { get; } = rollback;
    }

    public class PlanCompleteEventArgs(int status) : StatusEventArgs(status)
    {
    }

    public class ApplyBeginEventArgs : ResultEventArgs
    {
    }

    public class ApplyCompleteEventArgs(int status, ApplyRestart restart) : ResultStatusEventArgs(status)
    {
        public ApplyRestart Restart { get; } = restart;
    }

    public class CacheBeginEventArgs : ResultEventArgs
    {
    }

    public class CacheAcquireBeginEventArgs(string packageOrContainerId, string payloadId, CacheOperation operation, string source) : ResultEventArgs
    {
        public string PackageOrContainerId { get; } = packageOrContainerId;
        public string PayloadId { get; } = payloadId;
        public CacheOperation Operation { get; } = operation;
        public string Source { get; } = source;
    }

    public class CacheAcquireProgressEventArgs(string packageOrContainerId, string payloadId, long progress, long total, int overallPercentage) : ResultEventArgs
    {
        public string PackageOrContainerId { get; } = packageOrContainerId;
        public string PayloadId { get; } = payloadId;
        public long Progress { get; } = progress;
        public long Total { get; } = total;
        public int OverallPercentage { get; } = overallPercentage;
    }

    public class CacheAcquireCompleteEventArgs(string packageOrContainerId, string payloadId, int status) : ResultStatusEventArgs(status)
    {
        public string PackageOrContainerId { get; } = packageOrContainerId;
        public string PayloadId { get; } = payloadId;
    }

    public class CachePackageBeginEventArgs(string packageId, int cachePayloads, long packageCacheSize) : ResultEventArgs
    {
        public string PackageId { get; } = packageId;
        public int CachePayloads { get; } = cachePayloads;
        public long PackageCacheSize { get; } = packageCacheSize;
    }

    public class CachePackageCompleteEventArgs(string packageId, int status) : ResultStatusEventArgs(status)
    {
        public string PackageId { get; } = packageId;
    }

    public class CacheCompleteEventArgs(int status) : StatusEventArgs(status)
    {
    }

    public class ResolveSourceEventArgs(string packageOrContainerId, string payloadId, string localSource, string downloadSource) : ResultEventArgs
    {
        public string PackageOrContainerId { get; } = packageOrContainerId;
        public string PayloadId { get; } = payloadId;
        public string LocalSource { get; } = localSource;
        public string DownloadSource { get; } = downloadSource;
    }

    public class ExecutePackageBeginEventArgs(string packageId, bool shouldExecute) : ResultEventArgs
    {
        public string PackageId { get; } = packageId;
        public bool ShouldExecute { get; } = shouldExecute;
    }

    public class ExecuteMsiMessageEventArgs(string packageId, InstallMessage messageType, int displayParameters, string message, string[] data) : ResultEventArgs
    {
        public string PackageId { get; } = packageId;
        public InstallMessage MessageType { get; } = messageType;
        public int DisplayParameters { get; } = displayParameters;
        public string Message { get; } = message;
        public IList<string> Data { get; } = Array.AsReadOnly(data);
    }

    public class ExecuteProgressEventArgs(string packageId, int progressPercentage, int overallPercentage) : ResultEventArgs
    {
        public string PackageId { get; } = packageId;
        public int ProgressPercentage { get; } = progressPercentage;
        public int OverallPercentage { get; } = overallPercentage;
    }

    public class ExecuteFilesInUseEventArgs(string packageId, string[] files) : ResultEventArgs
    {
        public string PackageId { get; } = packageId;
        public IList<string> Files { get; } = Array.AsReadOnly(files);
    }

    public class ExecutePackageCompleteEventArgs(string packageId, int status, ApplyRestart restart) : ResultStatusEventArgs(status)
    {
        public string PackageId { get; } = packageId;
        public ApplyRestart Restart { get; } = restart;
    }

    public class ExecuteCompleteEventArgs(int status) : StatusEventArgs(status)
    {
    }

    public class ErrorEventArgs(ErrorType errorType, string packageId, int errorCode, string errorMessage, int uiHint, string[] data) : ResultEventArgs
    {
        public ErrorType ErrorType { get; } = errorType;
        public string PackageId { get; } = packageId;
        public int ErrorCode { get; } = errorCode;
        public string ErrorMessage { get; } = errorMessage;
        public int UIHint { get; } = uiHint;
        public IList<string> Data { get; } = Array.AsReadOnly(data);
    }
}

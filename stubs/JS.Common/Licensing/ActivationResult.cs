// Stand-in for JS.Common.Licensing.ActivationResult: how an attempt to activate a licence ended.
namespace JS.Common.Licensing
{
    public enum ActivationResult
    {
        Success,
        Activated,
        AlreadyActivated,
        InvalidSerialNumber,
        SerialNumberOverused,
        ApprovingPartyResponseFailure,
        InvalidUnlockCode,
        LicenseExpired,
        Expired,
        Error
    }
}

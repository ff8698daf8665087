// Stand-in for JS.Common.Licensing.ObjectStatus: the status the licence server gives a request.
namespace JS.Common.Licensing
{
    public enum ObjectStatus
    {
        Success,
        ServerConnectionFailure,
        ObjectRequestFailed,
        AmbiguousKeyPunch,
        InvalidLicensee,
        InvalidRegistrationKey,
        InvalidRegistrationNumber,
        InvalidSerialNumber,
        IntegrityFailure,
        SerialNumberDoesNotMatchLicense,
        LicenseeNotFound,
        UnregisteredLicensee,
        NeedsRegistrationInformation,
        Expired,
        MultipleUseOfSerialNumber
    }
}

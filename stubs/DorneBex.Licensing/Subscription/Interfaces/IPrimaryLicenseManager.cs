// Stands in for the licence manager of the primary product in the maker's licensing library (DorneBex.Licensing.Subscription.Interfaces).
using DorneBex.Licensing.Model;

namespace DorneBex.Licensing.Subscription.Interfaces;

public interface IPrimaryLicenseManager
{
    LicenseAssignment? SelectedLicense { get; }

    event EventHandler<AsyncEventArgs>? SelectedLicenseChanged;

    event EventHandler<AsyncEventArgs>? AcquireLicenseCompleted;

    event EventHandler<AsyncEventArgs>? TokenRefreshFailed;

    event EventHandler<AsyncEventArgs>? TokenRefreshSucceeded;

    void MarkLicenseTokenAsStale();

    Task<bool> CurrentUserHasValidLicenseSelectedAsync();
}

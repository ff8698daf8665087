// Stands in for DorneBex.WebApi.Shared.Models.Enums.LicenseScope (the maker's web API shared models): what a licence grants.
namespace DorneBex.WebApi.Shared.Models.Enums;

public enum LicenseScope
{
    PrimaryLicense,
    Plugin,
}

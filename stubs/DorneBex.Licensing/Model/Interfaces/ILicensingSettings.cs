// Stands in for DorneBex.Licensing.Model.Interfaces.ILicensingSettings (the maker's licensing library): where the licensing API is and which product is licensed.
namespace DorneBex.Licensing.Model.Interfaces;

public interface ILicensingSettings
{
    string PrimaryProduct { get; }

    string LicensingApiUrl { get; }
}

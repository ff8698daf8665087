// Stands in for DorneBex.Licensing.Model.AzureAdToken (the maker's licensing library): the sign-in service's access token.
namespace DorneBex.Licensing.Model;

public record AzureAdToken(string AccessToken, DateTimeOffset ExpiresOn);

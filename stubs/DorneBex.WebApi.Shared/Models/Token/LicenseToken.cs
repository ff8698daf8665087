// Stands in for DorneBex.WebApi.Shared.Models.Token.LicenseToken (the maker's web API shared models): the licence token a licence server issues.
using System.Text.Json;
using DorneBex.WebApi.Shared.Models.Enums;

namespace DorneBex.WebApi.Shared.Models.Token;

public class LicenseToken
{
    /// <summary>
    /// The signed token as the licence server sent it.
    /// </summary>
    public string RawToken { get; set; } = string.Empty;

    public string? SubscriptionId { get; set; }

    public IReadOnlyList<LicenseScope> Scopes { get; set; } = [];

    public DateTimeOffset ExpiresAt { get; set; }

    /// <summary>
    /// JSON the issuing application adds to the token.
    /// </summary>
    public string? ApplicationSpecificData { get; set; }

    public T? GetApplicationSpecificData<T>() where T : class
    {
        return string.IsNullOrEmpty(ApplicationSpecificData) ? null : JsonSerializer.Deserialize<T>(ApplicationSpecificData, new JsonSerializerOptions(JsonSerializerDefaults.Web));
    }
}

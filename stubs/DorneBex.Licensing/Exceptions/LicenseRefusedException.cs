// Stands in for the maker's licensing library's refusal from its licence server.
namespace DorneBex.Licensing.Exceptions;

public class LicenseRefusedException(string message) : UnauthorizedAccessException(message);

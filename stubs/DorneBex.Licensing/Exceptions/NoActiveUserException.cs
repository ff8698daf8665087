// Stands in for DorneBex.Licensing.Exceptions.NoActiveUserException (the maker's licensing library): no user is signed in.
namespace DorneBex.Licensing.Exceptions;

public class NoActiveUserException(string message) : Exception(message);

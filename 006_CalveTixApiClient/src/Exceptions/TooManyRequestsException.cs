namespace CalveTix.ApiClient.Exceptions;

/// <summary>
///     Thrown when there are too many requests currently queued up.
/// </summary>
public sealed class TooManyRequestsException : Exception
{
}

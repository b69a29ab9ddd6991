/*
 * A lookup table parameter is either Input (0) or Result (1).
 */
namespace Bestmix.Domain.Blobs;

public enum LookupTableParameterType : int
{
    Input,
    Result
}

/*
 * Byte index of a configuration slot: Main is 0, Index2 to Index5 are 1 to 4, and Custom is 5.
 */
namespace Bestmix.Domain.Enums;

public enum ConfigurationObjectIndex : byte
{
    Main = 0,
    Index2 = 1,
    Index3 = 2,
    Index4 = 3,
    Index5 = 4,
    Custom = 5
}

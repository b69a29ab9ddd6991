/*
 * Option kinds numbered 1 to 4; 0 has no named member.
 */
namespace Bestmix.Domain.Enums;

public enum OptionType
{
    NamedUsers = 1,
    Resources,
    System,
    Boolean
}

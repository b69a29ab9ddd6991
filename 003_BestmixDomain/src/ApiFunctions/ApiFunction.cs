using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.ApiFunctions;

/// <summary>
/// Adds no members of its own; the domain refers to exposed API functions through this type.
/// </summary>
public class ApiFunction : Norrorel.Framework.NorrorelEnums.NorrorelApiFunction
{
}

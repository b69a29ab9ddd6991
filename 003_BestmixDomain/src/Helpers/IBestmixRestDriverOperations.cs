namespace Bestmix.Domain.Helpers;

/// <summary>
/// The REST driver's operations, as ExcludeOfGenericDbOperations names them (typeof) on CompendiumRule and
/// ComplianceFramework; nothing here implements them.
/// </summary>
public interface IBestmixRestDriverOperations
{
}

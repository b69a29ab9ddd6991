/*
 * Pairs an entity's read-only domain key with a settable flag marking whether it is valid.
 */
namespace Bestmix.Domain.DomainInterfaces;

public interface IHasDomainKeyValid
{
    bool IsDomainKeyValid { get; set; }
    string EntityDomainKey { get; }
}

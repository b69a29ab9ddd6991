/*
 * Two settable composition-state names, one plain and one with the Inc suffix.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasSetCompositionState
    {
        string CompositionStateName { get; set; }

        string CompositionStateIncName { get; set; }
    }
}

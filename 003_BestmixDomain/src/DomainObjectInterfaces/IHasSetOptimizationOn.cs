/*
 * A single settable string, OptimizationOnName, which the contract does not require to be
 * non-null.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasSetOptimizationOn
    {
        string OptimizationOnName { get; set; }
    }
}

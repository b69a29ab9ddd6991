/*
 * A nullable minimum amount for bin allocation and its Visual counterpart, both settable.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasUseBinAllocation
    {
        double? MinimumAmountForBinAllocation { get; set; }

        double? VisualMinimumAmountForBinAllocation { get; set; }
    }
}

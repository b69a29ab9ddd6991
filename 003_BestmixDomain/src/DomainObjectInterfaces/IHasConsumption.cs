/*
 * Consumption with its visual and previous-solution visual values, all nullable and settable.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasConsumption
{
    double? Consumption { get; set; }
    double? VisualConsumption { get; set; }
    double? VisualPreviousSolutionConsumption { get; set; }
}

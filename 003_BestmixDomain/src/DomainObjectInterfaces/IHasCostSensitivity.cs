/*
 * A cost unit and a from-till cost range, all nullable and settable.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasCostSensitivity
{
    double? CostUnit { get; set; }
    double? CostFrom { get; set; }
    double? CostTill { get; set; }
}

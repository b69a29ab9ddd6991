/*
 * Read-only nullable bounds: a minimum-maximum pair for deviation and another for maximal cost.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface ICostConstraint
{
    double? DeviationMinimum { get; }
    double? DeviationMaximum { get; }
    double? MaximalCostMinimum { get; }
    double? MaximalCostMaximum { get; }            
}

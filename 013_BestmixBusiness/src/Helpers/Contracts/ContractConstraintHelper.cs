/*
 * Converts each contract constraint's base-unit minimum and maximum into the working data set's
 * consumption weight unit. It writes them only to the visual fields, leaving the stored limits
 * unchanged.
 */
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Contracts;

public static class ContractConstraintHelper
{
    /// <summary>
    /// The params collection lets callers pass one contract or many.
    /// </summary>
    public static void CalculateVisualConstraints(UnitConverter.UnitConverter unitConverter, WorkingDataSet wds, params IEnumerable<Contract> contracts)
    {
        foreach (var contract in contracts)
        {
            foreach (var constraint in contract.ContractConstraints)
            {
                constraint.VisualMinimum = unitConverter.ConvertValueFromBaseToUnit(constraint.Minimum, wds.ConsumptionWeightUnitId);
                constraint.VisualMaximum = unitConverter.ConvertValueFromBaseToUnit(constraint.Maximum, wds.ConsumptionWeightUnitId);
            }
        }
    }
}

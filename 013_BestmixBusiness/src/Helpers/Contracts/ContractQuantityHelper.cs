/*
 * Keeps contract quantities in base weight units for storage and in the working data set's
 * consumption weight unit for display. SetQuantity writes both, converting the visual value back
 * to base.
 */
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Contracts;

public static class ContractQuantityHelper
{
    /// <summary>
    /// Accepts any IHasContractQuantities, not only Contract, and updates only the visual quantity.
    /// </summary>
    public static void CalculateVisualQuantities(UnitConverter.UnitConverter unitConverter, WorkingDataSet wds, params IEnumerable<IHasContractQuantities> contracts)
    {
        foreach (var contract in contracts)
        {
            contract.VisualQuantity = unitConverter.ConvertValueFromBaseToUnit(contract.Quantity, wds.ConsumptionWeightUnitId);
        }
    }

    public static void SetQuantity(UnitConverter.UnitConverter unitConverter, WorkingDataSet wds, Contract contract, double? visualQuantity)
    {
        contract.VisualQuantity = visualQuantity;
        contract.Quantity = unitConverter.ConvertValueFromUnitToBase(visualQuantity, wds.ConsumptionWeightUnitId);
    }
}

/*
 * Converts a lot entity's base-unit quantities into display quantities in the working data set's
 * composition unit. Unlimited-quantity entities show an infinite available and total quantity, and
 * a conversion that returns null is shown as 0.
 */
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Procision.Lots;

public static class LotCalculateVisualValuesHelper
{
	public static double ConvertToVisualAmount(IHasLotQuantities entity, double? quantity, UnitConverter.UnitConverter compositionCalculator, int? compositionUnitId)
	{
		// An unlimited entity gives PositiveInfinity whatever the quantity; otherwise the
		// converted value is returned, or 0 when the conversion gives null.
		return entity.HasUnlimitedQuantity ? double.PositiveInfinity : compositionCalculator.ConvertValueFromBaseToUnit(quantity, compositionUnitId) ?? 0;
	}

	public static void CalculateVisualQuantities(this IHasLotQuantities entity, Bestmix.Business.Helpers.UnitConverter.UnitConverter unitConverterComposition, WorkingDataSet wds)
	{
		entity.VisualAvailableQuantity = ConvertToVisualAmount(entity, entity.AvailableQuantity, unitConverterComposition, wds.UnitSystem.CompositionUnitId);
		// Allocated quantity ignores HasUnlimitedQuantity and is always converted, so an unlimited
		// lot still shows a finite allocation.
		entity.VisualAllocatedQuantity = unitConverterComposition.ConvertValueFromBaseToUnit(entity.AllocatedQuantity, wds.UnitSystem.CompositionUnitId) ?? 0;
		entity.VisualQuantity = ConvertToVisualAmount(entity, entity.Quantity, unitConverterComposition, wds.UnitSystem.CompositionUnitId);
	}

	public static void CalculateVisualQuantities(IEnumerable<IHasLotQuantities> entities, Bestmix.Business.Helpers.UnitConverter.UnitConverter unitConverterComposition, WorkingDataSet wds)
	{
		foreach (var entity in entities)
		{
			entity.CalculateVisualQuantities(unitConverterComposition, wds);
		}
	}
}

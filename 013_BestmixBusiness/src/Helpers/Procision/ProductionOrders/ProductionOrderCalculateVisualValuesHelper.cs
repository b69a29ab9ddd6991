/*
 * Fills the display-unit quantity fields of production order entities from whichever quantity is
 * leading. A leading-weight name equal to the net-weight enum name makes Quantity the source. Any
 * other name makes IngoingQuantity the source. The source is converted from base units to the
 * working data set's composition unit, and the other quantity pair is derived with the entity's
 * evaporation factor. Basal quantity is converted separately, by its own call.
 */
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders;

public static class ProductionOrderCalculateVisualValuesHelper
{
	public static void CalculateVisualQuantities(IHasProductionOrderQuantities entity, UnitConverter.UnitConverter unitConverter, WorkingDataSet wds, string leadingWeightInProductionOrderName)
	{
		// Any name other than the net-weight one, including null, falls through to the
		// ingoing-weight path.
		if (leadingWeightInProductionOrderName == ((NorrorelEnum)BestmixLeadingWeight.NetWeight).Name)
		{
			CalculateVisualQuantitiesForNetWeight(entity, unitConverter, wds);
			return;
		}

		CalculateVisualQuantitiesForIngoingWeight(entity, unitConverter, wds);
	}

	public static void CalculateVisualQuantities(IEnumerable<IHasProductionOrderQuantities> entities, UnitConverter.UnitConverter unitConverter, WorkingDataSet wds, string leadingWeightInProductionOrderName)
	{
		// The leading weight is checked once, so every entity in the sequence takes the same path.
		if (leadingWeightInProductionOrderName == ((NorrorelEnum)BestmixLeadingWeight.NetWeight).Name)
		{
			foreach (IHasProductionOrderQuantities entity in entities)
			{
				CalculateVisualQuantitiesForNetWeight(entity, unitConverter, wds);
			}

			return;
		}

		foreach (IHasProductionOrderQuantities entity in entities)
		{
			CalculateVisualQuantitiesForIngoingWeight(entity, unitConverter, wds);
		}
	}

	private static void CalculateVisualQuantitiesForNetWeight(IHasProductionOrderQuantities entity, UnitConverter.UnitConverter unitConverter, WorkingDataSet wds)
	{
		// Quantity must be set before this call, because the Value read below relies on this
		// check.
		Ensure.That(entity.Quantity.HasValue, "Quantity is required to calculate visual quantities.");

		double quantity = entity.Quantity!.Value;
		double? visualQuantity = unitConverter.ConvertValueFromBaseToUnit(quantity, wds.UnitSystem.CompositionUnitId).ApplyWithTolerance();

		entity.VisualQuantity = visualQuantity;
		// Base and visual ingoing values are both scaled by the same factor; for example, quantity
		// 100 with factor 1.25 gives an ingoing quantity of 125. A null visual value stays null.
		entity.IngoingQuantity = quantity * entity.ProductEvaporationFactor;
		entity.VisualIngoingQuantity = visualQuantity * entity.ProductEvaporationFactor;
	}

	private static void CalculateVisualQuantitiesForIngoingWeight(IHasProductionOrderQuantities entity, UnitConverter.UnitConverter unitConverter, WorkingDataSet wds)
	{
		Ensure.That(entity.IngoingQuantity.HasValue, "Ingoing quantity is required to calculate visual quantities.");

		double ingoingQuantity = entity.IngoingQuantity!.Value;
		double? visualIngoingQuantity = unitConverter.ConvertValueFromBaseToUnit(ingoingQuantity, wds.UnitSystem.CompositionUnitId).ApplyWithTolerance();

		entity.VisualIngoingQuantity = visualIngoingQuantity;
		// This is the inverse of the net-weight path: ingoing 125 with factor 1.25 gives a
		// quantity of 100. With a factor of zero, double division yields infinity or NaN.
		entity.Quantity = ingoingQuantity / entity.ProductEvaporationFactor;
		entity.VisualQuantity = visualIngoingQuantity / entity.ProductEvaporationFactor;
	}

	public static void CalculateVisualQuantityForBasalWeight(IHasProductionOrderQuantities entity, UnitConverter.UnitConverter unitConverter, WorkingDataSet wds)
	{
		Ensure.That(entity.BasalQuantity.HasValue, "Basal quantity is required to calculate visual quantity.");

		// Only the visual basal value is written, and no evaporation factor applies to it.
		double basalWeight = entity.BasalQuantity!.Value;
		double? visualBasalWeight = unitConverter.ConvertValueFromBaseToUnit(basalWeight, wds.UnitSystem.CompositionUnitId).ApplyWithTolerance();

		entity.VisualBasalQuantity = visualBasalWeight;
	}
}

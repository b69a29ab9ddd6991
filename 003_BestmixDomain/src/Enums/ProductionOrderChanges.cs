using System;

namespace Bestmix.Domain.Enums;

/// <summary>
/// Bit flags from 0x1 to 0x40, so changes can be combined; Prices|Composition, for example, gives
/// 9.
/// </summary>
[Flags]
public enum ProductionOrderChanges
{
	None = 0,
	Prices = 1,
	MaterialConstraints = 2,
	LotConstraints = 4,
	Composition = 8,
	NutrientConstraints = 0x10,
	ParameterValues = 0x20,
	LinkedProduct = 0x40,
	// Names the business layer uses for these members (aliases of the members above) and its further kinds.
	Analysis = 0x80,
	ProductionOrderNutrientConstraints = NutrientConstraints,
	MaterialConstraint = MaterialConstraints,
	LotConstraint = LotConstraints,
	NutrientConstraint = NutrientConstraints,
	MaterialValue = Composition,
	MaterialLinkedChangeType = LinkedProduct,
}

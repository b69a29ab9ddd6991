using System;

namespace Bestmix.Domain.Enums;

/// <summary>
/// Flags stored as a short. EntireModel (0xF) joins the first four flags, and SwingDeviations
/// (0x30) joins the two swing flags.
/// </summary>
[Flags]
public enum FormulaChanges : short
{
	None = 0x0,
	Composition = 0x1,
	MaterialConstraints = 0x2,
	NutrientConstraints = 0x4,
	Parameters = 0x8,
	MaterialSwing = 0x10,
	NutrientSwing = 0x20,
	EntireModel = 0xF,
	SwingDeviations = 0x30
}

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
	SwingDeviations = 0x30,
	// Names the business layer uses for these members (aliases of the members above) and its further kinds.
	CompositionState = 0x40,
	SaveInfo = 0x80,
	SolutionFound = 0x100,
	VisualExpressions = 0x200,
	Ingredients = 0x400,
	Nutrients = 0x800,
	MarkedAsMain = 0x1000,
	FormulaValues = 0x2000,
	// The multiblend formula detail marks this on a main recipe when a material constraint's type
	// changes.
	CannotSave = 0x4000,
	Constraint = MaterialConstraints | NutrientConstraints,
	Constraints = MaterialConstraints | NutrientConstraints,
	MaterialConstraint = MaterialConstraints,
	NutrientConstraint = NutrientConstraints,
	MaterialSwingInfo = MaterialSwing,
	NutrientSwingInfo = NutrientSwing,
	ParameterValue = Parameters,
}

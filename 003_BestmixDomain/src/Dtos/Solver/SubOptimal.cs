/*
 * Bit flags for kinds of solver sub-optimality, with two preset combinations and alias names.
 */
using System;

namespace Bestmix.Domain.Dtos.Solver;

[Flags]
public enum SubOptimal
{
	None = 0,
	NutrientConstraints = 1,
	NutrientConcentrateConstraints = 2,
	MaterialConstraints = 4,
	ProductionMinima = 8,
	MaxCapacity = 0x10,
	StepValue = 0x20,
	ConsolidatedMaterialConstraints = 0x40,
	InternalMaterialConstraints = 0x80,
	ExternalMaterialConstraints = 0x100,
	DeclarationConstraints = 0x200,
	/// <summary>
	/// FormulaExtended sets all ten bits from 0x1 to 0x200, which gives 0x3FF.
	/// </summary>
	FormulaExtended = NutrientConstraints | NutrientConcentrateConstraints | MaterialConstraints |
	                  ProductionMinima | MaxCapacity | StepValue | ConsolidatedMaterialConstraints |
	                  InternalMaterialConstraints | ExternalMaterialConstraints | DeclarationConstraints,
	/// <summary>
	/// ProcisionExtended leaves out concentrate, production minima, capacity, step value and
	/// declaration bits: 1|4|0x40|0x80|0x100 = 0x1C5.
	/// </summary>
	ProcisionExtended = NutrientConstraints | MaterialConstraints | ConsolidatedMaterialConstraints |
	                    InternalMaterialConstraints | ExternalMaterialConstraints,
	// Names the business layer uses for these members (aliases of the members above) and its further kinds.
	AllBatchesInGreenSolutionInformation = 0x400,
	/// <summary>
	/// These flags lie above 0x3FF, so All and True do not include them.
	/// </summary>
	AllowInputSwing = 0x800,
	Calibrate = 0x1000,
	Constraint = 0x2000,
	Continue = 0x4000,
	DealerSelection = 0x8000,
	EvaporationIngredientEqualsEvaporationIngredientOfFormula = 0x10000,
	FixedAmountBinaries = 0x20000,
	IfSubOptimalReturnIt = 0x40000,
	Quadratic = 0x80000,
	Relax = 0x100000,
	RelaxPowderConstraintIfNoSolutionFound = 0x200000,
	RelaxStepColumnConstraintIfNoSolutionFound = 0x400000,
	RelaxationBased = 0x800000,
	RemoveMathematicalInfeasibility = 0x1000000,
	OptimizeSensitivity = 0x2000000,
	/// <summary>
	/// No, Off, Na and Normal all equal None (0), and HasFlag with any of them always returns true.
	/// </summary>
	No = None,
	Off = None,
	Na = None,
	Normal = None,
	All = FormulaExtended,
	True = FormulaExtended,
}

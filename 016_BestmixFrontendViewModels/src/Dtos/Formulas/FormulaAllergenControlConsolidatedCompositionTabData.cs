/*
 * Bundles the inputs of an allergen tab over a consolidated composition. It holds expressions that
 * yield the rows, filters and sequencer for the composition grid and for the allergen grid, plus
 * the row selected in each. The primary constructor parameters go into get-only properties, so
 * none of the references can be replaced after construction.
 */
using Norrorel.Framework.DynamicQueries;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas;

public class FormulaAllergenControlConsolidatedCompositionTabData(Expression<Func<IEnumerable<ConsolidatedCompositionRow>>> dynamicConsolidatedCompositionRows, Expression<Func<INorrorelFilter>> dynamicConsolidatedCompositionFilter, ConsolidatedCompositionRow selectedConsolidatedCompositionRow, Expression<Func<AllergensCollection>> dynamicAllergensRows, Expression<Func<INorrorelFilter>> dynamicAllergensFilter, Expression<Func<INorrorelSequencer>> dynamicAllergensSequencer, AllergenValue selectedAllergenRow)
{
	/// <summary>
	/// Kept as an expression tree rather than a delegate, so a consumer can inspect it, or compile
	/// and invoke it to read the rows at that moment.
	/// </summary>
	public Expression<Func<IEnumerable<ConsolidatedCompositionRow>>> DynamicConsolidatedCompositionRows { get; } = dynamicConsolidatedCompositionRows;
	public Expression<Func<INorrorelFilter>> DynamicConsolidatedCompositionFilter { get; } = dynamicConsolidatedCompositionFilter;
	public ConsolidatedCompositionRow SelectedConsolidatedCompositionRow { get; } = selectedConsolidatedCompositionRow;
	public Expression<Func<AllergensCollection>> DynamicAllergenRows { get; } = dynamicAllergensRows;
	public Expression<Func<INorrorelFilter>> DynamicAllergensFilter { get; } = dynamicAllergensFilter;
	public Expression<Func<INorrorelSequencer>> DynamicAllergensSequencer { get; } = dynamicAllergensSequencer;
	/// <summary>
	/// Captured once at construction; a later change of selection elsewhere does not show here.
	/// </summary>
	public AllergenValue SelectedAllergenRow { get; } = selectedAllergenRow;
}

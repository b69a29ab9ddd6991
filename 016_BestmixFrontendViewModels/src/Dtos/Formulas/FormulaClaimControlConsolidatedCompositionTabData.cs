/*
 * Bundles the inputs of a claim tab over a consolidated composition. It holds expressions that
 * yield the rows, filters and sequencer for the composition grid and for the claim grid, plus the
 * row selected in each. The primary constructor parameters go into get-only properties, so none of
 * the references can be replaced after construction.
 */
using Norrorel.Framework.DynamicQueries;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas;

public class FormulaClaimControlConsolidatedCompositionTabData(Expression<Func<IEnumerable<ConsolidatedCompositionRow>>> dynamicConsolidatedCompositionRows, Expression<Func<INorrorelFilter>> dynamicConsolidatedCompositionFilter, ConsolidatedCompositionRow selectedConsolidatedCompositionRow, Expression<Func<ClaimsCollection>> dynamicClaimsRows, Expression<Func<INorrorelFilter>> dynamicClaimsFilter, Expression<Func<INorrorelSequencer>> dynamicClaimsSequencer, ClaimValue selectedClaimRow)
{
	public Expression<Func<IEnumerable<ConsolidatedCompositionRow>>> DynamicConsolidatedCompositionRows { get; } = dynamicConsolidatedCompositionRows;
	public Expression<Func<INorrorelFilter>> DynamicConsolidatedCompositionFilter { get; } = dynamicConsolidatedCompositionFilter;
	public ConsolidatedCompositionRow SelectedConsolidatedCompositionRow { get; } = selectedConsolidatedCompositionRow;
	/// <summary>
	/// Built from the dynamicClaimsRows parameter. As an expression tree, it can be inspected or
	/// compiled and invoked to read the current claim rows.
	/// </summary>
	public Expression<Func<ClaimsCollection>> DynamicClaimRows { get; } = dynamicClaimsRows;
	public Expression<Func<INorrorelFilter>> DynamicClaimsFilter { get; } = dynamicClaimsFilter;
	public Expression<Func<INorrorelSequencer>> DynamicClaimsSequencer { get; } = dynamicClaimsSequencer;
	/// <summary>
	/// Captured once at construction; a later change of selection elsewhere does not show here.
	/// </summary>
	public ClaimValue SelectedClaimRow { get; } = selectedClaimRow;
}

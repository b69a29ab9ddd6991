/*
 * Script accessor that reads and writes an ingredient overlay's ValueOnDryMatter, returning null
 * when there is no overlay and storing written values through ToNullableDouble.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Domain.Scripting.Common.Dtos;

public sealed class AnalysisOnDryMatter : NorrorelScriptBlobValue<Analysis,
	ScriptFormulaIngredientOverlayCollection, ScriptFormulaIngredientOverlay>
{
	public AnalysisOnDryMatter(Analysis parent)
		: base(parent, nameof(Analysis.OnDryMatter))
	{
	}

	/// <summary>
	/// Scripts see null both when the overlay is missing and when it holds no dry-matter value.
	/// </summary>
	protected override object? Get(ScriptFormulaIngredientOverlay? scriptFormulaIngredientOverlay) =>
		scriptFormulaIngredientOverlay?.ValueOnDryMatter;

	protected override void Set(ScriptFormulaIngredientOverlay? scriptFormulaIngredientOverlay, object? value) =>
		scriptFormulaIngredientOverlay.ValueOnDryMatter = value.ToNullableDouble();
}

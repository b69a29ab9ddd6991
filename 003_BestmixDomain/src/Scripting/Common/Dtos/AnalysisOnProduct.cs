/*
 * Script accessor that reads and writes an ingredient overlay's ValueOnProduct, returning null
 * when there is no overlay and storing written values through ToNullableDouble.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Domain.Scripting.Common.Dtos;

public sealed class AnalysisOnProduct : NorrorelScriptBlobValue<Analysis,
	ScriptFormulaIngredientOverlayCollection, ScriptFormulaIngredientOverlay>
{
	public AnalysisOnProduct(Analysis parent)
		: base(parent, nameof(Analysis.OnProduct))
	{
	}

	/// <summary>
	/// Scripts see null both when the overlay is missing and when it holds no on-product value.
	/// </summary>
	protected override object? Get(ScriptFormulaIngredientOverlay? scriptFormulaIngredientOverlay) =>
		scriptFormulaIngredientOverlay?.ValueOnProduct;

	protected override void Set(ScriptFormulaIngredientOverlay? scriptFormulaIngredientOverlay, object? value) =>
		scriptFormulaIngredientOverlay.ValueOnProduct = value.ToNullableDouble();
}

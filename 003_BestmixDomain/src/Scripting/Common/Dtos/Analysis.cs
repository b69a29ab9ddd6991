/*
 * Script-facing analysis collection over ScriptFormulaIngredientOverlayCollection that exposes an
 * on-product accessor and an on-dry-matter accessor, both built with this instance as their
 * parent. Registration gives the runtime a callback that offers both accessor types for indexer
 * completion, keyed by the runtime's values for the overlay collection.
 */
using System.ComponentModel;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Domain.Scripting.Common.Dtos;

public sealed class Analysis
	: NorrorelScriptBlobCollection<ScriptFormulaIngredientOverlayCollection>
{
	/// <summary>
	/// Unlike the blob collections, this converter is a plain public field, and this class does not
	/// look it up from the runtime.
	/// </summary>
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public IAnalysisValueScriptConverter Converter;

	public AnalysisOnProduct OnProduct;
	public AnalysisOnDryMatter OnDryMatter;

	public Analysis() : base(false)
	{
		OnProduct = new AnalysisOnProduct(this);
		OnDryMatter = new AnalysisOnDryMatter(this);
	}

	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
	{
		// Registers Analysis itself, with this class's
		// autocomplete callback.
		runtime.AddScriptObjectType(typeof(Analysis), PopulateIntellisense);
	}

	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public static void PopulateIntellisense(
		NorrorelScriptRuntime runtime
		, INorrorelScriptEditor editor)
	{
		var keys = runtime.GetIntellisenseValuesForBlobCollectionType(typeof(ScriptFormulaIngredientOverlayCollection));

		editor.AddIndexerIntellisense(
			new[]
			{
				typeof(AnalysisOnProduct)
				, typeof(AnalysisOnDryMatter)
			}
			, keys
		);
	}
}

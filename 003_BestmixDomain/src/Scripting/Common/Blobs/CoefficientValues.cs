/*
 * Script-facing collection over CoefficientValueCollection with one accessor, Value, built with
 * this instance as its parent. Its converter is fetched from the runtime and cast to
 * ICoefficientValueScriptConverter through NorrorelLazy.Use, with _scriptConverter as the store.
 * Registration gives the runtime a callback that offers CoefficientValue for indexer completion,
 * keyed by the runtime's values for CoefficientValueCollection.
 */
using System.ComponentModel;
using Norrorel.Framework.Core;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Domain.Scripting.Common.Blobs;

public class CoefficientValues : NorrorelScriptBlobCollection<CoefficientValueCollection>
{
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public override ICoefficientValueScriptConverter Converter => NorrorelLazy.Use(ref _scriptConverter,
		() => (ICoefficientValueScriptConverter)Runtime.GetConverter(typeof(ICoefficientValueScriptConverter)));

	private ICoefficientValueScriptConverter? _scriptConverter;

	public CoefficientValue Value;

	public CoefficientValues() : base(false)
	{
		Value = new CoefficientValue(this);
	}

	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
	{
		runtime.AddScriptObjectType(typeof(CoefficientValues), PopulateIntellisense);
	}

	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public static void PopulateIntellisense(
		NorrorelScriptRuntime runtime
		, INorrorelScriptEditor editor)
	{
		var keys = runtime.GetIntellisenseValuesForBlobCollectionType(typeof(CoefficientValueCollection));

		// A new accessor field would need its type added to this array before it appears in
		// completion.
		editor.AddIndexerIntellisense(
			new[]
			{
				typeof(CoefficientValue)
			}
			, keys
		);
	}
}

/*
 * Script-facing collection over AllergensCollection that exposes six accessors as public fields,
 * each built with this instance as its parent. Its converter comes from the runtime, cast to
 * IAllergensScriptConverter, and _scriptConverter is passed by reference to NorrorelLazy.Use as
 * its store. Registration gives the runtime a callback that offers the six accessor types for
 * indexer completion, keyed by the values the runtime lists for AllergensCollection.
 */
using System.ComponentModel;
using Norrorel.Framework.Core;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Domain.Scripting.Common.Blobs;

public class Allergens : NorrorelScriptBlobCollection<AllergensCollection>
{
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public override IAllergensScriptConverter Converter => NorrorelLazy.Use(ref _scriptConverter,
		() => (IAllergensScriptConverter)Runtime.GetConverter(typeof(IAllergensScriptConverter)));

	private IAllergensScriptConverter? _scriptConverter;

	public AllergenCalculatedStatus CalculatedStatus;
	public AllergenDeclarationStatus DeclarationStatus;
	public AllergenValue Value;
	public AllergenMaxCCValue MaxCCValue;
	public AllergenParticulateValue ParticulateValue;
	public AllergenTotalCcValue TotalCcValue;

	/// <summary>
	/// Each accessor takes the matching field name here, and PopulateIntellisense lists the same
	/// six types, so a new accessor needs a field, a line here and an entry there.
	/// </summary>
	public Allergens() : base(false)
	{
		CalculatedStatus = new AllergenCalculatedStatus(this);
		DeclarationStatus = new AllergenDeclarationStatus(this);
		Value = new AllergenValue(this);
		MaxCCValue = new AllergenMaxCCValue(this);
		ParticulateValue = new AllergenParticulateValue(this);
		TotalCcValue = new AllergenTotalCcValue(this);
    }

	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
	{
		runtime.AddScriptObjectType(typeof(Allergens), PopulateIntellisense);
	}

	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public static void PopulateIntellisense(
		NorrorelScriptRuntime runtime
		, INorrorelScriptEditor editor)
	{
		var keys = runtime.GetIntellisenseValuesForBlobCollectionType(typeof(AllergensCollection));

		editor.AddIndexerIntellisense(
			new[]
			{
				typeof(AllergenCalculatedStatus)
				, typeof(AllergenDeclarationStatus)
				, typeof(AllergenValue)
				, typeof(AllergenMaxCCValue)
				, typeof(AllergenParticulateValue)
				, typeof(AllergenTotalCcValue)
			}
			, keys
		);
	}
}

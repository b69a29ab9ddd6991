/*
 * Script reference list of recipe templates that registers its runtime type with a completion
 * callback, which offers the runtime's RecipeTemplate values as arguments to Get.
 */
using System.ComponentModel;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Scripting.Common.RefLists;

public class RecipeTemplates 
	: NorrorelScriptRefList<RecipeTemplate>
{
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
	{
		// GetType() registers a subclass under its own type, but the callback still describes
		// RecipeTemplates.
		runtime.AddScriptObjectType(GetType(), PopulateIntellisense);
	}

	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public static void PopulateIntellisense(
		NorrorelScriptRuntime runtime
		, INorrorelScriptEditor editor)
	{
		editor.AddMethodIntellisense(
			typeof(RecipeTemplates)
			, "Get"
			, runtime.GetIntellisenseValuesForRefList(typeof(RecipeTemplate))
		);
	}
}

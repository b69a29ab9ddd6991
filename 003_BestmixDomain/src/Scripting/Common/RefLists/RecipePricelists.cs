/*
 * Script reference list of recipe price lists that registers this type with a completion callback,
 * which offers the runtime's RecipePricelist values as arguments to Get.
 */
using System.ComponentModel;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Scripting.Common.RefLists;

public class RecipePricelists 
	: NorrorelScriptRefList<RecipePricelist>
{
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
	{
		// Registration uses typeof(RecipePricelists) rather than GetType(), so a subclass is
		// registered under this type and not its own.
		runtime.AddScriptObjectType(typeof(RecipePricelists), PopulateIntellisense);
	}

	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public static void PopulateIntellisense(
		NorrorelScriptRuntime runtime
		, INorrorelScriptEditor editor)
	{
		editor.AddMethodIntellisense(
			typeof (RecipePricelists)
			, "Get"
			, runtime.GetIntellisenseValuesForRefList(typeof (RecipePricelist))
		);
	}
}

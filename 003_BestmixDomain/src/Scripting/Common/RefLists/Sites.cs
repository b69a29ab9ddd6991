/*
 * Script reference list of sites that registers its runtime type with a completion callback, which
 * offers the runtime's Site values as arguments to Get.
 */
using System.ComponentModel;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Scripting.Common.RefLists;

public class Sites 
	: NorrorelScriptRefList<Site>
{
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
	{
		// GetType() registers a subclass under its own type, but the callback still describes
		// Sites.
		runtime.AddScriptObjectType(GetType(), PopulateIntellisense);
	}

	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public static void PopulateIntellisense(
		NorrorelScriptRuntime runtime
		, INorrorelScriptEditor editor)
	{
		editor.AddMethodIntellisense(
			typeof (Sites)
			, "Get"
			, runtime.GetIntellisenseValuesForRefList(typeof (Site))
		);
	}
}

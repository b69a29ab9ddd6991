/*
 * Script reference list of production lines that registers its runtime type with a completion
 * callback, which offers the runtime's ProductionLine values as arguments to Get.
 */
using System.ComponentModel;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Scripting.Common.RefLists;

public class ProductionLines 
	: NorrorelScriptRefList<ProductionLine>
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
	{
		// GetType() registers a subclass under its own type, but the callback still describes
		// ProductionLines.
		runtime.AddScriptObjectType(GetType(), PopulateIntellisense);
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public static void PopulateIntellisense(
		NorrorelScriptRuntime runtime
		, INorrorelScriptEditor editor)
	{
		editor.AddMethodIntellisense(
			typeof (ProductionLines)
			, "Get"
			, runtime.GetIntellisenseValuesForRefList(typeof (ProductionLine))
		);
	}
}

/*
 * Script reference list of ration project templates that registers its runtime type with a
 * completion callback, which offers the runtime's RationProjectTemplate values as arguments to
 * Get.
 */
using System.ComponentModel;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Scripting.Common.RefLists;

public class RationProjectTemplates 
	: NorrorelScriptRefList<RationProjectTemplate>
{
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
	{
		// GetType() registers a subclass under its own type, but the callback still describes
		// RationProjectTemplates.
		runtime.AddScriptObjectType(GetType(), PopulateIntellisense);
	}

	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public static void PopulateIntellisense(
		NorrorelScriptRuntime runtime
		, INorrorelScriptEditor editor)
	{
		editor.AddMethodIntellisense(
			typeof(RationProjectTemplates)
			, "Get"
			, runtime.GetIntellisenseValuesForRefList(typeof(RationProjectTemplate))
		);
	}
}

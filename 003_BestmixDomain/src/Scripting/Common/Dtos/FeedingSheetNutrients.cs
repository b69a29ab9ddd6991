/*
 * Script list of feeding-sheet nutrients whose registration adds the element type, with no
 * completion callback, and adds the constraint enum only when AddScriptObjectType returns true.
 */
using System.ComponentModel;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Scripting.Common.Enums;

namespace Bestmix.Domain.Scripting.Common.Dtos;

public sealed class FeedingSheetNutrients
	: NorrorelScriptList<FeedingSheetNutrient, ScriptFormulaFeedingSheetNutrient>
{
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
	{
		// The registered type is the element FeedingSheetNutrient, not this list type.
		if (runtime.AddScriptObjectType(typeof(FeedingSheetNutrient), null))
		{
			runtime.AddScriptEnum(typeof(FeedingSheetNutrientConstraint));
		}
	}
}

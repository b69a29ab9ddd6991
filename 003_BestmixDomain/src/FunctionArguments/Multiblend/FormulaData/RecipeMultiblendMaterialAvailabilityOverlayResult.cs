/*
 * Lists the affected overlays, each as a parent occurrence, material typed id, availabilities name
 * and concentrate flag. The list stays null until it is assigned.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class RecipeMultiblendMaterialAvailabilityOverlayResult : CustomFunctionArgument
{
	public RecipeMultiblendMaterialAvailabilityOverlayResult()
	{
	}
	public List<(int parentOccurrence, NorrorelTypedId materialTypedId, string availabilitiesName, bool isConcentrate )> AffectedOverlays { get; set; }
}

/*
 * Asks to reset the availability overlay of several materials at one site, with an optional
 * dimension id and an availabilities name. Every property has a public setter, so a deserializer
 * can fill them after the empty constructor runs.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class RecipeMultiblendResetMaterialAvailabilityOverlayArg : CustomFunctionArgument
{
	/// <summary>
	/// Newtonsoft.Json uses this constructor, which leaves the list null and SiteId at 0 until the
	/// setters fill them.
	/// </summary>
	[JsonConstructor]
	public RecipeMultiblendResetMaterialAvailabilityOverlayArg()
	{
	}

	public RecipeMultiblendResetMaterialAvailabilityOverlayArg(List<NorrorelTypedId> materialTypedIds, int siteId, int? dimensionId, string availabilitiesName)
	{
		MaterialTypedIds = materialTypedIds;
		SiteId = siteId;
		DimensionId = dimensionId;
		AvailabilitiesName = availabilitiesName;
	}

	public List<NorrorelTypedId> MaterialTypedIds { get; set; }
	public int SiteId { get; set; }
	public int? DimensionId { get; set; }
	public string AvailabilitiesName { get; set; }
}

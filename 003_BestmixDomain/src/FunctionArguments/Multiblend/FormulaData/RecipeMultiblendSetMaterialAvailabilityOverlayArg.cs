/*
 * Asks to set an availability overlay on several materials at one site, with an optional dimension
 * id, the name of the material availability to apply and an availabilities name. It differs from
 * the reset argument only by MaterialAvailabilityName.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class RecipeMultiblendSetMaterialAvailabilityOverlayArg : CustomFunctionArgument
{
	/// <summary>
	/// Newtonsoft.Json picks this constructor over the full one. Deserialized values therefore
	/// arrive through the public setters, and any property missing from the JSON keeps its default.
	/// </summary>
	[JsonConstructor]
	public RecipeMultiblendSetMaterialAvailabilityOverlayArg()
	{
	}

	public RecipeMultiblendSetMaterialAvailabilityOverlayArg(List<NorrorelTypedId> materialTypedIds, int siteId, int? dimensionId, string materialAvailabilityName, string availabilitiesName)
	{
		MaterialTypedIds = materialTypedIds;
		SiteId = siteId;
		DimensionId = dimensionId;
		MaterialAvailabilityName = materialAvailabilityName;
		AvailabilitiesName = availabilitiesName;
	}

	public List<NorrorelTypedId> MaterialTypedIds { get; set; }
	public int SiteId { get; set; }
	public int? DimensionId { get; set; }
	public string MaterialAvailabilityName { get; set; }
	public string AvailabilitiesName { get; set; }
}

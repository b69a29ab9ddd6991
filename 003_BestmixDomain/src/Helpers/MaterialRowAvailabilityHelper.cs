/*
 * Maps a material availability status name to a status image and a tooltip token, compared against
 * the Name values of BestmixMaterialAvailability. The image depends on whether the availability
 * feature is enabled, with disabled variants used when it is not. The tooltip uses
 * project-specific wording when the request comes from an overlay. A name matching none of the
 * three statuses yields null from both methods.
 */
using Norrorel.Framework.NorrorelEnums;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Helpers
{
	public static class MaterialRowAvailabilityHelper
	{
		public static NorrorelImage GetMaterialAvailabilityImage(bool materialAvailabilityEnabled, string materialAvailabilityName)
		{
			// With the feature off, each status maps to its disabled-looking image.
			if (!materialAvailabilityEnabled)
			{
				if (materialAvailabilityName == BestmixMaterialAvailability.Available.Name)
				{
					return BestmixImage.AvailableDisabled;
				}
				if (materialAvailabilityName == BestmixMaterialAvailability.PartiallyAvailable.Name)
				{
					return BestmixImage.PartiallyAvailableStatusDisabled;
				}
				if (materialAvailabilityName == BestmixMaterialAvailability.NotAvailable.Name)
				{
					return BestmixImage.UnAvailableDisabled;
				}
				return null;
			}
			if (materialAvailabilityName == BestmixMaterialAvailability.Available.Name)
			{
				return NorrorelImage.AvailableStatus;
			}
			if (materialAvailabilityName == BestmixMaterialAvailability.PartiallyAvailable.Name)
			{
				// When enabled, partial availability shows the GeneralConstraints image.
				return BestmixImage.GeneralConstraints;
			}
			if (materialAvailabilityName == BestmixMaterialAvailability.NotAvailable.Name)
			{
				return NorrorelImage.UnAvailableStatus;
			}
			return null;
		}

		/// <summary>
		/// isFromOverlay switches each status to its "for this project" token.
		/// </summary>
		public static NorrorelTranslateToken GetAvailabilityStatusTooltip(string materialAvailabilityName, bool isFromOverlay)
		{
			if (materialAvailabilityName == BestmixMaterialAvailability.Available.Name)
			{
				return isFromOverlay ? BestmixToken.Field_AvailableForThisProject : BestmixToken.Field_Available;
			}
			if (materialAvailabilityName == BestmixMaterialAvailability.PartiallyAvailable.Name)
			{
				return isFromOverlay ? BestmixToken.Field_PartiallyAvailableForThisProject : BestmixToken.Field_PartiallyAvailable;
			}
			if (materialAvailabilityName == BestmixMaterialAvailability.NotAvailable.Name)
			{
				return isFromOverlay ? BestmixToken.Field_UnAvailableForThisProject : BestmixToken.Field_UnAvailable;
			}
			return null;
		}
	}
}

/*
 * Declares three nutrient kinds on NorrorelDomainSubType rather than NorrorelEnum, each with a
 * default display text, a DisplaySequence from 1 to 3 and an ImageName. It implements no translate
 * token interface, yet its GetByName and GetAll still call the generic NorrorelEnum lookups.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixNutrientType: NorrorelDomainSubType
    {
	/// <summary>
	/// All three fields use the same ImageName, so the image alone does not tell the kinds apart.
	/// </summary>
	[DefaultTranslation("Quantitative")]
    [DisplaySequence(1)]
	[ImageName("Nutrient")]
	public static BestmixNutrientType QuantitativeNutrient;
	
	[DefaultTranslation("Sum")]
    [DisplaySequence(2)]
	[ImageName("Nutrient")]
	public static BestmixNutrientType SumNutrient;

	[DefaultTranslation("Ratio")]
    [DisplaySequence(3)]
	[ImageName("Nutrient")]
	public static BestmixNutrientType RatioNutrient;

        /// <summary>
        /// No new modifier is used here, unlike the NorrorelEnum types.
        /// </summary>
        public static BestmixNutrientType GetByName(string name)
        {
            return NorrorelEnum.GetByName<BestmixNutrientType>(name);
        }

        public static List<BestmixNutrientType> GetAll()
        {
            return NorrorelEnum.GetAll<BestmixNutrientType>();
        }
    }
}

using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Jaldatia.Domain.NorrorelEnums
{
    /// <summary>
    /// Nutrient subtypes. All three show the same image and are ordered 1 to 3.
    /// </summary>
    public class JaldatiaNutrientType: NorrorelDomainSubType
    {
	[DefaultTranslation("Quantitative")]
    [DisplaySequence(1)]
	[ImageName("Nutrient")]
	public static JaldatiaNutrientType QuantitativeNutrient;
	
	[DefaultTranslation("Sum")]
    [DisplaySequence(2)]
	[ImageName("Nutrient")]
	public static JaldatiaNutrientType SumNutrient;

	[DefaultTranslation("Ratio")]
    [DisplaySequence(3)]
	[ImageName("Nutrient")]
	public static JaldatiaNutrientType RatioNutrient;

        /// <summary>
        /// No new modifier is used here, unlike the NorrorelEnum types.
        /// </summary>
        public static JaldatiaNutrientType GetByName(string name)
        {
            return NorrorelEnum.GetByName<JaldatiaNutrientType>(name);
        }

        /// <summary>
        /// Typed list of all nutrient subtypes.
        /// </summary>
        public static List<JaldatiaNutrientType> GetAll()
        {
            return NorrorelEnum.GetAll<JaldatiaNutrientType>();
        }
    }
}

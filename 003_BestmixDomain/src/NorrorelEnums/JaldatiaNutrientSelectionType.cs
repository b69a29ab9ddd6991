/*
 * Offers two nutrient selection choices, UseGeneral and UseAnimalType, with default display texts
 * and a translate token. Typed GetByName and GetAll hide the inherited members with new and
 * forward to the generic NorrorelEnum lookups, so callers receive BestmixNutrientSelectionType
 * values.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixNutrientSelectionType: NorrorelEnum, IHasTranslateToken
    {
	[DefaultTranslation("Use general")]
	public static BestmixNutrientSelectionType UseGeneral;
	
	[DefaultTranslation("Use animal type")]
	public static BestmixNutrientSelectionType UseAnimalType;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public new static BestmixNutrientSelectionType GetByName(string name)
        {
            return NorrorelEnum.GetByName<BestmixNutrientSelectionType>(name);
        }

        public new static List<BestmixNutrientSelectionType> GetAll()
        {
            return NorrorelEnum.GetAll<BestmixNutrientSelectionType>();
        }
    }
}

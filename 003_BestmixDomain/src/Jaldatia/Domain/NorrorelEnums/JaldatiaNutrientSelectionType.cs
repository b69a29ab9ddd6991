using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Jaldatia.Domain.NorrorelEnums
{
    /// <summary>
    /// Choices between general and animal-type nutrient selection.
    /// </summary>
    public class JaldatiaNutrientSelectionType: NorrorelEnum, IHasTranslateToken
    {
	[DefaultTranslation("Use general")]
	public static JaldatiaNutrientSelectionType UseGeneral;
	
	[DefaultTranslation("Use animal type")]
	public static JaldatiaNutrientSelectionType UseAnimalType;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Typed wrapper over the base lookup by name.
        /// </summary>
        public new static JaldatiaNutrientSelectionType GetByName(string name)
        {
            return NorrorelEnum.GetByName<JaldatiaNutrientSelectionType>(name);
        }

        /// <summary>
        /// Typed wrapper that returns every selection option.
        /// </summary>
        public new static List<JaldatiaNutrientSelectionType> GetAll()
        {
            return NorrorelEnum.GetAll<JaldatiaNutrientSelectionType>();
        }
    }
}

using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Jaldatia.Domain.NorrorelEnums
{
    /// <summary>
    /// View filter choices for nutrient conditions.
    /// </summary>
    public class JaldatiaNutrientConditionsViewFilter : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Attribute and field sit on one line here. The option is the same as the others.
        /// </summary>
        [DefaultTranslation("All")] public static JaldatiaNutrientConditionsViewFilter All;

        [DefaultTranslation("With conditions")]
        public static JaldatiaNutrientConditionsViewFilter WithConditions;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Hides the base lookup so the result is typed.
        /// </summary>
        public new static JaldatiaNutrientConditionsViewFilter GetByName(string name)
        {
            return NorrorelEnum.GetByName<JaldatiaNutrientConditionsViewFilter>(name);
        }

        /// <summary>
        /// Hides the base list so the result is typed.
        /// </summary>
        public new static List<JaldatiaNutrientConditionsViewFilter> GetAll()
        {
            return NorrorelEnum.GetAll<JaldatiaNutrientConditionsViewFilter>();
        }
    }
}

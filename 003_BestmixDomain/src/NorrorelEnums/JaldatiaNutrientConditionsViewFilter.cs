/*
 * Holds the two filter choices All and WithConditions as static fields of a NorrorelEnum-derived
 * class, each with a default display text. The typed GetByName and GetAll hide the inherited
 * members with new and forward to the generic lookups.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixNutrientConditionsViewFilter : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// The attribute and field sit on one line here, with the same effect as the split form
        /// below.
        /// </summary>
        [DefaultTranslation("All")] public static BestmixNutrientConditionsViewFilter All;

        [DefaultTranslation("With conditions")]
        public static BestmixNutrientConditionsViewFilter WithConditions;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public new static BestmixNutrientConditionsViewFilter GetByName(string name)
        {
            return NorrorelEnum.GetByName<BestmixNutrientConditionsViewFilter>(name);
        }

        public new static List<BestmixNutrientConditionsViewFilter> GetAll()
        {
            return NorrorelEnum.GetAll<BestmixNutrientConditionsViewFilter>();
        }
    }
}

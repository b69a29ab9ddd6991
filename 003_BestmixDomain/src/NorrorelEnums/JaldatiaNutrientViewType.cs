/*
 * Lists four view choices for nutrients, All, WithConstraints, WithValues and LimitedBySwing, as a
 * sealed NorrorelEnum-derived class with default display texts and a translate token. Typed
 * GetByName and GetAll hide the base members with new and forward to the generic NorrorelEnum
 * lookups.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public sealed class BestmixNutrientViewType: NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// No DisplaySequence is set on these fields, unlike some sibling classes.
        /// </summary>
        [DefaultTranslation("All")]
        public static BestmixNutrientViewType All;

        [DefaultTranslation("With constraints")]
        public static BestmixNutrientViewType WithConstraints;

        [DefaultTranslation("With values")]
        public static BestmixNutrientViewType WithValues;

        [DefaultTranslation("Limited by swing")]
        public static BestmixNutrientViewType LimitedBySwing;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public new static BestmixNutrientViewType GetByName(string name)
        {
            return NorrorelEnum.GetByName<BestmixNutrientViewType>(name);
        }

        public new static List<BestmixNutrientViewType> GetAll()
        {
            return NorrorelEnum.GetAll<BestmixNutrientViewType>();
        }
    }
}

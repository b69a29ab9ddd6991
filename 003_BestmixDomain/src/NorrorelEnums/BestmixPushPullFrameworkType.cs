/*
 * Defines the two choices a push/pull framework can apply to, recipes or ingredients, as a domain
 * sub-type whose values are public static fields. GetByName and GetAll forward to the generic
 * lookups of the base enum and give back results typed as this class.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixPushPullFrameworkType : NorrorelDomainSubType
    {
        #region Variables

        /// <summary>
        /// DisplaySequence gives Recipes the value 1 and Ingredients the value 2, so the display
        /// order is set here and not by field order or by name.
        /// </summary>
        [DefaultTranslation("Recipes")]
        [DisplaySequence(1)]
        public static BestmixPushPullFrameworkType Recipes;

        [DefaultTranslation("Ingredients")]
        [DisplaySequence(2)]
        public static BestmixPushPullFrameworkType Ingredients;

        #endregion

        #region NorrorelEnum Members

        public new static BestmixPushPullFrameworkType GetByName(string name)
        {
            // The generic lookup is typed through the base class, so the cast narrows its result
            // to this type for callers.
            return (BestmixPushPullFrameworkType) NorrorelEnum.GetByName<BestmixPushPullFrameworkType>(name);
        }

        public static System.Collections.Generic.List<BestmixPushPullFrameworkType> GetAll()
        {
            return GetAll<BestmixPushPullFrameworkType>();
        }

        #endregion
    }
}

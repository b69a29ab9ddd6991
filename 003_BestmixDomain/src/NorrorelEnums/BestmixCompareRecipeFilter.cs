/*
 * Defines three filters for comparing recipes, All, With values and With difference, as
 * translatable NorrorelEnum instances. GetByName and GetAll forward to the base generic lookups
 * with this type as the argument.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixCompareRecipeFilter : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("All")]
        public static BestmixCompareRecipeFilter All;
        [DefaultTranslation("With values")]
        public static BestmixCompareRecipeFilter WithValues;
        [DefaultTranslation("With difference")]
        public static BestmixCompareRecipeFilter WithDifference;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public BestmixCompareRecipeFilter()
        {
        }

        /// <summary>
        /// Any rules for unknown names belong to the base lookup.
        /// </summary>
        public static BestmixCompareRecipeFilter GetByName(string name)
        {
            return GetByName<BestmixCompareRecipeFilter>(name);
        }

        public static System.Collections.Generic.List<BestmixCompareRecipeFilter> GetAll()
        {
            return GetAll<BestmixCompareRecipeFilter>();
        }
    }
}

/*
 * Lists the tabs of a recipe overview that a comparison can take its data from, each with a
 * default caption, and offers a typed lookup by name. The members carry no DisplaySequence tag, so
 * the order of the tabs is not set here.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class CompareRecipeOverviewSourceTab : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// The space between the attribute name and its argument list is legal C# and does not
        /// change the attribute.
        /// </summary>
        [DefaultTranslation ("Composition")]
        public static CompareRecipeOverviewSourceTab Composition;

        [DefaultTranslation ("Consolidated composition")]
        public static CompareRecipeOverviewSourceTab ConsolidatedComposition;

        [DefaultTranslation ("Analysis")]
        public static CompareRecipeOverviewSourceTab Analysis;

        [DefaultTranslation ("Input parameters")]
        public static CompareRecipeOverviewSourceTab InputParameters;

        [DefaultTranslation ("Result parameters")]
        public static CompareRecipeOverviewSourceTab ResultParameters;

        [DefaultTranslation ("Price")]
        public static CompareRecipeOverviewSourceTab Price;

        /// <summary>
        /// The three external tabs (sum, ratio, combination) are distinct members with distinct
        /// captions, so code that compares members must name each one.
        /// </summary>
        [DefaultTranslation ("External sum")]
        public static CompareRecipeOverviewSourceTab ExternalSum;

        [DefaultTranslation ("External ratio")]
        public static CompareRecipeOverviewSourceTab ExternalRatio;

        [DefaultTranslation ("External combination")]
        public static CompareRecipeOverviewSourceTab ExternalCombination;

        [DefaultTranslation ("Declaration")]
        public static CompareRecipeOverviewSourceTab Declaration;

        public NorrorelTranslateToken TranslateToken
        {
            get; set;
        }

        /// <summary>
        /// Declared new so the result is typed to this class. There is no typed GetAll here.
        /// </summary>
        public static new CompareRecipeOverviewSourceTab GetByName(string name)
        {
            return NorrorelEnum.GetByName<CompareRecipeOverviewSourceTab>(name);
        }
    }
}

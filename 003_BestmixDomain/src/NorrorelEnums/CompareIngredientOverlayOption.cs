/*
 * Holds the three sources an ingredient comparison can draw from, general data or a site or
 * customer overlay, each with a default caption. No typed lookups are declared here.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class CompareIngredientOverlayOption : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// The general value stands apart from the two overlays; which overlay applies is a choice
        /// between separate members, not a combination.
        /// </summary>
        [DefaultTranslation("General")]
        public static CompareIngredientOverlayOption General;

        [DefaultTranslation("Site overlay")]
        public static CompareIngredientOverlayOption SiteOverlay;

        [DefaultTranslation("Customer overlay")]
        public static CompareIngredientOverlayOption CustomerOverlay;

        public NorrorelTranslateToken TranslateToken
        {
            get; set;
        }
    }
}

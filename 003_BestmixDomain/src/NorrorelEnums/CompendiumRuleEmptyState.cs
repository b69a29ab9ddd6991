/*
 * Holds the two empty states a list of compendium rules can show, each with the same "Empty" image
 * and its own message. The message tells whether there was nothing to show or nothing had been
 * selected.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class CompendiumRuleEmptyState : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Both members share one image, so only the caption tells them apart.
        /// </summary>
        [ImageName("Empty"), DefaultTranslation("No items available")]
        public static CompendiumRuleEmptyState NoItemsAvailable;

        [ImageName("Empty"), DefaultTranslation("No compendium rules selected")]
        public static CompendiumRuleEmptyState NoCompendiumRulesSelected;

        public NorrorelTranslateToken TranslateToken
        {
            get; set;
        }
    }
}

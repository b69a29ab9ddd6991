/*
 * Holds the actions that can be taken when a declaration category reaches a threshold. It has a
 * single member, NoSplit, with a default caption and no typed lookups.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class DeclarationCategoryActionForThreshold : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// The only member, so any value of this type that is not null is NoSplit.
        /// </summary>
        [DefaultTranslation("No split")]
        public static DeclarationCategoryActionForThreshold NoSplit;

        public NorrorelTranslateToken TranslateToken
        {
            get; set;
        }
    }
}

/*
 * Lists the fourteen product properties a saved query can select, as NorrorelEnum members. Each
 * member has its default display text in its attribute, and each instance has a settable translate
 * token for translated display.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Product.Enums
{
    /// <summary>
    /// Selectable product properties for a saved query. Each member is declared null here and is
    /// expected to be filled by the NorrorelEnum base; the attribute gives the default display text
    /// used for translation.
    /// </summary>
    public class ProductProperty : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslationAttribute("Code")]
        public static ProductProperty Code = null;

        [DefaultTranslationAttribute("Description")]
        public static ProductProperty Description = null;

        [DefaultTranslationAttribute("Extended description")]
        public static ProductProperty ExtendedDescription = null;

        [DefaultTranslationAttribute("Folder")]
        public static ProductProperty Folder = null;

        [DefaultTranslationAttribute("Animal type")]
        public static ProductProperty AnimalType = null;

        [DefaultTranslationAttribute("Site")]
        public static ProductProperty Site = null;

        [DefaultTranslationAttribute("Inclusion rate")]
        public static ProductProperty InclusionRate = null;

        [DefaultTranslationAttribute("Analysis")]
        public static ProductProperty Analysis = null;

        /// <summary>
        /// Composition and ConsolidatedComposition are separate members with separate display
        /// texts.
        /// </summary>
        [DefaultTranslationAttribute("Composition")]
        public static ProductProperty Composition = null;

        [DefaultTranslationAttribute("Consolidated composition")]
        public static ProductProperty ConsolidatedComposition = null;

        [DefaultTranslationAttribute("Parameters")]
        public static ProductProperty Parameters = null;

        [DefaultTranslationAttribute("Library")]
        public static ProductProperty Library = null;

        /// <summary>
        /// The member name is Ghs, while its default display text is the upper-case "GHS".
        /// </summary>
        [DefaultTranslationAttribute("GHS")]
        public static ProductProperty Ghs = null;

        /// <summary>
        /// CompendiumRule is the last member declared.
        /// </summary>
        [DefaultTranslationAttribute("Compendium rule")]
        public static ProductProperty CompendiumRule = null;

        /// <summary>
        /// Any caller can set this instance token; nothing in this class assigns it.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}

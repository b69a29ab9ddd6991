namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Bestmix pricelist sources.
    /// </summary>
    public class BestmixPricelistSource : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Defines a recipe bestmix pricelist source.
        /// </summary>
        [DefaultTranslation("Recipe")]
        public static BestmixPricelistSource Recipe;

        /// <summary>
        /// Defines a dimension bestmix pricelist source.
        /// </summary>
        [DefaultTranslation("Dimension")]
        public static BestmixPricelistSource Dimension;

        /// <summary>
        /// Gets or sets the translate token.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; } = null;
    }
}

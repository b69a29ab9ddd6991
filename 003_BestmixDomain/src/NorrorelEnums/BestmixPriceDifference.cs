namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Describes a Bestmix price difference type.
    /// </summary>
    public class BestmixPriceDifference : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Defines the pricelist absolute bestmix price difference type.
        /// </summary>
        [DefaultTranslation("Absolute")]
        [DisplaySequence(1)]
        public static BestmixPriceDifference Absolute;

        /// <summary>
        /// Defines the pricelist percentual bestmix price difference type.
        /// </summary>
        [DefaultTranslation("Percentual")]
        [DisplaySequence(2)]
        public static BestmixPriceDifference Percentual;

        /// <summary>
        /// Defines the pricelist absolute and percentual bestmix price difference type.
        /// </summary>
        [DefaultTranslation("Absolute and percentual")]
        [DisplaySequence(2)]
        public static BestmixPriceDifference AbsoluteAndPercentual;

        /// <summary>
        /// Gets or sets the translate token.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; } = null;

        /// <summary>
        /// Returns the BestmixPriceDifference matching the name.
        /// </summary>
        /// <param name="name">The name of the BestmixPriceDifference</param>
        /// <returns>The BestmixPriceDifference matching the name</returns>
        public static BestmixPriceDifference GetByName(string name)
        {
            // Lookup by name is delegated to the framework base; an unknown name behaves as the
            // base class defines.
            return GetByName<BestmixPriceDifference>(name);
        }

        /// <summary>
        /// Returns all BestmixPriceDifference items.
        /// </summary>
        /// <returns>A list of all BestmixPriceDifference</returns>
        public static List<BestmixPriceDifference> GetAll()
        {
            // Percentual and AbsoluteAndPercentual share display sequence 2, so the order between
            // those two depends on the framework base.
            return GetAll<BestmixPriceDifference>();
        }
    }
}

namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Describes the options fo the Price Base enum
    /// </summary>
    public class BestmixPriceBase : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Defines the price on product.
        /// </summary>
        [DefaultTranslation("On product")]
        public static NorrorelEnum OnProduct;

        /// <summary>
        /// Defines the price on dry matter.
        /// </summary>
        [DefaultTranslation("On DM")]
        public static NorrorelEnum OnDryMatter;

        /// <summary>
        /// Defines the price on percent dry matter.
        /// </summary>
        [DefaultTranslation("% DM")]
        public static NorrorelEnum OnPercentDryMatter;

        /// <summary>
        /// Gets or sets the translate token.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; } = null;

        /// <summary>
        /// Returns the BestmixPriceBase matching the name
        /// </summary>
        /// <param name="name">The name of the BestmixPriceBase</param>
        /// <returns>The BestmixPriceBase matching the name</returns>
        public static BestmixPriceBase GetByName(string name)
        {
            // The static fields are typed as NorrorelEnum rather than BestmixPriceBase, so what this
            // lookup returns depends on how the framework base matches them.
            return GetByName<BestmixPriceBase>(name);
        }

        /// <summary>
        /// Returns all BestmixPriceBase items
        /// </summary>
        /// <returns>A list of all BestmixPriceBase</returns>
        public static List<BestmixPriceBase> GetAll()
        {
            // The fields are declared as NorrorelEnum, so which of them this returns depends on how
            // the framework base collects values.
            return GetAll<BestmixPriceBase>();
        }
    }
}

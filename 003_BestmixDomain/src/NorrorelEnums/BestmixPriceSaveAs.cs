namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// The Bestmix prices "save as" options.
    /// </summary>
    public class BestmixPriceSaveAs : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Defines save as customer overlay
        /// </summary>
        [DefaultTranslation("Save prices as customer overlay")]
        public static BestmixPriceSaveAs CustomerOverlay;

        /// <summary>
        /// Defines save as site overlay
        /// </summary>
        [DefaultTranslation("Save prices as site overlay")]
        public static BestmixPriceSaveAs SiteOverlay;

        /// <summary>
        /// Defines save as original
        /// </summary>
        [DefaultTranslation("Save prices as original")]
        public static BestmixPriceSaveAs Original;

        /// <summary>
        /// Gets or sets the translate token.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; } = null;

        /// <summary>
        /// Returns the BestmixPriceSaveAs matching the name
        /// </summary>
        /// <param name="name">The name of the BestmixPriceSaveAs</param>
        /// <returns>The BestmixPriceSaveAs matching the name</returns>
        public static BestmixPriceSaveAs GetByName(string name)
        {
            // Lookup by name is delegated to the framework base; an unknown name behaves as the
            // base class defines.
            return GetByName<BestmixPriceSaveAs>(name);
        }

        /// <summary>
        /// Returns all BestmixPriceSaveAs for customers.
        /// </summary>
        /// <returns>A list of all BestmixPriceSaveAs</returns>
        public static List<BestmixPriceSaveAs> GetCustomerPriceSaveAs()
        {
            // Customers may only save as a customer overlay or as the original, never as a site
            // overlay; a new list is built on each call, so callers may change it freely.
            return new List<BestmixPriceSaveAs>
            {
                CustomerOverlay,
                Original
            };
        }

        /// <summary>
        /// Returns all BestmixPriceSaveAs for sites.
        /// </summary>
        /// <returns>A list of all BestmixPriceSaveAs</returns>
        public static List<BestmixPriceSaveAs> GetSitePriceSaveAs()
        {
            // Sites may only save as a site overlay or as the original, never as a customer
            // overlay; a new list is built on each call.
            return new List<BestmixPriceSaveAs>
            {
                SiteOverlay,
                Original
            };
        }

        /// <summary>
        /// Returns all BestmixPriceSaveAs items
        /// </summary>
        /// <returns>A list of all BestmixPriceSaveAs</returns>
        public static List<BestmixPriceSaveAs> GetAll()
        {
            // Unlike the customer and site lists, this returns all three options, site and
            // customer overlay included.
            return GetAll<BestmixPriceSaveAs>();
        }
    }
}

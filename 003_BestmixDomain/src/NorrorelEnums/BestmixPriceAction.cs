namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Describes BestmixPriceAction
    /// </summary>
    public class BestmixPriceAction : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Defines an ingredient not available bestmix price action
        /// </summary>
        [DefaultTranslation("Set ingredient as not available")]
        public static BestmixPriceAction IngredientNotAvailable;

        /// <summary>
        /// Defines a default price bestmix price action
        /// </summary>
        [DefaultTranslation("Use a default price")]
        public static BestmixPriceAction Price;

        /// <summary>
        /// Gets or sets the translate token.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; } = null;

        /// <summary>
        /// Returns the BestmixPriceAction matching the name
        /// </summary>
        /// <param name="name">The name of the BestmixPriceAction</param>
        /// <returns>The BestmixPriceAction matching the name</returns>
        public static BestmixPriceAction GetByName(string name)
        {
            // Lookup by name is delegated to the framework base; an unknown name behaves as the
            // base class defines.
            return GetByName<BestmixPriceAction>(name);
        }

        /// <summary>
        /// Returns all BestmixPriceAction items
        /// </summary>
        /// <returns>A list of all BestmixPriceAction</returns>
        public static List<BestmixPriceAction> GetAll()
        {
            // Returns the not available and default price actions as the framework base enumerates
            // them.
            return GetAll<BestmixPriceAction>();
        }
    }
}

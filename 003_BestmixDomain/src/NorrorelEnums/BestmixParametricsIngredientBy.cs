namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// The Bestmix Parametrics Ingredient By
    /// </summary>
    public class BestmixParametricsIngredientBy : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Defines the Price ingredient selection 
        /// </summary>
        [DefaultTranslation("Price")]
        public static BestmixParametricsIngredientBy Price;

        /// <summary>
        /// Defines the Nutrient ingredient selection 
        /// </summary>
        [DefaultTranslation("Nutrient")]
        public static BestmixParametricsIngredientBy Nutrient;
    
        /// <summary>
        /// Gets or sets the translate token.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; } = null;

        /// <summary>
        /// Returns the BestmixParametricsIngredientBy matching the name
        /// </summary>
        /// <param name="name">The name of the BestmixParametricsIngredientBy</param>
        /// <returns>The BestmixParametricsIngredientBy matching the name</returns>
        public static BestmixParametricsIngredientBy GetByName(string name)
        {
            // Lookup by name is delegated to the framework base; the result for an unknown name
            // follows the base class.
            return GetByName<BestmixParametricsIngredientBy>(name);
        }

        /// <summary>
        /// Returns all BestmixParametricsIngredientBy items
        /// </summary>
        /// <returns>A list of all BestmixParametricsIngredientBy</returns>
        public static List<BestmixParametricsIngredientBy> GetAll()
        {
            // Returns the Price and Nutrient selections as the framework base enumerates them.
            return GetAll<BestmixParametricsIngredientBy>();
        }
    }
}

using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// A type of dilutor
    /// </summary>
    public class BestmixDilutorType : NorrorelDomainSubType
    {
        /// <summary>
        /// Dilutor type with optimized recipe and empty activeIngredients.
        /// </summary>
        [DefaultTranslation("Recipe")]
        public static BestmixDilutorType Recipe;

        /// <summary>
        /// Dilutor type with <see cref="BestmixIngredientId"/> to optimize together with the user selected ingredients.
        /// </summary>
        [DefaultTranslation("Ingredient")]
        public static BestmixDilutorType Ingredient;

        /// <summary>
        /// Gets all DilutorTypes.
        /// </summary>
        /// <returns>All DilutorTypes.</returns>
        public static List<BestmixDilutorType> GetAll()
        {
            // Returns both dilutor types, Recipe and Ingredient.
            return GetAll<BestmixDilutorType>();
        }
    }
}

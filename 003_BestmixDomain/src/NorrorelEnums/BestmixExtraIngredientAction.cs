/*
 * Enumerates the eight ways an extra ingredient can be applied to a composition, each with a
 * default translation and a per-instance TranslateToken. Besides name lookup and the full list,
 * GetForPostProcessing returns a fixed subset of five actions.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Gets the extra ingredient action.
    /// </summary>
    public class BestmixExtraIngredientAction : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// The first five actions, in this order, are the ones GetForPostProcessing returns.
        /// </summary>
        [DefaultTranslation("Add on top - batch weight is adjusted")]
        public static BestmixExtraIngredientAction AddOnTopBatchWeightIsAdjusted;
        [DefaultTranslation("Add as part - materials are proportionally adjusted")]
        public static BestmixExtraIngredientAction AddAsPartMaterialsAreProportionallyAdjusted;
        [DefaultTranslation("Add as part - highest amount material is adjusted")]
        public static BestmixExtraIngredientAction AddAsPartHighestAmountMaterialIsAdjusted;
        [DefaultTranslation("Add as part - floater material is adjusted")]
        public static BestmixExtraIngredientAction AddAsPartFloaterMaterialIsAdjusted;
        [DefaultTranslation("Add as part - selected ingredient is adjusted")]
        public static BestmixExtraIngredientAction AddAsPartSelectedIngredientIsAdjusted;
        /// <summary>
        /// The two "via nutrient value" actions and ReplaceEntireComposition are left out of
        /// GetForPostProcessing.
        /// </summary>
        [DefaultTranslation("Add as part via nutrient value - floater or highest amount material is adjusted ")]
        public static BestmixExtraIngredientAction AddAsPartViaNutrientValueFloaterOrHighestAmountMaterialIsAdjusted;
        [DefaultTranslation("Add on top via nutrient value - batch weight is adjusted ")]
        public static BestmixExtraIngredientAction AddOnTopViaNutrientValueBatchWeightIsAdjusted;
        [DefaultTranslation("Replace entire composition")]
        public static BestmixExtraIngredientAction ReplaceEntireComposition;

        /// <summary>
        /// Instance property required by IHasTranslateToken; it is set per instance and is distinct
        /// from the DefaultTranslation attributes on the fields.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Gets the <see cref="BestmixExtraIngredientAction"/> instance by name.
        /// </summary>
        /// <param name="name">The name.</param>
        public static BestmixExtraIngredientAction GetByName(string name) => GetByName<BestmixExtraIngredientAction>(name);

        /// <summary>
        /// Gets all <see cref="BestmixExtraIngredientAction"/> instances.
        /// </summary>
        public static List<BestmixExtraIngredientAction> GetAll() => GetAll<BestmixExtraIngredientAction>();

        /// <summary>
        /// Builds a new list on every call, so a caller may add to it or remove from it without
        /// affecting other callers or the static fields.
        /// </summary>
        public static List<BestmixExtraIngredientAction> GetForPostProcessing()
        {
            // Entries follow declaration order, from AddOnTopBatchWeightIsAdjusted to
            // AddAsPartSelectedIngredientIsAdjusted; a new action is not included until it is
            // added here by hand.
            return new List<BestmixExtraIngredientAction>
            {
                AddOnTopBatchWeightIsAdjusted,
                AddAsPartMaterialsAreProportionallyAdjusted,
                AddAsPartHighestAmountMaterialIsAdjusted,
                AddAsPartFloaterMaterialIsAdjusted,
                AddAsPartSelectedIngredientIsAdjusted
            };
        }
    }
}

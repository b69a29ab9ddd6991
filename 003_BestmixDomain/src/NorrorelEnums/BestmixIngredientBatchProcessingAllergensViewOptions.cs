/*
 * Declares the two arrangements of a batch-processing allergen view, per ingredient or per
 * allergen, as static instances on the framework's enum base with default English labels. No
 * display sequence attribute is set, so nothing in this class fixes their display order.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    public class BestmixIngredientBatchProcessingAllergensViewOptions : NorrorelEnum, IHasTranslateToken
    {
        #region Public Fields

        [DefaultTranslation("Ingredient")]
        public static BestmixIngredientBatchProcessingAllergensViewOptions ViewPerIngredient;
        
        [DefaultTranslation("Allergen")]
        public static BestmixIngredientBatchProcessingAllergensViewOptions ViewPerAllergen;

        #endregion

        #region Public Properties

        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region Public Methods

        public static BestmixIngredientBatchProcessingAllergensViewOptions GetByName(string name)
        {
            return GetByName<BestmixIngredientBatchProcessingAllergensViewOptions>(name);
        }

        /// <summary>
        /// Passes this type to the base helper; like GetByName, it keeps no state of its own.
        /// </summary>
        public static List<BestmixIngredientBatchProcessingAllergensViewOptions> GetAll()
        {
            return GetAll<BestmixIngredientBatchProcessingAllergensViewOptions>();
        }

        #endregion 
    }
}

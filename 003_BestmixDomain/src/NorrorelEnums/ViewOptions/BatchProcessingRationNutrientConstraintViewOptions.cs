/*
 * Declares three ways to view batch-processing ration nutrient constraints (per nutrient, per
 * ration, or per ration and nutrient) as translatable NorrorelEnum values, with typed lookups.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums.ViewOptions
{
    public class BatchProcessingRationNutrientConstraintViewOptions : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Nutrient")]
        public static BatchProcessingRationNutrientConstraintViewOptions ViewPerNutrient;

        [DefaultTranslation("Ration")]
        public static BatchProcessingRationNutrientConstraintViewOptions ViewPerRation;

        [DefaultTranslation("Ration and nutrient")]
        public static BatchProcessingRationNutrientConstraintViewOptions ViewPerRationAndNutrient;

        #region IHasTranslateToken

        /// <inheritdoc />
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion IHasTranslateToken

        /// <summary>
        /// Shadows the base GetByName with new and forwards to the generic overload, so the result
        /// is already typed as this class.
        /// </summary>
        public new static BatchProcessingRationNutrientConstraintViewOptions GetByName(string name)
        {
            return GetByName<BatchProcessingRationNutrientConstraintViewOptions>(name);
        }

        /// <summary>
        /// Returns the values as a typed list through the generic GetAll, so callers need not cast
        /// each element.
        /// </summary>
        public static new List<BatchProcessingRationNutrientConstraintViewOptions> GetAll()
        {
            return GetAll<BatchProcessingRationNutrientConstraintViewOptions>();
        }
    }
}

/*
 * Lists the nutrient requirement kinds as static instances of an enum-style class. Name lookup and
 * the full listing delegate to the generic NorrorelEnum helpers. The other static methods return
 * fixed subsets suited to compliance, recipes and ingredients, end products and rations. Each of
 * these methods builds a new list on every call, so a caller can change its copy without affecting
 * other callers.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis.Enums
{
    /// <summary>
    /// Fixed set of requirement kinds; each has a plain form and an end product form, and the
    /// fields are filled by the NorrorelEnum base.
    /// </summary>
    public class NutrientRequirement : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Value")]
        public static NutrientRequirement Value;
        [DefaultTranslation("Value on end product")]
        public static NutrientRequirement ValueOnEndProduct;
        [DefaultTranslation("Target")]
        public static NutrientRequirement Target;
        [DefaultTranslation("Target on end product")]
        public static NutrientRequirement TargetOnEndProduct;
        [DefaultTranslation("Minimum")]
        public static NutrientRequirement Minimum;
        [DefaultTranslation("Minimum on end product")]
        public static NutrientRequirement MinimumOnEndProduct;
        [DefaultTranslation("Maximum")]
        public static NutrientRequirement Maximum;
        [DefaultTranslation("Maximum on end product")]
        public static NutrientRequirement MaximumOnEndProduct;
        [DefaultTranslation("Lower limit")]
        public static NutrientRequirement LowerLimit;
        [DefaultTranslation("Lower limit on end product")]
        public static NutrientRequirement LowerLimitOnEndProduct;
        [DefaultTranslation("Upper limit")]
        public static NutrientRequirement UpperLimit;
        [DefaultTranslation("Upper limit on end product")]
        public static NutrientRequirement UpperLimitOnEndProduct;

        /// <summary>
        /// Required by IHasTranslateToken. Nothing in this class assigns it.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        public static NutrientRequirement GetByName(string name)
        {
            return GetByName<NutrientRequirement>(name);
        }

        public static List<NutrientRequirement> GetAll()
        {
            return GetAll<NutrientRequirement>();
        }

        /// <summary>
        /// Returns seven entries: all six plain forms plus ValueOnEndProduct. The other end-product
        /// forms are left out.
        /// </summary>
        public static List<NutrientRequirement> GetAllForCompliance()
        {
            return new List<NutrientRequirement>
            {
               Value,
               ValueOnEndProduct,
               Target,
               Minimum,
               Maximum,
               LowerLimit,
               UpperLimit
            };
        }

        /// <summary>
        /// Recipes and ingredients support only Value and its end-product form.
        /// </summary>
        public static List<NutrientRequirement> GetAllForRecipeAndIngredient()
        {
            return new List<NutrientRequirement>
            {
                Value,
                ValueOnEndProduct
            };
        }

        /// <summary>
        /// Returns the six end-product forms. NutrientCondition.IsForEndProduct checks the same six
        /// names, so the two must be kept in step.
        /// </summary>
        public static List<NutrientRequirement> GetAllOnEndProduct()
        {
            return new List<NutrientRequirement>
            {
                ValueOnEndProduct,
                TargetOnEndProduct,
                MinimumOnEndProduct,
                MaximumOnEndProduct,
                LowerLimitOnEndProduct,
                UpperLimitOnEndProduct
            };
        }

        /// <summary>
        /// Rations support only the plain Value requirement.
        /// </summary>
        public static List<NutrientRequirement> GetAllForRation()
        {
            return new List<NutrientRequirement>
            {
                Value
            };
        }
    }
}

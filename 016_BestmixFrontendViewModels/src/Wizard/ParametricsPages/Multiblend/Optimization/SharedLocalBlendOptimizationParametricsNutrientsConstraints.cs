/*
 * Local nutrient-constraint parametrics: derives directly from the abstract local base, not from
 * the consolidated kind, so it holds no formula id. It copies the nutrient id, constraint type
 * name and number of decimals from its wizard argument. It builds the optimization argument from
 * the material, the nutrient and the constraint type.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Multiblend.Optimization
{
    public class SharedLocalBlendOptimizationParametricsNutrientsConstraints : SharedLocalBlendOptimizationParametricsConstraints
    {
        public int NutrientId { get; }

        public string ConstraintTypeName { get; }

        public int NumberOfDecimals { get; }

        #region Constructors

        public SharedLocalBlendOptimizationParametricsNutrientsConstraints(
            RecipeMultiblendViewModelHelper viewModelHelper,
            RecipeMultiblendShowLocalNutrientConstraintsOptimizationParametricsWizardArg parametricsArg,
            RecipeMultiblendOptimizationParametricsWizardValidationResult validationResult,
            RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg,
            bool isStepRequired)
            : base(viewModelHelper, parametricsArg, validationResult, recipeMultiblendOptimizeArg, isStepRequired)
        {
            // These three values are copied once, after the base constructors run, and cannot
            // change afterward because the properties have no setters.
            NutrientId = parametricsArg.NutrientId;

            ConstraintTypeName = parametricsArg.ConstraintTypeName;

            NumberOfDecimals = parametricsArg.NumberOfDecimals;
        }

        #endregion

        /// <summary>
        /// Uses the overload ordered MaterialTypedId, NutrientId, ConstraintTypeName.
        /// NumberOfDecimals stays on the instance and is not passed into the argument.
        /// </summary>
        public override RecipeMultiblendOptimizationParametricsArg GetRecipeMultiblendOptimizationParametricsArg() => new(CurrentValue,
                                                                                                                         FromTillStep,
                                                                                                                         MaterialTypedId,
                                                                                                                         NutrientId,
                                                                                                                         ConstraintTypeName,
                                                                                                                         ParametricsTargetName,
                                                                                                                         RecipeMultiblendOptimizeArg);
    }
}

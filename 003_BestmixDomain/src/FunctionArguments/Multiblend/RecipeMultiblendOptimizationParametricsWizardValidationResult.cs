/*
 * Reports five separate flags from validating a parametrics wizard: whether any recipe is of
 * single-blend type, whether it is a blend optimization, whether several dimensions share a price
 * list, whether the project's optimization status is optimal, and whether a material without a
 * price is not available. All are set once in the constructor and are read-only afterwards.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendOptimizationParametricsWizardValidationResult:CustomFunctionArgument
    {
        public RecipeMultiblendOptimizationParametricsWizardValidationResult(bool hasRecipesTypeSingleblend, bool isBlendOptimization, bool isMultiDimensionWithSharedPricelist, bool projectOptimizationStatusIsOptimal, bool materialWithoutPriceNotAvailable)
        {
            HasRecipesTypeSingleblend = hasRecipesTypeSingleblend;
            IsBlendOptimization = isBlendOptimization;
            IsMultiDimensionWithSharedPricelist = isMultiDimensionWithSharedPricelist;
            ProjectOptimizationStatusIsOptimal = projectOptimizationStatusIsOptimal;
            MaterialWithoutPriceNotAvailable = materialWithoutPriceNotAvailable;
        }
        public bool HasRecipesTypeSingleblend { get; }
        public bool IsBlendOptimization { get; }
        public bool IsMultiDimensionWithSharedPricelist { get; }
        public bool ProjectOptimizationStatusIsOptimal { get; }
        public bool MaterialWithoutPriceNotAvailable { get; }
    }
}

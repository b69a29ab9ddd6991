/*
 * Per-site constraint parametrics built with a primary constructor. It passes the wizard
 * argument's SiteId to the global base and adds a dimension id, so the argument names both the
 * dimension and the site. IsStepRequired is computed through the global base chain, not supplied
 * by the caller.
 */
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Multiblend.Optimization
{
    public class SharedPerSiteBlendOptimizationParametricsConstraints(
        RecipeMultiblendViewModelHelper viewModelHelper,
        RecipeMultiblendShowPerSiteConstraintsOptimizationParametricsWizardArg parametricsArg,
        RecipeMultiblendOptimizationParametricsWizardValidationResult validationResult,
        RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg) : SharedGlobalBlendOptimizationParametricsConstraints(viewModelHelper, parametricsArg, validationResult, recipeMultiblendOptimizeArg, parametricsArg.SiteId)
    {
        /// <summary>
        /// Initialized from the primary constructor parameter and fixed afterward.
        /// </summary>
        public int DimensionId { get; } = parametricsArg.DimensionId;

        /// <summary>
        /// Puts DimensionId before SiteId, with both ahead of MaterialTypedId. It overrides the
        /// global version, which passes only SiteId.
        /// </summary>
        public override RecipeMultiblendOptimizationParametricsArg GetRecipeMultiblendOptimizationParametricsArg() => new(CurrentValue,
                                                                                                                         FromTillStep,
                                                                                                                         DimensionId,
                                                                                                                         SiteId,
                                                                                                                         MaterialTypedId,
                                                                                                                         ParametricsTargetName,
                                                                                                                         RecipeMultiblendOptimizeArg);
    }
}

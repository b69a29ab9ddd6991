/*
 * Global blend constraint parametrics: adds a site id to the shared base and builds the
 * optimization argument from it. IsStepRequired is computed by the base from the column header and
 * validation flags, because this constructor calls the base overload without an explicit flag.
 */
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Multiblend.Optimization
{
    public class SharedGlobalBlendOptimizationParametricsConstraints : SharedBlendOptimizationParametrics
    {
        /// <summary>
        /// Set only by the constructor. SharedPerSiteBlendOptimizationParametricsConstraints fills
        /// it from its wizard argument's SiteId.
        /// </summary>
        public int SiteId { get; }

        #region Constructors

        public SharedGlobalBlendOptimizationParametricsConstraints(
            RecipeMultiblendViewModelHelper viewModelHelper,
            RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg,
            RecipeMultiblendOptimizationParametricsWizardValidationResult validationResult,
            RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg,
            int siteId)
            : base(viewModelHelper, parametricsArg, validationResult, recipeMultiblendOptimizeArg)
        {
            SiteId = siteId;
        }

        #endregion

        /// <summary>
        /// Uses the overload that takes SiteId as an int between FromTillStep and MaterialTypedId;
        /// no formula id is passed.
        /// </summary>
        public override RecipeMultiblendOptimizationParametricsArg GetRecipeMultiblendOptimizationParametricsArg() => new(CurrentValue,
                                                                                                                         FromTillStep,
                                                                                                                         SiteId,
                                                                                                                         MaterialTypedId,
                                                                                                                         ParametricsTargetName,
                                                                                                                         RecipeMultiblendOptimizeArg);
    }
}

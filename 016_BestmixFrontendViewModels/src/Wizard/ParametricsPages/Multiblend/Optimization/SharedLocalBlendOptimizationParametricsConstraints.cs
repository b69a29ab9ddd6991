/*
 * Abstract base for the local constraint kinds. It adds no members and only forwards to the base
 * constructor that takes IsStepRequired from the caller, so local parametrics never compute that
 * flag from the column header.
 */
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Multiblend.Optimization
{
    public abstract class SharedLocalBlendOptimizationParametricsConstraints : SharedBlendOptimizationParametrics
    {
        public SharedLocalBlendOptimizationParametricsConstraints(
            RecipeMultiblendViewModelHelper viewModelHelper,
            RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg,
            RecipeMultiblendOptimizationParametricsWizardValidationResult validationResult,
            RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg,
            bool isStepRequired)
            : base(viewModelHelper, parametricsArg, validationResult, recipeMultiblendOptimizeArg, isStepRequired)
        {

        }
    }
}

/*
 * Local consolidated-constraint parametrics: extends the abstract local base with the main formula
 * id from its wizard argument and builds the optimization argument around that id. The
 * step-required flag comes from the caller and is passed through unchanged.
 * SharedLocalBlendOptimizationParametricsMaterialConstraints derives from this class and reuses
 * MainFormulaTypedId.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Multiblend.Optimization
{
    public class SharedLocalBlendOptimizationParametricsConsolidatedConstraints : SharedLocalBlendOptimizationParametricsConstraints
    {
        /// <summary>
        /// Set once in the constructor, after the base constructors have copied the shared values.
        /// It is the formula id the argument carries in third place.
        /// </summary>
        public NorrorelTypedId MainFormulaTypedId { get; }

        #region Constructors

        public SharedLocalBlendOptimizationParametricsConsolidatedConstraints(
            RecipeMultiblendViewModelHelper viewModelHelper,
            RecipeMultiblendShowLocalConsolidatedConstraintsOptimizationParametricsWizardArg parametricsArg,
            RecipeMultiblendOptimizationParametricsWizardValidationResult validationResult,
            RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg,
            bool isStepRequired)
               : base(viewModelHelper, parametricsArg, validationResult, recipeMultiblendOptimizeArg, isStepRequired)
        {
            MainFormulaTypedId = parametricsArg.MainFormulaTypedId;
        }

        #endregion

        /// <summary>
        /// Passes MainFormulaTypedId before MaterialTypedId. The material subclass overrides this
        /// and also inserts MaterialParentFormulaTypedId between them.
        /// </summary>
        public override RecipeMultiblendOptimizationParametricsArg GetRecipeMultiblendOptimizationParametricsArg() => new(CurrentValue,
                                                                                                                         FromTillStep,
                                                                                                                         MainFormulaTypedId,
                                                                                                                         MaterialTypedId,
                                                                                                                         ParametricsTargetName,
                                                                                                                         RecipeMultiblendOptimizeArg);
    }
}

/*
 * Local material-constraint parametrics: extends the consolidated kind with the material's parent
 * formula id, so the argument carries the main formula, the parent formula and the material. Its
 * wizard argument is passed to the consolidated constructor, which reads MainFormulaTypedId from
 * it. The material wizard argument type must therefore convert to the consolidated one.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Multiblend.Optimization
{
    public class SharedLocalBlendOptimizationParametricsMaterialConstraints : SharedLocalBlendOptimizationParametricsConsolidatedConstraints
    {
        /// <summary>
        /// Assigned after every base constructor has run, so MainFormulaTypedId and the shared
        /// values are already in place when this is set.
        /// </summary>
        public NorrorelTypedId MaterialParentFormulaTypedId { get; }

        #region Constructors

        public SharedLocalBlendOptimizationParametricsMaterialConstraints(
            RecipeMultiblendViewModelHelper viewModelHelper,
            RecipeMultiblendShowLocalMaterialConstraintsOptimizationParametricsWizardArg parametricsArg,
            RecipeMultiblendOptimizationParametricsWizardValidationResult validationResult,
            RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg,
            bool isStepRequired)
            : base(viewModelHelper, parametricsArg, validationResult, recipeMultiblendOptimizeArg, isStepRequired)
        {
            MaterialParentFormulaTypedId = parametricsArg.MaterialParentFormulaTypedId;
        }

        #endregion

        /// <summary>
        /// Replaces the consolidated version with the seven-value overload, passing
        /// MainFormulaTypedId, MaterialParentFormulaTypedId and MaterialTypedId in that order.
        /// </summary>
        public override RecipeMultiblendOptimizationParametricsArg GetRecipeMultiblendOptimizationParametricsArg() => new(CurrentValue,
                                                                                                                         FromTillStep,
                                                                                                                         MainFormulaTypedId,
                                                                                                                         MaterialParentFormulaTypedId,
                                                                                                                         MaterialTypedId,
                                                                                                                         ParametricsTargetName,
                                                                                                                         RecipeMultiblendOptimizeArg);
    }
}

/*
 * Holds the values a multiblend optimization parametrics wizard works from. Some are copied at
 * construction from the wizard argument, the validation result and the optimize argument. Others
 * are mutable state that changes while the wizard runs. Derived classes add the identifiers their
 * kind of constraint needs and turn everything into a RecipeMultiblendOptimizationParametricsArg
 * through GetRecipeMultiblendOptimizationParametricsArg. The two constructors differ only in how
 * IsStepRequired is set: worked out here from the column header and validation flags, or taken
 * from the caller.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Parametrics;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Multiblend.Optimization
{
    public abstract class SharedBlendOptimizationParametrics : ISharedPendingChanges
    {
        public RecipeMultiblendViewModelHelper ViewModelHelper { get; }

        public double? CurrentValue { get; }

        public NorrorelTypedId MaterialTypedId { get; }

        public IEnumerable<NorrorelTypedId> OtherMaterialTypedIds { get; }

        public NorrorelTranslateToken ColumnHeaderToken { get; }

        public string ParametricsTargetName { get; }

        public bool HasRecipesTypeSingleblend { get; }

        public bool IsStepRequired { get; }

        public RecipeMultiblendOptimizeArg RecipeMultiblendOptimizeArg { get; }

        public NorrorelTranslateToken TargetDisplayToken { get; }

        /// <summary>
        /// HasPendingChanges, ForceRebuildResultsGrid, FromTillStep and
        /// OptimizationParametricsResult are the only settable members. No constructor sets them,
        /// so each starts at its type's default until other code assigns it.
        /// </summary>
        public bool HasPendingChanges { get; set; }

        public bool ForceRebuildResultsGrid { get; set; }

        /// <summary>
        /// Every GetRecipeMultiblendOptimizationParametricsArg override reads this, so it must be
        /// assigned before the argument is built, or the default value is passed on.
        /// </summary>
        public FromTillStep FromTillStep { get; set; }

        public RecipeMultiblendOptimizationParametricsResult OptimizationParametricsResult { get; set; }

        #region Constructors

        public SharedBlendOptimizationParametrics(
            RecipeMultiblendViewModelHelper viewModelHelper,
            RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg,
            RecipeMultiblendOptimizationParametricsWizardValidationResult validationResult,
            RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg)
        {
            ViewModelHelper = viewModelHelper;

            CurrentValue = parametricsArg.CurrentValue;

            MaterialTypedId = parametricsArg.MaterialTypedId;

            OtherMaterialTypedIds = parametricsArg.OtherMaterialTypedIds;

            ColumnHeaderToken = parametricsArg.ColumnHeaderToken;

            ParametricsTargetName = parametricsArg.ParametricsTarget;

            HasRecipesTypeSingleblend = validationResult.HasRecipesTypeSingleblend;

            RecipeMultiblendOptimizeArg = recipeMultiblendOptimizeArg;

            TargetDisplayToken = parametricsArg.TargetDisplayToken;

            // True when any one check holds: the header name is in
            // ValidColumnHeaderNamesWithoutPrices, validation reports a blend optimization, or
            // validation reports a multi-dimension case with a shared pricelist. With a header
            // outside the list and both flags false, the result is false. ColumnHeaderToken must
            // not be null here, since its Name is read.
            IsStepRequired = RecipeMultiblendShowOptimizationParametricsWizardArg.ValidColumnHeaderNamesWithoutPrices.Contains(ColumnHeaderToken.Name)
                || validationResult.IsBlendOptimization
                || validationResult.IsMultiDimensionWithSharedPricelist;
        }

        /// <summary>
        /// Does the same copying as the constructor above, but IsStepRequired comes straight from
        /// the caller with no check. The local constraint classes build through this one.
        /// </summary>
        public SharedBlendOptimizationParametrics(
            RecipeMultiblendViewModelHelper viewModelHelper,
            RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg,
            RecipeMultiblendOptimizationParametricsWizardValidationResult validationResult,
            RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg,
            bool isStepRequired)
        {
            ViewModelHelper = viewModelHelper;

            CurrentValue = parametricsArg.CurrentValue;

            MaterialTypedId = parametricsArg.MaterialTypedId;

            OtherMaterialTypedIds = parametricsArg.OtherMaterialTypedIds;

            ColumnHeaderToken = parametricsArg.ColumnHeaderToken;

            ParametricsTargetName = parametricsArg.ParametricsTarget;

            HasRecipesTypeSingleblend = validationResult.HasRecipesTypeSingleblend;

            RecipeMultiblendOptimizeArg = recipeMultiblendOptimizeArg;

            TargetDisplayToken = parametricsArg.TargetDisplayToken;

            IsStepRequired = isStepRequired;
        }

        #endregion

        /// <summary>
        /// The overrides each build the argument with their own constructor overload of
        /// RecipeMultiblendOptimizationParametricsArg. Each starts with CurrentValue and
        /// FromTillStep and ends with ParametricsTargetName and RecipeMultiblendOptimizeArg.
        /// </summary>
        public abstract RecipeMultiblendOptimizationParametricsArg GetRecipeMultiblendOptimizationParametricsArg();
    }
}

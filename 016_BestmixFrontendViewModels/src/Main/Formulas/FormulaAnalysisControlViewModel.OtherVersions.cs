// Other-generation versions of FormulaAnalysisControlViewModel members, moved here unchanged from
// FormulaAnalysisControlViewModel.AnalysisEditsAndActivation.cs; this file is left out of the build. LimitTypeChanged switched over BestmixAnalysisSet
// members Analysis/BasisAnalysis/ConcentrateAnalysis and called AnalysisRowCollection.SetLimitValues, which exist nowhere (the
// compiled version sets the limit type through the shared function FormulaSetNutrientLimitType). The two ApplyNutrientSelection
// overloads built the sequencer with NorrorelSequencer.CreateAsync, AnalysisRow.HasConstraint and FilterText, which exist
// nowhere; ApplyNutrientSelection() now uses UpdateAnalysisSequencer and UpdateIngoingAnalysisSequencer (.UpdateAnalysisSequencer).
// OnActivated and TabChanged also called BuildIngredients, Formula.HasWarnings, AlignAllProductDisplayValuesToCurrentMode,
// FormulaChartViewModel.IsRefreshRequired, Formula.Type/FormulaType, RecipeBase.Controller and RefreshEndProduct, which exist
// nowhere; the compiled versions in .AnalysisEditsAndActivation are these without those calls.
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Bestmix.Domain.DomainObjects;
using DevExpress.Xpf.Grid;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaAnalysisControlViewModel<TFormula> : ViewModelBase, IFormulaAnalysisControlViewModel, IHasEntity, IHasNutrientSelectionTable,
        Caliburn.Micro.IHandle<RecipeSwingHelper.SwingConstraintsChanged>, Caliburn.Micro.IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
        where TFormula : Formula
    {
        /// <summary>
        /// Maps Analysis, BasisAnalysis and ConcentrateAnalysis to the collections of the same name
        /// and sets the row's limit values for the chosen limit type in that collection.
        /// </summary>
        async Task LimitTypeChanged(BestmixAnalysisSet bestmixAnalysisSet, AnalysisRow row, ListLimitType type)
        {
            AnalysisRowCollection analysisRowCollection = bestmixAnalysisSet switch
            {
                BestmixAnalysisSet.Analysis => Analysis,
                BestmixAnalysisSet.BasisAnalysis => BasisAnalysis,
                BestmixAnalysisSet.ConcentrateAnalysis => ConcentrateAnalysis,
                _ => null
            };

            analysisRowCollection.SetLimitValues(row, type);
        }

        /// <summary>
        /// Builds the sequencer that orders the analysis rows. With no sequence given, rows go by
        /// their own SequenceId; otherwise the given nutrient ids are merged with the nutrients of
        /// constrained rows. The passed sequencer is replaced in both branches and then returned.
        /// </summary>
        private async Task<NorrorelSequencer<AnalysisRow, int>> ApplyNutrientSelection(AnalysisRowCollection analysis, List<int> nutrientWithConstraintsSequence, NorrorelSequencer<AnalysisRow, int> analysisContextSequencer)
        {
            if (nutrientWithConstraintsSequence is null || nutrientWithConstraintsSequence.Count == 0)
            {
                analysisContextSequencer = await NorrorelSequencer<AnalysisRow, int>.CreateAsync(analysis, x => x.SequenceId);
            }
            else
            {
                // The merge works on a copy, so the caller's list is left unchanged.
                List<int> wantedNutrientIds = [.. nutrientWithConstraintsSequence];
                // Each constrained row toggles its nutrient id: an id already in the list is taken
                // out and a new one is appended. For the list 5, 7 and constrained rows with
                // nutrients 7 and 9, 7 is removed and 9 added, giving 5, 9.
                foreach (var analysisRow in analysis.Where(x => x.HasConstraint))
                {
                    if (wantedNutrientIds.Remove(analysisRow.NutrientId) is false)
                    {
                        wantedNutrientIds.Add(analysisRow.NutrientId);
                    }
                }
                analysisContextSequencer = await NorrorelSequencer<AnalysisRow, int>.CreateAsync(analysis, wantedNutrientIds);
            }
            // Assigning the filter text to itself runs its setter again with the unchanged text,
            // after the new sequencer is built.
            analysis.FilterText = analysis.FilterText;
            return analysisContextSequencer;
        }

        /// <summary>
        /// Follows the same steps as the overload above, for ingoing analysis rows.
        /// </summary>
        private async Task<NorrorelSequencer<IngoingAnalysisRow, int>> ApplyNutrientSelection(IngoingAnalysisRowCollection analysis, List<int> nutrientWithConstraintsSequence, NorrorelSequencer<IngoingAnalysisRow, int> analysisContextSequencer)
        {
            if (nutrientWithConstraintsSequence is null || nutrientWithConstraintsSequence.Count == 0)
            {
                analysisContextSequencer = await NorrorelSequencer<IngoingAnalysisRow, int>.CreateAsync(analysis, x => x.SequenceId);
            }
            else
            {
                List<int> wantedNutrientIds = [.. nutrientWithConstraintsSequence];
                foreach (var analysisRow in analysis.Where(x => x.HasConstraint))
                {
                    if (wantedNutrientIds.Remove(analysisRow.NutrientId) is false)
                    {
                        wantedNutrientIds.Add(analysisRow.NutrientId);
                    }
                }
                analysisContextSequencer = await NorrorelSequencer<IngoingAnalysisRow, int>.CreateAsync(analysis, wantedNutrientIds);
            }
            analysis.FilterText = analysis.FilterText;
            return analysisContextSequencer;
        }

        /// <summary>
        /// The formula kind flags are refreshed first, since the steps below read _isRecipeBase and
        /// _isRecipe.
        /// </summary>
        public override async Task OnActivated()
        {
            _isRecipeBase = Formula is RecipeBase;
            _isRecipe = Formula is Recipe;
            NotifyOfPropertyChange(nameof(HasServings));

            // The analysis, its buttons and its view are rebuilt only for a formula whose
            // HasFeedingRate differs from the stored _hasWeightFeedingRateValue and whose
            // composition is not absolute.
            if (Formula is not null
                && Formula.HasFeedingRate != _hasWeightFeedingRateValue &&
                Formula.HasAbsoluteComposition is false)
            {
                DetermineSelectedNutrientTypeValues();
                await BuildAnalysis(true);
                await BuildAnalysisButtons(Formula);
                SetViewAndFilterAnalysis();
            }

            await BuildIngredients();

            // The chart is built only while its tab is selected, and reference columns need both
            // _buildReferenceColumns and ShowReferenceFields.
            if (SelectedTabIndex == NutritionalChartIndex)
            {
                await ChartViewModel.BuildChartInfo(_buildReferenceColumns && ShowReferenceFields);
            }

            await SetNutrientSelectionTable();

            // Servings are built and filtered only when HasServings is true.
            if (HasServings is true)
            {
                BuildServings();
                SetServingsFilter();
            }

            // With a null Formula, _isRecipe is false, so the && stops before
            // Formula.IncludedSubFormulas is read. Otherwise the ingoing analysis shows when the
            // recipe or any included sub formula has warnings.
            IngoingAnalysisVisible = IsSubscriptionPlanFood && _isRecipe && Formula.IncludedSubFormulas.Append(Formula).Any(x => x.HasWarnings);
            // Servings take precedence over the formula kind: with servings the token is
            // OnProduct, otherwise a recipe base gets EndProductAnalysis and any other formula
            // gets TotalAnalysis.
            AnalysisContextToken = HasServings is true ? BestmixToken.Field_OnProduct : _isRecipeBase ? BestmixToken.Navigation_EndProductAnalysis : BestmixToken.Navigation_TotalAnalysis;

            // Nutrient filters are updated after the analysis, chart, selection table and servings
            // steps above, followed by aligning the display values.
            await UpdateNutrientFilters();
            AlignAllProductDisplayValuesToCurrentMode();
        }

        /// <summary>
        /// Rebuilds the chart only when its tab is shown, a chart view model exists and it asks for
        /// a refresh. It then refreshes the end product through the controller when the formula is
        /// a recipe base with servings.
        /// </summary>
        public async Task TabChanged(bool refresh = false)
        {
            if (SelectedTabIndex == NutritionalChartIndex && ChartViewModel is not null && ChartViewModel.IsRefreshRequired)
            {
                await ChartViewModel.BuildChartInfo(_buildReferenceColumns && ShowReferenceFields);
            }

            if (HasServings is true && (_isRecipeBase || Formula.Type == FormulaType.Feed))
            {
                IFormulaCompositionController controller;
                if (Formula is RecipeBase recipeBase)
                {
                    controller = recipeBase.Controller;
                    controller.RefreshEndProduct();
                }
            }
        }
    }
}

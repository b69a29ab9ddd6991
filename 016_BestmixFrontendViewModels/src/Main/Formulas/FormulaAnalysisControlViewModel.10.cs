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
        #region Visual SwingConstraints

        /// <summary>
        /// Sends all edited ingoing cells in one shared function call and then rebinds the
        /// analysis. Only the controller notifications run per row, and only after the rebind.
        /// </summary>
        async Task SetFormulaIngoingNutrientValue(string fieldName, IEnumerable<RowCellValue> args)
        {
            using NorrorelTrackRequest trackRequest = StartRequest(GetType().Name + ".SetFormulaNutrientValue");
            var rowsToSet = new List<(RowCellValue cellValue, IngoingAnalysisRow row)>();
            foreach (var cellValue in args)
            {
                // Cells whose row is not an IngoingAnalysisRow are ignored, for the value update
                // and for the notifications alike.
                if (cellValue.CurrentRow is IngoingAnalysisRow row)
                {
                    rowsToSet.Add((cellValue, row));
                }
            }

            var valueArgs = new List<FormulaFoodSetNutrientValueArg.ValueArg>();
            foreach (var (cellValue, ingoingRow) in rowsToSet)
            {
                FormulaFoodSetNutrientValueArg.ValueArg valueArg = new()
                {
                    NutrientId = ingoingRow.NutrientId,
                    ConstraintTypeName = ingoingRow.NutrientConstraint.ConstraintTypeName,
                    NewValue = cellValue.CellValue
                };
                valueArgs.Add(valueArg);
            }

            var functionArg = new FormulaFoodSetNutrientValueArg(fieldName, valueArgs, true);
            await ExecuteSharedFunction<Formula>(SharedFunction.FormulaFoodSetNutrientValue, Formula, functionArg);

            RebindAnalysis();
            foreach (var (cellValue, ingoingRow) in rowsToSet)
            {
                // The cast matches the pattern check above, since rowsToSet holds only
                // IngoingAnalysisRow rows.
                IngoingAnalysisRow row = (IngoingAnalysisRow)cellValue.CurrentRow;
                Controller.OnFormulaNutrientValueSet(row.NutrientId, row.NutrientConstraint.ConstraintType);
            }
            // Called once after all per-row notifications, even when no row was edited.
            Controller.OnNutrientConstraintEdited(Formula);
        }

        async Task LimitTypeChanged(BestmixAnalysisSet bestmixAnalysisSet, AnalysisRow row, ListLimitType type)
        {
            // Each analysis set maps to its own row collection; an unlisted set gives null, and
            // SetLimitValues would then fail.
            AnalysisRowCollection analysisRowCollection = bestmixAnalysisSet switch
            {
                BestmixAnalysisSet.Analysis => Analysis,
                BestmixAnalysisSet.BasisAnalysis => BasisAnalysis,
                BestmixAnalysisSet.ConcentrateAnalysis => ConcentrateAnalysis,
                _ => null
            };

            analysisRowCollection.SetLimitValues(row, type);
        }

        async Task OnAnalysisValueChanged(RowCellValue cellValue)
        {
            // A delayed action from an earlier edit may still be pending or running; it is stopped
            // and awaited so two OnAnalysisValueChanged passes never overlap on the same formula.
            if (_delayHelper.IsValueCreated)
            {
                DelayHelper.StopTimer();
                await DelayHelper.WaitForDelayedActionDone();
            }
            AnalysisRow analysisRow = cellValue.CurrentRow as AnalysisRow;
            int nutrientId = analysisRow.NutrientId;
            string constraintTypeName = analysisRow.NutrientConstraint.ConstraintTypeName;
            double? value = analysisRow.CalculatedDisplayValueOnType;
            var functionArg = new FormulaSetManualAnalysisValueArg(nutrientId, constraintTypeName, value);
            var response = await ExecuteSharedFunction<Formula>(SharedFunction.FormulaSetManualAnalysisValue, Formula, functionArg);
            // The response lists the nutrient ids whose values were recalculated by the manual
            // edit; the edited nutrient is added so its own row is refreshed too.
            HashSet<int> calculatedNutrients = JsonExtensions.FromJson<HashSet<int>>(response.Result.Json);
            calculatedNutrients.Add(nutrientId);

            foreach (AnalysisRow row in Analysis.Where(x => calculatedNutrients.Contains(x.NutrientId)))
            {
                AnalysisValue analysisValue = Formula.Analysis.GetByNutrientId(row.NutrientId);
                // Rows whose nutrient has no analysis value on the formula are skipped and keep
                // their current display value.
                if (analysisValue != null)
                {
                    row.DisplaySupplyValueOnType = AnalysisDisplayValueHelper.DisplaySupplyValueOnType(analysisValue, row.NutrientConstraint.ConstraintType);
                }
            }
            // The controller update runs only after one second without further edits, so a burst
            // of edits leads to one OnAnalysisValueChanged call on the controller.
            DelayHelper.StartActionWithDelay(1000);
        }

        /// <summary>
        /// Wraps the controller call in BeginUpdate and EndUpdate on every
        /// ExtraInformationTypedValue property of the formula and on every row's analysis value, so
        /// changes are batched during the call. EndUpdate runs in finally, so a failing controller
        /// call still leaves nothing stuck in update mode.
        /// </summary>
        async Task DelayedCallback()
        {
            foreach (PropertyInfo item in Formula.GetType().GetProperties().Where(x => x.PropertyType == typeof(ExtraInformationTypedValue)))
            {
                ((ExtraInformationTypedValue)item.GetValue(Formula)).BeginUpdate();
            }
            Analysis.ForEach(x => x.AnalysisValue.BeginUpdate());
            try
            {
                await Controller.OnAnalysisValueChanged(Formula);
            }
            finally
            {
                Analysis.ForEach(x => x.AnalysisValue.EndUpdate());
                foreach (PropertyInfo item in Formula.GetType().GetProperties().Where(x => x.PropertyType == typeof(ExtraInformationTypedValue)))
                {
                    ((ExtraInformationTypedValue)item.GetValue(Formula)).EndUpdate();
                }
            }
        }

        async Task OnAnalysisRemarkChanged(RowCellValue cellValue)
        {
            AnalysisRow analysisRow = cellValue.CurrentRow as AnalysisRow;
            int nutrientId = analysisRow.NutrientId;
            string constraintTypeName = analysisRow.NutrientConstraint.ConstraintTypeName;
            string remark = analysisRow.AnalysisRemark;
            // The remark is saved only when it differs from the cell's old value, so re-entering
            // the same remark makes no call.
            if ((string)cellValue.OldCellValue != remark)
            {
                var functionArg = new FormulaSetAnalysisRemarkValueArg(nutrientId, constraintTypeName, remark);
                await ExecuteSharedFunction<Formula>(SharedFunction.FormulaSetAnalysisRemarkValue, Formula, functionArg);
            }
        }

        public async Task ApplyNutrientSelection()
        {
            AnalysisContextSequencer = await ApplyNutrientSelection(Analysis, NutrientWithConstraintsSequence, AnalysisContextSequencer);
            IngoingAnalysisContextSequencer = await ApplyNutrientSelection(IngoingAnalysis, IngoingNutrientWithConstraintsSequence, IngoingAnalysisContextSequencer);
            BasisAnalysisContextSequencer = await ApplyNutrientSelection(BasisAnalysis, BasisNutrientWithConstraintsSequence, BasisAnalysisContextSequencer);
            ConcentrateAnalysisContextSequencer = await ApplyNutrientSelection(ConcentrateAnalysis, ConcentrateNutrientWithConstraintsSequence, ConcentrateAnalysisContextSequencer);
        }

        /// <summary>
        /// With no constraint sequence, rows are ordered by SequenceId. Otherwise the given ids
        /// come first, in their given order, followed by constrained rows not yet in the list. The
        /// new sequencer is returned, and the caller must store it.
        /// </summary>
        private async Task<NorrorelSequencer<AnalysisRow, int>> ApplyNutrientSelection(AnalysisRowCollection analysis, List<int> nutrientWithConstraintsSequence, NorrorelSequencer<AnalysisRow, int> analysisContextSequencer)
        {
            if (nutrientWithConstraintsSequence is null || nutrientWithConstraintsSequence.Count == 0)
            {
                analysisContextSequencer = await NorrorelSequencer<AnalysisRow, int>.CreateAsync(analysis, x => x.SequenceId);
            }
            else
            {
                // Copied so the caller's sequence list is not changed by the Remove and Add calls
                // below.
                List<int> wantedNutrientIds = [.. nutrientWithConstraintsSequence];
                foreach (var analysisRow in analysis.Where(x => x.HasConstraint))
                {
                    // Remove reports whether the id was present; a constrained row already in the
                    // list keeps its slot, and a constrained row missing from it is appended after
                    // all listed ids.
                    if (wantedNutrientIds.Remove(analysisRow.NutrientId) is false)
                    {
                        wantedNutrientIds.Add(analysisRow.NutrientId);
                    }
                }
                analysisContextSequencer = await NorrorelSequencer<AnalysisRow, int>.CreateAsync(analysis, wantedNutrientIds);
            }
            // Assigning FilterText to itself makes the collection apply its filter again to the
            // newly sequenced rows.
            analysis.FilterText = analysis.FilterText;
            return analysisContextSequencer;
        }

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
        /// A row counts as constrained when it has a constraint apart from apply-use, a visual
        /// swing bound, or a guaranteed constraint. Ingoing rows below check only the first of
        /// these.
        /// </summary>
        private List<int> GetNutrientsWithConstraintsSequence(AnalysisRowCollection analysis)
        {
            return analysis
                .Where(x => x.NutrientConstraint.HasConstraintWithoutApplyUse || x.VisualSwingMinimum.HasValue || x.VisualSwingMaximum.HasValue || x.NutrientConstraint.HasGuaranteedConstraint)
                .Select(x => x.SequenceId)
                .ToList();
        }

        private List<int> GetNutrientsWithConstraintsSequence(IngoingAnalysisRowCollection analysis)
        {
            return analysis
                .Where(x => x.NutrientConstraint.HasConstraintWithoutApplyUse)
                .Select(x => x.SequenceId)
                .ToList();
        }

        #endregion

        public override async Task OnActivated()
        {
            _isRecipeBase = Formula is RecipeBase;
            _isRecipe = Formula is Recipe;
            NotifyOfPropertyChange(nameof(HasServings));

            // The analysis is rebuilt only when the formula's feeding-rate state differs from the
            // one it was last built for, and never for absolute compositions.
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

            // Charts are rebuilt on activation only while the chart tab is selected. TabChanged
            // builds them later, when the tab is opened and a refresh is required.
            if (SelectedTabIndex == NutritionalChartIndex)
            {
                await ChartViewModel.BuildChartInfo(_buildReferenceColumns && ShowReferenceFields);
            }

            await SetNutrientSelectionTable();

            if (HasServings is true)
            {
                BuildServings();
                SetServingsFilter();
            }

            // Shown only for subscription-plan food recipes where the recipe or any included
            // sub-formula has warnings.
            IngoingAnalysisVisible = IsSubscriptionPlanFood && _isRecipe && Formula.IncludedSubFormulas.Append(Formula).Any(x => x.HasWarnings);
            AnalysisContextToken = HasServings is true ? BestmixToken.Field_OnProduct : _isRecipeBase ? BestmixToken.Navigation_EndProductAnalysis : BestmixToken.Navigation_TotalAnalysis;

            await UpdateNutrientFilters();
            AlignAllProductDisplayValuesToCurrentMode();
        }

        public async Task TabChanged(bool refresh = false)
        {
            if (SelectedTabIndex == NutritionalChartIndex && ChartViewModel is not null && ChartViewModel.IsRefreshRequired)
            {
                await ChartViewModel.BuildChartInfo(_buildReferenceColumns && ShowReferenceFields);
            }

            // The controller refresh happens only for RecipeBase formulas; a feed formula that is
            // not a RecipeBase passes this check but does nothing.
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

        public override Task OnDeactivated(bool close)
        {
            // Checking IsValueCreated first avoids creating the delay helper just to stop it.
            if (_delayHelper.IsValueCreated)
            {
                DelayHelper.StopTimer();
            }
            return Task.CompletedTask;
        }

        public async Task RefreshNutritionalInfoCharts()
        {
            if (ChartViewModel is not null)
            {
                await ChartViewModel.BuildChartInfo(_buildReferenceColumns && ShowReferenceFields);
            }
        }

        /// <summary>
        /// Gives one pair per analysis row that has a value: the nutrient id and the name of its
        /// value type.
        /// </summary>
        public IEnumerable<Tuple<int, string>> GetNutrientIdsWithValueTypeByHasValue()
            => Analysis.Where(x => x.HasValue).Select(x => Tuple.Create(x.NutrientId, ((NorrorelEnum)x.NutrientValueType).Name));
    }
}

/*
 * Handles edits made in the formula analysis grids and the activation lifecycle of the analysis
 * view model. Each edit handler reads the nutrient id and constraint type from the edited row,
 * packs them into an argument object and runs a shared function against Formula, then tells
 * Controller where needed. Manual analysis values refresh the affected rows at once and schedule
 * the heavier controller work through DelayHelper. Activation rebuilds the analysis, charts,
 * servings and filters from the current Formula, and deactivation stops any pending delay timer.
 */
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

        async Task SetFormulaIngoingNutrientValue(string fieldName, IEnumerable<RowCellValue> args)
        {
            using NorrorelTrackRequest trackRequest = StartRequest(GetType().Name + ".SetFormulaNutrientValue");
            // Only cells whose row is an IngoingAnalysisRow are kept, so other rows are left out
            // of both the shared function call and the notifications below.
            var rowsToSet = new List<(RowCellValue cellValue, IngoingAnalysisRow row)>();
            foreach (var cellValue in args)
            {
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
            // All edited cells go to the shared function in one call rather than one call per
            // cell.
            await ExecuteSharedFunction<Formula>(SharedFunction.FormulaFoodSetNutrientValue, Formula, functionArg);

            // The analysis is rebound after the shared function has changed Formula, and before
            // the controller is notified, so the rows already show the new values.
            RebindAnalysis();
            foreach (var (cellValue, ingoingRow) in rowsToSet)
            {
                IngoingAnalysisRow row = (IngoingAnalysisRow)cellValue.CurrentRow;
                Controller.OnFormulaNutrientValueSet(row.NutrientId, row.NutrientConstraint.ConstraintType);
            }
            // This runs once for the whole edit, after the per-row notifications.
            Controller.OnNutrientConstraintEdited(Formula);
        }

        async Task LimitTypeChanged(BestmixAnalysisSet bestmixAnalysisSet, AnalysisRow row, ListLimitType type)
        {
            // The limit type is set on the nutrient constraint of the row's analysis set; a
            // cleared cell passes no limit type.
            var arg = new FormulaSetNutrientLimitTypeArg(bestmixAnalysisSet.Name, row.NutrientId, row.NutrientConstraint.ConstraintTypeName, type?.Id);
            await ExecuteSharedFunction<Formula>(SharedFunction.FormulaSetNutrientLimitType, Formula, arg);
            // Same formula-wide notification as for ingoing value edits.
            Controller.OnNutrientConstraintEdited(Formula);
        }

        async Task OnAnalysisValueChanged(RowCellValue cellValue)
        {
            // Checking IsValueCreated first avoids creating the delay helper just to stop it. A
            // pending delayed action is stopped and awaited, so it cannot overlap the update
            // below.
            if (_delayHelper.IsValueCreated)
            {
                DelayHelper.StopTimer();
                await DelayHelper.WaitForDelayedActionDone();
            }
            AnalysisRow analysisRow = cellValue.CurrentRow as AnalysisRow;
            int nutrientId = analysisRow.NutrientId;
            string constraintTypeName = analysisRow.NutrientConstraint.ConstraintTypeName;
            // The value sent is the row's calculated display value on its type, not the raw cell
            // value.
            double? value = analysisRow.CalculatedDisplayValueOnType;
            var functionArg = new FormulaSetManualAnalysisValueArg(nutrientId, constraintTypeName, value);
            var response = await ExecuteSharedFunction<Formula>(SharedFunction.FormulaSetManualAnalysisValue, Formula, functionArg);
            // The response holds the ids of nutrients recalculated by the edit. The edited
            // nutrient is added so that its own row refreshes too: for example, a response of {5,
            // 7} after editing nutrient 3 refreshes rows 3, 5 and 7.
            HashSet<int> calculatedNutrients = JsonExtensions.FromJson<HashSet<int>>(response.Result.Json);
            calculatedNutrients.Add(nutrientId);

            foreach (AnalysisRow row in Analysis.Where(x => calculatedNutrients.Contains(x.NutrientId)))
            {
                AnalysisValue analysisValue = Formula.Analysis.GetByNutrientId(row.NutrientId);
                // Rows whose nutrient has no value in Formula.Analysis keep their current display
                // value.
                if (analysisValue != null)
                {
                    row.DisplaySupplyValueOnType = AnalysisDisplayValueHelper.DisplaySupplyValueOnType(analysisValue, row.NutrientConstraint.ConstraintType);
                }
            }
            // Each edit stops the pending action at the top of this method and schedules it again
            // here, so a run of quick edits leads to one delayed run.
            DelayHelper.StartActionWithDelay(1000);
        }

        async Task DelayedCallback()
        {
            // Reflection reads the runtime type of Formula, so properties declared on derived
            // formula types are included.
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
                // EndUpdate runs in finally, so a failing controller call does not leave the
                // values in update mode. The order is the reverse of the BeginUpdate calls.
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
            // The shared function runs only when the remark differs from the old cell value. The
            // comparison is an ordinal string comparison, so a change in case alone counts as a
            // change.
            if ((string)cellValue.OldCellValue != remark)
            {
                var functionArg = new FormulaSetAnalysisRemarkValueArg(nutrientId, constraintTypeName, remark);
                await ExecuteSharedFunction<Formula>(SharedFunction.FormulaSetAnalysisRemarkValue, Formula, functionArg);
            }
        }

        public async Task ApplyNutrientSelection()
        {
            // Each of the four grids gets its own sequencer, rebuilt from its rows and its current
            // list of constrained sequence ids. The ingoing grid uses its own update method.
            AnalysisContextSequencer = await UpdateAnalysisSequencer(Analysis, AnalysisContextSequencer, NutrientWithConstraintsSequence);
            IngoingAnalysisContextSequencer = await UpdateIngoingAnalysisSequencer(IngoingAnalysis, IngoingAnalysisContextSequencer, IngoingNutrientWithConstraintsSequence);
            BasisAnalysisContextSequencer = await UpdateAnalysisSequencer(BasisAnalysis, BasisAnalysisContextSequencer, BasisNutrientWithConstraintsSequence);
            ConcentrateAnalysisContextSequencer = await UpdateAnalysisSequencer(ConcentrateAnalysis, ConcentrateAnalysisContextSequencer, ConcentrateNutrientWithConstraintsSequence);
        }

        private List<int> GetNutrientsWithConstraintsSequence(AnalysisRowCollection analysis)
        {
            // A row counts as constrained if it has a constraint without apply-use, a visual swing
            // bound on either side, or a guaranteed constraint.
            return analysis
                .Where(x => x.NutrientConstraint.HasConstraintWithoutApplyUse || x.VisualSwingMinimum.HasValue || x.VisualSwingMaximum.HasValue || x.NutrientConstraint.HasGuaranteedConstraint)
                .Select(x => x.SequenceId)
                .ToList();
        }

        private List<int> GetNutrientsWithConstraintsSequence(IngoingAnalysisRowCollection analysis)
        {
            // Ingoing rows have no swing or guaranteed checks. Only a constraint without apply-use
            // counts.
            return analysis
                .Where(x => x.NutrientConstraint.HasConstraintWithoutApplyUse)
                .Select(x => x.SequenceId)
                .ToList();
        }

        #endregion

        public override async Task OnActivated()
        {
            // The recipe flags are refreshed from the current Formula before HasServings is
            // announced and before the token choice below reads them.
            _isRecipeBase = Formula is RecipeBase;
            _isRecipe = Formula is Recipe;
            NotifyOfPropertyChange(nameof(HasServings));

            // The analysis is rebuilt only when a formula is present, its feeding-rate state
            // differs from the cached one, and it has no absolute composition. Selected nutrient
            // types are set first because the analysis and buttons are built from them.
            if (Formula is not null
                && Formula.HasFeedingRate != _hasWeightFeedingRateValue &&
                Formula.HasAbsoluteComposition is false)
            {
                DetermineSelectedNutrientTypeValues();
                await BuildAnalysis(true);
                await BuildAnalysisButtons(Formula);
                SetViewAndFilterAnalysis();
            }

            // Charts are rebuilt on activation only while the chart tab is selected. TabChanged
            // builds them later, when the tab is opened.
            if (SelectedTabIndex == NutritionalChartIndex)
            {
                await ChartViewModel.BuildChartInfo(_buildReferenceColumns && ShowReferenceFields);
            }

            await SetNutrientSelectionTable();

            // Servings are built and filtered only when HasServings is exactly true; false and
            // null both skip this step.
            if (HasServings is true)
            {
                BuildServings();
                SetServingsFilter();
            }

            // Servings select the on-product token. Without servings, a recipe base selects the
            // end-product token and anything else selects the total-analysis token.
            AnalysisContextToken = HasServings is true ? BestmixToken.Field_OnProduct : _isRecipeBase ? BestmixToken.Navigation_EndProductAnalysis : BestmixToken.Navigation_TotalAnalysis;

            await UpdateNutrientFilters();
        }

        public async Task TabChanged(bool refresh = false)
        {
            // Charts are built only for the chart tab, and only when the chart view model exists.
            if (SelectedTabIndex == NutritionalChartIndex && ChartViewModel is not null)
            {
                await ChartViewModel.BuildChartInfo(_buildReferenceColumns && ShowReferenceFields);
            }
        }

        public override Task OnDeactivated(bool close)
        {
            // The timer is stopped but not awaited, so an action already running may still finish
            // after deactivation.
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
                // Reference columns are included only when both the build flag and
                // ShowReferenceFields are set.
                await ChartViewModel.BuildChartInfo(_buildReferenceColumns && ShowReferenceFields);
            }
        }

        /// <summary>
        /// Pairs each nutrient that has a value with the name of its value type. The query is lazy
        /// and reads Analysis when it is enumerated.
        /// </summary>
        public IEnumerable<Tuple<int, string>> GetNutrientIdsWithValueTypeByHasValue()
            => Analysis.Where(x => x.HasValue).Select(x => Tuple.Create(x.NutrientId, ((NorrorelEnum)x.NutrientValueType).Name));
    }
}

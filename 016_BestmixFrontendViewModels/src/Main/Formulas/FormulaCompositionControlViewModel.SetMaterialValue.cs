/*
 * Applies a grid cell edit on one or more composition rows to the formula, then refreshes what
 * depends on it. SetFormulaMaterialValue pairs each edited cell with its row and push/pull
 * framework data, and sends them in one FormulaSetMaterialValue call. In a project this goes
 * through ExecuteFunction; otherwise it goes through a shared function. Amount edits outside a
 * project defer the analysis and price recalculation to a reusable delay helper, while other edits
 * refresh at once through RefreshAfterSetMaterialValue. The remaining methods send constraint type
 * and print option changes in the same way, and route a row double-click to the matching editor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Caliburn.Micro;
using DevExpress.Xpf.Grid;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.UserSettings;
using Newtonsoft.Json;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Enums;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Jaldatia.Shared.Environment;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel, IHasEntity, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>, INorrorelGridPasteContentHandler
        where TFormula : Formula
    {
        /// <summary>
        /// skipExceptions is only copied onto the function argument's SkipExceptions property.
        /// </summary>
        private async Task SetFormulaMaterialValue(string fieldName, IReadOnlyCollection<RowCellValue> args, bool skipExceptions = false)
        {
            // A recalculation scheduled by an earlier amount edit is stopped, and any run already
            // in progress is awaited before this edit is applied.
            if (_delayHelper != null)
            {
                _delayHelper.StopTimer();
                await _delayHelper.WaitForDelayedActionDone();
            }

            // Conditional formatting is only disabled when more than one cell is set at once, for
            // example on a multi-row paste; for a single edit the second using gets null, which
            // using accepts.
            using (var trackRequest = StartRequest(GetType().Name + ".SetFormulaMaterialValue"))
            using (var conditionalFormattingDisabler = args.Count > 1
                ? new ConditionalFormattingDisabler(CompositionContext)
                : null) // Disable conditional formatting when there are many changes. Only use it when pasting a lot of rows.
            {
                // The restore mode comes from the edited field's name. The switch below only
                // accepts RestoreLimits, RestoreMinMax or None, so any other result throws before
                // any value is sent.
                var pushPullRestoreMode = fieldName.DetermineRestoreMode();

                var rowsToSet = new List<(RowCellValue Arg, CompositionRow Row, bool IsPushPullFrameworkOverrideApplicable)>();
                foreach (var arg in args)
                {
                    // Cells whose row is not a CompositionRow are dropped, so every later loop
                    // sees only composition rows.
                    var row = arg.CurrentRow as CompositionRow;
                    if (row == null)
                        continue;

                    var isPushPullFrameworkOverrideApplicable = FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(row.MaterialConstraint, Formula, pushPullRestoreMode, row.IsTopLevel);
                    rowsToSet.Add((arg, row, isPushPullFrameworkOverrideApplicable));
                }

                // Any restore mode other than RestoreLimits, RestoreMinMax or None throws here.
                var pushPullPropertyInfos = rowsToSet
                    .Select(x => (x.Arg, (IHasPushPullFrameworkVisualMinMaxLowerUpperLimit)x.Row.MaterialConstraint,
                        IsConstraintValueOverwritten: pushPullRestoreMode switch
                        {
                            FormulaPushPullRestoreMode.RestoreLimits => x.Row.MaterialConstraint.IsLimitsFrameworkValueOverwritten,
                            FormulaPushPullRestoreMode.RestoreMinMax => x.Row.MaterialConstraint.IsMinMaxFrameworkValueOverwritten,
                            FormulaPushPullRestoreMode.None => false, // Fields without a framework value (amounts, Use, production values) are never overwritten.
                            _ => throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context"),
                        },
                        x.IsPushPullFrameworkOverrideApplicable))
                    .ToList();
                // When the clearing helper returns false, the method stops here: nothing has been
                // sent, flagged or refreshed.
                if (!FormulaPushPullFrameworkViewModelHelper.HandlePushPullValueClearing(this, fieldName, pushPullPropertyInfos))
                    return;

                // True for Use and the constraint fields. Such edits skip the sub-recipe changed
                // flag and the composition-changed callbacks, and instead notify the controller
                // per parent formula at the end.
                var materialConstraintChanged = fieldName == "Use"
                    || fieldName == "VisualMinimum"
                    || fieldName == "VisualMaximum"
                    || fieldName == "VisualLowerLimit"
                    || fieldName == "VisualUpperLimit"
                    || fieldName == "VisualRootMinimum"
                    || fieldName == "VisualRootMaximum"
                    || fieldName == "VisualProductionMinimum"
                    || fieldName == "VisualCapacity"
                    || fieldName == "VisualStepValue";

                // Deferred recalculation only applies outside a project and only to amount and
                // rounded-weight fields; inside a project it is always false.
                var delayCalculations = _isUsedInProject
                    ? false
                    : fieldName == "VisualAmountPercentage"
                      || fieldName == "VisualAmountPercentageMain"
                      || fieldName == "VisualAmountAbsolute"
                      || fieldName == "VisualAmountAbsoluteMain"
                      || fieldName == "VisualAmountAbsoluteDMMain"
                      || fieldName == "VisualAmountAbsoluteRefMain"
                      || fieldName == "VisualRoundedWeight";

                foreach (var (arg, row, _) in rowsToSet)
                {
                    // The nested assignment sets FromMaterialInfo to whether the new cell value is
                    // a double and FromProductionParameters to the opposite. For example, 5.0
                    // gives true/false, and a cleared cell (null) gives false/true.
                    if (fieldName == "VisualProductionMinimum") // Fetch production minimum from material information if available
                    {
                        if (row.MaterialConstraint != null)
                            row.MaterialConstraint.ProductionMinimumFromProductionParameters = !(row.MaterialConstraint.ProductionMinimumFromMaterialInfo = arg.CellValue is double);
                    }

                    // Same pattern as the production minimum: a double value marks the capacity as
                    // coming from material info, and anything else marks it as coming from
                    // production parameters.
                    if (fieldName == "VisualCapacity") // Fetch capacity from material information if available
                    {
                        if (row.MaterialConstraint != null)
                            row.MaterialConstraint.CapacityFromProductionParameters = !(row.MaterialConstraint.CapacityFromMaterialInfo = arg.CellValue is double);
                    }

                    // Same pattern for the step value flags.
                    if (fieldName == "VisualStepValue") // Fetch step value from material information if available
                    {
                        if (row.MaterialConstraint != null)
                            row.MaterialConstraint.StepValueFromProductionParameters = !(row.MaterialConstraint.StepValueFromMaterialInfo = arg.CellValue is double);
                    }
                }

                // When the formula was opened from a project or from its usage in a project, this
                // is forced to false; otherwise the composition view model's current flag is used.
                var shouldUpdatePreviousSolution = _formulaOpenedFrom.IsNoneOf(new FormulaOpenedFrom[] { FormulaOpenedFrom.UsageInProject, FormulaOpenedFrom.Project })
                    ? FormulaCompositionViewModel.ShouldUpdatePreviousSolution
                    : false;
                // The settings are stored as JSON; a missing or null value reads as false.
                var alwaysSetPreviousSolution = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_AlwaysSetPreviousSolution.Name).FromJson<bool?>() ?? false;
                var alwaysSavePreviousSolution = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_AlwaysSavePreviousSolution.Name).FromJson<bool?>() ?? false;

                var valuesToSet = new List<FormulaSetMaterialValueArg.ValueArg>(); // This list will contain a ValueArg per cell we want to set
                foreach (var (arg, row, isPushPullFrameworkLimitsApplicable) in rowsToSet)
                {
                    // Framework data is fetched and awaited one row at a time, so the ValueArgs
                    // keep the order of the rows.
                    var (frameworkMaterialConstraint, isFrameworkValueOverwritten) = await FormulaPushPullFrameworkViewModelHelper.GetFrameworkConstraintDataForComposition(
                        Formula, row.MaterialConstraint, Controller.FormulaPushPullFrameworkCacheHelper, isPushPullFrameworkLimitsApplicable, arg.CellValue, pushPullRestoreMode);

                    valuesToSet.Add(new FormulaSetMaterialValueArg.ValueArg
                    {
                        FormulaMaterialArg = new FormulaMaterialArg(row.ParentFormulaTypedId, row.MaterialTypedId, row.MaterialConstraint.IsConcentrate),
                        NewValue = arg.CellValue,
                        FrameworkMaterialConstraint = frameworkMaterialConstraint,
                        IsFrameworkValueOverwritten = isFrameworkValueOverwritten
                    });
                }
                
                // All cells go in a single call with one field name, so a multi-row paste reaches
                // the formula function as one request.
                var handleFormulaSetMaterialValueArg = new FormulaSetMaterialValueArg(fieldName
                    ,valuesToSet
                    , AutomaticRunEvaluationEquation
                    , AutomaticRunFinancialEquation
                    ,true
                    , shouldUpdatePreviousSolution
                    , alwaysSetPreviousSolution
                    , alwaysSavePreviousSolution
                    , delayCalculations
                    , true
                    , true)
                {
                    SkipExceptions = skipExceptions
                };

                // In a project the call goes through ExecuteFunction and its result is not read.
                if (_isUsedInProject)
                {
                    await ExecuteFunction(ApiFunction.FormulaSetMaterialValue, Formula, handleFormulaSetMaterialValueArg);
                }
                else
                {
                    // Outside a project the shared function's JSON result is deserialized and
                    // forwarded to the edit view model, when one is attached.
                    var executedFormulaFunction = (await ExecuteSharedFunction<Formula>(SharedFunction.FormulaSetMaterialValue, Formula, handleFormulaSetMaterialValueArg))
                        .Result.Json.FromJson<ExecutedFormulaFunctionResult>();
                    if (FormulaCompositionViewModel.FormulaEditViewModel != null)
                        await FormulaCompositionViewModel.FormulaEditViewModel.OnAfterExecutedFormulaFunction(executedFormulaFunction);
                }

                // reset flag to default value after function is executed
                if (FormulaCompositionViewModel != null && !materialConstraintChanged) // if materialConstraint has changed, it should update in the method OrganizeAfterEditMaterialConstraint in FormulaCompositionViewModel
                    FormulaCompositionViewModel.ShouldUpdatePreviousSolution = false;

                // Cached visual values are cleared so the grid recomputes them from the updated
                // values.
                foreach (var (_, row, _) in rowsToSet)
                {
                    // Reset the cached visual values
                    row.CompositionValue.ResetVisualValuesFE();

                    // A concentrate toggle changes which constraints the row shows, so the row is
                    // rebuilt rather than just notified.
                    if (fieldName == "IsConcentrate") // Isconcentrate changes which constraints you see, so we have to get newly otherwise the userinterface will be very confusing. thats why we call
                        await BuildComposition(row);
                }

                // Update the binding
                Composition.ForEach(x => x.Notify(false));

                // Update formula is changed
                if (!materialConstraintChanged)
                    SetSubRecipeIsChanged();


                // Each edited row loses its newly added state and is reported to the controller as
                // changed.
                foreach (var (_, row, _) in rowsToSet)
                {
                    ResetNewStateForNewlyAddedMaterial(row);
                    Controller.SetMaterialHasChanges(row.MaterialTypedId);
                }

                // The callback delegate is awaited first, then the event is raised; neither fires
                // for constraint edits.
                if (!materialConstraintChanged)
                {
                    if (_onMaterialCompositionChanged != null)
                        await _onMaterialCompositionChanged.Invoke();
                    MaterialCompositionChanged?.Invoke(this, EventArgs.Empty);
                }

                // Deferred path: the delay helper is created once and then reused by later edits.
                if (delayCalculations)
                {
                    if (_delayHelper == null)
                    {
                        // The lambda captures the fieldName of the edit that created the helper.
                        // Only amount fields reach this path, and every one of them is in the
                        // price-comparison list in RefreshAfterSetMaterialValue, so the refresh is
                        // the same for any later field.
                        _delayHelper = new DelayHelper(async () =>
                        {
                            // Reflection picks properties whose declared type is exactly
                            // ExtraInformationTypedValue; subclasses or interface-typed properties
                            // are not matched.
                            foreach (var prop in Formula.GetType().GetProperties().Where(x => x.PropertyType == typeof(ExtraInformationTypedValue)))
                            {
                                ((ExtraInformationTypedValue)prop.GetValue(Formula)).BeginUpdate();
                            }
                            // Updates are suspended on the formula's extra information values and
                            // on every composition value. The nested finally blocks end them even
                            // if the calculation or the refresh throws.
                            Composition.ForEach(x=> x.CompositionValue.BeginUpdate());
                            try
                            {
                                // The analysis and prices are recalculated for the whole formula,
                                // not per edited row.
                                var calculateAnalysisAndPricesArg = new FormulaCalculateAnalysisAndPricesArg
                                (
                                    AutomaticRunEvaluationEquation, AutomaticRunFinancialEquation, true
                                );
                                var executedFormulaFunction = (await ExecuteSharedFunction<Formula>(SharedFunction.FormulaCalculateAnalysisAndPrices, Formula, calculateAnalysisAndPricesArg))
                                    .Result.Json.FromJson<ExecutedFormulaFunctionResult>();
                                if(FormulaCompositionViewModel.FormulaEditViewModel != null)
                                    await FormulaCompositionViewModel.FormulaEditViewModel.OnAfterExecutedFormulaFunction(executedFormulaFunction);
                            }
                            finally
                            {
                                try
                                {
                                    await RefreshAfterSetMaterialValue(fieldName);
                                }
                                finally
                                {
                                    Composition.ForEach(x => x.CompositionValue.EndUpdate());
                                    foreach (var prop in Formula.GetType().GetProperties().Where(x => x.PropertyType == typeof(ExtraInformationTypedValue)))
                                    {
                                        ((ExtraInformationTypedValue)prop.GetValue(Formula)).EndUpdate();
                                    }
                                }
                            }
                        });
                    }
                    // Each deferred edit schedules the helper's action with a delay argument of
                    // 1000.
                    _delayHelper.StartActionWithDelay(1000);
                }
                else
                {
                    // Non-deferred edits refresh right away, inside the tracking request.
                    await RefreshAfterSetMaterialValue(fieldName);
                }

                if (materialConstraintChanged)
                {
                    // Rows with no parent formula id are skipped, and Distinct makes sure each
                    // parent formula is notified once, even when many of its rows were pasted.
                    foreach (var parentFormulaTypedId in rowsToSet.Select(x => x.Item2.ParentFormulaTypedId).Where(x=> x != null).Distinct())
                    {
                        var childFormula = Formula.GetSelfOrSubFormula(parentFormulaTypedId);
                        Controller.OnMaterialConstraintEdited(childFormula,SingleFormulaChanges.MaterialConstraints);
                    }
                }
            }
        }

        /// <summary>
        /// Rebinds the analysis first, then refreshes the ration charts, extra information, the
        /// parent's charts and, for cost-affecting fields, the price comparison.
        /// </summary>
        private async Task RefreshAfterSetMaterialValue(string fieldName)
        {
            await Controller.RebindAnalysisAndApplyNutrientSelection();

            // Ration-only steps. General constraint values are only recalculated when the ration
            // is formulated as a concentrate.
            if (Formula is Bestmix.Domain.DomainObjects.Formulas.Ration)
            {
                if (FormulaCompositionViewModel != null)
                    await FormulaCompositionViewModel.RefreshNutritionalInfoCharts();

                if (Formula is Bestmix.Domain.DomainObjects.Formulas.Ration ration && ration.FormulateAsConcentrate)
                    await ExecuteSharedFunction<Formula>(SharedFunction.RationCalculateGeneralConstraintValues,
                        Formula);
            }

            Controller.RefreshExtraInformationOnTop();
            // The parent's charts are refreshed only when the parent implements
            // IFormulaHandleNutritionalInfo.
            if (Parent is IFormulaHandleNutritionalInfo formulaParent)
            {
                await formulaParent.RefreshNutritionalInfoCharts();
            }

            // Refresh the price comparison when a change is made that affects the cost
            if (fieldName == "VisualAmountPercentage"
                || fieldName == "VisualAmountPercentageMain"
                || fieldName == "VisualAmountAbsolute"
                || fieldName == "VisualAmountAbsoluteMain"
                || fieldName == "VisualAmountAbsoluteDMMain"
                || fieldName == "VisualAmountAbsoluteRefMain"
                || fieldName == "VisualRoundedWeight")
                Controller.RefreshPriceComparisonScreen();
        }

        /// <summary>
        /// Applies a new constraint type to one row. The binding and change flag updates always
        /// run, but the controller's constraint-edited notice waits for a successful response.
        /// </summary>
        private async Task ConstraintTypeChanged(CompositionRow row, BestmixFormulaMaterialConstraintType constraintType)
        {
            // Formatting is disabled for the whole method because every row is notified below.
            using (new ConditionalFormattingDisabler(CompositionContext))
            {
                // The placeholder response is replaced by the result of whichever branch runs.
                FunctionResponse functionResponse = new FunctionResponse();

                // The row takes the new type before the call, so the grid shows it even if the
                // function fails.
                row.ConstraintType = constraintType;
                var materialRestrictionTypeArg = new FormulaSetMaterialRestrictionTypeArg(
                    new FormulaMaterialArg(row.ParentFormulaTypedId, row.MaterialTypedId, row.MaterialConstraint.IsConcentrate), constraintType.Name);

                if (_isUsedInProject)
                {
                    functionResponse= await ExecuteFunction(ApiFunction.FormulaSetMaterialRestrictionType, Formula, materialRestrictionTypeArg);
                }
                else
                {
                    functionResponse = await ExecuteSharedFunction<Formula>(SharedFunction.FormulaSetMaterialRestrictionType, Formula, materialRestrictionTypeArg);
                }

                // Update the binding
                Composition.ForEach(x => x.Notify(false));

                ResetNewStateForNewlyAddedMaterial(row);
                Controller.SetMaterialHasChanges(row.MaterialTypedId);

                if (functionResponse.Success)
                {
                    // The notice goes to the sub formula that owns the row, or to the formula
                    // itself, as resolved from the row's parent id.
                    var updatedFormula = Formula.GetSelfOrSubFormula(row.ParentFormulaTypedId);
                    Controller.OnMaterialConstraintEdited(updatedFormula, SingleFormulaChanges.MaterialConstraints);
                }
            }
        }

        /// <summary>
        /// Sends a row's print option by name. A null option sends a null name through the
        /// null-conditional operator.
        /// </summary>
        private async Task PrintOptionChanged(CompositionRow row, BestmixFormulaMaterialPrintOption printOption)
        {
            row.PrintOptionType = printOption;
            var materialRestrictionTypeArg = new FormulaSetMaterialPrintOptionArg(
                new FormulaMaterialArg(row.ParentFormulaTypedId, row.MaterialTypedId, row.MaterialConstraint.IsConcentrate), printOption?.Name);
            // Unlike the constraint type path, the response is not checked, and no
            // constraint-edited notice is sent.
            if (_isUsedInProject)
            {
                await ExecuteFunction(ApiFunction.FormulaSetMaterialPrintOption, Formula, materialRestrictionTypeArg);
            }
            else
            {
                await ExecuteSharedFunction<Formula>(SharedFunction.FormulaSetMaterialPrintOption, Formula,
                    materialRestrictionTypeArg);
            }

            Composition.ForEach(x => x.Notify(false));
            Controller.SetMaterialHasChanges(row.MaterialTypedId);

        }

        /// <summary>
        /// Opens the editor that fits the double-clicked row, checking the options in a fixed
        /// order.
        /// </summary>
        private async Task RowDoubleClicked(CompositionRow compositionRow)
        {
            // Double-clicks do nothing in the listed opening contexts, while the concentrate
            // checkbox is locked, or on an empty row.
            if (_formulaOpenedFrom.IsAnyOf(new FormulaOpenedFrom[]{ FormulaOpenedFrom.UsageInProject, FormulaOpenedFrom.CreateProduct,FormulaOpenedFrom.Product, FormulaOpenedFrom.CreateSubRecipe, FormulaOpenedFrom.MergeSubRecipe, FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe})
                || _isConcentrateCheckBoxUnlocked == false || compositionRow == null)
                return;

            // Recipe-base rows open the included formula editor. Other rows open the plain
            // ingredient editor only when there is no overlay access.
            if (HasFunctionEditMaterial.Invoke() && compositionRow.IsRecipeBase)
            {
                await EditIncludedFormula(compositionRow);
            }
            else if (HasFunctionEditMaterial.Invoke() && !HasAccessEditIngredientOverlay)
            {
                await EditIncludedIngredient(compositionRow);
            }
            else if (HasFunctionEditIngredientOverlay.Invoke() && HasAccessEditIngredientOverlay)
            {
                await EditIncludedIngredientOverlay(compositionRow);
            }
        }
    }
}

/*
 * Builds the grid context for the ingoing analysis of a formula, chooses which empty state that
 * grid shows, colours analysis cells against their nutrient constraints, and writes edited
 * nutrient values back to the formula. An edit runs from grid cell values through push-pull
 * framework checks into one FormulaSetNutrientValueArg. That argument is sent as an API function
 * when _isUsedInProject is set and as a shared function otherwise. The analysis is then rebound,
 * the charts are refreshed and the controller is told about each changed nutrient. State shared
 * across members includes _isUsedInProject, _isReadOnly, _hasProjectSelectedFormula and the
 * sub-optimal grid fields that ShowSubOptimal toggles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.Helpers;
using Caliburn.Micro;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaAnalysisControlViewModel<TFormula> : ViewModelBase, IFormulaAnalysisControlViewModel, IHasEntity, IHasNutrientSelectionTable, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
    where TFormula : Formula
{
    /// <summary>
    /// Registers the analysis columns, then wires in the caller's items and sequencer expressions,
    /// user settings, template settings and empty-state handling. The Target column is the only one
    /// given an edit callback. It is editable only when the view is not read-only and the user may
    /// manage nutrient targets, and each row can still lock it through IsTargetReadOnly.
    /// </summary>
    private NorrorelGridContext<IngoingAnalysisRow> CreateIngoingAnalysisContext(Expression<Func<IEnumerable<IngoingAnalysisRow>>> dynamicItems, Expression<Func<INorrorelSequencer>> dynamicSequencer, List<NorrorelGridTemplateSetting> gridSettings, NorrorelUserSettingKey analysisGridSettingsKey)
    {
        // The auto-filter row starts off and is switched on again once the columns and sources are
        // in place, so the finished context shows it.
        var context = new NorrorelGridContext<IngoingAnalysisRow>
        {
            ShowAutoFilterRow = false
        };

        context.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Code,
                x => x.Nutrient.Code)
            ;

        context.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Descr,
                x => x.Nutrient.DescriptionText)
            ;

        // The extended description column is registered but starts hidden.
        context.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.ExtDescr,
                x => x.Nutrient.ExtendedDescriptionText)
            .WithIsVisible(false)
            ;

        context.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Unit,
                x => x.Unit.DescriptionOrNoDescription)
            ;

        context.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Type,
                x => x.NutrientValueType.DisplayValue)
            ;

        // A per-row read-only expression is supplied here, but the column as a whole is then
        // marked non-editable.
        context.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.Value,
                x => x.DisplayValueOnType.Value,
                x => x.IsValueReadOnly,
                x => x.NumberOfDecimals)
            .IsEditable = false;

        // Committed target edits go to SetFormulaIngoingNutrientValue with the field name
        // "VisualTarget".
        context.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.Target,
                x => x.NutrientConstraint.VisualTarget,
                !_isReadOnly && HasFunctionManageNutrientTargets(),
                x => x.NumberOfDecimals,
                x => SetFormulaIngoingNutrientValue("VisualTarget", x))
            .WithDynamicIsReadonly<IngoingAnalysisRow>(x => x.IsTargetReadOnly);

        context.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.DiffAbs,
                x => x.VisualDifferenceAbsolute,
                false,
                x => x.NumberOfDecimals)
            ;

        // The percentage difference column always shows 2 decimals, while the other numeric
        // columns take their precision from the row's NumberOfDecimals.
        context.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.DiffPercent,
                x => x.VisualDifferencePercentage,
                false,
                2)
            ;

        context.DynamicItems = dynamicItems;
        context.DynamicSequencer = dynamicSequencer;
        // The lambda reads IngoingAnalysisFilter each time it is evaluated, so later changes to
        // that property reach the grid without rebuilding the context.
        context.DynamicFixedFilter = () => IngoingAnalysisFilter;

        context.EnableCustomRowColoring = true;
        // Loads the column layout for the given settings key, or creates it if it does not exist
        // yet.
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(analysisGridSettingsKey); // Get user settings

        // Copying a column to other formulas is turned off while the formula is used inside a
        // project.
        context.AllowCopyColumnTo = !_isUsedInProject;

        context.ShowAutoFilterRow = true;

        // Template settings are applied only after every field is registered.
        context.ApplyTemplateSettings(gridSettings);
        // All default empty states are configured, and DetermineCurrentEmptyStateCallback picks
        // which one applies.
        context.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback));

        return context;
    }

    /// <summary>
    /// Picks the empty state in priority order: Blocked, then NoResults, then Empty. For example,
    /// with read access, no grid filter and NutrientViewName equal to the All view name, one
    /// unchecked checkbox in the filter dropdown still gives NoResults rather than Empty. Nothing
    /// changes when the context or dropdown context is missing or the manager is holding its
    /// current state.
    /// </summary>
    public void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
        if (ctx == null || AnalysisFilterDropdownContext == null ||
            ctx.EmptyStatesManager.HoldCurrentState)
            return;
        // An unchecked checkbox field counts as an active filter. The query runs only when the
        // NoResults branch is reached.
        var filterDropdownFieldsWithCheckedState = AnalysisFilterDropdownContext.FilterFields
                .Where(x => x.FieldType == NorrorelFilterDropdownFieldType.CheckBox && x.IsSelected == false);

        // Blocked is shown only when a project formula is selected and the user lacks read access.
        if (_hasProjectSelectedFormula && HasAccessRead == false)
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
        }
        else if (gridFiltersActive ||
                 (NutrientViewName != BestmixRecipeViewAnalysis.All.Name) ||
                 filterDropdownFieldsWithCheckedState.Any() ||
                 NutrientSelectionTable != null)
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
        }
        else
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
        }
    }

    public void SetHasProjectSelectedFormula(FormulaProjectFormula? arg)
    {
        // True only when both the argument and its Formula are non-null.
        _hasProjectSelectedFormula = arg?.Formula != null;
    }

    /// <summary>
    /// Has no backing field of its own: the value is the visibility of
    /// _subOptimalGridFieldAnalysis. Setting it also sets the concentrate-ratio sub-optimal field
    /// when that field exists.
    /// </summary>
    public bool ShowSubOptimal
    {
        get => _subOptimalGridFieldAnalysis.IsVisible;
        set
        {
            // Skipping an unchanged value avoids a redundant PropertyChanged notification.
            if (ShowSubOptimal == value)
                return;

            _subOptimalGridFieldAnalysis.IsVisible = value;

            if (_subOptimalGridFieldConcentrateRatioAnalysis != null) _subOptimalGridFieldConcentrateRatioAnalysis.IsVisible = value;

            OnPropertyChanged(nameof(ShowSubOptimal));
        }
    }

    /// <summary>
    /// CurrentRow must be an AnalysisRow. A row without a NutrientConstraint gives null limits and
    /// false overwrite flags through the null-conditional reads, so the shared decorator receives
    /// no bounds for it.
    /// </summary>
    private NorrorelGridCellDecoration AnalysisRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        var analysisRow = ((AnalysisRow)x.CurrentRow);
        var target = analysisRow.NutrientConstraint?.VisualTarget;
        var min = analysisRow.NutrientConstraint?.VisualMinimum;
        var max = analysisRow.NutrientConstraint?.VisualMaximum;
        var ll = analysisRow.NutrientConstraint?.VisualLowerLimit;
        var ul = analysisRow.NutrientConstraint?.VisualUpperLimit;
        var marginMin = analysisRow.NutrientConstraint?.VisualRootMinimum;
        var marginMax = analysisRow.NutrientConstraint?.VisualRootMaximum;
        var minGuaranteed = analysisRow.NutrientConstraint?.VisualMinimumGuaranteed;
        var maxGuaranteed = analysisRow.NutrientConstraint?.VisualMaximumGuaranteed;
        // The calculated-value column is compared with CalculatedDisplayValueOnType, and every
        // other field with the displayed value.
        var value = (fieldName == nameof(analysisRow.CalculatedDisplayValueOnType))
            ? analysisRow.CalculatedDisplayValueOnType
            : analysisRow.DisplayValueOnType?.Value;
        // Swing bounds are passed on only when the formula uses swing constraints. Otherwise they
        // are null.
        var swingMin = Formula.SwingUseConstraints ? analysisRow.VisualSwingMinimum : null;
        var swingMax = Formula.SwingUseConstraints ? analysisRow.VisualSwingMaximum : null;
        var limitsLimitsCommandId = analysisRow.NutrientConstraint?.LimitsCommandId;
        var minMaxCommandId = analysisRow.NutrientConstraint?.MinMaxCommandId;
        var minMaxGuaranteedCommandId = analysisRow.NutrientConstraint?.MinMaxGuaranteedCommandId;
        var isLimitsLimitsFrameworkValueOverwritten = analysisRow.NutrientConstraint?.IsLimitsFrameworkValueOverwritten ?? false;
        var isMinMaxFrameworkValueOverwritten = analysisRow.NutrientConstraint?.IsMinMaxFrameworkValueOverwritten ?? false;
        var isMinMaxGuaranteedFrameworkValueOverwritten = analysisRow.NutrientConstraint?.IsMinMaxGuaranteedFrameworkValueOverwritten ?? false;
        // Push-pull data counts only for formulas derived from RecipeBase.
        var hasPushPullData = Formula is RecipeBase rb && rb.HasPushPullData;
        // Supply is styled as coming from an equation only when the analysis value is marked
        // SupplyFromEquation and the row does not allow manual analysis.
        return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(
            fieldName: fieldName,
            minimum: min,
            maximum: max,
            lowerLimit: ll,
            upperLimit: ul,
            value: value,
            row: analysisRow,
            minimumFromEquation: analysisRow.NutrientConstraint?.MinimumFromEquation,
            maximumFromEquation: analysisRow.NutrientConstraint?.MaximumFromEquation,
            lowerLimitFromEquation: analysisRow.NutrientConstraint?.LowerLimitFromEquation,
            upperLimitFromEquation: analysisRow.NutrientConstraint?.UpperLimitFromEquation,
            targetFromEquation: analysisRow.NutrientConstraint?.TargetFromEquation,
            supplyFromEquation: analysisRow.AnalysisValue?.SupplyFromEquation == true && !analysisRow.AllowManualAnalysis,
            calculatedValue: analysisRow.CalculatedDisplayValueOnType,
            target: target,
            hasPushPullData: hasPushPullData,
            rootMinimum: marginMin,
            rootMaximum: marginMax,
            optimizationType: _solverModelOptimizationType,
            swingMinimum: swingMin,
            swingMaximum: swingMax,
            minimumGuaranteed: minGuaranteed,
            maximumGuaranteed: maxGuaranteed,
            limitsCommandId: limitsLimitsCommandId,
                    isLimitsFrameworkValueOverwritten: isLimitsLimitsFrameworkValueOverwritten,
            minMaxCommandId: minMaxCommandId,
                    isMinMaxFrameworkValueOverwritten: isMinMaxFrameworkValueOverwritten,
            minMaxGuaranteedCommandId: minMaxGuaranteedCommandId,
                    isMinMaxGuaranteedFrameworkValueOverwritten: isMinMaxGuaranteedFrameworkValueOverwritten
        ));
    }

    /// <summary>
    /// Product cells are coloured from the product value only. All limits are null, so just the
    /// equation-source and swing styling can apply here.
    /// </summary>
    private NorrorelGridCellDecoration ProductAnalysisRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        var analysisRow = ((AnalysisRow)x.CurrentRow);
        var productDisplayValue = analysisRow.ProductDisplayValue;
        var value = (fieldName == nameof(analysisRow.CalculatedDisplayValueOnType))
            ? analysisRow.CalculatedDisplayValueOnType
            : analysisRow.DisplayValueOnType?.Value;
        var swingMin = Formula.SwingUseConstraints ? analysisRow.VisualSwingMinimum : null;
        var swingMax = Formula.SwingUseConstraints ? analysisRow.VisualSwingMaximum : null;
        // The product value serves as both the compared value and valueForSwing, so swing styling
        // is judged against the product value. The supply flag uses the product's equation and
        // manual-analysis flags.
        return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(
            fieldName: fieldName,
            minimum: null,
            maximum: null,
            lowerLimit: null,
            upperLimit: null,
            value: productDisplayValue,
            row: analysisRow,
            minimumFromEquation: null,
            maximumFromEquation: null,
            lowerLimitFromEquation: null,
            upperLimitFromEquation: null,
            targetFromEquation: null,
            supplyFromEquation: analysisRow.ProductSupplyFromEquation == true && !analysisRow.ProductAllowManualAnalysis,
            calculatedValue: null,
            target: null,
            hasPushPullData: false,
            minimumGuaranteedFromEquation: null,
            maximumGuaranteedFromEquation: null,
            swingMinimum: swingMin,
            swingMaximum: swingMax,
            valueForSwing: productDisplayValue,
            limitsCommandId: null,
            isLimitsFrameworkValueOverwritten: false,
            minMaxCommandId: null,
            isMinMaxFrameworkValueOverwritten: false,
            minMaxGuaranteedCommandId: null,
            isMinMaxGuaranteedFrameworkValueOverwritten: false
        ));
    }
   
    /// <summary>
    /// Inside a project the working copy is updated first, and the controller is notified only if
    /// that call succeeds. Outside a project no call is made, and the notification depends on the
    /// Success value of a newly constructed FunctionResponse.
    /// </summary>
    private async Task SetUse(RowCellValue x)
    {
        FunctionResponse response = new FunctionResponse();
        if (_isUsedInProject)
        {
            response = await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Formula);
        }

        if (response.Success)
            Controller.OnNutrientConstraintEdited(Formula);
    }

    /// <summary>
    /// Runs as one sequence: collect the analysis rows, let the push-pull helper clear or cancel,
    /// gather framework data per row, send a single set-value function, then refresh the views and
    /// notify the controller.
    /// </summary>
    private async Task SetFormulaNutrientValue(BestmixAnalysisSet bestmixAnalysisSet, string fieldName, IEnumerable<RowCellValue> args)
    {
        using var trackRequest = StartRequest($"{GetType().Name}.SetFormulaNutrientValue");
        // The field name decides which push-pull framework values (limits, min/max or guaranteed
        // min/max) can be restored.
        var pushPullRestoreMode = fieldName.DetermineRestoreMode();
        var rowsToSet = new List<(RowCellValue Arg, AnalysisRow Row, bool ShouldRestoreFrameworkValue)>();

        foreach (var x in args)
        {
            // Cells whose row is not an AnalysisRow are skipped and take no part in any later
            // step.
            if (x.CurrentRow is not AnalysisRow analysisRow)
                continue;

            // Whether the framework override applies also depends on whether the formula is a
            // Recipe.
            var shouldRestore = FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(analysisRow.NutrientConstraint,
                Formula is Domain.DomainObjects.Formulas.Recipe, pushPullRestoreMode);
            rowsToSet.Add((x, analysisRow, shouldRestore));
        }

        // Reads the overwritten flag that matches the restore mode, with None giving false. Any
        // other mode throws ArgumentOutOfRangeException when ToList runs, before anything is sent.
        var constraintsForClearing = rowsToSet
            .Select(x => new
            {
                x.Arg,
                Backing = x.Row.NutrientConstraint,
                x.ShouldRestoreFrameworkValue,
                IsFrameworkValueOverwritten = pushPullRestoreMode switch
                {
                    FormulaPushPullRestoreMode.Limits => x.Row.NutrientConstraint.IsLimitsFrameworkValueOverwritten,
                    FormulaPushPullRestoreMode.MinMax => x.Row.NutrientConstraint.IsMinMaxFrameworkValueOverwritten,
                    FormulaPushPullRestoreMode.MinMaxGuaranteed => x.Row.NutrientConstraint.IsMinMaxGuaranteedFrameworkValueOverwritten,
                    FormulaPushPullRestoreMode.None => false,
                    _ => throw new ArgumentOutOfRangeException(
                        $"This {nameof(FormulaPushPullRestoreMode)} is not supported is this context")
                }
            })
            .ToList();

        // A false result from the helper abandons the whole edit, so no rows are sent and nothing
        // is refreshed.
        if (FormulaPushPullFrameworkViewModelHelper.HandlePushPullValueClearingForAnalysis(this,
                constraintsForClearing
                    .Select(x => (x.Arg, (IHasPushPullFrameworkVisualNutrientConstraint)x.Backing, x.IsFrameworkValueOverwritten, x.ShouldRestoreFrameworkValue)
                    ).ToList(), fieldName) == false)
        {
            return;
        }

        var valueArgs = new List<FormulaSetNutrientValueArg.ValueArg>();

        foreach (var (arg, row, shouldRestore) in rowsToSet)
        {
            // Framework data is awaited one row at a time, in the order of the incoming cells.
            var frameworkDataResult = await FormulaPushPullFrameworkViewModelHelper.GetFrameworkConstraintDataForAnalysis(
                row.NutrientConstraint,
                Controller.FormulaPushPullFrameworkCacheHelper,
                shouldRestore,
                arg.CellValue,
                pushPullRestoreMode
            );
            // Each entry pairs the new cell value with the row's framework constraint and whether
            // its overwrite flag is reset.
            var valueArg = new FormulaSetNutrientValueArg.ValueArg
            {
                NutrientId = row.NutrientId,
                ConstraintTypeName = row.NutrientConstraint.ConstraintTypeName,
                NewValue = arg.CellValue,
                FrameworkNutrientConstraint = frameworkDataResult.frameworkNutrientConstraint,
                IsFrameworkValueOverwritten = frameworkDataResult.resetOverwrite
            };

            valueArgs.Add(valueArg);
        }

        // updateClones is passed as true so the change also applies to cloned formulas.
        var arg1 = new FormulaSetNutrientValueArg(bestmixAnalysisSet.Name, fieldName,
            valueArgs, updateClones: true);

        // The project path goes through the API function, and the standalone path through the
        // shared function.
        if (_isUsedInProject)
            await ExecuteFunction(ApiFunction.FormulaSetNutrientValue, Formula, arg1);
        else
            await ExecuteSharedFunction(SharedFunction.FormulaSetNutrientValue, Formula, arg1);

        // Views are refreshed only after the value has been sent: the analysis is rebound first,
        // then the extra information and the charts.
        RebindAnalysis();
        Controller.RefreshExtraInformationOnTop();
        await RefreshNutritionalInfoCharts();
        
        foreach (var updated in rowsToSet)
        {
            // This cast cannot fail, because rowsToSet only holds rows that passed the AnalysisRow
            // check.
            var row = (AnalysisRow)updated.Arg.CurrentRow;
            Controller.OnFormulaNutrientValueSet(row.NutrientId, row.NutrientConstraint.ConstraintType);
        }
        Controller.OnNutrientConstraintEdited(Formula);
    }

}

/*
 * Part of the formula analysis view model: it builds the concentrate-ratio constraint grid, sends
 * edits made in its bound cells to the formula, and sets up the form for the update-constraints
 * option. Edited minimum, maximum and limit cells all go through one handler. That handler calls
 * an API function when the control is used in a project and a shared function otherwise. Other
 * members rescale product display values of analysis rows by a factor and decide whether a factor
 * applies on premix or end product. The rest react to recipe swing messages and build the servings
 * grids.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaAnalysisControlViewModel<TFormula> : ViewModelBase, IFormulaAnalysisControlViewModel, IHasEntity, IHasNutrientSelectionTable, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged> where TFormula : Formula
{
    /// <summary>
    /// Columns appear in the order they are added. Reference columns are added only when
    /// _buildReferenceColumns is set, and price columns only when HasFunctionShowPrices returns
    /// true at build time.
    /// </summary>
    private NorrorelGridContext<ConcentrateRatioConstraint> CreateConcentrateRatioAnalysisContext()
    {
        var context= new NorrorelGridContext<ConcentrateRatioConstraint> ();
        // The sub-optimal checkbox is editable and routes changes to SetUse, but it starts hidden
        // both through WithIsVisible(false) and IsHiddenColumn.
        var subOptimalGridFieldConcentrateRatioAnalysis = context.AddFieldCheckBox(GridFieldKeys.FormulaAnalysisGridFieldKey.SubOptimal, x => x.SubOptimal, true, SetUse).WithIsVisible(false);
        subOptimalGridFieldConcentrateRatioAnalysis.IsHiddenColumn=true;
        // The column is kept in a field so it can be reached after the grid is built. The
        // following line then re-applies the current ShowSubOptimal value once that field is set.
        _subOptimalGridFieldConcentrateRatioAnalysis=subOptimalGridFieldConcentrateRatioAnalysis;
        ShowSubOptimal= ShowSubOptimal;
        context.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Code, x => x.Code);
        context.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Descr, x => x.Description);
        context.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.ExtDescr, x => x.ExtendedDescription);
        context.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Unit, x => x.NutrientUnit.DescriptionOrNoDescription);

        // Each bound decorator below gets these four fields, so its coloring is tied to every
        // bound of the row and not only to its own cell.
        var dynamicChangesfields = new Expression<Func<ConcentrateRatioConstraint, object>>[]
        {
            x=>x.VisualMinimum, x=>x.VisualMaximum, x=>x.VisualLowerLimit,x=>x.VisualUpperLimit
        };
        // The value column is read-only, and its decimals come from each row's NumberOfDecimals.
        context.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.Value, x => x.VisualValue, false, x => x.NumberOfDecimals)
        .WithDecorator(x => ConcentrateRatioAnalysisDecorator(x, nameof(ConcentrateRatioConstraint.VisualValue)), dynamicChangesfields);
        // Both reference columns are shown or hidden at runtime through ShowReferenceFields rather
        // than being rebuilt.
        if (_buildReferenceColumns)
        {
            context.AddFieldNumeric(
                GridFieldKeys.FormulaAnalysisGridFieldKey.RefValue,
                x => x.ReferenceVisualValue,
                false,
                x => x.NumberOfDecimals)
                .WithHeaderImage(BestmixImage.Reference)
                .WithDynamicIsVisible(() => ShowReferenceFields);

            // The header here is a translated token with a parameter rather than a key constant,
            // so the field key is assigned afterwards to RefValueStarDiff.
            context.AddFieldNumeric(
                    BestmixToken.Field_Diff.WithParamsToLower(NorrorelTranslateToken.Field_Value),
                    x => x.DiffVisualValue,
                    false,
                    x => x.NumberOfDecimals)
                    .WithHeaderImage(BestmixImage.Reference)
                    .WithDynamicIsVisible(() => ShowReferenceFields)
                    .Key = GridFieldKeys.FormulaAnalysisGridFieldKey.RefValueStarDiff;
        }

        // Minimum and maximum are always editable, and the property name is passed so the handler
        // knows which bound was typed.
        context.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.Min, x => x.VisualMinimum, true, x => x.NumberOfDecimals, (arg) => SetFormulaConcentrateRatioNutrientValue(nameof(ConcentrateRatioConstraint.VisualMinimum), arg))
            .WithDecorator(x => ConcentrateRatioAnalysisDecorator(x, nameof(ConcentrateRatioConstraint.VisualMinimum)), dynamicChangesfields);
        context.AddFieldNumeric(
            GridFieldKeys.FormulaAnalysisGridFieldKey.Max,
            x => x.VisualMaximum,
            true,
            x => x.NumberOfDecimals,
            arg => SetFormulaConcentrateRatioNutrientValue(nameof(ConcentrateRatioConstraint.VisualMaximum),arg))
            .WithDecorator(x => ConcentrateRatioAnalysisDecorator(x, nameof(ConcentrateRatioConstraint.VisualMaximum)), dynamicChangesfields);
        // The lower and upper limits are editable only if HasFunctionManageLowerAndUpperLimits is
        // true when the grid is built; a later change does not reapply.
        context.AddFieldNumeric(
            GridFieldKeys.FormulaAnalysisGridFieldKey.LowerLimit,
            x => x.VisualLowerLimit,
            HasFunctionManageLowerAndUpperLimits(),
            x => x.NumberOfDecimals,
            arg => SetFormulaConcentrateRatioNutrientValue(nameof(ConcentrateRatioConstraint.VisualLowerLimit),arg))
            .WithDecorator(x => ConcentrateRatioAnalysisDecorator(x, nameof(ConcentrateRatioConstraint.VisualLowerLimit)), dynamicChangesfields);
        context.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.UpperLimit, x => x.VisualUpperLimit, HasFunctionManageLowerAndUpperLimits(), x => x.NumberOfDecimals,arg=>SetFormulaConcentrateRatioNutrientValue(nameof(ConcentrateRatioConstraint.VisualUpperLimit), arg)).WithDecorator(x => ConcentrateRatioAnalysisDecorator(x, nameof(ConcentrateRatioConstraint.VisualUpperLimit)), dynamicChangesfields);

        if (HasFunctionShowPrices())
        {
            // Cost per unit uses the fixed _priceValuesDecimals, while From and Till follow each
            // row's decimals.
            context.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.CostPerUnit, x => x.VisualCostUnit, false, _priceValuesDecimals);
            context.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.From, x => x.VisualCostFrom, false, x => x.NumberOfDecimals);
            context.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.Till, x => x.VisualCostTill, false, x => x.NumberOfDecimals);
        }
        context.ContextMenuItems = new NorrorelMenuItemCollection();
        // Rows are read from Formula through a delegate, so a replaced constraint collection is
        // picked up without rebuilding the context.
        context.DynamicItems = () => Formula.ConcentrateRatioConstraints;
        context.EnableCustomRowColoring = true;
        // Column settings are stored per ConcentrateRatioConstraint overview grid, then the
        // analysis template settings are applied on top.
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<ConcentrateRatioConstraint>());
        context.ApplyTemplateSettings(AnalysisGridTemplateSettings);
        return context;
    }
    /// <summary>
    /// Takes the four bounds and the value from the row and passes them with the column name to
    /// RestrictionsDecorator. The same row can therefore be colored differently per column. The
    /// cast requires every row to be a ConcentrateRatioConstraint.
    /// </summary>
    private NorrorelGridCellDecoration ConcentrateRatioAnalysisDecorator(RowCellValue x, string fieldName)
    {
        var constraint = (ConcentrateRatioConstraint)x.CurrentRow;
        var minimum = constraint.VisualMinimum;
        var maximum = constraint.VisualMaximum;
        var lowerLimit = constraint.VisualLowerLimit;
        var upperLimit = constraint.VisualUpperLimit;
        var visualValue = constraint.VisualValue;
        return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, minimum, maximum, lowerLimit, upperLimit, visualValue, constraint));
    }
    private async Task SetFormulaConcentrateRatioNutrientValue(string fieldName, RowCellValue arg)
    {
        // Cells whose row is not a concentrate-ratio constraint are ignored without sending
        // anything.
        if (arg.CurrentRow is not ConcentrateRatioConstraint constraint)
        {
            return;
        }


        // The constraint is identified by its type name plus nutrient, numerator and denominator
        // ids. The field name says which bound receives the typed cell value.
        var custArg = new FormulaSetConcentrateRatioNutrientValueArg(constraint.ConstraintTypeName, constraint.NutrientId, constraint.NumeratorNutrientId, constraint.DenominatorNutrientId, fieldName, arg.CellValue);

        if (_isUsedInProject)
        {
            // When the control is used in a project, the change is sent as an API function;
            // otherwise it goes through the shared function with the same argument.
            await ExecuteFunction(ApiFunction.FormulaSetConcentrateRatioNutrientValue, Formula, custArg);
        }
        else
        {
            await ExecuteSharedFunction(SharedFunction.FormulaSetConcentrateRatioNutrientValue, Formula, custArg);
        }
    }
    public void SetSolverModelOptimizationType(OptimizationType solverModelOptimizationType)
    {
        // Only stores the type; this method triggers no recalculation or refresh.
        _solverModelOptimizationType = solverModelOptimizationType;
    }
    private void CreateUpdateConstraintsForm()
    {
        // The form is bound to this view model itself, and its single enum lookup edits
        // UpdateConstraintsOption.
        var updateConstraintsForm = new NorrorelFormContext2<FormulaAnalysisControlViewModel<TFormula>>(this);
        updateConstraintsForm
            .AddFieldEnumLookup(
                NorrorelTranslateToken.Empty,
                x => x.UpdateConstraintsOption,
                PremixFormulaUpdateConstraintsOption.GetAll(),
                x => UpdateConstraintOptionChanged(x),
                DisplayWidth.Micro);
        // Because the lookup has an empty label, a label width of zero stops space being kept for
        // one.
        updateConstraintsForm.LabelWidth = 0;
        UpdateConstraintsForm = updateConstraintsForm;
    }
    private async Task UpdateConstraintOptionChanged(string arg)
    {
        // The property is set first, then the choice is saved in user settings, and only then is
        // the shared function run. The function acts on Controller.Formula rather than on Formula.
        UpdateConstraintsOption = arg;
        UserSettingsService.Data.SetValueForKey(UpdateConstraintsOptionKey.Name, arg);
        await ExecuteSharedFunction(SharedFunction.FormulaSetUpdateConstraintsOption, Controller.Formula, new FunctionArgument().WithString(arg));
    }
    /// <summary>
    /// This method adjusts values in analysis rows to fit the product
    /// - scaling is applied only where allowed (recalculate flags, sums)
    /// </summary>
    private void RecalculateProductDisplayValues(double? factor, ApplicationSettings appSettings, bool adjustProductValues, bool adjustHistoricalValues)
    {
        // Rows whose nutrient is neither recalculated in the end product nor a sum keep their
        // values. The two flags choose independently whether current and historical values are
        // rescaled.
        Analysis.ForEach(row =>
        {
            var nutrient = row.Nutrient;

            if (!nutrient.RecalculateInEndProduct && !nutrient.IsSum)
            {
                return;
            }
            if (adjustProductValues)
            {
                row.ProductDisplayValue = AnalysisDisplayValueHelper.ApplyProductDisplayFactor(factor, row.ProductDisplayValue, row.NutrientId, row.NutrientValueType, appSettings, Formula.HasValidReferenceNutrientAndValue, Formula.ReferenceNutrient?.RecalculateInEndProduct ?? false);
            }
            if (adjustHistoricalValues)
            {
                // A missing historical value stays null instead of being passed to the helper.
                // When there is no reference nutrient, its end-product flag counts as false.
                row.HistoricalProductDisplayValue = row.HistoricalProductDisplayValue.HasValue
                    ? AnalysisDisplayValueHelper.ApplyProductDisplayFactor(factor, row.HistoricalProductDisplayValue, row.NutrientId, row.NutrientValueType, appSettings, Formula.HasValidReferenceNutrientAndValue, Formula.ReferenceNutrient?.RecalculateInEndProduct ?? false)
                    : null;

            }
        });
    }
    /// <summary>
    /// Arm order matters: Ration is never shown and Product follows the working data set. Any other
    /// formula opened from multiblend also follows the working data set. The rest ask the recipe
    /// swing helper and give false when there is none.
    /// </summary>
    bool ShowSwingConstraints => Formula switch
    {
        Ration => false,
        Product => WorkingDataSet.SwingEnabled(),
        _ when _isOpenedFromMultiblend => WorkingDataSet.SwingEnabled(),
        _ => _recipeSwingHelper?.CalculateSwingConstraintsEnabled ?? false
    };
    private bool ShouldApplyHasPremixOptionOnRef(Dictionary<int, ListNutrient> nutrientsById, bool hasValidReferenceNutrientAndValue, int? referenceNutrientId)
    {
        // The reference id is dereferenced only after the validity check passes, thanks to
        // short-circuiting. A reference nutrient missing from the dictionary counts as not
        // recalculated, giving true.
        return hasValidReferenceNutrientAndValue && nutrientsById.GetValueForKey(referenceNutrientId!.Value)?.RecalculateInEndProduct != true;
    }
    private bool ShouldApplyFactorOnPremixOrOnEndProduct(Dictionary<int, ListNutrient> nutrientsById, int nutrientId, string constraintTypeName, bool applyValuesOnEndProductOnRef)
    {
        // A nutrient missing from the dictionary falls back to a new ListNutrient, so its flags
        // take their defaults instead of throwing.
        var nutrient = nutrientsById.GetValueForKey(nutrientId) ?? new ListNutrient();
        var isSum = nutrient.IsSum;
        //value-type onproduct and absolute with endproduct flag on
        if (constraintTypeName == BestmixFormulaNutrientValueType.OnProduct.Name
            || constraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name)
        {
            if (nutrient.RecalculateInEndProduct | isSum)
            {
                return true; // product is already premix
            }
        }
        //dm value-type
        if (nutrientId == _dryMatterNutrientId || nutrientId == _moistureNutrientId || !nutrientsById[_dryMatterNutrientId].RecalculateInEndProduct)
        {
            if (constraintTypeName == BestmixFormulaNutrientValueType.OnDM.Name)
            {
                if (nutrient.RecalculateInEndProduct | isSum)
                {
                    return true;//premix, because _dryMatterNutrientId is not in endproduct
                }
            }
        }

        //onRef value-type
        if (applyValuesOnEndProductOnRef)
        {
            if (constraintTypeName == BestmixFormulaNutrientValueType.OnRef.Name)
            {
                if (nutrient.RecalculateInEndProduct | isSum)
                {
                    return true;
                }
            }
        }


        return false;
    }

    private double? GetNutrientVisualValue(double? value, int nutrientId, bool perBaseForAnalysisUnit = false)
    {
        // Converts from the base value to the unit-system weight base, passing the per-base
        // analysis-unit flag through unchanged.
        return _unitSystemNutrientConverter.ConvertValueFromBaseToUnitSystemWeightBase(value, nutrientId, perBaseForAnalysisUnit);
    }
    public Task HandleAsync(RecipeSwingHelper.SwingConstraintsChanged e, CancellationToken cancellationToken)
    {
        // In multiblend the message is ignored here, because recalculation is handled there.
        if (_isOpenedFromMultiblend)//recalc handled in multiblend
        {
            return Task.CompletedTask;
        }

        // Only a recipe whose Id matches the message's RecipeId rebuilds its swing min/max
        // constraints; other formulas are left as they are.
        if (Formula is Recipe _ && Formula.Id == e.RecipeId)
        {
            SetSwingMinMaxNutrientConstraints();
        }
        return Task.CompletedTask;
    }
    public Task HandleAsync(RecipeSwingHelper.SwingUseConstraintsChanged e, CancellationToken cancellationToken)
    {
        if (_isOpenedFromMultiblend)
        {
            return Task.CompletedTask;
        }
        // No recipe filter applies here: every analysis row raises change notifications for both
        // swing bounds, so bindings read them again.
        Analysis.ForEach(x => x.NotifyOfPropertyChange(nameof(x.VisualSwingMinimum)));
        Analysis.ForEach(x => x.NotifyOfPropertyChange(nameof(x.VisualSwingMaximum)));
        return Task.CompletedTask;
    }
    private void BuildServings()
    {
        // The servings form is built first, followed by the three grid contexts for on-product,
        // per-serving and per-day values.
        BuildServingsFormContext();
        ServingOnProductContext = BuildServingOnProductGridContext();
        PerServingContext = BuildPerServingContextGridContext();
        PerDayContext = BuildPerDayGridContext();
    }
}

/*
 * Builds the grid setup for the per-material view of the replace-materials page: one grid row per
 * material line of a recipe, carrying both the recipe's identity and that material's constraint
 * and composition values. Recipe columns (result, code, descriptions, site, customer, and optional
 * version and status) go into a first band, and the editable constraint, limit, amount and
 * quantity columns go into a second band. Some columns are added only when application settings, a
 * user function or a feature allow it, and others show, hide or lock per row through delegates
 * checked while the grid runs. Cell edits go to shared handlers, which receive the edited
 * property's name. Rows and filter are read through delegates from ViewPerMaterialRows and
 * ViewPerMaterialFilter, and the finished setup is stored in ViewPerMaterialGridContext.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Immutable;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using Array = System.Array;

using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Recipe;
using Bestmix.Frontend.ViewModels.Builders;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RecipeComposition;

/// <summary>
/// Handles whole material view where for all retrieved recipes all materials are being displayed.
/// </summary>
public partial class RecipeProcessingReplaceMaterialsViewModel
    : WizardPageViewModelBase, IWizardFinisher, ICanSave
{
    #region Private Methods

    /// <summary>
    /// Sets the grid of the replace materials per material.
    /// </summary>
    private void CreateViewPerMaterialGridContext()
    {
        // Decided once, from the rows present at build time: if this is false, the Quantity and
        // unit columns are not created at all, whatever their visibility delegate later returns.
        var showQuantity = ShouldShowQuantity(ViewPerMaterialRows);

        var gridContext = new NorrorelGridContext<BatchProcessingRecipeChangeCompositionPerMaterialRow>
        {
            GridBands = new NorrorelObservableCollection<NorrorelGridBand>(),
        };

        // Both bands have a null header token. This band gets the editable material columns and is
        // added to the grid last, so it appears after the recipe band.
        var notAddedBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken)
        {
            AllowMoving = false,
        };
        // Holds the recipe identity columns, which get their band in a single pass below.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken)
        {
            AllowMoving = false,
        };

        // Read-only column showing the change result per row, with every known result value as its
        // lookup list.
        gridContext
            .AddFieldEnumLookup<BatchProcessingRecipeChangeCompositionPerMaterialRow, BestmixChangeCompositionResult>(
                label: NorrorelTranslateToken.Field_Result,
                enumNameProperty: x => x.ChangeCompositionResult,
                BestmixChangeCompositionResult.GetAll())
            .WithIsEditable(false);
        gridContext.AddFieldLabel(
            headerToken: NorrorelTranslateToken.Field_Code,
            fieldBindingPath: x => x.Recipe.Code);
        gridContext.AddFieldLabel(
            headerToken: NorrorelTranslateToken.Field_Description,
            fieldBindingPath: x => x.Recipe.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(
                headerToken: NorrorelTranslateToken.Field_ExtendedDescription,
                fieldBindingPath: x => x.Recipe.ExtendedDescriptionText)
            .WithIsVisible(false);
        gridContext.AddFieldLabel(
                headerToken: BestmixToken.Field_Site,
                fieldBindingPath: x => x.Recipe.Site.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(
            headerToken: BestmixToken.Field_Customer,
            fieldBindingPath: x => x.Recipe.Customer.DescriptionOrNoDescription);
        // The version column exists only when recipe versions are enabled in the application
        // settings.
        if (_applicationSettings.UseRecipeVersions)
        {
            gridContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.RecipeVersion);
        }

        // The status column exists only with recipe statuses enabled, and even then starts hidden.
        if (_applicationSettings.UseRecipeStatuses)
        {
            gridContext
                .AddFieldLabel(
                    headerToken: BestmixToken.Field_Status,
                    fieldBindingPath: x => x.Recipe.Status.DescriptionOrNoDescription)
                .WithIsVisible(false);
        }

        // This must run before any constraint or composition column is added: it moves every field
        // created so far into emptyBand, and fields added later would be caught too if the order
        // were swapped.
        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        gridContext.GridBands.Add(emptyBand);
        gridContext.AddBandSeparator = true;
        // Passed with every decorator below, so a decorated cell is tied to changes in any of
        // these properties and not only its own. A change to the minimum, for example, can thus
        // affect how the maximum or amount cells are decorated.
        Expression<Func<BatchProcessingRecipeChangeCompositionPerMaterialRow, object>>[] dynamicallyUpdatedColumns =
        [
            x => x.VisualMinimum,
            x => x.VisualMaximum,
            x => x.VisualLowerLimit,
            x => x.VisualUpperLimit,
            x => x.IsLimitsFrameworkValueOverwritten,
            x => x.IsMinMaxFrameworkValueOverwritten,
            x => x.VisualAmountAbsolute,
            x => x.VisualAmountPercentage,
            x => x.VisualQuantity,
            x => x.QuantityUnit
        ];
        // Filters each row's constraint-type dropdown by comparing a type's FilterCharacters with
        // the row's PossibleConstraintTypesFilterValue using NotAContainedIn. Because the filter
        // value comes from the row, different rows can offer different constraint types.
        var applicableConstraints = new NorrorelFilter<BestmixFormulaMaterialConstraintType>(x => x.FilterCharacters, NorrorelFilterOperator.NotAContainedIn);
        // The replace callback reads gridContext.SelectedItems when it runs, not when the grid is
        // built, so it acts on whatever rows are selected at that moment. The column is locked on
        // rows whose target is not valid.
        gridContext
    .AddFieldEnumLookup<BatchProcessingRecipeChangeCompositionPerMaterialRow, BestmixFormulaMaterialConstraintType>(
        gridFieldKey: GridFieldKeys.FormulaCompositionGridFieldKey.Type,
        enumNameProperty: x => x.TranslatedConstraintType,
        enumList: x => x.ConstraintTypes,
        listFilter: applicableConstraints,
        filterValueBindingPath: x => x.PossibleConstraintTypesFilterValue,

        isEditable: true,
        selectedItemChanged: OnConstraintTypeChanged)
    .WithBand(notAddedBand)
    .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x => x.IsTargetNotValid)
    .OnColumnReplaceValues = x => OnConstraintTypeReplace(x, gridContext.SelectedItems);

        // The edit handler gets the property name, so one shared constraint handler can tell which
        // field the user changed.
        gridContext.AddFieldCheckBox(
                gridFieldKey: GridFieldKeys.FormulaCompositionGridFieldKey.Use,
                fieldBindingPath: x => x.Use,
                isEditable: true,
                onGridCellsUserEdited: x => OnMaterialConstraintChanged<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerMaterialRow.Use)))
            .WithBand(notAddedBand)
            .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x => x.IsTargetNotValid);

        // Min and Max are always editable unless the row's target is invalid. Their decorator gets
        // the property name and the push/pull data keyed by recipe id.
        gridContext
            .AddFieldNumeric(
                gridFieldKey: GridFieldKeys.FormulaCompositionGridFieldKey.Min,
                fieldBindingPath: x => x.VisualMinimum,
                isEditable: true,
                numberOfDecimals: _compositionDecimals,
                onGridCellsUserEdited: x => OnMaterialConstraintChanged<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerMaterialRow.VisualMinimum)))
            .WithBand(notAddedBand)
            .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x => x.IsTargetNotValid).WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerMaterialRow.VisualMinimum), hasPushPullDataByRecipeId: _hasPushPullDataByRecipeId), dynamicallyUpdatedColumns);

        gridContext
            .AddFieldNumeric(
                gridFieldKey: GridFieldKeys.FormulaCompositionGridFieldKey.Max,
                fieldBindingPath: x => x.VisualMaximum,
                isEditable: true,
                numberOfDecimals: _compositionDecimals,
                onGridCellsUserEdited: x => OnMaterialConstraintChanged<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerMaterialRow.VisualMaximum)))
            .WithBand(notAddedBand)
            .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x => x.IsTargetNotValid).WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerMaterialRow.VisualMaximum), hasPushPullDataByRecipeId: _hasPushPullDataByRecipeId), dynamicallyUpdatedColumns);

        // Lower and upper limits use the same handler and decorator as Min and Max, but can be
        // edited only when _hasFunctionManageLowerAndUpperLimits is set.
        gridContext
            .AddFieldNumeric(
                gridFieldKey: GridFieldKeys.FormulaCompositionGridFieldKey.LowerLimit,
                fieldBindingPath: x => x.VisualLowerLimit,
                isEditable: _hasFunctionManageLowerAndUpperLimits,
                numberOfDecimals: _compositionDecimals,
                onGridCellsUserEdited: x => OnMaterialConstraintChanged<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerMaterialRow.VisualLowerLimit)))
            .WithBand(notAddedBand)
            .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x => x.IsTargetNotValid).WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerMaterialRow.VisualLowerLimit), hasPushPullDataByRecipeId: _hasPushPullDataByRecipeId), dynamicallyUpdatedColumns);

        gridContext
            .AddFieldNumeric(
                gridFieldKey: GridFieldKeys.FormulaCompositionGridFieldKey.UpperLimit,
                fieldBindingPath: x => x.VisualUpperLimit,
                isEditable: _hasFunctionManageLowerAndUpperLimits,
                numberOfDecimals: _compositionDecimals,
                onGridCellsUserEdited: x => OnMaterialConstraintChanged<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerMaterialRow.VisualUpperLimit)))
            .WithBand(notAddedBand)
            .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x => x.IsTargetNotValid).WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerMaterialRow.VisualUpperLimit), hasPushPullDataByRecipeId: _hasPushPullDataByRecipeId), dynamicallyUpdatedColumns);

        // Falls back to an empty string when there is no unit system or no composition unit, so
        // the absolute-weight header is still built, just with an empty unit parameter.
        var compositionUnit = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

        // Amount edits go to the composition handler rather than the constraint handler.
        // Visibility is checked against AreNonPercentualColumnsVisible while the grid runs, and
        // each row can lock the cell through IsReadOnlyComposition.
        gridContext
            .AddFieldNumeric(
                gridFieldKey: GridFieldKeys.FormulaCompositionGridFieldKey.IngoingWeightUnitAbs,
                fieldBindingPath: x => x.VisualAmountAbsolute,
                isEditable: true,
                numberOfDecimals: _compositionDecimals,
                onGridCellsUserEdited: x => OnCompositionColumnChanged<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerMaterialRow.VisualAmountAbsolute)))
            .WithBand(notAddedBand)
            .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerMaterialRow.VisualAmountAbsolute), hasPushPullDataByRecipeId: _hasPushPullDataByRecipeId), dynamicallyUpdatedColumns)
            .WithDynamicIsVisible(() => AreNonPercentualColumnsVisible)
            .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x => x.IsReadOnlyComposition)
            .WithToken(BestmixToken.Field_IngoingWeight_Unit.WithParams(compositionUnit));

        // The header is chosen by comparing display-type names: Percentage when the working data's
        // display type is InPercent, otherwise Batch.
        gridContext
            .AddFieldNumeric(
                gridFieldKey: GridFieldKeys.FormulaCompositionGridFieldKey.PercentBatch,
                fieldBindingPath: x => x.VisualAmountPercentage,
                isEditable: true,
                numberOfDecimals: _compositionDecimals,
                onGridCellsUserEdited: x => OnCompositionColumnChanged<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerMaterialRow.VisualAmountPercentage)))
            .WithBand(notAddedBand)
            .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerMaterialRow.VisualAmountPercentage), hasPushPullDataByRecipeId: _hasPushPullDataByRecipeId), dynamicallyUpdatedColumns)
            .WithDynamicIsVisible(() => AreCompositionColumnsVisible)
            .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x => x.IsReadOnlyComposition)
            .WithToken(_wds.CompositionDisplayTypeName == BestmixCompositionDisplayType.InPercent.Name ? BestmixToken.Field_Percentage : BestmixToken.Field_Batch);

        // Both checks must pass: rows needing a quantity, and the food or pet-food feature. If
        // either fails, neither the quantity column nor its unit column exists.
        if (showQuantity && ClientContext.Permissions.HasFeature(BestmixFeature.FoodOrPetFood))
        {
            // The same composition handler serves quantity edits, but visibility follows
            // AreQuantityColumnsVisible and locking follows IsReadOnlyQuantity instead of the
            // composition flags.
            gridContext
                .AddFieldNumeric(
                    gridFieldKey: GridFieldKeys.FormulaCompositionGridFieldKey.Quantity,
                    fieldBindingPath: x => x.VisualQuantity,
                    isEditable: true,
                    numberOfDecimals: _compositionDecimals,
                    onGridCellsUserEdited: x => OnCompositionColumnChanged<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerMaterialRow.VisualQuantity)))
                .WithBand(notAddedBand)
                .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerMaterialRow.VisualQuantity), hasPushPullDataByRecipeId: _hasPushPullDataByRecipeId), dynamicallyUpdatedColumns)
                .WithDynamicIsVisible(() => AreQuantityColumnsVisible)
                .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x => x.IsReadOnlyQuantity);
            // The dropdown reads _weightUnitList through a delegate rather than a captured copy.
            // Its value member is the unit object itself, so the selected unit is written to
            // QuantityUnit as a whole.
            var unitContext = GridContextBuilder.CreateComboBoxContext(
                entities: () => _weightUnitList, selectedItemChanged: null,
                valuemember: x => x,
                displaymember: x => x.DescriptionOrNoDescription);
            // The clear button lets the user empty the unit. The decorator is keyed on
            // QuantityUnitId, not on the bound QuantityUnit property.
            gridContext
                .AddFieldLookup(
                    gridFieldKey: GridFieldKeys.FormulaCompositionGridFieldKey.QuantityUnit,
                    fieldBindingPath: x => x.QuantityUnit,
                    gridContext: unitContext,
                    isEditable: true,
                    onGridCellUserEdited: OnQuantityUnitChanged<BatchProcessingRecipeChangeCompositionPerMaterialRow>)
                .WithBand(notAddedBand)
                .WithShowClearButton(true)
                .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerMaterialRow.QuantityUnitId), hasPushPullDataByRecipeId: _hasPushPullDataByRecipeId), dynamicallyUpdatedColumns)
                .WithDynamicIsVisible(() => AreQuantityColumnsVisible)
                .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x => x.IsReadOnlyQuantity);
        }

        // Added after emptyBand and after all its fields are configured, which sets the band order
        // shown in the grid.
        gridContext.GridBands.Add(notAddedBand);

        gridContext.ShowAutoFilterRow = true;
        gridContext.EnableCustomRowColoring = true;
        // Rows and filter are given as delegates, so the grid reads the current values of these
        // properties each time rather than what they held at build time.
        gridContext.DynamicItems = () => ViewPerMaterialRows;
        gridContext.DynamicFixedFilter = () => ViewPerMaterialFilter;
        ViewPerMaterialGridContext = gridContext;
    }

    #endregion Private Methods
}

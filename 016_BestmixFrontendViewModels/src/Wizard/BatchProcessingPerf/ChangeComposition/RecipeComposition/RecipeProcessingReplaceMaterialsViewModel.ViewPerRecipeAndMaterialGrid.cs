/*
 * Builds the grid configuration for the view that shows one row per recipe and material. Each row
 * is a BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow. The first band holds
 * descriptive columns: result, recipe, material, site, customer, version and an optional status.
 * The second band holds constraint and composition columns, and their edits go to class handlers
 * such as OnMaterialConstraintChanged and OnCompositionColumnChanged. Column set, decimals,
 * editability and header tokens come from class state (_wds, _compositionDecimals,
 * _hasPushPullDataByRecipeId, feature flags), which is read once when the grid is built. The
 * finished context is stored in ViewPerRecipeAndMaterialGridContext.
 */
using System;
using System.Linq.Expressions;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Recipe;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RecipeComposition;

public partial class RecipeProcessingReplaceMaterialsViewModel : WizardPageViewModelBase, IWizardFinisher, ICanSave
{
    /// <summary>
    /// Creates a new context on each call and replaces the stored one at the end.
    /// </summary>
    private void CreateViewPerRecipeAndMaterialGridContext()
    {
        // Evaluated once from the rows present now. Later changes to the rows cannot add or remove
        // the quantity columns; they can only be hidden through AreQuantityColumnsVisible.
        var showQuantity = ShouldShowQuantity(ViewPerRecipeAndMaterialRows);

        // GridBands starts empty; emptyBand is appended first and overviewBand last.
        var ctx = new NorrorelGridContext<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow> { GridBands = [] };

        // Both bands have no title token and cannot be moved, so the split between descriptive and
        // editable columns stays fixed.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var overviewBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

        // add initial fields
        ctx
            .AddFieldEnumLookup(NorrorelTranslateToken.Field_Result, x => x.ChangeCompositionResult, BestmixChangeCompositionResult.GetAll())
            .WithIsEditable(false);
        ctx
            .AddFieldLabel(BestmixToken.Field_Recipe, x => x.RecipeDomainKey);
        // The material code cell is styled through CompositionCodeDecorator.
        ctx
            .AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code)
            .WithDecorator<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>(CompositionCodeDecorator);
        ctx
            .AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription);
        // Hidden by default.
        ctx
            .AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText)
            .WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
        ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version);


        // The status column is only created when the flag is set, and even then it starts hidden.
        if (ShowStatusColumnInbyRecipeViews)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
        }

        // Put the fields above in a band of their own.
        ctx.GridFields.ForEach(x => { x.Band = emptyBand;});
        ctx.GridBands.Add(emptyBand);
        ctx.AddBandSeparator = true;
                
        // These ten row properties are passed with each MaterialRestrictionsDecorator in the
        // overview band, one entry per editable overview column including the two overwrite flags.
        var fieldsToBeAlignedOnTheLeft = new Expression<Func<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow, object>>[]
        {
            x => x.VisualMinimum,
            x => x.VisualMaximum,
            x => x.VisualLowerLimit,
            x => x.VisualUpperLimit,
            x => x.IsLimitsFrameworkValueOverwritten,
            x => x.IsMinMaxFrameworkValueOverwritten,
            x => x.VisualAmountAbsolute,
            x => x.VisualAmountPercentage,
            x => x.VisualQuantity,
            x => x.QuantityUnit,

        };

        // Shows TranslatedConstraintType with choices from ConstraintTypes, narrowed per row by
        // matching each type's FilterCharacters "In" the row's PossibleConstraintTypesFilterValue.
        // The lambda for replacing column values captures ctx, so ctx.SelectedItems is read when a
        // replace happens, not when the grid is built. Rows whose IsTargetNotValid is true are
        // read-only here.
        ctx.AddFieldEnumLookup<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow, BestmixFormulaMaterialConstraintType>(GridFieldKeys
                .FormulaCompositionGridFieldKey.Type
            , x => x.TranslatedConstraintType,
            x => x.ConstraintTypes,
            new NorrorelFilter<BestmixFormulaMaterialConstraintType>(x => x.FilterCharacters, NorrorelFilterOperator.In),
            x => x.PossibleConstraintTypesFilterValue,
            true,
            OnConstraintTypeChanged)
            .WithBand(overviewBand)
            .WithDynamicIsReadonly((BatchProcessingRecipeChangeCompositionPerRecipeRow x) =>
                x.IsTargetNotValid)
            .OnColumnReplaceValues = (x) =>
            OnConstraintTypeReplace(x, ctx.SelectedItems);

        // Each edit handler gets the property name, so the shared OnMaterialConstraintChanged
        // knows which column the user changed.
        ctx.AddFieldCheckBox(GridFieldKeys.FormulaCompositionGridFieldKey.Use, c => c.Use,
                isEditable: true, onGridCellsUserEdited: async x => await OnMaterialConstraintChanged<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow.Use)))
            .WithBand(overviewBand)
            .WithDynamicIsReadonly((BatchProcessingRecipeChangeCompositionPerRecipeRow x) =>
                x.IsTargetNotValid);

        // Minimum column, editable, with _compositionDecimals decimals. Its decorator gets the
        // property name and _hasPushPullDataByRecipeId, so each column can be styled from the same
        // restriction data.
        ctx.AddFieldNumeric(GridFieldKeys
                .FormulaCompositionGridFieldKey.Min, c => c.VisualMinimum,
            isEditable: true,
            numberOfDecimals: _compositionDecimals,
            onGridCellsUserEdited: async x =>
                await OnMaterialConstraintChanged<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow.VisualMinimum)))
            .WithBand(overviewBand)
            .WithDynamicIsReadonly((BatchProcessingRecipeChangeCompositionPerRecipeRow x) => x.IsTargetNotValid)
            .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow.VisualMinimum), _hasPushPullDataByRecipeId), fieldsToBeAlignedOnTheLeft);

        // Same pattern as the minimum column, with isEditable and decimals passed by position.
        ctx.AddFieldNumeric(GridFieldKeys
                .FormulaCompositionGridFieldKey.Max, c => c.VisualMaximum, true,
            _compositionDecimals,
            onGridCellsUserEdited: async x =>
                await OnMaterialConstraintChanged<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow.VisualMaximum)))
            .WithBand(overviewBand)
            .WithDynamicIsReadonly((BatchProcessingRecipeChangeCompositionPerRecipeRow x) => x.IsTargetNotValid)
            .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow.VisualMaximum), _hasPushPullDataByRecipeId), fieldsToBeAlignedOnTheLeft);

        // The lower limit is only editable when _hasFunctionManageLowerAndUpperLimits is set.
        // Otherwise it follows the same pattern as Min and Max.
        ctx.AddFieldNumeric(GridFieldKeys
                .FormulaCompositionGridFieldKey.LowerLimit, c => c.VisualLowerLimit,
            _hasFunctionManageLowerAndUpperLimits, _compositionDecimals,
            onGridCellsUserEdited: async x =>
                await OnMaterialConstraintChanged<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow.VisualLowerLimit)))
            .WithBand(overviewBand)
            .WithDynamicIsReadonly((BatchProcessingRecipeChangeCompositionPerRecipeRow x) => x.IsTargetNotValid)
            .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow.VisualLowerLimit), _hasPushPullDataByRecipeId), fieldsToBeAlignedOnTheLeft);

        // Same rule as the lower limit: editable only with the manage-limits function.
        ctx.AddFieldNumeric(GridFieldKeys
                .FormulaCompositionGridFieldKey.UpperLimit, c => c.VisualUpperLimit,
            _hasFunctionManageLowerAndUpperLimits, _compositionDecimals,
            onGridCellsUserEdited: async x =>
                await OnMaterialConstraintChanged<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow.VisualUpperLimit)))
            .WithBand(overviewBand)
            .WithDynamicIsReadonly((BatchProcessingRecipeChangeCompositionPerRecipeRow x) => x.IsTargetNotValid)
            .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow.VisualUpperLimit), _hasPushPullDataByRecipeId),
                fieldsToBeAlignedOnTheLeft);

        // Falls back to an empty string when the unit system or its composition unit is null. The
        // value fills the parameter of the absolute-weight header token.
        var unit = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
        // Unlike the constraint columns, read-only state here depends on the row's
        // IsReadOnlyComposition, not IsTargetNotValid. Visibility is checked through
        // AreNonPercentualColumnsVisible, and edits go to OnCompositionColumnChanged.
        ctx.AddFieldNumeric(GridFieldKeys
                .FormulaCompositionGridFieldKey.IngoingWeightUnitAbs, c => c.VisualAmountAbsolute, true,
            _compositionDecimals, onGridCellsUserEdited: async x => await OnCompositionColumnChanged<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow.VisualAmountAbsolute)))
            .WithBand(overviewBand)
            .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow.VisualAmountAbsolute), _hasPushPullDataByRecipeId),
                fieldsToBeAlignedOnTheLeft)
            .WithDynamicIsVisible(() => AreNonPercentualColumnsVisible)
            .WithDynamicIsReadonly((BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow x) => x.IsReadOnlyComposition)
            .WithToken(BestmixToken.Field_IngoingWeight_Unit.WithParams([unit]));

        // The header is Field_Percentage when the display type name equals InPercent's name, and
        // Field_Batch otherwise; this is decided once, at build time.
        ctx.AddFieldNumeric(GridFieldKeys
                .FormulaCompositionGridFieldKey.PercentBatch, c => c.VisualAmountPercentage, true,
            _compositionDecimals, onGridCellsUserEdited: async x => await OnCompositionColumnChanged<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow.VisualAmountPercentage)))
            .WithBand(overviewBand)
            .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow.VisualAmountPercentage), _hasPushPullDataByRecipeId),
                fieldsToBeAlignedOnTheLeft)
            .WithDynamicIsVisible(() => AreCompositionColumnsVisible)
            .WithDynamicIsReadonly((BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow x) => x.IsReadOnlyComposition)
            .WithToken(_wds.CompositionDisplayTypeName == BestmixCompositionDisplayType.InPercent.Name ? BestmixToken.Field_Percentage : BestmixToken.Field_Batch);

        // Quantity columns exist only if some rows need quantity (per ShouldShowQuantity) and the
        // FoodOrPetFood feature is granted; both are checked at build time.
        if (showQuantity && ClientContext.Permissions.HasFeature(BestmixFeature.FoodOrPetFood))
        {

            // Here the edit handler is passed by position, unlike the other numeric columns.
            ctx.AddFieldNumeric(GridFieldKeys
                    .FormulaCompositionGridFieldKey.Quantity, c => c.VisualQuantity, true,
                _compositionDecimals, async x => await OnCompositionColumnChanged<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow.VisualQuantity)))
                .WithBand(overviewBand)
                .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow.VisualQuantity), _hasPushPullDataByRecipeId),
                    fieldsToBeAlignedOnTheLeft)
                .WithDynamicIsVisible(() => AreQuantityColumnsVisible)
                .WithDynamicIsReadonly((BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow x) => x.IsReadOnlyQuantity);

            // Reads _weightUnitList through a lambda each time the list is needed, shows each
            // unit's description and uses the ListUnit itself as the value.
            var quantityUnitsContext = GridContextBuilder.CreateComboBoxContext<ListUnit>(() => _weightUnitList, null, x => x.DescriptionOrNoDescription, x => x);

            // Has a clear button, so the unit can be emptied. Its decorator is keyed on
            // QuantityUnitId, while the column binds QuantityUnit.
            ctx.AddFieldLookup(GridFieldKeys.FormulaCompositionGridFieldKey.QuantityUnit
                    , x => x.QuantityUnit, quantityUnitsContext, isEditable: true,
                    onGridCellUserEdited: OnQuantityUnitChanged<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>)
                .WithBand(overviewBand)
                .WithShowClearButton(true)
                .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow.QuantityUnitId), _hasPushPullDataByRecipeId),
                    fieldsToBeAlignedOnTheLeft)
                .WithDynamicIsVisible(() => AreQuantityColumnsVisible)
                .WithDynamicIsReadonly((BatchProcessingChangeCompositionPerRecipeAndMaterialRow x) => x.IsReadOnlyQuantity);
        }

        // Added after all its fields, so the overview band comes after emptyBand in GridBands.
        ctx.GridBands.Add(overviewBand);


        // other context setting
        ctx.ShowAutoFilterRow = true;
        // Turns on the grid's custom row colouring.
        ctx.EnableCustomRowColoring = true;
        // A lambda instead of a snapshot, so the grid reads the current
        // ViewPerRecipeAndMaterialRows each time it asks for items.
        ctx.DynamicItems = () => ViewPerRecipeAndMaterialRows;

        // Stored only after all fields and bands are configured.
        ViewPerRecipeAndMaterialGridContext = ctx;
    }
}

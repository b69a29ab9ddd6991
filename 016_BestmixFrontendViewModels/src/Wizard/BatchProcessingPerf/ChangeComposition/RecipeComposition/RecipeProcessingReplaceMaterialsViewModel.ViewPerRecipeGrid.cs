/*
 * Builds the grid definition for the per-recipe view, with one row type
 * (BatchProcessingRecipeChangeCompositionPerRecipeRow) and two column bands. The first band holds
 * identifying columns such as result, material, site, customer and version. The second holds
 * editable constraint and composition columns whose edits go to shared handlers elsewhere in the
 * partial class, each handler told which property changed by a nameof string. Rows and the fixed
 * filter are supplied as delegates, so the grid reads ViewPerRecipeRows and ViewPerRecipeFilter
 * when it asks for them. Whether quantity columns exist and which header the percentage column
 * gets are decided once, when the context is built.
 */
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
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Recipe;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Newtonsoft.Json;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RecipeComposition;

public partial class RecipeProcessingReplaceMaterialsViewModel : WizardPageViewModelBase, IWizardFinisher, ICanSave
{
    /// <summary>
    /// Column order matters here: every field added before the ForEach below is moved into
    /// emptyBand. Every field added after it is placed in constraintBand through WithBand. Adding a
    /// constraint column above the ForEach would silently put it in the first band.
    /// </summary>
    private void CreateViewPerRecipeGridContext()
    {
        // Evaluated once against the rows present now. If the rows change so that quantity becomes
        // relevant, the context has to be created again for the quantity columns to appear.
        var showQuantity = ShouldShowQuantity(ViewPerRecipeRows);

        // GridBands starts as an empty collection so the two Add calls below can append to it.
        var ctx = new NorrorelGridContext<BatchProcessingRecipeChangeCompositionPerRecipeRow>()
        {
            GridBands = [],
        };

        // Both bands are built with the null token as their title and with AllowMoving set to
        // false.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

        var constraintBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

        // The result column lists every change-composition result value as lookup items and is
        // never editable.
        ctx.AddFieldEnumLookup(
            NorrorelTranslateToken.Field_Result,
            x => x.ChangeCompositionResult,
            BestmixChangeCompositionResult.GetAll()
        ).WithIsEditable(false);

        // The code cell gets a decorator; the description columns next to it are plain labels.
        ctx.AddFieldLabel(
            NorrorelTranslateToken.Field_Code,
            x => x.Material.Code
        ).WithDecorator<BatchProcessingRecipeChangeCompositionPerRecipeRow>(
            CompositionCodeDecorator<BatchProcessingRecipeChangeCompositionPerRecipeRow>
        );

        ctx.AddFieldLabel(
            NorrorelTranslateToken.Field_Description,
            x => x.Material.DescriptionOrNoDescription
        );

        // Added but hidden at start, so it exists in the grid without being shown by default.
        ctx.AddFieldLabel(
            NorrorelTranslateToken.Field_ExtendedDescription,
            x => x.Material.ExtendedDescriptionText
        ).WithIsVisible(false);

        ctx.AddFieldLabel(
            BestmixToken.Field_Site,
            x => x.Site.DescriptionOrNoDescription
        );

        ctx.AddFieldLabel(
            BestmixToken.Field_Customer,
            x => x.Customer.DescriptionOrNoDescription
        );

        ctx.AddFieldNumericInt(
            NorrorelTranslateToken.Field_Version,
            x => x.Version
        );

        // Added only when the flag is set at build time, and hidden even then.
        if (ShowStatusColumnInbyRecipeViews)
        {
            ctx.AddFieldLabel(
                    BestmixToken.Field_Status,
                    x => x.Status
                )
                .WithIsVisible(false);
        }

        // Assigns emptyBand to every field added so far; this has to come before any constraint
        // field is created.
        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        ctx.GridBands.Add(emptyBand);
        // Turns on the separator between the two bands.
        ctx.AddBandSeparator = true;

        // One shared list of row properties is passed with every restriction decorator below. A
        // new property that should affect how those cells are decorated only needs adding here
        // once.
        var decoratorExpressions = new[]
        {
            (Expression<Func<BatchProcessingRecipeChangeCompositionPerRecipeRow, object>>)(x => x.VisualMinimum),
            (Expression<Func<BatchProcessingRecipeChangeCompositionPerRecipeRow, object>>)(x => x.VisualMaximum), 
            (Expression<Func<BatchProcessingRecipeChangeCompositionPerRecipeRow, object>>)(x => x.VisualLowerLimit), 
            (Expression<Func<BatchProcessingRecipeChangeCompositionPerRecipeRow, object>>)(x => x.VisualUpperLimit), 
            (Expression<Func<BatchProcessingRecipeChangeCompositionPerRecipeRow, object>>)(x => x.IsLimitsFrameworkValueOverwritten), 
            (Expression<Func<BatchProcessingRecipeChangeCompositionPerRecipeRow, object>>)(x => x.IsMinMaxFrameworkValueOverwritten),
            (Expression<Func<BatchProcessingRecipeChangeCompositionPerRecipeRow, object>>)(x => x.VisualAmountAbsolute), 
            (Expression<Func<BatchProcessingRecipeChangeCompositionPerRecipeRow, object>>)(x => x.VisualAmountPercentage), 
            (Expression<Func<BatchProcessingRecipeChangeCompositionPerRecipeRow, object>>)(x => x.VisualQuantity), 
            (Expression<Func<BatchProcessingRecipeChangeCompositionPerRecipeRow, object>>)(x => x.QuantityUnit)
        };

        // A Like filter on FilterCharacters, used below to narrow each row's constraint-type
        // choices by the row's PossibleConstraintTypesFilterValue.
        var filterCharsCondition = new NorrorelFilter<BestmixFormulaMaterialConstraintType>(x => x.FilterCharacters, NorrorelFilterOperator.Like);

        // The constraint-type lookup is read-only for rows whose IsTargetNotValid is true. The
        // replace-values callback captures ctx and reads ctx.SelectedItems only when it runs, so
        // it sees the selection at that moment, not at build time.
        ctx.AddFieldEnumLookup(
            GridFieldKeys.FormulaCompositionGridFieldKey.Type,
            x => x.TranslatedConstraintType,
            x => x.ConstraintTypes,
            filterCharsCondition,
            x => x.PossibleConstraintTypesFilterValue,
            true,
            OnConstraintTypeChanged,
            false
        )
        .WithBand(constraintBand)
        .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x => x.IsTargetNotValid)
        .OnColumnReplaceValues = x => OnConstraintTypeReplace(x, ctx.SelectedItems);

        // The Use checkbox shares OnMaterialConstraintChanged with the Min, Max and limit columns;
        // the nameof argument is how the handler tells which column was edited.
        ctx.AddFieldCheckBox(
            GridFieldKeys.FormulaCompositionGridFieldKey.Use,
            x => x.Use,
            true,
            x => OnMaterialConstraintChanged<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeRow.Use))
        )
        .WithBand(constraintBand)
        .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x => x.IsTargetNotValid);

        // Min and Max are always editable at column level and locked per row by IsTargetNotValid.
        // Their decorators get _hasPushPullDataByRecipeId along with the property name.
        ctx.AddFieldNumeric(
            GridFieldKeys.FormulaCompositionGridFieldKey.Min,
            x => x.VisualMinimum,
            true,
            _compositionDecimals,
            onGridCellsUserEdited: x => OnMaterialConstraintChanged<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeRow.VisualMinimum))
        ).WithBand(constraintBand)
        .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x => x.IsTargetNotValid)
        .WithDecorator(
            x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeRow.VisualMinimum), _hasPushPullDataByRecipeId), 
            decoratorExpressions
        );

        ctx.AddFieldNumeric(
            GridFieldKeys.FormulaCompositionGridFieldKey.Max,
            x => x.VisualMaximum,
            true,
            _compositionDecimals,
            onGridCellsUserEdited: x => OnMaterialConstraintChanged<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeRow.VisualMaximum))
        ).WithBand(constraintBand)
        .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x => x.IsTargetNotValid)
        .WithDecorator(
            x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeRow.VisualMaximum), _hasPushPullDataByRecipeId), 
            decoratorExpressions
        );

        // The lower and upper limit columns follow the same pattern, except that their editability
        // comes from _hasFunctionManageLowerAndUpperLimits instead of a constant true.
        ctx.AddFieldNumeric(
            GridFieldKeys.FormulaCompositionGridFieldKey.LowerLimit,
            x => x.VisualLowerLimit,
            _hasFunctionManageLowerAndUpperLimits,
            _compositionDecimals,
            onGridCellsUserEdited: x => OnMaterialConstraintChanged<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeRow.VisualLowerLimit))
        ).WithBand(constraintBand)
        .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x => x.IsTargetNotValid)
        .WithDecorator(
            x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeRow.VisualLowerLimit), _hasPushPullDataByRecipeId), 
            decoratorExpressions
        );

        ctx.AddFieldNumeric(
            GridFieldKeys.FormulaCompositionGridFieldKey.UpperLimit,
            x => x.VisualUpperLimit,
            _hasFunctionManageLowerAndUpperLimits,
            _compositionDecimals,
            onGridCellsUserEdited: x => OnMaterialConstraintChanged<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeRow.VisualUpperLimit))
        ).WithBand(constraintBand)
        .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x => x.IsTargetNotValid)
        .WithDecorator(
            x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeRow.VisualUpperLimit), _hasPushPullDataByRecipeId), 
            decoratorExpressions
        );


        // Falls back to an empty string when the unit system or its composition unit is null, so
        // the header token below always gets a parameter.
        var unit = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
        // The amount columns switch from OnMaterialConstraintChanged to OnCompositionColumnChanged
        // and lock per row by IsReadOnlyComposition instead of IsTargetNotValid. Visibility is
        // asked for through a delegate, so toggling AreNonPercentualColumnsVisible needs no
        // rebuild.
        ctx.AddFieldNumeric(
            GridFieldKeys.FormulaCompositionGridFieldKey.IngoingWeightUnitAbs,
            x => x.VisualAmountAbsolute,
            true,
            _compositionDecimals, 
            onGridCellsUserEdited: x => OnCompositionColumnChanged<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeRow.VisualAmountAbsolute))
        )
        .WithBand(constraintBand)
        .WithDecorator(
            x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeRow.VisualAmountAbsolute), _hasPushPullDataByRecipeId), 
            decoratorExpressions
        )
        .WithDynamicIsVisible(() => AreNonPercentualColumnsVisible)
        .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x => x.IsReadOnlyComposition)
        .WithToken(BestmixToken.Field_IngoingWeight_Unit.WithParams(unit));


        // The header is picked once here: Field_Percentage when the display type name equals
        // InPercent's name, otherwise Field_Batch. Changing the display type afterwards keeps the
        // old header until the context is rebuilt.
        ctx.AddFieldNumeric(
            GridFieldKeys.FormulaCompositionGridFieldKey.PercentBatch,
            x => x.VisualAmountPercentage,
            true,
            _compositionDecimals,
            onGridCellsUserEdited: x => OnCompositionColumnChanged<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeRow.VisualAmountPercentage))
        )
        .WithBand(constraintBand)
        .WithDecorator(
            x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeRow.VisualAmountPercentage), _hasPushPullDataByRecipeId), 
            decoratorExpressions
        )
        .WithDynamicIsVisible(() => AreCompositionColumnsVisible)
        .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x => x.IsReadOnlyComposition)
        .WithToken(_wds.CompositionDisplayTypeName == BestmixCompositionDisplayType.InPercent.Name ? BestmixToken.Field_Percentage : BestmixToken.Field_Batch);

        // Both conditions must hold. showQuantity comes from the current rows, and the feature
        // check comes from the client permissions.
        if (showQuantity && ClientContext.Permissions.HasFeature(BestmixFeature.FoodOrPetFood))
        {
            // Quantity columns lock per row by IsReadOnlyQuantity and show or hide together
            // through AreQuantityColumnsVisible.
            ctx.AddFieldNumeric(
                GridFieldKeys.FormulaCompositionGridFieldKey.Quantity,
                x => x.VisualQuantity,
                true,
                _compositionDecimals,
                onGridCellsUserEdited: x => OnCompositionColumnChanged<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeRow.VisualQuantity))
            )
            .WithBand(constraintBand)
            .WithDecorator(
                x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeRow.VisualQuantity), _hasPushPullDataByRecipeId), 
                decoratorExpressions
            )
            .WithDynamicIsVisible(() => AreQuantityColumnsVisible)
            .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x => x.IsReadOnlyQuantity);

            // The combo box reads _weightUnitList through a delegate each time it needs items. The
            // value member is the unit object itself, so the cell stores the whole unit, not an
            // id.
            var unitContext = GridContextBuilder.CreateComboBoxContext(
                () => _weightUnitList,
                selectedItemChanged: null, displaymember: x => x.DescriptionOrNoDescription,
                valuemember: x => x
            );

            // The cell binds QuantityUnit, but its decorator is keyed on the name QuantityUnitId.
            // The clear button lets the user leave the unit empty.
            ctx.AddFieldLookup(
                FormulaCompositionGridFieldKey.QuantityUnit,
                x => x.QuantityUnit,
                unitContext,
                true,
                onGridCellUserEdited: OnQuantityUnitChanged<BatchProcessingRecipeChangeCompositionPerRecipeRow>
            ).WithBand(constraintBand)
            .WithShowClearButton(true)
            .WithDecorator(
                x => MaterialRestrictionsDecorator<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x, nameof(BatchProcessingRecipeChangeCompositionPerRecipeRow.QuantityUnitId), _hasPushPullDataByRecipeId), 
                decoratorExpressions
            )
            .WithDynamicIsVisible(() => AreQuantityColumnsVisible)
            .WithDynamicIsReadonly<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x => x.IsReadOnlyQuantity);
        }

        // Added after emptyBand, so the constraint band always comes second.
        ctx.GridBands.Add(constraintBand);

        // Shows the auto-filter row and lets rows be coloured individually.
        ctx.ShowAutoFilterRow = true;
        ctx.EnableCustomRowColoring = true;
        // Both are delegates, so the grid picks up replaced row lists or filters without this
        // method running again.
        ctx.DynamicItems = () => ViewPerRecipeRows;
        ctx.DynamicFixedFilter = () => ViewPerRecipeFilter;

        // Published only at the end, so anything reading ViewPerRecipeGridContext gets a fully
        // configured context rather than one still being built.
        ViewPerRecipeGridContext = ctx;
    }
}

/*
 * Builds the grid layout for batch-changing formula compositions, with one row per recipe for the
 * material being edited. The recipe columns come first and are all moved into an unnamed first
 * band. If material editing is shown, a second band of constraint and composition columns follows,
 * and each of those columns is added only when its key is in editableColumnKeys. Edits are not
 * applied here: each column passes the changed cells to one of the supplied callbacks. Visibility
 * and read-only state are read again from row and view-model properties while the grid is in use.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System.Collections;
using System.Linq.Expressions;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

/// <summary>
/// Viewmodel for working in bachprocess formula by changing materials columns.
/// </summary>
public partial class ChangeCompositionProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingChangeCompositionPerRecipeRow>
{
    /// <summary>
    /// Creates the <see cref="NorrorelGridContext{T}"/> for changing bachprocess formulas per material.
    /// </summary>
    public NorrorelGridContext<BatchProcessingChangeCompositionPerMaterialRow> CreateMaterialProcessingGridContext(List<BestmixFormulaMaterialConstraintType> constraintTypes, HashSet<FormulaCompositionGridFieldKey> editableColumnKeys, Func<string, List<RowCellValue>, Task> setFormulaMaterialValue, Func<BatchProcessingChangeCompositionMaterialRow, BestmixFormulaMaterialConstraintType, Task> constraintTypeChanged,
                                                int compositionDecimals, bool hasFunctionManageLowerAndUpperLimits, Dictionary<int, bool> hasPushPullDataForRecipeDict, bool showEditMaterialConstrainsColumns = true, bool showTakeOverAmountColumn = false, Func<RowCellValue, Task>? takeOverAmountChanged = null, bool showQuantity = false,
                                                Func<string, List<RowCellValue>, Task>? numericColumnChanged = null, Func<RowCellValue, Task>? quantityUnitChanged = null, IList<ListUnit>? weightUnitList = null, Func<RowCellValue, Task>? materialUseChanged = null)
    {
        // A new context is created on each call, so no columns, bands or selection carry over
        // between calls.
        var ctx = new NorrorelGridContext<BatchProcessingChangeCompositionPerMaterialRow>();

        // The band list is reset before any band is added, so the recipe band is always index 0
        // and the material band, when present, index 1.
        ctx.GridBands = [];
        // Two separate band objects are needed, because the recipe columns and the material
        // columns are split by the band separator switched on below.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        // Holds every material column; each one joins it through WithBand rather than through the
        // bulk assignment used for the recipe band.
        var b = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

        // Every field added from here up to the band loop ends up in the recipe band, because the
        // loop assigns the band to all fields that exist at that moment. A recipe column added
        // after the loop would not be in it. The result column only shows the outcome per row and
        // is fixed as non-editable.
        ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Result, x => x.ChangeCompositionResult,
            BestmixChangeCompositionResult.GetAll()).WithIsEditable(false);
        // The recipe code is drawn through RecipeCodeDecorator; the empty array means no extra row
        // expressions go with it.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Recipe.Code).WithDecorator<BatchProcessingChangeCompositionPerMaterialRow>(
            RecipeCodeDecorator,
            []);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Recipe.DescriptionOrNoDescription);
        // The extended description is available but hidden at first.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Recipe.ExtendedDescriptionText).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Recipe.Site.DescriptionOrNoDescription);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Recipe.Customer.DescriptionOrNoDescription);
        // Whether the version column exists depends on the application settings when the grid is
        // built, not when it is displayed.
        if (_applicationSettings.UseRecipeVersions)
        {
            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Recipe.Version);
        }

        // When recipe statuses are used, the status column is added but starts hidden.
        if (_applicationSettings.UseRecipeStatuses)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Recipe.Status.DescriptionOrNoDescription).WithIsVisible(false);
        }

        //Expand recipe information band
        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        // The band is registered after its fields are assigned, and before the material band,
        // which fixes their order from left to right.
        ctx.GridBands.Add(emptyBand);
        ctx.AddBandSeparator = true;

        // Defaults to true; when false, the material band is never added and the grid shows only
        // the recipe columns.
        if (showEditMaterialConstrainsColumns)
        {
            // One shared array of constraint and composition properties goes with every column
            // decorator below, so each decorator is given the same set of row expressions
            // whichever column it draws.
            Expression<Func<BatchProcessingChangeCompositionMaterialRow, object?>>[] readonlyExpressions =
            [
                x => x.MaterialConstraint.VisualMinimum,
                x => x.MaterialConstraint.VisualMaximum,
                x => x.MaterialConstraint.VisualLowerLimit,
                x => x.MaterialConstraint.VisualUpperLimit,
                x => x.MaterialConstraint.IsLimitsFrameworkValueOverwritten,
                x => x.MaterialConstraint.IsMinMaxFrameworkValueOverwritten,
                x => x.MaterialConstraint.VisualProductionMinimum,
                x => x.MaterialConstraint.VisualStepValue,
                x => x.CompositionValue.VisualAmountAbsolute,
                x => x.CompositionValue.VisualAmountPercentage,
                x => x.CompositionValue.VisualQuantity,
                x => x.CompositionValue.QuantityUnit,
                x => x.MaterialConstraint.VisualProductionParametersProductionMinimum,
                x => x.MaterialConstraint.VisualProductionParametersStepValue
            ];
            // Filters the constraint-type lookup with a Like match on each type's
            // FilterCharacters, and the column narrows it further by each row's
            // PossibleConstraintTypesFilterValue.
            var filterConstraintTypes =
                new NorrorelFilter<BestmixFormulaMaterialConstraintType>(x => x.FilterCharacters, NorrorelFilterOperator.Like);

            //Take over amount
            if (showTakeOverAmountColumn)
            {
                // Checking the box is reported through takeOverAmountChanged, which may be null
                // because it is optional.
                ctx.AddFieldCheckBox(BestmixToken.UILabel_TakeOverAmount, x => x.TakeOverAmount, true, takeOverAmountChanged).WithBand(b);
            }

            //Constraint type
            ctx.AddFieldEnumLookup(FormulaCompositionGridFieldKey.Type, x => x.TranslatedConstraintType,
                            constraintTypes, filterConstraintTypes, x => x.PossibleConstraintTypesFilterValue, true, constraintTypeChanged).WithBand(b).WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsMaterialInvalid).OnColumnReplaceValues =
                x => ConstraintTypeReplace(x, [.. ctx.SelectedItems], constraintTypes, constraintTypeChanged);

            //Use - checkbox in composition was not sent here -> decorator not needed
            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Use))
            {
                // Like the numeric constraint columns, this is read-only for rows whose material
                // is invalid.
                ctx.AddFieldCheckBox(FormulaCompositionGridFieldKey.Use, x => x.MaterialConstraint.Use, true, materialUseChanged).WithBand(b).WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsMaterialInvalid);
            }

            //Minimum
            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Min))
            {
                // nameof on the nested member yields only the last identifier, so
                // setFormulaMaterialValue receives "VisualMinimum" together with the edited cells.
                // That same string tells MaterialRestrictionsDecorator which property it is
                // drawing. The other constraint columns repeat this pattern with their own names.
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.Min, x => x.MaterialConstraint.VisualMinimum, true, compositionDecimals,
                    arg => setFormulaMaterialValue.Invoke(nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualMinimum), arg)).WithBand(b)
                    .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsMaterialInvalid)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualMinimum), hasPushPullDataForRecipeDict), readonlyExpressions);
            }

            //maximum
            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Max))
            {
                // Same wiring as the minimum column; the callback gets "VisualMaximum".
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.Max, x => x.MaterialConstraint.VisualMaximum, true, compositionDecimals,
                    arg => setFormulaMaterialValue.Invoke(nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualMaximum), arg)).WithBand(b)
                    .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsMaterialInvalid)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualMaximum), hasPushPullDataForRecipeDict), readonlyExpressions);
            }

            //Recipe LowerLimit
            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.LowerLimit))
            {
                // Unlike the other numeric columns, the argument that is true elsewhere is
                // hasFunctionManageLowerAndUpperLimits here, so without that function the limit
                // column still appears but follows that flag.
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.LowerLimit, x => x.MaterialConstraint.VisualLowerLimit, hasFunctionManageLowerAndUpperLimits, compositionDecimals,
                    arg => setFormulaMaterialValue.Invoke(nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualLowerLimit), arg)).WithBand(b)
                    .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsMaterialInvalid)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualLowerLimit), hasPushPullDataForRecipeDict), readonlyExpressions);
            }

            //Recipe UpperLimit
            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.UpperLimit))
            {
                // Mirrors the lower limit column, using the same flag, and the callback gets
                // "VisualUpperLimit".
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.UpperLimit, x => x.MaterialConstraint.VisualUpperLimit, hasFunctionManageLowerAndUpperLimits, compositionDecimals,
                    arg => setFormulaMaterialValue.Invoke(nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualUpperLimit), arg)).WithBand(b)
                    .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsMaterialInvalid)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualUpperLimit), hasPushPullDataForRecipeDict), readonlyExpressions);
            }

            //Production Minimum
            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.ProductionMinimum))
            {
                // Routed through setFormulaMaterialValue with "VisualProductionMinimum" and locked
                // for invalid materials, like the limits.
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.ProductionMinimum, x => x.MaterialConstraint.VisualProductionMinimum, true, compositionDecimals,
                        arg => setFormulaMaterialValue.Invoke(nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualProductionMinimum), arg)).WithBand(b).WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsMaterialInvalid)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualProductionMinimum), hasPushPullDataForRecipeDict), readonlyExpressions);
            }

            //Recipe StepValue
            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.StepValue))
            {
                // The callback gets "VisualStepValue"; decoration and read-only rules match the
                // other constraint columns.
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.StepValue, x => x.MaterialConstraint.VisualStepValue, true, compositionDecimals,
                        arg => setFormulaMaterialValue.Invoke(nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualStepValue), arg)).WithBand(b)
                    .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsMaterialInvalid)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualStepValue), hasPushPullDataForRecipeDict), readonlyExpressions);
            }

            //Ingoing weight (Unit)
            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.IngoingWeightUnitAbs))
            {
                // The unit text is taken once while the grid is built; if the unit system or its
                // composition unit is null, the header gets an empty string as its parameter.
                var unitSystem = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
                // Composition columns use numericColumnChanged instead of setFormulaMaterialValue
                // and are applied through the null-forgiving operator, so callers that include
                // this key must supply that callback. Visibility follows
                // AreNonPercentualColumnsVisible each time it is checked, and read-only state
                // follows each row's IsReadOnlyComposition.
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.IngoingWeightUnitAbs, x => x.CompositionValue.VisualAmountAbsolute, true, compositionDecimals,
                    arg => numericColumnChanged!.Invoke(nameof(BatchProcessingChangeCompositionMaterialRow.CompositionValue.VisualAmountAbsolute), arg)).WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.CompositionValue.VisualAmountAbsolute), hasPushPullDataForRecipeDict), readonlyExpressions)
                    .WithDynamicIsVisible(() => AreNonPercentualColumnsVisible).WithDynamicIsReadonly<BatchProcessingChangeCompositionPerMaterialRow>(x => x.IsReadOnlyComposition).WithToken(BestmixToken.Field_IngoingWeight_Unit.WithParams(unitSystem));
            }

            //Percent (Batch)
            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.PercentBatch))
            {
                // The header depends on the display type. When CompositionDisplayTypeName equals
                // the InPercent name the column is titled Percentage, and for any other name it is
                // titled Batch. Visibility follows AreCompositionColumnsVisible rather than the
                // non-percentual flag.
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.PercentBatch, x => x.CompositionValue.VisualAmountPercentage, true, compositionDecimals,
                        arg => numericColumnChanged!.Invoke(nameof(BatchProcessingChangeCompositionMaterialRow.CompositionValue.VisualAmountPercentage), arg)).WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.CompositionValue.VisualAmountPercentage), hasPushPullDataForRecipeDict), readonlyExpressions)
                    .WithDynamicIsVisible(() => AreCompositionColumnsVisible).WithDynamicIsReadonly<BatchProcessingChangeCompositionPerMaterialRow>(x => x.IsReadOnlyComposition)
                    .WithToken(_wds.CompositionDisplayTypeName == BestmixCompositionDisplayType.InPercent.Name ? BestmixToken.Field_Percentage : BestmixToken.Field_Batch);
            }

            //Quantity
            if (showQuantity && ClientContext.Permissions.IsProductSpecification())
            {
                // Quantity columns need both the showQuantity argument and the
                // product-specification permission, and after that each one still needs its own
                // key.
                if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Quantity))
                {
                    // Read-only state comes from IsReadOnlyQuantity, not IsReadOnlyComposition, so
                    // quantity can be locked on its own.
                    ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.Quantity, x => x.CompositionValue.VisualQuantity, true, compositionDecimals,
                            arg => numericColumnChanged!.Invoke(nameof(BatchProcessingChangeCompositionMaterialRow.CompositionValue.VisualQuantity), arg)).WithBand(b)
                        .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.CompositionValue.VisualQuantity), hasPushPullDataForRecipeDict), readonlyExpressions)
                        .WithDynamicIsVisible(() => AreNonPercentualColumnsVisible).WithDynamicIsReadonly<BatchProcessingChangeCompositionPerMaterialRow>(x => x.IsReadOnlyQuantity);
                }

                if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.QuantityUnit))
                {
                    // The unit list is read through a delegate whenever the combo box needs it. A
                    // caller passing the QuantityUnit key must supply weightUnitList, or reading
                    // it yields null despite the null-forgiving operator.
                    var weightUnitContext = GridContextBuilder.CreateComboBoxContext(() => weightUnitList!, null,
                        x => x.DescriptionOrNoDescription, x => x);
                    // The clear button lets the unit be emptied. The decorator is keyed by the
                    // name "QuantityUnitId", while the column binds CompositionValue.QuantityUnit.
                    ctx.AddFieldLookup(FormulaCompositionGridFieldKey.QuantityUnit, x => x.CompositionValue.QuantityUnit, weightUnitContext, true, quantityUnitChanged).WithBand(b).WithShowClearButton(true)
                        .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionValue.QuantityUnitId), hasPushPullDataForRecipeDict), readonlyExpressions)
                        .WithDynamicIsVisible(() => AreNonPercentualColumnsVisible).WithDynamicIsReadonly<BatchProcessingChangeCompositionPerMaterialRow>(x => x.IsReadOnlyQuantity);
                }
            }
            // The material band is added last, after all its optional columns have joined it.
            ctx.GridBands.Add(b);
        }

        // Turns on the grid's automatic filter row.
        ctx.ShowAutoFilterRow = true;

        // Turns on custom row coloring for the grid.
        ctx.EnableCustomRowColoring = true;

        // The caller receives the finished context.
        return ctx;
    }
}

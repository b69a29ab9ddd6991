/*
 * Builds the grid definition for the per-recipe view of a batch composition change: one row per
 * recipe material, showing the change result, the material, the site, the customer and optional
 * version and status columns. These descriptive columns go into an unmovable first band. When edit
 * columns are enabled, a second band follows. Its constraint, limit, composition and quantity
 * columns are each added only when their key is in editableColumnKeys. Every edit is forwarded to
 * a caller-supplied callback together with the name of the edited property. Read-only state comes
 * from per-row flags, and visibility from view model flags that are read each time the grid asks,
 * so one context can follow later changes to those flags.
 */
using System.Collections;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

public partial class ChangeCompositionProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingChangeCompositionPerRecipeRow>
{
    /// <summary>
    /// Returns a new context on each call and keeps no state of its own. Optional callbacks matter
    /// only for the columns they serve: numericColumnChanged and weightUnitList are dereferenced
    /// with the null-forgiving operator, so a caller that enables the composition or quantity unit
    /// columns must pass them.
    /// </summary>
    public NorrorelGridContext<BatchProcessingChangeCompositionPerRecipeRow> CreateRecipeProcessingGridContext(
        List<BestmixFormulaMaterialConstraintType> constraintTypes,
        HashSet<FormulaCompositionGridFieldKey> editableColumnKeys,
        Func<string, List<RowCellValue>, Task> setFormulaMaterialValue,
        Func<BatchProcessingChangeCompositionMaterialRow, BestmixFormulaMaterialConstraintType, Task> constraintTypeChanged,
        int compositionDecimals,
        bool hasFunctionManageLowerAndUpperLimits,
        Dictionary<int, bool> hasPushPullDataForRecipeDict,
        bool showEditMaterialConstrainsColumns = true,
        bool showTakeOverAmountColumn = false,
        Func<RowCellValue, Task>? takeOverAmountChanged = null,
        bool showQuantity = false,
        Func<string, List<RowCellValue>, Task>? numericColumnChanged = null,
        Func<RowCellValue, Task>? quantityUnitChanged = null,
        IList<ListUnit>? weightUnitList = null,
        Func<RowCellValue, Task>? materialUseChanged = null
    )
    {
        var gridContext = new NorrorelGridContext<BatchProcessingChangeCompositionPerRecipeRow>();
        gridContext.GridBands = [];
        // Holds the descriptive columns. The second band, b, holds the editable ones. Neither can
        // be moved by the user, so the descriptive columns stay ahead of the edit columns.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var b = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        // Shows the outcome of the change for the row. It is a fixed lookup over every
        // BestmixChangeCompositionResult value, with null input disallowed and editing turned off.
        gridContext.AddFieldEnumLookup<BatchProcessingChangeCompositionPerRecipeRow, BestmixChangeCompositionResult>(
                NorrorelTranslateToken.Field_Result, x => x.ChangeCompositionResult, BestmixChangeCompositionResult.GetAll(), allowNullInput: false
            )
            .WithIsEditable(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code)
            .WithDecorator<BatchProcessingChangeCompositionMaterialRow>(CompositionCodeDecorator);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription);
        // Added but hidden, so the user can reveal it through the grid's column chooser instead of
        // it being absent.
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
        // Both optional columns depend on base view model flags read once here; toggling them
        // later does not add or remove the columns from an existing context.
        if(ShowVersionColumnInByRecipeViews)
            gridContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version, false);
        if(ShowStatusColumnInbyRecipeViews)
            gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription).WithIsVisible(false);
        // Assigns emptyBand to every field added so far. It must run before any field of band b is
        // created, because ForEach covers all of GridFields at this moment; moving it lower would
        // pull the edit columns into the descriptive band.
        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        gridContext.GridBands.Add(emptyBand);
        gridContext.AddBandSeparator = true;
        // When false, the method returns only the descriptive band: band b is never added to
        // GridBands and none of the callbacks are attached.
        if(showEditMaterialConstrainsColumns)
        {
            // This list of constraint expressions is passed as the second argument to every
            // WithDecorator call below, so all numeric and unit columns share the same set of
            // related constraint properties.
            var percentageColumns = new Expression<Func<BatchProcessingChangeCompositionMaterialRow, object>>[]
            {
                x => x.MaterialConstraint.VisualMinimum, x => x.MaterialConstraint.VisualMaximum, x => x.MaterialConstraint.VisualLowerLimit,
                x => x.MaterialConstraint.VisualUpperLimit, x => x.MaterialConstraint.IsLimitsFrameworkValueOverwritten,
                x => x.MaterialConstraint.IsMinMaxFrameworkValueOverwritten,
                x => x.MaterialConstraint.VisualProductionMinimum, x => x.MaterialConstraint.VisualStepValue,
                x => x.MaterialConstraint.VisualProductionParametersProductionMinimum, x => x.MaterialConstraint.VisualProductionParametersStepValue
            };
            // Matches each constraint type's FilterCharacters against the row's
            // PossibleConstraintTypesFilterValue, so a row's Type lookup offers only the types its
            // filter value allows.
            var f = new NorrorelFilter<BestmixFormulaMaterialConstraintType>(x => x.FilterCharacters, NorrorelFilterOperator.AsIsSame);
            // Editable checkbox whose change goes to takeOverAmountChanged, which defaults to null
            // when the caller omits it.
            if(showTakeOverAmountColumn)
                gridContext.AddFieldCheckBox(BestmixToken.UILabel_TakeOverAmount, x => x.TakeOverAmount, true, takeOverAmountChanged).WithBand(b);
            // The Type column is editable except on rows where IsMaterialInvalid is true. Changing
            // a single cell goes through constraintTypeChanged. A bulk column replace is handled
            // by ConstraintTypeReplace instead.
            gridContext.AddFieldEnumLookup<BatchProcessingChangeCompositionPerRecipeRow, BestmixFormulaMaterialConstraintType>(FormulaCompositionGridFieldKey.Type,
                x => x.TranslatedConstraintType, constraintTypes, f, x => x.PossibleConstraintTypesFilterValue, isEditable: true, selectedItemChanged: constraintTypeChanged
            ).WithBand(b).WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsMaterialInvalid).OnColumnReplaceValues = x =>
            {
                // The collection expression copies the current selection into a new list at
                // replace time, so the handler works on a fixed set of rows even if the selection
                // changes while it runs.
                return ConstraintTypeReplace(x, [..gridContext.SelectedItems], constraintTypes, constraintTypeChanged);
            };
            if(editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Use))
                gridContext.AddFieldCheckBox(FormulaCompositionGridFieldKey.Use, x => x.MaterialConstraint.Use, true, materialUseChanged).WithBand(b)
                    .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsMaterialInvalid);
            // nameof yields only the last identifier, so the setter callback receives the string
            // "VisualMinimum"; the same pattern repeats for each constraint column with its own
            // property name, and the decorator gets that name too so it can look up per-recipe
            // push/pull data in hasPushPullDataForRecipeDict.
            if(editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Min))
                gridContext.AddFieldNumeric(FormulaCompositionGridFieldKey.Min, x => x.MaterialConstraint.VisualMinimum,
                        true, compositionDecimals, arg => setFormulaMaterialValue.Invoke(nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualMinimum), arg)
                    ).WithBand(b).WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsMaterialInvalid)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualMinimum), hasPushPullDataForRecipeDict),
                        percentageColumns
                    );
            if(editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Max))
                gridContext.AddFieldNumeric(FormulaCompositionGridFieldKey.Max, x => x.MaterialConstraint.VisualMaximum,
                        true, compositionDecimals, arg => setFormulaMaterialValue.Invoke(nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualMaximum), arg)
                    ).WithBand(b).WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsMaterialInvalid)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualMaximum), hasPushPullDataForRecipeDict),
                        percentageColumns
                    );
            // Unlike Min and Max, the lower and upper limit columns are editable only when
            // hasFunctionManageLowerAndUpperLimits is true. Otherwise they are shown but locked
            // for every row.
            if(editableColumnKeys.Contains(FormulaCompositionGridFieldKey.LowerLimit))
                gridContext.AddFieldNumeric(FormulaCompositionGridFieldKey.LowerLimit, x => x.MaterialConstraint.VisualLowerLimit,
                        hasFunctionManageLowerAndUpperLimits, compositionDecimals,
                        arg => setFormulaMaterialValue.Invoke(nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualLowerLimit), arg)
                    ).WithBand(b).WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsMaterialInvalid)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualLowerLimit), hasPushPullDataForRecipeDict),
                        percentageColumns
                    );
            if(editableColumnKeys.Contains(FormulaCompositionGridFieldKey.UpperLimit))
                gridContext.AddFieldNumeric(FormulaCompositionGridFieldKey.UpperLimit, x => x.MaterialConstraint.VisualUpperLimit,
                        hasFunctionManageLowerAndUpperLimits, compositionDecimals,
                        arg => setFormulaMaterialValue.Invoke(nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualUpperLimit), arg)
                    ).WithBand(b).WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsMaterialInvalid)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualUpperLimit), hasPushPullDataForRecipeDict),
                        percentageColumns
                    );
            if(editableColumnKeys.Contains(FormulaCompositionGridFieldKey.ProductionMinimum))
                gridContext.AddFieldNumeric(FormulaCompositionGridFieldKey.ProductionMinimum, x => x.MaterialConstraint.VisualProductionMinimum,
                        true, compositionDecimals,
                        arg => setFormulaMaterialValue.Invoke(nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualProductionMinimum), arg)
                    ).WithBand(b).WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsMaterialInvalid)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualProductionMinimum), hasPushPullDataForRecipeDict),
                        percentageColumns
                    );
            if(editableColumnKeys.Contains(FormulaCompositionGridFieldKey.StepValue))
                gridContext.AddFieldNumeric(FormulaCompositionGridFieldKey.StepValue, x => x.MaterialConstraint.VisualStepValue,
                        true, compositionDecimals, arg => setFormulaMaterialValue.Invoke(nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualStepValue), arg)
                    ).WithBand(b).WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsMaterialInvalid)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualStepValue), hasPushPullDataForRecipeDict),
                        percentageColumns
                    );
            if(editableColumnKeys.Contains(FormulaCompositionGridFieldKey.IngoingWeightUnitAbs))
            {
                // Falls back to an empty unit label when the unit system or its composition unit
                // is null, so building the header text never fails on missing unit data.
                var weightUnit = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
                // Composition columns route edits through numericColumnChanged rather than
                // setFormulaMaterialValue. They lock on IsReadOnlyComposition instead of
                // IsMaterialInvalid, and they show or hide with AreNonPercentualColumnsVisible
                // each time the grid evaluates it.
                gridContext.AddFieldNumeric(FormulaCompositionGridFieldKey.IngoingWeightUnitAbs, x => x.CompositionValue.VisualAmountAbsolute,
                        true, compositionDecimals,
                        arg => numericColumnChanged!.Invoke(nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionValue.VisualAmountAbsolute), arg)
                    ).WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionValue.VisualAmountAbsolute),
                            hasPushPullDataForRecipeDict
                        ),
                        percentageColumns
                    )
                    .WithDynamicIsVisible(() => AreNonPercentualColumnsVisible)
                    .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsReadOnlyComposition)
                    .WithToken(BestmixToken.Field_IngoingWeight_Unit.WithParams(weightUnit));
            }
            // The header is chosen when the grid is built. If the display type name equals the
            // InPercent name, the Percentage token is used; any other name gives the Batch token.
            // A later change of display type does not relabel an existing grid.
            if(editableColumnKeys.Contains(FormulaCompositionGridFieldKey.PercentBatch))
                gridContext.AddFieldNumeric(FormulaCompositionGridFieldKey.PercentBatch, x => x.CompositionValue.VisualAmountPercentage,
                        true, compositionDecimals,
                        arg => numericColumnChanged!.Invoke(nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionValue.VisualAmountPercentage), arg)
                    ).WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionValue.VisualAmountPercentage),
                            hasPushPullDataForRecipeDict
                        ),
                        percentageColumns
                    )
                    .WithDynamicIsVisible(() => AreCompositionColumnsVisible)
                    .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsReadOnlyComposition)
                    .WithToken(
                        _wds.CompositionDisplayTypeName == BestmixCompositionDisplayType.InPercent.Name
                            ? BestmixToken.Field_Percentage
                            : BestmixToken.Field_Batch
                    );
            // Quantity columns need both the showQuantity argument and the product specification
            // permission. Without either, neither column is added even if its key is in
            // editableColumnKeys.
            if(showQuantity && ((INorrorelContext)ClientContext).Permissions.IsProductSpecification())
            {
                // The quantity column locks on IsReadOnlyQuantity, not on the composition flag, so
                // quantity and composition editability can differ on the same row.
                if(editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Quantity))
                    gridContext.AddFieldNumeric(FormulaCompositionGridFieldKey.Quantity, x => x.CompositionValue.VisualQuantity,
                            true, compositionDecimals,
                            arg => numericColumnChanged!.Invoke(nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionValue.VisualQuantity), arg)
                        ).WithBand(b)
                        .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionValue.VisualQuantity),
                                hasPushPullDataForRecipeDict
                            ),
                            percentageColumns
                        )
                        .WithDynamicIsVisible(() => AreNonPercentualColumnsVisible)
                        .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsReadOnlyQuantity);
                // The unit lookup is added only if QuantityUnit is listed, independently of the
                // Quantity column; a caller can therefore get a unit column without a quantity
                // column.
                if(editableColumnKeys.Contains(FormulaCompositionGridFieldKey.QuantityUnit))
                {
                    // The combo box items come from a lambda, so weightUnitList is read when the
                    // list is needed rather than copied now. Each item is shown by its description
                    // and used as its own value.
                    var context = GridContextBuilder.CreateComboBoxContext(() => weightUnitList!, null, x => x.DescriptionOrNoDescription, x => x);
                    // The clear button lets the user empty the unit, so quantityUnitChanged can
                    // receive a cleared cell value.
                    gridContext.AddFieldLookup(FormulaCompositionGridFieldKey.QuantityUnit, x => x.CompositionValue.QuantityUnit, context, true, quantityUnitChanged)
                        .WithBand(b)
                        .WithShowClearButton(true)
                        .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionValue.QuantityUnitId), hasPushPullDataForRecipeDict),
                            percentageColumns
                        )
                        .WithDynamicIsVisible(() => AreNonPercentualColumnsVisible)
                        .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x => x.IsReadOnlyQuantity);
                }
            }
            // Band b is added after its fields and after emptyBand, which keeps the edit band to
            // the right of the descriptive band.
            gridContext.GridBands.Add(b);
        }
        // The auto filter row and custom row colouring are enabled for both layouts, with or
        // without the edit band.
        gridContext.ShowAutoFilterRow = true;
        gridContext.EnableCustomRowColoring = true;
        return gridContext;
    }
}

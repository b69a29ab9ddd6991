/*
 * Builds the grid definition for the change-composition batch wizard when rows pair a recipe with
 * a material, and returns it to the caller, which binds it to the grid. Read-only descriptive
 * columns are added first and moved into a leading band. Editable constraint, amount and quantity
 * columns then go into a second band. Edits in the editable columns are not handled here: each
 * column forwards the edited cells to a callback supplied by the caller. Several columns carry a
 * decorator, and visibility and read-only state are read from view model properties at run time,
 * so the grid follows the view model's state after it is built. The band assignment must run after
 * the descriptive columns are added and before any editable column is added.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Threading.Channels;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Reporting;
using Bestmix.Business;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Jaldatia.Shared;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using DevExpress.Xpf.Grid;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
    /// <summary>
    /// Batchverwerking - Wijzigen samenstelling
    /// </summary>
    public partial class
        ChangeCompositionProcessingViewModel : BatchProcessingBaseViewModel<
            BatchProcessingChangeCompositionPerRecipeRow>
    {
        /// <summary>
        /// constraintTypes serves both as the items of the type lookup and as the list handed to
        /// bulk replace. editableColumnKeys decides which optional columns exist at all.
        /// setFormulaMaterialValue receives the edited constraint property's name together with the
        /// edited cells. hasPushPullDataForRecipeDict is passed unchanged to every restriction
        /// decorator. compositionDecimals sets the decimals of every numeric column except version.
        /// A new context is built on every call.
        /// </summary>
        public NorrorelGridContext<BatchProcessingChangeCompositionPerRecipeAndMaterialRow>
            CreateRecipeAndMaterialProcessingGridContext(
                List<BestmixFormulaMaterialConstraintType> constraintTypes,
                HashSet<GridFieldKeys.FormulaCompositionGridFieldKey> editableColumnKeys,
                Func<string, List<RowCellValue>, Task> setFormulaMaterialValue,
                Func<BatchProcessingChangeCompositionMaterialRow, BestmixFormulaMaterialConstraintType,
                    Task>
                    constraintTypeChanged,
                int compositionDecimals, bool hasFunctionManageLowerAndUpperLimits,
                Dictionary<int, bool> hasPushPullDataForRecipeDict,
                bool showEditMaterialConstrainsColumns = true, bool showTakeOverAmountColumn = false,
                Func<RowCellValue, Task>? takeOverAmountChanged = null, bool showQuantity = false,
                Func<string, List<RowCellValue>, Task>? numericColumnChanged = null,
                Func<RowCellValue, Task>? quantityUnitChanged = null, IList<ListUnit>? weightUnitList = null,
                Func<RowCellValue, Task>? materialUseChanged = null)
        {
            // Builds the per-recipe-and-material grid. Read-only descriptive columns come first;
            // editable constraint, amount and quantity columns are then added only when their key
            // is in editableColumnKeys. A key that is absent leaves that column out completely
            // rather than showing it read-only.
            var context = new NorrorelGridContext<BatchProcessingChangeCompositionPerRecipeAndMaterialRow>();
            // Bands are added to this collection at only two points below, so the finished grid
            // has one band or two.
            context.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();

            // Both bands are created with NullToken as their caption token and with moving
            // disabled, so the user cannot reorder the descriptive block and the editable block.
            NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
            // The equation band is created up front so editable columns can be attached to it with
            // WithBand before the band is registered at the end of the constraint block.
            NorrorelGridBand equationBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

            // The result column is a lookup over all change-composition results but is never
            // editable. It only reports the outcome for each row.
            context.AddFieldEnumLookup(Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_Result,
                    x => x.ChangeCompositionResult, BestmixChangeCompositionResult.GetAll())
                .WithIsEditable(false)
                ;

            // The recipe column follows the result column and comes before the material columns,
            // so in the leading band each row names its recipe before its material.
            context.AddFieldLabel(BestmixToken.Field_Recipe, x => x.RecipeInformation);
            // The code cell is decorated per material row by CompositionCodeDecorator.
            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code)
                .WithDecorator<BatchProcessingChangeCompositionMaterialRow>(CompositionCodeDecorator);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription);
            // Extended description is added hidden so the user can show it through the column
            // chooser. Status is handled the same way below.
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription,
                x => x.Material.ExtendedDescriptionText).WithIsVisible(false);

            // Site and customer are plain labels. They end up in the leading band through the band
            // assignment below, not through WithBand.
            context.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
            context.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);

            // The version and status columns depend on view-wide settings of the base view model,
            // not on the parameters of this method.
            if (ShowVersionColumnInByRecipeViews)
            {
                // The third argument is false, the same position that carries the editable flag
                // for the limit columns, so the version is shown but not editable.
                context.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version, false);
            }

            if (ShowStatusColumnInbyRecipeViews)
            {
                // Status is added hidden even when the setting enables it; the setting only makes
                // the column available.
                context.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription).WithIsVisible(false);
            }
  
            // Every field added so far (result, recipe, material, site, customer and the optional
            // version and status columns) goes into the unnamed leading band. Only fields added
            // after this point can be placed in the equation band.
            context.GridFields.ForEach(x =>
            {
                // A field added after this step keeps its default band unless it is given one,
                // which is why every editable column below calls WithBand(equationBand).
                x.Band = emptyBand;
                return;
            });
            // The leading band is added before the equation band, and that order sets the
            // left-to-right layout with a separator between them.
            context.GridBands.Add(emptyBand);
            // The separator flag is set before it is known whether the equation band will exist,
            // so it is also set on a grid that ends up with only the leading band.
            context.AddBandSeparator = true;

            // When this is false, none of the following columns are created and the equation band
            // is never registered. editableColumnKeys, showQuantity and the callbacks then have no
            // effect on the grid.
            if (showEditMaterialConstrainsColumns)
            {
                // These are the constraint properties the restriction decorators depend on. They
                // are passed with every decorated column so the decoration is re-evaluated when
                // any of them changes, not only the column's own value.
                Expression<Func<BatchProcessingChangeCompositionMaterialRow, object>>[] propertyNames =
                [
                    x => x.MaterialConstraint.VisualMinimum, x => x.MaterialConstraint.VisualMaximum,
                    x => x.MaterialConstraint.VisualLowerLimit,
                    x => x.MaterialConstraint.VisualUpperLimit,
                    x => x.MaterialConstraint.IsLimitsFrameworkValueOverwritten,
                    x => x.MaterialConstraint.IsMinMaxFrameworkValueOverwritten,
                    x => x.MaterialConstraint.VisualProductionMinimum, x => x.MaterialConstraint.VisualStepValue,
                    x => x.MaterialConstraint.VisualProductionParametersProductionMinimum,
                    x => x.MaterialConstraint.VisualProductionParametersStepValue,
                ];

                // Only the type column below receives this filter. It matches each type's
                // FilterCharacters using the IncludeCharacters operator.
                var filter = new NorrorelFilter<BestmixFormulaMaterialConstraintType>(
                    x => x.FilterCharacters, NorrorelFilterOperator.IncludeCharacters);

                // The take-over checkbox is placed in the equation band ahead of the type column,
                // so it appears first within that band.
                if (showTakeOverAmountColumn)
                {
                    // showTakeOverAmountColumn alone controls this column, and no key in
                    // editableColumnKeys affects it. Edits in the column go to
                    // takeOverAmountChanged.
                    context.AddFieldCheckBox(BestmixToken.UILabel_TakeOverAmount, x => x.TakeOverAmount,
                        true, takeOverAmountChanged
                    ).WithBand(equationBand);
                }

                // The constraint type column is always added when constraint columns are shown,
                // whatever editableColumnKeys contains. The filter limits the offered types per
                // row through PossibleConstraintTypesFilterValue, matched against each type's
                // FilterCharacters.
                context.AddFieldEnumLookup(GridFieldKeys.FormulaCompositionGridFieldKey.Type,
                        x => x.TranslatedConstraintType, constraintTypes, filter,
                        x => x.PossibleConstraintTypesFilterValue,
                        selectedItemChanged: constraintTypeChanged)
                    .WithBand(equationBand)
                    .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x =>
                        x.IsMaterialInvalid)
                    .OnColumnReplaceValues = x => ConstraintTypeReplace(x,
                    new NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow>(
                        context.SelectedItems), constraintTypes, constraintTypeChanged);

                // The Use column is the only constraint checkbox. It is created only when its key
                // is present.
                if (editableColumnKeys.Contains(GridFieldKeys.FormulaCompositionGridFieldKey.Use))
                {
                    // Toggles go to materialUseChanged, not to setFormulaMaterialValue. Like the
                    // type column, the checkbox is locked for any row whose IsMaterialInvalid is
                    // true.
                    context.AddFieldCheckBox(GridFieldKeys.FormulaCompositionGridFieldKey.Use,
                            x => x.MaterialConstraint.Use, true, materialUseChanged)
                        .WithBand(equationBand)
                        .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x =>
                            x.IsMaterialInvalid);
                }


                // The six constraint number columns that follow (minimum through step value) share
                // one pattern. The edited cells go to setFormulaMaterialValue, the cells are
                // locked while IsMaterialInvalid is true, and the restriction decorator is given
                // propertyNames as its dependencies.
                if (editableColumnKeys.Contains(GridFieldKeys.FormulaCompositionGridFieldKey.Min)
                   )
                {
                    // nameof over a member chain yields only the last name, so the callback
                    // receives "VisualMinimum" with the edited cells. That string is how a single
                    // callback tells the constraint columns apart. The decorator receives the same
                    // string.
                    context.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Min,
                            x => x.MaterialConstraint.VisualMinimum, isEditable: true, numberOfDecimals: compositionDecimals,
                            onGridCellsUserEdited: arg =>
                                setFormulaMaterialValue(nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualMinimum), arg)
                        ).WithBand(equationBand)
                        .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x =>
                            x.IsMaterialInvalid).WithDecorator(x => MaterialRestrictionsDecorator(x,
                            nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualMinimum),
                            hasPushPullDataForRecipeDict),
                            propertyNames);
                }

                // The maximum column is the counterpart of the minimum column, with the same band,
                // lock and decorator dependencies.
                if (editableColumnKeys.Contains(
                        GridFieldKeys.FormulaCompositionGridFieldKey.Max)
                   )
                {
                    // The callback and the decorator both receive "VisualMaximum" as the property
                    // name.
                    context.AddFieldNumeric(
                            GridFieldKeys.FormulaCompositionGridFieldKey.Max,
                            x => x.MaterialConstraint.VisualMaximum,
                            isEditable: true, numberOfDecimals: compositionDecimals, onGridCellsUserEdited: arg =>
                                setFormulaMaterialValue(nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualMaximum), arg)
                        ).WithBand(equationBand)
                        .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x =>
                            x.IsMaterialInvalid).WithDecorator(x => MaterialRestrictionsDecorator(x,
                            nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualMaximum),
                            hasPushPullDataForRecipeDict),
                            propertyNames);
                }

                if (editableColumnKeys.Contains(GridFieldKeys.FormulaCompositionGridFieldKey.LowerLimit)
                   )
                {
                    // The third argument ties whether the lower limit is editable to
                    // hasFunctionManageLowerAndUpperLimits. The other constraint columns do not
                    // pass it.
                    context.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.LowerLimit,
                            x => x.MaterialConstraint.VisualLowerLimit,
                            hasFunctionManageLowerAndUpperLimits,
                            numberOfDecimals: compositionDecimals,
                            onGridCellsUserEdited: arg =>
                                setFormulaMaterialValue(nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualLowerLimit), arg)
                        ).WithBand(equationBand)
                        .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x =>
                            x.IsMaterialInvalid).WithDecorator(x => MaterialRestrictionsDecorator(x,
                            nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualLowerLimit),
                            hasPushPullDataForRecipeDict),
                            propertyNames);
                }

                // The upper limit follows the same rule as the lower limit.
                if (editableColumnKeys.Contains(GridFieldKeys.FormulaCompositionGridFieldKey.UpperLimit)
                   )
                {
                    // Passing hasFunctionManageLowerAndUpperLimits here as well means the two
                    // limits are always editable together or not at all. Without the function,
                    // both columns are still shown but cannot be edited.
                    context.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.UpperLimit,
                            x => x.MaterialConstraint.VisualUpperLimit,
                            hasFunctionManageLowerAndUpperLimits,
                            numberOfDecimals: compositionDecimals,
                            onGridCellsUserEdited: arg =>
                                setFormulaMaterialValue(nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualUpperLimit), arg)
                        ).WithBand(equationBand)
                        .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x =>
                            x.IsMaterialInvalid).WithDecorator(x => MaterialRestrictionsDecorator(x,
                            nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualUpperLimit),
                            hasPushPullDataForRecipeDict),
                            propertyNames);
                }

                // The production minimum column is created only when its key is present.
                if (editableColumnKeys.Contains(
                        GridFieldKeys.FormulaCompositionGridFieldKey.ProductionMinimum)
                   )
                {
                    // The decorator dependencies include
                    // VisualProductionParametersProductionMinimum, so this cell's highlighting is
                    // also recalculated when the production-parameter value changes, not only when
                    // this value changes.
                    context.AddFieldNumeric(
                            GridFieldKeys.FormulaCompositionGridFieldKey.ProductionMinimum,
                            x => x.MaterialConstraint.VisualProductionMinimum,
                            isEditable: true, numberOfDecimals: compositionDecimals, onGridCellsUserEdited: arg =>
                                setFormulaMaterialValue(nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualProductionMinimum),
                                    arg)
                        ).WithBand(equationBand)
                        .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x =>
                            x.IsMaterialInvalid).WithDecorator(x => MaterialRestrictionsDecorator(x,
                            nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualProductionMinimum),
                            hasPushPullDataForRecipeDict),
                            propertyNames);
                }

                // The step value is the last constraint column before the amount columns.
                if (editableColumnKeys.Contains(
                        GridFieldKeys.FormulaCompositionGridFieldKey.StepValue)
                   )
                {
                    // The callback receives "VisualStepValue". The dependency
                    // VisualProductionParametersStepValue refreshes the highlighting the same way
                    // as for the production minimum.
                    context.AddFieldNumeric(
                            GridFieldKeys.FormulaCompositionGridFieldKey.StepValue,
                            x => x.MaterialConstraint.VisualStepValue, isEditable: true, numberOfDecimals: compositionDecimals,
                            onGridCellsUserEdited: arg =>
                                setFormulaMaterialValue(nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualStepValue), arg)
                        ).WithBand(equationBand)
                        .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeRow>(x =>
                            x.IsMaterialInvalid).WithDecorator(x => MaterialRestrictionsDecorator(x,
                            nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualStepValue), hasPushPullDataForRecipeDict),
                            propertyNames);
                }

                if (editableColumnKeys.Contains(
                        GridFieldKeys.FormulaCompositionGridFieldKey.IngoingWeightUnitAbs)
                   )
                {
                    // The unit description is read once when the grid is built, so a later change
                    // of unit system does not relabel the header. If no unit is set, an empty
                    // string is used as the header parameter.
                    var unitText = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
                    // Edits go to numericColumnChanged, which is called directly without a null
                    // check, so a caller that includes this key must pass that callback. Unlike
                    // the constraint columns, this column has no restriction decorator, and its
                    // cells are locked per row by IsReadOnlyComposition instead of
                    // IsMaterialInvalid. AreNonPercentualColumnsVisible is read each time
                    // visibility is evaluated.
                    context.AddFieldNumeric(
                            GridFieldKeys.FormulaCompositionGridFieldKey.IngoingWeightUnitAbs,
                            x => x.CompositionValue.VisualAmountAbsolute, isEditable: true, numberOfDecimals: compositionDecimals,
                            onGridCellsUserEdited: arg =>
                                numericColumnChanged(nameof(BatchProcessingChangeCompositionPerRecipeAndMaterialRow.CompositionValue.VisualAmountAbsolute), arg)
                        ).WithBand(equationBand)
                        .WithDynamicIsVisible(() => AreNonPercentualColumnsVisible)
                        .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeAndMaterialRow>(x =>
                            x.IsReadOnlyComposition)
                        .WithToken(BestmixToken.Field_IngoingWeight_Unit.WithParams(unitText));
                }

                // The percentage column is the counterpart of the absolute amount column and uses
                // the same callback and lock.
                if (editableColumnKeys.Contains(
                        GridFieldKeys.FormulaCompositionGridFieldKey.PercentBatch)
                   )
                {
                    // Visibility follows AreCompositionColumnsVisible, a different property from
                    // the one used by the absolute column. The header token is chosen once, when
                    // the grid is built: with display type InPercent it is Field_Percentage, and
                    // with any other display type it is Field_Batch.
                    context.AddFieldNumeric(
                            GridFieldKeys.FormulaCompositionGridFieldKey.PercentBatch,
                            x => x.CompositionValue.VisualAmountPercentage,
                            isEditable: true, numberOfDecimals: compositionDecimals, onGridCellsUserEdited: arg =>
                                numericColumnChanged(nameof(BatchProcessingChangeCompositionPerRecipeAndMaterialRow.CompositionValue.VisualAmountPercentage),
                                    arg))
                        .WithBand(equationBand)
                        .WithDynamicIsVisible(() => AreCompositionColumnsVisible)
                        .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeAndMaterialRow>(x =>
                            x.IsReadOnlyComposition)
                        .WithToken(
                            _wds.CompositionDisplayTypeName == BestmixCompositionDisplayType.InPercent.Name
                                ? BestmixToken.Field_Percentage
                                : BestmixToken.Field_Batch);
                }

                // Quantity and quantity unit need both showQuantity and their key in
                // editableColumnKeys.
                if (showQuantity)
                {
                    // As with the amount columns, numericColumnChanged must be supplied when this
                    // key is present.
                    if (editableColumnKeys.Contains(GridFieldKeys.FormulaCompositionGridFieldKey.Quantity)
                       )
                    {
                        // The callback receives "VisualQuantity". The cells are locked per row by
                        // IsReadOnlyQuantity, and the column is shown only while
                        // AreNonPercentualColumnsVisible is true.
                        context.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Quantity,
                                x => x.CompositionValue.VisualQuantity,
                                isEditable: true, numberOfDecimals: compositionDecimals,
                                onGridCellsUserEdited: arg =>
                                    numericColumnChanged(nameof(BatchProcessingChangeCompositionPerRecipeAndMaterialRow.CompositionValue.VisualQuantity), arg)
                            ).WithBand(equationBand)
                            .WithDynamicIsVisible(() => AreNonPercentualColumnsVisible)
                            .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeAndMaterialRow>(x =>
                                x.IsReadOnlyQuantity);
                    }

                    if (editableColumnKeys.Contains(GridFieldKeys.FormulaCompositionGridFieldKey.QuantityUnit)
                       )
                    {
                        // The combo box reads weightUnitList through a lambda each time it asks
                        // for items, so it sees whatever that list holds at that moment.
                        var formulaWeighUnitCtx =
                            base.GridContextBuilder.CreateComboBoxContext<ListUnit>(() => weightUnitList,
                                selectedItemChanged: null, displaymember: x => x.DescriptionOrNoDescription);

                        // The clear button lets the user empty a row's unit. Changes go to
                        // quantityUnitChanged. The decorator is given the literal "QuantityUnitId"
                        // instead of a nameof expression, so renaming that property does not
                        // update this string.
                        context.AddFieldLookup(GridFieldKeys.FormulaCompositionGridFieldKey.QuantityUnit,
                                x => x.CompositionValue.QuantityUnit, formulaWeighUnitCtx, true,
                                quantityUnitChanged)
                            .WithBand(equationBand)
                            .WithShowClearButton(true)
                            .WithDecorator(
                                x => MaterialRestrictionsDecorator(x, "QuantityUnitId",
                                    hasPushPullDataForRecipeDict),
                                propertyNames)
                            .WithDynamicIsVisible(() => AreNonPercentualColumnsVisible)
                            .WithDynamicIsReadonly<BatchProcessingChangeCompositionPerRecipeAndMaterialRow>(x =>
                                x.IsReadOnlyQuantity);
                    }
                }

                // The equation band is added only when constraint columns are shown. If it is not,
                // any fields from later code that reference it would point at a band the grid
                // never receives.
                context.GridBands.Add(equationBand);
            }

            // The auto-filter row and custom row colouring apply to the whole grid, whichever
            // columns were added.
            context.ShowAutoFilterRow = true;
            // Both settings are applied after the optional block, so they hold for the one-band
            // grid as well as the two-band grid.
            context.EnableCustomRowColoring = true;

            // The visibility and read-only lambdas keep reading this view model's properties
            // whenever the grid evaluates them, so the returned context reflects the view model's
            // current state rather than a snapshot.
            return context;
        }
    }
}

/*
 * Builds the grid definitions for three batch views that change recipe compositions: one row per
 * material of a recipe, one row per recipe that uses a material, and one row per
 * recipe-and-material pair. Each builder first fills a band of read-only identifying columns. When
 * editing is enabled, it then fills a second band with an optional take-over check box, the
 * constraint type lookup and whichever constraint value columns the caller lists as editable.
 * Nothing is saved here: numeric cells hand the edited property name and the changed cells to the
 * caller's setFormulaMaterialValue delegate, and type changes go to constraintTypeChanged. Cell
 * decorators add row icons and restriction markers, and bulk replace on the type column opens a
 * dialog limited to the types that the affected rows allow.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.Replace;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Helpers;

/// <summary>
/// Holds only application settings, read once in the constructor, so one instance can build any
/// number of grid contexts; every call creates a new context with its own bands and closures.
/// </summary>
public class ChangeCompositionBatchProcessingHelper
{
    /// <summary>
    /// Read only for UseRecipeVersions, which decides whether the identifying band gets a version
    /// column.
    /// </summary>
    private readonly ApplicationSettings _appSettings;

    public ChangeCompositionBatchProcessingHelper(IApplicationServices applicationServices)
    {
        // Built from the client context once here and shared by all three builders.
        _appSettings = new ApplicationSettings(applicationServices.ClientContext);
    }

    #region Create NorrorelGridContext

    /// <summary>
    /// Grid with one row per material of a recipe. Edits leave the grid only through the delegates
    /// passed in. Numeric columns call setFormulaMaterialValue, the type lookup calls
    /// constraintTypeChanged, and the two check boxes call takeOverAmountChanged and
    /// materialUseChanged, which default to null. When the value columns are shown,
    /// hasPushPullDataForRecipeDict must contain the RecipeId of every row, because
    /// MaterialRestrictionsDecorator indexes it without checking.
    /// </summary>
    public NorrorelGridContext<BatchProcessingChangeCompositionPerRecipeRow> CreateRecipeProcessingGridContext(
        List<BestmixFormulaMaterialConstraintType> constraintTypes,
        HashSet<FormulaCompositionGridFieldKey> editableColumnKeys,
        Func<string, List<RowCellValue>?, Task> setFormulaMaterialValue,
        Func<BatchProcessingChangeCompositionMaterialRow, BestmixFormulaMaterialConstraintType, Task> constraintTypeChanged,
        int compositionDecimals,
        bool hasFunctionManageLowerAndUpperLimits,
        Dictionary<int, bool> hasPushPullDataForRecipeDict,
        bool showEditMaterialConstrainsColumns = true,
        bool showTakeOverAmountColumn = false,
        Func<RowCellValue, Task>? takeOverAmountChanged = null,
        Func<RowCellValue, Task>? materialUseChanged = null)
    {
        var ctx = new NorrorelGridContext<BatchProcessingChangeCompositionPerRecipeRow>();

        // Starts a fresh band collection for this context; the two bands created below are the
        // only ones this method adds to it.
        ctx.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
        // Band for the identifying columns. Like the editing band, it gets a null title token and
        // has AllowMoving set to false.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken)
        {
            AllowMoving = false
        };
        // Band for the editing columns; it is filled and attached only when
        // showEditMaterialConstrainsColumns is true, and is otherwise discarded unused.
        var b = new NorrorelGridBand(NorrorelTranslateToken.NullToken)
        {
            AllowMoving = false
        };

        // The result column is not editable and lists every BestmixChangeCompositionResult value,
        // so whatever outcome a row carries can be shown.
        ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Result, m => m.ChangeCompositionResult, BestmixChangeCompositionResult.GetAll())
            .WithIsEditable(false);
        // The icon for the code cell comes from CompositionCodeDecorator, typed for
        // BatchProcessingChangeCompositionMaterialRow; the recipe-and-material grid attaches the
        // same decorator.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, m => m.Material.Code)
            .WithDecorator<BatchProcessingChangeCompositionMaterialRow>(CompositionCodeDecorator);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, m => m.Material.DescriptionOrNoDescription);
        // Added with IsVisible set to false: the column exists in the grid definition but starts
        // hidden.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, m => m.Material.ExtendedDescriptionText)
            .WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Site, m => m.Site.DescriptionOrNoDescription);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, m => m.Customer.DescriptionOrNoDescription);

        // Without recipe versions, no version column is added at all, so the identifying band has
        // one column fewer.
        if (_appSettings.UseRecipeVersions)
        {
            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, m => m.Version);
        }

        // Must run after the last identifying column and before the first editing column. It
        // assigns emptyBand to every field added so far. Moving it later would pull the editing
        // columns into emptyBand, and an identifying column added after it would get no band from
        // here.
        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        // emptyBand is added first, so it comes before the editing band in GridBands.
        ctx.GridBands.Add(emptyBand);

        // Set for every variant, whether or not the editing band is added.
        ctx.AddBandSeparator = true;

        // When false, the grid has only the identifying band: no type lookup and no value columns.
        // editableColumnKeys, setFormulaMaterialValue and the check box handlers then go unused.
        if (showEditMaterialConstrainsColumns)
        {
            // Row properties passed with each restriction decorator. They include the four visual
            // constraint values and the two overwrite flags that MaterialRestrictionsDecorator
            // reads, plus production minimum, capacity and step value.
            var cellDecorators = new System.Linq.Expressions.Expression<Func<BatchProcessingChangeCompositionMaterialRow, object>>[]
            {
                x => x.MaterialConstraint.VisualMinimum,
                x => x.MaterialConstraint.VisualMaximum,
                x => x.MaterialConstraint.VisualLowerLimit,
                x => x.MaterialConstraint.VisualUpperLimit,
                x => x.MaterialConstraint.IsLimitsFrameworkValueOverwritten,
                x => x.MaterialConstraint.IsMinMaxFrameworkValueOverwritten,
                x => x.MaterialConstraint.VisualProductionMinimum,
                x => x.MaterialConstraint.VisualCapacity,
                x => x.MaterialConstraint.VisualStepValue
            };

            // Filter for the type lookup, pairing a type's FilterCharacters with the row's
            // PossibleConstraintTypesFilterValue under Contains. ConstraintTypeReplace applies the
            // same test when it builds the bulk replace choices.
            var f = new NorrorelFilter<BestmixFormulaMaterialConstraintType>(m => m.FilterCharacters, NorrorelFilterOperator.Contains);

            // The take-over check box needs both flags: it exists only inside the editing band and
            // only when showTakeOverAmountColumn is also true.
            if (showTakeOverAmountColumn)
            {
                ctx.AddFieldCheckBox(BestmixToken.UILabel_TakeOverAmount, m => m.TakeOverAmount, true, takeOverAmountChanged)
                    .WithBand(b);
            }

            // The type column is added whenever the editing band is shown, whatever
            // editableColumnKeys holds. Its replace action reads ctx.SelectedItems when a replace
            // runs, not when the grid is built, so ConstraintTypeReplace sees the selection
            // current at that moment alongside the rows the grid passes in.
            ctx.AddFieldEnumLookup(
                FormulaCompositionGridFieldKey.Type,
                m => m.TranslatedConstraintType,
                constraintTypes, f,
                m => m.PossibleConstraintTypesFilterValue,
                true, constraintTypeChanged)
                .WithBand(b).OnColumnReplaceValues = x =>
                    ConstraintTypeReplace(x, new NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow>(ctx.SelectedItems), constraintTypes, constraintTypeChanged);

            // This and each following value column appear only if their key is in
            // editableColumnKeys; an unlisted key leaves the column out rather than showing it
            // read-only.
            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Use))
            {
                ctx.AddFieldCheckBox(FormulaCompositionGridFieldKey.Use,
                    m => m.MaterialConstraint.Use, true, materialUseChanged).WithBand(b);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Min))
            {
                // The property name travels as a string, and it is the only thing telling
                // setFormulaMaterialValue which constraint value changed. It must stay in step
                // with whatever the caller matches on.
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.Min, m => m.MaterialConstraint.VisualMinimum, true,
                        compositionDecimals, x => setFormulaMaterialValue("VisualMinimum", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualMinimum", hasPushPullDataForRecipeDict), cellDecorators);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Max))
            {
                // Same pattern as Min; only the property name string and the bound property
                // differ.
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.Max, m => m.MaterialConstraint.VisualMaximum, true,
                        compositionDecimals, x => setFormulaMaterialValue("VisualMaximum", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualMaximum", hasPushPullDataForRecipeDict), cellDecorators);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.LowerLimit))
            {
                // Where the other value columns pass true, the lower limit passes
                // hasFunctionManageLowerAndUpperLimits. Its column depends on that flag as well as
                // on its key.
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.LowerLimit, m => m.MaterialConstraint.VisualLowerLimit,
                        hasFunctionManageLowerAndUpperLimits, compositionDecimals, x => setFormulaMaterialValue("VisualLowerLimit", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualLowerLimit", hasPushPullDataForRecipeDict), cellDecorators);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.UpperLimit))
            {
                // Upper limit follows the same flag as the lower limit, so the two always behave
                // alike.
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.UpperLimit, m => m.MaterialConstraint.VisualUpperLimit,
                        hasFunctionManageLowerAndUpperLimits, compositionDecimals, x => setFormulaMaterialValue("VisualUpperLimit", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualUpperLimit", hasPushPullDataForRecipeDict), cellDecorators);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.ProductionMinimum))
            {
                // Production minimum, capacity and step value use the same wiring as Min and Max,
                // each with its own property name string.
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.ProductionMinimum,
                        m => m.MaterialConstraint.VisualProductionMinimum, true, compositionDecimals,
                        x => setFormulaMaterialValue("VisualProductionMinimum", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualProductionMinimum", hasPushPullDataForRecipeDict), cellDecorators);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Capacity))
            {
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.Capacity, m => m.MaterialConstraint.VisualCapacity,
                        true, compositionDecimals, x => setFormulaMaterialValue("VisualCapacity", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualCapacity", hasPushPullDataForRecipeDict), cellDecorators);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.StepValue))
            {
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.StepValue, m => m.MaterialConstraint.VisualStepValue, true,
                        compositionDecimals, x => setFormulaMaterialValue("VisualStepValue", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualStepValue", hasPushPullDataForRecipeDict), cellDecorators);
            }

            // Attached only after all its columns are configured and only in this branch; it
            // therefore always follows emptyBand.
            ctx.GridBands.Add(b);
        }

        // The filter row and custom row colouring are enabled in every variant, with or without
        // editing columns.
        ctx.ShowAutoFilterRow = true;
        ctx.EnableCustomRowColoring = true;

        return ctx;
    }

    /// <summary>
    /// Grid with one row per recipe that uses a material. It has the same shape and delegates as
    /// the per-recipe grid. The identifying columns read from the row's Recipe, and the value
    /// decorators also list composition amount properties.
    /// </summary>
    public NorrorelGridContext<BatchProcessingChangeCompositionPerMaterialRow> CreateMaterialProcessingGridContext(
        List<BestmixFormulaMaterialConstraintType> constraintTypes,
        HashSet<FormulaCompositionGridFieldKey> editableColumnKeys,
        Func<string, List<RowCellValue>?, Task> setFormulaMaterialValue,
        Func<BatchProcessingChangeCompositionMaterialRow, BestmixFormulaMaterialConstraintType, Task> constraintTypeChanged,
        int compositionDecimals,
        bool hasFunctionManageLowerAndUpperLimits,
        Dictionary<int, bool> hasPushPullDataForRecipeDict,
        bool showEditMaterialConstrainsColumns = true,
        bool showTakeOverAmountColumn = false,
        Func<RowCellValue, Task>? takeOverAmountChanged = null,
        Func<RowCellValue, Task>? materialUseChanged = null)
    {
        // New context per call; the replace closure below captures this instance to read its
        // selection later.
        var ctx = new NorrorelGridContext<BatchProcessingChangeCompositionPerMaterialRow>();

        ctx.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken)
        {
            AllowMoving = false
        };
        var b = new NorrorelGridBand(NorrorelTranslateToken.NullToken)
        {
            AllowMoving = false
        };

        // Same read-only result column as the per-recipe grid.
        ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Result, m => m.ChangeCompositionResult, BestmixChangeCompositionResult.GetAll())
            .WithIsEditable(false);
        // Shows the recipe code here instead of a material code, decorated by RecipeCodeDecorator.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, m => m.Recipe.Code)
            .WithDecorator<BatchProcessingChangeCompositionPerMaterialRow>(RecipeCodeDecorator);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, m => m.Recipe.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, m => m.Recipe.ExtendedDescriptionText)
            .WithIsVisible(false);
        // Site and customer come from the row's Recipe rather than from properties on the row
        // itself, unlike the other two grids.
        ctx.AddFieldLabel(BestmixToken.Field_Site, m => m.Recipe.Site.DescriptionOrNoDescription);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, m => m.Recipe.Customer.DescriptionOrNoDescription);

        // Version, when enabled, is the recipe's version.
        if (_appSettings.UseRecipeVersions)
        {
            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, m => m.Recipe.Version);
        }

        // Same ordering rule as in the per-recipe grid: this assignment separates identifying
        // columns from editing columns.
        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        ctx.GridBands.Add(emptyBand);

        ctx.AddBandSeparator = true;

        if (showEditMaterialConstrainsColumns)
        {
            // Beyond the constraint properties, this list adds the absolute amount, percentage,
            // quantity and quantity unit of the composition value; the other two grids do not
            // include them.
            var cellDecorators = new System.Linq.Expressions.Expression<Func<BatchProcessingChangeCompositionMaterialRow, object>>[]
            {
                x => x.MaterialConstraint.VisualMinimum,
                x => x.MaterialConstraint.VisualMaximum,
                x => x.MaterialConstraint.VisualLowerLimit,
                x => x.MaterialConstraint.VisualUpperLimit,
                x => x.MaterialConstraint.IsLimitsFrameworkValueOverwritten,
                x => x.MaterialConstraint.IsMinMaxFrameworkValueOverwritten,
                x => x.MaterialConstraint.VisualProductionMinimum,
                x => x.MaterialConstraint.VisualCapacity,
                x => x.MaterialConstraint.VisualStepValue,
                x => x.CompositionValue.VisualAmountAbsolute,
                x => x.CompositionValue.VisualAmountPercentage,
                x => x.CompositionValue.VisualQuantity,
                x => x.CompositionValue.QuantityUnit
            };

            var f = new NorrorelFilter<BestmixFormulaMaterialConstraintType>(m => m.FilterCharacters, NorrorelFilterOperator.Contains);

            if (showTakeOverAmountColumn)
            {
                ctx.AddFieldCheckBox(BestmixToken.UILabel_TakeOverAmount, m => m.TakeOverAmount, true, takeOverAmountChanged)
                    .WithBand(b);
            }

            // Type lookup and replace action are wired exactly as in the per-recipe grid, with the
            // selection read when the replace runs.
            ctx.AddFieldEnumLookup(
                FormulaCompositionGridFieldKey.Type,
                m => m.TranslatedConstraintType,
                constraintTypes, f,
                m => m.PossibleConstraintTypesFilterValue,
                true, constraintTypeChanged)
                .WithBand(b).OnColumnReplaceValues = x =>
                    ConstraintTypeReplace(x, new NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow>(ctx.SelectedItems), constraintTypes, constraintTypeChanged);

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Use))
            {
                ctx.AddFieldCheckBox(FormulaCompositionGridFieldKey.Use,
                    m => m.MaterialConstraint.Use, true, materialUseChanged).WithBand(b);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Min))
            {
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.Min, m => m.MaterialConstraint.VisualMinimum, true,
                        compositionDecimals, x => setFormulaMaterialValue("VisualMinimum", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualMinimum", hasPushPullDataForRecipeDict), cellDecorators);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Max))
            {
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.Max, m => m.MaterialConstraint.VisualMaximum, true,
                        compositionDecimals, x => setFormulaMaterialValue("VisualMaximum", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualMaximum", hasPushPullDataForRecipeDict), cellDecorators);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.LowerLimit))
            {
                // The lower and upper limits again depend on hasFunctionManageLowerAndUpperLimits
                // instead of true.
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.LowerLimit, m => m.MaterialConstraint.VisualLowerLimit,
                        hasFunctionManageLowerAndUpperLimits, compositionDecimals, x => setFormulaMaterialValue("VisualLowerLimit", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualLowerLimit", hasPushPullDataForRecipeDict), cellDecorators);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.UpperLimit))
            {
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.UpperLimit, m => m.MaterialConstraint.VisualUpperLimit,
                        hasFunctionManageLowerAndUpperLimits, compositionDecimals, x => setFormulaMaterialValue("VisualUpperLimit", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualUpperLimit", hasPushPullDataForRecipeDict), cellDecorators);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.ProductionMinimum))
            {
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.ProductionMinimum,
                        m => m.MaterialConstraint.VisualProductionMinimum, true, compositionDecimals,
                        x => setFormulaMaterialValue("VisualProductionMinimum", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualProductionMinimum", hasPushPullDataForRecipeDict), cellDecorators);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Capacity))
            {
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.Capacity, m => m.MaterialConstraint.VisualCapacity, true,
                        compositionDecimals, x => setFormulaMaterialValue("VisualCapacity", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualCapacity", hasPushPullDataForRecipeDict), cellDecorators);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.StepValue))
            {
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.StepValue, m => m.MaterialConstraint.VisualStepValue, true,
                        compositionDecimals, x => setFormulaMaterialValue("VisualStepValue", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualStepValue", hasPushPullDataForRecipeDict), cellDecorators);
            }

            // Added only inside the editing branch, after emptyBand.
            ctx.GridBands.Add(b);
        }

        ctx.ShowAutoFilterRow = true;
        ctx.EnableCustomRowColoring = true;

        return ctx;
    }

    /// <summary>
    /// Grid with one row per recipe-and-material pair. Unlike the other two builders,
    /// setFormulaMaterialValue here takes a non-nullable list of cells; the rest of the wiring
    /// matches the per-recipe grid.
    /// </summary>
    public NorrorelGridContext<BatchProcessingChangeCompositionPerRecipeAndMaterialRow> CreateRecipeAndMaterialProcessingGridContext(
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
        Func<RowCellValue, Task>? materialUseChanged = null)
    {
        var ctx = new NorrorelGridContext<BatchProcessingChangeCompositionPerRecipeAndMaterialRow>();

        ctx.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken)
        {
            AllowMoving = false
        };
        var b = new NorrorelGridBand(NorrorelTranslateToken.NullToken)
        {
            AllowMoving = false
        };

        ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Result, m => m.ChangeCompositionResult, BestmixChangeCompositionResult.GetAll())
            .WithIsEditable(false);
        // Extra identifying column holding RecipeInformation, placed before the material code so
        // each row names its recipe.
        ctx.AddFieldLabel(BestmixToken.Field_Recipe, m => m.RecipeInformation);
        // Material code reuses CompositionCodeDecorator, as in the per-recipe grid.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, m => m.Material.Code)
            .WithDecorator<BatchProcessingChangeCompositionMaterialRow>(CompositionCodeDecorator);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, m => m.Material.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, m => m.Material.ExtendedDescriptionText)
            .WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Site, m => m.Site.DescriptionOrNoDescription);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, m => m.Customer.DescriptionOrNoDescription);

        if (_appSettings.UseRecipeVersions)
        {
            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, m => m.Version);
        }

        // Must still follow the last identifying column, which here includes the recipe column.
        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        ctx.GridBands.Add(emptyBand);

        ctx.AddBandSeparator = true;

        if (showEditMaterialConstrainsColumns)
        {
            // Same property list as the per-recipe grid, without the composition amount
            // properties.
            var cellDecorators = new System.Linq.Expressions.Expression<Func<BatchProcessingChangeCompositionMaterialRow, object>>[]
            {
                x => x.MaterialConstraint.VisualMinimum,
                x => x.MaterialConstraint.VisualMaximum,
                x => x.MaterialConstraint.VisualLowerLimit,
                x => x.MaterialConstraint.VisualUpperLimit,
                x => x.MaterialConstraint.IsLimitsFrameworkValueOverwritten,
                x => x.MaterialConstraint.IsMinMaxFrameworkValueOverwritten,
                x => x.MaterialConstraint.VisualProductionMinimum,
                x => x.MaterialConstraint.VisualCapacity,
                x => x.MaterialConstraint.VisualStepValue
            };

            var f = new NorrorelFilter<BestmixFormulaMaterialConstraintType>(m => m.FilterCharacters, NorrorelFilterOperator.Contains);

            if (showTakeOverAmountColumn)
            {
                ctx.AddFieldCheckBox(BestmixToken.UILabel_TakeOverAmount, m => m.TakeOverAmount, true, takeOverAmountChanged)
                    .WithBand(b);
            }

            // The replace action again reads ctx.SelectedItems when it is invoked.
            ctx.AddFieldEnumLookup(
                FormulaCompositionGridFieldKey.Type,
                m => m.TranslatedConstraintType,
                constraintTypes, f,
                m => m.PossibleConstraintTypesFilterValue,
                true, constraintTypeChanged)
                .WithBand(b).OnColumnReplaceValues = x =>
                    ConstraintTypeReplace(x, new NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow>(ctx.SelectedItems), constraintTypes, constraintTypeChanged);

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Use))
            {
                ctx.AddFieldCheckBox(FormulaCompositionGridFieldKey.Use,
                    m => m.MaterialConstraint.Use, true, materialUseChanged).WithBand(b);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Min))
            {
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.Min, m => m.MaterialConstraint.VisualMinimum, true,
                        compositionDecimals, x => setFormulaMaterialValue("VisualMinimum", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualMinimum", hasPushPullDataForRecipeDict), cellDecorators);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Max))
            {
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.Max, m => m.MaterialConstraint.VisualMaximum, true,
                        compositionDecimals, x => setFormulaMaterialValue("VisualMaximum", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualMaximum", hasPushPullDataForRecipeDict), cellDecorators);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.LowerLimit))
            {
                // Lower and upper limits again follow hasFunctionManageLowerAndUpperLimits.
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.LowerLimit, m => m.MaterialConstraint.VisualLowerLimit,
                        hasFunctionManageLowerAndUpperLimits, compositionDecimals, x => setFormulaMaterialValue("VisualLowerLimit", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualLowerLimit", hasPushPullDataForRecipeDict), cellDecorators);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.UpperLimit))
            {
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.UpperLimit, m => m.MaterialConstraint.VisualUpperLimit,
                        hasFunctionManageLowerAndUpperLimits, compositionDecimals, x => setFormulaMaterialValue("VisualUpperLimit", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualUpperLimit", hasPushPullDataForRecipeDict), cellDecorators);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.ProductionMinimum))
            {
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.ProductionMinimum,
                        m => m.MaterialConstraint.VisualProductionMinimum, true, compositionDecimals,
                        x => setFormulaMaterialValue("VisualProductionMinimum", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualProductionMinimum", hasPushPullDataForRecipeDict), cellDecorators);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.Capacity))
            {
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.Capacity, m => m.MaterialConstraint.VisualCapacity, true,
                        compositionDecimals, x => setFormulaMaterialValue("VisualCapacity", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualCapacity", hasPushPullDataForRecipeDict), cellDecorators);
            }

            if (editableColumnKeys.Contains(FormulaCompositionGridFieldKey.StepValue))
            {
                ctx.AddFieldNumeric(FormulaCompositionGridFieldKey.StepValue, m => m.MaterialConstraint.VisualStepValue, true,
                        compositionDecimals, x => setFormulaMaterialValue("VisualStepValue", x))
                    .WithBand(b)
                    .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualStepValue", hasPushPullDataForRecipeDict), cellDecorators);
            }

            ctx.GridBands.Add(b);
        }

        // The filter row and custom row colouring apply here too.
        ctx.ShowAutoFilterRow = true;
        ctx.EnableCustomRowColoring = true;

        return ctx;
    }

    #endregion

    #region Cell decorators

    /// <summary>
    /// Builds a new decoration per call: one icon from the row's Image when it is set, otherwise an
    /// empty decoration with no icons.
    /// </summary>
    public NorrorelGridCellDecoration CompositionCodeDecorator(RowCellValue<BatchProcessingChangeCompositionMaterialRow> compositionRow)
    {
        var ret = new NorrorelGridCellDecoration();

        var material = compositionRow.CurrentRow;
        if (material.Image != null)
        {
            ret.Icons.Add(new NorrorelGridIcon(material.Image));
        }

        return ret;
    }

    /// <summary>
    /// Tests the row's own Image but builds the icon from Recipe.Image; when the row's Image is
    /// null, the decoration comes back empty.
    /// </summary>
    private static NorrorelGridCellDecoration RecipeCodeDecorator(RowCellValue<BatchProcessingChangeCompositionPerMaterialRow> compositionRow)
    {
        var ret = new NorrorelGridCellDecoration();

        var recipe = compositionRow.CurrentRow;
        if (recipe.Image != null)
        {
            ret.Icons.Add(new NorrorelGridIcon(recipe.Recipe.Image));
        }

        return ret;
    }

    /// <summary>
    /// Builds the restriction markers for one numeric cell. It reads the row's constraint values,
    /// passes them with fieldName to CommonGridCellDecorators.RestrictionsDecorator, and passes
    /// that result through
    /// MaterialConstraintProductionParamsHelper.ChainDecorationForBatchProcessing with the same
    /// cell and field name.
    /// </summary>
    private static NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue x, string fieldName,
        Dictionary<int, bool> hasPushPullDataForRecipeDict)
    {
        // The cast throws InvalidCastException if the cell's row is not a
        // BatchProcessingChangeCompositionMaterialRow; all three grids attach this decorator to
        // their value columns.
        var material = (BatchProcessingChangeCompositionMaterialRow)x.CurrentRow;

        // The constraint reads are null-conditional: a row without MaterialConstraint gives null
        // values and null command ids instead of throwing.
        var visualMin = material.MaterialConstraint?.VisualMinimum;
        var visualMax = material.MaterialConstraint?.VisualMaximum;
        var visualLowerL = material.MaterialConstraint?.VisualLowerLimit;
        var visualUpperL = material.MaterialConstraint?.VisualUpperLimit;
        var limitsCommandId = material.MaterialConstraint?.LimitsCommandId;
        // Comparing with true turns a null result from a missing constraint into false, so both
        // flags are always plain booleans.
        var isLimitsFrameworkValueOverwritten = material.MaterialConstraint?.IsLimitsFrameworkValueOverwritten == true;
        var isMinMaxFrameworkValueOverwritten = material.MaterialConstraint?.IsMinMaxFrameworkValueOverwritten == true;
        var minMaxCommandId = material.MaterialConstraint?.MinMaxCommandId;
        // Not null-guarded: the dictionary indexer throws KeyNotFoundException if this row's
        // RecipeId is missing, so the caller must supply an entry for every recipe in the grid.
        var hasPushPullDataForRecipe = hasPushPullDataForRecipeDict[material.RecipeId];

        // Named arguments keep each overwrite flag next to its command id; the sixth positional
        // argument is passed as null and the row itself follows it.
        return MaterialConstraintProductionParamsHelper.ChainDecorationForBatchProcessing(CommonGridCellDecorators.RestrictionsDecorator(
            new RestrictionsDecoratorArg(fieldName, visualMin, visualMax, visualLowerL,
                visualUpperL, null, material, isLimitsFrameworkValueOverwritten: isLimitsFrameworkValueOverwritten, limitsCommandId: limitsCommandId,
                isMinMaxFrameworkValueOverwritten: isMinMaxFrameworkValueOverwritten, minMaxCommandId: minMaxCommandId,
                hasPushPullData: hasPushPullDataForRecipe)), x, fieldName);
    }

    #endregion

    #region Common

    /// <summary>
    /// Handles bulk replace for the type column. rows are the rows the grid passes for replacement,
    /// and selectedRows is the selection taken when the replace began. A null or empty rows list
    /// returns at once without opening a dialog.
    /// </summary>
    private async Task ConstraintTypeReplace(IList? rows, NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> selectedRows,
        List<BestmixFormulaMaterialConstraintType> constraintTypes,
        Func<BatchProcessingChangeCompositionMaterialRow, BestmixFormulaMaterialConstraintType, Task> constraintTypeChanged)
    {
        if (rows is {Count: > 0})
        {
            // Cast is deferred, so each All check below casts the rows again, and a row of another
            // type throws InvalidCastException when it is first reached.
            var visibleRows = rows.Cast<BatchProcessingChangeCompositionMaterialRow>();
            // Keeps the types allowed for every selected row. With an empty selection, All is true
            // for each type, so the whole list is kept. Example: if two selected rows have filter
            // values a and b, a type whose FilterCharacters contain both is kept, and one
            // containing only b is dropped.
            var possibleConstraintTypesForSelected = constraintTypes
                .Where(constraintType => selectedRows.All(row => constraintType.FilterCharacters.Contains(row.PossibleConstraintTypesFilterValue)))
                .ToList();

            // Same test over the rows the grid passed; rows are non-empty here, so this list can
            // come out empty when no type fits every row.
            var possibleConstraintTypesForAll = constraintTypes
                .Where(constraintType => visibleRows.All(row => constraintType.FilterCharacters.Contains(row.PossibleConstraintTypesFilterValue)))
                .ToList();

            // The dialog title comes from the translate token of the Type field key. Its callback
            // passes the chosen value, both row sets and constraintTypeChanged to DoReplace, so
            // bulk changes use the same delegate as single edits in the lookup column.
            var dialogVm = new ReplaceCompositionTypeDialogViewModel<BestmixFormulaMaterialConstraintType>(
                ((NorrorelGridFieldKey)FormulaCompositionGridFieldKey.Type).TranslateToken, x =>
                    ReplaceCompositionTypeHelper.DoReplace<BatchProcessingChangeCompositionMaterialRow,
                            BestmixFormulaMaterialConstraintType>(x, visibleRows, selectedRows, constraintTypeChanged),
                possibleConstraintTypesForAll, possibleConstraintTypesForSelected, false, selectedRows.Count, true);

            // Awaited, so the task returned to the grid's replace action completes only when the
            // ShowDialog task does.
            await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(dialogVm);
        }
    }

    #endregion
}

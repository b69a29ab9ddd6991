/*
 * Builds three NorrorelGridContext setups for consolidated composition change rows: one per
 * recipe, one per material, and one per recipe and material. Each builder puts read-only
 * identifying columns in a first band. When asked to, it then adds a second band with a constraint
 * type lookup and four numeric constraint columns. Numeric edits go to the caller's
 * setFormulaMaterialValue with the property name as a string key, and the same key is handed to
 * MaterialRestrictionsDecorator, which reads the row's constraint and its recipe's push/pull flag
 * and defers to CommonGridCellDecorators.RestrictionsDecorator. A column-wide replace on the type
 * column runs ConstraintTypeReplace, which opens a dialog whose choice goes to
 * ReplaceCompositionTypeHelper.DoReplace. The builders keep no shared state; everything they need
 * arrives as parameters and is captured in the column lambdas.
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
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.Replace;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Helpers;
/// <summary>
/// Responsibilities:
/// - Build the main NorrorelGridContext (grid bands/columns, filters, editors)
///   for the consolidated composition changes.
/// - Apply consistent decorators and handlers (e.g. constraint type changes,
///   min/max/limit restrictions).
/// 
/// Inputs:
/// - constraintTypes/constraintTypeChanged: formula constraint type picklist and
///   handler invoked when user changes material constraint type.
/// - setFormulaMaterialValue: callback invoked when a numeric cell is edited.
/// - compositionDecimals: numeric format precision for composition columns.
/// - hasFunctionManageLowerAndUpperLimits: toggles editability of lower/upper limits.
/// - hasPushPullDataForRecipeDict: per-recipe flag passed to the restrictions decorator.
/// - showEditMaterialConstrainsColumns: shows or hides the advanced column band.
/// 
/// Outputs:
/// - A fully configured NorrorelGridContext, ready to be
///   assigned to the consolidated changes grid.
/// </summary>
public static class ConsolidatedCompositionGridContextBuilder {

    // ---------- Per-Recipe Context ----------

    /// <summary>
    /// Creates the main grid context with lower/upper limit columns.
    /// </summary>
    public static NorrorelGridContext<BatchProcessingChangeConsolidatedCompositionPerRecipeRow> CreateRecipeProcessingGridContext(
        List<BestmixFormulaConsolidatedMaterialConstraintType> constraintTypes,
        Func<string, List<RowCellValue>, Task> setFormulaMaterialValue,
        Func<BatchProcessingChangeConsolidatedCompositionMaterialRow,
            BestmixFormulaConsolidatedMaterialConstraintType, Task>? constraintTypeChanged,
        int compositionDecimals,
        bool hasFunctionManageLowerAndUpperLimits,
        Dictionary<int, bool> hasPushPullDataForRecipeDict,
        bool showEditMaterialConstrainsColumns = true
    ) {

        // GridBands is given a fresh collection in the initializer because both band additions
        // below call Add on it directly.
        var gridContext = new NorrorelGridContext<BatchProcessingChangeConsolidatedCompositionPerRecipeRow> {
            GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
        };

        // emptyBand receives every identifying column and b receives the constraint columns; both
        // use NullToken as their title token and have AllowMoving set to false.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        // b is always created, but it only reaches GridBands inside the
        // showEditMaterialConstrainsColumns branch, so when that flag is false it stays unused.
        var b = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

        // The Result column offers every value from BestmixChangeCompositionResult.GetAll() and is
        // made non-editable, so it only displays the outcome already on each row.
        gridContext.AddFieldEnumLookup(
            NorrorelTranslateToken.Field_Result, x => x.ChangeCompositionResult,
            BestmixChangeCompositionResult.GetAll()
        ).WithIsEditable(false);

        // Shows the material code; ConsolidatedCompositionCodeDecorator adds the row's Image as an
        // icon when one is set.
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code)
            .WithDecorator<BatchProcessingChangeConsolidatedCompositionMaterialRow>(
                ConsolidatedCompositionCodeDecorator
            );

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription);

        // The extended description column is created but hidden, so users can still show it
        // without the builder adding it later.
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);

        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);

        // Moves every field added so far (result, code, description, extended description,
        // customer) into emptyBand. This must run before the constraint columns are created,
        // otherwise the ForEach would also pull them out of band b.
        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        gridContext.GridBands.Add(emptyBand);
        gridContext.AddBandSeparator = true;

        // With the flag false the grid ends with only the identifying band, and no type lookup,
        // numeric column, replace handler or restrictions decorator is wired at all.
        if (showEditMaterialConstrainsColumns) {
            // The same six expressions (the four visual values and the two overwritten flags) go
            // with each numeric column's decorator registration; MaterialRestrictionsDecorator
            // reads exactly these properties plus the two command ids.
            Expression<Func<BatchProcessingChangeConsolidatedCompositionMaterialRow, object?>>[] constraintComparisonColumns = [
                x => x.ConsolidatedMaterialConstraint.VisualMinimum,
                x => x.ConsolidatedMaterialConstraint.VisualMaximum,
                x => x.ConsolidatedMaterialConstraint.VisualLowerLimit,
                x => x.ConsolidatedMaterialConstraint.VisualUpperLimit,
                x => x.ConsolidatedMaterialConstraint.IsLimitsFrameworkValueOverwritten,
                x => x.ConsolidatedMaterialConstraint.IsMinMaxFrameworkValueOverwritten
            ];

            // The type lookup offers constraintTypes and receives constraintTypeChanged for
            // single-cell changes. OnColumnReplaceValues is set on the field that WithBand
            // returns. The lambda reads gridContext.SelectedItems only when it runs, so the copied
            // selection is the one current at replace time, not at build time.
            gridContext.AddFieldEnumLookup(GridFieldKeys.FormulaCompositionGridFieldKey.Type, x => x.TranslatedConstraintType, constraintTypes, null, null, true, constraintTypeChanged)
                .WithBand(b)
                .OnColumnReplaceValues = (IList rows) =>
                ConstraintTypeReplace(rows, new NorrorelObservableCollection<BatchProcessingChangeConsolidatedCompositionMaterialRow>(gridContext.SelectedItems), constraintTypes, constraintTypeChanged);

            // Min passes the constant true as its third argument, where the limit columns pass the
            // permission flag. An edit calls setFormulaMaterialValue("VisualMinimum", cells), and
            // "VisualMinimum" is also the fieldName given to the decorator, so the callback key
            // and the decorated field stay paired.
            gridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Min, x => x.ConsolidatedMaterialConstraint.VisualMinimum, true, compositionDecimals,
                    arg => setFormulaMaterialValue("VisualMinimum", arg))
                .WithBand(b)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualMinimum", hasPushPullDataForRecipeDict), constraintComparisonColumns);

            // Trace: editing a Max cell calls setFormulaMaterialValue("VisualMaximum",
            // editedCells), and the cell is decorated with fieldName "VisualMaximum" against the
            // same row constraint.
            gridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Max, x => x.ConsolidatedMaterialConstraint.VisualMaximum, true, compositionDecimals,
                    arg => setFormulaMaterialValue("VisualMaximum", arg))
                .WithBand(b)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualMaximum", hasPushPullDataForRecipeDict), constraintComparisonColumns);

            // hasFunctionManageLowerAndUpperLimits sits in the argument position where Min and Max
            // pass true. With the flag false, both limit columns are built with that argument
            // false, while their decorators and callbacks are wired the same way.
            gridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.LowerLimit, x => x.ConsolidatedMaterialConstraint.VisualLowerLimit, hasFunctionManageLowerAndUpperLimits, compositionDecimals,
                    arg => setFormulaMaterialValue("VisualLowerLimit", arg))
                .WithBand(b)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualLowerLimit", hasPushPullDataForRecipeDict), constraintComparisonColumns);

            gridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.UpperLimit, x => x.ConsolidatedMaterialConstraint.VisualUpperLimit, hasFunctionManageLowerAndUpperLimits, compositionDecimals,
                    arg => setFormulaMaterialValue("VisualUpperLimit", arg))
                .WithBand(b)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualUpperLimit", hasPushPullDataForRecipeDict), constraintComparisonColumns);

            // b is added after emptyBand, so the constraint band is second in GridBands order.
            gridContext.GridBands.Add(b);
        }

        // The auto filter row and custom row coloring are enabled whether or not the constraint
        // band exists.
        gridContext.ShowAutoFilterRow = true;
        gridContext.EnableCustomRowColoring = true;

        return gridContext;
    }

    // ---------- Per-Material Context ----------

    /// <summary>
    /// Creates the main grid context with lower/upper limit columns.
    /// </summary>
    public static NorrorelGridContext<BatchProcessingChangeConsolidatedCompositionPerMaterialRow> CreateMaterialProcessingGridContext(
        List<BestmixFormulaConsolidatedMaterialConstraintType> constraintTypes,
        Func<string, List<RowCellValue>, Task> setFormulaMaterialValue,
        Func<BatchProcessingChangeConsolidatedCompositionMaterialRow,
            BestmixFormulaConsolidatedMaterialConstraintType, Task>? constraintTypeChanged,
        int compositionDecimals,
        bool hasFunctionManageLowerAndUpperLimits,
        Dictionary<int, bool> hasPushPullDataForRecipeDict,
        ApplicationSettings _appSettings,
        bool showEditMaterialConstrainsColumns = true
    ) {

        // Differs from the per-recipe builder in three ways: rows are per material, the code
        // column shows the recipe, and site and optional version columns are added. Because of the
        // version column, _appSettings is dereferenced without a null check.
        var gridContext = new NorrorelGridContext<BatchProcessingChangeConsolidatedCompositionPerMaterialRow> {
            GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
        };

        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var b = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

        gridContext.AddFieldEnumLookup(
            NorrorelTranslateToken.Field_Result, x => x.ChangeCompositionResult,
            BestmixChangeCompositionResult.GetAll()
        ).WithIsEditable(false);

        // The code here is the recipe's, and RecipeCodeDecorator takes its icon from Recipe.Image
        // instead of the row's own Image.
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Recipe.Code)
            .WithDecorator<BatchProcessingChangeConsolidatedCompositionPerMaterialRow>(
                RecipeCodeDecorator
            );
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Recipe.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Recipe.ExtendedDescriptionText).WithIsVisible(false);

        // Site and customer are both read through Recipe, so each row needs a Recipe with Site and
        // Customer set.
        gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Recipe.Site.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Recipe.Customer.DescriptionOrNoDescription);

        // The version column exists only when UseRecipeVersions is on. It is added before the
        // ForEach below, so it lands in emptyBand with the other identifying columns.
        if (_appSettings.UseRecipeVersions) {
            gridContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Recipe.Version);
        }

        // As in the per-recipe builder, this band assignment has to come before any constraint
        // column is created.
        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        gridContext.GridBands.Add(emptyBand);
        gridContext.AddBandSeparator = true;

        // This constraint band is built the same way as in the other two builders; a change to one
        // copy needs the same change in the others to keep the grids alike.
        if (showEditMaterialConstrainsColumns) {
            Expression<Func<BatchProcessingChangeConsolidatedCompositionMaterialRow, object?>>[] constraintComparisonColumns = [
                x => x.ConsolidatedMaterialConstraint.VisualMinimum,
                x => x.ConsolidatedMaterialConstraint.VisualMaximum,
                x => x.ConsolidatedMaterialConstraint.VisualLowerLimit,
                x => x.ConsolidatedMaterialConstraint.VisualUpperLimit,
                x => x.ConsolidatedMaterialConstraint.IsLimitsFrameworkValueOverwritten,
                x => x.ConsolidatedMaterialConstraint.IsMinMaxFrameworkValueOverwritten
            ];

            // The replace lambda copies gridContext.SelectedItems into a collection of material
            // rows when it runs; ConstraintTypeReplace then casts the visible rows to that same
            // row type.
            gridContext.AddFieldEnumLookup(GridFieldKeys.FormulaCompositionGridFieldKey.Type, x => x.TranslatedConstraintType, constraintTypes, null, null, true, constraintTypeChanged)
                .WithBand(b)
                .OnColumnReplaceValues = (IList rows) =>
                ConstraintTypeReplace(rows, new NorrorelObservableCollection<BatchProcessingChangeConsolidatedCompositionMaterialRow>(gridContext.SelectedItems), constraintTypes, constraintTypeChanged);

            gridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Min, x => x.ConsolidatedMaterialConstraint.VisualMinimum, true, compositionDecimals,
                    arg => setFormulaMaterialValue("VisualMinimum", arg))
                .WithBand(b)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualMinimum", hasPushPullDataForRecipeDict), constraintComparisonColumns);

            gridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Max, x => x.ConsolidatedMaterialConstraint.VisualMaximum, true, compositionDecimals,
                    arg => setFormulaMaterialValue("VisualMaximum", arg))
                .WithBand(b)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualMaximum", hasPushPullDataForRecipeDict), constraintComparisonColumns);

            // The limit columns again take the permission flag where Min and Max take true.
            gridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.LowerLimit, x => x.ConsolidatedMaterialConstraint.VisualLowerLimit, hasFunctionManageLowerAndUpperLimits, compositionDecimals,
                    arg => setFormulaMaterialValue("VisualLowerLimit", arg))
                .WithBand(b)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualLowerLimit", hasPushPullDataForRecipeDict), constraintComparisonColumns);

            gridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.UpperLimit, x => x.ConsolidatedMaterialConstraint.VisualUpperLimit, hasFunctionManageLowerAndUpperLimits, compositionDecimals,
                    arg => setFormulaMaterialValue("VisualUpperLimit", arg))
                .WithBand(b)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualUpperLimit", hasPushPullDataForRecipeDict), constraintComparisonColumns);

            gridContext.GridBands.Add(b);
        }

        gridContext.ShowAutoFilterRow = true;
        gridContext.EnableCustomRowColoring = true;

        return gridContext;
    }

    // ---------- Per-Recipe And Per-Material Context ----------

    /// <summary>
    /// Creates the main grid context with lower/upper limit columns.
    /// </summary>
    public static NorrorelGridContext<BatchProcessingChangeConsolidatedCompositionPerRecipeAndMaterialRow> CreateRecipeAndMaterialProcessingGridContext(
        List<BestmixFormulaConsolidatedMaterialConstraintType> constraintTypes,
        Func<string, List<RowCellValue>, Task> setFormulaMaterialValue,
        Func<BatchProcessingChangeConsolidatedCompositionMaterialRow,
            BestmixFormulaConsolidatedMaterialConstraintType, Task>? constraintTypeChanged,
        int compositionDecimals,
        bool hasFunctionManageLowerAndUpperLimits,
        Dictionary<int, bool> hasPushPullDataForRecipeDict,
        bool showEditMaterialConstrainsColumns = true
    ) {

        // Combines both views: each row carries a recipe and a material, so the grid shows the
        // recipe code first and then the material columns.
        var gridContext = new NorrorelGridContext<BatchProcessingChangeConsolidatedCompositionPerRecipeAndMaterialRow> {
            GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
        };

        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var b = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

        gridContext.AddFieldEnumLookup(
            NorrorelTranslateToken.Field_Result, x => x.ChangeCompositionResult,
            BestmixChangeCompositionResult.GetAll()
        ).WithIsEditable(false);

        // The recipe column is a plain label with no icon decorator; only the material code column
        // below gets ConsolidatedCompositionCodeDecorator.
        gridContext.AddFieldLabel(BestmixToken.Field_Recipe, x => x.Recipe.Code);

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code)
            .WithDecorator<BatchProcessingChangeConsolidatedCompositionMaterialRow>(
                ConsolidatedCompositionCodeDecorator
            );
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);

        // Customer is read from the row's own Customer, as in the per-recipe builder, not through
        // Recipe as in the per-material one.
        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);

        // Collects result, recipe, code, description, extended description and customer into
        // emptyBand before the constraint columns exist.
        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        gridContext.GridBands.Add(emptyBand);
        gridContext.AddBandSeparator = true;

        // Same optional constraint band as in the other builders, with the same callback keys and
        // decorator field names.
        if (showEditMaterialConstrainsColumns) {
            Expression<Func<BatchProcessingChangeConsolidatedCompositionMaterialRow, object?>>[] constraintComparisonColumns = [
                x => x.ConsolidatedMaterialConstraint.VisualMinimum,
                x => x.ConsolidatedMaterialConstraint.VisualMaximum,
                x => x.ConsolidatedMaterialConstraint.VisualLowerLimit,
                x => x.ConsolidatedMaterialConstraint.VisualUpperLimit,
                x => x.ConsolidatedMaterialConstraint.IsLimitsFrameworkValueOverwritten,
                x => x.ConsolidatedMaterialConstraint.IsMinMaxFrameworkValueOverwritten
            ];

            gridContext.AddFieldEnumLookup(GridFieldKeys.FormulaCompositionGridFieldKey.Type, x => x.TranslatedConstraintType, constraintTypes, null, null, true, constraintTypeChanged)
                .WithBand(b)
                .OnColumnReplaceValues = (IList rows) =>
                ConstraintTypeReplace(rows, new NorrorelObservableCollection<BatchProcessingChangeConsolidatedCompositionMaterialRow>(gridContext.SelectedItems), constraintTypes, constraintTypeChanged);

            gridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Min, x => x.ConsolidatedMaterialConstraint.VisualMinimum, true, compositionDecimals,
                    arg => setFormulaMaterialValue("VisualMinimum", arg))
                .WithBand(b)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualMinimum", hasPushPullDataForRecipeDict), constraintComparisonColumns);

            gridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Max, x => x.ConsolidatedMaterialConstraint.VisualMaximum, true, compositionDecimals,
                    arg => setFormulaMaterialValue("VisualMaximum", arg))
                .WithBand(b)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualMaximum", hasPushPullDataForRecipeDict), constraintComparisonColumns);

            gridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.LowerLimit, x => x.ConsolidatedMaterialConstraint.VisualLowerLimit, hasFunctionManageLowerAndUpperLimits, compositionDecimals,
                    arg => setFormulaMaterialValue("VisualLowerLimit", arg))
                .WithBand(b)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualLowerLimit", hasPushPullDataForRecipeDict), constraintComparisonColumns);

            gridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.UpperLimit, x => x.ConsolidatedMaterialConstraint.VisualUpperLimit, hasFunctionManageLowerAndUpperLimits, compositionDecimals,
                    arg => setFormulaMaterialValue("VisualUpperLimit", arg))
                .WithBand(b)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualUpperLimit", hasPushPullDataForRecipeDict), constraintComparisonColumns);

            gridContext.GridBands.Add(b);
        }

        gridContext.ShowAutoFilterRow = true;
        gridContext.EnableCustomRowColoring = true;

        return gridContext;
    }

    // ---------- Shared Support ----------

    #region Shared Support Functions to construct Grid Context

    /// <summary>
    /// Decorator over Code with an image icon
    /// </summary>
    public static NorrorelGridCellDecoration? ConsolidatedCompositionCodeDecorator(
        RowCellValue<BatchProcessingChangeConsolidatedCompositionMaterialRow> consolidatedCompositionRown) {
        // A new decoration is always returned, never null despite the nullable return type;
        // without an Image it simply carries no added icon.
        var cellDecoration = new NorrorelGridCellDecoration();
        var consolidatedCompositionMaterialRow = consolidatedCompositionRown.CurrentRow;

        // Only a non-null Image is wrapped in a NorrorelGridIcon, so rows without an image show
        // the bare code.
        if (consolidatedCompositionMaterialRow.Image is not null) {
            cellDecoration.Icons.Add(new NorrorelGridIcon(consolidatedCompositionMaterialRow.Image));
        }

        return cellDecoration;
    }

    /// <summary>
    /// Decorator over Code with an image icon
    /// </summary>
    private static NorrorelGridCellDecoration? RecipeCodeDecorator(
        RowCellValue<BatchProcessingChangeConsolidatedCompositionPerMaterialRow> consolidatedCompositionRow) {

        // Same pattern as ConsolidatedCompositionCodeDecorator, but it reads Recipe.Image, so each
        // row's Recipe must be non-null.
        var cellDecoration = new NorrorelGridCellDecoration();
        var consolidatedCompositionREcipeRow = consolidatedCompositionRow.CurrentRow;

        if (consolidatedCompositionREcipeRow.Recipe.Image is not null) {
            cellDecoration.Icons.Add(new NorrorelGridIcon(consolidatedCompositionREcipeRow.Recipe.Image));
        }

        return cellDecoration;
    }

    /// <summary>
    /// Decorator for grid cell editing restrictions, based on the consolidated
    /// constraint of the row and the push/pull data flag of its recipe.
    /// </summary>
    private static NorrorelGridCellDecoration? MaterialRestrictionsDecorator(
        RowCellValue x,
        string fieldName,
        Dictionary<int, bool> hasPushPullDataForRecipeDict) {

        // The cast requires the current row to be a
        // BatchProcessingChangeConsolidatedCompositionMaterialRow; any other row object throws
        // InvalidCastException here.
        var current = (BatchProcessingChangeConsolidatedCompositionMaterialRow)x.CurrentRow;

        // The constraint may be null. The ?. reads below then turn the four values and the two
        // command ids into null, and the ?? false turns both flags into false.
        var constraintForMaterialInFormula = current.ConsolidatedMaterialConstraint;

        var minimal = constraintForMaterialInFormula?.VisualMinimum;
        var max = constraintForMaterialInFormula?.VisualMaximum;
        var lim = constraintForMaterialInFormula?.VisualLowerLimit;
        var ulim = constraintForMaterialInFormula?.VisualUpperLimit;

        // A missing constraint counts as not overwritten, so the shared decorator sees no limits
        // override for that row.
        var limHasRestrictions = (constraintForMaterialInFormula?.IsLimitsFrameworkValueOverwritten ?? false);
        var limCommandId = constraintForMaterialInFormula?.LimitsCommandId;

        // Min/max carry their own overwritten flag and command id, separate from the limits pair
        // read above.
        var minMaxHasRestrictions = (constraintForMaterialInFormula?.IsMinMaxFrameworkValueOverwritten ?? false);
        var minMaxCommandId = constraintForMaterialInFormula?.MinMaxCommandId;

        // The indexer throws KeyNotFoundException when RecipeId is absent, and the lookup runs
        // even when the constraint is null, so the dictionary needs an entry for every row's
        // recipe.
        var hasPushPullData = hasPushPullDataForRecipeDict[current.RecipeId];

        // All four values and both flag/command pairs are passed whatever fieldName is, so the
        // shared decorator gets the whole constraint and the field name together. Two positional
        // arguments are passed as null.
        return CommonGridCellDecorators.RestrictionsDecorator(new(
            fieldName,
            minimal,
            max,
            lim,
            ulim,
            null,
            current,
            null,
            hasPushPullData: hasPushPullData,
            isLimitsFrameworkValueOverwritten: limHasRestrictions,
            isMinMaxFrameworkValueOverwritten: minMaxHasRestrictions,
            limitsCommandId: limCommandId,
            minMaxCommandId: minMaxCommandId
        ));
    }

    /// <summary>
    /// Handles a column-wide replace on the constraint type column. It gets the grid's rows from
    /// OnColumnReplaceValues and a copy of the selection taken when the replace started, then shows
    /// a dialog whose chosen type is applied through ReplaceCompositionTypeHelper.DoReplace.
    /// </summary>
    private static async Task ConstraintTypeReplace(IList rows, 
        NorrorelObservableCollection<BatchProcessingChangeConsolidatedCompositionMaterialRow> selectedRows,
        List<BestmixFormulaConsolidatedMaterialConstraintType> constraintTypes,
            Func<BatchProcessingChangeConsolidatedCompositionMaterialRow, BestmixFormulaConsolidatedMaterialConstraintType, Task>? constraintTypeChanged) {

        // A null or empty row list skips the dialog, and the returned Task completes without doing
        // anything.
        if (rows != null && rows.Count > 0) {
            // Cast is deferred: no element is converted until DoReplace enumerates visibleRows. An
            // element of the wrong type therefore throws at that point, not here, and the sequence
            // reflects rows as they are when it is enumerated.
            var visibleRows = rows.Cast<BatchProcessingChangeConsolidatedCompositionMaterialRow>();

            // The title token comes from the Type grid field key, cast to NorrorelGridFieldKey.
            // constraintTypes fills two arguments, and selectedRows.Count gives the dialog the
            // number of selected rows. The callback passes the chosen type, visible rows, selected
            // rows and constraintTypeChanged on to DoReplace.
            var vm = new ReplaceCompositionTypeDialogViewModel<BestmixFormulaConsolidatedMaterialConstraintType>(
                ((NorrorelGridFieldKey)GridFieldKeys.FormulaCompositionGridFieldKey.Type).TranslateToken,
                x => ReplaceCompositionTypeHelper.DoReplace(x, visibleRows, selectedRows, constraintTypeChanged),
                constraintTypes,
                constraintTypes,
                false,
                selectedRows.Count
            );

            // The dialog is awaited, so the Task handed back to OnColumnReplaceValues finishes
            // only after the dialog closes.
            await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(vm);
        }
    }
    #endregion
}

/*
 * Shows swing minimum and maximum bounds on the composition grid and handles edits to quantity
 * unit and measure cells. Swing bounds come from the product's own constraints, from the formula's
 * constraints when opened from a multiblend, or otherwise from the recipe swing helper. They are
 * scaled by the composition display factor before being written to top-level rows. Swing-change
 * events refresh those bounds, and unit or measure edits run shared functions on the formula
 * before marking the sub-recipe changed. Nested helpers build hierarchical row keys and hold paste
 * column data.
 */
using System.Collections;
using System.Data;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Security;
using AutoMapper;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel,
    IHasEntity,
    IHandle<RecipeSwingHelper.SwingConstraintsChanged>,
    IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>,
    INorrorelGridPasteContentHandler
    where TFormula : Formula
{
    /// <summary>
    /// As a static field of a generic class, one counter exists per closed TFormula type and is
    /// shared by all instances of it.
    /// </summary>
    internal static int ObjectIdCounter = 1;

    PermissionSet IFormulaCompositionControlViewModel.Permissions => Permissions;

    /// <summary>
    /// Being async void, callers such as HandleAsync cannot await it, so rows may be updated after
    /// the caller has already returned.
    /// </summary>
    private async void SetSwingMinMaxMaterialConstraints()
    {
        if (!ShowSwingConstraints)
        {
            return;
        }

        IEnumerable<SwingMaterialConstraint>? swingMaterialConstraints;
        switch (Formula)
        {
        case Product product:
            swingMaterialConstraints = product.SwingConstraints?.MaterialConstraints ?? [];
            break;
        // Checked after the Product case, so a product opened from a multiblend still uses its own
        // constraints; a multiblend sub-recipe leaves the current row values untouched.
        case var _ when _isOpenedFromMultiblend:
            if (_formulaOpenedFrom == FormulaOpenedFrom.Multiblend_SubRecipe)
            {
                return;
            }

            swingMaterialConstraints = Formula.SwingConstraints?.MaterialConstraints ?? [];
            break;
        default:
            swingMaterialConstraints = (await _recipeSwingHelper.GetSwingConstraints()).MaterialConstraints;
            break;
        }

        // ToDictionary throws if two constraints share a MaterialTypedId.
        var swingMinimumsDictionary = swingMaterialConstraints.ToDictionary(x => x.MaterialTypedId);
        var factor = FormulaCompositionDisplayHelper.ApplyCompositionDisplayFactor(Formula, Formula);
        foreach (var row in Composition.Where(x => x.IsTopLevel))
        {
            // A material without a constraint yields null, and factor times null is null, so both
            // bounds are cleared; otherwise, for example, a factor of 100 and a minimum of 0.5
            // show 50.
            var constraint = swingMinimumsDictionary.GetValueForKey(row.MaterialTypedId);
            row.VisualSwingMinimum = factor * constraint?.Minimum;
            row.VisualSwingMaximum = factor * constraint?.Maximum;
        }
    }

    public Task HandleAsync(RecipeSwingHelper.SwingConstraintsChanged e, CancellationToken cancellationToken)
    {
        if (_isOpenedFromMultiblend)
        {
            return Task.CompletedTask;
        }

        // Only the recipe currently open reacts; products and events for other recipe ids are
        // ignored.
        if (Formula is Recipe recipe && recipe.Id == e.RecipeId)
        {
            SetSwingMinMaxMaterialConstraints();
        }

        return Task.CompletedTask;
    }

    public Task HandleAsync(RecipeSwingHelper.SwingUseConstraintsChanged e, CancellationToken cancellationToken)
    {
        if (_isOpenedFromMultiblend)
        {
            return Task.CompletedTask;
        }

        // Nothing is recomputed here; every row, not only top-level ones, is told to re-read both
        // bound properties.
        Composition.ForEach(x => x.NotifyOfPropertyChange(nameof(CompositionRow.VisualSwingMinimum)));
        Composition.ForEach(x => x.NotifyOfPropertyChange(nameof(CompositionRow.VisualSwingMaximum)));
        return Task.CompletedTask;
    }

    /// <summary>
    /// True only for a RecipeBase whose IsPercentual is false; any other formula type gives false.
    /// </summary>
    private bool ShowQuantity => Formula is RecipeBase { IsPercentual: false };

    private async Task QuantityUnitChanged(RowCellValue arg)
    {
        if (arg.CurrentRow is not CompositionRow row)
        {
            return;
        }

        // A cleared cell or a value that is not a ListUnit passes a null unit id.
        var listUnit = arg.CellValue as ListUnit;
        var recipeArg = new RecipeSetQuantityUnitArg(row.ParentFormulaTypedId, row.MaterialTypedId, listUnit?.Id);
        await ExecuteSharedFunction<Formula>(SharedFunction.RecipeSetQuantityUnit, Formula, recipeArg);
        // Runs only after the shared function has completed, so the changed flag and new-row reset
        // follow the applied edit.
        SetSubRecipeIsChanged();
        ResetNewStateForNewlyAddedMaterial(row);
    }

    private async Task MeasureChanged(RowCellValue arg)
    {
        if (arg.CurrentRow is not CompositionRow row)
        {
            return;
        }

        var listMeasure = arg.CellValue as ListMeasure;
        var recipeArg = new RecipeSetMeasureArg(row.ParentFormulaTypedId, row.MaterialTypedId, listMeasure?.Id);

        await ExecuteSharedFunction<Formula>(SharedFunction.RecipeSetMeasure, Formula, recipeArg);
        SetSubRecipeIsChanged();
        ResetNewStateForNewlyAddedMaterial(row);
    }

    private async Task QuantityUnitReplace(IList rows)
    {
        if (rows?.Count > 0)
        {
            // Rows that already have a measure are skipped; the cast throws if the list holds
            // anything other than CompositionRow.
            var compositionRows = rows.Cast<CompositionRow>().Where(x => x.Measure == null)
                .ToList();
            // SingleOrDefault throws if two grid fields share this key name and gives null if none
            // matches.
            var gridField = CompositionContext.GridFields.SingleOrDefault(x =>
                x.Key.Name == FormulaCompositionGridFieldKey.QuantityUnit.Name);
            await GridValueReplaceHelper.ExecuteReplace(compositionRows, gridField);
        }
    }

    /// <summary>
    /// Links a row to its parent chain so keys and depth can be derived from the nesting.
    /// </summary>
    private sealed class CompositionRowAndParent
    {
        public CompositionRowAndParent(CompositionRowAndParent? parent, CompositionRow row)
        {
            Parent = parent;
            Row = row;
        }

        public CompositionRowAndParent? Parent { get; }

        public CompositionRow Row { get; }

        public string HierarchicalKey
        {
            get
            {
                var typedId = Row.MaterialTypedId;
                // A CloneFromId of 0 keeps the row's own id; otherwise the source id is used, so a
                // clone and its source get the same key.
                if (Row.Material is Formula formula && formula.CloneFromId != 0)
                {
                    typedId = NorrorelTypedId.Create(typedId.DomainTypeName, formula.CloneFromId);
                }

                // The key is rebuilt on each access by walking up the parents, e.g. parent key "A"
                // and row id "B" give "A|B".
                if (Parent != null)
                {
                    return $"{Parent.HierarchicalKey}|{typedId}";
                }

                return Row.IsConcentrate ? $"Concentrate|{typedId}" : $"{typedId}";
            }
        }

        public string? ParentHierarchicalKey => Parent?.HierarchicalKey;

        /// <summary>
        /// Top-level rows are depth 0 and each parent adds one.
        /// </summary>
        public int DepthLevel => Parent != null ? Parent.DepthLevel + 1 : 0;
    }

    private class PasteColumnInfo
    {
        internal string HeaderName;
        internal string CompositionPropertyName;
        internal int? Index;
        internal List<RowCellValue> RowCellValues = [];

        /// <summary>
        /// The composition property name is null when not given, and each instance starts with its
        /// own empty list of cell values.
        /// </summary>
        internal PasteColumnInfo(string headerName, string compositionPropertyName = null)
        {
            HeaderName = headerName;
            CompositionPropertyName = compositionPropertyName;
        }
    }
}

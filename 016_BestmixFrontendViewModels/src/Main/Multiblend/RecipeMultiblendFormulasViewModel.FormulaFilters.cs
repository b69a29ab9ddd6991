/*
 * Keeps the multiblend formula grid filters in step with the user's choices and handles the grid's
 * row actions. A change to the optimization-status dropdown first rebuilds the selected status
 * list, then mirrors it into the dropdown context, notifies the filter button and calls
 * ApplyFormulaFilters. ApplyFormulaFilters turns the forecast choice, the selected statuses and
 * FormulaSiteFilter into RecipeMultiblendRecipeFilter. Other members build the recipe selection
 * filter, load or refresh the flyout recipe rows, decorate grid cells, and remove rows or reset
 * their optimization type.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed partial class RecipeMultiblendFormulasViewModel : EditViewModelPartBase<RecipeMultiblend>
{
    #region OptimizationStatusFilter

    /// <summary>
    /// Handles a change to the optimization-status dropdown. "All versions" cannot be selected
    /// together with single statuses: choosing it clears the others, and choosing another status
    /// clears it.
    /// </summary>
    private Task OnOptimizationStatusFilterFieldEdited(IList<FilterArgs> arg)
    {
        var fields = arg.Any() ? arg.Select(f => f.FilterFieldName).ToList() : new();

        // The context's list is cleared here and refilled from FilterOptimizationStatusValues at
        // the end, so both always hold the same names.
        RecipeMultiblendFormulaFilterDropdownContext.SelectedFilterValues[FilterOptimizationStatusToken].Clear();

        // Unchecking the last item leaves no fields, so the previous selection is checked again
        // and kept; FilterOptimizationStatusAllShown stays as it was.
        if (fields.IsNullOrEmpty())
        {
            FilterOptimizationStatusValues
               .ForEach(x => RecipeMultiblendFormulaFilterDropdownContext.SetDropdownFieldEditValue(x, true));
        }
        else
        {
            var allFieldNames = FilterOptimizationStatusValues.Select(x => x.Name);

            // Except drops the names that were already selected, so this is true only when "all
            // versions" is newly checked. With previous {X} and fields {X, AllVersions}, Except
            // leaves {AllVersions}, so the result is true; with previous {AllVersions} and fields
            // {AllVersions, X}, it leaves {X}, so the result is false.
            FilterOptimizationStatusAllShown = fields.Except(allFieldNames).Contains(MultiblendFormulaOptimizationStatusFilter.AllVersions.Name);

            if (FilterOptimizationStatusAllShown)
            {
                FilterOptimizationStatusValues
                   .ForEach(x => RecipeMultiblendFormulaFilterDropdownContext.SetDropdownFieldEditValue(x, false));

                FilterOptimizationStatusValues = new() { MultiblendFormulaOptimizationStatusFilter.AllVersions };
            }
            else
            {
                // "All versions" was selected before and a single status was added, so it is
                // unchecked and left out of the new list.
                if (fields.Contains(MultiblendFormulaOptimizationStatusFilter.AllVersions.Name))
                {
                    RecipeMultiblendFormulaFilterDropdownContext.SetDropdownFieldEditValue(MultiblendFormulaOptimizationStatusFilter.AllVersions, false);
                }

                FilterOptimizationStatusValues = fields
                    .Where(f => f != MultiblendFormulaOptimizationStatusFilter.AllVersions.Name)
                    .Select(MultiblendFormulaOptimizationStatusFilter.GetByName)
                    .ToList();
            }
        }

        RecipeMultiblendFormulaFilterDropdownContext
           .SelectedFilterValues[FilterOptimizationStatusToken]
           .AddRange(FilterOptimizationStatusValues.Select(x => x.Name));

        // Tells the first filter button of the grid's button bar that its filter changed.
        FormulasButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

        ApplyFormulaFilters();

        return Task.CompletedTask;
    }

    #endregion

    /// <summary>
    /// Rebuilds RecipeMultiblendRecipeFilter by joining the forecast filter, the status filter and
    /// FormulaSiteFilter with And. Call it after any of these inputs change.
    /// </summary>
    private void ApplyFormulaFilters()
    {
        var forecastFilter = new NorrorelFilter<RecipeMultiblendRecipeOverviewRow>();

        // A minimum forecast is applied only when the "with minimum forecast" option is chosen and
        // the entity has a value for it; otherwise this filter gets no fields.
        if (FilterForecastName == BestmixForecastFilter.WithMinimumForecastVersions.Name)
        {
            if (Entity.VisualMinimumForecast is not null)
            {
                forecastFilter.AddFilterField(
                    NorrorelBooleanOperator.And,
                    x => x.Forecast,
                    NorrorelFilterOperator.GreaterThanOrEqual,
                    Entity.VisualMinimumForecast);
            }
        }

        var optimizationFilter = new NorrorelFilter<RecipeMultiblendRecipeOverviewRow>();
        // Each selected status adds an Or clause, so a row passes when it has any of the selected
        // statuses. The filter names are mapped to visual status names because rows store the
        // visual name.
        if (FilterOptimizationStatusAllShown is false)
        {
            foreach (var filter in FilterOptimizationStatusValues)
            {
                var status = MultiblendFormulaVisualOptimizationStatus.GetByFilterName(filter.Name);
                optimizationFilter.AddFilterField(
                    NorrorelBooleanOperator.Or,
                    x => x.VisualOptimizationStatusName,
                    NorrorelFilterOperator.Equal,
                    status.Name);
            }
        }

        RecipeMultiblendRecipeFilter = new NorrorelFilter<RecipeMultiblendRecipeOverviewRow>(NorrorelBooleanOperator.And, forecastFilter, optimizationFilter, FormulaSiteFilter);
    }

    /// <summary>
    /// Builds the filter for recipes offered for selection: same customer as the entity, no blocked
    /// recipes unless the user has the ignore-blocked permission, and for single-site project types
    /// only the project's site.
    /// </summary>
    private NorrorelFilter<RecipeMultiblendListRecipeWrapper> CreateSelectFilter()
    {
        var filter = new NorrorelFilter<RecipeMultiblendListRecipeWrapper>(x => x.CustomerId, NorrorelFilterOperator.Equal, Entity.CustomerId);

        if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe) is false)
        {
            filter.AddFilterField(NorrorelBooleanOperator.And, x => x.Recipe.BlockedRecipe, NorrorelFilterOperator.Equal, false);
        }

        // For site specific projects: only show recipes from the project's site
        if (BestmixFormulaProjectSpecificType.IsSingleSiteType(Entity.ProjectTypeName))
        {
            if (Entity.SiteId is null)
            {
                // With no site on the project, a constant -2 is compared to SiteId in place of the
                // site id.
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.SiteId, NorrorelFilterOperator.Equal, -2);
            }
            else
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.SiteId, NorrorelFilterOperator.Equal, Entity.SiteId);
            }
        }

        return filter;
    }

    /// <summary>
    /// Gets forecast values per recipe id from a shared function. The first call loads all list
    /// recipes and caches the wrappers in FlyoutRecipeRows. Later calls keep the cached rows and
    /// only refresh their ForecastValue.
    /// </summary>
    private async Task<List<RecipeMultiblendListRecipeWrapper>> GetFormulaListRecipeWrappers()
    {
        var forecastValueFunctionResponse = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendGetRecipeForecastValues);
        var forecastValueByRecipeId = forecastValueFunctionResponse.Result.Json.FromJson<Dictionary<int, double?>>();

        if (FlyoutRecipeRows is null)
        {
            var flyoutRecipes = await ApiClient.GetListObjects<ListRecipe>();
            FlyoutRecipeRows = flyoutRecipes.Select(r => new RecipeMultiblendListRecipeWrapper(r.Id, forecastValueByRecipeId.GetValueForKey(r.Id), _forecastValueDecimals)).ToList();
            return FlyoutRecipeRows;
        }

        FlyoutRecipeRows.ForEach(r => r.ForecastValue = forecastValueByRecipeId.GetValueForKey(r.Id));

        return FlyoutRecipeRows;
    }

    /// <summary>
    /// Colours the status cell with the colour of the row's optimization status at half opacity.
    /// </summary>
    private static NorrorelGridCellDecoration FormulaMultiblendFormulaStatusDecorator(RowCellValue arg)
    {
        var row = (RecipeMultiblendRecipeOverviewRow)arg.CurrentRow;

        return new NorrorelGridCellDecoration
               {
                   BackgroundColor = BestmixFormulaOptimizationStatus.GetColorByStatusName(row.OptimizationStatusName),
                   BackgroundOpacity = 0.5
               };
    }

    private static NorrorelGridCellDecoration FormulaMultiblendFormulaCodeDecorator(RowCellValue arg)
    {
        var row = (RecipeMultiblendRecipeOverviewRow)arg.CurrentRow;

        var decoration = new NorrorelGridCellDecoration();

        // Known recipe images get an icon with a matching tooltip token; any other image gets an
        // icon without one.
        if (row.Image is not null)
        {
            decoration.Icons.Add(row.Image.Name switch
            {
                nameof(BestmixImage.RecipeManual) => new(row.Image, BestmixToken.Field_ManualRecipe),
                nameof(BestmixImage.Recipe) => new(row.Image, BestmixToken.Field_OptimizableRecipe),
                nameof(BestmixImage.FixedRecipe) => new(row.Image, BestmixToken.Field_FixedRecipe),
                nameof(BestmixImage.BlockedRecipe) => new(row.Image, BestmixToken.Field_BlockedRecipe),
                _ => new(row.Image)
            });
        }

        return decoration;
    }

    /// <summary>
    /// The lock icon for an inherited type takes precedence; the orange circle is shown only for a
    /// type the user set that is not inherited.
    /// </summary>
    private NorrorelGridCellDecoration FormulaMultiblendOptimizationTypeManualDecorator(RowCellValue arg)
    {
        var decoration = new NorrorelGridCellDecoration();
        var row = (RecipeMultiblendRecipeOverviewRow)arg.CurrentRow;

        if (row.InheritedOptimizationType)
        {
            decoration.Icons.Add(new(BestmixImage.Lock, BestmixToken.Tooltip_InheritedFromRecipe));
        }
        else if (row.UserSetOptimizationType)
        {
            decoration.Icons.Add(new(NorrorelImage.Circle_Orange_md, BestmixToken.Field_ManuallyChanged));
        }

        return decoration;
    }

    /// <summary>
    /// Asks for confirmation before removing the selected rows. If snapshots exist, the message
    /// warns that they will be deleted, and they are removed before the rows.
    /// </summary>
    private async Task Remove(NorrorelObservableCollection<RecipeMultiblendRecipeOverviewRow> selectedItems)
    {
        if (selectedItems.Any())
        {
            var willDeleteSnapshot = _viewModelHelper.GetSnapshotContexts().Any();
            var removeFormulasMessage = BestmixToken.MsgBox_RemoveSelectedEntities.WithParamsToLower(
                NorrorelDomainType.GetByType<ListRecipe>().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());

            var messageToken = willDeleteSnapshot
                ? NorrorelTranslateToken.FromText($"{removeFormulasMessage}{Environment.NewLine}{Environment.NewLine}{BestmixToken.MsgBox_AllPreviousSnapshotsWillBeDeleted}")
                : removeFormulasMessage;

            var result = DialogProvider.ShowMessageBox(
                this,
                messageToken,
                BestmixToken.MsgBox_RemoveSelectedEntitiesTitle.WithParamsToLower(NorrorelDomainType.GetByType<ListRecipe>().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                MsgBoxButton.YesNo,
                MsgBoxImage.Warning);

            if (result == true)
            {
                if (willDeleteSnapshot)
                {
                    _viewModelHelper.OnRemoveSnapshots();
                }

                var selectedItemIds = selectedItems.Select(x => x.Id).ToHashSet();
                // Highest position among the selected rows in Formulas, used to choose the row to
                // select after removal.
                var indexOfSelectedRecipe = this.Formulas
                                                 .Select((formula, index) => new { formula.Id, index })
                                                 .Where(tuple => selectedItemIds.Contains(tuple.Id))
                                                 .Max(x => x.index);


                RecipeMultiblendRecipeOverviewRow formulaToSelect;

                // The row to select is chosen before removal when it lies after the selection,
                // because removal shifts indexes. With [A,B,C,D] and B and C selected, the index
                // is 2, so D is taken and then B and C are removed. With D selected, the index
                // equals Count-1, so D is removed first and the new last row, C, is selected.
                if (indexOfSelectedRecipe == this.Formulas.Count - 1)
                {
                    await RemoveIdsFromCollections(selectedItems.Select(x => x.Id));
                    formulaToSelect = Formulas.LastOrDefault()!;
                }
                else
                {
                   formulaToSelect = Formulas.ElementAtOrDefault(indexOfSelectedRecipe + 1) ?? Formulas.FirstOrDefault()!;
                   await RemoveIdsFromCollections(selectedItems.Select(x => x.Id));
                }

                // Removing rows invalidates the data used for optimization, so that project phase
                // is marked dirty before the parent view model is told.
                _viewModelHelper.ChangeManagement.ProjectPhase.MakeDirty(FormulaProjectPhase.DataForOptimization);

                await ParentViewModel.OnAfterFormulasRemoved();

                FormulasContext.SelectedItem = formulaToSelect;
            }
        }
    }

    /// <summary>
    /// Resets rows whose type is not inherited back to the Multiblend optimization type and clears
    /// their manual flag. Inherited rows keep their type.
    /// </summary>
    private async Task ResetType(NorrorelObservableCollection<RecipeMultiblendRecipeOverviewRow> selectedItems)
    {
        var itemsToReset = selectedItems
                          .Where(item => item.InheritedOptimizationType is false)
                          .ToList();


        if (itemsToReset.Any())
        {
            foreach (var recipe in itemsToReset)
            {
                recipe.OptimizationTypeName = BestmixMultiblendOptimizationType.Multiblend.Name;
                recipe.UserSetOptimizationType = false;
            }

            await AfterRowOptimizationTypeSet(itemsToReset.Select(x => x.FormulaTypedId).ToList(), BestmixMultiblendOptimizationType.Multiblend);
        }
    }

    /// <summary>
    /// Uses the same condition as ResetType, so the action is enabled only when at least one
    /// selected row would change.
    /// </summary>
    private static bool CanResetType(NorrorelObservableCollection<RecipeMultiblendRecipeOverviewRow> selectedItems) =>
        selectedItems.Any(item => item.InheritedOptimizationType is false);
}

/*
 * Handles the formula grid's row actions and opens the optimization parametrics wizard for the
 * selected multiblend formula. Removing recipes runs a shared function first and then prunes the
 * local Formulas list and its overview dictionary. Edits and refreshes reload the detail control
 * under a busy indicator. The wizard path first checks the selected row and which detail tab is
 * active, then applies local checks by argument type. A second overload validates on the server,
 * builds one shared state object for both wizard pages and shows the wizard with per-recipe window
 * settings.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dialogs;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Multiblend.Optimization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed partial class RecipeMultiblendFormulasViewModel
    : EditViewModelPartBase<RecipeMultiblend>
{
    private async Task RemoveIdsFromCollections(IEnumerable<int> ids)
    {
        // The ids are materialized once because they are used both in the shared-function argument
        // and in a Contains check for every formula row.
        var idsToRemove = ids.ToList();

        var arg = new RecipeMultiblendRemoveRecipesArg(idsToRemove, _viewModelHelper.CurrentDimensionId);
        // The server-side removal is awaited before any local change, so if it throws, Formulas
        // and the overview dictionary keep their current contents.
        await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendRemoveRecipes, arg);

        Formulas.RemoveAll(x => idsToRemove.Contains(x.Id));
        // The overview dictionary is rebuilt from the pruned list so later lookups do not find
        // removed rows.
        _viewModelHelper.SetOverviewRowsDict(Formulas);
    }

    private async Task EditMainFormula(RecipeMultiblendRecipeOverviewRow recipeRow)
    {
        // The id is null when no nutrient selection table is chosen on the analysis control.
        var nutrientSelectionTableId = SelectedFormulaControl.FormulaDetailViewModel.FormulaAnalysisControl.NutrientSelectionTable?.Id;
        await _viewModelHelper.EditMainFormula(this, FormulasContext, recipeRow, nutrientSelectionTableId);

        // After an edit the row is flagged Modified and the detail view is reloaded, so it shows
        // the edited formula with the current editability.
        recipeRow.SetVisualOptimizationStatus(MultiblendFormulaVisualOptimizationStatus.Modified);
        await SelectedFormulaChanged(recipeRow);
    }

    private async void OnEditIncludedRecipeRequested(object sender, EditIncludedRecipeRequestEventArgs e)
    {
        var mainRecipeRow = FormulasContext.SelectedItem;
        // Only requests for the currently selected main recipe are handled; with nothing selected
        // the null id never matches, so the request is ignored.
        if (mainRecipeRow?.Id == e.MainRecipeId)
        {
            await EditSubRecipe(mainRecipeRow, e.IncludedRecipeId);
        }
    }

    private void EmptyGridStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
        // While the manager holds its state, filter changes leave the shown empty state unchanged.
        if (ctx.EmptyStatesManager.HoldCurrentState)
        {
            return;
        }

        // A dimension filter id of -1 gives NoResults; any other id gives Empty.
        if (SelectedDimensionForFilterId == -1)
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
        }
        else
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
        }
    }

    public Task OnAfterNutrientSelectionTableSelected(ListNutrientSelectionTable nutrientSelectionTable)
    {
        return SelectedFormulaControl.OnAfterNutrientSelectionTableSelected(nutrientSelectionTable);
    }

    private async Task SelectedFormulaChanged(RecipeMultiblendRecipeOverviewRow row)
    {
        using (new BusyIndicator(this, FormulasContext))
        {
            // Editability is worked out for each row before the detail control loads it, and the
            // using block disposes the indicator even if loading throws.
            var canEdit = _viewModelHelper.CanEditMainFormula(row);
            await SelectedFormulaControl.SelectedFormulaChanged(row, canEdit);
        }
    }

    public void ClearSensitivity()
    {
        using (new BusyIndicator(this, FormulasContext))
        {
            SelectedFormulaControl.ClearSensitivity();
        }
    }

    public void ClearPreviousSolution()
    {
        using (new BusyIndicator(this, FormulasContext))
        {
            SelectedFormulaControl.ClearPreviousSolution();
        }
    }

    private void OnMainFormulaCompositionRowChanged(
        NorrorelTypedId mainFormulaTypedId,
        FormulaChanges formulaChanges)
    {
        // Only the recipe id is used to mark the main formula dirty in change management; the
        // domain type name is dropped.
        _viewModelHelper.ChangeManagement.RecipeChanges.MakeDirty(mainFormulaTypedId.Id, formulaChanges);
    }

    public async Task ShowOptimizationParametricsWizard(RecipeMultiblendViewModelHelper viewModelHelper)
    {
        // Checks run in a fixed order and the first failure shows its own message and stops: no
        // selected row, row not optimizable, no argument from the active tab, type-specific
        // validation, then the argument's Use flag.
        var row = FormulasContext.SelectedItem;
        RecipeMultiblendShowLocalConstraintsOptimizationParametricsWizardArg parametricsArg = null; 
        if (row is null)
        {
            DialogProvider.ShowMessageBox(
                this,
                BestmixToken.MsgBox_Multiblend_OptimizationParametricsNotPossibleForThisField,
                BestmixToken.MsgBox_OptimizationParametrics,
                MsgBoxButton.OK,
                MsgBoxImage.Warning);

            return;
        }

        // A row is blocked when it is unused, is of Production type, or falls below the minimum
        // forecast under the Ignore action. Example: MinimumForecast set, action Ignore,
        // VisualMinimumForecast 100, row forecast 80 is blocked; with a null row forecast that
        // clause does not block.
        if (!(row.Use && row.OptimizationTypeName != BestmixMultiblendOptimizationType.Production.Name)
            || (Entity.MinimumForecast is not null
                && Entity.MinimumForecastActionName == BestmixMinimumForecastActionType.Ignore.Name
                && row.Forecast is not null && row.Forecast.Value < Entity.VisualMinimumForecast))
        {
            DialogProvider.ShowMessageBox(
                this,
                BestmixToken.MsgBox_OptimizationParametricsNotPossibleBecauseRecipeIsNotOptimizable,
                BestmixToken.MsgBox_OptimizationParametrics,
                MsgBoxButton.OK,
                MsgBoxImage.Warning);
        }
        else
        {
            // Tabs are tried in the order composition, consolidated composition, analysis, and
            // only the first active one supplies the argument; with none active, parametricsArg
            // stays null.
            if (SelectedFormulaControl.FormulaDetailViewModel.FormulaCompositionControl.IsActive)
            {
                SelectedFormulaControl.FormulaDetailViewModel.DetailController.TryGetValidParametericsArgForCompositionTab(out parametricsArg);
            }
            else if (SelectedFormulaControl.FormulaDetailViewModel.FormulaConsolidatedCompositionControl.IsActive)
            {
                SelectedFormulaControl.FormulaDetailViewModel.DetailController.TryGetValidParametericsArgForConsolidatedCompositionTab(out parametricsArg);
            }
            else if (SelectedFormulaControl.FormulaDetailViewModel.FormulaAnalysisControl.IsActive)
            {
                SelectedFormulaControl.FormulaDetailViewModel.DetailController.TryGetValidParametericsArgForAnalysisTab(out parametricsArg);
            }

            if (parametricsArg is null)
            {
                DialogProvider.ShowMessageBox(
                    this,
                    BestmixToken.MsgBox_Multiblend_OptimizationParametricsNotPossibleForThisField,
                    BestmixToken.MsgBox_OptimizationParametrics,
                    MsgBoxButton.OK,
                    MsgBoxImage.Warning);
            }
            else if (parametricsArg is RecipeMultiblendShowLocalMaterialConstraintsOptimizationParametricsWizardArg localConstraintsWizardArg
                     && !TryValidate(localConstraintsWizardArg, out var localConstraintsTokenToDisplay))
            {
                DialogProvider.ShowMessageBox(
                    this,
                    localConstraintsTokenToDisplay,
                    BestmixToken.MsgBox_OptimizationParametrics,
                    MsgBoxButton.OK,
                    MsgBoxImage.Warning);
            }
            else if (parametricsArg is RecipeMultiblendShowLocalConsolidatedConstraintsOptimizationParametricsWizardArg localConsolidatedConstraintsWizardArg
                     && !TryValidate(localConsolidatedConstraintsWizardArg, out var localConsolidatedConstraintsTokenToDisplay))
            {
                DialogProvider.ShowMessageBox(
                    this,
                    localConsolidatedConstraintsTokenToDisplay,
                    BestmixToken.MsgBox_OptimizationParametrics,
                    MsgBoxButton.OK,
                    MsgBoxImage.Warning);
            }
            else if (!parametricsArg.Use)
            {
                // Material arguments name a material in the message and all other arguments name a
                // nutrient, lowercased with the UI language's capitalization rules.
                var nutrientOrMaterial = parametricsArg is RecipeMultiblendShowLocalMaterialConstraintsOptimizationParametricsWizardArg ? BestmixToken.UiLabel_Material : BestmixToken.UiLabel_Nutrient;
                DialogProvider.ShowMessageBox(
                    this,
                    BestmixToken.MsgBox_OptimizationParametricsNotPossibleBecauseItIsNotInUse.WithParams(nutrientOrMaterial.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                    BestmixToken.MsgBox_OptimizationParametrics,
                    MsgBoxButton.OK,
                    MsgBoxImage.Warning);
            }
            else
            {
                await ShowOptimizationParametricsWizard(viewModelHelper, parametricsArg);
            }
        }
    }

    public async Task ShowOptimizationParametricsWizard(RecipeMultiblendViewModelHelper viewModelHelper, RecipeMultiblendShowOptimizationParametricsWizardArg wizardArg)
    {
        // Validate
        var validationArg = new RecipeMultiblendOptimizationParametricsWizardValidationArg(wizardArg.CurrentValue, wizardArg.ParametricsTarget);
        // The server check gets only the current value and the parametrics target; the JSON result
        // is deserialized into the validation result that later feeds the shared state.
        var functionResponse = await viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendOptimizationParametricsWizardValidation, validationArg);
        var validationResult = functionResponse.Result.Json.FromJson<RecipeMultiblendOptimizationParametricsWizardValidationResult>();

        // The wizard opens only when the project optimization status is optimal; otherwise a
        // warning is shown and nothing more is built.
        if (validationResult.ProjectOptimizationStatusIsOptimal == false)
        {
            DialogProvider.ShowMessageBox(
                this,
                BestmixToken.MsgBox_Multiblend_OptimizationParametricsOnlyPossibleWhenOptimal,
                BestmixToken.MsgBox_OptimizationParametrics,
                MsgBoxButton.OK,
                MsgBoxImage.Warning);
            return;
        }

        // Create context
        var siteCode = wizardArg.Site;
        var customer = wizardArg.Customer;

        ListSite site = null;
        // The site is looked up in the list cache only when a site filter is set; with -1 the
        // optimization page gets a null site.
        if (SelectedSiteForFilterId != -1)
        {
            site = ApiClient.ListObjectCache.Get<ListSite>(SelectedSiteForFilterId, true);
        }

        // One shared state instance goes to both pages, so the input page and the optimization
        // page work on the same data.
        SharedBlendOptimizationParametrics sharedState = GetSharedState(viewModelHelper, wizardArg, validationResult);

        var wizardPageViewModelList = new List<IWizardPageViewModel>
                                      {
                                          new InputViewModel(sharedState),
                                          new ParametricsOptimizationViewModel(sharedState, site)
                                      };

        var mainRecipeTypedId = Entity.GetTemplateTypedId();
        // The title adds the argument text, site, customer and column header through
        // CreateDynamicTokenPart.
        var wizardSettings = new WizardSettings(
            BestmixToken.UILabel_ParametricsOn.WithParams(CreateDynamicTokenPart(wizardArg, siteCode, customer)),
            BestmixImage.OptimizationParametrics,
            UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                UserSettingKey.GetOrCreateKeyForParametricsWizard(BestmixParametricsType.Optimization.Name, mainRecipeTypedId.DomainTypeName, mainRecipeTypedId.Id),
                1400d,
                800d),
            UserSettingKey.WizardProgressBarIsCollapsed);

        var wizardContext = new WizardContext(wizardPageViewModelList, wizardSettings);

        // Show Wizard
        await DialogProvider.ShowWizard(wizardContext, this, true);
    }

    /// <summary>
    /// Solver options come from the helper's entity, project template and application settings, and
    /// feed an optimize argument that uses the singleblend linear solver name and Standard
    /// optimization type. The shared state subclass is chosen by the argument's runtime type.
    /// </summary>
    private SharedBlendOptimizationParametrics GetSharedState(RecipeMultiblendViewModelHelper viewModelHelper, RecipeMultiblendShowOptimizationParametricsWizardArg wizardArg, RecipeMultiblendOptimizationParametricsWizardValidationResult validationResult)
    {
        var applicationSettings = new ApplicationSettings(ClientContext);
        var solverOptions = SolverHelper.GetSolverOptions(_viewModelHelper.Entity, _viewModelHelper.ProjectTemplate, applicationSettings);
        var optimizeArg = MultiblendSolverHelper.GetRecipeMultiblendOptimizeArg(applicationSettings.SingleblendLinearSolverName, Entity.IsBatchProject, OptimizationType.Standard, solverOptions);

        if (wizardArg is RecipeMultiblendShowLocalMaterialConstraintsOptimizationParametricsWizardArg localMaterialConstraintsArg)
        {
            return new SharedLocalBlendOptimizationParametricsMaterialConstraints(
                viewModelHelper,
                localMaterialConstraintsArg,
                validationResult,
                optimizeArg,
                true);
        }

        if (wizardArg is RecipeMultiblendShowLocalNutrientConstraintsOptimizationParametricsWizardArg localNutrientConstraintsArg)
        {
            return new SharedLocalBlendOptimizationParametricsNutrientsConstraints(
                viewModelHelper,
                localNutrientConstraintsArg,
                validationResult,
                optimizeArg,
                true);
        }

        // Any argument that is neither a material nor a nutrient constraint argument is cast to
        // the consolidated type, so passing another type throws InvalidCastException.
        return new SharedLocalBlendOptimizationParametricsConsolidatedConstraints(
            viewModelHelper,
            (RecipeMultiblendShowLocalConsolidatedConstraintsOptimizationParametricsWizardArg)wizardArg,
            validationResult,
            optimizeArg,
            true);
    }

    /// <summary>
    /// Builds the variable part of the wizard title from the argument's string form. Site and
    /// customer are added only when they are not null or empty and the argument is not a nutrient
    /// constraint argument. Example: argument text X, site S1, empty customer and a material
    /// argument give "X - &lt;Site label&gt; S1 (&lt;column header&gt;)".
    /// </summary>
    private static string CreateDynamicTokenPart(RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg, string site, string customer)
    {
        var sb = new StringBuilder();
        sb.Append($"{parametricsArg}");

        if (parametricsArg is not RecipeMultiblendShowLocalNutrientConstraintsOptimizationParametricsWizardArg)
        {
            if (site.IsNotNullOrEmpty())
            {
                sb.Append($" - {BestmixToken.Field_Site.TokenTranslatedValue} {site}");
            }

            if (customer.IsNotNullOrEmpty())
            {
                sb.Append($" - {BestmixToken.Field_Customer.TokenTranslatedValue} {customer}");
            }
        }

        // The translated column header is always appended last in parentheses, whatever the
        // argument type.
        sb.Append($" ({parametricsArg.ColumnHeaderToken.TokenTranslatedValue})");
        return sb.ToString();
    }

    /// <summary>
    /// Checks run in priority order and only the first match sets the token: product-only material,
    /// then fixed or main-fixed (both reported as sub-recipes), then enzyme. When none applies it
    /// returns true with a null token.
    /// </summary>
    private bool TryValidate(RecipeMultiblendShowLocalMaterialConstraintsOptimizationParametricsWizardArg localConstraintsWizardArg, out NorrorelTranslateToken errorToken)
    {
        var isValid = true;
        errorToken = null;

        if (localConstraintsWizardArg.IsProductOnlyMaterial)
        {
            errorToken = BestmixToken.MsgBox_OptimizationParametricsNotPossibleOnProducts;
            isValid = false;
        }
        else if (localConstraintsWizardArg.IsFixed || localConstraintsWizardArg.IsMainFixed)
        {
            errorToken = BestmixToken.MsgBox_OptimizationParametricsNotPossibleSubRecipes;
            isValid = false;
        }
        else if (localConstraintsWizardArg.IsEnzyme)
        {
            errorToken = BestmixToken.MsgBox_OptimizationParametricsNotPossibleForEnzymes;
            isValid = false;
        }

        return isValid;
    }

    /// <summary>
    /// For consolidated constraints, enzymes are the only rejected case; otherwise it returns true
    /// with a null token.
    /// </summary>
    private bool TryValidate(RecipeMultiblendShowLocalConsolidatedConstraintsOptimizationParametricsWizardArg localConsolidatedConstraintsWizardArg, out NorrorelTranslateToken errorToken)
    {
        var isValid = true;
        errorToken = null;

        if (localConsolidatedConstraintsWizardArg.IsEnzyme)
        {
            errorToken = BestmixToken.MsgBox_OptimizationParametricsNotPossibleForEnzymes;
            isValid = false;
        }

        return isValid;
    }

    /// <summary>
    /// Each id is marked through SetModifiedRowOptimizationStatus in list order; an empty list does
    /// nothing.
    /// </summary>
    public void SetOptimizationStatus(List<NorrorelTypedId> recipeTypeIds)
    {
        foreach (var recipeTypedId in recipeTypeIds)
        {
            SetModifiedRowOptimizationStatus(recipeTypedId);
        }
    }

    public async Task RefreshSelectedFormula()
    {
        // Reloads the detail view for whatever row the grid currently has selected, using the same
        // busy-indicator path as a selection change.
        await SelectedFormulaChanged(FormulasContext.SelectedItem);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Bestmix.Frontend.ViewModels.Main.Products;
using Bestmix.Frontend.ViewModels.Reporting;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Calnobex.Exess.Services;
using Bestmix.Domain.DomainObjects;




namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public abstract partial class FormulaEditViewModel<TFormula> :
    EditViewModelBase<TFormula>,
    IFormulaEditViewModel,
    ISharedFormula,
    IFormulaCompositionViewModelConductor<TFormula>,
    Caliburn.Micro.IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
    where TFormula : Formula
{
    /// <summary>
    /// These are the grid field names, for both composition and analysis grids, that are treated as
    /// parameterizable: min, max, lower and upper limits, plus price on the composition grid only.
    /// </summary>
    private static readonly ISet<string> ParameterizableFields = new HashSet<string>
        { 
            GridFieldKeys.FormulaCompositionGridFieldKey.Min.Name,
            GridFieldKeys.FormulaCompositionGridFieldKey.Max.Name,
            GridFieldKeys.FormulaCompositionGridFieldKey.LowerLimit.Name,
            GridFieldKeys.FormulaCompositionGridFieldKey.UpperLimit.Name,
            GridFieldKeys.FormulaCompositionGridFieldKey.Price.Name,

            GridFieldKeys.FormulaAnalysisGridFieldKey.Min.Name,
            GridFieldKeys.FormulaAnalysisGridFieldKey.Max.Name,
            GridFieldKeys.FormulaAnalysisGridFieldKey.LowerLimit.Name,
            GridFieldKeys.FormulaAnalysisGridFieldKey.UpperLimit.Name,
        };

    /// <summary>
    /// This loop keeps showing the add-ingredient dialog while it returns false or true. A true
    /// result on a linked recipe returns at once. A null result runs the create-and-save path once,
    /// and the loop then ends with false because result is still null.
    /// </summary>
    protected async Task<bool> OpenSaveAsIngredientModalScreen(Func<Task> saveAsExistingIngredient,
        Func<bool, bool, Task> saveAsNewIngredient, NorrorelTranslateToken displayToken)
    {
        // This scope is created here and destroyed in the finally block, so every exit path,
        // including an early return or an exception, releases it.
        await MainQueryScopeFactory.CreateAsync();
        try
        {
            var formulaObject = (RecipeBase)Entity;

            var ingredient = new Ingredient();

            var viewModel = new SaveAsIngredientModalViewModel<Ingredient>();

            await viewModel.LazyInit(MainQueryScope, MainUserSession, MainCache, ingredient);

            viewModel.HeaderFormContext.SuppressLabelToOneWayTranslations = false;
            viewModel.HeaderFormContext.RegularLabelCount = 12;
            viewModel.ViewModelConfiguration.DisplayToken = NorrorelTranslateToken.Add_ingredient;

            // This counts ingredients added through the null-result path. It chooses which comment
            // text the dialog header shows on the next pass.
            var amountAdded = 0;

            bool? result;
            bool overrideParams = false;
            var usesAutomaticNutritionalData = false;
            var parameterizationReadOnly = true;
            var ignoreExistingIngredientOwner = false;

            do
            {
                viewModel.HeaderFormContext.AddReplaceValue(NorrorelTranslateToken.Comment,
                    NorrorelTranslateToken.Ingredient_will_be_added_to_the_following_recipe_alt_formula_,
                    WorkingSet.GetByName(NorrorelWorkingDatasetKey.ItemTypeFamily, formulaObject.ItemTypeId.ToString()),
                    formulaObject.Name);

                // With 0 added, only the base comment above applies. With 1 or more, the comment
                // is replaced and shows amountAdded + 1. For example, after two additions the
                // header reads as the third ingredient.
                switch (amountAdded)
                {
                    case 1:
                        viewModel.HeaderFormContext.AddReplaceValue(NorrorelTranslateToken.Comment,
                            NorrorelTranslateToken.Ingredient_will_be_added_to_the_following_recipe_alt_formula__Ingredient_count_, (amountAdded + 1));
                        break;
                    case >1:
                        viewModel.HeaderFormContext.AddReplaceValue(NorrorelTranslateToken.Comment,
                            NorrorelTranslateToken._alt_ingredients_already_added_to_the_following_recipe_alt_formula__Ingredient_count_, amountAdded + 1);
                        break;
                }

                // The dialog is run and waited on inside Task.Run, so the blocking Wait happens on
                // a pool thread and not on the caller's thread.
                result = await Task.Run< bool? >(() => {
                    var task = viewModel.HeaderFormContext.HandleAsyncWith<Ingredient, ViewModelBase<Ingredient, MainQueryScopeBase>>(viewModel,
                        ingredient,
                        DataEditorMode.NorrorelEditor,
                        DataOperation.Add,
                        displayToken, ignoreExistingIngredientOwner);
                    task.Wait();
                    return task.Result;
                });
                // A true result only saves as existing on a linked recipe. Recipe and Component
                // save as new without leaving the loop.
                if (result == true)
                {
                    // Ingredient added.
                    if(Entity is Formula { IsLinkedRecipe: true })
                    {
                        await saveAsExistingIngredient();
                        ViewModelHelper.Refresh(PriceAnalysisConstraintsViewModel);
                        return true;
                    } 
                    else if(Entity is Recipe)
                    {
                        // The first flag is parameterization read-only; the second says the
                        // ingredient is a component. Here both are false for a recipe.
                        await saveAsNewIngredient(false, false);
                    }
                    else if (Entity is Component)
                    {
                        await saveAsNewIngredient(false, true);
                    }
                }
                else if (result == null)
                {
                    // The override and nutrition flags are read only for an unowned or own-firm
                    // ingredient. Otherwise they keep their defaults of false, false and read-only
                    // true.
                    if (ingredient.OwnerId is null || ingredient.OwnerId == CachedSettings.OwnFirmId)
                    {
                        overrideParams = viewModel.HeaderFormContext.GetDynamicLookupValue(NorrorelTranslateToken.Override_analytical_parameterisation__and_limits_);
                        usesAutomaticNutritionalData = viewModel.HeaderFormContext.GetDynamicLookupValue(NorrorelTranslateToken.Always_use_current_analytical_data_for_this_ingredient);
                        // Parameterization is read-only when no own firm is set, or when that
                        // firm's owner properties hold any true value in BoolValue1.
                        parameterizationReadOnly = !CachedSettings.OwnFirmId.HasValue || NorrorelCollections.Arrays.Contains(WorkingSet.GetByName(NorrorelWorkingDatasetKey.ProductOwnerProperties, CachedSettings.OwnFirmId.Value.ToString()).BoolValue1, true);
                    }
                    // A null id means the ingredient was not created, and the existing-ingredient
                    // lookup below handles that case.
                    var ingredientId = await Task.Run(() => NorrorelClient.Call<IIngredientExchange, int?>(x => x.CreateCustomerIngredient(ingredient.GetExchangeModel(), overrideParams, usesAutomaticNutritionalData
                    ), ApiAccess.CreateFromMainQueryScope(MainQueryScope)));

                    if(!ingredientId.HasValue)
                    {
                        var response = NorrorelClient.GetDocumentSnapshot<IIngredientExchange, IEnumerable<FunctionDialog>>(x => x.ApiIngredientExistsDialog(ingredient.Name, null), ApiAccess.CreateFromMainQueryScope(MainQueryScope), null);
                        var viewModelCompare = new ContinueIngredientSearchViewModel();

                        var dialog = response.ToModalDialog(viewModelCompare);
                        dialog.SetTranslationTokens(NorrorelTranslateToken.The_ingredient_already_exists__do_you_want_to_use_that_ingredient_instead_, NorrorelTranslateToken.Ingredient_already_exists, buttons: NorrorelButtonProperty.Yes | NorrorelButtonProperty.Cancel);

                        // An empty lookup response ends the method with false, with no dialog and
                        // no save.
                        if (response.Count > 0)
                            ShowDialog("MainQueryScope", dialog);
                        else
                            return false;

                        // If the user declines the existing ingredient, result stays null and
                        // ingredientId stays null. Nothing is saved and the loop ends.
                        if (!viewModelCompare.Success)
                        {
                            result = null;
                        }
                        else
                        {
                            // Only the first matching row is used, for both the id and the domain
                            // object passed on to the save.
                            ingredientId = viewModelCompare.Rows[0].IngredientId;
                            ingredient = viewModelCompare.Rows[0].DomainObject;
                        }
                        
                    }

                    if (ingredientId != null)
                    {
                        // Ingredient added.
                        await saveAsNewIngredient(parameterizationReadOnly, ingredient.Type == IngredientTypeKey.Component);

                        amountAdded++;

                        // An open result-parameters window is refreshed so it reflects the newly
                        // added ingredient.
                        if (_resultParametersWindow != null)
                        {
                            var inputData = await CreateInputResultParametersForDialog();
                            _resultParametersWindow.Refresh(Entity, inputData);
                        }
                    }
                    
                    // The header form data is cleared so the next dialog pass starts empty.
                    viewModel.HeaderFormContext.Data.Clear();
                }
            } while (result != null);

            ReportProgress("Add ingredient cancelled.");
            // Ingredient aborted.
            return false;
        }
        finally
        {
            MainQueryScopeFactory.Destroy();
        }
    }

    public override async Task OnAfterEntityRefreshed()
    {
        // The infeasible-constraints dialog is closed before the base refresh, so it does not stay
        // open showing results from before the refresh.
        await CloseFormulaInfeasibleConstraintsDialogViewModel();

        await base.OnAfterEntityRefreshed();
        if (_resultParametersWindow != null)
        {
            var inputData = await CreateInputResultParametersForDialog();
            _resultParametersWindow.Refresh(Entity, inputData);
        }
    }

    public virtual void FormulaChanged()
    {
    }

    private async Task RefreshItemPriceAndDosage(object x)
    {
        var pricelist = x as IHasId;
        // Nothing changes when the selected pricelist already matches. A null selection compares
        // as a null id, so clearing an already cleared pricelist is also skipped.
        if(Entity is Ration ration && ration.ConcentrateIngredientPricelistId == pricelist?.Id)
        {
            return;
        }

        // A null pricelist passes a null id, which clears the concentrate pricelist.
        var arguments = new FunctionArgument().WithInt(pricelist?.Id);
        await ExecuteSharedFunction(SharedFunction.RationSetConcentrateIngredientPricelist, Entity, arguments);
        RefreshPriceComparisonData();
    }

    private async Task RefreshFormulaPrice(object x)
    {
        var pricelist = x as IHasId;
        // The formula pricelist is skipped when unchanged, which also avoids the after-edit
        // refresh.
        if (Entity.IngredientPricelistId == pricelist?.Id)
            return;

        // The automatic financial equation flag is passed along so the shared function can decide
        // whether to rerun it.
        var argument = new FunctionArgument().WithInt(pricelist?.Id).WithBool(AutomaticRunFinancialEquation);
        await ExecuteSharedFunction(SharedFunction.FormulaSetIngredientPricelist, Entity, argument);
        await OnAfterPricelistEdited();
    }

    public override async Task OnDeactivated(bool close)
    {
        // The infeasible-constraints dialog is closed before the base deactivation, whether or not
        // the screen is closing.
        await CloseFormulaInfeasibleConstraintsDialogViewModel();

        await base.OnDeactivated(close);
    }

    public Task HandleAsync(RecipeSwingHelper.SwingUseConstraintsChanged message, CancellationToken cancellationToken)
    {
        // Messages for other recipes are ignored, because each open recipe screen receives the
        // same event.
        if (Entity is Recipe entity && entity.Id == message.RecipeId)
        {
            NotifyOfPropertyChange(() => OptimizeImage);
            NotifyOfPropertyChange(() => OptimizeToken);
            NotifyOfPropertyChange(() => OptimizeWithCostConstraintsToken);
        }


        return Task.CompletedTask;
    }

    protected virtual Task ShowAuditTrail()
    { return Task.CompletedTask; }

    protected virtual Task ShowFormulaSelections()
    { return Task.CompletedTask; }
}

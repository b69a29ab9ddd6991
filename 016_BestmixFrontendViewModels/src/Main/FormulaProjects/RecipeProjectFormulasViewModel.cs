/*
 * Builds the recipe flavour of a formula project's formula list, with its "add" plus button. Two
 * editing flags come from recipe function permissions. The plus button opens a searchable flyout
 * that loads every list recipe through the API client, sorts them, and filters them to fitting
 * recipes. On selection the handler first takes locks when they are needed, then runs the server
 * function that adds the formulas, and only after that adds the recipes to the project locally. A
 * cancelled lock stops before the server call, so nothing is added.
 */
using System.Linq;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects;

/// <summary>
///     Projektformel Viewmodel für Rezepte
/// </summary>
[UseViewFrom(typeof(FormulaProjectFormulasViewModel<,,,,>))]
public sealed class RecipeProjectFormulasViewModel : FormulaProjectFormulasViewModel<RecipeProject, RecipeProjectTemplate, Recipe, RecipeTemplate, ListRecipe>
{
    #region Method Overrides

    /// <summary>
    /// Gibt an, ob die Funktion zum Bearbeiten von Ober- und Untergrenzen in der Rezeptstückliste bzw. der
    /// Versorgungsmatrix aktiviert ist.
    /// </summary>
    protected override bool HasFunctionManageLowerAndUpperLimits => this.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits);

    /// <summary>
    /// Gibt an, ob die Funktion zum Bearbeiten von Nährstoff-Vorgabewerten in der Versorgungsmatrix
    /// aktiviert ist.
    /// </summary>
    protected override bool HasFunctionManageNutrientTargets => this.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageNutrientTargets);

    #endregion

    #region Construction

    /// <summary>
    ///     Konstruktor.
    /// </summary>
    public RecipeProjectFormulasViewModel(FormulaProjectEditController controller) : base(controller)
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Builds the plus menu item once and wires the selection handler to the flyout view model
    /// created here, so each call gives a separate flyout with its own subscription.
    /// </summary>
    protected override NorrorelMenuItem CreatePlusButton()
    {
        var domainType = BestmixDomainType.Recipe;
        // The recipe domain type's translated name is lowercased according to the UI language's
        // capitalization rule and inserted as the parameter of the "add" label.
        var menuItemText = BestmixToken.UILabel_Add.WithParams(domainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
        // The loader is a delegate, so the API request runs when the flyout asks for items, not
        // while the button is built.
        var selectionItemsViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<FormulaListRecipeWrapper>(async () => await GetFormulaListRecipeWrappers());
        selectionItemsViewModel.Filter = CreateSelectFilter();

        async void OnEntitySelected(object? sender, EntitiesSelectedEventArgs args)
        {
            // Ids are turned into recipe-typed ids because the lock strategy works on typed ids,
            // while the server function below takes plain integers.
            var convertedList = args.Entities.Select(x => NorrorelTypedId.Create(domainType, x.Id)).ToList();

            if (EntityLockHelper.ShouldLockEntities(Entity, Permissions, IsViewMode))
            {
                var result = await Controller.ProjectEditLockStrategy.TryGetLocksOnFormulaAddingToProject(Entity, convertedList, this);
                // A cancel result returns before the server call, so neither the project on the
                // server nor the local project changes.
                if (result == Common.MultiUserDataControl.LockResult.CancelCurrentAction)
                {
                    return;
                }
            }

            await ExecuteFunction(ApiFunction.ProjectAddFormulas, Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));

            // The cast holds because the flyout was created for FormulaListRecipeWrapper items.
            await AddFormulasToProject(args.Entities.Cast<FormulaListRecipeWrapper>().Select(w => w.Recipe));
        }

        selectionItemsViewModel.EntitiesSelected += OnEntitySelected;

        var formulateMenuItem = NorrorelPlusButtonBuilder
            .Create(menuItemText, selectionItemsViewModel);

        return formulateMenuItem;
    }

    private NorrorelFilter<FormulaListRecipeWrapper> CreateSelectFilter()
    {
        // Customer Filter
        var customerFilter = new NorrorelFilter<FormulaListRecipeWrapper>(x => x.CustomerId, NorrorelFilterOperator.Equal, Entity.CustomerId);

        // Concentrate Filter
        var recipeFilter = new NorrorelFilter<FormulaListRecipeWrapper>(x => x.Recipe.FormulateAsConcentrate, NorrorelFilterOperator.Equal, false);

        // Wenn ein Rezept ein Konzentrat ist, darf es nicht verwendet werden.
        var result = new NorrorelFilter<FormulaListRecipeWrapper>(NorrorelBooleanOperator.And, customerFilter, recipeFilter);

        // Without the ignore-blocked permission, a third condition is joined with And, so blocked
        // recipes are also hidden.
        if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
        {
            result.AddFilterField(NorrorelBooleanOperator.And, x => x.Recipe.BlockedRecipe, NorrorelFilterOperator.Equal, false);
        }

        return result;
    }

    /// <summary>
    /// Sort order example: a wrapper with CustomerId 5 comes before one with -1, because true sorts
    /// first when descending. Among equals, a recipe on the selected filter site comes first,
    /// because false sorts first when ascending. Ties then go by site description and finally by
    /// code.
    /// </summary>
    private async Task<List<FormulaListRecipeWrapper>> GetFormulaListRecipeWrappers()
    {
        var listRecipes = (await ApiClient.GetListObjects<ListRecipe>());

        return listRecipes
            .Select(r => new FormulaListRecipeWrapper(r.Id, BestmixToken.Field_Available.TokenTranslatedValue))
            .OrderByDescending(x => x.CustomerId != -1)
            .ThenBy(x => x.SiteId != SelectedSiteForFilterId).ThenBy(x => x.Site.DescriptionOrNoDescription).ThenBy(x => x.Code).ToList();
    }

    #endregion
}

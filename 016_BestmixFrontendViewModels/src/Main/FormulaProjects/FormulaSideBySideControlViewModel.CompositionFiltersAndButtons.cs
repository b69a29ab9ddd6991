/*
 * Builds the filter dropdown and toolbar buttons for the side-by-side composition grid, and
 * handles adding materials to the compared formulas. The dropdown holds a material-view group and
 * an availability group. Each edit stores the chosen name, refreshes the filter button and
 * rebuilds the grid's fixed filter in ApplyCompositionFilters, which also applies the site
 * restriction in _formulaSiteIdForFilter. The plus button offers one search flyout per material
 * kind the user may add. A selection calls the SideBySideAddMaterials API function, flags the
 * formula working copies as changed and resets the side-by-side reference. The ingredient flyout
 * reads the list cached by SetIngredientsWithOverlays instead of loading it itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.FormulaProjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    public partial class FormulaSideBySideControlViewModel : ViewModelBase, IFormulaSideBySideControlViewModel, IHasNutrientSelectionTable
    {
        /// <summary>
        /// Creates the dropdown context at most once, so later calls keep the user's current
        /// selections instead of starting over.
        /// </summary>
        private void CreateAndSetCompositionFilterContext()
        {
            if (CompositionFilterDropdownContext != null)
            {
                return;
            }
            var filterContext = new NorrorelFilterDropdownContext();
            // Material-view group: its initial value comes from MaterialViewName, and
            // OnCompositionViewFilterFieldEdited handles its changes.
            filterContext.AddEnumFilterCheckFieldsOr(
                BestmixRecipeFilterMaterials.GetAll(),
                BestmixRecipeFilterMaterials.GetByName(MaterialViewName),
                BestmixToken.UiLabel_FormulaMaterialView,
                OnCompositionViewFilterFieldEdited);

            // Availability group: its initial value is fixed to All here, while the selected
            // values set further down use MaterialAvailabilityName.
            filterContext.AddEnumFilterCheckFieldsOr(
                BestmixFormulaViewAvailability.GetAll(),
                BestmixFormulaViewAvailability.All,
                BestmixToken.UiLabel_FormulaAvailabilityView,
                OnAvailabilityFilterFieldEdited);

            filterContext.DefaultFilterValues.Add(BestmixRecipeFilterMaterials.All);
            filterContext.DefaultFilterValues.Add(BestmixFormulaViewAvailability.All);

            // The two tokens are kept in properties because both edit handlers look up
            // SelectedFilterValues by these same keys; they must be set before the sets below are
            // added.
            MaterialViewToken = BestmixToken.UiLabel_FormulaMaterialView;
            MaterialAvailabilityToken = BestmixToken.UiLabel_FormulaAvailabilityView;

            // Each group's selection is a set with exactly one element, the current view or
            // availability name.
            filterContext.SelectedFilterValues.Add(MaterialViewToken, new HashSet<string>());
            filterContext.SelectedFilterValues.Add(MaterialAvailabilityToken, new HashSet<string>());
            filterContext.SelectedFilterValues[MaterialViewToken].Add(MaterialViewName);
            filterContext.SelectedFilterValues[MaterialAvailabilityToken].Add(MaterialAvailabilityName);

            CompositionFilterDropdownContext = filterContext;
        }

        /// <summary>
        /// Runs on a material-view change: it stores the name, saves it in user settings and puts
        /// it in the context as the only selected value. It then tells the filter button and
        /// rebuilds the grid filter.
        /// </summary>
        private async Task OnCompositionViewFilterFieldEdited(FilterArgs arg)
        {
            var filter = (string)arg.FilterFieldName;
            MaterialViewName = filter;
            UserSettingsService.Data.SetValueForKey(FormulaCompositionFilterSettingKey.Name, MaterialViewName);
            CompositionFilterDropdownContext.SelectedFilterValues[MaterialViewToken].Clear();
            CompositionFilterDropdownContext.SelectedFilterValues[MaterialViewToken].Add(MaterialViewName);

            // First() expects a filter button in CompositionButtons;
            // CreateAndSetCompositionButtons always adds one.
            CompositionButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
            ApplyCompositionFilters();

            // Awaits a completed task only so the method meets the async Task signature the
            // dropdown expects.
            await Task.FromResult(true);
        }

        /// <summary>
        /// Mirrors the material-view handler, but the availability choice is not written to user
        /// settings.
        /// </summary>
        private async Task OnAvailabilityFilterFieldEdited(FilterArgs arg)
        {
            var filter = (string)arg.FilterFieldName;
            MaterialAvailabilityName = filter;
            CompositionFilterDropdownContext.SelectedFilterValues[MaterialAvailabilityToken].Clear();
            CompositionFilterDropdownContext.SelectedFilterValues[MaterialAvailabilityToken].Add(MaterialAvailabilityName);

            CompositionButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
            ApplyCompositionFilters();

            await Task.FromResult(true);
        }

        /// <summary>
        /// Rebuilds the grid's fixed filter as the AND of the material, availability and site
        /// conditions, using the current names and _formulaSiteIdForFilter.
        /// </summary>
        private void ApplyCompositionFilters()
        {
            // With a site set, a row stays visible only if it is offered in a used formula from
            // that site. Example: site 3, formulas 10 (site 3) and 11 (site 5). A row offered in
            // {11} gets false, and a row offered in {10, 11} gets true.
            if (_formulaSiteIdForFilter != -1)
            {
                // Clears every flag first, so a row that matched an earlier site does not stay
                // visible.
                Entity.CompositionRows.ForEach(x => x.HasFormulasForSiteFilter = false);
                var formulaIdsForSite = Project.UsedFormulas.Where(x => x.Formula.SiteId == _formulaSiteIdForFilter).Select(x => x.Id).ToList();
                Entity.CompositionRows.ForEach(row =>
                {
                    if (formulaIdsForSite.Any(formulaId => row.OfferedIds.Contains(formulaId)))
                    {
                        row.HasFormulasForSiteFilter = true;
                    }
                });
            }
            else
            {
                // A value of -1 means no site restriction, so every row passes the site condition.
                Entity.CompositionRows.ForEach(x => x.HasFormulasForSiteFilter = true);
            }
            
            var siteFilter = new NorrorelFilter<SideBySideCompositionRow>(x => x.HasFormulasForSiteFilter, NorrorelFilterOperator.Equal, true);

            // For a material view other than InComposition or Rejected, this filter is left
            // without fields.
            var materialFilter = new NorrorelFilter<SideBySideCompositionRow>();
            if (MaterialViewName == BestmixRecipeFilterMaterials.InComposition.Name)
            {
                materialFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.InComposition, NorrorelFilterOperator.Equal, true);
            }
            else if (MaterialViewName == BestmixRecipeFilterMaterials.Rejected.Name)
            {
                materialFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Rejected, NorrorelFilterOperator.Equal, true);
            }
            
            // Only the Available choice adds a condition; any other availability name leaves this
            // filter empty.
            var availabilityFilter = new NorrorelFilter<SideBySideCompositionRow>();
            if (MaterialAvailabilityName == BestmixFormulaViewAvailability.Available.Name)
            {
                availabilityFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Available, NorrorelFilterOperator.Equal, true);
            }

            var fixedFilter = new NorrorelFilter<SideBySideCompositionRow>(NorrorelBooleanOperator.And, materialFilter, availabilityFilter, siteFilter);
            // Without a grid context the combined filter is discarded; the next call rebuilds it
            // from the same state.
            if (CompositionGridContext is not null)
            {
                CompositionGridContext.FixedFilter = fixedFilter;
            }
        }

        /// <summary>
        /// The filter context is created before the filter button because the button is built from
        /// it. Menu items come from the grid context and are null if that context does not exist
        /// yet.
        /// </summary>
        private void CreateAndSetCompositionButtons()
        {
            var ingredientsMenu = new NorrorelMenuButton(NorrorelTranslateToken.Button_Actions, NorrorelImage.Dots, null, () => true);
            ingredientsMenu.Items = CompositionGridContext?.ContextMenuItems;

            CreateAndSetCompositionFilterContext();
            var filterButton = new NorrorelMenuFilterButton(CompositionFilterDropdownContext);
            // Calls FilterEdited once on the new button's context, just as the edit handlers do
            // after each change.
            filterButton.Filtercontext.FilterEdited();

            var plusButton = CreatePlusButton();
            // The plus button comes first when present; otherwise only the filter button and the
            // actions menu are shown.
            CompositionButtons = plusButton is not null
                ? new NorrorelMenuItemCollection { plusButton, filterButton, ingredientsMenu }
                : new NorrorelMenuItemCollection { filterButton, ingredientsMenu };
        }
        
        /// <summary>
        /// Each builder returns null when the user lacks the matching permission. The list order
        /// sets the order of the flyouts, and the null entries are dropped.
        /// </summary>
        private ISelectModelsFromSearchableFlyoutViewModel[] CreateSearchableMaterialsFlyoutViewModels()
        {
            var viewModels = new List<ISelectModelsFromSearchableFlyoutViewModel>
            {
                CreateSelectIngredientsViewModel(),
                CreateSelectRecipesViewModel(),
                CreateSelectProductMastersFromFlyoutViewModel(),
                CreateSelectProductsFromFlyoutViewModel()
            };

            return viewModels.Where(x => x is not null).ToArray();
        }

        /// <summary>
        /// Returns null when no flyout is permitted, so no plus button is shown. The label names
        /// active products only when the UseProducts feature is on.
        /// </summary>
        private NorrorelMenuItem CreatePlusButton()
        {
            var selectEntityViewModels = CreateSearchableMaterialsFlyoutViewModels();
            if (selectEntityViewModels.Length == 0) return null;
            var plusButtonText = Permissions.HasFeature(BestmixFeature.UseProducts)
                ? BestmixToken.UiLabel_Add_Ingredient_Recipe_ActiveProduct
                : BestmixToken.UiLabel_Add_Ingredient_Recipe;

            return NorrorelPlusButtonBuilder.Create(plusButtonText, selectEntityViewModels);
        }

        private ISelectModelsFromSearchableFlyoutViewModel CreateSelectIngredientsViewModel()
        {
            // Ration projects and recipe projects check different permissions for adding
            // ingredients.
            var function = Project is RationProject
                ? BestmixFunctionPermission.RationEdit_Tab_AddIngredient
                : BestmixFunctionPermission.RecipeEdit_Tab_AddIngredient;
            var functionAllowed = Permissions.HasFunctionPermission(function);
            if (!functionAllowed)
            {
                return null;
            }
            
            // The loader returns the cached overlay list instead of querying the server.
            var viewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<IngredientWithCustomerOverlay>(async () => await GetIngredientsWithOverlays());
            viewModel.Filter = GetIngredientFilter();
            viewModel.ActOnAsyncNotification = true;
            viewModel.EntitiesSelected += OnSelectViewModelOnEntitiesSelected;
            return viewModel;
        }

        /// <summary>
        /// Adds the selected ingredients to the currently visible formulas. Being async void, it is
        /// not awaited by the code that raises the event.
        /// </summary>
        private async void OnSelectViewModelOnEntitiesSelected(object sender, EntitiesSelectedEventArgs args)
        {
            var materialIds = args.Entities.Select(x => x.Id).ToList();

            // The ids go both into the int list and into the JSON argument, along with the visible
            // formula ids, the ingredient domain type name and the project's changed prices.
            var argument = new FunctionArgument()
                .WithIntList(materialIds)
                .WithJsonObject(new SideBySideAddMaterialsArg(
                    materialIds,
                    _currentlyVisibleFormulaIds,
                    BestmixDomainType.Ingredient.Name,
                    Project.Materials.ChangedPrices()));

            await ExecuteFunction(ApiFunction.SideBySideAddMaterials, Entity, argument);

            // After the server call, every sub working copy of the formula domain type is flagged
            // as changed.
            Project.SubWorkingCopies
                .Where(x => x.DomainTypeName == Entity.FormulaDomainTypeName)
                .ForEach(x => x.HasChanges = true);

            Entity.SetSideBySideReference();
            // Overlay descriptions are filled in only for the rows whose material ids were just
            // added.
            CalculateIngredientOverlayDescriptions(materialIds);

            // The optional after-add callback is awaited; when it is unset, a completed task is
            // awaited instead.
            await (_onAfterIngredientAdded?.Invoke() ?? Task.CompletedTask);
        }

        /// <summary>
        /// For each composition row whose MaterialId is in ids, copies the overlay description of
        /// the matching cached ingredient, or null if none matches. Example: ids {7}, and a row
        /// with MaterialId 7 gets the description cached for ingredient 7.
        /// </summary>
        private void CalculateIngredientOverlayDescriptions(List<int> ids)
        {
            foreach (var row in Entity.CompositionRows.Where(x => ids.Contains(x.MaterialId)))
            {
                row.IngredientOverlayDescription = _ingredientsWithOverlays.FirstOrDefault(x => x.IngredientId == row.MaterialId)?.IngredientOverlayDescription;
            }
        }

        /// <summary>
        /// Loads all ingredients and the customer's overlay descriptions keyed by ingredient id,
        /// then pairs each ingredient id with its description in _ingredientsWithOverlays.
        /// </summary>
        private async Task SetIngredientsWithOverlays()
        {
            var allIngredients = await ApiClient.GetListObjects<ListIngredient>();

            var response = await ExecuteFunction(ApiFunction.GetIngredientOverlayDescriptionsForCustomer, new Ingredient(), new FunctionArgument().WithInt(Project.Customer.Id));
            var overlayDictionary = response.Result.Json.FromJson<Dictionary<int, string>>();

            _ingredientsWithOverlays = allIngredients.Select(x => new IngredientWithCustomerOverlay(x.Id, overlayDictionary.GetValueForKey(x.Id))).ToList();
        }

        /// <summary>
        /// Returns whatever SetIngredientsWithOverlays last stored, so that method has to run first
        /// for the flyout to get a list.
        /// </summary>
        private async Task<List<IngredientWithCustomerOverlay>> GetIngredientsWithOverlays()
        {
            await Task.CompletedTask;
            return _ingredientsWithOverlays;
        }

        private NorrorelFilter<IngredientWithCustomerOverlay> GetIngredientFilter()
        {
            // Combines the project's customer filter, which includes the base customer, with the
            // ingredient site filters using AND.
            var filterBaseAndSpecific = CommonFilters.CreateBaseAndSpecificCustomerFilter<IngredientWithCustomerOverlay>(Project, includeBaseCustomer: true);
            var siteFilter = FilterHelper.GetIngredientSiteFilters<ListIngredient>();
            return new NorrorelFilter<IngredientWithCustomerOverlay>(NorrorelBooleanOperator.And, filterBaseAndSpecific, siteFilter);
        }        

        /// <summary>
        /// Recipe flyout. Unlike the ingredient handler, it may take locks before adding, and it
        /// does not recompute overlay descriptions or invoke the after-add callback.
        /// </summary>
        private ISelectModelsFromSearchableFlyoutViewModel CreateSelectRecipesViewModel()
        {
            var function = Project is RationProject ? BestmixFunctionPermission.RationEdit_Tab_AddRecipe : BestmixFunctionPermission.RecipeEdit_Tab_AddRecipe;
            var functionAllowed = Permissions.HasFunctionPermission(function);
            if (!functionAllowed)
            {
                return null;
            }
            
            var viewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListRecipe>(async () => await GetListRecipe());
            var currentFilter = CommonFilters.CreateBaseAndSpecificCustomerFilter<ListRecipe>(Project, includeBaseCustomer: true);
            viewModel.Filter = currentFilter;

            viewModel.EntitiesSelected += async (sender, args) =>
            {
                var materialIds = args.Entities.Select(x => x.Id).ToList();

                var argument = new FunctionArgument()
                    .WithIntList(materialIds)
                    .WithJsonObject(new SideBySideAddMaterialsArg(
                        materialIds,
                        _currentlyVisibleFormulaIds,
                        BestmixDomainType.Recipe.Name,
                        Project.Materials.ChangedPrices()));

                var controller = _controller;
                // Locks are requested only when EntityLockHelper says the project needs them. A
                // CancelCurrentAction result ends the handler before the server is called.
                if (EntityLockHelper.ShouldLockEntities(Project, Permissions, IsViewMode))
                {
                    var lockResult = await controller.ProjectEditLockStrategy.TryGetLocksOnFormulaAddingToProject(Project, args.Entities.Select(x => x.GetTypedId()).ToList(), this);
                    if (lockResult == LockResult.CancelCurrentAction)
                    {
                        return;
                    }
                }
                
                await ExecuteFunction(ApiFunction.SideBySideAddMaterials, Entity, argument);
                Project.SubWorkingCopies
                    .Where(x => x.DomainTypeName == Entity.FormulaDomainTypeName)
                    .ForEach(x => x.HasChanges = true);
                Entity.SetSideBySideReference();
            };

            return viewModel;
        }
    }
}

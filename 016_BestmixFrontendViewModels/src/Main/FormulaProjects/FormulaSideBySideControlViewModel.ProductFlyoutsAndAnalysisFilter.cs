/*
 * Builds the side-by-side control's flyouts for adding product masters or product versions, plus
 * its analysis-value, nutrient-selection-table and analysis-filter contexts. Both flyouts load
 * product masters through GetListProductMaster. Once a selection is accepted, they send a
 * SideBySideAddMaterialsArg to ApiFunction.SideBySideAddMaterials for Entity, mark the matching
 * sub working copies of Project as changed, and call Entity.SetSideBySideReference.
 * CreateAnalysisFilterContext sets AnalysisFilterDropdownContext, AnalysisButtons and the two
 * filter tokens, and OnNutrientViewFilterEdited relies on all of them. That handler also saves the
 * chosen view to user settings and calls SetViewAndFilterAnalysis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.FormulaProjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    public partial class FormulaSideBySideControlViewModel : Norrorel.Framework.Frontend.ViewModels.Base.ViewModelBase, IFormulaSideBySideControlViewModel, Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasEntity<Bestmix.Domain.DomainObjects.Formulas.SideBySide>, Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasEntity, Bestmix.Frontend.ViewModels.Interfaces.IHasNutrientSelectionTable, Norrorel.Framework.Frontend.Interfaces.ViewModels.ICanHaveMultipleViews
    {
        /// <summary>
        /// Returns null when the user lacks the add-active-product permission or the UseProducts
        /// feature is off. Otherwise it returns a flyout in which the chosen product masters
        /// themselves are added.
        /// </summary>
        private Norrorel.Framework.Frontend.ViewModels.CommonControls.ISelectModelsFromSearchableFlyoutViewModel CreateSelectProductMastersFromFlyoutViewModel()
        {
            // A RationProject needs the ration permission, and any other project type needs the
            // recipe permission.
            var neededPermission = (Project is Bestmix.Domain.DomainObjects.Formulas.RationProject) ? Bestmix.Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RationEdit_Tab_AddActiveProduct : Bestmix.Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeEdit_Tab_AddActiveProduct;
            if (!Permissions.HasFunctionPermission(neededPermission))
            {
                return null;
            }
            if (Permissions.HasFeature(Bestmix.Domain.NorrorelEnums.BestmixFeature.UseProducts))
            {
                Norrorel.Framework.Frontend.ViewModels.CommonControls.ISelectModelsFromSearchableFlyoutViewModel flyoutViewModel = Bestmix.Frontend.ViewModels.Builders.SelectModelsFromSearchableFlyoutViewModelBuilder.Create<Bestmix.Domain.ListObjects.ListProductMaster>(
                    
                    async () =>
                    {
                        return await GetListProductMaster();
                    }
                    
                , Bestmix.Domain.DomainTypes.BestmixDomainType.ActiveProduct.Image, Bestmix.Domain.DomainTypes.BestmixDomainType.ActiveProduct.TranslateToken, true, false, null, true);
                // The filter is built from Project and attached before the flyout is returned.
                Norrorel.Framework.DynamicQueries.NorrorelFilter<Bestmix.Domain.ListObjects.ListProductMaster> filter = Bestmix.Frontend.ViewModels.Builders.CommonFilters.CreateBaseAndSpecificCustomerFilter<Bestmix.Domain.ListObjects.ListProductMaster>(Project);
                flyoutViewModel.Filter = filter;
                flyoutViewModel.EntitiesSelected += async (sender, args) =>
                {
                    List<int> materialIds = args.Entities.Select(x => x.Id).ToList();
                    // Rejects the whole selection if any product row already in the composition
                    // has one of the selected ProductMasterIds. For example, if a row uses master
                    // 7 and the selection is {3, 7}, a message box is shown and neither master is
                    // added.
                    if (Entity.CompositionRows.Where(row => row.IsProduct).Select(x => x.Material as Bestmix.Domain.ListObjects.Formulas.ListProduct).Any(p => materialIds.Contains(p.ProductMasterId)))
                    {
                        DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_Composition_MultipleVersionsOfSameProduct, BestmixToken.Field_ProductVersion);
                        return;
                    }
                    // The same ids go both into the int list and into the JSON argument. The
                    // argument also carries the visible formula ids, the ProductMaster type name
                    // and the project's changed prices.
                    FunctionArgument args1 = new FunctionArgument().WithIntList(materialIds).WithJsonObject(new Bestmix.Domain.FunctionArguments.FormulaProjects.SideBySideAddMaterialsArg(materialIds, _currentlyVisibleFormulaIds, BestmixDomainType.ProductMaster.Name, Project.Materials.ChangedPrices()));
                    await ExecuteFunction(Bestmix.Domain.ApiFunctions.ApiFunction.SideBySideAddMaterials, Entity, args1);
                    // Runs only after the server call has completed. It flags every sub working
                    // copy whose domain type matches the entity's formula type.
                    Project.SubWorkingCopies.Where(x => x.DomainTypeName == Entity.FormulaDomainTypeName).ForEach(x => x.HasChanges = true);
                    Entity.SetSideBySideReference();
                };
                return flyoutViewModel;
            }
            return null;
        }
        
        /// <summary>
        /// Has the same permission and feature gates as the master flyout, using the add-product
        /// permissions. The selection passes through SelectProductFromFlyoutHelper, which yields a
        /// single ListProduct to add.
        /// </summary>
        private Norrorel.Framework.Frontend.ViewModels.CommonControls.ISelectModelsFromSearchableFlyoutViewModel CreateSelectProductsFromFlyoutViewModel()
        {
            var neededPermission = (Project is Bestmix.Domain.DomainObjects.Formulas.RationProject) ? Bestmix.Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RationEdit_Tab_AddProduct : Bestmix.Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeEdit_Tab_AddProduct;
            if (!Permissions.HasFunctionPermission(neededPermission))
            {
                return null;
            }
            if (Permissions.HasFeature(Bestmix.Domain.NorrorelEnums.BestmixFeature.UseProducts))
            {
                Norrorel.Framework.Frontend.ViewModels.CommonControls.ISelectModelsFromSearchableFlyoutViewModel flyoutViewModel = Bestmix.Frontend.ViewModels.Builders.SelectModelsFromSearchableFlyoutViewModelBuilder.Create<Bestmix.Domain.ListObjects.ListProductMaster>(
                    
                    async () =>
                    {
                        return await GetListProductMaster();
                    }
                    
                , Bestmix.Domain.DomainTypes.BestmixDomainType.Product.Image, Bestmix.Domain.DomainTypes.BestmixDomainType.Product.TranslateToken, true, false, null, false);
                Norrorel.Framework.DynamicQueries.NorrorelFilter<Bestmix.Domain.ListObjects.ListProductMaster> filter = Bestmix.Frontend.ViewModels.Builders.CommonFilters.CreateBaseAndSpecificCustomerFilter<Bestmix.Domain.ListObjects.ListProductMaster>(Project);
                flyoutViewModel.Filter = filter;
                flyoutViewModel.EntitiesSelected += async (sender, args) =>
                {
                    // Collects the ProductMasterIds of the products already in the composition and
                    // passes them to the helper together with the selected masters.
                    List<int> productMasterIds = Entity.CompositionRows.Where(row => row.IsProduct).Select(row => ((Bestmix.Domain.ListObjects.Formulas.ListProduct)row.Material).ProductMasterId).ToList();
                    Bestmix.Domain.ListObjects.Formulas.ListProduct p = await SelectProductFromFlyoutHelper.OnChooseProductMasterProductVersionSelected(this, args.Entities, productMasterIds);
                    // A null result from the helper ends the handler without calling the server.
                    if (p == null)
                    {
                        return;
                    }
                    // Only the one returned product id is sent, tagged with the Product type name
                    // rather than ProductMaster.
                    List<int> materialIds = new List<int>() {p.Id};
                    FunctionArgument args1 = new FunctionArgument().WithIntList(materialIds).WithJsonObject(new Bestmix.Domain.FunctionArguments.FormulaProjects.SideBySideAddMaterialsArg(materialIds, _currentlyVisibleFormulaIds, BestmixDomainType.Product.Name, Project.Materials.ChangedPrices()));
                    await ExecuteFunction(Bestmix.Domain.ApiFunctions.ApiFunction.SideBySideAddMaterials, Entity, args1);
                    Project.SubWorkingCopies.Where(x => x.DomainTypeName == Entity.FormulaDomainTypeName).ForEach(x => x.HasChanges = true);
                    Entity.SetSideBySideReference();
                };
                return flyoutViewModel;
            }
            return null;
        }
        
        /// <summary>
        /// Sorts the recipes in four steps. First come those with CustomerId other than -1
        /// (OrderByDescending puts true before false). Next come those whose SiteId equals
        /// _formulaSiteIdForFilter (false sorts first in ascending order). Then the recipes are
        /// ordered by site description and finally by Code.
        /// </summary>
        private async System.Threading.Tasks.Task<System.Collections.Generic.List<Bestmix.Domain.ListObjects.Formulas.ListRecipe>> GetListRecipe()
        {
            System.Collections.Generic.IList<Bestmix.Domain.ListObjects.Formulas.ListRecipe> listRecipes = await ApiClient.GetListObjects<Bestmix.Domain.ListObjects.Formulas.ListRecipe>(null);
            return listRecipes.OrderByDescending(x => x.CustomerId != -1).ThenBy(x => x.SiteId != _formulaSiteIdForFilter).ThenBy(x => x.Site.DescriptionOrNoDescription).ThenBy(x => x.Code).ToList();
        }
        
        /// <summary>
        /// Uses the same ordering as GetListRecipe. Take _formulaSiteIdForFilter = 3 and three
        /// masters: A (CustomerId -1, site 3), B (CustomerId 5, site 2) and C (CustomerId 5, site
        /// 3). The result is C, B, A.
        /// </summary>
        private async System.Threading.Tasks.Task<System.Collections.Generic.List<Bestmix.Domain.ListObjects.ListProductMaster>> GetListProductMaster()
        {
            System.Collections.Generic.IList<Bestmix.Domain.ListObjects.ListProductMaster> listProducts = await ApiClient.GetListObjects<Bestmix.Domain.ListObjects.ListProductMaster>(null);
            return listProducts.OrderByDescending(x => x.CustomerId != -1).ThenBy(x => x.SiteId != _formulaSiteIdForFilter).ThenBy(x => x.Site.DescriptionOrNoDescription).ThenBy(x => x.Code).ToList();
        }
        
        private void CreateAndSetAnalysisValueFormContext()
        {
            // Builds the form that holds the single analysis-column dropdown.
            Norrorel.Framework.Frontend.Classes.Form.NorrorelFormContext<Bestmix.Domain.DomainObjects.Formulas.SideBySide> formContext = new Norrorel.Framework.Frontend.Classes.Form.NorrorelFormContext<Bestmix.Domain.DomainObjects.Formulas.SideBySide>();
            System.Collections.Generic.List<Bestmix.Domain.NorrorelEnums.BestmixSideBySideAnalysisColumn> analysisColumns = Bestmix.Domain.NorrorelEnums.BestmixSideBySideAnalysisColumn.GetAll();
            // The dropdown is bound to AnalysisValueTypeName, offers every
            // BestmixSideBySideAnalysisColumn, and calls SetAnalysisValueType when it changes.
            Bestmix.Frontend.ViewModels.Builders.BestmixFormContextBuilderExtensions.AddFieldEnumLookup(formContext, NorrorelTranslateToken.Empty, x => x.AnalysisValueTypeName, analysisColumns, SetAnalysisValueType, Norrorel.Framework.Enums.DisplayWidth.Graph, false);
            formContext.ShowLabels = false;
            // Uses a lambda, so the form reads whatever Entity holds at the moment rather than the
            // instance present when the form was built.
            formContext.DynamicEntity = () => Entity;
            AnalysisValueFormContext = formContext;
        }
        
        private async System.Threading.Tasks.Task CreateAndSetNutrientSelectionTableFormContext()
        {
            // The table options are taken from _projectTemplate.
            Bestmix.Domain.Blobs.NutrientSelectionTableSelectionValueCollection tableCollection = Bestmix.Frontend.ViewModels.Helpers.NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(_projectTemplate);
            // UpdateNstSelection is passed as the callback for a changed table selection.
            NutrientSelectionTableFormContext = await Bestmix.Frontend.ViewModels.Helpers.NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(this, tableCollection, this.UpdateNstSelection, false, false);
        }
        
        private async System.Threading.Tasks.Task CreateAnalysisFilterContext()
        {
            // When the controller has no formula, none of the filter state is set, and
            // AnalysisFilterDropdownContext and AnalysisButtons keep their previous values.
            if (_controller.Formula != null)
            {
                Norrorel.Framework.Frontend.Classes.FilterDropdown.NorrorelFilterDropdownContext filter = new Norrorel.Framework.Frontend.Classes.FilterDropdown.NorrorelFilterDropdownContext();
                // Adds the nutrient view group, offering every BestmixRecipeViewAnalysis, with the
                // current AnalysisNutrientViewName preselected and OnNutrientViewFilterEdited as
                // its handler.
                filter.AddEnumFilterCheckFieldsOr(Bestmix.Domain.NorrorelEnums.BestmixRecipeViewAnalysis.GetAll(), Bestmix.Domain.NorrorelEnums.BestmixRecipeViewAnalysis.GetByName(AnalysisNutrientViewName), Bestmix.Domain.TranslateTokens.BestmixToken.UiLabel_EntityView.WithParams(Bestmix.Domain.DomainTypes.BestmixDomainType.Nutrient), OnNutrientViewFilterEdited);
                // An entity with concentrates gets the full set of base value types, and any other
                // entity gets only the non-concentrate set. Both sets are derived from the
                // formula's LiquidRecipe.
                var baseValues = Entity.HasConcentrates ? Bestmix.Domain.Helpers.FormulaNutrientConstraintHelper.GetAll(_controller.Formula.LiquidRecipe) : Bestmix.Domain.Helpers.FormulaNutrientConstraintHelper.GetAllNonConcentrate(_controller.Formula.LiquidRecipe);
                if (_controller.Formula.HasInvalidReferenceNutrientAndValue)
                {
                    // OnRef is withdrawn when the formula's reference nutrient and value are
                    // flagged invalid.
                    baseValues.Remove(BestmixFormulaNutrientValueType.OnRef);
                }
                if (!_controller.Formula.Density.HasValue)
                {
                    // Without a density, the OnVolume option is not offered.
                    baseValues.Remove(BestmixFormulaNutrientValueType.OnVolume);
                }
                // The user's previously selected base values are copied into a new HashSet, which
                // serves as the initially checked set.
                filter.AddEnumFilterCheckFieldsAnd(baseValues, new System.Collections.Generic.HashSet<Bestmix.Domain.NorrorelEnums.BestmixFormulaNutrientValueType>(this.UserSelectedAnalysisBaseValues), Bestmix.Domain.TranslateTokens.BestmixToken.UiLabel_AnalysisFilter, OnNutrientTypeFilterFieldsEdited);
                // The defaults are the All view plus every base value that is still offered.
                filter.DefaultFilterValues.Add(Bestmix.Domain.NorrorelEnums.BestmixRecipeViewAnalysis.All);
                filter.DefaultFilterValues.AddRange(baseValues);
                AnalysisNutrientViewToken = Bestmix.Domain.TranslateTokens.BestmixToken.UiLabel_EntityView.WithParams(Bestmix.Domain.DomainTypes.BestmixDomainType.Nutrient);
                AnalysisNutrientTypeToken = Bestmix.Domain.TranslateTokens.BestmixToken.UiLabel_AnalysisFilter;
                // Both groups are keyed by the same token objects that are stored in
                // AnalysisNutrientViewToken and AnalysisNutrientTypeToken.
                // OnNutrientViewFilterEdited looks the view group up by that token.
                filter.SelectedFilterValues.Add(AnalysisNutrientViewToken, new System.Collections.Generic.HashSet<string>());
                filter.SelectedFilterValues.Add(AnalysisNutrientTypeToken, new System.Collections.Generic.HashSet<string>());
                filter.SelectedFilterValues[AnalysisNutrientViewToken].Add(AnalysisNutrientViewName);
                // The base values are stored by Name, the same form in which the view group holds
                // its selection.
                filter.SelectedFilterValues[AnalysisNutrientTypeToken].AddRange(UserSelectedAnalysisBaseValues.Select(x => x.Name));
                AnalysisFilterDropdownContext = filter;
                NorrorelMenuItemCollection buttons = new NorrorelMenuItemCollection();
                Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuFilterButton filterButton = new NorrorelMenuFilterButton(AnalysisFilterDropdownContext);
                buttons.Add(filterButton);
                // Fires FilterEdited once so that the initial selection takes effect before the
                // buttons are published.
                filterButton.Filtercontext.FilterEdited();
                AnalysisButtons = buttons;
            }
            // The method has no other await, so it finishes with an already completed task.
            await System.Threading.Tasks.Task.FromResult(true);
        }
        
        /// <summary>
        /// Handles a change of nutrient view. It works only after CreateAnalysisFilterContext has
        /// set the dropdown context, the token key and a filter button.
        /// </summary>
        private async System.Threading.Tasks.Task OnNutrientViewFilterEdited(Norrorel.Framework.Frontend.Classes.FilterDropdown.FilterArgs arg)
        {
            AnalysisNutrientViewName = arg.FilterFieldName;
            // Saves the chosen view under FormulaAnalysisViewSettingKey.Name.
            UserSettingsService.Data.SetValueForKey(FormulaAnalysisViewSettingKey.Name, arg.FilterFieldName);
            // Clearing the group before adding the new name leaves exactly one view selected.
            AnalysisFilterDropdownContext.SelectedFilterValues[AnalysisNutrientViewToken].Clear();
            AnalysisFilterDropdownContext.SelectedFilterValues[AnalysisNutrientViewToken].Add(AnalysisNutrientViewName);
            // First() throws if AnalysisButtons holds no NorrorelMenuFilterButton. The filter
            // button created by CreateAnalysisFilterContext meets this requirement.
            AnalysisButtons.OfType<Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
            // Update Analysis
            SetViewAndFilterAnalysis();
            // Nothing here is awaited, so the method returns an already completed task.
            await System.Threading.Tasks.Task.FromResult(true);
        }
    }
}

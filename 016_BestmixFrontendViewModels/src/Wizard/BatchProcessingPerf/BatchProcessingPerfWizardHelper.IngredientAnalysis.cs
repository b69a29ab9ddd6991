/*
 * Builds and opens three batch-processing wizards for ingredient nutrient analysis: one per
 * customer overlay, one per site overlay, and one on the base ingredient. Each wizard method loads
 * the saved configurations for its composed type, fetches the nutrients the user may read, derives
 * a default configuration from _selectedItemIds, and builds an ingredient filter. It then
 * assembles an ordered page list in which every page receives the same shared object wrapping a
 * processing helper, so choices made on earlier pages reach the final processing page. The overlay
 * wizards also use CreateIngredientGridOverrideContext to reshape the ingredient grid.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientAnalysis;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientOverlayAnalysis;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf
{
    public partial class BatchProcessingPerfWizardHelper
    {
        /// <summary>
        /// Customer-overlay variant: the user picks ingredients, nutrients and customers, and the
        /// customer list is limited to customers whose ingredient overlays the user may update.
        /// </summary>
        private async Task ShowIngredientCustomerAnalysisWizard()
        {
            var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingIngredientsCustomerAnalysis);

            // Nutrients are loaded once and handed to the nutrient page as a fixed list, keeping
            // only those the user can read.
            var nutrients = (await ApiClient.GetListObjects<ListNutrient>()).Where(x => x.HasReadPermission).ToList();

            var customers = await ApiClient.GetListObjects<ListCustomer>(null);
            var allowedCustomers = customers.Where(x =>
                x.HasReadPermission && x.Id != -1).ToList(); // note -1 is the special 'Not Know', '', whatever special case for customers
            // Narrows customers to those for which the user holds Update permission on the
            // CustomerId security property of the ingredient customer overlay, because the
            // analysis writes into those overlays.
            allowedCustomers = Permissions.FilterForGivenDomainTypeSecurityProperty(allowedCustomers,
                BestmixDomainType.IngredientCustomerOverlay, "CustomerId",
                EntityPermission.Update);

            // The ids selected before the wizard opened are wrapped here and passed both to the
            // default configuration lookup and to the configuration page, so both start from the
            // same selection.
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);
            Configuration defaultConfiguration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(
                _viewModelBase,
                BestmixConfigurationComposedType.BatchProcessingIngredientsCustomerAnalysis,
                selectedEntitiesForConfiguration);

            // CustomerId -1 matches ingredients not tied to a real customer; it is one branch of
            // the Or built below, alongside the site filters.
            var additionalFilters = new List<INorrorelFilter>
            {
                new NorrorelFilter<ListIngredient>(x => x.CustomerId, [-1]),
            };
            // The read security filter is kept in its own list and And-combined with the Or
            // result, so it narrows the ingredients rather than widening them.
            var securityFilters = new List<INorrorelFilter>();
            FilterHelper.AddSecurityFilter<ListIngredient>(EntityPermission.Read, securityFilters);
            additionalFilters.Add(FilterHelper.GetIngredientSiteFilters<ListIngredient>());
            // The final filter reads as Read security AND (CustomerId in [-1] OR site filters).
            // For example, a readable ingredient with CustomerId 5 passes only through the site
            // branch.
            securityFilters.Add(new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.Or, additionalFilters.ToArray()));
            var ingredientFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And, securityFilters.ToArray());

            // One helper and one shared object are created per wizard run and passed to every
            // page, so the pages read and write the same state.
            var batchProcessingHelper = new BatchProcessingIngredientCustomerOverlayAnalysisHelper(_wizardOwner.SharedBusinessServices);
            var batchProcessingSharedViewModelBase =
                new SharedBatchProcessingIngredientCustomerAnalysis(batchProcessingHelper);

            // Page order is configuration, ingredients (Main), nutrients (Index2), customers
            // (Index3), settings, processing; each ConfigurationObjectIndex names the
            // configuration slot a selection page fills. The ingredient page gets the Customer
            // type so its lock handling and grid override match the customer overlay.
            var pages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationPerfViewModel(batchProcessingSharedViewModelBase,
                    defaultConfiguration, configurations, selectedEntitiesForConfiguration,
                    UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(
                        BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name,
                        BestmixOverlayType.Customer.Name),
                    _wizardOwner.TabManager),
                new SelectIngredientWithLockAnalysisPerfViewModel(batchProcessingSharedViewModelBase,
                    ConfigurationObjectIndex.Main, EntityPermission.Read, BestmixDomainType.Customer,
                    filter: ingredientFilter,
                    overrideContext: CreateIngredientGridOverrideContext(BestmixDomainType.Customer)),
                new SelectWithListControlPerfViewModel<ListNutrient>(batchProcessingSharedViewModelBase,
                    ConfigurationObjectIndex.Index2, EntityPermission.Read, false, nutrients,
                    gridOptions: new SelectGridOptions().WithOnlyCodeAndDescriptionAndSequenceHeaders()),
                new SelectWithListControlPerfViewModel<ListCustomer>(batchProcessingSharedViewModelBase,
                    ConfigurationObjectIndex.Index3, EntityPermission.Read, false, allowedCustomers,
                    gridOptions: new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()),
                new ConfigurationSettingsPerfViewModel(batchProcessingSharedViewModelBase,
                    BestmixToken.UILabel_SetTheSettings),
                new IngredientCustomerOverlayAnalysisProcessingViewModel(batchProcessingSharedViewModelBase)
            };

            // The user-setting key is built from the ingredient, nutrient and customer type names,
            // so this wizard's stored settings are kept apart from the site and base variants.
            await ShowWizardThatFinishes(pages, BestmixToken.UILabel_BatchProcessingIngredientCustomerAnalysis,
                UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Ingredient.Name,
                    BestmixDomainType.Nutrient.Name, BestmixOverlayType.Customer.Name), true);
        }

        /// <summary>
        /// Site-overlay variant with the same structure as the customer wizard. It differs in the
        /// site list, the overlay type passed to the pages and grid, and the true flag on the site
        /// selection page.
        /// </summary>
        private async Task ShowIngredientSiteAnalysisWizard()
        {
            var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingIngredientsSiteAnalysis);

            var nutrients = (await ApiClient.GetListObjects<ListNutrient>()).Where(x => x.HasReadPermission).ToList();

            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);
            var defaultConfiguration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(_viewModelBase,
                BestmixConfigurationComposedType.BatchProcessingIngredientsSiteAnalysis,
                selectedEntitiesForConfiguration);

            // Same ingredient filter as the customer wizard: readable ingredients that either have
            // CustomerId -1 or match the site filters.
            var additionalFilters = new List<INorrorelFilter>
            {
                new NorrorelFilter<ListIngredient>(x => x.CustomerId, [-1]),
            };
            var securityFilters = new List<INorrorelFilter>();
            FilterHelper.AddSecurityFilter<ListIngredient>(EntityPermission.Read, securityFilters);
            additionalFilters.Add(FilterHelper.GetIngredientSiteFilters<ListIngredient>());
            securityFilters.Add(new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.Or, additionalFilters.ToArray()));
            var ingredientFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And, securityFilters.ToArray());

            // Sites with id -1 are dropped here in the same way the customer wizard drops customer
            // -1, and only readable sites are kept.
            var sites = (await ApiClient.GetListObjects<ListSite>(null)).Where(s =>
                s.HasReadPermission && s.Id != -1).ToList();
            // Keeps only sites whose ingredient site overlays the user may update via the SiteId
            // security property.
            sites = Permissions.FilterForGivenDomainTypeSecurityProperty(sites, BestmixDomainType.IngredientSiteOverlay,
                "SiteId", EntityPermission.Update);

            var batchProcessingHelper = new BatchProcessingIngredientSiteOverlayAnalysisHelper(_wizardOwner.SharedBusinessServices);
            var batchProcessingSharedViewModelBase = new SharedBatchProcessingIngredientSiteAnalysis(batchProcessingHelper);


            // Same page sequence as the customer wizard, with sites in the Index3 slot and the
            // site processing page last.
            var pages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationPerfViewModel(batchProcessingSharedViewModelBase,
                    defaultConfiguration, configurations, selectedEntitiesForConfiguration,
                    UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(
                        BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name,
                        BestmixOverlayType.Site.Name),
                    _wizardOwner.TabManager),
                new SelectIngredientWithLockAnalysisPerfViewModel(batchProcessingSharedViewModelBase,
                    ConfigurationObjectIndex.Main, EntityPermission.Read, BestmixDomainType.Site,
                    filter: ingredientFilter,
                    overrideContext: CreateIngredientGridOverrideContext(BestmixDomainType.Site)),
                new SelectWithListControlPerfViewModel<ListNutrient>(batchProcessingSharedViewModelBase,
                    ConfigurationObjectIndex.Index2, EntityPermission.Read, false, nutrients,
                    gridOptions: new SelectGridOptions().WithOnlyCodeAndDescriptionAndSequenceHeaders()),
                new SelectWithListControlPerfViewModel<ListSite>(batchProcessingSharedViewModelBase,
                    ConfigurationObjectIndex.Index3, EntityPermission.Read, true, sites,
                    gridOptions: new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()),
                new ConfigurationSettingsPerfViewModel(batchProcessingSharedViewModelBase,
                    BestmixToken.UILabel_SetTheSettings),
                new IngredientSiteOverlayAnalysisProcessingViewModel(batchProcessingSharedViewModelBase)
            };

            // The key ends with the site overlay name, separating these stored settings from the
            // customer variant.
            await ShowWizardThatFinishes(pages, BestmixToken.UILabel_BatchProcessingIngredientSiteAnalysis,
                UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Ingredient.Name,
                    BestmixDomainType.Nutrient.Name, BestmixOverlayType.Site.Name), true);
        }

        /// <summary>
        /// Starts from the user's normal ingredient overview grid and adapts it for an overlay
        /// analysis. Unless the user holds the matching ignore-lock permission, the plain code
        /// column is replaced by a code label with a lock image; the customer column is always
        /// dropped.
        /// </summary>
        private NorrorelGridContext<ListIngredient> CreateIngredientGridOverrideContext(NorrorelDomainType overlayType)
        {
            var gridOverride =
                new GridContextBuilder(UserSettingsService).CreateOverviewContext<ListIngredient>();

            // If no code column exists, codeColumn is null and IndexOf returns -1, so the label
            // below is inserted at position 0.
            var codeColumn = gridOverride.GridFields.FirstOrDefault(x =>
                x.Token == NorrorelTranslateToken.Field_Code);
            // Example: with the code column at index 2, the image label is inserted at 3, directly
            // after it; removing the original then shifts the label to index 2, taking its place.
            var codeColumnIndex = gridOverride.GridFields.IndexOf(codeColumn);

            // Types are compared by Name. Users with the ignore-lock permission keep the plain
            // code column, and overlay types other than site and customer leave the grid unchanged
            // here.
            if (overlayType.Name == BestmixDomainType.Site.Name &&
                !Permissions.HasFunctionPermission(BestmixFunctionPermission
                    .IngredientFunction_IgnoreLockSiteAnalysis))
            {
                gridOverride.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code,
                    x => x.LockSiteAnalysisImage, codeColumnIndex + 1);
                // Removal comes after the insert so that codeColumnIndex, taken before any change,
                // still points just after the original column.
                if (codeColumn is not null)
                {
                    gridOverride.GridFields.Remove(codeColumn);
                }
            }

            else if (overlayType.Name == BestmixDomainType.Customer.Name &&
                     !Permissions.HasFunctionPermission(BestmixFunctionPermission
                         .IngredientFunction_IgnoreLockCustomerAnalysis))
            {
                // Same swap for customers, showing the customer-analysis lock image instead of the
                // site one.
                gridOverride.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code,
                    x => x.LockCustomerAnalysisImage, codeColumnIndex + 1);
                if (codeColumn is not null)
                {
                    gridOverride.GridFields.Remove(codeColumn);
                }
            }

            // The customer column is removed for every overlay type, including when neither lock
            // branch ran.
            var customerCodeColumn = gridOverride.GridFields.FirstOrDefault(x =>
                x.Token == BestmixToken.Field_Customer);
            if (customerCodeColumn is not null)
                gridOverride.GridFields.Remove(customerCodeColumn);


            return gridOverride;
        }

        /// <summary>
        /// Base variant without an overlay: there is no customer or site page, and the ingredient
        /// page requires Update permission instead of Read.
        /// </summary>
        private async Task ShowIngredientBaseAnalysisWizard()
        {
            var configurations =
                await ConfigurationHelper.GetConfigurations(
                    BestmixConfigurationComposedType.BatchProcessingIngredientsBaseAnalysis);

            var nutrients = (await ApiClient.GetListObjects<ListNutrient>()).Where(x => x.HasReadPermission).ToList();

            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);
            Configuration defaultConfiguration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(
                _viewModelBase,
                BestmixConfigurationComposedType.BatchProcessingIngredientsBaseAnalysis,
                selectedEntitiesForConfiguration);

            // Unlike the overlay wizards, the ingredient filter here comes straight from
            // FilterHelper with Update permission and has no CustomerId or site branches.
            var ingredientFilter = FilterHelper.CreateFilter<ListIngredient>(EntityPermission.Update);
            var batchProcessingSharedViewModelBase =
                new SharedBatchProcessingIngredientAnalysis(new BatchProcessingIngredientAnalysisHelper(_wizardOwner.SharedBusinessServices));

            // Five pages: configuration, ingredients (Main) through a plain list page with no lock
            // columns, nutrients (Index2), settings, processing. The ingredient page receives no
            // preloaded list, only the filter.
            var pages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationPerfViewModel(batchProcessingSharedViewModelBase,
                    defaultConfiguration, configurations, selectedEntitiesForConfiguration,
                    UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(
                        BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name),
                    _wizardOwner.TabManager),
                new SelectWithListControlPerfViewModel<ListIngredient>(batchProcessingSharedViewModelBase,
                    ConfigurationObjectIndex.Main, EntityPermission.Update, true,
                    filter: ingredientFilter),
                new SelectWithListControlPerfViewModel<ListNutrient>(batchProcessingSharedViewModelBase,
                    ConfigurationObjectIndex.Index2, EntityPermission.Read, false, nutrients,
                    gridOptions: new SelectGridOptions().WithOnlyCodeAndDescriptionAndSequenceHeaders()),
                new ConfigurationSettingsPerfViewModel(batchProcessingSharedViewModelBase,
                    BestmixToken.UILabel_SetTheSettings),
                new IngredientAnalysisProcessingViewModel(batchProcessingSharedViewModelBase)
            };

            // The key is built from only the ingredient and nutrient names, matching the two-name
            // configuration keys above.
            await ShowWizardThatFinishes(pages, BestmixToken.UILabel_BatchProcessingIngredientAnalysis,
                UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Ingredient.Name,
                    BestmixDomainType.Nutrient.Name), true);
        }
    }
}

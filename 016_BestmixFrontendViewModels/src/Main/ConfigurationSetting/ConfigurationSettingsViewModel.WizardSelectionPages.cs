/*
 * Supports the configuration settings view model when it serves as a wizard page: it picks an icon
 * for export configurations, builds the settings forms for list-report configurations, and reacts
 * to settings changes by adding or removing wizard pages. Each change handler first checks that
 * the parent view model is an IWizardPageViewModel and then registers or unregisters a selection
 * page at a fixed position. When the wizard is also an IWizardContext, the save-configuration
 * plugin is kept in step. Whatever happened to the pages, each handler ends by calling
 * FlagIsDirty. The three site handlers all test for the same page type,
 * SelectWithListControlViewModel<ListSite>, so they share one site page: while it is registered,
 * no handler adds a second one.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    /// <summary>
    /// Compares the entity's composed type name with the Name of each known export type in turn and
    /// returns the first match, so adding an export configuration type also needs a branch here.
    /// Recipe-project and multiblend-project exports share one image.
    /// </summary>
    private NorrorelImage GetImage()
    {
        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipes.Name)
        {
            return BestmixImage.ExportRecipes;
        }
        else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRations.Name)
        {
            return BestmixImage.ExportRations;
        }
        else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportEquations.Name)
        {
            return BestmixImage.ExportEquations;
        }
        else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipePrices.Name)
        {
            return BestmixImage.ExportRecipePriceList;
        }
        else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipeProjects.Name
            || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportMultiblendProjects.Name)
        {
            return BestmixImage.ExportRecipeProjects;
        }
        else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRationProjects.Name)
        {
            return BestmixImage.ExportRationProjects;
        }
        else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportReportDefinitions.Name)
        {
            return BestmixImage.ExportReportDefinitions;
        }
        else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredients.Name)
        {
            return BestmixImage.ExportIngredients;
        }
        else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportContracts.Name)
        {
            return BestmixImage.ExportContracts;
        }
        else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportCoefficientSets.Name)
        {
            return BestmixImage.ExportCoefficientSets;
        }
        else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportCompendiumRules.Name)
        {
            return BestmixImage.ExportCompendiumRules;
        }
        else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportProductionOrders.Name)
        {
            return BestmixImage.ExportProductionOrders;
        }
        else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredientPrices.Name)
        {
            return BestmixImage.ExportProductionOrders;
        }
        else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRationTemplates.Name)
        {
            return BestmixImage.ExportRationTemplate;
        }
        // Any other composed type name, null included, ends here with NotImplementedException.
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// The general settings form is always built first. Only the two material-consumption report
    /// types also get the consumption form, and then a type-specific settings view model is chosen.
    /// </summary>
    private async Task BuildListReportContexts()
    {
        await CreateAndSetGeneralSettingsFormContext();

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportRecipeMaterialConsumption.Name
            || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.MultiblendProjectMaterialConsumptionReport.Name)
        {
            CreateAndSetConsumptionSettingsFormContext();
        }

        // Matches on string literals rather than on the Name properties used above. Names that are
        // not listed set SettingsViewModel to null. Both compare reports share one view model
        // type, and the material-consumption instance is created without await.
        SettingsViewModel = Entity.ConfigurationComposedTypeName switch
        {
            "ListReportRecipeCompare" => await FormulaSettingsFormulaCompareViewModel.CreateInstance(this, _sharedState, _appSettings, _wds),
            "ListReportRationCompare" => await FormulaSettingsFormulaCompareViewModel.CreateInstance(this, _sharedState, _appSettings, _wds),
            "ListReportRecipeMaterialConsumption" => FormulaSettingsMaterialConsumptionViewModel.CreateInstance(this, _sharedState, _appSettings, _wds),
            "ListReportRecipePrices" => await FormulaSettingsRecipePricesViewModel.CreateInstance(this, _sharedState, _appSettings, _wds),
            "ListReportForecastListCompare" => await ForecastListSettingsCompareViewModel.CreateInstance(this, _sharedState, _appSettings, _wds),
            _ => null
        };

        // CreateContexts runs only when the switch chose a view model, so unlisted report types
        // skip it.
        if (SettingsViewModel != null)
        {
            await SettingsViewModel.CreateContexts();
        }
    }

    /// <summary>
    /// Builds a form on Configuration whose fields depend on the report type and stores it in
    /// ConsumptionSettingsFormContext. The multiblend report leaves out the sorting and
    /// individual-material fields but gets the active-product checkbox. Every type gets the
    /// consolidated checkbox.
    /// </summary>
    private void CreateAndSetConsumptionSettingsFormContext()
    {
        var formContext = new NorrorelFormContext<Configuration>();

        if (Entity.ConfigurationComposedTypeName != BestmixConfigurationComposedType.MultiblendProjectMaterialConsumptionReport.Name)
        {
#pragma warning disable CA2000 // Dipose object
            // Fills the level lookup's choices with every consumption sorting method.
            var sortOptions = BestmixConsumptionListReportSortingMethod.GetAll();
            formContext
                .AddFieldLabel(BestmixToken.UiLabel_SortingOptions);
            // A selection in the lookup is written back through SetSettingsEnum, keyed by the
            // settings property name. The indents (25, then 50 for the checkbox below) place these
            // fields under the sorting label.
            formContext.AddFieldEnumLookup(BestmixToken.UiLabel_Level, x => x.Settings.SortingOptionsConsumptionMethodName, sortOptions, (o) => SetSettingsEnum(o, nameof(Entity.Settings.SortingOptionsConsumptionMethodName)), (DisplayWidth)150)
                .WithIndentation(25);
            formContext.AddFieldCheckBox(BestmixToken.UiLabel_Ascending, x => x.Settings.IsSortingOptionsConsumptionAscending, FlagIsDirty).WithIndentation(50);
            // Checking this box adds the consumption settings wizard page and clearing it removes
            // the page, through OnIsIndividualMaterialsSelected.
            formContext.AddFieldCheckBox(BestmixToken.UiLabel_SelectIndividualMaterials, x => x.Settings.IsSelectIndividualMaterials, OnIsIndividualMaterialsSelected);
#pragma warning restore CA2000 // Dipose object
        }

        formContext.AddFieldCheckBox(BestmixToken.UiLabel_ConsolidatedComposition, x => x.Settings.IsConsolidatedComsumption, FlagIsDirty);

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.MultiblendProjectMaterialConsumptionReport.Name)
        {
            formContext.AddFieldCheckBox(BestmixToken.UiLabel_CalculateConsumptionActiveProduct, x => x.Settings.CalculateConsumptionActiveProduct, FlagIsDirty);
        }

        // The entity is bound only after all fields have been added, and the finished form is then
        // published.
        formContext.Entity = Entity;

        ConsumptionSettingsFormContext = formContext;
    }

    /// <summary>
    /// When the box is checked and the wizard has no RecipeConsumptionSettingsViewModel, one is
    /// registered at position 3. When it is cleared and the page exists, the page is unregistered.
    /// The HasPage checks make repeated toggles harmless. If the parent is not a wizard page, only
    /// the dirty flag is set.
    /// </summary>
    private async Task OnIsIndividualMaterialsSelected(bool isSelected)
    {
        if (_parentViewModel is IWizardPageViewModel wizardPageViewModel)
        {
            if (isSelected && !wizardPageViewModel.Wizard.HasPage<RecipeConsumptionSettingsViewModel>())
            {
                // The shared state is passed on as ISharedRecipeConsumption, along with the
                // consumption settings title token.
                var recipeConsumptionSettingsViewmodel = new RecipeConsumptionSettingsViewModel(_sharedState as ISharedRecipeConsumption, BestmixToken.UILabel_ConsumptionSettings);
                await wizardPageViewModel.Wizard.RegisterPage(recipeConsumptionSettingsViewmodel, 3);
            }
            else if (!isSelected && wizardPageViewModel.Wizard.HasPage<RecipeConsumptionSettingsViewModel>())
            {
                await wizardPageViewModel.Wizard.UnregisterPage<RecipeConsumptionSettingsViewModel>();
            }
        }

        await FlagIsDirty(isSelected);
    }

    /// <summary>
    /// Keeps exactly one item-selection page at position 4 that matches the forecast target. For
    /// example, switching from Recipes to Rations first registers the ration page and then
    /// unregisters the recipe page. Any other name leaves the pages as they are but still flags the
    /// entity dirty.
    /// </summary>
    private async Task OnForecastListForSelected(string forecastListForName)
    {
        if (_parentViewModel is IWizardPageViewModel wizardPageViewModel)
        {
            if (forecastListForName == BestmixForecastForType.Recipes.Name)
            {
                if (!wizardPageViewModel.Wizard.HasPage<SelectWithListControlPerfViewModel<ListRecipe>>())
                {
                    // The page is built with the default filter (read permission plus
                    // working-data-set site and customer) and with the Main object index.
                    var filter = GetDefaultEntityFilter<ListRecipe>();
                    var selectRecipe = new SelectWithListControlPerfViewModel<ListRecipe>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true, filter: filter);
                    await wizardPageViewModel.Wizard.RegisterPage(selectRecipe, 4);
                }

                if (wizardPageViewModel.Wizard.HasPage<SelectWithListControlPerfViewModel<ListRation>>())
                {
                    await wizardPageViewModel.Wizard.UnregisterPage<SelectWithListControlPerfViewModel<ListRation>>();
                }
            }
            else if (forecastListForName == BestmixForecastForType.Rations.Name)
            {
                if (!wizardPageViewModel.Wizard.HasPage<SelectWithListControlPerfViewModel<ListRation>>())
                {
                    // This mirrors the recipe branch for rations. The page type differs only in
                    // its generic argument, and HasPage and UnregisterPage tell the two pages
                    // apart by that argument.
                    var filter = GetDefaultEntityFilter<ListRation>();
                    var selectRecipe = new SelectWithListControlPerfViewModel<ListRation>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true, filter: filter);
                    await wizardPageViewModel.Wizard.RegisterPage(selectRecipe, 4);
                }

                if (wizardPageViewModel.Wizard.HasPage<SelectWithListControlPerfViewModel<ListRecipe>>())
                {
                    await wizardPageViewModel.Wizard.UnregisterPage<SelectWithListControlPerfViewModel<ListRecipe>>();
                }
            }
        }

        await FlagIsDirty(forecastListForName);
    }

    /// <summary>
    /// Creates a filter that filters for current user, current user customer and current user site
    /// </summary>
    private NorrorelFilter<TList> GetDefaultEntityFilter<TList>()
        where TList : class, IListObject, new()
    {
        // The read-permission filter is always included. Site and customer filters are added only
        // when TList implements IHasSite or IHasCustomer. For example, a list type with a site but
        // no customer ends up with two filters combined with And.
        var filters = new List<INorrorelFilter>
        {
            new NorrorelFilter<TList>(x => x.HasReadPermission)
        };

        if (typeof(TList).Is<IHasSite>())
        {
            FilterHelper.AddWorkingDataSetSiteFilter(_wds, filters);
        }

        if (typeof(TList).Is<IHasCustomer>())
        {
            FilterHelper.AddWorkingDataSetCustomerFilter(_wds, filters);
        }

        // The collected filters are copied into an array and wrapped in one And filter, so an item
        // must pass all of them.
        return new NorrorelFilter<TList>(NorrorelBooleanOperator.And, [.. filters]);
    }

    /// <summary>
    /// When checked and no site page exists, this loads all sites, keeps the readable ones with an
    /// Id other than -1, and registers them as an Index2 selection page at position 4. When
    /// cleared, it removes the page. The plugin is updated before registering and before
    /// unregistering, and only when the wizard is an IWizardContext; the page change itself happens
    /// either way.
    /// </summary>
    private async Task OnExportFromSitesSelected(bool isSelected)
    {
        if (_parentViewModel is IWizardPageViewModel wizardPageViewModel)
        {
            if (isSelected && !wizardPageViewModel.Wizard.HasPage<SelectWithListControlViewModel<ListSite>>())
            {
                // Every site is fetched through ApiClient and then filtered in memory.
                var allListSites = (await ApiClient.GetListObjects<ListSite>()).Where(x => x.HasReadPermission && x.Id != -1).ToList();
                var selectSites = new SelectWithListControlViewModel<ListSite>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, true, entities: allListSites);

                if (wizardPageViewModel.Wizard is IWizardContext wizard)
                {
                    AddToSaveConfigurationPlugin(wizard, selectSites, 4);
                }

                await wizardPageViewModel.Wizard.RegisterPage(selectSites, 4);
            }
            else if (!isSelected && wizardPageViewModel.Wizard.HasPage<SelectWithListControlViewModel<ListSite>>())
            {
                if (wizardPageViewModel.Wizard is IWizardContext wizard)
                {
                    this.RemoveFromSaveConfigurationPlugin<SelectWithListControlViewModel<ListSite>>(wizard);
                }

                await wizardPageViewModel.Wizard.UnregisterPage<SelectWithListControlViewModel<ListSite>>();
            }
        }

        await FlagIsDirty(isSelected);
    }

    /// <summary>
    /// Works like the export-from-sites handler, but the sites are narrowed further by read
    /// permission on the SiteId property of the ingredient site overlay domain type.
    /// DoPrintSiteAnalysis changes only when the page is actually added or removed, so checking the
    /// box while another handler's site page is present leaves the flag as it was.
    /// </summary>
    private async Task OnPrintSiteAnalysisChecked(bool isSelected)
    {
        if (_parentViewModel is IWizardPageViewModel wizardPageViewModel)
        {
            if (isSelected && !wizardPageViewModel.Wizard.HasPage<SelectWithListControlViewModel<ListSite>>())
            {
                var allListSites = (await ApiClient.GetListObjects<ListSite>()).Where(s => s.HasReadPermission && s.Id != -1).ToList();
                // The second filter applies the domain-type permission on top of the per-site
                // HasReadPermission check above.
                var listSitesFilterdByPermission = Permissions.FilterForGivenDomainTypeSecurityProperty(allListSites, BestmixDomainType.IngredientSiteOverlay, "SiteId", EntityPermission.Read);

                var itemSelectionPage = new SelectWithListControlViewModel<ListSite>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, true, entities: listSitesFilterdByPermission);
                // The flag is set before the page is registered, so the setting is already on when
                // the page appears.
                Entity.Settings.DoPrintSiteAnalysis = true;

                if (wizardPageViewModel.Wizard is IWizardContext wizard)
                {
                    AddToSaveConfigurationPlugin(wizard, itemSelectionPage, 4);
                }

                await wizardPageViewModel.Wizard.RegisterPage(itemSelectionPage, 4);
            }
            else if (!isSelected && wizardPageViewModel.Wizard.HasPage<SelectWithListControlViewModel<ListSite>>())
            {
                Entity.Settings.DoPrintSiteAnalysis = false;

                if (wizardPageViewModel.Wizard is IWizardContext wizard)
                {
                    this.RemoveFromSaveConfigurationPlugin<SelectWithListControlViewModel<ListSite>>(wizard);
                }

                await wizardPageViewModel.Wizard.UnregisterPage<SelectWithListControlViewModel<ListSite>>();
            }
        }

        await FlagIsDirty(isSelected);
    }

    /// <summary>
    /// Follows the same steps as the site-analysis handler, with the same permission filtering of
    /// sites, but drives DoPrintSitePrices. As there, the flag changes only when this handler
    /// itself adds or removes the page.
    /// </summary>
    private async Task OnPrintSitePricesChecked(bool isSelected)
    {
        if (_parentViewModel is IWizardPageViewModel wizardPageViewModel)
        {
            if (isSelected && !wizardPageViewModel.Wizard.HasPage<SelectWithListControlViewModel<ListSite>>())
            {
                var allListSites = (await ApiClient.GetListObjects<ListSite>()).Where(s => s.HasReadPermission && s.Id != -1).ToList();
                var listSitesFilterdByPermission = Permissions.FilterForGivenDomainTypeSecurityProperty(allListSites, BestmixDomainType.IngredientSiteOverlay, "SiteId", EntityPermission.Read);

                var itemSelectionPage = new SelectWithListControlViewModel<ListSite>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, true, entities: listSitesFilterdByPermission);
                Entity.Settings.DoPrintSitePrices = true;

                if (wizardPageViewModel.Wizard is IWizardContext wizard)
                {
                    AddToSaveConfigurationPlugin(wizard, itemSelectionPage, 4);
                }

                await wizardPageViewModel.Wizard.RegisterPage(itemSelectionPage, 4);
            }
            else if (!isSelected && wizardPageViewModel.Wizard.HasPage<SelectWithListControlViewModel<ListSite>>())
            {
                Entity.Settings.DoPrintSitePrices = false;
                // Clearing the box also empties the entity ids in the selections'
                // ObjectCollection3, which the site-analysis handler does not do.
                Entity.Selections.ObjectCollection3.EntityIds.Clear();

                if (wizardPageViewModel.Wizard is IWizardContext wizard)
                {
                    this.RemoveFromSaveConfigurationPlugin<SelectWithListControlViewModel<ListSite>>(wizard);
                }

                await wizardPageViewModel.Wizard.UnregisterPage<SelectWithListControlViewModel<ListSite>>();
            }
        }

        // As in the other handlers, the dirty flag is set even when no page was added or removed.
        await FlagIsDirty(isSelected);
    }
}

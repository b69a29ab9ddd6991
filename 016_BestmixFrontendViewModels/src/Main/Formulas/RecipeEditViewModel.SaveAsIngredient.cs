/*
 * Runs a wizard that saves the current recipe as an ingredient, then opens that ingredient for
 * editing. User settings and data permissions decide which site and customer overlays the wizard
 * pages receive. One SharedIngredient object is handed to the helper and to every page, so they
 * all work on the same result. After the wizard closes, any working copy it opened is closed. On
 * success, the recipe is linked to the ingredient and the ingredient's edit tab is shown and
 * loaded.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Bestmix.Frontend.ViewModels.Wizard;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.SaveAsIngredient;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;

#endregion

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class RecipeEditViewModel : FormulaEditViewModel<Recipe>, ICanSaveAs
{
    public async Task SaveAsIngredient()
    {
        // Returns without showing anything when the save-as-ingredient function is not available.
        if (!HasFunctionSaveAsIngredient) return;

        ListIngredient? startIngredient = null;

        // Preselects the ingredient already linked to the recipe, but only when both it and its
        // template are readable; otherwise the selection page starts with null.
        if (Entity?.SaveAsIngredientId != null && Entity.SaveAsIngredient.HasReadPermission && Entity.SaveAsIngredient.IngredientTemplate.HasReadPermission)
        {
            startIngredient = Entity.SaveAsIngredient;
        }

        // Both flags are stored as JSON, and a missing or null value reads as false.
        var createNewIngredientSiteSpecific = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_SaveAnalysisSiteSpecific.Name).FromJson<bool?>() ?? false;
        var createNewIngredientPriceSiteSpecific = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_SavePricesSiteSpecific.Name).FromJson<bool?>() ?? false;

        var siteStartSiteSpecific = Entity!.Site;
        var customerStartSiteSpecific = Entity.HasCustomer ? Entity.Customer : null;

        // Each of the four checks asks for update permission on one overlay kind. The customer
        // checks short-circuit to false when the recipe has no customer.
        bool siteTempPermissionSiteSpecific = Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(siteStartSiteSpecific,
            BestmixDomainType.IngredientSiteOverlay, nameof(Domain.DomainObjects.IngredientSiteOverlay.SiteId), siteStartSiteSpecific.Id.ToString(), EntityPermission.Update);

        bool customerTempPermissionSiteSpecific = customerStartSiteSpecific != null &&
                                                     Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(customerStartSiteSpecific,
                                                         BestmixDomainType.IngredientCustomerOverlay, nameof(Ingredient.CustomerId), customerStartSiteSpecific.Id.ToString(), EntityPermission.Update);

        bool sitePriceTempPermissionSiteSpecific = Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(siteStartSiteSpecific,
            BestmixDomainType.IngredientPricelistSiteOverlay, nameof(Domain.DomainObjects.IngredientPricelistSiteOverlay.SiteId), siteStartSiteSpecific.Id.ToString(), EntityPermission.Update);

        bool customerPricelistTempPermissionSiteSpecific = customerStartSiteSpecific != null &&
                                                              Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(customerStartSiteSpecific,
                                                                  BestmixDomainType.IngredientPricelistCustomerOverlay, nameof(Ingredient.CustomerId), customerStartSiteSpecific.Id.ToString(), EntityPermission.Update);

        // Without the matching permission, null is passed to the pages instead of the site or
        // customer, so that page receives no site or customer for that overlay.
        var siteSpecific = siteTempPermissionSiteSpecific ? siteStartSiteSpecific : null;
        var customerSpecific = customerTempPermissionSiteSpecific ? customerStartSiteSpecific : null;
        var pricelistSiteSpecific = sitePriceTempPermissionSiteSpecific ? siteStartSiteSpecific : null;
        var pricelistCustomerSpecific = customerPricelistTempPermissionSiteSpecific ? customerStartSiteSpecific : null;

        // True only when a linked ingredient exists and its CustomerId is not -1. With no linked
        // ingredient, the null-to-minus-one comparison is true, but the null check makes the
        // result false.
        bool crossCustomerMode = Entity.SaveAsIngredient?.CustomerId != -1 && Entity.SaveAsIngredient != null;


        // Its Ingredient is read after the wizard closes, both to close the working copy and to
        // open the tab.
        var ingredient = new SharedIngredient();

        var helper = new SaveAsIngredientHelper(this, Entity.Site, Entity.Site, Entity.Customer, createNewIngredientSiteSpecific, createNewIngredientPriceSiteSpecific, true,
            Entity.VisualTotalPriceOnProduct, Entity, Entity, Entity.IngredientPricelist, Entity.SiteId, false, crossCustomerMode, Entity.Id, "", "", Entity);

        ingredient.SaveAsIngredientHelper = helper;

        var analysisViewModel = new SaveAsIngredientAnalysisViewModel(ingredient, Entity.SiteId, siteSpecific, customerSpecific, createNewIngredientSiteSpecific, false, crossCustomerMode, Entity, false);
        var wizardPages = new List<IWizardPageViewModel>()
        {
            new SaveAsSelectIngredientPageViewModel(ingredient, startIngredient, Entity.CustomerId, Entity.AllergenValues, Entity.ClaimValues, Entity.MaterialConstraints, Entity.Composition, Entity.EvaporationFactor, Entity.InclusionRate),
            analysisViewModel
        };

        // The price page is added only when prices are shown, so the wizard has three or four
        // pages and always ends with the declaration page.
        if (ShowPrices)
        {
            wizardPages.Add(new SaveAsIngredientPricesViewModel(ingredient, false, Entity.VisualTotalPriceOnProduct, pricelistSiteSpecific, pricelistCustomerSpecific, Entity, Entity.IngredientPricelist, createNewIngredientPriceSiteSpecific, Entity.SiteId, crossCustomerMode, false));
        }

        wizardPages.Add(new SaveAsIngredientDeclarationViewModel(ingredient, false, Entity.VisualTotalPriceOnProduct, pricelistSiteSpecific, pricelistCustomerSpecific, Entity, Entity.IngredientPricelist, createNewIngredientPriceSiteSpecific, Entity.SiteId, crossCustomerMode, analysisViewModel.SaveAnalysis, false));

        var wizardSettings = new WizardSettings(BestmixToken.UILabel_SaveAsIngredientTitle.WithParams(Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(), Entity.DisplayValue), BestmixImage.SaveRecipeAsIngredient,
            windowUserSetting: UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.WizardSaveAsIngredient, 1200d, 600d),
            isProgressBarCollapsedKey: UserSettingKey.WizardProgressBarIsCollapsed);

        var wizardContext = new WizardContext(wizardPages, wizardSettings);

        // The returned flag decides below whether the recipe is linked and the ingredient opened.
        var wizardResult = await DialogProvider.ShowWizard(wizardContext, this);

        // Runs whether or not the wizard succeeded, so a working copy with a nonzero id is closed
        // even on cancel.
        if (ingredient.Ingredient != null && ingredient.Ingredient.WorkingCopyId != 0)
            await ApiClient.Close(ingredient.Ingredient);

        if (wizardResult)
        {
            if (Permissions.HasDataPermission(Entity, EntityPermission.Update))
            {
                // The ??= keeps an existing link, so a recipe already linked to an ingredient is
                // not repointed. The link is set only with update permission on the recipe.
                Entity.SaveAsIngredientId ??= ingredient.Ingredient.Id;
            }
            // An already open edit tab for the ingredient is brought forward and refreshed to show
            // the saved data. Otherwise a new ingredient edit view model is opened as a tab and
            // then loaded by id.
            var tab = TabManager.GetEditTab(typeof(Ingredient), ingredient.Ingredient.Id) as IEditViewModel;
            if (tab != null)
            {
                await TabManager.OpenTab(tab);
                await tab.RefreshData();
            }
            else
            {
                IEditViewModel vm = new IngredientEditViewModel { TabManager = TabManager };
                await TabManager.OpenTab(vm, NorrorelDomainType.GetByType<Ingredient>(), ingredient.Ingredient.Id);
                await vm.OpenEntity(ingredient.Ingredient.Id);
            }
        }
    }
}

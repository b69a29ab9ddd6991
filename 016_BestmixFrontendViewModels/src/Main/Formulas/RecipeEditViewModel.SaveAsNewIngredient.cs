/*
 * Turns the recipe being edited into a new ingredient through a multi-page wizard, runs the report
 * wizard for this recipe, and chains evaluation optimization with a post-processing wizard. The
 * save path checks permissions and creates an ingredient working copy with the recipe's code and a
 * derived customer. It copies allergens, claims and cocktail enzyme data onto it, then builds
 * wizard pages that share one SharedIngredient state. After the wizard closes it releases the
 * working copy, and on success links the recipe, runs follow-up API functions and opens the
 * ingredient in a new tab.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.SaveAsIngredient;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.ListObjects.Ingredients;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using System.Linq.Expressions;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard;
using Bestmix.Frontend.ViewModels.Main.Customers;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class RecipeEditViewModel : FormulaEditViewModel<Recipe>, ICanSaveAs
{
    /// <summary>
    /// isCustomerSpecific decides whether the ingredient gets a customer; isCustomerReadonly only
    /// reaches the fields page and is overridden when the recipe already has a customer.
    /// </summary>
    private async Task SaveAsNewIngredient(bool isCustomerSpecific, bool isCustomerReadonly)
    {
        // The cached customer for Wds.CustomerId is used only to fill the permission message
        // below.
        ListCustomer selectedCustomer = ApiClient.ListObjectCache.Get<ListCustomer>(Wds.CustomerId, true);
        // Only customer-specific saves check the customer-level create right, and this check runs
        // before the function check, so a user lacking both sees the customer message.
        if (isCustomerSpecific && !CanUserCreateEntityWithSpecificCustomer(Wds.CustomerId, selectedCustomer))
        {
            // Task.FromResult wraps the synchronous message box result so it can be awaited;
            // nothing has been created at this point.
            await Task.FromResult(DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoCreatePermissionsForSpecificCustomer.WithParams(selectedCustomer.Code, selectedCustomer.DescriptionOrNoDescription), BestmixToken.MsgBox_NoPermissions, MsgBoxButton.Ok, MsgBoxImage.Error));
            return;
        }

        if (!HasFunctionSaveAsIngredient)
        {
            return;
        }

        // -1 means no customer, as the checks on Entity.CustomerId and the customer filter below
        // also treat it; a general ingredient keeps -1.
        int correctCustomerIdForGetCompositionMaterialRulesForMaterialListObjects = -1;
        if (isCustomerSpecific)
        {
            // The recipe's own customer wins over Wds; for example, a recipe with customer 7 gives
            // 7 whatever Wds.CustomerId holds, and isCustomerReadonly is cleared before it goes to
            // the fields page.
            if (Entity.CustomerId != -1)
            {
                correctCustomerIdForGetCompositionMaterialRulesForMaterialListObjects = Entity.CustomerId;
                isCustomerReadonly = false;
            }
            else if (Wds.CustomerId <= -1)
            {
                // When neither the recipe nor Wds has a customer, 0 is sent rather than -1: recipe
                // -1 and Wds -1 gives 0, while recipe -1 and Wds 5 gives 5.
                correctCustomerIdForGetCompositionMaterialRulesForMaterialListObjects = 0;
            }
            else
            {
                correctCustomerIdForGetCompositionMaterialRulesForMaterialListObjects = Wds.CustomerId;
            }
        }

        // The filter follows the recipe's customer, not the value computed above.
        var customerFilter = CreateCustomerFilterForSaveAsNewIngredient(Entity.CustomerId);
        // The two chained arguments give the new ingredient the recipe's code and set its
        // CustomerId foreign key to the computed value.
        ApiFunctionWithArgumentCollection newArgumentCollection = new(new ApiFunctionWithArgument(NorrorelApiFunction.SetCode, new FunctionArgument { String = Entity.Code }), new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument() { String = "CustomerId", Int = correctCustomerIdForGetCompositionMaterialRulesForMaterialListObjects }));
        // The ingredient comes back as a working copy, which is closed after the wizard at the end
        // of this method.
        var ingredient = await ApiClient.Create<Ingredient>(newArgumentCollection.ComposeChainedFunctionArgument());
        // Without this setting the descriptions stay as returned by Create.
        if (_applicationSettings.UpdateIngredientDecriptions)
        {
            ingredient.Description = Entity.Description;
            ingredient.ExtendedDescription = Entity.ExtendedDescription;
        }

        // Empty allergen values are dropped and the rest go through NorrorelCloner.Clone before
        // AllergenHelper transforms each status on the ingredient's collection.
        ingredient.AllergenValues = new AllergensCollection(NorrorelCloner.Clone(Entity.AllergenValues.WithoutEmpty()));
        ingredient.AllergenValues.ForEach(AllergenHelper.TransformStatusToPresentAndCC);

        ingredient.ClaimValues = ClaimHelper.GetIngredientClaimValues(Entity.ClaimValues);

        SaveAsIngredientCocktailEnzymeHelper.UpdateCocktailEnzyme(Entity.MaterialConstraints, Entity.Composition, Entity.EvaporationFactor, Entity.InclusionRate, ingredient);

        // Both settings are stored as JSON; a missing or null value becomes false through
        // GetValueOrDefault.
        bool saveSnapshotPrice = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_SavePricesSiteSpecific.Name).FromJson<bool?>().GetValueOrDefault();
        bool saveAnalysisSiteSpecific = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_SaveAnalysisSiteSpecific.Name).FromJson<bool?>().GetValueOrDefault();

        var siteOfRecipe = Entity.Site;
        var customer = Entity.HasCustomer ? Entity.Customer : null;
        // Each overlay needs Update permission keyed by the recipe's site id or customer id; both
        // customer checks are false when the recipe has no customer.
        var hasIngredientSiteOverlayPermission = Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(siteOfRecipe, BestmixDomainType.IngredientSiteOverlay, nameof(Domain.DomainObjects.IngredientSiteOverlay.SiteId), siteOfRecipe.Id.ToString(), EntityPermission.Update, true);
        var hasIngredientCustomerOverlayPermission = customer != null && Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(customer, BestmixDomainType.IngredientCustomerOverlay, nameof(Ingredient.CustomerId), customer.Id.ToString(), EntityPermission.Update, true);
        var hasIngredientPriceListSiteOverlayPermission = Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(siteOfRecipe, BestmixDomainType.IngredientPricelistSiteOverlay, nameof(Domain.DomainObjects.IngredientPricelistSiteOverlay.SiteId), siteOfRecipe.Id.ToString(), EntityPermission.Update, true);
        var hasIngredientPriceListCustomerOverlayPermission = customer != null && Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(customer, BestmixDomainType.IngredientPricelistCustomerOverlay, nameof(Ingredient.CustomerId), customer.Id.ToString(), EntityPermission.Update, true);

        // An overlay target is passed to the pages only when its permission holds, otherwise null.
        var ingredientSiteOverlaySite = hasIngredientSiteOverlayPermission ? siteOfRecipe : null;
        var ingredientCustomerOverlayCustomer = hasIngredientCustomerOverlayPermission ? customer : null;


        var ingredientPricelistSiteOverlaySite = hasIngredientPriceListSiteOverlayPermission ? siteOfRecipe : null;
        // Despite its name this holds the recipe's customer when the price-list customer overlay
        // is permitted.
        var ingredientPricelistCustomerOverlaySite = hasIngredientPriceListCustomerOverlayPermission ? customer : null;

        var helper = new SaveAsIngredientHelper(this, Entity.Site, Entity.Site, Entity.Customer, saveAnalysisSiteSpecific,
                                                    saveSnapshotPrice, true, Entity.VisualTotalPriceOnProduct, Entity, Entity,
                                                    Entity.IngredientPricelist, Entity.SiteId, isNewIngredient: true,
                                                    createCustomerSpecific: isCustomerSpecific, Entity.Id, "", "", Entity);
        // One SharedIngredient pairs the ingredient with the helper and is handed to the analysis,
        // prices and declaration pages, and it is read again after the wizard closes.
        var sharedState = new SharedIngredient(ingredient, helper);
        // Kept in a variable because its SaveAnalysis value is passed to the declaration page.
        var saveAsIngredientAnalysisVm = new SaveAsIngredientAnalysisViewModel(sharedState, Entity.SiteId, ingredientSiteOverlaySite, ingredientCustomerOverlayCustomer, saveAnalysisSiteSpecific, true, isCustomerSpecific, Entity);

        // Page order is template, new fields, analysis, optional prices, then declaration; the
        // template page is limited to the general or the customer permission version.
        var pages = new List<IWizardPageViewModel>
        {
            new SelectIngredientTemplateViewModel(ingredient, !isCustomerSpecific ? [PermissionVersions.HasCustomerPermissionVersion.General.Name] : [PermissionVersions.HasCustomerPermissionVersion.Customer.Name]),
            new ChangeNewIngredientFieldsViewModel(ingredient, customerFilter, IngredientFormOrigin.SaveAsNew, isCustomerSpecific, isCustomerReadonly),
            saveAsIngredientAnalysisVm,
        };
        // The prices page is added only when prices are shown, so the declaration page is fourth
        // or fifth.
        if (ShowPrices)
        {
            pages.Add(new SaveAsIngredientPricesViewModel(sharedState, isNewIngredient: true, Entity.VisualTotalPriceOnProduct, ingredientPricelistSiteOverlaySite, ingredientPricelistCustomerOverlaySite, Entity, Entity.IngredientPricelist, saveSnapshotPrice, Entity.SiteId, createCustomerSpecific: isCustomerSpecific));
        }

        // The declaration page takes the same price-list overlay targets as the prices page.
        pages.Add(new SaveAsIngredientDeclarationViewModel(sharedState, isNewIngredient: true, Entity.VisualTotalPriceOnProduct, ingredientPricelistSiteOverlaySite, ingredientPricelistCustomerOverlaySite, Entity, Entity.IngredientPricelist, saveSnapshotPrice, Entity.SiteId, createCustomerSpecific: isCustomerSpecific, saveAsIngredientAnalysisVm.SaveAnalysis));

        // The title combines the recipe's domain type name, lowercased for the UI language, with
        // its display value.
        var sharedIngredientTranslateToken = BestmixToken.UILabel_SaveAsIngredientTitle.WithParams(Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(), Entity.DisplayValue);
        // Window size comes from the user setting for this wizard, defaulting to 1200 by 600.
        var wizardSettings = new WizardSettings(sharedIngredientTranslateToken, BestmixImage.SaveRecipeAsIngredient, UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.WizardSaveAsIngredient, 1200d, 600d), UserSettingKey.WizardProgressBarIsCollapsed);
        var wizardContext = new WizardContext(pages, wizardSettings);
        var dialogResult = await DialogProvider.ShowWizard(wizardContext, this);

        // The working copy is closed whether the wizard was finished or cancelled; a WorkingCopyId
        // of 0 means none is open.
        if (sharedState.Ingredient != null && sharedState.Ingredient.WorkingCopyId != 0)
        {
            //Remove the current entity of the wizard
            await ApiClient.Close(sharedState.Ingredient);
        }

        if (dialogResult)
        {
            // The recipe remembers the new ingredient only when the user may update the recipe;
            // the original ingredient variable still supplies the Id here.
            if (Permissions.HasDataPermission(Entity, EntityPermission.Update))
            {
                Entity.SaveAsIngredientId = ingredient.Id;
            }

            // Customer-specific ingredients are registered with the customer's own materials as a
            // list of one (Id, true) pair plus the customer id.
            if (ingredient.CustomerId != -1)
            {
                await ExecuteFunction(ApiFunction.UpdateCustomerOwnMaterials, new FunctionArgument().WithJsonObject(new List<(int IngredientId, bool NewIngredient)> { (ingredient.Id, true) }).WithInt(ingredient.CustomerId));
            }

            // Default site availability is applied only when the application setting is on.
            if (_applicationSettings.IngredientsDefaultSiteAvailability)
            {
                await ExecuteFunction(ApiFunction.SetIngredientsDefaultSiteAvailability, new IngredientProductionProperty(), new FunctionArgument().WithIntList([ingredient.Id]));
            }

            // The edit view model shares this view's TabManager; its tab is opened before the
            // entity is loaded into it.
            var vm = new IngredientEditViewModel { TabManager = TabManager };
            await TabManager.OpenTab(vm, ingredient.GetMappedDomainType(), ingredient.Id);
            await vm.OpenEntity(ingredient.Id);
        }
    }

    /// <summary>
    /// A recipe without a customer (-1) gets an empty filter; otherwise the choice is limited to -1
    /// and the recipe's customer, so 42 gives ids -1 and 42.
    /// </summary>
    private NorrorelFilter<ListCustomer> CreateCustomerFilterForSaveAsNewIngredient(int recipeCustomerId)
    {
        if (recipeCustomerId == -1)
        {
            return new NorrorelFilter<ListCustomer>();
        }

        List<int> customerIdsToFilterOn = new() { -1, recipeCustomerId };
        return new NorrorelFilter<ListCustomer>(x => x.Id, customerIdsToFilterOn, false);
    }

    /// <summary>
    /// Returns early when the user lacks the function for the requested report kind, item or
    /// overview.
    /// </summary>
    protected override async Task ShowReportWizard(bool isItemReport)
    {
        if ((isItemReport && !HasFunctionItemReport) || (!isItemReport && !HasFunctionOverviewReport))
        {
            return;
        }

        var selectedIds = new List<int> { Entity.Id };
        var helper = new ReportWizardHelper<Recipe, ListRecipe>(this, isItemReport, this);

        // Template report definitions are refreshed first so the report definition filter below
        // uses the template's current selections.
        await RefreshTemplateReportDefinitions();
        var templateReportDefinitions = RecipeTemplate.ReportDefinitionSelections.Select(rd => rd.ReportDefinitionId).ToList();

        bool hasIgnoreBlockedRecipePermission = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe);
        // Blocked recipes are excluded from report entities unless the user holds the
        // ignore-blocked permission, in which case no filter is passed.
        NorrorelFilter<ListRecipe> blockedRecipeFilter = new NorrorelFilter<ListRecipe>(x => x.BlockedRecipe, NorrorelFilterOperator.EQ, false);

        // Analysis on end product is switched off only when it was on, and the finally block
        // switches it back even if the wizard throws.
        bool resetAnalysisOnEndProduct = Entity.CalculateAnalysisOnEndProduct;
        if (resetAnalysisOnEndProduct)
        {
            await ExecuteSharedFunction(SharedFunction.FormulaSetCalculateAnalysisOption, Entity, new FunctionArgument { Bool = false });
        }
        try
        {
            // The wizard receives a NorrorelCloner.Clone result of the recipe instead of Entity
            // itself, with only the current recipe selected.
            await helper.ShowReportWizard(NorrorelCloner.Clone(Entity), new NorrorelFilter<ListReportDefinition>(x => x.Id, templateReportDefinitions, true), reportEntityFilter: hasIgnoreBlockedRecipePermission ? null : blockedRecipeFilter, selectedEntityItems: selectedIds, executeCustomValidation: ReportWizardHelper<Recipe, ListRecipe>.ExecuteCustomValidationForStatus);
        }
        finally
        {
            if (resetAnalysisOnEndProduct)
            {
                await ExecuteSharedFunction(SharedFunction.FormulaSetCalculateAnalysisOption, Entity, new FunctionArgument { Bool = true });
            }
        }
    }

    /// <summary>
    /// The post-processing wizard is shown only when ApplyEvaluationOptimization(true) returns
    /// true.
    /// </summary>
    private async Task ApplyPostProcessing()
    {
        if (await ApplyEvaluationOptimization(true))
        {
            await ShowPostProcessingWizard();
        }
    }
}

/*
 * Finishes the save-as-ingredient wizard. It checks the price choices, may ask for an audit-trail
 * reason, and then saves the formula as an ingredient in one of two ways, chosen by the source
 * formula's domain type. Rations and recipes run the caller's save callback and then post the
 * price through their own server function. Products put analysis and price arguments, taken from
 * the analysis page and this page, into one server call. Application settings are loaded in
 * OnInitialized and are read later by OnFinish and SaveFromProduct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.UserSettings;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.SaveAsIngredient;

/// <summary>
/// The attribute points at the base page type, so this finisher is shown with the same view as the
/// ordinary prices page.
/// </summary>
[UseViewFrom(typeof(SaveAsIngredientPricesViewModel))]
public class SaveAsIngredientPricesFinisherViewModel : SaveAsIngredientPricesViewModel, IWizardFinisher, IHasFieldErrors
{
    /// <summary>
    /// One instance is created per page; the reason dialog edits it, and its text is later passed
    /// to whichever save path runs.
    /// </summary>
    private readonly AuditTrailReasonForChange _reasonForChange;
    /// <summary>
    /// Only the names Ration, Recipe and Product select a save path in OnFinish; any other name
    /// skips saving, and OnFinish still returns true if no errors were found.
    /// </summary>
    private readonly string                    _sourceFormulaDomainType;
    /// <summary>
    /// Assigned only in OnInitialized, so it is null until that has run.
    /// </summary>
    private          ApplicationSettings       _applicationSettings;
    /// <summary>
    /// Used only on the ration and recipe path, where it is awaited before the prices are sent.
    /// </summary>
    private          Func<Task<bool>>          _onSave;

    /// <summary>
    /// OnFinish adds entries keyed by the helper property paths of missing fields, such as
    /// "SaveAsIngredientHelper.SelectedPriceList".
    /// </summary>
    public override NorrorelFieldErrors FieldErrors { get; } = new();

    public SaveAsIngredientPricesFinisherViewModel(ISharedIngredient sharedState,
        bool                                                         isNewIngredient,
        double?                                                      totalPrice,
        Bestmix.Domain.ListObjects.ListSite                          entitySite,
        Bestmix.Domain.ListObjects.ListCustomer                      entityCustomer,
        Formula                                                      formula,
        Bestmix.Domain.ListObjects.ListIngredientPricelist?          entityPriceList,
        bool                                                         savePricesSiteSpecific,
        int                                                          recipeSiteId,
        bool                                                         createCustomerSpecific,
        Func<Task<bool>>                                             onSave                 = null,
        bool                                                         saveEntireRation       = false
    ) : base(sharedState,
        isNewIngredient,
        totalPrice,
        entitySite,
        entityCustomer,
        formula,
        entityPriceList,
        savePricesSiteSpecific,
        recipeSiteId,
        createCustomerSpecific,
        saveEntireRation)
    {
        // The default reason is the translated save-as-ingredient field label, used unless the
        // dialog changes it.
        _reasonForChange         = new AuditTrailReasonForChange {ReasonForChange = BestmixToken.Field_SaveAsIngredient.TokenTranslatedValue};
        _sourceFormulaDomainType = formula.GetMappedDomainType().Name;
        _onSave                  = onSave;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // The settings are built from the client context after base initialization and decide
        // whether the reason dialog is shown.
        _applicationSettings = new ApplicationSettings(ClientContext);
        // A CustomerId of -1 means no customer; an ingredient that has a customer always turns on
        // customer-specific creation.
        if (_sharedState.Ingredient.CustomerId != -1)
        {
            SaveAsIngredientHelper.CreateCustomerSpecific = true;
        }
    }

    public virtual async Task<bool> OnFinish()
    {
        // Both collections are cleared so each finish attempt is judged only on the current input.
        Errors.Clear();
        FieldErrors.Clear();

        // All field and permission checks apply only when a price is being saved; otherwise the
        // flow goes straight to the reason dialog and the save.
        if (SaveAsIngredientHelper.SavePrice)
        {
            if (SaveAsIngredientHelper.SelectedPriceList == null)
            {
                FieldErrors.AddError(this, "SaveAsIngredientHelper.SelectedPriceList",
                    NorrorelTranslateToken.RequiredValue);
            }

            // A customer or site is required only while its lookup is visible, so hidden lookups
            // never block finishing.
            if (SaveAsIngredientHelper.PriceIsCustomerLookupVisible &&
                SaveAsIngredientHelper.CustomerForPriceOverlay == null)
            {
                FieldErrors.AddError(this, "SaveAsIngredientHelper.CustomerForPriceOverlay",
                    NorrorelTranslateToken.RequiredValue);
            }

            if (SaveAsIngredientHelper.PriceIsSiteLookupVisible && SaveAsIngredientHelper.SiteForPriceOverlay == null)
            {
                FieldErrors.AddError(this, "SaveAsIngredientHelper.SiteForPriceOverlay",
                    NorrorelTranslateToken.RequiredValue);
            }

            // One general message is added however many fields are missing.
            if (FieldErrors.Any())
            {
                Errors.Add(BestmixToken.UILabel_FillInRequiredFields);
            }

            // Missing-field errors do not return here, so permission messages can be added
            // alongside them; these checks run only for General mode with a list chosen.
            if (SaveAsIngredientHelper.SelectedPriceList != null && SaveAsIngredientHelper.SelectedPriceModeName == BestmixIngredientSaveAs.General.Name)
            {
                // List rights are needed when the ingredient has no customer or the list itself
                // belongs to a customer. For example, ingredient customer 7 with list customer -1
                // skips this and goes on to the overlay check.
                if (
                    _sharedState.Ingredient.CustomerId == -1 ||
                    SaveAsIngredientHelper.SelectedPriceList.CustomerId != -1)
                {
                    if (!SaveAsIngredientHelper.SelectedPriceList.HasUpdatePermission)
                    {
                        Errors.Add(BestmixToken.UILabel_NoUpdateRightsOnIngredientPriceList);
                        // Errors is non-empty here, so this returns false and skips the customer
                        // overlay check.
                        return !Errors.Any();
                    }
                }

                // For a customer ingredient, update permission on the customer overlay data, keyed
                // by that customer id, is also required.
                if (_sharedState.Ingredient.CustomerId != -1)
                {
                    var hasPermissions =
                        Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey
                        (
                            _sharedState.Ingredient.Customer,
                            BestmixDomainType.IngredientCustomerOverlay,
                            nameof(_sharedState.Ingredient.CustomerId),
                            _sharedState.Ingredient.CustomerId.ToString(),
                            Norrorel.Framework.Enums.EntityPermission.Update
                        );

                    if (!hasPermissions)
                    {
                        Errors.Add(BestmixToken.UILabel_NoUpdateRightsOnIngredientPriceList);
                    }
                }
            }
        }

        // Any validation error ends the method with false before anything is saved.
        if (Errors.Any())
        {
            return !Errors.Any();
        }
        
        // The reason dialog appears only when both audit settings are on and the ingredient
        // already exists; new ingredients skip it.
        if (_applicationSettings.IngredientAuditTrailAskReasonForChange)
        {
            if (_applicationSettings.IngredientAuditTrailAnalysisValues &&
                !SaveAsIngredientHelper.IsNewIngredient)
            {
                var message = new ReasonForChangeViewModel(_reasonForChange);
                                
                // Cancelling the dialog aborts with false and nothing is saved.
                if (! await DialogProvider.ShowDialog(message, this))
                {
                    return false;
                }
            }
        }

        // The using block disposes the busy indicator when the save ends, including when a call
        // throws.
        using (var busyIndicator = new BusyIndicator(this, this))
        {
            switch (_sourceFormulaDomainType)
            {
                case nameof(Bestmix.Domain.DomainObjects.Formulas.Ration):
                case nameof(Bestmix.Domain.DomainObjects.Formulas.Recipe):
                    // Only this path copies the reason onto the ingredient itself; the product
                    // path sends it inside the function argument.
                    _sharedState.Ingredient.ReasonForChange = _reasonForChange.ReasonForChange;
                    // The callback must finish before SavePrices runs.
                    await _onSave();
                    await SavePrices();
                    break;
                case nameof(Bestmix.Domain.DomainObjects.Formulas.Product):
                    await SaveFromProduct();
                    break;
            }

        }
        
        // Errors is checked again after the save, so an error recorded during it makes the result
        // false.
        return !Errors.Any();
    }
    
    private async Task SavePrices()
    {
        // When no price is saved, this sends nothing to the server.
        if (SaveAsIngredientHelper.SavePrice)
        {
            var selectedMode = SaveAsIngredientHelper.SelectedPriceModeName;
            // The owner is the customer id for customer-specific mode, the site id for
            // site-specific mode, and null for General. The overlays are dereferenced directly;
            // OnFinish only demands them while their lookups are visible.
            int? ownerId = selectedMode == BestmixIngredientSaveAs.CustomerSpecific.Name
                ? SaveAsIngredientHelper.CustomerForPriceOverlay.Id
                : selectedMode == BestmixIngredientSaveAs.SiteSpecific.Name
                    ? SaveAsIngredientHelper.SiteForPriceOverlay.Id
                    : null;

            var argument = new SaveAsIngredientPriceArg(SaveAsIngredientHelper.IsNewIngredient,
                SaveAsIngredientHelper.Price,
                SaveAsIngredientHelper.SelectedPriceList.Id,
                selectedMode, 
                ownerId
            );

            // The shared ingredient is sent together with the price argument.
            await ExecuteFunction(ApiFunction.SaveAsIngredientProcessPrice
                , _sharedState.Ingredient
                , argument
            );
        }
    }

    private async Task SaveFromProduct()
    {
        var argumentList = new List<SaveProductsAsIngredientArg>();


        // Analysis settings come from the wizard's analysis page, while price settings come from
        // this page's helper.
        var analysisPage = Wizard.GetPage<SaveAsIngredientAnalysisViewModel>();
        var mode = analysisPage.SaveAsIngredientHelper.SelectedAnalysisModeName;
        int? ownerId = mode == BestmixIngredientSaveAs.CustomerSpecific.Name
            ? analysisPage.SaveAsIngredientHelper.CustomerForAnalysisOverlay.Id
            : mode == BestmixIngredientSaveAs.SiteSpecific.Name
                ? analysisPage.SaveAsIngredientHelper.SiteForAnalysisOverlay.Id
                : null;

        // The user setting is stored as JSON; a missing or null value counts as false.
        var alwaysExecute = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsAlwaysExecute.Name).FromJson<bool?>() ?? false;

        // Only customer-specific mode uses the customer save-as name; every other mode, General
        // included, uses the site name.
        var ingredientName = mode == BestmixIngredientSaveAs.CustomerSpecific.Name
            ? _applicationSettings.IngredientAnalysisCustomerSaveAsName
            : _applicationSettings.IngredientAnalysisSiteSaveAsName;
        var analysisArgument = new SaveAsIngredientAnalysisArg
        (
            analysisPage.SaveAsIngredientHelper.IsNewIngredient,
            analysisPage.SaveAsIngredientHelper.HasAnalysis.Analysis,
            analysisPage.SaveAsIngredientHelper.HasNutrientConstraints.NutrientConstraints,

            mode,
            ownerId,

            ingredientName,                          //Name
            analysisPage.SaveAsIngredientHelper.FormulaSiteId,         //SiteId
            alwaysExecute,                           //Execute

            SaveAsIngredientHelper.Ingredient.EnzymeTypeName,
            SaveAsIngredientHelper.Ingredient.EnzymeInclusionRate,
            SaveAsIngredientHelper.Ingredient.EnzymeInclusionRateNutritionalRaises
        );

        var priceMode = SaveAsIngredientHelper.SelectedPriceModeName;
        // Unlike SavePrices, the null-conditional access gives a null owner instead of throwing
        // when the overlay is unset.
        var priceOwnerId = priceMode == BestmixIngredientSaveAs.CustomerSpecific.Name
            ? SaveAsIngredientHelper.CustomerForPriceOverlay?.Id
            : priceMode == BestmixIngredientSaveAs.SiteSpecific.Name
                ? SaveAsIngredientHelper.SiteForPriceOverlay?.Id
                : null;

        // With no price to save the price argument is null, and the SavePrice flag is passed
        // separately as well.
        var priceArgument = SaveAsIngredientHelper.SavePrice ? new SaveAsIngredientPriceArg
        (
            SaveAsIngredientHelper.IsNewIngredient,
            SaveAsIngredientHelper.Price,
            SaveAsIngredientHelper.SelectedPriceList.Id,
            priceMode,
            priceOwnerId
        ) : null;
        
        // The function takes a list, but one entry is built per finish.
        argumentList.Add(new SaveProductsAsIngredientArg
            (
                analysisArgument,
                priceArgument,
                SaveAsIngredientHelper.FormulaId,
                SaveAsIngredientHelper.Ingredient.WorkingCopyId,
                SaveAsIngredientHelper.SavePrice,
                _reasonForChange.ReasonForChange
            )
        );
        
        // A new empty Recipe is passed as the target object; the data travels in the JSON argument
        // list.
        await ExecuteFunction(ApiFunction.SaveProductsAsIngredients
            , new Bestmix.Domain.DomainObjects.Formulas.Recipe()
            , new FunctionArgument().WithJsonObject(argumentList)
        );
    }

    /// <summary>
    /// The go-to-finish button reuses this page's display token.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
    /// <summary>
    /// Returns false.
    /// </summary>
    public bool FinishFast => false;
}

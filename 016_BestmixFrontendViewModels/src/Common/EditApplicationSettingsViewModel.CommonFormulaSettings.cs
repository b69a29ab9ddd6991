/*
 * Builds the form contexts for the application settings dialog, binding each field to WorkingCopy,
 * the settings object being edited. Each Create method adds a title and then fields in display
 * order, with edit handlers that write the new value straight into WorkingCopy. It then sets the
 * form's Entity to WorkingCopy. The pricing form shares state with the view model: the action
 * lookup recomputes a visibility flag, and the default-price field reads that flag through a
 * dynamic callback. The same field shows a postfix token built from the base currency and weight
 * units. The common formula form adds most fields only when the caller supplies a binding, so each
 * caller picks its own subset.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Common;

public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    /// <summary>
    /// Builds the unit text shown after price fields as the currency description, " / ", then the
    /// weight description. When a unit is null, the ?. yields null, which string concatenation
    /// treats as empty, so a missing currency gives text that begins with " / ". The token changes
    /// only when this method runs.
    /// </summary>
    private void SetPricePostfixToken()
    {
        string postfix = WorkingCopy.BaseUnitCurrency?.DescriptionOrNoDescription + " / " +
                         WorkingCopy.BaseUnitWeight?.DescriptionOrNoDescription;
        
        PriceWeightUnitToken = NorrorelTranslateToken.FromText(postfix);
    }
    
    // PRICING: Recipe

    private NorrorelFormContext<ApplicationSettings> 
        CreateRationActionWhenNoIngredientPriceFormContext()
    {
        NorrorelFormContext<ApplicationSettings> formContext = new NorrorelFormContext<ApplicationSettings>();
        
        formContext.AddFieldTitle(
            BestmixToken.Navigation_ActionWhenIngredientPriceIsMissing);
        
        // Choosing an action stores its name and at once recomputes the flag that shows or hides
        // the default-price field, so the form toggles that field while it stays open.
        formContext.AddFieldEnumLookup(
            BestmixToken.Field_WhenPriceIsMissing,
            x => x.RationNoIngredientPriceActionName,
            enumList: BestmixPriceAction.GetAll(),
            async (arg) =>
            {
                WorkingCopy.RationNoIngredientPriceActionName = arg;
                SetIsVisibleRationNoIngredientPricePrice();
                // The handler has nothing asynchronous to wait on; awaiting an already completed
                // task lets the lambda fit the async delegate signature and finishes
                // synchronously.
                await Task.FromResult(true);
            },
            displayWidth: Norrorel.Framework.Enums.DisplayWidth.Width300);
        
        // The number of decimals for the default price comes from the user's general setting for
        // price values, which is stored as JSON.
        var priceDecimalSetting = UserSettingsService.Data
            .GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals
                .Name);
        
        // A missing setting falls back to 2 decimals; a stored value of 3 deserializes to 3, and
        // the field then shows three decimals.
        int decimals = priceDecimalSetting == null
            ? 2
            : priceDecimalSetting.FromJson<int>();
        
        // Visibility and postfix are passed as lambdas, so the form reads the current property
        // values each time it evaluates them rather than the values at construction. This is why
        // the flag and token can be set after the field is added.
        formContext.AddFieldNumeric(
                BestmixToken.Field_DefaultPrice,
                x => x.RationNoIngredientPricePrice,
                Norrorel.Framework.Enums.DisplayWidth.Width150,
                async (arg) =>
                {
                    WorkingCopy.RationNoIngredientPricePrice = arg;  
                    await Task.FromResult(true);
                })
            .WithNumberOfDecimals(decimals)
            .WithDynamicIsVisible(() => IsVisibleRationNoIngredientPricePrice)
            .WithDynamicPostfixToken(() => PriceWeightUnitToken);

        formContext.AddFieldCheckBox(
            BestmixToken.Field_AskPrice,
            x => x.RationNoIngredientPriceAsk,
            async (arg) =>
            {
                WorkingCopy.RationNoIngredientPriceAsk = arg;
                await Task.FromResult(true);
            });
        
        // Entity is assigned after the fields exist, so the selector expressions read their
        // initial values from WorkingCopy.
        formContext.Entity = WorkingCopy;
        
        // Initialises the postfix and the visibility from the stored values. Without this, the
        // price field would start hidden even when the saved action is Price, because the flag
        // stays false until the lookup is edited.
        SetPricePostfixToken();
        SetIsVisibleRationNoIngredientPricePrice();
        
        return formContext;
    }

    /// <summary>
    /// Backs the flag that decides whether the recipe default-price field is shown.
    /// </summary>
    private bool _isVisibleRecipeNoIngredientPricePrice;
    public bool IsVisibleRecipeNoIngredientPricePrice
    {
        get { return _isVisibleRecipeNoIngredientPricePrice; }
        // Raises PropertyChanged only on a real change, so setting an equal value does not refresh
        // bindings.
        set 
        {
            if (_isVisibleRecipeNoIngredientPricePrice == value) 
                return;
            _isVisibleRecipeNoIngredientPricePrice = value;
            OnPropertyChanged();
        }
    }

    
    /// <summary>
    /// True only when the recipe's missing-price action name equals the Price action's name; any
    /// other action, or a null name, makes it false.
    /// </summary>
    private void SetIsVisibleRecipeNoIngredientPricePrice()
    {
        IsVisibleRecipeNoIngredientPricePrice =
            WorkingCopy.RecipeNoIngredientPriceActionName ==
            BestmixPriceAction.Price.Name;
    }
    
    // PricingRation
    
    private NorrorelFormContext<ApplicationSettings> CreateRationUseProductionParametersAsConstraintsFormContext()
    {
        // Builds three independent checkboxes for ration optimisation. Each handler writes only
        // its own value to WorkingCopy and no other field depends on them, so their order affects
        // only the display.
        NorrorelFormContext<ApplicationSettings> formContext = new NorrorelFormContext<ApplicationSettings>();
        
        formContext.AddFieldTitle(
            BestmixToken.Navigation_UseProductionParametersAsConstraints);
        
        formContext.AddFieldCheckBox(
            BestmixToken.Field_UseMaterialThreshold,
            x => x.RationUseThresholdAsProductionMinimum,
            async (arg) =>
            {
                WorkingCopy.RationUseThresholdAsProductionMinimum = arg;
                await Task.FromResult(true);
            });

        formContext.AddFieldCheckBox(
            BestmixToken.Field_UseMaterialMaxCapacity,
            x => x.RationUseMaterialMaxCapacityForOptimization,
            async (arg) =>
            {
                WorkingCopy.RationUseMaterialMaxCapacityForOptimization = arg;
                await Task.FromResult(true);
            });

        formContext.AddFieldCheckBox(
            BestmixToken.Field_UseMaterialRoundingFactor,
            x => x.RationUseRoundingFactorAsStepValue,
            async (arg) =>
            {
                WorkingCopy.RationUseRoundingFactorAsStepValue = arg;
                await Task.FromResult(true);
            });
        
        formContext.Entity = WorkingCopy;
        
        return formContext;
    }

    /// <summary>
    /// Follows the same pattern as the recipe flag, but is driven by the ration action and read by
    /// the ration default-price field's dynamic visibility.
    /// </summary>
    private bool _isVisibleRationNoIngredientPricePrice;
    public bool IsVisibleRationNoIngredientPricePrice
    {
        get { return _isVisibleRationNoIngredientPricePrice; }
        set 
        {
            if (_isVisibleRationNoIngredientPricePrice == value) 
                return;
            _isVisibleRationNoIngredientPricePrice = value;
            OnPropertyChanged();
        }
    }

    
    /// <summary>
    /// Recomputed when the form is built and after every edit of the ration action lookup; for
    /// example, picking the Price action makes it true and shows the default price.
    /// </summary>
    private void SetIsVisibleRationNoIngredientPricePrice()
    {
        IsVisibleRationNoIngredientPricePrice =
            WorkingCopy.RationNoIngredientPriceActionName ==
            BestmixPriceAction.Price.Name;
    }

    // Common Formula Settings
    
        // Advanced form: met optionele velden
    private NorrorelFormContext<ApplicationSettings> CreateCommonFormulaSettingsFormContext(
        NorrorelImage dialogImage,
        FormFieldBinding<bool, object> reportIngredientAvailabilityBinding,
        FormFieldBinding<bool, object>? calculateSupplySumRatioBinding,
        FormFieldBinding<bool, object>? applyIngredientAvailabilityBinding = null,
        FormFieldBinding<bool, object>? allowSubOptimalDMBinding = null,
        FormFieldBinding<bool, object>? recipesDefaultSiteAvailabilityBinding = null,
        FormFieldBinding<bool, object>? generalSubRecipesUnavailableInCustomerRecipesBinding = null,
        FormFieldBinding<string, string>? recipesPostProcessingMinimalOptimizationStatusBinding = null,
        FormFieldBinding<string, string>? postProcessingSortingOrderBinding = null,
        FormFieldBinding<bool, object>? rationCalculateConstraintsForSubRecipesBinding = null,
        FormFieldBinding<bool, object>? rationUseSubRecipeOverlayPriceDuringOptimizationBinding = null,
        FormFieldBinding<bool, object>? rationOverwriteLowerUpperLimitWhenUpdatingConcentrateBinding = null,
        FormFieldBinding<bool, object>? rationAddCostConcentrateToRecipeFromRationBinding = null,
        FormFieldBinding<string, string>? referenceRecipeBinding = null,
        FormFieldBinding<string, string>? copyFrameworkLinkBinding = null)
    {
        // Fields appear in the order of the code below, not the order of the parameters:
        // availability is added before the supply-sum ratio even though its parameter comes later.
        // The calculateSupplySumRatioBinding parameter has no default, so callers must pass it,
        // but passing null still leaves the field out.
        NorrorelFormContext<ApplicationSettings> formContext = new NorrorelFormContext<ApplicationSettings>();
        formContext.AddFieldTitle(BestmixToken.Navigation_GeneralSettings);

        // The report field is the only one added unconditionally, so
        // reportIngredientAvailabilityBinding must always be supplied.
        formContext.AddFieldCheckBox(
            BestmixToken.Field_ReportNaMaterialsWithMinConstraint,
            reportIngredientAvailabilityBinding.Expression,
            reportIngredientAvailabilityBinding.OnEditHandler);

        // The bindings are nullable structs, so once the null check passes, .Value unwraps the
        // caller's expression and edit handler.
        if (applyIngredientAvailabilityBinding != null)
        {
            formContext.AddFieldCheckBox(
                BestmixToken.Field_ApplyMaterialAvailability,
                applyIngredientAvailabilityBinding.Value.Expression,
                applyIngredientAvailabilityBinding.Value.OnEditHandler);
        }

        if (calculateSupplySumRatioBinding != null)
        {
            // This checkbox gets an information button; the dialog command receives the image, the
            // field's title token, its explanatory text token and this view model.
            formContext.AddFieldCheckBox(
                    BestmixToken.Field_CalculateSupplySumRatio,
                    calculateSupplySumRatioBinding.Value.Expression,
                    calculateSupplySumRatioBinding.Value.OnEditHandler)
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        dialogImage,
                        BestmixToken.Field_CalculateSupplySumRatio,
                        BestmixToken.Field_CalculateSupplySumRatioInformationText,
                        this));
        }

        if (allowSubOptimalDMBinding != null)
        {
            formContext.AddFieldCheckBox(
                BestmixToken.Field_AllowSuboptimalDM,
                allowSubOptimalDMBinding.Value.Expression,
                allowSubOptimalDMBinding.Value.OnEditHandler);
        }
        
        if (recipesDefaultSiteAvailabilityBinding != null)
        {
            formContext.AddFieldCheckBox(
                BestmixToken.Field_RecipesDefaultSiteAvailability,
                recipesDefaultSiteAvailabilityBinding.Value.Expression,
                recipesDefaultSiteAvailabilityBinding.Value.OnEditHandler);
        }
        
        if (generalSubRecipesUnavailableInCustomerRecipesBinding != null)
        {
            formContext.AddFieldCheckBox(
                BestmixToken.Field_SetGeneralSubRecipesUnavailableInCustomerRecipes,
                generalSubRecipesUnavailableInCustomerRecipesBinding.Value.Expression,
                generalSubRecipesUnavailableInCustomerRecipesBinding.Value.OnEditHandler);
        }

        // Both post-processing lookups need the ManageProducts feature; without it they are left
        // out even when their bindings are supplied.
        if (Permissions.HasFeature(BestmixFeature.ManageProducts))
        {
            if (recipesPostProcessingMinimalOptimizationStatusBinding != null)
            {
                // The list of choices comes from GetAllForMinimalApproval rather than from the
                // full set of optimisation statuses.
                formContext.AddFieldEnumLookup(
                    BestmixApplicationSettingKey.PostProcessingMinimalOptimizationStatus.TranslateToken,
                    recipesPostProcessingMinimalOptimizationStatusBinding.Value.Expression,
                    enumList: BestmixFormulaOptimizationStatus.GetAllForMinimalApproval(),
                    recipesPostProcessingMinimalOptimizationStatusBinding.Value.OnEditHandler,
                    displayWidth: Norrorel.Framework.Enums.DisplayWidth.Width300);
            }
        
            if (postProcessingSortingOrderBinding != null)
            {
                // The lookup offers every sorting order that GetAll returns, and its handler
                // receives the chosen entry as a string.
                formContext.AddFieldEnumLookup(
                    BestmixApplicationSettingKey.PostProcessingSortingOrder.TranslateToken,
                    postProcessingSortingOrderBinding.Value.Expression,
                    enumList: BestmixPostProcessingSortingOrder.GetAll(),
                    postProcessingSortingOrderBinding.Value.OnEditHandler,
                    displayWidth: Norrorel.Framework.Enums.DisplayWidth.Width300);
            }
        }
        
        if (rationCalculateConstraintsForSubRecipesBinding != null)
        {
            formContext.AddFieldCheckBox(
                BestmixToken.Field_RationCalculateConstraintsForSubRecipes,
                rationCalculateConstraintsForSubRecipesBinding.Value.Expression,
                rationCalculateConstraintsForSubRecipesBinding.Value.OnEditHandler);
        }

        if (rationUseSubRecipeOverlayPriceDuringOptimizationBinding != null)
        {
            formContext.AddFieldCheckBox(
                BestmixToken.Field_RationUseSubRecipeOverlayPriceDuringOptimization,
                rationUseSubRecipeOverlayPriceDuringOptimizationBinding.Value.Expression,
                rationUseSubRecipeOverlayPriceDuringOptimizationBinding.Value.OnEditHandler);
        }
        
        if (rationOverwriteLowerUpperLimitWhenUpdatingConcentrateBinding != null)
        {
            formContext.AddFieldCheckBox(
                BestmixToken.Field_RationOverwriteLowerUpperLimitWhenUpdatingConcentrate,
                rationOverwriteLowerUpperLimitWhenUpdatingConcentrateBinding.Value.Expression,
                rationOverwriteLowerUpperLimitWhenUpdatingConcentrateBinding.Value.OnEditHandler);
        }
        
        if (rationAddCostConcentrateToRecipeFromRationBinding != null)
        {
            formContext.AddFieldCheckBox(
                BestmixToken.Field_RationAddCostConcentrateToRecipeFromRation,
                rationAddCostConcentrateToRecipeFromRationBinding.Value.Expression,
                rationAddCostConcentrateToRecipeFromRationBinding.Value.OnEditHandler);
        }
        
        if (referenceRecipeBinding != null)
        {
            // The reference recipe lookup carries its own information dialog, with a dedicated
            // title and text token.
            formContext
                .AddFieldEnumLookup(
                    BestmixToken.Field_ReferenceRecipeApplicationSettings,
                    referenceRecipeBinding.Value.Expression,
                    enumList: BestmixReferenceRecipeType.GetAll(),
                    referenceRecipeBinding.Value.OnEditHandler,
                    displayWidth: Norrorel.Framework.Enums.DisplayWidth.Width300)
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        dialogImage,
                        BestmixToken.UILabel_ReferenceRecipeInformationTitle,
                        BestmixToken.UILabel_ReferenceRecipeInformationText,
                        this));
        }
        
        if (copyFrameworkLinkBinding != null)
        {
            // The dialog title is the generic field-information tooltip token, with the
            // copy-framework-link setting's own token passed as its parameter, instead of a
            // dedicated title token.
            formContext
                .AddFieldEnumLookup(
                    BestmixApplicationSettingKey.CopyFrameworkLink.TranslateToken,
                    copyFrameworkLinkBinding.Value.Expression,
                    enumList: BestmixCopyFrameworkLink.GetAll(),
                    copyFrameworkLinkBinding.Value.OnEditHandler,
                    displayWidth: Norrorel.Framework.Enums.DisplayWidth.Width300)
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        dialogImage,
                        BestmixToken.Tooltip_FieldInformation.WithParams(
                            BestmixApplicationSettingKey.CopyFrameworkLink.TranslateToken),
                            BestmixToken.UILabel_CopyFrameworkLinkInformationText,
                        this));
        }

        // As in the other forms, the entity is attached last so every added field reads its
        // starting value from WorkingCopy.
        formContext.Entity = WorkingCopy;
        return formContext;
    }
}

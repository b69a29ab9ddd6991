/*
 * Builds the form contexts for several application-settings sections: global reporting units and
 * language, an on-premise notice, helpdesk reporting, recipe and ration price saving options, the
 * action for missing ingredient prices, production-parameter constraints and cost-constraint
 * optimization iterations. Each builder creates a NorrorelFormContext<ApplicationSettings> and
 * adds fields whose change callbacks write straight into WorkingCopy. It then sets ctx.Entity to
 * WorkingCopy, so every form edits the same object. Some fields take their visibility from
 * view-model flags through lambdas, so those flags must be set when the form is built and updated
 * in the callbacks. Only the global reporting builder is asynchronous, because it loads its lookup
 * lists through ApiClient.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Common;

/// <summary>
/// Edit application settings
/// </summary>
public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{

    #region Set commands of contexts

    /// <summary>
    /// All lookup lists are loaded before any field is added, because each lookup field needs its
    /// grid context when it is created.
    /// </summary>
    private async Task<NorrorelFormContext<ApplicationSettings>> CreateGlobalReportingFormContext()
    {
        // -- Create the form
        var ctx = new NorrorelFormContext<ApplicationSettings>();

        ctx.AddFieldTitle(BestmixToken.Navigation_GeneralSettings);

        // -- Get the lookups
        var currencyUnits = (await ApiClient.GetListObjects<ListUnit>())
            .Where(x => x.DomainSubTypeName == BestmixUnitType.CurrencyUnit.Name && x.HasReadPermission);
        // Keeps only readable weight-subtype units; this one list backs both the consumption and
        // the price weight field.
        var weightUnits = (await ApiClient.GetListObjects<ListUnit>())
            .Where(x => x.DomainSubTypeName == BestmixUnitType.WeightUnit.Name && x.HasReadPermission);
        var unitSystems = await ApiClient.GetListObjects<ListUnitSystem>();
        var unitSystemsGridCtx = GridContextBuilder
            .CreateLookupEditContext<ListUnitSystem>(unitSystems);
        var currencyUnitGridCtx = GridContextBuilder
            .CreateLookupEditContext<ListUnit>(currencyUnits);
        var weightUnitsGridCtx = GridContextBuilder
            .CreateLookupEditContext<ListUnit>(weightUnits);
        // The language lookup comes from a shared async helper rather than from a list fetched
        // here.
        var languagesCtx = await CommonGridContexts.CreateGridContextForLookupEdit<ListDataLanguage>();

        // The field shows the GlobalReportingUnitSystem object but the callback stores only its
        // Id; clearing the selection passes null, which sets the Id to null.
        ctx.AddFieldLookupedit(BestmixToken.Field_ApplicationSetting_UnitSystem,
            w => w.GlobalReportingUnitSystem,
            unitSystemsGridCtx,
            DisplayWidth.W300,
            async x =>
            {
                WorkingCopy.GlobalReportingUnitSystemId = x?.Id;
                // Task.FromResult only gives the async lambda something to await; the assignment
                // above is the whole effect.
                await Task.FromResult(true);
            });

        #region InformationDialog about weight-units for consuption

        // The dialog command is created first so the consumption field can attach it; it shows the
        // title and information tokens with the general image.
        var informationDlg = FieldInformationDialogViewModel.CreateDialogCommand(
            NorrorelImage.General,
            BestmixToken.Field_ConsumptionWeightUnitTitle,
            BestmixToken.Field_ConsumptionWeightUnitInformation,
            this);

        #endregion

        ctx.AddFieldLookupedit(BestmixToken.Field_ConsumptionWeightUnit,
                w => w.GlobalReportingConsumptionWeightUnit,
                weightUnitsGridCtx,
                DisplayWidth.W300,
                async x =>
                {
                    // Same pattern as the unit system: only the Id goes into WorkingCopy, and null
                    // clears it.
                    WorkingCopy.GlobalReportingConsumptionWeightUnitId = x?.Id;
                    await Task.FromResult(true);
                })
            .WithInformationTokenDialogCommand(informationDlg);

        // Reuses weightUnitsGridCtx, so price and consumption weights offer exactly the same
        // units.
        ctx.AddFieldLookupedit(BestmixToken.Field_PriceWeightUnit,
            w => w.GlobalReportingPriceWeightUnit,
            weightUnitsGridCtx,
            DisplayWidth.W300,
            async x =>
            {
                WorkingCopy.GlobalReportingPriceWeightUnitId = x?.Id;
                await Task.FromResult(true);
            });

        // Stores the chosen language's Id in GlobalReportingLanguageId, which has a different name
        // from the displayed property GlobalReportingDataLanguage.
        ctx.AddFieldLookupedit(BestmixToken.Field_ApplicationSetting_Language,
            w => w.GlobalReportingDataLanguage,
            languagesCtx,
            DisplayWidth.W300,
            async x =>
            {
                WorkingCopy.GlobalReportingLanguageId = x?.Id;
                await Task.FromResult(true);
            });

        // -- Set the entity for the form
        ctx.Entity = WorkingCopy;

        // -- Return
        return ctx;
    }

    /// <summary>
    /// When IsOnPremiseAvailable is false, the form has no fields and only its entity set.
    /// </summary>
    private NorrorelFormContext<ApplicationSettings> CreateOnPremiseFormContext()
    {
        // -- Create the form
        var ctx = new NorrorelFormContext<ApplicationSettings>(this);
        if (IsOnPremiseAvailable)
        {
            // The flags are refreshed before the labels are added so the visibility lambdas read
            // current values when the form is first shown.
            RefreshGurobiProperties();
            ctx.AddFieldTitle(BestmixToken.Navigation_Gurobi);
            ctx.AddFieldLabel(BestmixToken.Field_OnPremiseGurobiIsActive)
                .WithDynamicIsVisible(() => IsGurobiOnpremiseEnabled);
            ctx.AddFieldLabel(BestmixToken.Field_OnPremiseGurobiInfo)
                .WithDynamicIsVisible(() => IsEnableGurobiVisible);
        }

        // -- Set the entity for the form
        ctx.Entity = WorkingCopy;
        return ctx;
    }

    /// <summary>
    /// This method Updates the IsGurobiOnpremiseEnabled and the IsEnableGurobiVisible properties.
    /// </summary>
    private void RefreshGurobiProperties()
    {
        // A null WorkingCopy or a null on-premise flag counts as disabled. Because the second flag
        // is the negation of the first, exactly one of the two labels is visible.
        IsGurobiOnpremiseEnabled = WorkingCopy?.IsActiveGurobiOnPremise ?? false;
        IsEnableGurobiVisible = !IsGurobiOnpremiseEnabled;
    }

    private NorrorelFormContext<ApplicationSettings> CreateHelpdeskFormContexts()
    {
        // The visibility flag is seeded from OriginalCopy, so the email field's first visibility
        // follows the stored setting.
        EnableHelpdeskReporting = OriginalCopy.EnableHelpdeskReporting;

        // -- Create the form
        var ctx = new NorrorelFormContext<ApplicationSettings>();

        ctx.AddFieldCheckBox(BestmixToken.Field_HelpdeskReporting,
            x => x.EnableHelpdeskReporting,
            async arg =>
            {
                // The view-model flag drives the email field's visibility and its required state,
                // and the entity keeps the value to save, so both are updated.
                EnableHelpdeskReporting = arg;
                WorkingCopy.EnableHelpdeskReporting = arg;
                await Task.FromResult(true);
            });
        // The email field is limited to 256 characters and is visible and required only while
        // helpdesk reporting is enabled.
        var emailField = ctx.AddFieldText(BestmixToken.Field_KeyUserEmailAddress,
                x => x.KeyUserEmailAddress,
                DisplayWidth.W300,
                null,
                async x =>
                {
                    WorkingCopy.KeyUserEmailAddress = x;
                    await Task.CompletedTask;
                })
            .WithMaxLength(256)
            .WithDynamicIsVisible(() => EnableHelpdeskReporting)
            .WithDynamicIsRequired(() => EnableHelpdeskReporting);
        // Typed text is pushed after a 500 ms pause. Both binding flags are set true in one
        // chained assignment.
        emailField.BindingDelayInMilliseconds = 500;
        emailField.IsOneWayBinding = emailField.IsOneTimeBinding = true;
        ctx.Entity = WorkingCopy;
        return ctx;
    }

    /// <summary>
    /// The customer and site lookups draw on different option sets from BestmixPriceSaveAs; the
    /// selected option's name string is stored.
    /// </summary>
    private NorrorelFormContext<ApplicationSettings> CreateRecipeSavingOptionsForIngredientPricesFormContext()
    {
        // -- Create the form
        var ctx = new NorrorelFormContext<ApplicationSettings>();
        
        ctx.AddFieldTitle(BestmixToken.Navigation_SavingOptionsForIngredientPrices);

        ctx.AddFieldEnumLookup(BestmixToken.Field_IfCustomerPricesCanBeModified,
            x => x.RecipePriceCustomerSaveAsName,
            BestmixPriceSaveAs.GetCustomerPriceSaveAs(),
            async arg =>
            {
                WorkingCopy.RecipePriceCustomerSaveAsName = arg;
                await Task.FromResult(true);
            },
            DisplayWidth.W300);
        ctx.AddFieldEnumLookup(BestmixToken.Field_IfSitePricesCanBeModified,
            x => x.RecipePriceSiteSaveAsName,
            BestmixPriceSaveAs.GetSitePriceSaveAs(),
            async arg =>
            {
                WorkingCopy.RecipePriceSiteSaveAsName = arg;
                await Task.FromResult(true);
            },
            DisplayWidth.W300);
        
        ctx.Entity = WorkingCopy;
        return ctx;
    }
    
    /// <summary>
    /// Uses the same tokens and option sets as the recipe form but writes the Ration properties.
    /// </summary>
    private NorrorelFormContext<ApplicationSettings> CreateRationSavingOptionsForIngredientPricesFormContext()
    {
        // -- Create the form
        var ctx = new NorrorelFormContext<ApplicationSettings>();
        
        ctx.AddFieldTitle(BestmixToken.Navigation_SavingOptionsForIngredientPrices);

        ctx.AddFieldEnumLookup(BestmixToken.Field_IfCustomerPricesCanBeModified,
            x => x.RationPriceCustomerSaveAsName,
            BestmixPriceSaveAs.GetCustomerPriceSaveAs(),
            async arg =>
            {
                WorkingCopy.RationPriceCustomerSaveAsName = arg;
                await Task.FromResult(true);
            },
            DisplayWidth.W300);
        ctx.AddFieldEnumLookup(BestmixToken.Field_IfSitePricesCanBeModified,
            x => x.RationPriceSiteSaveAsName,
            BestmixPriceSaveAs.GetSitePriceSaveAs(),
            async arg =>
            {
                WorkingCopy.RationPriceSiteSaveAsName = arg;
                await Task.FromResult(true);
            },
            DisplayWidth.W300);
        
        ctx.Entity = WorkingCopy;
        return ctx;
    }

    private NorrorelFormContext<ApplicationSettings> CreateRecipeActionWhenNoIngredientPriceFormContext()
    {
        // -- Create the form
        var ctx = new NorrorelFormContext<ApplicationSettings>();
        
        ctx.AddFieldTitle(BestmixToken.Navigation_ActionWhenIngredientPriceIsMissing);

        ctx.AddFieldEnumLookup(BestmixToken.Field_WhenPriceIsMissing,
            x => x.RecipeNoIngredientPriceActionName,
            BestmixPriceAction.GetAll(),
            async arg =>
            {
                // The name is stored first, so the visibility helper reads the new action when it
                // recomputes whether the default price field is shown.
                WorkingCopy.RecipeNoIngredientPriceActionName = arg;
                SetIsVisibleRecipeNoIngredientPricePrice();
                await Task.FromResult(true);
            },
            DisplayWidth.W300);

        // -- Set the other things
        ctx.AddFieldNumeric(BestmixToken.Field_DefaultPrice,
                x => x.RecipeNoIngredientPricePrice,
                DisplayWidth.W150,
                async arg =>
                {
                    WorkingCopy.RecipeNoIngredientPricePrice = arg;
                    await Task.FromResult(true);
                })
            .WithNumberOfDecimals(UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2)
            .WithDynamicIsVisible(() => IsVisibleRecipeNoIngredientPricePrice)
            .WithDynamicPostfixToken(() => PriceWeightUnitToken);
        
        ctx.AddFieldCheckBox(BestmixToken.Field_AskPrice,
            x => x.RecipeNoIngredientPriceAsk,
            async arg =>
            {
                WorkingCopy.RecipeNoIngredientPriceAsk = arg;
                await Task.FromResult(true);
            });
        
        ctx.Entity = WorkingCopy;
        // Called after the entity is set so the default price field's first visibility matches the
        // loaded action.
        SetIsVisibleRecipeNoIngredientPricePrice();
        return ctx;
    }
    
    private NorrorelFormContext<ApplicationSettings> CreateRecipeUseProductionParametersAsConstraintsFormContext()
    {
        // -- Create the form
        var ctx = new NorrorelFormContext<ApplicationSettings>();
        
        ctx.AddFieldTitle(BestmixToken.Navigation_UseProductionParametersAsConstraints);

        // Each checkbox maps one production parameter to its optimization flag on WorkingCopy.
        ctx.AddFieldCheckBox(BestmixToken.Field_UseMaterialThreshold,
            x => x.RecipeUseThresholdAsProductionMinimum,
            async arg =>
            {
                WorkingCopy.RecipeUseThresholdAsProductionMinimum = arg;
                await Task.FromResult(true);
            });
        ctx.AddFieldCheckBox(BestmixToken.Field_UseMaterialMaxCapacity,
            x => x.RecipeUseMaterialMaxCapacityForOptimization,
            async arg =>
            {
                WorkingCopy.RecipeUseMaterialMaxCapacityForOptimization = arg;
                await Task.FromResult(true);
            });
        ctx.AddFieldCheckBox(BestmixToken.Field_UseMaterialRoundingFactor,
            x => x.RecipeUseRoundingFactorAsStepValue,
            async arg =>
            {
                WorkingCopy.RecipeUseRoundingFactorAsStepValue = arg;
                await Task.FromResult(true);
            });
        
        ctx.Entity = WorkingCopy;
        return ctx;
    }

    private NorrorelFormContext<ApplicationSettings> CreateRecipeCostConstraintOptimizationFormContext()
    {
        // The spin edit accepts 1 to 5 iterations inclusive, in steps of 1.
        const int CostConstraintOptimizationMinimumValue = 1;
        const int CostConstraintOptimizationMaximumValue = 5;
        
        // -- Create the form
        var ctx = new NorrorelFormContext<ApplicationSettings>(this);

        // When this is false, the form has no fields and only its entity set.
        if (CostConstraintOptimizationVisible)
        {
            ctx.AddFieldTitle(BestmixToken.Field_CostConstraintOptimization);

            // The label comes from the settings key's TranslateToken, and unlike the other fields
            // no change callback is passed.
            ctx.AddFieldNumericSpin(BestmixApplicationSettingKey.AllowedCostConstraintOptimizationIterations.TranslateToken,
                x => x.AllowedCostConstraintOptimizationIterations,
                DisplayWidth.W150,
                CostConstraintOptimizationMinimumValue,
                CostConstraintOptimizationMaximumValue,
                spinIncrement: 1);  
        }
        
        ctx.Entity = WorkingCopy;
        return ctx;
    }
    
    #endregion
}

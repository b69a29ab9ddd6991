/*
 * Validates the user settings dialog and, on confirm, applies and saves its changes; it also
 * builds the dialog's side navigation and switches which section is shown. Confirm wraps
 * everything in a busy indicator, stops at the first invalid form context or at any field error on
 * the edited working dataset, then runs the Apply steps in a fixed order. ApplyWdsChanges compares
 * the edited working dataset copy (WdsEdit) with the live one (Wds) field by field, copies each
 * difference and publishes an event for it, then overwrites Wds from WdsEdit. Only after all of
 * this does it call UserSettingsService.SaveUserSettings. CreateNavigationItems adds one entry per
 * visible section and wires each one to NavSelected, which sets the section visibility flags from
 * the selected item's token.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common;

public partial class EditUserSettingsDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    #region Validation

    /// <summary>
    /// Checks every form context in a fixed order and returns false at the first invalid one, so
    /// contexts after it are never recalculated. A null context is skipped and counts as valid. If
    /// all contexts are null, the result is true.
    /// </summary>
    private bool ValidateFormContexts()
    {
        if (GeneralFormContext != null && !ValidateFormContext(GeneralFormContext))
        {
            return false;
        }

        if (UiLanguageFormContext != null && !ValidateFormContext(UiLanguageFormContext))
        {
            return false;
        }

        if (LanguageFormContext != null && !ValidateFormContext(LanguageFormContext))
        {
            return false;
        }

        if (WorkingDatasetForm != null && !ValidateFormContext(WorkingDatasetForm))
        {
            return false;
        }

        if (DecimalSettingsFormContext != null && !ValidateFormContext(DecimalSettingsFormContext))
        {
            return false;
        }

        if (ColorSettingsFormContext != null && !ValidateFormContext(ColorSettingsFormContext))
        {
            return false;
        }

        if (RecipeDefaultConstraintTypeForm != null && !ValidateFormContext(RecipeDefaultConstraintTypeForm))
        {
            return false;
        }

        if (RecipeEquationsForm != null && !ValidateFormContext(RecipeEquationsForm))
        {
            return false;
        }

        if (RecipePushPullFrameworkForm != null && !ValidateFormContext(RecipePushPullFrameworkForm))
        {
            return false;
        }

        if (RecipeSwingSettingsForm != null && !ValidateFormContext(RecipeSwingSettingsForm))
        {
            return false;
        }

        if (RationDefaultConstraintTypeForm != null && !ValidateFormContext(RationDefaultConstraintTypeForm))
        {
            return false;
        }

        if (RationEquationsForm != null && !ValidateFormContext(RationEquationsForm))
        {
            return false;
        }

        if (IngredientShowAnalysisValueForm != null && !ValidateFormContext(IngredientShowAnalysisValueForm))
        {
            return false;
        }

        if (IngredientSaveAsIngredientForm != null && !ValidateFormContext(IngredientSaveAsIngredientForm))
        {
            return false;
        }

        if (IngredientEquationsForm != null && !ValidateFormContext(IngredientEquationsForm))
        {
            return false;
        }

        if (RationProjectEquationsForm != null && !ValidateFormContext(RationProjectEquationsForm))
        {
            return false;
        }

        if (ProcisionDefaultConstraintTypeForm != null && !ValidateFormContext(ProcisionDefaultConstraintTypeForm))
        {
            return false;
        }

        if (ProcisionDefaultAnalysisOnLotOverview != null && !ValidateFormContext(ProcisionDefaultAnalysisOnLotOverview))
        {
            return false;
        }

        if (SampleShowAnalysisValueForm != null && !ValidateFormContext(SampleShowAnalysisValueForm))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Calls CalculateValidity before reading IsValid, so the result reflects the form's current
    /// values rather than a previously computed state.
    /// </summary>
    private bool ValidateFormContext(INorrorelFormContext formContext)
    {
        formContext.CalculateValidity(true);
        return formContext.IsValid;
    }

    #endregion

    #region Confirm

    /// <summary>
    /// Returns false without applying anything when validation fails, and true only after the
    /// settings are saved. The using block disposes the busy indicator on every exit path,
    /// including the early returns and exceptions.
    /// </summary>
    public override async Task<bool> Confirm()
    {
        using (new BusyIndicator(this))
        {
            if (!ValidateFormContexts())
            {
                return false;
            }

            // The validator's outcome is not returned. It is read from WdsEdit.FieldErrors on the
            // next step, so that check must stay after this await.
            await _workingDataSetValidator.Validate(WdsEdit);

            if (WdsEdit.FieldErrors.Any())
            {
                return false;
            }

            // General settings are applied first. The interface language change is awaited before
            // the data language and the other synchronous Apply steps run.
            ApplyGeneralSettings();

            await ApplyChangeInterfaceLanguage();
            ApplyChangeDataLanguage();
            ApplyChangedPriceUserSettings();
            ApplyChangedConstraintUserSettings();
            ApplyChangedSwingUserSettings();

            ApplyColorSettingsChanges();
            ApplySubRecipesSettings();
            ApplyChangeRecipeCompositionView();
            ApplyChangeRationCompositionView();
            ApplyChangeProductionOrderCompositionView();
            ApplyChangeProductCompositionView();
            ApplyChangeProductUserSettings();
            ApplyDefaultConstraintTypes();
            ApplyRationProjectAutomaticEquationSettings();
            ApplyProcisionDefaultConstraintTypes();
            ApplyProcisionDefaultAnalysisOnLotOverview();

            ApplyProcisionTakeAutomaticallySnapshotSettings();

            // Automatic equation settings are applied only when the equations section is visible.
            // Otherwise the stored values are left as they were.
            if (EquationVisible)
            {
                ApplyAutomaticEquationSettings();
            }

            // Push/pull framework settings are written only when that section is visible in the
            // dialog.
            if (RecipePushPullFrameworkIsVisible)
            {
                ApplyRecipePushPullFrameworkSettings();
            }

            ApplyIngredientAndSampleSettings();

            // The same EquationVisible flag also gates the ingredient equation settings, which run
            // after the ingredient and sample settings.
            if (EquationVisible)
            {
                ApplyIngredientEquationsSettings();
            }

            ApplyIngredientFilterSettings();
            // Copies the working dataset edits into Wds and notifies subscribers before local
            // settings and decimal settings are applied.
            await ApplyWdsChanges();

            await ApplyLocalSettingsChanges();

            ApplyDecimalUserSettings();

            // Automatic snapshot settings for recipes and rations are each applied only when their
            // own section is visible.
            if (RecipeSnapshotVisible)
            {
                ApplyRecipeTakeAutomaticallySnapshotSettings();
            }

            if (RationSnapshotVisible)
            {
                ApplyRationTakeAutomaticallySnapshotSettings();
            }

            // Saving happens last, so it persists everything the Apply steps changed. If any
            // earlier step throws, this call is not reached.
            await UserSettingsService.SaveUserSettings();
        }
        return true;
    }

    #endregion

    /// <summary>
    /// Builds a single list whose header is hidden. A section entry is added when any of its
    /// visibility flags is set. Ration and ration project entries also require
    /// RationFeatureVisible, and product and procision entries require their feature permission.
    /// About is added unconditionally and always comes last. For example, if only
    /// SampleAnalysisValuesVisible is true and no profile entry applies, the list holds Sample and
    /// About.
    /// </summary>
    public NorrorelNavigationItemCollection CreateNavigationItems()
    {
        NorrorelNavigationItemCollection navItems = new NorrorelNavigationItemCollection();
        NorrorelNavigationItemList navItem = new NorrorelNavigationItemList(
            BestmixDomainType.UserSetting.TranslateTokenPlural, NorrorelImage.None);


        // General appears if any one of its subsections (settings, language, working dataset,
        // decimals, price or constraint saving options, colors) is visible.
        if (GeneralSettingsVisible || GeneralLanguageVisible || GeneralWorkingDatasetVisible || GeneralDecimalSettingsVisible || GeneralSavingOptionsForIngredientPricesVisible || GeneralSavingOptionsForConstraintsVisible || GeneralColorSettingsVisible)
        {
            navItem.NavItems.Add(new NorrorelNavigationItem(NorrorelTranslateToken.Navigation_General,
                NorrorelImage.General,
                NavSelected));
        }

        if (RecipeViewParametersCompositionAnalysisVisible || RecipeDefaultConstraintTypeForCompositionVisible || RecipeEquationsVisible)
        {
            navItem.NavItems.Add(
                new NorrorelNavigationItem(BestmixToken.Navigation_Recipe, BestmixImage.Recipe, NavSelected));
        }

        // The ration entry needs both the ration feature and at least one visible ration
        // subsection.
        if (RationFeatureVisible)
        {
            if (RationViewParametersCompositionAnalysisVisible || RationDefaultConstraintTypeForCompositionVisible || RationEquationsVisible)
            {
                navItem.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_Ration,
                    BestmixImage.Ration,
                    NavSelected));
            }
        }


        if (IngredientAnalysisValuesVisible || IngredientSaveAsIngredientVisible || IngredientEquationsVisible || IngredientSiteAvailabilityFilterVisible)
        {
            navItem.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_Ingredient,
                BestmixImage.Ingredient,
                NavSelected));
        }

        if (Permissions.HasFeature(BestmixFeature.UseProducts) && ProductDefaultCompositionToggleViewVisible)
        {
            navItem.NavItems.Add(
                new NorrorelNavigationItem(BestmixToken.Navigation_Product, BestmixImage.Product, NavSelected));
        }

        if (RationFeatureVisible && RationProjectEquationsVisible)
        {
            navItem.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_RationProject,
                BestmixImage.RationProject,
                NavSelected));
        }

        if (Permissions.HasFeature(BestmixFeature.Procision) && ProcisionDefaultCompositionToggleViewVisible)
        {
            navItem.NavItems.Add(new NorrorelNavigationItem(
                BestmixToken.Navigation_Procision, BestmixImage.Procision, NavSelected));
        }

        if (SampleAnalysisValuesVisible)
        {
            navItem.NavItems.Add(new NorrorelNavigationItem(
                BestmixToken.Navigation_Sample, BestmixImage.Sample, NavSelected));
        }

        //Impersonalisation mode
        if (!ClientContext.Session.IsRunningInImpersonationMode && UserSettingsProfileVisible)
        {
            // The user settings profile entry is left out while the session runs in impersonation
            // mode, even when the profile section is otherwise visible.
            navItem.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Button_UserSettingsProfile,
                BestmixImage.UserSettingsProfile, NavSelected));
        }

        // About has no condition, so the list always contains at least this one entry.
        navItem.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_About, BestmixImage.About, NavSelected));

        navItem.HeaderVisible = false;
        navItems.Add(navItem);

        return navItems;
    }

    /// <summary>
    /// Each flag is true only when the selected token equals that section's token; every other
    /// section's flag is set to false. A token that matches none of these sets every flag to false.
    /// </summary>
    private async Task NavSelected(NorrorelNavigationItemBase arg)
    {
        GeneralVisible = arg.Token == NorrorelTranslateToken.Navigation_General;
        RecipeVisible = arg.Token == BestmixToken.Navigation_Recipe;
        RationVisible = arg.Token == BestmixToken.Navigation_Ration;
        IngredientVisible = arg.Token == BestmixToken.Navigation_Ingredient;
        ProductVisible = arg.Token == BestmixToken.Navigation_Product;
        RationProjectVisible = arg.Token == BestmixToken.Navigation_RationProject;
        ProcisionVisible = arg.Token == BestmixToken.Navigation_Procision;
        SampleVisible = arg.Token == BestmixToken.Navigation_Sample;
        ProfileVisible = arg.Token == BestmixToken.Button_UserSettingsProfile;
        AboutVisible = arg.Token == BestmixToken.Navigation_About;
        // Completes synchronously; it exists only so the method matches the asynchronous callback
        // it is passed as.
        await Task.FromResult(false);
    }


    /// <summary>
    /// Each block compares one field and, if it differs, copies it from WdsEdit to Wds before
    /// publishing that field's key. This ordering means subscribers read the new value, and an
    /// unchanged field raises no event.
    /// </summary>
    public async Task ApplyWdsChanges()
    {
        using (new BusyIndicator(this))
        {
            if (WdsEdit.NutrientSelectionTableId != Wds.NutrientSelectionTableId)
            {
                Wds.NutrientSelectionTableId = WdsEdit.NutrientSelectionTableId;
                await EventAggregator.PublishAsync(BestmixWorkingDatasetKey.NutrientSelectionTableId,
                    UiThreadInvoker.Invoke);
            }

            if (WdsEdit.UnitSystemId != Wds.UnitSystemId)
            {
                Wds.UnitSystemId = WdsEdit.UnitSystemId;
                // A unit system change clears the cached ListParameter objects and replaces
                // ClientContext.ApplicationSettings. Settings with a null key are dropped, and
                // ToDictionary throws if two settings share a key.
                ApiClient.InvalidateCache<ListParameter>();
                var dictionary = (await ApiClient.GetListObjects<ListApplicationSetting>(
                    forceRefetch: false)).Where(x => x.Key != null).ToDictionary(x => x.Key, x => x as IApplicationSetting);
                ClientContext.ApplicationSettings = dictionary;

                // Published after the application settings are replaced, so handlers of the unit
                // system event see the reloaded settings.
                await EventAggregator.PublishAsync(BestmixWorkingDatasetKey.UnitSystemId,
                    UiThreadInvoker.Invoke);
            }

            if (WdsEdit.ConsumptionWeightUnitId != Wds.ConsumptionWeightUnitId)
            {
                Wds.ConsumptionWeightUnitId = WdsEdit.ConsumptionWeightUnitId;
                await EventAggregator.PublishAsync(BestmixWorkingDatasetKey.ConsumptionWeightUnitId,
                    UiThreadInvoker.Invoke);
            }

            // Rebuilds the parameter value helper when currency, unit system or price weight unit
            // differs. It runs before UserSettingsPriceWeightUnitId is copied further down, so a
            // change to that field is still detected here.
            if (WdsEdit.CurrencyId != Wds.CurrencyId || WdsEdit.UnitSystemId != Wds.UnitSystemId || WdsEdit.UserSettingsPriceWeightUnitId != Wds.UserSettingsPriceWeightUnitId)
            {
                await ParameterValueHelperFactory.Create(new BestmixSharedBusinessServices(SharedBusinessServices));
            }

            // The user-level currency is published under the CurrencyId key, and the user-level
            // price weight unit under PriceWeightUnitId.
            if (WdsEdit.UserSettingsCurrencyId != Wds.UserSettingsCurrencyId)
            {
                Wds.UserSettingsCurrencyId = WdsEdit.UserSettingsCurrencyId;
                await EventAggregator.PublishAsync(BestmixWorkingDatasetKey.CurrencyId,
                    UiThreadInvoker.Invoke);
            }

            if (WdsEdit.UserSettingsPriceWeightUnitId != Wds.UserSettingsPriceWeightUnitId)
            {
                Wds.UserSettingsPriceWeightUnitId = WdsEdit.UserSettingsPriceWeightUnitId;
                await EventAggregator.PublishAsync(BestmixWorkingDatasetKey.PriceWeightUnitId,
                    UiThreadInvoker.Invoke);
            }


            // Each of the remaining display, forecast and swing fields follows the same pattern:
            // copy the value, then publish the key through UiThreadInvoker.Invoke.
            if (WdsEdit.CompositionDisplayTypeName != Wds.CompositionDisplayTypeName)
            {
                Wds.CompositionDisplayTypeName = WdsEdit.CompositionDisplayTypeName;
                await EventAggregator.PublishAsync(BestmixWorkingDatasetKey.CompositionDisplayTypeName,
                    UiThreadInvoker.Invoke);
            }

            if (WdsEdit.ForecastListId != Wds.ForecastListId)
            {
                Wds.ForecastListId = WdsEdit.ForecastListId;
                await EventAggregator.PublishAsync(BestmixWorkingDatasetKey.ForecastListId, UiThreadInvoker.Invoke);
            }

            if (WdsEdit.SwingTypeName != Wds.SwingTypeName)
            {
                Wds.SwingTypeName = WdsEdit.SwingTypeName;
                await EventAggregator.PublishAsync(BestmixWorkingDatasetKey.SwingTypeName, UiThreadInvoker.Invoke);
            }

            if (WdsEdit.SwingBasedOnTypeName != Wds.SwingBasedOnTypeName)
            {
                Wds.SwingBasedOnTypeName = WdsEdit.SwingBasedOnTypeName;
                await EventAggregator.PublishAsync(BestmixWorkingDatasetKey.SwingBasedOnTypeName, UiThreadInvoker.Invoke);
            }

            if (WdsEdit.SwingPeriod != Wds.SwingPeriod)
            {
                Wds.SwingPeriod = WdsEdit.SwingPeriod;
                await EventAggregator.PublishAsync(BestmixWorkingDatasetKey.SwingPeriod, UiThreadInvoker.Invoke);
            }

            // Runs unconditionally after all the comparisons. Once it has run, WdsEdit and Wds
            // would no longer differ, so any new compare-and-publish block must come before this
            // line.
            Wds.OverwriteFrom(WdsEdit);
        }
    }

}

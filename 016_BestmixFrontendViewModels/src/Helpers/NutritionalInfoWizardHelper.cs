/*
 * Builds and shows two kinds of wizard from a view model: nutrient nutritional information and
 * parameter nutritional information. Each Show method creates page view models that all receive
 * one shared settings object, wraps them with window settings, and closes the optional selector
 * view model. It then shows the wizard through the owner's dialog provider. Only when the wizard
 * returns true is onWizardFinish called, with that same settings object. Both methods set the
 * owner to null at the end, so an instance serves a single Show call; a second call dereferences
 * the null owner and throws.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.AdditionalNutritionalInformation;
using Bestmix.Frontend.ViewModels.Wizard.NutrientExtraInformation;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Helpers;

public class NutritionalInfoWizardHelper
{
    /// <summary>
    /// This is closed and dropped just before a wizard opens. It stays null when the one-argument
    /// constructor is used.
    /// </summary>
    private ViewModelBase? _wizardSelector;
    /// <summary>
    /// Supplies the API client, permissions, user settings and dialog provider. Every Show method
    /// clears it when it ends.
    /// </summary>
    private ViewModelBase? _wizardOwner;

    public NutritionalInfoWizardHelper(
        ViewModelBase wizardSelector,
        ViewModelBase wizardOwner
    )
    {
        _wizardSelector = wizardSelector;
        _wizardOwner = wizardOwner;
    }

    public NutritionalInfoWizardHelper(
        ViewModelBase wizardOwner
    )
    {
        _wizardOwner = wizardOwner;
    }

    /// <summary>
    /// Shows a six-page wizard for choosing nutrients, constraint types, properties and a chart
    /// type. On success, it writes the chosen values back into the shared settings before the
    /// callback runs.
    /// </summary>
    public async Task ShowNutrientNutritionalInformationWizard(
        // for validation
        List<BestmixFormulaNutrientValueType> possibleConstraintTypes,
        // shared settings needed in multiple wizard pages
        Func<SharedNutrientSettings, Task> onWizardFinish,
        SharedNutrientSettings? sharedNutrientSettings = null,
        bool isForRationTemplate = false
    )
    {
        // Passed-in settings are reused rather than copied. Every page and the callback work on
        // that same object.
        var sharedState = sharedNutrientSettings ?? new SharedNutrientSettings();
        // Loads all nutrient list objects up front for the nutrient selection page.
        var nutrients = (await _wizardOwner!.ApiClient.GetListObjects<ListNutrient>()).ToList();
        var constraintProperties = BestmixNutrientConstraintProperty.GetAllForNutrientNutritionalInfo();

        // The product value property is offered only when the products feature is enabled and the
        // wizard is not for a ration template.
        if (!_wizardOwner!.Permissions.HasFeature(BestmixFeature.UseProducts) || isForRationTemplate)
        {
            constraintProperties.RemoveAll(x => x == BestmixNutrientConstraintProperty.ProductValue);
        }

        // The property page gets null as its preselection when no information values exist yet.
        // Otherwise it gets the set of properties already used by them.
        var pages = new List<IWizardPageViewModel>
        {
            new SetInfoDescriptionViewModel(sharedState),
            new SelectNutrientsWithListControlViewModel(
                sharedState,
                nutrients
            ),
            // specifics
            new SelectNutrientTypeViewModel(
                sharedState,
                possibleConstraintTypes
            ),
            new SelectNutrientPropertyViewModel(
                sharedState,
                constraintProperties,
                // the resulting headers:
                BestmixToken.Field_Value,
                BestmixToken.Field_Values,
                sharedState.NutrientInformationValues.IsNullOrEmpty()
                    ? null
                    : new HashSet<BestmixNutrientConstraintProperty>(
                        sharedState.NutrientInformationValues.Select(nsv => nsv.InformationProperty)
                    )
            ),
            new SelectNutrientGraphTypeViewModel(
                sharedState,
                sharedState.ChartType ?? BestmixChartType.VerticalBar,
                BestmixChartType.GetAllForNutrientNutritionalInfo(),
                isForRationTemplate
            ),
            // overview
            new NutrientOverviewViewModel(
                sharedState,
                new HashSet<ExtraNutrientInformationValue>(),
                NorrorelTranslateToken.Navigation_Overview
            )
        };

        // The title is the generic label with the nutrient domain type's token lowercased into it.
        // The window setting is fetched or created under its own key, with 1400 and 800 passed as
        // its size.
        var wizardSettings = new WizardSettings(
            BestmixToken.UiLabel_AdditionalNutritionalInformationForType.WithParamsToLower([
                BestmixDomainType.Nutrient.TranslateToken
            ]),
            BestmixImage.AdditionalNutritionalInformation,
            _wizardOwner!.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                UserSettingKey.FormulaTemplate_SelectNutrientInfoWizardWindow, 1400, 800
            ),
            UserSettingKey.WizardProgressBarIsCollapsed
        );
        var wizardContext = new WizardContext(pages, wizardSettings);

        // The selector is closed before the wizard shows, then dropped so a later call cannot
        // close it again.
        if (_wizardSelector != null)
        {
            await _wizardSelector.TryCloseAsync();
            _wizardSelector = null;
        }

        var result = await _wizardOwner!.DialogProvider.ShowWizard(wizardContext, _wizardOwner);

        // A false result leaves the information values and property sequences untouched, and the
        // callback is skipped.
        if (result)
        {
            // The overview page's selected items replace the whole information value list.
            var nutrientInformationValues = wizardContext.GetPage<NutrientOverviewViewModel>().SelectedItems;

            sharedState.NutrientInformationValues = nutrientInformationValues.ToList();

            // Records a sequence for each selected property, keyed by the property. Existing keys
            // are overwritten, and entries for unselected properties are not removed.
            wizardContext.GetPage<SelectNutrientPropertyViewModel>().EnumSelectionValues
                .Where(v => v.IsSelected).ToList()
                .ForEach(v => sharedState.PropertiesWithSequence[v.Value] = v.Sequence);

            // The callback runs only after both updates above, so it sees the final state.
            await onWizardFinish.Invoke(sharedState);
        }

        // Cleared whether or not the wizard finished.
        _wizardOwner = null;
    }

    /// <summary>
    /// Shows a three-page parameter wizard that needs no data load and applies no permission
    /// filter. On success, the shared settings go to the callback unchanged by this method.
    /// </summary>
    public async Task ShowParameterNutritionalInformationWizard(
        // shared settings needed in multiple wizard pages
        Func<SharedParameterSettings, Task> onWizardFinish,
        SharedParameterSettings? sharedParameterSettings = null
    )
    {
        var sharedState = sharedParameterSettings ?? new SharedParameterSettings();
        // Unset values default to a line chart and automatic scaling.
        var defaultChartType = sharedState.ChartType ?? BestmixChartType.Line;
        var defaultScaleType = sharedState.ArgumentScaleType ?? BestmixChartScaleType.Auto;

        var pages = new List<IWizardPageViewModel>
        {
            new SetInfoDescriptionViewModel(sharedState),
            new SelectParameterViewModel(
                sharedState
            ),
            new SelectParameterGraphTypeViewModel(
                sharedState,
                defaultChartType,
                defaultScaleType,
                BestmixChartType.GetAllForParameterNutritionalInfo()
            )
        };

        var wizardSettings = new WizardSettings(
            BestmixToken.UiLabel_AdditionalNutritionalInformationForType.WithParamsToLower([
                BestmixToken.UiLabel_TableParameter
            ]),
            BestmixImage.AdditionalNutritionalInformation,
            _wizardOwner!.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                UserSettingKey.FormulaTemplate_SelectParameterInfoWizardWindow, 1400, 800
            ),
            UserSettingKey.WizardProgressBarIsCollapsed
        );
        var wizardContext = new WizardContext(pages, wizardSettings);

        if (_wizardSelector != null)
        {
            await _wizardSelector.TryCloseAsync();
            _wizardSelector = null;
        }

        var result = await _wizardOwner!.DialogProvider.ShowWizard(wizardContext, _wizardOwner);

        if (result)
        {
            // Nothing is read back from the pages, so only what they wrote into the shared state
            // reaches the callback.
            await onWizardFinish.Invoke(sharedState);
        }

        _wizardOwner = null;
    }
}

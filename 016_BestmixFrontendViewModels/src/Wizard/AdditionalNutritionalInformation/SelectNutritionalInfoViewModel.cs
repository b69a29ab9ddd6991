using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Wizard.AdditionalNutritionalInformation;

/// <summary>
/// Represents a view model for selecting nutritional information, including nutrients and parameters, guiding users through a wizard interface.
/// </summary>
public class SelectNutritionalInfoViewModel : ButtonBarDialogViewModelBase
{
    /// <summary>
    /// Represents a list of possible constraint types for nutrients that can be used in a Bestmix formula.
    /// </summary>
    /// <remarks>
    /// This field holds the available nutrient value types to determine how constraints are applied or interpreted.
    /// It's primarily used for defining nutrient constraints in the nutritional information workflow.
    /// </remarks>
    private readonly List<BestmixFormulaNutrientValueType> _possibleConstraintTypes;

    /// <summary>
    /// Both finish callbacks are stored and passed on unchanged to the helper, which decides when
    /// to call them.
    /// </summary>
    private readonly Func<SharedNutrientSettings, Task> _onNutrientWizardFinish;

    private readonly Func<SharedParameterSettings, Task> _onParameterInfoWizardFinish;

    private readonly bool _isForRationTemplate;

    private readonly NutritionalInfoWizardHelper _nutritionalInfoWizardHelper;

    /// <inheritdoc />
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_AdditionalNutritionalInformation;

    /// <inheritdoc />
    public override NorrorelImage Image => BestmixImage.AdditionalNutritionalInformation;

    /// <summary>
    /// Constructs and initializes a new instance of the <see cref="SelectNutritionalInfoViewModel"/> class.
    /// </summary>
    public SelectNutritionalInfoViewModel(
        ViewModelBase wizardOwner,
        List<BestmixFormulaNutrientValueType> possibleConstraintTypes,
        Func<SharedNutrientSettings, Task> onNutrientInfoWizardFinish,
        Func<SharedParameterSettings, Task> onParameterInfoWizardFinish,
        bool isForRationTemplate)
    {
        _possibleConstraintTypes = possibleConstraintTypes;
        _onNutrientWizardFinish = onNutrientInfoWizardFinish;
        _onParameterInfoWizardFinish = onParameterInfoWizardFinish;
        // The helper gets this dialog and the wizard owner so each wizard it opens knows both its
        // calling dialog and its owner.
        _nutritionalInfoWizardHelper = new NutritionalInfoWizardHelper(this, wizardOwner);
        _isForRationTemplate = isForRationTemplate;
        Icon = BestmixImage.AdditionalNutritionalInformation;
        // Window size is stored per user under its own key; 400 by 200 is used only when no
        // setting exists yet.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.FormulaTemplate_SelectNutritionalInfoWindow, 400, 200);
        // Buttons are built last, after every field their commands read has been set.
        Buttons = CreateButtons();
    }
    
    /// <summary>
    /// Creates a collection of menu buttons that represent the available actions in the nutritional information wizard.
    /// The buttons include options to show nutritional information for nutrients or table parameters.
    /// </summary>
    /// <returns>
    /// An <see cref="NorrorelMenuItemCollection"/> representing the buttons available in the menu bar.
    /// Each button corresponds to a specific wizard action.
    /// </returns>
    private NorrorelMenuItemCollection CreateButtons()
    {
        var result = new NorrorelMenuItemCollection();

        //-----------------------------------------------------------
        // Show nutritional table
        result.Add(new NorrorelMenuButton(BestmixDomainType.Nutrient.TranslateToken,
                BestmixImage.Nutrient,
                CommandBuilder.CreateAsync(async () =>
                {
                    // The nutrient path passes the constraint types and the ration template flag;
                    // the parameter path needs neither.
                    await ShowNutrientNutritionalInformationWizard();
                }),
                () => true
            )
        );
        
        //-----------------------------------------------------------
        // Show table parameter
        result.Add(new NorrorelMenuButton(BestmixToken.UiLabel_TableParameter,
                BestmixImage.Parameter,
                CommandBuilder.CreateAsync(async () =>
                {
                    await ShowParameterNutritionalInformationWizard();
                }),
                () => true
            )
        );

        return result;
    }

    //--------------------------------------------------
    // Show wizard methods
    //--------------------------------------------------

    /// <summary>
    /// Displays the nutrient nutritional information wizard that allows users to configure and visualize
    /// nutrient-related data. The wizard presents options based on the provided list of nutrient constraint types,
    /// handles the completion of the configuration with a specified callback, and customizes the interface
    /// based on whether the information is for ration templates.
    /// </summary>
    /// <returns>
    /// A task that represents the asynchronous operation of displaying the nutrient nutritional information wizard.
    /// </returns>
    private async Task ShowNutrientNutritionalInformationWizard()
    {
        // The null argument is passed through to the helper unchanged, the same way in both
        // wizards.
        await _nutritionalInfoWizardHelper.ShowNutrientNutritionalInformationWizard(_possibleConstraintTypes, _onNutrientWizardFinish, null, _isForRationTemplate);
    }

    /// <summary>
    /// Displays a wizard for selecting and configuring a parameter's nutritional information, guiding the user
    /// through the necessary steps to define settings and preferences.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation of showing the nutritional information wizard.</returns>
    private async Task ShowParameterNutritionalInformationWizard()
    {
        await _nutritionalInfoWizardHelper.ShowParameterNutritionalInformationWizard(_onParameterInfoWizardFinish, null);
    }
}

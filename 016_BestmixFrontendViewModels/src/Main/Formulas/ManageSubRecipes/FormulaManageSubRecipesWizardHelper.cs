/*
 * Builds and shows the wizards that create, update or merge sub-recipes of the formula held by the
 * edit controller. Each public method picks the source formula from the first selected material
 * and packs everything into one shared settings object passed to every page. It lists the pages,
 * ending with a selection page typed by Recipe or Ration, then closes the selector view and shows
 * the wizard on the owner view. Once the wizard returns, an open sub-recipe working copy is closed
 * and both view references are nulled, so one helper instance serves a single wizard call; a
 * second call throws.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Formula = Bestmix.Domain.DomainObjects.Formulas.Formula;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.ManageSubRecipes;

public class FormulaManageSubRecipesWizardHelper
{
    private readonly FormulaEditController _controller;
    private readonly bool _isConcentrate;
    private ViewModelBase _wizardSelector;
    private ViewModelBase _wizardOwner;
    private NorrorelFilter<ListCustomer> _customerFilter;
    /// <summary>
    /// Item1 is used as the formula id for finding the source sub-formula and Item4 as a customer
    /// id; Item2 and Item3 are only passed on to the settings.
    /// </summary>
    private IEnumerable<(NorrorelTypedId, NorrorelTypedId, bool, int?)> _selectedMaterials;
    public FormulaManageSubRecipesWizardHelper(ViewModelBase wizardSelector, ViewModelBase wizardOwner, NorrorelFilter<ListCustomer> customerFilter,
                                               IEnumerable<(NorrorelTypedId, NorrorelTypedId, bool, int?)> selectedMaterials,
                                               FormulaEditController controller, bool isConcentrate)
    {
        _wizardSelector = wizardSelector;
        _wizardOwner = wizardOwner;
        _customerFilter = customerFilter;
        _selectedMaterials = selectedMaterials;
        _controller = controller;
        _isConcentrate = isConcentrate;
    }

    public async Task ToNewSubRecipeWizard(List<int> possibleRecipeTemplates, int? defaultRecipeTemplateId,
                                           Func<FormulaManageSubRecipesSettings, bool, Task<bool>> onWizardFinish, bool isMerge, bool isCustomerSpecific = false,
                                           bool isCustomerSelectedInFilter = false)
    {
        var ownerFormula = _controller.MainFormula;
        var formulaSource = ownerFormula;
        // Only the first selected material decides the source; if its id matches no formula, the
        // owner formula itself is used.
        if (_selectedMaterials.Any())
            formulaSource = ownerFormula.GetSelfOrSubFormula(_selectedMaterials.First().Item1) ?? ownerFormula;

        // True when the source formula has customer id -1 or any selected material carries a
        // customer other than -1; a null Item4 counts as -1.
        var isCurrentCustomerSelectedAndSourcedFromOneTheSpecificCustomers = formulaSource.CustomerId == -1 ||
                                                                             _selectedMaterials.Any(x => x.Item4.GetValueOrDefault(-1) != -1);
        // A customer chosen in the filter also sets the flag, even when neither condition above
        // holds.
        isCurrentCustomerSelectedAndSourcedFromOneTheSpecificCustomers |= isCustomerSelectedInFilter;
        var sharedState = new FormulaManageSubRecipesSettings(formulaSource, _customerFilter, _selectedMaterials, onWizardFinish, possibleRecipeTemplates, defaultRecipeTemplateId,
                                                              isCurrentCustomerSelectedAndSourcedFromOneTheSpecificCustomers, isCustomerSpecific, _isConcentrate);

        // The template page comes first because later pages read the TemplateId it stores in the
        // shared settings.
        var pages = new List<IWizardPageViewModel>
                    {
                        new FormulaManageSubRecipesTemplateViewModel(sharedState),
                        new FormulaManageSubRecipesIntermediateViewModel(sharedState)
                    };
        // Only Recipe and Ration owners are supported; any other type throws before the selector
        // is closed or any window opens.
        if (ownerFormula is Recipe)
            pages.Add(new FormulaManageSubRecipesSelectionViewModel<Recipe, RecipeTemplate>(sharedState, _controller, true, isMerge));
        else if (ownerFormula is Ration)
            pages.Add(new FormulaManageSubRecipesSelectionViewModel<Ration, RationTemplate>(sharedState, _controller, true, isMerge));
        else
            throw new Exception("Unknown formula type");
        var title = isMerge ? BestmixToken.UiLabel_MergeToNewSubRecipe : BestmixToken.UiLabel_CreateSubRecipe;
        var image = isMerge ? BestmixImage.MergeToNew : NorrorelImage.CreateNew;
        var settingKey = isMerge ? UserSettingKey.Formula_MergeToNewSubRecipeWizardWindow : UserSettingKey.Formula_CreateSubRecipeWizardWindow;
        // The window setting is fetched by a key that separates merge from create, passing 1400
        // and 800 as values for a new setting.
        var wizardSettings = new WizardSettings(title, image, _wizardOwner.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(settingKey, 1400d, 800d),
                                                UserSettingKey.WizardProgressBarIsCollapsed);
        var wizardContext = new WizardContext(pages, wizardSettings);

        // The selector is closed before the wizard opens.
        await _wizardSelector.TryCloseAsync();
        // Everything after this line runs only once the awaited wizard call completes.
        await _wizardOwner.DialogProvider.ShowWizard(wizardContext, _wizardOwner, true);

        // A working copy is closed only when the wizard produced a sub-recipe with a nonzero
        // WorkingCopyId.
        if (sharedState.SubRecipe != null && sharedState.SubRecipe.WorkingCopyId != 0)
            await _wizardSelector.ApiClient.Close(sharedState.SubRecipe);
        
        // Dropping the references frees the views, and any later call on this instance fails at
        // the window setting lookup.
        _wizardSelector = _wizardOwner = null;
    }
    /// <summary>
    /// Updates or merges into a sub-recipe that already exists: the first page selects that recipe
    /// instead of a template, so no template candidates or default are passed.
    /// </summary>
    public async Task ToExistingSubRecipeWizard(Func<FormulaManageSubRecipesSettings, bool, Task<bool>> onWizardFinish, bool isMerge)
    {
        var ownerFormula = _controller.MainFormula;
        var formulaSource = ownerFormula;
        if (_selectedMaterials.Any())
            formulaSource = ownerFormula.GetSelfOrSubFormula(_selectedMaterials.First().Item1) ?? ownerFormula;

        // The template list and default template id are null here because this wizard has no
        // template page.
        var sharedState = new FormulaManageSubRecipesSettings(formulaSource, _customerFilter, _selectedMaterials, onWizardFinish, null, null);

        var pages = new List<IWizardPageViewModel>
                    {
                        new FormulaManageSubRecipesSelectRecipeViewModel(_controller, sharedState)
                    };
        // Passing false to the selection page marks this as the existing sub-recipe path, unlike
        // the true used for a new one.
        if (ownerFormula is Recipe)
            pages.Add(new FormulaManageSubRecipesSelectionViewModel<Recipe, RecipeTemplate>(sharedState, _controller, false, isMerge));
        else if (ownerFormula is Ration)
            pages.Add(new FormulaManageSubRecipesSelectionViewModel<Ration, RationTemplate>(sharedState, _controller, false, isMerge));
        else
            throw new Exception("Unknow formula type");
        var title = isMerge ? BestmixToken.UiLabel_MergeToExistingSubRecipe : BestmixToken.UiLabel_UpdateSubRecipe;
        var image = isMerge ? BestmixImage.MergeToExisting : BestmixImage.UpdateExisting;
        var settingKey = isMerge ? UserSettingKey.Formula_MergeToExistingSubRecipeWizardWindow : UserSettingKey.Formula_UpdateSubRecipeWizardWindow;
        var wizardSettings = new WizardSettings(title, image, _wizardOwner.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(settingKey, 1400d, 800d),
                                                UserSettingKey.WizardProgressBarIsCollapsed);
        var wizardContext = new WizardContext(pages, wizardSettings);

        await _wizardSelector.TryCloseAsync();
        await _wizardOwner.DialogProvider.ShowWizard(wizardContext, _wizardOwner, true);

        // The same working copy cleanup as in the new sub-recipe wizard applies here.
        if (sharedState.SubRecipe != null && sharedState.SubRecipe.WorkingCopyId != 0)
            await _wizardSelector.ApiClient.Close(sharedState.SubRecipe);
        
        // After this, the instance cannot run another wizard.
        _wizardSelector = _wizardOwner = null;
    }
}

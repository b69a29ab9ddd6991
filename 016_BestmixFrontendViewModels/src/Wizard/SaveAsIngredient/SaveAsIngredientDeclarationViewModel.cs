/*
 * Drives the declaration page of the save-as-ingredient wizard. The user chooses whether to save a
 * label declaration and which declaration rows to save; the page then checks price and declaration
 * input and performs the final save. The constructor restores the save-declaration choice from
 * user settings. OnInitialized builds and filters the declaration rows and the form and grid
 * contexts, and OnActivated refreshes price and analysis state on the SaveAsIngredientHelper taken
 * from the shared wizard state. OnFinish validates, may ask for a reason for change, then picks a
 * save path by the mapped domain type of the source formula, and OnDeactivated writes the
 * save-declaration choice back to user settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.SaveAsIngredient;

/// <summary>
/// As a wizard finisher, OnFinish and the button-text properties near the end decide what the final
/// button shows and does; FieldErrors holds the per-field messages that OnFinish raises.
/// </summary>
public class SaveAsIngredientDeclarationViewModel : WizardPageViewModelBase, IWizardFinisher, IHasFieldErrors
{
    /// <summary>
    /// Wizard state shared with the other pages; its Ingredient is read for customer ids and the
    /// analysis base, and is the entity passed to the save functions.
    /// </summary>
    private readonly ISharedIngredient _sharedState;
    private ApplicationSettings _applicationSettings;
    private readonly AuditTrailReasonForChange _reasonForChange;
    /// <summary>
    /// Name of the source formula's mapped domain type; OnFinish compares it with the names Ration,
    /// Recipe and Product to choose the save path, and any other name saves nothing.
    /// </summary>
    private readonly string _sourceFormulaDomainType;
    private readonly bool _saveEntireRation;
    private List<BestmixIngredientSaveAs> _priceModes;
    private NorrorelFormContext<SaveAsIngredientDeclarationViewModel> _formContext;
    private NorrorelGridContext<ListOfIngredientSettingRow> _declarationGridContext;
    private bool _declarationGridIsVisible;
    private SaveAsIngredientHelper _saveAsIngredientHelper;
    /// <summary>
    /// Last save-declaration choice, set in the constructor and in the checkbox callback and
    /// persisted by OnDeactivated; it is never null after construction.
    /// </summary>
    private bool? _saveDeclaration;
    /// <summary>
    /// Callback used on the Ration and Recipe paths; it is awaited before prices are saved.
    /// </summary>
    private readonly Func<Task<bool>> _onSave;

    public List<BestmixIngredientSaveAs> PriceModes
    {
        get => _priceModes;
        set
        {
            if (Equals(_priceModes, value)) return;
            _priceModes = value;
            NotifyOfPropertyChange(() => PriceModes);
        }
    }

    public override NorrorelTranslateToken DisplayToken { get; }

    public NorrorelFormContext<SaveAsIngredientDeclarationViewModel> FormContext
    {
        get => _formContext;
        private set
        {
            if (Equals(_formContext, value)) return;
            _formContext = value;
            NotifyOfPropertyChange(() => FormContext);
        }
    }

    public NorrorelGridContext<ListOfIngredientSettingRow> DeclarationGridContext
    {
        get => _declarationGridContext;
        private set
        {
            if (Equals(_declarationGridContext, value)) return;
            _declarationGridContext = value;
            NotifyOfPropertyChange(() => DeclarationGridContext);
        }
    }

    public bool DeclarationGridIsVisible
    {
        get => _declarationGridIsVisible;
        set
        {
            if (_declarationGridIsVisible == value) return;
            _declarationGridIsVisible = value;
            NotifyOfPropertyChange(() => DeclarationGridIsVisible);
        }
    }

    public NorrorelFieldErrors FieldErrors { get; } = new();

    public SaveAsIngredientHelper SaveAsIngredientHelper
    {
        get => _saveAsIngredientHelper;
        set
        {
            if (Equals(_saveAsIngredientHelper, value)) return;
            _saveAsIngredientHelper = value;
            NotifyOfPropertyChange(() => SaveAsIngredientHelper);
        }
    }

    public SaveAsIngredientDeclarationViewModel(ISharedIngredient sharedState, bool isNewIngredient, double? totalPrice,
        ListSite entitySite, ListCustomer entityCustomer, Formula formula, ListIngredientPricelist entityPriceList,
        bool savePricesSiteSpecific, int recipeSiteId, bool createCustomerSpecific, Func<Task<bool>> onSave = null, bool saveEntireRation = false)
    {
        _sharedState = sharedState;
        // Restores the last choice from user settings; a missing or null value falls back to true,
        // so the declaration grid is shown by default.
        _saveDeclaration = UserSettingsService.Data
            .GetValueForKey(UserSettingKey.UserSettingsRecipe_SaveAsIngredientSaveDeclaration.Name).FromJson<bool?>() ?? true;
        DeclarationGridIsVisible = _saveDeclaration.Value;

        // The helper instance comes from the shared state, so settings made here live in the
        // shared wizard state rather than only in this page.
        SaveAsIngredientHelper = sharedState.SaveAsIngredientHelper;
        SaveAsIngredientHelper.SaveDeclaration = _saveDeclaration.Value;

        DisplayToken = BestmixToken.UiLabel_Declaration;

        // One object holds the reason: the dialog in OnFinish receives this same instance and the
        // save steps read its ReasonForChange afterward, with the translated save-as-ingredient
        // label as the starting text.
        _reasonForChange = new AuditTrailReasonForChange { ReasonForChange = BestmixToken.Field_SaveAsIngredient.TokenTranslatedValue };
        _sourceFormulaDomainType = formula.GetMappedDomainType().Name;
        _onSave = onSave;
        _saveEntireRation = saveEntireRation;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        _applicationSettings = new ApplicationSettings(ClientContext);

        // A CustomerId other than -1 marks a customer ingredient, so customer-specific saving is
        // forced on; -1 is treated as no customer throughout this class.
        if (_sharedState.Ingredient.CustomerId != -1) SaveAsIngredientHelper.CreateCustomerSpecific = true;
        SaveAsIngredientHelper.DetermineListOfIngredientSettingRows();
        // Loads every layout component referenced by the rows in one batch call, then lets the
        // helper filter the rows by looking each component up by id; the contexts are built after
        // this so the grid binds to the filtered list.
        var layoutComponents = (await ExecuteFunction(NorrorelApiFunction.BatchGetByIds, new LayoutComponent(),
                new FunctionArgument().WithIntList(SaveAsIngredientHelper.ListOfIngredientSettingRows.Select(x => x.LayoutComponentId).ToList()))).Result.Json
            .FromJson<List<LayoutComponent>>();
        SaveAsIngredientHelper.FilterListOfIngredientSettingRows(layoutComponents.ToDictionary(x => x.Id));
        FormContext = CreateFormContext();
        DeclarationGridContext = CreateDeclarationGridContext();
    }

    public override async Task OnActivated()
    {
        // Runs on each activation, so price and analysis state is rebuilt from the current
        // ingredient whenever the user returns to this page.
        SaveAsIngredientHelper.Initialize(_sharedState.Ingredient);

        PriceModes = SaveAsIngredientHelper.FillPriceModes(_sharedState.OnlyEditOverlayValues);
        // Re-applies the helper's currently selected price list and mode through its async
        // setters, after the price modes have been refilled.
        await SaveAsIngredientHelper.SetSelectedPriceList(SaveAsIngredientHelper.SelectedPriceList);
        await SaveAsIngredientHelper.SetPriceMode(SaveAsIngredientHelper.SelectedPriceModeName);
        SaveAsIngredientHelper.PriceListFilter = CommonFilters.CreateCustomerFilter<ListIngredientPricelist>(_sharedState.Ingredient, true);

        SaveAsIngredientHelper.DetermineHasAnalysis(_sharedState.Ingredient.AnalysisBase, _saveEntireRation);
        SaveAsIngredientHelper.DetermineNutrientConstraints();
    }

    private NorrorelFormContext<SaveAsIngredientDeclarationViewModel> CreateFormContext()
    {
        var formContext = new NorrorelFormContext<SaveAsIngredientDeclarationViewModel>();

        // The checkbox writes SaveAsIngredientHelper.SaveDeclaration through the bound expression
        // and calls the change handler, which keeps grid visibility and the persisted choice in
        // step.
        formContext.AddFieldCheckBox(BestmixToken.UiLabel_SaveDeclaration, x => x.SaveAsIngredientHelper.SaveDeclaration, OnSaveAsIngredientDeclarationIsVisibleChanged);

        formContext.Entity = this;
        return formContext;
    }

    private async Task OnSaveAsIngredientDeclarationIsVisibleChanged(bool arg)
    {
        // Sets grid visibility, the helper flag and the value persisted on deactivation from one
        // checkbox value; the explicit notification raises the change even when the setter found
        // the value unchanged.
        DeclarationGridIsVisible = SaveAsIngredientHelper.SaveDeclaration = arg;
        _saveDeclaration = arg;
        NotifyOfPropertyChange(() => DeclarationGridIsVisible);
        await Task.CompletedTask;
    }

    private NorrorelGridContext<ListOfIngredientSettingRow> CreateDeclarationGridContext()
    {
        var context = new NorrorelGridContext<ListOfIngredientSettingRow>();
        // The save checkbox is read-only per row wherever SaveIsEnabled is false, and replace is
        // turned off for this column.
        context.AddFieldCheckBox(NorrorelTranslateToken.Button_Save, x => x.IsSelected, true, OnSelected, false, null)
            .WithDynamicIsReadonly<ListOfIngredientSettingRow>(x => x.SaveIsEnabled).WithAllowReplace(false);
        context.AddFieldLabel(BestmixToken.Field_DeclarationSet, x => x.DeclarationSetDescription);
        context.AddFieldLabel(BestmixToken.Field_AlternativeSet, x => x.AlternativeSetDescription);
        context.AddFieldLabel(BestmixToken.Field_LabelDefinition, x => x.LabelDefinitionDescription);
        context.AddFieldLabel(BestmixDomainType.LayoutComponent.TranslateToken, x => x.LayoutComponentDescription);
        // The grid shows the helper's own row list, so ticks set IsSelected on the same rows that
        // OnFinish and SaveDeclaration read.
        context.Items = SaveAsIngredientHelper.ListOfIngredientSettingRows;
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.UserSettingsRecipe_SaveAsIngredient_DeclarationGrid);
        return context;
    }

    /// <summary>
    /// Marks the other rows of the same declaration set as already used when a row is ticked, and
    /// clears that mark when it is unticked. Example: rows A, B and C share DeclarationSetId 5;
    /// ticking A sets DeclarationSetAlreadyUsed to true on B and C, and unticking A sets it back to
    /// false on both.
    /// </summary>
    private async Task OnSelected(RowCellValue value)
    {
        if (value == null) return;
        var row = (ListOfIngredientSettingRow)value.CurrentRow;
        var setAsTrue = (bool)value.CellValue;
        foreach (var r in SaveAsIngredientHelper.ListOfIngredientSettingRows.Where(x => x.DeclarationSetId == row.DeclarationSetId))
        {
            // The clicked row is recognised by all four ids together, because the declaration set
            // id alone also matches the clicked row itself.
            var isCurrentRow = r.LabelDefinitionId == row.LabelDefinitionId && r.DeclarationSetId == row.DeclarationSetId &&
                               r.AlternativeSetId == row.AlternativeSetId && r.LayoutComponentId == row.LayoutComponentId;
            if (isCurrentRow) continue;
            r.DeclarationSetAlreadyUsed = setAsTrue;
        }
        await Task.CompletedTask;
    }

    /// <summary>
    /// Validates, optionally asks for a reason for change, then saves; returns false to keep the
    /// wizard open when validation fails, the dialog is cancelled or errors remain after saving.
    /// </summary>
    public virtual async Task<bool> OnFinish()
    {
        Errors.Clear();
        FieldErrors.Clear();
        // Price checks apply only when prices are saved: a price list is always required, and a
        // customer or site for the overlay only when its lookup is shown.
        if (SaveAsIngredientHelper.SavePrice)
        {
            if (SaveAsIngredientHelper.SelectedPriceList == null)
                FieldErrors.AddError(this, "SaveAsIngredientHelper.SelectedPriceList", NorrorelTranslateToken.RequiredValue);
            if (SaveAsIngredientHelper.PriceIsCustomerLookupVisible && SaveAsIngredientHelper.CustomerForPriceOverlay == null)
                FieldErrors.AddError(this, "SaveAsIngredientHelper.CustomerForPriceOverlay", NorrorelTranslateToken.RequiredValue);
            if (SaveAsIngredientHelper.PriceIsSiteLookupVisible && SaveAsIngredientHelper.SiteForPriceOverlay == null)
                FieldErrors.AddError(this, "SaveAsIngredientHelper.SiteForPriceOverlay", NorrorelTranslateToken.RequiredValue);

            // One summary error is added for any missing field, so the early return below is
            // taken.
            if (FieldErrors.Any()) Errors.Add(BestmixToken.UILabel_FillInRequiredFields);

            // With the General price mode, update rights are checked. If the ingredient has no
            // customer (-1) or the price list belongs to a customer, the price list itself must
            // allow updates; otherwise, for a customer ingredient with a general price list,
            // update permission on the ingredient customer overlay for that customer is required
            // instead.
            if (SaveAsIngredientHelper.SelectedPriceList != null && SaveAsIngredientHelper.SelectedPriceModeName == BestmixIngredientSaveAs.General.Name)
            {
                if ((_sharedState.Ingredient.CustomerId == -1 || SaveAsIngredientHelper.SelectedPriceList.CustomerId != -1) &&
                    !SaveAsIngredientHelper.SelectedPriceList.HasUpdatePermission)
                    Errors.Add(BestmixToken.UILabel_NoUpdateRightsOnIngredientPriceList);
                else if (_sharedState.Ingredient.CustomerId != -1 && !Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(_sharedState.Ingredient.Customer,
                             BestmixDomainType.IngredientCustomerOverlay, nameof(_sharedState.Ingredient.CustomerId), _sharedState.Ingredient.CustomerId.ToString(), EntityPermission.Update))
                    Errors.Add(BestmixToken.UILabel_NoUpdateRightsOnIngredientPriceList);
            }
        }

        // Saving a declaration needs at least one ticked row.
        if (SaveAsIngredientHelper.SaveDeclaration)
            if (!SaveAsIngredientHelper.ListOfIngredientSettingRows.Any(r => r.IsSelected))
                Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneItem);

        if (Errors.Any()) return false;

        // The reason dialog appears only for existing ingredients and only when both audit-trail
        // settings are on; cancelling it ends the finish without saving.
        if (_applicationSettings.IngredientAuditTrailAskReasonForChange && _applicationSettings.IngredientAuditTrailAnalysisValues && !SaveAsIngredientHelper.IsNewIngredient)
        {
            var assignReasonForChangeViewModel = new ReasonForChangeViewModel(_reasonForChange, null);
            var reasonForChangeResult = await DialogProvider.ShowDialog(assignReasonForChangeViewModel, this);
            if (!reasonForChangeResult) return false;
        }

        using (new BusyIndicator(this, this))
        {
            // Ration saves analysis and prices, Recipe first runs the declaration save and then
            // analysis and prices, and Product sends one combined request; any other type saves
            // nothing.
            switch (_sourceFormulaDomainType)
            {
                case nameof(Ration):
                    await SaveAnalysisAndPrices();
                    break;
                case nameof(Recipe):
                    await SaveDeclaration();
                    await SaveAnalysisAndPrices();
                    break;
                case nameof(Product):
                    await SaveFromProduct();
                    break;
            }
        }

        // Errors is read again after saving, so any error recorded while saving makes the finish
        // fail.
        return !Errors.Any();
    }

    private async Task SaveAnalysisAndPrices()
    {
        // The reason is copied onto the shared ingredient so it is already set when the callback
        // runs; prices are saved only after the callback completes.
        _sharedState.Ingredient.ReasonForChange = _reasonForChange.ReasonForChange;
        await _onSave();
        await SavePrices();
    }

    private async Task SaveDeclaration()
    {
        // Each ticked row is paired with the recipe's labeling settings found by its four ids, and
        // all pairs go out in one shared-function call.
        if (SaveAsIngredientHelper.SaveDeclaration)
        {
            var ingredientDeclarationPairs = new List<IngredientDeclarationPair>();
            foreach (var row in SaveAsIngredientHelper.ListOfIngredientSettingRows.Where(r => r.IsSelected))
            {
                var labelingComponentSettingsIngredientDetailsValue = SaveAsIngredientHelper.Recipe.ListIngredientsSettings.GetLabelingComponentSettingsIngredientDetailsValue(row.LabelDefinitionId,
                    row.DeclarationSetId, row.AlternativeSetId, row.LayoutComponentId);
                var ingredientDeclarationPair = new IngredientDeclarationPair(labelingComponentSettingsIngredientDetailsValue, row);
                ingredientDeclarationPairs.Add(ingredientDeclarationPair);
            }
            
            var saveAsIngredientProcessDeclarationArg =
                new SaveAsIngredientProcessDeclarationArg(SaveAsIngredientHelper.IsNewIngredient, ingredientDeclarationPairs, SaveAsIngredientHelper.Recipe);
            await ExecuteSharedFunction(SharedFunction.SaveAsIngredientProcessDeclaration, _sharedState.Ingredient,
                saveAsIngredientProcessDeclarationArg);
        }
    }

    private async Task SavePrices()
    {
        if (SaveAsIngredientHelper.SavePrice)
        {
            var priceFormMode = SaveAsIngredientHelper.SelectedPriceModeName;
            // The overlay id follows the price mode: the chosen customer's id for
            // CustomerSpecific, the chosen site's id for SiteSpecific, and null for any other mode
            // such as General.
            int? selectedOverlayObjectId = priceFormMode == BestmixIngredientSaveAs.CustomerSpecific.Name
                ? SaveAsIngredientHelper.CustomerForPriceOverlay.Id
                : priceFormMode == BestmixIngredientSaveAs.SiteSpecific.Name
                    ? SaveAsIngredientHelper.SiteForPriceOverlay.Id
                    : null;

            await ExecuteFunction(ApiFunction.SaveAsIngredientProcessPrice, _sharedState.Ingredient,
                new SaveAsIngredientPriceArg(SaveAsIngredientHelper.IsNewIngredient, SaveAsIngredientHelper.Price, SaveAsIngredientHelper.SelectedPriceList.Id, priceFormMode,
                    selectedOverlayObjectId));
        }
    }

    /// <summary>
    /// Builds one combined analysis-and-price argument for a product source and sends it in a
    /// single SaveProductsAsIngredients call; analysis settings come from the wizard's analysis
    /// page, price settings from this page.
    /// </summary>
    private async Task SaveFromProduct()
    {
        var saveIngredientArgs = new List<SaveProductsAsIngredientArg>();
        var analysisVm = Wizard.GetPage<SaveAsIngredientAnalysisViewModel>();
        var analysisFormMode = analysisVm.SaveAsIngredientHelper.SelectedAnalysisModeName;
        // Same mode-to-id rule as for prices, applied to the analysis overlay chosen on the
        // analysis page.
        int? selectedOverlayObjectIdAnalysis = analysisFormMode == BestmixIngredientSaveAs.CustomerSpecific.Name
            ? analysisVm.SaveAsIngredientHelper.CustomerForAnalysisOverlay.Id
            : analysisFormMode == BestmixIngredientSaveAs.SiteSpecific.Name
                ? analysisVm.SaveAsIngredientHelper.SiteForAnalysisOverlay.Id
                : null;
        // Whether ingredient equations always run is a user setting; a missing or null value means
        // false.
        var executeEquationsIngredientAnalysis = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsAlwaysExecute.Name).FromJson<bool?>() ?? false;
        // Any mode other than CustomerSpecific, including General, takes the site overlay name.
        var overlayAnalysisName = analysisFormMode == BestmixIngredientSaveAs.CustomerSpecific.Name ? _applicationSettings.IngredientAnalysisCustomerSaveAsName : _applicationSettings.IngredientAnalysisSiteSaveAsName;
        SaveAsIngredientAnalysisArg saveIngredientArgsAnalysis = new(analysisVm.SaveAsIngredientHelper.IsNewIngredient, analysisVm.SaveAsIngredientHelper.HasAnalysis.Analysis, analysisVm.SaveAsIngredientHelper.HasNutrientConstraints.NutrientConstraints, analysisFormMode, selectedOverlayObjectIdAnalysis,
            overlayAnalysisName, analysisVm.SaveAsIngredientHelper.FormulaSiteId, executeEquationsIngredientAnalysis, SaveAsIngredientHelper.Ingredient.EnzymeTypeName, SaveAsIngredientHelper.Ingredient.EnzymeInclusionRate,
            SaveAsIngredientHelper.Ingredient.EnzymeInclusionRateNutritionalRaises);

        var priceFormMode = SaveAsIngredientHelper.SelectedPriceModeName;
        // Here the null-conditional access yields a null id when no overlay customer or site has
        // been chosen.
        int? selectedOverlayObjectId = priceFormMode == BestmixIngredientSaveAs.CustomerSpecific.Name
            ? SaveAsIngredientHelper.CustomerForPriceOverlay?.Id
            : priceFormMode == BestmixIngredientSaveAs.SiteSpecific.Name
                ? SaveAsIngredientHelper.SiteForPriceOverlay?.Id
                : null;
        // No price argument is built when prices are not saved; the SavePrice flag is also passed
        // on its own in the combined argument.
        SaveAsIngredientPriceArg saveIngredientArgsPrice = SaveAsIngredientHelper.SavePrice
            ? new SaveAsIngredientPriceArg(SaveAsIngredientHelper.IsNewIngredient, SaveAsIngredientHelper.Price, SaveAsIngredientHelper.SelectedPriceList.Id, priceFormMode, selectedOverlayObjectId)
            : null;

        saveIngredientArgs.Add(new SaveProductsAsIngredientArg(saveIngredientArgsAnalysis, saveIngredientArgsPrice, SaveAsIngredientHelper.FormulaId, SaveAsIngredientHelper.Ingredient.WorkingCopyId,
            SaveAsIngredientHelper.SavePrice, _reasonForChange.ReasonForChange));

        await ExecuteFunction(ApiFunction.SaveProductsAsIngredients, new Recipe(), new FunctionArgument().WithJsonObject(saveIngredientArgs));
    }

    /// <summary>
    /// The page's display token labels the go-to-finish button, while the finish button itself
    /// reads Save.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
    public bool FinishFast => false;

    public override async Task OnDeactivated(bool close)
    {
        await base.OnDeactivated(close);
        // Persists the checkbox choice so the constructor restores it the next time this page is
        // created.
        UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_SaveAsIngredientSaveDeclaration.Name, _saveDeclaration.ToJson(), false);
    }
}

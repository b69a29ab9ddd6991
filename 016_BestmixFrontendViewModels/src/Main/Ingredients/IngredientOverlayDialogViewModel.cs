/*
 * Edits the analysis values of an ingredient's customer or site overlay as a grid with one band of
 * columns per overlay level, of which only the last level can be edited. The constructor reads the
 * view and value-type filters from user settings, and OnAfterInitializeOverlay loads the template,
 * builds the filter dropdown and the nutrient selection table form, then sets the row sequencer.
 * Choosing a customer or site in SelectedEntityChanged offers to save pending changes, closes the
 * current overlay and creates or opens the one for the new selection. CalculateOverlayValues fills
 * the per-level value slots that the grid columns from CreateOverlayValuesGridContext bind to.
 * Edits, resets and sample processing set _hasPendingAnalysisChanges and _alreadyExecutedEquation,
 * and these two flags decide whether an equation runs automatically before a save.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.ListObjects;
using AutoMapper;
using Autofac;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Caliburn.Micro;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Ingredients.Business;
using Bestmix.Frontend.ViewModels.Wizard.SampleProcessing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

public class IngredientOverlayDialogViewModel<TList, TOverlay, TListOverlay> : OverlayDialogBaseViewModel<TOverlay, TList, ListNutrient, OverlayAnalysisValue>, IHasNutrientSelectionTable, ISupportSampleProcessing
    where TList : ListObject
    where TOverlay : IngredientOverlay, new()
    where TListOverlay : ListIngredientOverlay<TOverlay>
{
    /// <summary>
    /// True after ExecuteEquation finishes its try block, even when the user declined the result
    /// dialog; ValueEdited and a save made on a selection change set it back to false, and while it
    /// is true ExecuteEquationBeforeSave does nothing.
    /// </summary>
    private bool _alreadyExecutedEquation;
    /// <summary>
    /// Orders the grid rows by nutrient id, using the sequence that ApplyNutrientSelectionTable
    /// builds from the chosen nutrient selection table or from all nutrients.
    /// </summary>
    private NorrorelSequencer<OverlayAnalysisValue, int> _analysisContextSequencer;
    /// <summary>
    /// One reason-for-change object, shared by ReasonForChangeViewModel and the sample processing
    /// wizard; AskReasonForChange copies its text onto the overlay before a save.
    /// </summary>
    private AuditTrailReasonForChange _reasonForChange;
    private NorrorelFilterDropdownContext _analysisFilterDropdownContext;
    /// <summary>
    /// Starts as the All view and is replaced by the value saved for the template;
    /// ApplyFilterNutrientView only treats the WithValues name specially.
    /// </summary>
    private string _nutrientViewName = BestmixEntityViewFilter.All.Name;
    private IngredientTemplate _ingredientTemplate;
    private NorrorelEnum _nutrientViewToken;
    private NorrorelEnum _nutrientTypeToken;
    /// <summary>
    /// The stacked overlay levels taken from CurrentOverlay.OverlayAnalysisValues; a level's index
    /// here is the index into each row's DisplayValuesOnProduct and DisplayValuesOnDryMatter lists.
    /// </summary>
    private List<IngredientOverlay> _overlays;
    /// <summary>
    /// Drives the visibility of the on-product and on-dry-matter columns; it is mostly changed in
    /// place, and List&lt;T&gt; does not override Equals, so those changes raise no property
    /// notification.
    /// </summary>
    private List<BestmixIngredientNutrientValueType> _selectedNutrientTypeValues = new List<BestmixIngredientNutrientValueType>();
    private bool _visibleColumnOnProduct;
    private bool _visibleColumnOnDm;
    private NorrorelTranslateToken _headerDisplayToken;
    private INorrorelFormContext _nutrientSelectionTableFormContext;
    private ListNutrientSelectionTable _nutrientSelectionTable;
    private bool _mandatoryNST;
    private NorrorelMenuItemCollection _analysisButtons;
    private bool _shouldUpdateParentAnalysis;
    private NorrorelFilter<OverlayAnalysisValue> _nutrientViewFilter;
    private NorrorelFilter<OverlayAnalysisValue> _folderFilter;
    private readonly ApplicationSettings _applicationSettings;
    /// <summary>
    /// Indexes of the levels the user may not read; CalculateOverlayValues fills them and the grid
    /// builder skips them.
    /// </summary>
    private HashSet<int> _unauthorizedOverlayLevels = new HashSet<int>();

    /// <summary>
    /// Identifies the ingredient template; it is used both to load the template and to scope
    /// per-template user setting keys.
    /// </summary>
    protected NorrorelTypedId TemplateTypedId;
    private readonly string _ingredientCode;
    private readonly string _ingredientGeneralDescription;

    /// <summary>
    /// Number of levels walked in the last CalculateOverlayValues, counting unauthorized ones, so
    /// it equals Overlays.Count; the grid builder loops up to it.
    /// </summary>
    private int _overlayLevels;
    /// <summary>
    /// Set by value edits and by sample processing into the existing ingredient, and cleared by an
    /// equation run or a reset; while it is set, OnBeforeSaveExecuteActions may run the equation.
    /// </summary>
    private bool _hasPendingAnalysisChanges;

    /// <summary>
    /// Like the other properties here, the setter returns early when the new value equals the old
    /// one, so PropertyChanged fires only on a real change.
    /// </summary>
    public NorrorelSequencer<OverlayAnalysisValue, int> AnalysisContextSequencer
    {
        get { return _analysisContextSequencer; }
        set
        {
            if (Equals(_analysisContextSequencer, value))
            {
                return;
            }

            _analysisContextSequencer = value;
            OnPropertyChanged(nameof(AnalysisContextSequencer));
        }
    }

    public IngredientTemplate IngredientTemplate
    {
        get { return _ingredientTemplate; }
        private set
        {
            if (Equals(_ingredientTemplate, value))
            {
                return;
            }

            _ingredientTemplate = value;
            OnPropertyChanged(nameof(IngredientTemplate));
        }
    }

    public string NutrientViewName
    {
        get { return _nutrientViewName; }
        set
        {
            if (string.Equals(_nutrientViewName, value, StringComparison.Ordinal))
            {
                return;
            }

            _nutrientViewName = value;
            OnPropertyChanged(nameof(NutrientViewName));
        }
    }

    public NorrorelEnum NutrientViewToken
    {
        get { return _nutrientViewToken; }
        private set
        {
            if (Equals(_nutrientViewToken, value))
            {
                return;
            }

            _nutrientViewToken = value;
            OnPropertyChanged(nameof(NutrientViewToken));
        }
    }

    public NorrorelEnum NutrientTypeToken
    {
        get { return _nutrientTypeToken; }
        private set
        {
            if (Equals(_nutrientTypeToken, value))
            {
                return;
            }

            _nutrientTypeToken = value;
            OnPropertyChanged(nameof(NutrientTypeToken));
        }
    }

    public List<IngredientOverlay> Overlays
    {
        get { return _overlays; }
        private set
        {
            if (Equals(_overlays, value))
            {
                return;
            }

            _overlays = value;
            OnPropertyChanged(nameof(Overlays));
        }
    }

    /// <summary>
    /// Replacing the list raises a notification, but adding to or clearing the existing list does
    /// not, because List&lt;T&gt; compares by reference.
    /// </summary>
    public List<BestmixIngredientNutrientValueType> SelectedNutrientTypeValues
    {
        get => _selectedNutrientTypeValues;
        set
        {
            if (Equals(_selectedNutrientTypeValues, value))
            {
                return;
            }

            _selectedNutrientTypeValues = value;
            OnPropertyChanged(nameof(SelectedNutrientTypeValues));
        }
    }

    public bool VisibleColumnOnProduct
    {
        get => _visibleColumnOnProduct;
        set
        {
            if (_visibleColumnOnProduct == value)
            {
                return;
            }

            _visibleColumnOnProduct = value;
            OnPropertyChanged(nameof(VisibleColumnOnProduct));
        }
    }

    public bool VisibleColumnOnDm
    {
        get => _visibleColumnOnDm;
        set
        {
            if (_visibleColumnOnDm == value)
            {
                return;
            }

            _visibleColumnOnDm = value;
            OnPropertyChanged(nameof(VisibleColumnOnDm));
        }
    }

    public NorrorelTranslateToken HeaderDisplayToken
    {
        get => _headerDisplayToken;
        set
        {
            if (Equals(_headerDisplayToken, value))
            {
                return;
            }

            _headerDisplayToken = value;
            OnPropertyChanged(nameof(HeaderDisplayToken));
        }
    }

    public INorrorelFormContext NutrientSelectionTableFormContext
    {
        get => _nutrientSelectionTableFormContext;
        set
        {
            if (Equals(_nutrientSelectionTableFormContext, value))
            {
                return;
            }

            _nutrientSelectionTableFormContext = value;
            OnPropertyChanged(nameof(NutrientSelectionTableFormContext));
        }
    }

    public ListNutrientSelectionTable NutrientSelectionTable
    {
        get => _nutrientSelectionTable;
        set
        {
            if (Equals(_nutrientSelectionTable, value))
            {
                return;
            }

            _nutrientSelectionTable = value;
            OnPropertyChanged(nameof(NutrientSelectionTable));
        }
    }

    public bool MandatoryNST
    {
        get => _mandatoryNST;
        set
        {
            if (_mandatoryNST == value)
            {
                return;
            }

            _mandatoryNST = value;
            OnPropertyChanged(nameof(MandatoryNST));
        }
    }

    public NorrorelMenuItemCollection AnalysisButtons
    {
        get => _analysisButtons;
        set
        {
            if (Equals(_analysisButtons, value))
            {
                return;
            }

            _analysisButtons = value;
            OnPropertyChanged(nameof(AnalysisButtons));
        }
    }

    /// <summary>
    /// Set to true after edits and resets and to false when the user declines to save on close;
    /// outside code can read it but cannot set it.
    /// </summary>
    public bool ShouldUpdateParentAnalysis
    {
        get { return _shouldUpdateParentAnalysis; }
        private set
        {
            if (_shouldUpdateParentAnalysis == value)
            {
                return;
            }

            _shouldUpdateParentAnalysis = value;
            OnPropertyChanged(nameof(ShouldUpdateParentAnalysis));
        }
    }

    /// <summary>
    /// Holds the nutrient-view part of the grid filter. SubEntityFolderChanged and
    /// ApplyFilterNutrientView both join it with FolderFilter, so each keeps the other's last
    /// value.
    /// </summary>
    private NorrorelFilter<OverlayAnalysisValue> NutrientViewFilter
    {
        get { return _nutrientViewFilter; }
        set
        {
            if (Equals(_nutrientViewFilter, value))
            {
                return;
            }

            _nutrientViewFilter = value;
            OnPropertyChanged(nameof(NutrientViewFilter));
        }
    }

    private NorrorelFilter<OverlayAnalysisValue> FolderFilter
    {
        get { return _folderFilter; }
        set
        {
            if (Equals(_folderFilter, value))
            {
                return;
            }

            _folderFilter = value;
            OnPropertyChanged(nameof(FolderFilter));
        }
    }

    /// <summary>
    /// Site overlays are secured by SiteId and every other overlay type by CustomerId; the
    /// comparison goes by domain type name.
    /// </summary>
    protected override string OverlaySecurityPropertyName => OverlayEntityDomainType.Name == BestmixDomainType.IngredientSiteOverlay.Name ? nameof(IngredientOverlay.SiteId) : nameof(IngredientOverlay.CustomerId);

    /// <summary>
    /// The reset permission is taken from the site or the customer branch, depending on whether
    /// this is a site overlay.
    /// </summary>
    private bool HasFunctionResetOverlays => Permissions.HasFunctionPermission(OverlayEntityDomainType.Name == BestmixDomainType.IngredientSiteOverlay.Name
                                                                       ? BestmixFunctionPermission.IngredientFunction_SiteAnalysis_PerSite_ResetOverlays
                                                                       : BestmixFunctionPermission.IngredientFunction_CustomerAnalysis_PerCustomer_ResetOverlays);

    /// <summary>
    /// Sample processing needs both the licensed feature and the function permission; the customer
    /// property below follows the same rule.
    /// </summary>
    public bool HasFunctionSampleProcessingSite => Permissions.HasFeature(BestmixFeature.SampleProcessing)
                                                   && Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_SiteAnalysis_PerSite_SampleProcessing);

    public bool HasFunctionSampleProcessingCustomer => Permissions.HasFeature(BestmixFeature.SampleProcessing)
                                                       && Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_CustomerAnalysis_PerCustomer_SampleProcessing);

    /// <summary>
    /// Chooses between the site and customer checks by comparing OverlayDomainType with Site; any
    /// other domain type gets the customer check.
    /// </summary>
    public bool HasAccessSampleProcessingButton => OverlayDomainType == BestmixDomainType.Site ? HasFunctionSampleProcessingSite : HasFunctionSampleProcessingCustomer;

    public bool HasAccessUseEquationsSite => Permissions.HasFeature(BestmixFeature.UseEquations)
                                             && Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_SiteAnalysis_PerSite_Calculate);

    public bool HasAccessUseEquationsCustomer => Permissions.HasFeature(BestmixFeature.UseEquations)
                                                 && Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_CustomerAnalysis_PerCustomer_Calculate);

    /// <summary>
    /// Same site-or-customer choice as HasAccessSampleProcessingButton, applied to the two equation
    /// checks.
    /// </summary>
    public bool HasAccessUseEquations => OverlayDomainType == BestmixDomainType.Site ? HasAccessUseEquationsSite : HasAccessUseEquationsCustomer;

    /// <summary>
    /// Temporary ids for overlays not yet saved. The post-decrement hands out -1, -2, -3 and so on,
    /// and because this is a static field in a generic class, each closed type has its own counter.
    /// </summary>
    internal static int NewIdCounter { get; set; } = -1;

    /// <summary>
    /// TemplateTypedId is assigned first because GetFiltersFromUserSettings builds its user setting
    /// keys from it and loads the template with it. That call is not awaited, so only its part up
    /// to the first await finishes before the constructor returns.
    /// </summary>
    public IngredientOverlayDialogViewModel(int ingredientId, string ingredientCode, string ingredientDescriptionOrNoDescription, NorrorelTypedId templateTypedId, int? selectedEntityId = null, AuditTrailReasonForChange reasonForChange = null, string ingredientOvlDesc = null)
        : base(ingredientId, selectedEntityId)
    {
        TemplateTypedId = templateTypedId;
        DialogUserSettingKey = UserSettingKey.IngredientOverlay_Dialog;
        // The title names the overlay type and "code - description", and it prefers the overlay
        // description when one is passed; for example, "A1" with no overlay description and "Corn"
        // gives "A1 - Corn".
        DialogTitle = BestmixToken.UiLabel_IngredientOverlayTitle.WithParams(OverlayDomainType.TranslateToken, $"{ingredientCode} - {ingredientOvlDesc ?? ingredientDescriptionOrNoDescription}");
        GetFiltersFromUserSettings();
        _applicationSettings = new ApplicationSettings(ClientContext);
        _reasonForChange = reasonForChange ?? new AuditTrailReasonForChange();
        _ingredientCode = ingredientCode;
        _ingredientGeneralDescription = ingredientDescriptionOrNoDescription;
    }

    /// <summary>
    /// Supplies the candidate nutrients, without those blocked by security, that
    /// CalculateOverlayValues adds as rows when the overlay's own analysis lacks them.
    /// </summary>
    protected override async Task FillSubEntities()
    {
        var nutrients = await ApiClient.GetListObjects<ListNutrient>();
        SubEntities = nutrients.Where(n => !n.BlockedBySecurity).ToList();
    }

    /// <summary>
    /// The template is loaded with ??= so a copy already loaded by GetFiltersFromUserSettings is
    /// reused. BuildAnalysisButtons reads the template, so the template must be loaded before the
    /// buttons are built, and the sequencer is applied last.
    /// </summary>
    protected override async Task OnAfterInitializeOverlay()
    {
        // A selection that has a description is shown with the customer label; any other selection
        // falls back to its DisplayValue.
        if (SelectedEntity is IHasDescription ce)
        {
            // With code "A1" and description "Corn", this gives "<b>A1 - Corn</b> (<i>" followed
            // by the translated customer label and the customer's description, then "</i>)".
            HeaderDisplayToken = $"{"<b>"}{_ingredientCode} - {_ingredientGeneralDescription}{"</b>"} ({"<i>"}{BestmixToken.Field_Customer.TokenTranslatedValue} {ce.DescriptionOrNoDescription}{"</i>"})".AsToken();
        }
        else
        {
            HeaderDisplayToken = $"{"<b>"}{_ingredientCode} - {_ingredientGeneralDescription}{"</b>"} ({SelectedEntity.DisplayValue})".AsToken();
        }

        IngredientTemplate ??= (IngredientTemplate) await ApiClient.Get(TemplateTypedId.DomainType.DomainObjectType, TemplateTypedId.Id);
        MandatoryNST = IngredientTemplate?.MandatoryNST ?? false;

        await BuildAnalysisButtons();
        if (OverlayDomainType.Name == BestmixDomainType.Customer.Name)
        {
            CreateAndSetCustomerOverlayDescriptionFormContext();
        }

        await ApplyNutrientSelectionTable();
    }

    /// <summary>
    /// Recomputes both column flags by matching value-type names in SelectedNutrientTypeValues,
    /// then reapplies the nutrient view filter to the grid.
    /// </summary>
    public void ApplyColumnVisibility()
    {
        VisibleColumnOnProduct = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
        VisibleColumnOnDm = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
        ApplyFilterNutrientView();
    }

    /// <summary>
    /// The view name and the nutrient selection table keys are scoped to the template, while the
    /// on-product/on-DM choice is one global setting that defaults to both when it is unset.
    /// </summary>
    private async Task GetFiltersFromUserSettings()
    {
        var nutrientViewKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_AnalysisView);
        var savedNutrientViewName = UserSettingsService.Data.GetValueForKey(nutrientViewKey.Name);
        if (savedNutrientViewName is not null)
        {
            NutrientViewName = savedNutrientViewName;
        }

        var showAnalysisValuesName = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ShowAnalysisValuesName.Name) ?? BestmixShowAnalysisValues.OnProductAndDm.Name;
        // Appends to the list, which starts empty from its field initializer, so each type that is
        // shown is added once.
        if (BestmixShowAnalysisValues.ShowAnalysisValueOnProduct(showAnalysisValuesName))
        {
            SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.OnProduct);
        }

        if (BestmixShowAnalysisValues.ShowAnalysisValueOnDm(showAnalysisValuesName))
        {
            SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.OnDM);
        }

        var formulaNstKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_NutrientSelectionTable);
        IngredientTemplate ??= (IngredientTemplate) await ApiClient.Get(TemplateTypedId.DomainType.DomainObjectType, TemplateTypedId.Id);
        var possibleNutrientSelectionTables = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(IngredientTemplate);
        var savedNutrientSelectionTableId = UserSettingsService.Data.GetValueForKey(formulaNstKey.Name);
        // The helper is asked to pick a table only when an id was saved under the template-scoped
        // key; otherwise NutrientSelectionTable stays null and all nutrients are sequenced.
        if (savedNutrientSelectionTableId is not null)
        {
            await NutrientSelectionTableHelper.SetSelectedNutrientSelectionTable(this, possibleNutrientSelectionTables, formulaNstKey);
        }
    }

    /// <summary>
    /// Builds a domain key from a throwaway overlay whose unused side is -1 and asks the server for
    /// an existing overlay id. If none exists, it creates one only when the user has create
    /// permission, giving it the next negative temporary id, and otherwise opens the existing one.
    /// It returns false only when creation is not permitted, and in that case CurrentOverlay is
    /// left untouched.
    /// </summary>
    protected override async Task<bool> CreateOrOpenOverlay(int ingredientId, int customerId, int siteId)
    {
        var dummyIngredientOverlay = new TOverlay { IngredientId = ingredientId, CustomerId = customerId, SiteId = siteId };
        var dummyDomainKey = new NorrorelDomainKey(dummyIngredientOverlay);
        var tempIdResult = (await ExecuteFunction(ApiFunction.GetIngredientOverlayIdByDomainKey, new TOverlay(), new FunctionArgument().WithJsonObject(dummyDomainKey).WithString(dummyIngredientOverlay.GetMappedDomainType().Name))).Result.Json.FromJson<int?>();
        if (tempIdResult is null)
        {
            if (!Permissions.HasDataPermission(dummyIngredientOverlay, EntityPermission.Create)) return false;
            var ingredientOverlayArgument = new SiteCustomerOverlayValueArg(ingredientId, customerId, siteId, NewIdCounter--);
            var apiFunction = new ApiFunctionWithArgument(ApiFunction.InitializeIngredientOverlay, ingredientOverlayArgument);
            CurrentOverlay = await ApiClient.Create<TOverlay>(new ApiFunctionWithArgumentCollection(apiFunction).ComposeChainedFunctionArgument());
        }
        else
        {
            CurrentOverlay = await ApiClient.Open<TOverlay>(tempIdResult.Value);
        }

        return true;
    }

    /// <summary>
    /// The equation, sample and reset commands all need an open overlay and enabled menu buttons;
    /// sample processing also requires that the dialog is not in view mode.
    /// </summary>
    public bool CanExecuteFunction => CurrentOverlay is not null && AreMenuButtonsEnabled;

    /// <summary>
    /// Each extra button is added only when the user has the feature and function permission it
    /// needs, and the group and order numbers are passed on as given.
    /// </summary>
    protected override NorrorelMenuItemGroupCollection CreateGroupedButtons()
    {
        var menuItems = base.CreateGroupedButtons();

        if (HasAccessUseEquations)
        {
            menuItems.AddToSpecificGroup(40, new NorrorelMenuButton(BestmixToken.Button_Equation_Calculate, BestmixImage.Equation, CommandBuilder.CreateAsync(() => ExecuteEquation(false), () => CanExecuteFunction), () => true, 170, false));
        }

        if (HasAccessSampleProcessingButton)
        {
            menuItems.AddToSpecificGroup(100, new NorrorelMenuButton(BestmixToken.UILabel_SampleProcessing,
                                                                  BestmixImage.Sample,
                                                                  CommandBuilder.CreateAsync(ProcessSamples,
                                                                                             () => CanExecuteFunction &&
                                                                                                   !IsViewMode),
                                                                  () => true,
                                                                  175,
                                                                  false));
        }

        if (HasFunctionResetOverlays)
        {
            menuItems.AddToSpecificGroup(10, new NorrorelMenuButton(BestmixToken.UILabel_ResetOverlays, BestmixImage.ResetOverlay, CommandBuilder.CreateAsync(ResetOverlays, () => CanExecuteFunction), () => true, 60, false));
        }

        return menuItems;
    }

    /// <summary>
    /// An equation id stored in user settings takes precedence over the overlay's own equation.
    /// When neither exists, an automatic call shows a hideable info message and a manual call shows
    /// a warning, and neither case changes the flags.
    /// </summary>
    private async Task ExecuteEquation(bool isAutomaticallyCalled)
    {
        var alternativeEquationId = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationId.Name)?.FromJson<int?>();

        if (CurrentOverlay.EquationId is null && alternativeEquationId is null)
        {
            if (isAutomaticallyCalled)
            {
                DialogProvider.ShowHideableDialog(this, BestmixDomainType.Ingredient.TranslateToken, BestmixToken.MsgBox_NoEquationRun, BestmixToken.MsgBox_NoEquationTitle, image: MsgBoxImage.Info);
            }
            else
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoEquationSelected, BestmixToken.MsgBox_TitleWarning, image: MsgBoxImage.Warning);
            }
        }
        else
        {
            try
            {
                // When the setting is missing, the intermediate screen is shown by default.
                var showIntermediateScreen = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsShowIntermediateScreen.Name)?.FromJson<bool?>() ?? true;
                var dialogResult = true;
                if (showIntermediateScreen)
                {
                    // The first server call passes Bool true and its result fills the result
                    // dialog; a failed call sets dialogResult to false, so a manual run then
                    // stops.
                    var result = await ExecuteFunction(ApiFunction.ExecuteEquation, CurrentOverlay, new FunctionArgument { Bool = true }.WithInt(alternativeEquationId));
                    if (result.Success)
                    {
                        var resultWrapper = result.Result.Json.FromJson<IngredientEquationResultWrapper>();
                        var equation = CurrentOverlay.Equation;
                        // When the user setting overrides the equation, its code and description
                        // come from the equation list; First requires that id to be in the list.
                        if (alternativeEquationId is not null)
                        {
                            var availableEquationConfigs = await ApiClient.GetListObjects<ListEquation>();
                            equation = availableEquationConfigs.First(s => s.Id == alternativeEquationId);
                        }

                        var dialog = new IngredientEquationResultDialogViewModel(CurrentOverlay,
                                                                                 resultWrapper,
                                                                                 NutrientSelectionTable,
                                                                                 NutrientViewName,
                                                                                 !isAutomaticallyCalled,
                                                                                 BestmixToken.UiLabel_CalculatedResultWithEquationForIngredient.WithParams(equation.Code, equation.DescriptionOrNoDescription, CurrentOverlay.DisplayValue));

                        dialogResult = await DialogProvider.ShowDialog(dialog, this);
                    }
                    else
                    {
                        dialogResult = false;
                    }
                }

                // An automatic run applies the equation even if the user closed the result dialog
                // without confirming. The chain reruns the equation with Bool false, then
                // recalculates the display values and the overlay values, and only a successful
                // chain refreshes the grid slots.
                if (dialogResult || isAutomaticallyCalled)
                {
                    var result = await this.ChainFunction(ApiFunction.ExecuteEquation, new FunctionArgument { Bool = false }.WithInt(alternativeEquationId))
                                           .ChainFunction(ApiFunction.CalculateAnalysisDisplayValues)
                                           .ChainFunction(ApiFunction.CalculateIngredientOverlayValues)
                                           .Execute(CurrentOverlay);
                    if (result.Success)
                    {
                        await CalculateOverlayValues();
                    }
                }

                // These flags are set even when nothing was applied, so a declined result still
                // counts as executed for ExecuteEquationBeforeSave.
                _alreadyExecutedEquation = true;
                _hasPendingAnalysisChanges = false;
            }
            catch (NorrorelException x)
            {
                ExceptionHandler.Handle(x);
            }
        }
    }

    /// <summary>
    /// Raised after the sample processing wizard writes into the existing ingredient, and carries
    /// the working copy that the wizard used.
    /// </summary>
    public event AsyncEventHandler<IngredientChangedEventArgs> IngredientChanged;

    public async Task ProcessSamples()
    {
        // An overlay that has never been saved still has a temporary id of zero or less, and the
        // wizard cannot use it.
        if (CurrentOverlay.Id <= 0)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_SaveIngredientOverlayBeforeSampleProcessing, BestmixToken.UILabel_SampleProcessing, image: MsgBoxImage.Info);
            return;
        }

        // Yes saves after asking for a reason, and No goes on without saving; in both cases the
        // overlay is then closed and reopened, and Cancel or a declined reason stops here.
        if (ApiClient.HasChanges(CurrentOverlay) && !IsViewMode)
        {
            var tryAskToSave = TryAskToSaveChanges();
            if (tryAskToSave is true)
            {
                if (!await AskReasonForChange()) return;
                using (WaitCursor.CreateWaitCursor())
                using (new BusyIndicator(this))
                {
                    await ApiClient.Save(CurrentOverlay);
                }
            }
            else if (tryAskToSave is null)
            {
                return;
            }

            await RefreshOverlay();
        }

        // Closing the dialog and the menu buttons are both blocked while the wizard runs, and both
        // are enabled again once it returns.
        SwitchMenuButtonsAvailability(false);
        var conductor = new SampleProcessingWizardConductor<IngredientOverlayDialogViewModel<TList, TOverlay, TListOverlay>>(this, _reasonForChange);
        // A data-set customer id of -2 gives no sample filter, -1 keeps only samples whose
        // CustomerId is -1, and any other id gives a filter built from -1 and that id.
        var sampleFilter = WorkingDataSet.CustomerId switch
        {
            - 2 => null,
            - 1 => new NorrorelFilter<ListSample>(s => s.CustomerId, NorrorelFilterOperator.EqualTo, - 1),
            _ => new NorrorelFilter<ListSample>(s => s.CustomerId, - 1, WorkingDataSet.CustomerId)
        };
        // The wizard works on a fresh working copy of the ingredient, and its current sample
        // selection seeds the wizard's selection.
        var ingredientWc = await ApiClient.Open<Bestmix.Domain.DomainObjects.Ingredient>(CurrentOverlay.IngredientId);
        SampleProcessingWizardOpenedFrom openedFrom;
        // An overlay with a real site id is treated as a site overlay, and any other overlay as a
        // customer overlay.
        if (CurrentOverlay.SiteId != - 1)
        {
            openedFrom = SampleProcessingWizardOpenedFrom.IngredientSiteOverlay;
        }
        else
        {
            openedFrom = SampleProcessingWizardOpenedFrom.IngredientCustomerOverlay;
        }

        // The processing settings take the equation and coefficient set from the ingredient, not
        // from the overlay, and take the nutrient selection table currently chosen in this dialog.
        var wizardCtx = new SharedProcessingContext
        {
            OpenedFrom = openedFrom,
            SampleFilter = sampleFilter,
            SelectedSamples = ingredientWc.SampleSelectionValues.Select(s => s.SampleId).ToList(),
            SampleSelection = ingredientWc.SampleSelectionValues.Clone(),
            ProcessingConfiguration =
            {
                ProcessingIngredientId = CurrentOverlay.IngredientId,
                EquationId = CurrentOverlay.Ingredient.EquationId,
                CoefficientSetId = CurrentOverlay.Ingredient.CoefficientSetId,
                NutrientSelectionTableId = NutrientSelectionTable?.Id
            },
            IngredientWorkingCopy = ingredientWc,
            IngredientTemplate = IngredientTemplate
        };
        // CustomerId -1 marks a site overlay and records the site id; otherwise, a SiteId of -1
        // records the customer id.
        if (CurrentOverlay.CustomerId == - 1)
        {
            wizardCtx.ProcessingConfiguration.SiteOverlayId = CurrentOverlay.SiteId;
        }
        else if (CurrentOverlay.SiteId == - 1)
        {
            wizardCtx.ProcessingConfiguration.CustomerOverlayId = CurrentOverlay.CustomerId;
        }

        // When the wizard succeeds, the overlay is always reloaded, but changes are marked pending
        // and the event is raised only when the results went into the existing ingredient.
        if (await conductor.ShowSampleProcessingWizard(wizardCtx))
        {
            if (wizardCtx.ProcessTo == EProcessToIngredient.Existing)
            {
                _hasPendingAnalysisChanges = true;
                IngredientChanged?.Invoke(this, new IngredientChangedEventArgs(ingredientWc));
            }

            await RefreshOverlay();
        }

        SwitchMenuButtonsAvailability(true);
    }

    /// <summary>
    /// The overlay is closed before it is reopened by the same id, and OnAfterEntityOpened then
    /// rebuilds the view from the reloaded copy.
    /// </summary>
    public async Task RefreshOverlay()
    {
        await ApiClient.Close(CurrentOverlay);
        CurrentOverlay = await ApiClient.Open<TOverlay>(CurrentOverlay.Id);
        await OnAfterEntityOpened();
    }

    /// <summary>
    /// A single flag blocks or allows both closing the dialog and the menu buttons.
    /// </summary>
    private void SwitchMenuButtonsAvailability(bool availability)
    {
        CanViewModelBeClosed = AreMenuButtonsEnabled = availability;
    }

    /// <summary>
    /// After a Yes/No confirmation, the server resets the overlay values and recalculates them,
    /// then the grid slots are refreshed. The reset also clears pending analysis changes and marks
    /// the parent analysis for update.
    /// </summary>
    private async Task ResetOverlays()
    {
        try
        {
            var result1 = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetOverlaysOfAllNutrients, BestmixToken.UILabel_ResetOverlays, buttons: MsgBoxButton.YesNo, image: MsgBoxImage.Question);
            if (result1 != true) return;
            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                await this.ChainFunction(ApiFunction.ResetIngredientOverlayValues)
                          .ChainFunction(ApiFunction.CalculateIngredientOverlayValues)
                          .Execute(CurrentOverlay);
                await CalculateOverlayValues();
                _hasPendingAnalysisChanges = false;
                ShouldUpdateParentAnalysis = true;
            }
        }
        catch (NorrorelException ex)
        {
            ExceptionHandler.Handle(ex);
        }
    }

    /// <summary>
    /// Without an overlay, or in view mode, the dialog closes without closing any overlay. Yes runs
    /// the pre-save actions, which may include the equation, then saves; No lets the close go ahead
    /// but marks the parent analysis as not to be updated; Cancel or a declined reason keeps the
    /// dialog open. Every path that returns true after this check closes the overlay.
    /// </summary>
    public override async Task<bool> CanClose()
    {
        if (CurrentOverlay is null || IsViewMode) return true;

        if (ApiClient.HasChanges(CurrentOverlay))
        {
            var saveOk = TryAskToSaveChanges();
            if (saveOk == true)
            {
                if (!await AskReasonForChange()) return false;
                using (WaitCursor.CreateWaitCursor())
                using (new BusyIndicator(this))
                {
                    await OnBeforeSaveExecuteActions();
                    await ApiClient.Save(CurrentOverlay);
                }

                IsCurrentOverlayChanged = true;
            }
            else if (saveOk is false)
            {
                ShouldUpdateParentAnalysis = false;
            }
            else if (saveOk is null)
            {
                return false;
            }
        }

        using (WaitCursor.CreateWaitCursor())
        using (new BusyIndicator(this))
        {
            await ApiClient.Close(CurrentOverlay);
            return true;
        }
    }

    /// <summary>
    /// The description field is bound through DynamicEntity, so it follows whichever overlay
    /// CurrentOverlay holds when it is read, not the overlay that was open when the form was made.
    /// </summary>
    public void CreateAndSetCustomerOverlayDescriptionFormContext()
    {
        var formContext = new NorrorelFormContext<IngredientOverlay>(null);
        formContext.AddFieldText(BestmixToken.Field_CustomerOverlayDescription, x => x.OverlayDescription, DisplayWidth.Width600);
        formContext.DynamicEntity = () => CurrentOverlay;
        CustomerOverlayDescriptionFormContext = formContext;
    }

    /// <summary>
    /// Sorts the collection in place by nutrient id. ToList materializes the sorted copy before
    /// Clear, and without it the lazy OrderBy would read a collection that had already been
    /// emptied.
    /// </summary>
    internal void OrderByNutrient(AnalysisValueCollection coll)
    {
        if (coll is null) return;
        var orderedValues = coll.OrderBy(x => x.NutrientId).ToList();
        coll.Clear();
        coll.AddRange(orderedValues);
    }

    /// <summary>
    /// The rows and their per-level slots are built only once, while OverlayValues is null. Later
    /// calls only copy values into the existing slots, so they depend on the number of levels
    /// staying as it was when the rows were built.
    /// </summary>
    protected override Task CalculateOverlayValues()
    {
        Overlays = CurrentOverlay.OverlayAnalysisValues.ToList();
        if (OverlayValues is null)
        {
            OverlayValues = new NorrorelObservableCollection<OverlayAnalysisValue>();
            // The rows start from the current overlay's visible analysis. HashSet.Add returns
            // false for ids already present, so each nutrient is added at most once.
            var visibleAnalysis = new AnalysisValueCollection(CurrentOverlay.Analysis.Where(a => !a.Nutrient.BlockedBySecurity));
            var knownNutrientIds = new HashSet<int>(CurrentOverlay.Analysis.Where(a => !a.Nutrient.BlockedBySecurity).Select(x => x.NutrientId));
            // Rows are added only when the working data set has a unit system; without one,
            // OverlayValues stays an empty collection.
            if (WorkingDataSet.UnitSystemId.HasValue)
            {
                var unitSystemId = WorkingDataSet.UnitSystemId.Value;
                foreach (var nutrient in SubEntities)
                {
                    if (knownNutrientIds.Add(nutrient.Id))
                    {
                        visibleAnalysis.Add(new AnalysisValue { NutrientId = nutrient.Id });
                    }
                }

                OrderByNutrient(visibleAnalysis);
                OverlayValues.AddRange(visibleAnalysis.Select(x =>
                {
                    var overlayValue = new OverlayAnalysisValue { NutrientId = x.NutrientId, UnitSystemId = unitSystemId };
                    // Each row gets one empty display value for each level, both on product and on
                    // dry matter, so the slot index matches the level index.
                    overlayValue.DisplayValuesOnProduct.AddRange(Overlays.Select(_ => new AnalysisDisplayValue()));
                    overlayValue.DisplayValuesOnDryMatter.AddRange(Overlays.Select(_ => new AnalysisDisplayValue()));
                    return overlayValue;
                }));
            }
        }

        // The level counter is reset here and advanced once per overlay in both branches, so after
        // the loop it equals Overlays.Count.
        UnauthorizedOverlayLevels = new HashSet<int>();
        _overlayLevels = 0;
        foreach (var overlay in Overlays)
        {
            // Only site overlays are checked, and a level is hidden only when the user has neither
            // read permission on the overlay nor read permission on its site; the slots of a
            // hidden level are left as they were.
            if (OverlayEntityDomainType.Name == BestmixDomainType.IngredientSiteOverlay.Name
                && !Permissions.HasDataPermission(overlay, EntityPermission.Read)
                && !overlay.Site.HasReadPermission)
            {
                UnauthorizedOverlayLevels.Add(_overlayLevels++);
            }
            else
            {
                var hasUpdateRights = OverlayEntityHasUpdateRights(overlay);
                // ToDictionary requires each nutrient to appear at most once in an overlay's
                // analysis.
                var analysisByNutrientId = overlay.Analysis.ToDictionary(x => x.NutrientId);
                foreach (var overlayValue in OverlayValues)
                {
                    var nutrient = overlayValue.Nutrient;
                    // && binds tighter than ||, so this reads IsSum || (IsRatio &&
                    // !HasExpression): a sum is always calculated, and a ratio is calculated only
                    // when it has no expression.
                    var isCalculatedNutrient = nutrient.IsSum || nutrient.IsRatio && !nutrient.HasExpression;
                    AnalysisValue analysisValue;
                    if (analysisByNutrientId.ContainsKey(overlayValue.NutrientId))
                    {
                        analysisValue = analysisByNutrientId[overlayValue.NutrientId];
                        analysisValue.IsReadOnlyFE = isCalculatedNutrient || !hasUpdateRights;
                    }
                    else
                    {
                        // A nutrient that has no value at this level gets a blank on-product
                        // value; it is read-only only when the nutrient is calculated.
                        analysisValue = new AnalysisValue { DisplayValueOnProduct = new AnalysisDisplayValue(), IsReadOnlyFE = isCalculatedNutrient };
                    }

                    // Only the last level can be edited; for example, with 3 overlays, levels 0
                    // and 1 are always read-only, and level 2 is read-only only if its value is.
                    var isReadonly = _overlayLevels != Overlays.Count - 1 || analysisValue.IsReadOnlyFE;
                    CopyDisplayValue(analysisValue.DisplayValueOnProduct, overlayValue.DisplayValuesOnProduct[_overlayLevels], isReadonly);
                    CopyDisplayValue(analysisValue.DisplayValueOnDryMatter, overlayValue.DisplayValuesOnDryMatter[_overlayLevels], isReadonly);
                    overlayValue.NotifyOfPropertyChange(nameof(CalculateOverlayValues));
                }

                _overlayLevels++;
            }
        }

        return Task.CompletedTask;

        // Copies the value and its persistence and overlay-mode details into the slot, and sets
        // the slot's read-only flag from the level rule instead of the source's.
        static void CopyDisplayValue(AnalysisDisplayValue source, AnalysisDisplayValue target, bool isReadonly)
        {
            target.Value = source.Value;
            target.ActualPersistedValue = source.ActualPersistedValue;
            target.IsActuallyPersistedInDatabase = source.IsActuallyPersistedInDatabase;
            target.OverlayMode = source.OverlayMode;
            target.IsOnDryMatterValue = source.IsOnDryMatterValue;
            target.IsReadonly = isReadonly;
        }
    }

    private HashSet<int> UnauthorizedOverlayLevels
    {
        get { return _unauthorizedOverlayLevels; }
        set
        {
            if (Equals(_unauthorizedOverlayLevels, value))
            {
                return;
            }

            _unauthorizedOverlayLevels = value;
            OnPropertyChanged(nameof(UnauthorizedOverlayLevels));
        }
    }

    /// <summary>
    /// A real folder, one whose HierarchicalId is not -1, filters by its own id, and any other case
    /// allows all folder ids; nothing happens until the grid context exists.
    /// </summary>
    protected override void SubEntityFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds)
    {
        if (GridContext != null)
        {
            FolderFilter = folder is not null && folder.HierarchicalId != - 1
                               ? new NorrorelFilter<OverlayAnalysisValue>(x => x.Nutrient.FolderId, folder.Id)
                               : new NorrorelFilter<OverlayAnalysisValue>(x => x.Nutrient.FolderId, allFoldersIds);
            GridContext.FixedFilter = new NorrorelFilter<OverlayAnalysisValue>(NorrorelBooleanOperator.And, FolderFilter, NutrientViewFilter);
        }
    }

    /// <summary>
    /// Reads Overlays, _overlayLevels and UnauthorizedOverlayLevels, so CalculateOverlayValues must
    /// have run before this.
    /// </summary>
    protected override NorrorelGridContext<OverlayAnalysisValue> CreateOverlayValuesGridContext()
    {
        NorrorelGridContext<OverlayAnalysisValue> context = new();
        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Nutrient.Folder.DisplayValue);
        context.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription);
        if (NorrorelApplication.CurrentApplication.IsInternalScope)
        {
            context.AddFieldNumericInt(NorrorelTranslateToken.Field_Debug, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals, isEditable: true);
        }

        // All descriptive columns share one fixed band with an empty title, and each readable
        // level then adds its own band.
        NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithIsFixed(true);
        context.GridFields.ForEach(x => { x.Band = emptyBand; });
        context.GridBands.Add(emptyBand);
        for (var i = 0; i < _overlayLevels; i++)
        {
            // Skipping a hidden level leaves no band for it, but the indexes of later levels do
            // not change, so their columns still bind to the matching slot.
            if (UnauthorizedOverlayLevels.Contains(i)) continue;
            // A closure over a for-loop variable sees that single variable after the loop has
            // moved on, so each iteration's lambdas capture this copy instead.
            var counter = i;
            string tokenTranslatedValue;
            // The band title is the customer's or site's "code - description", or the translated
            // General label when both ids are -1.
            if (Overlays[i].CustomerId != - 1)
            {
                tokenTranslatedValue = $"{Overlays[i].Customer.Code} - {Overlays[i].Customer.DescriptionOrNoDescription}";
            }
            else if (Overlays[i].SiteId != - 1)
            {
                tokenTranslatedValue = $"{Overlays[i].Site.Code} - {Overlays[i].Site.DescriptionOrNoDescription}";
            }
            else
            {
                tokenTranslatedValue = BestmixToken.Field_General.TokenTranslatedValue;
            }

            // Level 0 stores its column settings under the General token, and later levels store
            // theirs under ids; for example, ingredient 12, site 3 and customer -1 give "12_3_-1".
            var userSettingAddition = counter > 0 ? $"{Overlays[i].IngredientId}_{Overlays[i].SiteId}_{Overlays[i].CustomerId}" : BestmixToken.Field_General;
            var newGridBand = new NorrorelGridBand(NorrorelTranslateToken.FromText(tokenTranslatedValue)).WithHasDynamicUserSetting(userSettingAddition);
            context.GridBands.Add(newGridBand);
            var isReadonlyOnProduct = OverlayValues.FirstOrDefault(x => !x.DisplayValuesOnProduct[counter].IsReadonly) != null;
            // Editability is decided for each cell from its slot's IsReadonly, visibility follows
            // the value-type filter, and committed edits go to ValueEdited tagged as on-product.
            var valueOnProductField = context.AddFieldNumeric(BestmixToken.Field_ValueOnProduct, x => x.DisplayValuesOnProduct[counter].Value, isReadonlyOnProduct, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals, x => ValueEdited(x, BestmixAnalysisBase.OnProduct))
                                                             .WithDynamicIsReadonly<OverlayAnalysisValue>(x => x.DisplayValuesOnProduct[counter].IsReadonly)
                                                             .WithIsSortable(false)
                                                             .WithDynamicIsVisible(() => VisibleColumnOnProduct)
                                                             .WithHasDynamicUserSetting(newGridBand.SerializationName, BestmixToken.Field_ValueOnProduct);
            valueOnProductField.WithDecorator<OverlayAnalysisValue>(x => ValueDecorating(x.CurrentRow.DisplayValuesOnProduct[counter], BestmixAnalysisBase.OnProduct), x => x.DisplayValuesOnProduct[counter].OverlayMode);
            valueOnProductField.Band = newGridBand;
            // The last level's on-product column is selected by default; if that level is hidden,
            // the loop skips it and no default is set here.
            if (i == _overlayLevels - 1)
            {
                DefaultSelectedColumn = valueOnProductField;
            }

            var isReadonlyOnDryMatter = OverlayValues.FirstOrDefault(x => !x.DisplayValuesOnDryMatter[counter].IsReadonly) != null;
            var valueOnDryMatterField = context.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter, x => x.DisplayValuesOnDryMatter[counter].Value, isReadonlyOnDryMatter, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals, x => ValueEdited(x, BestmixAnalysisBase.OnDryMatter))
                                                               .WithDynamicIsReadonly<OverlayAnalysisValue>(x => x.DisplayValuesOnDryMatter[counter].IsReadonly)
                                                               .WithIsSortable(false)
                                                               .WithDynamicIsVisible(() => VisibleColumnOnDm)
                                                               .WithHasDynamicUserSetting(newGridBand.SerializationName, BestmixToken.Field_ValueOnDryMatter);
            valueOnDryMatterField.WithDecorator<OverlayAnalysisValue>(x => ValueDecorating(x.CurrentRow.DisplayValuesOnDryMatter[counter], BestmixAnalysisBase.OnDryMatter), x => x.DisplayValuesOnDryMatter[counter].OverlayMode);
            valueOnDryMatterField.Band = newGridBand;
            // The automation ids use the same customer, site or General order as the band titles.
            if (Overlays[i].CustomerId != - 1)
            {
                valueOnProductField.WithAutomationId($"OverlaysByCustomerId.{Overlays[i].Customer.Code}.CurrentValueOnProduct");
                valueOnDryMatterField.WithAutomationId($"OverlaysByCustomerId.{Overlays[i].Customer.Code}.CurrentValueOnDryMatter");
            }
            else if (Overlays[i].SiteId != - 1)
            {
                valueOnProductField.WithAutomationId($"OverlaysBySiteId.{Overlays[i].Site.Code}.CurrentValueOnProduct");
                valueOnDryMatterField.WithAutomationId($"OverlaysBySiteId.{Overlays[i].Site.Code}.CurrentValueOnDryMatter");
            }
            else
            {
                valueOnProductField.WithAutomationId($"{BestmixToken.Field_General.TokenTranslatedValue}.CurrentValueOnProduct");
                valueOnDryMatterField.WithAutomationId($"{BestmixToken.Field_General.TokenTranslatedValue}.CurrentValueOnDryMatter");
            }
        }

        // Column layout is stored under one fixed key for all overlays, and each band's own
        // setting name keeps its level's layout apart.
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.IngredientOverlayEdit_AnalysisGrid_v2);
        context.ShowAutoFilterRow = true;
        context.DynamicItems = () => OverlayValues;
        context.DynamicSequencer = () => AnalysisContextSequencer;
        return context;
    }

    /// <summary>
    /// A batch of edited cells becomes a map from nutrient id to new value, so it needs at most one
    /// cell per nutrient. The server sets the values and recalculates the overlay, after which the
    /// slots are refreshed and the equation is marked to run again.
    /// </summary>
    private async Task ValueEdited(List<RowCellValue> listRowCell, BestmixAnalysisBase onAnalysis)
    {
        var edits = listRowCell.ToDictionary(x => ((OverlayAnalysisValue) x.CurrentRow).NutrientId, x => (double?) x.CellValue);
        var arg = new FunctionArgument().WithEnum(onAnalysis).WithJsonObject(edits);
        using (WaitCursor.CreateWaitCursor())
        {
            await this.ChainFunction(ApiFunction.SetAnalysisValues, arg)
                      .ChainFunction(ApiFunction.CalculateIngredientOverlayValues)
                      .Execute(CurrentOverlay);
            await CalculateOverlayValues();
        }

        _alreadyExecutedEquation = false;
        _hasPendingAnalysisChanges = true;
        ShouldUpdateParentAnalysis = true;
    }

    /// <summary>
    /// The Inherited flag takes precedence, so a value that also has CalculatedRange is coloured
    /// yellow, not orange; a value with neither flag gets a decoration with no colour set.
    /// </summary>
    private NorrorelGridCellDecoration ValueDecorating(AnalysisDisplayValue displayValue, NorrorelEnum analysisBase)
    {
        NorrorelGridCellDecoration decoration = new NorrorelGridCellDecoration();
        if (displayValue.OverlayMode.HasFlag(AnalysisOverlayMode.Inherited))
        {
            decoration.BackgroundColor = BestmixColor.GridCellColorYellow;
        }
        else if (displayValue.OverlayMode.HasFlag(AnalysisOverlayMode.CalculatedRange))
        {
            decoration.BackgroundColor = BestmixColor.GridCellColorDarkOrange;
        }

        return decoration;
    }

    /// <summary>
    /// The filter context must exist before the filter button wraps it, and FilterEdited is called
    /// once so that the initial selection takes effect. The nutrient selection table form is
    /// exposed on its own property rather than added to the collection, and it calls back into
    /// SelectNutrientSelectionTable.
    /// </summary>
    private async Task BuildAnalysisButtons()
    {
        var buttons = new NorrorelMenuItemCollection();
        await CreateAnalysisFilterContext();
        var filter = new NorrorelMenuFilterButton(AnalysisFilterDropdownContext);
        filter.Filtercontext.FilterEdited();
        buttons.Add(filter);
        var nutrientSelectionTables = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(IngredientTemplate);
        NutrientSelectionTableFormContext = await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(this, nutrientSelectionTables, SelectNutrientSelectionTable);

        AnalysisButtons = buttons;
    }

    public NorrorelFilterDropdownContext AnalysisFilterDropdownContext
    {
        get { return _analysisFilterDropdownContext; }
        set
        {
            if (Equals(_analysisFilterDropdownContext, value))
            {
                return;
            }

            _analysisFilterDropdownContext = value;
            OnPropertyChanged(nameof(AnalysisFilterDropdownContext));
        }
    }

    /// <summary>
    /// Builds two filter groups: the nutrient view, whose values are joined with Or and handled as
    /// a single name, and the value types, whose values are joined with And. The defaults are All
    /// plus every value type, and the current selections are stored under the two tokens that the
    /// edit handlers later look up. It runs synchronously and returns a completed task.
    /// </summary>
    private Task CreateAnalysisFilterContext()
    {
        NorrorelFilterDropdownContext context = new NorrorelFilterDropdownContext();
        var entityViewFilterValues = BestmixEntityViewFilter.GetAll();
        context.AddEnumFilterCheckFieldsOr(entityViewFilterValues,
                                           BestmixEntityViewFilter.GetByName(NutrientViewName),
                                           BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient),
                                           OnNutrientViewFilterEdited);
        var analysisFilterValues = BestmixIngredientNutrientValueType.GetAll();
        context.AddEnumFilterCheckFieldsAnd(analysisFilterValues,
                                            new HashSet<BestmixIngredientNutrientValueType>(SelectedNutrientTypeValues),
                                            BestmixToken.UiLabel_AnalysisFilter,
                                            OnNutrientTypeFilterEdited);
        context.DefaultFilterValues.Add(BestmixEntityViewFilter.All);
        context.DefaultFilterValues.AddRange(analysisFilterValues);
        NutrientViewToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
        NutrientTypeToken = BestmixToken.UiLabel_AnalysisFilter;
        context.SelectedFilterValues.Add(NutrientViewToken, new HashSet<string>());
        context.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName);
        context.SelectedFilterValues.Add(NutrientTypeToken, new HashSet<string>());
        context.SelectedFilterValues[NutrientTypeToken].AddRange(SelectedNutrientTypeValues.Select(x => x.Name));
        AnalysisFilterDropdownContext = context;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Keeps exactly one view name selected, saves it under the template-scoped key, refreshes the
    /// first filter button and then reapplies the grid filter.
    /// </summary>
    private Task OnNutrientViewFilterEdited(FilterArgs arg)
    {
        NutrientViewName = arg.FilterFieldName;
        AnalysisFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Clear();
        AnalysisFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName);
        var nutrientViewKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_AnalysisView);
        UserSettingsService.Data.SetValueForKey(nutrientViewKey.Name, NutrientViewName, false);
        AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
        ApplyFilterNutrientView();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Rebuilds the value-type list in place from the checked entries and updates the column flags.
    /// Unlike the view choice, this selection is not written to user settings here.
    /// </summary>
    private Task OnNutrientTypeFilterEdited(IList<FilterArgs> arg)
    {
        SelectedNutrientTypeValues.Clear();
        arg.ForEach(x =>
        {
            var newVal = BestmixIngredientNutrientValueType.GetByName(x.FilterFieldName);
            SelectedNutrientTypeValues.Add(newVal);
        });

        VisibleColumnOnProduct = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
        VisibleColumnOnDm = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
        AnalysisFilterDropdownContext.SelectedFilterValues[NutrientTypeToken].Clear();
        AnalysisFilterDropdownContext.SelectedFilterValues[NutrientTypeToken].AddRange(SelectedNutrientTypeValues.Select(x => x.Name));
        AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Clearing the user's sorting lets the new sequence order the rows; the table id is stored as
    /// text, or as null when no table is chosen, before the sequence is rebuilt.
    /// </summary>
    private Task SelectNutrientSelectionTable(ListNutrientSelectionTable nutrientSelectionTable)
    {
        NutrientSelectionTable = nutrientSelectionTable;
        GridContext?.ClearUserSorting?.Invoke();
        var nutrientSelectionTableKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_NutrientSelectionTable);
        UserSettingsService.Data.SetValueForKey(nutrientSelectionTableKey.Name, nutrientSelectionTable?.Id.ToString());
        return ApplyNutrientSelectionTable();
    }

    /// <summary>
    /// Only the WithValues view limits the rows, to those with a persisted value; every other view
    /// name leaves this filter empty, so the folder filter alone applies.
    /// </summary>
    public void ApplyFilterNutrientView()
    {
        if (GridContext != null)
        {
            NutrientViewFilter = new NorrorelFilter<OverlayAnalysisValue>();
            if (NutrientViewName == BestmixEntityViewFilter.WithValues.Name)
            {
                NutrientViewFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasPersistedValue, NorrorelFilterOperator.EqualTo, true);
            }

            GridContext.FixedFilter = new NorrorelFilter<OverlayAnalysisValue>(NorrorelBooleanOperator.And, FolderFilter, NutrientViewFilter);
        }
    }

    /// <summary>
    /// Scopes a setting to the template; for example, the name "K", template id 5 and domain type
    /// name "T" give the key "K_5_T".
    /// </summary>
    private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
    {
        return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Ingredient, $"{userSettingKey.Name}_{TemplateTypedId.Id}_{TemplateTypedId.DomainTypeName}");
    }

    /// <summary>
    /// A missing table, or one blocked by security, falls back to the full nutrient sequence;
    /// otherwise, the table is loaded and its sequence for the animal type is used.
    /// </summary>
    private async Task ApplyNutrientSelectionTable()
    {
        List<int> sequence;
        if (NutrientSelectionTable is null || NutrientSelectionTable.BlockedBySecurity)
        {
            sequence = await NutrientSelectionTableHelper.GetAllSequencedNutrientIds();
        }
        else
        {
            var nutrientSelectionTableWc = await ApiClient.Get<NutrientSelectionTable>(NutrientSelectionTable.Id);
            sequence = nutrientSelectionTableWc.NutrientSelectionValues.GetNutrientSequenceForAnimalType();
        }

        AnalysisContextSequencer = new NorrorelSequencer<OverlayAnalysisValue, int>(x => x.NutrientId, sequence);
    }

    /// <summary>
    /// An empty selection, or one with id -1, is refused, and the previous selection is restored by
    /// passing through null. Pending changes are handled as on close, except that a declined reason
    /// or Cancel also restores the previous selection. The save passes true, so the equation flag
    /// starts fresh for the next overlay. The current overlay is closed before the new one is
    /// opened.
    /// </summary>
    protected override async Task SelectedEntityChanged(TList arg)
    {
        if (arg is null || arg.Id == - 1)
        {
            var prevSelection = SelectedEntity;
            SelectedEntity = null;
            SelectedEntity = prevSelection;
            return;
        }

        if (CurrentOverlay is not null && ApiClient.HasChanges(CurrentOverlay) && !IsViewMode)
        {
            var tryAskToSave = TryAskToSaveChanges();
            if (tryAskToSave is true)
            {
                if (!await AskReasonForChange())
                {
                    var prevSelection = SelectedEntity;
                    SelectedEntity = null;
                    SelectedEntity = prevSelection;
                    return;
                }

                using (WaitCursor.CreateWaitCursor())
                using (new BusyIndicator(this))
                {
                    await OnBeforeSaveExecuteActions(true);
                    await ApiClient.Save(CurrentOverlay);
                }

                IsCurrentOverlayChanged = true;
            }
            else if (tryAskToSave is null)
            {
                var prevSelection = SelectedEntity;
                SelectedEntity = null;
                SelectedEntity = prevSelection;
                return;
            }
        }

        using (WaitCursor.CreateWaitCursor())
        using (new BusyIndicator(this))
        {
            if (CurrentOverlay is not null)
            {
                await ApiClient.Close(CurrentOverlay);
            }

            SelectedEntity = arg;
            bool overlayCreatedOrOpen;
            // A customer selection opens the overlay with site -1, and a site selection with
            // customer -1; any other list type throws.
            if (arg is ListCustomer)
            {
                overlayCreatedOrOpen = await CreateOrOpenOverlay(_entityId, arg.Id, - 1);
            }
            else if (arg is ListSite)
            {
                overlayCreatedOrOpen = await CreateOrOpenOverlay(_entityId, - 1, arg.Id);
            }
            else
            {
                throw new NorrorelException(NorrorelExceptionCode.DomainException, $"Domain type not compatible for overlays");
            }

            // When the user may not create the overlay, the overlay and the grid rows are cleared,
            // so the next CalculateOverlayValues rebuilds them.
            if (!overlayCreatedOrOpen)
            {
                CurrentOverlay = null;
                OverlayValues = null;
                return;
            }

            await OnAfterEntityOpened();
        }
    }

    /// <summary>
    /// The &amp;&amp; short-circuits, so base.Save is not called when the reason dialog is
    /// cancelled.
    /// </summary>
    public override async Task<bool> Save()
    {
        return await AskReasonForChange() && await base.Save();
    }

    /// <summary>
    /// Asks for a reason only when both audit-trail settings are on and the open overlay has
    /// changes; the prompt is shown again each time, prefilled from the shared reason object. It
    /// returns false only when the user cancels.
    /// </summary>
    public async Task<bool> AskReasonForChange()
    {
        if (_applicationSettings.IngredientAuditTrailAskReasonForChange && _applicationSettings.IngredientAuditTrailAnalysisValues && CurrentOverlay is not null && ApiClient.HasChanges(CurrentOverlay))
        {
            var reasonVm = new ReasonForChangeViewModel(_reasonForChange);
            if (!await DialogProvider.ShowDialog(reasonVm, this)) return false;
            CurrentOverlay.ReasonForChange = _reasonForChange.ReasonForChange;
        }

        return true;
    }

    /// <summary>
    /// Without update rights, it returns false without asking, so callers go on as if the user
    /// chose No and the changes are not saved; otherwise Yes, No and Cancel map to true, false and
    /// null.
    /// </summary>
    private bool? TryAskToSaveChanges()
    {
        if (!OverlayEntityHasUpdateRights(CurrentOverlay)) return false;
        return DialogProvider.ShowMessageBox(
            this,
            NorrorelTranslateToken.MsgBox_SavePendingChanges_Default,
            NorrorelTranslateToken.MsgBox_SavePendingChangesTitle,
            buttons: MsgBoxButton.YesNoCancel
        );
    }

    /// <summary>
    /// The equation is considered only when analysis changes are pending, and a save triggered by a
    /// selection change then clears the executed flag for the overlay opened next.
    /// </summary>
    public override async Task OnBeforeSaveExecuteActions(bool onSelectionChanged = false)
    {
        if (_hasPendingAnalysisChanges)
        {
            await ExecuteEquationBeforeSave();
        }

        if (onSelectionChanged)
        {
            _alreadyExecutedEquation = false;
        }
    }

    /// <summary>
    /// Runs the equation automatically only when it has not already run, the feature is licensed,
    /// the user may update this overlay and the "always execute" setting is true.
    /// </summary>
    private async Task ExecuteEquationBeforeSave()
    {
        if (CurrentOverlay is null) return;
        var hasUpdateRights = OverlayEntityHasUpdateRights(CurrentOverlay);
        if (_alreadyExecutedEquation || !Permissions.HasFeature(BestmixFeature.UseEquations) || !hasUpdateRights) return;
        if (UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsAlwaysExecute.Name).FromJson<bool?>() is true)
        {
            await ExecuteEquation(true);
        }
    }

    /// <summary>
    /// Checks the overlay's customer id or site id, depending on the overlay domain type, against
    /// the ids with update rights; a null set compares as not true, giving false.
    /// </summary>
    private bool OverlayEntityHasUpdateRights(IngredientOverlay overlay)
    {
        return OverlayEntityIdsWithUpdateRights?.Contains(OverlayDomainType.Name == BestmixDomainType.Customer.Name ? overlay.CustomerId : overlay.SiteId) == true;
    }
}

/*
 * Runs the composition tab of a formula editor. Depending on the active composition view, it holds
 * either one total composition grid control or a basis and concentrate control pair, plus an
 * optional analysis control, and sends refresh, rebuild and reference calls to whichever of them
 * exist. OnInitialized sets the order: read the stored toggle view and its grid settings, build
 * the own-materials helper for customer rations, pick the view name, create and build the
 * composition controls, then create the analysis control and apply the reference flags. An entity
 * refresh discards the composition controls and builds new ones. Change events from the controls
 * are raised again as MaterialCompositionChanged, and subclasses grant user functions through
 * abstract flags that the controls read only when they need them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

/// <summary>
/// Base view model for the composition tab, generic over the formula type. TFormula also decides
/// which stored toggle-view key SetCurrentView reads.
/// </summary>
public abstract class FormulaCompositionViewModel<TFormula> : FormulaEditViewModelPartBase<TFormula>, IFormulaCompositionViewModel
    where TFormula : Formula
{
    /// <summary>
    /// Supplies the template, the reference flag and the user template keys, and is passed
    /// unchanged to every composition and analysis control this class creates.
    /// </summary>
    private readonly IFormulaCompositionController _controller;
    /// <summary>
    /// May be null. SelectedTabChanged and OnActivated record focus on it only when it is present.
    /// </summary>
    private readonly ISharedFormula _sharedFormula;
    /// <summary>
    /// Changes behaviour in several places: CreateProduct skips SetCurrentView, sub-recipe create
    /// or merge chooses the simpler own-materials helper, and Multiblend_MainRecipe clears standard
    /// cost values after optimizing.
    /// </summary>
    private readonly FormulaOpenedFrom _formulaOpenedFrom;
    /// <summary>
    /// Optional (null by default in the constructor). It is forwarded to the analysis control and
    /// to every composition control.
    /// </summary>
    private readonly RecipeSwingHelper _recipeSwingHelper;

    /// <summary>
    /// Created once in the constructor, and this same set instance is handed to every composition
    /// control created later.
    /// </summary>
    private readonly HashSet<NorrorelTypedId> _newlyAddedMaterialTypedIds;

    /// <summary>
    /// Set only through SetMainCustomer. It is used when the own-materials helper is built for a
    /// formula that is not a sub-recipe create or merge.
    /// </summary>
    private Customer _mainFormulaCustomer;
    /// <summary>
    /// Stays null unless the entity is a Ration with a CustomerId other than -1.
    /// GetCustomerOwnMaterialValuesWithIdsWhenChanged then returns null.
    /// </summary>
    private OwnMaterialsHelper _ownMaterialsHelper;
    /// <summary>
    /// Null until SetCurrentView runs. That never happens when the formula is opened from
    /// CreateProduct, so OnActivated then skips focus tracking.
    /// </summary>
    private HasCompositionToggleView? _toggleView;
    /// <summary>
    /// Set only by the second constructor and passed on to the analysis control; it stays null
    /// otherwise.
    /// </summary>
    private int? _nutrientSelectionTableIdOverride;

    private int _selectedTabIndex;
    private bool _shouldUpdatePreviousSolution;
    private List<int> _ingredientIdsAssignedToSite;
    private IControlUserSetting _norrorelGridUserSettingViewOne;
    private IControlUserSetting _norrorelGridUserSettingViewTwo;
    private IControlUserSetting _norrorelGridUserSettingViewThree;
    private IControlUserSetting _norrorelGridUserSettingViewFour;
    private IControlUserSetting _norrorelGridUserSettingViewFive;
    private IControlUserSetting _norrorelGridUserSettingViewSix;
    private IControlUserSetting _norrorelGridUserSettingConcentrateViewOne;
    private IControlUserSetting _norrorelGridUserSettingConcentrateViewTwo;
    private IControlUserSetting _norrorelGridUserSettingConcentrateViewThree;
    private IControlUserSetting _norrorelGridUserSettingConcentrateViewFour;
    private IControlUserSetting _norrorelGridUserSettingConcentrateViewFive;
    private IControlUserSetting _norrorelGridUserSettingConcentrateViewSix;
    private IControlUserSetting _norrorelGridUserSettingConcentrateViewSeven;
    private FormulaCompositionControlViewModel<TFormula> _formulaTotalCompositionControl;
    private FormulaCompositionControlViewModel<TFormula> _formulaBasisCompositionControl;
    private FormulaCompositionControlViewModel<TFormula> _formulaConcentrateCompositionControl;
    private NorrorelTranslateToken _overruledCompositionToken;
    private string _overRuledCompositionViewName;
    private string _compositionViewName;
    /// <summary>
    /// Defaults to true. OnInitialized creates the analysis control only while this is true, so
    /// clearing it before initialization leaves FormulaAnalysisControl null.
    /// </summary>
    private bool _showAnalysis = true;
    private FormulaAnalysisControlViewModel<TFormula> _formulaAnalysisControl;

    /// <summary>
    /// Raised again whenever any of the three composition controls raises its own
    /// MaterialCompositionChanged, with the original sender kept.
    /// </summary>
    public event EventHandler MaterialCompositionChanged;

    /// <summary>
    /// Read from the controller on every access, so it reflects whatever template the controller
    /// currently holds.
    /// </summary>
    public IFormulaRelatedTemplate FormulaRelatedTemplate => _controller.FormulaRelatedTemplate;

    /// <summary>
    /// Returns no view object of its own.
    /// </summary>
    public override object GetView(object context = null)
    {
        return null;
    }

    /// <summary>
    /// In toggle view ViewSeven, SetCurrentView sets this to 1, the Total tab, and
    /// SelectedTabChanged turns the index into a focused screen section.
    /// </summary>
    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            if (_selectedTabIndex == value)
            {
                return;
            }

            _selectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Composition;

    /// <summary>
    /// Null when the parent view model is not a FormulaEditViewModel of the same formula type.
    /// </summary>
    public FormulaEditViewModel<TFormula> FormulaEditViewModel => ParentViewModel as FormulaEditViewModel<TFormula>;

    /// <summary>
    /// Null when Parent does not implement the composition conductor interface for this formula
    /// type.
    /// </summary>
    public FormulaExtraInformationViewModel<TFormula> ExtraInformationViewModel =>
        (Parent as IFormulaCompositionViewModelConductor<TFormula>)?.ExtraInformationViewModel;

    /// <summary>
    /// OnInitialized and OnAfterEntityRefresh both set this to true as their final step.
    /// </summary>
    public bool ShouldUpdatePreviousSolution
    {
        get => _shouldUpdatePreviousSolution;
        set
        {
            if (_shouldUpdatePreviousSolution == value)
            {
                return;
            }

            _shouldUpdatePreviousSolution = value;
            OnPropertyChanged(nameof(ShouldUpdatePreviousSolution));
        }
    }

    /// <summary>
    /// Compared by reference, so changing the contents of the same list raises no notification. The
    /// current value is what gets passed to each composition control's Initialize when that control
    /// is created.
    /// </summary>
    public List<int> IngredientIdsAssignedToSite
    {
        get => _ingredientIdsAssignedToSite;
        set
        {
            if (Equals(_ingredientIdsAssignedToSite, value))
            {
                return;
            }

            _ingredientIdsAssignedToSite = value;
            OnPropertyChanged(nameof(IngredientIdsAssignedToSite));
        }
    }

    /// <summary>
    /// Keys for the total-composition grid layouts, one per toggle view. SetCurrentView reads them,
    /// while the concentrate layouts use their keys directly in that method.
    /// </summary>
    public NorrorelUserSettingKey NorrorelGridUserSettingKeyViewOne => UserSettingKey.Formula_Composition_ViewOne_NorrorelGrid_v1;

    public NorrorelUserSettingKey NorrorelGridUserSettingKeyViewTwo => UserSettingKey.Formula_Composition_ViewTwo_NorrorelGrid_v1;

    public NorrorelUserSettingKey NorrorelGridUserSettingKeyViewThree => UserSettingKey.Formula_Composition_ViewThree_NorrorelGrid_v1;

    public NorrorelUserSettingKey NorrorelGridUserSettingKeyViewFour => UserSettingKey.Formula_Composition_ViewFour_NorrorelGrid_v1;

    public NorrorelUserSettingKey NorrorelGridUserSettingKeyViewFive => UserSettingKey.Formula_Composition_ViewFive_NorrorelGrid_v1;

    public NorrorelUserSettingKey NorrorelGridUserSettingKeyViewSix => UserSettingKey.Formula_Composition_ViewFive_NorrorelGrid_v1;

    /// <summary>
    /// Like the other grid settings below, this setter ignores values that compare equal and
    /// notifies only on a real change. SetCurrentView fills in only the setting that matches the
    /// stored toggle view (plus its concentrate twin for concentrate templates), so the others stay
    /// null.
    /// </summary>
    public IControlUserSetting NorrorelGridUserSettingViewOne
    {
        get => _norrorelGridUserSettingViewOne;
        set
        {
            if (Equals(_norrorelGridUserSettingViewOne, value))
            {
                return;
            }

            _norrorelGridUserSettingViewOne = value;
            OnPropertyChanged(nameof(NorrorelGridUserSettingViewOne));
        }
    }

    public IControlUserSetting NorrorelGridUserSettingViewTwo
    {
        get => _norrorelGridUserSettingViewTwo;
        set
        {
            if (Equals(_norrorelGridUserSettingViewTwo, value))
            {
                return;
            }

            _norrorelGridUserSettingViewTwo = value;
            OnPropertyChanged(nameof(NorrorelGridUserSettingViewTwo));
        }
    }

    public IControlUserSetting NorrorelGridUserSettingViewThree
    {
        get => _norrorelGridUserSettingViewThree;
        set
        {
            if (Equals(_norrorelGridUserSettingViewThree, value))
            {
                return;
            }

            _norrorelGridUserSettingViewThree = value;
            OnPropertyChanged(nameof(NorrorelGridUserSettingViewThree));
        }
    }

    public IControlUserSetting NorrorelGridUserSettingViewFour
    {
        get => _norrorelGridUserSettingViewFour;
        set
        {
            if (Equals(_norrorelGridUserSettingViewFour, value))
            {
                return;
            }

            _norrorelGridUserSettingViewFour = value;
            OnPropertyChanged(nameof(NorrorelGridUserSettingViewFour));
        }
    }

    public IControlUserSetting NorrorelGridUserSettingViewFive
    {
        get => _norrorelGridUserSettingViewFive;
        set
        {
            if (Equals(_norrorelGridUserSettingViewFive, value))
            {
                return;
            }

            _norrorelGridUserSettingViewFive = value;
            OnPropertyChanged(nameof(NorrorelGridUserSettingViewFive));
        }
    }

    public IControlUserSetting NorrorelGridUserSettingViewSix
    {
        get => _norrorelGridUserSettingViewSix;
        set
        {
            if (Equals(_norrorelGridUserSettingViewSix, value))
            {
                return;
            }

            _norrorelGridUserSettingViewSix = value;
            OnPropertyChanged(nameof(NorrorelGridUserSettingViewSix));
        }
    }

    public IControlUserSetting NorrorelGridUserSettingConcentrateViewOne
    {
        get => _norrorelGridUserSettingConcentrateViewOne;
        set
        {
            if (Equals(_norrorelGridUserSettingConcentrateViewOne, value))
            {
                return;
            }

            _norrorelGridUserSettingConcentrateViewOne = value;
            OnPropertyChanged(nameof(NorrorelGridUserSettingConcentrateViewOne));
        }
    }

    public IControlUserSetting NorrorelGridUserSettingConcentrateViewTwo
    {
        get => _norrorelGridUserSettingConcentrateViewTwo;
        set
        {
            if (Equals(_norrorelGridUserSettingConcentrateViewTwo, value))
            {
                return;
            }

            _norrorelGridUserSettingConcentrateViewTwo = value;
            OnPropertyChanged(nameof(NorrorelGridUserSettingConcentrateViewTwo));
        }
    }

    public IControlUserSetting NorrorelGridUserSettingConcentrateViewThree
    {
        get => _norrorelGridUserSettingConcentrateViewThree;
        set
        {
            if (Equals(_norrorelGridUserSettingConcentrateViewThree, value))
            {
                return;
            }

            _norrorelGridUserSettingConcentrateViewThree = value;
            OnPropertyChanged(nameof(NorrorelGridUserSettingConcentrateViewThree));
        }
    }

    public IControlUserSetting NorrorelGridUserSettingConcentrateViewFour
    {
        get => _norrorelGridUserSettingConcentrateViewFour;
        set
        {
            if (Equals(_norrorelGridUserSettingConcentrateViewFour, value))
            {
                return;
            }

            _norrorelGridUserSettingConcentrateViewFour = value;
            OnPropertyChanged(nameof(NorrorelGridUserSettingConcentrateViewFour));
        }
    }

    public IControlUserSetting NorrorelGridUserSettingConcentrateViewFive
    {
        get => _norrorelGridUserSettingConcentrateViewFive;
        set
        {
            if (Equals(_norrorelGridUserSettingConcentrateViewFive, value))
            {
                return;
            }

            _norrorelGridUserSettingConcentrateViewFive = value;
            OnPropertyChanged(nameof(NorrorelGridUserSettingConcentrateViewFive));
        }
    }

    public IControlUserSetting NorrorelGridUserSettingConcentrateViewSix
    {
        get => _norrorelGridUserSettingConcentrateViewSix;
        set
        {
            if (Equals(_norrorelGridUserSettingConcentrateViewSix, value))
            {
                return;
            }

            _norrorelGridUserSettingConcentrateViewSix = value;
            OnPropertyChanged(nameof(NorrorelGridUserSettingConcentrateViewSix));
        }
    }

    public IControlUserSetting NorrorelGridUserSettingConcentrateViewSeven
    {
        get => _norrorelGridUserSettingConcentrateViewSeven;
        set
        {
            if (Equals(_norrorelGridUserSettingConcentrateViewSeven, value))
            {
                return;
            }

            _norrorelGridUserSettingConcentrateViewSeven = value;
            OnPropertyChanged(nameof(NorrorelGridUserSettingConcentrateViewSeven));
        }
    }

    /// <summary>
    /// Used when the view is not the concentrate view; InitializeComposition clears it when
    /// switching to the concentrate view.
    /// </summary>
    public FormulaCompositionControlViewModel<TFormula> FormulaTotalCompositionControl
    {
        get => _formulaTotalCompositionControl;
        set
        {
            if (Equals(_formulaTotalCompositionControl, value))
            {
                return;
            }

            _formulaTotalCompositionControl = value;
            OnPropertyChanged(nameof(FormulaTotalCompositionControl));
        }
    }

    /// <summary>
    /// Basis half of the concentrate view. It is built with isConcentrate false and the automation
    /// id part Basis.
    /// </summary>
    public FormulaCompositionControlViewModel<TFormula> FormulaBasisCompositionControl
    {
        get => _formulaBasisCompositionControl;
        set
        {
            if (Equals(_formulaBasisCompositionControl, value))
            {
                return;
            }

            _formulaBasisCompositionControl = value;
            OnPropertyChanged(nameof(FormulaBasisCompositionControl));
        }
    }

    /// <summary>
    /// Concentrate half of the concentrate view. It is built with isConcentrate true, and its
    /// caption may carry the concentrate recipe name.
    /// </summary>
    public FormulaCompositionControlViewModel<TFormula> FormulaConcentrateCompositionControl
    {
        get => _formulaConcentrateCompositionControl;
        set
        {
            if (Equals(_formulaConcentrateCompositionControl, value))
            {
                return;
            }

            _formulaConcentrateCompositionControl = value;
            OnPropertyChanged(nameof(FormulaConcentrateCompositionControl));
        }
    }

    /// <summary>
    /// When set, this caption replaces the computed captions of whichever composition controls
    /// InitializeComposition sets up.
    /// </summary>
    public NorrorelTranslateToken OverruledCompositionToken
    {
        get => _overruledCompositionToken;
        set
        {
            if (Equals(_overruledCompositionToken, value))
            {
                return;
            }

            _overruledCompositionToken = value;
            OnPropertyChanged(nameof(OverruledCompositionToken));
        }
    }

    /// <summary>
    /// When set, OnInitialized takes it as CompositionViewName regardless of the template, which
    /// decides between the total and concentrate layouts.
    /// </summary>
    public string OverRuledCompositionViewName
    {
        get => _overRuledCompositionViewName;
        set
        {
            if (string.Equals(_overRuledCompositionViewName, value, StringComparison.Ordinal))
            {
                return;
            }

            _overRuledCompositionViewName = value;
            OnPropertyChanged(nameof(OverRuledCompositionViewName));
        }
    }

    /// <summary>
    /// IsConcentrateView and IsTMRView are derived from this value, so the setter announces those
    /// two as changed before the name itself.
    /// </summary>
    public string CompositionViewName
    {
        get => _compositionViewName;
        set
        {
            if (string.Equals(_compositionViewName, value, StringComparison.Ordinal))
            {
                return;
            }

            _compositionViewName = value;
            OnPropertyChanged(nameof(IsConcentrateView));
            OnPropertyChanged(nameof(IsTMRView));
            OnPropertyChanged(nameof(CompositionViewName));
        }
    }

    /// <summary>
    /// Compares the name against the Concentrate view name; a null name gives false, which selects
    /// the single total composition grid.
    /// </summary>
    public bool IsConcentrateView => CompositionViewName == BestmixFormulaCompositionView.Concentrate.Name;

    public bool IsTMRView => CompositionViewName == BestmixFormulaCompositionView.TMR.Name;

    public bool ShowAnalysis
    {
        get => _showAnalysis;
        set
        {
            if (_showAnalysis == value)
            {
                return;
            }

            _showAnalysis = value;
            OnPropertyChanged(nameof(ShowAnalysis));
        }
    }

    public FormulaAnalysisControlViewModel<TFormula> FormulaAnalysisControl
    {
        get => _formulaAnalysisControl;
        set
        {
            if (Equals(_formulaAnalysisControl, value))
            {
                return;
            }

            _formulaAnalysisControl = value;
            OnPropertyChanged(nameof(FormulaAnalysisControl));
        }
    }

    /// <summary>
    /// Explicit interface member exposing the typed analysis control through the interface type.
    /// </summary>
    IFormulaAnalysisControlViewModel IFormulaCompositionViewModel.FormulaAnalysisControl => FormulaAnalysisControl;

    /// <summary>
    /// Subclasses supply these permission flags. They are wrapped in lambdas when handed to the
    /// controls, so each control reads the subclass's current value at the time it checks a
    /// permission.
    /// </summary>
    protected abstract bool HasFunctionMakeAllAvailable { get; }
    protected abstract bool HasFunctionMakeMaterialAvailable { get; }
    protected abstract bool HasFunctionMakeMaterialUnAvailable { get; }
    protected abstract bool HasFunctionNutrientControl { get; }
    protected abstract bool HasFunctionEnzymeEvaluation { get; }
    protected abstract bool HasFunctionCreateNewRecipe { get; }
    protected abstract bool HasFunctionCreateCustomerSpecificSubRecipe { get; }
    protected abstract bool HasFunctionUpdateRecipe { get; }
    protected abstract bool HasFunctionMergeToNewSubRecipe { get; }
    protected abstract bool HasFunctionMergeToCustomerSpecificSubRecipe { get; }
    protected abstract bool HasFunctionMergeToExistingSubRecipe { get; }
    protected abstract bool HasFunctionEditMaterial { get; }
    protected abstract bool HasFunctionEditIngredientOverlay { get; }
    protected abstract bool HasFunctionReplaceByIngredient { get; }
    protected abstract bool HasFunctionReplaceByRecipe { get; }
    protected abstract bool HasFunctionCopyAndAddSubRecipe { get; }
    protected abstract bool HasFunctionCopyAndReplaceSubRecipe { get; }
    protected abstract bool HasFunctionRemoveMaterial { get; }
    protected abstract bool HasFunctionManageLowerAndUpperLimits { get; }
    protected abstract bool HasFunctionShowPrices { get; }
    protected abstract bool HasFunctionManageNutrientTargets { get; }

    protected abstract bool HasFunctionAddMaterialsProportionally { get; }
    protected abstract bool HasFunctionRemoveMaterialsProportionally { get; }
    protected abstract bool HasFunctionOptionRootOptimization { get; }
    protected abstract bool HasFunctionManageRootMinMax { get; }

    /// <summary>
    /// Stores the dependencies only. The controls themselves are created later by OnInitialized, so
    /// this class does nothing useful before initialization.
    /// </summary>
    protected FormulaCompositionViewModel(
        IFormulaCompositionController controller,
        ISharedFormula sharedFormula,
        FormulaOpenedFrom formulaOpenedFrom,
        RecipeSwingHelper recipeSwingHelper = null)
    {
        _controller = controller;
        _sharedFormula = sharedFormula;
        _formulaOpenedFrom = formulaOpenedFrom;
        _recipeSwingHelper = recipeSwingHelper;
        _newlyAddedMaterialTypedIds = new HashSet<NorrorelTypedId>();
    }

    /// <summary>
    /// Same as the first constructor, but also stores a nutrient selection table id that the
    /// analysis control receives in place of its default.
    /// </summary>
    protected FormulaCompositionViewModel(
        IFormulaCompositionController controller,
        ISharedFormula sharedFormula,
        FormulaOpenedFrom formulaOpenedFrom,
        RecipeSwingHelper recipeSwingHelper,
        int? nutrientSelectionTableIdOverride)
        : this(controller, sharedFormula, formulaOpenedFrom, recipeSwingHelper)
    {
        _nutrientSelectionTableIdOverride = nutrientSelectionTableIdOverride;
    }

    /// <summary>
    /// The order matters: the view name must be fixed before InitializeComposition, because that
    /// method builds either the total grid or the basis and concentrate pair from it. The analysis
    /// control must exist before ShowReference so that its reference flag and charts are updated
    /// too.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Skipping this when creating a product leaves _toggleView null and loads no grid user
        // settings.
        if (_formulaOpenedFrom != FormulaOpenedFrom.CreateProduct)
        {
            SetCurrentView();
        }

        // SetMainCustomer should run before this for ordinary rations, because the helper is then
        // built from _mainFormulaCustomer.
        if (Entity is Ration ration && ration.CustomerId != -1)
        {
            SetOwnMaterialsHelper();
        }

        // The overruled name wins. Otherwise a concentrate formula takes the name from a
        // RationTemplate; any other case gives null and therefore the total view. Example:
        // FormulateAsConcentrate true with a RationTemplate whose view name is Concentrate selects
        // the basis and concentrate pair.
        CompositionViewName = OverRuledCompositionViewName ?? (Entity.FormulateAsConcentrate ? (FormulaRelatedTemplate as RationTemplate)?.CompositionViewName : null);

        await InitializeComposition();

        // Each grid setting is read only when it applies: recipes get a nutritional grid built
        // with the Total grid type, and concentrate formulas get both basis and concentrate grids.
        // Settings that do not apply are passed as null.
        if (ShowAnalysis)
        {
            var totalCompositionAnalysisGridSettings = 
                TemplateSettingsHelper.GetAnalysisGridSettings<FormulaAnalysisGridFieldKey>(FormulaRelatedTemplate.AnalysisGridSettings, TemplateSettingsHelper.AnalysisGridType.Total);
            var recipeNutritionalAnalysisGridSettings = 
                Entity is Recipe ? TemplateSettingsHelper.GetAnalysisGridSettings<FormulaAnalysisGridFieldKey>(FormulaRelatedTemplate.AnalysisGridSettings, TemplateSettingsHelper.AnalysisGridType.Total) : null;
            var basisNutritionalAnalysisGridSettings =
                Entity.FormulateAsConcentrate ? TemplateSettingsHelper.GetAnalysisGridSettings<FormulaAnalysisGridFieldKey>(FormulaRelatedTemplate.AnalysisGridSettings, TemplateSettingsHelper.AnalysisGridType.Basis) : null;
            var concentrateNutritionalAnalysisGridSettings =
                Entity.FormulateAsConcentrate ? TemplateSettingsHelper.GetAnalysisGridSettings<FormulaAnalysisGridFieldKey>(FormulaRelatedTemplate.AnalysisGridSettings, TemplateSettingsHelper.AnalysisGridType.Concentrate) : null;

            // The analysis control receives its own six permission lambdas, separate from the
            // dictionary given to the composition controls. ManageNutrientTargets, for example,
            // reaches only the analysis control.
            FormulaAnalysisControl = new FormulaAnalysisControlViewModel<TFormula>(_controller,
                                         _sharedFormula,
                                         _formulaOpenedFrom,
                                         totalCompositionAnalysisGridSettings,
                                         _recipeSwingHelper,
                                         recipeNutritionalAnalysisGridSettings,
                                         basisNutritionalAnalysisGridSettings,
                                         concentrateNutritionalAnalysisGridSettings,
                                         _nutrientSelectionTableIdOverride)
                                        .WithFunctionPermissions(
                                         () => HasFunctionNutrientControl,
                                         () => HasFunctionManageLowerAndUpperLimits,
                                         () => HasFunctionShowPrices,
                                         () => HasFunctionManageNutrientTargets,
                                         () => HasFunctionOptionRootOptimization,
                                         () => HasFunctionManageRootMinMax);

            await FormulaAnalysisControl.Initialize();
        }

        await ShowReference();

        // Marks the first load as complete; OnAfterEntityRefresh also sets this flag once it has
        // rebuilt the composition.
        ShouldUpdatePreviousSolution = true;

        FormulaPerformanceTimer.Report($"{GetType().Name}-OnInitialized-end");
    }


    /// <summary>
    /// Sub-recipe create or merge builds the helper from the formula alone. Any other opening also
    /// passes the main customer, which may still be null if SetMainCustomer was not called, and
    /// false.
    /// </summary>
    private void SetOwnMaterialsHelper()
    {
        if (_formulaOpenedFrom.IsCreateOrMergeSubRecipe())
        {
            _ownMaterialsHelper = new OwnMaterialsHelper((Formula)Entity);
        }
        else
        {
            _ownMaterialsHelper = new OwnMaterialsHelper(_mainFormulaCustomer, (Formula)Entity, false);
        }
    }

    /// <summary>
    /// Only stores the customer. It affects the own-materials helper only when
    /// SetOwnMaterialsHelper runs afterwards, which happens during initialization or an entity
    /// refresh.
    /// </summary>
    public void SetMainCustomer(Customer mainCustomer)
    {
        _mainFormulaCustomer = mainCustomer;
    }

    /// <summary>
    /// Turns a tab index into the last focused screen section. ViewSeven uses 1 for Total and 2 for
    /// Analysis, while ViewSix uses 0 for Composition and 1 for Analysis. Other views and indexes,
    /// such as ViewSeven tab 0, leave the section unchanged.
    /// </summary>
    public void SelectedTabChanged(HasCompositionToggleView view, int tabIndex)
    {
        if (_sharedFormula != null)
        {
            if (view == HasCompositionToggleView.ViewSeven)
            {
                // In ViewSeven, index 1 matches the tab that SetCurrentView selects by default.
                if (tabIndex == 1)
                {
                    // Total
                    _sharedFormula.LastFocusedScreenSection = Enums.EFocusedScreenSection.FormulaComposition;
                }
                else if (tabIndex == 2)
                {
                    // Analysis
                    _sharedFormula.LastFocusedScreenSection = Enums.EFocusedScreenSection.FormulaAnalysis;
                }
            }
            else if (view == HasCompositionToggleView.ViewSix)
            {
                // ViewSix numbers its tabs from 0, unlike ViewSeven.
                if (tabIndex == 0)
                {
                    // Composition
                    _sharedFormula.LastFocusedScreenSection = Enums.EFocusedScreenSection.FormulaComposition;
                }
                else if (tabIndex == 1)
                {
                    // Analysis
                    _sharedFormula.LastFocusedScreenSection = Enums.EFocusedScreenSection.FormulaAnalysis;
                }
            }
        }
    }
    
    /// <summary>
    /// Reads the stored toggle view and loads the grid user settings for that view only. For
    /// concentrate ration templates it also loads that view's concentrate grid setting.
    /// </summary>
    protected void SetCurrentView()
    {
        // The key is chosen by exact type match: Ration and Recipe have their own keys, and every
        // other TFormula, including any subclass of those two, uses the product key.
        var gridSettingKey = typeof(TFormula) == typeof(Ration) ? UserSettingKey.UserSettingsRation_CompositionToggleView :
                             typeof(TFormula) == typeof(Recipe) ? UserSettingKey.UserSettingsRecipe_CompositionToggleView : UserSettingKey.UserSettingsProduct_CompositionToggleView;

        // A missing stored value falls back to ViewSix. A stored integer that matches no enum
        // member reaches the default branch below and throws ArgumentOutOfRangeException.
        _toggleView = UserSettingsService.Data.GetValueForKey(gridSettingKey.Name).FromJson<int?>() is { } view ? (HasCompositionToggleView)view : HasCompositionToggleView.ViewSix;

        // True only when the template is a RationTemplate that formulates rations as concentrates;
        // recipe and product templates always give false.
        var isConcentrate = FormulaRelatedTemplate is RationTemplate { FormulateRationsAsConcentrates: true };

        // The enum name is exposed as CurrentView, for example "ViewSix".
        CurrentView = _toggleView.ToString();

        switch (_toggleView)
        {
            case HasCompositionToggleView.ViewOne:
                NorrorelGridUserSettingViewOne = GetControlUserSetting(NorrorelGridUserSettingKeyViewOne);
                if (isConcentrate)
                {
                    NorrorelGridUserSettingConcentrateViewOne = GetControlUserSetting(UserSettingKey.Ration_Composition_ViewOne_ConcentrateNorrorelGrid_v1);
                }
                break;
            case HasCompositionToggleView.ViewTwo:
                NorrorelGridUserSettingViewTwo = GetControlUserSetting(NorrorelGridUserSettingKeyViewTwo);
                if (isConcentrate)
                {
                    NorrorelGridUserSettingConcentrateViewTwo = GetControlUserSetting(UserSettingKey.Ration_Composition_ViewTwo_ConcentrateNorrorelGrid_v1);
                }
                break;
            case HasCompositionToggleView.ViewThree:
                NorrorelGridUserSettingViewThree = GetControlUserSetting(NorrorelGridUserSettingKeyViewThree);
                if (isConcentrate)
                {
                    NorrorelGridUserSettingConcentrateViewThree = GetControlUserSetting(UserSettingKey.Ration_Composition_ViewThree_ConcentrateNorrorelGrid_v1);
                }
                break;
            case HasCompositionToggleView.ViewFour:
                NorrorelGridUserSettingViewFour = GetControlUserSetting(NorrorelGridUserSettingKeyViewFour);
                if (isConcentrate)
                {
                    NorrorelGridUserSettingConcentrateViewFour = GetControlUserSetting(UserSettingKey.Ration_Composition_ViewFour_ConcentrateNorrorelGrid_v1);
                }
                break;
            case HasCompositionToggleView.ViewFive:
                NorrorelGridUserSettingViewFive = GetControlUserSetting(NorrorelGridUserSettingKeyViewFive);
                if (isConcentrate)
                {
                    NorrorelGridUserSettingConcentrateViewFive = GetControlUserSetting(UserSettingKey.Ration_Composition_ViewFive_ConcentrateNorrorelGrid_v1);
                }
                break;
            case HasCompositionToggleView.ViewSix:
                NorrorelGridUserSettingViewSix = GetControlUserSetting(NorrorelGridUserSettingKeyViewSix);
                if (isConcentrate)
                {
                    NorrorelGridUserSettingConcentrateViewSix = GetControlUserSetting(UserSettingKey.Ration_Composition_ViewSix_ConcentrateNorrorelGrid_v1);
                }
                break;
            // ViewSeven loads no total-grid setting, only the concentrate one, and selects tab 1.
            case HasCompositionToggleView.ViewSeven:
                if (isConcentrate)
                {
                    NorrorelGridUserSettingConcentrateViewSeven = GetControlUserSetting(UserSettingKey.Ration_Composition_ViewSeven_ConcentrateNorrorelGrid_v1);
                }
                SelectedTabIndex = 1;
                break;
            default: throw new ArgumentOutOfRangeException();
        }

        return;

        // Turns the shared setting key into a user-template-specific key through the controller,
        // then gets or creates the control setting stored under it.
        IControlUserSetting GetControlUserSetting(NorrorelUserSettingKey settingKey) => UserSettingsService.Controls.GetOrCreateUserSetting(_controller.GetOrCreateUserTemplateKey(settingKey));
    }

    /// <summary>
    /// Each time the tab becomes active, the grids of the current view are refreshed. Then, when a
    /// toggle view is known and a shared formula exists, the composition tab and the current inner
    /// tab are recorded as focused.
    /// </summary>
    public override async Task OnActivated()
    {
        await base.OnActivated();

        if (!IsConcentrateView)
        {
            await FormulaTotalCompositionControl?.RefreshOnTabChange();
        }
        else
        {
            await FormulaBasisCompositionControl?.RefreshOnTabChange();
            await FormulaConcentrateCompositionControl?.RefreshOnTabChange();
        }

        if (_toggleView.HasValue && _sharedFormula is not null)
        {
            _sharedFormula.LastFocusedTabSection = Enums.EFocusedTabSection.Composition;
            SelectedTabChanged(_toggleView.Value, SelectedTabIndex);
        }
    }

    /// <summary>
    /// Runs only after initialization. The old composition controls are unsubscribed and dropped
    /// first, so InitializeComposition finds null fields, creates fresh controls and subscribes to
    /// each exactly once.
    /// </summary>
    protected override async Task OnAfterEntityRefresh()
    {
        await base.OnAfterEntityRefresh();

        if (IsInitialized)
        {
            if (FormulaBasisCompositionControl != null)
            {
                FormulaBasisCompositionControl.MaterialCompositionChanged -= OnMaterialCompositionChanged;
            }

            if (FormulaConcentrateCompositionControl != null)
            {
                FormulaConcentrateCompositionControl.MaterialCompositionChanged -= OnMaterialCompositionChanged;
            }

            if (FormulaTotalCompositionControl != null)
            {
                FormulaTotalCompositionControl.MaterialCompositionChanged -= OnMaterialCompositionChanged;
            }

            FormulaBasisCompositionControl = null;
            FormulaConcentrateCompositionControl = null;
            FormulaTotalCompositionControl = null;

            // The own-materials helper is rebuilt, because the refreshed entity may differ from
            // the one the old helper was built on.
            if (Entity is Ration && Entity.CustomerId != -1)
            {
                SetOwnMaterialsHelper();
            }

            await InitializeComposition();

            // The existing analysis control is reinitialized rather than recreated, so its
            // permission lambdas and grid settings stay as they were.
            if (FormulaAnalysisControl != null)
            {
                await FormulaAnalysisControl.Initialize();
            }
        }

        ShouldUpdatePreviousSolution = true;
    }

    /// <summary>
    /// Public entry point so callers outside the class can trigger the protected refresh logic.
    /// </summary>
    public async Task OnAfterEntityRefreshed()
    {
        await OnAfterEntityRefresh();
    }

    /// <summary>
    /// Only notifications about application settings rebuild the grid context, because they can
    /// change how the grids are laid out. Every notification still goes to the base first.
    /// </summary>
    public override async Task HandleAsync(EntityNotification entityNotification, CancellationToken cancellationToken)
    {
        await base.HandleAsync(entityNotification, cancellationToken);

        if (entityNotification.DomainObjectType == BestmixDomainType.ApplicationSetting.Name)
        {
            await BuildCompositionGridContext();
        }
    }

    /// <summary>
    /// A change to the NutrientSelectionTableId working dataset key re-applies the nutrient
    /// selection, but only when an analysis control exists.
    /// </summary>
    public override async Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
    {
        await base.HandleAsync(key, cancellationToken);

        if (key == BestmixWorkingDatasetKey.NutrientSelectionTableId && FormulaAnalysisControl is not null)
        {
            await FormulaAnalysisControl.ApplyNutrientSelection();
        }
    }

    /// <summary>
    /// After optimizing, the grids of the current view and the analysis charts are refreshed. A
    /// formula opened as a Multiblend main recipe also has its standard cost per unit values
    /// cleared.
    /// </summary>
    public override async Task OnAfterOptimize()
    {
        if (!IsConcentrateView)
        {
            await FormulaTotalCompositionControl?.RefreshOnTabChange();
        }
        else
        {
            await FormulaBasisCompositionControl?.RefreshOnTabChange();
            await FormulaConcentrateCompositionControl?.RefreshOnTabChange();
        }

        if (FormulaAnalysisControl is not null)
        {
            await FormulaAnalysisControl.RefreshNutritionalInfoCharts();

            if (_formulaOpenedFrom == FormulaOpenedFrom.Multiblend_MainRecipe)
            {
                FormulaAnalysisControl.ClearStdCostPerUnitValues();
            }
        }
    }

    /// <summary>
    /// Resets both captions: when the formula has a concentrate recipe, the recipe's display value
    /// is appended in brackets, for example "Concentrate (name)". It then rebuilds the composition
    /// and finally refreshes the concentrate control's add-material button, in that order.
    /// </summary>
    public async Task OnAfterOptimizeMinPricePerRefNutrEdited()
    {
        if (FormulaConcentrateCompositionControl is not null)
        {
            FormulaConcentrateCompositionControl.CompositionToken = (Entity as Formula)?.ConcentrateRecipeId is not null ? NorrorelTranslateToken.FromText($"{BestmixToken.UiLabel_Concentrate.TokenTranslatedValue} ({(Entity as Formula)?.ConcentrateRecipe?.DisplayValue})") : BestmixToken.UiLabel_Concentrate;
        }

        if (FormulaTotalCompositionControl is not null)
        {
            FormulaTotalCompositionControl.CompositionToken = (Entity as Formula)?.ConcentrateRecipeId is not null ? NorrorelTranslateToken.FromText($"{BestmixToken.UiLabel_Composition.TokenTranslatedValue} ({(Entity as Formula)?.ConcentrateRecipe?.DisplayValue})") : BestmixToken.UiLabel_Composition;
        }

        await BuildComposition();

        if (FormulaConcentrateCompositionControl is not null)
        {
            await FormulaConcentrateCompositionControl.RefreshAddMaterialButtonViewModel();
        }
    }

    /// <summary>
    /// Does nothing before initialization. It rebuilds the composition, and optionally the grid
    /// layout, then by default rebuilds the analysis and refreshes its charts.
    /// </summary>
    public async Task RefreshCompositionAndAnalysis(bool rebuildCompositionGrid = false, bool updateFormulaAnalysisToo = true)
    {
        if (!IsInitialized)
        {
            return;
        }

        await BuildComposition(rebuildCompositionGrid);

        // Callers that refresh the analysis themselves pass updateFormulaAnalysisToo: false.
        if (updateFormulaAnalysisToo && FormulaAnalysisControl is not null)
        {
            await FormulaAnalysisControl.BuildAnalysis(true);
            await FormulaAnalysisControl.RefreshNutritionalInfoCharts();
        }
    }

    /// <summary>
    /// Copies the controller's ShowReference flag to the composition controls, then to the analysis
    /// control, whose charts are redrawn to match.
    /// </summary>
    public async Task ShowReference()
    {
        ShowReferenceComposition();

        if (FormulaAnalysisControl is not null)
        {
            FormulaAnalysisControl.ShowReferenceFields = _controller.ShowReference;
            await FormulaAnalysisControl.RefreshNutritionalInfoCharts();
        }
    }

    /// <summary>
    /// In the total view only the total control gets the flag. When the view is the concentrate
    /// view, or the total control is null, the flag goes to whichever basis and concentrate
    /// controls exist.
    /// </summary>
    private void ShowReferenceComposition()
    {
        if (!IsConcentrateView && FormulaTotalCompositionControl is not null)
        {
            FormulaTotalCompositionControl.ShowReferenceFields = _controller.ShowReference;
        }
        else
        {
            if (FormulaBasisCompositionControl is not null)
            {
                FormulaBasisCompositionControl.ShowReferenceFields = _controller.ShowReference;
            }

            if (FormulaConcentrateCompositionControl is not null)
            {
                FormulaConcentrateCompositionControl.ShowReferenceFields = _controller.ShowReference;
            }
        }
    }

    /// <summary>
    /// Collects ingredient rows that have no price and would trigger a missing-price question. A
    /// row qualifies when its parent formula is not a clone and not a product with historical
    /// price, its constraint chain is in use up to the top, it has a pricelist id, it is not a
    /// product-only material, and the setting for its parent type (recipe or ration) asks for
    /// missing prices.
    /// </summary>
    public List<CompositionRow> GetUsedIngredientsWithoutPrice(ApplicationSettings applicationSettings)
    {
        // Sub-formulas with a non-zero CloneFromId count as clones, and rows belonging to them are
        // skipped.
        var clones = new HashSet<NorrorelTypedId>(((Formula)Entity).IncludedSubFormulas.Where(x => x.CloneFromId != 0).Select(x => x.GetTypedId()));

        if (IsConcentrateView)
        {
            // In the concentrate view, products with a historical price are gathered from both
            // grids, so such a product found in either grid excludes its ingredient rows from
            // both.
            var productsWithHistoricalPrice = FormulaBasisCompositionControl.Composition.Where(x => x.IsProduct && x.Material.HasHistoricalPrice).Select(x => x.MaterialTypedId).ToHashSet();

            productsWithHistoricalPrice.AddRange(FormulaConcentrateCompositionControl.Composition.Where(x => x.IsProduct && x.Material.HasHistoricalPrice).Select(x => x.MaterialTypedId).ToHashSet());

            // ToDictionary requires every HierarchicalKey in a grid to be unique, and
            // IsHierarchicalKeyRetained looks parents up in this map.
            var compositionRowsByHierarchicalKey = FormulaBasisCompositionControl.Composition.ToDictionary(x => x.HierarchicalKey);

            // Because && binds tighter than ||, the final test reads as (recipe parent and recipe
            // setting) or (ration parent and ration setting). For example, a ration row with
            // RationNoIngredientPriceAsk false is never returned, even without a price.
            var missingPrices = FormulaBasisCompositionControl.Composition
                                                         .Where(compositionRow => 
                                                                    !clones.Contains(compositionRow.ParentFormulaTypedId) &&
                                                                     compositionRow.IsIngredient &&
                                                                     FormulaCompositionViewModel<TFormula>.IsHierarchicalKeyRetained(compositionRow, compositionRowsByHierarchicalKey) &&
                                                                    !productsWithHistoricalPrice.Contains(compositionRow.ParentFormulaTypedId) &&
                                                                    !compositionRow.CompositionValue.HasPrice &&
                                                                    (compositionRow.IngredientPricelistId.HasValue && !compositionRow.IsProductOnlyMaterial &&
                                                                    (compositionRow.ParentFormulaTypedId.IsRecipeBase() && applicationSettings.RecipeNoIngredientPriceAsk ||
                                                                     compositionRow.ParentFormulaTypedId.IsRation() && applicationSettings.RationNoIngredientPriceAsk))).ToList();

            var compositionRowsByHierarchicalKeyConcentrate = FormulaConcentrateCompositionControl.Composition.ToDictionary(x => x.HierarchicalKey);

            var missingPricesConcentrate = FormulaConcentrateCompositionControl.Composition
                                                                         .Where(compositionRow =>
                                                                                    !clones.Contains(compositionRow.ParentFormulaTypedId) &&
                                                                                    compositionRow.IsIngredient &&
                                                                                    FormulaCompositionViewModel<TFormula>.IsHierarchicalKeyRetained(compositionRow, compositionRowsByHierarchicalKeyConcentrate) &&
                                                                                    !productsWithHistoricalPrice.Contains(compositionRow.ParentFormulaTypedId) &&
                                                                                    !compositionRow.CompositionValue.HasPrice &&
                                                                                    (compositionRow.IngredientPricelistId.HasValue && !compositionRow.IsProductOnlyMaterial &&
                                                                                    (compositionRow.ParentFormulaTypedId.IsRecipeBase() && applicationSettings.RecipeNoIngredientPriceAsk ||
                                                                                     compositionRow.ParentFormulaTypedId.IsRation() && applicationSettings.RationNoIngredientPriceAsk))).ToList();

            // The result lists basis rows first, then concentrate rows. Empty grids give an empty
            // list.
            missingPrices.AddRange(missingPricesConcentrate);

            return missingPrices;
        }
        else
        {
            // In the total view a single grid supplies the historical-price products, the key map
            // and the candidate rows.
            var productsWithHistoricalPrice = FormulaTotalCompositionControl.Composition.Where(x => x.IsProduct && x.Material.HasHistoricalPrice).Select(x => x.MaterialTypedId).ToHashSet();

            var compositionRowsByHierarchicalKey = FormulaTotalCompositionControl.Composition.ToDictionary(x => x.HierarchicalKey);

            return FormulaTotalCompositionControl.Composition
                                                 .Where(compositionRow =>
                                                                !clones.Contains(compositionRow.ParentFormulaTypedId) &&
                                                                 compositionRow.IsIngredient &&
                                                                FormulaCompositionViewModel<TFormula>.IsHierarchicalKeyRetained(compositionRow, compositionRowsByHierarchicalKey) &&
                                                                !productsWithHistoricalPrice.Contains(compositionRow.ParentFormulaTypedId) &&
                                                                !compositionRow.CompositionValue.HasPrice &&
                                                                (compositionRow.IngredientPricelistId.HasValue && !compositionRow.IsProductOnlyMaterial &&
                                                                 (compositionRow.ParentFormulaTypedId.IsRecipeBase() && applicationSettings.RecipeNoIngredientPriceAsk ||
                                                                  compositionRow.ParentFormulaTypedId.IsRation() && applicationSettings.RationNoIngredientPriceAsk))).ToList();
        }
    }

    /// <summary>
    /// Rebuilds every composition control that exists, whatever the current view.
    /// </summary>
    public void RefreshComposition()
    {
        FormulaTotalCompositionControl?.BuildComposition();

        FormulaBasisCompositionControl?.BuildComposition();
        FormulaConcentrateCompositionControl?.BuildComposition();
    }

    /// <summary>
    /// Expects the controls of the current view to exist, because neither branch checks them for
    /// null.
    /// </summary>
    internal async Task BuildCompositionGridContext()
    {
        if (!IsConcentrateView)
        {
            await FormulaTotalCompositionControl.BuildCompositionGridContext();
        }
        else
        {
            await FormulaBasisCompositionControl.BuildCompositionGridContext();
            await FormulaConcentrateCompositionControl.BuildCompositionGridContext();
        }
    }

    /// <summary>
    /// Sets up the controls for the current view. The total view clears any basis and concentrate
    /// controls, and the concentrate view clears the total control. The cleared controls are kept,
    /// so they are reused if the view switches back.
    /// </summary>
    private async Task InitializeComposition()
    {
        if (!IsConcentrateView)
        {
            FormulaBasisCompositionControl?.Clear(true);
            FormulaConcentrateCompositionControl?.Clear(true);

            await InitializeTotalComposition();

            // The overruled caption wins. Otherwise the caption names the concentrate recipe when
            // the formula has one.
            FormulaTotalCompositionControl.CompositionToken = OverruledCompositionToken ?? ((Entity as Formula)?.ConcentrateRecipeId is not null ? NorrorelTranslateToken.FromText($"{BestmixToken.UiLabel_Composition.TokenTranslatedValue} ({(Entity as Formula)?.ConcentrateRecipe?.DisplayValue})") : BestmixToken.UiLabel_Composition);
        }
        else
        {
            FormulaTotalCompositionControl?.Clear(true);

            // Each control of the pair receives a callback that rebuilds its partner: the basis
            // control gets BuildForConcentrate and the concentrate control gets BuildForBasis.
            FormulaBasisCompositionControl = await CreateAndInitializeAndBuildCompositionControl(FormulaBasisCompositionControl, BestmixFormulaCompositionView.Concentrate.Name, false, BuildForConcentrate, FormulaCompositionControlAutomationIdPart.Basis);
            FormulaBasisCompositionControl.MaterialCompositionChanged += OnMaterialCompositionChanged;
            FormulaBasisCompositionControl.CompositionToken = OverruledCompositionToken ?? BestmixToken.UiLabel_Basis;

            FormulaConcentrateCompositionControl = await CreateAndInitializeAndBuildCompositionControl(FormulaConcentrateCompositionControl, BestmixFormulaCompositionView.Concentrate.Name, true, BuildForBasis, FormulaCompositionControlAutomationIdPart.Concentrate);
            FormulaConcentrateCompositionControl.MaterialCompositionChanged += OnMaterialCompositionChanged;

            // The recipe-versions application setting decides whether the concentrate recipe name
            // in the caption includes its version.
            var concentrateRecipeName = new ApplicationSettings(ClientContext).UseRecipeVersions ? (Entity as Formula)?.ConcentrateRecipe?.DisplayValue : (Entity as Formula)?.ConcentrateRecipe?.DisplayValueWithoutVersion;

            FormulaConcentrateCompositionControl.CompositionToken = OverruledCompositionToken ?? ((Entity as Formula)?.ConcentrateRecipeId is not null ? NorrorelTranslateToken.FromText($"{BestmixToken.UiLabel_Concentrate.TokenTranslatedValue} ({concentrateRecipeName})") : BestmixToken.UiLabel_Concentrate);
        }

        // The local functions below read the fields when they run, not when they are captured, so
        // they see the controls assigned above.
        return;

        async Task BuildForConcentrate()
        {
            await FormulaConcentrateCompositionControl.BuildComposition();
        }

        async Task BuildForBasis()
        {
            await FormulaBasisCompositionControl.BuildComposition();
        }
    }

    /// <summary>
    /// Creates or reuses the total control, builds it, subscribes to its change event and applies
    /// the current reference flag.
    /// </summary>
    public async Task InitializeTotalComposition()
    {
        FormulaTotalCompositionControl = await CreateAndInitializeAndBuildCompositionControl(FormulaTotalCompositionControl, BestmixFormulaCompositionView.TMR.Name, false, null, FormulaCompositionControlAutomationIdPart.Total);
        FormulaTotalCompositionControl.MaterialCompositionChanged += OnMaterialCompositionChanged;
        ShowReferenceComposition();
    }

    /// <summary>
    /// Reuses the passed control when one exists and creates it only when it is null. In both cases
    /// the composition is rebuilt before the control is returned.
    /// </summary>
    private async Task<FormulaCompositionControlViewModel<TFormula>> CreateAndInitializeAndBuildCompositionControl(FormulaCompositionControlViewModel<TFormula> compositionControl, string compositionViewName, bool isConcentrate, Func<Task> buildOtherComposition, FormulaCompositionControlAutomationIdPart automationIdPart)
    {
        compositionControl ??= await CreateAndInitializeCompositionControl(compositionViewName, isConcentrate, buildOtherComposition, automationIdPart);

        await compositionControl.BuildComposition();

        return compositionControl;
    }

    /// <summary>
    /// Builds a new control from the template's composition grid settings and the shared helpers,
    /// then initializes it. The parent conductor must be set before Initialize.
    /// </summary>
    private async Task<FormulaCompositionControlViewModel<TFormula>> CreateAndInitializeCompositionControl(string compositionViewName, bool isConcentrate, Func<Task> buildOtherComposition, FormulaCompositionControlAutomationIdPart automationIdPart)
    {
        var compositionGridSettings = TemplateSettingsHelper.GetCompositionGridSettings<FormulaCompositionGridFieldKey>(FormulaRelatedTemplate.CompositionGridSettings);

        var compositionControl = new FormulaCompositionControlViewModel<TFormula>(
                                 _controller,
                                 _sharedFormula,
                                 isConcentrate,
                                 _formulaOpenedFrom,
                                 compositionGridSettings,
                                 _newlyAddedMaterialTypedIds,
                                 _ownMaterialsHelper,
                                 _recipeSwingHelper,
                                 automationIdPart)
                                .WithFunctionPermissions(CreatePermissionsDelagateDictionary());

        compositionControl.SetParentConductor(this);

        // When the user picks another view name inside the control, the new name is stored and
        // InitializeComposition runs again, switching between the total grid and the basis and
        // concentrate pair.
        await compositionControl.Initialize(buildOtherComposition, compositionViewName, async newValue =>
                                {
                                    CompositionViewName = newValue;
                                    await InitializeComposition();
                                }, null, IngredientIdsAssignedToSite);

        return compositionControl;
    }

    /// <summary>
    /// Passes the original sender on, so subscribers can tell which grid changed.
    /// </summary>
    public void OnMaterialCompositionChanged(object sender, EventArgs args)
    {
        MaterialCompositionChanged?.Invoke(sender, args);
    }

    /// <summary>
    /// Builds a fresh dictionary on every call. Each entry is a lambda over a subclass flag; the
    /// root min-max flag is stored under the HasFunctionColumnRootMinMax name.
    /// </summary>
    private Dictionary<FunctionPermissionDelegateName, Func<bool>> CreatePermissionsDelagateDictionary()
    {
        return new Dictionary<FunctionPermissionDelegateName, Func<bool>>
        {
            { FunctionPermissionDelegateName.HasFunctionMakeAllAvailable, () => HasFunctionMakeAllAvailable },
            { FunctionPermissionDelegateName.HasFunctionMakeMaterialAvailable, () => HasFunctionMakeMaterialAvailable },
            { FunctionPermissionDelegateName.HasFunctionMakeMaterialUnAvailable, () => HasFunctionMakeMaterialUnAvailable },
            { FunctionPermissionDelegateName.HasFunctionNutrientControl, () => HasFunctionNutrientControl },
            { FunctionPermissionDelegateName.HasFunctionEnzymeEvaluation, () => HasFunctionEnzymeEvaluation },
            { FunctionPermissionDelegateName.HasFunctionCreateNewRecipe, () => HasFunctionCreateNewRecipe },
            { FunctionPermissionDelegateName.HasFunctionCreateCustomerSpecificSubRecipe, () => HasFunctionCreateCustomerSpecificSubRecipe },
            { FunctionPermissionDelegateName.HasFunctionUpdateRecipe, () => HasFunctionUpdateRecipe },
            { FunctionPermissionDelegateName.HasFunctionMergeToNewSubRecipe, () => HasFunctionMergeToNewSubRecipe },
            { FunctionPermissionDelegateName.HasFunctionMergeToCustomerSpecificSubRecipe, () => HasFunctionMergeToCustomerSpecificSubRecipe },
            { FunctionPermissionDelegateName.HasFunctionMergeToExistingSubRecipe, () => HasFunctionMergeToExistingSubRecipe },
            { FunctionPermissionDelegateName.HasFunctionEditMaterial, () => HasFunctionEditMaterial },
            { FunctionPermissionDelegateName.HasFunctionEditIngredientOverlay, () => HasFunctionEditIngredientOverlay },
            { FunctionPermissionDelegateName.HasFunctionReplaceByIngredient, () => HasFunctionReplaceByIngredient },
            { FunctionPermissionDelegateName.HasFunctionReplaceByRecipe, () => HasFunctionReplaceByRecipe },
            { FunctionPermissionDelegateName.HasFunctionCopyAndAddSubRecipe, () => HasFunctionCopyAndAddSubRecipe },
            { FunctionPermissionDelegateName.HasFunctionCopyAndReplaceSubRecipe, () => HasFunctionCopyAndReplaceSubRecipe },
            { FunctionPermissionDelegateName.HasFunctionRemoveMaterial, () => HasFunctionRemoveMaterial },
            { FunctionPermissionDelegateName.HasFunctionManageLowerAndUpperLimits, () => HasFunctionManageLowerAndUpperLimits },
            { FunctionPermissionDelegateName.HasFunctionShowPrices, () => HasFunctionShowPrices },
            { FunctionPermissionDelegateName.HasFunctionAddMaterialsProportionally, () => HasFunctionAddMaterialsProportionally },
            { FunctionPermissionDelegateName.HasFunctionRemoveMaterialsProportionally, () => HasFunctionRemoveMaterialsProportionally },
            { FunctionPermissionDelegateName.HasFunctionOptionRootOptimization, () => HasFunctionOptionRootOptimization },
            { FunctionPermissionDelegateName.HasFunctionColumnRootMinMax, () => HasFunctionManageRootMinMax },
        };
    }

    /// <summary>
    /// Builds the composition of the current view's controls and, when asked, rebuilds each grid's
    /// layout context after the data. In the total view with no total control, it falls through to
    /// whichever basis and concentrate controls exist.
    /// </summary>
    public async Task BuildComposition(bool rebuildGrid = false)
    {
        if (!IsConcentrateView && FormulaTotalCompositionControl is not null)
        {
            await FormulaTotalCompositionControl.BuildComposition();

            if (rebuildGrid)
            {
                await FormulaTotalCompositionControl.BuildCompositionGridContext();
            }
        }
        else
        {
            if (FormulaBasisCompositionControl is not null)
            {
                await FormulaBasisCompositionControl.BuildComposition();

                if (rebuildGrid)
                {
                    await FormulaBasisCompositionControl.BuildCompositionGridContext();
                }
            }

            if (FormulaConcentrateCompositionControl is not null)
            {
                await FormulaConcentrateCompositionControl.BuildComposition();

                if (rebuildGrid)
                {
                    await FormulaConcentrateCompositionControl.BuildCompositionGridContext();
                }
            }
        }
    }

    /// <summary>
    /// Returns null by default, meaning no standard cost is computed. Subclasses may override it.
    /// </summary>
    public virtual Task<double?> CalculateVisualStdCostPerUnit(double visualCostPerUnit, int mainRecipeId)
    {
        return Task.FromResult<double?>(null);
    }

    /// <summary>
    /// Sends the changed-sub-recipe mark to the controls of the current view, with the same
    /// fallback to the basis and concentrate pair as BuildComposition.
    /// </summary>
    public void SetSubRecipeIsChanged()
    {
        if (!IsConcentrateView && FormulaTotalCompositionControl is not null)
        {
            FormulaTotalCompositionControl.SetSubRecipeIsChanged();
        }
        else
        {
            if (FormulaBasisCompositionControl is not null)
            {
                FormulaBasisCompositionControl.SetSubRecipeIsChanged();
            }

            if (FormulaConcentrateCompositionControl is not null)
            {
                FormulaConcentrateCompositionControl.SetSubRecipeIsChanged();
            }
        }
    }

    /// <summary>
    /// Passes the set of sub-optimal formula ids to the controls that show the current view.
    /// </summary>
    public void RefreshSubOptimalFormulas(HashSet<NorrorelTypedId> subOptimalFormulas)
    {
        if (!IsConcentrateView && FormulaTotalCompositionControl is not null)
        {
            FormulaTotalCompositionControl.RefreshSubOptimalFormulas(subOptimalFormulas);
        }
        else
        {
            FormulaBasisCompositionControl?.RefreshSubOptimalFormulas(subOptimalFormulas);
            FormulaConcentrateCompositionControl?.RefreshSubOptimalFormulas(subOptimalFormulas);
        }
    }

    /// <summary>
    /// Refreshes row images in the current view's controls, skipping any that are null.
    /// </summary>
    public void RefreshImages()
    {
        if (!IsConcentrateView && FormulaTotalCompositionControl is not null)
        {
            FormulaTotalCompositionControl.RefreshImages();
        }
        else
        {
            if (FormulaBasisCompositionControl is not null)
            {
                FormulaBasisCompositionControl.RefreshImages();
            }

            if (FormulaConcentrateCompositionControl is not null)
            {
                FormulaConcentrateCompositionControl.RefreshImages();
            }
        }
    }
    
    /// <summary>
    /// Returns null when there is no own-materials helper or it records no changes; otherwise it
    /// returns the material ids with their selected flags.
    /// </summary>
    public List<(int materialId, bool isSelected)> GetCustomerOwnMaterialValuesWithIdsWhenChanged()
    {
        if (_ownMaterialsHelper?.HasChanges != true)
        {
            return null;
        }

        return _ownMaterialsHelper?.GetCustomerOwnMaterialValuesWithIds();
    }

    /// <summary>
    /// Works only in the concentrate view. An own-material change in one grid updates the linked
    /// rows in the other: a change from the concentrate grid updates the basis grid, and the
    /// reverse.
    /// </summary>
    public void RefreshConcentrateCompositionForOwnMaterials(string compositionViewName, bool isConcentrate, CompositionRow updatedRow)
    {
        if (compositionViewName != BestmixFormulaCompositionView.Concentrate.Name) // Not concentrate view
        {
            return;
        }

        if (isConcentrate)
        {
            FormulaBasisCompositionControl?.UpdateOwnMaterialLinkedRows(updatedRow);
        }
        else
        {
            FormulaConcentrateCompositionControl?.UpdateOwnMaterialLinkedRows(updatedRow);
        }
    }

    /// <summary>
    /// Same partner rule as for own materials: the grid that did not raise the change is rebuilt,
    /// and the optional list of added material ids is passed along.
    /// </summary>
    public void RefreshConcentrateComposition(string compositionViewName, bool isConcentrate, List<NorrorelTypedId> addedMaterialTypedIds = null)
    {
        if (compositionViewName != BestmixFormulaCompositionView.Concentrate.Name) // Not concentrate view
        {
            return;
        }

        if (isConcentrate)
        {
            FormulaBasisCompositionControl?.BuildComposition(addedMaterialTypedIds);
        }
        else
        {
            FormulaConcentrateCompositionControl?.BuildComposition(addedMaterialTypedIds);
        }
    }

    /// <summary>
    /// Null when there is no analysis control or it has no nutrient selection table.
    /// </summary>
    public int? GetNutrientSelectionTableId()
    {
        return FormulaAnalysisControl?.NutrientSelectionTable?.Id;
    }

    /// <summary>
    /// Without an analysis control, the nutrient ids are still loaded through the helper, and the
    /// result is discarded here.
    /// </summary>
    public async Task ApplyNutrientSelection()
    {
        if (FormulaAnalysisControl != null)
        {
            await FormulaAnalysisControl.ApplyNutrientSelection();
        }
        else
        {
            await NutrientSelectionTableHelper.GetAllSequencedNutrientIds(false);
        }
    }

    public void RebindAnalysis()
    {
        FormulaAnalysisControl?.RebindAnalysis();
    }

    public void SetSubOptimalOption(bool available)
    {
        if (FormulaAnalysisControl is not null)
        {
            FormulaAnalysisControl.ShowSubOptimal = available;
        }
    }

    public async Task RefreshNutritionalInfoCharts()
    {
        if (FormulaAnalysisControl is not null)
        {
            await FormulaAnalysisControl.RefreshNutritionalInfoCharts();
        }
    }

    /// <summary>
    /// Clears the newly-added marker in all three controls, whatever the current view, because
    /// hidden controls may still hold marked rows.
    /// </summary>
    public void RemoveIconForNewlyAddedMaterials()
    {
        if (FormulaBasisCompositionControl is not null)
        {
            FormulaBasisCompositionControl.ResetNewStateForNewlyAddedMaterials();
        }

        if (FormulaConcentrateCompositionControl is not null)
        {
            FormulaConcentrateCompositionControl.ResetNewStateForNewlyAddedMaterials();
        }

        if (FormulaTotalCompositionControl is not null)
        {
            FormulaTotalCompositionControl.ResetNewStateForNewlyAddedMaterials();
        }
    }

    /// <summary>
    /// Only the total control receives the optimization type; basis and concentrate controls are
    /// left unchanged.
    /// </summary>
    public void SetSolverModelOptimizationType(OptimizationType solverModelOptimizationType)
    {
        if (FormulaTotalCompositionControl is not null)
        {
            FormulaTotalCompositionControl.SetSolverModelOptimizationType(solverModelOptimizationType);
        }
    }

    /// <summary>
    /// Only the total control recalculates its balance after the feeding sheet changes.
    /// </summary>
    public void OnFeedingSheetBalanceChanged()
    {
        FormulaTotalCompositionControl?.UpdateBalance();
    }

    /// <summary>
    /// Detaches from every composition control still held, so they no longer call back into this
    /// view model after cleanup.
    /// </summary>
    protected override Task OnCleanup()
    {
        if (FormulaBasisCompositionControl is not null)
        {
            FormulaBasisCompositionControl.MaterialCompositionChanged -= OnMaterialCompositionChanged;
        }
        if (FormulaConcentrateCompositionControl is not null)
        {
            FormulaConcentrateCompositionControl.MaterialCompositionChanged -= OnMaterialCompositionChanged;
        }
        if (FormulaTotalCompositionControl is not null)
        {
            FormulaTotalCompositionControl.MaterialCompositionChanged -= OnMaterialCompositionChanged;
        }

        return base.OnCleanup();
    }


    /// <summary>
    /// A row is retained when its own constraint is in use and, unless it is top level, its parent
    /// is retained too, recursively. Example: a third-level row is kept only if all three rows on
    /// its path have Use true. Every parent key must be in the map, or the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    private static bool IsHierarchicalKeyRetained(CompositionRow compositionRow, Dictionary<string, CompositionRow> compositionRowsByHierarchicalKey)
    {
        return (compositionRow.MaterialConstraint?.Use ?? false) && (compositionRow.IsTopLevel || IsHierarchicalKeyRetained(compositionRowsByHierarchicalKey[compositionRow.ParentHierarchicalKey], compositionRowsByHierarchicalKey));
    }
}

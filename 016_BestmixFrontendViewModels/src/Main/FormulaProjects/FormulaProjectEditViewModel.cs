/*
 * Runs the edit screen of a formula project: on open it takes entity locks, loads the project
 * template and formula templates, initializes the shared FormulaProjectEditController, and adds or
 * removes tab parts according to the visibility flags. Buttons and change callbacks send work to
 * server functions through ExecuteFunction (equations, price calculation, optimization, working
 * copies), then tell the existing parts to refresh. Save reruns pending equations, asks the user
 * or follows user settings about keeping constraints and prices, and resets constraints from
 * snapshots when they are not kept. Later formula loads await the lock task started at open, so
 * locking of the main formulas finishes first.
 */
using ParameterEditPermissions = Bestmix.Frontend.ViewModels.Common.ParametersFromTemplateViewModel.ParameterEditPermissions;
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Norrorel.Framework.WorkingCopies;
using Bestmix.Business.Validators.Common;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Projects;
using Bestmix.Domain.Dtos.Projects.Dialogs;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.FormulaProjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;
using Newtonsoft.Json;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Enums;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Frontend.ViewModels.Dialogs;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects;

/// <summary>
/// Abstract base for the concrete project editors. Subclasses fix the generic types, supply the tab
/// factories, visibility flags and HasFunction switches, and implement the validator, report,
/// export, user-setting and default-tab hooks that this class calls at fixed points of the open,
/// button and save flows.
/// </summary>
public abstract class
    FormulaProjectEditViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula>
    : EditViewModelBase<TFormulaProject>, IFormulaProjectEditViewModel where TFormulaProject : FormulaProject, new()
    where TFormulaProjectTemplate : FormulaProjectTemplate, new()
    where TFormula : Formula, new()
    where TFormulaTemplate : DomainObject, IHasParameterSelectionValues, IHasExtraInformationValues,
    IHasNutrientSelectionTableSelection, new()
    where TListFormula : class, IListFormula, new()
{
    #region Fields

    /// <summary>
    /// Created once in the constructor and initialized with template, entity, user settings and
    /// working data set in OnAfterEntityOpened; it carries the lock strategy, a view-mode flag and
    /// the user template keys.
    /// </summary>
    private FormulaProjectEditController _controller;
    /// <summary>
    /// Rebuilt on every CheckEntityChanges run; Save reads its SaveConstraints answer afterwards,
    /// and IsSaveDialogNeeded reads the two user settings stored on it.
    /// </summary>
    private FormulaProjectSaveDialogArg _formulaProjectSaveDialogArg;
    private IFormulaProjectGeneralViewModel _formulaProjectGeneralViewModel;
    private IFormulaProjectParameterViewModel<TFormulaProject> _formulaProjectParameterViewModel;
    private IFormulaProjectFormulasViewModel _formulaProjectFormulasViewModel;
    private IFormulaProjectMaterialsViewModel _formulaProjectMaterialsViewModel;
    private IFormulaProjectNutrientsViewModel _formulaProjectNutrientsViewModel;
    private IFormulaProjectParametersOverviewViewModel _formulaProjectParametersOverviewViewModel;
    private IFormulaProjectSideBySideViewModel _formulaProjectSideBySideViewModel;
    private FormulaProjectExtraInformationViewModel<TFormulaProject> _extraInformationViewModel;
    /// <summary>
    /// All formula template list objects of the TFormulaTemplate domain type, loaded during open.
    /// </summary>
    private IList<IListFormulaTemplate> _allTemplates;
    private TFormulaProjectTemplate _projectTemplate;
    /// <summary>
    /// Created in OnAfterEntityOpened after locking and before the base open; its DataLanguageId is
    /// used when validating template parameters for the initial tab.
    /// </summary>
    private WorkingDataSet _wds;
    private bool _sideBySideAllowed;
    /// <summary>
    /// Both flags start true and are copied into the optimize argument in Optimize.
    /// </summary>
    private bool _automaticRunEvaluationEquation = true;
    private bool _automaticRunFinancialEquation = true;
    /// <summary>
    /// Starts false; while false, CanAutomaticRunEquationInRationProject is false, so none of the
    /// change handlers rerun the project equation automatically.
    /// </summary>
    private bool _automaticRunEquation;
    /// <summary>
    /// Holds the open result-parameters window, or null; its close callback resets this field so
    /// the next ShowResultParameters builds a new window.
    /// </summary>
    private FormulaProjectResultParametersViewModel<TFormulaProject> _resultParametersWindow;
    /// <summary>
    /// Set by OnInputParameterValueChanged; Save reruns the project equation when it is set and
    /// clears it afterwards.
    /// </summary>
    private bool _inputParameterValueChanged;
    /// <summary>
    /// One lock helper shared by the lock strategy created in the constructor and by Optimize,
    /// which asks it for the acquired lock group id.
    /// </summary>
    private EntityLockHelper _entityLockHelper;
    /// <summary>
    /// True only while SaveAndClose runs on an editable view, letting CanClose skip its base
    /// checks.
    /// </summary>
    private bool _isSaveAndClose;
    /// <summary>
    /// Task of the initial lock attempt; kept so that GetFormula, CreateWorkingCopiesIfNeeded and
    /// late lock attempts can await it before touching working copies.
    /// </summary>
    private Task _tryGetLocksInProjectForMainFormulasTask;
    private ListSite _selectedSiteForFilter;
    /// <summary>
    /// Initial tooltip names the global site filter; SiteFilterUpdated replaces it with the chosen
    /// site's description.
    /// </summary>
    private NorrorelTranslateToken _siteFilterToken =
        BestmixToken.Button_SiteFilter.WithTooltipParams(BestmixToken.UILabel_ProjectSiteFilterGlobal
            .TokenTranslatedValue);
    /// <summary>
    /// Cleared when a material price changes and set again after a price calculation, a successful
    /// optimize run or the end of opening; ShouldUpdatePricesOnExecuteEquation depends on it.
    /// </summary>
    private bool _havePricesBeenUpdated;
    /// <summary>
    /// Read when the materials part is constructed, so a later change does not reach an already
    /// created part.
    /// </summary>
    private bool _hasRefreshMaterialsButton = true;
    /// <summary>
    /// Snapshot of formula constraint values that CheckEntityChanges uses to reset constraints when
    /// they are not kept; GetFormula and RegisterSubWorkingCopies add loaded formulas to it.
    /// </summary>
    private FormulaProjectFormulasDatabaseValues _backup;
    /// <summary>
    /// Progress fields bound to the optimize progress display; percentage and info are read by the
    /// ProgressNotificationHandler created in Optimize.
    /// </summary>
    private double _optimizeProgressPercentage;
    private string _optimizeProgressInfo;
    private string _optimizeProgressTaskId;
    private bool _showOptimizeProgress;

    #endregion

    #region Abstracts & Constructor

    /// <summary>
    /// Factories for the subclass-specific tabs; AddFormulaProjectEditViewModelParts calls them
    /// only when the matching part is visible and not yet created.
    /// </summary>
    protected abstract IFormulaProjectParameterViewModel<TFormulaProject> GetFormulaProjectParameterViewModel();
    protected abstract IFormulaProjectFormulasViewModel GetFormulaProjectFormulasViewModel();
    protected abstract IFormulaProjectNutrientsViewModel GetFormulaProjectNutrientsViewModel();
    protected abstract IFormulaProjectSideBySideViewModel GetFormulaProjectSideBySideViewModel();

    /// <summary>
    /// These flags decide which tab parts exist; the ProjectTemplate setter raises change
    /// notifications for all six.
    /// </summary>
    public abstract bool IsParametersVisible { get; }
    public abstract bool IsFormulasVisible { get; }
    public abstract bool IsMaterialsVisible { get; }
    public abstract bool IsNutrientsVisible { get; }
    public abstract bool IsOverviewVisible { get; }
    public abstract bool IsSideBySideVisible { get; }

    public abstract NorrorelImage ExportFormulaProjectImage { get; }
    public abstract NorrorelTranslateToken ExportFormulaProjectToken { get; }

    /// <summary>
    /// Function switches queried when the button bar is built and inside actions such as Optimize;
    /// several are further gated there by licensed features.
    /// </summary>
    protected abstract bool HasFunctionOptimize { get; }
    protected abstract bool HasFunctionProjectEquation { get; }
    protected abstract bool HasFunctionItemReport { get; }
    public abstract bool HasFunctionCustomerValues { get; }
    protected abstract bool HasFunctionEvaluationParametrics { get; }
    protected abstract bool HasFunctionFormulaRequirementsEquation { get; }
    protected abstract bool HasFunctionFormulaEvaluationEquation { get; }
    protected abstract bool HasFunctionFormulaFinancialEquation { get; }
    protected abstract bool HasFunctionShowResultParameters { get; }
    protected abstract bool HasFunctionSiteFilter { get; }
    protected abstract bool HasFunctionFormulaProjectExport { get; }
    protected abstract bool HasFunctionManageResultParameterValues { get; }
    protected abstract bool HasFunctionManageResultParameterTargets { get; }
    protected abstract bool HasFunctionManageResultParameterMinMax { get; }

    /// <summary>
    /// The lock helper must exist before the lock strategy wraps it, and the strategy before the
    /// controller receives it; the controller gets this view model in two roles plus a push-pull
    /// cache helper built from the shared business services.
    /// </summary>
    protected FormulaProjectEditViewModel(NorrorelUserSettingCategory userSettingCategory)
    {
        _entityLockHelper = new EntityLockHelper();

        var projectEditLockStrategy = new ProjectEditLockStrategy(_entityLockHelper);

        var formulaPushPullFrameworkCacheHelper = new FormulaPushPullFrameworkCacheHelper(SharedBusinessServices);

        Controller = new FormulaProjectEditController(this, this, userSettingCategory, projectEditLockStrategy)
        {
            FormulaPushPullFrameworkCacheHelper = formulaPushPullFrameworkCacheHelper
        };
    }

    #endregion

    #region Properties

    public FormulaProjectEditController Controller
    {
        get => _controller;
        set
        {
            if (Equals(_controller, value))
            {
                return;
            }

            _controller = value;
            OnPropertyChanged(nameof(Controller));
        }
    }

    /// <summary>
    /// Also raises IsSaveDialogNeeded, since that property reads the user settings stored on this
    /// argument.
    /// </summary>
    public FormulaProjectSaveDialogArg FormulaProjectSaveDialogArg
    {
        get => _formulaProjectSaveDialogArg;
        private set
        {
            if (Equals(_formulaProjectSaveDialogArg, value))
            {
                return;
            }

            _formulaProjectSaveDialogArg = value;
            OnPropertyChanged(nameof(IsSaveDialogNeeded));
            OnPropertyChanged(nameof(FormulaProjectSaveDialogArg));
        }
    }

    public IFormulaProjectGeneralViewModel FormulaProjectGeneralViewModel
    {
        get => _formulaProjectGeneralViewModel;
        set
        {
            if (Equals(_formulaProjectGeneralViewModel, value))
            {
                return;
            }

            _formulaProjectGeneralViewModel = value;
            OnPropertyChanged(nameof(FormulaProjectGeneralViewModel));
        }
    }

    public IFormulaProjectParameterViewModel<TFormulaProject> FormulaProjectParameterViewModel
    {
        get => _formulaProjectParameterViewModel;
        set
        {
            if (Equals(_formulaProjectParameterViewModel, value))
            {
                return;
            }

            _formulaProjectParameterViewModel = value;
            OnPropertyChanged(nameof(FormulaProjectParameterViewModel));
        }
    }

    public IFormulaProjectFormulasViewModel FormulaProjectFormulasViewModel
    {
        get => _formulaProjectFormulasViewModel;
        set
        {
            if (Equals(_formulaProjectFormulasViewModel, value))
            {
                return;
            }

            _formulaProjectFormulasViewModel = value;
            OnPropertyChanged(nameof(FormulaProjectFormulasViewModel));
        }
    }

    public IFormulaProjectMaterialsViewModel FormulaProjectMaterialsViewModel
    {
        get => _formulaProjectMaterialsViewModel;
        set
        {
            if (Equals(_formulaProjectMaterialsViewModel, value))
            {
                return;
            }

            _formulaProjectMaterialsViewModel = value;
            OnPropertyChanged(nameof(FormulaProjectMaterialsViewModel));
        }
    }

    public IFormulaProjectNutrientsViewModel FormulaProjectNutrientsViewModel
    {
        get => _formulaProjectNutrientsViewModel;
        set
        {
            if (Equals(_formulaProjectNutrientsViewModel, value))
            {
                return;
            }

            _formulaProjectNutrientsViewModel = value;
            OnPropertyChanged(nameof(FormulaProjectNutrientsViewModel));
        }
    }

    public IFormulaProjectParametersOverviewViewModel FormulaProjectParametersOverviewViewModel
    {
        get => _formulaProjectParametersOverviewViewModel;
        set
        {
            if (Equals(_formulaProjectParametersOverviewViewModel, value))
            {
                return;
            }

            _formulaProjectParametersOverviewViewModel = value;
            OnPropertyChanged(nameof(FormulaProjectParametersOverviewViewModel));
        }
    }

    public IFormulaProjectSideBySideViewModel FormulaProjectSideBySideViewModel
    {
        get => _formulaProjectSideBySideViewModel;
        set
        {
            if (Equals(_formulaProjectSideBySideViewModel, value))
            {
                return;
            }

            _formulaProjectSideBySideViewModel = value;
            OnPropertyChanged(nameof(FormulaProjectSideBySideViewModel));
        }
    }

    public FormulaProjectExtraInformationViewModel<TFormulaProject> ExtraInformationViewModel
    {
        get => _extraInformationViewModel;
        set
        {
            if (Equals(_extraInformationViewModel, value))
            {
                return;
            }

            _extraInformationViewModel = value;
            OnPropertyChanged(nameof(ExtraInformationViewModel));
        }
    }

    /// <summary>
    /// Appends the site filter suffix to the base display token; with a site described as North
    /// selected, the result is the base text followed by " - ", the translated filter label, a
    /// space and "North".
    /// </summary>
    public override NorrorelTranslateToken DisplayTokenWithEntityState =>
        	((string)base.DisplayTokenWithEntityState + SiteFilterDisplayValue).AsToken();

    /// <summary>
    /// Header detail line as markup: code and description in bold, then the customer description in
    /// italics only when CustomerId is not -1; a missing Customer object leaves an empty name
    /// inside the parentheses.
    /// </summary>
    protected override string DetailLine => string.Join(string.Empty,
        "<b>",
        Entity.Code + " - " + Entity.DescriptionOrNoDescription,
        "</b>",
        Entity.CustomerId != -1
            ? string.Join(string.Empty, "<i>",
                $" ({BestmixToken.Field_Customer.TokenTranslatedValue} {Entity.Customer?.DescriptionOrNoDescription})",
                "</i>")
            : string.Empty);

    internal IList<IListFormulaTemplate> AllTemplates
    {
        get => _allTemplates;
        set
        {
            if (Equals(_allTemplates, value))
            {
                return;
            }

            _allTemplates = value;
            OnPropertyChanged(nameof(AllTemplates));
        }
    }

    /// <summary>
    /// Besides its own change, notifies every property derived from the template: the six
    /// visibility flags and the three equation access flags.
    /// </summary>
    public TFormulaProjectTemplate ProjectTemplate
    {
        get => _projectTemplate;
        set
        {
            if (Equals(_projectTemplate, value))
            {
                return;
            }

            _projectTemplate = value;
            OnPropertyChanged(nameof(IsParametersVisible));
            OnPropertyChanged(nameof(IsFormulasVisible));
            OnPropertyChanged(nameof(IsMaterialsVisible));
            OnPropertyChanged(nameof(IsNutrientsVisible));
            OnPropertyChanged(nameof(IsOverviewVisible));
            OnPropertyChanged(nameof(IsSideBySideVisible));
            OnPropertyChanged(nameof(CanRunEquation));
            OnPropertyChanged(nameof(CanAutomaticRunEquationInRationProject));
            OnPropertyChanged(nameof(HasAccessRunProjectEquation));
            OnPropertyChanged(nameof(ProjectTemplate));
        }
    }

    /// <summary>
    /// False when no entity is loaded.
    /// </summary>
    public bool HasCustomer => Entity?.HasCustomer ?? false;

    protected WorkingDataSet Wds
    {
        get => _wds;
        set
        {
            if (Equals(_wds, value))
            {
                return;
            }

            _wds = value;
            OnPropertyChanged(nameof(Wds));
        }
    }

    /// <summary>
    /// Set from !Entity.IsLarge at open and after formulas are added or removed.
    /// </summary>
    public bool SideBySideAllowed
    {
        get => _sideBySideAllowed;
        set
        {
            if (_sideBySideAllowed == value)
            {
                return;
            }

            _sideBySideAllowed = value;
            OnPropertyChanged(nameof(SideBySideAllowed));
        }
    }

    /// <summary>
    /// Null while no entity is loaded; the ration-project checks below compare its DomainTypeName.
    /// </summary>
    protected NorrorelTypedId TemplateTypedId => Entity?.GetTemplateTypedId();

    public bool AutomaticRunEvaluationEquation
    {
        get => _automaticRunEvaluationEquation;
        set
        {
            if (_automaticRunEvaluationEquation == value)
            {
                return;
            }

            _automaticRunEvaluationEquation = value;
            OnPropertyChanged(nameof(AutomaticRunEvaluationEquation));
        }
    }

    public bool AutomaticRunFinancialEquation
    {
        get => _automaticRunFinancialEquation;
        set
        {
            if (_automaticRunFinancialEquation == value)
            {
                return;
            }

            _automaticRunFinancialEquation = value;
            OnPropertyChanged(nameof(AutomaticRunFinancialEquation));
        }
    }

    public bool AutomaticRunEquation
    {
        get => _automaticRunEquation;
        set
        {
            if (_automaticRunEquation == value)
            {
                return;
            }

            _automaticRunEquation = value;
            OnPropertyChanged(nameof(CanAutomaticRunEquationInRationProject));
            OnPropertyChanged(nameof(AutomaticRunEquation));
        }
    }

    /// <summary>
    /// Requires a template with an equation id and read access to an equation not blocked by
    /// security.
    /// </summary>
    public bool CanRunEquation => ProjectTemplate is { EquationId: not null } && HasAccessRunProjectEquation;

    /// <summary>
    /// Central gate for automatic reruns: true only for a ration project template with
    /// AutomaticRunEquation switched on and the project equation runnable; every OnAfter handler
    /// below that reruns the equation checks it first.
    /// </summary>
    public bool CanAutomaticRunEquationInRationProject =>
        TemplateTypedId.DomainTypeName == BestmixDomainType.RationProjectTemplate.Name && AutomaticRunEquation &&
        CanRunEquation;

    public ListSite SelectedSiteForFilter
    {
        get => _selectedSiteForFilter;
        set
        {
            if (Equals(_selectedSiteForFilter, value))
            {
                return;
            }

            _selectedSiteForFilter = value;
            OnPropertyChanged(nameof(SiteFilterDisplayValue));
            OnPropertyChanged(nameof(DisplayTokenWithEntityState));
            OnPropertyChanged(nameof(SelectedSiteForFilter));
        }
    }

    /// <summary>
    /// Applied as the label width of the header form in CustomizeHeaderFormContext.
    /// </summary>
    public int HeaderLabelWidth { get; } = 225;

    /// <summary>
    /// Empty when no site is selected or the global entry (id -1) is selected; otherwise " - ", the
    /// translated filter label, a space and the site description.
    /// </summary>
    public string SiteFilterDisplayValue => SelectedSiteForFilter != null
        ? SelectedSiteForFilter.Id == -1
            ? ""
            : " - " + BestmixToken.UILabel_ProjectSiteFilterOn.TokenTranslatedValue + " " +
              SelectedSiteForFilter.DescriptionOrNoDescription
        : "";

    public NorrorelTranslateToken SiteFilterToken
    {
        get => _siteFilterToken;
        set
        {
            if (Equals(_siteFilterToken, value))
            {
                return;
            }

            _siteFilterToken = value;
            OnPropertyChanged(nameof(SiteFilterToken));
        }
    }

    /// <summary>
    /// Items of the site filter drop-down; RepopulateSitesForFilter clears and refills this same
    /// collection instead of replacing it.
    /// </summary>
    public NorrorelObservableCollection<ListSite> SitesForFilter = new();

    /// <summary>
    /// Decided by the lock helper from entity, permissions and view mode; opening, closing, late
    /// formula loads and Optimize check it before any lock work.
    /// </summary>
    public bool ShouldLockEntities => EntityLockHelper.ShouldLockEntities(Entity, Permissions, IsViewMode);

    public bool HavePricesBeenUpdated
    {
        get => _havePricesBeenUpdated;
        private set
        {
            if (_havePricesBeenUpdated == value)
            {
                return;
            }

            _havePricesBeenUpdated = value;
            OnPropertyChanged(nameof(ShouldUpdatePricesOnExecuteEquation));
            OnPropertyChanged(nameof(HavePricesBeenUpdated));
        }
    }

    /// <summary>
    /// True for a ration project template whose prices are out of date; it widens equation runs
    /// from used formulas to all formulas and adds a price calculation afterwards.
    /// </summary>
    public bool ShouldUpdatePricesOnExecuteEquation =>
        TemplateTypedId.DomainTypeName == BestmixDomainType.RationProjectTemplate.Name && !HavePricesBeenUpdated;

    /// <summary>
    /// Equation feature licensed and at least one of the three formula equation functions granted;
    /// this decides whether the equation drop-down is built.
    /// </summary>
    protected bool HasFormulaEquationFunctions => Permissions.HasFeature(BestmixFeature.UseEquations) &&
                                                  (HasFunctionFormulaRequirementsEquation ||
                                                   HasFunctionFormulaEvaluationEquation ||
                                                   HasFunctionFormulaFinancialEquation);

    protected virtual bool HasRefreshMaterialsButton
    {
        get => _hasRefreshMaterialsButton;
        set
        {
            if (_hasRefreshMaterialsButton == value)
            {
                return;
            }

            _hasRefreshMaterialsButton = value;
            OnPropertyChanged(nameof(HasRefreshMaterialsButton));
        }
    }

    /// <summary>
    /// Replaced wholesale with a fresh server snapshot after a save that keeps constraints.
    /// </summary>
    public FormulaProjectFormulasDatabaseValues Backup
    {
        get => _backup;
        set
        {
            if (Equals(_backup, value))
            {
                return;
            }

            _backup = value;
            OnPropertyChanged(nameof(Backup));
        }
    }

    #endregion

    #region Work Methods

    /// <summary>
    /// Open sequence whose order matters: locks, working data set, base open, blocked recipe check,
    /// templates, controller, header settings, tab parts, extra information, initial tab, site
    /// filter, validator.
    /// </summary>
    public override async Task OnAfterEntityOpened()
    {
        // Stored before awaiting so formula loads started meanwhile can await the same task.
        _tryGetLocksInProjectForMainFormulasTask = TryGetLocksInProjectForMainFormulas();
        await _tryGetLocksInProjectForMainFormulasTask;

        // A lock conflict can close the view while locking, in which case nothing else is loaded.
        if (IsClosed)
        {
            return;
        }

        Wds = new WorkingDataSet(ClientContext);

        await base.OnAfterEntityOpened();

        // Recipe projects cannot open without the ignore-blocked permission when any formula is a
        // blocked recipe; the view then closes as an aborted open. Each formula's list object is
        // cast to ListRecipe to read its blocked flag.
        if (TemplateTypedId.DomainTypeName == BestmixDomainType.RecipeProjectTemplate.Name &&
            !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
        {
            if (Entity.Formulas.Any(x => ((ListRecipe)x.Formula).BlockedRecipe))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_CannotOpenProjectWithBlockedRecipes,
                    BestmixDomainType.RecipeProject.TranslateToken, image: MsgBoxImage.Error);
                await TryCloseAsync(abortingOpenEntity: true);
                return;
            }
        }

        SideBySideAllowed = !Entity.IsLarge;

        // Starts empty; formulas loaded or registered as working copies are added later.
        Backup = new FormulaProjectFormulasDatabaseValues();

        var templateListObjects =
            await ApiClient.GetListObjects(NorrorelDomainType.GetByType<TFormulaTemplate>().ListObjectType);
        AllTemplates = templateListObjects.Cast<IListFormulaTemplate>().ToList();

        var formulaProjectTemplateId = Entity.ProjectTemplateId;
        // Setting the template raises the visibility notifications that the part creation below
        // relies on.
        ProjectTemplate = await ApiClient.Get<TFormulaProjectTemplate>(formulaProjectTemplateId);

        // Needs the template and the working data set set above.
        Controller.Initialize(ProjectTemplate, TemplateTypedId, Entity, UserSettingsService, Wds);

        GetUserSettings();

        var settings = GetPropertySettings();

        // Template settings come from the subclass; header validity is recalculated right after
        // they are applied.
        HeaderFormContext.ApplyTemplateSettings(settings);
        HeaderFormContext.CalculateValidity(true);

        if (Entity.HasRemovedMaterials)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_FormulaProjectMaterialPermissionsMessage,
                image: MsgBoxImage.Warning);
        }

        // Creates the tab parts the visibility flags allow; placed after the template is loaded
        // and the controller initialized.
        AddFormulaProjectEditViewModelParts();

        ExtraInformationViewModel =
            new FormulaProjectExtraInformationViewModel<TFormulaProject>(
                GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_ExtraInfoVerticalFlow_Grid));

        BuildExtraInformation();

        // Picks the parameters tab or the subclass default tab; see ShowInitialTab.
        await ShowInitialTab();

        // Builds the site list and, for a single-site project, applies that site as filter.
        await RepopulateSitesForFilter();

        Validator = await CreateValidator();

        // Marks prices current at the end of opening, so a price calculation joins equation runs
        // only after a material price change.
        HavePricesBeenUpdated = true;
    }

    /// <summary>
    /// unlock is passed as false exactly when the result is GoToViewMode, so switching to view mode
    /// at open skips UnlockProject; a CloseEditView result passes true.
    /// </summary>
    private async Task TryGetLocksInProjectForMainFormulas()
    {
        if (!ShouldLockEntities)
        {
            return;
        }

        var lockResult = await Controller.ProjectEditLockStrategy.CreateLockGroupOnProjectOpened(Entity, this);

        await HandleLockResult(lockResult, lockResult != LockResultWithViewMode.GoToViewMode);
    }

    /// <summary>
    /// Started without awaiting from GetFormula; it first waits for the open-time lock task, stops
    /// if the view closed or locking does not apply, and otherwise locks the newly loaded formula
    /// and reacts to conflicts.
    /// </summary>
    private async void TryGetLocksOnFormulaLoadedInProject(Formula formula)
    {
        await _tryGetLocksInProjectForMainFormulasTask;

        if (IsClosed)
        {
            return;
        }

        if (!ShouldLockEntities)
        {
            return;
        }

        var lockResult = await Controller.ProjectEditLockStrategy.TryGetLocksOnFormulaLoadedInProject(formula, this);

        await HandleLockResult(lockResult, true);
    }

    /// <summary>
    /// Maps the strategy answer to an action; EntitiesLocked needs nothing, and any other value
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    private Task HandleLockResult(LockResultWithViewMode lockResult, bool unlock)
    {
        return lockResult switch
        {
            LockResultWithViewMode.CloseEditView => ForceClose(unlock),
            LockResultWithViewMode.GoToViewMode => GoToViewMode(unlock),
            LockResultWithViewMode.EntitiesLocked => Task.CompletedTask,
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Sets view mode on both this view model and the controller, then releases the project lock
    /// only when asked.
    /// </summary>
    private Task GoToViewMode(bool unlock)
    {
        IsViewMode = Controller.IsViewMode = true;

        if (!unlock)
        {
            return Task.CompletedTask;
        }

        return Controller.ProjectEditLockStrategy.UnlockProject();
    }

    /// <summary>
    /// Switches to view mode and sets the pending-changes prompt to Yes/No before closing;
    /// abortingOpenEntity is forwarded to TryCloseAsync.
    /// </summary>
    private async Task ForceClose(bool abortingOpenEntity = false)
    {
        IsViewMode = Controller.IsViewMode = true;

        SavePendingChangesButtons = MsgBoxButton.YesNo;
        await TryCloseAsync(abortingOpenEntity: abortingOpenEntity);
    }

    #endregion

    #region Abstract Methods

    protected abstract Task<IValidator> CreateValidator();

    protected abstract Task ShowReportWizard();

    protected abstract void GetUserSettings();

    protected abstract Task ExportFormulaProject();

    internal abstract List<NorrorelFormTemplateSetting> GetPropertySettings();

    /// <summary>
    /// Base close steps run first, then the controller's, and the project lock is released last,
    /// only when locking applies.
    /// </summary>
    public override async Task OnBeforeEntityClosed()
    {
        await base.OnBeforeEntityClosed();

        Controller.OnBeforeEntityClosed();

        if (ShouldLockEntities)
        {
            await Controller.ProjectEditLockStrategy.UnlockProject();
        }
    }

    /// <summary>
    /// If the parameters tab exists and the entity's parameter values do not satisfy the template
    /// in the data language, that tab is activated; otherwise the subclass picks its default tab.
    /// </summary>
    private async Task ShowInitialTab()
    {
        if (IsParametersVisible && !ParameterValuesValidator.AreParametersValidAccordingToTemplate(ProjectTemplate,
                Entity.ParameterValues, Wds.DataLanguageId))
        {
            await ActivateItemAsync(FormulaProjectParameterViewModel);

            return;
        }

        await ActivateDefaultTab();
    }

    protected abstract Task ActivateDefaultTab();

    /// <summary>
    /// Checks in order: a new entity counts as changed; view mode never does; changed sub working
    /// copies count only with update access; then the entire-project dirty flag; finally the base
    /// comparison.
    /// </summary>
    public override async Task<bool> HasPendingChanges()
    {
        if (Entity?.IsNew == true)
        {
            return true;
        }

        if (IsViewMode)
        {
            return false;
        }

        if (HasAccessUpdate)
        {
            if (Entity?.SubWorkingCopies.Any(x => x.HasChanges) == true)
            {
                return true;
            }
        }

        if (Entity?.ChangeManagement.FormulaProjectChanges.IsDirty(FormulaProjectChanges.EntireProject) == true)
        {
            return true;
        }

        return await base.HasPendingChanges();
    }

    /// <summary>
    /// The code field gets the formula key before the base call and the project keys after it;
    /// newly created entities get a read-only code. The folder key goes on Folder for a new entity
    /// and on Folder.DisplayValue for an existing one.
    /// </summary>
    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<TFormulaProject> formContext)
    {
        var codeField = formContext.GetField(x => x.Code);
        codeField.Key = FormFieldKeys.FormulaFormFieldKey.Code;
        if (IsNewlyCreatedEntity)
        {
            codeField.IsReadOnly = true;
        }

        formContext.LabelWidth = HeaderLabelWidth;
        await base.CustomizeHeaderFormContext(formContext);

        formContext.GetField(x => x.Code).Key = FormFieldKeys.FormulaProjectFormFieldKey.Code;
        formContext.GetField(x => x.Description).Key = FormFieldKeys.FormulaProjectFormFieldKey.Descr;
        formContext.GetField(x => x.ExtendedDescription).Key = FormFieldKeys.FormulaProjectFormFieldKey.ExtDescr;

        if (IsNewlyCreatedEntity)
        {
            formContext.GetField(x => x.Folder).Key = FormFieldKeys.FormulaProjectFormFieldKey.Folder;
        }
        else
        {
            formContext.GetField(x => x.Folder.DisplayValue).Key = FormFieldKeys.FormulaProjectFormFieldKey.Folder;
        }
    }

    /// <summary>
    /// Buttons are added only for granted functions; most actions are wrapped in
    /// CanExecuteButtonMethod, which refuses to run when any formula lacks read permission.
    /// </summary>
    public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

        // Equation-related switches also need the equation feature, parametrics needs the
        // parametrics feature as well, and export needs the export feature.
        var hasFunctionOptimize = HasFunctionOptimize;
        var hasFunctionProjectEquation = Permissions.HasFeature(BestmixFeature.UseEquations) && HasFunctionProjectEquation;
        var hasFormulaEquationFunctions = Permissions.HasFeature(BestmixFeature.UseEquations) && HasFormulaEquationFunctions;
        var hasFunctionItemReport = HasFunctionItemReport;
        var hasFunctionEvaluationParametrics = Permissions.HasFeature(BestmixFeature.UseEquations) && Permissions.HasFeature(BestmixFeature.Parametrics) && HasFunctionEvaluationParametrics;
        var hasFunctionFormulaProjectExport = Permissions.HasFeature(BestmixFeature.Export) && HasFunctionFormulaProjectExport;

        // Optimize runs on F5.
        if (hasFunctionOptimize)
        {
            buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Calculation,
                new NorrorelMenuButton(
                    BestmixToken.Button_Optimize,
                    BestmixImage.Optimize,
                    CommandBuilder.CreateAsync(() => CanExecuteButtonMethod(Optimize),
                        null, Key.F5, ModifierKeys.None, true),
                    () => HasAccessRead,
                    110));
        }

        // Project equation on Shift+F4, with HasAccessRunProjectEquation as its access check
        // instead of HasAccessRead.
        if (hasFunctionProjectEquation)
        {
            buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Calculation,
                new NorrorelMenuButton(
                    BestmixToken.Button_Calculate_ProjectEquation,
                    BestmixImage.ProjectEquation,
                    CommandBuilder.CreateAsync(() => CanExecuteButtonMethod(ExecuteProjectEquation),
                        null, Key.F4, ModifierKeys.Shift, true),
                    () => HasAccessRunProjectEquation, 160));
        }

        if (hasFormulaEquationFunctions)
        {
            // The parent entry of the equation drop-down has no command; its children run the
            // requirements, evaluation and financial equations on Shift+F1, Shift+F2 and Shift+F3,
            // each added only when its function is granted.
            var executeEquationExecuteButton =
                new NorrorelMenuButton(
                    BestmixToken.Button_Equation_Calculate,
                    BestmixImage.Equation,
                    null,
                    () => HasAccessRead,
                    170)
                {
                    Type = NorrorelMenuButton.ButtonType.Normal
                };

            if (HasFunctionFormulaRequirementsEquation)
            {
                executeEquationExecuteButton.Add(
                    new NorrorelMenuButton(
                        BestmixToken.Button_Calculate_RequirementsEquation,
                        null,
                        CommandBuilder.CreateAsync(() => CanExecuteButtonMethod(ExecuteRequirementsEquation),
                            null, Key.F1, ModifierKeys.Shift, true),
                        () => HasAccessRead));
            }

            if (HasFunctionFormulaEvaluationEquation)
            {
                executeEquationExecuteButton.Add(
                    new NorrorelMenuButton(
                        BestmixToken.Button_Calculate_EvaluationEquation,
                        null,
                        CommandBuilder.CreateAsync(() => CanExecuteButtonMethod(ExecuteEvaluationEquation),
                            null, Key.F2, ModifierKeys.Shift, true),
                        () => HasAccessRead));
            }

            if (HasFunctionFormulaFinancialEquation)
            {
                executeEquationExecuteButton.Add(
                    new NorrorelMenuButton(
                        BestmixToken.Button_Calculate_FinancialEquation,
                        null,
                        CommandBuilder.CreateAsync(() => CanExecuteButtonMethod(ExecuteFinancialEquation),
                            null, Key.F3, ModifierKeys.Shift, true),
                        () => HasAccessRead));
            }

            buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Calculation,
                executeEquationExecuteButton);
        }

        if (HasFunctionShowResultParameters)
        {
            // Ctrl+U; the command also carries Entity != null as a condition.
            var resultParametersCommand = CommandBuilder.CreateAsync(
                () => CanExecuteButtonMethod(ShowResultParameters),
                () => Entity != null,
                Key.U, ModifierKeys.Control,
                true);

            var buttonResultParameters =
                new NorrorelMenuButton(BestmixToken.Button_ResultParameters, BestmixImage.PopOutResultParameters,
                    resultParametersCommand, () => HasAccessRead, 171);

            buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Calculation,
                buttonResultParameters);
        }

        // Item report wizard on Ctrl+R.
        if (hasFunctionItemReport)
        {
            buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Report,
                new NorrorelMenuButton(
                    BestmixToken.UILabel_ItemReport,
                    BestmixImage.Report,
                    CommandBuilder.CreateAsync(() => CanExecuteButtonMethod(ShowReportWizard),
                        null, Key.R, ModifierKeys.Control, true),
                    () => HasAccessRead, 210));
        }

        // Added unconditionally but shown only while HasFunctionCustomerValues is true, and not
        // routed through the read-permission check.
        buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Misc,
            new NorrorelMenuButton(
                BestmixToken.Button_FormulaProject_LoadCustomerParameterValues,
                BestmixImage.LoadCustomerValues,
                CommandBuilder.CreateAsync(LoadCustomerParameterValues),
                () => HasAccessRead,
                61).WithDynamicIsVisible(() => HasFunctionCustomerValues));

        if (hasFunctionEvaluationParametrics)
        {
            buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Calculation,
                new NorrorelMenuButton(
                    BestmixToken.Button_EvaluationParametrics,
                    BestmixImage.EvaluationParametrics,
                    CommandBuilder.CreateAsync(() => CanExecuteButtonMethod(ShowEvaluationParametricsWizard)),
                    () => HasAccessRead,
                    180));
        }

        if (HasFunctionSiteFilter)
        {
            // Caption comes from SiteFilterToken through a delegate so the button text follows the
            // selected site; its single child lists SitesForFilter and calls SiteFilterUpdated
            // with the picked site.
            var buttonsSiteFilter =
                new NorrorelMenuButton(() => SiteFilterToken, () => BestmixImage.SiteFilter,
                    null, () => HasAccessRead, 80, BestmixToken.Button_SiteFilter.Name)
                {
                    Type = NorrorelMenuButton.ButtonType.Normal
                };

            var buttonsListSiteSelect = new NorrorelMenuButtonList(SitesForFilter, null, null,
                CommandBuilder.CreateAsync(o => SiteFilterUpdated(o)), () => true)
            {
                DisplayMemberPath = nameof(ListSite.DescriptionOrNoDescription)
            };

            buttonsSiteFilter.Items.Add(buttonsListSiteSelect);

            buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Filtering, buttonsSiteFilter);
        }

        if (hasFunctionFormulaProjectExport)
        {
            buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Export,
                new NorrorelMenuButton(
                    ExportFormulaProjectToken,
                    ExportFormulaProjectImage,
                    CommandBuilder.CreateAsync(() => CanExecuteButtonMethod(ExportFormulaProject)),
                    () => HasAccessRead,
                    230));
        }
    }

    /// <summary>
    /// A null template or equation does not block; only an equation flagged BlockedBySecurity does.
    /// </summary>
    public bool HasAccessRunProjectEquation =>
        HasAccessRead && ProjectTemplate?.Equation?.BlockedBySecurity != true;

    /// <summary>
    /// Runs the action only if every formula of the project has read permission (a project with no
    /// formulas passes); otherwise shows a message built for recipe or ration projects and returns
    /// a completed task. Any other entity type gets an empty message.
    /// </summary>
    public Task CanExecuteButtonMethod(Func<Task> buttonMethod)
    {
        if (Entity.Formulas.All(x => x.Formula.HasReadPermission))
        {
            return buttonMethod();
        }

        DialogProvider.ShowMessageBox(this,
            Entity switch
            {
                RecipeProject => BestmixToken.MsgBox_ActionCannotBeExecutedFormulasNoPermissions.WithParamsToLower(
                    BestmixDomainType.RecipeProject.TranslateToken, BestmixDomainType.Recipe.TranslateTokenPlural),
                RationProject => BestmixToken.MsgBox_ActionCannotBeExecutedFormulasNoPermissions.WithParamsToLower(
                    BestmixDomainType.RationProject.TranslateToken, BestmixDomainType.Ration.TranslateTokenPlural),
                _ => NorrorelTranslateToken.Empty
            }, image: MsgBoxImage.Exclamation);

        return Task.CompletedTask;
    }

    private async Task ShowResultParameters()
    {
        // Only one result-parameters window: an active one is brought forward instead of opening
        // another.
        if (_resultParametersWindow != null && _resultParametersWindow.IsActive)
        {
            ActivateChildWindow(_resultParametersWindow);

            return;
        }

        var inputResultParameters = await CreateInputResultParametersForDialog();
        // Built from freshly created input and result parameter data for the current entity.
        _resultParametersWindow = new FormulaProjectResultParametersViewModel<TFormulaProject>(Entity, inputResultParameters);

        _resultParametersWindow.CloseCallback = () => _resultParametersWindow = null;

        _resultParametersWindow.SetParentConductor(this);

        await DialogProvider.ShowWindow(_resultParametersWindow, false, this);
    }

    /// <summary>
    /// The input and result grid keys are each passed twice, and the min/max function switch fills
    /// both of the last two permission slots; the data is built before the window receives it.
    /// </summary>
    private async Task<InputResultParametersViewModel<TFormulaProject>> CreateInputResultParametersForDialog()
    {
        var inputResultParameters =
            new InputResultParametersViewModel<TFormulaProject>(Entity, ProjectTemplate,
                GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_InputParametersGrid),
                GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_ResultParametersGrid),
                GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_InputParametersGrid),
                GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_ResultParametersGrid), OnInputParameterValueChanged);

        var parameterEditPermissions =
            new ParameterEditPermissions(HasFunctionManageResultParameterValues,
                HasFunctionManageResultParameterTargets,
                HasFunctionManageResultParameterMinMax,
                HasFunctionManageResultParameterMinMax);

        await inputResultParameters.BuildInputResultParameters(false, false, parameterEditPermissions);

        return inputResultParameters;
    }

    /// <summary>
    /// Reconciles tab parts with the current visibility flags, so it can run again: a visible
    /// missing part is created and added, a hidden present part is removed and cleared. The general
    /// part is created once and not removed here; the parameters overview follows
    /// IsParametersVisible, the same flag as the parameters tab.
    /// </summary>
    protected void AddFormulaProjectEditViewModelParts()
    {
        if (FormulaProjectGeneralViewModel == null)
        {
            FormulaProjectGeneralViewModel =
                new FormulaProjectGeneralViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula,
                    TFormulaTemplate, TListFormula>();
            AddEditViewModelParts([FormulaProjectGeneralViewModel]);
        }

        if (IsParametersVisible && FormulaProjectParameterViewModel == null)
        {
            FormulaProjectParameterViewModel = GetFormulaProjectParameterViewModel();
            AddEditViewModelParts([FormulaProjectParameterViewModel]);
        }
        else if (!IsParametersVisible && FormulaProjectParameterViewModel != null)
        {
            RemoveEditViewModelParts([FormulaProjectParameterViewModel]);
            FormulaProjectParameterViewModel = null;
        }

        if (IsFormulasVisible && FormulaProjectFormulasViewModel == null)
        {
            FormulaProjectFormulasViewModel = GetFormulaProjectFormulasViewModel();
            AddEditViewModelParts([FormulaProjectFormulasViewModel]);
        }
        else if (!IsFormulasVisible && FormulaProjectFormulasViewModel != null)
        {
            RemoveEditViewModelParts([FormulaProjectFormulasViewModel]);
            FormulaProjectFormulasViewModel = null;
        }

        if (IsMaterialsVisible && FormulaProjectMaterialsViewModel == null)
        {
            FormulaProjectMaterialsViewModel =
                new FormulaProjectMaterialsViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula,
                    TFormulaTemplate, TListFormula>(HasRefreshMaterialsButton);
            AddEditViewModelParts([FormulaProjectMaterialsViewModel]);
        }
        else if (!IsMaterialsVisible && FormulaProjectMaterialsViewModel != null)
        {
            RemoveEditViewModelParts([FormulaProjectMaterialsViewModel]);
            FormulaProjectMaterialsViewModel = null;
        }

        if (IsNutrientsVisible && FormulaProjectNutrientsViewModel == null)
        {
            FormulaProjectNutrientsViewModel = GetFormulaProjectNutrientsViewModel();
            AddEditViewModelParts([FormulaProjectNutrientsViewModel]);
        }
        else if (!IsNutrientsVisible && FormulaProjectNutrientsViewModel != null)
        {
            RemoveEditViewModelParts([FormulaProjectNutrientsViewModel]);
            FormulaProjectNutrientsViewModel = null;
        }

        if (IsParametersVisible && FormulaProjectParametersOverviewViewModel == null)
        {
            // Receives OnAfterCalculateOverviewParameters as callback, so overview calculations
            // can trigger an automatic project equation.
            FormulaProjectParametersOverviewViewModel =
                new FormulaProjectParametersOverviewViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula,
                    TFormulaTemplate, TListFormula>(OnAfterCalculateOverviewParameters);
            AddEditViewModelParts([FormulaProjectParametersOverviewViewModel]);
        }
        else if (!IsParametersVisible && FormulaProjectParametersOverviewViewModel != null)
        {
            RemoveEditViewModelParts([FormulaProjectParametersOverviewViewModel]);
            FormulaProjectParametersOverviewViewModel = null;
        }

        AddOrRemoveSideBySide();
    }

    /// <summary>
    /// Same reconciling for the side-by-side part, also called after formulas are added or removed.
    /// </summary>
    protected void AddOrRemoveSideBySide()
    {
        if (IsSideBySideVisible && FormulaProjectSideBySideViewModel == null)
        {
            FormulaProjectSideBySideViewModel = GetFormulaProjectSideBySideViewModel();
            AddEditViewModelParts([FormulaProjectSideBySideViewModel]);
            return;
        }

        if (!IsSideBySideVisible && FormulaProjectSideBySideViewModel != null)
        {
            RemoveEditViewModelParts([FormulaProjectSideBySideViewModel]);
            FormulaProjectSideBySideViewModel = null;
        }
    }

    internal NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
    {
        return Controller.GetOrCreateUserTemplateKey(userSettingKey);
    }

    public void RefreshFormulasOnNextActivate()
    {
        FormulaProjectFormulasViewModel?.RefreshOnNextActivate();
    }

    /// <summary>
    /// Besides notifying the formulas tab, marks the formula's working copy as changed and resets
    /// its optimization status to Loaded.
    /// </summary>
    public void SetSelectedFormulaChanged(NorrorelTypedId formulaTypedId)
    {
        FormulaProjectFormulasViewModel?.SetSelectedFormulaChanged(formulaTypedId);
        SetHasChangesFormula(formulaTypedId.Id, true, true);
    }

    /// <summary>
    /// Clears the prices of all materials and refreshes the price list labels; then, for ration
    /// projects with automatic runs, reruns the equation and refreshes the four standard parts.
    /// </summary>
    public virtual async Task OnAfterPricelistChanged()
    {
        Entity.Materials.ForEach(x => { x.Prices.Clear(); });
        SetPricelistExtraInformationOnTop();

        if (CanAutomaticRunEquationInRationProject)
        {
            await RunProjectEquation();
            await OnAfterExecuteProjectEquation(FormulaProjectViewModelType.Formulas |
                                                FormulaProjectViewModelType.Materials |
                                                FormulaProjectViewModelType.Nutrients |
                                                FormulaProjectViewModelType.ParametersOverview);
        }
    }

    public void OnAfterBatchWeightChanged()
    {
        FormulaProjectFormulasViewModel?.OnAfterBatchWeightChanged();
        FormulaProjectMaterialsViewModel?.OnAfterBatchWeightChanged();
    }

    /// <summary>
    /// Adding formulas can change Entity.IsLarge, so side-by-side availability and its part are
    /// reconciled before the equation rerun and site list rebuild.
    /// </summary>
    public virtual async Task OnAfterFormulasAdded()
    {
        FormulaProjectParametersOverviewViewModel?.OnAfterFormulasAdded();
        SideBySideAllowed = !Entity.IsLarge;
        AddOrRemoveSideBySide();

        await ExecuteProjectEquationAndRepopulateSites();
    }

    /// <summary>
    /// Same steps as adding, with the removed ids passed to the overview first.
    /// </summary>
    public virtual async Task OnAfterFormulasRemoved(IEnumerable<NorrorelTypedId> formulaTypedIds)
    {
        FormulaProjectParametersOverviewViewModel?.OnAfterFormulasRemoved(formulaTypedIds);

        SideBySideAllowed = !Entity.IsLarge;
        AddOrRemoveSideBySide();

        await ExecuteProjectEquationAndRepopulateSites();
    }

    public void OnAfterFormulasDropped()
    {
        FormulaProjectParametersOverviewViewModel?.OnAfterFormulasDropped();
    }

    /// <summary>
    /// Nutrients tab is notified first, then the formula is marked changed.
    /// </summary>
    public void OnAfterSetFormulaMaterialValue(NorrorelTypedId formulaTypedId)
    {
        FormulaProjectNutrientsViewModel?.OnAfterSetFormulaMaterialValue(formulaTypedId);

        SetSelectedFormulaChanged(formulaTypedId);
    }

    public void OnAfterFloaterChanged(NorrorelTypedId formulaTypedId)
    {
        SetSelectedFormulaChanged(formulaTypedId);
    }

    public void OnAfterConstraintTypeChanged(NorrorelTypedId formulaTypedId)
    {
        FormulaProjectNutrientsViewModel?.OnAfterConstraintTypeChanged(formulaTypedId);

        SetSelectedFormulaChanged(formulaTypedId);
    }

    /// <summary>
    /// Materials and nutrients are only flagged to refresh on their next activation, not refreshed
    /// now.
    /// </summary>
    public void OnAfterFormulaEdited()
    {
        FormulaProjectMaterialsViewModel?.RefreshOnNextActivate();
        FormulaProjectNutrientsViewModel?.RefreshOnNextActivate();
    }

    /// <summary>
    /// Marks prices stale first, so a rerun that follows widens to all formulas and adds a price
    /// calculation; without an automatic rerun the flag stays false until the next equation,
    /// successful optimize or price calculation path sets it.
    /// </summary>
    public async Task OnAfterMaterialPriceChanged()
    {
        HavePricesBeenUpdated = false;
        if (CanAutomaticRunEquationInRationProject)
        {
            await RunProjectEquation();
            await OnAfterExecuteProjectEquation(FormulaProjectViewModelType.Formulas |
                                                FormulaProjectViewModelType.Materials |
                                                FormulaProjectViewModelType.Nutrients |
                                                FormulaProjectViewModelType.ParametersOverview);
        }
    }

    public virtual async Task OnAfterIngredientAdded()
    {
        if (CanAutomaticRunEquationInRationProject)
        {
            await RunProjectEquation();
            await OnAfterExecuteProjectEquation(FormulaProjectViewModelType.Formulas |
                                                FormulaProjectViewModelType.Materials |
                                                FormulaProjectViewModelType.Nutrients |
                                                FormulaProjectViewModelType.ParametersOverview);
        }
    }

    public virtual async Task OnAfterIngredientRemoved()
    {
        if (CanAutomaticRunEquationInRationProject)
        {
            await RunProjectEquation();
            await OnAfterExecuteProjectEquation(FormulaProjectViewModelType.Formulas |
                                                FormulaProjectViewModelType.Materials |
                                                FormulaProjectViewModelType.Nutrients |
                                                FormulaProjectViewModelType.ParametersOverview);
        }
    }

    /// <summary>
    /// Only changes in the listed composition value columns (absolute, dry matter, reference,
    /// amount variants, rounded weight and concentrate values) rerun the equation; other columns
    /// change nothing here.
    /// </summary>
    public async Task OnAfterSideBySideCompositionValueChanged(SideBySide entity)
    {
        if (CanAutomaticRunEquationInRationProject)
        {
            if (entity.CompositionValueType == BestmixSideBySideCompositionColumn.Absolute ||
                entity.CompositionValueType == BestmixSideBySideCompositionColumn.OnDryMatter ||
                entity.CompositionValueType == BestmixSideBySideCompositionColumn.OnRef ||
                entity.CompositionValueType == BestmixSideBySideCompositionColumn.Amount ||
                entity.CompositionValueType == BestmixSideBySideCompositionColumn.AmountDryMatter ||
                entity.CompositionValueType == BestmixSideBySideCompositionColumn.AmountRef ||
                entity.CompositionValueType == BestmixSideBySideCompositionColumn.RoundedWeight ||
                entity.CompositionValueType == BestmixSideBySideCompositionColumn.AbsoluteConcentrate ||
                entity.CompositionValueType == BestmixSideBySideCompositionColumn.AmountConcentrate)
            {
                await RunProjectEquation();
                await OnAfterExecuteProjectEquation(FormulaProjectViewModelType.Formulas |
                                                    FormulaProjectViewModelType.Materials |
                                                    FormulaProjectViewModelType.Nutrients |
                                                    FormulaProjectViewModelType.ParametersOverview);
            }
        }
    }

    /// <summary>
    /// Formulas tab is left out of the refresh; materials, nutrients and parameters overview are
    /// refreshed.
    /// </summary>
    public async Task OnAfterMaterialCompositionChanged()
    {
        if (CanAutomaticRunEquationInRationProject)
        {
            await RunProjectEquation();
            await OnAfterExecuteProjectEquation(FormulaProjectViewModelType.Materials |
                                                FormulaProjectViewModelType.Nutrients |
                                                FormulaProjectViewModelType.ParametersOverview);
        }
    }

    public async Task OnAfterEquationExecuted()
    {
        if (CanAutomaticRunEquationInRationProject)
        {
            await RunProjectEquation();
            await OnAfterExecuteProjectEquation(FormulaProjectViewModelType.Formulas |
                                                FormulaProjectViewModelType.Materials |
                                                FormulaProjectViewModelType.Nutrients |
                                                FormulaProjectViewModelType.ParametersOverview);
        }
    }

    /// <summary>
    /// Called back by the parameters overview part; that part is left out of the refresh that
    /// follows.
    /// </summary>
    public async Task OnAfterCalculateOverviewParameters()
    {
        if (CanAutomaticRunEquationInRationProject)
        {
            await RunProjectEquation();
            await OnAfterExecuteProjectEquation(FormulaProjectViewModelType.Formulas |
                                                FormulaProjectViewModelType.Materials |
                                                FormulaProjectViewModelType.Nutrients);
        }
    }

    public async Task OnAfterFormulaClosed()
    {
        if (CanAutomaticRunEquationInRationProject)
        {
            await RunProjectEquation();
            await OnAfterExecuteProjectEquation(FormulaProjectViewModelType.Formulas |
                                                FormulaProjectViewModelType.Materials |
                                                FormulaProjectViewModelType.Nutrients |
                                                FormulaProjectViewModelType.ParametersOverview);
        }
    }

    public void FormulaCompositionChanged(NorrorelTypedId materialTypedId)
    {
        FormulaProjectMaterialsViewModel?.FormulaCompositionChanged(materialTypedId);
    }

    public void FormulaAnalysisChanged(int nutrientId, BestmixFormulaNutrientValueType constraintType)
    {
        FormulaProjectNutrientsViewModel?.FormulaAnalysisChanged(nutrientId, constraintType);
    }

    /// <summary>
    /// Waits for open-time locking, then asks the server to set up sub working copies for the given
    /// formula ids; copies the response returns are registered and backed up.
    /// </summary>
    private async Task CreateWorkingCopiesIfNeeded(List<int> formulaIds)
    {
        await _tryGetLocksInProjectForMainFormulasTask;
        var response = await ExecuteFunction(ApiFunction.ProjectInitializeSubWorkingCopies, Entity,
            new FunctionArgument().WithIntList(formulaIds));

        RegisterSubWorkingCopies(response);
    }

    /// <summary>
    /// Reads a list of formulas from the response JSON; null or empty means nothing to register.
    /// Removed materials trigger one warning for the whole batch, then the list is registered as
    /// sub working copies of the project and each formula is added to Backup.
    /// </summary>
    private void RegisterSubWorkingCopies(FunctionResponse response)
    {
        var alreadyExistingWorkingCopies = response.Result.Json.FromJson<List<TFormula>>();
        if (alreadyExistingWorkingCopies is not { Count: > 0 })
        {
            return;
        }

        if (alreadyExistingWorkingCopies.Any(f => f.HasRemovedMaterials))
        {
            var formulaType = Entity.ForFormulaType.TranslateToken;
            DialogProvider.ShowMessageBox(this,
                BestmixToken.MsgBox_FormulaMaterialPermissionsMessage.WithParamsToLower(formulaType));
        }

        ApiClient.RegisterSubWorkingCopies(Entity, alreadyExistingWorkingCopies);
        alreadyExistingWorkingCopies.ForEach(x => { Backup.AddIncludedFormula(x, Entity); });
    }

    /// <summary>
    /// Single-formula form: wraps the id and argument into one-element lists.
    /// </summary>
    public async Task CreateWorkingCopyAndExecuteFunction(FunctionArgument customArgs, int formulaId,
        NorrorelApiFunction functionToExecute)
    {
        await CreateWorkingCopyAndExecuteFunction(
            [new Tuple<int, FunctionArgument>(formulaId, customArgs)],
            [formulaId], functionToExecute);
    }

    /// <summary>
    /// The server creates working copies for the listed formulas and runs functionToExecute with
    /// the id-argument pairs; returned copies are registered as in CreateWorkingCopiesIfNeeded.
    /// </summary>
    public async Task CreateWorkingCopyAndExecuteFunction(
        List<Tuple<int, FunctionArgument>> customArgs, List<int> listFormulaId, NorrorelApiFunction functionToExecute)
    {
        var response = await ExecuteFunction(ApiFunction.CreateWorkingCopyAndExecuteFunction,
            new FunctionArgument()
                .WithJsonObject(customArgs)
                .WithIntList(listFormulaId)
                .WithEnum(functionToExecute));

        RegisterSubWorkingCopies(response);
    }

    /// <summary>
    /// Looks in existing working copies first. Otherwise it initializes a working copy on the
    /// server, takes the single returned formula, falls back to reading the now registered copy
    /// when none came back, starts a lock attempt, and finally records the formula in Backup.
    /// </summary>
    internal async Task<TFormula> GetFormula(int formulaId)
    {
        var formula = await GetFormulaFromWorkingCopy(formulaId);
        if (formula == null)
        {
            await _tryGetLocksInProjectForMainFormulasTask;

            var response = await ExecuteFunction(ApiFunction.ProjectInitializeSubWorkingCopies, Entity,
                new FunctionArgument().WithIntList([formulaId]));

            RegisterSubWorkingCopies(response);
            var subWorkingCopies = response.Result.Json.FromJson<List<TFormula>>();
            formula = subWorkingCopies?.SingleOrDefault();

            if (formula == null)
            {
                formula = await GetFormulaFromWorkingCopy(formulaId);
            }

            // Not awaited: the lock attempt continues in the background and may switch to view
            // mode or close the view later.
            TryGetLocksOnFormulaLoadedInProject(formula);
        }

        Backup.AddIncludedFormula(formula, Entity);

        return formula;
    }

    /// <summary>
    /// Returns null when the project has no sub working copy for this id.
    /// </summary>
    private async Task<TFormula> GetFormulaFromWorkingCopy(int formulaId)
    {
        var formula = default(TFormula);

        var workingCopyForFormula = GetSubWorkingCopy(formulaId);
        if (workingCopyForFormula != null)
        {
            formula = await ApiClient.GetWorkingCopy<TFormula>(workingCopyForFormula.WorkingCopyId);
        }

        return formula;
    }

    private SubWorkingCopy GetSubWorkingCopy(int formulaId)
    {
        // Sub working copies are keyed by the formula id as a string.
        return Entity.SubWorkingCopies.GetByDomainKey(formulaId.ToString());
    }

    /// <summary>
    /// Null ids do nothing. With updateOptimizationStatus the formula's status returns to Loaded
    /// and materials are marked not refreshed, which makes the evaluation parametrics wizard
    /// refresh materials first; Optimize passes false.
    /// </summary>
    public void SetHasChangesFormula(int? formulaId, bool hasChanges, bool updateOptimizationStatus)
    {
        if (formulaId.HasValue)
        {
            var workingCopy = GetSubWorkingCopy(formulaId.Value);

            if (workingCopy != null)
            {
                workingCopy.HasChanges = hasChanges;
            }

            if (updateOptimizationStatus)
            {
                var formula = Entity.Formulas.FirstOrDefault(x => x.Id == formulaId);
                if (formula != null)
                {
                    formula.OptimizationStatus = BestmixFormulaOptimizationStatus.Loaded;
                }

                Entity.MaterialsAreRefreshed = false;
            }
        }
    }

    /// <summary>
    /// Example: formulas at sites 3 and 7 give the global entry plus sites 3 and 7 sorted by
    /// description. A single site 5 gives only site 5 and, if the selection is not 5, applies it
    /// through SiteFilterUpdated. No formulas with loaded data give only the global entry,
    /// selected.
    /// </summary>
    public async Task RepopulateSitesForFilter()
    {
        // Formulas whose list object is null are skipped.
        var siteIds = Entity.Formulas.Where(x => x.Formula != null).Select(x => x.Formula.SiteId).ToHashSet();
        var globalSite = new ListSite
        {
            Id = -1,
            Description =
                new MultiLanguageTextDto(BestmixToken.UILabel_ProjectSiteFilterGlobal.TokenTranslatedValue),
        };

        List<ListSite> sites = [];
        // The global entry (id -1) is offered when zero or several sites are present, and its id
        // joins the set so a selected global entry stays valid.
        if (siteIds.Count == 0 || siteIds.Count > 1)
        {
            sites.Add(globalSite);
            siteIds.Add(globalSite.Id);
        }

        // The database list is filtered to the collected ids; -1 is excluded so the global entry
        // comes only from the local object.
        var dbSites = (await ApiClient.GetListObjects<ListSite>()).Where(x => siteIds.Contains(x.Id) && x.Id != -1)
            .OrderBy(x => x.DescriptionText).ToList();

        sites.AddRange(dbSites);

        SitesForFilter.Clear();
        SitesForFilter.AddRange(sites);

        // A selection missing from the new list falls back to the global entry; with exactly one
        // id in the set, the matching database site, if any, is applied as filter.
        if (SelectedSiteForFilter == null || !siteIds.Contains(SelectedSiteForFilter.Id))
        {
            SelectedSiteForFilter = globalSite;

            if (siteIds.Count == 1)
            {
                var globalSiteInDb = dbSites.SingleOrDefault();

                if (globalSiteInDb != null)
                {
                    await SiteFilterUpdated(globalSiteInDb);
                }
            }
        }
    }

    /// <summary>
    /// Updates button tooltip and selection, then passes the site id to each existing tab part
    /// except the general one; the formulas and overview notifications are awaited, the others are
    /// called directly.
    /// </summary>
    private async Task SiteFilterUpdated(object arg)
    {
        var selectedSite = arg.Cast<ListSite>();

        SiteFilterToken = BestmixToken.Button_SiteFilter.WithTooltipParams(selectedSite.DescriptionOrNoDescription);

        SelectedSiteForFilter = selectedSite;

        await (FormulaProjectFormulasViewModel?.OnAfterSiteFilterSelected(selectedSite.Id) ?? Task.CompletedTask);
        FormulaProjectMaterialsViewModel?.OnAfterSiteFilterSelected(selectedSite.Id);
        FormulaProjectNutrientsViewModel?.OnAfterSiteFilterSelected(selectedSite.Id);
        await (FormulaProjectParametersOverviewViewModel?.OnAfterSiteFilterSelected(selectedSite.Id) ??
               Task.CompletedTask);
        FormulaProjectSideBySideViewModel?.OnAfterSiteFilterSelected(selectedSite.Id);
    }

    /// <summary>
    /// While SaveAndClose saves an editable view, closing is allowed without the base checks.
    /// </summary>
    public override async Task<bool> CanClose()
    {
        if (_isSaveAndClose)
        {
            return true;
        }

        return await base.CanClose();
    }

    /// <summary>
    /// The flag is set inside the closing scope and reset in finally, so a failed save does not
    /// leave CanClose bypassed.
    /// </summary>
    public override async Task SaveAndClose()
    {
        using (ClosingTracker.BeginClosing())
        {
            _isSaveAndClose = !IsViewMode;
            try
            {
                await base.SaveAndClose();
            }
            finally
            {
                _isSaveAndClose = false;
            }
        }
    }

    /// <summary>
    /// Save pipeline: rerun the equation for changed input parameters, snapshot constraints of
    /// formula working copies, let CheckEntityChanges decide prices and constraints (it may
    /// cancel), run the base save, warn about duplicate sub-recipe changes, then either take a new
    /// constraint backup or reset constraints from the snapshot.
    /// </summary>
    public override async Task<bool> Save()
    {
        // Only when an input parameter changed, automatic runs are on and the project equation can
        // run; the change flag is cleared afterwards.
        if (InputParameterValueChanged && AutomaticRunEquation && CanRunEquation)
        {
            await RunProjectEquation();
            await OnAfterExecuteProjectEquation(FormulaProjectViewModelType.Formulas |
                                                FormulaProjectViewModelType.Materials |
                                                FormulaProjectViewModelType.Nutrients |
                                                FormulaProjectViewModelType.ParametersOverview);

            InputParameterValueChanged = false;
        }

        //Do not update SideBySide DTOs because this can be an entire object, and this could give a very large DB query 
        var formulaWorkingCopies =
            Entity.SubWorkingCopies.Where(x => x.DomainTypeName != BestmixDomainType.SideBySide.Name);
        // Snapshot taken before CheckEntityChanges and the base save, so constraints can be reset
        // to these values afterwards.
        var localBackup =
            await CreateLocalBackup(formulaWorkingCopies.Select(x => x.WorkingCopyId));

        // A declined dialog or declined price saving stops the save and returns false.
        if (!await CheckEntityChanges())
        {
            return false;
        }

        var save = await base.Save();

        // Only recipe and ration projects have a message; another entity type throws
        // InvalidOperationException.
        if (Entity.HasDuplicateSubRecipesChanges)
        {
            var translateToken = Entity switch
            {
                RecipeProject => BestmixToken.MsgBox_RecipeProjectDuplicateSubRecipeChanges,
                RationProject => BestmixToken.MsgBox_RationProjectDuplicateSubRecipeChanges,
                _ => throw new InvalidOperationException($"Unknown entity type: {Entity.GetType().Name}")
            };

            DialogProvider.ShowMessageBox(this, translateToken, BestmixToken.MsgBox_TitleWarning,
                image: MsgBoxImage.Warning);
        }

        // When the dialog answer keeps constraints or the setting is Always, a new backup taken
        // with the true flag replaces Backup and the constraints dirty flag is cleared; otherwise
        // formulas in the local snapshot get their constraints reset and working copies of
        // formulas in ChangedFormulaIds are flagged changed again.
        if ((FormulaProjectSaveDialogArg?.SaveConstraints ?? false) ||
            GetConstraintSavingSetting() == BestmixConstraintSaving.Always)
        {
            var workingCopyIds = formulaWorkingCopies.Select(x => x.WorkingCopyId);

            Backup =
                (await ExecuteFunction(ApiFunction.CreateConstraintCollectionBackupState, Entity,
                        new FunctionArgument().WithIntList(workingCopyIds).WithBool(true)))
                        	.Result.Json.FromJson<FormulaProjectFormulasDatabaseValues>();

            Entity.ChangeManagement.FormulaProjectChanges.ClearDirty(FormulaProjectChanges.Constraints);
        }
        else
        {
            var formulaIds = localBackup.IncludedFormulas.Select(x => x.Key);

            await ExecuteFunction(ApiFunction.UpdateMultipleFormulasWithWorkingCopies, Entity,
                new FunctionArgument()
                    .WithIntList(formulaIds)
                    .WithEnum(ApiFunction.ResetConstraintsOnFormulas)
                    .WithJsonObject(
                        new FunctionArgument().WithJsonObject(localBackup)));

            foreach (var workingCopyCheck in Entity.SubWorkingCopies)
            {
                if (Entity.ChangedFormulaIds.Contains(workingCopyCheck.DomainObjectId))
                {
                    workingCopyCheck.HasChanges = true;
                }
            }
        }

        return save;
    }

    /// <summary>
    /// Same server function as in Save but without the extra boolean; returns the snapshot
    /// deserialized from the response JSON.
    /// </summary>
    private async Task<FormulaProjectFormulasDatabaseValues> CreateLocalBackup(IEnumerable<int> workingCopyIds)
    {
        return (await ExecuteFunction(ApiFunction.CreateConstraintCollectionBackupState, Entity,
            new FunctionArgument().WithIntList(workingCopyIds))).Result.Json.FromJson<FormulaProjectFormulasDatabaseValues>();
    }

    /// <summary>
    /// Returns false to cancel the save. With a dialog, the user's answers decide price saving and
    /// constraint resets; without one, prices are saved when dirty and the setting is Always, and
    /// constraints are reset when the setting is Never. Resets use the formula ids and values held
    /// in Backup.
    /// </summary>
    public async Task<bool> CheckEntityChanges()
    {
        var continueSave = true;

        // A fresh argument each run; the two user settings are stored on it before
        // IsSaveDialogNeeded reads them.
        FormulaProjectSaveDialogArg = new FormulaProjectSaveDialogArg(Entity);
        FormulaProjectSaveDialogArg.ConstraintSavingUserSetting = GetConstraintSavingSetting();
        FormulaProjectSaveDialogArg.PriceSavingUserSetting = GetPriceSavingSetting();

        var formulaIds = Backup.IncludedFormulas.Select(x => x.Key);

        if (IsSaveDialogNeeded)
        {
            FormulaProjectSaveDialogViewModel dialog = new(FormulaProjectSaveDialogArg);
            continueSave = await DialogProvider.ShowDialog(dialog, this);

            if (!continueSave)
            {
                return continueSave;
            }

            if (FormulaProjectSaveDialogArg.SavePrices)
            {
                continueSave = await SavePrices();
            }

            if (!FormulaProjectSaveDialogArg.SaveConstraints && continueSave)
            {
                await ExecuteFunction(ApiFunction.UpdateMultipleFormulasWithWorkingCopies,
                    Entity,
                    new FunctionArgument()
                        .WithIntList(formulaIds)
                        .WithEnum(ApiFunction.ResetConstraintsOnFormulas)
                        .WithJsonObject
                        (new FunctionArgument()
                            .WithJsonObject(Backup)));
            }
        }
        else
        {
            if (Entity.ChangeManagement.FormulaProjectChanges.IsDirty(FormulaProjectChanges.Prices) &&
                FormulaProjectSaveDialogArg.PriceSavingUserSetting == BestmixPriceSaving.Always)
            {
                continueSave = await SavePrices();
            }

            if (FormulaProjectSaveDialogArg.ConstraintSavingUserSetting.Name ==
                BestmixConstraintSaving.Never.Name & continueSave)
            {
                await ExecuteFunction(ApiFunction.UpdateMultipleFormulasWithWorkingCopies, Entity,
                    new FunctionArgument()
                        .WithIntList(formulaIds)
                        .WithEnum(ApiFunction.ResetConstraintsOnFormulas)
                        .WithJsonObject(
                            new FunctionArgument()
                                .WithJsonObject(Backup)));
            }
        }

        return continueSave;
    }

    /// <summary>
    /// A missing setting counts as Always; the stored value is a JSON string holding the setting
    /// name.
    /// </summary>
    private BestmixConstraintSaving GetConstraintSavingSetting()
    {
        var constraintSavingUserSetting = UserSettingsService.Data
                .GetValueForKey(UserSettingKey.ConstraintSaving.Name)
                .FromJson<string>() ??
            BestmixConstraintSaving.Always.Name;

        return BestmixConstraintSaving.GetByName(constraintSavingUserSetting);
    }

    /// <summary>
    /// Same lookup for the ingredient price setting, also defaulting to Always.
    /// </summary>
    private BestmixPriceSaving GetPriceSavingSetting()
    {
        var ingredientPriceSavingUserSetting = UserSettingsService.Data
                .GetValueForKey(UserSettingKey.IngredientPriceSaving.Name)
                .FromJson<string>() ??
            BestmixPriceSaving.Always.Name;

        return BestmixPriceSaving.GetByName(ingredientPriceSavingUserSetting);
    }

    /// <summary>
    /// A dialog is needed when constraints are dirty with an on-request constraint setting, or
    /// prices are dirty with an on-request price setting; dirty prices under Always with clean
    /// constraints need no dialog.
    /// </summary>
    private bool IsSaveDialogNeeded =>
        (Entity.ChangeManagement.FormulaProjectChanges.IsDirty(FormulaProjectChanges.Constraints) &&
         (FormulaProjectSaveDialogArg.ConstraintSavingUserSetting == BestmixConstraintSaving.OnRequestDefaultYes ||
          FormulaProjectSaveDialogArg.ConstraintSavingUserSetting == BestmixConstraintSaving.OnRequestDefaultNo)) ||
        (Entity.ChangeManagement.FormulaProjectChanges.IsDirty(FormulaProjectChanges.Prices) &&
         (FormulaProjectSaveDialogArg.PriceSavingUserSetting == BestmixPriceSaving.OnRequestDefaultYes ||
          FormulaProjectSaveDialogArg.PriceSavingUserSetting == BestmixPriceSaving.OnRequestDefaultNo));

    /// <summary>
    /// Asks the server which ingredient ids lack permission; if any, a Yes/No warning defaulting to
    /// No decides, and a null answer counts as No. Prices are saved only on Yes or when no id lacks
    /// permission, and the answer is returned so the save can stop.
    /// </summary>
    private async Task<bool> SavePrices()
    {
        var dialogResponse = true;
        var idsWithoutPermissions =
            (await ExecuteSharedFunction<TFormulaProject>(SharedFunction.FormulaProjectCheckIngredientPricesPermissions, Entity)).Result.Json?.FromJson<List<int>>();
        if (!idsWithoutPermissions.IsNullOrEmpty())
        {
            dialogResponse = DialogProvider
                .ShowMessageBox(this, BestmixToken.MsgBox_SavePricesWithNoPermission,
                    BestmixToken.MsgBox_SavePricesTitle,
                    MsgBoxButton.YesNo, MsgBoxImage.Warning, defaultButton: MsgBoxResult.No)
                .GetValueOrDefault();
        }

        if (dialogResponse)
        {
            await ExecuteSharedFunction<TFormulaProject>(SharedFunction.FormulaProjectSaveIngredientPrices, Entity);
        }

        return dialogResponse;
    }

    #region Equation Executions

    /// <summary>
    /// Shared path of the three formula equation buttons: ensures working copies, runs the chosen
    /// formula equation on the server, recalculates prices when stale, reruns the project equation
    /// for automatic ration projects, and refreshes the formulas, materials, nutrients, overview
    /// and side-by-side parts that exist.
    /// </summary>
    private async Task ProjectFormulaExecuteEquation(ProjectFormulaExecuteEquationsArg argument)
    {
        var projectEquationExecuted = false;
        // Stale prices widen the working-copy set from used formulas to all formulas.
        var formulaTypedIds = ShouldUpdatePricesOnExecuteEquation
            ? Entity.Formulas.Select(f => f.Id).ToList()
            : Entity.UsedFormulas.Select(f => f.Id).ToList();

        await CreateWorkingCopiesIfNeeded(formulaTypedIds);

        var response = await ExecuteFunction(ApiFunction.ProjectFormulaExecuteEquations, Entity, argument);

        if (ShouldUpdatePricesOnExecuteEquation)
        {
            // Formulas listed in the response are excluded from the price calculation; with
            // project formulas A, B and C and a response listing B, prices are calculated for A
            // and C.
            var formulasWorkingCopies = response.Result.Json.FromJson<List<NorrorelTypedId>>();
            var formulasInResponse = Entity.Formulas.Select(x => x.FormulaTypedId).Except(formulasWorkingCopies)
                .ToList();
            await ExecutePriceCalculation(formulasInResponse, ShouldUpdatePricesOnExecuteEquation);
            HavePricesBeenUpdated = true;
        }

        if (CanAutomaticRunEquationInRationProject)
        {
            await ExecuteEquationAndHandleErrors();
            projectEquationExecuted = true;
        }

        if (FormulaProjectFormulasViewModel != null)
        {
            await FormulaProjectFormulasViewModel.OnAfterExecuteEquation();
        }

        if (FormulaProjectMaterialsViewModel != null)
        {
            await FormulaProjectMaterialsViewModel.OnAfterExecuteEquation();
        }

        if (FormulaProjectNutrientsViewModel != null)
        {
            await FormulaProjectNutrientsViewModel.OnAfterExecuteEquation();
        }

        if (FormulaProjectParametersOverviewViewModel != null)
        {
            await FormulaProjectParametersOverviewViewModel.OnAfterExecuteEquation();
        }

        if (FormulaProjectSideBySideViewModel != null)
        {
            await FormulaProjectSideBySideViewModel.OnAfterExecuteEquation();
        }

        // Extra information is refreshed only when the project equation ran here.
        if (projectEquationExecuted)
        {
            ExtraInformationViewModel?.RefreshData();
        }
    }

    /// <summary>
    /// Equation errors of the framework exception type are shown through the equation helper
    /// instead of propagating; other exceptions still propagate.
    /// </summary>
    private async Task ExecuteEquationAndHandleErrors()
    {
        try
        {
            await ExecuteFunction(ApiFunction.ExecuteEquation, Entity, new FunctionArgument().WithInt(ProjectTemplate.EquationId));
        }
        catch (NorrorelException e)
        {
            FrontEndEquationHelper.HandleEquationException(this, DialogProvider, e);
        }
    }

    /// <summary>
    /// Does nothing for a project without formulas; otherwise runs on the used formulas only.
    /// </summary>
    private async Task ExecuteRequirementsEquation()
    {
        if (Entity.Formulas.Any())
        {
            await ProjectFormulaExecuteEquation(
                new ProjectFormulaExecuteEquationsArg(Entity.UsedFormulas.Select(f => f.FormulaTypedId).ToList(),
                    ProjectFormulaExecuteEquationsArg.FormulaEquationType.RequirementsEquation,
                    ShouldUpdatePricesOnExecuteEquation));
        }
    }

    private async Task ExecuteEvaluationEquation()
    {
        if (Entity.Formulas.Any())
        {
            await ProjectFormulaExecuteEquation(
                new ProjectFormulaExecuteEquationsArg(Entity.UsedFormulas.Select(f => f.FormulaTypedId).ToList(),
                    ProjectFormulaExecuteEquationsArg.FormulaEquationType.EvaluationEquation,
                    ShouldUpdatePricesOnExecuteEquation));
        }
    }

    private async Task ExecuteFinancialEquation()
    {
        if (Entity.Formulas.Any())
        {
            await ProjectFormulaExecuteEquation(
                new ProjectFormulaExecuteEquationsArg(Entity.UsedFormulas.Select(f => f.FormulaTypedId).ToList(),
                    ProjectFormulaExecuteEquationsArg.FormulaEquationType.FinancialEquation,
                    ShouldUpdatePricesOnExecuteEquation));
        }
    }

    /// <summary>
    /// Without a template equation an information box is shown; without access the call returns
    /// silently.
    /// </summary>
    private async Task ExecuteProjectEquation()
    {
        if (ProjectTemplate is not { EquationId: not null })
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoEquationSelected,
                BestmixToken.MsgBox_TitleWarning, MsgBoxButton.OKOnly, MsgBoxImage.Information);

            return;
        }

        if (!HasAccessRunProjectEquation)
        {
            return;
        }

        await RunProjectEquation();
        await OnAfterExecuteProjectEquation();
    }

    /// <summary>
    /// Ensures working copies exist (all formulas when prices are stale, used formulas otherwise)
    /// and then runs the template equation; parts are not refreshed here, and most callers follow
    /// with OnAfterExecuteProjectEquation.
    /// </summary>
    protected async Task RunProjectEquation()
    {
        var formulaTypedIds = ShouldUpdatePricesOnExecuteEquation
            ? Entity.Formulas.Select(f => f.Id).ToList()
            : Entity.UsedFormulas.Select(f => f.Id).ToList();

        await CreateWorkingCopiesIfNeeded(formulaTypedIds);

        await ExecuteEquationAndHandleErrors();
    }

    /// <summary>
    /// Recalculates prices for all formulas when stale, then refreshes the parts selected by the
    /// flags; side-by-side is not among them. Materials | Nutrients refreshes only those two. Extra
    /// information is refreshed in every case.
    /// </summary>
    protected async Task OnAfterExecuteProjectEquation(
        FormulaProjectViewModelType viewModelsToRefresh = FormulaProjectViewModelType.Formulas |
                                                          FormulaProjectViewModelType.Materials |
                                                          FormulaProjectViewModelType.Nutrients |
                                                          FormulaProjectViewModelType.ParametersOverview)
    {
        if (ShouldUpdatePricesOnExecuteEquation)
        {
            var formulaTypedIds = Entity.Formulas.Select(x => x.FormulaTypedId).ToList();

            await ExecutePriceCalculation(formulaTypedIds, ShouldUpdatePricesOnExecuteEquation);
            HavePricesBeenUpdated = true;
        }

        if (viewModelsToRefresh.HasFlag(FormulaProjectViewModelType.Formulas) && FormulaProjectFormulasViewModel != null)
        {
            await FormulaProjectFormulasViewModel.OnAfterExecuteEquation();
        }

        if (viewModelsToRefresh.HasFlag(FormulaProjectViewModelType.Materials) &&
            FormulaProjectMaterialsViewModel != null)
        {
            await FormulaProjectMaterialsViewModel?.OnAfterExecuteEquation();
        }

        if (viewModelsToRefresh.HasFlag(FormulaProjectViewModelType.Nutrients) &&
            FormulaProjectNutrientsViewModel != null)
        {
            await FormulaProjectNutrientsViewModel?.OnAfterExecuteEquation();
        }

        if (viewModelsToRefresh.HasFlag(FormulaProjectViewModelType.ParametersOverview) &&
            FormulaProjectParametersOverviewViewModel != null)
        {
            await FormulaProjectParametersOverviewViewModel?.OnAfterExecuteEquation();
        }

        ExtraInformationViewModel?.RefreshData();
    }

    /// <summary>
    /// visualizePrices travels as the boolean argument; the callers here pass
    /// ShouldUpdatePricesOnExecuteEquation.
    /// </summary>
    protected async Task ExecutePriceCalculation(List<NorrorelTypedId> formulaTypedIds, bool visualizePrices)
    {
        await ExecuteFunction(ApiFunction.ProjectFormulaExecutePriceCalculation, Entity,
            new FunctionArgument().WithJsonObject(formulaTypedIds).WithBool(visualizePrices));
    }

    #endregion

    /// <summary>
    /// Used after formulas are added or removed; the site list is rebuilt whether or not the
    /// equation ran.
    /// </summary>
    private async Task ExecuteProjectEquationAndRepopulateSites()
    {
        if (CanAutomaticRunEquationInRationProject)
        {
            await RunProjectEquation();
            await OnAfterExecuteProjectEquation();
        }

        await RepopulateSitesForFilter();
    }

    /// <summary>
    /// Callback handed to the input/result parameters view model; it only sets the flag that Save
    /// checks.
    /// </summary>
    public void OnInputParameterValueChanged()
    {
        InputParameterValueChanged = true;
    }

    public bool InputParameterValueChanged
    {
        get => _inputParameterValueChanged;
        set
        {
            if (_inputParameterValueChanged == value)
            {
                return;
            }

            _inputParameterValueChanged = value;
            OnPropertyChanged(nameof(InputParameterValueChanged));
        }
    }

    /// <summary>
    /// Wait cursor and busy indicator last for the server call only and are disposed even if it
    /// throws.
    /// </summary>
    private async Task LoadCustomerParameterValues()
    {
        using (WaitCursor.CreateWaitCursor())
        {
            using (new BusyIndicator(this))
            {
                await ExecuteFunction(ApiFunction.LoadCustomerParameterValues, Entity);
            }
        }
    }

    private void BuildExtraInformation()
    {
        ExtraInformationViewModel.Initialize(Entity, ProjectTemplate);
    }

    /// <summary>
    /// Fills the on-top price list labels; the concentrate label gets a value only for ration
    /// projects with a concentrate price list and is null otherwise.
    /// </summary>
    protected void SetPricelistExtraInformationOnTop()
    {
        Entity.PricelistOnTop
            .VisualValue = Entity.IngredientPricelistId.HasValue
                ? Entity.IngredientPricelist.DescriptionOrNoDescription
                : null;
        Entity.PricelistConcentrateOnTop
            .VisualValue = (Entity as RationProject)?.ConcentrateIngredientPricelistId.HasValue == true
                ? (Entity as RationProject).ConcentrateIngredientPricelist.DescriptionOrNoDescription
                : null;
    }

    #region Optimze

    public double OptimizeProgressPercentage
    {
        get => _optimizeProgressPercentage;
        set
        {
            if (_optimizeProgressPercentage == value)
            {
                return;
            }

            _optimizeProgressPercentage = value;
            OnPropertyChanged(nameof(OptimizeProgressPercentage));
        }
    }

    public string OptimizeProgressInfo
    {
        get => _optimizeProgressInfo;
        set
        {
            if (string.Equals(_optimizeProgressInfo, value, StringComparison.Ordinal))
            {
                return;
            }

            _optimizeProgressInfo = value;
            OnPropertyChanged(nameof(OptimizeProgressInfo));
        }
    }

    public string OptimizeProgressTaskId
    {
        get => _optimizeProgressTaskId;
        set
        {
            if (string.Equals(_optimizeProgressTaskId, value, StringComparison.Ordinal))
            {
                return;
            }

            _optimizeProgressTaskId = value;
            OnPropertyChanged(nameof(OptimizeProgressTaskId));
        }
    }

    public bool ShowOptimizeProgress
    {
        get => _showOptimizeProgress;
        set
        {
            if (_showOptimizeProgress == value)
            {
                return;
            }

            _showOptimizeProgress = value;
            OnPropertyChanged(nameof(ShowOptimizeProgress));
        }
    }

    /// <summary>
    /// The progress display is shown only in the internal application scope.
    /// </summary>
    public bool CanShowOptimizeProgress => NorrorelApplication.CurrentApplication.IsInternalScope;

    /// <summary>
    /// Sends the project to the server optimizer with the two automatic equation flags and, when
    /// locking applies, the acquired lock group id, reporting progress through the notifier. On
    /// success all formulas are flagged changed, locked sub-recipes lead to view mode or closing,
    /// infeasible rows are shown in a dialog, and otherwise the equation reruns for automatic
    /// ration projects.
    /// </summary>
    private async Task Optimize()
    {
        if (!HasFunctionOptimize)
        {
            return;
        }

        ShowOptimizeProgress = CanShowOptimizeProgress;
        // Progress is reset before each run.
        OptimizeProgressPercentage = 0d;

        using (var notifier = new ProgressNotificationHandler(this,
                   () => OptimizeProgressPercentage,
                   null,
                   () => OptimizeProgressInfo))
        {
            FormulaProjectOptimizeArg arg;
            if (ShouldLockEntities)
            {
                var lockGroupId = await _entityLockHelper.GetAcquiredLockGroupId();
                arg = new FormulaProjectOptimizeArg(AutomaticRunEvaluationEquation, AutomaticRunFinancialEquation, false, false, lockGroupId);
            }
            else
            {
                arg = new FormulaProjectOptimizeArg(AutomaticRunEvaluationEquation, AutomaticRunFinancialEquation, false, false, null);
            }
            var response = await ExecuteFunction(ApiFunction.ProjectOptimize, Entity,
                new FunctionArgument().WithJsonObject(arg), notifier);

            // Progress is hidden as soon as the server call returns, whatever its result.
            ShowOptimizeProgress = false;

            if (response.Success)
            {
                // All formulas are marked changed without resetting their optimization status.
                Entity.Formulas.ForEach(x => SetHasChangesFormula(x.Id, true, false));
                var optimizeResult = response.Result.Json.FromJson<FormulaProjectOptimizeResult>();

                // Conflicting lock groups are shown to the user, whose answer picks view mode with
                // unlock or a forced close; the method returns before the parts refresh.
                if (optimizeResult.AbortedBecauseOfLockedSubRecipes)
                {
                    var multiUserDataControlInfo =
                        new MultiUserDataControlInfo(EntityLockActionType.OptimizingProject,
                            optimizeResult.ConflictingLockGroups);

                    var goToViewMode = await _entityLockHelper.ShowMultiUserDataControlWithViewMode(multiUserDataControlInfo, this);

                    if (goToViewMode)
                    {
                        await GoToViewMode(true);
                    }
                    else
                    {
                        await ForceClose();
                    }

                    return;
                }

                // Prices count as current after a successful optimize that was not aborted.
                HavePricesBeenUpdated = true;

                if (optimizeResult.InfeasibleOptimizeResultRows.Any())
                {
                    FormulaMessagesDialogViewModel formulaMessagesDialogViewModel = new(
                        optimizeResult.InfeasibleOptimizeResultRows,
                        BestmixToken.Optimization_Messages,
                        UserSettingKey.FormulaProjectOptimizeResultGridControl, BestmixImage.Optimize);
                    await DialogProvider.ShowDialog(formulaMessagesDialogViewModel, this);
                }
                else
                {
                    // Only a result without infeasible rows reruns the project equation, and
                    // without the post-equation price step.
                    if (CanAutomaticRunEquationInRationProject)
                    {
                        await RunProjectEquation();
                    }
                }
            }
        }
        // Parts refresh even when the server call failed; the parameters overview is not notified
        // here.
        if (FormulaProjectFormulasViewModel != null)
        {
            await FormulaProjectFormulasViewModel.OnAfterOptimize();
        }

        if (FormulaProjectMaterialsViewModel != null)
        {
            await FormulaProjectMaterialsViewModel.OnAfterOptimize();
        }

        if (FormulaProjectNutrientsViewModel != null)
        {
            await FormulaProjectNutrientsViewModel.OnAfterOptimize();
        }

        if (FormulaProjectSideBySideViewModel != null)
        {
            await FormulaProjectSideBySideViewModel.OnAfterOptimize();
        }

        ExtraInformationViewModel?.RefreshData();
    }

    #endregion

    #region Evaluation Parametrics

    /// <summary>
    /// Needs an entity and an equation on the entity's template, otherwise warns and returns.
    /// Materials are refreshed on the server first when flagged stale, then the ingredient ids are
    /// fetched and passed to the wizard with the customer id.
    /// </summary>
    private async Task ShowEvaluationParametricsWizard()
    {
        if (Entity == null)
        {
            return;
        }

        if (!Entity.FormulaProjectTemplate.EquationId.HasValue)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoEquationSelected,
                BestmixToken.MsgBox_EvaluationParametrics, MsgBoxButton.OKOnly, MsgBoxImage.Exclamation);

            return;
        }

        if (!Entity.MaterialsAreRefreshed)
        {
            await ExecuteFunction(ApiFunction.ProjectRefreshMaterials, Entity);
        }

        var ids = (await ExecuteFunction(ApiFunction.FormulaProjectGetIngredientIds, Entity)).Result.Json
            .FromJson<List<int>>();

        await ParametricsHelper.ShowEvaluationParametricsWizard(this, ProjectTemplate, TemplateTypedId, Entity,
            ingredientsIds: ids,
            hasFunctionShowPrices: true, customerId: Entity.CustomerId);
    }

    #endregion

    #region Bestmix Events

    /// <summary>
    /// Marks the main formula changed (a null formula does nothing there) and forwards the nutrient
    /// change to the nutrients tab.
    /// </summary>
    public void SetHasChanges(Formula mainFormula, int nutrientId,
        BestmixFormulaNutrientValueType constraintType)
    {
        SetHasChangesFormula(mainFormula?.Id, true, true);
        FormulaAnalysisChanged(nutrientId, constraintType);
    }

    #endregion

    /// <summary>
    /// After a refresh, an open result-parameters window gets rebuilt data for the new entity;
    /// without one nothing more happens.
    /// </summary>
    public override async Task OnAfterEntityRefreshed()
    {
        await base.OnAfterEntityRefreshed();

        if (null == _resultParametersWindow) return;

        var inputResultParameters = await CreateInputResultParametersForDialog();
        _resultParametersWindow.Refresh(Entity, inputResultParameters);
    }

    #endregion
}

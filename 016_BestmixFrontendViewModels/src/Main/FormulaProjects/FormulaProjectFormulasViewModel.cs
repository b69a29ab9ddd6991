/*
 * Runs the formulas part of a formula project editor: a grid of the project's formulas, plus
 * composition, analysis and parameter panels for the selected one. OnInitialized builds the grid
 * context, its menu buttons and the three detail controls, then selects the first formula. Each
 * selection then passes through SelectedFormulaChanged, which clears the panels, loads the full
 * formula through the parent edit view model and initializes only the panel of the current tab.
 * Creating, copying, editing and removing formulas work through dialogs and API functions, then
 * notify the parent view model. Outside refresh requests either reload at once or set a flag that
 * OnActivated consumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Common;
using CaliburnPropertyChangedBase = Caliburn.Micro.PropertyChangedBase;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.WorkingCopies;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects;

/// <summary>
/// Generic over the project, project template, formula, formula template and list-formula types, so
/// one implementation serves both recipe and ration projects, which are told apart by type checks
/// further down. Subclasses supply the plus button and the two function-permission flags.
/// </summary>
public abstract class FormulaProjectFormulasViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula> : EditViewModelPartBase<TFormulaProject>, IFormulaProjectFormulasViewModel
    where TFormulaProject : FormulaProject, new() where TFormulaProjectTemplate : FormulaProjectTemplate, new()
    where TFormula : Bestmix.Domain.DomainObjects.Formulas.Formula, new() where TFormulaTemplate : DomainObject, IFormulaTemplate, new() where TListFormula : class, IListFormula, new() {
    /// <summary>
    /// Resolved from TFormula once in the constructor. It is the domain type used in the
    /// customer-specific create permission check.
    /// </summary>
    private readonly NorrorelDomainType _domainType;

    /// <summary>
    /// Task of the most recent selection load. EditFormula awaits it, so an edit does not start
    /// while the detail panels are still loading the previous selection.
    /// </summary>
    private Task _selectTask;
    /// <summary>
    /// Set only by CreateNewFormulaButton and read by CreateNewFormula, so the menu must be built
    /// before a create can run.
    /// </summary>
    private bool _isCustomerSpecificProject;

    /// <summary>
    /// Filled in OnInitialized from the reference external constraint setting. It stays null when
    /// that setting is absent, and is passed to the controller on every tab change.
    /// </summary>
    private string _externalConstraintDescription;

    protected FormulaProjectFormulasViewModel(FormulaProjectEditController controller) {
        _domainType = NorrorelDomainType.GetByType<TFormula>();

        Controller = controller;

        // Composition unit text of the current unit system. It falls back to an empty string when
        // there is no unit system or no composition unit, and is captured once for the lifetime of
        // this view model.
        UnitDescription = new WorkingDataSet(ClientContext)
            .UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
    }

    /// <summary>
    /// Read through lambdas handed to the analysis and composition controls, so the subclass value
    /// is evaluated each time a control asks, not only once at initialization.
    /// </summary>
    protected abstract bool HasFunctionManageLowerAndUpperLimits { get; }
    protected abstract bool HasFunctionManageNutrientTargets { get; }

    public FormulaProjectEditController Controller { get; }

    public string UnitDescription { get; }

    public string ExternalConstraintDescription {
        get { return _externalConstraintDescription; }
        set {
            // Ordinal comparison, so only an exact text change raises PropertyChanged.
            if (string.Equals(_externalConstraintDescription, value, StringComparison.Ordinal)) {
                return;
            }

            _externalConstraintDescription = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Header uses the plural name of the project's formula type.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => Entity.ForFormulaType.TranslateTokenPlural;

    /// <summary>
    ///     Returns the parent because we are running under it, gives the project and project Template.
    /// </summary>
    public FormulaProjectEditViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula> FormulaProjectEditViewModel =>
        ParentViewModel as FormulaProjectEditViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula>;

    /// <summary>
    /// The parent is obtained with an as-cast, so this throws a NullReferenceException when the
    /// part is hosted by anything other than a matching FormulaProjectEditViewModel.
    /// </summary>
    protected TFormulaProjectTemplate ProjectTemplate => FormulaProjectEditViewModel!.ProjectTemplate;

    private TFormula _selectedFormula;
    public TFormula SelectedFormula {
        get => _selectedFormula;
        set {
            if (Equals(_selectedFormula, value)) {
                return;
            }

            _selectedFormula = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Taken from the grid's current row rather than from SelectedFormula, so it is available as
    /// soon as a row is selected, before the full formula is loaded. It is null when no row, or a
    /// row of another type, is selected.
    /// </summary>
    public IListFormula SelectedListFormula {
        get {
            if (FormulasContext?.SelectedItem is FormulaProjectFormula selectedItem) {
                return selectedItem.Formula;
            }

            return null;
        }
    }

    /// <summary>
    /// Falls back to the empty token when nothing is selected or the list formula has no display
    /// token.
    /// </summary>
    public NorrorelTranslateToken FormulaDetailHeader => (SelectedListFormula as IHasDisplayToken)?.DisplayToken ?? NorrorelTranslateToken.Empty;

    public NorrorelUserSettingKey LayoutControlUserSettingKey => UserSettingKey.FP_Formulas_LayoutControl;

    private IControlUserSetting _layoutControlUserSetting;
    public IControlUserSetting LayoutControlUserSetting {
        get => _layoutControlUserSetting;
        set {
            if (Equals(_layoutControlUserSetting, value)) {
                return;
            }

            _layoutControlUserSetting = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Marks the detail panels as stale. RefreshOnNextActivate sets it, and OnActivated reloads the
    /// selection and then clears it.
    /// </summary>
    private bool _refreshFormulaDetail;

    protected bool RefreshFormulaDetail {
        get => _refreshFormulaDetail;
        set {
            if (_refreshFormulaDetail == value) {
                return;
            }

            _refreshFormulaDetail = value;
            OnPropertyChanged();
        }
    }

    private NorrorelMenuItemCollection _formulasButtons;
    public NorrorelMenuItemCollection FormulasButtons {
        get => _formulasButtons;
        set {
            if (Equals(_formulasButtons, value)) {
                return;
            }

            _formulasButtons = value;
            OnPropertyChanged();
        }
    }

    private NorrorelMenuButton _actionsButton;

    protected NorrorelMenuButton ActionsButton {
        get => _actionsButton;
        set {
            if (Equals(_actionsButton, value)) {
                return;
            }

            _actionsButton = value;
            OnPropertyChanged();
        }
    }

    public NorrorelUserSettingKey FormulasGridSettingKey => UserSettingKey.FP_Edit_Formulas_Grid;

    private INorrorelGridContext _formulasContext;
    /// <summary>
    /// SelectedListFormula, FormulaDetailHeader and CanModifyFormula all read the context's
    /// selected item, so replacing the context raises their notifications as well.
    /// </summary>
    public INorrorelGridContext FormulasContext {
        get => _formulasContext;
        set {
            if (Equals(_formulasContext, value)) {
                return;
            }

            _formulasContext = value;
            OnPropertyChanged(nameof(SelectedListFormula));
            OnPropertyChanged(nameof(FormulaDetailHeader));
            OnPropertyChanged(nameof(CanModifyFormula));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The grid reads this through its DynamicFixedFilter lambda, so assigning a new filter changes
    /// the visible rows without rebuilding the grid context.
    /// </summary>
    private NorrorelFilter<FormulaProjectFormula> _formulaSiteFilter;
    public NorrorelFilter<FormulaProjectFormula> FormulaSiteFilter {
        get => _formulaSiteFilter;
        set {
            if (Equals(_formulaSiteFilter, value)) {
                return;
            }

            _formulaSiteFilter = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Holds the site id last passed to OnAfterSiteFilterSelected. A value of -1 means no site
    /// restriction.
    /// </summary>
    private int _selectedSiteForFilterId;
    public int SelectedSiteForFilterId {
        get => _selectedSiteForFilterId;
        set {
            if (_selectedSiteForFilterId == value) {
                return;
            }

            _selectedSiteForFilterId = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Needs both the selected row's read permission and this view's read access. It is false when
    /// no row is selected.
    /// </summary>
    public bool CanModifyFormula => SelectedListFormula?.HasReadPermission == true && HasAccessRead;

    /// <summary>
    /// Full formula templates keyed by template id, filled lazily by GetFullCachedFormulaTemplate.
    /// Nothing in this class removes entries, so each template is fetched at most once per view
    /// model.
    /// </summary>
    private Dictionary<int, TFormulaTemplate> _cachedFullFormulaTemplates = new();

    protected Dictionary<int, TFormulaTemplate> CachedFullFormulaTemplates {
        get => _cachedFullFormulaTemplates;
        set {
            if (Equals(_cachedFullFormulaTemplates, value)) {
                return;
            }

            _cachedFullFormulaTemplates = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Compared with SelectedFormulaSelectedTabIndex in SelectedFormulaTabChanged. Any other index
    /// initializes no panel.
    /// </summary>
    private const int SelectedFormulaTabComposition = 0;
    private const int SelectedFormulaTabAnalysis = 1;
    private const int SelectedFormulaTabParameters = 2;

    private int _selectedFormulaSelectedTabIndex;
    public int SelectedFormulaSelectedTabIndex {
        get => _selectedFormulaSelectedTabIndex;
        set {
            if (_selectedFormulaSelectedTabIndex == value) {
                return;
            }

            _selectedFormulaSelectedTabIndex = value;
            OnPropertyChanged();
        }
    }

    private FormulaCompositionControlViewModel<TFormula> _selectedFormulaCompositionControl;
    public FormulaCompositionControlViewModel<TFormula> SelectedFormulaCompositionControl {
        get => _selectedFormulaCompositionControl;
        set {
            if (Equals(_selectedFormulaCompositionControl, value)) {
                return;
            }

            _selectedFormulaCompositionControl = value;
            OnPropertyChanged();
        }
    }

    private FormulaAnalysisControlViewModel<TFormula> _selectedFormulaAnalysisControl;

    public FormulaAnalysisControlViewModel<TFormula> SelectedFormulaAnalysisControl {
        get => _selectedFormulaAnalysisControl;
        // Private setter. The control is created once in OnInitialized and is afterwards only
        // cleared and re-initialized.
        private set {
            if (Equals(_selectedFormulaAnalysisControl, value)) {
                return;
            }

            _selectedFormulaAnalysisControl = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IFormulaProjectFormulasViewModel
                .SelectedFormulaAnalysisControl));
        }
    }

    /// <summary>
    /// Exposes the generic analysis control under the non-generic interface type.
    /// </summary>
    IFormulaAnalysisControlViewModel IFormulaProjectFormulasViewModel.SelectedFormulaAnalysisControl => SelectedFormulaAnalysisControl;

    private FormulaExtraInformationViewModel<TFormula> _selectedFormulaExtraInformationOnTopControl;
    public FormulaExtraInformationViewModel<TFormula> SelectedFormulaExtraInformationOnTopControl {
        get => _selectedFormulaExtraInformationOnTopControl;
        set {
            if (Equals(_selectedFormulaExtraInformationOnTopControl, value)) {
                return;
            }

            _selectedFormulaExtraInformationOnTopControl = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The order is required. The grid context must exist before CreateFormulasButtons reads its
    /// context menu, and all three detail controls must exist before SelectedFormulaChanged calls
    /// Clear on them.
    /// </summary>
    public override async Task OnInitialized() {
        await base.OnInitialized();

        // Looks up one external constraint by id. An unknown id leaves the description null.
        int? referenceExternalConstraintId = new ApplicationSettings(ClientContext).ReferenceExternalConstraintId;
        if (referenceExternalConstraintId.HasValue) {
            IList<ListExternalConstraint> externalConstraints = await ApiClient.GetListObjects<ListExternalConstraint>(
                ApiFilter.ForField("Id", referenceExternalConstraintId.Value), false);
            ExternalConstraintDescription = externalConstraints.FirstOrDefault()?.DescriptionOrNoDescription;
        }

        // The layout setting is keyed per user template through the parent, so different project
        // templates keep separate layouts.
        LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(
            FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(LayoutControlUserSettingKey));

        CreateAndSetFormulasContext();

        CreateFormulasButtons();

        // Only the Total part of the template's analysis grid settings is used for this panel.
        List<NorrorelGridTemplateSetting> analysisTotalGridTemplateSettings =
            TemplateSettingsHelper.GetAnalysisGridSettings<FormulaProjectAnalysisGridFieldKey>(
                ProjectTemplate.TemplateSettings.FormulaAnalysisGridSettings, TemplateSettingsHelper.AnalysisGridType.Total);
        // The six permission callbacks are positional. The second and fourth follow the subclass's
        // limit and nutrient-target flags; the others are fixed true or false.
        SelectedFormulaAnalysisControl = FormulaAnalysisControlViewModel<TFormula>
            .CreateInstanceForProject(Controller, analysisTotalGridTemplateSettings)
            .WithFunctionPermissions(
                () => true,
                () => HasFunctionManageLowerAndUpperLimits,
                () => true,
                () => HasFunctionManageNutrientTargets,
                () => false,
                () => false);

        List<NorrorelGridTemplateSetting> compositionGridTemplateSettings =
            TemplateSettingsHelper.GetCompositionGridSettings<FormulaProjectCompositionGridFieldKey>(ProjectTemplate.TemplateSettings
                .FormulaCompositionGridSettings);

        SelectedFormulaCompositionControl = FormulaCompositionControlViewModel<TFormula>.CreateInstanceForProject<TFormula>(
            Controller,
            compositionGridTemplateSettings);

        // The composition control receives the same limit flag as a callback, so it stays
        // consistent with the analysis control.
        SelectedFormulaCompositionControl.HasFunctionManageLowerAndUpperLimits = () => HasFunctionManageLowerAndUpperLimits;

        SelectedFormulaExtraInformationOnTopControl = FormulaExtraInformationViewModel<TFormula>.CreateInstanceForProject();

        // Starts on the project's first formula, or null for an empty project, and loads the
        // detail panels explicitly by awaiting SelectedFormulaChanged.
        FormulasContext.SelectedItem = Entity.Formulas.FirstOrDefault();
        await SelectedFormulaChanged(FormulasContext.SelectedItem as FormulaProjectFormula);
    }

    public override async Task OnActivated() {
        await base.OnActivated();

        // Applies a refresh that was deferred while this part was inactive, then clears the flag
        // so the next activation does not reload again.
        if (RefreshFormulaDetail) {
            await SelectedFormulaChanged(FormulasContext.SelectedItem as FormulaProjectFormula);
            RefreshFormulaDetail = false;
        }
    }

    /// <summary>
    /// After the project entity is reloaded, the grid context and buttons are rebuilt and the first
    /// formula is selected again. This is skipped before initialization, because OnInitialized does
    /// the same work and the detail controls do not exist yet.
    /// </summary>
    protected override async Task OnAfterEntityRefresh() {
        await base.OnAfterEntityRefresh();

        if (IsInitialized) {
            CreateAndSetFormulasContext();

            CreateFormulasButtons();

            FormulasContext.SelectedItem = Entity.Formulas.FirstOrDefault();
            await SelectedFormulaChanged(FormulasContext.SelectedItem as FormulaProjectFormula);
        }
    }

    /// <summary>
    /// Price changes only take effect in the detail panels on the next activation.
    /// </summary>
    public void OnAfterPricelistChanged() {
        RefreshOnNextActivate();
    }

    public void OnAfterBatchWeightChanged() {
        RefreshOnNextActivate();
    }

    /// <summary>
    /// Only a change to the formula currently shown marks the panels stale. With nothing selected,
    /// the left side compares against null.
    /// </summary>
    public void SetSelectedFormulaChanged(NorrorelTypedId formulaTypedId) {
        if (formulaTypedId == SelectedFormula?.GetTypedId()) {
            RefreshOnNextActivate();
        }
    }

    public Task OnAfterExecuteEquation() {
        return RefreshInstantlyOrDelayed();
    }

    public Task OnAfterOptimize() {
        return RefreshInstantlyOrDelayed();
    }

    /// <summary>
    /// Stays false before initialization, because OnInitialized will load the first formula in any
    /// case.
    /// </summary>
    public void RefreshOnNextActivate() {
        RefreshFormulaDetail = IsInitialized;
    }

    /// <summary>
    /// Reloads at once only when the part is both initialized and visible. Otherwise the reload
    /// waits for the next OnActivated; before initialization no reload is scheduled at all.
    /// </summary>
    protected async Task RefreshInstantlyOrDelayed() {
        if (IsInitialized && IsActive)
            await SelectedFormulaChanged(FormulasContext.SelectedItem as FormulaProjectFormula);
        else
            RefreshOnNextActivate();
    }

    /// <summary>
    /// Builds a site filter on the formula's SiteId. For example, siteId 7 shows only rows whose
    /// formula has SiteId 7, while -1 gives an empty filter that shows all rows. The call is
    /// ignored before initialization.
    /// </summary>
    public Task OnAfterSiteFilterSelected(int siteId) {
        if (IsInitialized) {
            NorrorelFilter<FormulaProjectFormula> filter = new NorrorelFilter<FormulaProjectFormula>();

            if (siteId != -1) {
                filter.AddFilterField(
                    NorrorelBooleanOperator.None,
                    x => x.Formula.SiteId,
                    NorrorelFilterOperator.Equal,
                    siteId,
                    NorrorelFilterFieldParenthesisMode.None);
            }

            FormulaSiteFilter = filter;

            SelectedSiteForFilterId = siteId;

            // When the grid has no selection, the first row still visible under the new filter is
            // selected. This leaves null if the filter hides every row.
            if (FormulasContext?.SelectedItem == null) {
                List<FormulaProjectFormula> listFormulas = FormulasContext?.VisibleItems?.Invoke().OfType<FormulaProjectFormula>().ToList();
                FormulasContext.SelectedItem = listFormulas?.FirstOrDefault();
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// A customer id of -1 marks a generic project. The flag chooses both the button label and the
    /// permission version that template filtering checks.
    /// </summary>
    protected NorrorelMenuButton CreateNewFormulaButton() {
        _isCustomerSpecificProject = Entity.Customer.Id != -1;

        if (_isCustomerSpecificProject) {
            return GetNewFormulaButton(BestmixToken.UiLabel_CreateCustomerSpecificItem, new HashSet<string>(new[] {
                PermissionVersions.HasCustomerPermissionVersion.Customer.Name
            }));
        }

        return GetNewFormulaButton(BestmixToken.UiLabel_CreateNew, new HashSet<string>(new[]
        {
            PermissionVersions.HasCustomerPermissionVersion.General.Name
        }));
    }

    /// <summary>
    /// Split button whose own command does nothing and is enabled only outside view mode. Formulas
    /// are actually created by picking a template from its drop-down list.
    /// </summary>
    private NorrorelMenuButton GetNewFormulaButton(NorrorelTranslateToken token, HashSet<string> specificPermissions) {
        NorrorelMenuButton newFormulaButton = new NorrorelMenuButton(token.WithParams(Entity.ForFormulaType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), null,
            CommandBuilder.Create(() => { }, () => !IsViewMode), () => HasAccessRead) {
            Type = NorrorelMenuButton.ButtonType.Split,
            AutomationTokenParams = new List<NorrorelTranslateToken> { Entity.ForFormulaType.TranslateToken }
        };

        newFormulaButton.Items.Add(GetFormulaTemplatesForNewFormulaButton(specificPermissions));
        return newFormulaButton;
    }

    /// <summary>
    /// Templates are sorted by description and shown only when readable. Picking one runs
    /// CreateSelected, and the list is enabled only with update access.
    /// </summary>
    private NorrorelMenuButtonList GetFormulaTemplatesForNewFormulaButton(HashSet<string> specificPermissions) {
        return new NorrorelMenuButtonList(
            GetFormulaTemplates(specificPermissions).OrderBy(x => x.DescriptionOrNoDescription).ToList(),
            GetFilterForReadPermission(),
            Entity.ForFormulaType.Image,
            CommandBuilder.CreateAsync(CreateSelected),
            () => HasAccessUpdate) {
            DisplayMemberPath = nameof(IListFormulaTemplate.DescriptionOrNoDescription)
        };
    }

    /// <summary>
    /// Keeps the parent's templates for which the user holds Create permission on the Recipe domain
    /// type (for a RecipeProject) or the Ration domain type (otherwise), checked through the
    /// TemplateId security property and limited to the given permission versions.
    /// </summary>
    private List<IListFormulaTemplate> GetFormulaTemplates(HashSet<string> specificPermissions) {
        return Permissions.FilterForGivenDomainTypeSecurityProperty<IListFormulaTemplate>(
            FormulaProjectEditViewModel.AllTemplates,
            (Entity is RecipeProject ? BestmixDomainType.Recipe : BestmixDomainType.Ration),
            "TemplateId",
            EntityPermission.Create,
            specificPermissions);
    }

    private NorrorelFilter<IListFormulaTemplate> GetFilterForReadPermission() {
        NorrorelFilter<IListFormulaTemplate> filter = new NorrorelFilter<IListFormulaTemplate>();
        filter.AddFilterField(
            NorrorelBooleanOperator.None,
            x => x.HasReadPermission,
            NorrorelFilterOperator.Equal,
            true,
            NorrorelFilterFieldParenthesisMode.None);
        return filter;
    }

    /// <summary>
    /// Receives the picked menu item and passes its subtype and id on as the chosen template.
    /// </summary>
    private async Task CreateSelected(object template) {
        IListFormulaTemplate listTemplate = template as IListFormulaTemplate;
        int? chosenTemplateId = listTemplate.Id;
        await CreateNewFormula(listTemplate.DomainSubType, chosenTemplateId);
    }

    /// <summary>
    /// Lets SelectedFormulaChangedAsync wait for a create in progress, so a newly added row is not
    /// loaded before the save finishes. Its result is the saved formula, or default on cancel or
    /// failure. Nothing here resets it to null, so after the first create later awaits complete at
    /// once.
    /// </summary>
    private TaskCompletionSource<TFormula> _createNewFormulaTask;

    protected TaskCompletionSource<TFormula> CreateNewFormulaTask {
        get => _createNewFormulaTask;
        set {
            if (Equals(_createNewFormulaTask, value)) {
                return;
            }

            _createNewFormulaTask = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Flow: check customer permission, show the create dialog, compute visual amounts, save,
    /// reopen the saved formula, add it to the project, register its working copy, extend the site
    /// filter list, then open the editor.
    /// </summary>
    private async Task CreateNewFormula(NorrorelDomainSubType subtype, int? chosenTemplateId) {
        // Overrides the pricelists with the project's own. For example, a project without an
        // ingredient pricelist gets 0, and a non-ration project always gets 0 for the concentrate
        // override.
        WorkingDataSet workingDataSet = new WorkingDataSet(ClientContext) {
            IngredientPricelistIdOverride = Entity.IngredientPricelistId ?? 0,
            ConcentrateIngredientPricelistIdOverride = (Entity as RationProject)?.ConcentrateIngredientPricelistId ?? 0
        };

        ListCustomer customer = ApiClient.ListObjectCache.Get<ListCustomer>(Entity.CustomerId);

        // Generic projects skip the customer check. Customer-specific projects need Create
        // permission on that customer, and otherwise get a message box instead.
        if (!_isCustomerSpecificProject || (_isCustomerSpecificProject && CanUserCreateEntityWithSpecificCustomer(Entity.CustomerId, customer))) {
            // Created before the dialog opens, so any selection load started meanwhile waits until
            // this create settles.
            CreateNewFormulaTask = new TaskCompletionSource<TFormula>();

            FormulaCreateDialogViewModel<TFormula> dialog;

            // The wait cursor and busy indicator cover only the dialog's preparation, not the time
            // the window is open.
            using (IWaitCursor cursor = WaitCursor.CreateWaitCursor()) {
                using (new BusyIndicator(this)) {
                    dialog = new FormulaCreateDialogViewModel<TFormula>(
                        new NorrorelFilter<ListCustomer>(
                            x => x.Id, Entity.CustomerId));

                    await dialog.CreateNew(subtype, chosenTemplateId, null, false, Entity.CustomerId, Entity.IngredientPricelistId, true, _isCustomerSpecificProject, false);
                }
            }

            // Modal window. A false result means the user cancelled.
            bool dialogResult = await DialogProvider.ShowWindow(dialog, true, this);

            if (dialogResult) {
                TFormula formulaEntity = dialog.Entity;

                BestmixSharedBusinessServices bestmixSharedBusinessServices = new BestmixSharedBusinessServices(SharedBusinessServices);
                FormulaCalculateCompositionAmountsHelper formulaHelper = new FormulaCalculateCompositionAmountsHelper(bestmixSharedBusinessServices, null);
                // Visual amounts are computed on the formula itself and then from its formula
                // cache before it is serialized and saved.
                await formulaHelper.CalculateVisualAmountsFormula(formulaEntity, formulaEntity);
                await formulaHelper.CalculateVisualAmountsMain(formulaEntity, formulaEntity.FormulaRelatedData.FormulaCache, true);

                try {
                // Saves without a working copy, then reopens the formula by the saved id so that
                // formulaEntity becomes the server's version with its WorkingCopyId, before the
                // project's formula list is extended.
                FunctionResponse response = await ExecuteFunction(NorrorelApiFunction.SaveEntityWithoutWorkingCopy, formulaEntity, new FunctionArgument {
                    Json = formulaEntity.ToJsonWithoutRelatedData(),
                });

                SaveFormulaResult result = response.Result.Json.FromJson<SaveFormulaResult>();
                formulaEntity = await ApiClient.Open<TFormula>(result.SavedFormula.Id);

                await ExecuteFunction(ApiFunction.ProjectAddFormulas, Entity, new FunctionArgument().WithIntList(new List<int> { formulaEntity.Id }));

                // Registers the new formula's working copy under the project so it is handled
                // together with the project's own working copy.
                Entity.SubWorkingCopies.Add(new SubWorkingCopy {
                    DomainObjectId = formulaEntity.Id,
                    DomainTypeName = formulaEntity.GetMappedDomainType().Name,
                    WorkingCopyId = formulaEntity.WorkingCopyId,
                });

                CreateNewFormulaTask.SetResult(formulaEntity);
                } catch {
                    // Releases any selection load waiting on this task, using TrySetResult in case
                    // it is already completed, and then rethrows the original exception.
                    CreateNewFormulaTask.TrySetResult(default);
                    throw;
                }

                // If the new formula's site is missing from the parent's site filter list and is
                // found in the cache, the list is rebuilt with that site added and sorted by
                // description.
                if (!FormulaProjectEditViewModel.SitesForFilter.Select(x => x.Id).Contains(formulaEntity.SiteId)) {
                    ListSite listSite = SharedBusinessServices.ListObjectCache.Get<ListSite>(formulaEntity.SiteId);
                    if (listSite != null) {
                        List<ListSite> sitesForFilter = FormulaProjectEditViewModel.SitesForFilter.Append(listSite).OrderBy(x => x.DescriptionText).ToList();
                        FormulaProjectEditViewModel.SitesForFilter.ReplaceAll(sitesForFilter);
                    }
                }

                // Opens the new formula in the editor right after it is created.
                await EditFormula(formulaEntity);
            }

            else {
                // Completes the task on cancel, so waiting selection loads are not blocked.
                CreateNewFormulaTask.SetResult(default);
            }

            // Clears the pricelist overrides that were set on the working data set at the start.
            workingDataSet.IngredientPricelistIdOverride = null;
            workingDataSet.ConcentrateIngredientPricelistIdOverride = null;
        }

        else {
            // The message names the customer by code and description.
            DialogProvider.ShowMessageBox(this,
                BestmixToken.MsgBox_NoCreatePermissionsForSpecificCustomer.WithParams(customer.Code,
                    customer.DescriptionOrNoDescription), BestmixToken.MsgBox_NoPermissions);
        }
    }

    /// <summary>
    /// Any customer id of -1 or below counts as no customer and returns true. Other ids need Create
    /// permission through the CustomerId foreign key, checked only against the customer permission
    /// version.
    /// </summary>
    private bool CanUserCreateEntityWithSpecificCustomer(int customerId, ListCustomer listCustomer) {
        if (customerId > -1) {
            return Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(listCustomer,
                _domainType, nameof(Entity.CustomerId), customerId.ToString(), EntityPermission.Create, false, false,
                specificVersionsToCheck: new HashSet<string> {
                    PermissionVersions.HasCustomerPermissionVersion.Customer.Name
                });
        }

        return true;
    }

    /// <summary>
    /// The actions button shows the grid's context menu items, so the grid context must be built
    /// first. The plus button is optional: a null from the subclass is skipped, and otherwise it
    /// comes before the actions button.
    /// </summary>
    private void CreateFormulasButtons() {
        ActionsButton = new NorrorelMenuButton(NorrorelTranslateToken.Button_Actions, NorrorelImage.Dots, null, () => true);
        SetActionsButtonItems();

        FormulasButtons = new NorrorelMenuItemCollection();

        NorrorelMenuItem plusButton = CreatePlusButton();
        if (plusButton != null)
            FormulasButtons.Add(plusButton);

        FormulasButtons.Add(ActionsButton);
    }

    private void SetActionsButtonItems() {
        // Reuses the same item collection as the grid's right-click menu, so both offer the same
        // commands.
        if (ActionsButton != null) {
            ActionsButton.Items = FormulasContext?.ContextMenuItems;
        }
    }

    protected abstract NorrorelMenuItem CreatePlusButton();

    /// <summary>
    /// Lets the parent update the project first. The first added formula is then selected: the
    /// selection is cleared and set to the matching row of Entity.Formulas. Nothing changes when
    /// that formula is already selected or when the input is empty.
    /// </summary>
    protected async Task AddFormulasToProject(IEnumerable<TListFormula> listObjects) {
        await FormulaProjectEditViewModel.OnAfterFormulasAdded();

        int? id = listObjects.FirstOrDefault()?.Id;
        if (id.HasValue) {
            if (!(FormulasContext.SelectedItem is FormulaProjectFormula current && current.Id == id)) {
                FormulasContext.SelectedItem = null;
                FormulasContext.SelectedItem = Entity.Formulas.FirstOrDefault(x => x.Id == id);
            }
        }
    }

    /// <summary>
    /// Builds a new grid over Entity.Formulas with columns, a context menu, a site filter and
    /// callbacks, then replaces FormulasContext with it.
    /// </summary>
    private void CreateAndSetFormulasContext() {

        ApplicationSettings applicationSettings = new ApplicationSettings(ClientContext);

        NorrorelGridContext<FormulaProjectFormula> ctx = new NorrorelGridContext<FormulaProjectFormula>();

        // Status text whose cell background comes from FormulaProjectFormulaDecorator.
        ctx.AddFieldText(BestmixToken.Field_OptimizationStatus, x => x.Status)
           .WithDecorator<FormulaProjectFormula>(FormulaProjectFormulaDecorator, x => x.OptimizationStatus);

        ctx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Formula.Code, x => x.Image);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Formula.DescriptionText);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Formula.ExtendedDescriptionText)
           .WithIsVisible(false);

        ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Formula.Site.DescriptionOrNoDescription);

        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Formula.Customer.DescriptionOrNoDescription);

        // The version and status columns exist only when the matching application settings are on,
        // and the status column starts hidden.
        if (applicationSettings.UseRecipeVersions) {
            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Formula.Version);
        }

        if (applicationSettings.UseRecipeStatuses) {
            ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Formula.Status.DescriptionOrNoDescription)
               .WithIsVisible(false);
        }

        // Decimal places come from the controller, so prices and weights match the rest of the
        // project.
        ctx.AddFieldNumeric(BestmixToken.Field_Price, x => x.Price, numberOfDecimals: Controller.PriceValuesDecimals);

        ctx.AddFieldNumeric(BestmixToken.Field_Weight, x => x.Weight, numberOfDecimals: Controller.CompositionDecimals);

        // Sorts by display sequence, with rows lacking a sequence always placed last whatever the
        // sort direction.
        ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Sequence, x => x.DisplaySequence)
           .WithCustomSortHandler(new BestmixCustomSortBySequenceHandler(NullValuesSortMode.AlwaysLast));

        ctx.AddFieldCheckBox(BestmixToken.Field_Use, x => x.Use);

        NorrorelTranslateToken copyToken = BestmixToken.Button_Copy_WithParams
            .WithParamsToLower(NorrorelDomainType.GetByType<TListFormula>().TranslateToken.TokenTranslatedValue
                .ToLowerWithUiLanguageCapitalization());

        // Copy is also bound to Ctrl+C and is enabled only with a selection outside view mode.
        ICommand copyFormulaCommand = CommandBuilder.CreateAsync(async () => {
                await CopyFormula(ctx.SelectedItems);
            }, () => ctx.SelectedItems != null &&
                !IsViewMode, Key.C, ModifierKeys.Control);

        // Context menu order: remove (also on the Delete key), edit, copy, then the new-formula
        // split button.
        ctx.ContextMenuItems = new NorrorelMenuItemCollection {
            new NorrorelMenuButton(BestmixToken.Button_RemoveEntities.WithParamsToLower(NorrorelDomainType.GetByType<TListFormula>().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), NorrorelImage.Delete,
                                CommandBuilder.CreateAsync(async _ => {
                                    await Remove(ctx.SelectedItems);
                                }, key: Key.Delete), () => HasAccessRead) {
                AutomationTokenParams = new List<NorrorelTranslateToken> { NorrorelDomainType.GetByType<TListFormula>().TranslateToken }
            },
            new NorrorelMenuButton(BestmixToken.Button_Edit_WithParams.WithParams(Entity.ForFormulaType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), NorrorelImage.Edit,
                                CommandBuilder.CreateAsync(async () => {
                                    await EditFormula(ctx.SelectedItem);
                                }, () => ctx.SelectedItem != null), () => CanModifyFormula) {
                AutomationTokenParams = new List<NorrorelTranslateToken> { Entity.ForFormulaType.TranslateToken }
            },
            new NorrorelMenuButton(copyToken, NorrorelImage.Copy, copyFormulaCommand, () => CanModifyFormula) { AutomationTokenParams = new List<NorrorelTranslateToken> { NorrorelDomainType.GetByType<TListFormula>().TranslateToken } },
            CreateNewFormulaButton()
        };

        // Both are lambdas, so a new site filter or a replaced formula list on Entity is picked up
        // without rebuilding the context.
        ctx.DynamicFixedFilter = () => FormulaSiteFilter;
        ctx.DynamicItems = () => Entity.Formulas;
        // Each grid selection change runs SelectedFormulaChanged, and a double-clicked row opens
        // the editor.
        ctx.SelectedItemChanged = SelectedFormulaChanged;
        ctx.RowDoubleClicked += EditFormula;
        ctx.ShowAutoFilterRow = true;
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(FormulasGridSettingKey));

        FormulasContext = ctx;
    }

    /// <summary>
    /// Does nothing on an empty selection. When locking applies and acquiring the locks is
    /// cancelled, the copy is abandoned before any dialog opens.
    /// </summary>
    private async Task CopyFormula(NorrorelObservableCollection<FormulaProjectFormula> selectedItems) {
        if (selectedItems == null || !selectedItems.Any()) {
            return;
        }

        List<NorrorelTypedId> selectedIds = selectedItems.Select(x => NorrorelTypedId.Create(x.FormulaTypeName, x.Id)).ToList();
        if (EntityLockHelper.ShouldLockEntities(Entity, Permissions, IsViewMode)) {
            LockResult lockResult = await Controller.ProjectEditLockStrategy.TryGetLocksOnFormulaAddingToProject(Entity, selectedIds, this);
            if (lockResult == LockResult.CancelCurrentAction) {
                return;
            }
        }

        // The first selected row's type chooses the dialog for the whole selection. Any type other
        // than recipe or ration opens no dialog, but the parent is still notified.
        if (selectedItems.First().FormulaTypeName == BestmixDomainType.Recipe.Name) {
            await ShowCopyMethodDialog<ListRecipe>(selectedItems);
        }

        else if (selectedItems.First().FormulaTypeName == BestmixDomainType.Ration.Name) {
            await ShowCopyMethodDialog<ListRation>(selectedItems);
        }

        await FormulaProjectEditViewModel.OnAfterFormulasAdded();

    }

    /// <summary>
    /// Resolves the selected rows to cached list objects of T. The project counts as generic when
    /// the first formula's customer id is -1, and that flag and its negation are passed to the
    /// dialog.
    /// </summary>
    private Task ShowCopyMethodDialog<T>(NorrorelObservableCollection<FormulaProjectFormula> selectedItems)
        where T : ListObject, IListFormula, new() {
        List<IListFormula> listObjectFormulas = selectedItems.Select(item => ApiClient.ListObjectCache.Get<T>(item.Id))
            .Cast<IListFormula>().ToList();

        bool isGenericProject = listObjectFormulas.First().CustomerId == -1;

        SelectCopyMethodFromFormulaProjectDialogViewModel<T> dialog = new SelectCopyMethodFromFormulaProjectDialogViewModel<T>(
            this,
            isGenericProject,
            !isGenericProject,
            false,
            listObjectFormulas,
            (FormulaProject)Entity,
            Controller,
            FormulaProjectEditViewModel.TabManager);

        return DialogProvider.ShowDialog(dialog, this);
    }

    /// <summary>
    /// Colours the status cell by the row's optimization status name at half opacity.
    /// </summary>
    private NorrorelGridCellDecoration FormulaProjectFormulaDecorator(RowCellValue rowCellValue) {
        FormulaProjectFormula formulaProjectFormula = (FormulaProjectFormula)rowCellValue.CurrentRow;

        return new NorrorelGridCellDecoration() {
            BackgroundColor = BestmixFormulaOptimizationStatus.GetColorByStatusName(formulaProjectFormula.OptimizationStatusName),
            BackgroundOpacity = 0.5
        };
    }

    /// <summary>
    /// Asks for confirmation, chooses the row to select after removal, removes the rows through the
    /// API, notifies the parent, then recomputes the empty state of the detail grids.
    /// </summary>
    private async Task Remove(NorrorelObservableCollection<FormulaProjectFormula> formulasContextSelectedItems) {
        if (formulasContextSelectedItems.Any()) {
            if (DialogProvider.ShowMessageBox(this,
                                              BestmixToken.MsgBox_RemoveSelectedEntities.WithParamsToLower(NorrorelDomainType.GetByType<TListFormula>().TranslateToken
                                                  .TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                                              BestmixToken.MsgBox_RemoveSelectedEntitiesTitle.WithParamsToLower(NorrorelDomainType.GetByType<TListFormula>().TranslateToken
                                                  .TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                                              MsgBoxButton.YesNo, MsgBoxImage.Question) == true) {
                // Uses the highest index among the selected rows. For example, with formulas A, B,
                // C, D and B and C selected, the index is 2.
                int removedIndex = formulasContextSelectedItems.Max(x => Entity.Formulas.IndexOf(x));

                FormulaProjectFormula formulaToSelect;

                // When that row is the last one, the new selection is read after removal, for
                // example removing A and D leaves C. Otherwise the following row is taken before
                // removal while it can still be indexed, for example D in the B and C case.
                if (Entity.Formulas[removedIndex] == Entity.Formulas.Last()) {
                    await ExecuteFunction(ApiFunction.RemoveFormulaFromProject, Entity, new FunctionArgument()
                        .WithIntList(formulasContextSelectedItems.Select(x => x.Id)));
                    formulaToSelect = Entity.Formulas.LastOrDefault();
                }

                else {
                    formulaToSelect = Entity.Formulas.ElementAtOrDefault(removedIndex + 1) ?? Entity.Formulas.FirstOrDefault();
                    await ExecuteFunction(ApiFunction.RemoveFormulaFromProject, Entity, new FunctionArgument()
                        .WithIntList(formulasContextSelectedItems.Select(x => x.Id)));
                }

                await FormulaProjectEditViewModel.OnAfterFormulasRemoved(formulasContextSelectedItems.Select(x => x.FormulaTypedId));

                FormulasContext.SelectedItem = formulaToSelect;

                // The panels may now show nothing, so their empty-state display is recalculated.
                SelectedFormulaCompositionControl.DetermineCurrentEmptyStateCallback(SelectedFormulaCompositionControl.CompositionContext, false);
                SelectedFormulaAnalysisControl.DetermineCurrentEmptyStateCallback(SelectedFormulaAnalysisControl.AnalysisContext, false);
            }
        }
    }

    /// <summary>
    /// Stores the running load so that EditFormula can await it.
    /// </summary>
    private Task SelectedFormulaChanged(FormulaProjectFormula arg) {
        _selectTask = SelectedFormulaChangedAsync(arg);
        return _selectTask;
    }

    /// <summary>
    /// Shows busy on this view and the grid. The panels are cleared before loading, so stale data
    /// never remains, and a null selection leaves them empty.
    /// </summary>
    private async Task SelectedFormulaChangedAsync(FormulaProjectFormula arg) {

        using (new BusyIndicator(this, FormulasContext)) {
            NotifyOfPropertyChange(()=>FormulaDetailHeader);
            NotifyOfPropertyChange(()=>CanModifyFormula);
            SelectedFormulaCompositionControl.SetHasProjectSelectedFormula(arg);
            SelectedFormulaAnalysisControl.SetHasProjectSelectedFormula(arg);
            SelectedFormulaCompositionControl.Clear();
            SelectedFormulaAnalysisControl.Clear();
            SelectedFormulaExtraInformationOnTopControl.Clear();

            if (arg != null) {
                // Waits for a create in progress so that a row added by it is only loaded after
                // the save.
                if (CreateNewFormulaTask != null) {
                    await CreateNewFormulaTask.Task;
                }
                // Loads the full formula through the parent, which receives the list row's id.
                SelectedFormula = await FormulaProjectEditViewModel.GetFormula(arg.Id);

                if (SelectedFormula == null) {
                    // this can happen when removing all the formulas while one of them is not saved yet.
                    FormulasContext.SelectedItem = null;
                    return;
                }

                // The formula's template is needed to fill the reference nutrient before the
                // current tab's panel is initialized.
                TFormulaTemplate fullFormulaTemplate = await GetFullCachedFormulaTemplate();
                SharedFormulaHelper.FillReferenceNutrientOnTop(SelectedFormula, fullFormulaTemplate);
                await SelectedFormulaTabChanged();
            }
        }
    }

    /// <summary>
    /// Rows without read permission are ignored. The pending selection load is awaited so the
    /// editor does not race the detail panels, and then the full formula is fetched through the
    /// parent.
    /// </summary>
    private async Task EditFormula(FormulaProjectFormula formula) {
        if (!formula.Formula.HasReadPermission) {
            return;
        }

        TFormula formulaToEdit;

        using (new BusyIndicator(this, FormulasContext)) {
            if (_selectTask != null) {
                await _selectTask;
            }

            formulaToEdit = await FormulaProjectEditViewModel.GetFormula(formula.Id);
        }

        await EditFormula(formulaToEdit);
    }

    /// <summary>
    /// Chooses the recipe or ration editor by project type. A recipe whose formula has allergens
    /// gets allergens and claims recalculated first. Any other project type throws.
    /// </summary>
    private async Task EditFormula(TFormula formulaToEdit) {
        ViewModelBase formulaViewModel;

        using (new BusyIndicator(this, FormulasContext)) {
            FormulaEditViewModelFactory factory = new FormulaEditViewModelFactory();

            if (Entity is RecipeProject recipeProject) {
                RecipeTemplate recipeTemplate = await SharedBusinessServices.DomainObjectCache.Cache<RecipeTemplate>(formulaToEdit.TemplateId);
                if (formulaToEdit is IHasAllergens) {
                    await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaCalculateAllergensAndClaims, formulaToEdit);
                }

                formulaViewModel = factory.CreateFormulaProjectRecipeEditDialogViewModelOpenedFromProject(recipeTemplate, formulaToEdit,
                    (FormulaProject)Entity, Controller, FormulaProjectEditViewModel.TabManager);
            }

            else if (Entity is RationProject rationProject) {
                RationTemplate rationTemplate = await SharedBusinessServices.DomainObjectCache.Cache<RationTemplate>(formulaToEdit.TemplateId);

                formulaViewModel = factory.CreateFormulaProjectRationEditDialogViewModelOpenedFromProject(rationTemplate, formulaToEdit,
                    (FormulaProject)Entity, Controller, FormulaProjectEditViewModel.OnAfterEquationExecuted);
            }

            else {
                throw new NorrorelException(NorrorelExceptionCode.DomainException, $"{Entity.GetType()} is not a valid project type");
            }
        }

        // Shown outside the busy indicator. Only a true result applies changes.
        bool dialogResult = await DialogProvider.ShowWindow(formulaViewModel, true, this);

        if (dialogResult) {
            // if the constraints changed: make the project dirty
            if ((formulaViewModel as FormulaEditViewModel<TFormula>).Entity.ChangeManagement.ConstraintsChanged) {
                ((FormulaProject)Entity).ChangeManagement.FormulaProjectChanges.MakeDirty(FormulaProjectChanges.Constraints);
                ((FormulaProject)Entity).ChangedFormulaIds.Add(formulaToEdit.Id);
            }

            // Marks the formula as changed in the parent, reloads its row so the panels show the
            // edited data, keeps the edited sequence on the row, and then notifies the parent.
            FormulaProjectEditViewModel.SetHasChangesFormula(formulaToEdit.Id, true, true);

            FormulaProjectFormula formulaProjectFormula = ((FormulaProject)Entity).Formulas.FirstOrDefault(x => x.Id == formulaToEdit.Id);

            await SelectedFormulaChanged(formulaProjectFormula);
            formulaProjectFormula.UseWorkingCopySequence = true;
            formulaProjectFormula.WorkingCopyFormulaSequence = formulaToEdit.Sequence;
            FormulaProjectEditViewModel.OnAfterFormulaEdited();
            await FormulaProjectEditViewModel.OnAfterFormulaClosed();
        }
    }

    /// <summary>
    /// Returns null when no formula is selected or it has no template. On a cache miss the template
    /// is fetched from the API and stored under its id.
    /// </summary>
    private async Task<TFormulaTemplate> GetFullCachedFormulaTemplate() {
        TFormulaTemplate fullFormulaTemplate = default;

        if (SelectedFormula?.TemplateId != null) {
            fullFormulaTemplate = CachedFullFormulaTemplates.GetValueForKey(SelectedFormula.TemplateId);

            if (fullFormulaTemplate == null) {
                fullFormulaTemplate = await ApiClient.Get<TFormulaTemplate>(SelectedFormula.TemplateId);
                CachedFullFormulaTemplates[fullFormulaTemplate.Id] = fullFormulaTemplate;
            }
        }

        return fullFormulaTemplate;
    }

    /// <summary>
    /// Runs after each load and when the user switches tabs. The controller is updated every time,
    /// but a panel is initialized only while its Initialized flag is false.
    /// </summary>
    public async Task SelectedFormulaTabChanged() {
        TFormulaTemplate fullFormulaTemplate = await GetFullCachedFormulaTemplate();
        Controller.ChangeSelectedFormula(SelectedFormula, fullFormulaTemplate,
            UnitDescription, ExternalConstraintDescription);

        switch (SelectedFormulaSelectedTabIndex) {
            case SelectedFormulaTabComposition:
                if (!SelectedFormulaCompositionControl.Initialized) {
                    // Formulas built as concentrates open in the TMR composition view. Otherwise
                    // no view key is passed.
                    string CurrentVisualMaterialCompositionViewKeys = SelectedFormula?.FormulateAsConcentrate ?? false
                        ? BestmixFormulaCompositionView.TMR.Name
                        : null;

                    if (Entity is RationProject) {
                        await SelectedFormulaCompositionControl.Initialize(
                            null, CurrentVisualMaterialCompositionViewKeys,
                            _ => Task.FromResult(true), FormulaProjectEditViewModel.OnAfterMaterialCompositionChanged,
                            null);
                    }

                    else {
                        await SelectedFormulaCompositionControl.Initialize(
                            null, CurrentVisualMaterialCompositionViewKeys,
                            _ => Task.FromResult(true), FormulaProjectEditViewModel.OnAfterMaterialCompositionChanged, 
                            null);
                    }
                }

                break;
            case SelectedFormulaTabAnalysis:
                if (!SelectedFormulaAnalysisControl.Initialized) {
                    await SelectedFormulaAnalysisControl.Initialize();
                    if (SelectedFormula != null) {
                        // Because && binds tighter than ||, this is true for a Suboptimal
                        // persisted status, or for Infeasible when at least one nutrient
                        // constraint is not marked SubOptimal.
                        SelectedFormulaAnalysisControl.ShowSubOptimal = SelectedFormula.OptimizationStatusPersistedName ==
                            BestmixFormulaOptimizationStatus.Suboptimal.Name || SelectedFormula.OptimizationStatusPersistedName ==
                                BestmixFormulaOptimizationStatus.Infeasible.Name &&
                                SelectedFormula.NutrientConstraints.Any(x => !x.SubOptimal);
                    }

                }

                break;
            case SelectedFormulaTabParameters:
                if (!SelectedFormulaExtraInformationOnTopControl.Initialized) {
                    // The parameters panel is given the formula and its full template.
                    SelectedFormulaExtraInformationOnTopControl.Initialize(SelectedFormula, fullFormulaTemplate, false, false);
                }

                break;
        }
    }
}

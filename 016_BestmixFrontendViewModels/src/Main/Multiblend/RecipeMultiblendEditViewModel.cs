/*
 * Provides the edit screen for a multiblend recipe entity and holds its shared state and child tab
 * view models. The constructor builds one shared state object from application settings and the
 * cached site and nutrient lists. That object goes to the lock helper, the main view model helper
 * and every report and batch-processing helper factory. OnInitialized attaches handlers to the
 * helper's change-management events. OnCleanup detaches those handlers and the ones on each child
 * tab's controllers, skipping any tab or controller that is null.
 */
using System.Text.Json;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Tracking;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Frontend.ViewModels.Helpers.MultiblendConsumptionReport;
using Bestmix.Frontend.ViewModels.Helpers.MultiblendItemReport;
using Bestmix.Frontend.ViewModels.Helpers.MultiblendPricesReport;
using Bestmix.Frontend.ViewModels.Helpers.TaskDefinitions;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.ConsolidatedMaterials;
using Bestmix.Frontend.ViewModels.Main.Multiblend.ExternalConstraints;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Parameters;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Multiblend;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed partial class RecipeMultiblendEditViewModel : EditViewModelBase<RecipeMultiblend>, IHasRelatedData
{
    private readonly ProductReportProcessor.Factory _productReportProcessorFactory;
    private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
    private NorrorelUserSettingKey _analysisNstKey;
    private AuditTrailReasonForChange _reasonForChange;
    private readonly ApplicationSettings _applicationSettings;
    private bool _swingConstraintsLoaded;
    /// <summary>
    /// Each report and wizard helper factory is a lambda, so it reads Entity and Wds when it is
    /// invoked, not when the constructor runs, and each call builds a fresh helper.
    /// </summary>
    private readonly Func<MultiblendConsumptionReportHelper> _multiblendConsumptionReportHelperFactory;
    private readonly Func<MultiblendPricesReportHelper> _multiblendPricesReportHelperFactory;
    /// <summary>
    /// Unlike the other factories, this one returns a Task, so callers must await it to get the
    /// item report helper.
    /// </summary>
    private readonly Func<Task<MultiblendRecipeItemReportHelper>> _multiblendItemReportHelperFactory;
    private readonly Func<RecipeMultiblendBatchProcessingWizardHelper> _multiblendBatchProcessingHelperFactory;
    private List<PerformanceTiming>? _currentPerformanceTimings;
    private readonly TaskDefinitionActionHelper _taskDefinitionActionHelper;
    private RecipeMultiblendGeneralViewModel? _formulaMultiblendGeneralViewModel;
    private RecipeMultiblendParametersViewModel? _formulaMultiblendParametersViewModel;
    private RecipeMultiblendFormulasViewModel? _formulaMultiblendFormulasViewModel;
    private bool _saveAndClosing;
    private FormulaProjectMaterialConstraintCollection _databaseGlobalMaterialConstraints;
    private FormulaProjectInternalMaterialConstraintCollection _databaseGlobalInternalMaterialConstraints;
    private FormulaProjectExternalMaterialConstraintCollection _databaseGlobalExternalMaterialConstraints;
    private FormulaProjectMaterialAvailabilityOverlayCollection _databaseMaterialAvailabilityOverlays;
    private RecipeMultiblendLockViewModelHelper _lockViewModelHelper;
    private bool _shouldInitializeStockForLoadConstraints = true;

    /// <summary>
    /// Builds all state that does not depend on the loaded entity; Entity-dependent work is
    /// deferred into the factory lambdas.
    /// </summary>
    public RecipeMultiblendEditViewModel(
        ProductReportProcessor.Factory productReportProcessorFactory)
    {
        // Wds is created first because the prices report factory later reads Wds.DimensionId
        // through this instance.
        Wds = new(ClientContext);
        _productReportProcessorFactory = productReportProcessorFactory;

        // The pattern match fails both when the setting is null and when it is not an int, so a
        // missing dry-matter nutrient setting stops construction with ArgumentNullException named
        // after SystemNutrientDryMatterId.
        if (new ApplicationSettings(ClientContext).SystemNutrientDryMatterId is not int systemNutrientDryMatterId)
            throw new ArgumentNullException(nameof(ApplicationSettings.SystemNutrientDryMatterId));
        
        // The site list is materialised once here, so later changes to the list cache are not seen
        // through the shared state.
        var listOfSites = ApiClient.ListObjectCache.Get<ListSite>().ToList();
        
        // Nutrients are keyed by Id for lookup; a duplicate Id in the cache would make
        // ToDictionary throw during construction.
        var nutrientsDictionary = ApiClient.ListObjectCache
            .Get<ListNutrient>()
            .ToDictionary(x => x.Id, x => x);

        // This single instance is shared by the lock helper, the view model helper and all helper
        // factories, so they all work from the same dry-matter id, sites and nutrient dictionary.
        RecipeMultiblendSharedState sharedState = new (systemNutrientDryMatterId, listOfSites, nutrientsDictionary);
        // Both helpers take this view model and the same shared state; they are readonly or set
        // once here, so every later use goes through these instances.
        _lockViewModelHelper = new(this, sharedState);
        _viewModelHelper = new(this, sharedState);

        _applicationSettings = new(ClientContext);
        _taskDefinitionActionHelper = new TaskDefinitionActionHelper(this);
        
        // IsMarketConsumption is evaluated on every factory call, so the consumption report
        // follows the current market-consumption state rather than its state at construction time.
        _multiblendConsumptionReportHelperFactory = () => new(Entity, sharedState, new BestmixSharedBusinessServices(SharedBusinessServices), 
            _viewModelHelper.IsMarketConsumption());
        
        // The prices report receives the dimension id current in Wds at the moment the factory is
        // called.
        _multiblendPricesReportHelperFactory = () => new(Entity, sharedState, new BestmixSharedBusinessServices(SharedBusinessServices), 
            Wds.DimensionId);
        
        _multiblendItemReportHelperFactory = () => MultiblendRecipeItemReportHelper.CreateInstance(
            Entity, sharedState, new BestmixSharedBusinessServices(SharedBusinessServices)); 
        
        // The batch-processing helper also gets this view model, unlike the report helpers, which
        // only get the entity and shared state.
        _multiblendBatchProcessingHelperFactory = () => RecipeMultiblendBatchProcessingWizardHelper.CreateInstance(this,
            Entity, sharedState, new BestmixSharedBusinessServices(SharedBusinessServices)); 

        SitesForFilter = new();
        // The filter button tooltip is filled with the translated global-site-filter label as its
        // parameter; the dimension filter below follows the same pattern.
        SiteFilterToken = BestmixToken.Button_SiteFilter.WithTooltipParams(BestmixToken.UILabel_ProjectSiteFilterGlobal.TokenTranslatedValue);
        DimensionsForFilter = new();
        DimensionFilterToken = BestmixToken.Button_DimensionFilter.WithTooltipParams(BestmixToken.UILabel_ProjectDimensionFilterGlobal.TokenTranslatedValue);
        HeaderLabelWidth = 225;
        // Result loading is enabled from the start.
        CanLoadResults = true;
        // Assigned through the property, so a change notification is raised and ReasonForChange is
        // never null after construction.
        ReasonForChange = new AuditTrailReasonForChange();
    }

    /// <summary>
    /// Runs the base initialization before subscribing, so no helper event reaches this view model
    /// before the base is ready.
    /// </summary>
    public async override Task OnInitialized()
    {
        await base.OnInitialized();

        // These five subscriptions are undone one for one in OnCleanup; adding a subscription here
        // without removing it there leaves the handler attached after cleanup.
        _viewModelHelper.ChangeManagement.RecipeChanges.FormulaChanged += FormulaChanged;
        _viewModelHelper.ChangeManagement.ProjectPhase.ValueChanged += ProjectPhaseChanged;
        _viewModelHelper.ChangeManagement.SolverStatus.ValueChanged += SolverStatusChanged;
        _viewModelHelper.ResetSnapshots += ResetSnapshots;
        _viewModelHelper.RemoveSnapshots += RemoveSnapshots;
    }

    /// <summary>
    /// Runs base cleanup first, then detaches every handler this view model attached, then cleans
    /// up the helper.
    /// </summary>
    protected override async Task OnCleanup()
    {
        await base.OnCleanup();

        // Removal uses the same method groups as in OnInitialized, so each delegate matches and is
        // actually detached.
        _viewModelHelper.ChangeManagement.RecipeChanges.FormulaChanged -= FormulaChanged;
        _viewModelHelper.ChangeManagement.ProjectPhase.ValueChanged -= ProjectPhaseChanged;
        _viewModelHelper.ChangeManagement.SolverStatus.ValueChanged -= SolverStatusChanged;
        _viewModelHelper.ResetSnapshots -= ResetSnapshots;
        _viewModelHelper.RemoveSnapshots -= RemoveSnapshots;

        // Helper cleanup runs only after its events are detached, so no handler of this view model
        // runs while the helper is being torn down.
        _viewModelHelper.CleanUp();

        // Child tab view models and their controllers may never have been created, so every block
        // guards against null before detaching.
        if (FormulaMultiblendParametersViewModel != null)
        {
            if (FormulaMultiblendParametersViewModel?.ParametersDimensionsControl != null)
            {
                FormulaMultiblendParametersViewModel.ParametersDimensionsControl.DimensionsInProjectEdited -= OnDimensionsInProjectEdited;
            }
        }
        if (FormulaMultiblendFormulasViewModel != null)
        {
            // The main formula edit handler sits on the formulas view model itself and is detached
            // even when no formula detail is loaded.
            FormulaMultiblendFormulasViewModel.MainFormulaValueEdited -= OnMainFormulaValueEdited;
            // The detail controller hangs off the currently selected formula's detail view model,
            // which can be null, hence the null-conditional check before detaching its eight
            // handlers.
            if (FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel?.DetailController != null)
            {
                // Material constraint type, constraint value and swing handlers are shared with
                // the materials and consolidated materials controllers, so edits from any of these
                // tabs reach the same methods.
                FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController.MaterialConstraintTypeEdited -= OnLocalMaterialConstraintTypeEdited;
                FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController.MaterialConstraintValueEdited -= OnLocalMaterialConstraintValueEdited;
                FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController.MaterialSwingActiveValueEdited -= OnMaterialSwingActiveValueEdited;
                FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController.ConsolidatedCompositionConstraintValueEdited -= OnLocalConsolidatedCompositionConstraintValueEdited;
                FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController.ConsolidatedCompositionConstraintTypeEdited -= OnLocalConsolidatedCompositionConstraintTypeEdited;
                // Nutrient selection, constraint and swing handlers are the same ones detached
                // from the nutrients controller below.
                FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController.NutrientSelectionTableSelected -= OnNutrientSelectionTableSelected;
                FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController.NutrientConstraintValueEdited -= OnNutrientConstraintValueEdited;
                FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController.NutrientSwingActiveValueEdited -= OnNutrientSwingAciveValueEdited;
            }
            // The snapshot comparison controller is checked on its own, because the selected
            // formula can have a snapshot view model without a detail controller, or the reverse.
            if (FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaSnapshotViewModel?.SnapshotComparisonController != null)
            {
                FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaSnapshotViewModel.SnapshotComparisonController.SnapshotRestored -= OnSnapshotRestored;
            }
        }
        // The materials controller carries the most global edit events; each consumption, market,
        // stock and contract-stock value has its own handler, alongside a separate handler for its
        // transfer counterpart.
        if (FormulaMultiblendMaterialsViewModel?.MaterialsController != null)
        {
            FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialConsumptionConstraintValueEdited -= OnGlobalMaterialConsumptionConstraintValueEdited;
            FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialConsumptionTransferConstraintValueEdited -= OnGlobalMaterialConsumptionTransferConstraintValueEdited;
            FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialMarketConstraintValueEdited -= OnGlobalMaterialMarketConstraintValueEdited;
            FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialMarketTransferConstraintValueEdited -= OnGlobalMaterialMarketTransferConstraintValueEdited;
            FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialMarketPriceValueEdited -= OnGlobalMaterialMarketPriceValueEdited;
            FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialStockConstraintValueEdited -= OnGlobalMaterialStockConstraintValueEdited;
            FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialStockTransferConstraintValueEdited -= OnGlobalMaterialStockTransferConstraintValueEdited;
            FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialContractStockConstraintValueEdited -= OnGlobalMaterialContractStockConstraintValueEdited;
            FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialContractStockTransferConstraintValueEdited -= OnGlobalMaterialContractStockTransferConstraintValueEdited;
            FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalInternalMaterialConstraintValueEdited -= OnGlobalInternalMaterialConstraintValueEdited;
            FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialStockPriceValueEdited -= OnGlobalMaterialStockPriceValueEdited;
            FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialContractStockPriceValueEdited -= OnGlobalMaterialContractStockPriceValueEdited;
            // The local material handlers here are the same ones used by the formula detail
            // controller above.
            FormulaMultiblendMaterialsViewModel.MaterialsController.MaterialConstraintTypeEdited -= OnLocalMaterialConstraintTypeEdited;
            FormulaMultiblendMaterialsViewModel.MaterialsController.MaterialConstraintValueEdited -= OnLocalMaterialConstraintValueEdited;
            FormulaMultiblendMaterialsViewModel.MaterialsController.MaterialSwingActiveValueEdited -= OnMaterialSwingActiveValueEdited;
            FormulaMultiblendMaterialsViewModel.MaterialsController.MaterialAvailabilityOverlayValueEdited -= OnMaterialAvailabilityOverlayValueEdited;
        }
        // External constraint edits are handled separately from local material edits, including
        // their own swing-active handler.
        if (FormulaMultiblendExternalConstraintsViewModel?.ExternalConstraintsController != null)
        {
            FormulaMultiblendExternalConstraintsViewModel.ExternalConstraintsController.GlobalExternalSumConstraintValueEdited -= OnGlobalExternalSumConstraintValueEdited;
            FormulaMultiblendExternalConstraintsViewModel.ExternalConstraintsController.FormulaExternalConstraintTypeEdited -= OnLocalExternalMaterialConstraintTypeEdited;
            FormulaMultiblendExternalConstraintsViewModel.ExternalConstraintsController.FormulaExternalConstraintValueEdited -= OnLocalExternalMaterialConstraintValueEdited;
            FormulaMultiblendExternalConstraintsViewModel.ExternalConstraintsController.ExternalMaterialSwingActiveValueEdited -= OnExternalMaterialSwingActiveValueEdited;
            // The external constraints tab's activation events are wired to the same
            // consolidated-materials handlers used for that tab below.
            FormulaMultiblendExternalConstraintsViewModel.Activated -= OnConsolidatedMaterialsTabActivated;
            FormulaMultiblendExternalConstraintsViewModel.Deactivated -= OnConsolidatedMaterialsTabDeactivated;
        }
        if (FormulaMultiblendNutrientsViewModel?.NutrientsController != null)
        {
            FormulaMultiblendNutrientsViewModel.NutrientsController.NutrientSelectionTableSelected -= OnNutrientSelectionTableSelected;
            FormulaMultiblendNutrientsViewModel.NutrientsController.NutrientConstraintValueEdited -= OnNutrientConstraintValueEdited;
            FormulaMultiblendNutrientsViewModel.NutrientsController.NutrientSwingActiveValueEdited -= OnNutrientSwingAciveValueEdited;
        }
        if (FormulaMultiblendConsolidatedMaterialsViewModel?.ConsolidatedMaterialsController != null)
        {
            FormulaMultiblendConsolidatedMaterialsViewModel.ConsolidatedMaterialsController.ConsolidatedMaterialConstraintValueEdited -= OnConsolidatedMaterialConstraintValueEdited;
            // Market price edits from the consolidated materials tab go to the same handler as
            // global market price edits from the materials tab.
            FormulaMultiblendConsolidatedMaterialsViewModel.ConsolidatedMaterialsController.ConsolidatedMaterialMarketPriceValueEdited -= OnGlobalMaterialMarketPriceValueEdited;
            FormulaMultiblendConsolidatedMaterialsViewModel.ConsolidatedMaterialsController.MaterialConstraintTypeEdited -= OnLocalMaterialConstraintTypeEdited;
            FormulaMultiblendConsolidatedMaterialsViewModel.ConsolidatedMaterialsController.MaterialConstraintValueEdited -= OnLocalMaterialConstraintValueEdited;
            FormulaMultiblendConsolidatedMaterialsViewModel.Activated -= OnConsolidatedMaterialsTabActivated;
            FormulaMultiblendConsolidatedMaterialsViewModel.Deactivated -= OnConsolidatedMaterialsTabDeactivated;
        }
    }

    /// <summary>
    /// The general tab view model; it can be null until it is created.
    /// </summary>
    public RecipeMultiblendGeneralViewModel? FormulaMultiblendGeneralViewModel
    {
        get => _formulaMultiblendGeneralViewModel;
        set
        {
            // The equality check skips both the assignment and the notification when the same
            // value is set again, so bindings refresh only on a real change.
            if (Equals(_formulaMultiblendGeneralViewModel, value))
                return;

            _formulaMultiblendGeneralViewModel = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The parameters tab view model; OnCleanup reads its dimensions control to detach the
    /// dimension edit handler.
    /// </summary>
    public RecipeMultiblendParametersViewModel? FormulaMultiblendParametersViewModel
    {
        get => _formulaMultiblendParametersViewModel;
        set
        {
            if (Equals(_formulaMultiblendParametersViewModel, value))
                return;

            _formulaMultiblendParametersViewModel = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The formulas tab view model; OnCleanup reads it to reach the selected formula's detail and
    /// snapshot controllers.
    /// </summary>
    public RecipeMultiblendFormulasViewModel? FormulaMultiblendFormulasViewModel
    {
        get => _formulaMultiblendFormulasViewModel;
        set
        {
            if (Equals(_formulaMultiblendFormulasViewModel, value))
                return;

            _formulaMultiblendFormulasViewModel = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The audit-trail reason entered for this change; the constructor sets it to a new instance.
    /// </summary>
    public AuditTrailReasonForChange ReasonForChange
    {
        get => _reasonForChange;
        set
        {
            // Same guard as the tab view model properties: setting an equal value raises no change
            // notification.
            if (Equals(_reasonForChange, value))
                return;

            _reasonForChange = value;
            OnPropertyChanged();
        }
    }
}

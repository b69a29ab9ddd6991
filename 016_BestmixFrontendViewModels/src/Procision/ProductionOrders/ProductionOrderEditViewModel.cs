/*
 * Runs the edit screen for one production order and acts as the shell that its tab view models
 * call back into. Opening runs an API function and fills a shared state held by
 * ViewModelStateHelper. The first open then builds one child view model for each tab that the
 * template and the user's function permissions allow, and routes their events to handlers in this
 * class. Optimization, equations, approval, lots, ingredient edits and snapshots go through the
 * production order manager or through shared functions run on that shared state. Most of them end
 * with EnsureSyncedComposition so every open tab reads the new composition. Edits set
 * ChangeManagement dirty flags, and a pending-changes checkpoint is reset after opening, saving
 * and approving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Caliburn.Micro;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.ListView;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Helpers;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Report.ProductionOrder;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Procision;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.AuditTrail;
using Bestmix.Frontend.ViewModels.Interfaces.Procision;
using Bestmix.Frontend.ViewModels.Main;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Procision.Lots;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Helpers;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SnapshotComparison;
using Bestmix.Frontend.ViewModels.Procision.Business;
using Bestmix.Frontend.ViewModels.Wizard.ApproveProductionOrder;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Lots;
using Bestmix.Frontend.ViewModels.Wizard.SaveAsLot;
using TabKeys = Bestmix.Domain.NorrorelEnums.TabKeys;
using ConsolidatedMaterialConstraintValueChangedEventArgs = Bestmix.Frontend.ViewModels.Procision.Business.ConsolidatedMaterialConstraintValueChangedEventArgs;


namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders
{
    /// <summary>
    /// Edit view model for a single production order. The nutrient control manager and the
    /// composition control view models receive this instance as IProductionOrderShellViewModel, so
    /// they can call its public members such as GetSelectedRows, EnsureSyncedComposition or
    /// UpdateOptimizationStatus. The same ViewModelStateHelper instance is passed to every child
    /// view model and to both managers. That instance is therefore the one place that holds the
    /// composition, the template, prices and pending-change data for the main order and its
    /// included orders.
    /// </summary>
    public class ProductionOrderEditViewModel : EditViewModelBase<ProductionOrder>, IProductionOrderShellViewModel
    {
        /// <summary>
        /// Built from ClientContext in both constructors. It is passed to the extra-information and
        /// internal-constraints view models, and its DataLanguageId goes to the validator that
        /// OnAfterEntityOpened creates.
        /// </summary>
        private readonly WorkingDataSet _wds;
        private readonly ApplicationSettings _applicationSettings;
        private readonly IProductionOrderManager _productionOrderManager;
        private readonly IProductionOrderNutrientControlManager _nutrientControlManager;
        /// <summary>
        /// Shared by every part of the screen. It is created in the public constructor and injected
        /// by the protected one, and both managers are constructed on top of it. It must therefore
        /// be assigned before _productionOrderManager and _nutrientControlManager are created.
        /// </summary>
        protected readonly ProductionOrderStateHelper ViewModelStateHelper;
        /// <summary>
        /// Read once at construction. ApprovePO refuses approval when the entity's current
        /// optimization status does not pass CheckStatusForApproval against this minimum.
        /// </summary>
        private readonly BestmixFormulaOptimizationStatus _minimalStatusForApproval;
        /// <summary>
        /// Created lazily in OnAfterEntityOpened through ParameterValueHelperFactory.
        /// OnBeforeEntitySave calls it unconditionally, so saving depends on the order having been
        /// opened through that path first.
        /// </summary>
        private ParameterValueHelper _parameterValueHelper = null!;
        /// <summary>
        /// Becomes true after the first complete open. Later calls to OnAfterEntityOpened skip
        /// building tabs and selecting the default tab, and only resync the composition.
        /// </summary>
        private bool _isInitialized;
        private readonly AuditSessionHelper _auditSessionHelper;
        private readonly BestmixSharedBusinessServices _businessServices;
        /// <summary>
        /// Started in OnAfterEntityOpened outside view mode and not awaited there. Save awaits it
        /// before saving, so the session start has finished before the order is written.
        /// OnDeactivated stops the session when the screen closes.
        /// </summary>
        private Task? _startAuditSessionTask;
        private ProductionOrderTemplate _template;
        /// <summary>
        /// Filled from the server's initialize result. When it is true, OnAfterEntityOpened shows a
        /// message and closes the screen.
        /// </summary>
        private bool _insufficientPermissionsOnLots;
        private bool _isButtonBarEnabled;
        private bool _canApprove;
        private bool _canUnapprove;
        private bool _hasAccessProductLotTemplate;
        private ProductionOrderGeneralViewModel _generalViewModel = null!;
        private ProductionOrderParameterViewModel _parameterViewModel = null!;
        private ProductionOrderCompositionViewModel _compositionViewModel = null!;
        private ProductionOrderConsolidatedCompositionViewModel _consolidatedCompositionViewModel = null!;
        private ProductionOrderExtraInformationViewModel _extraInformationViewModel = null!;
        private ProductionOrderInternalConstraintsViewModel _internalConstraintsViewModel = null!;
        private ProductionOrderConsolidatedInternalConstraintsViewModel _consolidatedInternalConstraintsViewModel = null!;
        private ProductionOrderConsolidatedExternalConstraintsViewModel _consolidatedExternalConstraintsViewModel = null!;
        private ProductionOrderDeclarationViewModel _declarationViewModel = null!;
        /// <summary>
        /// True only while SaveAndClose runs. During that time HasPendingChanges reports false, and
        /// Save does not reset the pending-changes checkpoint, because the screen is about to
        /// close.
        /// </summary>
        private bool _saveAndClosing;
        /// <summary>
        /// Non-null while the infeasible-constraints window is open. Its rows shape the next
        /// optimization: production-rule rows marked SubOptimal are ignored, and other rows not
        /// marked SubOptimal become no-relax constraints. Its mere presence also switches the first
        /// optimization pass to SubOptimal.ProcisionExtended when relaxation is allowed.
        /// </summary>
        private ProductionOrderInfeasibleConstraintsDialogViewModel? _productionOrderInfeasibleConstraintsDialogViewModel;
        /// <summary>
        /// Assigned from outside through VisibleItemsCache. ShowReportWizard reads the preview
        /// production orders from it.
        /// </summary>
        private CustomProductionOrdersVisibleItemsCache _visibleItemsCache = null!;

        /// <summary>
        /// Builds the shared state itself from the dry-matter nutrient setting and the cached
        /// nutrient list, then creates the state helper, and then the two managers that depend on
        /// it. If the dry-matter setting is missing, construction fails with ArgumentNullException.
        /// The button bar starts enabled.
        /// </summary>
        public ProductionOrderEditViewModel()
        {
            _wds = new WorkingDataSet(ClientContext);
            _applicationSettings = new ApplicationSettings(ClientContext);
            _auditSessionHelper = new AuditSessionHelper(ApiClient, _applicationSettings);
            _businessServices = new BestmixSharedBusinessServices(SharedBusinessServices);
            var poSolverOptions = _applicationSettings.ProcisionOptimizationSolverOptions;
            // The solver name is taken from the "ProductionOrderSolver" entry in the Procision
            // solver options. When that lookup yields null, the application configuration key of
            // the same name is used. DetermineSolverKind receives SolverKind.HiGHS as its second
            // argument. The options string is passed by ref, so the helper may change the local
            // copy.
            var solver = SolverHelper.DetermineSolverKind(
                SolverHelper.GetStringSolverOption("ProductionOrderSolver", ref poSolverOptions)
                ?? ConfigurationAppSettings.Get("ProductionOrderSolver"), Domain.Enums.SolverKind.HiGHS);
            _minimalStatusForApproval = _applicationSettings.MinimalStatusForApproval;
            // A second ApplicationSettings instance is read here. A missing value stops
            // construction, since the shared state needs the dry-matter nutrient id.
            var systemNutrientDryMatterId = new ApplicationSettings(ClientContext).SystemNutrientDryMatterId ?? throw new ArgumentNullException(nameof(ApplicationSettings.SystemNutrientDryMatterId));
            // The nutrient cache is turned into a dictionary keyed by Id. ToDictionary throws if
            // two cached nutrients share an id.
            var listNutrients = ApiClient.ListObjectCache.Get<ListNutrient>().ToDictionary(x => x.Id);
            var productionOrderSharedState = new ProductionOrderSharedState(systemNutrientDryMatterId, listNutrients);
            // DryMatterId on the helper is set from the same setting with the same null check. The
            // helper receives this view model and the shared state built just above.
            ViewModelStateHelper = new ProductionOrderStateHelper(this, productionOrderSharedState) { DryMatterId = _applicationSettings.SystemNutrientDryMatterId ?? throw new ArgumentNullException(nameof(_applicationSettings.SystemNutrientDryMatterId)) };
            _productionOrderManager = new ProductionOrderManager(ViewModelStateHelper, solver);
            _nutrientControlManager = new ProductionOrderNutrientControlManager(ViewModelStateHelper, this);
            IsButtonBarEnabled = true;
        }

        /// <summary>
        /// Constructor for derived classes that bring their own state helper and tab manager. No
        /// shared state or nutrient dictionary is built here, so the dry-matter setting is not
        /// checked. The solver is chosen the same way as in the public constructor, and the
        /// managers are built on the injected helper.
        /// </summary>
        protected ProductionOrderEditViewModel(ProductionOrderStateHelper stateHelper, ITabManager tabManager)
        {
            _wds = new WorkingDataSet(ClientContext);
            _applicationSettings = new ApplicationSettings(ClientContext);
            _auditSessionHelper = new AuditSessionHelper(ApiClient, _applicationSettings);
            _businessServices = new BestmixSharedBusinessServices(SharedBusinessServices);
            _minimalStatusForApproval = _applicationSettings.MinimalStatusForApproval;
            ViewModelStateHelper = stateHelper;
            TabManager = tabManager;
            var poSolverOptions = _applicationSettings.ProcisionOptimizationSolverOptions;
            var solver = SolverHelper.DetermineSolverKind(
                SolverHelper.GetStringSolverOption("ProductionOrderSolver", ref poSolverOptions)
                ?? ConfigurationAppSettings.Get("ProductionOrderSolver"), Domain.Enums.SolverKind.HiGHS);
            _productionOrderManager = new ProductionOrderManager(ViewModelStateHelper, solver);
            _nutrientControlManager = new ProductionOrderNutrientControlManager(ViewModelStateHelper, this);
            IsButtonBarEnabled = true;
        }

        /// <summary>
        /// Reads Entity.Id directly, so it requires a loaded entity.
        /// </summary>
        public int EntityId => Entity.Id;

        /// <summary>
        /// Returns BusyLoading when there is no entity. For an approved order it builds a markup
        /// string: the approved label in white on a rounded red background, the domain type name in
        /// lower case adjusted for the UI language, all in bold, followed by DetailLine. Unapproved
        /// orders use the base token. Approve raises a change notification for this property, so
        /// the header picks up the new state.
        /// </summary>
        public override NorrorelTranslateToken DisplayTokenWithEntityState =>
            Entity != null ? //may be null if disposed
                Entity.IsApproved ? ("<b>" +
                                    "<color name=\"White\">" +
                                    "<bg name=\"Red\" rounded=\"true\">" +
                                    NorrorelTranslateToken.EntityViewApprovedToken.WithParams(string.Empty).TokenTranslatedValue +
                                    "</bg>" +
                                    "</color>" +
                                    " " + Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization() +
                                    "</b>" +
                                    " " + DetailLine).AsToken()
                                    : base.DisplayTokenWithEntityState : NorrorelTranslateToken.BusyLoading;

        /// <summary>
        /// Header text: the bold order code and description, then the product code, product
        /// description and site. The customer part is added in italics unless the product master's
        /// CustomerId is -1. If ProductMaster is null, the null-conditional reads give empty parts.
        /// CustomerId then compares as null, not -1, so the customer label is still appended with
        /// an empty name.
        /// </summary>
        protected override string DetailLine
        {
            get
            {
                var entityCodeDesc = $"<b>{Entity.Code} - {Entity.DescriptionOrNoDescription}</b>"; //Production Order
                var extraInfoLabels =
                    $" - {BestmixToken.Field_Product.TokenTranslatedValue} {Entity.ProductMaster?.Code}" +
                    $" - {Entity.ProductMaster?.DescriptionOrNoDescription} | {BestmixToken.Field_Site.TokenTranslatedValue} {Entity.ProductMaster?.Site?.DescriptionOrNoDescription}" +
                    (Entity.ProductMaster?.CustomerId == -1 ? "" : $"<i> ({BestmixToken.Field_Customer.TokenTranslatedValue} {Entity.ProductMaster?.Customer?.DescriptionOrNoDescription})</i>");
                return entityCodeDesc + extraInfoLabels;
            }
        }

        /// <summary>
        /// Same text as DetailLine but without bold or italic markup. It is used as the parameter
        /// of the approval wizard title.
        /// </summary>
        private string DetailLineWithoutStyling
        {
            get
            {
                var entityCodeDesc = $"{Entity.Code} - {Entity.DescriptionOrNoDescription}"; //Production Order
                var extraInfoLabels =
                    $" - {BestmixToken.Field_Product.TokenTranslatedValue} {Entity.ProductMaster?.Code}" +
                    $" - {Entity.ProductMaster?.DescriptionOrNoDescription} | {BestmixToken.Field_Site.TokenTranslatedValue} {Entity.ProductMaster?.Site?.DescriptionOrNoDescription}" +
                    (Entity.ProductMaster?.CustomerId == -1 ? "" : $" ({BestmixToken.Field_Customer.TokenTranslatedValue} {Entity.ProductMaster?.Customer?.DescriptionOrNoDescription})");
                return entityCodeDesc + extraInfoLabels;
            }
        }

        public override bool ShouldBuildEntityHeaderForm => false;

        /// <summary>
        /// Set in OnAfterEntityOpened from the state helper. All seven tab-visibility properties
        /// read Template, so the setter raises change notifications for each of them before
        /// notifying Template itself. Bound tab visibility then follows a template change.
        /// </summary>
        public ProductionOrderTemplate Template
        {
            get => _template;
            private set
            {
                if (Equals(_template, value)) return;
                _template = value;
                OnPropertyChanged(nameof(IsParameterViewVisible));
                OnPropertyChanged(nameof(IsCompositionViewVisible));
                OnPropertyChanged(nameof(IsConsolidatedCompositionViewVisible));
                OnPropertyChanged(nameof(IsInternalConstraintsViewVisible));
                OnPropertyChanged(nameof(IsConsolidatedInternalConstraintsViewVisible));
                OnPropertyChanged(nameof(IsConsolidatedExternalConstraintsViewVisible));
                OnPropertyChanged(nameof(IsDeclarationViewVisible));
                OnPropertyChanged(nameof(Template));
            }
        }

        public bool InsufficientPermissionsOnLots
        {
            get => _insufficientPermissionsOnLots;
            private set
            {
                if (_insufficientPermissionsOnLots == value) return;
                _insufficientPermissionsOnLots = value;
                OnPropertyChanged(nameof(InsufficientPermissionsOnLots));
            }
        }

        /// <summary>
        /// Both constructors set this to true.
        /// </summary>
        public bool IsButtonBarEnabled
        {
            get => _isButtonBarEnabled;
            set
            {
                if (_isButtonBarEnabled == value) return;
                _isButtonBarEnabled = value;
                OnPropertyChanged(nameof(IsButtonBarEnabled));
            }
        }

        /// <summary>
        /// Set in OnAfterEntityOpened for main orders and at the end of Approve. The Approve
        /// button's can-execute combines it with CanSave.
        /// </summary>
        public bool CanApprove
        {
            get => _canApprove;
            private set
            {
                if (_canApprove == value) return;
                _canApprove = value;
                OnPropertyChanged(nameof(CanApprove));
            }
        }

        /// <summary>
        /// Set to Entity.IsApproved on open and to the inverse of the approve button state after
        /// Approve. The Unapprove button also requires CanSave.
        /// </summary>
        public bool CanUnapprove
        {
            get => _canUnapprove;
            private set
            {
                if (_canUnapprove == value) return;
                _canUnapprove = value;
                OnPropertyChanged(nameof(CanUnapprove));
            }
        }

        /// <summary>
        /// Adds two conditions to the base rule: an entity is loaded and it is not archived. The
        /// Optimize, Extra materials, Approve and Unapprove buttons all use this.
        /// </summary>
        public override bool CanSave => base.CanSave
                                        && Entity != null
                                        && !Entity.IsArchived;

        /// <summary>
        /// Computed on every read, so it has no backing field. HasAccessProductLotTemplate raises
        /// its change notification when the template access changes.
        /// </summary>
        public bool CanSaveAsLot => base.CanSave
                                    && Entity != null
                                    && !Entity.IsArchived
                                    && Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Lot, EntityPermission.Create)
                                    && HasAccessProductLotTemplate;

        /// <summary>
        /// OnAfterEntityOpened sets this to true when at least one product-lot template grants Lot
        /// create permission. The setter also notifies CanSaveAsLot because that property depends
        /// on it.
        /// </summary>
        public bool HasAccessProductLotTemplate
        {
            get => _hasAccessProductLotTemplate;
            set
            {
                if (_hasAccessProductLotTemplate == value) return;
                _hasAccessProductLotTemplate = value;
                OnPropertyChanged(nameof(CanSaveAsLot));
                OnPropertyChanged(nameof(HasAccessProductLotTemplate));
            }
        }

        /// <summary>
        /// Assigned on the first AddPoEditViewModelParts call and never removed. ActivateDefaultTab
        /// falls back to it, so it is the tab that is always present.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Global")]
        public ProductionOrderGeneralViewModel GeneralViewModel
        {
            get => _generalViewModel;
            private set
            {
                if (Equals(_generalViewModel, value)) return;
                _generalViewModel = value;
                OnPropertyChanged(nameof(GeneralViewModel));
            }
        }

        /// <summary>
        /// Holds null when the parameters tab is hidden, even though the type is non-nullable.
        /// Handlers and OnCleanup therefore check for null before using it.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Global")]
        public ProductionOrderParameterViewModel ParameterViewModel
        {
            get => _parameterViewModel;
            private set
            {
                if (Equals(_parameterViewModel, value)) return;
                _parameterViewModel = value;
                OnPropertyChanged(nameof(ParameterViewModel));
            }
        }

        /// <summary>
        /// Null when the composition tab is hidden. Selection, report side data and the nutrient
        /// control handlers read its rows and controls.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Global")]
        public ProductionOrderCompositionViewModel CompositionViewModel
        {
            get => _compositionViewModel;
            private set
            {
                if (Equals(_compositionViewModel, value)) return;
                _compositionViewModel = value;
                OnPropertyChanged(nameof(CompositionViewModel));
            }
        }

        /// <summary>
        /// Null when the consolidated composition tab is hidden. GetSelectedRows and
        /// SetSelectedRows use it only while it is active and initialized.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Global")]
        public ProductionOrderConsolidatedCompositionViewModel ConsolidatedCompositionViewModel
        {
            get => _consolidatedCompositionViewModel;
            private set
            {
                if (Equals(_consolidatedCompositionViewModel, value)) return;
                _consolidatedCompositionViewModel = value;
                OnPropertyChanged(nameof(ConsolidatedCompositionViewModel));
            }
        }

        /// <summary>
        /// Assigned unconditionally in AddPoEditViewModelParts, with no visibility check.
        /// Optimization, equation and parameter edits refresh it through a null-conditional call.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Global")]
        public ProductionOrderExtraInformationViewModel ExtraInformationViewModel
        {
            get => _extraInformationViewModel;
            private set
            {
                if (Equals(_extraInformationViewModel, value)) return;
                _extraInformationViewModel = value;
                OnPropertyChanged(nameof(ExtraInformationViewModel));
            }
        }

        /// <summary>
        /// Null when hidden. EnsureSyncedComposition resyncs it, and OnLinkedProductChanged
        /// notifies it of a product change.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Global")]
        public ProductionOrderInternalConstraintsViewModel InternalConstraintsViewModel
        {
            get => _internalConstraintsViewModel;
            private set
            {
                if (Equals(_internalConstraintsViewModel, value)) return;
                _internalConstraintsViewModel = value;
                OnPropertyChanged(nameof(InternalConstraintsViewModel));
            }
        }

        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Global")]
        public ProductionOrderConsolidatedInternalConstraintsViewModel ConsolidatedInternalConstraintsViewModel
        {
            get => _consolidatedInternalConstraintsViewModel;
            private set
            {
                if (Equals(_consolidatedInternalConstraintsViewModel, value)) return;
                _consolidatedInternalConstraintsViewModel = value;
                OnPropertyChanged(nameof(ConsolidatedInternalConstraintsViewModel));
            }
        }

        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Global")]
        public ProductionOrderConsolidatedExternalConstraintsViewModel ConsolidatedExternalConstraintsViewModel
        {
            get => _consolidatedExternalConstraintsViewModel;
            private set
            {
                if (Equals(_consolidatedExternalConstraintsViewModel, value)) return;
                _consolidatedExternalConstraintsViewModel = value;
                OnPropertyChanged(nameof(ConsolidatedExternalConstraintsViewModel));
            }
        }

        /// <summary>
        /// Null when hidden, which includes every included order because its visibility requires
        /// !Entity.IsInclude. AfterOptimization refreshes it when it is present.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Global")]
        public ProductionOrderDeclarationViewModel DeclarationViewModel
        {
            get => _declarationViewModel;
            private set
            {
                if (Equals(_declarationViewModel, value)) return;
                _declarationViewModel = value;
                OnPropertyChanged(nameof(DeclarationViewModel));
            }
        }

        /// <summary>
        /// Creates a candidate view model for every tab on each call, then reconciles each tab with
        /// its visibility. A visible tab without an instance is assigned, has its events attached
        /// and is added as an edit part. A hidden tab that has an instance has its events detached,
        /// is removed and is set to null. Candidates that are not needed are discarded. Only the
        /// first run of OnAfterEntityOpened calls this method.
        /// </summary>
        private void AddPoEditViewModelParts()
        {
            #region Subscribe to subviewmodel events
            // Detached again in OnCleanup. Every ChangeOccurred raised on the shared change
            // tracker reaches OnProductionOrderChanged.
            ViewModelStateHelper.ChangeManagement.Changes.ChangeOccurred += OnProductionOrderChanged;
            #endregion

            #region Create Viewmodels
            // Built before the general view model because the general view model takes it as a
            // dependency, even when the parameters tab itself is hidden.
            var parameterViewModel = new ProductionOrderParameterViewModel(ViewModelStateHelper);
            var generalViewModel = new ProductionOrderGeneralViewModel(ViewModelStateHelper, parameterViewModel);
            // Built before the composition view models because both of them receive it. It is
            // given the entity, the manager and the working data set.
            ExtraInformationViewModel = new ProductionOrderExtraInformationViewModel(Entity, ViewModelStateHelper, _productionOrderManager, _wds);

            // The analysis and composition controls get IsViewMode as it is at this moment. The
            // two composition controls also receive the negated AllowMultilevel flag and this
            // shell.
            var analysisControlViewModel = new ProductionOrderAnalysisControlViewModel(ViewModelStateHelper, IsViewMode);
            var compositionControlViewModel = new ProductionOrderCompositionControlViewModel(ViewModelStateHelper, TabManager, this, !Entity.AllowMultilevel, IsViewMode);
            var consolidatedCompositionControlViewModel = new ProductionOrderConsolidatedCompositionControlViewModel(ViewModelStateHelper, TabManager, this, !Entity.AllowMultilevel, IsViewMode);
            var compositionViewModel = new ProductionOrderCompositionViewModel(ViewModelStateHelper, _productionOrderManager, _nutrientControlManager, ExtraInformationViewModel, analysisControlViewModel, compositionControlViewModel);
            var consolidatedCompositionViewModel = new ProductionOrderConsolidatedCompositionViewModel(ViewModelStateHelper, _productionOrderManager, ExtraInformationViewModel, consolidatedCompositionControlViewModel);

            var internalConstraintsViewModel = new ProductionOrderInternalConstraintsViewModel(ViewModelStateHelper, _productionOrderManager, _wds);
            var consolidatedInternalConstraintsViewModel = new ProductionOrderConsolidatedInternalConstraintsViewModel(ViewModelStateHelper, _productionOrderManager);
            var consolidatedExternalConstraintsViewModel = new ProductionOrderConsolidatedExternalConstraintsViewModel(ViewModelStateHelper, _productionOrderManager);
            var declarationViewModel = new ProductionOrderDeclarationViewModel(ViewModelStateHelper);

            // The general tab is added once and is never removed by this method. Its two product
            // events both lead to OnLinkedProductChanged.
            if (GeneralViewModel == null)
            {
                GeneralViewModel = generalViewModel;
                GeneralViewModel.ProductMasterEdited += OnLinkedProductChanged;
                GeneralViewModel.LinkedProductVersionEdited += OnLinkedProductChanged;
                AddEditViewModelParts([GeneralViewModel]);
            }

            // A parameter edit of the price list, the quantities and batches, or the linked
            // product version each routes to its own handler here.
            if (IsParameterViewVisible && ParameterViewModel == null)
            {
                ParameterViewModel = parameterViewModel;
                ParameterViewModel.PricelistEdited += OnPricelistEdited;
                ParameterViewModel.QuantitiesAndBatchesEdited += OnQuantitiesAndBatchesEdited;
                ParameterViewModel.LinkedProductVersionChanged += OnLinkedProductChanged;
                AddEditViewModelParts([ParameterViewModel]);
            }
            else if (!IsParameterViewVisible && ParameterViewModel != null)
            {
                ParameterViewModel.PricelistEdited -= OnPricelistEdited;
                ParameterViewModel.QuantitiesAndBatchesEdited -= OnQuantitiesAndBatchesEdited;
                ParameterViewModel.LinkedProductVersionChanged -= OnLinkedProductChanged;
                RemoveEditViewModelParts([ParameterViewModel]);
                ParameterViewModel = null!;
            }

            // Composition events cover ingredient add and remove, grid focus, material selection,
            // edits to material, lot and included-order constraints, and, through the analysis
            // controller, grid focus and nutrient constraint edits.
            if (IsCompositionViewVisible && CompositionViewModel == null)
            {
                CompositionViewModel = compositionViewModel;
                //When changing these events, also change them in OnCleanup
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.IngredientAdded += OnIngredientsAdded;
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.IngredientRemoved += OnIngredientsRemoved;
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.CompositionGridSet += OnGridSectionSet;
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.SelectedMaterialChanged += OnSelectedMaterialChanged;
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.MaterialConstraintValueEdited += OnMaterialConstraintValueEdited;
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.LotConstraintValueEdited += OnLotConstraintValueEdited;
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.IncludedProductionOrderEdited += OnIncludedProductionOrderEdited;
                CompositionViewModel.ProductionOrderAnalysisControl.ProductionOrderAnalysisController.AnalysisGridSet += OnGridSectionSet;
                CompositionViewModel.ProductionOrderAnalysisControl.ProductionOrderAnalysisController.NutrientConstraintValueEdited += OnNutrientConstraintValueEdited;
                AddEditViewModelParts([CompositionViewModel]);
            }
            else if (!IsCompositionViewVisible && CompositionViewModel != null)
            {
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.IngredientAdded -= OnIngredientsAdded;
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.IngredientRemoved -= OnIngredientsRemoved;
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.CompositionGridSet -= OnGridSectionSet;
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.SelectedMaterialChanged -= OnSelectedMaterialChanged;
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.MaterialConstraintValueEdited -= OnMaterialConstraintValueEdited;
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.LotConstraintValueEdited -= OnLotConstraintValueEdited;
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.IncludedProductionOrderEdited -= OnIncludedProductionOrderEdited;
                CompositionViewModel.ProductionOrderAnalysisControl.ProductionOrderAnalysisController.AnalysisGridSet -= OnGridSectionSet;
                CompositionViewModel.ProductionOrderAnalysisControl.ProductionOrderAnalysisController.NutrientConstraintValueEdited -= OnNutrientConstraintValueEdited;
                RemoveEditViewModelParts([CompositionViewModel]);
                CompositionViewModel = null!;
            }

            // Only material selection and consolidated material-constraint edits are wired for the
            // consolidated composition tab.
            if (IsConsolidatedCompositionViewVisible && ConsolidatedCompositionViewModel == null)
            {
                ConsolidatedCompositionViewModel = consolidatedCompositionViewModel;
                //When changing these events, also change them in OnCleanup
                ConsolidatedCompositionViewModel.ProductionOrderConsolidatedCompositionControl.ProductionOrderConsolidatedCompositionController.SelectedMaterialChanged += OnSelectedConsolidatedMaterialChanged;
                ConsolidatedCompositionViewModel.ProductionOrderConsolidatedCompositionControl.ProductionOrderConsolidatedCompositionController.MaterialConstraintValueEdited += OnConsolidatedMaterialConstraintValueEdited;
                AddEditViewModelParts([ConsolidatedCompositionViewModel]);
            }
            else if (!IsConsolidatedCompositionViewVisible && ConsolidatedCompositionViewModel != null)
            {
                ConsolidatedCompositionViewModel.ProductionOrderConsolidatedCompositionControl.ProductionOrderConsolidatedCompositionController.SelectedMaterialChanged -= OnSelectedConsolidatedMaterialChanged;
                ConsolidatedCompositionViewModel.ProductionOrderConsolidatedCompositionControl.ProductionOrderConsolidatedCompositionController.MaterialConstraintValueEdited -= OnConsolidatedMaterialConstraintValueEdited;
                RemoveEditViewModelParts([ConsolidatedCompositionViewModel]);
                ConsolidatedCompositionViewModel = null!;
            }

            // The three constraint tabs and the declaration tab get no event wiring. They are
            // refreshed through EnsureSyncedComposition, and the declaration tab through
            // AfterOptimization.
            if (IsInternalConstraintsViewVisible && InternalConstraintsViewModel == null)
            {
                InternalConstraintsViewModel = internalConstraintsViewModel;
                AddEditViewModelParts([InternalConstraintsViewModel]);
            }
            else if (!IsInternalConstraintsViewVisible && InternalConstraintsViewModel != null)
            {
                RemoveEditViewModelParts([InternalConstraintsViewModel]);
                InternalConstraintsViewModel = null!;
            }

            if (IsConsolidatedInternalConstraintsViewVisible && ConsolidatedInternalConstraintsViewModel == null)
            {
                ConsolidatedInternalConstraintsViewModel = consolidatedInternalConstraintsViewModel;
                AddEditViewModelParts([ConsolidatedInternalConstraintsViewModel]);
            }
            else if (!IsConsolidatedInternalConstraintsViewVisible && ConsolidatedInternalConstraintsViewModel != null)
            {
                RemoveEditViewModelParts([ConsolidatedInternalConstraintsViewModel]);
                ConsolidatedInternalConstraintsViewModel = null!;
            }

            if (IsConsolidatedExternalConstraintsViewVisible && ConsolidatedExternalConstraintsViewModel == null)
            {
                ConsolidatedExternalConstraintsViewModel = consolidatedExternalConstraintsViewModel;
                AddEditViewModelParts([ConsolidatedExternalConstraintsViewModel]);
            }
            else if (!IsConsolidatedExternalConstraintsViewVisible && ConsolidatedExternalConstraintsViewModel != null)
            {
                RemoveEditViewModelParts([ConsolidatedExternalConstraintsViewModel]);
                ConsolidatedExternalConstraintsViewModel = null!;
            }

            if (IsDeclarationViewVisible && DeclarationViewModel == null)
            {
                DeclarationViewModel = declarationViewModel;
                AddEditViewModelParts([DeclarationViewModel]);
            }
            else if (!IsDeclarationViewVisible && DeclarationViewModel != null)
            {
                RemoveEditViewModelParts([DeclarationViewModel]);
                DeclarationViewModel = null!;
            }
            #endregion
        }

        /// <summary>
        /// Runs the base cleanup first, then removes the handlers this class attached. The
        /// composition block is entered only when the composition view model and its controller
        /// exist. The analysis controller's handlers are detached inside the same block.
        /// </summary>
        protected override async Task OnCleanup()
        {
            await base.OnCleanup();

            ViewModelStateHelper.ChangeManagement.Changes.ChangeOccurred -= OnProductionOrderChanged;
            if (GeneralViewModel != null)
            {
                GeneralViewModel.LinkedProductVersionEdited -= OnLinkedProductChanged;
                GeneralViewModel.ProductMasterEdited -= OnLinkedProductChanged;
            }
            if (ParameterViewModel != null)
            {
                ParameterViewModel.PricelistEdited -= OnPricelistEdited;
                ParameterViewModel.QuantitiesAndBatchesEdited -= OnQuantitiesAndBatchesEdited;
                ParameterViewModel.LinkedProductVersionChanged -= OnLinkedProductChanged;
            }

            if (CompositionViewModel?.ProductionOrderCompositionControl.ProductionOrderCompositionController != null)
            {
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.IngredientAdded -= OnIngredientsAdded;
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.IngredientRemoved -= OnIngredientsRemoved;
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.CompositionGridSet -= OnGridSectionSet;
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.SelectedMaterialChanged -= OnSelectedMaterialChanged;
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.MaterialConstraintValueEdited -= OnMaterialConstraintValueEdited;
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.LotConstraintValueEdited -= OnLotConstraintValueEdited;
                CompositionViewModel.ProductionOrderCompositionControl.ProductionOrderCompositionController.IncludedProductionOrderEdited -= OnIncludedProductionOrderEdited;
                CompositionViewModel.ProductionOrderAnalysisControl.ProductionOrderAnalysisController.AnalysisGridSet -= OnGridSectionSet;
                CompositionViewModel.ProductionOrderAnalysisControl.ProductionOrderAnalysisController.NutrientConstraintValueEdited -= OnNutrientConstraintValueEdited;
            }
            if (ConsolidatedCompositionViewModel?.ProductionOrderConsolidatedCompositionControl.ProductionOrderConsolidatedCompositionController != null)
            {
                ConsolidatedCompositionViewModel.ProductionOrderConsolidatedCompositionControl.ProductionOrderConsolidatedCompositionController.SelectedMaterialChanged -= OnSelectedConsolidatedMaterialChanged;
                ConsolidatedCompositionViewModel.ProductionOrderConsolidatedCompositionControl.ProductionOrderConsolidatedCompositionController.MaterialConstraintValueEdited -= OnConsolidatedMaterialConstraintValueEdited;
            }
        }

        /// <summary>
        /// Visible only when the user has the parameters-tab function permission and the template's
        /// tab settings mark the tab visible. A null template, template settings or tab settings
        /// gives false, so all such tabs are hidden until Template is set.
        /// </summary>
        public bool IsParameterViewVisible
        {
            get
            {
                bool isPermitted = Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderEdit_Tab_Parameters);
                return isPermitted && (Template?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.ProductionOrderTabKey.Parameters.Name) ?? false);
            }
        }

        public bool IsCompositionViewVisible
        {
            get
            {
                bool isPermitted = Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderEdit_Tab_Composition);
                return isPermitted && (Template?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.ProductionOrderTabKey.Composition.Name) ?? false);
            }
        }

        public bool IsConsolidatedCompositionViewVisible
        {
            get
            {
                bool isPermitted = Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderEdit_Tab_ConsolidatedComposition);
                return isPermitted && (Template?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.ProductionOrderTabKey.ConsolidatedComposition.Name) ?? false);
            }
        }

        public bool IsInternalConstraintsViewVisible
        {
            get
            {
                bool isPermitted = Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderEdit_Tab_InternalConstraints);
                return isPermitted && (Template?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.ProductionOrderTabKey.InternalConstraints.Name) ?? false);
            }
        }

        public bool IsConsolidatedInternalConstraintsViewVisible
        {
            get
            {
                bool isPermitted = Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderEdit_Tab_ConsolidatedInternalConstraints);
                return isPermitted && (Template?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.ProductionOrderTabKey.ConsolidatedInternalConstraints.Name) ?? false);
            }
        }

        public bool IsConsolidatedExternalConstraintsViewVisible
        {
            get
            {
                bool isPermitted = Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderEdit_Tab_ConsolidatedExternalConstraints);
                return isPermitted && (Template?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.ProductionOrderTabKey.ConsolidatedExternalConstraints.Name) ?? false);
            }
        }

        /// <summary>
        /// Same rule as the other tabs, plus the order must not be an include. Entity is
        /// dereferenced directly, so this property needs a loaded entity.
        /// </summary>
        public bool IsDeclarationViewVisible
        {
            get
            {
                bool isPermitted = !Entity.IsInclude && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderEdit_Tab_Declaration);
                return isPermitted && (Template?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.ProductionOrderTabKey.Declaration.Name) ?? false);
            }
        }

        #region Functions
        /// <summary>
        /// Each HasFunction property checks a function permission on every read. The buttons are
        /// only added when the permission holds, and some handlers check again on entry.
        /// </summary>
        private bool HasFunctionOptimize => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_Optimize);

        private bool HasFunctionApprove => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_Approve);

        private bool HasFunctionUnapprove => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_Unapprove);

        private bool HasFunctionAddExtraMaterials => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_AddExtraMaterials);

        private bool HasFunctionSaveAsLot => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_SaveAsLot);

        private bool HasFunctionAuditTrail => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_AuditTrail);

        private bool HasFunctionTakeSnapshot => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_TakeSnapshot);

        private bool HasFunctionSnapshotComparison => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_CompareSnapshots);

        private bool HasFunctionItemReport => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_ItemReport);

        private bool HasFunctionExport => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_Export);

        protected bool HasFunctionNutrientControl => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_NutrientControl);

        /// <summary>
        /// Calculation requires the function permission and both the equations and Procision
        /// features. Missing any one of them hides the Calculate button.
        /// </summary>
        private bool HasFunctionToCalculate => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_CalculateEquation)
                                                && Permissions.HasFeature(BestmixFeature.UseEquations)
                                                && Permissions.HasFeature(BestmixFeature.Procision);

        /// <summary>
        /// Adds a button to the base bar only for each function the user holds. Priority orders
        /// buttons within their group. Most commands are wrapped in CanExecuteButtonMethod, which
        /// requires read permission on the product master and product. The shortcuts are F5 for
        /// optimize, F8 for nutrient control, Ctrl+R for the report, Shift+F2 for calculate, and
        /// Ctrl+Shift+J and Ctrl+J for the snapshot items.
        /// </summary>
        public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

            if (HasFunctionSaveAsLot)
            {
                buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Misc,
                    new NorrorelMenuButton(BestmixToken.Button_SaveAsLot, BestmixImage.SaveProductionOrderAsLot,
                        CommandBuilder.CreateAsync(async () =>
                            await CanExecuteButtonMethod(ShowSaveAsLotWizard), () => CanSaveAsLot),
                        () => HasAccessRead, priority: 25));
            }

            if (HasFunctionOptimize)
            {
                buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Calculation,
                    new NorrorelMenuButton(BestmixToken.Button_Optimize, BestmixImage.Optimize,
                        CommandBuilder.CreateAsync(() => CanExecuteButtonMethod(OnOptimizeClicked),
                            () => CanSave, Key.F5), () => HasAccessRead, priority: 110)
                );
            }

            // Enabled whenever an entity is loaded, including approved or archived orders, unlike
            // Optimize, which also needs CanSave.
            if (HasFunctionNutrientControl)
            {
                buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Calculation,
                    new NorrorelMenuButton(BestmixToken.Button_NutrientControl, BestmixImage.NutrientControl,
                        CommandBuilder.CreateAsync(async () => await CanExecuteButtonMethod(ShowNutrientControl),
                            () => Entity != null, Key.F8), () => HasAccessRead, priority: 120)
                );
            }

            if (HasFunctionItemReport)
            {
                buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Report,
                    new NorrorelMenuButton(BestmixToken.UILabel_ItemReport, BestmixImage.Report,
                        CommandBuilder.CreateAsync(async () => await CanExecuteButtonMethod(ShowReportWizard),
                            key: Key.R, modifier: ModifierKeys.Control), () => true, priority: 210));
            }

            if (HasFunctionAddExtraMaterials)
            {
                buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Calculation,
                    new NorrorelMenuButton(BestmixToken.UILabel_ExtraMaterials, BestmixImage.AddExtraMaterials,
                        CommandBuilder.CreateAsync(() => CanExecuteButtonMethod(AddExtraMaterials),
                            () => CanSave), () => true, priority: 130)
                );
            }

            // Enabled for any non-archived order. OnCalculateEquationClicked itself rejects
            // approved ones. The focus cleaner runs during the command.
            if (HasFunctionToCalculate)
            {
                buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Calculation,
                    new NorrorelMenuButton(BestmixToken.Button_Equation_Calculate, BestmixImage.Equation,
                        CommandBuilder.CreateAsync(() => CanExecuteButtonMethod(OnCalculateEquationClicked),
                            () => Entity != null && !Entity.IsArchived, Key.F2, ModifierKeys.Shift, useFocusCleanerDuringCommand: true),
                        () => true, priority: 170)
                );
            }

            // Approve requires the CanApprove flag and CanSave. Unapprove, below, pairs
            // CanUnapprove with CanSave in the same way.
            if (HasFunctionApprove)
            {
                buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Approve,
                    new NorrorelMenuButton(BestmixToken.UILabel_Approve, BestmixImage.Approve,
                        CommandBuilder.CreateAsync(() => CanExecuteButtonMethod(ApprovePO),
                            () => CanApprove && CanSave), () => true, priority: 114)
                );
            }

            if (HasFunctionUnapprove)
            {
                buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Approve,
                    new NorrorelMenuButton(BestmixToken.UILabel_Unapprove, BestmixImage.Unapprove,
                        CommandBuilder.CreateAsync(() => CanExecuteButtonMethod(UnApprovePO),
                            () => CanUnapprove && CanSave), () => true, priority: 115)
                );
            }

            if (HasFunctionExport)
            {
                buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Export,
                    new NorrorelMenuButton(BestmixToken.Button_ExportProductionOrder, BestmixImage.ExportProductionOrders,
                        CommandBuilder.CreateAsync(() => CanExecuteButtonMethod(ExportProductionOrder)), () => HasAccessRead, priority: 230)
                );
            }

            if (HasFunctionAuditTrail)
            {
                buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Report,
                    new NorrorelMenuButton(NorrorelTranslateToken.UILabel_AuditTrail, NorrorelImage.AuditTrail,
                        CommandBuilder.CreateAsync(() => CanExecuteButtonMethod(ShowAuditTrail), () => Entity != null), () => true)
                );
            }

            // The split button has no command of its own, and its children appear only for the
            // snapshot functions the user holds. The snapshot commands are not wrapped in
            // CanExecuteButtonMethod, so they do not need product read permission.
            if (HasFunctionTakeSnapshot || HasFunctionSnapshotComparison)
            {
                var snapshotButton = new NorrorelMenuButton(BestmixToken.Button_Snapshot, BestmixImage.Snapshot, null, () => HasAccessRead, priority: 221) { Type = NorrorelMenuButton.ButtonType.SplitButton };

                if (HasFunctionTakeSnapshot)
                {
                    snapshotButton.Items.Add(new NorrorelMenuButton(BestmixToken.Button_TakeSnapshot, BestmixImage.Snapshot, CommandBuilder.CreateAsync(TakeSnapshotDialog, key: Key.J, modifier: ModifierKeys.Control | ModifierKeys.Shift), () => HasAccessRead));
                }

                if (HasFunctionSnapshotComparison)
                {
                    snapshotButton.Items.Add(new NorrorelMenuButton(BestmixToken.Button_Snapshot_Comparison, BestmixImage.CompareSnapshot, CommandBuilder.CreateAsync(SnapshotComparison, key: Key.J, modifier: ModifierKeys.Control), () => HasAccessRead));
                }

                buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.DetailButtonGroupPriority.Report, snapshotButton);
            }
        }
        #endregion

        /// <summary>
        /// Runs the button action only if both the product master and the product are readable. A
        /// null Product counts as unreadable. Otherwise it shows a warning and returns an already
        /// completed task, so the awaiting command finishes normally.
        /// </summary>
        public Task CanExecuteButtonMethod(Func<Task> buttonMethod)
        {
            if (Entity.ProductMaster.HasReadPermission && (Entity.Product?.HasReadPermission ?? false))
            {
                return buttonMethod();
            }
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ActionCannotBeExecutedProductNoPermissions, null, MsgBoxButton.OK, MsgBoxImage.Warning);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Opens the order through the base fetcher. The fetcher returns the entity built in the
        /// shared state instead of a plain API get.
        /// </summary>
        public override async Task OpenEntity(int entityId, string entityPassword = null)
        {
            await OpenEntityUsingFetcher(entityId, () => OpenProductionOrderOnClient(entityId));
        }

        /// <summary>
        /// Calls the open function on the server and deserializes the result inside a tracker
        /// scope. It then fills the shared state and returns the main order from it, so Entity
        /// becomes the shared-state instance that every tab also sees.
        /// </summary>
        private async Task<ProductionOrder> OpenProductionOrderOnClient(int entityId)
        {
            var response = await ApiClient.ExecuteFunction(ApiFunction.ProductionOrderOpenEntity, BestmixDomainType.ProductionOrder, entityId);
            OpenProductionOrdersResult openProductionOrderResult;
            using (NorrorelTracker.StartRequest("ProductionOrderEditViewModel FromJson"))
            {
                openProductionOrderResult = response.Result.Json.FromJson<OpenProductionOrdersResult>();
            }
            await ProcessOpenProductionOrdersResult(entityId, false, response, openProductionOrderResult);
            return ViewModelStateHelper.MainProductionOrderFromSharedState;
        }

        /// <summary>
        /// The steps must run in this order. The server result is mapped to initialization data,
        /// the shared state is hydrated, the stable-dependencies shared function runs on that
        /// state, and only then does client initialization run against it. The response parameter
        /// is overwritten by the initialize call.
        /// </summary>
        private async Task ProcessOpenProductionOrdersResult(int entityId, bool productHasChanged,
            FunctionResponse response, OpenProductionOrdersResult openProductionOrderResult)
        {
            ProductionOrdersInitializationData productionOrderInitializationData;
            using (NorrorelTracker.StartRequest("ProductionOrderEditViewModel MapToProductionOrderInitializationData"))
            {
                productionOrderInitializationData = MapToProductionOrderInitializationData(openProductionOrderResult);
            }

            using (NorrorelTracker.StartRequest("ProductionOrderEditViewModel HydrateProductionOrderSharedState"))
            {
                ViewModelStateHelper.HydrateProductionOrderSharedState(entityId, productionOrderInitializationData);
                await ViewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.Procision_HydrateSharedStateWithStableDependencies);
            }

            using (NorrorelTracker.StartRequest("ProductionOrderEditViewModel InitializeEntity"))
            {
                // The entity id and productHasChanged travel in the argument. The only caller
                // shown passes false.
                response = await ViewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderInitializeOnClient,
                    new ProductionOrderInitializeOnClientArg(entityId, productHasChanged));
                var productionOrderResult = response.Result.Json.FromJson<ProductionOrderInitializeOnClientResult>();
                InsufficientPermissionsOnLots = productionOrderResult.InsufficientPermissionsOnLots;
            }
        }

        /// <summary>
        /// Mapping needs the cached site list alongside the server result.
        /// </summary>
        private ProductionOrdersInitializationData MapToProductionOrderInitializationData(OpenProductionOrdersResult openProductionOrderResult)
        {
            var sites = SharedBusinessServices.ListObjectCache.Get<ListSite>().ToList();
            return ProductionOrderViewModelHelper.MapToProductionOrdersInitializationData(openProductionOrderResult, sites);
        }

        /// <summary>
        /// Closes the infeasible-constraints window first. With that property null, the next
        /// optimization starts without ignored rules or relax constraints and uses SubOptimal.None
        /// on its first pass. An automatic snapshot, if enabled, uses the current time as its
        /// description, for example "14:05:09".
        /// </summary>
        public override async Task OnAfterEntityRefreshed()
        {
            await CloseProductionOrderInfeasibleConstraintsDialogViewModel();
            await base.OnAfterEntityRefreshed();
            if (ViewModelStateHelper.TakeSnapshotAutomatically)
            {
                await TakeSnapshot(DateTime.Now.ToString("HH:mm:ss"));
            }
        }

        /// <summary>
        /// Stops the audit session only when the screen actually closes and is not in view mode,
        /// which matches where OnAfterEntityOpened starts it.
        /// </summary>
        public override async Task OnDeactivated(bool close)
        {
            await CloseProductionOrderInfeasibleConstraintsDialogViewModel();
            if (close && !IsViewMode)
            {
                await _auditSessionHelper.StopSession();
            }
            await base.OnDeactivated(close);
        }

        /// <summary>
        /// Runs after each open or reopen. It can close the screen early when a view-mode order has
        /// no product version or lot permissions are missing. Template is then taken from the state
        /// helper, and on the first run the tabs are built and the default tab is activated. Later
        /// steps reset the approval flags and pending-changes checkpoint, recreate the validator,
        /// may switch the product version, start the audit session, check lot template access and
        /// take an automatic snapshot.
        /// </summary>
        public override async Task OnAfterEntityOpened()
        {
            using var timer = new Norrorel.Framework.Helpers.StopWatchTimer($"{nameof(ProductionOrderEditViewModel)} OnAfterEntityOpened Finished", NorrorelTrackCategory.VmLifecycle);
            timer.IntermediateResult($"{nameof(ProductionOrderEditViewModel)} OnAfterEntityOpened Starting");

            // This check happens before base initialization, so a view-mode order without a
            // product version never loads its composition.
            if (IsViewMode && Entity.ProductVersion == null)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ProductionOrderCanNotBeOpened_NoProductVersionLinked);
                await TryCloseAsync(true);
                return;
            }

            //Will also initialize the Entity - loads the composition.
            await base.OnAfterEntityOpened();
            // Must follow base.OnAfterEntityOpened. Setting Template raises the visibility
            // notifications that AddPoEditViewModelParts and ActivateDefaultTab rely on.
            Template = ViewModelStateHelper.Template; //Initialized on entity load, load all rows.
            if (InsufficientPermissionsOnLots)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ProductionOrderCanNotBeOpened_LotPermissions);
                await TryCloseAsync(true);
                return;
            }

            // Only the main order keeps its included production orders up to date in the state
            // helper.
            if (Entity.IsMain)
            {
                UpdateIncludedProductionOrders();
            }

            // First run only: the composition is synced for main orders, the parameter helper is
            // created once, and the visual values of every parameter are recomputed. The tab view
            // models are then built and the default tab activated. The order matters because
            // ActivateDefaultTab reads tab properties that only AddPoEditViewModelParts assigns.
            if (!_isInitialized)
            {
                if (Entity.IsMain)
                {
                    await _productionOrderManager.SyncCompositionState();
                }

                if (_parameterValueHelper == null)
                {
                    var businessServices = new BestmixSharedBusinessServices(SharedBusinessServices);
                    _parameterValueHelper = await ParameterValueHelperFactory.Create(businessServices);
                }
                Entity.ParameterValues.ForEach(_parameterValueHelper.CalculateAndSetVisualValues);

                timer.IntermediateResult($"{nameof(ProductionOrderEditViewModel)} OnAfterEntityOpened Before AddPoEditViewModelParts");
                AddPoEditViewModelParts();

                timer.IntermediateResult($"{nameof(ProductionOrderEditViewModel)} OnAfterEntityOpened Before {nameof(ActivateDefaultTab)}");
                await ActivateDefaultTab();

                _isInitialized = true;
            }
            else
            {
                // On reopen the tabs already exist, so only the composition is resynced into them.
                await EnsureSyncedComposition();
            }

            // For the main order the checkpoint is reset so that freshly loaded data does not
            // count as pending. Approve is offered only for an unapproved order outside view mode,
            // and Unapprove whenever the order is approved.
            if (Entity.IsMain)
            {
                ViewModelStateHelper.ResetPendingChangesCheckpoint(Entity);
                CanApprove = !Entity.IsApproved && !IsViewMode;
                CanUnapprove = Entity.IsApproved;
            }
            // Recreated on every open with the current template, so validation follows template
            // changes made by a reload.
            Validator = new ProductionOrderValidator(this, Template, _wds.DataLanguageId); //is also validating parameters on entity.

            // All four conditions must hold: main order, default product version mode
            // UseValidityDates, only valid versions allowed, and a product not valid on the
            // production date. The product version is then reset through the shared function with
            // the arguments shown.
            if (Entity.IsMain
                && _applicationSettings.DefaultProductVersionForProductionOrderName == BestmixDefaultProductVersion.UseValidityDates.Name
                && _applicationSettings.ProcisionOnlyAllowValidProductVersions
                && !Entity.Product.IsValidOnDate(Entity.ProductionDate))
            {
                await ExecuteSharedFunction(SharedFunction.ProductionOrderSetProductVersion, Entity,
                    new ProductionOrderSetProductVersionArg(0, 1));
            }

            if (!IsViewMode)
            {
                // Not awaited here. Save awaits the task before saving.
                _startAuditSessionTask = _auditSessionHelper.StartPOSession(new[] { Entity.Id });
            }

            // Only product-lot templates are considered, filtered to those whose TemplateId
            // security property allows Lot create. One match is enough to enable Save as lot.
            if (HasFunctionSaveAsLot)
            {
                var lotTemplates = (await ApiClient.GetListObjects<ListLotTemplate>()).Where(x => x.DomainSubType == BestmixLotSubType.ProductLot);
                var listLotTemplateControls = Permissions.FilterForGivenDomainTypeSecurityProperty(lotTemplates.ToList(), BestmixDomainType.Lot, nameof(Lot.TemplateId), EntityPermission.Create);
                if (listLotTemplateControls.Any())
                {
                    HasAccessProductLotTemplate = true;
                }
            }

            if (ViewModelStateHelper.TakeSnapshotAutomatically)
            {
                await TakeSnapshot(DateTime.Now.ToString("HH:mm:ss"));
            }
        }

        /// <summary>
        /// Picks the tab named by the template's DefaultTabName and matches it against the TabKeys
        /// member names. An unknown name, or a named tab that is hidden and therefore null, falls
        /// back to GeneralViewModel. For example, a default tab of Declaration on an included order
        /// gives null, so the general tab opens.
        /// </summary>
        private Task ActivateDefaultTab()
        {
            var tabName = Template.TemplateSettings.TabSettings.DefaultTabName;
            ViewModelBase? viewModel = null;
            switch (tabName)
            {
                case nameof(TabKeys.ProductionOrderTabKey.General):
                    viewModel = GeneralViewModel;
                    break;
                case nameof(TabKeys.ProductionOrderTabKey.Parameters):
                    viewModel = ParameterViewModel;
                    break;
                case nameof(TabKeys.ProductionOrderTabKey.Composition):
                    viewModel = CompositionViewModel;
                    break;
                case nameof(TabKeys.ProductionOrderTabKey.ConsolidatedComposition):
                    viewModel = ConsolidatedCompositionViewModel;
                    break;
                case nameof(TabKeys.ProductionOrderTabKey.InternalConstraints):
                    viewModel = InternalConstraintsViewModel;
                    break;
                case nameof(TabKeys.ProductionOrderTabKey.ConsolidatedInternalConstraints):
                    viewModel = ConsolidatedInternalConstraintsViewModel;
                    break;
                case nameof(TabKeys.ProductionOrderTabKey.ConsolidatedExternalConstraints):
                    viewModel = ConsolidatedExternalConstraintsViewModel;
                    break;
                case nameof(TabKeys.ProductionOrderTabKey.Declaration):
                    viewModel = DeclarationViewModel;
                    break;
            }

            return ActivateItemAsync(viewModel ?? GeneralViewModel);
        }

        /// <summary>
        /// Returns false without checking while SaveAndClose runs. Otherwise the base check and the
        /// state helper's own comparison against its checkpoint are combined, and the state helper
        /// is skipped if the base already reports changes.
        /// </summary>
        public override async Task<bool> HasPendingChanges()
        {
            var hasPendingChanges = false;
            if (!_saveAndClosing)
            {
                using (new BusyIndicator(this))
                {
                    hasPendingChanges = await base.HasPendingChanges() || ViewModelStateHelper.HasPendingChanges(Entity);
                }
            }
            return hasPendingChanges;
        }

        /// <summary>
        /// Approved or archived orders return true at once without any prompt. Only other orders go
        /// through the base confirm and deny handling.
        /// </summary>
        public override async Task<bool> HandlePendingChanges(Func<Task>? confirmAction = null, Func<Task>? denyAction = null)
        {
            if (Entity.IsApproved || Entity.IsArchived)
            {
                return true;
            }
            return await base.HandlePendingChanges(confirmAction, denyAction);
        }

        /// <summary>
        /// An approved order that is not archived cannot be saved and the user is told to unapprove
        /// first. After the base checks, the reason-for-change dialog may cancel the save. Visual
        /// parameter values are recomputed whether or not saving goes ahead, and the reason is
        /// passed to the manager only when it does.
        /// </summary>
        public override async Task<bool> OnBeforeEntitySave()
        {
            bool canSave;
            if (Entity.IsApproved && !Entity.IsArchived)
            {
                canSave = false;
                ShowArchiveOrApproveInfoDialog(BestmixToken.MsgBox_UnapproveFirstToEditProductionOrder);
            }
            else
            {
                canSave = await base.OnBeforeEntitySave();
            }

            if (canSave && ViewModelStateHelper.AskReasonForChange(_applicationSettings))
            {
                var dialog = new ReasonForChangeViewModel(ViewModelStateHelper.ReasonForChange);
                if (!await DialogProvider.ShowDialog(dialog, this))
                {
                    canSave = false;
                }
            }
            Entity.ParameterValues.ForEach(_parameterValueHelper.CalculateAndSetVisualValues);
            if (canSave)
            {
                await _productionOrderManager.SetReasonForChange();
            }
            return canSave;
        }

        /// <summary>
        /// Requires Update data permission and a successful OnBeforeEntitySave. Saving waits for
        /// the audit session task, then saves through the manager. The entity takes its save data
        /// from the result's entry keyed by MainEntityId. A null result leaves isSaved false and
        /// the checkpoint untouched.
        /// </summary>
        public override async Task<bool> Save()
        {
            var isSaved = false;
            if (Permissions.HasDataPermission(Entity, EntityPermission.Update) &&
                await OnBeforeEntitySave())
            {
                using (UiThreadInvoker.FocusCleaner)
                    using (new BusyIndicator(this))
                    {
                        if (_startAuditSessionTask != null)
                        {
                            await _startAuditSessionTask;
                        }
                        var savedEntity = await _productionOrderManager.SaveProductionOrder(Entity);
                        if (savedEntity != null)
                        {
                            isSaved = true;
                            Entity.RestoreSaveData(savedEntity.GenericSaveDataById[savedEntity.MainEntityId]);
                            if (!_saveAndClosing)
                            {
                                ViewModelStateHelper.ResetPendingChangesCheckpoint(Entity);
                            }
                        }
                    }
            }
            return isSaved;
        }

        /// <summary>
        /// The flag is raised for the duration of the base save-and-close inside a closing scope.
        /// This stops HasPendingChanges from prompting while the screen closes.
        /// </summary>
        public override async Task SaveAndClose()
        {
            using var closingScope = ClosingTracker.BeginClosing();
            _saveAndClosing = true;
            await base.SaveAndClose();
            _saveAndClosing = false;
        }

        /// <summary>
        /// Stops for a missing permission, an archived order or an approved order. The current
        /// selection is captured before optimizing so AfterOptimization can restore it. When the
        /// template triggers equations before optimization, a failed equation aborts the run.
        /// Equations after optimization run only if OptimizeCommand returned true.
        /// AfterOptimization runs even when optimization failed.
        /// </summary>
        private async Task OnOptimizeClicked()
        {
            if (!HasFunctionOptimize)
            {
                return;
            }
            if (Entity.IsArchived)
            {
                ShowArchiveOrApproveInfoDialog(BestmixToken.MsgBox_NotPossibleOptimizeArchivedPO);
                return;
            }
            if (Entity.IsApproved)
            {
                ShowArchiveOrApproveInfoDialog(BestmixToken.MsgBox_UnapproveFirstToEditProductionOrder);
                return;
            }
            var selectedRows = GetSelectedRows();
            if (ProcisionExecuteEquationTrigger.ExecuteBeforeOptimization(Template.ExecuteEquationTriggerName)
                && !await ExecuteEquation()) { return; }

            if (await OptimizeCommand() && ProcisionExecuteEquationTrigger.ExecuteAfterOptimization(Template.ExecuteEquationTriggerName))
            {
                await ExecuteEquation();
            }

            // Any trigger other than No may have changed values through equations, so the
            // extra-information tab is refreshed.
            if (Template.ExecuteEquationTriggerName != ProcisionExecuteEquationTrigger.No.Name)
            {
                ExtraInformationViewModel?.RefreshData();
            }

            await AfterOptimization(selectedRows);
        }

        private ProductionOrderInfeasibleConstraintsDialogViewModel? ProductionOrderInfeasibleConstraintsDialogViewModel
        {
            get => _productionOrderInfeasibleConstraintsDialogViewModel;
            set
            {
                if (Equals(_productionOrderInfeasibleConstraintsDialogViewModel, value)) return;
                _productionOrderInfeasibleConstraintsDialogViewModel = value;
                OnPropertyChanged(nameof(ProductionOrderInfeasibleConstraintsDialogViewModel));
            }
        }

        /// <summary>
        /// Closes the window and clears the property, so following optimizations run as a first
        /// pass again.
        /// </summary>
        private async Task CloseProductionOrderInfeasibleConstraintsDialogViewModel()
        {
            if (ProductionOrderInfeasibleConstraintsDialogViewModel != null)
            {
                await ProductionOrderInfeasibleConstraintsDialogViewModel.TryCloseAsync();
                ProductionOrderInfeasibleConstraintsDialogViewModel = null;
            }
        }

        /// <summary>
        /// Runs one optimization and, when the status is infeasible or suboptimal, a follow-up pass
        /// chosen by the user or by the open infeasible-constraints window. The result's status is
        /// written to the entity. Returns true only without validation errors and when the final
        /// status is not Infeasible. A missing rules-and-settings result for the production line
        /// returns false before anything is optimized.
        /// </summary>
        private async Task<bool> OptimizeCommand()
        {
            // Warns about a material whose maximum is zero while one of its lots has a positive
            // minimum, before the solver runs.
            ReportIngredientsWithMaxZero();
            var productionRulesAndSettings = await _productionOrderManager.GetRulesAndSettingsForProductionLine(Entity.ProductionLineId);
            if (productionRulesAndSettings is null)
            {
                return false;
            }
            
            // Without an open window nothing is ignored. With one, each production-rule row that
            // the user marked SubOptimal ignores that rule, matched by its domain key.
            var ignoredProductionRules = ProductionOrderInfeasibleConstraintsDialogViewModel == null ? new HashSet<string>() : 
                ProductionOrderInfeasibleConstraintsDialogViewModel.ProductionOrderInfeasibleConstraintRows
                .Where(x => x.RelaxType == RelaxType.ProductionRule && x.SubOptimal)
                .Select(x => x.DomainKeyConstraint).ToHashSet();
            
            var productionRules = productionRulesAndSettings.ProductionRules.Where(x => !ignoredProductionRules.Contains(x.DomainKey)).ToList();
            var relaxConstraints = new List<FormulaNoRelaxConstraint>();
            // Rows for other constraint kinds that are not marked SubOptimal are sent as no-relax
            // constraints, keyed by formula typed id, relax type and domain key.
            if(ProductionOrderInfeasibleConstraintsDialogViewModel?.ProductionOrderInfeasibleConstraintRows != null) {
                relaxConstraints.AddRange(ProductionOrderInfeasibleConstraintsDialogViewModel.ProductionOrderInfeasibleConstraintRows
                    .Where(x => x.RelaxType != RelaxType.ProductionRule && !x.SubOptimal)
                    .Select(x => new FormulaNoRelaxConstraint(x.FormulaTypedId, x.RelaxType, x.DomainKeyConstraint)));
            }
            
            // The first pass is plain (SubOptimal.None) unless the window is open and the
            // production line allows constraint relaxation. It also tells the manager whether any
            // rule is ignored.
            var result = await _productionOrderManager.Optimize(productionRules, ProductionOrderInfeasibleConstraintsDialogViewModel == null || !productionRulesAndSettings.AllowConstraintRelaxation ?
                SubOptimal.None : SubOptimal.ProcisionExtended, relaxConstraints, ignoredProductionRules.Any(), false);
            if (!result.ValidationErrors)
            {
                Entity.OptimizationStatusName = result.OptimizationStatusName;
                // Unavailable materials are reported only on a first pass without the window, so
                // repeated runs from the window do not repeat the messages.
                if (ProductionOrderInfeasibleConstraintsDialogViewModel == null && result.ReportedUnavailableMaterials.Any())
                {
                    ReportUnavailableMaterials(result.ReportedUnavailableMaterials);
                }
                if (result.OptimizationStatusName == BestmixFormulaOptimizationStatus.Infeasible.Name || result.OptimizationStatusName == BestmixFormulaOptimizationStatus.Suboptimal.Name)
                {
                    var subOptimal = SubOptimal.None;
                    // Without the window, a line that forbids relaxation and a user without the
                    // extended-optimize permission only get an error. subOptimal stays None and
                    // the switch does nothing. Otherwise the infeasible dialog asks the user which
                    // follow-up to run.
                    if (ProductionOrderInfeasibleConstraintsDialogViewModel == null)
                    {
                        var userIsForceFullOptimimalRelaxAllowed = Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_OptimizeSuboptimalExtended);
                        if (!productionRulesAndSettings.AllowConstraintRelaxation && !userIsForceFullOptimimalRelaxAllowed)
                        {
                            DialogProvider.ShowMessageBox(this,
                                BestmixToken.ErrMsg_OptimizeInfeasible, NorrorelTranslateToken.NullToken, MsgBoxButton.OK, MsgBoxImage.Error);
                            subOptimal = SubOptimal.None;
                        }
                        else
                        {
                            ProductionOrderInfeasibleDialogViewModel formulaInfeasibleViewModel = new(Entity,
                                productionRulesAndSettings.AllowConstraintRelaxation, userIsForceFullOptimimalRelaxAllowed);
                            await DialogProvider.ShowDialog(formulaInfeasibleViewModel, this);
                            subOptimal = formulaInfeasibleViewModel.SubOptimal;
                        }
                    }
                    else
                    {
                        subOptimal = SubOptimal.ProcisionExtended; //we are doing a non suboptimal optimization first, if no solution then just go for full suboptimal
                    }
                    switch (subOptimal)
                    {
                        // Re-optimizes with all production rules, including ignored ones, and
                        // without relax constraints. A result that is still infeasible is
                        // reported.
                        case SubOptimal.NutrientConstraints:
                            result = await _productionOrderManager.Optimize(productionRulesAndSettings.ProductionRules, subOptimal, null, false, false);
                            if (!result.ValidationErrors)
                            {
                                Entity.OptimizationStatusName = result.OptimizationStatusName;
                                if (result.OptimizationStatusName == BestmixFormulaOptimizationStatus.Infeasible.Name)
                                {
                                    DialogProvider.ShowMessageBox(this,
                                        BestmixToken.ErrMsg_OptimizeInfeasible, NorrorelTranslateToken.NullToken, MsgBoxButton.OK, MsgBoxImage.Error);
                                }
                            }
                            break;
                        // Re-runs only when no window is open and the line allows relaxation. With
                        // a window open, the first pass already ran in extended mode and its
                        // result is reused. If the user forced extended relaxation on a line that
                        // forbids it, the first plain result is used as well.
                        case SubOptimal.ProcisionExtended:
                            if(ProductionOrderInfeasibleConstraintsDialogViewModel == null && productionRulesAndSettings.AllowConstraintRelaxation) {
                                result = await _productionOrderManager.Optimize(productionRules, subOptimal, null, ignoredProductionRules.Any());
                            }

                            if (result.ValidationErrors)
                            {
                                break;
                            }
                            Entity.OptimizationStatusName = result.OptimizationStatusName;
                            if (result.OptimizationStatusName == BestmixFormulaOptimizationStatus.Infeasible.Name)
                            {
                                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_OptimizeInfeasible, NorrorelTranslateToken.NullToken, MsgBoxButton.OK, MsgBoxImage.Error);
                            }
                            // The window's rows are the solver's infeasible rows plus one row per
                            // production rule. Each rule row is flagged sub-optimal when it is
                            // currently ignored, so choices made in the window survive the next
                            // run.
                            var productionOrderInfeasibleConstraintRows = result.ProductionOrderInfeasibleConstraintRows;
                            productionOrderInfeasibleConstraintRows.AddRange(productionRulesAndSettings.ProductionRules.Select(x => new FormulaInfeasibleConstraintRow(Entity.GetTypedId(), x.RuleSubType.DisplayValue, $"{x.Code} - {x.DescriptionOrNoDescription}", RelaxType.ProductionRule, x.DomainKey, ignoredProductionRules.Contains(x.DomainKey))));
                            // An open window gets the new rows and is brought forward. Otherwise a
                            // new window is created with a close callback that clears the
                            // property, so closing it returns optimization to first-pass
                            // behaviour.
                            if(ProductionOrderInfeasibleConstraintsDialogViewModel != null) {
                                ProductionOrderInfeasibleConstraintsDialogViewModel.ProductionOrderInfeasibleConstraintRows = productionOrderInfeasibleConstraintRows;
                                ActivateChildWindow(ProductionOrderInfeasibleConstraintsDialogViewModel);
                            } else {
                                ProductionOrderInfeasibleConstraintsDialogViewModel = new ProductionOrderInfeasibleConstraintsDialogViewModel(
                                    BestmixToken.Optimization_InfeasibleConstraints, UserSettingKey.Dratavik_InfeasibleConstraintsGrid, BestmixImage.Optimize, () =>
                                {
                                    ProductionOrderInfeasibleConstraintsDialogViewModel = null;
                                })
                                    { ProductionOrderInfeasibleConstraintRows = productionOrderInfeasibleConstraintRows };
                                await DialogProvider.ShowWindow(ProductionOrderInfeasibleConstraintsDialogViewModel, false, this);
                            }

                            break;
                    }
                }
                else
                {
                    // A feasible, non-suboptimal result closes any open window.
                    await CloseProductionOrderInfeasibleConstraintsDialogViewModel();
                }
            }
            return !result.ValidationErrors && result.OptimizationStatusName != BestmixFormulaOptimizationStatus.Infeasible.Name;
        }

        /// <summary>
        /// Resyncs all tabs and then restores the selection captured before optimizing, since
        /// syncing may rebuild the rows. The declaration tab is refreshed when present, and an
        /// automatic snapshot is taken if enabled.
        /// </summary>
        private async Task AfterOptimization(ProductionOrderCompositionSelectedRows selectedRows)
        {
            await EnsureSyncedComposition();
            SetSelectedRows(selectedRows);
            if (DeclarationViewModel != null)
            {
                await DeclarationViewModel.RefreshInstantlyOrDelayed();
            }
            if (ViewModelStateHelper.TakeSnapshotAutomatically)
            {
                await TakeSnapshot(DateTime.Now.ToString("HH:mm:ss"));
            }
        }

        /// <summary>
        /// Passes the composition tab, which is null when that tab is hidden.
        /// </summary>
        protected Task ShowNutrientControl()
        {
            return _nutrientControlManager.ShowNutrientControl(Entity, CompositionViewModel);
        }

        private void ShowArchiveOrApproveInfoDialog(NorrorelTranslateToken message)
        {
            DialogProvider.ShowMessageBox(this, message, BestmixDomainType.ProductionOrder.TranslateToken);
        }

        public CustomProductionOrdersVisibleItemsCache VisibleItemsCache
        {
            get => _visibleItemsCache;
            set
            {
                if (Equals(_visibleItemsCache, value)) return;
                _visibleItemsCache = value;
                OnPropertyChanged(nameof(VisibleItemsCache));
            }
        }

        /// <summary>
        /// Joins each lot constraint to a material constraint with Maximum 0 through the lot's
        /// linked material id. Each lot constraint's Material is cast to ListLot. The lowest
        /// material Id whose lot minimum is positive is kept. If none is found, FirstOrDefault
        /// gives the default tuple with Id 0, so nothing is shown. Example: material 7 with maximum
        /// 0 and a lot linked to 7 with minimum 5 produces one message naming material 7. Only one
        /// message is shown, even when several materials qualify.
        /// </summary>
        private void ReportIngredientsWithMaxZero()
        {
            var maxZeroLotMinimumHigherThenZero = Entity.ProductionOrderLotConstraints
                .Join(Entity.ProductionOrderMaterialConstraints.Where(mc => mc.Maximum == 0),
                    lot => ((ListLot)lot.Material).LinkedMaterialId, mc => mc.Material.Id,
                    (lot, mc) => (lot.Minimum, mc.Material.Id, mc.Material.Code, mc.Material.Description))
                .OrderBy(x => x.Id).FirstOrDefault(x => x.Minimum > 0);
            if (maxZeroLotMinimumHigherThenZero.Id > 0)
            {
                var code = maxZeroLotMinimumHigherThenZero.Code;
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_IngredientWithMaxZeroAndLotMinimumHigherThenZero.WithParams(code, maxZeroLotMinimumHigherThenZero.Description), BestmixDomainType.ProductionOrder.TranslateToken);
            }
        }

        /// <summary>
        /// Groups the reported materials by reason and shows up to three messages, one for each of
        /// no available quantity, insufficient amounts and use unchecked, in that order. Each
        /// message lists the material codes joined by ", ", for example "A1, B2". Reasons with no
        /// entries produce no message.
        /// </summary>
        private void ReportUnavailableMaterials(List<ProductionOrderReportUnavailableMaterialsResult> resultUnavailableMaterials)
        {
            var unavailableMaterials = resultUnavailableMaterials.GroupBy(x => x.ReasonUnavailable)
                .ToDictionary(x => x.Key, x => x.ToList());
            if (unavailableMaterials.TryGetValue(ReasonMaterialUnavailable.NoAvailableQuantity,
                    out var listNoAvailable))
            {
                var noAvailable = string.Join(", ", listNoAvailable.Select(x => x.Code));
                var token = BestmixToken.MsgBox_Procision_UnavailableMaterials_NoAvailableQuantity.WithParams(noAvailable);
                DialogProvider.ShowMessageBox(this, token, BestmixDomainType.ProductionOrder.TranslateToken);
            }
            if (unavailableMaterials.TryGetValue(ReasonMaterialUnavailable.InsufficientAmounts, out var listInsufficientAmounts))
            {
                var insufficientAmounts = string.Join(", ", listInsufficientAmounts.Select(x => x.Code));
                var token = BestmixToken.MsgBox_Procision_UnavailableMaterials_InsufficientAmounts.WithParams(insufficientAmounts);
                DialogProvider.ShowMessageBox(this, token, BestmixDomainType.ProductionOrder.TranslateToken);
            }
            if (unavailableMaterials.TryGetValue(ReasonMaterialUnavailable.UseUnchecked, out var listUseUnchecked))
            {
                var useUnchecked = string.Join(", ", listUseUnchecked.Select(x => x.Code));
                var token = BestmixToken.MsgBox_Procision_UnavailableMaterials_UseUnchecked.WithParams(useUnchecked);
                DialogProvider.ShowMessageBox(this, token, BestmixDomainType.ProductionOrder.TranslateToken);
            }
        }

        /// <summary>
        /// Offers only the report definitions selected on the template. The preview is limited to
        /// the production orders in VisibleItemsCache through an IsEqualToAny filter on their ids,
        /// and the current order is pre-selected. The composition tab's rows are rebuilt before the
        /// side-loaded data is read from them.
        /// </summary>
        private async Task ShowReportWizard()
        {
            var selectedIds = new List<int> { Entity.Id };
            var templateReportDefinitions = Template.ReportDefinitionSelections.Select(rd => rd.ReportDefinitionId).ToList();

            //Update compositionview
            await CompositionViewModel.RebuildCompositionRows();
            var sideLoadedData = await GetReportSideLoadedData();

            var previewProductionOrders = await VisibleItemsCache.GetProductionOrders();
            var previewProductionOrderIdFilter = new NorrorelFilter<ListProductionOrder>(po => po.Id,
                NorrorelFilterOperator.IsEqualToAny, previewProductionOrders.Select(x => x.Id.ToString()).ToList());
            await ViewModelStateHelper.ItemReportWizardHelper.ShowProductionOrderReportWizard(Entity,
                new NorrorelFilter<ListReportDefinition>(x => x.Id, templateReportDefinitions, true), sideLoadedData, previewProductionOrders,
                previewProductionOrderIdFilter, selectedIds);
        }

        /// <summary>
        /// Packs the composition tab's material, lot and analysis rows, the order's prices from the
        /// state helper and the lot analysis for the report or approval wizard. The prices are read
        /// through the dictionary indexer by entity id.
        /// </summary>
        private async Task<ProductionOrderReportSideLoadedData> GetReportSideLoadedData()
        {
            var sideLoadedData = new ProductionOrderReportSideLoadedData
            {
                ProductionOrderId = Entity.Id,
                CompositionMaterialRows = CompositionViewModel.CompositionMaterialRows,
                CompositionLotRows = CompositionViewModel.CompositionLotRows,
                AnalysisRows = CompositionViewModel.AnalysisRows,
                ProductionOrderPrices = ViewModelStateHelper.ProductionOrderPricesById[Entity.Id],
                LotAnalysis = await ViewModelStateHelper.GetLotAnalysis(Entity)
            };
            return sideLoadedData;
        }

        /// <summary>
        /// Does nothing without the permission, for an approved order (after a message) or when
        /// rejected materials are already included. The button bar is disabled while the rejected
        /// materials are added. The composition and material constraints are marked dirty, and all
        /// tabs are resynced before WithRejectedMaterials is asserted.
        /// </summary>
        private async Task AddExtraMaterials()
        {
            if (!HasFunctionAddExtraMaterials) return;
            if (Entity.IsApproved)
            {
                ShowArchiveOrApproveInfoDialog(BestmixToken.MsgBox_UnapproveFirstToEditProductionOrder);
                return;
            }
            if (Entity.WithRejectedMaterials) return;

            using (ViewModelStateHelper.CreateButtonBarDisabler())
            {
                await _productionOrderManager.AddRejectedMaterials(Entity.ProductId, Template.UseProductCompositionAsConstraints);
                ViewModelStateHelper.ChangeManagement.Changes.MakeDirty(ProductionOrderChanges.Composition);
                ViewModelStateHelper.ChangeManagement.Changes.MakeDirty(ProductionOrderChanges.MaterialConstraint);
                await EnsureSyncedComposition(); //does sync on app server also creates materialtree.
                Ensure.That(Entity.WithRejectedMaterials, "");
                // With a nullable bool, null or true becomes true and false stays false. A change
                // outside extra materials recorded earlier is therefore kept.
                ViewModelStateHelper.OnlyExtraMaterialsChanged = ViewModelStateHelper.OnlyExtraMaterialsChanged != false;
            }
        }

        /// <summary>
        /// Approved orders are refused with a message. After a successful equation the
        /// extra-information tab is refreshed and the tabs are resynced.
        /// </summary>
        private async Task OnCalculateEquationClicked()
        {
            if (Entity.IsApproved)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_CannotUpdateApprovedProductionOrder, BestmixToken.MsgBox_CalculateProductionOrder_Title);
                return;
            }

            if (await ExecuteEquation())
            {
                ExtraInformationViewModel?.RefreshData();

                //trigger optimization could be done during equation calculation.
                await EnsureSyncedComposition();
            }
        }

        /// <summary>
        /// Runs the template's equation for this order and reports only the success flag.
        /// </summary>
        private async Task<bool> ExecuteEquation()
        {
            var result = await _productionOrderManager.ExecuteEquation(Entity.Id, Template.EquationId);
            return result.Success;
        }

        /// <summary>
        /// Checks run in this order: permission, minimal optimization status, a non-zero allocated
        /// quantity, update rights and not-yet-approved. A null allocated quantity or one within
        /// 0.000001 of zero blocks approval, so 0.0000005 counts as zero. The base pre-save check
        /// runs before the confirmation. The full Save, which adds the approved-order guard and the
        /// reason prompt, must succeed before approval is handled.
        /// </summary>
        private async Task ApprovePO()
        {
            if (!HasFunctionApprove)
            {
                return;
            }

            if (!BestmixFormulaOptimizationStatus.CheckStatusForApproval(_minimalStatusForApproval,
                BestmixFormulaOptimizationStatus.GetByName(Entity.OptimizationStatusName)))
            {
                DialogProvider.ShowMessageBox(this,
                    BestmixToken.MsgBox_MinimalStatusForApproval.WithParamsToLower(_minimalStatusForApproval.TranslateToken),
                    BestmixDomainType.ProductionOrder.TranslateToken);
                return;
            }
            if (Entity.VisualAllocatedQuantity == null || Math.Abs(Entity.VisualAllocatedQuantity.Value).EqualsWithinTolerance(0, 0.000001))
            {
                DialogProvider.ShowMessageBox(this,
                    BestmixToken.MsgBox_CannotApproveWithoutAllocatedQuantities,
                    BestmixDomainType.ProductionOrder.TranslateToken);
                return;
            }
            if (!HasAccessUpdate)
            {
                DialogProvider.ShowMessageBox(this,
                    BestmixToken.MsgBox_NeedUpdateRightsToApproveProductionOrder);
                return;
            }

            if (Entity.IsApproved)
            {
                DialogProvider.ShowMessageBox(this,
                    BestmixToken.MsgBox_NoMoreChangesAllowedOnApprovedProductionOrder);
                return;
            }

            if (await base.OnBeforeEntitySave())
            {
                var response = DialogProvider.ShowMessageBox(this,
                    BestmixToken.MsgBox_ApprovePO,
                    BestmixToken.UILabel_ApprovePO,
                    MsgBoxButton.OKCancel, MsgBoxImage.Question);
                if (response == true)
                {
                    if (await Save())
                    {
                        await HandleApproval();
                    }
                }
            }
        }

        /// <summary>
        /// Silently does nothing without the permission or for an order that is not approved. After
        /// confirmation the server call runs and the data is refreshed.
        /// </summary>
        private async Task UnApprovePO()
        {
            if (!HasFunctionUnapprove || !Entity.IsApproved)
            {
                return;
            }

            if (!HasAccessUpdate)
            {
                DialogProvider.ShowMessageBox(this,
                    BestmixToken.MsgBox_NeedUpdateRightsToUnapproveProductionOrder);
                return;
            }

            if (await base.OnBeforeEntitySave())
            {
                var response = DialogProvider.ShowMessageBox(this,
                     BestmixToken.MsgBox_UnapprovePO,
                     BestmixToken.UILabel_UnapprovePO,
                     MsgBoxButton.OKCancel, MsgBoxImage.Question);
                if (response == true)
                {
                    await HandleUnApproval();
                    await RefreshData(); //so we have the saved state;
                }
            }
        }

        /// <summary>
        /// Rebuilds the composition rows so the side-loaded data is current. A template with an
        /// approve configuration runs the approval wizard instead of calling Approve directly.
        /// </summary>
        private async Task HandleApproval()
        {
            await CompositionViewModel.RebuildCompositionRows(); //update before save

            //check if approve wizard has to bedisplayed
            if (Template.ApproveConfigurationId != null)
            {
                var approveConfiguration = await ApiClient.Get<Configuration>((int)Template.ApproveConfigurationId);

                //if finished ok close PO.
                if (await ShowWizard(approveConfiguration))
                {
                    await TryCloseAsync();
                }
            }
            else
            {
                await Approve();
            }
        }

        /// <summary>
        /// The wizard has two pages, actions and finish, and receives the configuration, the entity
        /// and the report side data. Its window size is stored under the approve-wizard user
        /// setting, with 1400 by 800 as the default. The result tells HandleApproval whether to
        /// close the screen.
        /// </summary>
        private async Task<bool> ShowWizard(Configuration approveConfiguration)
        {
            var sideLoadedData = await GetReportSideLoadedData();
            var wizard = new SharedApproveProductionOrder(approveConfiguration, Entity, sideLoadedData);

            var pages = new List<IWizardExPageViewModel>
            {
                new ActionsViewModel(wizard),
                new FinishViewModel(ViewModelStateHelper, wizard),
            };

            var settings = new WizardExSettings(
                BestmixToken.UILabel_ApproveProductionOrderWizard.WithParams(DetailLineWithoutStyling),
                BestmixImage.Approve,
                UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.ApprovePo_Wizard_Window, 1400, 800),
                UserSettingKey.WizardProgressBarIsCollapsed);
            var wizardContext = new WizardExContext(pages, settings);

            return await DialogProvider.ShowWizardExtended(wizardContext, this);
        }

        /// <summary>
        /// Asks the server to approve the order. When approval changed, the returned save data,
        /// ApprovedOn and ApprovedBy are applied to the entity and the approval stamps are copied
        /// to every included order. Lot permission, lot amount and order permission failures each
        /// show a message. Otherwise the lots are reinitialized. Finally the header is refreshed
        /// and the checkpoint reset.
        /// </summary>
        private async Task Approve()
        {
            var btnCanExecute = false;
            var arg = new ProductionOrderApprovalArg(true, Entity);
            var response = await ExecuteFunction(ApiFunction.ProductionOrderChangeApprovalEntityFromDetail, Entity, arg);
            var productionOrderApprovalResult = response.Result.Json.FromJson<ProductionOrderApprovalResult>();
            if (productionOrderApprovalResult.ApprovalChanged)
            {
                Entity.RestoreSaveData(productionOrderApprovalResult.GenericSaveData);
                Entity.ApprovedOn = productionOrderApprovalResult.ApprovedOn;
                Entity.ApprovedBy = productionOrderApprovalResult.ApprovedBy;
                foreach (var includedProductionOrder in ViewModelStateHelper.IncludedProductionOrders)
                {
                    includedProductionOrder.ApprovedOn = productionOrderApprovalResult.ApprovedOn;
                    includedProductionOrder.ApprovedBy = productionOrderApprovalResult.ApprovedBy;
                }
            }
            var token = BestmixToken.MsgBox_ApprovalCancelled;
            if (productionOrderApprovalResult.InsufficientPermissionsLots)
            {
                var message = BestmixToken.MsgBox_ProductionOrdersHaveNotBeenApproved_LotPermissions;
                DialogProvider.ShowMessageBox(this, message, token);
            }
            else if (productionOrderApprovalResult.LotsHaveInsufficientAvailableAmounts)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ProductionOrdersHaveNotBeenApproved_CanNotAllocateLotAmounts, BestmixToken.MsgBox_ApprovalCancelled);
                btnCanExecute = true;
            }
            else if (productionOrderApprovalResult.InsufficientPermissionsProductionOrders)
            {
                var message = BestmixToken.MsgBox_OneOrMoreProductionOrderHaveNotBeenApproved_ProductionOrderPermissions;
                DialogProvider.ShowMessageBox(this, message);
            }
            else
            {
                await ReinitializeLots();
            }
            // Only the insufficient-lot-amounts case leaves Approve enabled. CanUnapprove is
            // always the inverse of CanApprove here.
            CanApprove = btnCanExecute;
            CanUnapprove = !btnCanExecute;
            NotifyOfPropertyChange(nameof(DisplayTokenWithEntityState));
            ViewModelStateHelper.ResetPendingChangesCheckpoint(Entity);
        }

        /// <summary>
        /// Mirrors Approve with the approval flag false. The save data and approval stamps are
        /// applied when the server reports a change, and the lots are reinitialized when no
        /// permission failure is reported. The button flags are not changed here, because
        /// UnApprovePO reloads the data afterwards.
        /// </summary>
        private async Task<bool> HandleUnApproval()
        {
            var arg = new ProductionOrderApprovalArg(false, Entity);
            var response = await ExecuteFunction(ApiFunction.ProductionOrderChangeApprovalEntityFromDetail, Entity, arg);

            var productionOrderApprovalResult = response.Result.Json.FromJson<ProductionOrderApprovalResult>();
            if (productionOrderApprovalResult.ApprovalChanged)
            {
                Entity.RestoreSaveData(productionOrderApprovalResult.GenericSaveData);
                Entity.ApprovedOn = productionOrderApprovalResult.ApprovedOn;
                Entity.ApprovedBy = productionOrderApprovalResult.ApprovedBy;
                foreach (var includedProductionOrder in ViewModelStateHelper.IncludedProductionOrders)
                {
                    includedProductionOrder.ApprovedOn = productionOrderApprovalResult.ApprovedOn;
                    includedProductionOrder.ApprovedBy = productionOrderApprovalResult.ApprovedBy;
                }
            }
            if (productionOrderApprovalResult.InsufficientPermissionsLots)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ProductionOrdersHaveNotBeenUnapproved_LotPermissions, BestmixToken.MsgBox_UnapprovalCancelled);
            }
            else if (productionOrderApprovalResult.InsufficientPermissionsProductionOrders)
            {
                DialogProvider.ShowMessageBox(this,
                    BestmixToken.MsgBox_OneOrMoreProductionOrderHaveNotBeenUnapproved_ProductionOrderPermissions);
            } else
            {
                await ReinitializeLots();
            }

            return true;
        }

        /// <summary>
        /// Export requires an approved, non-archived order. Because the order is approved at that
        /// point, the HandlePendingChanges override returns true without prompting and the export
        /// wizard opens for this order id.
        /// </summary>
        protected async Task ExportProductionOrder()
        {
            if (!Entity.IsApproved)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ApproveFirstToExportProductionOrder, Entity.GetMappedDomainType().TranslateToken);
                return;
            }

            if (Entity.IsArchived)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_UnarchiveFirstToExportProductionOrder, Entity.GetMappedDomainType().TranslateToken);
                return;
            }

            if (await HandlePendingChanges())
            {
                await ViewModelStateHelper.ShowExportWizard(Entity.Id);
            }
        }

        /// <summary>
        /// Builds the unit converters needed to display composition changes and shows the audit
        /// trail for the order and its included orders in a dialog.
        /// </summary>
        private async Task ShowAuditTrail()
        {
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);
            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
            var productionOrderCompositionHelper = new ProductionOrderCompositionHelper(unitConverter, unitConverterComposition);

            ProductionOrderAuditTrailViewModel viewModel = new(Entity, ViewModelStateHelper.IncludedProductionOrders, productionOrderCompositionHelper) { TabManager = TabManager };
            await DialogProvider.ShowDialog(viewModel, this);
        }

        /// <summary>
        /// Reinitializes the lots through the manager and resyncs the tabs, with the button bar
        /// disabled for the whole operation.
        /// </summary>
        public async Task ReinitializeLots()
        {
            using (ViewModelStateHelper.CreateButtonBarDisabler())
            {
                await _productionOrderManager.ReinitializeLots(false);
                await EnsureSyncedComposition();
            }
        }

        public ProductionOrderCompositionSelectedRows GetSelectedRows()
        {
            // The composition tab takes precedence. The consolidated tab only supplies a material,
            // with lot and parent 0. With neither active, the result is NorrorelTypedId.None with
            // zeros.
            if ((CompositionViewModel?.IsActive ?? false) && CompositionViewModel.ProductionOrderCompositionControl.Initialized)
            {
                return new ProductionOrderCompositionSelectedRows(
                    CompositionViewModel.ProductionOrderCompositionControl.SelectedMaterialTypedId,
                    CompositionViewModel.ProductionOrderCompositionControl.CompositionLotsControl?.SelectedLotRow?.Id ?? 0,
                    CompositionViewModel.ProductionOrderCompositionControl.CompositionMaterialsControl?.CompositionContext?.SelectedItem?.ParentId ?? 0);
            }
            if ((ConsolidatedCompositionViewModel?.IsActive ?? false) && ConsolidatedCompositionViewModel.ProductionOrderConsolidatedCompositionControl.Initialized)
            {
                return new ProductionOrderCompositionSelectedRows(
                    ConsolidatedCompositionViewModel.ProductionOrderConsolidatedCompositionControl.SelectedMaterialTypedId, 0, 0);
            }
            return new ProductionOrderCompositionSelectedRows(NorrorelTypedId.None, 0, 0);
        }

        /// <summary>
        /// Restores the materials and lots only on an active, initialized composition tab. The
        /// consolidated tab is used only for multilevel orders whose consolidated tab is visible,
        /// active and initialized. Ids of 0 or NorrorelTypedId.None are passed on unchanged to the
        /// controls.
        /// </summary>
        public void SetSelectedRows(ProductionOrderCompositionSelectedRows selectedRows)
        {
            if ((CompositionViewModel?.IsActive ?? false) && CompositionViewModel.ProductionOrderCompositionControl.Initialized)
            {
                CompositionViewModel.ProductionOrderCompositionControl.CompositionMaterialsControl?.SelectMaterialRow(
                    selectedRows.SelectedMaterialTypedId, selectedRows.SelectedMaterialParentId);
                CompositionViewModel.ProductionOrderCompositionControl.CompositionLotsControl?.SelectLotRow(
                    selectedRows.SelectedLotId);
            }
            if (Entity.AllowMultilevel && IsConsolidatedCompositionViewVisible
                                       && ConsolidatedCompositionViewModel.IsActive
                                       && ConsolidatedCompositionViewModel.ProductionOrderConsolidatedCompositionControl.Initialized)
            {
                ConsolidatedCompositionViewModel.ProductionOrderConsolidatedCompositionControl.ConsolidatedCompositionMaterialsControl?.
                    SelectMaterialRow(selectedRows.SelectedMaterialTypedId);
            }
        }

        /// <summary>
        /// Updates the entity's status name and the extra-information display together, so both
        /// show the same status.
        /// </summary>
        public void UpdateOptimizationStatus(BestmixFormulaOptimizationStatus optimizationStatus)
        {
            Entity.OptimizationStatusName = optimizationStatus.Name;
            ExtraInformationViewModel.UpdateOptimizationStatus(optimizationStatus);
        }

        private void UpdateIncludedProductionOrders()
        {
            ViewModelStateHelper.UpdateIncludedProductionOrders();
        }

        /// <summary>
        /// The manager syncs the shared composition first. Each existing composition and constraint
        /// tab then rereads it in turn. The general, parameter, extra-information and declaration
        /// tabs are not part of this sync.
        /// </summary>
        public async Task EnsureSyncedComposition()
        {
            await _productionOrderManager.SyncCompositionState();

            if (CompositionViewModel != null)
            {
                await CompositionViewModel.OnSyncComposition();
            }
            if (ConsolidatedCompositionViewModel != null)
            {
                await ConsolidatedCompositionViewModel.OnSyncComposition();
            }
            if (InternalConstraintsViewModel != null)
            {
                await InternalConstraintsViewModel.OnSyncComposition();
            }
            if (ConsolidatedInternalConstraintsViewModel != null)
            {
                await ConsolidatedInternalConstraintsViewModel.OnSyncComposition();
            }
            if (ConsolidatedExternalConstraintsViewModel != null)
            {
                await ConsolidatedExternalConstraintsViewModel.OnSyncComposition();
            }
        }

        /// <summary>
        /// Refreshes the extra information and marks the parameter values dirty so that
        /// pending-change checks see the edit.
        /// </summary>
        public void OnParameterValueEdited()
        {
            ExtraInformationViewModel?.RefreshData();
            ViewModelStateHelper.ChangeManagement.Changes.MakeDirty(ProductionOrderChanges.ParameterValues);
        }

        /// <summary>
        /// An async void event handler. Composition changes go to OnMaterialsChanged, and material,
        /// lot and nutrient constraint changes go to OnConstraintChanged. Other change kinds are
        /// ignored.
        /// </summary>
        private async void OnProductionOrderChanged(object? sender, ProductionOrderChanges e)
        {
            switch (e)
            {
                case ProductionOrderChanges.Composition:
                    await OnMaterialsChanged();
                    break;
                case ProductionOrderChanges.MaterialConstraint:
                case ProductionOrderChanges.LotConstraint:
                case ProductionOrderChanges.NutrientConstraints:
                    await OnConstraintChanged();
                    break;
            }
        }

        private Task OnMaterialsChanged()
        {
            return Task.CompletedTask;
        }

        private Task OnConstraintChanged()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The included orders are sent as JSON to a shared function that syncs the shared state
        /// after the product change. The order is then saved and reloaded. The internal constraints
        /// tab, when present, is told about the new product. The button bar stays disabled
        /// throughout.
        /// </summary>
        private async void OnLinkedProductChanged(object? sender, EventArgs e)
        {
            using (ViewModelStateHelper.CreateButtonBarDisabler())
            {
                var argument = new FunctionArgument().WithJsonObject(ViewModelStateHelper.IncludedProductionOrders);
                await ViewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderSyncSharedStateAfterLinkedProductChanged, argument);
                await Save();
                await RefreshData(); //so the changes are in the database.
                if (InternalConstraintsViewModel != null)
                {
                    await InternalConstraintsViewModel.OnProductChanged();
                }
            }
        }

        /// <summary>
        /// Quantities and batches affect the whole composition, so every tab is resynced.
        /// </summary>
        private async void OnQuantitiesAndBatchesEdited(object? sender, EventArgs e)
        {
            await EnsureSyncedComposition();
        }

        /// <summary>
        /// The two composition tabs update their prices first, then the prices are marked dirty.
        /// </summary>
        private async void OnPricelistEdited(object? sender, EventArgs e)
        {
            if (CompositionViewModel != null)
            {
                await CompositionViewModel.OnPricelistEdited();
            }
            if (ConsolidatedCompositionViewModel != null)
            {
                await ConsolidatedCompositionViewModel.OnPricelistEdited();
            }
            ViewModelStateHelper.ChangeManagement.Changes.MakeDirty(ProductionOrderChanges.Prices);
        }

        /// <summary>
        /// The constraint type comes from the user's default setting, or Amount when none is
        /// stored. After the ingredients are added, the material tree is rebuilt, the lots are
        /// reinitialized and data is synced for the new ingredients. Only then is the composition
        /// marked dirty and every tab resynced.
        /// </summary>
        private async void OnIngredientsAdded(object? sender, ProductionOrderAddedIngredientsChangedEventArgs e)
        {
            using (ViewModelStateHelper.CreateButtonBarDisabler())
            {
                var constraintType = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsProductionOrder_DefaultConstraintTypeName.Name)
                                     ?? BestmixFormulaMaterialConstraintType.Amount.Name;
                await _productionOrderManager.AddIngredients(e.IngredientIds, constraintType);
                await _productionOrderManager.RebuildMaterialTree();
                await _productionOrderManager.ReinitializeLots(false);
                await _productionOrderManager.SyncDataForAddedIngredients(e.IngredientIds);
                ViewModelStateHelper.ChangeManagement.Changes.MakeDirty(ProductionOrderChanges.Composition);
                await EnsureSyncedComposition();
            }
        }

        /// <summary>
        /// Removes the ingredients, rebuilds the tree and reinitializes the lots before the
        /// composition is marked dirty and the tabs are resynced, all with the button bar disabled.
        /// </summary>
        private async void OnIngredientsRemoved(object? sender, ProductionOrderAddedIngredientsChangedEventArgs e)
        {
            using (ViewModelStateHelper.CreateButtonBarDisabler())
            {
                await _productionOrderManager.RemoveIngredients(e.IngredientIds);
                await _productionOrderManager.RebuildMaterialTree();
                //we need to call it, because the materials are the parent of the lotContraint row. If the lotContraintRow is not there the lotcontrol breaks because it can not update the constraintvalue. (in IngredientRow.Update)
                //and we do not resync the clienttree (where manipulations of the lotconstraintrows are performed) so they are not readded.
                await _productionOrderManager.ReinitializeLots(false);
                ViewModelStateHelper.ChangeManagement.Changes.MakeDirty(ProductionOrderChanges.Composition);
                await EnsureSyncedComposition();
            }
        }

        /// <summary>
        /// Records which grid section last had focus, for both the composition and the analysis
        /// grids.
        /// </summary>
        private void OnGridSectionSet(object? sender, ProductionOrderGridChangedEventArgs e)
        {
            ViewModelStateHelper.LastFocusedScreenSection = e.LastFocusedGridSection;
        }

        private async void OnSelectedMaterialChanged(object? sender, ProductionOrderSelectedMaterialChangedEventArgs e)
        {
            if (CompositionViewModel != null)
            {
                await CompositionViewModel.OnSelectedMaterialChanged(e.MaterialTypedId, e.ParentProductionOrderId, e.ParentNodeId, e.ProductMasterId);
            }
        }

        /// <summary>
        /// Invalidates nutrient control with the flag true, as the lot-constraint and
        /// included-order handlers do, and marks material constraints dirty. The
        /// extra-materials-only flag stays set only while every edit is to the Use field. Examples:
        /// null with a Use edit gives true, and any other field gives false. Once false, it stays
        /// false.
        /// </summary>
        private async void OnMaterialConstraintValueEdited(object? sender, MaterialConstraintValueChangedEventArgs e)
        {
            await _nutrientControlManager.InvalidateNutrientControl(Entity, CompositionViewModel.CompositionLotRows, true);
            ViewModelStateHelper.ChangeManagement.Changes.MakeDirty(ProductionOrderChanges.MaterialConstraint);
            ViewModelStateHelper.OnlyExtraMaterialsChanged = ViewModelStateHelper.OnlyExtraMaterialsChanged != false && e.FieldName == nameof(MaterialConstraint.Use);
        }

        private async void OnLotConstraintValueEdited(object? sender, MaterialConstraintValueChangedEventArgs e)
        {
            await _nutrientControlManager.InvalidateNutrientControl(Entity, CompositionViewModel.CompositionLotRows, true);
            ViewModelStateHelper.ChangeManagement.Changes.MakeDirty(ProductionOrderChanges.LotConstraint);
            ViewModelStateHelper.OnlyExtraMaterialsChanged = ViewModelStateHelper.OnlyExtraMaterialsChanged != false && e.FieldName == nameof(MaterialConstraint.Use);
        }

        /// <summary>
        /// Invalidates nutrient control and pushes the include's material rows into the composition
        /// materials control so its constraints match the included order.
        /// </summary>
        private async void OnIncludedProductionOrderEdited(object? sender, IncludedProductionOrderEditedEventArgs e)
        {
            await _nutrientControlManager.InvalidateNutrientControl(Entity, CompositionViewModel.CompositionLotRows, true);
            CompositionViewModel?.ProductionOrderCompositionControl.CompositionMaterialsControl.UpdateConstraintsForInclude(e.IncludeMaterialCompositionRows);
        }

        /// <summary>
        /// Any nutrient constraint edit clears the extra-materials-only flag and marks nutrient
        /// constraints dirty. Nutrient control is invalidated with the flag false.
        /// </summary>
        private async void OnNutrientConstraintValueEdited(object? sender, NutrientValueChangedEventArgs e)
        {
            await _nutrientControlManager.InvalidateNutrientControl(Entity, CompositionViewModel.CompositionLotRows, false);
            ViewModelStateHelper.ChangeManagement.Changes.MakeDirty(ProductionOrderChanges.NutrientConstraints);
            ViewModelStateHelper.OnlyExtraMaterialsChanged = false;
        }

        private async void OnSelectedConsolidatedMaterialChanged(object? sender, ProductionOrderSelectedConsolidatedMaterialChangedEventArgs e)
        {
            if (ConsolidatedCompositionViewModel != null)
            {
                await ConsolidatedCompositionViewModel.OnSelectedMaterialChanged(e.MaterialTypedId);
            }
        }

        /// <summary>
        /// A consolidated material constraint edit always clears the extra-materials-only flag,
        /// unlike the plain composition handler, which keeps it for Use edits.
        /// </summary>
        private void OnConsolidatedMaterialConstraintValueEdited(object? sender, ConsolidatedMaterialConstraintValueChangedEventArgs e)
        {
            ViewModelStateHelper.ChangeManagement.Changes.MakeDirty(ProductionOrderChanges.MaterialConstraint);
            ViewModelStateHelper.OnlyExtraMaterialsChanged = false;
        }

        /// <summary>
        /// Prefills a lot linked to the order's product with the order's code, analysis, price and
        /// descriptions, and uses the visual quantity as the quantity. After OK, a lot with a
        /// non-zero id counts as saved. It is closed on the API and then opened in a new lot edit
        /// tab.
        /// </summary>
        private async Task ShowSaveAsLotWizard()
        {
            var wizardSettings = new WizardSettings(
                BestmixToken.UILabel_SaveAsLot.WithParams(Entity.Code,
                    Entity.Description.TextOrNoDescription, Entity.Site.DescriptionOrNoDescription),
                BestmixImage.SaveProductionOrderAsLot,
                UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.WizardSaveAsIngredient, 1200, 600),
                UserSettingKey.WizardProgressBarIsCollapsed);

            var lot = new Lot
            {
                Code = Entity.Code,
                LinkedMaterialTypeName = BestmixDomainType.Product.Name,
                LinkedMaterialId = Entity.Product.Id,
                Analysis = Entity.Analysis,
                Price = ViewModelStateHelper.ProductionOrderPricesById[Entity.Id].Price,
                Description = Entity.Description,
                ExtendedDescription = Entity.ExtendedDescription
            };

            var sharedState = new SharedLot
            {
                Lot = lot,
                Quantity = Entity.VisualQuantity,
            };


            var pages = new List<IWizardPageViewModel>
            {
                new SelectLotTemplateViewModel(sharedState),
                new SaveAsLotViewModel(sharedState),
            };

            var wizardContext = new WizardContext(pages, wizardSettings);
            var okPressed = await DialogProvider.ShowWizard(wizardContext, this);

            if (okPressed && sharedState.Lot.Id != 0)
            {
                await ApiClient.Close(sharedState.Lot);
                var winDetailViewModel = new LotEditViewModel { TabManager = TabManager };
                await TabManager.OpenTab(winDetailViewModel, NorrorelDomainType.GetByType<Domain.DomainObjects.Ingredient>(), sharedState.Lot.Id);
                await winDetailViewModel.OpenEntity(sharedState.Lot.Id, null);
            }
        }

        /// <summary>
        /// Takes the snapshot only if the dialog was confirmed, using the description entered
        /// there.
        /// </summary>
        private async Task TakeSnapshotDialog()
        {
            var dialog = new ProductionOrderTakeSnapshotDialogViewModel();
            if (await DialogProvider.ShowDialog(dialog, this))
            {
                await TakeSnapshot(dialog.Description);
            }
        }

        /// <summary>
        /// Does nothing for included orders or without the snapshot permission, and automatic
        /// snapshots follow the same rule. The nutrient selection table is resolved from a user
        /// setting keyed by the template id. When none is selected, a null table id is sent with
        /// the description.
        /// </summary>
        private async Task TakeSnapshot(string description)
        {
            if (Entity.IsMain && HasFunctionTakeSnapshot)
            {
                var snapshotDescription = description;
                var nutrientSelectionTableToken = ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsProductionOrder_NutrientSelectionTable, ViewModelStateHelper.Template.Id);
                var possibleNutrientSelectionTables = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(ViewModelStateHelper.Template);
                var nutrientSelectionTable = await NutrientSelectionTableHelper.GetSelectedNutrientSelectionTable(this,
                    possibleNutrientSelectionTables, nutrientSelectionTableToken);
                var takeSnapshotArg = new ProductionOrderTakeSnapshotArg(snapshotDescription,
                    nutrientSelectionTable?.Id);
                await ViewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderTakeSnapshot, Entity, takeSnapshotArg);
            }
        }

        /// <summary>
        /// Opens the snapshot comparison dialog on the shared state.
        /// </summary>
        private async Task SnapshotComparison()
        {
            var dialog = new ProductionOrderSnapshotComparisonViewModel(ViewModelStateHelper);
            await DialogProvider.ShowDialog(dialog, this);
        }
    }
}

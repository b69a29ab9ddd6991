/*
 * Abstract, partial base for the edit screen of a formula whose type is Product, Recipe or Ration,
 * chosen by TFormula. The constructors read user settings once, build the application settings and
 * the working data set from the client context, and work out which formula type is being edited.
 * Derived screens supply every part view model and every function and visibility flag through the
 * abstract members. The properties store screen state and raise change notifications, also for the
 * properties that depend on them. Through Caliburn.Micro's IHandle the class also receives
 * RecipeSwingHelper.SwingUseConstraintsChanged messages.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public abstract partial class FormulaEditViewModel<TFormula> : EditViewModelBase<TFormula>, ISharedFormula, IFormulaCompositionViewModelConductor<TFormula>,IFormulaEditViewModel,           
        IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
        where TFormula : Formula
    {
        /// <summary>
        /// Backing field of Controller; it is written only through the property setter, so the
        /// dependent notifications are never skipped.
        /// </summary>
        private FormulaEditController _controller;

        public FormulaEditController Controller
        {
            get => _controller;
            // Assigning the same instance (by Equals) returns early with no notification. A real
            // change also raises FormulaRelatedTemplate, because that property is announced as
            // changing together with the controller.
            set
            {
                if (Equals(_controller, value))
                    return;

                _controller = value;
                OnPropertyChanged(nameof(FormulaRelatedTemplate));
                OnPropertyChanged(nameof(Controller));
            }
        }

        /// <summary>
        /// Main constructor: FormulaOpenedFrom is set first, then user settings are read. The bool
        /// settings are stored as JSON, and a null result falls back to a fixed default. Because
        /// these settings are copied into readonly fields, a user-setting change made later is not
        /// seen by an open screen.
        /// </summary>
        protected FormulaEditViewModel(FormulaOpenedFrom formulaOpenedFrom)
        {
            FormulaOpenedFrom = formulaOpenedFrom;

            // A key with no usable value gives null from FromJson<bool?>, so both "previous
            // solution" options default to false.
            _alwaysSetPreviousSolution = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_AlwaysSetPreviousSolution.Name).FromJson<bool?>() ?? false;
            _alwaysSavePreviousSolution = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_AlwaysSavePreviousSolution.Name).FromJson<bool?>() ?? false;

            // Application settings and the working data set are each created per screen instance
            // from the same ApplicationServices.ClientContext.
            _appSettings = new ApplicationSettings(ApplicationServices.ClientContext);

            Wds = new WorkingDataSet(ApplicationServices.ClientContext);

            // Each screen starts with a new, empty audit-trail reason-for-change object.
            ReasonForChange = new Norrorel.Framework.DomainObjects.Dtos.AuditTrailReasonForChange();

            // These are exact type comparisons, so a type derived from Product, Recipe or Ration
            // would set none of the three flags; for the three named types exactly one of them is
            // true.
            IsProduct = typeof(TFormula) == typeof(Product);
            IsRecipe = typeof(TFormula) == typeof(Recipe);
            IsRation = typeof(TFormula) == typeof(Ration);

            // A recipe uses the recipe snapshot setting and a ration the ration setting, each
            // defaulting to true when unset. Example: a Recipe with no stored value gives true. A
            // Product always gives false, because the ration branch is short-circuited by IsRation
            // being false.
            _canTakeAutomaticallySnapshot = IsRecipe ? UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_TakeAutomaticallySnapshot.Name).FromJson<bool?>() ?? true
                                                    : IsRation && (UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_TakeAutomaticallySnapshot.Name).FromJson<bool?>() ?? true);

            // Standard until an optimization chooses a type for the solver model.
            _solverModelOptimizationType = OptimizationType.Standard;
        }

        /// <summary>
        /// Chains to the main constructor so all settings are read first, then keeps the given
        /// callback. With the one-argument constructor _onEquationExecuted stays null.
        /// </summary>
        protected FormulaEditViewModel(FormulaOpenedFrom formulaOpenedFrom, Func<Task> onAfterEquationExecuted) : this(formulaOpenedFrom)
        {
            _onEquationExecuted = onAfterEquationExecuted;
        }

        #region Fields

        private Formula _formulaToRestorePreviousSolutionTo;
        // The entity as last loaded or saved (and its dimension); HasPendingChanges compares against them.
        private TFormula _pendingChangesCheckpoint;
        /// <summary>
        /// Paired with _pendingChangesCheckpoint; the two are meant to be captured together so the
        /// entity and its dimension describe the same saved state.
        /// </summary>
        private FormulaDimension _dimensionPendingChangesCheckpoint;
        private Bestmix.Domain.Dtos.Formulas.FormulaDataForClientResult _formulaDataForClientResult;
        private Norrorel.Framework.SharedFunctions.ISharedFunctionExecutor _equationExecutor;
        private Bestmix.Domain.Dtos.Solver.SubOptimal _subOptimal;
        private bool _inHandleActiveProductMasterChanged;
        private FormulaResultParametersViewModel<TFormula> _resultParametersWindow;

        /// <summary>
        /// Readonly: it can only be set by the two-argument constructor.
        /// </summary>
        private readonly Func<Task> _onEquationExecuted;
        protected readonly ApplicationSettings _appSettings;
        /// <summary>
        /// Both "previous solution" flags are fixed for the screen's lifetime once the constructor
        /// has read them.
        /// </summary>
        private readonly bool _alwaysSetPreviousSolution;
        private readonly bool _alwaysSavePreviousSolution;
        private bool _isSaveAndClose;
        private bool _isClose;

        private bool _inSave;
        private bool _constraintsAreSaved;
        /// <summary>
        /// False for every Product, and for recipes and rations taken from their own user setting
        /// (default true).
        /// </summary>
        private readonly bool _canTakeAutomaticallySnapshot;

        private OptimizationType _solverModelOptimizationType;
        // The optimization type of the last solve; the parts use it when they change the total weight.
        public OptimizationType GetSolverModelOptimizationType() => _solverModelOptimizationType;
        /// <summary>
        /// Protected so derived screens can read and set the initialization state.
        /// </summary>
        protected bool _isInitialized;

        /// <summary>
        /// One working data set per screen, created in the constructor and never replaced.
        /// </summary>
        protected readonly WorkingDataSet Wds;

        #endregion Fields

        #region Abstract

        /// <summary>
        /// Each derived formula screen creates its own parts through these factory methods. The
        /// composition factory takes an ISharedFormula, which this class itself implements, so a
        /// screen can pass itself.
        /// </summary>
        public abstract FormulaParameterViewModel<TFormula> GetFormulaParameterViewModel();
        public abstract FormulaCompositionViewModel<TFormula> GetFormulaCompositionViewModel(ISharedFormula sharedFormula);
        public abstract FormulaConsolidatedCompositionViewModel<TFormula> GetFormulaConsolidatedCompositionViewModel();
        public abstract FormulaLoadingSheetViewModel<TFormula> GetFormulaLoadingSheetViewModel();
        public abstract FormulaEditViewModelPartBase<TFormula> GetFormulaInternalConstraintsViewModel();
        public abstract FormulaEditViewModelPartBase<TFormula> GetFormulaConsolidatedInternalConstraintsViewModel();
        public abstract FormulaEditViewModelPartBase<TFormula> GetFormulaExternalConstraintsViewModel();
        public abstract FormulaEditViewModelPartBase<TFormula> GetFormulaSwingViewModel();
        public abstract FormulaEditViewModelPartBase<TFormula> GetFormulaCostConstraintsViewModel();
        public abstract FormulaEditViewModelPartBase<TFormula> GetFormulaNutrientDeviationViewModel();
        public abstract FormulaEditViewModelPartBase<TFormula> GetFormulaGhsViewModel();
        public abstract FormulaEditViewModelPartBase<TFormula> GetFormulaGeneralConstraintsViewModel();
        public abstract FormulaEditViewModelPartBase<TFormula> GetFormulaAllergensViewModel();
        public abstract FormulaEditViewModelPartBase<TFormula> GetFormulaClaimsViewModel();
        public abstract FormulaEditViewModelPartBase<TFormula> GetFormulaProductMastersViewModel();
        public abstract FormulaEditViewModelPartBase<TFormula> GetFormulaDeclarationViewModel();
        public abstract FormulaEditViewModelPartBase<TFormula> GetFormulaPackagingSetsViewModel();
        public abstract FormulaEditViewModelPartBase<TFormula> GetFormulaServingsViewModel();
        public abstract FormulaEditViewModelPartBase<TFormula> GetFormulaFeedingSheetViewModel();
        public abstract FormulaEditViewModelPartBase<TFormula> GetFormulaCommunicationStatusViewModel();
        public abstract EditViewModelPartBase<TFormula> GetMeasuresViewModel();
        public abstract FormulaEditViewModelPartBase<TFormula> GetFormulaLibraryValuesViewModel();
        public abstract FormulaEditViewModelPartBase<TFormula> GetFormulaLinkValuesViewModel();
        public abstract FormulaEditViewModelPartBase<TFormula> GetFrameworkViewModel();

        /// <summary>
        /// Function availability is decided per formula type by the derived class. For example,
        /// HasFunctionPriceComparison feeds ShouldShowPriceComparison.
        /// </summary>
        protected abstract bool HasFunctionOptimize { get; }
        protected abstract bool HasFunctionRootOptimization { get; }
        protected abstract bool HasFunctionOptimizeWithCostConstraints { get; }
        protected abstract bool HasFunctionRequirementsEquation { get; }
        protected abstract bool HasFunctionEvaluationEquation { get; }
        protected abstract bool HasFunctionFinancialEquation { get; }
        protected abstract bool HasFunctionNutrientControl { get; }
        protected abstract bool HasFunctionAllergenControl { get; }
        protected abstract bool HasFunctionClaimControl { get; }
        protected abstract bool HasFunctionShowResultParameters { get; }
        protected abstract bool HasFunctionShowPrices { get; }
        protected abstract bool HasFunctionManageResultParameterValues { get; }
        protected abstract bool HasFunctionManageResultParameterTargets { get; }
        protected abstract bool HasFunctionManageResultParameterMinMax { get; }
        protected abstract bool HasFunctionItemReport { get; }
        protected abstract bool HasFunctionOverviewReport { get; }
        public abstract bool HasFunctionCustomerValues { get; }
        protected abstract bool HasFunctionSnapshotComparison { get; }
        protected abstract bool HasFunctionTakeSnapshot { get; }
        protected abstract bool HasFunctionSetReference { get; }
        protected abstract bool HasFunctionShowReference { get; }
        protected abstract bool HasFunctionResetReference { get; }
        protected abstract bool HasFunctionRestoreReference { get; }
        protected abstract bool HasFunctionOptimizationParametrics { get; }
        protected abstract bool HasFunctionEvaluationParametrics { get; }
        protected abstract bool HasFunctionPriceComparison { get; }

        /// <summary>
        /// Tab visibility is likewise supplied by each derived screen; this base class only
        /// declares the flags.
        /// </summary>
        public abstract bool IsParametersVisible { get; }
        public abstract bool IsCompositionVisible { get; }
        public abstract bool IsConsolidatedVisible { get; }
        public abstract bool IsInternalConstraintsVisible { get; }
        public abstract bool IsConsolidatedInternalConstraintsVisible { get; }
        public abstract bool IsExternalConstraintsVisible { get; }
        public abstract bool IsSwingVisible { get; }
        public abstract bool IsCostConstraintsVisible { get; }
        public abstract bool IsNutrientDeviationVisible { get; }
        public abstract bool IsGhsVisible { get; }
        public abstract bool IsGeneralConstraintsVisible { get; }
        public abstract bool IsServingsVisible { get; }
        public abstract bool IsAllergensVisible { get; }
        public abstract bool IsClaimsVisible { get; }
        public abstract bool IsProductMastersVisible { get; }
        public abstract bool IsDeclarationVisible { get; }
        public abstract bool IsPackagingSetsVisible { get; }
        public abstract bool IsLoadingSheetVisible { get; }
        public abstract bool IsFeedingSheetVisible { get; }
        public abstract bool IsProductCommunicationStatusVisible { get; }
        public abstract bool IsMeasuresVisible { get; }
        public abstract bool IsLibraryVisible { get; }
        public abstract bool IsLinksVisible { get; }
        public abstract bool IsFrameworkVisible { get; }

        /// <summary>
        /// Further hooks that the derived screen implements: loading its user settings, product
        /// masters, property template settings, the default tab, framework push/pull and the report
        /// wizard.
        /// </summary>
        protected abstract void GetUserSettings();
        protected abstract Task<IEnumerable<ListProductMaster>> GetProductMasters();
        public abstract List<NorrorelFormTemplateSetting> GetPropertySettings();
        protected abstract Task ActivateDefaultTab();
        public abstract Task PushPullFrameworkChanged();
        public abstract void SetFrameworkViewModel();
        protected abstract Task ShowReportWizard(bool isItemReport);

        #endregion Abstract

        #region Properties

        #region FormulaOpenedFrom
        
        /// <summary>
        /// Backing field of FormulaOpenedFrom. If the constructor passes the enum's default value,
        /// the setter returns early and raises no notification, which leaves the value unchanged.
        /// </summary>
        private FormulaOpenedFrom _formulaOpenedFrom;
        
        public FormulaOpenedFrom FormulaOpenedFrom
        {
            get => _formulaOpenedFrom;
            // The setter is private, so the origin is fixed by the constructor. It also raises the
            // two properties computed from it.
            private set
            {
                if(_formulaOpenedFrom == value) return;

                _formulaOpenedFrom = value;
                OnPropertyChanged(nameof(IsOpenedFromOtherEntity));
                OnPropertyChanged(nameof(ShouldShowPriceComparison));
                OnPropertyChanged(nameof(FormulaOpenedFrom));
            }
        }        
        
        #endregion

        /// <summary>
        /// Raises a notification only when the value actually flips; setting the current value
        /// again does nothing.
        /// </summary>
        private bool _tabErrorStateToogle;
        public bool TabErrorStateToogle
        {
            get => _tabErrorStateToogle;
            set
            {
                if (_tabErrorStateToogle == value) return;
                _tabErrorStateToogle = value;
                OnPropertyChanged(nameof(TabErrorStateToogle));
            }
        }
        
        #region OpenedFromOtherEntity

        /// <summary>
        /// True for exactly six origins. Example: a screen opened with FormulaOpenedFrom.Copy gives
        /// true; any origin not listed gives false.
        /// </summary>
        public bool IsOpenedFromOtherEntity => FormulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Formula,
            FormulaOpenedFrom.Project,
            FormulaOpenedFrom.ManageSubRecipe,
            FormulaOpenedFrom.Copy,
            FormulaOpenedFrom.Multiblend_MainRecipe,
            FormulaOpenedFrom.Multiblend_SubRecipe);

        #endregion

        /// <summary>
        /// Needs both the function flag and an origin outside Formula, ManageSubRecipe and Copy.
        /// Example: opened from Project with the function available gives true, even though Project
        /// also counts as "other entity"; opened from Copy gives false.
        /// </summary>
        public bool ShouldShowPriceComparison => HasFunctionPriceComparison &&
            FormulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.Formula, FormulaOpenedFrom.ManageSubRecipe, FormulaOpenedFrom.Copy);

        private bool _fromNewIntermediate;
        public bool FromNewIntermediate
        {
            get => _fromNewIntermediate;
            set
            {
                if(_fromNewIntermediate == value) return;

                _fromNewIntermediate = value;
        
                OnPropertyChanged(nameof(FromNewIntermediate));
            }
        }

        private bool _isSavedAsState;
        public bool IsSavedAsState
        {
            get => _isSavedAsState;
            set
            {
                if (_isSavedAsState == value) return;
                _isSavedAsState = value;
                OnPropertyChanged(nameof(IsSavedAsState));
            }
        }

        private bool _alwaysSaveConstraints;
        public bool AlwaysSaveConstraints
        {
            get => _alwaysSaveConstraints;
            set
            {
                if (_alwaysSaveConstraints == value) return;
                _alwaysSaveConstraints = value;
                OnPropertyChanged(nameof(AlwaysSaveConstraints));
            }
        }

        private bool _isInDimensionView;
        /// <summary>
        /// Entering or leaving the dimension view also raises CanSave and CanSaveInDimension, since
        /// both are announced as depending on it.
        /// </summary>
        public bool IsInDimensionView
        {
            get => _isInDimensionView;
            set
            {
                if (_isInDimensionView == value) return;
                _isInDimensionView = value;
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(CanSaveInDimension));
                OnPropertyChanged(nameof(IsInDimensionView));
            }
        }

        /// <summary>
        /// Virtual defaults for optimization options: integer constraints are on unless a derived
        /// screen overrides them.
        /// </summary>
        protected virtual bool ApplyIntegerConstraints => true;
        /// <summary>
        /// Local lower/upper limits follow the application setting unless a derived screen
        /// overrides them.
        /// </summary>
        protected virtual bool ApplyLocalLowerUpperLimits => _appSettings.ApplyLowerUpperLimitInOptimization;
        //By default, the value is taken from the entity's constraint's setting.
        protected virtual bool? ApplySwingConstraintsOverride => null;

        #region Settings

        /// <summary>
        /// All three conditions must hold: the base permission, a non-Product formula, and the
        /// code-generation rules for this entity and domain type. A Product screen therefore never
        /// allows the code to be changed.
        /// </summary>
        public override bool AllowChangeCode =>  base.AllowChangeCode && !IsProduct && CodeGenerationHelper.CheckEditDomainObjectCodeRules(this.Entity, this.ClientContext, this.DomainType.Name);

        public override NorrorelTranslateToken DisplayTokenWithEntityState
        {
            get
            {
                // Only for an existing entity (not newly created) where the user has no update
                // right but may save in the dimension. In that case the "for update" token is
                // shown; otherwise the base token is used.
                if (Entity != null && !IsNewlyCreatedEntity && !HasAccessUpdate && HasAccessSaveInDimension)
                    return DisplayTokenWithEntityStateForUpdate;

                return base.DisplayTokenWithEntityState;
            }
        }

        #endregion Settings


        /// <summary>
        /// Remembers the grid that last had focus; it is compared with Equals so re-assigning the
        /// same grid raises nothing.
        /// </summary>
        private INorrorelGridContext _lastGridThatHadFocus;
        public INorrorelGridContext LastGridThatHadFocus
        {
            get => _lastGridThatHadFocus;
            set
            {
                if (Equals(_lastGridThatHadFocus, value))
                    return;

                _lastGridThatHadFocus = value;
                OnPropertyChanged(nameof(LastGridThatHadFocus));
            }
        }

        private EFocusedScreenSection _lastFocusedScreenSection;
        /// <summary>
        /// Last focused screen section; a notification is raised only when the enum value changes,
        /// and the same holds for the tab section below.
        /// </summary>
        public EFocusedScreenSection LastFocusedScreenSection
        {
            get => _lastFocusedScreenSection;
            set
            {
                if (_lastFocusedScreenSection == value)
                    return;

                _lastFocusedScreenSection = value;
                OnPropertyChanged(nameof(LastFocusedScreenSection));
            }
        }

        private EFocusedTabSection _lastFocusedTabSection;
        public EFocusedTabSection LastFocusedTabSection
        {
            get => _lastFocusedTabSection;
            set
            {
                if (_lastFocusedTabSection == value)
                    return;

                _lastFocusedTabSection = value;
                OnPropertyChanged(nameof(LastFocusedTabSection));
            }
        }

        #region Parts

        /// <summary>
        /// Each part property below stores a part view model and raises its own notification only
        /// when a different instance is assigned.
        /// </summary>
        private FormulaGeneralViewModel<TFormula> _formulaGeneralViewModel;
        public FormulaGeneralViewModel<TFormula> FormulaGeneralViewModel
        {
            get => _formulaGeneralViewModel;
            set
            {
                if (Equals(_formulaGeneralViewModel, value)) return;

                _formulaGeneralViewModel = value;
                OnPropertyChanged(nameof(FormulaGeneralViewModel));
            }
        }

        private FormulaParameterViewModel<TFormula> _formulaParameterViewModel;
        public FormulaParameterViewModel<TFormula> FormulaParameterViewModel
        {
            get => _formulaParameterViewModel;
            set
            {
                if (Equals(_formulaParameterViewModel, value)) return;

                _formulaParameterViewModel = value;
                OnPropertyChanged(nameof(FormulaParameterViewModel));
            }
        }

        /// <summary>
        /// The formula analysis control is taken from the composition part, so it is re-notified
        /// whenever that part is replaced.
        /// </summary>
        private FormulaCompositionViewModel<TFormula> _formulaCompositionViewModel;
        /// <summary>
        /// FormulaAnalysisControl is raised before the composition property itself; both
        /// notifications happen only when a different instance is assigned.
        /// </summary>
        public FormulaCompositionViewModel<TFormula> FormulaCompositionViewModel
        {
            get => _formulaCompositionViewModel;
            set
            {
                if (Equals(_formulaCompositionViewModel, value)) return;

                _formulaCompositionViewModel = value;
                OnPropertyChanged(nameof(FormulaAnalysisControl));
                OnPropertyChanged(nameof(FormulaCompositionViewModel));
            }
        }

        private FormulaConsolidatedCompositionViewModel<TFormula> _formulaConsolidatedCompositionViewModel;
        public FormulaConsolidatedCompositionViewModel<TFormula> FormulaConsolidatedCompositionViewModel
        {
            get => _formulaConsolidatedCompositionViewModel;
            set
            {
                if (Equals(_formulaConsolidatedCompositionViewModel, value)) return;

                _formulaConsolidatedCompositionViewModel = value;
                OnPropertyChanged(nameof(FormulaConsolidatedCompositionViewModel));
            }
        }

        private FormulaLoadingSheetViewModel<TFormula> _formulaLoadingSheetViewModel;
        public FormulaLoadingSheetViewModel<TFormula> FormulaLoadingSheetViewModel
        {
            get => _formulaLoadingSheetViewModel;
            set
            {
                if (Equals(_formulaLoadingSheetViewModel, value)) return;

                _formulaLoadingSheetViewModel = value;
                OnPropertyChanged(nameof(FormulaLoadingSheetViewModel));
            }
        }

        /// <summary>
        /// The internal-constraints part is typed as the general part base, so any part produced by
        /// GetFormulaInternalConstraintsViewModel fits here.
        /// </summary>
        private FormulaEditViewModelPartBase<TFormula> _formulaInternalConstraintsViewModel;
        public FormulaEditViewModelPartBase<TFormula> FormulaInternalConstraintsViewModel
        {
            get => _formulaInternalConstraintsViewModel;
            set
            {
                if (Equals(_formulaInternalConstraintsViewModel, value)) return;

                _formulaInternalConstraintsViewModel = value;
                OnPropertyChanged(nameof(FormulaInternalConstraintsViewModel));
            }
        }

        #endregion Parts

        #endregion Properties
    }
}

/*
 * Holds the bindable state and startup logic of an analysis view model for a formula type,
 * including grid contexts, row filters, sequencers, nutrient ordering lists and permission
 * callbacks. Every setter compares the new value with the stored one and returns early on
 * equality; otherwise it stores the value and raises a property change so bound views refresh. The
 * parameterless constructor reads system nutrient ids from application settings and prepares a
 * lazily built delay helper. The main constructor chains to it, hooks the controller's
 * inclusion-rate callback, derives column and read-only flags from where the formula was opened,
 * and replaces missing optional template lists with empty ones. WithFunctionPermissions can then
 * replace the default always-true permission callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaAnalysisControlViewModel<TFormula> : ViewModelBase, IFormulaAnalysisControlViewModel, IHasEntity, IHasNutrientSelectionTable,
        IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged> where TFormula : Formula
    {
        /// <summary>
        /// Grid context for the serving-on-product analysis grid; like the other two grid contexts
        /// below, it has a private setter, so only this class can replace it.
        /// </summary>
        private NorrorelGridContext<AnalysisRow> _servingOnProductContext;
        public NorrorelGridContext<AnalysisRow> ServingOnProductContext
        {
            get => _servingOnProductContext;
            private set
            {
                // The static Equals returns true for the same instance or for instances whose
                // Equals override matches, so assigning an equal context raises no notification
                // and bindings keep the old one.
                if (Equals(_servingOnProductContext, value)) return;
                _servingOnProductContext = value;
                OnPropertyChanged();
            }
        }

        private NorrorelGridContext<AnalysisRow> _perServingContext;
        public NorrorelGridContext<AnalysisRow> PerServingContext
        {
            get => _perServingContext;
            private set
            {
                if (Equals(_perServingContext, value)) return;
                _perServingContext = value;
                OnPropertyChanged();
            }
        }

        private NorrorelGridContext<AnalysisRow> _perDayContext;
        public NorrorelGridContext<AnalysisRow> PerDayContext
        {
            get => _perDayContext;
            private set
            {
                if (Equals(_perDayContext, value)) return;
                _perDayContext = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Row filters for the analysis, servings, servings-on-product and ingoing grids; the
        /// setters are private, so callers outside this class can read them but not swap them.
        /// </summary>
        private NorrorelFilter<AnalysisRow> _analysisFilter;
        public NorrorelFilter<AnalysisRow> AnalysisFilter
        {
            get => _analysisFilter;
            private set
            {
                if (Equals(_analysisFilter, value)) return;
                _analysisFilter = value;
                OnPropertyChanged();
            }
        }

        private NorrorelFilter<AnalysisRow> _servingsFilter;
        public NorrorelFilter<AnalysisRow> ServingsFilter
        {
            get => _servingsFilter;
            private set
            {
                if (Equals(_servingsFilter, value)) return;
                _servingsFilter = value;
                OnPropertyChanged();
            }
        }

        private NorrorelFilter<AnalysisRow> _servingsOnProductFilter;
        public NorrorelFilter<AnalysisRow> ServingsOnProductFilter
        {
            get => _servingsOnProductFilter;
            private set
            {
                if (Equals(_servingsOnProductFilter, value)) return;
                _servingsOnProductFilter = value;
                OnPropertyChanged();
            }
        }

        private NorrorelFilter<IngoingAnalysisRow> _ingoingAnalysisFilter;
        public NorrorelFilter<IngoingAnalysisRow> IngoingAnalysisFilter
        {
            get => _ingoingAnalysisFilter;
            private set
            {
                if (Equals(_ingoingAnalysisFilter, value)) return;
                _ingoingAnalysisFilter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike the contexts and filters, the four sequencers have public setters, so other code
        /// may assign them directly and still trigger a change notification.
        /// </summary>
        private NorrorelSequencer<AnalysisRow, int> _analysisContextSequencer;
        public NorrorelSequencer<AnalysisRow, int> AnalysisContextSequencer
        {
            get => _analysisContextSequencer;
            set
            {
                if (Equals(_analysisContextSequencer, value)) return;
                _analysisContextSequencer = value;
                OnPropertyChanged();
            }
        }
        
        private NorrorelSequencer<AnalysisRow, int> _basisAnalysisContextSequencer;
        public NorrorelSequencer<AnalysisRow, int> BasisAnalysisContextSequencer
        {
            get => _basisAnalysisContextSequencer;
            set
            {
                if (Equals(_basisAnalysisContextSequencer, value)) return;
                _basisAnalysisContextSequencer = value;
                OnPropertyChanged();
            }
        }
        
        private NorrorelSequencer<AnalysisRow, int> _concentrateAnalysisContextSequencer;
        public NorrorelSequencer<AnalysisRow, int> ConcentrateAnalysisContextSequencer
        {
            get => _concentrateAnalysisContextSequencer;
            set
            {
                if (Equals(_concentrateAnalysisContextSequencer, value)) return;
                _concentrateAnalysisContextSequencer = value;
                OnPropertyChanged();
            }
        }

        private NorrorelSequencer<IngoingAnalysisRow, int> _ingoingAnalysisContextSequencer;
        public NorrorelSequencer<IngoingAnalysisRow, int> IngoingAnalysisContextSequencer
        {
            get => _ingoingAnalysisContextSequencer;
            set
            {
                if (Equals(_ingoingAnalysisContextSequencer, value)) return;
                _ingoingAnalysisContextSequencer = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Not cached: each read asks the controller again, so it follows whatever formula the
        /// controller currently holds.
        /// </summary>
        public Formula Formula => Controller.Formula;

        /// <summary>
        /// Nullable copy of the dry matter nutrient id from settings, set in the main constructor;
        /// the private _dryMatterNutrientId field instead becomes 0 when the setting is absent.
        /// </summary>
        private int? _dryMatterId;
        public int? DryMatterId
        {
            get => _dryMatterId;
            private set
            {
                // Nullable.Equals treats two nulls as equal, so assigning null over null raises no
                // notification.
                if (Nullable.Equals(_dryMatterId, value)) return;
                _dryMatterId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The equality check compares list references, so a new list with identical contents still
        /// notifies, while changing the existing list in place raises nothing; callers must assign
        /// a new list to refresh bindings.
        /// </summary>
        private List<int> _nutrientWithConstraintsSequence;
        public List<int> NutrientWithConstraintsSequence
        {
            get => _nutrientWithConstraintsSequence;
            set {
                if (Equals(_nutrientWithConstraintsSequence, value)) return;
                _nutrientWithConstraintsSequence = value;
                OnPropertyChanged();
            }
        }

        private List<int> _ingoingNutrientWithConstraintsSequence;
        public List<int> IngoingNutrientWithConstraintsSequence
        {
            get => _ingoingNutrientWithConstraintsSequence;
            set
            {
                if (Equals(_ingoingNutrientWithConstraintsSequence, value)) return;
                _ingoingNutrientWithConstraintsSequence = value;
                OnPropertyChanged();
            }
        }

        private List<int> _basisNutrientWithConstraintsSequence;
        public List<int> BasisNutrientWithConstraintsSequence
        {
            get => _basisNutrientWithConstraintsSequence;
            set
            {
                if (Equals(_basisNutrientWithConstraintsSequence, value)) return;
                _basisNutrientWithConstraintsSequence = value;
                OnPropertyChanged();
            }
        }

        private List<int> _concentrateNutrientWithConstraintsSequence;
        public List<int> ConcentrateNutrientWithConstraintsSequence
        {
            get => _concentrateNutrientWithConstraintsSequence;
            set
            {
                if (Equals(_concentrateNutrientWithConstraintsSequence, value)) return;
                _concentrateNutrientWithConstraintsSequence = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Nutrient selection table exposed through IHasNutrientSelectionTable; the change check
        /// compares with Equals, so reassigning the same instance is silent.
        /// </summary>
        private ListNutrientSelectionTable _nutrientSelectionTable;
        public ListNutrientSelectionTable NutrientSelectionTable
        {
            get => _nutrientSelectionTable;
            set
            {
                if (Equals(_nutrientSelectionTable, value)) return;
                _nutrientSelectionTable = value;
                OnPropertyChanged();
            }
        }

        private bool _mandatoryNST;
        public bool MandatoryNST
        {
            get => _mandatoryNST;
            set
            {
                if (_mandatoryNST == value) return;
                _mandatoryNST = value;
                OnPropertyChanged();
            }
        }
        private NorrorelFormContext2<FormulaAnalysisControlViewModel<TFormula>> _updateConstraintsForm;
        public NorrorelFormContext2<FormulaAnalysisControlViewModel<TFormula>> UpdateConstraintsForm
        {
            get => _updateConstraintsForm;
            set
            {
                if (Equals(_updateConstraintsForm, value)) return;
                _updateConstraintsForm = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default analysis view is the Name of the All entry, so a string, not the enum item, is
        /// kept here.
        /// </summary>
        private string _analysisView = BestmixRecipeViewAnalysis.All.Name;
        /// <summary>
        /// Starts as an empty list rather than null, so code that reads the enabled filters can
        /// enumerate them without a null check.
        /// </summary>
        private List<BestmixFormulaNutrientValueType> _enabledFilters = new List<BestmixFormulaNutrientValueType>();
        private bool _showValuesOnEndProduct;
        public bool ShowValuesOnEndProduct
        {
            get => _showValuesOnEndProduct;
            set
            {
                if (_showValuesOnEndProduct == value) return;
                _showValuesOnEndProduct = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Default total view is the Name of the AnalysisViewTotal entry.
        /// </summary>
        private string _analysisViewTotal = BestmixFormulaAnalysisView.AnalysisViewTotal.Name;

        /// <summary>
        /// All six permission callbacks default to returning true, so until WithFunctionPermissions
        /// replaces them every function counts as permitted. They are stored as delegates, so the
        /// answer is computed each time one is invoked rather than once at construction.
        /// </summary>
        private Func<bool> _hasFunctionNutrientControl = () => true;
        private Func<bool> _hasFunctionManageLowerAndUpperLimits = () => true;
        private Func<bool> _hasFunctionShowPrices = () => true;
        private Func<bool> _hasFunctionManageNutrientTargets = () => true;
        private Func<bool> _hasFunctionOptionRootOptimization = () => true;
        private Func<bool> _hasFunctionColumnRootMinMax = () => true;
        private string _updateConstraintsOption;
        public string UpdateConstraintsOption
        {
            get => _updateConstraintsOption;
            set
            {
                // Ordinal comparison, so a value differing only in letter case counts as a change
                // and notifies.
                if (string.Equals(_updateConstraintsOption, value, StringComparison.Ordinal)) return;
                _updateConstraintsOption = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// User setting keys for the end-product and update-constraints options, kept with
        /// notifying setters like the other properties.
        /// </summary>
        private NorrorelUserSettingKey _showValuesOnEndProductKey;
        public NorrorelUserSettingKey ShowValuesOnEndProductKey
        {
            get => _showValuesOnEndProductKey;
            set
            {
                if (Equals(_showValuesOnEndProductKey, value)) return;
                _showValuesOnEndProductKey = value;
                OnPropertyChanged();
            }
        }

        private NorrorelUserSettingKey _updateConstraintsOptionKey;
        public NorrorelUserSettingKey UpdateConstraintsOptionKey
        {
            get => _updateConstraintsOptionKey;
            set
            {
                if (Equals(_updateConstraintsOptionKey, value)) return;
                _updateConstraintsOptionKey = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Exact type test: true only when TFormula is Recipe itself; a TFormula deriving from
        /// Recipe yields false.
        /// </summary>
        public bool UpdateConstraintsOptionVisible => typeof(TFormula) == typeof(Recipe);
        public bool HasAccessRead => Permissions.HasDataPermission(Formula, Norrorel.Framework.Enums.EntityPermission.Read);
        /// <summary>
        /// Short-circuits: a formula that is not a Recipe returns false without touching Servings;
        /// a Recipe also needs at least one serving entity id and the FoodOrPetFood feature.
        /// </summary>
        public bool HasServings => Formula is Recipe recipe && recipe.Servings.ServingsValues.EntityIds.Any()
                                                            && Permissions.HasFeature(BestmixFeature.FoodOrPetFood);
        /// <summary>
        /// True only when servings exist and the selected serving has a per-day value; a null
        /// SelectedServing makes the conditional access yield null and so false.
        /// </summary>
        public bool HasServingsPerDay => HasServings && SelectedServing?.ServingsPerDay != null;

        private ListServing _selectedServing;
        public ListServing SelectedServing
        {
            get => _selectedServing;
            set
            {
                if (Equals(_selectedServing, value)) return;
                _selectedServing = value;
                // HasServingsPerDay is computed and has no setter, so the serving setter raises
                // its notification here; without this, bindings would show a stale per-day state
                // after the selection changes.
                OnPropertyChanged(nameof(HasServingsPerDay));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Nutrient selection table id that the main constructor takes from its last argument; when
        /// none is passed it stays null.
        /// </summary>
        private int? _nutrientSelectionTableIdOverride;
        public int? NutrientSelectionTableIdOverride
        {
            get => _nutrientSelectionTableIdOverride;
            set
            {
                if (Nullable.Equals(_nutrientSelectionTableIdOverride, value)) return;
                _nutrientSelectionTableIdOverride = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Parent cast with as, so this is null when there is no parent or the parent is a
        /// FormulaCompositionViewModel of a different type argument.
        /// </summary>
        public FormulaCompositionViewModel<TFormula> FormulaCompositionViewModel => Parent as FormulaCompositionViewModel<TFormula>;

        /// <summary>
        /// Explicit interface member: the formula is exposed as the entity only when the object is
        /// used through IHasEntity.
        /// </summary>
        IDomainObject IHasEntity.Entity => Formula;

        private bool _isNewlyCreatedEntity;
        public bool IsNewlyCreatedEntity
        {
            get => _isNewlyCreatedEntity;
            set
            {
                if (_isNewlyCreatedEntity == value) return;
                _isNewlyCreatedEntity = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The only permission callback with a public setter; the other five can be changed only
        /// inside this class, such as through WithFunctionPermissions. Equals on delegates compares
        /// target and method, so assigning the same callback again raises no notification.
        /// </summary>
        public Func<bool> HasFunctionNutrientControl
        {
            get => _hasFunctionNutrientControl;
            set
            {
                if (Equals(_hasFunctionNutrientControl, value)) return;
                _hasFunctionNutrientControl = value;
                OnPropertyChanged();
            }
        }

        public Func<bool> HasFunctionManageLowerAndUpperLimits
        {
            get => _hasFunctionManageLowerAndUpperLimits;
            private set
            {
                if (Equals(_hasFunctionManageLowerAndUpperLimits, value)) return;
                _hasFunctionManageLowerAndUpperLimits = value;
                OnPropertyChanged();
            }
        }

        public Func<bool> HasFunctionShowPrices
        {
            get => _hasFunctionShowPrices;
            private set
            {
                if (Equals(_hasFunctionShowPrices, value)) return;
                _hasFunctionShowPrices = value;
                OnPropertyChanged();
            }
        }

        public Func<bool> HasFunctionManageNutrientTargets
        {
            get => _hasFunctionManageNutrientTargets;
            private set
            {
                if (Equals(_hasFunctionManageNutrientTargets, value)) return;
                _hasFunctionManageNutrientTargets = value;
                OnPropertyChanged();
            }
        }

        public Func<bool> HasFunctionOptionRootOptimization
        {
            get => _hasFunctionOptionRootOptimization;
            private set
            {
                if (Equals(_hasFunctionOptionRootOptimization, value))
                    return;
                _hasFunctionOptionRootOptimization = value;
                OnPropertyChanged();
            }
        }

        public Func<bool> HasFunctionColumnRootMinMax
        {
            get => _hasFunctionColumnRootMinMax;
            private set
            {
                if (Equals(_hasFunctionColumnRootMinMax, value)) 
                    return;
                _hasFunctionColumnRootMinMax = value;
                OnPropertyChanged();
            }
        }

        #region Startup

        public FormulaAnalysisControlViewModel()
        {
            // Post-increment: this instance receives the counter value as it was before the
            // increase, and the next instance gets the value one higher.
            _instanceId = ObjectIdCounter++;
            ApplicationSettings = new ApplicationSettings(ClientContext);
            // GetValueOrDefault turns an unset setting into 0, so these two ids are 0 rather than
            // null when the system nutrient is not configured.
            _dryMatterNutrientId = ApplicationSettings.SystemNutrientDryMatterId.GetValueOrDefault();
            _moistureNutrientId = ApplicationSettings.SystemNutrientMoistureId.GetValueOrDefault();
            _solverModelOptimizationType = OptimizationType.Standard;
            // Lazy defers building the DelayHelper, with DelayedCallback as its callback, until
            // its Value is first read.
            _delayHelper = new Lazy<DelayHelper>(() => new DelayHelper(DelayedCallback));
        }

        /// <summary>
        /// Creates an instance for usage in projects
        /// </summary>
        public static FormulaAnalysisControlViewModel<TFormula> CreateInstanceForProject(
            IFormulaCompositionController controller, List<NorrorelGridTemplateSetting> analysisGridTemplateSettings)
        {
            // Passes null for the shared formula and the swing helper and leaves the optional
            // lists unset. With UsageInProject, the flags come out as: used in project true;
            // read-only, reference columns and previous-solution columns false. The three optional
            // template lists become empty lists, and because _sharedFormula is null,
            // OnGridControlGotFocus does nothing for this instance.
            return new FormulaAnalysisControlViewModel<TFormula>(controller, null!, FormulaOpenedFrom.UsageInProject,
                analysisGridTemplateSettings, null!, null, null, null);
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so settings, nutrient ids and the delay
        /// helper exist before the fields below are set.
        /// </summary>
        public FormulaAnalysisControlViewModel(IFormulaCompositionController controller, 
            ISharedFormula sharedFormula, FormulaOpenedFrom formulaOpenedFrom, 
            List<NorrorelGridTemplateSetting> analysisGridTemplateSettings, 
            RecipeSwingHelper recipeSwingHelper,
            List<NorrorelGridTemplateSetting> ingoingAnalysisGridTemplateSettings = null, 
            List<NorrorelGridTemplateSetting> analysisGridTemplateSettingsBasis = null, 
            List<NorrorelGridTemplateSetting> analysisGridTemplateSettingsConcentrate = null,
            int? nutrientSelectionTableIdOverride = null) : this()
        {
            // Controller must be set before the next line, which writes its inclusion-rate
            // callback; from then on, the controller calls OnInclusionRateSet on this instance.
            Controller = controller;
            Controller.InclusionRateSet = OnInclusionRateSet;

            // No default nutrient selection table id is known at construction.
            _defaultNutrientSelectionTableId = null;
            _sharedFormula = sharedFormula;
            _formulaOpenedFrom = formulaOpenedFrom;
            // True only for the two multiblend origins; these two also make the model read-only on
            // the next statement.
            _isOpenedFromMultiblend = _formulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Multiblend_MainRecipe,
                FormulaOpenedFrom.Multiblend_SubRecipe);
            // Read-only for both multiblend origins and for product creation or product views;
            // every other origin leaves editing open.
            _isReadOnly = _formulaOpenedFrom.IsAnyOf(
                FormulaOpenedFrom.Multiblend_MainRecipe,
                FormulaOpenedFrom.Multiblend_SubRecipe,
                FormulaOpenedFrom.CreateProduct,
                FormulaOpenedFrom.Product);
            _isUsedInProject = formulaOpenedFrom == FormulaOpenedFrom.UsageInProject;
            // Reference columns are built only when the formula was opened from the overview.
            _buildReferenceColumns = _formulaOpenedFrom == FormulaOpenedFrom.Overview;
            // Example: CreateProduct, Product and UsageInProject give false; Overview or a
            // multiblend origin gives true.
            _buildPreviousSolutionColumns = _formulaOpenedFrom.IsNoneOf(
                FormulaOpenedFrom.CreateProduct,
                FormulaOpenedFrom.Product,
                FormulaOpenedFrom.UsageInProject);
            // Needs previous-solution columns and excludes multiblend. For example,
            // Multiblend_MainRecipe gives previous-solution columns true but calculated-value
            // columns false, while Overview gives true for both.
            _buildPreviousSolutionCalculatedValueColumns = _buildPreviousSolutionColumns && _formulaOpenedFrom.IsNoneOf(
                FormulaOpenedFrom.Multiblend_MainRecipe,
                FormulaOpenedFrom.Multiblend_SubRecipe);
            WorkingDataSet = new WorkingDataSet(ClientContext);
            // Set through the property, so views bound to DryMatterId are notified when the
            // setting has a value.
            DryMatterId = ApplicationSettings.SystemNutrientDryMatterId;

            // The main template list is stored as passed, so it may be null, while the three
            // optional lists below fall back to new empty lists.
            AnalysisGridTemplateSettings = analysisGridTemplateSettings;
            AnalysisGridTemplateSettingsBasis = analysisGridTemplateSettingsBasis ?? new List<NorrorelGridTemplateSetting>();
            AnalysisGridTemplateSettingsConcentrate = analysisGridTemplateSettingsConcentrate ?? new List<NorrorelGridTemplateSetting>();
            IngoingAnalysisGridTemplateSettings = ingoingAnalysisGridTemplateSettings ?? new List<NorrorelGridTemplateSetting>();

            _recipeSwingHelper = recipeSwingHelper;

            // Assigned through the property; when the argument is null it equals the current null
            // and no notification is raised.
            NutrientSelectionTableIdOverride = nutrientSelectionTableIdOverride;
        }

        #endregion Startup


        #region Context Control

        /// <summary>
        /// Records which grid last had focus and marks the formula analysis section as focused on
        /// the shared formula; with no shared formula, nothing is recorded. The cast throws
        /// InvalidCastException for an object that is not an INorrorelGridContext, while null
        /// passes through.
        /// </summary>
        public void OnGridControlGotFocus(object gridContext)
        {
            if (_sharedFormula != null)
            {
                _sharedFormula.LastGridThatHadFocus = (INorrorelGridContext)gridContext;
                _sharedFormula.LastFocusedScreenSection = EFocusedScreenSection.FormulaAnalysis;
            }
        }

        /// <summary>
        /// Fluent step run after construction: it replaces all six permission callbacks through
        /// their setters, each notifying only when the new delegate differs, and returns this
        /// instance so calls can be chained.
        /// </summary>
        public FormulaAnalysisControlViewModel<TFormula> WithFunctionPermissions(
            Func<bool> hasFunctionNutrientControl, 
            Func<bool> hasFunctionManageLowerAndUpperLimits, 
            Func<bool> hasFunctionShowPrices, 
            Func<bool> hasFunctionManageNutrientTargets, 
            Func<bool> hasFunctionOptionRootOptimization, 
            Func<bool> hasFunctionColumnRootMinMax)
        {
            HasFunctionNutrientControl = hasFunctionNutrientControl;
            HasFunctionManageLowerAndUpperLimits = hasFunctionManageLowerAndUpperLimits;
            HasFunctionShowPrices = hasFunctionShowPrices;
            HasFunctionManageNutrientTargets = hasFunctionManageNutrientTargets;
            HasFunctionOptionRootOptimization = hasFunctionOptionRootOptimization;
            HasFunctionColumnRootMinMax = hasFunctionColumnRootMinMax;

            return this;
        }

        /// <summary>
        /// Returns null for any context, so no view is supplied by this model itself.
        /// </summary>
        public override object GetView(object context = null)
        {
            return null;
        }

        #endregion
    }
}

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
        private NorrorelGridContext<AnalysisRow> bgiq;
        public NorrorelGridContext<AnalysisRow> ServingOnProductContext
        {
            get => bgiq;
            private set
            {
                if (Equals(bgiq, value)) return;
                bgiq = value;
                OnPropertyChanged();
            }
        }

        private NorrorelGridContext<AnalysisRow> bgir;
        public NorrorelGridContext<AnalysisRow> PerServingContext
        {
            get => bgir;
            private set
            {
                if (Equals(bgir, value)) return;
                bgir = value;
                OnPropertyChanged();
            }
        }

        private NorrorelGridContext<AnalysisRow> bgis;
        public NorrorelGridContext<AnalysisRow> PerDayContext
        {
            get => bgis;
            private set
            {
                if (Equals(bgis, value)) return;
                bgis = value;
                OnPropertyChanged();
            }
        }

        private NorrorelFilter<AnalysisRow> bgit;
        public NorrorelFilter<AnalysisRow> AnalysisFilter
        {
            get => bgit;
            private set
            {
                if (Equals(bgit, value)) return;
                bgit = value;
                OnPropertyChanged();
            }
        }

        private NorrorelFilter<AnalysisRow> bgiu;
        public NorrorelFilter<AnalysisRow> ServingsFilter
        {
            get => bgiu;
            private set
            {
                if (Equals(bgiu, value)) return;
                bgiu = value;
                OnPropertyChanged();
            }
        }

        private NorrorelFilter<AnalysisRow> bgiv;
        public NorrorelFilter<AnalysisRow> ServingsOnProductFilter
        {
            get => bgiv;
            private set
            {
                if (Equals(bgiv, value)) return;
                bgiv = value;
                OnPropertyChanged();
            }
        }

        private NorrorelFilter<IngoingAnalysisRow> bgiw;
        public NorrorelFilter<IngoingAnalysisRow> IngoingAnalysisFilter
        {
            get => bgiw;
            private set
            {
                if (Equals(bgiw, value)) return;
                bgiw = value;
                OnPropertyChanged();
            }
        }

        private NorrorelSequencer<AnalysisRow, int> bgix;
        public NorrorelSequencer<AnalysisRow, int> AnalysisContextSequencer
        {
            get => bgix;
            set
            {
                if (Equals(bgix, value)) return;
                bgix = value;
                OnPropertyChanged();
            }
        }
        
        private NorrorelSequencer<AnalysisRow, int> bgiy;
        public NorrorelSequencer<AnalysisRow, int> BasisAnalysisContextSequencer
        {
            get => bgiy;
            set
            {
                if (Equals(bgiy, value)) return;
                bgiy = value;
                OnPropertyChanged();
            }
        }
        
        private NorrorelSequencer<AnalysisRow, int> bgiz;
        public NorrorelSequencer<AnalysisRow, int> ConcentrateAnalysisContextSequencer
        {
            get => bgiz;
            set
            {
                if (Equals(bgiz, value)) return;
                bgiz = value;
                OnPropertyChanged();
            }
        }

        private NorrorelSequencer<IngoingAnalysisRow, int> bgja;
        public NorrorelSequencer<IngoingAnalysisRow, int> IngoingAnalysisContextSequencer
        {
            get => bgja;
            set
            {
                if (Equals(bgja, value)) return;
                bgja = value;
                OnPropertyChanged();
            }
        }

        public Formula Formula => Controller.Formula;

        private int? bgjb;
        public int? DryMatterId
        {
            get => bgjb;
            private set
            {
                if (Nullable.Equals(bgjb, value)) return;
                bgjb = value;
                OnPropertyChanged();
            }
        }

        private List<int> bgjc;
        public List<int> NutrientWithConstraintsSequence
        {
            get => bgjc;
            set {
                if (Equals(bgjc, value)) return;
                bgjc = value;
                OnPropertyChanged();
            }
        }

        private List<int> bgjd;
        public List<int> IngoingNutrientWithConstraintsSequence
        {
            get => bgjd;
            set
            {
                if (Equals(bgjd, value)) return;
                bgjd = value;
                OnPropertyChanged();
            }
        }

        private List<int> bgje;
        public List<int> BasisNutrientWithConstraintsSequence
        {
            get => bgje;
            set
            {
                if (Equals(bgje, value)) return;
                bgje = value;
                OnPropertyChanged();
            }
        }

        private List<int> bgjf;
        public List<int> ConcentrateNutrientWithConstraintsSequence
        {
            get => bgjf;
            set
            {
                if (Equals(bgjf, value)) return;
                bgjf = value;
                OnPropertyChanged();
            }
        }

        private ListNutrientSelectionTable bgjg;
        public ListNutrientSelectionTable NutrientSelectionTable
        {
            get => bgjg;
            set
            {
                if (Equals(bgjg, value)) return;
                bgjg = value;
                OnPropertyChanged();
            }
        }

        private bool bgjh;
        public bool MandatoryNST
        {
            get => bgjh;
            set
            {
                if (bgjh == value) return;
                bgjh = value;
                OnPropertyChanged();
            }
        }
        private NorrorelFormContext2<FormulaAnalysisControlViewModel<TFormula>> bgji;
        public NorrorelFormContext2<FormulaAnalysisControlViewModel<TFormula>> UpdateConstraintsForm
        {
            get => bgji;
            set
            {
                if (Equals(bgji, value)) return;
                bgji = value;
                OnPropertyChanged();
            }
        }

        private string _analysisView = BestmixRecipeViewAnalysis.All.Name;
        private List<BestmixFormulaNutrientValueType> _enabledFilters = new List<BestmixFormulaNutrientValueType>();
        private bool bgjj;
        public bool ShowValuesOnEndProduct
        {
            get => bgjj;
            set
            {
                if (bgjj == value) return;
                bgjj = value;
                OnPropertyChanged();
            }
        }
        private string _analysisViewTotal = BestmixFormulaAnalysisView.AnalysisViewTotal.Name;

        private Func<bool> _hasFunctionNutrientControl = () => true;
        private Func<bool> _hasFunctionManageLowerAndUpperLimits = () => true;
        private Func<bool> _hasFunctionShowPrices = () => true;
        private Func<bool> _hasFunctionManageNutrientTargets = () => true;
        private Func<bool> _hasFunctionOptionRootOptimization = () => true;
        private Func<bool> _hasFunctionColumnRootMinMax = () => true;
        private string bgjk;
        public string UpdateConstraintsOption
        {
            get => bgjk;
            set
            {
                // Ordinal comparison, so options that differ only in case count as a change and
                // raise a notification.
                if (string.Equals(bgjk, value, StringComparison.Ordinal)) return;
                bgjk = value;
                OnPropertyChanged();
            }
        }

        private NorrorelUserSettingKey bgjl;
        public NorrorelUserSettingKey ShowValuesOnEndProductKey
        {
            get => bgjl;
            set
            {
                if (Equals(bgjl, value)) return;
                bgjl = value;
                OnPropertyChanged();
            }
        }

        private NorrorelUserSettingKey bgjm;
        public NorrorelUserSettingKey UpdateConstraintsOptionKey
        {
            get => bgjm;
            set
            {
                if (Equals(bgjm, value)) return;
                bgjm = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The update-constraints option is offered only when the generic type is exactly Recipe; a
        /// type derived from Recipe does not qualify.
        /// </summary>
        public bool UpdateConstraintsOptionVisible => typeof(TFormula) == typeof(Recipe);
        /// <summary>
        /// Read access is checked against the formula currently held by the controller.
        /// </summary>
        public bool HasAccessRead => Permissions.HasDataPermission(Formula, Norrorel.Framework.Enums.EntityPermission.Read);
        /// <summary>
        /// Servings show only for recipes that have at least one serving value and when the food or
        /// pet food feature is licensed; other formula types never show servings.
        /// </summary>
        public bool HasServings => Formula is Recipe recipe && recipe.Servings.ServingsValues.EntityIds.Any()
                                                            && Permissions.HasFeature(BestmixFeature.FoodOrPetFood);
        /// <summary>
        /// Per-day values need a selected serving with servings per day set, so this is false when
        /// no serving is selected.
        /// </summary>
        public bool HasServingsPerDay => HasServings && SelectedServing?.ServingsPerDay != null;

        private ListServing bgjn;
        public ListServing SelectedServing
        {
            get => bgjn;
            set
            {
                if (Equals(bgjn, value)) return;
                bgjn = value;
                // HasServingsPerDay depends on the selected serving and has no setter of its own,
                // so its change must be raised here.
                OnPropertyChanged(nameof(HasServingsPerDay));
                OnPropertyChanged();
            }
        }

        private int? bgjo;
        public int? NutrientSelectionTableIdOverride
        {
            get => bgjo;
            set
            {
                if (Nullable.Equals(bgjo, value)) return;
                bgjo = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Null when the parent is not a composition view model of the same formula type.
        /// </summary>
        public FormulaCompositionViewModel<TFormula> FormulaCompositionViewModel => Parent as FormulaCompositionViewModel<TFormula>;

        IDomainObject IHasEntity.Entity => Formula;

        private bool bgjp;
        public bool IsNewlyCreatedEntity
        {
            get => bgjp;
            set
            {
                if (bgjp == value) return;
                bgjp = value;
                OnPropertyChanged();
            }
        }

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
            // Each instance takes the next value of a shared counter. The increment is not atomic,
            // so instances built on different threads could receive the same id.
            _instanceId = ObjectIdCounter++;
            ApplicationSettings = new ApplicationSettings(ClientContext);
            // Missing system nutrients fall back to 0 instead of null, so code comparing against
            // these ids must not treat 0 as a real nutrient.
            _dryMatterNutrientId = ApplicationSettings.SystemNutrientDryMatterId.GetValueOrDefault();
            _moistureNutrientId = ApplicationSettings.SystemNutrientMoistureId.GetValueOrDefault();
            _solverModelOptimizationType = OptimizationType.Standard;
            // The delayed-callback helper is built lazily, only on first use.
            _delayHelper = new Lazy<DelayHelper>(() => new DelayHelper(DelayedCallback));
        }

        /// <summary>
        /// Creates an instance for usage in projects
        /// </summary>
        public static FormulaAnalysisControlViewModel<TFormula> CreateInstanceForProject(
            IFormulaCompositionController controller, List<NorrorelGridTemplateSetting> analysisGridTemplateSettings)
        {
            // Project usage passes no shared formula and no swing helper; OnGridControlGotFocus
            // tolerates the null shared formula by skipping the focus bookkeeping.
            return new FormulaAnalysisControlViewModel<TFormula>(controller, null!, FormulaOpenedFrom.UsageInProject,
                analysisGridTemplateSettings, null!, null, null, null);
        }

        public FormulaAnalysisControlViewModel(IFormulaCompositionController controller, 
            ISharedFormula sharedFormula, FormulaOpenedFrom formulaOpenedFrom, 
            List<NorrorelGridTemplateSetting> analysisGridTemplateSettings, 
            RecipeSwingHelper recipeSwingHelper,
            List<NorrorelGridTemplateSetting> ingoingAnalysisGridTemplateSettings = null, 
            List<NorrorelGridTemplateSetting> analysisGridTemplateSettingsBasis = null, 
            List<NorrorelGridTemplateSetting> analysisGridTemplateSettingsConcentrate = null,
            int? nutrientSelectionTableIdOverride = null) : this()
        {
            Controller = controller;
            // The controller calls back into this instance when an inclusion rate is set.
            // Assigning replaces any earlier handler rather than adding to it, so the last view
            // model built on a controller wins.
            Controller.InclusionRateSet = OnInclusionRateSet;

            // Cleared on every construction; the override passed in is kept separately in
            // NutrientSelectionTableIdOverride.
            _defaultNutrientSelectionTableId = null;
            _sharedFormula = sharedFormula;
            _formulaOpenedFrom = formulaOpenedFrom;
            // Formulas opened from either multiblend recipe role are flagged here and are also
            // read-only below, so both flags must stay in step when a new multiblend origin is
            // added.
            _isOpenedFromMultiblend = _formulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Multiblend_MainRecipe,
                FormulaOpenedFrom.Multiblend_SubRecipe);
            // Read-only applies to both multiblend roles and to product creation or product views;
            // every other origin, including usage in a project, stays editable.
            _isReadOnly = _formulaOpenedFrom.IsAnyOf(
                FormulaOpenedFrom.Multiblend_MainRecipe,
                FormulaOpenedFrom.Multiblend_SubRecipe,
                FormulaOpenedFrom.CreateProduct,
                FormulaOpenedFrom.Product);
            _isUsedInProject = formulaOpenedFrom == FormulaOpenedFrom.UsageInProject;
            // Reference columns are built only when the formula is opened from the overview.
            _buildReferenceColumns = _formulaOpenedFrom == FormulaOpenedFrom.Overview;
            // Previous-solution columns are left out wherever the formula is shown as part of a
            // product or a project.
            _buildPreviousSolutionColumns = _formulaOpenedFrom.IsNoneOf(
                FormulaOpenedFrom.CreateProduct,
                FormulaOpenedFrom.Product,
                FormulaOpenedFrom.UsageInProject);
            // Calculated previous-solution values need the base previous-solution columns, and are
            // further left out for multiblend recipes. For example, Overview builds both,
            // Multiblend_MainRecipe builds only the base columns, and Product builds neither.
            _buildPreviousSolutionCalculatedValueColumns = _buildPreviousSolutionColumns && _formulaOpenedFrom.IsNoneOf(
                FormulaOpenedFrom.Multiblend_MainRecipe,
                FormulaOpenedFrom.Multiblend_SubRecipe);
            WorkingDataSet = new WorkingDataSet(ClientContext);
            // DryMatterId stays null when the setting is unset, while the constructor chained
            // above keeps a zero fallback in _dryMatterNutrientId, so the two can differ.
            DryMatterId = ApplicationSettings.SystemNutrientDryMatterId;

            AnalysisGridTemplateSettings = analysisGridTemplateSettings;
            // Basis, concentrate and ingoing settings default to empty lists so later code can
            // enumerate them without null checks; the main analysis settings are taken as passed.
            AnalysisGridTemplateSettingsBasis = analysisGridTemplateSettingsBasis ?? new List<NorrorelGridTemplateSetting>();
            AnalysisGridTemplateSettingsConcentrate = analysisGridTemplateSettingsConcentrate ?? new List<NorrorelGridTemplateSetting>();
            IngoingAnalysisGridTemplateSettings = ingoingAnalysisGridTemplateSettings ?? new List<NorrorelGridTemplateSetting>();

            _recipeSwingHelper = recipeSwingHelper;

            NutrientSelectionTableIdOverride = nutrientSelectionTableIdOverride;
        }

        #endregion Startup


        #region Context Control

        public void OnGridControlGotFocus(object gridContext)
        {
            if (_sharedFormula != null)
            {
                // The cast throws if a non-grid object is passed. It records which grid and
                // section had focus last so shared formula actions can act on it.
                _sharedFormula.LastGridThatHadFocus = (INorrorelGridContext)gridContext;
                _sharedFormula.LastFocusedScreenSection = EFocusedScreenSection.FormulaAnalysis;
            }
        }

        /// <summary>
        /// Fluent setter for the feature checks; all six default to allowing the feature. The
        /// delegates are stored, not evaluated, so each check is re-run whenever it is read.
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
        /// No view is returned from here.
        /// </summary>
        public override object GetView(object context = null)
        {
            return null;
        }

        #endregion
    }
}

/*
 * Holds the bindable state behind a side-by-side formula comparison: the SideBySide entity and its
 * FormulaProject, grid contexts for composition, analysis and parameter rows, form and
 * filter-dropdown contexts, user-setting keys, and the names and tokens of the active material,
 * availability and nutrient filters. Nearly every property follows one pattern: the setter
 * compares the new value with the stored one (ordinal for strings, == for bools, static Equals
 * otherwise), returns early when they match, and otherwise stores it and raises OnPropertyChanged,
 * so bindings refresh only on a real change. Most setters are private, so only this class can swap
 * contexts and keys while the view binds to them. The constructor receives the edit controller and
 * three async callbacks, and IsViewMode reads straight through that controller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Serialization;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Jaldatia.Launcher.Shared;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    public partial class FormulaSideBySideControlViewModel : ViewModelBase, IFormulaSideBySideControlViewModel,
        IHasEntity<SideBySide>, IHasEntity, Bestmix.Frontend.ViewModels.Interfaces.IHasNutrientSelectionTable,
        ICanHaveMultipleViews
    {
        private FormulaProjectTemplate _projectTemplate;

        private bool _hasFunctionManageLowerAndUpperLimits;

        /// <summary>
        /// Public setter, so code outside this class can turn the lower/upper limit function on or
        /// off; the view is notified only when the flag actually flips.
        /// </summary>
        public bool HasFunctionManageLowerAndUpperLimits
        {
            get => _hasFunctionManageLowerAndUpperLimits;
            set
            {
                // Returning before the assignment keeps a binding that writes back the same value
                // from raising PropertyChanged again, which would otherwise cause redundant UI
                // refreshes.
                if (_hasFunctionManageLowerAndUpperLimits == value) return;
                _hasFunctionManageLowerAndUpperLimits = value;
                OnPropertyChanged(nameof(HasFunctionManageLowerAndUpperLimits));
            }
        }

        private bool _hasFunctionManageNutrientTargets;

        /// <summary>
        /// Same guarded pattern as the limits flag; setting true twice raises one notification, not
        /// two.
        /// </summary>
        public bool HasFunctionManageNutrientTargets
        {
            get => _hasFunctionManageNutrientTargets;
            set
            {
                if (_hasFunctionManageNutrientTargets == value) return;
                _hasFunctionManageNutrientTargets = value;
                OnPropertyChanged(nameof(HasFunctionManageNutrientTargets));
            }
        }
        
        /// <summary>
        /// Working state with no change notification: assigning these fields never refreshes the
        /// view, so anything the UI shows from them must be pushed through a notifying property.
        /// </summary>
        private List<BestmixFormulaNutrientValueType> _filtersAnalysis;
        private List<IngredientWithCustomerOverlay> _ingredientsWithOverlays;
        private int _formulaSiteIdForFilter;

        /// <summary>
        /// Assigned in the constructor; IsViewMode dereferences it on every read, and the
        /// constructor does no null check, so a null controller surfaces only when IsViewMode is
        /// first read.
        /// </summary>
        private FormulaProjectEditController _controller;
        /// <summary>
        /// Callbacks return Task so the owner's follow-up work can be awaited; the composition
        /// callback also receives the SideBySide whose value changed.
        /// </summary>
        private Func<Task> _onAfterIngredientAdded;
        private Func<Task> _onAfterIngredientRemoved;
        private Func<SideBySide, Task> _onAfterSideBySideCompositionValueChanged;

        /// <summary>
        /// Only stores its arguments; no grid, form, filter context or setting key is created here,
        /// so those properties stay null until assigned, and the name properties start with their
        /// initializer values.
        /// </summary>
        public FormulaSideBySideControlViewModel(FormulaProjectEditController controller,
            Func<Task> onAfterIngredientAdded,
            Func<Task> onAfterIngredientRemoved,
            Func<SideBySide, Task> onAfterSideBySideCompositionValueChanged)
        {
            _controller = controller;
            _onAfterIngredientAdded = onAfterIngredientAdded;
            _onAfterIngredientRemoved = onAfterIngredientRemoved;
            _onAfterSideBySideCompositionValueChanged = onAfterSideBySideCompositionValueChanged;
        }


        private string _currentView;

        /// <summary>
        /// Compared ordinally, so "Analysis" and "analysis" count as different views and switching
        /// between them raises a change.
        /// </summary>
        public string CurrentView
        {
            get => _currentView;
            set
            {
                if (string.Equals(_currentView, value, StringComparison.Ordinal)) return;
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }

        /// <summary>
        /// Explicit implementation that hands out the base class's Views dictionary, so code using
        /// ICanHaveMultipleViews works on the same instance as the base class.
        /// </summary>
        IDictionary<object, object> ICanHaveMultipleViews.Views => base.Views;

        private FormulaProject _project;

        /// <summary>
        /// Private setter: the project can only be replaced from inside this class, and static
        /// Equals treats null-to-null as no change.
        /// </summary>
        public FormulaProject Project
        {
            get => _project;
            private set
            {
                if (Equals(_project, value)) return;
                _project = value;
                OnPropertyChanged(nameof(Project));
            }
        }

        private SideBySide _entity;

        /// <summary>
        /// The entity shown in the comparison; the typed counterpart of IHasEntity.Entity.
        /// </summary>
        public SideBySide Entity
        {
            get => _entity;
            private set
            {
                if (Equals(_entity, value)) return;
                _entity = value;
                // Raises a notification under the literal name "Selected" before the one for
                // Entity, so anything bound to that name refreshes whenever the entity is
                // replaced; as a string literal it is not checked by the compiler the way nameof
                // is.
                OnPropertyChanged("Selected");
                OnPropertyChanged(nameof(Entity));
            }
        }

        private NorrorelUserSettingKey _formulaAnalysisNstSettingKey;

        /// <summary>
        /// Start of the user-setting keys, one per persisted setting (nutrient selection table,
        /// filters, views, value types and grids); each has a private setter and starts null.
        /// </summary>
        public NorrorelUserSettingKey FormulaAnalysisNstSettingKey
        {
            get => _formulaAnalysisNstSettingKey;
            private set
            {
                // Static Equals returns true when both values are null, so clearing an
                // already-null key raises nothing.
                if (Equals(_formulaAnalysisNstSettingKey, value)) return;
                _formulaAnalysisNstSettingKey = value;
                OnPropertyChanged(nameof(FormulaAnalysisNstSettingKey));
            }
        }

        private NorrorelUserSettingKey _formulaCompositionFilterSettingKey;

        public NorrorelUserSettingKey FormulaCompositionFilterSettingKey
        {
            get => _formulaCompositionFilterSettingKey;
            private set
            {
                if (Equals(_formulaCompositionFilterSettingKey, value)) return;
                _formulaCompositionFilterSettingKey = value;
                OnPropertyChanged(nameof(FormulaCompositionFilterSettingKey));
            }
        }

        private NorrorelUserSettingKey _formulaAnalysisViewSettingKey;

        public NorrorelUserSettingKey FormulaAnalysisViewSettingKey
        {
            get => _formulaAnalysisViewSettingKey;
            private set
            {
                if (Equals(_formulaAnalysisViewSettingKey, value)) return;
                _formulaAnalysisViewSettingKey = value;
                OnPropertyChanged(nameof(FormulaAnalysisViewSettingKey));
            }
        }

        private NorrorelUserSettingKey _formulaAnalysisFilterSettingKey;

        public NorrorelUserSettingKey FormulaAnalysisFilterSettingKey
        {
            get => _formulaAnalysisFilterSettingKey;
            private set
            {
                if (Equals(_formulaAnalysisFilterSettingKey, value)) return;
                _formulaAnalysisFilterSettingKey = value;
                OnPropertyChanged(nameof(FormulaAnalysisFilterSettingKey));
            }
        }

        private NorrorelUserSettingKey _formulaCompositionValueTypeSettingKey;

        public NorrorelUserSettingKey FormulaCompositionValueTypeSettingKey
        {
            get => _formulaCompositionValueTypeSettingKey;
            private set
            {
                if (Equals(_formulaCompositionValueTypeSettingKey, value)) return;
                _formulaCompositionValueTypeSettingKey = value;
                OnPropertyChanged(nameof(FormulaCompositionValueTypeSettingKey));
            }
        }

        private NorrorelUserSettingKey _formulaAnalysisValueTypeSettingKey;

        public NorrorelUserSettingKey FormulaAnalysisValueTypeSettingKey
        {
            get => _formulaAnalysisValueTypeSettingKey;
            private set
            {
                if (Equals(_formulaAnalysisValueTypeSettingKey, value)) return;
                _formulaAnalysisValueTypeSettingKey = value;
                OnPropertyChanged(nameof(FormulaAnalysisValueTypeSettingKey));
            }
        }

        private NorrorelUserSettingKey _formulaCompositionGridSettingKey;

        public NorrorelUserSettingKey FormulaCompositionGridSettingKey
        {
            get => _formulaCompositionGridSettingKey;
            private set
            {
                if (Equals(_formulaCompositionGridSettingKey, value)) return;
                _formulaCompositionGridSettingKey = value;
                OnPropertyChanged(nameof(FormulaCompositionGridSettingKey));
            }
        }

        private NorrorelUserSettingKey _formulaAnalysisGridSettingKey;

        public NorrorelUserSettingKey FormulaAnalysisGridSettingKey
        {
            get => _formulaAnalysisGridSettingKey;
            private set
            {
                if (Equals(_formulaAnalysisGridSettingKey, value)) return;
                _formulaAnalysisGridSettingKey = value;
                OnPropertyChanged(nameof(FormulaAnalysisGridSettingKey));
            }
        }

        private NorrorelUserSettingKey _formulaParametersGridSettingKey;

        public NorrorelUserSettingKey FormulaParametersGridSettingKey
        {
            get => _formulaParametersGridSettingKey;
            private set
            {
                if (Equals(_formulaParametersGridSettingKey, value)) return;
                _formulaParametersGridSettingKey = value;
                OnPropertyChanged(nameof(FormulaParametersGridSettingKey));
            }
        }

        /// <summary>
        /// Returns the typed Entity widened to IDomainObject, so generic entity code reads the same
        /// SideBySide with no separate field to keep in sync.
        /// </summary>
        IDomainObject IHasEntity.Entity => Entity;

        private bool _isNewlyCreatedEntity;

        public bool IsNewlyCreatedEntity
        {
            get => _isNewlyCreatedEntity;
            set
            {
                if (_isNewlyCreatedEntity == value) return;
                _isNewlyCreatedEntity = value;
                OnPropertyChanged(nameof(IsNewlyCreatedEntity));
            }
        }

        /// <summary>
        /// Computed on every read and never announced by this class, so a bound control shows a new
        /// mode only after something else raises a change for this name.
        /// </summary>
        public bool IsViewMode => _controller.IsViewMode;

        private INorrorelFormContext _formContext;

        /// <summary>
        /// Backed by _formContext; the backing field names of several contexts differ from their
        /// property names, so search by property name when tracing bindings.
        /// </summary>
        public INorrorelFormContext CompositionValueFormContext
        {
            get => _formContext;
            private set
            {
                if (Equals(_formContext, value)) return;
                _formContext = value;
                OnPropertyChanged(nameof(CompositionValueFormContext));
            }
        }

        private NorrorelMenuItemCollection _compositionButtons;

        /// <summary>
        /// Public setter that compares instances with the collection type's own Equals: assigning a
        /// different collection notifies, while adding or removing items in the current one never
        /// passes through here.
        /// </summary>
        public NorrorelMenuItemCollection CompositionButtons
        {
            get => _compositionButtons;
            set
            {
                if (Equals(_compositionButtons, value)) return;
                _compositionButtons = value;
                OnPropertyChanged(nameof(CompositionButtons));
            }
        }

        private NorrorelMenuItemCollection _analysisButtons;

        public NorrorelMenuItemCollection AnalysisButtons
        {
            get => _analysisButtons;
            set
            {
                if (Equals(_analysisButtons, value)) return;
                _analysisButtons = value;
                OnPropertyChanged(nameof(AnalysisButtons));
            }
        }

        private NorrorelFilterDropdownContext _filterDropdownContext;

        /// <summary>
        /// Backed by _filterDropdownContext, the composition counterpart of
        /// AnalysisFilterDropdownContext.
        /// </summary>
        public NorrorelFilterDropdownContext CompositionFilterDropdownContext
        {
            get => _filterDropdownContext;
            private set
            {
                if (Equals(_filterDropdownContext, value)) return;
                _filterDropdownContext = value;
                OnPropertyChanged(nameof(CompositionFilterDropdownContext));
            }
        }

        /// <summary>
        /// Starts as the Name of the All entry, so before any filter is chosen the name is that
        /// value rather than null, while the matching MaterialViewToken starts null.
        /// </summary>
        private string _materialViewName = BestmixRecipeFilterMaterials.All.Name;

        public string MaterialViewName
        {
            get => _materialViewName;
            private set
            {
                if (string.Equals(_materialViewName, value, StringComparison.Ordinal)) return;
                _materialViewName = value;
                OnPropertyChanged(nameof(MaterialViewName));
            }
        }

        private string _materialAvailabilityName = BestmixFormulaViewAvailability.All.Name;

        /// <summary>
        /// Unlike MaterialViewName this setter is public, so the availability name can be changed
        /// from outside without also changing MaterialAvailabilityToken.
        /// </summary>
        public string MaterialAvailabilityName
        {
            get => _materialAvailabilityName;
            set
            {
                if (string.Equals(_materialAvailabilityName, value, StringComparison.Ordinal)) return;
                _materialAvailabilityName = value;
                OnPropertyChanged(nameof(MaterialAvailabilityName));
            }
        }

        private NorrorelEnum _materialViewToken;

        /// <summary>
        /// Token kept next to MaterialViewName; the two are set independently, so code that changes
        /// one must also set the other to keep the view and token in agreement.
        /// </summary>
        public NorrorelEnum MaterialViewToken
        {
            get => _materialViewToken;
            private set
            {
                if (Equals(_materialViewToken, value)) return;
                _materialViewToken = value;
                OnPropertyChanged(nameof(MaterialViewToken));
            }
        }

        private NorrorelEnum _materialAvailabilityToken;

        public NorrorelEnum MaterialAvailabilityToken
        {
            get => _materialAvailabilityToken;
            private set
            {
                if (Equals(_materialAvailabilityToken, value)) return;
                _materialAvailabilityToken = value;
                OnPropertyChanged(nameof(MaterialAvailabilityToken));
            }
        }

        private NorrorelFilterDropdownContext _analysisFilterDropdownContext;

        /// <summary>
        /// Analysis-side filter dropdown, kept apart from the composition one so each grid filters
        /// on its own.
        /// </summary>
        public NorrorelFilterDropdownContext AnalysisFilterDropdownContext
        {
            get => _analysisFilterDropdownContext;
            private set
            {
                if (Equals(_analysisFilterDropdownContext, value)) return;
                _analysisFilterDropdownContext = value;
                OnPropertyChanged(nameof(AnalysisFilterDropdownContext));
            }
        }

        private string _analysisNutrientViewName = BestmixRecipeViewAnalysis.All.Name;

        /// <summary>
        /// Defaults to the All entry's name and has a public setter, while
        /// AnalysisNutrientViewToken can only be set from inside this class.
        /// </summary>
        public string AnalysisNutrientViewName
        {
            get => _analysisNutrientViewName;
            set
            {
                if (string.Equals(_analysisNutrientViewName, value, StringComparison.Ordinal)) return;
                _analysisNutrientViewName = value;
                OnPropertyChanged(nameof(AnalysisNutrientViewName));
            }
        }

        private NorrorelEnum _analysisNutrientViewToken;

        public NorrorelEnum AnalysisNutrientViewToken
        {
            get => _analysisNutrientViewToken;
            private set
            {
                if (Equals(_analysisNutrientViewToken, value)) return;
                _analysisNutrientViewToken = value;
                OnPropertyChanged(nameof(AnalysisNutrientViewToken));
            }
        }

        private NorrorelEnum _analysisNutrientTypeToken;

        /// <summary>
        /// Nutrient type filter token; it starts null and has no name property paired with it.
        /// </summary>
        public NorrorelEnum AnalysisNutrientTypeToken
        {
            get => _analysisNutrientTypeToken;
            private set
            {
                if (Equals(_analysisNutrientTypeToken, value)) return;
                _analysisNutrientTypeToken = value;
                OnPropertyChanged(nameof(AnalysisNutrientTypeToken));
            }
        }

        private List<BestmixFormulaNutrientValueType> _userSelectedAnalysisBaseValues;

        /// <summary>
        /// List&lt;T&gt; does not override Equals, so this check compares references: assigning a
        /// new list with the same items still notifies, while editing the current list in place
        /// raises nothing.
        /// </summary>
        public List<BestmixFormulaNutrientValueType> UserSelectedAnalysisBaseValues
        {
            get => _userSelectedAnalysisBaseValues;
            set
            {
                if (Equals(_userSelectedAnalysisBaseValues, value)) return;
                _userSelectedAnalysisBaseValues = value;
                OnPropertyChanged(nameof(UserSelectedAnalysisBaseValues));
            }
        }

        private NorrorelGridContext<SideBySideCompositionRow> _gridContext;
        /// <summary>
        /// Backed by _gridContext; holds the composition rows of the comparison.
        /// </summary>
        public NorrorelGridContext<SideBySideCompositionRow> CompositionGridContext
        {
            get => _gridContext;
            private set
            {
                if (Equals(_gridContext, value)) return;
                _gridContext = value;
                OnPropertyChanged(nameof(CompositionGridContext));
            }
        }
        private INorrorelFormContext _compareFormContext;

        /// <summary>
        /// Backed by _compareFormContext, not by a field named after the analysis value.
        /// </summary>
        public INorrorelFormContext AnalysisValueFormContext
        {
            get => _compareFormContext;
            private set
            {
                if (Equals(_compareFormContext, value)) return;
                _compareFormContext = value;
                OnPropertyChanged(nameof(AnalysisValueFormContext));
            }
        }

        private INorrorelFormContext _nutrientSelectionTableFormContext;

        public INorrorelFormContext NutrientSelectionTableFormContext
        {
            get => _nutrientSelectionTableFormContext;
            private set
            {
                if (Equals(_nutrientSelectionTableFormContext, value)) return;
                _nutrientSelectionTableFormContext = value;
                OnPropertyChanged(nameof(NutrientSelectionTableFormContext));
            }
        }

        private NorrorelSequencer<SideBySideAnalysisRow, string> _analysisContextSequencer;

        /// <summary>
        /// Sequencer over analysis rows with string keys; replacing it notifies, while changes
        /// inside the current sequencer do not pass through this setter.
        /// </summary>
        public NorrorelSequencer<SideBySideAnalysisRow, string> AnalysisContextSequencer
        {
            get => _analysisContextSequencer;
            private set
            {
                if (Equals(_analysisContextSequencer, value)) return;
                _analysisContextSequencer = value;
                OnPropertyChanged(nameof(AnalysisContextSequencer));
            }
        }

        private List<int> _sequence;

        /// <summary>
        /// Reference comparison as with other lists: a new list equal in content still raises a
        /// change.
        /// </summary>
        public List<int> Sequence
        {
            get => _sequence;
            private set
            {
                if (Equals(_sequence, value)) return;
                _sequence = value;
                OnPropertyChanged(nameof(Sequence));
            }
        }

        /// <summary>
        /// Initialised to an empty list, so reading it before any formula ids are stored yields
        /// zero items, not null.
        /// </summary>
        private List<int> _currentlyVisibleFormulaIds = new();

        private ListNutrientSelectionTable _selectedNutrientSelectionTable;

        /// <summary>
        /// The chosen table is backed by _selectedNutrientSelectionTable and stored separately from
        /// FullNutrientSelectionTable; the two setters do not update each other.
        /// </summary>
        public ListNutrientSelectionTable NutrientSelectionTable
        {
            get => _selectedNutrientSelectionTable;
            set
            {
                if (Equals(_selectedNutrientSelectionTable, value)) return;
                _selectedNutrientSelectionTable = value;
                OnPropertyChanged(nameof(NutrientSelectionTable));
            }
        }

        private bool _mandatoryNst;

        /// <summary>
        /// Public flag with a guarded setter; setting it does not change NutrientSelectionTable.
        /// </summary>
        public bool MandatoryNST
        {
            get => _mandatoryNst;
            set
            {
                if (_mandatoryNst == value) return;
                _mandatoryNst = value;
                OnPropertyChanged(nameof(MandatoryNST));
            }
        }

        private NutrientSelectionTable _fullNutrientSelectionTable;

        /// <summary>
        /// Separate from the chosen list entry; replacing one leaves the other unchanged.
        /// </summary>
        public NutrientSelectionTable FullNutrientSelectionTable
        {
            get => _fullNutrientSelectionTable;
            set
            {
                if (Equals(_fullNutrientSelectionTable, value)) return;
                _fullNutrientSelectionTable = value;
                OnPropertyChanged(nameof(FullNutrientSelectionTable));
            }
        }

        private int? _dryMatterId;

        /// <summary>
        /// Nullable id compared through static Equals: null to null and 5 to 5 count as no change,
        /// while 5 to null or null to 5 notifies.
        /// </summary>
        public int? DryMatterId
        {
            get => _dryMatterId;
            private set
            {
                if (Equals(_dryMatterId, value)) return;
                _dryMatterId = value;
                OnPropertyChanged(nameof(DryMatterId));
            }
        }


        private NorrorelGridContext<SideBySideAnalysisRow> _analysisGridContext;

        /// <summary>
        /// Analysis rows grid context, replaced only from inside this class.
        /// </summary>
        public NorrorelGridContext<SideBySideAnalysisRow> AnalysisGridContext
        {
            get => _analysisGridContext;
            private set
            {
                if (Equals(_analysisGridContext, value)) return;
                _analysisGridContext = value;
                OnPropertyChanged(nameof(AnalysisGridContext));
            }
        }

        private NorrorelGridContext<SideBySideParameterRow> _parameterGridContext;

        /// <summary>
        /// Parameter rows grid context; setting the same instance again raises nothing.
        /// </summary>
        public NorrorelGridContext<SideBySideParameterRow> ParameterGridContext
        {
            get => _parameterGridContext;
            private set
            {
                if (Equals(_parameterGridContext, value)) return;
                _parameterGridContext = value;
                OnPropertyChanged(nameof(ParameterGridContext));
            }
        }

        private bool _automaticRunEvaluationEquation;

        /// <summary>
        /// Public flag with a guarded setter; storing it here does not run any equation.
        /// </summary>
        public bool AutomaticRunEvaluationEquation
        {
            get => _automaticRunEvaluationEquation;
            set
            {
                if (_automaticRunEvaluationEquation == value) return;
                _automaticRunEvaluationEquation = value;
                OnPropertyChanged(nameof(AutomaticRunEvaluationEquation));
            }
        }

        private bool _automaticRunFinancialEquation;

        /// <summary>
        /// Same guarded pattern as the evaluation flag, kept separately for the financial equation.
        /// </summary>
        public bool AutomaticRunFinancialEquation
        {
            get => _automaticRunFinancialEquation;
            set
            {
                if (_automaticRunFinancialEquation == value) return;
                _automaticRunFinancialEquation = value;
                OnPropertyChanged(nameof(AutomaticRunFinancialEquation));
            }
        }

        private ApplicationSettings _applicationSettingsValue;

        /// <summary>
        /// A private property with a backing field, so assignments inside the class still pass the
        /// change check and raise PropertyChanged under the name "_applicationSettings".
        /// </summary>
        private ApplicationSettings _applicationSettings
        {
            get => _applicationSettingsValue;
            set
            {
                if (Equals(_applicationSettingsValue, value)) return;
                _applicationSettingsValue = value;
                OnPropertyChanged(nameof(_applicationSettings));
            }
        }
    }
}

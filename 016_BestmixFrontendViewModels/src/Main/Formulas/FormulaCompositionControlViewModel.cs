/*
 * Holds the state and bindable properties of a view model for a formula's composition grid,
 * generic over the formula type it edits. Most properties follow one pattern: the setter compares
 * the new value with the stored one, returns early if they match, and otherwise stores it and
 * raises change notifications, sometimes for dependent property names as well. The formula and
 * view mode are not stored here but read through the Controller. Access checks combine the data
 * permissions on that formula with the currently selected grid row. View-specific flags are
 * derived from the composition view name, or from the parent composition view model.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase,
    IFormulaCompositionControlViewModel,
    IHasEntity,
    IHandle<RecipeSwingHelper.SwingConstraintsChanged>,
    IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>,
    INorrorelGridPasteContentHandler
    where TFormula : Formula
{
    #region Fields

    /// <summary>
    /// Readonly, so it can only be assigned in a constructor or initializer and stays fixed for the
    /// lifetime of the instance.
    /// </summary>
    private readonly bool _isConcentrate;
    /// <summary>
    /// Used as the prefix of AutomationId, so two instances with different parts get different
    /// automation ids even when the base id is the same.
    /// </summary>
    private readonly FormulaCompositionControlAutomationIdPart _automationIdPart;
    private readonly ISharedFormula _sharedFormula;
    /// <summary>
    /// Read by ShowView, where any value for which IsCreateOrMergeSubRecipe() is true hides the
    /// view even for a concentrate formula.
    /// </summary>
    private readonly FormulaOpenedFrom _formulaOpenedFrom;
    private readonly bool _isReadOnly;
    private readonly bool _isOpenedFromMultiblend;
    /// <summary>
    /// When true, ShowView is false whatever the formula and opening context are.
    /// </summary>
    private readonly bool _isUsedInProject;
    private readonly bool _isMainRation;
    private bool _hasProjectSelectedFormula;
    private int _compositionDecimals;
    private int _priceValuesDecimals;
    /// <summary>
    /// Appended to CompositionGroupName, so composition views of the same template type can still
    /// get different group names per instance.
    /// </summary>
    private int _instanceId;
    private int? _referenceExternalConstraintId;
    private bool _applyItemsPerLevelColorRows;
    /// <summary>
    /// Being a HashSet, adding a typed id that is already present leaves the set unchanged.
    /// </summary>
    private readonly HashSet<NorrorelTypedId> _newlyAddedMaterialTypedIds;
    private readonly OwnMaterialsHelper _ownMaterialsHelper;
    private readonly RecipeSwingHelper _recipeSwingHelper;
    private readonly FormulaCompositionControlMaterialsFlyoutHelper _materialsFlyoutHelper;
    private NorrorelColor _levelHighlightEvenRowColor;
    private NorrorelColor _levelHighlightAlternateRowColor;
    private OptimizationType _solverModelOptimizationType;
    private NorrorelMenuFlyoutButton _addMaterialButton;
    private NorrorelGridField _concentrateCheckBox;
    private DelayHelper _delayHelper;
    private Func<Task> _onMaterialCompositionChanged;
    private Func<Task> _buildOtherComposition;
    private Func<string, Task> _setCompositionViewName;
    private ApplicationSettings _applicationSettings;
    private WorkingDataSet _workingDataSet;
    private List<int> _ingredientIdsAssignedToSite;
    private List<NorrorelGridTemplateSetting> _compositionGridTemplateSettings;
    private bool _initialized;
    private bool _showReferenceFields;
    private bool _isNewlyCreatedEntity;
    private string _compositionViewName;
    private NorrorelTranslateToken _compositionToken;
    private NorrorelGridContext<CompositionRow> _compositionContext;
    private NorrorelFilter<CompositionRow> _compositionFilter;
    private NorrorelMenuItemCollection _compositionButtons;
    private NorrorelMenuItemCollection _compositionContextMenuItems;
    private INorrorelFormContext _addIngredientFormContext;
    private INorrorelFormContext _addSubRecipeFormContext;
    private NorrorelFilterDropdownContext _compositionFilterDropdownContext;
    private string _materialAvailabilityName;
    private NorrorelEnum _materialViewToken;
    private NorrorelEnum _materialAvailabilityToken;
    private bool _hasFunctionManageSubRecipes;
    private Task<HashSet<int>> _getSetOfAssignedIngredientsTask;
    private Task<HashSet<int>> _getSetOfAssignedMixtureIngredientsTask;
    private HashSet<int> _cachedSetOfAssignedIngredients;
    private NorrorelTranslateToken _displayToken;
    private NorrorelGridField _pasteFieldCode;
    private NorrorelGridField _pasteFieldMinimum;
    private NorrorelGridField _pasteFieldMaximum;
    private NorrorelGridField _pasteFieldLowerLimit;
    private NorrorelGridField _pasteFieldUpperLimit;
    private NorrorelGridField _pasteFieldPercentage;
    private NorrorelGridField _pasteFieldWeight;

    #endregion

    #region Methods

    /// <summary>
    /// Always returns null, whatever context is passed, so callers asking this view model for its
    /// attached view get none.
    /// </summary>
    public override object GetView(object context = null)
    {
        return null;
    }

    /// <summary>
    /// Composed on every read. For example, a part whose string form is "Main" and a base id of
    /// "Grid" give "Main_Grid".
    /// </summary>
    public override string AutomationId { get => $"{_automationIdPart}_{base.AutomationId}"; }

    /// <summary>
    /// Get-only auto-property, so it can only be assigned during construction. Formula and
    /// IsViewMode both read through it.
    /// </summary>
    public IFormulaCompositionController Controller { get; }

    #endregion

    #region Properties

    /// <summary>
    /// Null when there is no formula, because of the null-conditional call.
    /// </summary>
    protected NorrorelTypedId TemplateTypedId => Formula?.GetTemplateTypedId();

    /// <summary>
    /// Object.Equals on delegates compares their target and method, so assigning an equivalent
    /// delegate raises no change notification.
    /// </summary>
    protected Func<Task> BuildOtherComposition
    {
        get => _buildOtherComposition;
        set
        {
            if (Equals(_buildOtherComposition, value))
            {
                return;
            }

            _buildOtherComposition = value;
            OnPropertyChanged("BuildOtherComposition");
        }
    }

    protected Func<string, Task> SetCompositionViewName
    {
        get => _setCompositionViewName;
        set
        {
            if (Equals(_setCompositionViewName, value))
            {
                return;
            }

            _setCompositionViewName = value;
            OnPropertyChanged("SetCompositionViewName");
        }
    }

    /// <summary>
    /// False when no view name is set. Otherwise the names are compared with ordinal string
    /// equality. The CompositionViewName setter raises a notification for this property, so
    /// bindings refresh whenever the name changes.
    /// </summary>
    protected bool IsConcentrateView => CompositionViewName != null && CompositionViewName == BestmixFormulaCompositionView.Concentrate.Name;

    /// <summary>
    /// Same rule as IsConcentrateView, but checked against the TMR view name.
    /// </summary>
    protected bool IsTmrView => CompositionViewName != null && CompositionViewName == BestmixFormulaCompositionView.TMR.Name;

    protected ApplicationSettings ApplicationSettings
    {
        get => _applicationSettings;
        set
        {
            if (Equals(_applicationSettings, value))
            {
                return;
            }

            _applicationSettings = value;
            OnPropertyChanged("ApplicationSettings");
        }
    }

    /// <summary>
    /// Also raises ShowSwingConstraints, before its own name, so bindings on that dependent
    /// property refresh whenever the data set is replaced.
    /// </summary>
    protected WorkingDataSet WorkingDataSet
    {
        get => _workingDataSet;
        set
        {
            if (Equals(_workingDataSet, value))
            {
                return;
            }

            _workingDataSet = value;
            OnPropertyChanged("ShowSwingConstraints");
            OnPropertyChanged("WorkingDataSet");
        }
    }

    /// <summary>
    /// Backing field for ApplyMaterialAvailability. It is a value type, so the setter compares with
    /// == and skips the notification when the flag is unchanged.
    /// </summary>
    private bool _applyMaterialAvailability;
    protected bool ApplyMaterialAvailability
    {
        get => _applyMaterialAvailability;
        set
        {
            if (_applyMaterialAvailability == value)
            {
                return;
            }

            _applyMaterialAvailability = value;
            OnPropertyChanged("ApplyMaterialAvailability");
        }
    }

    private bool _automaticRunEvaluationEquation;
    protected bool AutomaticRunEvaluationEquation
    {
        get => _automaticRunEvaluationEquation;
        set
        {
            if (_automaticRunEvaluationEquation == value)
            {
                return;
            }

            _automaticRunEvaluationEquation = value;
            OnPropertyChanged("AutomaticRunEvaluationEquation");
        }
    }

    private bool _automaticRunFinancialEquation;
    /// <summary>
    /// protected internal, so derived classes and any code in the same assembly can read and set
    /// this flag.
    /// </summary>
    protected internal bool AutomaticRunFinancialEquation
    {
        get => _automaticRunFinancialEquation;
        set
        {
            if (_automaticRunFinancialEquation == value)
            {
                return;
            }

            _automaticRunFinancialEquation = value;
            OnPropertyChanged("AutomaticRunFinancialEquation");
        }
    }

    protected List<int> IngredientIdsAssignedToSite
    {
        get => _ingredientIdsAssignedToSite;
        set
        {
            // For lists, Equals compares references. Assigning a new list with the same contents
            // still raises a notification, while changing the current list in place raises none.
            if (Equals(_ingredientIdsAssignedToSite, value))
            {
                return;
            }

            _ingredientIdsAssignedToSite = value;
            OnPropertyChanged("IngredientIdsAssignedToSite");
        }
    }

    protected List<NorrorelGridTemplateSetting> CompositionGridTemplateSettings
    {
        get => _compositionGridTemplateSettings;
        // Same reference rule as IngredientIdsAssignedToSite. Only replacing the list notifies
        // bindings.
        set
        {
            if (Equals(_compositionGridTemplateSettings, value))
            {
                return;
            }

            _compositionGridTemplateSettings = value;
            OnPropertyChanged("CompositionGridTemplateSettings");
        }
    }

    /// <summary>
    /// The setter is private, so only this class can mark the instance as initialized. Repeated
    /// assignments of the same value raise no notification.
    /// </summary>
    public bool Initialized
    {
        get => _initialized;
        private set
        {
            if (_initialized == value)
            {
                return;
            }

            _initialized = value;
            OnPropertyChanged("Initialized");
        }
    }

    /// <summary>
    /// Also raises the combined ShowReferenceFieldsAndHasValidReferenceNutrientAndValue, because
    /// that property reads this flag.
    /// </summary>
    public bool ShowReferenceFields
    {
        get => _showReferenceFields;
        set
        {
            if (_showReferenceFields == value)
            {
                return;
            }

            _showReferenceFields = value;

            OnPropertyChanged("ShowReferenceFieldsAndHasValidReferenceNutrientAndValue");
            OnPropertyChanged("ShowReferenceFields");
        }
    }

    /// <summary>
    /// False when there is no formula. Otherwise the value comes straight from the formula.
    /// </summary>
    public bool HasValidReferenceNutrientAndValue => Formula?.HasValidReferenceNutrientAndValue ?? false;

    /// <summary>
    /// True only when reference fields are shown and the formula has a valid reference nutrient and
    /// value. For example, shown fields with no formula give false.
    /// </summary>
    public bool ShowReferenceFieldsAndHasValidReferenceNutrientAndValue => ShowReferenceFields && HasValidReferenceNutrientAndValue;

    /// <summary>
    /// False when there is no formula.
    /// </summary>
    public bool FormulateAsConcentrate => Formula?.FormulateAsConcentrate ?? false;

    /// <summary>
    /// Example: a concentrate formula opened from a sub-recipe create or merge context gives false.
    /// The same formula opened elsewhere, and not used in a project, gives true.
    /// </summary>
    public bool ShowView => FormulateAsConcentrate && !_formulaOpenedFrom.IsCreateOrMergeSubRecipe() && !_isUsedInProject;

    /// <summary>
    /// Needs a context, a non-null selection list and more than one selected item. A single
    /// selected row gives false.
    /// </summary>
    public bool MultipleRowsSelected => CompositionContext?.SelectedItems != null && CompositionContext.SelectedItems.Count > 1;

    /// <summary>
    /// Compared ordinally, so names that differ only in case count as different. The setter raises
    /// IsConcentrateView and IsTmrView first, since both are derived from this name.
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
            OnPropertyChanged("IsConcentrateView");
            OnPropertyChanged("IsTmrView");
            OnPropertyChanged("CompositionViewName");
        }
    }

    /// <summary>
    /// Also raises DisplayToken, because the DisplayToken override returns this token.
    /// </summary>
    public NorrorelTranslateToken CompositionToken
    {
        get => _compositionToken;
        set
        {
            if (Equals(_compositionToken, value))
            {
                return;
            }

            _compositionToken = value;
            OnPropertyChanged("DisplayToken");
            OnPropertyChanged("CompositionToken");
        }
    }

    /// <summary>
    /// Replacing the context also raises the properties that read it. MultipleRowsSelected reads
    /// its selection. HasAccessRead and HasAccessUpdate check the selected row, and the other two
    /// access names are raised as well, so their bindings refresh along with the context.
    /// </summary>
    public NorrorelGridContext<CompositionRow> CompositionContext
    {
        get => _compositionContext;
        private set
        {
            if (Equals(_compositionContext, value))
            {
                return;
            }

            _compositionContext = value;
            OnPropertyChanged("MultipleRowsSelected");
            OnPropertyChanged("HasAccessRead");
            OnPropertyChanged("HasAccessUpdate");
            OnPropertyChanged("HasAccessEditMaterial");
            OnPropertyChanged("HasAccessEditIngredientOverlay");
            OnPropertyChanged("CompositionContext");
        }
    }

    /// <summary>
    /// The private setter means only this class can replace the filter. Replacing it with the same
    /// reference raises no notification.
    /// </summary>
    public NorrorelFilter<CompositionRow> CompositionFilter
    {
        get => _compositionFilter;
        private set
        {
            if (Equals(_compositionFilter, value))
            {
                return;
            }

            _compositionFilter = value;
            OnPropertyChanged("CompositionFilter");
        }
    }

    public NorrorelMenuItemCollection CompositionButtons
    {
        get => _compositionButtons;
        set
        {
            if (Equals(_compositionButtons, value))
            {
                return;
            }

            _compositionButtons = value;
            OnPropertyChanged("CompositionButtons");
        }
    }

    public NorrorelMenuItemCollection CompositionContextMenuItems
    {
        get => _compositionContextMenuItems;
        set
        {
            if (Equals(_compositionContextMenuItems, value))
            {
                return;
            }

            _compositionContextMenuItems = value;
            OnPropertyChanged("CompositionContextMenuItems");
        }
    }

    /// <summary>
    /// Only this class can assign the form context. Binding targets are notified only when a
    /// different reference is set.
    /// </summary>
    public INorrorelFormContext AddIngredientFormContext
    {
        get => _addIngredientFormContext;
        private set
        {
            if (Equals(_addIngredientFormContext, value))
            {
                return;
            }

            _addIngredientFormContext = value;
            OnPropertyChanged("AddIngredientFormContext");
        }
    }

    /// <summary>
    /// Same pattern as AddIngredientFormContext, for the form used to add sub-recipes.
    /// </summary>
    public INorrorelFormContext AddSubRecipeFormContext
    {
        get => _addSubRecipeFormContext;
        private set
        {
            if (Equals(_addSubRecipeFormContext, value))
            {
                return;
            }

            _addSubRecipeFormContext = value;
            OnPropertyChanged("AddSubRecipeFormContext");
        }
    }

    /// <summary>
    /// Only this class can replace the dropdown context. An equal value is ignored.
    /// </summary>
    public NorrorelFilterDropdownContext CompositionFilterDropdownContext
    {
        get => _compositionFilterDropdownContext;
        private set
        {
            if (Equals(_compositionFilterDropdownContext, value))
            {
                return;
            }

            _compositionFilterDropdownContext = value;
            OnPropertyChanged("CompositionFilterDropdownContext");
        }
    }

    /// <summary>
    /// Delegates to the controller on every read. This throws a NullReferenceException if
    /// Controller is null, but the formula itself may be null, which is why other members use
    /// null-conditional access on it.
    /// </summary>
    public Formula Formula => Controller.Formula;

    /// <summary>
    /// Explicit interface implementation: callers holding an IHasEntity get the same formula as the
    /// public Formula property.
    /// </summary>
    IDomainObject IHasEntity.Entity => Formula;

    public bool IsNewlyCreatedEntity
    {
        get => _isNewlyCreatedEntity;
        set
        {
            if (_isNewlyCreatedEntity == value)
                return;

            _isNewlyCreatedEntity = value;
            OnPropertyChanged("IsNewlyCreatedEntity");
        }
    }

    public bool IsViewMode => Controller.IsViewMode;

    private string _materialViewName;
    /// <summary>
    /// Compared ordinally, like CompositionViewName, so only a different string raises a
    /// notification.
    /// </summary>
    public string MaterialViewName
    {
        get => _materialViewName;
        set
        {
            if (string.Equals(_materialViewName, value, StringComparison.Ordinal))
            {
                return;
            }

            _materialViewName = value;
            OnPropertyChanged("MaterialViewName");
        }
    }

    /// <summary>
    /// Uses the same ordinal comparison, so a change in case alone still counts as a change.
    /// </summary>
    public string MaterialAvailabilityName
    {
        get => _materialAvailabilityName;
        set
        {
            if (string.Equals(_materialAvailabilityName, value, StringComparison.Ordinal))
            {
                return;
            }

            _materialAvailabilityName = value;
            OnPropertyChanged("MaterialAvailabilityName");
        }
    }

    /// <summary>
    /// The private setter keeps the token under this class's control. Equal tokens raise no
    /// notification.
    /// </summary>
    public NorrorelEnum MaterialViewToken
    {
        get => _materialViewToken;
        private set
        {
            if (Equals(_materialViewToken, value))
                return;

            _materialViewToken = value;
            OnPropertyChanged("MaterialViewToken");
        }
    }

    public NorrorelEnum MaterialAvailabilityToken
    {
        get => _materialAvailabilityToken;
        private set
        {
            if (Equals(_materialAvailabilityToken, value))
                return;

            _materialAvailabilityToken = value;
            OnPropertyChanged("MaterialAvailabilityToken");
        }
    }

    /// <summary>
    /// Declared with new, so it hides the base member instead of overriding it. Code that reads
    /// HasAccessRead through a base-typed reference gets the base version. A selected fixed
    /// material always gives false, even when the user has read permission on the formula.
    /// </summary>
    public new bool HasAccessRead
    {
        get
        {
            if (CompositionContext?.SelectedItem != null && CompositionContext.SelectedItem.IsFixedMaterial)
            {
                return false;
            }

            return Permissions.HasDataPermission(Formula, EntityPermission.Read, false, null, true);
        }
    }

    /// <summary>
    /// Same rule as HasAccessRead, for update permission. With a fixed material row selected, the
    /// result is false regardless of the formula permissions.
    /// </summary>
    public new bool HasAccessUpdate
    {
        get
        {
            if (CompositionContext?.SelectedItem != null && CompositionContext.SelectedItem.IsFixedMaterial)
            {
                return false;
            }

            return Permissions.HasDataPermission(Formula, EntityPermission.Update, false, null, true);
        }
    }

    /// <summary>
    /// Resolves the view from the parent composition view model's name, not from this instance's
    /// CompositionViewName. When the parent is not a FormulaCompositionViewModel&lt;TFormula&gt;,
    /// the lookup is called with null.
    /// </summary>
    public BestmixFormulaCompositionView CompositionView => BestmixFormulaCompositionView.GetByName(FormulaCompositionViewModel?.CompositionViewName);

    /// <summary>
    /// Example: a template of type Foo and instance id 3 give "CompositionView_Foo_3". With no
    /// template, the type name is null and the result is "CompositionView__3".
    /// </summary>
    public string CompositionGroupName => $"CompositionView_{Controller.FormulaRelatedTemplate?.GetType().Name}_{_instanceId}";

    /// <summary>
    /// The "as" cast yields null when the parent is of another type, including a composition view
    /// model built for a different formula type.
    /// </summary>
    public FormulaCompositionViewModel<TFormula> FormulaCompositionViewModel => Parent as FormulaCompositionViewModel<TFormula>;

    /// <summary>
    /// Overrides the base display token so it always reflects CompositionToken.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => CompositionToken;

    /// <summary>
    /// Holds a callback rather than a value, so the answer is computed each time the delegate is
    /// invoked. Replacing it with an equal delegate (same target and method) raises no
    /// notification.
    /// </summary>
    public Func<bool> HasFunctionMakeAllAvailable
    {
        get => _hasFunctionMakeAllAvailable;
        private set
        {
            if (Equals(_hasFunctionMakeAllAvailable, value))
            {
                return;
            }

            _hasFunctionMakeAllAvailable = value;
            OnPropertyChanged("HasFunctionMakeAllAvailable");
        }
    }

    /// <summary>
    /// Callback-based availability check with a private setter. Same delegate equality rule as
    /// HasFunctionMakeAllAvailable.
    /// </summary>
    public Func<bool> HasFunctionMakeMaterialAvailable
    {
        get => _hasFunctionMakeMaterialAvailable;
        private set
        {
            if (Equals(_hasFunctionMakeMaterialAvailable, value))
            {
                return;
            }

            _hasFunctionMakeMaterialAvailable = value;
            OnPropertyChanged("HasFunctionMakeMaterialAvailable");
        }
    }

    public Func<bool> HasFunctionMakeMaterialUnAvailable
    {
        get => _hasFunctionMakeMaterialUnAvailable;
        private set
        {
            if (Equals(_hasFunctionMakeMaterialUnAvailable, value))
            {
                return;
            }

            _hasFunctionMakeMaterialUnAvailable = value;
            OnPropertyChanged("HasFunctionMakeMaterialUnAvailable");
        }
    }

    /// <summary>
    /// Written on one line, but it follows the same compare, store and notify pattern as the other
    /// callback properties.
    /// </summary>
    public Func<bool> HasFunctionNutrientControl { get => _hasFunctionNutrientControl; private set { if (Equals(_hasFunctionNutrientControl, value)) { return; } _hasFunctionNutrientControl = value; OnPropertyChanged("HasFunctionNutrientControl"); } }

    public Func<bool> HasFunctionEnzymeEvaluation { get => _hasFunctionEnzymeEvaluation; private set { if (Equals(_hasFunctionEnzymeEvaluation, value)) { return; } _hasFunctionEnzymeEvaluation = value; OnPropertyChanged("HasFunctionEnzymeEvaluation"); } }

    /// <summary>
    /// Only this class can assign the callback. Bindings are notified only when a different
    /// delegate is set.
    /// </summary>
    public Func<bool> HasFunctionCreateRecipe
    {
        get => _hasFunctionCreateRecipe;
        private set
        {
            if (Equals(_hasFunctionCreateRecipe, value))
            {
                return;
            }

            _hasFunctionCreateRecipe = value;
            OnPropertyChanged("HasFunctionCreateRecipe");
        }
    }

    public Func<bool> HasFunctionCreateCustomerSpecificSubRecipe
    {
        get => _hasFunctionCreateCustomerSpecificSubRecipe;
        private set
        {
            if (Equals(_hasFunctionCreateCustomerSpecificSubRecipe, value))
            {
                return;
            }

            _hasFunctionCreateCustomerSpecificSubRecipe = value;
            OnPropertyChanged("HasFunctionCreateCustomerSpecificSubRecipe");
        }
    }

    public Func<bool> HasFunctionUpdateRecipe
    {
        get => _hasFunctionUpdateRecipe;
        private set
        {
            if (Equals(_hasFunctionUpdateRecipe, value))
            {
                return;
            }

            _hasFunctionUpdateRecipe = value;
            OnPropertyChanged("HasFunctionUpdateRecipe");
        }
    }

    /// <summary>
    /// Same callback pattern. Each merge variant has its own property, so each can be enabled or
    /// checked independently.
    /// </summary>
    public Func<bool> HasFunctionMergeToNewSubRecipe
    {
        get => _hasFunctionMergeToNewSubRecipe;
        private set
        {
            if (Equals(_hasFunctionMergeToNewSubRecipe, value))
            {
                return;
            }

            _hasFunctionMergeToNewSubRecipe = value;
            OnPropertyChanged("HasFunctionMergeToNewSubRecipe");
        }
    }

    public Func<bool> HasFunctionMergeToCustomerSpecificSubRecipe
    {
        get => _hasFunctionMergeToCustomerSpecificSubRecipe;
        private set
        {
            if (Equals(_hasFunctionMergeToCustomerSpecificSubRecipe, value))
            {
                return;
            }

            _hasFunctionMergeToCustomerSpecificSubRecipe = value;
            OnPropertyChanged("HasFunctionMergeToCustomerSpecificSubRecipe");
        }
    }

    public Func<bool> HasFunctionMergeToExistingSubRecipe
    {
        get => _hasFunctionMergeToExistingSubRecipe;
        private set
        {
            if (Equals(_hasFunctionMergeToExistingSubRecipe, value))
            {
                return;
            }

            _hasFunctionMergeToExistingSubRecipe = value;
            OnPropertyChanged("HasFunctionMergeToExistingSubRecipe");
        }
    }

    /// <summary>
    /// Raising a notification for this property does not refresh HasAccessEditMaterial. That name
    /// is raised only when CompositionContext changes.
    /// </summary>
    public Func<bool> HasFunctionEditMaterial
    {
        get => _hasFunctionEditMaterial;
        private set
        {
            if (Equals(_hasFunctionEditMaterial, value))
            {
                return;
            }

            _hasFunctionEditMaterial = value;
            OnPropertyChanged("HasFunctionEditMaterial");
        }
    }

    public Func<bool> HasFunctionEditIngredientOverlay
    {
        get => _hasFunctionEditIngredientOverlay;
        private set
        {
            if (Equals(_hasFunctionEditIngredientOverlay, value))
            {
                return;
            }

            _hasFunctionEditIngredientOverlay = value;
            OnPropertyChanged("HasFunctionEditIngredientOverlay");
        }
    }

    /// <summary>
    /// Same callback pattern as the other HasFunction properties, with a private setter and
    /// delegate equality check.
    /// </summary>
    public Func<bool> HasFunctionReplaceByIngredient
    {
        get => _hasFunctionReplaceByIngredient;
        private set
        {
            if (Equals(_hasFunctionReplaceByIngredient, value))
            {
                return;
            }

            _hasFunctionReplaceByIngredient = value;
            OnPropertyChanged("HasFunctionReplaceByIngredient");
        }
    }

    public Func<bool> HasFunctionReplaceByRecipe
    {
        get => _hasFunctionReplaceByRecipe;
        private set
        {
            if (Equals(_hasFunctionReplaceByRecipe, value))
            {
                return;
            }

            _hasFunctionReplaceByRecipe = value;
            OnPropertyChanged("HasFunctionReplaceByRecipe");
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// Uses the standard EventHandler signature, so subscribers receive the sender and an EventArgs
    /// instance.
    /// </summary>
    public event EventHandler MaterialCompositionChanged;

    #endregion
}

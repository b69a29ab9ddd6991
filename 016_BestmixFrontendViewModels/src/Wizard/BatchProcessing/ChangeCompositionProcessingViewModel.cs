/*
 * Drives a wizard step that applies composition and material-constraint changes to many recipes at
 * once. A dropdown offers three views: per recipe, per material, and per recipe and material. In
 * the first two views a navigation grid lists recipes or materials, and selecting an entry
 * replaces RecipeFilter or MaterialFilter so the processing rows narrow to that entry; the
 * combined view has no navigation grid. Each time the navigation grid is rebuilt, the push-pull
 * flag of every recipe in the processing rows is cached. OnInitialized loads weight units before
 * base initialization, and OnFinish waits for any pending value update and may ask for a reason
 * for change before the wizard completes.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.NorrorelEnums.ViewOptions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using static Bestmix.Domain.TranslateTokens.BestmixToken;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

[UseViewFromAttribute(typeof(BatchProcessingBaseViewModel<>))]
public partial class ChangeCompositionProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingChangeCompositionPerRecipeRow>
{
    /// <summary>
    /// Index used to fetch the recipe entities listed in the per-recipe navigation grid.
    /// </summary>
    public ConfigurationObjectIndex ObjectIndex { get; }

    /// <summary>
    /// Decimal places for composition values, read from the user's recipe settings in the
    /// constructor; 4 when the setting is absent.
    /// </summary>
    private readonly int _compositionDecimals;
    private readonly FormulaPushPullFrameworkCacheHelper _formulaPushPullFrameworkCacheHelper;
    /// <summary>
    /// Same shared state handed to the base constructor; its CompositionRows feed the material
    /// navigation grid.
    /// </summary>
    protected readonly IFormulaChangeCompositionSharedState ChangeCompositionSharedState;

    private int? _referenceExternalConstraintId;

    private List<BestmixFormulaMaterialConstraintType> _constraintTypes;
    protected List<BestmixFormulaMaterialConstraintType> ConstraintTypes
    {
        get => _constraintTypes;
        set
        {
            // Equals on lists compares references, so assigning a new list with identical content
            // still raises a change notification; the same holds for the other collection
            // properties below.
            if (Equals(_constraintTypes, value))
                return;

            _constraintTypes = value;
            OnPropertyChanged();
        }
    }

    private NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> _materialNavigationContext;
    public NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> MaterialNavigationContext
    {
        get => _materialNavigationContext;
        set
        {
            if (Equals(_materialNavigationContext, value))
                return;

            _materialNavigationContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// True only when rows are selected and the selected column is editable. The column must also
    /// not be the type, percent-of-batch, absolute ingoing weight, quantity or quantity unit
    /// column. The take-over amount column is excluded too, matched by its header token name rather
    /// than by a field key.
    /// </summary>
    private bool CanSetAllChangeCompositionProcessing =>
        ProcessingGridContext?.SelectedItems != null &&
        ProcessingGridContext.SelectedColumn != null &&
        ProcessingGridContext.SelectedColumn.IsEditable &&
        ProcessingGridContext.SelectedColumn.Key != FormulaCompositionGridFieldKey.Type &&
        ProcessingGridContext.SelectedColumn.Key != FormulaCompositionGridFieldKey.PercentBatch &&
        ProcessingGridContext.SelectedColumn.Key != FormulaCompositionGridFieldKey.IngoingWeightUnitAbs &&
        ProcessingGridContext.SelectedColumn.Key != FormulaCompositionGridFieldKey.Quantity &&
        ProcessingGridContext.SelectedColumn.Key != FormulaCompositionGridFieldKey.QuantityUnit &&
        ProcessingGridContext.SelectedColumn.HeaderTokenName != nameof(UILabel_TakeOverAmount);

    private bool _showEditMaterialConstrainsColumns;
    private bool ShowEditMaterialConstrainsColumns
    {
        get => _showEditMaterialConstrainsColumns;
        set
        {
            if (_showEditMaterialConstrainsColumns == value)
                return;

            _showEditMaterialConstrainsColumns = value;
            OnPropertyChanged();
        }
    }

    private bool _showTakeOverAmountColumn;
    private bool ShowTakeOverAmountColumn
    {
        get => _showTakeOverAmountColumn;
        set
        {
            if (_showTakeOverAmountColumn == value)
                return;

            _showTakeOverAmountColumn = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The setter is private, so only this class can flag a constraint change; a notification is
    /// raised only when the value actually flips.
    /// </summary>
    public bool ConstraintChanged
    {
        get => _constraintChanged;
        private set
        {
            if (_constraintChanged == value)
                return;

            _constraintChanged = value;
            OnPropertyChanged();
        }
    }

    public bool CompositionChanged
    {
        get => _compositionChanged;
        private set
        {
            if (_compositionChanged == value)
                return;

            _compositionChanged = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Replaced with a filter on the chosen recipe id whenever a row is selected in the recipe
    /// navigation grid.
    /// </summary>
    public NorrorelFilter<BatchProcessingChangeCompositionPerRecipeRow> RecipeFilter
    {
        get => _recipeFilter;
        set
        {
            if (Equals(_recipeFilter, value))
                return;

            _recipeFilter = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Replaced whenever a material is selected in the material navigation grid; the filter matches
    /// both material id and material type name.
    /// </summary>
    public NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow> MaterialFilter
    {
        get => _materialFilter;
        set
        {
            if (Equals(_materialFilter, value))
                return;

            _materialFilter = value;
            OnPropertyChanged();
        }
    }

    private List<BatchProcessingChangeCompositionPerMaterialRow> _materialProcessingRows = [];
    public List<BatchProcessingChangeCompositionPerMaterialRow> MaterialProcessingRows
    {
        get => _materialProcessingRows;
        set
        {
            if (Equals(_materialProcessingRows, value))
                return;

            _materialProcessingRows = value;
            OnPropertyChanged();
        }
    }

    private List<BatchProcessingChangeCompositionPerRecipeAndMaterialRow> _recipeAndMaterialProcessingRows = [];
    public List<BatchProcessingChangeCompositionPerRecipeAndMaterialRow> RecipeAndMaterialProcessingRows
    {
        get => _recipeAndMaterialProcessingRows;
        set
        {
            if (Equals(_recipeAndMaterialProcessingRows, value))
                return;

            _recipeAndMaterialProcessingRows = value;
            OnPropertyChanged();
        }
    }

    private List<ListRecipe> _recipes;
    public List<ListRecipe> Recipes
    {
        get => _recipes;
        set
        {
            if (Equals(_recipes, value))
                return;

            _recipes = value;
            OnPropertyChanged();
        }
    }

    private NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> _materials;
    public NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> Materials
    {
        get => _materials;
        set
        {
            if (Equals(_materials, value))
                return;

            _materials = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Created on first use by CreateRecipeNavigationGridContext and reused afterwards.
    /// </summary>
    private NorrorelGridContext<ListRecipe> _recipeNavigationContext;

    protected virtual bool NeedRefreshResult => false;

    /// <summary>
    /// Both return false here; derived classes override them to show the extra columns.
    /// </summary>
    public virtual bool AreCompositionColumnsVisible => false;
    public virtual bool AreNonPercentualColumnsVisible => false;

    /// <summary>
    /// Version and status columns follow the application settings; the status column shows if
    /// either recipe statuses or general statuses are enabled.
    /// </summary>
    public virtual bool ShowVersionColumnInByRecipeViews => _applicationSettings.UseRecipeVersions;
    public virtual bool ShowStatusColumnInbyRecipeViews => _applicationSettings.UseRecipeStatuses || _applicationSettings.UseStatuses;

    private HashSet<FormulaCompositionGridFieldKey> _editableGridColumns;
    protected readonly ApplicationSettings _applicationSettings;
    private readonly WorkingDataSet _wds;
    private IList<ListUnit> _weightUnitList;

    /// <summary>
    /// Maps recipe id to whether that recipe has push-pull data; cleared and refilled from the
    /// processing rows on every navigation grid rebuild.
    /// </summary>
    private readonly Dictionary<int, bool> _hasPushPullDataForRecipeDict = [];
    private bool _constraintChanged;
    private bool _compositionChanged;
    private NorrorelFilter<BatchProcessingChangeCompositionPerRecipeRow> _recipeFilter;
    private NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow> _materialFilter;
    /// <summary>
    /// Pending value update; OnFinish awaits it before doing anything else.
    /// </summary>
    protected Task _setValueTask;

    public ChangeCompositionProcessingViewModel(ConfigurationObjectIndex objectIndex,
        IFormulaChangeCompositionSharedState sharedState,
        NorrorelUserSettingKey processingUserSettingKey,
        bool showEditMaterialConstrainsColumns,
        bool showTakeOverAmountColumn = false)
        : base(sharedState)
    {
        ObjectIndex = objectIndex;
        ChangeCompositionSharedState = sharedState;
        ProcessingUserSettingKey = processingUserSettingKey;

        HasNavigationGrid = true;
        ShowCustomDropDown = true;

        _formulaPushPullFrameworkCacheHelper = new FormulaPushPullFrameworkCacheHelper(SharedBusinessServices);

        ShowEditMaterialConstrainsColumns = showEditMaterialConstrainsColumns;
        ShowTakeOverAmountColumn = showTakeOverAmountColumn;

        // The stored setting is JSON; when the key is missing the null result falls back to 4
        // decimals.
        _compositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
        _applicationSettings = new ApplicationSettings(ClientContext);
        _wds = new WorkingDataSet(ClientContext);
    }

    /// <summary>
    /// All three API function properties return the default value of NorrorelApiFunction in this
    /// class.
    /// </summary>
    protected override NorrorelApiFunction CalculateBatchProcessingRows => default;

    protected override NorrorelApiFunction ExecuteBatchProcessing => default;

    protected override NorrorelApiFunction SetBatchProcessingValue => default;

    public override async Task OnInitialized()
    {
        // Loaded ahead of base initialization; the filter keeps only units whose subtype is the
        // weight unit type.
        _weightUnitList = await ApiClient.GetListObjects<ListUnit>(ApiFilter.ForField(nameof(ListUnit.DomainSubTypeName), BestmixUnitType.WeightUnit.Name));

        await base.OnInitialized();
    }

    public override async Task<bool> OnFinish()
    {
        // Waits for a value update that may still be running before the finish checks.
        if (_setValueTask != null)
            await _setValueTask;

        // A reason is asked only when the audit trail both asks for reasons and tracks material
        // constraints; cancelling the dialog returns false and stops the finish.
        if (_applicationSettings.RecipeAuditTrailAskReasonForChange && _applicationSettings.RecipeAuditTrailMaterialConstraints)
        {
            var reasonForChangeViewModel = new ReasonForChangeViewModel(ReasonForChange);
            var dialogResult = await DialogProvider.ShowDialog(reasonForChangeViewModel, this);
            if (!dialogResult)
                return false;
        }

        return true;
    }

    public override INorrorelFormContext CreateCustomFieldViewContext()
    {
        // Each call resets the view to per-material before building the dropdown, so that view is
        // the starting selection.
        ViewOptionName = BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials.Name;

        var formContext = new NorrorelFormContext<BatchProcessingBaseViewModel<BatchProcessingChangeCompositionPerRecipeRow>>();
        // The dropdown binds to ViewOptionName and calls ViewChanged when the user picks another
        // view.
        formContext.AddFieldEnumLookup(UILabel_ViewPer, x => x.ViewOptionName, BatchProcessingRecipeChangeCompositionViewOptions.GetAll(), ViewChanged, Norrorel.Framework.Enums.DisplayWidth.W5);

        formContext.Entity = this;
        formContext.ShowLabels = true;
        formContext.LabelWidth = 100;

        return formContext;
    }

    /// <summary>
    /// Adds the five constraint columns to the given set, or to a new set when null, and returns
    /// that same set, so a derived class can pass its own set in or add to the result. Because it
    /// is a HashSet, adding a key already present changes nothing.
    /// </summary>
    protected virtual HashSet<FormulaCompositionGridFieldKey> GetEditableGridColumns(HashSet<FormulaCompositionGridFieldKey> columns = null)
    {
        columns ??= [];
        columns.Add(FormulaCompositionGridFieldKey.Use);
        columns.Add(FormulaCompositionGridFieldKey.Min);
        columns.Add(FormulaCompositionGridFieldKey.Max);
        columns.Add(FormulaCompositionGridFieldKey.LowerLimit);
        columns.Add(FormulaCompositionGridFieldKey.UpperLimit);

        return columns;
    }

    protected override INorrorelGridContext SetNavigationGridContext(bool refreshData)
    {
        HasNavigationGrid = true;

        // Clearing both lists makes the ??= in the create methods reload them from the
        // configuration and from the shared state.
        if (refreshData)
        {
            Recipes = null;
            Materials = null;
        }

        // DistinctBy keeps the first row for each recipe; without it Dictionary.Add would throw on
        // any repeated recipe id.
        _hasPushPullDataForRecipeDict.Clear();
        foreach (var row in BaseProcessingRows.DistinctBy(x => x.RecipeId))
        {
            _hasPushPullDataForRecipeDict.Add(row.RecipeId, row.Recipe.HasPushPullData);
        }

        // Example: ViewPerRecipe returns the recipe grid, ViewPerMaterials returns the material
        // grid, ViewPerRecipeAndMaterials turns the navigation grid off and returns null, and any
        // other name throws.
        if (ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipe.Name)
        {
            return CreateRecipeNavigationGridContext();
        }
        else if (ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials.Name)
        {
            return CreateMaterialNavigationGridContext();
        }
        else if (ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipeAndMaterials.Name)
        {
            HasNavigationGrid = false;

            return null;
        }

        throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
    }

    private NorrorelGridContext<ListRecipe> CreateRecipeNavigationGridContext()
    {
        // Loaded only while Recipes is null, so a refresh that cleared it triggers a new load.
        Recipes ??= Configuration.GetEntities<ListRecipe>(ObjectIndex);

        if (_recipeNavigationContext == null)
        {
            // The grid reads Recipes through a lambda, so a list loaded later is shown without
            // creating a new context.
            _recipeNavigationContext = CommonGridContexts.CreateEntityNavigationGridContext(() => Recipes);
            _recipeNavigationContext.SelectedItemChanged = (recipe) =>
            {
                // Selecting a recipe narrows the processing rows to that single recipe id.
                RecipeFilter = new NorrorelFilter<BatchProcessingChangeCompositionPerRecipeRow>(x => x.RecipeId, [recipe.Id]);
                return Task.CompletedTask;
            };
        }

        return _recipeNavigationContext;
    }

    public virtual INorrorelGridContext CreateMaterialNavigationGridContext()
    {
        // Taken from the shared state's composition rows when not already set.
        Materials ??= ChangeCompositionSharedState.CompositionRows;

        if (MaterialNavigationContext == null)
        {
            MaterialNavigationContext = new NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>();
            // Single star-width column showing the material display value, decorated by
            // CompositionCodeDecorator.
            MaterialNavigationContext.AddFieldLabel(UiLabel_Materials, x => x.Material.DisplayValue).WithDecorator<BatchProcessingChangeCompositionMaterialRow>(CompositionCodeDecorator).WithWidthInStars();

            MaterialNavigationContext.ShowGridLines = false;
            MaterialNavigationContext.ShowIndicator = false;
            MaterialNavigationContext.ShowAutoFilterRow = false;
            MaterialNavigationContext.AlternateRowColor = NorrorelColor.None;
            // Single selection, since each selection builds a filter for exactly one material.
            MaterialNavigationContext.IsMultiSelect = false;

            MaterialNavigationContext.ShowFooter = false;
            MaterialNavigationContext.ShowTotalOnFooter = false;

            MaterialNavigationContext.DynamicItems = () => Materials;

            MaterialNavigationContext.SelectedItemChanged = async (material) =>
            {
                var materialIdFilter = new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>(x => x.MaterialId, [material.MaterialId]);
                var materialTypeFilter = new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>(x => x.MaterialTypeName, [material.MaterialTypeName]);

                // Both conditions must hold, so if a material id appears under two material types,
                // only the rows of the selected type are shown.
                MaterialFilter = new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>(NorrorelBooleanOperator.And, materialIdFilter, materialTypeFilter);

                await Task.CompletedTask;
            };
        }

        return MaterialNavigationContext;
    }
}

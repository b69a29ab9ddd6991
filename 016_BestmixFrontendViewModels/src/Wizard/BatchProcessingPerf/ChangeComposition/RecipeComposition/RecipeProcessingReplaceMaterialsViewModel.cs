/*
 * Drives the batch-processing wizard page that replaces materials in a set of selected recipes and
 * shows the result per recipe, per material, or per recipe and material. OnInitialized loads the
 * weight units and builds the view-option form and the recipe and material navigation grids.
 * OnActivated rebuilds the page only when the shared state reports pending changes. It then takes
 * the recipes, composition rows and chosen action from that state, optionally gives the recipes
 * the next version number, and builds the rows and the three per-view grids before clearing the
 * flag. Changing the action re-raises the dependent column-visibility properties. Choosing a view
 * in the option form runs ViewChanged, which preselects the first navigation item.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RecipeComposition;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Recipe;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RecipeComposition;

public partial class RecipeProcessingReplaceMaterialsViewModel : WizardPageViewModelBase,
    Norrorel.Framework.Frontend.Classes.Wizard.IWizardFinisher, ICanSave
{
    /// <summary>
    /// Captured once in the constructor from the function permissions, so the value stays fixed for
    /// the lifetime of this page.
    /// </summary>
    private readonly bool _hasFunctionManageLowerAndUpperLimits;
    /// <summary>
    /// Maps each selected recipe id to its HasPushPullData flag. It is cleared and refilled by
    /// RefreshPushPullDataDict whenever the selection is rebuilt on activation.
    /// </summary>
    private readonly Dictionary<int, bool> _hasPushPullDataByRecipeId = new();
    /// <summary>
    /// Number of decimals used for composition values, taken from the user setting in the
    /// constructor, or 4 when the setting is absent.
    /// </summary>
    private readonly int _compositionDecimals;
    /// <summary>
    /// State shared with the earlier wizard pages. Its HasPendingChanges flag tells OnActivated
    /// whether the recipes, rows and action must be reloaded.
    /// </summary>
    private readonly IFormulaChangeCompositionSharedState _sharedState;
    private readonly BatchProcessingRecipeReplaceCompositionHelper _replaceCompositionHelper;
    private readonly ApplicationSettings _applicationSettings;
    private readonly WorkingDataSet _wds;
    /// <summary>
    /// Filled in OnInitialized with only the units whose DomainSubTypeName is the weight-unit type.
    /// </summary>
    private IList<ListUnit> _weightUnitList;
    /// <summary>
    /// Starts as a fresh empty instance assigned in the constructor.
    /// </summary>
    private AuditTrailReasonForChange _reasonForChange;

    private AuditTrailReasonForChange ReasonForChange
    {
        get => _reasonForChange;
        set
        {
            // Skips the notification when the same value is assigned again. The other properties
            // keep the same guard, comparing with Equals, with == for booleans, or ordinally for
            // the view option name.
            if (Equals(_reasonForChange, value))
            {
                return;
            }

            _reasonForChange = value;
            OnPropertyChanged(nameof(ReasonForChange));
        }
    }

    private Norrorel.Framework.UserSettings.Controls.IControlUserSetting _recipeNavigationGridUserSetting;

    public Norrorel.Framework.UserSettings.Controls.IControlUserSetting RecipeNavigationGridUserSetting
    {
        get => _recipeNavigationGridUserSetting;
        set
        {
            if (Equals(_recipeNavigationGridUserSetting, value))
            {
                return;
            }

            _recipeNavigationGridUserSetting = value;
            OnPropertyChanged(nameof(RecipeNavigationGridUserSetting));
        }
    }


    private NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> _materialNavigationContext;

    public NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> MaterialNavigationContext
    {
        get => _materialNavigationContext;
        set
        {
            if (Equals(_materialNavigationContext, value))
            {
                return;
            }

            _materialNavigationContext = value;
            OnPropertyChanged(nameof(MaterialNavigationContext));
        }
    }

    private NorrorelGridContext<ListRecipe> _recipeNavigationContext;

    public NorrorelGridContext<ListRecipe> RecipeNavigationContext
    {
        get => _recipeNavigationContext;
        set
        {
            if (Equals(_recipeNavigationContext, value))
            {
                return;
            }

            _recipeNavigationContext = value;
            OnPropertyChanged(nameof(RecipeNavigationContext));
        }
    }


    private bool _viewPerRecipe;

    /// <summary>
    /// OnActivated and ViewChanged read this flag to decide whether to preselect the first recipe
    /// in the navigation grid.
    /// </summary>
    public bool ViewPerRecipe
    {
        get => _viewPerRecipe;
        set
        {
            if (_viewPerRecipe == value)
            {
                return;
            }

            _viewPerRecipe = value;
            OnPropertyChanged(nameof(ViewPerRecipe));
        }
    }

    private bool _viewPerMaterial;

    /// <summary>
    /// When true, OnActivated and ViewChanged preselect the first material in the navigation grid.
    /// </summary>
    public bool ViewPerMaterial
    {
        get => _viewPerMaterial;
        set
        {
            if (_viewPerMaterial == value)
            {
                return;
            }

            _viewPerMaterial = value;
            OnPropertyChanged(nameof(ViewPerMaterial));
        }
    }

    private bool _viewPerRecipeAndMaterial;

    public bool ViewPerRecipeAndMaterial
    {
        get => _viewPerRecipeAndMaterial;
        set
        {
            if (_viewPerRecipeAndMaterial == value)
            {
                return;
            }

            _viewPerRecipeAndMaterial = value;
            OnPropertyChanged(nameof(ViewPerRecipeAndMaterial));
        }
    }

    private INorrorelGridContext _viewPerRecipeGridContext;

    public INorrorelGridContext ViewPerRecipeGridContext
    {
        get => _viewPerRecipeGridContext;
        set
        {
            if (Equals(_viewPerRecipeGridContext, value))
            {
                return;
            }

            _viewPerRecipeGridContext = value;
            // CanSetAllViewPerRecipe is computed from this context, so its change is announced
            // whenever the context reference is replaced.
            OnPropertyChanged(nameof(CanSetAllViewPerRecipe));
            OnPropertyChanged(nameof(ViewPerRecipeGridContext));
        }
    }

    /// <summary>
    /// True only when the grid has a selection list, a selected column, and that column is editable
    /// and is not the Type column. For example, selecting the editable Type column still disables
    /// set-all.
    /// </summary>
    public bool CanSetAllViewPerRecipe => ViewPerRecipeGridContext?.SelectedItems != null
                                          && ViewPerRecipeGridContext.SelectedColumn != null
                                          && ViewPerRecipeGridContext.SelectedColumn.IsEditable &&
                                          ViewPerRecipeGridContext.SelectedColumn.Key !=
                                          Domain.NorrorelEnums.GridFieldKeys.FormulaCompositionGridFieldKey.Type;

    private INorrorelGridContext _viewPerMaterialGridContext;


    public INorrorelGridContext ViewPerMaterialGridContext
    {
        get => _viewPerMaterialGridContext;
        set
        {
            if (Equals(_viewPerMaterialGridContext, value))
            {
                return;
            }

            _viewPerMaterialGridContext = value;
            // Announces the derived set-all flag because it is read from this context.
            OnPropertyChanged(nameof(CanSetAllViewPerMaterial));
            OnPropertyChanged(nameof(ViewPerMaterialGridContext));
        }
    }

    /// <summary>
    /// Same test as the per-recipe flag, applied to the per-material grid: it needs a selection
    /// list and an editable selected column other than Type.
    /// </summary>
    public bool CanSetAllViewPerMaterial => ViewPerMaterialGridContext?.SelectedItems != null
                                            && ViewPerMaterialGridContext.SelectedColumn != null
                                            && ViewPerMaterialGridContext.SelectedColumn.IsEditable &&
                                            ViewPerMaterialGridContext.SelectedColumn.Key != Domain.NorrorelEnums
                                                .GridFieldKeys.FormulaCompositionGridFieldKey.Type;

    private INorrorelGridContext _viewPerRecipeAndMaterialGridContext;

    public INorrorelGridContext ViewPerRecipeAndMaterialGridContext
    {
        get => _viewPerRecipeAndMaterialGridContext;
        set
        {
            if (Equals(_viewPerRecipeAndMaterialGridContext, value))
            {
                return;
            }

            _viewPerRecipeAndMaterialGridContext = value;
            OnPropertyChanged(nameof(CanSetAllViewPerRecipeAndMaterial));
            OnPropertyChanged(nameof(ViewPerRecipeAndMaterialGridContext));
        }
    }

    /// <summary>
    /// Same rule for the combined grid; any null step in the chain makes the result false.
    /// </summary>
    public bool CanSetAllViewPerRecipeAndMaterial => ViewPerRecipeAndMaterialGridContext?.SelectedItems != null
                                                     && ViewPerRecipeAndMaterialGridContext.SelectedColumn != null &&
                                                     ViewPerRecipeAndMaterialGridContext.SelectedColumn.IsEditable &&
                                                     ViewPerRecipeAndMaterialGridContext.SelectedColumn.Key !=
                                                     Domain.NorrorelEnums.GridFieldKeys.FormulaCompositionGridFieldKey
                                                         .Type;


    private NorrorelFilter<BatchProcessingRecipeChangeCompositionPerRecipeRow> _viewPerRecipeFilter;


    public NorrorelFilter<BatchProcessingRecipeChangeCompositionPerRecipeRow> ViewPerRecipeFilter
    {
        get => _viewPerRecipeFilter;
        set
        {
            if (Equals(_viewPerRecipeFilter, value))
            {
                return;
            }

            _viewPerRecipeFilter = value;
            OnPropertyChanged(nameof(ViewPerRecipeFilter));
        }
    }

    private NorrorelFilter<BatchProcessingRecipeChangeCompositionPerMaterialRow> _viewPerMaterialFilter;

    public NorrorelFilter<BatchProcessingRecipeChangeCompositionPerMaterialRow> ViewPerMaterialFilter
    {
        get => _viewPerMaterialFilter;
        set
        {
            if (Equals(_viewPerMaterialFilter, value))
            {
                return;
            }

            _viewPerMaterialFilter = value;
            OnPropertyChanged(nameof(ViewPerMaterialFilter));
        }
    }

    /// <summary>
    /// List&lt;T&gt; compares by reference, so mutating this list in place raises no notification;
    /// only assigning a different list does.
    /// </summary>
    private List<BatchProcessingRecipeChangeCompositionPerMaterialRow> _viewPerMaterialRows = [];

    public List<BatchProcessingRecipeChangeCompositionPerMaterialRow> ViewPerMaterialRows
    {
        get => _viewPerMaterialRows;
        set
        {
            if (Equals(_viewPerMaterialRows, value))
            {
                return;
            }

            _viewPerMaterialRows = value;
            OnPropertyChanged(nameof(ViewPerMaterialRows));
        }
    }

    private List<BatchProcessingRecipeChangeCompositionPerRecipeRow> _viewPerRecipeRows = [];

    public List<BatchProcessingRecipeChangeCompositionPerRecipeRow> ViewPerRecipeRows
    {
        get => _viewPerRecipeRows;
        set
        {
            if (Equals(_viewPerRecipeRows, value))
            {
                return;
            }

            _viewPerRecipeRows = value;
            OnPropertyChanged(nameof(ViewPerRecipeRows));
        }
    }

    private List<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow> _viewPerRecipeAndMaterialRows = [];

    public List<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow> ViewPerRecipeAndMaterialRows
    {
        get => _viewPerRecipeAndMaterialRows;
        set
        {
            if (Equals(_viewPerRecipeAndMaterialRows, value))
            {
                return;
            }

            _viewPerRecipeAndMaterialRows = value;
            OnPropertyChanged(nameof(ViewPerRecipeAndMaterialRows));
        }
    }


    private string _viewOptionName;

    public string ViewOptionName
    {
        get => _viewOptionName;
        set
        {
            // Uses an ordinal comparison, so names that differ only in letter case count as a
            // change.
            if (string.Equals(_viewOptionName, value, System.StringComparison.Ordinal))
            {
                return;
            }

            _viewOptionName = value;
            OnPropertyChanged(nameof(ViewOptionName));
        }
    }

    private INorrorelFormContext _optionViewContext;

    public INorrorelFormContext OptionViewContext
    {
        get => _optionViewContext;
        set
        {
            if (Equals(_optionViewContext, value))
            {
                return;
            }

            _optionViewContext = value;
            OnPropertyChanged(nameof(OptionViewContext));
        }
    }

    /// <summary>
    /// When ReplaceToNewVersion is set in the shared state, this holds version-bumped copies rather
    /// than the shared-state entries themselves.
    /// </summary>
    private List<ListRecipe> _selectedRecipes = [];

    public List<ListRecipe> SelectedRecipes
    {
        get => _selectedRecipes;
        set
        {
            if (Equals(_selectedRecipes, value))
            {
                return;
            }

            _selectedRecipes = value;
            OnPropertyChanged(nameof(SelectedRecipes));
        }
    }


    /// <summary>
    /// Built from the shared composition rows in the same order, one id per row, duplicates
    /// included.
    /// </summary>
    private List<NorrorelTypedId> _selectedMaterialTypedIds = [];

    public List<NorrorelTypedId> SelectedMaterialTypedIds
    {
        get => _selectedMaterialTypedIds;
        set
        {
            if (Equals(_selectedMaterialTypedIds, value))
            {
                return;
            }

            _selectedMaterialTypedIds = value;
            OnPropertyChanged(nameof(SelectedMaterialTypedIds));
        }
    }

    /// <summary>
    /// Assigned the shared state's CompositionRows collection itself, so both sides see the same
    /// instance.
    /// </summary>
    private NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> _selectedMaterials;

    public NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> SelectedMaterials
    {
        get => _selectedMaterials;
        set
        {
            if (Equals(_selectedMaterials, value))
            {
                return;
            }

            _selectedMaterials = value;
            OnPropertyChanged(nameof(SelectedMaterials));
        }
    }

    /// <summary>
    /// Defaults to ReplaceWithoutAmount, which hides every composition, non-percentual and quantity
    /// column until another action is chosen.
    /// </summary>
    private BestmixBatchProcessingReplaceMaterialsActions _compositionAdjustmentAction =
        BestmixBatchProcessingReplaceMaterialsActions.ReplaceWithoutAmount;

    public BestmixBatchProcessingReplaceMaterialsActions CompositionAdjustmentAction
    {
        get => _compositionAdjustmentAction;
        set
        {
            if (Equals(_compositionAdjustmentAction, value))
            {
                return;
            }

            _compositionAdjustmentAction = value;
            // The three visibility properties are derived from the action, so each is re-raised
            // before the action itself.
            OnPropertyChanged(nameof(AreCompositionColumnsVisible));
            OnPropertyChanged(nameof(AreNonPercentualColumnsVisible));
            OnPropertyChanged(nameof(AreQuantityColumnsVisible));
            OnPropertyChanged(nameof(CompositionAdjustmentAction));
        }
    }

    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;

    public NorrorelTranslateToken FinishButtonText => Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Button_Save;

    /// <summary>
    /// Keeps the wizard from finishing straight from this page.
    /// </summary>
    public bool FinishFast => false;

    /// <summary>
    /// The page always reports that it can save, with no condition checked here.
    /// </summary>
    public bool CanSave => true;

    /// <summary>
    /// The visibility flags form a cascade. ReplaceWithoutAmount gives false for all three flags.
    /// ReplaceOnTopBatchWeightIsAdjusted shows only the composition columns. TakeOverAmount shows
    /// composition and non-percentual columns but not quantity columns. Any other action shows all
    /// three.
    /// </summary>
    public bool AreCompositionColumnsVisible => !Equals(CompositionAdjustmentAction,
        BestmixBatchProcessingReplaceMaterialsActions.ReplaceWithoutAmount);

    /// <summary>
    /// Requires the composition columns to be visible first, then excludes the on-top action where
    /// batch weight is adjusted.
    /// </summary>
    public bool AreNonPercentualColumnsVisible => AreCompositionColumnsVisible &&
                                                  !Equals(CompositionAdjustmentAction,
                                                      BestmixBatchProcessingReplaceMaterialsActions
                                                          .ReplaceOnTopBatchWeightIsAdjusted);

    /// <summary>
    /// Builds on the non-percentual flag and additionally hides the quantity columns for
    /// TakeOverAmount.
    /// </summary>
    public bool AreQuantityColumnsVisible => AreNonPercentualColumnsVisible && !Equals(CompositionAdjustmentAction,
        BestmixBatchProcessingReplaceMaterialsActions.TakeOverAmount);

    /// <summary>
    /// The status column appears if either the recipe-status setting or the general status setting
    /// is enabled.
    /// </summary>
    public bool ShowStatusColumnInbyRecipeViews => _applicationSettings.UseRecipeStatuses ||
                                                   _applicationSettings.UseStatuses;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

    public RecipeProcessingReplaceMaterialsViewModel(IFormulaChangeCompositionSharedState sharedState,
        BatchProcessingRecipeReplaceCompositionHelper replaceCompositionHelper)
    {
        _sharedState = sharedState;
        _replaceCompositionHelper = replaceCompositionHelper;
        // Checks the permission to manage lower and upper limits once, at construction.
        _hasFunctionManageLowerAndUpperLimits = Permissions.HasFunctionPermission(BestmixFunctionPermission
            .RecipeFunction_ManageLowerAndUpperLimits);
        _applicationSettings = new ApplicationSettings(this.ClientContext);
        _wds = new WorkingDataSet(this.ClientContext);

        // Reads the composition-decimals user setting by its key name. A null value means the user
        // never stored one.
        var decimalsSetting = UserSettingsService.Data.GetValueForKey(Bestmix.Domain.NorrorelEnums.UserSettingKey
            .UserSettingsRecipe_CompositionDecimals.Name);

        // A missing setting falls back to 4; otherwise the stored JSON is read as an int, so a
        // stored 2 yields 2 decimals.
        _compositionDecimals = decimalsSetting == null
            ? 4
            : decimalsSetting.FromJson<int>();

        Header = BestmixToken.UILabel_Processing;

        // Builds the grid user-setting key from the recipe domain type name, which is passed for
        // both arguments.
        RecipeNavigationGridUserSetting =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                .GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Recipe.Name,
                    BestmixDomainType.Recipe.Name));

        ReasonForChange = new AuditTrailReasonForChange();
    }

    public override async Task OnInitialized()
    {
        // The base initialization is awaited first so the client services are ready before the
        // unit list is fetched.
        await base.OnInitialized();
        // The weight units are loaded before the contexts are created, so they are available to
        // anything built from them.
        _weightUnitList = await ApiClient.GetListObjects<ListUnit>(Norrorel.Framework.Core.ApiFilter.ForField(nameof(ListUnit.DomainSubTypeName), BestmixUnitType.WeightUnit.Name));

        // CreateOptionViewContext also sets the initial view, so it runs before the navigation
        // grids are created.
        CreateOptionViewContext();
        CreateRecipeNavigationGridContext();
        CreateMaterialNavigationGridContext();
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();

        // Without pending changes the existing rows and grids are kept, and only the first-item
        // preselection below runs.
        if (this._sharedState.HasPendingChanges)
        {
            List<ListRecipe> selectedListRecipes = this._sharedState.Configuration.GetEntities<ListRecipe>();

            if (this._sharedState.ReplaceToNewVersion)
            {
                // Fetches the latest version id for each selected recipe in a single call.
                var lastRecipeVersionByRecipeId = await RecipeVersionHelper.GetLastRecipeVersionIdByRecipeId(selectedListRecipes.Select(x => x.Id).ToList(), SharedBusinessServices);
                this.SelectedRecipes = selectedListRecipes.Select(listRecipe =>
                {
                    // The version is set on the result of NorrorelCloner.Clone rather than on the
                    // list entry itself.
                    var versionedRecipe = NorrorelCloner.Clone(listRecipe);
                    // The next version is the latest plus one; for example, a recipe whose last
                    // version is 3 is shown as version 4.
                    versionedRecipe.Version = lastRecipeVersionByRecipeId[listRecipe.Id] + 1;
                    return versionedRecipe;
                }).ToList();
            }
            else
            {
                this.SelectedRecipes = selectedListRecipes;
            }

            this.SelectedMaterials = _sharedState.CompositionRows;
            this.SelectedMaterialTypedIds = _sharedState.CompositionRows.Select(x => x.MaterialTypedId).ToList();
            // Converts the action name stored in the shared state back to the enumeration value,
            // which also re-raises the visibility flags.
            this.CompositionAdjustmentAction =
                BestmixBatchProcessingReplaceMaterialsActions.GetByName(_sharedState.ActionName);
            // Awaited before the three view grid contexts are created, so the row lists are filled
            // when the contexts are built.
            await GetBatchProcessingRows();

            CreateViewPerRecipeGridContext();
            CreateViewPerMaterialGridContext();
            CreateViewPerRecipeAndMaterialGridContext();

            // Runs after SelectedRecipes is assigned, so the map matches the recipes currently
            // shown.
            RefreshPushPullDataDict();
            // Cleared only after every step succeeds. If an earlier await throws, the flag stays
            // set and the next activation rebuilds again.
            _sharedState.HasPendingChanges = false;
        }

        // Runs on every activation, including ones that skipped the rebuild, so returning to the
        // page reselects the first item.
        if (ViewPerRecipe)
        {
            PreSelectFirstRecipeInNavigation();
        }

        if (ViewPerMaterial)
        {
            PreSelectFirstMaterialInNavigation();
        }
    }

    private void RefreshPushPullDataDict()
    {
        // Clearing first drops entries for recipes that are no longer selected.
        _hasPushPullDataByRecipeId.Clear();

        // DistinctBy keeps one entry per id because Dictionary.Add throws on a duplicate key. If
        // two entries share id 7, the first one's flag is kept.
        foreach (var recipe in SelectedRecipes.DistinctBy(x => x.Id))
        {
            _hasPushPullDataByRecipeId.Add(recipe.Id, recipe.HasPushPullData);
        }
    }

    private void CreateOptionViewContext()
    {
        // Sets the per-material view as the starting view before the form exists, so the form
        // opens showing that option.
        SetView(Domain.NorrorelEnums.ViewOptions.BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials
            .Name);

        // Created without an entity and bound to this view model once the field is added. The
        // lookup edits ViewOptionName and calls ViewChanged when the value changes.
        var formContext = new NorrorelFormContext<RecipeProcessingReplaceMaterialsViewModel>(null);
        formContext.AddFieldEnumLookup(BestmixToken.UILabel_ViewPer,
            x => x.ViewOptionName,
            Domain.NorrorelEnums.ViewOptions.BatchProcessingRecipeChangeCompositionViewOptions.GetAll(),
            ViewChanged,
            DisplayWidth.Width150,
            false);
        // The view model itself is the form entity, so the lookup reads and writes ViewOptionName
        // directly.
        formContext.Entity = this;
        formContext.LabelWidth = 100;

        OptionViewContext = formContext;
    }

    /// <summary>
    /// Called by the view-option lookup with the chosen name. It applies the view and then
    /// preselects the first item of the navigation grid for that view.
    /// </summary>
    private Task ViewChanged(string viewOptionName)
    {
        SetView(viewOptionName);

        if (ViewPerRecipe)
        {
            PreSelectFirstRecipeInNavigation();
        }

        if (ViewPerMaterial)
        {
            PreSelectFirstMaterialInNavigation();
        }

        // All the work is synchronous, so a completed task satisfies the lookup's asynchronous
        // callback.
        return Task.CompletedTask;
    }
}

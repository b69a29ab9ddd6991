/*
 * Lets the user edit consolidated material constraints (minimum, maximum, lower and upper limits,
 * constraint type) for many recipes at once, in three views: per recipe, per material, or per
 * recipe and material. The base class supplies BaseProcessingRows, and SetProcessingGridContext
 * derives a per-material list and a per-recipe-and-material list from them. Selecting a row in a
 * navigation grid sets a filter, which the processing grid reads lazily. Cell edits and the Set
 * All menu send an argument to SetValueBatchProcessing and then copy the changed field from the
 * matching base row into both derived lists. OnFinish waits for the last pending cell edit and may
 * then ask for a reason for change.
 */
#nullable enable
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.ViewOptions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Jaldatia.Shared.Environment;
using Newtonsoft.Json;
using System.Linq;
using System.Runtime.CompilerServices;
using Norrorel.Framework.Frontend.Attributes;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

[UseViewFrom(typeof(BatchProcessingBaseViewModel<>))]
public class ChangeConsolidatedCompositionProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingChangeConsolidatedCompositionPerRecipeRow>
{
    /// <summary>
    /// Created once in the constructor and passed to every per-cell framework constraint lookup, so
    /// each edit goes through the same cache helper.
    /// </summary>
    private readonly FormulaPushPullFrameworkCacheHelper _formulaPushPullFrameworkCacheHelper;
    /// <summary>
    /// Maps recipe id to that recipe's push-pull flag. It is rebuilt on each
    /// SetNavigationGridContext call and handed to every grid builder. Keys stay unique because the
    /// rows are de-duplicated by RecipeId before Add, which would otherwise throw.
    /// </summary>
    private readonly Dictionary<int, bool> _hasPushPullDataForRecipeDict = [];
    /// <summary>
    /// Number of decimals shown in composition cells, read once from user settings in the
    /// constructor and passed to each grid builder.
    /// </summary>
    private readonly int _compositionDecimals;

    /// <summary>
    /// Built the first time the per-recipe view needs it and reused afterwards. Its item source is
    /// a lambda over Recipes, so setting Recipes to null and reloading it changes the list without
    /// rebuilding the grid.
    /// </summary>
    private NorrorelGridContext<ListRecipe>? _recipeNavigationContext;
    /// <summary>
    /// Supplies ConsolidatedCompositionRows for the material navigation list. It also holds the
    /// FormulaTranslatedEnumHelper that GetTranslatedMaterialConstraintTypes replaces and whose
    /// Token is stamped onto every row.
    /// </summary>
    protected readonly IFormulaChangeCompositionSharedState ChangeCompositionSharedState;
    /// <summary>
    /// Read for the audit-trail flags in OnFinish and for UseRecipeVersions on
    /// per-recipe-and-material rows, and passed to the per-material grid builder.
    /// </summary>
    protected readonly ApplicationSettings _applicationSettings;
    #region Properties

    /// <summary>
    /// Holds the most recent cell-edit task so that OnFinish can await it. Each new edit replaces
    /// it, so only the latest edit is tracked.
    /// </summary>
    protected Task? _setValueTask;

    /// <summary>
    /// Filled on the first SetProcessingGridContext call and kept afterwards. All three grid
    /// builders receive it for the constraint type column.
    /// </summary>
    private List<BestmixFormulaConsolidatedMaterialConstraintType>? _constraintTypes;

    private List<BestmixFormulaConsolidatedMaterialConstraintType>? ConstraintTypes
    {
        get => _constraintTypes;
        set
        {
            if (Equals(_constraintTypes, value))
            {
                return;
            }

            _constraintTypes = value;
            OnPropertyChanged(nameof(ConstraintTypes));
        }
    }

    /// <summary>
    /// Set once from the constructor argument and passed to every grid builder to control the
    /// constraint edit columns.
    /// </summary>
    private bool _showEditMaterialConstrainsColumns;

    /// <summary>
    /// Set All is enabled only when all of these hold: the grid has a selection, a column is
    /// selected and editable, and that column is neither the Type column nor the take-over-amount
    /// column. SetAllFormulaMaterialValues depends on these checks because its column switch throws
    /// for any other key.
    /// </summary>
    private bool CanSetAllChangeCompositionProcessing => ProcessingGridContext?.SelectedItems != null &&
                                                        ProcessingGridContext.SelectedColumn != null && ProcessingGridContext.SelectedColumn.IsEditable &&
                                                        ProcessingGridContext.SelectedColumn.Key !=  GridFieldKeys.FormulaCompositionGridFieldKey.Type &&
                                                        ProcessingGridContext.SelectedColumn.HeaderTokenName != nameof(BestmixToken.UILabel_TakeOverAmount);

    private bool ShowEditMaterialConstrainsColumns
    {
        get => _showEditMaterialConstrainsColumns;
        set
        {
            if (_showEditMaterialConstrainsColumns == value)
            {
                return;
            }

            _showEditMaterialConstrainsColumns = value;
            OnPropertyChanged(nameof(ShowEditMaterialConstrainsColumns));
        }
    }

    private bool _constraintChanged;

    /// <summary>
    /// Every edit path sets this to true. The setter is private and no code in the class sets it
    /// back to false.
    /// </summary>
    public bool ConstraintChanged
    {
        get => _constraintChanged;
        private set
        {
            if (_constraintChanged == value)
            {
                return;
            }

            _constraintChanged = value;
            OnPropertyChanged(nameof(ConstraintChanged));
        }
    }

    private NorrorelGridContext<BatchProcessingChangeConsolidatedCompositionMaterialRow>? _materialNavigationContext;

    /// <summary>
    /// Created once by CreateMaterialNavigationGridContext and then reused. Its selection handler
    /// sets MaterialFilter.
    /// </summary>
    public NorrorelGridContext<BatchProcessingChangeConsolidatedCompositionMaterialRow>? MaterialNavigationContext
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

    private NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerRecipeRow>? _recipeFilter;

    /// <summary>
    /// Set when a recipe is selected in the navigation grid. The per-recipe grid reads it on demand
    /// through DynamicFixedFilter, so each new selection narrows that grid to the chosen recipe's
    /// rows.
    /// </summary>
    public NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerRecipeRow>? RecipeFilter
    {
        get => _recipeFilter;
        set
        {
            if (Equals(_recipeFilter, value))
            {
                return;
            }

            _recipeFilter = value;
            OnPropertyChanged(nameof(RecipeFilter));
        }
    }

    private NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerMaterialRow>? _materialFilter;

    /// <summary>
    /// Set when a material is selected in the navigation grid and read on demand by the
    /// per-material grid. Rows must match both the material id and the material type name.
    /// </summary>
    public NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerMaterialRow>? MaterialFilter
    {
        get => _materialFilter;
        set
        {
            if (Equals(_materialFilter, value))
            {
                return;
            }

            _materialFilter = value;
            OnPropertyChanged(nameof(MaterialFilter));
        }
    }

    private List<BatchProcessingChangeConsolidatedCompositionPerMaterialRow> _materialProcessingRows = [];

    /// <summary>
    /// One row per base row, built by CalculateMaterialProcessingRows only while the list is empty.
    /// A refresh clears it so it is rebuilt, and edits refresh its changed fields through
    /// UpdateMaterialProcessingRows.
    /// </summary>
    public List<BatchProcessingChangeConsolidatedCompositionPerMaterialRow> MaterialProcessingRows
    {
        get => _materialProcessingRows;
        set
        {
            if (Equals(_materialProcessingRows, value))
            {
                return;
            }

            _materialProcessingRows = value;
            OnPropertyChanged(nameof(MaterialProcessingRows));
        }
    }

    private List<BatchProcessingChangeConsolidatedCompositionPerRecipeAndMaterialRow> _recipeAndMaterialProcessingRows = [];

    /// <summary>
    /// Mirrors the base rows for the per-recipe-and-material view and also carries the
    /// recipe-version flag. It is built only while empty, cleared on refresh, and kept current by
    /// UpdateRecipeAndMaterialProcessingRows.
    /// </summary>
    public List<BatchProcessingChangeConsolidatedCompositionPerRecipeAndMaterialRow> RecipeAndMaterialProcessingRows
    {
        get => _recipeAndMaterialProcessingRows;
        set
        {
            if (Equals(_recipeAndMaterialProcessingRows, value))
            {
                return;
            }

            _recipeAndMaterialProcessingRows = value;
            OnPropertyChanged(nameof(RecipeAndMaterialProcessingRows));
        }
    }

    private List<ListRecipe>? _recipes;

    /// <summary>
    /// Loaded from configuration on first use by the recipe navigation grid. A refresh sets it to
    /// null so the next build reloads it.
    /// </summary>
    public List<ListRecipe>? Recipes
    {
        get => _recipes;
        set
        {
            if (Equals(_recipes, value))
            {
                return;
            }

            _recipes = value;
            OnPropertyChanged(nameof(Recipes));
        }
    }

    private NorrorelObservableCollection<BatchProcessingChangeConsolidatedCompositionMaterialRow>? _materials;

    /// <summary>
    /// Taken from the shared state's consolidated rows when null. A refresh sets it to null so the
    /// next build picks up the current shared rows.
    /// </summary>
    public NorrorelObservableCollection<BatchProcessingChangeConsolidatedCompositionMaterialRow>? Materials
    {
        get => _materials;
        set
        {
            if (Equals(_materials, value))
            {
                return;
            }

            _materials = value;
            OnPropertyChanged(nameof(Materials));
        }
    }
    #endregion

    #region Constructors

    /// <summary>
    /// Stores the shared state and the settings and reads the decimals preference. The navigation
    /// grid starts enabled; SetNavigationGridContext turns it off for the combined view.
    /// </summary>
    public ChangeConsolidatedCompositionProcessingViewModel(IFormulaChangeCompositionSharedState sharedState,
                                                            NorrorelUserSettingKey processingUserSettingKey,
                                                            bool showEditMaterialConstrainsColumns)
        : base(sharedState)
    {
        _applicationSettings = new ApplicationSettings(ClientContext);

        _formulaPushPullFrameworkCacheHelper = new FormulaPushPullFrameworkCacheHelper(SharedBusinessServices);

        // When the setting is missing, the null result falls back to 4. A stored JSON value of 2
        // gives 2 decimals.
        _compositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;

        ChangeCompositionSharedState = sharedState;

        ProcessingUserSettingKey = processingUserSettingKey;
        ShowEditMaterialConstrainsColumns = showEditMaterialConstrainsColumns;

        HasNavigationGrid = true;
        ShowCustomDropDown = true;
    }
    #endregion

    #region properties
    protected override NorrorelApiFunction CalculateBatchProcessingRows { get; }

    protected override NorrorelApiFunction ExecuteBatchProcessing { get; }

    protected override NorrorelApiFunction SetBatchProcessingValue { get; }
    #endregion

    /// <summary>
    /// Waits for any cell edit still being written. The reason-for-change dialog appears only when
    /// both audit-trail settings are on. Cancelling that dialog returns false; otherwise the method
    /// returns true.
    /// </summary>
    public override async Task<bool> OnFinish()
    {
        if (_setValueTask is not null)
        {
            await _setValueTask;
        }

        if (_applicationSettings.RecipeAuditTrailAskReasonForChange &&
            _applicationSettings.RecipeAuditTrailMaterialConstraints)
        {
            var reasonForChangeDialog = new ReasonForChangeViewModel(ReasonForChange);
            if (!await DialogProvider.ShowDialog(reasonForChangeDialog, this))
            {
                return false;
            }
        }

        return true;
    }

    #region Processing overrides

    /// <summary>
    /// Resets the view option to per-materials each time this form is built. It then binds a lookup
    /// of all view options to ViewOptionName and passes ViewChanged as its change callback.
    /// </summary>
    public override INorrorelFormContext CreateCustomFieldViewContext()
    {
        ViewOptionName = BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials.Name;

        NorrorelFormContext<BatchProcessingBaseViewModel<BatchProcessingChangeConsolidatedCompositionPerRecipeRow>> formContext = new();

        formContext.AddFieldEnumLookup<BatchProcessingBaseViewModel<BatchProcessingChangeConsolidatedCompositionPerRecipeRow>,
                                       BatchProcessingRecipeChangeCompositionViewOptions>(BestmixToken.UILabel_ViewPer,
                                                                                          x => x.ViewOptionName,
                                                                                          BatchProcessingRecipeChangeCompositionViewOptions.GetAll(),
                                                                                          ViewChanged,
                                                                                          DisplayWidth.w150,
                                                                                          false);

        formContext.Entity = this;
        formContext.ShowLabels = true;
        formContext.LabelWidth = 100;

        return formContext;
    }

    /// <summary>
    /// Returns the navigation grid for the current view option, or null for the combined view,
    /// which also turns HasNavigationGrid off. With refreshData, both lists are set to null so the
    /// grid builders reload them. Any other view option name throws.
    /// </summary>
    protected override INorrorelGridContext? SetNavigationGridContext(bool refreshData)
    {
        HasNavigationGrid = true;

        if (refreshData)
        {
            Recipes = null;
            Materials = null;
        }

        _hasPushPullDataForRecipeDict.Clear();
        // DistinctBy keeps the first row of each recipe. For example, rows for recipe 7 with
        // materials A and B give one entry for key 7, holding that recipe's flag.
        foreach (var row in BaseProcessingRows.DistinctBy(x => x.RecipeId))
        {
            _hasPushPullDataForRecipeDict.Add(row.RecipeId, row.Recipe.HasPushPullData);
        }

        if (ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipe.Name)
        {
            return CreateRecipeNavigationGridContext();
        }

        if (ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials.Name)
        {
            return CreateMaterialNavigationGridContext();
        }

        if (ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipeAndMaterials.Name)
        {
            // No navigation grid context when no "view per"
            HasNavigationGrid = false;
            return null;
        }

        throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
    }

    /// <summary>
    /// Creates the recipe navigation grid once. Its selection handler replaces RecipeFilter with an
    /// equality filter on RecipeId for the selected recipe.
    /// </summary>
    private INorrorelGridContext CreateRecipeNavigationGridContext()
    {
        Recipes ??= Configuration.GetEntities<ListRecipe>();

        if (_recipeNavigationContext is null)
        {
            _recipeNavigationContext = CommonGridContexts.CreateEntityNavigationGridContext(() => Recipes);

            _recipeNavigationContext.SelectedItemChanged = async recipe =>
            {
                RecipeFilter = new NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerRecipeRow>(x => x.RecipeId, recipe.Id);
                // Nothing real is awaited here; the handler completes synchronously.
                await Task.CompletedTask;
            };
        }

        return _recipeNavigationContext;
    }

    /// <summary>
    /// Creates the single-select material list once, with a code decorator on the material label.
    /// The grid reads Materials through a lambda, so a reassigned list is shown without rebuilding
    /// the grid.
    /// </summary>
    public virtual INorrorelGridContext CreateMaterialNavigationGridContext()
    {
        Materials ??= ChangeCompositionSharedState.ConsolidatedCompositionRows;

        if (MaterialNavigationContext is null)
        {
            MaterialNavigationContext = new NorrorelGridContext<BatchProcessingChangeConsolidatedCompositionMaterialRow>();

            MaterialNavigationContext.AddFieldLabel(BestmixToken.UiLabel_Materials, x => x.Material.DisplayValue)
                                     .WithDecorator<BatchProcessingChangeConsolidatedCompositionMaterialRow>(ConsolidatedCompositionGridContextBuilder.ConsolidatedCompositionCodeDecorator)
                                     .WithWidthInStars();

            MaterialNavigationContext.ShowGridLines = false;
            MaterialNavigationContext.ShowIndicator = false;
            MaterialNavigationContext.ShowAutoFilterRow = false;
            MaterialNavigationContext.AlternateRowColor = NorrorelColor.None;
            MaterialNavigationContext.IsMultiSelect = false;

            MaterialNavigationContext.ShowFooter = false;
            MaterialNavigationContext.ShowTotalOnFooter = false;

            MaterialNavigationContext.DynamicItems = () => Materials;
            MaterialNavigationContext.SelectedItemChanged = async material =>
            {
                // A row must match both the material id and the type name. A row with the same
                // MaterialId but another MaterialTypeName stays hidden.
                var filterMaterial = new NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerMaterialRow>(x => x.MaterialId, material.MaterialId);
                var filterMaterialType = new NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerMaterialRow>(x => x.MaterialTypeName, material.MaterialTypeName);

                MaterialFilter = new NorrorelFilter<BatchProcessingChangeConsolidatedCompositionPerMaterialRow>(NorrorelBooleanOperator.And, filterMaterial, filterMaterialType);
                await Task.CompletedTask;
            };
        }

        return MaterialNavigationContext;
    }

    /// <summary>
    /// With refreshData, the derived lists are cleared so they are rebuilt from the current base
    /// rows. Both lists are built regardless of the view, so switching views needs no rebuild. An
    /// unknown view option throws.
    /// </summary>
    protected override async Task<INorrorelGridContext?> SetProcessingGridContext(bool refreshData)
    {
        if (refreshData)
        {
            MaterialProcessingRows.Clear();
            RecipeAndMaterialProcessingRows.Clear();
        }

        // This must run before the Calculate methods. It creates the shared
        // FormulaTranslatedEnumHelper whose Token they stamp onto rows. Because of ??=, it runs
        // only on the first call.
        ConstraintTypes ??= await GetTranslatedMaterialConstraintTypes();

        // Nothing is built while the base rows are empty, so a later call after they load still
        // fills the list.
        if (MaterialProcessingRows.IsNullOrEmpty() && !BaseProcessingRows.IsNullOrEmpty())
        {
            CalculateMaterialProcessingRows();
        }

        if (RecipeAndMaterialProcessingRows.IsNullOrEmpty() && !BaseProcessingRows.IsNullOrEmpty())
        {
            CalculateRecipeAndMaterialProcessingRows();
        }

        if (ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipe.Name)
        {
            return CreateRecipeProcessingGridContext();
        }

        if (ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials.Name)
        {
            return CreateMaterialProcessingGridContext();
        }

        if (ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipeAndMaterials.Name)
        {
            return CreateRecipeAndMaterialProcessingGridContext();
        }

        throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
    }

    /// <summary>
    /// Adds one per-material row for each base row, copying ids, result name and constraint. It
    /// also stamps the current translation token onto the base row itself.
    /// </summary>
    private void CalculateMaterialProcessingRows()
    {
        foreach (var row in BaseProcessingRows)
        {
            row.TranslatedEnumKey = ChangeCompositionSharedState.FormulaTranslatedEnumHelper.Token;
            MaterialProcessingRows.Add(new BatchProcessingChangeConsolidatedCompositionPerMaterialRow()
            {
                ChangeCompositionResultName = row.ChangeCompositionResultName,
                RecipeId = row.RecipeId,
                MaterialTypeName = row.MaterialTypeName,
                MaterialId = row.MaterialId,
                ConsolidatedMaterialConstraint = row.ConsolidatedMaterialConstraint,
                TranslatedEnumKey = row.TranslatedEnumKey
            });
        }
    }

    /// <summary>
    /// Like CalculateMaterialProcessingRows, but each row also gets the recipe-version setting,
    /// which is read once before the loop.
    /// </summary>
    private void CalculateRecipeAndMaterialProcessingRows()
    {
        var useRecipeVersions = _applicationSettings.UseRecipeVersions;
        foreach (var row in BaseProcessingRows)
        {
            row.TranslatedEnumKey = ChangeCompositionSharedState.FormulaTranslatedEnumHelper.Token;
            RecipeAndMaterialProcessingRows.Add(new BatchProcessingChangeConsolidatedCompositionPerRecipeAndMaterialRow()
            {
                ChangeCompositionResultName = row.ChangeCompositionResultName,
                RecipeId = row.RecipeId,
                MaterialTypeName = row.MaterialTypeName,
                MaterialId = row.MaterialId,
                ConsolidatedMaterialConstraint = row.ConsolidatedMaterialConstraint,
                TranslatedEnumKey = row.TranslatedEnumKey,
                UseVersions = useRecipeVersions
            });
        }
    }

    /// <summary>
    /// Shows all base rows, narrowed by RecipeFilter when it is evaluated. The limits-management
    /// permission is checked once, when the grid is built.
    /// </summary>
    private INorrorelGridContext CreateRecipeProcessingGridContext()
    {
        var gridContext = ConsolidatedCompositionGridContextBuilder.CreateRecipeProcessingGridContext(
            ConstraintTypes, SetFormulaMaterialValue, ConstraintTypeChanged, _compositionDecimals,
            Permissions.HasFunctionPermission(Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits), _hasPushPullDataForRecipeDict, ShowEditMaterialConstrainsColumns);
        gridContext.DynamicItems = () => BaseProcessingRows;
        gridContext.DynamicFixedFilter = () => RecipeFilter;
        gridContext.ContextMenuItems = CreateContextMenuButtons(true);

        return gridContext;
    }

    /// <summary>
    /// Shows the derived per-material rows narrowed by MaterialFilter. Set All here applies only to
    /// the selected material.
    /// </summary>
    private INorrorelGridContext CreateMaterialProcessingGridContext()
    {
        var gridContext = ConsolidatedCompositionGridContextBuilder.CreateMaterialProcessingGridContext(
            ConstraintTypes, SetFormulaMaterialValue, ConstraintTypeChanged, _compositionDecimals,
            Permissions.HasFunctionPermission(Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits), _hasPushPullDataForRecipeDict, _applicationSettings, ShowEditMaterialConstrainsColumns);
        gridContext.DynamicItems = () => MaterialProcessingRows;
        gridContext.DynamicFixedFilter = () => MaterialFilter;
        gridContext.ContextMenuItems = CreateContextMenuButtons(false);

        return gridContext;
    }

    /// <summary>
    /// Has no fixed filter because this view has no navigation grid, so every combined row stays
    /// visible.
    /// </summary>
    private INorrorelGridContext CreateRecipeAndMaterialProcessingGridContext()
    {
        var gridContext = ConsolidatedCompositionGridContextBuilder.CreateRecipeAndMaterialProcessingGridContext(
            ConstraintTypes, SetFormulaMaterialValue, ConstraintTypeChanged, _compositionDecimals,
            Permissions.HasFunctionPermission(Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits), _hasPushPullDataForRecipeDict, ShowEditMaterialConstrainsColumns);
        gridContext.DynamicItems = () => RecipeAndMaterialProcessingRows;
        gridContext.ContextMenuItems = CreateContextMenuButtons(true);

        return gridContext;
    }

    /// <summary>
    /// Builds a menu with a single Set All button. Its command runs only when
    /// CanSetAllChangeCompositionProcessing holds, and the flag decides how
    /// SetAllFormulaMaterialValues collects ids.
    /// </summary>
    private NorrorelMenuItemCollection CreateContextMenuButtons(bool recipeProcessingContext)
    {
        var addParameterCommand = CommandBuilder.CreateAsync(() => SetAllFormulaMaterialValues(recipeProcessingContext), () => CanSetAllChangeCompositionProcessing);

        var menu = new NorrorelMenuItemCollection();

        menu.Add(new NorrorelMenuButton(
                     NorrorelTranslateToken.Button_SetAll,
                     BestmixImage.Approve,
                     addParameterCommand,
                     () => true,
                     50,
                     false
                 ));

        return menu;
    }

    /// <summary>
    /// Copies the selected cell's value to every visible row in the same column. The backend
    /// applies it in one call, and then both derived lists are refreshed. For example, if the
    /// selected row has Max 5 and rows R1/A and R2/A are visible, both are sent with VisualMaximum
    /// 5.
    /// </summary>
    private async Task SetAllFormulaMaterialValues(bool recipeProcessingContext)
    {
        var selectedMaterialRow = (BatchProcessingChangeConsolidatedCompositionMaterialRow)ProcessingGridContext.SelectedItem;
        NorrorelGridFieldKey trueFieldKey = ProcessingGridContext.SelectedColumn.Key;

        double? constraintValueToApplyToAll = null;
        string fieldName;
        // Maps the column key to the matching visual constraint property and reads the selected
        // row's value. Any other key throws, which the CanSet checks are meant to prevent.
        switch (trueFieldKey.Name)
        {
            case "Max":
                fieldName = nameof(selectedMaterialRow.ConsolidatedMaterialConstraint.VisualMaximum);
                constraintValueToApplyToAll = selectedMaterialRow.ConsolidatedMaterialConstraint.VisualMaximum;
                break;
            case "Min":
                fieldName = nameof(selectedMaterialRow.ConsolidatedMaterialConstraint.VisualMinimum);
                constraintValueToApplyToAll = selectedMaterialRow.ConsolidatedMaterialConstraint.VisualMinimum;
                break;
            case "UpperLimit":
                fieldName = nameof(selectedMaterialRow.ConsolidatedMaterialConstraint.VisualUpperLimit);
                constraintValueToApplyToAll = selectedMaterialRow.ConsolidatedMaterialConstraint.VisualUpperLimit;
                break;
            case "LowerLimit":
                fieldName = nameof(selectedMaterialRow.ConsolidatedMaterialConstraint.VisualLowerLimit);
                constraintValueToApplyToAll = selectedMaterialRow.ConsolidatedMaterialConstraint.VisualLowerLimit;
                break;
            default:
                throw new Exception("Unsupported fieldName");
        }

        // Uses only the rows left after the grid's filters, and only those of the material row
        // type. When none are visible, nothing is sent.
        var constraintRows = (ProcessingGridContext.VisibleItems.Invoke()?.OfType<BatchProcessingChangeConsolidatedCompositionMaterialRow>()!).ToList();

        if (constraintRows.IsNullOrEmpty())
        {
            return;
        }

        // In recipe contexts, every visible recipe and material is refreshed. In the per-material
        // view, only the selected material is refreshed, for each visible row's recipe. For
        // example, visible rows R1/A and R2/A with A selected give recipeIds [1, 2] and materials
        // [A].
        var recipeIds = recipeProcessingContext ? constraintRows.Select(x => x.RecipeId).Distinct().ToList() : constraintRows.Select(x => x.RecipeId).ToList();
        var materialTypedIds = recipeProcessingContext ? constraintRows.Select(x => x.MaterialTypedId).ToList() : [selectedMaterialRow.MaterialTypedId];

        // The field name decides which framework values (limits or min/max) can be overridden.
        // Each row then gets its own flag.
        var restoreMode = fieldName.DetermineRestoreMode();

        var recipeMaterialWithFrameworkValueOverwritten = new List<RecipeMaterialWithFrameworkValueOverwritten>();
        // Records for each visible row whether the push-pull framework override applies to it. The
        // same value is sent for every row.
        foreach (var constraintRow in constraintRows)
        {
            if (FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(constraintRow.ConsolidatedMaterialConstraint, true, restoreMode))
            {
                recipeMaterialWithFrameworkValueOverwritten.Add(new RecipeMaterialWithFrameworkValueOverwritten(constraintRow.MaterialTypedId, constraintRow.RecipeId, true));
            }
            else
            {
                recipeMaterialWithFrameworkValueOverwritten.Add(new RecipeMaterialWithFrameworkValueOverwritten(constraintRow.MaterialTypedId, constraintRow.RecipeId, false));
            }
        }

        var arg = new SetCompositionValueChangeCompositionBatchProcessingArg(recipeMaterialWithFrameworkValueOverwritten,
                                                                             fieldName,
                                                                             constraintValueToApplyToAll,
                                                                             ChangeCompositionSharedState.FormulaTranslatedEnumHelper?.Token);

        // Sends the values first and refreshes the derived rows afterwards, so those rows receive
        // the updated base values.
        await SetValueBatchProcessing(arg);
        UpdateMaterialProcessingRows(materialTypedIds, recipeIds, fieldName);
        UpdateRecipeAndMaterialProcessingRows(materialTypedIds, recipeIds, fieldName);
        ConstraintChanged = true;
    }

    /// <summary>
    /// Keeps the task in _setValueTask before awaiting it, so OnFinish can wait for an edit that is
    /// still running.
    /// </summary>
    private async Task SetFormulaMaterialValue(string fieldName, List<RowCellValue> listRowCellArg)
    {
        _setValueTask = SetFormulaMaterialValueTask(fieldName, listRowCellArg);
        await _setValueTask;
    }
    
    private async Task SetFormulaMaterialValueTask(string fieldName, List<RowCellValue> listRowCellArg)
    {
        // Set before the clearing check, so it stays true even when the edit is abandoned below.
        ConstraintChanged = true;

        // The restore mode comes from the field name. It decides which overwritten flag applies
        // and whether the framework override applies.
        var pushPullRestoreMode = fieldName.DetermineRestoreMode();

        // For each edited cell this collects whether the framework value is already overwritten
        // for the restore mode of the field. None (any other field) never counts as overwritten. Any
        // other restore mode throws.
        var shouldPushPullBeCleared = listRowCellArg
            .Select(x =>
            {
                IHasPushPullFrameworkVisualMinMaxLowerUpperLimit constraint = ((BatchProcessingChangeConsolidatedCompositionMaterialRow)x.CurrentRow).ConsolidatedMaterialConstraint;
                var frameworkValueAlreadyOverwritten = pushPullRestoreMode switch
                                                    {
                                                        FormulaPushPullRestoreMode.RestoreLimits => ((BatchProcessingChangeConsolidatedCompositionMaterialRow)x.CurrentRow).ConsolidatedMaterialConstraint.IsLimitsFrameworkValueOverwritten,
                                                        FormulaPushPullRestoreMode.RestoreMinMax => ((BatchProcessingChangeConsolidatedCompositionMaterialRow)x.CurrentRow).ConsolidatedMaterialConstraint.IsMinMaxFrameworkValueOverwritten,
                                                        FormulaPushPullRestoreMode.None => false,
                                                        _ => throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context")
                                                    };
                var isPushPullFrameworkOverrideApplicable = FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(((BatchProcessingChangeConsolidatedCompositionMaterialRow)x.CurrentRow).ConsolidatedMaterialConstraint, true, pushPullRestoreMode);

                return (x, constraint, frameworkValueAlreadyOverwritten, isPushPullFrameworkOverrideApplicable);
            }).ToList();

        // The helper receives each cell with its constraint and flags. When it returns false, the
        // method stops, no value is sent and no row is refreshed.
        if (!FormulaPushPullFrameworkViewModelHelper.HandlePushPullValueClearing(this, fieldName, shouldPushPullBeCleared))
        {
            return;
        }

        var recipeMaterials = new List<RecipeMaterialWithFrameworkValueOverwritten>();

        // Each edited cell becomes one entry that carries its own new value and the recomputed
        // framework constraint.
        foreach (RowCellValue row in listRowCellArg)
        {
            var currentRow = (BatchProcessingChangeConsolidatedCompositionMaterialRow)row.CurrentRow;

            // Loads the row's recipe into the domain object cache before its framework constraint
            // data is computed.
            await SharedBusinessServices.DomainObjectCache.Cache<Recipe>(currentRow.RecipeId);

            var isPushPullFrameworkOverrideApplicable = FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(currentRow.ConsolidatedMaterialConstraint, true, pushPullRestoreMode);
            // Returns the replacement constraint and whether push-pull data was overwritten. Both
            // go into the row's entry together with the entered value.
            var (newConstraint, wasPushPullOverwritten) = await FormulaPushPullFrameworkViewModelHelper.GetFrameworkConstraintDataForConsolidatedComposition(currentRow.ConsolidatedMaterialConstraint, _formulaPushPullFrameworkCacheHelper, isPushPullFrameworkOverrideApplicable, row.CellValue, pushPullRestoreMode);
            
            recipeMaterials.Add(new(
                                    currentRow.MaterialTypedId,
                                    currentRow.RecipeId,
                                    wasPushPullOverwritten,
                                    (double?)row.CellValue,
                                    null,
                                    null,
                                    newConstraint
                               ));
        }

        // The apply-to-all value is null here because each entry carries its own cell value.
        var arg = new SetCompositionValueChangeCompositionBatchProcessingArg(recipeMaterials, fieldName, null, ChangeCompositionSharedState.FormulaTranslatedEnumHelper?.Token);
        await SetValueBatchProcessing(arg);

        // The update methods match any listed material with any listed recipe. For example, edits
        // to R1/A and R2/B also refresh R1/B and R2/A. Those rows just receive their current base
        // values again.
        UpdateMaterialProcessingRows(listRowCellArg.Select(x => ((BatchProcessingChangeConsolidatedCompositionMaterialRow)x.CurrentRow).MaterialTypedId).ToList(),
                                     listRowCellArg.Select(x => ((BatchProcessingChangeConsolidatedCompositionMaterialRow)x.CurrentRow).RecipeId).ToList(),
                                     fieldName);
        UpdateRecipeAndMaterialProcessingRows(listRowCellArg.Select(x => ((BatchProcessingChangeConsolidatedCompositionMaterialRow)x.CurrentRow).MaterialTypedId).ToList(),
                                              listRowCellArg.Select(x => ((BatchProcessingChangeConsolidatedCompositionMaterialRow)x.CurrentRow).RecipeId).ToList(),
                                              fieldName);
    }

    /// <summary>
    /// Updates each per-material row whose material and recipe appear in the lists. The changed
    /// field is copied from the base row with the same recipe and material, both its visual and its
    /// stored value, along with the result name. Only the four limit fields and ConstraintTypeName
    /// are accepted; any other field name throws.
    /// </summary>
    private void UpdateMaterialProcessingRows(List<NorrorelTypedId> norrorelTypedIds, List<int> recipeIds, string fieldName)
    {
        foreach (var materialProcessingRowToUpdate in MaterialProcessingRows
                                                     .Where(x => norrorelTypedIds.Contains(x.MaterialTypedId) && recipeIds.Contains(x.RecipeId)))
        {
            var row = BaseProcessingRows.FirstOrDefault(x =>
                                                        x.RecipeId == materialProcessingRowToUpdate.RecipeId &&
                                                        x.MaterialTypedId == materialProcessingRowToUpdate.MaterialTypedId);

            var resultRow = row.ConsolidatedMaterialConstraint;

            switch (fieldName)
            {
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualMinimum):
                    materialProcessingRowToUpdate.ConsolidatedMaterialConstraint.VisualMinimum = resultRow.VisualMinimum;
                    materialProcessingRowToUpdate.ConsolidatedMaterialConstraint.Minimum = resultRow.Minimum;
                    break;
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualMaximum):
                    materialProcessingRowToUpdate.ConsolidatedMaterialConstraint.VisualMaximum = resultRow.VisualMaximum;
                    materialProcessingRowToUpdate.ConsolidatedMaterialConstraint.Maximum = resultRow.Maximum;
                    break;
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualLowerLimit):
                    materialProcessingRowToUpdate.ConsolidatedMaterialConstraint.VisualLowerLimit = resultRow.VisualLowerLimit;
                    materialProcessingRowToUpdate.ConsolidatedMaterialConstraint.LowerLimit = resultRow.LowerLimit;
                    break;
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualUpperLimit):
                    materialProcessingRowToUpdate.ConsolidatedMaterialConstraint.VisualUpperLimit = resultRow.VisualUpperLimit;
                    materialProcessingRowToUpdate.ConsolidatedMaterialConstraint.UpperLimit = resultRow.UpperLimit;
                    break;
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.ConstraintTypeName):
                    materialProcessingRowToUpdate.ConsolidatedMaterialConstraint.ConstraintTypeName = resultRow.ConstraintTypeName;
                    break;
                default:
                    throw new Exception("Unsupported fieldName");
            }

            materialProcessingRowToUpdate.ChangeCompositionResultName = row.ChangeCompositionResultName;
        }
    }

    /// <summary>
    /// Does the same as UpdateMaterialProcessingRows, but for the per-recipe-and-material list. The
    /// two must stay in step because every edit path calls both.
    /// </summary>
    private void UpdateRecipeAndMaterialProcessingRows(List<NorrorelTypedId> norrorelTypedIds, List<int> recipeIds, string fieldName)
    {
        foreach (var RecipeAndMaterialProcessingRowToUpdate in RecipeAndMaterialProcessingRows
                                                     .Where(x => norrorelTypedIds.Contains(x.MaterialTypedId) && recipeIds.Contains(x.RecipeId)))
        {
            var row = BaseProcessingRows.FirstOrDefault(x =>
                                                        x.RecipeId == RecipeAndMaterialProcessingRowToUpdate.RecipeId &&
                                                        x.MaterialTypedId == RecipeAndMaterialProcessingRowToUpdate.MaterialTypedId);

            var resultRow = row.ConsolidatedMaterialConstraint;

            switch (fieldName)
            {
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualMinimum):
                    RecipeAndMaterialProcessingRowToUpdate.ConsolidatedMaterialConstraint.VisualMinimum = resultRow.VisualMinimum;
                    RecipeAndMaterialProcessingRowToUpdate.ConsolidatedMaterialConstraint.Minimum = resultRow.Minimum;
                    break;
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualMaximum):
                    RecipeAndMaterialProcessingRowToUpdate.ConsolidatedMaterialConstraint.VisualMaximum = resultRow.VisualMaximum;
                    RecipeAndMaterialProcessingRowToUpdate.ConsolidatedMaterialConstraint.Maximum = resultRow.Maximum;
                    break;
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualLowerLimit):
                    RecipeAndMaterialProcessingRowToUpdate.ConsolidatedMaterialConstraint.VisualLowerLimit = resultRow.VisualLowerLimit;
                    RecipeAndMaterialProcessingRowToUpdate.ConsolidatedMaterialConstraint.LowerLimit = resultRow.LowerLimit;
                    break;
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.VisualUpperLimit):
                    RecipeAndMaterialProcessingRowToUpdate.ConsolidatedMaterialConstraint.VisualUpperLimit = resultRow.VisualUpperLimit;
                    RecipeAndMaterialProcessingRowToUpdate.ConsolidatedMaterialConstraint.UpperLimit = resultRow.UpperLimit;
                    break;
                case nameof(BatchProcessingChangeConsolidatedCompositionMaterialRow.ConsolidatedMaterialConstraint.ConstraintTypeName):
                    RecipeAndMaterialProcessingRowToUpdate.ConsolidatedMaterialConstraint.ConstraintTypeName = resultRow.ConstraintTypeName;
                    break;
                default:
                    throw new Exception("Unsupported fieldName");
            }

            RecipeAndMaterialProcessingRowToUpdate.ChangeCompositionResultName = row.ChangeCompositionResultName;
        }
    }

    /// <summary>
    /// Applies the chosen constraint type to the edited row and sends it through its own API
    /// function instead of SetValueBatchProcessing. It then refreshes only this recipe and material
    /// in both derived lists.
    /// </summary>
    private async Task ConstraintTypeChanged(BatchProcessingChangeConsolidatedCompositionMaterialRow row, BestmixFormulaConsolidatedMaterialConstraintType constraintType)
    {
        row.ConstraintType = constraintType;
        ConstraintChanged = true;

        var arg = new SetMaterialConstraintTypeChangeCompositionBatchProcessingArg(row.MaterialTypedId, row.RecipeId, constraintType.Name);

        await ExecuteFunction(ApiFunction.SetConstraintTypeChangeConsolidatedCompositionBatchProcessing, Configuration, arg);

        UpdateMaterialProcessingRows([row.MaterialTypedId], [row.RecipeId], nameof(row.ConsolidatedMaterialConstraint.ConstraintTypeName));
        UpdateRecipeAndMaterialProcessingRows([row.MaterialTypedId], [row.RecipeId], nameof(row.ConsolidatedMaterialConstraint.ConstraintTypeName));

        // A row still marked NoAction becomes Update once its type changes. Any other result is
        // left unchanged.
        if (row.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
        {
            row.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
        }
    }

    /// <summary>
    /// Replaces the shared FormulaTranslatedEnumHelper and returns the constraint types translated
    /// for its token. The helper is built from the composition unit text, absolute composition and
    /// the reference nutrient text.
    /// </summary>
    private async Task<List<BestmixFormulaConsolidatedMaterialConstraintType>> GetTranslatedMaterialConstraintTypes()
    {
        var workingDataSet = new WorkingDataSet(ClientContext);

        // The unit text is empty when there is no unit system or composition unit. Composition
        // counts as absolute only when the display type is on batch weight.
        var compositionUnit = workingDataSet.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
        var absoluteComposition = workingDataSet.CompositionDisplayTypeName == BestmixCompositionDisplayType.OnBatchWeight.Name;

        var applicationSettings = new ApplicationSettings(ClientContext);
        var referenceNutrientId = applicationSettings.ReferenceExternalConstraintId;
        // Fetches the reference nutrient's description only when an id is configured. A missing
        // result gives null, which the helper receives as an empty string.
        var referenceNutrientText = referenceNutrientId.HasValue
                                    ? (await ApiClient.GetListObjects<ListExternalConstraint>(ApiFilter.ForField(nameof(ListExternalConstraint.Id), referenceNutrientId.Value)))?.FirstOrDefault()?.DescriptionOrNoDescription
                                    : null;

        ChangeCompositionSharedState.FormulaTranslatedEnumHelper = new FormulaTranslatedEnumHelper(absoluteComposition, compositionUnit, referenceNutrientText ?? string.Empty);
        
        // Registers each base row's recipe flags with the new helper, one call per base row,
        // before the translated types are requested.
        foreach (var recipe in BaseProcessingRows.Select(x => x.Recipe))
        {
            ChangeCompositionSharedState.FormulaTranslatedEnumHelper.RegisterTranslatedConsolidatedCompositionEnums(recipe.HasAbsoluteComposition, recipe.HasValidReferenceNutrientAndValue);
        }

        return FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedConsolidatedMaterialConstraintTypes(ChangeCompositionSharedState.FormulaTranslatedEnumHelper?.Token);
    }
    #endregion
}

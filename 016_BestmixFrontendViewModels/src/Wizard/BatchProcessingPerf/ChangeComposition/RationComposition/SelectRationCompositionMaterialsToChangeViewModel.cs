/*
 * Lets the user collect the ingredients, recipes and active products whose composition in the
 * selected rations will change, and stores the result in a shared wizard state that other pages
 * read. On activation it compares the current ration selection with the one it last saw. If the
 * selection changed, it clears the collected rows, reloads the stored options and, when materials
 * must come from rations, fetches from the server the material ids those rations use. These ids,
 * the "change constraints for" option and the concentrate ration type decide what the plus
 * button's flyouts offer. Choosing entities in a flyout adds typed ids and grid rows, removing
 * rows takes both away again, and the page only lets the wizard continue once at least one row
 * exists.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using System.Collections.Concurrent;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RationComposition;

/// <summary>
/// ViewModel for the page where the user can select materials, of which the composition of the ration will change.
/// </summary>
public class SelectRationCompositionMaterialsToChangeViewModel : WizardPageViewModelBase
{
    #region Private fields

    /// <summary>
    /// Wizard state shared with other pages. This page writes CompositionRows, MaterialTypedIds,
    /// ProductMasterIdByActiveProductId, the option values and HasPendingChanges into it.
    /// </summary>
    private readonly SharedBatchProcessingFormulaComposition _sharedState;

    /// <summary>
    /// Set only when the caller passes a manager, and its presence alone turns on the
    /// change-constraints-for dropdown. It is dereferenced with ! only on paths that are reached
    /// through that dropdown.
    /// </summary>
    private readonly RationChangeConstraintsProcessingPageManager? _processingPageManager;

    private readonly EntityLockHelper _entityLockHelper;

    private readonly NorrorelUserSettingKey _changeConstraintsForOptionKey;

    private readonly NorrorelUserSettingKey _rationTypeOptionUsersetting;

    private readonly NorrorelTranslateToken _rationTypeOptionLabel;

    /// <summary>
    /// When true, each flyout is narrowed to the ids returned for the selected rations. When false,
    /// flyouts filter by customer only and GetMaterialIdsFromRations returns nulls.
    /// </summary>
    private readonly bool _useMaterialsFromRations;

    private readonly bool _showChangeConstraintsForDropdown;

    /// <summary>
    /// Server data for the current ration selection. It stays null until the first fetch, and while
    /// it is null no id restriction is computed.
    /// </summary>
    private GetMaterialTypedIdsFromRationsResponse? _materialTypedIdsFromRations;

    /// <summary>
    /// Drives SelectionView and the plus button's HasAccess. It is recomputed each time
    /// GetMaterialIdsFromRations rebuilds the flyout filters.
    /// </summary>
    private bool _isConsolidatedCompositionEnabled = true;

    /// <summary>
    /// Ration ids seen at the last rebuild. It starts empty, so the first activation with a
    /// non-empty selection counts as a change, while an empty selection never triggers a rebuild.
    /// </summary>
    private List<int> _selectedRationIds;

    /// <summary>
    /// True when any selected ListRation is formulated as a concentrate. It controls whether the
    /// ration type field is shown and whether basis or concentrate materials are added to the
    /// selectable set.
    /// </summary>
    private bool _hasConcentrateRationsSelected;

    #endregion

    #region Properties

    public NorrorelMenuItemCollection? CompositionMaterialPlusButton { get; private set; }

    public NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>? CompositionContext { get; private set; }

    public NorrorelFormContext<SharedBatchProcessingFormulaComposition>? OptionsFormContext { get; private set; }

    public SelectRationCompositionMaterialsToChangeSelectionViewModel SelectionViewModel { get; private set; }

    /// <summary>
    /// Reads the shared list each time it is used, so it follows the reassignment made in
    /// DeterminePossibleCustomerIds.
    /// </summary>
    private List<int> PossibleCustomerIds => _sharedState.CustomerIdsFromSelectedFormula;

    /// <summary>
    /// Enabled only while no rows have been collected. A null state or null row list makes the
    /// comparison false, which leaves the field disabled.
    /// </summary>
    public bool IsChangeConstraintsForOptionEnabled => _sharedState?.CompositionRows?.Count == 0;

    /// <summary>
    /// Always enabled when materials do not come from rations, because the ration type then does
    /// not restrict the flyouts. Otherwise it is enabled only while the grid is empty.
    /// </summary>
    public bool IsRationTypeOptionEnabled => !_useMaterialsFromRations || _sharedState?.CompositionRows?.Count == 0;

    public bool IsRationTypeOptionVisible => _hasConcentrateRationsSelected;

    public bool IsConsolidatedCompositionEnabled
    {
        get => _isConsolidatedCompositionEnabled;
        set
        {
            // Equal values return early, so no change notifications are raised for them.
            if (_isConsolidatedCompositionEnabled == value)
            {
                return;
            }

            _isConsolidatedCompositionEnabled = value;

            // SelectionView is derived from this flag, so it must be notified as well.
            OnPropertyChanged(nameof(SelectionView));
            OnPropertyChanged(nameof(IsConsolidatedCompositionEnabled));
        }
    }

    /// <summary>
    /// Shows the blocked view when consolidated composition is not usable for the selected rations.
    /// </summary>
    public MaterialsToChangeToggleView SelectionView =>
        IsConsolidatedCompositionEnabled ? MaterialsToChangeToggleView.MaterialsView : MaterialsToChangeToggleView.BlockedView;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Composition;

    #endregion

    #region Constructors

    /// <inheritdoc />
    /// <summary>
    /// Initialize a new instance of the SelectRationCompositionMaterialsToChange view model.
    /// </summary>
    public SelectRationCompositionMaterialsToChangeViewModel(
        IFormulaChangeCompositionSharedState sharedState,
        NorrorelTranslateToken headerToken,
        NorrorelTranslateToken rationTypeOptionLabel,
        NorrorelUserSettingKey rationTypeOptionUserSetting,
        EntityLockHelper entityLockHelper,
        bool useMaterialsFromRations = true,
        RationChangeConstraintsProcessingPageManager? processingPageManager = null)
    {
        // A direct cast, which throws if the caller passes a different implementation of the
        // interface.
        _sharedState = (SharedBatchProcessingFormulaComposition)sharedState;
        _processingPageManager = processingPageManager;
        _entityLockHelper = entityLockHelper;
        _changeConstraintsForOptionKey = UserSettingKey.BatchProcessingRationCompositionChangeConstraintsForOption;
        _rationTypeOptionUsersetting = rationTypeOptionUserSetting;
        _rationTypeOptionLabel = rationTypeOptionLabel;
        _useMaterialsFromRations = useMaterialsFromRations;
        // The dropdown exists exactly when a processing page manager was supplied.
        _showChangeConstraintsForDropdown = processingPageManager is not null;
        _selectedRationIds = new List<int>();

        Header = headerToken;
        SelectionViewModel = new SelectRationCompositionMaterialsToChangeSelectionViewModel(this);
    }

    /// <inheritdoc />
    public override async Task OnActivated()
    {
        // Runs on every activation but rebuilds only when the selection differs. Returning to this
        // page with the same rations therefore keeps the rows already collected.
        if (HasRationSelectionChanged())
        {
            // ToList takes a snapshot, so later comparisons are made against a separate list and
            // not against the live selection.
            _selectedRationIds = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList();

            // Clear the grid when the user went back to the previous page and has altered the selection
            _sharedState.CompositionRows.Clear();
            _sharedState.MaterialTypedIds.Clear();
            _sharedState.ProductMasterIdByActiveProductId.Clear();

            NotifyOfPropertyChange(nameof(IsChangeConstraintsForOptionEnabled));

            // Falls back to Concentrate when no value has been stored for this setting.
            _sharedState.ConcentrateRationCompositionType = UserSettingsService.Data.GetValueForKey(_rationTypeOptionUsersetting.Name!)
                                                             ?? BestmixConcentratedRationType.Concentrate.Name;
            _hasConcentrateRationsSelected = _sharedState.Configuration.Selections.ObjectCollection1.ListObjects
                                                         .OfType<ListRation>()
                                                         .Any(r => r.FormulateAsConcentrate);

            // The fetch must finish before RefreshPlusButton, because the flyout filters are built
            // from _materialTypedIdsFromRations.
            if (_useMaterialsFromRations)
            {
                await GetMaterialTypedIdsFromRations();
            }

            RefreshPlusButton();
        }
    }

    /// <summary>
    /// Rebuilds the flyouts so they pick up the current customers, ration materials and options. It
    /// always assigns a collection, which is empty when no flyout is permitted.
    /// </summary>
    private void RefreshPlusButton()
    {
        // Empties the list currently held in shared state. DeterminePossibleCustomerIds then
        // assigns a fresh list during CreatePlusButton.
        PossibleCustomerIds.Clear();

        var plusButton = CreatePlusButton();
        CompositionMaterialPlusButton = plusButton is null
            ? new NorrorelMenuItemCollection()
            : new NorrorelMenuItemCollection { plusButton };
    }

    private bool HasRationSelectionChanged()
    {
        var entityIds = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds;

        // The count check catches added or removed ids, and Except catches replaced ones. Example:
        // stored [1,2] and current [2,3] have equal counts of 2, but Except yields {3}, so the
        // result is true.
        return entityIds.Count != _selectedRationIds.Count || entityIds.Except(_selectedRationIds).Any();
    }

    /// <inheritdoc />
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // With the dropdown shown, the stored option is used (default Composition) and the manager
        // switches the finisher before the grid and flyouts are built.
        if (_showChangeConstraintsForDropdown)
        {
            _sharedState.ChangeConstraintsFor = UserSettingsService.Data.GetValueForKey(_changeConstraintsForOptionKey.Name!)
                                                ?? BestmixChangeConstraintsForOption.Composition.Name;
            await _processingPageManager!.SwitchActiveFinisher(_sharedState.ChangeConstraintsFor, Wizard!);
        }
        else
        {
            // Composition is forced, same as the Change ingredient composition module.
            _sharedState.ChangeConstraintsFor = BestmixChangeConstraintsForOption.Composition.Name;
        }

        // ChangeConstraintsFor must already be set here, because the grid columns and the set of
        // flyouts both branch on it.
        OptionsFormContext = await CreateOptionsFormContext();
        CompositionContext = CreateCompositionGridContext();

        // Same as RefreshPlusButton, except that the customer list is not cleared first.
        var plusButton = CreatePlusButton();
        CompositionMaterialPlusButton = plusButton is null
            ? new NorrorelMenuItemCollection()
            : new NorrorelMenuItemCollection { plusButton };
    }

    private async Task GetMaterialTypedIdsFromRations()
    {
        // Starts from an empty response, so the chunk results below can be merged into it.
        _materialTypedIdsFromRations = GetMaterialTypedIdsFromRationsResponse.CreateEmpty();

        // Above 100 rations, the ids are split by ChunkList using a quarter of the count, and the
        // chunks are requested at most 4 at a time. Example: 250 ids pass 62 to ChunkList.
        if (_selectedRationIds.Count > 100)
        {
            var deductedSelectedRationIdsDueToLimitation = Math.Max(1, _selectedRationIds.Count / 4);
            var materialIdsFromRations = _selectedRationIds.ChunkList(deductedSelectedRationIdsDueToLimitation);

            // Parallel callbacks add concurrently, hence the thread-safe bag. The merge order
            // follows the bag, not the chunk order.
            var responses = new ConcurrentBag<GetMaterialTypedIdsFromRationsResponse>();

            await Parallel.ForEachAsync(materialIdsFromRations, new ParallelOptions { MaxDegreeOfParallelism = 4 }, async (chunk, _) =>
            {
                var arg = new FunctionArgument().WithIntList(chunk);
                var response = await ExecuteFunction(ApiFunction.GetAllMaterialTypedIdsFromRations, new Ration(), arg);

                // Each chunk's JSON is deserialized here. Merging happens afterwards on the
                // awaiting thread.
                responses.Add(response.Result.Json.FromJson<GetMaterialTypedIdsFromRationsResponse>()!);
            });

            foreach (var response in responses)
            {
                _materialTypedIdsFromRations.MergeData(response);
            }
        }
        else
        {
            var arg = new FunctionArgument().WithIntList(_selectedRationIds);
            var response = await ExecuteFunction(ApiFunction.GetAllMaterialTypedIdsFromRations, new Ration(), arg);

            _materialTypedIdsFromRations = response.Result.Json.FromJson<GetMaterialTypedIdsFromRationsResponse>();
        }
    }

    /// <summary>
    /// Builds up to three fields bound to the shared state: the optional change-constraints-for
    /// dropdown, the ingredient whose constraints are used, and the concentrate ration type.
    /// </summary>
    private async Task<NorrorelFormContext<SharedBatchProcessingFormulaComposition>> CreateOptionsFormContext()
    {
        var ctx = new NorrorelFormContext<SharedBatchProcessingFormulaComposition>();

        if (_showChangeConstraintsForDropdown)
        {
            // Disabled while rows exist. A change triggers ChangeConstraintsForOptionChanged.
            ctx.AddFieldEnumLookup(
                    BestmixToken.Field_ChangeConstraintsFor,
                    x => x.ChangeConstraintsFor,
                    BestmixChangeConstraintsForOption.GetAll(),
                    ChangeConstraintsForOptionChanged,
                    DisplayWidth.W300)
                .WithDynamicIsEnabled(() => IsChangeConstraintsForOptionEnabled);
        }

        // Loads all list ingredients for the lookup, which GetIngredientsFilter then narrows.
        var ingredients = await ApiClient.GetListObjects<ListIngredient>();
        var ingredientsFilter = GetIngredientsFilter();

        ctx.AddFieldForeignKeyLookup(
               null,
               this,
               BestmixToken.Field_UseConstraintsOfIngredient,
               x => x.UseConstraintsOfIngredient,
               ingredients,
               ingredientsFilter,
               null,
               SetUseContraintsOfIngredient,
               true,
               false)
           .WithDisplayWidth(DisplayWidth.W600);

        // Visible only when concentrate rations are selected. Enabled under the rules in
        // IsRationTypeOptionEnabled.
        ctx.AddFieldEnumLookup(
               _rationTypeOptionLabel,
               x => x.ConcentrateRationCompositionType,
               BestmixConcentratedRationType.GetAll(),
               RationTypeValueChanged,
               DisplayWidth.W150)
           .WithDisplayWidth(DisplayWidth.W600)
           .WithDynamicIsVisible(() => IsRationTypeOptionVisible)
           .WithDynamicIsEnabled(() => IsRationTypeOptionEnabled);

        // Binding the form to the shared state makes each field read from and write into it.
        ctx.Entity = _sharedState;

        return ctx;
    }

    /// <summary>
    /// Stores the option and persists it, then switches the finisher. The grid is rebuilt because
    /// Site and Version columns exist only for Composition. The plus button is refreshed because
    /// the option chooses between normal and consolidated material sets and decides whether the
    /// recipe and product flyouts appear.
    /// </summary>
    private async Task ChangeConstraintsForOptionChanged(string arg)
    {
        _sharedState.ChangeConstraintsFor = arg;
        UserSettingsService.Data.SetValueForKey(_changeConstraintsForOptionKey.Name!, arg);

        await _processingPageManager!.SwitchActiveFinisher(arg, Wizard!);

        CompositionContext = CreateCompositionGridContext();

        RefreshPlusButton();

        // The visibility flag does not depend on this option, but the form is asked to re-evaluate
        // it.
        NotifyOfPropertyChange(nameof(IsRationTypeOptionVisible));
    }

    /// <summary>
    /// Keeps ingredients the user may read that pass the enzyme OR-filter (EnzymeTypeName alone, or
    /// phytase), the site filters and the working data set customer filter, all joined with AND.
    /// </summary>
    private NorrorelFilter<ListIngredient> GetIngredientsFilter()
    {
        var enzymeFilter1 = new NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName);
        var enzymeFilter2 = new NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName, NorrorelFilterOperator.Equal, BestmixEnzymeType.Phytase.Name);
        var enzymeFilter =
            new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.OR, enzymeFilter1, enzymeFilter2);

        var filters = new List<INorrorelFilter>
        {
            new NorrorelFilter<ListIngredient>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true),
            enzymeFilter,
            FilterHelper.GetIngredientSiteFilters<ListIngredient>()
        };

        // Appends the customer filter for the current working data set to the list before the list
        // is combined.
        FilterHelper.AddWorkingDataSetCustomerFilter(new WorkingDataSet(ClientContext), filters);

        return new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.AND, filters.ToArray());
    }

    /// <summary>
    /// Stores both the id and the object, and a null ingredient clears both. Marks the shared state
    /// and this page as having pending changes.
    /// </summary>
    private async Task SetUseContraintsOfIngredient(ListIngredient? ingredient)
    {
        _sharedState.UseConstraintsOfIngredientId = ingredient?.Id;
        _sharedState.UseConstraintsOfIngredient = ingredient;
        _sharedState.HasPendingChanges = HasPendingChanges = true;

        await Task.CompletedTask;
    }

    /// <summary>
    /// Persists the chosen type for the next visit. The plus button is rebuilt only when materials
    /// come from rations, because the type then picks concentrate versus basis materials.
    /// </summary>
    private async Task RationTypeValueChanged(string arg)
    {
        _sharedState.ConcentrateRationCompositionType = arg;
        _sharedState.HasPendingChanges = HasPendingChanges = true;

        UserSettingsService.Data.SetValueForKey(_rationTypeOptionUsersetting.Name!, arg);

        if (_useMaterialsFromRations)
        {
            RefreshPlusButton();
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Builds the grid over the shared rows. Site and Version columns appear only for the
    /// Composition option, and Status only when statuses are in use.
    /// </summary>
    private NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> CreateCompositionGridContext()
    {
        var context = new NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>();

        var appSettings = new ApplicationSettings(ApplicationServices.ClientContext);

        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code)
               .WithDecorator<BatchProcessingChangeCompositionMaterialRow>(CompositionCodeDecorator);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);

        if (_sharedState.ChangeConstraintsFor == BestmixChangeConstraintsForOption.Composition.Name)
        {
            context.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
        }

        context.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);

        if (_sharedState.ChangeConstraintsFor == BestmixChangeConstraintsForOption.Composition.Name)
        {
            context.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version, false);
        }

        if (appSettings.UseRecipeStatuses || appSettings.UseStatuses)
        {
            context.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription).WithIsVisible(false);
        }

        // The lambda reads the shared list each time, so rows added or removed later show up
        // without rebuilding the context.
        context.DynamicItems = () => _sharedState.CompositionRows;
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ration_BatchProcessingCompositionGrid);

        // A single context menu entry, also bound to the Delete key and always available. It
        // removes the grid's current selection.
        context.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(
                BestmixToken.Button_RemoveMaterials,
                NorrorelImage.Delete,
                CommandBuilder.Create(o => RemoveMaterials(CompositionContext?.SelectedItems), null, Key.Delete),
                () => true)
        };

        return context;
    }

    /// <summary>
    /// Adds the row's image as an icon on the code cell when the row has one. Otherwise the
    /// decoration stays empty.
    /// </summary>
    private NorrorelGridCellDecoration CompositionCodeDecorator(RowCellValue<BatchProcessingChangeCompositionMaterialRow> compositionRow)
    {
        var decoration = new NorrorelGridCellDecoration();
        var currentRecipe = compositionRow.CurrentRow;

        if (currentRecipe.Image is not null)
        {
            decoration.Icons.Add(new NorrorelGridIcon(currentRecipe.Image));
        }

        return decoration;
    }

    /// <summary>
    /// Receives the grid's own SelectedItems collection. It asks for confirmation first, and a null
    /// answer counts as No.
    /// </summary>
    private void RemoveMaterials(NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow>? selectedRows)
    {
        if (selectedRows!.Any())
        {
            var answer = DialogProvider.ShowMessageBox(
                this,
                BestmixToken.MsgBox_RemoveMaterialsInBatchProcessing,
                BestmixToken.MsgBox_RemoveMaterialsTitle,
                MsgBoxButton.YesNo,
                MsgBoxImage.Warning);

            if (answer.GetValueOrDefault())
            {
                // Typed ids are removed while the selected rows are still known. Clearing
                // SelectedItems comes last because it is the same collection that drives both
                // removals.
                RemoveFromMaterialTypedIds(selectedRows);

                _sharedState.CompositionRows.RemoveRange(selectedRows);

                _sharedState.HasPendingChanges = HasPendingChanges = true;

                CompositionContext?.SelectedItems.Clear();

                // Removing rows may empty the grid, which re-enables the options.
                NotifyOfPropertyChange(nameof(IsChangeConstraintsForOptionEnabled));
                NotifyOfPropertyChange(nameof(IsRationTypeOptionEnabled));
            }
        }
    }

    /// <summary>
    /// Non-product rows remove their own typed id. Product rows were recorded under their product
    /// master id, so that id is removed along with the active-to-master map entry.
    /// </summary>
    private void RemoveFromMaterialTypedIds(NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow>? selectedRows)
    {
        foreach (var compositionRow in selectedRows!)
        {
            if (compositionRow.MaterialType != BestmixDomainType.Product)
            {
                _sharedState.MaterialTypedIds.Remove(compositionRow.MaterialTypedId);
                continue;
            }

            _sharedState.MaterialTypedIds.Remove(
                NorrorelTypedId.Create(
                    BestmixDomainType.ProductMaster.Name!,
                    ((ListProduct)compositionRow.Material).ProductMasterId));
            _sharedState.ProductMasterIdByActiveProductId.Remove(compositionRow.MaterialId);
        }
    }

    /// <summary>
    /// Returns null without the add-ingredient permission.
    /// CreateSearchableMaterialsFlyoutViewModels drops null entries.
    /// </summary>
    private ISelectModelsFromSearchableFlyoutViewModel? CreateSelectIngredientsViewModel(
        IEnumerable<int>? ingredientIdsFromRations)
    {
        if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_AddIngredient))
        {
            return null;
        }

        var viewModel = SelectModelsFromSearchableFlyoutViewModelBuilder
           .Create<ListIngredient>(null, null, null, false);

        viewModel.Filter = GetIngredientFilter(ingredientIdsFromRations);
        viewModel.ActOnAsyncNotification = true;
        // Chosen ingredients are passed to PlusButtonEntitiesSelected as the Ingredient type.
        viewModel.EntitiesSelected += async (_, args) => await PlusButtonEntitiesSelected(args, BestmixDomainType.Ingredient);

        return viewModel;
    }

    /// <summary>
    /// Combines the customer and ration id filter with the enzyme filter and the site filters, all
    /// joined with AND.
    /// </summary>
    private NorrorelFilter<ListIngredient> GetIngredientFilter(IEnumerable<int>? ingredientIdsFromRations)
    {
        var idsFilter = GetListFilter<ListIngredient>(ingredientIdsFromRations);

        // Filter enzymes

        var enzymeFilter1 = new NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName);
        var enzymeFilter2 = new NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName, NorrorelFilterOperator.Equal, BestmixEnzymeType.Phytase.Name);
        var enzymeFilter =
            new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.OR, enzymeFilter1, enzymeFilter2);

        var filter =
            new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.AND, idsFilter, enzymeFilter);

        // Filter sites.

        filter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.AND, filter, FilterHelper.GetIngredientSiteFilters<ListIngredient>());

        return filter;
    }

    private ISelectModelsFromSearchableFlyoutViewModel? CreateSelectRecipesViewModel(
        IEnumerable<int>? recipeIdsFromRations)
    {
        // Returns null without the add-recipe permission.
        if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_AddRecipe))
        {
            return null;
        }

        // The flyout loads its recipes through GetListRecipes, which sorts them.
        var viewModel = SelectModelsFromSearchableFlyoutViewModelBuilder
            .Create<ListRecipe>(async () => await GetListRecipes());

        viewModel.Filter = GetListFilter<ListRecipe>(recipeIdsFromRations);
        viewModel.EntitiesSelected +=
            async (_, args) => await PlusButtonEntitiesSelected(args, BestmixDomainType.Recipe);

        return viewModel;
    }

    private ISelectModelsFromSearchableFlyoutViewModel? CreateSelectProductMastersFromFlyoutViewModel(
        IEnumerable<int>? productIdsFromRations)
    {
        // Needs both the add-active-product permission and the UseProducts feature.
        if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_AddActiveProduct))
        {
            return null;
        }

        if (!Permissions.HasFeature(BestmixFeature.UseProducts))
        {
            return null;
        }

        // Lists product masters but shows them with the active product image and label. Selected
        // masters are converted to active products in PlusButtonEntitiesSelected.
        var viewModel = SelectModelsFromSearchableFlyoutViewModelBuilder
            .Create<ListProductMaster>(
                async () => await GetListProductMasters(),
                BestmixDomainType.ActiveProduct.Image,
                BestmixDomainType.ActiveProduct.TranslateToken);

        viewModel.Filter = GetListFilter<ListProductMaster>(productIdsFromRations);
        viewModel.EntitiesSelected += async (_, args) => await PlusButtonEntitiesSelected(args, BestmixDomainType.ProductMaster);

        return viewModel;
    }

    private NorrorelFilter<T> GetListFilter<T>(IEnumerable<int>? materialIds)
        where T : IListObject, IHasCustomerId
    {
        // The customer must be in PossibleCustomerIds, which always includes -1 after
        // DeterminePossibleCustomerIds.
        List<INorrorelFilter> childFilters =
        [
            new NorrorelFilter<T>(e => e.CustomerId, PossibleCustomerIds, true)
        ];

        // When materials come from rations, the entity id must also be one of the given material
        // ids.
        if (_useMaterialsFromRations)
        {
            childFilters.Add(new NorrorelFilter<T>(e => e.Id, materialIds!, true));
        }

        return new NorrorelFilter<T>(NorrorelBooleanOperator.AND, childFilters);
    }

    private async Task<List<ListRecipe>> GetListRecipes()
    {
        var recipes = await ApiClient.GetListObjects<ListRecipe>();

        // OrderByDescending on a bool puts true first, so entries with a customer other than -1
        // come first, followed by site description and then code.
        return recipes
              .OrderByDescending(x => x.CustomerId != -1)
              .ThenBy(x => x.Site.DescriptionOrNoDescription)
              .ThenBy(x => x.Code)
              .ToList();
    }

    private async Task<List<ListProductMaster>> GetListProductMasters()
    {
        var productMasters = await ApiClient.GetListObjects<ListProductMaster>();

        return productMasters
              .OrderByDescending(x => x.CustomerId != -1)
              .ThenBy(x => x.Site.DescriptionOrNoDescription)
              .ThenBy(x => x.Code)
              .ToList();
    }

    /// <summary>
    /// Turns flyout choices into typed ids and grid rows. Recipes are locked first, and product
    /// masters are converted to active products before rows are added.
    /// </summary>
    private async Task PlusButtonEntitiesSelected(EntitiesSelectedEventArgs args, NorrorelDomainType materialType)
    {
        var materialIds = args.Entities.Select(x => x.Id).ToList();

        if (materialType.Name == BestmixDomainType.Recipe.Name)
        {
            // Recipes must be locked for batch processing. If the user cancels, nothing is added.
            var lockResult = await _entityLockHelper.AddLocksToGroupOrShowMdc(
                    EntityLockActionType.BatchProcessing,
                    args.Entities.Select(x => x.GetTypedId()).ToList(),
                    this,
                    true);

            if (lockResult == LockResult.CancelCurrentAction)
            {
                return;
            }
        }

        // Special material types needs to be adjusted.
        if (materialType.Name == BestmixDomainType.ProductMaster.Name)
        {
            var arg = new FunctionArgument().WithIntList(materialIds);

            // Asks the server which active products belong to the chosen masters. If it returns
            // none, nothing is added.
            var response = await ExecuteFunction(ApiFunction.GetActiveProductsToAddToComposition, new Product(), arg);

            var translationIds = response.Result.Json.FromJson<List<ActiveProductIdWithMasterId>>()!;

            if(translationIds.IsNullOrEmpty())
            {
                return;
            }

            // Records the master of each active product so the master id can be found when the row
            // is removed.
            translationIds.ForEach(x =>  _sharedState.ProductMasterIdByActiveProductId[x.ActiveProductId] = x.ProductMasterId);
            materialIds = translationIds.Select(x => x.ActiveProductId).ToList();
            // From here on, typed ids use the original entity ids under the ProductMaster name,
            // while rows use the active product ids under Product. Example: master 10 maps to
            // active product 55, giving the typed id ProductMaster:10, the row Product:55 and
            // map[55]=10.
            materialType = BestmixDomainType.Product;
        }

        // Set the type cast domain names.

        AddMaterialsToMaterialTypedIds(
            args.Entities.Select(x => x.Id).ToList(),
            materialType.Name == BestmixDomainType.Product.Name ? BestmixDomainType.ProductMaster.Name! : materialType.Name!);
        AddMaterialsToCompositionRows(materialIds, materialType.Name!);

        // Adding rows disables both options, so the form is told to re-evaluate them.
        NotifyOfPropertyChange(nameof(IsChangeConstraintsForOptionEnabled));
        NotifyOfPropertyChange(nameof(IsRationTypeOptionEnabled));
    }

    private void AddMaterialsToMaterialTypedIds(List<int> materialIds, string materialTypeName)
    {
        foreach (var selectedMaterialId in materialIds)
        {
            var materialTypedId = NorrorelTypedId.Create(materialTypeName, selectedMaterialId);

            // Skips ids already present, so picking the same material twice adds it only once.
            if (!_sharedState.MaterialTypedIds.Any(x => x == materialTypedId))
            {
                _sharedState.MaterialTypedIds.Add(materialTypedId);
            }
        }
    }

    private void AddMaterialsToCompositionRows(List<int> materialIds, string materialTypeName)
    {
        foreach (var selectedMaterialId in materialIds)
        {
            var materialTypedId = NorrorelTypedId.Create(materialTypeName, selectedMaterialId);

            // Rows are deduplicated by typed id and carry only the id and type name.
            if (!_sharedState.CompositionRows.Any(x => x.MaterialTypedId == materialTypedId))
            {
                _sharedState.CompositionRows.Add(
                    new BatchProcessingChangeCompositionMaterialRow
                    {
                        MaterialId = selectedMaterialId,
                        MaterialTypeName = materialTypeName
                    });
            }
        }

        // Set even when every id was a duplicate or the list was empty.
        _sharedState.HasPendingChanges = HasPendingChanges = true;
    }

    /// <inheritdoc />
    public override async Task<bool> EvaluatePage()
    {
        // Clears earlier errors so that only the current result is shown.
        Errors.Clear();

        // The page is valid only with at least one composition row.
        var canContinue = _sharedState.CompositionRows.Any();

        if (!canContinue)
        {
            Errors.Add(BestmixToken.UILabel_NeedsAtLeastOneMaterial);
        }

        await Task.CompletedTask;

        return canContinue;
    }

    private (IEnumerable<int>? IngredientIds, IEnumerable<int>? RecipeIds, IEnumerable<int>? ProductMasterIds)
        GetMaterialIdsFromRations()
    {
        // Without ration data, or when materials do not come from rations, no id restriction is
        // returned.
        if (!_useMaterialsFromRations || _materialTypedIdsFromRations is null)
        {
            return (null, null, null);
        }

        var selectableMaterials = new HashSet<NorrorelTypedId>();

        if (_sharedState.ChangeConstraintsFor == BestmixChangeConstraintsForOption.Composition.Name)
        {
            // The Composition option always allows adding. It uses normal ration materials plus
            // either concentrate or basis materials.
            IsConsolidatedCompositionEnabled = true;
            AddMaterials(
                _materialTypedIdsFromRations.MaterialTypedIdsFromNormalRations,
                _materialTypedIdsFromRations.MaterialTypedIdsFromBasis,
                _materialTypedIdsFromRations.MaterialTypedIdsFromConcentrate);
        }
        else
        {
            // The consolidated sets are used here, and adding is blocked when the server reports
            // consolidated composition as blocked. This getter therefore changes
            // IsConsolidatedCompositionEnabled as a side effect.
            IsConsolidatedCompositionEnabled = !_materialTypedIdsFromRations.IsConsolidatedCompositionBlocked;
            AddMaterials(
                _materialTypedIdsFromRations.MaterialTypedIdsFromConsolidatedComposition,
                _materialTypedIdsFromRations.MaterialTypedIdsFromConsolidatedBasis,
                _materialTypedIdsFromRations.MaterialTypedIdsFromConsolidatedConcentrate);
        }

        // The id lists split the merged set by domain type and are evaluated lazily over the local
        // set.
        var ingredientIds = selectableMaterials
                           .Where(x => x.DomainTypeName == BestmixDomainType.Ingredient.Name)
                           .Select(x => x.Id);
        var recipeIds = selectableMaterials
                       .Where(x => x.DomainTypeName == BestmixDomainType.Recipe.Name)
                       .Select(x => x.Id);
        var productMasterIds = selectableMaterials
                              .Where(x => x.DomainTypeName == BestmixDomainType.ProductMaster.Name)
                              .Select(x => x.Id);

        return (ingredientIds, recipeIds, productMasterIds);

        void AddMaterials(
            HashSet<NorrorelTypedId> normalRationMaterials,
            HashSet<NorrorelTypedId> basisMaterials,
            HashSet<NorrorelTypedId> concentrateMaterials)
        {
            selectableMaterials.UnionWith(normalRationMaterials);

            // Extra sets are added only when concentrate rations are selected. The Concentrate
            // type takes the concentrate set, and any other value takes the basis set.
            if (_hasConcentrateRationsSelected)
            {
                if (_sharedState.ConcentrateRationCompositionType == BestmixConcentratedRationType.Concentrate.Name)
                {
                    selectableMaterials.UnionWith(concentrateMaterials);
                }
                else
                {
                    selectableMaterials.UnionWith(basisMaterials);
                }
            }
        }
    }

    private void DeterminePossibleCustomerIds()
    {
        // Casts each selected list object to IHasCustomerId and collects the distinct customer
        // ids. Example: customers 5, 5 and 7 give [5,7], and adding -1 gives [5,7,-1].
        _sharedState.CustomerIdsFromSelectedFormula =
            _sharedState.Configuration.Selections.ObjectCollection1.ListObjects
                        .Select(x => ((IHasCustomerId)x).CustomerId).Distinct().ToList();

        // -1 is added once, so entries with that customer id always pass the customer filter.
        if (!_sharedState.CustomerIdsFromSelectedFormula.Contains(-1))
        {
            _sharedState.CustomerIdsFromSelectedFormula.Add(-1);
        }
    }

    #endregion

    /// <summary>
    /// A button for displaying a huge plus button, containing buttons for selecting materials.
    /// </summary>
    private NorrorelMenuFlyoutButton? CreatePlusButton()
    {
        // Returns null when no flyout is permitted, for example when the user lacks all three add
        // permissions.
        var viewModels = CreateSearchableMaterialsFlyoutViewModels();
        if (viewModels.Length == 0)
        {
            return null;
        }

        // The label mentions active products only when the UseProducts feature is on.
        var plusButton = NorrorelPlusButtonBuilder.Create(
            Permissions.HasFeature(BestmixFeature.UseProducts)
                ? BestmixToken.UiLabel_Add_Ingredient_Recipe_ActiveProduct
                : BestmixToken.UiLabel_Add_Ingredient_Recipe,
            viewModels);

        // Evaluated on demand, so the button follows later changes to
        // IsConsolidatedCompositionEnabled.
        plusButton.HasAccess = () => IsConsolidatedCompositionEnabled;

        return plusButton;
    }

    private ISelectModelsFromSearchableFlyoutViewModel[] CreateSearchableMaterialsFlyoutViewModels()
    {
        // Must run before the flyouts are built, because their filters read PossibleCustomerIds.
        DeterminePossibleCustomerIds();

        var materialIds = GetMaterialIdsFromRations();

        List<ISelectModelsFromSearchableFlyoutViewModel?> viewModels = new()
        {
            CreateSelectIngredientsViewModel(materialIds.IngredientIds),
        };

        // Recipe and active product flyouts are offered only for the Composition option. Otherwise
        // only ingredients can be added.
        if (_sharedState.ChangeConstraintsFor == BestmixChangeConstraintsForOption.Composition.Name)
        {
            viewModels.Add(CreateSelectRecipesViewModel(materialIds.RecipeIds));
            viewModels.Add(CreateSelectProductMastersFromFlyoutViewModel(materialIds.ProductMasterIds));
        }

        return viewModels.Where(x => x is not null).ToArray()!;
    }
}

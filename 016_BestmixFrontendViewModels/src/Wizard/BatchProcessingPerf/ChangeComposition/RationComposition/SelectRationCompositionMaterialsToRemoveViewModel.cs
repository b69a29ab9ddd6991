/*
 * Lets the user pick ingredients, recipes and product masters to remove from the compositions of
 * the rations selected earlier in a batch-processing wizard. On activation the page compares the
 * current ration selection with the last one it saw. When the selection differs, it clears the
 * chosen rows, settles the concentrate option, and refetches the materials each selected ration
 * contains. It then filters those materials by the option and rebuilds the plus button, whose
 * flyouts offer only those materials. Chosen rows live in the shared state's CompositionRows,
 * which the grid reads on demand. Adding rows, removing rows or changing the option sets
 * HasPendingChanges on both this page and the shared state.
 */
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.DynamicQueries;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RationComposition;

public class SelectRationCompositionMaterialsToRemoveViewModel : WizardPageViewModelBase
{
    /// <summary>
    /// Passed in through the constructor. This page reads the ration selection from it and writes
    /// the chosen rows, the concentrate type and the fetched material map into it.
    /// </summary>
    private readonly SharedBatchProcessingFormulaRemoveComposition _sharedState;
    /// <summary>
    /// User setting under which the last chosen concentrate option is saved by
    /// RationTypeValueChanged and read back on activation.
    /// </summary>
    private readonly NorrorelUserSettingKey _forConcentratesRemoveFrom;
    private NorrorelMenuItemCollection _compositionMaterialFlyoutButton;
    private NorrorelGridContext<BatchProcessingRemoveCompositionMaterialRow> _compositionContext;
    private NorrorelFormContext<SharedBatchProcessingFormulaRemoveComposition> _optionsFormContext;
    /// <summary>
    /// True when any selected ration is formulated as a concentrate; it controls whether the option
    /// field is shown.
    /// </summary>
    private bool _concentrateOptionVisible;
    /// <summary>
    /// True only while no rows are chosen, since changing the option clears all chosen rows.
    /// </summary>
    private bool _concentrateOptionEnabled;

    /// <summary>
    /// Bound to the view. It holds the plus button, or is an empty collection when the user may
    /// open no flyout.
    /// </summary>
    public NorrorelMenuItemCollection CompositionMaterialPlusButton
    {
        get => _compositionMaterialFlyoutButton;
        private set
        {
            if (Equals(_compositionMaterialFlyoutButton, value))
            {
                return;
            }

            _compositionMaterialFlyoutButton = value;
            OnPropertyChanged(nameof(CompositionMaterialPlusButton));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Composition;

    public NorrorelGridContext<BatchProcessingRemoveCompositionMaterialRow> CompositionContext
    {
        get => _compositionContext;
        set
        {
            if (Equals(_compositionContext, value))
            {
                return;
            }

            _compositionContext = value;
            OnPropertyChanged(nameof(CompositionContext));
        }
    }

    public NorrorelFormContext<SharedBatchProcessingFormulaRemoveComposition> OptionsFormContext
    {
        get => _optionsFormContext;
        set
        {
            if (Equals(_optionsFormContext, value))
            {
                return;
            }

            _optionsFormContext = value;
            OnPropertyChanged(nameof(OptionsFormContext));
        }
    }

    public bool ConcentrateOptionVisible
    {
        get => _concentrateOptionVisible;
        set
        {
            if (_concentrateOptionVisible == value)
            {
                return;
            }

            _concentrateOptionVisible = value;
            OnPropertyChanged(nameof(ConcentrateOptionVisible));
        }
    }

    public bool ConcentrateOptionEnabled
    {
        get => _concentrateOptionEnabled;
        set
        {
            if (_concentrateOptionEnabled == value)
            {
                return;
            }

            _concentrateOptionEnabled = value;
            OnPropertyChanged(nameof(ConcentrateOptionEnabled));
        }
    }

    /// <summary>
    /// Allowed ids for the ingredient, recipe and product master flyout filters, set by
    /// FilterPossibleMaterialTypedIds. They are deferred LINQ queries, so they are re-evaluated
    /// each time they are enumerated.
    /// </summary>
    private IEnumerable<int> _ingredientMaterialIds;
    private IEnumerable<int> _recipeMaterialIds;
    private IEnumerable<int> _productMasterMaterialIds;
    /// <summary>
    /// Set by VerifyRationSelectionChanged and read by OnActivated and GetPossibleMaterialTypedIds
    /// to decide whether to reset rows and refetch.
    /// </summary>
    private bool _rationSelectionChanged;
    /// <summary>
    /// Snapshot of the ration ids seen at the last change. It starts empty, so a first activation
    /// with rations selected counts as a change, while one with nothing selected does not.
    /// </summary>
    private List<int> _selectedRationIds;

    public SelectRationCompositionMaterialsToRemoveViewModel(SharedBatchProcessingFormulaRemoveComposition sharedState, NorrorelTranslateToken headerToken)
    {
        Header = headerToken;
        _sharedState = sharedState;
        _selectedRationIds = new List<int>();
        _forConcentratesRemoveFrom = UserSettingKey.BatchProcessingRationCompositionForConcentratesRemoveFromOption;
    }

    public override async Task OnActivated()
    {
        VerifyRationSelectionChanged();

        if (_rationSelectionChanged)
        {
            _sharedState.CompositionRows.Clear();

            // Only list objects that are ListRation count; the option is shown if at least one of
            // them is formulated as a concentrate.
            ConcentrateOptionVisible = _sharedState.Configuration.Selections.ObjectCollection1.ListObjects
                .OfType<ListRation>()
                .Any(r => r.FormulateAsConcentrate);

            if (ConcentrateOptionVisible)
            {
                // Uses the saved user choice and falls back to Concentrate when nothing is saved.
                _sharedState.ConcentrateRationCompositionType = UserSettingsService.Data.GetValueForKey(_forConcentratesRemoveFrom.Name) ??
                                                                BestmixConcentratedRationType.Concentrate.Name;
            }
            else
            {
                // With no concentrate rations the option is hidden and forced to Basis, so the
                // filter keeps only non-concentrate entries for every ration.
                _sharedState.ConcentrateRationCompositionType = BestmixConcentratedRationType.Basis.Name;
            }

            // Rows were cleared just above, so this always enables the option here.
            ConcentrateOptionEnabled = _sharedState.CompositionRows.Count == 0;
        }

        // The plus button is rebuilt when the ration selection changed or when this page or the
        // shared state has marked a change. Both flags are then reset together.
        if (_rationSelectionChanged || HasPendingChanges || _sharedState.HasPendingChanges)
        {
            // Without forceRefetch, the API is queried again only when the ration selection
            // changed; otherwise the button is rebuilt from the existing id lists.
            await RefreshPlusButton();
            _sharedState.HasPendingChanges = HasPendingChanges = false;
        }
    }

    private void VerifyRationSelectionChanged()
    {
        var entityIds = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds;
        // Order-insensitive comparison. For example, [1,2] against [2,3] has equal counts, but
        // Except yields {3}, so it counts as a change. Duplicates are ignored by Except, so
        // [1,1,2] against [1,2,2] counts as unchanged.
        _rationSelectionChanged = entityIds.Count != _selectedRationIds.Count ||
                                  entityIds.Except(_selectedRationIds).Any();
        if (_rationSelectionChanged)
        {
            // Copied into a new list so that later changes to the shared selection cannot alter
            // the snapshot.
            _selectedRationIds = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList();
        }
    }

    /// <summary>
    /// forceRefetch makes the fetch run even when the ration selection is unchanged; the button is
    /// then rebuilt from the refreshed id lists.
    /// </summary>
    private async Task RefreshPlusButton(bool forceRefetch = false)
    {
        await GetPossibleMaterialTypedIds(forceRefetch);
        var plusButton = CreatePlusButton();
        CompositionMaterialPlusButton = plusButton == null ? new NorrorelMenuItemCollection() : new NorrorelMenuItemCollection { plusButton };
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Fetches only if _rationSelectionChanged is already true at this point; otherwise the id
        // lists keep whatever values they currently hold.
        await GetPossibleMaterialTypedIds();
        CreateOptionsFormContext();
        var plusButton = CreatePlusButton();
        CompositionMaterialPlusButton = plusButton == null ? new NorrorelMenuItemCollection() : new NorrorelMenuItemCollection { plusButton };
        CompositionContext = CreateCompositionGridContext();
    }

    private async Task GetPossibleMaterialTypedIds(bool forceRefetch = false)
    {
        if (_rationSelectionChanged | forceRefetch)
        {
            // Asks the server, for the snapshot of selected ration ids, which materials each
            // ration's composition contains.
            var result = await ExecuteFunction(ApiFunction.GetMaterialTypeIdsByRationFromRationsComposition, new Ration(), new FunctionArgument().WithIntList(_selectedRationIds));
            // The JSON maps each ration id to a set of pairs: the typed material id and whether
            // that entry belongs to the concentrate part.
            var dict = result.Result.Json.FromJson<Dictionary<int, HashSet<(NorrorelTypedId TypedMaterialId, bool IsConcentrate)>>>();
            _sharedState.MaterialTypeIdsByRationId = dict;

            // Recomputes the per-type id lists from the new map under the current concentrate
            // option.
            FilterPossibleMaterialTypedIds();
        }
    }

    /// <summary>
    /// Reads the ration from the client-side list object cache. The caller treats a null result as
    /// a ration that is not formulated as a concentrate.
    /// </summary>
    private ListRation GetRation(int rationId)
    {
        return ApiClient.ListObjectCache.Get<ListRation>(rationId, true);
    }

    private void FilterPossibleMaterialTypedIds()
    {
        // A missing or empty map leaves all three id lists empty.
        if (_sharedState.MaterialTypeIdsByRationId == null || _sharedState.MaterialTypeIdsByRationId.Count == 0)
        {
            _ingredientMaterialIds = Enumerable.Empty<int>();
            _recipeMaterialIds = Enumerable.Empty<int>();
            _productMasterMaterialIds = Enumerable.Empty<int>();
            return;
        }

        var isConcentrate = _sharedState.ConcentrateRationCompositionType == BestmixConcentratedRationType.Concentrate.Name;

        // Each ration's concentrate flag is looked up once, before the lazy query below uses it.
        var rationConcentrateById = _sharedState.MaterialTypeIdsByRationId.Keys
            .ToDictionary(id => id, id => GetRation(id)?.FormulateAsConcentrate ?? false);

        // An entry is kept when its IsConcentrate flag equals (ration is concentrate AND option is
        // Concentrate). With the Concentrate option, a concentrate ration keeps only its
        // concentrate entries and a normal ration keeps only its non-concentrate entries. With
        // Basis, every ration keeps only non-concentrate entries.
        var matchingMaterials = _sharedState.MaterialTypeIdsByRationId
            .SelectMany(kv =>
            {
                var rationFormulateAsConcentrate = rationConcentrateById[kv.Key];
                return kv.Value
                    .Where(m => m.IsConcentrate == (rationFormulateAsConcentrate & isConcentrate))
                    .Select(m => m.TypedMaterialId);
            });

        // Split by domain type name, with repeated ids from several rations collapsed by Distinct.
        _ingredientMaterialIds = matchingMaterials.Where(mt => mt.DomainTypeName == BestmixDomainType.Ingredient.Name).Select(mt => mt.Id).Distinct();
        _recipeMaterialIds = matchingMaterials.Where(mt => mt.DomainTypeName == BestmixDomainType.Recipe.Name).Select(mt => mt.Id).Distinct();
        _productMasterMaterialIds = matchingMaterials.Where(mt => mt.DomainTypeName == BestmixDomainType.ProductMaster.Name).Select(mt => mt.Id).Distinct();
    }

    private NorrorelMenuFlyoutButton? CreatePlusButton()
    {
        var searchableFlyoutViewModels = CreateSearchableMaterialsFlyoutViewModels();
        // Returns null when permissions allow no flyout; callers then bind an empty menu
        // collection.
        if (searchableFlyoutViewModels.Length == 0)
        {
            return null;
        }

        // The button label mentions active products only when the UseProducts feature is on.
        return NorrorelPlusButtonBuilder.Create(
            Permissions.HasFeature(BestmixFeature.UseProducts)
                ? BestmixToken.UiLabel_Add_Ingredient_Recipe_ActiveProduct
                : BestmixToken.UiLabel_Add_Ingredient_Recipe,
            searchableFlyoutViewModels);
    }

    private ISelectModelsFromSearchableFlyoutViewModel[] CreateSearchableMaterialsFlyoutViewModels()
    {
        // Null entries from missing permissions are dropped, keeping the order ingredients,
        // recipes, product masters.
        return new List<ISelectModelsFromSearchableFlyoutViewModel?>
        {
            CreateSelectIngredientsViewModel(),
            CreateSelectRecipesViewModel(),
            CreateSelectProductMastersFromFlyoutViewModel()
        }.Where(x => x != null).ToArray();
    }

    private ISelectModelsFromSearchableFlyoutViewModel CreateSelectIngredientsViewModel()
    {
        if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_AddIngredient))
        {
            return null;
        }

        var selectIngredientsViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredient>(
            listItemsProvider: null,
            image: null);

        // Restricts the ingredient flyout to ingredients found in the selected rations'
        // compositions.
        var filter = GetListFilter<ListIngredient>(_ingredientMaterialIds);
        selectIngredientsViewModel.Filter = filter;
        selectIngredientsViewModel.ActOnAsyncNotification = true;
        // Selected entities are tagged as Ingredient before being added as rows.
        selectIngredientsViewModel.EntitiesSelected += (_, args) => PlusButtonEntitiesSelected(args, BestmixDomainType.Ingredient);

        return selectIngredientsViewModel;
    }

    private NorrorelFilter<T> GetListFilter<T>(IEnumerable<int> materialIds)
        where T : IListObject, IHasCustomerId
    {
        // Builds the key selector x => (object)((IHasId)x).Id. It casts inside the expression
        // because T is not constrained to IHasId, and boxes the result to match Func<T, object>.
        var paramExpression = Expression.Parameter(typeof(T), "x");
        var convertIdToObject = Expression.Convert(
            Expression.Property(Expression.Convert(paramExpression, typeof(IHasId)), typeof(IHasId).GetMethod("get_Id", Type.EmptyTypes)), typeof(object));

        var predicateExpression = Expression.Lambda<Func<T, object>>(convertIdToObject, paramExpression);
        // The selector is paired with the allowed ids to form the flyout filter.
        var filter = new NorrorelFilter<T>(predicateExpression, materialIds, true);
        return filter;
    }

    private ISelectModelsFromSearchableFlyoutViewModel CreateSelectRecipesViewModel()
    {
        if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_AddRecipe))
        {
            return null;
        }

        // The recipe flyout loads its items through GetListRecipes, so they arrive pre-sorted.
        var selectRecipesViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListRecipe>(async () => await GetListRecipes());

        var filter = GetListFilter<ListRecipe>(_recipeMaterialIds);
        selectRecipesViewModel.Filter = filter;
        selectRecipesViewModel.EntitiesSelected += (_, args) => PlusButtonEntitiesSelected(args, BestmixDomainType.Recipe);

        return selectRecipesViewModel;
    }

    private ISelectModelsFromSearchableFlyoutViewModel CreateSelectProductMastersFromFlyoutViewModel()
    {
        if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RationEdit_Tab_AddActiveProduct))
        {
            return null;
        }

        // Product masters need both the function permission and the UseProducts feature. They are
        // shown with the active product image and label but tagged as ProductMaster.
        if (Permissions.HasFeature(BestmixFeature.UseProducts))
        {
            var selectProductMasterFromFlyoutViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListProductMaster>(
                async () => await GetListProductMasters(),
                image: BestmixDomainType.ActiveProduct.Image,
                displayToken: BestmixDomainType.ActiveProduct.TranslateToken,
                isSortedList: true);

            selectProductMasterFromFlyoutViewModel.Filter = GetListFilter<ListProductMaster>(_productMasterMaterialIds);
            selectProductMasterFromFlyoutViewModel.EntitiesSelected += (_, args) => PlusButtonEntitiesSelected(args, BestmixDomainType.ProductMaster);
            return selectProductMasterFromFlyoutViewModel;
        }

        return null;
    }

    private async Task<List<ListRecipe>> GetListRecipes()
    {
        // Recipes whose CustomerId is not -1 sort first, since true orders above false when
        // descending. Within each group they sort by site description and then by code.
        return (await ApiClient.GetListObjects<ListRecipe>())
            .OrderByDescending(x => x.CustomerId != -1)
            .ThenBy(x => x.Site.DescriptionOrNoDescription)
            .ThenBy(x => x.Code)
            .ToList();
    }

    private async Task<List<ListProductMaster>> GetListProductMasters()
    {
        // Uses the same ordering as GetListRecipes.
        return (await ApiClient.GetListObjects<ListProductMaster>())
            .OrderByDescending(x => x.CustomerId != -1)
            .ThenBy(x => x.Site.DescriptionOrNoDescription)
            .ThenBy(x => x.Code)
            .ToList();
    }

    private void PlusButtonEntitiesSelected(EntitiesSelectedEventArgs args, NorrorelDomainType materialType)
    {
        // Only the ids are kept; the material type comes from the flyout that raised the event.
        var materialIds = args.Entities.Select(x => x.Id).ToList();
        AddMaterialsToCompositionRows(materialIds, materialType.Name);
    }

    private void AddMaterialsToCompositionRows(List<int> materialIds, string materialTypeName)
    {
        foreach (var materialId in materialIds)
        {
            var materialTypedId = NorrorelTypedId.Create(materialTypeName, materialId);
            // Duplicates are detected by typed id, so the same numeric id under a different
            // material type is still added. An id repeated within one call is added once and
            // warned about after that.
            if (!_sharedState.CompositionRows.Any(x => x.MaterialTypedId == materialTypedId))
            {
                _sharedState.CompositionRows.Add(
                    new BatchProcessingRemoveCompositionMaterialRow
                    {
                        MaterialId = materialId,
                        MaterialTypeName = materialTypeName
                    });
            }
            else
            {
                // One warning is shown per duplicate, and the remaining ids are still processed.
                DialogProvider.ShowMessageBox(
                    this,
                    BestmixToken.MsgBox_MaterialIsAlreadySelectedToRemove_Message,
                    NorrorelTranslateToken.NullToken,
                    MsgBoxButton.Ok,
                    MsgBoxImage.Warning);
            }
        }

        // Flags are set even when every id was a duplicate.
        _sharedState.HasPendingChanges = HasPendingChanges = true;
        // Any chosen row locks the concentrate option, because changing it would discard the rows.
        ConcentrateOptionEnabled = _sharedState.CompositionRows.Count == 0;
    }

    private NorrorelGridContext<BatchProcessingRemoveCompositionMaterialRow> CreateCompositionGridContext()
    {
        NorrorelGridContext<BatchProcessingRemoveCompositionMaterialRow> gridContext = new();

        var appSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code).WithDecorator<BatchProcessingRemoveCompositionMaterialRow>(CompositionCodeDecorator);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
        gridContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version);

        // The status column is added only when recipe statuses or general statuses are in use, and
        // it starts hidden.
        if (appSettings.UseRecipeStatuses || appSettings.UseStatuses)
        {
            gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription).WithIsVisible(false);
        }

        // The grid reads the shared list on demand, so adds and removes show without rebuilding
        // the context.
        gridContext.DynamicItems = () => _sharedState.CompositionRows;
        // The remove action, also bound to the Delete key, acts on the grid's current selection.
        gridContext.ContextMenuItems =
        [
            new NorrorelMenuButton(
                BestmixToken.Button_RemoveMaterials,
                NorrorelImage.Delete,
                CommandBuilder.Create(_ => RemoveMaterials(CompositionContext?.SelectedItems), null, Key.Delete))
        ];
        gridContext.ShowEditorButtonsAlways = true;

        return gridContext;
    }

    private NorrorelGridCellDecoration CompositionCodeDecorator(RowCellValue<BatchProcessingRemoveCompositionMaterialRow> compositionRow)
    {
        NorrorelGridCellDecoration cellDecoration = new();

        var material = compositionRow.CurrentRow;
        // Rows without an image get an empty decoration.
        if (material.Image != null)
        {
            cellDecoration.Icons.Add(new NorrorelGridIcon(material.Image));
        }

        return cellDecoration;
    }

    private void RemoveMaterials(NorrorelObservableCollection<BatchProcessingRemoveCompositionMaterialRow> selection)
    {
        // An empty selection does nothing and shows no dialog.
        if (selection.Any())
        {
            // Rows are removed only when the user confirms with Yes.
            if (DialogProvider.ShowMessageBox(
                    this,
                    BestmixToken.MsgBox_RemoveMaterialsInBatchProcessing,
                    BestmixToken.MsgBox_RemoveMaterialsTitle,
                    MsgBoxButton.YesNo,
                    MsgBoxImage.Exclamation) == true)
            {
                _sharedState.CompositionRows.RemoveRange(selection);

                // Clears the selection after removal so no removed rows stay selected.
                CompositionContext?.SelectedItems.Clear();
                _sharedState.HasPendingChanges = HasPendingChanges = true;
                // Re-enables the concentrate option once the last row is gone.
                ConcentrateOptionEnabled = _sharedState.CompositionRows.Count == 0;
            }
        }
    }

    private void CreateOptionsFormContext()
    {
        var compositionFormContext = new NorrorelFormContext<SharedBatchProcessingFormulaRemoveComposition>();

        // The lookup edits ConcentrateRationCompositionType on the shared state, and changes go
        // through RationTypeValueChanged. Visibility and enabled state are read from the two
        // properties each time they are evaluated.
        compositionFormContext.AddFieldEnumLookup(
                BestmixToken.Field_ForConcentratesRemoveFrom,
                x => x.ConcentrateRationCompositionType,
                BestmixConcentratedRationType.GetAll(),
                RationTypeValueChanged,
                DisplayWidth.Medium)
            .WithDynamicIsVisible(() => ConcentrateOptionVisible)
            .WithDynamicIsEnabled(() => ConcentrateOptionEnabled);

        compositionFormContext.Entity = _sharedState;
        OptionsFormContext = compositionFormContext;
    }

    private Task RationTypeValueChanged(string rationType)
    {
        // Stores the normalized name; a name that GetByName does not recognise yields null.
        _sharedState.ConcentrateRationCompositionType = BestmixConcentratedRationType.GetByName(rationType)?.Name;
        // Rows chosen under the previous option are discarded, which also re-enables the option
        // below.
        _sharedState.CompositionRows.Clear();

        // Saves the raw value so the next activation can restore it.
        UserSettingsService.Data.SetValueForKey(_forConcentratesRemoveFrom.Name, rationType);

        _sharedState.HasPendingChanges = HasPendingChanges = true;
        ConcentrateOptionEnabled = _sharedState.CompositionRows.Count == 0;

        // Re-filters the existing map without calling the server, then rebuilds the plus button
        // for the new option.
        FilterPossibleMaterialTypedIds();
        var plusButton = CreatePlusButton();
        CompositionMaterialPlusButton = plusButton == null ? new NorrorelMenuItemCollection() : new NorrorelMenuItemCollection { plusButton };

        return Task.CompletedTask;
    }

    public override async Task<bool> EvaluatePage()
    {
        // Errors are cleared first so messages from an earlier evaluation do not persist.
        Errors.Clear();

        // The page is valid only with at least one material chosen to remove.
        if (!_sharedState.CompositionRows.Any())
        {
            Errors.Add(BestmixToken.UILabel_NeedsAtLeastOneMaterial);
        }

        await Task.CompletedTask;

        return !Errors.Any();
    }
}

/*
 * A wizard page where the user picks materials to replace across the products chosen earlier, and
 * for each of them picks replacement materials with a value. All choices are kept in the shared
 * SharedSubstituteProductInfo object: its MaterialsToReplace rows each hold their own
 * Replacements, and HasPendingChanges marks edits. OnInitialized loads the grid layouts and builds
 * the left grid. Each OnActivated reloads the materials used by the selected products, rebuilds
 * the add buttons and drops rows that no longer apply. Selecting a left row points the right grid
 * at that row's Replacements, and the value column header and value factor depend on the row's
 * replace type and the working data set's composition display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.Substitute;

public class ProductBatchProcessingCompositionViewModel : WizardPageViewModelBase
{
    /// <summary>
    /// Shared with the other wizard pages; the constructor resets its MaterialsToReplace, and every
    /// add or remove here sets its HasPendingChanges.
    /// </summary>
    private readonly SharedSubstituteProductInfo _sharedState;
    /// <summary>
    /// Only UseStatuses is read, to decide whether both grids get a hidden status column.
    /// </summary>
    private readonly ApplicationSettings _applicationSettings;
    /// <summary>
    /// Left grid row whose Replacements the right grid shows; set by MaterialChanged. Most handlers
    /// below dereference it with !, so they assume a row has been selected.
    /// </summary>
    private BatchProcessingProductSubstitutionMaterialToReplace? _selectedMaterialToReplace;
    /// <summary>
    /// Header token the right grid's value column was last built with; compared by Name so the grid
    /// is rebuilt only when the header text would change.
    /// </summary>
    private NorrorelTranslateToken? _valueHeaderToken;
    /// <summary>
    /// Supplies the composition display type and unit system, which decide the value header and the
    /// value factor.
    /// </summary>
    private readonly WorkingDataSet _wds;
    /// <summary>
    /// Customer ids allowed for replacement materials. It is filled by the replace-with filter
    /// builders when asked to refresh, and read by OnActivated to prune replacements.
    /// </summary>
    private IEnumerable<int>? _possibleCustomerIds;

    private IControlUserSetting? _layoutControlSubstitutionCompositionUserSetting;
    /// <summary>
    /// Like the other notifying properties here, the setter returns early on an equal value, so
    /// PropertyChanged fires only on a real change.
    /// </summary>
    public IControlUserSetting? LayoutControlSubstitutionCompositionUserSetting
    {
        get => _layoutControlSubstitutionCompositionUserSetting;
        set
        {
            if (Equals(_layoutControlSubstitutionCompositionUserSetting, value))
            {
                return;
            }

            _layoutControlSubstitutionCompositionUserSetting = value;
            OnPropertyChanged(nameof(LayoutControlSubstitutionCompositionUserSetting));
        }
    }

    private IControlUserSetting? _gridControlWithMaterialsToReplaceGridUserSetting;
    public IControlUserSetting? GridControlWithMaterialsToReplaceGridUserSetting
    {
        get => _gridControlWithMaterialsToReplaceGridUserSetting;
        set
        {
            if (Equals(_gridControlWithMaterialsToReplaceGridUserSetting, value))
            {
                return;
            }

            _gridControlWithMaterialsToReplaceGridUserSetting = value;
            OnPropertyChanged(nameof(GridControlWithMaterialsToReplaceGridUserSetting));
        }
    }

    private IControlUserSetting? _gridControlWithMaterialsReplaceWithGridUserSetting;
    public IControlUserSetting? GridControlWithMaterialsReplaceWithGridUserSetting
    {
        get => _gridControlWithMaterialsReplaceWithGridUserSetting;
        set
        {
            if (Equals(_gridControlWithMaterialsReplaceWithGridUserSetting, value))
            {
                return;
            }

            _gridControlWithMaterialsReplaceWithGridUserSetting = value;
            OnPropertyChanged(nameof(GridControlWithMaterialsReplaceWithGridUserSetting));
        }
    }

    private NorrorelTranslateToken? _materialsToReplaceToken;
    public NorrorelTranslateToken? MaterialsToReplaceToken
    {
        get => _materialsToReplaceToken;
        set
        {
            if (Equals(_materialsToReplaceToken, value))
            {
                return;
            }

            _materialsToReplaceToken = value;
            OnPropertyChanged(nameof(MaterialsToReplaceToken));
        }
    }

    private NorrorelTranslateToken? _replaceWithToken;
    public NorrorelTranslateToken? ReplaceWithToken
    {
        get => _replaceWithToken;
        set
        {
            if (Equals(_replaceWithToken, value))
            {
                return;
            }

            _replaceWithToken = value;
            OnPropertyChanged(nameof(ReplaceWithToken));
        }
    }

    public override NorrorelTranslateToken DisplayToken { get; }

    private NorrorelGridContext<BatchProcessingProductSubstitutionMaterialToReplace>? _materialsToReplaceGridContext;

    /// <summary>
    /// Left grid; built once in OnInitialized and never replaced afterwards.
    /// </summary>
    public NorrorelGridContext<BatchProcessingProductSubstitutionMaterialToReplace>? MaterialsToReplaceGridContext
    {
        get => _materialsToReplaceGridContext;
        private set
        {
            if (Equals(_materialsToReplaceGridContext, value))
            {
                return;
            }

            _materialsToReplaceGridContext = value;
            OnPropertyChanged(nameof(MaterialsToReplaceGridContext));
        }
    }

    private NorrorelGridContext<BatchProcessingProductSubstitutionReplaceWith>? _replaceWithGridContext;

    /// <summary>
    /// Right grid; it is rebuilt whenever the value header changes and set to null when no left row
    /// is selected. The setter also raises ReplacingMaterialsGridHidden, which is derived from it.
    /// </summary>
    public NorrorelGridContext<BatchProcessingProductSubstitutionReplaceWith>? ReplaceWithGridContext
    {
        get => _replaceWithGridContext;
        private set
        {
            if (Equals(_replaceWithGridContext, value))
            {
                return;
            }

            _replaceWithGridContext = value;
            OnPropertyChanged(nameof(ReplacingMaterialsGridHidden));
            OnPropertyChanged(nameof(ReplaceWithGridContext));
        }
    }

    private NorrorelMenuItemCollection? _materialsToReplaceButtons;

    public NorrorelMenuItemCollection? MaterialsToReplaceButtons
    {
        get => _materialsToReplaceButtons;
        set
        {
            if (Equals(_materialsToReplaceButtons, value))
            {
                return;
            }

            _materialsToReplaceButtons = value;
            OnPropertyChanged(nameof(MaterialsToReplaceButtons));
        }
    }

    private NorrorelMenuItemCollection? _replacingMaterialsButtons;

    public NorrorelMenuItemCollection? ReplacingMaterialsButtons
    {
        get => _replacingMaterialsButtons;
        set
        {
            if (Equals(_replacingMaterialsButtons, value))
            {
                return;
            }

            _replacingMaterialsButtons = value;
            OnPropertyChanged(nameof(ReplacingMaterialsButtons));
        }
    }

    /// <summary>
    /// True while OnActivated reloads data, so the left grid is hidden during the asynchronous
    /// work.
    /// </summary>
    private bool _materialsToReplaceGridContextHidden;

    public bool MaterialsToReplaceGridContextHidden
    {
        get => _materialsToReplaceGridContextHidden;
        private set
        {
            if (_materialsToReplaceGridContextHidden == value)
            {
                return;
            }

            _materialsToReplaceGridContextHidden = value;
            OnPropertyChanged(nameof(ReplacingMaterialsGridHidden));
            OnPropertyChanged(nameof(MaterialsToReplaceGridContextHidden));
        }
    }

    /// <summary>
    /// Recomputed on read; both setters it depends on raise its change notification, so bindings
    /// stay current without a backing field.
    /// </summary>
    public bool ReplacingMaterialsGridHidden => MaterialsToReplaceGridContextHidden || ReplaceWithGridContext == null;

    public ProductBatchProcessingCompositionViewModel(SharedSubstituteProductInfo sharedState)
    {
        _sharedState = sharedState;

        // Replaces the shared collection with a fresh empty one, so rows left over from an earlier
        // instance of this page are discarded.
        _sharedState.MaterialsToReplace = new NorrorelObservableCollection<BatchProcessingProductSubstitutionMaterialToReplace>();

        _wds = new WorkingDataSet(ClientContext);
        _applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);

        DisplayToken = BestmixToken.UiLabel_Composition;
        Header = BestmixToken.UILabel_SelectTheMaterials;
        MaterialsToReplaceToken = BestmixToken.UILabel_MaterialsToReplace;
    }

    public override Task OnInitialized()
    {
        // User settings must be loaded first, because BuildMaterialsToReplaceGridContext copies
        // the grid setting into the context when it is built.
        SetUserSettings();
        MaterialsToReplaceGridContext = BuildMaterialsToReplaceGridContext();
        return Task.CompletedTask;
    }

    private void SetUserSettings()
    {
        LayoutControlSubstitutionCompositionUserSetting = UserSettingsService!.Controls.GetOrCreateUserSetting(
            NorrorelUserSettingKey.GetOrCreateKey(
                BestmixUserSettingCategory.CreateProducts,
                UserSettingKey.CP_Products_LayoutControlSubstitutionComposition.Name));

        GridControlWithMaterialsToReplaceGridUserSetting = UserSettingsService!.Controls.GetOrCreateUserSetting(
            NorrorelUserSettingKey.GetOrCreateKey(
                BestmixUserSettingCategory.CreateProducts,
                UserSettingKey.CP_Products_NorrorelGridControlWithMaterialsToReplaceGrid.Name));

        GridControlWithMaterialsReplaceWithGridUserSetting = UserSettingsService!.Controls.GetOrCreateUserSetting(
            NorrorelUserSettingKey.GetOrCreateKey(
                BestmixUserSettingCategory.CreateProducts,
                UserSettingKey.CP_Products_NorrorelGridControlWithMaterialsReplaceWithGrid.Name));
    }

    public override async Task OnActivated()
    {
        // Hidden until the end of the method; the later set to false raises the change
        // notification again so the grid reappears with the reloaded rows.
        MaterialsToReplaceGridContextHidden = true;

        var materialsFromSelectedProducts = await GetMaterialsFromSelectedProducts();
        // Product ids among the used materials, resolved through the object cache to their product
        // master ids for the product filter of the left add button.
        var productIds = materialsFromSelectedProducts
            .Where(x => x.DomainTypeName == BestmixDomainType.Product.Name)
            .Select(x => x.Id);

        var productMasterIds = (await SharedBusinessServices.DomainObjectCache.Cache<Product>(productIds))
            .Select(x => x.ProductMasterId)
            .ToList();

        CreateMaterialsToReplaceButtons(materialsFromSelectedProducts, productMasterIds);

        // Keeps only rows whose material still appears in the selected products. Example: rows for
        // materials A and B, with only A still used, leaves just A.
        _sharedState.MaterialsToReplace.RemoveAll(
            row => !materialsFromSelectedProducts.Contains(row.MaterialTypedId));

        if (_sharedState.HasPendingChanges)
        {
            // Passing true recomputes _possibleCustomerIds from the current selections; this must
            // run before the loop below, which reads it.
            CreateReplaceWithMaterialsButtons(true);

            foreach (var materialToReplace in _sharedState.MaterialsToReplace)
            {
                // Drops replacements whose customer is no longer among the allowed ids, for
                // example after the product selection changed on an earlier page.
                materialToReplace.Replacements.RemoveAll(x => !_possibleCustomerIds!.Contains(x.MaterialCustomerId));
            }
        }

        MaterialsToReplaceGridContextHidden = false;
    }

    /// <summary>
    /// Rules are checked in order and only the first failing one is reported. Example: two rows,
    /// one of which has no replacements, yields only the at-least-one-replacement error even if
    /// values are also missing.
    /// </summary>
    public override Task<bool> EvaluatePage()
    {
        Errors.Clear();

        var valid = true;

        if (!_sharedState.MaterialsToReplace.Any())
        {
            Errors.Add(BestmixToken.ErrMsg_ProductBatchSubstitution_AtLeastOneMaterial);
            valid = false;
        }
        else if (!_sharedState.MaterialsToReplace.All(materialToReplace => materialToReplace.Replacements.Any()))
        {
            Errors.Add(BestmixToken.ErrMsg_ProductBatchSubstitution_AtLeastOneReplaceWithMaterial);
            valid = false;
        }
        else if (!_sharedState.MaterialsToReplace.All(materialToReplace => materialToReplace.Replacements.All(x => x.VisualValue.HasValue)))
        {
            Errors.Add(BestmixToken.ErrMsg_ProductBatchSubstitution_ReplaceWithValueIsRequired);
            valid = false;
        }

        return Task.FromResult(valid);
    }

    private async Task<List<NorrorelTypedId>> GetMaterialsFromSelectedProducts()
    {
        // Whether the user may ignore blocked recipes is passed on to the server function as its
        // boolean argument.
        var ignoreBlocked = Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false);

        var result = await ExecuteFunction(ApiFunction.DetermineMaterialTypedIdsFromProductMasters, _sharedState.Configuration,
            new FunctionArgument().WithBool(ignoreBlocked));

        // Deserialising into a HashSet removes duplicate typed ids before the list is returned.
        var materialTypedIds = result.Result.Json.FromJson<HashSet<NorrorelTypedId>>();
        return materialTypedIds.ToList();
    }

    /// <summary>
    /// Builds the left grid. Its type column is an enum lookup that calls SelectedReplaceType when
    /// changed, and row selection calls MaterialChanged.
    /// </summary>
    private NorrorelGridContext<BatchProcessingProductSubstitutionMaterialToReplace> BuildMaterialsToReplaceGridContext()
    {
        var context = new NorrorelGridContext<BatchProcessingProductSubstitutionMaterialToReplace>();

        context.AddFieldImageLabel(NorrorelTranslateToken.Field_Code,
            x => x.Material.Code, x => x.Material.Image);

        context.AddFieldLabel(NorrorelTranslateToken.Field_Description,
            x => x.Material.DescriptionText);

        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription,
                x => x.Material.ExtendedDescriptionText)
            .WithIsVisible(false);

        context.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription)
            .WithIsVisible(false);

        context.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version).WithIsVisible(false);

        // The status column exists only when the application uses statuses.
        if (_applicationSettings.UseStatuses)
        {
            context.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription)
                .WithIsVisible(false);
        }

        context.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type,
            x => x.ReplaceType,
            BestmixMaterialsToReplaceType.GetAll(),
            SelectedReplaceType);

        // Drives the right grid: each selection change rebinds it to the newly selected row's
        // Replacements.
        context.SelectedItemChanged += MaterialChanged;

        // right click menu
        context.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.Button_RemoveMaterials, NorrorelImage.Delete,
                CommandBuilder.Create(RemoveMaterialsToReplace, () => true, Key.Space, ModifierKeys.None, true), () => true, false),
        };

        // Rows come from a lambda rather than a copied list, so the grid reads the shared
        // collection at each refresh and sees rows added or removed later.
        context.UserSettings = GridControlWithMaterialsToReplaceGridUserSetting;
        context.DynamicItems = () => _sharedState.MaterialsToReplace;

        return context;
    }

    /// <summary>
    /// Builds the right grid with valueToken as the header of the editable value column. Callers
    /// must set DynamicItems afterwards, because this method does not bind any rows.
    /// </summary>
    private NorrorelGridContext<BatchProcessingProductSubstitutionReplaceWith> BuildReplaceWithGridContext(NorrorelTranslateToken valueToken)
    {
        var context = new NorrorelGridContext<BatchProcessingProductSubstitutionReplaceWith>();

        var decimalString = UserSettingsService!.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
        // The decimal count is stored as JSON in the user data settings; 4 is used when no setting
        // exists.
        var decimals = decimalString?.FromJson<int>() ?? 4;

        context.AddFieldImageLabel(NorrorelTranslateToken.Field_Code,
            x => x.Material.Code, x => x.Material.Image);

        context.AddFieldLabel(NorrorelTranslateToken.Field_Description,
            x => x.Material.DescriptionText);

        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription,
                x => x.Material.ExtendedDescriptionText)
            .WithIsVisible(false);

        context.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription)
            .WithIsVisible(false);

        context.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version).WithIsVisible(false);

        if (_applicationSettings.UseStatuses)
        {
            context.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription)
                .WithIsVisible(false);
        }

        // The editable column is bound to VisualValue and rejects empty input, which matches
        // EvaluatePage requiring a value on every replacement.
        context.AddFieldNumeric(valueToken, x => x.VisualValue,
                isEditable: true, numberOfDecimals: decimals)
            .WithAllowNullInput(false);

        context.UserSettings = GridControlWithMaterialsReplaceWithGridUserSetting;

        context.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.Button_RemoveMaterials, NorrorelImage.Delete,
                CommandBuilder.Create(RemoveReplaceWithIngredient, () => true, Key.Space, ModifierKeys.None, true), () => true, false)
        };

        return context;
    }

    /// <summary>
    /// Removes every selected left row, matched by material typed id, then selects the first
    /// remaining row so the right grid follows it.
    /// </summary>
    private void RemoveMaterialsToReplace()
    {
        var ingredientsToRemove = MaterialsToReplaceGridContext!.SelectedItems
            .Select(x => x.MaterialTypedId)
            .ToHashSet();

        _sharedState.MaterialsToReplace.RemoveAll(x => ingredientsToRemove.Contains(x.MaterialTypedId));

        if (_sharedState.MaterialsToReplace.Any())
        {
            var ingredient = _sharedState.MaterialsToReplace.First();
            MaterialsToReplaceGridContext.SelectedItem = ingredient;
        }

        _sharedState.HasPendingChanges = true;
        RefreshReplaceWith();
    }

    /// <summary>
    /// Runs when the type column of a left row changes: it stores the new type name, rebuilds the
    /// value header if it differs, and resets replacements for the new type.
    /// </summary>
    private Task SelectedReplaceType(BatchProcessingProductSubstitutionMaterialToReplace row, BestmixMaterialsToReplaceType replaceType)
    {
        row.ReplaceTypeName = replaceType.Name;

        RefreshPerSelectedGridCtxValueColumn(replaceType);

        // set value to apply to previously existing rows
        var valueFactor = DetermineValueFactor();

        // Existing values are cleared because they were entered under the previous type's header
        // and factor.
        _selectedMaterialToReplace!.Replacements.ForEach(x =>
        {
            x.Value = null;
            x.ValueFactor = valueFactor;
        });

        return Task.CompletedTask;
    }

    /// <summary>
    /// The grid's selection handler; it records the row and refreshes the right side.
    /// </summary>
    private Task MaterialChanged(BatchProcessingProductSubstitutionMaterialToReplace selectedMaterialToReplace)
    {
        _selectedMaterialToReplace = selectedMaterialToReplace;
        RefreshReplaceWith();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Syncs the right grid with _selectedMaterialToReplace. On the first selection it builds the
    /// grid and its add button; on later selections it reuses the grid and only rebinds rows and
    /// the header.
    /// </summary>
    private void RefreshReplaceWith()
    {
        if (_selectedMaterialToReplace != null)
        {
            // Header text is the material's code and description joined by " - ".
            ReplaceWithToken = BestmixToken.UILabel_MaterialsToReplaceWith.WithParams(
                _selectedMaterialToReplace.Material.Code + " - " + _selectedMaterialToReplace.Material.DescriptionOrNoDescription);

            if (ReplaceWithGridContext == null)
            {
                var tokenForValue = DetermineValueHeaderToken(_selectedMaterialToReplace.ReplaceType);

                ReplaceWithGridContext = BuildReplaceWithGridContext(tokenForValue);
                CreateReplaceWithMaterialsButtons();
            }

            // Rebound on every call so the grid shows the Replacements of the currently selected
            // row.
            ReplaceWithGridContext!.DynamicItems = () => _selectedMaterialToReplace.Replacements;

            // _valueHeaderToken starts null, so the first call always rebuilds here and records
            // the header. Later calls rebuild only when the new row's type needs a different
            // header.
            RefreshPerSelectedGridCtxValueColumn(_selectedMaterialToReplace.ReplaceType);
        }
        else
        {
            ReplaceWithToken = null;
            // Setting the grid to null also makes ReplacingMaterialsGridHidden true through the
            // setter's notification.
            ReplaceWithGridContext = null;
        }
    }

    /// <summary>
    /// A rebuilt context loses its row binding, so DynamicItems is set again right after the new
    /// grid is assigned.
    /// </summary>
    private void RefreshPerSelectedGridCtxValueColumn(BestmixMaterialsToReplaceType replaceType)
    {
        var targetTabToken = DetermineValueHeaderToken(replaceType);

        if (_valueHeaderToken?.Name != targetTabToken.Name)
        {
            _valueHeaderToken = targetTabToken;
            ReplaceWithGridContext = BuildReplaceWithGridContext(targetTabToken);
            ReplaceWithGridContext.DynamicItems = () => _selectedMaterialToReplace!.Replacements;
        }
    }

    /// <summary>
    /// Relative always shows a percentage header. Absolute shows the composition unit only when the
    /// composition is displayed on batch weight, and otherwise a percentage. Any other type throws.
    /// </summary>
    private NorrorelTranslateToken DetermineValueHeaderToken(BestmixMaterialsToReplaceType replaceType)
    {
        NorrorelTranslateToken tokenForValue;

        switch (replaceType.Name)
        {
            case nameof(BestmixMaterialsToReplaceType.Relative):
                tokenForValue = BestmixToken.Field_ValuePercentage;
                break;
            case nameof(BestmixMaterialsToReplaceType.Absolute):
                tokenForValue = _wds.CompositionDisplayTypeName == BestmixCompositionDisplayType.OnBatchWeight.Name
                    ? BestmixToken.Field_ValueCompositionUnit.WithParams(_wds.UnitSystem?.CompositionUnit.DescriptionOrNoDescription ?? string.Empty)
                    : BestmixToken.Field_ValuePercentage;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return tokenForValue;
    }

    /// <summary>
    /// The selection is copied to a list first so removing rows cannot disturb the enumeration of
    /// the selected items.
    /// </summary>
    private void RemoveReplaceWithIngredient()
    {
        foreach (var row in ReplaceWithGridContext!.SelectedItems.ToList())
        {
            _selectedMaterialToReplace!.Replacements.Remove(row);
        }

        _sharedState.HasPendingChanges = true;
        RefreshReplaceWith();
    }

    private void CreateMaterialsToReplaceButtons(List<NorrorelTypedId> materialsFromSelectedProducts, List<int> productMasterIds)
    {
        var allFlyoutViewModels = CreateToReplaceMaterialsFlyoutViewModels(materialsFromSelectedProducts, productMasterIds);

        // Without either add permission the left grid gets an empty button collection; otherwise
        // it gets one button that holds all the flyouts.
        MaterialsToReplaceButtons = allFlyoutViewModels == null
            ? new NorrorelMenuItemCollection()
            :
            [
                allFlyoutViewModels,
            ];
    }

    /// <summary>
    /// The default false reuses the cached _possibleCustomerIds; only OnActivated passes true to
    /// recompute them.
    /// </summary>
    private void CreateReplaceWithMaterialsButtons(bool refreshPossibleCustomerIds = false)
    {
        var allFlyoutViewModels = CreateReplaceWithMaterialsFlyoutViewModels(refreshPossibleCustomerIds);

        ReplacingMaterialsButtons = allFlyoutViewModels == null
            ? new NorrorelMenuItemCollection()
            :
            [
                allFlyoutViewModels
            ];
    }

    /// <summary>
    /// Builds the plus button for the left grid. Ingredients need the add-ingredient permission,
    /// while products need both the add-product permission and the products feature; null is
    /// returned when neither is granted.
    /// </summary>
    private NorrorelMenuFlyoutButton? CreateToReplaceMaterialsFlyoutViewModels(List<NorrorelTypedId> materialsFromSelectedProducts,
        List<int> productMasterIds)
    {
        var hasIngredientPermissions = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddIngredient, false);
        var hasProductPermissions = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddProduct, false)
                                    && Permissions.HasFeature(BestmixFeature.UseProducts, false);

        if (!hasIngredientPermissions && !hasProductPermissions)
        {
            return null;
        }

        var allFlyoutViewModels = new List<ISelectModelsFromSearchableFlyoutViewModel>();

        var allToken = BestmixToken.UiLabel_AddMaterial;

        if (hasIngredientPermissions)
        {
            var ingredientsFlyoutViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredient>();
            ingredientsFlyoutViewModel.Filter = CreatePlusButtonToReplaceIngredientFilter(materialsFromSelectedProducts);

            // The ingredient and product flyouts both end in PlusButtonToReplaceMaterialsSelected,
            // so duplicate checks and pending changes are handled in one place.
            ingredientsFlyoutViewModel.EntitiesSelected += (_, args) =>
            {
                OnIngredientFlyoutMaterialsSelected(args);
            };

            allFlyoutViewModels.Add(ingredientsFlyoutViewModel);
        }

        if (hasProductPermissions)
        {
            // Product ids already used by the selected products; the product version helper
            // receives them when the user picks a product.
            var usedProducts = materialsFromSelectedProducts
                .Where(x => x.DomainTypeName == BestmixDomainType.Product.Name)
                .Select(x => x.Id)
                .ToHashSet();

            var productsFlyoutViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder
                .Create<FormulaListProductMasterWrapper>(async () => await GetFormulaListProductMasterWrappers(),
                    BestmixDomainType.Product.Image, BestmixDomainType.Product.TranslateToken, true, false, null, false);
            productsFlyoutViewModel.Filter = CreatePlusButtonToReplaceProductFilter(productMasterIds);

            productsFlyoutViewModel.EntitiesSelected += async (_, args) =>
            {
                await OnProductFlyoutMaterialsSelected(args, usedProducts);
            };

            allFlyoutViewModels.Add(productsFlyoutViewModel);
        }

        return NorrorelPlusButtonBuilder.Create(allToken, allFlyoutViewModels.ToArray());
    }

    /// <summary>
    /// The helper resolves the chosen product master to a product; null means nothing was chosen
    /// and nothing is added. The chosen product is added as a typed id of the product domain type.
    /// </summary>
    private async Task OnProductFlyoutMaterialsSelected(EntitiesSelectedEventArgs e, HashSet<int> usedProducts)
    {
        var selected = await SelectProductFromFlyoutHelper.OnChooseProductMasterProductVersionSelected(
            this, e.Entities, new List<int>(), usedProducts);

        if (selected != null)
        {
            var typedId = NorrorelTypedId.Create(BestmixDomainType.Product, selected.Id);
            PlusButtonToReplaceMaterialsSelected(new List<NorrorelTypedId> { typedId });
        }
    }

    /// <summary>
    /// Loads all product masters and wraps each one by id for the product flyouts.
    /// </summary>
    private async Task<List<FormulaListProductMasterWrapper>> GetFormulaListProductMasterWrappers()
    {
        var all = await ApiClient!.GetListObjects<ListProductMaster>();

        var wrapped = all.Select(r => new FormulaListProductMasterWrapper(r.Id));

        // "free" products (customerId = -1) last
        var validProducts = wrapped
            .OrderByDescending(x => x.CustomerId != -1)
            .ThenBy(x => x.Site.DescriptionOrNoDescription)
            .ThenBy(x => x.Code)
            .ToList();

        return validProducts;
    }

    /// <summary>
    /// Limits the ingredient flyout to ingredient ids found in the selected products, adds a
    /// condition on EnzymeType, and joins both conditions with And.
    /// </summary>
    private NorrorelFilter<ListIngredient> CreatePlusButtonToReplaceIngredientFilter(List<NorrorelTypedId> materialsFromSelectedProducts)
    {
        var allFilters = new List<INorrorelFilter>();

        var idsToOmit = materialsFromSelectedProducts
            .Where(x => x.DomainTypeName == BestmixDomainType.Ingredient.Name)
            .Select(x => x.Id);

        var textFilter = new NorrorelFilter<ListIngredient>(x => x.Id, idsToOmit, showNoneIfEmptyFilter: true);
        allFilters.Add(textFilter);

        var enzymesFilter = new NorrorelFilter<ListIngredient>(x => x.EnzymeType, NorrorelFilterOperator.None);
        allFilters.Add(enzymesFilter);

        var filter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And, allFilters.ToArray());
        return filter;
    }

    /// <summary>
    /// Limits the product flyout to the product master ids resolved in OnActivated.
    /// </summary>
    private NorrorelFilter<FormulaListProductMasterWrapper> CreatePlusButtonToReplaceProductFilter(List<int> productMasterIds)
    {
        var allFilters = new List<INorrorelFilter>();

        var filter = new NorrorelFilter<FormulaListProductMasterWrapper>(x => x.Id, productMasterIds, showNoneIfEmptyFilter: true);
        allFilters.Add(filter);

        var flyoutViewModelFilter = new NorrorelFilter<FormulaListProductMasterWrapper>(NorrorelBooleanOperator.And, allFilters.ToArray());

        return flyoutViewModelFilter;
    }

    /// <summary>
    /// Builds the right grid's plus button with the same permission rules as the left one, but with
    /// customer-based filters.
    /// </summary>
    private NorrorelMenuFlyoutButton? CreateReplaceWithMaterialsFlyoutViewModels(bool refreshPossibleCustomerIds)
    {
        var hasIngredientPermissions = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddIngredient, false);
        var hasProductPermissions = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddProduct, false)
                                    && Permissions.HasFeature(BestmixFeature.UseProducts, false);

        if (!hasIngredientPermissions && !hasProductPermissions)
        {
            return null;
        }

        var allFlyoutViewModels = new List<ISelectModelsFromSearchableFlyoutViewModel>();

        var allToken = BestmixToken.UiLabel_AddMaterial;

        if (hasIngredientPermissions)
        {
            var ingredientsFlyoutViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredient>();
            ingredientsFlyoutViewModel.Filter = CreatePlusButtonReplaceWithIngredientFilter(refreshPossibleCustomerIds);

            ingredientsFlyoutViewModel.EntitiesSelected += (_, args) =>
            {
                PlusButtonReplaceWithIngredientsSelected(args);
            };

            allFlyoutViewModels.Add(ingredientsFlyoutViewModel);
        }

        if (hasProductPermissions)
        {
            var productsFlyoutViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder
                .Create<FormulaListProductMasterWrapper>(async () => await GetFormulaListProductMasterWrappers(),
                    BestmixDomainType.Product.Image, BestmixDomainType.Product.TranslateToken, true, false, null, false);
            productsFlyoutViewModel.Filter = CreatePlusButtonReplaceWithProductFilter(refreshPossibleCustomerIds);

            productsFlyoutViewModel.EntitiesSelected += async (_, args) =>
            {
                await PlusButtonReplaceWithProductsSelected(args);
            };

            allFlyoutViewModels.Add(productsFlyoutViewModel);
        }

        return NorrorelPlusButtonBuilder.Create(allToken, allFlyoutViewModels.ToArray());
    }

    /// <summary>
    /// Builds the ingredient filter from the EnzymeType condition, the allowed customer ids and the
    /// site filters, joined with And.
    /// </summary>
    private NorrorelFilter<ListIngredient> CreatePlusButtonReplaceWithIngredientFilter(bool refreshPossibleCustomerIds)
    {
        var allFilters = new List<INorrorelFilter>();

        var enzymesFilter = new NorrorelFilter<ListIngredient>(x => x.EnzymeType, NorrorelFilterOperator.None);
        allFilters.Add(enzymesFilter);

        if (refreshPossibleCustomerIds)
        {
            // Reads the customers of the product masters selected in the configuration and adds
            // -1, the customer id the product list treats as free. Example: customers 5, 5 and 8
            // give 5, 8 and -1.
            var ingredientIds = _sharedState.Configuration.Selections.ObjectCollection1.ListObjects
                .Cast<ListProductMaster>().Select(x => x.CustomerId);

            // The stored sequence is a deferred LINQ query, so each later enumeration reads the
            // configuration selections again.
            _possibleCustomerIds = ingredientIds.Concat(new[] { -1 }).Distinct();
        }
        
        var customerFilter = new NorrorelFilter<ListIngredient>(x => x.CustomerId, _possibleCustomerIds!, false);
        allFilters.Add(customerFilter);

        FilterHelper.AddIngredientSiteFilters(allFilters);

        var filter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And, allFilters.ToArray());
        return filter;
    }

    /// <summary>
    /// Recomputes the same field as the ingredient filter when asked to. When both flyouts exist,
    /// both builders assign identical sequences.
    /// </summary>
    private NorrorelFilter<FormulaListProductMasterWrapper> CreatePlusButtonReplaceWithProductFilter(bool refreshPossibleCustomerIds)
    {
        if (refreshPossibleCustomerIds)
        {
            var productIds = _sharedState.Configuration.Selections.ObjectCollection1.ListObjects
                .Cast<ListProductMaster>().Select(x => x.CustomerId);

            _possibleCustomerIds = productIds.Concat(new[] { -1 }).Distinct();
        }
        var filter = new NorrorelFilter<FormulaListProductMasterWrapper>(x => x.CustomerId, _possibleCustomerIds!, false);

        return filter;
    }

    /// <summary>
    /// Ingredient picks are turned into typed ids and handled like product picks.
    /// </summary>
    private void OnIngredientFlyoutMaterialsSelected(EntitiesSelectedEventArgs args)
    {
        var materialIds = args.Entities.Select(x => x.GetTypedId()).ToList();
        PlusButtonToReplaceMaterialsSelected(materialIds);
    }

    /// <summary>
    /// Adds one row per new material id and shows a message for each id already present.
    /// HasPendingChanges is set even when every id was a duplicate.
    /// </summary>
    private void PlusButtonToReplaceMaterialsSelected(List<NorrorelTypedId> materialIds)
    {
        foreach (var materialId in materialIds)
        {
            if (_sharedState.MaterialsToReplace.All(x => x.MaterialTypedId != materialId))
            {
                _sharedState.MaterialsToReplace.Add(new BatchProcessingProductSubstitutionMaterialToReplace(materialId));
            }
            else
            {
                DialogProvider!.ShowMessageBox(this, BestmixToken.MsgBox_MaterialIsAlreadySelectedToReplace_Message);
            }

            // Checked inside the loop, so the first row added to an empty list is selected right
            // away and the right grid opens for it.
            if (_sharedState.MaterialsToReplace.Count == 1)
            {
                var material = _sharedState.MaterialsToReplace.First();
                MaterialsToReplaceGridContext!.SelectedItem = material;
            }
        }

        _sharedState.HasPendingChanges = true;
    }

    private void PlusButtonReplaceWithIngredientsSelected(EntitiesSelectedEventArgs args)
    {
        var materials = args.Entities.ToList();
        PlusButtonReplaceWithSelected(materials);
    }

    /// <summary>
    /// The value factor is taken once from the selected row's type, so all materials added in one
    /// pick share it.
    /// </summary>
    private void PlusButtonReplaceWithSelected(List<IListObject> materials)
    {
        var valueFactor = DetermineValueFactor();

        foreach (var material in materials)
        {
            // Rejects a product whose master is already used, in any row's replacements, with a
            // different version. Example: master 12 version 2 present and version 3 picked gives
            // the error; picking version 2 again passes this check.
            if (material is ListProduct newProduct
                && _sharedState.MaterialsToReplace.SelectMany(x => x.Replacements)
                    .Any(x => x.Material is  ListProduct existing && existing.ProductMasterId == newProduct.ProductMasterId && existing.Version != newProduct.Version))
            {
                DialogProvider!.ShowMessageBox(this, BestmixToken.MsgBox_Composition_MultipleVersionsOfSameProduct,
                    BestmixToken.Field_ProductVersion, image: MsgBoxImage.Error);
            } 
            else if (_selectedMaterialToReplace!.Replacements.All(
                         x => x.MaterialTypedId != material.GetTypedId()))
            {
                // The customer id is stored so OnActivated can later prune replacements whose
                // customer is no longer allowed; the cast requires every picked material to
                // implement IHasCustomer.
                _selectedMaterialToReplace!.Replacements.Add(new BatchProcessingProductSubstitutionReplaceWith(material.GetTypedId())
                {
                    ValueFactor = valueFactor,
                    MaterialCustomerId = ((IHasCustomer)material).CustomerId
                });
            }
            else
            {
                DialogProvider!.ShowMessageBox(this, BestmixToken.MsgBox_MaterialIsAlreadySelectedToReplaceWith_Message);
            }
        }

        // Refreshes so the right grid shows the new replacements.
        RefreshReplaceWith();

        _sharedState.HasPendingChanges = true;
    }

    /// <summary>
    /// The helper turns the chosen product master into a product version; nothing is added when it
    /// returns null.
    /// </summary>
    private async Task PlusButtonReplaceWithProductsSelected(EntitiesSelectedEventArgs args)
    {
        var selected = await SelectProductFromFlyoutHelper.OnChooseProductMasterProductVersionSelected(this, args.Entities, new List<int>());

        if (selected != null)
        {
            PlusButtonReplaceWithSelected([selected]);
        }
    }

    /// <summary>
    /// Absolute values on batch-weight display use the composition unit's factor; every other
    /// combination uses 100. Example: a relative row gets 100.
    /// </summary>
    private double DetermineValueFactor()
    {
        if (_selectedMaterialToReplace!.ReplaceTypeName == BestmixMaterialsToReplaceType.Absolute.Name
            && _wds.CompositionDisplayTypeName == BestmixCompositionDisplayType.OnBatchWeight.Name)
        {
            return _wds.UnitSystem.CompositionUnit.Factor!.Value;
        }

        return 100d;
    }
}

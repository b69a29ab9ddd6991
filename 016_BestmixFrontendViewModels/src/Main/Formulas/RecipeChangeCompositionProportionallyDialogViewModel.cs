/*
 * Collects materials that the user picks through the flyouts of a plus button as grid rows, each
 * with a value type and a value, and checks them before the dialog confirms. The constructor
 * snapshots the recipe's composition ids so each new row is labelled Update or Add, and
 * OnInitialized then builds the plus button and the grid context, which reads the shared Materials
 * collection. Every flyout selection ends in AddMaterialsToCompositionRows, which uses
 * _addedMaterialTypedIds to skip duplicates, while RemoveMaterials keeps that set in step with the
 * grid. Confirm runs ValidateValues, which checks the values, the evaporation rule and recipe
 * locks before the base confirm closes the dialog.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas.Dialogs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public class RecipeChangeCompositionProportionallyDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    /// <summary>
    /// Typed ids already in the recipe's composition, built once in the constructor; a new row
    /// whose typed id is found here gets the Update result, and any other row gets Add.
    /// </summary>
    private readonly HashSet<NorrorelTypedId> _materialTypedIdsFromRecipesComposition;
    /// <summary>
    /// Typed ids currently shown as rows, so the same material cannot be added twice;
    /// RemoveMaterials takes ids out again so the material can be re-added later.
    /// </summary>
    private readonly HashSet<NorrorelTypedId> _addedMaterialTypedIds;

    private readonly WorkingDataSet _wds;
    private readonly FormulaCompositionControlMaterialsFlyoutHelper _materialsFlyoutHelper;
    private readonly FormulaOpenedFrom _formulaOpenedFrom;
    /// <summary>
    /// Stays null until CreateMaterialsGridContext fills it; every row added afterwards receives
    /// this list as its choice of value types.
    /// </summary>
    private List<BestmixChangeCompositionProportionallyValueType>? _changeCompositionValueTypes;
    private readonly int _compositionDecimals;
    /// <summary>
    /// Computed once from the recipe's evaporation method; ValidateValues uses it to reject
    /// Percentage rows.
    /// </summary>
    private readonly bool _hasEvaporationTill;
    private Recipe _recipe;
    private readonly IFormulaEditLockStrategy _formulaLockHelper;
    private List<RecipeProductMaster> _recipelinkedProductMasters;

    private NorrorelTranslateToken? _errorMessageToken;
    private NorrorelMenuItemCollection? _compositionMaterialPlusButton;
    private NorrorelGridContext<RecipeChangeCompositionProportionallyMaterialRow>? _materialsGridContext;
    private NorrorelObservableCollection<RecipeChangeCompositionProportionallyMaterialRow> _materials;

    #region overrides

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_AddMaterialsProportionally;
    public override NorrorelImage Image => BestmixImage.Recipe;

    #endregion

    #region properties

    /// <summary>
    /// Setting this also raises HasErrors, because HasErrors has no backing field of its own and is
    /// derived from this token.
    /// </summary>
    public NorrorelTranslateToken? ErrorMessageToken
    {
        get => _errorMessageToken;
        set
        {
            if (Equals(_errorMessageToken, value))
            {
                return;
            }

            _errorMessageToken = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasErrors)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(ErrorMessageToken)));
        }
    }

    public bool HasErrors => ErrorMessageToken is not null;

    public NorrorelMenuItemCollection? CompositionMaterialPlusButton
    {
        get => _compositionMaterialPlusButton;
        private set
        {
            if (Equals(_compositionMaterialPlusButton, value))
            {
                return;
            }

            _compositionMaterialPlusButton = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(CompositionMaterialPlusButton)));
        }
    }

    public NorrorelGridContext<RecipeChangeCompositionProportionallyMaterialRow>? MaterialsGridContext
    {
        get => _materialsGridContext;
        set
        {
            if (Equals(_materialsGridContext, value))
            {
                return;
            }

            _materialsGridContext = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaterialsGridContext)));
        }
    }

    public NorrorelObservableCollection<RecipeChangeCompositionProportionallyMaterialRow> Materials
    {
        get => _materials;
        set
        {
            if (Equals(_materials, value))
            {
                return;
            }

            _materials = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Materials)));
        }
    }

    #endregion

    /// <summary>
    /// Stores the dependencies and takes snapshots from the recipe; the plus button and the grid
    /// are built later in OnInitialized, not here.
    /// </summary>
    public RecipeChangeCompositionProportionallyDialogViewModel(
        Recipe recipe,
        WorkingDataSet wds,
        FormulaCompositionControlMaterialsFlyoutHelper materialsFlyoutHelper,
        FormulaOpenedFrom formulaOpenedFrom,
        int compositionDecimals,
        IFormulaEditLockStrategy formulaLockHelper,
        List<RecipeProductMaster> recipeProductMasters)
    {
        this.InitializeDialogSettings();
        // Captured at construction, so the Add or Update label reflects the composition as it was
        // when the dialog opened.
        _materialTypedIdsFromRecipesComposition = recipe.Composition.Select(c => c.MaterialTypedId).ToHashSet();
        _addedMaterialTypedIds = new HashSet<NorrorelTypedId>();
        _wds = wds;
        _materialsFlyoutHelper = materialsFlyoutHelper;
        _formulaOpenedFrom = formulaOpenedFrom;
        _compositionDecimals = compositionDecimals;
        _hasEvaporationTill = recipe.EvaporationMethodName == BestmixFormulaEvaporationMethod.EvaporationTill.Name;
        _recipe = recipe;
        _formulaLockHelper = formulaLockHelper;
        _recipelinkedProductMasters = recipeProductMasters;
        _materials = new NorrorelObservableCollection<RecipeChangeCompositionProportionallyMaterialRow>();
        Materials = _materials;
    }

    /// <summary>
    /// The plus button is built before the grid context, and both run after base initialization.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        var plusButton = await this.CreatePlusButton();
        // A null plus button, meaning no flyout was available, becomes an empty collection so the
        // bound menu still has a non-null collection.
        CompositionMaterialPlusButton = plusButton == null
                                            ? new NorrorelMenuItemCollection()
                                            : new NorrorelMenuItemCollection { plusButton };
        MaterialsGridContext = this.CreateMaterialsGridContext();
    }

    #region private methods

    private void InitializeDialogSettings()
    {
        // The window setting is created with a default size of 800 by 600 when none is stored yet.
        this.WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.RecipeChangeCompositionProportionally_Dialog, 800, 600);
        ConfirmOverrideToken = BestmixToken.Button_Add;
        UseModernStyle = false;
    }

    private NorrorelGridContext<RecipeChangeCompositionProportionallyMaterialRow> CreateMaterialsGridContext()
    {
        // This must run before any row is added, since AddMaterialsToCompositionRows hands this
        // list to each new row.
        _changeCompositionValueTypes = this.GetChangeCompositionValueTypes();
        var gridContext = new NorrorelGridContext<RecipeChangeCompositionProportionallyMaterialRow>();
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Result, x => x.ChangeCompositionResult);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code).WithDecorator<RecipeChangeCompositionProportionallyMaterialRow>(CompositionCodeDecorator);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
        // The type lookup offers only the two entries returned by GetChangeCompositionValueTypes.
        gridContext.AddFieldEnumLookup<RecipeChangeCompositionProportionallyMaterialRow, BestmixChangeCompositionProportionallyValueType>(NorrorelTranslateToken.Field_Type, x => x.ChangeCompositionValueType, _changeCompositionValueTypes);
        // The value column is editable and uses the composition decimals; its decorator colours
        // the cell when the row is flagged with an error.
        gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.Value, true, _compositionDecimals).WithDecorator<RecipeChangeCompositionProportionallyMaterialRow>(MaterialRestrictionsDecorator);
        // A lambda rather than the collection itself, so the grid reads whatever instance
        // Materials currently holds.
        gridContext.DynamicItems = () => Materials;
        // A single context menu entry removes the rows currently selected in the grid; it is also
        // bound to the Delete key without modifiers.
        gridContext.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.Button_RemoveMaterials, NorrorelImage.Delete, CommandBuilder.Create(_ => this.RemoveMaterials(MaterialsGridContext?.SelectedItems), null, Key.Delete, ModifierKeys.None, true), () => true, false)
        };
        gridContext.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_ChangeCompositionProportionally_Dialog_Grid);
        return gridContext;
    }

    private List<BestmixChangeCompositionProportionallyValueType> GetChangeCompositionValueTypes()
    {
        // The translated entries carry the unit description of the working data set's composition
        // unit.
        var translatedEnums = FormulaTranslatedEnumHelper.TranslateBestmixChangeCompositionProportionallyValueTypes(_wds.UnitSystem.CompositionUnit.Description);
        var batchValueType = translatedEnums.GetValueForKey("IngoingWeight");
        // Example: when the composition is displayed in percent the list is Percentage then
        // IngoingWeight; otherwise it is Batch then IngoingWeight, so IngoingWeight is always
        // second.
        var percentageOrBatchValueType = (_wds.CompositionDisplayTypeName == BestmixCompositionDisplayType.InPercent.Name)
            ? translatedEnums.GetValueForKey("Percentage")
            : translatedEnums.GetValueForKey("Batch");
        return new List<BestmixChangeCompositionProportionallyValueType> { percentageOrBatchValueType, batchValueType };
    }

    private NorrorelGridCellDecoration CompositionCodeDecorator(RowCellValue<RecipeChangeCompositionProportionallyMaterialRow> materialRow)
    {
        var decoration = new NorrorelGridCellDecoration();
        var material = materialRow.CurrentRow;
        // The code cell gets an icon only when the row's material supplies an image; otherwise the
        // decoration stays empty.
        if (material.Image != null)
        {
            decoration.Icons.Add(new NorrorelGridIcon(material.Image));
        }

        return decoration;
    }

    private NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue<RecipeChangeCompositionProportionallyMaterialRow> materialRow)
    {
        var decoration = new NorrorelGridCellDecoration();

        // ValidateValues sets HasError on every row together, so all value cells turn red at once
        // rather than only the faulty ones.
        if (materialRow.CurrentRow.HasError)
        {
            decoration.BackgroundColor = BestmixColor.GridCellColorError;
        }

        return decoration;
    }

    private async Task<NorrorelMenuFlyoutButton?> CreatePlusButton()
    {
        // Up to four flyouts (ingredients, recipes, product masters, products); any factory may
        // return null, and the nulls are filtered out.
        var flyouts = new[]
            {
                await _materialsFlyoutHelper.CreateSearchableIngredientsFlyoutViewModel(_formulaOpenedFrom, false, this.IngredientFlyoutMaterialsSelected),
                _materialsFlyoutHelper.CreateSearchableRecipesFlyoutViewModel(_formulaOpenedFrom, this.RecipetFlyoutMaterialsSelected),
                _materialsFlyoutHelper.CreateSearchableProductMastersFlyoutViewModel(_formulaOpenedFrom, this.ProductMasterFlyoutMaterialsSelected),
                _materialsFlyoutHelper.CreateSearchableProductFlyoutViewModel(_formulaOpenedFrom, this.OnProductFlyoutMaterialsSelected)
            }
            .Where(x => x != null)
            .ToArray();
        // With no flyout left there is no button; OnInitialized turns this null into an empty menu
        // collection.
        if (!flyouts.Any())
        {
            return null;
        }

        // The label mentions the active product only when the UseProducts feature is enabled.
        var buttonLabelTranslateToken = this.Permissions.HasFeature(BestmixFeature.UseProducts, false)
                                            ? BestmixToken.UiLabel_Add_Ingredient_Recipe_ActiveProduct
                                            : BestmixToken.UiLabel_Add_Ingredient_Recipe;
        return NorrorelPlusButtonBuilder.Create(buttonLabelTranslateToken, flyouts!);
    }

    private async Task PlusButtonEntitiesSelected(EntitiesSelectedEventArgs args, NorrorelDomainType materialType)
    {
        // Only the ids are taken from the selection; the material type comes from the caller.
        var materialIds = args.Entities.Select(x => x.Id).ToList();
        // Product masters are never added directly: after two checks they are resolved on the
        // server into product ids and added as Product rows.
        if (materialType.Name == BestmixDomainType.ProductMaster.Name)
        {
            // The check applies only when the main recipe has an active product master. The
            // recipe cannot contain its own active product.
            if (_recipe.ActiveProductProductMasterId.HasValue && materialIds.Contains(_recipe.ActiveProductProductMasterId.Value))
            {
                this.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_Composition_CannotAddActiveProductOfMainRecipe, BestmixToken.Field_ProductVersion, MsgBoxButton.Ok,
                    MsgBoxImage.Info_BlueBalloonI, false, false, MsgBoxResult.Ok);
                return;
            }

            // Product rows already in the grid, used to detect a second version of the same
            // product master.
            var existingProductRows = Materials.Where(row => row.MaterialType == BestmixDomainType.Product).Select(x => x.Material as ListProduct);
            var topLevelProducts = _recipe.Composition.Where(x => x.MaterialTypeName == BestmixDomainType.Product.Name).Select(x => x.Id).ToList();
            // Rejects a product master whose version is already a top-level product of the recipe.
            // It also rejects a product master already present as a product row in the grid.
            if (_recipe.IncludedSubProducts.Where(x => topLevelProducts.Contains(x.Id))
                    .Any(x => materialIds.Contains(x.ProductMasterId)) || existingProductRows.Any(c => materialIds.Contains(c.ProductMasterId)))
            {
                this.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_Composition_MultipleVersionsOfSameProduct, BestmixToken.Field_ProductVersion, MsgBoxButton.Ok,
                    MsgBoxImage.Info_BlueBalloonI, false, false, MsgBoxResult.Ok);
                return;
            }

            // Sends the selected ids and the type name to the server, which returns the product
            // ids to add.
            var activeProductsArguments = new FunctionArgument().WithIntList(materialIds).WithString(materialType.Name);
            var activeProductsJsonResult = await this.ExecuteFunction(ApiFunction.GetActiveProductIdsToAddToComposition, new Product(), activeProductsArguments);
            var activeProductIds = activeProductsJsonResult.Result.Json.FromJson<List<int>>();
            // A null or empty result adds nothing and shows no message.
            if (activeProductIds.IsNullOrEmpty())
            {
                return;
            }

            // From here on the rows are created as products, so their typed ids use the Product
            // type.
            materialIds = activeProductIds;
            materialType = BestmixDomainType.Product;
        }

        // Ingredients and recipes reach this step directly with their own ids and type.
        AddMaterialsToCompositionRows(materialIds, materialType.Name);
    }

    /// <summary>
    /// Each flyout callback only binds its selection to a fixed domain type and delegates to
    /// PlusButtonEntitiesSelected.
    /// </summary>
    private async void IngredientFlyoutMaterialsSelected(object? sender, EntitiesSelectedEventArgs e)
    {
        await PlusButtonEntitiesSelected(e, BestmixDomainType.Ingredient);
    }

    private async void RecipetFlyoutMaterialsSelected(object? sender, EntitiesSelectedEventArgs e)
    {
        await PlusButtonEntitiesSelected(e, BestmixDomainType.Recipe);
    }

    private async void ProductMasterFlyoutMaterialsSelected(object? sender, EntitiesSelectedEventArgs e)
    {
        await PlusButtonEntitiesSelected(e, BestmixDomainType.ProductMaster);
    }

    /// <summary>
    /// Products take a separate path: a helper picks one product version, and the product masters
    /// of existing product rows are passed in so it can compare against them.
    /// </summary>
    private async void OnProductFlyoutMaterialsSelected(object? sender, EntitiesSelectedEventArgs e)
    {
        var existingRecipeProductMasterIds = Materials.Where(row => row.MaterialType == BestmixDomainType.Product)
            .Select(x => ((ListProduct)x.Material).ProductMasterId)
            .ToList();
        var selectedProduct = await SelectProductFromFlyoutHelper.OnChooseProductMasterProductVersionSelected(this, e.Entities, existingRecipeProductMasterIds);
        if (selectedProduct != null)
        {
            // Only the single chosen product is added, under its own material type name.
            AddMaterialsToCompositionRows(new List<int> { selectedProduct.Id }, selectedProduct.MaterialTypeName);
        }
    }

    /// <summary>
    /// Example: ids [5, 5, 7] as Ingredient with Ingredient 7 already in the recipe adds two rows,
    /// 5 labelled Add and 7 labelled Update; the second 5 is skipped by the added-ids set.
    /// </summary>
    private void AddMaterialsToCompositionRows(List<int> materialIds, string materialTypeName)
    {
        foreach (var materialId in materialIds)
        {
            var norrorelTypedId = NorrorelTypedId.Create(materialTypeName, materialId);
            if (_addedMaterialTypedIds.Contains(norrorelTypedId))
            {
                continue;
            }

            // Registered before the row is created, which keeps the set and the grid rows in step.
            _addedMaterialTypedIds.Add(norrorelTypedId);
            var resultName = _materialTypedIdsFromRecipesComposition.Contains(norrorelTypedId)
                                 ? BestmixChangeCompositionResult.Update.Name
                                 : BestmixChangeCompositionResult.Add.Name;
            Materials.Add(new RecipeChangeCompositionProportionallyMaterialRow(materialId, materialTypeName, resultName, _changeCompositionValueTypes));
        }
    }

    /// <summary>
    /// Removal first drops the typed ids from the added set and then the rows, so the same
    /// materials can be picked again.
    /// </summary>
    private void RemoveMaterials(NorrorelObservableCollection<RecipeChangeCompositionProportionallyMaterialRow> selectedRows)
    {
        if (selectedRows.Any())
        {
            selectedRows.ForEach(r => _addedMaterialTypedIds.Remove(r.MaterialTypedId));
            Materials.RemoveRange(selectedRows);
            // The selection is cleared because its rows no longer exist in Materials.
            MaterialsGridContext?.SelectedItems.Clear();
        }
    }

    #endregion

    /// <summary>
    /// A failed validation returns false without calling the base, so the dialog stays open and
    /// shows the error.
    /// </summary>
    public override async Task<bool> Confirm()
    {
        var isValid = await ValidateValues();
        if (!isValid)
        {
            return false;
        }

        return await base.Confirm();
    }

    /// <summary>
    /// Checks run in order and the first failure sets the message; later checks run only while no
    /// error has been found.
    /// </summary>
    private async Task<bool> ValidateValues()
    {
        var hasError = false;
        // Clears any message left from an earlier attempt before checking again.
        ErrorMessageToken = null;

        // Every row must have a value; one empty value fails the whole set.
        if (Materials.Any(x => !x.Value.HasValue))
        {
            hasError = true;
            ErrorMessageToken = BestmixToken.ErrMsg_YouNeedToFillValueForEachMaterial;
        }

        bool hasPercentualValueType = Materials.Any(x => x.ChangeCompositionValueTypeName == BestmixChangeCompositionProportionallyValueType.Percentage.Name);
        // Percentage rows are not allowed when the recipe uses the EvaporationTill method.
        if (!hasError && _hasEvaporationTill && hasPercentualValueType)
        {
            hasError = true;
            ErrorMessageToken = BestmixToken.ErrMsg_YouCannotAddPercentualIfEvapTillIsSelected;
        }

        // Also clears the flags on all rows when validation passes.
        Materials.ForEach(x => x.HasError = hasError);

        // Only recipe rows are checked for locks; ingredients and products are skipped.
        var typedIdsToCheckForLocks = Materials.Select(x => x.MaterialTypedId).Where(x => x.IsRecipe()).ToList();
        if (!hasError && typedIdsToCheckForLocks.Any())
        {
            // Recipe dimensions are loaded before the locks are requested for these recipes.
            await new EntityLockHelper().HydrateRecipeDimensionsToLockForBatch(typedIdsToCheckForLocks);
            var lockResult = await _formulaLockHelper.AddLocksToGroupOrShowMdc(EntityLockActionType.SelectingItems, typedIdsToCheckForLocks, this);
            // When the lock step asks to cancel the current action, validation fails with the
            // locked-recipe message.
            if (lockResult == LockResult.CancelCurrentAction)
            {
                hasError = true;
                ErrorMessageToken = BestmixToken.UILabel_RecipeIsLocked;
            }
        }

        // True only when the value check, the evaporation rule and the lock step all passed.
        return !hasError;
    }
}
